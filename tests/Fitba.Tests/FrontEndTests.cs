using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fitba.Tests
{
    [Collection("Game")]
    public class FrontEndTests
    {
        public FrontEndTests(StartedGame started)
        {
            if (Game.MenuMan.CurrentScreen == Game.MenuMan.RantScreen)
            {
                StartedGame.Press(Keys.Enter);
            }
            Game.MenuMan.ChangeToScreen(Game.MenuMan.MainMenu);
            Game.MenuMan.Update();
        }

        private static void Select(string item)
        {
            while (!Game.MenuMan.CurrentScreen.Items.Find(i => i.IsSelected).Description.Equals(item))
            {
                StartedGame.Press(Keys.Down);
            }
            StartedGame.Press(Keys.Enter);
        }

        [Fact]
        public void KeyboardMovesSelectsAndGoesBack()
        {
            Select("Options");
            Assert.Same(Game.MenuMan.OptionsMenu, Game.MenuMan.CurrentScreen);

            StartedGame.Press(Keys.Escape);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);

            Select("Credits");
            Assert.Same(Game.MenuMan.CreditMenu, Game.MenuMan.CurrentScreen);
            StartedGame.Press(Keys.Back);
            Assert.Same(Game.MenuMan.MainMenu, Game.MenuMan.CurrentScreen);
        }

        [Fact]
        public void OptionChangedWithTheKeyboardIsSavedAndLoadedBack()
        {
            Select("Options");
            Select("Half Length");
            int before = Game.GameSettings.HalfLength;

            StartedGame.Press(Keys.Right);

            Assert.NotEqual(before, Game.GameSettings.HalfLength);
            Settings loaded = new Settings();
            Settings.Load("UserSettings.xml", ref loaded);
            Assert.Equal(Game.GameSettings.HalfLength, loaded.HalfLength);
        }

        [Fact]
        public void StringDialogTakesTypedTextAndBackspace()
        {
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.CreditMenu;
            Game.MenuMan.PopStringInputDialog();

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
