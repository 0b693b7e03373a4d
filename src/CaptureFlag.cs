/*
 * A pickup flag that falls into the arena, is claimed by a character who stays near it, and then
 * scores for its holder until the holder is hit. With no holder, DoInputUpdate fills a per-player
 * possession counter for each nearby character and calls SetTarget once a counter passes 1. While
 * a character holds it, the flag follows them, adds 2 points per second, and counts time toward a
 * 2-second grace period. AddDamage calls SetTarget(null) to drop the flag only after that grace
 * period. Initialize must run first, because it stores the gear that SetTarget puts on the holder.
 */
using System;

using UnityEngine;





public class CaptureFlag : FallingObject
{
	public BrawlerCharacter Target { get;  private set; }

	public Vector3 StartPosition { get; set; }

	public Material GoldenMaterial { get; set; }

	/// <summary>
	/// Passing null drops the flag and passing a character hands it over. In both cases it then
	/// hides every link line and the lines' shared parent, clears all possession counters, and
	/// clears reachedDestination so DoInputUpdate eases the flag toward the new holder.
	/// </summary>
	public void SetTarget(BrawlerCharacter bc)
	{
		// Drop path: the idle effect restarts, and the gear and golden material come off whoever
		// held the flag.
		if (bc == null)
		{
			this.idleParticleSystem.StartEmitting(null);
			this.activationParticleSystem.Stop();
			this.equippedParticleSystem.Stop();
			if (this.Target != null)
			{
				this.Target.CharacterMaterialFX.SetGear(null, this.Target.Player.PlayerSetup.CharacterId);
				this.Target.CharacterMaterialFX.RemoveMaterialFromAllCharacterMeshes(this.GoldenMaterial, true);
			}
			Singleton<AudioManager>.Instance.PlaySound(this.beltDropSound, null, 0f);
		}
		else
		{
			this.idleParticleSystem.Stop();
			this.activationParticleSystem.StartEmitting(bc);
			this.equippedParticleSystem.StartEmitting(bc);
			bc.CharacterMaterialFX.SetGear(this._beltGear, bc.Player.PlayerSetup.CharacterId);
			// Restarts the grace period that AddDamage checks, which matches the 2-second
			// invincibility given on the next lines.
			this._invincibleTimer = 0f;
			bc.SetInvicibleTimed(2f);
			bc.CharacterMaterialFX.AddExtraMaterialOnAllCharacterMeshes(this.GoldenMaterial, true);
			for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
			{
				GameplayController.Instance.CharacterControllers[i].Character.HideProgressBar();
			}
			Singleton<AudioManager>.Instance.PlaySound(this.beltPickUpSound, null, 0f);
		}
		for (int j = 0; j < GameplayController.Instance.CharacterControllers.Count; j++)
		{
			this._lineRenderer[j].gameObject.SetActive(false);
		}
		this._lineRenderer[0].transform.parent.gameObject.SetActive(false);
		// Target is assigned before AddScore, so a new holder gets the 10-point pickup bonus.
		// After a drop, Target is null and AddScore adds nothing.
		this.Target = bc;
		this.AddScore(10);
		this.lastDamageReceivedAt = GameplayController.Instance.GameplayTime;
		this.ClearPosessionTimers();
		this.reachedDestination = false;
		this.MovingPlatformOn = null;
	}

	private void ClearPosessionTimers()
	{
		// The 8 slots match the size of posessionCounter, which is indexed by player index.
		for (int i = 0; i < 8; i++)
		{
			this.posessionCounter[i] = 0f;
		}
	}

	public void AddDamage(LastHitData dmg)
	{
		this.SetAuraIntensity(1f);
		this.lastDamageReceivedAt = GameplayController.Instance.GameplayTime;
		// A hit always renews the aura and the last-damage time, but it drops the flag only after
		// at least 2 s of holding and only when the damage is positive.
		if (this._invincibleTimer >= 2f && dmg.damage > 0f)
		{
			this.SetTarget(null);
		}
	}

	private void SetAuraIntensity(float intensity)
	{
		this.mRenderer.material.color.SetA(intensity);
	}

	public void Initialize(GameModeGear beltGear)
	{
		base.Initialize();
		this.reachedDestination = true;
		this.idleParticleSystem.StartEmitting(null);
		this._beltGear = beltGear;
		this.XForm.position = this.StartPosition;
	}

	/// <summary>
	/// Score is capped at 100. For example, at 95 adding 10 clamps to 100, and once the score is at
	/// 100 or more the method returns before changing the score or the UI.
	/// </summary>
	private void AddScore(int points)
	{
		if (!(this.Target != null))
		{
			return;
		}
		if (100 <= this.Target.Controller.statistics.playerStats.gameScore)
		{
			return;
		}
		int score = Mathf.Clamp(this.Target.Controller.statistics.playerStats.gameScore + points, 0, 100);
		this.Target.Controller.statistics.playerStats.SetScore(score);
		// The UI receives progress as a fraction of the 100 cap, so a score of 40 is shown as 0.4.
		UIManager.Instance.uiGameplayManager.SetPartyModeScoreScoreProgress(this.Target.Player, (float)this.Target.Controller.statistics.playerStats.gameScore / 100f, PartyGameMode.GoldenBelt);
	}

	public override void DoInputUpdate()
	{
		base.DoInputUpdate();
		// Nothing runs while the flag is airborne, so no possession, scoring or grace-period time
		// accrues.
		if (this.InAir)
		{
			return;
		}
		if (this.Target)
		{
			if (this.reachedDestination)
			{
				this.XForm.position = this.Target.Movement.CurrentPosition;
			}
			else
			{
				// The squared distance is compared, so the flag locks onto the holder once it is
				// within about 0.71 units. Until then it lerps toward the holder at a rate that
				// grows with speed.
				if ((this.XForm.position - this.Target.Movement.CurrentPosition).sqrMagnitude < 0.5f)
				{
					this.reachedDestination = true;
				}
				this.XForm.position = Vector3.Lerp(this.XForm.position, this.Target.Movement.CurrentPosition, Time.deltaTime * this.speed);
			}
			this.pointCounter += GameplayController.InputDeltaTime;
			this._invincibleTimer += GameplayController.InputDeltaTime;
			if (this.pointCounter >= 1f)
			{
				if (!GameModeHandler.Instance.GameplayEnded)
				{
					this.AddScore(2);
				}
				// The counter is set to 0 rather than reduced by 1, so any time past the full
				// second is discarded. Points are not added after gameplay ends, but the timer
				// keeps cycling.
				this.pointCounter = 0f;
			}
		}
		else
		{
			for (int i = 0; i < GameplayController.Instance.CharacterControllers.Count; i++)
			{
				BrawlerCharacterController brawlerControler = GameplayController.Instance.CharacterControllers[i];
				float distance = (this.beltPosition.position - brawlerControler.Character.charPelvis.transform.position).sqrMagnitude;
				// 7.5 is a squared distance, giving a claim radius of about 2.74 units around the
				// belt point.
				if (distance < 7.5f)
				{
					// The fill rate is 0.8 per second times min(1, 1/sqrDistance). At a squared
					// distance of 1 or less the counter passes 1 after about 1.25 s, and at a
					// squared distance of 4 it fills at 0.2 per second and takes about 5 s.
					this.posessionCounter[(int)brawlerControler.Player.index] += GameplayController.InputDeltaTime * Mathf.Min(1f, 1f / distance) * 0.8f;
					if (this.posessionCounter[(int)brawlerControler.Player.index] > 1f)
					{
						this.SetTarget(brawlerControler.Character);
						// Returning here skips the remaining characters, because SetTarget has
						// just hidden all lines and cleared every counter.
						return;
					}
					LineRenderer lineRenderer = this._lineRenderer[(int)brawlerControler.Player.index];
					if (!lineRenderer.gameObject.activeInHierarchy)
					{
						lineRenderer.gameObject.SetActive(true);
						lineRenderer.transform.parent.gameObject.SetActive(true);
					}
					lineRenderer.SetPosition(0, this.beltPosition.position);
					lineRenderer.SetPosition(1, brawlerControler.Character.charPelvis.position);
					brawlerControler.Character.ShowProgressBar(this.posessionCounter[(int)brawlerControler.Player.index]);
				}
				else
				{
					LineRenderer lineRenderer = this._lineRenderer[(int)brawlerControler.Player.index];
					if (lineRenderer.gameObject.activeInHierarchy)
					{
						lineRenderer.gameObject.SetActive(false);
					}
					// Out of range, a counter drains at 0.66 per second and never goes below 0.
					// Its progress bar stays visible until the counter reaches 0.
					this.posessionCounter[(int)brawlerControler.Player.index] = Math.Max(0f, this.posessionCounter[(int)brawlerControler.Player.index] - GameplayController.InputDeltaTime * 0.66f);
					if (this.posessionCounter[(int)brawlerControler.Player.index] > 0f)
					{
						brawlerControler.Character.ShowProgressBar(this.posessionCounter[(int)brawlerControler.Player.index]);
					}
					else
					{
						brawlerControler.Character.HideProgressBar();
					}
				}
			}
		}
	}

	protected override void InputMove()
	{
		// Only an unheld flag moves under the base falling logic. A held flag is forced grounded
		// and still, and DoInputUpdate positions it instead.
		if (this.Target == null)
		{
			base.InputMove();
		}
		else
		{
			this.InAir = false;
			this.currentVelocity = Vector3.zero;
		}
	}

	protected override void AirStateChanged(bool inAir)
	{
		if (inAir)
		{
			// Takeoff hides every line in the array, while SetTarget hides only as many lines as
			// there are character controllers.
			for (int i = 0; i < this._lineRenderer.Length; i++)
			{
				this._lineRenderer[i].gameObject.SetActive(false);
			}
		}
		else
		{
			Singleton<AudioManager>.Instance.PlaySound(this.beltDropSound, null, 0f);
		}
		base.AirStateChanged(inAir);
	}

	public MeshRenderer mRenderer;

	/// <summary>
	/// Indexed by player index. All lines share one parent object, which is switched on together
	/// with the first line that shows.
	/// </summary>
	public LineRenderer[] _lineRenderer;

	public float speed = 10f;

	private GameModeGear _beltGear;

	public CustomParticleSystem equippedParticleSystem;

	public CustomParticleSystem activationParticleSystem;

	public CustomParticleSystem idleParticleSystem;

	public Transform beltPosition;

	public SoundEffect beltPickUpSound;

	public SoundEffect beltDropSound;

	private float lastDamageReceivedAt;

	/// <summary>
	/// One slot per player index, holding claim progress from 0 up to just over 1.
	/// </summary>
	private float[] posessionCounter = new float[8];

	private float pointCounter;

	private bool reachedDestination;

	private float _invincibleTimer;
}
