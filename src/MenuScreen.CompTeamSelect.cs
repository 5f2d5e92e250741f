/*
 * Draws and drives the team-picking menu that several MenuScreen instances share.
 * CompPlayerTeamSelectRender lays out one division's teams, and CompPlayerTeamSelectUpdate turns
 * pad and keyboard presses into navigation and actions. Both read and write selection state held
 * on Game.MenuMan: CompTeamCurrentDivisionSelectIndex, CompTeamSelectIndex (an index into
 * Game.GameMan.TeamDefinitions, not into the division) and the TeamsInComp list. Comparing this
 * with MenuMan.EditTeamSelect switches between editing divisions and teams and picking teams for a
 * competition. Text prompts go through the XNA Guide keyboard and store the next screen in
 * ScreenToProgressTo for one shared callback, while LeagueInfoUpdate separately steps the league
 * week shown.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Fitba
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Draws, in order, the division name header, the button hints for the active mode, and up
        /// to MaxToShow rows of that division's teams with star ratings, scrolled so the selected
        /// team stays visible. The bool argument is not read. Every draw happens inside one
        /// FontSpriteBatch Begin/End pair, so any new Draw call must sit between them.
        /// </summary>
        public void CompPlayerTeamSelectRender(bool ignored)
        {
            DefaultRender(false);

            Microsoft.Xna.Framework.Color TextColour = new Color(81, 78, 50);
            Microsoft.Xna.Framework.Color TextColourSelected = new Color(181, 178, 150);
            Microsoft.Xna.Framework.Color HighlightColour = Color.Wheat;
            Microsoft.Xna.Framework.Color ScrollBarColour = new Color(181, 178, 150, 150);
            Microsoft.Xna.Framework.Color TextColourCurrentSelected = new Microsoft.Xna.Framework.Color();

            // RenderPos is the top-left corner of the team list. It starts 300 pixels left of
            // centre and moves down as each hint row is drawn.
            Microsoft.Xna.Framework.Vector2 RenderPos = new Vector2(GetRenderWidth() * 0.5f - 300, 200) ;
            Microsoft.Xna.Framework.Vector2 TextOrigin = new Vector2(0, 0);

            Game.MenuMan.FontSpriteBatch.Begin();

            float PadSize = 20;
            // Star icons start 170 pixels right of centre, and the scroll bar is placed five pad
            // widths plus 16 pixels past that point.
            float RenderPadPos = GetRenderWidth() * 0.5f + 170;

            Rectangle PadRect = new Rectangle();
            PadRect.Width = PadRect.Height = (int)PadSize;

            Rectangle HighlightRect = new Rectangle();
            // The highlight bar is 620 wide, one line tall, and starts 25 pixels left of the team
            // names.
            HighlightRect.Width = 620;
            HighlightRect.Height = Game.MenuMan.DirtyEgo.LineSpacing;
            HighlightRect.X = (int)(RenderPos.X - 25);

            Vector2 DivNameSize = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex]));
            Vector2 StringPos = new Vector2((int)GetRenderWidth() * 0.5f, 0);
            

            // Centres the 1.4x division name together with the icon drawn after it, where the icon
            // width is the line height scaled by the texture's aspect ratio. Example: a 200-pixel
            // name becomes 280, and a 30-pixel line with a 2:1 bumpers texture adds 60, so the
            // name starts 170 left of centre. With a pad, room is kept for the bumpers icon;
            // without one, the right-arrow texture's width is used instead.
            if (Game.GameMan.NumPadsConnected() > 0 && Game.GameMan.DivisionNames.Count > 0)
            {
                StringPos.X -= (DivNameSize.X * 1.4f + Game.MenuMan.DirtyEgo.LineSpacing * Game.MenuMan.mBumpersTex.Width / Game.MenuMan.mBumpersTex.Height) * 0.5f;
            }
            else if (Game.GameMan.DivisionNames.Count == 0)
            {
                // With no divisions, no icon space is reserved.
                StringPos.X -= DivNameSize.X * 1.4f * 0.5f;
            }
            else
            {
                StringPos.X -= (DivNameSize.X * 1.4f + Game.MenuMan.DirtyEgo.LineSpacing * Game.MenuMan.mRightArrow.Width / Game.MenuMan.mRightArrow.Height) * 0.5f;
            }

            StringPos.Y = RenderPos.Y - 15;
            
            float LeagueDownArrowPos = StringPos.X + DivNameSize.X * 1.4f;

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex]), StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);

            Microsoft.Xna.Framework.Color PadColour = new Color(121, 118, 75);

            Rectangle BumpersRect;
            // The bumpers hint appears only when there is another division to switch to and a pad
            // is connected.
            if (Game.GameMan.DivisionNames.Count > 1)
            {
                BumpersRect = new Rectangle();
                BumpersRect.X = (int)(StringPos.X + DivNameSize.X * 1.4f + 15);
                BumpersRect.Y = (int)StringPos.Y;
                BumpersRect.Height = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.4f);
                // The width follows the texture's aspect ratio at the enlarged line height.
                BumpersRect.Width = BumpersRect.Height * Game.MenuMan.mBumpersTex.Width / Game.MenuMan.mBumpersTex.Height;

                if (Game.GameMan.NumPadsConnected() > 0)
                {
                    BumpersRect.Y += 0;
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mBumpersTex, BumpersRect, Color.White);
                    LeagueDownArrowPos += BumpersRect.Width + 10;
                }
            }

            Rectangle ButtonRect = new Rectangle();

            

            // Moves down one enlarged line, below the header, for the hint rows.
            StringPos.Y += Game.MenuMan.DirtyEgo.LineSpacing*1.4f;

            // TeamCount sizes the scroll bar and chooses between the delete-team and delete-league
            // hints.
            int TeamCount = Game.MenuMan.CountTeamsInDiv(Game.MenuMan.CompTeamCurrentDivisionSelectIndex);

            // In edit mode the hints offer team and division editing instead of competition
            // picking.
            if (this == Game.MenuMan.EditTeamSelect)
            {
                StringPos.X = GetRenderWidth() * 0.5f - 300;

                ButtonRect.X = (int)StringPos.X;
                ButtonRect.Y = (int)StringPos.Y;
                ButtonRect.Height = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.4f);
                ButtonRect.Width = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.4f);
                // The add and delete hints appear only for division indices above 1. This is the
                // same condition CompPlayerTeamSelectUpdate uses to accept those inputs, so the
                // first two divisions show only the New League hint.
                if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex > 1)
                {
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mXButtonTex, ButtonRect, Color.White);
                    StringPos.X += (ButtonRect.Width + 15);
                    Vector2 tempV = Game.MenuMan.DirtyEgo.MeasureString("Add team");
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Add team", StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);
                }

                // The New League hint sits at screen centre on the same row as Add team, next to
                // the right-trigger icon.
                StringPos.X = GetRenderWidth() * 0.5f;
                ButtonRect.X = (int)StringPos.X;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mRightTriggerTex, ButtonRect, Color.White);
                StringPos.X += (ButtonRect.Width + 15);
                Game.MenuMan.DirtyEgo.MeasureString("New League");
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "New League", StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);

                // Each hint row pushes RenderPos down so the team list starts below it.
                RenderPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.4f;
                StringPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.4f;

                StringPos.X = GetRenderWidth() * 0.5f - 300;

                if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex > 1)
                {
                    ButtonRect.Y = (int)StringPos.Y;
                    ButtonRect.X = (int)StringPos.X;
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, ButtonRect, Color.White);
                    StringPos.X += (10+ButtonRect.Width);
                    // If the division still has teams, the Y hint deletes a team; otherwise it
                    // deletes the empty division itself. This matches the branch in the update
                    // method.
                    if (TeamCount > 0)
                    {
                        
                        Vector2 tempV = Game.MenuMan.DirtyEgo.MeasureString("Delete Team");
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Delete team", StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);
                    }
                    else
                    {
                        Vector2 tempV = Game.MenuMan.DirtyEgo.MeasureString("Delete League");
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Delete League", StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);
                        
                    }
                    RenderPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.4f;
                }
            }
            else if (Game.MenuMan.TeamsInComp.Count > 0)
            {
                // Competition mode, once at least one team is picked: shows the Select All and
                // Proceed hints, then the picked count out of NumTeamsInComp, for example "3/8".
                StringPos.X = GetRenderWidth() * 0.5f - 200;

                ButtonRect.X = (int)StringPos.X;
                ButtonRect.Y = (int)StringPos.Y;
                ButtonRect.Height = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.4f);
                ButtonRect.Width = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.4f);
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mXButtonTex, ButtonRect, Color.White);
                StringPos.X += (ButtonRect.Width + 15);

                Vector2 tempV = new Vector2();
                tempV = Game.MenuMan.DirtyEgo.MeasureString("Select All");
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Select All", StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);
                // Each hint advances by its 1.4x text width plus 10 pixels so the next icon
                // follows it.
                StringPos.X += tempV.X * 1.4f + 10;

                ButtonRect.X = (int)StringPos.X;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mStartButtonTex, ButtonRect, Color.White);
                tempV = Game.MenuMan.DirtyEgo.MeasureString("Proceed");
                StringPos.X += (10+ButtonRect.Width);
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Proceed", StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);
                StringPos.X += tempV.X * 1.4f + 10;

                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp.Count.ToString()+"/"+Game.MenuMan.NumTeamsInComp.ToString(), StringPos, TextColour, 0, TextOrigin, 1.4f, SpriteEffects.None, 0);

                RenderPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.4f;
            }

            // Leaves one blank enlarged line between the hints and the team list.
            RenderPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.4f;
            
            // GetDivIndexForTeam's value for the selected team decides how far the list scrolls.
            // Below MaxToShow, nothing is skipped.
            int ScrollOffset = GetDivIndexForTeam(Game.MenuMan.CompTeamSelectIndex);
            int CurrentPos= 0;
            int MaxToShow = 14;
            int ScrollOffsetFill = 0;
            if(ScrollOffset < MaxToShow)
            {
                CurrentPos = 0;
                ScrollOffsetFill = 0;
            }
            else
            {
                // Skips enough matching teams that this value lands on the last of the 14 rows.
                // Example: a value of 20 skips 20 - 14 + 1 = 7 teams, so the rows show matches 7
                // to 20, counting from zero.
                ScrollOffsetFill = ScrollOffset-MaxToShow+1;
            }


            {

                // The scroll bar appears only when the division holds more teams than fit. It is
                // computed before the list loop because that loop counts ScrollOffsetFill down to
                // zero.
                if (TeamCount > MaxToShow)
                {
                    Rectangle SBRect = new Rectangle();
                    SBRect.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                    SBRect.Height = Game.MenuMan.DirtyEgo.LineSpacing * MaxToShow;
                    SBRect.X = (int)(RenderPadPos + PadSize * 5 + 16.0f);
                    SBRect.Y = (int)(RenderPos.Y);

                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, SBRect, ScrollBarColour);

                    SBRect.Width = (int)(SBRect.Width * 0.8f);
                    // The thumb's size and position are proportional to the list. Example: with 28
                    // teams and a line spacing of 30, the track is 420 high, the thumb is 420 * 14
                    // / 28 = 210 high and 24 wide, shifted 3 pixels right, and 7 skipped teams
                    // move it down 7 / 28 * 420 = 105.
                    SBRect.Height = (int)(SBRect.Height * (float)(MaxToShow) / (float)(TeamCount));
                    SBRect.X += (int)(SBRect.Width * 0.125);
                    float SBOffset = (float)ScrollOffsetFill / (float)TeamCount;
                    SBRect.Y = SBRect.Y + (int)(SBOffset * Game.MenuMan.DirtyEgo.LineSpacing * MaxToShow);

                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, SBRect, HighlightColour);
                }


                int i, j;
                // Walks all of TeamDefinitions in order and keeps only teams of the current
                // division, so rows appear in definition order. Skipped teams use up
                // ScrollOffsetFill first, and drawing stops after MaxToShow rows.
                for (i = 0; i < Game.GameMan.TeamDefinitions.Count; i++)
                {
                    if (Game.GameMan.TeamDefinitions[i].LeagueName == Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex])
                    {
                        if(ScrollOffsetFill>0)
                        {
                            ScrollOffsetFill--;
                            continue;
                        }
                        if (CurrentPos >= MaxToShow)
                            break;
                        CurrentPos++;

                  

                        // Teams already in TeamsInComp are drawn in the lighter colour, and that
                        // same tint is applied to their pad icon and stars.
                        if (IsAlreadySelected(Game.GameMan.TeamDefinitions[i]))
                            TextColourCurrentSelected = TextColourSelected;
                        else
                            TextColourCurrentSelected = TextColour;

                        // Compares against i rather than the row number because
                        // CompTeamSelectIndex indexes TeamDefinitions.
                        if (i == Game.MenuMan.CompTeamSelectIndex)
                        {
                            HighlightRect.Y = (int)RenderPos.Y ;
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Highlight, HighlightRect, HighlightColour);
                        }

                        PadRect.Y = (int)RenderPos.Y ;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.TeamDefinitions[i].TeamName), RenderPos, TextColourCurrentSelected, 0, TextOrigin, 1, SpriteEffects.None, 0);

                        // The pad icon marks the first team in TeamsInComp and is drawn 1.5 pad
                        // widths left of the stars. The Count check keeps the [0] access in range.
                        if (Game.MenuMan.TeamsInComp.Count > 0 && Game.MenuMan.TeamsInComp[0] == Game.GameMan.TeamDefinitions[i])
                        {
                            PadRect.X = (int)(RenderPadPos - (int)(1.5 * PadSize));
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, PadRect, TextColourCurrentSelected);
                        }

                        // Star j is drawn at (4 - j) pad widths right of RenderPadPos and is
                        // filled when StarRating > j, so filled stars gather on the right.
                        // Example: a rating of 3 fills j = 0, 1 and 2 at offsets 80, 60 and 40,
                        // leaving the two leftmost stars empty.
                        for (j = 0; j < 5; j++)
                        {
                            PadRect.X = (int)(RenderPadPos + (4 - j) * PadSize);
                            if (Game.GameMan.TeamDefinitions[i].StarRating > j)
                            {
                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, PadRect, TextColourCurrentSelected);
                            }
                            else
                            {
                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, PadRect, TextColourCurrentSelected);
                            }
                        }

                        // Team rows use the unscaled line spacing, unlike the 1.4x hint rows.
                        RenderPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                    }
                }
            }
            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Moves the selection to the first team in TeamDefinitions that belongs to the current
        /// division, so after a division change the list starts at its top. If the division has no
        /// teams, the index is kept and only pulled back to the last definition when it has run
        /// past the end. It reads DivisionNames at CompTeamCurrentDivisionSelectIndex, so that
        /// index must be valid.
        /// </summary>
        public void ReSetCompTeamSelectIndex()
        {
            string CurrentDivName = Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex];
            for (int i = 0; i < Game.GameMan.TeamDefinitions.Count; i++)
            {
                if (Game.GameMan.TeamDefinitions[i].LeagueName == CurrentDivName)
                {
                    Game.MenuMan.CompTeamSelectIndex = i;
                    return;
                }
            }
            if(Game.MenuMan.CompTeamSelectIndex >= Game.GameMan.TeamDefinitions.Count)
            {
                Game.MenuMan.CompTeamSelectIndex = Game.GameMan.TeamDefinitions.Count - 1;
            }
        }

        /// <summary>
        /// Adds the current division's teams to TeamsInComp in definition order, skipping any
        /// already picked and stopping at NumTeamsInComp. Example: with a cap of 8, 5 teams picked
        /// and 6 unpicked teams in the division, only the first 3 of those are added.
        /// </summary>
        private void AddAllTeamsInDivisionToCup()
        {
            string CurrentDivName = Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex];
            for (int i = 0; i < Game.GameMan.TeamDefinitions.Count; i++)
            {
                if (Game.GameMan.TeamDefinitions[i].LeagueName == CurrentDivName)
                {
                    if (Game.MenuMan.TeamsInComp.Count < Game.MenuMan.NumTeamsInComp && IsAlreadySelected(Game.GameMan.TeamDefinitions[i]) == false)
                        Game.MenuMan.TeamsInComp.Add(Game.GameMan.TeamDefinitions[i]);
                }
            }
        }

        /// <summary>
        /// Opens the Guide keyboard for a team name and shows a string-input dialog. The early
        /// return is needed because Guide.BeginShowKeyboardInput throws while the Guide is already
        /// visible. ScreenToProgressTo tells the shared GuidePromptCallback to continue to
        /// AddNewTeamToLeague.
        /// </summary>
        private void AddNewTeamToThisLeague()
        {
            if (Guide.IsVisible)
                return;

            Guide.BeginShowKeyboardInput(Game.MenuMan.mLastMenuController, "Enter Team Name", "Please enter the name for your team", "Team Name", GuidePromptCallback, GuideCallbackObject);

            Game.MenuMan.mHideDialog = true;
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.AddNewTeamToLeague;

            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add("Enter Team Name");

            Game.MenuMan.PopStringInputDialog();
        }

        /// <summary>
        /// Runs when the Guide keyboard closes. It stores the entered text in mDialogString for the
        /// next screen and marks the dialog inactive. The Guide returns null when input is
        /// cancelled, and in that case ProgressFromDialog is not called, so no new team or division
        /// is created.
        /// </summary>
        private void GuidePromptCallback(IAsyncResult ar)
        {
            Game.MenuMan.mDialogString = Guide.EndShowKeyboardInput(ar);
            Game.MenuMan.mDialogActive = MenuManager.Dialog.eInActive;
            if (Game.MenuMan.mDialogString != null)
            Game.MenuMan.ProgressFromDialog();
        }

        /// <summary>
        /// Follows the same pattern as AddNewTeamToThisLeague, but the callback progresses to
        /// CreateNewDivision and the keyboard starts with a default name.
        /// </summary>
        private void PromptForNewDivisionName()
        {
            if (Guide.IsVisible)
                return;

            Guide.BeginShowKeyboardInput(Game.MenuMan.mLastMenuController, "Enter Division Name", "Please enter the name for your new Division", "A League", GuidePromptCallback, GuideCallbackObject);

            Game.MenuMan.mHideDialog = true;
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.CreateNewDivision;

            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add("Enter Division Name");

            Game.MenuMan.PopStringInputDialog();
        }

        /// <summary>
        /// Asks for confirmation before DeleteTeam, and does nothing when the current division has
        /// no teams. Callers check the count themselves and call PromptForDeleteLeague in that
        /// case. mHideDialog is set false here, whereas the Guide prompts set it true.
        /// </summary>
        private void PromptForDeleteTeam()
        {
            if (Game.MenuMan.CountTeamsInDiv(Game.MenuMan.CompTeamCurrentDivisionSelectIndex) > 0)
            {
                Game.MenuMan.mHideDialog = false;
                Game.MenuMan.ScreenToProgressTo = Game.MenuMan.DeleteTeam;

                Game.MenuMan.PopConfirmDialog();

                Game.MenuMan.mDialogText.Clear();
                Game.MenuMan.mDialogText.Add("Are you sure you wish to delete this team?");
            }
        }

        /// <summary>
        /// Has no team-count guard of its own; both callers reach it only when the current division
        /// has no teams.
        /// </summary>
        private void PromptForDeleteLeague()
        {
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.DeleteLeague;
            Game.MenuMan.mHideDialog = false;

            Game.MenuMan.PopConfirmDialog();

            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add("Are you sure you wish to delete this league?");
        }

        /// <summary>
        /// Steps forward through TeamDefinitions, wrapping to 0, until it reaches a team in the
        /// same league as the current one. The loop always ends because it comes back to the
        /// starting team at worst. Example: with leagues [L1, L2, L1], moving on from index 2 wraps
        /// to index 0. CompTeamSelectIndex must be a valid index on entry.
        /// </summary>
        private void GetNextTeamInDiv()
        {
            string CurrentDivName = Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName;

            do
            {
                Game.MenuMan.CompTeamSelectIndex++;
                if (Game.MenuMan.CompTeamSelectIndex >= Game.GameMan.TeamDefinitions.Count)
                {
                    Game.MenuMan.CompTeamSelectIndex = 0;
                }
            } while (Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName != CurrentDivName);
        }

        /// <summary>
        /// The mirror of GetNextTeamInDiv: it steps backwards and wraps from 0 to the last
        /// definition.
        /// </summary>
        public void GetPrevTeamInDiv()
        {
            string CurrentDivName = Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName;

            do
            {
                Game.MenuMan.CompTeamSelectIndex--;
                if (Game.MenuMan.CompTeamSelectIndex < 0)
                {
                    Game.MenuMan.CompTeamSelectIndex = Game.GameMan.TeamDefinitions.Count - 1;
                }
            } while (Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex].LeagueName != CurrentDivName);
        }

        /// <summary>
        /// Shoulder buttons step the league week shown, and each change refills the fixtures for
        /// the new week. Every pad is checked, so two pads pressing in the same frame move two
        /// weeks.
        /// </summary>
        public void LeagueInfoUpdate()
        {
            DefaultUpdate();

            for (int j = 0; j < Game.CurrentPadState.Length; j++)
            {
                if (Game.CurrentPadState[j].Buttons.RightShoulder == ButtonState.Pressed &&
                    Game.LastPadState[j].Buttons.RightShoulder != ButtonState.Pressed)
                {
                    // The last allowed week is (NumTeams - 1) * 2 - 1. Example: 4 teams give weeks
                    // 0 to 5, so six weeks in all.
                    if (Game.MenuMan.CurrLeagueCompInfo.WeekNo < (Game.MenuMan.CurrLeagueCompInfo.NumTeams - 1) * 2 - 1)
                    {
                        Game.MenuMan.CurrLeagueCompInfo.WeekNo++;
                        Game.MenuMan.FillFixturesForLeague();
                    }
                }

                if (Game.CurrentPadState[j].Buttons.LeftShoulder == ButtonState.Pressed &&
                    Game.LastPadState[j].Buttons.LeftShoulder != ButtonState.Pressed)
                {
                    if (Game.MenuMan.CurrLeagueCompInfo.WeekNo > 0)
                    {
                        Game.MenuMan.CurrLeagueCompInfo.WeekNo--;
                        Game.MenuMan.FillFixturesForLeague();
                    }
                }
            }
        }

        /// <summary>
        /// Handles one frame of input for the team-picking screen. All connected pads are checked
        /// first, then the keyboard. Each action fires on the frame a button goes down, comparing
        /// CurrentPadState with LastPadState, so holding a button does not repeat it.
        /// </summary>
        public void CompPlayerTeamSelectUpdate()
        {
            DefaultUpdate();

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                // Down fires when the D-pad goes down, or when the left stick crosses below -0.5
                // from above it. Only the crossing counts, so holding the stick moves one row at a
                // time.
                if(Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed && Game.LastPadState[i].DPad.Down != ButtonState.Pressed
                    || Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[i].ThumbSticks.Left.Y > -0.5f)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    GetNextTeamInDiv();
                }

                if (Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed && Game.LastPadState[i].DPad.Up != ButtonState.Pressed
                    || Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[i].ThumbSticks.Left.Y < 0.5f)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    GetPrevTeamInDiv();
                }

                if (Game.CurrentPadState[i].Buttons.LeftShoulder == ButtonState.Pressed &&
                    Game.LastPadState[i].Buttons.LeftShoulder != ButtonState.Pressed)
                {
                    // The shoulder buttons cycle through divisions with wrap-around, then
                    // ResetCompTeamSelectIndex moves the selection into the new division. Without
                    // that reset, GetNextTeamInDiv would keep stepping within the old division's
                    // league.
                    Game.MenuMan.CompTeamCurrentDivisionSelectIndex--;
                    if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex < 0)
                    {
                        Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.Count - 1;
                    }
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    ReSetCompTeamSelectIndex();
                }

                if (Game.CurrentPadState[i].Buttons.RightShoulder == ButtonState.Pressed &&
                    Game.LastPadState[i].Buttons.RightShoulder != ButtonState.Pressed)
                {
                    Game.MenuMan.CompTeamCurrentDivisionSelectIndex++;
                    if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.GameMan.DivisionNames.Count)
                    {
                        Game.MenuMan.CompTeamCurrentDivisionSelectIndex = 0;
                    }
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    ReSetCompTeamSelectIndex();
                }

                // In edit mode, the inputs edit teams and divisions; otherwise, they pick teams
                // for a competition.
                if (this == Game.MenuMan.EditTeamSelect)
                {

                    // The add and delete actions are accepted only for division indices above 1,
                    // matching the hints the render method shows.
                    if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex > 1)
                    {
                        if (Game.CurrentPadState[i].Buttons.X == ButtonState.Pressed &&
                        Game.LastPadState[i].Buttons.X != ButtonState.Pressed)
                        {
                            AddNewTeamToThisLeague();
                        }

                        if (Game.CurrentPadState[i].Buttons.Y == ButtonState.Pressed &&
                            Game.LastPadState[i].Buttons.Y != ButtonState.Pressed)
                        {
                            int TeamCount = Game.MenuMan.CountTeamsInDiv(Game.MenuMan.CompTeamCurrentDivisionSelectIndex);
                            if (TeamCount > 0)
                                PromptForDeleteTeam();
                            else
                                PromptForDeleteLeague();
                        }
                    }

                    // The right trigger is analog, so a press counts when it crosses 0.5 from at
                    // or below it.
                    if (Game.CurrentPadState[i].Triggers.Right > 0.5f)
                    {
                        if (Game.LastPadState[i].Triggers.Right <= 0.5f)
                        {
                            PromptForNewDivisionName();
                        }
                    }
                }
                else if (Game.MenuMan.TeamsInComp.Count > 0)
                {
                    // Select All and Proceed are accepted only after at least one team has been
                    // picked, matching the hints the render method shows.
                    if (Game.CurrentPadState[i].Buttons.X == ButtonState.Pressed &&
                        Game.LastPadState[i].Buttons.X != ButtonState.Pressed)
                    {
                        AddAllTeamsInDivisionToCup();
                    }

                    if (Game.CurrentPadState[i].Buttons.Start == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].Buttons.Start != ButtonState.Pressed)
                        {
                            // Which screen instance is active decides whether Proceed continues to
                            // league info or cup info.
                            if (this == Game.MenuMan.LeagueAITeamSelect)
                            {
                                Game.MenuMan.LeagueProceedToInfo();
                            }
                            else
                            {
                                Game.MenuMan.CupProceedToInfo();
                            }
                        }
                    }
                }
            }

            // The keyboard mirrors the pad: the arrow keys move and switch divisions. In edit mode
            // S adds a team, Delete removes one and P creates a division; in competition mode S
            // selects all and P proceeds.
            if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Down) &&
                !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Down))
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();

                GetNextTeamInDiv();
            }
            if (this == Game.MenuMan.EditTeamSelect)
            {
                if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex > 1)
                {
                    if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.S) &&
                    !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.S))
                    {
                        AddNewTeamToThisLeague();
                    }

                    if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Delete) &&
                        !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Delete))
                    {
                        int TeamCount = Game.MenuMan.CountTeamsInDiv(Game.MenuMan.CompTeamCurrentDivisionSelectIndex);
                        if (TeamCount > 0)
                            PromptForDeleteTeam();
                        else
                            PromptForDeleteLeague();
                    }
                }

                if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P) &&
                        !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P))
                {
                    PromptForNewDivisionName();
                }
            }
            else if (Game.MenuMan.TeamsInComp.Count > 0)
            {
                if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.S) &&
                    !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.S))
                {
                    AddAllTeamsInDivisionToCup();
                }

                if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P) &&
                    !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.P))
                {
                    if (this == Game.MenuMan.LeagueAITeamSelect)
                    {
                        Game.MenuMan.LeagueProceedToInfo();
                    }
                    else
                    {
                        Game.MenuMan.CupProceedToInfo();
                    }
                }
            }

            
            if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up) &&
                !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up))
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();

                GetPrevTeamInDiv();
            }
            
            if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Left) &&
                    !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Left))
            {
                // Cycles divisions with wrap-around, the same as the left shoulder button.
                Game.MenuMan.CompTeamCurrentDivisionSelectIndex--;
                if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex < 0)
                {
                    Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.Count - 1;
                }
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();

                ReSetCompTeamSelectIndex();
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Right) &&
                !Game.LastKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Right))
            {
                Game.MenuMan.CompTeamCurrentDivisionSelectIndex++;
                if (Game.MenuMan.CompTeamCurrentDivisionSelectIndex >= Game.GameMan.DivisionNames.Count)
                {
                    Game.MenuMan.CompTeamCurrentDivisionSelectIndex = 0;
                }
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();

                ReSetCompTeamSelectIndex();
            }

        }

        
    }
}
