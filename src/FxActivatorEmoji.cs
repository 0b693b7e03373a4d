/*
 * Sets the texture shown on the emoji icon's material.
 */
using UnityEngine;

public class FxActivatorEmoji : FxActivator
{
	public void Setup(Texture emojiTexture)
	{
		this.emojiIcon.material.mainTexture = emojiTexture;
	}

	public MeshRenderer emojiIcon;
}
