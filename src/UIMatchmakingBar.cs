/*
 * Slides a matchmaking status bar in while a search runs and out when it stops, showing the match
 * type, searched regions and elapsed time. Matchmaking's change event drives Show and Hide, and
 * Start catches a search that was already running. While visible, Update refreshes the labels
 * every frame and hides the bar once the character select view is active. SetVisible tweens
 * between the position captured in Start and positionVisible. It uses _isVisible and _hiding so a
 * hide in progress is not restarted but can be reversed by a show.
 */
using UnityEngine;

public class UIMatchmakingBar : Singleton<UIMatchmakingBar>
{
    public UILabel labelFinding;
    public Transform positionVisible;
    public UILabel labelRegion;
    public UILabel labelTimer;

    public ButtonStopMatchmaking buttonStopMatchmaking;

    public GameObject tipPlayOfflineWhileWaiting;

    /// <summary>
    /// _isVisible stays true until the hide tween finishes; _hiding marks that slide-out.
    /// </summary>
    bool _isVisible;
    bool _hiding;
    Animation _anim;
    Vector3 _hiddenPosition;

    Coroutine _showTipCoroutine;

    protected override void Awake()
    {
        base.Awake();
        // A second instance stops here, so only the registered singleton subscribes to events.
        if ( Singleton<UIMatchmakingBar>.Instance != this )
        {
            return;
        }

        _anim = GetComponent<Animation>();

        if (Singleton<Matchmaking>.Instance)
        {
            Singleton<Matchmaking>.Instance.OnMatchmakingChanged += Matchmaking_OnMatchmakingChanged;
        }

        buttonStopMatchmaking.OnButtonClick += ButtonStopMatchmaking_OnButtonClick;
    }

    void Start()
    {
        // The bar's resting position in the scene is taken as the hidden position it slides back
        // to.
        _hiddenPosition = transform.localPosition;

        if (Singleton<Matchmaking>.Instance.IsMatchmaking && !_isVisible)
        {
            Matchmaking_OnMatchmakingChanged(true);
        }
    }

    protected override void OnDestroy()
    {
        if (Singleton<Matchmaking>.Instance)
        {
            Singleton<Matchmaking>.Instance.OnMatchmakingChanged -= Matchmaking_OnMatchmakingChanged;
        }

        if (buttonStopMatchmaking)
        {
            buttonStopMatchmaking.OnButtonClick -= ButtonStopMatchmaking_OnButtonClick;
        }

        base.OnDestroy();
    }

    void Update()
    {
        if (_isVisible)
        {
            UpdateLabels();

            BaseMenuView currentWindow = BaseMenuController<MainMenuController>.Instance.GetActiveView();

            if ( currentWindow == BaseMenuController<MainMenuController>.Instance.characterSelectMenuView )
            {
                Hide();
            }
        }
    }

    /// Public Methods

    public void Show ()
    {
        UITipsBar.Instance.Hide();
        SetVisible(true);
        // Marks the stop button as selected for player 0 without sound or transition, so it has
        // focus when the bar appears.
        UICamera.Notify(buttonStopMatchmaking.gameObject, "OnPlayerSelect", new OnPlayerSelectArgs
        {
            playerIndex = 0,
            selected = true,
            ignoreTransitionAndSound  = true,
            silent = true
        });
        buttonStopMatchmaking.UpdateLabelInput();
        UpdateLabels();

        tipPlayOfflineWhileWaiting.SetActive(true);
    }

    public void Hide ()
    {
        SetVisible (false);
        tipPlayOfflineWhileWaiting.SetActive(false);
    }

    void SetVisible (bool visible)
    {
        // Repeated hides during the slide-out are ignored, so the finish callback is not replaced.
        if ( !visible && _hiding )
        {
            return;
        }

        // A show during a slide-out is let through even though _isVisible is still true, so the
        // bar reverses direction.
        if (visible != _isVisible || (visible && _hiding))
        {
            if (visible)
            {
                _isVisible = true;
                _hiding = false;
            }

            if (positionVisible != null)
            {
                TweenPosition tween = TweenPosition.Begin (gameObject, 0.2f, visible ? positionVisible.localPosition : _hiddenPosition);
                if ( visible )
                {
                    // Dropping the finish callback keeps an interrupted hide from marking the bar
                    // hidden after it has slid back in.
                    tween.onFinished.Clear ();
                }
                else
                {
                    _hiding = true;
                    tween.onFinished = new System.Collections.Generic.List<EventDelegate>
                    {
                        new EventDelegate (OnHiddenFinished)
                    };
                }
            }
        }
    }

    void UpdateLabels ()
    {
        if ( Singleton<Matchmaking>.Instance.GameType == MultiplayerGameType.RankedMatch )
        {
            labelFinding.text = Localization.Get("FINDING_RANKED_MATCH", true);
        }
        else
        {
            labelFinding.text = Localization.Get ("FINDING_QUICK_MATCH", true);
        }

        if (Singleton<Matchmaking>.Instance.SearchingRegions != null)
        {
            // Regions are joined with commas inside brackets; for example, two regions give "[A,
            // B]" with their localized names.
            string regionLabel = Localization.Get(Singleton<Matchmaking>.Instance.SearchingRegions[0].GetDescription().ToUpper(), true);
            for (int i = 1, count = Singleton<Matchmaking>.Instance.SearchingRegions.Count; i < count; i++)
            {
                regionLabel += ", " + Localization.Get(Singleton<Matchmaking>.Instance.SearchingRegions[i].GetDescription().ToUpper(), true);
            }
            labelRegion.text = "[" + regionLabel + "]";
        }

        // Elapsed search time is shown as minutes and two-digit seconds from TimeSpan, so 75 s
        // gives 1:15. Hours are not included, so 3700 s gives 1:40.
        float time = Time.realtimeSinceStartup - Singleton<Matchmaking>.Instance.StartedAt;
        System.TimeSpan t = System.TimeSpan.FromSeconds( time );
        labelTimer.text = string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
    }

    void OnHiddenFinished ()
    {
        _isVisible = false;
        _hiding = false;
    }

    /// Events

    void Matchmaking_OnMatchmakingChanged (bool isMatchmaking)
    {
        if (isMatchmaking)
        {
            Show ();
        }
        else
        {
            Hide ();
        }
    }

    void ButtonStopMatchmaking_OnButtonClick (UISelectableWidget sel, int playerIndex) 
    {
        Singleton<Matchmaking>.Instance.StopMatchmaking(false);
    }
}
