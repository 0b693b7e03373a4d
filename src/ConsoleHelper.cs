/*
 * A singleton MonoBehaviour that holds the platform console interface and pumps its Update every
 * frame. It also coordinates going back to the title screen. ReturnTitleScreenWithMessage either
 * defers itself until loading ends or pauses play and shows a sign-in-changed dialog. The dialog's
 * callback calls ReturnToTitleScreen, whose coroutine stops multiplayer, matchmaking and the
 * session, in that order, before it loads the main menu. The class also offers general coroutines
 * for delayed actions and picture downloads, maps PS4 check results to localization keys, and
 * keeps a static slot for cached Xbox graphics settings.
 */
using HutongGames.PlayMaker;
using Newtonsoft.Json.Linq;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ConsoleHelper : Singleton<ConsoleHelper>
{
    /// <summary>
    /// Null until it is assigned; both the ConsoleInterface getter and Update check for that.
    /// </summary>
    private IConsoleInterface _consoleInterface;

    /// <summary>
    /// True from the moment the sign-in-changed dialog is shown until the player dismisses it; only
    /// ReturnToTitleScreenInternal and its dialog callback set it.
    /// </summary>
    public bool ShowingReturnToTitleScreenPopup
    {
        get;
        private set;
    }

    public IConsoleInterface ConsoleInterface
    {
        // When no interface is set, this logs an error and returns null, so callers still need to
        // null-check the result.
        get
        {
            if (_consoleInterface == null)
            {
                Debug.LogError("Console helper not initialized!");
                return null;
            }
            return _consoleInterface;
        }
    }


    protected override void Awake()
    {
        base.Awake();
        if (_instance == this)
        {
            Debug.LogError("ConsoleHelper Instance present while on different platform!");
        }
    }

    /// <summary>
    /// Forwards Unity's per-frame tick to the platform interface and skips frames while none is
    /// set.
    /// </summary>
    private void Update()
    {
        if (_consoleInterface != null)
        {
            _consoleInterface.Update();
        }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method are removed at compile time,
    /// along with evaluation of their arguments, unless CONSOLE_DEBUG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("CONSOLE_DEBUG")]
    public static void LOG(string message)
    {
        Debug.Log("[CONSOLE]" + message);
    }


    /// <summary>
    /// Yielding the WWW resumes the coroutine once the download finishes. The image is then loaded
    /// into the caller's texture, and that same texture object is passed to the callback.
    /// </summary>
    public IEnumerator DownloadUserPictureAsync(WWW downloadURL, Texture2D userPicture, Action<Texture2D> OnDownloadCompleted)
    {
        yield return downloadURL;
        downloadURL.LoadImageIntoTexture(userPicture);
        OnDownloadCompleted(userPicture);
    }

    /// <summary>
    /// The do-while always waits at least one frame, even with a delay of 0. It subtracts scaled
    /// frame time, so the wait stalls while timeScale is 0. For example, delay 0.03 with
    /// 0.02-second frames is 0.01 after one frame and -0.01 after two, so the action runs after two
    /// frames.
    /// </summary>
    public IEnumerator DoActionDelayed(Action action, float delay = 0)
    {
        do
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        while (delay > 0);

        action();
    }

    public void ReturnToTitleScreen()
    {
        StartCoroutine(ReturnToTitleScreenCo());
    }

    /// <summary>
    /// Tears down networking in a fixed order before loading the main menu: the NORDEVEX session,
    /// then matchmaking, then the multiplayer session.
    /// </summary>
    public IEnumerator ReturnToTitleScreenCo()
    {
        if (NORDEVEXMultiplayer.Instance.IsStarted)
        {
            NORDEVEXMultiplayer.Instance.Stop(SessionFinishReason.LeftLobby);
        }

        if (Matchmaking.Instance.IsMatchmaking)
        {
            Matchmaking.Instance.StopMatchmaking();
        }

        // These comparisons depend on the SessionState declaration order. Any state past
        // Connecting enters this branch, and only states past Connected are reinitialized.
        if (Brawlout.Multiplayer.MultiplayerSession.Instance.State > Brawlout.Multiplayer.SessionState.Connecting)
        {
            if (Brawlout.Multiplayer.MultiplayerSession.Instance.State > Brawlout.Multiplayer.SessionState.Connected)
            {
                Brawlout.Multiplayer.MultiplayerSession.Instance.Reinitialize(Brawlout.Multiplayer.SessionLeftReason.NoReason, string.Empty, true);
            }

            EntryPoint.Instance.ShowLoadingScreen(false);

            // Waits frame by frame until the session is Initialized or Initializing, so the menu
            // never loads over a session that is still shutting down.
            while (Brawlout.Multiplayer.MultiplayerSession.Instance.State != Brawlout.Multiplayer.SessionState.Initialized && Brawlout.Multiplayer.MultiplayerSession.Instance.State != Brawlout.Multiplayer.SessionState.Initializing)
            {
                yield return null;
            }
        }

        // One more frame always passes before LoadMainMenu, even when no session was active.
        yield return null;

        EntryPoint.Instance.LoadMainMenu();
    }


    /// <summary>
    /// Non-null while a deferred return is waiting for loading to end; it blocks duplicate queuing
    /// and backs ReturnToTitleScreenQueuedAfterLoading.
    /// </summary>
    Coroutine waitLoadingEndCoroutine = null;

    /// <summary>
    /// While loading, only the first call queues the return and clears the cached Xbox reconnect
    /// dialogs; later calls do nothing until the queued one runs.
    /// </summary>
    public void ReturnTitleScreenWithMessage()
    {
        if (EntryPoint.Instance.IsLoading)
        {
            //if trying to leave while loading, put it on a coroutine to wait for the game to go back to main menu
            if (waitLoadingEndCoroutine == null)
            {
                Singleton<JoystickMapper>.Instance.ClearCachedReconnectDialogsXbox();
                waitLoadingEndCoroutine = StartCoroutine(WaitForLoadingToEndCR(ReturnToTitleScreenInternal));
            }
        }
        else
        {
            ReturnToTitleScreenInternal();
        }
    }

    public bool ReturnToTitleScreenQueuedAfterLoading()
    {
        return waitLoadingEndCoroutine != null;
    }

    /// <summary>
    /// Polls once per real-time second, so the wait is unaffected by timeScale or pauses.
    /// </summary>
    IEnumerator WaitForLoadingToEndCR(Action afterLoadingEnd)
    {
        while (EntryPoint.Instance.IsLoading)
        {
            yield return new WaitForSecondsRealtime(1);
        }

        afterLoadingEnd.InvokeSafe();

        // The field is cleared only after the callback runs, so a new request can be queued from
        // then on.
        waitLoadingEndCoroutine = null;
    }

    /// <summary>
    /// Not-signed-in and not-signed-up share the sign-in key. Any other value, AgeOk included,
    /// falls through to the restrictions key.
    /// </summary>
    public string GetPs4AvailabilityLanguageKey(PS4AvailabilityCheckResponse resp)
    {
        switch (resp)
        {
            case PS4AvailabilityCheckResponse.NetworkError:
                return "ONLINE_CONNECTION_REQUIRED";
            case PS4AvailabilityCheckResponse.NewPatchAvailable:
                return "PS_NEW_PATCH_AVAILABLE";
            case PS4AvailabilityCheckResponse.UserNotSignedIn:
            case PS4AvailabilityCheckResponse.UserNotSignedUp:
                return "PS_SIGN_IN_TO_PLAYSTATIONNETWORK";
            default:
                return "PS_NOT_AVAILABLE_RESTRICTIONS";
        }
    }

    /// <summary>
    /// Uses the same mapping for UGC checks, so UGCEnabled also falls through to the restrictions
    /// key.
    /// </summary>
    public string GetPs4AvailabilityLanguageKey(PS4CheckUGCRestrictionsResponse resp)
    {
        switch (resp)
        {
            case PS4CheckUGCRestrictionsResponse.NetworkError:
                return "ONLINE_CONNECTION_REQUIRED";
            case PS4CheckUGCRestrictionsResponse.NewPatchAvailable:
                return "PS_NEW_PATCH_AVAILABLE";
            case PS4CheckUGCRestrictionsResponse.UserNotSignedIn:
            case PS4CheckUGCRestrictionsResponse.UserNotSignedUp:
                return "PS_SIGN_IN_TO_PLAYSTATIONNETWORK";
            default:
                return "PS_NOT_AVAILABLE_RESTRICTIONS";
        }
    }

    /// <summary>
    /// Does nothing when there is no main player setup. Otherwise it pauses running gameplay and
    /// closes every open dialog, so this message is the only one on screen.
    /// </summary>
    void ReturnToTitleScreenInternal()
    {
        if (MenuSelections.Instance.MainPlayerSetup != null)
        {
            if (GameplayController.Instance && !GameplayController.Instance.Paused)
            {
                GameplayController.Instance.PauseGame(true);
            }

            ShowingReturnToTitleScreenPopup = true;

            GameModeHandler.ActiveMenuController.CloseAllDialogs();
            GameModeHandler.ActiveMenuController.ShowMessageDialogAnyInput(Localization.Get("SIGN_IN_STATE_CHANGED"), false, () =>
            {
                ShowingReturnToTitleScreenPopup = false;
                ReturnToTitleScreen();
            });
        }
       
    }

    /// <summary>
    /// A static slot, so the cached settings are shared across the process and don't depend on the
    /// singleton instance.
    /// </summary>
    static XBoxGraphicsSettingsCacheHACK _xboxGraphicsSettingsCache;

    public static XBoxGraphicsSettingsCacheHACK XBoxGraphicsSettingsCacheHACK
    {
        get
        {
            return _xboxGraphicsSettingsCache;
        }

        set
        {
            _xboxGraphicsSettingsCache = value;
        }
    }

}
