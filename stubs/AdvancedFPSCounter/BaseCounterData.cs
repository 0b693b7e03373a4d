// Stands in for Advanced FPS Counter's BaseCounterData: one line of the counter, its colour and the text it shows.
using System;
using System.Text;
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter.CountersData
{
	[Serializable]
	public abstract class BaseCounterData
	{
		[SerializeField]
		protected bool enabled = true;

		[SerializeField]
		protected Color color;

		protected string colorCached;

		protected bool dirty;

		protected StringBuilder text;

		protected AFPSCounter main;

		internal virtual void Activate()
		{
			if (!enabled)
			{
				return;
			}
			if (text == null)
			{
				text = new StringBuilder(100);
			}
			else
			{
				text.Length = 0;
			}
		}

		internal virtual void Deactivate()
		{
			if (text != null)
			{
				text.Length = 0;
			}
			dirty = true;
		}

		internal virtual void UpdateValue()
		{
		}

		protected abstract void CacheCurrentColor();
	}
}
