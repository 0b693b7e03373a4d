/*
 * Shows a fill overlay on a move icon that counts down from a given number of seconds.
 * SetInitialProgress starts the countdown, and the caller feeds frame time through UpdateProgress.
 * The overlay is hidden once the time runs out or ResetProgress is called.
 */
using UnityEngine;

public class UIMoveOnCooldown : MonoBehaviour {
    
    public UITexture textureIcon;
    public UITexture textureCooldown;

    public Color coolDownColor;
    public Color chargedColor;

    private float _cooldownCurrent;
    private float _cooldownMax;
    private GameObject _cooldownGO;

    /// <summary>
    /// True only while a countdown was started with a positive length and has not yet reached zero.
    /// </summary>
    public bool HasCooldownActive { get {
            return _cooldownMax > 0 && _cooldownCurrent > 0;
        } 
    }

    // Use this for initialization
    void Awake () {
        if (textureCooldown) {
            _cooldownGO = textureCooldown.gameObject;
        }

        ResetProgress();
    }

    public void SetTexture(Texture2D texture) {
        if (texture) {
            textureIcon.mainTexture = texture;
            textureIcon.gameObject.SetActive(true);
        } else {
			textureIcon.gameObject.SetActive(false);
        }
    }

    public void SetInitialProgress(float seconds, bool isCooldown) {
        // Current and max get the same value, so the fill starts full. Zero or negative seconds
        // take the ResetProgress path instead.
        _cooldownCurrent = _cooldownMax = seconds;

        if (_cooldownMax > 0) {
            if (_cooldownGO) {
                _cooldownGO.SetActive(true);
                // The tint tells a cooldown apart from charging, but both count down the same way.
                textureCooldown.color = isCooldown ? coolDownColor : chargedColor;
                textureCooldown.fillAmount = 1.0F;
            }
        } else {
            ResetProgress();
        }
    }

    public void ResetProgress() {
        _cooldownCurrent = _cooldownMax = 0;

        if (_cooldownGO && _cooldownGO.activeSelf ) {
            _cooldownGO.SetActive(false);
        }
    }

    public void UpdateProgress(float deltaTime) {
        if (_cooldownMax > 0) {
            if (_cooldownCurrent > 0) {
                if (_cooldownGO) {
                    // The fill is the fraction of time left, so 1.5 s left of 3 s gives 0.5. It is
                    // written before subtracting, so the overlay is hidden only on the call after
                    // time reaches zero.
                    textureCooldown.fillAmount = _cooldownCurrent / _cooldownMax;
                }

                _cooldownCurrent -= (deltaTime);
            } else {
                if (_cooldownGO && _cooldownGO.activeSelf) {
                    _cooldownGO.SetActive(false);
                }
            }
        }
    }
    
}
