/*
 * Adds an IUPS readout to the AFPSCounter overlay that shows GameplayController.Instance.IUPS as
 * coloured rich text. Activate caches three colour-prefix strings and starts the UpdateIUPSCounter
 * coroutine on the main counter. UpdateValue rebuilds the text with a colour chosen from the
 * latest value. Deactivate stops the coroutine so that the next Activate can start it again.
 */
using CodeStage.AdvancedFPSCounter;
using CodeStage.AdvancedFPSCounter.CountersData;
using System;
using UnityEngine;

[Serializable]
public class IUPSCounterData : BaseCounterData
{
	private const string COROUTINE_NAME = "UpdateIUPSCounter";

	private const string FPS_TEXT_START = "<color=#{0}><b>IUPS: ";

	private const string FPS_TEXT_END = "</b></color>";

	[SerializeField]
	private Color colorWarning = new Color32(236, 224, 88, 255);

	[SerializeField]
	private Color colorCritical = new Color32(249, 91, 91, 255);

	/// <summary>
	/// These hold the formatted colour prefix strings so the text can be rebuilt without formatting
	/// each time.
	/// </summary>
	private string colorWarningCached;

	private string colorCriticalCached;

	private bool inited;

	private int lastValue;

	public IUPSCounterData()
	{
		this.color = new Color32(85, 218, 102, 255);
	}

	internal override void Activate()
	{
		if (!this.enabled)
		{
			return;
		}
		base.Activate();
		if (this.main.OperationMode == OperationMode.Normal)
		{
			if (this.colorCached == null)
			{
				this.CacheCurrentColor();
			}
			if (this.colorWarningCached == null)
			{
				this.CacheWarningColor();
			}
			if (this.colorCriticalCached == null)
			{
				this.CacheCriticalColor();
			}
			// Before any value is read, the text shows 0 in the critical colour.
			this.text.Append(this.colorCriticalCached).Append("0").Append("</b></color>");
			this.dirty = true;
		}
		// The inited flag keeps the coroutine from being started twice. Deactivate clears the
		// flag.
		if (!this.inited)
		{
			this.main.StartCoroutine("UpdateIUPSCounter");
			this.inited = true;
		}
	}

	internal override void Deactivate()
	{
		base.Deactivate();
		this.main.StopCoroutine("UpdateIUPSCounter");
		this.inited = false;
	}

	protected override void CacheCurrentColor()
	{
		string str = AFPSCounter.Color32ToHex(this.color);
		this.colorCached = string.Format("<color=#{0}><b>IUPS: ", str);
	}

	protected void CacheWarningColor()
	{
		string str = AFPSCounter.Color32ToHex(this.colorWarning);
		this.colorWarningCached = string.Format("<color=#{0}><b>IUPS: ", str);
	}

	protected void CacheCriticalColor()
	{
		string str = AFPSCounter.Color32ToHex(this.colorCritical);
		this.colorCriticalCached = string.Format("<color=#{0}><b>IUPS: ", str);
	}

	internal override void UpdateValue()
	{
		base.UpdateValue();
		if (!this.enabled)
		{
			return;
		}
		// The text is rebuilt only when dirty is set, and a change in the value sets it here.
		int iUPS = GameplayController.Instance.IUPS;
		if (iUPS != this.lastValue)
		{
			this.lastValue = iUPS;
			this.dirty = true;
		}
		if (this.dirty && this.main.OperationMode == OperationMode.Normal)
		{
			string oldValue;
			// Values of 60 or more use the normal colour, values of 45 or less use the critical
			// colour, and values from 46 to 59 use the warning colour. For example, 50 is shown in
			// the warning colour.
			if (this.lastValue >= 60)
			{
				oldValue = this.colorCached;
			}
			else if (this.lastValue <= 45)
			{
				oldValue = this.colorCriticalCached;
			}
			else
			{
				oldValue = this.colorWarningCached;
			}
			// Clearing the builder first leaves only the latest value in the text.
			this.text.Length = 0;
			this.text.Append(oldValue).Append(this.lastValue).Append("</b></color>");
		}
	}
}
