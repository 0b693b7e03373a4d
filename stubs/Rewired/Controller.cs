// Stand-in for Rewired's Controller: a device whose element values are set by the caller (tests press buttons with SetElementValue).
using System.Collections.Generic;

namespace Rewired
{
	public sealed class ControllerElementIdentifier
	{
		public ControllerElementIdentifier(int id, string name, string positiveName, string negativeName, ControllerElementType elementType)
		{
			this.id = id;
			this.name = name;
			this.positiveName = positiveName;
			this.negativeName = negativeName;
			this.elementType = elementType;
		}

		public int id { get; private set; }

		public string name { get; private set; }

		public string positiveName { get; private set; }

		public string negativeName { get; private set; }

		public ControllerElementType elementType { get; private set; }
	}

	/// <summary>
	/// Element values are read in frame snapshots taken by ReInput: the live values become the
	/// current ones, the current ones the previous ones, so presses and releases show for one frame.
	/// </summary>
	public abstract class Controller
	{
		internal const float PressThreshold = 0.5f;

		private readonly Dictionary<int, float> _live = new Dictionary<int, float>();
		private Dictionary<int, float> _current = new Dictionary<int, float>();
		private Dictionary<int, float> _previous = new Dictionary<int, float>();

		protected Controller(int id, string name, string hardwareIdentifier, ControllerType type)
		{
			this.id = id;
			this.name = name;
			this.hardwareIdentifier = hardwareIdentifier;
			this.type = type;
			lastActiveStamp = -1;
		}

		public int id { get; private set; }

		public string name { get; private set; }

		public string hardwareIdentifier { get; private set; }

		public ControllerType type { get; private set; }

		public abstract IList<ControllerElementIdentifier> ElementIdentifiers { get; }

		/// <summary>
		/// The snapshot number in which an element of this controller last moved to a new active
		/// value, or -1.
		/// </summary>
		internal long lastActiveStamp { get; private set; }

		public ControllerElementIdentifier GetElementIdentifierById(int elementIdentifierId)
		{
			IList<ControllerElementIdentifier> elements = ElementIdentifiers;
			for (int i = 0; i < elements.Count; i++)
			{
				if (elements[i].id == elementIdentifierId)
				{
					return elements[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Stand-in only: sets the value an element reads from the next frame on (1 pressed, 0
		/// released; -1 to 1 for an axis).
		/// </summary>
		public void SetElementValue(int elementIdentifierId, float value)
		{
			if (value == 0f)
			{
				_live.Remove(elementIdentifierId);
			}
			else
			{
				_live[elementIdentifierId] = value;
			}
		}

		internal float GetValue(int elementIdentifierId, bool previousFrame)
		{
			float value;
			(previousFrame ? _previous : _current).TryGetValue(elementIdentifierId, out value);
			return value;
		}

		internal static bool IsPressed(float value)
		{
			return value >= PressThreshold || value <= -PressThreshold;
		}

		internal bool IsPressed(int elementIdentifierId, bool previousFrame)
		{
			return IsPressed(GetValue(elementIdentifierId, previousFrame));
		}

		internal void Snapshot(long stamp)
		{
			_previous = _current;
			_current = new Dictionary<int, float>(_live);
			foreach (KeyValuePair<int, float> pair in _current)
			{
				if (GetValue(pair.Key, true) != pair.Value)
				{
					lastActiveStamp = stamp;
					break;
				}
			}
		}

		/// <summary>
		/// Elements pressed in the current snapshot and not in the previous one, by element id.
		/// </summary>
		internal List<int> ElementsDown()
		{
			List<int> down = new List<int>();
			foreach (KeyValuePair<int, float> pair in _current)
			{
				if (IsPressed(pair.Value) && !IsPressed(pair.Key, true))
				{
					down.Add(pair.Key);
				}
			}
			down.Sort();
			return down;
		}

		internal void ClearValues()
		{
			_live.Clear();
			_current.Clear();
			_previous.Clear();
		}
	}
}
