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
                mOwner.SawIntro |= Fitba.Game.MenuMan.mDisplayingIntro;
                if (!Fitba.Game.MenuMan.mDisplayingIntro || gameTime.TotalGameTime.TotalSeconds > 600)
                {
                    Game.Exit();
                }
            }
        }

        public StartedGame()
        {
            StorageDevice.RootFolder = Path.Combine(Path.GetTempPath(), "fitba-tests-" + Guid.NewGuid().ToString("N"));
            Game = new Fitba.Game();
            Game.Components.Add(new FirstScreenProbe(this));
            Game.Run();
        }

        /// <summary>
        /// One frame of the menus with these keys held, after a frame with the keys held before.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            Fitba.Game.LastKeyboardState = Fitba.Game.CurrentKeyboardState;
            Fitba.Game.CurrentKeyboardState = new KeyboardState(keys);
            Fitba.Game.MenuMan.Update();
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
