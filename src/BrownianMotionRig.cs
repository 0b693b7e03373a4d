/*
 * Moves the main camera between its original parent and a three-node motion rig. StartMotion
 * zeroes the rig, activates the pivot object and parents the camera under the shake node.
 * StopMotion zeroes the rig again, returns the camera and deactivates the pivot.
 */
using Klak.Motion;
using UnityEngine;

public class BrownianMotionRig : MonoBehaviour
{
	public Transform mainCameraTransform;
	public Transform mainCameraOriginalParentTransform;
	public BrownianMotion cameraPivot;
	public BrownianMotion cameraArm;
	public BrownianMotion cameraShake;

	public Vector3 initialArmOffset = new Vector3(0.0f, 0.0f, 10.0f);

	/// <summary>
	/// Stops only the pivot's motion and snaps it back to its local origin; the arm and shake nodes
	/// are not touched.
	/// </summary>
	public void StopMovingSideways()
	{
		cameraPivot.enabled = false;
		cameraPivot.transform.localPosition = Vector3.zero;
		cameraPivot.transform.localEulerAngles = Vector3.zero;
	}

	public void StartMovingSideways()
	{
		cameraPivot.enabled = true;
	}

	public void StartMotion()
	{
		ResetRigPositions();
		cameraPivot.gameObject.SetActive(true);
		mainCameraTransform.parent = cameraShake.transform;
	}

	private void ResetRigPositions()
	{
		cameraPivot.transform.localPosition = Vector3.zero;
		// Only the arm keeps an offset, initialArmOffset, which is 10 units on z by default.
		cameraArm.transform.localPosition = initialArmOffset;
		cameraShake.transform.localPosition = Vector3.zero;

		cameraPivot.transform.localEulerAngles = Vector3.zero;
		cameraArm.transform.localEulerAngles = Vector3.zero;
		cameraShake.transform.localEulerAngles = Vector3.zero;
	}

	public void StopMotion()
	{
		ResetRigPositions();
		mainCameraTransform.parent = mainCameraOriginalParentTransform.transform;
		cameraPivot.gameObject.SetActive(false);
	}
}
