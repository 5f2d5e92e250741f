/*
 * Draws the cup screens and a shared menu layout, and holds two team-list lookups. The renderers
 * cover the fixture list before a round, the results list after it with a verdict and next-step
 * prompt, the team-count option value, and the choice screen with its title, items and progress
 * subtitle. Each renderer calls DefaultRender first and then wraps its own text and sprites in one
 * Begin/End pair on the shared FontSpriteBatch. The fixture and result lists read TeamsInComp and
 * CompResults on Game.MenuMan and scroll through the shared ScrollPos. DefaultUpdate in
 * MenuScreen.cs raises or lowers ScrollPos by elapsed seconds while down or up is held, and these
 * renderers clamp it every frame.
 */
namespace Fitba
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    public partial class MenuScreen
    {
        // Methods
        public void CupResultsRender(bool ignored)
        {
            // The bool parameter is not read. DefaultRender runs first, so everything below is
            // drawn over what it produces.
            this.DefaultRender(false);
            // There is one row per pair of teams, and integer division drops an odd last team, so
            // 7 teams give 3 rows.
            int numMatches = Game.MenuMan.TeamsInComp.Count / 2;
            // Home names start 300 px left of the screen midpoint, away names end 300 px right of
            // it at awayRight, and the first row sits at y 200.
            Vector2 position = new Vector2((this.GetRenderWidth() * 0.5f) - 300f, 200f);
            float awayRight = (this.GetRenderWidth() * 0.5f) + 300f;
            Vector2 v = new Vector2();
            Vector2 centrePos = new Vector2(this.GetRenderWidth() * 0.5f, 200f);
            Game.MenuMan.FontSpriteBatch.Begin();
            Color color = new Color(81, 78, 50);
            // At most 8 rows are shown. Each result row is 1.8 line spacings tall, so the list
            // spans 14.4 lines, close to the 14 one-line rows of CupInfoRender.
            int maxShown = 8;
            int numShown = 0;
            int skipCount = 0;
            // ScrollPos counts seconds of held scroll input and can go below zero while up is
            // held, so it is floored at 0 here.
            if (Game.MenuMan.ScrollPos < 0f)
            {
                Game.MenuMan.ScrollPos = 0f;
            }
            // maxSkip is the number of rows that do not fit. It is zero or negative when the whole
            // list fits.
            int maxSkip = numMatches - maxShown;
            // Scrolling moves 6 rows per held second. Past maxSkip + 1 the skip is pinned at
            // maxSkip and ScrollPos is written back to match, so holding down longer builds
            // nothing up. Example: with 16 matches, maxSkip is 8; a ScrollPos of 1.6 gives 9.6 >
            // 9, so 8 rows are skipped and ScrollPos becomes 8/6 ≈ 1.33. When the list fits, the
            // skip comes out negative, and the loop treats that as no skip.
            if ((Game.MenuMan.ScrollPos * 6f) > (maxSkip + 1))
            {
                skipCount = maxSkip;
                Game.MenuMan.ScrollPos = ((float)maxSkip) / 6f;
            }
            else
            {
                skipCount = (int)(Game.MenuMan.ScrollPos * 6f);
            }
            // The scroll bar is drawn to the right of the away column only when some rows are
            // hidden.
            if (numMatches > maxShown)
            {
                Color wheat = Color.Wheat;
                Color barColour = new Color(181, 178, 150, 150);
                Rectangle rectangle = new Rectangle();
                rectangle.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                // The track height equals the full list height: 8 rows × 1.8 line spacings.
                rectangle.Height = (int)((Game.MenuMan.DirtyEgo.LineSpacing * 1.8f) * maxShown);
                rectangle.X = (int)(awayRight + 16f);
                rectangle.Y = (int)position.Y;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, rectangle, barColour);
                // The thumb is 80% of the track width. Moving it right by an eighth of its own
                // width (10% of the track) centres it in the track.
                rectangle.Width = (int)(rectangle.Width * 0.8f);
                // The thumb height is the visible share of the track, so 8 of 16 matches gives
                // half the track.
                rectangle.Height = (int)((rectangle.Height * ((float)maxShown)) / ((float)numMatches));
                rectangle.X += (int)(rectangle.Width / 8);
                // The thumb top moves down by the share of rows skipped. With 8 of 16 skipped it
                // starts halfway, and its bottom meets the track bottom.
                float scrollFraction = ((float)skipCount) / ((float)numMatches);
                rectangle.Y += (int)(((scrollFraction * Game.MenuMan.DirtyEgo.LineSpacing) * 1.8f) * maxShown);
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, rectangle, wheat);
            }
            // Rows before the scroll offset are passed over by counting skipCount down. Then up to
            // maxShown rows are drawn, and any later rows are ignored.
            for (int i = 0; i < numMatches; i++)
            {
                if (skipCount > 0)
                {
                    skipCount--;
                }
                else if (numShown < maxShown)
                {
                    numShown++;
                    centrePos.Y = position.Y;
                    v.Y = position.Y;
                    // Result i finds its teams through HomeTeamIndex and AwayTeamIndex into
                    // TeamsInComp, not through its own position in the list.
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName), position, color);
                    if (((i * 2) + 1) >= Game.MenuMan.TeamsInComp.Count)
                    {
                        Vector2 byeSize = Game.MenuMan.DirtyEgo.MeasureString("Bye");
                        v.X = awayRight - byeSize.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Bye", v, color);
                    }
                    else
                    {
                        Vector2 scoreSize;
                        // The score gets an " (AET)" suffix when extra time was played. It is
                        // measured with the same suffix, so the centring below uses the width that
                        // is actually drawn.
                        if (Game.MenuMan.CompResults[i].ExtraTimePlayed)
                        {
                            scoreSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString() + " (AET)");
                        }
                        else
                        {
                            scoreSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString());
                        }
                        // The left edge is the midpoint minus half the text width, which centres
                        // the score between the two names.
                        centrePos.X = (this.GetRenderWidth() * 0.5f) - (scoreSize.X * 0.5f);
                        if (Game.MenuMan.CompResults[i].ExtraTimePlayed)
                        {
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString() + " (AET)", centrePos, color);
                        }
                        else
                        {
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString(), centrePos, color);
                        }
                        Vector2 awayNameSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName));
                        // Away names are right-aligned by subtracting their measured width from
                        // awayRight.
                        v.X = awayRight - awayNameSize.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName), v, color);
                    }
                    // A shootout line is added only when either side scored at least one penalty.
                    if ((Game.MenuMan.CompResults[i].HomePensScored > 0) || (Game.MenuMan.CompResults[i].AwayPensScored > 0))
                    {
                        // Both branches advance 0.8 of a line before the full line at the end of
                        // the row. Every row is therefore 1.8 line spacings high whether or not a
                        // shootout line is shown, which the scroll bar sizes above assume.
                        position.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.8f;
                        centrePos.Y = position.Y;
                        Vector2 pensSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CompResults[i].HomePensScored.ToString() + "-" + Game.MenuMan.CompResults[i].AwayPensScored.ToString() + " (On Pens)");
                        // The shootout line is drawn at 0.8 scale, so its measured width is scaled
                        // by 0.8 before halving to centre it.
                        centrePos.X = (this.GetRenderWidth() * 0.5f) - (((pensSize.X * 0.8f) * 0.5f));
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CompResults[i].HomePensScored.ToString() + "-" + Game.MenuMan.CompResults[i].AwayPensScored.ToString() + " (On Pens)", centrePos, color, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        position.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.8f;
                    }
                    position.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                }
            }
            centrePos.Y += 70f;
            // CompResults[0] decides the verdict. woncompo starts true and is cleared on a loss,
            // and again below when the round was a final.
            bool woncompo = true;
            bool playerWon = true;
            // Goals and penalties are summed per side, and the home side counts as the winner only
            // on a strictly larger total; an equal total falls to the away branch. playerWon is
            // then TeamSelectAllowHomeTeamChoice for a home win and TeamSelectAllowAwayTeamChoice
            // otherwise.
            if ((Game.MenuMan.CompResults[0].HomePensScored + Game.MenuMan.CompResults[0].HomeScore) > (Game.MenuMan.CompResults[0].AwayPensScored + Game.MenuMan.CompResults[0].AwayScore))
            {
                if (Game.MenuMan.TeamSelectAllowHomeTeamChoice)
                {
                    playerWon = true;
                }
                else
                {
                    playerWon = false;
                    woncompo = false;
                }
            }
            else if (Game.MenuMan.TeamSelectAllowAwayTeamChoice)
            {
                playerWon = true;
            }
            else
            {
                playerWon = false;
                woncompo = false;
            }
            float textScale = 0.8f;
            // The verdict text starts one MenuText line below the last drawn row.
            position.Y += Game.MenuMan.MenuText.LineSpacing;
            // The knocked-out lines are skipped when this screen is the league results screen.
            if ((!playerWon && (this != Game.MenuMan.LeagueResultsScreen)))
            {
                foreach (string str in this.DemoCompInfoStrings)
                {
                    Vector2 lineSize = Game.MenuMan.MenuText.MeasureString(str);
                    // Each line is centred for 0.8 scale, using half the measured width times
                    // textScale.
                    position.X = (this.GetRenderWidth() * 0.5f) - (((lineSize.X * 0.5f) * textScale));
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, str, position, color, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    position.Y += Game.MenuMan.MenuText.LineSpacing * textScale;
                }
            }
            // Two or fewer teams means the round just played was the final. There is no next
            // round, and a winner sees the congratulation lines.
            if (Game.MenuMan.TeamsInComp.Count <= 2)
            {
                woncompo = false;
                if (playerWon)
                {
                    foreach (string str2 in this.DemoCompoStrings)
                    {
                        Vector2 lineSize = Game.MenuMan.MenuText.MeasureString(str2);
                        position.X = (this.GetRenderWidth() * 0.5f) - ((((lineSize.X * 0.5f) * textScale)));
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, str2, position, color, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                        position.Y += Game.MenuMan.MenuText.LineSpacing * textScale;
                    }
                }
            }
            centrePos.Y = position.Y;
            // The prompt is centred on the width of "Next Round" even when "Main Menu" is drawn,
            // so both start at the same x.
            Vector2 promptSize = Game.MenuMan.DirtyEgo.MeasureString("Next Round");
            centrePos.X = (this.GetRenderWidth() * 0.5f) - (promptSize.X * 0.5f);
            Rectangle destinationRectangle = new Rectangle();
            // The A-button icon is a square one big-font line high, placed that size plus 8 px to
            // the left of the prompt.
            destinationRectangle.X = (int)(centrePos.X - (Game.MenuMan.BigDirtyEgo.LineSpacing + 8));
            destinationRectangle.Y = (int)centrePos.Y;
            destinationRectangle.Height = Game.MenuMan.BigDirtyEgo.LineSpacing;
            destinationRectangle.Width = destinationRectangle.Height;
            // The icon is drawn only when at least one pad is connected.
            if (Game.GameMan.NumPadsConnected() > 0)
            {
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex, destinationRectangle, Color.White);
                destinationRectangle.X -= Game.MenuMan.BigDirtyEgo.LineSpacing + 8;
            }
            // "Next Round" appears after a win in any round but the final, and always on the
            // league results screen. A loss or a final gives "Main Menu".
            if (woncompo || (this == Game.MenuMan.LeagueResultsScreen))
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, "Next Round", centrePos, color);
            }
            else
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, "Main Menu", centrePos, color);
            }
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Draws the current NumTeamsInComp value beside the first item of
        /// Game.MenuMan.CurrentScreen, not of this screen, so that screen needs at least one item.
        /// </summary>
        public void CupOptionsRender(bool ignored)
        {
            this.DefaultRender(false);
            // The value sits 100 px right of the screen midpoint at y 190.
            Vector2 position = new Vector2((this.GetRenderWidth() * 0.5f) + 100f, 190f);
            Game.MenuMan.FontSpriteBatch.Begin();
            int num = 0;
            MenuItem item = Game.MenuMan.CurrentScreen.Items[num++];
            // It uses the dark text colour when the first item is selected and the lighter item
            // colour otherwise, the same two colours ChoiceScreenRender uses for items.
            if (item.IsSelected)
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.NumTeamsInComp.ToString(), position, new Color(81, 78, 50));
            }
            else
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.NumTeamsInComp.ToString(), position, new Color(129, 140, 94));
            }
            position.Y += 40f;
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Lists the round's pairings as home name, "Vs" and away name, one line per row, with a
        /// pad icon beside any team whose index is 0.
        /// </summary>
        public void CupInfoRender(bool ignored)
        {
            this.DefaultRender(false);
            int numMatches = Game.MenuMan.TeamsInComp.Count / 2;
            Vector2 position = new Vector2((this.GetRenderWidth() * 0.5f) - 300f, 200f);
            float awayRight = (this.GetRenderWidth() * 0.5f) + 300f;
            Vector2 v = new Vector2();
            Vector2 centrePos = new Vector2(this.GetRenderWidth() * 0.5f, 200f);
            Game.MenuMan.FontSpriteBatch.Begin();
            Rectangle rectangle = new Rectangle();
            // The pad icon is a 20 px square, and padSize also serves as the gap between the icon
            // and a name.
            float padSize = 20f;
            rectangle.Width = rectangle.Height = (int)padSize;
            Color color = new Color(81, 78, 50);
            // Rows here are one line spacing each, so 14 fit in about the height that 8 result
            // rows take.
            int maxShown = 14;
            int numShown = 0;
            int skipCount = 0;
            if (Game.MenuMan.ScrollPos < 0f)
            {
                Game.MenuMan.ScrollPos = 0f;
            }
            int maxSkip = numMatches - maxShown;
            // This is the same clamp as in CupResultsRender: 6 rows per held second, pinned at
            // numMatches − 14.
            if ((Game.MenuMan.ScrollPos * 6f) > (maxSkip + 1))
            {
                skipCount = maxSkip;
                Game.MenuMan.ScrollPos = ((float)maxSkip) / 6f;
            }
            else
            {
                skipCount = (int)(Game.MenuMan.ScrollPos * 6f);
            }
            if (numMatches > maxShown)
            {
                Color wheat = Color.Wheat;
                Color barColour = new Color(181, 178, 150, 150);
                Rectangle barRect = new Rectangle();
                barRect.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                // The track spans 14 single-spaced rows. The thumb maths below matches
                // CupResultsRender without the 1.8 row factor.
                barRect.Height = Game.MenuMan.DirtyEgo.LineSpacing * maxShown;
                barRect.X = (int)(awayRight + 16f);
                barRect.Y = (int)position.Y;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, barRect, barColour);
                barRect.Width = (int)(barRect.Width * 0.8f);
                barRect.Height = (int)((barRect.Height * ((float)maxShown)) / ((float)numMatches));
                barRect.X += (int)(barRect.Width / 8);
                float scrollFraction = ((float)skipCount) / ((float)numMatches);
                barRect.Y += (int)((scrollFraction * Game.MenuMan.DirtyEgo.LineSpacing) * maxShown);
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, barRect, wheat);
            }
            for (int i = 0; i < numMatches; i++)
            {
                if (skipCount > 0)
                {
                    skipCount--;
                }
                else if (numShown < maxShown)
                {
                    numShown++;
                    centrePos.Y = position.Y;
                    v.Y = position.Y;
                    // For team index 0 on the home side, the icon goes padSize to the right of the
                    // end of the name.
                    if (Game.MenuMan.CompResults[i].HomeTeamIndex == 0)
                    {
                        Vector2 homeNameSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName));
                        rectangle.X = (int)((position.X + homeNameSize.X) + padSize);
                        rectangle.Y = (int)position.Y;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, rectangle, color);
                    }
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName), position, color);
                    // "Vs" starts at the screen midpoint rather than being centred on it.
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Vs", centrePos, color);
                    if (((i * 2) + 1) >= Game.MenuMan.TeamsInComp.Count)
                    {
                        Vector2 byeSize = Game.MenuMan.DirtyEgo.MeasureString("Bye");
                        v.X = awayRight - byeSize.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Bye", v, color);
                    }
                    else
                    {
                        Vector2 awayNameSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName));
                        v.X = awayRight - awayNameSize.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName), v, color);
                        if (Game.MenuMan.CompResults[i].AwayTeamIndex == 0)
                        {
                            // On the away side the icon goes left of the right-aligned name.
                            // Starting it 2 × padSize before the name leaves a padSize gap, since
                            // the icon is padSize wide.
                            rectangle.X = (int)((awayRight - awayNameSize.X) - (padSize * 2f));
                            rectangle.Y = (int)position.Y;
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, rectangle, color);
                        }
                    }
                    // Each row advances exactly one line spacing, which the scroll bar height
                    // above assumes.
                    position.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                }
            }
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Reports whether TD is already in TeamsInComp by a linear scan with ==. An empty list
        /// gives false.
        /// </summary>
        public bool IsAlreadySelected(TeamDef TD)
        {
            for (int i = 0; i < Game.MenuMan.TeamsInComp.Count; i++)
            {
                if (Game.MenuMan.TeamsInComp[i] == TD)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns how many teams before Index in TeamDefinitions share its LeagueName, which is
        /// its position within its league. Example: leagues A, B, A, A with Index 3 count slots 0
        /// and 2, so the result is 2.
        /// </summary>
        private int GetDivIndexForTeam(int Index)
        {
            int num = 0;
            // An Index past the end returns 0. Index must not be negative, because it is used to
            // read the list inside the loop.
            if (Index >= Game.GameMan.TeamDefinitions.Count)
            {
                return 0;
            }
            for (int i = 0; i < Game.GameMan.TeamDefinitions.Count; i++)
            {
                if (i == Index)
                {
                    return num;
                }
                if (Game.GameMan.TeamDefinitions[i].LeagueName == Game.GameMan.TeamDefinitions[Index].LeagueName)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// Draws a menu screen: the title, each item, a progress subtitle under the first item, and
        /// the version at the bottom right. Nothing is drawn while the screen is hidden.
        /// </summary>
        public void ChoiceScreenRender(bool ignored)
        {
            if (!this.IsHidden)
            {
                Justification mJust = this.mJust;
                // Only X and Width of this frame are used, as the anchor x for left justification
                // (330) and right justification (770).
                Rectangle rectangle = new Rectangle();
                rectangle.X = 300;
                rectangle.Y = 100;
                rectangle.Width = 500;
                rectangle.Height = 500;
                Game.MenuMan.FontSpriteBatch.Begin();
                Vector2 position = new Vector2();
                if (mJust == Justification.eCentre)
                {
                    position.X = this.GetRenderWidth() / 2f;
                }
                else if (mJust == Justification.eLeft)
                {
                    position.X = rectangle.X + 30;
                }
                else
                {
                    position.X = (rectangle.X + rectangle.Width) - 30;
                }
                position.Y = 120f;
                Vector2 origin = new Vector2();
                origin.X = 0f;
                origin.Y = 0f;
                Vector2 diff = new Vector2();
                diff.X = 0f;
                // A negative origin y lowers text. The scaled origin is placed at the draw
                // position, so -0.2 line at 0.8 scale moves the glyphs down about 0.16 line.
                diff.Y = -0.2f * Game.MenuMan.BigDirtyEgo.LineSpacing;
                Vector2 stringSize = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, this.Title));
                Vector2 wPos = position;
                if (mJust == Justification.eCentre)
                {
                    // Centre alignment subtracts half the width and right alignment the full
                    // width; left alignment leaves the anchor unchanged.
                    wPos.X -= stringSize.X * 0.5f;
                }
                else if (mJust == Justification.eRight)
                {
                    wPos.X -= stringSize.X;
                }
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, this.Title, wPos, new Color(81, 78, 50));
                // Items start 70 px below the title.
                position.Y += 70f;
                int itemIndex = 0;
                foreach (MenuItem item in this.Items)
                {
                    stringSize = Game.MenuMan.MenuText.MeasureString(item.Description);
                    wPos = position;
                    if (item.IsSelected)
                    {
                        if (mJust == Justification.eCentre)
                        {
                            wPos.X -= stringSize.X * 0.5f;
                        }
                        else if (mJust == Justification.eRight)
                        {
                            wPos.X -= stringSize.X;
                        }
                        // A selected item is drawn at full size in the dark colour with a zero
                        // origin.
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, item.Description, wPos, new Color(81, 78, 50), 0f, origin, 1f, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        if (mJust == Justification.eCentre)
                        {
                            // Unselected items are drawn at 0.8 scale, so half the scaled width is
                            // 0.4 of the measured width.
                            wPos.X -= stringSize.X * 0.4f;
                        }
                        else if (mJust == Justification.eRight)
                        {
                            wPos.X -= stringSize.X;
                        }
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, item.Description, wPos, new Color(129, 140, 94), 0f, diff, 0.8f, SpriteEffects.None, 0f);
                    }
                    // The subtitle goes under the first item only, 30 px lower, which makes that
                    // item's gap 70 px instead of 40.
                    if (itemIndex == 0)
                    {
                        position.Y += 30f;
                        wPos = position;
                        if (this == Game.MenuMan.LeagueChoiceScreen)
                        {
                            // WeekNo is shown plus one, so a WeekNo of 0 reads "Week 1".
                            // ReturnToFE increments WeekNo after each league week.
                            string text = "Week " + (Game.MenuMan.CurrLeagueCompInfo.WeekNo + 1).ToString() + " Playing as " + Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[0].TeamName;
                            stringSize = Game.MenuMan.MenuText.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, text));
                            // The subtitle is drawn at 0.6 scale, so 0.3 of its measured width is
                            // half the drawn width, which centres it on position.X.
                            wPos.X = position.X - (stringSize.X * 0.3f);
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, text), wPos, new Color(129, 140, 94), 0f, diff, 0.6f, SpriteEffects.None, 0f);
                        }
                        else
                        {
                            // Other screens show the round name from GetRoundName2, given the
                            // teams left and the total teams, with the team in CupTeamInfo slot 0.
                            string roundText = Game.MenuMan.GetRoundName2(Game.MenuMan.SavedCupCompInfo.NumTeamsLeft, Game.MenuMan.SavedCupCompInfo.NumTeams) + " Playing as " + Game.MenuMan.SavedCupCompInfo.CupTeamInfo[0].TeamName;
                            stringSize = Game.MenuMan.MenuText.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, roundText));
                            wPos.X = position.X - (stringSize.X * 0.3f);
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, roundText), wPos, new Color(129, 140, 94), 0f, diff, 0.6f, SpriteEffects.None, 0f);
                        }
                    }
                    position.Y += 40f;
                    itemIndex++;
                }
                stringSize = Game.MenuMan.MenuText.MeasureString(Game.GameVersion.ToString());
                // The width is halved because the version is drawn at 0.5 scale.
                stringSize.X *= 0.5f;
                // The version's right edge sits 10 px in from the screen edge, and its bottom is
                // lifted a further 50 px.
                position.X = (this.GetRenderWidth() - 10) - stringSize.X;
                position.Y = (this.GetRenderHeight() - 10) - (stringSize.Y * 0.5f);
                position.Y -= 50f;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, Game.GameVersion.ToString()), position, new Color(129, 140, 94), 0f, diff, 0.5f, SpriteEffects.None, 0f);
                Game.MenuMan.FontSpriteBatch.End();
            }
        }
    }
}
