using System.Reflection;
using Rewired;
using UnityEngine;
using Xunit;

public class InputMenuTests
{
	private const int Return = 13;
	private const int Backspace = 8;
	private const int PadA = 6;
	private const int PadB = 7;
	private const int PadX = 8;

	private static readonly FieldInfo QuitRequested = typeof(Application).GetField("QuitRequested", BindingFlags.NonPublic | BindingFlags.Static);

	[Fact]
	public void BackByKeyClosesSettingsAndHeldOnTheMainMenuQuits()
	{
		MainMenuController menu = AtTitleScreen();
		Keyboard keyboard = ReInput.controllers.Keyboard;
		// The keyboard's glyphs are there from the start, before any remap.
		Assert.Equal(new[] { "Backspace", "K" }, ButtonMappings.Button(InputButtonType.Back, ControllerFonts.Keyboard));
		Assert.Equal("L", ButtonMappings.FormatTextWithButtons("[Dash]", ControllerFonts.Keyboard));

		Tap(keyboard, Return);
		StartedGame.RunUntil(() => menu.GetActiveView() == menu.mainMenuView);
		TabViewSettingsControls controls = OpenControls(menu);
		UICustomizeInputButton attack = controls.customizeKeyboardParent.GetComponentsInChildren<UICustomizeInputButton>()[0];
		Assert.Equal("J", attack.identifierName.text);

		// Confirm on the remap button that the tab selects opens the remap dialog; the key pressed there is shown and bound.
		Tap(keyboard, Return);
		Assert.Same(menu.customizeInputDialog, menu.GetActiveView());
		Assert.StartsWith("Keyboard", menu.customizeInputDialog.messageLabel.text);
		Tap(keyboard, 'h');
		Assert.Equal("H", menu.customizeInputDialog.selectedInput.label.text);
		Assert.Equal("H", attack.identifierName.text);
		StartedGame.RunUntil(() => menu.GetActiveView() == menu.settingsMenuView);

		Tap(keyboard, Backspace);
		Assert.Same(menu.mainMenuView, menu.GetActiveView());

		// Held on the main menu for a second, Back quits.
		keyboard.SetElementValue(Backspace, 1f);
		StartedGame.RunUntil(() => (bool)QuitRequested.GetValue(null));
		keyboard.SetElementValue(Backspace, 0f);
		QuitRequested.SetValue(null, false);
	}

	[Fact]
	public void APadsButtonsDriveTheMenusAndTheFightersActionsUnderEachPreset()
	{
		MainMenuController menu = AtTitleScreen();
		Joystick pad = ReInput.controllers.ConnectJoystick("Gamepad", "test-pad");
		try
		{
			// A on the title screen makes the pad the main player's.
			Tap(pad, PadA);
			StartedGame.RunUntil(() => menu.GetActiveView() == menu.mainMenuView);
			PlayerSetup main = MenuSelections.Instance.MainPlayerSetup;
			Assert.Contains(pad, main.RewiredPlayer.controllers.Joysticks);
			PlayerInput fighter = new GameObject("Fighter").AddComponent<PlayerInput>();
			fighter.Initialize(new Player { index = (PlayerIndex)BaseMenuView.mainPlayerIndex }, NordevexInputCategory.Character);
			// Preset A: A attacks, X jumps.
			Assert.True(Holds(fighter, pad, PadA, InputButton.ButtonA));
			Assert.True(Holds(fighter, pad, PadX, InputButton.Jump));
			Assert.False(Holds(fighter, pad, PadX, InputButton.Dash));

			TabViewSettingsControls controls = OpenControls(menu);
			// The fighter's inputs in the pad's glyphs: Attack on A, Dodge on the triggers first.
			Assert.Equal("[A]", controls.uiInputMappings.uiInputMappings[0].labelInputButtons[0].labelFontButton.text);
			Assert.Equal("[LT]", controls.uiInputMappings.uiInputMappings[3].labelInputButtons[0].labelFontButton.text);
			// The pad chosen in the device picker, then preset B: the remap button shows Jump moved from X to Y.
			controls.toggleCustomizeInputDevice.NextOption();
			UICustomizeInputButton jump = controls.customizeJoystickParent.GetComponentsInChildren<UICustomizeInputButton>()[1];
			Assert.Equal("[X]", jump.identifierName.text);
			controls.toggleControllerPreset.NextOption();
			Assert.Equal("[Y]", jump.identifierName.text);
			// Back on the keyboard, a key remapped there is bound and leaves the pad on preset B.
			controls.toggleCustomizeInputDevice.PreviousOption();
			UICustomizeInputButton attack = controls.customizeKeyboardParent.GetComponentsInChildren<UICustomizeInputButton>()[0];
			menu.settingsMenuView.SetSelectedObject(BaseMenuView.mainPlayerIndex, attack, true);
			Tap(pad, PadA);
			Tap(ReInput.controllers.Keyboard, 'j');
			Assert.Equal("J", attack.identifierName.text);
			StartedGame.RunUntil(() => menu.GetActiveView() == menu.settingsMenuView);
			controls.toggleCustomizeInputDevice.NextOption();
			Assert.Equal("[Y]", jump.identifierName.text);

			// B leaves the settings; under preset B, X dodges and no longer jumps.
			Tap(pad, PadB);
			Assert.Same(menu.mainMenuView, menu.GetActiveView());
			Assert.True(Holds(fighter, pad, PadX, InputButton.Dash));
			Assert.False(Holds(fighter, pad, PadX, InputButton.Jump));
			Assert.True(Holds(fighter, pad, PadA, InputButton.ButtonA));
			Object.Destroy(fighter.gameObject);

			// A message that any pad may confirm ignores the confirm while its OK button counts down, and takes it after.
			int confirmed = 0;
			menu.ShowMessageDialogAnyInput("SIGN_IN_STATE_CHANGED", true, delegate { confirmed++; });
			Tap(pad, PadA);
			EngineLoop.Run(3);
			Assert.Same(menu.messageDialogAnyController, menu.GetActiveView());
			Assert.Equal(0, confirmed);
			StartedGame.RunUntil(() => menu.messageDialogAnyController.buttonOk.IsEnabled);
			Tap(pad, PadA);
			EngineLoop.Run(3);
			Assert.Same(menu.mainMenuView, menu.GetActiveView());
			Assert.Equal(1, confirmed);

			// Back at the title screen, A on the pad that the main player already holds leaves it again.
			EntryPoint.Instance.LoadMainMenu(false, null, true);
			StartedGame.RunUntil(() => MainMenuController.Instance != menu && !EntryPoint.Instance.IsLoading);
			menu = MainMenuController.Instance;
			Tap(pad, PadA);
			StartedGame.RunUntil(() => menu.GetActiveView() == menu.mainMenuView);
			Assert.Contains(pad, MenuSelections.Instance.MainPlayerSetup.RewiredPlayer.controllers.Joysticks);
		}
		finally
		{
			ReInput.controllers.DisconnectJoystick(pad);
		}
	}

	/// <summary>
	/// The title screen of a fresh main menu, the terms accepted (as the agreements view does).
	/// </summary>
	private static MainMenuController AtTitleScreen()
	{
		StartedGame.EnsureStarted();
		MenuSelections.Instance.MainPrefs.SetInt("EULA_SHOWN", 1);
		StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading);
		// A daily reward that an earlier test's sign-in offered is left for later, as MainMenuScene does.
		OnlineHelper.Instance.NeedToShowDailyRewards = false;
		// As at the start, no device is claimed for the main player before the press (a main menu, once opened, polls
		// for one).
		JoystickMapper.Instance.EndPollingForPlayer(MenuSelections.Instance.MainPlayerSetup.RewiredPlayer);
		MainMenuController old = MainMenuController.Instance;
		if (old.GetActiveView() != old.eaSplashScreen)
		{
			EntryPoint.Instance.LoadMainMenu(false, null, true);
			StartedGame.RunUntil(() => MainMenuController.Instance != old);
		}
		StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading);
		return MainMenuController.Instance;
	}

	// The main menu's Settings button; the controls tab opens as the settings' first.
	private static TabViewSettingsControls OpenControls(MainMenuController menu)
	{
		menu.ShowSettings();
		TabViewSettingsControls controls = (TabViewSettingsControls)menu.settingsMenuView.tabs[0];
		StartedGame.RunUntil(() => controls.IsVisible && menu.settingsMenuView.GetSelectedObject(BaseMenuView.mainPlayerIndex) is UICustomizeInputButton);
		return controls;
	}

	private static void Tap(Controller controller, int element)
	{
		controller.SetElementValue(element, 1f);
		EngineLoop.Step();
		controller.SetElementValue(element, 0f);
		EngineLoop.Step();
	}

	// Whether the fighter's input, as a match reads it each frame, holds the action while the pad's element is held.
	private static bool Holds(PlayerInput fighter, Joystick pad, int element, InputButton action)
	{
		pad.SetElementValue(element, 1f);
		EngineLoop.Step();
		fighter.DoUpdate();
		fighter.DoInputUpdate(null);
		bool held = fighter.GetButton(action);
		pad.SetElementValue(element, 0f);
		EngineLoop.Step();
		return held;
	}
}
