// Stand-in for the game's backend server: a WebSocket server on 127.0.0.1 that does the client's key exchange and hands each request to BackendStore.
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
	/// <summary>
	/// The first frame to a client is the server's public key (PEM, SubjectPublicKeyInfo); the
	/// client answers with its AES key and IV, RSA-OAEP-SHA1 encrypted in base 64. Every frame
	/// after that is base 64 of AES-256-CBC with the client's key and IV and zero padding.
	/// </summary>
	public class BackendServer : IDisposable
	{
		public const int DEFAULT_PORT = 8088;
		/// <summary>The game's Steam app id, as the Steam stand-in issues tickets for by default.</summary>
		public const uint DEFAULT_APP_ID = 263720;

		private readonly HttpListener _listener = new HttpListener();
		private readonly RSA _rsa = RSA.Create(2048);
		private readonly BackendStore _store;

		/// <summary>Signs in only tickets issued for appId.</summary>
		public BackendServer(int port, uint appId = DEFAULT_APP_ID)
		{
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_store = new BackendStore(appId);
		}

		public void Start()
		{
			_listener.Start();
			Task.Run(AcceptLoop);
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private async Task AcceptLoop()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				if (!context.Request.IsWebSocketRequest)
				{
					context.Response.StatusCode = 400;
					context.Response.Close();
					continue;
				}
				Task serving = Serve(context);
			}
		}

		private async Task Serve(HttpListenerContext context)
		{
			WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
			BackendSession session = new BackendSession();
			try
			{
				await SendText(socket, _rsa.ExportSubjectPublicKeyInfoPem());
				string message;
				while ((message = await ReceiveText(socket)) != null)
				{
					string reply = Handle(session, message);
					if (reply != null)
					{
						await SendText(socket, reply);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Backend: connection ended: " + ex.Message);
			}
			finally
			{
				session.Dispose();
			}
		}

		private string Handle(BackendSession session, string message)
		{
			if (session.Aes == null)
			{
				string exchange = Encoding.UTF8.GetString(_rsa.Decrypt(Convert.FromBase64String(message), RSAEncryptionPadding.OaepSHA1));
				JObject keys = JObject.Parse(exchange);
				session.Aes = Aes.Create();
				session.Aes.Key = Convert.FromBase64String((string)keys["key"]);
				session.Aes.IV = Convert.FromBase64String((string)keys["iv"]);
				session.Aes.Padding = PaddingMode.Zeros;
				return Encrypt(session, "{\"event\":\"ExchangeKeyResponse\"}");
			}

			// Zero padding leaves NULs behind; a client ping is a lone space.
			string json = Decrypt(session, message).TrimEnd('\0');
			if (json.Trim().Length == 0)
			{
				return null;
			}
			JObject response = _store.Answer(session, JObject.Parse(json));
			return response == null ? null : Encrypt(session, response.ToString(Formatting.None));
		}

		private static string Encrypt(BackendSession session, string json)
		{
			// Padded with spaces to whole blocks, so the client's zero-padded decryption gives
			// back plain JSON.
			byte[] plain = Encoding.UTF8.GetBytes(json.PadRight(json.Length + (16 - Encoding.UTF8.GetByteCount(json) % 16) % 16));
			using (ICryptoTransform encryptor = session.Aes.CreateEncryptor())
			{
				return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		private static string Decrypt(BackendSession session, string message)
		{
			byte[] encrypted = Convert.FromBase64String(message);
			using (ICryptoTransform decryptor = session.Aes.CreateDecryptor())
			{
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length));
			}
		}

		private static async Task<string> ReceiveText(WebSocket socket)
		{
			byte[] buffer = new byte[8192];
			using (MemoryStream message = new MemoryStream())
			{
				WebSocketReceiveResult result;
				do
				{
					result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
						return null;
					}
					message.Write(buffer, 0, result.Count);
				}
				while (!result.EndOfMessage);
				return Encoding.UTF8.GetString(message.ToArray());
			}
		}

		private static Task SendText(WebSocket socket, string text)
		{
			return socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
		}
	}
}
