/*
 * Static client for a WebSocket service. Send queues requests, and a background sender thread
 * moves them onto the connection, recording each non-ping request as pending under its requestId.
 * Incoming messages come back through OnMessageReceived, which matches responses to pending
 * requests and completes them. When the service URL does not start with "wss", the first message
 * received is taken as the server public key: a key exchange request goes out, later traffic is
 * decrypted with AESWrapper, and authentication follows the exchange. A successful
 * AuthenticationResponse marks the service available. Initialize must run first, because Platform,
 * the queue, the wait handle and the connection are all created there.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using WebSocket4Net;

namespace BeldeTec.Core
{
	public class BeldeTecApi
	{

		public const float ReplayDownloadTimeoutSeconds = 90f;

		public static event Action OnConnect;
		/// <summary>
		/// Arguments are the previous and new availability. Raised on the main thread from
		/// SetAvailability.
		/// </summary>
		public static event Action<bool, bool> OnBeldeTecAvailable;

		private static bool _initialized = false;

		public static bool AuthenticationError { get; set; }
		/// <summary>
		/// Set only when a handshake error message contains "Invalid platform" or "Invalid
		/// version". While set, Reconnect gives up until TryReconnect(true) clears it.
		/// </summary>
		public static bool AuthenticationErrorFatal { get; private set; }

		/// <summary>
		/// Set by ShutDown and cleared when availability turns true or on a forced reconnect. While
		/// set, an unforced TryReconnect does nothing.
		/// </summary>
		private static bool _shutDown = false;

		public static bool IsShutDown { get { return _shutDown; } }

		public static IBeldeTecPlatform Platform { get; private set; }
		public static bool IsConnecting { get; private set; }
		public static bool IsAvailable { get { return _ready; } }
		public static BeldeTecObject AuthResponse { get; private set; }

		/// <summary>
		/// Read by the sender thread each time it wakes; Reconnect clears it, so one request leads
		/// to one connection attempt.
		/// </summary>
		private static bool _requestReconnect;
		private static bool _ready = false;
		private static BeldeTecConnection _connection;
		/// <summary>
		/// Incremented under the send-queue lock in Send, so ids are unique within the process
		/// unless a caller supplies its own requestId.
		/// </summary>
		internal static long _requestCounter;
		private static bool? _useCustomSSL;
		public static bool UseCustomSSL
		{
			get
			{
				// Computed once and cached, so Platform must already be set. For example, a URL
				// starting with "ws" but not "wss" gives true.
				if (_useCustomSSL == null)
				{
					_useCustomSSL = !Platform.ServiceUrl.StartsWith("wss");
				}
				return _useCustomSSL.Value;
			}
		}
		/// <summary>
		/// Holds the first raw message received before the key exchange; SendImmediate uses it to
		/// RSA-encrypt the exchange request.
		/// </summary>
		public static string ServerPublicKey = null;
		/// <summary>
		/// Loop condition of the sender thread. It is cleared in the thread's finally block, so
		/// TryRestartSenderThread can detect a dead thread and start a new one.
		/// </summary>
		private static bool _enableSenderThread = false;
		private static EventWaitHandle _waitHandle;
		private static Thread _senderThread;
		private static Queue<BeldeTecRequest> _sendQueue;
		public static string LastServerError;
		
		public static string GetDeviceId()
		{
			return SystemInfo.deviceUniqueIdentifier.ToString();
		}

		/// <summary>
		/// Called for each text message on the socket. It handles the pre-exchange key, decrypts if
		/// needed, drops keep-alives, then routes by the "event" field.
		/// </summary>
		public static void OnMessageReceived(string message)
		{
			BeldeTecObject response = null;
			if (UseCustomSSL)
			{
				// Before the exchange the message is the server's public key as plain text, not
				// JSON, so it never reaches the parser.
				if (!_connection.KeyExchanged)
				{
					if (Platform.ExtraDebug)
					{
						Platform.DebugMsg("RECV:" + message);
					}
					ProcessAndSendKeys(message);
					return;
				}
				else
				{
					message = AESWrapper.DecryptMessage(message);
				}
			}

			if(Platform.LogRequests) {
				Platform.DebugMsg("RECV: " + message.Length + " " + message);
			}

			// A single space is the keep-alive payload that pings send, and it carries no JSON.
			if (message == " ")
			{
				return;
			}

			response = BeldeTecObject.FromJson(message);

			string serverEvent = response.GetEventType();
			if (serverEvent == null)
				return;

			if ("ExchangeKeyResponse".Equals(serverEvent))
			{
				ProcessReceivedItem(response);
				// Authentication is sent only after the server confirms the exchange; by then the
				// connection's key flag is set, so the request goes out AES-encrypted.
				_connection.SendAuthenticationRequest();
				return;
			}
			else if ("AuthenticationResponse".Equals(serverEvent))
			{
				Handshake(response);
			}
			else
			{
				ProcessReceivedItem(response);
			}
		}

		/// <summary>
		/// Runs once, and later calls return at once. Platform must be stored before
		/// InitSenderThread and UseCustomSSL read it. TryReconnect(true) then wakes the new thread
		/// to open the socket.
		/// </summary>
		public static void Initialize(IBeldeTecPlatform platform)
		{
			if (_initialized)
			{
				return;
			}

			Platform = platform;
			platform.UpdateFields();

			AuthenticationError = false;
			AuthenticationErrorFatal = false;
			IsConnecting = false;

			_sendQueue = new Queue<BeldeTecRequest>(10);
			InitSenderThread();

			if (UseCustomSSL)
			{
				AESWrapper.InitializeCryptor();
			}

			_connection = new BeldeTecConnection();
			_connection.OnConnectionOpened += OnConnectionOpened;
			_connection.OnConnectionError += OnConnectionError;

			_initialized = true;
			TryReconnect(true);
		}

		/// <summary>
		/// Replaces any previous wait handle. AutoReset means each Set wakes the thread for one
		/// pass. Setting _requestReconnect makes the first wake-up connect.
		/// </summary>
		private static void InitSenderThread()
		{
			if (Platform.ExtraDebug)
			{
				Platform.DebugMsg("InitSenderThread");
			}
			if (_waitHandle != null)
			{
				_waitHandle.Close();
			}
			
			_waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
			_enableSenderThread = true;
			_senderThread = new Thread(SendRequests);
			_senderThread.IsBackground = true;
			_senderThread.Start();
			_requestReconnect = true;
		}

		/// <summary>
		/// The flag changes at once on the calling thread, while the event and queue check are
		/// posted to the main thread. On loss, ProcessPendingQueue stops the connection if any
		/// request is still pending.
		/// </summary>
		public static void SetAvailability(bool avail)
		{
			if (Platform.ExtraDebug)
			{
				Platform.DebugMsg("SetAvailability " + avail);
			}

			bool oldState = _ready;
			_ready = avail;
			if (!_ready && IsConnecting)
			{
				IsConnecting = false;
			}

			if (_ready)
			{
				_shutDown = false;
			}
			Platform.ExecuteOnMainThread(() =>
			{
				if (Platform.ExtraDebug)
				{
					Platform.DebugMsg("SetServer Availability " + avail);
				}

				if (avail == false)
				{
					ProcessPendingQueue();
				}

				OnBeldeTecAvailable.InvokeSafe(oldState, avail);
			});
		}

		/// <summary>
		/// Close completes pending requests with a timeout error. Requests still in the send queue
		/// are only cleared here.
		/// </summary>
		public static void Stop()
		{
			if (_connection != null)
			{
				lock (_connection)
				{
					_connection.Close();
				}
			}

			if (_sendQueue != null)
			{
				_sendQueue.Clear();
			}
			SetAvailability(false);
		}

		/// <summary>
		/// Does not connect directly: it sets the flag and signals the wait handle, so Reconnect
		/// runs on the sender thread after it drains the queue. force also clears authentication
		/// errors and the shut-down state.
		/// </summary>
		public static void TryReconnect(bool force = false)
		{
			if (Platform == null)
			{
				return;
			}

			if (_shutDown && !force)
			{
				return;
			}

			if (force)
			{
				AuthenticationError = AuthenticationErrorFatal = false;
				AuthResponse = null;
				_shutDown = false;
			}

			TryRestartSenderThread();
			_requestReconnect = true;
			Platform.UpdateFields();
			_waitHandle.Set();
			if (Platform.ExtraDebug)
			{
				Platform.DebugMsg ("Reconnect Requested");
			}
		}

		/// <summary>
		/// Clears the request flag first, then stops on a fatal auth error or a missing ticket.
		/// EnsureConnected opens the socket only if it is not already open or opening.
		/// </summary>
		private static void Reconnect()
		{
			if (!_initialized)
				return;
 
			_requestReconnect = false;

			if (AuthenticationErrorFatal)
			{
				if (Platform.ExtraDebug)
				{
					Platform.DebugMsg("Stop reconnecting cause of fatal auth error: " + LastServerError);
				}
				return;
			}

			if (string.IsNullOrEmpty(Platform.AuthTicket))
			{
				if (Platform.ExtraDebug)
				{
					Platform.DebugMsg("Trying to connect but no auth ticket!");
				}
				return;
			}

			IsConnecting = true;
			_connection.EnsureConnected();
		}

		private static void TryRestartSenderThread()
		{
			// && binds tighter than ||, so a thread is started when the sender is disabled, or
			// when an existing thread has stopped and is no longer alive.
			if (!_enableSenderThread || _senderThread != null && _senderThread.ThreadState == ThreadState.Stopped && !_senderThread.IsAlive)
			{
				InitSenderThread();
			}
		}

		/// <summary>
		/// With stopThread, the sender loop is ended by clearing its flag and waking it. Otherwise,
		/// queued and pending requests are each completed with a timeout error. Either way the
		/// connection is then stopped.
		/// </summary>
		public static void ShutDown(bool stopThread)
		{
			_shutDown = true;
			if (stopThread)
			{
				_enableSenderThread = false;
				if (_waitHandle != null)
				{
					_waitHandle.Set();
				}
			}
			else
			{

				if (_sendQueue != null && _sendQueue.Count > 0)
				{
					while (_sendQueue.Count > 0)
					{
						CancelRequest(_sendQueue.Dequeue());
					}
				}

				if (_connection != null && _connection.PendingRequests != null && _connection.PendingRequests.Count > 0)
				{
					foreach (var key in _connection.PendingRequests.Keys)
					{
						CancelRequest(_connection.PendingRequests[key]);
					}
				}
			}

			Stop();
		}

		/// <summary>
		/// Called whenever the socket reports incoming data. Every pending deadline moves to now
		/// plus the platform timeout, so with 30 seconds, data at time t pushes all deadlines to
		/// t+30.
		/// </summary>
		public static void ResetRequestTimeouts()
		{
			if (Platform.ExtraDebug)
			{
				Platform.DebugMsg("Reset RequestTimeouts");
			}
			try
			{
				if (_connection != null && _connection.PendingRequests != null)
				{
					foreach (var request in _connection.PendingRequests.Values)
					{
						request.WaitForResponseTicks = DateTime.Now.AddSeconds(Platform.RequestTimeoutSeconds).Ticks;
					}
				}
			}catch(Exception e){
				Debug.LogError("Exception while resetting requestTimeouts " + e);
			}
		}

		private static void Handshake(BeldeTecObject response)
		{
			if (response.ContainsKey("error"))
			{
				Debug.LogError ("Handshake responseerror ");
				AuthenticationError = true;
				JToken error = (JToken)response.Get("error");
				var errorMessage = error["message"];
				if (errorMessage != null)
				{
					LastServerError = errorMessage.ToString();
					// Only these two substrings make the error fatal. Any other error stops the
					// connection but still allows later reconnects.
					if (LastServerError.Contains("Invalid platform") || LastServerError.Contains("Invalid version"))
					{
						AuthenticationErrorFatal = true;
					}
					Debug.LogError("Handshake errorMessage " + errorMessage);
				}
				else if (Platform.ExtraDebug)
				{
					Platform.DebugMsg("Authentification error: " + error);
				}
				
				if (AuthenticationErrorFatal)
				{
					ShutDown(true);
				}
				else
				{
					Stop();
				}
			}
			else
			{
				AuthenticationError = false;
				AuthenticationErrorFatal = false;
				AuthResponse = response;
				SetAvailability(true);
			}

			return;
		}

		/// <summary>
		/// An empty key shuts the client down and cancels all requests. Otherwise the AES key and
		/// IV go out in an ExchangeKeyRequest, which SendImmediate RSA-encrypts with the stored
		/// server key.
		/// </summary>
		private static void ProcessAndSendKeys(string publicKey)
		{
			if (string.IsNullOrEmpty(publicKey))
			{
				Platform.DebugMsg("Server Public key Empty!");
				ShutDown(false);
				return;
			}

			ServerPublicKey = publicKey;
			BeldeTecRequest exchange = new BeldeTecRequest("ExchangeKeyRequest");
			AESCryptoKeys keys = AESWrapper.GetEncryptionKeys();
			exchange.AddString("key", keys.Key);
			exchange.AddString("iv", keys.IV);
			_connection.SendImmediate(exchange);
		}

		/// <summary>
		/// Pings are never cancelled. Others get a ClientError response with error.message
		/// "timeout", so an error callback, if given, receives it. Removal and completion run later
		/// on the main thread.
		/// </summary>
		public static void CancelRequest(BeldeTecRequest request)
		{
			if (request == null)
			{
				return;
			}
			else if (request is NordevexPingRequest)
			{
				return;
			}
			if (Platform.ExtraDebug)
			{
				Platform.DebugMsg("CancelRequest: " + request.GetString("requestId"));
			}
			BeldeTecObject response = new BeldeTecObject("ClientError");
			response.AddObject("error", new BeldeTecObject().AddString("message", "timeout"));
			response.AddString("requestId", request.GetString("requestId"));

			Platform.ExecuteOnMainThread(() =>
			{
				var requestId = request.GetString("requestId");
				_connection.RemovePendingRequest(requestId);
				try
				{
					request.Complete(response);
				}
				catch (Exception e)
				{
					Platform.DebugMsg(e.ToString());
				}
			});
		}

		/// <summary>
		/// Processes the pending queue when disconnection occors
		/// </summary>
		public static void ProcessPendingQueue()
		{
			if (_connection == null)
			{
				return;
			}
			// When the service is not ready, any pending request stops the connection. When it is
			// ready, only a request past its WaitForResponseTicks does. Scanning ends at the first
			// match.
			lock (_connection.PendingRequests)
			{
				if (_connection.PendingRequests.Count > 0)
				{
					var timeOut = false;
					foreach (var kvp in _connection.PendingRequests)
					{
						if (_ready)
						{
							if (kvp.Value.WaitForResponseTicks < DateTime.Now.Ticks)
							{
								Debug.LogError("TimeOut: " + _ready + " | " + kvp.Value.WaitForResponseTicks + " | " + DateTime.Now.Ticks);
								timeOut = true;
								break;
							}
						}
						else
						{
							Debug.LogError("TimeOut: " + _ready + " | " + kvp.Value.WaitForResponseTicks + " | " + DateTime.Now.Ticks);
							timeOut = true;
							break;
						}
					}
					if (timeOut)
					{
						Stop();
					}
				}
			}
		}

		/// <summary>
		/// A response with no requestId, or one no longer pending (for example already cancelled),
		/// is ignored. Completion happens while the pending table is locked.
		/// </summary>
		private static void ProcessReceivedResponse(BeldeTecObject response)
		{
			string requestId = response.GetString("requestId");

			lock (_connection.PendingRequests)
			{
				if (requestId == null || !_connection.PendingRequests.ContainsKey(requestId))
				{
					return;
				}
				BeldeTecRequest origRequest = _connection.PendingRequests[requestId];
				if (Platform.ExtraDebug)
				{
					Platform.DebugMsg("ProcessReceivedResponse " + origRequest.GetEventType() + "Ticks: " + (new DateTime(origRequest.WaitForResponseTicks) - new DateTime(DateTime.Now.Ticks)).TotalMilliseconds + " ");
				}
				_connection.PendingRequests.Remove(requestId);
				origRequest.Complete(response);
			}
		}

		/// <summary>
		/// Event names ending in "Response" complete requests, names ending in "Message" are only
		/// logged on the main thread, and all others are ignored.
		/// </summary>
		private static void ProcessReceivedItem(BeldeTecObject response)
		{
			string eventType = response.GetEventType();

			if (eventType.EndsWith("Response"))
			{
				ProcessReceivedResponse(response);
			}
			else if (eventType.EndsWith("Message"))
			{
				Platform.ExecuteOnMainThread(() =>
				{
					Platform.DebugMsg("MESSAGE:" + response.ToJson());
				});
			}
		}

		/// <summary>
		/// Ids come from a counter that only rises, starting at 1. Deadlines set by
		/// BeldeTecRequest.Send are kept; otherwise both default to the platform timeout.
		/// </summary>
		public static void Send(BeldeTecRequest request)
		{
			// The lock also serializes counter increments and the Enqueue against the sender
			// thread's Dequeue.
			lock (_sendQueue)
			{
				if (!(request is NordevexPingRequest) && !request.ContainsKey("requestId"))
				{
					_requestCounter++;
					request.AddString("requestId", _requestCounter.ToString());
				}

				if(request.CancelTicks == 0) {
					request.CancelTicks = DateTime.Now.AddSeconds(Platform.RequestTimeoutSeconds).Ticks;
				}
				if(request.WaitForResponseTicks == 0) {
					request.WaitForResponseTicks = DateTime.Now.AddSeconds(Platform.RequestTimeoutSeconds).Ticks;
				}
					
				_sendQueue.Enqueue(request);
				
				_waitHandle.Set();
			}
		}

		/// <summary>
		/// Sender thread body. Pings are sent without tracking, and requests past CancelTicks, or
		/// arriving while there is no open connection, are cancelled. Everything else is registered
		/// as pending before it is sent, so a fast reply can be matched.
		/// </summary>
		private static void SendRequests()
		{
			try
			{
				while (_enableSenderThread)
				{
					while (_sendQueue.Count > 0)
					{
						BeldeTecRequest request = null;
						lock (_sendQueue)
						{
							request = _sendQueue.Dequeue();
						}
						
						if (request != null)
						{
							if (_connection != null)
							{
								if (_connection.Ready)
								{
									if(request is NordevexPingRequest)
									{
										if (Platform.ExtraDebug)
										{
											Platform.DebugMsg("Send Ping. Messages left:" + _sendQueue.Count);
										}
										_connection.SendImmediate(request);
									}
									else
									{
										if (Platform.ExtraDebug)
										{
											Platform.DebugMsg("SendRequests Left:" + _sendQueue.Count + " CurrentID" + request.GetString("requestId"));
										}
										if (request.CancelTicks < DateTime.Now.Ticks)
										{
											CancelRequest(request);
										}
										else
										{
											lock (_connection.PendingRequests)
											{
												// Dictionary.Add throws on a duplicate requestId;
												// the outer catch then ends the thread.
												_connection.PendingRequests.Add(request.GetString("requestId"), request);
											}
											_connection.SendImmediate(request);
										}
									}
								}
								else
								{
									CancelRequest(request);
								}
							}
							else
							{
								CancelRequest(request);
							}
						}
					}
					// Blocks until Send, TryReconnect or ShutDown signals the handle.
					_waitHandle.WaitOne();
					if(_enableSenderThread && _requestReconnect)
					{
						Reconnect();
					}
				}

				if (Platform.ExtraDebug)
				{
					Platform.DebugMsg("SENDER Thread FINISHED");
				}
			}catch(Exception ex){
				if (Platform.ExtraDebug)
				{
					Platform.DebugMsg("SENDER Thread Exception: "+ex);
				}
				// The thread is shut down only while the service is marked available.
				if (BeldeTecApi.IsAvailable)
				{
					ShutDown(true);
				}
			}
			finally
			{
				_enableSenderThread = false;
			}
		}

		/// <summary>
		/// A ping is queued only when nothing is queued or pending, so it never competes with real
		/// traffic.
		/// </summary>
		public static void SendPing()
		{
			if(_connection == null) {
				return;
			}
			if (_sendQueue.Count > 0 || _connection.PendingRequests.Count > 0)
			{
				return;
			}
			Send(new NordevexPingRequest());
		}

		private static void OnConnectionOpened()
		{
			OnConnect.InvokeSafe();
		}

		private static void OnConnectionError(Exception e)
		{
			// Errors are recorded only before the service becomes available; later errors only
			// lead to Close and loss of availability.
			if (!_ready)
			{
				LastServerError = e.Message;
				AuthenticationError = true;
				Debug.LogError("OnConnectionError " + e);
			}
		}
	}
}
