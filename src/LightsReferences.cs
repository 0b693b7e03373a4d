/*
 * Switches realtime lights on and off by activating or deactivating their GameObjects, either
 * every listed light or only the main one.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightsReferences : MonoBehaviour
{
	public Light mainRealtimeLight;

	public List<Light> allRealtimeLights = new List<Light>();

	public void EnableOnlyOneMainLight()
	{
		foreach (Light allRealtimeLight in allRealtimeLights)
		{
			allRealtimeLight.gameObject.SetActive(value: false);
		}
		// Activating the main light last keeps it on even when it is also in allRealtimeLights.
		mainRealtimeLight.gameObject.SetActive(value: true);
	}

	public void EnableAllRealtimeLights()
	{
		foreach (Light allRealtimeLight in allRealtimeLights)
		{
			allRealtimeLight.gameObject.SetActive(value: true);
		}
	}
}
