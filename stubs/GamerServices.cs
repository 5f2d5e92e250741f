// GamerServices: a plain stand-in for XNA's Xbox LIVE services (sign-in, Guide, Marketplace).
// One local profile is signed in, not to LIVE. The game is unpaid: Guide.IsTrialMode answers true and only a
// test's own call may set it otherwise. ShowMarketplace and ShowSignIn buy and sign in nothing. The Guide's
// keyboard never completes (the game's own string dialog takes text on the desktop). The storage device selector
// completes at once with the Storage replacement's device. GamerServicesComponent does nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        TitleScreen,
        WatchingSinglePlayerGame
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        FriendsOnly,
        Everyone
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode;
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions
        {
            get { return false; }
        }

        public bool AllowPurchaseContent
        {
            get { return false; }
        }

        public GamerPrivilegeSetting AllowCommunication
        {
            get { return GamerPrivilegeSetting.Blocked; }
        }
    }

    public class GamerPrivilegeException : Exception
    {
    }

    public abstract class Gamer
    {
        public static List<SignedInGamer> SignedInGamers = new List<SignedInGamer> { new SignedInGamer(Environment.UserName, PlayerIndex.One) };

        public string Gamertag;
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex;
        public GamerPresence Presence = new GamerPresence();
        public GamerPrivileges Privileges = new GamerPrivileges();

        public SignedInGamer(string gamertag, PlayerIndex index)
        {
            Gamertag = gamertag;
            PlayerIndex = index;
        }

        public bool IsSignedInToLive
        {
            get { return false; }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        private class Result : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(IsCompleted); } }
            public bool CompletedSynchronously { get { return IsCompleted; } }
            public bool IsCompleted { get; set; }
        }

        public static bool IsTrialMode = true;

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            Result result = new Result { AsyncState = state, IsCompleted = true };
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            return new Result { AsyncState = state };
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return null;
        }
    }
}
