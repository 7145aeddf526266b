/*
 * Carries typed text messages between hosts over TCP, as a client and, through ComunicatorSXClass,
 * as a server. Each new connection first goes through a handshake that settles whether its frames
 * are encrypted and with which key: ConnectToHostByIP runs it on the client side and
 * AcceptConnection on the server side. AddConnection then registers the connection and starts a
 * reader thread for it, which fills ReadQueue. A single writer thread drains WriteQueue and sends
 * each message to every connection, or only to the one its ConnectionID names. Connections is
 * shared by all these threads under its own lock, and the writer ends whenever that list empties.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Com.Beltetro.RD.Core.CommonUtils.Security;

namespace Com.Beltetro.RD.Core.Communcations
{
    /// <summary>
    /// Carries MessageClass objects over TCP: what is put in WriteQueue is sent, what arrives is put
    /// in ReadQueue. Each frame is its length and its bytes; with SecurityEnabled the bytes are
    /// encrypted with the key made from UserKey (a Guid without hyphens).
    /// </summary>
    public class ClientClass
    {
        /// <summary>
        /// The client encrypts this known text with its key and sends it in the hello. The server
        /// decrypts it with its own key and refuses the connection unless it comes back equal,
        /// which shows both sides hold the same UserKey.
        /// </summary>
        private const string KeyCheck = "XPLAY";

        /// <summary>
        /// Crypto stays null on an unencrypted link. ConnectionID lets a reply be routed back to
        /// this connection only. When TakesAppCommands is false, the reader drops every message
        /// that is not SessionControl.
        /// </summary>
        protected class Connection
        {
            public Guid ConnectionID = PCGuid.NewGuid();
            public TcpClient Client;
            public NetworkStream Stream;
            public DESBaseSecurityClass Crypto;
            public bool TakesAppCommands = true;
        }

        /// <summary>
        /// Both queues are synchronized because reader threads enqueue while the writer thread
        /// dequeues. LWriteQueue is also the lock that guards Writer.
        /// </summary>
        private readonly Queue LReadQueue = Queue.Synchronized(new Queue());
        private readonly Queue LWriteQueue = Queue.Synchronized(new Queue());
        protected readonly ArrayList Connections = new ArrayList();
        private Thread Writer;

        public Queue ReadQueue { get { return LReadQueue; } }
        public Queue WriteQueue { get { return LWriteQueue; } }
        public bool SecurityEnabled { get; set; }
        public string UserKey { get; set; }
        public OSType SystemType { get; set; }
        public HostType AppType { get; set; }

        /// <summary>
        /// Tries each IPv4 address of HostName in the order DNS returns them and stops at the first
        /// that completes the handshake. A failed lookup returns false.
        /// </summary>
        public bool ConnectToHost(string HostName, int Port)
        {
            try
            {
                foreach (IPAddress Address in Dns.GetHostAddresses(HostName))
                {
                    if (Address.AddressFamily == AddressFamily.InterNetwork && ConnectToHostByIP(Address.ToString(), Port))
                        return true;
                }
            }
            catch (SocketException)
            {
            }
            return false;
        }

        public bool ConnectToHostByIP(string IP, int Port)
        {
            Connection Con = new Connection();
            try
            {
                Con.Client = new TcpClient();
                Con.Client.Connect(IPAddress.Parse(IP), Port);
                Con.Stream = Con.Client.GetStream();
                // The handshake reads under a 10 second timeout, so a silent server cannot hang
                // the call. The timeout goes back to infinite once the connection is accepted.
                Con.Stream.ReadTimeout = 10000;
                RSABaseSecurityClass RSA = null;
                byte[] Hello = new byte[0];
                // A secure win2k3 client makes an RSA pair and sends its public key in order to
                // receive the server's key. Any other secure client builds the key from its own
                // UserKey and sends the encrypted check text.
                if (SecurityEnabled && SystemType == OSType.win2k3)
                {
                    RSA = new RSABaseSecurityClass(false);
                    Hello = Encoding.UTF8.GetBytes(RSA.PublicKey);
                }
                else if (SecurityEnabled)
                {
                    Con.Crypto = MakeKey(UserKey);
                    Hello = Con.Crypto.Encrypt(Encoding.UTF8.GetBytes(KeyCheck));
                }
                // Byte 0 of the hello is 1 when security is on, byte 1 is the SystemType, and the
                // public key or encrypted check follows. For example, a secure win2k3 client sends
                // 1, 2, then its public key as UTF-8.
                WriteFrame(Con.Stream, Join(new byte[] { (byte)(SecurityEnabled ? 1 : 0), (byte)SystemType }, Hello));
                byte[] Answer = ReadFrame(Con.Stream);
                // The server answers 1 to accept and 0 to refuse. A refusal or an ended stream
                // closes the socket.
                if (Answer == null || Answer[0] != 1)
                {
                    Con.Client.Close();
                    return false;
                }
                // For win2k3, the answer after byte 0 is the server's UserKey encrypted under this
                // RSA public key. It replaces this instance's UserKey, and the DES key is made
                // from it.
                if (RSA != null)
                {
                    byte[] SealedKey = new byte[Answer.Length - 1];
                    Array.Copy(Answer, 1, SealedKey, 0, SealedKey.Length);
                    UserKey = Encoding.UTF8.GetString(RSA.Decrypt(SealedKey));
                    Con.Crypto = MakeKey(UserKey);
                }
                Con.Stream.ReadTimeout = Timeout.Infinite;
                AddConnection(Con);
                return true;
            }
            catch (Exception)
            {
                // Any failure while connecting or during the handshake, a read timeout included,
                // closes the socket and returns false.
                Con.Client.Close();
                return false;
            }
        }

        /// <summary>
        /// Closes every connection.
        /// </summary>
        public void DisconnectHosts()
        {
            lock (Connections)
            {
                // Closing each client ends its reader thread. That thread's own Remove call then
                // finds nothing, because the list has already been cleared.
                foreach (Connection Con in Connections) Con.Client.Close();
                Connections.Clear();
            }
        }

        /// <summary>
        /// The server's side of a new connection: checks the client's key, or hands a win2k3
        /// client the key under its RSA public key. A client without security is taken, but only
        /// its SessionControl messages are read.
        /// </summary>
        protected void AcceptConnection(TcpClient Client)
        {
            Connection Con = new Connection();
            Con.Client = Client;
            try
            {
                Con.Stream = Client.GetStream();
                Con.Stream.ReadTimeout = 10000;
                byte[] Hello = ReadFrame(Con.Stream);
                // Bytes 0 and 1 are the client's security flag and SystemType, as
                // ConnectToHostByIP writes them. The rest is the public key or the encrypted check
                // text.
                bool ClientSecure = Hello[0] == 1;
                byte[] Rest = new byte[Hello.Length - 2];
                Array.Copy(Hello, 2, Rest, 0, Rest.Length);
                byte[] Answer = new byte[] { 1 };
                if (!SecurityEnabled && ClientSecure)
                {
                    Answer[0] = 0;
                }
                else if (SecurityEnabled && !ClientSecure)
                {
                    Con.TakesAppCommands = false;
                }
                else if (SecurityEnabled && (OSType)Hello[1] == OSType.win2k3)
                {
                    RSABaseSecurityClass RSA = new RSABaseSecurityClass(false);
                    RSA.PublicKey = Encoding.UTF8.GetString(Rest);
                    // The answer becomes 1 followed by the encrypted key, which the client reads
                    // starting at index 1.
                    Answer = Join(Answer, RSA.Encrypt(Encoding.UTF8.GetBytes(UserKey)));
                    Con.Crypto = MakeKey(UserKey);
                }
                else if (SecurityEnabled)
                {
                    Con.Crypto = MakeKey(UserKey);
                    if (Encoding.UTF8.GetString(Con.Crypto.Decrypt(Rest)) != KeyCheck) Answer[0] = 0;
                }
                // A refusal is still written, so the client's ConnectToHostByIP returns false
                // instead of waiting out its timeout.
                WriteFrame(Con.Stream, Answer);
                if (Answer[0] == 0)
                {
                    Client.Close();
                    return;
                }
                Con.Stream.ReadTimeout = Timeout.Infinite;
                AddConnection(Con);
            }
            catch (Exception)
            {
                Client.Close();
            }
        }

        /// <summary>
        /// The connection gets its own reader thread. Writer is checked and set under the
        /// LWriteQueue lock, the same lock WriteMessages holds when it clears Writer, so two
        /// writers never run at once.
        /// </summary>
        private void AddConnection(Connection Con)
        {
            lock (Connections) Connections.Add(Con);
            Thread Reader = new Thread(() => ReadConnection(Con));
            Reader.IsBackground = true;
            Reader.Start();
            lock (LWriteQueue)
            {
                if (Writer == null)
                {
                    Writer = new Thread(WriteMessages);
                    Writer.IsBackground = true;
                    Writer.Start();
                }
            }
        }

        /// <summary>
        /// Reads frames until the stream ends or a read fails, then drops the connection. A frame
        /// is decrypted when the link has a key; byte 0 is the MessageType and the rest is UTF-8
        /// text. Empty frames are skipped.
        /// </summary>
        private void ReadConnection(Connection Con)
        {
            try
            {
                byte[] Frame;
                while ((Frame = ReadFrame(Con.Stream)) != null)
                {
                    if (Con.Crypto != null) Frame = Con.Crypto.Decrypt(Frame);
                    if (Frame.Length == 0) continue;
                    MessageClass Msg = new MessageClass((MessageType)Frame[0]);
                    if (!Con.TakesAppCommands && Msg.Type != MessageType.SessionControl) continue;
                    Msg.SendMessage(Encoding.UTF8.GetString(Frame, 1, Frame.Length - 1));
                    // Stamping the ConnectionID means a reply queued with the same ID goes back
                    // only to this connection.
                    Msg.ConnectionID = Con.ConnectionID;
                    LReadQueue.Enqueue(Msg);
                }
            }
            catch (Exception)
            {
            }
            lock (Connections) Connections.Remove(Con);
            Con.Client.Close();
        }

        private void WriteMessages()
        {
            while (true)
            {
                // An empty queue is polled every 3 ms.
                if (LWriteQueue.Count == 0)
                {
                    // With no connection left the writer ends; AddConnection starts it again.
                    lock (LWriteQueue) lock (Connections) if (Connections.Count == 0) { Writer = null; return; }
                    Thread.Sleep(3);
                    continue;
                }
                MessageClass Msg = (MessageClass)LWriteQueue.Dequeue();
                // The type byte is placed in front of the text before encryption, so each
                // connection encrypts the same plain bytes with its own key.
                byte[] Plain = Join(new byte[] { (byte)Msg.Type }, Encoding.UTF8.GetBytes(Msg.ReadMessage()));
                Connection[] Targets;
                // Sending works from a copy of the list, so the lock is not held during network
                // writes and readers can remove connections in the meantime.
                lock (Connections) Targets = (Connection[])Connections.ToArray(typeof(Connection));
                foreach (Connection Con in Targets)
                {
                    // An empty ConnectionID sends the message to every connection. Any other ID
                    // sends it only to the matching connection, and to none if that connection is
                    // gone.
                    if (Msg.ConnectionID != Guid.Empty && Msg.ConnectionID != Con.ConnectionID) continue;
                    try
                    {
                        WriteFrame(Con.Stream, Con.Crypto != null ? Con.Crypto.Encrypt(Plain) : Plain);
                    }
                    catch (Exception)
                    {
                        // A failed write closes the client. That ends its reader loop, which then
                        // removes the connection from Connections.
                        Con.Client.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Both ends build the same DES key from the Guid text in UserKey. The Guid's 16 bytes are
        /// the key and the same bytes reversed are the IV. A UserKey that is not a Guid throws
        /// here.
        /// </summary>
        private static DESBaseSecurityClass MakeKey(string UserKey)
        {
            byte[] Key = new Guid(UserKey).ToByteArray();
            byte[] IV = (byte[])Key.Clone();
            Array.Reverse(IV);
            return new DESBaseSecurityClass(Key, IV);
        }

        private static byte[] Join(byte[] First, byte[] Second)
        {
            byte[] Both = new byte[First.Length + Second.Length];
            First.CopyTo(Both, 0);
            Second.CopyTo(Both, First.Length);
            return Both;
        }

        /// <summary>
        /// A frame is a 4-byte length in BitConverter's machine byte order, followed by the bytes.
        /// The lock keeps these two writes from interleaving with another thread's write to the
        /// same stream.
        /// </summary>
        private static void WriteFrame(NetworkStream Stream, byte[] Frame)
        {
            lock (Stream)
            {
                Stream.Write(BitConverter.GetBytes(Frame.Length), 0, 4);
                Stream.Write(Frame, 0, Frame.Length);
            }
        }

        /// <summary>
        /// Returns null when the connection has ended.
        /// </summary>
        private static byte[] ReadFrame(NetworkStream Stream)
        {
            byte[] Length = ReadBytes(Stream, 4);
            return Length == null ? null : ReadBytes(Stream, BitConverter.ToInt32(Length, 0));
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked for. A Read of 0 means the peer
        /// closed and is reported as null. A Count of 0 returns an empty array straight away.
        /// </summary>
        private static byte[] ReadBytes(NetworkStream Stream, int Count)
        {
            byte[] Buffer = new byte[Count];
            int Done = 0;
            while (Done < Count)
            {
                int Read = Stream.Read(Buffer, Done, Count - Done);
                if (Read == 0) return null;
                Done += Read;
            }
            return Buffer;
        }
    }

    /// <summary>
    /// A ClientClass that can also be the server: StartServer listens on HostIP, or on the address
    /// of HostName, at HostPort.
    /// </summary>
    public class ComunicatorSXClass : ClientClass
    {
        private TcpListener Listener;

        /// <summary>
        /// HostName and HostIP share this one field, and HostIsIP tells which was set last.
        /// </summary>
        private string Host;
        private bool HostIsIP;

        /// <summary>The name to listen on; setting it drops HostIP.</summary>
        public string HostName { get { return HostIsIP ? null : Host; } set { Host = value; HostIsIP = false; } }

        /// <summary>The address to listen on; setting it drops HostName.</summary>
        public string HostIP { get { return HostIsIP ? Host : null; } set { Host = value; HostIsIP = true; } }
        public int HostPort { get; set; }

        public void StartServer()
        {
            IPAddress Address = null;
            // HostIP wins when it is set; otherwise the first IPv4 address of HostName is used.
            if (!string.IsNullOrEmpty(HostIP))
                Address = IPAddress.Parse(HostIP);
            else
                foreach (IPAddress Found in Dns.GetHostAddresses(HostName))
                    if (Address == null && Found.AddressFamily == AddressFamily.InterNetwork) Address = Found;
            TcpListener Server = new TcpListener(Address, HostPort);
            Server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Server.Start();
            Listener = Server;
            // The acceptor thread loops on AcceptTcpClient and runs each client's handshake on its
            // own thread, so a slow handshake does not hold up the next accept.
            Thread Acceptor = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient Client = Server.AcceptTcpClient();
                        new Thread(() => AcceptConnection(Client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped by StopServer.
                }
            });
            Acceptor.IsBackground = true;
            Acceptor.Start();
        }

        /// <summary>
        /// Stopping the listener makes AcceptTcpClient throw, which ends the acceptor loop.
        /// DisconnectHosts then closes every connection in the shared list, including those made
        /// with ConnectToHost.
        /// </summary>
        public void StopServer()
        {
            if (Listener != null) Listener.Stop();
            Listener = null;
            DisconnectHosts();
        }
    }
}
