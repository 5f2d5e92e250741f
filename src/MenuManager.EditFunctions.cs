/*
 * Menu callbacks for the team editor, the options screen, the in-game pause menu and the modal
 * dialog. Most editor methods change the home team's TeamDefinition in place. Held-direction edits
 * scale their step by the frame's elapsed seconds, while stepped edits use LeftDeBounce and
 * RightDeBounce so that each press moves the value by one. Entry methods such as EditStadiumFunc,
 * EditPlayersFunc and the kit functions set the shared editing state (EditBody, EditStrip,
 * EditedStrip, PlayerSelectIndex, PotentialUnsavedChanges) before switching screens. The later
 * per-frame and save methods rely on that state. Option toggles change Game.GameSettings and save
 * it right away, and the Pop*Dialog methods fill the shared dialog fields that the dialog code
 * shows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Fitba
{
    public partial class MenuManager
    {
        /// <summary>
        /// Reports true only on the frame a "left" input begins: the keyboard Left key, a connected
        /// pad's D-pad Left, or a thumbstick pushed left. For the stick, the current X must be
        /// below -0.3 and the previous X above -0.3. Example: last X -0.1 and current -0.5 gives
        /// true, but -0.5 on both frames gives false. The first matching source returns at once.
        /// Disconnected pads are skipped. LastPadState is read with the same index as
        /// CurrentPadState, so it must be at least as long.
        /// </summary>
        bool LeftDeBounce()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Left) &&
                              Game.LastKeyboardState.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.Left))
            {
                return true;
            }

            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected)
                {
                    if (Game.CurrentPadState[i].DPad.Left == ButtonState.Pressed)
                    {
                        if (Game.LastPadState[i].DPad.Left != ButtonState.Pressed)
                        {
                            return true;
                        }
                    }

                    if (Game.CurrentPadState[i].ThumbSticks.Left.X < -0.3f)
                    {
                        if (Game.LastPadState[i].ThumbSticks.Left.X > -0.3f)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Held edit of the current stand's pitch. On each frame that LeftPressed or RightPressed
        /// reports true, the value changes by elapsed seconds × 0.25, so a 1/60 s frame moves it by
        /// about 0.0042. No range is enforced here.
        /// </summary>
        void ChangeStandSlope()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].standpitch -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.25f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].standpitch += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.25f;
            }
        }

        /// <summary>
        /// Same time-scaled scheme as ChangeStandSlope but with a rate of 3 per second, so a 1/60 s
        /// frame changes standheight by 0.05.
        /// </summary>
        void ChangeStandSize()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].standheight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].standheight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
            }

        }
        /// <summary>
        /// Moves to the next grass pattern and wraps to 0 once the index reaches
        /// mGrassPattern.Length. With four patterns, 3 becomes 4 and is then reset to 0.
        /// </summary>
        void ChangePitchPattern()
        {
                Game.GameMan.HomeTeam.TeamDefinition.PitchPattern += 1;
                if (Game.GameMan.HomeTeam.TeamDefinition.PitchPattern >= Game.PitchRend.mGrassPattern.Length) Game.GameMan.HomeTeam.TeamDefinition.PitchPattern = 0;
        }

        /// <summary>
        /// Time-scaled edit of the selected player's weight at 0.4 per second. PlayerSelectIndex
        /// must be a valid PlayerInfo index.
        /// </summary>
        void ChangePlayerWeight()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mWeight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.4f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mWeight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.4f;
            }
        }

        /// <summary>
        /// Stepped edit: each debounced left press raises mHairIndex by one, and each right press
        /// lowers it by one. No wrap or clamp happens here.
        /// </summary>
        void ChangePlayerHair()
        {
            if (LeftDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHairIndex ++;
            }
            if (RightDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHairIndex --;
            }
        }

        /// <summary>
        /// Same debounced stepping as ChangePlayerHair, applied to mHairModelIndex.
        /// </summary>
        void ChangePlayerHairModel()
        {
            if (LeftDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHairModelIndex ++;
            }
            if (RightDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHairModelIndex --;
            }
        }

        /// <summary>
        /// Same debounced stepping, applied to mHeadTextureIndex.
        /// </summary>
        void ChangePlayerAppearance()
        {
            if (LeftDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHeadTextureIndex ++;
            }
            if (RightDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHeadTextureIndex --;
            }
        }

        /// <summary>
        /// Each debounced press steps the squad number once. The method then calls SanityCheck,
        /// rebuilds the shirt texture on EditBody so the preview shows the new number, and rewrites
        /// the screen title.
        /// </summary>
        void ChangePlayerSquadNumber()
        {
            if (LeftDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo --;
                // SanityCheck runs before the texture and title are built, so both use the value
                // it leaves.
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
                Game.GameMan.HomeTeam.UpdateShirtTex(EditBody);
				// Title takes the form "Player Edit: <name> (<number>)". With mSquadNo 7 it ends
				// in " (7)".
				PlayerEditScreen.Title = "Player Edit: " + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName + " ("
					+ Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo.ToString( ) + ")";
            }
            // Mirror of the left branch, raising the squad number by one.
            if (RightDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo ++;
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
                Game.GameMan.HomeTeam.UpdateShirtTex(EditBody);
				PlayerEditScreen.Title = "Player Edit: " + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName + " ("
					+ Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo.ToString( ) + ")";
            }
        }

        /// <summary>
        /// Steps the ePlayerRoles value by one per debounced press. After SanityCheck it picks the
        /// strip shown in the editor: GKKits[0] for a goalkeeper and Kits[0] for any other role.
        /// </summary>
        void ChangePlayerRole()
        {
            if (LeftDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mRole--;
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
                Game.GameMan.HomeTeam.UpdateShirtTex(EditBody);

                // The role is compared after SanityCheck, so the strip matches the role that
                // remains.
                if (Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mRole == Formation.ePlayerRoles.GoalKeeper)
                    Game.MenuMan.EditStrip = Game.GameMan.HomeTeam.TeamDefinition.GKKits[0];
                else
                    Game.MenuMan.EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[0];
            }
            // Mirror of the left branch, stepping the role up by one.
            if (RightDeBounce())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mRole ++;
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
                Game.GameMan.HomeTeam.UpdateShirtTex(EditBody);

                if (Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mRole == Formation.ePlayerRoles.GoalKeeper)
                    Game.MenuMan.EditStrip = Game.GameMan.HomeTeam.TeamDefinition.GKKits[0];
                else
                    Game.MenuMan.EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[0];
           }
        }

        /// <summary>
        /// Time-scaled edit of mHeight at 0.3 per second.
        /// </summary>
        void ChangePlayerHeight()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHeight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.3f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mHeight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.3f;
            }
        }

        /// <summary>
        /// Time-scaled edit of mStarRating at 1.5 per second, so holding for two seconds moves it
        /// by about 3.
        /// </summary>
        void ChangePlayerStarRating()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mStarRating -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1.5f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mStarRating += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1.5f;
            }
        }

        /// <summary>
        /// Time-scaled edit of the current stand's roofheight at 1 per second.
        /// </summary>
        void ChangeRoofSize()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].roofheight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1.0f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].roofheight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1.0f;
            }

        }

        /// <summary>
        /// Time-scaled edit of roofpitch at 0.2 per second.
        /// </summary>
        void ChangeRoofPitch()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].roofpitch -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.2f;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].roofpitch += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.2f;
            }

        }

        /// <summary>
        /// Time-scaled edit of adheight at 1 per second.
        /// </summary>
        void ChangeAdHeight()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].adheight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].adheight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1;
            }
        }

        /// <summary>
        /// Time-scaled edit of frontwallheight at 1 per second.
        /// </summary>
        void ChangeFrontWallHeight()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].frontwallheight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].frontwallheight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1;
            }
        }

        /// <summary>
        /// Time-scaled edit of rearwallheight at 1 per second.
        /// </summary>
        void ChangeRearWallHeight()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].rearwallheight -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].rearwallheight += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 1;
            }
        }

        /// <summary>
        /// PitchSize.X changes at 3 per second while held.
        /// </summary>
        void ChangePitchWidth()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.X -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.X += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
            }
        }

        /// <summary>
        /// Either a left or a right debounced press calls ChangePitchPattern, so both directions
        /// advance to the next pattern with the same wrap.
        /// </summary>
        void ChangePitchPatternBounce()
        {
            if (LeftDeBounce())
            {
                ChangePitchPattern();
            }
            if (RightDeBounce())
            {
                ChangePitchPattern();
            }
        }

        /// <summary>
        /// PitchSize.Y changes at 3 per second while held.
        /// </summary>
        void ChangePitchLength()
        {
            if (LeftPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.Y -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
            }
            if (RightPressed())
            {
                Game.GameMan.HomeTeam.TeamDefinition.PitchSize.Y += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
            }
        }

        /// <summary>
        /// Ad offsets are edited in pairs. Stands 0 and 1 always move together, and so do stands 2
        /// and 3. Editing stand 3, for example, shifts both 2 and 3 by elapsed seconds × 3.
        /// </summary>
        void  ChangeAdOffset()
        {
            if (LeftPressed())
            {
                // An index below 2 selects the pair made of stands 0 and 1.
                if (Game.MenuMan.CurrentStandBeingEdited < 2)
                {
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[0].adoffset -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[1].adoffset -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                }
                else
                {
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[2].adoffset -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[3].adoffset -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                }
            }
            // Mirror of the left branch, with the offset added instead of subtracted.
            if (RightPressed())
            {
                if (Game.MenuMan.CurrentStandBeingEdited < 2)
                {
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[0].adoffset += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[1].adoffset += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                }
                else
                {
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[2].adoffset += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                    Game.GameMan.HomeTeam.TeamDefinition.StandDefs[3].adoffset += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3;
                }
            }

        }

        /// <summary>
        /// Cycles CurrentStandBeingEdited through 0, 1, 2, 3 and back to 0. The other stand methods
        /// index StandDefs with this value, so it must stay below 4.
        /// </summary>
        void ToggleStand()
        {
            Game.MenuMan.CurrentStandBeingEdited += 1;
            if (Game.MenuMan.CurrentStandBeingEdited >= 4)
            {
                Game.MenuMan.CurrentStandBeingEdited = 0;
            }

            // Camera rotation is zeroed whenever the selected stand changes.
            Game.MenuMan.CamRot.X = 0;
            Game.MenuMan.CamRot.Y = 0;

        }

        /// <summary>
        /// Clears AwayStand on all four stands and then sets it on the current one, so only one of
        /// them is flagged afterwards.
        /// </summary>
        void MakeAwayStand()
        {
            for (int i = 0; i < 4; i++)
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].AwayStand = false;
            }
            Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].AwayStand = true;
        }

        /// <summary>
        /// Copies nine shape fields from the current stand into all four stands, the current one
        /// included. Fields not listed, such as AwayStand, keep their own values.
        /// </summary>
        void DuplicateStands()
        {
            for (int i = 0; i < 4; i++)
            {
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].standheight = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].standheight;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].standpitch = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].standpitch;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].adheight = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].adheight;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].adpitch = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].adpitch;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].adoffset = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].adoffset;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].frontwallheight = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].frontwallheight;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].rearwallheight = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].rearwallheight;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].roofpitch = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].roofpitch;
                Game.GameMan.HomeTeam.TeamDefinition.StandDefs[i].roofheight = Game.GameMan.HomeTeam.TeamDefinition.StandDefs[Game.MenuMan.CurrentStandBeingEdited].roofheight;
            }
        }

        /// <summary>
        /// Writes EditStrip back into the kit slot that EditedStrip names: index 0, 1 or 2 for the
        /// outfield kits and the same indices for the goalkeeper kits. Any other EditedStrip value
        /// leaves every kit unchanged. The Edit*KitFunc methods set EditStrip and EditedStrip as a
        /// pair for this reason.
        /// </summary>
        public void CopyEditedStripBack()
        {
            switch (EditedStrip)
            {
                case StripBeingEdited.eHomeKit:
                    Game.GameMan.HomeTeam.TeamDefinition.Kits[0] = EditStrip;
                    break;
                case StripBeingEdited.eAwayKit:
                    Game.GameMan.HomeTeam.TeamDefinition.Kits[1] = EditStrip;
                    break;
                case StripBeingEdited.eThirdKit:
                    Game.GameMan.HomeTeam.TeamDefinition.Kits[2] = EditStrip;
                    break;
                case StripBeingEdited.eGKHome:
                    Game.GameMan.HomeTeam.TeamDefinition.GKKits[0] = EditStrip;
                    break;
                case StripBeingEdited.eGKAway:
                    Game.GameMan.HomeTeam.TeamDefinition.GKKits[1] = EditStrip;
                    break;
                case StripBeingEdited.eGKThird:
                    Game.GameMan.HomeTeam.TeamDefinition.GKKits[2] = EditStrip;
                    break;

            }
        }

        /// <summary>
        /// Saves in a set order. SanityCheck runs first so the saved file holds checked values.
        /// Then the unsaved flag is cleared, and the saved state is copied into PreEditDef as the
        /// new baseline. Last, the stand definitions are rebuilt so the renderer uses the saved
        /// values.
        /// </summary>
        void SaveWholeTeamDef()
        {
            Game.GameMan.HomeTeam.TeamDefinition.SanityCheck();
            Game.GameMan.HomeTeam.TeamDefinition.Save(false);
            Game.MenuMan.PotentialUnsavedChanges = false;
            Game.GameMan.HomeTeam.TeamDefinition.CopyTo(PreEditDef);
            Game.PitchRend.InitializeStandDefinitions();
        }

        /// <summary>
        /// Replaces TeamDefinition with a fresh object loaded from the same FileName. Any reference
        /// still holding the previous object does not see the reloaded data.
        /// </summary>
        void Reload()
        {
            Game.GameMan.HomeTeam.TeamDefinition = TeamDef.Load(Game.GameMan.HomeTeam.TeamDefinition.FileName);
        }

        /// <summary>
        /// One call in four (NextDouble below 0.25) returns white. Otherwise each channel is
        /// NextDouble × 255, truncated. Since NextDouble is below 1, a channel ranges from 0 to
        /// 254.
        /// </summary>
        Color RandomColor()
        {
            if (CupRand.NextDouble() < 0.25)
                return Color.White;

            return new Color((byte)(CupRand.NextDouble() * 255), (byte)(CupRand.NextDouble() * 255), (byte)(CupRand.NextDouble() * 255));
        }

        /// <summary>
        /// Builds a random strip. The shirt base and main colours are drawn independently, and one
        /// further roll picks how the shorts relate to the shirt.
        /// </summary>
        void Randomize()
        {
            EditStrip.BaseShirtColor = RandomColor();
            EditStrip.ShirtColor = RandomColor();
            double Rand = CupRand.NextDouble();

            // Below 0.4, in 40% of cases, the shorts get their own random colours.
            if (Rand < 0.4)
            {
                EditStrip.SecondShortColor = RandomColor();
                EditStrip.BaseShortColor = RandomColor();
            }
            else if (Rand < 0.7)
            {
                EditStrip.SecondShortColor = EditStrip.ShirtColor;
                EditStrip.BaseShortColor = EditStrip.BaseShirtColor;
            }
            else
            {
                EditStrip.SecondShortColor = EditStrip.BaseShirtColor;
                EditStrip.BaseShortColor = EditStrip.ShirtColor;
            }

            // Truncating 8 × NextDouble gives 0 to 7. Any result at or beyond eNumShirtStyles
            // falls back to plain, so the fallback style gets the extra share.
            EditStrip.ShirtStyle = (TeamDef.eShirtStyle)(int)(8f * (float)CupRand.NextDouble());
            if (EditStrip.ShirtStyle >= TeamDef.eShirtStyle.eNumShirtStyles)
                EditStrip.ShirtStyle = TeamDef.eShirtStyle.eShirtPlain;
            // Truncating 2 × NextDouble gives 0 or 1, with the same fallback check against
            // eNumShortStyles.
            EditStrip.ShortStyle = (TeamDef.eShortStyle)(int)(2f * (float)CupRand.NextDouble());
            if (EditStrip.ShortStyle >= TeamDef.eShortStyle.eNumShortStyles)
                EditStrip.ShortStyle = TeamDef.eShortStyle.eShortPlain;
        }

        /// <summary>
        /// Marks the team as possibly unsaved, sets HomeController, and snapshots the current
        /// definition into PreLineUpDef before any change. It then resets the substitution choice
        /// to -1 and the selection to the first player before opening the line-up screen.
        /// </summary>
        void EditLineUpFunc()
        {
			Game.MenuMan.PotentialUnsavedChanges = true;
			Game.MenuMan.HomeController = true;
            Game.GameMan.HomeTeam.TeamDefinition.CopyTo(Game.MenuMan.PreLineUpDef);
            Game.MenuMan.PlayerToBeSubbedIndex = -1;
            Game.MenuMan.PlayerSelectIndex = 0;
            ChangeToScreen(LineUpMenu);
        }

        /// <summary>
        /// The player and stand edit methods pass EditBody to UpdateShirtTex, so it is created here
        /// on first entry and textured straight away.
        /// </summary>
        void EditStadiumFunc()
        {
            Game.MenuMan.PotentialUnsavedChanges = true;
            if (Game.MenuMan.EditBody == null)
            {
                EditBody = new Player(true);
                Game.GameMan.HomeTeam.UpdateShirtTex(EditBody);
            }
            ChangeToScreen(StadiumEditScreen);
        }


        /// <summary>
        /// Starts player editing at index 0, which keeps the index-based edits above within
        /// PlayerInfo.
        /// </summary>
        void EditPlayersFunc()
        {
            Game.MenuMan.PotentialUnsavedChanges = true;
            Game.MenuMan.PlayerSelectIndex = 0;
            ChangeToScreen(PlayerSelectScreen);
        }

        /// <summary>
        /// Each kit entry method loads one kit into EditStrip and records its slot in EditedStrip,
        /// so CopyEditedStripBack later writes to the same slot.
        /// </summary>
        void EditHomeKitFunc()
        {
            EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[0];
            EditedStrip = StripBeingEdited.eHomeKit;
            ChangeToScreen(ShirtEditMenu);
        }

        void EditAwayKitFunc()
        {
            EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[1];
            EditedStrip = StripBeingEdited.eAwayKit;
            ChangeToScreen(ShirtEditMenu);
        }

        void EditThirdKitFunc()
        {
            EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[2];
            EditedStrip = StripBeingEdited.eThirdKit;
            ChangeToScreen(ShirtEditMenu);
        }


        void EditHomeGKKitFunc()
        {
            EditStrip = Game.GameMan.HomeTeam.TeamDefinition.GKKits[0];
            EditedStrip = StripBeingEdited.eGKHome;
            ChangeToScreen(ShirtEditMenu);
        }

        void EditAwayGKKitFunc()
        {
            EditStrip = Game.GameMan.HomeTeam.TeamDefinition.GKKits[1];
            EditedStrip = StripBeingEdited.eGKAway;
            ChangeToScreen(ShirtEditMenu);
        }

        void EditThirdGKKitFunc()
        {
            EditStrip = Game.GameMan.HomeTeam.TeamDefinition.GKKits[2];
            EditedStrip = StripBeingEdited.eGKThird;
            ChangeToScreen(ShirtEditMenu);
        }

        /// <summary>
        /// In trial mode, this fills the dialog with the three FullNeeded lines and sets
        /// DummyBuyScreen as the screen to go to afterwards. Otherwise it prepares team selection
        /// and opens it.
        /// </summary>
        void EditMenuFunc()
        {
            // If this is a trial then give a prompt to show marketplace instead.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                mDialogActive = Dialog.eActive;
                mHideDialog = false;
                mDialogText.Clear();
                mDialogContinueString = " Visit Marketplace";
                mDialogText.Add(FullNeeded);
                mDialogText.Add(FullNeeded1);
                mDialogText.Add(FullNeeded2);
                ScreenToProgressTo = DummyBuyScreen;
            }
            else
            {
                // Selection starts at the last division, Count - 1. An empty DivisionNames list
                // would give -1.
                Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.Count - 1;
                EditMenu.ReSetCompTeamSelectIndex();
                // SaveOptionScreen is set as the return target before the screen switch, and the
                // competition team list is emptied.
                EditMenu.mScreenToReturnTo = SaveOptionScreen;
				TeamsInComp.Clear();
                ChangeToScreen(EditTeamSelect);
            }
        }
        

        void ToggleFullScreenFunc()
        {
            Game.ToggleFullScreen(true);
        }

        /// <summary>
        /// Flips DisableMRT and reloads the renderer's graphics content so the new setting takes
        /// effect. The setting is saved only after the reload.
        /// </summary>
        void ToggleMRT()
        {
            if (Game.GameSettings.DisableMRT)
                Game.GameSettings.DisableMRT = false;
            else
                Game.GameSettings.DisableMRT = true;

            Game.GameRenderer.LoadGraphicsContent();

            Game.GameSettings.Save();
        }

        /// <summary>
        /// Cycles CameraMode 0 → 1 → 2 → 0, and any other stored value goes to 0. Offsets are
        /// recomputed before saving so the change shows at once.
        /// </summary>
        void ToggleCameraFunc()
        {
            if (Game.GameSettings.CameraMode == 0)
                Game.GameSettings.CameraMode = 1;
            else if (Game.GameSettings.CameraMode == 1)
                Game.GameSettings.CameraMode = 2;
            else
                Game.GameSettings.CameraMode = 0;

            Game.GameCamera.SetCameraOffsets();
            Game.GameSettings.Save();
        }

        /// <summary>
        /// Switches between easy and hard, and any value other than easy becomes easy. The running
        /// game's difficulty follows only when the game is not networked.
        /// </summary>
        void ToggleDifficultyFunc()
        {
            if (Game.GameSettings.DifficultyLevel == Settings.Difficulty.eEasy)
                Game.GameSettings.DifficultyLevel = Settings.Difficulty.eHard;
            else
                Game.GameSettings.DifficultyLevel = Settings.Difficulty.eEasy;

            Game.GameSettings.Save();
            if (!Game.GameMan.NetworkGame)
                Game.GameMan.DifficultyLevel = Game.GameSettings.DifficultyLevel;
        }

        /// <summary>
        /// Flips StatGatheringAllowed and saves the settings straight away.
        /// </summary>
        void ToggleStatGathering()
        {
            if (Game.GameSettings.StatGatheringAllowed == true)
                Game.GameSettings.StatGatheringAllowed = false;
            else
                Game.GameSettings.StatGatheringAllowed = true;

            Game.GameSettings.Save();
        }

        /// <summary>
        /// Flips RumbleOn and saves the settings straight away.
        /// </summary>
        void ToggleRumbleFunc()
        {
            if (Game.GameSettings.RumbleOn == true)
                Game.GameSettings.RumbleOn = false;
            else
                Game.GameSettings.RumbleOn = true;

            Game.GameSettings.Save();
        }

        void ChangeResFunc()
        {
        }

        /// <summary>
        /// Shows the two update-available lines. When the dialog is continued, BailToWebSite is the
        /// screen to go to.
        /// </summary>
        public void PopUpdateDialog()
        {
            ScreenToProgressTo = BailToWebSite;
            mDialogActive = Dialog.eActive;
            mHideDialog = false;
            mDialogContinueString = " Continue";
            mDialogText.Clear();
            mDialogText.Add(mUpdateAvailable);
            mDialogText.Add(mUpdateAvailable2);
        }

        /// <summary>
        /// Shows no dialog. It sets the browser-launch flag and URL on Game and then requests a
        /// quit.
        /// </summary>
        public void PopBuyDialog()
        {
            Game.LaunchBrowserOnBail = true;
            Game.BailURL = "http://www.gamestudio.example/buy.html";
            Game.GameMan.QuitRequested = true;
        }

        /// <summary>
        /// Shows one caller-supplied line. A null ScreenToProgressTo means no screen change
        /// follows.
        /// </summary>
        public void PopInfoDialog(string Message) 
        {
            ScreenToProgressTo = null;
            mHideDialog = false;
            mDialogActive = Dialog.eActive;
            mDialogContinueString = " Continue";
            mDialogText.Clear();
            mDialogText.Add(Message);
        }

        /// <summary>
        /// Same layout as PopInfoDialog but with the fixed mNotInDemo text.
        /// </summary>
        public void PopDialog()
        {
            ScreenToProgressTo = null;
            mHideDialog = false;
            mDialogActive = Dialog.eActive;
            mDialogContinueString = " Continue";
            mDialogText.Clear();
            mDialogText.Add(mNotInDemo);
        }

        /// <summary>
        /// ScreenToProgressTo is not touched here, so whatever screen was set before is still the
        /// one used after confirming.
        /// </summary>
        public void PopConfirmDialog()
        {
            mDialogActive = Dialog.eActive;
            mDialogContinueString = " Continue";
            mHideDialog = false;
            mDialogText.Clear();
            mDialogText.Add(mContentLost);
        }

        /// <summary>
        /// Clears the input buffer and switches the dialog into string-input mode. mDialogText is
        /// left as it was.
        /// </summary>
        public void PopStringInputDialog()
        {
            mDialogString = "";
            mDialogActive = Dialog.eActiveWithStringInput;
            mHideDialog = false;
            mDialogContinueString = " Continue";
        }

        void TestMenuFunc()
        {
        }

        /// <summary>
        /// Chooses the home team when HomeController is set and the away team otherwise. That
        /// team's formation is stored in PreSubForm and the pending substitution is reset to -1
        /// before the substitutes screen opens.
        /// </summary>
        void SubstitutePlayer()
        {
			var theTeam = Game.GameMan.HomeTeam;
			if ( !Game.MenuMan.HomeController )
				theTeam = Game.GameMan.AwayTeam;

            Game.MenuMan.PreSubForm = theTeam.mFormation;
            Game.MenuMan.PlayerToBeSubbedIndex = -1;
            ChangeToScreen(SubstitutesMenu);
		}

        /// <summary>
        /// The return target is set after the switch, so leaving the controls screen goes back to
        /// InGameMenu.
        /// </summary>
        void ShowControls( )
        {
            ChangeToScreen(ControllerScreen);
            ControllerScreen.mScreenToReturnTo = InGameMenu;
        }

        void ShowDebugMenu()
        {
            ChangeToScreen(DebugMenu);
        }

        /// <summary>
        /// In a network game, the server returns everyone to the lobby and a client abandons the
        /// game. A local game ends the match first and then opens the main menu.
        /// </summary>
        public void ReturnToFrontEnd()
        {
            if (Game.GameMan.NetworkGame)
            {
                if (Game.GameMan.GameNet.IAmServer)
                {
                    ReturnToLobby();
                }
                else
                {
                    Game.GameMan.GameNet.ClientAbandonGame();
                }
            }
            else
            {
                Game.GameMan.EndGame();
                ChangeToScreen(MainMenu);
            }
        }

        /// <summary>
        /// Only raises QuitRequested. The quit itself is handled wherever that flag is read.
        /// </summary>
        void QuitGame()
        {
            Game.GameMan.QuitRequested = true;
        }

        void PauseOnX()
        {
            Game.PauseOnXEnabled = true;
        }

        /// <summary>
        /// Sets the referee severity to exactly 1.0.
        /// </summary>
        void RoboRef()
        {
            Game.GameMan.mOfficials.mRefSeverity = 1.0f;
        }

        /// <summary>
        /// Flips the on-screen FPS display.
        /// </summary>
        void ShowFPS()
        {
            if (Game.OSDRend.mDisplayFPS)
                Game.OSDRend.mDisplayFPS = false;
            else
                Game.OSDRend.mDisplayFPS = true;
        }

        /// <summary>
        /// Switches the camera between Normal and Free, and any other mode is left as it is. The
        /// current menu is hidden in both cases.
        /// </summary>
        void DebugCamera()
        {
            if (Game.GameCamera.mMode == Camera.CameraMode.Normal)
                Game.GameCamera.mMode = Camera.CameraMode.Free;
            else if (Game.GameCamera.mMode == Camera.CameraMode.Free)
                Game.GameCamera.mMode = Camera.CameraMode.Normal;

            CurrentScreen.IsHidden = true;
        }

        /// <summary>
        /// In a network game the restart message is sent before the local reset. The menu is then
        /// hidden so play resumes.
        /// </summary>
        void ReSetGame()
        {
            if ( Game.GameMan.NetworkGame )
            {
                Game.GameMan.GameNet.SendRestartGame();
            }
            Game.GameMan.ReSet();
            CurrentScreen.IsHidden = true;
        }

        /// <summary>
        /// Hiding the current screen is all that resuming needs.
        /// </summary>
        void ContinueGame()
        {
            CurrentScreen.IsHidden = true;
        }
    }
}
