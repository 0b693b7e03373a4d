/*
 * A selectable widget that steps through a list of string options with left/right player input,
 * wrapping at both ends, and shows the current option as a localized label. An optional parallel
 * values list maps each option index to an object. SetCurrentOption raises both change events
 * unless it is silent. SetOptions keeps the current index but resets it to 0 when it falls past
 * the end of the new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIOptionsButton : UISelectableWidget {

    public UILabel labelOptionName;

    public List<string> options;
    public List<object> values;
    public int defaultOptionIndex;

    public bool changeOnButtonRelease = false;
	/// <summary>
	/// -1 means no option is selected, and GetCurrentOption returns null for it.
	/// </summary>
	private int _currentOptionIndex = -1;

	public bool setDefaultValueOnAwake = true;
	private int _currentLanguage = -1;

    public int CurrentOptionIndex { get { return _currentOptionIndex; } }

	public event Action<int, string> OnOptionChanged;
	public event Action<int, string, object > OnOptionChangedValue;

	protected override void Initialize()
	{
		// The guard applies the default only once. It is applied silently, so no change events
		// fire during setup.
		if (_initialized) return;
		base.Initialize();

		if(setDefaultValueOnAwake){
			SetCurrentOption(defaultOptionIndex, true);
		}
    }

    public void SetOptions(string[] newOptions) {
        options = newOptions.ToList();

        // Only an index past the end is reset; -1 stays -1, so no option is shown.
        if (_currentOptionIndex >= options.Count) {
            _currentOptionIndex = 0;
        }

        UpdateOptionName();
    }

    public void SetOptions(List<string> newOptions) {
        options = newOptions;

        if (_currentOptionIndex >= newOptions.Count) {
            _currentOptionIndex = 0;
        }

        UpdateOptionName();
    }

    public void SetOptions(List<string> newOptions, List<object> values) {
        SetOptions(newOptions);
        this.values = values;
    }

    /// <summary>
    /// Returns the first matching position, or -1 when the string is not in the list.
    /// </summary>
    public int GetOptionIndex(string option) {
        for (int i = 0; i < options.Count; i++) {
            if (option.Equals(options[i])) {
                return i;
            }
        }
        return -1;
    }

    public void SetCurrentOption(int optionIndex, bool silent = false) {
        if (optionIndex != _currentOptionIndex) {
            // Any out-of-range index, negative ones included, clears the selection to -1. The
            // events still fire, with a null option.
            if (optionIndex < 0 || optionIndex >= options.Count) {
                _currentOptionIndex = -1;
            } else {
                _currentOptionIndex = optionIndex;
            }

            UpdateOptionName();

            if (!silent) {
                OnOptionChanged.InvokeSafe(_currentOptionIndex, GetCurrentOption());
				OnOptionChangedValue.InvokeSafe(_currentOptionIndex, GetCurrentOption(), GetCurrentValue());
			}

        } else {
            // Re-selecting the current index only refreshes the label and raises no events.
            UpdateOptionName();
        }
    }

    public void SetCurrentOptionByValue(object value, bool silent = false) {
        if (values != null) {
            // IndexOf matches by Equals and takes the first hit. A value not in the list leaves
            // the selection unchanged.
            int index = values.IndexOf(value);
            if (index > -1) {
                SetCurrentOption(index, silent);
            }
        }
    }

    public string GetCurrentOption() {
        if (_currentOptionIndex > -1 && _currentOptionIndex < options.Count)
            return options[_currentOptionIndex];
        else
            return null;
    }

	public object GetCurrentValue() {
		if (_currentOptionIndex > -1 && values != null)
			return values[_currentOptionIndex];
		else
			return null;
	}

	protected override void OnEnable() {
		base.OnEnable();
		// The label is refreshed on enable when the settings' language differs from the stored
		// one, so a language change made while disabled shows up.
		if (GameSettings.CurrentSettings != null && 
			GameSettings.CurrentSettings.GameplaySettings != null &&
			GameSettings.CurrentSettings.GameplaySettings.language != _currentLanguage)
		{
			UpdateOptionName();
		}
    }

    void UpdateOptionName() {
        if (labelOptionName && GetCurrentOption() != null) {
            // The option string is turned into a localization key before lookup, so the options
            // list holds keys' source text rather than translated text.
            labelOptionName.text = Localization.Get( TextUtils.LocalizationKey(GetCurrentOption()), true);
        }
    }

    public void NextOption() {
        // With one or no options, nothing happens.
        if (options.Count > 1) {
            // Wraps around: with 3 options, next from index 2 goes to 0, and from -1 it also goes
            // to 0.
            int newOptionIndex = _currentOptionIndex + 1;
            if (newOptionIndex >= options.Count) {
                newOptionIndex = 0;
            }
            SetCurrentOption(newOptionIndex);
        }
    }

    public void PreviousOption() {
        if (options.Count > 1) {
            // Previous from 0 wraps to the last index, and from -1 it goes there as well.
            int newOptionIndex = _currentOptionIndex - 1;
            if (newOptionIndex < 0) {
                newOptionIndex = options.Count - 1;
            }
            SetCurrentOption(newOptionIndex);
        }
    }

	void OnLocalize () {
		UpdateOptionName();
	}

	private void OnPlayerButtonLeft(int playerIndex) {
        // Press and release handlers come in pairs, and changeOnButtonRelease decides which of the
        // two acts, so each input changes the option once.
        if (changeOnButtonRelease) {
            return;
        }

        PreviousOption();
        if (playDefaultSounds) PlayButtonClickSound();
    }

    private void OnPlayerButtonRight(int playerIndex) {
        if (changeOnButtonRelease) {
            return;
        }

        NextOption();
        if (playDefaultSounds) PlayButtonClickSound();
    }

    private void OnPlayerButtonLeftReleased(int playerIndex) {
        if (!changeOnButtonRelease) {
            return;
        }

        PreviousOption();
        if (playDefaultSounds) PlayButtonClickSound();
    }

    private void OnPlayerButtonRightReleased(int playerIndex) {
        if (!changeOnButtonRelease) {
            return;
        }

        NextOption();
        if (playDefaultSounds) PlayButtonClickSound();
    }
}
