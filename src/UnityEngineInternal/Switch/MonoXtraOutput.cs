/*
 * Provides a client-only TLS stream type that keeps its settings on the wrapper and hands them to
 * an inner SslClientStream. Timeouts, verification flags, session cache mode, renegotiation mode
 * and PKI data can be set at any time. BeginAuthenticateAsClient creates the inner stream over
 * InnerStream and pushes each stored setting into it before it starts the handshake.
 * IsAuthenticated only checks whether that inner stream exists, and every read, write and several
 * connection queries go through a guard on it. The synchronous calls pair a Begin call with its
 * End call, and server authentication throws NotSupportedException.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace UnityEngineInternal.Switch
{
	/// <summary>
	/// Inner stream driven by SslStream. Its constructor, finalizer, Dispose and setters keep no
	/// state, and each Begin or End call ends in NotSupportedException.
	/// </summary>
	public class SslClientStream
	{
		public SslClientStream(Stream stream, string targetHost, int portNumber)
		{
		}
		~SslClientStream()
		{
		}
		public IAsyncResult BeginAuthenticateAsClient(AsyncCallback asyncCallback, object asyncState)
		{
			throw new NotSupportedException("SslStream is not supported yet.");			
		}
		public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback asyncCallback, object asyncState)
		{
			throw new NotSupportedException("SslStream is not supported yet.");			
		}
		public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback asyncCallback, object asyncState)
		{
			throw new NotSupportedException("SslStream is not supported yet.");			
		}
		public void EndAuthenticateAsClient(IAsyncResult asyncResult)
		{
			_EndAsyncAndThrow(asyncResult);
		}
		public int EndRead(IAsyncResult asyncResult)
		{		
			return _EndAsyncAndThrow(asyncResult);
		}
		public void EndWrite(IAsyncResult asyncResult)
		{
			_EndAsyncAndThrow(asyncResult);
		}
		/// <summary>
		/// Shared by the three End methods. It is typed int so EndRead can return its result, and
		/// it throws NotSupportedException in every case.
		/// </summary>
		private int _EndAsyncAndThrow(IAsyncResult asyncResult)
		{
			throw new NotSupportedException("SslStream is not supported yet.");			
		}

		public void Dispose()
		{
		}
		public void SetWriteTimeout(int writeTimeout)
		{
		}
		public void SetReadTimeout(int readTimeout)
		{
		}
		public void SetVerifyOption(int verifyOption)
		{
		}
		public void SetSessionCacheMode(int sessionCacheMode)
		{
		}
		public void SetRenegotiationMode(int renegotiationMode)
		{
		}
		public void ImportServerPki(byte[] certData, int certFormat)
		{
		}
		public void ImportClientPki(byte[] certData, string password)
		{
		}

	}
	public class SslStream : System.Net.Security.AuthenticatedStream
	{
		/// <summary>
		/// Sent to the inner stream as its int value, so Pem arrives as 1 and Der as 2.
		/// </summary>
		public enum CertificateFormat
		{
			Pem = 1,
			Der = 2
		}
		/// <summary>
		/// Bit flags combined with OR. Default is 0x01 | 0x02 = 3 and All is 0x01 | 0x02 | 0x04 =
		/// 7, so All leaves out EvCertPartial (0x08).
		/// </summary>
		[Flags]
		public enum VerifyOption
		{
			None = 0x00,
			PeerCa = 0x01,
			HostName = 0x02,
			DateCheck= 0x04,
			EvCertPartial = 0x08,
			Default = PeerCa | HostName,
			All = PeerCa | HostName | DateCheck
		}
		public enum SessionCacheMode
		{
			None = 0,
			SessionId = 1,
			SessionTicket = 2
		}
		public enum RenegotiationMode
		{
			None = 0,
			Secure = 1
		}

		/// <summary>
		/// Non-null from the start of client authentication until Dispose. Its presence alone is
		/// what IsAuthenticated reports.
		/// </summary>
		private SslClientStream ssl_stream;
		private RemoteCertificateValidationCallback validation_callback;
		private LocalCertificateSelectionCallback selection_callback;
		/// <summary>
		/// Timeouts are held here so values set before authentication can be applied when the inner
		/// stream is created.
		/// </summary>
		private int _writeTimeout;
		private int _readTimeout;
		/// <summary>
		/// PKI arrays are held by reference until BeginAuthenticateAsClient forwards them. A null
		/// array means nothing is imported.
		/// </summary>
		private byte[] _serverPkiCertData;
		private CertificateFormat _serverPkiCertFormat;
		private byte[] _clientPkiCertData;
		private string _clientPkiCertPassword;
		/// <summary>
		/// Both shorter constructors chain to the two-callback constructor and pass null for the
		/// callbacks they omit.
		/// </summary>
		public SslStream () : this (null, null)
		{
		}
		public SslStream (RemoteCertificateValidationCallback certValidationCallback) : this (certValidationCallback, null)
		{
		}

		/// <summary>
		/// These defaults reach the inner stream unless they are changed before authentication:
		/// PeerCa | HostName verification, session tickets and secure renegotiation.
		/// </summary>
		private VerifyOption _verityOption = VerifyOption.Default;
		private SessionCacheMode _sessionCacheMode = SessionCacheMode.SessionTicket;
		private RenegotiationMode _renegotiationMode = RenegotiationMode.Secure;

		/// <summary>
		/// Stores the two callbacks and gives the base null as its inner stream and false for
		/// leaving it open.
		/// </summary>
		public SslStream(RemoteCertificateValidationCallback certValidationCallback, LocalCertificateSelectionCallback certSelectionCallback)
		: base(null, false)
		{
			this.validation_callback = certValidationCallback;
			this.selection_callback = certSelectionCallback;
		} 

		public override bool CanRead {
			get { return true; }
		}
		
		public override bool CanSeek {
			get { return false; }
		}
		
		public override bool CanTimeout {
			get { return true;}
		}
		
		public override bool CanWrite {
			get { return true; }
		}
		
		/// <summary>
		/// Length and Position report 0 because the stream cannot seek. Setting Position throws,
		/// just as Seek does.
		/// </summary>
		public override long Length {
			get { return 0; }
		}
		
		public override long Position {
			get { return 0; }
			set { throw new NotSupportedException ("This stream does not support seek operations"); }
		}

		/// <summary>
		/// True as soon as BeginAuthenticateAsClient has created the inner stream, before any
		/// handshake result. It turns false again once Dispose clears the inner stream.
		/// </summary>
		public override bool IsAuthenticated {
			get { return ssl_stream != null; }
		}
		
		/// <summary>
		/// IsEncrypted, IsMutuallyAuthenticated and IsSigned all mirror IsAuthenticated rather than
		/// any negotiated property.
		/// </summary>
		public override bool IsEncrypted {
			get { return IsAuthenticated; }
		}
		
		public override bool IsMutuallyAuthenticated {
			get { return IsAuthenticated; }
		}
		
		public override bool IsServer {
			get { return false; }
		}
		
		public override bool IsSigned {
			get { return IsAuthenticated; }
		}
		
		/// <summary>
		/// Stores the value and forwards it at once if the inner stream exists. Otherwise the value
		/// is applied when authentication begins.
		/// </summary>
		public override int ReadTimeout {
			get {
				return _readTimeout;
			}
			set {
				this._readTimeout = value;
				if (ssl_stream != null) {
					ssl_stream.SetReadTimeout(value);
				}
			}
		}
		
		/// <summary>
		/// Follows the same store-and-forward rule as ReadTimeout.
		/// </summary>
		public override int WriteTimeout {
			get 
			{
				return _writeTimeout;
			}
			set {
				_writeTimeout = value;
				if (ssl_stream != null) {
					ssl_stream.SetWriteTimeout(value);
				}
			}
		}

		/// <summary>
		/// Unlike the timeouts, this setter and the two mode setters below only store the value. A
		/// change made after authentication has begun does not reach the inner stream.
		/// </summary>
		public VerifyOption verityOption
		{
			get
			{
				return _verityOption;
			}
			set
			{
				_verityOption = value;
			}
		}

		public SessionCacheMode sessionCacheMode
		{
			get
			{
				return _sessionCacheMode;
			}
			set
			{
				_sessionCacheMode = value;
			}
		}

		public RenegotiationMode renegotiationMode
		{
			get
			{
				return _renegotiationMode;
			}
			set
			{
				_renegotiationMode = value;
			}
		}

		/// <summary>
		/// Returns IsAuthenticated without the guard, so it reads false instead of throwing before
		/// authentication.
		/// </summary>
		public virtual bool CheckCertRevocationStatus {
			get {
				return IsAuthenticated;
			}
		}
		
		/// <summary>
		/// The guarded properties throw InvalidOperationException before authentication and
		/// otherwise return fixed values, here CipherAlgorithmType.None.
		/// </summary>
		public virtual CipherAlgorithmType CipherAlgorithm {
			get {
				CheckConnectionAuthenticated ();
				return CipherAlgorithmType.None;
			}
		}
		
		public virtual int CipherStrength {
			get {
				CheckConnectionAuthenticated ();
				return 0;
			}
		}
		
		/// <summary>
		/// HashAlgorithm, HashStrength and KeyExchangeAlgorithm skip the guard and return their
		/// fixed values in any state.
		/// </summary>
		public virtual HashAlgorithmType HashAlgorithm {
			get {
				return HashAlgorithmType.None;
			}
		}
		
		public virtual int HashStrength {
			get {
				return 0;
			}
		}
		
		public virtual ExchangeAlgorithmType KeyExchangeAlgorithm {
			get {
				return ExchangeAlgorithmType.None;
			}
		}
		
		public virtual int KeyExchangeStrength {
			get {
				CheckConnectionAuthenticated ();
				return 0;
			}
		}
		
		/// <summary>
		/// Once authenticated, returns a new empty X509Certificate on each access.
		/// RemoteCertificate below does the same.
		/// </summary>
		public virtual X509Certificate LocalCertificate {
			get {
				CheckConnectionAuthenticated();
				return new X509Certificate();
			}
		}
		
		public virtual X509Certificate RemoteCertificate {
			get {
				CheckConnectionAuthenticated();
				return new X509Certificate();
			}
		}
		
		/// <summary>
		/// Reports Ssl3 | Tls whatever protocol was passed to the authenticate call.
		/// </summary>
		public virtual SslProtocols SslProtocol {
			get {
				CheckConnectionAuthenticated();
				return SslProtocols.Ssl3 | SslProtocols.Tls;
			}
		}

		/// <summary>
		/// Only stores the data and its format. They reach the inner stream when
		/// BeginAuthenticateAsClient runs, so an import made after that does not affect the current
		/// connection.
		/// </summary>
		public void ImportServerPki(byte[] certData, CertificateFormat certFormat)
		{
			_serverPkiCertData = certData;
			_serverPkiCertFormat = certFormat;
		}

		/// <summary>
		/// Works like ImportServerPki for client data. The password is forwarded only together with
		/// a non-null array.
		/// </summary>
		public void ImportClientPki(byte[] certData, string password)
		{
			_clientPkiCertData = certData;
			_clientPkiCertPassword = password;
		}

		/// <summary>
		/// Uses an empty certificate collection, SslProtocols.Tls and no revocation check.
		/// </summary>
		public virtual IAsyncResult BeginAuthenticateAsClient(string targetHost, int portNumber, AsyncCallback asyncCallback, object asyncState)
		{
			return BeginAuthenticateAsClient (targetHost, portNumber,
							 new X509CertificateCollection (),
							 SslProtocols.Tls,
							 false, asyncCallback, asyncState);
		}

		public virtual IAsyncResult BeginAuthenticateAsClient(string targetHost, int portNumber, X509CertificateCollection clientCertificates, SslProtocols sslProtocolType, bool checkCertificateRevocation, AsyncCallback asyncCallback, object asyncState) 
		{
			// A second call throws, because the first call already created the inner stream.
			if (IsAuthenticated)
				throw new InvalidOperationException ("This SslStream is already authenticated");
			// Assigned before the handshake starts, so from here on IsAuthenticated is true and
			// later guards pass.
			ssl_stream = new SslClientStream (base.InnerStream, targetHost, portNumber);
			// Each stored setting is pushed into the new inner stream before the handshake begins.
			// Enum values are sent as ints, so the default VerifyOption goes over as 3.
			ssl_stream.SetWriteTimeout(_writeTimeout);
			ssl_stream.SetReadTimeout(_readTimeout);
			ssl_stream.SetVerifyOption((int)_verityOption);
			ssl_stream.SetSessionCacheMode((int)_sessionCacheMode);
			ssl_stream.SetRenegotiationMode((int)_renegotiationMode);
			// The null checks skip any import that was never made.
			if(_serverPkiCertData != null)
			{
				ssl_stream.ImportServerPki(_serverPkiCertData, (int)_serverPkiCertFormat);
			}
			if(_clientPkiCertData != null)
			{
				ssl_stream.ImportClientPki(_clientPkiCertData, _clientPkiCertPassword);
			}
			// The returned async result is what the caller hands to EndAuthenticateAsClient.
			return ssl_stream.BeginAuthenticateAsClient (asyncCallback, asyncState);
		}

		/// <summary>
		/// The guard runs first, so reading before authentication throws InvalidOperationException
		/// instead of touching a null inner stream.
		/// </summary>
		public override IAsyncResult BeginRead(byte [] buffer, int offset, int count, AsyncCallback asyncCallback, object asyncState)
		{
			CheckConnectionAuthenticated();
			return ssl_stream.BeginRead (buffer, offset, count, asyncCallback, asyncState); 
		}

		public virtual IAsyncResult BeginAuthenticateAsServer(X509Certificate serverCertificate, AsyncCallback callback, object asyncState) 
		{
			return BeginAuthenticateAsServer(serverCertificate,
				false, SslProtocols.Tls, false, callback, asyncState);
		}

		/// <summary>
		/// Checks for an existing authentication, then throws NotSupportedException in every case,
		/// because this type acts only as a client.
		/// </summary>
		public virtual IAsyncResult BeginAuthenticateAsServer(X509Certificate serverCertificate, bool clientCertificateRequired, SslProtocols sslProtocolType, bool checkCertificateRevocation, AsyncCallback callback, object asyncState) 
		{
			if (IsAuthenticated)
				throw new InvalidOperationException ("This SslStream is already authenticated");
			throw new NotSupportedException ();
		}

		public override IAsyncResult BeginWrite (byte [] buffer, int offset, int count, AsyncCallback asyncCallback, object asyncState)
		{
			CheckConnectionAuthenticated();
			return ssl_stream.BeginWrite (buffer, offset, count, asyncCallback, asyncState);
		}

		/// <summary>
		/// Synchronous client authentication on port 443 unless another port is given, with the
		/// same defaults as the short async overload.
		/// </summary>
		public virtual void AuthenticateAsClient(string targetHost, int portNumber = 443)
		{
			AuthenticateAsClient (targetHost, portNumber,
							 new X509CertificateCollection (),
							 SslProtocols.Tls,
							 false);
		}

		/// <summary>
		/// Blocks by calling Begin with no callback and passing its result straight to End.
		/// </summary>
		public virtual void AuthenticateAsClient(string targetHost, int portNumber, X509CertificateCollection clientCertificates, SslProtocols sslProtocolType, bool checkCertificateRevocation)
		{
			EndAuthenticateAsClient (BeginAuthenticateAsClient (targetHost, portNumber, clientCertificates, sslProtocolType, checkCertificateRevocation, null, null));
		}

		public virtual void AuthenticateAsServer(X509Certificate serverCertificate) 
		{
			AuthenticateAsServer(serverCertificate, false,
				SslProtocols.Tls, false);
		}

		public virtual void AuthenticateAsServer(X509Certificate serverCertificate, bool clientCertificateRequired, SslProtocols sslProtocolType, bool checkCertificateRevocation) 
		{
			EndAuthenticateAsServer(BeginAuthenticateAsServer(serverCertificate, clientCertificateRequired, sslProtocolType, checkCertificateRevocation, null, null));
		}

		/// <summary>
		/// Only an explicit dispose disposes and clears the inner stream, which turns
		/// IsAuthenticated false. The base is disposed in both cases.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if(disposing)
			{
				if (ssl_stream != null)
				{
					ssl_stream.Dispose();
				}
				ssl_stream = null;
			}
			base.Dispose (disposing);
		}
		/// <summary>
		/// The guard passes whenever the Begin call has run, since that call created the inner
		/// stream.
		/// </summary>
		public virtual void EndAuthenticateAsClient(IAsyncResult asyncResult)
		{
			CheckConnectionAuthenticated();
			ssl_stream.EndAuthenticateAsClient(asyncResult);
		}

		/// <summary>
		/// Only runs the guard, because there is no server-side result to end.
		/// </summary>
		public virtual void EndAuthenticateAsServer(IAsyncResult asyncResult)
		{
			CheckConnectionAuthenticated();
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			CheckConnectionAuthenticated();
			return ssl_stream.EndRead(asyncResult);
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			CheckConnectionAuthenticated();
			ssl_stream.EndWrite(asyncResult);
		}

		/// <summary>
		/// Nothing is buffered here, so Flush only enforces the guard.
		/// </summary>
		public override void Flush()
		{
			CheckConnectionAuthenticated();
		}

		/// <summary>
		/// Synchronous read built from BeginRead and EndRead with no callback. Write below pairs
		/// the write calls the same way.
		/// </summary>
		public override int Read (byte [] buffer, int offset, int count)
		{
			return EndRead (BeginRead (buffer, offset, count, null, null));
		}	

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotSupportedException ("This stream does not support seek operations");
		}

		/// <summary>
		/// Accepts and ignores any length.
		/// </summary>
		public override void SetLength(long value)
		{
		}	

		public override void Write(byte [] buffer, int offset, int count)
		{
			EndWrite (BeginWrite (buffer, offset, count, null, null));
		}	
		
		/// <summary>
		/// Writes the whole array from offset 0. A null array fails on buffer.Length before the
		/// guard runs.
		/// </summary>
		public void Write(byte [] buffer)
		{
			Write (buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Shared guard used by reads, writes, Flush, the client End methods and several connection
		/// properties.
		/// </summary>
		void CheckConnectionAuthenticated ()
		{
			if (!IsAuthenticated)
				throw new InvalidOperationException ("This operation is invalid until it is successfully authenticated");
		}
	}
}
