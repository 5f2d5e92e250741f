using Microsoft.Xna.Framework;
using Xunit;

namespace Fitba.Tests
{
    public class StartTests
    {
        // Ends the game's own loop once the intro is over and the first screen is up.
        private class FirstScreenProbe : GameComponent
        {
            public bool SawIntro;

            public FirstScreenProbe(Microsoft.Xna.Framework.Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                SawIntro |= Fitba.Game.MenuMan.mDisplayingIntro;
                if (!Fitba.Game.MenuMan.mDisplayingIntro || gameTime.TotalGameTime.TotalSeconds > 60)
                {
                    Game.Exit();
                }
            }
        }

        [Fact]
        public void GameLoadsItsContentShowsTheIntroAndReachesTheFirstScreen()
        {
            Fitba.Game game = new Fitba.Game();
            FirstScreenProbe probe = new FirstScreenProbe(game);
            game.Components.Add(probe);
            game.Run();

            Assert.True(probe.SawIntro);
            Assert.True(Fitba.Game.GameMan.LoadingCompleted);
            Assert.Same(Fitba.Game.MenuMan.RantScreen, Fitba.Game.MenuMan.CurrentScreen);
            game.RunOneFrame();
            game.RunOneFrame();
        }
    }
}
