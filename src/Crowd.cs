/*
 * Plays crowd sound from four positional sources around the pitch, each marked as home or away
 * support. Init must run first, because it builds the four points at fixed offsets just outside
 * the pitch edges, sized from Game.PitchRend.WorldDims. ReSet then moves the points onto the stand
 * transforms and sets their home flags from the home team's stand definitions. Update, called
 * repeatedly, restarts each point's ambient loop whenever it has stopped. The match-event methods
 * compare each point's home flag with the side passed in and play a one-shot cue placed in 3D
 * relative to the shared listener; they return at once when Game.AudioEnabled is false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Fitba
{
    public class Crowd
    {
        /// <summary>
        /// One positional sound source: a pitch-side location, the AudioEmitter that carries it
        /// into Apply3D, a side flag, and the cues currently attached to it.
        /// </summary>
        class CrowdPoint
        {
            public CrowdPoint(Vector3 Loc, bool home)
            {
                mHome = home;
                mLocation = Loc;
                // The ambient cue is only fetched here, not played, so that Update finds a
                // non-null cue to test with IsPlaying on its first call.
                mAmbientCue = Game.GameSoundBank.GetCue("CrowdAmbient");

                mAudioLoc = new AudioEmitter();
                mAudioLoc.Position = Loc;
            }

            public bool mHome;
            public Vector3 mLocation;
            public AudioEmitter mAudioLoc;
            /// <summary>
            /// mAmbientCue is the background loop kept alive by Update; mSpotCue is overwritten by
            /// each one-shot reaction; mCelebCue is set only by GoalScored and RedCard and is what
            /// IsCelebrating reads.
            /// </summary>
            public Cue mAmbientCue, mSpotCue, mCelebCue;
        }

        /// <summary>
        /// Every loop below hard-codes four entries, and ReSet pairs index i with StandVals[i] and
        /// StandDefs[i], so all three must stay the same length.
        /// </summary>
        CrowdPoint[] mCrowdPoints = new CrowdPoint[4];

        public void Init()
        {
            // Default layout, e.g. with WorldDims (100, 60): point 0 at (50, -2, 0), point 1 at
            // (50, 62, 0), point 2 at (-2, 30, 0), point 3 at (102, 30, 0); only point 1 starts as
            // away support.
            mCrowdPoints[0] = new CrowdPoint(new Vector3(0.5f * Game.PitchRend.WorldDims.X, -2.0f, 0.0f), true);
            mCrowdPoints[1] = new CrowdPoint(new Vector3(0.5f * Game.PitchRend.WorldDims.X, Game.PitchRend.WorldDims.Y + 2.0f, 0.0f), false);
            mCrowdPoints[2] = new CrowdPoint(new Vector3(-2.0f, Game.PitchRend.WorldDims.Y * 0.5f, 0.0f), true);
            mCrowdPoints[3] = new CrowdPoint(new Vector3(2.0f + Game.PitchRend.WorldDims.X, Game.PitchRend.WorldDims.Y * 0.5f, 0.0f), true);

        }

        public void ReSet()
        {
            PitchRenderer.StandDefinition[] sd = Game.GameMan.HomeTeam.TeamDefinition.StandDefs;

            for (int i = 0; i < 4; ++i)
            {
                // The emitter is given the same position because Apply3D reads the emitter, not
                // mLocation.
                mCrowdPoints[i].mLocation = Game.PitchRend.StandVals[i].LocMat.Translation;
                mCrowdPoints[i].mAudioLoc.Position = mCrowdPoints[i].mLocation;
                // Sides follow the home team's stand layout: a stand marked AwayStand becomes a
                // non-home point.
                mCrowdPoints[i].mHome = !sd[i].AwayStand;
            }
        }

        public void Update()
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // A cue that is still playing is left alone, so loops never stack. A stopped one
                // is replaced with a freshly fetched cue rather than played again.
                if (!mCrowdPoints[i].mAmbientCue.IsPlaying)
                {
                    // The cue depends on whether the current menu screen is hidden: "CrowdAmbient"
                    // when it is, "CrowdAmbientFE" when it is not.
                    if (Game.MenuMan.CurrentScreen.IsHidden)
                        mCrowdPoints[i].mAmbientCue = Game.GameSoundBank.GetCue("CrowdAmbient");
                    else
                        mCrowdPoints[i].mAmbientCue = Game.GameSoundBank.GetCue("CrowdAmbientFE");


                    // Apply3D comes before Play so the loop starts at the point's position
                    // relative to the shared listener.
                    mCrowdPoints[i].mAmbientCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mAmbientCue.Play();
                }
            }
        }

        public void PlayerDecked(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // Points on the same side as home get "CrowdOppFoul". The other points get
                // "CrowdGoodTackle", but only in the InPlay state and when the ball was last
                // kicked by a player whose side differs from home.
                if (mCrowdPoints[i].mHome == home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdOppFoul");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
                else if (Game.GameMan.GameState == GameManager.eGameState.InPlay && Game.GameMan.MatchBall.LastKickedBy != null
                    && Game.GameMan.MatchBall.LastKickedBy.mHome != home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdGoodTackle");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }

            }
        }

        /// <summary>
        /// Returns true only while a goal or red-card cue is playing at that point; mCelebCue stays
        /// null until one of those has fired. index must be 0 to 3.
        /// </summary>
        public bool IsCelebrating(int index)
        {
            if ((mCrowdPoints[index].mCelebCue != null) && mCrowdPoints[index].mCelebCue.IsPlaying)
                return true;

            return false;
        }

        public void GoalScored(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // Only points on the scoring side celebrate. Storing the cue in mCelebCue lets
                // IsCelebrating report it.
                if (mCrowdPoints[i].mHome == home)
                {
                    mCrowdPoints[i].mCelebCue = Game.GameSoundBank.GetCue("CrowdGoalCeleb");

                    mCrowdPoints[i].mCelebCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mCelebCue.Play();
                }
            }
        }

        public void SubMade(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // Substitution cues go only to points on the substituting side; SubGoingOff below
                // follows the same rule.
                if (mCrowdPoints[i].mHome == home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("OurSubMade");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
            }
        }

        public void SubGoingOff(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                if (mCrowdPoints[i].mHome == home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("OurSubRunningOff");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
            }
        }

        public void YellowCard(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // Card reactions come from the opposite side's points, not the carded side's.
                if (mCrowdPoints[i].mHome != home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("OppYellowCard");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
            }
        }

        public void RedCard(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                if (mCrowdPoints[i].mHome != home)
                {
                    // Stored in mCelebCue rather than mSpotCue, so IsCelebrating also returns true
                    // while an opponent's red card is being cheered.
                    mCrowdPoints[i].mCelebCue = Game.GameSoundBank.GetCue("OppRedCard");

                    mCrowdPoints[i].mCelebCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mCelebCue.Play();
                }
            }
        }

        public void StartOfGame()
        {
            if (!Game.AudioEnabled)
                return;

            // Every point plays the clap, whatever its side.
            for (int i = 0; i < 4; ++i)
            {
                mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdMinorClap");

                mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                mCrowdPoints[i].mSpotCue.Play();
            }
        }

        public void HitWoodwork(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // The woodwork reaction reuses the "ShotSaved" cue, played only at points on the
                // shooting side.
                if (mCrowdPoints[i].mHome == home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("ShotSaved");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
            }
        }

        public void NearMiss(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // Opposite-side points applaud a miss, while same-side points get "CloseShot";
                // NotSoNearMiss below follows the same split but uses "CrowdOooh".
                if (mCrowdPoints[i].mHome != home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdMinorClap");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
                else
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CloseShot");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }

            }
        }
        public void ShotSaved(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // The home argument is not read here; all four points play the same cue.
                mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("ShotSaved");

                mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                mCrowdPoints[i].mSpotCue.Play();
            }
        }

        public void BallHitRef()
        {
            if (!Game.AudioEnabled)
                return;

            // The reacting side is taken from the ball's last kicker, not from a parameter.
            bool ballHome = Game.GameMan.MatchBall.LastKickedBy.mHome;
            int index;
            // NextDouble returns a value in [0, 1), so the product stays below 3.99 and truncates
            // to 0–3. For example, 0.76 * 3.99 = 3.03 gives 3. Only that one point is tried, and
            // nothing plays if its side differs.
            index = (int)((float)(Game.GameMan.SetPieceRand.NextDouble()) * 3.99f);

            if (mCrowdPoints[index].mHome == ballHome)
            {
                mCrowdPoints[index].mSpotCue = Game.GameSoundBank.GetCue("HitRef");

                mCrowdPoints[index].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[index].mAudioLoc);
                mCrowdPoints[index].mSpotCue.Play();
            }

        }

        public void NotSoNearMiss(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                if (mCrowdPoints[i].mHome != home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdMinorClap");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
                else
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdOooh");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }

            }
        }
        public void GoalKick(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // Each opposite-side point independently has a 5% chance to chant. Because &&
                // short-circuits, SetPieceRand is drawn only for opposite-side points, which
                // changes how far the shared random sequence advances.
                if (mCrowdPoints[i].mHome != home && (float)(Game.GameMan.SetPieceRand.NextDouble()) < 0.05f)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("DodgyKeeperChant");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
            }
        }
        public void CallForTime(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                // Only points on the given side shout for time; CornerGiven below likewise plays
                // "CrowdComeOn" only on the given side.
                if (mCrowdPoints[i].mHome == home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("TimeUpShout");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
            }
        }
        public void CornerGiven(bool home)
        {
            if (!Game.AudioEnabled)
                return;

            for (int i = 0; i < 4; ++i)
            {
                if (mCrowdPoints[i].mHome == home)
                {
                    mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdComeOn");

                    mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    mCrowdPoints[i].mSpotCue.Play();
                }
            }
        }
    }
}
