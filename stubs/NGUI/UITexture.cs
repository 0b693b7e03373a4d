// Stand-in for NGUI's UITexture: a widget showing one texture.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] private Texture _texture;

	public Texture mainTexture
	{
		get { return _texture; }
		set { _texture = value; }
	}
}
