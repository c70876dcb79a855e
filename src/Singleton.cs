/*
 * Holds a static instance of a plain C# class. The first object constructed registers itself,
 * CreateInstance builds one on demand, and DestroyInstance calls the Destroy hook and then clears
 * the reference.
 */
using UnityEngine;

public abstract class Singleton<T> where T : Singleton<T>, new()
{
	private static T	myInstance	= null;
	
	
	
	protected Singleton()
	{
		if (myInstance == null)
		{
			myInstance = this as T;
		}
	}
	
	public static T		instance
	{
		get { return myInstance; }
	}
	
	protected bool isInstance
	{
		get { return this == myInstance; }
	}
	
	
	
	
	~Singleton()
	{
		if (myInstance == this)
		{
			myInstance = null;
		}
	}
	
	protected virtual void Destroy() {}
	
	public static T CreateInstance()
	{
		if (myInstance == null)
		{
			// The base constructor stores the new object, so later calls return that same object.
			return new T();
		}
		
		return myInstance;
	}
	
	public static void DestroyInstance()
	{
		if (myInstance != null)
		{
			myInstance.Destroy();
			myInstance = null;
		}
	}
}
