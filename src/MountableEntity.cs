/*
 * Links a rider entity to this mount. SpawnRider picks a random rider model and spawns it as an
 * Enemy in the mount's room. Mount then parents the rider's transform to mountPoint and makes it
 * kinematic, and Update re-snaps the rider's local pose every frame until Unmount clears the link.
 * In carry mode the rider hangs below the mount point by its own height, has its health bar hidden
 * and gets an idle AI task; Unmount reverses these. SetTargetPosition stores a target with an
 * optional distance range, which the public properties expose.
 */
using UnityEngine;

public class MountableEntity : MonoBehaviour
{
    public string[] riderModels;
    public GameEntity entity;
    public Transform mountPoint;
    public bool absorbsDamage;
    public bool hasSpecialAttack;
    public bool killRider;
    public bool carry;

    private GameEntity mountRider;
    private Transform riderTransform;
    private Vector3 targetPosition;
    private float minDistanceFromTarget;
    private float maxDistanceFromTarget;

    public GameEntity rider { get { return mountRider; } }
    public Vector3 target { get { return targetPosition;} }
    public float minDistance { get { return minDistanceFromTarget;} }
    public float maxDistance { get { return maxDistanceFromTarget;} }

    private void Update()
    {
        if (riderTransform != null)
        {
            // The pose is re-applied every frame so the rider stays on the mount point. For
            // example, a carried rider with entityHeight 0.8 sits at local (0, -0.8, 0).
            riderTransform.localPosition = (carry) ? new Vector3(0, -mountRider.entityHeight, 0) : Vector3.zero;
            riderTransform.localRotation = Quaternion.identity;
        }
    }

    public Enemy SpawnRider(int level)
    {
        // If entity was not assigned in the inspector, it falls back to the GameEntity on this
        // object.
        if (entity == null)
            entity = GetComponent<GameEntity>();

        if (riderModels.Length == 0)
        {
            Debug.LogError("Could not spawn rider for mount: model list is empty");
            return null;
        }

        // Integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
        // picked. An empty entry returns null without logging.
        string riderModel = riderModels[Random.Range(0, riderModels.Length)];
        if (string.IsNullOrEmpty(riderModel))
            return null;

        GameObject prefab = EntityModelManager.instance.GetModel(riderModel);
        if (prefab == null)
        {
            Debug.LogError("Could not spawn rider for mount: prefab for model " + riderModel + " does not exist");
            return null;
        }

        // Carry riders get no AI profile (null), while other riders use the "enemy_mount_rider"
        // profile.
        EntityAIProfile profile = (carry) ? null : MonoSingleton<EntityAIProfileManager>.instance.GetProfile("enemy_mount_rider");

        Room room = MonoSingleton<IMap>.instance.GetRoom(entity.transform.position);
        GameEntity rider;

        //override rider attack, in this case
        //making him spawn with an empty attack
        if (killRider)
        {
            rider = Enemy.Spawn(prefab, profile, room, false, false, null, -1f, -1f, 0f, 0f, false, -1, "Empty Attack") as GameEntity;
        }
        else
        {
            // Weapons offered to the rider must be equippable, have a minimum item level no higher
            // than level, and not be melee.
            rider = Enemy.Spawn(prefab, profile, room, weaponCondition: (Loot x) => (x.canBeEquipped && x.minILvl <= level && !((WeaponItem)x).isMelee)) as GameEntity;
        }

        if (rider != null)
        {
            // When the mount's room has a random event, the rider is added to that event's entity
            // list.
            if (room.randomEvent != null)
            {
                room.randomEvent.entities.Add(rider);
            }

            rider.overrideDepth = true;

            if (killRider)
                rider.hideHealthBar = true;
        }

        // The result is null when spawning failed or the spawned entity is not an Enemy.
        return rider as Enemy;
    }

    public void Mount(GameEntity rider)
    {
        mountRider = rider;
        riderTransform = rider.transform;

        rider.SetMount(this);

        //if rider needs to straddle the entire mount
        if (carry)
        {
            riderTransform.parent = mountPoint;
            riderTransform.localPosition = new Vector3(0, -rider.entityHeight, 0);
            riderTransform.localRotation = Quaternion.identity;

            // Making the rider kinematic stops physics from pulling it away from the mount point
            // it is parented to.
            rider.rigidbody.isKinematic = true;
            rider.hideHealthBar = true;

            //set idle task
            rider.ai.AddTask(new EntityAITask_Idle(rider.ai, 0f), 100, true);
        }
        //otherwise set him to the mountpoint
        else
        {
            riderTransform.parent = mountPoint;
            riderTransform.localPosition = Vector3.zero;
            riderTransform.localRotation = Quaternion.identity;

            rider.rigidbody.isKinematic = true;
        }
    }

    public void Unmount()
    {
        // Unmount can be called with no rider; the fields are cleared either way.
        if (mountRider != null)
        {
            if (carry)
            {
                mountRider.hideHealthBar = false;
                BarManager.instance.ToggleBarHandler(mountRider, false);

                // Removing the AI tasks also clears the idle task that Mount added for carried
                // riders.
                mountRider.ai.RemoveAllTasks(0);
            }

            mountRider.SetMount(null);
            mountRider.transform.parent = null;

            mountRider.rigidbody.isKinematic = false;
        }

        mountRider = null;
        riderTransform = null;
    }

    public void SetTargetPosition(Vector3 pos, float minRange = -1f, float maxRange = -1f)
    {
        targetPosition = pos;

        // A negative range, such as the -1 default, leaves the stored value unchanged. For
        // example, SetTargetPosition(p, 2) updates the minimum to 2 and keeps the old maximum.
        if (minRange >= 0)
            minDistanceFromTarget = minRange;

        if (maxRange >= 0)
            maxDistanceFromTarget = maxRange;
    }
}
