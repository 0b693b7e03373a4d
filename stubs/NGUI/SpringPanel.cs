// Stand-in for NGUI's SpringPanel: springs a scroll view's panel to a local position, moving the clip against it.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	/// <summary>Higher is faster: the share of the distance covered per second is about strength / (1 + strength).</summary>
	public float strength = 10f;

	private UIPanel _panel;

	private void Update()
	{
		if (_panel == null)
		{
			_panel = GetComponent<UIPanel>();
		}
		Transform t = transform;
		Vector3 before = t.localPosition;
		// Frame-rate independent exponential approach, on real time as UI springs run while paused.
		float k = 1f - (float)System.Math.Exp(-strength * Time.unscaledDeltaTime);
		Vector3 after = Vector3.Lerp(before, target, k);
		if ((after - target).sqrMagnitude < 0.0001f)
		{
			after = target;
			enabled = false;
		}
		t.localPosition = after;
		if (_panel != null)
		{
			Vector3 moved = after - before;
			Vector2 offset = _panel.clipOffset;
			offset.x -= moved.x;
			offset.y -= moved.y;
			_panel.clipOffset = offset;
		}
	}

	/// <summary>Starts springing the panel object to the local position.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
