/*
 * Wraps a UISlider as a selectable widget. It maps the slider's 0–1 position onto
 * lowerLimit..upperLimit, rounded to sliderSteps, and reports the result through OnValueChanged
 * and an optional label. Held left or right input moves the position by sliderSpeed per second of
 * unscaled time, so movement doesn't depend on the time scale.
 */
using System;
using UnityEngine;

//REQUIRES UISlider COMPONENT

[RequireComponent(typeof(UISlider))]
public class UISelectableSlider : UISelectableWidget {

    UISlider _slider;

    [Tooltip("Relative to 0-1 scale")]
    public float sliderSpeed = 0.1f;
    public float sliderSteps = 1.0f;
    public float lowerLimit;
    public float upperLimit = 100.0f;

    public UILabel sliderValueLabel;

    public event Action<float> OnValueChanged;

    /// <summary>
    /// The 0–1 position that input accumulates into, clamped and pushed into the slider on each
    /// press.
    /// </summary>
    private float rawSliderValue;

    protected override void Initialize() {
        if (_initialized) return;

        _slider = GetComponent<UISlider>();
        // Removed again in OnDestroy.
        EventDelegate.Add(_slider.onChange, OnChange);

        base.Initialize();

        rawSliderValue = _slider.value;
    }

    void OnChange() {
        float linearValue = Mathf.Lerp(lowerLimit, upperLimit, _slider.value);
        // With limits 0–100 and a position of 0.237, the value is 23.7, which rounds to 24 with
        // steps of 1 or to 25 with steps of 5.
        linearValue = Mathf.RoundToInt(linearValue / sliderSteps) * sliderSteps;

        OnValueChanged.InvokeSafe(linearValue);

        if (sliderValueLabel != null) {
            sliderValueLabel.text = string.Format("{0:0.0}", linearValue);
        }
    }

    public void SetValue(float value) {
        Initialize();

        rawSliderValue = Mathf.InverseLerp(lowerLimit, upperLimit, value);
        // The slider is set without notifying, and OnChange is then called directly, so listeners
        // and the label update once.
        _slider.Set(Mathf.InverseLerp(lowerLimit, upperLimit, value), false);
        OnChange();
    }

    public void LeftPress(int playerIndex) {
        // With sliderSpeed 0.1, a full sweep from 0 to 1 takes about ten seconds of holding.
        rawSliderValue = Mathf.Clamp01(rawSliderValue - sliderSpeed * Time.unscaledDeltaTime);
        _slider.value = rawSliderValue;        
    }

    public void RightPress(int playerIndex) {
        rawSliderValue = Mathf.Clamp01(rawSliderValue + sliderSpeed * Time.unscaledDeltaTime);
        _slider.value = rawSliderValue;        
    }

    public override void SetEnabled(bool isEnabled, bool silent = false, bool force = false) {
        base.SetEnabled(isEnabled, silent, force);

        if (_slider) {
			var col = _slider.GetComponent<Collider>();
			// The collider follows the enabled state the base class has just applied.
			if (col)
				col.enabled = _isEnabled;
		}
    }

    void OnDestroy() {
        EventDelegate.Remove(_slider.onChange, OnChange);
    }
}
