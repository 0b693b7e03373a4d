// Stand-in for NGUI's UIScrollView: moves the content of its clipped panel and keeps an optional scroll bar in step.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	/// <summary>Content movement per unit of scroll delta.</summary>
	public float scrollWheelFactor = 0.25f;
	/// <summary>Optional bar whose value follows the scroll position: 0 at the top, 1 at the bottom.</summary>
	public UIProgressBar verticalScrollBar;

	private UIPanel _panel;

	public UIPanel panel
	{
		get
		{
			if (_panel == null)
			{
				_panel = GetComponent<UIPanel>();
			}
			return _panel;
		}
	}

	/// <summary>Only a clipped panel has a view to scroll.</summary>
	private bool CanScroll
	{
		get { return panel != null && panel.hasClipping; }
	}

	/// <summary>Scrolls back to the top of the content.</summary>
	public void ResetPosition()
	{
		if (CanScroll)
		{
			MoveBy(-ContentBelowTop());
		}
	}

	/// <summary>Scrolls by the delta (as a scroll wheel does: positive moves back up), within the content.</summary>
	public void Scroll(float delta)
	{
		if (!CanScroll)
		{
			return;
		}
		Bounds content = NGUIMath.CalculateRelativeWidgetBounds(transform);
		float viewHeight = panel.baseClipRegion.w;
		float range = Mathf.Max(0f, content.size.y - viewHeight);
		float current = ContentBelowTop();
		float target = Mathf.Clamp(current - delta * scrollWheelFactor * viewHeight, 0f, range);
		MoveBy(target - current);
	}

	/// <summary>How far the view is scrolled down from the top of the content.</summary>
	private float ContentBelowTop()
	{
		Bounds content = NGUIMath.CalculateRelativeWidgetBounds(transform);
		float viewTop = panel.baseClipRegion.y + panel.clipOffset.y + panel.baseClipRegion.w * 0.5f;
		return content.size.y > 0f ? content.max.y - viewTop : 0f;
	}

	/// <summary>Moves the view down by the amount: the panel moves up and its clip offset down, so the clip stays put.</summary>
	private void MoveBy(float down)
	{
		Transform t = panel.cachedTransform;
		t.localPosition = t.localPosition + new Vector3(0f, down, 0f);
		Vector2 offset = panel.clipOffset;
		offset.y -= down;
		panel.clipOffset = offset;
		UpdateScrollBar();
	}

	private void UpdateScrollBar()
	{
		if (verticalScrollBar == null)
		{
			return;
		}
		Bounds content = NGUIMath.CalculateRelativeWidgetBounds(transform);
		float range = content.size.y - panel.baseClipRegion.w;
		verticalScrollBar.value = range > 0f ? Mathf.Clamp01(ContentBelowTop() / range) : 0f;
	}
}
