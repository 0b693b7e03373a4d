// Stand-in for UnityEngine.PlayMode: how Animation.Play stops other animations.
namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}
}
