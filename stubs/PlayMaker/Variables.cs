// Stand-in for PlayMaker's FSM variables: named holders of one value each.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public abstract class NamedVariable
	{
		public string Name { get; set; }

		/// <summary>
		/// True when the action's field was left on "None": bound to no variable.
		/// </summary>
		public bool IsNone { get; set; }

		internal virtual NamedVariable Copy()
		{
			return (NamedVariable)MemberwiseClone();
		}
	}

	[Serializable]
	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }
	}

	[Serializable]
	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }
	}

	[Serializable]
	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }

		public static implicit operator FsmFloat(float value)
		{
			return new FsmFloat { Value = value };
		}
	}

	[Serializable]
	public class FsmString : NamedVariable
	{
		public string Value { get; set; }
	}

	[Serializable]
	public class FsmObject : NamedVariable
	{
		public UnityEngine.Object Value { get; set; }
	}

	[Serializable]
	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }
	}

	[Serializable]
	public class FsmMaterial : NamedVariable
	{
		public Material Value { get; set; }
	}

	[Serializable]
	public class FsmVector2 : NamedVariable
	{
		public Vector2 Value { get; set; }
	}

	[Serializable]
	public class FsmVector3 : NamedVariable
	{
		public Vector3 Value { get; set; }
	}

	/// <summary>
	/// Holds a boxed member of the enum named by the field's ObjectType attribute.
	/// </summary>
	[Serializable]
	public class FsmEnum : NamedVariable
	{
		public Enum Value { get; set; }
	}

	[Serializable]
	public class FsmArray : NamedVariable
	{
		private object[] _values = new object[0];

		public object[] Values
		{
			get { return _values; }
			set { _values = value ?? new object[0]; }
		}

		public int Length
		{
			get { return _values.Length; }
		}

		internal override NamedVariable Copy()
		{
			FsmArray copy = (FsmArray)base.Copy();
			copy._values = (object[])_values.Clone();
			return copy;
		}
	}

	/// <summary>
	/// An event is known by its name; a state's transitions match events by name.
	/// </summary>
	[Serializable]
	public class FsmEvent
	{
		public static readonly FsmEvent Finished = new FsmEvent("FINISHED");

		public FsmEvent(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
