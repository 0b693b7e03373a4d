/*
 * Drives the title splash view. Show resets the punch state, starts left/right joystick assignment
 * and shows the confirm prompt that matches the menu layout. UpdateMenuView polls for a Confirm
 * press that yields a user id and controller id. The first such press plays the punch intro and
 * hide animation, waits timeToWaitAfterPunch seconds in a coroutine, then opens either the terms
 * of service or the main menu initialization. canTakeInput and _punchExecuted together let only
 * one press through per Show. Hide stops joystick assignment and hides the punch intro.
 */
using System.Collections;
using UnityEngine;

using System;


public class SplashScreen : BaseMenuView
{
    public GameObject blackSplash;
    
    public GameObject[] buttonAConfirms;
    public GameObject[] buttonBConfirms;

    public Animator     uiAnimator;
    public GameObject   pacoPunchParent;
    public Transform    pacoPunchCamera;
    public Transform    pacoPunchBGCamera;
    public GameObject   pacoPunchCameraCipri;
    
    public float        timeToWaitAfterPunch = 2.0f;

    private bool        waitingForPunch = false;
    /// <summary>
    /// Set by the first DoPunch so later calls return at once; cleared again on each Show.
    /// </summary>
    private bool        _punchExecuted = false;
    private bool        loadingPlayerFinished = false;

    /// <summary>
    /// Cleared as soon as a Confirm press is taken, so UpdateMenuView stops polling the joystick
    /// mapper.
    /// </summary>
    protected bool      canTakeInput = true; 
    /// <summary>
    /// Called on every Show, so returning to this view allows a fresh punch.
    /// </summary>
    private void SetupScenePacoPunch()
    {
        loadingPlayerFinished = false;
        waitingForPunch = true;
        _punchExecuted = false;

        if (pacoPunchCameraCipri)
        {
            pacoPunchCameraCipri.SetActive(false);
        }

        SetupPacoPunchUI();
    }


    public void SetupPacoPunchUI()
    {
        uiAnimator.SetTrigger("Start");
    }

    private void HidePacoPunch()
    {
        EntryPoint.Instance.punchIntro.HidePacoPunch();
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    public override void Show(bool fromHistory)
    {
        // Activated before base.Show because IsVisible reports activeSelf.
        gameObject.SetActive(true);
        base.Show(fromHistory);

        Singleton<JoystickMapper>.Instance.BeginLRAssignment();
        canTakeInput = true;
        
        if (buttonBConfirms != null)
        {
            // Exactly one of the two prompt sets is active, chosen by
            // UseAsiaPlayStationMenuLayout.
            for (int i = 0; i < buttonAConfirms.Length; i++)
            {
                buttonAConfirms[i].SetActive(JoystickMapper.UseAsiaPlayStationMenuLayout == false);
            }

            for (int i = 0; i < buttonBConfirms.Length; i++)
            {
                buttonBConfirms[i].SetActive(JoystickMapper.UseAsiaPlayStationMenuLayout == true);
            }
        }

        SetupScenePacoPunch();

        // Coming back through history re-shows the punch intro.
        if(fromHistory)
        {
            EntryPoint.Instance.punchIntro.ShowPacoPunch();
        }
    }

    public override void Hide(bool isInHistory)
    {
        blackSplash.SetActive(false);

        base.Hide(isInHistory);
        gameObject.SetActive(false);

        // Checked first because the mapper instance may not exist when this view is hidden.
        if (Singleton<JoystickMapper>.Instance)
        {
            Singleton<JoystickMapper>.Instance.StopLRAssigment();
        }

        EntryPoint.Instance.punchIntro.HidePacoPunch();
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public void ShowBrawloutPressX()
    {
        uiAnimator.SetTrigger("ShowLogo");
    }

    /// <summary>
    /// Started on EntryPoint.Instance rather than this view, because Unity stops a coroutine when
    /// its host object is deactivated, and Hide deactivates this object.
    /// </summary>
    IEnumerator WaitForPunchCR(int platformUserId, ulong controllerID)
    {
        EntryPoint.Instance.punchIntro.PressX();

        ExecutePunchUI();

        waitingForPunch = true;

        //Wait for punch animation to finish
       
        yield return new WaitForSeconds(timeToWaitAfterPunch);

        waitingForPunch = false;

        ExecuteAfterPunchAnimation(platformUserId, controllerID);
    }

    public void ExecutePunchUI()
    {
        uiAnimator.SetTrigger("Hide");
    }

    public override void UpdateMenuView()
    {
        int platformUserId;
        ulong controllerID;

        // The && short-circuits, so once canTakeInput is false the mapper is no longer asked for a
        // Confirm press.
        if (canTakeInput && Singleton<JoystickMapper>.Instance.ConfirmPressedAutoAssignJoystick(out platformUserId, out controllerID, MenuInputButton.Confirm))
        {
            canTakeInput = false;
            DoPunch(platformUserId, controllerID);
        }

        base.UpdateMenuView();
    }

    private void PlaySoundtrack()
    {
        // Starts menu music only when nothing is playing or the current track is not in
        // mainMenu_Soundtracks (IndexOf returns -1). A menu track that is already running is left
        // alone.
        if (Singleton<AudioManager>.Instance.CurrentSoundtrack == null || Array.IndexOf(EntryPoint.GLOBAL_CONFIG.uiOptions.mainMenu_Soundtracks, Singleton<AudioManager>.Instance.CurrentSoundtrack) == -1)
        {
            Singleton<AudioManager>.Instance.PlaySoundtrack(EntryPoint.GLOBAL_CONFIG.uiOptions.mainMenu_Soundtracks);

            if (Singleton<AudioManager>.Instance.defaultSnapshot)
            {
                // TransitionTo(0) switches to the default mixer snapshot immediately.
                Singleton<AudioManager>.Instance.defaultSnapshot.TransitionTo(0);
            }
        }
    }

    private void DoPunch(int platformUid, ulong pControllerId)
    {
        if (_punchExecuted)
        {
            return;
        }

        _punchExecuted = true;
        EntryPoint.Instance.StartCoroutine(WaitForPunchCR(platformUid, pControllerId));

        if (Singleton<MenuSelections>.Instance.MultiAccountSupport == false)
        {
            PlaySoundtrack();
        }      
    }

    public void ExecuteAfterPunchAnimation(int platformUserId, ulong controllerID)
    {
        AfterMainPlayerLoaded();
    }

    static void AfterMainPlayerLoaded()
    {
        // GetInt falls back to 0 when the key is missing, so a first run shows the terms. The
        // debug flag forces the terms every time.
        if (Singleton<MenuSelections>.Instance.MainPrefs.GetInt("EULA_SHOWN", 0) == 0 || GameplayController.DEBUG.alwaysShowEULA)
        {
            BaseMenuController<MainMenuController>.Instance.ShowTermsOfService(true);
        }
        else
        {
            // Initialize is a coroutine, so it must be run through StartCoroutine on the main menu
            // controller.
            BaseMenuController<MainMenuController>.Instance.StartCoroutine(BaseMenuController<MainMenuController>.Instance.Initialize());
        }
    }

    /// <summary>
    /// Each of the three OpenURL methods hands a fixed page to Application.OpenURL.
    /// </summary>
    public void OpenURLSteamFAQ()
    {
        Application.OpenURL("http://store.steampowered.com/earlyaccessfaq/");
    }

    public void OpenURLBrawloutSteam()
    {
        Application.OpenURL("http://store.steampowered.com/app/263720/");
    }

    public void OpenURLRoadmap()
    {
        Application.OpenURL("https://trello.com/b/Ak36vTBX/brawlout-roadmap");
    }
}
