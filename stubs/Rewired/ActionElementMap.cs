// Stand-in for Rewired's ActionElementMap: one binding of a controller element to an action inside a map.
using System.Text;

namespace Rewired
{
	public sealed class ActionElementMap
	{
		private static int _nextId;

		internal ActionElementMap()
		{
			id = ++_nextId;
		}

		public int id { get; private set; }

		public int actionId { get; internal set; }

		public ControllerElementType elementType { get; internal set; }

		public int elementIdentifierId { get; internal set; }

		public AxisRange axisRange { get; internal set; }

		public Pole axisContribution { get; internal set; }

		public ModifierKeyFlags modifierKeyFlags { get; internal set; }

		public bool invert { get; internal set; }

		public ControllerMap controllerMap { get; internal set; }

		/// <summary>
		/// The element's name ("Space", "A", "Left Stick Left"), the half's name for a split axis,
		/// with held modifiers first, joined by '+' ("Control+A").
		/// </summary>
		public string elementIdentifierName
		{
			get
			{
				ControllerElementIdentifier element = ReInput.FindElement(controllerMap.controllerType, controllerMap.controllerId, elementIdentifierId);
				string name;
				if (element == null)
				{
					name = "Element " + elementIdentifierId;
				}
				else if (elementType == ControllerElementType.Axis && axisRange == AxisRange.Positive)
				{
					name = element.positiveName;
				}
				else if (elementType == ControllerElementType.Axis && axisRange == AxisRange.Negative)
				{
					name = element.negativeName;
				}
				else
				{
					name = element.name;
				}
				if (modifierKeyFlags == ModifierKeyFlags.None)
				{
					return name;
				}
				StringBuilder combined = new StringBuilder();
				foreach (ModifierKeyFlags flag in new[] { ModifierKeyFlags.Control, ModifierKeyFlags.Alt, ModifierKeyFlags.Shift, ModifierKeyFlags.Command })
				{
					if ((modifierKeyFlags & flag) != 0)
					{
						combined.Append(flag).Append('+');
					}
				}
				return combined.Append(name).ToString();
			}
		}

		internal void Set(ElementAssignment assignment)
		{
			actionId = assignment.actionId;
			elementType = assignment.elementType;
			elementIdentifierId = assignment.type == ControllerType.Keyboard && assignment.keyboardKey != 0 ? (int)assignment.keyboardKey : assignment.elementIdentifierId;
			axisRange = assignment.axisRange;
			axisContribution = assignment.axisContribution;
			modifierKeyFlags = assignment.modifierKeyFlags;
			invert = assignment.invert;
		}
	}
}
