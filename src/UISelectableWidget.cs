/*
 * A menu widget that keeps one selection flag per player slot, eight slots in all, and shows
 * matching indicator widgets. It plays select and disable clips on the parent's Animation
 * component, and advances them by hand while Time.timeScale is zero. Mouse hover, click and toggle
 * input select the widget in one of two ways. If an enclosing BaseMenuView was found, it goes
 * through that view. Otherwise it calls OnPlayerSelect directly, which also springs an enclosing
 * UIScrollView so the selected widget comes into view. Initialize is guarded so it runs once.
 * Awake, the Toggle getter and SetEnabled all call it, so it runs whichever is reached first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Scripts/GUI/Common/UISelectableWidget")]
public class UISelectableWidget : MonoBehaviour
{
    /// <summary>
    /// Raised from OnPlayerSelect only when the args are not marked silent.
    /// </summary>
    public event Action<UISelectableWidget, OnPlayerSelectArgs> OnSelectionChanged;

    public event Action<UISelectableWidget, int> OnButtonClick;
    public event Action<UISelectableWidget, int, bool> OnToggleChange;

    /// <summary>
    /// When true, hover selects the widget and click only fires the click. When false, the click
    /// performs the selection itself.
    /// </summary>
    public bool selectOnHover = true;
    /// <summary>
    /// When false, input routed through a parent view acts only if that player's active selection
    /// group in the view equals selectionGroup.
    /// </summary>
    public bool allowMouseInterractionFromDifferentGroup = true;
    public bool startDisabled;
    public int selectionGroup;
    /// <summary>
    /// Both the select and the disable animation states are placed on this layer.
    /// </summary>
    public int animationsLayer = 1;
    /// <summary>
    /// When true, each player slot i has its own indicator at playerSelections[i], and mouse input
    /// goes to the first playing local player. Otherwise playerSelections[0] is shown while any
    /// slot is selected, and mouse input uses the main player index.
    /// </summary>
    public bool allowMultipleSelections;
    public UIWidget[] playerSelections;
    public bool playDefaultSounds = true;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    /// <summary>
    /// Defaults to this GameObject. It hosts the Animation component, and its widget bounds size
    /// the scroll offset.
    /// </summary>
    public GameObject parent;
    public AnimationClip selectAnimation;
    public AnimationClip disableAnimation;

    protected bool _initialized;


    /// <summary>
    /// Indexed by player slot 0 to 7 with no bounds check, so an index outside that range throws.
    /// </summary>
    protected bool[] _selections = new bool[8];
    protected bool _isEnabled = true;

    private UIToggle _toggle;
    protected Animation _anim;
    private UIScrollView _scrollView;
    private BaseMenuView _parentView;

    #region getters

    public UIToggle Toggle
    {
        get
        {
            // Initializes on demand so the toggle can be read before Awake has run.
            Initialize();
            return _toggle;
        }
    }

    public bool IsEnabled
    {
        get { return _isEnabled; }
    }

    public UIScrollView ScrollView
    {
        get { return _scrollView; }
    }

    #endregion

    #region System functions

    protected virtual void Awake()
    {
        Initialize();
    }

    protected virtual void Update()
    {
        // While timeScale is zero, each playing state is advanced by unscaled delta time times its
        // speed, then sampled. A speed of -2 over 0.016 s moves the state back 0.032 s. A state
        // stops only when its time passes the default clip's length, so reverse playback is never
        // stopped here.
        if (_anim && Time.timeScale == 0)
        {
            bool interpolate = false;
            foreach (AnimationState state in _anim)
            {
                if (!state)
                {
                    Debug.LogWarning("UIwidget: " + gameObject.name + " has a null animation on it ");
                }
                else
                {
                    if (_anim.clip)
                    {
                        if (_anim.IsPlaying(state.name))
                        {
                            interpolate = true;
                            state.time += Time.unscaledDeltaTime * state.speed;

                            if (state.time > _anim.clip.length)
                            {
                                _anim.Stop(state.name);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("UIwidget: " + gameObject.name + " has a null default animation clip");
                    }
                }
            }
            if (interpolate)
                _anim.Sample();
        }
    }

    protected virtual void OnEnable()
    {
        // Reapplies the stored selection or disabled pose each time the widget is re-enabled.
        RefreshState();
    }

    protected virtual void OnDisable()
    {
    }

    #endregion

    public bool IsSelected()
    {
        for (int i = 0; i < _selections.Length; ++i)
        {
            if (_selections[i])
            {
                return true;
            }
        }
        return false;
    }

    #region methods

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    protected virtual void Initialize()
    {
        // Later calls return at once, so the several callers can all invoke this safely.
        if (_initialized)
        {
            return;
        }

        if (!parent)
        {
            parent = gameObject;
        }

        _toggle = GetComponent<UIToggle>();
        _anim = parent.GetComponent<Animation>();
        if (!_anim)
        {
            // From here on _anim is never null, so the animation code below does not check it.
            _anim = parent.AddComponent<Animation>();
        }

        if (selectAnimation)
        {
            // Clips are registered under their own names, and SetEnabled and OnPlayerSelect look
            // them up by those names.
            _anim.AddClip(selectAnimation, selectAnimation.name);
        }

        if (disableAnimation)
        {
            _anim.AddClip(disableAnimation, disableAnimation.name);
        }

        _scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        _parentView = NGUITools.FindInParents<BaseMenuView>(gameObject);
        // The flag must be set before SetEnabled, which calls Initialize when the flag is false
        // and would otherwise re-enter it.
        _initialized = true;
        // Applies startDisabled without a transition. Since _isEnabled starts true, nothing
        // changes unless startDisabled is set.
        SetEnabled(!startDisabled, true);
    }

    public virtual void SetEnabled(bool isEnabled, bool silent = false, bool force = false)
    {
        if (!_initialized)
        {
            Initialize();
        }

        // force reapplies the pose even when the state is unchanged; RefreshState uses this.
        if (isEnabled != _isEnabled || force)
        {
            _isEnabled = isEnabled;
            if (disableAnimation)
            {
                string clipName = disableAnimation.name;
                var state = _anim[clipName];
                // Disabling plays the disable clip forward at speed 1, and enabling plays it
                // backward at speed -1. Silent sets speed 0 and jumps straight to the end pose
                // below.
                state.speed = silent ? 0 : _isEnabled ? -1 : 1;
                state.layer = animationsLayer;
                state.wrapMode = WrapMode.ClampForever;
                _anim.Play(clipName, PlayMode.StopAll);

                if (silent)
                {
                    // Enabled maps to the clip's start and disabled to its end. The sampled pose
                    // is kept after the stop.
                    state.normalizedTime = _isEnabled ? 0 : 1;
                    _anim.Sample();
                    _anim.Stop();
                }
            }
        }
    }

    public virtual void UpdateSelections()
    {
        if (allowMultipleSelections)
        {
            // Only the first eight indicators are considered, and only those present in
            // playerSelections.
            for (int i = 0; i < 8; ++i)
            {
                if (playerSelections.Length > i)
                {
                    UIWidget playerSelection = playerSelections[i];
                    if (playerSelection)
                    {
                        playerSelection.gameObject.SetActive(_selections[i]);
                    }
                }
            }
        }
        else if (playerSelections.Length > 0)
        {
            bool active = false;
            for (int i = 0; i < 8; ++i)
            {
                if (_selections[i])
                {
                    active = true;
                    break;
                }
            }
            // For example, if any flag is set, the single indicator is shown; if all eight are
            // false, it is hidden.
            playerSelections[0].gameObject.SetActive(active);
        }
    }

    public void SetSelectionActive(int playerIndex, bool active)
    {
        // Sets the flag first, then refreshes indicators, whether or not the widget is enabled.
        _selections[playerIndex] = active;
        UpdateSelections();
    }

    /// <summary>
    /// Clears the selection state of every player that currently has this widget selected.
    /// </summary>
    public void RemoveAllSelections()
    {
        for (int i = 0; i < _selections.Length; ++i)
        {
            if (_selections[i])
            {
                // Deselects silently and instantly, so no event fires and no sound plays.
                OnPlayerSelectArgs selectArgs = new OnPlayerSelectArgs
                {
                    playerIndex = i,
                    selected = false,
                    ignoreTransitionAndSound = true,
                    silent = true
                };
                OnPlayerSelect(selectArgs);
                // Cleared here as well because OnPlayerSelect returns early on a disabled widget
                // and would leave the flag set.
                _selections[i] = false;
            }
        }
        UpdateSelections();
    }

    public void PlayButtonSelectSound()
    {
        AudioManager.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.buttonSelect, null, 0f);
    }

    public void PlayButtonClickSound()
    {
        AudioManager.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.buttonClick, null, 0f);
    }

    protected virtual void RefreshState()
    {
        // An enabled widget instantly re-shows the main player's current selection state, without
        // sound or event. A disabled widget is forced back into the disabled pose.
        if (_isEnabled)
        {
            OnPlayerSelectArgs selectArgs = new OnPlayerSelectArgs
            {
                playerIndex = BaseMenuView.mainPlayerIndex,
                selected = _selections[BaseMenuView.mainPlayerIndex],
                ignoreTransitionAndSound = true,
                silent = true
            };
            OnPlayerSelect(selectArgs);
        }
        else
        {
            SetEnabled(false, true, true);
        }
    }


    protected virtual void OnPlayerSelect(OnPlayerSelectArgs args)
    {
        // Returns before the flag is written, so a disabled widget keeps its old selection flags.
        if (!_isEnabled || !_initialized)
        {
            return;
        }

        SetSelectionActive(args.playerIndex, args.selected);

        if (selectAnimation)
        {
            string clipName = selectAnimation.name;
            var state = _anim[clipName];
            // Selecting plays forward at speed 1, and deselecting plays backward at twice that
            // speed. An instant change uses speed 0 and jumps below.
            state.speed = args.ignoreTransitionAndSound ? 0 : (args.selected ? 1.0f : -2.0f);
            // A clip already in motion keeps its current time, so a reversal continues from the
            // current pose. Otherwise it starts from the beginning in its direction: 0 when
            // selecting, 1 when deselecting.
            if (!_anim.IsPlaying(state.name))
            {
                state.normalizedTime = args.selected ? 0 : 1;
            }
            state.layer = animationsLayer;
            state.wrapMode = WrapMode.ClampForever;
            // Made the default clip so that Update's length check measures this clip while time is
            // paused.
            _anim.clip = selectAnimation;
            _anim.Play(clipName, PlayMode.StopAll);
            if (args.ignoreTransitionAndSound)
            {
                // For an instant change, jumps to the final pose, samples it and stops.
                state.normalizedTime = args.selected ? 1 : 0;
                _anim.Sample();
                _anim.Stop(state.name);
            }
        }

        if (args.selected && playDefaultSounds && !args.ignoreTransitionAndSound)
        {
            PlayButtonSelectSound();
        }

        //ensure objects under this item is visible
        if (_scrollView && args.selected)
        {
            float localBtnY = transform.position.y;
            Vector3[] corners = _scrollView.panel.worldCorners;
            Transform panelTransform = _scrollView.panel.cachedTransform;

            // corners[1] and corners[0] are the panel's top-left and bottom-left world corners.
            // Each bound is the vertical distance, in panel space, from the widget's position to
            // one edge; a negative value means the position lies beyond that edge.
            float topYVisibleBound = panelTransform.InverseTransformPoint(corners[1]).y - panelTransform.InverseTransformPoint(transform.position).y;
            float bottomYVisibleBound = panelTransform.InverseTransformPoint(transform.position).y - panelTransform.InverseTransformPoint(corners[0]).y;

            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(parent.transform);

            if (topYVisibleBound < 0 || bottomYVisibleBound < 0)
            {
                Vector3 offset = Vector3.zero;
                // Worked example: topYVisibleBound is -30 and the bounds height is 40. Then value
                // is 30 + 20 + 2 = 52, offset.y is -52, and the panel springs toward its local
                // position minus 52 at strength 8.
                float value = topYVisibleBound < 0 ? Mathf.Abs(topYVisibleBound) : Mathf.Abs(bottomYVisibleBound);


                value += (bounds.size.y / 2);
                value += 2;//just a little extra offset


                offset.y = topYVisibleBound < 0 ? -value : value;
                SpringPanel.Begin(_scrollView.panel.cachedGameObject, panelTransform.localPosition + offset, 8.0f);
            }
        }

        if (!args.silent)
        {
            // Silent selections update visuals only and notify no listeners.
            this.OnSelectionChanged.InvokeSafe(this, args);
        }
    }

    protected virtual void OnHover(bool value)
    {
        // Mouse input is ignored with no active menu controller, a disabled widget, a hidden
        // cursor or an unfocused application.
        if (!GameModeHandler.ActiveMenuController || !_isEnabled || !Cursor.visible || !Singleton<MenuSelections>.Instance.ApplicationFocused)
        {
            return;
        }
        // Stays -1 when multiple selections are allowed but no playing local player is found, and
        // then nothing happens.
        var playerIndex = -1;
        if (allowMultipleSelections)
        {

            for (int i = 0; i < 8; ++i)
            {
                var player = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                // We should never select for players that aren't logged in
                if (!player.IsPlaying || !PlayerSetup.IsLocalPlayer(i))
                {
                    continue;
                }
                playerIndex = i;
                break;
            }
        }
        else
        {
            playerIndex = BaseMenuView.mainPlayerIndex;
        }

        // Acts only when the pointer enters and selectOnHover is set. A parent view decides the
        // selection itself, passing false. Without one, the widget selects itself with transition
        // and sound, unless already selected.
        if (playerIndex > -1 && value && selectOnHover)
        {
            if (_parentView)
            {
                if (GameModeHandler.ActiveMenuController.GetActiveView() == _parentView
                    && (allowMouseInterractionFromDifferentGroup || (_parentView.GetActiveSelectionGroup(playerIndex) == selectionGroup)))
                {
                    _parentView.SetSelectedObject(playerIndex, this, false);
                }
            }
            else
            {
                if (!_selections[playerIndex])
                {
                    OnPlayerSelectArgs selectArgs = new OnPlayerSelectArgs
                    {
                        selected = value,
                        playerIndex = playerIndex,
                        ignoreTransitionAndSound = false,
                        silent = false
                    };

                    OnPlayerSelect(selectArgs);
                }
            }
        }
    }

    protected virtual void OnClick()
    {
        if (!GameModeHandler.ActiveMenuController || !_isEnabled || !Cursor.visible || !Singleton<MenuSelections>.Instance.ApplicationFocused)
        {
            return;
        }
        var playerIndex = -1;
        if (allowMultipleSelections)
        {

            for (int i = 0; i < 8; ++i)
            {
                var player = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                // We should never select for players that aren't logged in
                if (!player.IsPlaying || !PlayerSetup.IsLocalPlayer(i))
                {
                    continue;
                }
                playerIndex = i;
                break;
            }
        }
        else
        {
            playerIndex = BaseMenuView.mainPlayerIndex;
        }

        if (playerIndex > -1)
        {
            // With hover selection, the hover has already selected the widget, so the click only
            // has to fire the click.
            bool playClickSound = selectOnHover;
            if (!selectOnHover)
            {
                if (_parentView)
                {
                    if (GameModeHandler.ActiveMenuController.GetActiveView() == _parentView
                        && (allowMouseInterractionFromDifferentGroup || (_parentView.GetActiveSelectionGroup(playerIndex) == selectionGroup)))
                    {
                        // A click selects through the view with true here, while hover passes
                        // false.
                        _parentView.SetSelectedObject(playerIndex, this, true);
                        playClickSound = true;
                    }
                }
                else
                {
                    // Without a view, the click selects instantly, skipping transition and sound,
                    // but still raises OnSelectionChanged.
                    if (!_selections[playerIndex])
                    {
                        OnPlayerSelectArgs selectArgs = new OnPlayerSelectArgs
                        {
                            selected = true,
                            playerIndex = playerIndex,
                            ignoreTransitionAndSound = true,
                            silent = false
                        };

                        OnPlayerSelect(selectArgs);
                    }
                    playClickSound = true;
                }
            }

            if (playClickSound)
            {
                // The same active-view and group check is repeated, so a click is not fired on a
                // widget whose view is not active.
                if (_parentView)
                {
                    if (GameModeHandler.ActiveMenuController.GetActiveView() == _parentView
                        && (allowMouseInterractionFromDifferentGroup || (_parentView.GetActiveSelectionGroup(playerIndex) == selectionGroup)))
                    {
                        OnPlayerClick(playerIndex);
                    }
                }
                else
                {
                    OnPlayerClick(playerIndex);
                }
            }
        }
    }

    private void OnPlayerClick(int playerIndex)
    {
        if (playDefaultSounds)
        {
            PlayButtonClickSound();
        }

        // Sound first, then the C# event, then the inspector-assigned NGUI onClick delegates.
        this.OnButtonClick.InvokeSafe(this, playerIndex);
        EventDelegate.Execute(onClick);
    }


    void OnChange()
    {
        // Picks the player in the same way as OnHover and OnClick.
        var playerIndex = -1;
        if (allowMultipleSelections)
        {

            for (int i = 0; i < 8; ++i)
            {
                var player = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
                // We should never select for players that aren't logged in
                if (!player.IsPlaying || !PlayerSetup.IsLocalPlayer(i))
                {
                    continue;
                }
                playerIndex = i;
                break;
            }
        }
        else
        {
            playerIndex = BaseMenuView.mainPlayerIndex;
        }

        if (playerIndex > -1)
        {
            OnPlayerChange(playerIndex);
        }
    }

    void OnPlayerChange(int playerIndex)
    {
        // Uses the lazily initialized getter. A widget without UIToggle logs an error and changes
        // nothing.
        if (!Toggle)
        {
            Debug.LogError("This widget is not UIToggle but we received OnChange event!", this);
            return;
        }

        Toggle.value = !Toggle.value;
        // Listeners receive the value after it has been flipped.
        this.OnToggleChange.InvokeSafe(this, playerIndex, Toggle.value);
    }

    #endregion
}
