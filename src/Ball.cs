using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fitba
{
    public class Ball
    {
        public enum BallStates : int
        {
            BallStateNormal = 0,
            BallStateHeld = 1
        };
        public BallStates mState;

        public Vector3 mPos;
        public Vector3 mPrevPos;
        public Vector3 mPrevVel;
        public Vector3 mVel;
        public Matrix mRotMat;
        public Vector3 mAngVel;

        public float mSetPiecePowerFactor;
        public bool mDisplaySetPieceMovement;
        
        Texture2D ShadTex;
        Texture2D BallTex;

        public Player LastTouchedBy;
        public Player LastKickedBy;
        public double LastTouchedAtTime = 0;

        public Vector3 mNetworkSmoothVector = new Vector3(0, 0, 0);

        public Vector3 mSetPieceVel = new Vector3(0, 75, 40);
        public Vector3 mSetPieceAngVel = new Vector3(0, 0, 0.05f);

        public int LastKickedByControllerIndex = -1;

        public Model BallModel;
        IndexBuffer InstIndexBuffer;
        Cue BounceCue;

        public void Init()
        {
            ReSet();
        }

        public void LoadGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {
            if (loadAllContent)
            {
                ShadTex = ContentMan.Load<Texture2D>("Gfx/Ball/Ball");
                BallModel = ContentMan.Load<Model>("Gfx/Ball/Ball2");
                if (BallModel.Meshes.Count > 1)
                    throw new InvalidOperationException("Too many ball meshes");
                BasicEffect BallMat = (BasicEffect)BallModel.Meshes[0].MeshParts[0].Effect;
                BallTex = BallMat.Texture;

                Game.GameRenderer.CreateInstanceIndexBuffer(BallModel, ref InstIndexBuffer, mNumPredictedSPPositions);
            }
        }

        public Vector3[] mPredictedPositions = new Vector3[64];
        const int mNumPredictedSPPositions = 128;
        private float mInvPredictedPositionTimeStep = 1.0f / mPredictedPositionTimeStep;

        public void UpdatePredictedPositions()
        {
            Vector3 v = mVel;
            Vector3 p = mPos;
            Vector3 vnew = mVel;
            Vector3 av = mAngVel;
            Player Pkb = null;
            if (LastKickedByControllerIndex != -1)
            {                
                if (LastKickedBy.mHome)
                {
                    foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
                    {
                        if (P.mPlayerControlled == LastKickedByControllerIndex)
                        {
                            Pkb = P;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
                    {
                        if (P.mPlayerControlled == LastKickedByControllerIndex)
                        {
                            Pkb = P;
                            break;
                        }
                    }
                }
            }
            
            for (int i = 0; i < mPredictedPositions.Length; i++)
            {                
                UpdatePosition(ref p, ref vnew, ref av, mPredictedPositionTimeStep, false);
                if (Pkb != null)
                {
                    mVel = vnew;
                    UpdateAfterTouch(Pkb);
                    vnew = mVel;
                }
                mPredictedPositions[i] = p;
            }
            mVel = v;
        }

        public float GetTimeUntilBallIsBelowHeight(float height)
        {
            for (int i = 0; i < mPredictedPositions.Length; i++)
            {
                if (mPredictedPositions[i].Z < height)
                {
                    return i * mPredictedPositionTimeStep;
                }
            }
            return mPredictedPositions.Length * mPredictedPositionTimeStep;
        }

        public bool GetBallPosnAtTime(float timeinms, ref Vector3 BallPos)
        {
            if (timeinms<mPredictedPositionTimeStep*mPredictedPositions.Length)
            {
                int i = (int)(timeinms*mInvPredictedPositionTimeStep);
                if (i == 0)
                {
                    if (timeinms < mPredictedPositionTimeStep * 0.5f)
                    {
                        BallPos = mPos;
                        return true;
                    }
                    
                }
                BallPos = mPredictedPositions[i];
                return true;
            }
            else
            {
                BallPos = mPredictedPositions[mPredictedPositions.Length-1];
                return false;
            }
        }

        public Vector3[] mPredictedSetPiecePositions = new Vector3[mNumPredictedSPPositions];

        public void UpdatePredictedSetPiecePositions()
        {
            Vector3 v = mVel;
            Vector3 p = mPos;
            Vector3 vnew = mSetPieceVel;
            Vector3 av = mSetPieceAngVel;

            for (int i = 0; i < mPredictedSetPiecePositions.Length; i++)
            {                
                UpdatePosition(ref p, ref vnew, ref av, 30, false);
                mPredictedSetPiecePositions[i] = p;
            }
            mVel = v;
            p = mPos;
            vnew = mSetPieceVel+SetPieceVelRand;
            av = mSetPieceAngVel+SetPieceAngVelRand;

            for (int i = 0; i < mPredictedSetPiecePositionsVaried.Length; i++)
            {
                UpdatePosition(ref p, ref vnew, ref av, 30, false);
                mPredictedSetPiecePositionsVaried[i] = p;
            }
            mVel = v;
        }

        float g_AngVarFac = 0.4f;
        public Vector3 SetPieceVelRand = new Vector3();
        public Vector3 SetPieceAngVelRand = new Vector3();
        public Vector3[] mPredictedSetPiecePositionsVaried = new Vector3[mNumPredictedSPPositions];

        public void UpdateSetPieceRand()
        {
            float chance = 3.0e-3f;
            if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
            {
                chance *= 0.5f;
            }

            Player P = null;
            if (Game.GameMan.HomeTeam.NearestPlayer == null)
            {
                return;
            }

            if (Game.GameMan.HomeTeam.NearestPlayer.IsOurSetPiece())
            {
                foreach (Player P1 in Game.GameMan.HomeTeam.mPlayers)
                {
                    if (P1.mPlayerControlled == Game.GameMan.HomeTeam.SetPieceController)
                    {
                        P = P1;
                        break;
                    }
                }
            }
            else
            {
                foreach (Player P1 in Game.GameMan.AwayTeam.mPlayers)
                {
                    if (P1.mPlayerControlled == Game.GameMan.AwayTeam.SetPieceController)
                    {
                        P = P1;
                        break;
                    }
                }
            }

            if (P == null)
            {
                return;
            }

            float Force = mSetPiecePowerFactor*mSetPiecePowerFactor;
            float pfactor = 1.0f/P.Info.mControl;

            float MaxAngRad = (float)Math.PI*0.2f * Force* g_AngVarFac * pfactor;

            chance *= Force;

            for (int i = 0; i < Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds; i++)
            {
                if ((float)Game.GameMan.SetPieceRand.NextDouble() < chance)
                {
                    Matrix R = Matrix.CreateRotationZ(MaxAngRad * ((float)Game.GameMan.SetPieceRand.NextDouble()-0.5f));
                    Matrix R2 = Matrix.CreateRotationX(MaxAngRad * ((float)Game.GameMan.SetPieceRand.NextDouble()-0.5f));
                    Vector3 v2 =  Vector3.Transform(Game.GameMan.MatchBall.mSetPieceVel,R2);
                    v2 =  Vector3.Transform(v2, R);
                    SetPieceVelRand.X = (-mSetPieceVel.X + v2.X);
                    SetPieceVelRand.Y = (-mSetPieceVel.Y + v2.Y);
                    SetPieceVelRand.Z = (-mSetPieceVel.Z + v2.Z);
                }
            }
        }

        public void UpdateAfterTouch(Player P)
        {
            float KickSpeed = Game.GameMan.MatchBall.mVel.Length();

            float fac = (KickSpeed - 7) / 15.0f;
            foreach (Player P1 in P.mOurTeam.mPlayers)
            {
                if (P1.mState == Player.PlayerState.eHeading)
                    return;
            }
            if (fac < 0)
                return;
            if (fac > 1)
                fac = 1;

            float KickMag = P.mKickVec.Length();
            if (KickMag < 0.2f)
                return;

            fac *= (float)Math.Sqrt(P.Info.mControl) * 1.5f;

            Vector3 v1 = Vector3.Zero;
            Vector3 v2 = Game.GameMan.MatchBall.mVel;
            v2.Z = 0;
            v2.Normalize();
            v1.X = P.mKickVec.X;
            v1.Y = P.mKickVec.Y;
            v1.Normalize();

            Vector3 v3 = Vector3.Cross(v2,new Vector3(0,0,1));
            
            float cosangle =Vector3.Dot(v1,v2);
            Vector3 cr = Vector3.Cross(v1, v2);
            float etms = (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds/ 16.6666f;
            if (etms < 0.05f)
                etms = 0.05f;
            if (etms > 4.0f)
                etms = 4.0f;

            if (cosangle < -0.3f)
            {
                // add extra upward velocity.
                Game.GameMan.MatchBall.mVel.Z += KickSpeed*0.015f*KickMag*etms;
                

                if (cr.Z>0)
                {
                    Game.GameMan.MatchBall.mVel.X += KickSpeed * fac*0.015f*v3.X*-cosangle*etms;
                    Game.GameMan.MatchBall.mVel.Y += KickSpeed * fac*0.015f*v3.Y*-cosangle*etms;
                }
                else
                {
                    Game.GameMan.MatchBall.mVel.X += KickSpeed * fac*0.015f*v3.X*cosangle*etms;
                    Game.GameMan.MatchBall.mVel.Y += KickSpeed * fac*0.015f*v3.Y*cosangle*etms;
                }
            }
            else
            {
                Game.GameMan.MatchBall.mVel.X += KickSpeed * fac*0.015f*P.mKickVec.X*etms;
                Game.GameMan.MatchBall.mVel.Y += KickSpeed * fac*0.015f*P.mKickVec.Y*etms;
            }
            Game.GameMan.MatchBall.mVel.Normalize();
            Game.GameMan.MatchBall.mVel *= KickSpeed;
        }

        public void ReSet()
        {
            mPos.X = 0.5f * Game.PitchRend.WorldDims.X;
            mPos.Y = 0.5f * Game.PitchRend.WorldDims.Y;
            mPos.Z = 0;
            mVel = Vector3.Zero;
            
            LastKickedByControllerIndex = -1;
            mRotMat = Matrix.Identity;
            mDisplaySetPieceMovement = false;
            mState = BallStates.BallStateNormal;
        }

#if XBOX
        bool RenderInstanced = true;
#else
        bool RenderInstanced = false;
#endif

        private void RenderPredictedPositions(Vector3[] Posns, Color Col)
        {
            Matrix trans = Matrix.Identity;

            if (RenderInstanced)
            {
                Game.GameRenderer.BasicLitVFetch.Parameters["TintColor"].SetValue(Col.ToVector4());

                Game.GameRenderer.SetForInstancing(
                    BallTex, Game.GameRenderer.BasicLitVFetch,
                    BallModel.Meshes[0].MeshParts[0].NumVertices, InstIndexBuffer,
                    BallModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration,
                    BallModel.Meshes[0].MeshParts[0].PrimitiveCount,
                    BallModel.Meshes[0]);

                for (int i = 0; i < Posns.Length; i++)
                {
                    trans.M41 = Posns[i].X;
                    trans.M42 = Posns[i].Y;
                    trans.M43 = Posns[i].Z;
                    Game.GameRenderer.FastRenderInstance(ref trans, Game.GameRenderer.BasicLitVFetch);
                }

                Game.GameRenderer.KickFastInstances(Game.GameRenderer.BasicLitVFetch);

                Game.GameRenderer.BasicLitVFetch.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            }
            else
            {
                Effect TBASE = Game.GameRenderer.Basic;
                TBASE.Parameters["World"].SetValue(trans);
                TBASE.Parameters["TintColor"].SetValue(Col.ToVector4());

                foreach (ModelMesh M in BallModel.Meshes)
                {
                    for (int i = 0; i < Posns.Length; i++)
                    {
                        trans.M41 = Posns[i].X;
                        trans.M42 = Posns[i].Y;
                        trans.M43 = Posns[i].Z;

                        TBASE.Parameters["World"].SetValue(trans);

                        foreach (EffectPass Pass in TBASE.CurrentTechnique.Passes)
                        {
                            Pass.Apply();
                            foreach (ModelMeshPart M2 in M.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.Indices = M2.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(M2.VertexBuffer);

                                BasicEffect DIPBasicEffect = (BasicEffect)M2.Effect;

                                Game.graphics.GraphicsDevice.Textures[0] = DIPBasicEffect.Texture;

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, M2.VertexOffset,
                                                        0, M2.NumVertices, M2.StartIndex, M2.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }
                    }
                }
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            }
        }

        float MBFactor = 0.005f;
        float depthscale = 0.32f;
        float ballscale = 1.2f;
        public void PreRender()
        {
            Matrix WS = Matrix.Identity;
            WS.M11 = ballscale;
            WS.M22 = ballscale;
            WS.M33 = ballscale;
            WS.M41 = mPos.X + mNetworkSmoothVector.X;
            WS.M42 = mPos.Y + mNetworkSmoothVector.Y;
            WS.M43 = mPos.Z + mNetworkSmoothVector.Z + 0.101f;

            Game.GameRenderer.BasicDepth.Parameters["depthscale"].SetValue(depthscale);

            Game.GameRenderer.RenderModel(ref WS, BallModel, Game.GameRenderer.BasicDepth);

            Game.GameRenderer.BasicDepth.Parameters["depthscale"].SetValue(1.0f);
        }

        public void Render()
        {
            Matrix WS = Matrix.Identity;
            WS.M11 = 0.12f;
            WS.M22 = 0.12f;
            WS.M33 = 0.12f;            
            Vector3 Pos1 = Vector3.Transform(mPos+mNetworkSmoothVector,Game.GameRenderer.CurrentShadProjMat());
            WS.M41 = Pos1.X;
            WS.M42 = Pos1.Y;
            WS.M43 = 0.101f;

            Color col = new Color(0, 0, 0, Game.GameRenderer.CurrentShadowColour().A / 2);
            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(col.ToVector4());
            Game.GameRenderer.RenderSprite(ref WS, ShadTex, Game.GameRenderer.Basic);
            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());

            if (mDisplaySetPieceMovement)
            {
                Color Col = Color.White;
                if (Game.GameMan.HomeTeam.mPlayers[0].IsOurSetPiece())
                {
                    if (Game.GameMan.HomeTeam.SetPieceController != -1)
                    {
                        Col = Game.PlayerRend.HighlightColours[Game.GameMan.HomeTeam.SetPieceController];
                    }
                }
                else
                {
                    if (Game.GameMan.AwayTeam.SetPieceController != -1)
                    {
                        Col = Game.PlayerRend.HighlightColours[Game.GameMan.AwayTeam.SetPieceController];
                    }
                }

                RenderPredictedPositions(mPredictedSetPiecePositionsVaried,Col);
            }

            WS = mRotMat;
            WS.M41 = mPos.X + mNetworkSmoothVector.X;
            WS.M42 = mPos.Y + mNetworkSmoothVector.Y;
            WS.M43 = mPos.Z + mNetworkSmoothVector.Z+0.101f;

            Effect TBASE;
            if (!RenderInstanced)
            {
                TBASE = Game.GameRenderer.BasicLit;
                TBASE.Parameters["World"].SetValue(WS);
            }
            else
            {
                TBASE = Game.GameRenderer.BasicLitVFetch;
            }

            Vector3 Vel = -mVel;
            
            if (RenderInstanced)
            {
                Game.GameRenderer.SetForInstancing(
                    BallTex, Game.GameRenderer.BasicLitVFetch,
                    BallModel.Meshes[0].MeshParts[0].NumVertices, InstIndexBuffer,
                    BallModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration,
                    BallModel.Meshes[0].MeshParts[0].PrimitiveCount,
                    BallModel.Meshes[0]);
            }


            for (int i = 0; i < 5; i++)
            {
                float fac = (6 - i) * (6 - i)*ballscale/36.0f;

                Matrix smat = Matrix.CreateScale(fac);
                WS = mRotMat;
                Matrix.Multiply(ref smat, ref WS, out WS);

                if (fac > 1)
                    fac = 1;

                WS.M41 = mPos.X + mNetworkSmoothVector.X + Vel.X * i * MBFactor;
                WS.M42 = mPos.Y + mNetworkSmoothVector.Y + Vel.Y * i * MBFactor;
                WS.M43 = mPos.Z + mNetworkSmoothVector.Z + 0.101f + Vel.Z * i * MBFactor;

                if (!RenderInstanced)
                {
                    TBASE.Parameters["World"].SetValue(WS);
                    Color Col = new Color(255, 255, 255,(int)(fac*255));
                    TBASE.Parameters["TintColor"].SetValue(Col.ToVector4());

                    foreach (ModelMesh M in BallModel.Meshes)
                    {
                        foreach (EffectPass Pass in TBASE.CurrentTechnique.Passes)
                        {
                            Pass.Apply();
                            foreach (ModelMeshPart M2 in M.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.Indices = M2.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(M2.VertexBuffer);

                                BasicEffect DIPBasicEffect = (BasicEffect)M2.Effect;
                                Game.graphics.GraphicsDevice.Textures[0] = DIPBasicEffect.Texture;

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, M2.VertexOffset,
                                                        0, M2.NumVertices, M2.StartIndex, M2.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }
                    }
                }
                else
                {
                    Game.GameRenderer.FastRenderInstance(ref WS, Game.GameRenderer.BasicLitVFetch);
                }
            }

            if (RenderInstanced)
            {
                Game.GameRenderer.KickFastInstances(Game.GameRenderer.BasicLitVFetch);
            }

            TBASE.Parameters["TintColor"].SetValue(Color.White.ToVector4());
        }

        float spinturn = 0.01f;

        float mpassstrength = 1.3f;
        float mpass2 = -0.01f;
        float mminpassstrength = 2.0f;
        float absminpassstrength = 15;
        public float GetPassStrengthGivenDistance(float distancereq)
        {
            float spr = mpassstrength * distancereq + mpass2 * distancereq * distancereq+mminpassstrength;
            if (spr < absminpassstrength)
                spr = absminpassstrength;
            return spr;
        }


        private static float mGravityValue = 0.0098f;
        private static float mBounceLoss = 0.8f;
        private static float mRotFactor = 0.008f;
        private static float mPredictedPositionTimeStep = 50;
        AudioEmitter BallEmitter = new AudioEmitter();

        bool UpdatePosition(ref Vector3 Pos, ref Vector3 Vel, ref Vector3 AngVel,float ms, bool ForReal)
        {
            bool DidBounce = false;
            if (ForReal)
            {
                for (int i = 0; i < Math.Max(1, (int)(ms)); i++)
                {
                    AngVel.X = Vel.X * mRotFactor;
                    AngVel.Y = Vel.Y * mRotFactor;
                    AngVel.Z *= 0.999f;
                    Vel.Z -= mGravityValue;

                    // Info taken from ball physics experimetation/research
                    Vector3 Dir = Vel;
                    Dir.Normalize();
                    float airspeedsqrd = Vel.LengthSquared();
                    if (airspeedsqrd > 1.0e-4f)
                    {
                        Vel -= (4.0e-5f) * airspeedsqrd * Dir;
                    }

                    Matrix Rz = Matrix.CreateRotationZ(AngVel.Z * spinturn);
                    Vel = Vector3.Transform(Vel, Rz);
                    Pos += Vel * 1.0e-3f;
                    if (Pos.Z < 0)
                    {
                        if (Math.Abs(Vel.Z) < 5.0e-2f)
                        {
                            Pos.Z = -Pos.Z;
                            Vel.Z *= -mBounceLoss * mBounceLoss;

                            if (airspeedsqrd > 1.0e-4f)
                            {
                                Vel -= 3.0e-4f * airspeedsqrd * Dir;
                            }
                            DidBounce = true;
                        }
                        else
                        {
                            Pos.Z = -Pos.Z;
                            Vel.Z *= -mBounceLoss * mBounceLoss;

                            // Info taken from ball physics experimetation/research
                            if (airspeedsqrd > 1.0e-4f)
                            {
                                Vel -= 1.2e-2f * airspeedsqrd * Dir;
                            }
                            DidBounce = true;
                        }
                    }
                }
            }
            else
            {
                AngVel.X = Vel.X * mRotFactor;
                AngVel.Y = Vel.Y * mRotFactor;
                AngVel.Z *= (float)Math.Pow(0.999, ms);
                Vel.Z -= mGravityValue * ms;

                // Info taken from ball physics experimetation/research
                Vector3 Dir = Vel;
                Dir.Normalize();
                float airspeedsqrd = Vel.LengthSquared();
                if (airspeedsqrd > 1.0e-4f)
                {
                    Vel -= (4.0e-5f) * ms * airspeedsqrd * Dir;
                }

                Matrix Rz = Matrix.CreateRotationZ(AngVel.Z * spinturn * ms);
                Vel = Vector3.Transform(Vel, Rz);
                Pos += Vel * 1.0e-3f * ms;
                if (Pos.Z < 0)
                {
                    if (Math.Abs(Vel.Z) < 5.0e-2f)
                    {
                        Pos.Z = -Pos.Z;
                        Vel.Z *= -mBounceLoss * mBounceLoss;

                        // Info taken from ball physics experimetation/research
                        if (airspeedsqrd > 1.0e-4f)
                        {
                            Vel -= 3.0e-4f * airspeedsqrd * Dir;
                        }
                        DidBounce = true;
                    }
                    else
                    {
                        Pos.Z = -Pos.Z;
                        Vel.Z *= -mBounceLoss * mBounceLoss;

                        // Info taken from ball physics experimetation/research
                        if (airspeedsqrd > 1.0e-4f)
                        {
                            Vel -= 1.2e-2f * airspeedsqrd * Dir;
                        }
                        DidBounce = true;
                    }
                }
            }

            return DidBounce;
        }

        public void Update()
        {
            mPrevPos = mPos;
            mPrevVel = mVel;

            if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
            {
                mNetworkSmoothVector.X*=0.9f;
                mNetworkSmoothVector.Y*=0.9f;
                mNetworkSmoothVector.Z*=0.9f;
            }
            else
            {
                mNetworkSmoothVector.X = 0;
                mNetworkSmoothVector.Y = 0;
                mNetworkSmoothVector.Z = 0;
            }

            bool DidBounce = false;
            if (mState == BallStates.BallStateHeld)
            {
                if (Game.GameMan.GameState != GameManager.eGameState.InAwayGoaliesHands &&
                    Game.GameMan.GameState != GameManager.eGameState.InHomeGoaliesHands &&
                    Game.GameMan.GameState != GameManager.eGameState.HomeThrow &&
                    Game.GameMan.GameState != GameManager.eGameState.AwayThrow)
                {
                    mState = BallStates.BallStateNormal;
                    return;
                }
                for (int i = 0; i < mPredictedPositions.Length; i++)
                {
                    mPredictedPositions[i] = mPos;
                }
                return;
            }

            UpdateSetPieceRand();
            DidBounce = UpdatePosition(ref mPos, ref mVel, ref mAngVel,(float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds, true);

            UpdatePredictedPositions();
            if (mDisplaySetPieceMovement)
                UpdatePredictedSetPiecePositions();

            Matrix aX = Matrix.CreateRotationY(mAngVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds);
            Matrix aY = Matrix.CreateRotationX(-mAngVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds);
            Matrix aZ = Matrix.CreateRotationZ(mAngVel.Z * (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds);

            Matrix.Multiply(ref mRotMat, ref aX, out mRotMat);
            Matrix.Multiply(ref mRotMat, ref aY, out mRotMat);
            Matrix.Multiply(ref mRotMat, ref aZ, out mRotMat);

            if (DidBounce && Math.Abs(mVel.Z) > 0.5f && Game.AudioEnabled)
            {
                BounceCue = Game.GameSoundBank.GetCue("Bounce");
                BallEmitter.Position = mPos;
                BallEmitter.Velocity = mVel;
                BounceCue.Apply3D(Game.mAudioListener, BallEmitter);
                BounceCue.SetVariable("BounceStrength", Game.GameMan.MatchBall.mVel.Z*30);
                BounceCue.Play();
            }
        }
    }
}
