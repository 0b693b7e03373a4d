/*
 * Checks MainMenuController's view stack: pages opened by menu buttons, a message dialog on top of
 * them, and Back or Confirm closing the topmost view first. The constructor builds a minimal menu
 * by hand: a tournaments page, a friends page with one navigation widget, and a message dialog
 * with an OK button. These are wired into the controller while its object is inactive, and then it
 * is activated. Dispose destroys every object recorded in _made, then removes leftover singletons
 * and unloads the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class MainMenuNavigationTests : IDisposable
{
	private readonly StoreWorld _world = new StoreWorld();
	private readonly List<GameObject> _made = new List<GameObject>();
	private readonly MainMenuController _menu;
	private readonly TournamentsMenuView _tournaments;
	private readonly LobbyMenuView _friends;
	private readonly UINavigation _friendsNavigation;
	private readonly MessageModalDialog _message;

	public MainMenuNavigationTests()
	{
		// The global config's button sounds (no clips in this repo).
		EntryPoint.GLOBAL_CONFIG.uiOptions.buttonSelect = new SoundEffect();
		EntryPoint.GLOBAL_CONFIG.uiOptions.buttonClick = new SoundEffect();
		// The menu runs under the boot's EntryPoint, which sits in the second loaded scene.
		SceneManager.LoadScene("MainMenu", LoadSceneMode.Additive);
		// One step lets the additive scene load finish before the EntryPoint is added.
		EngineLoop.Step();
		EntryPoint entryPoint = Make("EntryPoint", true).AddComponent<EntryPoint>();
		// Disabled, so the component exists but Unity does not call its Update.
		entryPoint.enabled = false;

		// Removes any MainMenuController already present, such as the scene's own, so the one
		// built here is the only one.
		StoreWorld.DestroyAll(typeof(MainMenuController));
		// Made inactive so its fields are wired before its Awake and OnEnable run.
		GameObject menu = Make("MainMenuController", false);
		_menu = menu.AddComponent<MainMenuController>();
		_tournaments = View<TournamentsMenuView>("Tournaments", MenuViewType.PageView);
		_friends = View<LobbyMenuView>("Friends", MenuViewType.PageView);
		_friends.gameObject.SetActive(true);
		_friendsNavigation = Make("FriendsButton", true).AddComponent<UINavigation>();
		_friendsNavigation.transform.SetParent(_friends.transform, false);
		_message = View<MessageModalDialog>("Message", MenuViewType.DialogWindow);
		_message.messageLabel = Make("Text", true).AddComponent<UILabel>();
		_message.labelOk = Make("OkText", true).AddComponent<UILabel>();
		_message.buttonOk = Make("Ok", false).AddComponent<UISelectableWidget>();
		_message.buttonOk.playerSelections = new UIWidget[0];
		_message.buttonOk.transform.SetParent(_message.transform, false);
		_message.buttonOk.gameObject.SetActive(true);
		_menu.tournamentsMenuView = _tournaments;
		_menu.onlineFriendsMenuView = _friends;
		_menu.messageDialog = _message;
		// Activation starts the controller with its views in place; the step lets that first frame
		// pass.
		menu.SetActive(true);
		EngineLoop.Step();
	}

	public void Dispose()
	{
		foreach (GameObject go in _made)
		{
			Object.DestroyImmediate(go);
		}
		// Singletons the menu made on its way out (its OnDestroy asks for the session and NORDEVEX).
		StoreWorld.DestroyAll(typeof(ObjectPool), typeof(NORDEVEXMultiplayer), typeof(Brawlout.Multiplayer.MultiplayerSession), typeof(Brawlout.Multiplayer.MultiplayerTransport));
		SceneManager.UnloadSceneAsync("MainMenu");
		// The step lets the unload complete before the world is disposed.
		EngineLoop.Step();
		_world.Dispose();
	}

	/// <summary>
	/// Each object is recorded so Dispose can remove it even when a test fails.
	/// </summary>
	private GameObject Make(string name, bool active)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		_made.Add(go);
		return go;
	}

	private T View<T>(string name, MenuViewType type) where T : BaseMenuView
	{
		T view = Make(name, false).AddComponent<T>();
		view.viewType = type;
		view.autoHide = true;
		view.startSelectedList = new UISelectableWidget[0];
		return view;
	}

	[Fact]
	public void MenuButtonsOpenPagesAndDialogsAndBackClosesTheTopmostFirst()
	{
		_menu.ShowTournaments();
		_menu.ShowOnlineFriendsMenuView();
		// Opening a page hides the one before it but keeps it on the stack.
		Assert.False(_tournaments.gameObject.activeSelf);
		Assert.Same(_friends, _menu.GetActivePage());

		bool confirmed = false;
		_menu.ShowMessageDialog("LOBBY_FULL", "OK", delegate { confirmed = true; });
		Assert.True(_message.IsVisible());
		Assert.Equal("LOBBY_FULL", _message.messageLabel.text);
		Assert.Same(_message, _menu.GetActiveView());
		// While the dialog is open, the page beneath stops taking navigation input.
		Assert.False(_friendsNavigation.enabled);

		// Back on the dialog closes only the dialog; the page under it takes input again.
		_message.HandleButtonPress(BaseMenuView.mainPlayerIndex, MenuInputButton.Back);
		Assert.False(_message.IsVisible());
		Assert.Same(_friends, _menu.GetActiveView());
		Assert.True(_friendsNavigation.enabled);
		EngineLoop.Step();
		// Back never runs the dialog's action, not even a frame later.
		Assert.False(confirmed);

		_menu.PreviousView();
		Assert.True(_tournaments.gameObject.activeSelf);
		Assert.Same(_tournaments, _menu.GetActiveView());
		// The first page is never popped.
		Assert.Null(_menu.PreviousView());
		Assert.Same(_tournaments, _menu.GetActivePage());
	}

	[Fact]
	public void ConfirmingTheDialogsButtonClosesItAndRunsItsActionOnceAFrameLater()
	{
		_menu.ShowTournaments();
		int confirmed = 0;
		_menu.ShowMessageDialog("SAVED", "OK", delegate { confirmed++; });
		// Two frames let the dialog select its OK button.
		EngineLoop.Run(2);
		Assert.True(_message.buttonOk.IsSelected());

		_message.HandleButtonPress(BaseMenuView.mainPlayerIndex, MenuInputButton.Confirm);

		Assert.False(_message.IsVisible());
		Assert.Same(_tournaments, _menu.GetActiveView());
		// Confirm closes the dialog at once, but its action runs only on a later frame: three
		// frames are enough, and it runs exactly once.
		Assert.Equal(0, confirmed);
		EngineLoop.Run(3);
		Assert.Equal(1, confirmed);
	}

	[Fact]
	public void ViewsOfTheWrongKindOrAlreadyOpenAreRefusedAndBackToAPageClosesAllDialogs()
	{
		_menu.ShowTournaments();
		// A dialog is refused as a page and a page as a dialog, and reopening tournaments while it
		// is open is refused too. The stack therefore still holds tournaments alone.
		_menu.OpenPage(_message);
		_menu.OpenDialogWindow(_friends);
		_menu.ShowTournaments();
		Assert.Same(_tournaments, _menu.GetActiveView());
		Assert.Null(_menu.PreviousView());

		_menu.ShowOnlineFriendsMenuView();
		_menu.ShowMessageDialog("ONE", true);
		// Showing the open dialog again only replaces its text.
		_menu.ShowMessageDialog("TWO", true);
		Assert.Equal("TWO", _message.messageLabel.text);

		// PreviousPage returns to the page below and closes every dialog above it.
		Assert.Same(_tournaments, _menu.PreviousPage());
		Assert.False(_message.IsVisible());
		Assert.Same(_tournaments, _menu.GetActiveView());
	}
}
