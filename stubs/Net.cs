// Net: a stand-in for XNA's Microsoft.Xna.Framework.Net (Xbox System Link and LIVE sessions), with the members
// the game calls. For now a session holds only this machine's local gamer: Create hosts it, Find finds no other
// session and Join fails with a NetworkException. System Link between two game processes is not in it yet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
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

    public class PacketWriter
    {
    }

    public class PacketReader
    {
    }

    public class NetworkSessionProperties : List<int?>
    {
        public NetworkSessionProperties() : base(new int?[8])
        {
        }
    }

    public class QualityOfService
    {
        public bool IsAvailable;
        public TimeSpan AverageRoundtripTime;
    }

    public class NetworkGamer : Gamer
    {
        public bool IsLocal;
        public bool IsReady;
        public bool IsTalking;
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        public SignedInGamer SignedInGamer;
        private Queue<byte[]> mIncoming = new Queue<byte[]>();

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
        }

        public void SendData(byte[] data, int offset, int count, SendDataOptions options, NetworkGamer recipient)
        {
        }

        public int ReceiveData(byte[] data, out NetworkGamer sender)
        {
            byte[] packet = mIncoming.Dequeue();
            Array.Copy(packet, data, Math.Min(packet.Length, data.Length));
            sender = null;
            return packet.Length;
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
    }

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
        }

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public List<NetworkGamer> AllGamers = new List<NetworkGamer>();
        public List<LocalNetworkGamer> LocalGamers = new List<LocalNetworkGamer>();
        public NetworkGamer Host;
        public bool IsHost;
        public bool IsDisposed;
        public int MaxGamers;

        public bool IsEveryoneReady
        {
            get { return AllGamers.TrueForAll(g => g.IsReady); }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession();
            LocalNetworkGamer local = new LocalNetworkGamer(Gamer.SignedInGamers[0]);
            session.LocalGamers.Add(local);
            session.AllGamers.Add(local);
            session.Host = local;
            session.IsHost = true;
            session.MaxGamers = maxGamers;
            return session;
        }

        private static IAsyncResult Complete(AsyncCallback callback, object state)
        {
            Result result = new Result { AsyncState = state };
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object state)
        {
            return Complete(callback, state);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return new AvailableNetworkSessionCollection();
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object state)
        {
            return Complete(callback, state);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            throw new NetworkException("No session to join");
        }

        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object state)
        {
            return Complete(callback, state);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            throw new NetworkException("No invitation to join");
        }

        public void StartGame()
        {
        }

        public void EndGame()
        {
            if (GameEnded != null)
            {
                GameEnded(this, new GameEndedEventArgs());
            }
        }

        public void Update()
        {
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
