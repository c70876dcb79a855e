/*
 * Keeps an avatar camera on whichever object was last set as its parent. Either SetParentObject
 * overload snaps it there and sets its orthographic size. Update then eases it toward that target
 * each frame while the camera is enabled.
 */
using UnityEngine;

public class AvatarCameraManager: MonoSingleton<AvatarCameraManager>
{	
	public Camera avatarCamera;
	
	private GameObject parentObject;
	private GameEntity parentGameEntity;
	private bool isGameEntity;
	private Vector3 targetPosition;
	
	private Vector3 avatarCameraOffset;
	private float cameraSizeOverride=-1;

	public void SetParentObject(GameObject newParent)
	{
		parentObject=newParent;
		isGameEntity=false;
		transform.position=new Vector3(parentObject.transform.position.x,parentObject.transform.position.y,transform.position.z);
		TalkingObject talkingObject=newParent.GetComponent<TalkingObject>();
		// Offset and size override are replaced only when a TalkingObject is present; otherwise
		// the values left by the previous call stay.
		if (talkingObject!=null) {
			avatarCameraOffset=talkingObject.avatarCameraOffset;
			cameraSizeOverride=talkingObject.avatarCameraSizeOverride;
		}
		avatarCamera.orthographicSize=(cameraSizeOverride<0)? .15f:cameraSizeOverride;
	}
	
	public void SetParentObject (GameEntity newParent)
	{
		parentObject=newParent.gameObject;
		parentGameEntity=newParent;
		isGameEntity=true;
		cameraSizeOverride=-1;
		avatarCameraOffset=Vector3.zero;
		// Aims at 85% of the entity height above its origin, so height 2 gives y + 1.7, plus the
		// entity's image offset.
		transform.position=new Vector3(parentGameEntity.transform.position.x,parentGameEntity.transform.position.y+parentGameEntity.entityHeight*.85f,transform.position.z)+parentGameEntity.avatarImageOffset;
		avatarCamera.orthographicSize=.15f;
	}

	void Start ()
	{
	}

	void Update ()
	{
		if (avatarCamera.enabled) {
			if (isGameEntity) {
				targetPosition=new Vector3(parentGameEntity.transform.position.x,parentGameEntity.transform.position.y+parentGameEntity.entityHeight*.85f,transform.position.z)+parentGameEntity.avatarImageOffset;
				// A lerp factor of deltaTime*4 moves about 7% of the remaining distance per frame
				// at 60 fps.
				transform.position=Vector3.Lerp(transform.position,targetPosition,Time.deltaTime*4);
			}
			else {
				targetPosition=new Vector3(parentObject.transform.position.x,parentObject.transform.position.y, parentObject.transform.position.z<-10?-11:-10)+avatarCameraOffset;
				if (parentObject.transform.position.z<-10)
					transform.position=targetPosition;
				else
					transform.position=Vector3.Lerp(transform.position, targetPosition,Time.deltaTime*4);
			}
		}
	}
}
