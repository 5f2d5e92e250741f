/*
 * Draws the team-select menu screen and works out which button prompts it offers. TeamSelectRender
 * takes the two team definitions, using the networked copies in a network game. It draws a title,
 * two side panels with team and league names, kit shirts and shorts tinted by the Palletizer
 * effect, one pad icon per connected controller or session gamer placed by its team, star ratings
 * and the menu item texts. It then chooses prompt rows from whether any pad sits on a team and
 * from CanIGrab and CanIInvite. RenderScrollMessage keeps the scrolling info message's text,
 * position and alpha in MenuMan from one frame to the next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

namespace Fitba
{
    public partial class MenuScreen
    {
        //helper function for teamselect prompts
        private bool CanIGrab()
        {
            // Returns true as soon as any local gamer is on a side whose ValidForSave flag is set.
            // Gamers on neither side are passed over. With no local gamers the loop never runs and
            // the result is false. A true result adds the left-trigger prompt in TeamSelectRender.
            for (int i = 0; i < Game.GameMan.GameNet.NetSession.LocalGamers.Count; i++)
            {
                // Session order is not controller order, so the gamer is first mapped to the index
                // that ControllerTeamArray uses.
                int netifindex = Game.GameMan.GameNet.GetIndexFromPlayer(Game.GameMan.GameNet.NetSession.LocalGamers[i]);
                if (Game.GameMan.ControllerTeamArray[netifindex] == (int)TeamSide.Home)
                {
                    if (Game.GameMan.GameNet.ValidForSaveHomeTeam)
                        return true;
                }
                else if (Game.GameMan.ControllerTeamArray[netifindex] == (int)TeamSide.Away)
                    if (Game.GameMan.GameNet.ValidForSaveAwayTeam)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Offers the invite prompt only in a network game that is not system link, before the
        /// start count-up has begun, while the session has a free slot, and when a signed-in gamer
        /// may communicate.
        /// </summary>
        private bool CanIInvite()
        {
            if (!Game.GameMan.NetworkGame)
                return false;

            if (Game.GameMan.GameNet.IsSystemLink)
                return false;

            if (Game.MenuMan.GameStartCountUpCounter > 0f)
                return false;

            // The session is read only after the first three checks pass. A full session, where
            // AllGamers.Count has reached MaxGamers, hides the invite prompt.
            if (Game.GameMan.GameNet.NetSession.AllGamers.Count >= Game.GameMan.GameNet.NetSession.MaxGamers)
                return false;

            // One signed-in gamer whose communication privilege is anything other than Blocked is
            // enough to allow inviting.
            foreach (SignedInGamer sg in SignedInGamer.SignedInGamers)
                if (sg.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked)
                    return true;

            return false;
        }

        public void TeamSelectRender(bool ignore)
        {
            // Local games show the teams held by GameMan. The next block swaps in the definitions
            // received over the network.
            TeamDef ht = Game.GameMan.HomeTeam.TeamDefinition;
            TeamDef at = Game.GameMan.AwayTeam.TeamDefinition;

            if (Game.GameMan.NetworkGame)
            {
                ht = Game.GameMan.GameNet.NetHomeTeamDef;
                at = Game.GameMan.GameNet.NetAwayTeamDef;
            }

            // The title sits on a highlight box padded 20 pixels at each side and 10 above. For
            // example, a 300-pixel title on a 1280-wide screen gives a box from x 470 that is 340
            // wide and starts at y 10.
            Game.MenuMan.FontSpriteBatch.Begin();
            Rectangle rec = new Rectangle();
            Vector2 pos = new Vector2();

            Vector2 measure = Game.MenuMan.BigDirtyEgo.MeasureString(Title);
            Color color = new Color(81, 78, 50);

            pos.X = GetRenderWidth() / 2f;
            pos.Y = 20f;

            rec.X = (int)(pos.X - measure.X * 0.5f - 20);
            rec.Y = (int)(pos.Y - 10f);
            rec.Width = (int)(measure.X + 40f);
            rec.Height = (int)(Game.MenuMan.BigDirtyEgo.LineSpacing + 20f);

            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Highlight, rec, new Color(255, 255, 255, 200));

            pos.X -= measure.X * 0.5f;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Title, pos, color);

            pos.X = GetRenderWidth() / 2f;
            pos.Y = 130f;

            // Layout is built around the screen centre (ball). With a render width of 1280,
            // leftback is 640 - 50 - 165 + 30 = 455 and rightback is 825. Each team column then
            // spans backwidth 330 around those points, so 290 to 620 on the left and 660 to 990 on
            // the right.
            float picwidth = 100f;
            int picoffset = 40;

            float backwidth = 330f;
            float leftback = pos.X - picwidth * 0.5f - backwidth * 0.5f + 30;
            float rightback = pos.X + picwidth * 0.5f + backwidth * 0.5f - 30;
            float ball = pos.X;
            float stripsize = 30f;
            float stripwidth = 100f;
            float stripheight = 70f;
            float starsize = 20f;
            // Left panel in the 1280 example: x = 455 - 165 - 40 = 250, width = 640 - 250 - 50 +
            // 20 = 360, y = 90, height 400. The right panel reuses the same width and height.
            rec.X = (int)(leftback - backwidth * 0.5f - picoffset);
            rec.Y = (int)(pos.Y - picoffset);
            rec.Width = (int)(ball - rec.X - picwidth * 0.5f + picoffset * 0.5f);
            rec.Height = 400;
            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mMenuBack, rec, new Color(255, 255, 255, 200));

            rec.X = (int)(rightback - backwidth * 0.5f);
            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mMenuBack, rec, new Color(255, 255, 255, 200));

            // Names wider than backwidth - 50 (280 pixels) are drawn at scale 280 / width, so they
            // come out exactly 280 wide. A 350-pixel name is drawn at 0.8.
            measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, ht.TeamName));
            pos.X = leftback - backwidth * 0.5f;
            if (measure.X > backwidth - 50)
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, ht.TeamName), pos, color, 0f, Vector2.Zero, (backwidth - 50) / measure.X, SpriteEffects.None, 0f);
            }
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, ht.TeamName), pos, color);

            measure = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, ht.LeagueName));
            // The league line drops by the big font's line spacing and uses the smaller font. The
            // restore after it puts pos.Y back on the name line for the away side.
            pos.Y += Game.MenuMan.BigDirtyEgo.LineSpacing;
            if (measure.X > backwidth - 50)
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, ht.LeagueName), pos, color, 0f, Vector2.Zero, (backwidth - 50) / measure.X, SpriteEffects.None, 0f);
            }
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, ht.LeagueName), pos, color);
            pos.Y -= Game.MenuMan.BigDirtyEgo.LineSpacing;

            measure = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, at.TeamName));
            // Away text is right-aligned to the column's right edge, x 990 in the example, by
            // subtracting its width.
            pos.X = rightback + backwidth * 0.5f - measure.X;

            if (measure.X > backwidth - 50)
            {
                // After scaling the drawn width is backwidth - 50, so this puts the text's left
                // edge 280 pixels in from the right edge.
                pos.X = rightback + backwidth * 0.5f - measure.X * ((backwidth - 50) / measure.X);
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, at.TeamName), pos, color,
                    0f, Vector2.Zero, (backwidth - 50) / measure.X, SpriteEffects.None, 0f);
            }
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, at.TeamName), pos, color);

            measure = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, at.LeagueName));
            pos.X = rightback + backwidth * 0.5f - measure.X;
            pos.Y += Game.MenuMan.BigDirtyEgo.LineSpacing;
            if (measure.X > backwidth - 50)
            {
                pos.X = rightback + backwidth * 0.5f - measure.X * ((backwidth - 50) / measure.X);
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, at.LeagueName), pos, color,
                    0f, Vector2.Zero, (backwidth - 50) / measure.X, SpriteEffects.None, 0f);
            }
            else
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, at.LeagueName), pos, color);
            pos.Y -= Game.MenuMan.BigDirtyEgo.LineSpacing;


            // VS is centred on the screen centre, on the same line as the team names.
            measure = Game.MenuMan.BigDirtyEgo.MeasureString("VS");
            pos.X = ball - measure.X * 0.5f;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, "VS", pos, color);

            // The font batch must be ended before the kit batches below begin with the Palletizer
            // effect.
            Game.MenuMan.FontSpriteBatch.End();

            float rendery = 50;

            // From here pos.Y is one big line lower. Shirts, pad icons and stars are all placed
            // relative to this height.
            pos.Y += Game.MenuMan.BigDirtyEgo.LineSpacing;
            rec.X = (int)(leftback - backwidth * 0.5f + stripsize);
            rec.Y = (int)(pos.Y + rendery);
            rec.Width = (int)stripwidth;
            rec.Height = 128;

            Game.MenuMan.Palletizer.CurrentTechnique = Game.MenuMan.Palletizer.Techniques["TransformTechnique"];

            Strip tempk = ht.Kits[(int)Game.GameMan.HomeTeamKit];
            Strip tempk2 = at.Kits[(int)Game.GameMan.AwayTeamKit];

            // Each kit piece gets its own Deferred batch because Deferred sprites are drawn at
            // End. The effect's Color parameter must therefore still hold that piece's two colours
            // when End runs. Sharing one batch would tint every piece with the last pair set.
            Game.MenuMan.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, Game.MenuMan.Palletizer);

            // The shader gets a two-entry colour array, the kit's main colour and its base colour,
            // in that order.
            Vector4[] mcolor1 = new Vector4[2] { tempk.ShirtColor.ToVector4(), tempk.BaseShirtColor.ToVector4() };
            Game.MenuMan.Palletizer.Parameters["Color"].SetValue(mcolor1);
            Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mStripTex[(int)tempk.ShirtStyle], rec, new Color(255, 255, 255, 255));
            Game.MenuMan.spriteBatch.End();

            Vector4[] mcolor2 = new Vector4[2] { tempk2.ShirtColor.ToVector4(), tempk2.BaseShirtColor.ToVector4() };
            Game.MenuMan.Palletizer.Parameters["Color"].SetValue(mcolor2);
            Game.MenuMan.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, Game.MenuMan.Palletizer);
            // The away shirt mirrors the home one. It sits 30 pixels (stripsize) in from the right
            // column edge, so it spans 860 to 960 in the 1280 example, against 320 to 420 on the
            // left.
            rec.X = (int)(rightback + backwidth * 0.5f - stripwidth - stripsize);
            Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mStripTex[(int)tempk2.ShirtStyle], rec, new Color(255, 255, 255, 255));
            Game.MenuMan.spriteBatch.End();

            Vector4[] mcolor3 = new Vector4[2] { tempk.SecondShortColor.ToVector4(), tempk.BaseShortColor.ToVector4() };
            Game.MenuMan.Palletizer.Parameters["Color"].SetValue(mcolor3);
            Game.MenuMan.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, Game.MenuMan.Palletizer);
            // Shorts are 70 by 64 and centred under the shirt. Home x is 320 + 50 - 35 = 335 in
            // the example. Moving down 110 from a 128-high shirt overlaps its bottom by 18 pixels.
            rec.Width = (int)stripheight;
            rec.Height = 64;
            rec.X = (int)(leftback - backwidth * 0.5f + stripsize + stripwidth * 0.5f - stripheight * 0.5f);
            rec.Y += 110;
            Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mShortTex[(int)tempk.ShortStyle], rec, new Color(255, 255, 255, 255));
            Game.MenuMan.spriteBatch.End();

            Vector4[] mcolor4 = new Vector4[2] { tempk2.SecondShortColor.ToVector4(), tempk2.BaseShortColor.ToVector4() };
            Game.MenuMan.Palletizer.Parameters["Color"].SetValue(mcolor4);
            Game.MenuMan.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, Game.MenuMan.Palletizer);
            rec.X = (int)(rightback + backwidth * 0.5f - stripwidth * 0.5f - stripheight * 0.5f - stripsize);
            Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mShortTex[(int)tempk2.ShortStyle], rec, new Color(255, 255, 255, 255));
            Game.MenuMan.spriteBatch.End();

            // A plain batch without the effect draws the pad icons, arrows, gamertags and stars.
            Game.MenuMan.spriteBatch.Begin();
            Rectangle padrec = new Rectangle();
            float selectoffset = 16f;
            float leftright = 2f;
            padrec.Width = (int)selectoffset;
            padrec.Height = (int)selectoffset;
            // The pad column starts level with the shirt tops.
            rec.Y = (int)(pos.Y + 50f);
            bool renderselecter = false;
            rec.Width = 64;
            rec.Height = 64;

            // Locally one slot is checked per pad state. In a network game it is one per session
            // gamer, or none while there is no session.
            int connected = Game.CurrentPadState.Length;

            if (Game.GameMan.NetworkGame)
                if (Game.GameMan.GameNet.NetSession != null)
                    connected = Game.GameMan.GameNet.NetSession.AllGamers.Count;
                else
                    connected = 0;

            for (int i = 0; i < connected; i++)
            {
                // Every pad starts centred on the screen (64 wide, so x = centre - 32). A pad
                // assigned to a team is then moved 100 pixels towards that side.
                rec.X = (int)(ball - 32);

                // Only drawn entries advance rec.Y by 80. Disconnected local pads leave no gap in
                // the stack.
                if (Game.CurrentPadState[i].IsConnected || Game.GameMan.NetworkGame)
                {
                    if (Game.GameMan.ControllerTeamArray[i] == (int)TeamSide.Home)
                    {
                        rec.X -= 100;
                        // renderselecter records that at least one pad is on a team, which chooses
                        // the prompt set at the end.
                        renderselecter = true;
                    }
                    else if (Game.GameMan.ControllerTeamArray[i] == (int)TeamSide.Away)
                    {
                        rec.X += 100;
                        renderselecter = true;
                    }
                    // The 16-pixel arrows sit 2 pixels outside the pad icon and are centred on its
                    // height.
                    padrec.X = (int)(rec.X - selectoffset - leftright);
                    padrec.Y = (int)(rec.Y + rec.Width / 2 - padrec.Height / 2);
                    // Arrows show which ways the pad can still move. A centred pad can show both,
                    // a home pad only the right arrow and an away pad only the left, each subject
                    // to the screen's allow flags.
                    if (Game.GameMan.ControllerTeamArray[i] != (int)TeamSide.Home && Game.MenuMan.TeamSelectAllowHomeTeamChoice)
                        Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mLeftArrow, padrec, color);

                    padrec.X = (int)(rec.X + rec.Width + leftright);
                    if (Game.GameMan.ControllerTeamArray[i] != (int)TeamSide.Away && Game.MenuMan.TeamSelectAllowAwayTeamChoice)
                        Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mRightArrow, padrec, color);

                    Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mPadTex, rec, color);

                    if (Game.GameMan.NetworkGame)
                    {
                        // The gamertag is centred under the pad icon, 5 pixels above its bottom
                        // edge.
                        measure = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,Game.GameMan.GameNet.NetSession.AllGamers[i].Gamertag));
                        Vector2 gamePos = new Vector2(rec.X - measure.X * 0.5f + rec.Width * 0.5f, rec.Y + rec.Height - 5f);

                        Game.MenuMan.spriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,Game.GameMan.GameNet.NetSession.AllGamers[i].Gamertag), gamePos, color);
                        // The tag is drawn twice. The second copy is shifted 2 pixels up and left
                        // in the gamer's highlight colour, so the menu-colour copy shows as a
                        // shadow behind it.
                        gamePos.X-=2;
                        gamePos.Y-=2;
                        Game.MenuMan.spriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.GameNet.NetSession.AllGamers[i].Gamertag), gamePos, Game.PlayerRend.HighlightColours[i]);

                    }

                    rec.Y += 80;
                }
            }

            // Five 20-pixel stars are centred under each shirt. In the example the left row runs
            // 320 to 420 and the right row 860 to 960, 220 pixels below pos.Y.
            float starsleft = leftback - backwidth * 0.5f + stripsize - 2.5f * starsize + stripwidth * 0.5f;
            float starsright = rightback + backwidth * 0.5f - stripsize - 2.5f * starsize - stripwidth * 0.5f;

            rec.Y = (int)(pos.Y + rendery + 170);
            rec.Width = rec.Height = (int)starsize;

            for (int i = 0; i < 5; i++)
            {
                rec.X = (int)(starsleft + i * starsize);
                // A star is filled while the rating is greater than its index. A rating of 3 fills
                // stars 0 to 2 and leaves 3 and 4 empty. Ratings of 5 or more fill all of them,
                // and 0 or less fills none.
                if (ht.StarRating > i)
                    Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mFilledStarTex, rec, color);
                else
                    Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mEmptyStarTex, rec, color);
                rec.X = (int)(starsright + i * starsize);

                if (at.StarRating > i)
                    Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mFilledStarTex, rec, color);
                else
                    Game.MenuMan.spriteBatch.Draw(Game.MenuMan.mEmptyStarTex, rec, color);
            }

            Game.MenuMan.spriteBatch.End();

            Game.MenuMan.FontSpriteBatch.Begin();
            // Menu item descriptions are centred 400 pixels below the name line and spaced 30
            // pixels apart.
            pos.Y += 400;
            pos.X = ball;
            Vector2 newpos=new Vector2();
            Vector2 origin=new Vector2();
            origin.X = 0;
            origin.Y = 0;
            foreach (MenuItem mi in Items)
            {
                measure = Game.MenuMan.BigDirtyEgo.MeasureString(mi.Description);
                newpos = pos;
                newpos.X -= measure.X * 0.5f;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, mi.Description, newpos, color, 0f, origin, 1f, SpriteEffects.None, 0f);
                pos.Y += 30f;
            }
            Game.MenuMan.FontSpriteBatch.End();

            // RENDER THE END PROMPTS FOR THIS SCREEN
            if (renderselecter)
            {
                // Once a pad is on a team, the main prompt row includes left and right only when
                // team changes are allowed.
                if (Game.MenuMan.TeamSelectAllowTeamChange)
                {
                    if (Game.GameMan.NetworkGame)
                    {
                        int extrabuttons = 0;
                        // The left-trigger bit goes in only when a local gamer's side may be
                        // saved.
                        if (CanIGrab())
                            extrabuttons = InputWrapper.BUTTON_MASK_LTRIGGER;
                        // Without invite rights, the -75 row is drawn only if it has the trigger
                        // to show. With invite rights it shows start, back and the trigger bit
                        // when set.
                        if (!CanIInvite())
                        {
                            // we can't invite to the game
                            if ((extrabuttons & InputWrapper.BUTTON_MASK_LTRIGGER) != 0)
                                RenderPrompts(InputWrapper.BUTTON_MASK_LTRIGGER | InputWrapper.BUTTON_MASK_B, true, Game.MenuMan.FontSpriteBatch, -75f);
                        }
                        else
                            RenderPrompts(InputWrapper.BUTTON_MASK_START | InputWrapper.BUTTON_MASK_B | extrabuttons, true, Game.MenuMan.FontSpriteBatch, -75f);
                    }
                    // The main row is drawn at offset 0 in every case. The -75 calls add a
                    // separate row next to it.
                    RenderPrompts(InputWrapper.BUTTON_MASK_A | InputWrapper.BUTTON_MASK_L | InputWrapper.BUTTON_MASK_RIGHT | InputWrapper.BUTTON_MASK_LEFT | InputWrapper.BUTTON_MASK_B | InputWrapper.BUTTON_MASK_X, true, Game.MenuMan.FontSpriteBatch, 0f);
                }
                else
                    RenderPrompts(InputWrapper.BUTTON_MASK_A | InputWrapper.BUTTON_MASK_L | InputWrapper.BUTTON_MASK_B | InputWrapper.BUTTON_MASK_X, true, Game.MenuMan.FontSpriteBatch, 0f);
            }
            else
            {
                // With no pad on a team, a network game that allows invites gets the
                // start-and-back row as well as the main row.
                if (Game.GameMan.NetworkGame && CanIInvite())
                    RenderPrompts(InputWrapper.BUTTON_MASK_START | InputWrapper.BUTTON_MASK_B, true, Game.MenuMan.FontSpriteBatch, -75f);
                RenderPrompts(InputWrapper.BUTTON_MASK_A | InputWrapper.BUTTON_MASK_R | InputWrapper.BUTTON_MASK_B|InputWrapper.BUTTON_MASK_X, true, Game.MenuMan.FontSpriteBatch, 0f);
            }
        }
        /// <summary>
        /// Draws with FontSpriteBatch but never calls Begin or End, so the caller must have begun
        /// that batch. ypos is a fraction of the render height.
        /// </summary>
        private void RenderScrollMessage(float scale, float ypos)
        {
            // Shows the info message
            if (Game.MenuMan.InfoMessage != null)
            {
                // The bar stays fully visible only while a selected item on the current screen
                // owns the message shown. Otherwise it fades out.
                bool tohidebar = true;

                if (Game.MenuMan.CurrentScreen.Items != null)
                    foreach (MenuItem mi in Game.MenuMan.CurrentScreen.Items)
                        if (mi.IsSelected)
                            if (Game.MenuMan.InfoMessage == mi.InfoMessage)
                            {
                                tohidebar = false;
                                break;
                            }

                // The box adds (50 + 5% of the scaled text width) times scale at each end. For
                // 400-pixel text at scale 1 that is 70 each side, so the box is 540 wide.
                Vector2 meas = Game.MenuMan.MenuText.MeasureString(Game.MenuMan.InfoMessage);
                meas.X *= scale;
                float recbuffer = (50 + meas.X * 0.05f) * scale;

                // The message moves left by an amount that grows with frame time and scale and
                // shrinks with render width. At scale 1 the factor is 1.5.
                Game.MenuMan.InfoMessageXPos -= InfoScrollSpeed * (scale + 0.5f) * (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds / GetRenderWidth();
                Vector2 pos2 = new Vector2(Game.MenuMan.InfoMessageXPos, GetRenderHeight() * ypos);
                Color col = new Color(129, 140, 94, (int)(255f * Game.MenuMan.InfoAlpha));

                Rectangle rec = new Rectangle();
                rec.X = (int)Game.MenuMan.InfoMessageXPos;
                rec.Y = (int)(pos2.Y - 20f * scale);
                rec.Width = (int)(meas.X + recbuffer * 2f);
                rec.Height = (int)(Game.MenuMan.MenuText.LineSpacing * scale + 40f * scale);

                // The box and the text share InfoAlpha, so both fade together.
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Highlight, rec, new Color(255, 255, 255, (int)(200 * Game.MenuMan.InfoAlpha)));

                pos2.X += recbuffer;

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.InfoMessage, pos2, col, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

                // Once the whole box is past the left edge the message is cleared. The other
                // branch then reloads the selected item's text on a later call, so it scrolls
                // round again.
                if (Game.MenuMan.InfoMessageXPos < -(meas.X+2*recbuffer))
                {
                    Game.MenuMan.InfoMessage = null;
                }
                if (tohidebar)
                {
                    // The fade speed is per millisecond. When alpha drops below zero the message
                    // is dropped and alpha is reset to 1 for the next one.
                    Game.MenuMan.InfoAlpha -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds * FadeSpeed;

                    if (Game.MenuMan.InfoAlpha < 0)
                    {
                        Game.MenuMan.InfoMessage = null;
                        Game.MenuMan.InfoAlpha = 1f;
                    }
                }
                else
                {
                    // ensure that the alpha is 1
                    Game.MenuMan.InfoAlpha = 1f;
                }
            }
            else
            {
                // Show the info of the last one clicked
                if (Game.MenuMan.CurrentScreen.Items != null)
                    foreach (MenuItem mi in Game.MenuMan.CurrentScreen.Items)
                        if (mi.IsSelected)
                        {
                            // If more than one item is selected, the last in the list wins. The
                            // message starts at the right edge of the screen, just out of view.
                            Game.MenuMan.InfoMessage = mi.InfoMessage;
                            Game.MenuMan.InfoMessageXPos = GetRenderWidth();
                        }
            }
        }

    }
}
