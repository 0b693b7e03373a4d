/*
 * Slides a bar in with a random localized main menu tip and can slide it out after a delay. The
 * first instance registers itself as Instance, and later copies are destroyed. ShowRandomTip
 * checks that the active menu view allows tips and no matchmaking is running. It then starts a
 * coroutine that picks a tip, tweens the bar to positionVisible and may call Hide. The bar counts
 * as visible until its hide tween finishes, which then deactivates the label.
 */
using System.Collections;
using UnityEngine;

public class UITipsBar : MonoBehaviour
{
    private static UITipsBar _instance;

    public static UITipsBar Instance
    {
        get
        {
            return _instance;
        }
    }

    public UILabel labelTip;
    public Transform positionVisible;

    /// <summary>
    /// Tips are numbered 1 to tipsCount; 0 or less disables them.
    /// </summary>
    public int tipsCount = 7;

    private bool _isVisible;
    private bool _hiding;
    private UnityEngine.Vector3 _hiddenPosition;
    private bool _isShowing;
    private Coroutine _showTipCoroutine;
    ///
    /// Methods
    ///

    void Awake()
    {
        if (_instance)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    void Start()
    {
        _hiddenPosition = transform.localPosition;
    }

    public void ShowRandomTip(float seconds =0f)
    {
        if ( GameModeHandler.ActiveMenuController.GetActiveView().canShowRandomGameplayTips )
        {
            if (Singleton<Matchmaking>.Instance.IsMatchmaking)
            {
                return;
            }

            _showTipCoroutine = StartCoroutine(ShowRandomTip_CO (seconds));
        }
    }

    IEnumerator ShowRandomTip_CO(float seconds = 0f)
    {
        // No new tip starts while one is shown or still sliding out, because _isVisible clears
        // only in OnHiddenFinished.
        if ( tipsCount > 0 && !_isVisible && !_isShowing )
        {
            labelTip.gameObject.SetActive(true);

            // Pick tip
            int tip = Random.Range(1, tipsCount + 1);
            labelTip.text = Localization.Get("TIP_MAIN_MENU_" + tip, true);

            SetVisible(true);

            if (seconds > 0f)
            {
                yield return new WaitForSeconds(seconds);
                // Skips the hide if the label was already turned off by an earlier slide-out.
                if ( labelTip.gameObject.activeSelf )
                {
                    Hide();
                }
            }
        }
    }

    public void Hide()
    {
        SetVisible(false);
    }

    void SetVisible(bool visible)
    {
        if ( !visible && _hiding )
        {
            return;
        }

        // A show during a slide-out is ignored here, because _isVisible is still true until the
        // hide finishes.
        if (visible != _isVisible)
        {
            if (visible)
            {
                _isVisible = true;
            }

            if (positionVisible != null)
            {
                var tween = TweenPosition.Begin(gameObject, 0.2f, visible ? positionVisible.localPosition : _hiddenPosition);
                if (visible)
                {
                    tween.onFinished.Clear();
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

    void OnHiddenFinished()
    {
        _isVisible = false;
        _hiding = false;

        labelTip.gameObject.SetActive(false);
    }

}
