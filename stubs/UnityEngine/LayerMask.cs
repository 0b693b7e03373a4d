// Stand-in for UnityEngine.LayerMask: a bit mask of layers and the project's layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// The project's layer table (builtin layers first, then the names the game asks for).
		private static readonly string[] Names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ground", "OneWayPlatform", "TrueOneWayPlatform", "ThreeWayPlatform",
			"Player1", "Player2", "Player3", "Player4", "RadarDotBackGround",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
		};

		[SerializeField]
		private int _mask;

		public int value { get { return _mask; } set { _mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask._mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { _mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(Names, layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
