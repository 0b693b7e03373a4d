/*
 * Pairs a skinned mesh with an ice intensity that the Inspector limits to 0 to 1.
 */
using UnityEngine;

[System.Serializable]
public struct IceExplosionData
{
	public SkinnedMeshRenderer mesh;
	[Range(0, 1)]
	public float intensity;
}
