/*
 * Unparents itself on Awake. Each frame it then moves toward the target position, shifted along z,
 * by a fraction of the remaining distance scaled by frame time and movementSpeed.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour
{
	public Transform target;
	public float movementSpeed = 0.5f;
	public float targetZoffset = -0.6f;

	private Transform xForm;

	private bool initialized;

	private bool wasActiveLastFrame = true;

    private void Awake()
    {
    	Initilize();
    }

    void Initilize()
	{
        if (initialized) return;
		xForm = transform;
		xForm.parent = null;
		initialized = true;
	}
	
	void Update ()
	{
        xForm.position = Vector3.Lerp(xForm.position,target.position + new Vector3(0,0,targetZoffset), Time.deltaTime * movementSpeed);
	}
}
