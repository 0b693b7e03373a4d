// Stand-in for the legacy Standard Assets image effects: camera effects that keep their settings; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
	}

	public class BlurOptimized : MonoBehaviour
	{
		public float blurSize = 3f;
	}

	public class DepthOfField : MonoBehaviour
	{
		public float focalLength = 10f;
	}

	public class SunShafts : MonoBehaviour
	{
	}
}
