/*
 * Runs the front end of the game: it builds off-screen render targets, loads the menu art, and
 * each frame routes input to the intro, a modal dialog, or the current screen's update delegate.
 * Render draws the current screen, plus any open dialog, into MenuRenderTarget2. While
 * TransitionTimer is positive it also draws LastScreenForRender into MenuRenderTarget.
 * RenderToFrameBuffer then scales those targets onto the back buffer with letterboxing and
 * cross-fades them by the remaining transition time, so it belongs after Render in a frame.
 * LoadGraphicsContent has to run before any rendering, because every draw reads the targets and
 * textures it sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Fitba
{
    public partial class MenuManager
    {
        /// <summary>
        /// Menu targets use the fixed virtual resolution, so menus are laid out in 1280x960
        /// coordinates whatever the display is. The game-sized targets take the back buffer size at
        /// the moment of the call, so they only follow a resize if this runs again.
        /// PreserveContents keeps each target's pixels when another target is bound, because Render
        /// switches between targets within one frame.
        /// </summary>
        public void CreateRenderTargets()
        {
            var w = (int)this.GetRenderWidth();
            var h = (int)this.GetRenderHeight();
            var bw = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
            var bh = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;

            // MenuRenderTarget holds the outgoing screen during a transition, and
            // MenuRenderTarget2 holds the intro or the current screen. RenderToFrameBuffer blends
            // the two.
            MenuRenderTarget = new RenderTarget2D(
                Game.graphics.GraphicsDevice,
                w,
                h,
                false,
                Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                DepthFormat.Depth24Stencil8,
                0,
                RenderTargetUsage.PreserveContents);
            MenuRenderTarget2 = new RenderTarget2D(
                Game.graphics.GraphicsDevice,
                w,
                h,
                false,
                Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                DepthFormat.Depth24Stencil8,
                0,
                RenderTargetUsage.PreserveContents);

            // GameRenderTarget2 is drawn across the whole back buffer by RenderToFrameBuffer when
            // the current screen is hidden during a transition.
            GameRenderTarget = new RenderTarget2D(
                Game.graphics.GraphicsDevice,
                bw,
                bh,
                false,
                Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                DepthFormat.Depth24Stencil8,
                0,
                RenderTargetUsage.PreserveContents);
            GameRenderTarget2 = new RenderTarget2D(
                Game.graphics.GraphicsDevice,
                bw,
                bh,
                false,
                Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                DepthFormat.Depth24Stencil8,
                0,
                RenderTargetUsage.PreserveContents);
            DepthRenderTarget = new RenderTarget2D(
                Game.graphics.GraphicsDevice,
                bw,
                bh,
                false,
                Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                DepthFormat.Depth24Stencil8,
                0,
                RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Creates the render targets first, then loads every effect, font and texture the render
        /// methods read through the content manager. It needs a live graphics device.
        /// </summary>
        public void LoadGraphicsContent()
        {
            this.CreateRenderTargets();

            this.Palletizer = Game.content.Load<Effect>("Shaders/Basic2DPalletizer");
            this.FontSpriteBatch = new SpriteBatch(Game.graphics.GraphicsDevice);
            this.spriteBatch = new SpriteBatch(Game.graphics.GraphicsDevice);
            this.mFrameTex = Game.content.Load<Texture2D>("Gfx/FE/backtex");

            this.mMenuBack = Game.content.Load<Texture2D>("Gfx/FE/Back");
            this.MenuText = Game.content.Load<SpriteFont>("Gfx/Fonts/MenuText");
            this.BigDirtyEgo = Game.content.Load<SpriteFont>("Gfx/Fonts/BigDirtyEgo");
            this.DirtyEgo = Game.content.Load<SpriteFont>("Gfx/Fonts/DirtyEgo");
            this.GardeRaGames = Game.content.Load<Texture2D>("Gfx/FE/TitleText");
            this.PaperBack = Game.content.Load<Texture2D>("Gfx/FE/PaperBack");
            this.Highlight = Game.content.Load<Texture2D>("Gfx/FE/Highlight");
            this.ScrollBar = Game.content.Load<Texture2D>("Gfx/FE/ScrollBar");
            this.ControllerLayout = Game.content.Load<Texture2D>("Gfx/FE/Controller Layout");
            this.RantTex = Game.content.Load<Texture2D>("Gfx/FE/Rant");
            this.Bench = Game.content.Load<Texture2D>("Gfx/FE/Bench");
            this.mFilledStarTex = Game.content.Load<Texture2D>("Gfx/FE/FilledStar");
            this.mEmptyStarTex = Game.content.Load<Texture2D>("Gfx/FE/EmptyStar");
            this.ReadyTex = Game.content.Load<Texture2D>("Gfx/FE/Ready");
            this.NotReadyTex = Game.content.Load<Texture2D>("Gfx/FE/Seated");
            this.Megaphone = Game.content.Load<Texture2D>("Gfx/FE/megaphone");
            this.mBumpersTex = Game.content.Load<Texture2D>("Gfx/Pads/bumpers2");
            this.mTriggersTex = Game.content.Load<Texture2D>("Gfx/Pads/triggers");
            this.mLeftArrow = Game.content.Load<Texture2D>("Gfx/FE/LeftArrow");
            this.mRightArrow = Game.content.Load<Texture2D>("Gfx/FE/RightArrow");

            this.mPadTex = Game.content.Load<Texture2D>("Gfx/Pads/Pad");
            this.mLeftTriggerTex = Game.content.Load<Texture2D>("Gfx/Pads/trigger_left");
            this.mRightTriggerTex = Game.content.Load<Texture2D>("Gfx/Pads/trigger_right");
            this.mAButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_a");
            this.mBButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_b");
            this.mXButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_x");
            this.mYButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_y");
            this.mStartButtonTex = Game.content.Load<Texture2D>("Gfx/Pads/button_start");
            this.mUpAndDownTex = Game.content.Load<Texture2D>("Gfx/Pads/UpAndDown");

            // Loads the same asset as mMenuBack, and RenderDialog uses it as the dialog's backing
            // panel.
            this.mTornPaperBack = Game.content.Load<Texture2D>("Gfx/FE/Back");
            this.mColPicker = Game.content.Load<Texture2D>("Gfx/FE/ColPicker");
            this.mPointer = Game.content.Load<Texture2D>("Gfx/FE/Pointer");
            this.mBallMarker = Game.content.Load<Texture2D>("Gfx/FE/ball");

            this.mWhite = Game.content.Load<Texture2D>("Gfx/FE/White");
            this.mGradient = Game.content.Load<Texture2D>("Gfx/FE/Gradient");

            // Slots 0 to 7 are all filled here, so mStripTex needs at least eight entries. The
            // order of assignment does not matter.
            this.mStripTex[0] = Game.content.Load<Texture2D>("Gfx/FE/ShirtPlain");
            this.mStripTex[1] = Game.content.Load<Texture2D>("Gfx/FE/ShirtStripe");
            this.mStripTex[2] = Game.content.Load<Texture2D>("Gfx/FE/ShirtTopBar");
            this.mStripTex[3] = Game.content.Load<Texture2D>("Gfx/FE/ShirtSleeves");
            this.mStripTex[4] = Game.content.Load<Texture2D>("Gfx/FE/ShirtHalves");
            this.mStripTex[6] = Game.content.Load<Texture2D>("Gfx/FE/ShirtHoops");
            this.mStripTex[5] = Game.content.Load<Texture2D>("Gfx/FE/ShirtCenterStripe");
            this.mStripTex[7] = Game.content.Load<Texture2D>("Gfx/FE/ShirtTopStripe");

            // mShortTex needs at least two entries.
            this.mShortTex[0] = Game.content.Load<Texture2D>("Gfx/FE/shortsplain");
            this.mShortTex[1] = Game.content.Load<Texture2D>("Gfx/FE/shortstrim");
        }

        /// <summary>
        /// Returns the index of the first item with IsSelected set. If no item is selected, the
        /// loop ends with index equal to Count and the method returns 0. It also returns 0 for an
        /// empty list, which is not a valid index, so callers must check Count before using the
        /// result.
        /// </summary>
        public int GetCurrentSelection()
        {
            var screen = this.CurrentScreen;

            var index = 0;
            foreach ( var mi in screen.Items )
            {
                if ( mi.IsSelected )
                {
                    break;
                }
                index++;
            }

            if ( index >= screen.Items.Count )
            {
                return 0;
            }
            return index;
        }

        /// <summary>
        /// Clears the first selected item, steps by Dirn, wraps once at either end and selects the
        /// item it lands on. Example with 3 items and item 0 selected: Dirn -1 gives -1, which
        /// wraps to 2. With nothing selected, index starts at Count, so Dirn +1 wraps to item 0 and
        /// Dirn -1 lands on the last item. The wrap happens once, not as a modulo: with 5 items,
        /// index 4 and Dirn 3, the result is 0, not 2.
        /// </summary>
        public void MoveSelection(int Dirn)
        {
            var screen = this.CurrentScreen;

            var index = 0;
            foreach ( var mi in screen.Items )
            {
                if ( mi.IsSelected )
                {
                    mi.IsSelected = false;
                    break;
                }
                index++;
            }

            index += Dirn;
            if ( index < 0 )
            {
                index = screen.Items.Count - 1;
            }
            else if ( index >= screen.Items.Count )
            {
                index = 0;
            }

            // With an empty list, index has been wrapped to 0 but no item exists, so nothing is
            // selected.
            if ( screen.Items.Count > 0 )
            {
                var mi = screen.Items[index];
                mi.IsSelected = true;
            }
        }

        /// <summary>
        /// Runs in two phases across frames. The first call only fetches the cue. Later calls wait
        /// until the cue is actually playing, or audio is off, and only then start the loading
        /// timer and the loading thread, so the intro's timed visuals line up with the sound.
        /// </summary>
        public void UpdateIntro()
        {
            if ( this.mStartedIntro == false )
            {
                this.mStartedIntro = true;
                if ( Game.AudioEnabled )
                {
                    IntroCue = Game.soundBank.GetCue("GardeRaTyped");
                }
            }
            else if ( this.mIntroStartedPlaying == false )
            {
                // With audio disabled IntroCue is never fetched, so the AudioEnabled check has to
                // come first to keep IntroCue from being read.
                if ( Game.AudioEnabled == false || IntroCue.IsPlaying )
                {
                    this.mIntroStartedPlaying = true;
                    this.mIntroStartTime = (float)Game.CurrentGameTime.TotalGameTime.TotalMilliseconds;

                    Game.LoadingTimer.Start();

                    // Thread.Start throws if the thread is started twice. Setting
                    // mIntroStartedPlaying above keeps this branch from being entered again.
                    Game.GameMan.LoadingThread.Start();
                }

                // Keeps asking the cue to play while it is prepared, until IsPlaying turns true on
                // a later frame.
                if ( Game.AudioEnabled && IntroCue.IsPrepared )
                {
                    IntroCue.Play();
                }
            }
        }

        /// <summary>
        /// Moves to the pending screen, if one is set, and always clears it so a later dialog
        /// confirm cannot reuse an old destination.
        /// </summary>
        public void ProgressFromDialog()
        {
            if ( this.ScreenToProgressTo != null )
            {
                ChangeToScreen(this.ScreenToProgressTo);
            }
            this.ScreenToProgressTo = null;
        }

        /// <summary>
        /// Appends newly pressed keys to mDialogString. A key counts only on the frame it goes
        /// down, found by comparing with LastKeyboardState. Letters come from the enum name and are
        /// lower-cased unless a Shift key is held. Digits come from the offset from Keys.D0, so
        /// Keys.D5 gives '5'. Space is kept. Every other key, including the number pad and
        /// punctuation, is ignored.
        /// </summary>
        private void UpdateString()
        {
            var shift = Game.CurrentKeyboardState.IsKeyDown(Keys.LeftShift) || Game.CurrentKeyboardState.IsKeyDown(Keys.RightShift);
            foreach ( var key in Game.CurrentKeyboardState.GetPressedKeys() )
            {
                if ( Game.LastKeyboardState.IsKeyDown(key) )
                {
                    continue;
                }
                if ( key >= Keys.A && key <= Keys.Z )
                {
                    mDialogString += shift ? key.ToString() : key.ToString().ToLower();
                }
                else if ( key >= Keys.D0 && key <= Keys.D9 )
                {
                    mDialogString += ( char )( '0' + ( key - Keys.D0 ) );
                }
                else if ( key == Keys.Space )
                {
                    mDialogString += " ";
                }
            }
        }

        /// <summary>
        /// Handles a dialog on press edges only, so a held button fires once. A and Enter confirm
        /// and move to any pending screen. B, Escape, and Backspace outside text mode close the
        /// dialog without moving. In text mode Backspace deletes the last character instead. Text
        /// input is read last, so a frame that closes the dialog does not also append typed keys.
        /// </summary>
        public void UpdateDialog()
        {

            // Every pad slot is checked, so any connected controller can answer the dialog.
            for ( var i = 0; i < Game.CurrentPadState.Length; i++ )
            {
                if ( Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed )
                {
                    if ( Game.LastPadState[i].Buttons.A != ButtonState.Pressed )
                    {
                        mDialogActive = Dialog.eInActive;
                        this.ProgressFromDialog();
                    }
                }

                if ( Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed )
                {
                    if ( Game.LastPadState[i].Buttons.B != ButtonState.Pressed )
                    {
                        mDialogActive = Dialog.eInActive;
                    }
                }
            }

            if ( Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) && !Game.LastKeyboardState.IsKeyDown(Keys.Enter) )
            {
                mDialogActive = Dialog.eInActive;
                this.ProgressFromDialog();
            }

            if ( Game.CurrentKeyboardState.IsKeyDown(Keys.Back) && !Game.LastKeyboardState.IsKeyDown(Keys.Back) )
            {
                // Backspace is not one of the keys UpdateString accepts, so deleting here cannot
                // be undone by the append later in the same frame.
                if ( mDialogActive == Dialog.eActiveWithStringInput )
                {
                    if ( mDialogString.Length > 0 )
                    {
                        mDialogString = mDialogString.Remove(mDialogString.Length - 1, 1);
                    }
                }
                else
                {
                    mDialogActive = Dialog.eInActive;
                }
            }

            if ( Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) && !Game.LastKeyboardState.IsKeyDown(Keys.Escape) )
            {
                mDialogActive = Dialog.eInActive;
            }

            if ( mDialogActive == Dialog.eActiveWithStringInput )
            {
                UpdateString();
            }
        }

        /// <summary>
        /// Input priority: the intro takes over completely, then an open dialog blocks the screen's
        /// own update, and only then does the current screen's delegate run.
        /// </summary>
        public void Update()
        {
            if ( this.mDisplayingIntro )
            {
                this.UpdateIntro();
                return;
            }

            if ( this.mDialogActive != Dialog.eInActive )
            {
                this.UpdateDialog();
                return;
            }

            this.CurrentScreen.mUpdateFunc();
        }

        /// <summary>
        /// A fixed 4:3 virtual resolution. CreateRenderTargets, every layout calculation and the
        /// letterboxing in RenderToFrameBuffer all depend on it.
        /// </summary>
        public float GetRenderWidth()
        {
            return 1280;
        }

        public float GetRenderHeight()
        {
            return 960;
        }

        /// <summary>
        /// Draws nothing until UpdateIntro has seen the cue start. It ends the intro once more than
        /// 4000 ms have passed on the loading timer and loading has completed, but it still draws
        /// this frame, so Render can go on to the menu in the same call.
        /// </summary>
        public void RenderIntro(GameTime gameTime)
        {
            if ( this.mIntroStartedPlaying == false )
            {
                return;
            }

            Rectangle ScreenRect = new Rectangle();
            Rectangle TexRect = new Rectangle();

            float TexWidth = 1024f;
            float ElapsedMs;

            ElapsedMs = Game.LoadingTimer.ElapsedMilliseconds;

            if ( ElapsedMs > 4000f )
            {
                if ( Game.GameMan.LoadingCompleted )
                {
                    this.mDisplayingIntro = false;
                    Game.LoadingTimer.Stop();
                    this.CompletedTextDisplay = true;
                }
            }

            int LetterIndex = 0;
            // Finds how many entries of LetterTimesInMs have passed, capped at the last index so
            // the lookup below stays in range.
            for ( ; LetterIndex < LetterTimesInMs.Length - 1 && LetterTimesInMs[LetterIndex] < ElapsedMs; LetterIndex++ )
            {
                ;
            }

            // Converts the letter position into a fraction of the 1024-wide title texture. For
            // example, a value of 512 would give 0.5.
            float CurrentWidth = LetterCoordsBase1024[LetterIndex] / TexWidth;

            // The destination starts a quarter of the way in, at (320, 240), and is 640 *
            // CurrentWidth wide and 240 tall. The source is 1024 * CurrentWidth wide and 128 tall.
            // Both grow by the same fraction, so the title is revealed from the left without
            // changing its scale.
            ScreenRect.X = (int)(this.GetRenderWidth() * 0.25f);
            ScreenRect.Y = (int)(this.GetRenderHeight() * 0.25f);
            ScreenRect.Width = (int)(this.GetRenderWidth() * 0.5f * CurrentWidth);
            ScreenRect.Height = (int)(this.GetRenderHeight() * 0.25f);

            TexRect.X = 0;
            TexRect.Y = 0;
            TexRect.Width = (int)(TexWidth * CurrentWidth);
            TexRect.Height = 128;


            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            this.spriteBatch.Draw(this.PaperBack, new Rectangle(0, 0, (int)this.GetRenderWidth(), (int)this.GetRenderHeight()), Color.White);
            this.spriteBatch.Draw(this.GardeRaGames, ScreenRect, TexRect, Color.White);

            // Converts elapsed loading time at 0.05 per millisecond, so 2000 ms gives 100.
            LoadingCounter = Game.LoadingTimer.ElapsedMilliseconds * 0.05f;

            int StarSize = 20;
            // Five 20-pixel stars begin at 1280 * 0.85 - 100 = 988 and 960 * 0.85 = 816, ending at
            // x = 1088.
            ScreenRect.X = (int)(this.GetRenderWidth() * 0.85f - (StarSize * 5));
            ScreenRect.Y = (int)(this.GetRenderHeight() * 0.85f);
            ScreenRect.Width = StarSize;
            ScreenRect.Height = StarSize;

            int Filled = 0;

            if ( ElapsedMs > 2925f )
            {
                // After 2925 ms, one more star fills every 250 ms, and the modulo restarts the
                // cycle at zero after five. For example, 3700 ms gives 775 / 250 = 3 filled stars,
                // and 4425 ms gives 6 % 6 = 0.
                Filled = ((int)((ElapsedMs - 2925f) / 250f) % 6);
                this.CompletedTextDisplay = true;
            }
            else
            {
                this.CompletedTextDisplay = false;
            }

            for ( int i = 0; i < 5; i++ )
            {
                if ( i < Filled )
                {
                    this.spriteBatch.Draw(this.mFilledStarTex, ScreenRect, new Color(40, 50, 1, 255));
                }
                else
                {
                    // Empty stars use the same tint at half alpha.
                    this.spriteBatch.Draw(this.mEmptyStarTex, ScreenRect, new Color(40, 50, 1, 128));
                }

                ScreenRect.X = ScreenRect.X + StarSize;
            }

            this.spriteBatch.End();
        }

        /// <summary>
        /// Draws the open dialog into whichever target Render has bound, so it becomes part of the
        /// menu image that RenderToFrameBuffer scales. The panel is centred. Text mode uses a fixed
        /// 800x400 panel. Otherwise the panel is 1.2 times the widest line wide and 150 plus all
        /// line heights tall.
        /// </summary>
        private void RenderDialog()
        {
            if ( mHideDialog )
            {
                return;
            }

            Vector2 ScreenPos = new Vector2();
            Vector2 ScreenDims = new Vector2();

            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            Rectangle TextRect = new Rectangle();

            float DialogWidth = 0;
            float DialogHeight = 0;

            foreach ( var entry in this.mDialogText )
            {
                ScreenDims = this.MenuText.MeasureString(entry);
                if ( ScreenDims.X > DialogWidth )
                {
                    DialogWidth = ScreenDims.X;
                }
                DialogHeight += this.MenuText.LineSpacing;
            }

            // The button row, padded with spaces and followed by Cancel, is measured too, so the
            // panel is never narrower than its buttons.
            ScreenDims = this.MenuText.MeasureString(this.mDialogContinueString + "               Cancel");
            if ( ScreenDims.X > DialogWidth )
            {
                DialogWidth = ScreenDims.X;
            }

            if ( mDialogActive == Dialog.eActiveWithStringInput )
            {
                TextRect.Width = 800;
                TextRect.Height = 400;
            }
            else
            {
                TextRect.Width = (int)(DialogWidth * 1.2f);
                TextRect.Height = 150 + (int)DialogHeight;
            }

            TextRect.X = (int)((this.GetRenderWidth() - TextRect.Width) * 0.5f);
            TextRect.Y = (int)((this.GetRenderHeight() - TextRect.Height) * 0.5f);

            this.spriteBatch.Draw(this.mTornPaperBack, TextRect, new Color(255, 255, 255, 200));

            // Text starts inset by 10% of the panel width and 15% of its height. For example, a
            // 500-wide panel sits at x = 390 and its text at (1280 - 400) / 2 = 440.
            ScreenPos.X = (this.GetRenderWidth() - (TextRect.Width * 0.8f)) * 0.5f;
            ScreenPos.Y = (this.GetRenderHeight() - (TextRect.Height * 0.7f)) * 0.5f;

            Color TextColour = new Color(81, 78, 50);

            foreach ( var entry in this.mDialogText )
            {
                this.spriteBatch.DrawString(this.MenuText, entry, ScreenPos, TextColour);
                ScreenPos.Y = ScreenPos.Y + this.MenuText.LineSpacing;
            }

            if ( mDialogActive == Dialog.eActiveWithStringInput )
            {
                ScreenPos.Y = ScreenPos.Y + this.MenuText.LineSpacing;
                this.spriteBatch.DrawString(Game.MenuMan.MenuText, this.mDialogString, ScreenPos, TextColour);
                ScreenDims = Game.MenuMan.MenuText.MeasureString(this.mDialogString);
                ScreenPos.X = ScreenPos.X + ScreenDims.X;
                // Three ticks per second, drawn only on odd ticks, so the cursor shows for a third
                // of a second and hides for a third of a second.
                int FlashTimer = ( int )( Game.CurrentGameTime.TotalGameTime.TotalSeconds * 3f );
                if ( ( FlashTimer & 1 ) > 0 )
                {
                    this.spriteBatch.DrawString(Game.MenuMan.MenuText, "_", ScreenPos, TextColour);
                }

                // Two line steps leave a blank line between the typed text and the button row.
                ScreenPos.Y = ScreenPos.Y + this.MenuText.LineSpacing;
                ScreenPos.Y = ScreenPos.Y + this.MenuText.LineSpacing;
            }

            // With no pending screen, only the confirm prompt is shown, centred. With a pending
            // screen, confirm and Cancel share one centred row.
            if ( this.ScreenToProgressTo == null )
            {
                ScreenDims = Game.MenuMan.MenuText.MeasureString(this.mDialogContinueString);
                ScreenPos.X = (this.GetRenderWidth() - ScreenDims.X) * 0.5f;

                // A square icon, one line high, is placed LineSpacing + 8 pixels left of its
                // label. It is drawn only when a pad is connected, so keyboard-only players see
                // text alone.
                TextRect.X = ( int )( ScreenPos.X - ( Game.MenuMan.MenuText.LineSpacing + 8 ) );
                TextRect.Y = ( int )ScreenPos.Y;
                TextRect.Height = Game.MenuMan.MenuText.LineSpacing;
                TextRect.Width = TextRect.Height;

                if ( Game.GameMan.NumPadsConnected() > 0 )
                {
                    this.spriteBatch.Draw(Game.MenuMan.mAButtonTex, TextRect, Color.White);
                    TextRect.X = TextRect.X - ( Game.MenuMan.MenuText.LineSpacing + 8 );
                }

                this.spriteBatch.DrawString(Game.MenuMan.MenuText, this.mDialogContinueString, ScreenPos, TextColour);
            }
            else
            {
                ScreenDims = Game.MenuMan.MenuText.MeasureString(this.mDialogContinueString + "    Cancel");
                ScreenPos.X = (this.GetRenderWidth() - ScreenDims.X) * 0.5f;

                TextRect.X = ( int )( ScreenPos.X - ( Game.MenuMan.MenuText.LineSpacing + 8 ) );
                TextRect.Y = ( int )ScreenPos.Y;
                TextRect.Height = Game.MenuMan.MenuText.LineSpacing;
                TextRect.Width = TextRect.Height;

                if ( Game.GameMan.NumPadsConnected() > 0 )
                {
                    this.spriteBatch.Draw(Game.MenuMan.mAButtonTex, TextRect, Color.White);
                    TextRect.X = TextRect.X - ( Game.MenuMan.MenuText.LineSpacing + 8 );
                }

                this.spriteBatch.DrawString(Game.MenuMan.MenuText, this.mDialogContinueString, ScreenPos, TextColour);

                ScreenDims = Game.MenuMan.MenuText.MeasureString(this.mDialogContinueString);
                // Cancel starts after the confirm text plus three icon widths, leaving room for
                // the B icon in front of it.
                ScreenPos.X = ScreenPos.X + (ScreenDims.X + (TextRect.Width * 3));

                TextRect.X = ( int )( ScreenPos.X - ( Game.MenuMan.MenuText.LineSpacing + 8 ) );
                TextRect.Y = ( int )ScreenPos.Y;
                TextRect.Height = Game.MenuMan.MenuText.LineSpacing;
                TextRect.Width = TextRect.Height;

                if ( Game.GameMan.NumPadsConnected() > 0 )
                {
                    this.spriteBatch.Draw(Game.MenuMan.mBButtonTex, TextRect, Color.White);
                    TextRect.X = TextRect.X - ( Game.MenuMan.MenuText.LineSpacing + 8 );
                }

                this.spriteBatch.DrawString(Game.MenuMan.MenuText, "Cancel", ScreenPos, TextColour);
            }

            this.spriteBatch.End();
        }

        /// <summary>
        /// Counts teams whose LeagueName equals the division name at DivIndex, using a
        /// case-sensitive string comparison and a linear scan on each call. It returns 0 when
        /// nothing matches.
        /// </summary>
        public int CountTeamsInDiv(int DivIndex)
        {
            var ret = 0;
            for ( var i = 0; i < Game.GameMan.TeamDefinitions.Count; i++ )
            {
                if ( Game.GameMan.TeamDefinitions[i].LeagueName == Game.GameMan.DivisionNames[DivIndex] )
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Renders the intro or the menus into off-screen targets. It leaves the back buffer to
        /// RenderToFrameBuffer, which is why the target is reset to null before returning.
        /// </summary>
        public void Render(GameTime gameTime)
        {
            if ( this.mDisplayingIntro )
            {
                // The intro frame blocks the calling thread for 30 ms on each frame while the
                // loading thread runs.
                Thread.Sleep(30);

                Game.graphics.GraphicsDevice.SetRenderTarget(this.MenuRenderTarget2);

                this.RenderIntro(gameTime);

                Game.graphics.GraphicsDevice.SetRenderTarget(null);

                // Checked again because RenderIntro can end the intro, and then the menu is drawn
                // in this same call.
                if ( this.mDisplayingIntro )
                {
                    return;
                }
            }


            // During a transition the outgoing screen is redrawn into MenuRenderTarget every frame
            // with its own colours and scales, so it can be faded out. Depth testing is turned off
            // for this pass and restored to Default afterwards.
            if ( this.TransitionTimer > 0 )
            {
                Game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;

                var screen = this.LastScreenForRender;
                // The timer is reduced before the frame is composited, so RenderToFrameBuffer sees
                // the updated value.
                this.TransitionTimer -= gameTime.ElapsedGameTime.Milliseconds;

                Game.graphics.GraphicsDevice.SetRenderTarget(this.MenuRenderTarget);
                Game.graphics.GraphicsDevice.Clear(screen.mBackGroundColour);

                var MenuBranchRect = new Rectangle();
                this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // The menu back art is 1.5 times its width times the screen's X scale, centred
                // horizontally. For example, a 400-pixel texture at scale 1 is 600 wide at x =
                // 340. Its height is the texture height plus 150, times the Y scale.
                var sc = 1.5f * screen.mFrameScale.X;

                MenuBranchRect.X = ( int )( this.GetRenderWidth() * 0.5f - ( ( this.mMenuBack.Width * 0.5f ) * sc ) );
                MenuBranchRect.Y = -25;
                MenuBranchRect.Width = ( int )( this.mMenuBack.Width * sc );
                MenuBranchRect.Height = ( int )( ( this.mMenuBack.Height + 150 ) * screen.mFrameScale.Y );

                this.spriteBatch.Draw(this.mMenuBack, MenuBranchRect, new Color(255, 255, 255, 240));

                MenuBranchRect.X = 0;
                MenuBranchRect.Y = 0;
                MenuBranchRect.Width = ( int )this.GetRenderWidth();
                MenuBranchRect.Height = ( int )this.GetRenderHeight();

                this.spriteBatch.Draw(this.mFrameTex, MenuBranchRect, new Color(rc, gc, bc, ac));

                this.spriteBatch.End();

                screen.mRenderFunc(false);

                Game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }

            // A hidden screen draws no menu. During a transition MenuRenderTarget2 is cleared to
            // zero alpha, so only the game image and the fading old menu show.
            if ( this.CurrentScreen.IsHidden )
            {
                if ( this.TransitionTimer > 0 )
                {
                    Game.graphics.GraphicsDevice.SetRenderTarget(this.MenuRenderTarget2);
                    Game.graphics.GraphicsDevice.Clear(new Color(255, 0, 0, 0));
                }

                return;
            }

            Game.graphics.GraphicsDevice.SetRenderTarget(this.MenuRenderTarget2);
            Game.graphics.GraphicsDevice.Clear(this.CurrentScreen.mBackGroundColour);

            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            var MenuFrameRect = new Rectangle();
            // Screens that clear the view get the full-screen frame texture under the menu back.
            // Those that do not leave the background colour as it is.
            if ( this.CurrentScreen.ClearScreen )
            {
                MenuFrameRect.X = 0;
                MenuFrameRect.Y = 0;
                MenuFrameRect.Width = ( int )this.GetRenderWidth();
                MenuFrameRect.Height = ( int )this.GetRenderHeight();

                this.spriteBatch.Draw(this.mFrameTex, MenuFrameRect, new Color(rc, gc, bc, ac));
            }

            this.spriteBatch.End();

            this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Same sizing as the transition pass, but shifted by the screen's mFrameOffset and
            // pushed 25 pixels down.
            var tsc = 1.5f * this.CurrentScreen.mFrameScale.X;

            MenuFrameRect.X = ( int )( this.GetRenderWidth() * 0.5f + this.CurrentScreen.mFrameOffset.X - ( ( this.mMenuBack.Width * 0.5f ) * tsc ) );
            MenuFrameRect.Y = ( int )( 25f + this.CurrentScreen.mFrameOffset.Y );
            MenuFrameRect.Width = ( int )( this.mMenuBack.Width * tsc );
            MenuFrameRect.Height = ( int )( ( this.mMenuBack.Height + 150 ) * this.CurrentScreen.mFrameScale.Y );

            if ( this.CurrentScreen.ClearScreen == false )
            {
                this.spriteBatch.Draw(this.mMenuBack, MenuFrameRect, new Color(255, 255, 255, 240));
            }
            else
            {
                this.spriteBatch.Draw(this.mMenuBack, MenuFrameRect, new Color(255, 255, 255, 200));
            }

            this.spriteBatch.End();

            // The screen's own content goes over the frame, and any open dialog goes on top of
            // everything.
            this.CurrentScreen.mRenderFunc(false);

            if ( this.mDialogActive != Dialog.eInActive )
            {
                RenderDialog();
            }

            Game.graphics.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Scales the 1280x960 menu image to the back buffer, keeping its 4:3 shape by centring it
        /// with bars on the spare axis.
        /// </summary>
        public void RenderToFrameBuffer()
        {
            Rectangle DisplayRectangle = new Rectangle();
            DisplayRectangle.X = 0;
            DisplayRectangle.Y = 0;
            DisplayRectangle.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
            DisplayRectangle.Height = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;

            var sc = (float)Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth / (float)Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
            var rs = Game.MenuMan.GetRenderWidth() / Game.MenuMan.GetRenderHeight();

            // Wider display, for example 1920x1080: the scale is 1080 / 960 = 1.125, the width
            // 1440, and 480 spare pixels give x = 240.
            if ( sc > rs )
            {

                var ws = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight / Game.MenuMan.GetRenderHeight();
                var sw = Game.MenuMan.GetRenderWidth() * ws;
                var sp = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - sw;
                DisplayRectangle.X = ( int )( sp * 0.5f );
                DisplayRectangle.Width = ( int )sw;
            }
            else if ( sc < rs )
            {
                var ws = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth / Game.MenuMan.GetRenderWidth();
                var sh = Game.MenuMan.GetRenderHeight() * ws;
                var sp = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight - sh;
                DisplayRectangle.Y = ( int )( sp * 0.5f );
                DisplayRectangle.Height = ( int )sh;
            }

            float Alpha = 0f;

            if ( this.TransitionTimer > 0 )
            {
                Game.graphics.GraphicsDevice.SetRenderTarget(null);
                // Alpha goes from 1 at the start of a transition to 0 at its end. For example, 250
                // left of 500 gives 0.5, about 127 for both layers.
                Alpha = this.TransitionTimer / ( float )this.mFullTransitionTime;

                Game.graphics.GraphicsDevice.Clear(Color.Black);
                this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // When the new screen is hidden, the game image fills the whole back buffer and
                // fades in while the old menu fades out over it. Otherwise the old menu fades out
                // while the new one fades in inside the letterbox.
                if ( this.CurrentScreen.IsHidden )
                {
                    Rectangle BackBufferRect = new Rectangle();
                    BackBufferRect.X = 0;
                    BackBufferRect.Y = 0;
                    BackBufferRect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                    BackBufferRect.Height = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
                    this.spriteBatch.Draw(this.GameRenderTarget2, BackBufferRect, new Color(255, 255, 255, ( int )( 255f - ( 255f * Alpha ) )));
                    this.spriteBatch.Draw(this.MenuRenderTarget, DisplayRectangle, new Color(255, 255, 255, ( int )( 255f * Alpha )));
                }
                else
                {
                    this.spriteBatch.Draw(this.MenuRenderTarget, DisplayRectangle, new Color(255, 255, 255, ( int )( 255f * Alpha )));
                    this.spriteBatch.Draw(this.MenuRenderTarget2, DisplayRectangle, new Color(255, 255, 255, ( int )( 255f - ( 255f * Alpha ) )));
                }
                this.spriteBatch.End();
                return;
            }
            else if ( this.CurrentScreen.IsHidden == false )
            {
                Game.graphics.GraphicsDevice.SetRenderTarget(null);

                // Clears only for screens that clear the view. Otherwise the bars around the menu
                // keep whatever the back buffer already holds. A hidden screen with no transition
                // draws nothing here.
                if ( this.CurrentScreen.ClearScreen )
                {
                    Game.graphics.GraphicsDevice.Clear(Color.Black);
                }

                this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                this.spriteBatch.Draw(this.MenuRenderTarget2, DisplayRectangle, new Color(255, 255, 255, 255));
                this.spriteBatch.End();
            }

        }

        /// <summary>
        /// Leaves a match and returns to the lobby. The current screen is unhidden before
        /// ChangeToScreen runs, and only the server instance ends the game on the network session.
        /// </summary>
        public void ReturnToLobby()
        {
            Game.MenuMan.CurrentScreen.IsHidden = false;
            Game.GameMan.EndGame();
            Game.MenuMan.ChangeToScreen(Game.MenuMan.LobbyMenu);
            if ( Game.GameMan.GameNet.IAmServer )
            {
                Game.GameMan.GameNet.NetSession.EndGame();
            }
        }

    }
}
