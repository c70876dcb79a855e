/*
 * Draws in-game text on the NGUI overlay: a timed centre message, typewriter speech bubbles that
 * track an entity or transform, pooled damage and money droplets, a stack of quest objectives and
 * a resurrection cost popup. Awake publishes the component as the static instance, and Start
 * builds the working lists and subscribes to the screenshot-mode toggle, so the list-based methods
 * need Start to have run. Each LateUpdate calls Process on every bubble and label, then drops the
 * ones that have finished. A bubble handles its own typing, confirmation, fade and destruction,
 * and the display only removes it from the list afterwards. Damage droplets are grouped per entity
 * in LabelsForEntity and released by that entity's death event.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MessageDisplay : MonoBehaviour {
	
	public GameObject bubblePrefab;
	public GameObject objectivePrefab;
	public GameObject uiRoot;
	
	public UILabel messageLabel;
	public UILabel waveTimerLabel;
	
	public UISprite resurrectionSprite;
	public UILabel resurrectionLabel;

	public Color crewDamageTextColor = Color.red;
	public Color enemyDamageTextColor = Color.white;
	List<MessageLabel> labels;
	List<MessageBubble> bubbles;
	
	static MessageDisplay myInstance;
	
	float hideMessageTime = 0;
	
	/// <summary>
	/// Counts bubbles added since the list was last empty at the start of a LateUpdate, not bubbles
	/// currently alive. New bubbles read it to stack their depth.
	/// </summary>
	int concurrentMessageBubbles = 0;
	public int concurrentBubbles => concurrentMessageBubbles;
	
	public UIWidget objectiveAnchor;
	
	/// <summary>
	/// Objectives keyed by random event. The MapTargetQuest map below keeps a separate set, and
	/// objectiveList holds both kinds in the order they were added, which sets their stacking order
	/// on screen.
	/// </summary>
	Dictionary<RandomEvent, UIObjectiveText> objectiveTexts;
	Dictionary<MapTargetQuest, UIObjectiveText> objectiveTexts2 = new Dictionary<MapTargetQuest, UIObjectiveText>();
	List<UIObjectiveText> objectiveList;

	public GameObject dropletLabelPrefab;
	public GameObject moneyLabelPrefab;

	/// <summary>
	/// Live damage droplets per entity. An entry is created on the first hit and removed when the
	/// entity's death event fires.
	/// </summary>
	public Dictionary<GameEntity, List<DropletLabelController>> LabelsForEntity = new Dictionary<GameEntity, List<DropletLabelController>>();
	public static MessageDisplay instance => myInstance;

	public float SearchForValidOffset (Vector3 pos) {
		float useOffset = 0;
		return useOffset;
	}
	
	void Awake(){
		myInstance = this;
	}
	
	// Use this for initialization
	void Start () {
		
		labels = new List<MessageLabel>();
		bubbles = new List<MessageBubble>();
		objectiveTexts = new Dictionary<RandomEvent, UIObjectiveText>();
		objectiveList = new List<UIObjectiveText>();
		
		NGUITools.SetActive(messageLabel.gameObject, false);
		NGUITools.SetActive(waveTimerLabel.gameObject, false);

		MonoSingleton<CombatUI>.instance.OnScreenshotModeToggle += OnScreenshotModeToggle;
	}
	
	void LateUpdate () {

		// A hideMessageTime of zero means no hide is pending, so the label is only switched off
		// once after each ShowMessage.
		if(hideMessageTime != 0)
		if(Time.time > hideMessageTime){
			NGUITools.SetActive(messageLabel.gameObject, false);
			hideMessageTime = 0;
		}

		//Bubble stuff
		if (bubbles.Count != 0) {
			foreach (MessageBubble message in bubbles)
				message.Process();
		} else
			concurrentMessageBubbles = 0;

		bubbles.RemoveAll(delegate(MessageBubble x) {
			return x.toBeDestroyed;
		});

		// A second pass closes bubbles whose speaker has died, unless the bubble is a death
		// message. It destroys the GameObject right away and then drops the entry from the list.
		foreach (MessageBubble bubble in bubbles) {
			if (bubble.label.entity != null && bubble.label.entity.dead && !bubble.deathMessage) {
				UnityEngine.Object.Destroy(bubble.instance);
				bubble.toBeDestroyed = true;
			}
		}
		bubbles.RemoveAll(delegate(MessageBubble x) {
			if (x.label.entity != null && x.label.entity.dead && !x.deathMessage) {
				return true;
			}
			return false;
		});


		//Other message stuff
		if(labels.Count == 0)
			return;
		
		
		foreach(MessageLabel message in labels){
			message.Process();
		}
		// A label is dropped once its age reaches labelFadeTime, which is showTime plus fadeTime.
		labels.RemoveAll(delegate(MessageLabel x){
			return (x.timeAlive >= x.labelFadeTime);
		});
		
	}
	
	/// <summary>
	/// Plays chatter for the speaker, queues the bubble and returns it so the caller can subscribe
	/// to its events. NoFollow makes the bubble fix its position on the first frame instead of
	/// tracking the entity.
	/// </summary>
	public MessageDisplay.MessageBubble AddBubble(string message, Entity entity, Vector3 pos, float width, float height, Color color, bool deathMessage = false, float timeAlive = 2.5f, bool confirmationRequired = false, bool NoFollow = false) {

		AudioHandler.instance.PlayGenericChatter(entity);

		// The label carries text, colour and speaker, and its showTime of timeAlive feeds the
		// bubble's hold time.
		MessageLabel newLabel = new MessageLabel(message, entity, color, timeAlive, 1.0f, null, NoFollow);
		MessageBubble newBubble = new MessageBubble(pos, width, height, newLabel, bubblePrefab, timeAlive, deathMessage, confirmationRequired, NoFollow);
		
		bubbles.Add(newBubble);
		concurrentMessageBubbles++;

		return newBubble;
	}

	/// <summary>
	/// Same as the entity overload, but anchored to a bare Transform. It plays no chatter and
	/// always follows its target.
	/// </summary>
	public MessageDisplay.MessageBubble AddBubble(string message, Transform targetTransform, Vector3 pos, float width, float height, Color color, bool deathMessage = false, float timeAlive = 2.5f, bool confirmationRequired = false) {

		MessageLabel newLabel = new MessageLabel(message, null, color, timeAlive, 1.0f, targetTransform);
		MessageBubble newBubble = new MessageBubble(pos, width, height, newLabel, bubblePrefab, timeAlive, deathMessage, confirmationRequired);

		bubbles.Add(newBubble);
		concurrentMessageBubbles++;

		return newBubble;
	}
	
	/// <summary>
	/// Merges a hit into the first droplet of the entity that is still accepting added damage
	/// (additionDuration &gt; 0) and returns. Otherwise it spawns a new droplet coloured by whether
	/// the entity is an NPC.
	/// </summary>
	public void AddOrUpdateDamageLabel(GameEntity entity, float damage, float intensity = 1f, bool isCrit = false) {
		if (!LabelsForEntity.ContainsKey(entity))
			LabelsForEntity.Add(entity, new List<DropletLabelController>());

		var existingLabels = LabelsForEntity[entity];
		if (existingLabels.Count > 0) {
			foreach (var label in existingLabels) {
				if (label.additionDuration > 0f) {
					label.AddDamage(damage);
					if (isCrit) label.DisplayCrit();
					return;
				}
			}

			// "N0" rounds to whole numbers with the current culture's group separator, for example
			// 1234.6 becomes "1,235" under en-US.
			var newLabel = AddDropletLabel(entity, true, damage.ToString("N0"), entity.isNPC ? enemyDamageTextColor : crewDamageTextColor, intensity);
			LabelsForEntity[entity].Add(newLabel);
			// Subscribes to the death event each time a new droplet is created for the entity.
			entity.OnEntityDeath += OnEntityDeath;

			newLabel.displayDamage = damage;
			if (isCrit) newLabel.DisplayCrit();
		}
		else {
			var newLabel = AddDropletLabel(entity, true, damage.ToString("N0"), entity.isNPC ? enemyDamageTextColor : crewDamageTextColor, intensity);
			LabelsForEntity[entity].Add(newLabel);
			newLabel.displayDamage = damage;
			entity.OnEntityDeath += OnEntityDeath;
			if (isCrit) newLabel.DisplayCrit();
		}
	}

	/// <summary>
	/// Detaches every droplet of the dead entity by clearing its owner and making additionDuration
	/// negative, so none accepts merged damage. It then drops the entity's entry and unsubscribes.
	/// </summary>
	public void OnEntityDeath(Entity entity, Entity killer) {
		var gameEntity = entity as GameEntity;
		if (LabelsForEntity.ContainsKey(gameEntity)) {
			foreach (var label in LabelsForEntity[gameEntity]) {
				label.ownerEntity = null;
				label.additionDuration = -.1f;
			}
			LabelsForEntity.Remove(gameEntity);
		}

		entity.OnEntityDeath -= OnEntityDeath;
	}

	/// <summary>
	/// Drops a pooled droplet from its entity's list when the pool reclaims it. It does nothing if
	/// the entity or the label is not registered.
	/// </summary>
	public void RecycleDamageLabelForEntity(GameEntity entity, DropletLabelController label) {
		if(LabelsForEntity.ContainsKey(entity) && LabelsForEntity[entity].Contains(label)) {
			LabelsForEntity[entity].Remove(label);
		}
	}

	/// <summary>
	/// Takes a droplet from the pool, reparents it under uiRoot, and starts it half a unit to the
	/// right or left and 1.5 units above the entity. The object is activated only after its text
	/// and colours are set.
	/// </summary>
	public DropletLabelController AddDropletLabel(GameEntity entity, bool directionRight, string text, Color color, float intensity = 1f, bool isCrit = false) {
		GameObject obj = MonoSingleton<PoolManager>.instance.GetPooledObject(isCrit ? PoolManager.PooledObjectTypes.dropletCritLabel : PoolManager.PooledObjectTypes.dropletLabel, true);
		Utils.SetParent(obj.transform, uiRoot.transform, true);
		// Intensity is capped at 4, so a request of 6 is set up as 4.
		var newIntensity = Mathf.Min(intensity, 4f);
		DropletLabelController labelController = obj.GetComponent<DropletLabelController>();
		labelController.SetupDroplet(entity, directionRight ? new Vector3(.5f, 1.5f, 0) : new Vector3(-.5f, 1.5f, 0), newIntensity, isCrit);
		labelController.label.text = text;
		labelController.label.color = color;
		// defaultColor stores the base colour so the controller can restore it later, for example
		// after a crit display.
		labelController.defaultColor = color;
		obj.SetActive(true);
		return labelController;
	}

	public void AddMoneyLabel(GameObject lootedMoney, string text, float intensity = .55f) {
		GameObject obj = MonoSingleton<PoolManager>.instance.GetPooledObject(PoolManager.PooledObjectTypes.moneyLabel, true);
		Utils.SetParent(obj.transform, uiRoot.transform, true);
		MoneyPickupLabel newDropletlbl = obj.GetComponent<MoneyPickupLabel>();
		// Starts the money label 0.2 units above the looted object, with a 0.7 unit upward offset
		// for its motion.
		newDropletlbl.SetupDroplet(lootedMoney.transform.position + new Vector3(0, .2f, 0), new Vector3(0, .7f, 0), intensity);
		newDropletlbl.label.text = text;
		newDropletlbl.label.color = Color.yellow;
		obj.SetActive(true);
	}
	
	public void ShowMessage(string message, float timeOnScreen){

		NGUITools.SetActive(messageLabel.gameObject, true);
		
		messageLabel.text = message.ToUpper();
		// LateUpdate hides the label once Time.time passes this moment. A new call replaces both
		// the text and the deadline.
		hideMessageTime = Time.time + timeOnScreen;
	}
	
	/// <summary>
	/// Creates one objective widget per quest on first use and re-stacks all objectives. Later
	/// calls only replace the text. Unlike the RandomEvent overload, an empty message is still
	/// shown.
	/// </summary>
	public void ShowQuestObjective(MapTargetQuest quest, string message){
		if(quest == null){
			return;
		}


		UIObjectiveText obj = null;
		
		if(objectiveTexts2.ContainsKey(quest)){
			obj = objectiveTexts2[quest];
		}else{

			GameObject go = NGUITools.AddChild(uiRoot.gameObject, objectivePrefab);

			obj = go.GetComponent<UIObjectiveText>();

			obj.SetQuest(quest);
			objectiveTexts2.Add(quest, obj);
			objectiveList.Add(obj);
			
			AnchorObjectiveTexts();
		}
		
		obj.SetObjective(message);
	}

	public void ShowQuestObjective(RandomEvent randomEvent, string message){
		// When the event's quest belongs to a parent other than the event itself, the message goes
		// to the parent's objective so they share one entry.
		if (randomEvent.quest != null && randomEvent.quest.parent != null && randomEvent.quest.parent != randomEvent) {
			ShowQuestObjective(randomEvent.quest.parent, message);
			return;
		}

		// Empty messages and events without a quest are ignored, and nothing is created for them.
		if(string.IsNullOrEmpty(message) || randomEvent.quest == null){
			return;
		}
		
		UIObjectiveText obj = null;
		
		if(objectiveTexts.ContainsKey(randomEvent)){
			obj = objectiveTexts[randomEvent];
		}else{
			GameObject go = NGUITools.AddChild(uiRoot.gameObject, objectivePrefab);
			
			obj = go.GetComponent<UIObjectiveText>();

			obj.SetQuest(randomEvent.quest);
			objectiveTexts.Add(randomEvent, obj);
			objectiveList.Add(obj);
			
			AnchorObjectiveTexts();
		}
		
		obj.SetObjective(message);
	}
	
	/// <summary>
	/// Only objectives registered by random event are removed here. The remaining entries are
	/// re-anchored to close the gap before the widget is destroyed.
	/// </summary>
	public void RemoveQuestObjective(RandomEvent randomEvent){
		if(!objectiveTexts.ContainsKey(randomEvent)){
			return;
		}
		
		UIObjectiveText obj = objectiveTexts[randomEvent];
		objectiveTexts.Remove(randomEvent);
		if(objectiveList.Contains(obj))	{
			objectiveList.Remove(obj);
		}
		AnchorObjectiveTexts();
		NGUITools.Destroy(obj.gameObject);
	}
	
	/// <summary>
	/// Stacks the objectives in list order. The first hangs from objectiveAnchor, inset 25 on each
	/// side, with its top at the anchor's bottom edge +10 and its bottom at -50, so it is 60 tall.
	/// Each later entry hangs below the previous entry's objective widget, from -15 to -75, which
	/// gives a 15 gap and the same 60 height.
	/// </summary>
	void AnchorObjectiveTexts(){
		
		UIWidget prevAnchor = null;
		
		foreach(UIObjectiveText obj in objectiveList){
			if(prevAnchor == null){
				obj.questName.leftAnchor.target = objectiveAnchor.transform;
				obj.questName.leftAnchor.Set(0,25);
				obj.questName.rightAnchor.target = objectiveAnchor.transform;
				obj.questName.rightAnchor.Set(1,-25);
				
				obj.questName.topAnchor.target = objectiveAnchor.transform;
				obj.questName.topAnchor.Set(0,10);
				obj.questName.bottomAnchor.target = objectiveAnchor.transform;
				obj.questName.bottomAnchor.Set(0,-50);
			}else{
				obj.questName.leftAnchor.target = prevAnchor.transform;
				obj.questName.leftAnchor.Set(0,0);
				obj.questName.rightAnchor.target = prevAnchor.transform;
				obj.questName.rightAnchor.Set(1,0);
				
				obj.questName.topAnchor.target = prevAnchor.transform;
				obj.questName.topAnchor.Set(0,-15);
				obj.questName.bottomAnchor.target = prevAnchor.transform;
				obj.questName.bottomAnchor.Set(0,-75);
			}
			prevAnchor = obj.objective;
		}
	}
	
	public void ShowResurrectionPopup(UILandingPartyGridButton landingPartyGridButton){
		if(!resurrectionSprite.gameObject.activeInHierarchy){
			NGUITools.SetActive(resurrectionSprite.gameObject, true);
		}
		// The multiplier is turned into the fraction still payable and clamped at zero. For
		// example, 0.25 leaves 0.75, and a base cost of 400 becomes 300.
		float pctCost = 1 - landingPartyGridButton.myCharacter.actualStatics.TotalResurrectionCostMultiplier();
		if(pctCost < 0){
			pctCost = 0;
		}
		float cost = Singleton<CloningLabManager>.instance.GetCloneMatterCost(landingPartyGridButton.myCharacter.crewMember) * pctCost;
		float mat = MonoSingletonMultiScene<GameManager>.instance.ship.matter;
		string costString = string.Empty;
		// The character is only affordable when matter strictly exceeds the cost. Equal amounts
		// take the red "not enough" branch.
		if(mat > cost){
			string costValueString = "[00ff00]" + cost.ToString("N0") + "[ffffff]";
			string costText = string.Format(Language.GetTranslationByOriginal("Cost: {0} matter"), costValueString);
			costString = string.Format("[{0}]", costText);

			string questText = string.Format(Language.GetTranslationByOriginal("{0}RESURRECT{1} the character by {2}double clicking{1} the icon."), "[00ee00]", "[ffffff]", "[8080ff]");
			resurrectionLabel.text = questText + " " + costString;
		}else{
			string costValueString = "[ff0000]" + cost.ToString("N0") + "[ffffff]";
			string costText = string.Format(Language.GetTranslationByOriginal("Cost: {0} matter"), costValueString);
			costString = string.Format("[{0}]", costText);
			resurrectionLabel.text = "[ff5050]" + Language.GetTranslationByOriginal("Not enough matter to clone character!") + " " + costString;
		}
		// Places the popup beside the grid button: half the sprite's width plus 20 to the right,
		// and (half its height − 17) down, scaled by the UI root so the offset holds at any UI
		// scale.
		resurrectionSprite.gameObject.transform.position = landingPartyGridButton.transform.position + new Vector3(uiRoot.transform.localScale.x * (resurrectionSprite.width/2f + 20f), uiRoot.transform.localScale.y * (-resurrectionSprite.height/2f + 17f), 0);
	}
	
	public void HideResurrectionPopup(){
		if(resurrectionSprite.gameObject.activeInHierarchy){
			NGUITools.SetActive(resurrectionSprite.gameObject, false);
		}
	}

	/// <summary>
	/// Screenshot mode hides every objective widget and shows them again when it is switched off.
	/// </summary>
	void OnScreenshotModeToggle(bool enabled) {
		foreach(var text in objectiveList) {
			NGUITools.SetActive(text.gameObject, !enabled);
		}
	}

	/// <summary>
	/// Screen-space text tied to an entity or override transform. It is fully opaque for
	/// labelVisibleTime, then fades and rises over the remaining time.
	/// </summary>
	public class MessageLabel {
		public string text;
		public Color textColor;
		
		public Rect posOnScreen;
		public Entity entity;
		public float labelVisibleTime;
		public float labelFadeTime;
		
		public float timeAlive;
		public Transform overrideTarget;
		public bool NoFollow;
		bool posUpdated;

		public MessageLabel(string message, Entity ent, Color col, float showTime, float fadeTime, Transform overrideTarget = null, bool NoFollow = false) {
			this.NoFollow = NoFollow;
			text = message;
			textColor = col;
			posOnScreen = new Rect(0, 0, 100, 20);
			this.entity = ent;
			
			// The starting position is taken from the entity, and an override transform wins if
			// both are set. The label sits 30 pixels below that point.
			if(Camera.main != null ){
				Vector3 originPos = Vector3.zero;
				
				if(ent != null){
					originPos = Camera.main.WorldToScreenPoint(ent.transform.position);
				}
				if(overrideTarget != null){
					originPos = Camera.main.WorldToScreenPoint(overrideTarget.position);
				}
				posOnScreen.x = originPos.x;
				posOnScreen.y = originPos.y - 30;
			}
			
			labelVisibleTime = showTime;
			labelFadeTime = showTime + fadeTime;
			timeAlive = 0;
			
			this.overrideTarget = overrideTarget;
		}
		
		public void Process(){
			
			if(timeAlive < labelVisibleTime){
				return;
			}
			
			// With showTime 2.5 and fadeTime 1, labelFadeTime is 3.5. At timeAlive 3.0 the fade
			// fraction is 0.5, so alpha is 0.5, and the label has risen a tenth of the screen
			// height.
			float pctFadeTime = (timeAlive - labelVisibleTime) / (labelFadeTime - labelVisibleTime);
			textColor.a = 1 - pctFadeTime;

			// NoFollow labels update their position once, on the first pass that reaches this
			// point, and then keep it.
			if(NoFollow){

				if (posUpdated)
					return;

			}

			Vector3 cameraXDir = Camera.main.WorldToViewportPoint(new Vector3(0, 0, -11.01f));
			cameraXDir.y = .5f;
			Vector3 cameraScreenXDir = Camera.main.ViewportToScreenPoint(cameraXDir);

			if(Camera.main != null ){
				Vector3 originPos = Vector3.zero;
				
				if(entity != null){
					originPos = Camera.main.WorldToScreenPoint(entity.transform.position);
				}
				if(overrideTarget != null){
					originPos = Camera.main.WorldToScreenPoint(overrideTarget.position);
				}
				posOnScreen.x = originPos.x;
				posOnScreen.y = originPos.y - 30 - pctFadeTime * (Screen.height/5f) + cameraScreenXDir.y;
			}
			
			timeAlive+=Time.deltaTime;

			if (NoFollow) {
				if (!posUpdated)
					posUpdated = true;
			}
		}
	}
	
	/// <summary>
	/// A speech bubble that types its text out character by character, follows its target with
	/// smoothing, and closes either after a timed fade or after the player confirms.
	/// </summary>
	public class MessageBubble {
		
		public BubbleStates State;
		
		public MessageLabel label;
		
		Rect dimensions;
		
		private const int minBubbleDepth = 100;
		
		GameObject bubbleInstance;
		
		float offsetX;
		float offsetY;
		
		public float showForSeconds;
		public float timeAlive;
		private float timeConfirmed;
		
		private UILabel uiLabel;

		private float charactersPerSec;
		private int currentChar;
		private int lineChar;

		public float textWriteTime;
		
		private UIPlayTween tweenPlayer;
		private TweenAlpha tweenAlpha;
		
		public bool toBeDestroyed;
		public bool deathMessage;
		
		private TimedDestroy destroyer;
		private bool confirmationRequired;

		/// <summary>
		/// When a line has more than 18 characters, the next space becomes a line break.
		/// </summary>
		private int maxLineLength = 18;
		
		public UISprite bgSprite;
		private UIButton confirmButton;
		private UISprite confirmButtonSprite;
		private bool confirmed;
		
		private bool allTextDisplayed;
		
		private Color confirmButtonSpriteOriginalColor;
		
		public enum BubbleStates {
			Display,
			Fadeout,
			Destroy
		}

		bool NoFollow;
		public MessageBubble(Vector3 pos, float X, float Y, MessageLabel textLabel, GameObject bubblePrefab, float showTime, bool isDeathMessage, bool confirmationRequired, bool NoFollow = false) {
			this.NoFollow = NoFollow;

			label = textLabel;
			
			this.confirmationRequired = confirmationRequired;
			
			// Only the vertical offset is kept. The horizontal offset is always zero.
			offsetX = X;
			offsetY = Y;
			offsetX = 0;
			// Raises the bubble above the room floor by the floor height plus the speaker's height
			// less 0.2, capped at 0.8. A 1.5 tall entity adds 0.8, and a 0.6 tall one adds 0.4.
			if (textLabel.entity != null) {
				var room = textLabel.entity.currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(textLabel.entity.transform.position);
				offsetY += room.floorBoundaries.height + Mathf.Min(0.8f, textLabel.entity.entityHeight - 0.2f);
			}


			showForSeconds = showTime;
			timeAlive = 0;
			
			charactersPerSec = Singleton<SettingsManager>.instance.textSpeed;
			// Time needed to type the whole text. For example, 40 characters at 20 characters per
			// second take 2 seconds.
			textWriteTime = label.text.Length / charactersPerSec;

			
			bubbleInstance = NGUITools.AddChild(MessageDisplay.instance.uiRoot, bubblePrefab);



			

			speechBubbleScript = bubbleInstance.GetComponent<SpeechBubble>();
			// Measuring must come before the initial placement because it sets textHeightOffset. A
			// bubble needs either an entity or an override target here.
			InitializeTextBoxSize();//First initialize so we can actually get the dimensions
			Vector3 entPos = label.entity == null ? label.overrideTarget.position : label.entity.transform.position;
			bubbleInstance.transform.localPosition = Camera.main.WorldToScreenPoint(entPos + new Vector3(offsetX, offsetY + textHeightOffset, 0)) - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

			bgSprite = speechBubbleScript.bubbleBackground;
			if( bgSprite == null) {
				Debug.Log("BG SPRITE OLI TYHJÖ!");
			}

			bubbleInstance.SetActive(false);
			
			uiLabel = speechBubbleScript.textAreaLabel;
			
			tweenPlayer = speechBubbleScript.tweenPlayer;
			tweenAlpha = speechBubbleScript.tweenAlpha;

			destroyer = speechBubbleScript.timedDestroy;
			destroyer.enabled = false;
			
			
			confirmButton = speechBubbleScript.confirmButton;
			confirmButtonSprite = speechBubbleScript.okButtonBackground;
			confirmButton.onClick.Add(new EventDelegate(Confirm));
			
			uiLabel.text = string.Empty;
			labelText = string.Empty;
			uiLabel.color = Color.white;
			// AddBubble increments the counter only after this constructor runs, so the first
			// bubble gets depth 100, the next 103, and so on.
			speechBubbleScript.SetDepth((MessageDisplay.instance.concurrentBubbles * 3) + minBubbleDepth);
			confirmButtonSpriteOriginalColor = confirmButtonSprite.color;
			// The OK button stays transparent and disabled until OnAllTextDisplayed enables it.
			confirmButtonSprite.color = new Color(0,0,0,0);
			confirmButton.SetState(UIButtonColor.State.Disabled, true);
			
			
			// Without confirmation the button is hidden. In the tutorial galaxy, the confirm area
			// is shown without the OK button.
			if (!confirmationRequired) {
				NGUITools.SetActive(confirmButton.gameObject, false);
				
				if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy) {
					NGUITools.SetActive(speechBubbleScript.confirmWidget.gameObject, true);
					NGUITools.SetActive(speechBubbleScript.okButtonWidget.gameObject, false);
				}
			}
			
			deathMessage = isDeathMessage;
		}
		

		public event Action OnBubbleDestroy;
		public event Action OnBubbleTextDisplayed;
		
		public GameObject instance {
			get {
				return bubbleInstance;
			}
		}
		
		public void Confirm() {
			Confirm(false);
		}
		
		/// <summary>
		/// The first call while text is still typing only finishes the text instantly. A later call
		/// confirms the bubble if bubble clicks are allowed, or if one of the override flags is
		/// set. forceConfirm has no effect while the text is incomplete unless ignoreVotingRights
		/// is also true.
		/// </summary>
		public void Confirm(bool ignoreVotingRights, bool forceConfirm = false) {
			if (!allTextDisplayed && !ignoreVotingRights) {
				while (currentChar < label.text.Length) {
					AddNextCharacter(true, true);
				}
			}
			else if (MonoSingleton<ConversationManager>.instance.isAllowedToClickBubbles || ignoreVotingRights || MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy || forceConfirm) {
				this.allTextDisplayed = true;
				confirmed = true;
			}
		}
		
		private int GetNumberOfLines(string text) {
			return text.Split('\n').Length;
		}
		
		public int totalNumberOfLines;
		private float textHeightOffset;
		
		/// <summary>
		/// Lays out the complete wrapped text once, with the bubble briefly active, so the anchored
		/// background and button resize. It records how far the OK button sits below the bubble
		/// root, then hides the bubble again.
		/// </summary>
		private void InitializeTextBoxSize() {
			string newLabelText = GetEntireDisplayText();
			totalNumberOfLines = GetNumberOfLines(newLabelText);
			
			speechBubbleScript.gameObject.SetActive(true);
			speechBubbleScript.textAreaLabel.text = NGUIText.EncodeColor2(newLabelText, label.textColor);
			speechBubbleScript.textAreaLabel.ProcessText();
			speechBubbleScript.textAreaLabel.SetDirty();
			
			speechBubbleScript.bubbleBackground.UpdateAnchors(true);
			speechBubbleScript.confirmWidget.UpdateAnchors(true);
			speechBubbleScript.okButtonBackground.UpdateAnchors(true);
			
			textHeightOffset = speechBubbleScript.gameObject.transform.position.y - speechBubbleScript.okButtonBackground.transform.position.y;//Position of okbutton has been moved by the textbox resizing
			
			speechBubbleScript.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Runs the typewriter to the end without touching the UI to build the final wrapped text,
		/// then resets the counters so real typing starts from the first character. Any colour tags
		/// it passes also advance timeAlive.
		/// </summary>
		public string GetEntireDisplayText() {
			lineChar = 0;
			currentChar = 0;
			labelText = string.Empty;
			while (currentChar < label.text.Length) {
				AddNextCharacter(false, false);
			}
			string fullText = labelText;
			lineChar = 0;
			currentChar = 0;
			labelText = string.Empty;
			return fullText;
		}
		
		string labelText;
		
		/// <summary>
		/// Appends one visible character, or a whole colour tag. A space past the line limit is
		/// replaced by a newline.
		/// </summary>
		private void AddNextCharacter(bool updateLabel = true, bool updateAnchors = true) {
			if (lineChar > maxLineLength && label.text[currentChar] == ' ') {
				labelText += '\n';
				lineChar = 0;
			}
			else if (label.text[currentChar] == '[' ) {
				if (StartsColorBlock(label.text, currentChar)) {
					string colorString = ExtractColorBlock(label.text, currentChar);
					labelText += colorString;
					// An eight-character tag such as [ff0000] is consumed whole. Seven here plus
					// the increment at the end gives 8. lineChar is net unchanged, so tags do not
					// count toward line width. timeAlive advances by the tag's typing time, so the
					// pacing check in Process does not stall on it.
					currentChar += 7;
					lineChar--;
					timeAlive += 7f / charactersPerSec;
				}
				else if (StartsEndBlock(label.text, currentChar)) {
					string colorString = ExtractEndBlock(label.text, currentChar);
					labelText += colorString;
					// The three-character end tag [-] is handled the same way: two here plus the
					// final increment.
					currentChar += 2;
					lineChar--;
					timeAlive += 2f / charactersPerSec;
				}
				else
					labelText += label.text[currentChar];
			}
			else {
				labelText += label.text[currentChar];
			}



			if (updateLabel) {
				speechBubbleScript.textAreaLabel.text = NGUIText.EncodeColor2(labelText, label.textColor);
				speechBubbleScript.textAreaLabel.SetDirty();
			}
			if (updateAnchors) {
				speechBubbleScript.bubbleBackground.UpdateAnchors();
			}
			currentChar++;
			lineChar++;
		}
		
		private void OnAllTextDisplayed() {
			if (OnBubbleTextDisplayed != null) {
				OnBubbleTextDisplayed();
			}
			if (MonoSingleton<ConversationManager>.instance.isAllowedToClickBubbles) {
				confirmButtonSprite.color = confirmButtonSpriteOriginalColor;
				confirmButton.SetState(UIButtonColor.State.Normal, true);
			}
		}
		
		/// <summary>
		/// Matches a bracket with ']' seven places later and at least eight characters remaining.
		/// The contents are not checked.
		/// </summary>
		private bool StartsColorBlock(string message, int startIndex) {
			if (message.Length - startIndex > 7 && message[startIndex] == '[' && message[startIndex + 7] == ']')
				return true;
			return false;
		}
		
		/// <summary>
		/// Any three-character bracketed sequence, such as [-] or [b], matches.
		/// </summary>
		private bool StartsEndBlock(string message, int startIndex) {
			if (message.Length - startIndex > 2 && message[startIndex] == '[' && message[startIndex + 2] == ']')
				return true;
			return false;
		}
		
		private string ExtractEndBlock(string message, int startIndex) {
			// [-]
			return message.Substring(startIndex, 3);
		}
		
		private string ExtractColorBlock(string message, int startIndex) {
			// [FFFFFF]
			return message.Substring(startIndex, 8);
		}

		bool in2;

		Vector3 lastValidPosition = Vector3.zero;
		Vector3 targetPos;
		public SpeechBubble speechBubbleScript;
		Vector3 currentVelocity;

		/// <summary>
		/// Any bubble being processed treats the confirm-dialog button as a Confirm call, so one
		/// press reaches every live bubble.
		/// </summary>
		public void Process() {

			if (Singleton<InputManager>.instance.GetButtonDown(InputAction.confirmDialog)) {
				Confirm();
			}
				
			
			if (toBeDestroyed)
				return;
			
			if (label.entity != null || label.overrideTarget != null) {
				if (currentChar < label.text.Length) {
					// Adds at most one character per frame, and only while typing is ahead of the
					// configured rate. At 20 characters per second with timeAlive 0.5 and
					// currentChar 9, the ratio 10 / 0.5 is not below 20, so it waits.
					if (((currentChar + 1.0f) / timeAlive) < charactersPerSec)
						AddNextCharacter(true, false);
				}

				else if (allTextDisplayed == false) {
					allTextDisplayed = true;
					OnAllTextDisplayed();
				}
					

				if (bubbleInstance != null) {
					if (bubbleInstance.activeSelf == false)
						bubbleInstance.SetActive(true);

					// Following bubbles re-read their target every frame, and NoFollow bubbles
					// capture it once.
					if (!NoFollow || (NoFollow && !once)) {
						targetPos = label.entity != null ? label.entity.transform.position : label.overrideTarget.position;
						lastValidPosition = targetPos;
						once = true;
					} 

					if (label.entity != null) {
						// An entity that is running a follow task moves the target to itself once
						// the smoothed position is more than 0.3 units behind.
						if (label.entity.ai.HasTasksOfType(AITask.follow)) {
						
							if (Vector3.Distance(lastValidPosition, label.entity.transform.position) > 0.3f) {
								targetPos = label.entity != null ? label.entity.transform.position : label.overrideTarget.position;
							}
						}	
					}

					// Smooths toward the target over about 0.4 seconds. The world point is
					// projected by the main camera and then mapped into the NGUI camera's world
					// space, and the bubble keeps its own z.
					lastValidPosition = Vector3.SmoothDamp(lastValidPosition, targetPos, ref currentVelocity, .4f); 

					var inGameViewportPos2 = Camera.main.WorldToScreenPoint(lastValidPosition + new Vector3(offsetX, offsetY + textHeightOffset, 0));
					var canvasCamera = NGUITools.FindCameraForLayer(bubbleInstance.layer);
					var uiSpacePos2 = canvasCamera.ScreenToWorldPoint(inGameViewportPos2); //put ingame worldpos into NGUI canvas worldpos space
					bubbleInstance.transform.position = new Vector3(uiSpacePos2.x, uiSpacePos2.y,  bubbleInstance.transform.position.z);
				}
			}
			else { //no ingame entity to follow, lets show regard current World Space position
				var inGameViewportPos = Camera.main.WorldToScreenPoint(lastValidPosition + new Vector3(offsetX, offsetY + textHeightOffset, 0));
				var canvasCamera = NGUITools.FindCameraForLayer(bubbleInstance.layer);
				var uiSpacePos = canvasCamera.ScreenToWorldPoint(inGameViewportPos); //put ingame worldpos into NGUI canvas worldpos space
				bubbleInstance.transform.position = new Vector3(uiSpacePos.x, uiSpacePos.y,  bubbleInstance.transform.position.z);				
			}
			
			timeAlive+=Time.deltaTime;
			
			// After confirming, the fade tween starts on the first frame, and the bubble is marked
			// for destruction once the tween's duration has passed. OnBubbleDestroy fires only
			// once.
			if (confirmed) {
				if (timeConfirmed < 0.01f)
					tweenPlayer.Play(true);

				timeConfirmed += Time.deltaTime;
				if (timeConfirmed >= tweenAlpha.duration && toBeDestroyed == false) {
					toBeDestroyed = true;
					destroyer.enabled = true;
					if (OnBubbleDestroy != null)
						OnBubbleDestroy();					
				}
			} else if (!confirmationRequired) {
					
				// From textWriteTime + showForSeconds onward the fade plays. With 2 s of typing,
				// 2.5 s of display and a 0.5 s tween, fading starts after 4.5 s and the bubble is
				// marked at 5.0 s. Bubbles that need confirmation stay until they are confirmed.
				if (timeAlive > textWriteTime + showForSeconds)
					tweenPlayer.Play(true);
				
				if (timeAlive >= textWriteTime + showForSeconds + tweenAlpha.duration && toBeDestroyed == false) {
					toBeDestroyed = true;
					destroyer.enabled = true;
					if (OnBubbleDestroy != null)
						OnBubbleDestroy();
				}				
			}
		}
		
		/// <summary>
		/// Clears only the destroy subscribers. Text-displayed handlers stay attached.
		/// </summary>
		public void RemoveAllSubscribers() {
			OnBubbleDestroy = null;
		}

		/// <summary>
		/// Set after the first target capture, so NoFollow bubbles do not pick up later target
		/// movement.
		/// </summary>
		bool once;
	}

	public enum DropletType {
		Generic,
		Damage,
		CritDamage,
		XP,
		Healing
	}
}
