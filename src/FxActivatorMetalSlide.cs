/*
 * A two-stage version of the ice slide trail. Over air it becomes a temporary platform registered
 * with pathfinding, and on StopEmission it switches to a broken stage whose pieces drop where no
 * ground is beneath them. Activate decides whether the trail is over air with a downward raycast
 * at the end point; there are no shader fades, icicles or timed crack stages.
 */
using UnityEngine;

public class FxActivatorMetalSlide : FxActivator
{
	public override void Initialize()
	{
		base.Initialize();
		this.levelColliders = new Collider[]
		{
			this.iceTrailPlatformCollider
		};
	}

	private void ToggleBrokenStage(int stageIndex)
	{
		this.stage1trail.SetActive(false);
		this.stage4trail.SetActive(false);
		// Any index other than 1 selects the broken stage.
		if (stageIndex != 1)
		{
			if (this.isOverAir)
			{
				Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, this.soundIceBreakEnd, null);
			}
			this.stage4trail.SetActive(true);
			this.ResetRigidBodiesToStartPosition();
		}
		else
		{
			this.stage1trail.SetActive(true);
		}
	}

	private bool DownPlatformCollisions(Transform checkPointTrans)
	{
		float num = 0.7f;
		// The ray starts 0.5 above the point and reaches 0.2 below it.
		Vector3 origin = checkPointTrans.position + Vector3.up * 0.5f;
		RaycastHit raycastHit;
		LayerMask groundLayerMask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;
		bool flag = NordevexTools.Raycast(origin, Vector3.down, num, groundLayerMask, out raycastHit, Color.cyan);
		if (flag)
		{
			if (raycastHit.collider.GetComponent<MovingPlatform>())
			{
				flag = false;
			}
			// Ice slide trails do not count as ground either, so a metal trail laid on one counts
			// as over air.
			if (flag && raycastHit.collider.GetComponent<FxActivatorIceSlide>())
			{
				flag = false;
			}
		}
		return flag;
	}

	private void ResetRigidBodiesToStartPosition()
	{
		for (int i = 0; i < this.stageFinalBrokenTrailPieces.Length; i++)
		{
			this.stageFinalBrokenTrailPieces[i].transform.localPosition = Vector3.zero;
			this.stageFinalBrokenTrailPieces[i].transform.localRotation = Quaternion.identity;
			// Pieces with ground beneath stay kinematic; pieces over empty space become dynamic
			// and fall.
			if (!this.isOverAir)
			{
				this.stageFinalBrokenTrailPieces[i].isKinematic = true;
			}
			else
			{
				this.stageFinalBrokenTrailPieces[i].isKinematic = this.DownPlatformCollisions(this.stageFinalBrokenTrailPieces[i].transform);
			}
		}
	}

	public override void Activate()
	{
		base.Activate();
		this.isOverAir = !this.DownPlatformCollisions(this.endPointToCheckRaycast);
		this.iceTrailPlatformCollider.enabled = this.isOverAir;
		this.startTime = Time.time;
		this.ToggleBrokenStage(1);
		if (this.isOverAir)
		{
			ManagerBase<LevelSetup>.Instance.pathfinding.NavigationElementAdd(this.levelColliders, false, true);
		}
	}

	public override void StopEmission(bool returnToPool = true, bool isProjectileFx = false)
	{
		base.StopEmission(returnToPool, isProjectileFx);
		this.iceTrailPlatformCollider.enabled = false;
		// The break and the pathfinding removal happen only when Activate registered the collider.
		if (this.isOverAir)
		{
			this.ToggleBrokenStage(4);
			ManagerBase<LevelSetup>.Instance.pathfinding.NavigationElementRemove(this.levelColliders);
		}
	}

	public override void ResetFX()
	{
		this._target = null;
		base.ResetFX();
	}

	public GameObject stage1trail;

	public GameObject stage4trail;

	public Rigidbody[] stageFinalBrokenTrailPieces;

	public Transform endPointToCheckRaycast;

	public Collider iceTrailPlatformCollider;

	[Space(20f)]
	public SoundEffect soundIceBreakEnd;

	private float startTime;

	private bool isOverAir;

	private Collider[] levelColliders;
}
