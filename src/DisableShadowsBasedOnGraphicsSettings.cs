/*
 * Turns off shadows on the assigned Light at Awake when the game's advanced graphics settings
 * report shadow quality as disabled.
 */
using UnityEngine;

public class DisableShadowsBasedOnGraphicsSettings : MonoBehaviour
{
	public Light lightComponent;

	private void Reset()
	{
		lightComponent = GetComponent<Light>();
	}

	private void Awake()
	{
		if ((bool)EntryPoint.Instance && (bool)lightComponent && GameSettings.CurrentSettings.GraphicsSettings.advancedGraphicsSettings.GetShadowQuality() == ShadowQuality.Disable)
		{
			lightComponent.shadows = LightShadows.None;
		}
	}
}
