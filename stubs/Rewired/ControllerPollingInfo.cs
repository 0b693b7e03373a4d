// Stand-in for Rewired's ControllerPollingInfo: the element found pressed when polling a controller.
using UnityEngine;

namespace Rewired
{
	public struct ControllerPollingInfo
	{
		internal ControllerPollingInfo(Controller controller, ControllerElementIdentifier element, float value)
			: this()
		{
			success = true;
			this.controller = controller;
			elementIdentifier = element;
			axisPole = value < 0f ? Pole.Negative : Pole.Positive;
		}

		public bool success { get; private set; }

		public Controller controller { get; private set; }

		public ControllerElementIdentifier elementIdentifier { get; private set; }

		public Pole axisPole { get; private set; }

		public int controllerId
		{
			get { return controller != null ? controller.id : -1; }
		}

		public ControllerElementType elementType
		{
			get { return elementIdentifier != null ? elementIdentifier.elementType : ControllerElementType.Button; }
		}

		public int elementIdentifierId
		{
			get { return elementIdentifier != null ? elementIdentifier.id : -1; }
		}

		public string elementIdentifierName
		{
			get { return elementIdentifier != null ? elementIdentifier.name : string.Empty; }
		}

		public KeyCode keyboardKey
		{
			get { return controller != null && controller.type == ControllerType.Keyboard ? (KeyCode)elementIdentifier.id : (KeyCode)0; }
		}
	}

	public sealed class ControllerStatusChangedEventArgs
	{
		public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
		{
			this.name = name;
			this.controllerId = controllerId;
			this.controllerType = controllerType;
		}

		public string name { get; private set; }

		public int controllerId { get; private set; }

		public ControllerType controllerType { get; private set; }
	}

	/// <summary>
	/// One element currently driving an action: the controller, its map and the element map.
	/// </summary>
	public struct InputActionSourceData
	{
		/// <summary>
		/// The element map passed in is dropped; Rewired's InputActionSourceData also exposes it as
		/// actionElementMap.
		/// </summary>
		internal InputActionSourceData(Controller controller, ControllerMap controllerMap, ActionElementMap actionElementMap)
			: this()
		{
			this.controller = controller;
			this.controllerMap = controllerMap;
		}

		public Controller controller { get; private set; }

		public ControllerMap controllerMap { get; private set; }

		public ControllerType controllerType
		{
			get { return controller.type; }
		}
	}
}
