// Stand-in for PlayMaker's Fsm, FsmState, FsmTransition and FsmVariables: a state machine whose states run actions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class FsmTransition
	{
		public FsmEvent FsmEvent;

		public string ToState;
	}

	[Serializable]
	public class FsmState
	{
		public string Name;

		public List<FsmStateAction> Actions = new List<FsmStateAction>();

		public List<FsmTransition> Transitions = new List<FsmTransition>();

		public FsmState AddTransition(FsmEvent fsmEvent, string toState)
		{
			Transitions.Add(new FsmTransition { FsmEvent = fsmEvent, ToState = toState });
			return this;
		}

		internal bool AllActionsFinished()
		{
			for (int i = 0; i < Actions.Count; i++)
			{
				if (!Actions[i].Finished)
				{
					return false;
				}
			}
			return true;
		}

		internal string TargetOf(FsmEvent fsmEvent)
		{
			for (int i = 0; i < Transitions.Count; i++)
			{
				if (Transitions[i].FsmEvent != null && Transitions[i].FsmEvent.Name == fsmEvent.Name)
				{
					return Transitions[i].ToState;
				}
			}
			return null;
		}
	}

	[Serializable]
	public class FsmVariables
	{
		public List<NamedVariable> Variables = new List<NamedVariable>();

		public void Add(NamedVariable variable)
		{
			Variables.Add(variable);
		}

		/// <summary>
		/// The GameObject variable of that name, or null when the FSM has none.
		/// </summary>
		public FsmGameObject GetFsmGameObject(string name)
		{
			for (int i = 0; i < Variables.Count; i++)
			{
				FsmGameObject variable = Variables[i] as FsmGameObject;
				if (variable != null && variable.Name == name)
				{
					return variable;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Entering a state calls each action's OnEnter; frames call OnUpdate on the unfinished ones.
	/// When all actions have finished the FSM sends FINISHED; an event moves it along the active
	/// state's transition of that name. Events sent while actions run are taken once they return.
	/// </summary>
	[Serializable]
	public class Fsm
	{
		public List<FsmState> States = new List<FsmState>();

		public string StartState;

		public FsmVariables Variables = new FsmVariables();

		private int _busy;
		private FsmState _pending;
		private bool _finishedSent;

		public PlayMakerFSM Owner { get; private set; }

		public FsmState ActiveState { get; private set; }

		public bool Started { get; private set; }

		public bool Finished { get; private set; }

		/// <summary>
		/// Adds a state running the given actions; the first state added is the start state.
		/// </summary>
		public FsmState AddState(string name, params FsmStateAction[] actions)
		{
			FsmState state = new FsmState { Name = name };
			state.Actions.AddRange(actions);
			States.Add(state);
			if (string.IsNullOrEmpty(StartState))
			{
				StartState = name;
			}
			return state;
		}

		public FsmState GetState(string name)
		{
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i].Name == name)
				{
					return States[i];
				}
			}
			return null;
		}

		public FsmGameObject GetFsmGameObject(string name)
		{
			return Variables.GetFsmGameObject(name);
		}

		/// <summary>
		/// A fresh, not started copy: its own states, actions and variables, as an instantiated
		/// PlayMakerFSM gets.
		/// </summary>
		public Fsm Copy()
		{
			Dictionary<NamedVariable, NamedVariable> copies = new Dictionary<NamedVariable, NamedVariable>();
			Fsm copy = new Fsm { StartState = StartState };
			foreach (NamedVariable variable in Variables.Variables)
			{
				copy.Variables.Add(CopyOf(variable, copies));
			}
			foreach (FsmState state in States)
			{
				FsmState stateCopy = new FsmState { Name = state.Name };
				stateCopy.Transitions.AddRange(state.Transitions);
				foreach (FsmStateAction action in state.Actions)
				{
					stateCopy.Actions.Add(action.Copy(copies));
				}
				copy.States.Add(stateCopy);
			}
			return copy;
		}

		internal static NamedVariable CopyOf(NamedVariable variable, Dictionary<NamedVariable, NamedVariable> copies)
		{
			NamedVariable copy;
			if (!copies.TryGetValue(variable, out copy))
			{
				copy = variable.Copy();
				copies.Add(variable, copy);
			}
			return copy;
		}

		public void Init(PlayMakerFSM owner)
		{
			Owner = owner;
			for (int i = 0; i < States.Count; i++)
			{
				for (int j = 0; j < States[i].Actions.Count; j++)
				{
					States[i].Actions[j].Fsm = this;
					States[i].Actions[j].State = States[i];
				}
			}
		}

		public void Start()
		{
			if (Started)
			{
				return;
			}
			Started = true;
			Finished = false;
			FsmState start = GetState(StartState);
			if (start == null)
			{
				Debug.LogError("FSM has no start state: " + StartState);
				return;
			}
			_pending = start;
			Process();
		}

		/// <summary>
		/// Leaves the active state, calling OnExit on its actions, and runs no more.
		/// </summary>
		public void Stop()
		{
			_pending = null;
			if (ActiveState != null)
			{
				FsmState state = ActiveState;
				ActiveState = null;
				ExitState(state);
			}
			Finished = true;
		}

		public void Update()
		{
			if (ActiveState == null || Finished)
			{
				return;
			}
			FsmState state = ActiveState;
			_busy++;
			try
			{
				for (int i = 0; i < state.Actions.Count && _pending == null && ActiveState == state; i++)
				{
					if (state.Actions[i].Active)
					{
						state.Actions[i].OnUpdate();
					}
				}
			}
			finally
			{
				_busy--;
			}
			Process();
		}

		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent == null || ActiveState == null || Finished)
			{
				return;
			}
			string target = ActiveState.TargetOf(fsmEvent);
			if (target == null)
			{
				return;
			}
			FsmState next = GetState(target);
			if (next == null)
			{
				Debug.LogError("FSM transition to a missing state: " + target);
				return;
			}
			_pending = next;
			Process();
		}

		internal void ActionFinished(FsmStateAction action)
		{
			if (action.State == ActiveState)
			{
				Process();
			}
		}

		/// <summary>
		/// Takes pending transitions and FINISHED events until the FSM rests; does nothing while
		/// an action of this FSM is still running.
		/// </summary>
		private void Process()
		{
			if (_busy > 0)
			{
				return;
			}
			while (!Finished)
			{
				if (_pending == null && ActiveState != null && !_finishedSent && ActiveState.AllActionsFinished())
				{
					_finishedSent = true;
					string target = ActiveState.TargetOf(FsmEvent.Finished);
					_pending = target != null ? GetState(target) : null;
				}
				if (_pending == null)
				{
					return;
				}
				FsmState next = _pending;
				_pending = null;
				if (ActiveState != null)
				{
					FsmState previous = ActiveState;
					ActiveState = null;
					ExitState(previous);
				}
				EnterState(next);
			}
		}

		private void EnterState(FsmState state)
		{
			ActiveState = state;
			_finishedSent = false;
			for (int i = 0; i < state.Actions.Count; i++)
			{
				state.Actions[i].Finished = false;
				state.Actions[i].Active = true;
			}
			_busy++;
			try
			{
				for (int i = 0; i < state.Actions.Count && _pending == null && ActiveState == state; i++)
				{
					if (!state.Actions[i].Finished)
					{
						state.Actions[i].OnEnter();
					}
				}
			}
			finally
			{
				_busy--;
			}
		}

		private void ExitState(FsmState state)
		{
			_busy++;
			try
			{
				for (int i = 0; i < state.Actions.Count; i++)
				{
					state.Actions[i].Active = false;
					state.Actions[i].OnExit();
				}
			}
			finally
			{
				_busy--;
			}
		}
	}
}
