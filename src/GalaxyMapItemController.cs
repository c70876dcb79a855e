/*
 * Shows one target of the galaxy map (planet, market station, enemy ship or wormhole) as an NGUI
 * item and relays hover, click and selection between that target and the GalaxyMap singleton.
 * Assigning the target property builds the item's look, seeding Unity's global Random from the
 * target so the random parts come out the same for that target each time. Start, which relies on
 * that assignment having happened, hooks the enemy ship and planet events, and OnDestroy removes
 * the same handlers. Update finds the shared hover and selection objects by name and keeps the
 * selection marker on the inspected target. Enemy ships also own a separate trail object that the
 * MoveLineRenderer coroutine slides from the ship toward its next grid cell.
 */
using UnityEngine;
using System.Collections;
using System;

public class GalaxyMapItemController : MonoBehaviour {

	/// <summary>
	/// Background sprite of the item: a market sprite for stations, the planet sprite for planets.
	/// </summary>
	public UI2DSprite planetSphereBG;
	public UI2DSprite planetSphereClouds;

	public UI2DSprite bossIcon;
	public UI2DSprite questIcon;
	public UI2DSprite questStatusIcon;
	public GameObject completedIcon;
	public GameObject onHoveredSprite;
	public GameObject onSelectedSpriteBottom;
	/// <summary>
	/// Fetched from onSelectedSpriteBottom in Update the first time this item is the inspected
	/// target.
	/// </summary>
	UI2DSprite onSelected2DSprite;
	public GameObject onSelectedSpriteTop;

	/// <summary>
	/// Shared tooltip object. Update finds it by name when unset, and then reads popupBackground,
	/// popupLabel and infoComp from it.
	/// </summary>
	public GameObject galaxyMapTargeInfo;
	GalaxyMapTargetInfo infoComp;

	//for market level icons
	public UI2DSprite marketplaceIcon;
	public UI2DSprite hireCrewIcon;
	public UI2DSprite blackMarketIcon;
	public UI2DSprite shipyardIcon;
	public UI2DSprite marketSelectedIcon;

	public Sprite questQuestionMark;
	public Sprite questExclamationMark;

	/// <summary>
	/// Instantiated in Start for enemy ships only. Its first child becomes arrow, which
	/// MoveLineRenderer looks up the first time it runs.
	/// </summary>
	public GameObject lineRendererPrefab;
	GameObject lineInstance;
	TrailRenderer lineRenderer;
	GameObject arrow;

	/// <summary>
	/// Start and OnAttack set its endpoints between grid cells converted to local coordinates.
	/// </summary>
	public TweenPosition startPosTween;
	public UILabel actionTimerLabel;

	public TweenPosition positionTweener;
	public UIPlayTween tweenPlayer;
	public UIPlayTween attackTweenPlayer;
	public UIButton button;

	public TweenRotation planetCloudRotator;

	/// <summary>
	/// Static, so every item reuses the one object found by the "MiniMap" tag.
	/// </summary>
	static GameObject miniMapInstance;

	UISprite popupBackground;
	UILabel popupLabel;

	public GameObject militarySpritePrefab;

	/// <summary>
	/// marketSprites is indexed by a station's marketLevel. questSprites index 0 is the question
	/// mark and index 1 the exclamation mark.
	/// </summary>
	public Sprite[] marketSprites;
	public Sprite[] questSprites;

	public Sprite abyssSprite;
	public Sprite planetSprite;

	public Color companyQuestColour;
	public Color primQuestColour;
	public Color oldQuestColour;


	MapTarget mapTarget;
		/// <summary>
		/// Must be assigned before Start runs, because Start and Update read it without further
		/// checks.
		/// </summary>
		public MapTarget target {
		get { return mapTarget; }
		set{
			mapTarget = value;


			// The previous global seed is kept so that the seeding below stays local to this
			// setter and is put back at the end.
			int randomSeed = UnityEngine.Random.seed;
			UnityEngine.Random.seed = mapTarget.seed;
			// All market icons are hidden first, so only the station branch below can show any of
			// them.
			if(marketplaceIcon != null){
				NGUITools.SetActive(marketplaceIcon.gameObject, false);
			}
			if(hireCrewIcon != null) {
				NGUITools.SetActive(hireCrewIcon.gameObject, false);
			}
			if(blackMarketIcon != null) {
				NGUITools.SetActive(blackMarketIcon.gameObject, false);
			}
			if(shipyardIcon != null) {
				NGUITools.SetActive(shipyardIcon.gameObject, false);
			}
			if(mapTarget.targetType == MapTargetType.enemyShip) {
					((EnemyShipTarget)mapTarget).OnMove += OnMove;
			}

			// && binds tighter than ||, so this reads HasBoss(true) || (abyss && finalBossActive).
			// An abyss planet therefore shows the boss icon once that story event is active, even
			// without its own boss.
			bool hasBoss = target.HasBoss(true) || mapTarget.mapType == MapType.abyss && MonoSingleton<ProgressManager>.instance.IsEventActive(StoryLineEvent.finalBossActive);
			if(target.targetType == MapTargetType.planet && bossIcon!=null) {
					NGUITools.SetActive(bossIcon.gameObject, hasBoss);
			}

			if(target.targetType ==MapTargetType.marketStation) {


				// The station bobs between 3 units above and 3 units below its placed position.
				// The seeded tweenFactor starts each station at its own point in the cycle.
				TweenPosition tweener = GetComponent<TweenPosition>();
				tweener.from = transform.localPosition + new Vector3(0, 3, 0);
				tweener.to = transform.localPosition + new Vector3(0, -3, 0);

				tweener.tweenFactor = UnityEngine.Random.Range(0f, 1f);
	
				tweener.enabled = true;

				// Every station shows the marketplace icon. The crew, shipyard and black market
				// icons depend on what the station offers.
				NGUITools.SetActive(marketplaceIcon.gameObject, true);

				MarketStationTarget marketStation = (MarketStationTarget)mapTarget;

				if(marketStation.CanHireCrew()) {
					NGUITools.SetActive(hireCrewIcon.gameObject, true);	
				}
				if(marketStation.ShipyardAvailable()) {
					NGUITools.SetActive(shipyardIcon.gameObject, true);
				}
				if(marketStation.blackMarketAvailable) {
					NGUITools.SetActive(blackMarketIcon.gameObject, true);
				}
				// marketLevel must be a valid index into marketSprites.
				planetSphereBG.sprite2D = marketSprites[marketStation.marketLevel];

				// Both dimensions are the sprite's texture size scaled by the same fixed factor
				// and truncated to int.
				planetSphereBG.width = (int)(marketSprites[marketStation.marketLevel].textureRect.width * 1.1304347826086956521739130434783f );
				planetSphereBG.height = (int)(marketSprites[marketStation.marketLevel].textureRect.height * 1.1304347826086956521739130434783f );
			}
			else if(mapTarget.targetType == MapTargetType.planet) {
				// Abyss planets skip the sprite and cloud setup here and keep their prefab look.
				// They still get the quest icon refresh below.
				if(target.mapType != MapType.abyss) {
					SetupPlanetSprites(planetSphereBG, planetSphereClouds, button);
					// Half of the targets, chosen by the seed, spin their clouds toward -360. The
					// rest keep the rotator's preset end angle.
					if(UnityEngine.Random.Range(0, 100) < 50) {
						planetCloudRotator.to = new Vector3(0, 0, -360);
					}
					// Duration and phase are drawn from the seeded generator, so a given planet
					// always spins the same way.
					planetCloudRotator.duration = UnityEngine.Random.Range(17f, 24f);
					planetCloudRotator.tweenFactor = UnityEngine.Random.Range(0f, 1f);
					planetCloudRotator.enabled = true;

					// The hover colour is defaultColor at 80% brightness and fully opaque. For a
					// forest planet, defaultColor (18,189,41)/255 gives about (14,151,33)/255.
					button.hover = new Color(button.defaultColor.r * 0.8f, button.defaultColor.g * 0.8f, button.defaultColor.b * 0.8f, 1.0f);
				}
				RefreshQuestIcon();
			}


			// The completed marker follows the claimed flag at the time of assignment.
			NGUITools.SetActive(completedIcon, mapTarget.claimed);
			UnityEngine.Random.seed = randomSeed;
		}
	}


	/// <summary>
	/// The icon shows only for a quest that is not completed, on a target that does not spawn a
	/// boss. The status sprite needs at least two questSprites. A quest that is not recently
	/// requested takes the old colour. Otherwise the colour is chosen by quest giver, and any other
	/// giver keeps the icon's current colour.
	/// </summary>
	public void RefreshQuestIcon() {
		if(questIcon == null) {
			return;
		}
		MapTargetQuest quest = mapTarget.quest;
		bool showIcon = (quest != null && !quest.completed && !mapTarget.spawnsBoss);
		NGUITools.SetActive(questIcon.gameObject, showIcon);
		if(showIcon && questStatusIcon != null && questSprites.Length >= 2) {
			if(mapTarget.previouslyVisited) {
				questStatusIcon.sprite2D = questSprites[1]; //exclamation
			}
			else {
				questStatusIcon.sprite2D = questSprites[0]; //question
			}
			
			//colour
			if(!quest.recentlyRequested) {
				questStatusIcon.color = oldQuestColour;
			}
			else if(quest.questGiver == QuestGiverType.theCompany) {
				questStatusIcon.color = companyQuestColour;
			}
			else if(quest.questGiver == QuestGiverType.primordialAgent) {
				questStatusIcon.color = primQuestColour;
			}
		}
	}

	/// <summary>
	/// Serves both this item's own sprites (with its button) and the shared hover preview in
	/// GalaxyMap (with a null button). The cast requires a PlanetTarget.
	/// </summary>
	void SetupPlanetSprites(UI2DSprite planetBG, UI2DSprite planetClouds, UIButton planetButton) {
		PlanetTarget planetTarget = (PlanetTarget)mapTarget;

		planetBG.UpdateAnchors();
		planetBG.MarkAsChanged();

		planetBG.width = planetTarget.size;
		planetBG.height = planetTarget.size;
		// Clouds are half the planet size in integer division: size 101 gives 50.
		planetClouds.width = planetTarget.size/2;
		planetClouds.height = planetTarget.size/2;

		if(planetTarget.mapType == MapType.abyss) {
			planetBG.sprite2D = abyssSprite;
			planetBG.color = new Color(1, 1, 1);
			
			// Alpha 0 makes the clouds invisible on abyss planets.
			planetClouds.color = new Color(1, 1, 1, 0);
		} else {
			planetBG.sprite2D = planetSprite;
			// Biomes not listed keep whatever colours the sprites already had.
			switch(planetTarget.mapType) {
			case MapType.forestZone:
			case MapType.tutorialForest:
				planetBG.color = new Color(18f/255f, 189f/255f, 41f/255f);
				
				planetClouds.color = new Color(0f/255f, 193f/255f, 105f/255f);
				if(planetButton != null) {
					// This reads planetSphereBG rather than planetBG. The two are the same sprite
					// whenever a button is passed, because only the target setter passes one.
					planetButton.defaultColor = planetSphereBG.color;
				}
				break;
			case MapType.trychForest:
				planetBG.color = new Color(58f/255f, 255f/255f, 141f/255f);
				
				planetClouds.color = new Color(0f/255f, 234f/255f, 219f/255f);
				if(planetButton != null) {
					planetButton.defaultColor = planetSphereBG.color;
				}
				break;
			case MapType.mushroomForest:
				planetBG.color = new Color(222f/255f, 0f/255f, 0f/255f);
				
				planetClouds.color = new Color(255f/255f, 100f/255f, 0f/255f);
				if(planetButton != null) {
					planetButton.defaultColor = planetSphereBG.color;
				}
				break;
			case MapType.snowZone:
				planetBG.color = new Color(255f/255, 255f/255, 255f/255);
				
				planetClouds.color = new Color(255f/255, 255f/255, 255f/255);
				if(planetButton != null) {
					planetButton.defaultColor = planetSphereBG.color;
				}
				break;
			case MapType.ruinedCity:
				planetBG.color = new Color(174f/255, 171f/255, 253f/255);
				
				planetClouds.color = new Color(179f/255, 50f/255, 227f/255);
				if(planetButton != null) {
					planetButton.defaultColor = planetSphereBG.color;
				}
				break;
			case MapType.palmDesertZone:
				planetBG.color = new Color(255f/255, 167f/255, 73f/255);
				
				planetClouds.color = new Color(248f/255, 153f/255, 33f/255);
				if(planetButton != null) {
					planetButton.defaultColor = planetSphereBG.color;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Converts a grid cell to local coordinates centred on the map: x*node + node/2 -
	/// width*node/2. With node 10, width 20 and x 3, that is 30 + 5 - 100 = -65.
	/// </summary>
	void OnMove(int x, int y) {
		Vector3 destination = new Vector3(x * GalaxyMap.mapNodeSize + GalaxyMap.mapNodeSize/2.0f -GalaxyMap.instance.mapWidth * GalaxyMap.mapNodeSize/2.0f, 
		                                  y * GalaxyMap.mapNodeSize + GalaxyMap.mapNodeSize/2.0f -GalaxyMap.instance.mapHeight * GalaxyMap.mapNodeSize/2.0f, 
		                                  0);
		// The tween runs from wherever the item is now, so a move that starts mid-tween continues
		// smoothly from there.
		positionTweener.to = destination;
		positionTweener.from = transform.localPosition;
		tweenPlayer.tweenTarget = gameObject;
		tweenPlayer.Play(true);


		// The trail is hidden during the move. OnMoveFinished brings it back.
		if(target.targetType == MapTargetType.enemyShip) {
			DeactivateLineRenderer();
		}
	}

	public void OnMoveFinished( ) {
		if(target.targetType == MapTargetType.enemyShip) {
			((EnemyShipTarget)mapTarget).ChooseNextLocation();
			ActivateLineRenderer();
		}
	}

	public void OnAttack() {
		startPosTween.to = GalaxyMap.instance.GridToLocalCoords(new Vector2(target.x, target.y));
		// The tween's from is the attacked cell and its to is the ship's cell. Play(false) runs it
		// in reverse, so the ship moves from its own cell toward the attack target.
		startPosTween.from = GalaxyMap.instance.GridToLocalCoords(new Vector2(((EnemyShipTarget)mapTarget).attackTarget.x, ((EnemyShipTarget)mapTarget).attackTarget.y));
		attackTweenPlayer.Play(false);
		DeactivateLineRenderer();
	}

	public void OnAttackTweenFinished() {
		((EnemyShipTarget)mapTarget).AttackPlanet();
	}

	/// <summary>
	/// Removes exactly the handlers added in Start and in the target setter.
	/// </summary>
	void OnDestroy() {
		if(mapTarget.targetType == MapTargetType.enemyShip) {
			((EnemyShipTarget)mapTarget).OnAttack -= OnAttack;
			((EnemyShipTarget)mapTarget).OnMove -= OnMove;

			GalaxyMap.instance.OnDragGalaxyMap -= DeactivateLineRenderer;
			// Start subscribes this only when QuestScreen.instance exists, so it is removed under
			// the same check.
			if(QuestScreen.instance != null) {
				QuestScreen.instance.OnInvestigate -= DeactivateLineRenderer;
			}

			// The trail was instantiated without a parent, so it is not destroyed along with this
			// object and must be removed here.
			if(lineInstance != null) {
				Destroy(lineInstance);
			}

			((EnemyShipTarget)mapTarget).OnPreparingToAttack -= DeactivateLineRenderer;

			((EnemyShipTarget)mapTarget).OnRemove -= DeactivateSelectedSprites;
		}

		if(target.targetType == MapTargetType.planet) {
			((PlanetTarget)target).OnPopulationChange -= UpdatePopupText;
			((PlanetTarget)target).OnTradeRangeChange -= UpdateCircleRadius;
			((PlanetTarget)target).OnMilitaryChange -= OnMilitaryChange;
			target.OnClaimedChange -= OnTargetClaimedChange;
		}
	}

	/// <summary>
	/// The signature matches the OnClaimedChange event, and the arguments are not needed.
	/// </summary>
	public void OnTargetClaimedChange(MapTarget target, bool claimed) {
		UpdatePopupText();
	}

	/// <summary>
	/// Time of the last click seen by WasDoubleClicked. It starts at 0.
	/// </summary>
	float previousClickTime = 0;

	/// <summary>
	/// The label is shared by all items, so only the hovered target may write it. The text uses
	/// NGUI [rrggbb] colour tags and is appended in this order: name, station level, biome, boss,
	/// mission status, wormhole state, quest text, path cost.
	/// </summary>
	public void UpdatePopupText() {
		if(GalaxyMap.instance.hovered != target) {
			return;
		}
		popupLabel.text = "[00d6ff]"+target.targetName;

		string levelText = Language.GetTranslationByOriginal("Market Station Level");
		string level1 = Language.GetTranslationByOriginal("Buy & Sell items");
		string level2 = Language.GetTranslationByOriginal("Buy & Sell items, hire new crew members");
		string level3 = Language.GetTranslationByOriginal("Buy & Sell items, hire new crew members, buy new ships, build ship modules, deploy traps & turrets on your ship");

		if(mapTarget.targetType == MapTargetType.marketStation) {
			// Levels are shown one-based: marketLevel 0 prints level 1 with the level1
			// description. Values outside 0 to 2 add no level line.
			switch(((MarketStationTarget)mapTarget).marketLevel) {
			case 0:
				popupLabel.text += string.Format("\n[dddddd]{0}: [6aff00]{1}\n" + "[239ae5]{2}",levelText, ((MarketStationTarget)mapTarget).marketLevel + 1, level1);
				break;
			case 1:
				popupLabel.text += string.Format("\n[dddddd]{0}: [6aff00]{1}\n" +"[239ae5]{2}", levelText, ((MarketStationTarget)mapTarget).marketLevel + 1, level2);
				break;
			case 2:
				popupLabel.text += string.Format("\n[dddddd]{0}: [6aff00]{1}\n" +"[239ae5]{2}", levelText, ((MarketStationTarget)mapTarget).marketLevel + 1, level3);
				break;
			}
		}

		if(target.targetType == MapTargetType.planet) {
			popupLabel.text += string.Format("\n[dddddd]{0}: [239ae5]", Language.GetTranslationByOriginal("Biome Type")); 
			switch(target.mapType) {
				case MapType.forestZone:
				case MapType.tutorialForest:
					popupLabel.text += Language.GetTranslationByOriginal("Temperate Forest");//Forest
					break;
				case MapType.snowZone:
					popupLabel.text += Language.GetTranslationByOriginal("Cold Conifer Forest"); //Snow
					break;
				case MapType.palmDesertZone:
					popupLabel.text += Language.GetTranslationByOriginal("Desert"); //Desert
					break;
				case MapType.ruinedCity:
					popupLabel.text += Language.GetTranslationByOriginal("Ruined Humanoid Settlement");//Ruined City
					break;
				case MapType.mushroomForest:
					popupLabel.text += Language.GetTranslationByOriginal("Radioactive Fungi Forest");//Mushroom Forest
					break;
				case MapType.trychForest:
					popupLabel.text += Language.GetTranslationByOriginal("Moist Succulent Forest");//Trych Forest
					break;
				case MapType.abyss:
					popupLabel.text += Language.GetTranslationByOriginal("Desolated Planet");//The Abyss
					break;
			}
		}

		if(target.HasBoss(true)) {
			// The boss name is looked up in BossData by the target's bossType.
			popupLabel.text += string.Format("\n[dddddd]{0}: [239ae5]", Language.GetTranslationByOriginal("Strong energy signature detected")) + MonoSingleton<BossData>.instance[target.bossType].bossName;
		}

		if(target.quest != null) {
			popupLabel.text += string.Format("\n[dddddd]{0}: [239ae5]", Language.GetTranslationByOriginal("Mission Status"));
			if(target.quest.completed) {
				popupLabel.text += Language.GetTranslationByOriginal("Completed");
			}
			else if(target.previouslyVisited) {
				popupLabel.text += Language.GetTranslationByOriginal("In Process");
			}
			else {
				popupLabel.text += Language.GetTranslationByOriginal("Not Started");
			}
			// The mission source is listed only while the quest is still open.
			if(!target.quest.completed) {
				popupLabel.text += string.Format("\n[dddddd]{0}: [239ae5]", Language.GetTranslationByOriginal("Mission Source")) + GalaxyMap.instance.GetQuestGiverName(target.quest.questGiver);
			}
		}

		if(target.targetType == MapTargetType.wormhole) {
			WormholeTarget wormTarget = (WormholeTarget)target;
			popupLabel.text += string.Format("\n[dddddd]{0}: ", Language.GetTranslationByOriginal("Wormhole Status")) + (wormTarget.stable ? "[00dd00]"+ Language.GetTranslationByOriginal("Stable") : "[dd0000]"+ Language.GetTranslationByOriginal("Unstable") );
		}

		if(target.quest != null && !target.quest.completed) {
			EventQuest eq = target.quest.data.quest;
			if(!string.IsNullOrEmpty(target.quest.questDescription)) {
				// The placeholder %map% in the description becomes this target's name.
				string desc = target.quest.questDescription.Replace("%map%", target.targetName);
				popupLabel.text += "\n\n[dddddd]" + target.quest.questName + ": [239ae5]"+desc;
			}
			else {
				popupLabel.text += string.Format("\n\n[dddddd] {0}: [239ae5]", Language.GetTranslationByOriginal("Quest")) + eq.name;
			}
		}

		string twoLines = "Double-click to fly to orbit.";
		string pathCost = GalaxyMap.instance.GetHoverPathResourceCostText();
		if(pathCost != null) {
			// {0} is a newline. This gives a blank line, the cost text, a [-] that closes the
			// colour tag, another blank line, and the hint in cyan. Nothing is added when no path
			// cost is returned.
			popupLabel.text += string.Format("{0}{0}{2}[-]{0}{0}[00d6ff]{1}[-]", System.Environment.NewLine, twoLines, pathCost);
		}
	}

	public void UpdateMilitarySprites() {
	}

	public void OnMilitaryChange() {
		UpdateMilitarySprites();
	}

	/// <summary>
	/// Does nothing until Update has resolved the tooltip parts. SetHoveredTarget is called before
	/// UpdatePopupText, which only writes when GalaxyMap.instance.hovered is this target.
	/// </summary>
	private void ProcessHover() {
		if(popupBackground == null) {
				return;
			}

			if(galaxyMapTargeInfo == null) {
				return;
			}

			GalaxyMap.instance.ToggleHoverToolTip(false);

			GalaxyMap.instance.SetHoveredTarget(target);
			
			GalaxyMap.instance.somethingHovered = true;
			
			if(onHoveredSprite != null) {
				NGUITools.SetActive(onHoveredSprite, true);
				onHoveredSprite.transform.localPosition = transform.localPosition;
			}

			NGUITools.SetActive(galaxyMapTargeInfo, true);
			galaxyMapTargeInfo.transform.position = GalaxyMap.instance.GetGalaxyMapHoverTooltipPosition();

			UpdatePopupText();

			if(target.targetType == MapTargetType.planet) {
				NGUITools.SetActive(GalaxyMap.instance.hoverPlanetBG.gameObject, true);
				
				// Fills the shared hover preview with this planet's look. The null button leaves
				// button colours alone.
				SetupPlanetSprites(GalaxyMap.instance.hoverPlanetBG, GalaxyMap.instance.hoverPlanetClouds, null);
			}
			else {
				NGUITools.SetActive(GalaxyMap.instance.hoverPlanetBG.gameObject, false);
			}
				
			if(target.targetType == MapTargetType.marketStation) {

				// Exactly one of three icons is chosen: regular market only, regular plus black
				// market, or all three. Other combinations, such as regular plus shipyard, leave
				// the icons as they were.
				if(target.RegularMarketAvailable() && !target.BlackMarketAvailable() && !target.ShipyardAvailable()) {
					NGUITools.SetActive(infoComp.market1Icon.gameObject, true);
					NGUITools.SetActive(infoComp.market2Icon.gameObject, false);
					NGUITools.SetActive(infoComp.market3Icon.gameObject, false);
				}
				else if(target.RegularMarketAvailable() && target.BlackMarketAvailable() && !target.ShipyardAvailable()) {
					NGUITools.SetActive(infoComp.market1Icon.gameObject, false);
					NGUITools.SetActive(infoComp.market2Icon.gameObject, true);
					NGUITools.SetActive(infoComp.market3Icon.gameObject, false);
				}
				else if(target.RegularMarketAvailable() && target.BlackMarketAvailable() && target.ShipyardAvailable()) {
					NGUITools.SetActive(infoComp.market1Icon.gameObject, false);
					NGUITools.SetActive(infoComp.market2Icon.gameObject, false);
					NGUITools.SetActive(infoComp.market3Icon.gameObject, true);
				}
			}
			else {
				NGUITools.SetActive(infoComp.market1Icon.gameObject, false);
				NGUITools.SetActive(infoComp.market2Icon.gameObject, false);
				NGUITools.SetActive(infoComp.market3Icon.gameObject, false);
			}

			UpdateMilitarySprites();

			if(circleCreated) {
				NGUITools.SetActive(targetInfluenceCircle.cachedGameObject, true);
			}
	}

	/// <summary>
	/// The influence circle stays visible if this target is the inspected one.
	/// </summary>
	private void UnprocessHover() {
			GalaxyMap.instance.somethingHovered = false;
			if(onHoveredSprite != null && onHoveredSprite.activeInHierarchy) {
				NGUITools.SetActive(onHoveredSprite, false);
			}
			
			if(galaxyMapTargeInfo != null && galaxyMapTargeInfo.activeInHierarchy) {
				NGUITools.SetActive(galaxyMapTargeInfo, false);
			}
			GalaxyMap.instance.DeactivateLineRenderer();

			if(circleCreated && GalaxyMap.instance.inspected != target) {
				NGUITools.SetActive(targetInfluenceCircle.cachedGameObject, false);
			}
	}

	IEnumerator WaitForGalaxyMapConfirmation() {
		bool isAllowedToHover = false;
		yield return 0;
		yield return 0;
		if(GalaxyMap.instance.hoverAllowed) {
			isAllowedToHover = true;
		}
		if(isAllowedToHover) {
			ProcessHover();
		}
	}

	/// <summary>
	/// Waits two frames and then acts only if the galaxy map still allows hovering at that point.
	/// </summary>
	IEnumerator WaitForGalaxyMapClickConfirmation() {
		bool isAllowedToHover = false;
		yield return 0;
		yield return 0;
		if(GalaxyMap.instance.hoverAllowed) {
			isAllowedToHover = true;
		}
		
		if(isAllowedToHover) {
			ProcessClick();
		}
	}


	/// <summary>
	/// Hover is handled at once, without the two-frame check that clicks get.
	/// </summary>
	public void OnMouseHover(bool hovered) {
		if(hovered) {
			ProcessHover();
		}
		else {
			UnprocessHover();
		}
	}

	public void OnClick() {
			// Started by name, the same way the other coroutines here are started.
			StartCoroutine("WaitForGalaxyMapClickConfirmation");
	}

	/// <summary>
	/// Each call records its own time, so three clicks 0.3 s apart count the second and the third
	/// as double-clicks. With clicks at 10.0 and 10.3 the second returns true, and a third click at
	/// 11.0 returns false.
	/// </summary>
	public bool WasDoubleClicked() {
		bool doubleClicked = (Time.time - previousClickTime < 0.5f);
		previousClickTime = Time.time;
		return doubleClicked;
	}

	/// <summary>
	/// Clients and market stations ignore clicks. Selection changes only when this target is not
	/// already inspected, and only the host then broadcasts the choice. An enemy ship restarts its
	/// trail even when it was already selected.
	/// </summary>
	void ProcessClick () {
		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		if(target.targetType == MapTargetType.marketStation) {
			return;
		}

		if(GalaxyMap.instance.IsLockedToCurrentPosition()) {
			CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO SCAN"), Language.GetTranslationByOriginal("Can't scan another map target while a player is still docked with the market station"), null, Language.GetTranslationByOriginal("OK"));
			return;
		}
		
		if(GalaxyMap.instance.inspected != target) {
			SelectThis();
			if(MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
				HostSend.GameState.SelectMapTarget(null, target);
			}
		}
	   if( target.targetType == MapTargetType.enemyShip) {
			ActivateLineRenderer();
		}
		QuestScreen.instance.UpdateSelectLocationButton();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}

	/// <summary>
	/// Clients return at once. The circle stays if this target is still hovered.
	/// </summary>
	public void DeselectThis() {
		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		if(circleCreated && GalaxyMap.instance.hovered != target) {
			NGUITools.SetActive(targetInfluenceCircle.cachedGameObject, false);
		}
	}
	
	/// <summary>
	/// The previous selection is cleared before this target is marked, so the GalaxyMap never holds
	/// two inspected items.
	/// </summary>
	public void SelectThis() {
		
		GalaxyMap.instance.DeselectCurrentInspected();
		
		target.OnInspected();
		GalaxyMap.instance.SetCurrentTarget(target);


			Singleton<MapManager>.instance.SetInspectedMap(target);

			if(circleCreated) {
				NGUITools.SetActive(targetInfluenceCircle.gameObject, true);
			}
			
			if(target.targetType == MapTargetType.enemyShip) {
				((EnemyShipTarget)target).inspected = true;
			}

		if(miniMapInstance == null) {
			miniMapInstance = GameObject.FindGameObjectWithTag("MiniMap");
		}

		if(miniMapInstance != null) {
			// With the neutRadDetect tech, any target other than a station, shipyard or wormhole
			// gets the full minimap, and the minimap is deactivated first when the map is not yet
			// revealed. Without that tech, those three types deactivate the minimap and other
			// targets get the plain minimap.
			if(TechTree.host.neutRadDetect.achieved && target.targetType != MapTargetType.marketStation &&target.targetType != MapTargetType.shipYard &&target.targetType != MapTargetType.wormhole) {
				if(!target.mapRevealed) {
					GalaxyMapMinimapHandler.instance.DeactivateMinimap();
				}


				miniMapInstance.GetComponent<MiniMap>().CreateFullMinimap(target);
			}
			else {
			if(target.targetType == MapTargetType.marketStation|| target.targetType == MapTargetType.shipYard || target.targetType == MapTargetType.wormhole) {
				GalaxyMapMinimapHandler.instance.DeactivateMinimap();
			} else {
				miniMapInstance.GetComponent<MiniMap>().CreateMiniMap(target);
			}
			}
		}

			if(QuestScreen.instance != null) {
				QuestScreen.instance.UpdateSelectLocationButton();
			}
	}

	void Start() {
			if(target == null) {
				Debug.LogError("GalaxyMapItemController.target == null!");
			}
			if(target.targetType == MapTargetType.enemyShip) {
				((EnemyShipTarget)mapTarget).OnRemove += DeactivateSelectedSprites;

				if(startPosTween != null) {
					if(((EnemyShipTarget)mapTarget).stronghold == null){
						Debug.Log ("strongholdi oli nulli"); 
					}
					else
						// The entry tween runs from the stronghold to the ship's cell. A ship
						// without a stronghold keeps the tween's existing start position.
						startPosTween.from = GalaxyMap.instance.GridToLocalCoords(new Vector2(((EnemyShipTarget)mapTarget).stronghold.x, ((EnemyShipTarget)mapTarget).stronghold.y));
					// The else above covers only the from assignment, so this line runs whenever
					// startPosTween exists.
					startPosTween.to = GalaxyMap.instance.GridToLocalCoords(new Vector2(target.x, target.y));
					}

				((EnemyShipTarget)mapTarget).ChooseNextLocation();

				// Placed at this item's world position with no parent. OnDestroy destroys it.
				lineInstance = (GameObject)Instantiate (lineRendererPrefab, this.transform.position, Quaternion.identity);
				lineRenderer = lineInstance.GetComponent<TrailRenderer>();
				lineRenderer.material.color = new Color(225.0f / 255.0f, 48.0f / 255.0f, 18f / 255.0f, 255f);
				// Child 0 is the arrow sprite, coloured like the trail. MoveLineRenderer later
				// stores this same child in arrow.
				lineInstance.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = new Color(225.0f / 255.0f, 48.0f / 255.0f, 18f / 255.0f, 255f);

				GalaxyMap.instance.OnDragGalaxyMap += DeactivateLineRenderer;
				if(QuestScreen.instance != null) {
					QuestScreen.instance.OnInvestigate += DeactivateLineRenderer;
				}

				((EnemyShipTarget)mapTarget).OnAttack += OnAttack;
				((EnemyShipTarget)mapTarget).OnPreparingToAttack += DeactivateLineRenderer;

				// The trail stays hidden until the ship is clicked or finishes a move.
				DeactivateLineRenderer();
			}

			if(target.targetType == MapTargetType.planet) {
				target.OnClaimedChange += OnTargetClaimedChange;
				((PlanetTarget)target).OnPopulationChange += UpdatePopupText;
				((PlanetTarget)target).OnTradeRangeChange += UpdateCircleRadius;
				((PlanetTarget)target).OnMilitaryChange += OnMilitaryChange;
			}
	}

	/// <summary>
	/// No trail is shown while the ship is preparing to attack. Stopping before starting keeps only
	/// one MoveLineRenderer running.
	/// </summary>
	public void ActivateLineRenderer() {
		if(target.targetType == MapTargetType.enemyShip && ((EnemyShipTarget)target).preparingToAttack) {
				return;
		}

		StopCoroutine("MoveLineRenderer");
		StartCoroutine("MoveLineRenderer");
	}

	/// <summary>
	/// Also subscribed to map dragging, the investigate action and preparing to attack, so any of
	/// these hides the trail and arrow.
	/// </summary>
	public void DeactivateLineRenderer() {
		StopCoroutine("MoveLineRenderer");
		if(lineInstance != null) {
			lineInstance.SetActive(false);
		}

		if(arrow != null) {
		arrow.SetActive(false);
		}
	}

	/// <summary>
	/// Resets the trail at the ship and waits 1.1 times the trail's lifetime so old trail points
	/// expire. It then loops: the head advances from the ship toward the next cell and is shown
	/// only inside the map area, then the coroutine pauses, resets and repeats until stopped. nextX
	/// and nextY are read once, so a new destination needs a restart through ActivateLineRenderer.
	/// </summary>
	IEnumerator MoveLineRenderer() {

		if(arrow == null) {
			arrow = lineInstance.transform.GetChild(0).gameObject;
		}

		Vector3 curPos = GalaxyMap.instance.LocalToWorldCoords(transform.localPosition);
		arrow.SetActive(false);
		lineInstance.SetActive(true);
		float t = lineRenderer.time;
		lineInstance.transform.position = GalaxyMap.instance.LocalToWorldCoords(curPos) + new Vector3(0.0f , 0.0f , -0.01f);
		lineInstance.SetActive(false);
		
		yield return new WaitForSeconds(t * 1.1f);
		int nextX = ((EnemyShipTarget)mapTarget).nextX;
		int nextY = ((EnemyShipTarget)mapTarget).nextY;
		Vector3 nextPos = GalaxyMap.instance.GridToWorldCoords(new Vector2(nextX, nextY));
		while(true) { 

			curPos =  GalaxyMap.instance.LocalToWorldCoords(transform.localPosition);
			nextPos = GalaxyMap.instance.GridToWorldCoords(new Vector2(nextX, nextY));
			Vector3 dir = nextPos - curPos;
			dir.Normalize ();
			float fullMag = (nextPos - curPos).magnitude;
			float mag = 0;
			do {
				// The head moves at 1/1.4 world units per second, so a 2-unit path takes 2.8 s.
				// The clamp stops it exactly on the cell.
				mag += Time.deltaTime /1.4f;
				if (mag > fullMag) {
					mag = fullMag;
				}
				Vector3 pos = curPos + dir * mag + new Vector3(0.0f , 0.0f , -0.01f);
				if(GalaxyMap.instance.PointInsideMapArea(pos)) {
					lineInstance.SetActive (true);
					arrow.SetActive (true);
					lineInstance.transform.position = pos;
				}
				else {
					arrow.gameObject.SetActive(false);
				}


				arrow.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, Mathf.Atan2(dir.y , dir.x) * Mathf.Rad2Deg - 135.0f));

				yield return null;
			} while(mag < fullMag);
			
			yield return new WaitForSeconds( t * 1.1f);

			lineInstance.transform.position = GalaxyMap.instance.PathToWorldCoords(curPos) + new Vector3(0.0f , 0.0f , -0.01f);
			lineInstance.SetActive(false);
	}  
	}

	void UpdateActionTimerLabel() {
		// "N1" gives one decimal digit, for example 3.46 becomes 3.5.
		actionTimerLabel.text = ((EnemyShipTarget)target).timeTillAction.ToString("N1");
	}

	/// <summary>
	/// Shared scene objects are searched for by name on each frame until they are found. Tooltip
	/// parts are read once the tooltip object exists.
	/// </summary>
	void Update() {
		if(onHoveredSprite == null) {
			onHoveredSprite = GameObject.Find("GalaxyMapHoverSelection");
		}

		if(onSelectedSpriteBottom == null) {
			onSelectedSpriteBottom = GameObject.Find("GalaxyMapSelectedBottom");
		}

		if(onSelectedSpriteTop == null) {
			onSelectedSpriteTop = GameObject.Find("GalaxyMapSelectedTop");
		}

		if(galaxyMapTargeInfo == null) {
			galaxyMapTargeInfo = GameObject.Find("GalaxyMapTargetInfo");
		}
		else {
			if(popupBackground == null) {
				popupBackground = galaxyMapTargeInfo.transform.FindChild("Background").GetComponent<UISprite>();
			}
			if(popupLabel == null) {
				popupLabel = galaxyMapTargeInfo.transform.FindChild("Text").GetComponent<UILabel>();
			}
			if(infoComp == null) {
				infoComp = galaxyMapTargeInfo.GetComponent<GalaxyMapTargetInfo>();
			}
		}

		if(target.targetType == MapTargetType.enemyShip) {
			UpdateActionTimerLabel();
			
			// Clears the ship's inspected flag as soon as another target becomes the inspected
			// one.
			if(GalaxyMap.instance.inspected != target) {
				((EnemyShipTarget)target).inspected = false;
			}
		}

		if(GalaxyMap.instance.inspected == target && !mapTarget.toBeRemoved) {
			if(onSelected2DSprite != null && !onSelected2DSprite.enabled) {
				onSelected2DSprite.enabled = true;
			}
			if(onSelectedSpriteBottom != null) {
				if(!onSelectedSpriteBottom.activeInHierarchy) {
					NGUITools.SetActive(onSelectedSpriteBottom, true);
				}
				if(onSelected2DSprite == null) {
					onSelected2DSprite = onSelectedSpriteBottom.GetComponent<UI2DSprite>();
				}

				if(target.targetType == MapTargetType.planet) {
					// A planet's marker grows 10 per icon step from a base of 36, so icon 3 gives
					// 66, the same as the fixed size used for other targets.
					int size = ((PlanetTarget)target).icon * 10 + 36;
					onSelected2DSprite.width = size;
					onSelected2DSprite.height = size;
				}
				else {
					onSelected2DSprite.width = 66;
					onSelected2DSprite.height = 66;
				}
				
				onSelectedSpriteBottom.transform.localPosition = transform.localPosition;
			}
		}

		if(target.claimed) {
			CreateCircle2();
		}

		if(circleCreated) {
			UpdateCircleRadius();
		}
	}

	/// <summary>
	/// Subscribed in Start to the enemy ship's OnRemove event.
	/// </summary>
	public void DeactivateSelectedSprites() {
		if(onSelectedSpriteBottom != null) {
			NGUITools.SetActive(onSelectedSpriteBottom, false);
		}
	}

	/// <summary>
	/// Becomes true only in CreateCircle. The hover, selection and Update code checks it before
	/// touching the circle.
	/// </summary>
	bool circleCreated = false;
	UISprite targetInfluenceCircle;
	
	public void CreateCircle2() {
	}
	
	void UpdateCircleRadius() {
		if(target.targetType != MapTargetType.planet) {
			return;
		}
	}

	/// <summary>
	/// Builds a ring of radius 0.5 in local units as a child LineRenderer, once per item. The
	/// material's _CutRect holds the scroll panel's world rectangle.
	/// </summary>
	public void CreateCircle() {
		if(circleCreated) {
			return;
		}
		
		GameObject circle;
		circle = new GameObject();
		circle.transform.parent = gameObject.transform;
		circle.transform.localPosition = Vector3.zero;
		float theta = 0.1f;

		int size = (int)((2*Mathf.PI)/theta);


		LineRenderer lineRenderer = circle.AddComponent<LineRenderer>();
		lineRenderer.material = new Material(Shader.Find("PixelMarines/MiniMapRoomTexture"));

		Vector3 corner1 = GalaxyMap.instance.scrollView.panel.worldCorners[0];
		Vector3 corner2 = GalaxyMap.instance.scrollView.panel.worldCorners[2];

		// Corners are ordered so that _CutRect is always (minX, minY, maxX, maxY), whatever order
		// the panel reports them in.
		if(corner1.x > corner2.x) {
			float tmp = corner1.x;
			corner1.x = corner2.x;
			corner2.x = tmp;
		}

		if(corner1.y > corner2.y) {
			float tmp = corner1.y;
			corner1.y = corner2.y;
			corner2.y = tmp;
		}

		Vector4 v = new Vector4(corner1.x, corner1.y, corner2.x, corner2.y);

		lineRenderer.material.SetVector("_CutRect", v);

		lineRenderer.SetColors(Color.yellow, Color.red);
		lineRenderer.SetWidth(0.02f,0.02f);
		lineRenderer.SetVertexCount(size);
		lineRenderer.useWorldSpace = false;
		
		int pointSlot = 0;
		float x, y;
		float c = 0.5f;
		// The loop runs one step past 2π so the last point overlaps the start and closes the ring.
		// The vertex count grows with each point, so it ends equal to the number of points written
		// rather than the initial size.
		for(float i = 0;i < (2*Mathf.PI + theta); i += theta) {
			x = c * Mathf.Cos(i);
			y = c * Mathf.Sin(i);
			
			Vector3 pos = new Vector3(x, y, -0.01f);
			lineRenderer.SetVertexCount(pointSlot+1);
			lineRenderer.SetPosition(pointSlot, pos);
			pointSlot ++;
		}

		circleCreated = true;
	}
}
