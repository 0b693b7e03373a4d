/*
 * Wraps one WebSocket4Net socket at a time, creating it in EnsureConnected and dropping it in
 * Close, and keeps the table of requests sent but not yet answered. Outgoing text goes through
 * SendImmediate: in custom-SSL mode it RSA-encrypts the first message with the server public key
 * and AES-encrypts everything after. Socket events are forwarded to BeldeTecApi: messages to
 * OnMessageReceived, any incoming data to ResetRequestTimeouts, and close or error to Close
 * followed by SetAvailability(false).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObviVio;
using WebSocket4Net;

namespace BeldeTec.Core
{
	public class BeldeTecConnection
	{
		private WebSocket _ws;
		/// <summary>
		/// Becomes true once a message has been RSA-encrypted. It is reset on socket creation and
		/// Close, so each new socket repeats the exchange.
		/// </summary>
		private bool _keyExchanged;

		public bool KeyExchanged
		{
			get { return _keyExchanged; }
			set { _keyExchanged = value; }
		}


		public bool Ready
		{
			get
			{
				if (_ws != null)
				{
					lock (_ws)
					{
						// Checked again inside the lock because Close sets _ws to null while
						// holding the same lock.
						if (_ws != null)
						{
							return _ws.State == WebSocketState.Open;
						}
					}
				}
				return false;
			}
		}

		internal BeldeTecConnection()
		{
			PendingRequests = new Dictionary<string, BeldeTecRequest>(10);
		}

		/// <summary>
		/// Keyed by requestId. Callers lock on this dictionary itself before changing it.
		/// </summary>
		internal Dictionary<string, BeldeTecRequest> PendingRequests { get; private set; }

		public bool IsWaitingResponse
		{
			get
			{
				return PendingRequests.Count > 0;
			}
		}

		/// <summary>
		/// A socket that is connecting, open or closing is left alone; only None or Closed leads to
		/// Open.
		/// </summary>
		public void EnsureConnected()
		{
			lock (this)
			{
				if (_ws == null)
				{
					CreateWebSocket();
				}
				lock (_ws)
				{
					switch (_ws.State)
					{
						case WebSocketState.Connecting:
						case WebSocketState.Open:
						case WebSocketState.Closing:
						{
							if (BeldeTecApi.Platform.ExtraDebug)
							{
								BeldeTecApi.Platform.DebugMsg("EnsureConnected! Current state: " + _ws.State);
							}
							return;
						}
						default: //None or Closed
						{
							if (BeldeTecApi.Platform.ExtraDebug)
							{
								BeldeTecApi.Platform.DebugMsg ("opening web socket...");
							}
							_ws.Open();
							return;
						}
					}
				}
			}
		}

		private void CreateWebSocket()
		{
			if (BeldeTecApi.Platform.ExtraDebug)
			{
				BeldeTecApi.Platform.DebugMsg("creating web socket...");
			}
			// A new socket starts a fresh key exchange.
			_keyExchanged = false;
			_ws = new WebSocket(BeldeTecApi.Platform.ServiceUrl);
			_ws.Opened += ws_Opened;
			_ws.Closed += ws_Closed;
			_ws.Error += ws_Error;
			_ws.MessageReceived += ws_MessageReceived;
			_ws.DataReceivedNotificationEvent += ws_DataRecieved;
			if (BeldeTecApi.Platform.ExtraDebug)
			{
				BeldeTecApi.Platform.DebugMsg("Web Socket Created " + BeldeTecApi.Platform.ServiceUrl);
			}
		}

		public void SendPing()
		{
			if (_ws != null && _ws.State == WebSocketState.Open)
			{
				lock (_ws)
				{
					if (_ws == null || _ws.State != WebSocketState.Open)
					{
						return;
					}

					// No ping is sent while requests are pending. The single space bypasses
					// encryption.
					if (PendingRequests.Count > 0)
					{
						return;
					}
					_ws.Send(" ");
				}
			}
		}

		/// <summary>
		/// Pending requests are cancelled, then cleared at once, since CancelRequest removes them
		/// only later on the main thread. Handlers are detached before closing, so this close does
		/// not re-enter ws_Closed. Dropping _ws makes the next EnsureConnected build a new socket.
		/// </summary>
		internal void Close()
		{
			if (PendingRequests != null && PendingRequests.Count > 0)
			{
				foreach (var kvp in PendingRequests)
				{
					BeldeTecApi.CancelRequest(kvp.Value);
				}
				PendingRequests.Clear();
			}
			_keyExchanged = false;
			if (BeldeTecApi.Platform.ExtraDebug)
			{
				BeldeTecApi.Platform.DebugMsg("Closing connection " + _ws);
			}
			if (_ws != null)
			{
				lock (_ws)
				{
					if (_ws == null)
					{
						return;
					}
					_ws.Opened -= ws_Opened;
					_ws.Closed -= ws_Closed;
					_ws.Error -= ws_Error;
					_ws.MessageReceived -= ws_MessageReceived;
					_ws.DataReceivedNotificationEvent -= ws_DataRecieved;
					if (_ws.State == WebSocketState.Open || _ws.State == WebSocketState.None)
					{
						_ws.Close();
					}
					_ws = null;
				}
			}
		}

		internal void SendImmediate(BeldeTecRequest request)
		{
			if (_ws == null || request == null)
			{
				return;
			}
			String output = request is NordevexPingRequest ? " " : request.ToJson();
			if(BeldeTecApi.Platform.LogRequests) {
				// Requests carrying a key or auth field are logged by event type only.
				bool hideContent = request.ContainsKey("key") || request.ContainsKey("auth");
				BeldeTecApi.Platform.DebugMsg("SEND:" + (hideContent ? request.GetEventType() : output));
			}
			if (BeldeTecApi.UseCustomSSL)
			{
				if (!_keyExchanged)
				{
					if (!string.IsNullOrEmpty(BeldeTecApi.ServerPublicKey))
					{
						output = RSAWrapper.EncryptString(output, BeldeTecApi.ServerPublicKey);
						// The flag is set only when RSA encryption returned text. An empty result
						// sends nothing and leaves the exchange pending.
						if (!String.IsNullOrEmpty(output))
						{
							_keyExchanged = true;
						}
					}
				}
				else
				{
					output = AESWrapper.EncryptMessage(output);
				}
			}
			if (_ws != null)
			{
				lock (_ws)
				{
					if (!String.IsNullOrEmpty(output))
					{
						_ws.Send(output);
					}
				}
			}
		}

		internal void PrintDetails()
		{
			BeldeTecApi.Platform.DebugMsg(" state: "
				+ _ws.State
				+ " _pendingCount:" + PendingRequests.Count);
		}

		public void SendAuthenticationRequest()
		{
			BeldeTecRequest authReq = new BeldeTecRequest("AuthenticationRequest");
			IBeldeTecPlatform platform = BeldeTecApi.Platform;
			authReq.AddString("auth", platform.AuthTicket).AddString("platform", platform.Platform).AddString("v", platform.AppVersion).Add("genuine", platform.Genuine).Add("sandbox", platform.SandboxType);
			authReq.AddString("pN", platform.PlayerName);
			authReq.AddString("os", platform.OS).AddString("cpu", platform.CPU).AddString("gpuV", platform.GPUV).AddString("gpu", platform.GPU);
			SendImmediate(authReq);
		}

		public void RemovePendingRequest(string requestId)
		{
			lock (PendingRequests)
			{
				if (requestId == null)
				{
					return;
				}
				if (PendingRequests.ContainsKey(requestId))
				{
					PendingRequests.Remove(requestId);
				}
			}
		}

		void ws_Opened(object sender, EventArgs e)
		{
			if (BeldeTecApi.Platform.ExtraDebug)
			{
				BeldeTecApi.Platform.DebugMsg("ws_Opened");
			}

			OnConnectionOpened.InvokeSafe();

			// Without custom SSL, authentication goes out on open; with it, the client waits for
			// the server key message.
			if (!BeldeTecApi.UseCustomSSL)
			{
				SendAuthenticationRequest();
			}
		}

		void ws_Closed(object sender, EventArgs e)
		{
			if (BeldeTecApi.Platform.ExtraDebug)
			{
				BeldeTecApi.Platform.DebugMsg("ws_Closed");
			}
			Close();
			BeldeTecApi.SetAvailability(false);
		}

		void ws_Error(object sender, ObviVio.ErrorEventArgs e)
		{
			if (BeldeTecApi.Platform.ExtraDebug)
			{
				BeldeTecApi.Platform.DebugMsg("ws_Error " + e.Exception);
			}
			OnConnectionError.InvokeSafe(e.Exception);
			Close();
			BeldeTecApi.SetAvailability(false);
		}

		void ws_MessageReceived(object sender, MessageReceivedEventArgs e)
		{
			BeldeTecApi.OnMessageReceived(e.Message);
		}

		void ws_DataRecieved(object sender, EventArgs e)
		{
			// Any incoming data, even partial, extends every pending request's deadline.
			BeldeTecApi.ResetRequestTimeouts();
		}

		public event Action OnConnectionOpened;
		public event Action<Exception> OnConnectionError;
	}
}
