/*
 * Deactivates its object on Awake unless the debug flag for placeholder UI is set.
 */
using UnityEngine;

public class PlaceholderUIContentsNotFinished : MonoBehaviour {

	public void Awake ()
	{
		if (!GameplayController.DEBUG.showPlaceholderUIs)
			gameObject.SetActive(false);
	}
}
