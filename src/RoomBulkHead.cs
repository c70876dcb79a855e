/*
 * Describes a bulkhead, a span that can block sight and movement. It either sits at a fixed point
 * or follows an Entity's transform.
 */
using UnityEngine;

public class RoomBulkhead
{
    private Vector3 bulkheadPosition;
    private float bulkheadWidth;
    private bool blocksPath;
    private bool blocksSight;
    private Entity attachEntity;
    private Transform attachTransform;
    public System.Predicate<Entity> losTester = null;
    
    public RoomBulkhead(Vector3 position, float width, bool blockSight = true, bool blockPath = false)
    {
        bulkheadPosition = position;
        bulkheadWidth = width;
        blocksSight = blockSight;
        blocksPath = blockPath;
    }

    public RoomBulkhead(Entity parentEntity, float width, bool blockSight = true, bool blockPath = false)
    {
        attachEntity = parentEntity;
        attachTransform = parentEntity.transform;
        bulkheadWidth = width;
        blocksSight = blockSight;
        blocksPath = blockPath;
    }

    public Vector3 position
    {
        get
        {
            // An attached bulkhead reads its transform each time, so it moves with the entity.
            return attachTransform != null ? attachTransform.position : bulkheadPosition;
        }
    }

    public float width
    {
        get
        {
            return bulkheadWidth;
        }
    }

    public bool blockPath
    {
        get
        {
            // While the attached entity is in the air it never blocks the path, whatever blockPath
            // was set to.
            return attachEntity != null ? blocksPath && !attachEntity.inAir : blocksPath;
        }
    }

    public bool blockSight
    {
        get
        {
            return blocksSight; 
        }
    }

    public Entity entity
    {
        get
        {
            return attachEntity;
        }
    }

}
