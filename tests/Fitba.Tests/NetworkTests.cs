/*
 * Runs two games in one process over System Link: a hand-built host Network and the started game,
 * which joins it through its own menus. Both sides share one set of game state, so values the host
 * sends can be checked on the very objects this game updates. Each test starts at the main menu,
 * and Frame steps both sides by 33 ms, host first. HostAndFind, HostAndJoin and ReadyAndStart
 * build on each other in that order. Dispose puts back sessions, teams, controllers, dialog and
 * menu so the next test in the shared collection starts from the main menu.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fitba.Tests
{
    /// <summary>
    /// System Link in one process: the started game joins through its menus (Game.GameMan.GameNet is the client) a
    /// session hosted by a second Network, the other game on this machine, whose frames the tests run by hand.
    /// </summary>
    [Collection("Game")]
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// The host side, created by HostAndFind; it stays null in tests that never host, which
        /// Dispose allows for.
        /// </summary>
        private Network mHost;
        /// <summary>
        /// Running game time; it starts from the game's clock in the constructor and grows by 33 ms
        /// each Frame, so time never steps back.
        /// </summary>
        private TimeSpan mTotal;
        /// <summary>
        /// Field initializers run before any join replaces the teams' definitions, so these are the
        /// game's own, given to the host and restored by Dispose.
        /// </summary>
        private TeamDef mHomeDef = Game.GameMan.HomeTeam.TeamDefinition;
        private TeamDef mAwayDef = Game.GameMan.AwayTeam.TeamDefinition;

        /// <summary>
        /// The port is 40000 plus the process id modulo 2000 times 8, e.g. id 12345 gives 40000 +
        /// 345 * 8 = 42760; values stay from 40000 to 55992 in steps of 8.
        /// </summary>
        public NetworkTests(StartedGame started)
        {
            // ports of this process's own, away from games and other test runs on this machine
            Environment.SetEnvironmentVariable("FITBA_NET_PORT", (40000 + Environment.ProcessId % 2000 * 8).ToString());
            StartedGame.ToMainMenu();
            // Frame continues from the clock as the menus left it.
            mTotal = Game.CurrentGameTime.TotalGameTime;
        }

        /// <summary>
        /// Each step checks first, so teardown works whether the test stopped before hosting, after
        /// joining, or during a match.
        /// </summary>
        public void Dispose()
        {
            if (mHost != null && mHost.NetSession != null)
            {
                mHost.NetSession.Dispose();
            }
            if (Game.GameMan.GameNet.NetSession != null)
            {
                Game.GameMan.GameNet.NetSession.Dispose();
                // Nulled because the menus and later tests look at this game's session; mHost is
                // built anew by the next test that hosts.
                Game.GameMan.GameNet.NetSession = null;
            }
            if (Game.GameMan.GameActive)
            {
                Game.GameMan.EndGame();
            }
            Game.GameMan.NetworkGame = false;
            Game.GameMan.HomeTeam.TeamDefinition = mHomeDef;           // this game took the host's copies
            Game.GameMan.AwayTeam.TeamDefinition = mAwayDef;
            // -1 puts the keyboard and every controller on no team.
            Game.GameMan.KeyboardTeamSelected = -1;
            for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
            {
                Game.GameMan.ControllerTeamArray[i] = -1;
            }
            // A match hides the current screen, so it is shown again and any dialog closed before
            // the next test presses keys.
            Game.MenuMan.CurrentScreen.IsHidden = false;
            Game.MenuMan.mDialogActive = MenuManager.Dialog.eInActive;
            Game.MenuMan.ChangeToScreen(Game.MenuMan.MainMenu);
        }

        // One 33 ms frame of both games: the host's network update, then this game's update with these keys held.
        private void Frame(params Keys[] keys)
        {
            mTotal += TimeSpan.FromMilliseconds(33);
            Game.CurrentGameTime = new GameTime(mTotal, TimeSpan.FromMilliseconds(33));
            // Moving the previous keys into LastKeyboardState lets the game tell a new press from
            // a held key.
            Game.LastKeyboardState = Game.CurrentKeyboardState;
            Game.CurrentKeyboardState = new KeyboardState(keys);
            // The host is updated before this game, so data it sends this step can be waiting when
            // this game reads.
            mHost.UpdateNetworkGame();
            Game.GameMan.Update();
            Game.MenuMan.Update();
        }

        // Frames until the condition holds, giving loopback time to deliver.
        private void FramesUntil(Func<bool> condition)
        {
            // Up to 1000 frames, about 33 s of game time, with a 1 ms sleep for loopback; the
            // assert after the loop fails the test if the condition never held.
            for (int f = 0; f < 1000 && !condition(); f++)
            {
                Thread.Sleep(1);
                Frame();
            }
            Assert.True(condition());
        }

        private void HostAndFind()
        {
            mHost = new Network();                                      // as Start a Server does
            mHost.IsSystemLink = true;
            mHost.NetHomeTeamDef = mHomeDef;
            mHost.NetAwayTeamDef = mAwayDef;
            mHost.InitializeServerConnection();
            mHost.NetSession.Update();

            StartedGame.Select("Network Game");
            StartedGame.Select("System Link (LAN) Game");
            StartedGame.Select("Join As Client");                      // finds the session
            Assert.Same(Game.MenuMan.ServerSelectMenu, Game.MenuMan.CurrentScreen);
            // The found session reads as the host's gamertag, 1 of 4 gamers, the game version and
            // a ping, which varies and so is left out of the match.
            Assert.StartsWith(Gamer.SignedInGamers[0].Gamertag + " 1/4 Version:" + Game.GameVersion + " Ping ", Game.MenuMan.ServerSelectMenu.Items[0].Description);
        }

        private void HostAndJoin()
        {
            HostAndFind();
            string tag = Gamer.SignedInGamers[0].Gamertag;

            // the host's game runs on while this one waits to be let in
            bool joining = true;
            // Joining blocks inside Press, so the host's session is pumped on another thread until
            // it returns; Volatile makes the loop see the flag change.
            Task hostFrames = Task.Run(() =>
            {
                while (Volatile.Read(ref joining))
                {
                    mHost.NetSession.Update();
                    Thread.Sleep(1);
                }
            });
            StartedGame.Press(Keys.Enter);                             // join it
            Volatile.Write(ref joining, false);
            // Waiting makes sure the host thread no longer touches the session before the test
            // goes on.
            hostFrames.Wait();

            Assert.Same(Game.MenuMan.LobbyMenu, Game.MenuMan.CurrentScreen);
            // Both games share the one signed-in gamer, so the joiner shows the same tag with (2)
            // added.
            Assert.Equal(new[] { tag, tag + " (2)" }, Game.GameMan.GameNet.NetSession.AllGamers.ConvertAll(g => g.Gamertag));
            Assert.Equal(2, mHost.NetSession.AllGamers.Count);
        }

        private void ReadyAndStart()
        {
            Game.GameMan.ControllerTeamArray[0] = 0;                    // the host plays at home
            Frame(Keys.Right);                                          // this game takes the away side
            // Slot 1 reaching team 1 shows the move to the away side went through.
            FramesUntil(() => Game.GameMan.ControllerTeamArray[1] == 1);
            mHost.NetSession.LocalGamers[0].IsReady = true;
            Frame(Keys.Enter);                                          // ready
            Frame(Keys.Escape);                                         // not ready after all
            // Escape takes readiness back without leaving the lobby, as the next two asserts
            // check.
            Assert.False(Game.GameMan.GameNet.NetSession.LocalGamers[0].IsReady);
            Assert.Same(Game.MenuMan.LobbyMenu, Game.MenuMan.CurrentScreen);
            Frame(Keys.Enter);
            // The count-up needs everyone ready, host included.
            FramesUntil(() => Game.MenuMan.GameStartCountUpCounter > 0 && mHost.NetSession.IsEveryoneReady);
            mHost.PreStartNetworkGame();                                // the host's lobby counts down too
            FramesUntil(() => Game.GameMan.GameActive);
            mHost.StartNetworkGame();
            Assert.True(Game.MenuMan.CurrentScreen.IsHidden);
            Assert.True(Game.GameMan.NetworkGame);
        }

        [Fact]
        public void SystemLinkGameFoundJoinedReadiedPlayedInStepAndEndedByTheHost()
        {
            HostAndJoin();
            ReadyAndStart();

            // the keyboard drives this game's gamer, the away player it controls, and the host takes its input
            Player mine = Game.GameMan.AwayTeam.mPlayers.Find(p => p.mPlayerControlled == 1);
            for (int f = 0; f < 5; f++)
            {
                Frame(Keys.Up);
            }
            // Only the host is updated: the held keys went out over loopback, and the host
            // applying them sets this player's move vector.
            for (int i = 0; i < 1000 && mine.mMoveVec == Vector2.Zero; i++)
            {
                Thread.Sleep(1);
                mHost.UpdateNetworkGame();
            }
            Assert.NotEqual(Vector2.Zero, mine.mMoveVec);

            // a full state packet from the host is applied here over what this game had
            Player P = Game.GameMan.HomeTeam.mPlayers[5];
            // These values are in the shared state when the host sends; moving ball and player
            // afterwards means reading them back proves the packet was applied.
            Game.GameMan.MatchBall.mPos = new Vector3(12, 34, 0);
            P.mLocation.M41 = 10;
            P.mLocation.M42 = 20;
            // Zeroing the last send time lets the host's next update treat a full state as due.
            mHost.lastfullstatesendtimestamp = 0;
            mHost.UpdateNetworkGame();
            Game.GameMan.MatchBall.mPos = new Vector3(50, 60, 0);
            P.mLocation.M41 = 30;
            P.mLocation.M42 = 40;
            // Polling this game's network update until M41 is back to 10 waits for the packet to
            // arrive and be read.
            for (int i = 0; i < 1000 && P.mLocation.M41 != 10; i++)
            {
                Thread.Sleep(1);
                Game.GameMan.GameNet.UpdateNetworkGame();
            }
            Assert.Equal(new Vector2(10, 20), new Vector2(P.mLocation.M41, P.mLocation.M42));
            Assert.Equal(new Vector2(12, 34), new Vector2(Game.GameMan.MatchBall.mPos.X, Game.GameMan.MatchBall.mPos.Y));

            // the host quits: this game ends the match and says why
            mHost.NetSession.Dispose();
            // Ending the match returns this game to the main menu with a dialog giving the reason.
            FramesUntil(() => !Game.GameMan.GameActive);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);
            Assert.Contains("Host ended session", Game.MenuMan.mDialogText);
        }

        [Fact]
        public void ClientLeavingTheMatchHandsItsPlayerBackToTheHost()
        {
            HostAndJoin();
            ReadyAndStart();
            Player theirs = Game.GameMan.AwayTeam.mPlayers.Find(p => p.mPlayerControlled == 1);
            // Counted before leaving, to check that exactly one human is handed back.
            int humans = Game.GameMan.AwayTeam.NumHumanPlayers;

            Frame(Keys.Escape);
            StartedGame.Select("Abandon Game");                        // as a client: leave the session
            Assert.Null(Game.GameMan.GameNet.NetSession);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);
            // Ends once the host has dropped the client or after 1000 tries; the Single assert
            // then checks.
            for (int i = 0; i < 1000 && mHost.NetSession.AllGamers.Count > 1; i++)
            {
                Thread.Sleep(1);
                mHost.UpdateNetworkGame();
            }

            Assert.Single(mHost.NetSession.AllGamers);
            // The host frees slot 1 and the player's control when the gamer leaves.
            Assert.Equal(-1, Game.GameMan.ControllerTeamArray[1]);
            Assert.Equal(-1, theirs.mPlayerControlled);
            Assert.Equal(humans - 1, Game.GameMan.AwayTeam.NumHumanPlayers);
        }

        [Fact]
        public void JoiningAServerThatHasGoneSaysSo()
        {
            // The session is found and then disposed, so Enter tries to join one that is gone; the
            // menu stays on the list with a dialog open.
            HostAndFind();
            mHost.NetSession.Dispose();

            StartedGame.Press(Keys.Enter);

            Assert.Null(Game.GameMan.GameNet.NetSession);
            Assert.Equal(MenuManager.Dialog.eActive, Game.MenuMan.mDialogActive);
            Assert.Same(Game.MenuMan.ServerSelectMenu, Game.MenuMan.CurrentScreen);
        }

        [Fact]
        public void SearchingAgainWithNoServerSaysNoneWasFound()
        {
            StartedGame.Select("Network Game");
            StartedGame.Select("System Link (LAN) Game");
            StartedGame.Select("Join As Client");
            // With no key held before, Y reads as a fresh press; only the menus update, as no host
            // exists in this test.
            Game.LastKeyboardState = new KeyboardState();
            Game.CurrentKeyboardState = new KeyboardState(Keys.Y);     // one frame of Y: search again
            Game.MenuMan.Update();
            Assert.Equal("No Servers Found", Game.MenuMan.ServerSelectMenu.Items[0].Description);
        }

        [Fact]
        public void XboxLiveStaysBehindTheTrialGate()
        {
            StartedGame.Select("Network Game");
            StartedGame.Select("Xbox Live Game");
            Assert.Equal(MenuManager.Dialog.eActive, Game.MenuMan.mDialogActive);
            Assert.Same(Game.MenuMan.DummyBuyScreen, Game.MenuMan.ScreenToProgressTo);
            StartedGame.Press(Keys.Escape);

            // Trial mode is off only inside try, and finally restores it so later tests still meet
            // the trial gate.
            Guide.IsTrialMode = false;
            try
            {
                // The trial dialog is closed by hand so the menu takes the next selection.
                Game.MenuMan.mDialogActive = MenuManager.Dialog.eInActive;
                StartedGame.Select("Xbox Live Game");
                Assert.Same(Game.MenuMan.MPMenu2, Game.MenuMan.CurrentScreen);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
