/*
 * Moves Rewired controllers between the system player, which drives the menus, and the seat
 * players, and stores custom keyboard and joystick maps as XML strings in FilePrefs. Initialize
 * attaches every connected joystick to the system player. Seat players then get a joystick or one
 * keyboard half (the "Player1" or "Player2" layout) through polling in Update, through confirm
 * presses, or through bulk distribution. Two dictionaries keyed by controller id record which
 * Rewired player owns each joystick now and which owned it before it disconnected, so a
 * reconnecting pad can go back to its former player. Reconnect dialogs for seats that lost a pad
 * are queued, shown one at a time, and held back while the game is loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Rewired.Platforms.XboxOne;
using UnityEngine;

public class JoystickMapper : Singleton<JoystickMapper>
{
  /// <summary>
  /// Icon passed to the menu controller's connect and disconnect notifications.
  /// </summary>
  public Texture2D controllerNotificationIcon;
  private const string PRIMARY_KEY = "PRIMARY_KEY";
  private const string SECONDARY_KEY = "SECONDARY_KEY";
  private const string JOYSTICK_KEY = "JOYSTICK";
  /// <summary>
  /// Maps a joystick's Rewired controller id to the Rewired player id that owns it. Assignment
  /// paths fill it, and pre-disconnect, reassignment and resets empty it. Most writes use Add, so
  /// adding a controller id that is already present throws.
  /// </summary>
  private Dictionary<int, int> assignedControllerPlayerPairs;
  /// <summary>
  /// Maps controller id to Rewired player id for pads that disconnected while owned. An entry is
  /// used up when that controller id reconnects or when another pad is given to that former owner.
  /// </summary>
  private Dictionary<int, int> oldAssignedControllerPlayerPairs;
  /// <summary>
  /// Set when a joystick goes to the main player. Cleared on disconnect only when no tracked
  /// joystick is left, and also by a full ResetInput.
  /// </summary>
  private bool joystickAssignedToMainPlayer;
  /// <summary>
  /// Player that Update is finding a device for. Null means Update does nothing.
  /// </summary>
  private Rewired.Player pollInputForPlayer;
  /// <summary>
  /// Holder of the "Player1" keyboard layout, or -1 when it is free. AssignKeyboardToPlayer stores
  /// the Rewired player id here.
  /// </summary>
  private int primaryKeyboardOwner = -1;
  /// <summary>
  /// Holder of the "Player2" keyboard layout, or -1 when it is free. It follows the same rules as
  /// primaryKeyboardOwner.
  /// </summary>
  private int secondaryKeyboardOwner = -1;
  /// <summary>
  /// True while a reconnect dialog is open. Later requests are queued instead of opening a second
  /// dialog.
  /// </summary>
  private bool controllerReconnectDialogShowing;
  /// <summary>
  /// First-in, first-out list of seat indices waiting for a reconnect dialog. A seat may appear
  /// more than once.
  /// </summary>
  private Queue<int> controllerReconnectPlayerIds;
  /// <summary>
  /// Coroutine that waits for loading to end. While it is non-null, further requests made during
  /// loading only enqueue.
  /// </summary>
  private Coroutine reconnectControllerPopupXboxWaitCoroutine;
  /// <summary>
  /// Delayed queue processing. It is restarted on every forced hide, so a burst of hides ends in a
  /// single pass.
  /// </summary>
  private Coroutine processQueueDelayerCoroutine;

  public bool JoystickAssignedToMainPlayer => this.joystickAssignedToMainPlayer;

  public int PrimaryKeyboardOwner
  {
    get => this.primaryKeyboardOwner;
    set => this.primaryKeyboardOwner = value;
  }

  public int SecondaryKeyboardOwner
  {
    get => this.secondaryKeyboardOwner;
    set => this.secondaryKeyboardOwner = value;
  }

  /// <summary>
  /// Menu map category used by every menu LoadMap call. While UseAsiaPlayStationMenuLayout returns
  /// false this is "MenuController", the same name that ClearSaveKeyboardMaps and
  /// ClearSaveJoystickMaps write keys for.
  /// </summary>
  public static string GetMenuControlLayout()
  {
    return JoystickMapper.UseAsiaPlayStationMenuLayout ? "MenuControllerPs4Asia" : "MenuController";
  }

  public static bool UseAsiaPlayStationMenuLayout
  {
    get
    {
      return false;
    }
  }

  /// <summary>
  /// Raised at the end of AssignJoystickToPlayer, after any maps are loaded. It fires for the
  /// system player too.
  /// </summary>
  public event Action<Rewired.Player, Controller> OnControllerAssignedToPlayer;

  /// <summary>
  /// Raised from ControllerPreDisconnected, but only for joysticks tracked in
  /// assignedControllerPlayerPairs.
  /// </summary>
  public event Action<Rewired.Player, Controller> OnControllerDisconnectedFromPlayer;

  /// <summary>
  /// Must run once before any other member, because it creates the dictionaries and the queue that
  /// the handlers and public methods use. Calling it again would subscribe the handlers a second
  /// time.
  /// </summary>
  public void Initialize()
  {
    ReInput.ControllerConnectedEvent += new Action<ControllerStatusChangedEventArgs>(this.ControllerConnected);
    ReInput.ControllerPreDisconnectEvent += new Action<ControllerStatusChangedEventArgs>(this.ControllerPreDisconnected);
    this.assignedControllerPlayerPairs = new Dictionary<int, int>(4);
    this.oldAssignedControllerPlayerPairs = new Dictionary<int, int>(4);
    this.controllerReconnectPlayerIds = new Queue<int>();
    this.pollInputForPlayer = (Rewired.Player) null;
    // Every present joystick starts on the system player with default maps, so menus respond
    // before any seat owns a pad.
    this.AssignAllControllersToSystem();
    // When the main player changes, the system player's joystick maps are reloaded from the new
    // main player's prefs.
    Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged += new Action<PlayerSetup>(this.OnMainPlayerDataChanged);
  }

  private void OnMainPlayerDataChanged(PlayerSetup obj) => this.LoadSaveJoystickMapForSystemPlayer();

  /// <summary>
  /// While loading, the request is queued and handled once loading ends. It is dropped if a return
  /// to the title screen is already queued after loading. Otherwise the dialog is shown at once, or
  /// queued if one is already open.
  /// </summary>
  public void ShowReconnectControllerDialog(int playerIndex)
  {
    if (EntryPoint.Instance.IsLoading)
    {
      if (Singleton<ConsoleHelper>.Instance.ReturnToTitleScreenQueuedAfterLoading())
        return;
      this.controllerReconnectPlayerIds.Enqueue(playerIndex);
      // Only one wait coroutine runs at a time. Requests made while it waits just join the queue,
      // and the queue is drained in one pass afterwards.
      if (this.reconnectControllerPopupXboxWaitCoroutine != null)
        return;
      this.reconnectControllerPopupXboxWaitCoroutine = this.StartCoroutine(this.WaitForLoadingToEndCR((System.Action) (() => this.ProcessControllerReconnectQueue())));
    }
    else
      this.ShowReconnectControllerDialogInternal(playerIndex);
  }

  /// <summary>
  /// Drops pending requests. It does not close an open dialog or stop the coroutines.
  /// </summary>
  public void ClearCachedReconnectDialogsXbox() => this.controllerReconnectPlayerIds.Clear();

  /// <summary>
  /// Checks once per second using WaitForSeconds, which runs on scaled time, unlike the realtime
  /// waits in ProcessControllerReconnectQueueDelayedCR.
  /// </summary>
  private IEnumerator WaitForLoadingToEndCR(System.Action onLoadingCompleted)
  {
    while (EntryPoint.Instance.IsLoading)
      yield return (object) new WaitForSeconds(1f);
    // The handle is cleared before the callback runs, so a request made from the callback path can
    // start a new waiter.
    this.reconnectControllerPopupXboxWaitCoroutine = (Coroutine) null;
    onLoadingCompleted.InvokeSafe();
  }

  /// <summary>
  /// Takes one of three paths. A visible return-to-title popup discards every pending request. An
  /// open dialog makes this request wait in the queue. Otherwise a dialog is opened and this object
  /// listens for each of its three outcomes.
  /// </summary>
  private void ShowReconnectControllerDialogInternal(int playerIndex)
  {
    if (Singleton<ConsoleHelper>.Instance.ShowingReturnToTitleScreenPopup)
      this.controllerReconnectPlayerIds.Clear();
    else if (this.controllerReconnectDialogShowing)
    {
      this.controllerReconnectPlayerIds.Enqueue(playerIndex);
    }
    else
    {
      ControllerReconnectDialog reconnectControllerDialog = GameModeHandler.ActiveMenuController.ShowControllerReconnectDialog(playerIndex, false);
      // Each of the three outcome handlers removes all three subscriptions, so a dialog never
      // reports to this object twice.
      reconnectControllerDialog.OnControllerReconnected += new System.Action<ControllerReconnectDialog>(this.ReconnectDialog_OnControllerReconnected);
      reconnectControllerDialog.OnGoingBackToTitleScreen += new System.Action<ControllerReconnectDialog>(this.ReconnectDialog_OnGoingBackToTitleScreen);
      reconnectControllerDialog.OnDialogForcedHidden += new Action<ControllerReconnectDialog, int>(this.ReconnectDialog_OnDialogForcedHidden);
      this.controllerReconnectDialogShowing = true;
    }
  }

  /// <summary>
  /// A dialog hidden by force has not resolved the missing pad, so the seat goes back on the queue.
  /// Restarting the delay coroutine merges several quick hides into one later pass.
  /// </summary>
  private void ReconnectDialog_OnDialogForcedHidden(ControllerReconnectDialog dialog, int playerIndex)
  {
    this.controllerReconnectDialogShowing = false;
    this.RemoveControllerReconnectEventhandlers(dialog);
    this.controllerReconnectPlayerIds.Enqueue(playerIndex);
    if (this.processQueueDelayerCoroutine != null)
      this.StopCoroutine(this.processQueueDelayerCoroutine);
    this.processQueueDelayerCoroutine = this.StartCoroutine(this.ProcessControllerReconnectQueueDelayedCR());
  }

  /// <summary>
  /// Waits 0.1 s of real time, then until loading ends, then a further 2 s of real time. It
  /// processes the queue only if no dialog has opened in the meantime. Real time keeps these waits
  /// running when the time scale is zero.
  /// </summary>
  private IEnumerator ProcessControllerReconnectQueueDelayedCR()
  {
    yield return (object) new WaitForSecondsRealtime(0.1f);
    while (EntryPoint.Instance.IsLoading)
      yield return (object) null;
    yield return (object) new WaitForSecondsRealtime(2f);
    if (!this.controllerReconnectDialogShowing)
      this.ProcessControllerReconnectQueue();
    this.processQueueDelayerCoroutine = (Coroutine) null;
  }

  /// <summary>
  /// Going back to the title screen makes every pending reconnect request irrelevant, so the queue
  /// is emptied.
  /// </summary>
  private void ReconnectDialog_OnGoingBackToTitleScreen(ControllerReconnectDialog dialog)
  {
    this.controllerReconnectDialogShowing = false;
    this.RemoveControllerReconnectEventhandlers(dialog);
    this.controllerReconnectPlayerIds.Clear();
  }

  /// <summary>
  /// Once a pad returns, the next queued seat that still lacks a joystick gets its dialog.
  /// </summary>
  private void ReconnectDialog_OnControllerReconnected(ControllerReconnectDialog dialog)
  {
    this.controllerReconnectDialogShowing = false;
    this.RemoveControllerReconnectEventhandlers(dialog);
    this.ProcessControllerReconnectQueue();
  }

  /// <summary>
  /// A delegate built from the same method and target matches the one added, so the new instances
  /// here remove the original subscriptions.
  /// </summary>
  private void RemoveControllerReconnectEventhandlers(ControllerReconnectDialog dialog)
  {
    dialog.OnControllerReconnected -= new System.Action<ControllerReconnectDialog>(this.ReconnectDialog_OnControllerReconnected);
    dialog.OnGoingBackToTitleScreen -= new System.Action<ControllerReconnectDialog>(this.ReconnectDialog_OnGoingBackToTitleScreen);
    dialog.OnDialogForcedHidden -= new Action<ControllerReconnectDialog, int>(this.ReconnectDialog_OnDialogForcedHidden);
  }

  /// <summary>
  /// Dequeues seats until it finds one whose Rewired player has no joystick, and shows a dialog for
  /// that seat. Seats skipped along the way are discarded. Example: with queue [2, 5], where seat 2
  /// has regained a pad and seat 5 has none, 2 is dropped and the dialog opens for 5. An empty
  /// queue, or one holding only seats with pads, leaves the flag true and nothing is shown.
  /// </summary>
  private void ProcessControllerReconnectQueue()
  {
    bool flag = true;
    int num = -1;
    while (flag && this.controllerReconnectPlayerIds.Count > 0)
    {
      num = this.controllerReconnectPlayerIds.Dequeue();
      PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(num);
      flag = playerSetup.RewiredPlayer.controllers.joystickCount > 0;
    }
    if (flag)
      return;
    this.ShowReconnectControllerDialogInternal(num);
  }

  /// <summary>
  /// Removes only the first old pairing whose value is this Rewired player id. The loop stops right
  /// after Remove, so the enumerator is never advanced over the changed dictionary.
  /// </summary>
  public void ClearOldControllerAssigmentForController(int playerId)
  {
    foreach (KeyValuePair<int, int> controllerPlayerPair in this.oldAssignedControllerPlayerPairs)
    {
      if (controllerPlayerPair.Value == playerId)
      {
        this.oldAssignedControllerPlayerPairs.Remove(controllerPlayerPair.Key);
        break;
      }
    }
  }

  /// <summary>
  /// Runs only while BeginPollingForPlayer has set a player. A pressed joystick is taken only if no
  /// player owns it, the polled player owns no tracked joystick, and the player does not already
  /// hold that pad. A key press takes the primary keyboard half when that key is bound in the
  /// system player's "Player1" CharacterController map, the half is free, and the player is not the
  /// secondary owner.
  /// </summary>
  private void Update()
  {
    if (this.pollInputForPlayer != null)
    {
      foreach (ControllerPollingInfo controllerPollingInfo in (IEnumerable<ControllerPollingInfo>) ReInput.players.SystemPlayer.controllers.polling.PollAllControllersOfTypeForAllElementsDown(ControllerType.Joystick))
      {
        if (controllerPollingInfo.success && !this.assignedControllerPlayerPairs.ContainsKey(controllerPollingInfo.controller.id) && (!this.assignedControllerPlayerPairs.ContainsValue(this.pollInputForPlayer.id) && this.pollInputForPlayer.controllers.GetController(ControllerType.Joystick, controllerPollingInfo.controller.id) == null))
        {
          // Clears the player's keyboard maps or joystick before giving it the new device.
          this.RemoveInputFromPlayer(this.pollInputForPlayer);
          this.AssignJoystickToPlayer(controllerPollingInfo.controller, this.pollInputForPlayer);
          this.assignedControllerPlayerPairs.Add(controllerPollingInfo.controller.id, this.pollInputForPlayer.id);
          break;
        }
      }
      // This loop runs after the joystick loop in the same frame. A qualifying key press can
      // therefore replace a pad assigned moments earlier, because RemoveInputFromPlayer drops
      // joysticks when the player has no keyboard maps.
      foreach (ControllerPollingInfo controllerPollingInfo in (IEnumerable<ControllerPollingInfo>) ReInput.players.SystemPlayer.controllers.polling.PollAllControllersOfTypeForAllElementsDown(ControllerType.Keyboard))
      {
        if (controllerPollingInfo.success)
        {
          ControllerMap map = ReInput.players.SystemPlayer.controllers.maps.GetMap(ControllerType.Keyboard, 0, "CharacterController", "Player1");
          List<ActionElementMap> list = map.AllMaps.ToList<ActionElementMap>();
          for (int index = 0; index < list.Count; ++index)
          {
            if (list[index].elementIdentifierId == controllerPollingInfo.elementIdentifierId && this.primaryKeyboardOwner < 0 && this.secondaryKeyboardOwner != this.pollInputForPlayer.id)
            {
              this.RemoveInputFromPlayer(this.pollInputForPlayer);
              this.AssignKeyboardToPlayer(this.pollInputForPlayer, true);
              // Break leaves only the inner loop. Later pressed keys fail the check because
              // primaryKeyboardOwner is no longer negative.
              break;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Replaces any player already being polled, without a warning.
  /// </summary>
  public void BeginPollingForPlayer(Rewired.Player rPlayer) => this.pollInputForPlayer = rPlayer;

  public void BeginLRAssignment()
  {
  }

  public void StopLRAssigment()
  {
  }

  /// <summary>
  /// Stops polling only when the caller names the player being polled. A mismatch is logged and
  /// polling for the other player continues.
  /// </summary>
  public void EndPollingForPlayer(Rewired.Player rPlayer)
  {
    if (this.pollInputForPlayer == null)
      return;
    if (this.pollInputForPlayer == rPlayer)
      this.pollInputForPlayer = (Rewired.Player) null;
    else
      UnityEngine.Debug.LogError((object) ("Trying to stop polling for player: " + rPlayer.descriptiveName + " while polling is started for: " + this.pollInputForPlayer.descriptiveName));
  }

  /// <summary>
  /// Gives the system player both keyboard halves, for menus and for gameplay, so either half can
  /// drive the menus. Saved XML from MainPrefs is used where it exists, and the layout defaults
  /// otherwise. Nothing happens until a main player setup exists.
  /// </summary>
  public void LoadSaveKeyboardLayoutForSystemPlayer()
  {
    if (Singleton<MenuSelections>.Instance.MainPlayerSetup == null)
      return;
    ReInput.players.SystemPlayer.controllers.maps.ClearMaps(ControllerType.Keyboard);
    this.LoadAssignKeyboardMapToPlayer(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, JoystickMapper.GetMenuControlLayout(), true);
    this.LoadAssignKeyboardMapToPlayer(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, JoystickMapper.GetMenuControlLayout(), false);
    this.LoadAssignKeyboardMapToPlayer(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, "CharacterController", true);
    this.LoadAssignKeyboardMapToPlayer(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, "CharacterController", false);
  }

  /// <summary>
  /// LoadControllerMaps clears and reloads the maps of every joystick the system player holds. Each
  /// pass of this loop therefore rebuilds the full set, using the preset that GetControllerPreset
  /// returns for that pass's controller.
  /// </summary>
  public void LoadSaveJoystickMapForSystemPlayer()
  {
    ReInput.players.SystemPlayer.controllers.maps.ClearMaps(ControllerType.Joystick);
    IList<Joystick> joysticks = ReInput.players.SystemPlayer.controllers.Joysticks;
    foreach (Joystick controller in (IEnumerable<Joystick>) joysticks)
      this.LoadControllerMaps(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, (Controller) controller, GameSettings.CurrentSettings.ControlSettings.GetControllerPreset(controller));
  }

  /// <summary>
  /// Tries the saved custom XML for this controller and category first. If there is none, it loads
  /// the layout name stored as the custom map's starting preset, which is "Default" when nothing is
  /// stored.
  /// </summary>
  private void LoadAssignedJoystickMapToPlayer(
    FilePrefs prefs,
    Rewired.Player player,
    string category,
    Controller controller,
    bool startEnabled = true)
  {
    if (this.LoadJoystickMap(prefs, controller, category, player))
      return;
    string keyForController = this.LoadJoystickCustomMapOriginalLayout(prefs, controller);
    player.controllers.maps.LoadMap(ControllerType.Joystick, controller.id, category, keyForController, startEnabled);
  }

  /// <summary>
  /// Uses saved keyboard XML when present. Otherwise it loads the stock "Player1" or "Player2"
  /// layout on keyboard id 0.
  /// </summary>
  private void LoadAssignKeyboardMapToPlayer(
    FilePrefs prefs,
    Rewired.Player player,
    string category,
    bool primary)
  {
    if (this.LoadKeyboardMaps(prefs, primary, category, player))
      return;
    player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, category, primary ? "Player1" : "Player2");
  }

  /// <summary>
  /// AssignJoystickToPlayer skips map loading for the system player, so the default gameplay and
  /// menu maps are loaded here explicitly.
  /// </summary>
  private void AssignAllControllersToSystem()
  {
    ReInput.players.SystemPlayer.controllers.ClearControllersOfType(ControllerType.Joystick);
    foreach (Joystick controller in (IEnumerable<Joystick>) ReInput.controllers.Joysticks)
    {
      this.AssignJoystickToPlayer((Controller) controller, ReInput.players.SystemPlayer);
      ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Joystick, controller.id, "CharacterController", "Default");
      ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Joystick, controller.id, JoystickMapper.GetMenuControlLayout(), "Default");
    }
  }

  /// <summary>
  /// Runs before Rewired removes the controller, so the controller can still be looked up and its
  /// name shown in the notification. A tracked pad has its owner copied into the old pairings,
  /// overwriting any earlier entry, and is then dropped from the current ones. Tracked or not, the
  /// controller is removed from the system player and a notification is shown.
  /// </summary>
  private void ControllerPreDisconnected(ControllerStatusChangedEventArgs obj)
  {
    Controller controller = ReInput.controllers.GetController(obj.controllerType, obj.controllerId);
    if (this.assignedControllerPlayerPairs.ContainsKey(obj.controllerId))
    {
      Rewired.Player player = ReInput.players.GetPlayer(this.assignedControllerPlayerPairs[obj.controllerId]);
      if (this.oldAssignedControllerPlayerPairs.ContainsKey(obj.controllerId))
        this.oldAssignedControllerPlayerPairs[obj.controllerId] = this.assignedControllerPlayerPairs[obj.controllerId];
      else
        this.oldAssignedControllerPlayerPairs.Add(obj.controllerId, this.assignedControllerPlayerPairs[obj.controllerId]);
      int key = this.assignedControllerPlayerPairs[obj.controllerId];
      this.assignedControllerPlayerPairs.Remove(obj.controllerId);
      // Example: pad 3 was the only tracked pad and belonged to Rewired player 1. Its removal
      // empties the dictionary. If the seat using Rewired player 1 is not playing,
      // joystickAssignedToMainPlayer becomes false. If that seat is playing, the flag is kept.
      if (this.assignedControllerPlayerPairs.Keys.Count == 0)
      {
        for (int playerIndex = 0; playerIndex < 8; ++playerIndex)
        {
          PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
          if (playerSetup.RewiredPlayerId == key && !playerSetup.IsPlaying)
            this.joystickAssignedToMainPlayer = false;
        }
      }
      Action<Rewired.Player, Controller> disconnectedFromPlayer = this.OnControllerDisconnectedFromPlayer;
      if (disconnectedFromPlayer != null)
        disconnectedFromPlayer(player, controller);
    }
    Controller controller1 = ReInput.players.SystemPlayer.controllers.GetController(obj.controllerType, obj.controllerId);
    if (controller1 != null)
      ReInput.players.SystemPlayer.controllers.RemoveController(controller1);
    // The UnityEngine.Object comparison treats a destroyed menu controller as null as well.
    if (!((UnityEngine.Object) GameModeHandler.ActiveMenuController != (UnityEngine.Object) null))
      return;
    GameModeHandler.ActiveMenuController.ShowNotification("Controller Disconnected", controller.name, this.controllerNotificationIcon);
  }

  /// <summary>
  /// Because of the Conditional attribute, the compiler leaves out calls to this method unless
  /// DEBUG_INPUT is defined where the call is made.
  /// </summary>
  [System.Diagnostics.Conditional("DEBUG_INPUT")]
  public static void LOG(string message, bool error = false)
  {
    if (error)
      Debug.LogError((object) ("[INPUT]: " + message));
    else
      PlatformHelper.LOG("[INPUT]: " + message);
  }

  /// <summary>
  /// Adds the pad to the system player and gives it default maps, or the main player's saved maps
  /// once a main setup exists. A pad with an old pairing goes back to that player only if the
  /// player has no joystick now, and the old entry is removed either way. A pad without an old
  /// pairing may instead go to a playing seat that lost its pad.
  /// </summary>
  private void ControllerConnected(ControllerStatusChangedEventArgs obj)
  {
    Controller controller1 = ReInput.controllers.GetController(obj.controllerType, obj.controllerId);
    this.AssignJoystickToPlayer(controller1, ReInput.players.SystemPlayer);
    if (Singleton<MenuSelections>.Instance.MainPlayerSetup == null)
    {
      ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Joystick, controller1.id, "CharacterController", "Default");
      ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Joystick, controller1.id, JoystickMapper.GetMenuControlLayout(), "Default");
    }
    else
      this.LoadSaveJoystickMapForSystemPlayer();
    bool flag = false;
    if (this.oldAssignedControllerPlayerPairs.ContainsKey(controller1.id))
    {
      // Here obj.controllerId and controller1.id hold the same id, so the key checked above and
      // the key read here match.
      Rewired.Player player = ReInput.players.GetPlayer(this.oldAssignedControllerPlayerPairs[obj.controllerId]);
      if (player.controllers.joystickCount == 0)
      {
        this.AssignJoystickToPlayer(controller1, player);
        this.assignedControllerPlayerPairs.Add(controller1.id, this.oldAssignedControllerPlayerPairs[obj.controllerId]);
        flag = true;
        if (BaseMenuView.mainPlayerIndex >= 0)
        {
          PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
          if (playerSetup.RewiredPlayer == player)
            this.joystickAssignedToMainPlayer = true;
        }
      }
      this.oldAssignedControllerPlayerPairs.Remove(controller1.id);
    }
    else
      flag = this.TryToAssignToOtherPlayingPlayers(controller1);
    if (!(bool) (UnityEngine.Object) GameModeHandler.ActiveMenuController)
      return;
    GameModeHandler.ActiveMenuController.ShowNotification("Controller Connected", controller1.name, this.controllerNotificationIcon);
  }

  /// <summary>
  /// Walks the former owners of disconnected pads. The first one that belongs to a playing seat
  /// with no joystick receives this new pad, taking over the vacated slot. Example: pad A, owned by
  /// player 2, is gone and pad B connects; if player 2's seat is playing with no joystick, B goes
  /// to player 2 and A's old entry is deleted.
  /// </summary>
  private bool TryToAssignToOtherPlayingPlayers(Controller controller)
  {
    foreach (int key in this.oldAssignedControllerPlayerPairs.Keys)
    {
      Rewired.Player player = ReInput.players.GetPlayer(this.oldAssignedControllerPlayerPairs[key]);
      for (int playerIndex = 0; playerIndex < 8; ++playerIndex)
      {
        PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
        if (playerSetup.RewiredPlayer == player && playerSetup.RewiredPlayer.controllers.joystickCount == 0 && playerSetup.IsPlaying)
        {
          this.AssignJoystickToPlayer(controller, player);
          this.assignedControllerPlayerPairs.Add(controller.id, this.oldAssignedControllerPlayerPairs[key]);
          // Returning straight after Remove means the enumeration never continues over the
          // modified key collection.
          this.oldAssignedControllerPlayerPairs.Remove(key);
          if (BaseMenuView.mainPlayerIndex >= 0)
          {
            PlayerSetup playerSetup1 = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
            if (playerSetup1.RewiredPlayer == player)
              this.joystickAssignedToMainPlayer = true;
          }
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// MenuSelections may be destroyed first during teardown. The bool conversion on the Unity object
  /// avoids unsubscribing from a destroyed instance.
  /// </summary>
  protected override void OnDestroy()
  {
    ReInput.ControllerConnectedEvent -= new Action<ControllerStatusChangedEventArgs>(this.ControllerConnected);
    ReInput.ControllerPreDisconnectEvent -= new Action<ControllerStatusChangedEventArgs>(this.ControllerPreDisconnected);
    if ((bool) (UnityEngine.Object) Singleton<MenuSelections>.Instance)
      Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged -= new System.Action<PlayerSetup>(this.OnMainPlayerDataChanged);
    base.OnDestroy();
  }

  /// <summary>
  /// A player holding keyboard maps loses all of them, and the half given by the first matching
  /// layout is freed. The joystick branch runs only when the player has no keyboard maps. It
  /// removes the last current pairing pointing at this player, removes the old pairing under that
  /// same key, and detaches every joystick. If the keyboard maps match neither layout, nothing is
  /// cleared.
  /// </summary>
  public void RemoveInputFromPlayer(Rewired.Player rPlayer)
  {
    IEnumerable<ControllerMap> allMaps = rPlayer.controllers.maps.GetAllMaps(ControllerType.Keyboard);
    if (allMaps != null && allMaps.Count<ControllerMap>() > 0)
    {
      InputLayout layout1 = ReInput.mapping.GetLayout(ControllerType.Keyboard, "Player1");
      InputLayout layout2 = ReInput.mapping.GetLayout(ControllerType.Keyboard, "Player2");
      foreach (ControllerMap controllerMap in allMaps)
      {
        if (controllerMap.layoutId == layout1.id)
        {
          // Logs when the keyboard layout a player holds disagrees with the recorded owner. The
          // maps are still cleared and the half freed.
          if (rPlayer.id != this.primaryKeyboardOwner)
            Debug.LogError((object) ("Main keyboard found at: " + rPlayer.id.ToString() + " expected owner: " + this.primaryKeyboardOwner.ToString() + ""));
          rPlayer.controllers.maps.ClearMaps(ControllerType.Keyboard);
          this.primaryKeyboardOwner = -1;
          break;
        }
        if (controllerMap.layoutId == layout2.id)
        {
          if (rPlayer.id != this.secondaryKeyboardOwner)
            Debug.LogError((object) ("Secondary keyboard found at: " + rPlayer.id.ToString() + " expected owner: " + this.secondaryKeyboardOwner.ToString() + ""));
          rPlayer.controllers.maps.ClearMaps(ControllerType.Keyboard);
          this.secondaryKeyboardOwner = -1;
          break;
        }
      }
    }
    else
    {
      // Stays -1 when the player owns no tracked pad, so both removals below find nothing.
      int key = -1;
      foreach (int controllerId in this.assignedControllerPlayerPairs.Keys)
      {
        if (this.assignedControllerPlayerPairs[controllerId] == rPlayer.id)
          key = controllerId;
      }
      if (key >= 0)
        this.assignedControllerPlayerPairs.Remove(key);
      if (this.oldAssignedControllerPlayerPairs.ContainsKey(key))
        this.oldAssignedControllerPlayerPairs.Remove(key);
      rPlayer.controllers.ClearControllersOfType(ControllerType.Joystick);
    }
  }

  /// <summary>
  /// Does nothing once the main player has a joystick. Otherwise the first pressed pad that nobody
  /// owns goes to the player. In a private lobby that is connecting or waiting in the lobby, the
  /// player's keyboard maps are also cleared, so only the pad drives it. Both branches stop after
  /// one pad.
  /// </summary>
  public void PoolForMainJoystick(Rewired.Player player)
  {
    if (this.joystickAssignedToMainPlayer)
      return;
    foreach (ControllerPollingInfo controllerPollingInfo in (IEnumerable<ControllerPollingInfo>) ReInput.players.SystemPlayer.controllers.polling.PollAllControllersOfTypeForAllElementsDown(ControllerType.Joystick))
    {
      if (controllerPollingInfo.success && !this.assignedControllerPlayerPairs.ContainsKey(controllerPollingInfo.controllerId))
      {
        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && (Singleton<NORDEVEXMultiplayer>.Instance.State == MultiplayerGameState.Connecting || Singleton<NORDEVEXMultiplayer>.Instance.State == MultiplayerGameState.Lobby) && Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.PrivateLobby)
        {
          this.AssignJoystickToPlayer(ReInput.controllers.GetController(ControllerType.Joystick, controllerPollingInfo.controllerId), player);
          this.assignedControllerPlayerPairs.Add(controllerPollingInfo.controllerId, player.id);
          player.controllers.maps.ClearMaps(ControllerType.Keyboard);
          this.joystickAssignedToMainPlayer = true;
          break;
        }
        this.AssignJoystickToPlayer(ReInput.controllers.GetController(ControllerType.Joystick, controllerPollingInfo.controllerId), player);
        this.assignedControllerPlayerPairs.Add(controllerPollingInfo.controllerId, player.id);
        this.joystickAssignedToMainPlayer = true;
        break;
      }
    }
  }

  /// <summary>
  /// Triggers only in the frame the system player first presses this action, and checks the input
  /// sources in order. A joystick source is given to the main seat's Rewired player. A source from
  /// the "Player1" keyboard layout returns true without any assignment. The out values are always
  /// -1 and ulong.MaxValue.
  /// </summary>
  public bool ConfirmPressedAutoAssignJoystick(
    out int pUserId,
    out ulong controllerId,
    MenuInputButton action)
  {
    if (ReInput.players.SystemPlayer.GetButtonDown(action.ToString()))
    {
      List<InputActionSourceData> list = ReInput.players.SystemPlayer.GetCurrentInputSources(action.ToString()).ToList<InputActionSourceData>();
      for (int index = 0; index < list.Count; ++index)
      {
        if (list[index].controller != null)
        {
          if (list[index].controller.type == ControllerType.Joystick)
          {
            PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
            this.AssignJoystickToPlayer(list[index].controller, playerSetup.RewiredPlayer);
            // The value stored here is playerSetup.RewiredPlayerId, replacing any earlier owner.
            this.assignedControllerPlayerPairs[list[index].controller.id] = playerSetup.RewiredPlayerId;
            this.joystickAssignedToMainPlayer = true;
            pUserId = -1;
            controllerId = ulong.MaxValue;
            return true;
          }
          if (list[index].controller.type == ControllerType.Keyboard)
          {
            PlayerSetup keyboardPlayerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
            InputLayout layout = ReInput.mapping.GetLayout(ControllerType.Keyboard, list[index].controllerMap.layoutId);
            if (layout != null && layout.name == "Player1")
            {
              pUserId = -1;
              controllerId = ulong.MaxValue;
              return true;
            }
          }
        }
      }
    }
    pUserId = -1;
    controllerId = ulong.MaxValue;
    return false;
  }

  /// <summary>
  /// Swaps only the Rewired player ids of two seats. Controller ownership and both dictionaries are
  /// keyed by Rewired player, so devices follow the Rewired player rather than the seat.
  /// </summary>
  public void SwitchRewiredPlayers(int playerid1, int playerid2)
  {
    PlayerSetup playerSetup1 = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerid1);
    PlayerSetup playerSetup2 = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerid2);
    int rewiredPlayerId = playerSetup1.RewiredPlayerId;
    playerSetup1.RewiredPlayerId = playerSetup2.RewiredPlayerId;
    playerSetup2.RewiredPlayerId = rewiredPlayerId;
  }

  /// <summary>
  /// On a Confirm press, keyboard sources are always considered, but a joystick only if nobody owns
  /// it. FindOldPlayerSetupForController always returns -1, so every device goes to the first free
  /// seat out of 0 to 7. Example: seats 0 and 1 are playing and seat 2 has no devices, so a new pad
  /// lands on seat 2 and 2 is returned. The result is -1 when nothing is assigned.
  /// </summary>
  public int PoolForNewControllerCharacterSelect()
  {
    if (ReInput.players.SystemPlayer.GetButtonDown("Confirm"))
    {
      List<InputActionSourceData> list = ReInput.players.SystemPlayer.GetCurrentInputSources("Confirm").ToList<InputActionSourceData>();
      for (int index = 0; index < list.Count; ++index)
      {
        if (list[index].controller != null && (list[index].controller.type == ControllerType.Keyboard || !this.assignedControllerPlayerPairs.ContainsKey(list[index].controller.id)))
        {
          if (list[index].controllerType == ControllerType.Joystick)
          {
            int playerIndex = this.FindOldPlayerSetupForController(list[index].controller);
            if (playerIndex >= 0 && this.TryToAssignNewControllerToPlayer(playerIndex, list[index]))
              return playerIndex;
          }
          for (int psIndex = 0; psIndex < 8; ++psIndex)
          {
            if (this.TryToAssignNewControllerToPlayer(psIndex, list[index]))
              return psIndex;
          }
        }
      }
    }
    return -1;
  }

  /// <summary>
  /// Returns the first joystick currently feeding this action on the system player, or null. With
  /// buttonDown false the press-this-frame check is skipped, so a held button is enough.
  /// </summary>
  public Controller PoolForAnyController(MenuInputButton mInputButton, bool buttonDown = true)
  {
    if (!buttonDown || ReInput.players.SystemPlayer.GetButtonDown(mInputButton.ToString()))
    {
      foreach (InputActionSourceData currentInputSource in (IEnumerable<InputActionSourceData>) ReInput.players.SystemPlayer.GetCurrentInputSources(mInputButton.ToString()))
      {
        if (currentInputSource.controller != null && currentInputSource.controller.type == ControllerType.Joystick)
          return currentInputSource.controller;
      }
    }
    return (Controller) null;
  }

  /// <summary>
  /// A seat is free only if it is not playing, not loading data, and has neither a joystick nor
  /// keyboard maps. A keyboard source claims the half its layout names, and only if that half has
  /// no owner. A joystick is attached and tracked. Any other case returns false.
  /// </summary>
  private bool TryToAssignNewControllerToPlayer(int psIndex, InputActionSourceData inputSource)
  {
    PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(psIndex);
    if (!playerSetup.IsPlaying && !playerSetup.IsLoadingData && (playerSetup.RewiredPlayer.controllers.joystickCount == 0 && playerSetup.RewiredPlayer.controllers.maps.GetAllMaps(ControllerType.Keyboard).Count<ControllerMap>() == 0))
    {
      if (inputSource.controller.type == ControllerType.Keyboard)
      {
        InputLayout layout = ReInput.mapping.GetLayout(ControllerType.Keyboard, inputSource.controllerMap.layoutId);
        if (layout != null && layout.name == "Player1" && this.primaryKeyboardOwner < 0)
        {
          // The seat index written here is overwritten by AssignKeyboardToPlayer with the Rewired
          // player id.
          this.primaryKeyboardOwner = psIndex;
          this.AssignKeyboardToPlayer(playerSetup.RewiredPlayer, true);
          return true;
        }
        if (layout != null && layout.name == "Player2" && this.secondaryKeyboardOwner < 0)
        {
          this.secondaryKeyboardOwner = psIndex;
          this.AssignKeyboardToPlayer(playerSetup.RewiredPlayer, false);
          return true;
        }
      }
      else
      {
        this.AssignJoystickToPlayer(inputSource.controller, playerSetup.RewiredPlayer);
        this.assignedControllerPlayerPairs.Add(inputSource.controller.id, playerSetup.RewiredPlayerId);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// The previous owner loses every joystick it holds, not just this one, before the pad moves to
  /// rPlayer. Any old pairing for rPlayer is then dropped, so a reconnect cannot pull a former pad
  /// back to it.
  /// </summary>
  public void ReAssignJoystick(Controller controller, Rewired.Player rPlayer)
  {
    if (this.assignedControllerPlayerPairs.ContainsKey(controller.id))
    {
      Rewired.Player player = ReInput.players.GetPlayer(this.assignedControllerPlayerPairs[controller.id]);
      player.controllers.ClearControllersOfType(ControllerType.Joystick);
      this.assignedControllerPlayerPairs.Remove(controller.id);
    }
    this.AssignJoystickToPlayer(controller, rPlayer);
    this.assignedControllerPlayerPairs.Add(controller.id, rPlayer.id);
    this.ClearOldControllerAssigmentForController(rPlayer.id);
  }

  private int FindOldPlayerSetupForController(Controller controller) => -1;

  /// <summary>
  /// Returns the platform joystick id of the first of the player's pads that carries the Xbox One
  /// gamepad extension. When no pad has it, the error is logged and ulong.MaxValue is returned, the
  /// same value ConfirmPressedAutoAssignJoystick reports.
  /// </summary>
  public static ulong GetPlayerControllerId(PlayerSetup pSetup)
  {
    foreach (Joystick joystick in (IEnumerable<Joystick>) pSetup.RewiredPlayer.controllers.Joysticks)
    {
      XboxOneGamepadExtension extension = joystick.GetExtension<XboxOneGamepadExtension>();
      if (extension != null)
        return extension.xboxOneJoystickId;
    }
    Debug.LogError((object) "Joystick not found for player ");
    return ulong.MaxValue;
  }

  /// <summary>
  /// Adds the pad without taking it from other players, so the system player keeps getting its menu
  /// input. Maps are loaded only for seat players once a main setup exists: from MainPrefs and the
  /// global preset in single-account mode, or from each matching seat's own prefs and settings in
  /// multi-account mode. The event fires in every case.
  /// </summary>
  public void AssignJoystickToPlayer(Controller controller, Rewired.Player rPlayer)
  {
    rPlayer.controllers.AddController(controller, false);
    if (Singleton<MenuSelections>.Instance.MainPlayerSetup != null && rPlayer != (Rewired.Player) ReInput.players.SystemPlayer)
    {
      if (!Singleton<MenuSelections>.Instance.MultiAccountSupport)
      {
        this.LoadControllerMaps(Singleton<MenuSelections>.Instance.MainPrefs, rPlayer, controller, GameSettings.CurrentSettings.ControlSettings.GetControllerPreset(controller));
      }
      else
      {
        bool flag = false;
        for (int playerIndex = 0; playerIndex < 8; ++playerIndex)
        {
          PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
          if (playerSetup.RewiredPlayer == rPlayer && playerSetup.GameSettings != null)
          {
            this.LoadControllerMaps(playerSetup.Prefs, rPlayer, controller, playerSetup.GameSettings.ControlSettings.GetControllerPreset(controller));
            flag = true;
          }
        }
        if (!flag)
          Debug.LogError((object) ("Controller assigned to rewired player: " + rPlayer.name + " but Rplayer not assigned to any playersetups!"));
      }
    }
    Action<Rewired.Player, Controller> controllerAssignedToPlayer = this.OnControllerAssignedToPlayer;
    if (controllerAssignedToPlayer == null)
      return;
    controllerAssignedToPlayer(rPlayer, controller);
  }

  public bool IsWholeControllerConnected(Controller controller) => true;

  /// <summary>
  /// Snapshots the player's joysticks, clears all of its joystick maps, and reloads maps for every
  /// joystick, not only the one passed in. The scheme picks the layout: PresetA and any unlisted
  /// value give "Default", PresetB gives "Xbox", and Custom gives the saved XML or the saved
  /// starting layout.
  /// </summary>
  public void LoadControllerMaps(
    FilePrefs prefs,
    Rewired.Player rPlayer,
    Controller controller,
    ControlSettings.SettingsControllerPreset scheme)
  {
    if (rPlayer == null)
      return;
    Joystick[] array = rPlayer.controllers.Joysticks.ToArray<Joystick>();
    rPlayer.controllers.maps.ClearMaps(ControllerType.Joystick, false);
    for (int index = 0; index < array.Length; ++index)
    {
      if (array[index] != null)
      {
        switch (scheme)
        {
          case ControlSettings.SettingsControllerPreset.PresetA:
          default:
            rPlayer.controllers.maps.LoadMap(ControllerType.Joystick, array[index].id, "CharacterController", "Default");
            rPlayer.controllers.maps.LoadMap(ControllerType.Joystick, array[index].id, JoystickMapper.GetMenuControlLayout(), "Default");
            continue;
          case ControlSettings.SettingsControllerPreset.PresetB:
            rPlayer.controllers.maps.LoadMap(ControllerType.Joystick, array[index].id, "CharacterController", "Xbox");
            rPlayer.controllers.maps.LoadMap(ControllerType.Joystick, array[index].id, JoystickMapper.GetMenuControlLayout(), "Xbox");
            continue;
          case ControlSettings.SettingsControllerPreset.Custom:
            this.LoadAssignedJoystickMapToPlayer(prefs, rPlayer, JoystickMapper.GetMenuControlLayout(), (Controller) array[index]);
            this.LoadAssignedJoystickMapToPlayer(prefs, rPlayer, "CharacterController", (Controller) array[index]);
            continue;
        }
      }
    }
  }

  internal bool IsUsingJoystick(Rewired.Player rewiredPlayer)
  {
    return rewiredPlayer.controllers.joystickCount > 0;
  }

  public bool IsPrimaryKeyboadOwner(Rewired.Player rewiredPlayer)
  {
    return rewiredPlayer.id == this.primaryKeyboardOwner;
  }

  public bool IsSecondaryKeyboardOwner(Rewired.Player rewiredPlayer)
  {
    return rewiredPlayer.id == this.secondaryKeyboardOwner;
  }

  /// <summary>
  /// The player must be the RewiredPlayer of one of the eight seats, because that seat's Prefs
  /// supplies any saved layout. Clearing first leaves the player with exactly one keyboard half,
  /// for both gameplay and menus.
  /// </summary>
  public void AssignKeyboardToPlayer(Rewired.Player player, bool primary)
  {
    PlayerSetup playerSetupFromRewiredPlayer = this.GetPlayerSetupFromRewiredPlayer(player);
    player.controllers.maps.ClearMaps(ControllerType.Keyboard);
    this.LoadAssignKeyboardMapToPlayer(playerSetupFromRewiredPlayer.Prefs, player, "CharacterController", primary);
    this.LoadAssignKeyboardMapToPlayer(playerSetupFromRewiredPlayer.Prefs, player, JoystickMapper.GetMenuControlLayout(), primary);
    if (primary)
      this.primaryKeyboardOwner = player.id;
    else
      this.secondaryKeyboardOwner = player.id;
  }

  /// <summary>
  /// Returns the first seat, from 0 to 7, whose RewiredPlayer is this player, or null if none
  /// matches.
  /// </summary>
  private PlayerSetup GetPlayerSetupFromRewiredPlayer(Rewired.Player player)
  {
    for (int playerIndex = 0; playerIndex < 8; ++playerIndex)
    {
      PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
      if (playerSetup.RewiredPlayer == player)
        return playerSetup;
    }
    return (PlayerSetup) null;
  }

  /// <summary>
  /// If the last device the player used was a joystick, the player gives up its keyboard half and
  /// keyboard maps. Otherwise, on the Windows player or editor only, it drops every joystick and
  /// the first pairing that points at it. On other platforms the keyboard path changes nothing. The
  /// main-player flag is set on both paths that make changes.
  /// </summary>
  public void SetLastUsedDeviceOnEnterCharacterSelect(int rewiredId)
  {
    Rewired.Player player = ReInput.players.GetPlayer(rewiredId);
    Controller lastActiveController = player.controllers.GetLastActiveController();
    if (lastActiveController != null && lastActiveController.type == ControllerType.Joystick)
    {
      if (player.id == this.secondaryKeyboardOwner)
        this.secondaryKeyboardOwner = -1;
      if (player.id == this.primaryKeyboardOwner)
        this.primaryKeyboardOwner = -1;
      player.controllers.maps.ClearMaps(ControllerType.Keyboard);
      this.joystickAssignedToMainPlayer = true;
    }
    else
    {
      if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.WindowsEditor)
        return;
      player.controllers.ClearControllersOfType(ControllerType.Joystick);
      if (this.assignedControllerPlayerPairs.ContainsValue(player.id))
      {
        int key = this.assignedControllerPlayerPairs.First<KeyValuePair<int, int>>((Func<KeyValuePair<int, int>, bool>) (x => x.Value == player.id)).Key;
        this.assignedControllerPlayerPairs.Remove(key);
      }
      this.joystickAssignedToMainPlayer = true;
    }
  }

  /// <summary>
  /// Swaps two indices wherever they appear in the keyboard owners and the reconnect queue.
  /// Example: queue [1, 3, 1] with a swap of 1 and 3 becomes [3, 1, 3]. A new queue is built
  /// because a Queue cannot be edited while it is being enumerated.
  /// </summary>
  public void SwitchPlayerIndex(int pIndex1, int pIndex2)
  {
    if (this.primaryKeyboardOwner == pIndex1)
      this.primaryKeyboardOwner = pIndex2;
    else if (this.primaryKeyboardOwner == pIndex2)
      this.primaryKeyboardOwner = pIndex1;
    if (this.secondaryKeyboardOwner == pIndex1)
      this.secondaryKeyboardOwner = pIndex2;
    else if (this.secondaryKeyboardOwner == pIndex2)
      this.secondaryKeyboardOwner = pIndex1;
    Queue<int> intQueue = new Queue<int>(this.controllerReconnectPlayerIds.Count);
    foreach (int controllerReconnectPlayerId in this.controllerReconnectPlayerIds)
    {
      if (controllerReconnectPlayerId == pIndex1)
        intQueue.Enqueue(pIndex2);
      else if (controllerReconnectPlayerId == pIndex2)
        intQueue.Enqueue(pIndex1);
      else
        intQueue.Enqueue(controllerReconnectPlayerId);
    }
    this.controllerReconnectPlayerIds = intQueue;
  }

  /// <summary>
  /// A full reset forgets every pairing and request, strips devices from all eight seats, and gives
  /// the main player the primary keyboard. A partial reset keeps only the main player's first
  /// current pairing, its first old pairing, and its reconnect request, and leaves the main seat's
  /// devices alone. Example: queue [4, 0, 2] with main index 0 becomes [0].
  /// </summary>
  public void ResetInput(bool resetMainPlayer = true)
  {
    if (resetMainPlayer)
    {
      this.assignedControllerPlayerPairs.Clear();
      this.oldAssignedControllerPlayerPairs.Clear();
      this.controllerReconnectPlayerIds.Clear();
    }
    else
    {
      bool flag = false;
      // Only read when the flag is set, so its default value is never stored.
      KeyValuePair<int, int> keyValuePair = new KeyValuePair<int, int>();
      foreach (KeyValuePair<int, int> controllerPlayerPair in this.assignedControllerPlayerPairs)
      {
        if (controllerPlayerPair.Value == Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayerId)
        {
          keyValuePair = controllerPlayerPair;
          flag = true;
          break;
        }
      }
      this.assignedControllerPlayerPairs.Clear();
      if (flag)
        this.assignedControllerPlayerPairs.Add(keyValuePair.Key, keyValuePair.Value);
      flag = false;
      foreach (KeyValuePair<int, int> assignedControllerPlayerPair in this.oldAssignedControllerPlayerPairs)
      {
        if (assignedControllerPlayerPair.Value == Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayerId)
        {
          keyValuePair = assignedControllerPlayerPair;
          flag = true;
          break;
        }
      }
      this.oldAssignedControllerPlayerPairs.Clear();
      if (flag)
        this.oldAssignedControllerPlayerPairs.Add(keyValuePair.Key, keyValuePair.Value);
      if (this.controllerReconnectPlayerIds.Contains(Singleton<MenuSelections>.Instance.MainPlayerSetupIndex))
      {
        this.controllerReconnectPlayerIds.Clear();
        this.controllerReconnectPlayerIds.Enqueue(Singleton<MenuSelections>.Instance.MainPlayerSetupIndex);
      }
      else
        this.controllerReconnectPlayerIds.Clear();
    }
    for (int playerIndex = 0; playerIndex < 8; ++playerIndex)
    {
      PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
      if (resetMainPlayer || playerSetup != Singleton<MenuSelections>.Instance.MainPlayerSetup)
      {
        playerSetup.RewiredPlayer.controllers.ClearControllersOfType(ControllerType.Joystick);
        playerSetup.RewiredPlayer.controllers.maps.ClearMaps(ControllerType.Keyboard);
      }
    }
    // An owner is kept only when it equals the main seat index. Every other value returns the half
    // to -1.
    if (this.primaryKeyboardOwner != Singleton<MenuSelections>.Instance.MainPlayerSetupIndex)
      this.primaryKeyboardOwner = -1;
    if (this.secondaryKeyboardOwner != Singleton<MenuSelections>.Instance.MainPlayerSetupIndex)
      this.secondaryKeyboardOwner = -1;
    if (!resetMainPlayer || Singleton<MenuSelections>.Instance.MainPlayerSetup == null)
      return;
    this.AssignKeyboardToPlayer(Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayer, true);
    this.joystickAssignedToMainPlayer = false;
  }

  /// <summary>
  /// Reloads stock layouts in memory without touching the saved XML. Each keyboard owner gets the
  /// default maps for its own half, and the system player gets both halves again.
  /// </summary>
  public void RevertToDefaultKeyboardMaps()
  {
    if (this.primaryKeyboardOwner >= 0)
    {
      Rewired.Player player = ReInput.players.GetPlayer(this.primaryKeyboardOwner);
      player.controllers.maps.ClearMaps(ControllerType.Keyboard);
      player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, JoystickMapper.GetMenuControlLayout(), "Player1");
      player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "CharacterController", "Player1");
    }
    if (this.secondaryKeyboardOwner >= 0)
    {
      Rewired.Player player = ReInput.players.GetPlayer(this.secondaryKeyboardOwner);
      player.controllers.maps.ClearMaps(ControllerType.Keyboard);
      player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, JoystickMapper.GetMenuControlLayout(), "Player2");
      player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "CharacterController", "Player2");
    }
    ReInput.players.SystemPlayer.controllers.maps.ClearMaps(ControllerType.Keyboard);
    ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Keyboard, 0, JoystickMapper.GetMenuControlLayout(), "Player1");
    ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "CharacterController", "Player1");
    ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Keyboard, 0, JoystickMapper.GetMenuControlLayout(), "Player2");
    ReInput.players.SystemPlayer.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "CharacterController", "Player2");
  }

  /// <summary>
  /// Forces PresetA on every seat and on the system player. Since LoadControllerMaps rebuilds all
  /// of a player's joysticks, the per-joystick loop repeats the same work for each pad.
  /// </summary>
  public void RevertToDefaultJoystickMaps()
  {
    for (int playerIndex = 0; playerIndex < 8; ++playerIndex)
    {
      PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
      foreach (Joystick controller in (IEnumerable<Joystick>) playerSetup.RewiredPlayer.controllers.Joysticks)
        Singleton<JoystickMapper>.Instance.LoadControllerMaps(playerSetup.Prefs, playerSetup.RewiredPlayer, (Controller) controller, ControlSettings.SettingsControllerPreset.PresetA);
    }
    foreach (Joystick controller in (IEnumerable<Joystick>) ReInput.players.SystemPlayer.controllers.Joysticks)
      Singleton<JoystickMapper>.Instance.LoadControllerMaps(Singleton<MenuSelections>.Instance.MainPrefs, ReInput.players.SystemPlayer, (Controller) controller, ControlSettings.SettingsControllerPreset.PresetA);
  }

  /// <summary>
  /// Hands out devices to the seats controlled by players, in seat order. The system player's
  /// joysticks go first, in list order, then the primary keyboard half, then the secondary.
  /// Example: with 2 pads and 4 such seats, the seats get a pad, a pad, the primary half and the
  /// secondary half. A fifth such seat only logs a warning.
  /// </summary>
  public void DistributeInputDevicesToAllPlayingPlayers()
  {
    this.primaryKeyboardOwner = -1;
    this.secondaryKeyboardOwner = -1;
    List<Joystick> list = ReInput.players.SystemPlayer.controllers.Joysticks.ToList<Joystick>();
    for (int playerIndex = 0; playerIndex < 8; ++playerIndex)
    {
      PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
      if (playerSetup.ControlledBy == CharacterControllerType.Player)
      {
        if (list.Count > 0)
        {
          this.AssignJoystickToPlayer((Controller) list[0], playerSetup.RewiredPlayer);
          playerSetup.UsingJoystick = new bool?(true);
          list.RemoveAt(0);
        }
        else if (this.primaryKeyboardOwner < 0)
          this.AssignKeyboardToPlayer(playerSetup.RewiredPlayer, true);
        else if (this.secondaryKeyboardOwner < 0)
          this.AssignKeyboardToPlayer(playerSetup.RewiredPlayer, false);
        else
          UnityEngine.Debug.LogWarning((object) ("All controllers assigned, no controller available for player: " + (object) playerIndex));
      }
    }
  }

  /// <summary>
  /// Maps a preset to the layout name LoadControllerMaps would use. Custom reads the saved starting
  /// layout, and an unlisted preset keeps "Default".
  /// </summary>
  public string GetCurrentLayout(
    PlayerSetup pSetup,
    Controller controller,
    ControlSettings.SettingsControllerPreset preset)
  {
    string currentLayout = "Default";
    switch (preset)
    {
      case ControlSettings.SettingsControllerPreset.PresetA:
        currentLayout = "Default";
        break;
      case ControlSettings.SettingsControllerPreset.PresetB:
        currentLayout = "Xbox";
        break;
      case ControlSettings.SettingsControllerPreset.Custom:
        currentLayout = this.LoadJoystickCustomMapOriginalLayout(pSetup.Prefs, controller);
        break;
    }
    return currentLayout;
  }

  protected virtual List<int> GetAllActionIds()
  {
    List<int> allActionIds = new List<int>();
    IList<InputAction> actions = ReInput.mapping.Actions;
    for (int index = 0; index < ((ICollection<InputAction>) actions).Count; ++index)
      allActionIds.Add(actions[index].id);
    return allActionIds;
  }

  /// <summary>
  /// Joins the action ids with commas. Example: ids [1, 4, 7] give "1,4,7".
  /// </summary>
  protected virtual string GetAllActionIdsString()
  {
    string actionIdsString = string.Empty;
    List<int> allActionIds = this.GetAllActionIds();
    for (int index = 0; index < allActionIds.Count; ++index)
    {
      if (index > 0)
        actionIdsString += ",";
      actionIdsString = actionIdsString + allActionIds[index];
    }
    return actionIdsString;
  }

  /// <summary>
  /// Reads the key "PRIMARY_KEY_" or "SECONDARY_KEY_" followed by the category, for example
  /// "SECONDARY_KEY_CharacterController". "NONE" means no saved map. Null prefs also return false,
  /// so callers fall back to a stock layout.
  /// </summary>
  public bool LoadKeyboardMaps(
    FilePrefs prefs,
    bool primaryLayout,
    string category,
    Rewired.Player player)
  {
    if (prefs != null)
    {
      string xml = prefs.GetString((primaryLayout ? "PRIMARY_KEY" : "SECONDARY_KEY") + "_" + category, "NONE");
      if (xml != "NONE")
      {
        ControllerMap fromXml = ControllerMap.CreateFromXml(ControllerType.Keyboard, xml);
        player.controllers.maps.AddMap((Controller) player.controllers.Keyboard, fromXml);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Always writes to MainPrefs, whichever seat owns the map. LoadKeyboardMaps reads from whatever
  /// prefs it is given.
  /// </summary>
  public void SaveKeyboardMap(bool primaryLayout, string category, ControllerMap map)
  {
    Singleton<MenuSelections>.Instance.MainPrefs.SetString((primaryLayout ? "PRIMARY_KEY" : "SECONDARY_KEY") + "_" + category, map.ToXmlString());
  }

  /// <summary>
  /// The key is built from the hardwareIdentifier and the category, so every pad that reports the
  /// same identifier shares one saved map.
  /// </summary>
  public void SaveJoystickMap(Controller c, string category, ControllerMap map)
  {
    Singleton<MenuSelections>.Instance.MainPrefs.SetString("JOYSTICK_" + JoystickMapper.GetControllerIdentifier(c) + "_" + category, map.ToXmlString());
  }

  /// <summary>
  /// Stores the layout a custom map was built from under the "_PRESET_" key. The Custom path falls
  /// back to this layout when there is no XML.
  /// </summary>
  public void SaveJoystickCustomMapOriginalLayout(Controller c, string layout)
  {
    Singleton<MenuSelections>.Instance.MainPrefs.SetString("JOYSTICK_" + JoystickMapper.GetControllerIdentifier(c) + "_PRESET_", layout);
  }

  public string LoadJoystickCustomMapOriginalLayout(FilePrefs prefs, Controller c)
  {
    return prefs.GetString("JOYSTICK_" + JoystickMapper.GetControllerIdentifier(c) + "_PRESET_", "Default");
  }

  /// <summary>
  /// Joystick counterpart of LoadKeyboardMaps. The parsed map is added to this exact controller on
  /// the player, and a missing key reads as "NONE" and returns false.
  /// </summary>
  public bool LoadJoystickMap(
    FilePrefs prefs,
    Controller controller,
    string category,
    Rewired.Player player)
  {
    string xml = prefs.GetString("JOYSTICK_" + JoystickMapper.GetControllerIdentifier(controller) + "_" + category, "NONE");
    if (xml != "NONE")
    {
      ControllerMap fromXml = ControllerMap.CreateFromXml(ControllerType.Joystick, xml);
      player.controllers.maps.AddMap(controller, fromXml);
      return true;
    }
    return false;
  }

  public bool HasCustomJoystickMap(FilePrefs prefs, Controller c, string category)
  {
    return prefs.GetString("JOYSTICK_" + JoystickMapper.GetControllerIdentifier(c) + "_" + category, "NONE") != "NONE";
  }

  public static string GetControllerIdentifier(Controller c) => c.hardwareIdentifier;

  /// <summary>
  /// Writes the "NONE" marker rather than deleting the keys, and the loaders treat that marker as
  /// no saved map.
  /// </summary>
  public void ClearSaveKeyboardMaps()
  {
    Singleton<MenuSelections>.Instance.MainPrefs.SetString("PRIMARY_KEY_CharacterController", "NONE");
    Singleton<MenuSelections>.Instance.MainPrefs.SetString("PRIMARY_KEY_MenuController", "NONE");
    Singleton<MenuSelections>.Instance.MainPrefs.SetString("SECONDARY_KEY_CharacterController", "NONE");
    Singleton<MenuSelections>.Instance.MainPrefs.SetString("SECONDARY_KEY_MenuController", "NONE");
  }

  /// <summary>
  /// Resets saved maps only for pads the system player currently holds. Identifiers of pads not
  /// connected keep their saved maps.
  /// </summary>
  public void ClearSaveJoystickMaps()
  {
    foreach (Controller joystick in (IEnumerable<Joystick>) ReInput.players.SystemPlayer.controllers.Joysticks)
    {
      Singleton<MenuSelections>.Instance.MainPrefs.SetString("JOYSTICK_" + JoystickMapper.GetControllerIdentifier(joystick) + "_CharacterController", "NONE");
      Singleton<MenuSelections>.Instance.MainPrefs.SetString("JOYSTICK_" + JoystickMapper.GetControllerIdentifier(joystick) + "_MenuController", "NONE");
    }
  }

  /// <summary>
  /// Holds a saved map's XML together with the action ids known when it was saved.
  /// </summary>
  public class SavedControllerMapData
  {
    public string xml;
    public List<int> knownActionIds;

    public SavedControllerMapData(string xml, List<int> knownActionIds)
    {
      this.xml = xml;
      this.knownActionIds = knownActionIds;
    }

    /// <summary>
    /// Null input gives an empty list. Null entries and entries with null or empty XML are skipped.
    /// </summary>
    public static List<string> GetXmlStringList(List<JoystickMapper.SavedControllerMapData> data)
    {
      List<string> xmlStringList = new List<string>();
      if (data == null)
        return xmlStringList;
      for (int index = 0; index < data.Count; ++index)
      {
        if (data[index] != null && !string.IsNullOrEmpty(data[index].xml))
          xmlStringList.Add(data[index].xml);
      }
      return xmlStringList;
    }
  }

  /// <summary>
  /// Serializable record of which players held which devices. The parameterless constructor leaves
  /// players null, which playerCount reports as 0.
  /// </summary>
  public class ControllerAssignmentSaveInfo
  {
    public JoystickMapper.ControllerAssignmentSaveInfo.PlayerInfo[] players;

    public ControllerAssignmentSaveInfo()
    {
    }

    public ControllerAssignmentSaveInfo(int playerCount)
    {
      this.players = new JoystickMapper.ControllerAssignmentSaveInfo.PlayerInfo[playerCount];
      for (int index = 0; index < playerCount; ++index)
        this.players[index] = new JoystickMapper.ControllerAssignmentSaveInfo.PlayerInfo();
    }

    public int playerCount => this.players != null ? this.players.Length : 0;

    /// <summary>
    /// Linear search by player id. It skips null slots and returns -1 when the id is absent.
    /// </summary>
    public int IndexOfPlayer(int playerId)
    {
      for (int index = 0; index < this.playerCount; ++index)
      {
        if (this.players[index] != null && this.players[index].id == playerId)
          return index;
      }
      return -1;
    }

    public bool ContainsPlayer(int playerId) => this.IndexOfPlayer(playerId) >= 0;

    /// <summary>
    /// One player's devices. A null joysticks array counts as zero, and IndexOfJoystick searches it
    /// the same way IndexOfPlayer does.
    /// </summary>
    public class PlayerInfo
    {
      public int id;
      public bool hasKeyboard;
      public bool hasMouse;
      public JoystickMapper.ControllerAssignmentSaveInfo.JoystickInfo[] joysticks;

      public PlayerInfo()
      {
      }

      public int joystickCount => this.joysticks != null ? this.joysticks.Length : 0;

      public int IndexOfJoystick(int joystickId)
      {
        for (int index = 0; index < this.joystickCount; ++index)
        {
          if (this.joysticks[index] != null && this.joysticks[index].id == joystickId)
            return index;
        }
        return -1;
      }

      public bool ContainsJoystick(int joystickId) => this.IndexOfJoystick(joystickId) >= 0;
    }

    public class JoystickInfo
    {
      public Guid instanceGuid;
      public string hardwareIdentifier;
      public int id;
    }
  }

  /// <summary>
  /// Pairs a joystick with the id it used to have. A null joystick throws ArgumentNullException.
  /// </summary>
  protected class JoystickAssignmentHistoryInfo
  {
    public readonly Joystick joystick;
    public readonly int oldJoystickId;

    public JoystickAssignmentHistoryInfo(Joystick joystick, int oldJoystickId)
    {
      if (joystick == null)
        throw new ArgumentNullException(nameof (joystick));
      this.joystick = joystick;
      this.oldJoystickId = oldJoystickId;
    }
  }
}
