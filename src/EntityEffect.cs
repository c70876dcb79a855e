/*
 * Places a particle effect on a game entity and keeps it there. Create instantiates a prefab under
 * the entity's effect anchor, while an effect whose manualParentGameEntity is set attaches itself
 * in Start through ManualCreate. Both compute a local offset from placement and entityHeight, and
 * record a world offset measured with the anchor unrotated. Update then pins the effect to the
 * parent's position plus that offset, so it does not swing round with the parent's rotation.
 * DestroyEffect stops emission before a delayed destroy.
 */
using UnityEngine;

public class EntityEffect : MonoBehaviour
{
	public enum Placement
	{
		above, head, centre, feet, mouth
	}

	public Placement placement;

	public Vector3 offset = Vector3.zero;


	/// <summary>
	/// Defaults to true and is hidden in the Inspector. The visible dontKeepWorldOffset switch is
	/// what turns off world-offset pinning.
	/// </summary>
	[HideInInspector]
	public bool keepWorldOffset = true;
	private Vector3 worldOffset;

	public bool keepPosition;
	public bool keepRotation;
	public bool initialRotationFromParent;

	public Vector3 defaultRotation = Vector3.zero;

	public GameEntity manualParentGameEntity;

	private Vector3 originalPosition;
	private Transform myTransform;

	private float zOffset;

	public bool dontKeepWorldOffset;

	float[] emitRates;

	/// <summary>
	/// Example: entityHeight 1.2 with Placement.head gives a local offset of (0, 1.2, z), plus the
	/// prefab's own offset. Feet and mouth add no height here, because mouth is handled only in
	/// ManualCreate.
	/// </summary>
	public static GameObject Create(GameEntity entity, GameObject prefab)
	{
		Transform transform;
		if(entity.particleEffectPosition != null){
			transform = entity.particleEffectPosition;
		}
		else{
			transform = entity.transform;
		}
		Vector3 offset = Vector3.zero;

		EntityEffect effect = prefab.GetComponent<EntityEffect>();

		if(effect != null)
		{
			switch(effect.placement)
			{
			case Placement.above:
				offset.y += entity.entityHeight + 0.15f;
				break;
			case Placement.head:
				offset.y += entity.entityHeight;
				break;
			case Placement.centre:
				offset.y += entity.entityHeight / 2;
				break;
			}
		}

		if(effect != null)
		{
			offset += effect.offset;
		}
		// Each effect's z is lowered by a random 0.1 to 0.2, so stacked effects end up at slightly
		// different depths.
		offset.z -= Random.Range(0.1f,0.2f);

		// The same conversion is redone below, and that second result is the one kept.
		Vector3 worldPoint = transform.TransformPoint(offset);

		GameObject go = Instantiate(prefab);

		EntityEffect ef = go.GetComponent<EntityEffect>();

		if( ef != null)
		{
			if(ef.keepWorldOffset && !ef.dontKeepWorldOffset)
			{
				// The anchor's rotation is zeroed only while the offset is measured, so
				// worldOffset ignores the anchor's current facing. The rotation is restored right
				// after.
				Quaternion q = transform.transform.rotation;
				transform.transform.rotation = Quaternion.identity;

				worldPoint = transform.TransformPoint(offset);

				ef.worldOffset = worldPoint - transform.transform.position;

				transform.transform.rotation = q;
			}
		}

		go.transform.parent = transform;
		go.transform.localPosition = offset;

		if(ef != null)
		{
			ef.originalPosition = offset;
		}
		return go;
	}

	private void ManualCreate()
	{
		Transform transform = manualParentGameEntity.transform;
		Vector3 offset = Vector3.zero;

		EntityEffect entity = this;

		if(entity != null)
		{
			switch(entity.placement)
			{
			case Placement.above:
				offset.y += manualParentGameEntity.entityHeight + 0.15f;
				break;
			case Placement.head:
				offset.y += manualParentGameEntity.entityHeight;
				break;
			case Placement.mouth:
				offset.y += manualParentGameEntity.entityHeight-0.0248f;//this is a weird amount, but it is the difference between the height given and the head
				break;
			case Placement.centre:
				offset.y += manualParentGameEntity.entityHeight / 2;
				break;
			}
		}

		offset.z -= Random.Range(0.1f,0.2f);

		Vector3 worldPoint = transform.TransformPoint(offset);

		if(keepWorldOffset && !dontKeepWorldOffset)
		{
			Quaternion q = transform.transform.rotation;
			transform.transform.rotation = Quaternion.identity;
			
			worldPoint = transform.TransformPoint(offset);
			
			worldOffset = worldPoint - transform.transform.position;
			
			transform.transform.rotation = q;
		}

		this.transform.parent = transform;
		this.transform.localPosition = offset;
		
	}

	/// <summary>
	/// Turns off emission on every child particle system, then destroys the object after time
	/// seconds (default 1), so particles already emitted can play out in that window. A null object
	/// is ignored.
	/// </summary>
	public static void DestroyEffect(GameObject effectObject,float time=1f)
	{
		if(effectObject == null)
			return;
		ParticleSystem[] systems = effectObject.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem system in systems)
		{
			system.emissionRate = 0;
			system.enableEmission = false;
		}
		Destroy(effectObject,time);
	}

	void Awake()
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		emitRates = new float[systems.Length];
		for(int i=0;i<systems.Length;++i)
		{
			emitRates[i] = systems[i].emissionRate;
		}
	}

	void Start ()
	{
		if(manualParentGameEntity != null)
		{
			ManualCreate();
		}
		myTransform = transform;

		if(initialRotationFromParent){
			// Adds 180 to the yaw whenever the parent's Euler y is anything other than exactly 0.
			// This needs a parent, as does keepRotation in Update.
			myTransform.rotation = Quaternion.Euler(defaultRotation+new Vector3(0,myTransform.parent.rotation.eulerAngles.y==0?0:180,0));
		}

		if(keepPosition)
		{
			zOffset = myTransform.localPosition.z;
		}
	}
	
	void Update ()
	{

		if(keepRotation){
			myTransform.rotation = Quaternion.Euler(defaultRotation+new Vector3(0,myTransform.parent.rotation.eulerAngles.y==0?0:180,0));
		}

		UpdatePosition();
	}

	void UpdatePosition()
	{
		if(keepPosition)
		{
			Vector3 v = myTransform.localPosition;
			// Reads the y component of the parent's quaternion, which is 0 with no yaw and ±1 at
			// 180 degrees yaw. For a turned parent it mirrors the stored local z.
			v.z = myTransform.parent.rotation.y == 0 ? zOffset : -zOffset;
			myTransform.localPosition = v;
		}
		if(keepWorldOffset && !dontKeepWorldOffset && myTransform.parent != null)
		{
			myTransform.position = myTransform.parent.position + worldOffset;
		}
	}

	public void ToggleEmission(bool enabled)
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		for(int i=0;i<systems.Length;++i)
		{
			systems[i].enableEmission = enabled;
		}
	}
}
