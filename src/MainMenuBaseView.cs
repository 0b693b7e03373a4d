/*
 * Shared base for main menu pages. On Show it sets the player profile bar's visibility from
 * showPlayerProfile, and for page views it starts a coroutine that cycles random tips. Hide
 * deactivates the view, stops that coroutine and hides the profile bar.
 */
using System.Collections;
using UnityEngine;

public abstract class MainMenuBaseView : BaseMenuView
{
    public bool showPlayerProfile = true;

    protected Coroutine _showTipCoroutine;

    protected override void Initialize()
    {
        base.Initialize();
    }

    public override void Show(bool fromHistory)
    {
        base.Show(fromHistory);

        if(viewType == MenuViewType.PageView)
        {
            // The running loop is stopped first so repeated Show calls never leave two tip loops
            // running.
            if(_showTipCoroutine != null)
            {
                StopCoroutine(_showTipCoroutine);
            }
            _showTipCoroutine = StartCoroutine(ShowRandomTip());
        }

        Singleton<UIPlayerProfile>.Instance.SetVisible(showPlayerProfile);
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        base.gameObject.SetActive(false);

        if (_showTipCoroutine != null)
            StopCoroutine(_showTipCoroutine);

        Singleton<UIPlayerProfile>.Instance.SetVisible(false);
    }

    IEnumerator ShowRandomTip()
    {
        // The first tip comes after 0–2 s and is shown for 7 s. After that there is a 4–10 s gap
        // before each later 7 s tip, looping until the coroutine is stopped or the object is
        // disabled.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 2f));
        UITipsBar.Instance.ShowRandomTip(7f);
        yield return new WaitForSeconds(7f);
        while(true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 10f));
            UITipsBar.Instance.ShowRandomTip(7f);
            yield return new WaitForSeconds(7f);
        }
    }
}
