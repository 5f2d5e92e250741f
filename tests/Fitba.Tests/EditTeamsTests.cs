/*
 * Drives the team editor and its string dialog with simulated key and pad input. Trial mode blocks
 * the editor with a buy prompt; clearing Guide.IsTrialMode opens it. The main test makes a league
 * and a team and edits players, line-up, stadium and kit. It saves, then re-chooses the storage
 * device to reload definitions from disk and compares them with a default TeamDef. Finally it
 * deletes the team and league, and the finally block puts the trial flag and the home team back
 * for the other tests sharing the game.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fitba.Tests
{
    [Collection("Game")]
    public class EditTeamsTests
    {
        public EditTeamsTests(StartedGame started)
        {
            StartedGame.ToMainMenu();
            // A fixed 100 ms frame time, so anything the menus scale by elapsed time, such as
            // camera turning, moves by a fixed amount per press.
            Game.CurrentGameTime = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(100));
        }

        // Typed into the game's own string dialog, which shows on the desktop (no Guide keyboard here), then Enter.
        private static void Type(string text)
        {
            // The dialog must be both active with string input and shown, or the keys would go to
            // the screen behind it.
            Assert.Equal(MenuManager.Dialog.eActiveWithStringInput, Game.MenuMan.mDialogActive);
            Assert.False(Game.MenuMan.mHideDialog);
            foreach (char c in text)
            {
                // The Keys values for letters equal their uppercase character codes, so the cast
                // gives the key. An uppercase letter is pressed with LeftShift held.
                Keys key = (Keys)char.ToUpper(c);
                if (char.IsUpper(c))
                {
                    StartedGame.Press(Keys.LeftShift, key);
                }
                else
                {
                    StartedGame.Press(key);
                }
            }
            StartedGame.Press(Keys.Enter);
        }

        [Fact]
        public void EditTeamsInTheTrialGivesTheBuyDialogAndNoEditor()
        {
            StartedGame.Select("Edit Teams");

            // The buy dialog is shown over the main menu, with the dummy buy screen as where it
            // would lead.
            Assert.Equal(MenuManager.Dialog.eActive, Game.MenuMan.mDialogActive);
            Assert.Equal("In order to create your own teams", Game.MenuMan.mDialogText[0]);
            Assert.Same(Game.MenuMan.DummyBuyScreen, Game.MenuMan.ScreenToProgressTo);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);
            StartedGame.Press(Keys.Escape);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);
        }

        [Fact]
        public void TeamFileThatFailsToLoadIsLetGo()
        {
            string path = Path.Combine(Game.SaveDevice.OpenContainer("Fitba").Path, "Broken.xml");
            File.WriteAllText(path, "<TeamDef><TeamName>");

            // A cut-off XML team file loads as null rather than throwing.
            Assert.Null(TeamDef.Load(path));

            // Opening with FileShare.None succeeds only if the failed load released its handle.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void TeamEditedBehindTheGateIsSavedLoadedAtTheNextStartAndDeleted()
        {
            // A fresh TeamDef carries the default values that the loaded team is later compared
            // against.
            TeamDef before = new TeamDef();
            // Clearing the trial flag opens the editor. The finally block sets it back even if an
            // assert fails.
            Guide.IsTrialMode = false;
            try
            {
                StartedGame.Select("Edit Teams");
                Assert.Same(Game.MenuMan.EditTeamSelect, Game.MenuMan.CurrentScreen);
                StartedGame.Press(Keys.P);                      // a new league
                Type("Tests");
                StartedGame.Press(Keys.P);                      // the same name again is not a second league
                Type("Tests");
                // Typing a league name that already exists must not add a second division.
                Assert.Single(Game.GameMan.DivisionNames.FindAll(d => d == "Tests"));
                StartedGame.Press(Keys.S);                      // a new team in it
                Type("Rovers");
                StartedGame.Press(Keys.Enter);                  // "Save Successful"
                StartedGame.Press(Keys.Enter);
                Assert.Same(Game.MenuMan.EditMenu, Game.MenuMan.CurrentScreen);
                // The new team is set as the home team's definition, which the editor screens then
                // change.
                TeamDef team = Game.GameMan.HomeTeam.TeamDefinition;
                Assert.Equal("Rovers", team.TeamName);

                StartedGame.Select("Edit Players");
                StartedGame.Press(Keys.Up);                     // up on the empty list stays at its start
                StartedGame.Press(Keys.S);                      // two new players
                StartedGame.Press(Keys.S);
                StartedGame.Press(Keys.Enter);
                Assert.Same(Game.MenuMan.PlayerEditScreen, Game.MenuMan.CurrentScreen);
                // Automatic turning is switched off, so only the stick moves the camera.
                Game.MenuMan.PlayerEditRotateCamera = false;
                float camRot = Game.MenuMan.PlayerEditCameraRot;
                Game.CurrentPadState[0] = new GamePadState(new GamePadThumbSticks(Vector2.Zero, Vector2.UnitX), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
                // One frame of right stick and one of left stick at the same frame time must
                // cancel, leaving the rotation within 4 decimal places.
                StartedGame.Press();                            // the right stick turns the view as fast each way
                Game.CurrentPadState[0] = new GamePadState(new GamePadThumbSticks(Vector2.Zero, -Vector2.UnitX), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
                StartedGame.Press();
                Game.CurrentPadState[0] = new GamePadState();
                Assert.Equal(camRot, Game.MenuMan.PlayerEditCameraRot, 4);
                Game.MenuMan.PlayerEditRotateCamera = true;
                StartedGame.Select("Change Name");
                Type("Bob");
                StartedGame.Select("Role");
                // The first player's role is kept so the later check can show that Right changed
                // it.
                Formation.ePlayerRoles role = team.PlayerInfo[0].mRole;
                StartedGame.Press(Keys.Right);
                StartedGame.Press(Keys.Escape);
                StartedGame.Press(Keys.Escape);

                StartedGame.Select("Edit Line Up");
                StartedGame.Press(Keys.X);                      // the next formation
                // The first Enter selects the player just renamed Bob. Down and Enter then pick
                // the second player, so Bob ends up at index 1.
                StartedGame.Press(Keys.Enter);                  // Bob swapped with the second player
                StartedGame.Press(Keys.Down);
                StartedGame.Press(Keys.Enter);
                StartedGame.Press(Keys.Escape);

                StartedGame.Select("Edit Stadium");
                float camY = Game.MenuMan.CamRot.Y;
                Game.CurrentPadState[0] = new GamePadState(new GamePadThumbSticks(Vector2.Zero, Vector2.UnitY), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
                StartedGame.Press();                            // the right stick up turns the view as W does
                Game.CurrentPadState[0] = new GamePadState();
                Assert.True(Game.MenuMan.CamRot.Y < camY);
                StartedGame.Select("Stand Size");
                StartedGame.Press(Keys.Right);
                StartedGame.Press(Keys.Escape);

                StartedGame.Select("Edit Home Kit");
                StartedGame.Select("Change Shirt Style");
                // The colour is set just before the picker opens, so the check below tests that
                // the picker starts from the kit's own colour.
                Game.MenuMan.EditStrip.BaseShirtColor = new Color(200, 40, 120);   // red the most, then blue
                StartedGame.Select("Edit Shirt Colour");
                Assert.True(Game.MenuMan.mColorPickerActive);
                // Converting through the picker's sliders may shift the colour slightly, so blue
                // is only held near its 120.
                Assert.InRange(Game.MenuMan.EditStrip.BaseShirtColor.B, 115, 125); // the picker starts at the kit's colour
                StartedGame.Press(Keys.Right);                  // along the colour slider
                StartedGame.Press(Keys.Escape);
                Assert.False(Game.MenuMan.mColorPickerActive);
                // Black has no hue, so the hue pointer returns to 0.
                Game.MenuMan.SetSlidersFromColor(Color.Black);  // no hue in black: the hue pointer back at its start
                Assert.Equal(0.0f, Game.MenuMan.PointerXFrac);
                StartedGame.Press(Keys.Escape);

                StartedGame.Select("Save Changes");
                StartedGame.Press(Keys.Enter);                  // "Save Successful"
                StartedGame.Press(Keys.Escape);
                Assert.Same(Game.MenuMan.EditTeamSelect, Game.MenuMan.CurrentScreen);

                StartedGame.Press(Keys.Escape);                 // the storage device chosen again loads the teams as at the start
                StartedGame.Select("Options");
                StartedGame.Select("Change Storage Device");
                // Choosing the storage device again reloads every team definition from the save
                // folder, as happens at start-up.
                StartedGame.Press();
                TeamDef loaded = Game.GameMan.TeamDefinitions.Find(t => t.TeamName == "Rovers");
                // A different object shows the team came from the saved file, not the edited copy
                // in memory.
                Assert.NotSame(team, loaded);
                Assert.Equal("Tests", loaded.LeagueName);
                Assert.Equal("Bob", loaded.PlayerInfo[1].mName);
                Assert.NotEqual(role, loaded.PlayerInfo[1].mRole);
                Assert.NotEqual(before.FormationName, loaded.FormationName);
                // Right on Stand Size made the first stand taller than the default.
                Assert.True(loaded.StandDefs[0].standheight > before.StandDefs[0].standheight);
                Assert.NotEqual(before.Kits[0].ShirtStyle, loaded.Kits[0].ShirtStyle);
                Assert.NotEqual(before.Kits[0].BaseShirtColor, loaded.Kits[0].BaseShirtColor);
                Assert.Equal(team.Kits[0].BaseShirtColor, loaded.Kits[0].BaseShirtColor);

                StartedGame.Select("Edit Teams");
                // Teams are saved under TeamDefs in a folder named after their league.
                string folder = Path.Combine(Game.SaveDevice.OpenContainer("Fitba").Path, "TeamDefs", "Tests");
                StartedGame.Press(Keys.Delete);                 // the team, confirmed
                StartedGame.Press(Keys.Enter);
                Assert.False(File.Exists(Path.Combine(folder, "Rovers.xml")));
                StartedGame.Press(Keys.Delete);                 // then its empty league
                StartedGame.Press(Keys.Enter);
                // Deleting the last team and then the league removes the league's folder and its
                // division name.
                Assert.False(Directory.Exists(folder));
                Assert.DoesNotContain("Tests", Game.GameMan.DivisionNames);
                StartedGame.Press(Keys.Escape);
                Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);
            }
            finally
            {
                Guide.IsTrialMode = true;
                // The test changed the home team's definition, so the home team is reset from the
                // first definition.
                Game.GameMan.HomeTeam.UpdateFromDef(Game.GameMan.TeamDefinitions[0]);
            }
        }
    }
}
