/*
 * Runs a football match. A worker thread loads content while a second thread draws a loading
 * screen. Update waits for LoadingCompleted, builds the divisions and teams once, and then drives
 * every frame: the clock, ball, officials, teams, player bumps, fouls, and bounces off posts, bar,
 * net and stands. Rule decisions such as goals, throw-ins, corners, free kicks, half time and
 * shoot-outs set mSetPiece and mSetPiecePosn, switch GameState to a waiting state and start
 * GameStateChangeTimer; TimedGameStateChange moves the match on when that countdown ends. In a
 * network game only the server makes these decisions and reports them through GameNet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.IO;
using System.Threading;

namespace Fitba
{
    /// <summary>
    /// Holds all match state in public fields that other game objects read and write through
    /// Game.GameMan, so most members reach shared state through that global rather than through
    /// parameters. GameState is the central switch: Update chooses its per-frame work from it, and
    /// the rule methods only change it, usually by way of DelayBeforeSetPiece plus
    /// GameStateChangeTimer.
    /// </summary>
    public class GameManager
    {
        /// <summary>
        /// Written by LoadThreadUpdate on the loading thread and polled by Update on the game
        /// thread; volatile so the game thread sees the write without a lock. PostLoadInit runs
        /// only after it becomes true.
        /// </summary>
        public volatile bool LoadingCompleted;

        /// <summary>
        /// Phases of play. InPlay and the two goalie-hands states are the only ones in which Update
        /// advances GameClockMS. The Home and Away pairs mirror each other, and the side named is
        /// the team that holds, takes or has scored.
        /// </summary>
        public enum eGameState
        {
            InPlay = 0,
            /// <summary>
            /// A pause after a stoppage. When GameStateChangeTimer runs out, TimedGameStateChange
            /// copies mSetPiece into GameState and places the ball at mSetPiecePosn.
            /// </summary>
            DelayBeforeSetPiece,
            /// <summary>
            /// CheckForFreeKick stores this in mSetPiece when a card is due, so the delay leads
            /// here rather than straight to the kick; the real set piece is kept in
            /// mOfficials.mStateAfterCard.
            /// </summary>
            WaitingForCard,
            InHomeGoaliesHands,
            InAwayGoaliesHands,
            HomeThrow,
            AwayThrow,
            /// <summary>
            /// After a throw-in is released. Update turns it into InPlay once the ball is inside
            /// the pitch, or hands the throw to the other side if the ball slows below 3 units per
            /// second while still outside.
            /// </summary>
            HomeThrowThrown,
            AwayThrowThrown,
            HomeDirectFreeKick,
            AwayDirectFreeKick,
            HomeInDirectFreeKick,
            AwayInDirectFreeKick,
            HomeCorner,
            AwayCorner,
            HomeKickOff,
            AwayKickOff,
            HomePenalty,
            AwayPenalty,
            HomeCelebration,
            AwayCelebration,
            HomeGoalKick,
            AwayGoalKick,
            /// <summary>
            /// Shoot-out kicks: a Kick state waits for the taker, and the KickTaken state watches
            /// for a goal, a miss or the ball stopping before the turn passes to the other team.
            /// </summary>
            HomePenaltyShootOutKick,
            AwayPenaltyShootOutKick,
            HomePenaltyShootOutKickTaken,
            AwayPenaltyShootOutKickTaken,
            /// <summary>
            /// Entered when a half's clock runs out; after mHalfTimeRunOffTime milliseconds
            /// TimedGameStateChange calls EndHalf.
            /// </summary>
            HalfTime,
            FullTime
        };

        /// <summary>
        /// Match type. Only QuickCupGame goes to extra time and a shoot-out when the score is level
        /// at full time; every other type ends level scores as a draw.
        /// </summary>
        public enum eGameTypes
        {
            Friendly = 0,
            /// <summary>
            /// The only type CheckForOutOfPlay tests for when deciding on extra time and penalties.
            /// </summary>
            QuickCupGame,
            LeagueGame
        };

        public GameManager()
        {
        }

        /// <summary>
        /// Stops the player and pitch renderers and clears GameActive, so Update skips all match
        /// simulation and Render skips the ball.
        /// </summary>
        public void EndGame()
        {
            Game.PlayerRend.mActive = false;
            Game.PitchRend.mActive = false;
            GameActive = false;
        }

        /// <summary>
        /// Prepares a match with the teams already chosen. It sets the camera offsets, starts the
        /// crowd, checks both team definitions, turns on the renderers and stand definitions, and
        /// then calls ReSet to put scores, clock and positions back to the opening kick-off.
        /// </summary>
        public void StartNewGame()
        {
            Game.GameCamera.SetCameraOffsets();
            Game.GameMan.mCrowd.StartOfGame();
            Game.GameMan.HomeTeam.TeamDefinition.SanityCheck();
            Game.GameMan.AwayTeam.TeamDefinition.SanityCheck();
            GameActive = true;
            Game.PlayerRend.mActive = true;
            Game.PitchRend.mActive = true;
            Game.PitchRend.InitializeStandDefinitions();
            ReSet();
        }

        /// <summary>
        /// Body of the loading-screen thread. It keeps audio updated, redraws the intro into a
        /// render target, copies it to the back buffer and presents, until the load has finished.
        /// </summary>
        public void RenderSmallLoop()
        {
            // Exits only when the intro text has finished and LoadThreadExit is signalled. While
            // the text is still running, the || short-circuits and no wait happens, so frames are
            // drawn back to back. After that, WaitOne blocks for up to 33 ms per frame, giving at
            // most about 30 frames a second, and returns true as soon as the event is set.
            while (!Game.MenuMan.CompletedTextDisplay || !LoadThreadExit.WaitOne(33, false))
            {
                Game.graphics.GraphicsDevice.SetRenderTarget(Game.MenuMan.MenuRenderTarget2);
                Game.audioEngine.Update();
                Game.MenuMan.RenderIntro(Game.CurrentGameTime);
                Game.graphics.GraphicsDevice.SetRenderTarget(null);
                Game.MenuMan.RenderToFrameBuffer();
                Game.graphics.GraphicsDevice.Present();
            }
        }

        /// <summary>
        /// Body of the loading thread. It loads animation and graphics for players, on-screen
        /// display, pitch, officials and ball from Game.LoadThreadContent, one after another, and
        /// writes a short label to LoadStatusString before each step for the loading screen to
        /// show.
        /// </summary>
        public void LoadThreadUpdate()
        {
            Game.MenuMan.LoadStatusString = "Play Rend";
            Game.PlayerRend.LoadAnimContent(true, Game.LoadThreadContent);
            Game.MenuMan.LoadStatusString = "OSD";
            Game.OSDRend.LoadGraphicsContent(Game.LoadThreadContent);
            Game.MenuMan.LoadStatusString = "Play GFX";
            Game.PlayerRend.LoadGraphicsContent(true, Game.LoadThreadContent);
            Game.MenuMan.LoadStatusString = "Pitch";
            Game.PitchRend.LoadGraphicsContent(true, Game.LoadThreadContent);
            Game.MenuMan.LoadStatusString = "Officials";
            mOfficials.LoadGraphicsContent(true, Game.LoadThreadContent);
            Game.MenuMan.LoadStatusString = "Ball";
            MatchBall.LoadGraphicsContent(true, Game.LoadThreadContent);
            Game.MenuMan.LoadStatusString = "Finished";
            // Set before the loading-screen thread is stopped, so Update on the game thread can
            // begin PostLoadInit as soon as the content exists.
            LoadingCompleted = true;
            // The render thread is signalled and joined only if it was started and is still
            // running. Join blocks until RenderSmallLoop has returned, so by the time "Ending" is
            // written the loading-screen loop no longer uses the graphics device.
            if (LoadRenderThread != null && LoadRenderThread.IsAlive)
            {
                LoadThreadExit.Set();
                LoadRenderThread.Join();
            }
            Game.MenuMan.LoadStatusString = "Ending";
        }

        /// <summary>
        /// Creates the two loading threads and the exit event without starting them. The thread
        /// bodies are bound to Game.GameMan rather than to this instance. The event starts
        /// unsignalled, so RenderSmallLoop keeps drawing until LoadThreadUpdate sets it.
        /// </summary>
        public void Init()
        {
            LoadingThread = new Thread(new ThreadStart(Game.GameMan.LoadThreadUpdate));
            LoadRenderThread = new Thread(new ThreadStart(Game.GameMan.RenderSmallLoop));
            LoadThreadExit = new ManualResetEvent(false);
        }

        /// <summary>
        /// Drops every division and team that came from the save device, so LoadUserDivisions can
        /// load them again without duplicates.
        /// </summary>
        private void RemoveUserTeams()
        {
            // Keeps the first two division names, which PostLoadInit adds as Scottish and
            // International. At least two names must already exist, because RemoveRange throws
            // when given a negative count.
            DivisionNames.RemoveRange(2, DivisionNames.Count - 2);
            
            // The index advances only when a definition is kept, because Remove shifts the next
            // entry into slot i. Any team whose LeagueName is not one of the two built-in
            // divisions is removed.
            for (int i = 0; i < TeamDefinitions.Count;)
            {
                if( TeamDefinitions[i].LeagueName != "Scottish" && TeamDefinitions[i].LeagueName != "International")
                {
                    TeamDefinitions.Remove(TeamDefinitions[i]);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Reloads user-made divisions from the save device. Each subfolder of TeamDefs in the
        /// container becomes a division named after the folder, and each readable file inside it
        /// becomes a team of that division. With no connected save device nothing changes, and the
        /// existing lists stay as they are.
        /// </summary>
        public void LoadUserDivisions()
        {
            if ((Game.SaveDevice != null) && Game.SaveDevice.IsConnected)
            {
                // Open a storage container.
                StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");

                // Get the path of the team definitions.
                string teamDefsPath = Path.Combine(container.Path, "TeamDefs/");

                // Runs only after the device check, so user teams from an earlier load are cleared
                // just before the fresh scan.
                RemoveUserTeams();

                // Create the folder if it doesn't exist.

                if( !Directory.Exists(teamDefsPath))
                {
                    Directory.CreateDirectory(teamDefsPath);
                }

                // Every subfolder counts as a division, even an empty one; ChangeDivDef later
                // skips divisions for which MenuMan.CountTeamsInDiv returns 0.
                string[] Divisions = Directory.GetDirectories(teamDefsPath);


                foreach (string Div in Divisions)
                {
                    string DivName = Div;
                    // Takes the text after the last "TeamDefs/" as the division name. 9 is the
                    // length of that marker, so a path ending in TeamDefs/MyLeague gives MyLeague.
                    int index = DivName.LastIndexOf("TeamDefs/");
                    DivName = DivName.Remove(0, index + 9);
                    DivisionNames.Add(DivName);

                    string[] Files = Directory.GetFiles(Div);
                    foreach (string DefFile in Files)
                    {
                        // Files for which TeamDef.Load returns null are skipped. The league name
                        // is overwritten with the folder name, whatever the file holds.
                        TeamDef Def = TeamDef.Load(DefFile);

                        if (Def != null)
                        {
                            TeamDefinitions.Add(Def);
                            Def.LeagueName = DivName;
                        }
                    }
                }
                container.Dispose();
            }
            
        }

        /// <summary>
        /// Loads the built-in division DivName from the TeamDefs folder under the application
        /// directory. The name is added to DivisionNames even if no file loads, and each loaded
        /// team is tagged with DivName.
        /// </summary>
        private void LoadAndCreateOfficialDivision(string DivName)
        {
            // GetFiles throws when the folder does not exist, so each division folder has to be
            // present next to the executable.
            string[] Files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "TeamDefs", DivName));
            DivisionNames.Add(DivName);
            foreach (string DefFile in Files)
            {

                TeamDef Def = TeamDef.Load(DefFile);

                if (Def != null)
                {
                    TeamDefinitions.Add(Def);
                    Def.LeagueName = DivName;
                }
            }
        }

        /// <summary>
        /// Runs once from Update after loading finishes. It builds the tactics, the two built-in
        /// divisions, the crowd, both teams, the officials and the ball, and places the goal sound
        /// emitters.
        /// </summary>
        public void PostLoadInit()
        {
            TacticsMan.Init();
            // This order fixes DivisionNames[0] and [1] as Scottish and International, which
            // RemoveUserTeams depends on.
            LoadAndCreateOfficialDivision("Scottish");
            LoadAndCreateOfficialDivision("International");

            mCrowd.Init();

            // The first two team definitions become the default home and away sides, so at least
            // two must have loaded. With the load order above, they are the first two files
            // GetFiles returned for Scottish, or the first International team if Scottish holds
            // only one.
            HomeTeam.Init(true, TeamDefinitions[0]);
            AwayTeam.Init(false, TeamDefinitions[1]);

            mOfficials.Init();

            MatchBall.Init();

            // Emitter 0 sits at the middle of the Y = 0 goal line and emitter 1 at the middle of
            // the far goal line. Post and net sounds choose between them by which half of the
            // pitch the ball is in.
            mGoalAudioEmitters[0].Position = new Vector3(Game.PitchRend.WorldDims.X*0.5f, 0.0f, 0.0f);
            mGoalAudioEmitters[1].Position = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y, 0.0f);

            mGoalAudioEmitters[0].Velocity = Vector3.Zero;
            mGoalAudioEmitters[1].Velocity = Vector3.Zero;
        }

        /// <summary>
        /// Shared random source for injury time, goal-kick placement and the crowd's calls for
        /// time.
        /// </summary>
        public Random SetPieceRand = new Random();

        /// <summary>
        /// Both teams pick a new set-piece controller; called whenever play stops for a set piece.
        /// </summary>
        public void ChooseNewSetPieceController()
        {
            AwayTeam.ChooseNewSetPieceController();
            HomeTeam.ChooseNewSetPieceController();
        }

        /// <summary>
        /// Moves the home side (Away == 0) or the away side (any other value) to the first team of
        /// the next or previous division. It wraps around the list and skips divisions with no
        /// teams.
        /// </summary>
        public void ChangeDivDef(int Away, int direction)
        {
            string DivName;

            if (Away == 0)
            {
                DivName = HomeTeam.TeamDefinition.LeagueName;
            }
            else
            {
                DivName = AwayTeam.TeamDefinition.LeagueName;
            }

            // Finds the current division's index. If the name is not in the list, the loop leaves
            // DivIndex at Count, and the first step below brings it back into range.
            int DivIndex = 0;
            foreach (string PossibleDivName in DivisionNames)
            {
                if (PossibleDivName == DivName)
                {
                    break;
                }
                DivIndex++;
            }

            // Steps by direction with wrap-around: with three divisions, index 2 plus 1 becomes 0,
            // and index 0 minus 1 becomes 2. The loop repeats while the division reached has no
            // teams, so at least one division must hold a team.
            do
            {
                DivIndex += direction;
                if (DivIndex < 0)
                {
                    DivIndex = DivisionNames.Count - 1;
                }
                else
                if (DivIndex >= DivisionNames.Count)
                {
                    DivIndex = 0;
                }
            } while (Game.MenuMan.CountTeamsInDiv(DivIndex) == 0);

            // If MenuMan finds no team in that league, the current team is left unchanged.
            TeamDef NewTeamDef = Game.MenuMan.GetFirstTeamInLeague(DivisionNames[DivIndex]);

            if (NewTeamDef != null)
            {
                if (Away == 0)
                {
                    HomeTeam.UpdateFromDef(NewTeamDef);
                }
                else
                {
                    AwayTeam.UpdateFromDef(NewTeamDef);
                }
            }
            
        }

        /// <summary>
        /// Steps the away side (Away == 1) or the home side (any other value) to the next or
        /// previous team definition in the same division, wrapping across the whole list.
        /// </summary>
        public void ChangeTeamDef(int Away, int direction)
        {
            int Index=0;
            // Index ends at the position of the side's current definition, matched by reference. A
            // definition that is not in the list leaves Index at Count.
            if (Away == 1)
            {
                string DivName = AwayTeam.TeamDefinition.LeagueName;
                foreach (TeamDef PossibleDef in TeamDefinitions)
                {
                    if (PossibleDef == AwayTeam.TeamDefinition)
                    {
                        break;
                    }
                    Index++;
                }

                // Walks the full TeamDefinitions list with wrap-around and stops at the first
                // entry with the same LeagueName. If the current team is the only one in its
                // division, the walk comes back to it.
                do
                {
                    Index += direction;
                    if (Index >= Game.GameMan.TeamDefinitions.Count)
                    {
                        Index = 0;
                    }
                    else
                        if (Index < 0)
                        {
                            Index = TeamDefinitions.Count - 1;
                        }
                } while (Game.GameMan.TeamDefinitions[Index].LeagueName != DivName);

                AwayTeam.UpdateFromDef(Game.GameMan.TeamDefinitions[Index]);
            }
            else
            {
                string DivName = HomeTeam.TeamDefinition.LeagueName;
                foreach (TeamDef PossibleDef in TeamDefinitions)
                {
                    if (PossibleDef == HomeTeam.TeamDefinition)
                    {
                        break;
                    }
                    Index++;
                }

                do
                {
                    Index += direction;
                    if (Index >= Game.GameMan.TeamDefinitions.Count)
                    {
                        Index = 0;
                    }
                    else
                        if (Index < 0)
                        {
                            Index = TeamDefinitions.Count - 1;
                        }
                } while (Game.GameMan.TeamDefinitions[Index].LeagueName != DivName);

                HomeTeam.UpdateFromDef(Game.GameMan.TeamDefinitions[Index]);
            }

        }

        /// <summary>
        /// Stretches mHalfLength by a random factor from 1 up to just under 1 + 1/8.5. For a
        /// 60-second half that gives between 60 and about 67.06 seconds. It multiplies whatever
        /// mHalfLength already holds, so callers set the base length first.
        /// </summary>
        public void AddInjuryTime()
        {
            mHalfLength *= (1.0f + (float)SetPieceRand.NextDouble() / 8.5f);
        }

        /// <summary>
        /// Returns the match to its opening kick-off. It clears players running off, centres the
        /// set-piece spot, and resets the ball, teams, scores, scorers, shoot-out totals, display
        /// and clock. It then starts the first half with fresh injury time.
        /// </summary>
        public void ReSet()
        {
            mPlayersRunningOff.Clear();
            GameState = eGameState.HomeKickOff;
            mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
            mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y * 0.5f;
            MatchBall.ReSet();
            Game.GameCamera.SetCamera();
            // In a network game HalfLength is not taken from local settings, so its current value
            // is kept.
            if (!NetworkGame)
            {
                HalfLength = Game.GameSettings.HalfLength;
            }
            HomeTeam.ReSet();
            AwayTeam.ReSet();
            Game.GameCamera.SetCamera();
            HomeTeam.TeamScore = 0;
            AwayTeam.TeamScore = 0;
            HomeTeam.Scorers.Clear();
            AwayTeam.Scorers.Clear();
            ExtraTimePlayed = false;
            HomeTeam.PenaltiesScore = 0;
            AwayTeam.PenaltiesScore = 0;
            HomeTeam.UpdateScoreStrings();
            AwayTeam.UpdateScoreStrings();
            Game.OSDRend.ReSet();
            GameClockMS = 0;
            ExtraTimePlayed = false;
            // mHalfLength is reset from HalfLength before AddInjuryTime, because that method
            // multiplies the value it finds.
            mHalfLength = HalfLength;
            AddInjuryTime();
            FirstHalf = true;
            Game.PitchRend.ReInitSkyTex();
        }

        /// <summary>
        /// Records a goal minute for Scorer in ScorerList. It appends to the player's existing
        /// GoalInfo if there is one; otherwise it adds a new entry.
        /// </summary>
        void AddScorer(Player Scorer, ArrayList ScorerList)
        {
            // Maps the game clock onto a 90-minute match: 5400 match seconds spread over two
            // halves of HalfLength real seconds. With HalfLength 60 the factor is 45. A goal at
            // GameClockMS 30000 then gives 30000 × 45 / 60000 = 22.5, which is truncated to 22 and
            // then increased by one, giving minute 23.
            double conversion = 5400.0 / (2.0*HalfLength);
            int minute = (int)((GameClockMS*conversion) / 60000) + 1;
            
            // In extra time the clock restarts at zero, so 90 is added to place the goal after
            // normal time.
            if (Game.GameMan.ExtraTimePlayed)
            {
                minute += 90;
            }

            GoalTimeInfo Info = new GoalTimeInfo(minute, 0);

            // Players are compared by reference, so each scorer has at most one GoalInfo in a
            // list.
            foreach (GoalInfo scorer in ScorerList)
            {
                if (scorer.Scorer == Scorer)
                {
                    scorer.Minutescored.Add(Info);
                    return;
                }
            }

            GoalInfo NewInfo = new GoalInfo();
            NewInfo.Scorer = Scorer;
            NewInfo.Minutescored.Add(Info);
            ScorerList.Add(NewInfo);
        }

        /// <summary>
        /// Credits a shoot-out goal to the team whose kick is being taken, not to the end the ball
        /// went in. It then starts the 2000 ms wait before the next kick; in any other state it
        /// does nothing.
        /// </summary>
        void PenaltyShootOutGoalScored()
        {
            if (Game.GameMan.GameState == eGameState.AwayPenaltyShootOutKickTaken)
            {
                GameStateChangeTimer = 2000;
                AwayTeam.PenaltiesScore++;
                AwayTeam.UpdateScoreStrings();
                Game.GameMan.mCrowd.GoalScored(false);
            }
            else
                if (Game.GameMan.GameState == eGameState.HomePenaltyShootOutKickTaken)
            {
                GameStateChangeTimer = 2000;
                HomeTeam.PenaltiesScore++;
                HomeTeam.UpdateScoreStrings();
                Game.GameMan.mCrowd.GoalScored(true);
            }
        }

        /// <summary>
        /// Tests whether the ball's move this frame hits the crossbar whose left end is at PostPos,
        /// and bounces the ball if so. It works in the Y-Z plane, treating the bar as a cylinder
        /// along X, and returns 1 on a hit and 0 otherwise.
        /// </summary>
        int CheckForCollisionWithBar(Vector3 PostPos)
        {
            int retval = 0;
            Ball ball = Game.GameMan.MatchBall;
            Vector2 WorldDims = Game.PitchRend.WorldDims;

            // Positions are made relative to the bar, so the bar's axis passes through the origin
            // of the Y-Z plane.
            Vector3 PreP = ball.mPrevPos - PostPos;
            Vector3 PostP = ball.mPos - PostPos;
            float OldX = PostPos.X;
            // X is dropped from both points and from PostPos; OldX keeps the left end for the span
            // check further down.
            PreP.X = PostP.X = 0.0f;
            PostPos.X = 0;

            Vector3 Delta = PostP - PreP;

            // R and Post are the two radii. Contact happens when the ball's centre comes within
            // their sum, 0.115, of the bar's axis.
            float R = 0.06f;
            float Post = 0.055f;
            float Rplus = R + Post;

            // A is the squared length of the step, and B is the 2D cross product of the start and
            // end points. alpha = (R + Post)² × A − B² is the discriminant of the line-circle
            // intersection. It is positive only when the line through the step passes closer than
            // 0.115 to the axis, which also means A > 0, so the divisions below are defined.
            float A = Delta.Y * Delta.Y + Delta.Z * Delta.Z;
            float B = PreP.Y * PostP.Z - PostP.Y * PreP.Z;
            float alpha = Rplus * Rplus * A - B * B;

            if (alpha > 0.0f)
            {
                Vector3 SolutionA = new Vector3();
                Vector3 SolutionB = new Vector3();
                // The two roots of the closed-form line-circle intersection. The Delta.Z sign test
                // takes the place of the sign factor in that formula, so SolutionA and SolutionB
                // are paired consistently.
                if (Delta.Z < 0.0f)
                {
                    SolutionA.Y = (B * Delta.Z - Delta.Y * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionB.Z = (-B * Delta.Y - System.Math.Abs(Delta.Z) * (float)System.Math.Sqrt(alpha)) / A;
                }
                else
                {
                    SolutionA.Y = (B * Delta.Z + Delta.Y * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionB.Z = (-B * Delta.Y - System.Math.Abs(Delta.Z) * (float)System.Math.Sqrt(alpha)) / A;
                }
                if (Delta.Z < 0.0f)
                {
                    SolutionB.Y = (B * Delta.Z + Delta.Y * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionA.Z = (-B * Delta.Y + System.Math.Abs(Delta.Z) * (float)System.Math.Sqrt(alpha)) / A;
                }
                else
                {
                    SolutionB.Y = (B * Delta.Z - Delta.Y * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionA.Z = (-B * Delta.Y + System.Math.Abs(Delta.Z) * (float)System.Math.Sqrt(alpha)) / A;
                }
                // Of the two crossing points, the one closer to the start of the step is where the
                // ball first touches the bar.
                Vector3 CA = SolutionA - PreP;
                Vector3 CB = SolutionB - PreP;

                Vector3 Pos = new Vector3();

                if (CA.LengthSquared() < CB.LengthSquared())
                {
                    Pos = PostPos + SolutionA;
                }
                else
                {
                    Pos = PostPos + SolutionB;
                }
                // RetnLine runs from the start point to the contact point. Dividing it by Delta
                // along its larger component gives the fraction of the step at which contact
                // happens, without dividing by a near-zero component.
                Vector3 RetnLine = Pos - (PreP + PostPos);
                float Scale = 0.0f;
                if (System.Math.Abs(RetnLine.Y) > System.Math.Abs(RetnLine.Z))
                {
                    Scale = RetnLine.Y / Delta.Y;
                }
                else
                {
                    Scale = RetnLine.Z / Delta.Z;
                }
                // Only a contact strictly inside this frame's step counts; a touch before the
                // start or beyond the end of the step is ignored.
                if (Scale > 0.0f && Scale < 1.0f)
                {
                    // Taken before Pos.X is rewritten, so the normal points from the axis to the
                    // contact point in the Y-Z plane only.
                    Vector3 Normal = Pos - PostPos;

                    // X at the moment of contact, interpolated with the same fraction along the
                    // ball's real path.
                    Pos.X = ball.mPrevPos.X + Scale * (ball.mPos.X - ball.mPrevPos.X);
                    // The hit must fall between the left post's X and 7.44 + R beyond it. 7.44 is
                    // the distance between the two post centres used in CheckForNetCollision, 2 ×
                    // (3.66 + 0.06).
                    if (Pos.X < 7.44f + R + OldX && Pos.X > OldX)
                    {
                        Normal.Normalize();

                        // The ball keeps its Y-Z speed but leaves along the contact normal, so it
                        // is sent straight away from the bar rather than mirrored. X velocity is
                        // untouched.
                        Vector3 MovingDir = ball.mVel;
                        MovingDir.X = 0.0f;
                        float SpeedAbs = MovingDir.Length();
                        ball.mVel.Y = SpeedAbs * Normal.Y;
                        ball.mVel.Z = SpeedAbs * Normal.Z;

                        // Advances the ball for the part of the frame left after contact, 1 −
                        // Scale of the elapsed time, so it does not stay inside the bar.
                        ball.mPos.Y = Pos.Y + (1.0f - Scale) * ball.mVel.Y * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        ball.mPos.Z = Pos.Z + (1.0f - Scale) * ball.mVel.Z * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        retval = 1;
                    }
                }
            }

            return retval;        
        }

        /// <summary>
        /// Same test as CheckForCollisionWithBar, but for an upright at PostPos. It works in the
        /// X-Y plane, treating the post as a vertical cylinder. On a hit it redirects the ball's
        /// horizontal speed along the contact normal, advances the ball for the rest of the frame
        /// and returns 1.
        /// </summary>
        int CheckForCollisionWithPost(Vector3 PostPos)
        {
            int retval = 0;
            Ball ball = Game.GameMan.MatchBall;
            Vector2 WorldDims = Game.PitchRend.WorldDims;

            Vector3 PreP = ball.mPrevPos - PostPos;
            Vector3 PostP = ball.mPos - PostPos;

            // Height is ignored for the intersection and checked only after the contact point is
            // found.
            PreP.Z = PostP.Z = 0.0f;            

            Vector3 Delta = PostP - PreP;

            float R = 0.06f;
            float Post = 0.055f;
            float Rplus = R + Post;

            // A, B and alpha play the same roles as in the bar test, with X and Y in place of Y
            // and Z.
            float A = Delta.X * Delta.X + Delta.Y * Delta.Y;
            float B = PreP.X * PostP.Y - PostP.X * PreP.Y;
            float alpha = Rplus * Rplus * A - B * B;
            
            if (alpha > 0.0f)
            {
                Vector3 SolutionA = new Vector3();
                Vector3 SolutionB = new Vector3();
                if (Delta.Y < 0.0f)
                {
                    SolutionA.X = (B * Delta.Y - Delta.X * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionB.Y = (-B * Delta.X - System.Math.Abs(Delta.Y) * (float)System.Math.Sqrt(alpha)) / A;
                }
                else
                {
                    SolutionA.X = (B * Delta.Y + Delta.X * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionB.Y = (-B * Delta.X - System.Math.Abs(Delta.Y) * (float)System.Math.Sqrt(alpha)) / A;
                }
                if (Delta.Y < 0.0f)
                {
                    SolutionB.X = (B*Delta.Y + Delta.X * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionA.Y = (-B * Delta.X + System.Math.Abs(Delta.Y) * (float)System.Math.Sqrt(alpha)) / A;
                }
                else
                {
                    SolutionB.X = (B * Delta.Y - Delta.X * (float)System.Math.Sqrt(alpha)) / A;
                    SolutionA.Y = (-B * Delta.X + System.Math.Abs(Delta.Y) * (float)System.Math.Sqrt(alpha)) / A;
                }
                Vector3 CA = SolutionA - PreP;
                Vector3 CB = SolutionB - PreP;

                Vector3 Pos = new Vector3();

                if (CA.LengthSquared() < CB.LengthSquared())
                {
                    Pos = PostPos + SolutionA;
                }
                else
                {
                    Pos = PostPos + SolutionB;
                }
                Vector3 RetnLine = Pos - (PreP+PostPos);
                float Scale = 0.0f;
                // Fraction of the step at contact, taken from the larger of the X and Y
                // components.
                if (System.Math.Abs(RetnLine.X) > System.Math.Abs(RetnLine.Y))
                {
                    Scale = RetnLine.X / Delta.X;
                }
                else
                {
                    Scale = RetnLine.Y / Delta.Y;
                }
                if (Scale > 0.0f && Scale < 1.0f)
                {
                    Vector3 Normal = Pos - PostPos;

                    // Height at contact, interpolated along the step. Contacts at or above 2.56 +
                    // R are treated as the ball passing over the post.
                    Pos.Z = ball.mPrevPos.Z + Scale * (ball.mPos.Z - ball.mPrevPos.Z);
                    if (Pos.Z < 2.56f + R)
                    {
                        Normal.Normalize();

                        // Vertical speed is kept; only the horizontal speed is redirected.
                        Vector3 MovingDir = ball.mVel;
                        MovingDir.Z = 0.0f;
                        float SpeedAbs = MovingDir.Length();
                        ball.mVel.X = SpeedAbs * Normal.X;
                        ball.mVel.Y = SpeedAbs * Normal.Y;

                        ball.mPos.X = Pos.X + (1.0f - Scale) * ball.mVel.X * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        ball.mPos.Y = Pos.Y + (1.0f - Scale) * ball.mVel.Y * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        retval = 1;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Applies a goal. In a network game the server first sends the goal message, then the
        /// whistle plays from the first official's emitter and the goal is credited. Outside a
        /// shoot-out this updates the score, scorer list and crowd, sets the scorer's celebration
        /// state and starts a 2000 ms timer; TimedGameStateChange then gives the kick-off to the
        /// other side. Always returns 1.
        /// </summary>
        public int GoalScored(bool PenaltyShootOut, Player P)
        {
            //If I'm the server, send the update
            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer)
            {
                Game.GameMan.GameNet.SendGoalMessage(PenaltyShootOut, P);
            }

            if (Game.AudioEnabled)
            {
                WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                WhistleCue.Apply3D(Game.mAudioListener, mOfficials.mOfficials[0].mAudioEmitter);
                WhistleCue.Play();
            }

            // Clears any special ball state, so later checks that require BallStateNormal, such as
            // the end-of-half test, can fire.
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
            // The ball's Y tells which goal was hit: below 20 is the Y = 0 end. The team attacking
            // that end scores. With AwayTeam.mShootingUp false, the away side attacks Y = 0, so a
            // ball there is an away goal and a ball at the far end is a home goal.
            if (MatchBall.mPos.Y < 20.0f)
            {
                if (Game.GameMan.AwayTeam.mShootingUp == false)
                {
                    if (!PenaltyShootOut)
                    {
                        AddScorer(P, AwayTeam.Scorers);
                        AwayTeam.TeamScore +=1;
                        AwayTeam.UpdateScoreStrings(); 
                        GameState = eGameState.AwayCelebration;
                        Game.GameMan.mCrowd.GoalScored(false);
                    }
                    else
                    {
                        // In a shoot-out the end does not matter: PenaltyShootOutGoalScored
                        // credits the team whose kick is being taken, and the overlay and kick-off
                        // spot below are skipped.
                        PenaltyShootOutGoalScored();
                        return 1;
                    }
                }
                else
                {
                    if (!PenaltyShootOut)
                    {
                        AddScorer(P, HomeTeam.Scorers);
                        HomeTeam.TeamScore +=1;
                        HomeTeam.UpdateScoreStrings(); 
                        GameState = eGameState.HomeCelebration;
                        Game.GameMan.mCrowd.GoalScored(true);
                    }
                    else
                    {
                        PenaltyShootOutGoalScored();
                        return 1;
                    }
                }
            }
            else
            {
                if (!PenaltyShootOut)
                {
                    if (Game.GameMan.AwayTeam.mShootingUp == false)
                    {
                        AddScorer(P, HomeTeam.Scorers);
                        HomeTeam.TeamScore += 1;
                        HomeTeam.UpdateScoreStrings();
                        GameState = eGameState.HomeCelebration;
                        Game.GameMan.mCrowd.GoalScored(true);
                    }
                    else
                    {
                        AddScorer(P, AwayTeam.Scorers);
                        AwayTeam.TeamScore += 1;
                        AwayTeam.UpdateScoreStrings();
                        GameState = eGameState.AwayCelebration;
                        Game.GameMan.mCrowd.GoalScored(false);
                    }
                }
                else
                {
                    PenaltyShootOutGoalScored();
                    return 1;
                }
            }
            // Centres the set-piece spot so the kick-off after the celebration starts from the
            // middle of the pitch.
            Game.OSDRend.DisplayScoreOverlay();
            GameStateChangeTimer = 2000;
            mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
            mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y * 0.5f;

            return 1;
        }

        /// <summary>
        /// Looks for the ball's centre crossing either goal's test line this frame, below a height
        /// of 2.5 and within the posts plus 0.06 on each side. On such a crossing it calls
        /// GoalScored and returns its result; otherwise it returns 0.
        /// </summary>
        int CheckForGoal(bool PenaltyShootOut)
        {
            // The far goal line is tested 0.06 beyond Y, so at that end the ball's centre must be
            // 0.06 past the line.
            float GoalTestPos = Game.PitchRend.WorldDims.Y + 0.06f;

            // A crossing in either direction counts. A ball resting exactly on the test line does
            // not, because both comparisons are strict.
            if ((MatchBall.mPrevPos.Y < GoalTestPos && MatchBall.mPos.Y > GoalTestPos) ||
                (MatchBall.mPrevPos.Y > GoalTestPos && MatchBall.mPos.Y < GoalTestPos))
            {
                Vector3 MoveLine = MatchBall.mPos - MatchBall.mPrevPos;
                // Fraction of the step at which the ball reaches the test line. For example,
                // moving from Y 49.9 to 50.2 with the line at 50.06 gives (50.06 − 49.9) / 0.3 ≈
                // 0.53, and the ball's X and Z are read at that point.
                float TimeLineIntersects = Math.Abs((GoalTestPos - MatchBall.mPrevPos.Y) / MoveLine.Y);
                Vector3 IntLine = MatchBall.mPrevPos + TimeLineIntersects * MoveLine;
                // Height and width limits. With 3.66 + 0.06 on each side of the middle, the mouth
                // is 7.44 wide for the ball's centre.
                if (IntLine.Z < 2.5f)
                {
                    if (IntLine.X < Game.PitchRend.WorldDims.X * 0.5f + 3.66f + 0.06f &&
                        IntLine.X > Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f)
                    {
                        return GoalScored(PenaltyShootOut, MatchBall.LastKickedBy);
                    }
                }
            }

            // Check for goal the other way..
            GoalTestPos = 0.06f;

            // The near goal uses Y = 0.06 as its test line.
            if ((MatchBall.mPrevPos.Y < GoalTestPos && MatchBall.mPos.Y > GoalTestPos) ||
                (MatchBall.mPrevPos.Y > GoalTestPos && MatchBall.mPos.Y < GoalTestPos))
            {
                Vector3 MoveLine = MatchBall.mPos - MatchBall.mPrevPos;
                float TimeLineIntersects = Math.Abs((GoalTestPos - MatchBall.mPrevPos.Y) / MoveLine.Y);
                Vector3 IntLine = MatchBall.mPrevPos + TimeLineIntersects * MoveLine;
                if (IntLine.Z < 2.5f)
                {
                    if (IntLine.X < Game.PitchRend.WorldDims.X * 0.5f + 3.66f + 0.06f &&
                        IntLine.X > Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f)
                    {
                        return GoalScored(PenaltyShootOut, MatchBall.LastKickedBy);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// True only in the four shoot-out states, whether a kick is waiting or taken, for either
        /// team.
        /// </summary>
        public bool IsPenaltyShootOut()
        {
            if (GameState == eGameState.HomePenaltyShootOutKick ||
                GameState == eGameState.HomePenaltyShootOutKickTaken ||
                GameState == eGameState.AwayPenaltyShootOutKick ||
                GameState == eGameState.AwayPenaltyShootOutKickTaken)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after each shoot-out kick. It aims the default set-piece velocity from
        /// mSetPiecePosn toward a point 10 in front of the far goal line. It ends the match with
        /// FullTime once one side can no longer be caught.
        /// </summary>
        void SetDefaultPenShootOutVelAndCheckResult()
        {
            // Only the horizontal direction is normalised; DefaultFreeKickVel.Y gives the ground
            // speed and its Z the lift.
            Vector3 PosMiddleOfGoal = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y - 10.0f, 0.0f);
            PosMiddleOfGoal -= mSetPiecePosn;
            PosMiddleOfGoal.Normalize();
            Game.GameMan.MatchBall.mSetPieceVel.Z = DefaultFreeKickVel.Z;
            Game.GameMan.MatchBall.mSetPieceVel.X = PosMiddleOfGoal.X*DefaultFreeKickVel.Y;
            Game.GameMan.MatchBall.mSetPieceVel.Y = PosMiddleOfGoal.Y * DefaultFreeKickVel.Y;
            // HomeScore and AwayScore become the best total each side could still reach, and each
            // side's real PenaltiesScore is compared against the other side's best.
            int HomeScore = HomeTeam.PenaltiesScore;
            int AwayScore = AwayTeam.PenaltiesScore;
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;

            // In the first five rounds each side could still score every kick it has left. With
            // home 3 from 3 and away 0 from 3, away's best is 0 + 2 = 2, so home's 3 already wins.
            if (AwayTeam.NumPenaltiesTaken < 5 && HomeTeam.NumPenaltiesTaken < 5)
            {
                AwayScore += 5 - AwayTeam.NumPenaltiesTaken;
                HomeScore += 5 - HomeTeam.NumPenaltiesTaken;
            }
            else
            {
                // In sudden death only the side that has taken fewer kicks gets one more possible
                // goal. After six kicks each with home on 5 and away on 4, neither side is owed a
                // kick and home's 5 beats 4. If home has just scored its sixth to lead 5–4 before
                // away kicks, away's best is 5 and play goes on.
                if (AwayTeam.NumPenaltiesTaken > HomeTeam.NumPenaltiesTaken)
                {
                    HomeScore++;
                }
                else if (HomeTeam.NumPenaltiesTaken > AwayTeam.NumPenaltiesTaken)
                {
                    AwayScore++;
                }
            }

            // A side wins only when its actual total beats the other side's best possible total.
            // Otherwise the state set by the caller stands and the next kick follows.
            if (HomeTeam.PenaltiesScore > AwayScore)
            {
                GameState = eGameState.FullTime;
                Game.OSDRend.DisplayScoreOverlay();
                return;
            }
            else
            {
                if (AwayTeam.PenaltiesScore > HomeScore)
                {
                    GameState = eGameState.FullTime;
                    Game.OSDRend.DisplayScoreOverlay();
                    return;
                }
            }
        }

        /// <summary>
        /// Called by TimedGameStateChange when the half-time pause ends. It clears both
        /// TakeTheKickOff flags and sets the clock to the start of the next period. That is 0 for
        /// the first half of extra time with a home kick-off; for the later periods it is
        /// HalfLength seconds in normal time or HalfLength / 3 in extra time, with an away
        /// kick-off.
        /// </summary>
        public void EndHalf()
        {
            // Here FirstHalf is true only when full time of a level cup match has just led into
            // extra time, because the normal half-time path sets FirstHalf to false before this
            // runs.
            if (ExtraTimePlayed && FirstHalf)
            {
                GameState = eGameState.HomeKickOff;
                HomeTeam.TakeTheKickOff = false;
                AwayTeam.TakeTheKickOff = false;

                Game.GameMan.GameClockMS = (0);
            }
            else
            {
                HomeTeam.TakeTheKickOff = false;
                AwayTeam.TakeTheKickOff = false;
                // Any injury time played is dropped: the second period restarts at the nominal end
                // of the first, for example 60000 ms in normal time or 20000 ms in extra time when
                // HalfLength is 60.
                if (ExtraTimePlayed)
                {
                    Game.GameMan.GameClockMS = (HalfLength * 1000.0f / 3.0f);
                }
                else
                {
                    Game.GameMan.GameClockMS = (HalfLength * 1000.0f);
                }
                GameState = eGameState.AwayKickOff;
            }
        }

        /// <summary>
        /// Called from Update when GameStateChangeTimer runs down to zero; moves the match out of
        /// whichever waiting state set the timer. States without a case here are left unchanged.
        /// </summary>
        public void TimedGameStateChange()
        {
            switch (GameState)
            {
                // The team that conceded restarts: after a home goal the away side kicks off, and
                // the reverse happens below.
                case eGameState.HomeCelebration:
                    {
                        HomeTeam.TakeTheKickOff = false;
                        AwayTeam.TakeTheKickOff = false;
                        GameState = eGameState.AwayKickOff;
                        break;
                    }
                case eGameState.AwayCelebration:
                    {
                        HomeTeam.TakeTheKickOff = false;
                        AwayTeam.TakeTheKickOff = false;
                        GameState = eGameState.HomeKickOff;
                        break;
                    }
                case eGameState.HalfTime:
                    {
                        EndHalf();
                        break;
                    }
                // Switches to the pending set piece and places the ball on its spot at rest.
                // Setting mPrevPos as well stops the goal and post checks from treating the jump
                // from the old position as a move.
                case eGameState.DelayBeforeSetPiece:
                    {
                        GameState = mSetPiece;
                        MatchBall.mPos.X = mSetPiecePosn.X;
                        MatchBall.mPos.Y = mSetPiecePosn.Y;
                        MatchBall.mPos.Z = 0.0f;
                        MatchBall.mPrevPos = Game.GameMan.MatchBall.mPos;
                        MatchBall.mVel = Vector3.Zero;
                        MatchBall.mAngVel = Vector3.Zero;
                        break;
                    }
                // The wait after a shoot-out kick has ended. The other team gets the next kick,
                // the taker who just kicked leaves the list, and the result check may end the
                // match.
                case eGameState.AwayPenaltyShootOutKickTaken:
                    {
                        GameState = eGameState.HomePenaltyShootOutKick;
                        ChooseNewSetPieceController();
                        AwayTeam.RemovePenaltyTaker();
                        SetDefaultPenShootOutVelAndCheckResult();
                        break;
                    }
                case eGameState.HomePenaltyShootOutKickTaken:
                    {
                        GameState = eGameState.AwayPenaltyShootOutKick;
                        ChooseNewSetPieceController();
                        HomeTeam.RemovePenaltyTaker();
                        SetDefaultPenShootOutVelAndCheckResult();
                        break;
                    }
            }
        }

        /// <summary>
        /// Swaps which end each side attacks. It flips mShootingUp for both teams and every squad
        /// player, and points each team's target and own goal at the centre of the right goal line.
        /// In a network game the server sends the end-half message first.
        /// </summary>
        public void SwapEnds()
        {
            //If I'm the server, I'll send the end half message
            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer)
            {
                Game.GameMan.GameNet.SendEndHalf();
            }

            // The team flags are flipped rather than set, so calling this twice leaves the ends as
            // they were.
            AwayTeam.mShootingUp = !AwayTeam.mShootingUp;
            HomeTeam.mShootingUp = !HomeTeam.mShootingUp;

            // Every player in mSquad is updated, not only those in mPlayers.
            foreach (Player player in AwayTeam.mSquad)
            {
                player.mShootingUp = AwayTeam.mShootingUp;
            }
            foreach (Player player in HomeTeam.mSquad)
            {
                player.mShootingUp = HomeTeam.mShootingUp;
            }

            // A team with mShootingUp true attacks the Y = WorldDims.Y end and defends Y = 0.
            if (AwayTeam.mShootingUp)
            {
                AwayTeam.mTargetGoal.X = Game.PitchRend.WorldDims.X / 2;
                AwayTeam.mTargetGoal.Y = Game.PitchRend.WorldDims.Y;
                AwayTeam.mTargetGoal.Z = 0.0f;
                AwayTeam.mOurGoal.X = Game.PitchRend.WorldDims.X / 2;
                AwayTeam.mOurGoal.Y = 0.0f;
                AwayTeam.mOurGoal.Z = 0.0f;
                HomeTeam.mOurGoal.X = Game.PitchRend.WorldDims.X / 2;
                HomeTeam.mOurGoal.Y = Game.PitchRend.WorldDims.Y;
                HomeTeam.mOurGoal.Z = 0.0f;
                HomeTeam.mTargetGoal.X = Game.PitchRend.WorldDims.X / 2;
                HomeTeam.mTargetGoal.Y = 0.0f;
                HomeTeam.mTargetGoal.Z = 0.0f;
            }
            else
            {
                AwayTeam.mTargetGoal.X = Game.PitchRend.WorldDims.X / 2;
                AwayTeam.mTargetGoal.Y = 0.0f;
                AwayTeam.mTargetGoal.Z = 0.0f;
                AwayTeam.mOurGoal.X = Game.PitchRend.WorldDims.X / 2;
                AwayTeam.mOurGoal.Y = Game.PitchRend.WorldDims.Y;
                AwayTeam.mOurGoal.Z = 0.0f;
                HomeTeam.mOurGoal.X = Game.PitchRend.WorldDims.X / 2;
                HomeTeam.mOurGoal.Y = 0.0f;
                HomeTeam.mOurGoal.Z = 0.0f;
                HomeTeam.mTargetGoal.X = Game.PitchRend.WorldDims.X / 2;
                HomeTeam.mTargetGoal.Y = Game.PitchRend.WorldDims.Y;
                HomeTeam.mTargetGoal.Z = 0.0f;
            }
        }

        /// <summary>
        /// Rule check run each frame during open play and shoot-out kicks. In a shoot-out it
        /// handles a goal, a miss and the ball stopping. Otherwise it ends halves or the match when
        /// the clock passes the limit, then checks for a goal, and finally checks for the ball
        /// leaving the pitch to choose a throw-in, corner or goal kick, each starting a timed
        /// DelayBeforeSetPiece.
        /// </summary>
        public void CheckForOutOfPlay()
        {
            // Only the server, or a local game, decides stoppages.
            if (NetworkGame && !GameNet.IAmServer)
            {
                return;
            }

            if (Game.GameMan.GameState == eGameState.AwayPenaltyShootOutKickTaken ||
                Game.GameMan.GameState == eGameState.HomePenaltyShootOutKickTaken)
            {
                // While a result's 2000 ms wait is running, goal and miss checks are skipped, so a
                // kick cannot be counted twice.
                if(GameStateChangeTimer<=0)
                {
                    CheckForGoal(true);
                    // CheckForGoal sets GameStateChangeTimer when it finds a goal, so a timer
                    // still at zero means there was no goal this frame.
                    if (GameStateChangeTimer <= 0)
                    {
                        // The ball leaving the pitch, with a 0.3 margin beyond the goal lines,
                        // counts as a miss: the turn passes after 2000 ms and the crowd's
                        // GoalScored is called for the other team.
                        if (MatchBall.mPos.X < 0.0f ||
                                    MatchBall.mPos.X > Game.PitchRend.WorldDims.X ||
                                    MatchBall.mPos.Y < -0.3f ||
                                    MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y + 0.3f)
                        {
                            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                            if (Game.GameMan.GameState == eGameState.AwayPenaltyShootOutKickTaken)
                            {
                                GameStateChangeTimer = 2000;
                                Game.GameMan.mCrowd.GoalScored(true);
                                Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                            }
                            else
                                if (Game.GameMan.GameState == eGameState.HomePenaltyShootOutKickTaken)
                            {
                                GameStateChangeTimer = 2000;
                                Game.GameMan.mCrowd.GoalScored(false);
                                Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                            }
                        }
                    }
                }
                // A ball slower than about 1.58 units per second (squared speed below 2.5) ends
                // the kick at once, whether or not a result timer is pending. If the timer ends
                // first instead, TimedGameStateChange passes the turn.
                if (MatchBall.mVel.LengthSquared() < 2.5f)
                {
                    if (Game.GameMan.GameState == eGameState.AwayPenaltyShootOutKickTaken)
                    {
                        Game.GameMan.GameState = eGameState.HomePenaltyShootOutKick;
                        AwayTeam.RemovePenaltyTaker();
                        SetDefaultPenShootOutVelAndCheckResult();
                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                    }
                    // Not an else: once the first branch has changed the state to
                    // HomePenaltyShootOutKick this test is false, so only one branch runs per
                    // call.
                    if (Game.GameMan.GameState == eGameState.HomePenaltyShootOutKickTaken)
                    {
                        Game.GameMan.GameState = eGameState.AwayPenaltyShootOutKick;
                        HomeTeam.RemovePenaltyTaker();
                        SetDefaultPenShootOutVelAndCheckResult();
                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                    }
                }
                return;
            }

            if (FirstHalf)
            {
                // GameClockMS is in milliseconds and mHalfLength in seconds, hence the division by
                // 1000. The half ends only once the ball is in BallStateNormal.
                if (GameClockMS / 1000 > mHalfLength &&
                    Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateNormal)
                {
                    if (Game.AudioEnabled)
                    {
                        WhistleCue = Game.GameSoundBank.GetCue("HalfTimeWhistle");
                        WhistleCue.Apply3D(Game.mAudioListener, mOfficials.mOfficials[0].mAudioEmitter);
                        WhistleCue.Play();
                    }

                    FirstHalf = false;
                    GameState = eGameState.HalfTime;
                    // The half-time pause lasts mHalfTimeRunOffTime ms; after it, EndHalf sets the
                    // clock for the next period.
                    GameStateChangeTimer = mHalfTimeRunOffTime;
                    mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X;
                    mSetPiecePosn.Y = 0.5f * Game.PitchRend.WorldDims.Y;
                    SwapEnds();
                    // The second period's limit counts from the nominal end of the first, so only
                    // the new length plus injury time is drawn here. With HalfLength 60 that is 60
                    // × up to about 1.1176 in normal time, and 20 × the same factor in extra time.
                    if (ExtraTimePlayed)
                    {
                        mHalfLength = HalfLength / 3.0f;
                    }
                    else
                    {
                        mHalfLength = HalfLength;
                    }
                    AddInjuryTime();
                    Game.OSDRend.DisplayScoreOverlay();
                    return;
                }
            }
            else
            {
                // Once the match is over nothing further is checked.
                if (GameState == eGameState.FullTime)
                {
                    return;
                }

                // End of the second period in clock seconds. The clock restarted at HalfLength, or
                // HalfLength / 3 in extra time, so adding this period's mHalfLength gives, for
                // example, 60 + 63.5 = 123.5 for a 60-second half with 3.5 seconds of injury time.
                float FinalTime = mHalfLength + HalfLength;
                if (ExtraTimePlayed)
                {
                    FinalTime = mHalfLength + HalfLength / 3.0f;
                }
                
                // Past the nominal 90 minutes, each frame has a small chance of the crowd calling
                // for time: 0.3 % for a home lead and 0.5 % for an away lead. In extra time the
                // clock never reaches HalfLength × 2, so no calls happen then.
                if (GameClockMS / 1000 > HalfLength * 2)
                {
                    if (Game.GameMan.HomeTeam.TeamScore > Game.GameMan.AwayTeam.TeamScore)
                    {
                        if (SetPieceRand.NextDouble()<0.003f)
                        {
                            mCrowd.CallForTime(true);
                        }
                    }
                    else
                    {
                        if (Game.GameMan.AwayTeam.TeamScore > Game.GameMan.HomeTeam.TeamScore)
                        {
                            if (SetPieceRand.NextDouble() < 0.005f)
                            {
                                mCrowd.CallForTime(false);
                            }
                        }
                    }
                }

                if (GameClockMS / 1000 > FinalTime &&
                    Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateNormal)
                {
                    if (Game.AudioEnabled)
                    {
                        WhistleCue = Game.GameSoundBank.GetCue("FullTimeWhistle");
                        WhistleCue.Apply3D(Game.mAudioListener, mOfficials.mOfficials[0].mAudioEmitter);
                        WhistleCue.Play();
                    }

                    // A level QuickCupGame goes to extra time the first time it reaches full time,
                    // and to penalties after extra time. Any other result ends the match.
                    if (GameType == eGameTypes.QuickCupGame && HomeTeam.TeamScore == AwayTeam.TeamScore)
                    {
                        if (ExtraTimePlayed)
                        {
                            // RefRandom picks which team kicks first, with even odds.
                            if (mOfficials.RefRandom.NextDouble() > 0.5f)
                            {
                                GameState = eGameState.HomePenaltyShootOutKick;
                            }
                            else
                            {
                                GameState = eGameState.AwayPenaltyShootOutKick;
                            }
                            // Shoot-out kicks are taken 11 in front of the far goal line, in the
                            // middle of the pitch.
                            mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X;
                            mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 11.0f;
                            SetDefaultPenShootOutVelAndCheckResult();
                            HomeTeam.PreparePenaltyTakerList();
                            AwayTeam.PreparePenaltyTakerList();
                            HomeTeam.NumPenaltiesTaken = 0;
                            AwayTeam.NumPenaltiesTaken = 0;
                            return;
                        }
                        // Extra time reuses the half-time path. FirstHalf is set back to true so
                        // EndHalf starts the clock at 0, and each extra period lasts HalfLength /
                        // 3 plus injury time.
                        ExtraTimePlayed = true;
                        GameState = eGameState.HalfTime;
                        mHalfLength = HalfLength / 3.0f;
                        AddInjuryTime();
                        FirstHalf = true;
                        GameStateChangeTimer = mHalfTimeRunOffTime;
                        mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X;
                        mSetPiecePosn.Y = 0.5f * Game.PitchRend.WorldDims.Y;
                        SwapEnds();
                        Game.OSDRend.DisplayScoreOverlay();
                    }
                    else
                    {
                        // At full time the crowd reacts for the winner, or StartOfGame is called
                        // on a draw.
                        if (HomeTeam.TeamScore > AwayTeam.TeamScore)
                        {
                            Game.GameMan.mCrowd.GoalScored(true);
                        }
                        else
                            if (AwayTeam.TeamScore > HomeTeam.TeamScore)
                            {
                                Game.GameMan.mCrowd.GoalScored(false);
                            }
                            else
                            {
                                Game.GameMan.mCrowd.StartOfGame();
                            }
                        GameState = eGameState.FullTime;
                        Game.OSDRend.DisplayScoreOverlay();
                    }
                    
                    return;
                }
            }

            // A goal ends the check for this frame; GoalScored has already set the celebration.
            if (CheckForGoal(false) > 0)
            {
                return;
            }

            // Ball past the X = 0 touchline: the throw goes to the team that did not touch it
            // last. It is taken 0.55 outside the line at the ball's Y, after a 500 ms delay; the
            // far touchline below mirrors this.
            if (MatchBall.mPos.X < 0.0f)
            {
                if (MatchBall.LastTouchedBy.mHome)
                {
                    AwayTeam.ChooseNewSetPieceController();
                    mSetPiece = eGameState.AwayThrow;
                }
                else
                {
                    HomeTeam.ChooseNewSetPieceController();
                    mSetPiece = eGameState.HomeThrow;
                }
                mSetPiecePosn.X = -0.55f;
                mSetPiecePosn.Y = MatchBall.mPos.Y;
                GameStateChangeTimer = 500;
                GameState = eGameState.DelayBeforeSetPiece;
                Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
            }
            else
                if (MatchBall.mPos.X > Game.PitchRend.WorldDims.X)
                {
                    if (MatchBall.LastTouchedBy.mHome)
                    {
                        AwayTeam.ChooseNewSetPieceController();
                        mSetPiece = eGameState.AwayThrow;
                    }
                    else
                    {
                        HomeTeam.ChooseNewSetPieceController();
                        mSetPiece = eGameState.HomeThrow;
                    }
                    mSetPiecePosn.X = Game.PitchRend.WorldDims.X + 0.55f;
                    mSetPiecePosn.Y = MatchBall.mPos.Y;
                    GameStateChangeTimer = 500;
                    GameState = eGameState.DelayBeforeSetPiece;
                    Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                }
                else
                    if (MatchBall.mPos.Y < -0.3f)
                    {
                        // Ball more than 0.3 past the Y = 0 goal line.
                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                        // A player attacking the far end defends this line. If that player touched
                        // the ball last, the other team gets a corner; otherwise the defending
                        // side gets a goal kick.
                        if (MatchBall.LastTouchedBy.mShootingUp)
                        {
                            if (MatchBall.LastTouchedBy.mHome)
                            {
                                mSetPiece = eGameState.AwayCorner;
                                Game.GameMan.AwayTeam.NumCorners += 1;
                            }
                            else
                            {
                                mSetPiece = eGameState.HomeCorner;
                                Game.GameMan.HomeTeam.NumCorners += 1;
                            }
                            Game.GameMan.mCrowd.CornerGiven(!MatchBall.LastTouchedBy.mHome);

                            // The corner is placed corneroffset (0.4) in from whichever touchline
                            // is nearer the ball, with the default sideways speed pointed back
                            // across the pitch.
                            if (MatchBall.mPos.X > 0.5f * Game.PitchRend.WorldDims.X)
                            {
                                mSetPiecePosn.X = Game.PitchRend.WorldDims.X - corneroffset;
                                mSetPiecePosn.Y = 0.0f;
                                Game.GameMan.MatchBall.mSetPieceVel.X = -DefaultCornerVel.X;
                            }
                            else
                            {
                                mSetPiecePosn.X = corneroffset;
                                mSetPiecePosn.Y = 0.0f;
                                Game.GameMan.MatchBall.mSetPieceVel.X = DefaultCornerVel.X;
                            }
                            ChooseNewSetPieceController();
                            Game.GameMan.MatchBall.mSetPieceAngVel = Vector3.Zero;
                            Game.GameMan.MatchBall.mSetPieceVel.Z = DefaultCornerVel.Z;
                            Game.GameMan.MatchBall.mSetPieceVel.Y = DefaultCornerVel.Y;

                            GameStateChangeTimer = 1000;
                            GameState = eGameState.DelayBeforeSetPiece;
                        }
                        else
                        {
                            // Goal kicks are placed 5.4 from the goal line and a random 5.1 to 7.1
                            // from the pitch's middle X, on the side the ball went out.
                            if (MatchBall.mPos.X > 0.5f * Game.PitchRend.WorldDims.X)
                            {
                                mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X + 5.1f + 2f * (float)(SetPieceRand.NextDouble());
                                mSetPiecePosn.Y = 5.4f;
                            }
                            else
                            {
                                mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X - (5.1f + 2.0f * (float)(SetPieceRand.NextDouble()));
                                mSetPiecePosn.Y = 5.4f;
                            }
                            if (MatchBall.LastTouchedBy.mHome)
                            {
                                mSetPiece = eGameState.AwayGoalKick;
                            }
                            else
                            {
                                mSetPiece = eGameState.HomeGoalKick;
                            }
                            Game.GameMan.mCrowd.GoalKick(!MatchBall.LastTouchedBy.mHome);
                            GameStateChangeTimer = 1000;
                            GameState = eGameState.DelayBeforeSetPiece;
                            ChooseNewSetPieceController();
                            Game.GameMan.MatchBall.mSetPieceAngVel = Vector3.Zero;
                            Game.GameMan.MatchBall.mSetPieceVel.Z = DefaultGoalKickVel.Z;
                            Game.GameMan.MatchBall.mSetPieceVel.Y = DefaultGoalKickVel.Y;
                            Game.GameMan.MatchBall.mSetPieceVel.X = DefaultGoalKickVel.X;

                            // A ball that goes out within 5 of the pitch's middle X, close to the
                            // goal, is reported to the crowd as a near miss; anything wider is
                            // reported as a not-so-near miss.
                            if (Math.Abs(MatchBall.mPos.X - 0.5f * Game.PitchRend.WorldDims.X) < 5.0f)
                            {
                                Game.GameMan.mCrowd.NearMiss(MatchBall.LastTouchedBy.mHome);
                            }
                            else
                            {
                                Game.GameMan.mCrowd.NotSoNearMiss(MatchBall.LastTouchedBy.mHome);
                            }
                        }
                    }
                    else
                        if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y + 0.3f)
                        {
                            // The far goal line mirrors the case above. Positions are measured
                            // from WorldDims.Y, and the Y parts of the set-piece velocities are
                            // negated so they point toward Y = 0.
                            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                            if (MatchBall.LastTouchedBy.mShootingUp)
                            {
                                if (MatchBall.mPos.X > 0.5f * Game.PitchRend.WorldDims.X)
                                {
                                    mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X + 5.1f + 2f * (float)(SetPieceRand.NextDouble());
                                    mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 5.4f;
                                }
                                else
                                {
                                    mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X - (5.1f + 2.0f * (float)(SetPieceRand.NextDouble()));
                                    mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 5.4f;
                                }
                                Game.GameMan.mCrowd.GoalKick(!MatchBall.LastTouchedBy.mHome);
                                if (MatchBall.LastTouchedBy.mHome)
                                {
                                    mSetPiece = eGameState.AwayGoalKick;
                                }
                                else
                                {
                                    mSetPiece = eGameState.HomeGoalKick;
                                }
                                GameStateChangeTimer = 1000;
                                GameState = eGameState.DelayBeforeSetPiece;
                                ChooseNewSetPieceController();
                                Game.GameMan.MatchBall.mSetPieceAngVel = Vector3.Zero;
                                Game.GameMan.MatchBall.mSetPieceVel.Z = DefaultGoalKickVel.Z;
                                Game.GameMan.MatchBall.mSetPieceVel.Y = -DefaultGoalKickVel.Y;
                                Game.GameMan.MatchBall.mSetPieceVel.X = DefaultGoalKickVel.X;

                                if (Math.Abs(MatchBall.mPos.X - 0.5f * Game.PitchRend.WorldDims.X) < 5.0f)
                                {
                                    Game.GameMan.mCrowd.NearMiss(MatchBall.LastTouchedBy.mHome);
                                }
                                else
                                {
                                    Game.GameMan.mCrowd.NotSoNearMiss(MatchBall.LastTouchedBy.mHome);
                                }
                            }
                            else
                            {
                                if (MatchBall.mPos.X > 0.5f * Game.PitchRend.WorldDims.X)
                                {
                                    mSetPiecePosn.X = Game.PitchRend.WorldDims.X - corneroffset;
                                    mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y;
                                    Game.GameMan.MatchBall.mSetPieceVel.X = -DefaultCornerVel.X;
                                }
                                else
                                {
                                    mSetPiecePosn.X = corneroffset;
                                    mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y;
                                    Game.GameMan.MatchBall.mSetPieceVel.X = DefaultCornerVel.X;
                                }
                                if (MatchBall.LastTouchedBy.mHome)
                                {
                                    mSetPiece = eGameState.AwayCorner;
                                    Game.GameMan.AwayTeam.NumCorners += 1;
                                }
                                else
                                {
                                    mSetPiece = eGameState.HomeCorner;
                                    Game.GameMan.HomeTeam.NumCorners += 1;
                                }
                                GameStateChangeTimer = 1000;
                                GameState = eGameState.DelayBeforeSetPiece;
                                ChooseNewSetPieceController();
                                Game.GameMan.MatchBall.mSetPieceAngVel = Vector3.Zero;
                                Game.GameMan.MatchBall.mSetPieceVel.Z = DefaultCornerVel.Z;
                                Game.GameMan.MatchBall.mSetPieceVel.Y = -DefaultCornerVel.Y;
                                Game.GameMan.mCrowd.CornerGiven(!MatchBall.LastTouchedBy.mHome);
                            }
                        }

            // The server sends any state other than InPlay at this point to clients, including one
            // set above.
            if (GameState != eGameState.InPlay)
            {
                if (NetworkGame && GameNet.IAmServer)
                {
                    GameNet.SendSetPieceInfo(true);
                }
            }

        }

        /// <summary>
        /// True when Pos lies on or inside the pitch rectangle from 0 to WorldDims in X and Y;
        /// height is ignored.
        /// </summary>
        public bool IsInPlay(Vector3 Pos)
        {
            if (Pos.X < 0.0f || Pos.X > Game.PitchRend.WorldDims.X)
            {
                return false;
            }
            if (Pos.Y < 0.0f || Pos.Y > Game.PitchRend.WorldDims.Y)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same test taking the vector by reference, so the caller's struct is not copied for the
        /// call.
        /// </summary>
        public bool IsInPlay(ref Vector3 Pos)
        {
            if (Pos.X < 0.0f || Pos.X > Game.PitchRend.WorldDims.X)
            {
                return false;
            }
            if (Pos.Y < 0.0f || Pos.Y > Game.PitchRend.WorldDims.Y)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when Pos is within 16.5 of the chosen goal line and within 16.5 + 3.66 of the
        /// pitch's middle X; TopHalf selects the Y = WorldDims.Y end. Points exactly on an edge are
        /// excluded.
        /// </summary>
        public bool IsInBox(Vector3 Pos, bool TopHalf)
        {
            if (TopHalf)
            {
                if (Pos.Y > Game.PitchRend.WorldDims.Y - 16.5f &&
                    Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - 3.66f &&
                    Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + 3.66f)
                {
                    return true;
                }
            }
            else
            {
                if (Pos.Y < 16.5f &&
                    Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - 3.66f &&
                    Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + 3.66f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// By-reference version of the test above.
        /// </summary>
        public bool IsInBox(ref Vector3 Pos, bool TopHalf)
        {
            if (TopHalf)
            {
                if (Pos.Y > Game.PitchRend.WorldDims.Y - 16.5f &&
                    Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - 3.66f &&
                    Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + 3.66f)
                {
                    return true;
                }
            }
            else
            {
                if (Pos.Y < 16.5f &&
                    Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - 3.66f &&
                    Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + 3.66f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides how many players of the fouling team stand in the wall for a free kick at
        /// mSetPiecePosn: more when the kick is close and straight on. It then fills that team's
        /// mPlayersInWall from near the end of its mPlayers list.
        /// </summary>
        void CreateWall(Player Fouler)
        {
            int NumWall = 6;

            if (Fouler.mOurTeam.mPlayers.Count < 7)
            {
                NumWall = Fouler.mOurTeam.mPlayers.Count - 2;
            }

            float DistFromGoal;
            Vector3 ToGoalDir;

            ToGoalDir = new Vector3();
            // Direction and distance from the fouling team's own goal to the kick.
            ToGoalDir = Game.GameMan.mSetPiecePosn - Fouler.mOurTeam.mOurGoal;
            DistFromGoal = ToGoalDir.Length();
            ToGoalDir.Normalize();

            Vector3 Vertical = new Vector3(0.0f, 1.0f, 0.0f);
            // Absolute Y of the unit direction: 1 when the kick is straight in front of goal,
            // close to 0 out wide.
            float CosAngle = Math.Abs(Vector3.Dot(Vertical, ToGoalDir));

            // Beyond 35 there is no wall. Closer in, the count is 2 + 4 × cos × 15 / distance,
            // truncated and capped at 6. Straight on at 20 that is 2 + 3 = 5; straight on at 15 or
            // closer it reaches 6; at 30 with cos 0.5 it is 2 + 1 = 3.
            if (DistFromGoal > 35.0f)
            {
                NumWall = 0;
            }
            else
            {
                NumWall = (int)(2.0f + 4.0f * (CosAngle * 15.0f / DistFromGoal));
                if (NumWall > 6)
                {
                    NumWall = 6;
                }
            }

            // Never more than two fewer than the players on the pitch, so with 5 players left at
            // most 3 join the wall.
            if (NumWall > Fouler.mOurTeam.mPlayers.Count - 2)
            {
                NumWall = Fouler.mOurTeam.mPlayers.Count - 2;
            }

            // Players are taken backwards from the second-to-last entry. Since at most Count − 2
            // are taken, neither the last nor the first player in mPlayers is ever put in the
            // wall.
            int start = Fouler.mOurTeam.mPlayers.Count - 2;

            Fouler.mOurTeam.mPlayersInWall.Clear();
            // The fouled side's wall list is cleared as well, so only the defending team has a
            // wall.
            Fouler.mOpposition.mPlayersInWall.Clear();

            for (int i = 0; i < NumWall; i++)
            {
                Fouler.mOurTeam.mPlayersInWall.Add(Fouler.mOurTeam.mPlayers[start]);
                start--;
            }

            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer)
            {
                Game.GameMan.GameNet.SendWallInfo(Fouler.mOurTeam);
            }
        }

        /// <summary>
        /// On easy difficulty a human-controlled fouler (mPlayerControlled not -1) cannot be given
        /// a straight red.
        /// </summary>
        bool CanIGiveAStraightRed(Player Fouler)
        {
            if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy &&
                Fouler.mPlayerControlled != -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Value compared with RefRandom draws in CheckForFreeKick. It is the officials' base
        /// severity, lowered by mRefHomeBias for home foulers and raised by it for away foulers,
        /// plus 0.2 when the fouled player is a goalkeeper, and minus 0.1 for a human fouler on
        /// easy. For example, severity 0.4 and bias 0.05 with a home fouler on a keeper gives 0.4 −
        /// 0.05 + 0.2 = 0.55.
        /// </summary>
        float GetRefSeverity(Player Fouler, Player Fouled)
        {
            float Extra = 0.0f;

            // Fouls on goalkeepers raise every draw made against this value: whistle, card and
            // straight red.
            if (Fouled.mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                Extra = 0.2f;
            }

            if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy &&
                Fouler.mPlayerControlled != -1)
            {
                if (Fouler.mHome)
                {
                    return Game.GameMan.mOfficials.mRefSeverity - Game.GameMan.mOfficials.mRefHomeBias - 0.1f + Extra;
                }
                else
                {
                    return Game.GameMan.mOfficials.mRefSeverity + Game.GameMan.mOfficials.mRefHomeBias - 0.1f + Extra;
                }
            }

            if (Fouler.mHome)
            {
                return Game.GameMan.mOfficials.mRefSeverity - Game.GameMan.mOfficials.mRefHomeBias + Extra;
            }
            else
            {
                return Game.GameMan.mOfficials.mRefSeverity + Game.GameMan.mOfficials.mRefHomeBias + Extra;
            }
        }

        /// <summary>
        /// Decides whether contact from Fouler on Fouled is a foul and, if so, sets up the free
        /// kick or penalty, the card and the wall. It acts only while the ball is live or in a
        /// keeper's hands, and only on the server or in a local game.
        /// </summary>
        public void CheckForFreeKick(Player Fouler, Player Fouled)
        {
            if (NetworkGame && !(GameNet.IAmServer))
            {
                return;
            }

            if (Game.GameMan.GameState == eGameState.InPlay ||
                Game.GameMan.GameState == eGameState.InHomeGoaliesHands ||
                Game.GameMan.GameState == eGameState.InAwayGoaliesHands)
            {

                // Contacts involving officials are never fouls.
                if (Fouler.mRole == Formation.ePlayerRoles.Referee ||
                    Fouled.mRole == Formation.ePlayerRoles.Referee)
                {
                    return;
                }
                // Only contacts between opposing sides can be fouls; contact between team-mates is
                // ignored.
                if (Fouler.mHome != Fouled.mHome)
                {
                    // No foul is considered when the fouler was the last player to touch the ball.
                    if (Game.GameMan.MatchBall.LastTouchedBy == Fouler)
                    {
                        return;
                    }
                    // Every contact that gets this far counts as a foul for the statistics;
                    // NumFoulsGiven below counts only those the referee calls.
                    Fouler.mOurTeam.NumFouls++;
                    // The first RefRandom draw decides whether the referee calls the foul at all:
                    // with severity 0.36, about 36 % of fouls are given.
                    if (Game.GameMan.mOfficials.RefRandom.NextDouble() > GetRefSeverity(Fouler, Fouled))
                    {
                        return;
                    }
                    // Fouls off the pitch are counted but never given.
                    if (IsInPlay(Fouler.GetPos()))
                    {
                        Fouler.mOurTeam.NumFoulsGiven++;

                        Game.GameMan.GameState = eGameState.DelayBeforeSetPiece;
                        GameStateChangeTimer = 500;
                        // The kick is taken where the fouler stood.
                        mSetPiecePosn = Fouler.GetPos();
                        Game.GameMan.MatchBall.mSetPieceAngVel = Vector3.Zero;
                        if (Fouler.mHome)
                        {
                            // Inside the box at the end the fouled player attacks, the spot moves
                            // to 11 from that goal line, in the middle of the pitch, and the set
                            // piece becomes a penalty.
                            if (IsInBox(mSetPiecePosn, Fouled.mShootingUp))
                            {
                                Game.GameMan.mSetPiece = eGameState.AwayPenalty;
                                mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
                                if (Fouled.mShootingUp)
                                {
                                    mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 11.0f;
                                }
                                else
                                {
                                    mSetPiecePosn.Y = 11.0f;
                                }
                            }
                            else
                            {
                                Game.GameMan.mSetPiece = eGameState.AwayDirectFreeKick;
                            }
                        }
                        else
                        {
                            if (IsInBox(mSetPiecePosn, Fouled.mShootingUp))
                            {
                                Game.GameMan.mSetPiece = eGameState.HomePenalty;
                                mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
                                if (Fouled.mShootingUp)
                                {
                                    mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 11.0f;
                                }
                                else
                                {
                                    mSetPiecePosn.Y = 11.0f;
                                }
                            }
                            else
                            {
                                Game.GameMan.mSetPiece = eGameState.HomeDirectFreeKick;
                            }
                        }

                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;

                        // The default kick direction aims at a point 10 in front of the goal the
                        // fouled side attacks. A penalty spot 11 out sits 1 behind that point, so
                        // a penalty is aimed straight along Y.
                        Vector3 PosMiddleOfGoal = new Vector3(Game.PitchRend.WorldDims.X*0.5f,10.0f, 0.0f);
                        if (Fouled.mShootingUp)
                        {
                            PosMiddleOfGoal.Y = Game.PitchRend.WorldDims.Y - 10.0f;
                        }
                        PosMiddleOfGoal -= mSetPiecePosn;
                        PosMiddleOfGoal.Normalize();

                        ChooseNewSetPieceController();
                        Game.GameMan.MatchBall.mSetPieceVel.Z = DefaultFreeKickVel.Z;
                        Game.GameMan.MatchBall.mSetPieceVel.X = PosMiddleOfGoal.X * DefaultFreeKickVel.Y;
                        Game.GameMan.MatchBall.mSetPieceVel.Y = PosMiddleOfGoal.Y * DefaultFreeKickVel.Y;

                        if (Game.AudioEnabled)
                        {
                            WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                            WhistleCue.Apply3D(Game.mAudioListener, mOfficials.mOfficials[0].mAudioEmitter);
                            WhistleCue.Play();
                        }

                        // A second draw against the same severity decides whether a card is shown.
                        // The delay then leads to WaitingForCard, and the officials keep the real
                        // set piece to resume after the card.
                        if (Game.GameMan.mOfficials.RefRandom.NextDouble() < GetRefSeverity(Fouler, Fouled))
                        {
                            mOfficials.mStateAfterCard = Game.GameMan.mSetPiece;
                            Game.GameMan.mSetPiece = eGameState.WaitingForCard;
                            mOfficials.mPlayerToBeCarded = Fouler;
                            // A third draw gives a straight red with a chance of half the square
                            // root of severity, 0.3 at severity 0.36, unless CanIGiveAStraightRed
                            // forbids it. Otherwise the fouler gets a first yellow, or a second
                            // yellow that counts as a red.
                            if (Game.GameMan.mOfficials.RefRandom.NextDouble() <
                                Math.Sqrt(GetRefSeverity(Fouler, Fouled))*0.5f &&
                                CanIGiveAStraightRed(Fouler))
                            {
                                mOfficials.mCard = Officials.CardToGive.eRed;
                                Fouler.mOurTeam.NumReds++;
                            }
                            else
                            {
                                if (Fouler.mOnAYellow)
                                {
                                    mOfficials.mCard = Officials.CardToGive.eSecondYellow;
                                    Fouler.mOurTeam.NumReds++;
                                }
                                else
                                {
                                    mOfficials.mCard = Officials.CardToGive.eFirstYellow;
                                    Fouler.mOnAYellow = true;
                                    Fouler.mOurTeam.NumYellows++;
                                }
                            }

                            // If we are the server, and we have a networked game, then send a message
                            if(Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer)
                            {
                                Game.GameMan.GameNet.SendToBeCardedMessage(Fouler);
                            }
                        }

                        // The wall is built after mSetPiecePosn is final, because its size depends
                        // on the kick's distance and angle.
                        CreateWall(Fouler);
                        if (NetworkGame && GameNet.IAmServer)
                        {
                            GameNet.SendSetPieceInfo(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves contact between two players closer than √0.7 ≈ 0.84 apart. A slide tackle decks
        /// the other player and may give a foul; two slide tackles deck both players. Otherwise the
        /// two are pushed apart according to weight and speed, and players already decked only get
        /// the bump timer.
        /// </summary>
        public void CheckAndResolveCollision(Player Checker, Player Checked)
        {
            Vector3 connect = Checked.GetPos() - Checker.GetPos();
            // Players on the same spot get an arbitrary diagonal direction so the push below has
            // something to normalise. Its squared length of 0.02 keeps them inside the contact
            // range.
            if (connect.LengthSquared() < 0.001f)
            {
                connect.X = 0.1f;
                connect.Y = 0.1f;
                connect.Z = 0.0f;
            }
            // dist is a squared distance, compared with LengthSquared.
            float dist=0.7f;
            if (connect.LengthSquared() < dist)
            {
                // Each player gets a bump timer of 500 × the other's power / their own control.
                // This is set on every contact in range, even when a player is decked.
                Checker.mBumpedTimer = 500.0f * Checked.Info.mPower / Checker.Info.mControl;
                Checked.mBumpedTimer = 500.0f * Checker.Info.mPower / Checked.Info.mControl;
                if (Checker.mState != Player.PlayerState.eDecked)
                {
                    if (Checked.mState != Player.PlayerState.eDecked)
                    {
                        if (Checker.mState == Player.PlayerState.eSlideTackling &&
                            Checked.mState == Player.PlayerState.eSlideTackling)
                        {
                            // The checker's velocity is saved first because it changes on the next
                            // lines, so each player gains the other's original velocity.
                            Vector3 CheckerVel = Checker.mVel;
                            Checker.mState = Player.PlayerState.eDecked;
                            Checker.mStateChangeTimer = Player.DeckedRecoverTime;
                            Checker.mVel += Checked.mVel;
                            Checked.mState = Player.PlayerState.eDecked;
                            Checked.mStateChangeTimer = Player.DeckedRecoverTime;
                            Checked.mVel += CheckerVel;
                            Game.GameMan.mCrowd.PlayerDecked(true);
                            Game.GameMan.mCrowd.PlayerDecked(false);
                            if (Checked.mPlayerControlled >= 0)
                            {
                                // Low rumble starts at 1.5 plus the cube of the other player's
                                // power. Update caps it at 1 when sending it to the pad and drains
                                // it at 4 per second, so a value of 1.5 holds full strength for
                                // 0.125 s.
                                Game.GameMan.ControllerLoRumbleValueArray[Checked.mPlayerControlled] = 1.5f + Checker.Info.mPower * Checker.Info.mPower * Checker.Info.mPower;
                                Game.GameMan.ControllerRumbleValueArray[Checked.mPlayerControlled] = 1.0f;
                            }
                            if (Checker.mPlayerControlled >= 0)
                            {
                                Game.GameMan.ControllerLoRumbleValueArray[Checker.mPlayerControlled] = 1.5f + Checked.Info.mPower * Checked.Info.mPower * Checked.Info.mPower;
                                Game.GameMan.ControllerRumbleValueArray[Checker.mPlayerControlled] = 1.0f;
                            }
                        }
                        else
                        {
                            // Only the slide tackler can be charged: the decked player gains the
                            // tackler's velocity, and CheckForFreeKick is called with the tackler
                            // as fouler.
                            if (Checker.mState == Player.PlayerState.eSlideTackling)
                            {
                                Checked.mState = Player.PlayerState.eDecked;
                                Checked.mStateChangeTimer = Player.DeckedRecoverTime;
                                Checked.mVel += Checker.mVel;
                                CheckForFreeKick(Checker, Checked);
                                Game.GameMan.mCrowd.PlayerDecked(Checked.mHome);
                                if (Checked.mPlayerControlled >= 0)
                                {
                                    Game.GameMan.ControllerLoRumbleValueArray[Checked.mPlayerControlled] = 1.5f + Checker.Info.mPower * Checker.Info.mPower * Checker.Info.mPower;
                                    Game.GameMan.ControllerRumbleValueArray[Checked.mPlayerControlled] = 1.0f;
                                }
                                if (Checker.mPlayerControlled >= 0)
                                {
                                    Game.GameMan.ControllerRumbleValueArray[Checker.mPlayerControlled] = 1.0f;
                                }
                            }
                            else
                            {
                                if (Checked.mState == Player.PlayerState.eSlideTackling)
                                {
                                    Checker.mState = Player.PlayerState.eDecked;
                                    Checker.mStateChangeTimer = Player.DeckedRecoverTime;
                                    Checker.mVel += Checked.mVel;
                                    Game.GameMan.mCrowd.PlayerDecked(Checker.mHome);
                                    CheckForFreeKick(Checked, Checker);
                                    if (Checker.mPlayerControlled >= 0)
                                    {
                                        Game.GameMan.ControllerLoRumbleValueArray[Checker.mPlayerControlled] = 1.5f + Checked.Info.mPower * Checked.Info.mPower * Checked.Info.mPower;
                                        Game.GameMan.ControllerRumbleValueArray[Checker.mPlayerControlled] = 1.0f;
                                    }
                                    if (Checked.mPlayerControlled >= 0)
                                    {
                                        Game.GameMan.ControllerRumbleValueArray[Checked.mPlayerControlled] = 1.0f;
                                    }
                                }
                                else
                                {
                                    // Overlap turned into a push distance and raised by 20 %: at
                                    // 0.6 apart that is (0.837 − 0.6) × 1.2 ≈ 0.28.
                                    float push = (float)Math.Sqrt(dist) - connect.Length();
                                    connect.Normalize();
                                    push *= 1.2f;
                                    Vector3 checkedfacing = Checked.mTargetPos - Checked.GetPos();
                                    Vector3 checkerfacing = Checker.mTargetPos - Checker.GetPos();

                                    // Offset positions are reset only when both players are within
                                    // 2 of their target positions (squared 4).
                                    if (checkedfacing.LengthSquared() < 4.0f &&
                                        checkerfacing.LengthSquared() < 4.0f)
                                    {
                                        Checker.ResetOffsetPosition();
                                        Checked.ResetOffsetPosition();
                                    }

                                    // Scale is the share of the push taken by Checker, and Checked
                                    // takes the rest. The heavier Checked is, the more Checker
                                    // gives way; equal weights split the push 0.5 each.
                                    float Scale = Checked.Info.mWeight / (Checked.Info.mWeight + Checker.Info.mWeight);

                                    // On easy difficulty each shift of 0.2 makes the
                                    // human-controlled player move less, whether that player is
                                    // Checked or Checker.
                                    if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
                                    {
                                        if (Checked.mPlayerControlled != -1)
                                        {
                                            Scale += 0.2f;
                                        }
                                        if (Checker.mPlayerControlled != -1)
                                        {
                                            Scale -= 0.2f;
                                        }
                                    }

                                    float SpeedChecker = Checker.mVel.Length();
                                    float SpeedChecked = Checked.mVel.Length();

                                    // The faster player gives way less. A Checker moving at 6
                                    // against a standing Checked lowers Scale by 6 / 3 × 0.2 =
                                    // 0.4, so from 0.5 the Checker moves 0.1 of the push and
                                    // Checked moves 0.9.
                                    if (SpeedChecker > SpeedChecked)
                                    {
                                        Scale -= (SpeedChecker / (SpeedChecked + 3.0f)) * 0.2f;
                                    }
                                    else
                                    {
                                        Scale += (SpeedChecked / (SpeedChecker + 3.0f)) * 0.2f;
                                    }

                                    // Clamped to 0..1 so neither player is pulled toward the
                                    // other.
                                    if (Scale < 0.0f)
                                    {
                                        Scale = 0.0f;
                                    }
                                    else
                                    {
                                        if (Scale > 1.0f)
                                        {
                                            Scale = 1.0f;
                                        }
                                    }

                                    // Positions are written straight into the translation row of
                                    // each player's location matrix, moving the players apart
                                    // along the line between them.
                                    Checked.mLocation.M41 += push * (1.0f - Scale) * connect.X;
                                    Checked.mLocation.M42 += push * (1.0f - Scale) * connect.Y;
                                    Checked.mLocation.M43 += push * (1.0f - Scale) * connect.Z;
                                    Checker.mLocation.M41 -= push * Scale * connect.X;
                                    Checker.mLocation.M42 -= push * Scale * connect.Y;
                                    Checker.mLocation.M43 -= push * Scale * connect.Z;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs all player-player contact checks each frame, then takes red-carded players off and
        /// walks them to the tunnel.
        /// </summary>
        public void CheckForPlayerCollisions()
        {
            bool Behind;
            foreach (Player A in HomeTeam.mPlayers)
            {
                // Behind turns true at A's own entry, so each home pair is checked once, with the
                // earlier player as Checker.
                Behind = false;
                foreach (Player B in HomeTeam.mPlayers)
                {
                    if (B == A)
                    {
                        Behind = true;
                    }
                    else
                    {
                        if (Behind)
                        {
                            CheckAndResolveCollision(A, B);
                        }
                    }
                }
                // Every home player is checked against every away player and every official; away
                // players are checked against officials below. Officials are not checked against
                // each other.
                foreach (Player B in AwayTeam.mPlayers)
                {
                    CheckAndResolveCollision(A, B);
                }
                foreach (Player B in mOfficials.mOfficials)
                {
                    CheckAndResolveCollision(A, B);
                }
            }
            foreach (Player A in AwayTeam.mPlayers)
            {
                Behind = false;
                foreach (Player B in AwayTeam.mPlayers)
                {
                    if (B == A)
                    {
                        Behind = true;
                    }
                    else
                    {
                        if (Behind)
                        {
                            CheckAndResolveCollision(A, B);
                        }
                    }
                }
                foreach (Player B in mOfficials.mOfficials)
                {
                    CheckAndResolveCollision(A, B);
                }
            }

            // At most one red-carded player per team leaves per call, the last such player in the
            // list; any other is removed on a later frame.
            Player toremove = null;
            foreach (Player A in HomeTeam.mPlayers)
            {
                if (A.mRedCard > 0)
                {
                    toremove = A;
                }
            }
            if (toremove != null)
            {
                // For a human-controlled player, CheckForPlayerChange is called with that
                // controller before the player is taken out of mPlayers.
                if (toremove.mPlayerControlled != -1)
                {
                    HomeTeam.CheckForPlayerChange(true, toremove.mPlayerControlled);
                }
                mPlayersRunningOff.Add(toremove);
                HomeTeam.mPlayers.Remove(toremove);
            }
            toremove = null;
            foreach (Player A in AwayTeam.mPlayers)
            {
                if (A.mRedCard > 0)
                {
                    toremove = A;
                }
            }
            if (toremove != null)
            {
                if (toremove.mPlayerControlled != -1)
                {
                    AwayTeam.CheckForPlayerChange(true, toremove.mPlayerControlled);
                }
                mPlayersRunningOff.Add(toremove);
                AwayTeam.mPlayers.Remove(toremove);
            }
            // Players running off lose human control, head for the tunnel and keep updating until
            // they are within 1 of it.
            foreach (Player A in mPlayersRunningOff)
            {
                A.mPlayerControlled = -1;
                A.mTargetPos = Game.PitchRend.GetTunnelPos();
                A.Update();
                Vector3 diff = A.mTargetPos - A.GetPos();
                if (diff.LengthSquared() < 1.0f)
                {
                    mPlayersRunningOff.Remove(A);
                    // The break leaves the loop right after Remove, because continuing a foreach
                    // over a List changed inside it throws. As a result, at most one player
                    // reaches the tunnel per frame.
                    break;
                }
            }
        }

        /// <summary>
        /// Counts the connected pads in Game.CurrentPadState.
        /// </summary>
        public int NumPadsConnected()
        {
            int retval = 0;

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    retval++;
                }
            }

            return retval;
        }

        /// <summary>
        /// Silences every pad slot up to the length of CurrentPadState.
        /// </summary>
        public void StopRumble()
        {
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                GamePad.SetVibration((PlayerIndex)i, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// Callback run once, at the darkest point of a fade.
        /// </summary>
        public delegate void FadedOutFunc();

        /// <summary>
        /// Milliseconds left in the fade; positive while fading.
        /// </summary>
        float fadetimer;
        /// <summary>
        /// Half the fade length. The callback fires, and the overlay is fully opaque, when
        /// fadetimer passes it.
        /// </summary>
        float darkestpoint;
        FadedOutFunc mFadeFunc;

        /// <summary>
        /// Starts a fade of FadeTime ms that darkens fully by the midpoint, calls FnToCall there,
        /// and then lightens again. A request made while a fade is running is ignored, so its
        /// callback never runs.
        /// </summary>
        public void TriggerFade(float FadeTime, FadedOutFunc FnToCall)
        {
            if (fadetimer > 0.0f)
            {
                return;
            }

            fadetimer = FadeTime;
            darkestpoint = FadeTime * 0.5f;
            mFadeFunc = FnToCall;
        }

        private void UpdateFade()
        {
            if (fadetimer > 0.0f)
            {
                float lasttimer = fadetimer;
                fadetimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                // Fires only on the frame in which the timer crosses the midpoint, so the callback
                // runs once whatever the frame times are.
                if (fadetimer <= darkestpoint && lasttimer > darkestpoint)
                {
                    mFadeFunc();
                }
            }
        }

        /// <summary>
        /// Draws the fade as a full-screen dark grey overlay. Opacity climbs from 0 to 1 over the
        /// first half and falls back over the second, and is squared. With FadeTime 1000, at 750 ms
        /// left it is 0.5² = 0.25, giving alpha 63.
        /// </summary>
        public void RenderFade()
        {
            if (fadetimer > 0.0f)
            {
                float thisfade = 1.0f;
                if (fadetimer < darkestpoint)
                {
                    thisfade = fadetimer / darkestpoint;
                }
                else
                {
                    thisfade = 1.0f - (fadetimer - darkestpoint) / darkestpoint;
                }
                thisfade *= thisfade;

                Game.MenuMan.FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                Rectangle rect = new Rectangle(0, 0, (int)Game.MenuMan.GetRenderWidth(), (int)Game.MenuMan.GetRenderHeight());
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mWhite, rect, null, new Color(64, 64, 64, (int)(thisfade * 255.0f)), 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.FlipVertically, 0.0f);


                Game.MenuMan.FontSpriteBatch.End();
            }
        }

        /// <summary>
        /// True while any sent-off player is still walking to the tunnel.
        /// </summary>
        public bool IsSubstitutionBeingMade()
        {
            if (mPlayersRunningOff.Count>0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Per-frame entry. Does nothing until loading completes, then runs PostLoadInit once. Each
        /// frame it updates the crowd and network, and pauses a local match while a menu is shown.
        /// Otherwise it advances the fade and, if a match is active, runs the clock, moving
        /// objects, collisions, rumble, state timer, net bounces, per-state rules and the stand
        /// bounce, then updates the network again.
        /// </summary>
        public void Update()
        {
            if (!PostLoadInited)
            {
                if (LoadingCompleted)
                {
                    PostLoadInit();
                    PostLoadInited = true;                
                }
                else
                {
                    return;
                }
            }

            mCrowd.Update();

            if (NetworkGame)
            {
                GameNet.UpdateNetworkGame();
            }

            // If there is a menu screen up, and we're not in a network game, don't do anything!
            if (!Game.MenuMan.CurrentScreen.IsHidden && !NetworkGame)
            {
                // Pads are silenced while paused, so a rumble does not carry on behind the menu.
                if (Game.GameSettings.RumbleOn)
                {
                    StopRumble();
                }
                return;
            }

            UpdateFade();

            if (GameActive)
            {
                // The clock and possession time run only while the ball is live or held by a
                // keeper, so stoppages do not use up the half.
                if (Game.GameMan.GameState == eGameState.InPlay ||
                    Game.GameMan.GameState == eGameState.InAwayGoaliesHands ||
                    Game.GameMan.GameState == eGameState.InHomeGoaliesHands)
                {
                    GameClockMS += Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;

                    if (Game.GameMan.MatchBall.LastTouchedBy != null)
                    {
                        // Possession time is credited to the team of whoever touched the ball
                        // last.
                        Game.GameMan.MatchBall.LastTouchedBy.mOurTeam.TimeOfPossesion += Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                    }
                }

                MatchBall.Update();
                
                mOfficials.Update();
                HomeTeam.Update();
                AwayTeam.Update();
                // Player collisions follow the team updates, so they act on this frame's
                // positions; they may also call CheckForFreeKick.
                CheckForPlayerCollisions();

                if (Game.GameSettings.RumbleOn)
                {
                    for (int i = 0; i < Game.CurrentPadState.Length; i++)
                    {
                        // In a network game pad slot i follows AllGamers[i]. Only local gamers get
                        // vibration, matched by gamertag to their own PlayerIndex.
                        if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.NetSession != null && i < Game.GameMan.GameNet.NetSession.AllGamers.Count)
                        {
                            if (Game.GameMan.GameNet.NetSession.AllGamers[i].IsLocal)
                            {
                                foreach (LocalNetworkGamer localGamer in Game.GameMan.GameNet.NetSession.LocalGamers)
                                {
                                    if (localGamer.Gamertag == Game.GameMan.GameNet.NetSession.AllGamers[i].Gamertag)
                                    {
                                        GamePad.SetVibration(localGamer.SignedInGamer.PlayerIndex, Math.Min(ControllerLoRumbleValueArray[i], 1.0f), Math.Min(ControllerRumbleValueArray[i], 1.0f));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Otherwise slot i drives PlayerIndex i − 1, so slot 0 never vibrates
                            // a pad.
                            if (i > 0)
                            {
                                GamePad.SetVibration((PlayerIndex)(i - 1), Math.Min(ControllerLoRumbleValueArray[i], 1.0f), Math.Min(ControllerRumbleValueArray[i], 1.0f));
                            }
                        }

                        // The right-motor value drains at 2 per second and the left at 4 per
                        // second, both stopping at 0: a hit at 1.0 on the right motor fades out in
                        // half a second.
                        if (ControllerRumbleValueArray[i] > 0.0f)
                        {
                            ControllerRumbleValueArray[i] -=
                                (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 2.0f;
                            if (ControllerRumbleValueArray[i] < 0.0f)
                            {
                                ControllerRumbleValueArray[i] = 0.0f;
                            }
                        }
                        if (ControllerLoRumbleValueArray[i] > 0.0f)
                        {
                            ControllerLoRumbleValueArray[i] -=
                                (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 4.0f;
                            if (ControllerLoRumbleValueArray[i] < 0.0f)
                            {
                                ControllerLoRumbleValueArray[i] = 0.0f;
                            }
                        }
                    }
                }


                // Counts down in whole milliseconds. On reaching zero, TimedGameStateChange runs
                // once and the timer is pinned at 0, so it does not fire again until something
                // sets it.
                if (GameStateChangeTimer > 0)
                {
                    GameStateChangeTimer -= (int)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                    if (GameStateChangeTimer <= 0)
                    {
                        TimedGameStateChange();
                        GameStateChangeTimer = 0;
                    }
                }

                int NumIts;
                // Up to five passes, so a ball that bounces off one part of a goal into another in
                // the same frame is resolved. The loop stops at the first pass with no contact.
                for (NumIts = 0; NumIts < 5;NumIts++ )
                {
                    if (!CheckForNetCollision())
                    {
                        break;
                    }
                }

                switch (Game.GameMan.GameState)
                {
                    // CheckForOutOfPlay runs only while the ball is live or a shoot-out kick is in
                    // flight.
                    case eGameState.InPlay:
                    case eGameState.InHomeGoaliesHands:
                    case eGameState.InAwayGoaliesHands:
                    case eGameState.HomePenaltyShootOutKickTaken:
                    case eGameState.AwayPenaltyShootOutKickTaken:
                        {
                            CheckForOutOfPlay();
                            break;
                        }
                    // During a kick-off the ball is held still on the spot every frame until the
                    // kick changes the state.
                    case eGameState.HomeKickOff:
                    case eGameState.AwayKickOff:
                        {
                            MatchBall.mPos.X = mSetPiecePosn.X;
                            MatchBall.mPos.Y = mSetPiecePosn.Y;
                            MatchBall.mPos.Z = 0.0f;
                            MatchBall.mPrevPos = MatchBall.mPos;
                            MatchBall.mVel = Vector3.Zero;
                            break;
                        }
                    case eGameState.HomeThrowThrown:
                    case eGameState.AwayThrowThrown:
                        {
                            // A thrown ball that comes inside the pitch restarts play.
                            if (IsInPlay(ref Game.GameMan.MatchBall.mPos))
                            {
                                Game.GameMan.GameState = eGameState.InPlay;
                                break;
                            }
                            else
                            {
                                // A throw that stays outside and slows below 3 goes to the other
                                // team from the same spot, with a whistle.
                                if (Game.GameMan.MatchBall.mVel.LengthSquared() < (3.0f * 3.0f))
                                {
                                    if (GameState == eGameState.HomeThrowThrown)
                                    {
                                        AwayTeam.ChooseNewSetPieceController();
                                        Game.GameMan.GameState = eGameState.AwayThrow;
                                    }
                                    else
                                    {
                                        HomeTeam.ChooseNewSetPieceController();
                                        Game.GameMan.GameState = eGameState.HomeThrow;
                                    }
                                    Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                                    Game.GameMan.MatchBall.mPos = Game.GameMan.mSetPiecePosn;
                                    Game.GameMan.MatchBall.mPrevPos = Game.GameMan.MatchBall.mPos;
                                    Game.GameMan.MatchBall.mVel = Vector3.Zero;
                                    Game.GameMan.MatchBall.mAngVel = Vector3.Zero;
                                    if (Game.AudioEnabled)
                                    {
                                        WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                                        WhistleCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                                        WhistleCue.Play();
                                    }
                                }
                            }
                            break;
                        }
                    // These states leave the ball to its own update: delays, cards, throws not yet
                    // taken, celebrations and full time.
                    case eGameState.DelayBeforeSetPiece:
                    case eGameState.WaitingForCard:
                    case eGameState.HomeThrow:
                    case eGameState.AwayThrow:
                    case eGameState.HomeCelebration:
                    case eGameState.AwayCelebration:
                    case eGameState.FullTime:
                        {
                            break;
                        }
                    // All other set pieces hold the ball still on mSetPiecePosn until taken. These
                    // include free kicks, corners, goal kicks, penalties, shoot-out kicks waiting
                    // to be taken, and half time.
                    default:
                        {
                            MatchBall.mPos.X = mSetPiecePosn.X;
                            MatchBall.mPos.Y = mSetPiecePosn.Y;
                            MatchBall.mPos.Z = 0.0f;
                            MatchBall.mPrevPos = MatchBall.mPos;
                            MatchBall.mVel = Vector3.Zero;
                            MatchBall.mAngVel = Vector3.Zero;
                            break;
                        }
                }

                // Stands bounce the ball after all other movement, so it cannot leave the stadium
                // this frame.
                CheckForStadiumCollision();

                if (NetworkGame)
                {
                    GameNet.UpdateNetworkGame();
                }
            }
        }

        /// <summary>
        /// Bounces the ball off the four stands in the home team's definition. Each stand's
        /// adoffset is how far behind its line it stands, in the order: low Y end, high Y end, high
        /// X side, low X side. A crossing reverses that velocity component and restores the
        /// previous coordinate.
        /// </summary>
        void CheckForStadiumCollision()
        {
            PitchRenderer.StandDefinition[] Stands = Game.GameMan.HomeTeam.TeamDefinition.StandDefs;
            if (MatchBall.mPos.Y < -Stands[0].adoffset)
            {
                MatchBall.mVel.Y = -MatchBall.mVel.Y;
                MatchBall.mPos.Y = MatchBall.mPrevPos.Y;
            }
            if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y + Stands[1].adoffset)
            {
                MatchBall.mVel.Y = -MatchBall.mVel.Y;
                MatchBall.mPos.Y = MatchBall.mPrevPos.Y;
            }
            if (MatchBall.mPos.X > Game.PitchRend.WorldDims.X + Stands[2].adoffset)
            {
                MatchBall.mVel.X = -MatchBall.mVel.X;
                MatchBall.mPos.X = MatchBall.mPrevPos.X;
            }
            if (MatchBall.mPos.X < -Stands[3].adoffset)
            {
                MatchBall.mVel.X = -MatchBall.mVel.X;
                MatchBall.mPos.X = MatchBall.mPrevPos.X;
            }
        }

        /// <summary>
        /// Resolves one pass of ball contact with both goals: four posts and two crossbars, then
        /// each goal's two side nets, back net and roof. Post and bar hits redirect the ball; net
        /// hits reverse one velocity component and keep 70 % of it. It plays the matching sound and
        /// returns true if anything was hit, which makes Update run another pass.
        /// </summary>
        bool CheckForNetCollision()
        {
            int PostHit = 0;

            // Post centres sit 3.66 + 0.06 on either side of the pitch's middle X, first on the
            // far goal line.
            Vector3 TopLeft = new Vector3(Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f, Game.PitchRend.WorldDims.Y, 0.0f);
            Vector3 TopRight = new Vector3(Game.PitchRend.WorldDims.X * 0.5f + 3.66f + 0.06f, Game.PitchRend.WorldDims.Y, 0.0f);

            // |= gathers hits from all posts. Several can hit in one pass, each working on the
            // ball as the one before left it.
            PostHit |= CheckForCollisionWithPost(TopLeft);
            PostHit |= CheckForCollisionWithPost(TopRight);

            TopLeft.Y = 0.0f;
            TopRight.Y = 0.0f;

            PostHit |= CheckForCollisionWithPost(TopLeft);
            PostHit |= CheckForCollisionWithPost(TopRight);

            // Crossbars start at the left post at height 2.5, and the bar test covers the span to
            // the right post.
            TopLeft = new Vector3(Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f, Game.PitchRend.WorldDims.Y, 2.5f);            
            PostHit |= CheckForCollisionWithBar(TopLeft);
            TopLeft.Y = 0.0f;
            PostHit |= CheckForCollisionWithBar(TopLeft);

            int RetVal = PostHit;

            if (PostHit > 0)
            {
                Game.GameMan.MatchBall.LastKickedByControllerIndex = -1;
                PostCue = Game.GameSoundBank.GetCue("HitPost");
                
                // The near-miss reaction goes to the team attacking that goal. With home shooting
                // up, the far end (Y above half) is home's target, so NearMiss(true) is called
                // there. It is reported only in open play.
                if (Game.GameMan.HomeTeam.mShootingUp)
                {
                    if (Game.GameMan.MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f)
                    {
                        if(Game.GameMan.GameState == eGameState.InPlay)
                        {
                            Game.GameMan.mCrowd.NearMiss(true);
                        }
                        PostCue.Apply3D(Game.mAudioListener, mGoalAudioEmitters[1]);
                    }
                    else
                    {
                        if (Game.GameMan.GameState == eGameState.InPlay)
                        {
                            Game.GameMan.mCrowd.NearMiss(false);
                        }
                        PostCue.Apply3D(Game.mAudioListener, mGoalAudioEmitters[0]);
                    }
                }
                else
                {
                    if (Game.GameMan.MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f)
                    {
                        PostCue.Apply3D(Game.mAudioListener, mGoalAudioEmitters[1]);
                        if (Game.GameMan.GameState == eGameState.InPlay)
                        {
                            Game.GameMan.mCrowd.NearMiss(false);
                        }
                    }
                    else
                    {
                        PostCue.Apply3D(Game.mAudioListener, mGoalAudioEmitters[0]);
                        if (Game.GameMan.GameState == eGameState.InPlay)
                        {
                            Game.GameMan.mCrowd.NearMiss(true);
                        }
                    }
                }
                if (Game.AudioEnabled)
                {
                    PostCue.Play();
                }
            }

            // Side nets are the vertical planes through each post's X. A crossing below 2.5 and
            // within 2 behind either goal line bounces the ball back with 70 % of its X speed.
            float GoalTestPos = Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f;

            if ((MatchBall.mPrevPos.X < GoalTestPos && MatchBall.mPos.X > GoalTestPos) ||
                (MatchBall.mPrevPos.X > GoalTestPos && MatchBall.mPos.X < GoalTestPos))
            {
                Vector3 MoveLine = MatchBall.mPos - MatchBall.mPrevPos;
                float TimeLineIntersects = Math.Abs((GoalTestPos - MatchBall.mPrevPos.X) / MoveLine.X);
                Vector3 IntLine = MatchBall.mPrevPos + TimeLineIntersects * MoveLine;
                if (IntLine.Z < 2.5f)
                {
                    if (IntLine.Y < 0.0f && IntLine.Y > -2.0f ||
                        IntLine.Y > Game.PitchRend.WorldDims.Y && IntLine.Y < Game.PitchRend.WorldDims.Y + 2.0f)
                    {
                        // The position is rebuilt from the crossing point plus the rest of the
                        // frame's travel at the new velocity.
                        MatchBall.mVel.X = -0.7f * MatchBall.mVel.X;
                        MatchBall.mPos.X = IntLine.X + (1.0f - TimeLineIntersects) * MatchBall.mVel.X * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        MatchBall.mPos.Y = IntLine.Y + (1.0f - TimeLineIntersects) * MatchBall.mVel.Y * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        RetVal = 1;
                    }
                }
            }

            GoalTestPos = Game.PitchRend.WorldDims.X * 0.5f + 3.66f + 0.06f;

            if ((MatchBall.mPrevPos.X < GoalTestPos && MatchBall.mPos.X > GoalTestPos) ||
                (MatchBall.mPrevPos.X > GoalTestPos && MatchBall.mPos.X < GoalTestPos))
            {
                Vector3 MoveLine = MatchBall.mPos - MatchBall.mPrevPos;
                float TimeLineIntersects = Math.Abs((GoalTestPos - MatchBall.mPrevPos.X) / MoveLine.X);
                Vector3 IntLine = MatchBall.mPrevPos + TimeLineIntersects * MoveLine;
                if (IntLine.Z < 2.5f)
                {
                    if (IntLine.Y < 0.0f && IntLine.Y > -2.0f ||
                        IntLine.Y > Game.PitchRend.WorldDims.Y && IntLine.Y < Game.PitchRend.WorldDims.Y + 2.0f)
                    {
                        MatchBall.mVel.X = -0.7f * MatchBall.mVel.X;
                        MatchBall.mPos.X = IntLine.X + (1.0f - TimeLineIntersects) * MatchBall.mVel.X * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        MatchBall.mPos.Y = IntLine.Y + (1.0f - TimeLineIntersects) * MatchBall.mVel.Y * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        RetVal = 1;
                    }
                }
            }

            // Back nets: the planes 2 behind each goal line, limited to the goal's width and a
            // height of 2.5.
            GoalTestPos = Game.PitchRend.WorldDims.Y + 2.0f;

            if ((MatchBall.mPrevPos.Y < GoalTestPos && MatchBall.mPos.Y > GoalTestPos) ||
                (MatchBall.mPrevPos.Y > GoalTestPos && MatchBall.mPos.Y < GoalTestPos))
            {
                Vector3 MoveLine = MatchBall.mPos - MatchBall.mPrevPos;
                float TimeLineIntersects = Math.Abs((GoalTestPos - MatchBall.mPrevPos.Y) / MoveLine.Y);
                Vector3 IntLine = MatchBall.mPrevPos + TimeLineIntersects * MoveLine;
                if (IntLine.Z < 2.5f)
                {
                    if (IntLine.X < Game.PitchRend.WorldDims.X * 0.5f + 3.66f + 0.06f &&
                        IntLine.X > Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f)
                    {
                        MatchBall.mVel.Y = -0.7f * MatchBall.mVel.Y;
                        MatchBall.mPos.X = IntLine.X + (1.0f - TimeLineIntersects) * MatchBall.mVel.X * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        MatchBall.mPos.Y = IntLine.Y + (1.0f - TimeLineIntersects) * MatchBall.mVel.Y * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        RetVal = 1;
                    }
                }
            }

            GoalTestPos = -2.0f;

            if ((MatchBall.mPrevPos.Y < GoalTestPos && MatchBall.mPos.Y > GoalTestPos) ||
                (MatchBall.mPrevPos.Y > GoalTestPos && MatchBall.mPos.Y < GoalTestPos))
            {
                Vector3 MoveLine = MatchBall.mPos - MatchBall.mPrevPos;
                float TimeLineIntersects = Math.Abs((GoalTestPos - MatchBall.mPrevPos.Y) / MoveLine.Y);
                Vector3 IntLine = MatchBall.mPrevPos + TimeLineIntersects * MoveLine;
                if (IntLine.Z < 2.5f)
                {
                    if (IntLine.X < Game.PitchRend.WorldDims.X * 0.5f + 3.66f + 0.06f &&
                        IntLine.X > Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f)
                    {
                        MatchBall.mVel.Y = -0.7f * MatchBall.mVel.Y;
                        MatchBall.mPos.X = IntLine.X + (1.0f - TimeLineIntersects) * MatchBall.mVel.X * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        MatchBall.mPos.Y = IntLine.Y + (1.0f - TimeLineIntersects) * MatchBall.mVel.Y * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        RetVal = 1;
                    }
                }
            }

            // Roof: the plane at height 2.5 over the area up to 2 behind either goal line, across
            // the goal's width.
            GoalTestPos = 2.5f;

            if ((MatchBall.mPrevPos.Z < GoalTestPos && MatchBall.mPos.Z > GoalTestPos) ||
                (MatchBall.mPrevPos.Z > GoalTestPos && MatchBall.mPos.Z < GoalTestPos))
            {
                Vector3 MoveLine = MatchBall.mPos - MatchBall.mPrevPos;
                float TimeLineIntersects = Math.Abs((GoalTestPos - MatchBall.mPrevPos.Z) / MoveLine.Z);

                Vector3 IntLine = MatchBall.mPrevPos + TimeLineIntersects * MoveLine;
                if ((IntLine.Y > Game.PitchRend.WorldDims.Y && IntLine.Y < Game.PitchRend.WorldDims.Y + 2.0f) ||
                    (IntLine.Y > -2.0f && IntLine.Y < 0.0f))
                {
                    if (IntLine.X < Game.PitchRend.WorldDims.X * 0.5f + 3.66f + 0.06f &&
                        IntLine.X > Game.PitchRend.WorldDims.X * 0.5f - 3.66f - 0.06f)
                    {
                        MatchBall.mVel.Z = -0.7f * MatchBall.mVel.Z;
                        MatchBall.mPos.X = IntLine.X + (1.0f - TimeLineIntersects) * MatchBall.mVel.X * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        MatchBall.mPos.Y = IntLine.Y + (1.0f - TimeLineIntersects) * MatchBall.mVel.Y * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        MatchBall.mPos.Z = IntLine.Z + (1.0f - TimeLineIntersects) * MatchBall.mVel.Z * (float)(Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);
                        RetVal = 1;
                    }
                }
            }

            if (RetVal > 0)
            {
                // The net sound plays only when no post or bar was hit in the same pass, so the
                // two sounds do not overlap.
                if (PostHit == 0)
                {
                    NetCue = Game.GameSoundBank.GetCue("HitNet");
                    if (Game.GameMan.MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f)
                    {
                        NetCue.Apply3D(Game.mAudioListener, mGoalAudioEmitters[1]);
                    }
                    else
                    {
                        NetCue.Apply3D(Game.mAudioListener, mGoalAudioEmitters[0]);
                    }
                    if (Game.AudioEnabled)
                    {
                        NetCue.Play();
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls RenderPlayerLists, draws the ball while a match is active, and then calls
        /// PostRenderRestor on each player in both teams' mPlayers.
        /// </summary>
        public void Render()
        {
            Game.PlayerRend.RenderPlayerLists();
            if (GameActive)
            {
                MatchBall.Render();
            }

            foreach (Player player in Game.GameMan.HomeTeam.mPlayers)
            {
                player.PostRenderRestor();
            }
            foreach (Player player in Game.GameMan.AwayTeam.mPlayers)
            {
                player.PostRenderRestor();
            }
        }

        /// <summary>
        /// Queues things to draw. Officials and both teams render, and players running off are
        /// added when they pass the camera's sphere test. PreRenderPlayerLists runs whether or not
        /// a match is active.
        /// </summary>
        public void PreRender()
        {
            if (GameActive)
            {
                mOfficials.Render();
                HomeTeam.Render();
                AwayTeam.Render();
            
                foreach (Player player in Game.GameMan.mPlayersRunningOff)
                {
                    Vector3 pos = player.GetPos();
                    pos.Z += 1.0f;

                    // A sphere of radius 1, centred 1 above the player's position, stands in for
                    // the body in the visibility test.
                    BoundingSphere bounds = new BoundingSphere(pos, 1.0f);
                    if (Game.GameRenderer.SphereIntersects(ref bounds))
                    {
                        // The kit index comes from HomeTeamKit or AwayTeamKit according to the
                        // side, and keepers take the matching goalkeeper kit.
                        Strip kit = player.mOurTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit];

                        if (player.mRole == Formation.ePlayerRoles.GoalKeeper)
                        {
                            kit = player.mOurTeam.TeamDefinition.GKKits[Game.GameMan.HomeTeamKit];
                        }

                        if (!player.mHome)
                        {
                            kit = player.mOurTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit];

                            if (player.mRole == Formation.ePlayerRoles.GoalKeeper)
                            {
                                kit = player.mOurTeam.TeamDefinition.GKKits[Game.GameMan.AwayTeamKit];
                            }
                        }

                        // mPlayersToRender and mPlayersToRenderStrip are filled together, so each
                        // player's kit sits at the same index.
                        Game.PlayerRend.mPlayersToRender.Add(player);
                        Game.PlayerRend.mPlayersToRenderStrip.Add(kit);
                    }
                }
                Game.PlayerRend.PreRenderPlayerLists();
            }
            else
            {
                Game.PlayerRend.PreRenderPlayerLists();
            }
        }


        /// <summary>
        /// One scorer's goals in a match: the player and a GoalTimeInfo for each goal.
        /// </summary>
        public class GoalInfo
        {
            public Player Scorer;
            public ArrayList Minutescored = new ArrayList();
        }

        /// <summary>
        /// Minute of a goal; AddScorer always passes 0 for Penalty.
        /// </summary>
        public struct GoalTimeInfo
        {
            public GoalTimeInfo(int Min, int Pen)
            {
                MinuteScored = Min;
                Penalty = Pen;
            }
            public int MinuteScored;
            public int Penalty;
        }

        /// <summary>
        /// Read by the foul, card and collision rules; only eEasy changes their outcome.
        /// </summary>
        public Settings.Difficulty DifficultyLevel;
        public Cue WhistleCue;
        Cue PostCue;
        Cue NetCue;
        /// <summary>
        /// Set by StartNewGame and cleared by EndGame. Update runs the simulation, and Render draws
        /// the ball, only while it is true.
        /// </summary>
        public bool GameActive = false;
        /// <summary>
        /// When true, rule decisions run only where GameNet.IAmServer, and a visible menu does not
        /// pause the match.
        /// </summary>
        public bool NetworkGame = false;
        public eGameTypes GameType = eGameTypes.Friendly;
        public bool QuitRequested = false;
        /// <summary>
        /// Set by Update after PostLoadInit, so PostLoadInit runs only once.
        /// </summary>
        public bool PostLoadInited = false;
        public Player mLastSetPieceTaker;
        public Crowd mCrowd = new Crowd();
        /// <summary>
        /// Index 0 is at the Y = 0 goal and index 1 at the far goal; PostLoadInit places them.
        /// </summary>
        public AudioEmitter[] mGoalAudioEmitters = new AudioEmitter[] { new AudioEmitter(), new AudioEmitter()};
        public int HomeTeamKit = 0;
        public bool ExtraTimePlayed = false;
        /// <summary>
        /// Milliseconds. In the second period it starts at HalfLength seconds × 1000, not at 0.
        /// </summary>
        public double GameClockMS=0;
        /// <summary>
        /// The current period's limit in clock seconds, including injury time from AddInjuryTime.
        /// </summary>
        public float mHalfLength;
        public List<TeamDef> TeamDefinitions = new List<TeamDef>();
        public List<string> DivisionNames = new List<string>();
        /// <summary>
        /// Nominal half length in clock seconds; extra-time periods last a third of it. ReSet takes
        /// it from the settings unless the game is networked.
        /// </summary>
        public int HalfLength = 60;
        public Thread LoadingThread;
        public Thread LoadRenderThread;
        public ManualResetEvent LoadThreadExit;
        public Network GameNet = new Network();
        /// <summary>
        /// Milliseconds until TimedGameStateChange runs; 0 means no change is pending.
        /// </summary>
        public int GameStateChangeTimer = 0;
        /// <summary>
        /// Half-time pause in milliseconds.
        /// </summary>
        public int mHalfTimeRunOffTime = 10000;
        public TacticsManager TacticsMan=new TacticsManager();

        /// <summary>
        /// Default goal-kick velocity: no sideways speed, 40 along Y (negated at the far end) and
        /// 25 upward.
        /// </summary>
        Vector3 DefaultGoalKickVel = new Vector3(0.0f, 40.0f, 25.0f);
        /// <summary>
        /// Default corner velocity: the sign of X is chosen to point across the pitch from the
        /// corner taken, Y is negated at the far end so it points into the pitch, and Z lifts the
        /// ball.
        /// </summary>
        Vector3 DefaultCornerVel = new Vector3(30.0f, 5.0f, 10.0f);
        /// <summary>
        /// Free-kick defaults: Y is the ground speed applied along the aim direction and Z is the
        /// lift; X is not read.
        /// </summary>
        Vector3 DefaultFreeKickVel = new Vector3(0.0f, 35.0f, 10.0f);
        public Team HomeTeam = new Team();
        public Team AwayTeam = new Team();
        /// <summary>
        /// Sent-off players walking to the tunnel; they are no longer in their team's mPlayers.
        /// </summary>
        public List<Player> mPlayersRunningOff = new List<Player>();
        public Officials mOfficials = new Officials();
        /// <summary>
        /// Where the pending set piece is taken; also the kick-off spot.
        /// </summary>
        public Vector3 mSetPiecePosn = new Vector3(0.0f, 0.0f, 0.0f);
        public Ball MatchBall = new Ball();
        public int[] ControllerTeamArray=new int[]{-1,-1,-1,-1,-1,-1,-1,-1};
        /// <summary>
        /// Per-slot right-motor rumble, set on tackles and drained in Update; the value sent to the
        /// pad is capped at 1.
        /// </summary>
        public float[] ControllerRumbleValueArray = new float[]{0.0f,
                                                                 0.0f,
                                                                 0.0f,
                                                                 0.0f,
                                                                 0.0f,
                                                                 0.0f,
                                                                 0.0f,
                                                                 0.0f};
        /// <summary>
        /// Per-slot left-motor rumble. It may be set above 1, which keeps it at full strength
        /// longer, since Update caps only the value it sends.
        /// </summary>
        public float[] ControllerLoRumbleValueArray = new float[]{0.0f,
                                                                   0.0f,
                                                                   0.0f,
                                                                   0.0f,
                                                                   0.0f,
                                                                   0.0f,
                                                                   0.0f,
                                                                   0.0f};
        public bool FirstHalf = true;
        public int KeyboardTeamSelected = -1;
        public int AwayTeamKit = 1;

        /// <summary>
        /// The current phase; ReSet starts each match at HomeKickOff.
        /// </summary>
        public eGameState GameState = eGameState.HomeKickOff;
        /// <summary>
        /// The state that DelayBeforeSetPiece switches to when its timer ends.
        /// </summary>
        public eGameState mSetPiece = eGameState.HomeKickOff;
        /// <summary>
        /// Distance in from the touchline at which corners are placed.
        /// </summary>
        float corneroffset = 0.4f;
    }
}
