/*
 * A networked object that tracks the room it stands in and, on clients, moves smoothly between
 * positions received from the host. Create instantiates a model from WeaponModelManager at a z
 * taken from the target room's floor offset, then registers it through CreateObject, where the
 * host also announces it. Serialize sends only the 2D position. Deserialize turns the current
 * position into the start of the next interpolation. Each client FixedUpdate lerps between the two
 * positions and rebuilds z from the room. DestroySelf unregisters the object, which on the host
 * announces its removal, before destroying the GameObject.
 */
using UnityEngine;
public class DynamicObject : NetObject
{
    protected Transform myTransform;
    protected Room room;
    protected bool isDestroyed;

    protected GameEntity spawnerEntity;

    protected ModelInfo modelInfo;
    public GameEntity spawner { get { return spawnerEntity; } }
    public ModelInfo model { get { return modelInfo; } }

    void Awake()
    {
        myTransform = transform;
        modelInfo = GetComponent<ModelInfo>();

        // The room is looked up at spawn and can be null when the position lies outside every
        // room.
        room = MonoSingleton<IMap>.instance.GetRoom(myTransform.position);
    }

    protected virtual void FixedUpdate()
    {
        Vector3 position = myTransform.position;

        // The cached room is kept while the position stays inside it and is looked up again only
        // after it leaves.
        if (room != null && !room.IsInRoom(position))
            room = null;
        if (room == null)
            room = MonoSingleton<IMap>.instance.GetRoom(position);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ProcessInterpolation();
        }
    }

    public virtual void DestroySelf()
    {
        DestroyObject();
        Destroy(this.gameObject);
        isDestroyed = true;
    }

    public override void CreateObject(byte objectID = 255)
    {
        Singleton<NetObjectManager<DynamicObject>>.instance.Add(this, objectID);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.CreateDynamicObject(this);
        }
    }

    public override void DestroyObject()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.DestroyDynamicObject(this);
        }

        Singleton<NetObjectManager<DynamicObject>>.instance.Remove(this);
    }

    public override void Serialize(NetPacket p)
    {
        // Only x and y travel; the receiver rebuilds z from its own room data.
        p.Write((Vector2)myTransform.position);
    }

    public override void Deserialize(NetPacket p)
    {
        base.Deserialize(p);
        Vector2 pos = p.ReadVector2();
        // The start point is where the object currently stands, not the previous target, so a late
        // packet produces no jump.
        previousSyncPosition = myTransform.position;
        syncPosition = pos;
        syncPosition.z = previousSyncPosition.z;   //this may be different due to room offset. If we don't set it, it will be LERPed in the interpolation
    }

    private Vector3 previousSyncPosition;
    private Vector3 syncPosition;

    private void ProcessInterpolation()
    {
        if (!hasReceivedSyncData || room == null) return;   //race condition, model is created but not synced yet

        if (isDestroyed) return;

        // interpolationFactor comes from NetObject; 0.5 places the object halfway between the two
        // positions.
        float alpha = interpolationFactor;
        Vector3 interPos = Vector3.Lerp(previousSyncPosition, syncPosition, alpha);
        // Every frame, z is replaced by the room's floor-offset depth for the interpolated x and
        // y.
        interPos.z = room.CalculateZFromFloorOffset(interPos.x, room.CalculateFloorOffset(interPos.x, interPos.y, false, true), false);
        myTransform.position = interPos;
    }

    public static DynamicObject Create(Vector3 position, string modelName, GameEntity spawner)
    {
        GameObject modelObject = WeaponModelManager.instance.GetModel(modelName);
        // Returns null without spawning anything when the model is unknown or the position lies
        // outside every room.
        if (modelObject == null) return null;
        Room targetRoom = MonoSingleton<IMap>.instance.GetRoom(position);
        if (targetRoom == null) return null;

        position.z = targetRoom.CalculateZFromFloorOffset(position.x, targetRoom.CalculateFloorOffset(position.x, position.y, false, true), false);
        GameObject spawnedObject = MonoBehaviour.Instantiate(modelObject, position, Quaternion.identity);

        // A model without a DynamicObject component gives a null return here.
        DynamicObject dynamicObject = spawnedObject.GetComponent<DynamicObject>();
        if (dynamicObject != null)
        {
            dynamicObject.CreateObject();
            dynamicObject.spawnerEntity = spawner;
        }
        return dynamicObject;
    }
}
