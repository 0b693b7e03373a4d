/*
 * Binds the gameplay settings to option buttons: player name, language, matchmaking region, input
 * display, connection info and extended matchmaking. Two further buttons open the terms of service
 * and privacy policy pages. InitUI fills the option lists, subscribes handlers and shows stored
 * values; every widget except language is skipped when unassigned. Language names are mapped both
 * ways by two switch statements, so a display string must match in both. The name, language and
 * region handlers call SaveChanges, which flags the gameplay settings only while the tab is
 * visible.
 */
using UnityEngine;

public class TabViewSettingsGameplay : TabViewSaveChanges
{
	public UIOptionsButton language;
	public UIOptionsButton playerName;
    public UIOptionsButton matchmakingRegion;
	public UIOptionsButton displayInput;
    public UIOptionsButton displayConnectionInfo;
    public UIOptionsButton extendMatchmaking;
    public UISelectableWidget buttonTermsOfService;
    public UISelectableWidget buttonPrivacyPolicy;


	private GameplaySettings _gameplaySettings;

	protected override void InitSettings ()
	{

	}

	/// <summary>
	/// List order fixes the option indices: English 0, French 1, German 2, Japanese 3, Italian 4,
	/// Spanish 5, and Chinese 6 only when the debug flag is set.
	/// </summary>
	void SetLanguagesText() {
		var displayNames = new System.Collections.Generic.List<string>();
        displayNames.Add(GetDisplayTextForLanguage(GameplaySettings.Language.English));
        displayNames.Add(GetDisplayTextForLanguage(GameplaySettings.Language.French));
        displayNames.Add(GetDisplayTextForLanguage(GameplaySettings.Language.German));
        displayNames.Add(GetDisplayTextForLanguage(GameplaySettings.Language.Japanese));
        displayNames.Add(GetDisplayTextForLanguage(GameplaySettings.Language.Italian));
        displayNames.Add(GetDisplayTextForLanguage(GameplaySettings.Language.Spanish));

		if (GameplayController.DEBUG.useLanguageChinese) {
			displayNames.Add(GetDisplayTextForLanguage(GameplaySettings.Language.Chinese));
		}
		language.SetOptions (displayNames);
	}

    /// <summary>
    /// Any value without a case falls back to "English".
    /// </summary>
    private string GetDisplayTextForLanguage(GameplaySettings.Language language) {
        string foundDisplayName;
        switch (language) {
            case GameplaySettings.Language.English:
                foundDisplayName = "English";
                break;
            case GameplaySettings.Language.French:
                foundDisplayName = "Français";
                break;
            case GameplaySettings.Language.German:
                foundDisplayName = "Deutsch";
                break;
            case GameplaySettings.Language.Italian:
                foundDisplayName = "Italiano";
                break;
            case GameplaySettings.Language.Spanish:
                foundDisplayName = "Español";
                break;
            case GameplaySettings.Language.Japanese:
                foundDisplayName = "日本語";
                break;
            case GameplaySettings.Language.Chinese:
                foundDisplayName = "中国";
                break;
            default:
                foundDisplayName = "English";
                break;
        }
        return foundDisplayName;
    }

	protected override void InitUI ()
	{
		_gameplaySettings = GameSettings.CurrentSettings.GameplaySettings;
		// Unity's object truth test skips widgets left unassigned in the inspector.
		if (playerName) {
			playerName.OnOptionChanged += PlayerName_OnOptionChanged;
			playerName.SetCurrentOption (System.Convert.ToInt32 (_gameplaySettings.playerName), true);
		}
		SetLanguagesText ();
		// language is dereferenced here before the check below, so unlike the other widgets the
		// language button must be assigned.
		language.parent.gameObject.SetActive (true);
		if (language) {
			language.OnOptionChanged+= Language_OnOptionChanged;
			// The stored language int is used directly as the option index.
			language.SetCurrentOption (_gameplaySettings.language, true);
		}

	
		if (matchmakingRegion) {
            matchmakingRegion.OnOptionChanged += MatchmakingRegion_OnOptionChanged;

            var displayNames = new System.Collections.Generic.List<string>();
            var optionValues = new System.Collections.Generic.List<object>();
            // Adds one entry per enum value in declaration order, showing its description and
            // carrying its int value. Because of that value, the stored region is selected by
            // value rather than by index.
            foreach (MatchmakingRegion m in System.Enum.GetValues(typeof(MatchmakingRegion)))
            {
                displayNames.Add(m.GetDescription());
                optionValues.Add((int)m);
            }
            matchmakingRegion.SetOptions(displayNames, optionValues);
            matchmakingRegion.SetCurrentOptionByValue(_gameplaySettings.matchmakingRegion, true);
		}

		if (displayInput) {
			displayInput.OnOptionChanged += DisplayInput_OnOptionChanged;
			displayInput.SetCurrentOption (_gameplaySettings.displayInput, true);
		}

		if (displayConnectionInfo){
			displayConnectionInfo.OnOptionChanged += DisplayConnectionInfo_OnOptionChanged;
			displayConnectionInfo.SetCurrentOption (System.Convert.ToInt32(_gameplaySettings.displayConnectionInfo), true);
		}

		if (extendMatchmaking){
			extendMatchmaking.OnOptionChanged += ExtendMatchmaking_OnOptionChanged;
			extendMatchmaking.SetCurrentOption (System.Convert.ToInt32(_gameplaySettings.extendMatchmaking), true);
		}


        _gameplaySettings.OnSettingUpdated += OnSettingsUpdated;
        
        if (buttonTermsOfService) {
            buttonTermsOfService.OnButtonClick += ButtonTermsOfService_OnButtonClick;
        }

        if (buttonPrivacyPolicy) {
            buttonPrivacyPolicy.OnButtonClick += ButtonPrivacyPolicy_OnButtonClick;
        }
	}

    private void ButtonPrivacyPolicy_OnButtonClick(UISelectableWidget arg1, int arg2) {
        // Both buttons ignore their arguments and hand off to the main menu controller singleton.
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.agreementPrivacyPolicy);
    }

    private void ButtonTermsOfService_OnButtonClick(UISelectableWidget arg1, int arg2) {
        BaseMenuController<MainMenuController>.Instance.ShowTermsOfService(false); 
    }

    void OnSettingsUpdated(){
		// Only a hidden tab is resynced from the settings object.
		if (!IsVisible){

			if (playerName) {
				playerName.SetCurrentOption (System.Convert.ToInt32(_gameplaySettings.playerName), true);
			}
			if (language) {
				language.SetCurrentOption (_gameplaySettings.language,true);
			}
			if (displayInput) {
				displayInput.SetCurrentOption (_gameplaySettings.displayInput, true);
			}
			if (displayConnectionInfo) {
				displayConnectionInfo.SetCurrentOption (System.Convert.ToInt32 (_gameplaySettings.displayConnectionInfo), true);
			}
			if (extendMatchmaking) {
				extendMatchmaking.SetCurrentOption (System.Convert.ToInt32 (_gameplaySettings.extendMatchmaking), true);
			}
		}
	}

	public override void Show(){
		base.Show();
		SettingsMenuView parent=(SettingsMenuView)parentMenuView;
		if (parent){
			parent.inputTipResetToDefaults.gameObject.SetActive(false);
		}
	}
	protected override void OnDestroy ()
	{
		if (playerName) {
			playerName.OnOptionChanged -= PlayerName_OnOptionChanged;
		}

		if(matchmakingRegion){
            matchmakingRegion.OnOptionChanged -= MatchmakingRegion_OnOptionChanged;
		}

		if (displayInput) {
			displayInput.OnOptionChanged -= DisplayInput_OnOptionChanged;
		}
		if (displayConnectionInfo){
			displayConnectionInfo.OnOptionChanged -= DisplayConnectionInfo_OnOptionChanged;
		}
		if (extendMatchmaking){
			extendMatchmaking.OnOptionChanged -= ExtendMatchmaking_OnOptionChanged;
		}
		if (language) {
			language.OnOptionChanged-=Language_OnOptionChanged;
		}
		if (_gameplaySettings != null) {
			_gameplaySettings.OnSettingUpdated -= OnSettingsUpdated;
		}
        if (buttonTermsOfService) {
            buttonTermsOfService.OnButtonClick -= ButtonTermsOfService_OnButtonClick;
        }

        if (buttonPrivacyPolicy) {
            buttonPrivacyPolicy.OnButtonClick -= ButtonPrivacyPolicy_OnButtonClick;
        }
	}

	public override void SaveChanges(){
		if (IsVisible){
			GameSettings.CurrentSettings.GameplaySettings.MarkedChanged(true);
		}
	}

	void PlayerName_OnOptionChanged (int idx, string name)
	{
		// Any nonzero index gives true.
		_gameplaySettings.playerName = System.Convert.ToBoolean (idx);
		SaveChanges();
	}

    /// <summary>
    /// The inverse of GetDisplayTextForLanguage. Any unmatched string, including "English", gives
    /// English, so the two switches must stay in step.
    /// </summary>
    public static GameplaySettings.Language GetLanguageForDisplayString(string displayName) {
        GameplaySettings.Language language;
        switch (displayName) {
            case "Français":
                language = GameplaySettings.Language.French;
            break;
            case "Deutsch":
                language = GameplaySettings.Language.German;
            break;
            case "日本語":
                language = GameplaySettings.Language.Japanese;
            break;
            case "中国":
                language = GameplaySettings.Language.Chinese;
            break;
            case "Italiano":
                language = GameplaySettings.Language.Italian;
            break;
            case "Español":
                language = GameplaySettings.Language.Spanish;
            break;
            default:
                language = GameplaySettings.Language.English;
            break;
        }
        return language;
    }

    void Language_OnOptionChanged (int idx, string name)
	{

        GameplaySettings.Language language = GetLanguageForDisplayString(name);
		// The localization language is set to the enum name, for example "French".
		Localization.language = language.ToString();
		_gameplaySettings.language = (int)language;
        SaveChanges();
        // The parent view is refreshed so its text is drawn again in the new language.
        parentMenuView.Refresh();
    }

    void MatchmakingRegion_OnOptionChanged (int idx, string name)
	{
		// Stores the option's carried enum value, not its index, matching how InitUI filled the
		// list.
		_gameplaySettings.matchmakingRegion = (int)matchmakingRegion.GetCurrentValue();
		SaveChanges();
	}

	void DisplayInput_OnOptionChanged (int idx, string name)
	{
		// The option index is stored directly as the setting value.
		_gameplaySettings.displayInput = idx;
	}

	void DisplayConnectionInfo_OnOptionChanged (int idx, string name)
	{
		// Any nonzero index gives true.
		_gameplaySettings.displayConnectionInfo = System.Convert.ToBoolean(idx);
	}

	void ExtendMatchmaking_OnOptionChanged (int idx, string name)
	{
		_gameplaySettings.extendMatchmaking = System.Convert.ToBoolean(idx);
	}
}
