/*
 * Checks how the saved language choice in GameplaySettings reaches Localization, and how
 * LocalizeEnableGameObject shows the child of a page that matches it. Language changes are applied
 * only once the EULA_SHOWN pref is set, and they survive a save and reload of the player's prefs.
 * Localization.language is static, so each test restores it in finally.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LocalizationTests
{
	[Fact]
	public void TheSavedLanguageIsAppliedOnceTheAgreementsWereShown()
	{
		using (SaveWorld world = new SaveWorld())
		{
			PlayerSetup main = world.LoadMainPlayer();
			string before = Localization.language;
			try
			{
				GameplaySettings gameplay = GameSettings.CurrentSettings.GameplaySettings;
				gameplay.language = (int)GameplaySettings.Language.German;
				// MarkedChanged stores the change; ApplySettings is what pushes it to
				// Localization.
				gameplay.MarkedChanged(true);

				// Before the EULA the language is left as it is.
				Localization.language = "English";
				// With EULA_SHOWN not yet set, applying leaves the language alone.
				GameSettings.CurrentSettings.ApplySettings();
				Assert.Equal("English", Localization.language);

				main.Prefs.SetInt("EULA_SHOWN", 1);
				GameSettings.CurrentSettings.ApplySettings();
				Assert.Equal("German", Localization.language);

				// The next start reads it back and applies it.
				main.platformData.SavePrefs(false);
				Localization.language = "English";
				PlatformPlayerData next = new PlatformPlayerData(0);
				world.LoadPrefs(next);
				// The main player's prefs are replaced by the ones read back, so LoadFormPrefs and
				// ApplySettings see the reloaded EULA flag and language.
				main.platformData.prefs.SetCustomPrefs(next.prefs.Data);
				GameSettings.CurrentSettings.LoadFormPrefs(next);
				GameSettings.CurrentSettings.ApplySettings();
				Assert.Equal("German", Localization.language);
				Assert.Equal((int)GameplaySettings.Language.German, GameSettings.CurrentSettings.GameplaySettings.language);
			}
			finally
			{
				Localization.language = before;
			}
		}
	}

	[Fact]
	public void APageShowsTheObjectOfTheCurrentLanguageOrItsDefault()
	{
		using (SaveWorld world = new SaveWorld())
		{
			world.LoadMainPlayer();
			string before = Localization.language;
			GameObject page = new GameObject("Page");
			try
			{
				// The page starts inactive, so activating it is what makes the component choose an
				// object.
				page.SetActive(false);
				LocalizeEnableGameObject localize = page.AddComponent<LocalizeEnableGameObject>();
				localize.defaultActiveGO = new GameObject("Default");
				GameObject japanese = new GameObject("Japanese");
				GameObject german = new GameObject("German");
				// All three objects are children of the page, so destroying the page in finally
				// removes them too.
				foreach (GameObject go in new[] { localize.defaultActiveGO, japanese, german })
				{
					go.transform.SetParent(page.transform, false);
				}
				localize.activeGameObjectPerLanguage = new List<LocalizeEnableGameObject.LanguagePair>
				{
					new LocalizeEnableGameObject.LanguagePair { language = GameplaySettings.Language.Japanese, go = japanese },
					new LocalizeEnableGameObject.LanguagePair { language = GameplaySettings.Language.German, go = german },
				};

				world.Main.Prefs.SetInt("EULA_SHOWN", 1);
				GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.German;
				GameSettings.CurrentSettings.GameplaySettings.ApplySettings();
				page.SetActive(true);
				Assert.True(german.activeSelf);
				Assert.False(japanese.activeSelf);
				Assert.False(localize.defaultActiveGO.activeSelf);

				page.SetActive(false);
				// French has no pair in the list, so the default object is shown and German is
				// hidden.
				GameSettings.CurrentSettings.GameplaySettings.language = (int)GameplaySettings.Language.French;
				GameSettings.CurrentSettings.GameplaySettings.ApplySettings();
				page.SetActive(true);
				Assert.True(localize.defaultActiveGO.activeSelf);
				Assert.False(german.activeSelf);
			}
			finally
			{
				Object.DestroyImmediate(page);
				Localization.language = before;
			}
		}
	}
}
