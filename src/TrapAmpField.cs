/*
 * Amp field traps never trigger on entities; they only keep their animation facing the owner's
 * AmpField tool's parent and close with a one-second animation on removal.
 */
using UnityEngine;

public class TrapAmpField : Trap
{   
    public Animator animator;
    public bool parentIsToLeft;

    private AmpField ampFieldUsage;

    public AmpField ampField { get { return ampFieldUsage; } }

	protected override void Start()
	{		
		base.Start();     

        if (ownerEntity != null)
        {
            // Stays null when the owner's tool is not an AmpField; Update then skips facing.
            ampFieldUsage = ownerEntity.tool as AmpField;
        }
    }

    public void TurnTowards(bool directionIsLeft)
    {
        animator.SetBool("right", !directionIsLeft);
    }

   

    public void Penetrate()
    {
        animator.SetTrigger("bullet");
    }

    protected override bool TriggerCondition(GameEntity entity)
	{
        return false;
	}   
	
	protected override void Update()
	{
        base.Update();

        if(ampField == null)
        {
            return;
        }

        bool newParentIsToLeft = !ampField.parent.IsToTheLeft(transform.position);

        // The animator is updated only when the side changes, not every frame.
        if(parentIsToLeft != newParentIsToLeft)
        {
            parentIsToLeft = newParentIsToLeft;
            TurnTowards(parentIsToLeft);
        }
    }

    public override void DestroySelf(bool isSynced = false)
    {
        bool shipBuilder = GameManager.instance.shipBuilder;
        // Prevent clients from destroying Save! traps
        if (NetworkManager.instance.isClient && !isSynced && !shipBuilder)
        {
            return;
        }

        // Unlike the base, this skips the particle shutdown and delays destruction one second so
        // the close animation can play.
        animator.SetTrigger("close");
        
        TriggerDestroyCallbacks();
        DestroyObject();

        if (elevatorPlatform != null)
        {
            elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
        }

        // Destroy after animation
        Destroy(gameObject, 1f);
    }
}
