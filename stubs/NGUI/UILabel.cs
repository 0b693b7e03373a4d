// Stand-in for NGUI's UILabel: a widget that holds a text, its font and its gradient colours (nothing is drawn).
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] private string _text = "";
	[SerializeField] private UIFont _font;
	[SerializeField] private int _fontSize = 16;
	[SerializeField] private bool _applyGradient;
	[SerializeField] private Color _gradientTop = Color.white;
	[SerializeField] private Color _gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; }
	}

	public UIFont bitmapFont
	{
		get { return _font; }
		set { _font = value; }
	}

	public int fontSize
	{
		get { return _fontSize; }
		set { _fontSize = value; }
	}

	public bool applyGradient
	{
		get { return _applyGradient; }
		set { _applyGradient = value; }
	}

	public Color gradientTop
	{
		get { return _gradientTop; }
		set { _gradientTop = value; }
	}

	public Color gradientBottom
	{
		get { return _gradientBottom; }
		set { _gradientBottom = value; }
	}
}
