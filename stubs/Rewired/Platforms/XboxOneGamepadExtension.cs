// Stand-in for Rewired's Xbox One gamepad extension; no pad carries one on this host (Joystick.GetExtension gives null).
namespace Rewired.Platforms.XboxOne
{
	public sealed class XboxOneGamepadExtension
	{
		private XboxOneGamepadExtension()
		{
		}

		public ulong xboxOneJoystickId { get; private set; }
	}
}
