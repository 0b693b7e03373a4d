// Stand-in for Rewired's ElementAssignment: what to bind (element, range, modifiers) to which action, for writing into a map.
using UnityEngine;

namespace Rewired
{
	public struct ElementAssignment
	{
		public ControllerType type;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
		public bool invert;

		/// <summary>
		/// The element map to replace; -1 for none.
		/// </summary>
		public int elementMapId;

		public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert)
		{
			type = controllerType;
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.keyboardKey = keyboardKey;
			this.modifierKeyFlags = modifierKeyFlags;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
			elementMapId = -1;
		}
	}
}
