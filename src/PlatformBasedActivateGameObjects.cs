/*
 * Sets each listed GameObject active or inactive on Awake from its activeOnPC flag, logging an
 * error for entries that are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformBasedActivateGameObjects : MonoBehaviour
{
	[System.Serializable]
	public class PlatformDeactivationSettings
	{
		public GameObject GO;
		public bool activeOnPC;
		public bool activeOnXbox;
		public bool activeOnXboxOneX;
		public bool activeOnPS4;
		public bool activeOnSwitch;
		public bool activeOnEditor;
	}

	public List<PlatformDeactivationSettings> GameObjectsList = new List<PlatformDeactivationSettings>();

	void Remove (int index)
	{
		GameObjectsList.RemoveAt (index);
	}

	void AddNew ()
	{
		GameObjectsList.Add(new PlatformDeactivationSettings());
	}

	void Awake ()
	{
		// Count is read once, so the list must not change during the loop.
		for (int i = 0, n = GameObjectsList.Count; i < n; i++)
		{
			var platformSettings = GameObjectsList[i];

			if (platformSettings != null && platformSettings.GO)
			{
				platformSettings.GO.SetActive(platformSettings.activeOnPC);
			}
			else
			{
				// A missing entry or GameObject is logged with this object as context, and the
				// loop moves on to the next entry.
				Debug.LogError ("WARNING: tried to platform deactivate a missing reference", this.gameObject);
			}
		}
	}
}
