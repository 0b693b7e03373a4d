/*
 * Wraps a UI button object and re-raises as C# events, each carrying the button as sender, the
 * click, select, press, hover, drag, drop and tooltip messages the UI sends it, plus Unity trigger
 * enter and exit. It also gives cached access to the button's UI components. Initialize looks the
 * components up once. Awake runs it, and every accessor and SetColor also run it first, so they
 * work even when called before Awake. UI message handlers raise their event only while the
 * component is enabled and has a subscriber; the trigger callbacks ignore enabled.
 */
using UnityEngine;

public class GameButton : MonoBehaviour
{
    public delegate void ClickEventHandler(GameButton sender);

    public delegate void DragEventHandler(GameButton sender, Vector2 delta);

    public delegate void DropEventHandler(GameButton sender, GameObject target);

    public delegate void SelectEventHandler(GameButton sender, bool value);

    public delegate void TriggerEnterHandler(GameButton sender, Collider collider);

    public delegate void TriggerExitHandler(GameButton sender, Collider collider);

    /// <summary>
    /// Set by Initialize; it guards every lazy lookup below.
    /// </summary>
    private bool initialized;

    private Transform _transform;
    private UIButton uiButton;
    private UIButtonScale uiButtonScale;
    private UIButtonOffset uiButtonOffset;
    private UIDragScrollView uiDragScrollView;

    public UILabel label;
    public UISprite background;
    public UITexture texture;
    public UISprite icon;

    /// <summary>
    /// Captured from the UIButton's defaultColor when Initialize runs, before SetColor can change
    /// it. It stays the default Color when there is no UIButton.
    /// </summary>
    private Color initialDefaultColor;

    public event ClickEventHandler OnButtonClick;

    public event SelectEventHandler OnButtonSelect;

    /// <summary>
    /// Press, hover and tooltip reuse the select signature, passing the begin or end state as the
    /// bool.
    /// </summary>
    public event SelectEventHandler OnButtonPress;

    public event SelectEventHandler OnButtonHover;

    public event DragEventHandler OnButtonDrag;

    public event DropEventHandler OnButtonDrop;

    public event SelectEventHandler OnButtonTooltip;

    public event TriggerEnterHandler OnTriggerEnterEvent;
    public event TriggerExitHandler OnTriggerExitEvent;

    /// <summary>
    /// Skips the lookup if an accessor already initialized the button before Awake.
    /// </summary>
    void Awake()
    {
        if (!initialized)
        {
            Initialize();
        }
    }

    void OnTriggerEnter(Collider col)
    {
        if (OnTriggerEnterEvent != null)
        {
            OnTriggerEnterEvent(this, col);
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (OnTriggerExitEvent != null)
        {
            OnTriggerExitEvent(this, col);
        }
    }

    /// <summary>
    /// Virtual, so subclasses can extend the lookup. Label, background and texture are searched
    /// only when not assigned in the inspector; the search includes this object and inactive
    /// children. Icon is never searched. Calling this again recaptures initialDefaultColor from the
    /// UIButton's current color.
    /// </summary>
    public virtual void Initialize()
    {
        _transform = transform;
        uiButton = GetComponent<UIButton>();
        if (uiButton != null)
        {
            initialDefaultColor = uiButton.defaultColor;
        }
        uiButtonScale = GetComponent<UIButtonScale>();
        uiButtonOffset = GetComponent<UIButtonOffset>();
        uiDragScrollView = _transform.GetComponent<UIDragScrollView>();

        if (label == null)
        {
            label = _transform.GetComponentInChildren<UILabel>(true);
        }

        if (background == null)
        {
            background = _transform.GetComponentInChildren<UISprite>(true);
        }

        if (texture == null)
        {
            texture = _transform.GetComponentInChildren<UITexture>(true);
        }

        initialized = true;
    }

    /// <summary>
    /// Expects a UIButton on the object. The tween goes to the button's tween target, or to the
    /// background object when none is set. With neither, it logs an error and returns after
    /// defaultColor was already set. immediate uses a zero duration instead of 0.15 s.
    /// </summary>
    public void SetColor(Color c, bool immediate = false)
    {
        if (!initialized)
        {
            Initialize();
        }
        UIButton.defaultColor = c;
        var target = UIButton.tweenTarget ? UIButton.tweenTarget : Background.gameObject;
        if (!target)
        {
            Debug.LogError("Cannot set color on " + this + ". Tween target or background required!");
            return;
        }
        var duration = .15f;
        if (immediate)
        {
            duration = 0f;
        }
        TweenColor.Begin(target, duration, c);
    }

    /// <summary>
    /// Public, so code can also simulate a click. Like the other handlers, it is ignored while the
    /// component is disabled.
    /// </summary>
    public virtual void OnClick()
    {
        if (enabled && OnButtonClick != null)
        {
            OnButtonClick(this);
        }
    }

    protected virtual void OnSelect(bool selected)
    {
        if (enabled && OnButtonSelect != null)
        {
            OnButtonSelect(this, selected);
        }
    }

    protected virtual void OnPress(bool press)
    {
        if (enabled && OnButtonPress != null)
        {
            OnButtonPress(this, press);
        }
    }

    protected virtual void OnHover(bool hovered)
    {
        if (enabled && OnButtonHover != null)
        {
            OnButtonHover(this, hovered);
        }
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (enabled && OnButtonDrag != null)
        {
            OnButtonDrag(this, delta);
        }
    }

    protected virtual void OnDrop(GameObject target)
    {
        if (enabled && OnButtonDrop != null)
        {
            OnButtonDrop(this, target);
        }
    }

    protected virtual void OnTooltip(bool val)
    {
        if (enabled && OnButtonTooltip != null)
        {
            OnButtonTooltip(this, val);
        }
    }

    public bool ShowingLabel { get; set; }

    public bool Initialized
    {
        get
        {
            return initialized;
        }
    }

    public UILabel Label
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return label;
        }
    }

    public UISprite Background
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return background;
        }
    }

    public UITexture Texture
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return texture;
        }
    }

    public UISprite Icon
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return icon;
        }
    }

    public UIButton UIButton
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return uiButton;
        }
    }

    public UIButtonOffset UIButtonOffset
    {
        get
        {
            // Like the other accessors, this one runs Initialize only when not yet initialized.
            if (!initialized)
            {
                Initialize();
            }
            return uiButtonOffset;
        }
    }

    public UIButtonScale UIButtonScale
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return uiButtonScale;
        }
    }

    public UIDragScrollView UIDragScrollView
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return uiDragScrollView;
        }
    }

    /// <summary>
    /// Returns the color captured at initialization, not the button's current one.
    /// </summary>
    public Color initialColor
    {
        get
        {
            if (!initialized)
            {
                Initialize();
            }
            return initialDefaultColor;
        }
    }
}
