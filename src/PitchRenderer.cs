/*
 * Builds and draws the stadium around a football pitch: the grass and its markings, both goals
 * with projected shadows, corner flags, four parametric stands with ad boards, walls, steps,
 * roofs, seats and an animated crowd, and a sky dome. LoadGraphicsContent loads textures and
 * models and generates a random crowd-culling texture. InitializeStandDefinitions clamps the home
 * team's pitch size and stand definitions, places one StandValues per pitch side and calls
 * InitValues, which precomputes every world matrix and bounding box for that stand. Each frame,
 * Render (only while mActive is set) projects the view frustum onto the ground and draws the
 * pitch, lines and goals within that rectangle. It then advances the ad and crowd animation
 * counters and draws each stand from its cached matrices, skipping sections outside the view.
 * Stand geometry lives in a local frame with X along the pitch side, negative Y pointing away from
 * the pitch and Z up, and LocMat carries it into world space.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Fitba
{
    public class PitchRenderer
    {

        /// <summary>
        /// Pitch surface and marking textures; RenderLines draws the markings as scaled sprites,
        /// and the grass and wear textures go to RenderPitch together with one of the grass pattern
        /// textures.
        /// </summary>
        Texture2D mGrassTex;
        Texture2D mLineTex;
        Texture2D mSpotTex;
        Texture2D mCornerTex;
        Texture2D mCircleTex;
        Texture2D mDTex;
        Texture2D mGrassWear;

        /// <summary>
        /// mWoodwork textures the crossbar and posts; mWhiteWall is used for every stand wall cube
        /// and for the hand-built side walls.
        /// </summary>
        Texture2D mWoodwork;
        Texture2D mWhiteWall;

        /// <summary>
        /// Step, seat and roof textures; the roof and pattern textures are tiled through texture
        /// matrices in RenderStand (2×2 on the roof, 3×2 on the front roof strip).
        /// </summary>
        Texture2D mStepsTex;
        Texture2D mSeatOnlyTex;
        Texture2D mRoofTex;
        Texture2D mRoofPatternTex;

        /// <summary>
        /// Alpha8 lookup texture, 16 texels wide and 2048 tall, filled in LoadGraphicsContent so
        /// that row r has floor(r·16/2047) of its 16 columns set to 0xFF; row 0 has none set and
        /// the last row has all of them. RenderStand binds it as UserTexture2 on the crowd effect.
        /// </summary>
        Texture2D mCrowdCullTex;

        /// <summary>
        /// Passes only where the stencil value is still 0 and increments it on pass, so once a
        /// pixel has been darkened by a shadow, later shadow geometry covering the same pixel fails
        /// the test and cannot darken it again until the stencil is cleared.
        /// </summary>
        static readonly DepthStencilState mShadowStencil = new DepthStencilState { StencilEnable = true, ReferenceStencil = 0x00, StencilFunction = CompareFunction.Equal, StencilPass = StencilOperation.Increment };

        /// <summary>
        /// Single-sheet crowd textures that RenderStand draws from; the sheet is addressed by
        /// texture offsets, with eight columns chosen per row and frames chosen through the W
        /// component of the per-sprite vector.
        /// </summary>
        Texture2D mCrowdCelebAsOneTex;
        Texture2D mCrowdIdleAsOneTex;
        
        /// <summary>
        /// Five-frame crowd textures, loaded as CelebFrame1..5 and IdleFrame1..5.
        /// </summary>
        Texture2D[] mCrowdCelebTex = new Texture2D[5];
        Texture2D[] mCrowdIdleTex = new Texture2D[5];

        Model mTunnelModel;

        /// <summary>
        /// Four pitch stripe patterns, loaded as LineTest1..4; Render picks one with PitchPattern
        /// modulo the array length, so any pattern number maps to a valid entry.
        /// </summary>
        public Texture2D[] mGrassPattern = new Texture2D[4];

        /// <summary>
        /// One texture per file found under Gfx/Ads, in the order Directory.GetFiles returns them;
        /// RenderStand reads the entry at (int)mFrameIndex, which Render wraps back to 0 once it
        /// reaches Count.
        /// </summary>
        public List<Texture2D> mAdFrames = new List<Texture2D>();

        /// <summary>
        /// Advances by 0.4 per second in Render, so each ad texture stays on the boards for 2.5
        /// seconds before the next one is shown.
        /// </summary>
        float mFrameIndex;
        /// <summary>
        /// Advances by 3 per second and wraps at 5; RenderStand turns its integer part, plus a
        /// per-row offset, into one of five crowd animation frames.
        /// </summary>
        float mCrowdTexIndex;

        /// <summary>
        /// Render draws nothing while this is false; Init clears it.
        /// </summary>
        public bool mActive;

        /// <summary>
        /// Background models drawn by RenderSkyDome, all centred on the middle of the pitch.
        /// </summary>
        Model mSkyDome;
        Model mGround;
        Model mCityScape;
        
        /// <summary>
        /// Texture matrix for the sky dome; only its translation (M41, M42) changes, randomised by
        /// ReInitSkyTex and scrolled slowly in RenderSkyDome.
        /// </summary>
        Matrix SkyTexmat = Matrix.Identity;

        /// <summary>
        /// Pitch width along X and length along Y; InitializeStandDefinitions replaces it with the
        /// home team's PitchSize after clamping that between MinWorldDims and MaxWorldDims.
        /// </summary>
        public Vector2 WorldDims = new Vector2(68, 100);
        public Vector2 MinWorldDims = new Vector2(50, 93);
        public Vector2 MaxWorldDims = new Vector2(75, 115);

        public Vector2 RenderWorldDims = new Vector2(6, 8);

        /// <summary>
        /// Models for the corner flags and goal nets, loaded in LoadGraphicsContent.
        /// </summary>
        Model mCornerFlag;

        Model mNets;

        /// <summary>
        /// Caches render values for each stand
        /// </summary>
        public class StandValues
        {
            /// <summary>
            /// Caches everything RenderStand needs for one stand: bounding boxes for culling, world
            /// matrices for each piece, and the world positions of each seat and crowd row.
            /// InitValues fills it, and PitchRenderer keeps one per pitch side in StandVals.
            /// </summary>
            public StandValues() { }

            // Bounding calculations
            public Matrix LocMat = Matrix.Identity;
            /// <summary>
            /// Length of the stand along its local X. InitializeStandDefinitions sets it to the
            /// pitch side plus the ad offsets of the two neighbouring stands, and this must happen
            /// before InitValues because every section width is derived from it.
            /// </summary>
            public float Width = 1f;

            // World matrices for each bit of the stand
            public Matrix[] AdMats = null;

            /// <summary>
            /// One cube matrix per stand section for the front wall, the back wall, the tilted
            /// steps quad, the roof quad and the vertical strip along the roof's front edge.
            /// </summary>
            public Matrix[] FrontWallMats = null;
            public Matrix[] BackWallMats = null;
            public Matrix[] StepsMats = null;
            public Matrix[] RoofMats = null;
            public Matrix[] FrontRoofMats = null;

            /// <summary>
            /// World matrix for the tunnel model, set only when the definition has a tunnel.
            /// </summary>
            public Matrix mTunnelMat = Matrix.Identity;

            /// <summary>
            /// In the tunnel section the front wall and the two lowest seat and crowd rows are
            /// split around a gap. These hold the right-hand pieces, with ExtraSeatMats and
            /// ExtraCrowdMats indexed by row 0 and 1.
            /// </summary>
            public Matrix ExtraWallMat = Matrix.Identity;
            public Matrix[] ExtraSeatMats = new Matrix[2];
            public Matrix[] ExtraCrowdMats = new Matrix[2];

            /// <summary>
            /// SeatMats holds one full matrix per section, taken from row 2, and SeatVecs[section,
            /// row] holds the world position of each row. RenderStand copies the section matrix and
            /// swaps in each row's translation, because all rows in a section share the same
            /// rotation and scale.
            /// </summary>
            public Matrix[] SeatMats = null;
            public Vector3[,] SeatVecs = null;

            /// <summary>
            /// Same layout as SeatMats and SeatVecs, but with a deeper quad and positions half a
            /// unit higher, used for the crowd sprites.
            /// </summary>
            public Matrix[] CrowdMats = null;
            public Vector3[,] CrowdVecs = null;

        
            /// <summary>
            /// Box bounds the whole stand for a first culling test; SectionBoxes has one box per
            /// stand section, in section order, and RenderStand turns them into its per-section
            /// visibility flags.
            /// </summary>
            public BoundingBox Box;
            public List<BoundingBox> SectionBoxes = new List<BoundingBox>();

            // Predefine some values to save loads of recreation

            //local vars for evaluation
            public Vector3 V1, V2, RV1, RV2, MinVec, MaxVec;

            /// <summary>
            /// Offsets along local Y (names ending in o) and heights along Z (ending in h) that
            /// InitValues derives in sequence. They are fields so that RenderStand can reuse wdo,
            /// rwdo and rwdh when it builds the side walls.
            /// </summary>
            public float adh;
            public float ado;
            public float wdo;
            public float seatstarth;

            public float sdo;
            public float sdh;
            public float seatstarto;
            public float seatendo;
            public float rearoffset;
            public float rearheight;

            public float seatendh;
            public float rwdo;
            public float rwdh;
            public float rdh;
            public float prdh;
            public float delta;
            public float prearoffset;

            /// <summary>
            /// Crowd density multiplier from GetCapacityFactor; RenderStand multiplies it into each
            /// row's fill amount, so 0 leaves the stand empty.
            /// </summary>
            public float CapacityFactor;

            /// <summary>
            /// Derives the stand's geometry front to back (ad board, front wall, steps, rear wall,
            /// roof), then builds the boxes and every matrix array. Each value feeds the next one,
            /// so the order of the assignments matters. It reads Game.PitchRend for the capacity
            /// factor and the shared seat and tunnel rotations.
            /// </summary>
            public void InitValues(StandDefinition StandDef)
            {
                CapacityFactor = Game.PitchRend.GetCapacityFactor(StandDef);

                // The ad board is a quad of half-height adheight/2 tilted by adpitch, so its
                // centre sits sin·h/2 above the ground and cos·h/2 behind the ad line. With
                // adheight 1.35, adpitch 0.4π and adoffset 4: adh ≈ 0.951·0.675 ≈ 0.642 and ado ≈
                // −0.209 − 4 = −4.209.
                adh = (float)(Math.Sin(StandDef.adpitch) * StandDef.adheight * 0.5);
                ado = -(float)(Math.Cos(StandDef.adpitch) * StandDef.adheight * 0.5) - StandDef.adoffset;
                // 2·ado + adoffset is the rear edge of the tilted board; the front wall sits 0.1
                // behind that. Example continued: −8.418 + 4 − 0.1 = −4.518.
                wdo = (2 * ado) + StandDef.adoffset - 0.1f;
                seatstarth = StandDef.frontwallheight - 0.5f;

                // Centre of the steps quad: half the stand's horizontal run behind the wall. With
                // standheight 12 and standpitch 0.2π (cos 0.809, sin 0.588): sdo ≈ −4.518 − 4.854
                // − 0.1 = −9.472, and sdh ≈ 3.527 + 1.0 = 4.527.
                sdo = wdo - (float)(Math.Cos(StandDef.standpitch) * StandDef.standheight * 0.5) - 0.1f;
                sdh = (float)(Math.Sin(StandDef.standpitch) * StandDef.standheight * 0.5 + seatstarth);
                // Seat rows are spread linearly from seatstarto to seatendo, the front and back of
                // the full horizontal run; the example gives −4.618 to about −14.326.
                seatstarto = wdo - 0.1f;
                seatendo = wdo - (float)(Math.Cos(StandDef.standpitch) * StandDef.standheight) - 0.1f;
                // Back edge of the steps (about −14.326 in the example). It is used for the rear
                // wall here and later shifted forward for the roof.
                rearoffset = sdo - (float)(Math.Cos(StandDef.standpitch) * StandDef.standheight * 0.5);

                // Height of the top of the steps: about 7.053 + 1.0 = 8.053 in the example; the
                // rear wall stands on this.
                rearheight = (StandDef.standheight * (float)Math.Sin(StandDef.standpitch)) + seatstarth;
                seatstarth += 0.5f;

                // Top seat-row height, measured from the raised start (1.5 + 7.053 ≈ 8.553 in the
                // example).
                seatendh = seatstarth + (float)(Math.Sin(StandDef.standpitch) * StandDef.standheight);

                // The rear wall cube is centred 0.1 behind the steps and at half its own height
                // above rearheight.
                rwdo = rearoffset - 0.1f;
                rwdh = rearheight + StandDef.rearwallheight * 0.5f;

                // Roof centre height: top of the rear wall minus half the roof's vertical drop.
                // prdh subtracts the full drop and gives the height of the roof's front edge; a
                // negative roofpitch makes the sine negative, so the roof rises toward the pitch.
                rdh = StandDef.rearwallheight + rearheight - (float)(Math.Sin(StandDef.roofpitch) * StandDef.roofheight * 0.5);
                prdh = StandDef.rearwallheight + rearheight - (float)(Math.Sin(StandDef.roofpitch) * StandDef.roofheight);


                // Half the roof's horizontal run. Adding it to the negative rearoffset moves the
                // roof centre toward the pitch, and prearoffset adds another half, reaching the
                // roof's front edge where the front strip hangs.
                delta = StandDef.roofheight * (float)Math.Cos(StandDef.roofpitch) * 0.5f;

                rearoffset += delta;
                prearoffset = rearoffset + delta;

        
                // Opposite corners of the stand's local volume: from the ad line at ground level
                // to 6 units behind the roof centre and 4 above the rear height. Sorting the two
                // transformed corners per axis gives a valid box because every LocMat set up in
                // InitializeStandDefinitions only turns about Z in quarter turns and translates.
                V1 = new Vector3(-Width * 0.5f, -StandDef.adoffset, 0f);
                V2 = new Vector3(Width * 0.5f, (rearoffset - 6f), rearheight + 4f);

                RV1 = new Vector3();
                RV2 = new Vector3();

                // Both bounds start at the first corner; each axis then moves the larger or
                // smaller bound to the second corner's value.
                MinVec = MaxVec = RV1 = Vector3.Transform(V1, LocMat);
                RV2 = Vector3.Transform(V2, LocMat);
                
                if (RV1.X < RV2.X)
                    MaxVec.X = RV2.X;
                else
                    MinVec.X = RV2.X;
                
                if (RV1.Y < RV2.Y)
                    MaxVec.Y = RV2.Y;
                else
                    MinVec.Y = RV2.Y;
                
                if (RV1.Z < RV2.Z)
                    MaxVec.Z = RV2.Z;
                else
                    MinVec.Z = RV2.Z;

                Box = new BoundingBox(MinVec, MaxVec);

                // Now do up the sections
                SectionBoxes.Clear();

                // Each section keeps the Y and Z extent of the whole stand and takes an equal
                // slice of X. For example, Width 76 with 5 sections gives 15.2-wide slices
                // starting at −38. BoundingBox is a struct, so each Add stores a copy of
                // TempBoundingBox.
                BoundingBox TempBoundingBox = new BoundingBox();
                
                float SectionWidth = Width / StandDef.NumStandSection;
                for (int i = 0; i < StandDef.NumStandSection; ++i)
                {                    
                    V1.X = -Width * 0.5f + i * SectionWidth;
                    V2.X = V1.X + SectionWidth;
                    
                    MinVec = MaxVec = RV1 = Vector3.Transform(V1, LocMat);                    
                    RV2 = Vector3.Transform(V2, LocMat);

                    if (RV1.X < RV2.X)
                        MaxVec.X = RV2.X;
                    else
                        MinVec.X = RV2.X;

                    if (RV1.Y < RV2.Y)
                        MaxVec.Y = RV2.Y;
                    else
                        MinVec.Y = RV2.Y;

                    if (RV1.Z < RV2.Z)
                        MaxVec.Z = RV2.Z;
                    else
                        MinVec.Z = RV2.Z;

                    TempBoundingBox.Max = MaxVec;
                    TempBoundingBox.Min = MinVec;

                    SectionBoxes.Add(TempBoundingBox);
                }

                Matrix temp = Matrix.Identity;
                Matrix temp2 = Matrix.Identity;

                // Negative rotations about local X tilt the flat quads back, away from the pitch,
                // by each part's pitch angle.
                Matrix AdMat = Matrix.CreateRotationX(-StandDef.adpitch);
                Matrix standpitchmat = Matrix.CreateRotationX(-StandDef.standpitch);
                Matrix WorldMat = Matrix.Identity;
                Matrix roofpitchmat = Matrix.CreateRotationX(-StandDef.roofpitch);

                // 0.66 rows per unit of stand height, truncated wherever it is used as a count:
                // standheight 12 gives 7.92, so 7 rows (dd 0..6). The minimum height of 5 gives
                // 3.3, so 3 rows, which guarantees that row 2 exists for SeatMats and CrowdMats.
                float numsteps = StandDef.standheight * 0.66f;

                int numads = StandDef.NumAdSections;
                // Translation to the centre of each of the numads equal slots along X, at the ad
                // board's offset and height. With Width 76 and 9 ads, each slot is about 8.44 wide
                // and slot 0 is centred at 4.22 − 38 = −33.78.
                Matrix[] BoundingMats = new Matrix[numads];
                float aboffset = (Width * 0.5f) / numads;

                for (int i = numads - 1; i >= 0; i--)
                {
                    BoundingMats[i] = Matrix.CreateTranslation(aboffset + Width * (i - numads * 0.5f) / numads, ado, adh);
                }

                // Half a slot wide and half the board height; this scale is combined with the tilt
                // in the ad loop below.
                WorldMat.M11 = Width / (2 * numads);
                WorldMat.M22 = StandDef.adheight * 0.5f;

                // The tunnel takes the middle ad slot ((int)(9·0.5) = 4 for nine ads), so that
                // slot is also skipped for ad boards below.
                if (StandDef.HasTunnel)
                {
                    int index = (int)(StandDef.NumStandSection * 0.5f);
                    index = (int)(StandDef.NumAdSections * 0.5f);

                    // The slot translation is reused with unit scale, shifted 2 units along local
                    // +Y toward the pitch and dropped to ground level.
                    Matrix temp3 = BoundingMats[index];
                    temp3.M11 = 1; temp3.M22 = 1; temp3.M33 = 1;
                    temp3.M42 += 2.0f;
                    temp3.M43 = 0.0f;

                    Matrix.Multiply(ref temp3, ref LocMat, out temp);

                    // XNA multiplies row vectors, so the tunnel model is first turned by
                    // TunnelRotMat, then placed by the slot translation and finally by LocMat.
                    Matrix.Multiply(ref Game.PitchRend.TunnelRotMat, ref temp, out mTunnelMat);
                    
                }


                // Boards are built only when adheight is above MinAdSize. Because SanityCheck
                // clamps adheight to at least that value, a board at exactly the minimum leaves
                // AdMats null and RenderStand draws no boards for that stand.
                if (StandDef.adheight > StandDefinition.MinAdSize)
                {   
                    AdMats = new Matrix[numads];

                    for (int i = numads - 1; i>=0; i--)
                    {       
                        // The tunnel slot keeps the default all-zero Matrix; RenderStand applies
                        // the same index test and never draws it.
                        if (i != (int)(numads * 0.5f) || !StandDef.HasTunnel)
                        {  
                            Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp2);
                            
                            // Scale, then tilt, then the slot translation and LocMat, so each
                            // board pivots about its own centre before it is placed.
                            Matrix.Multiply(ref WorldMat, ref AdMat, out temp);

                            Matrix.Multiply(ref temp, ref temp2, out AdMats[i]);
                        }
                    }
                }
                else
                {
                    AdMats = null;
                }

                // From here on numads counts stand sections. The same centring formula is reused,
                // and each part below overwrites M42 and M43 of these translations before
                // multiplying, so every loop depends on setting both values first.
                numads = StandDef.NumStandSection;
                aboffset = (Width * 0.5f) / numads;

                float ftemp;

                BoundingMats = new Matrix[numads];

                aboffset = (Width * 0.5f) / numads;

                for (int i = numads - 1; i >= 0; i--)
                {
                    BoundingMats[i] = Matrix.CreateTranslation(aboffset + Width * (i - numads * 0.5f) / numads, ado, adh);
                }

                // Wall cubes are half a section wide, 0.1 thick and half the wall height, centred
                // at half height on the wdo line.
                FrontWallMats = new Matrix[numads];      
                    
                for (int i = numads - 1; i >= 0; i--)
                {
                    if (i != (int)(numads * 0.5f) || !StandDef.HasTunnel)
                    {
                        WorldMat.M11 = Width / (2 * numads);
                        WorldMat.M22 = 0.1f;
                        WorldMat.M33 = StandDef.frontwallheight * 0.5f;

                        BoundingMats[i].M43 = StandDef.frontwallheight * 0.5f;
                        BoundingMats[i].M42 = wdo;

                        Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp);

                        Matrix.Multiply(ref WorldMat, ref temp, out FrontWallMats[i]);
                    }
                    else
                    {
                        // The tunnel section's wall is split into two pieces with a 3.3-unit gap.
                        // With a section 15.2 wide (aboffset 7.6), sofar = 7.6 − 1.65 = 5.95; the
                        // pieces are centred 4.625 either side of the section centre with
                        // half-width 2.975, leaving the central 3.3 open.
                        float small = 3.3f;
                        float sofar = aboffset - small * 0.5f;

                        ftemp = BoundingMats[i].M41;

                        BoundingMats[i].M41 = ftemp - sofar * 0.5f - small * 0.5f;
                        
                        WorldMat.M11 = sofar * 0.5f;
                        WorldMat.M22 = 0.1f;
                        WorldMat.M33 = StandDef.frontwallheight * 0.5f;

                        BoundingMats[i].M43 = StandDef.frontwallheight * 0.5f;
                        BoundingMats[i].M42 = wdo;

                        Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp);
                        Matrix.Multiply(ref WorldMat, ref temp, out FrontWallMats[i]);


                        // The right-hand piece reuses the same scale and goes into ExtraWallMat.
                        BoundingMats[i].M41 = ftemp + sofar * 0.5f + small * 0.5f;
                        Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp);
                        Matrix.Multiply(ref WorldMat, ref temp, out ExtraWallMat);


                        // Restores the section centre and the full half-width so that later
                        // sections and the back wall, steps and seat loops use the unsplit
                        // section.
                        BoundingMats[i].M41 = ftemp;
                        
                        WorldMat.M11 = Width / (2 * numads);
                    }
                }

                // Back walls reuse the half-section width left in WorldMat.M11 by the front wall
                // loop; only thickness, height and placement change.
                BackWallMats = new Matrix[numads];

                for (int i = numads - 1; i >= 0; i--)
                {
                    WorldMat.M22 = 0.1f;
                    WorldMat.M33 = StandDef.rearwallheight * 0.5f;
                    BoundingMats[i].M43 = rwdh;
                    BoundingMats[i].M42 = rwdo;

                    Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp);
                    Matrix.Multiply(ref WorldMat, ref temp, out BackWallMats[i]);
                }

                StepsMats = new Matrix[numads];

                // Copy of above, but need to change worldmat
                for (int i = numads - 1; i >= 0; i--)
                {
                    // Steps are a quad half the stand height long, tilted by standpitch and
                    // centred at (sdo, sdh).
                    WorldMat.M22 = StandDef.standheight * 0.5f;

                    BoundingMats[i].M42 = sdo;
                    BoundingMats[i].M43 = sdh;

                    Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp);
                    Matrix.Multiply(ref WorldMat, ref standpitchmat, out temp2);
                    // Now calculate world matrix
                    Matrix.Multiply(ref temp2, ref temp, out StepsMats[i]);

                }

                // Roof matrices are built only when roofheight is positive, and RenderStand checks
                // the same condition before reading them.
                if (StandDef.roofheight > 0)
                {
                    WorldMat.M22 = StandDef.roofheight * 0.5f;

                    RoofMats = new Matrix[numads];

                    // Now the other roof stuff
                    for (int i = numads - 1; i >= 0; i--)
                    {
                        BoundingMats[i].M42 = rearoffset;
                        BoundingMats[i].M43 = rdh;

                        Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp);
                        Matrix.Multiply(ref WorldMat, ref roofpitchmat, out temp2);
                        // Now calculate world matrix
                        Matrix.Multiply(ref temp2, ref temp, out RoofMats[i]);

                    }

                    // Front roof strip: one unit tall, turned −90° about X to hang vertically,
                    // centred at the roof's front edge and 0.5 below prdh so that its top meets
                    // the roof edge.
                    WorldMat.M22 = 0.5f;

                    FrontRoofMats = new Matrix[numads];

                    for (int i = numads - 1; i >= 0; i--)
                    {
                        BoundingMats[i].M42 = prearoffset;
                        BoundingMats[i].M43 = prdh - 0.5f;

                        temp = Matrix.CreateRotationX(-(float)Math.PI * 0.5f); // calcing size when along z axis to match front rows

                        Matrix.Multiply(ref BoundingMats[i], ref LocMat, out temp2);
                        Matrix.Multiply(ref WorldMat, ref temp, out temp);
                        // Now calculate world matrix
                        Matrix.Multiply(ref temp, ref temp2, out FrontRoofMats[i]);
                    }
                }

                // Seat rows are 90% of a section wide and 0.4 deep, oriented by the shared
                // seatRotMat; the crowd matrix below differs only in depth 1.
                WorldMat.M11 *= 0.90000004f;
                WorldMat.M22 = 0.4f;

                Matrix steprowcale;
                Matrix.Multiply(ref WorldMat, ref Game.PitchRend.seatRotMat, out steprowcale);
            
                WorldMat.M22 = 1f;

                Matrix crowdMat;
                Matrix.Multiply(ref WorldMat, ref Game.PitchRend.seatRotMat, out crowdMat);

                // Position arrays have one column per whole row; the row count is the truncated
                // numsteps.
                SeatMats = new Matrix[numads];
                SeatVecs = new Vector3[numads, (int)numsteps];
                CrowdMats = new Matrix[numads];
                CrowdVecs = new Vector3[numads, (int)numsteps];
    
                // Row dd sits at fraction (dd + 0.25)/numsteps of the way from the front to the
                // back of the seating, interpolated in both offset and height. With 7.92 steps,
                // row 0 is at about 0.032 and row 6 at about 0.789.
                for (int i = numads - 1; i >= 0; i--)
                {
                    steprowcale.M41 = BoundingMats[i].M41;

                    for (int dd = (int)(numsteps - 1); dd >= 0; dd--)
                    {
                        float halfdd = (dd + 0.25f) / numsteps;

                        // In the tunnel section, rows 0 and 1 are split like the front wall. The
                        // piece width is sofar·0.9, SeatVecs gets the left piece's world position,
                        // and ExtraSeatMats gets the full matrix of the right piece.
                        if (i == (int)(numads * 0.5f) && StandDef.HasTunnel && dd <= 1)
                        {
                            float small = 3.3f;
                            float sofar = aboffset - small * 0.5f;
                            ftemp = steprowcale.M41;

                            WorldMat.M11 = 0.5f * sofar * 0.90000004f;
                            WorldMat.M22 = 0.4f;

                            Matrix.Multiply(ref WorldMat, ref Game.PitchRend.seatRotMat, out temp);

                            // Now calcualte the world vecs
                            temp.M41 = ftemp - sofar * 0.5f - small * 0.5f;
                            temp.M42 = seatstarto + (seatendo - seatstarto) * halfdd;
                            temp.M43 = seatstarth + (seatendh - seatstarth) * halfdd;

                            Vector3 TempVec = temp.Translation;

                            Vector3.Transform(ref TempVec, ref LocMat, out SeatVecs[i, dd]);

                            temp.M41 = ftemp + sofar * 0.5f + small * 0.5f;

                            Matrix.Multiply(ref temp, ref LocMat, out ExtraSeatMats[dd]);
                        }
                        else
                        {
                            steprowcale.M42 = seatstarto + (seatendo - seatstarto) * halfdd;
                            steprowcale.M43 = seatstarth + (seatendh - seatstarth) * halfdd;

                            // Now calcualte the world vecs
                            Vector3 Vec = steprowcale.Translation;

                            Vector3.Transform(ref Vec, ref LocMat, out SeatVecs[i, dd]);

                            // Only row 2 stores a full matrix. The tunnel rows 0 and 1 have a
                            // different scale, and every other row only needs its position.
                            if (dd == 2)
                                Matrix.Multiply(ref steprowcale, ref LocMat, out SeatMats[i]);
                        }
                    }
                }

                // The crowd sits half a unit above the seats
                for (int i = numads - 1; i >= 0; i--)
                {
                    // Mirrors the seat loop with a unit-deep quad raised 0.5, filling CrowdVecs,
                    // CrowdMats and ExtraCrowdMats.
                    crowdMat.M41 = BoundingMats[i].M41;

                    for (int dd = (int)(numsteps - 1); dd >= 0; dd--)
                    {
                        float halfdd = (dd + 0.25f) / numsteps;

                        if (i == (int)(numads * 0.5f) && StandDef.HasTunnel && dd <= 1)
                        {
                            float small = 3.3f;
                            float sofar = aboffset - small * 0.5f;
                            ftemp = crowdMat.M41;

                            WorldMat.M11 = 0.5f * sofar * 0.90000004f;
                            WorldMat.M22 = 1f;

                            Matrix.Multiply(ref WorldMat, ref Game.PitchRend.seatRotMat, out temp);

                            temp.M41 = ftemp - sofar * 0.5f - small * 0.5f;
                            temp.M42 = seatstarto + (seatendo - seatstarto) * halfdd;
                            temp.M43 = seatstarth + (seatendh - seatstarth) * halfdd + 0.5f;

                            Vector3 TempVec = temp.Translation;

                            Vector3.Transform(ref TempVec, ref LocMat, out CrowdVecs[i, dd]);

                            temp.M41 = ftemp + sofar * 0.5f + small * 0.5f;

                            Matrix.Multiply(ref temp, ref LocMat, out ExtraCrowdMats[dd]);
                        }
                        else
                        {
                            crowdMat.M42 = seatstarto + (seatendo - seatstarto) * halfdd;
                            crowdMat.M43 = seatstarth + (seatendh - seatstarth) * halfdd + 0.5f;

                            Vector3 Vec = crowdMat.Translation;

                            Vector3.Transform(ref Vec, ref LocMat, out CrowdVecs[i, dd]);

                            if (dd == 2)
                                Matrix.Multiply(ref crowdMat, ref LocMat, out CrowdMats[i]);
                        }
                    }
                }
            }
        } 

        
        /// <summary>
        /// Describes the shape of a stand, and is used in renderstand
        /// </summary>
        public class StandDefinition
        {
            public StandDefinition()
            { }

            // These params all change the shape of the stand
            public float standheight = 12f;
            /// <summary>
            /// Pitch angles are in radians and heights in world units; SanityCheck clamps all of
            /// them to the static limits below.
            /// </summary>
            public float standpitch = 0.2f * (float)Math.PI;
            public float adheight = 1.35f;
            public float adpitch = 0.4f * (float)Math.PI;
            public float adoffset = 2f;

            public float frontwallheight = 1.5f;
            public float rearwallheight = 1.8f;

            public float roofpitch = -0.05f * (float)Math.PI;
            public float roofheight = 12f;

            /// <summary>
            /// Section counts along the stand; NumStandSection also sets how many culling boxes and
            /// wall, step and roof pieces a stand gets.
            /// </summary>
            public int NumAdSections = 9;
            public int NumStandSection = 5;

            /// <summary>
            /// A tunnel replaces the middle ad slot and splits the middle section's front wall and
            /// lowest two seat and crowd rows around a 3.3-unit gap.
            /// </summary>
            public bool HasTunnel = false;

            /// <summary>
            /// Selects the away-team formula in GetCapacityFactor.
            /// </summary>
            public bool AwayStand = false;

            /// <summary>
            /// Inclusive clamp ranges applied by SanityCheck; being static, they are shared by all
            /// definitions.
            /// </summary>
            public static float MinStandHeight = 5f;
            public static float MaxStandHeight = 35f;
            public static float MinStandPitch = 0.09f;
            public static float MaxStandPitch = 0.92f;
            public static float MinFrontWallHeight = 1f;
            public static float MaxFrontWallHeight = 5f;
            public static float MinRearWallHeight = 2f;
            public static float MaxRearWallHeight = 9f;
            public static float MinAdSize = 0.8f;
            public static float MaxAdSize = 3f;
            public static float MinRoofPitch = -0.5f;
            public static float MaxRoofPitch = 0.6f;
            public static float MinRoofSize = 0.0f;
            public static float MaxRoofSize = 18f;
            public static float MinAdOffset = 4f;
            public static float MaxAdOffset = 14f;

            /// <summary>
            /// Overwrites every shape field and both flags of s with this definition's values.
            /// </summary>
            public void CopyTo(StandDefinition s)
            {
                s.standheight = standheight;
                s.standpitch = standpitch;
                s.adheight = adheight;
                s.adpitch = adpitch;
                s.adoffset = adoffset;

                s.frontwallheight = frontwallheight;
                s.rearwallheight = rearwallheight;

                s.roofpitch = roofpitch;
                s.roofheight = roofheight;

                s.NumAdSections = NumAdSections;
                s.NumStandSection = NumStandSection;
                s.HasTunnel = HasTunnel;
                                
                s.AwayStand = AwayStand;
            }

            /// <summary>
            /// Clamps each parameter into range, then applies rules that couple parameters. The
            /// roof rules use the clamped values, and the roof length is capped before the roof
            /// pitch is. Example: a 12-unit stand at 0.2π has a 9.708 horizontal run, so a 12-unit
            /// roof at −0.05π (run 11.85) is cut to 9.708/0.988 ≈ 9.83.
            /// </summary>
            public void SanityCheck()
            {
                if (standheight < MinStandHeight) standheight = MinStandHeight;
                if (standheight > MaxStandHeight) standheight = MaxStandHeight;
                if (standpitch < MinStandPitch) standpitch = MinStandPitch;
                if (standpitch > MaxStandPitch) standpitch = MaxStandPitch;
                if (frontwallheight < MinFrontWallHeight) frontwallheight = MinFrontWallHeight;
                if (frontwallheight > MaxFrontWallHeight) frontwallheight = MaxFrontWallHeight;
                if (rearwallheight < MinRearWallHeight) rearwallheight = MinRearWallHeight;
                if (rearwallheight > MaxRearWallHeight) rearwallheight = MaxRearWallHeight;
                if (adheight < MinAdSize) adheight = MinAdSize;
                if (adheight > MaxAdSize) adheight = MaxAdSize;
                if (roofpitch < MinRoofPitch) roofpitch = MinRoofPitch;
                if (roofpitch > MaxRoofPitch) roofpitch = MaxRoofPitch;
                if (roofheight < MinRoofSize) roofheight = MinRoofSize;
                if (roofheight > MaxRoofSize) roofheight = MaxRoofSize;
                if (adoffset < MinAdOffset) adoffset = MinAdOffset;
                if (adoffset > MaxAdOffset) adoffset = MaxAdOffset;

                // Now do some more complex checks

                // Ad must be smaller than the front wall
                if (adheight > frontwallheight) adheight = frontwallheight;

                //The roof mustn't intersect the seats
                if ((float)(Math.Cos(standpitch) * standheight) < (roofheight * (float)Math.Cos(roofpitch)))
                    roofheight = (float)(Math.Cos(standpitch) * standheight) / (float)Math.Cos(roofpitch);

                //The roof mustn't intersect the seats
                if (roofpitch > standpitch)
                    roofpitch = standpitch;
            }
        }

        /// <summary>
        /// One entry per pitch side, matched by index to the home team's StandDefs: 0 at Y = 0, 1
        /// at Y = WorldDims.Y, 2 at X = WorldDims.X and 3 at X = 0.
        /// </summary>
        public StandValues[] StandVals = new StandValues[] { new StandValues(), new StandValues(), new StandValues(), new StandValues() };


        public PitchRenderer()
        {
        }

        /// <summary>
        /// Shared by every StandValues through Game.PitchRend: seat and crowd quads are turned 108°
        /// about X, and the tunnel model is turned −90° about Z.
        /// </summary>
        Matrix seatRotMat = Matrix.CreateRotationX((float)Math.PI * 0.6f);
        Matrix TunnelRotMat = Matrix.CreateRotationZ((float)Math.PI * -0.5f);

        /// <summary>
        /// Half-turn texture matrix for the ad boards and the steps texture.
        /// </summary>
        Matrix TexRotMat2 = Matrix.CreateRotationZ((float)Math.PI);

        /// <summary>
        /// Second palette entry for the seats, after the home kit's shirt colour.
        /// </summary>
        Color SecondSeatColor = new Color(32, 32, 32);



        bool Initialized = false;

        /// <summary>
        /// Does nothing unless loadAllContent is set. Init runs only once because of the
        /// Initialized flag, while every asset is reloaded on each call with the flag set.
        /// </summary>
        public void LoadGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {
            if (loadAllContent)
            {
                if (!Initialized)
                    Init();

                mGrassTex = ContentMan.Load<Texture2D>("Gfx/Pitch/Grass11");
                mLineTex = ContentMan.Load<Texture2D>("Gfx/Pitch/line");
                mSpotTex = ContentMan.Load<Texture2D>("Gfx/Pitch/spot");
                mCornerTex = ContentMan.Load<Texture2D>("Gfx/Pitch/cornerline");
                mDTex = ContentMan.Load<Texture2D>("Gfx/Pitch/PenAreaD");
                mCircleTex = ContentMan.Load<Texture2D>("Gfx/Pitch/CentreCircleQuarter");
                mGrassWear = ContentMan.Load<Texture2D>("Gfx/Pitch/PitchWear");
                
                mWoodwork = ContentMan.Load<Texture2D>("Gfx/Pitch/Woodwork");
                mWhiteWall = ContentMan.Load<Texture2D>("Gfx/Pitch/WhiteWall");

                mStepsTex = ContentMan.Load<Texture2D>("Gfx/Pitch/SeatTex");
                mSeatOnlyTex = ContentMan.Load<Texture2D>("Gfx/Pitch/Seats");
                mRoofTex = ContentMan.Load<Texture2D>("Gfx/Pitch/RoofTex");
                mRoofPatternTex = ContentMan.Load<Texture2D>("Gfx/Pitch/Pattern");

                // Frame files are numbered from 1, so index i loads frame i + 1.
                for (int i = 0; i < 5; i++)
                {
                    mCrowdCelebTex[i] = ContentMan.Load<Texture2D>("Gfx/Pitch/CelebFrame" + (i + 1).ToString());
                    mCrowdIdleTex[i] = ContentMan.Load<Texture2D>("Gfx/Pitch/IdleFrame" + (i + 1).ToString());
                }

                mCrowdCelebAsOneTex = ContentMan.Load<Texture2D>("Gfx/Pitch/AllCeleb");
                mCrowdIdleAsOneTex = ContentMan.Load<Texture2D>("Gfx/Pitch/AllIdle");
                

                for (int i = 0; i < mGrassPattern.Length; i++)
                {
                    mGrassPattern[i] = ContentMan.Load<Texture2D>("Gfx/Pitch/LineTest" + (i + 1).ToString());
                }
                
                // Need the ads
                string[] AdFileList = System.IO.Directory.GetFiles(System.IO.Path.Combine(AppContext.BaseDirectory, ContentMan.RootDirectory, "Gfx/Ads/"));

                Texture2D tempTexture;
                foreach (string f in AdFileList)
                {
                    int posn = f.LastIndexOf('.');
                    int rposn = f.Length - posn;

                    string cleanName = "Gfx/Ads/" + System.IO.Path.GetFileNameWithoutExtension(f);

                    tempTexture = ContentMan.Load<Texture2D>(cleanName);

                    if (tempTexture != null)
                    {
                        mAdFrames.Add(tempTexture);
                    }
                }

                mTunnelModel = ContentMan.Load<Model>("Gfx/Pitch/Tunnel");
                mSkyDome = ContentMan.Load<Model>("Gfx/Pitch/Skydome");
                mGround = ContentMan.Load<Model>("Gfx/Pitch/Ground");
                mCityScape = ContentMan.Load<Model>("Gfx/Pitch/CityScape");
                mCornerFlag = ContentMan.Load<Model>("Gfx/Pitch/CornerFlag");
                mNets = ContentMan.Load<Model>("Gfx/Pitch/Nets");


                // Builds the crowd-culling texture row by row: each row clears a random set of
                // distinct bits from a 16-bit mask and writes 0xFF or 0 per column.
                mCrowdCullTex = new Texture2D(Game.graphics.GraphicsDevice, 16, 2048, false, SurfaceFormat.Alpha8);

                // Now generate a temporary data arrary and write it out
                byte[] TempData = new byte[mCrowdCullTex.Width * mCrowdCullTex.Height];

                // Now for generating the texture for culling
                int ii, currbit, last, next;
                Random trand = new Random();
                byte[] RandArray = new byte[1];

                // Row r clears 16 − floor(r·16/2047) bits. Row 0 clears all 16; row 1023 (testnum
                // 7) clears 9 and keeps 7; row 2047 clears none.
                for (ii = 0; ii < mCrowdCullTex.Height; ii++)
                {
                    // The random test is designed to force the sides of the screen up first
                    // and it is designed to run out right around 16 pixels
                    int testnum = (int)((ii * 16.0f) / (mCrowdCullTex.Height - 1.0f));

                    // The mask starts with all bits set. Each pass takes a random bit index 0..15
                    // from the low four bits of a random byte, retries until it hits a bit still
                    // set, then clears it, so the passes always clear distinct bits.
                    last = Int32.MaxValue;
                    for (int test = 16; test > testnum; test--)
                    {
                        trand.NextBytes(RandArray);
                        next = RandArray[0] & (16 - 1);
                        
                        while ((last & (1 << next)) == 0)
                        {
                            trand.NextBytes(RandArray);
                            next = RandArray[0] & (16 - 1);
                        }
                        last &= ~(1 << next);
                    }

                    for (currbit = 0; currbit < 16; currbit++)
                    {
                        if ((last & (1 << currbit)) != 0)
                        {
                            TempData[(ii * mCrowdCullTex.Width + currbit)] = 0xff;
                            
                        }
                        else
                        {
                            TempData[(ii * mCrowdCullTex.Width + currbit)] = 0x00;
                        }
                    }
                }

                // Make 0 be always off (completely) cos it is big and noticable and we need it to be for the halfby row way
                TempData[0] = 0x00;

                // Now stomp it into the buffer
                mCrowdCullTex.SetData<byte>(TempData);               
            }
        }

        /// <summary>
        /// Returns a point 5 units outside the touchline at midfield, on the X = WorldDims.X side
        /// (stand 2) unless stand 3 has a tunnel, in which case it uses X = −5.
        /// </summary>
        public Vector3 GetTunnelPos()
        {
            Vector3 TempPos = new Vector3(WorldDims.X + 5, WorldDims.Y * 0.5f, 0f);

            if (Game.GameMan.HomeTeam.TeamDefinition.StandDefs.Length > 3 && Game.GameMan.HomeTeam.TeamDefinition.StandDefs[3].HasTunnel)
            {
                TempPos.X = -5;
            }

            return TempPos;
        }


        /// <summary>
        /// Must run after the home team is set and before any stand is drawn. It expects at least
        /// four stand definitions, reads sdef[0..3] directly, clamps them in place, places the four
        /// stands and rebuilds their cached values.
        /// </summary>
        public void InitializeStandDefinitions()
        {
            #region Initializing New Stadium

            // Start with workable values
            if (Game.GameMan.HomeTeam.TeamDefinition.PitchSize.X < Game.PitchRend.MinWorldDims.X)
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.X = Game.PitchRend.MinWorldDims.X;

            if (Game.GameMan.HomeTeam.TeamDefinition.PitchSize.Y < Game.PitchRend.MinWorldDims.Y)
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.Y = Game.PitchRend.MinWorldDims.Y;

            if (Game.GameMan.HomeTeam.TeamDefinition.PitchSize.X > Game.PitchRend.MaxWorldDims.X)
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.X = Game.PitchRend.MaxWorldDims.X;

            if (Game.GameMan.HomeTeam.TeamDefinition.PitchSize.Y > Game.PitchRend.MaxWorldDims.Y)
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.Y = Game.PitchRend.MaxWorldDims.Y;



            // Copies the clamped pitch size; every later placement and line position uses
            // WorldDims.
            Game.PitchRend.WorldDims = Game.GameMan.HomeTeam.TeamDefinition.PitchSize;

            Matrix worldmat = Matrix.CreateScale(1f);

            // Clamps the home team's definitions in place, so the stored values change as well.
            StandDefinition[] sdef = Game.GameMan.HomeTeam.TeamDefinition.StandDefs;
            foreach (StandDefinition sd in sdef)
                sd.SanityCheck();

            // Now set up transform as well

            Matrix worldpack = worldmat;

            // Stand 0 is unrotated, centred on the pitch width at Y = 0, with its local −Y facing
            // away from the pitch. Its width covers the pitch plus the ad offsets of stands 2 and
            // 3, e.g. 68 + 4 + 4 = 76.
            worldpack.M41 = WorldDims.X * 0.5f;
            StandVals[0].LocMat = worldpack;
            StandVals[0].Width = WorldDims.X + sdef[2].adoffset + sdef[3].adoffset;

            // Stand 1 is turned a half-turn and placed at the far end, so its local −Y points to
            // world +Y.
            worldpack = Matrix.CreateRotationZ((float)Math.PI) * worldmat;
            worldpack.M41 = WorldDims.X * 0.5f;
            worldpack.M42 = WorldDims.Y;
            StandVals[1].LocMat = worldpack;
            StandVals[1].Width = WorldDims.X + sdef[2].adoffset + sdef[3].adoffset;


            // Stand 2 is turned a quarter-turn so its local −Y points to world +X, placed at X =
            // WorldDims.X, and spans the pitch length plus the end stands' ad offsets.
            worldpack = Matrix.CreateRotationZ((float)Math.PI * 0.5f);
            worldmat = Matrix.CreateScale(1f);
            worldpack = Matrix.CreateRotationZ((float)Math.PI * 0.5f) * worldmat;
            worldpack.M41 = WorldDims.X;
            worldpack.M42 = WorldDims.Y * 0.5f;
            StandVals[2].LocMat = worldpack;
            StandVals[2].Width = WorldDims.Y + sdef[0].adoffset + sdef[1].adoffset;


            // Stand 3 is turned three quarter-turns so its local −Y points to world −X, at X = 0.
            worldpack = Matrix.CreateRotationZ((float)Math.PI * 1.5f) * worldmat;
            worldpack.M41 = 0;
            worldpack.M42 = WorldDims.Y * 0.5f;
            StandVals[3].LocMat = worldpack;
            StandVals[3].Width = WorldDims.Y + sdef[0].adoffset + sdef[1].adoffset;
          
  

            // Runs after all four LocMat and Width values are set, because InitValues reads both.
            for (int i = 0; i < 4; ++i)
            {
                StandVals[i].InitValues(sdef[i]);
            }

            // Resets the crowd state once the stands have been rebuilt.
            Game.GameMan.mCrowd.ReSet();

            // During a game the light direction gets a random horizontal heading from SetPieceRand
            // and a Z of 0.5 + brightness·4, which is 4.5 since brightness is 1.
            if (Game.GameMan.GameActive)
            {
                // Sunshine check
                Game.GameRenderer.brightness = 1f;

                Vector2 temp = new Vector2((float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f,
                                        (float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f);
                    temp.Normalize();
                    Game.GameRenderer.LightDir.X = temp.X;
                    Game.GameRenderer.LightDir.Y = temp.Y;
                    Game.GameRenderer.LightDir.Z = 0.5f + Game.GameRenderer.brightness * 4f;
            }
            else
            {
                Game.GameRenderer.brightness = 1f;
            }
            #endregion
        }

        public void Init()
        {
            if (Initialized) return;

            Initialized = true;
           
            mActive = false;
        }

        public void ReInitSkyTex()
        {
            // Random texture offsets in [0, 1) for the sky dome, drawn from SetPieceRand.
            SkyTexmat.M41 = (float)Game.GameMan.SetPieceRand.NextDouble();
            SkyTexmat.M42 = (float)Game.GameMan.SetPieceRand.NextDouble();
        }

        /// <summary>
        /// Draws the ground, sky and city models centred on the pitch with culling off. Only the
        /// sky uses the scrolled texture matrix, which then advances by 0.0005 and 0.0003 per
        /// second. Culling is set back to counter-clockwise at the end.
        /// </summary>
        public void RenderSkyDome()
        {
            Matrix tempmat = Matrix.Identity;
            tempmat.M41 = WorldDims.X * 0.5f;
            tempmat.M42 = WorldDims.Y * 0.5f;

            Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            Game.GameRenderer.RenderModel(ref tempmat, mGround, Game.GameRenderer.Basic);

            Game.GameRenderer.Basic.Parameters["TexMat"].SetValue(SkyTexmat);
            Game.GameRenderer.RenderModel(ref tempmat, mSkyDome, Game.GameRenderer.Basic);

            Game.GameRenderer.Basic.Parameters["TexMat"].SetValue(Matrix.Identity);
            Game.GameRenderer.RenderModel(ref tempmat, mCityScape, Game.GameRenderer.Basic);

            SkyTexmat.M41 += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.0005f;
            SkyTexmat.M42 += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.0003f;

            Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Tests a 1.5-tall box at each corner against the view. Culling is switched off before the
        /// first visible flag and restored only if at least one flag was drawn.
        /// </summary>
        public void RenderCornerFlags()
        {
            Vector3[] Corners = new Vector3[] { new Vector3(0f, 0f, 0f),
                                                new Vector3(0f, WorldDims.Y, 0f),
                                                new Vector3(WorldDims.X, 0f, 0f),
                                                new Vector3(WorldDims.X, WorldDims.Y, 0f)};

            Matrix mat = Matrix.Identity;

            BoundingBox bb;
            bool CullOn = false;

            for (int i = 0; i < 4; ++i)
            {
                bb = new BoundingBox(Corners[i], new Vector3(Corners[i].X, Corners[i].Y, 1.5f));

                if (Game.GameRenderer.BoxIntersects(ref bb))
                {
                    if (!CullOn)
                        Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                    mat.Translation = Corners[i];

                    Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());
                    Game.GameRenderer.RenderModel(ref mat, mCornerFlag, Game.GameRenderer.BasicLit);
                    CullOn = true;

                }
            }

            if (CullOn)
                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Crowd density per stand: 15 when there is no away team; for the away stand, six times
        /// the away rating; otherwise three times the home rating plus the away rating. Ratings 3
        /// and 2 give 12 for the away stand and 11 for the others.
        /// </summary>
        private float GetCapacityFactor(StandDefinition StandDef)
        {
            if (Game.GameMan.AwayTeam.TeamDefinition == null) return 15.0f;

            if (StandDef.AwayStand)
                return (Game.GameMan.AwayTeam.TeamDefinition.StarRating * 6.0f);
            else
            {
                return (Game.GameMan.HomeTeam.TeamDefinition.StarRating * 3.0f) + Game.GameMan.AwayTeam.TeamDefinition.StarRating;
            }
        }

        /// <summary>
        /// Hides one roof during play in camera mode 0: stand 3's when CameraMode is 2, otherwise
        /// stand 0's.
        /// </summary>
        private bool ShouldIRenderRoof(int index)
        {
            if (Game.GameMan.GameActive && Game.GameCamera.mMode == 0 && Game.GameSettings.CameraMode == 2 && index == 3)
                return false;

            if (Game.GameMan.GameActive && Game.GameCamera.mMode == 0 && Game.GameSettings.CameraMode != 2 && index == 0)
                return false;

            return true;
        }
                
        /// <summary>
        /// Inefficient Method to Render a Stand
        /// </summary>
        public void RenderStand(StandDefinition StandDef, int index, StandValues StandVal)
        {
            #region STAND RENDER
                        
            // The whole-stand box is tested first; the per-section flags then gate every loop
            // below, and the method returns if no section is visible.
            if (!Game.GameRenderer.BoxIntersects(ref StandVal.Box) || StandDef.NumStandSection == 0)
                return;

            bool[] cansee = new bool[StandDef.NumStandSection];
            bool isVisible = false;
            BoundingBox TempBox = new BoundingBox();
            for (int i = 0; i < StandDef.NumStandSection; ++i)
            {
                TempBox = StandVal.SectionBoxes[i];

                cansee[i] = Game.GameRenderer.BoxIntersects(ref TempBox);
                if (cansee[i]) isVisible = true;
            }

            if (!isVisible)
                return;

            // Two-entry palette for the seat shader: the home first kit's shirt colour, then dark
            // grey.
            Vector4[] ColModData = new Vector4[] {Game.GameMan.HomeTeam.TeamDefinition.Kits[0].BaseShirtColor.ToVector4(), 
                                                  SecondSeatColor.ToVector4()};


            Game.GameRenderer.BasicPalletizerLit.Parameters["Color"].SetValue(ColModData);

            #region Local Variables

            Matrix rotmat1, rotmat2;

            rotmat1 = Matrix.Identity;
            rotmat2 = Matrix.Identity;

            //Set up some constructs
            float numsteps = StandDef.standheight * 0.66f;
            // The steps texture repeats once per four whole rows, e.g. 7 rows give a scale of 1.75
            // along Y.
            float stepTexScale = (int)numsteps * 0.25f;
                        
            Matrix steprowcale = Matrix.CreateScale(1, stepTexScale, 1);

            // The seed depends only on this definition object, so every frame replays the same
            // random sequence and the crowd layout holds still between frames.
            int standseed = StandDef.GetHashCode();
            Random rand = new Random(373+ standseed);

            bool celebrating = false;
            if (Game.GameMan.mCrowd.IsCelebrating(index))
                celebrating = true;

            #endregion
            #region Ad and Tunnel Rendering

            // Ad boards first
            Texture2D currAd = mAdFrames[(int)mFrameIndex];

            // Every board in the stand shows the same ad texture; unlike the walls, the boards are
            // not culled per section.
            int numads = StandDef.NumAdSections;

            // Tunnel 
            if (StandDef.HasTunnel)
            {
                // The tunnel is drawn when its section is visible, then drawn again through the
                // shadow projection with the shadow texture under the single-hit stencil, after
                // which the default depth-stencil state is restored.
                int tunnelSection = (int)(StandDef.NumStandSection * 0.5f);

                if (cansee[tunnelSection])
                {
                    Game.GameRenderer.RenderModel(ref StandVal.mTunnelMat, mTunnelModel, Game.GameRenderer.BasicLit);

                    Matrix shadprojmat = Game.GameRenderer.CurrentShadProjMat();

                    Game.graphics.GraphicsDevice.DepthStencilState = mShadowStencil;


                    Matrix.Multiply(ref StandVal.mTunnelMat, ref shadprojmat, out rotmat1);
                    Game.GameRenderer.RenderModelOverrideTex(ref rotmat1, mTunnelModel, Game.GameRenderer.Basic, Game.PlayerRend.Shadowtex);

                    Game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                }
            }


            // Now go nuts on the ad boards
            if (StandVal.AdMats != null)
            {                
                // Batched pattern used throughout: SetForFastSprite binds a texture and texture
                // matrix, FastRenderSprite queues quads and KickFastSprites draws them, so a batch
                // is flushed before the texture changes.
                Game.GameRenderer.SetForFastSprite(currAd, ref TexRotMat2, Game.GameRenderer.BasicVFetch, 4);
                for (int i = numads - 1; i >= 0; i--)
                {
                    if (i != (int)(numads * 0.5f) || !StandDef.HasTunnel)
                    {
                        Game.GameRenderer.FastRenderSprite(ref StandVal.AdMats[i], Game.GameRenderer.BasicVFetch);
                    }
                }
                Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicVFetch);
            }
            #endregion
            #region Front and Back Wall Rendering
            // From here numads counts stand sections, matching the length of the cached arrays.
            numads = StandDef.NumStandSection;

            //Now for the front facing walls
            Game.GameRenderer.SetForFastCube(mWhiteWall, Game.GameRenderer.BasicLitVFetch);
            
            for (int i = numads - 1; i >= 0; i--)
            {
                if (cansee[i])
                {
                    // The tunnel section draws both halves of the split front wall.
                    if (i != (int)(numads * 0.5f) || !StandDef.HasTunnel)
                        Game.GameRenderer.FastRenderCube(ref StandVal.FrontWallMats[i], Game.GameRenderer.BasicLitVFetch);
                    else
                    {
                        Game.GameRenderer.FastRenderCube(ref StandVal.FrontWallMats[i], Game.GameRenderer.BasicLitVFetch);
                        Game.GameRenderer.FastRenderCube(ref StandVal.ExtraWallMat, Game.GameRenderer.BasicLitVFetch); 
                    }
                }
            }

            // Now to the back walls
            for (int i = numads - 1; i >= 0; i--)
            {
                if (cansee[i])
                    Game.GameRenderer.FastRenderCube(ref StandVal.BackWallMats[i], Game.GameRenderer.BasicLitVFetch);
            }

            Game.GameRenderer.KickFastCubes(Game.GameRenderer.BasicLitVFetch);
            #endregion
            #region Step and Seat rendering
            // The steps texture is half-turned and then stretched along Y by the row-based scale.
            Matrix.Multiply(ref TexRotMat2, ref steprowcale, out rotmat1);
            Game.GameRenderer.SetForFastSprite(mStepsTex, ref rotmat1, Game.GameRenderer.BasicLitVFetch, 4);
            for (int i = numads - 1; i >= 0; i--)
            {   
                if (cansee[i])
                {                        
                    Game.GameRenderer.FastRenderSprite(ref StandVal.StepsMats[i], Game.GameRenderer.BasicLitVFetch);
                }
            }
            #endregion
            #region Roof

            // Disable Culling
            Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // The roof is skipped when the stand has none or when ShouldIRenderRoof hides it for
            // the current camera.
            if (StandDef.roofheight > 0 && ShouldIRenderRoof(index))
            {
                Matrix roofTexMat = Matrix.Identity;
                roofTexMat.M11 = 2.0f; roofTexMat.M22 = 2.0f;

                // Flushes the steps batch before switching to the roof texture.
                Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicLitVFetch);

                Game.GameRenderer.SetForFastSprite(mRoofTex, ref roofTexMat, Game.GameRenderer.BasicLitVFetch, 4);

                for (int i = numads - 1; i >= 0; i--)
                {
                    if (cansee[i])
                    {                        
                            Game.GameRenderer.FastRenderSprite(ref StandVal.RoofMats[i], Game.GameRenderer.BasicLitVFetch);
                    }
                }

                // The front strip tiles its texture 3 times across and keeps the vertical tiling
                // of 2.
                roofTexMat.M11 = 3f;

                Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicLitVFetch);

                Game.GameRenderer.SetForFastSprite(mRoofPatternTex, ref roofTexMat, Game.GameRenderer.BasicLitVFetch, 4);
                
                for (int i = numads - 1; i >= 0; i--)
                {
                    if (cansee[i])
                    {                        
                            Game.GameRenderer.FastRenderSprite(ref StandVal.FrontRoofMats[i], Game.GameRenderer.BasicLitVFetch);
                    }
                }                        
            }
            #endregion
            #region Extra Walls
            // Flushes whichever sprite batch is pending (front roof strips, or the steps when the
            // roof was skipped) before the side walls are drawn directly.
            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicLitVFetch);

            // Specials for left and right walls
            // Left wall
            if (cansee[0])
            {
                // The left end wall is a four-vertex strip in the local X = −Width/2 plane. It
                // runs from the rear wall to the front wall, with its top from rearheight +
                // rearwallheight down to the front wall height and its bottom on the ground, drawn
                // through LocMat and only when the end section is visible.
                VertexPositionNormalTexture[] wallverts = new VertexPositionNormalTexture[4];
                float xo = -StandVal.Width * 0.5f;
                Vector3 pnormal = new Vector3(1, 0, 0);
                wallverts[0] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.rwdo, StandVal.rwdh + StandDef.rearwallheight * 0.5f), pnormal, new Vector2(0, 1));
                wallverts[1] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.wdo, StandDef.frontwallheight), pnormal, new Vector2(1, 1));
                wallverts[2] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.rwdo, 0.0f), pnormal, new Vector2(0, 0));
                wallverts[3] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.wdo, 0), pnormal, new Vector2(1, 0));

                Game.GameRenderer.RenderUserPrims(StandVal.LocMat, mWhiteWall, PrimitiveType.TriangleStrip, wallverts, 2, Game.GameRenderer.BasicLit);
            }

            // Right Wall
            if (cansee[numads-1])
            {
                // The right end wall mirrors the left at +Width/2, tied to the last section's
                // visibility, with the same normal.
                VertexPositionNormalTexture[] wallverts = new VertexPositionNormalTexture[4];
                float xo = StandVal.Width * 0.5f;
                Vector3 pnormal = new Vector3(1, 0, 0);

                wallverts[0] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.rwdo, StandVal.rwdh + StandDef.rearwallheight * 0.5f), pnormal, new Vector2(0, 1));
                wallverts[1] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.wdo, StandDef.frontwallheight), pnormal, new Vector2(1, 1));
                wallverts[2] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.rwdo, 0.0f), pnormal, new Vector2(0, 0));
                wallverts[3] = new VertexPositionNormalTexture(new Vector3(xo, StandVal.wdo, 0), pnormal, new Vector2(1, 0));

                Game.GameRenderer.RenderUserPrims(StandVal.LocMat, mWhiteWall, PrimitiveType.TriangleStrip, wallverts, 2, Game.GameRenderer.BasicLit);
            }
            #endregion
            #region Seat and Crowd Rendering with culling
            Matrix crowdTexMat = Matrix.Identity;

            // Now the seats
            Game.GameRenderer.SetForFastSprite(mSeatOnlyTex, ref rotmat2, Game.GameRenderer.BasicPalletizerLitVFetch, 4);

            //RenderSeats
            for (int i = numads - 1; i >= 0; i--)
            {
                if (cansee[i])
                {
                    // A copy of the section matrix; only its translation changes, once per row.
                    Matrix seatMat = StandVal.SeatMats[i];

                    for (int dd = (int)(numsteps - 1); dd >= 0; dd--)
                    {
                        // In the tunnel section, rows 0 and 1 use half the seat texture width,
                        // draw the right piece from ExtraSeatMats and the left piece by moving a
                        // copy to SeatVecs, then reset TexMat to identity.
                        if (i == (int)(numads * 0.5f) && StandDef.HasTunnel && dd <= 1)
                        {
                            // Seats either side of the tunnel use half the texture
                            Matrix halfTexMat = Matrix.Identity;
                            halfTexMat.M11 = 0.5f;
                            Game.GameRenderer.BasicPalletizerLit.Parameters["TexMat"].SetValue(halfTexMat);

                            Matrix extraMat = StandVal.ExtraSeatMats[dd];
                            Game.GameRenderer.FastRenderSprite(ref StandVal.ExtraSeatMats[dd], Game.GameRenderer.BasicPalletizerLitVFetch);

                            extraMat.Translation = StandVal.SeatVecs[i, dd];
                            Game.GameRenderer.FastRenderSprite(ref extraMat, Game.GameRenderer.BasicPalletizerLitVFetch);

                            Game.GameRenderer.BasicPalletizerLit.Parameters["TexMat"].SetValue(Matrix.Identity);
                        }
                        else
                        {
                            seatMat.Translation = StandVal.SeatVecs[i, dd];
                            Game.GameRenderer.FastRenderSprite(ref seatMat, Game.GameRenderer.BasicPalletizerLitVFetch);
                        }
                    }
                }
            }

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicPalletizerLitVFetch);


    
            // Binds the crowd-culling texture; the fill value in each sprite's vector addresses
            // into its rows.
            Game.GameRenderer.CrowdCullVFetch.Parameters["UserTexture2"].SetValue(mCrowdCullTex);
            //RenderCrowd
            Matrix dirmat = Matrix.Identity;

            // dirmat is sent as TexMat2 with zero Y scale. During the loop its M11 is halved for
            // tunnel rows and restored.
            dirmat.M22 = 0;
            dirmat.M42 = 0f;

            Vector4 Texcol = new Vector4(crowdTexMat.M41, dirmat.M11, dirmat.M42, 0);

            // Crowd texture matrix: Y scale 0.2 with offset 0.2.
            crowdTexMat.M22 = 0.20f;
            crowdTexMat.M42 = 0.2f;

            Game.GameRenderer.CrowdCullVFetch.Parameters["TexMat2"].SetValue(dirmat);
            Game.GameRenderer.CrowdCullVFetch.Parameters["TexMat"].SetValue(crowdTexMat);

            // The celebrating sheet replaces the idle one for a stand the crowd state reports as
            // celebrating.
            if (celebrating)
                Game.GameRenderer.SetForFastSprite(mCrowdCelebAsOneTex, ref crowdTexMat, Game.GameRenderer.CrowdCullVFetch, 4);
            else
                Game.GameRenderer.SetForFastSprite(mCrowdIdleAsOneTex, ref crowdTexMat, Game.GameRenderer.CrowdCullVFetch, 4);


                for (int i = numads - 1; i >= 0; i--)
                {
                    if (cansee[i])
                    {
                        // Section falloff: 1 for a section centred in the stand, falling toward
                        // the ends. With 5 sections it is 1, 0.6 and 0.2 for sections 2, 1 and 0.
                        float tempbrightness = (Math.Abs(i - (numads - 1) * 0.5f));

                        tempbrightness /= numads * 0.5f;
                        tempbrightness = 1 - tempbrightness;

                        steprowcale = StandVal.CrowdMats[i];

                        for (int dd = (int)(numsteps - 1); dd >= 0; dd--)
                        {
                            // Row falloff: 1 at the front row, down to about 0.24 for row 6 of
                            // 7.92, so rows further back fill less.
                            float adhmag = 1f - (dd / (numsteps));

                            // Picks one of eight texture columns, stored as a 1/8 offset.
                            int roll = (int)(rand.NextDouble() * 8);

                            Texcol.X = (roll ) / 8.0f;
                            crowdTexMat.M41 = roll / 8.0f;
                            
                            // Alternate rows get +2 or −2 in the vector's Y.
                            if ((dd & 1) > 0)
                                Texcol.Y = 2f;
                            else
                                Texcol.Y = -2f;

                            // Fill amount: (random + 0.05) × capacity × section falloff × row
                            // falloff × 2048. With capacity 12, a centre section, the front row
                            // and a draw of 0.5: 0.55·12·2048 ≈ 13517, so Z ≈ 6.6. A capacity of 0
                            // makes it 0, and such rows are skipped.
                            roll = (int)(((rand.NextDouble() + 0.05f) * StandVal.CapacityFactor * tempbrightness * adhmag) * mCrowdCullTex.Height);

                            // Tunnel rows are always drawn, both halves, with half horizontal
                            // scale in dirmat and a Y of 1.
                            if (i == (int)(numads * 0.5f) && StandDef.HasTunnel && dd <= 1)
                            {
                                // Tunnel Crowd
                                dirmat.M11 = 0.5f;

                                Texcol.Y = 1;
                                Texcol.Z = (float)roll / (float)mCrowdCullTex.Height;
                                // The frame is (int)(mCrowdTexIndex + 0.2·dd²) mod 5, scaled to 0,
                                // 0.2, … 0.8; the dd² term shifts rows apart, e.g. row 3 adds 1.8,
                                // so rows do not animate in step.
                                Texcol.W = (((int)(mCrowdTexIndex + dd * dd * 0.2f)) % 5) * 0.2f;

                                Matrix temp = StandVal.ExtraCrowdMats[dd];
                                Game.GameRenderer.FastRenderSprite2(ref temp, Game.GameRenderer.CrowdCullVFetch, ref Texcol);

                                temp.Translation = StandVal.CrowdVecs[i, dd];
                                Game.GameRenderer.FastRenderSprite2(ref temp, Game.GameRenderer.CrowdCullVFetch, ref Texcol);
                                dirmat.M11 = 1;
                            }
                            else
                            {
                                // Other rows are drawn only when their fill is positive.
                                if (roll > 0)
                                {
                                    Texcol.Z = (float)roll / (float)mCrowdCullTex.Height;
                                    Texcol.W = (((int)(mCrowdTexIndex + dd * dd * 0.2f)) % 5) * 0.2f;
                                    dirmat.M42 = (float)roll / (float)mCrowdCullTex.Height;
                                    // Now calcualte the world vecs
                                    steprowcale.Translation = StandVal.CrowdVecs[i, dd];
                                    Game.GameRenderer.FastRenderSprite2(ref steprowcale, Game.GameRenderer.CrowdCullVFetch, ref Texcol);
                                }
                            }

                        }

                    }
                    else
                    {
                        // Make sure the generator for this is at the same index
                        for (int dd = (int)(numsteps - 1); dd >= 0; dd--)
                        {
                            // A hidden section still consumes the two random draws per row that a
                            // visible row takes, so the sections after it keep the same layout
                            // whichever sections are culled.
                            rand.NextDouble();
                            rand.NextDouble();
                        }
                    }                    
                }

                // Draws the crowd batch along with the per-sprite vectors passed to
                // FastRenderSprite2.
                Game.GameRenderer.KickFastSpritesWithParams(Game.GameRenderer.CrowdCullVFetch);
                #endregion
            #endregion
            
                // Back to default culling
                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                // Restores the texture matrices that this method may have changed on the shared
                // effects.
                Game.GameRenderer.BasicLitVFetch.Parameters["TexMat"].SetValue(Matrix.Identity);
                Game.GameRenderer.BasicVFetch.Parameters["TexMat"].SetValue(Matrix.Identity);
        }

        /// <summary>
        /// Queues each pitch marking only when its centre line crosses the visible ground box.
        /// Markings are sprites whose M11 and M22 act as half-extents and whose M41 and M42 give
        /// the centre, with 0.04 half-width for lines.
        /// </summary>
        private void RenderLines(BoundingBox BBox)
        {
            Matrix worldMat, newMat, rot90;

            Matrix rotmat = Matrix.CreateRotationZ((float)Math.PI * 0.5f);

            worldMat = newMat = Matrix.Identity;
            newMat = Matrix.Identity;

            Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            
            Game.GameRenderer.SetForFastSprite(mLineTex, ref worldMat, Game.GameRenderer.BasicNoZVFetch, 4);

            // Make the horizontal lines
            newMat.M41 = WorldDims.X * 0.5f;
            // The halfway line and both goal lines span the full width, with half-extent
            // WorldDims.X/2 around the middle.
            newMat.M11 = WorldDims.X * 0.5f;
            newMat.M22 = 0.04f;

            if (BBox.Min.Y < (WorldDims.Y * 0.5f) && BBox.Max.Y > WorldDims.Y * 0.5f)
            {
                newMat.M42 = WorldDims.Y * 0.5f;
                Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
            }

            if (BBox.Min.Y < 0 && BBox.Max.Y > 0)
            {
                newMat.M42 = 0f;
                Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
            }

            if (BBox.Min.Y < WorldDims.Y && BBox.Max.Y > WorldDims.Y)
            {
                newMat.M42 = WorldDims.Y;
                Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
            }

            // The perimeters of the 18 yard boxes
            newMat = Matrix.Identity;
            // Front edges of the penalty areas, 16.5 from each goal line and 40.32 wide.
            newMat.M42 = 16.5f;
            newMat.M22 = 0.04f;
            newMat.M11 = 20.16f;
            newMat.M41 = WorldDims.X * 0.5f;

            if (BBox.Min.X < newMat.M41 + newMat.M11 && BBox.Max.X > newMat.M41 - newMat.M11)
            {
                if (BBox.Min.Y < newMat.M42 && BBox.Max.Y > newMat.M42)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }

                newMat.M42 = WorldDims.Y - 16.5f;

                if (BBox.Min.Y < newMat.M42 && BBox.Max.Y > newMat.M42)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }
            }


            // The perimeters of the 6 yard boxes
            newMat = Matrix.Identity;
            // Front edges of the goal areas, 5.5 from each goal line and 16.24 wide.
            newMat.M42 = 5.5f;
            newMat.M11 = 8.12f;
            newMat.M22 = 0.04f;
            newMat.M41 = WorldDims.X * 0.5f;

            if (BBox.Min.X < newMat.M41 + newMat.M41 && BBox.Max.X > newMat.M41 - newMat.M41)
            {
                if (BBox.Min.Y < newMat.M42 && BBox.Max.Y > newMat.M42)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }

                newMat.M42 = WorldDims.Y - 5.5f;

                if (BBox.Min.Y < newMat.M42 && BBox.Max.Y > newMat.M42)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }
            }

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);

            // Lines along Y use a quarter-turned texture matrix so the line texture runs along
            // their length.
            Game.GameRenderer.SetForFastSprite(mLineTex, ref rotmat, Game.GameRenderer.BasicNoZVFetch, 4);
            // Make the touchlines
            newMat = Matrix.Identity;
            // Touchlines: centred at mid-length with half-extent WorldDims.Y/2, at X = 0 and X =
            // WorldDims.X.
            newMat.M22 = WorldDims.Y * 0.5f;
            newMat.M42 = (WorldDims.Y * 0.5f);
            newMat.M11 = 0.04f;


            if (BBox.Min.X < 0 && BBox.Max.X > 0)
            {
                newMat.M41 = 0f;
                Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
            }

            if (BBox.Min.X < WorldDims.X && BBox.Max.X > WorldDims.X)
            {
                newMat.M41 = WorldDims.X;
                Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
            }

            // the goals in the boxes
            newMat = Matrix.Identity;
            // Goal-area sides run from a goal line to 5.5 (centre 2.75, half-length 2.75), at 8.12
            // either side of the pitch centre; the far pair is mirrored with WorldDims.Y − 2.75.
            newMat.M22 = 2.75f;
            newMat.M11 = 0.04f;
            newMat.M41 = 0.5f * WorldDims.X - 8.12f;

            if (BBox.Min.X < newMat.M41 && BBox.Max.X > newMat.M41)
            {
                newMat.M42 = 2.75f;

                if (BBox.Min.Y < newMat.M42 + newMat.M22 && BBox.Max.Y > newMat.M42 - newMat.M22)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }

                newMat.M42 = WorldDims.Y - newMat.M42;

                if (BBox.Min.Y < newMat.M42 + newMat.M22 && BBox.Max.Y > newMat.M42 - newMat.M22)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }
            }

            newMat.M41 = 0.5f * WorldDims.X + 8.12f;

            if (BBox.Min.X < newMat.M41 && BBox.Max.X > newMat.M41)
            {
                newMat.M42 = 2.75f;

                if (BBox.Min.Y < newMat.M42 + newMat.M42 && BBox.Max.Y > newMat.M42 - newMat.M42)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }

                newMat.M42 = WorldDims.Y - newMat.M42;

                if (BBox.Min.Y < newMat.M42 + newMat.M42 && BBox.Max.Y > newMat.M42 - newMat.M42)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }
            }

            // Perimeter lines between the boxes             
            newMat = Matrix.Identity;

            // Penalty-area sides run from a goal line to 16.5 (centre 8.25), at 20.16 either side
            // of the centre, with the far pair mirrored to WorldDims.Y − 8.25.
            newMat.M42 = 8.25f;
            newMat.M11 = 0.04f;
            newMat.M22 = 8.25f;

            if ((BBox.Min.Y < 16.5f && BBox.Max.Y > 0))
            {
                newMat.M41 = 0.5f * WorldDims.X - 20.16f;

                if (BBox.Min.X < newMat.M41 && BBox.Max.X > newMat.M41)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }


                newMat.M41 = 0.5f * WorldDims.X + 20.16f;

                if (BBox.Min.X < newMat.M41 && BBox.Max.X > newMat.M41)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }
            }

            if ((BBox.Min.Y < WorldDims.Y && BBox.Max.Y > (WorldDims.Y - 16.5f)))
            {
                newMat.M42 = WorldDims.Y - 8.25f;

                newMat.M41 = 0.5f * WorldDims.X - 20.16f;

                if (BBox.Min.X < newMat.M41 && BBox.Max.X > newMat.M41)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }


                newMat.M41 = 0.5f * WorldDims.X + 20.16f;

                if (BBox.Min.X < newMat.M41 && BBox.Max.X > newMat.M41)
                {
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }
            }

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);


            // Now render centre circle, centre spot and D
            newMat.M41 = WorldDims.X * 0.5f;
            // The centre spot and the two penalty spots, 11 from each goal line, are 0.2-unit
            // sprites from the spot texture.
            newMat.M42 = WorldDims.Y * 0.5f;
            newMat.M11 = 0.10f;
            newMat.M22 = 0.10f;

            Game.GameRenderer.SetForFastSprite(mSpotTex, ref worldMat, Game.GameRenderer.BasicNoZVFetch, 4);

            if (BBox.Min.Y < (WorldDims.Y * 0.5f) && BBox.Max.Y > WorldDims.Y * 0.5f)
            {
                if (BBox.Min.X < (WorldDims.X * 0.5f) && BBox.Max.X > WorldDims.X * 0.5f)
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
            }


            newMat.M41 = WorldDims.X * 0.5f;
            newMat.M42 = 11.0f;

            if (BBox.Min.Y < 11.0f && BBox.Max.Y > 11.0f)
                if (BBox.Min.X < (WorldDims.X * 0.5f) && BBox.Max.X > WorldDims.X * 0.5f)
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);


            newMat.M41 = WorldDims.X * 0.5f;
            newMat.M42 = WorldDims.Y - 11.0f;

            if (BBox.Min.Y < WorldDims.Y - 11.0f && BBox.Max.Y > WorldDims.Y - 11.0f)
                if (BBox.Min.X < (WorldDims.X * 0.5f) && BBox.Max.X > WorldDims.X * 0.5f)
                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);


            // The centre circle is built from four quarter-circle sprites, each 9.5 units square,
            // centred on the four diagonals 4.75 from the centre spot. The rotation is applied
            // before the translation, so each sprite turns about its own centre in 90° steps.
            if (BBox.Min.Y < (WorldDims.Y * 0.5f + 9.75f) && BBox.Max.Y > (WorldDims.Y * 0.5f - 9.75f))
            {
                if (BBox.Min.X < (WorldDims.X * 0.5f + 9.75f) && BBox.Max.X > (WorldDims.X * 0.5f - 9.75f))
                {
                    Game.GameRenderer.SetForFastSprite(mCircleTex, ref worldMat, Game.GameRenderer.BasicNoZVFetch, 4);

                    newMat.M11 = 4.75f;
                    newMat.M22 = 4.75f;
                    newMat.M41 = WorldDims.X * 0.5f + 4.75f;              
                    newMat.M42 = WorldDims.Y * 0.5f + 4.75f;

                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                    

                    newMat.M41 = WorldDims.X * 0.5f - 4.75f;
                    newMat.M42 = WorldDims.Y * 0.5f + 4.75f;
                    
                    rot90 = Matrix.CreateRotationZ((float)Math.PI * 0.5f);

                    
                    Matrix.Multiply(ref rot90, ref newMat, out rotmat);

                    Game.GameRenderer.FastRenderSprite(ref rotmat, Game.GameRenderer.BasicNoZVFetch);



                    newMat.M41 = WorldDims.X * 0.5f - 4.75f;
                    newMat.M42 = WorldDims.Y * 0.5f - 4.75f;

                    rot90 = Matrix.CreateRotationZ(1 * (float)Math.PI);

                    Matrix.Multiply(ref rot90, ref newMat, out rotmat);

                    Game.GameRenderer.FastRenderSprite(ref rotmat, Game.GameRenderer.BasicNoZVFetch);


                    newMat.M41 = WorldDims.X * 0.5f + 4.75f;
                    newMat.M42 = WorldDims.Y * 0.5f - 4.75f;

                    rot90 = Matrix.CreateRotationZ(1.5f * (float)Math.PI);

                    Matrix.Multiply(ref rot90, ref newMat, out rotmat);

                    Game.GameRenderer.FastRenderSprite(ref rotmat, Game.GameRenderer.BasicNoZVFetch);


                    Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
                }
            }
            
                // Corner arcs
                newMat.M11 = 0.20f;
                // Corner arcs are 0.4-unit sprites set 0.2 in from each corner, each rotated to
                // face into the pitch; each test checks the 0.4 band next to its corner.
                newMat.M22 = 0.20f;

                Game.GameRenderer.SetForFastSprite(mCornerTex, ref worldMat, Game.GameRenderer.BasicNoZVFetch, 4);

            //Top Left Corner
            if (BBox.Min.X < 0.4f && BBox.Max.X > 0.0f)
            {
                if (BBox.Min.Y < 0.4f && BBox.Max.Y > 0.0f)
                {
                    newMat.M41 = 0.2f;
                    newMat.M42 = 0.2f;

                    Game.GameRenderer.FastRenderSprite(ref newMat, Game.GameRenderer.BasicNoZVFetch);
                }


                //Bottom Left Corner
                if (BBox.Min.Y < WorldDims.Y && BBox.Max.Y > WorldDims.Y - 0.4f)
                {                    
                    newMat.M41 = 0.2f;
                    newMat.M42 = WorldDims.Y - 0.2f;

                    rot90 = Matrix.CreateRotationZ((float)Math.PI * 1.5f);

                    Matrix.Multiply(ref rot90, ref newMat, out rotmat);

                    Game.GameRenderer.FastRenderSprite(ref rotmat, Game.GameRenderer.BasicNoZVFetch);

                }

            }

            //Top Right Corner
            if (BBox.Min.X < WorldDims.X && BBox.Max.X > WorldDims.X - 0.4f)
            {
                if (BBox.Min.Y < 0.4f && BBox.Max.Y > 0.0f)
                {
                    newMat.M41 = WorldDims.X - 0.2f;
                    newMat.M42 = 0.2f;

                    rot90 = Matrix.CreateRotationZ((float)Math.PI * 0.5f);

                    Matrix.Multiply(ref rot90, ref newMat, out rotmat);

                    Game.GameRenderer.FastRenderSprite(ref rotmat, Game.GameRenderer.BasicNoZVFetch);
                }


                //Bottom Right Corner
                if (BBox.Min.Y < WorldDims.Y && BBox.Max.Y > WorldDims.Y - 0.4f)
                {
                    newMat.M41 = WorldDims.X - 0.2f;
                    newMat.M42 = WorldDims.Y - 0.2f;

                    rot90 = Matrix.CreateRotationZ((float)Math.PI);

                    Matrix.Multiply(ref rot90, ref newMat, out rotmat);

                    Game.GameRenderer.FastRenderSprite(ref rotmat, Game.GameRenderer.BasicNoZVFetch);
                }

            }

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);

            if (BBox.Min.X < (WorldDims.X*0.5f + 8.75f) && BBox.Max.X > WorldDims.X * 0.5f - 8.75f)
            {
                // D
                newMat.M11 = 7.31f;
                // The D is 14.62 by 3.65 and centred at 18.325 = 16.5 + 1.825, so its flat edge
                // lies on the penalty-area line; the far one is half-turned. Both are drawn
                // immediately with RenderSprite rather than batched.
                newMat.M22 = 1.825f;

                newMat.M41 = WorldDims.X * 0.5f;

                if (BBox.Min.Y < (18.325f + 2.75f) && BBox.Max.Y > (18.325f - 2.75f))
                {
                    newMat.M42 = 18.325f;
                    Game.GameRenderer.RenderSprite(ref newMat, mDTex, Game.GameRenderer.BasicNoZ);
                }

                if (BBox.Min.Y < (WorldDims.Y - 18.325f + 2.75f) && BBox.Max.Y > (WorldDims.Y - 18.325f - 2.75f))
                {
                    newMat.M42 = WorldDims.Y - 18.325f;
                    rot90 = Matrix.CreateRotationZ((float)Math.PI);

                    Matrix.Multiply(ref rot90, ref newMat, out rotmat);

                    Game.GameRenderer.RenderSprite(ref rotmat, mDTex, Game.GameRenderer.BasicNoZ);
                }
            }
        }

        /// <summary>
        /// Draws both goals. Each is first tested against the view with a thin box 7.56 wide and
        /// 2.62 tall on its goal line. Each visible goal gets a shadow pass (crossbar, net and
        /// posts through CurrentShadProjMat under the single-hit stencil), then the lit pass.
        /// </summary>
        private void RenderGoalPosts(BoundingBox BBox)
        {
            float t = 0.06f;
            Vector3 minp = new Vector3((-3.78f) + WorldDims.X * 0.5f, -t * 1f, 0);
            Vector3 maxp = new Vector3((3.78f) + WorldDims.X * 0.5f, t * 1f, 2.62f);
            Matrix worldmat = Matrix.Identity;
            BoundingBox bb = new BoundingBox(minp, maxp);
            
            if (Game.GameRenderer.BoxIntersects(ref bb))
            {
                Matrix mat1 = Matrix.Identity;
                Matrix mat2 = Matrix.Identity;
                Matrix mat3 = Game.GameRenderer.CurrentShadProjMat();

                Game.graphics.GraphicsDevice.DepthStencilState = mShadowStencil;

                // Back
                mat1.M41 = 0.5f * WorldDims.X;
                // The crossbar is a cube with half-extents 3.78 × 0.06 × 0.06 centred 2.5 high on
                // the goal line.
                mat1.M42 = 0f;
                mat1.M43 = 2.5f;
                mat1.M11 = 3.78f;
                mat1.M22 = t;
                mat1.M33 = t;
                Matrix.Multiply(ref mat1, ref mat3, out mat2);

                // The shadow cubes are tinted with the current shadow colour; the tint goes back
                // to white before the net.
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());
                Game.GameRenderer.RenderCube(ref mat2, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());

                mat1.M43 = 0;
                mat1.M11 = 1;
                mat1.M22 = 1;
                mat1.M33 = 1;

                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                // The net shadow uses mid grey at half the shadow colour's alpha, with culling off
                // so both faces of the net are drawn.
                Color shadowbase = new Color(64, 64, 64, Game.GameRenderer.CurrentShadowColour().A / 2);
                Matrix.Multiply(ref mat1, ref mat3, out mat2);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(shadowbase.ToVector4());
                Game.GameRenderer.RenderModel(ref mat2, mNets, Game.GameRenderer.Basic);

                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

                
                // Now the uprights

                mat1.M41 = 0.5f * WorldDims.X - 3.72f;
                // The posts are cubes with half-height 1.28 centred 1.28 up, so they reach 2.56,
                // placed 3.72 either side of the centre.
                mat1.M43 = 1.28f;
                mat1.M11 = t;
                mat1.M22 = t;
                mat1.M33 = 1.28f;
                Matrix.Multiply(ref mat1, ref mat3, out mat2);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());
                Game.GameRenderer.RenderCube(ref mat2, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);


                mat1.M41 = 0.5f * WorldDims.X + 3.72f;
                Matrix.Multiply(ref mat1, ref mat3, out mat2);

                Game.GameRenderer.RenderCube(ref mat2, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);

                // The lit goal frame is drawn after the stencil is returned to its default.
                Game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;


                // Back
                mat1.M41 = 0.5f * WorldDims.X;
                mat1.M42 = 0f;
                mat1.M43 = 2.5f;
                mat1.M11 = 3.78f;
                mat1.M22 = t;
                mat1.M33 = t;

                Game.GameRenderer.RenderCube(ref mat1, mWoodwork, Game.GameRenderer.BasicLit);

                mat1.M43 = 0;
                mat1.M11 = 1;
                mat1.M22 = 1;
                mat1.M33 = 1;

                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                Game.GameRenderer.RenderModel(ref mat1, mNets, Game.GameRenderer.BasicLit);

                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;


                // Now the uprights

                mat1.M41 = 0.5f * WorldDims.X - 3.72f;
                mat1.M43 = 1.28f;
                mat1.M11 = t;
                mat1.M22 = t;
                mat1.M33 = 1.28f;
                Game.GameRenderer.RenderCube(ref mat1, mWoodwork, Game.GameRenderer.BasicLit);


                mat1.M41 = 0.5f * WorldDims.X + 3.72f;
                Game.GameRenderer.RenderCube(ref mat1, mWoodwork, Game.GameRenderer.BasicLit);
            }

            // The far goal reuses the box with Y moved onto the far goal line.
            minp.Y = WorldDims.Y - t;
            maxp.Y = WorldDims.Y + t;
            BoundingBox bbb = new BoundingBox(minp, maxp);

            if (Game.GameRenderer.BoxIntersects(ref bbb))
            {
                Matrix mat1 = Matrix.Identity;
                Matrix mat2 = Matrix.Identity;
                Matrix mat3 = Game.GameRenderer.CurrentShadProjMat();

                Game.graphics.GraphicsDevice.DepthStencilState = mShadowStencil;

                // Back
                mat1.M41 = 0.5f * WorldDims.X;
                mat1.M43 = 2.5f;
                mat1.M11 = 3.78f;
                mat1.M22 = t;
                mat1.M33 = t;
                mat1.M42 = WorldDims.Y;

                Matrix.Multiply(ref mat1, ref mat3, out mat2);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());
                Game.GameRenderer.RenderCube(ref mat2, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());

                mat1.M43 = 0;
                mat1.M11 = 1;
                mat1.M22 = 1;
                mat1.M33 = 1;


                // The far net is half-turned about Z before being placed on the far line, so it
                // hangs outward from the pitch like the near one.
                worldmat = Matrix.CreateRotationZ((float)Math.PI);
                Matrix.Multiply(ref worldmat, ref mat1, out worldmat);


                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                Color shadowbase = new Color(64, 64, 64, Game.GameRenderer.CurrentShadowColour().A / 2);
                Matrix.Multiply(ref worldmat, ref mat3, out mat2);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(shadowbase.ToVector4());
                Game.GameRenderer.RenderModel(ref mat2, mNets, Game.GameRenderer.Basic);

                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;


                // Now the uprights

                mat1.M41 = 0.5f * WorldDims.X - 3.72f;
                mat1.M43 = 1.28f;
                mat1.M11 = t;
                mat1.M22 = t;
                mat1.M33 = 1.28f;
                mat1.M42 = WorldDims.Y;

                mat2 = mat1 * mat3;

                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());
                Game.GameRenderer.RenderCube(ref mat2, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);

                mat1.M41 = 0.5f * WorldDims.X + 3.72f;

                Matrix.Multiply(ref mat1, ref mat3, out mat2);

                Game.GameRenderer.RenderCube(ref mat2, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);

                Game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;


                // Back
                mat1.M41 = 0.5f * WorldDims.X;
                mat1.M43 = 2.5f;
                mat1.M11 = 3.78f;
                mat1.M22 = t;
                mat1.M33 = t;
                mat1.M42 = WorldDims.Y;


                Game.GameRenderer.RenderCube(ref mat1, mWoodwork, Game.GameRenderer.BasicLit);


                mat1.M43 = 0;
                mat1.M11 = 1;
                mat1.M22 = 1;
                mat1.M33 = 1;


                worldmat = Matrix.CreateRotationZ((float)Math.PI);

                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                Matrix.Multiply(ref worldmat, ref mat1, out mat2);
                Game.GameRenderer.RenderModel(ref mat2, mNets, Game.GameRenderer.BasicLit);

                Game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;


                // Now the uprights

                mat1.M41 = 0.5f * WorldDims.X - 3.72f;
                mat1.M43 = 1.28f;
                mat1.M11 = t;
                mat1.M22 = t;
                mat1.M33 = 1.28f;
                mat1.M42 = WorldDims.Y;

                Game.GameRenderer.RenderCube(ref mat1, mWoodwork, Game.GameRenderer.BasicLit);


                mat1.M41 = 0.5f * WorldDims.X + 3.72f;
                Game.GameRenderer.RenderCube(ref mat1, mWoodwork, Game.GameRenderer.BasicLit);

            }

            // Leaves the shared Basic effect's tint at white for the draws that follow.
            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());
        }


        /// <summary>
        /// Per-frame entry point. It finds the ground area in view, draws the pitch and its
        /// fixtures in that area, advances the animation counters, then draws the stands, the
        /// corner flags and, when needed, the sky dome.
        /// </summary>
        public void Render(GameTime gameTime)
        {
            if (mActive)
            {                
                Vector3[] groundCorners = new Vector3[4];

                Plane plane = new Plane(0, 0, 1, 0);
                float? f_t = -1;

                // Each near frustum corner (0..3) is paired with its far corner (4..7), and the
                // ray between them is intersected with the ground plane z = 0.
                for (int bb = 0; bb < 4; ++bb)
                {
                    Ray ray = new Ray(Game.GameRenderer.ViewFrustumCorners[bb], Game.GameRenderer.ViewFrustumCorners[bb + 4] - Game.GameRenderer.ViewFrustumCorners[bb]);

                    f_t = ray.Intersects(plane);


                    // With no hit, because the ray misses the plane, the far corner is dropped
                    // onto the ground instead.
                    if (f_t == null)
                    {
                        groundCorners[bb] = (Game.GameRenderer.ViewFrustumCorners[bb + 4]);
                        groundCorners[bb].Z = 0;
                    }
                    else
                    {
                        // The ray's direction is the unnormalised near-to-far vector and the
                        // returned distance is measured in that vector's units, so scaling the
                        // same vector by it gives the hit point.
                        Vector3 toGround = Game.GameRenderer.ViewFrustumCorners[bb + 4] - Game.GameRenderer.ViewFrustumCorners[bb];
                        toGround *= ((float)f_t);

                        groundCorners[bb] = Game.GameRenderer.ViewFrustumCorners[bb] + toGround;
                    }
                }

                bool ExtendLimits = false;

                BoundingBox BBox = new BoundingBox();


                // The box around the four ground points, 2 units tall in Z, bounds what
                // RenderLines and RenderGoalPosts draw.
                BBox.Min = groundCorners[0];
                BBox.Min.Z = -1;
                BBox.Max = groundCorners[0];
                BBox.Max.Z = 1;

                for (int i = 1; i < 4; ++i)
                {
                    if (groundCorners[i].X < BBox.Min.X)
                        BBox.Min.X = groundCorners[i].X;
                    if (groundCorners[i].X > BBox.Max.X)
                        BBox.Max.X = groundCorners[i].X;

                    if (groundCorners[i].Y < BBox.Min.Y)
                        BBox.Min.Y = groundCorners[i].Y;
                    if (groundCorners[i].Y > BBox.Max.Y)
                        BBox.Max.Y = groundCorners[i].Y;
                }

                // Each side is clamped to 5 units beyond the pitch. Any clamp means the view
                // reaches past the stands' base, which triggers the sky dome at the end.
                if (BBox.Max.Y > WorldDims.Y + 5)
                {
                    BBox.Max.Y = WorldDims.Y + 5;
                    ExtendLimits = true;
                }

                if (BBox.Min.Y < -5)
                {
                    BBox.Min.Y = -5;
                    ExtendLimits = true;
                }

                if (BBox.Max.X > WorldDims.X + 5)
                {
                    BBox.Max.X = WorldDims.X + 5;
                    ExtendLimits = true;
                }

                if (BBox.Min.X < -5)
                {
                    BBox.Min.X = -5;
                    ExtendLimits = true;
                }

                // Render Pitch
                Game.GameRenderer.RenderPitch(BBox, mGrassTex, mGrassPattern[Game.GameMan.HomeTeam.TeamDefinition.PitchPattern % mGrassPattern.Length], mGrassWear, Game.GameRenderer.PitchEffect);

                // Now the line rendering
                RenderLines(BBox);
                RenderGoalPosts(BBox);

                // The counters advance only while active. Wrapping resets them to 0 and drops the
                // fractional remainder, and the ad counter wraps once its integer part reaches the
                // number of loaded ads.
                mFrameIndex += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.4f;

                mCrowdTexIndex += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3f;
                
                if ((int)mFrameIndex >= mAdFrames.Count)
                {
                    mFrameIndex = 0f;
                }

                if ((int)mCrowdTexIndex >= 5)
                {
                    mCrowdTexIndex = 0;
                }
        

                // The running index ties each definition to its StandVals entry and to the
                // per-stand celebration and roof checks.
                int index = 0;
                //Now the stand displays
                foreach (StandDefinition SD in Game.GameMan.HomeTeam.TeamDefinition.StandDefs)
                {
                    RenderStand(SD, index, StandVals[index]);
                    index++;
                }

                RenderCornerFlags();

                // The sky, ground and cityscape are drawn only when the visible area was clamped
                // at the pitch margins.
                if(ExtendLimits)
                    RenderSkyDome();
            }

        }

    } 
}
