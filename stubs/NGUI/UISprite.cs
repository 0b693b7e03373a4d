// Stand-in for NGUI's UISprite: a widget showing one sprite of an atlas, by name.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] private string _spriteName;
}
