/*
 * Holds inspector references to a button's particle object and Animator.
 */
using UnityEngine;

public class ButtonAnimatorContainer : MonoBehaviour
{
    public GameObject buttonParticleSystem;
	public Animator buttonAnimator;

	void Start ()
    {
	
	}
	
	void Update ()
    {
	
	}
}
