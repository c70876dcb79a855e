/*
 * Gives a MonoBehaviour subclass a static instance that points at the most recently awakened
 * object; destroying that object clears it.
 */
using UnityEngine;

public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T myInstance;
	
	protected MonoSingleton() {}
	
	
	
	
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
		// Each Awake overwrites the reference, so the last object to wake wins.
		myInstance = this as T;
	}
	
	protected virtual void OnDestroy()
	{
		if (isInstance)
		{
			myInstance = null;
		}
	}
}
