/*
 * Each frame groups the status effects of the skill bar's character and enemy target into stacks,
 * sorts them and shows them on two fixed pools of icons built in Start, one pool for each side.
 * GetStatusEffectStacks builds the stacks from an effect list and CompareStacks orders them.
 * Update then fills the pool slots in that order and hides the rest. UpdateHoverTooltip runs last
 * and passes the hovered icon, or null, to the matching popup.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Most properties read the first effect and remaining uses Max, so a stack needs at least one
/// effect. Stacks from GetStatusEffectStacks always have one, since each is built from a type or
/// caster taken from the same effects.
/// </summary>
public class StatusEffectStack
{
	public bool isPositive
	{
		get
		{
			return effects[0].isPositive;
		}
	}

    public int stackSize
    {
        get
        {
            return effects.Count;
        }
    }

    public StatusEffectType type;
    public List<StatusEffect> effects = new List<StatusEffect>();

	/// <summary>
	/// True for stacks of non-global effects, which GetStatusEffectStacks groups across all
	/// casters.
	/// </summary>
	public bool multiCasterStacks
	{
		get
		{
			return (effects[0].globalStacking == false);
		}
	}

    public Sprite icon 
    { 
	    get 
		{
        	return IconManager.instance.GetSprite(effects[0].iconName);
   		}
    }

    public float remaining
    {
        get
        {
			// Gives the longest time left among the effects; for example, 2.0 and 5.5 seconds give
			// 5.5.
			return effects.Max(x => x.TimeRemaining());
        }
    }

    public float duration
    {
        get
        {
            return effects[0].effectdDuration;
        }
    }
}

public class StatusEffectIconManager : MonoBehaviour 
{
    public GameObject statusEffectIconPrefab;

    public UIGrid playerStatusEffectsGrid;
    public UIWidget playerStatusEffectsWidget;

    public UIGrid enemyStatusEffectsGrid;
    public UIWidget enemyStatusEffectsWidget;

    /// <summary>
    /// Each list is filled once in Start with maxIcons icons. Update and UpdateHoverTooltip index
    /// both lists up to maxIcons, so maxIcons must not grow after Start.
    /// </summary>
    List<NewUIStatusEffectIcon> characterIcons = new List<NewUIStatusEffectIcon>();
    List<NewUIStatusEffectIcon> enemyIcons = new List<NewUIStatusEffectIcon>();

    public int maxIcons = 10;


    /// <summary>
    /// Creates one player icon and one enemy icon per slot, gives each the depth of its container
    /// widget, then lays out both grids.
    /// </summary>
    void Start () 
    {
	    for (int c = 0; c < maxIcons; c++)
        {
            GameObject go  = NGUITools.AddChild(playerStatusEffectsGrid.gameObject, statusEffectIconPrefab);
            NewUIStatusEffectIcon icon = go.GetComponent<NewUIStatusEffectIcon>();
            icon.SetDepth(playerStatusEffectsWidget.depth);
            characterIcons.Add(icon);

            go  = NGUITools.AddChild(enemyStatusEffectsGrid.gameObject, statusEffectIconPrefab);
            icon = go.GetComponent<NewUIStatusEffectIcon>();
            icon.SetDepth(enemyStatusEffectsWidget.depth);
            enemyIcons.Add(icon);
        }

        playerStatusEffectsGrid.Reposition();
        enemyStatusEffectsGrid.Reposition();
    }

	/// <summary>
	/// Returns the distinct types in first-seen order; Contains makes this a linear scan for each
	/// effect.
	/// </summary>
	List<StatusEffectType> GetAllStatusEffectTypes(List<StatusEffect> list)
	{
		List<StatusEffectType> returnList = new List<StatusEffectType>();
		
		foreach (StatusEffect effect in list)
		{
			if (returnList.Contains(effect.type) == false)
				returnList.Add(effect.type);
		}
		
		return returnList;
	}

	List<GameEntity> GetAllCasters(List<StatusEffect> list)
	{
		List<GameEntity> returnList = new List<GameEntity>();
		
		foreach (StatusEffect effect in list)
		{
			if (returnList.Contains(effect.caster) == false)
				returnList.Add(effect.caster);
		}
		
		return returnList;
	}

	/// <summary>
	/// Splits the effects by globalStacking. Global effects get one stack per caster and type,
	/// while non-global effects get one stack per type across all casters, so allGlobalTypes holds
	/// the types of the non-global effects. Example: a global Burn from casters 1 and 2 plus a
	/// non-global Slow from both gives Burn(1), Burn(2) and one Slow stack of two effects.
	/// </summary>
	List<StatusEffectStack> GetStatusEffectStacks(List<StatusEffect> list)
	{
		List<StatusEffectStack> returnStacks = new List<StatusEffectStack>();

        List<StatusEffect> statusEffects = new List<StatusEffect>();
        List<StatusEffect> globalStatusEffects = new List<StatusEffect>();

		foreach (StatusEffect effect in list)
		{
            if (effect.globalStacking)
            {
                globalStatusEffects.Add(effect);
            }
            else
            {
                statusEffects.Add(effect);                
            }
		}

        List<GameEntity> allGlobalCasters = GetAllCasters(globalStatusEffects);
		List<StatusEffectType> allGlobalTypes = GetAllStatusEffectTypes(statusEffects);

        foreach (GameEntity caster in allGlobalCasters)
        {
            List<StatusEffect> castersEffects = globalStatusEffects.FindAll(x => x.caster == caster);
            List<StatusEffectType> castersTypes = GetAllStatusEffectTypes(castersEffects);
 
            foreach (StatusEffectType stackType in castersTypes)
            {
                StatusEffectStack newStack = new StatusEffectStack();
				newStack.effects = castersEffects.FindAll(x => x.type == stackType);
				newStack.type = stackType;

				returnStacks.Add(newStack);
            }
        }

		foreach (StatusEffectType stackType in allGlobalTypes)
		{
			StatusEffectStack newStack = new StatusEffectStack();
			newStack.effects = statusEffects.FindAll(x => x.type == stackType);
			newStack.type = stackType;
			
			returnStacks.Add(newStack);
		}

        returnStacks.Sort(CompareStacks);

		return returnStacks;
	}

    /// <summary>
    /// Orders positive stacks before negative ones, then by type value ascending, then by caster id
    /// when both stacks are per-caster, and last by longest remaining time first. Example: two
    /// positive stacks of the same global type from casters 3 and 5 put caster 3 first, whatever
    /// their time left.
    /// </summary>
    int CompareStacks(StatusEffectStack x, StatusEffectStack y)
    {
        if (x.isPositive && y.isPositive == false)
            return -1;

        if (x.isPositive == false && y.isPositive)
            return 1;

        if (x.type < y.type)
            return -1;

        if (x.type > y.type)
            return 1;

        if (x.multiCasterStacks == false && y.multiCasterStacks == false)
        {
            if (x.effects[0].caster.id < y.effects[0].caster.id)
                return -1;

            if (x.effects[0].caster.id > y.effects[0].caster.id)
                return 1;
        }

        if (x.remaining > y.remaining)
            return -1;

        if (x.remaining < y.remaining)
            return 1;

        return 0;
    }

    /// <summary>
    /// Builds a text listing of each effect's name, time left, caster and flags, first for the
    /// character and then for the enemy, and puts it in RandomWindow's label. Format item 0 is the
    /// newline placed at the end of each entry.
    /// </summary>
    void DebugDataDump()
    {
        Character character = SkillBar.instance.character;
        GameEntity enemy = SkillBar.instance.enemyStats.enemyTarget;
        
        string dump = "CHARACTER: " + System.Environment.NewLine + System.Environment.NewLine;
        
        if (character != null && character.actualStatics != null)
        {
            foreach (StatusEffect effect in character.actualStatics.statusEffects)
            {
                dump += string.Format("{1} ({2}) - c: {3} globalStacking:{4} toBeRemoved:{5} {0}", 
                                      System.Environment.NewLine, effect.effectName, effect.TimeRemaining(), effect.caster, effect.globalStacking, effect.toBeRemoved);
            }
        }

        dump += System.Environment.NewLine + "ENEMY: " + System.Environment.NewLine + System.Environment.NewLine;
        
        if (enemy != null && enemy.actualStatics != null)
        {
            foreach (StatusEffect effect in enemy.actualStatics.statusEffects)
            {
                dump += string.Format("{1} ({2}) - c: {3} globalStacking:{4} toBeRemoved:{5} {0}", 
                                      System.Environment.NewLine, effect.effectName, effect.TimeRemaining(), effect.caster, effect.globalStacking, effect.toBeRemoved);
            }
        }
        
        RandomWindow.instance.windowLabel.text = dump;
    }

    /// <summary>
    /// Only one object can be hovered, so at most one icon per side matches. When none matches, the
    /// popup is given null.
    /// </summary>
    void UpdateHoverTooltip()
    {
        bool characterIconHover = false;
        bool enemyIconHover = false;

        for (int c = 0; c < maxIcons; c++)
        {
            if (UICamera.hoveredObject == characterIcons[c].gameObject)
            {
                SkillBar.instance.popup.SetStatusEffectIcon(characterIcons[c]);
                characterIconHover = true;
            }

            if(UICamera.hoveredObject == enemyIcons[c].gameObject)
            {
                SkillBar.instance.popupNPC.SetStatusEffectIcon(enemyIcons[c]);
                enemyIconHover = true;
            }
        }

        if (characterIconHover == false)
            SkillBar.instance.popup.SetStatusEffectIcon(null);

        if (enemyIconHover == false)
            SkillBar.instance.popupNPC.SetStatusEffectIcon(null);
    }

    /// <summary>
    /// Stacks are rebuilt from scratch every frame and stay empty when there is no character or
    /// enemy data.
    /// </summary>
    void Update()
    {
        Character character = SkillBar.instance.character;
        GameEntity enemy = SkillBar.instance.enemyStats.enemyTarget;

		List<StatusEffectStack> characterStacks = new List<StatusEffectStack>();
		List<StatusEffectStack> enemyStacks = new List<StatusEffectStack>();
        
        if (character != null && character.actualStatics != null)
		{
			characterStacks = GetStatusEffectStacks(character.actualStatics.statusEffects);

		}
        
        if (enemy != null && enemy.actualStatics != null)
		{
			enemyStacks = GetStatusEffectStacks(enemy.actualStatics.statusEffects);

		}

	    // Slot c shows stack c, and slots past the stack count are deactivated. Stacks beyond
	    // maxIcons are not shown: for example, 12 stacks with maxIcons 10 show the first 10 in
	    // sorted order.
	    for (int c = 0; c < maxIcons; c++)
        {
            if (character != null && character.actualStatics != null && characterStacks.Count > 0 && c < characterStacks.Count)
            {
                characterIcons[c].gameObject.SetActive(true);
                characterIcons[c].SetEffect(characterStacks[c]);
            }
            else
                characterIcons[c].gameObject.SetActive(false);

            if (enemy != null && enemy.actualStatics != null && enemyStacks.Count > 0 && c < enemyStacks.Count)
            {
                enemyIcons[c].gameObject.SetActive(true);
                enemyIcons[c].SetEffect(enemyStacks[c]);
            }
            else
                enemyIcons[c].gameObject.SetActive(false);
        }

        // Runs after the icons are set, so the popup gets the effect assigned this frame.
        UpdateHoverTooltip();
    }
}
