/*
 * Holds one player slot's lobby state: who controls it, team, lobby status, and the character,
 * color and gear choices kept in a PlayerData value. It also holds platform account data, loaded
 * settings and equipped cosmetics. Most setters compare old and new values and raise a change
 * event only on a real change. Loading runs LoadDataForPlayer, then prefs, local progress and
 * server progress callbacks. When all three flags are set, AllDataLoaded is raised, which fires
 * the one-shot OnDataLoadedTrigger. Static helpers check color and team choices against the other
 * seven slots held by MenuSelections.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
// Sets up player data before entering the game
public class PlayerSetup
{
    /// <summary>
    /// Backing store for the character id, color index, gear id, random flag and character level.
    /// Assigning it through PlayerData clears the cached hero and gear.
    /// </summary>
    private PlayerData _playerData;
    
    private CharacterControllerType controlledBy;
    private int _teamIndex;
    
    private PlayerLobbyStatus lobbyStatus;

    private string playerName;
    private string selectedLevel;

    /// <summary>
    /// Caches filled lazily by Hero and Gear; cleared whenever the matching id or the whole
    /// PlayerData changes, so the next read looks them up again.
    /// </summary>
    private HeroInfo _hero;
    private StoreGear _gear;

    public bool readyToCancelSelection;
    /// <summary>
    /// Seconds of back-button hold gathered by BackButtonPressed and drained by
    /// BackButtonPressCheck.
    /// </summary>
    private float backButtonCounter;
    /// <summary>
    /// Time.frameCount of the last counter update; BackButtonPressCheck drains only on frames later
    /// than this one.
    /// </summary>
    private int backPressedLastFrame;
    
    /// <summary>
    /// Null means the input device is not known yet; IsUsingJoystick treats that as true.
    /// </summary>
    private bool? usingJoystick;

    private bool loadingData;

    public bool stickUpJump;

    private int cpuDifficulty;
    private bool isVerifiedAccount;

    private ControlSettings.SettingsControllerPreset controlPreset;

    /// <summary>
    /// One-shot callback. It is cleared right after it is invoked, so each LoadDataForPlayer call
    /// notifies at most once.
    /// </summary>
    public System.Action<PlayerSetup> OnDataLoadedTrigger;
    public PlatformPlayerData platformData;

    public bool IsLoadingData
    {
        get { return loadingData; }
        set
        {
            // The event is raised only on a real change, so repeated writes of the same value stay
            // silent.
            if (value != loadingData)
            {
                loadingData = value;
                OnLoadDataStateChanged.InvokeSafe(loadingData);
            }
        }
    }

    public bool? UsingJoystick
    {
        get { return usingJoystick; }
        set
        {
            // A change recomputes stickUpJump. ResetUsingJoystick writes the field directly and
            // skips that step.
            if (usingJoystick != value)
            {
                usingJoystick = value;

                UpdateStickUpJump();
            }
        }
    }

    /// <summary>
    /// For a joystick, copies the stick-up-jump option from GameSettings, but only when settings
    /// have been loaded. For keyboard, forces it off. When the device is unknown (null), it leaves
    /// the current value alone.
    /// </summary>
    private void UpdateStickUpJump()
    {
        if (usingJoystick.HasValue)
        {
            if (usingJoystick.Value)
            {
                if (GameSettings != null)
                {
                    stickUpJump = GameSettings.ControlSettings.stickUpJumps;
                }
            }
            else
            {
                stickUpJump = false;
            }
        }
    }

    /// <summary>
    /// Only stores the preset; no event is raised and no controller maps are reloaded here.
    /// </summary>
    public ControlSettings.SettingsControllerPreset ControlPreset
    {
        get
        {
            return controlPreset;
        }
        set
        {
            if(value != controlPreset)
            {
                controlPreset = value;
            }
        }
    }

    /// <summary>
    /// Creates the platform data for the slot's index and starts the slot as a human player using
    /// PresetA.
    /// </summary>
    public PlayerSetup(PlayerIndex pIndex)
    {
        platformData = new PlatformPlayerData((int)pIndex);
        controlledBy = CharacterControllerType.Player;
        ControlPreset = ControlSettings.SettingsControllerPreset.PresetA;
    }

    public PlayerData PlayerData
    {
        get { return _playerData; }
        // Replacing the whole data raises none of the character, color or gear events, even though
        // all of those values may change.
        set
        {
            _hero = null;
            _gear = null;
            _playerData = value;
        }
    }
    public event System.Action<string, string> OnCharacterIdChanged;
    public event System.Action<int, int> OnColorIndexChanged;
    public event System.Action<int, int> OnGearIdChanged;
    public PlayerLobbyStatus LobbyStatus
    {
        get
        {
            return lobbyStatus; 
        }
        set
        {
            // Listeners receive the old status first and then the new one.
            if(value != lobbyStatus)
            {
                var oldValue = lobbyStatus;
                lobbyStatus = value;
                OnLobbyStatusChanged.InvokeSafe(oldValue, lobbyStatus);
            }
        }
    }
    public event System.Action<CharacterControllerType, CharacterControllerType> OnControlledByChanged;
    public event System.Action<float> OnCancelSelectionPercentChanged;
    public event System.Action<PlayerLobbyStatus, PlayerLobbyStatus> OnLobbyStatusChanged;
    /// <summary>
    /// Any status other than Waiting counts as taking part; the color and team validators use this
    /// test.
    /// </summary>
    public bool IsPlaying { get { return LobbyStatus != PlayerLobbyStatus.Waiting; } }
    public event System.Action<string> OnPlayerNameChanged;
    public int RewiredPlayerId
    {
        get { return platformData.RewiredPlayerId; }
        set { platformData.RewiredPlayerId = value; }
    }
    public Rewired.Player RewiredPlayer { get { return platformData.RewiredPlayer; } }
    public string SelectedLevel
    {
        get { return selectedLevel; }
        set { 
            if(value != selectedLevel)
            {
                selectedLevel = value;
                
            }
        }
    }
    public event System.Action<int> OnTeamIndexChanged;
    public event System.Action<PlayerSetup> OnPlatformUserIdChanged;
    public event System.Action<bool> OnLoadDataStateChanged;
    /// <summary>
    /// Font for the Rewired player's last active controller. It falls back to Keyboard when there
    /// is no Rewired player.
    /// </summary>
    public ControllerFonts RewiredControllerType
    {
        get
        {
            if (RewiredPlayer != null)
            {
                var controller = RewiredPlayer.controllers.GetLastActiveController();

                return ControllerFont(controller);
            }

            return ControllerFonts.Keyboard;
        }
    }
    public CharacterControllerType ControlledBy
    {
        get { return controlledBy; }
        set
        {
            if (controlledBy != value)
            {
                var oldValue = controlledBy;
                controlledBy = value;
                OnControlledByChanged.InvokeSafe(oldValue, controlledBy);
            }
        }
    }
    public bool RandomCharacter
    {
        get { return _playerData.randomCharacter;}
        // Writes straight into the player data; no event is raised for this flag.
        set
        {
            if (_playerData.randomCharacter != value)
            {
                var oldValue = _playerData;
                _playerData.randomCharacter = value;
            }
        }
    }

    public string CharacterId
    {
        get { return _playerData.characterId; }
        set
        {
            // On change it drops the cached hero and recomputes the level for a non-empty id. Only
            // then does it raise the event, so listeners already see the new CharacterLevel. An
            // empty or null id keeps the previous level.
            if (_playerData.characterId != value)
            {
                var oldValue = _playerData.characterId;
                _playerData.characterId = value;
                _hero = null;

                if (!string.IsNullOrEmpty(_playerData.characterId))
                {
                    UpdateCharacterLevel();
                }
                
                OnCharacterIdChanged.InvokeSafe(oldValue, _playerData.characterId);
            }
        }
    }

    public int GearId
    {
        get { return _playerData.gearId; }
        set
        {
            // The cached gear is cleared before the new id is stored, so the next Gear read
            // resolves the new item.
            if (value != _playerData.gearId)
            {
                var oldValue = _playerData.gearId;
                _gear = null;
                _playerData.gearId = value;
                OnGearIdChanged.InvokeSafe(oldValue, _playerData.gearId);
            }
        }
    }

    /// <summary>
    /// Filled only by UpdateCharacterLevel, which runs on character or CPU difficulty changes.
    /// </summary>
    public byte CharacterLevel
    {
        get { return _playerData.characterLevel; }
    }

    public HeroInfo Hero
    {
        get
        {
            // Looked up by string id only when the cache is empty; the result is kept until an id
            // change clears it.
            if (!_hero) _hero = HeroInfo.GetHeroInfoByStringID(_playerData.characterId);

            return _hero;
        }
    }

    public StoreGear Gear
    {
        get
        {
            // Resolved by gear id on first read and cached the same way as Hero.
            if (!_gear) _gear = StoreGear.GetGearById(_playerData.gearId);

            return _gear;
        }
    }

    public int ColorIndex
    {
        get { return _playerData.colorIndex; }
        set
        {
            // No range or ownership check here; ValidateColorIndex is where a usable, non-clashing
            // index is worked out.
            if (value != _playerData.colorIndex)
            {
                int oldValue = _playerData.colorIndex;
                _playerData.colorIndex = value;
                OnColorIndexChanged.InvokeSafe(oldValue, _playerData.colorIndex);
            }
        }
    }

    public int TeamIndex
    {
        get
        {
            return _teamIndex;
        }
        set
        {
            if (value != _teamIndex)
            {
                _teamIndex = value;
                // Unlike the other change events, only the new team is passed.
                OnTeamIndexChanged.InvokeSafe(_teamIndex);
            }
        }
    }

    public int CpuDifficulty
    {
        get { return cpuDifficulty; }
        set
        {
            if (value != cpuDifficulty)
            {
                cpuDifficulty = value;
                // The level is recomputed because an AI slot's level follows its difficulty; for
                // example, difficulty 2 gives level 3.
                UpdateCharacterLevel();
            }
        }
    }

    public ulong OnlinePlayerID
    {
        get { return platformData.OnlinePlayerID; }
        set
        {
            platformData.OnlinePlayerID = value;
        }
    }

    public string OnlinePlayerIDString  
    {
        get
        {
            return platformData.OnlinePlayerIDString;
        }
    }

    public int LocalPlatformUId
    {
        get { return platformData.localPlatformUId; }
        set
        {
            // Raises OnPlatformUserIdChanged only when the id becomes -1. For any other id, the
            // notification comes later from AllDataLoaded once that user's data has loaded.
            if (value != platformData.localPlatformUId)
            {
                platformData.localPlatformUId = value;

                if (platformData.localPlatformUId == -1)
                {
                    OnPlatformUserIdChanged.InvokeSafe(this);
                }
            }
        }
    }

    public bool VerifiedOnlineAccount
    {
        get { return isVerifiedAccount; }
        set
        {
            // Stored without a comparison. The name event is always raised with the current name,
            // so name listeners also see verification changes.
            isVerifiedAccount = value;
            OnPlayerNameChanged.InvokeSafe(playerName);
        }
    }

    public string PlayerName
    {
        get { return playerName; }
        set
        {
            if (value != playerName)
            {
                playerName = value;
                OnPlayerNameChanged.InvokeSafe(playerName);
            }
        }
    }

    private void UserDisplayInfoChanged(int userID)
    {
        // Reacts only to the id of this slot's own local user. It reloads the name and the
        // verified flag through the console interface, and ignores the call when no local user (a
        // negative id) is set.
        if (LocalPlatformUId >= 0 && userID == LocalPlatformUId)
        {
            var console = Singleton<ConsoleHelper>.Instance.ConsoleInterface;
            console.LoadPlayerNameAndVerified(LocalPlatformUId, this);
        }
    }

    public bool AllDataLoaded
    {
        get { return platformData.allDataLoaded; }
        // Private. Setting false clears the three per-source flags, so a new load must see every
        // callback again. Setting true ends the loading state, raises OnPlatformUserIdChanged,
        // then fires and clears the one-shot trigger.
        private set
        {
            if (value != platformData.allDataLoaded)
            {
                platformData.allDataLoaded = value;
                if (!platformData.allDataLoaded)
                {
                    platformData.prefsLoaded = false;
                    platformData.progressLoaded = false;
                    platformData.serverProgressLoaded = false;
                }
                else
                {
                    IsLoadingData = false;
                    OnPlatformUserIdChanged.InvokeSafe(this);
                    OnDataLoadedTrigger.InvokeSafe(this);
                    OnDataLoadedTrigger = null;
                }
            }
        }
    }

    /// <summary>
    /// Toggled by SimulateVoiceChatCR to fake talking.
    /// </summary>
    public bool debugSimulateTalking;
    /// <summary>
    /// Never ends on its own; it flips the talking flag after a random wait of 1 to 3 seconds. The
    /// caller must stop the coroutine.
    /// </summary>
    public IEnumerator SimulateVoiceChatCR()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(1.0f, 3.0f));
            debugSimulateTalking = !debugSimulateTalking;
        }
    }
    
    /// <summary>
    /// Has three paths. With multi-account support, it loads this user's prefs and progress
    /// asynchronously and marks loading. With a main player, it reuses that player's prefs,
    /// progress and online id, applies settings at once and calls the callback directly. Otherwise,
    /// it starts the same async loads without setting IsLoadingData.
    /// </summary>
    public void LoadDataForPlayer(System.Action<PlayerSetup> dataLoadedAction)
    {
        OnDataLoadedTrigger = dataLoadedAction;
        // When the flag was true, this clears the prefs, progress and server flags before new
        // loads begin. When it was already false, the setter does nothing.
        AllDataLoaded = false;

        if (Singleton<MenuSelections>.Instance.MultiAccountSupport)
        {
            platformData.prefs.Load(platformData.localPlatformUId, OnPrefsLoaded);
            platformData.playerProgressHelper.Load(platformData.localPlatformUId, OnProgressLoaded);

            IsLoadingData = true;
        }
        else if(Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
        {
            // These calls go through this slot's Prefs and PlayerProgressHelper, pointing them at
            // the main player's data instead of loading this user's own.
            Prefs.SetCustomPrefs(Singleton<MenuSelections>.Instance.MainPrefs.Data);
            PlayerProgressHelper.SetCustomPlayerProgress(Singleton<MenuSelections>.Instance.MainPlayerProgress);
            OnlinePlayerID = Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID;
            // In this path, only the prefs flag gets set, so AllDataLoaded stays false. The
            // callback is therefore invoked here instead of through the AllDataLoaded setter.
            OnPrefsLoaded();
            OnDataLoadedTrigger.InvokeSafe(this);
            OnDataLoadedTrigger = null;
        }
        else
        {
            platformData.prefs.Load(platformData.localPlatformUId, OnPrefsLoaded);
            platformData.playerProgressHelper.Load(platformData.localPlatformUId, OnProgressLoaded);
        }
    }

    /// <summary>
    /// Needs all three sources. It is called from the prefs and server-progress callbacks only,
    /// because the server load is chained after local progress.
    /// </summary>
    private void CheckIfAllDataLoaded()
    {
        if (platformData.prefsLoaded && platformData.progressLoaded
            && platformData.serverProgressLoaded)
        {
            AllDataLoaded = true;
        }
    }

    private void OnProgressLoaded()
    {
        // Server progress is requested only after local progress has finished, so the two are
        // always loaded in that order.
        platformData.progressLoaded = true;
        platformData.LoadProgressFromServer(OnServerProgressLoaded);
    }

    private void OnPrefsLoaded()
    {
        // Settings and controller maps are applied as soon as prefs arrive, before the other
        // sources may have finished.
        platformData.prefsLoaded = true;
        LoadSettings();
        CheckIfAllDataLoaded();
    }

    private void OnServerProgressLoaded(bool success, PlatformPlayerData pData)
    {
        // Marked as loaded whatever the success value, so a failed server request still lets
        // loading finish.
        platformData.serverProgressLoaded = true;
        CheckIfAllDataLoaded();
    }

    public PlayerProgressHelper PlayerProgressHelper
    {
        get { return platformData.playerProgressHelper; }
    }

    public FilePrefs Prefs
    {
        get { return platformData.prefs; }
    }

    public GameSettings GameSettings
    {
        get { return platformData.gameSettings; }
        set { platformData.gameSettings = value; }
    }

    public StorePlayerAvatarIcon Avatar { get; private set; }
    public MasteryTitleBase MasteryTitle { get; private set; }
    public StoreKOEffect EffectKO { get; private set; }
    public StoreKnockbackFlyEffect EffectKnockbackTrail { get; private set; }
    public StoreSuperKnockbackEffect EffectSuperKnockback { get; private set; }
    public StoreTauntEmoji TauntEmojiL { get; private set; }
    public StoreTauntEmoji TauntEmojiU { get; private set; }
    public StoreTauntEmoji TauntEmojiR { get; private set; }

    public bool IsLeader { get; set; }
    public int PartyPoints { get; set; }

    private PlayerEquippedItems _playerEquippedItems;
    private InGameColorInfo _ingameColorInfo;
    
    public InGameColorInfo InGameColorInfo
    {
        get { return _ingameColorInfo; }
        set { _ingameColorInfo = value; }
    }
    
    public PlayerProgressInfo PlayerProgress
    {
        get
        {
            // A human slot uses its own loaded progress; any other controller type reads the main
            // player's progress from MenuSelections.
            if(controlledBy == CharacterControllerType.Player)
            {
                return platformData.playerProgressHelper.PlayerProgress;
            }
            else
            {
                return Singleton<MenuSelections>.Instance.MainPlayerProgress;
            }
        }
    }

    /// <summary>
    /// Builds fresh GameSettings from the platform data and takes stickUpJump from it whatever the
    /// current device. It then loads controller maps for every joystick assigned to this Rewired
    /// player, using each joystick's preset. RewiredPlayer must be set before this runs.
    /// </summary>
    public void LoadSettings()
    {
        GameSettings = new GameSettings(platformData);

        stickUpJump = GameSettings.ControlSettings.stickUpJumps;

        for (int j = 0, jC = RewiredPlayer.controllers.Joysticks.Count; j < jC; j++)
        {
            var joystick = RewiredPlayer.controllers.Joysticks[j];

            Singleton<JoystickMapper>.Instance.LoadControllerMaps
                (
                Prefs,
                RewiredPlayer,
                joystick,
                GameSettings.ControlSettings.GetControllerPreset(joystick)
                );
        }
    }

    public static bool IsLocalPlayer(int playerIndex)
    {
        // While a multiplayer session is running, only the session's own player index is local;
        // without a session, every index counts as local.
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            return playerIndex == Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Steps one place in the given direction and wraps using the list's size, not its contents.
    /// For a list of 4, stepping forward from 3 gives 4, which wraps to 0; stepping back from 0
    /// gives -1, which wraps to 3. With list [0,2,5], stepping forward from 2 gives 3, which equals
    /// Count and becomes 0.
    /// </summary>
    static void ColorIndexMoveNext(ref int colorIndex, List<int> list, int direction)
    {
        if (direction >= 0) colorIndex++;
        else colorIndex--;

        if (colorIndex == -1) colorIndex = list.Count - 1;
        if (colorIndex == list.Count) colorIndex = 0;

        colorIndex = Mathf.Clamp(colorIndex, 0, list.Count - 1);
    }

    /// <summary>
    /// Walks color indexes from the requested one for up to twice the list's size. A candidate is
    /// rejected when it is not in the list, or when another playing slot with the same character
    /// already uses it; each rejection moves one step in the given direction. It returns -1 when
    /// nothing is accepted, and at once for an empty list.
    /// </summary>
    static int GetFirstAvailableColorFromList(List<int> list, int colorIndex, int playerIndex, int direction = 1, bool ignoreOtherPlayers = false, bool skipRandoms = true)
    {

        PlayerSetup setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);

        for (int j = list.Count * 2; j > 0; --j)
        {
            bool validIndex = true;

            if (!list.Contains(colorIndex))
            {
                validIndex = false;
                ColorIndexMoveNext(ref colorIndex, list, direction);
            }
            else
            {
                // Checks the fixed slots 0 to 7 except the caller's own. ignoreOtherPlayers turns
                // off the clash test. With skipRandoms, slots on a random character are not
                // treated as holding a color.
                for (int i = 0; i < 8; i++)
                {
                    if (i != playerIndex)
                    {
                        PlayerSetup otherSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);

                        if (!ignoreOtherPlayers)
                        {
                            if (!skipRandoms || !otherSetup.RandomCharacter)
                            {
                                if (otherSetup.IsPlaying)
                                {
                                    if (otherSetup.CharacterId == setup.CharacterId
                                    && otherSetup.ColorIndex == colorIndex)
                                    {
                                        validIndex = false;
                                        ColorIndexMoveNext(ref colorIndex, list, direction);

                                        // Stops at the first clash; the moved index is checked
                                        // again from scratch on the next outer pass.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (validIndex)
            {
                return colorIndex;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the input unchanged when the slot has no hero. Otherwise it tries the colors usable
    /// under the slot's progress, then every color that is not a placeholder and not hidden in the
    /// store. If neither gives a free index, it falls back to a random usable color, or to the
    /// input when none is usable.
    /// </summary>
    public static int ValidateColorIndex(int playerIndex, int colorIndex, int direction = 1, bool ignoreOtherPlayers = false, bool skipRandoms = true, bool isRemotePlayer = false)
    {
        PlayerSetup setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);

        if (!setup.Hero)
        {
            Debug.LogError("ValidateColorIndex: playerSetup.Character is null!");
            return colorIndex;
        }

        List<int> list = GetValidLocalColorIndexes(setup.PlayerProgress, setup.Hero);

        int newIndex = -1;

        if (isRemotePlayer)
        {

            // The requested color is added to a remote player's usable list, so it is kept, if no
            // other slot holds it, even when the progress used here does not mark it usable.
            if(!list.Contains(colorIndex))
            {
                list.Add(colorIndex);
            }
            
            newIndex = GetFirstAvailableColorFromList(list, colorIndex, playerIndex, direction, ignoreOtherPlayers, skipRandoms);

            if (newIndex != -1)
            {
                return newIndex;
            }

            List<int> fullList = GetAllLocalColorIndexesNotHidden(setup.Hero);

            newIndex = GetFirstAvailableColorFromList(fullList, colorIndex, playerIndex, direction, ignoreOtherPlayers, skipRandoms);

            if (newIndex != -1)
            {
                return newIndex;
            }

        }
        else
        {
            newIndex = GetFirstAvailableColorFromList(list, colorIndex, playerIndex, direction, ignoreOtherPlayers, skipRandoms);

            if(newIndex != -1)
            {
                return newIndex;
            }

            List<int> fullList = GetAllLocalColorIndexesNotHidden(setup.Hero);

            newIndex = GetFirstAvailableColorFromList(fullList, colorIndex, playerIndex, direction, ignoreOtherPlayers, skipRandoms);

            if (newIndex != -1)
            {
                return newIndex;
            }
        }

        //if we are here we need to find something that works.

        Debug.LogError("couldn't find any unlocked character variation");

        if (list.Count == 0)
        {
            return colorIndex;
        }

        // This fallback skips the clash test, so two slots can end up with the same color here.
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Indexes into the hero's color variations that StoreManager reports as usable for the given
    /// progress.
    /// </summary>
    static List<int> GetValidLocalColorIndexes(PlayerProgressInfo progress, HeroInfo hero)
    {
        List<int> list = new List<int>();

        for (int i = 0; i < hero.colorVariations.Length; i++)
        {
            if (Singleton<StoreManager>.Instance.IsItemUsable(progress, hero.colorVariations[i]))
            {
                list.Add(i);
            }
        }
        return list;
    }

    /// <summary>
    /// Ignores unlock state; only placeholder and store-hidden variations are left out.
    /// </summary>
    static List<int> GetAllLocalColorIndexesNotHidden(HeroInfo hero)
    {
        List<int> list = new List<int>();

        for (int i = 0; i < hero.colorVariations.Length; i++)
        {
            if (!hero.colorVariations[i].placeholder
            && !hero.colorVariations[i].HiddenInStore)
            {
                list.Add(i);
            }
        }
        return list;
    }

    /// <summary>
    /// Clamps the request to team 0 or 1, then returns it as soon as any other playing slot is on a
    /// different team. If every other playing slot shares the requested team, it flips the team.
    /// Example: slots 1 and 2 both on team 0, and slot 0 asks for 0; the result is 1. With no other
    /// playing slot, the request is kept.
    /// </summary>
    public static int ValidateTeamIndex(int playerIndex, int teamIndex)
    {
        var setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);        
        teamIndex = Mathf.Clamp(teamIndex, 0, 1);

        bool changed = false;

        for (int i = 0; i < 8; i++)
        {
            if(i == playerIndex)
            {
                continue;
            }

            var otherSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);

            if (otherSetup.IsPlaying)
            {
                changed = true;

                if (otherSetup.TeamIndex != teamIndex)
                {
                    return teamIndex;
                }
            }
        }

        if (changed)
        {
            return teamIndex == 0 ? 1 : 0;
        }
       
        return teamIndex;
    }

    public bool IsUsingJoystick()
    {
        if (UsingJoystick.HasValue)
        {
            return UsingJoystick.Value;
        }
        else
        {
            //default to true so a is_wait instruction won't get skipped at some random point right after it starts
            return true;
        }
    }

    /// <summary>
    /// Gives the joystick's own name, "Keyboard" for any other or missing last-active controller,
    /// and "?" when there is no Rewired player.
    /// </summary>
    public string ActiveControllerName()
    {
        if (RewiredPlayer != null)
        {
            var controller = RewiredPlayer.controllers.GetLastActiveController();

            if (controller != null && controller.type == ControllerType.Joystick)
            {
                return controller.name;
            }

            return "Keyboard";
        }

        return "?";

    }

    /// <summary>
    /// On Windows, a keyboard maps to the Keyboard font. On other platforms, a keyboard goes
    /// through the name match below. A null controller gives Keyboard.
    /// </summary>
    private ControllerFonts ControllerFont(Controller controller)
    {
        if (controller != null)
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (controller.type == ControllerType.Keyboard)
                {
                    return ControllerFonts.Keyboard;
                }
            }

            return GetControllerFont(controller);
        }

        return ControllerFonts.Keyboard;
    }

    /// <summary>
    /// Matches on substrings of the controller name, in order, so a name containing both "Sony" and
    /// "Switch" gets the PS4 font. All Sony names, including PS3, share the PS4 font, and anything
    /// unmatched or null falls back to Xbox.
    /// </summary>
    public static ControllerFonts GetControllerFont(Controller controller)
    {
        if (controller != null)
        {
            if (controller.name.Contains("PS3") || controller.name.Contains("Sony") || controller.name.Contains("DualShock"))
            {
                return ControllerFonts.PS4;
            }

            if (controller.name.Contains("GameCube"))
            {
                return ControllerFonts.GameCube;
            }

            if (controller.name.Contains("Switch"))
            {
                return ControllerFonts.SwitchHandheld;
            }

            return ControllerFonts.Xbox;
        }

        return ControllerFonts.Xbox;
    }

    public void ResetUsingJoystick()
    {
        usingJoystick = null;
    }

    /// <summary>
    /// Called on each frame the button is held; it adds the frame time. The value sent to listeners
    /// and returned is seconds held, not a fraction.
    /// </summary>
    internal float BackButtonPressed()
    {
        backButtonCounter += Time.deltaTime;
        float reverseDirectionPercent = backButtonCounter;
        OnCancelSelectionPercentChanged.InvokeSafe(reverseDirectionPercent);
        backPressedLastFrame = Time.frameCount;

        return reverseDirectionPercent;
    }

    public void ResetBackCounter()
    {
        backButtonCounter = 0.0f;
        // Listeners are told 0 so any hold indicator is cleared at once.
        OnCancelSelectionPercentChanged.InvokeSafe(0.0f);
    }

    /// <summary>
    /// Called every frame. When no press was recorded this frame and time is left on the counter,
    /// it drains by the frame time. It can dip below zero once: for example, 0.01 minus 0.016 gives
    /// -0.006, after which draining stops.
    /// </summary>
    public void BackButtonPressCheck()
    {
        if ((Time.frameCount - backPressedLastFrame) > 0 && backButtonCounter > 0)
        {
            backButtonCounter -= Time.deltaTime;
            OnCancelSelectionPercentChanged.InvokeSafe(backButtonCounter);
            backPressedLastFrame = Time.frameCount;
        }
    }
    
    /// <summary>
    /// Full reset: the soft reset, plus dropping the loaded account data and the player name.
    /// </summary>
    public void Reset()
    {
        SoftReset();
        ResetSaveData();
        PlayerName = null;
    }

    /// <summary>
    /// Clears lobby choices but keeps the account, settings and name. ControlledBy, LobbyStatus and
    /// TeamIndex go through their setters and raise events on change. loadingData is written
    /// directly, so OnLoadDataStateChanged is not raised.
    /// </summary>
    public void SoftReset()
    {
        ControlledBy = CharacterControllerType.Player;
        ResetPlayerData();

        // Only the stored ids are replaced; Avatar and the other resolved cosmetics keep their
        // values until UpdateGlobalEquippedItems runs.
        _playerEquippedItems = new PlayerEquippedItems();

        LobbyStatus = PlayerLobbyStatus.Waiting;
        TeamIndex = 0;
        SelectedLevel = null;

        UsingJoystick = null;

        _gear = null;
        _hero = null;

        loadingData = false;
        _ingameColorInfo = null;

        IsLeader = false;
    }

    public void ResetSaveData()
    {
        // Removes the main-player overrides that LoadDataForPlayer may have installed.
        platformData.prefs.SetCustomPrefs(null);
        platformData.playerProgressHelper.SetCustomPlayerProgress(null);

        GameSettings = null;

        // Going through the setter raises OnPlatformUserIdChanged if the id was something other
        // than -1.
        LocalPlatformUId = -1;
        OnlinePlayerID = 0;
    }

    public void ResetPlayerData()
    {
        PlayerData = new PlayerData();
        // -1 marks that no color and no gear have been chosen yet.
        _playerData.colorIndex = -1;
        _playerData.gearId = -1;
    }

    /// <summary>
    /// An AI's level is its difficulty plus one, so difficulty 0 gives level 1. A human's level
    /// comes from StoreManager for the current character once progress is loaded. Any other
    /// controller type keeps the level it already has.
    /// </summary>
    void UpdateCharacterLevel()
    {
        switch (ControlledBy)
        {
            case CharacterControllerType.AI:
                _playerData.characterLevel = (byte)(cpuDifficulty + 1);
                break;

            case CharacterControllerType.Player:
                if (platformData.playerProgressHelper.PlayerProgress != null)
                {
                    _playerData.characterLevel = (byte)Singleton<StoreManager>.Instance.GetCharacterLevel(platformData.playerProgressHelper.PlayerProgress, _playerData.characterId);
                }
                break;
        }
    }

    /// <summary>
    /// Stores the raw ids, then resolves them into store items, with or without the unlock check.
    /// </summary>
    public void SetPlayerEquippedItems(PlayerEquippedItems equippedItems, bool checkIfUnlocked)
    {
        _playerEquippedItems = equippedItems;

        UpdateGlobalEquippedItems(checkIfUnlocked);
    }

    /// <summary>
    /// Builds ids from the resolved items. Each empty slot becomes 0 and an empty mastery title
    /// becomes null, so the result can be passed back to SetPlayerEquippedItems.
    /// </summary>
    public PlayerEquippedItems GetPlayerEquippedItems()
    {
        return new PlayerEquippedItems
        {
            avatar = (ushort)(Avatar ? Avatar.storeID : 0),
            masteryTitleCharacterId = MasteryTitle != null ? MasteryTitle.Character.CharacterId : null,
            effectKO = (ushort)(EffectKO ? EffectKO.storeID : 0),
            effectKnockbackTrail = (ushort)(EffectKnockbackTrail ? EffectKnockbackTrail.storeID : 0),
            effectSuperKnockback = (ushort)(EffectSuperKnockback ? EffectSuperKnockback.storeID : 0),
            tauntEmojiL = (ushort)(TauntEmojiL ? TauntEmojiL.storeID : 0),
            tauntEmojiU = (ushort)(TauntEmojiU ? TauntEmojiU.storeID : 0),
            tauntEmojiR = (ushort)(TauntEmojiR ? TauntEmojiR.storeID : 0)
        };
    }

    /// <summary>
    /// Copies the equipped ids from the slot's progress. Each emoji slot keeps 0 when the emoji map
    /// is missing or has no entry for that position.
    /// </summary>
    public void SetPlayerEquippedItemsFromProgress()
    {
        PlayerProgressInfo progress = PlayerProgress;

        _playerEquippedItems = new PlayerEquippedItems()
        {
            avatar = (ushort)progress.equippedAvatar,
            masteryTitleCharacterId = progress.equippedMasteryTitle,
            effectKO = (ushort)progress.equippedKO,
            effectKnockbackTrail = (ushort)progress.equippedKnockbackTrail,
            effectSuperKnockback = (ushort)progress.equippedKnockbackSuper,
        };

        int id = 0;
        if (progress.equippedEmoji != null && progress.equippedEmoji.TryGetValue(StoreTauntEmoji.EmojiPosition.Left, out id))
        {
            _playerEquippedItems.tauntEmojiL = (ushort)id;
        }
        id = 0;
        if (progress.equippedEmoji != null && progress.equippedEmoji.TryGetValue(StoreTauntEmoji.EmojiPosition.Up, out id))
        {
            _playerEquippedItems.tauntEmojiU = (ushort)id;
        }
        id = 0;
        if (progress.equippedEmoji != null && progress.equippedEmoji.TryGetValue(StoreTauntEmoji.EmojiPosition.Right, out id))
        {
            _playerEquippedItems.tauntEmojiR = (ushort)id;
        }

        // Unlock checks are applied to every slot except remote ones.
        UpdateGlobalEquippedItems(controlledBy != CharacterControllerType.Remote);
    }

    /// <summary>
    /// Resolves each stored id through StoreManager against the slot's progress and replaces all
    /// eight public cosmetic properties.
    /// </summary>
    void UpdateGlobalEquippedItems(bool checkIfUnlocked)
    {
        var playerProgress = PlayerProgress;

        Avatar = Singleton<StoreManager>.Instance.GetAvatar(playerProgress, _playerEquippedItems.avatar, checkIfUnlocked, true);
        MasteryTitle = Singleton<StoreManager>.Instance.GetMasteryTitle(playerProgress, _playerEquippedItems.masteryTitleCharacterId, checkIfUnlocked);
        EffectKO = Singleton<StoreManager>.Instance.GetKOEffect(playerProgress, _playerEquippedItems.effectKO, checkIfUnlocked, true);
        EffectKnockbackTrail = Singleton<StoreManager>.Instance.GetKnockbackTrail(playerProgress, _playerEquippedItems.effectKnockbackTrail, checkIfUnlocked, true);
        EffectSuperKnockback = Singleton<StoreManager>.Instance.GetSuperKnockbackEffect(playerProgress, _playerEquippedItems.effectSuperKnockback, checkIfUnlocked);
        TauntEmojiL = Singleton<StoreManager>.Instance.GetTauntEmoji(playerProgress, _playerEquippedItems.tauntEmojiL, checkIfUnlocked);
        TauntEmojiU = Singleton<StoreManager>.Instance.GetTauntEmoji(playerProgress, _playerEquippedItems.tauntEmojiU, checkIfUnlocked);
        TauntEmojiR = Singleton<StoreManager>.Instance.GetTauntEmoji(playerProgress, _playerEquippedItems.tauntEmojiR, checkIfUnlocked);
    }

    public StoreTauntEmoji GetEquippedTauntEmoji(StoreTauntEmoji.EmojiPosition emojiPosition)
    {
        switch (emojiPosition)
        {
            case StoreTauntEmoji.EmojiPosition.Left: return TauntEmojiL;
            case StoreTauntEmoji.EmojiPosition.Up: return TauntEmojiU;
            case StoreTauntEmoji.EmojiPosition.Right: return TauntEmojiR;
        }
        // Any position other than Left, Up or Right has no slot.
        return null;
    }

    /// <summary>
    /// Picks a random variation usable under the slot's progress, without checking other players'
    /// colors. With no usable variation it logs an error and sets 0; with no hero it does nothing.
    /// </summary>
    public void SetRandomColorVariation()
    {
        List<int> validIndices = new List<int>(10);
        if (Hero != null)
        {
            validIndices.Clear();
            for (int i = 0, len = Hero.colorVariations.Length; i < len; i++)
            {
                if (Singleton<StoreManager>.Instance.IsItemUsable(PlayerProgress, Hero.colorVariations[i]))
                {
                    validIndices.Add(i);
                }
            }

            if (validIndices.Count == 0)
            {
                Debug.LogError(Hero.displayName + " doesn't have any usable skins!");
                ColorIndex = 0;
                return;
            }

            ColorIndex = validIndices[UnityEngine.Random.Range(0, validIndices.Count)];
        }
    }
}
