/*
 * Provides the shared match logic that concrete game modes override. It groups character
 * controllers into teams, subscribes to their possess, fallout and UI events, and turns game
 * statistics into team scores, placements and party points. Initialize must run before
 * AddController, because it creates the team dictionary that AddController and RemoveController
 * fill and drain. Hit helpers map knockback force to a strength tier, effect, freeze frames and
 * sound, reading thresholds from the global gameplay config. Respawns and the end of the match are
 * deferred through gameplay coroutines, and the end flag is set only after a timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class BaseGameMode {
	/// <summary>
	/// Maps team index to its members. Initialize creates it, so it is null before then. Every list
	/// holds at least one controller, because AddController creates lists with one member and
	/// RemoveController drops empty ones.
	/// </summary>
	protected Dictionary<int, List<BrawlerCharacterController>> teams;
	protected virtual float EndGameTimeout {
		get { return 3f; }
	}

	/// <summary>
	/// Hands out a distinct team index to each controller when teams are off. It starts at 0 and
	/// nothing here resets it, so indices keep rising across AddController calls on the same
	/// instance.
	/// </summary>
	private int fakeTeamIndex;

	#region Gameplay
	public virtual void SetupGame() {
		SetupCharacters();
	}

	public virtual void RestartGame() {
	}

	public virtual void StartGame() {
	}

	public virtual void StopGame() {
	}

	protected virtual void SetupCharacters() {
	}
	#endregion

	#region Controller Management
	/// <summary>
	/// With teams on, controllers sharing a TeamIndex join one list. Otherwise each controller gets
	/// the next fake index, which is written back into its PlayerSetup, so later lookups by
	/// TeamIndex treat it as a solo team. Dictionary.Add throws if that key already exists.
	/// </summary>
	public virtual void AddController(BrawlerCharacterController bcc) {
		bcc.OnPossess += Controller_OnPossess;
		bcc.OnUnpossess += controller_OnUnpossess;
		bcc.OnCharacterFallout += Character_OnCharacterFallout;
		bcc.OnCharacterPreFallout += Character_OnPreCharacterFallout;

		if (Singleton<MenuSelections>.Instance.Teams) {
			if (teams.ContainsKey(bcc.Player.PlayerSetup.TeamIndex)) {
				teams[bcc.Player.PlayerSetup.TeamIndex].Add(bcc);
			} else {
				teams.Add(bcc.Player.PlayerSetup.TeamIndex, new List<BrawlerCharacterController> { bcc });
			}
		} else {
			teams.Add(fakeTeamIndex, new List<BrawlerCharacterController> { bcc });
			bcc.Player.PlayerSetup.TeamIndex = fakeTeamIndex;
			fakeTeamIndex++;
		}
	}

	/// <summary>
	/// Unsubscribes the same four handlers AddController attached. The lookup uses the TeamIndex
	/// stored now, which in free-for-all is the fake index AddController wrote.
	/// </summary>
	public virtual void RemoveController(BrawlerCharacterController bcc) {
		bcc.OnPossess -= Controller_OnPossess;
		bcc.OnUnpossess -= controller_OnUnpossess;
		bcc.OnCharacterFallout -= Character_OnCharacterFallout;
		bcc.OnCharacterPreFallout -= Character_OnPreCharacterFallout;

		// The team list is dropped when it ends up empty, since placements read element 0 of every
		// list.
		if (teams.Keys.Contains(bcc.Player.PlayerSetup.TeamIndex)) {
			teams[bcc.Player.PlayerSetup.TeamIndex].Remove(bcc);
			if (teams[bcc.Player.PlayerSetup.TeamIndex].Count == 0) {
				teams.Remove(bcc.Player.PlayerSetup.TeamIndex);
			}
		}
	}
	#endregion

	public virtual void DoInputUpdate() {
	}

	public virtual Vector2 ModulateKnockBack(Vector2 knockback, Hit hit, BrawlerCharacter hitCaster, BrawlerCharacter victim) {
		return knockback;
	}

	/// <summary>
	/// Creates the team dictionary. Overrides run it as a nested coroutine and may add their own
	/// setup around it.
	/// </summary>
	public virtual IEnumerator Initialize() {
		teams = new Dictionary<int, List<BrawlerCharacterController>>();
		yield break;
	}

	protected virtual void Character_OnCharacterFallout(DamageReceiver dr) {
	}

	protected virtual void Character_OnPreCharacterFallout(DamageReceiver dr) {
	}

	/// <summary>
	/// Waits the configured respawn delay in game time, then respawns through the shared reset
	/// path.
	/// </summary>
	protected virtual IEnumerator RespawnAndResetCharacterDelayed(BrawlerCharacterController bcc) {
		yield return new WaitForGameTime(GameplayController.GAMEPLAY_CONFIG.hitOptions.timeToRespawnCharacterAfterDeath);

		RespawnAndResetCharacter(bcc);
	}

	protected virtual void RespawnAndResetCharacter(BrawlerCharacterController bcc) {
		// A delayed respawn that lands after gameplay has ended does nothing.
		if (GameModeHandler.Instance.GameplayEnded) {
			return;
		}
		// The Unity bool check skips destroyed controllers or characters. Respawn uses the level's
		// meteor spawn point with identity rotation, then resets damage percent.
		if (bcc && bcc.Character) {
			Vector3 position = Singleton<MenuSelections>.Instance.CurrentLevel.meteorSpawnPosition;
			Quaternion rotation = Quaternion.identity;
			bcc.Character.RespawnCharacter(position, rotation, true);
			bcc.ResetDamagePercent();
		}
	}

	/// <summary>
	/// The order is: show effects and victory sounds, run the StopGame hook, notify
	/// GameModeHandler, then start the timer that raises shouldEndGame.
	/// </summary>
	protected virtual void EndGame() {
		// Enable FX
		UIManager.Instance.uiGameplayManager.fxGame.gameObject.SetActive(true);

		// Play sound
		Singleton<AudioManager>.Instance.PlaySound(GameModeHandler.Instance.victorySound, Singleton<AudioManager>.Instance.soundtrackAudioSource, 0f, 1f, 1f, 1f);
		Singleton<AudioManager>.Instance.PlaySound(GameplayController.GAMEPLAY_CONFIG.uiOptions.soundGame);

		StopGame();
		GameModeHandler.Instance.EndGame();

		GameplayController.Instance.StartGameplayCoroutine(EndGameDelayed());
	}

	private IEnumerator EndGameDelayed() {
		// The timeout is scaled by Time.timeScale before the wait. With the default of 3 and a
		// timeScale of 0.5, the value passed is 1.5.
		yield return new WaitForGameTime(EndGameTimeout * Time.timeScale);

		GameplayController.Instance.shouldEndGame = true;
	}

	protected virtual void RespawnCharacterDelayed(BrawlerCharacterController bcc) {
		GameplayController.Instance.StartGameplayCoroutine(RespawnAndResetCharacterDelayed(bcc));
	}

	/// <summary>
	/// Team score is the mean game score of the members, times 10 and rounded. Scores 3 and 4 give
	/// a mean of 3.5 and a team score of 35 for both.
	/// </summary>
	public virtual void CalculateTeamScores() {
		// Divides the summed game scores by the member count, which is at least 1 because every
		// list in teams is non-empty.
		foreach (KeyValuePair<int, List<BrawlerCharacterController>> team in teams) {
			// Calculate Team Score
			float newTeamScore = 0;
			for (int i = 0, l = team.Value.Count; i < l; i++) {
				newTeamScore += team.Value[i].statistics.playerStats.gameScore;
			}
			newTeamScore = newTeamScore / team.Value.Count;

			for (int i = 0, l = team.Value.Count; i < l; i++) {
				// Mathf.RoundToInt rounds halves to even. A mean of 3.25 gives 32.5, which rounds
				// to 32, while 3.35 gives 33.5, which rounds to 34.
				team.Value[i].statistics.playerStats.teamScore = Mathf.RoundToInt(newTeamScore * 10);
			}
		}
	}

	/// <summary>
	/// Ranks teams by their first member's teamScore, which stands for the whole team because
	/// CalculateTeamScores writes the same value to every member. It must therefore run after
	/// CalculateTeamScores. Ties share a place, and the place rises by one only when the next team
	/// scores strictly lower. Scores 50, 50 and 30 give places 1, 1 and 2.
	/// </summary>
	public virtual void CalculatePlacements(bool calculatePartyPoints = true) {
		byte currentPlace = 1;
		List<List<BrawlerCharacterController>> teamPositions = new List<List<BrawlerCharacterController>>(teams.Count);
		foreach (KeyValuePair<int, List<BrawlerCharacterController>> team in teams) {
			teamPositions.Add(team.Value);
		}
		// sort the list by the team list's first elements teamScore
		teamPositions.Sort((a, b) => {
			return b[0].statistics.playerStats.teamScore.CompareTo(a[0].statistics.playerStats.teamScore);
		});

		for (int i = 0; i < teamPositions.Count; i++) {
			foreach (BrawlerCharacterController bcc in teamPositions[i]) {
				bcc.statistics.playerStats.SetPlacement(currentPlace);

				if (calculatePartyPoints && Singleton<MenuSelections>.Instance.GameMode == GameMode.Party) {
					// Update party points
					PlayerSetup ps = Singleton<MenuSelections>.Instance.GetPlayerSetup(bcc.Player.index);
					// Each member gains the controller count minus its place plus one. With 4
					// controllers, first place earns 4 and second earns 3. Tied teams share a
					// place, so they earn the same points.
					ps.PartyPoints += GameplayController.Instance.CharacterControllers.Count - currentPlace + 1;
				}
			}
			// see if there is another team below with the same team score
			if (i < teamPositions.Count - 1 && teamPositions[i][0].statistics.playerStats.teamScore > teamPositions[i + 1][0].statistics.playerStats.teamScore) {
				currentPlace++;
			}
		}
	}

	#region UI Callbacks
	private void Character_OnToggleRage(RageDamageReceiver damageReceiver, bool activate) {
		// These UI handlers are attached only in Controller_OnPossess, to a
		// BrawlerCharacterController's events, which is why the sender is cast back to one.
		BrawlerCharacterController bcc = damageReceiver as BrawlerCharacterController;
		BaseMenuController<InGameMenuController>.Instance.uiGameplay.ToggleRage(bcc.Player, activate);
	}

	private void Character_OnRageChanged(RageDamageReceiver damageReceiver, float rage) {
		if (BaseMenuController<InGameMenuController>.Instance && BaseMenuController<InGameMenuController>.Instance.uiGameplay) {
			BrawlerCharacterController bcc = damageReceiver as BrawlerCharacterController;
			BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetRage(bcc.Player, rage);
		}
	}

	protected virtual void Character_OnHealthChanged(DamageReceiver damageReceiver, int lifePoints) {
		if (BaseMenuController<InGameMenuController>.Instance && BaseMenuController<InGameMenuController>.Instance.uiGameplay) {
			BrawlerCharacterController bcc = damageReceiver as BrawlerCharacterController;
			// Shows the controller's Damage property rather than the lifePoints argument.
			BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetDamage(bcc.Player, bcc.Damage);
		}
	}

	private void Character_OnLiveCountChanged(DamageReceiver damageReceiver, int lifeCount) {
		if (BaseMenuController<InGameMenuController>.Instance && BaseMenuController<InGameMenuController>.Instance.uiGameplay) {
			BrawlerCharacterController bcc = damageReceiver as BrawlerCharacterController;
			BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetLifeCount(bcc.Player, lifeCount);
		}
	}

	/// <summary>
	/// Attaches the UI handlers at each possession and shows the player's panel, indexed by player
	/// index. It also sets the displayed score to 0 and resets damage percent.
	/// controller_OnUnpossess detaches the same four handlers.
	/// </summary>
	protected virtual void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character) {
		Player player = bcc.Player;

		bcc.OnLiveCountChanged += Character_OnLiveCountChanged;
		bcc.OnRageChanged += Character_OnRageChanged;
		bcc.OnToggleRage += Character_OnToggleRage;
		bcc.OnDamageChanged += Character_OnHealthChanged;

		BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)player.index].SetPlayer(player);
		BaseMenuController<InGameMenuController>.Instance.uiGameplay.RepositionUIs();

		BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetScore(bcc.Player, 0);

		character.Controller.ResetDamagePercent();
	}

	protected virtual void controller_OnUnpossess(BrawlerCharacterController bcc, BrawlerCharacter character) {
		Player player = bcc.Player;

		// If no in-game menu instance exists, nothing is done, and that includes the
		// unsubscribing.
		if (BaseMenuController<InGameMenuController>.Instance) {
			bcc.OnLiveCountChanged -= Character_OnLiveCountChanged;
			bcc.OnRageChanged -= Character_OnRageChanged;
			bcc.OnToggleRage -= Character_OnToggleRage;
			bcc.OnDamageChanged -= Character_OnHealthChanged;

			BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[(int)player.index].gameObject.SetActive(false);
			BaseMenuController<InGameMenuController>.Instance.uiGameplay.RepositionUIs();
		}
	}
	#endregion

	/// <summary>
	/// Moves one life from donor to defeated. The defeated character respawns at once, without the
	/// usual delay, and is re-added as a camera target using the respawn time.
	/// </summary>
	public virtual void ShareStock(BrawlerCharacterController defeatedBCc, BrawlerCharacterController donorBcc) {
		donorBcc.Lives--;
		defeatedBCc.Lives++;

		RespawnAndResetCharacter(defeatedBCc);

		GameplayController.Instance.ProCameraController.AddCameraTarget(defeatedBCc.Character, defeatedBCc.Character.transform, 1f, 1f, GameplayController.GAMEPLAY_CONFIG.hitOptions.timeToRespawnCharacterAfterDeath);
	}

	// HIT EFFECTS
	public virtual HitTypeInstance GetHitEffect(Hit hit, float trueKnockback, BrawlerCharacter hitCaster) {
		// At or below lightHurtLimit counts as Weak, at or above launcherForceLimit as Heavy, and
		// anything else as Medium. Weak is tested first, so it wins if the two limits overlap.
		HitStrengh hitStrength = new HitStrengh();

		if (trueKnockback <= GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit) {
			hitStrength = HitStrengh.Weak;
		} else if (trueKnockback >= GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit) {
			hitStrength = HitStrengh.Heavy;
		} else {
			hitStrength = HitStrengh.Medium;
		}

		HitTypeOptions hitOption = GameplayController.GAMEPLAY_CONFIG.hitOptions.weakHit;
		switch (hitStrength) {
			case HitStrengh.Weak:
				hitOption = GameplayController.GAMEPLAY_CONFIG.hitOptions.weakHit;
				break;
			case HitStrengh.Medium:
				hitOption = GameplayController.GAMEPLAY_CONFIG.hitOptions.mediumHit;
				break;
			case HitStrengh.Heavy:
				hitOption = GameplayController.GAMEPLAY_CONFIG.hitOptions.heavyHit;
				break;
		}

		// The tier option stays in hitOption even when the hit overrides its effects, so it can
		// supply a fallback particle below.
		HitTypeOptions finalHitOption = hitOption;

		if (hit.overrideHitEffects) {
			finalHitOption = hit.hitEffects;
		}

		HitTypeInstance hitInstance = new HitTypeInstance(finalHitOption, hitStrength);

		// An override without a particle prefab borrows the tier's particle, unless the instance
		// says not to spawn a hit.
		if (!hitInstance.dontSpawnHit && !hitInstance.particleInfo.prefab) {
			hitInstance.particleInfo = hitOption.particleInfo;
		}
				
		return hitInstance;
	}

	// FREEZE TIME
	public virtual int GetFreezeFrames(Hit hit, Vector2 force, float chargePercent = 0f) {
		// Strength is force magnitude over freezeForceLimit, capped at 1, and it interpolates
		// between min and max frames. With min 2 and max 10, half the limit gives 6.
		float strengthPercent = Math.Abs(force.magnitude) / GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeForceLimit;

		strengthPercent = strengthPercent > 1 ? 1 : strengthPercent;
		HitOptions ho = GameplayController.GAMEPLAY_CONFIG.hitOptions;

		float freezeFrames = ho.minFreezeFrames + ((ho.maxFreezeFrames - ho.minFreezeFrames) * strengthPercent);

		if (hit.overrideFreezeFrames) {
			freezeFrames *= hit.overrideFreezeFramesMultiplier;
		}

		if (hit.hitTypeDetail == HitTypeDetail.Electric) {
			freezeFrames *= ho.electricHitFreezeMultiplier;
		}

		// The charge bonus is added after both multipliers, so it is not scaled. A full charge
		// adds 8 frames.
		if (hit.knockbackForce.useCharge) {
			if (chargePercent > 0) {
				freezeFrames += (Mathf.RoundToInt(chargePercent * 8));
			}
		}

		return Mathf.RoundToInt(freezeFrames);
	}

	/// <summary>
	/// Shows 3, 2, 1, 0, then -1, with 40 gameplay frames between each. While a replay is being
	/// skipped only the UI calls are suppressed, so the waits and total timing stay the same.
	/// </summary>
	public virtual IEnumerator CountdownGCR(){
		if(!GameplayController.IsSkippingReplay) UIManager.Instance.uiGameplayManager.ShowMatchCountdown(3);
		yield return new WaitForGameplayFrames(40);
		if(!GameplayController.IsSkippingReplay) UIManager.Instance.uiGameplayManager.ShowMatchCountdown(2);
		yield return new WaitForGameplayFrames(40);
		if(!GameplayController.IsSkippingReplay) UIManager.Instance.uiGameplayManager.ShowMatchCountdown(1);
		yield return new WaitForGameplayFrames(40);
		if(!GameplayController.IsSkippingReplay) UIManager.Instance.uiGameplayManager.ShowMatchCountdown(0);
		yield return new WaitForGameplayFrames(40);
		if(!GameplayController.IsSkippingReplay) UIManager.Instance.uiGameplayManager.ShowMatchCountdown(-1);
	}

	/// <summary>
	/// Picks a sound by sound type and then by strength. Laser and SlashStab ignore strength. Any
	/// unmatched type returns null, so callers must accept null.
	/// </summary>
	public virtual SoundEffect GetHitSound(BrawlerCharacter hitCaster, HitTypeInstance hitType, Hit hit) {
		HitOptions ho = GameplayController.GAMEPLAY_CONFIG.hitOptions;

		switch (hitType.hitSound) {
			case HitSoundType.Punch:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitPunchS;
					case HitStrengh.Medium:
						return ho.soundHitPunchM;
					case HitStrengh.Heavy:
						return ho.soundHitPunchL;
				}
				break;

			case HitSoundType.Kick:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitKickS;
					case HitStrengh.Medium:
						return ho.soundHitKickM;
					case HitStrengh.Heavy:
						return ho.soundHitKickL;
				}
				break;

			case HitSoundType.Magic:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitMagicS;
					case HitStrengh.Medium:
						return ho.soundHitMagicM;
					case HitStrengh.Heavy:
						return ho.soundHitMagicL;
				}
				break;

			case HitSoundType.Laser:
				return ho.soundHitLaser;

			case HitSoundType.Claws:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitClawsS;
					case HitStrengh.Medium:
						return ho.soundHitClawsM;
					case HitStrengh.Heavy:
						return ho.soundHitClawsL;
				}
				break;
			case HitSoundType.Slash:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitSlashS;
					case HitStrengh.Medium:
						return ho.soundHitSlashM;
					case HitStrengh.Heavy:
						return ho.soundHitSlashL;
				}
				break;
			case HitSoundType.SlashStab:
				return ho.soundHitSlashStab;

			case HitSoundType.Electricity:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitElectricityS;
					case HitStrengh.Medium:
						return ho.soundHitElectricityM;
					case HitStrengh.Heavy:
						return ho.soundHitElectricityL;
				}
				break;

			case HitSoundType.Poison:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitPoisonS;
					case HitStrengh.Medium:
						return ho.soundHitPoisonM;
					case HitStrengh.Heavy:
						return ho.soundHitPoisonL;
				}
				break;
			case HitSoundType.Fire:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitFireS;
					case HitStrengh.Medium:
						return ho.soundHitFireM;
					case HitStrengh.Heavy:
						return ho.soundHitFireL;
				}
				break;
			case HitSoundType.Ice:
				switch (hitType.hitStrength) {
					case HitStrengh.Weak:
						return ho.soundHitIceS;
					case HitStrengh.Medium:
						return ho.soundHitIceM;
					case HitStrengh.Heavy:
						return ho.soundHitIceL;
				}
				break;
		}

		return null;

	}

	public virtual void AddCachePrefabs(List<ObjectPool.PrefabAndCount> cache) {
	}

	public virtual void Cleanup() {
	}

	public virtual string GetPlayerScoreName() {
		return "SCORE";
	}

	/// <summary>
	/// Kills minus falls can be negative: 2 kills and 3 falls show "-1".
	/// </summary>
	public virtual string GetPlayerScore(PlayerStatistics statistics) {
		return (statistics.playerStats.killCount - statistics.playerStats.fallCount).ToString();
	}
}
