/*
 * Marks a platform edge that characters can hang from. It derives the grab point from the platform
 * collider, registers with the gameplay controller while active, and tracks the one character
 * holding it. Occupying the ledge pushes any other holder off, and Deactivate does the same to the
 * current holder. Grab and free events are raised for listeners.
 */
using System;
using UnityEngine;

public class LedgeGrabAnchorPoint : MonoBehaviour {

	#region Fields

	public int direction;
	public bool autoActivate = true;
	public Collider platformCollider;
	Vector3 grabPosition;
	Vector3 pointPosition;

	BrawlerCharacter characterOnLedge;
	bool activated;
	bool movingAnchor;
	#endregion

	#region Properties

	public Rect? DebugRectangle { get; set; }
	public Vector2 DebugPlayerPoint { get; set; }

	public Vector3 GrabPosition {
		get { return grabPosition; }
	}

	public Vector3 PointPosition {
		get { return pointPosition; }
	}

	public float GroundY { get; private set; }

	public BrawlerCharacter CharacterOnLedge {
		get { return characterOnLedge; }
	}

	/// <summary>
	/// Changing the value recalculates the points, because a moving anchor lifts the grab position
	/// by 0.05.
	/// </summary>
	public bool MovingAnchor {
		get {
			return movingAnchor;
		}
		set {
			if (movingAnchor != value) {
				movingAnchor = value;
				CalculatePoints ();
			}
		}
	}

	#endregion

	#region Events

	public event Action<BrawlerCharacter> OnCharacterGrabbed;

	public event Action<BrawlerCharacter> OnCharacterFree;

	#endregion

	#region Methods

	public virtual void Initialize () {
		CalculatePoints ();
		if (autoActivate) {
			Activate ();
		}
	}

	/// <summary>
	/// The edge is the top right corner of the collider bounds when direction is positive, else the
	/// top left. Example: with bounds x from -3 to 3, top at 1, an offset of 0.5 and direction 1,
	/// the point is (3, 1, 0) and the grab is (3.5, 1, 0); direction -1 gives (-3, 1, 0) and (-3.5,
	/// 1, 0). The values are cached, so rerun this if the collider moves.
	/// </summary>
	public void CalculatePoints ()
	{
		pointPosition = direction > 0 ?
			new Vector3 (platformCollider.bounds.max.x ,
				platformCollider.bounds.max.y, 0 ) 
			: 
			 new Vector3 (platformCollider.bounds.min.x,
				platformCollider.bounds.max.y, 0);

		grabPosition = direction > 0 ?
			 new Vector3 (pointPosition.x+ GameplayController.GAMEPLAY_CONFIG.physicsOptions.ledgeGrabOffsetX,
				pointPosition.y, 0)
			: 
			new Vector3 (pointPosition.x - GameplayController.GAMEPLAY_CONFIG.physicsOptions.ledgeGrabOffsetX,
				pointPosition.y, 0);

		if (movingAnchor) {
			grabPosition += Vector3.up * 0.05f;
		}

		GroundY = platformCollider.bounds.max.y;
	}



	public void Activate ()
	{
		GameplayController.Instance.AddLedgeGrabPoint (this);
		activated = true;
	}

	public void Deactivate () {
		GameplayController.Instance.RemoveLedgePoint (this);
		// The current holder is told the ledge was taken from it.
		if (characterOnLedge != null) {
			characterOnLedge.Controller.LedgeOvertaken ();
		}
		activated = false;
	}

	public bool LedgeOccupied (BrawlerCharacter bc) {
		return characterOnLedge != null && characterOnLedge != bc;
	}

	/// <summary>
	/// Only the current holder can free the ledge; any other caller just logs an error and nothing
	/// changes. Freeing also resets the holder's recovery and its air special moves count.
	/// </summary>
	public void FreeLedge (BrawlerCharacter bc) {
		if (bc == characterOnLedge) {
			characterOnLedge.ResetRecovery ();
			characterOnLedge.Movement.ResetAirSpecialMovesCount ();
			characterOnLedge = null;
			OnCharacterFree.InvokeSafe (bc);
		} else {
			Debug.LogError ("Trying to free Ledge but not it's owner");
		}
	}

	/// <summary>
	/// A second character grabbing pushes the first off before taking the ledge; the same character
	/// grabbing again only raises the grabbed event again.
	/// </summary>
	public void OccupyLedge (BrawlerCharacter bc) {
		if (characterOnLedge != null && characterOnLedge != bc) {
			characterOnLedge.Controller.LedgeOvertaken ();
		}
		characterOnLedge = bc;
		OnCharacterGrabbed.InvokeSafe (bc);
	}

	#endregion

	/// <summary>
	/// Drawn only while active and after a debug rectangle has been set.
	/// </summary>
	private void OnDrawGizmos () {
		if (DebugRectangle.HasValue && activated) {
			NordevexTools.DrawGizmosRectangle (DebugRectangle.Value);
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere (DebugPlayerPoint, 0.2f);
			Gizmos.color = Color.white;
		}
	}

}
