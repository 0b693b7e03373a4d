/*
 * Binds four volume sliders and two on/off option buttons to the audio settings object taken from
 * the current game settings. InitUI subscribes the handlers and then loads the stored values into
 * the widgets. Each handler writes its value straight back into that object and calls SaveChanges,
 * which flags the audio settings as changed only while the tab is visible. When the settings
 * object raises its update event, the widgets are resynced only while the tab is hidden.
 */
using UnityEngine;

public class TabViewSettingsAudio : TabViewSaveChanges  {

	public UISelectableSlider sliderMasterVolume;
	public UISelectableSlider sliderSFXVolume;
	public UISelectableSlider sliderMusicVolume;
	public UISelectableSlider sliderVoiceVolume;

	public UIOptionsButton optionPlayMusicInBackground;
	public UIOptionsButton optionToggleVoiceChat;


	private AudioSettings audioSettings;

	public override void Show(){
		base.Show();
		// This is a direct cast, so a parent of another type throws rather than giving null. The
		// reset-to-defaults tip is hidden for this tab, and the controls tab turns it back on in
		// its own Show.
		SettingsMenuView parent=(SettingsMenuView)parentMenuView;
		if (parent){
			parent.inputTipResetToDefaults.gameObject.SetActive(false);
		}
	}

	protected override void InitSettings ()
	{

	}

	protected override void InitUI ()
	{
		
		// The object is kept so that every handler below writes into the same shared settings
		// instance.
		audioSettings = GameSettings.CurrentSettings.AudioSettings;
		sliderMasterVolume.OnValueChanged+= SliderMasterVolume_OnValueChanged;
		sliderSFXVolume.OnValueChanged += SliderSFXVolume_OnValueChanged;
		sliderMusicVolume.OnValueChanged += SliderMusicVolume_OnValueChanged;
		sliderVoiceVolume.OnValueChanged += SliderVoiceVolume_OnValueChanged;
		optionPlayMusicInBackground.OnOptionChanged+= OptionPlayMusicInBackground_OnOptionChanged;
		optionToggleVoiceChat.OnOptionChanged += OptionToggleVoiceChat_OnOptionChanged;

		sliderMasterVolume.SetValue(audioSettings.masterVolume);
		sliderSFXVolume.SetValue (audioSettings.sfxVolume);
		sliderMusicVolume.SetValue (audioSettings.musicVolume);
		sliderVoiceVolume.SetValue (audioSettings.voiceVolume);
		// The boolean becomes option index 0 for false and 1 for true, which the handlers turn
		// back into a bool with Convert.ToBoolean.
		optionPlayMusicInBackground.SetCurrentOption(System.Convert.ToInt32(audioSettings.playMusicInBackground),false);
		optionToggleVoiceChat.SetCurrentOption (System.Convert.ToInt32(audioSettings.voiceChatEnabled),false);
		// Subscribed last, after the widgets already show the stored values.
		audioSettings.OnSettingUpdated += OnSettingsUpdated;

	}

	void OptionToggleVoiceChat_OnOptionChanged (int optionIndex, string optionName)
	{
		// Any nonzero index gives true, so index 1 turns voice chat on and index 0 turns it off.
		bool state = System.Convert.ToBoolean (optionIndex);
		audioSettings.voiceChatEnabled = state;
		SaveChanges ();
	}



	void OnSettingsUpdated(){
		// While the tab is visible, the widgets already hold what the user set, so only a hidden
		// tab is resynced from the settings object.
		if (!IsVisible){
			sliderMasterVolume.SetValue(audioSettings.masterVolume);
			sliderSFXVolume.SetValue (audioSettings.sfxVolume);
			sliderMusicVolume.SetValue (audioSettings.musicVolume);
			sliderVoiceVolume.SetValue (audioSettings.voiceVolume);
			optionPlayMusicInBackground.SetCurrentOption(System.Convert.ToInt32(audioSettings.playMusicInBackground),false);
			optionToggleVoiceChat.SetCurrentOption(System.Convert.ToInt32(audioSettings.voiceChatEnabled),false);
		}
	}

	void SliderVoiceVolume_OnValueChanged (float obj)
	{
		audioSettings.voiceVolume = obj;
		SaveChanges ();
	}

	void SliderMusicVolume_OnValueChanged (float obj)
	{
		audioSettings.musicVolume = obj;
		SaveChanges();
	}

	void SliderSFXVolume_OnValueChanged (float obj)
	{
		audioSettings.sfxVolume = obj;
		SaveChanges();
	}

	void SliderMasterVolume_OnValueChanged(float obj)
	{
		audioSettings.masterVolume = obj;
		SaveChanges();
	}

	void OptionPlayMusicInBackground_OnOptionChanged (int optionIndex, string optionName)
	{
		audioSettings.playMusicInBackground = System.Convert.ToBoolean(optionIndex);
		SaveChanges();
	}


	protected override void OnDestroy ()
	{
		sliderMasterVolume.OnValueChanged-=SliderMasterVolume_OnValueChanged;
		sliderSFXVolume.OnValueChanged -= SliderSFXVolume_OnValueChanged;
		sliderMusicVolume.OnValueChanged -= SliderMusicVolume_OnValueChanged;
		sliderVoiceVolume.OnValueChanged -=  SliderVoiceVolume_OnValueChanged;
		optionPlayMusicInBackground.OnOptionChanged -= OptionPlayMusicInBackground_OnOptionChanged;
		// Removes this tab from the settings object's update event, so a destroyed tab's widgets
		// are no longer written to.
		audioSettings.OnSettingUpdated -= OnSettingsUpdated;
		optionToggleVoiceChat.OnOptionChanged -= OptionToggleVoiceChat_OnOptionChanged;
	}


	public override void SaveChanges(){
		// Nothing is flagged while the tab is hidden, even though the handlers have already
		// written into the settings object.
		if (IsVisible){
			GameSettings.CurrentSettings.AudioSettings.MarkedChanged(true);
		}
	}

}
