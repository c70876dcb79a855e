/*
 * During generation, stores a prefab index as the outside map's override variation. This happens
 * only when the current map is an OutsideMap that has not yet finished startup.
 */
using System;

public class Action_SetOutsideVariation : EventAction
{
    private Int32 overridePrefabs;

    public Action_SetOutsideVariation(Int32 prefabIndex)
    {
        overridePrefabs = prefabIndex;
    }

    public override void Generate()
    {
        if (!WillHappen())
            return;

        OutsideMap outsideMap = MonoSingleton<IMap>.instance as OutsideMap;
        // Any other map type, or an outside map that is past startup, leaves the override
        // unchanged.
        if (outsideMap == null || outsideMap.finishedStartup)
            return;

        outsideMap.overrideMapVariation = overridePrefabs;
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_SetOutsideVariation(overridePrefabs);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
