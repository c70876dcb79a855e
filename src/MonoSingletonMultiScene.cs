/*
 * Keeps one MonoBehaviour of type T alive across scene loads. The first object to wake becomes the
 * static instance, and any later copy destroys its own GameObject.
 */
using UnityEngine;

public abstract class MonoSingletonMultiScene<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T myInstance;
	
	protected MonoSingletonMultiScene() {}
	
	public static T instance
	{
		get { return myInstance; }
	}
	
	protected bool	isInstance
	{
		get { return this == myInstance; }
	}
	
	protected virtual void Awake()
	{
		if (myInstance != null)
		{
			// The duplicate's OnDestroy leaves the stored instance untouched, because isInstance
			// is false for it.
			DestroyImmediate(gameObject);
		}
		else
		{
			myInstance = this as T;
			DontDestroyOnLoad(gameObject);
		}
	}
	
	protected virtual void OnDestroy()
	{
		if (isInstance)
		{
			myInstance = null;
		}
	}
	
	public static void DestroyInstance()
	{
		if (myInstance != null)
		{
			NGUITools.Destroy(myInstance.gameObject);
			// Cleared here directly as well as through OnDestroy.
			myInstance = null;
		}
	}
}
