// Stand-in for NGUI's UILocalize: puts the localized text of its key on the label of its object.
using System.Collections.Generic;
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	private static readonly List<UILocalize> _active = new List<UILocalize>();

	public string key;

	/// <summary>Sets the text on the label of this object.</summary>
	public string value
	{
		set
		{
			UILabel label = GetComponent<UILabel>();
			if (label != null)
			{
				label.text = value;
			}
		}
	}

	private void OnEnable()
	{
		_active.Add(this);
		OnLocalize();
	}

	private void OnDisable()
	{
		_active.Remove(this);
	}

	private void OnLocalize()
	{
		string k = string.IsNullOrEmpty(key) ? CurrentLabelText() : key;
		if (!string.IsNullOrEmpty(k))
		{
			key = k;
			value = Localization.Get(k);
		}
	}

	private string CurrentLabelText()
	{
		UILabel label = GetComponent<UILabel>();
		return label != null ? label.text : null;
	}

	internal static void RelocalizeAll()
	{
		UILocalize[] copy = _active.ToArray();
		for (int i = 0; i < copy.Length; ++i)
		{
			if (copy[i] != null)
			{
				copy[i].OnLocalize();
			}
		}
	}
}
