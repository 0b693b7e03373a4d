/*
 * Menu-wide singleton that survives scene loads and holds the choices made before a match: eight
 * player setups created on first access, which one is the main player, the current stage, the
 * synced game mode settings and the party round list. Assigning MainPlayerSetup subscribes to that
 * setup's platform user id changes, then loads its prefs, settings and keyboard layout and raises
 * OnMainPlayerDataChanged. Each game mode property setter writes the shared SyncedGameModeSettings
 * object only when the value differs, then raises a matching event. SetGameModeSettings either
 * swaps that object silently or routes each field through those setters. Initialize must run
 * before the settings properties are read or set, since the settings object is null until then.
 * SyncedGameModeSettings writes and reads the same fields in a fixed binary order and maps them to
 * short JSON keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Newtonsoft.Json;

public class MenuSelections : Singleton<MenuSelections>
{
	private StageInfo _currentLevel;
	[System.NonSerialized]
	public int playerCount;
	private SyncedGameModeSettings _gameModeSettings;
	[System.NonSerialized]
	public bool spectatorsEnabled;
	[System.NonSerialized]
	public int inputLag;
	[System.NonSerialized]
	public bool autoAddAI;
	
	/// <summary>
	/// Backing value for ApplicationFocused, set from Unity's focus callback.
	/// </summary>
	private bool _applicationFocused;

	/// <summary>
	/// Index of the current round in _gameModeSettings.partyModes; -1 means no round is chosen.
	/// SetPartyModes and SetGameModeSettings set it to 0, and NextPartyMode advances it.
	/// </summary>
	private int _partyModesIndex;
	/// <summary>
	/// Eight slots, filled lazily by GetPlayerSetup; every loop in this class walks exactly indices
	/// 0 to 7.
	/// </summary>
	private PlayerSetup[] _playersSetup = new PlayerSetup[8];
	/// <summary>
	/// Slot of the main player in _playersSetup, or -1 when there is none.
	/// </summary>
	private int _mainPlayerSetupIndex = -1;

	[System.NonSerialized]
	public List<int> mergedUnlockedCharactersAndScenes;

	public bool ApplicationFocused
	{
		// Reports false while EntryPoint is loading, whatever the stored focus value is.
		get
		{
			if (EntryPoint.Instance.IsLoading)
				return false;
			return _applicationFocused;
		}
		private set
		{
			_applicationFocused = value;
		}
	}

	public MenuSelections()
	{

	}

	public bool MultiAccountSupport
	{
		// Because this is false, OnMainPlayerPlatformIdChanged reacts to any non-null setup
		// regardless of LocalPlatformUId, and the save methods handle only the main player.
		get
		{
            return false;
        }
	}

	
	public event System.Action<string> OnSelectedLevelChanged;

	public int MainPlayerSetupIndex { get { return _mainPlayerSetupIndex;} }
	public PlayerSetup MainPlayerSetup
	{
		get
		{
			if (_mainPlayerSetupIndex >= 0)
				return GetPlayerSetup(_mainPlayerSetupIndex);
			return null;
		}
		// Runs only when no main player is set or the value is a different object, so assigning
		// the current main setup again triggers nothing.
		set
		{
			if (_mainPlayerSetupIndex == -1 || GetPlayerSetup(_mainPlayerSetupIndex) != value)
			{
				PlayerSetup oldMainPlayerSetup = null;
				
				if (_mainPlayerSetupIndex >= 0)
					oldMainPlayerSetup = GetPlayerSetup(_mainPlayerSetupIndex);

				if (oldMainPlayerSetup != null)
				{
					oldMainPlayerSetup.OnPlatformUserIdChanged -= OnMainPlayerPlatformIdChanged;
				}
				
				if (value != null)
				{
					// Matches by reference, so the stored index is the slot that holds this exact
					// object.
					for (int i = 0; i < 8; i++)
					{
						var ps = GetPlayerSetup(i);
						if (ps == value)
						{
							_mainPlayerSetupIndex = i;
							break;
						}
					}

					value.OnPlatformUserIdChanged += OnMainPlayerPlatformIdChanged;
				}
				else
					_mainPlayerSetupIndex = -1;

				// Called directly so the new main player's prefs and keyboard are applied now, not
				// only on a later platform id change; a null value makes this a no-op.
				OnMainPlayerPlatformIdChanged(value);
			}
		}
	}

	/// <summary>
	/// Loads the setup's prefs into the current GameSettings and applies them, resets all player
	/// setups, checks the reset-settings argument, gives the keyboard to this player's Rewired
	/// player and loads the saved keyboard layout, then raises OnMainPlayerDataChanged.
	/// </summary>
	private void OnMainPlayerPlatformIdChanged(PlayerSetup pSetup)
	{
		if (pSetup != null)
		{
			if (pSetup.LocalPlatformUId > -1 || !MultiAccountSupport)
			{
				GameSettings.CurrentSettings.LoadFormPrefs(pSetup.platformData);
				GameSettings.CurrentSettings.ApplySettings();
				EntryPoint.Instance.ResetAllPlayerSetups(false, false);

				pSetup.Prefs.CheckForResetSettingsCmgArg();
					
				Singleton<JoystickMapper>.Instance.AssignKeyboardToPlayer(pSetup.RewiredPlayer, true);
				Singleton<JoystickMapper>.Instance.LoadSaveKeyboardLayoutForSystemPlayer();

				OnMainPlayerDataChanged.InvokeSafe(pSetup);
			}
		}
	}

	/// <summary>
	/// Swaps only platformData and PlayerName between two slots; the PlayerSetup objects stay where
	/// they are. The main index, its event subscription, BaseMenuView.mainPlayerIndex and the
	/// joystick mapping move with the content, e.g. main at 2 and a swap of 0 and 2 leaves main at
	/// 0 with setup 0 subscribed.
	/// </summary>
	public void SwitchPlayerSetupContent(int pIndex1, int pIndex2)
	{
		PlayerSetup ps1 = GetPlayerSetup(pIndex1);
		PlayerSetup ps2 = GetPlayerSetup(pIndex2);

		if (pIndex1 == _mainPlayerSetupIndex)
		{
			_mainPlayerSetupIndex = pIndex2;

			ps1.OnPlatformUserIdChanged -= OnMainPlayerPlatformIdChanged;
			ps2.OnPlatformUserIdChanged += OnMainPlayerPlatformIdChanged;
		}
		else if (pIndex2 == _mainPlayerSetupIndex)
		{
			_mainPlayerSetupIndex = pIndex1;

			ps2.OnPlatformUserIdChanged -= OnMainPlayerPlatformIdChanged;
			ps1.OnPlatformUserIdChanged += OnMainPlayerPlatformIdChanged;
		}

		if (BaseMenuView.mainPlayerIndex == pIndex1)
			BaseMenuView.mainPlayerIndex = pIndex2;
		else if (BaseMenuView.mainPlayerIndex == pIndex2)
			BaseMenuView.mainPlayerIndex = pIndex1;

		var tempPlatformData = ps1.platformData;
		ps1.platformData = ps2.platformData;
		ps2.platformData = tempPlatformData;

		string tempPlayerName = ps1.PlayerName;
		ps1.PlayerName = ps2.PlayerName;
		ps2.PlayerName = tempPlayerName;

		Singleton<JoystickMapper>.Instance.SwitchPlayerIndex(pIndex1, pIndex2);
	}

	public StageInfo CurrentLevel
	{
		get
		{
			return _currentLevel;
		}
		// Assigns only when the stage differs; no event is raised.
		set
		{
			if (value != _currentLevel)
			{
				_currentLevel = value;
			}
		}
	}

	public SyncedGameModeSettings GameModeSettings 
	{ 
		// Returns the live object, so callers that change its fields alter the settings without
		// any change event, as InitializeTutorial does.
		get 
		{ 
			return _gameModeSettings;
		} 
	}
	/// <summary>
	/// This setter and the ones that follow compare first and raise their event only on a real
	/// change, passing the whole settings object; all of them throw a NullReferenceException before
	/// Initialize has created the settings.
	/// </summary>
	public byte StockCount
	{
		get
		{
			return _gameModeSettings.stockCount;
		}
		set
		{
			if (value != _gameModeSettings.stockCount)
			{
				_gameModeSettings.stockCount = value;
				OnStockCountChanged.InvokeSafe(_gameModeSettings);
			}
		}
	}

	public short GameTimeSeconds
	{
		get
		{
			return _gameModeSettings.gameTimeSeconds;
		}
		set
		{
			if (value != _gameModeSettings.gameTimeSeconds)
			{
				_gameModeSettings.gameTimeSeconds = value;
				OnGameTimeChanged.InvokeSafe(_gameModeSettings);
			}
		}
	}

	public bool Teams
	{
		get
		{
			return _gameModeSettings.teams;
		}
		set
		{
			if (value != _gameModeSettings.teams)
			{
				_gameModeSettings.teams = value;
				OnTeamsChanged.InvokeSafe(_gameModeSettings);
			}
		}
	}

	public bool SharedStocks
	{
		get
		{
			return _gameModeSettings.sharedStock;
		}
		set
		{
			if (value != _gameModeSettings.sharedStock)
			{
				_gameModeSettings.sharedStock = value;
				OnSharedStockChanged.InvokeSafe(_gameModeSettings);
			}
		}
	}


	public bool TeamDamage
	{
		get
		{
			return _gameModeSettings.teamDamage;
		}
		set
		{
			if (value != _gameModeSettings.teamDamage)
			{
				_gameModeSettings.teamDamage = value;
				OnTeamDamageChanged.InvokeSafe(_gameModeSettings);
			}
		}
	}

	public bool IsCompetitive
	{
		get
		{
			return _gameModeSettings.isCompetitive;
		}
		// Unlike the other settings setters, this one raises no event.
		set
		{
			if (value != _gameModeSettings.isCompetitive)
			{
				_gameModeSettings.isCompetitive = value;
			}
		}
	}

	public GameMode GameMode
	{
		get
		{
			// Stored as a byte for syncing and cast back to the enum here.
			return (GameMode)_gameModeSettings.gameMode;
		}
		set
		{
			if ((byte)value != _gameModeSettings.gameMode)
			{
				_gameModeSettings.gameMode = (byte)value;
				OnGameModeChanged.InvokeSafe(_gameModeSettings);
			}
		}
	}

	public event System.Action<SyncedGameModeSettings> OnTeamsChanged;
	public event System.Action<SyncedGameModeSettings> OnTeamDamageChanged;
	public event System.Action<SyncedGameModeSettings> OnGameModeChanged;
	public event System.Action<SyncedGameModeSettings> OnStockCountChanged;
	public event System.Action<SyncedGameModeSettings> OnGameTimeChanged;
	public event System.Action<SyncedGameModeSettings> OnSharedStockChanged;

	public event System.Action<PlayerSetup> OnMainPlayerDataChanged;

	/// MANAGE PARTY GAMES
	public int PartyModeRounds
	{
		// 0 unless the mode is Party and a round list has been set.
		get
		{
			if ((_gameModeSettings.gameMode == (int)GameMode.Party) && (_gameModeSettings.partyModes != null))
				return _gameModeSettings.partyModes.Length;
			return 0;
		}
	}

	public int CurrentPartyModeIndex
	{
		// Returns -1 outside Party mode, without a round list or when the index is out of range,
		// e.g. 3 rounds with index 3 gives -1.
		get
		{
			if ((_gameModeSettings.gameMode == (int)GameMode.Party) &&
			    (_gameModeSettings.partyModes != null) &&
			    (_partyModesIndex > -1) &&
			    (_partyModesIndex < _gameModeSettings.partyModes.Length))
			{
				return _partyModesIndex;
			}
			return -1;
		}
	}

	public PartyGameMode CurrentPartyMode
	{
		// Falls back to NONE whenever CurrentPartyModeIndex is -1.
		get
		{
			int currentIndex = CurrentPartyModeIndex;

			if (currentIndex > -1)
			{
				return _gameModeSettings.partyModes[currentIndex];
			}
			return PartyGameMode.NONE;
		}
	}

	public FilePrefs MainPrefs
	{
		// Null when no main player is set.
		get
		{
			if (MainPlayerSetup == null)
                return null;
			return MainPlayerSetup.Prefs;
		}
	}

	public PlayerProgressInfo MainPlayerProgress
	{
		get
		{
			if (MainPlayerSetup != null && MainPlayerSetup.PlayerProgressHelper != null)
				return MainPlayerSetup.PlayerProgressHelper.PlayerProgress;
			return null;
		}
	}

	public FSMType FSMtype { get; set; }

	public event System.Action<bool> OnFightRequestChanged;

	/// <summary>
	/// Unity focus callback; the stored value is still masked by EntryPoint loading in the getter.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		ApplicationFocused = focus;
	}

	protected override void Awake()
	{
		base.Awake();

		// Keeps this object alive across scene loads, so the selections persist between menu and
		// match.
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// Replaces any previous game mode settings with a fresh default object and selects the stage
	/// named "Stage - Jungle"; 30 is only the list's initial capacity.
	/// </summary>
	public void Initialize()
	{
		ApplicationFocused = true;

		mergedUnlockedCharactersAndScenes = new List<int>(30);
		
		_gameModeSettings = new SyncedGameModeSettings();
		
		_currentLevel = EntryPoint.GLOBAL_CONFIG.GetLevelInfo("Stage - Jungle");
	}

	/// <summary>
	/// Adds the store IDs of characters, then levels, that appear in items, walking store order and
	/// skipping IDs already merged; IDs that match no store character or level are ignored.
	/// </summary>
	public void MergeUnlockedCharactersScenes(List<int> items)
	{
		for (int i = 0; i < EntryPoint.GLOBAL_CONFIG.store.characters.Length; i++)
		{
			var hero = EntryPoint.GLOBAL_CONFIG.store.characters[i];
			if (items.Contains(hero.storeID) && !mergedUnlockedCharactersAndScenes.Contains(hero.storeID))
				mergedUnlockedCharactersAndScenes.Add(hero.storeID);
		}

		for (int i = 0; i < EntryPoint.GLOBAL_CONFIG.store.levels.Length; i++)
		{
			var level = EntryPoint.GLOBAL_CONFIG.store.levels[i];
			if (items.Contains(level.storeID) && !mergedUnlockedCharactersAndScenes.Contains(level.storeID))
				mergedUnlockedCharactersAndScenes.Add(level.storeID);
		}
	}

	public void ClearMergeCharactersScenes()
	{
		mergedUnlockedCharactersAndScenes.Clear();
	}

	/// <summary>
	/// With clearMainPlayerSetup false, the main slot gets SoftReset and every other slot Reset; if
	/// there is no main player (-1), every slot is Reset. Missing slots are created first by
	/// GetPlayerSetup.
	/// </summary>
	public void ClearPlayerSetups(bool clearMainPlayerSetup = true)
	{
		for (int i = 0; i < 8; i++)
		{
			var ps = GetPlayerSetup(i);

			if (!clearMainPlayerSetup && i == MainPlayerSetupIndex)
			{
				ps.SoftReset();
			}
			else
			{
				ps.Reset();
			}
		}
	}

	/// <summary>
	/// Treats PartyGameMode as bit flags and keeps each enum value present in both the requested
	/// mask and the implemented modes, e.g. requested A|B with implemented B|C gives [B]; a value
	/// with no bits never passes.
	/// </summary>
	public List<PartyGameMode> GetPartyModes(PartyGameMode possiblePartyModes)
	{
		var availablePartyModes = (PartyGameMode[])System.Enum.GetValues(typeof(PartyGameMode));
		var foundPartyModes = new List<PartyGameMode>(availablePartyModes.Length);

		for (int i = 0, length = availablePartyModes.Length; i < length; i++)
		{
			var pm = availablePartyModes[i];
			if (((possiblePartyModes & pm) != 0) &&
			    ((EntryPoint.PRELOADED_CONFIG.implementedPartyModes & pm) != 0))
			{
				foundPartyModes.Add(pm);
			}
		}

		return foundPartyModes;
	}

	/// <summary>
	/// Logs an error and leaves the index unchanged outside Party mode or on the last round, e.g. 3
	/// rounds with index 2.
	/// </summary>
	public void NextPartyMode()
	{
		if (_gameModeSettings.gameMode != (int)GameMode.Party)
		{
			Debug.LogError("Can't call NextPartyMode. Not in Party game mode!");
			return;
		}

		if (_gameModeSettings.partyModes == null || _partyModesIndex >=_gameModeSettings.partyModes.Length - 1)
		{
			Debug.LogError("There is no next party mode!");
			return;
		}

		_partyModesIndex++;
	}

	/// <summary>
	/// The index is set to -1 and party points cleared first, so on failure the index stays -1
	/// while the old round array is kept.
	/// </summary>
	public void SetPartyModes(PartyGameMode possiblePartyGames, int rounds)
	{
		_partyModesIndex = -1;
		ResetPartyPoints();

		var avPartyModes = GetPartyModes(possiblePartyGames);
		
		if (avPartyModes.Count == 0)
		{
			Debug.LogError("Can't set party modes!. No available party modes found!");
			return;
		}

		List<PartyGameMode> foundModes = new List<PartyGameMode>(rounds);

		var tempAvPartyModes = new List<PartyGameMode>(avPartyModes);
		// Draws without repeats until the pool is empty, then refills it, e.g. available [A,B]
		// with 3 rounds gives both once in random order plus one more random pick that may repeat
		// the previous round; Unity's integer Random.Range excludes its upper bound.
		for (int i = 0; i < rounds; i++)
		{
			if (tempAvPartyModes.Count == 0)
				tempAvPartyModes = new List<PartyGameMode>(avPartyModes);
			
			var mode = tempAvPartyModes[Random.Range(0, tempAvPartyModes.Count)];
			tempAvPartyModes.Remove(mode);
			foundModes.Add(mode);
		}

		_gameModeSettings.partyModes = foundModes.ToArray();
		// With 0 rounds the array is empty, so CurrentPartyModeIndex still reports -1 despite this
		// 0.
		_partyModesIndex = 0;
	}
	
	/// <summary>
	/// Same filter as GetPartyModes but combined into one mask; when nothing overlaps it falls back
	/// to all implemented modes, so the result is only zero if none are implemented.
	/// </summary>
	public int EnsurePartyModeCorrectness(PartyGameMode possiblePartyGames)
	{
		PartyGameMode partyModePossible = PartyGameMode.NONE;

		var availablePartyModes = (PartyGameMode[])System.Enum.GetValues(typeof(PartyGameMode));
		for (int i = 0, length = availablePartyModes.Length; i < length; i++)
		{
			var pm = availablePartyModes[i];
			if (((possiblePartyGames & pm) != 0) &&
			    ((EntryPoint.PRELOADED_CONFIG.implementedPartyModes & pm) != 0))
			{
				partyModePossible |= pm;
			}
		}

		if ((int) partyModePossible == 0)
		{
			partyModePossible = EntryPoint.PRELOADED_CONFIG.implementedPartyModes;
		}

		return (int)partyModePossible;
	}

	void ResetPartyPoints()
	{
		for (int i = 0; i < 8; i++)
		{
			var ps = GetPlayerSetup(i);
			ps.PartyPoints = 0;
		}
	}

	/// <summary>
	/// Coroutine that loads one menu bundle at a time, yielding a frame until each finishes;
	/// placeholders, characters hidden in the store and already cached ones are skipped, so a
	/// second run loads nothing new.
	/// </summary>
	public IEnumerator PreloadMenuCharacterAssetBundles()
	{
		for (int k=0;k<EntryPoint.GLOBAL_CONFIG.store.characters.Length;k++)
		{
			var hero = EntryPoint.GLOBAL_CONFIG.store.characters[k];
			if (!hero.placeholder && !hero.HiddenInStore && !hero.MenuAssetBundleCache)
			{
				var op = Singleton<AssetBundleLoader>.Instance.LoadCharacterAssetBundle(hero.CharacterId, CharacterAssetBundleType.Menus, 1);

				while ( ! op.IsDone() )
					yield return null;

				hero.MenuAssetBundleCache = op.GetAsset<AssetBundleInfo>();
			}
		}
	}
	/// <summary>
	/// Warms the global shader variants, then those of levels included in the build, then those of
	/// visible characters, using Unity's implicit bool check for missing objects; a visible
	/// character without variants is only logged.
	/// </summary>
	public void PreloadShaderVariants()
	{
		{
			if (EntryPoint.GLOBAL_CONFIG.globalShaderVariants)
				EntryPoint.GLOBAL_CONFIG.globalShaderVariants.WarmUp();

			for (int k = 0, length = EntryPoint.GLOBAL_CONFIG.store.levels.Length; k < length; k++)
			{
				var level = EntryPoint.GLOBAL_CONFIG.store.levels[k];
				if (!level.placeholder && level.includedInBuild && level.shaderVariant)
				{
					level.shaderVariant.WarmUp();
				}
			}

			for (int k = 0, length = EntryPoint.GLOBAL_CONFIG.store.characters.Length; k < length; k++)
			{
				var hero = EntryPoint.GLOBAL_CONFIG.store.characters[k];
				if (!hero.placeholder && !hero.HiddenInStore)
				{
					if (hero.shaderVariant)
						hero.shaderVariant.WarmUp();
					else
						Debug.LogError("no shadervariant found for: " + hero.displayName);
				}
			}
		}
	}

	/// <summary>
	/// For each store character, clears the in-game bundle cache and the UFE character before
	/// unloading its bundles.
	/// </summary>
	public void UnloadAllCharacterAssetBundles()
	{
		for (int k = 0, length = StoreManager.STORE.characters.Length; k < length; k++)
		{
			var hero = StoreManager.STORE.characters[k];
			hero.InGameAssetBundleCache = null;
			hero.ClearUFECharacter();
			Singleton<AssetBundleLoader>.Instance.UnloadCharacterAssetBundle(hero.CharacterId);
		}
	}


	public void UnloadAllStagesAssetBundles()
	{
		for (int k = 0, length = StoreManager.STORE.levels.Length; k < length; k++)
		{
			Singleton<AssetBundleLoader>.Instance.UnloadStageAssetBundle(StoreManager.STORE.levels[k].level);
		}
	}
	
	/// <summary>
	/// The GameMode setter raises OnGameModeChanged, while the competitive and teams changes are
	/// made directly on the shared object; the silent SetGameModeSettings then reassigns that same
	/// object without further events.
	/// </summary>
	public void InitializeTutorial(bool advancedTutorial)
	{
		GameMode = GameMode.Tutorial;
		SyncedGameModeSettings settings = GameModeSettings;
		settings.isCompetitive = false;
		settings.teams = false;

		SetGameModeSettings(settings, true);

		// Swapping content moves the main player's data into slot 0.
		if (MainPlayerSetupIndex != 0)
			SwitchPlayerSetupContent(0, MainPlayerSetupIndex);

		if (advancedTutorial)
		{
			FSMtype = FSMType.AdvancedTutorial;

			CurrentLevel = StageInfo.GetByName(StageInfo.StageName.BurningJungle);
		}
		else
		{
			FSMtype = FSMType.BeginnerTutorial;

			CurrentLevel = StageInfo.GetByName(StageInfo.StageName.Jungle);
		}
	}

	/// <summary>
	/// Same silent settings path as InitializeTutorial, but with no slot swap and always the Jungle
	/// stage.
	/// </summary>
	public void InitializePinataBreaker()
	{
		GameMode = GameMode.PinataBreaker;
		SyncedGameModeSettings settings = GameModeSettings;
		settings.isCompetitive = false;
		settings.teams = false;
		
		SetGameModeSettings(settings, true);
		
		FSMtype = FSMType.PinataBreaker;
		
		CurrentLevel = StageInfo.GetByName(StageInfo.StageName.Jungle);
	}

	/// <summary>
	/// False as soon as any slot is neither OutOfLobby nor MatchResults; otherwise true only if at
	/// least one is in MatchResults, so eight OutOfLobby slots give false.
	/// </summary>
	public bool AllPlayersInMatchResult()
	{
		bool atLeastOneResultState = false;
		
		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
			
			if (playerSetup.LobbyStatus == PlayerLobbyStatus.MatchResults)
				atLeastOneResultState = true;
			
			// If there's someone still out of the match result state, there's still people playing!
			if (playerSetup.LobbyStatus != PlayerLobbyStatus.OutOfLobby && playerSetup.LobbyStatus != PlayerLobbyStatus.MatchResults)
				return false;
		}
		
		return atLeastOneResultState;
	}
	
	public bool PlayersInCharacterSelectFound()
	{
		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);
			if (playerSetup.LobbyStatus == PlayerLobbyStatus.SelectingCharacter)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Only slots with IsPlaying set are changed; clearing UsingJoystick removes their input device
	/// binding.
	/// </summary>
	public void ResetLobbyStatusAndInputs(PlayerLobbyStatus lobbyStatus = PlayerLobbyStatus.Waiting, bool resetInputs = true)
	{
		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = GetPlayerSetup(i);
			if (playerSetup.IsPlaying)
			{
				playerSetup.LobbyStatus = lobbyStatus;
				if (resetInputs)
					playerSetup.UsingJoystick = null;
			}
		}
	}
	
	/// <summary>
	/// AI slots count as ready. Only slots in the lobby record their team, so an empty slot between
	/// players does not set lastTeam.
	/// </summary>
	public bool GetAllPlayersCharacterReady()
	{
		// Any slot not OutOfLobby counts as active, and a human slot that is not
		// CharacterSelectReady makes the result false at once, e.g. two ready humans on team 0
		// with Teams on give false, and a single ready human gives false since activeCount must
		// exceed 1.
		bool isOnSameTeam = true;
		int activeCount = 0;
		int lastTeam = -1;

		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = GetPlayerSetup(i);

			if (playerSetup.LobbyStatus != PlayerLobbyStatus.OutOfLobby)
			{
				activeCount++;
				
				if (playerSetup.LobbyStatus != PlayerLobbyStatus.CharacterSelectReady &&
				    playerSetup.ControlledBy != CharacterControllerType.AI)
					return false;

				// Check if for team battle there are people playing on the same team
				if (lastTeam != -1 && lastTeam != playerSetup.TeamIndex)
				{
					isOnSameTeam = false;
				}

				// Team indices are compared slot to slot in order, so any change between active
				// slots marks more than one team.
				lastTeam = playerSetup.TeamIndex;
			}
		}
		
		// For team battle, we require that at least two different teams are in the game
		if (Teams)
		{
			if (isOnSameTeam)
			{
				return false;
			}
		}

		// Multiplayer: waits until everyone that is in the current room is in character select ready state
		if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
		{
			// Online, every player in the multiplayer session must hold an active slot, e.g. 3
			// active slots with a session count of 4 gives false.
			return activeCount > 1 && activeCount == Singleton<NORDEVEXMultiplayer>.Instance.PlayerCount;
		}
		
		// More than one player in character select ready state means singleplayer, and we don't care how many others
		if (activeCount > 1)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Counts humans only, whereas GetAllPlayersCharacterReady treats AI slots as ready.
	/// </summary>
	public int GetReadyPlayerCount()
	{
		int playerReadyCount = 0;
		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = GetPlayerSetup(i);
		
			if (playerSetup.LobbyStatus == PlayerLobbyStatus.CharacterSelectReady && playerSetup.ControlledBy != CharacterControllerType.AI)
				playerReadyCount++;
		}
		return playerReadyCount;
	}

	public int GetHumanPlayerCount()
	{
		int playerHumanCount = 0;
		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = GetPlayerSetup(i);

			if (playerSetup.IsPlaying && playerSetup.ControlledBy != CharacterControllerType.AI)
				playerHumanCount++;
		}
		return playerHumanCount;
	}

	/// <summary>
	/// Skips the slot in BaseMenuView.mainPlayerIndex and counts playing humans with an
	/// OnlinePlayerID above 0.
	/// </summary>
	public int GetHumanPlayersWithOnlineIdBesideMainPlayerCount()
	{
		int playerHumanWithOnlineIdCount = 0;
		for (int i = 0; i < 8; i++)
		{
			if (BaseMenuView.mainPlayerIndex == i)
				continue;

			PlayerSetup playerSetup = GetPlayerSetup(i);
			
			if (playerSetup.IsPlaying && playerSetup.ControlledBy != CharacterControllerType.AI && playerSetup.OnlinePlayerID > 0)
				playerHumanWithOnlineIdCount++;
		}
		return playerHumanWithOnlineIdCount;
	}

	public int GetActivePlayerCount()
	{
		int activePlayerCount = 0;
		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = GetPlayerSetup(i);

			if (playerSetup.IsPlaying)
				activePlayerCount++;
		}
		return activePlayerCount;
	}

	/// <summary>
	/// Counts slots still loading data as well as playing ones.
	/// </summary>
	public bool AreHumanPlayersActive()
	{
		for (int i = 0; i < 8; i++)
		{
			PlayerSetup playerSetup = GetPlayerSetup(i);
			
			if (playerSetup.IsPlaying || playerSetup.IsLoadingData)
			{
				if (playerSetup.ControlledBy != CharacterControllerType.AI)
					return true;
			}
		}
		return false;
	}

	public bool AreCPUsActive()
	{
		for (int i = 0; i < 8; i++)
			if (GetPlayerSetup(i).ControlledBy == CharacterControllerType.AI && GetPlayerSetup(i).IsPlaying)
				return true;
		
		return false;
	}

	public PlayerSetup GetPlayerSetup(PlayerIndex playerIndex)
	{
		return GetPlayerSetup((int)playerIndex);
	}

	/// <summary>
	/// Creates the setup on first access, so any index from 0 to 7 returns a non-null object; other
	/// indices throw IndexOutOfRangeException.
	/// </summary>
	public PlayerSetup GetPlayerSetup(int playerIndex)
	{
		PlayerSetup playerSetup = _playersSetup[playerIndex];
        if (playerSetup == null)
		{
            playerSetup = new PlayerSetup((PlayerIndex)playerIndex);

            _playersSetup[playerIndex] = playerSetup;
        }

        return playerSetup;
    }

	/// <summary>
	/// Silent mode adopts the caller's object by reference, so later changes to it affect this
	/// class; otherwise each field goes through its setter, raising events for changed values
	/// except IsCompetitive, and the party array is copied by reference without an event.
	/// </summary>
	public void SetGameModeSettings(SyncedGameModeSettings gameModeSettings, bool silent = false)
	{
		if (silent)
		{
			_gameModeSettings = gameModeSettings;
		}
		else
		{
			GameMode = (GameMode)gameModeSettings.gameMode;
			StockCount = gameModeSettings.stockCount;
			GameTimeSeconds = gameModeSettings.gameTimeSeconds;
			Teams = gameModeSettings.teams;
			TeamDamage = gameModeSettings.teamDamage;
			SharedStocks = gameModeSettings.sharedStock;
			IsCompetitive = gameModeSettings.isCompetitive;

			_gameModeSettings.partyModes = gameModeSettings.partyModes;
		}

		// The index is reset only for a non-empty round list; otherwise it keeps its previous
		// value.
		if (_gameModeSettings.partyModes != null && _gameModeSettings.partyModes.Length > 0)
		{
			_partyModesIndex = 0;
		}
	}

	/// <summary>
	/// Persists only mode, stocks, time and competitive; teams, team damage, shared stock and party
	/// rounds are not saved. The edited copy is written back to GameSettings.
	/// </summary>
	public void SaveGameModeSettings()
	{
		GameModeSettings modeSettings = GameSettings.CurrentSettings.GameModeSettings;
		modeSettings.gameMode = (GameMode) _gameModeSettings.gameMode;
		modeSettings.stocks = _gameModeSettings.stockCount;
		modeSettings.gameTimeSeconds = _gameModeSettings.gameTimeSeconds;
		modeSettings.isCompetitive = _gameModeSettings.isCompetitive;
		GameSettings.CurrentSettings.GameModeSettings = modeSettings;
	}

	public void ResetGameModeSettings()
	{
		if (GameSettings.CurrentSettings == null)
		{
			Debug.LogError("Tried to ResetGameModeSettings but GameSettings.CurrentSettings is null!");
			return;
		}

		GameModeSettings modeSettings = GameSettings.CurrentSettings.GameModeSettings;
		// Rebuilt silently from the saved values with teams and team damage off and shared stock
		// on; partyModes stays null, so the party index is left unchanged.
		SetGameModeSettings(new SyncedGameModeSettings
		{
			gameMode = (byte) modeSettings.gameMode,
			teams = false,
			teamDamage = false,
			sharedStock = true,
			gameTimeSeconds = (short)modeSettings.gameTimeSeconds,
			stockCount = (byte) modeSettings.stocks,
			isCompetitive = modeSettings.isCompetitive
		}, true);
	}

	public CharacterColorInfo GetCurrentSkinVariation(int playerIndex)
	{
		PlayerSetup playerSetup = GetPlayerSetup(playerIndex);
		// Resolves the slot's hero colour variation from its ColorIndex.
		return playerSetup.Hero.GetColorVariation(playerSetup.ColorIndex);
	}

	public void SaveMainPlayerProgress(bool async = true)
	{
		if (MainPlayerSetup != null)
		{
            MainPlayerSetup.platformData.SaveProgress(async);
        }
	}
	
	public void SaveAllPrefs()
	{
		if (MainPlayerSetup != null)
			MainPlayerSetup.platformData.SavePrefs();
		
		if (MultiAccountSupport)
		{
			for (int i = 0; i < 8; i++)
			{
				PlayerSetup playerSetup = GetPlayerSetup(i);
				
				if (playerSetup.ControlledBy == CharacterControllerType.Player && playerSetup.IsPlaying)
				{
					if (playerSetup != MainPlayerSetup)
					{
						playerSetup.platformData.SavePrefs();
					}
				}
			}
		}
	}
    
	/// <summary>
	/// Saves progress then prefs for the main player; other playing human slots are saved only when
	/// MultiAccountSupport is true.
	/// </summary>
	public void SaveAllData(bool async = true)
	{
		if (MainPlayerSetup != null)
		{
            MainPlayerSetup.platformData.SaveProgress(async);
            MainPlayerSetup.platformData.SavePrefs(async);
        }
		
		if (MultiAccountSupport)
		{
			for (int i = 0; i < 8; i++)
			{
				PlayerSetup playerSetup = GetPlayerSetup(i);
				
				if (playerSetup.ControlledBy == CharacterControllerType.Player && playerSetup.IsPlaying)
				{
					if (playerSetup != MainPlayerSetup)
					{
						playerSetup.platformData.SaveProgress(async);
                        playerSetup.platformData.SavePrefs(async);
                    }
				}
			}
		}
	}
}

/// <summary>
/// Settings sent between players: short JSON keys, booleans through BoolConverter, and a binary
/// form whose field order is fixed.
/// </summary>
public class SyncedGameModeSettings : BinarySerializable
{
	[JsonProperty(PropertyName = "gM")]
	public byte gameMode;
	[JsonProperty(PropertyName = "t")]
	[JsonConverter(typeof(BoolConverter))]
	public bool teams;
	[JsonProperty(PropertyName = "sS")]
	[JsonConverter(typeof(BoolConverter))]
	public bool sharedStock;
	[JsonProperty(PropertyName = "tD")]
	[JsonConverter(typeof(BoolConverter))]
	public bool teamDamage;
	[JsonProperty(PropertyName = "gT")]
	public short gameTimeSeconds;
	[JsonProperty(PropertyName = "s")]
	public byte stockCount;
	[JsonProperty(PropertyName = "isC")]
	[JsonConverter(typeof(BoolConverter))]
	public bool isCompetitive;
	[JsonProperty(PropertyName = "party")]
	public PartyGameMode[] partyModes;

	/// <summary>
	/// Each Write returns the bytes it used, so the result is the total written from startIndex;
	/// the order must stay identical to ReadFromBuffer's.
	/// </summary>
	public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
	{
		int index = startIndex;
		index += Write(gameMode, buffer, index);
		index += Write(teams, buffer, index);
		index += Write(sharedStock, buffer, index);
		index += Write(teamDamage, buffer, index);
		index += Write(gameTimeSeconds, buffer, index);
		index += Write(stockCount, buffer, index);
        index += Write(isCompetitive, buffer, index);

        index += WritePartyModes(buffer, index);
		
		return index - startIndex;
	}

	/// <summary>
	/// Reads fields in the same order as WriteToBuffer and returns the bytes consumed.
	/// </summary>
	public override int ReadFromBuffer(byte[] buffer, int startIndex)
	{
		int index = startIndex;
		index += Read(out gameMode, buffer, index);
		index += Read(out teams, buffer, index);
		index += Read(out sharedStock, buffer, index);
		index += Read(out teamDamage, buffer, index);
		index += Read(out gameTimeSeconds, buffer, index);
		index += Read(out stockCount, buffer, index);
        index += Read(out isCompetitive, buffer, index);

        index += ReadPartyModes(buffer, index);
		
		return index - startIndex;
	}

	private int WritePartyModes(byte[] buffer, int startIndex = 0)
	{
		// Each mode is sent as a ushort; a null round list is passed to Write as a null array.
		ushort[] shortData = null;
		if (partyModes != null)
		{
			shortData = new ushort[partyModes.Length];
			for (int i = 0, length = shortData.Length; i < length; i++)
			{
				shortData[i] = (ushort)partyModes[i];
			}
		}

		return Write(shortData, buffer, startIndex);
	}

	private int ReadPartyModes(byte[] buffer, int startIndex = 0)
	{
		// Cleared first so that a null array in the buffer leaves partyModes null instead of
		// holding an earlier list.
		partyModes = null;

		ushort[] shortData = null;
		int readBytes = Read(ref shortData, buffer, startIndex, 100);

		if (shortData != null)
		{
			partyModes = new PartyGameMode[shortData.Length];
			for (int i = 0, length = shortData.Length; i < length; i++)
			{
				partyModes[i] = (PartyGameMode)shortData[i];
			}
		}

		return readBytes;
	}
};
