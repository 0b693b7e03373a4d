/*
 * Owns the active game mode for a match and the Player records for each index. Initialize picks
 * the mode from the menu selections, applies debug overrides and arcade tower rules, builds the
 * mode through GetGameMode and waits on that mode's own initialize coroutine. SetupGame,
 * StartGame, StopGame and the per-hit queries then forward to that mode until StopGame clears it.
 * Player objects are created on first request and cached by index, and the spawn, replace and
 * disable helpers keep controllers, characters and camera targets in step. EndGame scores the
 * match, closes a recording replay and reports the result to the backend for online games.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using BeldeTec.Core;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class GameModeHandler : MonoBehaviour
{
    public AudioClip victorySound;

    /// <summary>
    /// Cache of Player records by index. GetPlayer fills it on demand, and it is cleared when the
    /// registered instance is destroyed.
    /// </summary>
    private Dictionary<PlayerIndex, Player> _players;

    /// <summary>
    /// The active mode. Initialize sets it, StopGame and OnDestroy null it, and GM and
    /// CurrentGameMode both return it.
    /// </summary>
    private BaseGameMode gm;

    /// <summary>
    /// The single registered handler. Awake sets it, and OnDestroy clears it only if it still
    /// points to the instance being destroyed.
    /// </summary>
    private static GameModeHandler _instance;
    public static GameModeHandler Instance
    {
        get { return _instance; }
    }

    public static BaseMenuController ActiveMenuController;

    public BaseGameMode GM
    {
        get { return gm; }
    }
    
    /// <summary>
    /// SetupGame sets this false and EndGame sets it true.
    /// </summary>
    public bool GameplayEnded { get; set; }

    public void EndGame()
    {
        GameplayEnded = true;

        if (GameplayController.Instance.IsMultiplayerGame)
            Singleton<OnlineHelper>.Instance.NeedToRefreshPlayerProgress = true;

        // Runs on the current mode, so Initialize must have set it and StopGame must not yet have
        // cleared it.
        CurrentGameMode.CalculateTeamScores();
        CurrentGameMode.CalculatePlacements(true);

        MatchReplay replay = GameplayController.Instance.MatchReplay;
        // Only a replay that is still recording is finalised; during playback the backend report
        // is skipped entirely.
        if (replay != null && replay.IsRecording)
        {
            replay.OnGameplayFinished();

            // The backend report needs both an available API and a multiplayer game.
            if (BeldeTecApi.IsAvailable && GameplayController.Instance.IsMultiplayerGame)
            {
                string matchId = replay.MatchReplayMeta.matchId;
                // Without a match id no report is sent.
                if (!string.IsNullOrEmpty(matchId))
                {
                    // Who's got the highest score?
                    BrawlerCharacterController arcadeChar = null;
                    // Both trackers start at -1, so a score of 0 can still be the highest. The
                    // comparison is strict, so on a tie the controller earliest in the list keeps
                    // the lead; e.g. scores 3, 5, 5 make the second controller the highest scorer.
                    int highestScorer = -1;
                    int maxGameScore = -1;
                    for (int i = 0, cnt = GameplayController.Instance.CharacterControllers.Count; i < cnt; ++i)
                    {
                        BrawlerCharacterController bcc = GameplayController.Instance.CharacterControllers[i];
                        PlayerStatistics ps = bcc.statistics;
                        if (ps.playerStats.gameScore > maxGameScore)
                        {
                            maxGameScore = ps.playerStats.gameScore;
                            highestScorer = (int)bcc.Player.index;
                        }
                        // Finds the local player's controller by matching its player index to the
                        // multiplayer index.
                        if ((int)bcc.Player.index == Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex)
                            arcadeChar = bcc;
                    }
                    
                    BeldeTecRequest arcadeRequest = new BeldeTecRequest("NotifyEndMatchRequest");
                    arcadeRequest.AddString("mId", matchId);
                    arcadeRequest.Add("reason", (byte)5);
                    // Win compares the highest scorer's player index with the multiplayer player
                    // index. With no controllers, highestScorer stays -1 and win is 0.
                    arcadeRequest.Add("win", Convert.ToInt32(highestScorer != -1 && highestScorer == Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex));
                    if(arcadeChar) // Can be null if quitting before the game actually starts
                        arcadeRequest.Add("l", arcadeChar.statistics.playerStats.lives);
                    arcadeRequest.Send(null);
                }
            }
        }

        // Characters with a placement above 1 are taken off the camera, so it keeps framing only
        // those placed 1 or lower.
        if (GameplayController.Instance)
        {
            for (int i = 0, cnt = GameplayController.Instance.CharacterControllers.Count; i < cnt; ++i)
            {
                BrawlerCharacterController bcc = GameplayController.Instance.CharacterControllers[i];
                if (bcc && bcc.statistics.playerStats.placement > 1)
                    GameplayController.Instance.ProCameraController.RemoveCameraTarget(bcc.Character.transform);
            }
        }
    }

    public BaseGameMode CurrentGameMode
    {
        get { return gm; }
    }

    protected virtual void Awake()
    {
        // A second handler removes only its own component, not its GameObject, and leaves the
        // registered instance and its player cache untouched.
        if (_instance != null && _instance != this)
        {
            Debug.LogWarning("GameMode already exists! Destroying this instance from " + gameObject);
            Destroy(this);
            return;
        }
        _instance = this;
        _players = new Dictionary<PlayerIndex, Player>();
    }
    
    public virtual System.Collections.IEnumerator Initialize()
    {
        // Debug menu skipping applies only when an editor start level name is set; otherwise the
        // branch below runs.
        if (GameplayController.DEBUG.skipMenus && string.IsNullOrEmpty(EntryPoint.editorStartLevel) == false)
        {
            if (GameplayController.DEBUG.debugSkipMenuTutorials)
            {
                // A tutorial that is already chosen is kept; otherwise the beginner debug flag
                // decides which argument InitializeTutorial gets.
                if (Singleton<MenuSelections>.Instance.GameMode != GameMode.Tutorial)
                {
                    if (GameplayController.DEBUG.debugSkipMenuTutorialBeginner)
                        Singleton<MenuSelections>.Instance.InitializeTutorial(false);
                    else
                        Singleton<MenuSelections>.Instance.InitializeTutorial(true);
                }
            }
            else if (GameplayController.DEBUG.debugSkipMenuPinataBreaker)
            {
                Singleton<MenuSelections>.Instance.InitializePinataBreaker();
            }
            else if (GameplayController.DEBUG.debugSinglePlayerGameMode)
            {
                Singleton<MenuSelections>.Instance.GameMode = GameMode.SinglePlayer;
            }
            else if (GameplayController.DEBUG.debugPartyGameMode)
            {
                Singleton<MenuSelections>.Instance.GameMode = GameMode.Party;
                // Loads the configured party mode list with a count of 1 and calls NextPartyMode
                // before GetGameMode reads CurrentPartyMode.
                Singleton<MenuSelections>.Instance.SetPartyModes(GameplayController.DEBUG.debugPartyGameModeSelected, 1);
                Singleton<MenuSelections>.Instance.NextPartyMode();
            }
            else
            {
                // Default to practice to make skipping to levels easier
                Singleton<MenuSelections>.Instance.GameMode = GameMode.Practice;
            }
        }
        else
        {
            // Force debug gamemodes
            if (GameplayController.DEBUG.debugSinglePlayerGameMode)
            {
                Singleton<MenuSelections>.Instance.GameMode = GameMode.SinglePlayer;
            }
            else if (GameplayController.DEBUG.debugPartyGameMode)
            {
                Singleton<MenuSelections>.Instance.GameMode = GameMode.Party;
                Singleton<MenuSelections>.Instance.SetPartyModes(GameplayController.DEBUG.debugPartyGameModeSelected, 1);
                Singleton<MenuSelections>.Instance.NextPartyMode();
            }

            // The arcade checks run after the debug forcing and in this order, so a true
            // final-boss check overrides both; e.g. on the medium tower at the last opponent both
            // checks are true and the final boss mode wins.
            if (ShouldStartArcadeDelaySpawnGameMode())
                Singleton<MenuSelections>.Instance.GameMode = GameMode.ArcadeDelaySpawn;

			if (ShouldStartCustomArcadeBattleForFinalBoss())
				Singleton<MenuSelections>.Instance.GameMode = GameMode.ArcadeFinalBoss;
        }

        // This coroutine finishes only after the mode's own Initialize coroutine has completed.
        gm = GetGameMode(Singleton<MenuSelections>.Instance.GameMode);
        yield return StartCoroutine(gm.Initialize());
    }

    private bool ShouldStartCustomArcadeBattleForFinalBoss()
    {
        // Only arcade runs started in this session qualify.
        if (ArcadeModeManager.PlayingArcadeModeInThisSession)
        {
            int initialIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
            ArcadeModeManager.Tower currentTower = ProgressionData.ArcadeModeTower;

            // Hard tower has been removed 
            if (currentTower == ArcadeModeManager.Tower.HARD)
                return false;

            // True on the tower's last opponent: with a limit of 6 opponents, match index 5
            // triggers it.
            if (initialIndex == (ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)currentTower] - 1))
                return true;
        }

        return false;
    }

    private bool ShouldStartArcadeDelaySpawnGameMode()
    {
        if (ArcadeModeManager.PlayingArcadeModeInThisSession)
        {
            ArcadeModeManager.Tower currentTower = ProgressionData.ArcadeModeTower;
            // Every tower other than easy, hard included, uses delayed AI spawning.
            if (currentTower != ArcadeModeManager.Tower.EASY)
                return true;
        }

        return false;
    }

    public BaseGameMode GetGameMode(GameMode gameMode)
    {
        // Each call returns a new mode object, and unlisted modes fall back to ClassicGameMode.
        if (gameMode == GameMode.Timed)
			return new TimedGameMode();
        else if (gameMode == GameMode.Stock)
            return new ClassicGameMode();
        else if (gameMode == GameMode.TimedStock)
			return new TimedStockGameMode();
		else if (gameMode == GameMode.Practice)
			return new PracticeGameMode();
		else if (gameMode == GameMode.Tutorial)
			return new TutorialGameMode();
		else if (gameMode == GameMode.PinataBreaker)
			return new PinataBreakerMode();
		else if (gameMode == GameMode.Party)
		{
			// Party modes always play with one stock, and each sets its own match length in
			// seconds before its mode object is created.
			Singleton<MenuSelections>.Instance.StockCount = 1;
			if (Singleton<MenuSelections>.Instance.CurrentPartyMode == PartyGameMode.GoldenBelt)
			{
				Singleton<MenuSelections>.Instance.GameTimeSeconds = 180;
				return new GoldenBeltGameMode();
			}
			else if (Singleton<MenuSelections>.Instance.CurrentPartyMode == PartyGameMode.Plague)
			{
				Singleton<MenuSelections>.Instance.GameTimeSeconds = 120;
				return new PlagueGameMode();
			}
			else if (Singleton<MenuSelections>.Instance.CurrentPartyMode == PartyGameMode.SecretMove)
			{
				Singleton<MenuSelections>.Instance.GameTimeSeconds = 180;
				return new SecretMoveGameMode();
			}
			else if (Singleton<MenuSelections>.Instance.CurrentPartyMode == PartyGameMode.SuddenDeath)
			{
				Singleton<MenuSelections>.Instance.GameTimeSeconds = 60;
				return new SuddenDeathGameMode();
			}
			else if (Singleton<MenuSelections>.Instance.CurrentPartyMode == PartyGameMode.CoinCollect)
			{
				Singleton<MenuSelections>.Instance.GameTimeSeconds = 120;
				return new CoinCollectorGameMode();
			}
			else if (Singleton<MenuSelections>.Instance.CurrentPartyMode == PartyGameMode.DetonationZone)
			{
				Singleton<MenuSelections>.Instance.GameTimeSeconds = 120;
				return new DetonationZoneGameMode();
			}
			else
			{
				// An unlisted party mode logs an error and returns no mode.
				Debug.LogError("Party Game Mode: " + Singleton<MenuSelections>.Instance.CurrentPartyMode + " not set up!!");
				return null;
			}
		}
		else if (gameMode == GameMode.ArcadeDelaySpawn)
			return new ArcadeDelaySpawnGameMode();
		else if (gameMode == GameMode.ArcadeFinalBoss)
			return new ArcadeFinalBattleGameMode();
		else if (gameMode == GameMode.SinglePlayer)
			return Singleton<SinglePlayerManager>.Instance.GetNextSinglePlayermode();
		
        return new ClassicGameMode();
    }

    public void SetupGame()
    {
        // Resets the flag so a new match starts as not ended; EndGame sets it again.
        GameplayEnded = false;

        gm.SetupGame();
    }

    public void StartGame()
    {
        gm.StartGame();
    }

    public void StopGame()
    {
        // After this, EndGame, GetFreezeFrames and GetHitSound need a new Initialize before use,
        // while DoInputUpdate checks for a missing mode.
        gm.StopGame();
        gm = null;
    }

    public void DoInputUpdate()
    {
        if (gm != null) gm.DoInputUpdate();
    }

    /// <summary>
    /// Forwards to the active mode with no null check.
    /// </summary>
    public int GetFreezeFrames(Hit hit, Vector2 force, float chargePercent = 0f)
    {
        return gm.GetFreezeFrames(hit, force, chargePercent);
    }

    public Player GetPlayer(int playerIndex)
    {
        return GetPlayer((PlayerIndex)playerIndex);
    }

    public SoundEffect GetHitSound(BrawlerCharacter hitCaster, HitTypeInstance hitType, Hit hit)
    {
        return gm.GetHitSound(hitCaster, hitType, hit);
    }

    public Player GetPlayer(PlayerIndex playerIndex)
    {
        Player player;
        // Creates and caches a Player on first request, so each index keeps mapping to the same
        // object while this handler lives; the int overload only casts.
        if (_players.ContainsKey(playerIndex))
        {
            player = _players[playerIndex];
        }
        else
        {
            player = new Player();
            player.index = playerIndex;
            _players.Add(playerIndex, player);
        }
        return player;
    }

    public void EnablePlayer(Player p)
    {
        if (p == null) throw new ArgumentNullException("Player expected!");
        // A controller is spawned only if the player has none; an existing one stays in place.
        if (p.controller == null)
        {
            GameplayController.Instance.SpawnController(p, null);
            if (UIManager.Instance != null)
            {
                UIManager.Instance.uiGameplayManager.ToggleHitInfoForPlayer((int)p.index, GameplayController.DEBUG.showHitInfo);
            }
        }
    }

    public void DisablePlayer(PlayerIndex playerIndex)
    {
        Player player = null;

        // An index never requested through GetPlayer is ignored.
        if (_players.ContainsKey(playerIndex))
        {
            player = _players[playerIndex];
        }

        if (player != null)
        {
			if (player.PlayerSetup != null)
			{
				// The character id is cleared even when no controller or character exists.
				player.PlayerSetup.CharacterId = null;
			}

			BrawlerCharacterController bcc = player.controller;
            if (bcc != null)
            {
                BrawlerCharacter bc = bcc.Character;
                // Teardown runs only when the controller has a character; a controller without one
                // stays alive and referenced.
                if (bc != null)
                {
                    // Unpossesses, drops the camera target and unregisters the controller before
                    // both objects are destroyed.
                    bcc.UnPossess();
                    ProCamera2D.Instance.RemoveCameraTarget(bc.transform);
                    GameplayController.Instance.RemoveController(bcc);

                    Destroy(bcc.gameObject);
                    Destroy(bc.gameObject);
                    
                    player.controller = null;
                }
            }
        }
    }

	public BrawlerCharacterController SpawnCharacterController(PlayerIndex pIndex, CharacterControllerType controlType)
	{
		Player player = GetPlayer(pIndex);

		// Respawns only when the control type changes or there is no controller; otherwise the
		// existing controller is returned as is.
		if (player.PlayerSetup.ControlledBy != controlType || player.controller == null)
		{
			player.PlayerSetup.ControlledBy = controlType;

			if (player.controller != null)
			{
				// The old controller is removed from both the gameplay list and the mode before it
				// is destroyed.
				GameplayController.Instance.CharacterControllers.Remove(player.controller);
				GM.RemoveController(player.controller);

				if (player.controller.Character != null)
				{
					// The existing character is kept and handed to the new controller, so only the
					// controller is replaced.
					BrawlerCharacter character = player.controller.Character;
					player.controller.UnPossess();
					Destroy(player.controller.gameObject);
					player.controller = null;
					GameplayController.Instance.SpawnController(player, character);
				}
				else
				{
					Destroy(player.controller.gameObject);
					GameplayController.Instance.SpawnController(player, null);
				}
			}
			else
			{
				GameplayController.Instance.SpawnController(player, null);
			}
		}

        return player.controller;
	}

	public IEnumerator SetCharacterForPlayer(PlayerIndex playerIndex, string characterId, int colorIndex, bool loadCharacterFromAB = true)
    {
        Player player = GetPlayer(playerIndex);

        if (UIManager.Instance)
        {
            UIManager.Instance.uiGameplayManager.ToggleHitInfoForPlayer((int)player.index, GameplayController.DEBUG.showHitInfo);
        }

        // A player without a controller is left unchanged apart from the hit info toggle above.
        if (player.controller)
        {
            BrawlerCharacter oldChar = player.controller.Character;
            HeroInfo newHero = HeroInfo.GetHeroInfoByStringID(characterId);

            // The gameplay asset bundle is loaded only when loading is allowed and nothing is
            // cached on the hero info yet; the result is cached so later calls skip the load.
            if (loadCharacterFromAB == true && newHero.InGameAssetBundleCache == null)
            {
                AssetBundleLoadAssetOperation op = Singleton<AssetBundleLoader>.Instance.LoadCharacterAssetBundle(characterId, CharacterAssetBundleType.Gameplay, 1);

                // Polls once per frame until the load completes.
                while (op.IsDone() == false)
                {
                    yield return null;
                }

                newHero.InGameAssetBundleCache = op.GetAsset<AssetBundleInfo> ();
            }
            else if (newHero.InGameAssetBundleCache == null)
            {
                // With loading disabled and no cached bundle, the error is logged and setup
                // continues.
                Debug.LogError("Asset bundle for " + newHero.displayName + " not loaded!");
            }

            player.PlayerSetup.CharacterId = characterId;

            // A colour index of -1 or below asks for a random colour variation.
            if (colorIndex > -1)
            {
                player.PlayerSetup.ColorIndex = colorIndex;
            }
            else
            {
                player.PlayerSetup.SetRandomColorVariation();
            }

            // Colour names come from the colour index just chosen, whichever branch set it.
            string  colorInfoName       = player.PlayerSetup.Hero.GetColorVariationName(player.PlayerSetup.ColorIndex);
            string  colorAssetbundle    = player.PlayerSetup.Hero.GetColorVariantAssetbundleName(player.PlayerSetup.ColorIndex);
            AssetBundleLoadAssetOperation opC = AssetBundleManager.LoadAssetAsync(colorAssetbundle, colorInfoName, typeof(InGameColorInfo), false, 2, true);
            while (opC.IsDone() == false)
            {
                yield return null;
            }

            player.PlayerSetup.InGameColorInfo = opC.GetAsset<InGameColorInfo>();

            // The new character is spawned before the old one is unpossessed and destroyed, so the
            // replacement already exists when the old one goes.
            BrawlerCharacter newChar = GameplayController.Instance.SpawnCharacter(player);

            if (oldChar)
            {
                player.controller.UnPossess();
                ProCamera2D.Instance.RemoveCameraTarget(oldChar.transform);
                Destroy(oldChar.gameObject);
            }

            if (newChar)
            {
                ProCamera2D.Instance.AddCameraTarget(newChar, newChar.transform, 1f, 1f, 0f);
                player.controller.Possess(newChar);
            }
        }
    }

    // PARTY GAME MODES //
    // -------------------------------------------------------------- //

    public static string GetPartyGameModeName(PartyGameMode partyGameMode)
    {
        // Maps each listed party mode to its name key, and any other mode gets null.
        switch (partyGameMode)
        {
            case PartyGameMode.SuddenDeath:
                return "PG_SUDDEN_DEATH";
            case PartyGameMode.SecretMove:
                return "PG_SECRET_MOVE";
            case PartyGameMode.GoldenBelt:
                return "PG_GOLDEN_BELT";
            case PartyGameMode.Plague:
                return "PG_PLAGUE";
            case PartyGameMode.CoinCollect:
                return "PG_COIN_COLLECTOR";
            case PartyGameMode.DetonationZone:
                return "PG_DETONATION_ZONE";
            default:
                return null;
        }
    }

    public static string GetPartyGameModeDescription(PartyGameMode partyGameMode, int index = 0)
    {
        // Index 0 gives the first description key, any other index (negatives included) gives the
        // second, and unlisted modes get null.
        switch (partyGameMode)
        {
            case PartyGameMode.SuddenDeath:
                if (index == 0)
                {
                    return "PG_SUDDEN_DEATH_DESCRIPTION_1";
                }
                else
                {
                    return "PG_SUDDEN_DEATH_DESCRIPTION_2";
                }
            case PartyGameMode.SecretMove:
                if (index == 0)
                {
                    return "PG_SECRET_MOVE_DESCRIPTION_1";
                }
                else
                {
                    return "PG_SECRET_MOVE_DESCRIPTION_2";
                }
            case PartyGameMode.GoldenBelt:
                if (index == 0)
                {
                    return "PG_GOLDEN_BELT_DESCRIPTION_1";
                }
                else
                {
                    return "PG_GOLDEN_BELT_DESCRIPTION_2";
                }
            case PartyGameMode.Plague:
                if (index == 0)
                {
                    return "PG_PLAGUE_DESCRIPTION_1";
                }
                else
                {
                    return "PG_PLAGUE_DESCRIPTION_2";
                }
            case PartyGameMode.DetonationZone:
                if (index == 0)
                {
                    return "PG_DETONATION_ZONE_DESCRIPTION_1";
                }
                else
                {
                    return "PG_DETONATION_ZONE_DESCRIPTION_2";
                }
            case PartyGameMode.CoinCollect:
                if (index == 0)
                {
                    return "PG_COIN_COLLECTOR_DESCRIPTION_1";
                }
                else
                {
                    return "PG_COIN_COLLECTOR_DESCRIPTION_2";
                }
            default:
                return null;
        }
    }

    public static Texture2D GetPartyModeTexture(PartyGameMode partyGameMode)
    {
        // Icons come from the global UI config, and unlisted modes get null.
        switch (partyGameMode)
        {
            case PartyGameMode.SuddenDeath:
                return EntryPoint.GLOBAL_CONFIG.uiOptions.suddenDeathIcon;
            case PartyGameMode.SecretMove:
                return EntryPoint.GLOBAL_CONFIG.uiOptions.secretMoveIcon;
            case PartyGameMode.GoldenBelt:
                return EntryPoint.GLOBAL_CONFIG.uiOptions.goldenBeltIcon;
            case PartyGameMode.Plague:
                return EntryPoint.GLOBAL_CONFIG.uiOptions.plagueIcon;
            case PartyGameMode.DetonationZone:
                return EntryPoint.GLOBAL_CONFIG.uiOptions.detonationZoneIcon;
            case PartyGameMode.CoinCollect:
                return EntryPoint.GLOBAL_CONFIG.uiOptions.coinCollectIcon;
            default:
                return null;
        }
    }

    protected virtual void OnDestroy()
    {
        // Only the registered instance clears the static reference, the player cache and the
        // active mode, so destroying a duplicate leaves them intact.
        if (_instance == this)
        {
            _instance = null;
            _players.Clear();
            if (gm != null)
            {
                // Cleanup runs on the mode before the reference is dropped.
                gm.Cleanup();
                gm = null;
            }
        }
    }
}
