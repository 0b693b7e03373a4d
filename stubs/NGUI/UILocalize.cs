// Stand-in for NGUI's UILocalize: puts the localized text of its key on the label of its object.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	/// <summary>The text key; the label's own text when not set.</summary>
	public string key;

	private void OnEnable()
	{
		OnLocalize();
	}

	private void OnLocalize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(key))
		{
			key = label.text;
		}
		if (!string.IsNullOrEmpty(key))
		{
			label.text = Localization.Get(key);
		}
	}
}
