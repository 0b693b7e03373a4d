/*
 * On enable, shows one object chosen by the current language. A pair whose enum name equals
 * Localization.language replaces the default, and every pair that does not match is hidden.
 */
using System;
using UnityEngine;

public class LocalizeEnableGameObject : MonoBehaviour
{
	public GameObject defaultActiveGO;

	public System.Collections.Generic.List<LocalizeEnableGameObject.LanguagePair> activeGameObjectPerLanguage;

	[Serializable]
	public class LanguagePair
	{
		public GameplaySettings.Language language;

		public GameObject go;
	}

	private void OnEnable()
	{
		GameObject shown = this.defaultActiveGO;
		// With no main player setup, the loop is skipped and only the default object is activated.
		if (Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
		{
			foreach (LocalizeEnableGameObject.LanguagePair languagePair in this.activeGameObjectPerLanguage)
			{
				if (languagePair.language.ToString() == Localization.language)
				{
					shown = languagePair.go;
					this.defaultActiveGO.SetActive(false);
					continue;
				}
				languagePair.go.SetActive(false);
			}
		}
		shown.SetActive(true);
	}
}
