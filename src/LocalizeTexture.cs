/*
 * On enable, sets the UI texture to the first pair whose language enum name equals
 * Localization.language, or otherwise to the default texture.
 */
using System;
using UnityEngine;

public class LocalizeTexture : MonoBehaviour
{
	public UITexture uiTexture;

	public Texture defaultTexture;

	public System.Collections.Generic.List<LocalizeTexture.LanguagePair> texturesPerLanguage;

	[Serializable]
	public class LanguagePair
	{
		public GameplaySettings.Language language;

		public Texture texture;
	}

	private void OnEnable()
	{
		foreach (LocalizeTexture.LanguagePair languagePair in this.texturesPerLanguage)
		{
			if (languagePair.language.ToString() == Localization.language)
			{
				this.uiTexture.mainTexture = languagePair.texture;
				return;
			}
		}
		// Reached only when no pair matched, which includes an empty list.
		this.uiTexture.mainTexture = this.defaultTexture;
	}
}
