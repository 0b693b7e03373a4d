/*
 * Shared tutorial state: a single goto marker that is created the first time it is needed, and a
 * keyed store of hit trajectories. The trajectory dictionary is also created only on first use, so
 * lookups and removals before any add safely return nothing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;





public class TutorialHelper : MonoBehaviour
{
	public PlayerIndex MainPlayerIndex { get; set; }

	/// <summary>
	/// Returns the same instance on every call after the first. If that instance is destroyed,
	/// Unity's null check makes the next call create a new one.
	/// </summary>
	public GameObject GetGotoMarker()
	{
		if (this.gotoMarkerInstance == null)
		{
			this.gotoMarkerInstance = UnityEngine.Object.Instantiate<GameObject>(this.gotoMarkerprefab);
		}
		return this.gotoMarkerInstance;
	}

	public void AddTrajectory(string key, HitTrajectoryDrawer.HitTrajectoryData trajectory)
	{
		if (this.trajectories == null)
		{
			this.trajectories = new Dictionary<string, HitTrajectoryDrawer.HitTrajectoryData>();
		}
		// A key that is already present keeps its first trajectory. The new one is discarded and
		// an error is logged.
		if (!this.trajectories.ContainsKey(key))
		{
			this.trajectories.Add(key, trajectory);
		}
		else
		{
			Debug.LogError("Trajectory key: " + key + " already in use");
		}
	}

	/// <summary>
	/// Returns null both for an unknown key and when nothing has ever been added.
	/// </summary>
	public HitTrajectoryDrawer.HitTrajectoryData GetTrajectory(string key)
	{
		if (this.trajectories != null && this.trajectories.ContainsKey(key))
		{
			return this.trajectories[key];
		}
		return null;
	}

	public void RemoveTrajectory(string key)
	{
		if (this.trajectories != null && this.trajectories.ContainsKey(key))
		{
			this.trajectories.Remove(key);
		}
	}

	public GameObject gotoMarkerprefab;

	public SoundEffect objectiveComplete;

	private GameObject gotoMarkerInstance;

	private Dictionary<string, HitTrajectoryDrawer.HitTrajectoryData> trajectories;
}
