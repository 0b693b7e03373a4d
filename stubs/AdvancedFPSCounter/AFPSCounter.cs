// Stands in for Advanced FPS Counter's AFPSCounter: the counter component, holding its operation mode.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
	public class AFPSCounter : MonoBehaviour
	{
		public OperationMode OperationMode = OperationMode.Normal;

		/// <summary>
		/// RRGGBBAA in hex, as rich-text colour tags take it.
		/// </summary>
		public static string Color32ToHex(Color32 color)
		{
			return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
		}
	}
}
