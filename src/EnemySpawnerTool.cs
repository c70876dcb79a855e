/*
 * Debug panel that cycles through every entity model name and spawns the selected model in the
 * party leader's room as a hostile target. The arrow buttons or the scroll wheel move the index,
 * wrapping at both ends. Spawning registers threat and forces the enemy to target the leader.
 */
using UnityEngine;
using System.Collections.Generic;


public class EnemySpawnerTool : MonoBehaviour {
	public static EnemySpawnerTool instance;
	
	public string currentEnemyName;
	[HideInInspector]
	public List<string> AllEnemyModelNames = new List<string>();
	public int currentIndex;
	public UILabel enemyNameLabel;
	
	void Start() {
		
		instance = this;
		
		
		// Start hides the panel right after setting the static instance, so Update and scrolling
		// run only after Show activates it again.
		gameObject.SetActive(false);
		
		AllEnemyModelNames = EntityModelManager.instance.GetModelNames();
		SetEntityModelName();
	}
	
	public void SetEntityModelName() {
		currentEnemyName = AllEnemyModelNames[currentIndex];
		enemyNameLabel.text = AllEnemyModelNames[currentIndex];
	}
	public void Show() { gameObject.SetActive(true);  }
	public void Hide() { gameObject.SetActive(false); }
	
	public void OnSpawnButtonClicked(){
		int contentLevel = Singleton<SettingsManager>.instance.GetContentLevel();
		
		
		string aiProfileName = "use_abilities_in_sequence_and_die";
		
		Vector2 offsets = new Vector2(0.5f, 0.2f);
		// The enemy spawns at fixed offsets and the current content level, and it drops no loot
		// and grants no XP on death.
		GameEntity enemy = Enemy.Spawn(EntityModelManager.instance.GetModel(currentEnemyName), null, LandingPartyHandler.instance.leader.currentRoom, offsets, Vector2.zero, contentLevel) as GameEntity;
		enemy.SetSpawnLootOnDeath(false);
		enemy.SetRewardsXpOnDeath(false);
		
		if(!string.IsNullOrEmpty(aiProfileName))
		{
			EntityAIProfile profile = EntityAIProfileManager.instance.GetProfile(aiProfileName, null);
			enemy.ai.SetProfile(profile);
		}
		
		LandingPartyHandler.instance.leader.currentRoom.RegisterThreatEntity(enemy, true);
		// A large threat value plus an override target makes the leader this enemy's target.
		enemy.threat.IncreaseThreat(LandingPartyHandler.instance.leader, 10000f);
		enemy.SetOverrideTargetEntity(LandingPartyHandler.instance.leader);

	}
	
	void Update(){
		if(Input.GetAxis("Mouse ScrollWheel") < 0){ // back
			OnPreviousEnemyButtonClicked();
		}
		if(Input.GetAxis("Mouse ScrollWheel") > 0){ // forward
			OnNextEnemyButtonClicked();
		}
	}
	
	public void OnPreviousEnemyButtonClicked(){
		currentIndex--;
		// Wraps around: with 5 names, going back from 0 gives 4, and going forward from 4 gives 0.
		if(currentIndex < 0){
			currentIndex = AllEnemyModelNames.Count - 1;
		}
		SetEntityModelName();
	}
	
	public void OnNextEnemyButtonClicked(){
		currentIndex++;
		if(currentIndex >= AllEnemyModelNames.Count){
			currentIndex = 0;
		}
		SetEntityModelName();
	}
}
