/*
 * Checks the state the shared started game reached on start-up: intro seen, loading done, first
 * screen showing and eight team definitions, then runs one more frame.
 */
using Xunit;

namespace Fitba.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private StartedGame mStarted;

        public StartTests(StartedGame started)
        {
            mStarted = started;
        }

        [Fact]
        public void GameLoadsItsContentShowsTheIntroAndReachesTheFirstScreen()
        {
            Assert.True(mStarted.SawIntro);
            Assert.True(Game.GameMan.LoadingCompleted);
            Assert.Same(Game.MenuMan.RantScreen, Game.MenuMan.CurrentScreen);
            Assert.Equal(8, Game.GameMan.TeamDefinitions.Count);
            mStarted.Game.RunOneFrame();
        }
    }
}
