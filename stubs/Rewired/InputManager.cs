// Stand-in for Rewired's InputManager component: holds the input data (actions, map categories, layouts, default maps) and runs ReInput.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class InputManager : MonoBehaviour
	{
		/// <summary>
		/// Players with ids 0 to playerCount - 1, besides the system player.
		/// </summary>
		public int playerCount = 8;

		public List<InputAction> actions = new List<InputAction>();

		public List<InputMapCategory> mapCategories = new List<InputMapCategory>();

		public List<InputLayout> layouts = new List<InputLayout>();

		/// <summary>
		/// The default keyboard maps each player is given when the manager starts.
		/// </summary>
		public List<PlayerKeyboardMap> playerKeyboardMaps = new List<PlayerKeyboardMap>();

		/// <summary>
		/// The maps LoadMap copies, each as ControllerMap.ToXmlString writes it.
		/// </summary>
		public List<string> defaultMaps = new List<string>();

		private bool _running;

		private void Awake()
		{
			// Only one input manager runs; a second one removes itself.
			if (ReInput.isReady)
			{
				Destroy(gameObject);
				return;
			}
			DontDestroyOnLoad(gameObject);
			ReInput.Initialize(this);
			_running = true;
		}

		private void Update()
		{
			ReInput.Refresh();
		}

		private void OnDestroy()
		{
			if (_running)
			{
				ReInput.Shutdown();
			}
		}
	}
}
