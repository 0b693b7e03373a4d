/*
 * Per-level singleton holding scene references (bounds, respawn point, fallout triggers,
 * pathfinding, ledges, moving platforms, audio and lighting), and marking the level as loaded when
 * its Initialize runs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

public class LevelSetup : ManagerBase<LevelSetup>
{
	#region Fields

	/// <summary>
	/// x and y are two limits on the X axis, as OnDrawGizmos draws them; verticalBounds is likewise
	/// two limits on Y.
	/// </summary>
	public Vector2 horizontalBounds;
	public Vector2 verticalBounds;
	public FalloutTrigger[] falloutTriggers;
	public Transform playerRespawnPoint;
	public Pathfinding pathfinding;
	public Pathfinding coinsCollectorPoints;
	public GameObject hitBoxCamera;

	public List<LedgeGrabAnchorPoint> LedgeGrabPoints;
	public InputUpdateObject[] movingPlatforms;

	public GameObject environmentParent;
	public Soundtrack[] soundtracks;
	public AudioMixerSnapshot defaultSnapshot;


    public BrownianMotionRig brownianMotionRig;

    public LightsReferences lightsReferences;
    #endregion

    #region Properties

    public bool IsLevelLoaded { get; private set; }

	public float MainPlatformHeight {
		get { return _mainPlatformHeight; }
	}


	float _mainPlatformHeight;

	#endregion

	#region Methods
	protected override void Initialize()
	{
		IsLevelLoaded = true;
	}

	/// <summary>
	/// Each limit is drawn as a one-unit wire sphere on its axis, with the other coordinates at
	/// zero.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(new Vector3(horizontalBounds.x, 0, 0), 1);
		Gizmos.DrawWireSphere(new Vector3(horizontalBounds.y, 0, 0), 1);
		Gizmos.DrawWireSphere(new Vector3(0, verticalBounds.x, 0), 1);
		Gizmos.DrawWireSphere(new Vector3(0, verticalBounds.y, 0), 1);
	}
	#endregion
}
