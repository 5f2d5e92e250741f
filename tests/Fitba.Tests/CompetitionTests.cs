/*
 * Plays cups and leagues through the menus, as a player on the keyboard would. Only the human's
 * match is actually set up: PlayHumansMatch writes its score straight into the teams and jumps to
 * full time. AssertDrawOf checks each draw or fixture list. Between rounds and weeks, state is
 * wiped in memory and rebuilt from CupProgress.dat or LeagueProgress.dat, which proves what the
 * save files carry. The "Game" collection shares one started game, so the constructor first clears
 * any saved competition. Further tests call the round naming, fixture generation, random results
 * and table ordering directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fitba.Tests
{
    [Collection("Game")]
    public class CompetitionTests
    {
        public CompetitionTests(StartedGame started)
        {
            // Other tests in the collection leave the menus anywhere, so each one starts from the
            // main menu with no league info in memory.
            StartedGame.ToMainMenu();
            string folder = Game.SaveDevice.OpenContainer("Fitba").Path;       // each test starts with no competition
            File.Delete(Path.Combine(folder, "CupProgress.dat"));
            File.Delete(Path.Combine(folder, "LeagueProgress.dat"));
            Game.MenuMan.CurrLeagueCompInfo = new MenuManager.LeagueCompInfo();
            StartedGame.Select("Local Game");
        }

        // The human's match of the round: the keyboard takes the human's side and kicks off; at full time with
        // this score, Enter goes back to the front end as after any match, and the trial's buy prompt is dismissed.
        private static void PlayHumansMatch(int humanGoals, int otherGoals)
        {
            // AssertDrawOf ties this flag to the human being at home. It picks Left for the home
            // side or Right for the away side, so the keyboard always controls the human's team.
            bool home = Game.MenuMan.TeamSelectAllowHomeTeamChoice;
            StartedGame.Press(Keys.Enter);
            Assert.Same(Game.MenuMan.TeamSelect, Game.MenuMan.CurrentScreen);
            // After this press, the first Enter moves to the controller screen and the second
            // kicks off.
            StartedGame.Press(home ? Keys.Left : Keys.Right);
            StartedGame.Press(Keys.Enter);
            StartedGame.Press(Keys.Enter);
            Assert.True(Game.GameMan.GameActive);
            // The goals are placed by side, so the human's team ends with humanGoals whether it
            // plays home or away.
            Game.GameMan.HomeTeam.TeamScore = home ? humanGoals : otherGoals;
            Game.GameMan.AwayTeam.TeamScore = home ? otherGoals : humanGoals;
            // Setting FullTime skips the match itself; Enter at full time then runs the usual
            // end-of-match path.
            Game.GameMan.GameState = GameManager.eGameState.FullTime;
            StartedGame.Press(Keys.Enter);
            Assert.False(Game.GameMan.GameActive);
            StartedGame.Press(Keys.Escape);
        }

        /// <summary>
        /// For example, ties 4 needs exactly four results whose team indices, once sorted, are 0 to
        /// 7, each used once. No team may appear twice in the competition.
        /// </summary>
        private static void AssertDrawOf(int ties)
        {
            MenuManager mm = Game.MenuMan;
            List<int> drawn = new List<int>();
            Assert.Equal(ties, mm.CompResults.Count);
            for (int a = 0; a < ties; a++)
            {
                drawn.Add(mm.CompResults[a].HomeTeamIndex);
                drawn.Add(mm.CompResults[a].AwayTeamIndex);
            }
            Assert.Equal(Enumerable.Range(0, ties * 2), drawn.OrderBy(i => i));
            Assert.Equal(mm.TeamsInComp.Count, mm.TeamsInComp.Distinct().Count());
            // The human is always TeamsInComp[0], and must be drawn in the first tie.
            Assert.Contains(0, new[] { mm.CompResults[0].HomeTeamIndex, mm.CompResults[0].AwayTeamIndex });
            Assert.Equal(mm.CompResults[0].HomeTeamIndex == 0, mm.TeamSelectAllowHomeTeamChoice);
        }

        [Fact]
        public void CupRoundIsDrawnPlayedSavedAndContinued()
        {
            MenuManager mm = Game.MenuMan;
            mm.NumTeamsInComp = 6;                              // as a league of 6 leaves it
            StartedGame.Select("Cup Competition");
            Assert.Same(mm.QuickCupTeamSelect, mm.CurrentScreen);
            StartedGame.Press(Keys.Enter);                      // the human's team
            StartedGame.Press(Keys.Right);                      // 4 teams to 8
            Assert.Equal(8, mm.NumTeamsInComp);
            StartedGame.Select("Proceed");
            Assert.Same(mm.QuickCupAITeamSelect, mm.CurrentScreen);
            StartedGame.Press(Keys.P);                          // the other 7 picked at random
            Assert.Same(mm.CupInfoScreen, mm.CurrentScreen);
            Assert.Equal("Cup Quarter-Final Draw", mm.CupInfoScreen.Title);
            Assert.Equal(8, mm.TeamsInComp.Count);
            // 8 teams give 4 quarter-final ties.
            AssertDrawOf(4);
            TeamDef human = mm.TeamsInComp[0];
            // Copied before the round is played because the results' team indices point into this
            // order, and the next round replaces the list.
            List<TeamDef> round = new List<TeamDef>(mm.TeamsInComp);

            PlayHumansMatch(2, 1);
            Assert.Same(mm.CupResultsScreen, mm.CurrentScreen);
            List<TeamDef> winners = new List<TeamDef>();
            foreach (MenuManager.GameResult res in mm.CompResults)
            {
                // Penalties are counted in, so a cup tie is never level.
                Assert.NotEqual(res.HomeScore + res.HomePensScored, res.AwayScore + res.AwayPensScored);
                winners.Add(round[res.HomeScore + res.HomePensScored > res.AwayScore + res.AwayPensScored ? res.HomeTeamIndex : res.AwayTeamIndex]);
            }
            // The human's 2 goals must survive the simulation of the other ties, on whichever side
            // the human played.
            Assert.Equal(2, mm.CompResults[0].HomeTeamIndex == 0 ? mm.CompResults[0].HomeScore : mm.CompResults[0].AwayScore);

            StartedGame.Press(Keys.Enter);                      // next round
            Assert.Same(mm.CupInfoScreen, mm.CurrentScreen);
            Assert.Equal("Cup - Semi-Final", mm.CupInfoScreen.Title);
            Assert.Same(human, mm.TeamsInComp[0]);
            // Compared sorted by name because the next draw reorders the teams. Only the human is
            // held at index 0.
            Assert.Equal(winners.OrderBy(t => t.TeamName), mm.TeamsInComp.OrderBy(t => t.TeamName));
            AssertDrawOf(2);

            // as after a restart: nothing of the cup is left but CupProgress.dat
            mm.TeamsInComp.Clear();
            // Set to something other than the 8 the cup began with, so the 8 checked after
            // continuing must have come from the file.
            mm.NumTeamsInComp = 4;
            mm.ChangeToScreen(mm.SPMenu);
            StartedGame.Select("Cup Competition");
            Assert.Same(mm.CupChoiceScreen, mm.CurrentScreen);
            // 4 teams left means the semi-final.
            Assert.Equal(4, mm.SavedCupCompInfo.NumTeamsLeft);
            StartedGame.Select("Contine Cup In Progress");
            Assert.Same(mm.CupInfoScreen, mm.CurrentScreen);
            Assert.Equal("Cup - Semi-Final", mm.CupInfoScreen.Title);
            Assert.Equal(8, mm.NumTeamsInComp);
            Assert.Same(human, mm.TeamsInComp[0]);
            Assert.Equal(winners.OrderBy(t => t.TeamName), mm.TeamsInComp.OrderBy(t => t.TeamName));
            AssertDrawOf(2);

            // Losing 0-3 as the human ends the cup at the results screen.
            PlayHumansMatch(0, 3);                              // knocked out: the cup ends
            Assert.Same(mm.CupResultsScreen, mm.CurrentScreen);
            StartedGame.Press(Keys.Enter);
            Assert.Same(mm.MainMenu, mm.CurrentScreen);
        }

        // As after a restart: nothing of the league is left in the program but LeagueProgress.dat.
        private static void RestartAndContinueLeague()
        {
            // Every in-memory part of the league is emptied, so the choice screen and the restored
            // state can only come from the file.
            MenuManager mm = Game.MenuMan;
            mm.CurrLeagueCompInfo = new MenuManager.LeagueCompInfo();
            mm.TeamsInComp.Clear();
            mm.LeagueStandings.Clear();
            mm.ChangeToScreen(mm.SPMenu);
            StartedGame.Select("League Competition");
            Assert.Same(mm.LeagueChoiceScreen, mm.CurrentScreen);
            StartedGame.Select("Contine League In Progress");
            Assert.Same(mm.LeagueInfoScreen, mm.CurrentScreen);
        }

        [Fact]
        public void LeagueWeekIsPlayedTabledSavedAndContinued()
        {
            MenuManager mm = Game.MenuMan;
            StartedGame.Select("League Competition");
            Assert.Same(mm.LeagueTeamSelect, mm.CurrentScreen);
            StartedGame.Press(Keys.Enter);                      // the human's team
            // Left runs the size down to at most 4, so that one Right lands on the 6 that the next
            // line asserts.
            while (mm.NumTeamsInComp > 4)
            {
                StartedGame.Press(Keys.Left);
            }
            StartedGame.Press(Keys.Right);                      // 6 teams
            Assert.Equal(6, mm.NumTeamsInComp);
            StartedGame.Select("Proceed");
            Assert.Same(mm.LeagueAITeamSelect, mm.CurrentScreen);
            StartedGame.Press(Keys.P);
            Assert.Same(mm.LeagueInfoScreen, mm.CurrentScreen);
            Assert.Equal("League Fixtures - Week 1", mm.LeagueInfoScreen.Title);
            // 6 teams give 3 fixtures a week.
            AssertDrawOf(3);
            List<TeamDef> teams = new List<TeamDef>(mm.TeamsInComp);

            RestartAndContinueLeague();
            Assert.Equal("League Fixtures - Week 1", mm.LeagueInfoScreen.Title);
            // Assert.Equal on the lists checks the order too, not only which teams are in them.
            Assert.Equal(teams, mm.TeamsInComp);
            // The continued league is left and then picked up again from the main menu, before its
            // first match is played.
            StartedGame.Press(Keys.Escape);
            Assert.Same(mm.MainMenu, mm.CurrentScreen);
            StartedGame.Select("Local Game");
            StartedGame.Select("League Competition");
            StartedGame.Select("Contine League In Progress");

            PlayHumansMatch(3, 0);
            Assert.Same(mm.LeagueResultsScreen, mm.CurrentScreen);
            // The results of the first week leave WeekNo at 1, while the fixtures that follow are
            // titled "Week 2".
            Assert.Equal(1, mm.CurrLeagueCompInfo.WeekNo);
            StartedGame.Press(Keys.Enter);
            Assert.Same(mm.LeagueTableScreen, mm.CurrentScreen);
            Assert.Equal(6, mm.CurrLeagueStandings.Count);
            // LeagueStandings[0] is the human's team. A 3-0 win gives it 3 points and a goal
            // difference of +3.
            Assert.Equal(3, mm.LeagueStandings[0].Points());
            Assert.Equal(3, mm.LeagueStandings[0].GoalDifference());
            // Each row must have more points than the next, or equal points and at least its goal
            // difference.
            for (int i = 1; i < mm.CurrLeagueStandings.Count; i++)
            {
                MenuManager.LeagueResultsInfo a = mm.CurrLeagueStandings[i - 1], b = mm.CurrLeagueStandings[i];
                Assert.True(a.Points() > b.Points() || a.Points() == b.Points() && a.GoalDifference() >= b.GoalDifference());
            }

            StartedGame.Press(Keys.Enter);                      // next week
            Assert.Same(mm.LeagueInfoScreen, mm.CurrentScreen);
            Assert.Equal("League Fixtures - Week 2", mm.LeagueInfoScreen.Title);
            AssertDrawOf(3);

            RestartAndContinueLeague();
            Assert.Equal("League Fixtures - Week 2", mm.LeagueInfoScreen.Title);
            Assert.Equal(teams, mm.TeamsInComp);
            // After the reload, the standings still hold the human's win and point at the same
            // TeamDef object as before. Teams are matched to the loaded definitions, not copied.
            Assert.Equal(3, mm.LeagueStandings[0].Points());
            Assert.Same(teams[0], mm.LeagueStandings[0].TeamDefinition);
            AssertDrawOf(3);
            StartedGame.Press(Keys.Escape);
            Assert.Same(mm.MainMenu, mm.CurrentScreen);
        }

        [Fact]
        public void LeagueFileThatFailsToLoadIsLetGo()
        {
            // The file is cut off inside an element, so reading it as XML fails.
            string path = Path.Combine(Game.SaveDevice.OpenContainer("Fitba").Path, "LeagueProgress.dat");
            File.WriteAllText(path, "<LeagueCompInfo><NumTeams>");

            // Any exception is swallowed; the test only cares what happens to the file afterwards.
            Record.Exception(() => StartedGame.Select("League Competition"));

            // Opening with FileShare.None fails while any other handle is open. Success shows that
            // the failed load closed the file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void WinningTheFinalEndsTheCup()
        {
            MenuManager mm = Game.MenuMan;
            mm.TeamsInComp.Clear();
            // Two teams skip the selection screens and go straight to a final.
            mm.TeamsInComp.Add(Game.GameMan.TeamDefinitions[0]);
            mm.TeamsInComp.Add(Game.GameMan.TeamDefinitions[1]);
            mm.NumTeamsInComp = 2;
            mm.CupProceedToInfo();
            Assert.Equal("Cup Final Draw", mm.CupInfoScreen.Title);

            PlayHumansMatch(1, 0);
            Assert.Same(mm.CupResultsScreen, mm.CurrentScreen);
            StartedGame.Press(Keys.Enter);
            Assert.Same(mm.MainMenu, mm.CurrentScreen);
        }

        [Fact]
        public void RoundsAreNamedFromTheTeamsLeft()
        {
            MenuManager mm = Game.MenuMan;
            // The name depends on the teams left and the size of the cup. The last 8, 4 and 2 are
            // always named Quarter-Final, Semi-Final and Final. For 16 teams left, the round
            // counts up as the cup grows: first of 16, second of 32, third of 64.
            Assert.Equal("First Round", mm.GetRoundName2(16, 16));
            Assert.Equal("Quarter-Final", mm.GetRoundName2(8, 16));
            Assert.Equal("Semi-Final", mm.GetRoundName2(4, 16));
            Assert.Equal("Final", mm.GetRoundName2(2, 16));
            Assert.Equal("Second Round", mm.GetRoundName2(16, 32));
            Assert.Equal("Third Round", mm.GetRoundName2(16, 64));
        }

        [Fact]
        public void SeasonMeetsEveryOpponentHomeAndAwayThenEnds()
        {
            MenuManager mm = Game.MenuMan;
            // Both counts are set so FillFixturesForLeague can be called for any week without the
            // menus.
            mm.NumTeamsInComp = 6;
            mm.CurrLeagueCompInfo.NumTeams = 6;
            HashSet<(int, int)> games = new HashSet<(int, int)>();
            // 6 teams play 2 × (6 − 1) = 10 weeks.
            for (int week = 0; week < 10; week++)
            {
                mm.CurrLeagueCompInfo.WeekNo = week;
                mm.FillFixturesForLeague();
                AssertDrawOf(3);
                foreach (MenuManager.GameResult res in mm.CompResults)
                {
                    // HashSet.Add returns false on a repeat, so no home-and-away pairing may come
                    // up twice.
                    Assert.True(games.Add((res.HomeTeamIndex, res.AwayTeamIndex)));
                }
            }
            // 10 weeks of 3 games make 30, which is every ordered pair of 6 teams (6 × 5). Each
            // team hosts each other team once.
            Assert.Equal(30, games.Count);

            // WeekNo 10 is past the last week, so Enter on the table ends the league at the main
            // menu.
            mm.CurrLeagueCompInfo.WeekNo = 10;
            mm.ChangeToScreen(mm.LeagueTableScreen);
            StartedGame.Press(Keys.Enter);
            Assert.Same(mm.MainMenu, mm.CurrentScreen);
        }

        [Fact]
        public void OtherCupTiesAlwaysHaveAWinnerWhileLeagueGamesMayBeDrawn()
        {
            TeamDef home = Game.GameMan.TeamDefinitions[0], away = Game.GameMan.TeamDefinitions[1];
            MenuManager.GameResult res = new MenuManager.GameResult();
            bool drawn = false;
            // The league half relies on chance. In 200 random league games at least one must be a
            // draw, while every one of the 200 cup results must have a winner.
            for (int i = 0; i < 200; i++)
            {
                res.GenRandResult(home, away, true);
                Assert.NotEqual(res.HomeScore + res.HomePensScored, res.AwayScore + res.AwayPensScored);
                res.GenRandResult(home, away, false);
                drawn |= res.HomeScore == res.AwayScore;
            }
            Assert.True(drawn);
        }

        [Fact]
        public void TableIsOrderedByPointsGoalDifferenceGoalsWinsThenName()
        {
            // The comparer is a private type nested in MenuScreen, so it is found and created
            // through reflection.
            IComparer<MenuManager.LeagueResultsInfo> comparer = (IComparer<MenuManager.LeagueResultsInfo>)Activator.CreateInstance(
                typeof(MenuScreen).GetNestedType("LeagueStandingComparer", BindingFlags.NonPublic));
            List<TeamDef> defs = Game.GameMan.TeamDefinitions;
            // Two away wins put this team above the rest on points. The other five are built to
            // tie step by step.
            MenuManager.LeagueResultsInfo byPoints = new MenuManager.LeagueResultsInfo(defs.First(d => d.TeamName == "Scotland")) { AwayWins = 2 };
            // Ahead of the next three on goal difference, +1 against 0.
            MenuManager.LeagueResultsInfo byDifference = new MenuManager.LeagueResultsInfo(defs.First(d => d.TeamName == "England")) { HomeDraws = 3, AwayGoalsFor = 1 };
            // Level on goal difference at 0, but ahead on the 2 goals scored.
            MenuManager.LeagueResultsInfo byGoals = new MenuManager.LeagueResultsInfo(defs.First(d => d.TeamName == "Dundee")) { HomeDraws = 3, HomeGoalsFor = 2, HomeGoalsAgainst = 2 };
            // No goals and a goal difference of 0, like the two below, but 1 win to their none.
            MenuManager.LeagueResultsInfo byWins = new MenuManager.LeagueResultsInfo(defs.First(d => d.TeamName == "Wales")) { HomeWins = 1, HomeLosses = 2 };
            // Identical to the last row in every figure, so the names decide: this one sorts first
            // alphabetically.
            MenuManager.LeagueResultsInfo byName = new MenuManager.LeagueResultsInfo(defs.First(d => d.TeamName == "Aberdeen")) { HomeDraws = 3 };
            MenuManager.LeagueResultsInfo last = new MenuManager.LeagueResultsInfo(defs.First(d => d.TeamName == "Stirling")) { HomeDraws = 3 };
            // Listed in the exact reverse of the expected order, so every tie-break must move
            // something.
            List<MenuManager.LeagueResultsInfo> table = new List<MenuManager.LeagueResultsInfo> { last, byName, byWins, byGoals, byDifference, byPoints };

            table.Sort(comparer);

            Assert.Equal(new[] { byPoints, byDifference, byGoals, byWins, byName, last }, table);
        }
    }
}
