/*
 * A horizontal carousel: choosing another option slides the element parent by a fixed distance per
 * element, fades in the new name, and updates the left and right arrows. The slide runs as a
 * coroutine, and OnOptionChanged fires with the new and old index only when the slide ends, either
 * on its own or through ForceFinishScrolling. Left and right player buttons move one option at a
 * time and play a swipe sound.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class UICharacterOption : UISelectableWidget 
{
	public List<CharacterOptionValue> elements;
	public Transform elementsParent;
	public Animation leftArrow, rightArrow;
	public UILabel labelOptionName;
	public TweenAlpha labelOptionNameTweenAlpha;

	public event Action<int, int> OnOptionChanged; 

	/// <summary>
	/// The current option changes at once in SetOption, before the slide has finished.
	/// </summary>
	private int index;

	private Coroutine scrollCR;
	private Coroutine deactivateArrowCR;

	public float scrollPerElement = 200f;
	public float scrollSpeed = 5f;

	/// <summary>
	/// These hold the target and starting index of the running slide, so ForceFinishScrolling can
	/// jump to the end and report the same pair.
	/// </summary>
	private int scrollNewIndex;
	private int scrollOldIndex;

	/// <summary>
	/// An arrow shows only where a move is possible: left needs an index above 0 and right an index
	/// below the last. Neither shows with one element or none.
	/// </summary>
	public void ToggleArrows(bool show)
	{
        leftArrow.gameObject.SetActive(show && index > 0 && elements.Count > 1);
        rightArrow.gameObject.SetActive(show && index < elements.Count-1 && elements.Count > 1);
	}

	public void RefreshName(string itemName)
	{
		if(labelOptionName)
		{
			labelOptionName.text = itemName;
			if(labelOptionNameTweenAlpha)
			{
				labelOptionNameTweenAlpha.ResetToBeginning();
				labelOptionNameTweenAlpha.PlayForward();
			}
		}
	}

	public void NextOption()
	{
		if (index < elements.Count - 1)
		{
			SetOption(index + 1);
			Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_OptionSwipeSound);
		}
	}

	public void PreviousOption()
	{
		if (index > 0)
		{		
			SetOption(index - 1);
			Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_OptionSwipeSound);
		}
	}

	/// <summary>
	/// Choosing the current index does nothing. Callers must pass an index inside elements;
	/// NextOption and PreviousOption keep to that range.
	/// </summary>
	public void SetOption(int newIndex)
	{
		int oldIndex = index;

		if(newIndex != oldIndex)
		{
			index = newIndex;

			ScrollList(newIndex, oldIndex);
			UpdateArrows(newIndex > oldIndex, oldIndex);

			// Without a localization key, the name label is cleared.
			if(elements[newIndex].itemLocalizationKey != null)
				RefreshName(Localization.Get(elements[newIndex].itemLocalizationKey));
			else
				RefreshName(string.Empty);
		}
	}

	/// <summary>
	/// Goes back to the first element at once, with no slide, arrow update or OnOptionChanged.
	/// </summary>
	public void ResetOption()
	{
		index = 0;
		RefreshName(string.Empty);
		elementsParent.localPosition = new Vector3(0, elementsParent.localPosition.y, elementsParent.localPosition.z);
	}

	private void ScrollList(int newIndex, int oldIndex)
	{
		// A running slide is stopped first, so its event never fires and the new slide starts from
		// wherever the old one stopped.
		if(scrollCR != null)
		{
			StopCoroutine(scrollCR);
			scrollCR = null;
		}

		scrollNewIndex = newIndex;
		scrollOldIndex = oldIndex;

		scrollCR = StartCoroutine(ScrollToPositionCR(newIndex, oldIndex));
	}

	private IEnumerator ScrollToPositionCR(int newIndex, int oldIndex)
	{
		// Elements sit scrollPerElement apart, so index 2 at 200 gives x = -400. The timer grows
		// by scrollSpeed per second, so at 5 the slide lasts about 0.2 s, eased by SmoothStep.
		float targetX = (-newIndex * scrollPerElement);
		float startX = elementsParent.localPosition.x;

		float timer = 0;
			
		while(timer <= 1)
		{
			float newX = Mathf.Lerp(startX, targetX, Mathf.SmoothStep(0, 1, timer));

			timer += scrollSpeed * Time.deltaTime;
			elementsParent.localPosition = new Vector3(newX, elementsParent.localPosition.y, elementsParent.localPosition.z);

			yield return null;
		}

		// Snaps to the exact target, since the last eased step may fall short of it.
		elementsParent.localPosition = new Vector3(targetX, elementsParent.localPosition.y, elementsParent.localPosition.z);

		OnOptionChanged.InvokeSafe(newIndex, oldIndex);

		scrollCR = null;
	}

	/// <summary>
	/// Finishes a running slide at once and fires its pending event. It does nothing when no slide
	/// is running.
	/// </summary>
	public void ForceFinishScrolling()
	{
		if(scrollCR != null)
		{
			StopCoroutine(scrollCR);
			scrollCR = null;
			elementsParent.localPosition = new Vector3((float)(-scrollNewIndex * scrollPerElement), elementsParent.localPosition.y, elementsParent.localPosition.z);
			OnOptionChanged.InvokeSafe(scrollNewIndex, scrollOldIndex);
		}
	}

	protected override void OnClick()
	{	
	}

	/// <summary>
	/// Moving right, the left arrow comes back when leaving the first element and the right arrow
	/// plays its animation. On reaching the last element, the right arrow is switched off once that
	/// animation ends. Moving left mirrors this.
	/// </summary>
	private void UpdateArrows(bool right, int oldIndex)
	{
        if (elements.Count <= 1)
        {
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
            return;
        }

        if (right)
		{
            if (index > 0 && oldIndex == 0)
            {
                AnimationHelper.ResetAnimation(leftArrow);
                leftArrow.gameObject.SetActive(true);
            }

            if (index == elements.Count - 1)
			{
				//allow the arrow to finish anim and then set inactive
				if(deactivateArrowCR != null)
				{
					StopCoroutine(deactivateArrowCR);
					deactivateArrowCR = null;
				}

				deactivateArrowCR = StartCoroutine(AnimationHelper.DelayedDeactivateArrowCR(rightArrow));
			}

			AnimationHelper.PlayAnimatorFromStart(rightArrow);
		}
		else
        {
            if (index < elements.Count - 1 && oldIndex == elements.Count - 1)
            {
                AnimationHelper.ResetAnimation(rightArrow);
                rightArrow.gameObject.SetActive(true);
            }

            if (index == 0)
			{
				//allow the arrow to finish anim and then set inactive
				if(deactivateArrowCR != null)
				{
					StopCoroutine(deactivateArrowCR);
					deactivateArrowCR = null;
				}

				deactivateArrowCR = StartCoroutine(AnimationHelper.DelayedDeactivateArrowCR(leftArrow));
			}

			AnimationHelper.PlayAnimatorFromStart(leftArrow);
		}
	}

	public void OnPlayerButtonRight(int playerIndex)
	{
		NextOption();
	}

	public void OnPlayerButtonLeft(int playerIndex)
	{
		PreviousOption();
	}
}
