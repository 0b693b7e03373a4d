/*
 * Turns this object every frame to face the main camera. It either looks at the camera's position
 * or takes the camera's backward direction. Awake caches the camera and disables the component
 * when no main camera exists, so Update runs only with a valid camera.
 */
using Rewired;
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	public FaceCameraType type;
	public bool followX = true;
	public bool followY = true;
	public bool reverseFace;
	public bool testInEditor;
	
	private Transform _transform;
	private Transform _camera;

	private Transform Transform
	{
		get
		{
			if (!_transform)
			{
				_transform = transform;
			}
			return _transform;
		}
	}

	private void Awake()
	{
		_transform = transform;
		_camera = Camera.main ? Camera.main.transform : null;
		if (!_camera)
		{
			Debug.LogError("Main camera not found!",this);
			this.enabled = false;
			return;
		}
	}
	
	void Update ()
	{
		if (!_camera)
			return;
		
		FaceTransform(_camera);
		return;
	}

	public void FaceTransform(Transform t)
	{
		switch (type)
		{
			case FaceCameraType.SimpleLookAt:
			{
				Vector3 lookPos = t.position - Transform.position;
				// Zeroing an axis flattens the look direction, so with followY off the object
				// turns only around its vertical axis.
				if (!followX)
					lookPos.x = 0;
				if (!followY)
					lookPos.y = 0;
				if (reverseFace)
					lookPos *= -1;
					
				Transform.LookAt(Transform.position + lookPos);
				break;
			}
			case FaceCameraType.CameraForward:
			{
				// Vector3.back rotated by the camera points from the camera toward the viewer, so
				// the object faces back at the camera plane rather than at the camera's position.
				Vector3 lookPos = t.rotation*Vector3.back;
				if (!followX)
					lookPos.x = 0;
				if (!followY)
					lookPos.y = 0;
				if (reverseFace)
					lookPos *= -1;
					
				Transform.LookAt(Transform.position + lookPos,t.rotation*Vector3.up);
				break;
			}
		}
	}
}
