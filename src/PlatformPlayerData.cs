/*
 * Keeps the state of one local player: the Rewired input player, file-backed prefs, the progress
 * helper and the online account id. It also moves progress between local storage and the backend.
 * Saves go through the helpers keyed by localPlatformUId, and progress is not saved while a match
 * is in the Playing state. Loading from the server replaces or merges local progress and may
 * upload local data straight back. IsLoadingOnlineProgressFor and IsUploadingLocalProgressFor
 * record the account a request was sent for, so a second request for the same account is refused
 * and a response is only acted on while that account is still current. The achievement methods
 * edit the progress dictionary, then either save locally or push the changed entry online through
 * OnlineHelper, depending on the UseLocalPlayerProgress flag.
 */
using BeldeTec.Core;
using Newtonsoft.Json;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of information and utilities relevant to a specific platform/player. 
/// </summary>
public class PlatformPlayerData 
{
	public PlayerProgressHelper playerProgressHelper;
	public FilePrefs prefs;
	public GameSettings gameSettings;

	/// <summary>
	/// Writes the backing field directly; the Rewired player itself is looked up lazily on the
	/// first read of RewiredPlayer.
	/// </summary>
	public PlatformPlayerData(int rewiredPID)
	{
		prefs = new FilePrefs();
		playerProgressHelper = new PlayerProgressHelper();
		rewiredPlayerId = rewiredPID;
	}

	public bool HasEnteredMatch { get; set; }

	private Rewired.Player _rewiredPlayer;
	private int rewiredPlayerId = -1;
	public int RewiredPlayerId
	{
		get
		{
			return rewiredPlayerId;
		}
		set
		{
			// Changing the id drops the cached Rewired.Player so the next read of RewiredPlayer
			// fetches the new one; assigning the same id keeps the cache.
			if (rewiredPlayerId != value) 
			{
				rewiredPlayerId = value;
				_rewiredPlayer = null;
			}
		}
	}
	/// <summary>
	/// The rewired interface to the player assigned to this PlatformPlayerData
	/// </summary>
	public Rewired.Player RewiredPlayer
	{
		get
		{
 			// Returns null while the id is negative or Rewired has no players yet, and retries the
 			// lookup on every read until it succeeds.
 			if (_rewiredPlayer == null && rewiredPlayerId >= 0 && ReInput.players != null)
			{
				_rewiredPlayer = ReInput.players.GetPlayer(rewiredPlayerId);
			}
			return _rewiredPlayer;
		}
	}

	/// <summary>
	/// Reference to the platform specific identifier for local player (logged in user).
	/// </summary>
	private ulong _onlinePlayerId = 0;

	public ulong OnlinePlayerID
	{
		get { return _onlinePlayerId; }
		set
		{
			// A new id recomputes the string form and clears ProgressLoadedFromServer, so the new
			// account has to load again; assigning the same value does nothing, so
			// OnlinePlayerIDString stays null until a different id is first set.
			if (value != _onlinePlayerId)
			{
				_onlinePlayerId = value;
				OnlinePlayerIDString = NordevexTools.PlayerIdToString(_onlinePlayerId);
				ProgressLoadedFromServer = false;
			}
		}
	}

	public string OnlinePlayerIDString { get; private set; }

	public bool allDataLoaded;
	public bool prefsLoaded;
	public bool progressLoaded;
	public bool serverProgressLoaded;
	
	/// <summary>
	/// Each holds the id string that a request is in flight for, and is null when idle.
	/// </summary>
	public string IsLoadingOnlineProgressFor { get; private set; }
	public string IsUploadingLocalProgressFor { get; private set; }


	public bool ProgressLoadedFromServer { get; set; }
	
	public int localPlatformUId = -1;

	public void SaveProgress(bool async = true, System.Action onAsyncSaveCompleted = null)
	{
		// The early return also skips onAsyncSaveCompleted, so a caller waiting on it gets no call
		// while gameplay is Playing.
		if (GameplayController.Instance && GameplayController.Instance.State == GameplayState.Playing) return;

		if (async)
		{
			playerProgressHelper.Save(localPlatformUId, onAsyncSaveCompleted);
		}
		else
		{
			playerProgressHelper.SaveNOW(localPlatformUId);
		}
	}

	public void SavePrefs(bool async = true, System.Action onAsyncSaveCompleted = null)
	{
		if (async)
		{
			prefs.Save(localPlatformUId, onAsyncSaveCompleted);
		}
		else
		{
			prefs.SaveNow(localPlatformUId);
		}
	}

	public void LoadProgressFromServer(Action<bool, PlatformPlayerData> callback)
	{
		// Fails at once when a load for this same account is already running, the backend API is
		// unavailable, or no online id is set.
		if (IsLoadingOnlineProgressFor == OnlinePlayerIDString || !BeldeTecApi.IsAvailable || OnlinePlayerID == 0 )
		{
			callback.InvokeSafe(false, this); 
			return;
		}

		// Without multi-account support, only the main player's data may load online progress.
		if (!Singleton<MenuSelections>.Instance.MultiAccountSupport && Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData != this)
		{
			Debug.LogError("Not allowed to load progress for other players than Main Player on this platform!");
			callback.InvokeSafe(false, this);
			return;
		}

		var reqLoadProgress = new BeldeTecRequest("GetPlayerProgressRequest");
		reqLoadProgress.AddString("pId", OnlinePlayerIDString);

		// The marker is set before sending, so a repeat call during the request is refused by the
		// first guard.
		IsLoadingOnlineProgressFor = OnlinePlayerIDString;
		reqLoadProgress.Send(
			(response) =>
			{
				// Acts only if the id was cleared or still matches the id the request was sent
				// for, so a reply for an earlier account does not overwrite the current one.
				if (string.IsNullOrEmpty(OnlinePlayerIDString) || OnlinePlayerIDString == IsLoadingOnlineProgressFor)
				{
					IsLoadingOnlineProgressFor = null;
					// If the id was cleared meanwhile, the reply is dropped and no callback fires.
					if (string.IsNullOrEmpty(OnlinePlayerIDString))
						return;

					var progress = response.GetAsString("data");

					// A null "data" field leaves local progress untouched and the callback fires
					// with false.
					if( progress != null )
					{
						var justLoadedProgress = JsonHelper.DeserializeObject<PlayerProgressInfo>(progress);
						// Local-progress mode merges server data instead of replacing it: online
						// stats and daily data are taken, and items are unioned; for example,
						// local [1,2] and server [2,3] give [1,2,3].
						if (GameplayController.DEBUG.UseLocalPlayerProgress )
						{
							playerProgressHelper.PlayerProgress.OnlineStats = justLoadedProgress.OnlineStats;
							playerProgressHelper.PlayerProgress.Daily = justLoadedProgress.Daily;
							if (justLoadedProgress.items != null)
							{
								for (int i = 0, iLen = justLoadedProgress.items.Count; i < iLen; i++)
								{
									var itemId = justLoadedProgress.items[i];
									if (playerProgressHelper.PlayerProgress.items.IndexOf(itemId) == -1)
									{
										playerProgressHelper.PlayerProgress.items.Add(itemId);
									}
								}
							}
							// Sends the merged local data back right away.
							UploadLocalProgressToServer(0);
						}
						else
						{
							// In server mode the server copy replaces local progress, but the
							// previous local stats are kept aside first.
							LocalStats oldLocalStats = null;
							if (playerProgressHelper.PlayerProgress != null)
							{
								oldLocalStats = playerProgressHelper.PlayerProgress.LocalStats;
							}
							playerProgressHelper.SetCustomPlayerProgress(justLoadedProgress);
							
							if (oldLocalStats != null)
							{
								if (playerProgressHelper.PlayerProgress.LocalStats == null)
								{
									playerProgressHelper.PlayerProgress.LocalStats = oldLocalStats;
								}
								else if (oldLocalStats.Version > playerProgressHelper.PlayerProgress.LocalStats.Version)
								{
									// Local stats with a higher Version win; for example, local
									// Version 5 against server Version 3 keeps the local stats and
									// uploads them.
									playerProgressHelper.PlayerProgress.LocalStats = oldLocalStats;
									UploadLocalProgressToServer(0);
								}
							}
						}

						// Saves the result asynchronously (unless a match is Playing), marks the
						// load as done and reports success.
						SaveProgress(true, null);
						ProgressLoadedFromServer = true;

						callback.InvokeSafe(true, this);
					}
					else
					{
						callback.InvokeSafe(false, this);
					}
				}
			},
			(response) =>
			{
				// The failure path uses the same stale check and reports false only while an id is
				// still set.
				if (string.IsNullOrEmpty(OnlinePlayerIDString) || OnlinePlayerIDString == IsLoadingOnlineProgressFor)
				{
					IsLoadingOnlineProgressFor = null;
					if (!string.IsNullOrEmpty(OnlinePlayerIDString))
						callback.InvokeSafe(false, this);
				}
			}
		);
	}

	/// <summary>
	/// Runs as a coroutine on the MenuSelections object, because this class is not a MonoBehaviour;
	/// if that object is disabled or destroyed, pending uploads stop.
	/// </summary>
	public void UploadLocalProgressToServer(float delay)
	{
		Singleton<MenuSelections>.Instance.StartCoroutine(UploadLocalProgressCo(delay));
	}

	private IEnumerator UploadLocalProgressCo(float delay)
	{
		// The delay uses real time, so it ignores Time.timeScale; with zero delay the rest runs
		// inside the StartCoroutine call.
		if (delay > 0)
		{
			yield return new WaitForSecondsRealtime(delay);
		}

		// Checked after the delay, so a duplicate upload for the same account, an unavailable API
		// or a cleared id cancels the send.
		if (IsUploadingLocalProgressFor == OnlinePlayerIDString || !BeldeTecApi.IsAvailable || string.IsNullOrEmpty(OnlinePlayerIDString))
		{
			yield break;
		}

		if (GameplayController.DEBUG.UseLocalPlayerProgress)
		{
			// Local-progress mode uploads only the items, characters, equipped avatar and mastery
			// title.
			var progressData = new OtherPlayerProgressInfo
			{
				items = playerProgressHelper.PlayerProgress.items,
				characters = playerProgressHelper.PlayerProgress.characters,
				equippedAvatar = playerProgressHelper.PlayerProgress.equippedAvatar,
				equippedMasteryTitle = playerProgressHelper.PlayerProgress.equippedMasteryTitle,
			};

			var uploadProgress = new BeldeTecRequest("UploadLocalProgressRequest");
			uploadProgress.AddString("progress", JsonHelper.SerializeObject(progressData));

			IsUploadingLocalProgressFor = OnlinePlayerIDString;
			uploadProgress.Send(
				(res) =>
				{
					// Both handlers clear the marker only if it still belongs to the current
					// account.
					if (string.IsNullOrEmpty(OnlinePlayerIDString) || OnlinePlayerIDString == IsUploadingLocalProgressFor)
					{
						IsUploadingLocalProgressFor = null;
					}
				},
				(res) =>
				{
					if (string.IsNullOrEmpty(OnlinePlayerIDString) || OnlinePlayerIDString == IsUploadingLocalProgressFor)
					{
						IsUploadingLocalProgressFor = null;
					}
				}
			);
		}
		else
		{
        	// Server mode uploads only the local stats, tagged with the player id.
        	IsUploadingLocalProgressFor = OnlinePlayerIDString;
			BeldeTecRequest reqUploadStats = new BeldeTecRequest("UploadLocalStatsRequest");
			reqUploadStats.AddString("pId", OnlinePlayerIDString);
			reqUploadStats.AddString("localStats", JsonHelper.SerializeObject(playerProgressHelper.PlayerProgress.LocalStats));

			reqUploadStats.Send(
				(res)=>
				{
					if (string.IsNullOrEmpty(OnlinePlayerIDString) || OnlinePlayerIDString == IsUploadingLocalProgressFor)
					{
						IsUploadingLocalProgressFor = null;
					}
				},
				(res)=>
				{
					if (string.IsNullOrEmpty(OnlinePlayerIDString) || OnlinePlayerIDString == IsUploadingLocalProgressFor)
					{
						IsUploadingLocalProgressFor = null;
					}
				}
			);
		}
	}

	public int GetAchievementProgress(string achievementId)
	{
	    // The getters return 0 or false when the helper, the progress or the entry is missing.
	    if (playerProgressHelper != null && playerProgressHelper.PlayerProgress != null &&
	        playerProgressHelper.PlayerProgress.Achievements.TryGetValue(achievementId, out var achData))
	    {
	        return achData.progress;
        }
	    return 0;
	}
	
	public bool GetAchievementCompleted(string achievementId)
	{
		if (playerProgressHelper != null && playerProgressHelper.PlayerProgress != null &&
		    playerProgressHelper.PlayerProgress.Achievements.TryGetValue(achievementId, out AchievementData achData))
		{
			return achData.completed;
		}
		return false;
	}

	public bool GetAchievementClaimed(string achievementId)
	{
		if (playerProgressHelper != null && playerProgressHelper.PlayerProgress != null && 
		    playerProgressHelper.PlayerProgress.Achievements.TryGetValue(achievementId, out AchievementData achData))
		{
			return achData.claimed;
		}
		return false;
	}

	/// <summary>
	/// Marks achievement as completed
	/// </summary>
	/// <param name="achievementId">id of achievement to complete</param>
	public bool SetAchievementCompleted(string achievementId, int totalProgressCount)
	{
		// Unlike the getters, the setters expect PlayerProgress to be non-null.
		if (playerProgressHelper.PlayerProgress.Achievements.TryGetValue(achievementId, out AchievementData achData))
		{
			// Returns false only when already completed; otherwise progress is overwritten with
			// totalProgressCount, even if that is lower.
			if (achData.completed) return false;
			achData.progress = totalProgressCount;
			achData.completed = true;
		}
		else
		{
			achData = new AchievementData
			{
				completed = true,
				progress = totalProgressCount
			};

			playerProgressHelper.PlayerProgress.Achievements.Add(achievementId, achData);
		}

		// Saves locally in local-progress mode or when no online id is set; otherwise only the
		// online update is sent from here.
		if (GameplayController.DEBUG.UseLocalPlayerProgress || OnlinePlayerID == 0)
		{
			SaveProgress();
		}
		else
		{
			OnlineHelper onlineHelper = Singleton<OnlineHelper>.Instance;
			onlineHelper.UpdateAchievement(OnlinePlayerIDString, achievementId, achData);
		}
		return true;
	}

	/// <summary>
	/// Marks achievement as claimed (awarded additional reward after completion)
	/// </summary>
	/// <param name="achievementId">id of achievement to claim</param>
	/// <param name="callback">callback is invoked after the update command has completed, and is the 
	/// success state. If the update fails the claimed state is reverted.</param>
	public void SetAchievementClaimed(string achievementId, System.Action<bool, List<ServerRewardItem>> callback = null)
	{
		// The claim is set locally first and reverted on server failure or when no online id is set.
		// The callback is not invoked when the id was already claimed, or in local mode.
		if (playerProgressHelper.PlayerProgress.Achievements.TryGetValue(achievementId, out AchievementData achData))
		{
			if (achData.claimed) return;
			achData.claimed = true;
		}
		else
		{
			achData = new AchievementData
			{
				claimed = true
			};

			playerProgressHelper.PlayerProgress.Achievements.Add(achievementId, achData);
		}

		if (GameplayController.DEBUG.UseLocalPlayerProgress)
		{
			SaveProgress();
		}
		else if (OnlinePlayerID > 0)
		{
			OnlineHelper onlineHelper = Singleton<OnlineHelper>.Instance;
			onlineHelper.UpdateAchievement(OnlinePlayerIDString, achievementId, achData, (success, rewards) =>
			{
				if (!success)
				{
					// A failed server update reverts the claim and saves that revert before the
					// callback runs.
					achData.claimed = false;
					SaveProgress();
				}
				callback.InvokeSafe(success, rewards);
			});
		}
		else
		{
			// With no online id the claim is undone at once and the callback gets false and null
			// rewards.
			achData.claimed = false;
			callback.InvokeSafe(false, null);
		}
	}

	/// <summary>
	/// Update progress on achievement. Progress will not be updated if already completed, or if 
	/// the progress that is to be set is not higher than the current progress.
	/// </summary>
	/// <param name="achievementId">id of achievement to progress</param>
	/// <param name="progress">new progress value. Progress value will not be set if it is not 
	/// greater than the currently recorded progress</param>
	public bool SetAchievementProgress(string achievementId, int progress)
	{
		if (playerProgressHelper.PlayerProgress.Achievements.TryGetValue(achievementId, out AchievementData achData))
		{
			// With stored progress 5, a value of 5 returns false and 7 is recorded; a completed
			// entry keeps its old value, yet the method still saves or sends it and returns true.
			if (progress <= achData.progress) return false;
			if (!achData.completed) achData.progress = progress;
		}
		else
		{
			achData = new AchievementData {progress = progress};
			playerProgressHelper.PlayerProgress.Achievements.Add(achievementId, achData);
		}

		// With no online id and local mode off, nothing is saved or sent.
		if (GameplayController.DEBUG.UseLocalPlayerProgress)
		{
			SaveProgress();
		}
		else if (OnlinePlayerID > 0)
		{
			OnlineHelper onlineHelper = Singleton<OnlineHelper>.Instance;
			onlineHelper.UpdateAchievement(OnlinePlayerIDString, achievementId, achData);
		}
		return true;
	}
}
