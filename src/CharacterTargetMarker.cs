/*
 * A ground marker for a character's move target. It fades and destroys itself when the character
 * arrives or stops nearby, or when its auto-fade tween ends. Create places it and registers it
 * with the character, and Update compares the two 2D positions each frame. DestroySelf and
 * OnTweenerFinished both set destroyingSelf, so teardown runs once.
 */
using UnityEngine;

public class CharacterTargetMarker : MonoBehaviour
{
    private const float TargetDistance = 0.075f;
    public TweenAlphaGlow alphaTweenerFadeIn;
    public TweenAlphaGlow alphaTweenerAutoFade;
    private GameEntity entity;
    private Vector3 target;
    private bool destroyingSelf;
    private bool hasBeenStationary;
    private float startedBeingStationary;

    private void Update()
    {
        if (this.destroyingSelf)
            return;
        float distance = Vector2.Distance((Vector2) this.target, (Vector2) this.entity.transform.position);
        // The marker is removed at once within 0.075, or within 0.225 once the character has
        // stopped walking. DestroySelf ignores repeat calls, so falling through to the next check
        // is harmless.
        if (distance < TargetDistance || !this.entity.walking && distance < 0.225f)
            this.DestroySelf(true);
        // A stopped character within 0.5 gets a grace period. Stopping 0.3 away starts the timer,
        // and the marker goes about 0.5 seconds later; walking again or moving beyond 0.5 resets
        // the timer.
        if (distance < 0.5f && !this.entity.walking)
        {
            if (this.hasBeenStationary)
            {
                if (Time.time <= this.startedBeingStationary + 0.5f)
                    return;
                this.DestroySelf(true);
            }
            else
            {
                this.hasBeenStationary = true;
                this.startedBeingStationary = Time.time;
            }
        }
        else
        {
            this.hasBeenStationary = false;
            this.startedBeingStationary = 0.0f;
        }
    }

    private void OnTweenerFinished()
    {
        // Stops Update for the rest of the frame, because Destroy only takes effect at the end of
        // it.
        this.destroyingSelf = true;
        Object.Destroy(this.gameObject);
    }

    public static CharacterTargetMarker Create(GameEntity character, Room targetRoom, Vector3 position, bool moveInFormation = false, bool moveToObject = false, bool autoFade = true)
    {
        GameObject targetMarkerPrefab = MonoSingleton<CombatUI>.instance.targetMarkerPrefab;
        if (targetMarkerPrefab == null)
            return null;
        Vector3 targetPosition = position;
        float minY;
        float maxY;
        targetRoom.FloorBoundaries(targetPosition.x, targetPosition.y, false, out minY, out maxY);
        // Clamps y into the room's floor band at this x before any formation offset.
        targetPosition.y = Mathf.Clamp(targetPosition.y, minY, maxY);
        if (moveInFormation && character.formation.group != null && (!moveToObject || character.formation.target != null))
        {
            // With formationDistance 0.3, x grows by 0.3 if the group moves left and shrinks by
            // 0.3 otherwise. y then follows the floor at the new x plus formationOffset.
            targetPosition.x += (character.formation.group.IsMovingLeft() ? 1f : -1f) * character.formation.formationDistance;
            targetPosition.y = targetRoom.FloorHeight(targetPosition.x, targetPosition.y, false) + character.formation.formationOffset;
        }
        Vector3 markerPosition = targetPosition;
        markerPosition.z = -0.01f;
        GameObject markerObject = (GameObject) Object.Instantiate(targetMarkerPrefab, markerPosition, Quaternion.identity);
        CharacterTargetMarker marker = markerObject.GetComponent<CharacterTargetMarker>();
        marker.target = targetPosition;
        marker.entity = character;
        // An auto-fading marker destroys itself when that tween ends. Any other marker only fades
        // in and stays until arrival or DestroySelf.
        if (autoFade)
        {
            marker.alphaTweenerAutoFade.AddOnFinished(new EventDelegate.Callback(marker.OnTweenerFinished));
            marker.alphaTweenerAutoFade.enabled = true;
        }
        else
            marker.alphaTweenerFadeIn.enabled = true;
        character.SetTargetMarker(marker);
        return marker;
    }

    public void DestroySelf(bool removeReference)
    {
        if (this.destroyingSelf)
            return;
        if (removeReference)
            this.entity.SetTargetMarker(null);
        this.destroyingSelf = true;
        // Reuses the fade-in tweener for a 0.2 second fade from 0.5 to 0, after which
        // OnTweenerFinished destroys the object.
        this.alphaTweenerFadeIn.from = 0.5f;
        this.alphaTweenerFadeIn.to = 0.0f;
        this.alphaTweenerFadeIn.duration = 0.2f;
        this.alphaTweenerFadeIn.AddOnFinished(new EventDelegate.Callback(this.OnTweenerFinished));
        this.alphaTweenerFadeIn.enabled = true;
        this.alphaTweenerFadeIn.ResetToBeginning();
        this.alphaTweenerFadeIn.PlayForward();
    }
}
