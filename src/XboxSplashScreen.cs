/*
 * Extends the splash screen so the first Show with Chinese as the language plays two extra timed
 * screens before the normal splash. The coroutine shows the health warning for 3 s, then the other
 * logo for 3 s. It then restores the tips and main logo and calls the base Show. _firstRun is
 * cleared at the end of every Show, so later Shows go straight to the base path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XboxSplashScreen : SplashScreen 
{
    public GameObject brawloutLogo;
    public GameObject healthWarning;
    public GameObject velraTroLogo;

    private float _splashScreenMoveNextTimer = 0f;

    private bool _showChineseSplashScreens = false;
    private bool _firstRun = true;

    public override void Show(bool fromHistory)
    {
        _showChineseSplashScreens = _firstRun && Localization.language == "Chinese";
        gameObject.SetActive(true);

        if ( _showChineseSplashScreens )
        {
            velraTroLogo.transform.parent.gameObject.SetActive (true);
            velraTroLogo.SetActive (false);
            healthWarning.SetActive (true);

            // The coroutine runs on the entry point object, so its lifetime follows that object
            // rather than this screen.
            EntryPoint.Instance.StartCoroutine( ShowXboxChineseScreensCR () );

            uiInputTips.gameObject.SetActive (false);
            brawloutLogo.SetActive (false);
        }
        else
        {
            uiInputTips.gameObject.SetActive(true);
            base.Show(fromHistory);
        }

        _showChineseSplashScreens = _firstRun = false;
    }

    private IEnumerator ShowXboxChineseScreensCR ()
    {
        _splashScreenMoveNextTimer = 0f;
        // Input stays off through the extra screens, and the timers use scaled delta time.
        canTakeInput = false;

        while ( _splashScreenMoveNextTimer < 3f )
        {
            _splashScreenMoveNextTimer += Time.deltaTime;
            yield return null;
        }


        _splashScreenMoveNextTimer = 0f;

        velraTroLogo.SetActive (true);
        healthWarning.SetActive (false);

        while ( _splashScreenMoveNextTimer < 3f )
        {
            _splashScreenMoveNextTimer += Time.deltaTime;
            yield return null;
        }

        velraTroLogo.transform.parent.gameObject.SetActive (false);
        uiInputTips.gameObject.SetActive (true);
        brawloutLogo.SetActive (true);

        // fromHistory is passed as true here, whatever the original Show call received.
        base.Show (true);
    }
}
