/*
 * Keeps a string-keyed preference dictionary in memory and saves it as encrypted JSON through the
 * StorageHelper queue. Load queues a read that decrypts the file and fills the cache. A missing
 * file gives a fresh dictionary that is saved at once, and a failure gives an empty one. The typed
 * Set, Get and Delete calls only touch the cache under a lock on this instance, and do nothing or
 * return the default until a dictionary exists. Save queues SaveNow, which serializes, encrypts
 * and writes the cache on the storage thread.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using UnityEngine.UI;

public class FilePrefs {

	//cache in memory the save dictionary
	Dictionary<string, object> _data = null;
	/// <summary>
	/// Returns the live dictionary itself, so callers can read or change it outside the lock.
	/// </summary>
	public Dictionary<string, object> Data{ get{ return _data; } }
	string _fileName = null;


	/// <summary>
	/// The name depends only on Steam: "FilePrefs" without it, the Steam ID plus "_c" with it;
	/// pUserId is not part of it.
	/// </summary>
	public string GetFileName(int pUserId){
		string result = "FilePrefs";
		if (SteamManager.Initialized) {
			result = Steamworks.SteamUser.GetSteamID() + "_c";
		}
		return result;
	}

	/// <summary>
	/// Matches only the exact argument "-reset_settings"; it deletes all Unity PlayerPrefs and
	/// empties the cache, so later reads return their defaults.
	/// </summary>
	public void CheckForResetSettingsCmgArg(){
		string[] args = Environment.GetCommandLineArgs();
		int argIndex = System.Array.IndexOf (args, "-reset_settings");
		if (argIndex > -1) {
			Debug.Log ("-reset_settings found: Deleting all player prefs.");
			PlayerPrefs.DeleteAll ();
			_data.Clear ();
		}
	}

	public void Load(int pUserId, Action LoadingCompleted){
		
		if(Singleton<MenuSelections>.Instance.MultiAccountSupport && pUserId == -1){
			Debug.LogError("Trying to load player prefs for userId: " + pUserId);
		}

		// The body runs later on the storage thread. Because the operation is named, a second Load
		// issued while one is still pending is dropped together with its LoadingCompleted.
		Singleton<StorageHelper>.Instance.AddStorageOperation(()=>{
			try {
				byte[] data = StorageHelper.ReadFile (pUserId, GetFileName(pUserId), StorageHelper.PathType.PersistentDataPath, SaveType.FilePrefs);
				if (data != null) {
					// try to decrypt the data
					byte[] decriptedData = data;
					string key = null;
					// Key rule: a non-empty debug key wins, then the Steam ID when Steam is up,
					// otherwise null; SaveNow uses the same rule, so both sides resolve the same
					// key.
					if (!string.IsNullOrEmpty(GameplayController.DEBUG.customEncryptionKey)) {
						key = GameplayController.DEBUG.customEncryptionKey;
					}
					// in order to determine the encryption key we need to check if the player is logged in before trying to decrypt the data
					if (string.IsNullOrEmpty(key) && SteamManager.Initialized) {
						key = Steamworks.SteamUser.GetSteamID().ToString();
					} 

					decriptedData = Cryptor.DecryptData (data, key);
					string decriptedText = System.Text.Encoding.UTF8.GetString (decriptedData);

					lock(this){
						_data = JsonHelper.DeserializeObject<Dictionary<string, object>> (decriptedText);
					}
				} else {
					lock(this){
						// The empty dictionary is then written by Save, which queues a separate
						// write.
						_data = new Dictionary<string, object>(50);
					}
					Save(pUserId);
				}
			} catch (Exception ex){
				// A wrong key or malformed JSON ends here with an empty cache that is only logged;
				// this path queues no save.
				lock(this){
					_data = new Dictionary<string, object>(50);
				}
                Debug.LogError(ex.Message + " trace: " + ex.StackTrace);
            }
		}, StorageHelper.StorageOperationType.Read, "READING_PREFS", LoadingCompleted);
	}

	/// <summary>
	/// Swaps in the caller's dictionary by reference, so later Set calls change that same object.
	/// </summary>
	public void SetCustomPrefs(Dictionary<string, object> data){
		lock(this){
			this._data = data;
		}
	}

	/// <summary>
	/// The name "WRITE_PREFS_" plus the user id collapses repeated saves while one is pending.
	/// SaveNow checks for null again under the lock, because the cache may change before the
	/// storage thread runs it.
	/// </summary>
	public void Save(int pUserId, Action onSaveCompleted = null){
		lock(this){
			if (_data == null) {
				return;
			}
		}
		if (Singleton<StorageHelper>.Instance) {
			Singleton<StorageHelper>.Instance.AddStorageOperation (() => {
				SaveNow (pUserId);
			}, StorageHelper.StorageOperationType.Write, "WRITE_PREFS_" + pUserId, onSaveCompleted);
		}
	}

	// the actual save procedure
	public void SaveNow(int pUserId){

		if(Singleton<MenuSelections>.Instance.MultiAccountSupport && pUserId == -1){
			Debug.LogError("Saving player prefs for userId: " + pUserId + "!");
		}

		byte[] settingsBytes = null;
		string text = null;
		// Only serialization holds the lock, so Set calls cannot change the dictionary mid-write.
		// JSON is compact when EncryptSave is on and indented otherwise.
		lock(this){
			if (_data == null) {
				return;
			}
			text = JsonHelper.SerializeObject (_data, GameplayController.DEBUG.EncryptSave ? Formatting.None : Formatting.Indented);
		}

		settingsBytes = System.Text.Encoding.UTF8.GetBytes (text);

		// encrypt the data
		string key = null;
		if (!string.IsNullOrEmpty(GameplayController.DEBUG.customEncryptionKey)) {
			key = GameplayController.DEBUG.customEncryptionKey;
		}
		// in order to determine the encryption key we need to check if the player is logged in
		if (string.IsNullOrEmpty(key) && SteamManager.Initialized) {
			key = Steamworks.SteamUser.GetSteamID().ToString();
		}

		settingsBytes = Cryptor.EncryptData (settingsBytes, key);

		// Writes straight to disk on the calling thread, which is the storage thread when reached
		// through Save.
		Singleton<StorageHelper>.Instance.WriteFileActual (pUserId, GetFileName(pUserId), settingsBytes, settingsBytes.Length, null, SaveType.PlayerProgress);
	}

	/// <summary>
	/// Inserts or overwrites; a call made before the cache exists is ignored.
	/// </summary>
	public void SetInt(string key, int value){
		if (_data == null) {
			return;
		}
		lock(this){
			if (_data.ContainsKey (key)) {
				_data [key] = value;
			} else {
				_data.Add (key, value);
			}
		}
	}

	public void SetFloat(string key, float value){
		if (_data == null) {
			return;
		}
		lock(this){
			if (_data.ContainsKey (key)) {
				_data [key] = value;
			} else {
				_data.Add (key, value);
			}
		}
	}

	public void SetString(string key, string value){
		if (_data == null) {
			return;
		}
		lock(this){
			if (_data.ContainsKey (key)) {
				_data [key] = value;
			} else {
				_data.Add (key, value);
			}
		}
	}

	/// <summary>
	/// Convert.ToInt32 accepts any convertible stored value, so a long 42 or the string "42" both
	/// give 42; a value that cannot convert throws.
	/// </summary>
	public int GetInt(string key, int defaultValue){
		if (_data == null) {
			return defaultValue;
		}
		lock(this){
			if (_data.ContainsKey (key)) {
				return System.Convert.ToInt32(_data [key]);
			} else {
				return defaultValue;
			}
		}
	}

	public float GetFloat(string key, float defaultValue){
		if (_data == null) {
			return defaultValue;
		}
		lock(this){
			if (_data.ContainsKey (key)) {
				return System.Convert.ToSingle(_data [key]);
			} else {
				return defaultValue;
			}
		}
	}

	public string GetString(string key, string defaultValue){
		if (_data == null) {
			return defaultValue;
		}
		lock(this){
			if (_data.ContainsKey (key)) {
				return System.Convert.ToString(_data [key]);
			} else {
				return defaultValue;
			}
		}
	}

	// helpers for generic calling methods
	public object GetValue(string key, object defaultValue){
		// Dispatches on the runtime type of defaultValue, so it must not be null. Bools are read
		// as ints, where any nonzero value gives true. Other types return null without reading.
		Type t = defaultValue.GetType ();
		if (t == typeof(string)) {
			return GetString (key, (string)defaultValue);
		}
		if (t == typeof(int)) {
			return GetInt (key, (int)defaultValue);
		}
		if (t == typeof(float)) {
			return GetFloat (key, (float)defaultValue);
		}
		if (t == typeof(bool)) {
			return System.Convert.ToBoolean(GetInt (key, System.Convert.ToInt32(defaultValue)));
		}
		return null;
	}

	// helpers for generic calling methods
	public void SetValue (string key, object value){
		// Mirrors GetValue: true is stored as 1 and false as 0, and values of other types are
		// ignored.
		Type t = value.GetType ();
		if (t == typeof(string)) {
			SetString (key, (string)value);
		} else if (t == typeof(int)) {
			SetInt(key, (int)value);
		} else if (t == typeof(float)) {
			SetFloat(key, (float)value);
		} else if (t == typeof(bool)) {
			SetInt(key, System.Convert.ToInt32(value));
		}
	}

	public void DeleteValue (string key){
		if (_data == null) {
			return;
		}
		lock(this){
			if (_data.ContainsKey (key)) {
				_data.Remove (key);
			}
		}
	}
}
