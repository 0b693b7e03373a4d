/*
 * Checks how JoystickMapper and ControlSettings set up Rewired controller maps for keyboards and
 * pads, save custom maps and presets to prefs, and give them back when a pad reconnects. InputData
 * fills the InputManager with a few actions, categories, layouts and default maps written in
 * Rewired's XML form. The tests connect simulated joysticks and read bindings back with
 * ElementFor. Persistence is checked across two SaveWorlds, the second made with keepPrefs so it
 * starts from what the first saved. Within one world the order is: save the map, record its base
 * layout, set the preset, mark the settings changed, then save the prefs.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// A small input manager's data, as the scene's Rewired prefab holds it: character actions
/// (category 1) and menu actions (category 2), keyboard layouts Player1/Player2 and joystick
/// layouts Default/Xbox, each with a default map.
/// </summary>
internal static class InputData
{
	/// <summary>
	/// Action ids, used both in the maps' actionId attributes and in the assertions.
	/// </summary>
	public const int Horizontal = 0;
	public const int Vertical = 1;
	public const int ButtonA = 2;
	public const int Jump = 3;
	public const int Confirm = 4;

	public static void Fill(InputManager manager)
	{
		manager.actions.Add(new InputAction { id = Horizontal, name = "Horizontal Movement", type = InputActionType.Axis, categoryId = 1 });
		manager.actions.Add(new InputAction { id = Vertical, name = "Vertical Movement", type = InputActionType.Axis, categoryId = 1 });
		manager.actions.Add(new InputAction { id = ButtonA, name = "ButtonA", type = InputActionType.Button, categoryId = 1 });
		manager.actions.Add(new InputAction { id = Jump, name = "Jump", type = InputActionType.Button, categoryId = 1 });
		manager.actions.Add(new InputAction { id = Confirm, name = "Confirm", type = InputActionType.Button, categoryId = 2 });
		manager.mapCategories.Add(new InputMapCategory { id = 1, name = "CharacterController" });
		manager.mapCategories.Add(new InputMapCategory { id = 2, name = "MenuController" });
		// Layout ids are per controller type, so the keyboard and joystick layouts both use 0 and
		// 1.
		manager.layouts.Add(new InputLayout { id = 0, name = "Player1", controllerType = ControllerType.Keyboard });
		manager.layouts.Add(new InputLayout { id = 1, name = "Player2", controllerType = ControllerType.Keyboard });
		manager.layouts.Add(new InputLayout { id = 0, name = "Default", controllerType = ControllerType.Joystick });
		manager.layouts.Add(new InputLayout { id = 1, name = "Xbox", controllerType = ControllerType.Joystick });
		// Keyboard: A (97) / J (106) is ButtonA; joystick: A (6) on Default, X (8) on Xbox.
		for (int layout = 0; layout < 2; layout++)
		{
			manager.defaultMaps.Add(Map("Keyboard", 1, layout, ButtonA, layout == 0 ? 97 : 106));
			manager.defaultMaps.Add(Map("Keyboard", 2, layout, Confirm, 13));
			manager.defaultMaps.Add(Map("Joystick", 1, layout, ButtonA, layout == 0 ? 6 : 8));
			manager.defaultMaps.Add(Map("Joystick", 2, layout, Confirm, 6));
		}
	}

	/// <summary>
	/// Builds a default map holding one button binding; for example, Map("Joystick", 1, 0, ButtonA,
	/// 6) binds ButtonA to element 6 in the Default layout's CharacterController map.
	/// </summary>
	private static string Map(string type, int category, int layout, int action, int element)
	{
		return "<ControllerMap controllerType=\"" + type + "\" categoryId=\"" + category + "\" layoutId=\"" + layout + "\">"
			+ "<ActionElementMap actionId=\"" + action + "\" elementType=\"Button\" elementIdentifierId=\"" + element + "\" /></ControllerMap>";
	}

	/// <summary>
	/// The element the map binds to the action, or -1.
	/// </summary>
	public static int ElementFor(ControllerMap map, int action)
	{
		// The first binding for the action among all of the map's bindings is taken.
		ActionElementMap found = map.AllMaps.FirstOrDefault(m => m.actionId == action);
		return found == null ? -1 : found.elementIdentifierId;
	}
}

public class ControllerMappingTests
{
	/// <summary>
	/// Pads owned by no player sit with the system player, so their maps are looked up there.
	/// </summary>
	private static ControllerMap SystemJoystickMap(Joystick joystick, string category, string layout)
	{
		return ReInput.players.SystemPlayer.controllers.maps.GetMap(ControllerType.Joystick, joystick.id, category, layout);
	}

	[Fact]
	public void ACustomJoystickMapIsSavedAndGivenBackWhenThatPadConnectsAgain()
	{
		using (SaveWorld world = new SaveWorld(true))
		{
			JoystickMapper mapper = world.Make<JoystickMapper>("JoystickMapper");
			PlayerSetup main = world.LoadMainPlayer();
			mapper.Initialize();

			Joystick pad = ReInput.controllers.ConnectJoystick("Pad", "pad-model-1");
			// A new pad goes to the system player with the preset A maps.
			Assert.Contains(pad, ReInput.players.SystemPlayer.controllers.Joysticks);
			ControllerMap map = SystemJoystickMap(pad, "CharacterController", "Default");
			Assert.Equal(6, InputData.ElementFor(map, InputData.ButtonA));

			// The remap button: Jump on Y, saved as a custom map built on Default.
			map.ReplaceOrCreateElementMap(new ElementAssignment(ControllerType.Joystick, ControllerElementType.Button, 9, AxisRange.Positive, KeyCode.None, ModifierKeyFlags.None, InputData.Jump, Pole.Positive, false));
			mapper.SaveJoystickMap(pad, "CharacterController", map);
			// Records Default as the layout the custom map was built on; categories with no saved
			// custom map load that layout.
			mapper.SaveJoystickCustomMapOriginalLayout(pad, "Default");
			GameSettings.CurrentSettings.ControlSettings.SetControlPreset(pad, ControlSettings.SettingsControllerPreset.Custom);
			GameSettings.CurrentSettings.ControlSettings.MarkedChanged(true);
			// Writes the prefs out so the next SaveWorld, made with keepPrefs, can read them back.
			world.SavePrefs(main.platformData);
		}

		using (SaveWorld world = new SaveWorld(true, keepPrefs: true))
		{
			JoystickMapper mapper = world.Make<JoystickMapper>("JoystickMapper");
			world.LoadMainPlayer();
			mapper.Initialize();

			Joystick pad = ReInput.controllers.ConnectJoystick("Pad", "pad-model-1");
			ControllerMap map = SystemJoystickMap(pad, "CharacterController", "Default");
			// The saved map is matched by the pad's model, so a new Joystick of the same model
			// gets it.
			Assert.Equal(9, InputData.ElementFor(map, InputData.Jump));
			Assert.Equal(6, InputData.ElementFor(map, InputData.ButtonA));
			// The menu map was never customised: the layout it was built on.
			Assert.Equal(6, InputData.ElementFor(SystemJoystickMap(pad, "MenuController", "Default"), InputData.Confirm));

			// Another model has no entry: preset A.
			Joystick other = ReInput.controllers.ConnectJoystick("Other pad", "pad-model-2");
			Assert.Equal(ControlSettings.SettingsControllerPreset.PresetA, GameSettings.CurrentSettings.ControlSettings.GetControllerPreset(other));
			Assert.Equal(-1, InputData.ElementFor(SystemJoystickMap(other, "CharacterController", "Default"), InputData.Jump));
		}
	}

	[Fact]
	public void PresetsAreKeptPerPadModelAndDecideTheLayoutOfAllThePlayersPads()
	{
		using (SaveWorld world = new SaveWorld(true))
		{
			JoystickMapper mapper = world.Make<JoystickMapper>("JoystickMapper");
			PlayerSetup main = world.LoadMainPlayer();
			mapper.Initialize();
			ControlSettings control = GameSettings.CurrentSettings.ControlSettings;

			Joystick first = ReInput.controllers.ConnectJoystick("Pad", "model-x");
			Joystick second = ReInput.controllers.ConnectJoystick("Pad", "model-x");
			Joystick third = ReInput.controllers.ConnectJoystick("Other", "model-y");
			control.SetControlPreset(first, ControlSettings.SettingsControllerPreset.PresetB);
			control.SetControlPreset(third, ControlSettings.SettingsControllerPreset.Custom);
			// Setting the same model again updates its entry instead of adding one, so two models
			// give two keys.
			control.SetControlPreset(first, ControlSettings.SettingsControllerPreset.PresetB);
			Assert.Equal(2, control.controllerPreset.keys.Length);
			// second shares first's model, so it reads first's preset without being set itself.
			Assert.Equal(ControlSettings.SettingsControllerPreset.PresetB, control.GetControllerPreset(second));

			// The settings tab's preset toggle: every pad of the player gets the Xbox layout.
			Rewired.Player player = main.RewiredPlayer;
			mapper.AssignJoystickToPlayer(first, player);
			mapper.AssignJoystickToPlayer(third, player);
			// The preset of the pad passed in (first, PresetB) picks the layout for all the
			// player's pads. So third, of another model, also gets the Xbox map with ButtonA on 8,
			// and its Default map is gone.
			mapper.LoadControllerMaps(main.Prefs, player, first, control.GetControllerPreset(first));
			Assert.Equal(8, InputData.ElementFor(player.controllers.maps.GetMap(ControllerType.Joystick, third.id, "CharacterController", "Xbox"), InputData.ButtonA));
			Assert.Null(player.controllers.maps.GetMap(ControllerType.Joystick, third.id, "CharacterController", "Default"));

			// Custom with no saved map: the layout the custom map was to be built on.
			mapper.SaveJoystickCustomMapOriginalLayout(third, "Xbox");
			// With Custom and no saved custom map, the recorded base layout, Xbox, is loaded for
			// both categories.
			mapper.LoadControllerMaps(main.Prefs, player, third, ControlSettings.SettingsControllerPreset.Custom);
			Assert.NotNull(player.controllers.maps.GetMap(ControllerType.Joystick, third.id, "MenuController", "Xbox"));
			Assert.Equal(-1, InputData.ElementFor(player.controllers.maps.GetMap(ControllerType.Joystick, third.id, "CharacterController", "Xbox"), InputData.Jump));

			// The presets are saved with the control settings and read back.
			control.MarkedChanged(true);
			// The prefs are saved, read into a new PlatformPlayerData, and turned into fresh
			// GameSettings to check the stored presets.
			main.platformData.SavePrefs(false);
			PlatformPlayerData next = new PlatformPlayerData(0);
			world.LoadPrefs(next);
			ControlSettings loaded = new GameSettings(next).ControlSettings;
			Assert.Equal(ControlSettings.SettingsControllerPreset.PresetB, loaded.GetControllerPreset(second));
			Assert.Equal(ControlSettings.SettingsControllerPreset.Custom, loaded.GetControllerPreset(third));
		}
	}

	[Fact]
	public void SavedKeyboardMapsReplaceTheStockLayoutUntilTheyAreCleared()
	{
		using (SaveWorld world = new SaveWorld(true))
		{
			JoystickMapper mapper = world.Make<JoystickMapper>("JoystickMapper");
			world.LoadMainPlayer();
			mapper.Initialize();
			Rewired.Player system = ReInput.players.SystemPlayer;

			// Loads the keyboard layouts into the system player; with nothing saved they are the
			// stock ones, with ButtonA on 97 in Player1.
			mapper.LoadSaveKeyboardLayoutForSystemPlayer();
			ControllerMap primary = system.controllers.maps.GetMap(ControllerType.Keyboard, 0, "CharacterController", "Player1");
			Assert.Equal(97, InputData.ElementFor(primary, InputData.ButtonA));

			// The remap button on the primary keyboard layout: ButtonA on K.
			primary.ReplaceOrCreateElementMap(new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, 107, AxisRange.Positive, KeyCode.None, ModifierKeyFlags.None, InputData.ButtonA, Pole.Positive, false)
			{
				elementMapId = primary.AllMaps.First(m => m.actionId == InputData.ButtonA).id
			});
			// The edit above reuses the existing binding's elementMapId, so the ButtonA entry is
			// replaced instead of a second one being added. The save with true is for the primary
			// layout, Player1, only.
			mapper.SaveKeyboardMap(true, "CharacterController", primary);
			mapper.LoadSaveKeyboardLayoutForSystemPlayer();
			Assert.Equal(107, InputData.ElementFor(system.controllers.maps.GetMap(ControllerType.Keyboard, 0, "CharacterController", "Player1"), InputData.ButtonA));
			// The secondary layout is still the stock one.
			Assert.Equal(106, InputData.ElementFor(system.controllers.maps.GetMap(ControllerType.Keyboard, 0, "CharacterController", "Player2"), InputData.ButtonA));

			// Revert to defaults.
			mapper.ClearSaveKeyboardMaps();
			// Once the saved maps are cleared, a reload gives back the stock binding on 97.
			mapper.LoadSaveKeyboardLayoutForSystemPlayer();
			Assert.Equal(97, InputData.ElementFor(system.controllers.maps.GetMap(ControllerType.Keyboard, 0, "CharacterController", "Player1"), InputData.ButtonA));
		}
	}

	[Fact]
	public void APadPulledOutMidMatchGoesBackToItsPlayerWhenPluggedInAgain()
	{
		using (SaveWorld world = new SaveWorld(true))
		{
			JoystickMapper mapper = world.Make<JoystickMapper>("JoystickMapper");
			PlayerSetup main = world.LoadMainPlayer();
			mapper.Initialize();
			// The keyboard goes to the main player, player 0, so the first free player for a pad
			// is 1.
			mapper.AssignKeyboardToPlayer(main.RewiredPlayer, true);

			// Character select: Confirm on a new pad takes the first free player, the one after
			// the keyboard's.
			Joystick pad = ReInput.controllers.ConnectJoystick("Pad", "pad-model-1");
			// Presses element 6, Confirm in the default MenuController map, and steps one frame so
			// the press is seen before the pool call.
			pad.SetElementValue(6, 1f);
			EngineLoop.Step();
			// Returns the index of the player the pad was pooled to.
			Assert.Equal(1, mapper.PoolForNewControllerCharacterSelect());
			pad.SetElementValue(6, 0f);
			PlayerSetup second = world.Menus.GetPlayerSetup(1);
			Assert.Contains(pad, second.RewiredPlayer.controllers.Joysticks);
			Assert.NotNull(second.RewiredPlayer.controllers.maps.GetMap(ControllerType.Joystick, pad.id, "CharacterController", "Default"));
			// The pad is pulled while its player stands ready in character select.
			second.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;

			ReInput.controllers.DisconnectJoystick(pad);
			Assert.Equal(0, second.RewiredPlayer.controllers.joystickCount);
			// Reconnecting the same model gives the pad back to player 1 and also to the system
			// player.
			Joystick again = ReInput.controllers.ConnectJoystick("Pad", "pad-model-1");
			Assert.Contains(again, second.RewiredPlayer.controllers.Joysticks);
			Assert.Contains(again, ReInput.players.SystemPlayer.controllers.Joysticks);

			// That player has its pad back: a further pad is the menus' only.
			Joystick another = ReInput.controllers.ConnectJoystick("Pad", "pad-model-1");
			// A further pad of the same model goes neither to player 1, which has its pad back,
			// nor to player 2; only the system player gets it.
			Assert.Equal(1, second.RewiredPlayer.controllers.joystickCount);
			Assert.Equal(0, world.Menus.GetPlayerSetup(2).RewiredPlayer.controllers.joystickCount);
			Assert.Contains(another, ReInput.players.SystemPlayer.controllers.Joysticks);
		}
	}
}
