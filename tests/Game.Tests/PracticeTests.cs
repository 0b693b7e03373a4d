/*
 * Checks that practice options chosen in PracticeTabPlayer persist through prefs and drive hit box
 * drawing. The constructor fills every public UIOptionsButton field of the tab by reflection
 * before calling Init. The drawing tests look up the HitBoxDrawerManager type by name and reach
 * its members through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PracticeSettingsTests : IDisposable
{
	readonly MatchWorld _world = new MatchWorld();
	readonly PlayerSetup _main;
	readonly PracticeTabPlayer _tab;

	public PracticeSettingsTests()
	{
		_world.Single<StorageHelper>();
		_main = _world.Menu.MainPlayerSetup;
		_main.GameSettings = new GameSettings(_main.platformData);

		// The practice menu's player tab, its option buttons as the scene lays them out.
		GameObject tabObject = _world.Make("PracticeTabPlayer");
		_tab = tabObject.AddComponent<PracticeTabPlayer>();
		// Each option button the tab declares gets a two-choice button named after its field, so
		// Init finds none missing.
		foreach (FieldInfo field in typeof(PracticeTabPlayer).GetFields())
		{
			if (field.FieldType == typeof(UIOptionsButton))
			{
				UIOptionsButton button = _world.Make(field.Name).AddComponent<UIOptionsButton>();
				button.SetOptions(new List<string> { "Off", "On" });
				field.SetValue(_tab, button);
			}
		}
		_tab.Init(null);
	}

	public void Dispose()
	{
		_world.Dispose();
	}

	[Fact]
	public void ChoicesInThePracticeMenuAreSavedAndComeBackOnTheNextStart()
	{
		// Choosing an option writes prefs immediately, with no separate save call, and a new
		// GameSettings loads them back. The rage option index is the enum's int value.
		_tab.toggleDisplayHitBoxes.SetCurrentOption(1);
		_tab.toggleRageFillMode.SetCurrentOption((int)PracticeSettings.RageFillMode.Full);

		Assert.Equal(true, _world.Prefs.GetValue("SETTINGS_PRACTICE_displayHitBoxes", false));
		Assert.Equal((int)PracticeSettings.RageFillMode.Full, _world.Prefs.GetInt("SETTINGS_PRACTICE_rageFillMode", -1));

		PracticeSettings loaded = new GameSettings(_main.platformData).PracticeSettings;
		Assert.True(loaded.displayHitBoxes);
		Assert.False(loaded.displayHurtBoxes);
		Assert.Equal(PracticeSettings.RageFillMode.Full, loaded.rageFillMode);

		_tab.toggleDisplayHitBoxes.SetCurrentOption(0);
		Assert.False(new GameSettings(_main.platformData).PracticeSettings.displayHitBoxes);
	}

	/// <summary>
	/// ShowHitBoxes needs both the Practice mode and the option turned on. It is false before the
	/// option is set, and false again once the mode changes to Stock.
	/// </summary>
	[Fact]
	public void HitBoxesAreDrawnOnlyInPracticeWhileTheMatchRuns()
	{
		GameplayController gameplay = _world.Gameplay();
		_world.Entry();
		Type managerType = typeof(PracticeSettings).Assembly.GetType("HitBoxDrawerManager");
		Component manager = _world.Make("HitBoxDrawer").AddComponent(managerType);
		PropertyInfo showHitBoxes = managerType.GetProperty("ShowHitBoxes");
		_world.Menu.GameMode = GameMode.Practice;

		Assert.False((bool)showHitBoxes.GetValue(manager));
		_tab.toggleDisplayHitBoxes.SetCurrentOption(1);
		Assert.True((bool)showHitBoxes.GetValue(manager));

		_world.Menu.GameMode = GameMode.Stock;
		Assert.False((bool)showHitBoxes.GetValue(manager));
	}

	/// <summary>
	/// An active hurt box on a fighter's HitBoxesScript is what gets a drawer. With the hurt box
	/// option on, one drawer copy appears under the manager at the box's position and the level's
	/// hitbox camera turns on. Turning the option off removes both after a step.
	/// </summary>
	[Fact]
	public void TheLevelsHitboxCameraComesOnAndShowsAFightersAttackBoxes()
	{
		_world.Gameplay();
		_world.Entry();
		_world.Menu.GameMode = GameMode.Practice;
		// The level's hitbox camera and the drawer with its prefab, as the scenes hold them.
		GameObject hitBoxCamera = _world.Make("HitBoxCamera");
		hitBoxCamera.SetActive(false);
		_world.Make("Level").AddComponent<LevelSetup>().hitBoxCamera = hitBoxCamera;
		Type managerType = typeof(PracticeSettings).Assembly.GetType("HitBoxDrawerManager");
		Component manager = _world.Make("HitBoxDrawer").AddComponent(managerType);
		HitBoxDrawerHelper prefab = _world.Make("DrawerPrefab").AddComponent<HitBoxDrawerHelper>();
		prefab.materialsToChangeColor = new AnimateShader[0];
		managerType.GetField("hurtboxDrawerPrefab").SetValue(manager, prefab);

		// A fighter in the middle of an attack that reaches out with one box.
		GameObject fighter = _world.Make("Fighter");
		HitBoxesScript boxes = fighter.AddComponent<HitBoxesScript>();
		boxes.Initialize(fighter.AddComponent<BrawlerCharacter>());
		boxes.activeHurtBoxes.Add(new HurtBoxInstance(new HurtBox { bodyPart = BodyPart.rightHand, radius = 0.3f }, new Vector3(1f, 1f, 0f)));

		_tab.toggleDisplayHurtBoxes.SetCurrentOption(1);
		EngineLoop.Step();
		Assert.True(hitBoxCamera.activeSelf);
		HitBoxDrawerHelper drawn = Assert.Single(manager.GetComponentsInChildren<HitBoxDrawerHelper>());
		Assert.Equal(new Vector3(1f, 1f, 0f), drawn.transform.position);

		// Turned off, the box and the camera go.
		_tab.toggleDisplayHurtBoxes.SetCurrentOption(0);
		EngineLoop.Step();
		Assert.False(hitBoxCamera.activeSelf);
		Assert.Empty(manager.GetComponentsInChildren<HitBoxDrawerHelper>());
	}
}
