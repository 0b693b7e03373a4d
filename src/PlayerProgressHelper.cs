/*
 * Holds the player's progress object in memory and saves it as encrypted JSON through the
 * StorageHelper queue. It uses the same key rule as the preferences store: the debug key, then the
 * Steam ID. Load queues a read. A missing file, a failure or a null result leaves a new
 * PlayerProgressInfo that is saved right away. Save queues SaveNOW, which serializes under a lock
 * and writes on the storage thread.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public class PlayerProgressHelper {
	
	PlayerProgressInfo _playerProgress;
	public PlayerProgressInfo PlayerProgress{ get{ return _playerProgress; } }


	/// <summary>
	/// Without Steam the name is "PlayerProgress"; with it, the Steam ID plus "_p".
	/// </summary>
	public string GetFileName(int pUserId){
		string result = "PlayerProgress";
		if (SteamManager.Initialized) {
			result = Steamworks.SteamUser.GetSteamID() + "_p";
		}
		return result;
	}

	public void SetCustomPlayerProgress(PlayerProgressInfo ppInfo){
		lock(this){
			_playerProgress = ppInfo;
		}
	}

	public void SaveNOW(int pUserId){

		if(Singleton<MenuSelections>.Instance.MultiAccountSupport && pUserId == -1){
			Debug.LogError("Saving player progress for userId: " + pUserId + "!");
		}

		byte[] gameSettingsBytes = null;

		string settingsText = null;
		// Serializes under the lock, so SetCustomPlayerProgress cannot swap the object mid-write;
		// nothing is written while it is null.
		lock(this){
			if (_playerProgress == null) {
				return;
			}
			settingsText = JsonHelper.SerializeObject (_playerProgress, GameplayController.DEBUG.EncryptSave ? Formatting.None : Formatting.Indented);
		}

		gameSettingsBytes = System.Text.Encoding.UTF8.GetBytes (settingsText);

		// encrypt the data
		string key = null;
		if (!string.IsNullOrEmpty(GameplayController.DEBUG.customEncryptionKey)) {
			key = GameplayController.DEBUG.customEncryptionKey;
		}
		// in order to determine the encryption key we need to check if the player is logged in
		if (string.IsNullOrEmpty(key) && SteamManager.Initialized) {
			key = Steamworks.SteamUser.GetSteamID().ToString();
		}

		gameSettingsBytes = Cryptor.EncryptData (gameSettingsBytes, key);

		Singleton<StorageHelper>.Instance.WriteFileActual (pUserId, GetFileName(pUserId), gameSettingsBytes, gameSettingsBytes.Length, null, SaveType.PlayerProgress);

	}

	public void Load(int pUserId, Action callback){

		if(Singleton<MenuSelections>.Instance.MultiAccountSupport && pUserId == -1){
			Debug.LogError("Trying to load player progress for userId: " + pUserId);
		}


		Singleton<StorageHelper>.Instance.AddStorageOperation(()=>{
			// Set only after deserialization finishes, so a missing file and a thrown exception
			// both fall through to the reset below.
			bool loaded = false;
			try {
				byte[] data = StorageHelper.ReadFile (pUserId, GetFileName(pUserId), StorageHelper.PathType.PersistentDataPath, SaveType.PlayerProgress);
				if (data != null) {
					// try to decrypt the data
					byte[] decriptedData = data;
					string key = null;
					if (!string.IsNullOrEmpty(GameplayController.DEBUG.customEncryptionKey)) {
						key = GameplayController.DEBUG.customEncryptionKey;
					}
					// in order to determine the encryption key we need to check if the player is logged in
					if (string.IsNullOrEmpty(key) && SteamManager.Initialized) {
						key = Steamworks.SteamUser.GetSteamID().ToString();
					}

					decriptedData = Cryptor.DecryptData (data, key);

					string decriptedText = System.Text.Encoding.UTF8.GetString (decriptedData);

					lock(this){
						_playerProgress = JsonHelper.DeserializeObject<PlayerProgressInfo> (decriptedText);
						loaded = true;
					}
				} 
			} catch(Exception ex){
				Debug.LogError(ex);
			}

			// Also covers JSON that deserializes to null. The default progress is queued for
			// saving, so the next Load reads a file.
			if(!loaded || _playerProgress == null){
				lock(this){
					_playerProgress = new PlayerProgressInfo();
				}
				Save(pUserId);
			}

		}, StorageHelper.StorageOperationType.Read, "READ_PROGRESS", callback);
	}

	/// <summary>
	/// Named per user, so a save requested while one is still pending is dropped along with its
	/// callback.
	/// </summary>
	public void Save(int pUserId, Action callback = null){
		lock(this){
			if (_playerProgress == null) {
				return;
			}
		}
		Singleton<StorageHelper>.Instance.AddStorageOperation (()=>{
			SaveNOW(pUserId);
		}, StorageHelper.StorageOperationType.Write, "WRITE_PROGRESS_" + pUserId, callback);
	}
}
