/*
 * Tests StoreManager's unlock, equip and pinata rules against a StoreWorld. StoreWorld builds a
 * store holding every hero except RANDOM, each with three skins (only the first unlocked by
 * default), plus one taunt emoji and one KO effect. It installs that store as the global config
 * and wires one MenuSelections and one StoreManager whose main player's progress is the world's
 * own Progress object. Tests change ownership by adding store IDs to Progress.items and then query
 * or equip through StoreManager.Instance, so the manager sees exactly what the test edited.
 * Private members, such as the hidden flag, the main player slot, the singleton reset flag and the
 * pinata draw, are reached by reflection. Dispose destroys both objects and clears the global
 * config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class StoreManagerTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance of the class for each test, so every test gets a fresh world
	/// and Dispose tears it down.
	/// </summary>
	private readonly StoreWorld _world = new StoreWorld();

	public void Dispose()
	{
		_world.Dispose();
	}

	[Fact]
	public void AnUnlockedSkinIsEquippedOnItsHero()
	{
		HeroInfo hawk = _world.Hero(CharacterID.hawk);
		CharacterColorInfo skin = hawk.colorVariations[1];
		// Both the hero and the skin must be owned for the skin to be usable.
		_world.Progress.items.Add(hawk.storeID);
		_world.Progress.items.Add(skin.storeID);

		Assert.True(StoreManager.Instance.IsItemUsable(_world.Progress, skin));
		Assert.True(StoreManager.Instance.EquipStoreItemLocal(skin));

		Assert.Equal(skin.storeID, _world.Progress.characters["hawk"].equippedColor);
		Assert.Same(skin, StoreManager.Instance.GetEquippedColor(_world.Progress, "hawk"));
		Assert.True(StoreManager.Instance.IsItemEquipped(_world.Progress, skin));
		// A second equip of the same skin returns false because it is already equipped.
		Assert.False(StoreManager.Instance.EquipStoreItemLocal(skin));
	}

	[Fact]
	public void UnlockRulesFollowPlaceholderDefaultHiddenAndOwningHero()
	{
		StoreManager store = StoreManager.Instance;
		HeroInfo frog = _world.Hero(CharacterID.frog);
		CharacterColorInfo defaultSkin = frog.colorVariations[0];
		CharacterColorInfo boughtSkin = frog.colorVariations[1];
		_world.Progress.items.Add(boughtSkin.storeID);

		// The default skin counts as unlocked without appearing in items, and ownership can be
		// checked by store ID as well.
		Assert.True(store.IsItemUnlocked(_world.Progress, defaultSkin));
		Assert.True(store.IsItemUnlocked(_world.Progress, boughtSkin.storeID));
		// The skin is owned but its hero is not: it cannot be used yet.
		Assert.False(store.IsItemUsable(_world.Progress, boughtSkin));
		Assert.False(StoreManager.CanBeEquipped(_world.Progress, boughtSkin));

		// The flags are (unlockedByDefault, hidden). A hidden item stays locked even when it is
		// unlocked by default, and a placeholder stays locked even when it is in items.
		StoreItem hiddenDefault = StoreWorld.Item<StoreKOEffect>(9001, ItemRarity.Common, true, true);
		StoreItem placeholder = StoreWorld.Item<StoreKOEffect>(9002, ItemRarity.Common, true, false);
		placeholder.placeholder = true;
		_world.Progress.items.Add(placeholder.storeID);
		Assert.False(store.IsItemUnlocked(_world.Progress, hiddenDefault));
		Assert.False(store.IsItemUnlocked(_world.Progress, placeholder));
		// An ID that matches no store item is reported as locked.
		Assert.False(store.IsItemUnlocked(_world.Progress, 424242));
	}

	[Fact]
	public void PlayerWideItemsGoToTheirOwnSlots()
	{
		StoreManager store = StoreManager.Instance;
		StoreTauntEmoji emoji = _world.Store.tauntEmojis[0];
		StoreKOEffect ko = _world.Store.effectsKO[0];
		_world.Progress.items.Add(emoji.storeID);
		_world.Progress.items.Add(ko.storeID);

		Assert.True(store.EquipStoreItemLocal(emoji, StoreTauntEmoji.EmojiPosition.Up));
		Assert.True(store.EquipStoreItemLocal(ko));

		// Only the Up slot was filled, so Left still holds 0.
		Assert.Equal(0, _world.Progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Left]);
		Assert.Equal(emoji.storeID, _world.Progress.equippedEmoji[StoreTauntEmoji.EmojiPosition.Up]);
		Assert.Same(emoji, store.GetEquippedTauntEmoji(_world.Progress, StoreTauntEmoji.EmojiPosition.Up));
		Assert.Equal(ko.storeID, _world.Progress.equippedKO);
		Assert.True(store.IsItemEquipped(_world.Progress, ko));
	}

	[Fact]
	public void PinataDrawsOnlyLockedEligibleItemsWeightedByRarity()
	{
		// Visuals boxes hold skins: owned, default, exclusive, hidden and mastery-reward skins never come out.
		HeroInfo cat = _world.Hero(CharacterID.cat);
		CharacterColorInfo common = cat.colorVariations[1];
		CharacterColorInfo legendary = cat.colorVariations[2];
		legendary.itemRarity = ItemRarity.Legendary;
		// Every skin except cat's skins 1 and 2 and the defaults becomes owned, so the draw pool
		// should hold just those two skins.
		foreach (HeroInfo hero in _world.Store.characters)
		{
			foreach (CharacterColorInfo skin in hero.colorVariations)
			{
				if (skin != common && skin != legendary && !skin.unlockedByDefault)
				{
					_world.Progress.items.Add(skin.storeID);
				}
			}
		}
		CharacterColorInfo owned = _world.Hero(CharacterID.walrus).colorVariations[1];
		CharacterColorInfo mastery = _world.Hero(CharacterID.walrus).colorVariations[2];
		// Walrus skin 2 is made unowned again and set as the mastery-stage reward, so it is locked
		// yet must never be drawn. Walrus skin 1 stays owned.
		_world.Progress.items.Remove(mastery.storeID);
		_world.Hero(CharacterID.walrus).masteryStageUnlockStoreID = mastery.storeID;
		Assert.Contains(owned.storeID, _world.Progress.items);

		// A fixed seed makes the 1300 draws the same on every run.
		UnityEngine.Random.InitState(1234);
		int legendaries = 0;
		for (int i = 0; i < 1300; i++)
		{
			StoreItem drawn = StoreWorld.Draw(_world.Progress, Pinata.PinataType2.Visuals);
			Assert.True(drawn == common || drawn == legendary, "drew " + drawn.name);
			if (drawn == legendary)
			{
				legendaries++;
			}
		}
		// Weights 63 and 2: the legendary comes out 2 times in 65 (40 in 1300).
		Assert.InRange(legendaries, 20, 60);

		// Taunt boxes draw from taunts, win poses, emojis and avatars only.
		Assert.Same(_world.Store.tauntEmojis[0], StoreWorld.Draw(_world.Progress, Pinata.PinataType2.Taunts));
	}

	[Fact]
	public void OpeningAnExhaustedPinataAsksNoServerAndLetsTheCallerGoOn()
	{
		// Owning the only KO effect leaves the effects pool empty.
		_world.Progress.items.Add(_world.Store.effectsKO[0].storeID);
		bool dismissed = false;

		// Driving the enumerator with MoveNext runs the coroutine to its end without an engine
		// loop.
		IEnumerator open = StoreManager.Instance.OpenPinata(Pinata.PinataType2.Effects, delegate { dismissed = true; });
		while (open.MoveNext())
		{
		}

		Assert.True(dismissed);
		// With nothing left to draw, the draw returns null.
		Assert.Null(StoreWorld.Draw(_world.Progress, Pinata.PinataType2.Effects));
	}
}

/// <summary>
/// What the boot leaves for the store and progress code: the debug and global configs with a store
/// of every hero (two skins each, the first free), an emoji and a KO effect, and a main player
/// whose progress is fresh.
/// </summary>
internal sealed class StoreWorld : IDisposable
{
	public readonly StoreAllItems Store;
	public readonly PlayerProgressInfo Progress = new PlayerProgressInfo();
	private readonly GameObject _menuSelections;
	private readonly GameObject _storeManager;

	/// <summary>
	/// Runs once per process, before the first StoreWorld is built. When GAME_DATA_PATH is unset,
	/// it points it at a new, uniquely named folder under the temp path; a value already set is
	/// kept.
	/// </summary>
	static StoreWorld()
	{
		if (Environment.GetEnvironmentVariable("GAME_DATA_PATH") == null)
		{
			string path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", path);
		}
	}

	public StoreWorld()
	{
		GameplayController.DEBUG = ScriptableObject.CreateInstance<DebugInfo>();
		Store = ScriptableObject.CreateInstance<StoreAllItems>();
		List<HeroInfo> heroes = new List<HeroInfo>();
		// Hero store IDs count up from 1 in enum order, with RANDOM skipped.
		int id = 1;
		foreach (CharacterID character in Enum.GetValues(typeof(CharacterID)))
		{
			if (character == CharacterID.RANDOM)
			{
				continue;
			}
			HeroInfo hero = Item<HeroInfo>(id++, ItemRarity.Common, false, false);
			hero.characterID = character;
			hero.name = character.ToString();
			hero.colorVariations = new CharacterColorInfo[3];
			for (int i = 0; i < 3; i++)
			{
				// Skin IDs are 1000 + 10 × the enum value + the index, so enum value 3 gives 1030,
				// 1031 and 1032. Only index 0 is unlocked by default.
				hero.colorVariations[i] = Item<CharacterColorInfo>(1000 + 10 * (int)character + i, ItemRarity.Common, i == 0, false);
				hero.colorVariations[i].name = character + " skin " + i;
			}
			// Empty arrays, so the heroes add nothing to the taunt pool.
			hero.taunts = new StoreTaunt[0];
			hero.winPoses = new StoreWinPose[0];
			heroes.Add(hero);
		}
		Store.characters = heroes.ToArray();
		Store.tauntEmojis = new[] { Item<StoreTauntEmoji>(2001, ItemRarity.Rare, false, false) };
		Store.effectsKO = new[] { Item<StoreKOEffect>(2002, ItemRarity.Epic, false, false) };
		GlobalInfo global = ScriptableObject.CreateInstance<GlobalInfo>();
		global.store = Store;
		EntryPoint.GLOBAL_CONFIG = global;

		// One of each, as in the game: strays left by other tests would win the singletons' lookups.
		DestroyAll(typeof(MenuSelections), typeof(StoreManager));
		_menuSelections = new GameObject("MenuSelections");
		MenuSelections menuSelections = _menuSelections.AddComponent<MenuSelections>();
		// The main player's progress is the world's own Progress, so the tests' edits are what
		// StoreManager reads.
		menuSelections.GetPlayerSetup(0).PlayerProgressHelper.SetCustomPlayerProgress(Progress);
		// The boot signs the main player in through EntryPoint and the settings; only its slot matters here.
		typeof(MenuSelections).GetField("_mainPlayerSetupIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menuSelections, 0);
		_storeManager = new GameObject("StoreManager");
		// The manager is initialized with the store built above, not with whatever the global
		// config points to later.
		_storeManager.AddComponent<StoreManager>().Initialize(Store);
	}

	// The Steam client, with a broker of its own on a port the system hands out.
	public static GameObject StartSteam()
	{
		// Binding to port 0 lets the system pick a free port. The listener is stopped after its
		// port is read, so the port is released before SteamManager starts.
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		Environment.SetEnvironmentVariable("STEAM_BROKER_PORT", ((System.Net.IPEndPoint)probe.LocalEndpoint).Port.ToString());
		probe.Stop();
		GameObject steam = new GameObject("SteamManager");
		steam.AddComponent<SteamManager>().Initialize();
		return steam;
	}

	/// <summary>
	/// Destroys the whole GameObject of each found component, so any other components on it go too.
	/// Each type passed must be a Component type for the cast to hold.
	/// </summary>
	public static void DestroyAll(params Type[] types)
	{
		foreach (Type type in types)
		{
			foreach (Object o in Object.FindObjectsOfType(type))
			{
				Object.DestroyImmediate(((Component)o).gameObject);
			}
			// A destroyed singleton answers null until a new one wakes; the next user should get one
			// made on demand, as at start-up.
			if (type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>))
			{
				// Resets the private static _isDestroying on the Singleton<> base. This applies
				// only when Singleton<> is the type's direct base class.
				type.BaseType.GetField("_isDestroying", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			}
		}
	}

	public HeroInfo Hero(CharacterID character)
	{
		// Array.Find returns null when no hero has that ID.
		return Array.Find(Store.characters, delegate (HeroInfo h) { return h.characterID == character; });
	}

	public static T Item<T>(int storeId, ItemRarity rarity, bool unlockedByDefault, bool hidden) where T : StoreItem
	{
		T item = ScriptableObject.CreateInstance<T>();
		item.storeID = storeId;
		item.itemRarity = rarity;
		item.unlockedByDefault = unlockedByDefault;
		// hiddenInStore is private on StoreItem, so it is set by reflection.
		typeof(StoreItem).GetField("hiddenInStore", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(item, hidden);
		return item;
	}

	// The box's draw, as OpenPinata makes it before the server confirms it.
	public static StoreItem Draw(PlayerProgressInfo progress, Pinata.PinataType2 type)
	{
		// Calls the private draw on the live manager instance. The draw uses the given progress,
		// not the main player's.
		MethodInfo draw = typeof(StoreManager).GetMethod("ExtractUniqueRandomItemFromPinata", BindingFlags.NonPublic | BindingFlags.Instance);
		return (StoreItem)draw.Invoke(StoreManager.Instance, new object[] { progress, type });
	}

	public void Dispose()
	{
		// The manager is destroyed first, then the menu selections, and then the global config is
		// cleared.
		Object.DestroyImmediate(_storeManager);
		Object.DestroyImmediate(_menuSelections);
		EntryPoint.GLOBAL_CONFIG = null;
	}
}
