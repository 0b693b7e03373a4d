/*
 * Runs one multiplayer session per process as a state machine: initialize, then find, create or
 * join a session, stay joined, and leave. Public calls check the current state, record what was
 * asked and move the state on. Subclasses do the platform work and report back through protected
 * hooks such as OnSessionEntered, OnSessionLeft, OnListSessionsComplete and
 * OnStationAuthenticated. Remote peers start in a waiting list and move to the station list once
 * they connect, and the session counts as joined only when no peer is waiting and a host is known.
 * ResetState sends failures through leaving and then DoResetState, which returns to Initialized,
 * restarts a pending search, or lets Update rejoin a queued session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Brawlout.Multiplayer
{
	public abstract class MultiplayerSession : MonoBehaviour
	{
		#region Constants
		/// <summary>
		/// A remote station that stays P2P-disconnected longer than this while joined makes Update
		/// reset the whole session.
		/// </summary>
		public const float FORCE_DISCONNECT_SECONDS = 20f;
		/// <summary>
		/// A waiting station that has not connected within this many seconds is dropped by Update.
		/// </summary>
		protected const float CONNECT_TIMEOUT = 30f;
		#endregion

		#region Singleton
		/// <summary>
		/// Guards creation of the singleton in Instance so two callers cannot each build one.
		/// </summary>
		private static object _lock = new object();
		#endregion
	
		#region Protected fields
		protected bool _appQuit = false;
		private SessionState _state;
		protected List<MultiplayerStation> _stations;
		protected MultiplayerStation _localStation;
		protected MultiplayerStation _hostStation;
		protected List<MultiplayerStation> _waitingStations;
		/// <summary>
		/// Join handle queued while leaving a joined session; Update calls JoinSession with it once
		/// the state is back at Initialized.
		/// </summary>
		protected string _sessionToJoin;
		protected bool _joinable;
		protected int _maxMembers;
		protected SessionLeftReason _leftReason;
		protected string _leftMessage;
		/// <summary>
		/// Attributes from the last create, join or find call; the joiner checks them in
		/// OnSessionEntered and GetAttribute reads them.
		/// </summary>
		protected SessionAttribute[] _createOrJoinAttributes;
		#endregion
	
		#region Find session private fields
		/// <summary>
		/// Ids of sessions picked by matchmaking; FindSession_ProcessSessions skips them unless the
		/// search asks to include them.
		/// </summary>
		protected List<string> _previouslyJoinedSessions;
		/// <summary>
		/// Callback of the single ListSessions request in flight; null means a new request may
		/// start.
		/// </summary>
		protected Action<ListSessionInfo[]> _currentListSessionsRequest;
		protected SessionSearchFilter[] _findSessionFilters;
		protected int _findSessionMaxMembers;
		protected bool _findPreviouslyJoinedSessions;
		protected Coroutine _tryFindCoroutine;
		/// <summary>
		/// Counts ListSessions calls since the last FindSession; once it reaches
		/// _findSessionsMaxTries, the search creates a session instead.
		/// </summary>
		private int _findSessionsTries;
		private int _findSessionsMaxTries;
		/// <summary>
		/// Realtime when the search started; zero means no search is running, and IsFindingSession
		/// relies on that.
		/// </summary>
		protected float _startedFindingSessionsAt = 0;
		/// <summary>
		/// Start time of the latest ListSessions call, used to space retries about one second
		/// apart.
		/// </summary>
		private float _startedLastFindAt = 0;
		/// <summary>
		/// Reused buffer for the candidates of one list result, so each pass does not allocate.
		/// </summary>
		private List<ListSessionInfo> _joinableSessionsList;
		#endregion

		#region Session instance
		private static MultiplayerSession _instance;
		/// <summary>
		/// Set once the live instance is destroyed, so Instance returns null afterwards instead of
		/// building a new object; Awake clears it again.
		/// </summary>
		private static bool _isDestroying = false;
		private static System.Type GetImplementationType()
		{
			return typeof(SteamMultiplayerSession);
		}
		public static MultiplayerSession Instance
		{
			get
			{
				if (_isDestroying)
				{
					return null;
				}
				lock (_lock)
				{
					// Reuses an instance already in the scene when exactly one of the right type
					// exists; otherwise a fresh GameObject is made below.
					if (_instance == null)
					{
						System.Type implementationType = MultiplayerSession.GetImplementationType();
						MultiplayerSession[] allInstances = UnityEngine.Object.FindObjectsOfType<MultiplayerSession>();
						// With duplicates present, all of them are destroyed and _instance stays
						// null, so the code below builds a new one.
						if (allInstances.Length > 1)
						{
							Debug.LogError("[MultiplayerSession] Something went really wrong - there should never be more than 1 singleton! Destroying all instances...");
							for (int i = 0, allInstancesLength = allInstances.Length; i < allInstancesLength; i++)
							{
								MultiplayerSession instance = allInstances[i];
								UnityEngine.Object.Destroy(instance);
							}
						}
						else if (allInstances.Length == 1)
						{
							MultiplayerSession._instance = allInstances[0];
							if (implementationType == null)
							{
								MultiplayerSession._instance = null;
							}
							else if (MultiplayerSession._instance.GetType() != implementationType)
							{
								Debug.LogError("[MultiplayerSession] Found an instance but with implementation for a different platform! Destroying it...", MultiplayerSession._instance.gameObject);
								UnityEngine.Object.Destroy(MultiplayerSession._instance);
								MultiplayerSession._instance = null;
							}
						}
						if (MultiplayerSession._instance == null)
						{
							if (implementationType == null)
							{
								Debug.LogError("[MultiplayerSession] No MultiplayerSession implementation available on this platform!");
							}
							else
							{
								GameObject singleton = new GameObject();
								MultiplayerSession._instance = (MultiplayerSession)singleton.AddComponent(implementationType);
								singleton.name = "MultiplayerSession";
								// Keeps the session alive across scene loads.
								DontDestroyOnLoad(singleton);
							}
						}
					}

					return MultiplayerSession._instance;
				}
			}
		}
		#endregion

		#region Public events
		public event Action<SessionState, SessionState> OnStateChanged;
		public event Action<MultiplayerStation> OnStationJoined;
		public event Action<MultiplayerStation> OnStationLeft;
		public event Action<MultiplayerStation> OnHostChanged;
		public event Action<MultiplayerStation> OnStationTryToJoin;
		public event Action<MultiplayerStation> OnStationFailedToJoin;
		#endregion

		#region Public properties
		public SessionState State
		{
			get
			{
				return _state;
			}
			protected set
			{
				// Setting the same state again raises no event.
				if (value != _state)
				{
					if (value > SessionState.NotInitialized)
					{
						SessionState tmpState = _state;
						// The new state is stored before the event fires, so handlers that read
						// State see the new value.
						_state = value;
						// A throwing handler is only logged, so the state change itself always
						// stands.
						try { OnStateChanged.InvokeSafe(tmpState, _state); }
						catch (Exception e) { LOG_ERR(e.StackTrace); } 
						
					}
					else
					{
						LOG_ERR("Can't change state to NotInitialized!");
					}
				}
			}
		}
		public ReadOnlyCollection<MultiplayerStation> Stations { get; private set; }
		public ReadOnlyCollection<MultiplayerStation> WaitingStations { get; private set; }
		public MultiplayerStation HostStation
		{
			get
			{
				return _hostStation;
			}
			protected set
			{
				if (value != _hostStation)
				{
					MultiplayerStation oldHost = _hostStation;
					_hostStation = value;
					// OnHostChanged fires only when one host replaces another; setting the first
					// host or clearing it raises nothing.
					if (oldHost != null && _hostStation != null)
					{
						OnHostChanged.InvokeSafe(_hostStation);
					}
				}
			}
		}
		public MultiplayerStation LocalStation { get { return _localStation; } }
        public string SessionId { get; private set; }
		/// <summary>
		/// -1 when no station has reported a round-trip time; see UpdateMaxPing.
		/// </summary>
		public int MaxPing { get; internal set; }
		public bool Joinable { get { return _joinable; } }
		public SessionLeftReason LeftReason { get { return _leftReason; } }
		public string LeftErrorMessage { get { return _leftMessage; } }
		public bool IsFindingSession { get { return _startedFindingSessionsAt > 0; } }
		public virtual bool PreserveSessionForFindSession { get { return true; } }
		#endregion

		#region MonoBehaviour methods
		private void Awake()
		{
			_isDestroying = false;
			// A second component added to any object disables and destroys itself, so only the
			// first one stays the singleton.
			if (MultiplayerSession._instance == null)
			{
				MultiplayerSession._instance = this;
				_state = SessionState.NotInitialized;
			}
			else if (_instance != this)
			{
				enabled = false;
				Destroy(this);
				return;
			}
		}
		/// <summary>
		/// Returns true only when this was the live instance and had been initialized, which tells
		/// overriding subclasses the event handlers were removed.
		/// </summary>
		protected virtual bool OnDestroy()
		{
			if (_instance == this)
			{
				_isDestroying = true;
				_instance = null;
				// Handlers are subscribed only in Initialize, so they are removed only when the
				// state shows Initialize ran.
				if (_state > SessionState.NotInitialized)
				{
					if (Singleton<MenuSelections>.Instance)
					{
						Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged -= OnMainPlayerDataChanged;
					}

					if (MultiplayerTransport.Instance)
					{
						MultiplayerTransport.Instance.OnDisconnect -= MultiplayerTransport_OnDisconnect;
					}
					return true;
				}
			}
			return false;
		}
		protected virtual bool OnApplicationQuit()
		{
			if (_instance == this)
			{
				// Leaves an active session on quit; ResetState does nothing while _appQuit is set.
				if (_state > SessionState.Initialized)
				{
					Reinitialize(SessionLeftReason.NoReason, string.Empty);
					return true;
				}
			}
			return false;
		}
		protected virtual void Update()
		{
			switch (_state)
			{
			case SessionState.Initialized:
				// Second half of switching sessions: JoinSession from SessionJoined queues the
				// handle and leaves, and after the reset lands here the queued join runs.
				if (!string.IsNullOrEmpty(_sessionToJoin))
				{
					JoinSession(_sessionToJoin, _createOrJoinAttributes);
				}
				break;
			case SessionState.SessionJoined:
				for (int i = 0, checkStationsCount = _stations.Count; i < checkStationsCount; i++)
				{
					MultiplayerStation station = _stations[i];
					// p2pDisconnectTime is set by MultiplayerTransport_OnDisconnect; for example,
					// a drop at 100 s makes the session reset on the first frame after 120 s.
					if (station != _localStation && station.p2pDisconnectTime > 0)
					{
						float diff = Time.realtimeSinceStartup - station.p2pDisconnectTime;
						if (diff > FORCE_DISCONNECT_SECONDS)
						{
							// One lost peer ends the whole session; the break stops the scan
							// because the lists are about to be reset.
							ResetState(SessionLeftReason.P2PConnectionLost);
							break;
						}
					}
				}
				break;
			}

			if (_state > SessionState.Initialized)
			{
				float currentTime = Time.realtimeSinceStartup;
				// Walks backwards because RemoveWaitingStation removes items from this same list.
				for (int i = _waitingStations.Count - 1; i >= 0; i--)
				{
					MultiplayerStation station = _waitingStations[i];
					if (station.waitingToConnectTime > 0 && currentTime - station.waitingToConnectTime > CONNECT_TIMEOUT)
					{
						// While joining, removing a waiting station already resets the session, so
						// no further stations are checked.
						if (_state == SessionState.JoiningSession)
						{
							RemoveWaitingStation(station);
							break;
						}
						else
						{
							RemoveWaitingStation(station);
						}
					}
				}
			}
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Must run before any other session call, because the lists and the event subscriptions
		/// exist only after it; the state stays Initializing until DoResetState finds a local
		/// player id.
		/// </summary>
		public virtual void Initialize()
		{
			State = SessionState.Initializing;
			
			_stations = new List<MultiplayerStation>(8);
			// The read-only wrappers are views of the lists, so later Clear and Add calls show
			// through them.
			Stations = new ReadOnlyCollection<MultiplayerStation>(_stations);

			_waitingStations = new List<MultiplayerStation>(8);
			WaitingStations = new ReadOnlyCollection<MultiplayerStation>(_waitingStations);

			_previouslyJoinedSessions = new List<string>(20);
			_joinableSessionsList = new List<ListSessionInfo>(20);

			Singleton<MenuSelections>.Instance.OnMainPlayerDataChanged += OnMainPlayerDataChanged;
			MultiplayerTransport.Instance.OnDisconnect += MultiplayerTransport_OnDisconnect;
		}
		protected virtual ulong GetLocalStationId()
		{
			if (Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
			{
				return Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID;
			}
			Debug.LogError("Warning: GetLocalStationId called but MainPlayerSetup is not set");
			// Zero means no local player; DoResetState then stays in Initializing, and the station
			// lookups reject zero as an id.
			return 0;
		}
		protected virtual string GetLocalStationName()
		{
			if (Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
			{
				return Singleton<MenuSelections>.Instance.MainPlayerSetup.PlayerName;
			}
			Debug.LogError("Warning: GetLocalStationName called but MainPlayerSetup is not set");
			return string.Empty;
		}
		protected virtual void DoResetState()
		{
			MultiplayerTransport.Instance.StopAcceptingConnections();
            SessionId = null;
			MaxPing = -1;
			// Lists are emptied here rather than in LeaveSession, because leaving only disconnects
			// peers and the subclass later reports the finished leave through OnSessionLeft.
			_stations.Clear();
			_waitingStations.Clear();
			_joinable = false;
			_maxMembers = 0;
			// Clearing the host raises no OnHostChanged, because the new value is null.
			HostStation = null;
			_currentListSessionsRequest = null;

			StopTryFindCoroutine();
			ulong localStationId = GetLocalStationId();
			if (localStationId > 0)
			{
				// The local station is rebuilt on each reset, so a changed player id or name takes
				// effect.
				_localStation = new MultiplayerStation(localStationId, GetLocalStationName());
				// A search still running is resumed after a reset, unless the search itself failed
				// or a queued join must take priority.
				if (IsFindingSession && _leftReason != SessionLeftReason.FindSessionError && string.IsNullOrEmpty(_sessionToJoin))
				{
					State = SessionState.FindingSession;
					_leftReason = SessionLeftReason.NoReason;
					FindSession(_findSessionFilters, _createOrJoinAttributes, _findSessionMaxMembers, _findPreviouslyJoinedSessions);
				}
				else
				{
					State = SessionState.Initialized;
					_leftReason = SessionLeftReason.NoReason;
					_startedFindingSessionsAt = 0;
					_findPreviouslyJoinedSessions = false;
					_findSessionFilters = null;
					// Attributes are kept while a join is queued, because Update passes them to
					// JoinSession.
					if (string.IsNullOrEmpty(_sessionToJoin))
					{
						_createOrJoinAttributes = null;
					}
					_findSessionMaxMembers = 0;
				}
			}
			else
			{
				State = SessionState.Initializing;
				_localStation = null;
				_leftReason = SessionLeftReason.NoReason;
			}
		}
		#endregion

		#region Public methods
		public virtual bool CreateSession(SessionVisibility visibility, int maxMembers, SessionAttribute[] attributes)
		{
			if (CheckStates(SessionState.Initialized, SessionState.FindingSession))
			{
				// Limit of 8 members; 9 or more is refused, smaller values are taken as given.
				if (maxMembers > 8)
				{
					LOG_ERR("Can't create a session with more than " + 8 + " players!");
					return false;
				}
				_maxMembers = maxMembers;
				_joinable = true;
				_createOrJoinAttributes = attributes;
				// The base class only validates and records the request; a successful call means
				// the state is now CreatingSession.
				State = SessionState.CreatingSession;
				return true;
			}
			return false;
		}
		public virtual bool JoinSession(string joinHandle, SessionAttribute[] attributes)
		{
			if (CheckStates(SessionState.Initialized, SessionState.SessionJoined, SessionState.FindingSession))
			{
				_createOrJoinAttributes = attributes;
				if (_state == SessionState.Initialized ||
					_state == SessionState.FindingSession)
				{
					_sessionToJoin = null;
					State = SessionState.JoiningSession;
				}
				else
				{
					_sessionToJoin = joinHandle;
					LeaveSession();
				}
				return true;
			}
			return false;
		}
		protected virtual bool LeaveSession()
		{
			if (State > SessionState.Initializing)
			{
				// At Initialized there is no session to leave, so the call succeeds without doing
				// anything.
				if (State > SessionState.Initialized)
				{
					State = SessionState.LeavingSession;
					// Only disconnects remote peers here; the lists are cleared when the reset
					// completes.
					for (int i = 0, waitingStationsCount = _waitingStations.Count; i < waitingStationsCount; i++)
					{
						MultiplayerStation station = _waitingStations[i];
						if (station != _localStation)
						{
							MultiplayerTransport.Instance.Disconnect(station.Id);
						}
					}
					for (int i = 0, stationsCount = _stations.Count; i < stationsCount; i++)
					{
						MultiplayerStation station = _stations[i];
						if (station != _localStation)
						{
							MultiplayerTransport.Instance.Disconnect(station.Id);
						}
					}
					HostStation = null;
				}
				return true;
			}
			LOG_ERR("Invalid state found " + State + " when calling LeaveSession()");
			return false;
		}
		public virtual bool SetSessionVisibility(SessionVisibility visibility)
		{
			if (CheckState(SessionState.SessionJoined))
			{
				// The base class only checks that the local player is host; the returned true is
				// the go-ahead for an override.
				if (_localStation == _hostStation)
				{
					return true;
				}
				else
				{
					LOG_ERR("Only session host can change visibility!");
				}
			}
			return false;
		}
		public virtual bool SetSessionJoinability(bool joinable)
		{
			if (CheckState(SessionState.SessionJoined))
			{
				// Only the host may change joinability, and that requires a host to be known.
				if (_hostStation == null)
				{
					LOG_ERR("No host!");
					return false;
				}
				else if (_hostStation != _localStation)
				{
					LOG_ERR("Not host!");
					return false;
				}

				_joinable = joinable;
				return true;
			}
			return false;
		}
		public virtual bool ListSessions(SessionSearchFilter[] filters, Action<ListSessionInfo[]> callback)
		{
			// Only one list request may be in flight; OnListSessionsComplete clears it before
			// invoking the callback, so the callback may start the next one.
			if (_currentListSessionsRequest == null)
			{
				if (CheckStates(SessionState.Initialized, SessionState.FindingSession))
				{
					_currentListSessionsRequest = callback;
					// Also counts as a find attempt, which drives the retry limit in
					// FindSession_SessionNotFound.
					_startedLastFindAt = Time.realtimeSinceStartup;
					_findSessionsTries++;
					return true;
				}
			}
			else
			{
				LOG_ERR("Already have a ListSessions request active!");
			}
			return false;
		}
		public virtual bool FindSession(SessionSearchFilter[] filters, SessionAttribute[] createAttributes, int maxMembers, bool findPreviouslyJoinedSessions = false)
		{
			if (CheckStates(SessionState.Initialized, SessionState.FindingSession))
			{
				if (State == SessionState.Initialized)
				{
					State = SessionState.FindingSession;
				}
				// Calling this again during a search restarts it with new parameters and a fresh
				// try count.
				_startedFindingSessionsAt = Time.realtimeSinceStartup;
				_findSessionFilters = filters;
				_createOrJoinAttributes = createAttributes;
				_findSessionMaxMembers = maxMembers;
				_findPreviouslyJoinedSessions = findPreviouslyJoinedSessions;

				_findSessionsTries = 0;
				// Random.Range with ints excludes the upper bound, so each search lists between 5
				// and 10 times before creating its own session.
				_findSessionsMaxTries = UnityEngine.Random.Range(5, 11);

				StopTryFindCoroutine();
				// The first list starts after a random delay of up to one second, which spreads
				// out players who start searching together.
				_tryFindCoroutine = StartCoroutine(FindSession_TryFind(UnityEngine.Random.Range(0f, 1f)));
				return true;
			}
			return false;
		}
		public virtual void StopFindSession(bool resetState, SessionLeftReason reason = SessionLeftReason.NoReason, string error = null)
		{
			// Cleared first so DoResetState, reached through ResetState, does not resume the
			// search.
			_startedFindingSessionsAt = 0;
			if (resetState && State > SessionState.Initialized)
			{
				if (reason == SessionLeftReason.Error)
				{
                    // A plain Error becomes FindSessionError, which also keeps DoResetState from
                    // restarting the search.
                    reason = SessionLeftReason.FindSessionError;
				}
				ResetState(reason, error);
			}
		}
		public virtual bool ShowInviteFriends()
		{
			if (CheckState(SessionState.SessionJoined) && _localStation == _hostStation)
			{
				return true;
			}
			return false;
		}
		#endregion

		#region Protected methods
		internal virtual void SendConnectMessage(MultiplayerStation station)
		{
			// Refuses the peer only when the local player hosts a session that is not joinable;
			// the receiver then resets with NotJoinable.
			bool canConnect = _localStation != _hostStation || _joinable;
			MultiplayerTransport.Instance.SendMessageReliable(station.Id, new ConnectMessage(_localStation.Id, !canConnect, SessionLeftReason.NotJoinable));
		}
		protected virtual bool AreStationsWaiting()
		{
			return _waitingStations.Count > 0;
		}
		protected virtual void OnSessionEntered(string sessionId, ulong hostStationId, List<MultiplayerStation> stationsInSession)
		{
			SessionId = sessionId;
			// The local station joins the list directly, while each remote member waits in the
			// waiting list until its connection is authenticated.
			for (int i = 0, stationsInSessionCount = stationsInSession.Count; i < stationsInSessionCount; i++)
			{
				MultiplayerStation station = stationsInSession[i];
				if (station.Id == hostStationId)
				{
					HostStation = station;
				}
				if (station == _localStation)
				{
					AddStation(station);
					int failedAttributeIdx;
					// Only a joiner checks attributes; on failure the name of the failing
					// attribute becomes the leave message.
					if (_state == SessionState.JoiningSession && !CheckSessionAttributes(_createOrJoinAttributes, out failedAttributeIdx))
					{
						ResetState(SessionLeftReason.AttributeCheckFailed, _createOrJoinAttributes[failedAttributeIdx].name);
						// Returns at once, so the remaining members are not processed for a
						// session that is being left.
						return;
					}
				}
				else
				{
					AddWaitingStation(station, false);
				}
			}
			// With no remote members, the session counts as joined right away, provided a host was
			// found.
			TrySetStateToSessionJoined();
		}
		protected virtual void OnSessionLeft()
		{
			DoResetState();
		}
		/// <param name="message">The message to log.</param>
		[Conditional("DEBUG_MULTIPLAYER")]
		protected void LOG(string message)
		{
			// Calls are removed entirely unless the DEBUG_MULTIPLAYER symbol is defined, so
			// arguments are not even built otherwise.
			PlatformHelper.LOG("[MultiplayerSession]: " + message);
		}
		protected void LOG_ERR(string message)
		{
			Debug.LogError(message);
		}
		internal bool CheckState(SessionState stateToCheck)
		{
			if (_state == stateToCheck)
			{
				return true;
			}
			// State checks double as precondition logging: each refused call leaves an error in
			// the log.
			LOG_ERR("Invalid state found " + _state + ". Expected state " + stateToCheck);
			return false;
		}
		internal bool CheckStates(SessionState state1, SessionState state2)
		{
			if (_state == state1 || _state == state2)
			{
				return true;
			}
			LOG_ERR("Invalid state found " + _state + ". Expected state " + state1 + " or " + state2);
			return false;
		}
		internal bool CheckStates(SessionState state1, SessionState state2, SessionState state3)
		{
			if (_state == state1 || _state == state2 || _state == state3)
			{
				return true;
			}
			LOG_ERR("Invalid state found " + _state + ". Expected state " + state1 + " or " + state2 + " or " + state3);
			return false;
		}
		public MultiplayerStation GetStation(ulong stationId)
		{
			if (stationId == 0)
			{
				// Zero is the id reserved for no player, so it is rejected rather than searched
				// for.
				throw new ArgumentOutOfRangeException("stationId");
			}
			for (int i = 0, stationsCount = _stations.Count; i < stationsCount; i++)
			{
				MultiplayerStation station = _stations[i];
				if (station.Id == stationId)
				{
					return station;
				}
			}
			return null;
		}
		internal MultiplayerStation GetWaitingStation(ulong stationId)
		{
			if (stationId == 0)
			{
				throw new ArgumentOutOfRangeException("stationId");
			}
			for (int i = 0, waitingStationsCount = _waitingStations.Count; i < waitingStationsCount; i++)
			{
				MultiplayerStation station = _waitingStations[i];
				if (station.Id == stationId)
				{
					return station;
				}
			}
			return null;
		}
		internal MultiplayerStation GetWaitingStationByRoomMemberId(ushort roomMemeberID)
		{
			if (roomMemeberID == 0)
			{
				throw new ArgumentOutOfRangeException("roomMemeberID");
			}
			for (int i = 0, waitingStationsCount = _waitingStations.Count; i < waitingStationsCount; i++)
			{
				MultiplayerStation station = _waitingStations[i];
				if (station.RoomMemberId == roomMemeberID)
				{
					return station;
				}
			}
			return null;
		}
		protected void ResetState(SessionLeftReason reason, string errorMessage = "")
		{
			if (_appQuit)
			{
				return;
			}
			if (State == SessionState.NotInitialized)
			{
				Debug.LogError("Not initialized!");
				return;
			}
			// Reason and message are stored before leaving, so DoResetState and the LeftReason and
			// LeftErrorMessage readers see them.
			_leftReason = reason;
			_leftMessage = errorMessage;
			// Inside a session the reset is two-step: leave now and reset in DoResetState later;
			// otherwise the reset runs at once.
			if (State > SessionState.Initialized)
			{
				LeaveSession();
			}
			else
			{
				DoResetState();
			}
		}
		public void Reinitialize(SessionLeftReason reason = SessionLeftReason.NoReason, string error = "", bool stopFindingSession = true)
		{
			// During a search the search is stopped as well unless the caller asks to keep it, in
			// which case DoResetState resumes it.
			if (IsFindingSession && stopFindingSession)
			{
				StopFindSession(true, reason, error);
			}
			else
			{
				ResetState(reason, error);
			}
		}
		private bool AddStation(MultiplayerStation station)
		{
			if (station.Id == 0)
			{
				LOG_ERR("Invalid station Id!");
				return false;
			}
			if (CheckStates(SessionState.CreatingSession, SessionState.JoiningSession, SessionState.SessionJoined))
			{
				if (GetStation(station.Id) == null)
				{
					if (station == _localStation)
					{
						// Adding the local station opens the transport to incoming peers.
						MultiplayerTransport.Instance.StartAcceptingConnections();
					}

					station.isWaitingToConnect = false;
					_stations.Add(station);

					//If it is not local station and we already joined, than this is a new station for our session
					if (State == SessionState.SessionJoined && station != _localStation)
					{
						try { OnStationJoined.InvokeSafe(station); }
						catch (Exception e) { LOG_ERR(e.StackTrace); }
					}
					return true;
				}
				LOG_ERR("Station with id " + station.Id + " already exists!");
			}
			return false;
		}
		protected bool RemoveStation(MultiplayerStation station)
		{
			// Remove must succeed first, so an unknown station causes no disconnect and no event.
			if (CheckStates(SessionState.JoiningSession, SessionState.SessionJoined) && _stations.Remove(station))
			{
				MultiplayerTransport.Instance.Disconnect(station.Id);
				if (State == SessionState.SessionJoined)
				{
					try { OnStationLeft.InvokeSafe(station); }
					catch (Exception e) { LOG_ERR(e.Message + e.StackTrace); }
				}
				return true;
			}
			return false;
		}
		protected bool AddWaitingStation(MultiplayerStation station, bool startConnectingStation)
		{
			if (station.Id == 0)
			{
				LOG_ERR("Invalid station Id!");
				return false;
			}
			if (CheckStates(SessionState.JoiningSession, SessionState.SessionJoined))
			{
				// Duplicates are checked only against the waiting list, not against connected
				// stations.
				if (GetWaitingStation(station.Id) == null)
				{
					station.isWaitingToConnect = true;
					_waitingStations.Add(station);
					// OnSessionEntered passes false, which leaves the connection to be started by
					// the other side or by the transport.
					if (startConnectingStation)
					{
						MultiplayerTransport.Instance.ConnectToStation(station);
					}
					try { OnStationTryToJoin.InvokeSafe(station); }
					catch (Exception e) { LOG_ERR(e.StackTrace); }
					return true;
				}
				LOG_ERR("Station with id " + station.Id + " already exists!");
			}
			return false;
		}
		protected bool RemoveWaitingStation(MultiplayerStation station)
		{
			if (CheckStates(SessionState.JoiningSession, SessionState.SessionJoined) && _waitingStations.Remove(station))
			{
				station.isWaitingToConnect = false;
				MultiplayerTransport.Instance.Disconnect(station.Id);
				// While joining, losing any waiting peer aborts the join; once joined, only that
				// peer is dropped and reported.
				if (_state == SessionState.JoiningSession)
				{
					ResetState(SessionLeftReason.P2PConnectionLost);
				}
				else
				{
					try { OnStationFailedToJoin.InvokeSafe(station); }
					catch (Exception e) { LOG_ERR(e.StackTrace); }
				}
				return true;
			}
			return false;
		}
		protected bool MoveWaitingStationToStations(MultiplayerStation station)
		{
			// The station leaves the waiting list before AddStation clears its waiting flag.
			if (CheckStates(SessionState.JoiningSession, SessionState.SessionJoined) && _waitingStations.Remove(station))
			{
				return AddStation(station);
			}
			return false;
		}
		internal bool HandleInternalMessageReceived(MultiplayerStation station, MultiplayerMessageType msgType, byte[] buffer, int size)
		{
			// Returns true for message types handled here and false for any other type, which the
			// caller must handle itself.
			switch (msgType)
			{
				case MultiplayerMessageType.ConnectForAuth:
				{
					ConnectMessage msg = new ConnectMessage();
					msg.ReadFromBuffer(buffer, 0);
					if (!msg.ShouldLeave)
					{
						MultiplayerTransport.Instance.SendAuthenticationMessage(station.Id);
					}
					else
					{
						// The peer refused the connection, so the session resets with the reason
						// the peer sent.
						ResetState(msg.Reason);
					}
					return true;
				}
				case MultiplayerMessageType.LeaveSession:
				{
					LeaveSessionMessage msg = new LeaveSessionMessage();
					msg.ReadFromBuffer(buffer, 0);
					ResetState(msg.Reason);
					return true;
				}
				case MultiplayerMessageType.Authenticate:
				{
					// Authentication is accepted only from stations still waiting; the subclass
					// checks it in AuthenticateWaitingStation.
					if (station.isWaitingToConnect)
					{
						AuthenticateWaitingStation(station, buffer, size);
					}
					else
					{
						LOG_ERR("Dropped Authenticate message from " + station.Name + " cause station is not waiting to connect!");
					}
					return true;
				}
				case MultiplayerMessageType.AuthenticateResponse:
				{
					AuthenticationResponseMessage msg = new AuthenticationResponseMessage();
					msg.ReadFromBuffer(buffer, 0);
					if (msg.Success)
					{
						OnStationConnect(station);
					}
					else
					{
						ResetState(SessionLeftReason.NotAuthenticated);
					}
					return true;
				}
				case MultiplayerMessageType.Ping:
				{
					MultiplayerTransport.Instance.SendMessageReliable(station.Id, MultiplayerMessageType.PingResponse, null);
					return true;
				}
				case MultiplayerMessageType.PingResponse:
				{
					station.lastPingResponseTime = Time.realtimeSinceStartup;
					// Each ping reply recomputes MaxPing across all stations.
					UpdateMaxPing();
					return true;
				}
			}
			return false;
		}
		protected void TrySetStateToSessionJoined()
		{
			switch (State)
			{
				case SessionState.CreatingSession:
				{
					// A creator moves to joined once no peer is waiting and its host is set;
					// otherwise OnStationConnect retries later.
					if (!AreStationsWaiting() && _hostStation != null)
					{
						State = SessionState.SessionJoined;
					}
					break;
				}
				case SessionState.JoiningSession:
				{
					if (!AreStationsWaiting())
					{
						// When every peer is connected but no host is known, the join cannot
						// finish and is aborted.
						if (_hostStation != null)
						{
							State = SessionState.SessionJoined;
						}
						else
						{
							LOG_ERR("We can't join session, don't have a host yet!");
							ResetState(SessionLeftReason.Error);
						}
					}
					break;
				}
			}
		}
		protected void OnStationConnect(MultiplayerStation station)
		{
			if (CheckStates(SessionState.JoiningSession, SessionState.SessionJoined))
			{
				// For example, joining a three-player session leaves two stations waiting; the
				// first connect leaves one, so the state stays JoiningSession, and the second
				// empties the list and moves to SessionJoined.
				if (MoveWaitingStationToStations(station))
				{
					TrySetStateToSessionJoined();
				}
			}
		}
		protected void OnStationAuthenticated(MultiplayerStation station, bool success)
		{
			// The response goes out before any removal, so the peer learns the outcome before
			// RemoveWaitingStation disconnects it.
			MultiplayerTransport.Instance.SendMessageReliable(station.Id, new AuthenticationResponseMessage(success));
			if (success)
			{
				OnStationConnect(station);
			}
			else
			{
				if (station.isWaitingToConnect)
				{
					RemoveWaitingStation(station);
				}
			}
		}
		public abstract void AuthenticateWaitingStation(MultiplayerStation station, byte[] buffer, int size);
		protected void UpdateMaxPing()
		{
			// Starts at -1 so no stations yields -1; the local station's Rtt is included too, so
			// Rtts of 40 and 85 give 85.
			int maxPing = -1;
			for (int i = 0, stationsCount = _stations.Count; i < stationsCount; i++)
			{
				int stationPing = _stations[i].Rtt;
				if (stationPing > maxPing)
				{
					maxPing = stationPing;
				}
			}
			MaxPing = maxPing;
		}
		public SessionAttribute GetAttribute(string name)
		{
			if (_createOrJoinAttributes != null)
			{
				for (int i = 0, attCount = _createOrJoinAttributes.Length; i < attCount; i++)
				{
					SessionAttribute att = _createOrJoinAttributes[i];
					if (att.name == name)
					{
						return att;
					}
				}
			}
			// Returns the first attribute with a matching name, or the default value when none
			// matches or no attributes are set.
			return default(SessionAttribute);
		}
		protected abstract bool CheckSessionAttributes(SessionAttribute[] attributes, out int failedAttributeIdx);
		protected void OnListSessionsComplete(ListSessionInfo[] sessions)
		{
			if (_state == SessionState.FindingSession)
			{
				if (_currentListSessionsRequest != null)
				{
					// Cleared before invoking, so the callback can call ListSessions again.
					Action<ListSessionInfo[]> request = _currentListSessionsRequest;
					_currentListSessionsRequest = null;
					request.InvokeSafe(sessions);
				}
				else
				{
					LOG_ERR("Received OnListSessionsComplete but no request asked for it!");
				}
			}
		}
		private void StopTryFindCoroutine()
		{
			if (_tryFindCoroutine != null)
			{
				StopCoroutine(_tryFindCoroutine);
				_tryFindCoroutine = null;
			}
		}
		private System.Collections.IEnumerator FindSession_TryFind(float delaySeconds)
		{
			if (delaySeconds > 0)
			{
				yield return new WaitForSecondsRealtime(delaySeconds);
			}
			// The search may have been stopped or replaced during the delay; then the search ends
			// with FindSessionError.
			if (CheckState(SessionState.FindingSession) && _findSessionFilters != null)
			{
				ListSessions(_findSessionFilters, FindSession_ProcessSessions);
			}
			else
			{
                StopFindSession(true, SessionLeftReason.FindSessionError, null);
			}
		}
		private void FindSession_ProcessSessions(ListSessionInfo[] sessions)
		{
			_joinableSessionsList.Clear();
			if (sessions != null)
			{
				for (int i = 0, sessionsLength = sessions.Length; i < sessionsLength; i++)
				{
					ListSessionInfo session = sessions[i];
					if (string.IsNullOrEmpty(session.id))
					{
						LOG_ERR("Session without id found in sessions list!");
						continue;
					}
					// A maxMembers of 0 means no limit; otherwise, for example, 4 members out of 4
					// skips the session.
					if (session.maxMembers > 0 && session.members >= session.maxMembers)
					{
						continue;
					}
					if (!_findPreviouslyJoinedSessions && _previouslyJoinedSessions.Contains(session.id))
					{
						continue;
					}
					_joinableSessionsList.Add(session);
				}
			}

			if (_joinableSessionsList.Count > 0)
			{
				// A random pick among the open sessions, so searchers spread across them.
				FindSession_SessionFound(_joinableSessionsList[UnityEngine.Random.Range(0, _joinableSessionsList.Count)]);
			}
			else
			{
				FindSession_SessionNotFound();
			}
		}
		private void FindSession_SessionFound(ListSessionInfo session)
		{
			// Recorded before joining, so if this join fails the next search skips this session.
			_previouslyJoinedSessions.Add(session.id);
			JoinSession(session.joinHandle, _createOrJoinAttributes);
		}
		private void FindSession_SessionNotFound()
		{
			if (_findSessionsTries < _findSessionsMaxTries)
			{
				StopTryFindCoroutine();
				// Spaces list calls one second apart: a call started 0.3 s ago gives a 0.7 s wait,
				// and a call that took over a second gives a negative delay and no wait.
				float delay = 1f - (Time.realtimeSinceStartup - _startedLastFindAt);
				_tryFindCoroutine = StartCoroutine(FindSession_TryFind(delay));
			}
			else
			{
				// Retries are used up, so the search falls back to hosting a public session with
				// the same size and attributes.
				CreateSession(SessionVisibility.Public, _findSessionMaxMembers, _createOrJoinAttributes);
			}
		}
		public void ClearPreviouslyJoinedSessions()
		{
			if (_previouslyJoinedSessions != null)
			{
				_previouslyJoinedSessions.Clear();
			}
		}
		protected virtual void OnMainPlayerDataChanged(PlayerSetup pSetup)
		{
			// The reset rebuilds the local station from the new player data.
			ResetState(SessionLeftReason.NoReason);
		}
		private void MultiplayerTransport_OnDisconnect(MultiplayerStation station)
		{
			if (State == SessionState.JoiningSession)
			{
				LOG_ERR("Failed to connect to " + station.Name);
				ResetState(SessionLeftReason.P2PConnectionLost);
			}
			else if (State == SessionState.SessionJoined)
			{
				// Only marks the time; Update resets the session if the peer stays gone longer
				// than FORCE_DISCONNECT_SECONDS.
				station.p2pDisconnectTime = Time.realtimeSinceStartup;
			}
			else
			{
				LOG_ERR("Invalid state!");
			}
		}
		#endregion
	}
}
