/*
 * Draws up to four point paths as editor gizmos, each with its own color and stun-frame count, on
 * every gizmo pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class HitCurveDrawerUnitTest : UnitTestBase
{
	public List<Vector3> positions_1;

	public List<Vector3> positions_2;

	public List<Vector3> positions_3;

	public List<Vector3> positions_4;

	public int stunFrames1;

	public int stunFrames2;

	public int stunFrames3;

	public int stunFrames4;

	public Hit hitToDraw;

	public override void Execute()
	{
	}

	private void DrawLines(int stunFrames, Color colorToDraw, List<Vector3> points)
	{
		if (points == null || points.Count <= 0)
		{
			return;
		}
		for (int i = 0; i + 1 < points.Count; i++)
		{
			Gizmos.color = Color.black;
			Gizmos.DrawLine(points[i], points[i + 1]);
			Gizmos.color = colorToDraw;
			// Points beyond index stunFrames are dimmed to 30%: with stunFrames 3, spheres 0 to 3
			// are full and 4 onward are dimmed. The multiply scales alpha as well.
			if (i > stunFrames)
			{
				Gizmos.color *= 0.3f;
			}
			Gizmos.DrawWireSphere(points[i], 0.04f);
		}
		// The final point is drawn at full color regardless of stunFrames, because the loop stops
		// one short of it.
		Gizmos.color = colorToDraw;
		Gizmos.DrawWireSphere(points[points.Count - 1], 0.04f);
	}

	private void OnDrawGizmos()
	{
		DrawLines(stunFrames1, Color.white, positions_1);
		DrawLines(stunFrames2, Color.green, positions_2);
		DrawLines(stunFrames3, Color.yellow, positions_3);
		DrawLines(stunFrames4, Color.red, positions_4);
	}
}
