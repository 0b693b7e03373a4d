using UnityEngine;

// Enables camera-generated depth texture when using Forward rendering
//
// The depth texture generated with the DepthNormals pass looks just the same as 
// when using Forward rendering, yet it comes with an extra cost. So, this script
// enables generating depth textures without attaching DepthNormals shader to 
// every object in the scene.
[RequireComponent(typeof(UnityEngine.Camera))]
public class EnableCameraDepthInForward : MonoBehaviour
{
	void Start()
	{
		Set();
	}

	void Set()
	{
		// Only switches on from None. A mode another component already set is kept. This runs once
		// in Start.
		if (GetComponent<UnityEngine.Camera>().depthTextureMode == DepthTextureMode.None)
		{
		    GetComponent<UnityEngine.Camera>().depthTextureMode = DepthTextureMode.Depth;
		}
	}
}
