/*
 * Edits the live GraphicsSettings shared through GameSettings.CurrentSettings from a tab of option
 * toggles and an fps slider. Each Show takes a snapshot as the baseline, fills the option lists
 * from the settings enums and the supported resolutions, and then selects each toggle's current
 * value. That order matters, because UpdateDisplayValues reads the resolution index list that
 * PopulateValues builds. Changing any advanced option switches the preset to Custom and adds a
 * Custom entry to the quality toggle. Picking a preset removes that entry and rewrites the
 * advanced values. NeedsApplyChanged compares against the snapshot, RevertChanges copies the
 * snapshot back, and SaveChanges takes a new snapshot and marks the settings changed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class TabViewSettingsVideo : TabViewApplyChanges
{
	public UIOptionsButton toggleFullScreen; 
	public UIOptionsButton toggleResolution;
	public UIOptionsButton toggleDisplayFramerate;
	public UIOptionsButton toggleCapFps;
	public UISelectableSlider fpsCapSlider;

	public UIOptionsButton toggleGraphicsQuality;
	public UIOptionsButton toggleTextureQuality;
	public UIOptionsButton toggleTextureFilteringQuality;
	public UIOptionsButton toggleShadowQuality;
	public UIOptionsButton toggleEffectsQuality;

	public UIOptionsButton toggleEffectDepthOfField;
	public UIOptionsButton toggleEffectMotionBlur;

	public UIOptionsButton toggleAntialiasing;

	/// <summary>
	/// Live object shared with GameSettings; edits go straight into it.
	/// </summary>
	GraphicsSettings graphicsSettings;
	/// <summary>
	/// Baseline taken on Show and SaveChanges; used by NeedsApplyChanged and RevertChanges.
	/// </summary>
	GraphicsSettings oldGraphicsSettings;

	/// <summary>
	/// Parallel lists: entry k of _screenResolutions is the label for
	/// supportedResolutions[_supportedResolutionsIndexes[k]].
	/// </summary>
	List<string>		_screenResolutions;
	List<int>			_supportedResolutionsIndexes;

	protected override void InitUI()
	{
		graphicsSettings = GameSettings.CurrentSettings.GraphicsSettings;

		toggleResolution.				OnOptionChanged += ToggleResolution;
		toggleDisplayFramerate.			OnOptionChanged += ToggleFramerate;
		toggleFullScreen.				OnOptionChanged += ToggleFullscreen;
		toggleCapFps.					OnOptionChanged += OnCapFpsChanged;
		fpsCapSlider.					OnValueChanged += OnFpsCapChanged;

		toggleGraphicsQuality.			OnOptionChanged += ToggleGraphicsQuality;
		toggleTextureQuality.			OnOptionChanged += ToggleTextureQuality;
		toggleTextureFilteringQuality.	OnOptionChanged += ToggleFilteringQuality;
		toggleShadowQuality.			OnOptionChanged += ToggleShadowQuality;
		toggleEffectsQuality.			OnOptionChanged += ToggleEffectsQuality;

		toggleEffectDepthOfField.		OnOptionChanged += ToggleEffectDepthOfField;
		toggleEffectMotionBlur.			OnOptionChanged += ToggleEffectMotionBlur;

		toggleAntialiasing.				OnOptionChanged += ToggleAntialiasing;

		// A chained assignment sets setDefaultValueOnAwake to false on all ten of these toggles.
		// toggleFullScreen and toggleCapFps are not in the chain.
		toggleResolution		
		.setDefaultValueOnAwake =
		toggleDisplayFramerate	
		.setDefaultValueOnAwake =
		toggleGraphicsQuality	
		.setDefaultValueOnAwake =
		toggleTextureQuality	
		.setDefaultValueOnAwake =
		toggleTextureFilteringQuality
		.setDefaultValueOnAwake =
		toggleShadowQuality		
		.setDefaultValueOnAwake =
		toggleEffectsQuality	
		.setDefaultValueOnAwake =
		toggleEffectDepthOfField
		.setDefaultValueOnAwake =
		toggleEffectMotionBlur	
		.setDefaultValueOnAwake =
		toggleAntialiasing
		.setDefaultValueOnAwake =	false;

		// This subscription is removed in OnDestroy.
		graphicsSettings.OnSettingUpdated += OnSettingsUpdated;
	}

    private void OnSettingsUpdated()
    {
		// The lists and selections are rebuilt only while the tab is hidden, so settings changed
		// elsewhere show up on the next Show without disturbing the toggles during an edit.
		if (!IsVisible)
		{
			PopulateValues();
			UpdateDisplayValues();
		}
    }

    void ToggleFullscreen(int optionIndex, string currentOptionString)
    {
        // Any option other than one reading "fullscreen", ignoring case, means windowed.
        graphicsSettings.fullScreen = currentOptionString.ToLower() == "fullscreen" ? true : false;
        UpdateDisplayValues();
    }

    void OnFpsCapChanged(float obj)
    {
        // Slider moves are ignored while the cap is off. The value is rounded, so 59.6 becomes 60.
        if (graphicsSettings.capFps)
        {
            // If gameplay is on we are able to apply this dynamically
            if (GameplayController.Instance)
            {
                Application.targetFrameRate = Mathf.RoundToInt(obj);
            }
            graphicsSettings.targetFps = Mathf.RoundToInt(obj);
        }       
    }

    void OnCapFpsChanged(int turnOn, string arg2)
    {
        // Option index 1 means on; any other index means off.
        graphicsSettings.capFps = (turnOn == 1);

        if (turnOn == 1)
        {
            if (GameplayController.Instance)
            {
                Application.targetFrameRate = graphicsSettings.targetFps;
            }
        }
        else
        {
            if (GameplayController.Instance)
            {
                // -1 removes the frame rate limit set here and leaves the platform default.
                Application.targetFrameRate = -1;
            }
        }

        // The slider is usable only while the cap is on, which matches the guard in
        // OnFpsCapChanged.
        fpsCapSlider.SetEnabled(turnOn == 1);
    }

    void PopulateValues()
    {
		List<string> qualityStrings = new List<string>(Enum.GetNames(typeof(GraphicsSettings.GraphicsQuality)));
		//if I am not at custom I don't want to show the custom string.
		if (graphicsSettings.graphicsQuality != GraphicsSettings.GraphicsQuality.Custom)
		{
			// The last enum name is dropped unless the current preset is Custom. This only removes
			// Custom if Custom is the last GraphicsQuality name; for example, with five names only
			// the first four are offered.
			qualityStrings.RemoveAt(qualityStrings.Count - 1);
		}
        toggleGraphicsQuality.SetOptions(qualityStrings);

        toggleTextureQuality.SetOptions(new List<string>(Enum.GetNames(typeof(GraphicsSettings.TextureQuality))));
        toggleTextureFilteringQuality.SetOptions(new List<string>(Enum.GetNames(typeof(GraphicsSettings.TextureFilteringQuality))));
        toggleShadowQuality.SetOptions(new List<string>(Enum.GetNames(typeof(GraphicsSettings.ShadowQuality))));
        toggleEffectsQuality.SetOptions(new List<string>(Enum.GetNames(typeof(GraphicsSettings.EffectsQuality))));

        // Depth of field is set here as well as in UpdateDisplayValues; 1 means on and 0 means
        // off.
        toggleEffectDepthOfField.SetCurrentOption(graphicsSettings.advancedGraphicsSettings.effectDepthOfField ? 1 : 0, true);

        List<string> antialiasingOptions = new List<string>(Enum.GetNames(typeof(GraphicsSettings.AntialiasingQuality)));
        for (int i = 0; i < antialiasingOptions.Count; i++)
        {
            // A name that begins with an underscore is shown without it, so '_X' is listed as 'X'.
            if (antialiasingOptions[i][0] == '_')
            {
                antialiasingOptions[i] = antialiasingOptions[i].Substring(1);
            }
        }

        toggleAntialiasing.SetOptions(antialiasingOptions);

		if (_screenResolutions == null)
		{
			_screenResolutions = new List<string>();
		}

		if (_supportedResolutionsIndexes == null)
		{
			_supportedResolutionsIndexes = new List<int>();
		}

		// Cleared on every call so repeated Shows do not stack duplicate entries.
		_screenResolutions.Clear();
		_supportedResolutionsIndexes.Clear();

		for (int i = 0; i < GameSettings.CurrentSettings.GraphicsSettings.supportedResolutions.Length; i++)
		{
			var Resolution = GameSettings.CurrentSettings.GraphicsSettings.supportedResolutions[i];

			var resolutionString = Resolution.width + " X " + Resolution.height;
			// Resolutions with the same width and height are listed once, keeping the first index.
			// For example, supportedResolutions 0:1920×1080, 1:1920×1080, 2:2560×1440 gives the
			// labels "1920 X 1080" and "2560 X 1440" and the indexes [0, 2].
			if (!_screenResolutions.Contains(resolutionString))
			{
				_screenResolutions.Add(resolutionString);
				_supportedResolutionsIndexes.Add(i);
				if (Screen.width == Resolution.width && Screen.height == Resolution.height)
				{
					// resolutionIndex is overwritten with the first kept entry that matches the
					// current screen size; with no match it keeps its earlier value.
					graphicsSettings.resolutionIndex = i;
				}
			}
		}

		toggleResolution.SetOptions(_screenResolutions);
    }

    void UpdateDisplayValues()
    {
        // Selects toggles by casting each enum to int. This assumes every enum's values run 0, 1,
        // 2… in the order Enum.GetNames lists them, and that on/off toggles list off first.
        toggleDisplayFramerate      .SetCurrentOption(graphicsSettings.displayFramerate ? 1 : 0, false);

        toggleCapFps.SetCurrentOption(graphicsSettings.capFps ? 1 : 0, false);
        fpsCapSlider.SetEnabled(graphicsSettings.capFps, true);
        fpsCapSlider.SetValue(graphicsSettings.targetFps);

        toggleGraphicsQuality       .SetCurrentOption((int)graphicsSettings.graphicsQuality, true);
        toggleTextureQuality        .SetCurrentOption((int)graphicsSettings.advancedGraphicsSettings.textureQuality, true);
        toggleTextureFilteringQuality.SetCurrentOption((int)graphicsSettings.advancedGraphicsSettings.textureFilteringQuality, true);
        toggleShadowQuality         .SetCurrentOption((int)graphicsSettings.advancedGraphicsSettings.shadowQuality, true);
        toggleEffectsQuality        .SetCurrentOption((int)graphicsSettings.advancedGraphicsSettings.effectsQuality, true);
        toggleAntialiasing          .SetCurrentOption((int)graphicsSettings.advancedGraphicsSettings.antialiasingQuality, true);

        toggleEffectMotionBlur      .SetCurrentOption(graphicsSettings.advancedGraphicsSettings.effectMotionBlur ? 1 : 0, true);
        toggleEffectDepthOfField    .SetCurrentOption(graphicsSettings.advancedGraphicsSettings.effectDepthOfField ? 1 : 0, true);

		// Maps the stored supportedResolutions index back to its position in the list. In the
		// example above, index 2 becomes option 1.
		toggleResolution			.SetCurrentOption(_supportedResolutionsIndexes.IndexOf(graphicsSettings.resolutionIndex), true);
        toggleFullScreen			.SetCurrentOption(graphicsSettings.fullScreen ? 1 : 0, true);
    }

    protected override void OnDestroy()
    {
		toggleResolution.               OnOptionChanged -= ToggleResolution;
        toggleDisplayFramerate.         OnOptionChanged -= ToggleFramerate;

        toggleGraphicsQuality.          OnOptionChanged -= ToggleGraphicsQuality;
        toggleTextureQuality.           OnOptionChanged -= ToggleTextureQuality;
        toggleTextureFilteringQuality.  OnOptionChanged -= ToggleFilteringQuality;
        toggleShadowQuality.            OnOptionChanged -= ToggleShadowQuality;
        toggleEffectsQuality.           OnOptionChanged -= ToggleEffectsQuality;

        toggleEffectDepthOfField.       OnOptionChanged -= ToggleEffectDepthOfField;
        toggleEffectMotionBlur.         OnOptionChanged -= ToggleEffectMotionBlur;

        toggleAntialiasing.             OnOptionChanged -= ToggleAntialiasing;
        toggleCapFps.                   OnOptionChanged -= OnCapFpsChanged;

        fpsCapSlider.                   OnValueChanged -= OnFpsCapChanged;

        if(graphicsSettings != null)
        {
            graphicsSettings.OnSettingUpdated -= OnSettingsUpdated;
        }
    }

    public override void Show()
    {
        base.Show();

        // The explicit cast requires the parent to be a SettingsMenuView or null. Hiding the reset
        // hint makes SettingsMenuView ignore ResetInput on this tab.
        var settingsMenuView = (SettingsMenuView)parentMenuView;
        if (settingsMenuView)
        {
            settingsMenuView.inputTipResetToDefaults.gameObject.SetActive(false);
        }

        // The snapshot is taken before any edit, so later comparisons and reverts measure from the
        // moment the tab opened.
        MakeCurrentSettingsActual();

		PopulateValues();
        UpdateDisplayValues();
    }

    void MakeCurrentSettingsActual()
    {
        oldGraphicsSettings = graphicsSettings.DeepCopy();
    }

    /// <summary>
    /// The values copied on Show go back into the live settings, which GameSettings shares and
    /// saves, and a fresh copy is taken.
    /// </summary>
    public override void RevertChanges()
    {
        // Every public instance field is restored from the snapshot except those tagged
        // SkipAttribute, which keep their current value.
        foreach (System.Reflection.FieldInfo field in typeof(GraphicsSettings).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
        {
            if (!field.IsDefined(typeof(SkipAttribute), false))
            {
                field.SetValue(graphicsSettings, field.GetValue(oldGraphicsSettings));
            }
        }
        // A new baseline is taken right after restoring, so NeedsApplyChanged no longer reports a
        // difference.
        MakeCurrentSettingsActual();

        UpdateDisplayValues();
        ApplyChanges();
    }

    public override void ApplyChanges()
    {
        graphicsSettings.ApplySettings();
    }

    public override bool NeedsApplyChanged()
    {
        return graphicsSettings.NeedsApplyChanged(oldGraphicsSettings);
    }

    public override void SaveChanges()
    {
        // Only the visible tab re-baselines and marks the shared settings as changed; calls to a
        // hidden tab do nothing.
        if (IsVisible)
        {
            MakeCurrentSettingsActual();
            GameSettings.CurrentSettings.GraphicsSettings.MarkedChanged(true);
        }
    }

    public override void RevertToDefaults()
    {
    }

    void ToggleAntialiasing(int currentIndex, string currentOptionString)
    {
        graphicsSettings.advancedGraphicsSettings.antialiasingQuality = (GraphicsSettings.AntialiasingQuality)currentIndex;
        // Changing any single advanced option turns the preset into Custom. UpdateDisplayValues
        // then selects the Custom entry that SetCustomGraphicsQuality ensures exists.
        SetCustomGraphicsQuality();

        UpdateDisplayValues();
    }

    void ToggleEffectMotionBlur(int arg1, string currentOptionString)
    {
        // Only an option string of "on", ignoring case, enables the effect.
        graphicsSettings.advancedGraphicsSettings.effectMotionBlur = currentOptionString.ToLower() == "on";
        SetCustomGraphicsQuality();

        UpdateDisplayValues();
    }

    void ToggleEffectDepthOfField(int arg1, string currentOptionString)
    {
        graphicsSettings.advancedGraphicsSettings.effectDepthOfField = currentOptionString.ToLower() == "on";
        SetCustomGraphicsQuality();

        UpdateDisplayValues();
    }

    void ToggleEffectsQuality(int currentIndex, string currentOptionString)
    {
        graphicsSettings.advancedGraphicsSettings.effectsQuality = (GraphicsSettings.EffectsQuality)currentIndex;
        SetCustomGraphicsQuality();

        UpdateDisplayValues();
    }

    void ToggleShadowQuality(int currentIndex, string currentOptionString)
    {
        graphicsSettings.advancedGraphicsSettings.shadowQuality = (GraphicsSettings.ShadowQuality)currentIndex;
        SetCustomGraphicsQuality();
        UpdateDisplayValues();
    }

    void ToggleTextureQuality(int currentIndex, string currentOptionString)
    {
        graphicsSettings.advancedGraphicsSettings.textureQuality = (GraphicsSettings.TextureQuality)currentIndex;
        SetCustomGraphicsQuality();

        UpdateDisplayValues();
    }

    void ToggleFilteringQuality(int currentIndex, string currentOptionString)
    {
        graphicsSettings.advancedGraphicsSettings.textureFilteringQuality = (GraphicsSettings.TextureFilteringQuality)currentIndex;
        SetCustomGraphicsQuality();

        UpdateDisplayValues();
    }

    void SetCustomGraphicsQuality()
    {
        graphicsSettings.graphicsQuality = GraphicsSettings.GraphicsQuality.Custom;

        //Run through the list of settings and add the custom setting
        bool hasCustom = false;
        // The Custom label is added only once, at the end of the list. It is selected by
        // (int)Custom, so this matches only while Custom is the last enum value.
        for (int i = 0; i < toggleGraphicsQuality.options.Count; i++)
        {
            if (toggleGraphicsQuality.options[i] == GraphicsSettings.GraphicsQuality.Custom.ToString())
            {
                hasCustom = true;
                break;
            }
        }

        if (hasCustom == false)
        {
            toggleGraphicsQuality.options.Add(GraphicsSettings.GraphicsQuality.Custom.ToString());
        }
    }

    void ToggleGraphicsQuality(int currentIndex, string currentOptionString)
    {

        // Choosing any real preset removes the Custom label again, reversing
        // SetCustomGraphicsQuality.
        if (currentIndex != (int)GraphicsSettings.GraphicsQuality.Custom)
        {
            //Run through the list of settings and remove the custom setting
            for (int i = 0; i < toggleGraphicsQuality.options.Count; i++)
            {
                if (toggleGraphicsQuality.options[i] == GraphicsSettings.GraphicsQuality.Custom.ToString())
                {
                    toggleGraphicsQuality.options.RemoveAt(i);
                    break;
                }
            }
        }

        graphicsSettings.graphicsQuality = (GraphicsSettings.GraphicsQuality)currentIndex;
        // The preset is stored first so that UpdateAdvancedSettings can write that preset's
        // advanced values, which UpdateDisplayValues then shows.
        graphicsSettings.UpdateAdvancedSettings();
        UpdateDisplayValues();
    }

    void ToggleFramerate(int arg1, string currentOptionString)
    {
        // Unlike the other toggles, this does not refresh the other displays, since no other
        // setting depends on it.
        graphicsSettings.displayFramerate = currentOptionString.ToLower() == "on";
    }

	public void ApplySettings() { }

	public void ToggleResolution(int currentOptionIndex, string currentOptionString)
	{
		// Turns the visible option position back into a supportedResolutions index; for example,
		// option 1 becomes index 2 in the case above.
		graphicsSettings.resolutionIndex = _supportedResolutionsIndexes[currentOptionIndex];
	}
}
