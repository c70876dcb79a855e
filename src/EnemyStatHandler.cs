/*
 * Loads enemy definitions and enemy groups from XML and answers queries on them by model name,
 * model group, danger cost and tags. ParseXml sends each file to one of two loaders.
 * LoadEnemyStats builds per-model stat templates and keeps them in one list and in per-model-group
 * lists, each sorted by ascending dangerCost. LoadEnemyGroupsFromFile fills enemyGroups. The group
 * queries price each group through CalculateTotalDangerCost, which reads the templates at query
 * time. Name and description nodes without a StringTabKey are given one, and the file is written
 * back.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;

public class EnemyStatHandler : DataHandler<EnemyStatHandler> {
	/// <summary>
	/// Set when a name or description gains a new StringTabKey, so that ParseXml writes the file
	/// back.
	/// </summary>
	bool saveToo;

	/// <summary>
	/// Template stats keyed by model name; GetEntityStats hands out clones of these.
	/// </summary>
	public Dictionary<string,EntityStats> enemyEntityStatsTemplateList;
	/// <summary>
	/// All templates in ascending dangerCost order; templates with equal costs keep their load
	/// order.
	/// </summary>
	public List<EntityStats> dangerCostSortedEntityTemplates;
	/// <summary>
	/// Per model group, taken from each model's ModelInfo, the templates in ascending dangerCost
	/// order.
	/// </summary>
	public Dictionary<string, List<EntityStats>> groupSortedDangerCostSortedEntityTemplateLists;

	public Dictionary<string, EnemyGroup> enemyGroups = new Dictionary<string, EnemyGroup>();
	
	/// <summary>
	/// With no tags every group is returned; otherwise a group is returned once if it has any of
	/// the tags, and the break stops a second add.
	/// </summary>
	public List<EnemyGroup> GetEnemyGroups(params string[] tags) {
		List<EnemyGroup> groups = new List<EnemyGroup>();

		foreach (var group in enemyGroups) {
			if (tags.Length > 0) {
				foreach (var tag in tags) {
					if (group.Value.Tags.Contains(tag)) {
						groups.Add(group.Value);
						break;
					}
				}
			} else {
				groups.Add(group.Value);
			}
		}

		return groups;
	}

	/// <summary>
	/// Keeps groups whose own cost plus the cost of every transitive subgroup lies within the
	/// inclusive range; e.g. a group costing 10 with one subgroup costing 5 totals 15 and passes
	/// for the range 10 to 20.
	/// </summary>
	public List<EnemyGroup> GetEnemyGroups(float minTotalDangerCost, float maxTotalDangerCost, params string[] tags) {
		List<EnemyGroup> groups = new List<EnemyGroup>();

		var allGroups = GetEnemyGroups(tags);
		foreach (var group in allGroups) {
			var subGroups = GetSubGroups(group);

			float totalDangerCost = 0f;

			totalDangerCost += CalculateTotalDangerCost(group);

			foreach (var subGroup in subGroups) {
				totalDangerCost += CalculateTotalDangerCost(subGroup);
			}

			if (totalDangerCost >= minTotalDangerCost && totalDangerCost <= maxTotalDangerCost) {
				groups.Add(group);
			}
		}

		return groups;
	}

	public float CalculateTotalDangerCost(EnemyGroup group) {
		float totalDanger = 0f;

		// An entry naming a model group counts that group's average cost. Otherwise it counts its
		// model's dangerCost, or nothing if the model is unknown, in which case GetEntityStats
		// logs a warning.
		foreach (var enemy in group.Enemies) {
			if(!string.IsNullOrEmpty(enemy.group)) {
				totalDanger += GetModelGroupAverageDangerCost(enemy.group);
			} else {
				var stats = GetEntityStats(enemy.model);
				if (stats != null)
					totalDanger += stats.dangerCost;
			}
		}

		return totalDanger;
	}

	/// <summary>
	/// Collects subgroups depth first, putting deeper ones before the subgroup that names them and
	/// adding each group once; names not in enemyGroups are skipped.
	/// </summary>
	public List<EnemyGroup> GetSubGroups(EnemyGroup group) {
		List<EnemyGroup> subGroups = new List<EnemyGroup>();

		foreach (var subGroup in group.SubGroups) {
			if (enemyGroups.ContainsKey(subGroup)) {
				EnemyGroup actualSubGroup = MonoSingletonMultiScene<EnemyStatHandler>.instance.enemyGroups[subGroup];

				var nextSubGroups = GetSubGroups(actualSubGroup);
				foreach (var nextSubGroup in nextSubGroups) {
					if (!subGroups.Contains(nextSubGroup))
						subGroups.Add(nextSubGroup);
				}

				if (!subGroups.Contains(actualSubGroup))
					subGroups.Add(actualSubGroup);
			}
		}

		return subGroups;
	}

	/// <summary>
	/// Plain mean of the group's dangerCost values, e.g. 2 and 4 give 3; an unknown group counts as
	/// 0.
	/// </summary>
	float GetModelGroupAverageDangerCost(string modelGroupName) {
		if (groupSortedDangerCostSortedEntityTemplateLists.ContainsKey(modelGroupName)) {
			int actualCount = 0;
			float dangerCostSum = 0f;
			List<EntityStats> entityStats = groupSortedDangerCostSortedEntityTemplateLists[modelGroupName];
			foreach (var stats in entityStats) {
				dangerCostSum += stats.dangerCost;
				actualCount++;
			}

			return dangerCostSum / actualCount;
		} else {
			return 0;
		}
	}

	protected override void Awake() {
		base.Awake();
		enemyEntityStatsTemplateList = new Dictionary<string, EntityStats>();
		dangerCostSortedEntityTemplates = new List<EntityStats>();
		groupSortedDangerCostSortedEntityTemplateLists = new Dictionary<string, List<EntityStats>>();
	}

	/// <summary>
	/// Clears the three template collections before reloading. enemyGroups is not cleared, and
	/// LoadEnemyGroupsFromFile skips loading while it holds entries, so groups stay as first
	/// loaded.
	/// </summary>
	public override void LoadFiles() {
		enemyEntityStatsTemplateList.Clear();
		dangerCostSortedEntityTemplates.Clear();
		groupSortedDangerCostSortedEntityTemplateLists.Clear();
		base.LoadFiles();
	}

	protected override void ParseXml(XmlDocument xmlDoc, string fileName) {
		saveToo = false;
		// A file with at least one enemy element is read as stat data; any other file is read as a
		// group list.
		XmlNodeList enemyList = xmlDoc.GetElementsByTagName("enemy");

		if (enemyList != null && enemyList.Count != 0) {
			LoadEnemyStats(enemyList);
		} else {
			LoadEnemyGroupsFromFile(xmlDoc);
		}

		// Written back only if UpdateLanguageReference added a key, together with the language
		// reverse dictionary.
		if (saveToo) {
			xmlDoc.Save(fileName);
			Language.SaveReverseDictionary();
		}
	}

	void LoadEnemyGroupsFromFile(XmlDocument doc) {
		// Groups load only into an empty dictionary, so once one group file has added entries,
		// later group files are ignored.
		if (enemyGroups.Count != 0)
			return;

		var rootNode = doc.DocumentElement;
		if (rootNode != null) {
			foreach (XmlElement enemyGroupNode in rootNode.ChildNodes) {
				EnemyGroup group = new EnemyGroup();
				foreach (XmlAttribute attribute in enemyGroupNode.Attributes) {
					if (attribute.Name == "tags") {
						// tags and subGroups are comma lists with each item trimmed, e.g. "a, b"
						// gives a and b.
						var tags = attribute.InnerText.Split(',');
						foreach (var tag in tags) {
							group.Tags.Add(tag.Trim());
						}
					}

					if (attribute.Name == "subGroups") {
						var subgroups = attribute.InnerText.Split(',');
						foreach (var subGroup in subgroups) {
							group.SubGroups.Add(subGroup.Trim());
						}
					}

					if (attribute.Name == "name")
						group.id = attribute.Value;

					// An unparsable patrol value leaves Patrol false.
					if (attribute.Name == "patrol")
						bool.TryParse(attribute.Value, out group.Patrol);
				}

				foreach (XmlElement enemyDataNode in enemyGroupNode.ChildNodes) {
					var data = new EnemyGroup.EnemyData();
					// Members of patrol groups default to the formation profile; an aiProfile
					// attribute overrides either default.
					data.aiProfile = group.Patrol ? "enemy_formation" : "enemy_default";

					if (enemyDataNode.HasAttribute("model"))
						data.model = enemyDataNode.GetAttribute("model");
					if (enemyDataNode.HasAttribute("group"))
						data.group = enemyDataNode.GetAttribute("group");
					if (enemyDataNode.HasAttribute("aiProfile"))
						data.aiProfile = enemyDataNode.GetAttribute("aiProfile");
					// xOffset and yOffset are required: a missing attribute yields an empty
					// string, which float.Parse rejects with an exception.
					data.xOffset = float.Parse(enemyDataNode.GetAttribute("xOffset"));
					data.yOffset = float.Parse(enemyDataNode.GetAttribute("yOffset"));

					group.Enemies.Add(data);
				}

				try {
					// Dictionary.Add throws on a repeated id, so the first group with that id is
					// kept and the repeat is logged.
					enemyGroups.Add(group.id, group);
				} catch {
					Debug.LogError("Duplicate enemygroup found: " + group.id + "!");
				}

			}
		}
	}

	/// <summary>
	/// For name and description nodes, returns the StringTabKey; if it is absent, one is first
	/// created from the node text and stored as an attribute. Other nodes give null.
	/// </summary>
	string UpdateLanguageReference(XmlNode node) {
		if (node == null)
			return null;

		switch (node.Name) {
			case "name":
			case "description":
				XmlElement element = node as XmlElement;

				if (!element.HasAttribute("StringTabKey")) {
					string key = Language.AddToReverseDictionary(node.InnerText);
					element.SetAttribute("StringTabKey", key);
					saveToo = true;
					return key;
				}
				return element.GetAttribute("StringTabKey");
			default:
				break;
		}
		return null;
	}

	void LoadEnemyStats(XmlNodeList enemyList) {
		if (enemyList != null) {
			foreach (XmlNode node in enemyList) {
				XmlNodeList list = node.ChildNodes;
				string nameTranslation = null;
				string modelName = string.Empty;
				string name = string.Empty;
				// Defaults used when a child node is missing: primary stats 1, level 1, movement
				// speed 0.55, randomly spawnable and a valid bounty target.
				float primaryStrength = 1f;
				float primaryAgility = 1f;
				float primarySpeed = 1f;
				float primaryStamina = 1f;
				float primaryIntelligence = 1f;
				float primaryWillpower = 1f;
				float baseHealthPoints = 0f;
				int minLevel = 1;
				float minXpGained = 0f;
				string aiSpecialization = null;
				string weaponName = null;
				float dangerCost = 0.0f;
				float hitRadius = 0.0f;
				float baseMovementSpeed = 0.55f;
				bool isCritter = false;
				bool randomSpawn = true;
				bool bountyTarget = true;
				EventHint hint = null;
				List<System.Type> abilities = new List<System.Type>();
				List<System.Type> actions = new List<System.Type>();

				foreach (XmlAttribute attribute in node.Attributes) {
					if (attribute.Name == "model") {
						modelName = attribute.InnerText;
					}
				}

				foreach (XmlNode childNode in list) {
					if (childNode.Name == "name") {
						name = childNode.InnerText;
						nameTranslation = UpdateLanguageReference(childNode);
					} else if (childNode.Name == "strength") {
						primaryStrength = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "agility") {
						primaryAgility = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "speed") {
						primarySpeed = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "stamina") {
						primaryStamina = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "intelligence") {
						primaryIntelligence = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "willpower") {
						primaryWillpower = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "baseHP") {
						baseHealthPoints = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "minlvl") {
						minLevel = int.Parse(childNode.InnerText);
					} else if (childNode.Name == "minxpgained") {
						minXpGained = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "weaponName") {
						weaponName = childNode.InnerText;
					} else if (childNode.Name == "aiProfile") {
						aiSpecialization = childNode.InnerText;
					} else if (childNode.Name == "dangerCost") {
						dangerCost = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "hitRadius") {
						hitRadius = float.Parse(childNode.InnerText);
					} else if (childNode.Name == "baseMovementSpeed") {
						baseMovementSpeed = float.Parse(childNode.InnerText);
					} else if(childNode.Name == "isCritter") {
						// Integer flags: 0 is false and any other number is true; non-numeric text
						// throws.
						isCritter = int.Parse(childNode.InnerText) != 0;
					} else if (childNode.Name == "randomSpawn") {
						randomSpawn = int.Parse(childNode.InnerText) != 0;
					} else if (childNode.Name == "validBountyTarget") {
						bountyTarget = int.Parse(childNode.InnerText) != 0;
					} else if (childNode.Name == "hint") {
						string input = childNode.InnerText;
						int distance = 1;
						// The hint type defaults to dialogue; type "event" gives subEvent and
						// "generate" gives generate, and distance defaults to 1.
						EventHint.Type type = EventHint.Type.dialogue;

						foreach (XmlAttribute attribute in childNode.Attributes) {
							if (attribute.Name == "type") {
								if (attribute.InnerText == "event") {
									type = EventHint.Type.subEvent;
								} else if (attribute.InnerText == "generate") {
									type = EventHint.Type.generate;
								}
							} else if (attribute.Name == "distance") {
								distance = int.Parse(attribute.InnerText);
							}
						}
						hint = new EventHint(type, input, distance);
					} else if (childNode.Name == "ability") {
						string abilityName = childNode.InnerText;
						// Ability and action names are resolved to types and kept only if valid;
						// invalid names are logged and dropped.
						System.Type ability = EnemyAbilityHandler.Parse(abilityName);
						if (EnemyAbilityHandler.IsValidAbility(ability)) {
							abilities.Add(ability);
						} else {
							Debug.LogWarning("Enemy ability '" + abilityName + "' is not a valid ability type!");
						}
					} else if (childNode.Name == "action") {
						string abilityName = childNode.InnerText;
						System.Type action = EntityActionHandler.Parse(abilityName);
						if (EntityActionHandler.IsValidAbility(action)) {
							actions.Add(action);
						} else {
							Debug.LogWarning("Entity action '" + abilityName + "' is not a valid action type!");
						}
					}
				}

				EntityStats entityStats = new EntityStats();
				entityStats.SetPrimaryStats(primaryStrength,
					primaryAgility,
					primarySpeed,
					primaryStamina,
					primaryIntelligence,
					primaryWillpower,
					baseHealthPoints,
					minLevel,
					minXpGained,
					name);
				entityStats.SetEnemyValues(aiSpecialization,
					weaponName,
					hint,
					dangerCost,
					hitRadius,
					baseMovementSpeed,
					modelName,
					isCritter,
					randomSpawn,
					bountyTarget,
					abilities.ToArray(),
					actions.ToArray());
				entityStats.translationKey = nameTranslation;

				// Inserts before the first template with a strictly greater cost, which keeps the
				// list sorted and equal costs in load order; e.g. for costs 1, 3, 3, 5 a new 3
				// goes in at index 3. If no cost is greater, the loop ends with i equal to Count
				// and the template is appended.
				if (dangerCostSortedEntityTemplates.Count == 0) {
					dangerCostSortedEntityTemplates.Add(entityStats);
				} else {
					int i = 0;
					for (i = 0; i < dangerCostSortedEntityTemplates.Count; i++) {
						if (dangerCostSortedEntityTemplates[i].dangerCost > entityStats.dangerCost) {
							dangerCostSortedEntityTemplates.Insert(i, entityStats);
							break;
						}
					}
					if (i == dangerCostSortedEntityTemplates.Count) {
						dangerCostSortedEntityTemplates.Insert(i, entityStats);
					}
				}

				// Model names must be unique, since Dictionary.Add throws on a repeated key.
				enemyEntityStatsTemplateList.Add(modelName, entityStats);

				GameObject go = EntityModelManager.instance.GetModel(modelName);
				// Templates whose model is not found stay in the two main collections but join no
				// model group list.
				if (go == null)
					continue;

				ModelInfo modelInfo = go.GetComponent<ModelInfo>();
				// The template is added to each of the model's groups by the same sorted insertion
				// as above.
				foreach (string group in modelInfo.modelGroups) {
					if (!groupSortedDangerCostSortedEntityTemplateLists.ContainsKey(group))
						groupSortedDangerCostSortedEntityTemplateLists.Add(group, new List<EntityStats>());

					if (groupSortedDangerCostSortedEntityTemplateLists[group].Count == 0) {
						groupSortedDangerCostSortedEntityTemplateLists[group].Add(entityStats);
					} else {
						int i = 0;
						for (i = 0; i < groupSortedDangerCostSortedEntityTemplateLists[group].Count; i++) {
							if (groupSortedDangerCostSortedEntityTemplateLists[group][i].dangerCost > entityStats.dangerCost) {
								groupSortedDangerCostSortedEntityTemplateLists[group].Insert(i, entityStats);
								break;
							}
						}
						if (i == groupSortedDangerCostSortedEntityTemplateLists[group].Count) {
							groupSortedDangerCostSortedEntityTemplateLists[group].Insert(i, entityStats);
						}
					}
				}
			}
		}
	}

	public EntityStats GetRandomEntityStatUnderDangerLevel(string grouppp, float dangerLvl) {
		EntityStats toReturn = null;

		if (groupSortedDangerCostSortedEntityTemplateLists.ContainsKey(grouppp)) {
			// Keeps costs strictly below dangerLvl; e.g. costs 2, 4 and 6 with level 5 leave 2 and
			// 4, and one is picked uniformly. Returns null when the group is unknown or nothing
			// qualifies.
			var filteredEntityTemplates = groupSortedDangerCostSortedEntityTemplateLists[grouppp].FindAll(delegate (EntityStats e) { return e.dangerCost < dangerLvl; });
			if (filteredEntityTemplates.Count == 0)
				return toReturn;

			int rand = Random.Range(0, filteredEntityTemplates.Count);
			return filteredEntityTemplates[rand];
		}

		return toReturn;
	}

	public EntityStats GetRandomEntityStat(string group, int eventLevel) {
		EntityStats toReturn = null;

		if (groupSortedDangerCostSortedEntityTemplateLists.ContainsKey(group)) {
			int randId = -1;
			int i = 0;
			// Makes up to 20 random picks and accepts the first template with minLevel at most
			// eventLevel and randomSpawn set; if all 20 miss, null is returned even when a match
			// exists.
			for (i = 0; i < 20; i++) {
				randId = Random.Range(0, groupSortedDangerCostSortedEntityTemplateLists[group].Count);
				if (groupSortedDangerCostSortedEntityTemplateLists[group][randId].minLevel <= eventLevel) {
					if (groupSortedDangerCostSortedEntityTemplateLists[group][randId].randomSpawn)
						break;
				}
			}

			if (i == 20)
				return null; //There is no entitity of this group and level!

			return groupSortedDangerCostSortedEntityTemplateLists[group][randId];
		}

		return toReturn;
	}

	public EntityStats GetEntityStats(string modelName) {
		if (enemyEntityStatsTemplateList.ContainsKey(modelName)) {
			// Returns the template's Clone() rather than the stored object; unknown models log a
			// warning and give null.
			return enemyEntityStatsTemplateList[modelName].Clone();
		} else {
			Debug.LogWarning("Enemy Model '" + modelName + "' not defined in enemylist.xml! Stats for this enemytype will be null or random (or randomly null)!");
			return null;
		}
	}

	void ValidateReadData() {
		List<string> debugDataList = new List<string>();

		// Uses 20 buckets of 5 danger points each: a group costing 37 lands in bucket (int)(20 *
		// 0.37) = 7, reported as 35 - 40.
		int[] stackedTotalHealth = new int[20]; // every 5 percent

		foreach (var groupEntry in enemyGroups) {
			var gr = groupEntry.Value;

			float danger = CalculateTotalDangerCost(gr);
			stackedTotalHealth[((int)((20) * (danger / 100)))]++;
		}

		string debug = string.Empty;
		for (int i = 0; i < stackedTotalHealth.Length; i++) {
			debug = (i * 5).ToString() + " - " + ((i + 1) * 5).ToString() + " : "  + stackedTotalHealth[i];
			debugDataList.Add(debug);
		}

		File.Delete("d:\\enemygroups.txt");
		File.WriteAllLines("d:\\enemygroups.txt", debugDataList.ToArray());
	}
}
