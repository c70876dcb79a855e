/*
 * Runs a scope tool that has two uses. Aimed at an enemy NPC, it marks that enemy with a
 * hit-rating highlight. With the scout_XIII tech, it instead becomes a special-target tool that
 * fires an orbital beam at a clicked position. The beam needs an armory module on the ship; it is
 * fired on the host and mirrored to clients. The beam coroutine deals small damage ticks over time
 * and a final heavy hit with burning to enemies within the beam's horizontal width.
 */
using System.Collections;
using FMOD.Studio;
using UnityEngine;

public class LaserScope : ToolUsageHandler
{
	private float hitRatingBonus;
	private float critRatingBonus;

	private SE_TargetHighlight prevEffect;

    private Vector3 beamPosition;
	private float beamTickRate;
    private float beamTickDamage;
    private float beamFullDamage;

    private GameObject orbitalBeamGO;

    private bool fullDamage;

    private const float BeamWidth = 1.81f;
    private const float BeamHeight = 5.6f;

    public LaserScope (InventoryToolItem tool, GameEntity parent)
		: base (parent)
	{
		useInCombatOnly = true;
		isPassive = true;
		hasTarget = false;
		useAutomagically = false;
		
		parentTool = tool;
		
		range = 20f;
		cooldownTime = 180f;
		usageType = ToolUsage.laser_scope;
		skillBarIconSprite = "Target Marker";

        GetScopeStats ();
	}
	
	public float critBonus
	{
		get { return critRatingBonus; }
	}
	
	public override bool CanBeUsedOn (GameEntity user, GameEntity target)
	{
		return !target.dead && !user.IsFriendly (target);
	}

	private void GetScopeStats ()
	{
		// At item level 10 and quality 0, the logarithm base 10 is 1, so the hit bonus is 35 × 10
		// × 0.045 + 35 = 50.75. Each quality step multiplies this by one more.
		hitRatingBonus = ((35*Mathf.Log((float)parentTool.itemLevel,10)*parentTool.itemLevel*0.045f) + 35.0f) * ((int)parentTool.quality + 1);
		critRatingBonus = ((50*Mathf.Log((float)parentTool.itemLevel,10)*parentTool.itemLevel*0.045f) + 50.0f) * ((int)parentTool.quality + 1);

        beamTickRate = 5f;
        // The int quality is divided by 4f as a float, so level 10 at quality 2 gives 18 × 10.5 =
        // 189 per tick and 756 for the final hit.
        beamTickDamage = 18f * (parentTool.itemLevel + (int) parentTool.quality / 4f);
        beamFullDamage = 72f * (parentTool.itemLevel + (int) parentTool.quality / 4f);

    }
	
	public override string GetStatString ()
	{
        return "HIT RATING BONUS:\n\nCRIT RATING BONUS:";
	}
	
	public override string GetStatValueString ()
	{
		if (parentTool.unidentified)
        {
            return "???\n\n???";
        }
		
		return ("+" + hitRatingBonus.ToString ("N0") + "\n\n+" + critRatingBonus.ToString ("N0"));
	}

	public override void Use (GameEntity caster, GameEntity target)
	{	
		base.Use (caster, target);

		StopUsing (caster);

		// Only one highlight per scope exists at a time; the earlier one is flagged for removal
		// before a new one is applied.
		if (prevEffect != null)
		{
			prevEffect.toBeRemoved = true;
			prevEffect = null;
		}

		if (caster != null && target != null && target.isNPC)
		{
			prevEffect = new SE_TargetHighlight (target, caster, hitRatingBonus);
			target.actualStatics.AddNewStatusEffect (prevEffect);
		}
	}

	public override void Use (GameEntity caster)
	{
		var chara = caster as Character;
		// Uses the ship of the character's crew owner, or the player ship when there is none.
		var ship = chara != null && chara.crewMember.owner != null ? chara.crewMember.owner.ship : null;
		
		if (ship == null)
		{
			ship = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip;
		}

		var hasArmory = ship.HasModuleOfType (MainShipRoomType.armory);

		// Without an armory the tool is neither used nor stopped, so the host only has the caster
		// say a line.
		if (hasArmory)
		{
			base.Use (caster);

			StopUsing(caster, true);
		}

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}

		if (!hasArmory)
		{
			caster.SayLine("orbital_beam_missing_armory");
			return;
		}
		
		// beamPosition must already be set, which ActivateOrbitalBeam does before calling Use.
		FireOrbitalBeam (beamPosition);
		
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.EntitySync.FireOrbitalBeam (caster, beamPosition);
		}
	}

	public void ProcessChanceToDisarm (GameEntity caster, GameEntity enemy)
	{
		if (enemy.GetState (Entity.State.disarmed))
		{
			return;
		}
		
		float chanceToDisarm = 1 - enemy.actualStatics.ActualStrength () / 130.0f;
		
		if (Random.Range (0f, 1f) < chanceToDisarm)
		{
			enemy.actualStatics.AddNewStatusEffect (new SE_Disarmed (enemy, caster, 5f));
		}
	}
	
	public override void SetParent (GameEntity parent)
	{
		parentEntity = parent;

		var neighbor = parent as Character;
		// Reads the parent character's techs when present, otherwise the local tech tree, and
		// treats a missing tree as no tech.
		var targetDesignator =
			neighbor != null && neighbor.techs != null
				? neighbor.techs.scout_XIII.achieved
				: TechTree.local != null ? TechTree.local.scout_XIII.achieved : false;

		// When the target designator tech is active, we need to turn
		// ourselves into a special-target tool because we need to
		// designate beam-target positions instead.
		isPassive = !targetDesignator;
		hasSpecialTarget = targetDesignator;
	}

	public override bool IsHoveredSpecialTargetValid()
	{
		var currentRoom = parentEntity.currentRoom;
		
		var hoveredPosition = MonoSingleton<CombatUI>.instance.hoveredPosition;

		if (currentRoom.IsInRoom(hoveredPosition))
		{
			return true;
		}
		
		var otherRoom = MonoSingleton<IMap>.instance.GetRoom(hoveredPosition);

		// A position outside the current room is also valid when the room reached through open
		// doors, with the limit 3, is that same room.
		if (currentRoom.DoorsOpenToRoom(otherRoom, 3) == otherRoom)
		{
			return true;
		}
		
		return false;
	}

	public override void ActivateForUseOnSpecialTarget(GameEntity user, out Vector3 clickPos)
	{
		clickPos = MonoSingleton<CombatUI>.instance.hoveredPosition;
		ActivateOrbitalBeam (user, clickPos);
	}

	public void ActivateOrbitalBeam(GameEntity user, Vector3 position)
	{
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			beamPosition = position;
			Use (user);
		}
		else
		{
			ClientSend.EntitySync.ActivateOrbitalBeam (user, position);
		}
	}
	
	public void FireOrbitalBeam (Vector3 position)
	{
		var room = MonoSingleton<IMap>.instance.GetRoom (position);
		var floorY = room.floorBoundaries.y;
		
		// The beam object is placed 5.6 above the floor of the room containing the click, at z -5,
		// while its damage is measured horizontally only.
		position.y = floorY + BeamHeight;
		position.z = -5f;

		orbitalBeamGO = Object.Instantiate(MonoSingleton<EffectContainer>.instance.orbitalBeamPrefab, position, Quaternion.identity) as GameObject;
		
		parentEntity.StartCoroutine (ProcessBeam (room));
	}

	private IEnumerator ProcessBeam (Room room)
	{
		var isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
		var soundInstance = AudioHandler.instance.AttachSoundToGameObject (CombatSound.orbital_beam_loop, 
			orbitalBeamGO.transform.GetChild (0).GetChild (0).gameObject);
		
		soundInstance.start ();

		// After a 0.7 second wind-up, the loop ticks every 0.2 seconds. It runs one last tick once
		// the recorded time passes the 1.4 second window, so about eight ticks land before the
		// final full hit.
		yield return new WaitForSeconds (0.7f);

		var beamEnd = Time.time + 1.4f;

		LandingPartyCamera.instance.ShakeCamera (0.03f, 1.5f);

		float time;
		
		do
		{
			time = Time.time;
			fullDamage = false;
			
			if (!isClient)
			{
				// Clients play the visuals and sound but never apply damage.
				room.ForEachEntity (ProcessBeamDamage, true, true);
			}

			yield return new WaitForSeconds (1f / beamTickRate);
		}
		while (time < beamEnd);
		
		fullDamage = true;

		if (!isClient)
		{
			room.ForEachEntity (ProcessBeamDamage, true, true);
		}
		
		LandingPartyCamera.instance.ShakeCamera (0.03f, 0.5f);

		soundInstance.stop (STOP_MODE.ALLOWFADEOUT);
		soundInstance.release ();

		yield break;
	}

	private void ProcessBeamDamage (Entity e)
	{
		var entity = (GameEntity) e;

		if (entity.dead ||
			entity.incapacitated ||
			parentEntity.IsFriendly (entity))
		{
			return;
		}
		
		var difference = Mathf.Abs (entity.transform.position.x - beamPosition.x);

		// Enemies count as hit only when their x is within half the beam width, 0.905, of the
		// stored beam position.
		if (difference > 0.5f * BeamWidth)
		{
			return;
		}

		if (fullDamage)
		{
			// The final hit adds burning at half the tick damage for 5 seconds on top of the full
			// damage.
			entity.actualStatics.AddNewStatusEffect(new SE_Burning (entity, parentEntity, 0.5f * beamTickDamage, 5f));

            entity.OnDamage (parentEntity, null, beamFullDamage, DamageType.physical, false, true);
        }
		else
		{
			entity.OnDamage (parentEntity, null, beamTickDamage, DamageType.physical, false, true);
		}
	}
}
