/*
 * Runs a stock-based elimination mode. Each possessed controller starts with the menu's stock
 * count, every fallout costs one life, and the match ends when only one team still has lives.
 * Eliminated teams score by elimination order and the winning team scores the total number of
 * teams.
 */
using System.Collections;
using System.Linq;

public class ClassicGameMode : BaseGameMode {

	public override IEnumerator Initialize() {
		// Hides the game timer when a UI manager exists, then waits for the base setup to finish.
		if (UIManager.Instance) {
			UIManager.Instance.uiGameplayManager.ToggleGameTimer(false);
		}

		yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
	}

	protected override void Controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character) {
		base.Controller_OnPossess(bcc, character);

		bcc.Lives = Singleton<MenuSelections>.Instance.StockCount;
	}

	protected override void Character_OnCharacterFallout(DamageReceiver d) {
		BrawlerCharacterController bcc = d as BrawlerCharacterController;
		bcc.Lives--;

		// Both counts are taken after the decrement. With 4 teams, the first team to run out sees
		// 3 alive and scores 1, and the third sees 1 alive and scores 3. The winner then scores 4.
		int total = GameplayController.Instance.CharacterControllers.Select(x => x.Player.PlayerSetup.TeamIndex).Distinct().Count();
		var teamsAlive = GameplayController.Instance.CharacterControllers.Where(x => x.Lives > 0).Select(x => x.Player.PlayerSetup.TeamIndex).Distinct().ToList();
		int alive = teamsAlive.Count();
		if (bcc.Lives == 0) {
			// score for team
			var characterControllers = GameplayController.Instance.CharacterControllers.Where(x => x.Player.PlayerSetup.TeamIndex == bcc.Player.PlayerSetup.TeamIndex);
			int teamMembersAlive = characterControllers.Where(x => x.Lives > 0).Count();
			if (teamMembersAlive == 0) {
				foreach (BrawlerCharacterController controller in characterControllers) {
					controller.SetScore(total - alive);
				}
			}

			// camera target removal
			GameplayController.Instance.ProCameraController.RemoveCameraTarget(bcc.Character.transform, GameplayController.GAMEPLAY_CONFIG.hitOptions.timeToRespawnCharacterAfterDeath);
		}

		// The GameplayEnded check keeps a later fallout from scoring the winner and ending the
		// match twice. No respawn is scheduled here.
		if (alive == 1) {
			if (!GameModeHandler.Instance.GameplayEnded) {
				// score for the team that won
				var characterControllers = GameplayController.Instance.CharacterControllers.Where(x => x.Player.PlayerSetup.TeamIndex == teamsAlive[0]);
				foreach (BrawlerCharacterController controller in characterControllers) {
					controller.SetScore(total);
				}

				EndGame();
			}
		} else {
			if (bcc.Lives > 0) {
				RespawnCharacterDelayed(bcc);
			}
		}
	}
}
