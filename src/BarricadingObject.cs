/*
 * A destroyable object that blocks its room by adding a 0.3-wide bulkhead at its position on
 * start, and removes that bulkhead from the room when it dies.
 */
using UnityEngine;

public class BarricadingObject : DestroyableObject
{
    RoomBulkhead barricade;
    private float barricadeWidth = 0.3f;
    public float width
    {
        get { return barricadeWidth; }
    }

    protected override void Start()
    {
        base.Start();

        barricade = new RoomBulkhead(transform.position, barricadeWidth, true, true);
        objectRoom.AddBulkhead(barricade);
    }

    public override void OnDeath(GameEntity attacker)
    {
        base.OnDeath(attacker);

        if (barricade != null)
        {
            objectRoom.RemoveBulkhead(barricade);
            barricade = null;
        }
    }
}
