/*
 * Defines the abstract peer-to-peer transport as a Unity singleton that is created on first use
 * and kept across scene loads. Subclasses supply the actual reliable send, disconnect, connect and
 * authentication calls. Initialize must run before any sending, because every message helper
 * writes into the shared 1024-byte scratch buffer that Initialize allocates and then passes that
 * buffer to SendReliable. Incoming data enters through ReceivedReliable, which accepts it only
 * from stations the session knows while joining or joined. The session gets to consume internal
 * messages first, and the public receive events fire for the rest. Disconnects reach listeners
 * through FireOnDisconnect.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using Steamworks;
using Debug = UnityEngine.Debug;

	namespace Brawlout.Multiplayer
{

	public abstract class MultiplayerTransport : MonoBehaviour
	{
		protected const int TMP_BUFFER_SIZE = 1024;

		protected bool _initialized;
		protected byte[] _tmpBuffer;
		protected bool _acceptingConnections;

		public abstract bool SendReliable(ulong stationId, byte[] data, int size);
		public abstract bool Disconnect(ulong stationId);

		private static object _lock = new object();
		#region singleton

		public static MultiplayerTransport Instance
		{
			get
			{
				// Once the registered instance is being destroyed, the getter returns null instead
				// of recreating one, until a new instance runs Awake.
				if (_isDestroying)
				{
					return null;
				}

				// Lookup and creation happen under one lock, and the scene is searched for an
				// existing component before a new GameObject is made.
				lock (_lock)
				{
					if (_instance == null)
					{
						var implementationType = GetImplementationType();
						var instances = FindObjectsOfType<MultiplayerTransport>();

						// When more than one is found, all are destroyed and _instance stays null,
						// so the creation branch below makes a fresh one.
						if (instances.Length > 1)
						{
							// THIS SHOULD NEVER HAPPEN, but just in case something goes wrong, cleanup all instances
							Debug.LogError("[MultiplayerTransport] Something went really wrong - there should never be more than 1 singleton! Destroying all instances...");
							for (int i = 0, count = instances.Length; i < count; i++)
							{
								Destroy(instances[i]);
							}
						}
						else if (instances.Length == 1)
						{
							_instance = instances[0];
							if (implementationType == null)
							{
								_instance = null;
							}
							else if (_instance.GetType() != implementationType)
							{
								Debug.LogError("[MultiplayerTransport] Found an instance but with implementation for a different platform! Destroying it...", _instance.gameObject);
								Destroy(_instance);
								_instance = null;
							}
						}

						if (_instance == null)
						{
							if (implementationType == null)
							{
								Debug.LogError("[MultiplayerTransport] No MultiplayerTransport implementation available on this platform!");
							}
							else
							{
								// AddComponent runs the new component's Awake, which also
								// registers it as _instance. The object is kept across scene
								// loads.
								GameObject go = new GameObject();
								_instance = (MultiplayerTransport)go.AddComponent(implementationType);
								go.name = "MultiplayerTransport";
								DontDestroyOnLoad(go);
							}
						}
					}
					return _instance;
				}
			}
		}

		private static Type GetImplementationType()
		{
			// Every platform gets SteamMultiplayerTransport.
			return typeof(SteamMultiplayerTransport);
		}

		private static MultiplayerTransport _instance;
		private static bool _isDestroying;
		#endregion


		internal event Action<MultiplayerStation> OnDisconnect;
		public event Action<ulong, byte[], int> OnReceivedReliable;
		public event Action<ulong, MultiplayerMessageType, byte[], int> OnReceivedMessageReliable;

		protected MultiplayerTransport() { }

		/// <summary>
		/// Any later component is disabled and destroyed, so only the first registered instance
		/// survives. Clearing _isDestroying lets the Instance getter work again.
		/// </summary>
		private void Awake()
		{
			_isDestroying = false;
			if (_instance == null)
			{
				_instance = this;
			}
			else if (_instance != this)
			{
				enabled = false;
				Destroy(this);
				return;
			}
		}

		/// <summary>
		/// Returns true only when the registered, initialized instance is torn down, which tells
		/// overrides to release their own resources. The scratch buffer is dropped, so Initialize
		/// must run again before sending.
		/// </summary>
		protected virtual bool OnDestroy()
		{
			if (_instance == this)
			{
				_isDestroying = true;
				_instance = null;
				if (_initialized)
				{
					_tmpBuffer = null;
					_initialized = false;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Returns true only for the registered, initialized instance, so overrides know whether to
		/// run their quit cleanup.
		/// </summary>
		protected virtual bool OnApplicationQuit()
		{
			if (_instance == this && _initialized)
			{
				return true;
			}
			return false;
		}
		protected virtual void Update() { }
		public virtual void Initialize()
		{
			_tmpBuffer = new byte[TMP_BUFFER_SIZE];
			_initialized = true;
		}

		internal virtual void StartAcceptingConnections()
		{
			_acceptingConnections = true;
		}

		internal virtual void StopAcceptingConnections()
		{
			_acceptingConnections = false;
		}

		internal abstract void ConnectToStation(MultiplayerStation station);
		internal abstract void SendAuthenticationMessage(ulong stationId);
		
		/// <summary>
		/// Returns null for id 0, before initialization, or when the session is neither joining nor
		/// joined. Otherwise it returns the joined station or, failing that, a station still
		/// waiting to be admitted.
		/// </summary>
		protected virtual MultiplayerStation CanSendReceive(ulong stationId)
		{
			if (stationId == 0)
			{
				return null;
			}
			SessionState state = MultiplayerSession.Instance.State;
			if (_initialized && (state == SessionState.JoiningSession || state == SessionState.SessionJoined))
			{
				MultiplayerStation station = MultiplayerSession.Instance.GetStation(stationId);
				if (station == null)
				{
					station = MultiplayerSession.Instance.GetWaitingStation(stationId);
				}
				return station;
			}
			return null;
		}

		#region send
		/// <summary>
		/// Sends the same bytes to every station except the local one. A single failed send makes
		/// the result false, but the remaining stations are still tried.
		/// </summary>
		public virtual bool SendToAllReliable(byte[] data, int size)
		{
			var stations = MultiplayerSession.Instance.Stations;
			var localStation = MultiplayerSession.Instance.LocalStation;
			bool success = true;
			for (int i = 0, count = stations.Count; i < count; i++)
			{
				var station = stations[i];
				if (station == localStation)
				{
					continue;
				}
				if (!SendReliable(station.Id, data, size))
				{
					success = false;
				}
			}
			return success;
		}

		/// <summary>
		/// The layout is one type byte followed by the optional serialized payload; for example, a
		/// 4-byte payload gives a size of 5. Each call overwrites the shared buffer.
		/// </summary>
		public virtual bool SendMessageReliable(ulong stationId, MultiplayerMessageType messageType, BinarySerializable messageData = null)
		{
			int offset = 0;
			offset += BinarySerializable.Write((byte)messageType, _tmpBuffer, offset);

			if (messageData != null)
			{
				offset += messageData.WriteToBuffer(_tmpBuffer, offset);
			}
			return SendReliable(stationId, _tmpBuffer, offset);
		}

		/// <summary>
		/// Serializes once and sends the same buffer to the first count ids. Any failed send makes
		/// the result false.
		/// </summary>
		public virtual bool SendMessageReliable(ulong[] stations, int count, MultiplayerMessageType messageType, BinarySerializable messageData = null)
		{
			if (stations == null)
			{
				return false;
			}

			int offset = 0;
			offset += BinarySerializable.Write((byte)messageType, _tmpBuffer, offset);

			if (messageData != null)
			{
				offset += messageData.WriteToBuffer(_tmpBuffer, offset);
			}
			bool success = true;
			for (int i = 0; i < count; i++)
			{
				if (!SendReliable(stations[i], _tmpBuffer, offset))
				{
					success = false;
				}
			}
			return success;
		}

		public virtual bool SendMessageReliable(ulong stationId, MultiplayerMessage message)
		{
			// A size of 0 or less from WriteToBuffer counts as failure, and nothing is sent.
			int size = message.WriteToBuffer(_tmpBuffer, 0);
			if (size > 0 && SendReliable(stationId, _tmpBuffer, size))
			{
				return true;
			}
			
			return false;
		}

		public virtual bool SendMessageToAllReliable(MultiplayerMessageType messageType)
		{
			// A message with only a type is the single type byte.
			_tmpBuffer[0] = (byte)messageType;
			return SendToAllReliable(_tmpBuffer, 1);
		}

		public virtual bool SendMessageToAllReliable(MultiplayerMessage message)
		{
			int size = message.WriteToBuffer(_tmpBuffer, 0);
			if (size > 0 && SendToAllReliable(_tmpBuffer, size))
			{
				return true;
			}

			return false;
		}
		#endregion

		#region recv

		protected void ReceivedReliable(ulong stationId, byte[] buffer, int size)
		{
			// An empty input throws; otherwise the first byte is read as the message type.
			if (size <= 0)
			{
				throw new ArgumentOutOfRangeException("size");
			}
			MultiplayerStation station = CanSendReceive(stationId);
			bool handled = false;
			if (station != null)
			{
				MultiplayerMessageType msgType = (MultiplayerMessageType)buffer[0];
				// Type 0 and MAX_VALUE are not valid message types, so such messages are dropped
				// with an error.
				if (msgType == 0 || msgType == MultiplayerMessageType.MAX_VALUE)
				{
					LOG_ERR("Dropped P2P message from " + stationId + " cause invalid message type " + msgType);
					return;
				}
				
				// The session gets the first claim. Only messages it does not handle reach
				// subscribers, first as raw bytes and then with the parsed type.
				handled = MultiplayerSession.Instance.HandleInternalMessageReceived(station, msgType, buffer, size);
				if (!handled)
				{
					OnReceivedReliable.InvokeSafe(stationId, buffer, size);
					if (OnReceivedMessageReliable != null)
					{
						OnReceivedMessageReliable(stationId, msgType, buffer, size);
					}
				}
			}
			else
			{
				LOG_ERR("Dropped P2P message from " + stationId + " cause unknown station!");
			}
		}

		protected void FireOnDisconnect(MultiplayerStation station)
		{
			OnDisconnect.InvokeSafe(station);
		}
		#endregion

		protected virtual bool ShowLog(MultiplayerMessageType msgType)
		{
			// Returns false for Ping, PingResponse and FrameInputs, and true for every other type.
			return msgType != MultiplayerMessageType.Ping && msgType != MultiplayerMessageType.PingResponse
				 && msgType != MultiplayerMessageType.FrameInputs;
		}

		/// <summary>
		/// Calls to this method are compiled in only when the DEBUG_MULTIPLAYER symbol is defined.
		/// </summary>
		[Conditional("DEBUG_MULTIPLAYER")]
		protected void		 LOG(string message)
		{
			PlatformHelper.LOG("[MultiplayerTransport]: " + message);
		}

		protected void LOG_ERR(string message)
		{
			Debug.LogError(message);
		}
	}
}
