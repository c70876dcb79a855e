/*
 * Aims one arm sprite of a character, and the weapon it holds, at the character's target.
 * ManualStart records the arm's rest pose and takes the first child of the weapon grip point as
 * the weapon. A coroutine then waits for the character to finish starting and captures the weapon
 * rotation, the right-hand position and the grip distance from the left hand. Each Update resets
 * the two-handed pose, aims one-handed or off-hand ranged weapons directly, and passes two-handed
 * guns to Handle2HandedGunRotation. That method writes newGripPoint and rightHandOffset, which
 * Update then applies together with a small depth shift.
 */
using System.Collections;
using UnityEngine;

public class CharacterArmController : MonoBehaviour {
    public Sprite mechanoArmSprite;
    Sprite origArmSprite;
    public SpriteRenderer armRenderer;

    public float offset = 0.01f;
    /// <summary>
    /// This is only the starting value. GetWeaponParameters replaces it with the measured world
    /// distance when a left arm exists, and Handle2HandedGunRotation places the grip this far from
    /// the left hand along the aim line.
    /// </summary>
    private float weaponGripPointDistanceFromLeftHand = 0.142392f;

    public Transform parentTransform;
    public GameEntity character;
    public Camera renderCamera;
    Vector3 cameraPosInParentLocal;
    Vector3 originalLocalPos;
    public bool handRight;
    GameObject weaponGO;
    Vector3 originalWeaponLocalPos;
    Vector3 originalWeaponEuler;

    Vector3 originalRightHandPos;
    Vector3 originalRightHandScale;
    /// <summary>
    /// Reset to zero at the start of every Update. It is non-zero only when
    /// Handle2HandedGunRotation ran for the right hand in the same frame.
    /// </summary>
    Vector2 rightHandOffset;

    Vector3 newGripPoint;


    /// <summary>
    /// True only while ForceUpdate runs. It lets Update run on a disabled or incapacitated
    /// character and stops it from moving the weapon.
    /// </summary>
    bool forcedUpdate;

    void Start() {
        ManualStart();
    }

    public void ManualStart() {
        renderCamera = Camera.main;
        // The rotation is cleared before the rest position is stored, so originalLocalPos is taken
        // from an unrotated arm.
        transform.localRotation = Quaternion.identity;

        originalLocalPos = transform.localPosition;

        // If the grip point has no child, weaponGO stays null and the coroutine never starts, so
        // originalWeaponEuler and originalRightHandPos keep their zero defaults.
        if (character.weaponGripPoint.transform.childCount != 0) {
            weaponGO = character.weaponGripPoint.transform.GetChild(0).gameObject;
            originalWeaponLocalPos = weaponGO.transform.localPosition;

            StartCoroutine(GetWeaponParameters());
        }

        if (armRenderer != null && armRenderer.sprite != null) {
            origArmSprite = armRenderer.sprite;
        }
    }

    IEnumerator GetWeaponParameters() {
        //we have to wait for the start method to mess with the models
        do {
            yield return null;
        } while (!character.hasStarted);

        // The weapon's Z rotation is 0 when WeaponSettings.keepRotation is set and -90 otherwise.
        // Update re-applies this every frame for two-handed weapons.
        originalWeaponEuler = new Vector3(0f, 0f, weaponGO != null && weaponGO.GetComponent<WeaponSettings>().keepRotation ? 0f : -90f);

        if (character.rightArm != null) {
            originalRightHandPos = character.rightArm.transform.localPosition;
        }

        // The arm pose is applied before the grip distance is measured below, so that distance
        // comes from the aimed pose. The forced pass leaves the weapon where it is.
        ForceUpdate();

        if (character.leftArm != null) {
            weaponGripPointDistanceFromLeftHand = Vector3.Distance(character.weaponGripPoint.transform.position, character.leftArm.transform.position);
        }

        //mechanoarm check
        if (character.IsType(GameEntityType.crewMember) && character.techs.mechanoArm.achieved && character.actualStatics.baseStats.characterClass == CharacterClass.engineer && !handRight) {
            armRenderer.sprite = mechanoArmSprite;
        }
    }

    public void ForceUpdate() {
        forcedUpdate = true;
        Update();
        forcedUpdate = false;
    }

    void Update() {
        // A forced update skips this guard so that ForceUpdate can set up the pose on a character
        // that cannot act.
        if (!forcedUpdate) {
            if (character.disabled || character.incapacitated || character.state == Entity.State.incapacitated) {
                //do nothing 
                return;
            }
        }

        newGripPoint = character.weaponGripPoint.transform.position;
        rightHandOffset = Vector3.zero;
        // Only the z component is used, at the depth test further down, to decide whether the arm
        // is pushed toward or away from the camera.
        cameraPosInParentLocal = parentTransform.worldToLocalMatrix * renderCamera.transform.position;

        // Each frame starts a two-handed weapon and the right arm from their captured pose, so the
        // aiming rotations below are applied fresh rather than on top of last frame's.
        if (character.wielding2Hander) {
            if (weaponGO != null && character.hasStarted) {
                weaponGO.transform.localPosition = originalWeaponLocalPos;
                weaponGO.transform.localEulerAngles = originalWeaponEuler;
            }

            if (character.rightArm != null && character.hasStarted) {
                character.rightArm.transform.localPosition = originalRightHandPos;
            }
        }

        //target pos
        Vector3 targetPos = Vector3.zero;

        // An explicitly targeted object wins over the target entity, which is aimed at half its
        // height. Vector3.zero means no target, so a target sitting exactly at the world origin is
        // treated as none.
        if (character.targetedObject != null) {
            targetPos = character.targetedObject.transform.position;
        } else if (character.target != null) {
            targetPos = character.target.transform.position + new Vector3(0f, character.target.entityHeight / 2, 0f);
        }


        //right arm holding a one handed weapon, or the off hand when dual wielding
        if (character.rightArm != null && handRight && character.weapon.actualStats != InventoryWeaponItem.empty && !character.wielding2Hander
            || character.dualWielding && !handRight) {

            //default 90 degree rotation
            transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

            // The character counts as not falling when grounded, when airborne but static, or when
            // its last AI task was a wall anchor.
            bool notFalling = !character.inAir || (character.inAir && character.isStatic) || character.ai.previousTaskType == CharacterAITask.wallAnchor;

            if (targetPos != Vector3.zero && character.stoppedWalking && notFalling
                && !character.dead && !character.stopAllTasks && !character.usingTool) {
                //if a ranged weapon, rotate to point to the target
                if ((handRight && !character.weapon.actualStats.baseStats.isMelee) ||
                    (!handRight && !character.secondaryWeapon.actualStats.baseStats.isMelee)) {
                    Vector3 angle = targetPos - parentTransform.position;

                    // Atan2(x, y) measures clockwise from +Y. When facing with y below 90, a
                    // target straight to the right gives Atan2 = 90 and a rotation of 180 - 90 =
                    // 90, and a target straight below gives 180 - 180 = 0. When facing the other
                    // way the sign flips, so the same target to the right gives 270.
                    transform.localRotation = parentTransform.eulerAngles.y < 90f ? Quaternion.Euler(0f, 0f, 180f - (Mathf.Atan2(angle.x, angle.y) * Mathf.Rad2Deg)) : Quaternion.Euler(0f, 0f, 180f + (Mathf.Atan2(angle.x, angle.y) * Mathf.Rad2Deg));
                }
            }
        }

        // Personal shields and assault frames count as shields. While one is in use, the
        // two-handed aiming is skipped and the left arm is held at 90 degrees.
        bool usingShield = character.toolActualStats != null && character.toolActualStats.usageContainer != null
            && (character.toolActualStats.usageContainer.type == ToolUsage.personal_shield || character.toolActualStats.usageContainer.type == ToolUsage.assault_frame);


        if (character.wielding2Hander && !character.weapon.actualStats.baseStats.isMelee && !usingShield) {
            bool notFalling = !character.inAir || (character.inAir && character.isStatic) || character.ai.previousTaskType == CharacterAITask.wallAnchor;

            // The arm defaults to 90 degrees so it rests level when there is no target or aiming
            // is blocked.
            transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

            if (targetPos != Vector3.zero && character.stoppedWalking && notFalling
                && !character.dead && !character.stopAllTasks && !character.usingTool) {
                Handle2HandedGunRotation();
            }
        }

        if (usingShield && !handRight) {
            transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        }

        // Two-handed left arms are shifted three times the offset, so with offset 0.01 they move
        // 0.03 in z, against 0.01 for the other arms. That keeps the back hand layered apart from
        // the front one.
        if ((cameraPosInParentLocal.z > parentTransform.position.z)) {
            if (character.wielding2Hander && !handRight) {
                transform.localPosition = originalLocalPos + new Vector3(0f, 0f, offset * 3);
            } else {
                transform.localPosition = originalLocalPos + new Vector3(0f, 0f, offset);
                // rightHandOffset is added in world space after the local position is set. It is a
                // small nudge toward the computed grip point.
                transform.position += (Vector3)rightHandOffset;
            }
        } else {
            if (character.wielding2Hander && !handRight) {
                transform.localPosition = originalLocalPos + new Vector3(0f, 0f, -offset * 3);
            } else {
                transform.localPosition = originalLocalPos + new Vector3(0f, 0f, -offset);
                transform.position += (Vector3)rightHandOffset;
            }
        }


        if (character.wielding2Hander) {
            // Only x and y come from the computed grip point. z stays at the real grip point's
            // depth, so the weapon keeps its layer.
            newGripPoint.z = character.weaponGripPoint.transform.position.z;

            // A forced update never moves the weapon, which keeps the positions measured in
            // GetWeaponParameters intact.
            if (!forcedUpdate && weaponGO != null)
                weaponGO.transform.position = newGripPoint;
        }
    }

    /// <summary>
    /// Uses the left hand as the pivot of a two-handed gun. The left arm points straight at the
    /// target. The right arm points at a grip point placed weaponGripPointDistanceFromLeftHand
    /// along that line, and the weapon is counter-rotated by the difference between the two arm
    /// angles.
    /// </summary>
    public void Handle2HandedGunRotation() {
        if (character.leftArm == null) return;
        Vector3 targetPos = Vector3.zero;

        if (character.targetedObject != null) {
            targetPos = character.targetedObject.transform.position;
        } else if (character.target != null) {
            targetPos = character.target.transform.position + new Vector3(0f, character.target.entityHeight / 2, 0f);
        }

        //left hand is our reference
        Vector3 leftHandToTarget = targetPos - character.leftArm.transform.position;
        // Depth is dropped so the aim direction, and therefore the grip point, lie in the sprite
        // plane.
        leftHandToTarget.z = 0f;


        float leftHandRotation = parentTransform.eulerAngles.y < 90f ? 180f - (Mathf.Atan2(leftHandToTarget.x, leftHandToTarget.y) * Mathf.Rad2Deg) : 180f + (Mathf.Atan2(leftHandToTarget.x, leftHandToTarget.y) * Mathf.Rad2Deg);

        if (!handRight) {
            transform.localRotation = Quaternion.Euler(0f, 0f, leftHandRotation);
        } else {
            Vector3 leftArmPos = character.leftArm.transform.position;
            Vector3 direction = leftHandToTarget.normalized;

            // Example: with the left hand at (0,0) and the target at (1,0), the grip point becomes
            // (0.142392, 0) for the default distance.
            newGripPoint = leftArmPos + (direction * weaponGripPointDistanceFromLeftHand);

            Vector3 rightHandToNewGripPoint = newGripPoint - transform.position;

            float rightHandRotation = parentTransform.eulerAngles.y < 90f ? 180f - (Mathf.Atan2(rightHandToNewGripPoint.x, rightHandToNewGripPoint.y) * Mathf.Rad2Deg) : 180f + (Mathf.Atan2(rightHandToNewGripPoint.x, rightHandToNewGripPoint.y) * Mathf.Rad2Deg);

            transform.localRotation = Quaternion.Euler(0f, 0f, rightHandRotation);

            if (weaponGO != null) {
                // When both arm rotations match, the weapon gets -90, the same as the
                // non-keepRotation rest angle. Any difference between the arms turns it the
                // opposite way.
                weaponGO.transform.localRotation = Quaternion.Euler(0f, 0f, -(rightHandRotation - leftHandRotation) - 90f);
            }


            //calc offset
            Vector3 gripOffset = newGripPoint - character.weaponGripPoint.transform.position;
            gripOffset.z = 0f;
            gripOffset.Normalize();
            // The nudge is scaled by how far the left arm is from 90 degrees. At 90 it is zero, at
            // 180 it reaches 0.02 toward the grip, and at 0 it is 0.02 away from it.
            rightHandOffset = gripOffset * 0.02f * ((leftHandRotation - 90f) / 90);
        }
    }
}
