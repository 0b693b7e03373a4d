/*
 * Drives the gameplay camera from a pair of animated transforms, then hands it back.
 * StoreOriginalCameraPos must run first: it records the ProCamera2D, its pose and its focal
 * length, which both UpdateCamera and the release coroutine use. UpdateCamera pulls the camera
 * toward posTransform while facing lookTransform. ReleaseSelfDestruct fades back to the stored
 * pose over fadeOutLength, releases the camera and destroys this object.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CameraAnimation : MonoBehaviour
{
	public Animation anim;
	public Transform posTransform;
	public Transform lookTransform;
	public bool overrideDOF;

	private float releaseTimer;
	private float fadeInLength;
	private float fadeOutLength;
	private float overrideFocalDistance;
	private ProCamera2D gameplayCamera;
	private Vector3 camOriginalPos;
	private Quaternion camOriginalRotation;
	private float camOriginalFocalDistance;

	public void StartCameraAnim(string animName, float fadeInLength, float fadeOutLength, float overrideFocalDistance)
	{
		this.fadeInLength = fadeInLength;
		this.fadeOutLength = fadeOutLength;
		this.overrideFocalDistance = overrideFocalDistance;
		// A null name plays the Animation's default clip, as the second overload does.
		if(animName != null)
		{
			anim.Play(animName);
		}
		else anim.Play();
	}

	public void StartCameraAnim(float fadeInLength, float fadeOutLength, float overrideFocalDistance)
	{
		this.fadeInLength = fadeInLength;
		this.fadeOutLength = fadeOutLength;
		this.overrideFocalDistance = overrideFocalDistance;
		anim.Play();
	}

	public void UpdateCamera(float animTime)
	{
		//Position gets updated by animation system, now we just interpolate our camera to the animations position

		//Position
		FadeCamera(animTime, this.fadeInLength, this.posTransform.position, Quaternion.LookRotation((this.lookTransform.position - this.posTransform.position).normalized), this.overrideDOF, this.overrideFocalDistance);
	}

	//Interpolate from current camera position to our animations position
	private void FadeCamera(float fadeTime, float fadeLength, Vector3 targetPosition, Quaternion targetLocalRotation, bool overrideDOF, float targetDOF)
	{
		// A zero or negative fade length leaves the factor at 1, snapping straight to the target.
		float timePos = 1.0f;

		if(fadeLength > 0)
		{
			// Each call lerps from the camera's current pose, not a fixed start, and Lerp clamps
			// the factor at 1. Example: with length 0.5 at time 0.25, the camera moves halfway
			// from wherever it is now.
			timePos = fadeTime / fadeLength;
		}

		this.gameplayCamera.XForm.position = Vector3.Lerp(this.gameplayCamera.XForm.position, targetPosition, timePos);
		this.gameplayCamera.XForm.localRotation = Quaternion.Lerp(this.gameplayCamera.XForm.localRotation, targetLocalRotation, timePos);

		if(overrideDOF )
		{
			this.gameplayCamera.dof.focalLength = Mathf.Lerp(this.gameplayCamera.dof.focalLength, targetDOF, timePos);
		}
	}

	public void ReleaseSelfDestruct()
	{
		StartCoroutine(ReleaseCR());
	}

	IEnumerator ReleaseCR()
	{
		this.releaseTimer = 0.0f;
		while(this.releaseTimer <= this.fadeOutLength){
			//Interpolate position back to original cam pos
			FadeCamera(this.releaseTimer, this.fadeOutLength, this.camOriginalPos, this.camOriginalRotation, this.overrideDOF, this.camOriginalFocalDistance);
			// Steps by the fixed delta and waits for each physics step. With fadeOutLength 0 the
			// loop runs once at factor 1, then the camera is released.
			this.releaseTimer += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		this.gameplayCamera.ReleaseCamera();
		Destroy(gameObject);
	}

	internal void StoreOriginalCameraPos(ProCamera2D cam)
	{
		this.gameplayCamera = cam;
		this.camOriginalPos = cam.XForm.position;
		this.camOriginalRotation = cam.XForm.localRotation;
		this.camOriginalFocalDistance = cam.dof.focalLength;
	}
}
