/*
 * Keeps a static map from player index to one spawn marker so other code can fetch a start
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerStart : MonoBehaviour
{
	public PlayerIndex playerIndex;

	private static readonly Dictionary<PlayerIndex, PlayerStart> _StartPositions = new Dictionary<PlayerIndex, PlayerStart>();

	private void Awake()
	{
		// A second marker for the same index removes itself, so the first registered one stays.
		if (_StartPositions.ContainsKey(playerIndex))
		{
			Debug.LogWarning($"Start position exists for {playerIndex}");
			enabled = false;
			Destroy(this);
		}
		else
		{
			_StartPositions.Add(playerIndex, this);
		}
	}

	private void OnDestroy()
	{
		// Checks ownership so a destroyed duplicate cannot remove the original's entry.
		if (_StartPositions.ContainsKey(playerIndex) && _StartPositions[playerIndex] == this)
		{
			_StartPositions.Remove(playerIndex);
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(transform.position, 0.2f);
	}

	/// <summary>
	/// Returns null when no marker is registered for the index.
	/// </summary>
	public static Transform GetPlayerStart(PlayerIndex playerIndex) =>
		_StartPositions.ContainsKey(playerIndex) ? _StartPositions[playerIndex].transform : null;
}
