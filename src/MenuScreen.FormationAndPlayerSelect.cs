/*
 * Draws and drives two menu screens: one picks the controlling team's formation, the other edits
 * the home team's player list. Each screen has a Render method that draws a frame inside one
 * FontSpriteBatch Begin/End pair, and an Update method that reads gamepad and keyboard input.
 * Input is edge-triggered by comparing Game's current and last pad and keyboard states, so a held
 * button acts once. The screens share Game.MenuMan.PlayerSelectIndex as the list cursor, and
 * HomeController decides which team the formation screen edits. NextFormation and NextPlayer step
 * through their lists with wrap-around, and RenderStars draws a five-star rating into an already
 * open batch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fitba
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Draws the formation list for the team of the active controller, with the team's current
        /// formation larger and darker, and then the pitch diagram to its right. The flag argument
        /// is not read.
        /// </summary>
        public void FormationRender(bool ignored)
        {
            DefaultRender(false);
            // Defaults to the home team and switches to the away team only when the home side is
            // not the controller, the same choice NextFormation makes.
            Team TeamToRenderOn = Game.GameMan.HomeTeam;
            if (!Game.MenuMan.HomeController)
            {
                TeamToRenderOn = Game.GameMan.AwayTeam;
            }

            Color NormalColour = new Color(129, 140, 94);
            Color HighlightColour = new Color(81, 78, 50);

            // The list starts 300 pixels left of screen centre and 200 down, and each entry moves
            // the pointer down by 1.2 line spacings.
            Vector2 CurrentPointer = new Vector2(GetRenderWidth() / 2f - 300, 200);
            Vector2 zero = new Vector2(0, 0);

            Game.MenuMan.FontSpriteBatch.Begin();
               foreach (Formation f in Game.GameMan.TacticsMan.mFormations)
               {
                   // The match is by reference, so the highlight shows only if the team holds the
                   // same Formation object that TacticsMan keeps in mFormations.
                   if (f == TeamToRenderOn.mFormation)
                   {
                       Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, f.mName, CurrentPointer, HighlightColour, 0, zero, 1.3f, SpriteEffects.None, 0);
                   }
                   else
                   {
                       Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, f.mName, CurrentPointer, NormalColour, 0, zero, 1.2f, SpriteEffects.None, 0);
                   }
                   CurrentPointer.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.2f;
               }

               // now render out the formation diagram:
               Vector2 RenderLoc = new Vector2(CurrentPointer.X + 150, 200);
               // The diagram is drawn before End, so it lands inside the open sprite batch. Its Y
               // is reset to 200 to line up with the top of the list, and its X sits 150 pixels
               // right of the list's start.
               RenderPitchDisplay(TeamToRenderOn,RenderLoc,-1,-1);

            Game.MenuMan.FontSpriteBatch.End();
        }

        /// <summary>
        /// Moves the shared cursor by delta over the starters and bench counted together, wrapping
        /// at both ends. A jump past the end lands on 0 rather than a remainder: with 5 players,
        /// index 3 and delta 4 gives 7, which becomes 0. With no players, a delta of -1 from 0
        /// leaves the index at -1.
        /// </summary>
        void NextPlayer(int delta, Team OurTeam)
        {
            int PlayerCount = OurTeam.mPlayers.Count + OurTeam.mBench.Count;
            Game.MenuMan.PlayerSelectIndex += delta;
            if (Game.MenuMan.PlayerSelectIndex >= PlayerCount)
                Game.MenuMan.PlayerSelectIndex = 0;
            if (Game.MenuMan.PlayerSelectIndex < 0)
                Game.MenuMan.PlayerSelectIndex = PlayerCount - 1;
        }

        /// <summary>
        /// Same wrap rule as the Team overload, counted over the definition's PlayerInfo entries
        /// only.
        /// </summary>
        void NextPlayer(int delta, TeamDef OurTeam)
        {
            int PlayerCount = OurTeam.PlayerInfo.Count;
            Game.MenuMan.PlayerSelectIndex += delta;
            if (Game.MenuMan.PlayerSelectIndex >= PlayerCount)
                Game.MenuMan.PlayerSelectIndex = 0;
            if (Game.MenuMan.PlayerSelectIndex < 0)
                Game.MenuMan.PlayerSelectIndex = PlayerCount-1; 
        }

        /// <summary>
        /// Moves the active controller's team one formation forward (delta 1) or back (delta -1) in
        /// TacticsMan's list, wrapping at both ends, and calls FormationChanged after each switch.
        /// Any other delta, or a formation that is not in the list, leaves the team unchanged.
        /// </summary>
        void NextFormation(int delta)
        {
            Team OurTeam = Game.GameMan.HomeTeam;
            if (!Game.MenuMan.HomeController)
            {
                OurTeam = Game.GameMan.AwayTeam;
            }
            // The breaks matter: without them the loop would keep going, find the newly assigned
            // formation further along (at i+1, or at the last slot after wrapping back from 0) and
            // step again.
            for (int i = 0; i < Game.GameMan.TacticsMan.mFormations.Count; i++)
            {
                if (Game.GameMan.TacticsMan.mFormations[i] == OurTeam.mFormation)
                {
                    if (delta == -1)
                    {
                        if (i == 0)
                        {
                            OurTeam.mFormation = Game.GameMan.TacticsMan.mFormations[Game.GameMan.TacticsMan.mFormations.Count - 1];
                            OurTeam.FormationChanged();
                        }
                        else
                        {
                            OurTeam.mFormation = Game.GameMan.TacticsMan.mFormations[i - 1];
                            OurTeam.FormationChanged();
                        }
                        break;
                    }
                    if (delta == 1)
                    {
                        if (i == Game.GameMan.TacticsMan.mFormations.Count-1)
                        {
                            OurTeam.mFormation = Game.GameMan.TacticsMan.mFormations[0];
                            OurTeam.FormationChanged();
                        }
                        else
                        {
                            OurTeam.mFormation = Game.GameMan.TacticsMan.mFormations[i + 1];
                            OurTeam.FormationChanged();
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does the same one-step wrap for a TeamDef, which stores its formation by name. The name
        /// is resolved to a Formation, found by reference in the list, and the neighbour's mName is
        /// written back. No change hook is called here.
        /// </summary>
        void NextFormation(int delta,TeamDef Td)
        {
            Formation TeamFormation = Game.GameMan.TacticsMan.GetFormation(Td.FormationName);
            for (int i = 0; i < Game.GameMan.TacticsMan.mFormations.Count; i++)
            {
                if (Game.GameMan.TacticsMan.mFormations[i] == TeamFormation)
                {
                    if (delta == -1)
                    {
                        if (i == 0)
                        {
                            Td.FormationName = Game.GameMan.TacticsMan.mFormations[Game.GameMan.TacticsMan.mFormations.Count - 1].mName;
                        }
                        else
                        {
                            Td.FormationName = Game.GameMan.TacticsMan.mFormations[i - 1].mName;
                        }
                        break;
                    }
                    if (delta == 1)
                    {
                        if (i == Game.GameMan.TacticsMan.mFormations.Count - 1)
                        {
                            Td.FormationName = Game.GameMan.TacticsMan.mFormations[0].mName;
                        }
                        else
                        {
                            Td.FormationName = Game.GameMan.TacticsMan.mFormations[i + 1].mName;
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the formation screen each frame: down and up step to the next and previous
        /// formation with a sound, and A or Enter returns to the screen stored in
        /// mScreenToReturnTo.
        /// </summary>
        public void FormationUpdate()
        {
            DefaultUpdate();

            // Every pad slot in CurrentPadState is checked, so any connected controller can drive
            // the screen. A pad and the keyboard pressed in the same frame each apply their own
            // step.
            for (int j = 0; j < Game.CurrentPadState.Length; j++)
            {
                // The stick counts as a press only on the frame it crosses the 0.5 threshold,
                // which matches the button edge tests. A stick held past the threshold does not
                // repeat.
                if (Game.CurrentPadState[j].DPad.Down == ButtonState.Pressed && Game.LastPadState[j].DPad.Down != ButtonState.Pressed ||
                    Game.CurrentPadState[j].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[j].ThumbSticks.Left.Y > -0.5f)
                {
                    NextFormation(1);
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
                if (Game.CurrentPadState[j].DPad.Up == ButtonState.Pressed && Game.LastPadState[j].DPad.Up != ButtonState.Pressed ||
                    Game.CurrentPadState[j].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[j].ThumbSticks.Left.Y < 0.5f)
                {
                    NextFormation(-1);
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
                // Only the press edge of A changes screen. The nested check keeps a held A from
                // firing again once the next screen is showing.
                if (Game.CurrentPadState[j].Buttons.A == ButtonState.Pressed)
                {
                    if (Game.LastPadState[j].Buttons.A != ButtonState.Pressed)
                    {
                        Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
                    }
                }
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Down))
            {
                NextFormation(1);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Up))
            {
                NextFormation(-1);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Enter))
            {
                Game.MenuMan.ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);
            }
        }

        /// <summary>
        /// Draws the home team's roster editor: prompt lines for the add and delete buttons, a
        /// scrolling window of up to 16 player names with star ratings, a highlight bar behind the
        /// selected row, and a scroll bar when there are more than 16 players. The flag argument is
        /// not read.
        /// </summary>
        public void PlayerSelectRender(bool ignored)
        {
            DefaultRender(false);
            Color NormalColour = new Color(81, 78, 50);
            Color LineColour = new Color(181, 178, 150);
            Color HightLightColour = Color.Wheat;
            Color ScrollBarColor = new Color(181, 178, 150, 150);
            Color CurrentColour;

            CurrentColour = new Color();

            Vector2 CurrentPointer = new Vector2(GetRenderWidth() * 0.5f - 300, 200);
            Vector2 zero = new Vector2(0, 0);
            Game.MenuMan.FontSpriteBatch.Begin();

            float StarWidth = 20;
            // Stars start 170 pixels right of centre and are 20 pixels wide, so five of them end
            // 270 right of centre. The scroll bar is placed just past that point.
            float StarX = (GetRenderWidth() * 0.5f + 170);
            Rectangle StarRect = new Rectangle();
            StarRect.Width = StarRect.Height = (int)StarWidth;
            Rectangle HighlightRect = new Rectangle();
            HighlightRect.Width = 620;
            HighlightRect.Height = Game.MenuMan.DirtyEgo.LineSpacing;
            // The highlight bar starts 25 pixels left of the names and is 620 wide, so it spans
            // both the name and the stars. The selected row keeps NormalColour text and only gains
            // this bar behind it.
            HighlightRect.X = (int)(CurrentPointer.X - 25);
            Color CrossButnColor = new Color(121, 118, 75);

            // The two button prompts sit above the list. The list itself starts two line spacings
            // lower, so the prompts do not overlap the first row.
            Vector2 AddPointer = CurrentPointer;
            AddPointer.Y -= 20;
            CurrentPointer.Y += Game.MenuMan.DirtyEgo.LineSpacing * 2;

            AddPointer.X = GetRenderWidth() * 0.5f - 200;

            Rectangle Button = new Rectangle();
            Button.X = (int)AddPointer.X;
            Button.Y = (int)AddPointer.Y;
            Button.Height = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.4f);
            Button.Width = (int)(Game.MenuMan.DirtyEgo.LineSpacing * 1.4f);
            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mXButtonTex, Button, Color.White);

            AddPointer.X += (Button.Width + 15);

            Vector2 LineStringSize = Game.MenuMan.DirtyEgo.MeasureString("Add player");

            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Add player", AddPointer, NormalColour, 0, zero, 1.2f, SpriteEffects.None, 0);


            AddPointer.X = GetRenderWidth() * 0.5f - 200;
            AddPointer.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.2f;
            Button.Y = (int)AddPointer.Y;
            Button.X = (int)AddPointer.X;
            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mYButtonTex, Button, Color.White);
            LineStringSize = Game.MenuMan.DirtyEgo.MeasureString("Delete Player");
            AddPointer.X += (10 + Button.Width);
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Delete Player", AddPointer, NormalColour, 0, zero, 1.2f, SpriteEffects.None, 0);

            // Only HomeTeam's definition is listed and edited, whatever the controller.
            int players = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count;
            int selectednumber = Game.MenuMan.PlayerSelectIndex;

            int scrolltopnum = 0; //the player number at the top of the list

            // The window keeps the selected row visible by putting it on the bottom row once it
            // passes the first 16. For example, selected index 20 gives a top of 20 - 16 + 1 = 5,
            // so rows 5 to 20 are shown.
            int renderplayers = 16;
            if (selectednumber >= renderplayers)
                scrolltopnum = (selectednumber - renderplayers)+1;

            int rendered = 0;
            

            if (players > renderplayers)
            {
                Rectangle scrollrect = new Rectangle();

                scrollrect.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                scrollrect.Height = Game.MenuMan.DirtyEgo.LineSpacing * renderplayers;
                scrollrect.X = (int)(StarX + (StarWidth * 5) + 16);
                scrollrect.Y = (int)CurrentPointer.Y;

                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, scrollrect, ScrollBarColor);

                scrollrect.Width = (int)(scrollrect.Width * 0.8f);
                // The thumb height is the track height times the visible share: with 32 players
                // the thumb is half the track. Its offset is the top row's share of the track, so
                // a top of 8 out of 32 moves it a quarter of the way down.
                scrollrect.Height = (int)(((float)scrollrect.Height * (float)(renderplayers)) / (float)(players));
                // The thumb is 80% of the track width, and this shift of one eighth of its own
                // width roughly centres it in the track.
                scrollrect.X += scrollrect.Width / 8;
                float ScrollFraction = (float)scrolltopnum / (float)(players);
                scrollrect.Y += (int)(ScrollFraction * (Game.MenuMan.DirtyEgo.LineSpacing * renderplayers));

                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, scrollrect, HightLightColour);
            }
            

            // Rows before the window are skipped by counting scrolltopnum down to 0. After that,
            // rows are drawn until 16 have been rendered, and any rows past the window are passed
            // over.
            for (int i = 0; i < Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count; i++)
            {
                if (scrolltopnum > 0)
                    scrolltopnum--;
                else if (rendered < renderplayers)
                {
                    ++rendered;
                    CurrentColour = NormalColour;

                    if (i == Game.MenuMan.PlayerSelectIndex)
                    {
                        HighlightRect.Y = (int)CurrentPointer.Y;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.Highlight, HighlightRect, HightLightColour);

                    }

                    StarRect.Y = (int)CurrentPointer.Y;
                    // GetSafeString filters the name against the DirtyEgo font before drawing, and
                    // the name is drawn at scale 1 while the prompts use 1.2.
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[i].mName), CurrentPointer, CurrentColour, 0, zero, 1f, SpriteEffects.None, 0);
                    Rectangle StarLoc = new Rectangle();
                    StarLoc.Y = (int)CurrentPointer.Y;
                    StarLoc.Width = StarLoc.Height = (int)StarWidth;
                    // Each rating shows as five stars. Whole points draw filled stars; the star
                    // holding the fractional part draws an empty star with a filled star on top,
                    // whose alpha is the fraction times 255. For example, 3.5 gives three filled
                    // stars, a fourth filled at alpha 127, and a fifth empty.
                    for (int j = 0; j < 5; j++)
                    {
                        StarLoc.X = (int)(StarX + (j * StarWidth));
                        if ((int)Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[i].mStarRating > j)
                        {
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarLoc, CurrentColour);
                        }
                        else
                        {
                            float Fractional = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[i].mStarRating - j;
                            if (Fractional > 0.0f)
                            {
                                Color TempColour = new Color(81, 78, 50, (int)(Fractional * 255));
                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarLoc, CurrentColour);
                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarLoc, TempColour);
                            }
                            else
                            {
                                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarLoc, CurrentColour);
                            }
                        }
                    }
                

                    CurrentPointer.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                }
            }
            Game.MenuMan.FontSpriteBatch.End(); 
        }

        /// <summary>
        /// Runs the roster editor each frame: up and down move the cursor with wrap and a sound, X
        /// or S adds a player, and Y or P deletes the selected player. All edits apply to
        /// HomeTeam's TeamDefinition.PlayerInfo.
        /// </summary>
        public void PlayerSelectUpdate()
        {
            // No input is handled while the platform Guide overlay is showing, not even
            // DefaultUpdate, so presses made in the overlay do not reach the menu.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                return;

            DefaultUpdate();

            for (int j = 0; j < Game.CurrentPadState.Length; j++)
            {
                if (Game.CurrentPadState[j].DPad.Down == ButtonState.Pressed && Game.LastPadState[j].DPad.Down != ButtonState.Pressed ||
                    Game.CurrentPadState[j].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[j].ThumbSticks.Left.Y > -0.5f)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                    // Down wraps from the last player to 0. Up wraps from 0 to the last player,
                    // and Math.Max keeps that at 0 when the list is empty.
                    Game.MenuMan.PlayerSelectIndex++;
                    if (Game.MenuMan.PlayerSelectIndex >= Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count)
                        Game.MenuMan.PlayerSelectIndex = 0;
                }
                if (Game.CurrentPadState[j].DPad.Up == ButtonState.Pressed && Game.LastPadState[j].DPad.Up != ButtonState.Pressed ||
                    Game.CurrentPadState[j].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[j].ThumbSticks.Left.Y < 0.5f)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                    Game.MenuMan.PlayerSelectIndex--;
                    if (Game.MenuMan.PlayerSelectIndex < 0)
                        Game.MenuMan.PlayerSelectIndex = Math.Max(0, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count - 1);
                }
                // With the XBox controller,we can do this:
                if (Game.CurrentPadState[j].Buttons.X == ButtonState.Pressed)
                {
                    if (Game.LastPadState[j].Buttons.X != ButtonState.Pressed)
                    {
						// X appends a new player at the end of the list. It passes Count+1, the
						// team definition's StarRating and the formation found by the team's
						// formation name, and the cursor does not move.
						Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Add(new sPlayerInfo (Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count+1,Game.GameMan.HomeTeam.TeamDefinition.StarRating,Game.GameMan.TacticsMan.GetFormation(Game.GameMan.HomeTeam.TeamDefinition.FormationName)));
                    }

                }
                if (Game.CurrentPadState[j].Buttons.Y == ButtonState.Pressed)
                {
                    if (Game.LastPadState[j].Buttons.Y != ButtonState.Pressed)
                    {
                        // Y removes the player at the cursor, then moves the cursor up one row,
                        // held at 0. Deleting row 0 therefore leaves the cursor on the player who
                        // moved up into row 0.
                        if (Game.MenuMan.PlayerSelectIndex <= Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count-1)
                        {
                            Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Remove(Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex]);
                            Game.MenuMan.PlayerSelectIndex -= 1;
                            if (Game.MenuMan.PlayerSelectIndex < 0)
                            {
                                Game.MenuMan.PlayerSelectIndex = 0;
                            }
                        }
                    }
                }
            }
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Down))
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                Game.MenuMan.PlayerSelectIndex++;
                if (Game.MenuMan.PlayerSelectIndex >= Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count)
                    Game.MenuMan.PlayerSelectIndex = 0;
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Up))
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                Game.MenuMan.PlayerSelectIndex--;
                if (Game.MenuMan.PlayerSelectIndex < 0)
                    Game.MenuMan.PlayerSelectIndex = Math.Max(0, Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count - 1);
            }
            
            //Key to add a new player
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.S) && !Game.LastKeyboardState.IsKeyDown(Keys.S))
            {
				// S inserts the new player at the cursor rather than at the end, passing the
				// cursor index plus 1 as its first argument. Players from the cursor onward move
				// down a row, and the cursor now rests on the new player.
				Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Insert(Game.MenuMan.PlayerSelectIndex,new sPlayerInfo (Game.MenuMan.PlayerSelectIndex+1,Game.GameMan.HomeTeam.TeamDefinition.StarRating,Game.GameMan.TacticsMan.GetFormation(Game.GameMan.HomeTeam.TeamDefinition.FormationName)));
            }
            
            //Key to remove a player
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.P) && !Game.LastKeyboardState.IsKeyDown(Keys.P) &&
                Game.MenuMan.PlayerSelectIndex >= 0 && Game.MenuMan.PlayerSelectIndex < Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count)
            {
                    Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Remove(Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex]);
                    Game.MenuMan.PlayerSelectIndex -= 1;
                    if (Game.MenuMan.PlayerSelectIndex < 0)
                    {
                        Game.MenuMan.PlayerSelectIndex = 0;
                    }
            }
        }

        /// <summary>
        /// Draws a five-star rating with its left edge at Loc, using the same filled, partial and
        /// empty rules as the roster rows, always in the dark text colour. It calls no Begin or
        /// End, so FontSpriteBatch must already be begun by the caller.
        /// </summary>
        void RenderStars(Vector2 Loc, float starrating, float StarWidth)
        {
            Rectangle StarLoc = new Rectangle();
            StarLoc.Y = (int)Loc.Y;
            // Loc.X is cut to a whole pixel before the star offsets are added, so every star's X
            // is a whole number plus a multiple of StarWidth.
            float X = (int)Loc.X;
            StarLoc.Width = StarLoc.Height = (int)StarWidth;
            Color CurrentColour = new Color(81, 78, 50);
            for (int j = 0; j < 5; j++)
            {
                StarLoc.X = (int)(X + (j * StarWidth));

                if ((int)starrating > j)
                {
                    Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarLoc, CurrentColour);
                }
                else
                {
                    // For the star at index j, the fraction is the rating minus j. For example, a
                    // rating of 2.25 gives 0.25 at j = 2, which becomes alpha 63, and a negative
                    // or zero fraction draws a plain empty star.
                    float Fractional = starrating - j;
                    if (Fractional > 0.0f)
                    {
                        Color TempColour = new Color(81, 78, 50, (int)(Fractional * 255));
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarLoc, CurrentColour);
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mFilledStarTex, StarLoc, TempColour);
                    }
                    else
                    {
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mEmptyStarTex, StarLoc, CurrentColour);
                    }
                }
            }
        }
        
    }
}
