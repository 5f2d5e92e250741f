/*
 * Runs the cup and league flow of the menus: it builds the list of competing teams, shuffles it,
 * draws cup ties or round-robin league fixtures, moves the game on round by round, and saves or
 * loads progress as XML in the "Fitba" storage container. The methods share state on the manager:
 * TeamsInComp (the teams still in the competition), CompResults (this round's fixtures, as indexes
 * into TeamsInComp), NumTeamsInComp, LeagueStandings, CurrLeagueCompInfo, and the
 * TeamSelectAllowHome/AwayTeamChoice flags. Each entry point follows the same order: fill
 * TeamsInComp, shuffle it, save, fill CompResults, load HomeTeam and AwayTeam from fixture 0, then
 * change screen. The team the player picked sits at index 0 of TeamsInComp, the shuffle keeps it
 * there, and fixture 0 involves index 0 in both the cup draw and the league formula, so fixture 0
 * is the match the player plays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace Fitba
{
    public partial class MenuManager
    {
        #region Callback_Functions
        /// <summary>
        /// Adds up the team slot of every pad. ClearPadPositions sets each slot to -1, so a sum of
        /// minus the array length (for example every pad still at -1) together with a keyboard slot
        /// of -1 is treated as "nobody picked a side".
        /// </summary>
        void ProceedToControllerScreen()
        {
            int TotCont = 0;
            for (int a = 0; a < Game.GameMan.ControllerTeamArray.Length; a++)
                TotCont += Game.GameMan.ControllerTeamArray[a];
            // When the screen insists on a choice and nobody has picked a side, the button does
            // nothing and the player stays on team select.
            if (Game.MenuMan.TeamSelectForceAChoice && Game.GameMan.KeyboardTeamSelected == -1 && TotCont == -Game.GameMan.ControllerTeamArray.Length)
                return;
            //Not in GameMan as is needed for all controllers
            if (TotCont == -Game.GameMan.ControllerTeamArray.Length && Game.GameMan.KeyboardTeamSelected == -1 && !Game.GameMan.NetworkGame)
            {
                // Outside network games an unpicked start is allowed, but only after a warning
                // dialog. The target is stored in ScreenToProgressTo instead of changing screen,
                // so the controller screen opens once the dialog is continued.
                mDialogActive = Dialog.eActive;
                mHideDialog = false;
                mDialogText.Clear();
                mDialogContinueString = " Continue";
                mDialogText.Add(StartWithNoTeamSelectedString);
                mDialogText.Add(StartWithNoTeamSelectedString2);
                ScreenToProgressTo = ControllerScreen;
                ControllerScreen.mScreenToReturnTo = Game.MenuMan.CurrentScreen;//no backup!!
                return;
            }
            // The return screen is recorded before the change, while CurrentScreen is still the
            // screen we are leaving.
            ControllerScreen.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
            ChangeToScreen(ControllerScreen);
        }

        /// <summary>
        /// Resets the keyboard slot and every pad slot to -1, the "no team" value that
        /// ProceedToControllerScreen tests for.
        /// </summary>
        void ClearPadPositions()
        {
            Game.GameMan.KeyboardTeamSelected = -1;
            for (int a = 0; a < Game.GameMan.ControllerTeamArray.Length; a++)
                Game.GameMan.ControllerTeamArray[a] = -1;
        }

        /// <summary>
        /// A friendly lets both sides be picked and changed, does not force a choice, and returns
        /// to the main menu.
        /// </summary>
        void StartFriendlyFunc()
        {
            TeamSelect.Title = "Friendly";
            TeamSelect.mScreenToReturnTo = MainMenu;
            TeamSelectAllowHomeTeamChoice = true;
            TeamSelectAllowAwayTeamChoice = true;
            TeamSelectForceAChoice = false;
            TeamSelectAllowTeamChange = true;
            Game.GameMan.GameType = GameManager.eGameTypes.Friendly;
            ClearPadPositions();
            ChangeToScreen(TeamSelect);
        }
        #endregion

        /// <summary>
        /// Shuffles every team except index 0 with one sort. Each key holds random bits in its
        /// upper 20 bits and the team's original index in its low 12, so sorting orders the teams
        /// by the random part and the index is read back from the key afterwards. Key 0 is 0 and
        /// every other key is at least its own index (1 or more), so the player's team stays first.
        /// Indexes must fit in 12 bits, so fewer than 4096 teams. Example with 3 teams: keys [0,
        /// 0x5A3001, 0x12F002] sort to [0, 0x12F002, 0x5A3001], which gives the order 0, 2, 1.
        /// </summary>
        private void ShuffleTeamsInCompExceptFirst()
        {
            uint[] vals = new uint[TeamsInComp.Count];
            vals[0] = 0;
            for (uint a = 1; a < TeamsInComp.Count; a++)
            {
                vals[a] = (uint)(Game.GameMan.SetPieceRand.NextDouble() * uint.MaxValue);
                vals[a] = vals[a] & 0xFFFFF000;
                vals[a] |= a;
            }
            Array.Sort(vals);
            TeamsInCompShuffle.Clear();
            TeamsInCompShuffle.Add(TeamsInComp[0]);
            for (uint a = 1; a < TeamsInComp.Count; a++)
            {
                // Masks off the random bits to get back the original index stored in the low 12
                // bits.
                uint b = vals[a] & 0xFFF;
                TeamsInCompShuffle.Add(TeamsInComp[(int)b]);
            }
            // Copies the shuffled order back, because callers read TeamsInComp and not the shuffle
            // buffer.
            TeamsInComp.Clear();
            for (int a = 0; a < TeamsInCompShuffle.Count; a++)
                TeamsInComp.Add(TeamsInCompShuffle[a]);
        }

        #region Trigger_Controlling 
        /// <summary>
        /// Runs after a cup match. It decides from fixture 0 whether the player's side went
        /// through, then either ends the cup or advances the winners and draws the next round.
        /// </summary>
        void CupProceedToInfoNextRound()
        {
            //are we playing in the next round?
            bool InNextRound = true;
            // Goals and penalties are added together. A home total that is strictly higher means
            // the home side won; a level total falls to the else branch and counts as an away win,
            // the same rule the winner loop below uses.
            if (Game.MenuMan.CompResults[0].HomePensScored + Game.MenuMan.CompResults[0].HomeScore 
                > Game.MenuMan.CompResults[0].AwayPensScored + Game.MenuMan.CompResults[0].AwayScore)
            {
                // A home win keeps the player in only if the player controlled the home side (the
                // side chosen during the draw). Otherwise the player is in only if they controlled
                // the away side.
                if (Game.MenuMan.TeamSelectAllowHomeTeamChoice)
                    InNextRound = true;
                else
                    InNextRound = false;
            }
            else if (Game.MenuMan.TeamSelectAllowAwayTeamChoice)
                InNextRound = true;
            else
                InNextRound = false;
            
            // Two or fewer teams means the final has just been played. Either that or a lost tie
            // ends the cup and returns to the main menu.
            if (TeamsInComp.Count <= 2 || InNextRound==false)
            {
                ChangeToScreen(MainMenu);
                return;
            }

            ClearPadPositions();

            // Keeps a copy of this round's order, because the HomeTeamIndex and AwayTeamIndex
            // values in CompResults point into it.
            TeamsInCompLastRound.Clear();
            for (int a = 0; a < TeamsInComp.Count; a++)
                TeamsInCompLastRound.Add(TeamsInComp[a]);

            TeamsInComp.Clear();
            // Takes one winner per fixture, in fixture order. Fixture 0's winner is the player's
            // team (checked above), so it lands at index 0 again. Example: 8 teams give 4 fixtures
            // and 4 winners.
            for (int a = 0; a < (TeamsInCompLastRound.Count / 2); a++)
            {
                if (CompResults[a].HomeScore + CompResults[a].HomePensScored
                    > CompResults[a].AwayScore + CompResults[a].AwayPensScored)
                    TeamsInComp.Add(TeamsInCompLastRound[CompResults[a].HomeTeamIndex]);
                else
                    TeamsInComp.Add(TeamsInCompLastRound[CompResults[a].AwayTeamIndex]);
            }
            // Saves the winners before they are shuffled and drawn. An interrupted cup therefore
            // resumes with the right teams left, and SaveCupProgress skips the save when fewer
            // than two remain.
            SaveCupProgress();
            ShuffleTeamsInCompExceptFirst();
            CompResults.Clear();
            // Draws ties from the shuffled list as pairs of neighbours: fixture a is index 2a
            // against index 2a+1. With 8 teams that gives (0,1), (2,3), (4,5), (6,7).
            for (int a = 0; a < TeamsInComp.Count / 2; a++)
            {
                GameResult res = new GameResult();
                if (a == 0)
                {
                    // Only the player's tie picks a venue at random. The side flags follow the
                    // venue, so team select lets the player control only their own team.
                    if (Game.MenuMan.CupRand.NextDouble()<0.5)
                    {
                        TeamSelectAllowHomeTeamChoice = true;
                        TeamSelectAllowAwayTeamChoice = false;
                        res.HomeTeamIndex = 0;
                        res.AwayTeamIndex = 1;
                    }
                    else
                    {
                        TeamSelectAllowHomeTeamChoice = false;
                        TeamSelectAllowAwayTeamChoice = true;
                        res.HomeTeamIndex = 1;
                        res.AwayTeamIndex = 0;
                    }
              }
                else
                {
                    res.HomeTeamIndex = a * 2;
                    res.AwayTeamIndex = a * 2 + 1;
                }
                CompResults.Add(res);
            }
            // The match about to be played is fixture 0, so its two teams are loaded into the
            // game's home and away sides.
            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex]);
            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex]);
            CupInfoScreen.Title = "Cup - " + GetRoundName();
            Game.GameMan.GameType = GameManager.eGameTypes.QuickCupGame;
            CupInfoScreen.mScreenToReturnTo = MainMenu;
            ChangeToScreen(CupInfoScreen);     
        }

        void LeagueProceedToTable()
        {
            ChangeToScreen(LeagueTableScreen);
        }

        void LeagueProceedToInfoNextRound()
        {
            // A double round robin of N teams lasts (N-1)*2 weeks. With 4 teams that is 6 weeks,
            // and reaching that week number means the league is over.
            if (CurrLeagueCompInfo.WeekNo == (CurrLeagueCompInfo.NumTeams - 1) * 2)
            {
                ChangeToScreen(MainMenu);
                return;
            }
            ClearPadPositions();
            // Saves before building the fixtures for the current WeekNo. WeekNo itself is not
            // changed here.
            SaveLeagueProgress();
            FillFixturesForLeague();
            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex]);
            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex]);
            LeagueInfoScreen.Title = "League Fixtures - Week " + (CurrLeagueCompInfo.WeekNo + 1).ToString();
            Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
            LeagueInfoScreen.mScreenToReturnTo = MainMenu;
            ChangeToScreen(LeagueInfoScreen);

        }

        /// <summary>
        /// Does nothing for an empty squad, since PlayerSelectIndex would have no player to point
        /// at.
        /// </summary>
        void ProceedToPlayerEdit()
        {
            if (Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo.Count > 0)
            {
                Game.PitchRend.mActive = true;
                // The player model is a single Player that is created on first use and reused
                // afterwards. Only its Info is swapped to the selected squad member.
                Game.PitchRend.InitializeStandDefinitions();//Needed for team exact faces
                if (Game.MenuMan.EditBody == null)
                    EditBody = new Player(true);
                EditBody.Info = Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex];
                Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].SanityCheck();
                //Incase people mess with them, though now they are off list in customscreen

                if (EditBody.Info.mRole == Formation.ePlayerRoles.GoalKeeper)
                    Game.MenuMan.EditStrip = Game.GameMan.HomeTeam.TeamDefinition.GKKits[0];
                else
                    Game.MenuMan.EditStrip = Game.GameMan.HomeTeam.TeamDefinition.Kits[0];
                // Goalkeepers get the first goalkeeper kit and everyone else gets the first
                // outfield kit; the shirt texture is then rebuilt for the chosen strip.
                Game.GameMan.HomeTeam.UpdateShirtTex(EditBody);
                PlayerEditScreen.Title = "Player Edit: " 
                    + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName
                    + " (" + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo.ToString() + ")"; ;
                ChangeToScreen(PlayerEditScreen);
            }
        }

        /// <summary>
        /// Toggles the highlighted team in or out of the cup. A team that is already picked is
        /// removed, except the team at index 0, which is the player's own and cannot be dropped. A
        /// new team is added only while the list is short of NumTeamsInComp.
        /// </summary>
        void CupProceedToOptionsIfFull()
        {
            if (CurrentScreen.IsAlreadySelected(Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex]))
            {
                //unselect if already there
                if (Game.MenuMan.TeamsInComp[0] != Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex])
                    Game.MenuMan.TeamsInComp.Remove(Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex]);//Unselect
                return;
            }
            if (Game.MenuMan.TeamsInComp.Count < Game.MenuMan.NumTeamsInComp)
                Game.MenuMan.TeamsInComp.Add(Game.GameMan.TeamDefinitions[Game.MenuMan.CompTeamSelectIndex]);
          }
        
        /// <summary>
        /// Starts a new cup list with the player's chosen team as its only entry, so it holds index
        /// 0 for the whole competition.
        /// </summary>
        void CupProceedToOptions()
        {
            TeamsInComp.Clear();
            TeamsInComp.Add(Game.GameMan.TeamDefinitions[CompTeamSelectIndex]);
            ChangeToScreen(CupOptionsScreen);
            CupOptionsScreen.ReSetCompTeamSelectIndex();

        }

        /// <summary>
        /// Same start as for a cup. League sizes are chosen on the options screen, and empty places
        /// are filled later by LeagueProceedToInfo.
        /// </summary>
        void LeagueProceedToOptions()
        {
            TeamsInComp.Clear();
            TeamsInComp.Add(Game.GameMan.TeamDefinitions[CompTeamSelectIndex]);
            ChangeToScreen(LeagueOptionsScreen);
        }
        
        /// <summary>
        /// Editing is allowed only when the division index is above 1. A copy of the team
        /// definition goes into PreEditDef before the edit menu opens, so the state from before the
        /// edit is kept.
        /// </summary>
        void ProceedToEdit()
        {
            if(Game.MenuMan.CompTeamCurrentDivisionSelectIndex>1)
            {
                Game.GameMan.HomeTeam.TeamDefinition = Game.GameMan.TeamDefinitions[CompTeamSelectIndex];
                Game.PitchRend.InitializeStandDefinitions();
                Game.GameMan.HomeTeam.TeamDefinition.CopyTo(PreEditDef);
                ChangeToScreen(EditMenu);
            }
        }

        void CupProceedToOpponentSelect()
        {
            ChangeToScreen(QuickCupAITeamSelect);
        }

        void LeagueProceedToOpponentSelect()
        {
            ChangeToScreen(LeagueAITeamSelect);
        }
   

        /// <summary>
        /// Names the current round from the number of teams still in the cup and the size the cup
        /// started with.
        /// </summary>
        String GetRoundName()
        {
           return GetRoundName2(TeamsInComp.Count, Game.MenuMan.NumTeamsInComp);
        }

        /// <summary>
        /// The fixed names for 2, 4 and 8 teams are checked first, so in an 8-team cup the first
        /// round is the "Quarter-Final". Other counts are named by how many times the starting size
        /// has been halved: a 64-team cup goes First Round at 64, Second at 32, Third at 16. A
        /// count that fits none of these returns an empty string.
        /// </summary>
        public string GetRoundName2(int NumTeams, int OrigNumTeams)
        {
            if (NumTeams == 2)
                return "Final";
            if (NumTeams == 4)
                return "Semi-Final";
            if (NumTeams == 8)
                return "Quarter-Final";
            if (NumTeams == OrigNumTeams)
                        return "First Round";
            if(NumTeams == OrigNumTeams/2)
                        return "Second Round";
            if(NumTeams == OrigNumTeams/4)
                        return "Third Round";
            if(NumTeams == OrigNumTeams/8)
                        return "Fourth Round";
            if(NumTeams == OrigNumTeams/16)
                        return "Fifth Round";
            if(NumTeams == OrigNumTeams/32)
                        return "Sixth Round";
            if(NumTeams == OrigNumTeams/64)
                        return "Seventh Round";
            return "";
        }

        /// <summary>
        /// Writes the league to LeagueProgress.dat. It shows a dialog and saves nothing when there
        /// is no connected save device. File.Create replaces any earlier save.
        /// </summary>
        void SaveLeagueProgress()
        {
            string filename = "LeagueProgress.dat";

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string FullPath = Path.Combine(container.Path, filename);
            Stream s = File.Create(FullPath);
            // The serializer is told about TeamDef and LeagueResultsInfo as extra types, because
            // it cannot find them from LeagueCompInfo's declared members alone.
            Type[] ExtraTypes = new Type[2];
            ExtraTypes[0] = typeof(TeamDef);
            ExtraTypes[1] = typeof(LeagueResultsInfo);
            XmlSerializer serializer = new XmlSerializer(typeof(LeagueCompInfo), ExtraTypes);
            // Only each team's name and league are stored. Loading finds the team definitions
            // again by these two names. LeagueStandings must have an entry for every team, in the
            // same order as TeamsInComp.
            CurrLeagueCompInfo.LeagueTeamInfo = new CompTeamInfo[TeamsInComp.Count];
            CurrLeagueCompInfo.LeagueStandings = new LeagueResultsInfo[TeamsInComp.Count];
            for (int a = 0; a < TeamsInComp.Count; a++)
            {
                CurrLeagueCompInfo.LeagueTeamInfo[a] = new CompTeamInfo();
                CurrLeagueCompInfo.LeagueTeamInfo[a].LeagueName = TeamsInComp[a].LeagueName;
                CurrLeagueCompInfo.LeagueTeamInfo[a].TeamName = TeamsInComp[a].TeamName;
                CurrLeagueCompInfo.LeagueStandings[a] = LeagueStandings[a];
            }
            serializer.Serialize(s, CurrLeagueCompInfo);
            s.Close();
            container.Dispose();
        }

        /// <summary>
        /// Writes the cup's remaining teams to CupProgress.dat, together with the starting size so
        /// round names can be worked out after loading.
        /// </summary>
        void SaveCupProgress()
        {
            string filename = "CupProgress.dat";

            // A list of fewer than two teams means the cup has just been won, so there is nothing
            // left to save.
            if (TeamsInComp.Count < 2)
                return;//Just been won

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string FullPath = Path.Combine(container.Path, filename);
            Stream s = File.Create(FullPath);
            XmlSerializer serializer = new XmlSerializer(typeof(CupCompInfo));
            CupCompInfo info = new CupCompInfo();
            info.NumTeams = NumTeamsInComp;
            info.NumTeamsLeft = TeamsInComp.Count;
            info.CupTeamInfo = new CompTeamInfo[TeamsInComp.Count];
            for (int a = 0; a < TeamsInComp.Count; a++)
            {
                info.CupTeamInfo[a] = new CompTeamInfo();
                info.CupTeamInfo[a].LeagueName = TeamsInComp[a].LeagueName;
                info.CupTeamInfo[a].TeamName = TeamsInComp[a].TeamName;
            }
            serializer.Serialize(s, info);
            s.Close();
            container.Dispose();
        }
        #endregion

        /// <summary>
        /// Builds one week of league fixtures by the circle method. Index 0 stays fixed and plays
        /// every other team once per round, while indexes 1 to N-1 rotate by Round. Even weeks play
        /// rounds 0, 1, 2 and so on with index 0 at home. Odd weeks replay the rounds in reverse
        /// order with the venues swapped.
        /// </summary>
        public void FillFixturesForLeague()
        {
            CompResults.Clear();
            int Round=0;
            if ((CurrLeagueCompInfo.WeekNo & 1) == 0)
            {
                // Example with 4 teams: Round 0 gives 0 v 3 and 1 v 2; Round 1 gives 0 v 2 and 3 v
                // 1; Round 2 gives 0 v 1 and 2 v 3. Every pair meets once.
                Round = CurrLeagueCompInfo.WeekNo / 2;
                TeamSelectAllowHomeTeamChoice = true;
                TeamSelectAllowAwayTeamChoice = false;
                for (int a = 0; a < Game.MenuMan.NumTeamsInComp / 2; a++)
                {
                    GameResult res = new GameResult();
                    if (a == 0)
                    {
                        res.HomeTeamIndex = 0;
                        res.AwayTeamIndex = Game.MenuMan.NumTeamsInComp - Round - 1;
                    }
                    else
                    {
                        // The other home index rotates backwards by Round through 1 to N-1. When a
                        // is not above Round it wraps around from the top end.
                        if (a > Round)
                            res.HomeTeamIndex = a - Round;
                        else
                            res.HomeTeamIndex = Game.MenuMan.NumTeamsInComp - 1 - (Round - a);
                        res.AwayTeamIndex = Game.MenuMan.NumTeamsInComp - Round - 1 - a;
                        // An away index of 0 or less has run past the rotating range, so it wraps
                        // by N-1. For Round 2 with 4 teams, a = 1 gives 0, which becomes 3.
                        if (res.AwayTeamIndex <= 0)
                            res.AwayTeamIndex += Game.MenuMan.NumTeamsInComp - 1;
                    }
                    CompResults.Add(res);
                }
            }
            else
            {
                // For odd weeks this reverses the round order. With 4 teams, weeks 1, 3 and 5 give
                // Round (6-1-1)/2 = 2, (6-3-1)/2 = 1 and (6-5-1)/2 = 0.
                Round = (CurrLeagueCompInfo.NumTeams-1)*2 - CurrLeagueCompInfo.WeekNo -1;
                Round /= 2;
                TeamSelectAllowHomeTeamChoice = false;
                TeamSelectAllowAwayTeamChoice = true;
                for (int a = 0; a < Game.MenuMan.NumTeamsInComp / 2; a++)
                {
                    GameResult res = new GameResult();
                    if (a == 0)
                    {
                        res.AwayTeamIndex = 0;
                        res.HomeTeamIndex = Game.MenuMan.NumTeamsInComp - Round - 1;
                    }
                    else
                    {
                        if (a > Round)
                            res.AwayTeamIndex = a - Round;
                        else
                            res.AwayTeamIndex = Game.MenuMan.NumTeamsInComp - 1 - (Round - a);
                        res.HomeTeamIndex = Game.MenuMan.NumTeamsInComp - Round - 1 - a;
                        if (res.HomeTeamIndex <= 0)
                            res.HomeTeamIndex += Game.MenuMan.NumTeamsInComp - 1;
                    }
                    CompResults.Add(res);
                }
            }
        }
      
        /// <summary>
        /// Starts a new league. Empty places are filled with random teams not yet in the list; then
        /// the teams are shuffled, the standings are set up, the first week's fixtures are built,
        /// and the league is saved.
        /// </summary>
        public void LeagueProceedToInfo()
        {
            //fill up AI with random teams if need be
            for (int a = Game.MenuMan.TeamsInComp.Count; a < Game.MenuMan.NumTeamsInComp; a++)
            {
                TeamsInComp.Add(GetRandTeamForComp());
            }
 
            // Standings are built after the shuffle so that standing a belongs to TeamsInComp[a].
            // SaveLeagueProgress depends on that matching order.
            LeagueStandings.Clear();
            ShuffleTeamsInCompExceptFirst();
            for (int a=0; a<Game.MenuMan.TeamsInComp.Count; a++)
                LeagueStandings.Add(new LeagueResultsInfo(Game.MenuMan.TeamsInComp[a]));
            FillFixturesForLeague();
            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex]);
            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex]);
            LeagueInfoScreen.Title="League Fixtures - Week " + (CurrLeagueCompInfo.WeekNo + 1).ToString();
            // The stored team count and week are set before the save, so the file holds the size
            // that was actually used and week 0.
            CurrLeagueCompInfo.NumTeams = TeamsInComp.Count;
            CurrLeagueCompInfo.WeekNo = 0;
            SaveLeagueProgress();
            Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
            LeagueInfoScreen.mScreenToReturnTo = LeagueAITeamSelect;
            ChangeToScreen(LeagueInfoScreen);
        }
        /// <summary>
        /// Starts a new cup. Empty places are filled with random teams, the list is shuffled, the
        /// draw is saved, and the first round is drawn in the same way as
        /// CupProceedToInfoNextRound.
        /// </summary>
        public void CupProceedToInfo()
        {
            //fill up AI with random teams if need be
            for (int a = Game.MenuMan.TeamsInComp.Count; a < Game.MenuMan.NumTeamsInComp; a++)
            {
                TeamsInComp.Add(GetRandTeamForComp());
            }
            ShuffleTeamsInCompExceptFirst();
            SaveCupProgress();
            CompResults.Clear();
            for (int a = 0; a < Game.MenuMan.NumTeamsInComp / 2; a++)
            {
                GameResult res = new GameResult();
                if (a == 0)
                {
                    if (Game.MenuMan.CupRand.NextDouble() < 0.5)
                    {
                        TeamSelectAllowHomeTeamChoice = true;
                        TeamSelectAllowAwayTeamChoice = false;
                        res.HomeTeamIndex = 0;
                        res.AwayTeamIndex = 1;
                    }
                    else
                    {
                        TeamSelectAllowHomeTeamChoice = false;
                        TeamSelectAllowAwayTeamChoice = true;
                        res.HomeTeamIndex = 1;
                        res.AwayTeamIndex = 0;
                    }
                }
                else
                {
                    res.HomeTeamIndex = a * 2;
                    res.AwayTeamIndex = a * 2 + 1;
                }
                CompResults.Add(res);
            }
            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex]);
            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex]);
            // Backing out of the draw screen returns to opponent selection, because no match has
            // been played yet.
            CupInfoScreen.Title = "Cup " + GetRoundName() + " Draw";
            CupInfoScreen.mScreenToReturnTo = QuickCupAITeamSelect;
            Game.GameMan.GameType = GameManager.eGameTypes.QuickCupGame;
            ChangeToScreen(CupInfoScreen);
        }

        #region ChangeFunctions
        /// <summary>
        /// Left halves the cup size and right doubles it. The cup starts at 4 teams, so stepping
        /// this way keeps the size a power of two, which the knock-out rounds need.
        /// </summary>
        void ChangeNumTeamsInCup()
        {
            if (LeftDeBounce())
                ChangeNumCupTeamsDir(-1);
            else if (RightDeBounce())
                ChangeNumCupTeamsDir(1);
        }

        void ChangeNumCupTeams()
        {
            ChangeNumCupTeamsDir(1);
        }

        /// <summary>
        /// Doubling is undone if the result would need more teams than exist. For example, with 20
        /// definitions the size stops at 16, since 32 is too many. Halving stops at a floor of 4.
        /// </summary>
        void ChangeNumCupTeamsDir(int dir)
        {
            if (dir > 0)
            {
                NumTeamsInComp *= 2;
                if (NumTeamsInComp > Game.GameMan.TeamDefinitions.Count)
                    NumTeamsInComp /= 2;//No choice
            }
            else
            {
                NumTeamsInComp /= 2;
                if (NumTeamsInComp < 4)
                    NumTeamsInComp = 4;
            }
        }

        void ChangeNumTeamsInLeague()
        {
            if (LeftDeBounce())
                ChangeNumLeagueTeamsDir(-1);
            else if (RightDeBounce())
                ChangeNumLeagueTeamsDir(1);
        }

        /// <summary>
        /// League sizes move in steps of two, keeping the even count that gives N/2 fixtures each
        /// week. The size stays between 4 and the number of team definitions.
        /// </summary>
        void ChangeNumLeagueTeamsDir(int dir)
        {
            if (dir > 0)
            {
                NumTeamsInComp+=2;
                if (NumTeamsInComp > Game.GameMan.TeamDefinitions.Count)
                    NumTeamsInComp-=2;//No choice
            }
            else
            {
                NumTeamsInComp -=2;
                if (NumTeamsInComp < 4)
                    NumTeamsInComp = 4;
            }
        }
       #endregion

        #region TeamSelectFunctions
        /// <summary>
        /// Backing out goes to league team selection only in week 0; later weeks return to the main
        /// menu. The player must pick a side and cannot change teams.
        /// </summary>
        void LeagueProceedToTeamSelect()
        {
            ClearPadPositions();
            TeamSelect.Title = "League Game";
            if (CurrLeagueCompInfo.WeekNo == 0)
                TeamSelect.mScreenToReturnTo = LeagueTeamSelect;
            else
                TeamSelect.mScreenToReturnTo = MainMenu;
            TeamSelectForceAChoice = true;
            TeamSelectAllowTeamChange = false;
            ChangeToScreen(TeamSelect);
        }

        /// <summary>
        /// A full list means the first round, where backing out returns to opponent selection. In
        /// later rounds it returns to the main menu.
        /// </summary>
        void CupProceedToTeamSelect()
        {
            ClearPadPositions();
            TeamSelect.Title = "Cup - " + GetRoundName();
            if (TeamsInComp.Count == Game.MenuMan.NumTeamsInComp)
                TeamSelect.mScreenToReturnTo = QuickCupAITeamSelect;
            else
                TeamSelect.mScreenToReturnTo = MainMenu;
            TeamSelectForceAChoice = true;
            TeamSelectAllowTeamChange = false;
            ChangeToScreen(TeamSelect);
        }

        #endregion

        #region QuickMatch
        /// <summary>
        /// Picks a random team. When there are no more definitions than teams in the competition,
        /// any definition may come back, including one already in. Otherwise the loop retries until
        /// it draws a definition not in the list. The list is shorter than the definitions in that
        /// case, so at least one such definition exists.
        /// </summary>
        TeamDef GetRandTeamForComp()
        {
            int NumTeams = Game.GameMan.TeamDefinitions.Count;
            if (NumTeams <= TeamsInComp.Count)
            {
                int RandVal = (int)((float)Game.MenuMan.CupRand.NextDouble() * NumTeams);
                // A float product that rounds up to NumTeams would be out of range, so it is
                // folded back to 0. The loop below simply discards such a draw instead.
                if (RandVal == NumTeams)
                    RandVal = 0;
                return Game.GameMan.TeamDefinitions[RandVal];
            }
            while (true)
            {
                int RandTeam = (int)((float)Game.MenuMan.CupRand.NextDouble() * NumTeams);
                if (RandTeam < NumTeams)
                {
                    bool Alreadyin = false;
                    for (int a = 0; a < TeamsInComp.Count; a++)
                    {
                        if (TeamsInComp[a] == Game.GameMan.TeamDefinitions[RandTeam])
                            Alreadyin = true;
                    }
                    if (!Alreadyin)
                        return Game.GameMan.TeamDefinitions[RandTeam];
                }
            }
        }

        void StartQuickCup()
        {
            TeamsInComp.Clear();
            ChangeToScreen(QuickCupTeamSelect);
        }

        #endregion

        #region SaveChecking

        /// <summary>
        /// Reports true only when a save device is connected and CupProgress.dat exists. The
        /// container is disposed on both paths.
        /// </summary>
        bool CupInProgress()
        {
            string filename = "CupProgress.dat";

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                return false;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string FullPath = Path.Combine(container.Path, filename);
            
            if (File.Exists(FullPath))
            {
                container.Dispose();
                return true;
            }
            container.Dispose();
            return false;
        }

        bool LeagueInProgress()
        {
            string filename = "LeagueProgress.dat";

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                return false;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string FullPath = Path.Combine(container.Path, filename);

            if (File.Exists(FullPath))
            {
                container.Dispose();
                return true;
            }
            container.Dispose();

            return false;
        }
        /// <summary>
        /// A new cup resets the team list and the size of 4. If a saved cup exists, a confirmation
        /// dialog comes first and the team select screen is queued in ScreenToProgressTo to open
        /// after it.
        /// </summary>
        void StartNewCup()
        {           
            TeamsInComp.Clear();
            NumTeamsInComp = 4;
            if (CupInProgress())
            {
                PopConfirmDialog();
                ScreenToProgressTo = QuickCupTeamSelect;
            }
            else
                ChangeToScreen(QuickCupTeamSelect);
        }

        /// <summary>
        /// Same as for the cup; the week is also reset to 0 so the team select back target and the
        /// fixtures start at the beginning.
        /// </summary>
        void StartNewLeague()
        {           
            TeamsInComp.Clear();
            NumTeamsInComp = 4;
            CurrLeagueCompInfo.WeekNo = 0;
            if (LeagueInProgress())
            {
                PopConfirmDialog();
                ScreenToProgressTo = LeagueTeamSelect;
            }
            else
                ChangeToScreen(LeagueTeamSelect);
        }

        /// <summary>
        /// Without a saved cup it goes straight to team selection. With one, it reads the saved
        /// summary into SavedCupCompInfo for the choice screen without rebuilding TeamsInComp.
        /// </summary>
        void StartCup()
        {
            if (!CupInProgress())
            {
                TeamsInComp.Clear();
                NumTeamsInComp = 4;
                ChangeToScreen(QuickCupTeamSelect);
            }
            else
            {
                GetCupInfo();
                ChangeToScreen(CupChoiceScreen);
            }
        }
        #endregion

        /// <summary>
        /// Returns the first definition in list order with this league name, or null if none has
        /// it.
        /// </summary>
        public TeamDef GetFirstTeamInLeague(string LeagueName)
        {
            for (int b = 0; b < Game.GameMan.TeamDefinitions.Count; b++)
            {
                if (Game.GameMan.TeamDefinitions[b].LeagueName == LeagueName)
                {
                    return Game.GameMan.TeamDefinitions[b];
                }
            }
            return null;
        }

        /// <summary>
        /// Searches from the end, giving the last definition with this league name, or null.
        /// </summary>
        public TeamDef GetLastTeamInLeague(string LeagueName)
        {
            for (int b = Game.GameMan.TeamDefinitions.Count - 1; b >= 0; b--)
            {
                if (Game.GameMan.TeamDefinitions[b].LeagueName == LeagueName)
                {
                    return Game.GameMan.TeamDefinitions[b];
                }
            }
            return null;
        }

        #region Load_Save_CompFuncs
        
        /// <summary>
        /// Both names must match. Null means the saved team is not among the definitions loaded
        /// now.
        /// </summary>
        TeamDef GetTeamDef(string TeamName, string LeagueName)
        {
            for (int a = 0; a < Game.GameMan.TeamDefinitions.Count; a++)
            {
                if (Game.GameMan.TeamDefinitions[a].LeagueName == LeagueName
                    && Game.GameMan.TeamDefinitions[a].TeamName == TeamName)
                    return Game.GameMan.TeamDefinitions[a];
            }
            return null;
        }
        
       /// <summary>
       /// Restores a saved league. It returns silently without a device. Teams are found again by
       /// name, and each saved standing is joined to the definition it now refers to.
       /// </summary>
       void LoadLeagueProgress()
        {
            string filename = "LeagueProgress.dat";

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string FullPath = Path.Combine(container.Path, filename);
            Stream s = File.OpenRead(FullPath);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LeagueCompInfo));
                Game.MenuMan.CurrLeagueCompInfo = (LeagueCompInfo)serializer.Deserialize(s);
                LeagueStandings.Clear();
                int NotFound=0;
                NumTeamsInComp = Game.MenuMan.CurrLeagueCompInfo.NumTeams;
                TeamsInComp.Clear();
                // The saved standings are indexed by the same a as the team names, so both arrays
                // must be the same length.
                for (int a = 0; a < Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo.Length; a++)
                {
                    TeamDef td = GetTeamDef(Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[a].TeamName,
                        Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[a].LeagueName);
                    if (td != null)
                    {
                        Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[a].TeamDefinition = td;
                        TeamsInComp.Add(td);
                    }
                    else
                    {
                        // A team that can no longer be found is replaced by a random one that is
                        // not already in the list, and it takes over the saved standing at that
                        // position. A dialog then tells the player.
                        TeamsInComp.Add(GetRandTeamForComp());
                        Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[a].TeamDefinition = TeamsInComp[TeamsInComp.Count - 1];
                        NotFound++;
                    }
                    LeagueStandings.Add(Game.MenuMan.CurrLeagueCompInfo.LeagueStandings[a]);
              
                }
                if (NotFound > 0)
                {
                    mDialogActive = Dialog.eActive;
                    mDialogContinueString = " Continue";
                    mDialogText.Clear();
                    mHideDialog = false;
                    mDialogText.Add(mTeamsNotFound);
                }
            }
            finally
            {
                // The stream and the container are closed in finally, so a failed deserialization
                // still releases them.
                s.Close();
                container.Dispose();
            }
        }

        void GetLeagueInfo()
        {
            LoadLeagueProgress();
        }
        /// <summary>
        /// Reads only the saved cup summary into SavedCupCompInfo and leaves the active competition
        /// state untouched.
        /// </summary>
        void GetCupInfo()
        {
            string filename = "CupProgress.dat";

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string FullPath = Path.Combine(container.Path, filename);
            Stream s = File.OpenRead(FullPath);
            XmlSerializer serializer = new XmlSerializer(typeof(CupCompInfo));
            CupCompInfo info = (CupCompInfo)serializer.Deserialize(s);
            s.Close();
            SavedCupCompInfo = info;
            container.Dispose();
          }
        /// <summary>
        /// Rebuilds TeamsInComp from the saved cup. Teams that are found keep their saved order,
        /// and the missing ones are counted and then replaced by random teams appended at the end.
        /// The replacements are drawn after all found teams are in the list, so they cannot repeat
        /// any of them.
        /// </summary>
        void LoadCupProgress()
        {
            string filename = "CupProgress.dat";

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string FullPath = Path.Combine(container.Path, filename);
            Stream s = File.OpenRead(FullPath);
            XmlSerializer serializer = new XmlSerializer(typeof(CupCompInfo));
            CupCompInfo info = (CupCompInfo)serializer.Deserialize(s);
            s.Close();
            // The starting size comes from the file. The number of teams left is given by how many
            // entries are rebuilt.
            NumTeamsInComp = info.NumTeams;
            TeamsInComp.Clear();
            int NotFound=0;
            for (int a = 0; a < info.CupTeamInfo.Length; a++)
            {
               TeamDef td = GetTeamDef(info.CupTeamInfo[a].TeamName, info.CupTeamInfo[a].LeagueName);
               if (td!=null)
                   TeamsInComp.Add(td);
               else
                    NotFound++;
            }
            if (NotFound > 0)
            {
                mDialogActive = Dialog.eActive;
                mDialogContinueString = " Continue";
                mDialogText.Clear();
                mHideDialog = false;
                mDialogText.Add(mTeamsNotFound);
                for (int a = 0; a < NotFound; a++)
                    TeamsInComp.Add(GetRandTeamForComp());

            }
            container.Dispose();
        }
        /// <summary>
        /// Resumes a saved league: it loads, builds the fixtures for the saved week, and loads
        /// fixture 0 into the match. The team count is taken from the rebuilt list.
        /// </summary>
        void ContinueLeague()
        {
            LoadLeagueProgress();
            FillFixturesForLeague();
            Game.GameMan.HomeTeam.UpdateFromDef(TeamsInComp[CompResults[0].HomeTeamIndex]);
            Game.GameMan.AwayTeam.UpdateFromDef(TeamsInComp[CompResults[0].AwayTeamIndex]);
            LeagueInfoScreen.Title = "League Fixtures - Week " + (CurrLeagueCompInfo.WeekNo + 1).ToString();
            CurrLeagueCompInfo.NumTeams = TeamsInComp.Count;
            Game.GameMan.GameType = GameManager.eGameTypes.LeagueGame;
            LeagueInfoScreen.mScreenToReturnTo = MainMenu;
            ChangeToScreen(LeagueInfoScreen);
        }
        #endregion
    }
}
