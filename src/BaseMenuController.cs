/*
 * Base for menu controllers that keep two stacks of views, pages and dialogs shown above them, and
 * route input to whichever is on top. Opening a view hides or disables navigation on the one
 * beneath, and going back pops the top dialog first, then pages, restoring navigation on what is
 * revealed. The Show methods fill one of the serialized dialog instances through its Setup and
 * push it with OpenDialogWindow. Held navigation buttons repeat after a delay through two unscaled
 * timers. The generic subclass makes each concrete controller a single instance, destroying any
 * later copies in Awake, while OnEnable and OnDisable publish the active controller to
 * GameModeHandler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public abstract class BaseMenuController : MonoBehaviour
{
	[Header("Popups")]
	public ConfirmModalDialog confirmDialog;
	public MessageModalDialog dialogPartyModesUnlocked;
	public DialogItemUnlocked dialogItemUnlocked;
	public ConfirmEquipEmoji dialogEquipEmoji;
	public ControllerReconnectDialog controllerReconnectDialog;
	public ViewGamercardsPopupDialog viewGamercardsPopupDialog;
	public MessageModalDialog messageDialog;
	public MessageModalDialog messageDialogCancel;
	public MessageModalDialogAnyController messageDialogAnyController;
	public CustomizeInputDialog customizeInputDialog;

	public UINotificationSliding notificationSliding;
	public UINotificationSlidingAchievement notificationSlidingNewAchievement;
	public SetRegionDialog setRegionDialog;
	public AcceptMatchDialog acceptMatchDialog;

	public UIFloatingTexts uiFloatingTexts;
	public UIEmojiManager uiEmojiManager;


	[SpaceAttribute(30f)]

	protected Stack<BaseMenuView> _openedPages;
	protected Stack<BaseMenuView> _openedDialogs;

	public bool IsDestroying { get; set; }
	protected float goBackTimer;

	/// <summary>
	/// The pending delayed back navigation, kept so a new request can stop the old one and only one
	/// runs.
	/// </summary>
	private Coroutine previousCR;
	/// <summary>
	/// Created lazily on first registration; UpdateUITipButtons refreshes only the entries that are
	/// active in the hierarchy.
	/// </summary>
	private List<UIInputMappingEntry> uiTipButtonsToRefresh;

	/// <summary>
	/// Seconds the navigation button has been held, in unscaled time.
	/// </summary>
	protected float _lastButtonPressedTime;
	/// <summary>
	/// Seconds since the last automatic repeat, counted only after the initial hold delay.
	/// </summary>
	protected float _autoPressTime;
	protected int playerGoingBack = -1;



	protected virtual void Awake()
	{
		IsDestroying = false;
		_openedPages = new Stack<BaseMenuView>();
		_openedDialogs = new Stack<BaseMenuView>();
	}

	protected virtual void OnEnable()
	{
		// The controller enabled most recently becomes the active one; OnDisable clears the
		// reference only if it still points to this controller, so disabling an older one leaves a
		// newer one in place.
		GameModeHandler.ActiveMenuController = this;
	}

	protected virtual void OnDisable()
	{
		 if (GameModeHandler.ActiveMenuController == this)
            GameModeHandler.ActiveMenuController = null;
	}

	/// <summary>
	/// Requires a PageView that isn't already on the stack; either check failing logs an error and
	/// changes nothing.
	/// </summary>
	public void OpenPage(BaseMenuView view)
	{
		if (view.viewType != MenuViewType.PageView)
		{
			Debug.LogError(view + " doesn't have PageView viewType! Use appropriate open method.");
			return;
		}

		if (_openedPages.Contains(view))
		{
			Debug.LogError(view + " is already opened!");
			return;
		}

		if (_openedPages.Count > 0)
		{
			// The page beneath is hidden with isInHistory true because it remains on the stack and
			// can be shown again by PreviousPage.
			_openedPages.Peek().Hide(true);
		}

		goBackTimer = 0;

		_openedPages.Push(view);
		view.EnableKeyNavigation(true);
		view.Show(false);
	}

	/// <summary>
	/// Dialogs stack over the current view instead of hiding it; only that view's key navigation is
	/// turned off.
	/// </summary>
	public void OpenDialogWindow(BaseMenuView view)
	{
		if (view.viewType != MenuViewType.DialogWindow)
		{
			Debug.LogError(view + " doesn't have DialogWindow viewType! Use appropriate open method.");
			return;
		}

		if (_openedDialogs.Contains(view))
		{
			Debug.LogError(view + " is already opened!");
			return;
		}
		// Read before the push, so this is the topmost existing dialog, or the top page if no
		// dialog is open.
		BaseMenuView activeView = GetActiveView();
		if(activeView)
		activeView.EnableKeyNavigation(false);

		_openedDialogs.Push(view);
		view.Show(false);
	}

	/// <summary>
	/// Returns the view that is active after popping, which may be a page, or null when no dialog
	/// was open.
	/// </summary>
	public virtual BaseMenuView PreviousDialog()
	{
		if (_openedDialogs.Count < 1)
			return null;
		BaseMenuView dialog = _openedDialogs.Pop();
		dialog.Hide(isInHistory: false);
		BaseMenuView activeView = GetActiveView();
		if (activeView)
			activeView.EnableKeyNavigation(true);

		return activeView;
	}
        
    /// <summary>
    /// Closes every dialog first, then pops one page, but never the last one: with one page or none
    /// it returns null and the stack is unchanged.
    /// </summary>
    public virtual BaseMenuView PreviousPage()
    {
		CloseAllDialogs();

        if (_openedPages.Count <= 1)
            return null;

        BaseMenuView view = _openedPages.Pop();
        view.Hide(false);
                
        view = _openedPages.Peek();

		goBackTimer = 0;

        if (view)
        {
            view.EnableKeyNavigation(true);
            // Shown with fromHistory true because the page was already opened before and is being
            // returned to.
            view.Show(true);
        }

        return view;
    }

	/// <summary>
	/// Defers PreviousView by two frames through a coroutine; a pending request is stopped first so
	/// that repeated calls go back only once.
	/// </summary>
	public virtual void PreviousViewNextFrame()
	{
		if (previousCR != null)
			StopCoroutine(previousCR);

		previousCR = StartCoroutine(PreviousViewNextFrameCR());
	}

	private IEnumerator PreviousViewNextFrameCR()
	{
		yield return null;
		yield return null;
		PreviousView();
		previousCR = null;
	}

	internal void RegisterUITipButton(UIInputMappingEntry uIInputMappingEntry)
	{
		if (uiTipButtonsToRefresh == null)
			uiTipButtonsToRefresh = new List<UIInputMappingEntry>();
		uiTipButtonsToRefresh.Add(uIInputMappingEntry);
	}

	public void UnregisterUITipButton(UIInputMappingEntry uiInputMappingEntry)
	{
		if (uiTipButtonsToRefresh != null)
			uiTipButtonsToRefresh.Remove(uiInputMappingEntry);
	}

	/// <summary>
	/// Called with a controller font so that each active input tip redraws its button glyph;
	/// inactive entries stay registered but are skipped.
	/// </summary>
	internal void UpdateUITipButtons(ControllerFonts controllerFont)
	{
		if (uiTipButtonsToRefresh != null)
			for (int i = 0; i < uiTipButtonsToRefresh.Count; i++)
				if (uiTipButtonsToRefresh[i].gameObject.activeInHierarchy)
					uiTipButtonsToRefresh[i].UpdateButtonInput(controllerFont);
	}

	/// <summary>
	/// Returns null while the controller is being destroyed. A closed dialog yields the view now
	/// active, which is non-null whenever a page remains, so the page stack is popped only when no
	/// dialog was open.
	/// </summary>
	public virtual BaseMenuView PreviousView()
	{
		if (IsDestroying)
			return null;

		BaseMenuView dialog = PreviousDialog();
		if (dialog)
			return dialog;
		return PreviousPage();
	}

    public BaseMenuView GetActivePage()
    {
        if (_openedPages.Count > 0)
            return _openedPages.Peek();
        else
            return null;
    }

    /// <summary>
    /// Dialogs take precedence over pages, matching the order in which PreviousView unwinds them.
    /// </summary>
    public BaseMenuView GetActiveView()
    {
        if (_openedDialogs.Count > 0)
            return _openedDialogs.Peek();
        else if (_openedPages.Count > 0)
            return _openedPages.Peek();
        else
            return null;
    }

    /// <summary>
    /// Re-enables navigation on the top page only when at least one dialog was actually closed.
    /// </summary>
    public void CloseAllDialogs()
    {
        bool closed = false;

        while (_openedDialogs.Count > 0)
        {
            BaseMenuView dialog = _openedDialogs.Pop();

            dialog.Hide(isInHistory: false);

            closed = true;
        }
        if(closed)
        {
            BaseMenuView page = GetActivePage();
            if (page)
                page.EnableKeyNavigation(true);
        }
    }

    /// <summary>
    /// Only the top page is hidden; the pages beneath were already hidden when the next page
    /// opened, and the stack is then emptied.
    /// </summary>
    public void CloseAllViews()
    {
        CloseAllDialogs();

        BaseMenuView view = GetActiveView();
        {
            if (view)
                view.Hide(false);
        }
        _openedPages.Clear();
    }


	#region MainViewMethods

	public virtual ConfirmModalDialog ShowConfirmDialog(string message, System.Action<ConfirmModalDialog> positiveAction, System.Action<ConfirmModalDialog> negativeAction, string okButtonString, string cancelButtonString, bool backButtonCallsNegativeAction = true)
	{
		confirmDialog.Setup(message, positiveAction, negativeAction, okButtonString, cancelButtonString, backButtonCallsNegativeAction);
		OpenDialogWindow(confirmDialog);
		return confirmDialog;
	}
	public void ShowItemUnlockedDialog(Pinata.PinataType2 pinataType, System.Action callbackDialogueDismissed = null, bool pinataPurchasedNowFromStore=false)
	{
		dialogItemUnlocked.Setup(pinataType, callbackDialogueDismissed, pinataPurchasedNowFromStore);
		OpenDialogWindow(dialogItemUnlocked);
	}
	public void ShowItemUnlockedPartymode(System.Action callbackDialogueDismissed = null)
	{
		dialogPartyModesUnlocked.Setup(Localization.Get("PARTY_MODES_NOW_AVAILABLE"), true, callbackDialogueDismissed);
		OpenDialogWindow(dialogPartyModesUnlocked);
	}

	public ControllerReconnectDialog ShowControllerReconnectDialog(int playerSetupIndex, bool pairNewEnabled)
	{
		controllerReconnectDialog.Setup(playerSetupIndex,pairNewEnabled);
		OpenDialogWindow(controllerReconnectDialog);
		return controllerReconnectDialog;
	}

	public void ShowMasteryTitleUnlockDialog(MasteryTitleBase masteryTitle, System.Action callbackDialogueDismissed = null)
	{
		dialogItemUnlocked.Setup(masteryTitle, callbackDialogueDismissed);
		OpenDialogWindow(dialogItemUnlocked);
	}

	public void ShowItemUnlockedDialog(StoreItem storeItem, System.Action callbackDialogueDismissed = null)
	{
		dialogItemUnlocked.Setup(storeItem, callbackDialogueDismissed);
		OpenDialogWindow(dialogItemUnlocked);
	}

	public void ShowEquipTauntEmojiDialogue(StoreTauntEmoji storeTauntEmoji, System.Action callbackDialogueDismissed = null)	{

		dialogEquipEmoji.Setup(storeTauntEmoji, callbackDialogueDismissed);
		OpenDialogWindow(dialogEquipEmoji);
	}

	public virtual void ShowMessageDialog(string message, bool showButton = true)
	{
		messageDialog.Setup(message, showButton, callback: null);
		OpenDialogWindow(messageDialog);
	}

	/// <summary>
	/// Falls back to the plain message dialog when cancelling isn't requested or no cancellable
	/// dialog is assigned.
	/// </summary>
	public virtual void ShowMessageDialogWithoutButton(string message, System.Action hideAction=null, bool canCancel=false)
	{
		if (canCancel && messageDialogCancel!=null)
		{
			messageDialogCancel.Setup(message, false, hideAction);
			OpenDialogWindow(messageDialogCancel);
		}
		else
		{
			messageDialog.Setup(message, false, hideAction);
			OpenDialogWindow(messageDialog);
		}		
	}

	/// <summary>
	/// The button label is set after Setup so that it replaces whatever text Setup applied.
	/// </summary>
	public virtual void ShowMessageDialog(string message, string confirmButtonText, System.Action confirmAction = null, bool canCancel=false)
	{
		if (canCancel && messageDialogCancel!=null)
		{
			messageDialogCancel.Setup(message, true, confirmAction);
			messageDialogCancel.LabelButtonOk = confirmButtonText;
			OpenDialogWindow(messageDialogCancel);
		}
		else
		{
			messageDialog.Setup(message, true, confirmAction);
			messageDialog.LabelButtonOk = confirmButtonText;
			OpenDialogWindow(messageDialog);
		}
		
	}

	public virtual void ShowMessageDialogAnyInput(string message, bool useDelay, System.Action callback = null)
	{
		messageDialogAnyController.Setup(message, true, callback, useDelay);
		OpenDialogWindow(messageDialogAnyController);
	}

	public virtual void ShowMessageDialog(string message, bool useDelay, System.Action callback = null)
	{
		messageDialog.Setup(message, true, callback, useDelay);
		OpenDialogWindow(messageDialog);
	}

	public virtual void ShowCustomizeInputDialog(ControllerType controllerType, Controller controller, string msgText, System.Action<ControllerPollingInfo> OnPollingSuccessfull)
	{
		customizeInputDialog.Setup(controllerType,controller, msgText, OnPollingSuccessfull);
		OpenDialogWindow(customizeInputDialog);
	}

	/// <summary>
	/// Collects other playing, non-AI players that have an online ID, scanning player setup slots 0
	/// to 7.
	/// </summary>
	public virtual void ShowGameCards(int requestingPlayerSetupIndex)
	{
		List<PlayerSetup> otherOnlinePlayerSetupsWithIDStrings = new List<PlayerSetup>();

		PlayerSetup player = MenuSelections.Instance.GetPlayerSetup(requestingPlayerSetupIndex);

		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = MenuSelections.Instance.GetPlayerSetup(i);

			if (playerSetup.IsPlaying && playerSetup.ControlledBy != CharacterControllerType.AI &&
				i != requestingPlayerSetupIndex &&
				!string.IsNullOrEmpty(playerSetup.OnlinePlayerIDString)
				)
			{
				otherOnlinePlayerSetupsWithIDStrings.Add(playerSetup);
			}
		}
		// With exactly one other such player, their system profile opens directly; with none or
		// several, the picker dialog opens with the collected list, which may be empty.
		if (otherOnlinePlayerSetupsWithIDStrings.Count == 1)
		{
			ConsoleHelper.Instance.ConsoleInterface.ShowPlayerSystemProfile(player.LocalPlatformUId, otherOnlinePlayerSetupsWithIDStrings[0].OnlinePlayerIDString);
			return;
		}

		viewGamercardsPopupDialog.Setup(requestingPlayerSetupIndex,otherOnlinePlayerSetupsWithIDStrings);
		OpenDialogWindow(viewGamercardsPopupDialog);
	}

	public virtual void ShowErrorNotification(string message)
	{
		ShowNotification(Localization.Get("ERROR"), message, EntryPoint.GLOBAL_CONFIG.uiOptions.textureError);
	}

	/// <summary>
	/// The notification object is activated first so that it can run its show logic.
	/// </summary>
	public virtual void ShowNotification(string title, string content, Texture2D icon = null)
	{
		notificationSliding.gameObject.SetActive(true);
		notificationSliding.ShowNotification(title, content, icon);
	}

	public virtual void ShowAchievementNotification(AchievementBase achievement)
	{
		notificationSlidingNewAchievement.gameObject.SetActive(true);
		notificationSlidingNewAchievement.ShowNotification(achievement);
	}

	#endregion

	#region Button_handling

	protected virtual void HandleButtonPress(BaseMenuView activeView, int playerIndex, MenuInputButton btn, bool autoPress)
	{
		if (!autoPress)
		{
			ResetAutoPress();
		}

		activeView.HandleButtonPress(playerIndex, btn);
	}

	protected virtual void HandleButton(BaseMenuView activeView, int playerIndex, MenuInputButton btn)
	{
		activeView.HandleButton(playerIndex, btn);
		HandleAutoPress(activeView, playerIndex, btn);
	}

	protected virtual void ResetAutoPress()
	{
		_lastButtonPressedTime = 0;
		_autoPressTime = 0;
	}

	/// <summary>
	/// Only Up and Down repeat, plus UpAlt and DownAlt when the view uses secondary navigation.
	/// Unscaled time keeps repeats working while time scale is zero. With 0.04 s frames the hold
	/// reaches 0.32 s on frame 8, autoPress time reaches 0.12 s two frames later, so the first
	/// repeat fires on frame 10 and then every third frame.
	/// </summary>
	protected virtual void HandleAutoPress(BaseMenuView activeView, int playerIndex, MenuInputButton btn)
	{
		if (btn == MenuInputButton.Up ||
			btn == MenuInputButton.Down ||
			(activeView.useSecondaryNavigation && (btn == MenuInputButton.UpAlt || btn == MenuInputButton.DownAlt)))
		{
			_lastButtonPressedTime += Time.unscaledDeltaTime;
			if (_lastButtonPressedTime > 0.3f)
			{
				_autoPressTime += Time.unscaledDeltaTime;

				if (_autoPressTime > 0.1f)
				{
					HandleButtonPress(activeView, playerIndex, btn, true);
					_autoPressTime = 0;
				}
			}
		}
	}

	#endregion
}

/// <summary>
/// Gives each concrete controller type its own static instance; the first to wake claims it.
/// </summary>
public abstract class BaseMenuController<T> : BaseMenuController where T : BaseMenuController // this is what makes the class singleton
{
	protected static T _instance;

	public static T Instance
	{
		get
		{
			return _instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// A later copy disables and destroys its own GameObject and leaves the existing instance
		// in place. Its base Awake has already run, so it still allocates its stacks.
		if (_instance)
		{
			enabled = false;
			gameObject.SetActive(false);
			Destroy(gameObject);
			return;
		}

		// The cast through object is required because the compiler can't convert this directly to
		// the type parameter T.
		_instance = (T)(object)this;
	}

	protected virtual void OnDestroy()
	{
		// Only the registered instance clears the slot, so destroying a rejected duplicate doesn't
		// drop the real one.
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
