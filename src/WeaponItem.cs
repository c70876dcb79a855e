/*
 * Weapon loot item holding fixed combat stats: damage range plus fire, corrosion and radiation
 * damage, fire rate, range, clip and reload figures, type and handedness. All stats are set in the
 * constructor, and only the damage range can change later, through SetOverrideDamage. Clone builds
 * a new item from the current values, so an overridden damage range carries over, then copies
 * actions and base data.
 */
using System;
using System.Runtime.InteropServices;

public class WeaponItem : Loot
{
	public enum Type
	{
		bullet,
		projectile,
		energy,
		melee,
		throwable,
		special
	}

	/// <summary>
	/// numTypes has value 6, one past chain, which equals the number of entries before it.
	/// </summary>
	public enum MeleeWeaponType
	{
		none,
		hammer,
		sword,
		axe,
		club,
		chain,
		numTypes
	}

	private string pModelName;

	/// <summary>
	/// Lower end of the damage range, 0.1 by default with an upper end of 1.
	/// </summary>
	private float pMinDmg;

	private float pMaxDmg;

	private float pFireDmg;

	private float pCorrDmg;

	private float pRadDmg;

	private float pFireRate;

	private float pWeaponRange;

	private int pClipSize;

	private float pWarmupTime;

	private float pReloadTime;

	private int pMaxClips;

	private Type pWeaponType;

	private MeleeWeaponType pMeleeWeaponType;

	private bool pTwoHanded;

	private AreaDamageEffectProperties pAreaDamageEffectProperties;

	public string modelName
	{
		get
		{
			return this.pModelName;
		}
	}

	public float minDmg
	{
		get
		{
			return this.pMinDmg;
		}
	}

	public float maxDmg
	{
		get
		{
			return this.pMaxDmg;
		}
	}

	public float fireDmg
	{
		get
		{
			return this.pFireDmg;
		}
	}

	public float corrDmg
	{
		get
		{
			return this.pCorrDmg;
		}
	}

	public float radDmg
	{
		get
		{
			return this.pRadDmg;
		}
	}

	public float fireRate
	{
		get
		{
			return this.pFireRate;
		}
	}

	public float weaponRange
	{
		get
		{
			return this.pWeaponRange;
		}
	}

	public int clipSize
	{
		get
		{
			return this.pClipSize;
		}
	}

	public float warmupTime
	{
		get
		{
			return this.pWarmupTime;
		}
	}

	public float reloadTime
	{
		get
		{
			return this.pReloadTime;
		}
	}

	public int maxClips
	{
		get
		{
			return this.pMaxClips;
		}
	}

	public Type weaponType
	{
		get
		{
			return this.pWeaponType;
		}
	}

	public MeleeWeaponType meleeWeaponType
	{
		get
		{
			return this.pMeleeWeaponType;
		}
	}

	/// <summary>
	/// Depends only on weaponType, not on meleeWeaponType, so a melee weapon with
	/// MeleeWeaponType.none still counts as melee.
	/// </summary>
	public bool isMelee
	{
		get
		{
			return this.pWeaponType == Type.melee;
		}
	}

	public bool isTwoHanded
	{
		get
		{
			return this.pTwoHanded;
		}
	}

	public AreaDamageEffectProperties areaDamageEffectProperties
	{
		get
		{
			return this.pAreaDamageEffectProperties;
		}
	}

	/// <summary>
	/// The Optional and DefaultParameterValue attributes make the first eleven parameters optional
	/// with the given defaults, like the plain defaults after them. A call with no arguments gives
	/// a projectile weapon named "Placeholder" dealing 0.1 to 1 damage.
	/// </summary>
	public WeaponItem([DefaultParameterValue("Placeholder")] [Optional] string weaponName, [DefaultParameterValue("")] [Optional] string weaponIconFileName, [DefaultParameterValue("")] [Optional] string weaponModelName, [DefaultParameterValue(0.1f)] [Optional] float weaponMinDmg, [DefaultParameterValue(1f)] [Optional] float weaponMaxDmg, [DefaultParameterValue(0f)] [Optional] float weaponBaseFireDmg, [DefaultParameterValue(0f)] [Optional] float weaponBaseCorrDmg, [DefaultParameterValue(0f)] [Optional] float weaponBaseRadDmg, [DefaultParameterValue(1f)] [Optional] float weaponFireRate, [DefaultParameterValue(1f)] [Optional] float weaponRange, [DefaultParameterValue(Type.projectile)] [Optional] Type weaponType, MeleeWeaponType meleeWeaponType = MeleeWeaponType.none, int weaponClipSize = 10, float weaponWarmupTime = 0f, float weaponReloadTime = 1f, int weaponMaxClips = 10, float weaponWeight = 0.1f, int minimumItemLvl = 1, float itemBasePrice = 10f, bool twoHanded = false, AreaDamageEffectProperties areaDamageEffectProperties = null, bool equippable = true, QualityTable quality = null, LootBaseData baseData = null)
        : base(baseData)
	{
		this.name = weaponName;
		this.iconFileName = weaponIconFileName;
		this.pModelName = weaponModelName;
		this.pMinDmg = weaponMinDmg;
		this.pMaxDmg = weaponMaxDmg;
		this.pFireDmg = weaponBaseFireDmg;
		this.pCorrDmg = weaponBaseCorrDmg;
		this.pRadDmg = weaponBaseRadDmg;
		this.pFireRate = weaponFireRate;
		this.pWeaponRange = weaponRange;
		this.pWeaponType = weaponType;
		this.pMeleeWeaponType = meleeWeaponType;
		this.pClipSize = weaponClipSize;
		this.pWarmupTime = weaponWarmupTime;
		this.pReloadTime = weaponReloadTime;
		this.pMaxClips = weaponMaxClips;
		this.pWeight = weaponWeight;
		this.pMinILvl = minimumItemLvl;
		this.pBasePrice = itemBasePrice;
		this.lootType = LootType.weapon;
		this.pTwoHanded = twoHanded;
		this.pCanBeEquipped = equippable;
		this.pAreaDamageEffectProperties = areaDamageEffectProperties;
		this.qualityTable = quality;
	}

	/// <summary>
	/// Both values are stored as given, with no ordering check between them, and they replace the
	/// constructor's range for this instance and any later clone.
	/// </summary>
	public void SetOverrideDamage(float minDmg, float maxDmg)
	{
		this.pMinDmg = minDmg;
		this.pMaxDmg = maxDmg;
	}

	public override Loot Clone()
	{
		// baseData is passed as null here and restored by CopyBaseData below, after CopyActions.
		Loot loot = new WeaponItem(this.lootName, this.iconName, this.modelName, this.minDmg, this.maxDmg, this.fireDmg, this.corrDmg, this.radDmg, this.fireRate, this.weaponRange, this.weaponType, this.meleeWeaponType, this.clipSize, this.pWarmupTime, this.reloadTime, this.maxClips, this.weight, this.minILvl, this.basePrice, this.pTwoHanded, this.pAreaDamageEffectProperties, this.canBeEquipped, this.qualityTable, null);
		loot.CopyActions(this);
		loot.CopyBaseData(this);
		return loot;
	}
}
