/*
 * Checks the front-end menus under keyboard input: moving, selecting, going back and scrolling the
 * credits. It also checks that a changed option is written to UserSettings.xml and can be read
 * back, that a broken settings file releases its handle, and how the string dialog handles typing
 * and Backspace. Each test starts from the main menu of the shared game.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fitba.Tests
{
    [Collection("Game")]
    public class FrontEndTests
    {
        public FrontEndTests(StartedGame started)
        {
            StartedGame.ToMainMenu();
        }

        [Fact]
        public void KeyboardMovesSelectsAndGoesBack()
        {
            StartedGame.Select("Options");
            Assert.Same(Game.MenuMan.OptionsMenu, Game.MenuMan.CurrentScreen);

            StartedGame.Press(Keys.Escape);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);

            StartedGame.Select("Credits");
            Assert.Same(Game.MenuMan.CreditMenu, Game.MenuMan.CurrentScreen);
            // A 100 ms elapsed time gives the credits scroll a frame length to move by.
            Game.CurrentGameTime = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(100));
            Game.MenuMan.ScrollPos = 1.0f;
            StartedGame.Press(Keys.Up);                         // scrolls back from the first press, as the pad does
            Assert.True(Game.MenuMan.ScrollPos < 1.0f);
            StartedGame.Press(Keys.Back);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);
        }

        [Fact]
        public void OptionChangedWithTheKeyboardIsSavedAndLoadedBack()
        {
            StartedGame.Select("Options");
            StartedGame.Select("Half Length");
            // The value is read before Right, to show that the press changed it.
            int before = Game.GameSettings.HalfLength;

            StartedGame.Press(Keys.Right);

            Assert.NotEqual(before, Game.GameSettings.HalfLength);
            Settings loaded = new Settings();
            // Loading into a new Settings object shows the change was written to the save folder
            // straight away.
            Settings.Load("UserSettings.xml", ref loaded);
            Assert.Equal(Game.GameSettings.HalfLength, loaded.HalfLength);
        }

        [Fact]
        public void SettingsFileThatFailsToLoadIsLetGo()
        {
            string path = Path.Combine(Game.SaveDevice.OpenContainer("Fitba").Path, "Broken.xml");
            File.WriteAllText(path, "<Settings><HalfLength>");
            Settings loaded = new Settings();

            Record.Exception(() => Settings.Load("Broken.xml", ref loaded));

            // FileShare.None succeeds only if the failed load closed the file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void StringDialogTakesTypedTextAndBackspace()
        {
            // The dialog moves to ScreenToProgressTo when Enter confirms it.
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.CreditMenu;
            Game.MenuMan.PopStringInputDialog();

            // Shift with F gives "F", while C and X without Shift give lowercase. D9 types "9",
            // and Back deletes the X, leaving "Fc 9".
            StartedGame.Press(Keys.LeftShift, Keys.F);
            StartedGame.Press(Keys.C);
            StartedGame.Press(Keys.Space);
            StartedGame.Press(Keys.D9);
            StartedGame.Press(Keys.X);
            StartedGame.Press(Keys.Back);
            Assert.Equal("Fc 9", Game.MenuMan.mDialogString);

            StartedGame.Press(Keys.Enter);
            Assert.Equal(MenuManager.Dialog.eInActive, Game.MenuMan.mDialogActive);
            Assert.Same(Game.MenuMan.CreditMenu, Game.MenuMan.CurrentScreen);
        }
    }
}
