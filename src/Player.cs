/*
 * Simulates each person on the pitch (outfield players, goalkeepers and officials) one frame at a
 * time: it moves and turns them, picks their animation and decides how they touch the ball. Update
 * is the per-frame entry. It sends a player with a controller index to UpdatePlayerControlled,
 * which reads pad or keyboard input into mMoveVec, mKickVec and Actions. Every other player goes
 * to UpdateAIControlled, which steers toward mTargetPos and calls the goalkeeper and throw-in
 * logic, while UpdateRef gives officials similar movement. Ball contacts go through KickBall,
 * KickBallAI, BounceOffPlayer and KickSetPiece, which write the shared match ball's velocity and
 * last-touch fields, update team statistics and call CheckForStateChange to take the game out of a
 * set piece. All shared state lives on Game.GameMan and is written directly, so each frame keeps
 * this order: input, acceleration from mMoveVec, per-millisecond friction, position, facing, then
 * animation from the new velocity.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using SkinnedModel;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;


namespace Fitba
{
    /// <summary>
    /// Each instance keeps its facing and ground position together in mLocation (the Up row is the
    /// facing, M41 and M42 the position), a velocity in mVel, and a small state machine in mState
    /// whose timing uses mStateChangeTimer. Methods here read several fields of other Player
    /// instances directly, such as mTimeToBall, mHome, mRole and mOurTeam.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// The home side shoots toward Y = 0 (mShootingUp false) and the away side toward the far
        /// line at WorldDims.Y; every goal-direction calculation below relies on this. Both teams
        /// are read from Game.GameMan here, so the manager must already hold them when a player is
        /// built.
        /// </summary>
        public Player(bool home)
        {
            mHome = home;
            if (home)
            {
                mShootingUp = false;
                mOurTeam = Game.GameMan.HomeTeam;
                mOpposition = Game.GameMan.AwayTeam;
            }
            else
            {
                mShootingUp = true;
                mOurTeam = Game.GameMan.AwayTeam;
                mOpposition = Game.GameMan.HomeTeam;
            }

            // -1 marks an AI-driven player; Update, ReadController and the kick and rumble code
            // all branch on this value.
            mPlayerControlled = -1;

            mVel = Vector3.Zero;
            mTargetPos = Vector3.Zero;

            // Starts in the idle clip. SetAnimFromVel later switches between idle, running and the
            // action clips by comparing CurrentClip against each clip object.
            mAnimationPlayer = new AnimationPlayer(Game.PlayerRend.skinningData);
            AnimationClip clip = Game.PlayerRend.skinningData.AnimationClips["Default Take"];
            mAnimationPlayer.StartClip(clip);
            // Two per-player textures, 128 by 128 and 128 by 32, in the back buffer's pixel
            // format; this class only creates them and exposes them through public fields.
            mShirtNumTex = new Texture2D(Game.graphics.GraphicsDevice, 128, 128, false, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat);
            mNameTex = new Texture2D(Game.graphics.GraphicsDevice, 128, 32, false, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat);

        }
        /// <summary>
        /// Fade-out callback queued by Update when a button is pressed during the half-time
        /// run-off. It ends the half if that has not already happened and parks the game in
        /// DelayBeforeSetPiece, with the resulting state saved as the pending set piece. It then
        /// lets both teams pick fresh targets and teleports every player onto them, so the second
        /// half starts without the walk back.
        /// </summary>
        private void FastEndHalf()
        {
            // EndHalf runs only while the state is still HalfTime.
            if (Game.GameMan.GameState == GameManager.eGameState.HalfTime)
            {
                Game.GameMan.EndHalf();
            }

            // Whatever state EndHalf left becomes the set piece resumed after the delay;
            // IsOurSetPiece reads mSetPiece while the state is DelayBeforeSetPiece.
            Game.GameMan.mSetPiece = Game.GameMan.GameState;
            Game.GameMan.GameState = GameManager.eGameState.DelayBeforeSetPiece;
            Game.GameMan.GameStateChangeTimer = 1500;
            // The team updates run first, so each player's mTargetPos is already its new lineup
            // spot when the loops below copy it into M41 and M42.
            Game.GameMan.HomeTeam.Update();
            Game.GameMan.AwayTeam.Update();

            foreach (Player p in Game.GameMan.HomeTeam.mPlayers)
            {
                p.mLocation.M41 = p.mTargetPos.X;
                p.mLocation.M42 = p.mTargetPos.Y;
            }
            foreach (Player p in Game.GameMan.AwayTeam.mPlayers)
            {
                p.mLocation.M41 = p.mTargetPos.X;
                p.mLocation.M42 = p.mTargetPos.Y;
            }

        }
        /// <summary>
        /// Per-frame entry. Animation, network smoothing, the audio emitter and mLastKickVec
        /// advance for every player first. Then one path runs: the human path
        /// (UpdatePlayerControlled, preceded by set-piece aiming for the set-piece controller) or
        /// the AI path (UpdateAIControlled, preceded by the half-time skip check).
        /// </summary>
        public void Update()
        {
            TimeSpan timestepToUse;
            TimeSpan tData = Game.CurrentGameTime.ElapsedGameTime;
            // The animation step is the frame time scaled by the run-speed factor from
            // SetAnimFromVel. A 16 ms frame with mAnimSpeed 0.5 and the modifier at 1 advances the
            // clip by 8 ms.
            double myticks = tData.Ticks * mAnimSpeed * g_AnimSpeedMod;
            timestepToUse = new TimeSpan((long)myticks);
            // mBumpedTimer counts down in milliseconds, and DribbleBall reads it as a speed boost.
            // It can end slightly negative on its last frame, which DribbleBall treats as no
            // boost.
            if (mBumpedTimer > 0)
            {
                mBumpedTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
            }


            // The smoothing offset added at render time shrinks by 10% each frame, so 1.0 becomes
            // 0.9 and then 0.81. The decay is per frame, not per second.
            if (Game.GameMan.NetworkGame)
            {

                // smooth!
                mNetworkSmoothVector.X *= 0.9f;
                mNetworkSmoothVector.Y *= 0.9f;
                mNetworkSmoothVector.Z *= 0.9f;
            }

            mAnimationPlayer.UpdateTimers(timestepToUse, true);
            mAudioEmitter.Position = GetPos();
            mAudioEmitter.Velocity = mVel;
            // Saves last frame's kick vector before ReadController overwrites mKickVec. KickBall
            // and UpdateThrowInTaker compare the two to tell a stick still being pushed from one
            // that has stopped growing.
            mLastKickVec = mKickVec;
            // Cleared every frame; UpdatePlayerControlled sets it again only while a controlled
            // player is within 0.6 of the ball without kicking.
            UseFilledHigh = false;


            // At half and full time even controlled players fall through to the else branch, where
            // ReadController can still see their buttons for the half-time skip.
            if ((mPlayerControlled != -1)
                && (Game.GameMan.GameState != GameManager.eGameState.HalfTime)
                && (Game.GameMan.GameState != GameManager.eGameState.FullTime))
            {

                // Only the controller with the team's set-piece duty gets aiming, and only on set
                // pieces belonging to this side. Each case passes a minimum of 6 and a maximum of
                // 55 (65 for goal kicks) to UpdateSetPieceTaking; throw-ins, kick-offs and
                // indirect free kicks are not aimed here.
                if (mPlayerControlled == mOurTeam.SetPieceController)
                {
                    if (((Game.GameMan.GameState == GameManager.eGameState.HomeGoalKick) && mHome)
                        || ((Game.GameMan.GameState == GameManager.eGameState.AwayGoalKick) && !mHome))
                    {
                        UpdateSetPieceTaking(6, 65);
                    }
                    else if (((Game.GameMan.GameState == GameManager.eGameState.HomeCorner) && mHome)
        || ((Game.GameMan.GameState == GameManager.eGameState.AwayCorner) && !mHome))
                    {
                        UpdateSetPieceTaking(6, 55);

                    }
                    else if (((Game.GameMan.GameState == GameManager.eGameState.HomeDirectFreeKick) && mHome)
        || ((Game.GameMan.GameState == GameManager.eGameState.AwayDirectFreeKick) && !mHome))
                    {
                        UpdateSetPieceTaking(6, 55);
                    }
                    else if (((Game.GameMan.GameState == GameManager.eGameState.HomePenalty) && mHome)
        || ((Game.GameMan.GameState == GameManager.eGameState.AwayPenalty) && !mHome)
        || ((Game.GameMan.GameState == GameManager.eGameState.HomePenaltyShootOutKick) && mHome)
        || ((Game.GameMan.GameState == GameManager.eGameState.AwayPenaltyShootOutKick) && !mHome))
                    {
                        UpdateSetPieceTaking(6, 55);

                    }
                }

                // Runs after aiming in the same frame, so the taker still moves, turns and can
                // touch the ball.
                UpdatePlayerControlled();

            }
            else
            {



                // The skip works offline only, and only once the state-change timer has fallen
                // more than 1000 below the run-off start value, so an early press is ignored.
                if ((Game.GameMan.GameState == GameManager.eGameState.HalfTime)
                    && (!Game.GameMan.NetworkGame)
                    && (Game.GameMan.mHalfTimeRunOffTime - Game.GameMan.GameStateChangeTimer > 1000))
                {
                    // ReadController clears Actions and returns for players with mPlayerControlled
                    // -1, so only players with a controller can request the skip.
                    ReadController();
                    if (((Actions & (int)ActionBits.eAction) > 0)
                        || ((Actions & (int)ActionBits.eNumptyButton) > 0))
                    {
                        // Presses on several frames can each queue a fade; FastEndHalf checks for
                        // HalfTime before ending the half.
                        Game.GameMan.TriggerFade(1500, new GameManager.FadedOutFunc(FastEndHalf));
                    }

                }
                // During half and full time, controlled players also take this AI movement path.
                UpdateAIControlled();

            }
        }
        /// <summary>
        /// Time for this player, running straight at speed, to meet a ball moving at constant
        /// velocity, in the ground plane only. It solves |RelPos + BallVel·t| = speed·t, which
        /// gives (speed² − |v|²)t² − 2(RelPos·v)t − |RelPos|² = 0. Example: a still ball 10 away at
        /// speed 5 gives a = 25, b = 0, c = −100 and roots ±2, so the result is 2. Returns −1 when
        /// no root is positive.
        /// </summary>
        private float origFindTimeToIntercept(float speed)
        {
            Vector3 BallVel = Game.GameMan.MatchBall.mVel;
            Vector3 RelPos = Game.GameMan.MatchBall.mPos - GetPos();
            float a = (speed * speed) - (BallVel.Y * BallVel.Y) - (BallVel.X * BallVel.X);
            float b = -2 * RelPos.Y * BallVel.Y - 2 * RelPos.X * BallVel.X;
            float c = -RelPos.X * RelPos.X - RelPos.Y * RelPos.Y;
            float d = b * b - 4 * a * c;

            float timetoret = -1;
            if (d >= 0)
            {
                d = (float)Math.Sqrt(d);
                float t2 = (-b + d) * 0.5f / a;
                float t1 = (-b - d) * 0.5f / a;
                // Keeps the earlier root when it is positive; otherwise the later root is used if
                // it is positive.
                if (t1 > 0 && t1 < t2) t2 = t1;
                if (t2 > 0)
                {
                    timetoret = t2;
                }
            }
            return timetoret;
        }
        /// <summary>
        /// Estimates how long this player needs to reach the ball at the given speed and stores the
        /// meeting point in mIntersectPos as a side effect. It combines a shortcut for slow or
        /// nearby balls, a quadratic in the closing distance, a constant-speed fallback, and a
        /// correction for balls still above head height. actualspeedreq is only ever set to the
        /// input speed.
        /// </summary>
        public float FindTimeToIntercept(float speed, ref float actualspeedreq)
        {
            float timetoret = 0;

            // RelPos points from ball to player. It and the ball velocity are both flattened, so
            // height plays no part until the t_max check.
            Vector3 RelPos = GetPos() - Game.GameMan.MatchBall.mPos;
            RelPos.Z = 0;
            float distancetoball = RelPos.Length();

            Vector3 BallVel = Game.GameMan.MatchBall.mVel;
            BallVel.Z = 0;
            float v = BallVel.Length();
            // Time until the ball drops below head height plus 0.2, scaled by 0.001. The
            // GetBallPosnAtTime calls multiply it back by 1000, so the ball class works in units a
            // thousand times smaller than the times returned here.
            float t_max = 0.001f * Game.GameMan.MatchBall.GetTimeUntilBallIsBelowHeight(Info.mHeight + 0.2f);

            actualspeedreq = speed;
            bool oppcanreact = false;
            // If the opposition's nearest player is under 0.5 s from the ball and kicked it last,
            // the ball is treated as about to be stopped, and the player heads for where it is
            // now.
            if ((mOpposition.NearestPlayer.mTimeToBall < 0.5)
                && (Game.GameMan.MatchBall.LastKickedBy == mOpposition.NearestPlayer))
            {
                oppcanreact = true;
            }
            // Shortcut when the ball is nearly still (under 0.2), within 1, or about to be reached
            // by the opponent who last kicked it: time is plain distance over speed, e.g. 12 away
            // at speed 8 gives 1.5. Heading players skip the shortcut unless the ball is nearly
            // still, so they keep tracking a moving ball.
            if (
                (v < 0.2)
                || (distancetoball < 1)
                || oppcanreact)
            {
                if ((mState != PlayerState.eHeading) || (v < 0.2f))
                {
                    mIntersectPos = Game.GameMan.MatchBall.mPos;
                    mIntersectPos.Z = 0;
                    timetoret = distancetoball / speed;
                    if (float.IsNaN(timetoret))
                    {
                        throw new InvalidProgramException("NaN in intercept calculation");
                    }
                    return timetoret;
                }
            }

            // Both become unit vectors; v is at least 0.2 here, because slower balls always
            // returned above.
            BallVel /= v;
            RelPos /= distancetoball;

            // cosangle is positive when the ball moves toward the player. The perpendicular share
            // is approximated as 1 − |cos| rather than the sine, and it reduces the speed the
            // player can put into closing the gap.
            float cosangle = Vector3.Dot(RelPos, BallVel);
            Vector3 BallVelParallel = BallVel * cosangle;
            float BallVelParallel_Length = BallVelParallel.Length();
            float BallVelPerp_Length = 1 - BallVelParallel_Length;
            float BallVelPerp = BallVelPerp_Length * v;
            // The meeting time solves q·t² + r·t + s = 0, with q = −v/4, r the negative closing
            // speed and s the current distance. Example: a ball coming straight in (cos 1) at v 8,
            // player speed 8, 10 away: q −2, r −16, s 10, discriminant 336, roots −8.58 and 0.58,
            // so 0.58 is kept.
            float p = -0.5f * v;
            float q = 0.5f * p;

            float r = (-BallVelParallel_Length * v) - (speed - BallVelPerp);
            // When the ball moves away, its speed along the line slows the closing rate instead of
            // adding to it.
            if (cosangle < 0)
            {
                r = (BallVelParallel_Length * v) - (speed - BallVelPerp);
            }

            float s = distancetoball;
            float discrim = r * r - 4 * q * s;
            float answer1, answer2, ret;
            if (discrim > 0)
            {
                answer1 = (-r + (float)Math.Sqrt(discrim)) / (2 * q);
                answer2 = (-r - (float)Math.Sqrt(discrim)) / (2 * q);
                // The smallest positive root wins; float.MaxValue marks that neither root
                // qualified.
                ret = float.MaxValue;
                if (answer1 < ret && answer1 > 0)
                {
                    ret = answer1;
                }
                if (answer2 < ret && answer2 > 0)
                {
                    ret = answer2;
                }
                if (ret != float.MaxValue)
                {
                    // The meeting point is placed at 90% of that time along the ball's current
                    // straight-line velocity, with gravity ignored, and is lifted back to ground
                    // level if it would fall below it.
                    mIntersectPos = Game.GameMan.MatchBall.mPos + (ret * 0.9f) * Game.GameMan.MatchBall.mVel;
                    if (mIntersectPos.Z < 0)
                    {
                        mIntersectPos.Z = 0;
                    }
                    // If the player would arrive while the ball is still above head height, the
                    // meeting point moves to where the ball will be at t_max, and the time becomes
                    // straight-line distance over speed.
                    if (ret < t_max)
                    {
                        // get predicted posn:
                        Game.GameMan.MatchBall.GetBallPosnAtTime(t_max * 1000, ref mIntersectPos);
                        Vector3 moveLen = GetPos() - mIntersectPos;
                        ret = moveLen.Length() / speed;

                    }
                    if (float.IsNaN(ret))
                    {
                        throw new System.InvalidProgramException("NaN in intercept calculation");
                    }
                    return ret;
                }
            }

            // Fallback when the quadratic gives no usable root. f is the net closing speed: the
            // player's effective speed plus the ball's approach speed, or minus its retreat speed.
            float f = speed - BallVelPerp;
            if (Vector3.Dot(RelPos, BallVel) < 0)
            {
                f -= BallVelParallel_Length * v;
            }
            else
            {
                f += BallVelParallel_Length * v;
            }
            // If the player loses ground by more than 0.2, it is sent at the ball's current spot
            // and a fixed large time of 15 is returned.
            if (f < -0.2f)
            {
                mIntersectPos = Game.GameMan.MatchBall.mPos;
                mIntersectPos.Z = 0;
                return 15;
            }
            // The +0.5 keeps the divisor positive for f down to −0.2. f = 2.5 and 6 away gives 2;
            // f = −0.2 gives 20.
            timetoret = distancetoball / (f + 0.5f);
            mIntersectPos = Game.GameMan.MatchBall.mPos + timetoret * Game.GameMan.MatchBall.mVel;
            mIntersectPos.Z = 0;

            // For a ball still above head height, only the meeting point moves to the t_max
            // position; the returned time stays as computed.
            if (timetoret < t_max)
            {
                Game.GameMan.MatchBall.GetBallPosnAtTime(t_max * 1000, ref mIntersectPos);
            }

            if (float.IsNaN(timetoret))
            {
                throw new System.InvalidProgramException("NaN in intercept calculation");
            }
            return timetoret;
        }
        /// <summary>
        /// Clamps X to 0..WorldDims.X and Y to 0..WorldDims.Y and leaves Z alone. The goalkeeper
        /// calls it after picking an intercept point.
        /// </summary>
        public void ClampTargetPosToPitch()
        {
            // clamp to outside limits of pitch...
            if (mTargetPos.X < 0)
            {
                mTargetPos.X = 0;
            }
            if (mTargetPos.X > Game.PitchRend.WorldDims.X)
            {
                mTargetPos.X = Game.PitchRend.WorldDims.X;
            }
            if (mTargetPos.Y < 0)
            {
                mTargetPos.Y = 0;
            }
            if (mTargetPos.Y > Game.PitchRend.WorldDims.Y)
            {
                mTargetPos.Y = Game.PitchRend.WorldDims.Y;
            }

        }
        /// <summary>
        /// Same clamp as ClampTargetPosToPitch, applied to the intercept point.
        /// </summary>
        public void ClampIntersectPosToPitch()
        {
            // clamp to outside limits of pitch...
            if (mIntersectPos.X < 0)
            {
                mIntersectPos.X = 0;
            }
            if (mIntersectPos.X > Game.PitchRend.WorldDims.X)
            {
                mIntersectPos.X = Game.PitchRend.WorldDims.X;
            }
            if (mIntersectPos.Y < 0)
            {
                mIntersectPos.Y = 0;
            }
            if (mIntersectPos.Y > Game.PitchRend.WorldDims.Y)
            {
                mIntersectPos.Y = Game.PitchRend.WorldDims.Y;
            }
        }
        /// <summary>
        /// Seconds the keeper holds a caught ball before releasing it; mHoldBallTimer counts this
        /// down. Winning gives 4 and losing gives 0.25 to 0.75. With level scores, star ratings are
        /// compared with 1 added at home: a home side one star weaker scores 0 and gets a random 1
        /// to 3, while any side still weaker after the bonus gets 4.
        /// </summary>
        private float GetLengthOfTimeForGoalieToHoldBall()
        {
            if (mOurTeam.TeamScore > mOpposition.TeamScore)
            {
                return 4.0f;
            }
            else if (mOurTeam.TeamScore == mOpposition.TeamScore)
            {
                float starDif = mOurTeam.TeamDefinition.StarRating - mOpposition.TeamDefinition.StarRating;
                if (mHome) starDif++;
                if (starDif < 0)
                {
                    return 4.0f;
                }
                else
                {
                    return 1.0f + 2.0f * (float)Game.GameMan.SetPieceRand.NextDouble();
                }
            }
            else
            {
                return 0.25f + 0.5f * (float)Game.GameMan.SetPieceRand.NextDouble();
            }
        }
        /// <summary>
        /// Goalkeeper behaviour, run from both the AI and the human path. It drops the ball if the
        /// keeper is knocked down while holding it, pins a held ball to the keeper, and resolves
        /// dives into catches or parries. Otherwise it chooses between taking a set piece, catching
        /// or kicking a nearby ball, diving, and moving to intercept. It only sets mTargetPos,
        /// mState and the ball; the caller does the movement.
        /// </summary>
        private void UpdateGoalKeeper()
        {
            // Kept in 3D so its Z can be compared with the catch heights.
            Vector3 GoalieToBallPosn = Game.GameMan.MatchBall.mPos - GetPos();

            // A keeper knocked down while holding the ball drops it. Play resumes with a random
            // velocity whose size factor is 6 to 10; each horizontal axis gets that factor times
            // its own random −0.5..0.5 (factor 8 and random 0.9 give 3.2), and Z gets half as
            // much. The remaining knock-down time is cut to 60%.
            if (mState == PlayerState.eDecked)
            {
                if (((Game.GameMan.GameState == GameManager.eGameState.InHomeGoaliesHands) && mHome)
                    || ((Game.GameMan.GameState == GameManager.eGameState.InAwayGoaliesHands) && !mHome))
                {
                    Game.GameMan.GameState = GameManager.eGameState.InPlay;
                    Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                    float VelMultiplier = 6 + (float)Game.GameMan.SetPieceRand.NextDouble() * 4;
                    Game.GameMan.MatchBall.mVel.X = VelMultiplier * ((float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f);
                    Game.GameMan.MatchBall.mVel.Y = VelMultiplier * ((float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f);
                    Game.GameMan.MatchBall.mVel.Z = VelMultiplier * 0.5f * ((float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f);
                    mStateChangeTimer *= 0.6f;
                }
            }

            // While held, the ball sits at 65% of the keeper's height and 0.1 ahead along the
            // facing. Setting mPrevPos equal to mPos and copying the keeper's velocity keeps the
            // ball moving with the keeper.
            if (((Game.GameMan.GameState == GameManager.eGameState.InHomeGoaliesHands) && mHome)
                    || ((Game.GameMan.GameState == GameManager.eGameState.InAwayGoaliesHands) && !mHome))
            {
                Game.GameMan.MatchBall.mPos = mLocation.Translation;
                Game.GameMan.MatchBall.mPos.Z = Info.mHeight * 0.65f;
                Game.GameMan.MatchBall.mPos.X += mLocation.Up.X * 0.1f;
                Game.GameMan.MatchBall.mPos.Y += mLocation.Up.Y * 0.1f;
                Game.GameMan.MatchBall.mPrevPos = Game.GameMan.MatchBall.mPos;
                Game.GameMan.MatchBall.mVel = mVel;
                Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
            }
            if (mState == PlayerState.eKeeperDiving)
            {
                Vector3 GoalieToBallPosnFlat = Game.GameMan.MatchBall.mPos - GetPos();
                GoalieToBallPosnFlat.Z = 0;
                float dist = GoalieToBallPosnFlat.Length();
                if ((dist < 0.3f) && (GoalieToBallPosn.Z < 2.5f))
                {
                    float ballspd = Game.GameMan.MatchBall.mVel.Length();
                    // Speed 10 maps to 0 and 50 to 1, then (2 − mControl) scales the result, and a
                    // catch needs a random draw above it. A 30-speed shot gives 0.5, which becomes
                    // 0.6 with mControl 0.8, so the catch chance is 40%. Anything slower than 10
                    // gives a negative value and is always caught.
                    ballspd = (ballspd -10) / 40; // 0 for < 10, 1 for > 50
                    ballspd *= (2.0f - Info.mControl); // veryhard is less likely to stop the fast shots
                    if (Game.GameMan.SetPieceRand.NextDouble() > ballspd)
                    {
                        // A catch only takes effect while the ball is in play; in other states a
                        // diving touch changes nothing here.
                        if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
                        {
                            Game.GameMan.mCrowd.ShotSaved(!mHome);
                            if (mHome)
                            {
                                Game.GameMan.GameState = GameManager.eGameState.InHomeGoaliesHands;
                            }
                            else
                            {
                                Game.GameMan.GameState = GameManager.eGameState.InAwayGoaliesHands;
                            }
                            // The keeper becomes last kicker and last toucher. The controller
                            // index is stored as it is, so an AI keeper stores −1.
                            mHoldBallTimer = GetLengthOfTimeForGoalieToHoldBall();
                            Game.GameMan.MatchBall.LastKickedBy = this;
                            Game.GameMan.MatchBall.LastTouchedBy = this;
                            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                            Game.GameMan.MatchBall.LastKickedByControllerIndex = mPlayerControlled;
                        }

                    }
                    else
                    {
                        // Parry. The new direction sums the keeper-to-ball vector and the keeper's
                        // run direction (each scaled by a random 0..1), a random sideways push of
                        // up to ±5 in X and ±2.5 in Y, and a random Z of −3..3. It is normalised
                        // and then given 0.3 to 1.3 times the incoming ball speed.
                        Game.GameMan.mCrowd.ShotSaved(!mHome);

                        Vector3 randvec = new Vector3((float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f,
                            ((float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f) * (0.5f),
                            0);
                        Vector3 newVel = Game.GameMan.MatchBall.mPos - GetPos();
                        newVel *= (float)Game.GameMan.SetPieceRand.NextDouble();
                        Vector3 newVel2 = mVel;
                        newVel2.Normalize();
                        newVel2 *= (float)Game.GameMan.SetPieceRand.NextDouble();

                        newVel += newVel2;
                        newVel += randvec * 10;


                        newVel.Z = (float)Game.GameMan.SetPieceRand.NextDouble() * 6 - 3;
                        newVel.Normalize();
                        float ballMag = Game.GameMan.MatchBall.mVel.Length();
                        newVel *= ballMag * (0.3f + (float)Game.GameMan.SetPieceRand.NextDouble());
                        Game.GameMan.MatchBall.mVel.X = newVel.X;
                        Game.GameMan.MatchBall.mVel.Y = newVel.Y;
                        Game.GameMan.MatchBall.mVel.Z = newVel.Z;

                        Game.GameMan.MatchBall.LastKickedBy = this;
                        Game.GameMan.MatchBall.LastTouchedBy = this;
                        Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                        Game.GameMan.MatchBall.LastKickedByControllerIndex = mPlayerControlled;
                        // Ends the dive now, so the countdown just below moves straight to
                        // recovery.
                        mStateChangeTimer = 0;
                    }
                }
                // A dive lasts KeeperDiveTime (0.4 s). Recovery then holds the keeper still for
                // KeeperRecoveryTime (0.7 s) before it returns to normal.
                mStateChangeTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (mStateChangeTimer <= 0.0)
                {
                    mState = PlayerState.eKeeperRecovery;
                    mStateChangeTimer = KeeperRecoveryTime;
                    mAnimationPlayer.StartClip(Game.PlayerRend.skinningData.AnimationClips["Default Take"]);
                }


            }
            else if (mState == PlayerState.eKeeperRecovery)
            {
                mStateChangeTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (mStateChangeTimer <= 0.0)
                {
                    mState = PlayerState.eNormal;
                }
            }
            else if ((((Game.GameMan.GameState == GameManager.eGameState.InHomeGoaliesHands) && mHome)
                    || ((Game.GameMan.GameState == GameManager.eGameState.InAwayGoaliesHands) && !mHome))
                    && (mState == PlayerState.eNormal))
            {
                // A network client does not choose the release. It waits until the ball's velocity
                // exceeds 13 (169 is 13 squared) and then frees the ball locally.
                if (Game.GameMan.NetworkGame
                    && !Game.GameMan.GameNet.IAmServer)
                {
                    // play out the animation...turn the ball back on to signify this being kicked...
                    if (Game.GameMan.MatchBall.mVel.LengthSquared() > 169)
                    {
                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                        Game.GameMan.GameState = GameManager.eGameState.InPlay;
                    }
                }
                else
                {
                    // Locally or on the server, KickBallAI releases the ball once the hold time
                    // runs out. The game state is still the goalie's-hands state, so KickBallAI
                    // goes through AISetPiece's goalie case and KickSetPiece, which puts the game
                    // back in play.
                    mHoldBallTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                    if (mHoldBallTimer <= 0.0)
                    {
                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                        KickBallAI();
                    }
                }
            }
            else if (!(((Game.GameMan.GameState == GameManager.eGameState.InHomeGoaliesHands) && mHome)
                    || ((Game.GameMan.GameState == GameManager.eGameState.InAwayGoaliesHands) && !mHome))
                && (Game.GameMan.GameState != GameManager.eGameState.InPlay)
                && (Game.GameMan.GameState != GameManager.eGameState.AwayPenaltyShootOutKickTaken)
                && (Game.GameMan.GameState != GameManager.eGameState.HomePenaltyShootOutKickTaken))
            {

                // In dead-ball states other than the keeper holding the ball, play, or a taken
                // shootout kick, the keeper waits at the ball. When it is the team's nearest
                // player and within about 0.32 of the ball, it takes the set piece through
                // KickBallAI, only in a local game or on the server.
                if (this == mOurTeam.NearestPlayer)
                {
                    if (GoalieToBallPosn.LengthSquared() < 0.1f)
                    {
                        if (!Game.GameMan.NetworkGame || Game.GameMan.GameNet.IAmServer)
                        {
                            KickBallAI();
                        }
                    }
                }
                // During these dead-ball states the intercept point simply follows the ball.
                mIntersectPos = Game.GameMan.MatchBall.mPos;
            }
            else if (mState != PlayerState.eDecked)
            {
                
                // In play or after a shootout kick, and while on its feet, the keeper reacts only
                // to a ball within 30.
                float distToBall = GoalieToBallPosn.Length();
                if (distToBall < 30)
                {
                    
                    // After the keeper's own kick, a ball still faster than about 3.2 (10 squared
                    // length) is ignored, so the keeper does not chase its own kick.
                    if (Game.GameMan.MatchBall.LastKickedBy == this)
                    {
                        // ignore this -- gk running around when a goal kicked...
                        if (Game.GameMan.MatchBall.mVel.LengthSquared() > 10)
                        {
                            return; // don't even head it...
                        }
                    }
                    // Within 4.5 the keeper either handles the ball (within 0.5 flat) or moves to
                    // it and considers a dive.
                    if (distToBall < 4.5f)
                    {

                        Vector3 GoalieToBall = Game.GameMan.MatchBall.mPos - GetPos();
                        GoalieToBall.Z = 0.0f;
                        float distin2d = GoalieToBall.Length();

                        if (distin2d < (0.5f))
                        {
                            if ((GoalieToBallPosn.Z < 2.5f)
                                && (Game.GameMan.GameState == GameManager.eGameState.InPlay))
                            {
                                // Catches happen only inside the area tested with !mShootingUp,
                                // and only from an opponent's kick. A ball last kicked by a
                                // teammate, or with no kicker recorded, is kicked instead, and
                                // only in a local game or on the server.
                                if (Game.GameMan.IsInBox(ref Game.GameMan.MatchBall.mPos, !mShootingUp)
                                    && (Game.GameMan.MatchBall.LastKickedBy != null)
                                    && (Game.GameMan.MatchBall.LastKickedBy.mHome != mHome))
                                {
                                    if (mHome)
                                    {
                                        Game.GameMan.GameState = GameManager.eGameState.InHomeGoaliesHands;
                                    }
                                    else
                                    {
                                        Game.GameMan.GameState = GameManager.eGameState.InAwayGoaliesHands;
                                    }
                                    mHoldBallTimer = GetLengthOfTimeForGoalieToHoldBall();
                                    Game.GameMan.MatchBall.LastKickedBy = this;
                                    Game.GameMan.MatchBall.LastTouchedBy = this;
                                    Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                                    Game.GameMan.MatchBall.LastKickedByControllerIndex = mPlayerControlled;
                                }
                                else
                                {
                                    if (!Game.GameMan.NetworkGame || Game.GameMan.GameNet.IAmServer)
                                    {
                                        KickBallAI();
                                    }
                                }
                            }
                        }

                        else
                        {


                            // The default move target is the ball itself; a dive below may replace
                            // it.
                            mTargetPos = Game.GameMan.MatchBall.mPos;



                            // if ball is moving at us -- swipe it!
                            if ((Game.GameMan.MatchBall.mVel.Length() > 2)
                                && (Game.GameMan.GameState == GameManager.eGameState.InPlay))
                            {
                                // The keeper dives only at a ball faster than 2 whose velocity
                                // runs against its facing, that is, coming at its front.
                                if (Vector3.Dot(mLocation.Up, Game.GameMan.MatchBall.mVel) < 0)
                                {
                                    // The dive time uses origFindTimeToIntercept at
                                    // KeeperDiveSpeed (12); only balls reachable within 0.7 s
                                    // qualify.
                                    float bestT = origFindTimeToIntercept(KeeperDiveSpeed);

                                    if ((bestT > 0)
                                        && (bestT < 0.7f))
                                    {
                                        Vector3 posToDive = Game.GameMan.MatchBall.mPos + bestT * Game.GameMan.MatchBall.mVel;
                                        // A dive needs the landing point inside the keeper's area,
                                        // below 2.55, and a kick from the other side. Otherwise
                                        // the keeper just runs to the point.
                                        if (Game.GameMan.IsInBox(ref posToDive, !mShootingUp) && Game.GameMan.MatchBall.LastKickedBy.mHome != mHome)
                                        {
                                            if (posToDive.Z < 2.55f)
                                            {

                                                mTargetPos = posToDive;
                                                mVel = mTargetPos - GetPos();
                                                mVel.Normalize();
                                                mState = PlayerState.eKeeperDiving;
                                                mStateChangeTimer = KeeperDiveTime;
                                                Vector3 cross = Vector3.Cross(mVel, mLocation.Up);

                                                // The dive clip is chosen by the sign of
                                                // cross(velocity, facing).Z.
                                                if (cross.Z < 0.0f)
                                                {
                                                    mAnimationPlayer.StartClip(Game.PlayerRend.KeeperDiveLData.AnimationClips["Default Take"]);
                                                }
                                                else
                                                {
                                                    mAnimationPlayer.StartClip(Game.PlayerRend.KeeperDiveRData.AnimationClips["Default Take"]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            mTargetPos = posToDive;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Farther out, the keeper goes to mIntersectPos only if it beats the
                        // opposition's nearest player and that point lies in its area. A quicker
                        // intercept at speed 5 within 1.5 s then overrides it, using the ball's
                        // future spot if that is below 2.5.
                        if ((mTimeToBall < mOpposition.NearestPlayer.mTimeToBall)
                            && (Game.GameMan.IsInBox(ref mIntersectPos, !mShootingUp)))
                            mTargetPos = mIntersectPos;

                        float bestT = origFindTimeToIntercept(5);
                        if ((bestT < 1.5f) && (bestT > 0))
                        {
                            // check to see if this intercept is better...
                            Vector3 posToDive = Game.GameMan.MatchBall.mPos + bestT * Game.GameMan.MatchBall.mVel;
                            if (posToDive.Z < 2.5f)
                            {
                                mTargetPos = posToDive;
                            }
                            else
                            {
                                mTargetPos = mIntersectPos;
                            }
                            // Keeps the chosen point on the pitch.
                            ClampTargetPosToPitch();
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Chooses the animation clip and playback rate from mState and velocity. Heading is the
        /// involved case: the header or overhead clip starts once the ball is about to arrive, and
        /// the attempt is abandoned if the ball drops out of reach first. Each StartClip call here
        /// is guarded by a comparison with CurrentClip, so a clip is only restarted when it
        /// changes.
        /// </summary>
        private void SetAnimFromVel()
        {
            if (mState == PlayerState.eHeading)
            {
                // Seconds until the ball drops below head height plus 0.3.
                float time_to_land = 0.001f * Game.GameMan.MatchBall.GetTimeUntilBallIsBelowHeight(Info.mHeight + 0.3f);
                Vector3 toIntersect = mIntersectPos - GetPos();
                toIntersect.Z = 0;
                // The header starts when the ball is under 0.35 s from dropping to that height and
                // the intercept point is within 1 flat.
                if (time_to_land < 0.35 && toIntersect.LengthSquared() < 1f)
                {
                    if (mAnimationPlayer.CurrentClip != Game.PlayerRend.HeaderData.AnimationClips["Default Take"]
                        && mAnimationPlayer.CurrentClip != Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"])
                    {
                        mAnimSpeed = 1;
                        // The header goes toward the kick input if it is longer than about 0.45
                        // (0.2 squared length); otherwise it goes toward the centre of the goal
                        // being attacked.
                        Vector3 KickDir = new Vector3(mKickVec, 0);
                        if (KickDir.LengthSquared() < 0.2f)
                        {
                            if (!mShootingUp)
                                KickDir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, 0, 0) - GetPos();
                            else
                                KickDir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y, 0) - GetPos();
                        }
                        KickDir.Normalize();
                        float dot = Vector3.Dot(KickDir, mLocation.Up);
                        // A kick direction more than about 134° from the facing (dot below −0.7)
                        // plays the overhead kick and adds 0.5 s to the heading timer.
                        if (dot < -0.7f)
                        {
                            mAnimationPlayer.StartClip(Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"]);
                            mStateChangeTimer += 0.5f;
                        }
                        else
                        {
                            mAnimationPlayer.StartClip(Game.PlayerRend.HeaderData.AnimationClips["Default Take"]);
                        }
                    }
                    return;
                }
                else
                {
                    // Once a header clip is playing, nothing else here changes it.
                    if (mAnimationPlayer.CurrentClip == Game.PlayerRend.HeaderData.AnimationClips["Default Take"]
                        || mAnimationPlayer.CurrentClip == Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"])
                    {
                        return;
                    }
                }

                // Each frame before the clip starts, the heading timer is reset to landing time
                // plus 0.5 s. If the ball has already fallen 0.3 below head height, the attempt
                // ends in recovery.
                mStateChangeTimer = time_to_land + 0.5f;
                if (mAnimationPlayer.CurrentClip != Game.PlayerRend.HeaderData.AnimationClips["Default Take"]
                    && mAnimationPlayer.CurrentClip != Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"]
                    && (Game.GameMan.MatchBall.mPos.Z < (Info.mHeight - 0.3f)))
                {
                    mState = PlayerState.eHeadingRecover;
                    mStateChangeTimer = HeadingRecoveryTime;
                }


            }
            if ((mState == PlayerState.eDecked)
                && (mAnimationPlayer.CurrentClip != Game.PlayerRend.DeckedData.AnimationClips["Default Take"]))
            {
                mAnimationPlayer.StartClip(Game.PlayerRend.DeckedData.AnimationClips["Default Take"]);

            }
            if ((mState == PlayerState.eSlideTackling)
                && (mAnimationPlayer.CurrentClip != Game.PlayerRend.SlideData.AnimationClips["Default Take"]))
            {
                mAnimationPlayer.StartClip(Game.PlayerRend.SlideData.AnimationClips["Default Take"]);

            }
            // Locomotion: squared speed above 2 runs, below 1 idles, and between 1 and 2 keeps
            // whichever clip is playing, so the clip does not flicker around one threshold.
            if ((mState == PlayerState.eNormal)
                || (mState == PlayerState.eThrowingBallIn)
                || (mState == PlayerState.eHeading)
                || (mState == PlayerState.eSubWaitingForPlayer))
            {
                float velSquared = mVel.LengthSquared();
                if (velSquared > 2)
                {
                    if (mAnimationPlayer.CurrentClip != Game.PlayerRend.RunData.AnimationClips["Default Take"])
                        mAnimationPlayer.StartClip(Game.PlayerRend.RunData.AnimationClips["Default Take"]);
                }
                else if (velSquared < 1)
                {
                    if (mAnimationPlayer.CurrentClip != Game.PlayerRend.skinningData.AnimationClips["Default Take"])
                        mAnimationPlayer.StartClip(Game.PlayerRend.skinningData.AnimationClips["Default Take"]);
                }
                if (mAnimationPlayer.CurrentClip == Game.PlayerRend.RunData.AnimationClips["Default Take"])
                {
                    // The run playback rate grows with squared speed. Speed 3 gives (9 − 1)/10 =
                    // 0.8, and full rate is reached from about 3.32 upward.
                    mAnimSpeed = (velSquared - 1) / 10;
                    if (mAnimSpeed > 1.0f)
                    {
                        mAnimSpeed = 1;
                    }
                }
                else
                {
                    mAnimSpeed = 1;
                }

            }
            else
            {
                mAnimSpeed = 1;
            }

        }
        /// <summary>
        /// Sets mTimeToBall: the intercept time at speed 6 + 2·mSpeed, plus a turning penalty and
        /// any remaining knock-down time, with a 10% discount for the last kicker. The keeper,
        /// KickBallAI and UpdatePlayerControlled compare these times between players.
        /// </summary>
        public void CalcTimeToBall()
        {
            float speed = 0;
            mTimeToBall = FindTimeToIntercept(6 + Info.mSpeed * 2.0f, ref speed);
            if (float.IsNaN(mTimeToBall))
            {
                throw new System.InvalidProgramException("NaN in intercept calculation");
            }
            // we have to turn first...
            Vector3 ToInt = mIntersectPos - GetPos();
            ToInt.Normalize();
            // Turning penalty: 0 when already facing the intercept point and 0.25 s when facing
            // 90° or more away. Facing 60° away gives dot 0.5 and adds 0.125 s.
            float relbumpfac = Vector3.Dot(ToInt, mLocation.Up);
            if (relbumpfac < 0)
            {
                relbumpfac = 0;
            }

            relbumpfac = 1.0f - relbumpfac;

            mTimeToBall += relbumpfac * 0.25f;

            // A knocked-down player cannot start moving until its knock-down timer runs out.
            if ((mState == PlayerState.eDecked) && (mStateChangeTimer > 0))
            {
                mTimeToBall += (float)mStateChangeTimer;
            }
            if (this == Game.GameMan.MatchBall.LastKickedBy)
            {
                mTimeToBall *= 0.9f;
            }
        }

        /// <summary>
        /// Per-frame update for an official. The ball bounces off it, it walks toward mTargetPos
        /// with the same acceleration and friction as players, and it watches the ball. When it is
        /// the first official and a card is pending, it watches the player being carded instead.
        /// </summary>
        public void UpdateRef()
        {
            Vector3 pos = mLocation.Translation;

            Vector3 PersonPos = pos;
            Vector3 r = Game.GameMan.MatchBall.mPos - PersonPos;
            Vector3 flatr = r;
            flatr.Z = 0;
            // Contact happens when the ball is within about 0.32 flat and below the official's
            // height; BounceOffPlayer then deflects or controls the ball.
            if (flatr.LengthSquared() < 0.1f && (r.Z < Info.mHeight))
            {
                // ARGH!
                Game.GameMan.mCrowd.BallHitRef();
                BounceOffPlayer();

            }



            Vector3 RefPos = pos;
            Vector3 diff = mTargetPos - RefPos;
            float dist = diff.Length();
            // Within 0.05 of the target the move vector is zeroed, which also avoids normalising a
            // near-zero vector.
            if (dist > 0.05f)
            {
                mMoveVec.X = diff.X;
                mMoveVec.Y = diff.Y;
                mMoveVec.Normalize();
            }
            else
            {
                mMoveVec = Vector2.Zero;
            }

            UpdateVelocityFromMoveVec();
            // Friction is applied once per elapsed millisecond (at least once), so a 16 ms frame
            // multiplies velocity by 0.992^16, about 0.88, whatever the frame rate.
            int i = 0;
            while (i < Math.Max(1, (int)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds))
            {
                mVel.X *= Player.FrictionValue;
                mVel.Y *= Player.FrictionValue;
                i++;
            }

            // Near the target, or while the ball is in play, the official turns gradually to face
            // the ball; otherwise it faces its running direction.
            if (dist < 1 || (Game.GameMan.GameState == GameManager.eGameState.InPlay))
            {
                if ((mState != PlayerState.eDecked)
                    && (mState != PlayerState.eKeeperRecovery)
                    && (mState != PlayerState.eSlideRecover)
                    && (mState != PlayerState.eKeeperHoldingBall))
                {
                    if ((Game.GameMan.GameState == GameManager.eGameState.WaitingForCard)
                        && (this == Game.GameMan.mOfficials.mOfficials[0]))
                    {
                        if (Game.GameMan.mOfficials.mPlayerToBeCarded != null)
                        {
                            Vector3 faceto = Game.GameMan.mOfficials.mPlayerToBeCarded.GetPos() - GetPos();
                            if (faceto.LengthSquared() > 0.1f)
                            {
                                faceto.Normalize();
                                TurnToFace(faceto, 0.1f);
                            }
                        }
                    }
                    else
                    {
                        TurnToFace(r, 0.1f);
                    }
                }
            }
            else
            {
                // Subtracting π/2 from Atan2 rotates the model's Up axis onto the velocity.
                // CreateRotationZ zeroes the translation, which is why M41 and M42 are written
                // back from RefPos below.
                mLocation = Matrix.CreateRotationZ((float)Math.Atan2(mVel.Y, mVel.X) - MathHelper.PiOver2);
            }

            // RefPos is the position read before this frame's rotation, advanced by velocity times
            // frame seconds.
            RefPos.X += mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            RefPos.Y += mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;


            pos = RefPos;

            mLocation.M41 = pos.X;
            mLocation.M42 = pos.Y;

            SetAnimFromVel();
        }
        /// <summary>
        /// Per-frame update for an AI-driven player, and for every player at half and full time. It
        /// settles substitutions, hands throw-ins to UpdateThrowInTaker, and runs keeper logic or
        /// ball contacts. It then steers toward mTargetPos, applies friction, turns to face the
        /// ball, target or official, moves, and picks the animation.
        /// </summary>
        private void UpdateAIControlled()
        {

            Vector3 pos = mLocation.Translation;

            Vector3 PersonPos = pos;
            Vector3 r = Game.GameMan.MatchBall.mPos - PersonPos;

            // A substitute becomes a normal player once nobody is leaving the pitch, or once the
            // first player leaving has crossed the touchline on the tunnel's side (past
            // WorldDims.X when the tunnel X is positive, below 0 otherwise).
            if (mState == PlayerState.eSubWaitingForPlayer)
            {
                if (Game.GameMan.mPlayersRunningOff.Count == 0)
                {
                    mState = PlayerState.eNormal;
                    Game.GameMan.mCrowd.SubMade(mHome);
                }
                else
                {
                    Vector3 tunnpos = Game.PitchRend.GetTunnelPos();
                    if (tunnpos.X > 0)
                    {
                        if (Game.GameMan.mPlayersRunningOff[0].GetRenderPos().X > Game.PitchRend.WorldDims.X)
                        {
                            mState = PlayerState.eNormal;
                            Game.GameMan.mCrowd.SubMade(mHome);
                        }
                    }
                    else
                    {
                        if (Game.GameMan.mPlayersRunningOff[0].GetRenderPos().X < 0)
                        {
                            mState = PlayerState.eNormal;
                            Game.GameMan.mCrowd.SubMade(mHome);
                        }
                    }
                }
            }

            // Reset so that a player a human takes over later starts its auto-run window from
            // zero.
            mPlayerControlledTime = 0;

            // On a team with no humans, the nearest player takes the team's throw-in, and nothing
            // else runs for that player this frame.
            if (IsOurSetPiece())
            {
                if ((Game.GameMan.GameState == GameManager.eGameState.HomeThrow)
                    || (Game.GameMan.GameState == GameManager.eGameState.AwayThrow))
                {
                    if (this == mOurTeam.NearestPlayer)
                    {
                        if (mOurTeam.NumHumanPlayers == 0)
                        {
                            UpdateThrowInTaker();
                            return;
                        }
                    }
                }
            }


            // Keeper logic only sets targets and state; the shared steering below still moves the
            // keeper.
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                UpdateGoalKeeper();
            }
            else if (mState == PlayerState.eHeading)
            {
                // A header connects when the ball comes within 0.5 of the top of the head.
                Vector3 headPos = GetPos();
                headPos.Z += Info.mHeight;
                r = Game.GameMan.MatchBall.mPos - headPos;
                float distToHead = r.Length();
                if (distToHead < 0.5f)
                {
                    // A completed pass is counted when both the last kicker and the last toucher
                    // are other teammates and the toucher is not the referee. The same test is
                    // repeated in KickBallAI, KickBall and UpdatePlayerControlled.
                    if ((Game.GameMan.MatchBall.LastKickedBy != null)
                        && (Game.GameMan.MatchBall.LastKickedBy != this)
                        && (Game.GameMan.MatchBall.LastKickedBy.mOurTeam == mOurTeam)
                        && (Game.GameMan.MatchBall.LastTouchedBy != null)
                        && (Game.GameMan.MatchBall.LastTouchedBy != this)
                        && (Game.GameMan.MatchBall.LastTouchedBy.mOurTeam == mOurTeam)
                        && (Game.GameMan.MatchBall.LastTouchedBy.mRole != Formation.ePlayerRoles.Referee))
                    {
                        mOurTeam.NumPassesCompleted++;
                    }
                    mOurTeam.NumHeaders++;
                    KickBallAI();

                }
            }
            else if (r.LengthSquared() < 0.1f)
            {
                // For a ball within about 0.32 in 3D, a player who is down or recovering from a
                // slide only deflects it; others kick it.
                if ((mState == PlayerState.eDecked) || (mState == PlayerState.eSlideRecover))
                {
                    BounceOffPlayer();
                }
                else
                {
                    KickBallAI();
                }
            }
            else
            {
                // Otherwise a body touch is tested: flat distance within about 0.32 with the ball
                // below the player's height. Z is zeroed, so the head-height offset does not
                // affect this test.
                Vector3 headPos = pos;
                headPos.Z += Info.mHeight;
                r = Game.GameMan.MatchBall.mPos - headPos;
                r.Z = 0;
                if (r.LengthSquared() < 0.1f && (Game.GameMan.MatchBall.mPos.Z < Info.mHeight))
                {
                    if ((Game.GameMan.MatchBall.LastKickedBy != null)
                        && (Game.GameMan.MatchBall.LastKickedBy != this)
                        && (Game.GameMan.MatchBall.LastKickedBy.mOurTeam == mOurTeam)
                        && (Game.GameMan.MatchBall.LastTouchedBy != null)
                        && (Game.GameMan.MatchBall.LastTouchedBy != this)
                        && (Game.GameMan.MatchBall.LastTouchedBy.mOurTeam == mOurTeam)
                        && (Game.GameMan.MatchBall.LastTouchedBy.mRole != Formation.ePlayerRoles.Referee))
                    {
                        mOurTeam.NumPassesCompleted++;
                    }
                    BounceOffPlayer();

                }
            }

            PersonPos = pos;
            Vector3 diff = mTargetPos - PersonPos;
            float dist = diff.Length();
            if (dist > 0.05f)
            {
                mMoveVec.X = diff.X;
                mMoveVec.Y = diff.Y;
                mMoveVec.Normalize();
            }
            else
            {
                mMoveVec = Vector2.Zero;
            }

            // Position is integrated from movement, so a NaN here throws at once rather than
            // spreading.
            if (Single.IsNaN(mMoveVec.X))
            {
                throw new System.InvalidProgramException("Nan");
            }
            UpdateVelocityFromMoveVec();
            int i = 0;
            while (i < Math.Max(1, (int)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds))
            {
                mVel.X *= Player.FrictionValue;
                mVel.Y *= Player.FrictionValue;
                i++;
            }

            // The facing rules apply near the target or while in play. During stoppages, farther
            // from the target, the player faces where it runs.
            if (dist < 1 || (Game.GameMan.GameState == GameManager.eGameState.InPlay))
            {
                // A sliding player faces along its slide.
                if (mState == PlayerState.eSlideTackling)
                {
                    float angle = (float)Math.Atan2(mVel.Y, mVel.X) - MathHelper.PiOver2;
                    mLocation = Matrix.CreateRotationZ(angle);

                }
                else if (mState == PlayerState.eHeading)
                {
                    // Before the header clip starts, the player turns slowly: toward the ball
                    // (rate 0.03) when within 2 of the intercept point, otherwise toward that
                    // point (rate 0.05).
                    if (mAnimationPlayer.CurrentClip != Game.PlayerRend.HeaderData.AnimationClips["Default Take"]
                        && mAnimationPlayer.CurrentClip != Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"])
                    {
                        Vector3 toint = mIntersectPos - GetPos();
                        if (toint.Length() < 2)
                        {
                            TurnToFace(r, 0.03f);
                        }
                        else
                        {
                            toint.Normalize();
                            TurnToFace(toint, 0.05f);
                        }
                    }
                }
                else if ((mState != PlayerState.eKeeperDiving)
                    && (mState != PlayerState.eDecked)
                    && (mState != PlayerState.eKeeperRecovery)
                    && (mState != PlayerState.eSlideRecover)
                    && (mState != PlayerState.eKeeperHoldingBall))
                {
                    // The team's nearest player faces the intercept point and the player being
                    // carded faces the first official. A keeper during its own set piece faces the
                    // opposition's mOurGoal point. Others face their target when it is more than
                    // about 3 away (9.1 squared length), otherwise the ball.
                    if (this == mOurTeam.NearestPlayer)
                    {
                        Vector3 faceto = mIntersectPos - GetPos();
                        if (faceto.LengthSquared() > 0.1f)
                        {
                            faceto.Normalize();
                            TurnToFace(faceto, 0.1f);
                        }
                    }
                    else if (this == Game.GameMan.mOfficials.mPlayerToBeCarded)
                    {
                        Vector3 faceto = Game.GameMan.mOfficials.mOfficials[0].GetPos() - GetPos();
                        if (faceto.LengthSquared() > 0.1f)
                        {
                            faceto.Normalize();
                            TurnToFace(faceto, 0.1f);
                        }

                    }
                    else if ((mRole == Formation.ePlayerRoles.GoalKeeper) && IsOurSetPiece())
                    {
                        Vector3 gkdir = mOpposition.mOurGoal - GetPos();
                        TurnToFace(gkdir, 0.1f);

                    }
                    else
                    {
                        Vector3 faceto = mTargetPos - GetPos();
                        if (faceto.LengthSquared() > 9.1f)
                        {
                            faceto.Normalize();
                            TurnToFace(faceto, 0.1f);
                        }
                        else
                        {
                            TurnToFace(r, 0.1f);
                        }
                    }
                }
            }
            else
            {
                if ((mState != PlayerState.eKeeperDiving)
                    && (mState != PlayerState.eDecked)
                    && (mState != PlayerState.eKeeperRecovery)
                    && (mState != PlayerState.eSlideRecover)
                    && (mState != PlayerState.eKeeperHoldingBall))
                {
                    mLocation = Matrix.CreateRotationZ((float)Math.Atan2(mVel.Y, mVel.X) - MathHelper.PiOver2);
                }
            }
            // Position advances by velocity times frame seconds; only X and Y are written back.
            pos.X += mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            pos.Y += mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;


            mLocation.M41 = pos.X;
            mLocation.M42 = pos.Y;

            SetAnimFromVel();
        }

        /// <summary>
        /// Takes the game out of a set piece when someone touches the ball, and records the taker
        /// in mLastSetPieceTaker. Flowing states clear the record. KickBall, KickBallAI and
        /// BounceOffPlayer run CheckForValidSetPieceTaking before calling this, so the taker cannot
        /// clear the record with its own touch and is barred from a second touch until another
        /// player or an official touches the ball.
        /// </summary>
        public void CheckForStateChange()
        {
            if ((Game.GameMan.GameState == GameManager.eGameState.InPlay)
                || (Game.GameMan.GameState == GameManager.eGameState.DelayBeforeSetPiece)
                || (Game.GameMan.GameState == GameManager.eGameState.WaitingForCard)
                || (Game.GameMan.GameState == GameManager.eGameState.HomeCelebration)
                || (Game.GameMan.GameState == GameManager.eGameState.AwayCelebration)
                || (Game.GameMan.GameState == GameManager.eGameState.HalfTime)
                || (Game.GameMan.GameState == GameManager.eGameState.FullTime))
            {
                Game.GameMan.mLastSetPieceTaker = null;
            }
            else if (Game.GameMan.GameState == GameManager.eGameState.HomePenaltyShootOutKick)
            {
                // A shootout kick moves to its Taken state instead of InPlay, and later touches
                // leave that state alone.
                Game.GameMan.GameState = GameManager.eGameState.HomePenaltyShootOutKickTaken;
                Game.GameMan.mLastSetPieceTaker = this;
            }
            else if (Game.GameMan.GameState == GameManager.eGameState.AwayPenaltyShootOutKick)
            {
                Game.GameMan.GameState = GameManager.eGameState.AwayPenaltyShootOutKickTaken;
                Game.GameMan.mLastSetPieceTaker = this;
            }
            else if ((Game.GameMan.GameState != GameManager.eGameState.HomePenaltyShootOutKickTaken)
                && (Game.GameMan.GameState != GameManager.eGameState.AwayPenaltyShootOutKickTaken))
            {
                Game.GameMan.mLastSetPieceTaker = this;
                Game.GameMan.GameState = GameManager.eGameState.InPlay;
            }
        }

        /// <summary>
        /// True for set pieces that use the aiming camera: free kicks, corners, penalties, goal
        /// kicks and shootout kicks. Throw-ins and kick-offs are excluded.
        /// </summary>
        public bool IsACameraSetPiece()
        {
            if ((Game.GameMan.GameState == GameManager.eGameState.HomeDirectFreeKick) ||
                (Game.GameMan.GameState == GameManager.eGameState.AwayDirectFreeKick) ||
                (Game.GameMan.GameState == GameManager.eGameState.HomeInDirectFreeKick) ||
                (Game.GameMan.GameState == GameManager.eGameState.AwayInDirectFreeKick) ||
                (Game.GameMan.GameState == GameManager.eGameState.HomeCorner) ||
                (Game.GameMan.GameState == GameManager.eGameState.AwayCorner) ||
                (Game.GameMan.GameState == GameManager.eGameState.HomePenalty) ||
                (Game.GameMan.GameState == GameManager.eGameState.AwayPenalty) ||
                (Game.GameMan.GameState == GameManager.eGameState.HomeGoalKick) ||
                (Game.GameMan.GameState == GameManager.eGameState.AwayGoalKick) ||
                (Game.GameMan.GameState == GameManager.eGameState.HomePenaltyShootOutKick) ||
                (Game.GameMan.GameState == GameManager.eGameState.AwayPenaltyShootOutKick))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the current set piece belongs to this player's side. A pending card or the
        /// delay before a set piece is first resolved to the set piece that follows; any state not
        /// listed returns false.
        /// </summary>
        public bool IsOurSetPiece()
        {
            GameManager.eGameState gameState = Game.GameMan.GameState;
            if (gameState == GameManager.eGameState.WaitingForCard) gameState = Game.GameMan.mOfficials.mStateAfterCard;
            if (gameState == GameManager.eGameState.DelayBeforeSetPiece) gameState = Game.GameMan.mSetPiece;

            switch (gameState)
            {
                case GameManager.eGameState.InHomeGoaliesHands:
                case GameManager.eGameState.HomeThrow:
                case GameManager.eGameState.HomeThrowThrown:
                case GameManager.eGameState.HomeDirectFreeKick:
                case GameManager.eGameState.HomeInDirectFreeKick:
                case GameManager.eGameState.HomeCorner:
                case GameManager.eGameState.HomeKickOff:
                case GameManager.eGameState.HomePenalty:
                case GameManager.eGameState.HomeGoalKick:
                case GameManager.eGameState.HomePenaltyShootOutKick:
                    if (mHome)
                        return true;
                    break;
                case GameManager.eGameState.InAwayGoaliesHands:
                case GameManager.eGameState.AwayThrow:
                case GameManager.eGameState.AwayThrowThrown:
                case GameManager.eGameState.AwayDirectFreeKick:
                case GameManager.eGameState.AwayInDirectFreeKick:
                case GameManager.eGameState.AwayCorner:
                case GameManager.eGameState.AwayKickOff:
                case GameManager.eGameState.AwayPenalty:
                case GameManager.eGameState.AwayGoalKick:
                case GameManager.eGameState.AwayPenaltyShootOutKick:
                    if (!mHome)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns 1 if this player may touch the ball now, 0 if not. It refuses the set-piece
        /// taker's second touch, any touch while the aiming camera is up, anything
        /// mOfficials.CanITakeSetPiece rejects, and any touch while a player of either side stands
        /// illegally; then it checks the game state. The legality check also writes each offender's
        /// mMoveVec to push it away, so calling this changes other players.
        /// </summary>
        public int CheckForValidSetPieceTaking()
        {
            if (Game.GameMan.GameState == GameManager.eGameState.InPlay
                && (this == Game.GameMan.mLastSetPieceTaker))
            {
                return 0;
            }
            if (Game.GameCamera.mMode == Camera.CameraMode.SetPiece)
            {
                return 0;
            }
            if (!Game.GameMan.mOfficials.CanITakeSetPiece(this)) return 0;

            foreach (Player p in Game.GameMan.AwayTeam.mPlayers)
            {
                if (!p.CheckForLegalSetPiecePosition()) return 0;
            }
            foreach (Player p in Game.GameMan.HomeTeam.mPlayers)
            {
                if (!p.CheckForLegalSetPiecePosition()) return 0;
            }
            switch (Game.GameMan.GameState)
            {
                case GameManager.eGameState.HalfTime:
                case GameManager.eGameState.FullTime:
                    return 0;
                case GameManager.eGameState.HomeKickOff:
                    if (!mHome)
                        return 0;
                    break;
                case GameManager.eGameState.AwayKickOff:
                    if (mHome)
                        return 0;
                    break;

                case GameManager.eGameState.AwayThrow:
                case GameManager.eGameState.AwayDirectFreeKick:
                case GameManager.eGameState.AwayInDirectFreeKick:
                case GameManager.eGameState.AwayCorner:
                case GameManager.eGameState.AwayPenalty:
                case GameManager.eGameState.AwayGoalKick:
                case GameManager.eGameState.AwayPenaltyShootOutKick:
                    if (mHome)
                        return 0;
                    // AI players (−1) and the team's set-piece controller may take it; any other
                    // human-controlled teammate is refused.
                    if (mPlayerControlled == mOurTeam.SetPieceController || mPlayerControlled == -1)
                    {
                    }
                    else
                    {
                        return 0;
                    }
                    break;
                case GameManager.eGameState.HomeThrow:
                case GameManager.eGameState.HomeDirectFreeKick:
                case GameManager.eGameState.HomeInDirectFreeKick:
                case GameManager.eGameState.HomeCorner:
                case GameManager.eGameState.HomePenalty:
                case GameManager.eGameState.HomeGoalKick:
                case GameManager.eGameState.HomePenaltyShootOutKick:
                    if (!mHome)
                        return 0;
                    if (mPlayerControlled == mOurTeam.SetPieceController || mPlayerControlled == -1)
                    {

                    }
                    else
                    {
                        return 0;
                    }
                    break;
                case GameManager.eGameState.WaitingForCard:
                    return 0;
                // All other states allow the touch, such as play, a keeper holding the ball, or a
                // throw or shootout kick already taken.
                default:
                    return 1;
            }
            return 1;
        }
        /// <summary>
        /// AI shot at the middle of the goal line being attacked, turned by a random error of up to
        /// ±(2 − mShotAccuracy)·10 degrees. The normalised direction is scaled to 35·mPower across
        /// and 5·mPower upward, so mShotAccuracy 1 and mPower 1 give ±10° and a 35-speed shot
        /// rising at 5.
        /// </summary>
        private void AIShot()
        {
            Vector2 pos0 = new Vector2(GetPos().X, GetPos().Y);

            if (!mShootingUp)
            {
                mKickVec = new Vector2(Game.PitchRend.WorldDims.X * 0.5f, 0) - pos0;
            }
            else
            {
                mKickVec = new Vector2(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y) - pos0;
            }

            Random rand = new Random();
            float rot = (((float)rand.NextDouble() - 0.5f) * (2.0f - Info.mShotAccuracy) * 20.0f) * 3.1415926f / 180;
            Matrix ShotRot = Matrix.CreateRotationZ(rot);
            mKickVec = Vector2.Transform(mKickVec, ShotRot);
            mKickVec.Normalize();
            Game.GameMan.MatchBall.mVel.X = mKickVec.X * 35 * Info.mPower;
            Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * 35 * Info.mPower;
            Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * 5 * Info.mPower;
        }
        /// <summary>
        /// The minimum score a teammate needs in FindBestPassTarget.
        /// </summary>
        private float minbestpasseval = 30;
        /// <summary>
        /// Scores each teammate who is in normal state, not a keeper, and between 5 and 25·mPower
        /// away. The score is 100, times 1.2 toward the goal being attacked or 0.3 away from it,
        /// times (dot of facing with the direction + 0.6). A forward teammate straight ahead scores
        /// 192; a backward one at 90° to the facing scores 18 and fails the 30 floor. PassTarget is
        /// left untouched when nobody qualifies.
        /// </summary>
        private void FindBestPassTarget(ref Player PassTarget)
        {
            float BestEval = -1;
            foreach (Player p in mOurTeam.mPlayers)
            {
                float eval = 0;
                if ((p != this) && (p.mState == PlayerState.eNormal) && (p.mRole != Formation.ePlayerRoles.GoalKeeper))
                {
                    Vector3 diff = p.GetPos() - mLocation.Translation;
                    float dist = diff.Length();
                    if ((dist > 5) && (dist < 25 * Info.mPower))
                    {
                        eval = 100;
                        if (mShootingUp)
                        {
                            if (diff.Y < 0)
                            {
                                eval *= 0.3f;
                            }
                            else
                            {
                                eval *= 1.2f;
                            }
                        }
                        else
                        {
                            if (diff.Y > 0)
                            {
                                eval *= 0.3f;
                            }
                            else
                            {
                                eval *= 1.2f;
                            }
                        }

                        
                        diff.Normalize();
                        float dirdot = Vector3.Dot(mLocation.Up, diff);
                        dirdot += 0.6f;
                        eval *= dirdot;

                        if ((eval > BestEval) && (eval > minbestpasseval))
                        {
                            PassTarget = p;
                            BestEval = eval;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// AI pass to the best target. It aims at the target's position plus 10% of the distance
        /// further toward the goal being attacked, takes the strength the ball class gives for that
        /// length, and turns the aim randomly by up to ±(2 − mPassAccuracy)·15 degrees (1.5 times
        /// wider on easy). A teammate 20 straight ahead when shooting up gives (0, 22). Returns
        /// false and leaves the ball alone when no target qualifies.
        /// </summary>
        private bool AIPass()
        {
            Vector3 pos0 = mLocation.Translation;
            Vector2 pos0_2 = new Vector2(pos0.X, pos0.Y);

            Player PassTarget = null;
            FindBestPassTarget(ref PassTarget);

            if (PassTarget == null)
            {
                return false;
            }

            
            mKickVec = new Vector2(PassTarget.mLocation.M41, PassTarget.mLocation.M42) - pos0_2;
            float mag = mKickVec.Length();

            if (mShootingUp) mKickVec.Y += mag * 0.1f;
            else mKickVec.Y -= mag * 0.1f;
            mag = mKickVec.Length();

            float KickStrength = Game.GameMan.MatchBall.GetPassStrengthGivenDistance(mag);
            mKickVec.Normalize();

            Random rand = new Random();
            float rot = (((float)rand.NextDouble() - 0.5f) * (2.0f - Info.mPassAccuracy) * 30.0f) * 3.1415926f / 180;
            // super relaxed level gets easier...
            if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy) rot *= 1.5f;
            Matrix ShotRot = Matrix.CreateRotationZ(rot);
            mKickVec = Vector2.Transform(mKickVec, ShotRot);
            Game.GameMan.MatchBall.mVel.X = mKickVec.X * KickStrength;
            Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * KickStrength;
            // The lift is a fifth of the strength; mKickVec is unit length here, so it does not
            // scale the kick.
            Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * KickStrength * 0.2f;


            return true;
        }
        /// <summary>
        /// Fills the ball's mSetPieceVel for a dead ball taken by the AI and launches it with
        /// KickSetPiece. The default aim point is mid-width, 10 in from the far line; states not
        /// listed keep whatever mSetPieceVel already holds.
        /// </summary>
        private void AISetPiece(GameManager.eGameState State)
        {
            Vector3 tgt = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y - 10, 0);

            Vector3 dir = new Vector3();
            switch (State)
            {
                // Throw-in: toward the point 10 from whichever goal line is attacked, at 20
                // horizontally and 7 upward.
                case GameManager.eGameState.HomeThrow:
                case GameManager.eGameState.AwayThrow:
                    if (!mShootingUp)
                        tgt.Y = 10;
                    tgt -= Game.GameMan.mSetPiecePosn;
                    tgt.Normalize();


                    Vector3 dirToUse = new Vector3(0, 20, 7);
                    Game.GameMan.MatchBall.mSetPieceVel.Z = dirToUse.Z;
                    Game.GameMan.MatchBall.mSetPieceVel.X = tgt.X * dirToUse.Y;
                    Game.GameMan.MatchBall.mSetPieceVel.Y = tgt.Y * dirToUse.Y;
                    break;
                case GameManager.eGameState.HomeKickOff:
                case GameManager.eGameState.AwayKickOff:
                    // Kick-off: a tap toward the same point at (1 + own speed)·0.2, so a standing
                    // taker gives 0.2.
                    if (!mShootingUp)
						tgt.Y = 10;
                    tgt -= Game.GameMan.mSetPiecePosn;
                    tgt.Normalize();

                    tgt *= (1 + mVel.Length()) * 0.2f;
                    Game.GameMan.MatchBall.mSetPieceVel.X = tgt.X;
                    Game.GameMan.MatchBall.mSetPieceVel.Y = tgt.Y;
                    Game.GameMan.MatchBall.mSetPieceVel.Z = 0;
                    break;
                case GameManager.eGameState.HomePenaltyShootOutKickTaken:
                case GameManager.eGameState.AwayPenaltyShootOutKickTaken:
                    // After a shootout kick, an AI touch sends the ball toward the centre spot at
                    // 22·mPower.
                    dir.X = Game.PitchRend.WorldDims.X * 0.5f - Game.GameMan.MatchBall.mPos.X;
                    dir.Y = Game.PitchRend.WorldDims.Y * 0.5f - Game.GameMan.MatchBall.mPos.Y;
                    dir.Z = 0;
                    dir.Normalize();
                    mKickVec.X = dir.X;
                    mKickVec.Y = dir.Y;
                    Game.GameMan.MatchBall.mSetPieceVel.X = mKickVec.X * 22 * Info.mPower;
                    Game.GameMan.MatchBall.mSetPieceVel.Y = mKickVec.Y * 22 * Info.mPower;
                    Game.GameMan.MatchBall.mSetPieceVel.Z = mKickVec.Length() * Info.mPower;
                    break;
                case GameManager.eGameState.HomePenaltyShootOutKick:
                case GameManager.eGameState.AwayPenaltyShootOutKick:
                    // Shootout kick: aimed at the high-Y goal line for both sides, up to 6 either
                    // side of centre, at 35·mPower, with a random rise of up to 12·mPower and no
                    // spin.
                    float side = (float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f;
                    tgt.Y = Game.PitchRend.WorldDims.Y;
                    tgt.X += side * 12;
                    tgt -= Game.GameMan.mSetPiecePosn;
                    tgt.Normalize();

                    Game.GameMan.MatchBall.mSetPieceVel.X = tgt.X * 35 * Info.mPower;
                    Game.GameMan.MatchBall.mSetPieceVel.Y = tgt.Y * 35 * Info.mPower;
                    Game.GameMan.MatchBall.mSetPieceVel.Z = (float)Game.GameMan.SetPieceRand.NextDouble() * Info.mPower * 12;
                    Game.GameMan.MatchBall.mSetPieceAngVel = Vector3.Zero;
                    break;
                case GameManager.eGameState.InHomeGoaliesHands:
                case GameManager.eGameState.InAwayGoaliesHands:
                    // Keeper release: toward the centre spot, each horizontal axis at 37 times
                    // (mPower plus its own random 0..0.5), rising at 15.8 plus up to 6·mPower.
                    dir.X = Game.PitchRend.WorldDims.X * 0.5f - Game.GameMan.MatchBall.mPos.X;
                    dir.Y = Game.PitchRend.WorldDims.Y * 0.5f - Game.GameMan.MatchBall.mPos.Y;
                    dir.Z = 0;
                    dir.Normalize();
                    mKickVec.X = dir.X;
                    mKickVec.Y = dir.Y;
                    Game.GameMan.MatchBall.mSetPieceVel.X = mKickVec.X * 37 * (Info.mPower + 0.5f * (float)Game.GameMan.SetPieceRand.NextDouble());
                    Game.GameMan.MatchBall.mSetPieceVel.Y = mKickVec.Y * 37 * (Info.mPower + 0.5f * (float)Game.GameMan.SetPieceRand.NextDouble());
                    Game.GameMan.MatchBall.mSetPieceVel.Z = 15.8f + (float)Game.GameMan.SetPieceRand.NextDouble() * Info.mPower * 6;
                    break;
            }
            KickSetPiece();
        }
        /// <summary>
        /// AI touch on the ball. After a short debounce and the legality check, dead balls go to
        /// AISetPiece. In play the player heads, slides, nudges the ball forward, clears, shoots,
        /// traps, dribbles or passes, depending on role and position. rc = 1 marks a nudge, which
        /// updates LastTouchedBy but not LastKickedBy and skips CheckForPlayerChange.
        /// </summary>
        private void KickBallAI()
        {
            Vector3 pos = mLocation.Translation;

            Vector3 OldVel = Game.GameMan.MatchBall.mVel;
            int rc = 0;

            // Debounce: a player who touched the ball within the last four frame lengths (64 ms
            // with 16 ms frames) does nothing.
            if (this == Game.GameMan.MatchBall.LastTouchedBy)
            {
                if (Game.CurrentGameTime.TotalGameTime.TotalSeconds - Game.GameMan.MatchBall.LastTouchedAtTime <= 4
                                                    * Game.CurrentGameTime.ElapsedGameTime.TotalSeconds)
                {
                    return;
                }
            }

            if (CheckForValidSetPieceTaking() == 0)
            {
                return;
            }

            GameManager.eGameState gs = Game.GameMan.GameState;

            if (Game.GameMan.MatchBall.LastKickedBy == this)
            {
                // The player's own kick, still faster than 8 and faster than the player, is not
                // touched again; a set piece usually leaves the ball faster than its taker.
                float bvl = Game.GameMan.MatchBall.mVel.LengthSquared();
                // funny -- tripped me up -- setpiece speeds are generally faster than ball speed...
                if (bvl > mVel.LengthSquared()
                    && (bvl > 8 * 8))
                {
                    return; // don't head...
                }
            }

            if (Game.GameMan.MatchBall.LastKickedBy != null
               && (Game.GameMan.MatchBall.LastKickedBy != this)
               && (Game.GameMan.MatchBall.LastKickedBy.mOurTeam == mOurTeam)
               && (Game.GameMan.MatchBall.LastTouchedBy != null)
               && (Game.GameMan.MatchBall.LastTouchedBy != this)
               && (Game.GameMan.MatchBall.LastTouchedBy.mOurTeam == mOurTeam)
                    && (Game.GameMan.MatchBall.LastTouchedBy.mRole != Formation.ePlayerRoles.Referee))
            {
                mOurTeam.NumPassesCompleted++;
            }

            // Every dead-ball touch becomes an AI set piece; AISetPiece ends in KickSetPiece,
            // which changes the state itself.
            if (gs != GameManager.eGameState.InPlay)
            {
                AISetPiece(gs);
                return;
            }

            
            // In play this clears mLastSetPieceTaker.
            CheckForStateChange();

            System.Random kickRand = new System.Random();
            Vector3 dir = new Vector3();

            

            if (!mShootingUp)
            {
                // Direction to the middle of the goal line being attacked.
                dir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, 0, 0) - GetPos();
            }
            else
            {
                dir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y, 0) - GetPos();
            }

            if (mState == PlayerState.eHeading)
            {
                Vector3 dir2 = dir;
                dir2.Normalize();
                // Header: toward goal with a random X drift of up to 0.5·(2 − mHeading), at
                // 15·mHeading across. Height follows distance capped at 16: hvel = −6 + 0.75·d ±
                // 4, so 8 away gives 0 ± 4 and 16 or more gives 6 ± 4. Beyond 16 the header counts
                // as a pass, otherwise as a shot.
                dir2.X += (float)Game.GameMan.SetPieceRand.NextDouble() * 0.5f * (2.0f - Info.mHeading);
                dir2.Normalize();
                Game.GameMan.MatchBall.mVel.X = dir2.X * 15 * Info.mHeading;
                Game.GameMan.MatchBall.mVel.Y = dir2.Y * 15 * Info.mHeading;
                float distance = dir.Length();
                if (distance > 16)
                {
                    distance = 16;
                    mOurTeam.NumPassesAttempted++;
                }
                else
                {
                    mOurTeam.NumShots++;
                }
                float hvel = -6 + ((distance / 8) * 6);
                hvel += ((float)Game.GameMan.SetPieceRand.NextDouble() * 8.0f) - 4.0f;
                Game.GameMan.MatchBall.mVel.Z = hvel;
            }
            else if (mState == PlayerState.eSlideTackling)
            {
                // Slide tackle: the ball goes along the slide at 22·mPower with a lift of mPower.
                mKickVec.X = mVel.X;
                mKickVec.Y = mVel.Y;
                mKickVec.Normalize();
                Game.GameMan.MatchBall.mVel.X = mKickVec.X * 22 * Info.mPower;
                Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * 22 * Info.mPower;
                Game.GameMan.MatchBall.mVel.Z = Info.mPower;
                mOurTeam.NumPassesAttempted++;
                mOurTeam.NumSlideTacklesCompleted++;
            }
            else
            {
                // An AI outfield player on a team with a human only nudges the ball toward goal,
                // adding (1 + own speed) to its velocity (speed 4 adds 5). It sets rc = 1, so
                // CheckForPlayerChange is not called.
                if ((mRole != Formation.ePlayerRoles.GoalKeeper)
                    && ((mHome && (Game.GameMan.HomeTeam.NumHumanPlayers > 0))
                    || (!mHome && (Game.GameMan.AwayTeam.NumHumanPlayers > 0))))
                {
                    mKickVec.X =  dir.X;
                    mKickVec.Y =  dir.Y;
                    mKickVec.Normalize();
                    mKickVec *= (1 + mVel.Length()) * 0.2f;
                    Game.GameMan.MatchBall.mVel.X += mKickVec.X * 5;
                    Game.GameMan.MatchBall.mVel.Y += mKickVec.Y * 5;
                    rc = 1;
                }
                else if (mRole == Formation.ePlayerRoles.GoalKeeper)
                {
                    // Keeper clearance toward goal: 40·mPower across, with a rise of 40·mPower
                    // times 0.2 to 1.2.
                    Vector3 dir2 = dir;
                    dir2.Normalize();
                    dir2.X += (float)Game.GameMan.SetPieceRand.NextDouble() * 0.5f
                        * (2.0f - Info.mControl);
                    dir2.Normalize();
                    Game.GameMan.MatchBall.mVel.X = dir2.X * 40 * Info.mPower;
                    Game.GameMan.MatchBall.mVel.Y = dir2.Y * 40 * Info.mPower;
					Game.GameMan.MatchBall.mVel.Z = 40 * Info.mPower *
                        ((float)Game.GameMan.SetPieceRand.NextDouble() + 0.2f);
                    mOurTeam.NumPassesAttempted++;
                }
                else if ((mOpposition.NearestPlayer.mTimeToBall
                    > mOpposition.mPlayers[0].mTimeToBall) && mOpposition.mPlayers[0].mRole
                    == Formation.ePlayerRoles.GoalKeeper)
                {
                    // Shoots when the opposition's player 0 is a keeper whose time to the ball is
                    // lower than that of their nearest player.
                    AIShot(); // nobody in a position to challenge...
                    mOurTeam.NumShots++;
                }
                else
                {
                    // One random draw decides both the 5% speculative shot and the pass threshold.
                    double rndval = kickRand.NextDouble();
                    // A ball at 5 or faster from someone else may be trapped, depending on
                    // CanWeControl's roll.
                    if (ShouldWeControl() && CanWeControl())
                    {
                        ControlBall();
                    }
                    else
                    {

                        // Past the opposition's last defender the player runs at goal, and shoots
                        // once within about 3.46 (12 squared length). The run here keeps rc 0, so
                        // it counts as a kick.
                        if ((mShootingUp && (GetPos().Y > mOpposition.mLastDefenderY))
                            || (!mShootingUp && (GetPos().Y < mOpposition.mLastDefenderY)))
                        {
                            if (dir.LengthSquared() > 12)
                            {
                                mKickVec.X = dir.X;
                                mKickVec.Y = dir.Y;
                                mKickVec.Normalize();
                                mKickVec *= (1 + mVel.Length()) * 0.2f;
                                Game.GameMan.MatchBall.mVel.X += mKickVec.X * 5;
                                Game.GameMan.MatchBall.mVel.Y += mKickVec.Y * 5;


                            }
                            else
                            {
                                AIShot();
                                mOurTeam.NumShots++;
                            }
                        }
                        else if (rndval < 0.05)
                        {
                            // A 5% speculative shot; when farther than about 5.5 (30 squared
                            // length) it is recorded as a pass.
                            AIShot();
                            if (dir.LengthSquared() > 30)
                            {
                                mOurTeam.NumPassesAttempted++;
                            }
                            else
                            {
                                mOurTeam.NumShots++;
                            }
                        }
                        else
                        {
                            // Draws above 0.61 try a pass, about 39% of the time; a keeper's
                            // threshold drops by 0.45·mControl. If no target qualifies, the player
                            // nudges the ball toward goal with rc = 1.
                            float thrshold = 0.61f;
                            if (mRole == Formation.ePlayerRoles.GoalKeeper)
                            {
                                thrshold -= Info.mControl * 0.45f;
                            }
                            if ((rndval > thrshold) && (AIPass()))
                            {
                                mOurTeam.NumPassesAttempted++;
                            }
                            else
                            {
                               
                                mKickVec.X = dir.X;
                                mKickVec.Y = dir.Y;
                                
                                mKickVec.Normalize();
                                mKickVec *= (1 + mVel.Length()) * 0.2f;
                                Game.GameMan.MatchBall.mVel.X += mKickVec.X * 5;
                                Game.GameMan.MatchBall.mVel.Y += mKickVec.Y * 5;
                                rc = 1;
                            }
                        }
                    }
                }
            }
            // The kick sound's strength variable is the change in ball velocity this touch made.
            if (Game.AudioEnabled)
            {
                KickCue = Game.GameSoundBank.GetCue("Kick");
                KickCue.Apply3D(Game.mAudioListener, mAudioEmitter);
                Vector3 velAfter = Game.GameMan.MatchBall.mVel - OldVel;
                float velMag = velAfter.Length();
                KickCue.SetVariable("KickStrength", velMag);
                KickCue.Play();
            }
            Game.GameMan.HomeTeam.ReSetOffsetPositions();
            Game.GameMan.AwayTeam.ReSetOffsetPositions();
            Game.GameMan.MatchBall.LastTouchedBy = this;
            // A nudge (rc 1) leaves LastKickedBy with the previous kicker.
            if (rc == 0)
            {
                Game.GameMan.MatchBall.LastKickedBy = this;
                Game.GameMan.MatchBall.LastKickedByControllerIndex = mPlayerControlled;
            }
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            // Runs after the velocity, the last-touch fields and the touch time have all been set.
            Game.GameMan.MatchBall.UpdatePredictedPositions();

            if (rc == 0)
            {
                mOurTeam.CheckForPlayerChange(false, mPlayerControlled);
            }
        }
        /// <summary>
        /// Random jitter for outfield players, −4.04..4.04 across and −1.53..1.53 along; the keeper
        /// gets none.
        /// </summary>
        public void ResetOffsetPosition()
        {
            System.Random rand = new System.Random();
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                mPosOffset.X = 0;
                mPosOffset.Y = 0;
                return;
            }
            mPosOffset.X = 8.08f * (float)rand.NextDouble() - 4.04f;
            mPosOffset.Y = 3.06f * (float)rand.NextDouble() - 1.53f;

        }
        /// <summary>
        /// Ground position from the matrix translation, with Z forced to 0.
        /// </summary>
        public Vector3 GetPos()
        {
            return new Vector3(mLocation.M41, mLocation.M42, 0);
        }
        /// <summary>
        /// In network games the drawn position includes the decaying smoothing offset; the
        /// simulated mLocation is not changed.
        /// </summary>
        public Matrix GetRenderLoc()
        {
            if (Game.GameMan.NetworkGame)
            {
                Matrix ret = mLocation;
                ret.M41 += mNetworkSmoothVector.X;
                ret.M42 += mNetworkSmoothVector.Y;
                return ret;
            }
            else
            {
                return mLocation;
            }
        }
        public Vector3 GetRenderPos()
        {
            if (Game.GameMan.NetworkGame)
            {
                return new Vector3(mLocation.M41 + mNetworkSmoothVector.X,
                    mLocation.M42 + mNetworkSmoothVector.Y,
                    0);
            }
            else
            {
                return new Vector3(mLocation.M41,
                    mLocation.M42,
                    0);
            }

        }
        /// <summary>
        /// Trap. A human with movement input above 0.3 sends the ball along the input at speed 3 −
        /// mControl; otherwise the ball takes the player's velocity times 1.1. Rising balls lose
        /// half their upward speed and falling ones 10%, and on easy the horizontal part drops to
        /// 70%.
        /// </summary>
        private void ControlBall()
        {
            if ((mMoveVec.LengthSquared() > 0.09f)
                && (mPlayerControlled != -1))
            {
                Game.GameMan.MatchBall.mVel.X = mMoveVec.X * (3 - Info.mControl);
                Game.GameMan.MatchBall.mVel.Y = mMoveVec.Y * (3 - Info.mControl);
            }
            else
            {
                Game.GameMan.MatchBall.mVel.X = mVel.X * 1.1f;
                Game.GameMan.MatchBall.mVel.Y = mVel.Y * 1.1f;
            }

            if (Game.GameMan.MatchBall.mVel.Z > 0)
            {
                Game.GameMan.MatchBall.mVel.Z *= 0.5f;
            }
            else
            {
                Game.GameMan.MatchBall.mVel.Z *= 0.9f;
            }

            if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
            {
                Game.GameMan.MatchBall.mVel.X *= 0.7f;
                Game.GameMan.MatchBall.mVel.Y *= 0.7f;
            }
        }
        /// <summary>
        /// Only a ball last touched by someone else and moving at 5 or more is worth trapping.
        /// </summary>
        private bool ShouldWeControl()
        {
            if (this == Game.GameMan.MatchBall.LastTouchedBy)
            {
                return false;
            }

            float bvel = Game.GameMan.MatchBall.mVel.Length();
            if (bvel < 5) return false;


            return true;
        }
        /// <summary>
        /// Trap roll: confidence (mControl − 0.6)·50 plus a random 0..50 must exceed the ball
        /// speed, which must itself exceed 5. mControl 1 gives 20..70, so a 30-speed ball is
        /// trapped 80% of the time. Officials never trap.
        /// </summary>
        private bool CanWeControl()
        {
            if (mRole == Formation.ePlayerRoles.Referee) return false;

            float bvel = Game.GameMan.MatchBall.mVel.Length();
            float conf = (Info.mControl - 0.6f);
            conf *= 50;
            conf += (float)Game.GameMan.SetPieceRand.NextDouble() * 50;
            if (conf > bvel)
            {
                if (bvel > 5)
                {

                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Dribble touch. A recent bump (mBumpedTimer, in ms) boosts the touch by √(1 +
        /// 0.004·timer): 500 gives about 1.73, and on easy a second square root makes it about
        /// 1.32. Both callers in this class pass factor 1.
        /// </summary>
        private void DribbleBall(float factor)
        {
            Vector2 dir = new Vector2();

            float boost = 1;

            if (mBumpedTimer > 0)
            {
                boost += 0.004f * mBumpedTimer;
                boost = (float)Math.Sqrt(boost);
                if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
                {
                    boost = (float)Math.Sqrt(boost);
                }
            }

            // With movement input above about 0.55, the ball is pushed toward a point 1.5 ahead of
            // the player along the input, at the player's speed times 1 + 0.55·(2 − mControl)
            // (0.25 on easy). Without input it rolls toward mTargetGoal at 2.
            if (mMoveVec.LengthSquared() > 0.3f)
            {
                Vector3 DiffBallPos = Game.GameMan.MatchBall.mPos - GetPos();
                dir.X = mMoveVec.X * 1.5f - DiffBallPos.X;
                dir.Y = mMoveVec.Y * 1.5f - DiffBallPos.Y;
                dir.Normalize();
                float conf = 2.0f - Info.mControl;
                float NewVel = mVel.Length() * (1 + conf * 0.55f);
                if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
                {
                    NewVel = mVel.Length() * (1 + conf * 0.25f);
                }
                NewVel *= factor;
                Game.GameMan.MatchBall.mVel.X = dir.X * NewVel * boost;
                Game.GameMan.MatchBall.mVel.Y = dir.Y * NewVel * boost;
            }
            else
            {
                dir.X = (mOurTeam.mTargetGoal.X) - GetPos().X;
                dir.Y = (mOurTeam.mTargetGoal.Y) - GetPos().Y;
                dir.Normalize();
                
                Game.GameMan.MatchBall.mVel.X = dir.X * 2 * factor *  boost;
                Game.GameMan.MatchBall.mVel.Y = dir.Y * 2 * factor *  boost;
            }
        }
        /// <summary>
        /// The ball hits a player who did not kick deliberately. Keepers return at once. A fast
        /// ball may be trapped or deflected; a slow ball, or the player's own, is pushed toward
        /// goal by AI players or dribbled by humans. InPlay stays true only for a deflection, which
        /// updates LastTouchedBy but not LastKickedBy and skips CheckForPlayerChange and rumble.
        /// </summary>
        private void BounceOffPlayer()
        {
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                return; // leave it to the goalie...
            }
            if (CheckForValidSetPieceTaking() == 0)
            {
                return;
            }
            Vector3 pos0 = mLocation.Translation;

            Vector3 Dir = Game.GameMan.MatchBall.mPos - pos0;
            Vector3 OldVel = Game.GameMan.MatchBall.mVel;
            CheckForStateChange();
            

            bool InPlay = true;

            if (ShouldWeControl())
            {
                if (CanWeControl())
                {
                    ControlBall();
                    InPlay = false;
                }
                else
                {
                    // Deflection: the unit direction from player to ball gets random scatter of up
                    // to ±0.35·(2 − mControl) per axis. Z is then dropped, and 8·mControl times
                    // the result is added to the ball's velocity.
                    Dir.Normalize();
                    System.Random bounceRand = new System.Random();
                    Dir.X += ((float)bounceRand.NextDouble() - 0.5f) * 0.7f
                        * (2.0f - Info.mControl);
                    Dir.Y += ((float)bounceRand.NextDouble() - 0.5f) * 0.7f
                        * (2.0f - Info.mControl);
                    Dir.Z += ((float)bounceRand.NextDouble() - 0.5f) * 0.7f
                        * (2.0f - Info.mControl);
                    Dir.Z = 0;
                    Game.GameMan.MatchBall.mVel += Dir * 8 *  Info.mControl;
                }
            }
            else
            {
                Vector2 dir = new Vector2();

                if (!mShootingUp)
                {
                    dir = new Vector2(Game.PitchRend.WorldDims.X * 0.5f, 0) -
                        new Vector2(GetPos().X, GetPos().Y);
                }
                else
                {
                    dir = new Vector2(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y) -
                        new Vector2(GetPos().X, GetPos().Y);
                }
                // An AI push toward goal replaces the ball's velocity with speed (1 + own speed)
                // in that direction; humans dribble instead.
                if (mPlayerControlled == -1)
                {
                    mKickVec.X = dir.X;
                    mKickVec.Y = dir.Y;
                    mKickVec.Normalize();
                    mKickVec *= (1 + mVel.Length()) * 0.2f;
                    Game.GameMan.MatchBall.mVel.X = mKickVec.X * 5;
                    Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * 5;
                }
                else
                {
                    DribbleBall(1.0f);
                }

                InPlay = false;

            }

            Game.GameMan.HomeTeam.ReSetOffsetPositions();
            Game.GameMan.AwayTeam.ReSetOffsetPositions();
            Game.GameMan.MatchBall.LastTouchedBy = this;
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            if (!InPlay)
            {
                Game.GameMan.MatchBall.LastKickedBy = this;
                Game.GameMan.MatchBall.LastKickedByControllerIndex = mPlayerControlled;
            }
            Game.GameMan.MatchBall.UpdatePredictedPositions();

            if (!InPlay)
            {
                mOurTeam.CheckForPlayerChange(false, mPlayerControlled);
            }

            if (Game.AudioEnabled)
            {
                KickCue = Game.GameSoundBank.GetCue("Kick");
                KickCue.Apply3D(Game.mAudioListener, mAudioEmitter);
            }
            Vector3 velAfter = Game.GameMan.MatchBall.mVel - OldVel;
            float velMag = velAfter.Length();
            // Rumble strength is 2% of the velocity change, set only for a controlled touch with a
            // controller index above 0.
            if (!InPlay && Game.GameMan.MatchBall.LastKickedByControllerIndex > 0)
            {
                Game.GameMan.ControllerRumbleValueArray[Game.GameMan.MatchBall.LastKickedByControllerIndex]
                    = velMag * 0.02f;
            }
            if (Game.AudioEnabled)
            {
                KickCue.SetVariable("KickStrength", velMag);
                KickCue.Play();
            }
        }
        /// <summary>
        /// Deliberate touch by a human-controlled player. A kick vector over 0.2 leads to a header,
        /// cross, shot, slide, pass or long ball, chosen from position and aim. Without one, a
        /// slide or header still plays the ball; otherwise the player traps, deflects or dribbles.
        /// Spin comes from which side of the player the ball was on, scaled by the incoming speed.
        /// </summary>
        private void KickBall()
        {
            Vector3 pos = mLocation.Translation;
            Vector3 rdir = Game.GameMan.MatchBall.mPos - pos;

            Vector3 OldVel = Game.GameMan.MatchBall.mVel;
            if (CheckForValidSetPieceTaking() == 0)
            {
                return;
            }
            Vector3 dir;
            bool InPlayKick = false;
            CheckForStateChange();
            rdir.Normalize();
            // The side of the facing the ball lies on, squared with its sign kept (0.5 becomes
            // 0.25, −0.5 becomes −0.25). It later becomes a spin of cross.Z · −0.004 · incoming
            // speed.
            Vector3 cross = Vector3.Cross(rdir, mLocation.Up);
            if (cross.Z < 0)
            {
                cross.Z = -cross.Z * cross.Z;
            }
            else
            {
                cross.Z *= cross.Z;
            }           
            
            // For deflections, the direction to the ball is bent by twice the player's velocity.
            rdir += mVel * 2;
            rdir.Normalize();
            if (!mShootingUp)
            {
                dir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, 0, 0) - GetPos();
            }
            else
            {
                dir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y, 0) - GetPos();
            }

            if (Game.GameMan.MatchBall.LastKickedBy != null
                && (Game.GameMan.MatchBall.LastKickedBy != this)
                && (Game.GameMan.MatchBall.LastKickedBy.mOurTeam == mOurTeam)
                && (Game.GameMan.MatchBall.LastTouchedBy != null)
                && (Game.GameMan.MatchBall.LastTouchedBy != this)
                && (Game.GameMan.MatchBall.LastTouchedBy.mOurTeam == mOurTeam)
                    && (Game.GameMan.MatchBall.LastTouchedBy.mRole != Formation.ePlayerRoles.Referee))
            {
                mOurTeam.NumPassesCompleted++;
            }
            if (mKickVec.LengthSquared() > (0.2f * 0.2f))
            {
                // A stick still being pushed (between 0.2 and 0.9 and longer than last frame) does
                // not kick yet. The kick fires once the stick stops growing or passes 0.9.
                if ((mKickVec.LengthSquared() < (0.9f * 0.9f))
                    && (mKickVec.LengthSquared() > mLastKickVec.LengthSquared()))
                {
                    return;
                }

                if (Game.GameMan.MatchBall.LastKickedBy == this)
                {
                    // hack to fix gk situation...
                    float bvl = Game.GameMan.MatchBall.mVel.LengthSquared();
                    // funny -- tripped me up -- setpiece speeds are generally faster than ball speed...
                    if ((bvl > mVel.LengthSquared()) 
                        && (bvl > 8 * 8)) 
                    {
                        return; // don't head...
                    }
                }

                Vector3 mydir = new Vector3(mKickVec.X, mKickVec.Y, 0);
                mydir.Normalize();

                bool ConsiderHeader = false;
                bool ConsiderCross = false;

                bool ConsiderSlideTackle = false;
                // A player who is down or recovering only deflects the ball.
                if (mState == PlayerState.eSlideTackling)
                {
                    ConsiderSlideTackle = true;
                }
                else if ((mState == PlayerState.eSlideRecover)
                    || (mState == PlayerState.eDecked)
                    || (mState == PlayerState.eKeeperRecovery))
                {
                    BounceOffPlayer();
                    return;
                }


                // Both directions point at the goal being attacked, so both dot products measure
                // the kick's angle to that goal.
                Vector3 newOurGoalDir = dir;
                newOurGoalDir.Normalize();

                Vector3 newOppGoalDir = dir;
                newOppGoalDir.Normalize();

                float myanglefromgoal = Vector3.Dot(newOurGoalDir, mydir);
                float oppanglefromgoal = Vector3.Dot(newOppGoalDir, mydir);

                if (mState == PlayerState.eHeading)
                {
                    Vector3 dir2 = dir;
                    float distance = dir.Length();
                    // do we head it in the general direction we're going or an intended pass?
                    if (mKickVec.LengthSquared() > (0.8f * 0.8f))
                    {
                        // A firm aim (over 0.8) heads along the aim and a softer one heads toward
                        // goal; the distance to goal sets the height either way.
                        dir2 = mydir;
                    }

                    dir2.Normalize();
                    // Drift of up to 0.3·(2 − mHeading) in X, speed 20·mHeading across, and height
                    // −6 + 0.75·d ± 2 with d capped at 16.
                    dir2.X += (float)Game.GameMan.SetPieceRand.NextDouble() * 0.3f * (2.0f - Info.mHeading);
                    dir2.Normalize();
                    Game.GameMan.MatchBall.mVel.X = dir2.X * 20 * Info.mHeading;
                    Game.GameMan.MatchBall.mVel.Y = dir2.Y * 20 * Info.mHeading;
                    mOurTeam.NumHeaders++;
                    if (distance > 16)
                    {
                        distance = 16;
                        mOurTeam.NumPassesAttempted++;
                    }
                    else
                    {
                        mOurTeam.NumShots++;
                    }
                    float hvel = -6 + ((distance / 8) * 6);
                    hvel += ((float)Game.GameMan.SetPieceRand.NextDouble() * 4.0f) - 2.0f;
                    Game.GameMan.MatchBall.mVel.Z = hvel;
                }
                else
                {
                    // A cross comes from the outer 18% of the width when the aim is within about
                    // 26° (dot 0.9) of the goal direction.
                    if ((GetPos().X < (Game.PitchRend.WorldDims.X * 0.18f))
                        || (GetPos().X > (Game.PitchRend.WorldDims.X * 0.82f)))
                    {
                        if (oppanglefromgoal > 0.9f)
                        {
                            ConsiderCross = true;
                        }
                    }

                    if (!ConsiderCross)
                    {
                        // A shot is chosen within 35 of goal when aimed within about 26°, or
                        // within 12 when aimed within about 53° (dot 0.6).
                        float distancefromgoalsqrd = dir.LengthSquared();
                        if (distancefromgoalsqrd < (35 * 35))
                        {
                            if (myanglefromgoal > 0.9)
                            {
                                ConsiderHeader = true;
                            }
                            else if ((distancefromgoalsqrd < (12 * 12))
                                && (myanglefromgoal > 0.6))
                            {
                                ConsiderHeader = true;
                            }
                        }
                    }
                    if (ConsiderSlideTackle)
                    {
                        // The kick speeds below scale with stick length as well as strength, so a
                        // half-pushed stick kicks about half as hard.
                        Game.GameMan.MatchBall.mVel.X = mKickVec.X * 22 * Info.mPower;
                        Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * 22 * Info.mPower;
                        Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * Info.mPower;
                        mOurTeam.NumPassesAttempted++;
                        mOurTeam.NumSlideTacklesCompleted++;
                    }
                    else if (ConsiderCross)
                    {
                        // Cross: 25 to 33 times mPower across, lifted by 14·mPower.
                        float steeredBy = (float)Game.GameMan.SetPieceRand.NextDouble() * 8;
						Game.GameMan.MatchBall.mVel.X = mKickVec.X * (25 + steeredBy) * Info.mPower;
						Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * (25 + steeredBy) * Info.mPower;
						Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * 14 * Info.mPower;

                        mOurTeam.NumCrosses++;
                        mOurTeam.NumPassesAttempted++;
                    }
                    else if (ConsiderHeader)
                    {

						// Shot: 35 to 45 times (mPower + 0.1) across, lifted by 4·(mPower + 0.2).
						float steeredBy = (float)Game.GameMan.SetPieceRand.NextDouble() * 10;
						Game.GameMan.MatchBall.mVel.X = mKickVec.X * (35 + steeredBy) * (Info.mPower + 0.1f);
						Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * (35 + steeredBy) * (Info.mPower + 0.1f);
						Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * 4 * (Info.mPower + 0.2f);
                        mOurTeam.NumShots++;
                    }
                    else
                    {
                        // Pass: the nearest outfield teammate 4 to 40 away and within about 24°
                        // (dot 0.91) of the aim sets the strength, using the ball class. If there
                        // is none, the kick is a long ball at 25·mPower lifted by 8·mPower.
                        Vector3 bestVec = new Vector3();
                        float bestDist = 1000;
                        float passStrength = 25;
                        foreach (Player p in mOurTeam.mPlayers)
                        {
                            if (p.mRole != Formation.ePlayerRoles.GoalKeeper)
                            {
                                if (p != this)
                                {
                                    bestVec = p.GetPos() - GetPos();
                                    float bestVecMag = bestVec.Length();
                                    float dotingDir = Vector3.Dot(bestVec, mydir) / bestVecMag;
                                    // 1 == exactly in same direction,
                                    // 0 = perpendicular
                                    if ((dotingDir > 0.91) && (bestVecMag < 40) && (bestVecMag < bestDist) && (bestVecMag > 4))
                                    {
                                        bestDist = bestVecMag;
                                        passStrength = Game.GameMan.MatchBall.GetPassStrengthGivenDistance(bestDist);
                                    }
                                }
                            }
                        }
                        if (bestDist != 1000)
                        {
                            Game.GameMan.MatchBall.mVel.X = mKickVec.X * passStrength;
                            Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * passStrength;
                            Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * passStrength * 0.25f;
                            mOurTeam.NumPassesAttempted++;

                        }
                        else
                        {
                            Game.GameMan.MatchBall.mVel.X = mKickVec.X * 25 * Info.mPower;
                            Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * 25 * Info.mPower;
                            Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * 8 * Info.mPower;
                            mOurTeam.NumPassesAttempted++;
                        }
                    }
                }

            }
            else if (mState == PlayerState.eSlideTackling)
            {
                // No aim while sliding: the ball goes along the slide at 15·mPower.
                Vector3 slidDir = mVel;
                slidDir.Normalize();
                Game.GameMan.MatchBall.mVel.X = slidDir.X * 15 * Info.mPower;
                Game.GameMan.MatchBall.mVel.Y = slidDir.Y * 15 * Info.mPower;
                Game.GameMan.MatchBall.mVel.Z = slidDir.Length() * Info.mPower;
                mOurTeam.NumPassesAttempted++;
                mOurTeam.NumSlideTacklesCompleted++;
            }
            else if (mState == PlayerState.eHeading)
            {

                // No aim while heading: the ball goes toward goal with the same drift, speed and
                // height rules as an aimed header.
                Vector3 dir2 = dir;
                dir2.Normalize();
                dir2.X += (float)Game.GameMan.SetPieceRand.NextDouble() * 0.3f * (2.0f - Info.mHeading);
                dir2.Normalize();
                Game.GameMan.MatchBall.mVel.X = dir2.X * 20 * Info.mHeading;
                Game.GameMan.MatchBall.mVel.Y = dir2.Y * 20 * Info.mHeading;
                mOurTeam.NumHeaders++;
                float distance = dir.Length();
                if (distance > 16)
                {
                    distance = 16;
                    mOurTeam.NumPassesAttempted++;
                }
                else
                {
                    mOurTeam.NumShots++;
                }
                float hvel = -6 + ((distance / 8) * 6);
                hvel += ((float)Game.GameMan.SetPieceRand.NextDouble() * 4.0f) - 2.0f;
                Game.GameMan.MatchBall.mVel.Z = hvel;
            }
            else
            {
                // No aim: a fast ball is trapped if the roll allows and deflected if not, with the
                // kicker not credited. A slow ball is dribbled, unless it is the player's own fast
                // kick.
                if (ShouldWeControl())
                {
                    if (CanWeControl())
                    {
                        ControlBall();
                    }
                    else
                    {
                        rdir.Z *= 0.2f;
                        Game.GameMan.MatchBall.mVel += rdir * 8 * Info.mControl;
                        InPlayKick = true;
                    }
                }
                else
                {
                    if (Game.GameMan.MatchBall.LastKickedBy == this)
                    {
                        // hack to fix gk situation...
                        float bvl = Game.GameMan.MatchBall.mVel.LengthSquared();
						// funny -- tripped me up -- setpiece speeds are generally faster than ball speed...
						if ((bvl > mVel.LengthSquared()) 
							&& (bvl > 8 * 8)) 
						{
							return; // don't head...
						}
                    }
                    DribbleBall(1.0f);
                }
            }

            // Spin uses the speed before the touch, so a 30-speed ball arriving squarely to one
            // side (cross 1) gets −0.12.
            Game.GameMan.MatchBall.mAngVel.Z = cross.Z * -0.1f * OldVel.Length() * 0.04f;

            Game.GameMan.MatchBall.LastTouchedBy = this;
            if (!InPlayKick)
            {
                Game.GameMan.MatchBall.LastKickedBy = this;
                Game.GameMan.MatchBall.LastKickedByControllerIndex = mPlayerControlled;
            }
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            Game.GameMan.MatchBall.UpdatePredictedPositions();

            if (!InPlayKick)
            {

                mOurTeam.CheckForPlayerChange(false, mPlayerControlled);
            }
            Game.GameMan.HomeTeam.ReSetOffsetPositions();
            Game.GameMan.AwayTeam.ReSetOffsetPositions();

            if (Game.AudioEnabled)
            {
                KickCue = Game.GameSoundBank.GetCue("Kick");
                KickCue.Apply3D(Game.mAudioListener, mAudioEmitter);
            }
            Vector3 velAfter = Game.GameMan.MatchBall.mVel - OldVel;
            float velMag = velAfter.Length();
            if (!InPlayKick && Game.GameMan.MatchBall.LastKickedByControllerIndex > 0)
            {
                Game.GameMan.ControllerRumbleValueArray[Game.GameMan.MatchBall.LastKickedByControllerIndex]
                    = velMag * 0.02f;
            }
            if (Game.AudioEnabled)
            {
                KickCue.SetVariable("KickStrength", velMag);
                KickCue.Play();
            }
        }
        /// <summary>
        /// Launches a set piece. The aimed mSetPieceVel and mSetPieceAngVel, plus the ball's random
        /// offsets, become the ball's velocity and spin. The taker is credited, the game state
        /// moves on, and the kick is logged as a shot or a pass using KickBall's distance and angle
        /// rules, applied here to the ball's actual direction.
        /// </summary>
        public void KickSetPiece()
        {
            // The aiming display and camera are switched off first, so CheckForValidSetPieceTaking
            // stops refusing touches because of the camera.
            Game.GameMan.MatchBall.mDisplaySetPieceMovement = false;
            Game.GameCamera.mMode = Camera.CameraMode.Normal;
            Vector3 OldVel = Game.GameMan.MatchBall.mVel;
            CheckForStateChange();

            Game.GameMan.MatchBall.mVel = Game.GameMan.MatchBall.mSetPieceVel
                + Game.GameMan.MatchBall.SetPieceVelRand;

            Game.GameMan.MatchBall.mAngVel = Game.GameMan.MatchBall.mSetPieceAngVel
                + Game.GameMan.MatchBall.SetPieceAngVelRand;

            Game.GameMan.MatchBall.LastTouchedBy = this;
            Game.GameMan.MatchBall.LastKickedBy = this;
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            Game.GameMan.MatchBall.LastKickedByControllerIndex = mPlayerControlled;
            Game.GameMan.MatchBall.UpdatePredictedPositions();

            mOurTeam.CheckForPlayerChange(false, mPlayerControlled);
            Game.GameMan.HomeTeam.ReSetOffsetPositions();
            Game.GameMan.AwayTeam.ReSetOffsetPositions();

            KickCue = Game.GameSoundBank.GetCue("Kick");
            KickCue.Apply3D(Game.mAudioListener, mAudioEmitter);

            Vector3 velAfter = Game.GameMan.MatchBall.mVel - OldVel;
            float velMag = velAfter.Length();
            if (Game.GameMan.MatchBall.LastKickedByControllerIndex > 0)
            {
                Game.GameMan.ControllerRumbleValueArray[Game.GameMan.MatchBall.LastKickedByControllerIndex]
                    = velMag * 0.02f;
            }
            KickCue.SetVariable("KickStrength", velMag);
            KickCue.Play();

            Vector3 dir;
            if (!mShootingUp)
            {
                dir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, 0, 0) - GetPos();
            }
            else
            {
                dir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y, 0) - GetPos();
            }


            Vector3 newOppGoalDir = dir;
            newOppGoalDir.Normalize();

            // This direction includes height, so a lofted kick matches the goal direction less
            // closely than its ground path would.
            Vector3 mydir = Game.GameMan.MatchBall.mVel;
            mydir.Normalize();
            float oppanglefromgoal = Vector3.Dot(newOppGoalDir, mydir);

            float distancefromgoalsqrd = dir.LengthSquared();

            bool ConsiderHeader = false;
            if (distancefromgoalsqrd < (35 * 35))
            {
                if (oppanglefromgoal > 0.9)
                {
                    ConsiderHeader = true;
                }
                else if ((distancefromgoalsqrd < (12 * 12))
                    && (oppanglefromgoal > 0.6))
                {
                    ConsiderHeader = true;
                }
            }
            if (ConsiderHeader)
            {
                mOurTeam.NumShots++;
            }
            else
            {
                mOurTeam.NumPassesAttempted++;
            }

        }
        /// <summary>
        /// Tests whether this player stands where the other side's set piece allows: out of the
        /// area on goal kicks and on penalties (keepers excepted), at least 9 from the ball on free
        /// kicks and corners, and in position at kick-off. An offender gets mMoveVec pointed from
        /// the ball toward its mTargetPos, and false is returned. Only the side not taking the set
        /// piece is tested; the taking side always passes.
        /// </summary>
        private bool CheckForLegalSetPiecePosition()
        {
            Vector3 moveDir;
            if (mHome)
            {
                switch (Game.GameMan.GameState)
                {
                    case GameManager.eGameState.AwayGoalKick:
                        // Goal kick: the area tested with mShootingUp.
                        if (Game.GameMan.IsInBox(GetPos(), mShootingUp))
                        {
                            moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                            moveDir.Normalize();
                            mMoveVec.X = moveDir.X;
                            mMoveVec.Y = moveDir.Y;
                            return false;
                        }
                        break;
                    case GameManager.eGameState.AwayPenaltyShootOutKick:
                        // Shootout: any non-keeper inside the area tested with true.
                        if ((mRole != Formation.ePlayerRoles.GoalKeeper) && Game.GameMan.IsInBox(GetPos(), true))
                        {
                            moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                            moveDir.Normalize();
                            mMoveVec.X = moveDir.X;
                            mMoveVec.Y = moveDir.Y;
                            return false;
                        }
                        break;
                    case GameManager.eGameState.AwayPenalty:
                        if ((mRole != Formation.ePlayerRoles.GoalKeeper) && Game.GameMan.IsInBox(GetPos(), !mShootingUp))
                        {
                            moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                            moveDir.Normalize();
                            mMoveVec.X = moveDir.X;
                            mMoveVec.Y = moveDir.Y;
                            return false;
                        }
                        break;
                    case GameManager.eGameState.AwayDirectFreeKick:
                    case GameManager.eGameState.AwayInDirectFreeKick:
                    case GameManager.eGameState.AwayCorner:
                        moveDir = GetPos() - Game.GameMan.MatchBall.mPos;
                        if (moveDir.Length() < 9)
                        {
                            moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                            moveDir.Normalize();
                            mMoveVec.X = moveDir.X;
                            mMoveVec.Y = moveDir.Y;
                            return false;
                        }
                        break;
                    case GameManager.eGameState.AwayKickOff:
                        if (!CheckForLegalKickOffPosition())
                        {
                            return false;
                        }
                        break;
                }
                return true;
            }

            switch (Game.GameMan.GameState)
            {
                case GameManager.eGameState.HomeGoalKick:
                    if (Game.GameMan.IsInBox(GetPos(), mShootingUp))
                    {
                        moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                        moveDir.Normalize();
                        mMoveVec.X = moveDir.X;
                        mMoveVec.Y = moveDir.Y;
                        return false;
                    }
                    break;
                case GameManager.eGameState.HomePenaltyShootOutKick:
                    if ((mRole != Formation.ePlayerRoles.GoalKeeper) && Game.GameMan.IsInBox(GetPos(), true))
                    {
                        moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                        moveDir.Normalize();
                        mMoveVec.X = moveDir.X;
                        mMoveVec.Y = moveDir.Y;
                        return false;
                    }
                    break;
                case GameManager.eGameState.HomePenalty:
                    if ((mRole != Formation.ePlayerRoles.GoalKeeper) && Game.GameMan.IsInBox(GetPos(), !mShootingUp))
                    {
                        moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                        moveDir.Normalize();
                        mMoveVec.X = moveDir.X;
                        mMoveVec.Y = moveDir.Y;
                        return false;
                    }
                    break;
                case GameManager.eGameState.HomeDirectFreeKick:
                case GameManager.eGameState.HomeInDirectFreeKick:
                case GameManager.eGameState.HomeCorner:
                    moveDir = GetPos() - Game.GameMan.MatchBall.mPos;
                    if (moveDir.Length() < 9)
                    {
                        moveDir = mTargetPos - Game.GameMan.MatchBall.mPos;
                        moveDir.Normalize();
                        mMoveVec.X = moveDir.X;
                        mMoveVec.Y = moveDir.Y;
                        return false;
                    }
                    break;
                case GameManager.eGameState.HomeKickOff:
                    if (!CheckForLegalKickOffPosition())
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
        // the defending side at a kick off must stay in its own half and out of the centre circle
        private bool CheckForLegalKickOffPosition()
        {
            // An offender in the other half walks toward its target. Within 9.5 of the ball it
            // backs away from the ball, and heads for its target once inside 7.
            Vector3 moveDir;
            bool inOppositionHalf;
            if (mShootingUp)
            {
                inOppositionHalf = GetPos().Y > Game.PitchRend.WorldDims.Y * 0.5f;
            }
            else
            {
                inOppositionHalf = GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f;
            }
            if (inOppositionHalf)
            {
                moveDir = mTargetPos - GetPos();
                moveDir.Normalize();
                mMoveVec.X = moveDir.X;
                mMoveVec.Y = moveDir.Y;
                return false;
            }
            Vector3 toBall = Game.GameMan.MatchBall.mPos - GetPos();
            float distToBall = toBall.Length();
            if (distToBall < 9.5f)
            {
                moveDir = GetPos() - Game.GameMan.MatchBall.mPos;
                if (distToBall < 7)
                {
                    moveDir = mTargetPos - GetPos();
                }
                moveDir.Normalize();
                mMoveVec.X = moveDir.X;
                mMoveVec.Y = moveDir.Y;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Turns mMoveVec into acceleration, or runs the state-specific motion. Acceleration drops
        /// when moving off the facing line: turnFactor = (0.2 + 0.2·mControl + t)/(1.2 +
        /// 0.2·mControl), where t is |cos| of the angle, multiplied by 0.2 for moves to the right.
        /// With mControl 1: straight ahead gives 1, 45° left about 0.79, 45° right about 0.39, and
        /// 90° either side about 0.29.
        /// </summary>
        private void UpdateVelocityFromMoveVec()
        {
            Vector3 moveDir = new Vector3(mMoveVec, 0);
            float turnFactor = 1;
            float speedBoost = 1;
            Vector3 toTarget = mTargetPos - GetPos();
            float distToTargetSqrd = toTarget.LengthSquared();
            if (moveDir.LengthSquared() > 0.001f)
            {
                moveDir.Normalize();
                turnFactor = Math.Abs(Vector3.Dot(mLocation.Up, moveDir));
                Vector3 cross = Vector3.Cross(mLocation.Up, moveDir);
                float sideFactor = 1;
                if (cross.Z < -0.1f)
                {
                    sideFactor = 0.2f;
                }
                turnFactor *= sideFactor;
                turnFactor = (0.2f + Info.mControl * 0.2f + turnFactor) / (1.2f + Info.mControl * 0.2f);
            }
            // The team's nearest AI player turns more freely ((t + 2)/3) and gets a 1.2 boost; a
            // nearest player who also kicked last is held to 0.9.
            if (this == mOurTeam.NearestPlayer)
            {
                if (mPlayerControlled == -1)
                {
                    turnFactor = (turnFactor + 2) / 3;
                    speedBoost = 1.2f;
                }
                if (this == Game.GameMan.MatchBall.LastKickedBy)
                {
                    speedBoost = 0.9f;
                }
            }
            // Out of play, or for an AI player more than about 8.9 from its target (80 squared),
            // the boost is set to 1.2 whatever was chosen above.
            if ((Game.GameMan.GameState != GameManager.eGameState.InPlay)
                || ((mPlayerControlled == -1) && (distToTargetSqrd > 80)))
            {
                speedBoost = 1.2f;
            }

            if ((mState == PlayerState.eNormal)
                || (mState == PlayerState.eThrowingBallIn)
                || (mState == PlayerState.eSubWaitingForPlayer))
            {
                // Acceleration per frame is √mSpeed · 50 · boost · frame seconds, so mSpeed 1,
                // boost 1 and a 16 ms frame give 0.8.
                float accel = (float)Math.Sqrt(Info.mSpeed) * SpeedMultiplier * speedBoost * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                mVel.X += accel * mMoveVec.X * turnFactor;
                mVel.Y += accel * mMoveVec.Y * turnFactor;
            }
            else if (mState == PlayerState.eDecked)
            {
                // A knocked-down player slides to a stop at 0.99 per millisecond and gets up when
                // its timer runs out.
                for (int i = 0; i < Math.Max(1.0, Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds); i++)
                {
                    mVel.X *= 0.99f;
                    mVel.Y *= 0.99f;
                }
                mStateChangeTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (mStateChangeTimer <= 0.0)
                {
                    mState = PlayerState.eNormal;
                    mAnimationPlayer.StartClip(Game.PlayerRend.skinningData.AnimationClips["Default Take"]);
                }
            }
            else if (mState == PlayerState.eSlideTackling)
            {
                // Slide: a fixed speed of 12 along the current velocity, or along the facing if
                // nearly still. After SlideTackleTime it becomes a slide recovery.
                if (mVel.LengthSquared() > 0.1f)
                {
                    mVel.Normalize();
                    mVel *= SlideTackleSpeed;
                }
                else
                {
                    mVel = mLocation.Up;
                    mVel *= SlideTackleSpeed;
                }
                mStateChangeTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (mStateChangeTimer <= 0.0)
                {
                    mState = PlayerState.eSlideRecover;
                    mStateChangeTimer = SlideRecoveryTime;
                }
            }
            else if (mState == PlayerState.eHeading)
            {
                // Heading with a raised intercept (above 1): speed is whatever reaches the
                // intercept in mTimeToBall, capped at 10, or at 5 once the header clip plays. The
                // overhead kick stops moving after two thirds of its clip.
                if (mIntersectPos.Z > 1)
                {
                    if (mAnimationPlayer.CurrentClip == Game.PlayerRend.HeaderData.AnimationClips["Default Take"]
                        || mAnimationPlayer.CurrentClip == Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"])
                    {
                        Vector3 toInt = mIntersectPos - GetPos();
                        toInt.Z = 0;
                        float dist = toInt.Length();
                        toInt.Normalize();
                        float speedNeeded = dist / mTimeToBall;
                        if (speedNeeded < HeadingSpeed * 0.5f)
                        {
                            mVel = toInt * speedNeeded;
                        }
                        else
                        {
                            mVel = toInt * HeadingSpeed * 0.5f;
                        }
                        if (mAnimationPlayer.CurrentClip == Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"])
                        {
                            if (mAnimationPlayer.CurrentTime.TotalMilliseconds > mAnimationPlayer.CurrentClip.Duration.TotalMilliseconds * 0.66f)
                            {
                                mVel = Vector3.Zero;
                            }
                        }
                    }
                    else
                    {
                        Vector3 toInt = mIntersectPos - GetPos();
                        toInt.Z = 0;
                        float dist = toInt.Length();
                        toInt.Normalize();
                        float speedNeeded = dist / mTimeToBall;
                        if (speedNeeded < HeadingSpeed)
                        {
                            mVel = toInt * speedNeeded;
                        }
                        else
                        {
                            mVel = toInt * HeadingSpeed;
                        }
                    }
                }
                mStateChangeTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (mStateChangeTimer <= 0.0)
                {
                    mState = PlayerState.eHeadingRecover;
                    mStateChangeTimer = HeadingRecoveryTime;
                }
            }
            else if ((mState == PlayerState.eSlideRecover) || (mState == PlayerState.eHeadingRecover))
            {
                // Recovery: no movement until the timer runs out.
                mVel = Vector3.Zero;
                mStateChangeTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (mStateChangeTimer <= 0.0)
                {
                    mState = PlayerState.eNormal;
                    mAnimationPlayer.StartClip(Game.PlayerRend.skinningData.AnimationClips["Default Take"]);
                }
            }
            else if (mState == PlayerState.eKeeperDiving)
            {
                // Dive: the direction set when the dive began is kept at speed 12.
                mVel.Normalize();
                mVel *= KeeperDiveSpeed;
            }
            else if (mState == PlayerState.eKeeperRecovery)
            {
                mVel = Vector3.Zero;
            }
            // Players move only on the ground, and the player being carded stands still.
            mVel.Z = 0;
            if ((Game.GameMan.GameState == GameManager.eGameState.WaitingForCard)
                && (this == Game.GameMan.mOfficials.mPlayerToBeCarded))
            {
                mVel = Vector3.Zero;
            }
        }
        /// <summary>
        /// Human aiming of a set piece, each frame. The left stick turns the aim (X) and changes
        /// power (Y); the right stick adds spin (X) and elevation (Y). The taker is placed 2 behind
        /// the ball along the aim, and a button press kicks if the officials allow it.
        /// </summary>
        private void UpdateSetPieceTaking(float MinSpeed, float MaxSpeed)
        {
            ReadController();
            // In network games the aiming display is shown only on the machine that controls this
            // player; offline it is shown only while no card is on screen.
            if (Game.GameMan.NetworkGame)
            {
                if ((mPlayerControlled != -1)
                    && (mPlayerControlled < Game.GameMan.GameNet.NetSession.AllGamers.Count)
                    && Game.GameMan.GameNet.NetSession.AllGamers[mPlayerControlled].IsLocal)
                {
                    Game.GameMan.MatchBall.mDisplaySetPieceMovement = true;
                    Game.GameCamera.mMode = Camera.CameraMode.SetPiece;
                }
            }
            else if (!Game.OSDRend.IsCardDisplayActive())
            {
                Game.GameMan.MatchBall.mDisplaySetPieceMovement = true;
                Game.GameCamera.mMode = Camera.CameraMode.SetPiece;
            }

            float invert = -1;
            // −0.01 radians per frame at full X, so a fully deflected stick (1.2 after
            // ReadController's scaling) turns the aim about 0.7° per frame.
            Matrix aimRot = Matrix.CreateRotationZ(mMoveVec.X * 0.01f * invert);
            Game.GameMan.MatchBall.mSetPieceVel = Vector3.Transform(Game.GameMan.MatchBall.mSetPieceVel, aimRot);

            float powerChange = mMoveVec.Y;
            float curSpeed = Game.GameMan.MatchBall.mSetPieceVel.Length();
            // Power stops falling below MinSpeed and stops rising above MaxSpeed·mPower. Each
            // frame multiplies speed by 1 + y/40, so a full stick (1.2) adds 3%.
            if ((curSpeed < MinSpeed) && (powerChange < 0))
            {
                powerChange = 0;
            }
            else if ((curSpeed > MaxSpeed * Info.mPower) && (powerChange > 0))
            {
                powerChange = 0;
            }
            if (MaxSpeed - MinSpeed > 0)
            {
                // Display fraction: speed 30 between 6 and 55 gives (30 − 6)/49 ≈ 0.49. The power
                // cap uses MaxSpeed·mPower, but this fraction uses MaxSpeed.
                Game.GameMan.MatchBall.mSetPiecePowerFactor = (curSpeed - MinSpeed) / (MaxSpeed - MinSpeed);
            }
            else
            {
                Game.GameMan.MatchBall.mSetPiecePowerFactor = 0;
            }
            Game.GameMan.MatchBall.mSetPieceVel *= 1 + powerChange / 40;

            // spin
            Game.GameMan.MatchBall.mSetPieceAngVel.Z += mKickVec.X * 0.001f * invert;
            // Spin is clamped to ±0.07·mControl.
            if (Game.GameMan.MatchBall.mSetPieceAngVel.Z > Info.mControl * 0.07f)
            {
                Game.GameMan.MatchBall.mSetPieceAngVel.Z = Info.mControl * 0.07f;
            }
            else if (Game.GameMan.MatchBall.mSetPieceAngVel.Z < -Info.mControl * 0.07f)
            {
                Game.GameMan.MatchBall.mSetPieceAngVel.Z = -Info.mControl * 0.07f;
            }

            // elevation
            Vector3 flatDir = Game.GameMan.MatchBall.mSetPieceVel;
            // Elevation changes by rotating about the horizontal axis perpendicular to the aim.
            flatDir.Z = 0;
            flatDir.Normalize();
            Vector3 up = new Vector3(0, 0, 1);
            Vector3 axis = Vector3.Cross(up, flatDir);
            Matrix liftRot = Matrix.CreateFromAxisAngle(axis, mKickVec.Y * 0.01f * invert);
            Vector3 oldVel = Game.GameMan.MatchBall.mSetPieceVel;
            Game.GameMan.MatchBall.mSetPieceVel = Vector3.Transform(Game.GameMan.MatchBall.mSetPieceVel, liftRot);
            Vector3 newFlatDir = Game.GameMan.MatchBall.mSetPieceVel;
            newFlatDir.Z = 0;
            newFlatDir.Normalize();
            Vector3 newDir = Game.GameMan.MatchBall.mSetPieceVel;
            newDir.Normalize();
            // The taker is kept 2 behind the set-piece spot, opposite the aim, so the auto-walk in
            // UpdatePlayerControlled brings it up to the ball.
            mTargetPos = Game.GameMan.mSetPiecePosn - newFlatDir * 2;
            // Cosine of the elevation: above 0.99 (under about 8°) or below 0.7 (over about 46°),
            // this frame's lift is undone.
            float elevation = Vector3.Dot(newFlatDir, newDir);
            if ((elevation > 0.99f) || (elevation < 0.7f))
            {
                Game.GameMan.MatchBall.mSetPieceVel = oldVel;
            }

            // Kicks on a fresh eAction or eNumptyButton press.
            if (mPlayerControlled != -1)
            {
                if (((Actions & (int)ActionBits.eAction) > 0)
                    || ((Actions & (int)ActionBits.eNumptyButton) > 0))
                {
                    if (Game.GameMan.mOfficials.CanITakeSetPiece(this))
                    {
                        KickSetPiece();
                    }
                }
            }
        }
        /// <summary>
        /// Samples the arrow keys into the KeyboardKickDirs ring, one sample per elapsed
        /// millisecond, and counts keyboard use on the team. Diagonals are normalised, so Up and
        /// Right give (0.71, 0.71). Camera mode 2 with the normal camera rotates the direction 90°,
        /// as it does for the pads.
        /// </summary>
        private void RecordKickDirs()
        {
            Vector2 dir = new Vector2();
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Left))
            {
                mOurTeam.UsingKeyboard++;
                dir.X = -1;
            }
            else if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right))
            {
                mOurTeam.UsingKeyboard++;
                dir.X = 1;
            }
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up))
            {
                mOurTeam.UsingKeyboard++;
                dir.Y = 1;
                dir.Normalize();
            }
            else if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down))
            {
                mOurTeam.UsingKeyboard++;
                dir.Y = -1;
                dir.Normalize();
            }
            if ((Game.GameSettings.CameraMode == 2) && (Game.GameCamera.mMode == Camera.CameraMode.Normal))
            {
                Vector2 origDir = dir;
                dir.X = origDir.Y;
                dir.Y = -origDir.X;
            }
            int numMs = (int)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
            for (int i = 0; i < numMs; i++)
            {
                KeyboardKickDirs[CurKickIndex++] = dir;
                if (CurKickIndex >= numStoredDirs)
                {
                    CurKickIndex = 0;
                }
            }
        }
        /// <summary>
        /// Average of the 20 stored samples. Holding Up for 10 of the last 20 ms gives (0, 0.5), so
        /// the kick's length reflects how long the keys were held.
        /// </summary>
        private void FillKickVecFromRecordedDirs()
        {
            mKickVec = Vector2.Zero;
            for (int i = 0; i < numStoredDirs; i++)
            {
                mKickVec += KeyboardKickDirs[i];
            }
            mKickVec /= numStoredDirs;
        }
        /// <summary>
        /// Called on the action button in normal state. With a low intercept and the ball on the
        /// ground it starts a slide tackle (SlideTackleTime, 0.35 s). With an intercept above 1 it
        /// turns the current speed toward that point and starts heading, timed to the ball's fall
        /// plus 0.5 s. A low intercept with the ball in the air does nothing.
        /// </summary>
        private void ShouldIHead()
        {
            if (mIntersectPos.Z < 1)
            {
                if (Game.GameMan.MatchBall.mPos.Z < 1)
                {
                    mOurTeam.NumSlideTacklesAttempted++;
                    mState = PlayerState.eSlideTackling;
                    mStateChangeTimer = SlideTackleTime;
                }
            }
            else
            {
                Vector3 toInt = mIntersectPos - GetPos();
                toInt.Normalize();
                float speed = mVel.Length();
                mVel = speed * toInt;
                mState = PlayerState.eHeading;
                float time_to_land = 0.001f * Game.GameMan.MatchBall.GetTimeUntilBallIsBelowHeight(Info.mHeight + 0.3f);
                mStateChangeTimer = time_to_land + 0.5f;
            }
        }
        /// <summary>
        /// Fills mMoveVec, mKickVec and Actions from the player's keyboard or pad. Actions holds
        /// only fresh presses (down this frame, up last frame), so holding a button fires once.
        /// </summary>
        private void ReadController()
        {
            // AI players only lose their Actions; mMoveVec and mKickVec are kept.
            if (mPlayerControlled < 0)
            {
                Actions = 0;
                return;
            }
            // Remote or out-of-range network gamers are left untouched; their inputs are not read
            // here.
            if (Game.GameMan.NetworkGame)
            {
                if (mPlayerControlled >= Game.GameMan.GameNet.NetSession.AllGamers.Count)
                {
                    return;
                }
                if (!Game.GameMan.GameNet.NetSession.AllGamers[mPlayerControlled].IsLocal)
                {
                    return;
                }
            }
            mMoveVec = Vector2.Zero;
            mKickVec = Vector2.Zero;
            Actions = 0;
            // In network play with a menu showing, no input is read and everything stays zeroed.
            if (Game.GameMan.NetworkGame && !Game.MenuMan.CurrentScreen.IsHidden)
            {
                return;
            }

            // Offline, controller index n reads pad n − 1, so index 0 is the keyboard. Online, the
            // pad comes from the local gamer whose gamertag matches.
            int padIndex = mPlayerControlled - 1;
            if (Game.GameMan.NetworkGame)
            {
                NetworkGamer gamer = Game.GameMan.GameNet.NetSession.AllGamers[mPlayerControlled];
                foreach (LocalNetworkGamer localGamer in Game.GameMan.GameNet.NetSession.LocalGamers)
                {
                    if (localGamer.Gamertag == gamer.Gamertag)
                    {
                        padIndex = (int)localGamer.SignedInGamer.PlayerIndex;
                    }
                }
                // the keyboard drives the first local gamer when it has picked a side and no pad is connected
                if (gamer == Game.GameMan.GameNet.NetSession.LocalGamers[0] && Game.GameMan.KeyboardTeamSelected != -1 && !Game.CurrentPadState[padIndex].IsConnected)
                {
                    // Online, the first local gamer uses the keyboard if a keyboard team is chosen
                    // and that gamer's pad is disconnected.
                    padIndex = -1;
                }
            }

            if (padIndex < 0)
            {
                // the keyboard: arrows move, space kicks the way they point, ctrl and shift are the trigger and shoulder
                RecordKickDirs();
                // Movement is the newest sample ((CurKickIndex + 19) % 20 is the last one written)
                // scaled by 1.35.
                mMoveVec = KeyboardKickDirs[(CurKickIndex + numStoredDirs - 1) % numStoredDirs] * SprintBoostMultiplier * 0.9f;
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.Space))
                {
                    FillKickVecFromRecordedDirs();
                    if (mKickVec == Vector2.Zero)
                    {
                        // Space with no arrows kicks along the facing; M21 and M22 are the Up row.
                        mKickVec.X = mLocation.M21;
                        mKickVec.Y = mLocation.M22;
                    }
                    if (!Game.LastKeyboardState.IsKeyDown(Keys.Space))
                    {
                        Actions |= (byte)ActionBits.eNumptyButton;
                    }
                }
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.LeftControl) && !Game.LastKeyboardState.IsKeyDown(Keys.LeftControl))
                {
                    Actions |= (byte)ActionBits.eAction;
                }
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.LeftShift) && !Game.LastKeyboardState.IsKeyDown(Keys.LeftShift))
                {
                    Actions |= (byte)ActionBits.eChangePlayer;
                }
                return;
            }

            // Camera mode 2 with the normal camera rotates stick input 90°: (x, y) becomes (y,
            // −x).
            bool rotatedCamera = (Game.GameSettings.CameraMode == 2) && (Game.GameCamera.mMode == Camera.CameraMode.Normal);

            // Dead zone: squared length 0.1, a radius of about 0.32.
            if (Game.CurrentPadState[padIndex].ThumbSticks.Left.LengthSquared() > 0.1f)
            {
                mMoveVec = Game.CurrentPadState[padIndex].ThumbSticks.Left;
                if (rotatedCamera)
                {
                    mMoveVec.X = Game.CurrentPadState[padIndex].ThumbSticks.Left.Y;
                    mMoveVec.Y = -Game.CurrentPadState[padIndex].ThumbSticks.Left.X;
                }
            }
            // The kick aim comes from the right stick. Failing that, holding A aims with the left
            // stick, or along the facing if the left stick is centred.
            if (Game.CurrentPadState[padIndex].ThumbSticks.Right.LengthSquared() > 0.1f)
            {
                mKickVec = Game.CurrentPadState[padIndex].ThumbSticks.Right;
                if (rotatedCamera)
                {
                    mKickVec.X = Game.CurrentPadState[padIndex].ThumbSticks.Right.Y;
                    mKickVec.Y = -Game.CurrentPadState[padIndex].ThumbSticks.Right.X;
                }
            }
            else if (Game.CurrentPadState[padIndex].Buttons.A == ButtonState.Pressed)
            {
                if (Game.CurrentPadState[padIndex].ThumbSticks.Left.LengthSquared() > 0.1f)
                {
                    mKickVec = Game.CurrentPadState[padIndex].ThumbSticks.Left;
                    if (rotatedCamera)
                    {
                        mKickVec.X = Game.CurrentPadState[padIndex].ThumbSticks.Left.Y;
                        mKickVec.Y = -Game.CurrentPadState[padIndex].ThumbSticks.Left.X;
                    }
                }
                else
                {
                    mKickVec.X = mLocation.M21;
                    mKickVec.Y = mLocation.M22;
                }
            }

            // A full stick becomes 1.35 on easy and 1.2 otherwise; UpdatePlayerControlled treats
            // lengths above 1 as sprint-scaled input.
            if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
            {
                mMoveVec *= SprintBoostMultiplier * 0.9f;
            }
            else
            {
                mMoveVec *= SprintBoostMultiplier * 0.8f;
            }

            // Edge triggers: the right trigger crossing 0.5, and the left shoulder and A going
            // from released to pressed.
            if ((Game.CurrentPadState[padIndex].Triggers.Right > 0.5f)
                && (Game.LastPadState[padIndex].Triggers.Right < 0.5f))
            {
                Actions |= (byte)ActionBits.eAction;
            }
            if ((Game.CurrentPadState[padIndex].Buttons.LeftShoulder == ButtonState.Pressed)
                && (Game.LastPadState[padIndex].Buttons.LeftShoulder == ButtonState.Released))
            {
                Actions |= (byte)ActionBits.eChangePlayer;
            }
            if ((Game.CurrentPadState[padIndex].Buttons.A == ButtonState.Pressed)
                && (Game.LastPadState[padIndex].Buttons.A == ButtonState.Released))
            {
                Actions |= (byte)ActionBits.eNumptyButton;
            }
        }
        /// <summary>
        /// Turns the facing toward Dir by at most TurnRate radians per 60 Hz frame and keeps the
        /// position. Angles use the same Atan2 − π/2 convention as the rest of the class.
        /// </summary>
        private void TurnToFace(Vector3 Dir, float TurnRate)
        {
            float curAngle = (float)Math.Atan2(mLocation.Up.Y, mLocation.Up.X) - MathHelper.PiOver2;
            float newAngle = curAngle;

            // scale the turn rate to the frame time
            float frameScale = (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds / 16.6666f;
            // The frame scale is clamped to 0.05..4; a 33 ms frame doubles the step, so 0.1
            // becomes about 0.2 radians.
            if (frameScale < 0.05f)
            {
                frameScale = 0.05f;
            }
            if (frameScale > 4)
            {
                frameScale = 4;
            }
            TurnRate *= frameScale;

            float targetAngle = (float)Math.Atan2(Dir.Y, Dir.X) - MathHelper.PiOver2;
            float angleDiff = Math.Abs(targetAngle - curAngle);
            // Wrap-around is only considered when the difference exceeds 45°; then 2π is added or
            // subtracted if that shortens the turn. Current 170° and target −170° becomes a target
            // of 190°, a 20° turn.
            if (angleDiff > MathHelper.PiOver4)
            {
                // turn the short way round
                if (targetAngle < curAngle)
                {
                    if (Math.Abs(targetAngle + MathHelper.TwoPi - curAngle) < angleDiff)
                    {
                        targetAngle += MathHelper.TwoPi;
                        angleDiff = Math.Abs(targetAngle - curAngle);
                    }
                }
                else if (Math.Abs(targetAngle - MathHelper.TwoPi - curAngle) < angleDiff)
                {
                    targetAngle -= MathHelper.TwoPi;
                    angleDiff = Math.Abs(targetAngle - curAngle);
                }
            }

            // Snaps to the target when within one step, otherwise steps toward it.
            if (angleDiff < TurnRate)
            {
                newAngle = targetAngle;
            }
            else if (targetAngle - curAngle < 0)
            {
                newAngle = curAngle - TurnRate;
            }
            else
            {
                newAngle = curAngle + TurnRate;
            }

            Vector3 pos = mLocation.Translation;
            // CreateRotationZ carries no translation, so the saved position is put back.
            mLocation = Matrix.CreateRotationZ(newAngle);
            mLocation.Translation = pos;
        }
        /// <summary>
        /// Throw-in for the team's taker. Before the ball is held, the taker runs to it and picks
        /// it up within about 0.71 (0.5 squared). While holding, it may walk only along the
        /// touchline, faces inward or toward its aim, and throws through KickBall (human) or
        /// KickBallAI (AI). Walking too far from the spot is a foul throw, which hands the throw to
        /// the other side.
        /// </summary>
        private void UpdateThrowInTaker()
        {
            if (Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld)
            {
                // run to the ball
                Vector3 toBall = Game.GameMan.MatchBall.mPos - GetPos();
                toBall.Z = 0;
                float dist = toBall.Length();
                mKickVec = Vector2.Zero;
                if (dist > 0.05f)
                {
                    mMoveVec.X = toBall.X;
                    mMoveVec.Y = toBall.Y;
                    mMoveVec.Normalize();
                    TurnToFace(toBall, 0.1f);
                }
                else
                {
                    mMoveVec = Vector2.Zero;
                }
                if (float.IsNaN(mMoveVec.X))
                {
                    throw new System.InvalidProgramException("Nan in throw in taker");
                }
            }
            else
            {
                // UpdateVelocityFromMoveVec still accelerates in this state, but mMoveVec.X is
                // zeroed below, so the taker moves only along Y.
                mState = PlayerState.eThrowingBallIn;
                Vector3 faceDir = new Vector3(mMoveVec, 0);
                // An AI taker faces its best pass target, or the opposition's mOurGoal when there
                // is none, and sets a half-length kick vector once facing within about 26° (dot
                // 0.9); that vector triggers the throw below.
                if (mPlayerControlled == -1)
                {
                    mMoveVec.Y = 0;
                    Player PassTarget = null;
                    FindBestPassTarget(ref PassTarget);
                    if (PassTarget != null)
                    {
                        faceDir = PassTarget.GetPos() - GetPos();
                        faceDir.Normalize();
                        if (Vector3.Dot(mLocation.Up, faceDir) > 0.9f)
                        {
                            mKickVec.X = faceDir.X * 0.5f;
                            mKickVec.Y = faceDir.Y * 0.5f;
                        }
                    }
                    else
                    {
                        faceDir = mOpposition.mOurGoal - GetPos();
                        faceDir.Normalize();
                        if (Vector3.Dot(mLocation.Up, faceDir) > 0.9f)
                        {
                            mKickVec.X = faceDir.X * 0.5f;
                            mKickVec.Y = faceDir.Y * 0.5f;
                        }
                    }
                }
                else if (mMoveVec.LengthSquared() > 0.1f)
                {
                    // don't face off the pitch
                    if (GetPos().X < 5)
                    {
                        // Near the X = 0 touchline the taker may not face toward negative X, and
                        // elsewhere not toward positive X, so it does not face off the pitch.
                        if (faceDir.X < 0)
                        {
                            faceDir.X = 0;
                        }
                    }
                    else if (faceDir.X > 0)
                    {
                        faceDir.X = 0;
                    }
                    faceDir.Normalize();
                }
                else if (GetPos().X < 5)
                {
                    // Without input the taker faces straight across the pitch from whichever
                    // touchline it is on.
                    faceDir.X = 1;
                    faceDir.Y = 0;
                }
                else
                {
                    faceDir.X = -1;
                    faceDir.Y = 0;
                }
                TurnToFace(faceDir, 0.1f);
                if (float.IsNaN(mMoveVec.X))
                {
                    throw new System.InvalidProgramException("Nan in throw in taker 2");
                }
                mMoveVec.X = 0;

                // walked too far with the ball -- foul throw
                if ((GetPos() - Game.GameMan.mSetPiecePosn).LengthSquared() > 49 * (2 - Game.GameMan.mOfficials.mRefSeverity))
                {
                    // Foul throw beyond 7·√(2 − mRefSeverity) from the spot: severity 1 allows 7
                    // and severity 0.5 about 8.6. The whistle sounds, the throw passes to the
                    // other side, and the ball returns to the spot.
                    mState = PlayerState.eNormal;
                    if (Game.AudioEnabled)
                    {
                        KickCue = Game.GameSoundBank.GetCue("Whistle");
                        KickCue.Apply3D(Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                        KickCue.Play();
                    }
                    if (Game.GameMan.GameState == GameManager.eGameState.HomeThrow)
                    {
                        Game.GameMan.GameState = GameManager.eGameState.AwayThrow;
                    }
                    else
                    {
                        Game.GameMan.GameState = GameManager.eGameState.HomeThrow;
                    }
                    Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                    Game.GameMan.MatchBall.mPos = Game.GameMan.mSetPiecePosn;
                    Game.GameMan.MatchBall.mPrevPos = Game.GameMan.MatchBall.mPos;
                    if (float.IsNaN(mMoveVec.X))
                    {
                        throw new System.InvalidProgramException("Nan in throw in taker3");
                    }
                    return;
                }
                // Keeps the taker from walking within 5 of either end line.
                if ((GetPos().Y < 5) && (mMoveVec.Y < 0))
                {
                    mMoveVec.Y = 0;
                }
                if ((GetPos().Y > Game.PitchRend.WorldDims.Y - 5) && (mMoveVec.Y > 0))
                {
                    mMoveVec.Y = 0;
                }
            }
            if (float.IsNaN(mMoveVec.X))
            {
                throw new System.InvalidProgramException("Nan in throw in taker4");
            }
            UpdateVelocityFromMoveVec();
            ApplyFriction();
            ApplyVelocity();

            Vector3 diff = Game.GameMan.MatchBall.mPos - mLocation.Translation;
            diff.Z = 0;
            float distSqrd = diff.LengthSquared();
            if ((Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld)
                && (distSqrd < 0.5f)
                && IsOurSetPiece())
            {
                // The ball is picked up only in the throw state itself, not after it has been
                // thrown.
                if ((Game.GameMan.GameState == GameManager.eGameState.HomeThrow)
                    || (Game.GameMan.GameState == GameManager.eGameState.AwayThrow))
                {
                    // pick it up
                    Game.GameMan.MatchBall.mPos = mLocation.Translation;
                    Game.GameMan.MatchBall.mPos.Z = Info.mHeight + 0.5f;
                    Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
                    Game.GameMan.MatchBall.mPrevPos = Game.GameMan.MatchBall.mPos;
                }
            }
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld)
            {
                // A human throws when the aim passes about 0.95 (0.9 squared) or stops growing, as
                // in KickBall; otherwise the ball stays in the hands.
                if (mKickVec.LengthSquared() > (0.25f * 0.25f))
                {
                    if (mPlayerControlled != -1)
                    {
                        if ((mKickVec.LengthSquared() > 0.9f)
                            || (mKickVec.LengthSquared() <= mLastKickVec.LengthSquared()))
                        {
                            mState = PlayerState.eNormal;
                            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                            KickBall();
                            if (mHome)
                            {
                                // Overrides the InPlay state that the kick's CheckForStateChange
                                // set, marking the throw as taken.
                                Game.GameMan.GameState = GameManager.eGameState.HomeThrowThrown;
                            }
                            else
                            {
                                Game.GameMan.GameState = GameManager.eGameState.AwayThrowThrown;
                            }
                        }
                        else
                        {
                            Game.GameMan.MatchBall.mPos = mLocation.Translation;
                            Game.GameMan.MatchBall.mPos.Z = Info.mHeight + 0.5f;
                            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
                            Game.GameMan.MatchBall.mPrevPos = Game.GameMan.MatchBall.mPos;
                        }
                    }
                    else
                    {
                        // An AI throws as soon as its kick vector is set; KickBallAI sends the
                        // throw through AISetPiece and KickSetPiece.
                        mState = PlayerState.eNormal;
                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
                        KickBallAI();
                        if (mHome)
                        {
                            Game.GameMan.GameState = GameManager.eGameState.HomeThrowThrown;
                        }
                        else
                        {
                            Game.GameMan.GameState = GameManager.eGameState.AwayThrowThrown;
                        }
                    }
                }
                else
                {
                    // The held ball sits 0.5 above the head and moves with the taker.
                    Game.GameMan.MatchBall.mPos = mLocation.Translation;
                    Game.GameMan.MatchBall.mPos.Z = Info.mHeight + 0.5f;
                    Game.GameMan.MatchBall.mPrevPos = Game.GameMan.MatchBall.mPos;
                    Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
                }
            }
            if (float.IsNaN(mMoveVec.X))
            {
                throw new System.InvalidProgramException("Nan in throw in taker 5");
            }
            SetAnimFromVel();
        }
        /// <summary>
        /// Integrates ground position only.
        /// </summary>
        private void ApplyVelocity()
        {
            mLocation.M41 += mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            mLocation.M42 += mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
        }
        /// <summary>
        /// The same per-millisecond friction loop that UpdateRef and UpdateAIControlled write
        /// inline.
        /// </summary>
        private void ApplyFriction()
        {
            int i = 0;
            while (i < Math.Max(1, (int)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds))
            {
                mVel.X *= Player.FrictionValue;
                mVel.Y *= Player.FrictionValue;
                i++;
            }
        }
        /// <summary>
        /// Per-frame update for a human-controlled player. It reads input, starts slides or
        /// headers, handles kick-off and throw-in duty, runs keeper logic, and pushes the player
        /// back if encroaching. It walks a set-piece taker to its spot and auto-runs a newly
        /// selected or idle player toward the ball. Then it moves and turns, and decides whether
        /// the ball is kicked, dribbled, headed or bounced.
        /// </summary>
        private void UpdatePlayerControlled()
        {
            // Time since this player was last AI-driven; UpdateAIControlled resets it.
            mPlayerControlledTime += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            ReadController();
            if (((Actions & (int)ActionBits.eAction) > 0) && (mState == PlayerState.eNormal))
            {
                ShouldIHead();
            }

            if ((Game.GameMan.GameState == GameManager.eGameState.HomeKickOff)
                || (Game.GameMan.GameState == GameManager.eGameState.AwayKickOff))
            {
                // Only an allowed taker's press counts, and it just sets the team flag.
                if (Game.GameMan.mOfficials.CanITakeSetPiece(this) && (CheckForValidSetPieceTaking() != 0))
                {
                    if (((Actions & (int)ActionBits.eAction) > 0)
                        || ((Actions & (int)ActionBits.eNumptyButton) > 0))
                    {
                        if (!mOurTeam.TakeTheKickOff)
                        {
                            mOurTeam.TakeTheKickOff = true;
                        }
                    }
                }
            }

            if (IsOurSetPiece())
            {
                if ((Game.GameMan.GameState == GameManager.eGameState.HomeThrow)
                    || (Game.GameMan.GameState == GameManager.eGameState.AwayThrow))
                {
                    if (mPlayerControlled == mOurTeam.SetPieceController)
                    {
                        UpdateThrowInTaker();
                        return;
                    }
                }
            }

            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                UpdateGoalKeeper();
            }

            // Runs for any player on the controller credited with the last kick, not only the
            // player who kicked.
            if ((Game.GameMan.MatchBall.LastTouchedBy != null)
                && (mPlayerControlled == Game.GameMan.MatchBall.LastKickedByControllerIndex))
            {
                Game.GameMan.MatchBall.UpdateAfterTouch(this);
            }

            // Encroaching players get a push-back mMoveVec that replaces the stick input read
            // above; the return value is ignored.
            CheckForLegalSetPiecePosition();

            Vector3 PersonPos = mLocation.Translation;
            Vector3 r = Game.GameMan.MatchBall.mPos - PersonPos;

            // The set-piece taker walks to mTargetPos, which UpdateSetPieceTaking keeps 2 behind
            // the ball.
            if ((mPlayerControlled == mOurTeam.SetPieceController) && IsOurSetPiece() && IsACameraSetPiece())
            {
                // walk up to the set piece position
                Vector3 diff = mTargetPos - PersonPos;
                float dist = diff.Length();
                if (dist > 0.05f)
                {
                    mMoveVec.X = diff.X;
                    mMoveVec.Y = diff.Y;
                    mMoveVec.Normalize();
                }
                else
                {
                    mMoveVec = Vector2.Zero;
                }
            }

            // The stick's own direction and length are saved before auto-run may redirect
            // mMoveVec.
            Vector2 origMoveDir = mMoveVec;
            float origMoveMag = mMoveVec.Length();
            origMoveDir.Normalize();

            if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
            {
                bool hasInput = false;
                if (mMoveVec.LengthSquared() > 0.25f)
                {
                    hasInput = true;
                }
                // The auto-run window after selection is 1.5 s on easy and 0.5 s otherwise. Input
                // counts as present above 0.5, or after 3 s of control, so an idle player
                // auto-runs for up to 3 s.
                float autoRunTime = 1.5f;
                if (Game.GameMan.DifficultyLevel != Settings.Difficulty.eEasy)
                {
                    autoRunTime = 0.5f;
                }
                bool teammateCloser = false;
                // With several humans on the team, there is no auto-run if a teammate on another
                // controller is closer in time to the ball.
                if (mOurTeam.NumHumanPlayers > 1)
                {
                    float myTime = mTimeToBall;
                    foreach (Player p in mOurTeam.mPlayers)
                    {
                        if ((p.mPlayerControlled != -1) && (p != this) && (p.mTimeToBall < myTime))
                        {
                            teammateCloser = true;
                        }
                    }
                }
                if (mPlayerControlledTime > 3)
                {
                    hasInput = true;
                }

                // newly selected player runs towards the ball by himself for a while
                if ((mPlayerControlledTime < autoRunTime || !hasInput) && !teammateCloser)
                {
                    // The player who last kicked or touched the ball and is nearest to it keeps
                    // the stick, instead of being steered to the intercept.
                    if (((Game.GameMan.MatchBall.LastKickedBy != this) && (Game.GameMan.MatchBall.LastTouchedBy != this))
                        || (this != mOurTeam.NearestPlayer))
                    {
                        Vector3 toInt = mIntersectPos - PersonPos;
                        float distToInt = toInt.Length();
                        if (distToInt > 0.05f)
                        {
                            mMoveVec.X = toInt.X;
                            mMoveVec.Y = toInt.Y;
                            mMoveVec.Normalize();
                            // Auto-run with input present gets the same sprint scaling a stick
                            // would have.
                            if (hasInput)
                            {
                                if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
                                {
                                    mMoveVec *= SprintBoostMultiplier * 0.9f;
                                }
                                else
                                {
                                    mMoveVec *= SprintBoostMultiplier * 0.8f;
                                }
                            }
                        }
                    }
                }
            }

            // Same order as the AI path: acceleration, then friction, then position.
            UpdateVelocityFromMoveVec();
            ApplyFriction();
            ApplyVelocity();
            PersonPos = mLocation.Translation;

            // A sliding player faces its slide. The matrix rebuild drops the position, which is
            // restored from PersonPos below.
            if (mState == PlayerState.eSlideTackling)
            {
                float angle = (float)Math.Atan2(mVel.Y, mVel.X) - MathHelper.PiOver2;
                mLocation = Matrix.CreateRotationZ(angle);
            }
            else if ((mState != PlayerState.eDecked)
                && (mState != PlayerState.eKeeperRecovery)
                && (mState != PlayerState.eSlideRecover)
                && (mState != PlayerState.eKeeperHoldingBall))
            {
                if (mState == PlayerState.eHeading)
                {
                    if (mAnimationPlayer.CurrentClip != Game.PlayerRend.HeaderData.AnimationClips["Default Take"]
                        && mAnimationPlayer.CurrentClip != Game.PlayerRend.OverHeadKickData.AnimationClips["Default Take"])
                    {
                        Vector3 toint = mIntersectPos - GetPos();
                        if (toint.Length() < 2)
                        {
                            TurnToFace(r, 0.03f);
                        }
                        else
                        {
                            toint.Normalize();
                            TurnToFace(toint, 0.05f);
                        }
                    }
                }
                else if (mMoveVec.LengthSquared() > 0.01f)
                {
                    Vector3 faceto = new Vector3(mMoveVec, 0);
                    TurnToFace(faceto, 0.1f);
                }
                else if ((Game.GameCamera.mMode == Camera.CameraMode.SetPiece) && IsOurSetPiece())
                {
                    Vector3 faceto = Game.GameMan.mSetPiecePosn - GetPos();
                    TurnToFace(faceto, 0.1f);
                }
            }
            mLocation.M41 = PersonPos.X;
            mLocation.M42 = PersonPos.Y;

            r = Game.GameMan.MatchBall.mPos - GetPos();
            float distToBall = r.Length();
            // With sprint-scaled input, the stick's direction is put back at the new length, so
            // the touch tests below use where the human is pushing rather than the auto-run
            // direction.
            if (origMoveMag > 1)
            {
                float newMag = mMoveVec.Length();
                mMoveVec = origMoveDir * newMag;
            }

            // Any kick input within 0.6 of the ball kicks it, or only deflects it for a player who
            // is down or recovering.
            if ((mKickVec.LengthSquared() > (0.1f * 0.1f)) && (distToBall < 0.6f))
            {
                if ((mState == PlayerState.eDecked) || (mState == PlayerState.eSlideRecover))
                {
                    BounceOffPlayer();
                }
                else
                {
                    KickBall();
                }
            }
            else if (distToBall < 0.6f)
            {
                // FilledHighFrac rises from 0 at 0.6 from the ball to 1 at contact; Update clears
                // UseFilledHigh each frame.
                UseFilledHigh = true;
                FilledHighFrac = 1 - distToBall / 0.6f;
                Vector3 moveDir = new Vector3(mMoveVec.X, mMoveVec.Y, 0);
                moveDir.Normalize();
                // Running with the ball: moving more than about 66° away from it (dot 0.4) plays
                // it at once. Otherwise the player looks one frame ahead and touches the ball only
                // if it would end up beyond 0.6 or outside that cone, so the ball stays close
                // until it is about to be lost.
                if (mMoveVec.LengthSquared() > 0.25)
                {
                    r.Z = 0;
                    r.Normalize();
                    float dot = Vector3.Dot(moveDir, r);
                    if (dot < 0.4f)
                    {
                        if ((mState == PlayerState.eDecked) || (mState == PlayerState.eSlideRecover))
                        {
                            BounceOffPlayer();
                        }
                        else
                        {
                            KickBall();
                        }
                    }
                    else
                    {
                        // will we still be on the ball next frame?
                        Vector3 nextPos = GetPos() + mVel * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                        Vector3 nextBallPos = Game.GameMan.MatchBall.mPos + Game.GameMan.MatchBall.mVel * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                        Vector3 nextDiff = nextBallPos - nextPos;
                        nextDiff.Z = 0;
                        float nextDist = nextDiff.Length();
                        nextDiff.Normalize();
                        if ((nextDist > 0.6f) || (Vector3.Dot(moveDir, nextDiff) < 0.4f))
                        {
                            if ((mState == PlayerState.eDecked) || (mState == PlayerState.eSlideRecover))
                            {
                                BounceOffPlayer();
                            }
                            else
                            {
                                KickBall();
                            }
                        }
                    }
                }
            }
            else
            {
                r = Game.GameMan.MatchBall.mPos - GetPos();
                r.Z = 0;
                float flatDist = r.Length();
                // Header reach: within 0.45 of a point 0.25 above the head.
                if (mState == PlayerState.eHeading)
                {
                    Vector3 headPos = GetPos();
                    headPos.Z += Info.mHeight + 0.25f;
                    r = Game.GameMan.MatchBall.mPos - headPos;
                    flatDist = r.Length();
                    if (flatDist < 0.45f)
                    {
                        if ((Game.GameMan.MatchBall.LastKickedBy != null)
                            && (Game.GameMan.MatchBall.LastKickedBy != this)
                            && (Game.GameMan.MatchBall.LastKickedBy.mOurTeam == mOurTeam)
                            && (Game.GameMan.MatchBall.LastTouchedBy != null)
                            && (Game.GameMan.MatchBall.LastTouchedBy != this)
                            && (Game.GameMan.MatchBall.LastTouchedBy.mOurTeam == mOurTeam)
                            && (Game.GameMan.MatchBall.LastTouchedBy.mRole != Formation.ePlayerRoles.Referee))
                        {
                            mOurTeam.NumPassesCompleted++;
                        }
                        KickBall();
                    }
                }
                else if ((flatDist < 0.3f) && (Game.GameMan.MatchBall.mPos.Z < Info.mHeight + 0.2f))
                {
                    // Body touch: within 0.3 flat, with the ball below head height plus 0.2.
                    if ((Game.GameMan.MatchBall.LastKickedBy != null)
                        && (Game.GameMan.MatchBall.LastKickedBy != this)
                        && (Game.GameMan.MatchBall.LastKickedBy.mOurTeam == mOurTeam)
                        && (Game.GameMan.MatchBall.LastTouchedBy != null)
                        && (Game.GameMan.MatchBall.LastTouchedBy != this)
                        && (Game.GameMan.MatchBall.LastTouchedBy.mOurTeam == mOurTeam)
                        && (Game.GameMan.MatchBall.LastTouchedBy.mRole != Formation.ePlayerRoles.Referee))
                    {
                        mOurTeam.NumPassesCompleted++;
                    }
                    BounceOffPlayer();
                }
            }
            SetAnimFromVel();
        }
        /// <summary>
        /// Drawing goes through the shared player renderer.
        /// </summary>
        public void Render()
        {
            Game.PlayerRend.Render(this);
        }
        /// <summary>
        /// Tuning constants: speeds are in pitch units per second and times in seconds, since they
        /// are combined with TotalSeconds.
        /// </summary>
        private static float KeeperDiveSpeed = 12;
        private static float KeeperDiveTime = 0.4f;
        private static float KeeperRecoveryTime = 0.7f;
        private static float HeadingSpeed = 10;
        private static float SlideTackleSpeed = 12;
        private static float SlideRecoveryTime = 0.4f;
        public static float HeadingRecoveryTime = 0.01f;
        public static float SlideTackleTime = 0.35f;
        public static float HeaderTime = 1.35f;
        public static float DeckedRecoverTime = 2.0f;
        /// <summary>
        /// SpeedMultiplier scales acceleration in UpdateVelocityFromMoveVec; SprintBoostMultiplier
        /// scales stick and keyboard movement.
        /// </summary>
        private static float SpeedMultiplier = 50;
        private static float SprintBoostMultiplier = 1.5f;
        /// <summary>
        /// Applied once per millisecond: about 0.88 per 16 ms frame, and about 0.0003 of the speed
        /// left after a second without acceleration.
        /// </summary>
        private static float FrictionValue = 0.992f;

        /// <summary>
        /// Extra factor multiplied into every clip step in Update.
        /// </summary>
        private float g_AnimSpeedMod = 1.0f;
        public float NoSlideForTime = 0;
        public AnimationPlayer mAnimationPlayer;
        public PlayerState mState;
        /// <summary>
        /// One timer in seconds, shared by whichever timed state is active: dive, recovery, slide,
        /// heading or knock-down.
        /// </summary>
        public double mStateChangeTimer;
        /// <summary>
        /// Seconds left before a keeper releases a caught ball.
        /// </summary>
        public double mHoldBallTimer;
        public sPlayerInfo Info = new sPlayerInfo(0, 1.5f, null);
        public bool mHasBeenSubbed = false;
        public int mRedCard = 0;
        public bool mOnAYellow = false;
        /// <summary>
        /// Set only while a controlled player is within 0.6 of the ball.
        /// </summary>
        public bool UseFilledHigh = false;
        public float FilledHighFrac = 0;

        public bool mStartedRunUp = false;
        /// <summary>
        /// A rotation about Z plus a translation; the Up row is the facing, and M41 and M42 are the
        /// position.
        /// </summary>
        public Matrix mLocation = Matrix.Identity;
        /// <summary>
        /// Render-only offset used in network games, decayed each frame in Update.
        /// </summary>
        public Vector3 mNetworkSmoothVector = new Vector3(0, 0, 0);
        public Team mOurTeam;
        public Team mOpposition;
        public Formation.ePlayerRoles mRole;
        public Vector4 mBasePos;
        public Vector3 mLineUpPos;
        public Vector3 mPosOffset;
        public Vector3 mVel;
        /// <summary>
        /// Where the player steers; AI steering, the set-piece walk and encroachment pushes all aim
        /// at it.
        /// </summary>
        public Vector3 mTargetPos;
        /// <summary>
        /// Ball meeting point from FindTimeToIntercept; a Z above 1 makes the action button start a
        /// header.
        /// </summary>
        public Vector3 mIntersectPos;
        public float mBumpedTimer = 0;

        /// <summary>
        /// Movement request, normally up to unit length, or up to 1.35 when sprint-scaled.
        /// </summary>
        public Vector2 mMoveVec;
        /// <summary>
        /// Kick aim: its direction is the aim, and its length sets the strength and decides when a
        /// kick fires.
        /// </summary>
        public Vector2 mKickVec;
        public Vector2 mLastKickVec;
        /// <summary>
        /// Bits from ActionBits, holding only presses that are new this frame.
        /// </summary>
        public byte Actions;

        /// <summary>
        /// Ring length: at one sample per millisecond this holds 20 ms of keyboard history.
        /// </summary>
        private static int numStoredDirs = 20;
        public bool mHome = false;
        public bool mShootingUp = false;
        public float mAnimSpeed = 1.0f;
        public float mPlayerControlledTime = 0;
        /// <summary>
        /// −1 for AI; otherwise a controller or network gamer index.
        /// </summary>
        public int mPlayerControlled = -1;
        public enum ActionBits
        {
            eAction = 1,
            eChangePlayer = 2,
            eNumptyButton = 4
        }
        private Vector2[] KeyboardKickDirs = new Vector2[numStoredDirs];
        /// <summary>
        /// The next slot of KeyboardKickDirs to write.
        /// </summary>
        private int CurKickIndex = 0;
        public AudioEmitter mAudioEmitter = new AudioEmitter();
        public Texture2D mShirtNumTex;
        public Texture2D mNameTex;
        public Cue KickCue;
        /// <summary>
        /// Estimated seconds to reach the ball, refreshed by CalcTimeToBall.
        /// </summary>
        public float mTimeToBall = 1;
        /// <summary>
        /// Timed states count mStateChangeTimer down in UpdateVelocityFromMoveVec or
        /// UpdateGoalKeeper before moving on to a recovery state or eNormal.
        /// </summary>
        public enum PlayerState
        {
            eNormal = 0,
            eKeeperDiving,
            eKeeperRecovery,

            eKeeperHoldingBall,
            eHeading,
            eSlideTackling,
            eSlideRecover,
            eHeadingRecover,
            eDecked,
            eThrowingBallIn,
            eRedCarded,
            eRefGivingCard,
            eSubWaitingForPlayer
        }
        #region Render Extra setup
        // need to slightly alter player render + extra render for "smoothing" during network play
        public void PrepareForRender()
        {
            // Shifts the matrix by the smoothing offset for drawing. PostRenderRestor must run
            // after drawing and before Update decays the offset; otherwise the restore does not
            // match the shift.
            if (Game.GameMan.NetworkGame)
            {
                mLocation.M41 += mNetworkSmoothVector.X;
                mLocation.M42 += mNetworkSmoothVector.Y;
                mLocation.M43 += mNetworkSmoothVector.Z;
            }
        }
        /// <summary>
        /// Undoes PrepareForRender by subtracting the same offset.
        /// </summary>
        public void PostRenderRestor()
        {
            if (Game.GameMan.NetworkGame)
            {
                mLocation.M41 -= mNetworkSmoothVector.X;
                mLocation.M42 -= mNetworkSmoothVector.Y;
                mLocation.M43 -= mNetworkSmoothVector.Z;
            }
        }
        #endregion
    }
}
