using System.Collections;
using UnityEngine;

// Token: 0x02000485 RID: 1157
public static class AnimationHelper
{
	// Token: 0x06001B02 RID: 6914 RVA: 0x000C9686 File Offset: 0x000C7A86
	public static IEnumerator DelayedDeactivateArrowCR(Animation anim)
	{
		// Waits for the full clip length before hiding the object.
		yield return new WaitForSeconds(anim.clip.length);
		anim.gameObject.SetActive(false);
		yield break;
	}

	// Token: 0x06001B03 RID: 6915 RVA: 0x000C969F File Offset: 0x000C7A9F
	public static void ResetAnimation(Animation anim)
	{
		anim.Play();
		// Sampling at time 0 while the clip plays poses the first frame, and Stop then holds that
		// pose. This only works if a clip with this name exists.
		anim["CharacterOptionsArrowPress"].normalizedTime = 0f;
		anim.Sample();
		anim.Stop();
	}

	// Token: 0x06001B04 RID: 6916 RVA: 0x000C96C4 File Offset: 0x000C7AC4
	public static void PlayAnimatorFromStart(Animation anim)
	{
		// Stopping and rewinding first makes Play restart from frame 0 even when the clip is
		// already running.
		anim.Stop();
		anim.Rewind();
		anim.Play();
	}
}
