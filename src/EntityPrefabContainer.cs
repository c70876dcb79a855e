/*
 * Holds prefabs and materials for entity blood, shadows, status effects, floor colliders, dissolve
 * particles and character sprites.
 */
using UnityEngine;

public class EntityPrefabContainer : MonoBehaviour {
	public GameObject bloodPrefab;
	
	public PhysicMaterial physicsMaterial;
	
	public GameObject blobShadowPrefab;
	
	public GameObject statusEffectPrefab;
	
	public Material mosaicMaterial;
	
	public GameObject floorColliderPrefab;
	
	public GameObject dissolveParticlePrefab;
	
	public Material characterSpriteMaterial;
}
