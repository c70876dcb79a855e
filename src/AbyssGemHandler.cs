/*
 * Keeps two byte bit masks, one for placed gems and one for collected gems, where a gem's bit is 1
 * shifted left by its enum value. Placing the last of the five colored gems sets the GameManager's
 * finalBossActive flag, and removing or resetting gems leaves that flag as it is.
 * EnsurePlayerHasAllTheGems repairs progress by granting any gem whose boss event is complete but
 * which is in neither mask. OnGemPickedUp is the pickup path: it records the gem, notifies the
 * player and, on the host, broadcasts the pickup.
 */
using System;
using UnityEngine;

public class AbyssGemHandler
{
	/// <summary>
	/// Bit mask of placed gems; only enum values 0 to 7 fit in the byte.
	/// </summary>
	private byte abyssGems;

	private byte collectedAbyssGems;

	public byte gems
	{
		get
		{
			return this.abyssGems;
		}
	}

	public byte collectecGems
	{
		get
		{
			return this.collectedAbyssGems;
		}
	}

	public AbyssGemHandler(byte abyssPlanetGems, byte collectedGems)
	{
		this.abyssGems = abyssPlanetGems;
		this.collectedAbyssGems = collectedGems;
	}

	public bool HasPlacedGem(AbyssGemMiscItem.Type gem)
	{
		// For example, a gem value of 2 tests mask 4 (binary 100). The shift is done in int, so a
		// value of 8 or more tests a bit the byte never holds and reads false.
		return (this.abyssGems & 1 << (int)gem) != 0;
	}

	public bool HasCollectedGem(AbyssGemMiscItem.Type gem)
	{
		return (this.collectedAbyssGems & 1 << (int)gem) != 0;
	}

	public void AddPlacedGem(AbyssGemMiscItem.Type gem)
	{
		// The bit is set first so IsFinalBossActive sees the new gem.
		this.abyssGems = (byte)(this.abyssGems | (byte)(1 << (int)gem));
		// The flag is only raised here, never lowered, so comparing with the current flag just
		// avoids rewriting true.
		if (!MonoSingletonMultiScene<GameManager>.instance.finalBossActive && this.IsFinalBossActive())
		{
			MonoSingletonMultiScene<GameManager>.instance.finalBossActive = true;
		}
	}

	public void AddCollectedGem(AbyssGemMiscItem.Type gem)
	{
		this.collectedAbyssGems = (byte)(this.collectedAbyssGems | (byte)(1 << (int)gem));
	}

	public void RemovePlacedGem(AbyssGemMiscItem.Type gem)
	{
		// Clearing with the inverted mask keeps every other gem's bit; for value 2 the mask is ~4,
		// binary 11111011.
		this.abyssGems = (byte)(this.abyssGems & (byte)(~(byte)(1 << (int)gem)));
	}

	public void RemoveCollectedGem(AbyssGemMiscItem.Type gem)
	{
		this.collectedAbyssGems = (byte)(this.collectedAbyssGems & (byte)(~(byte)(1 << (int)gem)));
	}

	public bool IsFinalBossActive()
	{
		// Needs all five colors placed; collected gems don't count.
		return this.HasPlacedGem(AbyssGemMiscItem.Type.green) && this.HasPlacedGem(AbyssGemMiscItem.Type.blue) && this.HasPlacedGem(AbyssGemMiscItem.Type.pink) && this.HasPlacedGem(AbyssGemMiscItem.Type.yellow) && this.HasPlacedGem(AbyssGemMiscItem.Type.red);
	}

	public void ResetAllGems()
	{
		this.abyssGems = 0;
		this.collectedAbyssGems = 0;
	}

	public void EnsurePlayerHasAllTheGems()
	{
		this.CheckForMissingGem(StoryLineEvent.bossDroneHive, BossType.pacifierDrones);
		this.CheckForMissingGem(StoryLineEvent.bossColossus, BossType.pacifierColossus);
		this.CheckForMissingGem(StoryLineEvent.bossBulbous, BossType.gloriousBulbous);
		this.CheckForMissingGem(StoryLineEvent.bossHydra, BossType.gloriousHydra);
		this.CheckForMissingGem(StoryLineEvent.bossPresident, BossType.imperiumPresident);
	}

	private void CheckForMissingGem(StoryLineEvent bossEvent, BossType bossType)
	{
		AbyssGemMiscItem.Type droppedGemType = MonoSingleton<BossData>.instance.Get(bossType).droppedGemType;
		if (droppedGemType == AbyssGemMiscItem.Type.invalid)
		{
			return;
		}
		// A gem that is already placed counts as owned too, so it is not granted again as
		// collected.
		if (MonoSingleton<ProgressManager>.instance.IsEventCompleted(bossEvent) && !this.HasCollectedGem(droppedGemType) && !this.HasPlacedGem(droppedGemType))
		{
			Debug.LogError("Player has completed storyline event " + bossEvent + " but does not have the " + droppedGemType + " gem! Adding the gem manually.");
			this.AddCollectedGem(droppedGemType);
		}
	}

	private string GetDescriptionString(AbyssGemMiscItem.Type gemType)
	{
		string electromagnetismName = Language.GetTranslationByOriginal("ESSENCE OF ELECTROMAGNETISM");
		string logicName = Language.GetTranslationByOriginal("ESSENCE OF LOGIC");
		string mutationName = Language.GetTranslationByOriginal("ESSENCE OF MUTATION");
		string gravityName = Language.GetTranslationByOriginal("ESSENCE OF GRAVITY");
		string morphallaxisName = Language.GetTranslationByOriginal("ESSENCE OF MORPHALLAXIS");
		// Each case wraps the translated essence name in its own color tag and switches back to
		// FFFFFF after it. Any other type, including invalid, gets a fixed untranslated
		// placeholder.
		switch (gemType)
		{
		case AbyssGemMiscItem.Type.green:
			return string.Format("[00FF00]{0}[FFFFFF]", electromagnetismName);
		case AbyssGemMiscItem.Type.blue:
			return string.Format("[0000FF]{0}[FFFFFF]", logicName);
		case AbyssGemMiscItem.Type.pink:
			return string.Format("[FF50BE]{0}[FFFFFF]", mutationName);
		case AbyssGemMiscItem.Type.yellow:
			return string.Format("[FFFF00]{0}[FFFFFF]", gravityName);
		case AbyssGemMiscItem.Type.red:
			return string.Format("[FF0000]{0}[FFFFFF]", morphallaxisName);
		default:
			return "GEM WHICH LACKS IMPLEMENTATION";
		}
	}

	public void OnGemPickedUp(AbyssGemMiscItem.Type gemType)
	{
		this.AddCollectedGem(gemType);
		string message = string.Format(Language.GetTranslationByOriginal("PICKED UP {0}"), this.GetDescriptionString(gemType));
		if (MessageDisplay.instance != null)
		{
			MessageDisplay.instance.ShowMessage(message, 3f);
		}
		AudioHandler.instance.PlayUISound(CombatSound.levelUp);
		// Only the host broadcasts the pickup to the other players.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.PickupAbyssGem(gemType);
		}
		GameMap gameMap = MonoSingleton<IMap>.instance as GameMap;
		if (gameMap != null)
		{
			// Clears the map's dropped-gem flag once the gem has been picked up.
			gameMap.hasGemBeenDropped = false;
		}
	}
}
