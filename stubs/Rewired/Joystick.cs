// Stand-in for Rewired's Joystick: a gamepad with the usual sticks, triggers and buttons, and two vibration motors.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public sealed class Joystick : Controller
	{
		/// <summary>
		/// Every joystick gets this one gamepad layout here, whereas Rewired builds a joystick's
		/// elements from its hardware definition.
		/// </summary>
		internal static readonly ControllerElementIdentifier[] GamepadElements =
		{
			new ControllerElementIdentifier(0, "Left Stick X", "Left Stick Right", "Left Stick Left", ControllerElementType.Axis),
			new ControllerElementIdentifier(1, "Left Stick Y", "Left Stick Up", "Left Stick Down", ControllerElementType.Axis),
			new ControllerElementIdentifier(2, "Right Stick X", "Right Stick Right", "Right Stick Left", ControllerElementType.Axis),
			new ControllerElementIdentifier(3, "Right Stick Y", "Right Stick Up", "Right Stick Down", ControllerElementType.Axis),
			new ControllerElementIdentifier(4, "Left Trigger", "Left Trigger", string.Empty, ControllerElementType.Axis),
			new ControllerElementIdentifier(5, "Right Trigger", "Right Trigger", string.Empty, ControllerElementType.Axis),
			new ControllerElementIdentifier(6, "A", "A", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(7, "B", "B", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(8, "X", "X", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(9, "Y", "Y", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(10, "Left Shoulder", "Left Shoulder", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(11, "Right Shoulder", "Right Shoulder", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(12, "Back", "Back", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(13, "Start", "Start", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(14, "Left Stick Button", "Left Stick Button", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(15, "Right Stick Button", "Right Stick Button", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(16, "D-Pad Up", "D-Pad Up", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(17, "D-Pad Down", "D-Pad Down", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(18, "D-Pad Left", "D-Pad Left", string.Empty, ControllerElementType.Button),
			new ControllerElementIdentifier(19, "D-Pad Right", "D-Pad Right", string.Empty, ControllerElementType.Button)
		};

		private readonly float[] _motorLevels = new float[2];
		private readonly float[] _motorEnds = new float[2];

		internal Joystick(int id, string name, string hardwareIdentifier)
			: base(id, name, hardwareIdentifier, ControllerType.Joystick)
		{
		}

		public override IList<ControllerElementIdentifier> ElementIdentifiers
		{
			get { return GamepadElements; }
		}

		public bool supportsVibration
		{
			// This is always true here, whatever the device; Rewired reports whether the
			// joystick's hardware can vibrate.
			get { return true; }
		}

		public int vibrationMotorCount
		{
			get { return _motorLevels.Length; }
		}

		/// <summary>
		/// Runs a motor at the level for the duration (real time); a duration of 0 or less keeps it on.
		/// </summary>
		public void SetVibration(int motorIndex, float motorLevel, float duration)
		{
			_motorLevels[motorIndex] = Mathf.Clamp01(motorLevel);
			_motorEnds[motorIndex] = duration > 0f ? Time.unscaledTime + duration : float.MaxValue;
		}

		/// <summary>
		/// Platform extensions (Xbox One pads and such) do not exist on this host.
		/// </summary>
		public T GetExtension<T>() where T : class
		{
			return null;
		}
	}
}
