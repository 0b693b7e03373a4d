/*
 * A replay timeline slider for the current round that shows elapsed and total time and lets the
 * player seek. While no press is active, Update moves the slider to follow GameplayFrame. A mouse
 * release, or releasing a left or right press, calls SkipReplay, which fast-forwards or restarts
 * the replay at the frame the slider points to. Left and right jump by 5 seconds, and holding past
 * 0.7 s repeats 1-second steps. The press handlers act only while the GameplayController.DEBUG
 * flag they check is set.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class UIReplaySlider : UISelectableWidget
{
    public UILabel labelCurrentTime;
    public UILabel labelTotalTime;

    private UISlider _slider;
    private UIEventListener _sliderEvents;
    private MatchReplayRound _currentReplayRound;

    private bool _mousedPressed = false;
    private bool _leftPressed = false;
    private bool _rightPressed = false;

    /// <summary>
    /// Whole seconds of the round; set once in Initialize, and the slider's 0 to 1 value maps onto
    /// it.
    /// </summary>
    private int _totalSeconds;
    private float _directionPressedTimer = 0;

    private float _fastSkipTimer = 0;
    private int _lastCurrentSeconds;

    /// <summary>
    /// Both operands are integers, so the division truncates: 3659 frames at 60 fps gives 60
    /// seconds, shown as 1:00.
    /// </summary>
    protected override void Initialize()
    {
        _slider = GetComponent<UISlider>();
        _sliderEvents = UIEventListener.Get(_slider.gameObject);

        base.Initialize();

        _currentReplayRound =
            GameplayController.Instance.MatchReplay.MatchReplayMeta.rounds[
                GameplayController.Instance.MatchReplay.CurrentRoundIndex];
        _totalSeconds = _currentReplayRound.framesCount / EntryPoint.PRELOADED_CONFIG.fps;
        System.TimeSpan t = System.TimeSpan.FromSeconds(_totalSeconds);

        labelTotalTime.text = string.Format("{0}:{1:00}", t.Minutes, t.Seconds);

        _sliderEvents.onPress += OnSliderPress;
    }

    /// <summary>
    /// A direction held for over 0.7 s steps one second whenever the repeat timer passes 0.05 s.
    /// Unscaled time keeps this working when the game's time scale changes.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (_leftPressed || _rightPressed)
        {
            _directionPressedTimer += Time.unscaledDeltaTime;
            if (_directionPressedTimer > .7f)
            {
                if (_fastSkipTimer > .05f)
                {
                    AddSecondsToSlider(_leftPressed ? -1 : 1);
                    _fastSkipTimer = 0;
                }

                _fastSkipTimer += Time.unscaledDeltaTime;
            }
        }
        else if (!_mousedPressed)
        {
            _slider.Set((float) GameplayController.Instance.GameplayFrame / _currentReplayRound.framesCount, false);
        }
    }

    /// <summary>
    /// Rewrites the label only when the whole second changes, and skips it while the panel is fully
    /// transparent: a value of 0.5 over 120 s shows 1:00.
    /// </summary>
    void LateUpdate()
    {
        if (_slider == null || _slider.backgroundWidget == null || _slider.backgroundWidget.panel == null ||
            _slider.backgroundWidget.panel.alpha != 0f)
        {
            int currentSeconds = (int) (_totalSeconds * _slider.value);
            if (currentSeconds != _lastCurrentSeconds)
            {
                System.TimeSpan t = System.TimeSpan.FromSeconds(currentSeconds);
                labelCurrentTime.text = string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
                _lastCurrentSeconds = currentSeconds;
            }
        }
    }

    void OnDestroy()
    {
        _sliderEvents.onPress -= OnSliderPress;
    }

    /// <summary>
    /// Losing selection clears the hold state, so a later release does not seek and no hold keeps
    /// stepping.
    /// </summary>
    protected override void OnPlayerSelect(OnPlayerSelectArgs args)
    {
        base.OnPlayerSelect(args);

        if (!args.selected)
        {
            _leftPressed = false;
            _rightPressed = false;

            _directionPressedTimer = 0;
        }
    }

    /// <summary>
    /// For example, a value of 0.25 over 3600 frames targets frame 900. A frame ahead of the
    /// current one skips forward; one at or behind it restarts the replay at that frame.
    /// </summary>
    private void SkipReplay()
    {
        int skipFrame = Mathf.RoundToInt(_slider.value * _currentReplayRound.framesCount);

        if (skipFrame > GameplayController.Instance.GameplayFrame)
        {
            GameplayController.Instance.SkipToGameplayFrame(skipFrame);
        }
        else
        {
            GameplayController.Instance.RestartReplay(skipFrame);
        }
    }

    /// <summary>
    /// Moves in whole seconds and clamps to the round: at 60 of 120 s, adding 5 gives 65, so the
    /// value becomes about 0.54.
    /// </summary>
    private void AddSecondsToSlider(int seconds)
    {
        int currentSeconds = Mathf.RoundToInt(_slider.value * _totalSeconds);
        currentSeconds = Mathf.Clamp(currentSeconds + seconds, 0, _totalSeconds);
        _slider.value = (float) currentSeconds / _totalSeconds;
    }

    /// <summary>
    /// While the mouse is down, Update stops following gameplay, so a drag is not overwritten; the
    /// seek happens on release.
    /// </summary>
    private void OnSliderPress(GameObject go, bool pressed)
    {
        if (GameplayController.DEBUG.IsReplayFFDWithStickBugFixedOnSwitch)
        {
            _mousedPressed = pressed;
            if (!_mousedPressed)
            {
                SkipReplay();
            }
        }
    }

    private void OnPlayerButtonLeft(int playerIndex)
    {
        if (GameplayController.DEBUG.IsReplayFFDWithStickBugFixedOnSwitch)
        {
            _leftPressed = true;
            _directionPressedTimer = 0;
            AddSecondsToSlider(-5);
        }
    }

    private void OnPlayerButtonLeftReleased(int playerIndex)
    {
        if (GameplayController.DEBUG.IsReplayFFDWithStickBugFixedOnSwitch)
        {
            if (_leftPressed)
            {
                SkipReplay();
            }

            _leftPressed = false;
        }
    }

    private void OnPlayerButtonRight(int playerIndex)
    {
        if (GameplayController.DEBUG.IsReplayFFDWithStickBugFixedOnSwitch)
        {
            _rightPressed = true;
            _directionPressedTimer = 0;
            AddSecondsToSlider(5);
        }
    }

    private void OnPlayerButtonRightReleased(int playerIndex)
    {
        if (GameplayController.DEBUG.IsReplayFFDWithStickBugFixedOnSwitch)
        {
            if (_rightPressed)
            {
                SkipReplay();
            }

            _rightPressed = false;
        }
    }
}
