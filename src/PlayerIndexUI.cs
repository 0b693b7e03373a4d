/*
 * Shows a player indicator above a character, with a name label, a tinted arrow, an emoji bubble
 * and a progress bar, following the character on screen. Init binds the target, cameras and label
 * text; until then Update does nothing. Show and Hide only set a show flag, fade times and a
 * duration, and each Update then moves the indicator and fades widgetP1's alpha toward that flag.
 * The label is rebuilt whenever the player-name setting changes.
 */
using Rewired;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class PlayerIndexUI : MonoBehaviour
{
    public GameObject radarUIGO;

    public NetworkPlayerIDLabel characterNameLabel;

    public UITexture arrowIcon;

    public UIWidget widgetP1;

    public UITexture progressBar;

    public UIEmojiBubble bubbleEmoji;

    private RenderTexture _renderTexture;
    
    private ProCamera2D _gameCamera;
    private Camera _uiCamera;
    private BrawlerCharacter _targetCharacter;
    private float _targetheight;
    private Transform _xForm;

    private bool _shouldShowP1Index = false;
    private float _fadeTimer = 0;
    private float _durationTimer = 0;


    private Vector3? _lastPlayerPos = null;
    private Vector3? _lastCameraPos = null;

    private const float offsetOnY = 1f;

    private float _duration = -1f;
    private float _fadeInTime = 0.1f;
    private float _fadeOutTime = 0.1f;
    private const float baseFadeInTime = 0.5f;
    private const float baseFadeOutTime = 0.5f;

    private bool _displayPlayerName;

    public Transform XForm
    {
        get
        {
            if (_xForm == null)
            {
                _xForm = transform;
            }

            return _xForm;
        }
    }

    /// <summary>
    /// The target's height comes from its BoxCollider and stays 0 without one; the radar object
    /// stays hidden until Show.
    /// </summary>
    public void Init(BrawlerCharacter targetCharacter)
    {
        _xForm = transform;
        _xForm.parent = UIManager.Instance.uiGameplayManager.transform;
        _xForm.localScale = Vector3.one;

        if (_gameCamera == null)
            _gameCamera = GameplayController.Instance.ProCameraController;

        if (_uiCamera == null)
            _uiCamera = UIManager.Instance.UICamera;

        _renderTexture = new RenderTexture(100, 100, 0);

        radarUIGO.gameObject.SetActive(false);
        _targetCharacter = targetCharacter;

        var bc = targetCharacter.GetComponent<BoxCollider>();

        if (bc != null)
        {
            _targetheight = bc.size.y;
        }

        _displayPlayerName = GameSettings.CurrentSettings.GameplaySettings.playerName;

        SetUpTextAndColors();
    }

    private void Update()
    {
        DoUpdate();
    }

    public void DoUpdate()
    {
        // The && terms bind first: skip when the indicator is hidden and fully faded and neither
        // bubble nor bar is visible, or when the target is gone.
        if (!_shouldShowP1Index && widgetP1.alpha == 0 && !bubbleEmoji.gameObject.activeInHierarchy && !progressBar.gameObject.activeInHierarchy || !_targetCharacter)
        {
            _lastCameraPos = null;
            _lastPlayerPos = null;
            return;
        }

        UpdateUIPoisition();
        UpdateUIVisibility();

        if (GameSettings.CurrentSettings != null && GameSettings.CurrentSettings.GameplaySettings.playerName != _displayPlayerName)
        {
            _displayPlayerName = GameSettings.CurrentSettings.GameplaySettings.playerName;
            SetUpTextAndColors();
        }
    }

    private void SetUIVisibilityValue(float targetAlpha)
    {
        if (targetAlpha < 0)
            targetAlpha = 0;
        if (targetAlpha > 1)
            targetAlpha = 1;

        widgetP1.alpha = targetAlpha;
    }

    private void UpdateUIPoisition()
    {
        if (_targetCharacter != null)
        {
            if (_targetCharacter.enabled && _targetCharacter.gameObject.activeInHierarchy)
            {
                // Anchors one unit above the top of the collider, then carries that point through
                // screen space into UI space; zeroing local z then flattens it onto the parent's
                // plane.
                var newdot = new Vector3(_targetCharacter.transform.position.x, _targetCharacter.transform.position.y + _targetheight + offsetOnY, 0);

                newdot = _gameCamera.GameCamera.WorldToScreenPoint(newdot);
                newdot = _uiCamera.ScreenToWorldPoint(new Vector3(newdot.x, newdot.y, 0));
                XForm.position = new Vector3(newdot.x, newdot.y, 0);
                XForm.localPosition = new Vector3(XForm.localPosition.x, XForm.localPosition.y, 0);
            }
            else
            {
                // Hide() passes 0, which the fade treats as unset, so the indicator fades out over
                // the 0.5-second base time.
                Hide();
            }
        }
    }

    public void ShowEmoji(Texture emojiTexture)
    {
        // Clears the flag directly rather than through Hide, so fade times and timers are left as
        // they were.
        _shouldShowP1Index = false;
        bubbleEmoji.ShowEmoji(emojiTexture, false);
    }

    private void UpdateUIVisibility()
    {
        float targetLerpValue = _shouldShowP1Index ? 1 : 0;

        if (widgetP1.alpha != targetLerpValue)
        {
            _fadeTimer += Time.deltaTime;
            // A fade time of 0 or less falls back to 0.5 seconds; with fadeIn 0.2, alpha is 0.5
            // after 0.1 s and 1 after 0.2 s.
            float fadeTime = _shouldShowP1Index ? _fadeInTime > 0 ? _fadeInTime : baseFadeInTime : _fadeOutTime > 0 ? _fadeOutTime : baseFadeOutTime;
            float normalizedTimer = _fadeTimer / fadeTime;
            if (normalizedTimer > 1)
                normalizedTimer = 1;
            if (normalizedTimer < 0)
                normalizedTimer = 0;
            // Clamping lets alpha reach exactly 1 or 0, which the equality check above needs to
            // stop fading.
            SetUIVisibilityValue(_shouldShowP1Index ? normalizedTimer : 1 - normalizedTimer);
        }
        else
        {
            if (_duration > 0)
            {
                // Counts frames, not seconds: a duration of 60 hides the indicator 60 frames after
                // it is fully shown, fading out over _fadeOutTime.
                _durationTimer += 1;
                if (_durationTimer >= _duration)
                {
                    Hide(_fadeOutTime);
                }
            }
        }
    }

    /// <summary>
    /// Ignored while already shown, so a second call neither restarts the duration nor changes fade
    /// times; a negative duration keeps it up until Hide.
    /// </summary>
    public void Show(float fadeIn, float fadeOut, float duration)
    {
        if (_shouldShowP1Index)
            return;

        if (radarUIGO)
            radarUIGO.SetActive(true);

        _shouldShowP1Index = true;

        _fadeInTime = fadeIn;
        _fadeOutTime = fadeOut;
        _duration = duration;
        _fadeTimer = _durationTimer = 0;
    }

    /// <summary>
    /// Does nothing while the emoji bubble or the progress bar is visible.
    /// </summary>
    public void Show(float fadeInTime)
    {
        if (bubbleEmoji && bubbleEmoji.gameObject.activeInHierarchy)
            return;
        if (progressBar.gameObject.activeInHierarchy)
            return;

        Show(fadeInTime, -1, -1);
    }

    public void Hide()
    {
        Hide(0);
    }

    public void Hide(float fadeOutTime)
    {
        // Does nothing if already hidden; otherwise resets the timers so the fade out starts from
        // the beginning.
        if (!_shouldShowP1Index)
            return;

        _shouldShowP1Index = false;
        _fadeInTime = -1;
        _fadeOutTime = fadeOutTime;
        _duration = -1;
        _fadeTimer = _durationTimer = 0;
    }

    private void SetUpTextAndColors()
    {
        int playerIndex = (int)_targetCharacter.Player.index;

        // Team colour in team games, otherwise the colour for the player index.
        Color characterColor = Singleton<MenuSelections>.Instance.Teams ? EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(_targetCharacter.Player.PlayerSetup.TeamIndex) : EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor(playerIndex);

        if (characterNameLabel != null)
        {
            characterNameLabel.SetColor(characterColor);
            characterNameLabel.labelNameFull.fontSize = 32;
            characterNameLabel.labelNameVerified.fontSize = 32;

            bool isVerified = false;
            // Index 0 shows "P1"; the stored player name replaces it, in a smaller font, only when
            // names are enabled, the multiplayer session is started or there is more than one
            // human player, and the name is not empty.
            string newPlayerName = "P" + (playerIndex + 1);

            if (_displayPlayerName)
            {
                if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted || Singleton<MenuSelections>.Instance.GetHumanPlayerCount() > 1)
                {
                    PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);

                    if (!string.IsNullOrEmpty(playerSetup.PlayerName))
                    {
                        newPlayerName = playerSetup.PlayerName;
                        characterNameLabel.labelNameFull.fontSize = 22;
                        characterNameLabel.labelNameVerified.fontSize = 22;
                        isVerified = playerSetup.VerifiedOnlineAccount;
                    }
                }
            }

            characterNameLabel.SetPlayerName(newPlayerName, isVerified);
        }

        if (arrowIcon != null)
            arrowIcon.color = characterColor;
    }

}
