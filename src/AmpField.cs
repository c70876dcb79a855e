/*
 * Runs a deployable field tool that toggles between two modes: the first use spawns a field trap
 * next to the user, and the next use destroys it again. Only a non-client creates and destroys the
 * trap, while every peer flips the mode. The field's damage bonus is computed once from the item's
 * level and quality. That bonus gains a flat extra when the owner's tech is achieved. Amplified
 * shots are throttled by a timestamp that RegisterAmplifiedShot refreshes and shotAvailable
 * compares against.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmpField : ToolUsageHandler
{
	/// <summary>
	/// Holds 0.04 only until GetFieldStats runs, which reads this value as a coefficient and then
	/// overwrites it with the computed bonus.
	/// </summary>
	private float damageBonus=0.04f;
	private float lastAmpShotFired;
    public const byte ToolModeDeploy = 0;
	public const byte ToolModePack = 1;
	
	public float dmgBonus
	{
		get
		{
			// The condition groups as (parent present and its tech achieved) or the local tech
			// achieved, so the local tech tree alone is enough to add the flat 1.
			float cataluzfmModifier =0;
			if (parentEntity != null &&parentEntity.techs.cataluzFM.achieved || TechTree.local.cataluzFM.achieved)
				cataluzfmModifier = 1;

			return damageBonus + cataluzfmModifier;
		}
	}
	
	TrapAmpField ampField;
	public TrapAmpField field
	{
		get { return ampField; }
	}
	
	public bool isDeployed
	{
		get { return ampField != null; }
	}
	
	public bool shotAvailable
	{
		// The cooldown shrinks with the tool's proc increase; with actualToolProcIncrease 0.25, a
		// new amplified shot is allowed once more than 0.75 seconds have passed.
		get { return Time.time - lastAmpShotFired > 1f *(1f - parentTool.actualToolProcIncrease); }
	}
	
	public void RegisterAmplifiedShot ()
	{
		lastAmpShotFired = Time.time;
	}

    public AmpField(InventoryToolItem tool, GameEntity parent)
        : base(parent)
	{
        hasTarget = false;
        isPassive = false;
        isStaticTool = true;
        useAutomagically = false;

        isInterrutable = false;
        executionTime = 0f;
        cooldownTime = 2f;

        usageType = ToolUsage.ampfield;
        parentTool = tool;
		// Starting the timestamp at construction blocks any amplified shot during the first
		// interval.
		lastAmpShotFired = Time.time;

		GetFieldStats();
    }
    
    private void GetFieldStats ()
	{	
		// Uses the initial 0.04 held in damageBonus as an input, so running this a second time
		// would feed the already computed bonus back into the formula. Quality is cast to int, so
		// quality 0 leaves exactly 0.6.
		damageBonus = (0.6f + (parentTool.itemLevel * damageBonus * -0.025f * Mathf.Log(1.0f / ( parentTool.itemLevel * damageBonus * 100f), 12) + 0.0053f) *
		               (int) parentTool.quality);
	}

	public override string GetStatString ()
	{
		return Language.GetTranslationByOriginal("DAMAGE BONUS:");
	}
	
	public override string GetStatValueString ()
	{
		if (parentTool.unidentified)
		{
			return "???";
		}
		
		// Shows the bonus as a percentage with one decimal, so a bonus of 0.6 displays as
		// "+60.0%".
		return ("+" + (dmgBonus*100f).ToString ("N1")) + "%";
	}

	public override string GetModeDescription (int mode)
	{
		string desc = null;
		
		switch (mode)
		{
			case ToolModeDeploy:
				desc += string.Format(Language.GetTranslationByOriginal("{0}Current mode:{1} Field is not deployed"), "[0090DA]", "[FFFFFF]");
				break;
			case ToolModePack:
				desc = string.Format(Language.GetTranslationByOriginal("{0}Current mode:{1} Field is deployed"), "[0090DA]", "[FFFFFF]");
				break;
		}

		return desc;
	}
	
	public override string GetModeSkillBarIcon(int mode)
	{
		switch (mode)
		{
			case ToolModeDeploy:
				return "Bullet Amplification Field";
			case ToolModePack:
				return "Bullet Amplification Field_OFF";
			default:
				return skillBarIconSprite;
		}
	}
	
	public override void StartUsing (GameEntity user)
	{
		base.StartUsing (user);

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}

		// Only the deploy mode spawns anything here; packing happens in Use.
		if (toolMode == ToolModeDeploy)
		{
            ampField = Trap.Create("trap_ampfield", parentTool.itemLevel, parentTool.quality, user, false) as TrapAmpField;

            if (ampField != null)
            {
                var pos = ampField.transform.position;

                // The floor height is sampled at the spawn point before the offset is applied. It
                // then acts as a lower bound, so the 0.05 drop never pushes the field below the
                // floor.
                var floorY = user.currentRoom.FloorHeight(pos.x, pos.y, parentEntity.onPlatform);
                pos.x += user.IsFacingLeft() ? -0.2f : 0.2f;
                pos.y -= 0.05f;

                if (pos.y < floorY)
                {
                    pos.y = floorY;
                }

                ampField.SetPosition(pos);
            }
		}
	}
	
	public override void Use (GameEntity user)
	{
		base.Use (user);

		// The usage counts as completed (usedTool true) only when packing, not when deploying.
		StopUsing (user, toolMode == ToolModePack);
		
		if (toolMode == ToolModeDeploy)
		{
			SetMode (ToolModePack);
		}
		else
		{
			// Clients only switch the mode; the trap itself is owned by the non-client side, so
			// only that side destroys it and clears the reference.
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				ampField.DestroySelf (false);
				ampField = null;
			}

			SetMode (ToolModeDeploy);
		}
	}
	
	public override void SetParent (GameEntity parent)
	{
		base.SetParent (parent);

		// Re-parenting resets the shot timer, forgets any field, and returns to deploy mode with
		// both modes listed.
		lastAmpShotFired = Time.time;
		
		ampField = null;
		toolMode = ToolModeDeploy;
		toolModeList = new List<byte> ();
		toolModeList.Add (ToolModeDeploy);
		toolModeList.Add (ToolModePack);
		
		if (MonoSingletonMultiScene<NetworkManager>.instance != null && 
			!MonoSingletonMultiScene<NetworkManager>.instance.isClient && parentEntity != null)
		{
			// The death handler is hooked only on a non-client, which matches the side that owns
			// the trap.
			parent.OnEntityDeath += OnEntityDeath;
		}
	}

	public override bool CanChangeMode ()
	{
		// Modes are never changed by the player directly; only Use switches between deploy and
		// pack.
		return false;
	}

	public override void Equip (GameEntity user)
	{
		// The AI task is added at priority 20 at most once, because it is skipped while a task of
		// that type already exists.
		if (!user.ai.HasTasksOfType(SniperAITask.stayBehindAmpField))
		{
			user.ai.AddTask (new SniperAITask_StayBehindAmpField (user.ai), 20, true);
		}
	}

	private void OnEntityDeath(Entity entity, Entity killer)
	{
		if (!isDeployed)
		{
			return;
		}
		
		// When the owner dies with a field out, Use packs it through the normal path, and the
		// snare state is cleared afterwards.
		Use (parentEntity);
		parentEntity.SetState (Entity.State.snare, false);
	}
	
	public bool IsSafePosition (Vector3 position)
	{
		var currentRoom = parentEntity.currentRoom;
		
		var floorY = currentRoom.FloorHeight (position.x, position.y, parentEntity.onPlatform);
		// Applies the same facing offset and floor clamp as StartUsing, so the checks test the
		// spot where a deployed field would actually land.
		position.x += parentEntity.IsFacingLeft () ? -0.2f : 0.2f;
		position.y -= 0.05f;

		if (position.y < floorY)
		{
			position.y = floorY;
		}

		if (currentRoom.IsUnderDoor (position))
		{
			return false;
		}
		
		if (currentRoom.IsElevator () && !currentRoom.IsSafelyInsideRoom (position))
		{
			return false;
		}
		
		if (!currentRoom.IsInRoomAndNotInAWall (position))
		{
			return false;
		}
		
		return true;
	}
}
