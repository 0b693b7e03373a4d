using UnityEngine;

/// <summary>
/// Reveals a label's text a few characters at a time (in real time) each time the object is
/// enabled or the text is set anew.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class UITypewriterEffect : MonoBehaviour
{
	public float charactersPerSecond = 40f;

	private UILabel _label;
	private string _fullText;
	private float _shown;

	void Awake()
	{
		_label = GetComponent<UILabel>();
	}

	void OnEnable()
	{
		Restart();
	}

	void Update()
	{
		if (_label.text != CurrentText())
		{
			// The text was set anew from outside.
			Restart();
		}

		if (_shown < _fullText.Length)
		{
			_shown = Mathf.Min(_fullText.Length, _shown + charactersPerSecond * Time.unscaledDeltaTime);
			_label.text = CurrentText();
		}
	}

	void Restart()
	{
		_fullText = _label.text ?? string.Empty;
		_shown = 0;
		_label.text = string.Empty;
	}

	string CurrentText()
	{
		return _fullText == null ? null : _fullText.Substring(0, Mathf.FloorToInt(_shown));
	}
}
