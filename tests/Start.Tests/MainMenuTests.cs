/*
 * Drives the started game's main menu through its jobs: the store, couch character select, the
 * hero gallery, the stats page and arcade mode. Each test wraps its steps in
 * MainMenuScene.ExceptionsDuring and expects it to return an empty string. Inside,
 * StartedGame.RunUntil advances the game until a view or state appears, because menus and scene
 * loads finish over later frames rather than during the call. The two arcade tests share
 * OpenArcadeTowers to reach the tower selection. The fight test puts MenuSelections' current level
 * back afterwards, because the arcade replaces it.
 */
using System.Linq;
using Xunit;

/// <summary>
/// The menus of the started game, in the MainMenu scene's objects: each job runs from the main menu and logs no
/// exception.
/// </summary>
public class MainMenuTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test starts from a main menu opened by
	/// its own call.
	/// </summary>
	private readonly MainMenuController _menu = MainMenuScene.OpenMainMenu();

	[Fact]
	public void TheMainMenuOpensWithItsMusic()
	{
		Assert.Same(_menu.mainMenuView, _menu.GetActiveView());
		// The playing soundtrack only has to be one of the configured main-menu soundtracks, not a
		// particular one.
		Assert.Contains(AudioManager.Instance.CurrentSoundtrack, EntryPoint.GLOBAL_CONFIG.uiOptions.mainMenu_Soundtracks);
	}

	[Fact]
	public void TheStoreOffersEveryPinataWhileItHoldsLockedItems()
	{
		Assert.Equal("", MainMenuScene.ExceptionsDuring(() =>
		{
			_menu.ShowStoreMenu();
			// Showing the store takes frames, so the first tab's visibility is awaited before the
			// avatar and the pinata sections are checked.
			StartedGame.RunUntil(() => _menu.storeMenuView.tabs[0].IsVisible);
			Assert.Same(StoreManager.Instance.GetDefaultAvatar().avatarTexture, UIPlayerProfile.Instance.textureProfile.mainTexture);
			// Each of the three pinata tabs is opened in turn and waited on, and its buy-pinata
			// object must be active.
			foreach (Pinata.PinataType2 pinata in new[] { Pinata.PinataType2.Effects, Pinata.PinataType2.Taunts, Pinata.PinataType2.Visuals })
			{
				_menu.storeMenuView.ShowPinatasTab(pinata);
				StartedGame.RunUntil(() => _menu.storeMenuView.sectionPinatas.IsVisible);
				Assert.True(_menu.storeMenuView.sectionPinatas.uiBuyPinata.activeSelf);
			}
		}));
	}

	[Fact]
	public void InCharacterSelectTheMainPlayerJoinsAndACpuIsAdded()
	{
		Assert.Equal("", MainMenuScene.ExceptionsDuring(() =>
		{
			_menu.localMenuView.ButtonCouchPlay_OnButtonClick();
			PlayerSetup human = MenuSelections.Instance.MainPlayerSetup;
			StartedGame.RunUntil(() => human.IsPlaying);

			// Toggle2, pressed from the main player's index, must fill the player setup at index 1
			// with an AI-controlled player that has a hero.
			_menu.characterSelectMenuView.HandleButtonPress(BaseMenuView.mainPlayerIndex, MenuInputButton.Toggle2);
			PlayerSetup cpu = MenuSelections.Instance.GetPlayerSetup(1);
			StartedGame.RunUntil(() => cpu.IsPlaying);
			Assert.Equal(CharacterControllerType.AI, cpu.ControlledBy);
			Assert.NotNull(cpu.Hero);
			Assert.NotNull(human.Hero);
		}));
	}

	[Fact]
	public void TheGalleryCountsTheItemsOfEachOwnedHero()
	{
		Assert.Equal("", MainMenuScene.ExceptionsDuring(() =>
		{
			_menu.ShowHeroGallery();
			StartedGame.RunUntil(() => _menu.heroGalleryMenuView.IsVisible());
		}));
		// First throws if no button has the hawk ID, so a missing hawk button fails the test.
		HeroDetailsButton hawk = _menu.heroGalleryMenuView.characterButtons.First(button => button.characterID == CharacterID.hawk);
		// The asserted text is unlocked over total, so hawk must show one of two items unlocked.
		Assert.Equal("1/2", hawk.labelCharacterItemsUnlocked.text);
	}

	[Fact]
	public void TheStatsPageOpensOnTheCharacterStatsOverTheShowcase()
	{
		Assert.Equal("", MainMenuScene.ExceptionsDuring(() =>
		{
			_menu.ShowStats();
			StartedGame.RunUntil(() => _menu.playerProfileView.tabs[0].IsVisible);
		}));
		// This is checked outside the wrapped steps, once the first stats tab is visible.
		Assert.True(_menu.characterShowcase.IsShowcaseVisible());
	}

	[Fact]
	public void AnArcadeRunShowsTheTowersOfTheChosenHeroAndAWonTowerEndsWithItsStory()
	{
		OpenArcadeTowers();
		Assert.Equal(3, ArcadeModeManager.TowersMatches.Count);
		CharacterID hero = MenuSelections.Instance.MainPlayerSetup.Hero.characterID;
		// Each fight takes place on its opponent's stage.
		HeroInfo firstOpponent = HeroInfo.GetHeroInfoByID(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.EASY][0].cpuID[0]);
		Assert.NotNull(EntryPoint.GLOBAL_CONFIG.GetLevelInfo(firstOpponent.arcadeModeStage));

		Assert.Equal("", MainMenuScene.ExceptionsDuring(() =>
		{
			// The easy tower taken and each of its fights won, then the game back at its menu.
			ArcadeModeManager.StartNewArcadeMode(hero, 0, 0, ArcadeModeManager.Tower.EASY);
			// MAX_OPPONENTS_PER_TOWER is indexed by the tower's integer value, so one WinMatch is
			// called per opponent of the easy tower.
			for (int i = 0; i < ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)ArcadeModeManager.Tower.EASY]; i++)
			{
				ArcadeModeManager.WinMatch();
			}
			EntryPoint.Instance.LoadMainMenu();
			StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading && MainMenuController.Instance.localMenuView.dialogArcadeModeWinScreen.IsVisible());
		}));
		DialogArcadeModeWinScreen ending = MainMenuController.Instance.localMenuView.dialogArcadeModeWinScreen;
		// The key is built from the hero's variation base in upper case; a base named hawk gives
		// ARCADE_ENDING_HAWK_1, then ARCADE_ENDING_HAWK_2.
		string family = StoreManager.CharacterVariationBase(hero).ToString().ToUpperInvariant();
		Assert.Equal("ARCADE_ENDING_" + family + "_1", ending.dialogueDefault.dialogueText.text);
		// Confirm on the win screen must advance its dialogue to the second ending line.
		ending.HandleButtonPress(BaseMenuView.mainPlayerIndex, MenuInputButton.Confirm);
		Assert.Equal("ARCADE_ENDING_" + family + "_2", ending.dialogueDefault.dialogueText.text);
		Assert.False(ArcadeModeManager.PlayingArcadeModeInThisSession);
	}

	[Fact]
	public void AnArcadeFightOnTheOpponentsStageStartsAfterTheHeroesDialogue()
	{
		OpenArcadeTowers();
		HeroInfo opponent = HeroInfo.GetHeroInfoByID(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.EASY][0].cpuID[0]);
		// Taking the tower replaces the current level with the opponent's stage, so the earlier
		// level is kept here and restored at the end.
		StageInfo chosen = MenuSelections.Instance.CurrentLevel;
		MatchScenes.Register();
		Assert.Equal("", MainMenuScene.ExceptionsDuring(() =>
		{
			// The easy tower taken: its first fight opens paused on the two heroes' dialogue, Confirm reads it through,
			// and the fighters are let go.
			_menu.localMenuView.arcadeTowersSelectView.HandleButtonPress(BaseMenuView.mainPlayerIndex, MenuInputButton.Confirm);
			StartedGame.RunUntil(() => GameplayController.Instance != null && GameplayController.Instance.State == GameplayState.Paused);
			GameplayDialogueManager dialogue = InGameMenuController.Instance.characterDialoguesManager;
			Assert.Same(dialogue, InGameMenuController.Instance.GetActiveView());
			Assert.Equal(opponent.arcadeModeStage, MenuSelections.Instance.CurrentLevel.level);
			// Presses are capped at ten, so a dialogue that never closes cannot loop forever; the
			// loop stops as soon as the dialogue hides.
			for (int line = 0; line < 10 && dialogue.IsVisible(); line++)
			{
				dialogue.HandleButtonPress(BaseMenuView.mainPlayerIndex, MenuInputButton.Confirm);
			}
			// Play begins only once movements are unlocked, and only then must the state read
			// Playing.
			StartedGame.RunUntil(() => !GameplayController.GAMEPLAY_CONFIG.lockMovements);
			Assert.Equal(GameplayState.Playing, GameplayController.Instance.State);
			EntryPoint.Instance.LoadMainMenu();
			// MainMenuController.Instance is tested as a Unity object, so the wait lasts until the
			// new main menu's controller exists.
			StartedGame.RunUntil(() => !EntryPoint.Instance.IsLoading && MainMenuController.Instance);
		}));
		// The stage chosen before, as the other tests expect it.
		MenuSelections.Instance.CurrentLevel = chosen;
	}

	// The arcade from the main menu: the hero on the pedestal readied, its towers open.
	private void OpenArcadeTowers()
	{
		Assert.Equal("", MainMenuScene.ExceptionsDuring(() =>
		{
			_menu.localMenuView.StartNewArcadeMode();
			PlayerSetup player = MenuSelections.Instance.MainPlayerSetup;
			StartedGame.RunUntil(() => player.IsPlaying);
			// The lobby status is set by hand before Confirm is pressed, and the towers view is
			// then awaited.
			player.LobbyStatus = PlayerLobbyStatus.SelectingOptions;
			_menu.characterSelectMenuView.HandleButtonPress(BaseMenuView.mainPlayerIndex, MenuInputButton.Confirm);
			StartedGame.RunUntil(() => _menu.localMenuView.arcadeTowersSelectView.IsVisible());
		}));
	}
}
