/*
 * Holds one timed effect that sits on a game entity: the entity it sits on, the entity that cast
 * it, its display data, the visuals it spawns, and its network form. The lifecycle runs in this
 * order. The constructor claims an ID from the parent and registers with the caster. Activate
 * spawns visuals. Process advances the elapsed time every frame. Setting toBeRemoved to true tears
 * the effect down once, unregisters it from the caster and, on the host, sends the removal to
 * other peers. Serialize writes a fixed header that the static Deserialize reads back before
 * handing the rest of the packet to the deserializer chosen by the effect type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StatusEffect
{
	/// <summary>
	/// Read through iconName; nothing in this class assigns it, so it stays null unless set
	/// elsewhere.
	/// </summary>
	protected string statusEffectIconName;
	protected const string blue = "[0090DA]";
	protected const string green = "[56C25B]";
	protected const string red = "[C2565B]";
	protected const string orange = "[FF7300]";
	protected const string white = "[FFFFFF]";
	/// <summary>
	/// The entity carrying the effect. The constructor dereferences it, so it must not be null.
	/// </summary>
	protected GameEntity parentEntity;
	/// <summary>
	/// May be null: the constructor and the toBeRemoved setter check for that. CounterReact and
	/// Spread dereference it without a check.
	/// </summary>
	protected GameEntity casterEntity;
	/// <summary>
	/// Never assigned in this class. Deserialize compares it with the type read from the packet and
	/// rejects the effect when they differ.
	/// </summary>
	protected StatusEffectType effectType;
	/// <summary>
	/// Seconds added up by ProcessStatusEffectClassRoot since construction or the last
	/// RefreshEffect. Nothing clamps it to duration, so timeLeft goes negative once it passes
	/// duration.
	/// </summary>
	protected float timeSinceStartup;
	/// <summary>
	/// Exposed as maxStack; this class never assigns or checks it.
	/// </summary>
	protected int stackAmount;
	protected bool effectGlobalStacking;
	protected string statusEffectName;
	protected string statusEffectDescription;
	/// <summary>
	/// Length in seconds, compared against timeSinceStartup. It stays 0 unless a subclass or
	/// SetDuration assigns it.
	/// </summary>
	protected float duration;
	/// <summary>
	/// Time.time at construction. Unlike timeSinceStartup, RefreshEffect does not reset it.
	/// </summary>
	protected float timeEffectCreated;
	protected bool isRemovable;
	protected GameObject effectPrefab;
	protected GameObject effectCastPrefab;
	protected GameObject indicatorPrefab;
	/// <summary>
	/// The instance spawned from effectPrefab in Activate. It is held so that Destroy can stop its
	/// particles and remove it.
	/// </summary>
	protected GameObject effectObject;

	/// <summary>
	/// Group flags indexed by the StatusEffectGroup enum. It is null until a subclass assigns it.
	/// isPositive, CounterReact and AddStatusEffectGroupsToDescription dereference it.
	/// </summary>
	protected StatusEffectGroupContainer statusEffectGroup;
	/// <summary>
	/// Starts as a free ID from the parent's statics. On a receiving peer, Deserialize overwrites
	/// it with the sender's ID, so both sides name the effect with the same byte.
	/// </summary>
	protected byte statusEffectID;

	/// <summary>
	/// Passed as the second argument of OnRemove inside Destroy. It must be set through
	/// removedWithBioscan before removal for listeners to see it.
	/// </summary>
	private bool wasRemovedWithBioscan = false;
	/// <summary>
	/// Set at the end of Destroy. The toBeRemoved setter checks it so that the teardown runs at
	/// most once.
	/// </summary>
	protected bool hasBeenDestroyed;
	/// <summary>
	/// Set by Activate. Until then, setting toBeRemoved only records the flag and runs no teardown.
	/// </summary>
	protected bool hasBeenActivated;
	public delegate void OnRemoveCB(StatusEffect effect,bool bioscanned);
	/// <summary>
	/// A static multicast delegate shared by every status effect, not by one instance. Destroy
	/// invokes it each time it runs.
	/// </summary>
	public static OnRemoveCB OnRemove;

	public float timeCreated {get{return timeEffectCreated;}}
	public float effectdDuration{get{return duration;}}
	public StatusEffectGroupContainer effectGroup {get{return statusEffectGroup;}}
	public byte ID {get{return statusEffectID;}}
	public string iconName {get{return statusEffectIconName;}}
	public int maxStack {get{return stackAmount;}}
	public StatusEffectType type {get{return effectType;}}
	public GameEntity caster {get{return casterEntity;}}
	public GameEntity parentGameEntity {get{return parentEntity;}}
	public bool globalStacking{get{return effectGlobalStacking;}}
	/// <summary>
	/// Despite the name, this returns the elapsed seconds since construction or the last refresh,
	/// the same value that timeLeft subtracts.
	/// </summary>
	public float timeSinceLastRefresh{get{return timeSinceStartup;}}
	/// <summary>
	/// Gives the same value as TimeRemaining. For example, duration 8 and elapsed 2.5 give 5.5.
	/// </summary>
	public float timeLeft {get{return duration-timeSinceStartup;}}
	public bool removable {get{return isRemovable;}}
	public string effectName {get{return statusEffectName;}}
	public virtual string description {get{return statusEffectDescription;}}
	public bool removedWithBioscan {get{return wasRemovedWithBioscan;}set{wasRemovedWithBioscan=value;}}
	private bool toBeRemovedEventually = false;

	/// <summary>
	/// Setting true on an activated effect that is not yet destroyed runs the full teardown. A
	/// later set to true skips it because hasBeenDestroyed is then true. Setting true before
	/// Activate only stores the flag, and a later set after activation still tears down. Setting
	/// false just clears the flag.
	/// </summary>
	public bool toBeRemoved{
		get{return toBeRemovedEventually;}
		set{
			toBeRemovedEventually = value;
			if (value && hasBeenActivated && !hasBeenDestroyed) {
				// Runs first, so OnRemove listeners fire and hasBeenDestroyed is set before the
				// caster list and the network are updated.
				Destroy();
				if (casterEntity != null) {
					// Undoes the AddCastedStatusEffect call made in the constructor for the same
					// non-null caster.
					casterEntity.actualStatics.RemoveCastedStatusEffect(this);
				}
				// Only the host sends the removal to others. Non-host peers tear down locally
				// without sending anything.
				if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
					HostSend.EntitySync.RemoveStatusEffect(this);

			}
		}
	}

	// different counter reactions
	protected bool hasCounterReacted = false;

	// fake stack
	protected bool usesFakeStack = false;
	/// <summary>
	/// Starts at 1. This class only exposes it through fakeStack and hasFakeStack and never changes
	/// it.
	/// </summary>
	protected byte fakeStackSize = 1;
	public bool hasFakeStack{get{return usesFakeStack;}}
	public byte fakeStack{get{return fakeStackSize;}}

	/// <summary>
	/// Reads the positive flag of the group container. It needs statusEffectGroup to be assigned by
	/// the subclass before use.
	/// </summary>
	public bool isPositive{get{return effectGroup.effectGroups[(int)StatusEffectGroup.positive];}}

	/// <summary>
	/// Turns an enum name into a display label. The first character is uppercased, and a space goes
	/// before each capital that follows a non-capital. For example, "hasteAura" becomes "Haste
	/// Aura". "ACMOptimization" stays "ACMOptimization", because every capital follows a capital.
	/// Underscores are kept, so "toxic_residue" becomes "Toxic_residue".
	/// </summary>
	public static string GetStatusEffectNameFromEnum(StatusEffectType type){
		string s  = type.ToString();
		// Covers names of zero or one character, which are uppercased whole, since the loop below
		// needs at least one character.
		if (s.Length < 2) {
			return s.ToUpper();
		} else {
			string s2 = s.Substring (0,1).ToUpper();
			for (int i = 1; i < s.Length; i++) {
				// Checks the previous character, so a run of capitals stays together and only the
				// change from lower case to upper case adds a space.
				if (Char.IsUpper(s[i]) && !Char.IsUpper(s[i-1])) {
					s2 += " ";
				}
				s2 += s[i];
			}
			return s2;
		}
	}

	/// <summary>
	/// Leaves the elapsed time untouched, so timeLeft changes at once. For example, setting
	/// duration 5 while 3 seconds have passed leaves 2.
	/// </summary>
	public void SetDuration(float newDuration){
		duration = newDuration;
	}

	public float GetDuration(){
		return duration;
	}

	/// <summary>
	/// Runs before any subclass constructor body, so the caster already lists this effect while
	/// subclass fields are still unset. The effect is not active until Activate is called.
	/// </summary>
	public StatusEffect (GameEntity parent, GameEntity caster) 
	{
		parentEntity = parent;
		casterEntity = caster;
		// Asks the parent's statics for an ID that is free at this moment. Deserialize later
		// replaces it on receiving peers.
		statusEffectID = parent.actualStatics.FindFreeStatusEffectID();
		timeSinceStartup = 0f;
		statusEffectName = "Unnamed Status Effect";
		statusEffectDescription = "I am a status effect.";
		timeEffectCreated = UnityEngine.Time.time;
		// A null caster, such as an effect with no source, skips this registration. The
		// toBeRemoved setter skips the matching removal the same way.
		if(caster != null)
			caster.actualStatics.AddCastedStatusEffect(this);
	}

	/// <summary>
	/// Advances the shared timer by this frame's deltaTime. It is called once per frame through
	/// Process, so elapsed time grows with game time.
	/// </summary>
	public void ProcessStatusEffectClassRoot()
	{
		timeSinceStartup += UnityEngine.Time.deltaTime;
		if(toBeRemoved)return;
	}

	/// <summary>
	/// Subclass overrides must call this base version, or timeSinceStartup stops growing and
	/// timeLeft stays frozen.
	/// </summary>
	public virtual void Process(){
		ProcessStatusEffectClassRoot ();
	}

	/// <summary>
	/// Elapsed time is subtracted from duration. For example, duration 10 with 3.5 elapsed gives
	/// 6.5. The result is negative after expiry, and this class does not remove the effect when
	/// that happens.
	/// </summary>
	public float TimeRemaining(){
		return duration - timeSinceStartup;
	}

	/// <summary>
	/// Restarts the countdown by zeroing the elapsed time. duration and timeCreated stay as they
	/// are.
	/// </summary>
	public virtual void RefreshEffect()
	{
		timeSinceStartup = 0f;
	}

	public virtual void Activate()
	{
			// Set before spawning, so a later toBeRemoved = true will run the teardown.
			hasBeenActivated = true;
			// The cast and indicator prefabs are spawned without keeping a reference, so Destroy
			// does not clean them up.
			if (effectCastPrefab != null)
				EntityEffect.Create(parentEntity,effectCastPrefab);
			if (indicatorPrefab != null)
				EntityEffect.Create(parentEntity,indicatorPrefab);
			// Only this instance is kept in effectObject, and Destroy later fades it out.
			if (effectPrefab != null)
				effectObject = EntityEffect.Create(parentEntity,effectPrefab);
	}

	/// <summary>
	/// Direct calls only clean up visuals and notify OnRemove. They do not unregister from the
	/// caster or notify the network, which the toBeRemoved setter does around this call.
	/// </summary>
	public virtual void Destroy(){
		// Destroy effects added to an entity.
		if (effectObject != null) {
			ParticleSystem[] pSystems = effectObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem p in pSystems) {
				// Stops new particles while the ones already emitted live on, so the effect fades
				// instead of vanishing.
				p.emissionRate = 0.0f;
				p.enableEmission = false;
			}
			// The one-second delay lets the remaining particles play out before the object is
			// removed.
			UnityEngine.GameObject.Destroy(effectObject,1);
			// Cleared so that a repeated Destroy call does not touch the object again.
			effectObject = null;
		}
		
		// Fires on every Destroy call, with the bioscan flag that was current at that moment.
		if (OnRemove != null)
			OnRemove.Invoke(this,wasRemovedWithBioscan);

		hasBeenDestroyed = true;
	}

	/// <summary>
	/// Base version logs an error and returns null. Subclasses that call CounterReact must override
	/// it to build the effect sent back at the caster.
	/// </summary>
	protected virtual StatusEffect CounterConstructor(){
		UnityEngine.Debug.LogError ("NOT IMPLEMENTED!");
		return null;
	}

	/// <summary>
	/// Need to implement CounterConstructor when using this.
	/// </summary>
	protected void CounterReact(){
		// Every condition must hold. The parent has the countReaBio tech achieved, the caster is
		// an NPC and the effect is flagged negative. The caster must be non-null here
		// because it is dereferenced.
		if (parentEntity.techs.countReaBio.achieved && caster.isNPC && effectGroup.effectGroups[(int)StatusEffectGroup.negative]) {
			// Beyond the conditions above, the effect must also be flagged psychological or
			// biomechanical. Other negative groups never trigger a counter.
			if (effectGroup.effectGroups[(int)StatusEffectGroup.psychological] ||
				effectGroup.effectGroups[(int)StatusEffectGroup.biomechanical]) {
				// A float roll in the range 0 to 100 that is below 5 passes, which gives about a
				// 5% chance per call. This method does not check hasCounterReacted, so every call
				// rolls again.
				if(UnityEngine.Random.Range(0,100.0f)<5){
					// The new effect goes onto the original caster, which turns the reaction back
					// on its source.
					caster.actualStatics.AddNewStatusEffect (CounterConstructor (),false);
				}
			}
		}
	}

	/// <summary>
	/// Spreads.
	/// </summary>
	/// <returns>Returns a new Status effect that is to be set as NewSpreadingEffect</returns>
	/// <param name="parent">Parent.</param>
	/// <param name="caster">Caster.</param>
	public virtual StatusEffect SpreadingClone(GameEntity parent, GameEntity caster){
		// Base version logs an error and returns null. Effects that call Spread override it to
		// build a copy for a new parent and caster.
		UnityEngine.Debug.LogError ("NOT IMPLEMENTED");
		return null;
	}

	public virtual StatusEffect Spread(){
		// Range with integer bounds excludes the upper bound, so values 0 to 99 are possible and
		// below 50 gives a 50% chance.
		int random = UnityEngine.Random.Range (0, 100);
		if (random < 50) {
			List<Entity> possibleEntities = new List<Entity>();
			// Candidates are living NPCs in the parent's current room whose AI is in the aggro
			// state.
			foreach(Entity e in parentEntity.currentRoom.entities){
				if(!e.dead)
					if (e.isNPC && e.ai.state == EntityAI.State.aggro){
						// Distance is measured from the caster, not from the parent, in the x and
						// y plane only, so differences in z are ignored. Only entities closer than
						// 0.5 units qualify.
						if(UnityEngine.Vector2.Distance (new UnityEngine.Vector2(caster.transform.position.x,caster.transform.position.y),new UnityEngine.Vector2(e.transform.position.x,e.transform.position.y))<0.5f){
							possibleEntities.Add (e);
						}
					}
			}
			GameEntity ge;
			// The integer Range excludes Count, so the index is always valid. The explicit cast
			// throws if the chosen Entity is not a GameEntity.
			if(possibleEntities.Count>0)ge = (GameEntity)possibleEntities[UnityEngine.Random.Range (0,possibleEntities.Count)];
			else return null;
			// The current carrier becomes the caster of the copy, so the chain of sources follows
			// the spread.
			ge.actualStatics.AddNewSpreadingStatusEffect (SpreadingClone (ge, parentEntity), false);
		}

		// Every path returns null. The spread effect is applied through
		// AddNewSpreadingStatusEffect rather than returned.
		return null;
	}

	/// <summary>
	/// Call from child class to add groups strings to description. Make sure that new groups are added when new ones appear.
	/// </summary>
	protected void AddStatusEffectGroupsToDescription(){
		// Builds a comma-separated list of translated group labels and appends it to the
		// description. Call it once, after the groups and the base description are set, because a
		// second call appends the list again.
		string groups = string.Empty;
		// Each matching label is followed by ", ". For example, aura and fire together give "Aura,
		// Fire, " before trimming.
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.aura]) groups += Language.GetTranslationByOriginal ("Aura") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.biomechanical]) groups += Language.GetTranslationByOriginal ("Biomechanical") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.corrosive]) groups += Language.GetTranslationByOriginal ("Corrosive") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.disarming]) groups += Language.GetTranslationByOriginal ("Disarming") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.fire]) groups += Language.GetTranslationByOriginal ("Fire") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.healing]) groups += Language.GetTranslationByOriginal ("Healing") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.incapacitating]) groups += Language.GetTranslationByOriginal ("Incapacitating") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.neurological]) groups += Language.GetTranslationByOriginal ("Neurological") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.psychological]) groups += Language.GetTranslationByOriginal ("Psychological") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.radiation]) groups += Language.GetTranslationByOriginal ("Radiation") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.snare]) groups += Language.GetTranslationByOriginal ("Snare") + ", ";
		if (statusEffectGroup.effectGroups[(int)StatusEffectGroup.stat_affecting]) groups += Language.GetTranslationByOriginal ("Affects stats") + ", ";

		// Removes the final ", " so that the example becomes "Aura, Fire". An empty string is left
		// as it is.
		if (groups.Length > 0) groups = groups.Remove (groups.Length - 2, 2);

		// With no flagged groups, nothing is appended. Otherwise, a blank line and a translated
		// "Type: " prefix go before the list.
		if (groups.Length > 0) statusEffectDescription += "\n\n"+Language.GetTranslationByOriginal ("Type")+": " + groups;
	}

	/// <summary>
	/// Matches an enum name exactly and case-sensitively, checking values from 0 up to numEffects
	/// minus 1 in order. When nothing matches, it returns numEffects as a "not found" value.
	/// </summary>
	public static StatusEffectType ParseEffectType(string type){
		StatusEffectType returnValue = StatusEffectType.numEffects;
		string s = string.Empty;
		for(int i = 0;i<(int)StatusEffectType.numEffects;i++){
			s = ((StatusEffectType)i).ToString ();
			if(s == type)return (StatusEffectType)i;
		}
		return returnValue;
	}

	/// <summary>
	/// Status effect sends type, ID, parent and caster. Receiver is expected to identify the status effect from network object and ID.
	/// </summary>
	/// <param name="p">P.</param>
	public virtual void Serialize(NetPacket p){
		// The header order is type, ID, parent, then caster. Deserialize reads it back in that
		// order before calling the subclass deserializer, so any fields a subclass override adds
		// must be written after it. The type is written as one byte.
		p.Write ((byte)effectType);
		p.Write (statusEffectID);
		p.Write (parentEntity);
		p.Write (casterEntity);
	}

	/// <summary>
	/// Receiver deserializes the status effect based on the type.
	/// </summary>
	/// <param name="p">P.</param>
	public static StatusEffect Deserialize(NetPacket p)
	{
		// Reads the four header fields in the order Serialize wrote them. The rest of the packet
		// belongs to the per-type deserializer.
		StatusEffectType type = (StatusEffectType)p.ReadByte ();
		byte id = p.ReadByte ();
		GameEntity parentEntity = p.ReadEntity ();
		GameEntity casterEntity = p.ReadEntity ();
		// A parent that cannot be resolved aborts with null. A missing caster is allowed and is
		// passed on as null.
		if (parentEntity == null) {
			UnityEngine.Debug.LogError("Could not find parent entity for status effect " + type);
			return null;
		}

		StatusEffect statusEffect = null;
		// A type without a case leaves statusEffect null, which is logged below.
		switch(type){
		case StatusEffectType.polyoxidizing_jackets: statusEffect = SE_PolyoxidizingJackets.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.tetrodotoxin: statusEffect = SE_Tetrodotoxin.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.oxidelayers: statusEffect = SE_Oxidelayers.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.toxic_residue: statusEffect = SE_ToxicResidue.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.extended_dissociation: statusEffect = SE_ExtendedDissociation.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.bremsstrahlung: statusEffect = SE_Bremsstrahlung.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.crippled: statusEffect = SE_Crippled.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.nanobots: statusEffect = SE_Nanobots.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.hasteAura: statusEffect = SE_HasteFieldAura.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.hasteAuraChild: statusEffect = SE_HasteFieldAuraChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stunned: statusEffect = SE_Stunned.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.happyPills: statusEffect = SE_HappyPills.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.woundProtectionField: statusEffect = SE_WoundProtectionField.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stressRedirection: statusEffect = SE_StressRedirection.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.weakness: statusEffect = SE_Weakness.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.hyperadaptiveBiodefences: statusEffect = SE_HyperadapativeBiodefences.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.ACMOptimization: statusEffect = SE_ACMOptimization.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.adaptiveMindBodyHardiness: statusEffect = SE_AdaptiveMindBodyHardiness.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.RadioactiveArmorPlates: statusEffect = SE_RadioactiveArmorPlates.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.paralysis: statusEffect = SE_Paralyzed.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stimpackInjection: statusEffect = SE_StimpackInjection.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.burning: statusEffect = SE_Burning.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.weaponBurning: statusEffect = SE_WeaponBurning.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.blinded: statusEffect = SE_Blinded.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.castShield: statusEffect = SE_CastShieldEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.auraShield: statusEffect = SE_AuraShieldEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.taunt: statusEffect = SE_TauntEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.highEnergyShield: statusEffect = SE_HighEnergyShield.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.panic: statusEffect = SE_Panic.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stealth: statusEffect = SE_StealthEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.targetHighlight: statusEffect = SE_TargetHighlight.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.disarm: statusEffect = SE_Disarmed.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.threatRedirect: statusEffect = SE_ThreatRedirect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.threatRedirectChild: statusEffect = SE_ThreatRedirectChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.distracted: statusEffect = SE_Distracted.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.weaponJam: statusEffect = SE_WeaponJam.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.nerveGas: statusEffect = SE_NerveGas.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.biocidalToxicant: statusEffect = SE_BiocidalToxicant.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.poisonousGas: statusEffect = SE_PoisonousGas.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.medkit: statusEffect = SE_Medkit.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.radioactiveAura: statusEffect = SE_RadioactiveAura.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.radioactiveAuraChild: statusEffect = SE_RadioactiveAuraChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stasisField: statusEffect = SE_StasisFieldEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.pulsatingEffect: statusEffect = SE_PulsatingEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.fear: statusEffect = SE_Fear.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.knockedOut: statusEffect = SE_KnockedOut.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.knockedOutChild: statusEffect = SE_KnockedOutChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.exposeWeakness: statusEffect = SE_ExposeWeakness.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.secondWind: statusEffect = SE_SecondWind.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.suppressiveFire: statusEffect = SE_SuppressiveFire.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.suppressiveFireChild: statusEffect = SE_SuppressiveFireChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.suppressiveFireEnemyChild: statusEffect = SE_SuppressiveFireEnemyChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.frenzy: statusEffect = SE_Frenzy.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.emp: statusEffect = SE_EmpEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.smokeScreen: statusEffect = SE_SmokeScreen.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.whiteFlag: statusEffect = SE_WhiteFlag.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.electricDischargeParalysis: statusEffect = SE_ElectricDischargeParalysis.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.deadlyMass: statusEffect = SE_DeadlyMass.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.mutagenicStream: statusEffect = SE_MutagenicStream.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.slowField: statusEffect = SE_SlowField.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.radioactiveShit: statusEffect = SE_RadioactiveShit.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.painSuppression: statusEffect = SE_PainSuppression.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.bossShield: statusEffect = SE_BossShield.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.shield: statusEffect = SE_Shield.Deserialize(p,parentEntity,casterEntity);break;
		case StatusEffectType.scintillatorFragments: statusEffect = SE_ScintillatorFragments.Deserialize(p,parentEntity,casterEntity);break;
		case StatusEffectType.disruptorShards: statusEffect = SE_DisruptorShards.Deserialize(p,parentEntity,casterEntity);break;
		case StatusEffectType.droneTargetOverride: statusEffect = SE_DroneTargetOverrideEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.droneTargetOverrideChild: statusEffect = SE_DroneTargetOverrideEffectChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.slipperySlime: statusEffect = SE_SlipperySlime.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.thickOoze: statusEffect = SE_ThickOoze.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.solidifyingGoo: statusEffect = SE_SolidifyingGoo.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.corrosiveGunk: statusEffect = SE_CorrosiveGunk.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.deadlyVapors: statusEffect = SE_DeadlyVapors.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.noxiousSludge: statusEffect = SE_NoxiousSludge.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.mutagenicGrowth: statusEffect = SE_MutagenicGrowth.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.radiationPoisoning: statusEffect = SE_RadiationPoisoning.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.postContaminationAnxiety: statusEffect = SE_PostContaminationAnxiety.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.muted: statusEffect = SE_Muted.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.virulentDeformation: statusEffect = SE_VirulentDeformation.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.brokenArms: statusEffect = SE_BrokenArms.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.boneSpikes: statusEffect = SE_BoneSpikes.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.bloodTransfusion: statusEffect = SE_BloodTransfusion.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.lethalSpinalSpasms: statusEffect = SE_LethalSpinalSpasms.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.agnosia: statusEffect = SE_Agnosia.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.persistentTremors: statusEffect = SE_PersistentTremors.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.neuralReprogramming: statusEffect = SE_NeuralReprogramming.Deserialize (p,parentEntity,casterEntity); break;
		case StatusEffectType.intenseTinnitus: statusEffect = SE_IntenseTinnitus.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.mindControl: statusEffect = SE_MindControl.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.depression: statusEffect = SE_Depression.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.pacified: statusEffect = SE_Pacified.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.mania: statusEffect = SE_Mania.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.self_harming: statusEffect = SE_SelfHarming.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.catatonic: statusEffect = SE_Catatonic.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.altruistic: statusEffect = SE_Altruistic.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.abnormallyFocused: statusEffect = SE_AbnormallyFocused.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.masochistic: statusEffect = SE_Masochistic.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.shellshock: statusEffect = SE_ShellShock.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.paranoid: statusEffect = SE_Paranoid.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.gooStatue: statusEffect = SE_GooStatue.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.lethargy: statusEffect = SE_Lethargy.Deserialize (p,parentEntity,casterEntity); break;
		case StatusEffectType.humiliated: statusEffect = SE_Humiliated.Deserialize (p,parentEntity,casterEntity); break;
		case StatusEffectType.brainFreeze: statusEffect = SE_BrainFreeze.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.muscleTears: statusEffect = SE_MuscleTears.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.exhausted: statusEffect = SE_Exhausted.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stickyLava: statusEffect = SE_StickyLava.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.thermalBuildup: statusEffect = SE_ThermalBuildup.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.weaponOverheat: statusEffect = SE_WeaponOverheat.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.moltenArmor: statusEffect = SE_MoltenArmor.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.hyperthermia: statusEffect = SE_Hyperthermia.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.bleed: statusEffect = SE_Bleeding.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.parasite: statusEffect = SE_Parasite.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.bloodLust: statusEffect = SE_BloodLust.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.zombification: statusEffect = SE_Zombified.Deserialize (p,parentEntity,casterEntity);break;
		// This deserializer receives only the parent. No packet data and no caster are read for
		// this type.
		case StatusEffectType.cloningSickness: statusEffect = SE_CloningSickness.Deserialize (parentEntity);break;
		case StatusEffectType.sleep: statusEffect = SE_Asleep.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.lossOfDirection: statusEffect = SE_LossOfDirection.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.calmingLullaby: statusEffect = SE_CalmingLullaby.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.sleepCover: statusEffect = SE_SleepCover.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.botArmor: statusEffect = SE_BotArmor.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.xenoacidicDischarge: statusEffect = SE_XenoacidicDischarge.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.snipersAim: statusEffect = SE_SnipersAim.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.hacked: statusEffect = SE_Hacked.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.strikeCombination: statusEffect = SE_StrikeCombination.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.tractorBeam: statusEffect = SE_TractorBeam.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.crushingBlow: statusEffect = SE_CrushingBlow.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.overwhelmed: statusEffect = SE_Overwhelmed.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.rapidFire: statusEffect = SE_RapidFire.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.botHeal: statusEffect = SE_BotHeal.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.microwaveAura: statusEffect = SE_MicrowaveAura.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.microwaveShield: statusEffect = SE_MicrowaveShieldEffect.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.shieldCharge: statusEffect = SE_ShieldCharge.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.jungleClip: statusEffect = SE_JungleClip.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.holographicDecoy: statusEffect = SE_HolographicDecoy.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.heatVibrations: statusEffect = SE_HeatVibrations.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.subzeroChill: statusEffect = SE_SubzeroChill.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.chaoticMassTunneling: statusEffect = SE_ChaoticMassTunneling.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.glitchFist: statusEffect = SE_GlitchFist.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.symphonicRelief: statusEffect = SE_SymphonicRelief.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.toxicGlue: statusEffect = SE_ToxicGlue.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stealthDetectionField: statusEffect = SE_StealthDetectionField.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stealthDetectionFieldChild: statusEffect = SE_StealthDetectionFieldChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.rejuvenatingPresence: statusEffect = SE_RejuvenatingPresence.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.antiAirRadar: statusEffect = SE_AntiAirRadar.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.stealthField: statusEffect = SE_StealthField.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.confused: statusEffect = SE_Confused.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.biocidalVirus: statusEffect = SE_BiocidalVirus.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.combatRecoveryField: statusEffect = SE_CombatRecoveryField.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.decontaminationGas: statusEffect = SE_DecontaminationGas.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.decontaminationGasChild: statusEffect = SE_DecontaminationGasChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.sawBlade: statusEffect = SE_SawBlade.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.helicopter: statusEffect = SE_Helicopter.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.antiGravityBubble: statusEffect = SE_AntiGravityBubble.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.lootPreservator: statusEffect = SE_LootPreservator.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.integratedExperiences: statusEffect = SE_IntegratedExperience.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.healInhibitionAura: statusEffect = SE_HealInhibitionAura.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.healInhibitionChild: statusEffect = SE_HealInhibitionChild.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.exoticRash: statusEffect = SE_ExoticRash.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.decay: statusEffect = SE_Decay.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.burstAttack: statusEffect = SE_BurstAttack.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.instantCPR: statusEffect = SE_InstantCPR.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.absorbantPowder: statusEffect = SE_AbsorbantPowder.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.kindled: statusEffect = SE_Kindled.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.catalyzingPowder: statusEffect = SE_CatalyzingPowder.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.terrifyingAppearance: statusEffect = SE_TerrifyingAppearance.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.dampeningField: statusEffect = SE_DampeningField.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.coolingSystem: statusEffect = SE_CoolingSystem.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.dilutorComplex: statusEffect = SE_DilutorComplex.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.flyMindGoo: statusEffect = SE_FlyMindGoo.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.healersRevenge: statusEffect = SE_HealersRevenge.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.benumbed: statusEffect = SE_Benumbed.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.medicsFlow: statusEffect = SE_MedicsFlow.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.steadyHands: statusEffect = SE_SteadyHands.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.chemicalBurns: statusEffect = SE_ChemicalBurns.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.flight: statusEffect = SE_Flight.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.poisonousSmoke: statusEffect = SE_PoisonousSmoke.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.mphaseScintillator: statusEffect = SE_MPhaseScintillator.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.damageAmplification: statusEffect = SE_DamageAmplification.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.fireTrap: statusEffect = SE_FireTrap.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.sergeantsOrders: statusEffect = SE_SergeantsOrders.Deserialize (p,parentEntity,casterEntity);break;
		case StatusEffectType.captainsOrders: statusEffect = SE_CaptainsOrders.Deserialize (p,parentEntity,casterEntity);break;
		}
		// Null here means either that no case matched or that the chosen deserializer returned
		// null.
		if (statusEffect == null) {
			UnityEngine.Debug.LogError("Status effect deserializer not found for effect type " + type);
		} else {
			// Replaces the locally claimed ID from the constructor with the sender's ID, so later
			// messages about this effect name the same ID on both sides.
			statusEffect.statusEffectID = id;
			// Catches a deserializer that built an effect of another type. The result is dropped
			// so the caller gets null rather than a wrong effect.
			if (statusEffect.type != type){
				UnityEngine.Debug.LogError("Effect type mismatch, expected: " + type + ", deserialized: " + statusEffect.type);
				statusEffect = null;
			}
		}

		return statusEffect;
	}
}
