/*
 * Runs matches frame by frame by calling the same managers Game.Update calls, with the keyboard as
 * the home side. Several tests instead set ball, player or state fields directly and call a single
 * GameManager or Player method. StartMatch begins a friendly and forces play on. EndMatch ends it
 * and goes back to the main menu, since the game is shared with the other test classes. The game
 * clock advances only through Frame, and mTotal keeps growing across tests so time never runs
 * backwards.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fitba.Tests
{
    [Collection("Game")]
    public class MatchTests
    {
        /// <summary>
        /// Shared by every test in the class, so the total game time keeps increasing from one test
        /// to the next.
        /// </summary>
        private static TimeSpan mTotal = TimeSpan.Zero;

        public MatchTests(StartedGame started)
        {
            StartedGame.ToMainMenu();
        }

        // One 33 ms frame of the game's update, as Game.Update runs it, with these keys held.
        private static void Frame(params Keys[] keys)
        {
            mTotal += TimeSpan.FromMilliseconds(33);
            Game.CurrentGameTime = new GameTime(mTotal, TimeSpan.FromMilliseconds(33));
            // The previous frame's keys are kept so that a key counts as pressed only on the frame
            // it goes down.
            Game.LastKeyboardState = Game.CurrentKeyboardState;
            Game.CurrentKeyboardState = new KeyboardState(keys);
            Game.GameMan.Update();
            Game.MenuMan.Update();
            Game.GameCamera.Update();
            Game.PlayerRend.Update();
        }

        private static void Choose(string item)
        {
            // An empty frame after each Down releases the key, so the next Down is a fresh press.
            // After 20 tries it gives up and presses Enter on whatever is selected.
            for (int n = 0; n < 20 && !Game.MenuMan.CurrentScreen.Items.Find(i => i.IsSelected).Description.Equals(item); n++)
            {
                Frame(Keys.Down);
                Frame();
            }
            Frame(Keys.Enter);
        }

        private static void MoveTo(int player)
        {
            // The same press-and-release pattern as Choose, allowing up to 40 steps to reach the
            // player index.
            for (int n = 0; n < 40 && Game.MenuMan.PlayerSelectIndex != player; n++)
            {
                Frame(Keys.Down);
                Frame();
            }
        }

        private static void StartMatch()
        {
            // The keyboard takes the home team.
            Game.GameMan.KeyboardTeamSelected = 0;
            Game.MenuMan.StartGameP(false);
            Frame();
            // Forced straight into play, skipping the kick-off.
            Game.GameMan.GameState = GameManager.eGameState.InPlay;
        }

        private static void EndMatch()
        {
            Game.GameMan.EndGame();
            // The in-game menu is hidden during play. It is shown again so that changing screens
            // leaves the main menu in its normal state.
            Game.MenuMan.CurrentScreen.IsHidden = false;
            Game.MenuMan.ChangeToScreen(Game.MenuMan.MainMenu);
        }

        [Fact]
        public void FriendlyPlayedOnTheKeyboardToFullTimeAndBackToTheFrontEnd()
        {
            // A 60-second half means the clock must reach at least 2 × 60 × 1000 ms by full time.
            Game.GameSettings.HalfLength = 60;
            StartedGame.Select("Local Game");
            StartedGame.Select("Play Friendly");
            StartedGame.Press(Keys.Left);                       // the keyboard takes the home side
            Assert.Equal(0, Game.GameMan.KeyboardTeamSelected);
            StartedGame.Press(Keys.Enter);                      // to the controller screen
            Assert.Same(Game.MenuMan.ControllerScreen, Game.MenuMan.CurrentScreen);
            StartedGame.Press(Keys.Enter);                      // kick off
            Assert.True(Game.GameMan.GameActive);
            Assert.True(Game.GameMan.HomeTeam.mPlayers.Exists(p => p.mPlayerControlled == 0));

            bool halfTime = false;
            int homeGoals = 0, awayGoals = 0;
            GameManager.eGameState last = Game.GameMan.GameState;
            // Capped at 12000 frames of 33 ms, about 396 s of game time, in case full time never
            // comes.
            for (int f = 0; f < 12000 && Game.GameMan.GameState != GameManager.eGameState.FullTime; f++)
            {
                // Space is pressed once every 60 frames, about every 2 s.
                Frame(f % 60 == 0 ? new[] { Keys.Space } : new Keys[0]);
                // Goals and half time are counted from changes of state, so each celebration
                // counts once, however many frames it lasts.
                if (Game.GameMan.GameState != last)
                {
                    last = Game.GameMan.GameState;
                    halfTime |= last == GameManager.eGameState.HalfTime;
                    homeGoals += last == GameManager.eGameState.HomeCelebration ? 1 : 0;
                    awayGoals += last == GameManager.eGameState.AwayCelebration ? 1 : 0;
                }
            }

            Assert.Equal(GameManager.eGameState.FullTime, Game.GameMan.GameState);
            Assert.True(halfTime);
            Assert.True(Game.GameMan.GameClockMS >= 2 * 60 * 1000);
            Assert.Equal(homeGoals, Game.GameMan.HomeTeam.TeamScore);
            Assert.Equal(awayGoals, Game.GameMan.AwayTeam.TeamScore);

            // Enter at full time ends the match and returns to team select, where the trial shows
            // its buy prompt.
            Frame(Keys.Enter);
            Assert.False(Game.GameMan.GameActive);
            Assert.Same(Game.MenuMan.TeamSelect, Game.MenuMan.CurrentScreen);
            Assert.Equal(MenuManager.Dialog.eActive, Game.MenuMan.mDialogActive);   // the trial's buy prompt
            Frame(Keys.Escape);
            Assert.Equal(MenuManager.Dialog.eInActive, Game.MenuMan.mDialogActive);
        }

        [Fact]
        public void InGameMenuPausesManagesTheTeamAndAbandons()
        {
            StartMatch();
            Frame(Keys.Escape);
            Assert.Same(Game.MenuMan.InGameMenu, Game.MenuMan.CurrentScreen);
            Assert.False(Game.MenuMan.CurrentScreen.IsHidden);
            // The in-game menu pauses play, so a further frame must leave the clock where it was.
            double clock = Game.GameMan.GameClockMS;
            Frame();
            Assert.Equal(clock, Game.GameMan.GameClockMS);

            Choose("Manage Team");
            Assert.Same(Game.MenuMan.SubstitutesMenu, Game.MenuMan.CurrentScreen);
            Team home = Game.GameMan.HomeTeam;
            Formation before = home.mFormation;
            // X switches the formation, which Y must later undo.
            Frame(Keys.X);
            Assert.NotSame(before, home.mFormation);
            MoveTo(0);
            Frame(Keys.Enter);                                   // a player on the pitch...
            // Index mPlayers.Count is the first bench player; pitch players come before it.
            MoveTo(home.mPlayers.Count);
            Frame(Keys.Enter);                                   // ...for one on the bench
            Assert.Equal(1, home.NumSubstitutesAskedFor);
            // Y throws away both the pending substitution and the formation change.
            Frame(Keys.Y);                                       // cancel changes
            Assert.Equal(0, home.NumSubstitutesAskedFor);
            Assert.Same(before, home.mFormation);
            int bench = home.mPlayers.Count;
            // A pitch player is paired with index bench + 1, then two more with index bench. Only
            // 2 substitutions result, so a bench player already asked for is not brought on twice.
            foreach (int[] sub in new[] { new[] { 0, bench + 1 }, new[] { 1, bench }, new[] { 2, bench } })
            {
                MoveTo(sub[0]);                                  // the last bench player asked for twice
                Frame(Keys.Enter);
                MoveTo(sub[1]);
                Frame(Keys.Enter);
            }

            Frame(Keys.Escape);
            Assert.Same(Game.MenuMan.InGameMenu, Game.MenuMan.CurrentScreen);
            Game.GameMan.GameState = GameManager.eGameState.HomeKickOff;   // the sub is made at the stoppage
            Choose("Continue Game");
            Assert.True(Game.MenuMan.CurrentScreen.IsHidden);
            Frame();
            // Both substitutions are made at the stoppage, and none are left waiting.
            Assert.Equal(2, home.NumSubstitutesMade);
            Assert.Equal(0, home.NumSubstitutesAskedFor);

            Frame(Keys.Escape);
            Choose("Abandon Game");
            Assert.False(Game.GameMan.GameActive);
            EndMatch();
        }

        [Fact]
        public void BallOverTheLinesGivesGoalsThrowInsCornersAndGoalKicks()
        {
            StartMatch();
            GameManager gm = Game.GameMan;
            Vector2 dims = Game.PitchRend.WorldDims;
            Team attackers = gm.AwayTeam.mShootingUp ? gm.HomeTeam : gm.AwayTeam;   // the side shooting at the goal at y = 0
            Team defenders = attackers.mHome ? gm.AwayTeam : gm.HomeTeam;

            gm.MatchBall.LastKickedBy = gm.MatchBall.LastTouchedBy = attackers.mPlayers[9];
            // Between the previous position and this one the ball crosses y = 0 mid-width at
            // height 0.5, inside the goal, so the attackers score.
            gm.MatchBall.mPrevPos = new Vector3(dims.X * 0.5f, 1.0f, 0.5f);
            gm.MatchBall.mPos = new Vector3(dims.X * 0.5f, -0.5f, 0.5f);
            gm.CheckForOutOfPlay();
            Assert.Equal(1, attackers.TeamScore);
            Assert.Equal(attackers.mHome ? GameManager.eGameState.HomeCelebration : GameManager.eGameState.AwayCelebration, gm.GameState);

            gm.GameState = GameManager.eGameState.InPlay;
            // The same crossing 6 units to one side misses the goal. The attackers touched it
            // last, so the defenders get a goal kick.
            gm.MatchBall.mPrevPos = new Vector3(dims.X * 0.5f + 6.0f, 1.0f, 0.5f);
            gm.MatchBall.mPos = new Vector3(dims.X * 0.5f + 6.0f, -0.5f, 0.5f);
            gm.CheckForOutOfPlay();
            Assert.Equal(1, attackers.TeamScore);
            Assert.Equal(GameManager.eGameState.DelayBeforeSetPiece, gm.GameState);
            Assert.Equal(defenders.mHome ? GameManager.eGameState.HomeGoalKick : GameManager.eGameState.AwayGoalKick, gm.mSetPiece);

            gm.GameState = GameManager.eGameState.InPlay;
            // The same miss, but touched last by a defender, gives the attackers a corner.
            gm.MatchBall.LastTouchedBy = defenders.mPlayers[3];
            gm.CheckForOutOfPlay();
            Assert.Equal(attackers.mHome ? GameManager.eGameState.HomeCorner : GameManager.eGameState.AwayCorner, gm.mSetPiece);

            gm.GameState = GameManager.eGameState.InPlay;
            gm.MatchBall.LastTouchedBy = gm.HomeTeam.mPlayers[5];
            // The ball crosses the x = 0 touchline halfway up the pitch. The home side touched it
            // last, so the throw goes away.
            gm.MatchBall.mPrevPos = new Vector3(0.5f, dims.Y * 0.5f, 0.0f);
            gm.MatchBall.mPos = new Vector3(-0.5f, dims.Y * 0.5f, 0.0f);
            gm.CheckForOutOfPlay();
            Assert.Equal(GameManager.eGameState.AwayThrow, gm.mSetPiece);
            EndMatch();
        }

        [Fact]
        public void ThrowInThatFailsToEnterPlayGoesToTheOtherSideWhoPickItsTaker()
        {
            StartMatch();
            GameManager gm = Game.GameMan;
            // -1 means no one on the home side controls the set piece before the frame.
            gm.HomeTeam.SetPieceController = -1;
            // The throw is left at x = -0.55, still off the pitch with no speed.
            gm.mSetPiecePosn = new Vector3(-0.55f, Game.PitchRend.WorldDims.Y * 0.5f, 0.0f);
            gm.MatchBall.mPos = gm.mSetPiecePosn;
            gm.MatchBall.mVel = Vector3.Zero;
            gm.GameState = GameManager.eGameState.AwayThrowThrown;

            Frame();

            // A throw that never enters play is given to the other side.
            Assert.Equal(GameManager.eGameState.HomeThrow, gm.GameState);
            Assert.Equal(0, gm.HomeTeam.SetPieceController);     // the keyboard's side takes it
            EndMatch();
        }

        [Fact]
        public void BallPredictionBendsWithTheKickersAfterTouch()
        {
            StartMatch();
            Ball ball = Game.GameMan.MatchBall;
            Player kicker = Game.GameMan.HomeTeam.mPlayers.Find(p => p.mPlayerControlled == 0);
            ball.LastKickedBy = kicker;
            ball.LastKickedByControllerIndex = 0;
            ball.mPos = new Vector3(30, 30, 0.5f);
            ball.mVel = new Vector3(0, 20, 0);
            kicker.mKickVec = Vector2.Zero;
            // With no after-touch the predicted path is straight, and its 21st point is kept for
            // comparison.
            ball.UpdatePredictedPositions();
            Vector3 straight = ball.mPredictedPositions[20];

            // After-touch to +X must bend the prediction toward +X by more than 0.1 at the same
            // point.
            kicker.mKickVec = Vector2.UnitX;
            ball.UpdatePredictedPositions();

            Assert.True(ball.mPredictedPositions[20].X > straight.X + 0.1f);
            // The prediction must not change the ball's real velocity.
            Assert.Equal(new Vector3(0, 20, 0), ball.mVel);
            EndMatch();
        }

        [Fact]
        public void EveryFormationLinesEachPlayerUpAcrossHisZone()
        {
            foreach (Formation f in Game.GameMan.TacticsMan.mFormations)
            {
                for (int i = 0; i < 11; i++)
                {
                    // The assert treats X and Z of mPlayerPos as the low and high ends of the
                    // player's zone, with the line-up X inside them.
                    Assert.True(f.mPlayerPos[i].X < f.mPlayerPos[i].Z, f.mName + " player " + i);
                    Assert.InRange(f.mPlayerLineUpPos[i].X, f.mPlayerPos[i].X, f.mPlayerPos[i].Z);
                }
            }
        }

        [Fact]
        public void KeeperMeetsABallCrossingInFrontOfHimWhereItWillBe()
        {
            StartMatch();
            Player keeper = Game.GameMan.HomeTeam.mPlayers[0];
            keeper.mLocation.M41 = 30;
            keeper.mLocation.M42 = 10;
            Game.GameMan.MatchBall.mPos = new Vector3(34, 16, 0);
            Game.GameMan.MatchBall.mVel = new Vector3(-5, -2, 0);
            // The method is private, so it is called through reflection with a running speed of 5.
            float t = (float)typeof(Player).GetMethod("origFindTimeToIntercept", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(keeper, new object[] { 5.0f });
            // The gap from the keeper to where the ball will be after t must equal the distance he
            // runs in t. Here the ball starts 4 and 6 away and moves at (-5,-2). Solving (4−5t)² +
            // (6−2t)² = 25t² gives t² − 16t + 13 = 0, so t = 8 − √51 ≈ 0.86.
            Vector3 met = Game.GameMan.MatchBall.mPos + t * Game.GameMan.MatchBall.mVel - keeper.GetPos();
            Assert.True(t > 0);
            Assert.Equal(5.0f * t, met.Length(), 3);
            EndMatch();
        }

        [Fact]
        public void FoulsBookThePlayerAndASecondYellowIsARed()
        {
            StartMatch();
            GameManager gm = Game.GameMan;
            gm.DifficultyLevel = Settings.Difficulty.eEasy;
            // The severity is raised far above its usual setting so each foul here gets a card. It
            // is set back to 0.3 at the end.
            gm.mOfficials.mRefSeverity = 10.0f;
            Player human = gm.HomeTeam.mPlayers[6];
            Player ai = gm.AwayTeam.mPlayers[6];
            // Makes home player 6 the keyboard's player for the fouls that follow.
            human.mPlayerControlled = 0;
            gm.MatchBall.LastTouchedBy = gm.HomeTeam.mPlayers[1];

            gm.CheckForFreeKick(human, ai);
            Assert.Equal(Officials.CardToGive.eFirstYellow, gm.mOfficials.mCard);
            Assert.Equal(1, gm.HomeTeam.NumYellows);

            // Each booking stops play, so the state goes back to in play before the next foul is
            // checked.
            gm.GameState = GameManager.eGameState.InPlay;
            gm.CheckForFreeKick(human, ai);
            Assert.Equal(Officials.CardToGive.eSecondYellow, gm.mOfficials.mCard);
            Assert.Equal(1, gm.HomeTeam.NumReds);

            gm.GameState = GameManager.eGameState.InPlay;
            gm.MatchBall.LastTouchedBy = gm.AwayTeam.mPlayers[1];
            // The away side's foul on the human player brings a straight red, not a first yellow.
            gm.CheckForFreeKick(ai, human);
            Assert.Equal(Officials.CardToGive.eRed, gm.mOfficials.mCard);
            Assert.Equal(1, gm.AwayTeam.NumReds);
            gm.mOfficials.mRefSeverity = 0.3f;
            EndMatch();
        }

        [Fact]
        public void TwoSlidingTacklersBothGoDownWithTheirVelocitiesShared()
        {
            StartMatch();
            Player a = Game.GameMan.HomeTeam.mPlayers[6];
            Player b = Game.GameMan.AwayTeam.mPlayers[6];
            // Places b 0.3 along x from a, close enough for the two to collide.
            b.mLocation.M41 = a.mLocation.M41 + 0.3f;
            b.mLocation.M42 = a.mLocation.M42;
            a.mState = b.mState = Player.PlayerState.eSlideTackling;
            a.mVel = new Vector3(2, 0, 0);
            b.mVel = new Vector3(0, 3, 0);

            Game.GameMan.CheckAndResolveCollision(a, b);

            Assert.Equal(Player.PlayerState.eDecked, a.mState);
            Assert.Equal(Player.PlayerState.eDecked, b.mState);
            // Both sliders go down and each takes the sum of the two velocities: (2,0,0) + (0,3,0)
            // = (2,3,0).
            Assert.Equal(new Vector3(2, 3, 0), a.mVel);
            Assert.Equal(new Vector3(2, 3, 0), b.mVel);
            EndMatch();
        }
    }
}
