/*
 * An enemy that fights with its starting weapon swung like a bot. Start keeps that weapon as
 * primary, overrides its swing tween and adds an empty weapon slot. ProcessAttack flags an attack,
 * and the next Update shows it by holding the right arm at 125 degrees instead of 90, then clears
 * the flag. Melee hits knock a living target back with force 0.5.
 */
using UnityEngine;

public class CyborgElite : Enemy
{
	bool isAttacking;

	Weapon primaryWeapon;
	
	protected override void Start()
	{
		base.Start();
		
		primaryWeapon = weapon;

		if(primaryWeapon != null)
		{
			// prevent it from showing
			primaryWeapon.dontHideOnSwitch = true;
			
			// make swing look like bot
			primaryWeapon.tweenHandler.OverrideMeleeTweener(new Vector3(0,0,-70),new Vector3(0,0,-140));

			SetCurrentWeapon(primaryWeapon);
		}
		
		AddWeapon(InventoryWeaponItem.empty);
	}
	
	protected override void Update()
	{
		if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.paused)
			return;
		
		base.Update();
		
		if(rightArm != null)
		{
			// this is because we have a gun there, which we don't want,
			// but we don't want to let it spaz out, either
			if(isAttacking)
				rightArm.transform.localRotation = Quaternion.Euler(new Vector3(0,0,125));
			else
				rightArm.transform.localRotation = Quaternion.Euler(new Vector3(0,0,90));
			
			isAttacking = false;
		}
	}

	public override void ProcessAttack (Entity target)
	{
		base.ProcessAttack (target);

		isAttacking = true;
	}

	protected override void OnWeaponFire (Weapon wep)
	{
		base.OnWeaponFire (wep);

		if(this.target == null || this.target.dead)
			return;

		if(!wep.actualStats.baseStats.isMelee)
			return;

		((GameEntity) target).OnMeleeKnockback(this,wep,0.5f);
	}

	public override void ProcessMeleeAttack(Weapon wep)
	{
		UIPlayTween tweener = GetComponent<UIPlayTween>();
		TweenPosition tPlayer = GetComponent<TweenPosition>();

		// Both tween components must be on this object; without them, no melee tween plays.
		if(tweener == null || tPlayer == null)
		{
			Debug.LogError("CyborgElite.ProcessMeleeAttack: tweener or tweenPlayer is null");
			return;
		}

		if(primaryWeapon != null)
		{
			if(primaryWeapon.tweenHandler != null)
				primaryWeapon.tweenHandler.MeleeTweener(primaryWeapon.instance,primaryWeapon);
		}
	}

	public override float GetNPCMovementSpeed()
	{
		return 0.5f;
	}

	public override void OnDeath (Entity killer)
	{
		base.OnDeath (killer);

	}	

	protected override void OnWeaponReload (WeaponEventArgs args)
	{
		base.OnWeaponReload(args);
		
		// The reload is let through regardless of what the base handler set.
		args.cancel = false;
	}
}
