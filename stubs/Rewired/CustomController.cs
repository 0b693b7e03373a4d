// Stand-in for Rewired's CustomController: a controller fed by a script (touch buttons), one button per id it sets.
using System.Collections.Generic;

namespace Rewired
{
	public sealed class CustomController : Controller
	{
		private readonly List<ControllerElementIdentifier> _buttons = new List<ControllerElementIdentifier>();

		internal CustomController(int id, string name)
			: base(id, name, name, ControllerType.Custom)
		{
		}

		public override IList<ControllerElementIdentifier> ElementIdentifiers
		{
			get { return _buttons; }
		}

		public void SetButtonValueById(int buttonIdentifierId, bool value)
		{
			if (GetElementIdentifierById(buttonIdentifierId) == null)
			{
				string name = "Button " + buttonIdentifierId;
				_buttons.Add(new ControllerElementIdentifier(buttonIdentifierId, name, name, string.Empty, ControllerElementType.Button));
			}
			SetElementValue(buttonIdentifierId, value ? 1f : 0f);
		}
	}
}
