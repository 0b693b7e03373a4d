using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The objects of the scenes a match loads (scenes are engine content, not in this repo): each stage (its level with a
/// ground box, blast zones, player starts and a navigation grid baked from the ground), Gameplay
/// (camera with its depth of field, and the match's controllers) and UI (the HUD, the in-game menus and the win
/// screen), their widgets filled in as MainMenuScene fills the menus'.
/// </summary>
public static class MatchScenes
{
	public const int GroundLayer = 8;

	public static void Register()
	{
		foreach (StageInfo stage in EntryPoint.GLOBAL_CONFIG.store.levels)
		{
			SceneManager.RegisterSceneContent(stage.level, BuildStage);
		}
		SceneManager.RegisterSceneContent("Gameplay", BuildGameplay);
		SceneManager.RegisterSceneContent("UI", BuildUI);
	}

	private static void BuildStage(Scene scene)
	{
		GameObject level = new GameObject("Level");
		level.SetActive(false);
		LevelSetup setup = level.AddComponent<LevelSetup>();
		MainMenuScene.Filled(setup, 0);
		setup.horizontalBounds = new Vector2(-16f, 16f);
		setup.verticalBounds = new Vector2(-8f, 14f);
		setup.environmentParent = Child(level, "Environment");

		// The main platform: 20 wide, its top at y = 0.
		GameObject ground = Child(level, "Ground");
		ground.layer = GroundLayer;
		ground.isStatic = true;
		ground.transform.position = new Vector3(0f, -1f, 0f);
		ground.AddComponent<BoxCollider>().size = new Vector3(20f, 2f, 4f);
		// A ledge at each top corner of the ground, the right one facing right (+1), the left one left (-1).
		for (int side = -1; side <= 1; side += 2)
		{
			GameObject ledge = Child(level, side > 0 ? "LedgeRight" : "LedgeLeft");
			ledge.transform.position = new Vector3(10f * side, 0f, 0f);
			LedgeGrabAnchorPoint anchor = ledge.AddComponent<LedgeGrabAnchorPoint>();
			anchor.platformCollider = ground.GetComponent<BoxCollider>();
			anchor.direction = side;
			setup.LedgeGrabPoints.Add(anchor);
		}

		// Cells of half a unit (a fighter is 0.8 wide), so that a path to a fighter ends within reach of it.
		NavGrid grid = new NavGrid(64, 32, 0.5f);
		grid.cells = new NavCell[64 * 32];
		for (int i = 0; i < grid.cells.Length; i++)
		{
			grid.cells[i] = new NavCell(i % 64, i / 64, 0.5f, new Vector3(-16f + 0.5f * (i % 64), -4f + 0.5f * (i / 64), 0f)) { collidersObstructing = new List<Collider>() };
		}
		setup.pathfinding = Child(level, "Pathfinding").AddComponent<Pathfinding>();
		setup.pathfinding.grid = grid;
		setup.coinsCollectorPoints = setup.pathfinding;

		// Blast zones left, right, below and above (clear of the level's meteor spawn point, 20 up, where fighters and
		// the golden belt come back).
		Vector3[] centres = { new Vector3(-22f, 3f, 0f), new Vector3(22f, 3f, 0f), new Vector3(0f, -14f, 0f), new Vector3(0f, 32f, 0f) };
		Vector3[] sizes = { new Vector3(12f, 60f, 10f), new Vector3(12f, 60f, 10f), new Vector3(60f, 12f, 10f), new Vector3(60f, 12f, 10f) };
		setup.falloutTriggers = new FalloutTrigger[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject zone = Child(level, "Fallout" + i);
			zone.transform.position = centres[i];
			FalloutTrigger trigger = zone.AddComponent<FalloutTrigger>();
			trigger.boxCollider = zone.AddComponent<BoxCollider>();
			trigger.boxCollider.size = sizes[i];
			trigger.boxCollider.enabled = false;
			trigger.topCollider = i == 3;
			setup.falloutTriggers[i] = trigger;
		}
		setup.playerRespawnPoint = Child(level, "Respawn").transform;
		setup.playerRespawnPoint.position = new Vector3(0f, 4f, 0f);
		for (int i = 0; i < 4; i++)
		{
			GameObject start = Child(level, "PlayerStart" + i);
			start.transform.position = new Vector3(-3f + 2f * i, 0.5f, 0f);
			start.AddComponent<PlayerStart>().playerIndex = (PlayerIndex)i;
		}
		level.SetActive(true);
		// Baked from the active ground, as the editor bakes it.
		setup.pathfinding.EditorBakeNavGrid(GroundLayer, GroundLayer + 1, GroundLayer + 2);
	}

	private static void BuildGameplay(Scene scene)
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<UnityStandardAssets.ImageEffects.DepthOfField>();
		camera.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
		camera.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>();
		new GameObject("GameModeHandler").AddComponent<GameModeHandler>();
		new GameObject("GameplayController").AddComponent<GameplayController>();
	}

	private static void BuildUI(Scene scene)
	{
		GameObject uiCamera = new GameObject("UICamera");
		GameObject root = new GameObject("UI Root");
		root.SetActive(false);
		UIManager ui = root.AddComponent<UIManager>();
		ui.UICamera = uiCamera.AddComponent<Camera>();
		uiCamera.AddComponent<UICamera>();
		ui.pauseMenuManager = Child(root, "PauseMenu").AddComponent<PauseMenuManager>();
		ui.uiGameplayManager = Child(root, "Gameplay").AddComponent<UIGameplayManager>();
		MainMenuScene.Filled(ui.uiGameplayManager, 3, 8);
		// The timer's labels blink and its parent pulses with tweens of their own.
		ui.uiGameplayManager.gameplayTimerLabelMinutes.gameObject.AddComponent<TweenColor>();
		ui.uiGameplayManager.gameplayTimeLabelSeconds.gameObject.AddComponent<TweenColor>();
		ui.uiGameplayManager.gameplayTimeLabelDot.gameObject.AddComponent<TweenColor>();
		ui.uiGameplayManager.gameplayTimeParent.AddComponent<TweenScale>();

		GameObject menus = new GameObject("InGameMenuController");
		menus.SetActive(false);
		InGameMenuController inGame = menus.AddComponent<InGameMenuController>();
		MainMenuScene.Filled(inGame, 3, 4);
		Views(inGame, 3, 4);
		inGame.characterDialoguesManager.dialoguesStartFight = AssetBundles.AssetBundleManager.LoadAssetAsync("scenes/ui", "DialoguesStartFight", typeof(DialoguesStartFight)).GetAsset<DialoguesStartFight>();
		ui.uiWinScreen = Child(menus, "WinScreen").AddComponent<UIWinScreenManager>();
		ui.uiWinScreen.gameObject.SetActive(false);
		MainMenuScene.Filled(ui.uiWinScreen, 5, 4);
		foreach (CharacterPedestal pedestal in ui.uiWinScreen.GetComponentsInChildren<CharacterPedestal>(true))
		{
			pedestal.randomPrefab.AddComponent<Animator>();
		}
		inGame.winScreen = ui.uiWinScreen;
		inGame.uiGameplay = ui.uiGameplayManager;
		menus.SetActive(true);
		root.SetActive(true);
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// <summary>
	/// The menu controller's views and dialogs, each an inactive child filled in to the given depth, as the scene holds
	/// them hidden until they are opened.
	/// </summary>
	private static void Views(Component controller, int depth, int parts)
	{
		foreach (FieldInfo field in controller.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (typeof(BaseMenuView).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && field.GetValue(controller) == null)
			{
				GameObject view = Child(controller.gameObject, field.Name);
				view.SetActive(false);
				field.SetValue(controller, MainMenuScene.Filled(view.AddComponent(field.FieldType), depth, parts));
			}
		}
	}
}
