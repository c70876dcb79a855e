/*
 * Makes a GameEntity impersonate a Character. Clone points the entity's arm and weapon-grip
 * references at the clone objects, hides its own renderers behind a paper-doll renderer that uses
 * the target's material, switches off its animator and gives it a weapon built from the target's
 * weapon stats. Calling Clone again while cloned switches to a new target. Restore undoes these
 * steps and destroys the weapon without replacing it.
 */
using UnityEngine;

public class Simulacrum : MonoBehaviour
{
    public GameEntity entity;

    public GameObject leftArmClone;
    public GameObject rightArmClone;
    public GameObject weaponGripClone;
    public MeshRenderer paperdollRenderer;

    private GameObject actualLeftArm;
    private GameObject actualRightArm;
    private GameObject actualWeaponGrip;

    private Character targetEntity;
    public GameEntity overrideTarget;

    #region Properties

    public Character target { get { return targetEntity; } }

    #endregion Properties

    public void Clone(Character target)
    {
        if (target == null)
            return;

        // Only the first Clone saves the original arms and grip. A retarget skips this, so the
        // originals are not overwritten with the clone objects.
        bool alreadyCloned = (targetEntity != null);

        if (!alreadyCloned)
        {
            actualLeftArm = entity.leftArm;
            actualRightArm = entity.rightArm;
            actualWeaponGrip = entity.weaponGripPoint;
        }

        entity.leftArm = leftArmClone;
        entity.rightArm = rightArmClone;
        entity.weaponGripPoint = weaponGripClone;

        // Renderers, clone arms and the animator are switched once; a retarget only refreshes the
        // material, weapon and target.
        if (!alreadyCloned)
        {
            //disable existing renderers
            foreach (var r in entity.tintEntity.renderers)
            {
                r.enabled = false;
            }

            leftArmClone.SetActive(true);
            rightArmClone.SetActive(true);
            
            paperdollRenderer.enabled = true;
            entity.tintEntity.overrideRenderer = paperdollRenderer;

            if (entity.entityAnimator != null)
            {
                entity.entityAnimator.isActive = false;
            }
        }

        //copy the target's paperdoll material
        paperdollRenderer.material.CopyPropertiesFromMaterial(target.paperDoll.theRealActualRenderer.material);

        //remove current weapon
        entity.DestroyCurrentWeapon();

        //restart arm controllers
        entity.leftArm.GetComponent<CharacterArmController>().ManualStart();
        // The arm controllers are restarted after the arm references are swapped, so they start up
        // on the arm objects now in use.
        entity.rightArm.GetComponent<CharacterArmController>().ManualStart();

        //clone the character's weapon and set it for this
        Weapon newWep = entity.AddWeapon(target.weapon.actualStats);
        // The weapon is built from the target's current stats, which the target may change later.
        entity.SetCurrentWeapon(newWep);

        targetEntity = target;

        EntityEffect.Create(entity, MonoSingleton<EffectContainer>.instance.stealthEnablePrefab);
    }

    public void Restore()
    {
        // Restore does not check whether Clone ran. If it did not, the saved references are null
        // and the arms end up null, which the null checks below allow for.
        foreach (var r in entity.tintEntity.renderers)
        {
            r.enabled = true;
        }

        leftArmClone.SetActive(false);
        rightArmClone.SetActive(false);

        paperdollRenderer.enabled = false;

        entity.leftArm = actualLeftArm;
        entity.rightArm = actualRightArm;
        entity.weaponGripPoint = actualWeaponGrip;

        if (entity.entityAnimator != null)
        {
            entity.entityAnimator.isActive = true;
        }

        entity.tintEntity.overrideRenderer = null;

        entity.DestroyCurrentWeapon();

        if (entity.leftArm != null)
            entity.leftArm.GetComponent<CharacterArmController>().ManualStart();

        if (entity.rightArm != null)
            entity.rightArm.GetComponent<CharacterArmController>().ManualStart();

        // Clearing the target makes the next Clone a first clone again, so it saves the originals
        // afresh.
        targetEntity = null;

        EntityEffect.Create(entity, MonoSingleton<EffectContainer>.instance.stealthEnablePrefab);
    }
}
