/*
 * Hides the gem shown on the stand at startup when the ship event's ship is the current ship, or
 * when a gem of this type has not been collected; otherwise the gem stays visible.
 */
using UnityEngine;

public class AbyssGemStand : MonoBehaviour
{
    public GameObject gemObject;
    public AbyssGemMiscItem.Type gemType = AbyssGemMiscItem.Type.invalid;

    // Start is called before the first frame update
    void Start()
    {
        if ((MonoSingletonMultiScene<GameManager>.instance.shipEventSet && 
            MonoSingletonMultiScene<GameManager>.instance.shipEvent.shipData != null && MonoSingletonMultiScene<GameManager>.instance.shipEvent.shipData == MonoSingletonMultiScene<GameManager>.instance.currentShip) ||
            !MonoSingletonMultiScene<GameManager>.instance.gems.HasCollectedGem(gemType))
            gemObject.SetActive(false);
    }
}
