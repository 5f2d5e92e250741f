/*
 * Draws the bar of controller button prompts at the foot of the menu, plus the server browser and
 * lobby screens and a small pitch map of a team's line-up, all through
 * Game.MenuMan.FontSpriteBatch. The per-frame update handlers compare each pad's current state
 * with its last state, and some compare the keyboard too, so an action fires once per press rather
 * than every frame it is held. LobbyUpdate also drives the start of a network game. It uses the
 * session's ready flags and a millisecond counter in MenuMan that LobbyRender reads to show the
 * countdown. MainMenuUpdate steps through a small state machine that asks once for a storage
 * device and then loads settings and user divisions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
namespace Fitba
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Lays out every prompt whose bit is set in PromptFlags as a single centred row. It makes
        /// two passes: the first adds up the total row width and the second draws each icon and
        /// label from left to right. Both passes must add the same amount per prompt, or the row
        /// drifts off centre. When Batch is false, the caller must already have begun
        /// FontSpriteBatch and must end it afterwards.
        /// </summary>
        public void RenderPrompts(int PromptFlags, bool Batch, SpriteBatch FontSpriteBatch, float yoffset)
        {

            // The total row width in pixels, filled in below. Each set flag adds two gaps, its
            // icon width and its label width.
            float width = 0;
            int XOffset = 8;
            Color promptcolor = new Color(129, 140, 94);
            float PromptSize = 0.8f;
            SpriteFont PromptText = Game.MenuMan.MenuText;

            // Labels are drawn at PromptSize scale, so their measured widths are scaled the same
            // way before they enter the layout. The strings must match the ones passed to
            // DrawString below.
            int Wid_Select = (int)(PromptText.MeasureString("Select").X * PromptSize);
            int Wid_Refresh = (int)(PromptText.MeasureString("Refresh").X * PromptSize);
            int Wid_Back = (int)(PromptText.MeasureString("Back").X * PromptSize);
            int Wid_GamerCard = (int)(PromptText.MeasureString("Gamer Card").X * PromptSize);
            int Wid_Proceed = (int)(PromptText.MeasureString("Proceed").X * PromptSize);
            int Wid_ChangeTeam = (int)(PromptText.MeasureString("Change Team").X * PromptSize);
            int Wid_ChangeDiv = (int)(PromptText.MeasureString("Change Division").X * PromptSize);
            int Wid_ChangeStrip = (int)(PromptText.MeasureString("Change Strip").X * PromptSize);
            int Wid_ChangeFormation = (int)(PromptText.MeasureString("Change Formation").X * PromptSize);
            int Wid_CancelChanges = (int)(PromptText.MeasureString("Cancel Changes").X * PromptSize);
            int Wid_InviteFriend = (int)(PromptText.MeasureString("Invite Friend").X * PromptSize);
            int Wid_Save_Team_Def = (int)(PromptText.MeasureString("Save Team Definition").X * PromptSize);
            int Wid_Return = (int)(PromptText.MeasureString("Return").X * PromptSize);
            int Wid_Select_Team = (int)(PromptText.MeasureString("Select Team").X * PromptSize);
            int Wid_RotationPlay = (int)(PromptText.MeasureString("Resume Rotation").X * PromptSize);
            int Wid_RotationPause = (int)(PromptText.MeasureString("Pause Rotation").X * PromptSize);

            // Icons are square and one scaled line high. H_BigButt is twice as wide and is used
            // for the bumper and trigger icons. For example, a LineSpacing of 30 gives 24 and 48
            // pixels.
            int H_StdButt = (int)(PromptText.LineSpacing * PromptSize);
            int H_BigButt = (int)(2 * PromptText.LineSpacing * PromptSize);

            // The order of these checks does not matter, since they only sum. For example, with
            // Select and Back set, a 24-pixel icon and label widths of 50 and 40, the width is
            // (16+24+50) + (16+24+40) = 170.
            if ((PromptFlags & (int)ePromptFlags.eReturn) > 0)
            {
                width += 2 * XOffset;
                width += H_BigButt;
                width += Wid_Return;
            }
            if ((PromptFlags & (int)ePromptFlags.eGrabFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_BigButt;
                width += Wid_Save_Team_Def;
            }
            if ((PromptFlags & (int)ePromptFlags.eInviteFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_BigButt;
                width += Wid_InviteFriend;
            }
            if ((PromptFlags & (int)ePromptFlags.eChangeTeamFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_BigButt;
                width += Wid_ChangeTeam;
            }
            if ((PromptFlags & (int)ePromptFlags.eChangeDivFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_BigButt;
                width += Wid_ChangeDiv;
            }
            if ((PromptFlags & (int)ePromptFlags.eChangeStrip) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_ChangeStrip;
            }
            if ((PromptFlags & (int)ePromptFlags.eSelectFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_Select;
            }
            if ((PromptFlags & (int)ePromptFlags.eRefreshFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_Refresh;
            }

            if ((PromptFlags & (int)ePromptFlags.eGamerCardFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_GamerCard;
            }
            if ((PromptFlags & (int)ePromptFlags.eProceedFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_Proceed;
            }
            if ((PromptFlags & (int)ePromptFlags.eBackFlags) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_Back;
            }
            if ((PromptFlags & (int)ePromptFlags.eChangeFormation) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_ChangeFormation;
            }
            if ((PromptFlags & (int)ePromptFlags.eCancelChanges) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_CancelChanges;
            }
            // Select Team shows a left and a right arrow side by side, so two icon widths are
            // added here.
            if ((PromptFlags & (int)ePromptFlags.eSelectTeamFlags) > 0)
            {
                width += 2 * XOffset;
                width += 2 * H_StdButt;
                width += Wid_Select_Team;
            }
            if ((PromptFlags & (int)ePromptFlags.eResumeRotation) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_RotationPlay;
            }
            if ((PromptFlags & (int)ePromptFlags.ePauseRotation) > 0)
            {
                width += 2 * XOffset;
                width += H_StdButt;
                width += Wid_RotationPause;
            }

            // The method begins and ends the batch itself only when asked. This lets callers that
            // already hold an open batch draw the prompts inside it.
            if (Batch)
            {
                FontSpriteBatch.Begin();
            }

            // The row is anchored on the screen's horizontal centre at 85% of its height. yoffset
            // lets a caller move the whole row up or down.
            Vector2 p = new Vector2(GetRenderWidth() * 0.5f, GetRenderHeight() * 0.85f + yoffset);

            Rectangle r;
            // The optional backing panel is 60 pixels wider than the row on each side. It starts
            // half an icon above the row and is two icons tall, so it frames the row with a
            // margin. Its alpha of 200 lets the scene show through slightly.
            if ((PromptFlags & (int)ePromptFlags.eRenderBack) > 0)
            {
                r = new Rectangle((int)(p.X - 60f - width / 2f), (int)(p.Y - H_StdButt / 2), (int)(width + 120), H_StdButt * 2);
                FontSpriteBatch.Draw(Game.MenuMan.mMenuBack, r, new Color(255, 255, 255, 200));

            }  
            // Moves the pen from the centre to the row's left edge. It then steps in by the first
            // gap, matching the first XOffset of the first prompt's share of width.
            p.X = p.X - width * 0.5f;
           
            
            p.X = p.X + XOffset;

            // r2 is the icon rectangle. Each block draws at r2, then moves the pen p past the
            // icon, label and trailing gap and sets r2.X to the pen, so the next icon starts
            // there. The label's top edge shares the icon's Y.
            Rectangle r2 = new Rectangle((int)p.X, (int)p.Y, H_StdButt, H_StdButt);
            // The draw order sets the left-to-right order on screen: Select, Refresh, Gamer Card,
            // Select Team, Proceed, Change Team, Change Division, Change Strip, Pause, Resume,
            // Cancel, Formation, Back, Invite, Save, Return.
            if ((PromptFlags & (int)ePromptFlags.eSelectFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Select", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_Select;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eRefreshFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Refresh", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_Refresh;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
           
            if ((PromptFlags & (int)ePromptFlags.eGamerCardFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Gamer Card", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_GamerCard;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            
            // The left arrow is drawn first. The pen then moves by one icon without a gap, so the
            // right arrow sits directly against it before the usual gap and label.
            if ((PromptFlags & (int)ePromptFlags.eSelectTeamFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mLeftArrow, r2, Color.White);
                p.X = p.X + H_StdButt;
                r2.X = (int)p.X;
                FontSpriteBatch.Draw(Game.MenuMan.mRightArrow, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Select Team", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_Select_Team;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eProceedFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Proceed", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_Proceed;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            // The bumper image is two icons wide, so r2 is widened just for this draw. It is then
            // set back to square so that later icons keep their size. The pen also advances by the
            // wide width to match the layout pass.
            if ((PromptFlags & (int)ePromptFlags.eChangeTeamFlags) > 0)
            {
                r2.Width = H_BigButt;
                FontSpriteBatch.Draw(Game.MenuMan.mBumpersTex, r2, Color.White);
                r2.Width = H_StdButt;
                p.X = p.X + XOffset + H_BigButt;
                FontSpriteBatch.DrawString(PromptText, "Change Team", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_ChangeTeam;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            // The trigger image uses the same widen-then-restore step as the bumpers.
            if ((PromptFlags & (int)ePromptFlags.eChangeDivFlags) > 0)
            {
                r2.Width = H_BigButt;
                FontSpriteBatch.Draw(Game.MenuMan.mTriggersTex, r2, Color.White);
                r2.Width = H_StdButt;
                p.X = p.X + XOffset + H_BigButt;
                FontSpriteBatch.DrawString(PromptText, "Change Division", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_ChangeDiv;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
           
            if ((PromptFlags & (int)ePromptFlags.eChangeStrip) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mUpAndDownTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Change Strip", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_ChangeStrip;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.ePauseRotation) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Pause Rotation", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_RotationPause;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eResumeRotation) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Resume Rotation", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_RotationPlay;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eCancelChanges) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Cancel Changes", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_CancelChanges;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eChangeFormation) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mXButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Change Formation", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_ChangeFormation;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
           
            if ((PromptFlags & (int)ePromptFlags.eBackFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mBButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Back", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_Back;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eInviteFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mXButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Invite Friend", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_InviteFriend;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eGrabFlags) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Save Team Definition", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_Save_Team_Def;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
            if ((PromptFlags & (int)ePromptFlags.eReturn) > 0)
            {
                FontSpriteBatch.Draw(Game.MenuMan.mBButtonTex, r2, Color.White);
                p.X = p.X + XOffset + H_StdButt;
                FontSpriteBatch.DrawString(PromptText, "Return", p, promptcolor, 0, Vector2.Zero, PromptSize, SpriteEffects.None, 0);
                p.X = p.X + Wid_Return;
                p.X = p.X + XOffset;
                r2.X = (int)p.X;
            }
         
            // This closes only the batch that this call opened when Batch was true.
            if (Batch)
            {
                FontSpriteBatch.End();
            }

        }
        /// <summary>
        /// Draws the server browser. It draws the default menu, then a Select, Refresh and Back
        /// prompt row, then the game's version string one line below the prompts.
        /// </summary>
        public void ServerSelectRender(bool unused)
        {
            DefaultRender(false);
            // Batch is true, so RenderPrompts opens and closes its own batch. A second Begin is
            // therefore needed below for the version text.
            RenderPrompts((int)(ePromptFlags.eSelectFlags | ePromptFlags.eRefreshFlags | ePromptFlags.eBackFlags), true, Game.MenuMan.FontSpriteBatch, 0);
            Game.MenuMan.FontSpriteBatch.Begin();
            Vector2 p = new Vector2(GetRenderWidth() * 0.5f, GetRenderHeight() * 0.85f + Game.MenuMan.MenuText.LineSpacing);
            string m = "Current Version:" + Game.GameVersion.ToString();
            Vector2 q = Game.MenuMan.MenuText.MeasureString(m);
            // The text is drawn at 0.8 scale, so its drawn width is 0.8 times q.X. Subtracting
            // half of that, which is 0.4 times q.X, centres it on the screen. For example, a
            // 200-pixel measure moves it 80 pixels left.
            p.X = p.X - q.X * 0.4f;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, m, p, new Color(129, 140, 94), 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            Game.MenuMan.FontSpriteBatch.End();
        }
        /// <summary>
        /// Draws the team selection screen with the lobby on top of it. This is one row per gamer
        /// in the network session, showing a ready icon, the gamertag and a talk indicator, then a
        /// start countdown when one is running.
        /// </summary>
        public void LobbyRender(bool unused)
        {
            TeamSelectRender(false);
            Color enabled = new Color(129, 140, 94);
            Color disabled = new Color(81, 78, 50);

            // Gamer rows start 200 pixels left of centre at 60% of the screen height. textpos
            // moves down one row per gamer, so the countdown lands beneath the last row.
            Vector2 textpos = new Vector2(GetRenderWidth() / 2f-200, GetRenderHeight() * 0.6f);
            Vector2 textorigin = new Vector2(0, 0);

            Game.MenuMan.FontSpriteBatch.Begin();


            Rectangle r;
            r = new Rectangle();
            // The status icons are squares as tall as the 1.2-scaled font line. The ready icon
            // sits three icon widths to the left of the gamertag.
            r.Height = r.Width = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.2f);
            r.X = (int)(textpos.X - 3 * r.Width);
            
            if (Game.GameMan.GameNet.NetSession != null)
            {
                foreach (NetworkGamer g in Game.GameMan.GameNet.NetSession.AllGamers)
                {
                    // The icon is raised 5 pixels from the text's top to line it up with the
                    // scaled gamertag.
                    r.Y = (int)textpos.Y - 5;
                    // Ready gamers are drawn in the darker colour with the ready icon. Gamers who
                    // are not yet ready keep the brighter colour, which marks them as the ones
                    // still being waited on.
                    if (g.IsReady)
                    {
                        // GetSafeString is given the font used for drawing, and its result is
                        // drawn in place of the raw gamertag.
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,g.Gamertag.ToString()), textpos, disabled, 0, textorigin, 1.2f, SpriteEffects.None, 0);
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ReadyTex, r, Color.White);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,g.Gamertag.ToString()), textpos, enabled, 0, textorigin, 1.2f, SpriteEffects.None, 0);
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.NotReadyTex, r, Color.White);
                    }
                    // The talk icon sits four thirds of an icon width right of the ready icon.
                    // That is one third of an icon clear of it and still left of the gamertag. For
                    // example, with 36-pixel icons it starts 48 pixels further right.
                    Rectangle r2 = r;
                    r2.X += r.Width * 4 / 3;
                    // The same megaphone is drawn for everyone. It is at full opacity while the
                    // gamer is talking and faint, at alpha 60, otherwise, so each row keeps the
                    // same layout.
                    if (g.IsTalking)
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Megaphone, r2, Color.White);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Megaphone, r2, new Color(255,255,255,60));
                        
                    }
                    textpos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.2f;
                }
            }
            
            // GameStartCountUpCounter counts up in milliseconds from zero and is advanced by
            // LobbyUpdate. Zero means no countdown, so nothing is shown.
            if (Game.MenuMan.GameStartCountUpCounter > 0)
            {
                float msLeft = MenuManager.GameStartCountLength - Game.MenuMan.GameStartCountUpCounter;
                // The remaining time is rounded up to whole seconds so the display never shows 0
                // while time is left. For example, 2300 ms left shows 3, and 1 ms left shows 1.
                int t = (int)Math.Ceiling(msLeft * 0.001f);
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Game Starting in " + t.ToString(), textpos, enabled, 0, textorigin, 1.4f, SpriteEffects.None, 0);
            }

            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Each frame it refreshes the server list items from the network layer and runs the
        /// default menu handling. It then starts a new client connection search when Y is newly
        /// pressed on any pad, or when the keyboard Y key is newly pressed.
        /// </summary>
        public void ServerSelectUpdate()
        {
            // The item refresh runs before DefaultUpdate, so selection handling sees this frame's
            // server list.
            Game.GameMan.GameNet.UpdateServerSelectMenuItems();
            DefaultUpdate();
            // the Y key refreshes as Y does, with the first pad
            bool YPressed = Game.CurrentKeyboardState.IsKeyDown(Keys.Y) && !Game.LastKeyboardState.IsKeyDown(Keys.Y);
            for (int j = 0; j < Game.CurrentPadState.Length; j++)
            {
                GamePadButtons buttons = Game.CurrentPadState[j].Buttons;
                // The keyboard counts only on pad index 0. A new keyboard press passes both checks
                // for that index, so it starts one connection even if pad 0's Y is already held.
                if (buttons.Y == ButtonState.Pressed || (j == 0 && YPressed))
                {
                    // Without the last-state check, a held Y would restart the connection search
                    // on every frame.
                    if (Game.LastPadState[j].Buttons.Y != ButtonState.Pressed || (j == 0 && YPressed))
                    {
                        Game.GameMan.GameNet.InitializeClientConnection();
                    }
                }
            }
        }
        /// <summary>
        /// Runs the lobby each frame. It pumps the network session, lets each local gamer toggle
        /// ready with A or B, and once every gamer is ready and there is more than one, it counts
        /// down and then starts the network game. While no countdown is running, team selection
        /// input is handled through TeamSelectUpdate. Without a session, it falls back to default
        /// menu handling.
        /// </summary>
        public void LobbyUpdate()
        {
            if (Game.GameMan.GameNet.NetSession != null)
            {
                // The session is updated every frame before reading its gamers, so ready and
                // talking states and joins or leaves are current for this frame.
                Game.GameMan.GameNet.NetSession.Update();

                // Enter and Escape as A and B, for the first local gamer
                bool EnterPressed = Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) && !Game.LastKeyboardState.IsKeyDown(Keys.Enter);
                bool EscapePressed = Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) && !Game.LastKeyboardState.IsKeyDown(Keys.Escape);
                foreach (LocalNetworkGamer g in Game.GameMan.GameNet.NetSession.LocalGamers)
                {
                    // The local gamer's PlayerIndex picks which pad state to read. So the pad
                    // state arrays must have an entry for every index a signed-in gamer can have.
                    int i = (int)(g.SignedInGamer.PlayerIndex);
                    if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed || (i == 0 && EnterPressed))
                    {

                        // This is a new press only. Holding A marks the gamer ready once, and a
                        // gamer who is already ready is left as is.
                        if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed || (i == 0 && EnterPressed))
                        {
                            if (!g.IsReady)
                            {
                                g.IsReady = true;
                            }
                        }
                    }
                    if (Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed || (i == 0 && EscapePressed))
                    {

                        // B acts only on a new press and only for a gamer who is ready. B from a
                        // gamer who is not ready is not handled here.
                        if (Game.LastPadState[i].Buttons.B != ButtonState.Pressed || (i == 0 && EscapePressed))
                        {
                            if (g.IsReady)
                            {//if pressing B again, and were ready, universal cancel
                                g.IsReady = false;
                                // Returning straight away ends this frame's lobby update after the
                                // cancel. Remaining local gamers, the start check and
                                // TeamSelectUpdate wait for the next frame, so a countdown cannot
                                // advance on the same frame someone backs out.
                                return;
                            }
                        }
                    }
                }

                bool everyoneisready = Game.GameMan.GameNet.NetSession.IsEveryoneReady;
                // A session with a single gamer never starts, even when that gamer is ready.
                if (everyoneisready && Game.GameMan.GameNet.NetSession.AllGamers.Count > 1)
                {
                    // A counter of zero means this is the first counted frame, so the network
                    // layer is prepared for the start before the countdown advances.
                    if (Game.MenuMan.GameStartCountUpCounter == 0)
                    {
                        Game.GameMan.GameNet.PreStartNetworkGame();
                    }
                    // Frame time is added in milliseconds. The game starts only once the sum is
                    // strictly past MenuManager.GameStartCountLength.
                    Game.MenuMan.GameStartCountUpCounter += (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;

                    // This starts the local game and then the network game, in that order. The
                    // counter is then reset to zero so LobbyRender stops showing the countdown.
                    if (Game.MenuMan.GameStartCountUpCounter > MenuManager.GameStartCountLength)
                    {
                        Game.MenuMan.StartGameP(true);
                        Game.GameMan.GameNet.StartNetworkGame();
                        Game.MenuMan.GameStartCountUpCounter = 0;
                    }
                }
                else
                {
                    // If anyone becomes not ready or the session drops to one gamer, the countdown
                    // is dropped completely. The next time all are ready it starts again from the
                    // full length and calls PreStartNetworkGame again.
                    Game.MenuMan.GameStartCountUpCounter = 0;
                    TeamSelectUpdate();
                }
            }
            else
            {
                // There is no session, so only ordinary menu navigation runs here.
                DefaultUpdate();
            }
        }
        /// <summary>
        /// This is the completion handler form of the storage device selector. It ends the
        /// asynchronous call and stores the chosen device, which may be null, in Game.SaveDevice.
        /// </summary>
        void GetDevice(IAsyncResult result)
        {
            Game.SaveDevice = Guide.EndShowStorageDeviceSelector(result);
        }
        public void MainMenuUpdate()
        {

            #region disable upgrade offer if player chose to upgrade from the offer

            // Once the game is no longer in trial mode while the upgrade offer is showing, the
            // offer has done its job. Its market item is taken out of the main menu.
            if (Game.MenuMan.UpgradeOfferOnMainMenu && !Guide.IsTrialMode)
            {
                foreach (MenuItem item in Game.MenuMan.MainMenu.Items)
                {
                    if (item.SelectedFunction == Game.MenuMan.ShowMarket)
                    {
                        Game.MenuMan.UpgradeOfferOnMainMenu = false;
                        // The break leaves the loop right after Remove, so enumeration does not go
                        // on over the changed item list. Clearing UpgradeOfferOnMainMenu keeps
                        // this block from running again.
                        Game.MenuMan.MainMenu.Items.Remove(item);
                        break;
                    }
                }
            }

            #endregion

            // The check runs only after a valid server version is known. The completed flag is set
            // only when an update dialog is shown, so an up-to-date game keeps comparing versions
            // each frame without any visible effect.
            if (Game.MenuMan.mUpdateCheckCompleted == false && Game.ServerVersionValid)
            {
                if (Game.ServerVersion > Game.GameVersion)
                {
                    Game.MenuMan.PopUpdateDialog();
                    Game.MenuMan.mUpdateCheckCompleted = true;
                }
            }

            // The storage device handling is a three-state machine: not chosen, then chosen while
            // the selector is pending or done, or chosen-null when the user picked nothing. Each
            // path makes the later branches run only once.
            if (Game.SaveDeviceChosen == Game.SaveDeviceStates.eSaveDeviceNotChosen)
            {
                // The selector is opened only while no other guide screen is visible. Until then
                // the state stays not chosen and the request is retried on later frames.
                if (Guide.IsVisible == false)
                {

                    // The state and a null device are set before the call. The next branch then
                    // waits for this request's completion, and its SaveDevice == null test holds
                    // until a device is obtained.
                    Game.SaveDeviceChosen = Game.SaveDeviceStates.eSaveDeviceChosen;
                    Game.SaveDevice = null;
                    // No callback is passed. Completion is detected by polling
                    // SaveResult.IsCompleted on later frames.
                    Game.SaveResult = Guide.BeginShowStorageDeviceSelector(null, null);


                }
            }
            else if (Game.SaveDeviceChosen == Game.SaveDeviceStates.eSaveDeviceChosen && Game.SaveResult.IsCompleted && Game.SaveDevice == null)
            {
                // Ending the call gives the chosen device, or null if none was picked. In both
                // outcomes this branch does not run again: either SaveDevice is no longer null or
                // the state moves to chosen-null.
                Game.SaveDevice = Guide.EndShowStorageDeviceSelector(Game.SaveResult);
                if (Game.SaveDevice != null)
                {
                    if (Game.SaveDevice.IsConnected)
                    {
                        // Settings are read into Game.GameSettings only when a device was chosen
                        // and is connected. Otherwise the current settings stay as they are.
                        Settings.Load("UserSettings.xml", ref Game.GameSettings);
                    }
                }
                else
                {
                    //user didn't select storage device
                    Game.SaveDeviceChosen = Game.SaveDeviceStates.eSaveDeviceChosenNull;
                }

                // User divisions are loaded once the selector has finished, whether or not a
                // device was chosen.
                Game.GameMan.LoadUserDivisions();
            }

            // The pitch renderer is switched off every frame while the main menu updates.
            Game.PitchRend.mActive = false;

            DefaultUpdate();
        }

        /// <summary>
        /// Each frame it marks every signed-in gamer as at a menu and lets the shoulder buttons on
        /// any pad step through team definitions. It keeps the screen title in step with the home
        /// team's name.
        /// </summary>
        public void EditMenuUpdate()
        {

            // Presence is set every frame, so it is restored soon after anything else changes it.
            foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
            {
                g.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }

            for (int j = 0; j < Game.CurrentPadState.Length; j++)
            {
                GamePadButtons buttons = Game.CurrentPadState[j].Buttons;
                // Shoulder presses are new-press only, so holding a bumper steps one team at a
                // time. A press on several pads in the same frame steps once per pad.
                if (Game.CurrentPadState[j].Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    if (Game.LastPadState[j].Buttons.LeftShoulder != ButtonState.Pressed)
                    {
                        // The left shoulder calls ChangeTeamDef with 0 and -1, and the right
                        // shoulder below calls it with 0 and 1.
                        Game.GameMan.ChangeTeamDef(0, -1);
                    }
                }
                if (Game.CurrentPadState[j].Buttons.RightShoulder == ButtonState.Pressed)
                {
                    if (Game.LastPadState[j].Buttons.RightShoulder != ButtonState.Pressed)
                    {
                        Game.GameMan.ChangeTeamDef(0, 1);
                    }
                }
            }

            // The title is read after the shoulder handling, so a team change shows up as the new
            // title on the same frame.
            Title = Game.GameMan.HomeTeam.TeamDefinition.TeamName;
            DefaultUpdate();
        }

        /// <summary>
        /// Draws a 300 by 400 pitch map at Loc with one marker per player in the team's mPlayers,
        /// placed from each player's line-up position in world units. Goalkeepers are green and
        /// other players red. The players at index HighlightPlayer or SecondHighlightPlayer get a
        /// larger star; a value that matches no index highlights nobody. The caller must have begun
        /// FontSpriteBatch.
        /// </summary>
        private void RenderPitchDisplay(Team TeamToDisplay, Vector2 Loc, int HighlightPlayer, int SecondHighlightPlayer)
        {
            Rectangle r;
            r = new Rectangle();
            Rectangle r2;
            r2 = new Rectangle();
            r.X = (int)Loc.X;
            r.Y = (int)Loc.Y;
            r.Width = 300;
            r.Height = 400;

            Game.MenuMan.FontSpriteBatch.Draw(Game.OSDRend.mMiniMapPitch, r, new Color(255, 255, 255, 255));

            int p = 0;
            // Markers are a fifteenth of the map width, which is 20 pixels. Highlighted ones are a
            // tenth, which is 30 pixels. The size is set again for every player so a highlight
            // does not carry over to the next one.
            r2.Width = r.Width/15;
            r2.Height = r2.Width;
            foreach (Player pl in TeamToDisplay.mPlayers)
            {
                if(p == HighlightPlayer || p == SecondHighlightPlayer)
                {
                    r2.Width = r.Width/10;
                    r2.Height = r2.Width;
                }
                else
                {
                    r2.Width = r.Width/15;
                    r2.Height = r2.Width;
                }
                // X is the line-up X as a fraction of the world width, scaled to the map. The
                // marker's half width is subtracted so the marker centres on that point.
                r2.X = -(r2.Width / 2) + r.X + (int)(pl.mLineUpPos.X / Game.PitchRend.WorldDims.X * r.Width);
                // Y counts up from the map's bottom edge and is stretched by 1.5. A player at one
                // third of the world length lands halfway up, and one at two thirds reaches the
                // top edge. For example, a fraction of 1/3 gives 1.5/3 × 400 = 200 pixels up.
                r2.Y = -(r2.Height / 2) + r.Y + r.Height - (int)(pl.mLineUpPos.Y * 1.5f / Game.PitchRend.WorldDims.Y * r.Height);

                if(p == HighlightPlayer || p == SecondHighlightPlayer)
                {
                    
                    // The role picks the tint only. Whether the player is highlighted has already
                    // picked the star or the plain marker.
                    if (pl.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, r2, Color.Green);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, r2, Color.Red);
                    }

                }
                else
                {
                    if (pl.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.OSDRend.mMiniMapPlayerMarker, r2, Color.Green);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.OSDRend.mMiniMapPlayerMarker, r2, Color.Red);
                    }
                }
                p++;
            }
        }
        /// <summary>
        /// Gives the same pitch map as the Team overload, but built from the named formation of a
        /// team definition. Line-up positions are read from the formation directly instead of from
        /// live players.
        /// </summary>
        private void RenderPitchDisplay(TeamDef TeamToDisplay, Vector2 Loc, int HighlightPlayer, int SecondHighlightPlayer)
        {
            // The formation's line-up positions are already fractions of the pitch. That is why
            // they are multiplied by the map size below without dividing by the world dimensions.
            Formation f = Game.GameMan.TacticsMan.GetFormation(TeamToDisplay.FormationName);
            Rectangle r;
            r = new Rectangle();
            Rectangle r2;
            r2 = new Rectangle();
            r.X = (int)Loc.X;
            r.Y = (int)Loc.Y;
            r.Width = 300;
            r.Height = 400;

            Game.MenuMan.FontSpriteBatch.Draw(Game.OSDRend.mMiniMapPitch, r, new Color(255, 255, 255, 255));

            r2.Width = r.Width / 15;
            r2.Height = r2.Width;
            // Exactly eleven markers are drawn. The formation's line-up and role arrays must hold
            // at least eleven entries.
            for (int p = 0; p < 11; p++)
            {
                if (p == HighlightPlayer || p == SecondHighlightPlayer)
                {
                    r2.Width = r.Width / 10;
                    r2.Height = r2.Width;
                }
                else
                {
                    r2.Width = r.Width / 15;
                    r2.Height = r2.Width;
                }
                // For example, a fraction of 0.5 gives 150 pixels in, less half of a 20-pixel
                // marker, so the marker starts 140 pixels right of the map's left edge.
                r2.X = -(r2.Width / 2) + r.X + (int)(f.mPlayerLineUpPos[p].X * r.Width);
                // The same 1.5 stretch from the bottom edge applies here. A fraction of 0.2 is
                // drawn 0.3 × 400 = 120 pixels above the bottom edge.
                r2.Y = -(r2.Height / 2) + r.Y + r.Height - (int)(f.mPlayerLineUpPos[p].Y * 1.5f * r.Height);

                if (p == HighlightPlayer || p == SecondHighlightPlayer)
                {

                    if (f.mPlayerRoles[p] == Formation.ePlayerRoles.GoalKeeper)
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, r2, Color.Green);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, r2, Color.Red);
                    }

                }
                else
                {
                    if (f.mPlayerRoles[p] == Formation.ePlayerRoles.GoalKeeper)
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.OSDRend.mMiniMapPlayerMarker, r2, Color.Green);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.OSDRend.mMiniMapPlayerMarker, r2, Color.Red);
                    }
                }
            }
        }
    }
}
