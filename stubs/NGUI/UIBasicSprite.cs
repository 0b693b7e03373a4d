// Stand-in for NGUI's UIBasicSprite: the shared base of sprites and textures (flip, fill amount).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Flip
	{
		Nothing,
		Horizontally,
	}

	[SerializeField] private Flip _flip = Flip.Nothing;
	[SerializeField] private float _fillAmount = 1f;

	public Flip flip
	{
		get { return _flip; }
		set { _flip = value; }
	}

	/// <summary>How much of the sprite is shown, 0 to 1.</summary>
	public float fillAmount
	{
		get { return _fillAmount; }
		set { _fillAmount = Mathf.Clamp01(value); }
	}
}
