/*
 * Eases this object's position toward an optional target transform once per frame.
 */
using UnityEngine;

public class SmoothFollowPosition : MonoBehaviour
{
	public Transform target;
	public float speed = 2;

	void LateUpdate ()
	{
		if (!target)
			return;
		
		// Each frame it moves the fraction speed × deltaTime of the remaining gap. At speed 2 and
		// 60 fps that is about 3.3%, so it closes in without arriving exactly. Lerp clamps the
		// fraction at 1, so it snaps to the target once deltaTime reaches 0.5.
		transform.position = Vector3.Lerp (transform.position, target.position, speed * Time.deltaTime);
	}
}
