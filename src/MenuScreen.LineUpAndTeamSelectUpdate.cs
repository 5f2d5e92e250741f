/*
 * Handles per-frame menu input for two screens: editing the home team's line-up, and choosing
 * sides, teams, divisions and kits before a match. LineUpUpdate edits the PlayerInfo list and
 * formation of the home team definition in place. It keeps a pending swap in
 * MenuMan.PlayerToBeSubbedIndex between frames. TeamSelectUpdate keeps each controller's side
 * choice (-1 none, 0 home, 1 away) in ControllerTeamArray and the keyboard's choice in
 * KeyboardTeamSelected. In a network game it sends every changed choice or team through GameNet,
 * and copies the host's choice between the keyboard value and the array both before and after the
 * pad loop. Every action compares this frame's input state with last frame's, so a held key or
 * button fires only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Fitba
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Runs each frame while the line-up screen is shown. Nothing is read while the system
        /// Guide is open, and in that case DefaultUpdate is skipped too, unlike TeamSelectUpdate,
        /// which calls DefaultUpdate before its own early return.
        /// </summary>
        public void LineUpUpdate()
        {
            if (Guide.IsVisible)
                return;

            // Shared menu handling runs before the line-up keys are read, so both see the same
            // input states for this frame.
            this.DefaultUpdate();

            // Holds the home team's definition, so swaps, formation changes and restores below
            // change that definition directly and not a copy.
            TeamDef CurrentTeamDef = Game.GameMan.HomeTeam.TeamDefinition;

            // Enter picks players to swap as A does (X and Y keys as the X and Y buttons); the keyboard is taken once, with the first pad
            bool EnterPressed = Game.CurrentKeyboardState.IsKeyDown(Keys.Enter) && Game.LastKeyboardState.IsKeyDown(Keys.Enter) == false;

            // Controller changes
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                // Fires only when the D-pad goes down this frame, or when the left stick crosses
                // below -0.5 from above it. Holding either one moves the selection once. Every pad
                // in the array is checked, so any pad can move it.
                if ((Game.CurrentPadState[i].DPad.Down == ButtonState.Pressed && Game.LastPadState[i].DPad.Down != ButtonState.Pressed)
                    || (Game.CurrentPadState[i].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[i].ThumbSticks.Left.Y > -0.5f))
                {
                    // A step of 1 moves the highlighted player down the list. The same call with
                    // -1 is used for up.
                    this.NextPlayer(1, CurrentTeamDef);
                    // A new cue is fetched from the sound bank for each play, because an XACT cue
                    // that has been played cannot be started again.
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }

                if ((Game.CurrentPadState[i].DPad.Up == ButtonState.Pressed && Game.LastPadState[i].DPad.Up != ButtonState.Pressed)
                    || (Game.CurrentPadState[i].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[i].ThumbSticks.Left.Y < 0.5f))
                {
                    this.NextPlayer(-1, CurrentTeamDef);
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }

                // && binds tighter than ||, so this is a new pad Y press, or a new keyboard Y
                // press on the first pass only. The keyboard is shared, so checking it for every
                // pad would run the restore once per pad.
                if (Game.CurrentPadState[i].Buttons.Y == ButtonState.Pressed && Game.LastPadState[i].Buttons.Y != ButtonState.Pressed || (i == 0 && Game.CurrentKeyboardState.IsKeyDown(Keys.Y) && Game.LastKeyboardState.IsKeyDown(Keys.Y) == false))
                {
                    //Restore the line-up from before the changes so play sound
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();

                    // Copies the saved PreLineUpDef onto the live home definition, which undoes
                    // every swap and formation change made since that copy was taken.
                    Game.MenuMan.PreLineUpDef.CopyTo(CurrentTeamDef);
                    // Reads the home definition again so later steps in this frame, such as a swap
                    // from A, work on the restored definition.
                    CurrentTeamDef = Game.GameMan.HomeTeam.TeamDefinition;
                }

                if (Game.CurrentPadState[i].Buttons.X == ButtonState.Pressed && Game.LastPadState[i].Buttons.X != ButtonState.Pressed || (i == 0 && Game.CurrentKeyboardState.IsKeyDown(Keys.X) && Game.LastKeyboardState.IsKeyDown(Keys.X) == false))
                {
                    // Moves to the next formation. There is no key or button here for moving back,
                    // so the formations can only be cycled forward.
                    this.NextFormation(1, CurrentTeamDef);
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                }

                // The outer test accepts A held down. The inner test then requires that A was up
                // last frame. Enter skips the held-button check because EnterPressed already holds
                // only for a new press, and it counts only with pad 0.
                if (Game.CurrentPadState[i].Buttons.A == ButtonState.Pressed || (EnterPressed && i == 0))
                {
                    if (Game.LastPadState[i].Buttons.A != ButtonState.Pressed || (EnterPressed && i == 0))
                    {
                        // Swapping takes two presses. -1 means no player is marked yet, so the
                        // first press marks the highlighted player and the second press picks the
                        // player to swap with.
                        if (Game.MenuMan.PlayerToBeSubbedIndex == -1)
                        {
                            Game.MenuMan.PlayerToBeSubbedIndex = Game.MenuMan.PlayerSelectIndex;
                        }
                        else
                        {
                            // Pressing A again on the marked player leaves the list as it is and
                            // only clears the mark below.
                            if (Game.MenuMan.PlayerToBeSubbedIndex != Game.MenuMan.PlayerSelectIndex)
                            {
                                // Both entries are read before either is removed, because removing
                                // one shifts the index of every entry after it.
                                sPlayerInfo tempA = CurrentTeamDef.PlayerInfo[Game.MenuMan.PlayerToBeSubbedIndex];
                                sPlayerInfo tempB = CurrentTeamDef.PlayerInfo[Game.MenuMan.PlayerSelectIndex];
                                // List.Remove takes out the first entry equal to the value it is
                                // given, whatever its position in the list.
                                CurrentTeamDef.PlayerInfo.Remove(tempA);
                                CurrentTeamDef.PlayerInfo.Remove(tempB);

                                // Inserting at the lower index first puts each player back at the
                                // other's old index. Example with [P0,P1,P2,P3,P4], marked 1 and
                                // selected 3: the removals leave [P0,P2,P4], Insert(1,P3) gives
                                // [P0,P3,P2,P4], and Insert(3,P1) gives [P0,P3,P2,P1,P4].
                                if (Game.MenuMan.PlayerToBeSubbedIndex <= Game.MenuMan.PlayerSelectIndex)
                                {
                                    CurrentTeamDef.PlayerInfo.Insert(Game.MenuMan.PlayerToBeSubbedIndex, tempB);
                                    CurrentTeamDef.PlayerInfo.Insert(Game.MenuMan.PlayerSelectIndex, tempA);
                                }
                                else
                                {
                                    // Here the selected index is the lower one, so it is filled
                                    // first. With marked 3 and selected 1, tempA is P3 and tempB
                                    // is P1, and the inserts give the same [P0,P3,P2,P1,P4] as
                                    // above.
                                    CurrentTeamDef.PlayerInfo.Insert(Game.MenuMan.PlayerSelectIndex, tempA);
                                    CurrentTeamDef.PlayerInfo.Insert(Game.MenuMan.PlayerToBeSubbedIndex, tempB);

                                }
                                
                            }

                            // Clears the mark after a swap or a cancel, so the next A press starts
                            // a new pair.
                            Game.MenuMan.PlayerToBeSubbedIndex = -1;
                        }
                        
                    }
                }
            }

            // Keyboard changes
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Down) && Game.LastKeyboardState.IsKeyDown(Keys.Down) == false)
            {
                // The keyboard arrows are read outside the pad loop, so each new arrow press moves
                // the selection exactly once.
                this.NextPlayer(1, CurrentTeamDef);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Up) && Game.LastKeyboardState.IsKeyDown(Keys.Up) == false)
            {
                this.NextPlayer(-1, CurrentTeamDef);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
            }

            
        }

        /// <summary>
        /// Runs each frame on the team-select screen. It handles the keyboard first, then each pad
        /// or local network gamer. DefaultUpdate runs even while the screen is hidden or the Guide
        /// is open, and everything after it does not.
        /// </summary>
        public void TeamSelectUpdate()
        {
            DefaultUpdate();

            if (this.IsHidden || Guide.IsVisible)
                return;

           
            // Forces the first item to stay selected on every frame.
            this.Items[0].IsSelected = true;

            //Sort keyboard team selection
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Left) && Game.LastKeyboardState.IsKeyDown(Keys.Left) == false)
            {
                // The sound plays on every new Left press, including presses that leave the choice
                // unchanged, for example when it is already 0.
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                // The keyboard choice moves along home (0), none (-1), away (1). Left moves from
                // away to none, and from none to home only when a home choice is allowed.
                if (Game.GameMan.KeyboardTeamSelected == -1 && Game.MenuMan.TeamSelectAllowHomeTeamChoice == true)
                {
                    Game.GameMan.KeyboardTeamSelected = 0;
                }
                else if (Game.GameMan.KeyboardTeamSelected == 1)
                {
                    Game.GameMan.KeyboardTeamSelected = -1;
                }
                
            }

            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right) && Game.LastKeyboardState.IsKeyDown(Keys.Right) == false)
            {
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                Game.MenuMan.MenuSoundCue.Play();
                // Right mirrors Left: it moves from home to none, and from none to away only when
                // an away choice is allowed.
                if (Game.GameMan.KeyboardTeamSelected == 0)
                {
                    Game.GameMan.KeyboardTeamSelected = -1;
                }
                else if (Game.GameMan.KeyboardTeamSelected == -1 && Game.MenuMan.TeamSelectAllowAwayTeamChoice == true)
                {
                    Game.GameMan.KeyboardTeamSelected = 1;
                }
            }

            // Team, division and kit keys act only once the keyboard has chosen a side, and that
            // value (0 or 1) picks which team they change.
            if (Game.GameMan.KeyboardTeamSelected != -1)
            {
                if (Game.MenuMan.TeamSelectAllowTeamChange)
                {
                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.A) && Game.LastKeyboardState.IsKeyDown(Keys.A) == false)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        // The second argument is the direction, -1 for back and 1 for forward. In
                        // a network game both team definitions are then sent, even though only one
                        // side changed.
                        Game.GameMan.ChangeTeamDef(Game.GameMan.KeyboardTeamSelected, -1);
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                            Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                        }
                    }

                    if (Game.CurrentKeyboardState.IsKeyDown(Keys.D) && Game.LastKeyboardState.IsKeyDown(Keys.D) == false)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        Game.GameMan.ChangeTeamDef(Game.GameMan.KeyboardTeamSelected, 1);
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                            Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                        }
                    }
                }
                

                // S cycles the kit of the chosen side forward. Unlike A and D, it does not depend
                // on TeamSelectAllowTeamChange.
                if (Game.CurrentKeyboardState.IsKeyDown(Keys.S) && Game.LastKeyboardState.IsKeyDown(Keys.S) == false)
                {
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                    Game.MenuMan.MenuSoundCue.Play();
                    if (Game.GameMan.KeyboardTeamSelected == 0)
                    {
                        // Kits run from 0 to 2 and wrap around. Example: 2 goes to 3, which
                        // becomes 0.
                        Game.GameMan.HomeTeamKit++;
                        if (Game.GameMan.HomeTeamKit >= 3)
                        {
                            Game.GameMan.HomeTeamKit = 0;
                        }
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                        }
                    }

                    if (Game.GameMan.KeyboardTeamSelected == 1)
                    {
                        Game.GameMan.AwayTeamKit++;
                        if (Game.GameMan.AwayTeamKit >= 3)
                        {
                            Game.GameMan.AwayTeamKit = 0;
                        }
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                        }
                    }
                }
            }
            

            //Sort controller team selection
            int MaxIndex = Game.CurrentPadState.Length;
            // Offline, every entry in the pad state array is scanned. In a network game only the
            // local gamers are scanned, one pass for each.
            if (Game.GameMan.NetworkGame)
            {
                MaxIndex = Game.GameMan.GameNet.NetSession.LocalGamers.Count;
            }
            int HostIndex;
            if (Game.GameMan.NetworkGame)
            {
                // The host is the first local gamer. GetIndexFromPlayer turns that gamer into its
                // index in ControllerTeamArray.
                HostIndex = Game.GameMan.GameNet.GetIndexFromPlayer(Game.GameMan.GameNet.NetSession.LocalGamers[0]);

                //Make sure the host's team selection is synced up with the controler team index
                if (Game.GameMan.ControllerTeamArray[HostIndex] != Game.GameMan.KeyboardTeamSelected)
                {
                    // Copies the keyboard choice into the host's slot before the pad loop, so
                    // keyboard changes made this frame are used as the host's choice, and sends
                    // the new choice to the session.
                    Game.GameMan.ControllerTeamArray[HostIndex] = Game.GameMan.KeyboardTeamSelected;
                    Game.GameMan.GameNet.SendTeamChoiceUpdate();
                }
            }

            for (int i = 0; i < MaxIndex; i++)
            {
                int ControllerIndex = i;
                // Net game
                GamePadState p1, p2;
                if (Game.GameMan.NetworkGame)
                {
                    // Pad state is read through the gamer's signed-in PlayerIndex, because the
                    // loop index counts local gamers and is not a pad number.
                    p1 = Game.CurrentPadState[(int)Game.GameMan.GameNet.NetSession.LocalGamers[ControllerIndex].SignedInGamer.PlayerIndex];
                    p2 = Game.LastPadState[(int)Game.GameMan.GameNet.NetSession.LocalGamers[ControllerIndex].SignedInGamer.PlayerIndex];

                    // From here on ControllerIndex is the gamer's index from GetIndexFromPlayer.
                    // It is used to index ControllerTeamArray and AllGamers, while LocalGamers is
                    // still indexed by i.
                    ControllerIndex = Game.GameMan.GameNet.GetIndexFromPlayer(Game.GameMan.GameNet.NetSession.LocalGamers[ControllerIndex]);

                    //send invite
                    if (CanIInvite())
                    {
                        if (p1.Buttons.X == ButtonState.Pressed && p2.Buttons.X != ButtonState.Pressed)
                        {
                            // Opens the system invite screen for this gamer's PlayerIndex when X
                            // is newly pressed and CanIInvite returns true.
                            Guide.ShowGameInvite(Game.GameMan.GameNet.NetSession.LocalGamers[i].SignedInGamer.PlayerIndex, null);
                        }
                    }

                    if (CanIGrab())
                    {
                        // A new Y press from a local gamer who has chosen a side saves a copy of
                        // that side's network team definition.
                        if (Game.GameMan.GameNet.NetSession.AllGamers[ControllerIndex].IsLocal && p1.Buttons.Y == ButtonState.Pressed &&
                            p2.Buttons.Y != ButtonState.Pressed && Game.GameMan.ControllerTeamArray[ControllerIndex] != -1)
                        {
                            
                            TeamDef GrabbedTeamDef;
                            // Side 0 takes the home definition, and any other value (here only 1)
                            // takes the away definition.
                            if (Game.GameMan.ControllerTeamArray[ControllerIndex] == 0)
                                GrabbedTeamDef = Game.GameMan.GameNet.NetHomeTeamDef;
                            else
                                GrabbedTeamDef = Game.GameMan.GameNet.NetAwayTeamDef;

                            // && stops at the first false test. A team from the two named leagues
                            // is never saved, the folder is created only for other leagues, the
                            // save runs only if the folder step succeeds, and the team is added to
                            // TeamDefinitions only if the save returns true.
                            if (GrabbedTeamDef.LeagueName != "Scottish" 
                                && GrabbedTeamDef.LeagueName != "International" 
                                && Game.MenuMan.CreateDivisionDir(GrabbedTeamDef.LeagueName) 
                                && GrabbedTeamDef.Save(true))
                                Game.GameMan.TeamDefinitions.Add(GrabbedTeamDef);
                        }
                    }


                }
                else // Non-net game
                {
                    // Offline, the loop index is used directly as the pad index and as the slot in
                    // ControllerTeamArray.
                    p1 = Game.CurrentPadState[ControllerIndex];
                    p2 = Game.LastPadState[ControllerIndex];
                }


                // Team selection changes
                if ((p1.DPad.Left == ButtonState.Pressed && p2.DPad.Left != ButtonState.Pressed)
                    || (p1.ThumbSticks.Left.X < -0.5f && p2.ThumbSticks.Left.X > -0.5f))
                {
                    // From none, Left moves to home only when a home choice is allowed. The sound
                    // and the network update happen in either case, even if the choice stays -1.
                    if (Game.GameMan.ControllerTeamArray[ControllerIndex] == -1)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        if (Game.MenuMan.TeamSelectAllowHomeTeamChoice == true)
                        {
                            Game.GameMan.ControllerTeamArray[ControllerIndex] = 0;
                        }
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                    else if (Game.GameMan.ControllerTeamArray[ControllerIndex] == 1)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        Game.GameMan.ControllerTeamArray[ControllerIndex] = -1;
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                }

                // Right mirrors Left: home moves to none, and none moves to away only when an away
                // choice is allowed. Here the away check is part of the condition, so nothing
                // plays or is sent when away is not allowed.
                if ((p1.DPad.Right == ButtonState.Pressed && p2.DPad.Right != ButtonState.Pressed)
                    || (p1.ThumbSticks.Left.X > 0.5f && p2.ThumbSticks.Left.X < 0.5f))
                {
                    if (Game.GameMan.ControllerTeamArray[ControllerIndex] == 0)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        Game.GameMan.ControllerTeamArray[ControllerIndex] = -1;
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                    else if (Game.GameMan.ControllerTeamArray[ControllerIndex] == -1 && Game.MenuMan.TeamSelectAllowAwayTeamChoice == true)
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                        Game.MenuMan.MenuSoundCue.Play();
                        Game.GameMan.ControllerTeamArray[ControllerIndex] = 1;
                        if (Game.GameMan.NetworkGame)
                        {
                            Game.GameMan.GameNet.SendTeamChoiceUpdate();
                        }
                    }
                }

                //Team def change
                if (Game.GameMan.ControllerTeamArray[ControllerIndex] != -1)
                {
                    // The shoulder buttons step the chosen side's team, and the triggers step its
                    // division. All of these need TeamSelectAllowTeamChange.
                    if (Game.MenuMan.TeamSelectAllowTeamChange)
                    {
                        if (p1.Buttons.LeftShoulder == ButtonState.Pressed && p2.Buttons.LeftShoulder != ButtonState.Pressed)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            // In a network game only the changed side is sent: a choice that is
                            // not 1 (here only 0) sends the home definition, and 1 sends the away
                            // definition.
                            Game.GameMan.ChangeTeamDef(Game.GameMan.ControllerTeamArray[ControllerIndex], -1);
                            if (Game.GameMan.NetworkGame)
                            {
                                if (Game.GameMan.ControllerTeamArray[ControllerIndex] != 1)
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                                }
                                else
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                                }
                            }
                        }

                        if (p1.Buttons.RightShoulder == ButtonState.Pressed && p2.Buttons.RightShoulder != ButtonState.Pressed)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.ChangeTeamDef(Game.GameMan.ControllerTeamArray[ControllerIndex], 1);
                            if (Game.GameMan.NetworkGame)
                            {
                                if (Game.GameMan.ControllerTeamArray[ControllerIndex] != 1)
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                                }
                                else
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                                }
                            }
                        }

                        //Div def change
                        if (p1.Triggers.Left > 0.5f && p2.Triggers.Left <= 0.5f)
                        {
                            // A trigger counts once each time it passes 0.5, compared with its
                            // value last frame, so a trigger held down steps the division only
                            // once.
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.ChangeDivDef(Game.GameMan.ControllerTeamArray[ControllerIndex], -1);
                            if (Game.GameMan.NetworkGame)
                            {
                                if (Game.GameMan.ControllerTeamArray[ControllerIndex] != 1)
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                                }
                                else
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                                }
                            }
                        }

                        if (p1.Triggers.Right > 0.5f && p2.Triggers.Right <= 0.5f)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.ChangeDivDef(Game.GameMan.ControllerTeamArray[ControllerIndex], 1);
                            if (Game.GameMan.NetworkGame)
                            {
                                if (Game.GameMan.ControllerTeamArray[ControllerIndex] != 1)
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.HomeTeam.TeamDefinition);
                                }
                                else
                                {
                                    Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.AwayTeam.TeamDefinition);
                                }
                            }
                        }
                    }
                    //kit change
                    if ((p1.DPad.Down == ButtonState.Pressed && p2.DPad.Down != ButtonState.Pressed)
                    || (p1.ThumbSticks.Left.Y < -0.5f && p2.ThumbSticks.Left.Y > -0.5f))
                    {
                        // D-pad down or the stick pulled down moves the kit forward, and up moves
                        // it back. Both wrap within 0 to 2. In a network game these send GameNet's
                        // NetHomeTeamDef or NetAwayTeamDef, while the keyboard S key sends
                        // HomeTeam or AwayTeam.TeamDefinition.
                        if (Game.GameMan.ControllerTeamArray[ControllerIndex] == 0)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.HomeTeamKit++;
                            if (Game.GameMan.HomeTeamKit >= 3)
                            {
                                Game.GameMan.HomeTeamKit = 0;
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.GameNet.NetHomeTeamDef);
                            }
                        }

                        if (Game.GameMan.ControllerTeamArray[ControllerIndex] == 1)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.AwayTeamKit++;
                            if (Game.GameMan.AwayTeamKit >= 3)
                            {
                                Game.GameMan.AwayTeamKit = 0;
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.GameNet.NetAwayTeamDef);
                            }
                        }
                    }

                    if ((p1.DPad.Up == ButtonState.Pressed && p2.DPad.Up != ButtonState.Pressed)
                    || (p1.ThumbSticks.Left.Y > 0.5f && p2.ThumbSticks.Left.Y < 0.5f))
                    {
                        if (Game.GameMan.ControllerTeamArray[ControllerIndex] == 0)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            // Moving back wraps the other way. Example: 0 goes to -1, which
                            // becomes 2.
                            Game.GameMan.HomeTeamKit--;
                            if (Game.GameMan.HomeTeamKit < 0)
                            {
                                Game.GameMan.HomeTeamKit = 2;
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                Game.GameMan.GameNet.SendPartTeamInfo(true, Game.GameMan.GameNet.NetHomeTeamDef);
                            }
                        }

                        if (Game.GameMan.ControllerTeamArray[ControllerIndex] == 1)
                        {
                            Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue("MenuChange");
                            Game.MenuMan.MenuSoundCue.Play();
                            Game.GameMan.AwayTeamKit--;
                            if (Game.GameMan.AwayTeamKit < 0)
                            {
                                Game.GameMan.AwayTeamKit = 2;
                            }
                            if (Game.GameMan.NetworkGame)
                            {
                                Game.GameMan.GameNet.SendPartTeamInfo(false, Game.GameMan.GameNet.NetAwayTeamDef);
                            }
                        }
                    }

                }
                
            }

            // After the loop, the host's slot is copied back into KeyboardTeamSelected. A pad
            // change by the host this frame then shows in the keyboard choice, and the sync before
            // the loop will not undo it next frame.
            if (Game.GameMan.NetworkGame)
            {
                HostIndex = Game.GameMan.GameNet.GetIndexFromPlayer(Game.GameMan.GameNet.NetSession.LocalGamers[0]);
                
                if (Game.GameMan.KeyboardTeamSelected != Game.GameMan.ControllerTeamArray[HostIndex])
                {
                    Game.GameMan.KeyboardTeamSelected = Game.GameMan.ControllerTeamArray[HostIndex];
                    Game.GameMan.GameNet.SendTeamChoiceUpdate();
                }
            }
            
            
        }

        #region Moved Menu control methods

        /// <summary>
        /// Maps an x pixel onto -1 to 1. Example: with a render width of 1280, x = 0 gives -1, 640
        /// gives 0 and 1280 gives 1. A width of zero divides a float by zero, which yields infinity
        /// or NaN and does not throw.
        /// </summary>
        private float ConvPix2ScreenX(float xcoord)
        {
            return -1f + 2 * xcoord / GetRenderWidth();
        }

        private float ConvPix2ScreenY(float ycoord)
        {
            // Maps a y pixel onto -1 to 1 the same way, without flipping the axis, so y = 0 gives
            // -1 and the full render height gives 1.
            return -1f + 2 * ycoord / GetRenderHeight();
        }

        #endregion
    }
}
