/*
 * Runs three edit screens of the menu: the kit colour editor with its colour picker, the player
 * edit screen and the stadium stand editor, each as a Render and Update pair on MenuScreen. The
 * update methods move the shared GameCamera around a model or a stand and read pad and keyboard
 * input. The render methods queue the edited player model and strip with the player renderer, then
 * draw the menu and any overlays. The colour picker keeps its state in MenuManager: PointerXFrac
 * picks a hue along the bar, FinePointerXFrac and FinePointerYFrac pick a point in the shading
 * square, and mColPickActive says which of the two has control. ShirtEditMenuUpdate turns those
 * fractions into a colour every frame, and RenderColorPicker rebuilds the same hue so the square
 * on screen matches the result.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

namespace Fitba
{
    #region General and other
    public partial class MenuScreen
    {
        #endregion
        #region color picker
        /// <summary>
        /// Draws the picker panel with its top-left corner at baseX, baseY in pixels. The shading
        /// square is 400 by 200 pixels, the hue bar is 400 by 50 and sits 250 pixels lower, and the
        /// prompt rows follow below the bar. The element that has control is drawn larger.
        /// </summary>
        public void RenderColorPicker(float baseX, float baseY)
        {

            // box is reused for every sprite below and is reset field by field before each draw.
            Rectangle box = new Rectangle();
            Rectangle pic = new Rectangle();
            // The hue bar is split into six equal spans between neighbouring entries of mBaseCols.
            // For example, PointerXFrac 0.25 gives 1.5, which is halfway between entries 1 and 2.
            float pointerInter = Game.MenuMan.PointerXFrac * 6.0f;
            // The backdrop reaches 100 pixels past the square on the left and top, giving 600 by
            // 600 pixels. It is drawn in its own batch so the 3D quad below lands on top of it.
            box.X = (int)baseX-100;
            box.Y = (int)baseY - 100;
            box.Width = 600;
            box.Height = 600;
            Game.MenuMan.spriteBatch.Begin();
            Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mTornPaperBack, box, Color.DarkGray);
            Game.MenuMan.spriteBatch.End();
            // Lerps each channel from entry (int)pointerInter toward the next entry by the
            // fractional part. The formula matches the one in ShirtEditMenuUpdate, so the square
            // shows the hue that will be written to the strip.
            Color col = new Color((byte)(Game.MenuMan.mBaseCols[(int)pointerInter].R + (pointerInter - Math.Floor(pointerInter)) * (Game.MenuMan.mBaseCols[(int)pointerInter + 1].R - Game.MenuMan.mBaseCols[(int)pointerInter].R)),
                                  (byte)(Game.MenuMan.mBaseCols[(int)pointerInter].G + (pointerInter - Math.Floor(pointerInter)) * (Game.MenuMan.mBaseCols[(int)pointerInter + 1].G - Game.MenuMan.mBaseCols[(int)pointerInter].G)),
                                  (byte)(Game.MenuMan.mBaseCols[(int)pointerInter].B + (pointerInter - Math.Floor(pointerInter)) * (Game.MenuMan.mBaseCols[(int)pointerInter + 1].B - Game.MenuMan.mBaseCols[(int)pointerInter].B)), (byte)0xff);
            // Switches the renderer to the flat transform that the ConvPix2Screen coordinates
            // need. It is paired with the UpdateTransform call at the end of the method.
            Game.GameRenderer.SetParallelTransform();
            pic.X = (int)baseX;
            pic.Width = 400;
            pic.Height = 200;
            pic.Y = (int)baseY;
            // The first four vertices form a triangle strip: the top-left is white, the top-right
            // is the picked hue and both bottom corners are black. This is the same shading that
            // the pickedCol formula in ShirtEditMenuUpdate follows.
            VertexPositionColorTexture[] prims = new VertexPositionColorTexture[6];
            prims[0] = new VertexPositionColorTexture(new Vector3(ConvPix2ScreenX(pic.X), ConvPix2ScreenY(pic.Y), 0.0f), Color.White, new Vector2(0.0f, 1.0f));
            prims[1] = new VertexPositionColorTexture(new Vector3(ConvPix2ScreenX(pic.X + pic.Width), ConvPix2ScreenY(pic.Y), 0.0f), col, new Vector2(1.0f, 1.0f));
            prims[2] = new VertexPositionColorTexture(new Vector3(ConvPix2ScreenX(pic.X), ConvPix2ScreenY(pic.Y + pic.Height), 0.0f), Color.Black, new Vector2(0.0f, 0.0f));
            prims[3] = new VertexPositionColorTexture(new Vector3(ConvPix2ScreenX(pic.X + pic.Width), ConvPix2ScreenY(pic.Y + pic.Height), 0.0f), Color.Black, new Vector2(1.0f, 0.0f));
            // TintColor is set to the hue only for this draw and is put back to white straight
            // after. Later users of BasicNoZVCol would otherwise be tinted.
            Game.GameRenderer.BasicNoZVCol.Parameters["TintColor"].SetValue(col.ToVector4());
            
            // Draws two triangles over the plain mWhite texture, so the vertex colours alone shape
            // the square.
            Game.GameRenderer.RenderUserPrims(Matrix.Identity, Game.MenuMan.mWhite, PrimitiveType.TriangleStrip, prims, 2, Game.GameRenderer.BasicNoZVCol);
            Game.GameRenderer.BasicNoZVCol.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            

            // From here on, a second sprite batch draws the bar, the markers and the prompts over
            // the quad.
            box.X = (int)baseX;
            box.Y = (int)baseY + 250;
            box.Width = 400;
            box.Height = 50;
            Game.MenuMan.spriteBatch.Begin();

            Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mColPicker, box, new Color(0xff, 0xff, 0xff));
            // The bar pointer sits 10 pixels above the bottom edge of the bar, at the x given by
            // PointerXFrac. It is scaled by 1.3 while the bar has control.
            if (Game.MenuMan.mColPickActive)
            {
                // For example, PointerXFrac 0.5 puts the pointer's left edge at 200 pixels from
                // the bar start, less half the pointer width.
                box.X += (int)((Game.MenuMan.PointerXFrac) * (float)box.Width);
                box.Y += (box.Height - 10);
                box.Width = (int)((float)Game.MenuMan.mPointer.Width*1.3f);
                box.Height = (int)((float)Game.MenuMan.mPointer.Height * 1.3f);
                box.X -= (int)(Game.MenuMan.mPointer.Width * 0.5f);
                Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mPointer, box, Color.White);
            }
            else
            {   
                // Same placement at normal size, because the shading square has control.
                box.X += (int)((Game.MenuMan.PointerXFrac) * (float)box.Width);
                box.Y += (box.Height - 10);
                box.Width = Game.MenuMan.mPointer.Width;
                box.Height = Game.MenuMan.mPointer.Height;
                box.X -= (int)(Game.MenuMan.mPointer.Width * 0.5f);
                Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mPointer, box, Color.White);
            }
            // The marker in the square is drawn at half the texture size while the square has
            // control and at a quarter size otherwise. It is offset so its centre lands near the
            // fine pointer position.
            if (!Game.MenuMan.mColPickActive)
            {
                // FinePointerXFrac and FinePointerYFrac of 0 place the marker at the white
                // top-left corner; 1 and 1 place it at the black bottom-right.
                box.X = pic.X + (int)(Game.MenuMan.FinePointerXFrac * pic.Width) - Game.MenuMan.mBallMarker.Width / 4;
                box.Y = pic.Y + (int)(Game.MenuMan.FinePointerYFrac * pic.Height) - Game.MenuMan.mBallMarker.Width / 4;
                box.Width = Game.MenuMan.mBallMarker.Width / 2;
                box.Height = Game.MenuMan.mBallMarker.Height / 2;
                Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mBallMarker, box, Color.White);
            }
            else
            {
                box.X = pic.X + (int)(Game.MenuMan.FinePointerXFrac * pic.Width) - Game.MenuMan.mBallMarker.Width / 8;
                box.Y = pic.Y + (int)(Game.MenuMan.FinePointerYFrac * pic.Height) - Game.MenuMan.mBallMarker.Width / 8;
                box.Width = Game.MenuMan.mBallMarker.Width / 4;
                box.Height = Game.MenuMan.mBallMarker.Height / 4;
                Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mBallMarker, box, Color.White);
            }

            
            // The prompt rows start one line below y = baseY + 300, each one text line high. Each
            // row holds a square button icon with its label 8 pixels to the right of it.
            Vector2 pos = new Vector2(baseX,baseY+300.0f + Game.MenuMan.MenuText.LineSpacing);
            box.X = (int)baseX;
            box.Y = (int)pos.Y;
            box.Height = Game.MenuMan.MenuText.LineSpacing;
            box.Width = box.Height;
            pos.X = pos.X + box.Width+8;
            Color textCol = new Color(81, 78, 50);
            // Button icons are drawn only while at least one pad is connected. The labels are
            // always drawn.
            if (Game.GameMan.NumPadsConnected() > 0)
            {
                Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mAButtonTex, box, Color.White);
            }
            Game.MenuMan.spriteBatch.DrawString(Game.MenuMan.MenuText, "Switch Control", pos, textCol);
            pos.Y = pos.Y + Game.MenuMan.MenuText.LineSpacing;
            box.Y = (int)pos.Y;
            if (Game.GameMan.NumPadsConnected() > 0)
            {
                Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mYButtonTex, box, Color.White);
            }
            Game.MenuMan.spriteBatch.DrawString(Game.MenuMan.MenuText, "Copy Colour", pos, textCol);
            pos.Y = pos.Y + Game.MenuMan.MenuText.LineSpacing;
            box.Y = (int)pos.Y;
            if (Game.GameMan.NumPadsConnected() > 0)
            {
                Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mBButtonTex, box, Color.White);
            }
            Game.MenuMan.spriteBatch.DrawString(Game.MenuMan.MenuText, "Return", pos, textCol);
            Game.MenuMan.spriteBatch.End();
            // Pairs with SetParallelTransform above, so the renderer's transform is recomputed
            // once the picker is drawn.
            Game.GameRenderer.UpdateTransform();
        }
        #endregion
        #region EditMenu

        /// <summary>
        /// The flag is not read: DefaultRender always runs with false. The colour picker is drawn
        /// after the menu so it overlays it.
        /// </summary>
        public void ShirtEditMenuRender(bool ignored)
        {
            // The edited model and its strip are always added to the player renderer as a pair.
            // Until ShirtEditMenuUpdate creates EditBody, nothing is queued.
            if (Game.MenuMan.EditBody != null)
            {
                Game.PlayerRend.mPlayersToRender.Add(Game.MenuMan.EditBody);
                Game.PlayerRend.mPlayersToRenderStrip.Add(Game.MenuMan.EditStrip);
            }
            // The screen title follows the home team's name.
            Title = Game.GameMan.HomeTeam.TeamDefinition.TeamName;
            DefaultRender(false);
            if (Game.MenuMan.mColorPickerActive)
            {
                RenderColorPicker(200, 200);
            }
        }

        /// <summary>
        /// Moves mLastCopiedColour to the next kit colour, wrapping to 0 at eNumberOfColsToEdit,
        /// and steps once more if that lands on the colour being edited. Repeated presses cycle
        /// through the other colours. The chosen colour is loaded into the sliders through
        /// SetSlidersFromColor.
        /// </summary>
        private void SwapEditColour()
        {
            Game.MenuMan.mLastCopiedColour++;
            if (Game.MenuMan.mLastCopiedColour >= MenuManager.ColorBeingEdited.eNumberOfColsToEdit)
                Game.MenuMan.mLastCopiedColour = 0;
            // Only one extra step is needed, because mEditCol holds a single value. For example,
            // if the next colour would be mEditCol, the following one is taken instead, again
            // wrapping past the end.
            if (Game.MenuMan.mLastCopiedColour == Game.MenuMan.mEditCol)
            {
                Game.MenuMan.mLastCopiedColour++;
                if (Game.MenuMan.mLastCopiedColour >= MenuManager.ColorBeingEdited.eNumberOfColsToEdit)
                    Game.MenuMan.mLastCopiedColour = 0;
            }
            switch (Game.MenuMan.mLastCopiedColour)
            {
                case (MenuManager.ColorBeingEdited.eBaseShirt):
                    {
                        Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.BaseShirtColor);
                    }; break;
                case (MenuManager.ColorBeingEdited.eBaseShort):
                    {
                        Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.BaseShortColor);
                    }; break;
                case (MenuManager.ColorBeingEdited.eSecondShirt):
                    {
                        Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.ShirtColor);
                    }; break;
                case (MenuManager.ColorBeingEdited.eSecondShort):
                    {
                        Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.SecondShortColor);
                    }; break;
                case (MenuManager.ColorBeingEdited.eNumberCol):
                    {
                        Game.MenuMan.SetSlidersFromColor(Game.MenuMan.EditStrip.NumberColor);
                    }; break;
            }
        }


        /// <summary>
        /// When hideScrollMessage is set, DefaultRender is told to hide its scroll message. The
        /// selected player's role name and star rating are then drawn to the right of the screen
        /// centre, followed by prompts that depend on the rotation state.
        /// </summary>
        public void PlayerEditRender(bool hideScrollMessage)
        {
            if (Game.MenuMan.EditBody != null)
            {
                Game.PlayerRend.mPlayersToRender.Add(Game.MenuMan.EditBody);
                Game.PlayerRend.mPlayersToRenderStrip.Add(Game.MenuMan.EditStrip);
            }
            DefaultRender(hideScrollMessage);
            Vector2 pos;
            // The text anchor is 200 pixels right of the screen centre. The role line ends up at y
            // = 230 after the step below.
            pos = new Vector2(this.GetRenderWidth() * 0.5f + 200.0f, 190);
            Game.MenuMan.FontSpriteBatch.Begin();
            pos.Y = pos.Y + 40;
            // The role name is measured so it can be right-aligned on the anchor. For example, a
            // 120-pixel name starts at anchor x minus 120.
            Vector2 measure = Game.MenuMan.MenuText.MeasureString(Formation.RoleNames[(int)Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mRole]);
            pos.X = pos.X - measure.X;
            // Menu item 1 is the role entry: it uses the darker text colour when selected and a
            // lighter one otherwise.
            if (Game.MenuMan.PlayerEditScreen.Items[1].IsSelected)
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Formation.RoleNames[(int)Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mRole], pos, new Color(81, 78, 50));
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Formation.RoleNames[(int)Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mRole], pos, new Color(129, 140, 94));
            // Undoes the right-align shift, so the star row is placed from the anchor again.
            pos.X = pos.X + measure.X;
            pos.Y = pos.Y + 40;
            // Stars start 100 pixels left of the anchor and 10 pixels below the next line, at y =
            // 280, with a size argument of 20.
            Vector2 starPos = new Vector2();
            starPos.X = pos.X - 100.0f;
            starPos.Y = pos.Y + 10.0f;
            RenderStars(starPos, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mStarRating, 20.0f);
            // The prompt offers to pause rotation while the camera auto-rotates and to resume it
            // while it is stopped.
            if (Game.MenuMan.PlayerEditRotateCamera)
            {
                RenderPrompts((int)(ePromptFlags.eRenderBack | ePromptFlags.eReturn | ePromptFlags.ePauseRotation), false, Game.MenuMan.FontSpriteBatch, 0.0f);
            }
            else
            {
                RenderPrompts((int)(ePromptFlags.eRenderBack | ePromptFlags.eReturn | ePromptFlags.eResumeRotation), false, Game.MenuMan.FontSpriteBatch, 0.0f);
            }
            Game.MenuMan.FontSpriteBatch.End();
  
        }

        /// <summary>
        /// Runs the menu input first, then checks the selected player's info and hands it to the
        /// preview model. After that it reads rotation input and orbits the camera around the model
        /// placed at the pitch centre.
        /// </summary>
        public void PlayerEditUpdate()
        {
            DefaultUpdate();
            // SanityCheck runs after DefaultUpdate, so any edit made this frame is checked before
            // EditBody shows it.
            Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
            Game.MenuMan.EditBody.Info = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex];
            Vector3 cameraFree = new Vector3(0, 4, 0.5f);
            Vector3 cameraTargetOffset = new Vector3(1.8f, 0, 0f);
            // Every pad is read, so any connected pad can toggle the rotation or turn the camera.
            for (int s = 0; s < Game.CurrentPadState.Length; s++)
            {
                // Toggles only on the frame Y goes down, by comparing against LastPadState;
                // holding Y does not flip it every frame.
                if (Game.CurrentPadState[s].Buttons.Y == ButtonState.Pressed)
                {
                    if (Game.LastPadState[s].Buttons.Y != ButtonState.Pressed)
                    {
                        Game.MenuMan.PlayerEditRotateCamera = !Game.MenuMan.PlayerEditRotateCamera;
                    }
                }
                // The right stick turns the camera only beyond half deflection, at 3 units of
                // PlayerEditCameraRot per second, in the stick's direction.
                if (Game.CurrentPadState[s].ThumbSticks.Right.X > 0.5f)
                    Game.MenuMan.PlayerEditCameraRot += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3.0f;
                else if (Game.CurrentPadState[s].ThumbSticks.Right.X < -0.5f)
                    Game.MenuMan.PlayerEditCameraRot -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3.0f;

            }
            // Auto-rotation adds 1 unit per second on top of any stick input.
            if (Game.MenuMan.PlayerEditRotateCamera)
            {
                Game.MenuMan.PlayerEditCameraRot += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }
            
            // The camera offset turns about the vertical Z axis at 0.3 radians per unit of
            // PlayerEditCameraRot. Its height bobs between 0.5 and 1.5 above its base. For
            // example, at 0 the offset is (0, 4, 1.5) and the target is the pitch centre at height
            // 1 shifted by (1.8, 0, 0).
            Matrix rot = Matrix.CreateRotationZ(Game.MenuMan.PlayerEditCameraRot * 0.3f);
            cameraFree = Vector3.Transform(cameraFree, rot);
            cameraFree.Z += 1.0f + 0.5f * (float)Math.Sin(Game.MenuMan.PlayerEditCameraRot * 0.4f);
            cameraTargetOffset = Vector3.Transform(cameraTargetOffset, rot);
            // The target offset turns with the camera, so the model stays off to the same side of
            // the view as the camera orbits.
            Game.GameCamera.mTarget = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 1.0f) + cameraTargetOffset;
            Game.GameCamera.mUp = new Vector3(0, 0, 1);
            Game.GameCamera.mPos = Game.GameCamera.mTarget + cameraFree;
            // The preview model stands on the ground at the centre of the pitch.
            Game.MenuMan.EditBody.mLocation = Matrix.CreateTranslation(Game.PitchRend.WorldDims.X * 0.5f,Game.PitchRend.WorldDims.Y*0.5f,0.0f);

        }

        /// <summary>
        /// Runs the kit colour editor. It makes sure a preview model exists and orbits the camera
        /// around it over time. While the picker is open it takes over all input and writes the
        /// picked colour into the strip; otherwise it runs the normal menu and copies the strip
        /// back once the screen is left.
        /// </summary>
        public void ShirtEditMenuUpdate()
        {
            // Set every frame this screen updates, even when the Guide is shown, so leaving the
            // kit editor is always treated as possibly unsaved.
            Game.MenuMan.PotentialUnsavedChanges = true;
            // While the Guide overlay is visible, no camera, picker or menu update happens.
            if (Guide.IsVisible) return;
            // The preview model is created on first use and gets the home team's shirt texture.
            // PlayerEditUpdate relies on EditBody existing.
            if (Game.MenuMan.EditBody == null)
            {
                Game.MenuMan.EditBody = new Player(true);
                Game.GameMan.HomeTeam.UpdateShirtTex(Game.MenuMan.EditBody);
            }
            Game.PitchRend.mActive = true;
            Game.PitchRend.InitializeStandDefinitions();
            // The orbit is driven by total game time rather than input: it turns 0.3 radians per
            // second about Z and bobs the height between 0.5 and 1.5 above its base.
            Vector3 cameraFree = new Vector3(0, 4, 1f);
            Vector3 cameraTargetOffset = new Vector3(1.8f, 0, 0.5f);
            TimeSpan ts = Game.CurrentGameTime.TotalGameTime;
            Matrix rot = Matrix.CreateRotationZ((float)ts.TotalSeconds * 0.3f);
            cameraFree = Vector3.Transform(cameraFree, rot);
            cameraFree.Z += 1.0f + 0.5f * (float)Math.Sin((float)(Game.CurrentGameTime.TotalGameTime.TotalSeconds * 0.3f));
            cameraTargetOffset = Vector3.Transform(cameraTargetOffset, rot);
            Game.GameCamera.mTarget = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y * 0.5f, 0.5f) + cameraTargetOffset;
            Game.GameCamera.mUp = new Vector3(0, 0, 1); 
            Game.GameCamera.mPos = Game.GameCamera.mTarget + cameraFree;
            Game.MenuMan.EditBody.mLocation = Matrix.CreateTranslation(Game.PitchRend.WorldDims.X * 0.5f,Game.PitchRend.WorldDims.Y*0.5f,0.0f);
            // Everything in this block replaces DefaultUpdate for the frame, so menu navigation
            // does not react while the picker is open.
            if (Game.MenuMan.mColorPickerActive)
            {
                // Keyboard: arrows move the pointer (clamped in the pad loop below), Enter switches control, Y copies a colour, Escape or Backspace returns
                float KeyStep = (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                // The keyboard steps by elapsed seconds, so holding an arrow key for one second
                // moves a pointer across its whole 0 to 1 range.
                if (Game.MenuMan.mColPickActive)
                {
                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.Left))
                        Game.MenuMan.PointerXFrac -= KeyStep;
                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right))
                        Game.MenuMan.PointerXFrac += KeyStep;
                }
                else
                {
                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.Left))
                        Game.MenuMan.FinePointerXFrac -= KeyStep;
                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right))
                        Game.MenuMan.FinePointerXFrac += KeyStep;
                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up))
                        Game.MenuMan.FinePointerYFrac -= KeyStep;
                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down))
                        Game.MenuMan.FinePointerYFrac += KeyStep;
                }
                // Enter, like the pad A button, swaps control between the hue bar and the shading
                // square on its press edge.
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) && !Game.LastKeyboardState.IsKeyDown(Keys.Enter))
                {
                    Game.MenuMan.mColPickActive = !Game.MenuMan.mColPickActive;
                }
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.Y) && !Game.LastKeyboardState.IsKeyDown(Keys.Y))
                {
                    SwapEditColour();
                }
                // Escape or Backspace closes the picker. The colour written on earlier frames
                // stays in the strip.
                if ((Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) && !Game.LastKeyboardState.IsKeyDown(Keys.Escape)) ||
                    (Game.CurrentKeyboardState.IsKeyDown(Keys.Back) && !Game.LastKeyboardState.IsKeyDown(Keys.Back)))
                {
                    Game.MenuMan.mColorPickerActive = false;
                }
                // Each pad adds its stick movement, and the active pointer is clamped to 0 to 1
                // after every pad.
                for (int s = 0; s < Game.CurrentPadState.Length; s++)
                {
                    // While the bar has control, the left stick's X sweeps the hue at up to one
                    // full width per second. A closes the bar, handing control to the square, and
                    // B closes the picker.
                    if (Game.MenuMan.mColPickActive)
                    {
                        Game.MenuMan.PointerXFrac += Game.CurrentPadState[s].ThumbSticks.Left.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                        if (Game.MenuMan.PointerXFrac < 0.0f)
                            Game.MenuMan.PointerXFrac = 0.0f;
                        else if (Game.MenuMan.PointerXFrac > 1.0f)
                            Game.MenuMan.PointerXFrac = 1.0f;
                        if (Game.CurrentPadState[s].Buttons.A == ButtonState.Pressed)
                        {
                            if (Game.LastPadState[s].Buttons.A != ButtonState.Pressed)
                            {
                                Game.MenuMan.mColPickActive = false;
                            }
                        }
                        if (Game.CurrentPadState[s].Buttons.B == ButtonState.Pressed)
                        {
                            if (Game.LastPadState[s].Buttons.B != ButtonState.Pressed)
                            {
                                Game.MenuMan.mColorPickerActive = false;
                            }
                        }
                    }
                    else
                    {
                        // While the square has control, A hands control back to the bar and B
                        // closes the picker.
                        if (Game.CurrentPadState[s].Buttons.A == ButtonState.Pressed)
                        {
                            if (Game.LastPadState[s].Buttons.A != ButtonState.Pressed)
                            {
                                Game.MenuMan.mColPickActive = true;
                            }
                        }
                        if (Game.CurrentPadState[s].Buttons.B == ButtonState.Pressed)
                        {
                            if (Game.LastPadState[s].Buttons.B != ButtonState.Pressed)
                            {
                                Game.MenuMan.mColorPickerActive = false;
                            }
                        }
                        // Each fine pointer is clamped to 0 to 1 on its own. For example, 0.98
                        // plus a full-right stick over 0.05 seconds gives 1.03, which is clamped
                        // to 1.
                        Game.MenuMan.FinePointerXFrac += Game.CurrentPadState[s].ThumbSticks.Left.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                        if (Game.MenuMan.FinePointerXFrac < 0.0f)
                            Game.MenuMan.FinePointerXFrac = 0.0f;
                        else if (Game.MenuMan.FinePointerXFrac > 1.0f)
                            Game.MenuMan.FinePointerXFrac = 1.0f;
                        // Subtracted because pushing the stick up gives positive Y, while
                        // FinePointerYFrac grows downward on the screen.
                        Game.MenuMan.FinePointerYFrac -= Game.CurrentPadState[s].ThumbSticks.Left.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                        if (Game.MenuMan.FinePointerYFrac < 0.0f)
                            Game.MenuMan.FinePointerYFrac = 0.0f;
                        else if (Game.MenuMan.FinePointerYFrac > 1.0f)
                            Game.MenuMan.FinePointerYFrac = 1.0f;
                    }
                    // Y copies the next other kit colour into the sliders, whichever element has
                    // control.
                    if (Game.CurrentPadState[s].Buttons.Y == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[s].Buttons.Y != ButtonState.Pressed)
                        {
                            SwapEditColour();
                        }
                    }
                }
                // Same hue lerp as RenderColorPicker, so the written colour matches the drawn
                // square.
                float pointerInter = Game.MenuMan.PointerXFrac * 6.0f;

                Color col = new Color((byte)(Game.MenuMan.mBaseCols[(int)pointerInter].R + (pointerInter - Math.Floor(pointerInter)) * (Game.MenuMan.mBaseCols[(int)pointerInter + 1].R - Game.MenuMan.mBaseCols[(int)pointerInter].R)),
                                      (byte)(Game.MenuMan.mBaseCols[(int)pointerInter].G + (pointerInter - Math.Floor(pointerInter)) * (Game.MenuMan.mBaseCols[(int)pointerInter + 1].G - Game.MenuMan.mBaseCols[(int)pointerInter].G)),
                                      (byte)(Game.MenuMan.mBaseCols[(int)pointerInter].B + (pointerInter - Math.Floor(pointerInter)) * (Game.MenuMan.mBaseCols[(int)pointerInter + 1].B - Game.MenuMan.mBaseCols[(int)pointerInter].B)));
                // FinePointerXFrac blends from white at 0 to the hue at 1, then the result is
                // scaled toward black by FinePointerYFrac. For example, a hue red of 200 at X 0.5
                // and Y 0.2 gives (255 - 0.5 * 55) * 0.8 = 182.
                Color pickedCol = new Color((byte)((255.0f - Game.MenuMan.FinePointerXFrac * (255.0f - col.R)) * (1.0f - Game.MenuMan.FinePointerYFrac)),
                (byte)((255.0f - Game.MenuMan.FinePointerXFrac * (255.0f - col.G)) * (1.0f - Game.MenuMan.FinePointerYFrac)),
                (byte)((255.0f - Game.MenuMan.FinePointerXFrac * (255.0f - col.B)) * (1.0f - Game.MenuMan.FinePointerYFrac)));
                // The picked colour is written every frame, so the preview model shows it live.
                // mEditCol chooses which strip colour receives it.
                switch (Game.MenuMan.mEditCol)
                {
                    case (MenuManager.ColorBeingEdited.eBaseShirt):
                        {
                            Game.MenuMan.EditStrip.BaseShirtColor = pickedCol;
                        }; break;
                    case (MenuManager.ColorBeingEdited.eSecondShirt):
                        {
                            Game.MenuMan.EditStrip.ShirtColor = pickedCol;
                        }; break;
                    case (MenuManager.ColorBeingEdited.eBaseShort):
                        {
                            Game.MenuMan.EditStrip.BaseShortColor = pickedCol;
                        }; break;
                    case (MenuManager.ColorBeingEdited.eSecondShort):
                        {
                            Game.MenuMan.EditStrip.SecondShortColor = pickedCol;
                        }; break;
                    case (MenuManager.ColorBeingEdited.eNumberCol):
                        {
                            Game.MenuMan.EditStrip.NumberColor = pickedCol;
                        }; break;
                }
                // Returning here skips DefaultUpdate and the copy back below.
                return;
            }
            // The strip is copied back only on the frame the menu has moved off ShirtEditMenu.
            DefaultUpdate();
            if (Game.MenuMan.CurrentScreen != Game.MenuMan.ShirtEditMenu)
            {
                Game.MenuMan.CopyEditedStripBack();
            }
        }
        
    #endregion

        #region 3D Options Menu
        /// <summary>
        /// The flag is not read; the stadium screen draws only the default menu over the 3D scene.
        /// </summary>
        public void StadiumEditMenuRender(bool ignored)
        {
            DefaultRender(false);
        }

     /// <summary>
     /// Places the camera for the stand being edited and pivots its view direction by CamRot. It
     /// then reads input into CamRot, which takes effect on the next frame because the camera is
     /// already set.
     /// </summary>
     public void StadiumEditMenuUpdate()
        {
            // Stand definitions are rebuilt before StandVals is read for the camera target.
            Game.PitchRend.mActive = true;
            Game.PitchRend.InitializeStandDefinitions();
            Game.GameCamera.mTarget = Game.PitchRend.StandVals[Game.MenuMan.CurrentStandBeingEdited].LocMat.Translation;
            Game.GameCamera.mUp = new Vector3(0, 0, 1);
            // Pitch rotation is about X by default. Stand 1 negates it, stand 2 uses Y, and stand
            // 3 uses Y negated.
            Matrix camRot = Matrix.CreateRotationX(Game.MenuMan.CamRot.Y);
            switch (Game.MenuMan.CurrentStandBeingEdited)
            {
                // Stand 0, and any index without its own case, views from above the pitch centre
                // at height 15.
                default:
                    Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f;
                    Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                    Game.GameCamera.mPos.Z = 15.0f;
                    break;
                case (1):
                    Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f;
                    Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                    Game.GameCamera.mPos.Z = 15.0f;
                    camRot = Matrix.CreateRotationX(-Game.MenuMan.CamRot.Y);
                    break;
                case (2):
                    // Stands 2 and 3 view from 20 units left or right of centre, still at height
                    // 15.
                    Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f - 20.0f;
                    Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                    Game.GameCamera.mPos.Z = 15.0f;
                    camRot = Matrix.CreateRotationY(Game.MenuMan.CamRot.Y);
                    break;
                case (3):
                    Game.GameCamera.mPos.X = Game.PitchRend.WorldDims.X * 0.5f + 20.0f;
                    Game.GameCamera.mPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;
                    Game.GameCamera.mPos.Z = 15.0f;
                    camRot = Matrix.CreateRotationY(-Game.MenuMan.CamRot.Y);
                    break;
            }
            // The camera stays where it is and only the view direction turns: the vector to the
            // stand is yawed by -CamRot.X, pitched by camRot, and re-added to the position.
            Vector3 lookAt = Game.GameCamera.mTarget - Game.GameCamera.mPos;
            Matrix rot = Matrix.CreateRotationZ(-Game.MenuMan.CamRot.X);
            lookAt = Vector3.Transform(lookAt, rot);
            lookAt = Vector3.Transform(lookAt, camRot);
            Game.GameCamera.mTarget = Game.GameCamera.mPos + lookAt;
            // CamRot.X (yaw) changes at 1 radian per second and is clamped to ±0.75. For example,
            // holding left for 0.5 seconds from 0 gives -0.5, and another 0.5 seconds stops at
            // -0.75.
            if (Game.MenuMan.OtherLeftPressed())
            {
                Game.MenuMan.CamRot.X -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (Game.MenuMan.CamRot.X < -0.75f)
                    Game.MenuMan.CamRot.X = -0.75f;
            }
            if (Game.MenuMan.OtherRightPressed())
            {
                Game.MenuMan.CamRot.X += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (Game.MenuMan.CamRot.X > 0.75f)
                    Game.MenuMan.CamRot.X = 0.75f;
            }
            // CamRot.Y (pitch) uses the same rate but a tighter limit of ±0.3.
            if (Game.MenuMan.OtherUpPressed())
            {
                Game.MenuMan.CamRot.Y -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (Game.MenuMan.CamRot.Y < -0.3f)
                    Game.MenuMan.CamRot.Y = -0.3f;
            }
            if (Game.MenuMan.OtherDownPressed())
            {
                Game.MenuMan.CamRot.Y += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (Game.MenuMan.CamRot.Y > 0.3f)
                    Game.MenuMan.CamRot.Y = 0.3f;
            }
            DefaultUpdate();
            // Stand definitions are rebuilt a second time, after DefaultUpdate has run the menu
            // items for this frame.
            Game.PitchRend.InitializeStandDefinitions();
        }
    }
        #endregion
}
