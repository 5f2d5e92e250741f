/*
 * Holds one side of a match: the full squad, the eleven on the pitch, the bench, queued
 * substitutions, which human controller drives which player, who takes set pieces, and the match
 * statistics. Update runs once per frame in a fixed order. CalcPlayerDists picks NearestPlayer,
 * controllers are reassigned, substitutions are applied while play is stopped, and
 * UpdateTargetPosns writes every player's mTargetPos from the formation or a set-piece layout.
 * All-AI sides then run UpdateAIBallReaction, and finally each Player.Update runs. Positions are
 * in world pitch units, and a side that is not shooting up works in coordinates mirrored through
 * the pitch centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fitba
{
    public class Team
    {
        /// <summary>
        /// Goals in normal play and in a shootout; the string copies lag behind until
        /// UpdateScoreStrings is called.
        /// </summary>
        public int TeamScore = 0;
        public int PenaltiesScore = 0;
        public string TeamScoreString;
        public string PenaltiesScoreString;
        /// <summary>
        /// Every Player object ReSet builds for this side: the first eleven become mPlayers and the
        /// rest go to mBench. The list capacities are only initial sizes, not limits.
        /// </summary>
        public List<Player> mSquad = new List<Player>(22);
        /// <summary>
        /// Index order matters: mPlayers[0] is used as the team-level probe for IsOurSetPiece and
        /// mOpposition, goal kicks hand the ball to mPlayers[0], ReSet gives humans mPlayers[1]
        /// onwards, and MakeSubstitute keeps a substitute at its predecessor's index.
        /// </summary>
        public List<Player> mPlayers = new List<Player>(11);
        public List<Player> mBench = new List<Player>(5);
        /// <summary>
        /// Players lined up by UpdateSetPiecePosn across the line from a direct free kick to our
        /// goal.
        /// </summary>
        public List<Player> mPlayersInWall = new List<Player>(8);
        /// <summary>
        /// Shootout queue: the front entry takes the next kick and is removed by
        /// RemovePenaltyTaker.
        /// </summary>
        public List<Player> mPenaltyTakers = new List<Player>(5);
        /// <summary>
        /// NumSubstitutesMade counts completed swaps; NumSubstitutesAskedFor counts requests still
        /// queued, raised by CallForSubstitute and lowered when a swap is made or a duplicate
        /// request is dropped.
        /// </summary>
        public int NumSubstitutesMade = 0;
        public int NumSubstitutesAskedFor = 0;
        public ArrayList Scorers = new ArrayList();
        /// <summary>
        /// When true, the kick-off taker is placed exactly on the centre spot instead of one unit
        /// to the side of it.
        /// </summary>
        public bool TakeTheKickOff = false;
        /// <summary>
        /// These two lists are paired by index: entry n of each describes one requested swap, so
        /// every add or remove must touch both.
        /// </summary>
        public List<Player> mPlayersToTakeOff = new List<Player>();
        public List<Player> mPlayersToComeOn = new List<Player>();
        public Formation mFormation;
        public bool mHome;
        /// <summary>
        /// Set false for the home side and true for the away side by ReSet; when false, formation
        /// and line-up coordinates are mirrored through the pitch centre.
        /// </summary>
        public bool mShootingUp;
        /// <summary>
        /// Written by the opposing team's DefaultUpdatePos in world coordinates, and read by the
        /// header logic to measure distance from the defensive line.
        /// </summary>
        public float mLastDefenderY;
        /// <summary>
        /// Number of human controllers on this side, counted in ReSet. Zero hands ball reactions to
        /// UpdateAIBallReaction. The per-call controller arrays hold five entries.
        /// </summary>
        public int NumHumanPlayers;
        public TeamDef TeamDefinition;
        /// <summary>
        /// The player chosen to go for the ball, or to take the set piece, by CalcPlayerDists;
        /// ReSet seeds it with the last active player.
        /// </summary>
        public Player NearestPlayer;
        /// <summary>
        /// Match statistics. NumPenaltiesTaken is counted by RemovePenaltyTaker; the counters from
        /// NumPassesAttempted to UsingKeyboard are zeroed at the end of ReSet.
        /// </summary>
        public int NumPenaltiesTaken;
        public int NumPassesAttempted;
        public int NumPassesCompleted;
        public int NumShots;
        public int NumShotsOnTarget;
        public int NumSlideTacklesAttempted;
        public int NumSlideTacklesCompleted;
        public int NumFouls;
        public int NumFoulsGiven;
        public int NumCrosses;
        public int NumCorners;
        public int NumYellows;
        public int NumReds;
        public int NumHeaders;
        public double TimeOfPossesion;
        public int UsingMouse;
        public int UsingKeyboard;

        /// <summary>
        /// Cleans the paired request lists before a swap. It first drops pairs where the same
        /// player is both coming on and going off. It then walks each list backwards for repeated
        /// players and drops one matching pair per outer index. For example, ComeOn [A,B,A] with
        /// TakeOff [X,Y,Z]: at i=2 and j=0 the two A entries match, Remove drops the first A and X,
        /// leaving [B,A] and [Y,Z] with one fewer request asked for.
        /// </summary>
        public void SanityCheckSubs()
        {
            for (int i = 0; i < mPlayersToComeOn.Count; i++)
            {
                for (int j = 0; j < mPlayersToTakeOff.Count; j++)
                {
                    if (mPlayersToComeOn[i] == mPlayersToTakeOff[j])
                    {
                        // List.Remove drops the first equal element, and both lists lose an entry
                        // here, which keeps them the same length.
                        mPlayersToComeOn.Remove(mPlayersToComeOn[i]);
                        mPlayersToTakeOff.Remove(mPlayersToTakeOff[j]);
                    }
                }
            }
            for (int i = mPlayersToComeOn.Count-1; i >=0; i--)
            {
                for (int j = mPlayersToComeOn.Count-1; j >=0; j--)
                {
                    if ((i != j) && mPlayersToComeOn[i] == mPlayersToComeOn[j])
                    {
                        mPlayersToComeOn.Remove(mPlayersToComeOn[j]);
                        mPlayersToTakeOff.Remove(mPlayersToTakeOff[j]);
                        // Dropping a duplicate cancels a request, so the pending count follows it;
                        // the break moves on to the next outer index because the inner indexes
                        // have shifted.
                        NumSubstitutesAskedFor--;
                        break;
                    }
                }
            }
            for (int i = mPlayersToTakeOff.Count - 1; i >= 0; i--)
            {
                for (int j = mPlayersToTakeOff.Count - 1; j >= 0; j--)
                {
                    if ((i != j) && mPlayersToTakeOff[i] == mPlayersToTakeOff[j])
                    {
                        // Duplicates among players going off are handled the same way, dropping
                        // the pair at the inner index from both lists.
                        mPlayersToComeOn.Remove(mPlayersToComeOn[j]);
                        mPlayersToTakeOff.Remove(mPlayersToTakeOff[j]);
                        NumSubstitutesAskedFor--;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Applies queued swaps front to back, sanitising the queue before each one. It stops when
        /// the queue is empty or a swap is refused. After a red-card refusal, MakeSubstitute has
        /// already emptied both lists. A refusal while the player awaits a card leaves the request
        /// queued, and Update retries it on a later frame while play is stopped.
        /// </summary>
        public void MakeAnySubstitutes()
        {
            while (mPlayersToTakeOff.Count > 0)
            {
                SanityCheckSubs();
                // Index 0 of each list is one request because the lists stay paired; the pair is
                // removed only after the swap succeeds.
                if (MakeSubstitute(mPlayersToComeOn[0],mPlayersToTakeOff[0]))
                {
                    mPlayersToComeOn.Remove(mPlayersToComeOn[0]);
                    mPlayersToTakeOff.Remove(mPlayersToTakeOff[0]);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Drops every queued swap and resets the asked-for count; ReSet and red-card handling use
        /// this.
        /// </summary>
        public void CancelPendingSubs()
        {
            mPlayersToTakeOff.Clear();
            mPlayersToComeOn.Clear();
            NumSubstitutesAskedFor = 0;
        }
        
        /// <summary>
        /// Swaps a bench player onto the pitch and returns false if the swap must wait or is
        /// abandoned. The newcomer inherits the leaver's role, formation positions, offsets, target
        /// and human controller, so the shape and control continue without a gap. It then starts at
        /// the tunnel, walking to a point just off the touchline beside the bench, in
        /// eSubWaitingForPlayer state until the leaver is gone.
        /// </summary>
        public bool MakeSubstitute(Player ComingOn, Player GoingOff)
        {
            // A player who is about to be shown a card cannot leave yet; returning false keeps the
            // request queued.
            if (GoingOff == Game.GameMan.mOfficials.mPlayerToBeCarded && Game.GameMan.GameState == GameManager.eGameState.WaitingForCard)
            {
                return false;
            }
            // A player who has been sent off cannot be substituted, so every pending request for
            // this side is cancelled.
            if (GoingOff.mRedCard == 1)
            {
                CancelPendingSubs();
                return false;
            }
            
            Game.GameMan.mCrowd.SubGoingOff(ComingOn.mHome);
            ComingOn.mRole = GoingOff.mRole;
            ComingOn.mBasePos = GoingOff.mBasePos;
            ComingOn.mLineUpPos = GoingOff.mLineUpPos;
            ComingOn.mPosOffset = GoingOff.mPosOffset;
            ComingOn.mTargetPos = GoingOff.mTargetPos;
            ComingOn.mPlayerControlled = GoingOff.mPlayerControlled;
            // The leaver's index is looked up first. Inserting the newcomer there pushes the
            // leaver one place on, and the Remove then lets the newcomer take exactly the leaver's
            // slot, keeping mPlayers[0] and the human slots stable.
            int ind = Game.GameMan.GameNet.GetTeamIndex(GoingOff, GoingOff.mHome);
            mPlayers.Insert(ind, ComingOn);
            mPlayers.Remove(GoingOff);
            mBench.Remove(ComingOn);
            mBench.Add(GoingOff);
            // The newcomer's matrix translation is moved to the tunnel so it appears from there
            // rather than from the bench slot.
            Vector3 TunnelPos = Game.PitchRend.GetTunnelPos();
            ComingOn.mLocation.M41 = TunnelPos.X;
            ComingOn.mLocation.M42 = TunnelPos.Y;
            // The waiting spot is one unit past whichever touchline the tunnel is on:
            // WorldDims.X+1 when the tunnel X is positive, otherwise -1.
            if(TunnelPos.X > 0.0f)
            {
                 ComingOn.mTargetPos.X = Game.PitchRend.WorldDims.X+1.0f;
            }
            else
            {
                ComingOn.mTargetPos.X = -1.0f;
            }

            //set the pos to be just behind the bench?
            if(mHome)
            {
                // Waiting players queue along the touchline away from halfway, the home side
                // toward larger Y. The count still includes this request, because
                // MakeAnySubstitutes removes it only after this returns. With WorldDims.Y 100 and
                // one request queued, the spot is 50+3 = 53.
                ComingOn.mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f + (2.0f + mPlayersToComeOn.Count)*1.0f;
            }
            else
            {
                ComingOn.mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f - (2.0f + mPlayersToComeOn.Count) * 1.0f;
            }

            // This state makes UpdateSetPiecePosn and DefaultUpdatePos skip the newcomer, so
            // formation updates do not pull it onto the pitch.
            ComingOn.mState = Player.PlayerState.eSubWaitingForPlayer;
            GoingOff.mHasBeenSubbed = true;
            Game.GameMan.mPlayersRunningOff.Add(GoingOff);
            NumSubstitutesAskedFor--;
            NumSubstitutesMade++;
            return true;
        }

        /// <summary>
        /// Queues one swap. The pair is applied later by MakeAnySubstitutes, which Update calls
        /// only while the ball is out of play.
        /// </summary>
        public void CallForSubstitute(Player ComingOn, Player GoingOff)
        {
            mPlayersToTakeOff.Add(GoingOff);
            mPlayersToComeOn.Add(ComingOn);
            NumSubstitutesAskedFor++;
        }

        public void UpdateScoreStrings()
        {
            TeamScoreString = TeamScore.ToString();
            PenaltiesScoreString = PenaltiesScore.ToString();
        }

        /// <summary>
        /// Picks which human controller takes this side's set pieces, or -1 when the side is all
        /// AI. Controllers are numbered as elsewhere in this class: in local games 0 is the
        /// keyboard and pad i is i+1, and in network games pad i is i. In a network game, only the
        /// server chooses.
        /// </summary>
        public void ChooseNewSetPieceController()
        {
            if (NumHumanPlayers > 0)
            {
                //make sure im the server before choosing new set piece takers
                if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer)
                {
                    return;
                }
                // A uniform index into this side's humans, in the range 0 to NumHumanPlayers-1.
                // With three humans and a draw of 0.7, count is 2, so the third matching
                // controller is picked.
                int count = (int)((float)Game.GameMan.SetPieceRand.NextDouble() * NumHumanPlayers);
                int index = 0;
                if (!mHome)
                {
                    index = 1;
                }
                // A draw of zero goes to number 0 when the keyboard is on this side, in either
                // mode.
                if ((count == 0) && (Game.GameMan.KeyboardTeamSelected == index))
                {
                    SetPieceController = 0;
                    return;
                }

                if (Game.GameMan.NetworkGame)
                {
                    for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                    {
                        if (Game.GameMan.ControllerTeamArray[i] == index)
                        {
                            if (count == 0)
                            {
                                SetPieceController = i;
                                return;
                            }
                            count--;
                        }
                    }
                }
                else
                {
                    // In local games the keyboard occupies the first slot, so it uses up one step
                    // of the count before the pads are walked.
                    if (Game.GameMan.KeyboardTeamSelected == index)
                    {
                        count--;
                    }

                    for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                    {
                        if (Game.GameMan.ControllerTeamArray[i] == index)
                        {
                            if (count == 0)
                            {
                                SetPieceController = i + 1;
                                return;
                            }
                            count--;
                        }
                    }
                }
                // Reached when fewer controllers are found on this side than NumHumanPlayers says,
                // so that count and the controller arrays must stay in step.
                throw new System.InvalidOperationException("Failed to find controller for set piece");
            }      
          
            // -1 marks the set piece as the AI's; DefaultUpdatePos and SanityCheckPlayerChange
            // compare against it.
            SetPieceController = -1;
        }

        /// <summary>
        /// Redraws one player's shirt name and number into the shared mShirtRend target and copies
        /// the pixels into two new textures. These are mShirtNumTex, the full 128 by 128 image, and
        /// mNameTex, the top 32 rows. The copy buffer is sized for a 128 by 128 target.
        /// </summary>
        public void UpdateShirtTex(Player P)
        {
            SpriteBatch mSprite = Game.OSDRend.FontSpriteBatch;
            Color[] mColArray = new Color[128 * 128];

            int No = P.Info.mSquadNo;
            Game.graphics.GraphicsDevice.SetRenderTarget(Game.PlayerRend.mShirtRend);
            // The target is cleared to transparent black so only the text shows on the shirt.
            Game.graphics.GraphicsDevice.Clear(new Color(0,0,0,0));
            Vector2 StringSize = new Vector2();
            StringSize = new Vector2();
            mSprite.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            StringSize = Game.PlayerRend.StreetCredSml.MeasureString(Game.MenuMan.GetSafeString(Game.PlayerRend.StreetCredSml, P.Info.mName));
            // The text is centred horizontally. With a 128-wide target and a 40-wide name, X is
            // 64-20 = 44; the name sits at Y 8 in the small font and the number at Y 14 in the
            // large one.
            StringSize.X = Game.PlayerRend.mShirtRend.Width * 0.5f - StringSize.X * 0.5f;
            StringSize.Y = 8;
            mSprite.DrawString(Game.PlayerRend.StreetCredSml, Game.MenuMan.GetSafeString(Game.PlayerRend.StreetCredSml, P.Info.mName), StringSize, Color.White);

            StringSize = Game.PlayerRend.StreetCred.MeasureString(No.ToString());
            StringSize.X = Game.PlayerRend.mShirtRend.Width * 0.5f - StringSize.X * 0.5f;
            StringSize.Y = 14;
            mSprite.DrawString(Game.PlayerRend.StreetCred, No.ToString(), StringSize, Color.White);
            mSprite.End();
            // The target is unbound before its pixels are read back, because reading a target that
            // is still set on the device fails in XNA.
            Game.graphics.GraphicsDevice.SetRenderTarget(null);


            P.mShirtNumTex = new Texture2D(Game.graphics.GraphicsDevice, 128, 128, false, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat);
            Game.PlayerRend.mShirtRend.GetData<Color>(mColArray);
            P.mShirtNumTex.SetData<Color>(mColArray);


            P.mNameTex = new Texture2D(Game.graphics.GraphicsDevice, 128, 32, false, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat);
            // The first 128*32 colours are the top 32 rows of the shirt image, reused as the name
            // texture.
            P.mNameTex.SetData<Color>(mColArray, 0, 128 * 32);
            Game.graphics.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Does the shirt and name rendering for every squad member in turn, and first gives each
        /// player its PlayerInfo from TeamDefinition in list order. Squad members beyond
        /// PlayerInfo.Count keep whatever Info they already had. The same render target is reused
        /// for each player, so each copy must finish before the next clear.
        /// </summary>
        public void RenderShirtTexs()
        {
            SpriteBatch mSprite = Game.OSDRend.FontSpriteBatch;
            Color[] mColArray = new Color[128 * 128];

            int Index=0;
            foreach (Player P in mSquad)
            {
                if(Index<TeamDefinition.PlayerInfo.Count)
                {
                    // Info is matched to the squad by position, so squad order follows the order
                    // of TeamDefinition.PlayerInfo.
                    P.Info = TeamDefinition.PlayerInfo[Index++];
                }
                Game.graphics.GraphicsDevice.SetRenderTarget(Game.PlayerRend.mShirtRend);
                Game.graphics.GraphicsDevice.Clear(new Color(0,0,0,0));
                Vector2 StringSize = new Vector2();
                mSprite.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                StringSize = Game.PlayerRend.StreetCredSml.MeasureString(Game.MenuMan.GetSafeString(Game.PlayerRend.StreetCredSml, P.Info.mName));
                StringSize.X = Game.PlayerRend.mShirtRend.Width * 0.5f - StringSize.X * 0.5f;
                StringSize.Y = 8;
                mSprite.DrawString(Game.PlayerRend.StreetCredSml, Game.MenuMan.GetSafeString(Game.PlayerRend.StreetCredSml, P.Info.mName), StringSize, Color.White);

                StringSize = Game.PlayerRend.StreetCred.MeasureString(P.Info.mSquadNo.ToString());
                StringSize.X = Game.PlayerRend.mShirtRend.Width * 0.5f - StringSize.X * 0.5f;
                StringSize.Y = 14;
                mSprite.DrawString(Game.PlayerRend.StreetCred, P.Info.mSquadNo.ToString(), StringSize, Color.White);
                mSprite.End();
                Game.graphics.GraphicsDevice.SetRenderTarget(null);


                // A fresh texture is created for each player, so each Player ends up owning its
                // own pixels rather than sharing the render target.
                P.mShirtNumTex = new Texture2D(Game.graphics.GraphicsDevice, 128, 128, false, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat);
                Game.PlayerRend.mShirtRend.GetData<Color>(mColArray);
                P.mShirtNumTex.SetData<Color>(mColArray);

                P.mNameTex = new Texture2D(Game.graphics.GraphicsDevice, 128, 32, false, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat);
                P.mNameTex.SetData<Color>(mColArray, 0, 128 * 32);
              
             }
            Game.graphics.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Takes a team definition, looks up its formation by name and redraws every shirt. Player
        /// roles and positions are not applied here; ReSet calls SetFromFormation afterwards.
        /// </summary>
        public void UpdateFromDef(TeamDef td)
        {
            TeamDefinition = td;
            mFormation = Game.GameMan.TacticsMan.GetFormation(td.FormationName);
            RenderShirtTexs();
        }

        /// <summary>
        /// Writes the current formation's name back into the definition so a later UpdateFromDef or
        /// ReSet keeps it, then reapplies roles and positions.
        /// </summary>
        public void FormationChanged()
        {
            TeamDefinition.FormationName = mFormation.mName;
            SetFromFormation();
        }

        /// <summary>
        /// Sets side and definition ahead of ReSet, which needs TeamDefinition. Only the home side
        /// sets up the stands, which fits the walk-off code reading stand offsets from the home
        /// team's definition.
        /// </summary>
        public void Init(bool home,TeamDef td)
        {
            mHome = home;
            TeamDefinition = td;
            if (home)
            {
                Game.PitchRend.InitializeStandDefinitions();
            }
        }

        /// <summary>
        /// Builds the shootout order as mPlayers reversed, so the last active player kicks first
        /// and mPlayers[0] kicks last; with eleven players the order is indexes 10, 9, ... 0.
        /// </summary>
        public void PreparePenaltyTakerList()
        {
            mPenaltyTakers.Clear();
            for (int i = mPlayers.Count - 1; i >= 0; i--)
            {
                mPenaltyTakers.Add(mPlayers[i]);
            }
        }

        /// <summary>
        /// Pops the kicker who has just taken a penalty and refills the queue when it empties, so
        /// the order repeats for as long as the shootout lasts.
        /// </summary>
        public void RemovePenaltyTaker()
        {
            mPenaltyTakers.Remove(mPenaltyTakers[0]);
            if (mPenaltyTakers.Count == 0)
            {
                PreparePenaltyTakerList();
            }
            NumPenaltiesTaken++;
        }

        /// <summary>
        /// Each frame, for a side with humans, moves each human controller to the player best
        /// placed for the ball. The current player's time to ball is discounted, so control only
        /// jumps when another player is clearly quicker. Players held by other humans are ruled
        /// out, and so are goalkeepers, except on this side's own goal kick. Only the server does
        /// this in a network game.
        /// </summary>
        public void SanityCheckPlayerChange()
        {
            //make sure im the server before changing players
            if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer)
            {
                return;
            }
            // Controller numbers for this side in the same numbering as
            // ChooseNewSetPieceController; NumHumanPlayers entries are filled, up to five.
            int[] PlayerArray = {-1,-1,-1,-1,-1};
            int NumHumansFound = 0;
            int Team = 0;
            if (!mHome)
            {
                Team = 1;
            }
            // Throw-ins are skipped so the thrower's controller is not moved away from the ball.
            if (Game.GameMan.GameState == GameManager.eGameState.AwayThrow || Game.GameMan.GameState == GameManager.eGameState.HomeThrow)
            {
                return;
            }
            if (!Game.GameMan.NetworkGame)
            {
                if (Game.GameMan.KeyboardTeamSelected ==Team)
                {
                    PlayerArray[NumHumansFound++] = 0;
                }
                for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                {
                    if (Game.GameMan.ControllerTeamArray[i] == Team)
                    {
                        PlayerArray[NumHumansFound++] = i+1;
                    }
                }
            }
            else
            {
                for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                {
                    if (Game.GameMan.ControllerTeamArray[i] == Team)
                    {
                        PlayerArray[NumHumansFound++] = i;
                    }
                }
            }
            
          
            // The discount for the current player is time*ChangeScale - HumanAdvantage. A current
            // time of 2.0 becomes 2.0*0.7-0.6 = 0.8, so a team-mate at 1.0 does not take over. At
            // kick-offs, 2.0*0.6-1.0 = 0.2, which holds control even more firmly.
            float HumanAdvantage = 0.6f;
            float ChangeScale = 0.7f;
            if (Game.GameMan.GameState == GameManager.eGameState.AwayKickOff || Game.GameMan.GameState == GameManager.eGameState.HomeKickOff)
            {
                HumanAdvantage = 1.0f;
                ChangeScale = 0.6f;
            }
            for (int Index = 0; Index < NumHumanPlayers; Index++)
            {
                //first lets find out who else is HU
                int NumFoundSoFar = 0;
                Player MyPlayer=null;
                Player MinPlayer = null;
                // Cap on the score; any player scoring at or above it is never chosen.
                float MinDist = 150.0f * 150.0f;
                float DistToTest;
                foreach (Player P in mPlayers)
                {
                    DistToTest = P.mTimeToBall;
                    // The controller's own player is released here and scored with the discount;
                    // players held by other humans are pushed above the cap.
                    if (P.mPlayerControlled >= 0)
                    {
                        if (PlayerArray[Index] == P.mPlayerControlled)
                        {
                            DistToTest *= ChangeScale;
                            DistToTest -= HumanAdvantage;
                            P.mPlayerControlled = -1;
                            MyPlayer = P;
                        }
                        else
                        {
                            DistToTest = (MinDist + 1.0f);
                        }
                        NumFoundSoFar++;
                    }
                    // On this side's own goal kick, the keeper is taken only by the set-piece
                    // controller, with a score of 0 so it wins outright. That controller's
                    // outfield player is excluded. Outside that case, keepers are never picked.
                    if (mPlayers[0].IsOurSetPiece() &&
                        (Game.GameMan.GameState == GameManager.eGameState.HomeGoalKick ||
                        Game.GameMan.GameState == GameManager.eGameState.AwayGoalKick))
                    {
                        if (P.mPlayerControlled == SetPieceController && P.mRole!=Formation.ePlayerRoles.GoalKeeper)
                        {
                            DistToTest = (MinDist + 1.0f);

                        }
                        if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
                        {
                            if (PlayerArray[Index] == SetPieceController)
                            {
                                DistToTest = 0;
                            }
                            else
                            {
                                DistToTest = (MinDist + 1.0f);
                            }
                        }
                    }
                    else if(P.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                         DistToTest = (MinDist + 1.0f);
                    }
                    if (DistToTest < MinDist)
                    {
                        MinPlayer = P;
                        MinDist = DistToTest;
                    }
                }
                if (MinPlayer != null)
                {
                    // The winner receives this controller's number; the other humans were kept out
                    // above, so no two controllers share a player.
                    MinPlayer.mPlayerControlled = PlayerArray[Index];
                }
            }
        }

        /// <summary>
        /// Reassigns human controllers after fresh time-to-ball figures, either for all of this
        /// side's humans or, when ForceChange is set, only for ControllerIndex. It is called from
        /// Update when a player's change-player action bit is set. Goalkeepers are never chosen.
        /// Only the server does this in a network game.
        /// </summary>
        public void CheckForPlayerChange(bool ForceChange,int ControllerIndex)
        {
            //make sure im the server before changing players
            if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer)
            {
                return;
            }
            // Times to the ball are recomputed first because the choice below reads mTimeToBall.
            CalcPlayerDists();
            int[] PlayerArray = { -1, -1, -1, -1, -1 };
            int NumHumansFound = 0;
            int Team = 0;
            if (!mHome)
            {
                Team = 1;
            }
            if (!Game.GameMan.NetworkGame)
            {
                   if (Game.GameMan.KeyboardTeamSelected == Team)
                    {
                        PlayerArray[NumHumansFound++] = 0;
                    }
                    for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                    {
                        if (Game.GameMan.ControllerTeamArray[i] == Team)
                        {
                            PlayerArray[NumHumansFound++] = i+1;
                        }
                    }
            }
            else
            {        
                for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                {
                    if (Game.GameMan.ControllerTeamArray[i] == Team)
                    {
                        PlayerArray[NumHumansFound++] = i;
                    }
                }
            }
            //if you are taking a set piece then dont allow yourself to change
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld && ControllerIndex == SetPieceController && mPlayers[0].IsOurSetPiece())
            {
                if (Game.GameMan.GameState == GameManager.eGameState.HomeThrow ||
                    Game.GameMan.GameState == GameManager.eGameState.AwayThrow)
                {
                    Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                }
            }
            for (int Index = 0; Index < NumHumanPlayers; Index++)
            {
                //if were forcing a change only do it for this controller
                if (!ForceChange || PlayerArray[Index] == ControllerIndex)
                {
                    //first lets find out who else is HU
                    Player MyPlayer = null;
                    Player MinPlayer = null;
                    float MinDist = 150.0f * 150.0f;
                    float DistToTest;
                    foreach (Player P in mPlayers)
                    {
                        DistToTest = P.mTimeToBall;
                        //if were forcing a change
                        if (P.mPlayerControlled >= 0)
                        {
                            if (PlayerArray[Index] == P.mPlayerControlled)
                            {
                                // A forced change scores the current player above the cap so
                                // control must pass to someone else. Otherwise the current
                                // player's time becomes time*0.5-0.3, so 1.2 becomes 0.3.
                                if (ForceChange)
                                {
                                    DistToTest = (MinDist + 1.0f);
                                    P.mPlayerControlled = -1;
                                    MyPlayer = P;
                                }
                                else
                                {
                                    DistToTest *= 0.5f;
                                    DistToTest -= 0.3f;
                                    P.mPlayerControlled = -1;
                                    MyPlayer = P;
                                }
                            }
                            else
                            {
                                DistToTest = (MinDist + 1.0f);
                            }
                        }
                        if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
                        {
                            DistToTest = (MinDist + 1.0f);
                        }
                        if (DistToTest < MinDist)
                        {
                            MinPlayer = P;
                            MinDist = DistToTest;
                        }
                    }
                    if (MinPlayer != null)
                    {
                        MinPlayer.mPlayerControlled = PlayerArray[Index];
                    }
                }
            }
        }

        /// <summary>
        /// Calls ResetOffsetPosition on each active player; ReSet does this before laying the
        /// formation out.
        /// </summary>
        public void ReSetOffsetPositions()
        {          
            foreach (Player P in mPlayers)
            {
                P.ResetOffsetPosition();
            }
        }
        /// <summary>
        /// Copies each active player's role and positions from the formation by index, so the
        /// formation arrays must hold at least mPlayers.Count entries. mBasePos stores two corners,
        /// X,Y and Z,W, as pitch fractions. X and Z scale by width and Y and W by height, and
        /// DefaultUpdatePos blends between the corners by ball position. Players are placed on
        /// their line-up spots at once.
        /// </summary>
        private void SetFromFormation()
        {
            int Num =0;
            foreach(Player P in mPlayers)
            {
                P.mRole = mFormation.mPlayerRoles[Num];
                //scale based on pitch dimensions
                P.mBasePos = mFormation.mPlayerPos[Num];
                P.mBasePos.X *= Game.PitchRend.WorldDims.X;
                P.mBasePos.Y *= Game.PitchRend.WorldDims.Y;
                P.mBasePos.Z *= Game.PitchRend.WorldDims.X;
                P.mBasePos.W *= Game.PitchRend.WorldDims.Y;

                // With WorldDims (68,105), a line-up fraction (0.25,0.1) becomes (17,10.5), and a
                // side not shooting up is placed at the mirror image (51,94.5).
                P.mLineUpPos = mFormation.mPlayerLineUpPos[Num];
                P.mLineUpPos.X *= Game.PitchRend.WorldDims.X;
                P.mLineUpPos.Y *= Game.PitchRend.WorldDims.Y;
                if (mShootingUp)
                {
                    P.mLocation.M41 = P.mLineUpPos.X;
                    P.mLocation.M42 = P.mLineUpPos.Y;
                }
                else
                {
                    P.mLocation.M41 = Game.PitchRend.WorldDims.X - P.mLineUpPos.X;
                    P.mLocation.M42 = Game.PitchRend.WorldDims.Y-P.mLineUpPos.Y;
                }
                
                Num++;
            }
        }

        /// <summary>
        /// Rebuilds the side for a new match or restart: queued swaps are cleared, goals are set by
        /// side, and a fresh squad of max(11, defined players) Player objects is created and given
        /// definitions and shirts. The first eleven go on the pitch and the rest to the bench.
        /// Line-up spots are taken from the formation, humans are handed players starting at
        /// mPlayers[1], a set-piece controller is chosen and the statistics are zeroed.
        /// TeamDefinition must be set, through Init or UpdateFromDef, beforehand.
        /// </summary>
        public void ReSet()
        {
            int numOfPlayers = 11;
            TakeTheKickOff = false;
            CancelPendingSubs();
            NumSubstitutesMade = 0;
            NumSubstitutesAskedFor = 0;
            // The home side attacks the goal at Y 0 and defends Y WorldDims.Y; the away side is
            // the mirror. Both goals are centred on the width.
            if (mHome)
            {
                mShootingUp = false;
                mTargetGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
                mTargetGoal.Y =0.0f;
                mTargetGoal.Z = 0.0f;

                mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
                mOurGoal.Y = Game.PitchRend.WorldDims.Y;
                mOurGoal.Z = 0.0f;
            }
            else
            {
                mShootingUp = true;
                mTargetGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
                mTargetGoal.Y = Game.PitchRend.WorldDims.Y;
                mTargetGoal.Z = 0.0f;
                mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
                mOurGoal.Y = 0.0f;
                mOurGoal.Z = 0.0f;
            }
            mPlayers.Clear();
            mBench.Clear();
            mSquad.Clear();
            mPlayersInWall.Clear();
            mPenaltyTakers.Clear();
            // New Player objects are created on each call, so players from a previous ReSet are no
            // longer in these lists.
            for (int i = 0; i < Math.Max(numOfPlayers,TeamDefinition.PlayerInfo.Count); i++)
            {
                mSquad.Add(new Player(mHome));
            }
            // UpdateFromDef assigns Info to each squad member and renders shirts; this must come
            // after the squad exists and before the formation is applied.
            UpdateFromDef(TeamDefinition);
            //set the active players
            for (int i = 0; i < numOfPlayers; i++)
            {
                mPlayers.Add(mSquad[i]);
            }
            //now for the subs
            for (int i = numOfPlayers; i < TeamDefinition.PlayerInfo.Count; i++)
            {
                mBench.Add(mSquad[i]);
            }

            // A placeholder until CalcPlayerDists picks a real nearest player on the first Update.
            NearestPlayer = mPlayers[numOfPlayers-1];
            ReSetOffsetPositions();
            SetFromFormation();
            int Index = 0;
            foreach (Player P in mPlayers)
            {
                // Every player is released from human control before controllers are reassigned
                // below.
                P.mPlayerControlled = -1;
                if (mShootingUp)
                {
                    P.mLocation.M41 = P.mLineUpPos.X;
                    P.mLocation.M42 = P.mLineUpPos.Y;
                }
                else
                {
                    P.mLocation.M41 = Game.PitchRend.WorldDims.X - P.mLineUpPos.X;
                    P.mLocation.M42 = Game.PitchRend.WorldDims.Y - P.mLineUpPos.Y;

                }
                Index++;
            }


            // Team number 0 is home and 1 is away, matching KeyboardTeamSelected and
            // ControllerTeamArray. Each human on this side takes the next player from mPlayers[1]
            // onwards, leaving mPlayers[0] uncontrolled, and NumHumanPlayers ends as the count of
            // humans found.
            if (mHome)
            {
                NumHumanPlayers = 0;
                if (Game.GameMan.NetworkGame)
                {
                    for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                    {
                        if (Game.GameMan.ControllerTeamArray[i] ==0)
                        {
                            mPlayers[1 + NumHumanPlayers++].mPlayerControlled = i;
                        }
                    }
                }
                else
                {
                    if (Game.GameMan.KeyboardTeamSelected == 0)
                    {
                        mPlayers[1 + NumHumanPlayers++].mPlayerControlled = 0;
                    }
                    for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                    {
                        if (Game.GameMan.ControllerTeamArray[i] == 0)
                        {
                            mPlayers[1 + NumHumanPlayers++].mPlayerControlled = i + 1;
                        }
                    }
                }
            }
            else
            {
                NumHumanPlayers = 0;
                if (Game.GameMan.NetworkGame)
                {
                    for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                    {
                        if (Game.GameMan.ControllerTeamArray[i] == 1)
                        {
                            mPlayers[1 + NumHumanPlayers++].mPlayerControlled = i;
                        }
                    }
                }
                else
                {
                    if (Game.GameMan.KeyboardTeamSelected == 1)
                    {
                        mPlayers[1 + NumHumanPlayers++].mPlayerControlled = 0;
                    }
                    for (int i = 0; i < Game.GameMan.ControllerTeamArray.Length; i++)
                    {
                        if (Game.GameMan.ControllerTeamArray[i] == 1)
                        {
                            mPlayers[1 + NumHumanPlayers++].mPlayerControlled = i + 1;
                        }
                    }
               }
            }
            // Runs after NumHumanPlayers is counted, because the choice of controller depends on
            // it.
            ChooseNewSetPieceController();
            NumPassesAttempted = 0;
            NumPassesCompleted = 0;
            NumShots = 0;
            NumShotsOnTarget = 0;
            NumSlideTacklesAttempted = 0;
            NumSlideTacklesCompleted = 0;
            NumFouls = 0;
            NumFoulsGiven = 0;
            NumCrosses = 0;
            NumCorners = 0;
            NumYellows = 0;
            NumReds = 0;
            NumHeaders = 0;
            TimeOfPossesion = 0.0;
            UsingMouse = 0;
            UsingKeyboard = 0;
        }

        /// <summary>
        /// Drives the ball-related decisions of an AI side, which Update calls only when
        /// NumHumanPlayers is zero. While the ball is live, the nearest player may slide tackle or
        /// go for a header. It then gets its chasing target, may have a team-mate sent goal-side of
        /// an opponent about to win the ball, and on this side's own set pieces lines up and runs
        /// at the ball. Formation targets from UpdateTargetPosns are already set; this overrides
        /// only the players it chooses.
        /// </summary>
        public void UpdateAIBallReaction()
        {
            switch(Game.GameMan.GameState)
            {
            // Nothing is decided while a keeper holds the ball or at the breaks.
            case GameManager.eGameState.InAwayGoaliesHands:
            case GameManager.eGameState.InHomeGoaliesHands:
            case GameManager.eGameState.HalfTime:
            case GameManager.eGameState.FullTime:
                return;
            default:
                break;
            }

            if(Game.GameMan.GameState == GameManager.eGameState.InPlay && NearestPlayer.mState == Player.PlayerState.eNormal)
            {
                #region slide tackling

                // A cooldown after a declined tackle, counted down in seconds of game time.
                if(NearestPlayer.NoSlideForTime > 0)
                {
                    NearestPlayer.NoSlideForTime -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                }
                // A slide is only considered when the opponent's nearest player is clearly
                // quicker, more than 10% ahead, and this side did not touch the ball last.
                if(NearestPlayer.mTimeToBall > NearestPlayer.mOpposition.NearestPlayer.mTimeToBall*1.1f && Game.GameMan.MatchBall.LastTouchedBy!=NearestPlayer)
                {
                    //check to see if the ball is behind the player with the ball

                    float AngDotPr = Vector3.Dot(NearestPlayer.mLocation.Up, NearestPlayer.mOpposition.NearestPlayer.mLocation.Up);
                    
                    // A dot product of the two Up vectors below 0.8 means the players' location
                    // matrices differ by more than about 37 degrees.
                    if(AngDotPr < 0.8f)
                    {
                        //work out how long it will take to catch the ball
                        float Height = 0;
                        // The intercept time is compared with the opponent's time, the slide
                        // duration and a 0.1 s minimum, together with a Height above 9.5 from
                        // FindTimeToIntercept.
                        float ActualTime = NearestPlayer.FindTimeToIntercept(12.0f, ref Height);
                        if (ActualTime < NearestPlayer.mOpposition.NearestPlayer.mTimeToBall && ActualTime < Player.SlideTackleTime && Height > 9.5f
                            && ActualTime > 0.1f)
                        {
                            //work out speed of this player
                            float Speed = NearestPlayer.mVel.Length();
                            //look if the ball is at ground level and the player isnt in no tackling mode
                            Vector3 Posn = new Vector3();
                            // GetBallPosnAtTime takes milliseconds, hence the factor of 1000; a
                            // slide is only made at a ball lying below 0.3 in height.
                            Game.GameMan.MatchBall.GetBallPosnAtTime(ActualTime * 1000.0f, ref Posn);
                            if (Posn.Z < 0.3f && NearestPlayer.NoSlideForTime<=0)
                            {
                                //decide if we should do it based on difficulty level
                                if (Game.GameMan.SetPieceRand.NextDouble() < 0.3)
                                {
                                    //scale the velocity to be what the player is now doing
                                    Posn.Z = 0.0f;
                                    // The velocity is turned toward the ball's predicted ground
                                    // point while keeping the player's current speed.
                                    Posn -= NearestPlayer.GetPos();
                                    Posn.Normalize();
                                    NearestPlayer.mVel = Posn * Speed;
                                    NearestPlayer.mOurTeam.NumSlideTacklesAttempted++;
                                    NearestPlayer.mState = Player.PlayerState.eSlideTackling;
                                    NearestPlayer.mStateChangeTimer = Player.SlideTackleTime;
                                }
                                else
                                {
                                    if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
                                    {
                                        //not as good at tackling so let the human have more chance
                                        NearestPlayer.NoSlideForTime = 8.0f;
                                    }
                                    else
                                    {
                                        NearestPlayer.NoSlideForTime = 3.0f;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion slide tackling
                #region header
                // A header is considered when the intercept point is above 1.5 and is reached
                // within a second, the ball is more than 0.5 above the player's height, and it
                // drops to head height plus 0.3 within a second; that wait is converted from
                // milliseconds to seconds.
                if(NearestPlayer.mIntersectPos.Z > 1.5f && NearestPlayer.mTimeToBall <1.0f )
                {
                    //is the ball above our heads?
                    if(Game.GameMan.MatchBall.mPos.Z > NearestPlayer.Info.mHeight+0.5f)
                    {
                        //is the intersection time within our timeframe?
                        float TimeToFall = 0.001f * Game.GameMan.MatchBall.GetTimeUntilBallIsBelowHeight(NearestPlayer.Info.mHeight+0.3f);
                        if(TimeToFall <1.0f)
                        {
                            //should we head it?
                            //work out the intersection pos and see how close it is to our goal posts!
                            Vector3 TestPos = NearestPlayer.GetPos() - NearestPlayer.mOurTeam.mTargetGoal;
                            float DyToDefenceLine = System.Math.Abs(NearestPlayer.mOpposition.mLastDefenderY - NearestPlayer.GetPos().Y);
                            // Only within 16 units of the goal being attacked, or more than 15
                            // units from the opposing last-defender line, is a header worth going
                            // for.
                            if(TestPos.Length() <16 || DyToDefenceLine >15.0f)
                            {
                                //we need to stop all the other players heading first (should probably all do this but i can cope!)
                                foreach (Player PlayChk in mPlayers)
                                {
                                    // Any team-mate already heading is moved into recovery so only
                                    // one player heads for the ball.
                                    if (PlayChk.mState == Player.PlayerState.eHeading)
                                    {
                                        PlayChk.mState = Player.PlayerState.eHeadingRecover;
                                        PlayChk.mStateChangeTimer = Player.HeadingRecoveryTime;
                                    }
                                }
                                //now we can do the header
                                NearestPlayer.mState = Player.PlayerState.eHeading;
                                // The extra 0.3 s keeps the heading state alive slightly past the
                                // time the ball falls, so contact can still happen.
                                NearestPlayer.mStateChangeTimer = TimeToFall+0.3f;//a little delay so it can still hit the ball!
                                NearestPlayer.ClampIntersectPosToPitch();
                                TestPos = NearestPlayer.mIntersectPos - NearestPlayer.GetPos();
                                TestPos.Normalize();
                                float Speed = NearestPlayer.mVel.Length();
                                NearestPlayer.mVel = Speed*TestPos;
                            }
                        }
                    }
                }
                #endregion header
            }
            #region set piece
            // Sides that must stand back from the opponent's restart skip the chase and set-piece
            // logic; their targets stay as UpdateSetPiecePosn left them.
            if (!PlayerNeedsToBe10YardsBack(Game.GameMan.GameState))
            {
                if (Game.GameMan.GameState==GameManager.eGameState.InPlay)
                {
                    // In open play the nearest player heads for the point where it can meet the
                    // ball.
                    NearestPlayer.mTargetPos = NearestPlayer.mIntersectPos;

                    //check to see if we should jump in front of another player as the player will be near us
                    if (Game.GameMan.MatchBall.LastKickedBy != null && Game.GameMan.MatchBall.LastKickedBy.mHome != NearestPlayer.mHome &&
                        NearestPlayer.mOpposition.NearestPlayer.mTimeToBall < System.Math.Min(1.0f, NearestPlayer.mTimeToBall))
                    {

                        Vector3 PosBit = Game.GameMan.MatchBall.mPos - mOurGoal;
                        Vector3 PlayerToBall = Game.GameMan.MatchBall.mPos - NearestPlayer.GetPos();
                        Vector3 GoalBit = NearestPlayer.GetPos() - mOurGoal;
                        float OurPlayerGoalLen = GoalBit.Length();
                        float BallOurGoalLen = PosBit.Length();
                        float BallPlayerLen = PlayerToBall.Length();
                        PosBit /= BallOurGoalLen;
                        // The target sits on the line from the ball toward our goal at 0.2 of the
                        // player's distance to the ball. A player 10 units from a ball that is 20
                        // units from goal aims 2 units goal-side of the ball.
                        NearestPlayer.mTargetPos = Game.GameMan.MatchBall.mPos - 0.2f * BallPlayerLen * PosBit;
                        NearestPlayer.ClampTargetPosToPitch();
                        // If the nearest player is farther from our goal than the ball, and the
                        // ball is more than 4 units out, an outfield team-mate who is nearer goal
                        // than the ball and closest to it is sent 0.4 of its own distance
                        // goal-side of the ball instead.
                        if (OurPlayerGoalLen > BallOurGoalLen && BallOurGoalLen>4)
                        {
                            //well am nearest to our goal so which of our other players is nearest to this goal
                            Player PlayerToUse = null;
                            float ClosestDist = float.MaxValue;
                            foreach (Player P in mPlayers)
                            {
                                if (P.mRole != Formation.ePlayerRoles.GoalKeeper && P != NearestPlayer)
                                {
                                    GoalBit = P.GetPos() - mOurGoal;
                                    OurPlayerGoalLen = GoalBit.Length();
                                    if (OurPlayerGoalLen > 0 && OurPlayerGoalLen < BallOurGoalLen)
                                    {
                                        PlayerToBall = Game.GameMan.MatchBall.mPos - P.GetPos();
                                        float DistToBall = PlayerToBall.Length();
                                        if (DistToBall < ClosestDist)
                                        {
                                            ClosestDist = DistToBall;
                                            PlayerToUse = P;
                                        }
                                    }
                                }
                            }
                            if (PlayerToUse != null)
                            {
                               
                                PlayerToUse.mTargetPos = Game.GameMan.MatchBall.mPos - 0.4f * ClosestDist * PosBit;
                                PlayerToUse.ClampTargetPosToPitch();
                            }
                        }
                    }



                    // Cleared each open-play frame so the next set piece starts with a fresh
                    // run-up.
                    NearestPlayer.mStartedRunUp = false;
                }
                else
                {
                    //set pieces
                    //if its not our set piece then ignore this!
                    if (!mPlayers[0].IsOurSetPiece())
                    {
                        return;
                    }
                    // Until the taker is validly placed and has begun the run-up, it waits 3 units
                    // behind the ball on the line from the aim point. The aim point is 10 units
                    // off the attacked end line at mid-width, and at the far end for shootouts or
                    // when shooting up.
                    if (NearestPlayer.CheckForValidSetPieceTaking() == 0 && !NearestPlayer.mStartedRunUp)
                    {
                        Vector3 AimDir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, 10.0f, 0.0f);
                        if (Game.GameMan.GameState == GameManager.eGameState.AwayPenaltyShootOutKick ||
                            Game.GameMan.GameState == GameManager.eGameState.HomePenaltyShootOutKick)
                        {
                            AimDir.Y = Game.PitchRend.WorldDims.Y - 10.0f;
                        }
                        else if (NearestPlayer.mShootingUp)
                        {
                            AimDir.Y = Game.PitchRend.WorldDims.Y - 10.0f;
                        }
                        AimDir -= Game.GameMan.mSetPiecePosn;
                        AimDir.Normalize();
                        NearestPlayer.mTargetPos = Game.GameMan.mSetPiecePosn - AimDir * 3.0f;
                    }
                    else
                    {
                        // Once the run-up starts, the flag is kept so the player keeps running at
                        // the ball on later frames instead of going back to the waiting spot.
                        NearestPlayer.mStartedRunUp = true;
                    
                        NearestPlayer.mTargetPos = NearestPlayer.mIntersectPos;
                    }
                }
            }
            #endregion set piece
        }

        /// <summary>
        /// True during goal kicks and penalties for either side; non-keepers then get pushed
        /// outside the penalty area.
        /// </summary>
        private bool PlayerNeedsToBeOutOfBox()
        {
            switch (Game.GameMan.GameState)
            {
            case GameManager.eGameState.AwayGoalKick:
            case GameManager.eGameState.AwayPenalty:
            case GameManager.eGameState.HomeGoalKick:
            case GameManager.eGameState.HomePenalty:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// True only for the side defending the other side's restart: corners, free kicks,
        /// kick-offs, penalties and goal kicks. It is false in open play, throw-ins, delays,
        /// celebrations and any unlisted state.
        /// </summary>
        private bool PlayerNeedsToBe10YardsBack(GameManager.eGameState State)
        {
            switch(State)
            {
            case GameManager.eGameState.InPlay:
            case GameManager.eGameState.DelayBeforeSetPiece:
            case GameManager.eGameState.WaitingForCard:
            case GameManager.eGameState.InAwayGoaliesHands:
            case GameManager.eGameState.InHomeGoaliesHands:
            case GameManager.eGameState.HomeThrow:
            case GameManager.eGameState.AwayThrow:
            case GameManager.eGameState.HomeCelebration:
            case GameManager.eGameState.AwayCelebration:
                return false;
            case GameManager.eGameState.AwayCorner:
            case GameManager.eGameState.AwayDirectFreeKick:
            case GameManager.eGameState.AwayInDirectFreeKick:
            case GameManager.eGameState.AwayKickOff:
            case GameManager.eGameState.AwayPenalty:
            case GameManager.eGameState.AwayGoalKick:
                return (mHome);
            case GameManager.eGameState.HomeCorner:
            case GameManager.eGameState.HomeDirectFreeKick:
            case GameManager.eGameState.HomeInDirectFreeKick:
            case GameManager.eGameState.HomeKickOff:
            case GameManager.eGameState.HomePenalty:
            case GameManager.eGameState.HomeGoalKick:
                return (!mHome);
            default:
                return false;
            }
        }

        /// <summary>
        /// Places every player for a restart, and is the fallback for any state that
        /// UpdateTargetPosns does not handle itself. Each branch starts from a formation pass
        /// through DefaultUpdatePos, or the kick-off line-up. It then applies the restart's own
        /// layout, pushes defenders back to 9.6 units from the ball where
        /// PlayerNeedsToBe10YardsBack says so, and keeps non-keepers out of the box on goal kicks
        /// and penalties.
        /// </summary>
        private void UpdateSetPiecePosn()
        {
            Vector3 TestPos = new Vector3();
            GameManager.eGameState TestState = Game.GameMan.GameState;
            //make sure that we dont make the wall move when the delay kicks in as well as pretend
            //its a free kick for defenders that arent tackling
            if (TestState == GameManager.eGameState.DelayBeforeSetPiece)
            {
                // During the pause before a kick-off, positions follow the kick-off layout so
                // players are not moved twice; other pauses fall through to the default branch.
                if (Game.GameMan.mSetPiece == GameManager.eGameState.HomeKickOff ||
                    Game.GameMan.mSetPiece == GameManager.eGameState.AwayKickOff)
                {
                    TestState = Game.GameMan.mSetPiece;
                }
            }
            switch(TestState)
            {
            case GameManager.eGameState.AwayDirectFreeKick:
            case GameManager.eGameState.HomeDirectFreeKick:
            {
                //see if this is an our free kick
                Vector3 LookPos = new Vector3();
                // The formation is steered by a look point that is halfway from the ball to the
                // opponent's goal when the free kick is this side's, or three quarters of the way
                // to our own goal when defending it. Its X is then mirrored across the pitch
                // width.
                if (mPlayers[0].IsOurSetPiece())
                {
                     LookPos = (Game.GameMan.MatchBall.mPos + (mPlayers[0].mOpposition.mOurGoal - Game.GameMan.MatchBall.mPos) * 0.5f);
                }
                else
                {
                    LookPos = (Game.GameMan.MatchBall.mPos + (mOurGoal - Game.GameMan.MatchBall.mPos) * 0.75f);
                }
                LookPos.X = Game.PitchRend.WorldDims.X - LookPos.X;
                DefaultUpdatePos(LookPos);

                foreach (Player P in mPlayers)
                {
                    // Players not waiting to come on are pulled 30% of the way toward the centre
                    // line, so a player 20 units off centre moves 6 units in.
                    float Dx = P.mTargetPos.X - Game.PitchRend.WorldDims.X *0.5f;
                    if(P.mState !=Player.PlayerState.eSubWaitingForPlayer)
                    {
                        P.mTargetPos.X -= Dx *0.3f;
                    }
                    if (PlayerNeedsToBe10YardsBack(TestState))
                    {
                        TestPos = P.mTargetPos - Game.GameMan.mSetPiecePosn;
                        float Len = TestPos.Length();
                        // Within 9.6 units of the ball, a player is pushed out radially to exactly
                        // 9.6. If it is almost on the spot (squared distance 0.1 or less) and has
                        // no usable direction, it goes toward its own goal instead.
                        if (Len < 9.6f)
                        {
                            if (TestPos.LengthSquared() > 0.1f)
                            {
                                TestPos.Normalize();
                                P.mTargetPos = Game.GameMan.mSetPiecePosn + 9.6f * TestPos;
                            }
                            else
                            {
                                TestPos = mOurGoal - Game.GameMan.mSetPiecePosn;
                                TestPos.Normalize();
                                P.mTargetPos = Game.GameMan.mSetPiecePosn + 9.6f * TestPos;
                            }
                        }
                    }
                    if (P.mRole != Formation.ePlayerRoles.GoalKeeper && PlayerNeedsToBeOutOfBox())
                    {
                        // The box tested with true moves the player to 16.7 short of the far end
                        // line, and the other box to 16.7 from the near end line.
                        if (Game.GameMan.IsInBox(P.mTargetPos, true))
                        {
                            P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 16.7f;
                        }
                        else if (Game.GameMan.IsInBox(P.mTargetPos, false))
                        {
                            P.mTargetPos.Y = 16.7f;
                        }
                    }
                }
                //check for set pieces
                if (mPlayersInWall.Count >0)
                {
                    // The wall is centred 9.5 units from the ball toward our goal and runs across
                    // that line, with 0.8 units between players. The first player starts count*0.5
                    // sideways steps out, so with four players the offsets are +1.6, +0.8, 0 and
                    // -0.8 from the centre point.
                    Vector3 BallToGoal = mOurGoal - Game.GameMan.mSetPiecePosn;
                    Vector3 BallToWallPlayer;
                    Vector3 SidewaysVector;
                    BallToGoal.Normalize();
                    SidewaysVector = Vector3.Cross(BallToGoal,new Vector3(0,0,1.0f));
                    SidewaysVector *= 0.8f;
                    BallToWallPlayer = Game.GameMan.mSetPiecePosn +( BallToGoal*9.5f);
                    BallToWallPlayer += mPlayersInWall.Count*0.5f*SidewaysVector;
                    
                    foreach (Player P in mPlayersInWall)
                    {
                        P.mTargetPos = BallToWallPlayer;
                        BallToWallPlayer -= SidewaysVector;
                    }
                }
                break;
            }

            case GameManager.eGameState.HomeKickOff:
            case GameManager.eGameState.AwayKickOff:
            { 
                //find which player is nearest to kick off

                Player PlayerToPlace = mPlayers[0];
                float MinLen = 10000; 
                Vector3 Centre = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 0);
                foreach (Player P in mPlayers)
                {
                    if (P.mState != Player.PlayerState.eSubWaitingForPlayer)
                    {
                        TestPos.X = P.mBasePos.X;
                        TestPos.Y = P.mBasePos.Y;
                        TestPos.Z = 0;
                        TestPos.X = P.mLineUpPos.X + P.mPosOffset.X;
                        TestPos.Y = P.mLineUpPos.Y + P.mPosOffset.Y;
                        if (!mShootingUp)
                        {
                            TestPos.Y = Game.PitchRend.WorldDims.Y - TestPos.Y;
                            TestPos.X = Game.PitchRend.WorldDims.X - TestPos.X;
                        }
                        Vector3 TestVector = TestPos - Centre;

                        if (P.mOurTeam.NumHumanPlayers > 0)
                        {
                            if (TestVector.LengthSquared() < MinLen && P.mPlayerControlled == -1)
                            {
                                MinLen = TestVector.LengthSquared();
                                PlayerToPlace = P;
                            }
                        }
                        else
                        {
                            if ((TestVector.LengthSquared() < MinLen) && P != P.mOurTeam.NearestPlayer)
                            {
                                MinLen = TestVector.LengthSquared();
                                PlayerToPlace = P;
                            }
                        }
                    // The defending side's kick-off spots are pushed out to 9.6 units from the
                    // ball.
                    if (PlayerNeedsToBe10YardsBack(TestState))
                    {
                        TestVector = TestPos - Game.GameMan.mSetPiecePosn;
                        float Len = TestVector.Length();
                        if (Len < 9.6f)
                        {
                            TestVector.Normalize();
                            TestPos = Game.GameMan.mSetPiecePosn + 9.6f * TestVector;
                        }
                    }
                    P.mTargetPos = TestPos;
                    }
                }

                //right now have the nearest player hold the kick off
                if (PlayerToPlace != null && PlayerToPlace.IsOurSetPiece())
                {
                    float Offs = 1.0f;
                    if (TakeTheKickOff)
                    {
                        Offs = 0.0f;
                    }
                    if (PlayerToPlace.mTargetPos.X < Game.PitchRend.WorldDims.X * 0.5f)
                    {
                        PlayerToPlace.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f - Offs;
                    }
                    else
                    {
                        PlayerToPlace.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f - Offs;
                    }
                    PlayerToPlace.mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;


                    if (NearestPlayer.mTargetPos.X < Game.PitchRend.WorldDims.X * 0.5f)
                    {
                        NearestPlayer.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f - Offs;
                    }
                    else
                    {
                        NearestPlayer.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f - Offs;
                    }
                    NearestPlayer.mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                }
                break;
            }

            case GameManager.eGameState.AwayCorner:
            case GameManager.eGameState.HomeCorner:
            {
                // Formation targets are computed from the real ball position first, then adjusted
                // by role.
                DefaultUpdatePos(Game.GameMan.MatchBall.mPos);

                //are we taking the corner?
                if (mPlayers[0].IsOurSetPiece())
                {
                    foreach (Player P in mPlayers)
                    {
                        switch (P.mRole)
                        {
                            case Formation.ePlayerRoles.TargetMan:
                            case Formation.ePlayerRoles.Sweeper:
                            case Formation.ePlayerRoles.CentreBack:
                                if (mShootingUp)
                                {
                                    P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f + (P.mPosOffset.X * 2.0f);
                                    P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 10.0f + (P.mPosOffset.Y * 2.0f);
                                }
                                else
                                {
                                    P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f + (P.mPosOffset.X * 2.0f);
                                    P.mTargetPos.Y = 10.0f + (P.mPosOffset.Y * 2.0f);
                                }

                                break;

                            case Formation.ePlayerRoles.FullBack:
                            case Formation.ePlayerRoles.WingBack:
                                P.mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                                float Dx = P.mTargetPos.X - Game.PitchRend.WorldDims.X * 0.5f;
                                P.mTargetPos.X -= Dx * 0.5f;
                                break;

                        }
                    }
                }
                else
                {
                    // Defending corners keep the strikers 2 units on their own side of halfway and
                    // the central roles 10 units off their own end line. Full backs and wing backs
                    // stand 2 units either side of centre, 1 unit off their own end line, picking
                    // the side that matches their base X.
                    foreach (Player P in mPlayers)
                    {
                        switch (P.mRole)
                        {
                            case Formation.ePlayerRoles.SupportStriker:
                            case Formation.ePlayerRoles.OnTheShoulderPredator:
                                if (mShootingUp)
                                {
                                    P.mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f - 2.0f;
                                }
                                else
                                {
                                    P.mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f + 2.0f;
                                }
                                break;
                            case Formation.ePlayerRoles.TargetMan:
                            case Formation.ePlayerRoles.Sweeper:
                            case Formation.ePlayerRoles.CentreBack:
                                 if (!mShootingUp)
                                {
                                    P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f + (P.mPosOffset.X * 2.0f);
                                    P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 10.0f + (P.mPosOffset.Y * 2.0f);
                                }
                                else
                                {
                                    P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f + (P.mPosOffset.X * 2.0f);
                                    P.mTargetPos.Y = 10.0f + (P.mPosOffset.Y * 2.0f);
                                }
                                break;
                            case Formation.ePlayerRoles.FullBack:
                            case Formation.ePlayerRoles.WingBack:
                                if (!mShootingUp)
                                {
                                    if (P.mBasePos.X > Game.PitchRend.WorldDims.X * 0.5f)
                                    {
                                        P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f + 2.0f;
                                    }
                                    else
                                    {
                                        P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f-2.0f;
                                    }
                                    P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 1.0f;
                                }
                                else
                                {
                                    if (P.mBasePos.X > Game.PitchRend.WorldDims.X * 0.5f)
                                    {
                                        P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f + 2.0f;
                                    }
                                    else
                                    {
                                        P.mTargetPos.X = Game.PitchRend.WorldDims.X * 0.5f - 2.0f;
                                    }
                                    P.mTargetPos.Y = 1.0f;
                                }
                                break;
                        }
                         // Defenders are then pushed out of the 9.6-unit circle around the corner
                         // spot, using the same fallback toward our goal when a target sits on the
                         // spot.
                         if (PlayerNeedsToBe10YardsBack(TestState))
                         {
                             Vector3 BallToPlayer = P.mTargetPos - Game.GameMan.mSetPiecePosn;
                             float Len = BallToPlayer.Length();
                             if (Len < 9.6f)
                             {
                                 if (BallToPlayer.LengthSquared() > 0.1f)
                                 {
                                     BallToPlayer.Normalize();
                                     P.mTargetPos = Game.GameMan.mSetPiecePosn + 9.6f * BallToPlayer;
                                 }
                                 else
                                 {
                                     BallToPlayer = mOurGoal - Game.GameMan.mSetPiecePosn;
                                     BallToPlayer.Normalize();
                                     P.mTargetPos = Game.GameMan.mSetPiecePosn + 9.6f * BallToPlayer;
                                 }
                             }
                         }
                    }


                }
                break;
            }

            case GameManager.eGameState.HomeInDirectFreeKick:
            case GameManager.eGameState.AwayInDirectFreeKick:
            default:
            {
                // Indirect free kicks, throw-ins, set-piece delays and every other unlisted state
                // use the plain formation around the ball, followed by the distance and box rules.
                DefaultUpdatePos(Game.GameMan.MatchBall.mPos);

                foreach (Player P in mPlayers)
                {
                    if (PlayerNeedsToBe10YardsBack(TestState))
                    {
                        Vector3 BallToPlayer = P.mTargetPos - Game.GameMan.mSetPiecePosn;
                        float Len = BallToPlayer.Length();
                        if (Len < 9.6f)
                        {
                            if (BallToPlayer.LengthSquared() > 0.1f)
                            {
                                BallToPlayer.Normalize();
                                P.mTargetPos = Game.GameMan.mSetPiecePosn + 9.6f * BallToPlayer;
                            }
                            else
                            {
                                BallToPlayer = mOurGoal - Game.GameMan.mSetPiecePosn;
                                BallToPlayer.Normalize();
                                P.mTargetPos = Game.GameMan.mSetPiecePosn + 9.6f * BallToPlayer;
                            }
                        }
                    }
                    if (P.mRole != Formation.ePlayerRoles.GoalKeeper && PlayerNeedsToBeOutOfBox())
                    {
                        if (Game.GameMan.IsInBox(P.mTargetPos, true))
                        {
                            P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 16.7f;
                        }
                        else if (Game.GameMan.IsInBox(P.mTargetPos, false))
                        {
                            P.mTargetPos.Y = 16.7f;
                        }
                    }
                }
                //keep the carded player standing still while the card is shown
                if (Game.GameMan.GameState == GameManager.eGameState.WaitingForCard && Game.GameMan.mOfficials.mPlayerToBeCarded != null)
                {
                    Game.GameMan.mOfficials.mPlayerToBeCarded.mTargetPos = Game.GameMan.mOfficials.mPlayerToBeCarded.GetPos();
                }
                break;
            }
            }
        }

        /// <summary>
        /// Computes each active player's formation target from a ball position. Everything is
        /// worked as if this side shoots up and is mirrored back at the end. The ball's pitch
        /// fractions blend each player between its two base corners. An attack weight from the game
        /// state then sets how far roles push forward or drop behind the ball and the opposing last
        /// defender. Players waiting to come on, and the one a human uses to take this side's own
        /// set piece, keep their targets.
        /// </summary>
        private void DefaultUpdatePos(Vector3 BallPosToUse)
        {
            Vector3 PlayerPos = new Vector3();
            Vector3 LastFieldPos = new Vector3();
            Vector3 LastBallPos = BallPosToUse;
            // The ball's position as fractions of the pitch. Only X is clamped to 0..1, because
            // the ball may leave the pitch further than players are allowed to.
            float BallXDiff = BallPosToUse.X / Game.PitchRend.WorldDims.X;
            float BallYDiff = BallPosToUse.Y / Game.PitchRend.WorldDims.Y;
            //clamp the ball to within the playing limits the ball can be more extreme positionally than the players last known position
            if (BallXDiff < 0.0f)
            {
                BallXDiff = 0.0f;
            }
            if (BallXDiff > 1.0f)
            {
                BallXDiff = 1.0f;
            }
            if (!mShootingUp)
            {
                //invert the ball position as if were at the opp side of the pitch
                LastBallPos.X = Game.PitchRend.WorldDims.X - LastBallPos.X;
                LastBallPos.Y = Game.PitchRend.WorldDims.Y - LastBallPos.Y;
                BallYDiff = 1.0f - BallYDiff;
                BallXDiff = 1.0f - BallXDiff;
            }
            //we need to clamp the position to prevent players snaking down the sides
            if (BallYDiff < 0.4f)
            {
                float Diff = BallXDiff - 0.5f;
                BallXDiff -= Diff * 0.5f * (1.0f - (BallYDiff / 0.4f));
            }
            float Attack = 0.0f;
            int AllTeamCanDefend = 0;
            switch (Game.GameMan.GameState)
            {
                
                    case GameManager.eGameState.InPlay:
                    {
                        //work out how close the balls going to be to us for offense and defense

                        float TimeToShot = (mPlayers[0].mOurTeam.NearestPlayer.mTimeToBall);
                        float TimeToDef = (mPlayers[0].mOpposition.NearestPlayer.mTimeToBall);
                        
                        float Diff = TimeToDef - TimeToShot;
                        // In open play, attack is (opponent time - our time)/2 + 0.5, clamped to
                        // 0..1: equal times give 0.5, and reaching the ball one second earlier
                        // gives 1.
                        Attack =((Diff / 2.0f)) + 0.5f;
                        if(Attack <0)
                        {
                            Attack = 0.0f;
                        }
                        else if(Attack >1)
                        {
                            Attack = 1;
                        }

                        if(TimeToShot <TimeToDef)
                        {
                            // The whole side may push up when it reaches the ball first and it
                            // both last kicked and last touched it.
                            if(Game.GameMan.MatchBall.LastKickedBy !=null && Game.GameMan.MatchBall.LastKickedBy.mHome==mHome && Game.GameMan.MatchBall.LastTouchedBy.mHome==mHome)
                            {
                                AllTeamCanDefend =1;
                            }
                        }
                        break;
                    }

                    case GameManager.eGameState.HomeThrow:
                    case GameManager.eGameState.HomeDirectFreeKick:
                    case GameManager.eGameState.HomeInDirectFreeKick:
                    case GameManager.eGameState.HomeCorner:
                    case GameManager.eGameState.HomeKickOff:
                    case GameManager.eGameState.HomePenalty:
                    case GameManager.eGameState.HomeGoalKick:
                        // On this side's own restart it attacks fully; on the opponent's restart
                        // attack stays 0.
                        if (mHome)
                        {
                            Attack = 1;
                            AllTeamCanDefend = 1;
                        }
                        break;
                    case GameManager.eGameState.AwayThrow:
                    case GameManager.eGameState.AwayDirectFreeKick:
                    case GameManager.eGameState.AwayInDirectFreeKick:
                    case GameManager.eGameState.AwayCorner:
                    case GameManager.eGameState.AwayKickOff:
                    case GameManager.eGameState.AwayPenalty:
                    case GameManager.eGameState.AwayGoalKick:
                        if (!mHome)
                        {
                            Attack = 1;
                            AllTeamCanDefend = 1;
                        }
                        break;
            }

            // This reshapes the Y fraction as y*y + (1-attack)*(y - y*y), so it is y*y at full
            // attack and unchanged at zero. With y 0.5 that is 0.25 or 0.5.
            BallYDiff = BallYDiff * BallYDiff + (1.0f - Attack) * (BallYDiff - BallYDiff * BallYDiff);
            //work out the defenders bias if we have the ball
            float Max = 0.0f;
            float DefenderY = Game.PitchRend.WorldDims.Y;
            // Max is the opposing outfield player furthest toward our target, the last defender,
            // and DefenderY the one nearest our own end, both in this side's shooting-up frame.
            // Keepers are ignored.
            foreach (Player DPlayer in mPlayers[0].mOpposition.mPlayers)
            {
                if (DPlayer.mRole != Formation.ePlayerRoles.GoalKeeper)
                {
                    float CompareValue = DPlayer.GetPos().Y;
                    if (DPlayer.mShootingUp)
                    {
                        CompareValue = Game.PitchRend.WorldDims.Y - CompareValue;
                    }
                    if (CompareValue > Max)
                    {
                        Max = CompareValue;
                    }
                    if (CompareValue < DefenderY)
                    {
                        DefenderY = CompareValue;
                    }
                }
            }
            // The last-defender line is stored on the opposition in world coordinates, mirrored
            // back when this side shoots down.
            if(mShootingUp)
            {
                mPlayers[0].mOpposition.mLastDefenderY = Max;
            }
            else
            {
                mPlayers[0].mOpposition.mLastDefenderY = Game.PitchRend.WorldDims.Y - Max;
            }
            // The line used for attackers is never behind the ball, so it is at least the ball's Y
            // plus 1.
            if(LastBallPos.Y +1.0f >Max)
            {
                Max = LastBallPos.Y + 1.0f;
            }
            //update players
            foreach (Player P in mPlayers)
            {
                if (P.mState != Player.PlayerState.eSubWaitingForPlayer)
                {
                    PlayerPos.X = P.mBasePos.X + P.mPosOffset.X;
                    PlayerPos.Y = P.mBasePos.Y + P.mPosOffset.Y;
                    PlayerPos.Z = 0;

                    // The base point, with offset, is blended toward the other corner by each ball
                    // fraction: X toward mBasePos.Z and Y toward mBasePos.W.
                    PlayerPos.X = BallXDiff * P.mBasePos.Z + (1.0f - BallXDiff) * PlayerPos.X;
                    PlayerPos.Y = BallYDiff * P.mBasePos.W + (1.0f - BallYDiff) * PlayerPos.Y;
                    switch (P.mRole)

                    {
                        case Formation.ePlayerRoles.FullBack:
                            // A full back ahead of the ball is pulled toward 2 units behind it,
                            // all the way at attack 0 and not at all at attack 1.
                            if (PlayerPos.Y > LastBallPos.Y)
                            {
                                PlayerPos.Y = LastBallPos.Y - 2.0f + Attack * (PlayerPos.Y - (LastBallPos.Y - 2.0f));
                            }
                            break;
                        case Formation.ePlayerRoles.WingBack:
                            // Wing backs drop 2 behind the ball when defending. When the whole
                            // side can push on and the ball is on their flank, they advance on a
                            // square-root blend to at least midway between the ball and the far
                            // end, but not past the last-defender line. They never fall more than
                            // 4 units behind the ball.
                            if (Attack == 0.0f)
                            {
                                if (PlayerPos.Y > LastBallPos.Y)
                                {
                                    PlayerPos.Y = LastBallPos.Y - 2.0f;
                                }
                            }
                            else
                            {
                                if (AllTeamCanDefend ==1)
                                {
                                    if ((BallXDiff > 0.5f && P.mBasePos.X > Game.PitchRend.WorldDims.X * 0.5f) || (BallXDiff < 0.5f && P.mBasePos.X < Game.PitchRend.WorldDims.X * 0.5f))
                                    {
                                        float WingBackYDiff = (float)Math.Sqrt(BallYDiff);
                                        PlayerPos.Y = WingBackYDiff * P.mBasePos.W + (1.0f - WingBackYDiff) * PlayerPos.Y;
                                        if (PlayerPos.Y < (LastBallPos.Y + Game.PitchRend.WorldDims.Y) * 0.5f)
                                        {
                                            PlayerPos.Y = (LastBallPos.Y + Game.PitchRend.WorldDims.Y) * 0.5f;
                                        }
                                        if (PlayerPos.Y > Math.Max(Max, LastBallPos.Y))
                                        {
                                            PlayerPos.Y = Math.Max(Max, LastBallPos.Y);
                                        }
                                    }
                                }
                                if (PlayerPos.Y < LastBallPos.Y - 4.0f)
                                {
                                    PlayerPos.Y = LastBallPos.Y - 4.0f;
                                }
                            }
                            break;
                        case Formation.ePlayerRoles.CentreBack:
                            // Centre backs, sweepers and liberos never stand ahead of the ball;
                            // sweepers and liberos also follow the ball's X while it lies inside
                            // their base X range.
                            if (PlayerPos.Y > LastBallPos.Y)
                            {
                                PlayerPos.Y = LastBallPos.Y - 2.0f;
                            }
                            break;
                        case Formation.ePlayerRoles.Sweeper:
                        case Formation.ePlayerRoles.Libero:
                            if (PlayerPos.Y > LastBallPos.Y)
                            {
                                PlayerPos.Y = LastBallPos.Y - 2.0f;
                            }
                            if (LastBallPos.X > P.mBasePos.X && LastBallPos.X < P.mBasePos.Z)
                            {
                                PlayerPos.X = LastBallPos.X;
                            }
                            break;
                        case Formation.ePlayerRoles.DefensiveMidfielder:
                            // Holding midfielders sit 4 units beyond the opponent nearest our own
                            // end.
                            PlayerPos.Y = DefenderY + 4.0f;
                            break;
                        case Formation.ePlayerRoles.TargetMan:
                        case Formation.ePlayerRoles.OnTheShoulderPredator:
                            // Forwards play on the last-defender line. A target man within 16
                            // units of the end line drifts toward a point 4 units off centre, on
                            // the side away from the ball, by the square root of its depth. At 4
                            // units from the end that is sqrt(0.75), about 0.87. Forwards never
                            // stay behind the ball and are kept between halfway and 3 units from
                            // the end line.
                            PlayerPos.Y = Max;
                            if (P.mRole == Formation.ePlayerRoles.TargetMan)
                            {
                                if (PlayerPos.Y >Game.PitchRend.WorldDims.Y - 16.0f)
                                {
                                   float IncTarget = (PlayerPos.Y - (Game.PitchRend.WorldDims.Y - 16.0f))/16.0f;
                                   IncTarget = (float)Math.Sqrt(IncTarget);
                                   if (LastBallPos.X > Game.PitchRend.WorldDims.X * 0.5f)
                                   {
                                       PlayerPos.X = PlayerPos.X + IncTarget * (Game.PitchRend.WorldDims.X * 0.5f - 4.0f - PlayerPos.X);
                                   }
                                   else
                                   {
                                       PlayerPos.X = PlayerPos.X + IncTarget * (Game.PitchRend.WorldDims.X * 0.5f + 4.0f- PlayerPos.X);
                                   }
                                }
                            }
                            if (LastBallPos.Y > PlayerPos.Y)
                            {
                                PlayerPos.Y = LastBallPos.Y;
                            }
                            //clamp to box area
                            if (PlayerPos.Y < Game.PitchRend.WorldDims.Y * 0.5f)
                            {
                                PlayerPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                            }
                            if (PlayerPos.Y > Game.PitchRend.WorldDims.Y - 3)
                            {
                                PlayerPos.Y = Game.PitchRend.WorldDims.Y - 3;
                            }
                            break;

                        case Formation.ePlayerRoles.SupportStriker:
                            // Support strikers play 3 units behind the last line, not behind the
                            // ball, and are kept between 3 units short of halfway and 5 units from
                            // the end line.
                            PlayerPos.Y = Max - 3.0f;
                            if (LastBallPos.Y > PlayerPos.Y)
                            {
                                PlayerPos.Y = LastBallPos.Y;
                            }
                            //clamp to box area
                            if (PlayerPos.Y < Game.PitchRend.WorldDims.Y * 0.5f - 3)
                            {
                                PlayerPos.Y = Game.PitchRend.WorldDims.Y * 0.5f - 3;
                            }
                            if (PlayerPos.Y > Game.PitchRend.WorldDims.Y - 5)
                            {
                                PlayerPos.Y = Game.PitchRend.WorldDims.Y - 5;
                            }
                            break;
                        case Formation.ePlayerRoles.Winger:

                        case Formation.ePlayerRoles.AttackingMidfielder:

                            // Wingers and attacking midfielders blend by attack weight from a
                            // local point to an edge point. The local point is their formation Y,
                            // capped 6 ahead of the ball and set to 12 when the formation Y is
                            // under 12. The edge point is 2 short of the last line, capped at 6
                            // from the end line and never past the line itself.
                            float LocalMid = PlayerPos.Y;
                            float EdgePoint = PlayerPos.Y;
                            if (Max < Game.PitchRend.WorldDims.Y - 6)
                            {
                                EdgePoint = Max - 2.0f;
                            }
                            else
                            {
                                EdgePoint = Game.PitchRend.WorldDims.Y - 6;
                            }
                            if (EdgePoint > Max)
                            {
                                EdgePoint = Max;
                            }

                            if (PlayerPos.Y > LastBallPos.Y + 6)
                            {
                                LocalMid = LastBallPos.Y + 6;
                            }
                            if (PlayerPos.Y < 12)
                            {
                                LocalMid = 12;
                            }
                            PlayerPos.Y = LocalMid + Attack * (EdgePoint - LocalMid);
                            break;
                    }
                    //do some odd ball transform because of corner rather than reworking out y pos
                    if (!mShootingUp)
                    {
                        PlayerPos.Y = Game.PitchRend.WorldDims.Y - PlayerPos.Y;
                        PlayerPos.X = Game.PitchRend.WorldDims.X - PlayerPos.X;

                    }
                    // Targets are kept at least 0.5 units inside every pitch edge.
                    if (PlayerPos.X < 0.5f)
                    {
                        PlayerPos.X = 0.5f;
                    }
                    else if (PlayerPos.X > Game.PitchRend.WorldDims.X - 0.5f)
                    {
                        PlayerPos.X = Game.PitchRend.WorldDims.X - 0.5f;
                    }
                    if (PlayerPos.Y < 0.5f)
                    {
                        PlayerPos.Y = 0.5f;
                    }
                    else if (PlayerPos.Y > Game.PitchRend.WorldDims.Y - 0.5f)
                    {
                        PlayerPos.Y = Game.PitchRend.WorldDims.Y - 0.5f;
                    }
                    //if were nto controlling this player and were not taking a set piece then move to position
                    if (!P.IsOurSetPiece() || P.mPlayerControlled != P.mOurTeam.SetPieceController || P.mPlayerControlled == -1)
                    {
                        P.mTargetPos = PlayerPos;
                        P.ClampTargetPosToPitch();
                    }
                }
            }
        }

        /// <summary>
        /// Chooses how targets are set for the current game state. Open play follows the ball
        /// predicted 1.5 s ahead. Keeper-held balls and goal kicks use a point 10 units from
        /// centre. Breaks walk players off, shootouts use a fixed layout, and every other state
        /// goes to UpdateSetPiecePosn.
        /// </summary>
        private void UpdateTargetPosns()
        {
            Vector3 PredictedBallPos;
            PredictedBallPos = new Vector3();
            GameManager.eGameState TestState = Game.GameMan.GameState;
            switch (TestState)
            {
            case GameManager.eGameState.InPlay:
                // The prediction time is in milliseconds, so 1.5 s is 1500.
                Game.GameMan.MatchBall.GetBallPosnAtTime((long)(1.5 * 1000), ref PredictedBallPos);
                DefaultUpdatePos(PredictedBallPos);
                break;
            case GameManager.eGameState.InHomeGoaliesHands:
            case GameManager.eGameState.InAwayGoaliesHands:
            case GameManager.eGameState.HomeGoalKick:
            case GameManager.eGameState.AwayGoalKick:
            {
                // The formation is driven by a point 10 units from the centre spot, on the half
                // away from the ball's half. Outfield Y is then halved toward halfway so the side
                // compacts around the middle.
                Vector3 BallTestPosn = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 0);
                if (Game.GameMan.MatchBall.mPos.Y < Game.PitchRend.WorldDims.Y * 0.5f)
                {
                    BallTestPosn.Y += 10.0f;
                }
                else
                {
                    BallTestPosn.Y -= 10.0f;
                }
                DefaultUpdatePos(BallTestPosn);
                //scale the ball pos for distance
                foreach (Player P in mPlayers)
                {
                    if (P.mRole != Formation.ePlayerRoles.GoalKeeper)
                    {
                        float Dy = (P.mTargetPos.Y - Game.PitchRend.WorldDims.Y * 0.5f);
                        P.mTargetPos.Y -= Dy * 0.5f;
                    }
                    else
                    {
                        //make sure the keeper faces the ball
                        if (P.IsOurSetPiece())
                        {
                            // A keeper holding the ball stands 15.5 units out from its own end
                            // line, keeping its current X while within 16.5 of the centre line.
                            if (Game.GameMan.GameState == GameManager.eGameState.InHomeGoaliesHands ||
                                Game.GameMan.GameState == GameManager.eGameState.InAwayGoaliesHands)
                            {
                                if (P.mShootingUp)
                                {
                                    P.mTargetPos.Y = 15.5f;
                                }
                                else
                                {
                                    P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 15.5f;
                                }
                                float TestX = P.GetPos().X;
                                if (Math.Abs(TestX - 0.5f * Game.PitchRend.WorldDims.X) < 16.5f)
                                {
                                    P.mTargetPos.X = TestX;
                                }
                            }
                        }
                    }
                }
                break;
            }
            case GameManager.eGameState.HalfTime:
            case GameManager.eGameState.FullTime:
                foreach (Player P in mPlayers)
                {
                    // At a break, players first walk to halfway. Within 4 units of it they head 3
                    // units past the stand offset beyond the touchline on the tunnel side, using
                    // stand 2 for positive tunnel X and stand 3 otherwise; until then they head
                    // for that touchline.
                    P.mTargetPos.Y = 0.5f * Game.PitchRend.WorldDims.Y;
                    Vector3 TunnelPos = Game.PitchRend.GetTunnelPos();
                    if (Math.Abs(P.GetPos().Y - P.mTargetPos.Y) < 4.0f)
                    {
                        if (TunnelPos.X > 0)
                        {
                            P.mTargetPos.X = Game.PitchRend.WorldDims.X + Game.GameMan.HomeTeam.TeamDefinition.StandDefs[2].adoffset + 3.0f;
                        }
                        else
                        {
                            P.mTargetPos.X = -Game.GameMan.HomeTeam.TeamDefinition.StandDefs[3].adoffset - 3.0f;
                        }
                    }
                    else
                    {
                        if (TunnelPos.X > 0)
                        {
                            P.mTargetPos.X = Game.PitchRend.WorldDims.X;
                        }
                        else
                        {
                            P.mTargetPos.X = 0.0f;
                        }
                    }
                }
                break;
            case GameManager.eGameState.HomePenaltyShootOutKick:
            case GameManager.eGameState.AwayPenaltyShootOutKick:
            case GameManager.eGameState.HomePenaltyShootOutKickTaken:
            case GameManager.eGameState.AwayPenaltyShootOutKickTaken:
            {
                foreach (Player P in mPlayers)
                {

                    if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        if ((P.mHome && (Game.GameMan.GameState == GameManager.eGameState.HomePenaltyShootOutKick ||
                            Game.GameMan.GameState == GameManager.eGameState.HomePenaltyShootOutKickTaken)))
                        {
                            P.mTargetPos.X = 0.5f * Game.PitchRend.WorldDims.X + 6.0f*4.0f;
                            P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 6.0f;                            
                        }
                        else if(!P.mHome && (Game.GameMan.GameState == GameManager.eGameState.AwayPenaltyShootOutKick ||
                            Game.GameMan.GameState == GameManager.eGameState.AwayPenaltyShootOutKickTaken))
                        {
                            P.mTargetPos.X = 0.5f * Game.PitchRend.WorldDims.X - 6.0f*4.0f;
                            P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 6.0f;     
                        }
                        else
                        {
                            P.mTargetPos.X = 0.5f * Game.PitchRend.WorldDims.X;
                            P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 0.5f;
                        }
                        P.mTargetPos.Z = 0.0f;
                    }
                    else if (mHome)
                    {
                        P.mTargetPos.X = 0.5f * Game.PitchRend.WorldDims.X + 5.0f;
                        P.mTargetPos.Y = 0.5f * Game.PitchRend.WorldDims.Y;
                        P.mTargetPos.Z = 0.0f;
                    }
                    else
                    {
                        P.mTargetPos.X = 0.5f * Game.PitchRend.WorldDims.X - 5.0f;
                        P.mTargetPos.Y = 0.5f * Game.PitchRend.WorldDims.Y;
                        P.mTargetPos.Z = 0.0f;
                    }


                }
                break;
            }
            default:
                UpdateSetPiecePosn();
                break;
            }
        }

        /// <summary>
        /// Picks NearestPlayer for the frame. In a shootout it is the front of the penalty queue.
        /// In open play, when humans are involved, or when the restart is not ours, it is the
        /// outfield player in normal state with the smallest positive time to the ball. The last
        /// set-piece taker is excluded by a 99999 time, and the fallback is mPlayers[1]. On an AI
        /// side's own restart it is the outfield player whose line-up spot is nearest the ball.
        /// Goal kicks use mPlayers[0] in both non-shootout cases.
        /// </summary>
        public void CalcPlayerDists()
        {
            if (Game.GameMan.GameState == GameManager.eGameState.HomePenaltyShootOutKick ||
                Game.GameMan.GameState == GameManager.eGameState.AwayPenaltyShootOutKick)
            {

                NearestPlayer = mPenaltyTakers[0];
                NearestPlayer.mIntersectPos = Game.GameMan.MatchBall.mPos;
            }
            else if (Game.GameMan.GameState == GameManager.eGameState.InPlay || NumHumanPlayers > 0 || !mPlayers[0].IsOurSetPiece())
            {
                Player PlayerToUse = mPlayers[1];
                if (Game.GameMan.GameState == GameManager.eGameState.HomeGoalKick || Game.GameMan.GameState == GameManager.eGameState.AwayGoalKick)
                {
                    PlayerToUse = mPlayers[0];
                }
                else
                {
                    float MinTime = 100000;
                    foreach (Player Pl in mPlayers)
                    {
                        // CalcTimeToBall runs on every active player in these loops, so
                        // mTimeToBall is fresh for the controller-switch code that follows in
                        // Update; the goal-kick path skips it.
                        Pl.CalcTimeToBall();
                        if (Pl.mRole != Formation.ePlayerRoles.GoalKeeper)
                        {
                            if (Pl == Game.GameMan.mLastSetPieceTaker)
                            {
                                Pl.mTimeToBall = 99999;
                            }
                            if (Pl.mTimeToBall < MinTime && Pl.mTimeToBall > 0 && Pl.mState == Player.PlayerState.eNormal)
                            {
                                PlayerToUse = Pl;
                                MinTime = Pl.mTimeToBall;
                            }
                        }

                    }
                }
                //make sure im the server before choosing new set piece takers
                if (!Game.GameMan.NetworkGame || Game.GameMan.GameNet.IAmServer)
                {
                    NearestPlayer = PlayerToUse;
                }
            }
            else
            {
                Player PlayerToUse = mPlayers[1];
                float BestDist = 100000.0f;
                if (Game.GameMan.GameState == GameManager.eGameState.HomeGoalKick || Game.GameMan.GameState == GameManager.eGameState.AwayGoalKick)
                {
                    PlayerToUse = mPlayers[0];
                }
                else
                {
                    foreach (Player P in mPlayers)
                    {
                        P.CalcTimeToBall();
                        if (P.mRole != Formation.ePlayerRoles.GoalKeeper)
                        {
                            // Line-up spots are mirrored for a side shooting down and compared by
                            // squared distance to the set-piece spot.
                            Vector3 TestPos = P.mLineUpPos;
                            if (!P.mShootingUp)
                            {
                                TestPos.X = Game.PitchRend.WorldDims.X - TestPos.X;
                                TestPos.Y = Game.PitchRend.WorldDims.Y - TestPos.Y;
                            }
                            Vector3 Dir = TestPos - Game.GameMan.mSetPiecePosn;
                            float Len = Dir.LengthSquared();
                            if (Len < BestDist)
                            {
                                PlayerToUse = P;
                                BestDist = Len;
                            }
                        }
                    }
                }
                NearestPlayer = PlayerToUse;
            }
        }

        /// <summary>
        /// The per-frame step, in an order the steps depend on. Distances come first because
        /// controller switching reads them. Substitutions run only while play is stopped and no
        /// keeper holds the ball. Targets are set before AI overrides and before each Player.Update
        /// moves players. Forced changes are checked last, against the action bits the player
        /// updates have just set.
        /// </summary>
        public void Update()
        {
            CalcPlayerDists();
            //check to see if we need to change 
            if (NumHumanPlayers > 0)
            {
                SanityCheckPlayerChange();
            }
            if (Game.GameMan.GameState != GameManager.eGameState.InPlay &&
                Game.GameMan.GameState != GameManager.eGameState.InHomeGoaliesHands && Game.GameMan.GameState != GameManager.eGameState.InAwayGoaliesHands)
            {
                MakeAnySubstitutes();
            }
            UpdateTargetPosns();
            if (NumHumanPlayers == 0)
            {
                UpdateAIBallReaction();
            }
            foreach (Player P in mPlayers)
            {
                P.Update();
            }
            if (NumHumanPlayers > 0)
            {
                //check for forced change of players
                foreach (Player P in mPlayers)
                {
                    // A player whose change-player action bit is set triggers a forced switch for
                    // the controller driving it.
                    if ((P.Actions & (int)Player.ActionBits.eChangePlayer) > 0)
                    {
                        CheckForPlayerChange(true, P.mPlayerControlled);
                    }
                }
            }
        }


        /// <summary>
        /// Returns the player to treat as this side's current one. In open play, or when the
        /// restart is not ours, that is the last player to touch the ball if it was one of ours.
        /// With a single human it is the first player that human controls; otherwise it is
        /// NearestPlayer.
        /// </summary>
        public Player GetLastControlledPlayer()
        {
            if (mPlayers.Count > 0)
            {
                if (Game.GameMan.GameState == GameManager.eGameState.InPlay || !mPlayers[0].IsOurSetPiece())
                {
                    if (Game.GameMan.MatchBall.LastTouchedBy != null)
                    {
                        if (Game.GameMan.MatchBall.LastTouchedBy.mHome == mHome)
                        {
                            return (Game.GameMan.MatchBall.LastTouchedBy);
                        }
                    }
                }
            }
            if(NumHumanPlayers==1)
            {
                foreach (Player P in mPlayers)
                {
                    if (P.mPlayerControlled != -1)
                    {
                        return P;
                    }
                }
            }      
            return (NearestPlayer);

        }

        /// <summary>
        /// Draws only the active players; bench and queued substitutes are not rendered here.
        /// </summary>
        public void Render()
        {
            foreach (Player P in mPlayers)
            {
                P.Render();
            }
         }
        /// <summary>
        /// Controller number that takes this side's set pieces, in the numbering used by
        /// ChooseNewSetPieceController, or -1 for the AI.
        /// </summary>
        public int SetPieceController = -1;//-1 for ai
        /// <summary>
        /// Centres of the goal lines attacked and defended, set by ReSet according to side.
        /// </summary>
        public Vector3 mTargetGoal = new Vector3();
        public Vector3 mOurGoal = new Vector3();
    }
}
