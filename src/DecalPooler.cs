/*
 * Keeps, for each configured DecalSprite tag, a fixed ring of pre-instantiated, inactive
 * FloorDecal objects and hands them out oldest first. Awake registers the first instance as the
 * static instance, Start builds one pool per Prefabs entry, and GetPooledDecal walks each pool's
 * ring so the least recently handed-out decal is the one reused.
 */
using System.Collections.Generic;

using UnityEngine;

public class DecalPooler : MonoBehaviour
{
	private static DecalPooler myInstance;
	internal List<PoolerData> Poolers = new List<PoolerData>();
	public List<PoolerPrefabData> Prefabs = new List<PoolerPrefabData>();

	public static DecalPooler instance
	{
		get
		{
			return myInstance;
		}
	}

	void Awake()
	{
		if (myInstance == null)
		{
			myInstance = this;
		}

	}
	void Start()
	{
		foreach(var prefdata in Prefabs)
		{
			CreatePooler(prefdata);
		}

	}

	void CreatePooler(PoolerPrefabData prefdata)
	{
		PoolerData Pooler = new PoolerData();
		Pooler.tag = prefdata.Tag;
		Pooler.maxDecals = prefdata.amount;

		Pooler.decalPool = new FloorDecal[Pooler.maxDecals];

		for (int i = 0; i < Pooler.maxDecals; i++)
		{
			GameObject decal = Instantiate(prefdata.Prefab);
			decal.SetActive(false);
			Pooler.decalPool[i] = decal.GetComponent<FloorDecal>();
		}

		Poolers.Add(Pooler);
	}
	PoolerData GetPooler(DecalSprite tag)
	{
		foreach(var pool in Poolers)
		{
			if (pool.tag == tag)
				return pool;
		}
		return null;
	}
	PoolerPrefabData GetPrefab(DecalSprite tag)
	{
		foreach (var pool in Prefabs)
		{
			if (pool.Tag == tag)
				return pool;
		}
		return null;
	}

	/// <summary>
	/// Returns null for a tag with no pool, including before Start has run. The decal comes back
	/// deactivated for the caller to place and activate, and the index wraps: with amount 3 it goes
	/// 0, 1, 2, 0.
	/// </summary>
	public FloorDecal GetPooledDecal(DecalSprite tag)
	{
		PoolerData pooler = GetPooler(tag);
		if (pooler == null)
		{
			Debug.Log("Decal Pooler cant find prefab for ("+ tag.ToString() + ")");
			return null;
		}

		FloorDecal tempdecal = pooler.decalPool[pooler.currentOldest];
		pooler.decalPool[pooler.currentOldest].gameObject.SetActive(false);

		pooler.currentOldest += 1;
		if (pooler.currentOldest >= pooler.maxDecals)
			pooler.currentOldest = 0;

		return tempdecal;
	}
}

[System.Serializable]
public class PoolerPrefabData
{
	public GameObject Prefab;
	public DecalSprite Tag;
	public int amount;
}
public class PoolerData
{
	internal DecalSprite tag;
	internal int currentOldest;
	internal int maxDecals;
	internal FloorDecal[] decalPool;
}
