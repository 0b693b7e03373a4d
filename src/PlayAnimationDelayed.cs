/*
 * Plays an Animation once: delaySec seconds after Awake when gameplayFrame is negative, or once
 * the gameplay frame reaches a positive gameplayFrame. A value of 0 starts neither path.
 */
using UnityEngine;

public class PlayAnimationDelayed : MonoBehaviour
{
	public Animation anim;
	public float delaySec;
	public int gameplayFrame = -1;

	bool isPlaying;

	void Awake()
	{
		if(gameplayFrame<0)
		{
			Invoke("PlayAnim", delaySec);
		}
	}

	void PlayAnim()
	{
		if(isPlaying)
		{
            return;
        }
        isPlaying = true;
		anim.Play();
	}

	void Update()
	{
		if(gameplayFrame>0 && GameplayController.Instance && GameplayController.Instance.GameplayFrame>=gameplayFrame)
		{
			PlayAnim();
		}
	}
}
