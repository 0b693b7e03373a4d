// Stands in for the CableComponent asset: a hanging cable between two points (not simulated here).
using UnityEngine;

public class CableComponent : MonoBehaviour
{
	public void SetCableLength(int segments, float length)
	{
	}
}
