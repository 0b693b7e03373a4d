// Stand-in for Rewired's Player: a set of controllers and maps whose bound elements give the player's action values.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public sealed class Player
	{
		internal Player(int id, string name, string descriptiveName)
		{
			this.id = id;
			this.name = name;
			this.descriptiveName = descriptiveName;
			controllers = new ControllerHelper(this);
		}

		public int id { get; private set; }

		public string name { get; private set; }

		public string descriptiveName { get; private set; }

		public ControllerHelper controllers { get; private set; }

		public bool GetButton(int actionId)
		{
			return Controller.IsPressed(ActionValue(actionId, false));
		}

		public bool GetButton(string actionName)
		{
			return GetButton(ActionId(actionName));
		}

		public bool GetButtonDown(int actionId)
		{
			return Controller.IsPressed(ActionValue(actionId, false)) && !Controller.IsPressed(ActionValue(actionId, true));
		}

		public bool GetButtonDown(string actionName)
		{
			return GetButtonDown(ActionId(actionName));
		}

		public bool GetButtonUp(int actionId)
		{
			return !Controller.IsPressed(ActionValue(actionId, false)) && Controller.IsPressed(ActionValue(actionId, true));
		}

		public bool GetButtonUp(string actionName)
		{
			return GetButtonUp(ActionId(actionName));
		}

		public float GetAxisRaw(int actionId)
		{
			return ActionValue(actionId, false);
		}

		/// <summary>
		/// True while any element bound in this player's enabled maps is pressed.
		/// </summary>
		public bool GetAnyButton()
		{
			ReInput.Refresh();
			foreach (KeyValuePair<Controller, ControllerMap> source in controllers.maps.ActiveMaps())
			{
				foreach (ActionElementMap elementMap in source.Value.AllMaps)
				{
					if (Controller.IsPressed(ElementValue(source.Key, elementMap, false)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public IList<InputActionSourceData> GetCurrentInputSources(string actionName)
		{
			ReInput.Refresh();
			int actionId = ActionId(actionName);
			List<InputActionSourceData> sources = new List<InputActionSourceData>();
			foreach (KeyValuePair<Controller, ControllerMap> source in controllers.maps.ActiveMaps())
			{
				foreach (ActionElementMap elementMap in source.Value.AllMaps)
				{
					if (elementMap.actionId == actionId && ElementValue(source.Key, elementMap, false) != 0f)
					{
						sources.Add(new InputActionSourceData(source.Key, source.Value, elementMap));
					}
				}
			}
			return sources;
		}

		/// <summary>
		/// The action's id; an unknown name is logged and gives -1, which no element maps to.
		/// </summary>
		private static int ActionId(string actionName)
		{
			InputAction action = ReInput.mapping.GetAction(actionName);
			if (action == null)
			{
				Debug.LogError("Rewired: no action named " + actionName);
				return -1;
			}
			return action.id;
		}

		/// <summary>
		/// The action's value in this frame (or the previous one): of all bound elements, the value
		/// farthest from zero.
		/// </summary>
		private float ActionValue(int actionId, bool previousFrame)
		{
			ReInput.Refresh();
			float value = 0f;
			foreach (KeyValuePair<Controller, ControllerMap> source in controllers.maps.ActiveMaps())
			{
				foreach (ActionElementMap elementMap in source.Value.AllMaps)
				{
					if (elementMap.actionId == actionId)
					{
						float elementValue = ElementValue(source.Key, elementMap, previousFrame);
						if (Math.Abs(elementValue) > Math.Abs(value))
						{
							value = elementValue;
						}
					}
				}
			}
			return value;
		}

		/// <summary>
		/// What one element map adds to its action: a button gives 1, an axis its value within the
		/// mapped range; then inverted and signed by the pole the element contributes to.
		/// </summary>
		private static float ElementValue(Controller controller, ActionElementMap elementMap, bool previousFrame)
		{
			float value = controller.GetValue(elementMap.elementIdentifierId, previousFrame);
			if (value == 0f || !ModifiersHeld(controller, elementMap.modifierKeyFlags, previousFrame))
			{
				return 0f;
			}
			if (elementMap.elementType == ControllerElementType.Button)
			{
				value = Controller.IsPressed(value) ? 1f : 0f;
			}
			else if (elementMap.axisRange == AxisRange.Positive)
			{
				value = Math.Max(value, 0f);
			}
			else if (elementMap.axisRange == AxisRange.Negative)
			{
				value = -Math.Min(value, 0f);
			}
			if (elementMap.invert)
			{
				value = -value;
			}
			return elementMap.axisContribution == Pole.Negative ? -value : value;
		}

		private static bool ModifiersHeld(Controller controller, ModifierKeyFlags flags, bool previousFrame)
		{
			return ((flags & ModifierKeyFlags.Control) == 0 || EitherPressed(controller, Keyboard.LeftControl, Keyboard.RightControl, previousFrame))
				&& ((flags & ModifierKeyFlags.Alt) == 0 || EitherPressed(controller, Keyboard.LeftAlt, Keyboard.RightAlt, previousFrame))
				&& ((flags & ModifierKeyFlags.Shift) == 0 || EitherPressed(controller, Keyboard.LeftShift, Keyboard.RightShift, previousFrame))
				&& ((flags & ModifierKeyFlags.Command) == 0 || EitherPressed(controller, Keyboard.LeftCommand, Keyboard.RightCommand, previousFrame));
		}

		private static bool EitherPressed(Controller controller, int left, int right, bool previousFrame)
		{
			return controller.IsPressed(left, previousFrame) || controller.IsPressed(right, previousFrame);
		}

		public sealed class ControllerHelper
		{
			private readonly Player _player;
			private readonly List<Controller> _controllers = new List<Controller>();
			private readonly List<Joystick> _joysticks = new List<Joystick>();

			internal ControllerHelper(Player player)
			{
				_player = player;
				maps = new MapHelper(this);
				polling = new PollingHelper(this);
			}

			public MapHelper maps { get; private set; }

			public PollingHelper polling { get; private set; }

			/// <summary>
			/// Every player holds the keyboard, as on a PC; joysticks only once added.
			/// </summary>
			public Keyboard Keyboard
			{
				get { return ReInput.controllers.Keyboard; }
			}

			public IEnumerable<Controller> Controllers
			{
				get
				{
					yield return Keyboard;
					foreach (Controller controller in _controllers)
					{
						yield return controller;
					}
				}
			}

			public IList<Joystick> Joysticks
			{
				get { return _joysticks.AsReadOnly(); }
			}

			public int joystickCount
			{
				get { return _joysticks.Count; }
			}

			/// <summary>
			/// Gives the controller to this player; with removeFromOtherPlayers it leaves every other
			/// player (the system player included), else others keep it too.
			/// </summary>
			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				if (controller == null || controller.type == ControllerType.Keyboard)
				{
					return;
				}
				if (removeFromOtherPlayers)
				{
					foreach (Player other in ReInput.players.AllPlayers)
					{
						if (other != _player)
						{
							other.controllers.RemoveController(controller);
						}
					}
				}
				if (_controllers.Contains(controller))
				{
					return;
				}
				_controllers.Add(controller);
				Joystick joystick = controller as Joystick;
				if (joystick != null)
				{
					_joysticks.Add(joystick);
				}
			}

			/// <summary>
			/// Takes the controller and its maps from this player.
			/// </summary>
			public bool RemoveController(Controller controller)
			{
				if (controller == null || !_controllers.Remove(controller))
				{
					return false;
				}
				Joystick joystick = controller as Joystick;
				if (joystick != null)
				{
					_joysticks.Remove(joystick);
				}
				maps.RemoveMapsOf(controller);
				return true;
			}

			public void ClearControllersOfType(ControllerType controllerType)
			{
				foreach (Controller controller in _controllers.FindAll(c => c.type == controllerType))
				{
					RemoveController(controller);
				}
			}

			public Controller GetController(ControllerType controllerType, int controllerId)
			{
				foreach (Controller controller in Controllers)
				{
					if (controller.type == controllerType && controller.id == controllerId)
					{
						return controller;
					}
				}
				return null;
			}

			/// <summary>
			/// The controller of this player that had an element active most recently, or null.
			/// </summary>
			public Controller GetLastActiveController()
			{
				ReInput.Refresh();
				Controller last = null;
				foreach (Controller controller in Controllers)
				{
					if (controller.lastActiveStamp >= 0 && (last == null || controller.lastActiveStamp > last.lastActiveStamp))
					{
						last = controller;
					}
				}
				return last;
			}
		}

		public sealed class MapHelper
		{
			private readonly ControllerHelper _controllers;
			private readonly List<ControllerMap> _maps = new List<ControllerMap>();

			internal MapHelper(ControllerHelper controllers)
			{
				_controllers = controllers;
			}

			public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
			{
				InputMapCategory category = ReInput.mapping.GetMapCategory(categoryName);
				InputLayout layout = ReInput.mapping.GetLayout(controllerType, layoutName);
				if (category == null || layout == null)
				{
					return null;
				}
				return _maps.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == category.id && m.layoutId == layout.id);
			}

			public T GetMap<T>(int controllerId, string categoryName, string layoutName) where T : ControllerMap
			{
				ControllerType controllerType = typeof(T) == typeof(KeyboardMap) ? ControllerType.Keyboard : ControllerType.Joystick;
				return GetMap(controllerType, controllerId, categoryName, layoutName) as T;
			}

			public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
			{
				return _maps.FindAll(m => m.controllerType == controllerType);
			}

			/// <summary>
			/// Drops the maps of that controller type; with userAssignableOnly, only those of
			/// user-assignable categories.
			/// </summary>
			public void ClearMaps(ControllerType controllerType, bool userAssignableOnly = true)
			{
				_maps.RemoveAll(m => m.controllerType == controllerType && (!userAssignableOnly || ReInput.mapping.IsUserAssignable(m.categoryId)));
			}

			/// <summary>
			/// Loads the input manager's default map of that category and layout for a controller
			/// of this player, replacing a map of the same category and layout.
			/// </summary>
			public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName, bool startEnabled = true)
			{
				Controller controller = _controllers.GetController(controllerType, controllerId);
				InputMapCategory category = ReInput.mapping.GetMapCategory(categoryName);
				InputLayout layout = ReInput.mapping.GetLayout(controllerType, layoutName);
				ControllerMap template = category != null && layout != null ? ReInput.mapping.GetDefaultMap(controllerType, category.id, layout.id) : null;
				if (controller == null || template == null)
				{
					Debug.LogWarning("Rewired: no " + controllerType + " map " + categoryName + "/" + layoutName + " for controller " + controllerId);
					return;
				}
				ControllerMap map = template.CopyFor(controllerId);
				map.enabled = startEnabled;
				AddMap(controller, map);
			}

			public void AddMap(Controller controller, ControllerMap map)
			{
				map.controllerId = controller.id;
				_maps.RemoveAll(m => m.controllerType == map.controllerType && m.controllerId == map.controllerId && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
				_maps.Add(map);
			}

			internal void RemoveMapsOf(Controller controller)
			{
				_maps.RemoveAll(m => m.controllerType == controller.type && m.controllerId == controller.id);
			}

			/// <summary>
			/// The enabled maps with the controller of this player each belongs to.
			/// </summary>
			internal List<KeyValuePair<Controller, ControllerMap>> ActiveMaps()
			{
				List<KeyValuePair<Controller, ControllerMap>> active = new List<KeyValuePair<Controller, ControllerMap>>();
				foreach (ControllerMap map in _maps)
				{
					Controller controller = map.enabled ? _controllers.GetController(map.controllerType, map.controllerId) : null;
					if (controller != null)
					{
						active.Add(new KeyValuePair<Controller, ControllerMap>(controller, map));
					}
				}
				return active;
			}
		}

		public sealed class PollingHelper
		{
			private readonly ControllerHelper _controllers;

			internal PollingHelper(ControllerHelper controllers)
			{
				_controllers = controllers;
			}

			/// <summary>
			/// Every element pressed this frame on this player's controllers of that type.
			/// </summary>
			public IEnumerable<ControllerPollingInfo> PollAllControllersOfTypeForAllElementsDown(ControllerType controllerType)
			{
				ReInput.Refresh();
				List<ControllerPollingInfo> found = new List<ControllerPollingInfo>();
				foreach (Controller controller in _controllers.Controllers)
				{
					if (controller.type == controllerType)
					{
						ReInput.ControllerHelper.PollingHelper.AddElementsDown(controller, found);
					}
				}
				return found;
			}
		}
	}
}
