/*
 * Plays the assigned Animation when the configured key is pressed; CameraShake is a public hook
 * that shakes the camera using the first preset.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class PlayAnimationOnKeyPress : MonoBehaviour 
{
	public Animation animationComp;
	public KeyCode key;
	public ProCamera2DShake cameraShake;
	
	void Update () 
	{
		if(Input.GetKeyDown(key))
		{
			animationComp.Play();
		}
	}

	public void CameraShake()
	{
		cameraShake.ShakeUsingPreset(0);
	}
}
