using UnityEngine;

/// <summary>
/// A fighter's definition asset: physics, moves, AI instructions and the prefab and animator it
/// is spawned with.
/// </summary>
public class BrawlerCharacterInfo : ScriptableObject
{
	public GameObject characterPrefab;
	public RuntimeAnimatorController animatorController;
	/// <summary>
	/// Facing is flipped by mirroring the model rather than by rotating it.
	/// </summary>
	public bool flipByMirroring;
	public PhysicsData physics = new PhysicsData();
	public MoveSetData moveSet = new MoveSetData();
	public AIInstructionsSet[] aiInstructionsSet = new AIInstructionsSet[0];
}
