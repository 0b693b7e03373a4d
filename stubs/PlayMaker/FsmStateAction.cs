// Stand-in for PlayMaker's FsmStateAction: the base of every action a state runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public abstract class FsmStateAction
	{
		public Fsm Fsm { get; internal set; }

		public FsmState State { get; internal set; }

		/// <summary>
		/// True from the state's entry until the action finishes or the state is left.
		/// </summary>
		public bool Active { get; internal set; }

		public bool Finished { get; internal set; }

		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnExit()
		{
		}

		/// <summary>
		/// Ends the action; when every action of the state has finished, the FSM sends FINISHED.
		/// </summary>
		public void Finish()
		{
			Active = false;
			Finished = true;
			if (Fsm != null)
			{
				Fsm.ActionFinished(this);
			}
		}

		/// <summary>
		/// A copy of the action with its variable fields copied through the map, so that fields
		/// bound to the same variable stay bound to one copy.
		/// </summary>
		internal FsmStateAction Copy(Dictionary<NamedVariable, NamedVariable> copies)
		{
			FsmStateAction copy = (FsmStateAction)MemberwiseClone();
			for (Type type = GetType(); type != typeof(FsmStateAction); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					NamedVariable variable = field.GetValue(this) as NamedVariable;
					if (variable != null)
					{
						field.SetValue(copy, Fsm.CopyOf(variable, copies));
					}
				}
			}
			return copy;
		}

		/// <summary>
		/// Runs the coroutine on the PlayMakerFSM that owns this action's FSM.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Fsm.Owner.StartCoroutine(routine);
		}
	}
}
