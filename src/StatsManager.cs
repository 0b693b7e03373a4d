/*
 * Updates saved player statistics when a match ends, and reads or writes the main player's daily
 * objectives. An online quick or ranked win with less than 10 total damage taken increments a
 * counter. Offline matches count couch play, either for each human player or for the main player
 * only. They also credit the winner when no human on another team has a larger placement number.
 * The objective helpers look up an entry by the objective's index and accept it only when its id
 * also matches; changes are then sent through the online helper or saved locally.
 */
using System;

public static class StatsManager
{
	public static void MatchEnded(bool online, MultiplayerGameType gameType)
	{
		if (online)
		{
			// matchmaking game complete
			var player = GameModeHandler.Instance.GetPlayer(Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex);

			if (gameType == MultiplayerGameType.QuickMatch || gameType == MultiplayerGameType.RankedMatch)
			{
				// A placement of 1 counts as the win.
				if (player.controller.statistics.playerStats.placement == 1)
				{
					//won a game with less than 10% damage

					if (player.controller.statistics.playerStats.totalDamageTaken < 10)
					{
						player.PlayerSetup.PlayerProgress.LocalStats.Win1v1less10percentCount++;

						player.PlayerSetup.platformData.SaveProgress(true);
					}
				}
			}
		}
		else
		{
			// The first pass counts human-controlled characters and remembers the last human with
			// placement 1 as the winner.
			int localHumanPlayers = 0;

			BrawlerCharacterController winner = null;
			
			int count = GameplayController.Instance.CharacterControllers.Count;

			for (int i = 0; i < count; i++)
			{
				var bcc = GameplayController.Instance.CharacterControllers[i];

				if (bcc.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
				{
					if (bcc.statistics.playerStats.placement == 1)
					{
						//player won
						winner = bcc;
					}

					localHumanPlayers++;
				}
			}

			// With multi-account support, each human's own progress is updated and saved;
			// otherwise only the main player's record is updated, once. More than one local human
			// counts as couch play, and a single human counts as play against AIs.
			if (Singleton<MenuSelections>.Instance.MultiAccountSupport)
			{
				int controllerCount = GameplayController.Instance.CharacterControllers.Count;

				for (int i = 0; i < controllerCount; i++)
				{
					var bcc = GameplayController.Instance.CharacterControllers[i];

					if (bcc.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
					{
						if(localHumanPlayers > 1)
						{
							bcc.Player.PlayerSetup.PlayerProgress.LocalStats.CouchPlayCount++;
						}
						else
						{
							bcc.Player.PlayerSetup.PlayerProgress.LocalStats.CouchPlayAgainstAIs++;
						}
						
						bcc.Player.PlayerSetup.platformData.SaveProgress(true);
					}
				}
			}
			else
			{
				if(localHumanPlayers > 1)
				{
					Singleton<MenuSelections>.Instance.MainPlayerSetup.PlayerProgress.LocalStats.CouchPlayCount++;
				}
				else
				{
					Singleton<MenuSelections>.Instance.MainPlayerSetup.PlayerProgress.LocalStats.CouchPlayAgainstAIs++;
				}
				
				Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.SaveProgress(true);
			}

			// Compares the winner with every character on a different team. For example, winner
			// placement 1 and a human opponent with placement 2 sets nordevexMatch to false. The
			// counter is therefore incremented only when opponents on other teams are AIs or
			// humans whose placement is not larger than the winner's.
			if (winner != null)
			{
				var playerTeamIndex = winner.Player.PlayerSetup.TeamIndex;

				var nordevexMatch = true;

				for (int i = 0; i < count; i++)
				{
					var bcc = GameplayController.Instance.CharacterControllers[i];

					if (winner != bcc && bcc.Player.PlayerSetup.TeamIndex != playerTeamIndex)
					{
						if (bcc.statistics.playerStats.placement > winner.statistics.playerStats.placement && bcc.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
						{
							nordevexMatch = false;
						}
					}
				}

				if (nordevexMatch)
				{
					//Player won against the rest without any help
					winner.Player.PlayerSetup.PlayerProgress.LocalStats.WinAgainstAICount++;
				}
			}
		}
	}

	private static ObjectiveData GetObjective(ObjectiveBase obj)
	{
		ObjectiveData objective = null;

		var dailyObjectives = Singleton<MenuSelections>.Instance.MainPlayerSetup.PlayerProgress.Daily.Objectives;

		// An out-of-range index, or an entry whose id differs, yields null rather than a different
		// objective.
		if (obj.index >= 0 && obj.index < dailyObjectives.Count)
		{
			objective = dailyObjectives[obj.index];

			if (objective.id == obj.ID)
			{
				return objective;
			}
		}

		return null;
	}

	public static bool GetObjectiveCompleted(ObjectiveBase obj)
	{
		var objective = GetObjective(obj);

		if (objective != null)
		{
			return objective.completed;
		}

		return false;
	}

	public static bool GetObjectiveClaimed(ObjectiveBase obj)
	{
		var objective = GetObjective(obj);
		
		if (objective != null)
		{
			return objective.claimed;
		}
		
		return false;
	}

	public static int GetObjectiveProgress(ObjectiveBase obj)
	{
		var objective = GetObjective(obj);

		if (objective != null)
		{
			return objective.progress;
		}

		return 0;
	}

	public static void SetObjectiveCompleted(ObjectiveBase obj)
	{
		var objective = GetObjective(obj);

		if (objective != null)
		{
			// An objective that is already completed is left unchanged. Completion forces progress
			// up to the total.
			if (!objective.completed)
			{
				objective.progress = obj.TotalProgressCount;
				objective.completed = true;

				Singleton<OnlineHelper>.Instance.UpdateObjective(obj.index, objective);
			}
		}
		else
		{
			UnityEngine.Debug.LogError("Objective " + obj.index + " with id: " + obj.ID + " not found in objectives list!");
		}
	}

	public static void SetObjectiveClaimed(ObjectiveBase obj, Action<bool, System.Collections.Generic.List<ServerRewardItem>> callback = null)
	{
		var objective = GetObjective(obj);
		
		if (objective != null)
		{
			// The claimed flag is set before the server call. On failure it is reverted and saved
			// locally, and only then does the callback receive the result.
			if (!objective.claimed)
			{
				objective.claimed = true;
				
				Singleton<OnlineHelper>.Instance.UpdateObjective(obj.index, objective, (success, rewards) =>
				{
                    if(!success)
                    {
                        objective.claimed = false;

                        Singleton<MenuSelections>.Instance.SaveMainPlayerProgress(true);
                    }
                    
                    if (callback != null)
                    {
                        callback(success, rewards);
                    }
                });
			}
		}
		else
		{
			UnityEngine.Debug.LogError("Objective " + obj.index + " with id: " + obj.ID + " not found in objectives list!");
		}
	}

	public static void SetObjectiveProgress(ObjectiveBase obj, int progress)
	{
		var objective = GetObjective(obj);

		if (objective != null)
		{
			// Progress only moves forward and stops changing once the objective is completed; for
			// example, stored 3 and new 2 does nothing. The debug flag selects a local save
			// instead of the server update.
			if (progress > objective.progress && !objective.completed)
			{
				objective.progress = progress;

				if (GameplayController.DEBUG.UseLocalPlayerProgress)
				{
					Singleton<MenuSelections>.Instance.SaveMainPlayerProgress(true);
				}
				else
				{
					Singleton<OnlineHelper>.Instance.UpdateObjective(obj.index, objective);
				}
			}
		}
		else
		{
			UnityEngine.Debug.LogError("Objective " + obj.index + " with id: " + obj.ID + " not found in objectives list!");
		}
	}
}
