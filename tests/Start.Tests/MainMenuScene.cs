using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The MainMenu scene's objects as the scene holds them, for the jobs the tests open: the menu controller with its
/// splash screen, main menu, store, character select, hero gallery, stats, arcade tower and arcade ending views, and
/// the player profile. Each object's own widgets are filled in as the scene sets them; the views and the arrays that
/// the code indexes are set here.
/// </summary>
public static class MainMenuScene
{
	// How many levels of widgets under a view are filled in.
	private const int WidgetDepth = 4;
	private const int Return = 13;

	/// <summary>
	/// The started game at its main menu: the first time the player presses Return on the title screen with the terms
	/// accepted; later the menu is loaded again, as when the last player leaves a lobby.
	/// </summary>
	public static MainMenuController OpenMainMenu()
	{
		StartedGame.EnsureStarted();
		StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading);
		// A daily reward that an earlier test's sign-in offered is left for later.
		OnlineHelper.Instance.NeedToShowDailyRewards = false;
		if (!MainMenuController.Instance.ControllerInitialized)
		{
			MenuSelections.Instance.MainPrefs.SetInt("EULA_SHOWN", 1);
			Rewired.ReInput.controllers.Keyboard.SetElementValue(Return, 1f);
			EngineLoop.Step();
			Rewired.ReInput.controllers.Keyboard.SetElementValue(Return, 0f);
		}
		else
		{
			ArcadeModeManager.PlayingArcadeModeInThisSession = false;
			EntryPoint.Instance.LoadMainMenu();
		}
		StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading && MainMenuController.Instance.ControllerInitialized);
		return MainMenuController.Instance;
	}

	/// <summary>
	/// The exceptions the game logged while the job ran (the engine logs one thrown in a message or coroutine and
	/// goes on).
	/// </summary>
	public static string ExceptionsDuring(Action job)
	{
		TextWriter console = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			job();
		}
		finally
		{
			Console.SetError(console);
			console.Write(log.ToString());
		}
		return string.Join(Environment.NewLine, log.ToString().Split('\n').Where(line => line.Contains("Exception")));
	}

	/// <summary>
	/// The input tests' part of the scene (the title screen, main menu and settings of InputMenuScene) and these jobs'
	/// views beside it.
	/// </summary>
	public static void Create(Scene scene)
	{
		// These views sit under a root that the scene holds before the controller's, so that they go first.
		GameObject root = new GameObject("UI Root");
		InputMenuScene.Build(scene);
		MainMenuController menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
		menu.pedestalsCamera = Child(root, "PedestalsCamera");
		menu.characterShowcase = Filled(Add<CharacterStorePedestal>(menu, "CharacterShowcase"), WidgetDepth);
		Filled(UnityEngine.Object.FindObjectOfType<UIPlayerProfile>(), 2);
		// The notification of a completed achievement, hidden until one comes.
		GameObject achievement = Child(menu.gameObject, "AchievementNotification");
		achievement.SetActive(false);
		menu.notificationSlidingNewAchievement = Filled(achievement.AddComponent<UINotificationSlidingAchievement>(), WidgetDepth);
		menu.notificationSlidingNewAchievement.animationSlide.clip = new AnimationClip { length = 1f };

		menu.storeMenuView = View<StoreMenuView>(root, "StoreMenuView");
		StoreFeaturedSection featured = Filled(Add<StoreFeaturedSection>(menu.storeMenuView, "Featured"), WidgetDepth);
		featured.buttonsM = Widgets<StoreFeaturedButton>(featured, 5);
		featured.featuredItems = Asset<StoreFeaturedItemsHolder>("StoreFeaturedItems");
		Tabs(menu.storeMenuView, featured, menu.storeMenuView.sectionHeroes, menu.storeMenuView.sectionItems, menu.storeMenuView.sectionPinatas,
			Filled(Add<StoreRedeemSection>(menu.storeMenuView, "Redeem"), WidgetDepth));

		menu.acceptMatchDialog = View<AcceptMatchDialog>(root, "AcceptMatchDialog");
		// The day's login reward, which a signed-in session offers on the main menu.
		menu.dailyRewardsDialog = View<DailyRewardsDialog>(root, "DailyRewardsDialog");
		menu.localMenuView = View<LocalMenuView>(root, "LocalMenuView");
		DialogArcadeModeWinScreen ending = menu.localMenuView.dialogArcadeModeWinScreen = View<DialogArcadeModeWinScreen>(root, "ArcadeWinScreen");
		ending.arcadeStoryEndings = Asset<ArcadeStoryEndings>("ArcadeStoryEndings");
		ArcadeTowersMenuView towers = menu.localMenuView.arcadeTowersSelectView = View<ArcadeTowersMenuView>(root, "ArcadeTowersMenuView");
		towers.towersButtons = Widgets<UISelectableWidget>(towers, 3);
		towers.towers = Widgets<ArcadeTower>(towers, 3);
		foreach (ArcadeTower tower in towers.towers)
		{
			tower.prefabArcadeMatch.texturesOpponent = Widgets<UITexture>(tower.prefabArcadeMatch, 3);
		}

		menu.characterSelectMenuView = View<CharacterSelectMenuView>(root, "CharacterSelectMenuView");
		CharacterSelectMenuView characterSelect = menu.characterSelectMenuView;
		// A button for each hero, those a new player has first.
		characterSelect.characterButtons = EntryPoint.GLOBAL_CONFIG.store.characters.OrderBy(hero => !hero.unlockedByDefault).Select(hero =>
		{
			CharacterButton button = Filled(Add<CharacterButton>(characterSelect, hero.name), WidgetDepth);
			button.characterID = hero.characterID;
			return button;
		}).ToArray();
		characterSelect.characterPedestals = Widgets<CharacterPedestal>(characterSelect, 4);
		characterSelect.playerSlotsUIs = new UIPlayerSlot[4];
		for (int i = 0; i < 4; i++)
		{
			UIPlayerSlot slot = Add<UIPlayerSlot>(characterSelect, "PlayerSlot" + i);
			slot.player = characterSelect.characterPedestals[i].player = (PlayerIndex)i;
			slot.characterPedestal = characterSelect.characterPedestals[i];
			characterSelect.playerSlotsUIs[i] = Filled(slot, WidgetDepth);
			CharacterOptions options = slot.characterOptions;
			foreach (UICharacterOption option in new[] { options.colorSlider, options.gearSlider, options.cpuDifficulty, options.teamSlide, options.controllerPresets })
			{
				options.options.Add(option);
				option.elementsParent.gameObject.AddComponent<UIGrid>();
			}
			options.gameObject.SetActive(false);
			characterSelect.characterPedestals[i].randomPrefab.AddComponent<Animator>();
		}
		characterSelect.uiPlayerRankProfile.gameObject.SetActive(false);

		menu.heroGalleryMenuView = View<HeroGalleryMenuView>(root, "HeroGalleryMenuView");
		menu.heroGalleryMenuView.characterButtons = EntryPoint.GLOBAL_CONFIG.store.characters.Select(hero =>
		{
			HeroDetailsButton button = Filled(Add<HeroDetailsButton>(menu.heroGalleryMenuView, hero.name), WidgetDepth);
			button.characterID = hero.characterID;
			return button;
		}).ToArray();

		menu.playerProfileView = View<StatsMenuView>(root, "StatsMenuView");
		Tabs(menu.playerProfileView, Filled(Add<CharacterStatsSection>(menu.playerProfileView, "CharacterStats"), WidgetDepth));
	}

	private static T View<T>(GameObject parent, string name) where T : BaseMenuView
	{
		GameObject go = Child(parent, name);
		go.SetActive(false);
		T view = Filled(go.AddComponent<T>(), WidgetDepth);
		view.viewType = MenuViewType.PageView;
		return view;
	}

	// A data asset that the scene holds, from the scene's bundle.
	private static T Asset<T>(string name) where T : UnityEngine.Object
	{
		return AssetBundles.AssetBundleManager.LoadAssetAsync("scenes/mainmenu", name, typeof(T)).GetAsset<T>();
	}

	// The view's tabs, each with its button; the first tab opens with the view.
	private static void Tabs(TabbedMenuView view, params TabView[] tabs)
	{
		view.tabs = tabs;
		view.tabButtons = Widgets<UISelectableWidget>(view.tabsTable, tabs.Length);
		view.startSelectedList = new[] { view.tabButtons[0] };
		foreach (TabView tab in tabs)
		{
			tab.gameObject.SetActive(false);
		}
	}

	private static T[] Widgets<T>(Component parent, int count) where T : Component
	{
		T[] widgets = new T[count];
		for (int i = 0; i < count; i++)
		{
			widgets[i] = Filled(Add<T>(parent, typeof(T).Name + i), WidgetDepth);
		}
		return widgets;
	}

	private static T Add<T>(Component parent, string name) where T : Component
	{
		return Child(parent.gameObject, name).AddComponent<T>();
	}

	/// <summary>
	/// The component's serialized fields as the scene sets them: arrays and lists not missing (with the given number of
	/// parts where they hold objects or widgets), serializable classes made, and each reference to an object or a widget
	/// a child of its own (a prefab where the field names one), itself filled in, down to the given depth. Views, menu
	/// controllers and managers are the scenes' own objects: set by hand.
	/// </summary>
	internal static T Filled<T>(T component, int depth, int parts = 0) where T : Component
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			Type type = field.FieldType;
			if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) || field.IsNotSerialized || field.IsDefined(typeof(HideInInspector), true)
				|| field.GetValue(component) != null)
			{
				continue;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				int count = depth > 0 && IsPart(element) ? parts : 0;
				IList list = type.IsArray ? Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < count; i++)
				{
					object part = Part(component, element, field.Name + i, depth, parts);
					if (type.IsArray)
					{
						list[i] = part;
					}
					else
					{
						list.Add(part);
					}
				}
				field.SetValue(component, list);
			}
			else if (depth > 0 && IsPart(type))
			{
				field.SetValue(component, Part(component, type, field.Name, depth, parts));
			}
			else if (type.IsClass && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
				&& type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				field.SetValue(component, Activator.CreateInstance(type));
			}
		}
		// An input tip has a glyph for each key of its action (two at most).
		UIInputMappingEntry tip = component as UIInputMappingEntry;
		if (tip != null && depth > 0)
		{
			tip.labelInputButtons.AddRange(Widgets<FontChangerByControls>(tip, 2));
		}
		return component;
	}

	// A child (or a prefab where the field names one) for the field, filled in; the art the scene's engine objects hold
	// is blank (a material, a clip).
	private static object Part(Component owner, Type type, string name, int depth, int parts)
	{
		GameObject go = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 ? EngineLoop.CreatePrefab(name) : Child(owner.gameObject, name);
		if (type == typeof(GameObject) || type == typeof(Transform))
		{
			return type == typeof(GameObject) ? (object)go : go.transform;
		}
		Component component = Filled(go.AddComponent(type), depth - 1, parts);
		if (component is Renderer)
		{
			((Renderer)component).sharedMaterial = (Material)Activator.CreateInstance(typeof(Material), true);
		}
		if (component is Animation)
		{
			((Animation)component).clip = new AnimationClip { length = 1f };
		}
		return component;
	}

	private static bool IsPart(Type type)
	{
		// Managers and singletons (found through a static Instance) are the scenes' own objects.
		return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(BaseMenuView).IsAssignableFrom(type)
			&& !typeof(BaseMenuController).IsAssignableFrom(type) && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour)
			&& type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) == null;
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
