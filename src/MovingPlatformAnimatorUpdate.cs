/*
 * Drives an animator float with the platform's horizontal velocity after each base update, using a
 * parameter hash computed once in Initialize; nothing is set while the animator's object is
 * inactive.
 */
using UnityEngine;


public class MovingPlatformAnimatorUpdate : MovingPlatform
{

    public Animator animator;
    public string velocityParameterName;
    private int velocityParamIndex;

    public override void Initialize ()
    {
        base.Initialize();
        velocityParamIndex = Animator.StringToHash(velocityParameterName);
	}
	
	public override void DoUpdate (float deltaTime, bool inputFrame)
	{
		base.DoUpdate(deltaTime, inputFrame);

        if (animator.gameObject.activeInHierarchy)
        {
            animator.SetFloat(velocityParamIndex, Velocity.x);
        }
	}
}
