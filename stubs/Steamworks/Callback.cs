// Stand-in for Steamworks.NET's Callback<T> and CallResult<T>, with the queue that SteamAPI.RunCallbacks drains.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// Receives every posted T while registered.
	/// </summary>
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate _func;

		private Callback(DispatchDelegate func)
		{
			_func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			CallbackDispatcher.Register(typeof(T), callback);
			return callback;
		}

		public void Unregister()
		{
			CallbackDispatcher.Unregister(typeof(T), this);
		}

		internal void Invoke(T value)
		{
			_func(value);
		}
	}

	/// <summary>
	/// Receives the result of one API call, once.
	/// </summary>
	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private SteamAPICall_t _call = SteamAPICall_t.Invalid;
		private APIDispatchDelegate _func;

		public void Set(SteamAPICall_t call, APIDispatchDelegate func)
		{
			Cancel();
			_call = call;
			_func = func;
			if (call != SteamAPICall_t.Invalid)
			{
				CallbackDispatcher.RegisterResult(call, this);
			}
		}

		public bool IsActive()
		{
			return _call != SteamAPICall_t.Invalid;
		}

		public void Cancel()
		{
			if (IsActive())
			{
				CallbackDispatcher.UnregisterResult(_call);
			}
			_call = SteamAPICall_t.Invalid;
			_func = null;
		}

		internal void Invoke(T value, bool failure)
		{
			APIDispatchDelegate func = _func;
			_call = SteamAPICall_t.Invalid;
			_func = null;
			func(value, failure);
		}
	}

	/// <summary>
	/// Callbacks and call results wait here, in order, until SteamAPI.RunCallbacks runs them on the
	/// calling thread. The broker connection's reader thread adds work here too.
	/// </summary>
	internal static class CallbackDispatcher
	{
		private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
		private static readonly Dictionary<Type, List<object>> _callbacks = new Dictionary<Type, List<object>>();
		private static readonly Dictionary<ulong, object> _results = new Dictionary<ulong, object>();
		private static ulong _lastCall;

		public static SteamAPICall_t NewCall()
		{
			_lastCall++;
			return new SteamAPICall_t(_lastCall);
		}

		public static void Register(Type type, object callback)
		{
			List<object> list;
			if (!_callbacks.TryGetValue(type, out list))
			{
				list = new List<object>();
				_callbacks.Add(type, list);
			}
			list.Add(callback);
		}

		public static void Unregister(Type type, object callback)
		{
			List<object> list;
			if (_callbacks.TryGetValue(type, out list))
			{
				list.Remove(callback);
			}
		}

		public static void RegisterResult(SteamAPICall_t call, object callResult)
		{
			_results[call.m_SteamAPICall] = callResult;
		}

		public static void UnregisterResult(SteamAPICall_t call)
		{
			_results.Remove(call.m_SteamAPICall);
		}

		/// <summary>
		/// Queues work for the next RunCallbacks.
		/// </summary>
		public static void Enqueue(Action action)
		{
			_queue.Enqueue(action);
		}

		public static void Post<T>(T value)
		{
			Enqueue(delegate { Dispatch(value); });
		}

		public static void PostResult<T>(SteamAPICall_t call, T value, bool failure)
		{
			Enqueue(delegate { DispatchResult(call, value, failure); });
		}

		/// <summary>
		/// Calls every registered Callback&lt;T&gt; now.
		/// </summary>
		public static void Dispatch<T>(T value)
		{
			List<object> list;
			if (!_callbacks.TryGetValue(typeof(T), out list))
			{
				return;
			}
			object[] callbacks = list.ToArray();
			for (int i = 0; i < callbacks.Length; i++)
			{
				try
				{
					((Callback<T>)callbacks[i]).Invoke(value);
				}
				catch (Exception e)
				{
					SteamAPI.LogException(e);
				}
			}
		}

		public static void DispatchResult<T>(SteamAPICall_t call, T value, bool failure)
		{
			object callResult;
			if (!_results.TryGetValue(call.m_SteamAPICall, out callResult))
			{
				return;
			}
			_results.Remove(call.m_SteamAPICall);
			CallResult<T> typed = callResult as CallResult<T>;
			if (typed == null)
			{
				return;
			}
			try
			{
				typed.Invoke(value, failure);
			}
			catch (Exception e)
			{
				SteamAPI.LogException(e);
			}
		}

		/// <summary>
		/// Runs what was queued before this call; work queued meanwhile waits for the next run.
		/// </summary>
		public static void Run()
		{
			int count = _queue.Count;
			Action action;
			for (int i = 0; i < count && _queue.TryDequeue(out action); i++)
			{
				action();
			}
		}

		public static void DropQueued()
		{
			Action action;
			while (_queue.TryDequeue(out action))
			{
			}
		}
	}
}
