// Stand-in for NGUI's UIDragScrollView: passes scrolling over its object on to a scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	/// <summary>The scroll view to move; the nearest one above this object when not set.</summary>
	public UIScrollView scrollView;

	private void Start()
	{
		if (scrollView == null)
		{
			scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
	}

	private void OnScroll(float delta)
	{
		if (scrollView != null && enabled)
		{
			scrollView.Scroll(delta);
		}
	}
}
