// Stands in for cakeslice's OutlineEffect: the camera effect that draws outlines, holding its line colours.
using UnityEngine;

public class OutlineEffect : MonoBehaviour
{
	public Color lineColor0 = Color.red;

	public Color lineColor1 = Color.green;
}
