using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The MainMenu scene's objects that the input tests go through (scenes are engine content, not in this repo): the
/// menu controller with its title screen, main menu, settings with the controls tab, the remap dialog, and the message
/// that any pad may confirm.
/// </summary>
public static class InputMenuScene
{
	public static void Build(Scene scene)
	{
		GameObject root = new GameObject("MainMenuController");
		root.SetActive(false);
		MainMenuController menu = root.AddComponent<MainMenuController>();
		menu.uiBackground = Child(root, "Background");
		Child(root, "TipsBar").AddComponent<UITipsBar>();

		menu.eaSplashScreen = View<SplashScreen>(root, "SplashScreen", MenuViewType.PageView);
		menu.eaSplashScreen.uiAnimator = menu.eaSplashScreen.gameObject.AddComponent<Animator>();
		menu.eaSplashScreen.blackSplash = Child(menu.eaSplashScreen.gameObject, "Black");
		menu.eaSplashScreen.buttonAConfirms = new GameObject[0];
		menu.eaSplashScreen.buttonBConfirms = new GameObject[0];

		MainMenuView main = View<MainMenuView>(root, "MainMenu", MenuViewType.PageView);
		main.showPlayerProfile = false;
		main.buttonTV = Widget<UISelectableWidget>(main.gameObject, "TV");
		main.progressGoBack = Child(main.gameObject, "HoldToQuit").AddComponent<UIProgressBar>();
		main.uiInputTips = Child(main.gameObject, "Tips").AddComponent<UIInputTips>();
		main.uiInputTips.uiInputMappingEntries = new List<UIInputMappingEntry> { Tip(main.uiInputTips.gameObject, InputButtonType.Back) };
		menu.mainMenuView = main;

		SettingsMenuView settings = View<SettingsMenuView>(root, "Settings", MenuViewType.PageView);
		settings.inputTipResetToDefaults = Tip(settings.gameObject, InputButtonType.ResetInput);
		UISelectableWidget tabButton = Widget<UISelectableWidget>(settings.gameObject, "ControlsTabButton");
		settings.tabButtons = new[] { tabButton };
		settings.startSelectedList = new[] { tabButton };
		settings.tabs = new TabView[] { ControlsTab(settings.gameObject) };
		settings.tabsTable = settings.gameObject.AddComponent<UITable>();
		menu.settingsMenuView = settings;

		CustomizeInputDialog dialog = View<CustomizeInputDialog>(root, "CustomizeInput", MenuViewType.DialogWindow);
		dialog.messageLabel = Child(dialog.gameObject, "Message").AddComponent<UILabel>();
		dialog.selectedInput = Child(dialog.gameObject, "Input").AddComponent<FontChangerByControlsSingleLabel>();
		dialog.selectedInput.label = dialog.selectedInput.gameObject.AddComponent<UILabel>();
		dialog.autoCancelLabel = Child(dialog.gameObject, "AutoCancel").AddComponent<UILabel>();
		menu.customizeInputDialog = dialog;

		// The message that any pad may confirm, with its OK button.
		MessageModalDialogAnyController message = View<MessageModalDialogAnyController>(root, "MessageDialogAnyController", MenuViewType.DialogWindow);
		message.messageLabel = Child(message.gameObject, "Message").AddComponent<UILabel>();
		message.buttonOk = Widget<UISelectableWidget>(message.gameObject, "Ok");
		message.labelOk = message.buttonOk.gameObject.AddComponent<UILabel>();
		menu.messageDialogAnyController = message;

		// The notification that a pad was plugged in or out.
		UINotificationSliding notification = Child(root, "Notification").AddComponent<UINotificationSliding>();
		notification.uiParent = Child(notification.gameObject, "Panel");
		notification.textureIcon = notification.uiParent.AddComponent<UITexture>();
		notification.labelTitle = Child(notification.uiParent, "Title").AddComponent<UILabel>();
		notification.labelContent = Child(notification.uiParent, "Content").AddComponent<UILabel>();
		notification.animationSlide = notification.gameObject.AddComponent<Animation>();
		notification.animationSlide.clip = new AnimationClip { name = "Notification_Slide_Right", length = 1f };
		notification.animationSlide.AddClip(notification.animationSlide.clip, notification.animationSlide.clip.name);
		menu.notificationSliding = notification;
		root.SetActive(true);

		// The player's profile bar, which the views hide (its own object, so that the views still find it as the scene
		// goes).
		UIPlayerProfile profile = new GameObject("PlayerProfile").AddComponent<UIPlayerProfile>();
		profile.uiParent = Child(profile.gameObject, "Panel");
		profile.parentLessDetails = Child(profile.uiParent, "Less");
		profile.parentMoreDetails = Child(profile.uiParent, "More");
	}

	// The controls tab: its toggles, the glyphs of the fighter's inputs, and a remap button per device for Attack and Jump.
	private static TabViewSettingsControls ControlsTab(GameObject parent)
	{
		TabViewSettingsControls tab = Child(parent, "ControlsTab").AddComponent<TabViewSettingsControls>();
		tab.gameObject.SetActive(false);
		tab.customizeKeyboardParent = Child(tab.gameObject, "Keyboard");
		tab.customizeJoystickParent = Child(tab.gameObject, "Joystick");
		foreach (string action in new[] { "ButtonA", "Jump" })
		{
			Remap(tab.customizeKeyboardParent, action, ControllerType.Keyboard);
			Remap(tab.customizeJoystickParent, action, ControllerType.Joystick);
		}
		tab.labelControllerName = Child(tab.gameObject, "ControllerName").AddComponent<UILabel>();
		tab.toggleCustomizeInputDevice = Options(Child(tab.gameObject, "Device"), "Toggle");
		tab.toggleControllerPreset = Options(tab.gameObject, "Preset");
		tab.toggleStickUpJumps = Options(tab.gameObject, "StickUpJumps", "Off", "On");
		tab.toggleVibration = Options(tab.gameObject, "Vibration", "On", "Off");
		tab.uiInputMappings = Child(tab.gameObject, "Inputs").AddComponent<UIInputMappings>();
		tab.uiInputMappings.gridButtons = tab.uiInputMappings.gameObject.AddComponent<UIGrid>();
		tab.uiInputMappings.uiInputMappings = new List<UIInputMappingEntry>();
		for (int i = 0; i < 5; i++)
		{
			tab.uiInputMappings.uiInputMappings.Add(Tip(tab.uiInputMappings.gameObject, InputButtonType.Attack));
		}
		tab.customizeControllerPrefab = EngineLoop.CreatePrefab("ControllerIcon");
		tab.customizeControllerPrefab.AddComponent<UITexture>();
		tab.customizeControllerPrefab.AddComponent<Animation>();
		tab.gridControllersIcons = Child(tab.gameObject, "Icons").AddComponent<UIGrid>();
		tab.mainGrid = tab.gameObject.AddComponent<UIGrid>();
		return tab;
	}

	private static T View<T>(GameObject parent, string name, MenuViewType type) where T : BaseMenuView
	{
		T view = Child(parent, name).AddComponent<T>();
		view.gameObject.SetActive(false);
		view.viewType = type;
		view.startSelectedList = new UISelectableWidget[0];
		return view;
	}

	private static T Widget<T>(GameObject parent, string name) where T : UISelectableWidget
	{
		T widget = Child(parent, name).AddComponent<T>();
		widget.playerSelections = new UIWidget[0];
		return widget;
	}

	private static UIOptionsButton Options(GameObject parent, string name, params string[] options)
	{
		UIOptionsButton button = Widget<UIOptionsButton>(parent, name);
		button.options = new List<string>(options);
		return button;
	}

	private static void Remap(GameObject parent, string action, ControllerType controllerType)
	{
		UICustomizeInputButton button = Widget<UICustomizeInputButton>(parent, action);
		button.actionName = action;
		button.controllerType = controllerType;
		button.layout = "Player1";
		button.identifierName = button.gameObject.AddComponent<UILabel>();
	}

	// An input tip: the name, and two glyph labels (a keyboard action may have two keys).
	private static UIInputMappingEntry Tip(GameObject parent, InputButtonType input)
	{
		UIInputMappingEntry tip = Child(parent, input + "Tip").AddComponent<UIInputMappingEntry>();
		tip.inputButtonType = input;
		tip.labelInputName = tip.gameObject.AddComponent<UILabel>();
		tip.labelInputButtons = new List<FontChangerByControls>();
		for (int i = 0; i < 2; i++)
		{
			FontChangerByControls glyph = Child(tip.gameObject, "Glyph" + i).AddComponent<FontChangerByControls>();
			glyph.labelFontButton = Child(glyph.gameObject, "Font").AddComponent<UILabel>();
			glyph.labelKeyboardButton = Child(Child(glyph.gameObject, "Key"), "Label").AddComponent<UILabel>();
			tip.labelInputButtons.Add(glyph);
		}
		return tip;
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
