/*
 * Indexes an inspector-assigned prefab array twice, by model name and by each group tag read from
 * the prefab's ModelInfo, and answers prefab and name lookups from those two dictionaries. Awake
 * builds both, so every lookup depends on it having run first. Random picks by group first ask
 * EnemyStatHandler for a stat entry whose model name is registered. If that fails, they fall back
 * to a uniform pick inside the group.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelManager : MonoBehaviour
{
	public GameObject[] modelPrefabs;

	Dictionary<string, int> modelIndices;
	Dictionary<string, List<int>> modelGroups;

	protected virtual void Awake()
	{
		modelIndices = new Dictionary<string, int>();
		modelGroups = new Dictionary<string, List<int>>();
		// Index advances even for null slots, so every stored index addresses modelPrefabs
		// directly.
		int index = 0;
		foreach(var obj in modelPrefabs)
		{
			if(obj == null)
			{
				index++;
				continue;
			}

			ModelInfo info = obj.GetComponent<ModelInfo>();
			// Prefabs without ModelInfo or with an empty name are left out of both dictionaries.
			if(info != null && info.modelName.Length > 0)
			{
                // A duplicate name is logged and the first registration of that name is kept.
                if (modelIndices.ContainsKey(info.modelName))
                {
                    Debug.Log("Nythän on niin, että " + info.modelName + " " + info.gameObject.name);
                }
				else
					modelIndices.Add(info.modelName, index);

				if(info.modelGroups != null)
				{
					foreach(string gName in info.modelGroups)
					{
						List<int> group;
						if(modelGroups.ContainsKey(gName))
							group = modelGroups[gName];
						else
						{
							group = new List<int>();
							modelGroups.Add(gName, group);
						}
						// A prefab listing the same group twice is stored twice, doubling its
						// chance in the fallback pick.
						group.Add(index);
					}
				}
			}
			index++;
		}
	}

	public GameObject GetModel(string modelName)
	{
		int modelIndex = GetModelIndex(modelName);
		if(modelIndex < 0) return null;
		return modelPrefabs[modelIndex];
	}

	public GameObject GetRandomModel()
	{
		return modelPrefabs[Random.Range(0, modelPrefabs.Length)];
	}

    public GameObject GetRandomModel(string group, int level = 1)
	{
		if(!modelGroups.ContainsKey(group)) return null;

        // The loop runs for values 20 down to 0, so at most 21 stat draws are tried.
        int attemptsLeft = 20;
        while (attemptsLeft >= 0)
        {
            var entityStat = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetRandomEntityStat(group, level);
            if (entityStat != null && modelIndices.ContainsKey(entityStat.entityModelName))
            {
                return modelPrefabs[modelIndices[entityStat.entityModelName]];
            }
            attemptsLeft--;
        }
        Debug.LogWarning("Warning: Could not find a random enemy model for group '" + group + "', falling back to completely random...");

        // Fall back to a random model within the same group
        List<int> groupIndices = modelGroups[group];
        // A group key is only created when an index is added, so this list is never empty.
        int index = groupIndices[Random.Range(0, groupIndices.Count)];
		return modelPrefabs[index];
	}

	private int GetModelIndex(string modelName)
	{
		if(modelIndices.ContainsKey(modelName))
			return modelIndices[modelName];
		// -1 marks an unknown name, which GetModel turns into null.
		return -1;
	}

	public List<string> GetModelNames(string modelGroup)
	{
		List<string> modelNames = new List<string>();

		if(modelGroups.ContainsKey(modelGroup))
		{
			List<int> group = modelGroups[modelGroup];
			foreach(int index in group)
			{
				// Group indices come only from prefabs that had a ModelInfo, so info is present
				// here.
				ModelInfo info = modelPrefabs[index].GetComponent<ModelInfo>();
				modelNames.Add(info.modelName);
			}
		}
		return modelNames;
	}

	public List<string> GetModelNames()
	{
		List<string> modelNames = new List<string>();

		foreach(GameObject prefab in modelPrefabs)
		{
			if(prefab != null)
			{
				ModelInfo info = prefab.GetComponent<ModelInfo>();
				modelNames.Add(info.modelName);
			}
		}
		return modelNames;
	}

	public bool IsModelGroup(string name)
	{
		return modelGroups.ContainsKey(name);
	}
}
