/*
 * Draws the game's scenery, models, sprites and cubes through a set of custom effects that it
 * loads, and keeps the camera matrices, view frustum and light settings those effects read.
 * LoadGraphicsContent must run first: it loads every effect and builds the shared cube and quad
 * buffers, and most other methods use those. Each frame SetPerFrameDefaults resets the draw
 * counter and writes light values, while UpdateTransform rebuilds view, projection and frustum
 * from the game camera and, through SetShaderViewProjs, writes ViewProj, texture matrix and tint
 * defaults into the effects. Batched drawing runs in three steps: a Set call binds buffers,
 * FastRender calls queue world matrices into shared arrays, and a Kick call uploads the arrays and
 * issues one indexed draw for the batch. The frustum planes cached by UpdateTransform feed
 * BoxIntersects and SphereIntersects for culling.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Fitba
{
    /// <summary>
    /// Simple rendering routines, uses lambert shading with one directional light
    /// Contains matrices for view, projection etc.
    /// Delegate rendering to others, consider it the scapegoat :)
    /// 
    /// Since this class has so many variants built-in, future projects shouldnt actually subclass this, but extract its useful functions to other scene-manager classes.
    /// Also meant to be in charge of instancing, renderstate changes and decals, and other higher-level pipelines
    /// </summary>
    public class Renderer
    {
        #region Member variables

        // Basic shaders
        public Effect Basic;
        /// <summary>
        /// Every effect stays null until LoadGraphicsContent loads it. SetPerFrameDefaults and
        /// SetShaderViewProjs write parameters into these effects by name, so each named parameter
        /// must exist in the loaded shader.
        /// </summary>
        public Effect BasicLit;
        public Effect BasicNoZ;
        public Effect BasicNoZVCol;
        public Effect BasicPalletizer;
        public Effect BasicPalletizerLit;
        public Effect BasicDepth;
        public Effect SkinnedModelLit;
        public Effect SkinnedModelAll;
        public Effect SkinnedModelPalLit;
        public Effect SkinnedModelNormalDepthPal;

        // Pitch, Crowds, Edge detection
        public Effect PitchEffect;
        public Effect CrowdCull;
        public Effect EdgeDetect;

        // vfetch variants
        public Effect BasicLitVFetch;
        /// <summary>
        /// SetShaderViewProjs gives each of these ViewProj, and all but
        /// SkinnedModelNormalDepthPalVFetch also a TexMat and a TintColor.
        /// </summary>
        public Effect BasicVFetch;
        public Effect BasicNoZVFetch;
        public Effect CrowdCullVFetch;
        public Effect BasicPalletizerLitVFetch;
        public Effect SkinnedModelNormalDepthPalVFetch;

        // Common vertex declarations
        VertexDeclaration cubeVertexDeclaration;
        /// <summary>
        /// Filled in LoadGraphicsContent from the vertex types' own declarations.
        /// </summary>
        VertexDeclaration VertPosColTexDec;
        VertexDeclaration VertPosTexDec;
        VertexDeclaration VertPosNormTexDec;

        // INSTANCING
        private const int maxInstances = 58;
        /// <summary>
        /// Batch limits. FastRenderInstance, FastRenderCube and FastRenderSprite flush at 58 queued
        /// matrices, and FastRenderSprite2 flushes at 44 matrix and parameter pairs. maxInstances
        /// also sizes the prebuilt cube and quad index buffers, so those can address one full
        /// batch.
        /// </summary>
        private const int maxInstancesWithParams = 44;

        //Cube stuff
        VertexPositionNormalTexture[] cubeVertices;
        /// <summary>
        /// Built once in InitializeCube. The cube has 24 vertices, four per face so that each face
        /// keeps its own normal; the quad has 4 vertices at z = 0 facing -Z.
        /// </summary>
        VertexPositionNormalTexture[] squishedcubeVertices;

        /// <summary>
        /// GPU copies of the two vertex arrays; each holds only one cube or one quad.
        /// </summary>
        VertexBuffer vertexBuffer;
        VertexBuffer squishedvertexBuffer;

        /// <summary>
        /// Each index array holds maxInstances copies of the cube or quad pattern, each copy
        /// shifted by one vertex block (24 or 4). A batch of n therefore reads the first 36n or 6n
        /// indices.
        /// </summary>
        ushort[] cubeIndices;
        ushort[] squishedcubeIndices;
        IndexBuffer indexBuffer;
        IndexBuffer squishedindexBuffer;

        // Matrices
        public Matrix viewproj = Matrix.Identity;
        /// <summary>
        /// view and projection are overwritten by UpdateTransform or SetParallelTransform. viewproj
        /// is their product and is the value SetShaderViewProjs writes to the shaders.
        /// </summary>
        public Matrix view;
        public Matrix projection;
        /// <summary>
        /// Only X and Y follow the camera target in UpdateTransform; Z keeps whatever it was last
        /// given, zero at start.
        /// </summary>
        public Vector3 mLookAtPos = new Vector3(0, 0, 0);
        /// <summary>
        /// Built from identity until the first UpdateTransform. The culling tests read
        /// ViewFrustumPlanes, which UpdateTransform fills in the order top, bottom, left, right,
        /// near, far.
        /// </summary>
        public BoundingFrustum ViewFrustum = new BoundingFrustum(Matrix.Identity);
        public Plane[] ViewFrustumPlanes = new Plane[6];
        public Vector3[] ViewFrustumCorners = new Vector3[8];

        // Misc state
        public int DIPCallCount = 0; // track number of DIP calls for debug display
        /// <summary>
        /// Used as a 0 to 1 factor: it scales the shadow alpha, the light levels in
        /// SetPerFrameDefaults and the pitch rail tint in SetShaderViewProjs. Values above 1 push
        /// the byte results in those places past 255.
        /// </summary>
        public float brightness = 0.3f; // pitch brightness

        /// <summary>
        /// W is zero, so the normalization in SetPerFrameDefaults only rescales the direction. Z
        /// must stay nonzero because CurrentShadProjMat divides by it. The start value (1,1,3)
        /// normalizes to about (0.30, 0.30, 0.90).
        /// </summary>
        public Vector4 LightDir = new Vector4(1.0f, 1.0f, 3.0f, 0.0f);

        #endregion

        #region FastMesh Instancing code

        /// <summary>
        /// Queue of world matrices for the plain batches. The whole array is uploaded on each kick,
        /// but the draw counts only reach the first CurInstanceMatIndex copies.
        /// </summary>
        private Matrix[] InstanceMats = new Matrix[maxInstances];
        /// <summary>
        /// Matrix and Vector4 arrays for FastRenderSprite2, paired by slot index.
        /// </summary>
        private Matrix[] InstanceMatsParams = new Matrix[maxInstancesWithParams];
        private Vector4[] InstanceParams = new Vector4[maxInstancesWithParams];
        /// <summary>
        /// One counter is shared by every FastRender method, so a batch of one kind must be kicked
        /// before another kind is queued. The matching Kick call uses it as the instance count and
        /// resets it to zero.
        /// </summary>
        int CurInstanceMatIndex = 0;
        /// <summary>
        /// Per-instance vertex and triangle counts, stored by SetForInstancing and multiplied by
        /// the instance count in KickFastInstances.
        /// </summary>
        int InstanceNumVerts;
        int InstancePrimCount;

        /// <summary>
        /// Builds an index buffer for batching a model. It reads the 16-bit indices of the first
        /// part of the first mesh and writes MaxInstances copies, raising copy k's indices by
        /// NumVerts times k so that copy k addresses vertex block k. The new buffer replaces IB and
        /// is meant to be passed to SetForInstancing. Every shifted value must stay below 65536 to
        /// fit the ushort cast.
        /// </summary>
        public void CreateInstanceIndexBuffer(Model OrigModel, ref IndexBuffer IB, int MaxInstances)
        {
            ushort[] OrigIndice;

            int NumIndices = 0;

            // Only 16 bit indices are supported, other indices dont line up when we add the vert offsets.
            if (OrigModel.Meshes[0].MeshParts[0].IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
            {
                NumIndices = OrigModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount;
            }
            else
            {
                // Any other index size throws here, before IB is touched.
                throw new System.InvalidOperationException("Non 16-bit indices");
            }

            OrigIndice = new ushort[NumIndices];

            OrigModel.Meshes[0].MeshParts[0].IndexBuffer.GetData<ushort>(OrigIndice);

            // NumVerts is the stride between instance vertex blocks.
            int NumVerts = OrigModel.Meshes[0].MeshParts[0].NumVertices;

            // Duplicate indice array, adding 1 vertex offset per instance
            ushort[] DupIndice = new ushort[MaxInstances * NumIndices];

            for (int Inst = 0; Inst < MaxInstances; Inst++)
            {
                for (int i = 0; i < NumIndices; i++)
                {
                    // Example: with NumVerts 10, original index 3 becomes 3 in copy 0, 13 in copy
                    // 1 and 23 in copy 2.
                    DupIndice[Inst * NumIndices + i] = (ushort)(OrigIndice[i] + NumVerts * Inst);
                }
            }

            // Sized to MaxInstances times NumIndices 16-bit entries, which DupIndice fills
            // completely.
            IB = new IndexBuffer(Game.graphics.GraphicsDevice, IndexElementSize.SixteenBits, MaxInstances *
                                        NumIndices, BufferUsage.None);
            IB.SetData<ushort>(DupIndice);
        }
        #endregion

        #region Shadows
        // Shadow stuff (moved from pitch, should really just use this everywhere now...)
        public Matrix CurrentShadProjMat()
        {
            // Builds a matrix that flattens geometry along LightDir onto the plane z = 0.05. With
            // row vectors, a point (x, y, z) maps to x - z*Lx/Lz and y - z*Ly/Lz, and to z = 0.05
            // because M33 is zeroed and M43 supplies the constant. With LightDir (1,1,3), the
            // point (3,0,3) lands at (2,-1,0.05); normalizing LightDir leaves these ratios
            // unchanged.
            Matrix projFade = Matrix.Identity;
            // A LightDir.Z of zero makes this reciprocal infinite.
            float LightDirReciprocal = 1.0f / LightDir.Z;

            projFade.M33 = 0.0f;
            projFade.M31 = -LightDir.X * LightDirReciprocal;
            projFade.M32 = -LightDir.Y * LightDirReciprocal;

            projFade.M43 = 0.05f;

            return projFade;
        }

        /// <summary>
        /// Returns white with alpha 255 * brightness, truncated by the byte cast: brightness 0.3
        /// gives alpha 76.
        /// </summary>
        public Color CurrentShadowColour()
        {
            return new Color((Byte)255,
                             (Byte)255,
                             (Byte)255,
                             (Byte)(255f * brightness));
        }
        #endregion

        #region Per-frame stuff
        /// <summary>
        /// Runs once per frame, after LoadGraphicsContent. It resets DIPCallCount, sets the default
        /// cull and blend states, and writes light direction, light colour and ambient colour into
        /// each lit effect. It also sets SkinnedModelLit's TintColor to the shadow colour, but
        /// SetShaderViewProjs sets that parameter to white, so the value in force is whichever of
        /// the two ran last.
        /// </summary>
        public void SetPerFrameDefaults()
        {
            DIPCallCount = 0;

            float lightdimmer = brightness;
            // Example: brightness 0.3 while the game is active gives ambient 0.25 + 0.15 = 0.4 and
            // direct 0.5 + 0.06 = 0.56. When the game is inactive the dimmer is 1, giving 0.75 and
            // 0.7.
            if (Game.GameMan.GameActive == false)
                lightdimmer = 1.0f;
            // Light levels follow the pitch brightness while the game is active, full brightness otherwise.
            float LowAmbient = 0.25f + (0.5f * lightdimmer);
            float HighDirect = 0.5f + (0.2f * lightdimmer);

            Vector4 LightColor = new Vector4(HighDirect, HighDirect, HighDirect, 1);
            Vector4 AmbientColor = new Vector4(LowAmbient, LowAmbient, LowAmbient, 1);

            // Set render states that we always have as default 
            Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            // These device states apply to all drawing that follows until some other code changes
            // them.
            Game.graphics.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            // Set lighting stuff that wont change during a render (or during the whole game)
            LightDir.Normalize();
            // Normalize changes the field itself; repeating it each frame leaves an already unit
            // vector unchanged.
            BasicLit.Parameters["Light1Direction"].SetValue(LightDir);
            BasicLit.Parameters["Light1Color"].SetValue(LightColor);
            BasicLit.Parameters["AmbientColor"].SetValue(AmbientColor);

            //Bind the VertexLighting shaders in here as well - I don't know where is best to set this all up, it should all be in button handlers etc. instead of per frame :/
            BasicLitVFetch.Parameters["Light1Direction"].SetValue(LightDir);
            BasicLitVFetch.Parameters["Light1Color"].SetValue(LightColor);
            BasicLitVFetch.Parameters["AmbientColor"].SetValue(AmbientColor);

            BasicPalletizerLit.Parameters["Light1Direction"].SetValue(LightDir);
            BasicPalletizerLit.Parameters["Light1Color"].SetValue(LightColor);
            BasicPalletizerLit.Parameters["AmbientColor"].SetValue(AmbientColor);

            BasicPalletizerLitVFetch.Parameters["Light1Direction"].SetValue(LightDir);
            BasicPalletizerLitVFetch.Parameters["Light1Color"].SetValue(LightColor);
            BasicPalletizerLitVFetch.Parameters["AmbientColor"].SetValue(AmbientColor);

            SkinnedModelLit.Parameters["Light1Direction"].SetValue(LightDir);
            SkinnedModelLit.Parameters["Light1Color"].SetValue(LightColor);
            SkinnedModelLit.Parameters["AmbientColor"].SetValue(AmbientColor);

            SkinnedModelAll.Parameters["Light1Direction"].SetValue(LightDir);
            SkinnedModelAll.Parameters["Light1Color"].SetValue(LightColor);
            SkinnedModelAll.Parameters["AmbientColor"].SetValue(AmbientColor);
            // ZOffset is set, to zero, only on SkinnedModelAll.
            SkinnedModelAll.Parameters["ZOffset"].SetValue(0.0f);

            SkinnedModelPalLit.Parameters["Light1Direction"].SetValue(LightDir);
            SkinnedModelPalLit.Parameters["Light1Color"].SetValue(LightColor);
            SkinnedModelPalLit.Parameters["AmbientColor"].SetValue(AmbientColor);

            CrowdCull.Parameters["Light1Direction"].SetValue(LightDir);
            CrowdCull.Parameters["Light1Color"].SetValue(LightColor);
            CrowdCull.Parameters["AmbientColor"].SetValue(AmbientColor);

            CrowdCullVFetch.Parameters["Light1Direction"].SetValue(LightDir);
            CrowdCullVFetch.Parameters["Light1Color"].SetValue(LightColor);
            CrowdCullVFetch.Parameters["AmbientColor"].SetValue(AmbientColor);

            // Depth texture related stuff: turn off the depthscale for now as currently the depth contains the z-buffer values
            BasicDepth.Parameters["depthscale"].SetValue(1.0f);

            // Set sprite shadow tint color for now (should be passed some how)
            SkinnedModelLit.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());

            // Set shadow tex tint that wont change in the renderer while we're in the pitch, to static shadow mask
            // This really has nothing to do with pitch rendering and just means that we cant instance skinned meshes unless they render at the same time
            if (!(Game.PlayerRend.Shadowtex == null))
                SkinnedModelLit.Parameters["Texture"].SetValue(Game.PlayerRend.Shadowtex);
        }
        #endregion

        #region Initialisation code
        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool CanUseMRT()
        {
            return false;
        }

        /// <summary>
        /// Load graphics content.
        /// </summary>
        public void LoadGraphicsContent()
        {
            // Setup stuff
            VertPosColTexDec = VertexPositionColorTexture.VertexDeclaration;
            VertPosTexDec = VertexPositionTexture.VertexDeclaration;
            VertPosNormTexDec = VertexPositionNormalTexture.VertexDeclaration;

            // Loads each effect from the content pipeline by asset path; a missing asset makes the
            // load throw.
            Basic = Game.content.Load<Effect>("Shaders/Basic");
            BasicLit = Game.content.Load<Effect>("Shaders/BasicLit");
            BasicNoZ = Game.content.Load<Effect>("Shaders/BasicNoZ");
            BasicNoZVCol = Game.content.Load<Effect>("Shaders/BasicNoZVCol");

            BasicPalletizer = Game.content.Load<Effect>("Shaders/BasicPalletizer");
            BasicPalletizerLit = Game.content.Load<Effect>("Shaders/BasicPalletizerLit");

            BasicDepth = Game.content.Load<Effect>("Shaders/BasicDepth");

            SkinnedModelAll = Game.content.Load<Effect>("Shaders/SkinnedModelAll");
            SkinnedModelLit = Game.content.Load<Effect>("Shaders/SkinnedModelLit");
            SkinnedModelPalLit = Game.content.Load<Effect>("Shaders/SkinnedModelPalletizerLit");
            SkinnedModelNormalDepthPal = Game.content.Load<Effect>("Shaders/SkinnedModelNormalDepthPalletizer");
            PitchEffect = Game.content.Load<Effect>("Shaders/Pitch");
            CrowdCull = Game.content.Load<Effect>("Shaders/CrowdCull");
            EdgeDetect = Game.content.Load<Effect>("Shaders/EdgeDetect");

            // vfetch variants
            BasicVFetch = Game.content.Load<Effect>("Shaders/BasicVFetch");
            BasicLitVFetch = Game.content.Load<Effect>("Shaders/BasicLitVFetch");
            BasicNoZVFetch = Game.content.Load<Effect>("Shaders/BasicNoZVFetch");
            CrowdCullVFetch = Game.content.Load<Effect>("Shaders/CrowdCullVFetch");
            BasicPalletizerLitVFetch = Game.content.Load<Effect>("Shaders/BasicPalletizerLitVFetch");
            SkinnedModelNormalDepthPalVFetch = Game.content.Load<Effect>("Shaders/SkinnedModelNormalDepthPalletizerV");

            // Builds the shared cube and quad buffers that RenderCube, RenderSprite, RenderPitch
            // and the fast batches bind. It needs the graphics device to exist already.
            InitializeCube();

        }
        #endregion

        #region  Matrix stuff (moved from PitchRenderer: should probably split this to a CameraRenderer class and just use this for model)
        /// <summary>
        /// Empty; all setup happens in LoadGraphicsContent.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Set for orthagonal transformation (for flythrough black stripes for example)
        /// Doesnt work yet dunno why
        /// you set it back with UpdateTransform afterwards
        /// </summary>
        public void SetParallelTransform()
        {
            // Places the camera one unit down -Z, looking at the origin with -Y as up. The
            // resulting view keeps world X but runs its Y opposite to world Y.
            view = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, -1.0f),
                                      new Vector3(0.0f, 0.0f, 0.0f),
                                      new Vector3(0.0f, -1.0f, 0.0f));

            // An identity projection with M33 zeroed sets depth to 0, so view-space x and y pass
            // straight through as clip coordinates and only the range -1 to 1 is on screen. The
            // frustum is not rebuilt here, so culling keeps using the last UpdateTransform.
            projection = Matrix.Identity;
            projection.M33 = 0;

            viewproj = view * projection;

            SetShaderViewProjs();
        }

        /// <summary>
        /// set camera details into shaders for the first time or when the camera changes (e.g. flythrough)
        /// </summary>
        private void SetShaderViewProjs()
        {
            // Called from UpdateTransform and SetParallelTransform after viewproj is set. Besides
            // ViewProj, it resets TexMat to identity and TintColor to white on the effects listed.
            // Any TexMat or tint set per draw earlier in the frame is therefore overwritten
            // whenever the camera is updated.
            Basic.Parameters["ViewProj"].SetValue(viewproj);
            BasicLit.Parameters["ViewProj"].SetValue(viewproj);
            BasicNoZ.Parameters["ViewProj"].SetValue(viewproj);
            BasicNoZVCol.Parameters["ViewProj"].SetValue(viewproj);
            BasicPalletizer.Parameters["ViewProj"].SetValue(viewproj);
            BasicPalletizerLit.Parameters["ViewProj"].SetValue(viewproj);
            BasicDepth.Parameters["ViewProj"].SetValue(viewproj);
            SkinnedModelAll.Parameters["ViewProj"].SetValue(viewproj);
            SkinnedModelLit.Parameters["ViewProj"].SetValue(viewproj);
            SkinnedModelPalLit.Parameters["ViewProj"].SetValue(viewproj);
            SkinnedModelNormalDepthPal.Parameters["ViewProj"].SetValue(viewproj);


            PitchEffect.Parameters["ViewProj"].SetValue(viewproj);
            CrowdCull.Parameters["ViewProj"].SetValue(viewproj);
            BasicLitVFetch.Parameters["ViewProj"].SetValue(viewproj);

            BasicVFetch.Parameters["ViewProj"].SetValue(viewproj);
            BasicNoZVFetch.Parameters["ViewProj"].SetValue(viewproj);
            CrowdCullVFetch.Parameters["ViewProj"].SetValue(viewproj);
            BasicPalletizerLitVFetch.Parameters["ViewProj"].SetValue(viewproj);
            SkinnedModelNormalDepthPalVFetch.Parameters["ViewProj"].SetValue(viewproj);

            // Set identity texture matrix here, we'll update it only during grass rendering
            Basic.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicLit.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicNoZ.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicNoZVCol.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicPalletizer.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicPalletizerLit.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicDepth.Parameters["TexMat"].SetValue(Matrix.Identity);
            PitchEffect.Parameters["TexMat"].SetValue(Matrix.Identity);
            CrowdCull.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicLitVFetch.Parameters["TexMat"].SetValue(Matrix.Identity);

            BasicVFetch.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicNoZVFetch.Parameters["TexMat"].SetValue(Matrix.Identity);
            CrowdCullVFetch.Parameters["TexMat"].SetValue(Matrix.Identity);
            BasicPalletizerLitVFetch.Parameters["TexMat"].SetValue(Matrix.Identity);

            // Set all base tints (Should really not have to set these when they're really so generic)
            // Rail tint value changes with brightness!
            byte railtint = (byte)(150 + (Game.GameRenderer.brightness * 105));
            // Rail tint is 150 + brightness * 105, truncated: brightness 0.3 gives 181 and
            // brightness 1 gives 255, with alpha 40. It reads Game.GameRenderer.brightness rather
            // than this instance's field.
            Color RailTint = new Color(railtint, railtint, railtint, (byte)40);

            Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicLit.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicNoZ.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicNoZVCol.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicPalletizer.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicPalletizerLit.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicDepth.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            SkinnedModelLit.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            // Only the pitch effect gets the rail tint; every other tint set here is white.
            PitchEffect.Parameters["TintColor"].SetValue(RailTint.ToVector4());
            CrowdCull.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicLitVFetch.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicVFetch.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicNoZVFetch.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            CrowdCullVFetch.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            BasicPalletizerLitVFetch.Parameters["TintColor"].SetValue(Color.White.ToVector4());
        }

        /// <summary>
        /// Per-frame camera update. It rebuilds view from Game.GameCamera and moves the audio
        /// listener to the camera position and velocity. It then builds a perspective projection,
        /// refreshes the frustum, its corners and the plane cache, and writes viewproj to the
        /// shaders. The culling tests read the planes cached here, so this must run before culling
        /// each frame.
        /// </summary>
        public void UpdateTransform()
        {
            mLookAtPos.X = Game.GameCamera.mTarget.X;
            mLookAtPos.Y = Game.GameCamera.mTarget.Y;
            view = Matrix.CreateLookAt(Game.GameCamera.mPos, Game.GameCamera.mTarget, Game.GameCamera.mUp);
            Game.mAudioListener.Position = Game.GameCamera.mPos;
            Game.mAudioListener.Velocity = Game.GameCamera.Vel;

            // Uses a vertical field of view of 0.785398163 radians and the back buffer's aspect
            // ratio, for example 1280 by 720 giving about 1.78. The near plane is 0.1 and the far
            // plane 10400.
            projection = Matrix.CreatePerspectiveFieldOfView(
                                    0.785398163f,
                                    (float)Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth /
                                    (float)Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight,
                                    0.1f, 10400f);

            // This local hides the field; the field is written only at the end, after the frustum
            // has been updated.
            Matrix viewproj;
            Matrix.Multiply(ref view, ref projection, out viewproj);
            ViewFrustum.Matrix = viewproj;

            // Fills the existing eight-element corner array in place.
            ViewFrustum.GetCorners(ViewFrustumCorners);

            // The frustum's plane normals face outward, so a positive DotCoordinate means a point
            // lies outside that plane; both intersection tests rely on this sign.
            ViewFrustumPlanes[0] = ViewFrustum.Top;
            ViewFrustumPlanes[1] = ViewFrustum.Bottom;
            ViewFrustumPlanes[2] = ViewFrustum.Left;
            ViewFrustumPlanes[3] = ViewFrustum.Right;
            ViewFrustumPlanes[4] = ViewFrustum.Near;
            ViewFrustumPlanes[5] = ViewFrustum.Far;

            this.viewproj = viewproj;
            SetShaderViewProjs();
        }
        #endregion

        #region Intersection tests
        /// <summary>
        /// Test if bounding box intersects with view frustum
        /// Faster version that actually properly works. Well, errs on the side of caution.
        /// </summary>
        public bool BoxIntersects(ref BoundingBox Box)
        {
            // Builds the box's eight corners, then rejects the box only when all eight lie
            // strictly outside one single plane. A box that misses the frustum but straddles
            // planes near a frustum edge still returns true. The test can therefore keep some
            // objects that are not visible, but it never drops one whose corners are not all
            // outside a single plane. Example: a box wholly beyond the far plane gives a positive
            // dot for all eight corners there, so the method returns false.
            Vector3[] corners = new Vector3[8];
            corners[0] = new Vector3(Box.Min.X, Box.Min.Y, Box.Min.Z);
            corners[1] = new Vector3(Box.Min.X, Box.Min.Y, Box.Max.Z);
            corners[2] = new Vector3(Box.Min.X, Box.Max.Y, Box.Max.Z);
            corners[3] = new Vector3(Box.Min.X, Box.Max.Y, Box.Min.Z);
            corners[4] = new Vector3(Box.Max.X, Box.Min.Y, Box.Min.Z);
            corners[5] = new Vector3(Box.Max.X, Box.Min.Y, Box.Max.Z);
            corners[6] = new Vector3(Box.Max.X, Box.Max.Y, Box.Min.Z);
            corners[7] = new Vector3(Box.Max.X, Box.Max.Y, Box.Max.Z);

            for (int i = 0; i < 6; i++)
            {
                // Counts down once for each corner outside the plane. The first corner on or
                // inside the plane breaks the loop with the count above zero, so that plane cannot
                // reject the box.
                int outsideCounter = 8;
                for (int j = 0; j < 8; j++)
                {
                    //normalize plane normals or this will give garbage results
                    float dot = ViewFrustumPlanes[i].DotCoordinate(corners[j]);

                    if (!(dot > 0)) //corner is inside of i-th plane
                        break;
                    outsideCounter--;
                }

                if (outsideCounter == 0)
                    return false;
            }
            return true;
        }

 
        /// <summary>
        /// Faster but inaccurate version. Expensive as it always checks all 8 corners. Errs on the side of caution.
        /// </summary>
        public bool BoxIntersectsWonky(ref BoundingBox Box)
        {
            // Delegates to the library's BoundingFrustum test against the same matrix
            // UpdateTransform set.
            return ViewFrustum.Intersects(Box);
        }

        public bool SphereIntersects(ref BoundingSphere Sphere)
        {
            float Distance;

            // Distance is the centre's signed offset toward the inside of each plane, negated
            // because the normals face outward. It is a true distance only for unit-length plane
            // normals. Example: radius 2 and a centre 3 units outside a plane give Distance -3,
            // which is below -2, so the sphere is rejected.
            for (int i = 0; i < 6; i++)
            {
                Distance = -ViewFrustumPlanes[i].DotCoordinate(Sphere.Center);

                if (Distance < -Sphere.Radius)
                    //Sphere is outside the frustum.
                    return false;

                if (Math.Abs(Distance) < Sphere.Radius)
                    //Sphere intersects frustum.
                    return true;
            }
            //Sphere is completely inside frustum.
            return true;
        }

        /// <summary>
        /// given ray targRay, if Ray intersects with frustum, return .. against expected input of mouse position
        /// This goes from 0.2 (top of frustum) to 0.35ish (bottom of frustum) for the pitch.
        /// </summary>
        public float EdgePosition(Ray TargRay)
        {
            // The starting -1 is overwritten at once. The method returns -1 when the library
            // reports no hit, otherwise the reported distance along the ray.
            float? Distance = -1;

            Distance = ViewFrustum.Intersects(TargRay);
            if (Distance == null)
                return -1f;

            return (float)Distance;
        }
        #endregion

        #region Primitive Board Rendering methods

        /// <summary>
        /// Render user primitives of type VertexPositionColorTexture
        /// </summary>
        public void RenderUserPrims(Matrix Transform, Texture2D Tex, PrimitiveType PrimType, VertexPositionColorTexture[] VertData, int numprims, Effect effect)
        {
            // Draws numprims primitives (not vertices) straight from the array, once per pass.
            // These user-primitive draws do not add to DIPCallCount.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["World"].SetValue(Transform);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimType, VertData, 0, numprims);
            }
        }

        /// <summary>
        /// Render user primitives of type VertexPositionTexture
        /// </summary>
        public void RenderUserPrims(Matrix Transform, Texture2D Tex, PrimitiveType PrimType, VertexPositionTexture[] VertData, int numprims, Effect effect)
        {
            // Same steps as the colour overload, for position-texture vertices; numprims again
            // counts primitives.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["World"].SetValue(Transform);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimType, VertData, 0, numprims);
            }
        }

        /// <summary>
        /// Render user primitives of type VertexPositionNormalTexture
        /// </summary>
        public void RenderUserPrims(Matrix Transform, Texture2D Tex, PrimitiveType PrimType, VertexPositionNormalTexture[] VertData, int numprims, Effect effect)
        {
            // Same steps for position-normal-texture vertices, which the lit effects can shade
            // using the normals.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["World"].SetValue(Transform);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimType, VertData, 0, numprims);
            }
        }

        /// <summary>
        /// uses the same projection as the cube for now
        /// </summary>
        public void RenderPitch(BoundingBox BBox, Texture2D Tex, Texture2D Tex2, Texture2D Tex3, Effect effect)
        {
            // uses a modified vert1's transform
            Matrix Transform = Matrix.Identity;

            // Scales and moves the unit quad, whose corners are at -1 and 1, onto the box's X and
            // Y extent; box Z is ignored. Example: a box from (0,0) to (100,60) gives centre
            // (50,30) and half sizes (50,30), so corner -1 lands on 0 and corner +1 on 100 in X.
            Transform.M41 = (BBox.Min.X + BBox.Max.X) / 2;
            Transform.M42 = (BBox.Min.Y + BBox.Max.Y) / 2;
            Transform.M11 = (BBox.Max.X - BBox.Min.X) / 2;
            Transform.M22 = (BBox.Max.Y - BBox.Min.Y) / 2;

            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["UserTexture2"].SetValue(Tex2);
            effect.Parameters["UserTexture3"].SetValue(Tex3);
            effect.Parameters["World"].SetValue(Transform);

            Matrix TexMat = Matrix.Identity;
            // World has already been set, so Transform is reused here only to hold the full box
            // width and height for the texture matrices below.
            Transform.M11 = BBox.Max.X - BBox.Min.X;
            Transform.M22 = BBox.Max.Y - BBox.Min.Y;
            // TexMat starts at the box's minimum X and maximum Y and spans its size, measured as
            // fractions of WorldDims and scaled by RenderWorldDims. The negative M22 runs V
            // downward from the top edge. TexMat2 and TexMat3 use the same fractions without the
            // RenderWorldDims factor. Example: WorldDims.X 200 and a box from 0 to 100 gives
            // TexMat2 offset 0 and scale 0.5.
            TexMat.M41 = Game.PitchRend.RenderWorldDims.X * BBox.Min.X / Game.PitchRend.WorldDims.X;
            TexMat.M42 = Game.PitchRend.RenderWorldDims.Y * BBox.Max.Y / Game.PitchRend.WorldDims.Y;
            TexMat.M11 = Game.PitchRend.RenderWorldDims.X * Transform.M11 / Game.PitchRend.WorldDims.X;
            TexMat.M22 = -Game.PitchRend.RenderWorldDims.Y * Transform.M22 / Game.PitchRend.WorldDims.Y;
            effect.Parameters["TexMat"].SetValue(TexMat);

            TexMat.M41 = BBox.Min.X / Game.PitchRend.WorldDims.X;
            TexMat.M42 = BBox.Max.Y / Game.PitchRend.WorldDims.Y;
            TexMat.M11 = Transform.M11 / Game.PitchRend.WorldDims.X;
            TexMat.M22 = -Transform.M22 / Game.PitchRend.WorldDims.Y;
            effect.Parameters["TexMat2"].SetValue(TexMat);
            effect.Parameters["TexMat3"].SetValue(TexMat);

            // DirtBlend alpha is 160 of 255, about 0.63 after ToVector4.
            Color Tint = new Color(255, 255, 255, 160);
            effect.Parameters["DirtBlend"].SetValue(Tint.ToVector4());

            // Draws the first quad of the shared quad buffers: two triangles from the first six
            // indices, once per pass.
            Game.graphics.GraphicsDevice.Indices = squishedindexBuffer;
            Game.graphics.GraphicsDevice.SetVertexBuffer(squishedvertexBuffer);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, squishedcubeVertices.Length, 0, 2);
                Game.GameRenderer.DIPCallCount++;
            }
        }
        #endregion

        #region Model rendering methods

        /// <summary>
        /// Render all the meshes of the model using their own textures
        /// </summary>
        public void RenderModel(ref Matrix Transform, Model Mod, Effect effect)
        {
            // Sets World once, then for every mesh applies each pass and draws all of its parts.
            // Each part's own buffers are bound, along with the texture of its own effect in
            // sampler 0. The cast requires each part's effect to be a BasicEffect; any other type
            // throws InvalidCastException. DIPCallCount grows by parts times passes for each mesh.
            effect.Parameters["World"].SetValue(Transform);
            foreach (ModelMesh mesh in Mod.Meshes)
            {
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    foreach (ModelMeshPart meshpart in mesh.MeshParts)
                    {
                        Game.graphics.GraphicsDevice.SetVertexBuffer(meshpart.VertexBuffer);
                        Game.graphics.GraphicsDevice.Indices = meshpart.IndexBuffer;

                        BasicEffect BEffect = (BasicEffect)meshpart.Effect;
                        Game.graphics.GraphicsDevice.Textures[0] = BEffect.Texture;

                        Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                        meshpart.VertexOffset, 0, meshpart.NumVertices,
                                                        meshpart.StartIndex, meshpart.PrimitiveCount);
                        Game.GameRenderer.DIPCallCount++;
                    }
                }
            }
        }

        /// <summary>
        /// override all the model's textures with one
        /// </summary>
        public void RenderModelOverrideTex(ref Matrix Transform, Model Mod, Effect effect, Texture2D Tex)
        {
            // Same loop as RenderModel, except that Tex goes into sampler 0 for every part and the
            // parts' own effects are never read.
            effect.Parameters["World"].SetValue(Transform);
            foreach (ModelMesh mesh in Mod.Meshes)
            {
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    foreach (ModelMeshPart meshpart in mesh.MeshParts)
                    {
                        Game.graphics.GraphicsDevice.SetVertexBuffer(meshpart.VertexBuffer);
                        Game.graphics.GraphicsDevice.Indices = meshpart.IndexBuffer;

                        Game.graphics.GraphicsDevice.Textures[0] = Tex;

                        Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                        meshpart.VertexOffset, 0, meshpart.NumVertices,
                                                        meshpart.StartIndex, meshpart.PrimitiveCount);
                        Game.GameRenderer.DIPCallCount++;
                    }
                }
            }
        }
        /// <summary>
        /// Cube method that overrides texture
        /// uses directly the cached cubeVertices, small enough to just keep them there
        /// </summary>
        public void RenderCube(ref Matrix Transform, Texture2D Tex, Effect effect)
        {
            // Draws one cube: 24 vertices and 12 triangles from the first 36 indices of the cube
            // index buffer, once per pass.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["World"].SetValue(Transform);

            Game.graphics.GraphicsDevice.Indices = indexBuffer;
            Game.graphics.GraphicsDevice.SetVertexBuffer(vertexBuffer);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                    0, 0,
                                                    cubeVertices.Length,
                                                    0, 12);
                Game.GameRenderer.DIPCallCount++;
            }
        }
        #endregion

        #region Fast instancing functions

        public void SetForInstancing(Texture2D Tex, Effect effect, int NumVerts, IndexBuffer IBuffer, VertexDeclaration VDec, int NumPrims, ModelMesh Mesh)
        {
            // Binds the state KickFastInstances relies on: the texture and VertexCount on the
            // effect, the replicated index buffer, and the vertex buffer of Mesh's first part.
            // NumVerts and NumPrims are per-instance counts that the kick multiplies by the batch
            // size. They should match the NumVerts and primitive count used when IBuffer was built
            // with CreateInstanceIndexBuffer.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["VertexCount"].SetValue(NumVerts);

            Game.graphics.GraphicsDevice.Indices = IBuffer;
            InstanceNumVerts = NumVerts;
            InstancePrimCount = NumPrims;

            Game.graphics.GraphicsDevice.SetVertexBuffer(Mesh.MeshParts[0].VertexBuffer);
        }

        public void SetForFastSkinning(Effect effect, int NumVerts)
        {
            // Only sets VertexCount; buffers and textures are left to the caller.
            effect.Parameters["VertexCount"].SetValue(NumVerts);
        }

        public void SetForFastSprite(Texture2D Tex, ref Matrix TextureMatrix, Effect effect, int NumVerts)
        {
            // Sets the texture and TexMat and binds the quad buffers for sprite batches.
            // KickFastSprites and KickFastSpritesWithParams size their draws on this 4-vertex
            // quad.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["TexMat"].SetValue(TextureMatrix);
            effect.Parameters["VertexCount"].SetValue(NumVerts);
            Game.graphics.GraphicsDevice.Indices = squishedindexBuffer;
            Game.graphics.GraphicsDevice.SetVertexBuffer(squishedvertexBuffer);
        }

        public void SetForFastCube(Texture2D Tex, Effect effect)
        {
            // Sets VertexCount to 24 and binds the cube buffers for a FastRenderCube batch.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["VertexCount"].SetValue(cubeVertices.Length);

            Game.graphics.GraphicsDevice.Indices = indexBuffer;
            Game.graphics.GraphicsDevice.SetVertexBuffer(vertexBuffer);
        }

        public void FastRenderInstance(ref Matrix Transform, Effect effect)
        {
            // Queues the matrix. Queuing the 58th draws the batch and resets the counter, so
            // callers may queue any number. A final partial batch still needs an explicit
            // KickFastInstances.
            InstanceMats[CurInstanceMatIndex++] = Transform;

            if (CurInstanceMatIndex == maxInstances)
                KickFastInstances(effect);
        }

        public void FastRenderCube(ref Matrix Transform, Effect effect)
        {
            // Same queuing as FastRenderInstance, but a full batch is flushed through
            // KickFastCubes.
            InstanceMats[CurInstanceMatIndex++] = Transform;

            if (CurInstanceMatIndex == maxInstances)
                KickFastCubes(effect);
        }

        public void KickFastInstances(Effect effect)
        {
            // An empty batch draws nothing and leaves the effect untouched.
            if (CurInstanceMatIndex == 0)
                return;

            effect.Parameters["InstanceTransforms"].SetValue(InstanceMats);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Example: 10 vertices and 8 triangles per instance with 5 queued give 50 vertices
                // and 40 triangles in one call. DIPCallCount rises once per pass.
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                               0, 0, InstanceNumVerts * CurInstanceMatIndex, 0, InstancePrimCount * CurInstanceMatIndex);
                Game.GameRenderer.DIPCallCount++;
            }

            CurInstanceMatIndex = 0;
        }

        public void KickFastCubes(Effect effect)
        {
            if (CurInstanceMatIndex == 0)
                return;

            effect.Parameters["InstanceTransforms"].SetValue(InstanceMats);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // A full batch of 58 cubes gives 1392 vertices and 696 triangles, using all 2088
                // indices built in InitializeCube.
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                              0, 0, cubeVertices.Length * CurInstanceMatIndex, 0, 12 * CurInstanceMatIndex);
                Game.GameRenderer.DIPCallCount++;
            }
            CurInstanceMatIndex = 0;
        }

        public void KickFastSpritesWithParams(Effect effect)
        {
            if (CurInstanceMatIndex == 0)
                return;
            // Uploads the 44-entry matrix and parameter arrays filled by FastRenderSprite2; each
            // sprite is drawn as 4 vertices and 2 triangles.
            effect.Parameters["InstanceTransforms"].SetValue(InstanceMatsParams);
            effect.Parameters["InstanceParams"].SetValue(InstanceParams);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                              0, 0, CurInstanceMatIndex * 4, 0,
                                                              2 * CurInstanceMatIndex);
                Game.GameRenderer.DIPCallCount++;
            }
            CurInstanceMatIndex = 0;
        }

        public void KickFastSprites(Effect effect)
        {
            if (CurInstanceMatIndex == 0)
                return;
            // Draws n sprites as 4n vertices and 2n triangles from the quad index buffer, whose 58
            // copies cover a full batch.
            effect.Parameters["InstanceTransforms"].SetValue(InstanceMats);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                              0, 0, CurInstanceMatIndex * 4, 0, 2 * CurInstanceMatIndex);
                Game.GameRenderer.DIPCallCount++;
            }
            CurInstanceMatIndex = 0;
        }

        public void FastRenderSprite2(ref Matrix Transform, Effect effect, ref Vector4 ParmVec)
        {
            // The parameter and the matrix go into the same slot before the shared counter
            // advances. This batch flushes at 44 rather than 58.
            InstanceParams[CurInstanceMatIndex] = ParmVec;
            InstanceMatsParams[CurInstanceMatIndex++] = Transform;

            if (CurInstanceMatIndex == maxInstancesWithParams)
                KickFastSpritesWithParams(effect);
        }

        public void FastRenderSprite(ref Matrix Transform, Effect effect)
        {
            // Same queuing as FastRenderInstance, but a full batch is flushed through
            // KickFastSprites.
            InstanceMats[CurInstanceMatIndex++] = Transform;

            if (CurInstanceMatIndex == maxInstances)
                KickFastSprites(effect);
        }
        #endregion

        public void RenderSprite(ref Matrix Transform, Texture2D Tex, Effect effect)
        {
            // Draws one textured quad with its own World matrix, outside any batch; it rebinds the
            // quad buffers each call.
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["World"].SetValue(Transform);

            Game.graphics.GraphicsDevice.Indices = squishedindexBuffer;
            Game.graphics.GraphicsDevice.SetVertexBuffer(squishedvertexBuffer);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                                0, 0, squishedcubeVertices.Length, 0, 2);
                Game.GameRenderer.DIPCallCount++;
            }
        }

        /// <summary>
        /// set up shared sprite things
        /// </summary>
        private void InitializeCube()
        {
            // Builds all four shared buffers; runs from LoadGraphicsContent once the graphics
            // device exists.
            cubeVertexDeclaration = VertexPositionNormalTexture.VertexDeclaration;
            cubeVertices = new VertexPositionNormalTexture[24];
            squishedcubeVertices = new VertexPositionNormalTexture[4];

            Vector3 topLeftFront = new Vector3(-1.0f, 1.0f, 1.0f);
            Vector3 bottomLeftFront = new Vector3(-1.0f, -1.0f, 1.0f);
            Vector3 topRightFront = new Vector3(1.0f, 1.0f, 1.0f);
            Vector3 bottomRightFront = new Vector3(1.0f, -1.0f, 1.0f);
            Vector3 topLeftBack = new Vector3(-1.0f, 1.0f, -1.0f);
            Vector3 topRightBack = new Vector3(1.0f, 1.0f, -1.0f);
            Vector3 bottomLeftBack = new Vector3(-1.0f, -1.0f, -1.0f);
            Vector3 bottomRightBack = new Vector3(1.0f, -1.0f, -1.0f);

            // Texture corners: index 0 is (0,0), 1 is (1,0), 2 is (0,1) and 3 is (1,1).
            Vector2[] textureCoords =
            {
                new Vector2(0,0),
                new Vector2(1,0),
                new Vector2(0,1),
                new Vector2(1,1)
            };

            // Face normals. The four vertices of each face share one normal, so each face shades
            // flat.
            Vector3[] Normals =
            {
                new Vector3(0.0f, 0.0f, 1.0f), // Front
                new Vector3(0.0f, 0.0f, -1.0f), // Back
                new Vector3(0.0f, 1.0f, 0.0f), // Top
                new Vector3(0.0f, -1.0f, 0.0f), // Bottom
                new Vector3(1.0f, 0.0f, 0.0f), // Right
                new Vector3(-1.0f, 0.0f, 0.0f),// Left
            };

            // Front
            cubeVertices[0] = new VertexPositionNormalTexture(topLeftFront, Normals[0], textureCoords[2]);
            cubeVertices[1] = new VertexPositionNormalTexture(bottomLeftFront, Normals[0], textureCoords[0]);
            cubeVertices[2] = new VertexPositionNormalTexture(topRightFront, Normals[0], textureCoords[3]);
            cubeVertices[3] = new VertexPositionNormalTexture(bottomRightFront, Normals[0], textureCoords[1]);

            // Back
            cubeVertices[4] = new VertexPositionNormalTexture(topLeftBack, Normals[1], textureCoords[0]);
            cubeVertices[5] = new VertexPositionNormalTexture(topRightBack, Normals[1], textureCoords[1]);
            cubeVertices[6] = new VertexPositionNormalTexture(bottomLeftBack, Normals[1], textureCoords[2]);
            cubeVertices[7] = new VertexPositionNormalTexture(bottomRightBack, Normals[1], textureCoords[3]);

            // Top
            cubeVertices[8] = new VertexPositionNormalTexture(topLeftFront, Normals[2], textureCoords[2]);
            cubeVertices[9] = new VertexPositionNormalTexture(topRightBack, Normals[2], textureCoords[1]);
            cubeVertices[10] = new VertexPositionNormalTexture(topLeftBack, Normals[2], textureCoords[0]);
            cubeVertices[11] = new VertexPositionNormalTexture(topRightFront, Normals[2], textureCoords[3]);

            // Bottom
            cubeVertices[12] = new VertexPositionNormalTexture(bottomLeftFront, Normals[3], textureCoords[2]);
            cubeVertices[13] = new VertexPositionNormalTexture(bottomLeftBack, Normals[3], textureCoords[0]);
            cubeVertices[14] = new VertexPositionNormalTexture(bottomRightBack, Normals[3], textureCoords[1]);
            cubeVertices[15] = new VertexPositionNormalTexture(bottomRightFront, Normals[3], textureCoords[3]);

            // Left
            cubeVertices[16] = new VertexPositionNormalTexture(topLeftFront, Normals[5], textureCoords[3]);
            cubeVertices[17] = new VertexPositionNormalTexture(bottomLeftBack, Normals[5], textureCoords[0]);
            cubeVertices[18] = new VertexPositionNormalTexture(bottomLeftFront, Normals[5], textureCoords[2]);
            cubeVertices[19] = new VertexPositionNormalTexture(topLeftBack, Normals[5], textureCoords[1]);

            // Right
            cubeVertices[20] = new VertexPositionNormalTexture(topRightFront, Normals[4], textureCoords[3]);
            cubeVertices[21] = new VertexPositionNormalTexture(bottomRightFront, Normals[4], textureCoords[2]);
            cubeVertices[22] = new VertexPositionNormalTexture(bottomRightBack, Normals[4], textureCoords[0]);
            cubeVertices[23] = new VertexPositionNormalTexture(topRightBack, Normals[4], textureCoords[1]);

            // Zeroing Z on every corner collapses the back face onto the z = 0 plane. Only the
            // four back corners are used after this, to build the quad.
            topLeftFront.Z = -0.000f;
            bottomLeftFront.Z = -0.000f;
            topRightFront.Z = -0.000f;
            bottomRightFront.Z = -0.000f;
            topLeftBack.Z = -0.000f;
            topRightBack.Z = -0.000f;
            bottomLeftBack.Z = -0.000f;
            bottomRightBack.Z = -0.000f;


            // Back
            squishedcubeVertices[0] = new VertexPositionNormalTexture(topLeftBack, Normals[1], textureCoords[0]);
            squishedcubeVertices[1] = new VertexPositionNormalTexture(topRightBack, Normals[1], textureCoords[1]);
            squishedcubeVertices[2] = new VertexPositionNormalTexture(bottomLeftBack, Normals[1], textureCoords[2]);
            squishedcubeVertices[3] = new VertexPositionNormalTexture(bottomRightBack, Normals[1], textureCoords[3]);

            // Quad indices: copy i uses vertices 4i to 4i+3 as triangles (4i, 4i+1, 4i+2) and
            // (4i+2, 4i+1, 4i+3). For example, copy 1 is 4, 5, 6, 6, 5, 7.
            squishedcubeIndices = new ushort[maxInstances * 6];
            for (int i = 0; i < maxInstances; i++)
            {
                squishedcubeIndices[i * 6 + 0] = (ushort)(i * 4 + 0);
                squishedcubeIndices[i * 6 + 1] = (ushort)(i * 4 + 1);
                squishedcubeIndices[i * 6 + 2] = (ushort)(i * 4 + 2);
                squishedcubeIndices[i * 6 + 3] = (ushort)(i * 4 + 2);
                squishedcubeIndices[i * 6 + 4] = (ushort)(i * 4 + 1);
                squishedcubeIndices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }


            // 36 indices draw one cube as two triangles per face over the 24 vertices. Each copy
            // below is shifted by 24, so the last of 58 copies reaches vertex 1391, well inside
            // 16-bit range.
            ushort[] SingleCube = new ushort[]{4, 5, 6, 6, 5, 7, 16, 18, 17, 19, 16, 17, 8, 10, 9, 8, 9, 11, 0, 
                                                 2, 1, 1, 2, 3, 12, 14, 13, 12, 15, 14, 20, 22, 21, 23, 22, 20};

            cubeIndices = new ushort[maxInstances * 36];
            for (int Inst = 0; Inst < maxInstances; Inst++)
            {
                for (int i = 0; i < 36; i++)
                {
                    cubeIndices[Inst * 36 + i] = (ushort)(SingleCube[i] + Inst * 24);
                }
            }

            // Setup mem buffers for cube
            vertexBuffer = new VertexBuffer(Game.graphics.GraphicsDevice, typeof(VertexPositionNormalTexture), cubeVertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionNormalTexture>(cubeVertices);

            // The vertex buffers are write-only and hold just one cube and one quad, while the
            // index buffers below hold all maxInstances copies.
            squishedvertexBuffer = new VertexBuffer(Game.graphics.GraphicsDevice, typeof(VertexPositionNormalTexture), squishedcubeVertices.Length, BufferUsage.WriteOnly);
            squishedvertexBuffer.SetData<VertexPositionNormalTexture>(squishedcubeVertices);

            indexBuffer = new IndexBuffer(Game.graphics.GraphicsDevice, IndexElementSize.SixteenBits, cubeIndices.Length, BufferUsage.None);
            indexBuffer.SetData<ushort>(cubeIndices);

            squishedindexBuffer = new IndexBuffer(Game.graphics.GraphicsDevice, IndexElementSize.SixteenBits, squishedcubeIndices.Length, BufferUsage.None);
            squishedindexBuffer.SetData<ushort>(squishedcubeIndices);
        }
    }
}
