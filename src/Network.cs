/*
 * Runs a networked football match over an XNA NetworkSession: it finds or hosts sessions, keeps
 * team setup in step across machines and streams match state each frame. UpdateNetworkGame is the
 * per-frame entry point. On the host it sends a full state packet once more than
 * FULL_STATE_SEND_DELAY ms of game time have passed, and otherwise a partial one after
 * PART_STATE_SEND_DELAY ms. Clients send their controlled players' input back to the host. It then
 * drains every local gamer's incoming packets and dispatches on a leading Command byte. Each Send
 * method's field order must match the branch that reads it. On the wire, players are a byte index
 * counted over home players, away players, home bench, then away bench.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

using XNA = Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Fitba
{
    /// <summary>
    /// Holds all session state for one machine, both host and client, in public fields shared with
    /// the menu and game managers. Senders and receivers live in the same class, so a layout change
    /// on one side needs the matching change on the other.
    /// </summary>
    public class Network
    {
        //Networking stuffs
        public static int PACKET_SIZE = 2048;
        /// <summary>
        /// Tuning values. The three delays are in milliseconds of game time and are compared in
        /// UpdateNetworkGame against the last-send timestamps below. PACKET_SIZE is both the
        /// receive buffer size and the usual send buffer size.
        /// </summary>
        public static int BROADCAST_PACKET_SIZE= 1024;
        /// <summary>
        /// For example, a host that last sent full state at 4000 ms sends full state again at 5001
        /// ms or later. Between full sends it sends a partial packet once more than 80 ms have
        /// passed since the last partial or full send.
        /// </summary>
        public static int FULL_STATE_SEND_DELAY = 1000;
        public static int PART_STATE_SEND_DELAY = 80;
        public static int CLIENT_SEND_DELAY = 100;
        /// <summary>
        /// Single receive buffer, reused for every incoming packet. ReceiveData copies each packet
        /// into it, and a new Data reader wraps it. Each handler must read only the fields its own
        /// sender wrote, because the tail of the array can still hold bytes from an earlier, longer
        /// packet.
        /// </summary>
        private byte[] LastGamePacket = new byte[PACKET_SIZE];
        private PacketWriter PW = new PacketWriter();
        private PacketReader PR = new PacketReader();

        /// <summary>
        /// Set true by InitializeServerConnection and false by InitializeClientConnection. It
        /// decides who pushes team info, game setup and StartGame. Per-frame sending in
        /// UpdateNetworkGame checks NetSession.IsHost instead.
        /// </summary>
        public bool IAmServer;
        public bool IsSystemLink;
        public bool IsPrivateServer;
        public bool ServerSelected;
        public bool ProceedToGameRequested;
        /// <summary>
        /// The receive stamps hold the sender's game-time millisecond stamp of the newest full or
        /// partial state applied. A packet whose stamp is not greater than these is ignored, so a
        /// late unreliable packet cannot roll state back. The send stamps drive the send timers in
        /// UpdateNetworkGame.
        /// </summary>
        public uint lastfullstatereceivetimestamp;
        public uint lastpartstatereceivetimestamp;
        public uint lastfullstatesendtimestamp;
        public uint lastpartstatesendtimestamp;
        /// <summary>
        /// MaxPlayers is the total gamer count passed to NetworkSession.Create. It is also the
        /// number of controller-team entries each TeamChoiceUpdate carries. MaxLocalPlayers is the
        /// per-machine limit passed to both Create and BeginFind.
        /// </summary>
        public int MaxPlayers=4;
        public int MaxLocalPlayers=4;

        private string sessionEndMessage;

        /// <summary>
        /// Written only by the PartTeamInfo handler. It becomes true when a team arrives from a
        /// remote sender. It becomes false when the packet came from this machine or when the
        /// team's league name is "Scottish" or "International".
        /// </summary>
        public bool ValidForSaveHomeTeam;
        public bool ValidForSaveAwayTeam;

        //Game in Progress Variables:
        public List<AvailableNetworkSession> ServerList = new List<AvailableNetworkSession>();

        /// <summary>
        /// Four lines of dialog text for each version warning. UpdateServerSelectMenuItems adds all
        /// four to mDialogText, so the empty entries pad the dialog to a fixed line count.
        /// </summary>
        private string NewerVersionAvailable1 = "Please update to the latest version";
        private string NewerVersionAvailable2 = "of the game before playing online";
        private string NewerVersionAvailable3 = "";
        private string NewerVersionAvailable4 = "";

        private string OlderServersAvailable1 = "Some of the servers available";
        private string OlderServersAvailable2 = "are using old versions of the game";
        private string OlderServersAvailable3 = "You will be unable to join these servers";
        private string OlderServersAvailable4 = "";

        //Properties synchronised across all  gamers
        public TeamDef NetHomeTeamDef = new TeamDef();
        /// <summary>
        /// Team definitions shared across the session. The host sends them in PreStartNetworkGame
        /// and on every gamer join. The PartTeamInfo handler replaces them with fresh objects, and
        /// the FullTeamInfo handler points them at the team's newly decoded definition.
        /// </summary>
        public TeamDef NetAwayTeamDef=new TeamDef();

        /// <summary>
        /// Dummy function to make sure client-side Menu items do something
        /// </summary>
        private void DummyFunc()
        {
        }

        /// <summary>
        /// Fills ServerSelectMenu from AvailableSessions. It rebuilds every item when the item
        /// count differs from the session count, or when the first item is a placeholder.
        /// Placeholders are recognised by a handler equal to DummyFunc; delegate equality compares
        /// target and method, so it matches placeholders made by this instance. Otherwise it
        /// rewrites only the text of each item in place, so ping times refresh without changing
        /// which items can be joined.
        /// </summary>
        public void UpdateServerSelectMenuItems()
        {
            // The collection is disposed here once an empty result has been shown and at the start
            // of each new search. Calls made in between do nothing.
            if (AvailableSessions == null || AvailableSessions.IsDisposed)
                return;

            //try block because a NetworkSessionState message can sometimes be processed
            //giving all the information below needed, but before the Availablesessions update
            //has been processed;
            try
            {                
                // Set only in the rebuild branch. A ping-only refresh never raises the version
                // dialog again.
                bool VersionTooNew = false;
                bool VersionTooOld = false;

                //if there are no servers avaiable then clear the menu.
                if (AvailableSessions.Count == 0)
                {
                    // An empty result is final only after the search callback has cleared
                    // SearchingForServers. While searching, the "Searching for Servers"
                    // placeholder stays. Disposing the collection makes later calls return at the
                    // guard above until a new search starts.
                    if (!Game.GameMan.GameNet.SearchingForServers)
                    {
                        AvailableSessions.Dispose();
                        Game.MenuMan.ServerSelectMenu.Items.Clear();
                        Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem("No Servers Found", new UpdateMenuFunc(DummyFunc), null));
                    }
                }
                else
                {
                    //if we have the right number of menu items (and the correct first menu item) just update the ping
                    if (Game.MenuMan.ServerSelectMenu.Items.Count != AvailableSessions.Count || Game.MenuMan.ServerSelectMenu.Items[0].SelectedFunction == new UpdateMenuFunc(DummyFunc))
                    {
                        // Items are added in collection order, one per session. The ping-only
                        // branch relies on this when it writes Items[index] for the index-th
                        // session.
                        Game.MenuMan.ServerSelectMenu.Items.Clear();

                        foreach (AvailableNetworkSession ANS in AvailableSessions)
                        {
                            bool VersionOk = true;             
                            string VersionStr;
                            
                            //Find version number from network session properties - these are synchronized across 
                            //all gamers, so it should be unlikely for older versions to join.
                            if (ANS.SessionProperties.Count >= 4)
                            {
                                // Rebuilds the host's version from session properties 0 to 3,
                                // which InitializeServerConnection sets to Major, Minor, Build and
                                // Revision.
                                Version ANSVersion = new Version(ANS.SessionProperties[0].Value,
                                                                 ANS.SessionProperties[1].Value,
                                                                 ANS.SessionProperties[2].Value,
                                                                 ANS.SessionProperties[3].Value);
                                VersionStr = " Version:" + ANSVersion.ToString();
                                if (ANSVersion > Game.GameVersion)
                                {
                                    VersionTooNew = true;
                                    VersionOk = false;
                                }
                                if (ANSVersion < Game.GameVersion)
                                {
                                    VersionOk = false;
                                    VersionTooOld = true;
                                }
                            }
                            else
                            {
                                // A session without the four version properties is shown as
                                // "Unknown Version" and cannot be joined. It does not trigger
                                // either warning dialog.
                                VersionOk = false;
                                VersionStr = " Unknown Version";
                            }                            
                           
                            string ServerName = ANS.HostGamertag.ToString() + " " +
                                                ANS.CurrentGamerCount + "/" +
                                                (ANS.CurrentGamerCount + ANS.OpenPublicGamerSlots).ToString() +
                                                VersionStr;

                            if (VersionOk)
                            {
                                // Ping is appended only when quality-of-service data has arrived.
                                // It is the average round trip truncated to whole milliseconds,
                                // for example 45.8 ms shows as "Ping 45".
                                if (ANS.QualityOfService.IsAvailable)
                                    ServerName = ServerName + " Ping " + ((int)ANS.QualityOfService.AverageRoundtripTime.TotalMilliseconds).ToString();
                                // Matching versions get JoinThisServer as their select handler.
                                Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem(ServerName, new UpdateMenuFunc(Game.MenuMan.JoinThisServer), null));
                            }
                            else
                            {
                                if (ANS.QualityOfService.IsAvailable)
                                    ServerName = ServerName + " Ping " + ((int)ANS.QualityOfService.AverageRoundtripTime.TotalMilliseconds).ToString();
                                // Mismatched or unknown versions stay visible but are bound to
                                // ServerVersionError, so selecting them cannot start a join.
                                Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem(ServerName, new UpdateMenuFunc(Game.MenuMan.ServerVersionError), null));
                            }

                        }
                    }
                    else
                    {
                        //Otherwise, update the ping times
                        int index=0;
                        // Ping-only path: it recomputes the same text but leaves each item's
                        // handler unchanged, keeping the join rules from the last rebuild.
                        foreach (AvailableNetworkSession ANS in AvailableSessions)
                        {
                            string ServerName;
                            string VersionStr;

                            //Find version number from network session properties - these are synchronized across 
                            //all gamers, so it should be unlikely for older versions to join.
                            if (ANS.SessionProperties.Count >= 4)
                            {
                                Version ANSVersion = new Version(ANS.SessionProperties[0].Value,
                                                                 ANS.SessionProperties[1].Value,
                                                                 ANS.SessionProperties[2].Value,
                                                                 ANS.SessionProperties[3].Value);
                                VersionStr = " Version:" + ANSVersion.ToString();                         
                            }
                            else
                            {
                                VersionStr = " Unknown Version";
                            }                            
                            ServerName = ANS.HostGamertag.ToString() + " " +
                                            ANS.CurrentGamerCount + "/" +
                                            (ANS.CurrentGamerCount + ANS.OpenPublicGamerSlots).ToString() +
                                            VersionStr;
                            
                            if (ANS.QualityOfService.IsAvailable)
                                ServerName = ServerName + " Ping " + ((int)ANS.QualityOfService.AverageRoundtripTime.TotalMilliseconds).ToString();

                            //don't change the menu functions, to avoid the possibility of joining servers with invalid versions.
                            Game.MenuMan.ServerSelectMenu.Items[index].Description = ServerName;
                            index++;
                        }
                    }
                }
                // The too-new warning wins when both apply. After Continue, it sends the player
                // back to MainMenu through ScreenToProgressTo. The too-old warning sets
                // ScreenToProgressTo to null, so the player stays on the server list.
                if (VersionTooNew)
                {
                    Game.MenuMan.mDialogActive= MenuManager.Dialog.eActive;
                    Game.MenuMan.mHideDialog = false;
                    Game.MenuMan.mDialogText.Clear();
                    Game.MenuMan.mDialogContinueString = " Continue";
                    Game.MenuMan.mDialogText.Add(NewerVersionAvailable1);
                    Game.MenuMan.mDialogText.Add(NewerVersionAvailable2);
                    Game.MenuMan.mDialogText.Add(NewerVersionAvailable3);
                    Game.MenuMan.mDialogText.Add(NewerVersionAvailable4);
                    Game.MenuMan.ScreenToProgressTo = Game.MenuMan.MainMenu;
                }
                else if(VersionTooOld)
                {
                    Game.MenuMan.mDialogActive= MenuManager.Dialog.eActive;
                    Game.MenuMan.mHideDialog = false;
                    Game.MenuMan.mDialogText.Clear();
                    Game.MenuMan.mDialogContinueString = " Continue";
                    Game.MenuMan.mDialogText.Add(OlderServersAvailable1);
                    Game.MenuMan.mDialogText.Add(OlderServersAvailable2);
                    Game.MenuMan.mDialogText.Add(OlderServersAvailable3);
                    Game.MenuMan.mDialogText.Add(OlderServersAvailable4);
                    Game.MenuMan.ScreenToProgressTo = null;
                }

            }
            catch (NetworkException E)
            {
                // Network and privilege errors are written to the console only; the menu keeps
                // whatever state it reached before the throw.
                Console.WriteLine(E.ToString());
            }
            catch (GamerPrivilegeException E)
            {
                Console.WriteLine(E.ToString());
            }
        }
        
        /// <summary>
        /// The live session, or null or disposed when there is none. Most Send methods read
        /// NetSession.AllGamers and LocalGamers[0] directly, so they expect a live session with at
        /// least one local gamer.
        /// </summary>
        public NetworkSession NetSession = null;
        public AvailableNetworkSessionCollection AvailableSessions = null;
        /// <summary>
        /// True from BeginFind until EndServerFindCallback runs. It stops a second search from
        /// starting and keeps an empty interim list from replacing the "Searching" placeholder.
        /// </summary>
        public bool SearchingForServers;

        /// <summary>
        /// Completion callback for BeginFind. The flag is cleared before the menu update so that an
        /// empty result shows "No Servers Found" instead of waiting forever.
        /// </summary>
        void EndServerFindCallback(IAsyncResult ar)
        {
            SearchingForServers = false;
            AvailableSessions = NetworkSession.EndFind (ar);
            UpdateServerSelectMenuItems();
        }



        /// <summary>
        /// Start the process of searching for network sessions
        /// </summary>
        public void InitializeClientConnection()
        {
            // Re-entry guard: a search already in flight is left to finish, and nothing is reset.
            if (SearchingForServers)
                return;

            // Leaving any hosted or joined session before searching means a later join starts from
            // a clean NetSession.
            IAmServer = false;

            //Ditch any old session and end the current session's metagaming
            if (NetSession != null && !NetSession.IsDisposed)
                NetSession.Dispose();
            
            
            // Any previous result list is released before the menu shows the searching
            // placeholder.
            if (AvailableSessions != null && !AvailableSessions.IsDisposed)
                AvailableSessions.Dispose();

            Game.MenuMan.ServerSelectMenu.Items.Clear();
            // The placeholder uses DummyFunc so that UpdateServerSelectMenuItems recognises it and
            // fully rebuilds the menu when results arrive.
            Game.MenuMan.ServerSelectMenu.Items.Add(new MenuItem("Searching for Servers, Please wait.", new UpdateMenuFunc(DummyFunc), null));

            try
            {
                // The flag is set before BeginFind and reset in each catch, so a search that fails
                // to start can be retried at once.
                SearchingForServers = true;
                if (IsSystemLink)
                {
                    // No search properties are passed, so sessions of every game version are
                    // returned. The version filtering happens client-side when the menu is built.
                    NetworkSession.BeginFind(NetworkSessionType.SystemLink,
                                       MaxLocalPlayers, 
                                       null,
                                       EndServerFindCallback, null);
                }
                else
                {                    
                         NetworkSession.BeginFind(NetworkSessionType.PlayerMatch,
                                          MaxLocalPlayers,  
                                          null,
                                          EndServerFindCallback, null);
                }
            

            }
            catch (NetworkException E)
            {
                Console.WriteLine(E.ToString());
                SearchingForServers = false;
            }
            catch (GamerPrivilegeException E)
            {
                Console.WriteLine(E.ToString());
                SearchingForServers = false;
            }
        }

        /// <summary>
        /// ControllerTeamArray maps a controller or gamer index to 0 for home, 1 for away and -1
        /// for none. Every player on the mapped team controlled by plindex is released,
        /// NumHumanPlayers drops by one for each, and the slot is then unassigned.
        /// </summary>
        private void RemoveNetworkPlayer(int plindex)
        {
            if (Game.GameMan.ControllerTeamArray[plindex] == 0)
            {
                foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
                {
                    if (P.mPlayerControlled == plindex)
                    {
                        P.mPlayerControlled = -1;
                        Game.GameMan.HomeTeam.NumHumanPlayers--;
                    }
                }
            }
            else if (Game.GameMan.ControllerTeamArray[plindex] == 1)
            {
                foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (P.mPlayerControlled == plindex)
                    {
                        P.mPlayerControlled = -1;
                        Game.GameMan.AwayTeam.NumHumanPlayers--;
                    }
                }
            }
            Game.GameMan.ControllerTeamArray[plindex] = -1;

            
        }
        /// <summary>
        /// Maps a leaving gamer to a controller index through NetworkGamerTags, which
        /// StartNetworkGame fills in AllGamers order. Removing the tag shifts later tags down by
        /// one position.
        /// </summary>
        private void RemoveNetworkPlayer(NetworkGamer Leaver)
        {
            for (int k = 0; k < NetworkGamerTags.Count; k++)
            {
                if (NetworkGamerTags[k] == Leaver.Gamertag)
                {
                    NetworkGamerTags.Remove(NetworkGamerTags[k]);
                    RemoveNetworkPlayer(k);
                }
            }
        }
        public void NetworkSessionPlayerLeft(object sender, GamerLeftEventArgs e)
        {
            RemoveNetworkPlayer(e.Gamer);
        }

        /// <summary>
        /// Maps the end reason to a dialog message, with Disconnected and any unlisted reason
        /// sharing "Connection Error". It ends the match, unhides the current screen, switches to
        /// MainMenu and pops the message there.
        /// </summary>
        public void NetworkSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.ClientSignedOut:
                    sessionEndMessage = "Client has signed out";
                    break;
                case NetworkSessionEndReason.HostEndedSession:
                    sessionEndMessage = "Host ended session";
                    break;
                case NetworkSessionEndReason.RemovedByHost:
                    sessionEndMessage = "Host removed you";
                    break;
                case NetworkSessionEndReason.Disconnected:
                default:
                    sessionEndMessage = "Connection Error";
                    break;
            }

            Game.GameMan.EndGame();
            Game.MenuMan.CurrentScreen.IsHidden = false;
            Game.MenuMan.ChangeToScreen(Game.MenuMan.MainMenu);
            Game.MenuMan.PopInfoDialog(sessionEndMessage);
        }

        /// <summary>
        /// Clients return to the lobby when the host ends the game. Every machine clears its local
        /// ready flags, so a new game waits for players to ready up again.
        /// </summary>
        private void NetworkSessionGameEnded(object sender, GameEndedEventArgs e)
        {
            if (IAmServer == false)
            {
                Game.MenuMan.ReturnToLobby();
            }
            Game.GameMan.GameNet.ClearLocalReadyFlags();
        }

        /// <summary>
        /// Leave any current game and session, then join the session we were invited to
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {

            // Order matters: the running match ends and the old session is disposed before the
            // join. Team-select permissions are reset so the invited player can pick either side.
            if (Game.GameMan.GameActive)//If we are currently in a game, end it
                Game.GameMan.EndGame();

            if (Game.GameMan.GameNet.NetSession != null)
            {
                NetSession.Dispose();
                NetSession = null;
            }

            Game.MenuMan.TeamSelectAllowHomeTeamChoice = true;
            Game.MenuMan.TeamSelectAllowAwayTeamChoice = true;
            Game.MenuMan.TeamSelectForceAChoice = false;
            Game.MenuMan.TeamSelectAllowTeamChange = true;
            Game.GameMan.NetworkGame = true;
            // Without a valid signed-in profile the join is abandoned after the flags above are
            // set, and NetworkGame stays true.
            if (!Game.MenuMan.ValidProfileSignedIn())
            {
                Game.MenuMan.ShowInviteFailedSignIn();
                return;
            }
            // Joins with every signed-in gamer on this machine. The session result is handled by
            // MenuMan.JoinInvitedCallback.
            NetworkSession.BeginJoinInvited(Gamer.SignedInGamers, Game.MenuMan.JoinInvitedCallback, null);
      
        }

        /// <summary>
        /// Send state updates out when a client joins so that their initial game state is correct
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkSessionGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Only the host pushes team choices and both team definitions, as PartTeamInfo, when
            // someone joins. These sends have no recipient and so go to every gamer, letting the
            // newcomer's lobby match everyone else's.
            if (IAmServer)
            {
                SendTeamChoiceUpdate();
                SendPartTeamInfo(true, Game.GameMan.GameNet.NetHomeTeamDef);
                SendPartTeamInfo(false, Game.GameMan.GameNet.NetAwayTeamDef);
            }
        }

        /// <summary>
        /// Hooks the four session events on the current NetSession. Calling it twice on one session
        /// subscribes each handler twice, and each would then run twice per event.
        /// </summary>
        public void SetCallbacks()
        {
            NetSession.SessionEnded += NetworkSessionEnded;
            NetSession.GamerLeft += NetworkSessionPlayerLeft;
            NetSession.GamerJoined += NetworkSessionGamerJoined;
            NetSession.GameEnded += NetworkSessionGameEnded;
        }

        /// <summary>
        /// Create a host session and add any console signed in gamers
        /// </summary>
        public void InitializeServerConnection()
        {
            // Any existing session is disposed before a new one is created, and IAmServer is set
            // before the session exists.
            if(NetSession!=null && !NetSession.IsDisposed)            
            {
                NetSession.Dispose();
            }

            IAmServer = true;
           
            
            NetworkSessionProperties properties = new NetworkSessionProperties();

            // Stores the game version in session properties 0 to 3, where searching clients read
            // it to decide joinability.
            properties[0] = Game.GameVersion.Major;
            properties[1] = Game.GameVersion.Minor;
            properties[2] = Game.GameVersion.Build;
            properties[3] = Game.GameVersion.Revision;

            if(IsSystemLink)
            {
                // The arguments are max local gamers, max gamers, private slots and properties. A
                // private PlayerMatch server reserves MaxPlayers-1 slots, for example 3 of 4, for
                // invited gamers. System link and public servers reserve none.
                NetSession = NetworkSession.Create(NetworkSessionType.SystemLink, MaxLocalPlayers, MaxPlayers, 0, properties);
            }
            else
            {
                if(IsPrivateServer)
                    NetSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, MaxLocalPlayers, MaxPlayers, MaxPlayers-1, properties);
                else
                {
                    NetSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, MaxLocalPlayers, MaxPlayers, 0, properties);
                }
            }

            SetCallbacks();
        }

        /// <summary>
        /// True if any player on either team is controlled by a gamer on this machine and has a
        /// nonzero Actions value. The Count check keeps a stale controller index from indexing past
        /// AllGamers.
        /// </summary>
        private bool LocalClientAction()
        {
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                if (P.mPlayerControlled!=-1 &&
                    P.mPlayerControlled < NetSession.AllGamers.Count &&
                    NetSession.AllGamers[P.mPlayerControlled].IsLocal &&
                    P.Actions > 0)
                    return true;
            }
            
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                if (P.mPlayerControlled != -1  &&
                    P.mPlayerControlled < NetSession.AllGamers.Count &&
                    NetSession.AllGamers[P.mPlayerControlled].IsLocal &&
                    P.Actions > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Oh no! Error - leave the session and return to the main menu
        /// </summary>
        public void ClientAbandonGame()
        {
            // Leaves the session and clears NetworkGame before EndGame runs, then returns to the
            // main menu.
            NetSession.Dispose();
            NetSession = null;
            Game.GameMan.NetworkGame = false;
            Game.GameMan.EndGame();

            Game.MenuMan.ChangeToScreen(Game.MenuMan.MainMenu);
        }

        /// <summary>
        /// Send a packet of data describing the status of any human controlled players
        /// </summary>
        private void SendClientStatePacket(bool SendReliable)
        {
            // For each local gamer, this finds the gamer's index in AllGamers, which is the value
            // players store in mPlayerControlled. It writes that gamer's player input and sends it
            // to the host only. Layout: Command byte, kick HalfVector2, move HalfVector2, then
            // Actions. The host's ClientState branch reads exactly this.
            if (NetSession.AllGamers.Count == 0)
                return;

            //Foreach local gamer we are responsible for, send a packet of data
            for (int K = 0; K < NetSession.LocalGamers.Count; K++)
            {
                Data msgToSend = new Data(PACKET_SIZE);

                msgToSend.Writer.Write((byte)Command.ClientState);
                HalfVector2 v;
                v = new HalfVector2();
                //Find the index of the current local gamer in the all gamers list
                int GamerIndex = 0;
                // Matches by reference between the local and all-gamer lists; the loop leaves
                // GamerIndex at the match.
                for (GamerIndex = 0; GamerIndex < NetSession.AllGamers.Count; GamerIndex++)
                {
                    if (NetSession.AllGamers[GamerIndex] == NetSession.LocalGamers[K])
                        break;
                }
                if (GamerIndex >= NetSession.AllGamers.Count)
                    throw new System.InvalidProgramException("Unable to find client");


                int PCounter = 0;
                // Away players are searched before home, and each loop stops at its first match. A
                // gamer controlling a player on both teams gives PCounter 2, which throws below.
                foreach(Player P in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (P.mPlayerControlled==GamerIndex)
                    {
                        v = new HalfVector2(P.mKickVec.X,P.mKickVec.Y);
                        msgToSend.Writer.Write(v.PackedValue);
                        v = new HalfVector2(P.mMoveVec.X,P.mMoveVec.Y);
                        msgToSend.Writer.Write(v.PackedValue);
                        msgToSend.Writer.Write(P.Actions);
                        PCounter++;
                        break;
                    }
                        
                }

                foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
                {
                    if (P.mPlayerControlled == GamerIndex)
                    {
                        v = new HalfVector2(P.mKickVec.X, P.mKickVec.Y);
                        msgToSend.Writer.Write(v.PackedValue);
                        v = new HalfVector2(P.mMoveVec.X, P.mMoveVec.Y);
                        msgToSend.Writer.Write(v.PackedValue);
                        msgToSend.Writer.Write(P.Actions);
                        PCounter++;
                        break;
                    }
                
                }

                if (PCounter>1)
                    throw new System.InvalidOperationException("Too many found");

                LocalNetworkGamer LocalGamer = NetSession.LocalGamers[K];

                // An action press is sent reliably so it cannot be lost. Routine input goes
                // unreliably, because the next send replaces it anyway.
                if (SendReliable)
                    LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable, NetSession.Host);
                else
                    LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.None, NetSession.Host);



                if (!ClientSizeReported)
                    ClientSizeReported = true;
            }
        }

        /// <summary>
        /// Writes a player's movement information to the data buffer
        /// </summary>
        /// <param name="P"></param>
        /// <param name="msgToSend"></param>
        private void WriteToBuff(Player P, Data msgToSend)
        {
            // Per-player record, read back by DecodeFromBuff in the same order: position, position
            // offset and velocity as HalfVector2, state byte, controller sbyte, kick and move
            // packed into one NormalizedByte4, then Actions. Half floats keep about three
            // significant digits, so positions are approximate on the client.
            HalfVector2 v = new HalfVector2(P.GetPos().X,P.GetPos().Y);
            msgToSend.Writer.Write(v.PackedValue);          
                     
            v = new HalfVector2(P.mPosOffset.X, P.mPosOffset.Y);
            msgToSend.Writer.Write(v.PackedValue);
            
            
            v = new HalfVector2(P.mVel.X, P.mVel.Y);
            msgToSend.Writer.Write(v.PackedValue);
            
            
            msgToSend.Writer.Write((byte)P.mState);
            // Written signed so that -1, meaning no controller, survives the trip.
            msgToSend.Writer.Write((SByte)P.mPlayerControlled);

            // NormalizedByte4 stores each component in [-1, 1] in steps of 1/127. For example, 0.5
            // comes back as roughly 0.50, and values outside that range are clamped.
            NormalizedByte4 n = new NormalizedByte4(P.mKickVec.X,P.mKickVec.Y,P.mMoveVec.X,P.mMoveVec.Y);
            msgToSend.Writer.Write(n.PackedValue);
                        
            msgToSend.Writer.Write(P.Actions);
        }

        /// <summary>
        /// Send a partial game data update across the network, i.e. positions but not animations
        /// </summary>
        private void SendPartGameStatePacket()
        {
            // Lighter update sent between full states. Layout: Command, uint timestamp, game state
            // byte, home and away nearest-player indexes, three ball HalfVector2 values, a count
            // byte, then an index byte plus a WriteToBuff record per player sent.
            Data msgToSend = new Data(PACKET_SIZE);

            msgToSend.Writer.Write((byte)Command.PartGameState);
            msgToSend.Writer.Write((uint)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds);

            msgToSend.Writer.Write((byte)Game.GameMan.GameState);

            // If either nearest player has no index (255), the packet is dropped unsent. The
            // caller has already advanced its partial timer, so the next try comes after another
            // delay.
            if (GetIndexFromPlayer(Game.GameMan.HomeTeam.NearestPlayer) == 255) 
                return;

            if (GetIndexFromPlayer(Game.GameMan.AwayTeam.NearestPlayer) == 255) 
                return;

            msgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.HomeTeam.NearestPlayer));
            msgToSend.Writer.Write(GetIndexFromPlayer(Game.GameMan.AwayTeam.NearestPlayer));


            // Six ball floats fill three HalfVector2 values: position X,Y; position Z with
            // velocity X; velocity Y,Z. Receivers unpack in this same pairing.
            HalfVector2 v = new HalfVector2(Game.GameMan.MatchBall.mPos.X, Game.GameMan.MatchBall.mPos.Y);
            msgToSend.Writer.Write(v.PackedValue);
            v = new HalfVector2(Game.GameMan.MatchBall.mPos.Z, Game.GameMan.MatchBall.mVel.X);
            msgToSend.Writer.Write(v.PackedValue);
            v = new HalfVector2(Game.GameMan.MatchBall.mVel.Y, Game.GameMan.MatchBall.mVel.Z);
            msgToSend.Writer.Write(v.PackedValue);

                // Low nibble is the home count and high nibble the away count, each at least 1.
                // For example, 2 home humans and 0 away gives 2 | 1<<4 = 0x12. Each count must
                // equal the entries written below, or the receiver misreads the rest.
                int HomePlayerCount = Math.Max(Game.GameMan.HomeTeam.NumHumanPlayers, 1);
                int AwayPlayerCount = Math.Max(Game.GameMan.AwayTeam.NumHumanPlayers, 1);
                msgToSend.Writer.Write((byte)(HomePlayerCount | AwayPlayerCount << 4));

            // For a team with humans, every player with a controller is written, each preceded by
            // its position in mPlayers. With no humans, only the NearestPlayer is written,
            // matching the forced count of 1.
            byte LocalIndex = 0;
            if (Game.GameMan.HomeTeam.NumHumanPlayers > 0)
            {
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                if (P.mPlayerControlled != -1)
                {
                    msgToSend.Writer.Write(LocalIndex);
                    WriteToBuff(P, msgToSend);
                }
                    
                    LocalIndex++;
            }
            }
            else
            {
                foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
                {
                    if (P == Game.GameMan.HomeTeam.NearestPlayer)
                    {//No human controlled players on this team, so send stuff for the closest player instead.
                        msgToSend.Writer.Write(LocalIndex);
                        WriteToBuff(P, msgToSend);
                    }

                    LocalIndex++;
                }
            }
            LocalIndex = 0;
            if (Game.GameMan.AwayTeam.NumHumanPlayers > 0)
            {
                foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (P.mPlayerControlled != -1)
                    {
                        msgToSend.Writer.Write(LocalIndex);
                        WriteToBuff(P, msgToSend);
                    }
                        LocalIndex++;
                }
            }
            else
            {
                foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (P == Game.GameMan.AwayTeam.NearestPlayer)
                    {//No human controlled players on this team, so send stuff for the closest player instead.
                        msgToSend.Writer.Write(LocalIndex);
                        WriteToBuff(P, msgToSend);
                    }
                    LocalIndex++;
                }
            }

                // Broadcast unreliably from the first local gamer, since a newer partial or full
                // state soon supersedes it.
                LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
                LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.None);

                if (!PartSizeReported)
                    PartSizeReported = true;
           

        }      
        

        /// <summary>
        /// Host only: sends both full team definitions and then game setup so clients can build the
        /// match before it starts.
        /// </summary>
        public void PreStartNetworkGame()
        {            
            if (IAmServer == true)
            {
                SendFullTeamInfo(true, NetHomeTeamDef);
                SendFullTeamInfo(false, NetAwayTeamDef);
                SendGameSetup();
            }
        }


        /// <summary>
        /// Snapshots gamertags in AllGamers order at game start. RemoveNetworkPlayer later maps a
        /// leaving gamer back to a controller index with it. Only the host starts the session's
        /// game.
        /// </summary>
        public void StartNetworkGame()
        {            
            NetworkGamerTags.Clear();
            foreach (NetworkGamer NG in NetSession.AllGamers)
            {
                 NetworkGamerTags.Add(NG.Gamertag);
            }

            if (IAmServer == true)
            {
                NetSession.StartGame();
            }
        }

        /// <summary>
        /// Clears IsReady on this machine's gamers only; each machine does the same for its own
        /// gamers.
        /// </summary>
        public void ClearLocalReadyFlags()
        {
            foreach (NetworkGamer E in NetSession.LocalGamers)
                E.IsReady = false;
        }
        /// <summary>
        /// De-serialize a player's info get-team packet
        /// </summary>
        /// <param name="msg"></param>        
        /// <param name="S"></param>
        private void DecodePlayerInfoFromMsg(Data msg, sPlayerInfo S)
        {
            // Reads the fields in exactly the order WritePlayerInfoToMsg writes them; the role
            // travels as a uint.
            S.mControl = msg.Reader.ReadSingle();
            S.mHairIndex=msg.Reader.ReadInt32();
            S.mHairModelIndex=msg.Reader.ReadInt32();
            S.mHeading=msg.Reader.ReadSingle();
            S.mHeadTextureIndex=msg.Reader.ReadInt32();
            S.mHeight=msg.Reader.ReadSingle();
            S.mName=msg.Reader.ReadString();
            S.mPassAccuracy=msg.Reader.ReadSingle();
            S.mPower=msg.Reader.ReadSingle();
            S.mRole=(Formation.ePlayerRoles)msg.Reader.ReadUInt32();
            S.mShotAccuracy=msg.Reader.ReadSingle();
            S.mSpeed=msg.Reader.ReadSingle();
            S.mSquadNo=msg.Reader.ReadInt32();
            S.mStarRating=msg.Reader.ReadSingle();
            S.mWeight=msg.Reader.ReadSingle();
        }

        /// <summary>
        /// De-serialize a stand definition packet
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="S"></param>
        private void DecodeStandInfoFromMsg(Data msg, ref PitchRenderer.StandDefinition S)
        {
            // Passed by ref so the decoded values land in the StandDefs array element itself. The
            // field order mirrors WriteStandInfoToMsg.
            S.adheight=msg.Reader.ReadSingle();
            S.adoffset=msg.Reader.ReadSingle();
            S.adpitch=msg.Reader.ReadSingle();
            S.AwayStand=msg.Reader.ReadBoolean();
            S.frontwallheight=msg.Reader.ReadSingle();
            S.HasTunnel=msg.Reader.ReadBoolean();
            S.NumAdSections =msg.Reader.ReadInt32();
            S.NumStandSection = msg.Reader.ReadInt32();
            S.rearwallheight=msg.Reader.ReadSingle();
            S.roofheight=msg.Reader.ReadSingle();
            S.roofpitch=msg.Reader.ReadSingle();
            S.standheight=msg.Reader.ReadSingle();
            S.standpitch=msg.Reader.ReadSingle();       
        }

        /// <summary>
        /// De-serialize a kit definition packet
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="Kit"></param>
        private void DecodeKitFromMsg(Data msg, ref Strip Kit)
        {
            // Five packed colours as uint, then shirt and short styles sent as uint and cast back
            // through int to their enums. Passed by ref so the array element is updated in place.
            Kit.BaseShirtColor.PackedValue=msg.Reader.ReadUInt32();
            Kit.BaseShortColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.NumberColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.SecondShortColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.ShirtColor.PackedValue = msg.Reader.ReadUInt32();
            Kit.ShirtStyle = (TeamDef.eShirtStyle)(int)msg.Reader.ReadUInt32();
            Kit.ShortStyle = (TeamDef.eShortStyle)(int)msg.Reader.ReadUInt32();
        }

        /// <summary>
        /// Serialize a kit definition packet
        /// </summary>
        /// <param name="msgToSend"></param>
        /// <param name="Kit"></param>
        private void WriteKitToMsg(Data msgToSend, ref Strip Kit)
        {
            // Writer counterpart of DecodeKitFromMsg; the field order must stay identical.
            msgToSend.Writer.Write(Kit.BaseShirtColor.PackedValue);
            msgToSend.Writer.Write(Kit.BaseShortColor.PackedValue);
            msgToSend.Writer.Write(Kit.NumberColor.PackedValue);
            msgToSend.Writer.Write(Kit.SecondShortColor.PackedValue);
            msgToSend.Writer.Write(Kit.ShirtColor.PackedValue);
            msgToSend.Writer.Write((uint)Kit.ShirtStyle);
            msgToSend.Writer.Write((uint)Kit.ShortStyle);
        }
        /// <summary>
        /// Writer counterpart of DecodePlayerInfoFromMsg; the fifteen fields must stay in the same
        /// order.
        /// </summary>
        private void WritePlayerInfoToMsg(Data msgToSend, sPlayerInfo I)
        {
            msgToSend.Writer.Write(I.mControl);
            msgToSend.Writer.Write(I.mHairIndex);
            msgToSend.Writer.Write(I.mHairModelIndex);
            msgToSend.Writer.Write(I.mHeading);
            msgToSend.Writer.Write(I.mHeadTextureIndex);
            msgToSend.Writer.Write(I.mHeight);
            msgToSend.Writer.Write(I.mName);
            msgToSend.Writer.Write(I.mPassAccuracy);
            msgToSend.Writer.Write(I.mPower);
            msgToSend.Writer.Write((uint)I.mRole);
            msgToSend.Writer.Write(I.mShotAccuracy);
            msgToSend.Writer.Write(I.mSpeed);
            msgToSend.Writer.Write(I.mSquadNo);
            msgToSend.Writer.Write(I.mStarRating);
            msgToSend.Writer.Write(I.mWeight);
        }
        /// <summary>
        /// Writer counterpart of DecodeStandInfoFromMsg; the thirteen fields must stay in the same
        /// order.
        /// </summary>
        private void WriteStandInfoToMsg(Data msgToSend, PitchRenderer.StandDefinition S)
        {
            msgToSend.Writer.Write(S.adheight);
            msgToSend.Writer.Write(S.adoffset);
            msgToSend.Writer.Write(S.adpitch);
            msgToSend.Writer.Write(S.AwayStand);
            msgToSend.Writer.Write(S.frontwallheight);
            msgToSend.Writer.Write(S.HasTunnel);
            msgToSend.Writer.Write(S.NumAdSections);
            msgToSend.Writer.Write(S.NumStandSection);
            msgToSend.Writer.Write(S.rearwallheight);
            msgToSend.Writer.Write(S.roofheight);
            msgToSend.Writer.Write(S.roofpitch);
            msgToSend.Writer.Write(S.standheight);
            msgToSend.Writer.Write(S.standpitch);
        }
      
  
        /// <summary>
        /// Send request to client/server to restart a game
        /// </summary>
        public void SendRestartGame()
        {
            // A one-byte message. The 32×PACKET_SIZE buffer is larger than needed, but only
            // DataLength bytes are sent. Receivers reset only for their first local gamer's copy.
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE*32);
            msgToSend.Writer.Write((byte)Command.RestartGame);
            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }

        /// <summary>
        /// Send the half length and difficulty level from the server, so that clients know what it is
        /// </summary>
        public void SendGameSetup()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            // Difficulty goes as one byte. HalfLength is read back with ReadInt32, so it must stay
            // a 4-byte integer.
            Data msgToSend = new Data(PACKET_SIZE*32);
            msgToSend.Writer.Write((byte)Command.GameSetup);
            msgToSend.Writer.Write((byte)Game.GameSettings.DifficultyLevel);
            msgToSend.Writer.Write(Game.GameSettings.HalfLength);
            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }
        /// <summary>
        /// Uses a buffer of 32×PACKET_SIZE because a full squad with names and four stands can
        /// exceed PACKET_SIZE. Layout: Command, home flag, kit byte, names, six kits, formation,
        /// file, pitch data, player count and records, then every entry of StandDefs. Receivers
        /// read exactly four stands.
        /// </summary>
        public void SendFullTeamInfo(bool Home, TeamDef Def)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE*32);

            msgToSend.Writer.Write((byte)Command.FullTeamInfo);
            msgToSend.Writer.Write(Home);
            if (Home)
                msgToSend.Writer.Write((byte)Game.GameMan.HomeTeamKit);
            else
                msgToSend.Writer.Write((byte)Game.GameMan.AwayTeamKit);
            msgToSend.Writer.Write(Def.TeamName);
            msgToSend.Writer.Write(Def.StarRating);
            msgToSend.Writer.Write(Def.LeagueName);
            WriteKitToMsg(msgToSend, ref Def.Kits[0]);
            WriteKitToMsg(msgToSend, ref Def.Kits[1]);
            WriteKitToMsg(msgToSend, ref Def.Kits[2]);
            WriteKitToMsg(msgToSend, ref Def.GKKits[0]);
            WriteKitToMsg(msgToSend, ref Def.GKKits[1]);
            WriteKitToMsg(msgToSend, ref Def.GKKits[2]);
            msgToSend.Writer.Write(Def.FormationName);
            msgToSend.Writer.Write(Def.FileName);
            msgToSend.Writer.Write(Def.PitchPattern);
            msgToSend.Writer.Write(Def.PitchSize.X);
            msgToSend.Writer.Write(Def.PitchSize.Y);
            msgToSend.Writer.Write(Def.PlayerInfo.Count);
            foreach (sPlayerInfo I in Def.PlayerInfo)
            {
                WritePlayerInfoToMsg(msgToSend, I);
            }
            foreach (PitchRenderer.StandDefinition S in Def.StandDefs)
            {
                WriteStandInfoToMsg(msgToSend, S);
            }

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }

        /// <summary>
        /// Send all the information needed to build ANOTHER game's team
        /// </summary>
        /// <param name="Home"></param>
        /// <param name="Def"></param>
        public void SendPartTeamInfo(bool Home, TeamDef Def)
        {
            // Same layout as SendFullTeamInfo under a different command, in a PACKET_SIZE buffer.
            // A team whose encoding passes 2048 bytes makes the writer throw, because a
            // MemoryStream over a fixed array cannot grow.
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE);

            msgToSend.Writer.Write((byte)Command.PartTeamInfo);
            msgToSend.Writer.Write(Home);

            if (Home)
                msgToSend.Writer.Write((byte)Game.GameMan.HomeTeamKit);
            else
                msgToSend.Writer.Write((byte)Game.GameMan.AwayTeamKit);
            msgToSend.Writer.Write(Def.TeamName);
            msgToSend.Writer.Write(Def.StarRating);
            msgToSend.Writer.Write(Def.LeagueName);
            WriteKitToMsg(msgToSend, ref Def.Kits[0]);
            WriteKitToMsg(msgToSend, ref Def.Kits[1]);
            WriteKitToMsg(msgToSend, ref Def.Kits[2]);
            WriteKitToMsg(msgToSend, ref Def.GKKits[0]);
            WriteKitToMsg(msgToSend, ref Def.GKKits[1]);
            WriteKitToMsg(msgToSend, ref Def.GKKits[2]);
            msgToSend.Writer.Write(Def.FormationName);
            msgToSend.Writer.Write(Def.FileName);
            msgToSend.Writer.Write(Def.PitchPattern);
            msgToSend.Writer.Write(Def.PitchSize.X);
            msgToSend.Writer.Write(Def.PitchSize.Y);
            msgToSend.Writer.Write(Def.PlayerInfo.Count);

            foreach (sPlayerInfo I in Def.PlayerInfo)
            {
                WritePlayerInfoToMsg(msgToSend, I);
            }
            foreach (PitchRenderer.StandDefinition S in Def.StandDefs)
            {
                WriteStandInfoToMsg(msgToSend, S);
            }

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }
        

        /// <summary>
        /// Send information that a player has swapped position in the squad
        /// </summary>
        /// <param name="home"></param>
        /// <param name="A"></param>
        /// <param name="B"></param>
        public void SendTeamShuffleInfo(bool home,Player A,Player B)
        {
            // The team flag sent is A.mHome; the home argument is not written.
            if (NetSession.AllGamers.Count == 0)
                return;

            Data msgToSend = new Data(PACKET_SIZE);

            msgToSend.Writer.Write((byte)Command.TeamShuffleInfo);
            msgToSend.Writer.Write(A.mHome);

            // A player missing from all four lists is sent as 255. Receivers' GetPlayerFromIndex
            // then returns null for small squads.
            msgToSend.Writer.Write(GetIndexFromPlayer(A));
            msgToSend.Writer.Write(GetIndexFromPlayer(B));

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);        
        }

        /// <summary>
        /// Send infomration that a player has swapped position on the bench
        /// </summary>
        /// <param name="home"></param>
        /// <param name="A"></param>
        /// <param name="B"></param>
        public void SendBenchShuffleInfo(bool home, Player A, Player B)
        {
            if (NetSession.AllGamers.Count == 0)
                return;

            Data msgToSend = new Data(PACKET_SIZE);

            // Unlike the squad shuffle, the bench shuffle sends the home argument as the team
            // flag.
            msgToSend.Writer.Write((byte)Command.BenchShuffleInfo);
            msgToSend.Writer.Write(home);

            msgToSend.Writer.Write(GetIndexFromPlayer(A));
            msgToSend.Writer.Write(GetIndexFromPlayer(B));

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }

        /// <summary>
        /// Send information that a manager has called for a substitute
        /// </summary>
        /// <param name="home"></param>
        /// <param name="GoingOff"></param>
        /// <param name="ComingOn"></param>
        public void SendCallForSubInfo(bool home, Player GoingOff, Player ComingOn)
        {
            if (NetSession.AllGamers.Count == 0)
                return;

            Data msgToSend = new Data(PACKET_SIZE);

            // Receivers resolve both indexes and call CallForSubstitute with the coming-on player
            // first.
            msgToSend.Writer.Write((byte)Command.CallForSubInfo);
            msgToSend.Writer.Write(home);

            msgToSend.Writer.Write(GetIndexFromPlayer(GoingOff));
            msgToSend.Writer.Write(GetIndexFromPlayer(ComingOn));

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }


        /// <summary>
        /// Send information about which formation has been picked (for all clients in the game)
        /// </summary>
        /// <param name="home"></param>
        public void SendLineUpInfo(bool home)
        {
            if (NetSession.AllGamers.Count == 0)
                return;

            Data msgToSend = new Data(PACKET_SIZE);

            // Only the formation name travels; receivers resolve it through
            // TacticsMan.GetFormation, so both ends need the same formation names.
            msgToSend.Writer.Write((byte)Command.LineUpInfo);
            msgToSend.Writer.Write(home);

            if(home)
                msgToSend.Writer.Write(Game.GameMan.HomeTeam.mFormation.mName);
            else
                msgToSend.Writer.Write(Game.GameMan.AwayTeam.mFormation.mName);

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);        
        }


       /// <summary>
       /// Set-piece information i.e.direction/velocity of ball after kick-off, throw-in etc.
       /// </summary>
        public void SendSetPieceInfo(bool Reliable)
        {
            // Seven raw floats, 4 bytes each: set-piece velocity, angular velocity and power
            // factor. The update loop sends this unreliably from clients during set-piece
            // movement; callers choose reliability through the flag.
            if (NetSession.AllGamers.Count == 0)
                return;

            Data msgToSend = new Data(PACKET_SIZE);
            msgToSend.Writer.Write((byte)Command.SetPieceInfo);
            msgToSend.Writer.Write(Game.GameMan.MatchBall.mSetPieceVel.X);
            msgToSend.Writer.Write(Game.GameMan.MatchBall.mSetPieceVel.Y);
            msgToSend.Writer.Write(Game.GameMan.MatchBall.mSetPieceVel.Z);
            msgToSend.Writer.Write(Game.GameMan.MatchBall.mSetPieceAngVel.X);
            msgToSend.Writer.Write(Game.GameMan.MatchBall.mSetPieceAngVel.Y);
            msgToSend.Writer.Write(Game.GameMan.MatchBall.mSetPieceAngVel.Z);
            msgToSend.Writer.Write(Game.GameMan.MatchBall.mSetPiecePowerFactor);

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            if(Reliable)
                LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
            else
                LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.None);
            
        }

        /// <summary>
        /// Send wall-making information for free kick
        /// </summary>
        /// <param name="WallTeam"></param>
        public void SendWallInfo(Team WallTeam)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE);

            msgToSend.Writer.Write((byte)Command.WallInfo);
            // The count is cast to a byte, followed by one player index per wall member.
            msgToSend.Writer.Write((Byte)WallTeam.mPlayersInWall.Count);
            int i;
            for(i=0;i<WallTeam.mPlayersInWall.Count;i++)
            {
                msgToSend.Writer.Write(GetIndexFromPlayer(WallTeam.mPlayersInWall[i]));
            }

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }

        /// <summary>
        /// Send half finished message
        /// </summary>
        public void SendEndHalf()
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE);

            // A command with no body; clients respond by swapping ends.
            msgToSend.Writer.Write((byte)Command.HalfEnded);

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);        
        }

        /// <summary>
        /// Send information that a foul has been commited
        /// </summary>
        /// <param name="Fouler"></param>
        public void SendToBeCardedMessage(Player Fouler)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE);

            // Names the fouling player. Clients store the player as the official's pending card
            // target.
            msgToSend.Writer.Write((byte)Command.CardToBeGiven);
            msgToSend.Writer.Write(GetIndexFromPlayer(Fouler));

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }

        /// <summary>
        /// Send manager's decision about card
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Card"></param>
        public void SendCardMessage(Player P, Officials.CardToGive Card)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE);

            // The card type byte comes before the player index, the order the CardGiven branch
            // reads them.
            msgToSend.Writer.Write((byte)Command.CardGiven);
            msgToSend.Writer.Write((byte)Card);
            msgToSend.Writer.Write(GetIndexFromPlayer(P));

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }

        /// <summary>
        /// Get a player object from a byte index value
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Player GetPlayerFromIndex(byte index)
        {
            // Walks the four lists in wire order, decrementing a byte counter, and picks the
            // player seen when it reaches 0. For example, with 11 home and 11 away players, index
            // 23 selects the second home bench player. Once past 0 the counter wraps to 255, so
            // with fewer than 256 players index 255 returns null.
            Player P = null;
            byte Count = index;
            
            foreach (Player Q in Game.GameMan.HomeTeam.mPlayers)
            {
                if (Count == 0)
                    P = Q;                
                Count--;
            }
            foreach (Player Q in Game.GameMan.AwayTeam.mPlayers)
            {
                if (Count == 0)
                    P = Q;                
                Count--;
            }
            foreach (Player Q in Game.GameMan.HomeTeam.mBench)
            {
                if (Count == 0)
                    P = Q;                
                Count--;
            }
            foreach (Player Q in Game.GameMan.AwayTeam.mBench)
            {
                if (Count == 0)
                    P = Q;                
                Count--;
            }

            return P; 
        }

        /// <summary>
        /// Get the byte index value of a player object (255 if not found)
        /// </summary>
        /// <param name="P"></param>
        /// <returns></returns>
        private byte GetIndexFromPlayer(Player P)
        {
            // Counts the players before P in the same four-list order that GetPlayerFromIndex
            // walks. 255 means not found, so the combined lists must stay shorter than 255 for
            // every index to be distinct from that value.
            byte Count = 0;
            Boolean Found = false;

            foreach (Player Q in Game.GameMan.HomeTeam.mPlayers)
            {
                if (Q == P)
                {
                    Found = true;
                    break;
                }
                Count++;
            }
            if (!Found)
            {
                foreach (Player Q in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (Q == P)
                    {
                        Found = true;
                        break;
                    }
                    Count++;
                }
            }
            if (!Found)
            {
                foreach (Player Q in Game.GameMan.HomeTeam.mBench)
                {
                    if (Q == P)
                    {
                        Found = true;
                        break;
                    }
                    Count++;
                }
            }
            if (!Found)
            {
                foreach (Player Q in Game.GameMan.AwayTeam.mBench)
                {
                    if (Q == P)
                    {
                        Found = true;
                        break;
                    }
                    Count++;
                }
            }

            if (Found)
                return Count;
            return 255;
        }

        /// <summary>
        /// Handle local actions for a game state change (e.g. whistles, score overlay, crowd reactions),
        /// and play the kick sound if the ball has been kicked
        /// </summary>
        /// <param name="OldState"></param>
        /// <param name="NewState"></param>
        public void CheckForGameStateChangeActions(GameManager.eGameState OldState, GameManager.eGameState NewState)
        {
            // Run by clients after applying received state, so they get the effects the host
            // produces locally. Full time and half time show the score overlay and play their
            // whistle from the first official's emitter.
            if (NewState != OldState)
            {               
                if (NewState == GameManager.eGameState.FullTime )
                { 
                        Game.OSDRend.DisplayScoreOverlay();
                        if (Game.AudioEnabled)
                        {
                            Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("FullTimeWhistle");
                            Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                            Game.GameMan.WhistleCue.Play();
                        }
                                                        
                }
                else if (NewState == GameManager.eGameState.HalfTime)
                {
                    Game.OSDRend.DisplayScoreOverlay();
                    if (Game.AudioEnabled)
                    {
                        Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("HalfTimeWhistle");
                        Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                        Game.GameMan.WhistleCue.Play();
                    }
                }

                if (NewState == GameManager.eGameState.HomeGoalKick || NewState == GameManager.eGameState.AwayGoalKick)
                {
                    // Picks the crowd reaction for a goal kick by comparing the ball's X with half
                    // of WorldDims.X. For example, with a width of 70 the centre is 35, so a ball
                    // at X 38 is a near miss and one at X 41 is not.
                    if (Math.Abs(Game.GameMan.MatchBall.mPos.X-(0.5f*Game.PitchRend.WorldDims.X))<5.0f)
                        Game.GameMan.mCrowd.NearMiss(Game.GameMan.MatchBall.LastTouchedBy.mHome);
                    else
                        Game.GameMan.mCrowd.NotSoNearMiss(Game.GameMan.MatchBall.LastTouchedBy.mHome);
                }
              
                // Every restart state, including goal kicks, also plays the generic whistle. The
                // brace-less if nests the audio check under this condition.
                if (NewState == GameManager.eGameState.AwayCelebration ||
                    NewState == GameManager.eGameState.HomeCelebration ||
                    NewState == GameManager.eGameState.AwayThrow ||
                    NewState == GameManager.eGameState.HomeThrow ||
                    NewState == GameManager.eGameState.AwayPenalty ||
                    NewState == GameManager.eGameState.HomePenalty ||
                    NewState == GameManager.eGameState.AwayDirectFreeKick ||
                    NewState == GameManager.eGameState.HomeDirectFreeKick ||
                    NewState == GameManager.eGameState.AwayCorner ||
                    NewState == GameManager.eGameState.HomeCorner ||
                    NewState == GameManager.eGameState.AwayGoalKick ||
                    NewState == GameManager.eGameState.HomeGoalKick)
                if (Game.AudioEnabled)
                {
                    Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                    Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                    Game.GameMan.WhistleCue.Play();
                }

            }

            // Detects a kick from a jump in horizontal ball velocity, ignoring Z. The threshold is
            // a squared change above 9, meaning more than 3 units. For example, a velocity change
            // from (2,0) to (5,1) gives a squared length of 10 and a kick strength of about 3.16.
            if (Game.AudioEnabled) //play kick sound if necessary
            {
                Vector3 Diff = Game.GameMan.MatchBall.mVel - Game.GameMan.MatchBall.mPrevVel;
                Diff.Z = 0;
                if (Diff.LengthSquared() > 9.0f)
                {
                    // The home nearest player is updated, then replaced by the away nearest player
                    // if the home player's time to ball is greater. The kick sound plays from the
                    // chosen player's emitter.
                    Player P = Game.GameMan.HomeTeam.NearestPlayer;
                    P.CheckForStateChange();

                    if (Game.GameMan.HomeTeam.NearestPlayer.mTimeToBall > Game.GameMan.AwayTeam.NearestPlayer.mTimeToBall)
                    {
                        P = Game.GameMan.AwayTeam.NearestPlayer;
                    }
                    

                    P.KickCue = Game.GameSoundBank.GetCue("Kick");
                    P.KickCue.Apply3D(Game.mAudioListener, P.mAudioEmitter);
                    float KickStrength = Diff.Length();
                    P.KickCue.SetVariable("KickStrength", KickStrength);

                    P.KickCue.Play();
                }
            }
        }


        /// <summary>
        /// Send information to the server about which teams have been claimed by which players.  This is sent to all
        /// (needed by clients to prepopulate which controller indexes are doing what before the match has started)
        /// </summary>
        public void SendTeamChoiceUpdate()
        {
            // Each local gamer sends the whole ControllerTeamArray as MaxPlayers signed bytes. A
            // receiver keeps only the entry at the sender's AllGamers index. For example, a remote
            // gamer at index 2 updates slot 2 alone, so each machine owns only its own gamers'
            // choices.
            if (NetSession.AllGamers.Count == 0)
                return;
            for (int K = 0; K < NetSession.LocalGamers.Count; K++)
            {
                Data msgToSend = new Data(PACKET_SIZE);
                msgToSend.Writer.Write((byte)Command.TeamChoiceUpdate); 
                
                for (int j = 0; j < MaxPlayers; j++)
                {
                    msgToSend.Writer.Write((sbyte)Game.GameMan.ControllerTeamArray[j]);
                }
                
                LocalNetworkGamer LocalGamer = NetSession.LocalGamers[K];
                LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
            }
        }

        /// <summary>
        /// Send information that a goal has been scored
        /// </summary>
        /// <param name="PenaltyShootOut"></param>
        /// <param name="P"></param>
        public void SendGoalMessage(Boolean PenaltyShootOut,Player P)
        {
            if (NetSession.AllGamers.Count == 0)
                return;
            Data msgToSend = new Data(PACKET_SIZE);

            // Carries the shoot-out flag and the scorer's index. Clients ignore an index that
            // resolves to no player.
            msgToSend.Writer.Write((byte)Command.GoalScored);
            msgToSend.Writer.Write(PenaltyShootOut);
            msgToSend.Writer.Write(GetIndexFromPlayer(P));

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.Reliable);
        }

        /// <summary>
        /// Send a full game state data packet
        /// </summary>
        private void SendFullGameStatePacket()
        {
            // Carries the entire match: Command, timestamp, game state, ball state, both set-piece
            // controllers, set-piece position, ball HalfVector2 values, then a nibble-packed count
            // and a WriteToBuff record for every player. Team sizes above 15 do not fit a nibble,
            // and clients decode players by list position.
            Data msgToSend = new Data(PACKET_SIZE);

            msgToSend.Writer.Write((byte)Command.FullGameState);
            msgToSend.Writer.Write ((uint)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds);
   
            msgToSend.Writer.Write((byte)Game.GameMan.GameState);
            msgToSend.Writer.Write((byte)Game.GameMan.MatchBall.mState);
            msgToSend.Writer.Write((sbyte)Game.GameMan.HomeTeam.SetPieceController);
            msgToSend.Writer.Write((sbyte)Game.GameMan.AwayTeam.SetPieceController);
            HalfVector2 v = new HalfVector2(Game.GameMan.mSetPiecePosn.X,Game.GameMan.mSetPiecePosn.Y);
            msgToSend.Writer.Write(v.PackedValue);
            v = new HalfVector2(Game.GameMan.MatchBall.mPos.X,Game.GameMan.MatchBall.mPos.Y);
            msgToSend.Writer.Write(v.PackedValue);
            v = new HalfVector2(Game.GameMan.MatchBall.mPos.Z, Game.GameMan.MatchBall.mVel.X);
            msgToSend.Writer.Write(v.PackedValue);
            v = new HalfVector2(Game.GameMan.MatchBall.mVel.Y, Game.GameMan.MatchBall.mVel.Z);
            msgToSend.Writer.Write(v.PackedValue);

            
         
            msgToSend.Writer.Write((byte)(Game.GameMan.HomeTeam.mPlayers.Count | Game.GameMan.AwayTeam.mPlayers.Count << 4));
            

            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                WriteToBuff(P, msgToSend);
            }
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                WriteToBuff(P, msgToSend);
            }
            

            LocalNetworkGamer LocalGamer = NetSession.LocalGamers[0];
            LocalGamer.SendData(msgToSend.RawData(), 0, msgToSend.DataLength(), SendDataOptions.None);

            if (!FullSizeReported)
                FullSizeReported = true;
        }
        
        private bool FullSizeReported =false;
        private bool PartSizeReported=false;
        private bool ClientSizeReported=false;

        /// <summary>
        /// Return reference to player controlled by input device index; if not found return the first home player
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Player NetGetControlledPlayer(int index)
        {
            // Away players are checked before home. When no player has this controller index, the
            // first home player is returned, so the input still lands on a player.
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                if (P.mPlayerControlled == index)
                    return P;
            }
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                if (P.mPlayerControlled == index)
                    return P;
            }

            return Game.GameMan.HomeTeam.mPlayers[0];
        }

        /// <summary>
        /// Decode from the network buffer the player position information - whilst doing so, update smoothers as appropriate.
        /// </summary>
        /// <param name="P"></param>
        /// <param name="msgRec"></param>
        private void DecodeFromBuff(Player P,Data msgRec)
        {
            // Adds the gap between the old and new position to mNetworkSmoothVector before
            // snapping the player to the received position. For example, an old X of 10.0 and a
            // received X of 10.4 add -0.4 to the smoothing X.
            HalfVector2 v;
            v = new HalfVector2();

            v.PackedValue = msgRec.Reader.ReadUInt32();
            P.mNetworkSmoothVector.X += P.mLocation.M41 - v.ToVector2().X;
            P.mNetworkSmoothVector.Y += P.mLocation.M42 - v.ToVector2().Y;
                P.mLocation.M41 = v.ToVector2().X;
                P.mLocation.M42 = v.ToVector2().Y;
            // A NaN position or move component aborts the frame by throwing rather than corrupting
            // the simulation.
            if (float.IsNaN(P.mLocation.M41))
                throw new System.InvalidProgramException("Nan in network packet");

            v.PackedValue = msgRec.Reader.ReadUInt32();
            P.mPosOffset.X = v.ToVector2().X;
            P.mPosOffset.Y = v.ToVector2().Y;            

            v.PackedValue = msgRec.Reader.ReadUInt32();
            P.mVel.X = v.ToVector2().X;
            P.mVel.Y = v.ToVector2().Y;
            
            P.mState = (Player.PlayerState)msgRec.Reader.ReadByte();
            P.mPlayerControlled = msgRec.Reader.ReadSByte();
            

       
            NormalizedByte4 n = new NormalizedByte4();
            n.PackedValue = msgRec.Reader.ReadUInt32();
            Vector4 v4 = n.ToVector4();

            P.mKickVec.X = v4.X;
            P.mKickVec.Y = v4.Y;
            P.mMoveVec.X = v4.Z;
            P.mMoveVec.Y = v4.W;

            P.Actions = msgRec.Reader.ReadByte();

            if (float.IsNaN(P.mMoveVec.X))
                throw new System.InvalidProgramException("Nan in network packet");
        }

        /// <summary>
        /// Get the index of a known gamer in the all gamers index
        /// </summary>
        /// <param name="N"></param>
        /// <returns></returns>
        public int GetIndexFromPlayer(NetworkGamer N)
        {
            // Looks up the gamer by reference in AllGamers and throws if absent. This overload
            // gives gamer indexes, not the player wire indexes of the Player overload.
            for (int k = 0; k < NetSession.AllGamers.Count; k++)
            {
                if (N==NetSession.AllGamers[k])
                    return k;
            }
            throw new System.InvalidProgramException("Unable to find index of player");
        }

        /// <summary>
        /// Find a player's position in the squad
        /// </summary>
        /// <param name="P"></param>
        /// <param name="home"></param>
        /// <returns></returns>
        private int GetBenchIndex(Player P, bool home)
        {
            // Returns 0 when the player is not on that bench, the same value as the first bench
            // slot.
            Team T = Game.GameMan.HomeTeam;
            if(!home)
                T = Game.GameMan.AwayTeam;
            int k = 0;
            foreach (Player Pl in T.mBench)
            {
                if (Pl == P)
                    return k;
                k++;
            }
            return 0;
        }

        /// <summary>
        /// Find a player's position
        /// </summary>
        /// <param name="P"></param>
        /// <param name="home"></param>
        /// <returns></returns>
        public int GetTeamIndex(Player P, bool home)
        {
            // Returns 0 when the player is not in that team's list, the same value as the first
            // slot.
            Team T =Game.GameMan.HomeTeam;
            if(!home)
                T = Game.GameMan.AwayTeam;
            int k = 0;
            foreach (Player Pl in T.mPlayers)
            {
                if (Pl == P)
                    return k;
                k++;
            }
            return 0;
        }

        /// <summary>
        /// Set all players controlled by input device to index -1
        /// </summary>
        private void ClearAllPlayerControlledValues()
        {
            // Partial state lists only controlled players, so clearing first ensures that only the
            // players in the packet keep a controller.
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                P.mPlayerControlled = -1;
            }
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                P.mPlayerControlled = -1;
            }
        }

        /// <summary>
        /// function to update received and send packets
        /// </summary>
        public void UpdateNetworkGame()
        {
            
            // Per-frame driver. It pumps the session, which raises the hooked events, sends this
            // machine's outgoing state on its timers, and then processes every queued packet.
            HalfVector2 v;
            v = new HalfVector2();

 
            if (NetSession == null || NetSession.IsDisposed)
            return;

            NetSession.Update();
            
         

            //Server Packets
            if (Game.GameMan.GameActive)
            {
                if (NetSession.IsHost) //If we are the server send game state data
                {
                    // Example: at 5050 ms with the last full send at 4000 ms, the gap is 1050, so
                    // full state goes and both timers become 5050. At 5100 nothing is sent; at
                    // 5140 a partial goes.
                    if (Game.CurrentGameTime.TotalGameTime.TotalMilliseconds - lastfullstatesendtimestamp > FULL_STATE_SEND_DELAY)
                    {
                        lastfullstatesendtimestamp = lastpartstatesendtimestamp = (uint)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds;
                        SendFullGameStatePacket();
                    }
                    else if (Game.CurrentGameTime.TotalGameTime.TotalMilliseconds - lastpartstatesendtimestamp > PART_STATE_SEND_DELAY)
                    {
                        lastpartstatesendtimestamp = (uint)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds;
                        SendPartGameStatePacket();
                    }
                }
                else //otherwise send client state data
                {
                    // A client sends input every CLIENT_SEND_DELAY ms, or at once when a local
                    // player has an action pending. It reuses the full-state send stamp as its
                    // timer.
                    Boolean LocalAction=LocalClientAction(); //If players on this client need an immediate update of their decision making option

                    if (Game.CurrentGameTime.TotalGameTime.TotalMilliseconds - lastfullstatesendtimestamp > CLIENT_SEND_DELAY || LocalAction)
                    {
                        lastfullstatesendtimestamp = (uint)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds;
                        SendClientStatePacket(LocalAction);

                        //for games who initiate and that don't know about player's set pieces (if we didn't have the local action above, we'd make them wait)
                        if (Game.GameMan.MatchBall.mDisplaySetPieceMovement == true)
                            SendSetPieceInfo(false);//not reliable, or we'd have multiple resends.
                    }
                }               
                
            }

            
            // Every local gamer gets its own copy of each broadcast. Handlers that change shared
            // state check IsFirstLocalGamer so that it applies once per message, from the first
            // gamer's queue.
            int MessagesThisFrame = 0;
            Boolean IsFirstLocalGamer = true; //this is to guard against multiple game state changes having to of happened in same message, both causing direction changes.
            foreach (LocalNetworkGamer LocalGamer in NetSession.LocalGamers)
            {
                while (LocalGamer.IsDataAvailable) //for all Local gamers, for all incoming broadcasts, for all incoming reliable packets
                {
                    MessagesThisFrame++;
                    NetworkGamer Sender;
                    // The sender identity is used by later branches to skip this machine's own
                    // packets and to map input to a gamer.
                    LocalGamer.ReceiveData(LastGamePacket, out Sender); //Get the packet for this local gamer
                    Data msgRec = new Data(LastGamePacket); //decode the packet

                    // The first byte chooses the branch; the rest of the buffer is read in the
                    // order the matching Send method wrote it.
                    Command rcmd = (Command)msgRec.Reader.ReadByte(); //See what the first byte is (message tells use

                    //We set the message type first for any new data we want to transmit, and then the data.                 

                    if (rcmd == Command.FullGameState)
                    {//full game state packet
                        // Only clients in a running match apply full state, and only if it is
                        // newer. Advancing the partial stamp too stops older partial packets from
                        // overriding it.
                        if (!NetSession.IsHost && Game.GameMan.GameActive)
                        {
                            uint timestamp = msgRec.Reader.ReadUInt32();
                            if (timestamp > lastfullstatereceivetimestamp)
                            {
                                lastfullstatereceivetimestamp = timestamp;
                                lastpartstatereceivetimestamp = timestamp; //also shouldn't get superseded
                                GameManager.eGameState OldState = Game.GameMan.GameState;
                                Game.GameMan.GameState = (GameManager.eGameState)msgRec.Reader.ReadByte();
                                Game.GameMan.MatchBall.mState = (Ball.BallStates)msgRec.Reader.ReadByte();
                                Game.GameMan.HomeTeam.SetPieceController = msgRec.Reader.ReadSByte();
                                Game.GameMan.AwayTeam.SetPieceController = msgRec.Reader.ReadSByte();
                                v.PackedValue = msgRec.Reader.ReadUInt32();
                                Game.GameMan.mSetPiecePosn.X = v.ToVector2().X;
                                Game.GameMan.mSetPiecePosn.Y = v.ToVector2().Y;
                                v.PackedValue = msgRec.Reader.ReadUInt32();
                                // As with players, the ball's jump is added to its smoothing
                                // vector before its position is overwritten.
                                Game.GameMan.MatchBall.mNetworkSmoothVector.X += Game.GameMan.MatchBall.mPos.X - v.ToVector2().X;
                                Game.GameMan.MatchBall.mNetworkSmoothVector.Y += Game.GameMan.MatchBall.mPos.Y - v.ToVector2().Y;
                                Game.GameMan.MatchBall.mPos.X = v.ToVector2().X;
                                Game.GameMan.MatchBall.mPos.Y = v.ToVector2().Y;
                                v.PackedValue = msgRec.Reader.ReadUInt32();
                                Game.GameMan.MatchBall.mNetworkSmoothVector.Z += Game.GameMan.MatchBall.mPos.Z - v.ToVector2().X;
                                Game.GameMan.MatchBall.mPos.Z = v.ToVector2().X;
                                Game.GameMan.MatchBall.mVel.X = v.ToVector2().Y;
                                v.PackedValue = msgRec.Reader.ReadUInt32();
                                Game.GameMan.MatchBall.mVel.Y = v.ToVector2().X;
                                Game.GameMan.MatchBall.mVel.Z = v.ToVector2().Y;

                                // Runs after the ball fields are set, so the goal-kick crowd check
                                // and kick detection see the received position and velocity.
                                CheckForGameStateChangeActions(OldState, Game.GameMan.GameState); //setting game state etc is independent of sending this
                                                                                      //data, as would happen locally for clients/server
                                byte b = msgRec.Reader.ReadByte();

                                // Example: b = 0xBB gives 11 home and 11 away records, decoded
                                // into mPlayers by list position, so the local lists must be at
                                // least that long.
                                for (int j = 0; j < (b & 15); j++)
                                {
                                    Player P = Game.GameMan.HomeTeam.mPlayers[j];
                                    DecodeFromBuff(P, msgRec);
                                }

                                for (int j = 0; j < ((b & 240) >> 4); j++)
                                {
                                    Player P = Game.GameMan.AwayTeam.mPlayers[j];
                                    DecodeFromBuff(P, msgRec);
                                }
                            }
                        }
                    }
                    else if (rcmd == Command.BenchShuffleInfo)
                    {                       
                        // Swaps two bench players by removing both and inserting at the lower
                        // index first. For example, [a,b,c,d] with A=b at 1 and B=d at 3 becomes
                        // [a,c], then [a,d,c], then [a,d,c,b].
                        Boolean home = msgRec.Reader.ReadBoolean();
                        
                        byte Index1 = msgRec.Reader.ReadByte(); //we need to construct a map from indexes to players - mirror what is done when squad is sent - order is home team, away team, home subs, away subs.
                        byte Index2 = msgRec.Reader.ReadByte();

                        Player A = GetPlayerFromIndex(Index1);

                        Player B = GetPlayerFromIndex(Index2);

                        Team T = Game.GameMan.HomeTeam;
                        if (!home)
                            T = Game.GameMan.AwayTeam;

                        int IndexA = GetBenchIndex(A, home);
                        int IndexB = GetBenchIndex(B, home);

                        T.mBench.Remove(A);
                        T.mBench.Remove(B);
                        if (IndexA <= IndexB)
                        {
                            T.mBench.Insert(IndexA, B);
                            T.mBench.Insert(IndexB, A);
                        }
                        else
                        {
                            T.mBench.Insert(IndexB, A);
                            T.mBench.Insert(IndexA, B);
                        }
                        T.FormationChanged();          
                    }
                    else if (rcmd == Command.CallForSubInfo)
                    {
                        // The team flag picks which side performs the substitution.
                        Boolean home = msgRec.Reader.ReadBoolean();

                        byte Index1 = msgRec.Reader.ReadByte();
                        byte Index2 = msgRec.Reader.ReadByte();

                        Player GoingOff = GetPlayerFromIndex(Index1);

                        Player ComingOn = GetPlayerFromIndex(Index2);

                        Team T = Game.GameMan.HomeTeam;
                        if (!home)
                            T = Game.GameMan.AwayTeam;

                        T.CallForSubstitute(ComingOn, GoingOff);                      
                    }
                    else if (rcmd == Command.TeamShuffleInfo)
                    {                    
                        // Same remove-then-insert swap as the bench branch, but on mPlayers, so
                        // the order matches the host's for position-based state decoding.
                        Boolean home = msgRec.Reader.ReadBoolean();
                        
                        byte Index1 = msgRec.Reader.ReadByte(); //we need to construct a map from indexes to players - mirror what is done when squad is sent - order is home team, away team, home subs, away subs.
                        byte Index2 = msgRec.Reader.ReadByte();

                        Player A= GetPlayerFromIndex (Index1);

                        Player B=GetPlayerFromIndex (Index2);

                        Team T = Game.GameMan.HomeTeam;
                        if (!home)
                            T = Game.GameMan.AwayTeam;

                        int IndexA = GetTeamIndex(A, home);
                        int IndexB = GetTeamIndex(B, home);

                        T.mPlayers.Remove(A);
                        T.mPlayers.Remove(B);
                        if (IndexA <= IndexB)
                        {
                            T.mPlayers.Insert(IndexA, B);
                            T.mPlayers.Insert(IndexB, A);
                        }
                        else
                        {
                            T.mPlayers.Insert(IndexB, A);
                            T.mPlayers.Insert(IndexA, B);
                        }
                        T.FormationChanged();                 
                    }
                    else if (rcmd == Command.LineUpInfo)
                    {
                        // Replaces the team's formation by name and lets the team recompute
                        // positions.
                        Boolean home = msgRec.Reader.ReadBoolean(); //read packet

                        String FormationName = msgRec.Reader.ReadString();
                        if (home)
                        {
                            Game.GameMan.HomeTeam.mFormation = Game.GameMan.TacticsMan.GetFormation(FormationName);
                            Game.GameMan.HomeTeam.FormationChanged();
                        }
                        else
                        {                            
                            Game.GameMan.AwayTeam.mFormation = Game.GameMan.TacticsMan.GetFormation(FormationName);
                            Game.GameMan.AwayTeam.FormationChanged();
                        }
                    }
                    else if (rcmd == Command.SetPieceInfo)
                    {
                        // Applied by any receiver, host included, because clients also send this
                        // during set-piece movement.
                        Game.GameMan.MatchBall.mSetPieceVel.X = msgRec.Reader.ReadSingle();
                        Game.GameMan.MatchBall.mSetPieceVel.Y = msgRec.Reader.ReadSingle();
                        Game.GameMan.MatchBall.mSetPieceVel.Z = msgRec.Reader.ReadSingle();
                        Game.GameMan.MatchBall.mSetPieceAngVel.X = msgRec.Reader.ReadSingle();
                        Game.GameMan.MatchBall.mSetPieceAngVel.Y = msgRec.Reader.ReadSingle();
                        Game.GameMan.MatchBall.mSetPieceAngVel.Z = msgRec.Reader.ReadSingle();
                        Game.GameMan.MatchBall.mSetPiecePowerFactor=msgRec.Reader.ReadSingle();
                    }
                    else if (rcmd == Command.WallInfo)
                    {
                        // Clients rebuild both walls from the index list, placing each player on
                        // the wall of his own team.
                        if (!NetSession.IsHost && Game.GameMan.GameActive)
                        {
                            if (IsFirstLocalGamer)
                            {
                                Game.GameMan.HomeTeam.mPlayersInWall.Clear();
                                Game.GameMan.AwayTeam.mPlayersInWall.Clear();
                                byte Count = msgRec.Reader.ReadByte();

                                for (int i = 0; i < Count; i++)
                                {
                                    byte Arrind = msgRec.Reader.ReadByte();
                                    Player P = GetPlayerFromIndex(Arrind);
                                    if (P.mHome)
                                    {

                                        Game.GameMan.HomeTeam.mPlayersInWall.Add(P);
                                    }
                                    else
                                    {

                                        Game.GameMan.AwayTeam.mPlayersInWall.Add(P);
                                    }
                                }
                            }
                        }
                    }
                    else if (rcmd == Command.HalfEnded)
                    {
                        // Clients swap ends when the host reports the half is over.
                        if (!NetSession.IsHost && Game.GameMan.GameActive)
                        {
                            Game.GameMan.SwapEnds();
                        }
                    }
                    else if (rcmd == Command.CardGiven)
                    {
                        // Only a second yellow or a red sets mRedCard. The card byte is read
                        // before the player index, matching SendCardMessage.
                        if (!NetSession.IsHost)
                        {
                            if (IsFirstLocalGamer)
                            {
                                if (Game.GameMan.GameActive)
                                {
                                    Officials.CardToGive Card = (Officials.CardToGive)msgRec.Reader.ReadByte();
                                    byte index = msgRec.Reader.ReadByte();
                                    Player P = GetPlayerFromIndex(index);
                                    if (Card == Officials.CardToGive.eSecondYellow || Card == Officials.CardToGive.eRed)
                                    {
                                        P.mRedCard = 1;
                                    }
                                }
                            }
                        }
                    }
                    else if (rcmd == Command.CardToBeGiven)
                    {
                        // Stores the player to be carded on the officials so the client's card
                        // flow matches the host's.
                        if (!NetSession.IsHost)
                        {
                            if (IsFirstLocalGamer)
                            {
                                if (Game.GameMan.GameActive)
                                {
                                    byte index = msgRec.Reader.ReadByte();
                                    Player P = GetPlayerFromIndex(index);
                                    Game.GameMan.mOfficials.mPlayerToBeCarded = P;
                                }
                            }
                        }
                    }    
                    else if (rcmd == Command.GoalScored)
                    {
                        // The null check skips a goal whose scorer index resolved to no player.
                        if (Game.GameMan.GameActive == true)
                        {
                            if (!NetSession.IsHost)
                            {
                                if (IsFirstLocalGamer)
                                {
                                    Boolean Ps =msgRec.Reader.ReadBoolean();
                                    byte index = msgRec.Reader.ReadByte();
                                    Player P=GetPlayerFromIndex(index);                                    
                                    if (P != null)
                                    {
                                        Game.GameMan.GoalScored(Ps, P);
                                    }
                                }
                            }
                        }
                    }
                    else if (rcmd == Command.GameSetup)
                    {
                        // Applied by every receiver with no host or game-active check, so clients
                        // pick up the host's difficulty and half length before play.
                        Game.GameMan.DifficultyLevel = (Settings.Difficulty)msgRec.Reader.ReadByte();
                        Game.GameMan.HalfLength = msgRec.Reader.ReadInt32();
                    }
                    else if (rcmd == Command.RestartGame)
                    {
                        // Reset happens once per message, for the first local gamer's copy.
                        if (IsFirstLocalGamer)
                            Game.GameMan.ReSet();
                    }
                    else if (rcmd == Command.FullTeamInfo) //Full team def info
                    {
                        // Replaces the live team definition with a new object, fills it in the
                        // sender's order, then sets formation and points NetHomeTeamDef or
                        // NetAwayTeamDef at it. The home flag is read only for the first local
                        // gamer, so other copies are skipped entirely.
                        if (IsFirstLocalGamer)
                        {   Boolean Home=msgRec.Reader.ReadBoolean();


                        TeamDef NetTeamDef= Game.GameMan.AwayTeam.TeamDefinition;
                        if (Home)
                        {
                            Game.GameMan.HomeTeam.TeamDefinition = new TeamDef();
                            NetTeamDef = Game.GameMan.HomeTeam.TeamDefinition;
                            Game.GameMan.HomeTeamKit = msgRec.Reader.ReadByte();
                        }
                        else
                        {
                            Game.GameMan.AwayTeam.TeamDefinition = new TeamDef();
                            NetTeamDef =Game.GameMan.AwayTeam.TeamDefinition;
                            Game.GameMan.AwayTeamKit = msgRec.Reader.ReadByte();
                        }
                        NetTeamDef.TeamName =msgRec.Reader.ReadString();
                        NetTeamDef.StarRating=msgRec.Reader.ReadSingle();
                        NetTeamDef.LeagueName =msgRec.Reader.ReadString();
                        DecodeKitFromMsg(msgRec,ref NetTeamDef.Kits[0]);
                        DecodeKitFromMsg(msgRec,ref NetTeamDef.Kits[1]);
                        DecodeKitFromMsg(msgRec,ref NetTeamDef.Kits[2]);
                        DecodeKitFromMsg(msgRec,ref NetTeamDef.GKKits[0]);
                        DecodeKitFromMsg(msgRec,ref NetTeamDef.GKKits[1]);
                        DecodeKitFromMsg(msgRec,ref NetTeamDef.GKKits[2]);                        
                        NetTeamDef.FormationName=msgRec.Reader.ReadString();
                        NetTeamDef.FileName=msgRec.Reader.ReadString();
                        NetTeamDef.PitchPattern=msgRec.Reader.ReadInt32();
                        NetTeamDef.PitchSize.X=msgRec.Reader.ReadSingle();
                        NetTeamDef.PitchSize.Y=msgRec.Reader.ReadSingle();
                        int playercount=msgRec.Reader.ReadInt32();
                        NetTeamDef.PlayerInfo.Clear();                       
                        for (int k = 0; k < playercount; k++)
                        {
                            NetTeamDef.PlayerInfo.Add(new sPlayerInfo());
                            DecodePlayerInfoFromMsg(msgRec, NetTeamDef.PlayerInfo[k]);
                        }
                        // Exactly four stands are read, so the sender's StandDefs must hold four.
                        for (int k = 0; k < 4; k++)
                        {
                            DecodeStandInfoFromMsg(msgRec, ref NetTeamDef.StandDefs[k]);
                        }

                        // Only the home team's stands rebuild the stadium geometry.
                        if (Home)
                            Game.PitchRend.InitializeStandDefinitions();


                        if (Home)
                        {
                            Game.GameMan.HomeTeam.mFormation = Game.GameMan.TacticsMan.GetFormation(NetTeamDef.FormationName);
                            Game.GameMan.HomeTeam.FormationChanged();
                            NetHomeTeamDef = Game.GameMan.HomeTeam.TeamDefinition;
                        }
                        else
                        {
                            Game.GameMan.AwayTeam.mFormation = Game.GameMan.TacticsMan.GetFormation(NetTeamDef.FormationName);
                            Game.GameMan.AwayTeam.FormationChanged();
                            NetAwayTeamDef = Game.GameMan.AwayTeam.TeamDefinition;
                        }
                        }
                    }
                    else if (rcmd == Command.PartTeamInfo)
                    {
                        // Decodes into NetHomeTeamDef or NetAwayTeamDef only, leaving live team
                        // definitions alone. Packets arriving while GameStartCountUpCounter is
                        // above 0 are ignored.
                        if (IsFirstLocalGamer && Game.MenuMan.GameStartCountUpCounter <= 0)//should be okay to not poll timer here if we are in invite menu, as invite gamersession can't be start, and this guard has served its purpose along both entry points
                        {//Still need this because sometimes crossing over RSGC we don't get the full team info..
                            Boolean Home = msgRec.Reader.ReadBoolean();


                            TeamDef NetTeamDef = NetAwayTeamDef;

                            if (Home)
                            {
                                NetHomeTeamDef = new TeamDef();
                                NetTeamDef = NetHomeTeamDef;
                                Game.GameMan.HomeTeamKit = msgRec.Reader.ReadByte();
                                // Marks whether the team came from this machine, for save
                                // eligibility. The flag's assignment reads nothing from the
                                // packet, so the kit byte still sits in the same wire position for
                                // the home and away paths.
                                if (Sender.IsLocal)
                                    ValidForSaveHomeTeam = false; //We already saved our version of the team but haven't
                                //sent the updated team info.  For publish games this is a
                                //feature - we don't allow people a SLIGHT competitive advantage
                                //over the other team.
                                else ValidForSaveHomeTeam = true;
                            }
                            else
                            {
                                NetAwayTeamDef = new TeamDef();
                                NetTeamDef = NetAwayTeamDef;
                                if (Sender.IsLocal)
                                    ValidForSaveAwayTeam = false;
                                else ValidForSaveAwayTeam = true;
                                Game.GameMan.AwayTeamKit = msgRec.Reader.ReadByte();
                            }
                            NetTeamDef.TeamName = msgRec.Reader.ReadString();
                            NetTeamDef.StarRating = msgRec.Reader.ReadSingle();
                            NetTeamDef.LeagueName = msgRec.Reader.ReadString();
                            // Teams in these two leagues are never eligible for saving, whoever
                            // sent them.
                            if (NetTeamDef.LeagueName == "Scottish" || NetTeamDef.LeagueName == "International")
                                if (Home)
                                    ValidForSaveHomeTeam = false;
                                else
                                    ValidForSaveAwayTeam = false;

                            DecodeKitFromMsg(msgRec, ref NetTeamDef.Kits[0]);
                            DecodeKitFromMsg(msgRec, ref NetTeamDef.Kits[1]);
                            DecodeKitFromMsg(msgRec, ref NetTeamDef.Kits[2]);
                            DecodeKitFromMsg(msgRec, ref NetTeamDef.GKKits[0]);
                            DecodeKitFromMsg(msgRec, ref NetTeamDef.GKKits[1]);
                            DecodeKitFromMsg(msgRec, ref NetTeamDef.GKKits[2]);
                            NetTeamDef.FormationName = msgRec.Reader.ReadString();
                            NetTeamDef.FileName = msgRec.Reader.ReadString();
                            NetTeamDef.PitchPattern = msgRec.Reader.ReadInt32();
                            NetTeamDef.PitchSize.X = msgRec.Reader.ReadSingle();
                            NetTeamDef.PitchSize.Y = msgRec.Reader.ReadSingle();
                            int playercount = msgRec.Reader.ReadInt32();
                            NetTeamDef.PlayerInfo.Clear();

                            for (int k = 0; k < playercount; k++)
                            {
                                NetTeamDef.PlayerInfo.Add(new sPlayerInfo());
                                DecodePlayerInfoFromMsg(msgRec, NetTeamDef.PlayerInfo[k]);
                            }
                            for (int k = 0; k < 4; k++)
                            {
                                DecodeStandInfoFromMsg(msgRec, ref NetTeamDef.StandDefs[k]);
                            }
                        }

                    }

                    else if (rcmd == Command.TeamChoiceUpdate)
                    {
                        // Ignores this machine's own choices. All MaxPlayers entries are read so
                        // the stream stays aligned, but only the sender's slot is copied.
                        if (!Sender.IsLocal)
                        {
                            if (IsFirstLocalGamer)
                            {
                                int NetworkIndex = GetIndexFromPlayer(Sender); //Find the sending gamer's entry in the team choices

                                for (int j = 0; j < MaxPlayers; j++)
                                {
                                    sbyte ControllerTeam = msgRec.Reader.ReadSByte();
                                    if (j == NetworkIndex)
                                        Game.GameMan.ControllerTeamArray[j] = ControllerTeam;
                                }
                            }
                        }
                    }
                    else if (rcmd == Command.PartGameState)
                    {
                        // Clients apply partial state from a remote sender only, and only if it is
                        // newer than the last partial or full state. Its timestamp is tracked
                        // apart from the full-state stamp.
                        if (Game.GameMan.GameActive && !NetSession.IsHost && !Sender.IsLocal)
                        {
                            uint timestamp = msgRec.Reader.ReadUInt32();
                            if (timestamp > lastpartstatereceivetimestamp)
                            {
                                ClearAllPlayerControlledValues();
                                GameManager.eGameState OldState = Game.GameMan.GameState;
                                Game.GameMan.GameState = (GameManager.eGameState)msgRec.Reader.ReadByte();

                                // The nearest-player indexes come from the wire indexing; 255
                                // cannot arrive here because the host does not send the packet
                                // then.
                                Game.GameMan.HomeTeam.NearestPlayer = GetPlayerFromIndex(msgRec.Reader.ReadByte());
                                Game.GameMan.AwayTeam.NearestPlayer = GetPlayerFromIndex(msgRec.Reader.ReadByte());

                                lastpartstatereceivetimestamp = timestamp;

                                v.PackedValue = msgRec.Reader.ReadUInt32();
                                Game.GameMan.MatchBall.mNetworkSmoothVector.X += Game.GameMan.MatchBall.mPos.X - v.ToVector2().X;
                                Game.GameMan.MatchBall.mNetworkSmoothVector.Y += Game.GameMan.MatchBall.mPos.Y - v.ToVector2().Y;
                                Game.GameMan.MatchBall.mPos.X = v.ToVector2().X;
                                Game.GameMan.MatchBall.mPos.Y = v.ToVector2().Y;
                                v.PackedValue = msgRec.Reader.ReadUInt32();
                                Game.GameMan.MatchBall.mNetworkSmoothVector.Z += Game.GameMan.MatchBall.mPos.Z - v.ToVector2().X;
                                Game.GameMan.MatchBall.mPos.Z = v.ToVector2().X;
                                Game.GameMan.MatchBall.mVel.X = v.ToVector2().Y;
                                v.PackedValue = msgRec.Reader.ReadUInt32();
                                Game.GameMan.MatchBall.mVel.Y = v.ToVector2().X;
                                Game.GameMan.MatchBall.mVel.Z = v.ToVector2().Y;

                                CheckForGameStateChangeActions(OldState, Game.GameMan.GameState);

                                byte b = msgRec.Reader.ReadByte();

                                // Each entry starts with the player's mPlayers position. An
                                // out-of-range position is not decoded into any player.
                                for (int j = 0; j < (b & 15); j++)
                                {
                                    byte hi = msgRec.Reader.ReadByte();
                                    if (hi >= 0 && hi < Game.GameMan.HomeTeam.mPlayers.Count)
                                    {
                                        Player P = Game.GameMan.HomeTeam.mPlayers[hi];
                                        DecodeFromBuff(P, msgRec);
                                    }
                                }

                                for (int j = 0; j < ((b & 240) >> 4); j++)
                                {
                                    byte ai = msgRec.Reader.ReadByte();
                                    if (ai >= 0 && ai < Game.GameMan.AwayTeam.mPlayers.Count)
                                    {
                                        Player P = Game.GameMan.AwayTeam.mPlayers[ai];
                                        DecodeFromBuff(P, msgRec);
                                    }
                                }
                            }
                        }
                    }
                    else if (rcmd == Command.ClientState && Game.GameMan.GameActive)
                    {
                        // Only the host applies client input. It finds the sender's AllGamers
                        // index by gamertag, defaulting to 0 if unmatched, then reads kick, move
                        // and Actions in SendClientStatePacket's order.
                        if (NetSession.IsHost)
                        {
                            int GamerIndex=0;
                            int j=0;

                            foreach (NetworkGamer NG in NetSession.AllGamers)
                            {
                                if (NG.Gamertag == Sender.Gamertag)
                                    GamerIndex = j;
                                j++;
                            }

                            Player P = NetGetControlledPlayer(GamerIndex);

                            
                            v.PackedValue = msgRec.Reader.ReadUInt32();
                            P.mKickVec.X = v.ToVector2().X;
                            P.mKickVec.Y = v.ToVector2().Y;
                            v.PackedValue = msgRec.Reader.ReadUInt32();
                            P.mMoveVec.X = v.ToVector2().X;
                            P.mMoveVec.Y = v.ToVector2().Y;

                            P.Actions = msgRec.Reader.ReadByte();
                        }
                    }  
                  
                    
                }
                // After the first local gamer's queue is drained, later gamers' copies skip the
                // guarded handlers.
                IsFirstLocalGamer = false;
            }
        }

   
   
        //GLOBALS
        public List<String> NetworkGamerTags = new List<string>();


        #region ByteBufferClass
        /// <summary>
        /// Wraps a byte array as a one-way message. The int constructor writes into a fresh
        /// fixed-size array, and the array constructor reads a received one. A MemoryStream over a
        /// fixed array cannot grow, so writes beyond Size throw.
        /// </summary>
        private class Data
        {
            private byte[] bytebuf;
            private MemoryStream MemStream;

            /// <summary>
            /// read from getteam buffer
            /// </summary>
            public BinaryReader Reader;

            /// <summary>
            /// Write into sendteam buffer
            /// </summary>
            public BinaryWriter Writer;

            /// <summary>
            /// Constructor for sending message
            /// </summary>
            /// <param name="Size"></param>
            public Data(int Size)
            {
                // RawData returns this array; it is null for a receive-side instance.
                bytebuf = new byte[Size];
                MemStream = new MemoryStream(bytebuf);
                Writer = new BinaryWriter(MemStream);
                Reader = null;
            }

            /// <summary>
            /// Constructor for receiving message
            /// </summary>
            /// <param name="data"></param>
            public Data(byte[] data)
            {
                Writer = null;
                bytebuf = null;
                MemStream = new MemoryStream(data);
                Reader = new BinaryReader(MemStream);
            }

            /// <summary>
            /// get raw byte stream
            /// </summary>
            /// <returns></returns>
            public byte[] RawData()
            {
                return bytebuf;
            }

            /// <summary>
            /// Get Data length
            /// </summary>
            /// <returns></returns>
            public int DataLength()
            {
                // Seek with offset 0 from the current position returns the writer's position
                // without moving it, which is the number of bytes written. Receive-side instances
                // report 0.
                if (Writer != null)
                    return (int)Writer.Seek(0, SeekOrigin.Current);
                return 0;
            }
        }
        #endregion       
               
        /// <summary>
        /// The first byte of every packet. Values are written with a byte cast and read with
        /// ReadByte, so each must stay below 256, and all machines in a session must agree on the
        /// numbering.
        /// </summary>
        private enum Command : int
        {
            Login = 0x00,
            Logout = 0x01,
            Message = 0x02,
            UserList = 0x03,
            UpdateName = 0x04,
            ProceedToGame = 0x05,
            FullGameState = 0x06,
            PartGameState = 0x07,
            TeamChoiceUpdate = 0x08,
            HalfEnded = 0x09,
            WallInfo = 0x0a,
            LineUpInfo=0x0b,
            SetPieceInfo=0x0c,
            SetPieceUpdate=0x0d,
            PartTeamInfo=0x0e,
            FullTeamInfo = 0x0f,
            GoalScored=0x10,
            CardGiven=0x11,
            CardToBeGiven = 0x12,
            ClientState = 0x13,
            ServerPing = 0x14,
            PingRequest = 0x15,
            PingReturn = 0x16,
            TeamShuffleInfo = 0x17,
            BenchShuffleInfo = 0x18,
            CallForSubInfo = 0x19,
            GameSetup = 0x1a,
            RestartGame = 0x1b,
            Null = 0x1c
        };

    }
}
