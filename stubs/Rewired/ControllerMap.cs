// Stand-in for Rewired's ControllerMap and KeyboardMap: the element maps of one category and layout for one controller, saved and read back as XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Rewired
{
	public class ControllerMap
	{
		private readonly List<ActionElementMap> _elementMaps = new List<ActionElementMap>();

		internal ControllerMap(ControllerType controllerType, int categoryId, int layoutId)
		{
			this.controllerType = controllerType;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
			enabled = true;
		}

		public ControllerType controllerType { get; private set; }

		public int controllerId { get; internal set; }

		public int categoryId { get; private set; }

		public int layoutId { get; private set; }

		public bool enabled { get; set; }

		public IEnumerable<ActionElementMap> AllMaps
		{
			get { return _elementMaps.AsReadOnly(); }
		}

		/// <summary>
		/// Overwrites the element map whose id is the assignment's elementMapId; false if there is none.
		/// </summary>
		public bool ReplaceElementMap(ElementAssignment assignment)
		{
			ActionElementMap elementMap = _elementMaps.Find(m => m.id == assignment.elementMapId);
			if (elementMap == null)
			{
				return false;
			}
			elementMap.Set(assignment);
			return true;
		}

		public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
		{
			if (ReplaceElementMap(assignment))
			{
				return true;
			}
			ActionElementMap elementMap = new ActionElementMap { controllerMap = this };
			elementMap.Set(assignment);
			_elementMaps.Add(elementMap);
			return true;
		}

		public string ToXmlString()
		{
			XElement root = new XElement("ControllerMap",
				new XAttribute("controllerType", controllerType),
				new XAttribute("categoryId", categoryId),
				new XAttribute("layoutId", layoutId),
				new XAttribute("enabled", enabled));
			foreach (ActionElementMap elementMap in _elementMaps)
			{
				root.Add(new XElement("ActionElementMap",
					new XAttribute("actionId", elementMap.actionId),
					new XAttribute("elementType", elementMap.elementType),
					new XAttribute("elementIdentifierId", elementMap.elementIdentifierId),
					new XAttribute("axisRange", elementMap.axisRange),
					new XAttribute("axisContribution", elementMap.axisContribution),
					new XAttribute("modifierKeyFlags", elementMap.modifierKeyFlags),
					new XAttribute("invert", elementMap.invert)));
			}
			return root.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// Reads a map written by ToXmlString; its element maps get new ids in document order.
		/// </summary>
		public static ControllerMap CreateFromXml(ControllerType controllerType, string xml)
		{
			XElement root = XElement.Parse(xml);
			ControllerMap map = Create(controllerType, Int(root, "categoryId"), Int(root, "layoutId"));
			XAttribute enabledAttribute = root.Attribute("enabled");
			map.enabled = enabledAttribute == null || bool.Parse(enabledAttribute.Value);
			foreach (XElement element in root.Elements("ActionElementMap"))
			{
				map._elementMaps.Add(new ActionElementMap
				{
					controllerMap = map,
					actionId = Int(element, "actionId"),
					elementType = Enum<ControllerElementType>(element, "elementType"),
					elementIdentifierId = Int(element, "elementIdentifierId"),
					axisRange = Enum<AxisRange>(element, "axisRange"),
					axisContribution = Enum<Pole>(element, "axisContribution"),
					modifierKeyFlags = Enum<ModifierKeyFlags>(element, "modifierKeyFlags"),
					invert = element.Attribute("invert") != null && bool.Parse(element.Attribute("invert").Value)
				});
			}
			return map;
		}

		internal static ControllerMap Create(ControllerType controllerType, int categoryId, int layoutId)
		{
			return controllerType == ControllerType.Keyboard ? new KeyboardMap(categoryId, layoutId) : new ControllerMap(controllerType, categoryId, layoutId);
		}

		/// <summary>
		/// A copy for the controller, with new ids: a loaded default map never shares its element maps.
		/// </summary>
		internal ControllerMap CopyFor(int newControllerId)
		{
			ControllerMap copy = CreateFromXml(controllerType, ToXmlString());
			copy.controllerId = newControllerId;
			return copy;
		}

		private static int Int(XElement element, string name)
		{
			XAttribute attribute = element.Attribute(name);
			return attribute == null ? 0 : int.Parse(attribute.Value, CultureInfo.InvariantCulture);
		}

		private static T Enum<T>(XElement element, string name) where T : struct
		{
			XAttribute attribute = element.Attribute(name);
			return attribute == null ? default(T) : (T)System.Enum.Parse(typeof(T), attribute.Value);
		}
	}

	public sealed class KeyboardMap : ControllerMap
	{
		internal KeyboardMap(int categoryId, int layoutId)
			: base(ControllerType.Keyboard, categoryId, layoutId)
		{
		}
	}
}
