/*
 * Runs an ice trail that, when spawned over empty space, becomes a temporary platform that cracks
 * in stages and then breaks apart. Activate raycasts down from an end point to decide whether the
 * trail is over air; in that case it enables the platform collider and registers it with
 * pathfinding, and in every case it shows stage 1 with the shader values reset. LateUpdate fades
 * the shaders in and out over time and moves to stages 2 and 3 at one third and two thirds of
 * hideTime. StopEmission shows the final broken stage and removes the collider from pathfinding.
 * Crack sounds and visible icicles appear only over air.
 */
using UnityEngine;

public class FxActivatorIceSlide : FxActivator
{
	public override void Initialize()
	{
		base.Initialize();
		// The collider is wrapped in an array once so the same array is used to add and remove it
		// from pathfinding.
		this.levelColliders = new Collider[]
		{
			this.iceTrailPlatformCollider
		};
	}

	private void UpdateAllShaders(string floatPropertyName, float floatValue, bool animateIcycles)
	{
		// One block serves every renderer; each property set on it stays in the block, so later
		// calls carry both the fade-in and fade-out values.
		if (this._mpb == null)
		{
			this._mpb = new MaterialPropertyBlock();
		}
		this._mpb.SetFloat(floatPropertyName, floatValue);
		for (int i = 0; i < this.allAnimatedRenderers.Length; i++)
		{
			this.allAnimatedRenderers[i].SetPropertyBlock(this._mpb);
		}
		if (animateIcycles)
		{
			for (int j = 0; j < this.allAnimatedRenderersIcycles.Length; j++)
			{
				this.allAnimatedRenderersIcycles[j].SetPropertyBlock(this._mpb);
			}
		}
	}

	private void ToggleBrokenStage(int stageIndex)
	{
		// Every stage is hidden first so only the selected stage is shown afterwards.
		this.stage1trail.SetActive(false);
		this.stage2trail.SetActive(false);
		this.stage3trail.SetActive(false);
		this.stage4trail.SetActive(false);
		this.icyclesParent.SetActive(false);
		switch (stageIndex)
		{
		case 1:
			this.stage1trail.SetActive(true);
			if (this.isOverAir)
			{
				this.ResetIcyclesToStartPosition();
			}
			break;
		case 2:
			if (this.isOverAir)
			{
				Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, this.soundIceCrack, null);
			}
			this.stage2trail.SetActive(true);
			break;
		case 3:
			if (this.isOverAir)
			{
				Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, this.soundIceCrack, null);
			}
			this.stage3trail.SetActive(true);
			break;
		// Any index other than 1 to 3 is the final broken stage; StopEmission passes 4.
		default:
			if (this.isOverAir)
			{
				Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, this.soundIceBreakEnd, null);
			}
			this.stage4trail.SetActive(true);
			this.ResetRigidBodiesToStartPosition();
			break;
		}
		// The icicles stay visible only when the trail is over air.
		this.icyclesParent.SetActive(this.isOverAir);
	}

	private bool DownPlatformCollisions(Transform checkPointTrans)
	{
		// The ray starts 0.5 above the point and runs 0.7 down, so it looks for ground down to 0.2
		// below the point.
		float num = 0.7f;
		Vector3 origin = checkPointTrans.position + Vector3.up * 0.5f;
		RaycastHit raycastHit;
		LayerMask groundLayerMask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;
		bool flag = NordevexTools.Raycast(origin, Vector3.down, num, groundLayerMask, out raycastHit, Color.cyan);
		// Moving platforms and other ice slide trails do not count as ground, so a trail over them
		// counts as over air.
		if (flag)
		{
			if (raycastHit.collider.GetComponent<MovingPlatform>())
			{
				flag = false;
			}
			if (flag && raycastHit.collider.GetComponent<FxActivatorIceSlide>())
			{
				flag = false;
			}
		}
		return flag;
	}

	private void ResetIcyclesToStartPosition()
	{
		for (int i = 0; i < this.icyclesPieces.Length; i++)
		{
			this.icyclesPieces[i].transform.localPosition = Vector3.zero;
			this.icyclesPieces[i].transform.localRotation = Quaternion.identity;
			this.icyclesPieces[i].isKinematic = true;
		}
	}

	private void ResetRigidBodiesToStartPosition()
	{
		for (int i = 0; i < this.icyclesPieces.Length; i++)
		{
			this.icyclesPieces[i].transform.localPosition = Vector3.zero;
			this.icyclesPieces[i].transform.localRotation = Quaternion.identity;
			// Over air, a piece with solid ground beneath stays kinematic, and a piece with none
			// becomes dynamic and falls.
			if (!this.isOverAir)
			{
				this.icyclesPieces[i].isKinematic = true;
			}
			else
			{
				this.icyclesPieces[i].isKinematic = this.DownPlatformCollisions(this.icyclesPieces[i].transform);
			}
		}
		for (int j = 0; j < this.stageFinalBrokenTrailPieces.Length; j++)
		{
			this.stageFinalBrokenTrailPieces[j].transform.localPosition = Vector3.zero;
			this.stageFinalBrokenTrailPieces[j].transform.localRotation = Quaternion.identity;
			if (!this.isOverAir)
			{
				this.stageFinalBrokenTrailPieces[j].isKinematic = true;
			}
			else
			{
				this.stageFinalBrokenTrailPieces[j].isKinematic = this.DownPlatformCollisions(this.stageFinalBrokenTrailPieces[j].transform);
			}
		}
	}

	protected override void LateUpdate()
	{
		// Seconds since Activate, which drives every timed step below.
		float num = Time.time - this.startTime;
		// For example, with a fade-in time of 0.9, at 0.45 s the curve is read at 0.5; the Lerp
		// clamps the curve output to 0..1.
		if (num < this.shaderFadeInTime)
		{
			float floatValue = Mathf.Lerp(0f, 1f, this.fadeInCurve.Evaluate(num / this.shaderFadeInTime));
			this.UpdateAllShaders("_VertexAlphaCutout", floatValue, this.isOverAir);
		}
		// The fade-out window ends at hideTime + deactivateAfterHideTime; with 3, 1 and a fade-out
		// time of 0.5 it runs from 3.5 s to 4 s.
		float num2 = num - (this.hideTime + this.deactivateAfterHideTime - this.shaderFadeOutTime);
		if (num2 >= 0f && num2 / this.shaderFadeOutTime <= 1f)
		{
			float floatValue2 = Mathf.Lerp(0f, 1f, this.fadeInCurve.Evaluate(num2 / this.shaderFadeOutTime));
			this.UpdateAllShaders("_DissolveOut", floatValue2, this.isOverAir);
		}
		// With hideTime 3, stage 2 starts after 1 s and stage 3 after 2 s. The active checks stop
		// each stage and its sound from restarting every frame, and stage 3 is skipped once the
		// broken stage shows.
		if (this.isOverAir && num > this.hideTime * 1f / 3f && num < this.hideTime * 2f / 3f && !this.stage2trail.activeInHierarchy)
		{
			this.ToggleBrokenStage(2);
		}
		else if (this.isOverAir && num > this.hideTime * 2f / 3f && num < this.hideTime && !this.stage3trail.activeInHierarchy && !this.stage4trail.activeSelf)
		{
			this.ToggleBrokenStage(3);
		}
	}

	public override void Activate()
	{
		base.Activate();
		// No qualifying ground under the end point means the trail is over air.
		this.isOverAir = !this.DownPlatformCollisions(this.endPointToCheckRaycast);
		this.iceTrailPlatformCollider.enabled = this.isOverAir;
		this.startTime = Time.time;
		this.ToggleBrokenStage(1);
		// Both shader values are cleared with icicles included, so a reused instance starts fully
		// hidden.
		this.UpdateAllShaders("_VertexAlphaCutout", 0f, true);
		this.UpdateAllShaders("_DissolveOut", 0f, true);
		if (this.isOverAir)
		{
			ManagerBase<LevelSetup>.Instance.pathfinding.NavigationElementAdd(this.levelColliders, false, true);
		}
	}

	public override void StopEmission(bool returnToPool = true, bool isProjectileFx = false)
	{
		base.StopEmission(returnToPool, isProjectileFx);
		// The collider is turned off in every case, but only an over-air trail was added to
		// pathfinding, so only it is removed.
		this.iceTrailPlatformCollider.enabled = false;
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

	[Header("Ice", order = 1)]
	[Space(20f, order = 2)]
	public GameObject stage1trail;

	public GameObject stage2trail;

	public GameObject stage3trail;

	public GameObject stage4trail;

	public GameObject icyclesParent;

	public Rigidbody[] icyclesPieces;

	public Rigidbody[] stageFinalBrokenTrailPieces;

	public Transform endPointToCheckRaycast;

	public Collider iceTrailPlatformCollider;

	[Space(20f)]
	public SoundEffect soundIceCrack;

	public SoundEffect soundIceBreakEnd;

	public AnimationCurve fadeInCurve;

	public AnimationCurve fadeOutCurve;

	public Renderer[] allAnimatedRenderers;

	public Renderer[] allAnimatedRenderersIcycles;

	private float startTime;

	private MaterialPropertyBlock _mpb;

	private bool isOverAir;

	private Collider[] levelColliders;

	[Header("Ice Shader Animation", order = 1)]
	[Space(20f, order = 2)]
	public float shaderFadeInTime = 0.9f;

	public float shaderFadeOutTime = 0.5f;
}
