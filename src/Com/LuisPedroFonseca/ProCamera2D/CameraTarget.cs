// Stands in for ProCamera2D's CameraTarget, as the game's modified copy has it (with the character it follows).
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class CameraTarget
	{
		public Transform TargetTransform;

		public float TargetInfluenceH = 1f;

		public float TargetInfluenceV = 1f;

		/// <summary>
		/// The fighter behind this target; null for other objects the camera follows.
		/// </summary>
		public BrawlerCharacter BrawlerCharacter;

		// Fade of the influence, 0 to 1, moved by FadeRate per second; a removed target fades out first.
		internal float Fade = 1f;
		internal float FadeRate;
		internal bool Removing;

		/// <summary>
		/// A fighter's height from its feet to its head; other targets count as a point.
		/// </summary>
		public float TargetHeight
		{
			get
			{
				if (BrawlerCharacter == null || BrawlerCharacter.Movement == null)
				{
					return 0f;
				}
				return BrawlerCharacter.Movement.HeadHeight - BrawlerCharacter.Movement.CurrentPosition.y;
			}
		}
	}
}
