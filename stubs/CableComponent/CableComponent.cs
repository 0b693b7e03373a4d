// Stands in for the CableComponent asset: a hanging cable between two points, holding its length and segments.
using UnityEngine;

public class CableComponent : MonoBehaviour
{
	public float cableLength = 0.5f;

	public int totalSegments = 5;

	public void SetCableLength(int segments, float length)
	{
		totalSegments = segments;
		cableLength = length;
	}
}
