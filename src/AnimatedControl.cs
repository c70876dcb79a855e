/*
 * Fires an animator trigger each time the attached room control is used, and can limit the control
 * to a single use.
 */
using UnityEngine;

public class AnimatedControl : MonoBehaviour
{
    public Animator animator;
    public string triggerName;
    public bool usableOnce = true;
    
    private RoomControl control;
    private bool hasBeenUsed = false;

    void Awake()
    {
        control = GetComponent<RoomControl>();
        if (control == null)
        {
            Debug.LogError("AnimatedControl " + name + " is missing a RoomControl component!");
            return;
        }
        
        // With usableOnce set, the control reports itself unusable after the first use; otherwise
        // it stays usable.
        control.CanBeUsed = () => !usableOnce || !hasBeenUsed;
    }

    private void OnUseRoomControl(RoomControlEventArgs args)
    {
        Entity invoker = args.entity;
        
        // Trigger the animation
        if (animator != null && !string.IsNullOrEmpty(triggerName))
        {
            animator.SetTrigger(triggerName);
        }

        hasBeenUsed = true;
    }
}
