using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The objects of the scenes a match loads (scenes are engine content, not in this repo): the stage "Stage - Jungle"
/// (its level with a ground box, blast zones, player starts and a navigation grid baked from the ground), Gameplay
/// (camera and the match's controllers) and UI (the HUD, the in-game menus and the win screen). The UI's objects are
/// wired as the editor wires them: every empty reference field gets a blank child object of its own.
/// </summary>
public static class MatchScenes
{
	public const string Stage = "Stage - Jungle";
	public const int GroundLayer = 8;

	public static void Register()
	{
		SceneManager.RegisterSceneContent(Stage, BuildStage);
		SceneManager.RegisterSceneContent("Gameplay", BuildGameplay);
		SceneManager.RegisterSceneContent("UI", BuildUI);
	}

	private static void BuildStage(Scene scene)
	{
		GameObject level = new GameObject("Level");
		level.SetActive(false);
		LevelSetup setup = level.AddComponent<LevelSetup>();
		Wire(setup, 0, 0);
		setup.horizontalBounds = new Vector2(-16f, 16f);
		setup.verticalBounds = new Vector2(-8f, 14f);
		setup.environmentParent = Child(level, "Environment");

		// The main platform: 20 wide, its top at y = 0.
		GameObject ground = Child(level, "Ground");
		ground.layer = GroundLayer;
		ground.isStatic = true;
		ground.transform.position = new Vector3(0f, -1f, 0f);
		ground.AddComponent<BoxCollider>().size = new Vector3(20f, 2f, 4f);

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

		// Blast zones left, right, below and above.
		Vector3[] centres = { new Vector3(-22f, 3f, 0f), new Vector3(22f, 3f, 0f), new Vector3(0f, -14f, 0f), new Vector3(0f, 20f, 0f) };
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
		Wire(ui.uiGameplayManager, 3, 8);
		// The timer's labels blink and its parent pulses with tweens of their own.
		ui.uiGameplayManager.gameplayTimerLabelMinutes.gameObject.AddComponent<TweenColor>();
		ui.uiGameplayManager.gameplayTimeLabelSeconds.gameObject.AddComponent<TweenColor>();
		ui.uiGameplayManager.gameplayTimeLabelDot.gameObject.AddComponent<TweenColor>();
		ui.uiGameplayManager.gameplayTimeParent.AddComponent<TweenScale>();

		GameObject menus = new GameObject("InGameMenuController");
		menus.SetActive(false);
		InGameMenuController inGame = menus.AddComponent<InGameMenuController>();
		Wire(inGame, 3, 4);
		Views(inGame, 3, 4);
		ui.uiWinScreen = Child(menus, "WinScreen").AddComponent<UIWinScreenManager>();
		ui.uiWinScreen.gameObject.SetActive(false);
		Wire(ui.uiWinScreen, 5, 4);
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
	/// Fills the behaviour's empty serialized fields as a scene holds them: arrays and lists empty, serializable classes
	/// made, and (to the given depth) GameObject and component fields with a blank child of their own, wired the same
	/// way, arrays and lists of them with arrayLength children. Views are left to Views, managers to their own scenes.
	/// </summary>
	private static void Wire(object target, int depth, int arrayLength)
	{
		Component owner = target as Component;
		foreach (FieldInfo field in Fields(target.GetType()))
		{
			object value = field.GetValue(target);
			Type type = field.FieldType;
			Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
			if (element != null && (value == null || ((IList)value).Count == 0))
			{
				IList items = type.IsArray ? (IList)new List<object>() : (IList)Activator.CreateInstance(type);
				for (int i = 0; IsSceneType(element) && depth > 0 && i < arrayLength; i++)
				{
					items.Add(New(element, owner, field.Name + i, depth, arrayLength));
				}
				if (type.IsArray)
				{
					Array array = Array.CreateInstance(element, items.Count);
					items.CopyTo(array, 0);
					field.SetValue(target, array);
				}
				else
				{
					field.SetValue(target, items);
				}
			}
			else if (IsSceneType(type) && !(Object)value && depth > 0)
			{
				field.SetValue(target, New(type, owner, field.Name, depth, arrayLength));
			}
			else if (value == null && type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
				&& type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				field.SetValue(target, Activator.CreateInstance(type));
			}
		}
	}

	/// <summary>
	/// The menu controller's views and dialogs, each an inactive child wired to the given depth, as the scene holds them
	/// hidden until they are opened.
	/// </summary>
	private static void Views(Component controller, int depth, int arrayLength)
	{
		foreach (FieldInfo field in Fields(controller.GetType()))
		{
			if (typeof(BaseMenuView).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && !(Object)field.GetValue(controller))
			{
				GameObject go = Child(controller.gameObject, field.Name);
				go.SetActive(false);
				Component view = go.AddComponent(field.FieldType);
				Wire(view, depth, arrayLength);
				field.SetValue(controller, view);
			}
		}
	}

	private static object New(Type type, Component owner, string name, int depth, int arrayLength)
	{
		GameObject go = new GameObject(name);
		if (owner != null)
		{
			go.transform.SetParent(owner.transform, false);
		}
		if (type == typeof(GameObject) || type == typeof(Transform))
		{
			return type == typeof(GameObject) ? (object)go : go.transform;
		}
		Component c = go.AddComponent(type);
		Wire(c, depth - 1, arrayLength);
		// The art and parts the scene's engine objects hold: a blank material, a blank clip, a bar's thumb.
		if (c is Renderer)
		{
			((Renderer)c).sharedMaterial = (Material)Activator.CreateInstance(typeof(Material), true);
		}
		if (c is Animation)
		{
			((Animation)c).clip = new AnimationClip { length = 1f };
		}
		if (c is UIProgressBar)
		{
			((UIProgressBar)c).thumb = Child(go, "Thumb").transform;
		}
		return c;
	}

	private static bool IsSceneType(Type type)
	{
		if (type == typeof(GameObject) || type == typeof(Transform))
		{
			return true;
		}
		return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(BaseMenuView).IsAssignableFrom(type)
			&& type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) == null;
	}

	// The serialized fields of the game's own classes (the engine's and the libraries' objects hold their own state).
	private static IEnumerable<FieldInfo> Fields(Type type)
	{
		for (Type t = type; t != null && t.Assembly == typeof(EntryPoint).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsInitOnly && !f.IsNotSerialized)
				{
					yield return f;
				}
			}
		}
	}
}
