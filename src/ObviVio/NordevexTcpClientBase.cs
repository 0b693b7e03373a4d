using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace ObviVio
{
	/// <summary>
	/// The socket under the web socket: a subclass connects and reads on its own thread and
	/// reports through OnConnected, OnDataReceived and CloseWithError; the owner listens to the
	/// events.
	/// </summary>
	public abstract class NordevexTcpClientBase
	{
		protected const int READ_BUFFER_SIZE = 8192;

		protected string _host;
		protected int _port;
		protected Thread _readThread;
		protected volatile bool _initialized;

		public event EventHandler Connected;
		public event EventHandler Closed;
		public event EventHandler<ErrorEventArgs> Error;
		public event EventHandler<DataEventArgs> DataReceived;

		public virtual bool IsConnected
		{
			get { return _initialized; }
		}

		internal abstract void Connect();

		public abstract void Send(byte[] sendBuffer, int offset, int length);

		public abstract void Send(List<ArraySegment<byte>> fragments);

		public virtual void Close(bool fireEvent)
		{
			_initialized = false;
			if (fireEvent && Closed != null)
			{
				Closed(this, EventArgs.Empty);
			}
		}

		protected void ExtractAddress(EndPoint endPoint)
		{
			DnsEndPoint dnsEndPoint = endPoint as DnsEndPoint;
			if (dnsEndPoint != null)
			{
				_host = dnsEndPoint.Host;
				_port = dnsEndPoint.Port;
				return;
			}
			IPEndPoint ipEndPoint = endPoint as IPEndPoint;
			if (ipEndPoint != null)
			{
				_host = ipEndPoint.Address.ToString();
				_port = ipEndPoint.Port;
			}
		}

		protected void OnConnected()
		{
			if (Connected != null)
			{
				Connected(this, EventArgs.Empty);
			}
		}

		protected void OnDataReceived(byte[] data, int offset, int length)
		{
			if (DataReceived != null)
			{
				DataReceived(this, new DataEventArgs { Data = data, Offset = offset, Length = length });
			}
		}

		protected void CloseWithError(Exception exception)
		{
			if (Error != null)
			{
				Error(this, new ErrorEventArgs(exception));
			}
			Close(true);
		}

		public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}
	}
}
