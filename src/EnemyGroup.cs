/*
 * Describes an enemy group: its members, each with a model, position offsets and an AI profile,
 * plus tags and named subgroups. ContainsElite checks each member's model for elite quality, then
 * recurses into the subgroups that EnemyStatHandler resolves.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyGroup
{
	public class EnemyData
	{
		public string group;
		public string model;
		public float xOffset;
		public float yOffset;
		public string aiProfile = "enemy_default";
	}

	public string id;

	public bool Patrol;
	
	public List<EnemyData> Enemies = new List<EnemyData>();
	public List<string> Tags = new List<string>();
	public List<string> SubGroups = new List<string>();
	
	public bool ContainsElite(int eventLevel)
	{
		foreach(EnemyData enemyData in Enemies)
		{
			// A member whose model can't be found is skipped instead of failing the check.
			GameObject modelObject = EntityModelManager.instance.GetModel(enemyData.model);
			if(modelObject == null)
				continue;
			
			Enemy enemyScript = modelObject.GetComponent<Enemy>();
			
			if(enemyScript != null && enemyScript.enemyQuality == EnemyQuality.elite)
			{
				return true;
			}
		}
		
		List<EnemyGroup> subGroups = EnemyStatHandler.instance.GetSubGroups(this);
		foreach(EnemyGroup subGroup in subGroups)
		{
			if(subGroup.ContainsElite(eventLevel))
			{
				return true;
			}
		}
		
		return false;
	}
}
