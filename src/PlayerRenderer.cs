/*
 * Loads the player meshes, animation clips, textures and fonts, and draws the queued players each
 * frame in several passes. Render culls one player and, if it stays, appends it and its kit to two
 * parallel lists. PreRenderPlayerLists prepares every player, binds the game target and runs a
 * batched normal and depth pass over those lists, where each player's animation is also updated.
 * RenderPlayerLists then draws the coloured body parts and hair, control highlights and stencilled
 * shadows, clears both lists, and adds edge markers for controlled players who are off screen. The
 * lists must therefore be filled after one RenderPlayerLists and before the next
 * PreRenderPlayerLists.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Diagnostics;

using System.Xml.Serialization;
using SkinnedModel;
#endregion

namespace Fitba
{
    /// <summary>
    /// Render appends to the lists of Game.PlayerRend, while every other method reads this
    /// instance's own lists, so queuing and drawing meet only on that instance.
    /// </summary>
    public class PlayerRenderer
    {
        // player rendering stuff
        private Texture2D BootTex;

        /// <summary>
        /// Recreated at 128 by 128 with the back buffer format and a depth-stencil buffer on every
        /// LoadGraphicsContent call, whatever loadAllContent is.
        /// </summary>
        public RenderTarget2D mShirtRend = null;
        
        /// <summary>
        /// HighTex is the outline drawn under a controlled player and reused as the off-screen
        /// marker. HeadHighTex replaces it while heading, and FilledHighTex is drawn beneath it
        /// with alpha from FilledHighFrac.
        /// </summary>
        public Texture2D HighTex = null;

        public Texture2D HeadHighTex = null;
        public Texture2D FilledHighTex = null;

        public Texture2D Shadowtex = null;

        /// <summary>
        /// Two hair textures. mHairList entries copy these references when the list is built, so
        /// the list must be rebuilt after these change.
        /// </summary>
        public Texture2D[] HairTex = new Texture2D[2];
        /// <summary>
        /// Five face textures for the head pass.
        /// </summary>
        public Texture2D[] mHeadTex = new Texture2D[5];

        /// <summary>
        /// Five hair meshes plus a null sixth slot. A player whose mHairModelIndex is 5 gets no
        /// hair drawn in any pass.
        /// </summary>
        public Model[] mHair = new Model[6];

        public SpriteFont StreetCred = null;
        public SpriteFont StreetCredSml = null;

        public Model mLBoot;
        public Model mRBoot;

        /// <summary>
        /// Animation source models. LoadAnimContent reads each one's Tag as SkinningData into the
        /// matching field below.
        /// </summary>
        public Model mAnims;
        public Model mDeckedAnim;
        public Model mHeaderAnim;
        public Model mOverHeadAnim;
        public Model mKeeperDiveLAnim;
        public Model mKeeperDiveRAnim;
        public Model mRunAnim;
        public Model mRefCardAnim;

        public Model mAnimSocks;

        
        /// <summary>
        /// Skeleton model whose Tag supplies skinningData.
        /// </summary>
        public Model mAnimSkel;
        public Model mAnimMesh;
        public Model mAnimFeetMesh;
        public Model mAnimShortsMesh;
        public Model mAnimShirtBack;
        public Model mAnimHeadMesh;

        /// <summary>
        /// Whole-body mesh used by the batched depth pass and by the shadow pass. The batched draw
        /// reads only its first mesh and first mesh part.
        /// </summary>
        public Model mAnimWhole;

        public Model mAnimWholeFull;

        
        /// <summary>
        /// Players queued by Render, with each one's kit at the same index in
        /// mPlayersToRenderStrip. RenderAnimatingChars pairs them by position, so both lists must
        /// grow and be cleared together.
        /// </summary>
        public List<Player> mPlayersToRender = new List<Player>(25);
        public List<Strip> mPlayersToRenderStrip = new List<Strip>(25);
        

        /// <summary>
        /// Index buffer built from mAnimWhole for five copies, matching InstanceCount in
        /// RenderAnimChars.
        /// </summary>
        private IndexBuffer WholeInstIndexBuffer;
        
        public SkinningData skinningData;

        /// <summary>
        /// Skinning data read from each animation model's Tag by LoadAnimContent; these stay null
        /// until it runs.
        /// </summary>
        public SkinningData SlideData;
        public SkinningData KeeperDiveLData;
        public SkinningData KeeperDiveRData;
        public SkinningData DeckedData;
        public SkinningData HeaderData;
        public SkinningData OverHeadKickData;
        public SkinningData RunData;
        public SkinningData RefCardData;

        /// <summary>
        /// Gates Render, RenderHighlight and the shirt texture rebuild in LoadGraphicsContent; Init
        /// clears it.
        /// </summary>
        public bool mActive = false;

        private bool spewoutput;

        /// <summary>
        /// Hair texture plus two palette colours. The hair pass sends BaseColour, then
        /// HighlightColour, as a two-entry colour array. The constructor takes the highlight before
        /// the base, the reverse of the field order.
        /// </summary>
        public struct HairInfo
        {
            public Texture2D HairTex;
            public Color BaseColour;
            public Color HighlightColour;

            public HairInfo(Texture2D HT, Color High, Color Base)
            {
                HairTex = HT;
                BaseColour = Base;
                HighlightColour = High;
            }
        }

        /// <summary>
        /// Holds 24 entries after LoadGraphicsContent and is indexed by Info.mHairIndex, so valid
        /// indices are 0 to 23.
        /// </summary>
        public List<HairInfo> mHairList = new List<HairInfo>();
        
        /// <summary>
        /// Loads every animation and body model, then checks that each animation model carries
        /// SkinningData and sets whether its Default Take clip loops. A missing tag throws
        /// InvalidOperationException and stops loading part way. Each model also needs a clip named
        /// Default Take. loadAllContent is not read here.
        /// </summary>
        public void LoadAnimContent( bool loadAllContent, ContentManager ContentMan )
        {            
            mAnims = ContentMan.Load<Model>("Gfx/Players/Anims/Slide");
            mDeckedAnim = ContentMan.Load<Model>("Gfx/Players/Anims/AnimDecked");
            mHeaderAnim = ContentMan.Load<Model>("Gfx/Players/Anims/AnimHeader");
            mOverHeadAnim = ContentMan.Load<Model>("Gfx/Players/Anims/AnimOverHeadKick");

            mKeeperDiveLAnim = ContentMan.Load<Model>("Gfx/Players/Anims/KeeperDiveLeft");
            mKeeperDiveRAnim = ContentMan.Load<Model>("Gfx/Players/Anims/KeeperDiveRight");
            
            mRefCardAnim = ContentMan.Load<Model>("Gfx/Players/Anims/animrefcardproxy");

            mRunAnim = ContentMan.Load<Model>("Gfx/Players/Anims/AnimRun");

            mAnimSkel = ContentMan.Load<Model>("Gfx/Players/AnimSkel");
            mAnimMesh = ContentMan.Load<Model>("Gfx/Players/AnimBody");
            mAnimFeetMesh = ContentMan.Load<Model>("Gfx/Players/AnimFeet");
            mAnimShortsMesh = ContentMan.Load<Model>("Gfx/Players/AnimShorts");

            mAnimWhole = ContentMan.Load<Model>("Gfx/Players/AnimWhole");
            mAnimWholeFull = ContentMan.Load<Model>("Gfx/Players/PlayerWholeFull");

            mAnimSocks = ContentMan.Load<Model>("Gfx/Players/AnimSocks");

            // Needs mAnimWhole loaded first. The count of 5 must stay equal to InstanceCount in
            // RenderAnimChars, which draws up to five copies from this buffer.
            Game.GameRenderer.CreateInstanceIndexBuffer(mAnimWhole, ref WholeInstIndexBuffer, 5);
                        
            mAnimShirtBack = ContentMan.Load<Model>("Gfx/Players/AnimShirtBack");
            mAnimHeadMesh = ContentMan.Load<Model>("Gfx/Players/AnimHead");
            mHair[0] = ContentMan.Load<Model>("Gfx/Players/Hair1");
            mHair[1] = ContentMan.Load<Model>("Gfx/Players/Hair2");
            mHair[2] = ContentMan.Load<Model>("Gfx/Players/Hair3");
            mHair[3] = ContentMan.Load<Model>("Gfx/Players/Hair4");
            mHair[4] = ContentMan.Load<Model>("Gfx/Players/Hair5");
            // Slot 5 stays null, which every hair-drawing loop treats as no hair.
            mHair[5] = null;

            // Look up our custom skinning information.
            skinningData = mAnimSkel.Tag as SkinningData;

            if (skinningData == null)
                throw new InvalidOperationException
                    ("This model does not contain a SkinningData tag.");

            // The base skeleton clip loops, and so does the run clip below. The slide, decked,
            // header, overhead, ref card and keeper dive clips play once.
            skinningData.AnimationClips["Default Take"].mLoops = true;

            SlideData = mAnims.Tag as SkinningData;

            if (SlideData == null)
                throw new InvalidOperationException
                    ("SlideData missing SkinningData tag.");

            SlideData.AnimationClips["Default Take"].mLoops = false;
            
            DeckedData = mDeckedAnim.Tag as SkinningData;

            if (DeckedData == null)
                throw new InvalidOperationException
                    ("DeckedData missing SkinningData tag.");

            DeckedData.AnimationClips["Default Take"].mLoops = false;

            HeaderData = mHeaderAnim.Tag as SkinningData;

            if (HeaderData == null)
                throw new InvalidOperationException
                    ("HeaderData missing SkinningData tag.");

            HeaderData.AnimationClips["Default Take"].mLoops = false;


            OverHeadKickData = mOverHeadAnim.Tag as SkinningData;

            if (OverHeadKickData == null)
                throw new InvalidOperationException
                    ("OverHeadKickData missing SkinningData tag.");

            OverHeadKickData.AnimationClips["Default Take"].mLoops = false;


            RunData = mRunAnim.Tag as SkinningData;

            if (RunData == null)
                throw new InvalidOperationException
                    ("RunData missing SkinningData tag.");

            RunData.AnimationClips["Default Take"].mLoops = true;

            RefCardData = mRefCardAnim.Tag as SkinningData;
            if (RefCardData == null)
                throw new InvalidOperationException
                    ("RefCardData missing SkinningData tag.");
            RefCardData.AnimationClips["Default Take"].mLoops = false;

            KeeperDiveLData = mKeeperDiveLAnim.Tag as SkinningData;

            if (KeeperDiveLData == null)
                throw new InvalidOperationException
                    ("Keeper Dive Left missing SkinningData tag.");

            KeeperDiveLData.AnimationClips["Default Take"].mLoops = false;


            KeeperDiveRData = mKeeperDiveRAnim.Tag as SkinningData;

            if (KeeperDiveRData == null)
                throw new InvalidOperationException
                    ("Keeper Dive Right missing SkinningData tag.");

            KeeperDiveRData.AnimationClips["Default Take"].mLoops = false;
            
        }

        /// <summary>
        /// Loads textures and fonts only when loadAllContent is true, but always recreates
        /// mShirtRend and rebuilds mHairList. When loadAllContent is false, the hair entries reuse
        /// whatever HairTex holds from an earlier call, so the first call must pass true. If
        /// mActive is set, both teams rebuild their shirt textures after the target exists.
        /// </summary>
        public void LoadGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {
            if (loadAllContent)
            {
                HighTex = ContentMan.Load<Texture2D>("Gfx/OSD/RedTriHigh");
                HeadHighTex = ContentMan.Load<Texture2D>("Gfx/OSD/HeadHigh");
                FilledHighTex = ContentMan.Load<Texture2D>("Gfx/OSD/FilledHigh");

                BootTex = ContentMan.Load<Texture2D>("Gfx/Players/BootTex");


                mHeadTex[0] = ContentMan.Load<Texture2D>("Gfx/Players/Face52");
                mHeadTex[1] = ContentMan.Load<Texture2D>("Gfx/Players/Face62");
                mHeadTex[2] = ContentMan.Load<Texture2D>("Gfx/Players/Face42");
                mHeadTex[3] = ContentMan.Load<Texture2D>("Gfx/Players/Face32");
                mHeadTex[4] = ContentMan.Load<Texture2D>("Gfx/Players/Face22");

                Shadowtex = ContentMan.Load<Texture2D>("Gfx/Players/Shadow");

                HairTex[0] = ContentMan.Load<Texture2D>("Gfx/Players/Hair");
                HairTex[1] = ContentMan.Load<Texture2D>("Gfx/Players/Hair2tex");

                StreetCred = ContentMan.Load<SpriteFont>("Gfx/Fonts/StreetCred");
                StreetCredSml = ContentMan.Load<SpriteFont>("Gfx/Fonts/StreetCredSmall");

                // The (int)Strip.ShirtStyle lookup selects by array position, not load order: slot
                // 5 is the centre stripe and slot 6 the hoops.
                mStripTex[0] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtPlain");
                mStripTex[1] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtStripe");
                mStripTex[2] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtTopBar");
                mStripTex[3] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtSleeves");
                mStripTex[4] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtHalves");
                mStripTex[6] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtHoops");
                mStripTex[5] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtCenterStripe");
                mStripTex[7] = ContentMan.Load<Texture2D>("Gfx/Players/ShirtTopStripe");

                // Indexed by (int)Strip.ShortStyle, so that value may only be 0 or 1.
                mShortTex[0] = ContentMan.Load<Texture2D>("Gfx/Players/shortsplain");
                mShortTex[1] = ContentMan.Load<Texture2D>("Gfx/Players/shortstrim");
            }



            // PreserveContents keeps this target's contents when another target is bound and it is
            // set again later.
            mShirtRend = new RenderTarget2D(Game.graphics.GraphicsDevice, 128, 128, false, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);


            // Shirt textures are rebuilt here only while mActive is set.
            if (mActive)
            {
                Game.GameMan.HomeTeam.RenderShirtTexs();
                Game.GameMan.AwayTeam.RenderShirtTexs();
            }

            // Cleared first so each call leaves exactly 24 entries rather than appending to the
            // old ones.
            mHairList.Clear();
            // The second argument is the highlight and the third the base, so this entry has a
            // black highlight over a dark grey base. Four colour pairs repeat in six groups, and
            // the groups use hair textures 0, 1, 0, 1, 1, 1.
            mHairList.Add(new HairInfo( HairTex[0], Color.Black, Color.DarkGray));
            mHairList.Add(new HairInfo(HairTex[0], Color.Wheat, new Color(150,104,44)));
            mHairList.Add(new HairInfo(HairTex[0], new Color(30, 27, 22), new Color( 110, 82, 78 )));
            mHairList.Add(new HairInfo(HairTex[0], new Color(178, 112, 55), new Color(104, 28, 2)));

            mHairList.Add(new HairInfo(HairTex[1], Color.Black, Color.DarkGray));
            mHairList.Add(new HairInfo(HairTex[1], Color.Wheat, new Color(150, 104, 44)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(30, 27, 22), new Color(110, 82, 78)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(178, 112, 55), new Color(104, 28, 2)));


            mHairList.Add(new HairInfo(HairTex[0], Color.Black, Color.DarkGray));
            mHairList.Add(new HairInfo(HairTex[0], Color.Wheat, new Color(150, 104, 44)));
            mHairList.Add(new HairInfo(HairTex[0], new Color(30, 27, 22), new Color(110, 82, 78)));
            mHairList.Add(new HairInfo(HairTex[0], new Color(178, 112, 55), new Color(104, 28, 2)));

            mHairList.Add(new HairInfo(HairTex[1], Color.Black, Color.DarkGray));
            mHairList.Add(new HairInfo(HairTex[1], Color.Wheat, new Color(150, 104, 44)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(30, 27, 22), new Color(110, 82, 78)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(178, 112, 55), new Color(104, 28, 2)));

            mHairList.Add(new HairInfo(HairTex[1], Color.Black, Color.DarkGray));
            mHairList.Add(new HairInfo(HairTex[1], Color.Wheat, new Color(150, 104, 44)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(30, 27, 22), new Color(110, 82, 78)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(178, 112, 55), new Color(104, 28, 2)));

            mHairList.Add(new HairInfo(HairTex[1], Color.Black, Color.DarkGray));
            mHairList.Add(new HairInfo(HairTex[1], Color.Wheat, new Color(150, 104, 44)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(30, 27, 22), new Color(110, 82, 78)));
            mHairList.Add(new HairInfo(HairTex[1], new Color(178, 112, 55), new Color(104, 28, 2)));
        }

        /// <summary>
        /// Marks the renderer inactive, so Render and RenderHighlight return at once until mActive
        /// is set to true.
        /// </summary>
        public void Init()
        {
            mActive = false;
        }


        /// <summary>
        /// Nine tint colours indexed by Player.mPlayerControlled, so a controlled player's value
        /// must be 0 to 8. The callers in this class skip -1, which marks an uncontrolled player.
        /// </summary>
        public Color[] HighlightColours = new Color[] { 
                                                    new Color(44,230,19), new Color(27,61,234), new Color(227,234,27), new Color(27,235,235), new Color(230,36,19),
                                                    new Color(27,61,234), new Color(227,234,27), new Color(27,235,235), new Color(230,36,19)
        };

        

        /// <summary>
        /// Static, so the shirt and shorts textures are shared by every PlayerRenderer instance.
        /// </summary>
        public static Texture2D[] mStripTex = new Texture2D[8];
        public static Texture2D[] mShortTex = new Texture2D[2];

        

        /// <summary>
        /// Projects a world point to screen pixels through the viewport, with the renderer's view
        /// and projection and an identity world, then draws the text at that X and Y. It uses its
        /// own sprite batch Begin and End, and passes the text through GetSafeString for the
        /// DirtyEgo font first.
        /// </summary>
        public void RenderTextInWorldSpace(Vector3 Loc, string Text, Color Col)
        {
            Vector3 TL = Vector3.Transform(Loc, Game.GameRenderer.viewproj);
            
            Vector2 TLCli = new Vector2();            

            Viewport vp = Game.graphics.GraphicsDevice.Viewport;
            Vector3 tmp = vp.Project(Loc, Game.GameRenderer.projection, Game.GameRenderer.view, Matrix.Identity);

            TLCli.X = tmp.X;
            TLCli.Y = tmp.Y;

            Game.MenuMan.FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Text), TLCli, Col);
            Game.MenuMan.FontSpriteBatch.End();
        }

        public void RenderNearestTime(Player P)
        {
            // Places the label 1 unit along X and 3.2 units up Z from the player, showing the name
            // and then the time to the ball.
            RenderTextInWorldSpace(new Vector3(P.GetPos().X+ 1, P.GetPos().Y, P.GetPos().Z+3.2f), P.Info.mName + " " + P.mTimeToBall.ToString(), Color.White);
        }

        /// <summary>
        /// Draws the controller highlight under a player and a name sprite beside it, with Loc
        /// giving position and facing. Returns early unless both the game and this renderer are
        /// active. Tint is set back to white at the end, so later sprites using the Basic effect
        /// are not coloured.
        /// </summary>
        public void RenderHighlight(ref Matrix Loc, Player P)
        {
            if (!Game.GameMan.GameActive)
                return;

            if (!mActive)
                return;

            // Scales the sprite to 0.624 in X and Y before Loc is applied. The scale therefore
            // acts in the player's local frame, and Loc's rotation and translation follow it.
            Matrix Pos = Matrix.Identity;
            Pos.M11 = 0.624f;
            Pos.M22 = 0.624f;
            Pos.M33 = 1.0f;

            Matrix.Multiply(ref Pos, ref Loc, out Pos);

            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(HighlightColours[P.mPlayerControlled].ToVector4());

            if (P.mState == Player.PlayerState.eHeading )
            {
                Game.GameRenderer.RenderSprite(ref Pos, HeadHighTex, Game.GameRenderer.Basic);
            }
            else
            {
                // The filled sprite goes first with alpha from FilledHighFrac, where 0.5 gives
                // byte 127. The full-colour outline is then drawn over it.
                if( P.UseFilledHigh )
                {
                    Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(new Color( HighlightColours[P.mPlayerControlled].R, HighlightColours[P.mPlayerControlled].G, HighlightColours[P.mPlayerControlled].B, (byte)(255f * P.FilledHighFrac) ).ToVector4());
                    Game.GameRenderer.RenderSprite(ref Pos, FilledHighTex, Game.GameRenderer.Basic);
                }

                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(HighlightColours[P.mPlayerControlled].ToVector4());
                Game.GameRenderer.RenderSprite(ref Pos, HighTex, Game.GameRenderer.Basic);
            }


            // The name sprite is scaled 1.44 by 0.6 and starts at the highlight's translation,
            // without the player's rotation.
            Matrix Name = Matrix.CreateScale(1.44f, 0.6f, 1.0f);
            Name.Translation = Pos.Translation;

            // Camera mode 2 moves the name 1.2 units down X and turns it -90 degrees about Z. The
            // translation is zeroed before multiplying so the scale and rotation act about the
            // origin, and ColMat then adds the shifted position back. Other modes only move it 1.2
            // units down Y.
            if (Game.GameSettings.CameraMode == 2)
            {
                Name.M41 -= 1.2f;
                Matrix ColMat = Matrix.CreateRotationZ(-MathHelper.PiOver2);
                ColMat.Translation = Name.Translation;
                Name.M41 = Name.M42 = Name.M43 = 0;
                Matrix.Multiply(ref Name, ref ColMat, out Name);

            }
            else
            {
                Name.M42 -= 1.2f;
            }

            Game.GameRenderer.RenderSprite(ref Name, P.mNameTex, Game.GameRenderer.Basic);

            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());

        }

        /// <summary>
        /// Draws the highlight outline at Loc through BasicNoZ, with alpha falling as the edge
        /// distance grows. ((30 - dist) / 30) * 180 + 70 gives 250 at dist 0, 160 at 15 and 70 at
        /// 30. Tint is reset to white afterwards.
        /// </summary>
        private void RenderOffScreenMarker( float dist, ref Matrix Loc, Player P )
        {
            Matrix Pos = Matrix.Identity;
            Pos.M11 = 0.624f;
            Pos.M22 = 0.624f;
            Pos.M33 = 1.0f;
            Matrix.Multiply(ref Pos, ref Loc, out Pos);

            Color highlight = HighlightColours[P.mPlayerControlled];


            Game.GameRenderer.BasicNoZ.Parameters["TintColor"].SetValue(new Color(highlight.R, highlight.G, highlight.B, (byte)(((30.0f - dist) / 30.0f) * 180 + 70)).ToVector4());

            Game.GameRenderer.RenderSprite(ref Pos, HighTex, Game.GameRenderer.BasicNoZ);

            Game.GameRenderer.BasicNoZ.Parameters["TintColor"].SetValue(Color.White.ToVector4());
        }


        /// <summary>
        /// Draws the whole-body mesh and the hair for one player with the given world matrix. The
        /// bone transforms are whatever the animation player last computed, which in frame order is
        /// the update in RenderAnimChars. Each effect pass is applied once per mesh, and then every
        /// part of that mesh is drawn.
        /// </summary>
        public void RenderAnimChar(ref Matrix Loc, Player P, bool ShadowPass)
        {
            Matrix World = Loc;
            
            Matrix[] SkinTrans = P.mAnimationPlayer.GetSkinTransforms();

            // The lit skinned effect is used when ShadowPass is true, and the normal-depth palette
            // effect otherwise.
            Effect Lighting = Game.GameRenderer.SkinnedModelNormalDepthPal;
            if (ShadowPass)
            {
                Lighting = Game.GameRenderer.SkinnedModelLit;
            }
                

            // Set our effect's parameters.
            Lighting.Parameters["Bones"].SetValue(SkinTrans);
            Lighting.Parameters["World"].SetValue(World);

            // Render the skinned mesh.

                Model Mod = mAnimWhole;

                foreach (ModelMesh mesh in mAnimWhole.Meshes)
                {
                    foreach (EffectPass pass in Lighting.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                            Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                            // Draw the primitive.

                            Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            Game.GameRenderer.DIPCallCount++;
                        }
                    }
                }

                Model hair = mHair[P.Info.mHairModelIndex];
                if (hair != null)
                {
                    foreach (ModelMesh mesh in hair.Meshes)
                    {
                        foreach (EffectPass pass in Lighting.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                // Draw the primitive.

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }
                    }
                }
            
        }


        /// <summary>
        /// Batched depth pass. For each queued player it updates the animation with a weight and
        /// height scale, copies the skin transforms into a shared bone array and the location into
        /// a world array, and draws every five players with one call per effect pass. A final
        /// partial batch covers the remainder. Hair is then drawn one player at a time, because
        /// each player picks their own hair mesh.
        /// </summary>
        public void RenderAnimChars()
        {
            int InstanceCount = 5;

            // Each copy owns 11 consecutive bone slots, so the player in batch slot 2 writes slots
            // 22 to 32. The copy relies on each skin transform array holding no more than 11
            // matrices.
            int NumBonesInModel = 11;

            int ModelsToRenderCount = 0;

            Matrix[] BoneTransforms = new Matrix[InstanceCount * NumBonesInModel];
            Matrix[] Worlds = new Matrix[InstanceCount];

            Effect Lighting = Game.GameRenderer.SkinnedModelNormalDepthPalVFetch;

                foreach (Player P in mPlayersToRender)
                {
                    // Weight scales X and Y, and height over 1.8 scales Z. A height of 1.8 gives a
                    // Z factor of 1; a height of 1.98 gives 1.1.
                    Matrix Scale = Matrix.CreateScale(P.Info.mWeight, P.Info.mWeight, P.Info.mHeight / 1.8f);

                    // Updating with the scale comes before GetSkinTransforms, and the later colour
                    // and shadow passes read the same transforms.
                    P.mAnimationPlayer.Update(ref Scale);

                    Matrix[] Transforms = P.mAnimationPlayer.GetSkinTransforms();

                    int bone = 0;
                    foreach (Matrix M in Transforms)
                    {
                        BoneTransforms[ModelsToRenderCount * NumBonesInModel + bone++] = M;
                    }

                    Worlds[ModelsToRenderCount] = P.mLocation;

                    ModelsToRenderCount++;

                    // A full batch is uploaded and drawn as one range from WholeInstIndexBuffer,
                    // with vertex and primitive counts equal to the single mesh's counts times
                    // five.
                    if (ModelsToRenderCount == InstanceCount)
                    {
                        Lighting.Parameters["Bones"].SetValue(BoneTransforms);
                        Lighting.Parameters["WorldInsts"].SetValue(Worlds);
                        Lighting.Parameters["VertexCount"].SetValue(mAnimWhole.Meshes[0].MeshParts[0].NumVertices);

                        Game.graphics.GraphicsDevice.Indices = WholeInstIndexBuffer;
                        Game.graphics.GraphicsDevice.SetVertexBuffer(mAnimWhole.Meshes[0].MeshParts[0].VertexBuffer);

                        foreach (EffectPass pass in Lighting.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mAnimWhole.Meshes[0].MeshParts[0].NumVertices * ModelsToRenderCount, 0, mAnimWhole.Meshes[0].MeshParts[0].PrimitiveCount * ModelsToRenderCount);

                            Game.GameRenderer.DIPCallCount++;
                        }

                        ModelsToRenderCount = 0;
                    }
                    
                }

                // Leftover players are drawn with smaller counts: with 22 queued, four full
                // batches leave 2, drawn with counts times 2. The arrays still hold the previous
                // batch's entries beyond slot 1, but the draw range covers only these two copies.
                if (ModelsToRenderCount > 0)
                {
                    Lighting.Parameters["Bones"].SetValue(BoneTransforms);
                    Lighting.Parameters["WorldInsts"].SetValue(Worlds);
                    Lighting.Parameters["VertexCount"].SetValue(mAnimWhole.Meshes[0].MeshParts[0].NumVertices);

                    Game.graphics.GraphicsDevice.Indices = WholeInstIndexBuffer;
                    Game.graphics.GraphicsDevice.SetVertexBuffer(mAnimWhole.Meshes[0].MeshParts[0].VertexBuffer);

                    foreach (EffectPass pass in Lighting.CurrentTechnique.Passes)
                    {
                        pass.Apply();

                        Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mAnimWhole.Meshes[0].MeshParts[0].NumVertices * ModelsToRenderCount, 0, mAnimWhole.Meshes[0].MeshParts[0].PrimitiveCount * ModelsToRenderCount );
                        Game.GameRenderer.DIPCallCount++;
                    }

                    ModelsToRenderCount = 0;


                }

                // The hair pass reuses the transforms just computed and draws with the non-batched
                // normal-depth effect and each player's own world matrix.
                foreach (Player P in mPlayersToRender)
                {
                    Matrix[] SkinTrans = P.mAnimationPlayer.GetSkinTransforms();

                    Lighting = Game.GameRenderer.SkinnedModelNormalDepthPal;

                    // Set our effect's parameters.
                    Lighting.Parameters["Bones"].SetValue(SkinTrans);
                    Lighting.Parameters["World"].SetValue(P.mLocation);

                    Model hair = mHair[P.Info.mHairModelIndex];

                    if (hair != null)
                    {
                        foreach (ModelMesh mesh in hair.Meshes)
                        {
                            foreach (EffectPass pass in Lighting.CurrentTechnique.Passes)
                            {
                                pass.Apply();

                                foreach (ModelMeshPart part in mesh.MeshParts)
                                {
                                    Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                    Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                    // Draw the primitive.

                                    Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                    Game.GameRenderer.DIPCallCount++;
                                }
                            }
                        }
                    }
                }
            
        }

        /// <summary>
        /// Colour pass over Players, taking each kit from Strips at the same index, so Strips must
        /// be at least as long. For each player it sets the bones and world once, then draws the
        /// body, shorts, an optional shirt-back number, feet and head. It switches technique and
        /// texture between them on the same SkinnedModelAll effect. A second loop draws hair with
        /// the palette-lit effect.
        /// </summary>
        public void RenderAnimatingChars(List<Player> Players, List<Strip> Strips)
        {
            Effect Lighting = Game.GameRenderer.SkinnedModelAll;

            int Count = 0;

            foreach (Player P in Players)
            {

                Strip Strip = Strips[Count++];

                    Matrix[] SkinTrans = P.mAnimationPlayer.GetSkinTransforms();

                    Lighting.CurrentTechnique = Lighting.Techniques["SkinnedModelPalTechnique1"];

                    Lighting.Parameters["Bones"].SetValue(SkinTrans);
                    Lighting.Parameters["World"].SetValue(P.mLocation);
                    

                    // Five-colour palette in fixed slots: shirt, base shirt, second shorts, base
                    // shorts, number. A number colour with zero alpha is replaced by white in slot
                    // 4, and the same zero alpha skips the shirt-back number below.
                    Vector4[] Colours = new Vector4[5];
                    Colours[0] = Strip.ShirtColor.ToVector4();
                    Colours[1] = Strip.BaseShirtColor.ToVector4();
                    Colours[2] = Strip.SecondShortColor.ToVector4();
                    Colours[3] = Strip.BaseShortColor.ToVector4();
                    Colours[4] = Strip.NumberColor.ToVector4();

                    if (Strip.NumberColor.A == 0)
                    {
                        Colours[4] = Color.White.ToVector4();
                    }

                    Lighting.Parameters["Color"].SetValue(Colours);
                    // ShirtStyle must cast to 0 to 7 to index mStripTex.
                    Lighting.Parameters["Texture"].SetValue(mStripTex[(int)Strip.ShirtStyle]);

                    // Render the skinned mesh.

                    foreach (ModelMesh mesh in mAnimMesh.Meshes)
                    {
                        EffectPass pass = Lighting.CurrentTechnique.Passes[0];
                        {
                            pass.Apply();

                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                // Draw the primitive.

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }

                    }


                    Lighting.Parameters["Texture"].SetValue(mShortTex[(int)Strip.ShortStyle]);
                    Lighting.CurrentTechnique = Lighting.Techniques["SkinnedModelPalTechnique2"];

                    // Render the skinned mesh.

                    foreach (ModelMesh mesh in mAnimShortsMesh.Meshes)
                    {
                        EffectPass pass = Lighting.CurrentTechnique.Passes[0];
                        {
                            pass.Apply();

                            // Only the first mesh part of each shorts mesh is drawn, with only the
                            // technique's first pass.
                            ModelMeshPart part = mesh.MeshParts[0];
                            {
                                Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                // Draw the primitive.

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }

                    }


                        if (Strip.NumberColor.A != 0)
                        {
                            // The number decal uses the player's own number texture and a ZOffset
                            // of 0.0025. The offset is reset to 0 straight after, so later parts
                            // are not shifted.
                            Lighting.CurrentTechnique = Lighting.Techniques["SkinnedModelLitTechniqueCol4"];
                            Lighting.Parameters["Texture"].SetValue(P.mShirtNumTex);
                            Lighting.Parameters["ZOffset"].SetValue(0.0025f);

                            foreach (ModelMesh mesh in mAnimShirtBack.Meshes)
                            {
                                EffectPass pass = Lighting.CurrentTechnique.Passes[0];
                                {
                                    pass.Apply();

                                    ModelMeshPart part = mesh.MeshParts[0];
                                    {
                                        Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                        Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                        // Draw the primitive.

                                        Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                        Game.GameRenderer.DIPCallCount++;
                                    }
                                }

                            }

                            Lighting.Parameters["ZOffset"].SetValue(0f);
                        }

                    // The feet and head share the plain lit technique, and ZOffset is 0 whichever
                    // branch ran above.
                    Lighting.CurrentTechnique = Lighting.Techniques["SkinnedModelLitTechnique"];
                    Lighting.Parameters["ZOffset"].SetValue(0f);


                    Lighting.Parameters["Texture"].SetValue(BootTex);

                    // Render the skinned mesh.

                    foreach (ModelMesh mesh in mAnimFeetMesh.Meshes)
                    {
                        EffectPass pass = Lighting.CurrentTechnique.Passes[0];
                        {
                            pass.Apply();

                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                // Draw the primitive.

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }

                    }

                    // The modulo wraps the face index: with five faces, index 7 selects slot 2.
                    Lighting.Parameters["Texture"].SetValue(mHeadTex[P.Info.mHeadTextureIndex % mHeadTex.Length]);

                    foreach (ModelMesh mesh in mAnimHeadMesh.Meshes)
                    {
                        EffectPass pass = Lighting.CurrentTechnique.Passes[0];
                        {
                            pass.Apply();

                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                // Draw the primitive.

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }

                    }

            }

            

            // Hair pass. ZOffset 0.0001 is set once for all players and is not reset in this
            // method.
            Lighting = Game.GameRenderer.SkinnedModelPalLit;
            Lighting.Parameters["ZOffset"].SetValue(0.0001f);

            foreach (Player P in Players)
            {
                // Each player's HairInfo supplies the texture and a two-entry palette, base first
                // and highlight second. mHairIndex must be 0 to 23.
                HairInfo HI = mHairList[P.Info.mHairIndex];

                Model hair = mHair[P.Info.mHairModelIndex];

                if (hair != null)
                {
                    Matrix[] SkinTrans = P.mAnimationPlayer.GetSkinTransforms();

                    Vector4[] HairPal = new Vector4[2];
                    HairPal[0] = HI.BaseColour.ToVector4();
                    HairPal[1] = HI.HighlightColour.ToVector4();

                    Lighting.Parameters["Color"].SetValue(HairPal);
                    Lighting.Parameters["Bones"].SetValue(SkinTrans);
                    Lighting.Parameters["World"].SetValue(P.mLocation);
                    Lighting.Parameters["Texture"].SetValue(HI.HairTex);

                    foreach (ModelMesh mesh in hair.Meshes)
                    {
                        foreach (EffectPass pass in Lighting.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.Indices = part.IndexBuffer;
                                Game.graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);


                                // Draw the primitive.

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;
                            }
                        }
                    }
                }
            }

            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

            
        }

        

        /// <summary>
        /// Culls one player and queues it with its kit. At half time and full time, players past
        /// the tunnel side's stand offset are dropped; the home team's stand definitions are used
        /// for both teams. A sphere of radius 1, centred 1 unit above the player, must pass
        /// SphereIntersects before the player is queued.
        /// </summary>
        public void Render(Player P)
        {
            if( !mActive )
                return;

            if (Game.GameMan.GameState == GameManager.eGameState.HalfTime || Game.GameMan.GameState == GameManager.eGameState.FullTime)
            {
                // With the tunnel on the positive X side, players beyond WorldDims.X plus stand
                // 2's offset are dropped. Otherwise, players below minus stand 3's offset are
                // dropped.
                if (Game.PitchRend.GetTunnelPos().X > 0.0f)
                {
                    if (P.GetPos().X > Game.PitchRend.WorldDims.X + Game.GameMan.HomeTeam.TeamDefinition.StandDefs[2].adoffset)
                    {
                        return;
                    }
                }
                else
                {
                    if (P.GetPos().X < -Game.GameMan.HomeTeam.TeamDefinition.StandDefs[3].adoffset)
                    {
                        return;
                    }
                }
            }
            

            Vector3 bspos = P.GetPos();
            bspos.Z += 1;

            BoundingSphere bs = new BoundingSphere(bspos, 1.0f);
            if( Game.GameRenderer.SphereIntersects(ref bs))
            {
                // The kit index is HomeTeamKit for home players and AwayTeamKit for away players,
                // looked up in the player's own team definition. GKKits replaces Kits for
                // goalkeepers.
                Strip Strip = P.mOurTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit];
            
                if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
                {
                    Strip = P.mOurTeam.TeamDefinition.GKKits[Game.GameMan.HomeTeamKit];
                }

                if (!P.mHome)
                {
                    Strip = P.mOurTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit];

                    if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        Strip = P.mOurTeam.TeamDefinition.GKKits[Game.GameMan.AwayTeamKit];
                    }
                }

                // Both lists are appended together, so index n in each refers to the same player.
                Game.PlayerRend.mPlayersToRender.Add(P);
                Game.PlayerRend.mPlayersToRenderStrip.Add(Strip);
            }

            
        }

        /// <summary>
        /// Calls PrepareForRender on every player of both teams, queued or not, then chooses the
        /// frame's targets and, in one case, runs the depth pre-pass. Unless it returns early, it
        /// ends bound to GameRenderTarget2, cleared to white, with DepthRenderTarget added as a
        /// second target when MRT is available.
        /// </summary>
        public void PreRenderPlayerLists()
        {
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                P.PrepareForRender();
            }

            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                P.PrepareForRender();
            }

            Color back = Color.White;

            // When the menu screen is hidden with its transition finished, or does not clear the
            // screen, the game target is cleared to white, and the depth pre-pass and the
            // officials' and ball pre-render run. A visible clearing screen only clears the game
            // target and returns. A hidden screen still in transition falls through without the
            // pre-pass.
            if ((Game.MenuMan.CurrentScreen.IsHidden == true && Game.MenuMan.TransitionTimer <= 0) || Game.MenuMan.CurrentScreen.ClearScreen == false)
            {
                Game.graphics.GraphicsDevice.SetRenderTarget(Game.MenuMan.GameRenderTarget);
                Game.graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.White, 1.0f, 0);

                RenderAnimChars();

                

                    Game.GameMan.mOfficials.PreRenderExtras();

                    if (Game.GameMan.GameActive)
                    {
                        Game.GameMan.MatchBall.PreRender();
                    }
            }
            else if( !Game.MenuMan.CurrentScreen.IsHidden)
            {
                Game.graphics.GraphicsDevice.SetRenderTarget(Game.MenuMan.GameRenderTarget);
                Game.graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, back, 1.0f, 0);

                return;
            }

            Game.graphics.GraphicsDevice.SetRenderTarget(Game.MenuMan.GameRenderTarget2);

            if (Game.GameRenderer.CanUseMRT())
            {
                Game.graphics.GraphicsDevice.SetRenderTargets(Game.MenuMan.GameRenderTarget2, Game.MenuMan.DepthRenderTarget);
            }
            Game.graphics.GraphicsDevice.Clear(back);
        }

        /// <summary>
        /// Draws a marker only for a player whose radius 1 sphere, 1 unit above them, fails
        /// SphereIntersects. The marker sits on the ray from the player toward mLookAtPos, at dist
        /// + 0.7 * (20 - dist) / 20, where dist is EdgePosition's result. Dist 10 places it 10.35
        /// units along, and dist 20 exactly 20.
        /// </summary>
        private void CheckForOffScreenMarker(Player P)
        {
            Vector3 pos = P.mLocation.Translation;
            pos.Z += 1;

            BoundingSphere sphere = new BoundingSphere(pos, 1.0f);

            if (!Game.GameRenderer.SphereIntersects(ref sphere))
            {
                Vector3 lookat = Game.GameRenderer.mLookAtPos - P.mLocation.Translation;
                lookat.Normalize();

                Ray ray = new Ray(P.mLocation.Translation, lookat);
                float dist = Game.GameRenderer.EdgePosition(ray);

                Matrix Pos = Matrix.Identity;

                // The marker faces the kick direction when the kick vector is longer than 0.1,
                // using atan2(x, -y) minus pi about Z; a kick vector of (1, 0) gives pi/2 - pi =
                // -pi/2. Otherwise it keeps the player's own orientation, whose translation is
                // replaced below.
                if (P.mKickVec.Length() > 0.1f)
                {
                    float r = (float)(Math.Atan2(P.mKickVec.X, -P.mKickVec.Y) - MathHelper.Pi);
                    Pos = Matrix.CreateRotationZ(r);
                }
                else
                {
                    Pos = P.mLocation;
                }

                Pos.Translation = P.mLocation.Translation + (dist + 0.7f * ((20.0f - dist) / 20.0f) ) * lookat;

                RenderOffScreenMarker(dist, ref Pos, P);
            }
        }

        /// <summary>
        /// Draws the queued players' colour pass and the officials' extras, then highlights for
        /// controlled players outside half time and full time, then stencilled shadows, and clears
        /// both queues. Off-screen markers are checked afterwards for every controlled player on
        /// both teams, whether queued or not.
        /// </summary>
        public void RenderPlayerLists()
        {
            AnimRenderTimer.Start();

            RenderAnimatingChars(mPlayersToRender, mPlayersToRenderStrip);

            Game.GameMan.mOfficials.RenderExtras();

            // highlight
            if (Game.GameMan.GameState != GameManager.eGameState.HalfTime && Game.GameMan.GameState != GameManager.eGameState.FullTime)
            {
                foreach (Player P in mPlayersToRender)
                {
                    if (P.mPlayerControlled != -1)
                    {
                        if (P.mKickVec.Length() > 0.1f)
                        {
                            // The highlight faces the kick direction by the same angle rule as the
                            // off-screen marker and is raised 0.1 in Z above the player.
                            float r = (float)(Math.Atan2(P.mKickVec.X, -P.mKickVec.Y) - MathHelper.Pi);
                            Matrix m = Matrix.CreateRotationZ(r);
                            m.M41 = P.mLocation.M41;
                            m.M42 = P.mLocation.M42;
                            m.M43 = P.mLocation.M43 + 0.1f;
                            Game.PlayerRend.RenderHighlight(ref m, P);
                        }
                        else
                        {
                            Matrix m = P.mLocation;
                            m.M43 = m.M43 + 0.1f;
                            Game.PlayerRend.RenderHighlight(ref m, P);
                        }
                    }
                }
            }

            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

            // Each player's location is multiplied by the shadow projection matrix and drawn
            // through RenderAnimChar with the lit effect.
            Matrix shadprojmat = Game.GameRenderer.CurrentShadProjMat();

            // ShadowStencil draws a pixel only where the stencil is 0 and then inverts it. A pixel
            // covered by several shadow triangles or players is therefore written once.
            Game.graphics.GraphicsDevice.DepthStencilState = ShadowStencil;

            // shadows

            foreach (Player P in mPlayersToRender)
            {
                Matrix World;

                Matrix.Multiply(ref P.mLocation, ref shadprojmat, out World);

                RenderAnimChar(ref World, P, true);
            }

            // Restores the default depth-stencil state so later draws are not stencil tested.
            Game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;


            // Clearing must follow the shadow loop, which still iterates mPlayersToRender. Render
            // calls refill both lists before the next pre-pass.
            mPlayersToRender.Clear();
            mPlayersToRenderStrip.Clear();

            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

            

            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                if (P.mPlayerControlled >= 0)
                {
                    CheckForOffScreenMarker(P);
                }
            }

            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                if (P.mPlayerControlled >= 0)
                {
                    CheckForOffScreenMarker(P);
                }
            }




            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }
            
            AnimRenderTimer.Stop();

            AnimRenderTimer.Reset();

            spewoutput = false;
        }

        /// <summary>
        /// Started at the top of RenderPlayerLists, and stopped and reset at its end.
        /// </summary>
        private Stopwatch AnimRenderTimer = new Stopwatch();

        /// <summary>
        /// Shared static state. Reference 0 with Equal relies on the stencil being 0 wherever no
        /// shadow has been drawn yet.
        /// </summary>
        private static readonly DepthStencilState ShadowStencil = new DepthStencilState() { StencilEnable = true, ReferenceStencil = 0, StencilFunction = CompareFunction.Equal, StencilPass = StencilOperation.Invert };

        

        public void Update()
        {
        }
    }
}
