/*
 * Holds the data each menu screen carries and its default per-frame input handling. A screen has
 * items, a title, a justification, background settings, replaceable update and render delegates,
 * and an optional screen that Back returns to. While a match plays, the current screen is hidden
 * and DefaultUpdate reads only pause and full-time input. Otherwise, pad and keyboard input moves
 * the selection, fires the selected item, scrolls the shared ScrollPos that the list renderers
 * read, and either goes back or resumes play. Leaving a finished local match goes through
 * ReturnToFE, which records results, updates league standings, picks the next screen and, in trial
 * mode, raises a buy dialog.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;

namespace Fitba
{
    public partial class MenuScreen // screen for menu
    {
        #region Fields

        /// <summary>
        /// Items are kept in display order. Selection lives in each item's IsSelected flag, and
        /// returning to a screen selects item 0.
        /// </summary>
        public List<MenuItem> Items = new List<MenuItem>();

        /// <summary>
        /// Alignment that ChoiceScreenRender applies to the title and items.
        /// </summary>
        public MenuScreen.Justification mJust;
        public string Title;
        /// <summary>
        /// While a match plays, the current screen is hidden. DefaultUpdate pauses by clearing this
        /// flag and resumes by setting it on the in-game menu.
        /// </summary>
        public bool IsHidden;
        public Color mBackGroundColour;
        public Texture2D mBackTex;
        public Vector2 mFrameScale = new Vector2(1.0f, 1.0f);
        public Vector2 mFrameOffset = new Vector2(0.0f, 0.0f);
        public Vector2 mTextOffset = new Vector2(0.0f, 0.0f);
        /// <summary>
        /// Per-frame hooks that the constructor sets to DefaultUpdate and DefaultRender. Methods of
        /// the same shape, such as the renderers in MenuScreen.Cup.cs, can be assigned instead.
        /// </summary>
        public MenuScreen.UpdateScreenFunc mUpdateFunc;
        public MenuScreen.RenderScreenFunc mRenderFunc;
        public bool ClearScreen = true;
        /// <summary>
        /// Target of Back, B or Escape. When it is null, going back only resumes play from the
        /// in-game menu and does nothing elsewhere.
        /// </summary>
        public MenuScreen mScreenToReturnTo;

        /// <summary>
        /// BuyIdea to BuyIdea6 are added in this order to the trial-mode dialog that ReturnToFE
        /// raises.
        /// </summary>
        private String BuyIdea = "Why not unlock the full game?";
        private String BuyIdea2 = "Unlocking the full game allows you to ";
        private String BuyIdea3 = "play without time limits, play online";
        private String BuyIdea4 = "and create your own custom teams.";
        private String BuyIdea5 = "...and it's as cheap as chips...";
        private String BuyIdea6 = "";

        /// <summary>
        /// Hint texts, where each inner array is one hint split into lines.
        /// </summary>
        private String[][] HintMenuStrings =
        {
            new String[]
            {"Got a problem?",
            "E-mail support@samplestudio.example"},
            new String[]
            {"Tell us what you think.",
            "E-mail feedback@samplestudio.example"},
            new String[]
            {"Sign up on our mailing list at",
             "samplestudio.example to find out",
             "all the latest."},
            new String[]
            {"How much control your player has of the ball",
              "is shown by his highlight - if it's",
              "solid he'll be able to turn with the ball,",
              "if it's just an outline he will most likely lose control."},
            new String[]
            {"Hold a direction on the kick stick as you run up",
             "to the ball to kick the ball first time in that direction."},
             new String[]
            {"Pull back on the kick stick to loft the ball,",
             "or left/right to bend the ball."}
        };

        /// <summary>
        /// Lines of the credits text.
        /// </summary>
        private String[][] CreditMenuStrings =
        {
            new String[]{
                 "Fitba is a game by",
                 "Alex \"Ace\" Morgan",
                 "",
                 "Thanks to:",
                 "My family without whom this game",
                 "would not have been possible.",
			     "Tom, Ben & all the lads at Sample Works, Sam D, Ned E,",
                 " Kim, Pip, Max, Lee J, Nightowl, Carl, Dot, Frank B",
                 "and everybody else who has played the game and given ",
                 "support, feedback, encouragement and\\or sustenance.",
                 "Microsoft for XNA and allowing access to the 360.",
                 "Blender for the awesome, free modeller.",
                 "Gimp for the image editing.",
                 "All the creators who took the time to peer review the game.",
                 "",
                 "Fonts used:",
                 "Dirty Ego - Font Designer One",
                 "Mom's Typewriter - Font Designer Two",
                 "Street Cred - Font Designer Three",
                 "Typo Negative - Font Designer Four",
                 "",
                 "Fitba is Copyright (C) 2009 Sample Studio"},
            };

        /// <summary>
        /// Shown by CupResultsRender when the player wins the final.
        /// </summary>
        private String[] DemoCompoStrings =
        {
            "Congratulations on winning the Cup!",
            ""
        };

        /// <summary>
        /// Shown by CupResultsRender when the player loses, except on the league results screen.
        /// </summary>
        private String[] DemoCompInfoStrings =
        {
            "Unlucky! You're out."
        };

        object GuideCallbackObject = new object();

        float InfoScrollSpeed = 280.0f;
        float FadeSpeed = 0.01f;
        #endregion

        /// <summary>
        /// A new screen starts visible, with a white background colour and the default update and
        /// render hooks. ReturnScreen may be null.
        /// </summary>
        public MenuScreen(String sTitle, Texture2D BackTex, Justification Just, MenuScreen ReturnScreen)
        {
            mJust = Just;
            Title = sTitle;
            IsHidden = false;
            mBackGroundColour = Color.White;
            mBackTex = BackTex;
            mScreenToReturnTo = ReturnScreen;
            mUpdateFunc = new UpdateScreenFunc(DefaultUpdate);
            mRenderFunc = new RenderScreenFunc(DefaultRender);
        }

        private float GetRenderWidth()
        {
            // Screens take their sizes from the menu manager, so all of them lay out to the same
            // render area.
            return Game.MenuMan.GetRenderWidth();
        }

        private float GetRenderHeight()
        {
            return Game.MenuMan.GetRenderHeight();
        }

        /// <summary>
        /// Leaves a finished local match. It ends the game, makes the current screen visible again,
        /// fills in the round's results for the game type, and moves to the matching screen.
        /// </summary>
        private void ReturnToFE()
        {
            Game.MenuMan.CurrentScreen.IsHidden = false;
            Game.GameMan.EndGame();
            // Friendly matches record nothing and go back to team selection.
            if (Game.GameMan.GameType == GameManager.eGameTypes.Friendly)
            {
                Game.MenuMan.ChangeToScreen(Game.MenuMan.TeamSelect);
            }
            else
            {
                if (Game.GameMan.GameType == GameManager.eGameTypes.LeagueGame)
                {
                    // Result 0 is the match just played, and every other fixture of the week gets
                    // a generated result.
                    Game.MenuMan.CompResults[0].FillFromGame();
                    for (int j = 1; j < Game.MenuMan.CompResults.Count; j++)
                    {
                        Game.MenuMan.CompResults[j].GenRandResult(Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[j].HomeTeamIndex],
                                                                  Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[j].AwayTeamIndex],
                                                                  false);
                    }
                    // update league standings list

                    for (int k = 0; k < Game.MenuMan.CompResults.Count; k++)
                    {
                        // Each result adds goals to its teams' home or away columns in
                        // LeagueStandings, indexed by team index, and then one win, loss or draw.
                        // Equal scores count as a draw for both teams.
                        Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].HomeTeamIndex].HomeGoalsFor += Game.MenuMan.CompResults[k].HomeScore;
                        Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].HomeTeamIndex].HomeGoalsAgainst += Game.MenuMan.CompResults[k].AwayScore;
                        Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].AwayTeamIndex].AwayGoalsFor += Game.MenuMan.CompResults[k].AwayScore;
                        Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].AwayTeamIndex].AwayGoalsAgainst += Game.MenuMan.CompResults[k].HomeScore;
                        if (Game.MenuMan.CompResults[k].HomeScore > Game.MenuMan.CompResults[k].AwayScore)
                        {
                            Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].HomeTeamIndex].HomeWins++;
                            Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].AwayTeamIndex].AwayLosses++;
                        }
                        else
                        {
                            if (Game.MenuMan.CompResults[k].HomeScore < Game.MenuMan.CompResults[k].AwayScore)
                            {
                                Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].HomeTeamIndex].HomeLosses++;
                                Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].AwayTeamIndex].AwayWins++;
                            }
                            else
                            {
                                Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].HomeTeamIndex].HomeDraws++;
                                Game.MenuMan.LeagueStandings[Game.MenuMan.CompResults[k].AwayTeamIndex].AwayDraws++;
                            }
                        }
                    }

                    // CurrLeagueStandings is rebuilt from the first TeamsInComp.Count standings
                    // and sorted with LeagueStandingComparer, so the table order is worked out
                    // again every week.
                    Game.MenuMan.CurrLeagueStandings.Clear();
                    for (int l = 0; l < Game.MenuMan.TeamsInComp.Count; l++)
                    {
                        Game.MenuMan.CurrLeagueStandings.Add(Game.MenuMan.LeagueStandings[l]);
                    }

                    Game.MenuMan.CurrLeagueStandings.Sort(new Fitba.MenuScreen.LeagueStandingComparer());
                    
                    // The week number advances only after the results are applied, so the choice
                    // screen then shows the next week.
                    Game.MenuMan.CurrLeagueCompInfo.WeekNo++;
                    Game.MenuMan.ChangeToScreen(Game.MenuMan.LeagueResultsScreen);
                }
                else
                {
                    // Result 0 comes from the game. The loop starts at i = 2 so that result 0 is
                    // not overwritten, and it pairs slots (2,3), (4,5) and so on into result i/2.
                    // With 8 teams it generates results 1 to 3; with 7 it stops after i = 4, and
                    // slot 6 gets no result.
                    Game.MenuMan.CompResults[0].FillFromGame();
                    for (int i = 2; i < Game.MenuMan.TeamsInComp.Count - 1; i += 2)
                    {
                        Game.MenuMan.CompResults[i / 2].GenRandResult(Game.MenuMan.TeamsInComp[i],
                                                                      Game.MenuMan.TeamsInComp[i+1],
                                                                      true);
                    }
                    Game.MenuMan.ChangeToScreen(Game.MenuMan.CupResultsScreen);
                }
            }

            // In trial mode, for every game type, a buy dialog is activated after the screen
            // change above, and ScreenToProgressTo is set to DummyBuyScreen.
            if (Guide.IsTrialMode)
            {
                Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
                Game.MenuMan.mHideDialog = false;

                Game.MenuMan.mDialogText.Clear();
                Game.MenuMan.mDialogContinueString = " Buy full game";

                Game.MenuMan.mDialogText.Add(BuyIdea);
                Game.MenuMan.mDialogText.Add(BuyIdea2);
                Game.MenuMan.mDialogText.Add(BuyIdea3);
                Game.MenuMan.mDialogText.Add(BuyIdea4);
                Game.MenuMan.mDialogText.Add(BuyIdea5);
                Game.MenuMan.mDialogText.Add(BuyIdea6);

                Game.MenuMan.ScreenToProgressTo = Game.MenuMan.DummyBuyScreen;
            }
        }

        #region Update Methods
        /// <summary>
        /// Handles one frame of input for a screen. Presses are detected as edges, meaning down now
        /// and up in the last saved state, so a held button fires only once. Scrolling instead
        /// reads the held state every frame.
        /// </summary>
        public void DefaultUpdate()
        {
            // Time spent on this screen, in milliseconds.
            Game.MenuMan.mScreenTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;

            #region Pause Menus
            // if pausing a game
            if (Game.MenuMan.CurrentScreen.IsHidden)
            {
                // A hidden current screen means a match is on screen, so every pad is checked for
                // a fresh Start press that pauses.
                for (int i = 0; i < Game.CurrentPadState.Length; i++)
                {
                    #region Pause
                    if (Game.CurrentPadState[i].Buttons.Start == ButtonState.Pressed &&
                        Game.LastPadState[i].Buttons.Start != ButtonState.Pressed)
                    {
                        // mLastMenuController remembers which pad opened the pause menu.
                        Game.MenuMan.mLastMenuController = (PlayerIndex)i;
                        if (Game.GameMan.NetworkGame)
                        {
                            // check if we are this controller
                            foreach (LocalNetworkGamer LocalGamer in Game.GameMan.GameNet.NetSession.LocalGamers)
                            {
                                // check for my tag
                                if ((int)LocalGamer.SignedInGamer.PlayerIndex == i)
                                {
                                    // ok, this is the player that paused so we will set the home/away controller
                                    // based on their team selection
                                    int NetIndex = 0;
                                    // In a network game, the team entry is found by the position
                                    // in AllGamers of the gamer whose gamertag matches the local
                                    // gamer on this pad, not by the pad index.
                                    foreach (NetworkGamer netgamer in Game.GameMan.GameNet.NetSession.AllGamers)
                                    {
                                        if (netgamer.Gamertag == LocalGamer.Gamertag)
                                        {
                                            // HomeController is true when the pausing controller's
                                            // ControllerTeamArray entry is team 0.
                                            if (Game.GameMan.ControllerTeamArray[NetIndex] == 0)
                                            {
                                                Game.MenuMan.HomeController = true;
                                            }
                                            else
                                            {
                                                Game.MenuMan.HomeController = false;
                                            }
                                        }
                                        NetIndex++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Game.GameMan.ControllerTeamArray[i] == 0)
                            {
                                Game.MenuMan.HomeController = true;
                            }
                            else
                            {
                                Game.MenuMan.HomeController = false;
                            }
                        }
                        // Showing the current screen pauses the match, and rumble is stopped so it
                        // does not continue in the menu.
                        Game.MenuMan.CurrentScreen.IsHidden = false;
                        Game.GameMan.StopRumble();
                    }
                    #endregion
                    
                }

                // Escape pauses from the keyboard, and KeyboardTeamSelected decides home or away.
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) &&
                    !Game.LastKeyboardState.IsKeyDown(Keys.Escape))
                {
                    if (Game.GameMan.KeyboardTeamSelected == 0)
                    {
                        Game.MenuMan.HomeController = true;
                    }
                    else
                    {
                        Game.MenuMan.HomeController = false;
                    }
                    Game.MenuMan.CurrentScreen.IsHidden = false;
                    Game.GameMan.StopRumble();
                }

                if (Game.GameMan.GameActive)
                {
                    // At full time, a fresh A or Enter press leaves the match.
                    if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
                    {
                        for (int i = 0; i < Game.CurrentPadState.Length; i++)
                        {
                            if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed &&
                               Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                            {
                                if (Game.GameMan.NetworkGame)
                                {
                                    // only server can finish network game
                                    if (Game.GameMan.GameNet.IAmServer)
                                    {
                                        // In a network game only the server acts on the press,
                                        // sending everyone back to the lobby.
                                        Game.MenuMan.ReturnToLobby();
                                    }
                                }
                                else
                                {
                                    // normal game
                                    ReturnToFE();
                                    // The update returns at once, because ReturnToFE has already
                                    // changed screens and the rest of this update must not act on
                                    // the new state.
                                    return;
                                }
                            }
                        }

                        if (Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) &&
                            !Game.LastKeyboardState.IsKeyDown(Keys.Enter))
                        {
                            if (Game.GameMan.NetworkGame)
                            {
                                // only server can finish network game
                                if (Game.GameMan.GameNet.IAmServer)
                                {
                                    Game.MenuMan.ReturnToLobby();
                                }
                            }
                            else
                            {
                                ReturnToFE();
                                return;
                            }
                        }
                    }
                }
            }
            #endregion

            // While the system Guide overlay is showing, no menu input is read. A running match is
            // paused first, with ControllerTeamArray[0] deciding home or away.
            if (Guide.IsVisible)
            {
                if (Game.MenuMan.CurrentScreen.IsHidden)
                {
                    // get the team of the contoller that paused
                    if (Game.GameMan.ControllerTeamArray[0] == 0)
                    {
                        Game.MenuMan.HomeController = true;
                    }
                    else
                    {
                        Game.MenuMan.HomeController = false;
                    }
                    Game.MenuMan.CurrentScreen.IsHidden = false;
                    Game.GameMan.StopRumble();
                }
                return;
            }

            // A hidden screen takes no menu input.
            if (IsHidden)
            {
                return;
            }
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                // A fresh A press calls SelectedFunction on every selected item and records the
                // pad as the menu controller.
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed &&
                    Game.LastPadState[i].Buttons.A != ButtonState.Pressed)
                {
                    Game.MenuMan.mLastMenuController = (PlayerIndex)i;
                    foreach (MenuItem item in this.Items)
                    {
                        if (item.IsSelected)
                        {
                            item.SelectedFunction();
                        }
                    }
                }

                #region Back Controller Code
                // allow backing out via the main controller only if the screen has an
                // associated return screen
                if (Game.CurrentPadState[i].Buttons.B == ButtonState.Pressed)
                {
                    // With a return screen, B keeps the old screen for the transition render and
                    // restarts the timer at full length. It then clears the selection and opens
                    // the return screen with its first item selected.
                    if (Game.LastPadState[i].Buttons.B != ButtonState.Pressed)
                    {
                        Game.MenuMan.mLastMenuController = (PlayerIndex)i;
                        if (Game.MenuMan.CurrentScreen.mScreenToReturnTo != null)
                        {
                            Game.MenuMan.LastScreenForRender = Game.MenuMan.CurrentScreen;
                            Game.MenuMan.TransitionTimer = Game.MenuMan.mFullTransitionTime;
                            foreach (MenuItem item in Game.MenuMan.CurrentScreen.Items)
                            {
                                item.IsSelected = false;
                            }

                            Game.MenuMan.CurrentScreen = Game.MenuMan.CurrentScreen.mScreenToReturnTo;
                            if ((Game.MenuMan.CurrentScreen.Items != null) &&
                                (Game.MenuMan.CurrentScreen.Items.Count > 0))
                            {
                                Game.MenuMan.CurrentScreen.Items[0].IsSelected = true;
                            }
                            if (Game.AudioEnabled)
                            {
                                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuBack");
                                Game.MenuMan.MenuSoundCue.Play();
                            }
                        }
                        else
                        {
                            // unpause if this is the pause menu
                            if (Game.MenuMan.CurrentScreen == Game.MenuMan.InGameMenu)
                            {
                                // Without a return screen, B on the in-game menu hides it, which
                                // resumes the match.
                                Game.MenuMan.CurrentScreen.IsHidden = true;
                            }
                        }
                    }
                }
                #endregion

                #region Scroll Text Controller Code

                // scroll info down
                if (Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed &&
                    Game.LastPadState[i].DPad.Down != ButtonState.Pressed ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f &&
                     Game.LastPadState[i].ThumbSticks.Left.Y > -0.5f))
                {
                    // A fresh down press moves the selection one step; this is the D-pad or the
                    // stick crossing -0.5 since the last frame.
                    Game.MenuMan.MoveSelection(1);
                    if (Game.AudioEnabled)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                    }
                }

                // Holding down adds the elapsed seconds to ScrollPos every frame, and the list
                // renderers turn that into 6 rows per second.
                if (Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed ||
                   (Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f))
                {
                    Game.MenuMan.ScrollPos += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                }

                // scroll info up
                if (Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed &&
                     Game.LastPadState[i].DPad.Up != ButtonState.Pressed ||
                     (Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f &&
                     Game.LastPadState[i].ThumbSticks.Left.Y < 0.5f))
                {
                    // A fresh up press, on the D-pad or the stick crossing 0.5, moves the
                    // selection back one step.
                    Game.MenuMan.MoveSelection(-1);
                    if (Game.AudioEnabled)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                    }
                }
                if (Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed ||
                    (Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f))
                {
                    // Holding up lowers ScrollPos, and the renderers floor it at 0.
                    Game.MenuMan.ScrollPos -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                }
            }
                #endregion

            foreach (MenuItem item in this.Items)
            {
                // The UpdateFunction of each selected item runs every frame; items without one are
                // skipped.
                if (item.IsSelected && item.UpdateFunction != null)
                {
                    item.UpdateFunction();
                }
            }

            #region select keyboard code
            // Enter works like A on the pads.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Enter))
            {
                foreach (MenuItem item in this.Items)
                {
                    if (item.IsSelected)
                    {
                        item.SelectedFunction();
                    }
                }
            }
            #endregion

            #region back keyboard code
            // only return on keydown
            if ((Game.CurrentKeyboardState.IsKeyDown(Keys.Back) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Back)) ||
                (Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Escape)))
            {
                // Back or Escape follows the same rules as B above.
                if (Game.MenuMan.CurrentScreen.mScreenToReturnTo != null)
                {
                    Game.MenuMan.LastScreenForRender = Game.MenuMan.CurrentScreen;
                    Game.MenuMan.TransitionTimer = Game.MenuMan.mFullTransitionTime;
                    foreach (MenuItem item in Game.MenuMan.CurrentScreen.Items)
                    {
                        item.IsSelected = false;
                    }

                    Game.MenuMan.CurrentScreen = Game.MenuMan.CurrentScreen.mScreenToReturnTo;
                    if ((Game.MenuMan.CurrentScreen.Items != null) &&
                        (Game.MenuMan.CurrentScreen.Items.Count > 0))
                    {
                        Game.MenuMan.CurrentScreen.Items[0].IsSelected = true;
                    }
                    if (Game.AudioEnabled)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuBack");
                        Game.MenuMan.MenuSoundCue.Play();
                    }
                }
                else
                {
                    // unpause if this is the pause menu
                    if (Game.MenuMan.CurrentScreen == Game.MenuMan.InGameMenu)
                    {
                        Game.MenuMan.CurrentScreen.IsHidden = true;
                    }
                }
            }
            #endregion

            #region keyboard scrolling text controls

            // scroll down
            if ((Game.CurrentKeyboardState.IsKeyDown(Keys.Down) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Down)) ||
                (Game.CurrentKeyboardState.IsKeyDown(Keys.S) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.S)))
            {
                // A fresh Down or S press moves the selection the way the D-pad does.
                Game.MenuMan.MoveSelection(1);
                if (Game.AudioEnabled)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
            }

            // Holding Down or S scrolls the way holding down on a pad does.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) ||
                Game.CurrentKeyboardState.IsKeyDown(Keys.S))
            {
                Game.MenuMan.ScrollPos += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }

            // scroll up
            if ((Game.CurrentKeyboardState.IsKeyDown(Keys.Up) &&
                 !Game.LastKeyboardState.IsKeyDown(Keys.Up)) ||
                 (Game.CurrentKeyboardState.IsKeyDown(Keys.W) &&
                 !Game.LastKeyboardState.IsKeyDown(Keys.W)))
            {
                Game.MenuMan.MoveSelection(-1);
                if (Game.AudioEnabled)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }
            }

            // Holding Up or W scrolls back.
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) ||
                Game.CurrentKeyboardState.IsKeyDown(Keys.W))
            {
                Game.MenuMan.ScrollPos -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }

            // special one-off case to unpause
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Escape) &&
                !Game.LastKeyboardState.IsKeyDown(Keys.Escape))
            {
                // On a fresh Escape press, a current screen that is hidden at this point is made
                // visible and rumble is stopped, as in the pause branch.
                if (Game.MenuMan.CurrentScreen.IsHidden)
                {
                    Game.MenuMan.CurrentScreen.IsHidden = false;
                    Game.GameMan.StopRumble();
                }
            }
            #endregion
        }
        #endregion
    }
}
