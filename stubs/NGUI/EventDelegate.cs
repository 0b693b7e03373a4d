// Stand-in for NGUI's EventDelegate: a callback kept in a list and called by Execute.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	private Callback _callback;

	public EventDelegate(Callback call)
	{
		_callback = call;
	}

	public void Execute()
	{
		if (_callback != null)
		{
			_callback();
		}
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		// A copy, so that a callback may add to or remove from the list.
		EventDelegate[] copy = list.ToArray();
		for (int i = 0; i < copy.Length; ++i)
		{
			if (copy[i] != null)
			{
				copy[i].Execute();
			}
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i]._callback == callback)
			{
				return list[i];
			}
		}
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return false;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i]._callback == callback)
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
