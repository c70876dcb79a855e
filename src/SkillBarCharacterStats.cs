using UnityEngine;

/// <summary>
/// Slide-out panel with the selected character's stats and equipped items; updated every frame only
/// while visible.
/// </summary>
public class SkillBarCharacterStats : MonoBehaviour
{
    // General
    public UIWidget             statusEffectRoot;       //Object for wrapping status effects
    public UILabel              nameLabel;              //Label that will display character name
    public UISprite             classIconSprite;        //The sprite that shows the character class
    public UILabel              levelLabel;             //Label that will display character level
    public UILabel              dpsLabel;               //Label that will display character damage per second

    // Stats
    public UILabel              damageLabel;
    public UILabel              mitigationLabel;
    public UILabel              taskLabel;
    public UILabel              hitChanceLabel;
    public UILabel              critChanceLabel;
    public UILabel              dodgeChanceLabel;

    // Items
    public UIInventoryItem      armorItem;              //Shows currently equipped armor
    public UIInventoryItem      weaponItem;             //Shows currently equipped weapon
    public UIInventoryItem      toolItem;               //Shows currently equipped tool
    public UIInventoryItem      helmetItem;             //Shows currently equipped helmet

    // Resources
    public Shader               spriteDefaultShader;    //Used to update custom sprites to be within UI

    //Misc
    public UIPlayTween          tweenPlayer;            //Tween player for sliding this in and out on demand
    public GameObject           itemInfoPrefab;

    // Privates
    private UIItemInfoWindow    itemInfo;               //Displays the item details when hovering over eg weapon
    private Character           myCharacter;            //Character being displayed

    // Publics as readonly (properties) - we dont want these values modified externally only accessed
    private bool isVisible;
    public bool visible { get { return isVisible; } }

    // Use this for initialization
    void Start ()
    {
	    isVisible = false;
	    // Starts hidden; Show activates the object and plays the slide-in tween.
	    NGUITools.SetActive(gameObject, false);

        InitializeItemButton(armorItem);
        InitializeItemButton(weaponItem);
        InitializeItemButton(toolItem);
        InitializeItemButton(helmetItem);

        // Init the item display window
        GameObject go = NGUITools.AddChild(GameObject.Find("UI Root"), itemInfoPrefab);
        go.transform.position = new Vector3(0, 0, -5);
        itemInfo = go.GetComponent<UIItemInfoWindow>();
        itemInfo.Hide();
        itemInfo.is2D = true;
        itemInfo.SetIconLayer("UITutorial");
        itemInfo.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if(!isVisible || myCharacter == null){ return;}

        int myLevel = myCharacter.stats.level;

        levelLabel.text = myLevel.ToString();

        // Assumes the character always has a primary weapon, while the secondary may be null.
        InventoryWeaponItem mainWeapon = myCharacter.weapon.actualStats;
        InventoryWeaponItem secondWeapon = myCharacter.secondaryWeapon != null ? myCharacter.secondaryWeapon.actualStats : null;

        // Adds minimum and maximum damage for each weapon, for example 10 and 20 on one weapon and
        // 5 and 5 on the other give 40.
        float damageValue =
            myCharacter.actualStatics.TotalMinDmg(mainWeapon) + myCharacter.actualStatics.TotalMaxDmg(mainWeapon) +
            (secondWeapon != null ? myCharacter.actualStatics.TotalMinDmg(secondWeapon) + myCharacter.actualStatics.TotalMaxDmg(secondWeapon) : 0);
        float fireDmgValue = 
            myCharacter.actualStatics.TotalFireDmg(mainWeapon) + (secondWeapon != null ? myCharacter.actualStatics.TotalFireDmg(secondWeapon) : 0);
        float corrDmgValue =
            myCharacter.actualStatics.TotalCorrDmg(mainWeapon) + (secondWeapon != null ? myCharacter.actualStatics.TotalCorrDmg(secondWeapon) : 0);
        float radDmgValue = 
            myCharacter.actualStatics.TotalRadDmg(mainWeapon) + (secondWeapon != null ? myCharacter.actualStatics.TotalRadDmg(secondWeapon) : 0);

        // The mitigations are fractions shown as percentages, so 0.25 reads "25".
        float mitigationValue = 100 * myCharacter.actualStatics.ArmorDamageMitigation(myLevel);
        float fireMitValue = 100 * myCharacter.actualStatics.FireResistanceDamageMitigation(myLevel);
        float corrMitValue = 100 * myCharacter.actualStatics.CorrosionResistanceDamageMitigation(myLevel);
        float radMitValue = 100 * myCharacter.actualStatics.RadiationResistanceDamageMitigation(myLevel);

        dpsLabel.text = myCharacter.damagePerSecond.ToString("N1");
        damageLabel.text = damageValue.ToString("N0") + " / " + fireDmgValue.ToString("N0") + " / " + corrDmgValue.ToString("N0") + " / " + radDmgValue.ToString("N0");
        mitigationLabel.text = mitigationValue.ToString("N0") + " / " + fireMitValue.ToString("N0") + " / " + corrMitValue.ToString("N0") + " / " + radMitValue.ToString("N0");
        // A busy character shows its last executed task.
        taskLabel.text = !myCharacter.ai.activeTask ? "Idle" : myCharacter.ai.previouslyExecutedTask.GetDescription();
        hitChanceLabel.text = (100 * myCharacter.actualStatics.ChanceToHit(myLevel, mainWeapon)).ToString("N1") + "%" + (secondWeapon != null ? " / " + (100 * myCharacter.actualStatics.ChanceToHit(myLevel, secondWeapon)).ToString("N1") + "%" : string.Empty);
        critChanceLabel.text = (100 * myCharacter.actualStatics.TotalCritChance(mainWeapon)).ToString("N1") + "%" + (secondWeapon != null ? " / " + (100 * myCharacter.actualStatics.TotalCritChance(secondWeapon)).ToString("N1") + "%" : string.Empty);
        // Dodge does not depend on the weapon, so with a secondary weapon the same value appears
        // twice.
        dodgeChanceLabel.text = (100 * myCharacter.actualStatics.DodgeChance()).ToString("N1") + "%" + (secondWeapon != null ? " / " + (100 * myCharacter.actualStatics.DodgeChance()).ToString("N1") + "%" : string.Empty);
    }

    // Reset some UI settings for items, allowing them to be used from within UI.
    // Also set the hovering method for each item, so that stats can be displayed on hover.
    private void InitializeItemButton(UIInventoryItem item)
    {
        item.gameObject.layer = LayerMask.NameToLayer("UICombat");
        item.icon.sortingLayerName = "Foreground";
        item.icon.material.shader = spriteDefaultShader;
        item.icon.gameObject.layer = LayerMask.NameToLayer("UICombat"); //not sure that line is necessary, but just to be sure...

        item.OnMouseHover = ShowInventoryItem;
    }

    public void Show()
    {
        if (!isVisible)
        {
            // Refreshes labels and items for the current character before the panel becomes
            // visible.
            SetCharacter(myCharacter);

            NGUITools.SetActive(gameObject, true);
            isVisible = true;

            tweenPlayer.Play(true);
        }
    }

    public void Hide()
    {
        if (isVisible)
        {
            itemInfo.Hide();
            // The object stays active until the slide-out tween finishes; OnTweenFinish then
            // deactivates it.
            isVisible = false;

            tweenPlayer.Play(false);            
        }
    }

    public void SetCharacter(Character character)
    {
        myCharacter = character;

        if (character == null) { return; }

        nameLabel.text = character.stats.entityName;
        classIconSprite.spriteName = GetClassIconName(character.stats.characterClass);
        armorItem.item   = character.crewMember.armor;
        weaponItem.item  = character.crewMember.weapon;
        helmetItem.item  = character.crewMember.helmet;
        // The tool slot shows the secondary weapon when one is equipped, otherwise the tool.
        toolItem.item    = character.crewMember.secondaryWeapon != InventoryWeaponItem.empty ? (InventoryItem)character.crewMember.secondaryWeapon : character.crewMember.tool;

        if (isVisible)
        {
            Update();
        }
    }

    // Called when the tween animation finishes, and decides whether or not to keep the Object active based on current visibility
    public void OnTweenFinish()
    {
        // If Show ran during the slide-out, the panel stays active.
        if (isVisible) { return; }

        NGUITools.SetActive(gameObject, false);
    }

    // Show and hide an item with its properties when hovering over an item
    private void ShowInventoryItem(UIItem item, bool over)
    {
        if(itemInfo == null) {return;}        

        if (over)
        {
            itemInfo.gameObject.SetActive(true);
            itemInfo.Display();
            itemInfo.SetItem(item.item);
        }
        else
        {
            itemInfo.gameObject.SetActive(false);
            itemInfo.Hide();
        }
    }

    // Return the string name of the class sprite based on the class of the character in the parameter
    private string GetClassIconName(CharacterClass charClass)
    {
        switch (charClass)
        {
            case CharacterClass.engineer:
                return "Engineer2";
            case CharacterClass.marine:
                return "Marine2";
            case CharacterClass.medic:
                return "Medic2";
            case CharacterClass.scout:
                return "Scout2";
            case CharacterClass.vanguard:
                return "Vanguard2";
            default:
                return "No Class2";
        }
    }
}
