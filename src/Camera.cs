using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Fitba
{
    public class Camera
    {
        Vector3 CloseOffsets = new Vector3(0, 15, 23.6f);   // This can be used to give the camera a unusual viewpoint which can be useful.
        Vector3 ZoomedOutOffsets = new Vector3(0, 19, 37);   // This can be used to give the camera a unusual viewpoint which can be useful.
        Vector3 SideOffsets = new Vector3(27f, 0, 27);   // This can be used to give the camera a unusual viewpoint which can be useful.

        Vector3 mCameraOffset = new Vector3();
        Vector3 mCameraUp = new Vector3();                  // Controls roll of camera

        public Vector3 mTarget;                         // The target the camera is looking at.
        public Vector3 mFreePos = new Vector3(0, 0, 3);
        public Vector3 mFreeDir = new Vector3(0, 1, 0);
        public Vector3 Vel;                             // The camera velocity.
        public Vector3 mPos;                             // The position of the camera.
        public Vector3 mUp;                              // The up vector for the camera.

        public enum CameraMode { Normal, SetPiece, Free };
        public CameraMode mMode;     // Specifies the camera mode.

        float OffsetFac = 1f;
        float CatchUp = 0.05f;

        public Camera()
        {
        }

        /// <summary>
        /// Mode 0 is Close and 1 is Zoomed Out. Any other value gives Side On, whose offset lies
        /// along X, so up becomes Z.
        /// </summary>
        public void SetCameraOffsets()
        {
            if(Game.GameSettings.CameraMode == 0) // Default
            {
                mCameraOffset = CloseOffsets;
                mCameraUp.X = 0;
                mCameraUp.Y = 1;
                mCameraUp.Z = 0;
            }
            else if(Game.GameSettings.CameraMode == 1)
            {
                mCameraOffset = ZoomedOutOffsets;
                mCameraUp.X = 0;
                mCameraUp.Y = 1;
                mCameraUp.Z = 0;
            }
            else
            {
                mCameraOffset = SideOffsets;
                mCameraUp.X = 0;
                mCameraUp.Y = 0;
                mCameraUp.Z = 1;
            }
        }

        /// <summary>
        /// The order must match the mode numbers used in SetCameraOffsets.
        /// </summary>
        string[] CameraNames = { "Close", "Zoomed Out", "Side On" };

        public string GetCameraName()
        {
            // An out-of-range stored mode is reset to Close and saved, so the lookup below stays
            // inside CameraNames.
            if (Game.GameSettings.CameraMode >= CameraNames.Length)
            {
                Game.GameSettings.CameraMode = 0;
                Game.GameSettings.Save();
            }
            return CameraNames[Game.GameSettings.CameraMode];
        }


        public void Init()
        {
            SetCameraOffsets();

            mTarget.X = 0.5f * Game.PitchRend.WorldDims.X; // What we look at (underneath the ball).
            mTarget.Y = 0.5f * Game.PitchRend.WorldDims.Y; // These two lines mean if the pitch changes size, we point at the middle
            mTarget.Z = 0.0f;

            mPos.X = mTarget.X - mCameraOffset.X; // Camera at same place in x as target (ball at kick off).
            mPos.Y = mTarget.Y - mCameraOffset.Y; // Position it behind the ball (using y).
            mPos.Z = mCameraOffset.Z; // And definitely higher than it.
        }

        public void SetCamera()
        {
            // Snaps straight onto the ball with no easing.
            mTarget = Game.GameMan.MatchBall.mPos;   // Camera focuses on ball always.
            mMode = CameraMode.Normal;
        }

        public void UpdateFreeFlyCamera()
        {
            mUp.X = 0;
            mUp.Y = 0;
            mUp.Z = 1;

            Vector3 vLeft = Vector3.Cross(mFreeDir, mUp);
            vLeft.Normalize();

            Vector3 vUp = Vector3.Cross(vLeft, mFreeDir);
            vUp.Normalize();

            Matrix Rotation = Matrix.Identity;

            // Input from every pad is summed. Only the right stick has a 0.2 dead zone.
            for (int i = 0; i < Game.CurrentPadState.Length; ++i)
            {
                mFreePos += Game.CurrentPadState[i].ThumbSticks.Left.Y * mFreeDir * 0.1f;
                if (Math.Abs(Game.CurrentPadState[i].ThumbSticks.Right.Y) > 0.2f)
                {
                    Rotation = Matrix.CreateFromAxisAngle(vLeft, -Game.CurrentPadState[i].ThumbSticks.Right.Y * 0.01f);
                    mFreeDir = Vector3.Transform(mFreeDir, Rotation);
                }

                if (Math.Abs(Game.CurrentPadState[i].ThumbSticks.Right.X) > 0.2f)
                {
                    Rotation = Matrix.CreateFromAxisAngle(vUp, -Game.CurrentPadState[i].ThumbSticks.Right.X * 0.01f);
                    mFreeDir = Vector3.Transform(mFreeDir, Rotation);
                }

                mFreePos += vLeft * Game.CurrentPadState[i].ThumbSticks.Left.X * 0.1f;
            }

            mPos = mFreePos;
            // The target is kept one unit ahead along mFreeDir.
            mTarget = mFreePos + mFreeDir;
        }


        public void UpdateSetPieceCamera()
        {
            // Zeroing Vel keeps any camera shake from carrying over into the set-piece view.
            Vel = Vector3.Zero;
            mTarget = Game.GameMan.MatchBall.mPos;
            // With the default set-piece velocity of (0, 75, 40), MoveDir comes out as (0, 1, 0).
            Vector3 MoveDir = Game.GameMan.MatchBall.mSetPieceVel;
            MoveDir.Z = 0;
            MoveDir.Normalize();

            mUp.X = 0;
            mUp.Y = 0;
            mUp.Z = 1;

            Vector3 vLeft = Vector3.Cross(MoveDir, mUp);

            mTarget.Z = 2;
            mPos = mTarget;
            mPos.X += MoveDir.X * -6;
            mPos.Y += MoveDir.Y * -6;
            mPos.Z = 3;

            // Camera and target move by the same sideways offset, so the viewing direction stays
            // along the kick.
            mPos += vLeft * OffsetFac;
            mTarget += vLeft * OffsetFac;

            // Leaving set-piece mode also hides the predicted kick path.
            if (!Game.GameMan.HomeTeam.mPlayers[0].IsACameraSetPiece())
            {
                Game.GameMan.MatchBall.mDisplaySetPieceMovement = false;
                Game.GameCamera.mMode = CameraMode.Normal;
            }
        }


        public void Update()
        {
            // No need to move camera if it's not visible.
            if (Game.MenuMan.CurrentScreen.IsHidden)
            {
                if (mMode == CameraMode.Free)
                {
                    UpdateFreeFlyCamera();
                    return;
                }
                else if (mMode == CameraMode.SetPiece)
                {
                    UpdateSetPieceCamera();
                    return;
                }

                mUp = mCameraUp;

                Vector3 vOld = mTarget;

                // Predicted positions are spaced 50 ms apart and slot 0 is already one step ahead,
                // so slot 5 aims the camera about 300 ms ahead of the ball.
                Vector3 vToLookAt = Game.GameMan.MatchBall.mPredictedPositions[5];

                if (Game.GameMan.IsSubstitutionBeingMade() && Game.GameMan.mPlayersRunningOff.Count > 0)
                {
                    vToLookAt = Game.GameMan.mPlayersRunningOff[0].GetRenderPos();
                }

                // A high ball lifts the target by only 30% of its height, so lofted balls don't
                // drag the view upward.
                vToLookAt.Z = vToLookAt.Z * 0.3f;

                // This comes after the height scaling, so the official's position is used at full
                // height and also overrides any substitution target.
                if (Game.GameMan.GameState == GameManager.eGameState.WaitingForCard)
                {
                    vToLookAt = Game.GameMan.mOfficials.mOfficials[0].GetPos();
                }

                // The larger the time step, the larger the catch up factor.

                // Work out how far we should jump along towards where the ball will be
                // in milliseconds - all numbers figured out by trial and error.

                float TPassed = (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds / 16.6666f;

                if (TPassed < 0.05f) TPassed = 0.05f; // prevent extreme steps and stops from freezing.
                if (TPassed > 4.0f) TPassed = 4.0f;

                // TPassed counts 60 Hz frames, so at 16.7 ms the target closes 5% of the gap per
                // update, and at the clamp of 4 it closes 20%.
                mTarget += TPassed * CatchUp * (vToLookAt - mTarget);

                Vector3 vDelta = (mTarget - vOld);

                Vel = Vector3.Divide(vDelta, (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds); // This can be used to jerk the camera around when the ball is kicked.
                // Camera height comes from the offset alone. Only the check below raises it with
                // the ball.
                mPos.X = mTarget.X - mCameraOffset.X; // Camera at same place in x as target (ball at kick off).
                mPos.Y = mTarget.Y - mCameraOffset.Y; // Position it behind the ball (using y).
                mPos.Z = mCameraOffset.Z; // And definitely higher than it.

                // Vertical constraint - if camera is too close to the ball, move it up.
                if (mPos.Z - mTarget.Z < 5)
                {
                    mPos.Z = mTarget.Z + 5;
                }
            }
        }
    }
}
