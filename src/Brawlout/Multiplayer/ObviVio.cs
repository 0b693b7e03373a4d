/*
 * Provides the multiplayer transports and a shared symmetric cipher. The Steam transport drains
 * incoming peer-to-peer packets in every Update and hands them to the base class as reliable data.
 * It sends on Steam's reliable channel and uses callbacks registered in Initialize to accept or
 * fail sessions for stations the base class knows. The TCP client runs its socket, optional TLS
 * handshake and read loop on a background thread started by Connect, and reports through
 * base-class hooks. AESWrapper holds one process-wide key and IV created by InitializeCryptor,
 * which must run before EncryptMessage or DecryptMessage.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using BeldeTec.Core;
using UnityEngine;

namespace Brawlout.Multiplayer
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using BeldeTec.Core;
    using UnityEngine;

    /// <summary>
    /// Maps each station id directly onto a 64-bit Steam id, so the same ulong identifies a peer
    /// both here and in the base class.
    /// </summary>
    public class SteamMultiplayerTransport : MultiplayerTransport
    {
        /// <summary>
        /// Receives every incoming packet in Update and is overwritten on each read. It is
        /// allocated only when Steam was initialized.
        /// </summary>
        protected byte[] _receiveBuffer;
        private Steamworks.Callback<Steamworks.P2PSessionRequest_t> _p2pSessionRequestCallback;
        private Steamworks.Callback<Steamworks.P2PSessionConnectFail_t> _p2pSessionConnectFailCallback;

        public SteamMultiplayerTransport()
        {
        }

        /// <summary>
        /// Calls the base setup first. If Steam is not running, the buffer and callbacks stay null,
        /// and Update and OnApplicationQuit both tolerate that state.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (SteamManager.Initialized)
            {
                _receiveBuffer = new byte[TMP_BUFFER_SIZE];
                // Keeping the created callback objects in fields holds the registrations for the
                // transport's lifetime, until OnApplicationQuit unregisters them.
                _p2pSessionRequestCallback = Steamworks.Callback<Steamworks.P2PSessionRequest_t>.Create(OnP2PSessionRequest);
                _p2pSessionConnectFailCallback = Steamworks.Callback<Steamworks.P2PSessionConnectFail_t>.Create(OnP2PSessionConnectFail);
            }
            else
            {
                LOG_ERR("Steam manager not initialized!");
            }
        }

        /// <summary>
        /// Unregisters the Steam callbacks only when the base quit handling reports success, and
        /// passes that result on. The null checks allow quitting after an initialization without
        /// Steam, and clearing the fields makes a repeated call harmless.
        /// </summary>
        protected override bool OnApplicationQuit()
        {
            if (base.OnApplicationQuit())
            {
                if (_p2pSessionRequestCallback != null)
                {
                    _p2pSessionRequestCallback.Unregister();
                    _p2pSessionRequestCallback = null;
                }

                if (_p2pSessionConnectFailCallback != null)
                {
                    _p2pSessionConnectFailCallback.Unregister();
                    _p2pSessionConnectFailCallback = null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs before base.Update, so that packets read from Steam in this frame are already
        /// handed to the base class when its own per-frame work runs.
        /// </summary>
        protected override void Update()
        {
            if (!SteamManager.Initialized)
                return;

            uint packetSize;
            Steamworks.CSteamID remoteId;

            // Loops until Steam reports no queued packet on channel 0, so a burst of packets is
            // consumed within a single frame rather than one per frame.
            while (Steamworks.SteamNetworking.IsP2PPacketAvailable(out packetSize, 0))
            {
                if (Steamworks.SteamNetworking.ReadP2PPacket(_receiveBuffer, 1024u, out packetSize, out remoteId, 0))
                {
                    // Every packet is passed on as reliable data with the sender's raw 64-bit id,
                    // and only the first packetSize bytes of the shared buffer are valid.
                    ReceivedReliable(remoteId.m_SteamID, _receiveBuffer, (int)packetSize);
                }
            }

            base.Update();
        }

        /// <summary>
        /// Returns false without sending when the id is invalid or names a lobby rather than a
        /// user, so callers can treat false as not sent.
        /// </summary>
        public override bool SendReliable(ulong stationId, byte[] data, int size)
        {
            Steamworks.CSteamID steamId = new Steamworks.CSteamID(stationId);
            if (steamId.IsValid() && !steamId.IsLobby())
                return Steamworks.SteamNetworking.SendP2PPacket(steamId, data, (uint)size, Steamworks.EP2PSend.k_EP2PSendReliable, 0);

            return false;
        }

        /// <summary>
        /// Closes the Steam session only for a valid non-lobby user id while Steam is running, and
        /// otherwise reports false.
        /// </summary>
        public override bool Disconnect(ulong stationId)
        {
            Steamworks.CSteamID steamId = new Steamworks.CSteamID(stationId);
            if (!steamId.IsLobby() && steamId.IsValid() && SteamManager.Initialized)
                return Steamworks.SteamNetworking.CloseP2PSessionWithUser(steamId);

            return false;
        }

        /// <summary>
        /// Opening a connection here is only a connect message sent through the session, because
        /// Steam creates the peer session on demand when the first packet arrives.
        /// </summary>
        internal override void ConnectToStation(MultiplayerStation station)
        {
            MultiplayerSession.Instance.SendConnectMessage(station);
        }

        internal override void SendAuthenticationMessage(ulong stationId)
        {
            uint ticketSize;
            // Asks for at most one byte less than the buffer holds, which leaves room to shift the
            // ticket right by one and prepend the message type.
            Steamworks.HAuthTicket ticket = Steamworks.SteamUser.GetAuthSessionTicket(_tmpBuffer, _tmpBuffer.Length - 1, out ticketSize);

            if (ticket != Steamworks.HAuthTicket.Invalid && ticketSize > 0)
            {
                // Copies from the end backwards so that no byte is overwritten before it has
                // moved. For a 240-byte ticket, bytes 0..239 move to 1..240 and 241 bytes are
                // sent.
                for (int i = (int)ticketSize - 1; i >= 0; i--)
                {
                    _tmpBuffer[i + 1] = _tmpBuffer[i];
                }

                _tmpBuffer[0] = 3;
                SendReliable(stationId, _tmpBuffer, (int)ticketSize + 1);
            }
        }

        private void OnP2PSessionRequest(Steamworks.P2PSessionRequest_t response)
        {
            // A session request is accepted only while connections are being accepted and the
            // remote id resolves to a known station. Any other request gets no reply.
            if (_acceptingConnections && CanSendReceive(response.m_steamIDRemote.m_SteamID) != null)
            {
                Steamworks.SteamNetworking.AcceptP2PSessionWithUser(response.m_steamIDRemote);
            }
        }

        /// <summary>
        /// A failed session for a known station is reported as a disconnect. Failures from unknown
        /// ids are ignored.
        /// </summary>
        private void OnP2PSessionConnectFail(Steamworks.P2PSessionConnectFail_t response)
        {
            MultiplayerStation station = CanSendReceive(response.m_steamIDRemote.m_SteamID);
            if (station != null)
            {
                FireOnDisconnect(station);
            }
        }

    }
}

namespace ObviVio
{
    using BeldeTec.Core;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections.Generic;
    using System.Threading;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Security;
    using System.Security.Authentication;

    /// <summary>
    /// Each instance owns at most one socket and one reader thread. Connect returns immediately,
    /// and all blocking work happens on that thread.
    /// </summary>
    public class NordevexTcpClient : NordevexTcpClientBase
    {
        private TcpClient _tcpClient;
        private SslStream _sslStream;
        private SslProtocols _sslProtocols;
        private bool _useSsl;
        private X509Certificate2Collection _x509Certificate;

        /// <summary>
        /// Creates a plain TCP client with no TLS.
        /// </summary>
        public NordevexTcpClient(EndPoint endPoint)
        {
            this.ExtractAddress(endPoint);

            _useSsl = false;
        }

        /// <summary>
        /// Creates a client that performs a TLS handshake with the given protocols after the socket
        /// connects. The collection built here is what the handshake passes as client certificates.
        /// </summary>
        public NordevexTcpClient(EndPoint endPoint, SslProtocols secureProtocols)
        {
            this.ExtractAddress(endPoint);
            _sslProtocols = secureProtocols;
            _useSsl = true;

            _x509Certificate = new X509Certificate2Collection();
            _x509Certificate.Add(new X509Certificate());          
        }

        public override bool IsConnected
        {
            // Connected only while the socket exists, the socket reports itself connected, and the
            // base class also considers the client connected.
            get { return _tcpClient != null && _tcpClient.Connected && base.IsConnected; }
        }

        internal override void Connect()
        {
            try
            {
                // A missing host fails through CloseWithError, so callers see the same error path
                // as for a failed socket connect.
                if (_host == null)
                {
                    CloseWithError(new Exception("Address Missing!"));
                    return;
                }

                // Refuses to start a second reader while the previous one is still running, since
                // both would share the same socket and stream fields.
                if (_readThread != null && _readThread.IsAlive && _readThread.ThreadState != ThreadState.Stopped)
                {
                    CloseWithError(new Exception("Reader thread not dead!"));
                    return;
                }

                _readThread = new Thread(ReadThread) { Name = "Tcp Reader thread" };
                // As a background thread, the reader never keeps the process alive when the
                // application exits.
                _readThread.IsBackground = true;
                _readThread.Start();
            }
            catch (Exception ex)
            {
                CloseWithError(ex);
            }
        }

        public override void Close(bool fireEvent)
        {
            // Each field is cleared before its object is closed, so a second Close that runs while
            // the first is still in progress finds nothing left to close. The finally block clears
            // both fields even if closing throws. The base Close always runs, even when nothing
            // was open.
            if (_sslStream != null || _tcpClient != null)
            {
                try
                {
                    if (_sslStream != null)
                    {
                        SslStream sslStream = _sslStream;
                        _sslStream = null;
                        sslStream.Close();
                    }

                    if (_tcpClient != null)
                    {
                        TcpClient tcpClient = _tcpClient;
                        _tcpClient = null;
                        tcpClient.Close();
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("NordevexTcpClient Close exception " + ex.ToString());
                }
                finally
                {
                    _tcpClient = null;
                    _sslStream = null;
                }
            }

            base.Close(fireEvent);
        }

        /// <summary>
        /// Returns silently when the range exceeds the buffer or the client is not connected. Any
        /// write failure closes the client with that error, so a broken connection shows up as a
        /// closed client.
        /// </summary>
        public override void Send(byte[] sendBuffer, int offset, int length)
        {
            if (sendBuffer == null || sendBuffer.Length < offset + length)
                return;

            if (!IsConnected)
                return;

            try
            {
                if (_useSsl)
                {
                    _sslStream.Write(sendBuffer, offset, length);
                    _sslStream.Flush();
                }
                else
                {
                    Stream stream = _tcpClient.GetStream();
                    stream.Write(sendBuffer, offset, length);
                    stream.Flush();
                }
            }
            catch (Exception ex)
            {
                CloseWithError(ex);
            }
        }

        /// <summary>
        /// Sends each segment in order as a separate, flushed write. If one segment fails, the
        /// client closes and the segments after it are dropped by the IsConnected check.
        /// </summary>
        public override void Send(List<ArraySegment<byte>> fragments)
        {
            if (fragments == null || fragments.Count == 0)
                return;

            for (int i = 0; i < fragments.Count; i++)
            {
                Send(fragments[i].Array, fragments[i].Offset, fragments[i].Count);
            }
        }

        /// <summary>
        /// Connects, authenticates if TLS is on, and then reads on this thread. Every exception
        /// along the way, from connect refused to handshake failure to reset, ends in
        /// CloseWithError.
        /// </summary>
        private void ReadThread()
        {
            try
            {
                Stream stream = null;

                if (BeldeTecApi.Platform.ExtraDebug)
                    BeldeTecApi.Platform.DebugMsg("try connect: " + _host + ":" + _port);

                _tcpClient = new TcpClient();
                _tcpClient.Connect(_host, _port);
                // The socket receive buffer is set to the same size as the read array below, so
                // one Read can return up to that many bytes.
                _tcpClient.ReceiveBufferSize = READ_BUFFER_SIZE;

                byte[] readBuffer = new byte[READ_BUFFER_SIZE];

                if (_useSsl)
                {
                    // The second argument leaves the inner network stream open when the TLS stream
                    // closes, which is why Close also closes the TcpClient itself.
                    _sslStream = new SslStream(_tcpClient.GetStream(), true, new RemoteCertificateValidationCallback(NordevexTcpClientBase.ValidateServerCertificate));
                    // Server identity is checked against the host name, and the final argument
                    // asks for certificate revocation to be checked.
                    _sslStream.AuthenticateAsClient(_host, _x509Certificate, _sslProtocols, true);
                    stream = _sslStream;
                }
                else
                {
                    stream = _tcpClient.GetStream();
                }

                if (BeldeTecApi.Platform.ExtraDebug)
                    BeldeTecApi.Platform.DebugMsg("CONNECTED: " + _host + ":" + _port);

                // The initialized flag is set before OnConnected, so handlers called there already
                // see a ready client.
                _initialized = true;
                OnConnected();

                int bytesRead = 0;
                // Read returns 0 when the peer closes the connection cleanly, which leaves the
                // loop and closes the client with the close event fired. Each chunk is delivered
                // with its actual length, and one chunk may hold part of a message or several
                // messages.
                while ((bytesRead = stream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    OnDataReceived(readBuffer, 0, bytesRead);
                }

                Close(true);
            }
            catch (Exception ex)
            {
                CloseWithError(ex);
            }
        }
    }

    /// <summary>
    /// Returns a TLS client when SSL protocols are given and a plain client otherwise, typed as the
    /// shared base class.
    /// </summary>
    public static class NordevexTcpClientFactory
    {

        internal static NordevexTcpClientBase GetNordevexTcpClientInstnace(EndPoint endPoint, SslProtocols m_SecureProtocols)
        {
            return new NordevexTcpClient(endPoint, m_SecureProtocols);
        }

        internal static NordevexTcpClientBase GetNordevexTcpClientInstnace(EndPoint endPoint)
        {
            return new NordevexTcpClient(endPoint);
        }
    }


    /// <summary>
    /// Event arguments for data.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataEventArgs"/> class.
        /// </summary>
        public DataEventArgs()
        {

        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>The offset.</value>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; set; }
    }

    /// <summary>
    /// The event arguments for message string data.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageEventArgs"/> class.
        /// </summary>
        public MessageEventArgs()
        {

        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data { get; set; }
    }

    /// <summary>
    /// The event arguments for errors.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; private set; }
    }
}


/// <summary>
/// Aesencryption
/// </summary>
public static class AESWrapper
{
    #region Fields
    /// <summary>
    /// One process-wide cipher instance and its keys, shared by every caller. They remain null
    /// until InitializeCryptor runs.
    /// </summary>
    static Rijndael _aesCryptor = null;
    static AESCryptoKeys _cryptoKeys;
    private static bool _isInitialized = false;
    #endregion

    #region Methods
    /// <summary>
    /// Initializes the cryptor.
    /// </summary>
    public static void InitializeCryptor()
    {
        // Runs only once, so later calls keep the first random key and IV. Without this guard,
        // text encrypted earlier could no longer be decrypted.
        if (!_isInitialized)
        {
            // Initialize a new instance of the Rijndael
            // class.  This generates a new key and initialization
            // vector (IV).
            _aesCryptor = Rijndael.Create();
            // Zero padding fills the last 16-byte block with zero bytes. For example, 19 UTF-8
            // bytes become 32 encrypted bytes, and the decrypt side strips the zeros again.
            _aesCryptor.Padding = PaddingMode.Zeros;
            // Exposes the same key and IV as Base64 text, so that another party can decrypt the
            // messages this class produces.
            _cryptoKeys = new AESCryptoKeys() { Key = Convert.ToBase64String(_aesCryptor.Key), IV = Convert.ToBase64String(_aesCryptor.IV) };
            _isInitialized = true;
        }
    }

    /// <summary>
    /// Encrypts the message.
    /// </summary>
    /// <param name="plainText">The plain text.</param>
    /// <returns>encrypted string in base 64</returns>
    public static string EncryptMessage(string plainText)
    {
        if (_aesCryptor == null)
        {
            Debug.LogError("Cryptor not initialized!");
            return null;
        }

        try
        {
            // Null or empty text returns null, just like the uninitialized and failing cases, so
            // callers cannot tell these cases apart by the return value.
            if (plainText == null || plainText.Length <= 0)
                return null;
            byte[] encrypted;

            // Create an encryptor to perform the stream transform.
            ICryptoTransform encryptor = _aesCryptor.CreateEncryptor(_aesCryptor.Key,
                                                                    _aesCryptor.IV);

            // Create the streams used for encryption.
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                // Each call uses the shared key and IV, so equal plaintexts always produce equal
                // ciphertexts.
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt,
                        encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(plainText);
                    }
                    // Runs only after the writer is disposed, which flushes the text and makes the
                    // crypto stream write its final padded block. Reading the array earlier would
                    // miss that block.
                    encrypted = msEncrypt.ToArray();
                }
            }

            return Convert.ToBase64String(encrypted);
        }
        catch (Exception ex)
        {
            Debug.LogError("AESCryptor exception: " + ex.Message + ' ' + ex.StackTrace);
            return null;
        }
    }

    /// <summary>
    /// Returns null before InitializeCryptor has run.
    /// </summary>
    public static AESCryptoKeys GetEncryptionKeys()
    {
        return _cryptoKeys;
    }

    /// <summary>
    /// Decrypts the message.
    /// </summary>
    /// <param name="encryptedBytes">The encrypted bytes.</param>
    /// <returns></returns>
    public static string DecryptMessage(byte[] encryptedBytes)
    {
        if (_aesCryptor == null)
        {
            Debug.LogError("Cryptor not initialized!");
            return null;
        }

        // Returns null for null or empty input before any decryption is attempted.
        if (encryptedBytes == null || encryptedBytes.Length <= 0)
            return null;

        try
        {
            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create a decryptor to perform the stream transform.
            ICryptoTransform decryptor = _aesCryptor.CreateDecryptor(_aesCryptor.Key,
                                                                    _aesCryptor.IV);

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt,
                        decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        plaintext = srDecrypt.ReadToEnd().TrimEnd('\0');
                    }
                }
            }
            return plaintext;
        }
        catch (Exception ex)
        {
            Debug.LogError("AESCryptor exception: " + ex.Message + ' ' + ex.StackTrace);
            return null;
        }
    }

    public static string DecryptMessage(string encryptedMessage)
    {
        if (string.IsNullOrEmpty(encryptedMessage))
            return null;

        // Invalid Base64 makes Convert.FromBase64String throw a FormatException here, outside the
        // byte overload's try block, so that exception reaches the caller.
        return DecryptMessage(Convert.FromBase64String(encryptedMessage));
    }

    /// <summary>
    /// Initializes the cipher if needed, encrypts a sample, decrypts it again, and prints both
    /// texts to the console for comparison. Errors are printed rather than thrown.
    /// </summary>
    public static void Test()
    {
        try
        {
            //Initialize new aes instance with rijndael key & IV
            InitializeCryptor();

            string original = "NORDEVEX Encryption test!\nTrickmessage eh ? $$";

            string original64 = AESWrapper.EncryptMessage(original);

            string test = original + '\n';
            test += Convert.ToBase64String(_aesCryptor.Key) + '\n';
            test += Convert.ToBase64String(_aesCryptor.IV) + '\n';
            test += original64 + '\n';

            // Decrypt the bytes to a string.
            string roundtrip = AESWrapper.DecryptMessage(original64);

            //Display the original data and the decrypted data.
            System.Console.WriteLine("Original:   {0}", original);
            System.Console.WriteLine("Round Trip: {0}", roundtrip);
        }
        catch (Exception e)
        {
            System.Console.WriteLine("Error: {0}", e.Message);
        }
    }
    #endregion
}
