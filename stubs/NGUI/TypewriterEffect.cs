// Stand-in for NGUI's TypewriterEffect: reveals its label's text a few characters at a time while enabled.
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 20;

	private UILabel _label;
	private string _fullText;
	private float _shown;
	private string _lastShown;

	private void OnEnable()
	{
		_label = GetComponent<UILabel>();
		_fullText = _label != null ? _label.text : "";
		_shown = 0f;
		_lastShown = "";
		if (_label != null)
		{
			_label.text = "";
		}
	}

	private void OnDisable()
	{
		// Stopped early: the whole text shows.
		if (_label != null && _fullText != null && _shown < _fullText.Length)
		{
			_label.text = _fullText;
		}
	}

	private void Update()
	{
		if (_label == null)
		{
			enabled = false;
			return;
		}
		if (_label.text != _lastShown)
		{
			// The text was changed from outside: type the new one from the start.
			_fullText = _label.text;
			_shown = 0f;
		}
		_shown += Mathf.Max(1, charsPerSecond) * Time.unscaledDeltaTime;
		int count = Mathf.Min(_fullText.Length, Mathf.FloorToInt(_shown));
		_lastShown = _fullText.Substring(0, count);
		_label.text = _lastShown;
		if (count >= _fullText.Length)
		{
			enabled = false;
		}
	}
}
