// Stand-in for Rewired's ReInput: the players, controllers and mapping data of the running input manager, and its events.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		private const int SystemPlayerId = 9999999;

		private static int _frame = -1;
		private static long _stamp;

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		/// <summary>
		/// Raised once a frame before controller values are read, for scripts that feed custom
		/// controllers.
		/// </summary>
		public static event Action InputSourceUpdateEvent;

		public static bool isReady
		{
			get { return players != null; }
		}

		/// <summary>
		/// Null until an InputManager has started, as in Rewired.
		/// </summary>
		public static PlayerHelper players { get; private set; }

		public static ControllerHelper controllers { get; private set; }

		public static MappingHelper mapping { get; private set; }

		internal static void Initialize(InputManager manager)
		{
			mapping = new MappingHelper(manager);
			controllers = new ControllerHelper();
			players = new PlayerHelper(manager.playerCount);
			foreach (PlayerKeyboardMap map in manager.playerKeyboardMaps)
			{
				players.GetPlayer(map.playerId).controllers.maps.LoadMap(ControllerType.Keyboard, 0, map.categoryName, map.layoutName);
			}
			_frame = -1;
		}

		internal static void Shutdown()
		{
			players = null;
			controllers = null;
			mapping = null;
		}

		/// <summary>
		/// Once a frame: raises InputSourceUpdateEvent, then takes every controller's values for the
		/// frame, the last ones becoming the previous frame's.
		/// </summary>
		internal static void Refresh()
		{
			if (controllers == null || Time.frameCount == _frame)
			{
				return;
			}
			_frame = Time.frameCount;
			_stamp++;
			Action update = InputSourceUpdateEvent;
			if (update != null)
			{
				update();
			}
			foreach (Controller controller in controllers.Controllers)
			{
				controller.Snapshot(_stamp);
			}
		}

		internal static ControllerElementIdentifier FindElement(ControllerType controllerType, int controllerId, int elementIdentifierId)
		{
			Controller controller = controllers != null ? controllers.GetController(controllerType, controllerId) : null;
			if (controller != null)
			{
				return controller.GetElementIdentifierById(elementIdentifierId);
			}
			// A map read before its controller connects still names its elements.
			IList<ControllerElementIdentifier> elements = controllerType == ControllerType.Keyboard ? Keyboard.Keys : controllerType == ControllerType.Joystick ? Joystick.GamepadElements : null;
			if (elements != null)
			{
				foreach (ControllerElementIdentifier element in elements)
				{
					if (element.id == elementIdentifierId)
					{
						return element;
					}
				}
			}
			return null;
		}

		public sealed class PlayerHelper
		{
			private readonly List<Player> _players = new List<Player>();

			internal PlayerHelper(int playerCount)
			{
				for (int i = 0; i < playerCount; i++)
				{
					_players.Add(new Player(i, "Player" + i, "Player " + (i + 1)));
				}
				SystemPlayer = new Player(SystemPlayerId, "SYSTEM", "System");
			}

			public Player SystemPlayer { get; private set; }

			internal IEnumerable<Player> AllPlayers
			{
				get
				{
					yield return SystemPlayer;
					foreach (Player player in _players)
					{
						yield return player;
					}
				}
			}

			/// <summary>
			/// The player of that id (the system player's is 9999999), or null.
			/// </summary>
			public Player GetPlayer(int playerId)
			{
				foreach (Player player in AllPlayers)
				{
					if (player.id == playerId)
					{
						return player;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The keyboard is always there; joysticks come and go only through ConnectJoystick and
		/// DisconnectJoystick (stand-in only), since this host reads no devices.
		/// </summary>
		public sealed class ControllerHelper
		{
			private readonly List<Joystick> _joysticks = new List<Joystick>();
			private int _nextJoystickId;

			internal ControllerHelper()
			{
				Keyboard = new Keyboard();
				polling = new PollingHelper(this);
			}

			public Keyboard Keyboard { get; private set; }

			public PollingHelper polling { get; private set; }

			public IList<Joystick> Joysticks
			{
				get { return _joysticks.AsReadOnly(); }
			}

			public IEnumerable<Controller> Controllers
			{
				get
				{
					yield return Keyboard;
					foreach (Joystick joystick in _joysticks)
					{
						yield return joystick;
					}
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
			/// Stand-in only: plugs in a gamepad and raises ControllerConnectedEvent. Joystick ids
			/// count up from 0 and are not reused.
			/// </summary>
			public Joystick ConnectJoystick(string name, string hardwareIdentifier)
			{
				Joystick joystick = new Joystick(_nextJoystickId++, name, hardwareIdentifier);
				_joysticks.Add(joystick);
				Raise(ControllerConnectedEvent, joystick);
				return joystick;
			}

			/// <summary>
			/// Stand-in only: unplugs a joystick. ControllerPreDisconnectEvent comes while it can
			/// still be looked up; then it leaves every player, and ControllerDisconnectedEvent follows.
			/// </summary>
			public void DisconnectJoystick(Joystick joystick)
			{
				if (!_joysticks.Contains(joystick))
				{
					return;
				}
				Raise(ControllerPreDisconnectEvent, joystick);
				foreach (Player player in players.AllPlayers)
				{
					player.controllers.RemoveController(joystick);
				}
				_joysticks.Remove(joystick);
				joystick.ClearValues();
				Raise(ControllerDisconnectedEvent, joystick);
			}

			private static void Raise(Action<ControllerStatusChangedEventArgs> handler, Controller controller)
			{
				if (handler != null)
				{
					handler(new ControllerStatusChangedEventArgs(controller.name, controller.id, controller.type));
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
				/// The lowest-id element of the controller pressed this frame; success is false if none.
				/// </summary>
				public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId)
				{
					Refresh();
					Controller controller = _controllers.GetController(controllerType, controllerId);
					List<ControllerPollingInfo> found = new List<ControllerPollingInfo>();
					if (controller != null)
					{
						AddElementsDown(controller, found);
					}
					return found.Count > 0 ? found[0] : default(ControllerPollingInfo);
				}

				internal static void AddElementsDown(Controller controller, List<ControllerPollingInfo> found)
				{
					foreach (int elementId in controller.ElementsDown())
					{
						ControllerElementIdentifier element = controller.GetElementIdentifierById(elementId);
						if (element != null)
						{
							found.Add(new ControllerPollingInfo(controller, element, controller.GetValue(elementId, false)));
						}
					}
				}
			}
		}

		/// <summary>
		/// The input manager's actions, map categories, layouts and default maps.
		/// </summary>
		public sealed class MappingHelper
		{
			private readonly List<InputAction> _actions;
			private readonly List<InputMapCategory> _categories;
			private readonly List<InputLayout> _layouts;
			private readonly List<ControllerMap> _defaultMaps = new List<ControllerMap>();

			internal MappingHelper(InputManager manager)
			{
				_actions = new List<InputAction>(manager.actions);
				_categories = new List<InputMapCategory>(manager.mapCategories);
				_layouts = new List<InputLayout>(manager.layouts);
				foreach (string xml in manager.defaultMaps)
				{
					ControllerType controllerType = (ControllerType)Enum.Parse(typeof(ControllerType), XElement.Parse(xml).Attribute("controllerType").Value);
					_defaultMaps.Add(ControllerMap.CreateFromXml(controllerType, xml));
				}
			}

			public IList<InputAction> Actions
			{
				get { return _actions.AsReadOnly(); }
			}

			public InputAction GetAction(string actionName)
			{
				return _actions.Find(a => a.name == actionName);
			}

			public InputAction GetAction(int actionId)
			{
				return _actions.Find(a => a.id == actionId);
			}

			public InputLayout GetLayout(ControllerType controllerType, string layoutName)
			{
				return _layouts.Find(l => l.controllerType == controllerType && l.name == layoutName);
			}

			public InputLayout GetLayout(ControllerType controllerType, int layoutId)
			{
				return _layouts.Find(l => l.controllerType == controllerType && l.id == layoutId);
			}

			public InputMapCategory GetMapCategory(string categoryName)
			{
				return _categories.Find(c => c.name == categoryName);
			}

			internal bool IsUserAssignable(int categoryId)
			{
				InputMapCategory category = _categories.Find(c => c.id == categoryId);
				return category != null && category.userAssignable;
			}

			internal ControllerMap GetDefaultMap(ControllerType controllerType, int categoryId, int layoutId)
			{
				return _defaultMaps.Find(m => m.controllerType == controllerType && m.categoryId == categoryId && m.layoutId == layoutId);
			}
		}
	}
}
