// Net: a small working replacement for XNA's Microsoft.Xna.Framework.Net System Link, over LiteNetLib 2.1.5 on
// loopback, with the members the game calls. A game process hosts a session (a LiteNetLib server on the first free
// UDP port of FITBA_NET_PORT .. +7, default 31000, at FITBA_NET_HOST, default 127.0.0.1); another game process on
// the same machine finds it by asking those ports at that address only (no broadcast, no other address) and joins
// it. The host relays gamers, ready flags, StartGame/EndGame and SendData between the clients, and the session
// events are raised from NetworkSession.Update on the game thread. Find and Join finish (within a short bound) before
// Begin* returns and call their callback there, on the caller's thread, because the game's callbacks rebuild menus.
// LIVE (PlayerMatch) sessions behave like System Link here, but the game gates them behind its trial check.
// Invites are LIVE only: InviteAccepted is never raised and EndJoinInvited throws a NetworkException.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        /// <summary>
        /// NetworkSessionType has no Ranked member here, unlike XNA's.
        /// </summary>
        Local,
        SystemLink,
        PlayerMatch
    }

    public enum SendDataOptions
    {
        None,
        Reliable,
        InOrder,
        ReliableInOrder
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// PacketWriter is empty here, unlike XNA's, which derives from BinaryWriter and adds writers
    /// for vectors, matrices and the like, so game data can only go through the byte-array SendData
    /// overloads.
    /// </summary>
    public class PacketWriter
    {
    }

    /// <summary>
    /// PacketReader is empty too, unlike XNA's, which derives from BinaryReader, so only the
    /// byte-array ReceiveData is there to read packets.
    /// </summary>
    public class PacketReader
    {
    }

    public class NetworkSessionProperties : List<int?>
    {
        public NetworkSessionProperties() : base(new int?[8])
        {
        }
    }

    /// <summary>
    /// QualityOfService has public fields here where XNA has read-only properties, and only these
    /// two exist. BeginFind sets AverageRoundtripTime once per host, to the time from sending its
    /// requests to that host's answer, so it is one measurement rather than an average.
    /// </summary>
    public class QualityOfService
    {
        public bool IsAvailable;
        public TimeSpan AverageRoundtripTime;
    }

    public class NetworkGamer : Gamer
    {
        public bool IsLocal;
        /// <summary>
        /// Nothing in this stub sets IsTalking, so it stays false, whereas XNA reports whether the
        /// gamer is talking over voice chat.
        /// </summary>
        public bool IsTalking;
        internal NetworkSession Session;
        internal byte Id;
        internal NetPeer Peer;
        internal bool mIsReady;

        public bool IsReady
        {
            get { return mIsReady; }
            set
            {
                if (mIsReady != value)
                {
                    mIsReady = value;
                    if (IsLocal && Session != null)
                    {
                        Session.SendReady(this);
                    }
                }
            }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        public SignedInGamer SignedInGamer;
        internal Queue<KeyValuePair<NetworkGamer, byte[]>> mIncoming = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        public LocalNetworkGamer(SignedInGamer signedInGamer)
        {
            SignedInGamer = signedInGamer;
            Gamertag = signedInGamer.Gamertag;
            IsLocal = true;
        }

        public bool IsDataAvailable
        {
            get { return mIncoming.Count > 0; }
        }

        public void SendData(byte[] data, int offset, int count, SendDataOptions options)
        {
            if (Session != null)
            {
                Session.Send(this, data, offset, count, options, null);
            }
        }

        public void SendData(byte[] data, int offset, int count, SendDataOptions options, NetworkGamer recipient)
        {
            if (Session != null)
            {
                Session.Send(this, data, offset, count, options, recipient);
            }
        }

        // Copies as much of the packet as fits in data and returns the packet's whole length.
        public int ReceiveData(byte[] data, out NetworkGamer sender)
        {
            if (mIncoming.Count == 0)
            {
                sender = null;
                return 0;
            }
            KeyValuePair<NetworkGamer, byte[]> packet = mIncoming.Dequeue();
            Array.Copy(packet.Value, data, Math.Min(packet.Value.Length, data.Length));
            sender = packet.Key;
            return packet.Value.Length;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public NetworkGamer Gamer;
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public NetworkGamer Gamer;
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndReason EndReason;
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public SignedInGamer Gamer;
    }

    public class AvailableNetworkSession
    {
        public string HostGamertag;
        public int CurrentGamerCount;
        public int OpenPublicGamerSlots;
        public NetworkSessionProperties SessionProperties = new NetworkSessionProperties();
        public QualityOfService QualityOfService = new QualityOfService();
        internal IPEndPoint EndPoint;
        internal NetworkSessionType SessionType;
    }

    /// <summary>
    /// This is a plain mutable List here, where XNA's collection is read-only, and Dispose only
    /// sets IsDisposed and releases nothing.
    /// </summary>
    public class AvailableNetworkSessionCollection : List<AvailableNetworkSession>, IDisposable
    {
        public bool IsDisposed;

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class NetworkSession : IDisposable
    {
        private class Result : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
            public object Value;
            public NetworkException Error;
        }

        private struct Packet
        {
            public LocalNetworkGamer To;
            public NetworkGamer From;
            public byte[] Data;
        }

        private const string Key = "Fitba System Link";
        private const int PortCount = 8;
        private const int FindMilliseconds = 300;
        private const int JoinMilliseconds = 3000;
        private const byte Everyone = 255;
        private const byte MsgWelcome = 1;
        private const byte MsgJoined = 2;
        private const byte MsgLeft = 3;
        private const byte MsgReady = 4;
        private const byte MsgStart = 5;
        private const byte MsgEnd = 6;
        private const byte MsgData = 7;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>
        /// AllGamers and LocalGamers are public mutable lists here, unlike XNA's read-only gamer
        /// collections, so game code could change them without the session knowing.
        /// </summary>
        public List<NetworkGamer> AllGamers = new List<NetworkGamer>();
        public List<LocalNetworkGamer> LocalGamers = new List<LocalNetworkGamer>();
        public NetworkGamer Host;
        public bool IsHost;
        public bool IsDisposed;
        public int MaxGamers;

        private NetManager mManager;
        private NetPeer mHostPeer;
        private NetworkSessionType mType;
        private NetworkSessionProperties mProperties;
        private int mPrivateSlots;
        private byte mNextId = 1;
        private bool mPlaying;
        private bool mWelcomed;
        private bool mEnded;
        private volatile byte[] mAdvert;
        private readonly object mLock = new object();
        private List<Action> mNetQueue = new List<Action>();
        private List<Action> mEvents = new List<Action>();
        private List<Packet> mLoopback = new List<Packet>();

        private NetworkSession(NetworkSessionType type, bool isHost)
        {
            mType = type;
            IsHost = isHost;
            EventBasedNetListener listener = new EventBasedNetListener();
            listener.ConnectionRequestEvent += request =>
            {
                string key = null;
                string gamertag = null;
                try
                {
                    key = request.Data.GetString();
                    gamertag = request.Data.GetString();
                }
                catch (Exception)
                {
                }
                Queue(() => OnConnectionRequest(request, key, gamertag));
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                DisconnectReason reason = info.Reason;
                Queue(() => OnPeerDisconnected(peer, reason));
            };
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                byte[] message = reader.GetRemainingBytes();
                Queue(() => OnReceive(peer, new NetDataReader(message), method));
            };
            listener.NetworkReceiveUnconnectedEvent += (point, reader, messageType) => OnFindRequest(point, reader);
            mManager = new NetManager(listener);
            mManager.UnsyncedEvents = true;
            mManager.AutoRecycle = true;
            mManager.IPv6Enabled = false;
            mManager.UnconnectedMessagesEnabled = isHost;
        }

        public bool IsEveryoneReady
        {
            get { return AllGamers.Count > 0 && AllGamers.TrueForAll(g => g.IsReady); }
        }

        // The address System Link uses (FITBA_NET_HOST, default 127.0.0.1) and the first of its ports (FITBA_NET_PORT).
        private static IPAddress Address
        {
            get
            {
                IPAddress address;
                if (IPAddress.TryParse(Environment.GetEnvironmentVariable("FITBA_NET_HOST"), out address))
                {
                    return address;
                }
                return IPAddress.Loopback;
            }
        }

        private static int BasePort
        {
            get
            {
                int port;
                if (int.TryParse(Environment.GetEnvironmentVariable("FITBA_NET_PORT"), out port) && port > 0 && port < 65536 - PortCount)
                {
                    return port;
                }
                return 31000;
            }
        }

        // Where a finder or a client binds: loopback when the session address is loopback.
        private static IPAddress LocalAddress
        {
            get { return IPAddress.IsLoopback(Address) ? IPAddress.Loopback : IPAddress.Any; }
        }

        /// <summary>
        /// maxLocalGamers is ignored here, and exactly one local gamer joins: the first signed-in
        /// profile. Even a Local session binds a UDP port and answers finders, whereas XNA's Local
        /// type uses no network at all.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession(sessionType, true);
            session.MaxGamers = maxGamers;
            session.mPrivateSlots = privateGamerSlots;
            session.mProperties = sessionProperties ?? new NetworkSessionProperties();
            bool started = false;
            for (int i = 0; i < PortCount && !started; i++)
            {
                started = IsPortFree(BasePort + i) && session.mManager.Start(Address, IPAddress.IPv6Any, BasePort + i);
            }
            if (!started)
            {
                throw new NetworkException("No free UDP port for a System Link session at " + Address + ":" + BasePort);
            }
            LocalNetworkGamer local = new LocalNetworkGamer(Gamer.SignedInGamers[0]);
            local.Session = session;
            session.LocalGamers.Add(local);
            session.AllGamers.Add(local);
            session.Host = local;
            session.RaiseGamerJoined(local);
            session.UpdateAdvert();
            return session;
        }

        // Checked first so that LiteNetLib does not log a bind error for each port another host holds.
        private static bool IsPortFree(int port)
        {
            try
            {
                using (UdpClient probe = new UdpClient(new IPEndPoint(Address, port)))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static IAsyncResult Complete(Result result, AsyncCallback callback)
        {
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        // Asks each port of the range at the session address for a session of this type and collects the answers.
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object state)
        {
            // maxLocalGamers and searchProperties are ignored here, so every answering session of
            // the requested type is listed. XNA returns only sessions whose set properties match
            // the search properties.
            AvailableNetworkSessionCollection found = new AvailableNetworkSessionCollection();
            Stopwatch clock = Stopwatch.StartNew();
            EventBasedNetListener listener = new EventBasedNetListener();
            listener.NetworkReceiveUnconnectedEvent += (point, reader, messageType) =>
            {
                try
                {
                    if (reader.GetString() != Key)
                    {
                        return;
                    }
                    AvailableNetworkSession session = new AvailableNetworkSession();
                    session.EndPoint = point;
                    session.SessionType = sessionType;
                    session.HostGamertag = reader.GetString();
                    session.CurrentGamerCount = reader.GetInt();
                    session.OpenPublicGamerSlots = reader.GetInt();
                    int count = reader.GetInt();
                    for (int i = 0; i < count; i++)
                    {
                        bool hasValue = reader.GetBool();
                        int value = reader.GetInt();
                        if (i < session.SessionProperties.Count)
                        {
                            session.SessionProperties[i] = hasValue ? value : (int?)null;
                        }
                    }
                    session.QualityOfService.IsAvailable = true;
                    session.QualityOfService.AverageRoundtripTime = clock.Elapsed;
                    lock (found)
                    {
                        if (!found.Exists(s => s.EndPoint.Equals(point)))
                        {
                            found.Add(session);
                        }
                    }
                }
                catch (Exception)
                {
                }
            };
            NetManager finder = new NetManager(listener);
            finder.UnsyncedEvents = true;
            finder.AutoRecycle = true;
            finder.IPv6Enabled = false;
            finder.UnconnectedMessagesEnabled = true;
            Result result = new Result { AsyncState = state };
            if (finder.Start(LocalAddress, IPAddress.IPv6Any, 0))
            {
                NetDataWriter request = new NetDataWriter();
                request.Put(Key);
                request.Put((byte)sessionType);
                clock.Restart();
                for (int i = 0; i < PortCount; i++)
                {
                    finder.SendUnconnectedMessage(request, new IPEndPoint(Address, BasePort + i));
                }
                Thread.Sleep(FindMilliseconds);
                finder.Stop();
            }
            lock (found)
            {
                found.Sort((a, b) => a.EndPoint.Port.CompareTo(b.EndPoint.Port));
                result.Value = found;
            }
            return Complete(result, callback);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((Result)result).Value;
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object state)
        {
            Result result = new Result { AsyncState = state };
            try
            {
                result.Value = Join(availableSession);
            }
            catch (NetworkException e)
            {
                result.Error = e;
            }
            return Complete(result, callback);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            Result joined = (Result)result;
            if (joined.Error != null)
            {
                throw joined.Error;
            }
            return (NetworkSession)joined.Value;
        }

        // Connects to the host and waits (bounded) for its welcome: the gamer list in the host's order.
        private static NetworkSession Join(AvailableNetworkSession available)
        {
            if (available == null || available.EndPoint == null)
            {
                throw new NetworkException("No session to join");
            }
            NetworkSession session = new NetworkSession(available.SessionType, false);
            LocalNetworkGamer local = new LocalNetworkGamer(Gamer.SignedInGamers[0]);
            local.Session = session;
            session.LocalGamers.Add(local);
            if (!session.mManager.Start(LocalAddress, IPAddress.IPv6Any, 0))
            {
                throw new NetworkException("No free UDP port to join a session");
            }
            NetDataWriter hello = new NetDataWriter();
            hello.Put(Key);
            hello.Put(local.Gamertag);
            session.mHostPeer = session.mManager.Connect(available.EndPoint, hello);
            Stopwatch clock = Stopwatch.StartNew();
            while (!session.mWelcomed && !session.mEnded && clock.ElapsedMilliseconds < JoinMilliseconds)
            {
                Thread.Sleep(5);
                session.Pump();
            }
            if (!session.mWelcomed)
            {
                bool refused = session.mEnded;
                session.Dispose();
                // XNA's EndJoin reports a failed join with a NetworkSessionJoinException carrying
                // a join error. Here both cases become a plain NetworkException, which BeginJoin
                // stores and EndJoin rethrows, so only the message tells a refusal from no answer.
                throw new NetworkException(refused ? "The session is full, in play or gone" : "The session did not answer");
            }
            return session;
        }

        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object state)
        {
            return Complete(new Result { AsyncState = state }, callback);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            throw new NetworkException("Invitations are an Xbox LIVE feature");
        }

        public void StartGame()
        {
            if (!IsHost || IsDisposed)
            {
                return;
            }
            // No GameStarted event is raised here, on the host or on clients, whereas XNA raises
            // GameStarted on every machine when the game starts.
            mPlaying = true;
            SendToClients(Message(MsgStart), null);
            UpdateAdvert();
        }

        public void EndGame()
        {
            if (!IsHost || IsDisposed)
            {
                return;
            }
            mPlaying = false;
            ClearReadyFlags();
            SendToClients(Message(MsgEnd), null);
            RaiseGameEnded();
            UpdateAdvert();
        }

        // Handles what arrived from the network, delivers packets and raises the session's events on this thread.
        public void Update()
        {
            if (IsDisposed)
            {
                return;
            }
            Pump();
            foreach (Packet packet in mLoopback)
            {
                packet.To.mIncoming.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(packet.From, packet.Data));
            }
            mLoopback.Clear();
            List<Action> events = mEvents;
            mEvents = new List<Action>();
            foreach (Action raise in events)
            {
                if (IsDisposed)
                {
                    break;
                }
                raise();
            }
        }

        // Leaving: the others get GamerLeft, or SessionEnded (HostEndedSession) when the host leaves.
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            mAdvert = null;
            mManager.DisconnectAll();
            mManager.Stop();
        }

        private void Queue(Action action)
        {
            lock (mLock)
            {
                mNetQueue.Add(action);
            }
        }

        private void Pump()
        {
            List<Action> actions;
            lock (mLock)
            {
                actions = mNetQueue;
                mNetQueue = new List<Action>();
            }
            foreach (Action action in actions)
            {
                if (IsDisposed || mEnded)
                {
                    break;
                }
                action();
            }
        }

        private void RaiseGamerJoined(NetworkGamer gamer)
        {
            mEvents.Add(() =>
            {
                if (GamerJoined != null)
                {
                    GamerJoined(this, new GamerJoinedEventArgs { Gamer = gamer });
                }
            });
        }

        private void RaiseGamerLeft(NetworkGamer gamer)
        {
            mEvents.Add(() =>
            {
                if (GamerLeft != null)
                {
                    GamerLeft(this, new GamerLeftEventArgs { Gamer = gamer });
                }
            });
        }

        private void RaiseGameEnded()
        {
            mEvents.Add(() =>
            {
                if (GameEnded != null)
                {
                    GameEnded(this, new GameEndedEventArgs());
                }
            });
        }

        private NetworkGamer FindGamer(byte id)
        {
            return AllGamers.Find(g => g.Id == id);
        }

        private void ClearReadyFlags()
        {
            foreach (NetworkGamer gamer in AllGamers)
            {
                gamer.mIsReady = false;
            }
        }

        private static NetDataWriter Message(byte type)
        {
            NetDataWriter writer = new NetDataWriter();
            writer.Put(type);
            return writer;
        }

        // Unreliable packets larger than one datagram go reliably: LiteNetLib fragments only reliable ones.
        private static void SendTo(NetPeer peer, NetDataWriter writer, DeliveryMethod method)
        {
            if (method == DeliveryMethod.Unreliable && writer.Length > peer.GetMaxSinglePacketSize(method))
            {
                method = DeliveryMethod.ReliableUnordered;
            }
            if (method == DeliveryMethod.Sequenced && writer.Length > peer.GetMaxSinglePacketSize(method))
            {
                method = DeliveryMethod.ReliableOrdered;
            }
            peer.Send(writer, method);
        }

        private void SendToClients(NetDataWriter writer, NetPeer except)
        {
            foreach (NetworkGamer gamer in AllGamers)
            {
                if (gamer.Peer != null && gamer.Peer != except)
                {
                    SendTo(gamer.Peer, writer, DeliveryMethod.ReliableOrdered);
                }
            }
        }

        internal void SendReady(NetworkGamer gamer)
        {
            if (IsDisposed || mEnded)
            {
                return;
            }
            NetDataWriter writer = Message(MsgReady);
            writer.Put(gamer.Id);
            writer.Put(gamer.mIsReady);
            if (IsHost)
            {
                SendToClients(writer, null);
            }
            else if (mHostPeer != null)
            {
                SendTo(mHostPeer, writer, DeliveryMethod.ReliableOrdered);
            }
        }

        // XNA delivers a packet sent to everyone to the local gamers too (the sender included), on the next Update.
        internal void Send(LocalNetworkGamer sender, byte[] data, int offset, int count, SendDataOptions options, NetworkGamer recipient)
        {
            if (IsDisposed || mEnded)
            {
                return;
            }
            byte[] payload = new byte[count];
            Array.Copy(data, offset, payload, 0, count);
            foreach (LocalNetworkGamer local in LocalGamers)
            {
                if (recipient == null || recipient == local)
                {
                    mLoopback.Add(new Packet { To = local, From = sender, Data = payload });
                }
            }
            if (recipient != null && recipient.IsLocal)
            {
                return;
            }
            NetDataWriter writer = Message(MsgData);
            writer.Put(sender.Id);
            writer.Put(recipient == null ? Everyone : recipient.Id);
            writer.Put(payload);
            // Reliable maps to ReliableOrdered here, so it also keeps order, whereas XNA's
            // Reliable guarantees delivery but not order.
            DeliveryMethod method = DeliveryMethod.ReliableOrdered;
            if (options == SendDataOptions.None)
            {
                method = DeliveryMethod.Unreliable;
            }
            else if (options == SendDataOptions.InOrder)
            {
                method = DeliveryMethod.Sequenced;
            }
            if (!IsHost)
            {
                if (mHostPeer != null)
                {
                    SendTo(mHostPeer, writer, method);
                }
                return;
            }
            foreach (NetworkGamer gamer in AllGamers)
            {
                if (gamer.Peer != null && (recipient == null || recipient == gamer))
                {
                    SendTo(gamer.Peer, writer, method);
                }
            }
        }

        private void Deliver(NetworkGamer sender, byte to, byte[] payload)
        {
            foreach (LocalNetworkGamer local in LocalGamers)
            {
                if (to == Everyone || to == local.Id)
                {
                    local.mIncoming.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, payload));
                }
            }
        }

        // Host: what a finder learns. Null (no answer) while the game is in play or no public slot is open.
        private void UpdateAdvert()
        {
            int open = Math.Max(0, MaxGamers - mPrivateSlots - AllGamers.Count);
            if (IsDisposed || mPlaying || open == 0)
            {
                mAdvert = null;
                return;
            }
            NetDataWriter writer = new NetDataWriter();
            writer.Put(Key);
            writer.Put(Host.Gamertag);
            writer.Put(AllGamers.Count);
            writer.Put(open);
            writer.Put(mProperties.Count);
            foreach (int? value in mProperties)
            {
                writer.Put(value.HasValue);
                writer.Put(value ?? 0);
            }
            mAdvert = writer.CopyData();
        }

        // Host, on LiteNetLib's thread: answers a finder with the advert built on the game thread.
        private void OnFindRequest(IPEndPoint point, NetPacketReader reader)
        {
            byte[] advert = mAdvert;
            try
            {
                if (advert == null || reader.GetString() != Key || reader.GetByte() != (byte)mType)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
            mManager.SendUnconnectedMessage(advert, point);
        }

        // Host: a client asks to join. It gets a distinct gamertag, the gamer list, and the others hear of it.
        private void OnConnectionRequest(ConnectionRequest request, string key, string gamertag)
        {
            if (!IsHost || key != Key || gamertag == null || mAdvert == null)
            {
                request.Reject();
                return;
            }
            string unique = gamertag;
            for (int n = 2; AllGamers.Exists(g => g.Gamertag == unique); n++)
            {
                unique = gamertag + " (" + n + ")";
            }
            NetworkGamer gamer = new NetworkGamer();
            gamer.Gamertag = unique;
            gamer.Id = mNextId++;
            gamer.Session = this;
            gamer.Peer = request.Accept();
            NetDataWriter joined = Message(MsgJoined);
            joined.Put(gamer.Id);
            joined.Put(gamer.Gamertag);
            SendToClients(joined, null);
            AllGamers.Add(gamer);
            NetDataWriter welcome = Message(MsgWelcome);
            welcome.Put(gamer.Id);
            welcome.Put(MaxGamers);
            welcome.Put(mPlaying);
            welcome.Put(AllGamers.Count);
            foreach (NetworkGamer g in AllGamers)
            {
                welcome.Put(g.Id);
                welcome.Put(g.Gamertag);
                welcome.Put(g.mIsReady);
            }
            SendTo(gamer.Peer, welcome, DeliveryMethod.ReliableOrdered);
            RaiseGamerJoined(gamer);
            UpdateAdvert();
        }

        private void OnPeerDisconnected(NetPeer peer, DisconnectReason reason)
        {
            if (IsHost)
            {
                NetworkGamer gamer = AllGamers.Find(g => g.Peer == peer);
                if (gamer == null)
                {
                    return;
                }
                AllGamers.Remove(gamer);
                NetDataWriter left = Message(MsgLeft);
                left.Put(gamer.Id);
                SendToClients(left, null);
                RaiseGamerLeft(gamer);
                UpdateAdvert();
                return;
            }
            mEnded = true;
            NetworkSessionEndReason endReason = reason == DisconnectReason.RemoteConnectionClose ? NetworkSessionEndReason.HostEndedSession : NetworkSessionEndReason.Disconnected;
            mEvents.Add(() =>
            {
                if (SessionEnded != null)
                {
                    SessionEnded(this, new NetworkSessionEndedEventArgs { EndReason = endReason });
                }
            });
        }

        private void OnReceive(NetPeer peer, NetDataReader reader, DeliveryMethod method)
        {
            try
            {
                if (IsHost)
                {
                    OnHostReceive(peer, reader, method);
                }
                else
                {
                    OnClientReceive(reader);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Net: bad message: " + e.Message);
            }
        }

        private void OnHostReceive(NetPeer peer, NetDataReader reader, DeliveryMethod method)
        {
            NetworkGamer gamer = AllGamers.Find(g => g.Peer == peer);
            if (gamer == null)
            {
                return;
            }
            byte type = reader.GetByte();
            if (type == MsgReady)
            {
                reader.GetByte();
                gamer.mIsReady = reader.GetBool();
                NetDataWriter ready = Message(MsgReady);
                ready.Put(gamer.Id);
                ready.Put(gamer.mIsReady);
                SendToClients(ready, peer);
            }
            else if (type == MsgData)
            {
                reader.GetByte();
                byte to = reader.GetByte();
                byte[] payload = reader.GetRemainingBytes();
                Deliver(gamer, to, payload);
                NetDataWriter data = Message(MsgData);
                data.Put(gamer.Id);
                data.Put(to);
                data.Put(payload);
                foreach (NetworkGamer other in AllGamers)
                {
                    if (other.Peer != null && other != gamer && (to == Everyone || to == other.Id))
                    {
                        SendTo(other.Peer, data, method);
                    }
                }
            }
        }

        private void OnClientReceive(NetDataReader reader)
        {
            byte type = reader.GetByte();
            if (type == MsgWelcome)
            {
                LocalNetworkGamer local = LocalGamers[0];
                local.Id = reader.GetByte();
                MaxGamers = reader.GetInt();
                mPlaying = reader.GetBool();
                int count = reader.GetInt();
                for (int i = 0; i < count; i++)
                {
                    byte id = reader.GetByte();
                    NetworkGamer gamer = id == local.Id ? local : new NetworkGamer();
                    gamer.Id = id;
                    gamer.Gamertag = reader.GetString();
                    gamer.mIsReady = reader.GetBool();
                    gamer.Session = this;
                    AllGamers.Add(gamer);
                    RaiseGamerJoined(gamer);
                }
                Host = AllGamers[0];
                mWelcomed = true;
                return;
            }
            if (!mWelcomed)
            {
                return;
            }
            if (type == MsgJoined)
            {
                NetworkGamer gamer = new NetworkGamer();
                gamer.Id = reader.GetByte();
                gamer.Gamertag = reader.GetString();
                gamer.Session = this;
                AllGamers.Add(gamer);
                RaiseGamerJoined(gamer);
            }
            else if (type == MsgLeft)
            {
                NetworkGamer gamer = FindGamer(reader.GetByte());
                if (gamer != null)
                {
                    AllGamers.Remove(gamer);
                    RaiseGamerLeft(gamer);
                }
            }
            else if (type == MsgReady)
            {
                NetworkGamer gamer = FindGamer(reader.GetByte());
                bool ready = reader.GetBool();
                if (gamer != null && !gamer.IsLocal)
                {
                    gamer.mIsReady = ready;
                }
            }
            else if (type == MsgStart)
            {
                mPlaying = true;
            }
            else if (type == MsgEnd)
            {
                mPlaying = false;
                ClearReadyFlags();
                foreach (LocalNetworkGamer local in LocalGamers)
                {
                    SendReady(local);
                }
                RaiseGameEnded();
            }
            else if (type == MsgData)
            {
                NetworkGamer sender = FindGamer(reader.GetByte());
                byte to = reader.GetByte();
                if (sender != null)
                {
                    Deliver(sender, to, reader.GetRemainingBytes());
                }
            }
        }
    }
}
