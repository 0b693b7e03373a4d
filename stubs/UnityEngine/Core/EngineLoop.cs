// Stand-in-only API: the engine's frame loop, driven by the start and by tests.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private struct PendingDestroy
		{
			public Object Target;
			public double At;
		}

		private struct PendingInvoke
		{
			public MonoBehaviour Target;
			public MethodInfo Method;
			public double At;
		}

		internal static readonly List<GameObject> GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();

		private static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
		private static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();
		private static bool _shutDown;

		// A GameObject that is an asset, as a prefab is: in no scene, never active in the hierarchy, so its scripts get
		// no messages; Instantiate makes live copies. Parent children to it before adding their components.
		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name, false);
			go._isAsset = true;
			return go;
		}

		// One frame: scene loads, Start, FixedUpdate steps, Update, coroutines and Invoke, LateUpdate, end of frame, destroys.
		public static void Step()
		{
			if (_shutDown)
			{
				return;
			}
			// Each frame advances time by exactly 1/targetFrameRate seconds, or 1/60 when no rate
			// is set, whereas Unity measures real elapsed time; so N frames here always cover N
			// equal steps, however long the scripts take.
			float step = Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f;
			Time.frameCount++;
			Time.UnscaledFrameDelta = step;
			Time.UnscaledTimeExact += step;
			Time.FrameDelta = step * Time.timeScale;
			Time.TimeExact += Time.FrameDelta;

			SceneManagement.SceneManager.ProcessPending();
			CallStarts();

			while (Time.FixedTimeExact + Time.fixedDeltaTime <= Time.TimeExact + 1e-7)
			{
				Time.FixedTimeExact += Time.fixedDeltaTime;
				Time.InFixedStep = true;
				foreach (MonoBehaviour mb in Behaviours.ToArray())
				{
					if (mb._started && mb.isActiveAndEnabled)
					{
						Lifecycle.Call(mb, mb.Messages.FixedUpdate);
					}
				}
				Coroutines.ResumeFixed();
				Time.InFixedStep = false;
			}

			CallStarts();
			foreach (MonoBehaviour mb in Behaviours.ToArray())
			{
				if (mb._started && mb.isActiveAndEnabled)
				{
					Lifecycle.Call(mb, mb.Messages.Update);
				}
			}
			Coroutines.ResumeAfterUpdate();
			RunInvokes();
			foreach (MonoBehaviour mb in Behaviours.ToArray())
			{
				if (mb._started && mb.isActiveAndEnabled)
				{
					Lifecycle.Call(mb, mb.Messages.LateUpdate);
				}
			}
			Coroutines.ResumeEndOfFrame();
			RunDestroys();
		}

		// Runs the given number of frames, or fewer if Application.Quit is called.
		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !Application.QuitRequested; i++)
			{
				Step();
			}
			if (Application.QuitRequested)
			{
				ShutDown();
			}
		}

		// Runs frames until Application.Quit.
		public static void Run()
		{
			while (!Application.QuitRequested)
			{
				Step();
			}
			ShutDown();
		}

		private static void ShutDown()
		{
			if (_shutDown)
			{
				return;
			}
			_shutDown = true;
			foreach (MonoBehaviour mb in Behaviours.ToArray())
			{
				if (!mb.IsDead && mb._awoken)
				{
					Lifecycle.Call(mb, mb.Messages.OnApplicationQuit);
				}
			}
			Application.RaiseQuitting();
			foreach (GameObject go in GameObjects.ToArray())
			{
				if (!go._destroyed && ReferenceEquals(go.transform.parent, null))
				{
					go.DestroyNow();
				}
			}
		}

		private static void CallStarts()
		{
			foreach (MonoBehaviour mb in Behaviours.ToArray())
			{
				if (!mb._started && mb._awoken && mb.isActiveAndEnabled)
				{
					mb._started = true;
					MethodInfo start = mb.Messages.Start;
					if (start == null)
					{
						continue;
					}
					System.Collections.IEnumerator routine = Lifecycle.Invoke(mb, start, null) as System.Collections.IEnumerator;
					if (routine != null)
					{
						mb.StartCoroutine(routine);
					}
				}
			}
		}

		internal static void ScheduleDestroy(Object target, float delay)
		{
			_destroys.Add(new PendingDestroy { Target = target, At = Time.TimeExact + delay });
		}

		internal static void ScheduleInvoke(MonoBehaviour target, MethodInfo method, float delay)
		{
			_invokes.Add(new PendingInvoke { Target = target, Method = method, At = Time.TimeExact + delay });
		}

		private static void RunInvokes()
		{
			for (int i = 0; i < _invokes.Count; i++)
			{
				PendingInvoke p = _invokes[i];
				if (p.At > Time.TimeExact)
				{
					continue;
				}
				_invokes.RemoveAt(i--);
				if (!p.Target.IsDead)
				{
					Lifecycle.Invoke(p.Target, p.Method, null);
				}
			}
		}

		private static void RunDestroys()
		{
			for (int i = 0; i < _destroys.Count; i++)
			{
				PendingDestroy p = _destroys[i];
				if (p.At > Time.TimeExact + 1e-7)
				{
					continue;
				}
				_destroys.RemoveAt(i--);
				if (!p.Target._destroyed)
				{
					p.Target.DestroyNow();
				}
			}
		}
	}
}
