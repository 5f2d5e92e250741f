using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Fitba.Tests
{
    /// <summary>
    /// The game, started once for all the tests that need it: it runs its own loop through the intro and the
    /// loading thread until the first screen is up, saving into a folder of its own.
    /// </summary>
    public class StartedGame
    {
        public Fitba.Game Game;
        public bool SawIntro;

        private class FirstScreenProbe : GameComponent
        {
            private StartedGame mOwner;

            public FirstScreenProbe(StartedGame owner) : base(owner.Game)
            {
                mOwner = owner;
            }

            public override void Update(GameTime gameTime)
            {
                // This is or-assigned, so one frame showing the intro is enough and it stays true
                // afterwards.
                mOwner.SawIntro |= Fitba.Game.MenuMan.mDisplayingIntro;
                // Past 600 seconds of game time the loop ends anyway, so a run that never leaves
                // the intro still returns.
                if (!Fitba.Game.MenuMan.mDisplayingIntro || gameTime.TotalGameTime.TotalSeconds > 600)
                {
                    Game.Exit();
                }
            }
        }

        public StartedGame()
        {
            // Each run saves into a new folder under the temp path.
            StorageDevice.RootFolder = Path.Combine(Path.GetTempPath(), "fitba-tests-" + Guid.NewGuid().ToString("N"));
            Game = new Fitba.Game();
            Game.Components.Add(new FirstScreenProbe(this));
            // Run blocks until the probe calls Exit.
            Game.Run();
        }

        /// <summary>
        /// Past the first screen to the main menu, which picks the storage device and loads the settings.
        /// </summary>
        public static void ToMainMenu()
        {
            // With both states cleared, no key counts as already held, so the first Press is seen
            // as new.
            Fitba.Game.LastKeyboardState = Fitba.Game.CurrentKeyboardState = new KeyboardState();
            if (Fitba.Game.MenuMan.CurrentScreen == Fitba.Game.MenuMan.RantScreen)
            {
                Press(Keys.Enter);
            }
            Fitba.Game.MenuMan.mDialogActive = MenuManager.Dialog.eInActive;
            Fitba.Game.MenuMan.ChangeToScreen(Fitba.Game.MenuMan.MainMenu);
            Fitba.Game.MenuMan.Update();
            Fitba.Game.MenuMan.Update();
        }

        /// <summary>
        /// Down to the item, then Enter.
        /// </summary>
        public static void Select(string item)
        {
            // At most 20 Down presses. Some item must be selected, or Find returns null.
            for (int n = 0; n < 20 && !Fitba.Game.MenuMan.CurrentScreen.Items.Find(i => i.IsSelected).Description.Equals(item); n++)
            {
                Press(Keys.Down);
            }
            Press(Keys.Enter);
        }

        /// <summary>
        /// One frame of the menus with these keys held, after a frame with the keys held before.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            Fitba.Game.LastKeyboardState = Fitba.Game.CurrentKeyboardState;
            Fitba.Game.CurrentKeyboardState = new KeyboardState(keys);
            Fitba.Game.MenuMan.Update();
            // A frame with nothing held follows, so the next Press of the same key is new.
            Fitba.Game.LastKeyboardState = Fitba.Game.CurrentKeyboardState;
            Fitba.Game.CurrentKeyboardState = new KeyboardState();
            Fitba.Game.MenuMan.Update();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<StartedGame>
    {
    }
}
