/*
 * Runs the match officials: it creates a single referee, decides when a waiting set piece may be
 * taken, steers the referee each frame according to the game state, stages the card-showing
 * sequence and queues the officials and the card model for drawing. During WaitingForCard, Update
 * walks the referee to mPlayerToBeCarded, plays the card clip, then hands the game back to
 * mStateAfterCard. mCard is shared: Update can change it during the sequence, and RenderExtras
 * reads it to colour the card. Init must run before Update or Render, since it fills mOfficials
 * and sets index 0's role. LoadGraphicsContent must load mCardModel before a card is drawn.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fitba
{
    public delegate void UpdateMenuFunc();
    /// <summary>
    /// Callback type that takes one float argument.
    /// </summary>
    public delegate void UpdateMenuFuncParam(float Param);


    public class Officials
    {
        /// <summary>
        /// Init adds exactly one Player here. Update, Render and the extras passes iterate the
        /// whole list.
        /// </summary>
        public List<Player> mOfficials = new List<Player>();
        public Random RefRandom = new Random();

        /// <summary>
        /// Game state that Update restores once the card sequence has finished.
        /// </summary>
        public GameManager.eGameState mStateAfterCard;
        /// <summary>
        /// Card being shown. Update turns eSecondYellow into eRed partway through the sequence, so
        /// a second yellow is shown as a yellow card followed by a red one.
        /// </summary>
        public CardToGive mCard;
        /// <summary>
        /// Player the referee walks to during WaitingForCard. While this is null, that state does
        /// nothing.
        /// </summary>
        public Player mPlayerToBeCarded;
        public float mRefSeverity = 0.3f;
        public float mRefHomeBias = 0.05f;
        public enum CardToGive
        {
            eFirstYellow,
            eSecondYellow,
            eRed
        }
        /// <summary>
        /// Only set when LoadGraphicsContent is called with loadAllContent true.
        /// </summary>
        Model mCardModel;

        /// <summary>
        /// All-black kit. Init gives the number a colour with zero alpha, so shirt numbers draw
        /// fully transparent.
        /// </summary>
        Strip mStrip;

        public void Init()
        {
            // The loop bound of 1 produces a single official.
            for (int I = 0; I < 1; I++)
            {
                mOfficials.Add(new Player(false));
            }

            // Update only steers officials whose role is Referee, so this assignment is what makes
            // index 0 follow the ball.
            mOfficials[0].mRole = Formation.ePlayerRoles.Referee;
            mStrip = new Strip(Color.Black, Color.Black, Color.Black, Color.Black, TeamDef.eShirtStyle.eShirtPlain, TeamDef.eShortStyle.eShortPlain);
            mStrip.NumberColor = new Color(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns false while the card overlay or a substitution is active. For kick-offs and
        /// penalties it waits until the opposing team's player at index 0 is within sqrt(0.5),
        /// about 0.71 units, of its target. For penalties, free kicks, corners and goal kicks, a
        /// human-controlled taker (mPlayerControlled != -1) must also have reached its own target.
        /// AI takers are not held back by that check.
        /// </summary>
        public bool CanITakeSetPiece(Player P)
        {
            if (Game.OSDRend.IsCardDisplayActive())
            {
                return false;
            }
            if (Game.GameMan.IsSubstitutionBeingMade())
            {
                return false;
            }

            switch (Game.GameMan.GameState)
            {
                case GameManager.eGameState.HomeKickOff:
                    // Example: a player 0.6 units from its target gives 0.36, which is under 0.5,
                    // so it returns true. At 0.8 units it gives 0.64 and returns false.
                    Vector3 Dist = Game.GameMan.AwayTeam.mPlayers[0].GetPos() - Game.GameMan.AwayTeam.mPlayers[0].mTargetPos;
                    if (Dist.LengthSquared() < 0.5f)
                        return true;
                    return false;
                case GameManager.eGameState.HomePenalty:
                case GameManager.eGameState.HomePenaltyShootOutKick:
                    Dist = Game.GameMan.AwayTeam.mPlayers[0].GetPos() - Game.GameMan.AwayTeam.mPlayers[0].mTargetPos;
                    if (Dist.LengthSquared() < 0.5f)
                    {
                        if (P.mPlayerControlled != -1)
                        {
                            Dist = P.GetPos() - P.mTargetPos;
                            if (Dist.LengthSquared() < 0.5f)
                                return true;
                            return false;
                        }
                        return true;
                    }
                    return false;
                case GameManager.eGameState.AwayKickOff:
                    Dist = Game.GameMan.HomeTeam.mPlayers[0].GetPos() - Game.GameMan.HomeTeam.mPlayers[0].mTargetPos;
                    if (Dist.LengthSquared() < 0.5f)
                        return true;
                    return false;
                case GameManager.eGameState.AwayPenalty:
                case GameManager.eGameState.AwayPenaltyShootOutKick:
                    Dist = Game.GameMan.HomeTeam.mPlayers[0].GetPos() - Game.GameMan.HomeTeam.mPlayers[0].mTargetPos;
                    if (Dist.LengthSquared() < 0.5f)
                    {
                        if (P.mPlayerControlled != -1)
                        {
                            Dist = P.GetPos() - P.mTargetPos;
                            if (Dist.LengthSquared() < 0.5f)
                                return true;
                            return false;
                        }
                        return true;
                    }
                    return false;
                case GameManager.eGameState.HomeDirectFreeKick:
                case GameManager.eGameState.HomeCorner:
                case GameManager.eGameState.HomeGoalKick:
                    if (P.mPlayerControlled != -1)
                    {
                        Dist = P.GetPos() - P.mTargetPos;
                        if (Dist.LengthSquared() < 0.5f)
                            return true;
                        return false;
                    }
                    // An AI-controlled taker breaks out here and reaches the final return true.
                    break;
                case GameManager.eGameState.AwayDirectFreeKick:
                case GameManager.eGameState.AwayCorner:
                case GameManager.eGameState.AwayGoalKick:
                    if (P.mPlayerControlled != -1)
                    {
                        Dist = P.GetPos() - P.mTargetPos;
                        if (Dist.LengthSquared() < 0.5f)
                            return true;
                        return false;
                    }
                    break;
                // Holds every taker while the pre-set-piece delay runs.
                case GameManager.eGameState.DelayBeforeSetPiece:
                    return false;
                default:
                    return true;
            }

            return true;
        }

        public void LoadGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {
            if (loadAllContent)
            {
                mCardModel = ContentMan.Load<Model>("Gfx/Players/RefCard");
            }
        }
        /// <summary>
        /// Draws the card model with the depth effect for any official whose current clip is the
        /// card clip. It culls with a 1-unit sphere centred 1 unit above the official's position.
        /// Bone 3's world transform, combined with the official's location, places the card on the
        /// animated skeleton.
        /// </summary>
        public void PreRenderExtras()
        {
            foreach (Player P in mOfficials)
            {
                if (P.mAnimationPlayer.CurrentClip == Game.PlayerRend.RefCardData.AnimationClips["Default Take"])
                {
                    Vector3 Pos = P.GetPos();

                    Pos.Z += 1.0f;

                    BoundingSphere RenderSphere = new BoundingSphere(Pos, 1.0f);

                    if (Game.GameRenderer.SphereIntersects(ref RenderSphere))
                    {
                        // Culling is turned off so both faces of the card model are drawn. It is
                        // restored to counter-clockwise afterwards.
                        Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                        Matrix[] Bones = P.mAnimationPlayer.GetWorldTransforms();

                        Matrix World = Bones[3] * P.mLocation;

                        Game.GameRenderer.RenderModel(ref World, mCardModel, Game.GameRenderer.BasicDepth);

                        Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                    }
                }
            }
        }

        /// <summary>
        /// Same visibility test and bone placement as PreRenderExtras, but it draws with the
        /// palettising effect. Both yellow card kinds give a yellow card and eRed gives a red one.
        /// Both palette entries are set to the same colour.
        /// </summary>
        public void RenderExtras()
        {
            foreach (Player P in mOfficials)
            {

                if (P.mAnimationPlayer.CurrentClip == Game.PlayerRend.RefCardData.AnimationClips["Default Take"])
                {
                    Vector3 Pos = P.GetPos();

                    Pos.Z += 1.0f;

                    BoundingSphere RenderSphere = new BoundingSphere(Pos, 1.0f);

                    if (Game.GameRenderer.SphereIntersects(ref RenderSphere))
                    {
                        Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                        Matrix[] Bones = P.mAnimationPlayer.GetWorldTransforms();
                        if (mCard == CardToGive.eFirstYellow || mCard == CardToGive.eSecondYellow)
                            Game.GameRenderer.BasicPalletizer.Parameters["Color"].SetValue(new Vector4[] { Color.Yellow.ToVector4(), Color.Yellow.ToVector4() });
                        else
                            Game.GameRenderer.BasicPalletizer.Parameters["Color"].SetValue(new Vector4[] { Color.Red.ToVector4(), Color.Red.ToVector4() });

                        Matrix World = Matrix.Multiply(Bones[3], P.mLocation);

                        Game.GameRenderer.RenderModel(ref World, mCardModel, Game.GameRenderer.BasicPalletizer);

                        Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                    }
                }
            }
        }



        /// <summary>
        /// Queues each visible official for the player renderer. At half time and full time, an
        /// official who has walked beyond the tunnel-side stand stops being queued.
        /// </summary>
        public void Render()
        {
            foreach (Player P in mOfficials)
            {
                if (Game.GameMan.GameState == GameManager.eGameState.HalfTime || Game.GameMan.GameState == GameManager.eGameState.FullTime)
                {
                    Vector3 TunnelPos = Game.PitchRend.GetTunnelPos();

                    // A positive tunnel X means the tunnel is at the far X edge, so that edge's
                    // stand offset (StandDefs[2]) is the cut-off. Otherwise StandDefs[3] is used
                    // at the X = 0 edge.
                    if (TunnelPos.X > 0.0f)
                    {
                        if (P.GetPos().X > Game.PitchRend.WorldDims.X + Game.GameMan.HomeTeam.TeamDefinition.StandDefs[2].adoffset)
                            continue;
                    }
                    else
                    {
                        if (P.GetPos().X < -Game.GameMan.HomeTeam.TeamDefinition.StandDefs[3].adoffset)
                            continue;
                    }
                }


                Vector3 Pos = P.GetPos();

                Pos.Z += 1.0f;

                BoundingSphere RenderSphere = new BoundingSphere(Pos, 1.0f);

                if (Game.GameRenderer.SphereIntersects(ref RenderSphere))
                {
                    Game.PlayerRend.mPlayersToRender.Add(P);
                    // The strip is added in step with the player, because the two renderer lists
                    // are paired by index.
                    Game.PlayerRend.mPlayersToRenderStrip.Add(mStrip);
                }
            }
        }

        /// <summary>
        /// Advances animation and audio for every official, then picks a target position for the
        /// referee from the game state, and finally calls UpdateRef.
        /// </summary>
        public void Update()
        {
            foreach (Player P in mOfficials)
            {
                // Scales frame time by the player's animation speed. Example: a 16.67 ms frame
                // with mAnimSpeed 0.5 advances the clip by about 8.33 ms.
                TimeSpan Spd = new TimeSpan((long)(Game.CurrentGameTime.ElapsedGameTime.Ticks * P.mAnimSpeed));

                P.mAnimationPlayer.UpdateTimers(Spd, true);

                P.mAudioEmitter.Position = P.GetPos();
                P.mAudioEmitter.Velocity = P.mVel;

                if (P.mRole == Formation.ePlayerRoles.Referee)
                {
                    // Centre of the pitch, with the pitch spanning 0 to WorldDims on X and Y.
                    Vector3 Middle = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 0.0f);

                    Vector3 FromMiddleToBall = Game.GameMan.MatchBall.mPos - Middle;

                    switch (Game.GameMan.GameState)
                    {
                        case GameManager.eGameState.WaitingForCard:
                            // The card sequence has three steps: play out the clip if it is
                            // running, start it once within reach, otherwise walk toward the
                            // player.
                            if (mPlayerToBeCarded != null)
                            {
                                Vector3 Dist = mPlayerToBeCarded.GetPos() - P.GetPos();

                                if (P.mAnimationPlayer.CurrentClip == Game.PlayerRend.RefCardData.AnimationClips["Default Take"])
                                {
                                    // Pins the target to the referee's current position so he
                                    // stands still while showing the card.
                                    P.mTargetPos = P.GetPos();
                                    // Less than 0.06 s left on the clip is treated as the clip
                                    // having finished.
                                    if ((P.mAnimationPlayer.CurrentClip.Duration.TotalSeconds - P.mAnimationPlayer.CurrentTime.TotalSeconds) < 0.06f)
                                    {
                                        if (mCard == Officials.CardToGive.eSecondYellow)
                                        {
                                            mCard = CardToGive.eRed;
                                            // Replays the clip, now as red, and leaves the game
                                            // state untouched, so the sequence runs a second time.
                                            P.mAnimationPlayer.StartClip(Game.PlayerRend.RefCardData.AnimationClips["Default Take"]);
                                        }
                                        else
                                        {
                                            P.mState = Player.PlayerState.eNormal;

                                            Game.GameMan.GameState = mStateAfterCard;

                                            // The player is flagged as sent off once the sequence
                                            // finishes with a red card. Only the server sends the
                                            // card message in a network game.
                                            if (mCard == CardToGive.eSecondYellow || mCard == CardToGive.eRed)
                                                mPlayerToBeCarded.mRedCard = 1;

                                            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer)
                                                Game.GameMan.GameNet.SendCardMessage(mPlayerToBeCarded, mCard);
                                            
                                        }
                                    }
                                }
                                else if (Dist.LengthSquared() < 3.0f)
                                {
                                    Game.OSDRend.DisplayCardOverlay();

                                    P.mAnimationPlayer.StartClip(Game.PlayerRend.RefCardData.AnimationClips["Default Take"]);

                                    P.mState = Player.PlayerState.eRefGivingCard;

                                    // The crowd reacts with a yellow only for a first yellow.
                                    // Second yellows and reds get the red reaction.
                                    if(mCard == CardToGive.eFirstYellow)
                                        Game.GameMan.mCrowd.YellowCard(mPlayerToBeCarded.mHome);
                                    else
                                        Game.GameMan.mCrowd.RedCard(mPlayerToBeCarded.mHome);
                                }
                                else
                                {
                                    P.mTargetPos = mPlayerToBeCarded.GetPos();
                                }
                            }
                            break;
                        case GameManager.eGameState.HomePenaltyShootOutKick:
                        case GameManager.eGameState.AwayPenaltyShootOutKick:
                        case GameManager.eGameState.HomePenaltyShootOutKickTaken:
                        case GameManager.eGameState.AwayPenaltyShootOutKickTaken:
                            // Fixed shoot-out spot: 8 units past halfway on X, and 14 units in
                            // from the Y = WorldDims.Y edge.
                            P.mTargetPos.X = 0.5f * Game.PitchRend.WorldDims.X + 8.0f;
                            P.mTargetPos.Y = Game.PitchRend.WorldDims.Y - 14.0f;
                            break;
                        case GameManager.eGameState.HalfTime:
                        case GameManager.eGameState.FullTime:
                            P.mTargetPos = Game.PitchRend.GetTunnelPos();
                            break;
                        case GameManager.eGameState.HomeGoalKick:
                        case GameManager.eGameState.AwayGoalKick:
                            // Takes the same 10-units-toward-centre position as open play, but Y
                            // is then forced to the pitch's middle line plus this player's offset.
                            // If the ball is within 1 unit of the centre, only Y is changed.
                            if (FromMiddleToBall.LengthSquared() > 1.0f)
                            {
                                FromMiddleToBall.Normalize();
                                P.mTargetPos = Game.GameMan.MatchBall.mPos - 10.0f * FromMiddleToBall;
                                P.mTargetPos.Z = 0.0f;
                            }
                            P.mTargetPos.Y = 0.5f * Game.PitchRend.WorldDims.Y + P.mPosOffset.Y;
                            break;
                        default:
                            // If the state has moved on while the referee is still flagged as
                            // giving a card, the card clip is started again and the flag is
                            // cleared.
                            if (P.mState == Player.PlayerState.eRefGivingCard)
                            {
                                P.mAnimationPlayer.StartClip(Game.PlayerRend.RefCardData.AnimationClips["Default Take"]);
                                P.mState = Player.PlayerState.eNormal;
                            }

                            // Stands 10 units from the ball on the side toward the centre.
                            // Example: a ball 20 units right of the middle gives a direction of
                            // (1,0), so the target is 10 units right of the middle.
                            if (FromMiddleToBall.LengthSquared() > 1.0f)
                            {
                                FromMiddleToBall.Normalize();
                                P.mTargetPos = Game.GameMan.MatchBall.mPos - 10.0f * FromMiddleToBall;
                                P.mTargetPos.Z = 0.0f;
                            }
                            else
                            {
                                // Near the centre the direction is too short to normalise, so a
                                // fixed (1,1) is used without normalising. The offset is (10,10),
                                // about 14.1 units diagonally from the ball.
                                FromMiddleToBall.X = 1.0f;
                                FromMiddleToBall.Y = 1.0f;

                                P.mTargetPos = Game.GameMan.MatchBall.mPos + 10.0f * FromMiddleToBall;
                                P.mTargetPos.Z = 0.0f;
                            }
                        break;
                    }
                    // Called after this frame's target has been chosen.
                    P.UpdateRef();
                }
            }
        }
    }
}
