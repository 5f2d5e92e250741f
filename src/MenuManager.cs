/*
 * Keeps the state behind the game's menus: kit colours and textures, the colour-picker enums, cup
 * and league competition data, dialog text, intro timings, and switching between screens. Cup
 * rounds go through ContinueCup, which reloads saved progress, pairs TeamsInComp into CompResults,
 * loads the first pairing into Game.GameMan's live teams and opens CupInfoScreen. Each GameResult
 * is then either copied from the finished match (FillFromGame) or simulated (GenRandResult). Every
 * screen switch, including those made by StartGameP and StartLeague, goes through ChangeToScreen,
 * which resets the scroll and timers, moves the item selection and starts a transition of
 * mFullTransitionTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Fitba
{
    public partial class MenuManager
    {

        private static float LoadingCounter = 0;

        /// <summary>
        /// Eight entries, the same count as mStripTex: red, yellow, green, cyan, blue and magenta,
        /// then red again for the last two slots.
        /// </summary>
        public Color[] mBaseCols = { new Color(255, 000, 000),
                                    new Color(255, 255, 000),
                                    new Color(000, 255, 000),
                                    new Color(000, 255, 255),
                                    new Color(000, 000, 255),
                                    new Color(255, 000, 255),
                                    new Color(255, 000, 000),
                                    new Color(255, 000, 000)};
        
        public Texture2D[] mStripTex = new Texture2D[8];

        public Texture2D[] mShortTex = new Texture2D[2];
        
        public Vector2 CamRot= new Vector2( 0, 0 );

        public ArrayList MenuScreens = new ArrayList();

        public bool PlayerEditRotateCamera = true;
        


        private static byte rc = 220, bc = 220, gc = 220,
                    ac = 128;


        #region Dialog Stuff
        /// <summary>
        /// ChangeToScreen copies this into TransitionTimer on every switch, so changing it changes
        /// the length of every screen transition.
        /// </summary>
        public int mFullTransitionTime = 700;
        public string mDialogContinueString = " Continue";
        public List<string> mDialogText = new List<string>();
        public string mDialogString = "";

        public bool mDisplayingIntro = true;

        #endregion


        public float InfoAlpha = 1;


        #region Color Picker

        /// <summary>
        /// eNumberOfColsToEdit is a count rather than a colour: it equals 5, the number of entries
        /// before it.
        /// </summary>
        public enum ColorBeingEdited
        {
            eBaseShirt,
            eSecondShirt,
            eBaseShort,
            eSecondShort,
            eNumberCol,
            eNumberOfColsToEdit,
        }

        /// <summary>
        /// The first three values are outfield kits and the last three the matching goalkeeper
        /// kits, in the same home, away, third order.
        /// </summary>
        public enum StripBeingEdited
        {
            eHomeKit,
            eAwayKit,
            eThirdKit,
            eGKHome,
            eGKAway,
            eGKThird,
        }

        public bool mColPickActive = true;

        #endregion


        #region Comp Stuff


        public bool TeamSelectAllowAwayTeamChoice = true;
        public bool TeamSelectAllowHomeTeamChoice = true;
        public bool TeamSelectForceAChoice = true;
        public bool TeamSelectAllowTeamChange = true;

        /// <summary>
        /// Starts at -1, which is outside any valid list index.
        /// </summary>
        public int PlayerToBeSubbedIndex = -1;

        public int NumTeamsInComp = 4;

        /// <summary>
        /// ContinueCup uses this to decide whether the player's team is home or away in its cup
        /// match.
        /// </summary>
        public Random CupRand = new Random();

        public List<TeamDef> TeamsInCompShuffle = new List<TeamDef>();
        /// <summary>
        /// ContinueCup pairs neighbouring entries (0 with 1, 2 with 3, and so on), and the pair at
        /// indices 0 and 1 is the player's match.
        /// </summary>
        public List<TeamDef> TeamsInComp = new List<TeamDef>();
        public List<TeamDef> TeamsInCompLastRound = new List<TeamDef>();

        /// <summary>
        /// Results are kept separately for home and away games, and Points and GoalDifference add
        /// the two sides together.
        /// </summary>
        public class LeagueResultsInfo
        {
            public int HomeWins = 0;
            public int HomeDraws = 0;
            public int HomeLosses = 0;

            public int HomeGoalsFor = 0;
            public int HomeGoalsAgainst = 0;

            public int AwayWins = 0;
            public int AwayDraws = 0;
            public int AwayLosses = 0;

            public int AwayGoalsFor = 0;
            public int AwayGoalsAgainst = 0;

            /// <summary>
            /// XmlSerializer skips this field, so a deserialized entry has a null TeamDefinition.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public TeamDef TeamDefinition = null;

            /// <summary>
            /// A win is worth 3 points, a draw 1 and a loss nothing; for example 2 home wins, 1
            /// away win and 2 draws give 6 + 3 + 2 = 11.
            /// </summary>
            public int Points()
            {
                return ( 3 * HomeWins ) + ( 3 * AwayWins ) + AwayDraws + HomeDraws;
            }

            /// <summary>
            /// Total goals scored minus total goals conceded; home 4-1 and away 2-3 give (4 + 2) -
            /// (1 + 3) = 2.
            /// </summary>
            public int GoalDifference()
            {
                return HomeGoalsFor + AwayGoalsFor - HomeGoalsAgainst - AwayGoalsAgainst;
            }

            public LeagueResultsInfo( TeamDef TD )
            {
                TeamDefinition = TD;
            }

            /// <summary>
            /// XmlSerializer needs a parameterless constructor to rebuild entries.
            /// </summary>
            public LeagueResultsInfo()
            {
            } 
        }

        public List<LeagueResultsInfo> CurrLeagueStandings = new List<LeagueResultsInfo>();
        public List<LeagueResultsInfo> LeagueStandings = new List<LeagueResultsInfo>();

        public TeamDef PreLineUpDef = new TeamDef();
        public TeamDef PreEditDef = new TeamDef();

        public class CompTeamInfo
        {
            public string LeagueName;
            public string TeamName;
        }

        public class CupCompInfo
        {
            public int NumTeams;
            public int NumTeamsLeft;
            public CompTeamInfo[] CupTeamInfo;
        }

        public class LeagueCompInfo
        {
            public int NumTeams;
            public int WeekNo;
            public CompTeamInfo[] LeagueTeamInfo;
            public LeagueResultsInfo[] LeagueStandings; 
        }

        /// <summary>
        /// HomeTeamIndex and AwayTeamIndex index into TeamsInComp, as ContinueCup assigns them.
        /// </summary>
        public class GameResult
        {
            public int HomeTeamIndex;
            public int AwayTeamIndex;

            public int HomeScore;
            public int AwayScore;

            public bool ExtraTimePlayed;
            public int HomePensScored;
            public int AwayPensScored;

            public GameResult()
            {
                HomeScore = 0;
                AwayScore = 0;
                ExtraTimePlayed = false;
                HomePensScored = 0;
                AwayPensScored = 0;

                HomeTeamIndex = 0;
                AwayTeamIndex = 0;
            }

            /// <summary>
            /// Reads the finished match from Game.GameMan's live teams; the team indices are left
            /// as they are, so they must already be set.
            /// </summary>
            public void FillFromGame()
            {
                HomeScore = Game.GameMan.HomeTeam.TeamScore;
                HomePensScored = Game.GameMan.HomeTeam.PenaltiesScore;
                AwayScore = Game.GameMan.AwayTeam.TeamScore;
                AwayPensScored = Game.GameMan.AwayTeam.PenaltiesScore;

                ExtraTimePlayed = Game.GameMan.ExtraTimePlayed;
            }

            /// <summary>
            /// Simulates a result for a match the player does not play, drawing every roll from
            /// Game.GameMan.SetPieceRand.
            /// </summary>
            public void GenRandResult( TeamDef HomeTeam, TeamDef AwayTeam, bool ExtraTime )
            {
                HomePensScored = 0;
                AwayPensScored = 0;

                // NextDouble is in [0, 1), so after truncation the home base score is 0 to 3 and
                // the away base score 0 to 2.
                HomeScore = (int)( (float)Game.GameMan.SetPieceRand.NextDouble() * 4.0f );
                AwayScore = (int)( (float)Game.GameMan.SetPieceRand.NextDouble() * 3.0f );

                // The star-rating gap, scaled by a random factor below 1, changes only the home
                // score; for example 4 vs 2 stars with a roll of 0.7 gives 1.4, so +1 home goal,
                // while 2 vs 5 stars with a roll of 0.5 gives -1.5, which the int cast truncates
                // to -1.
                float StarRatingDif = HomeTeam.StarRating - AwayTeam.StarRating;
                StarRatingDif *= (float)Game.GameMan.SetPieceRand.NextDouble();
                HomeScore += (int)(StarRatingDif);
                // A weaker home side can be pushed below zero, so the score is clamped at 0; the
                // away score is never changed by rating.
                if ( HomeScore < 0 )
                {
                    HomeScore = 0;
                }

                ExtraTimePlayed = false;

                // A draw without ExtraTime stays a draw with ExtraTimePlayed false; only drawn
                // games with ExtraTime set go to extra time.
                if ( HomeScore == AwayScore )
                {
                    if ( ExtraTime )
                    {
                        ExtraTimePlayed = true;

                        float Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                        // Roll bands: below 0.35 the home side wins extra time (35%), 0.35 to 0.6
                        // the away side (25%), and the remaining 40% stays level and goes to
                        // penalties.
                        if ( Roll < 0.35f )
                        {
                            HomeScore++;

                            // After the first extra-time goal, each further roll below 0.25 adds
                            // another goal, so long runs become steadily less likely.
                            Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                            while ( Roll < 0.25f )
                            {
                                HomeScore++;
                                Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                            }
                        }
                        else if ( Roll < 0.6f )
                        {
                            AwayScore++;
                            Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                            while ( Roll < 0.25f )   
                            {
                                AwayScore++;

                                Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                            }
                        }
                        else
                        {
                            Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                            // In 30% of level extra times both sides score once, so the game goes
                            // to penalties at one goal more each.
                            if ( Roll < 0.3f )
                            {
                                HomeScore++;
                                AwayScore++;
                            }
                            int PenaltyRound = 0;
                            // Every round has one kick per side, each scoring with a 0.66 chance,
                            // and there are at least five rounds; after that, play continues while
                            // the tallies are equal, so after 4-4 in five rounds a sixth round of
                            // home scoring and away missing ends the shootout at 5-4.
                            while ( PenaltyRound < 5 || HomePensScored == AwayPensScored )
                            {
                                Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                                if ( Roll < 0.66f )
                                {
                                    HomePensScored++;
                                }
                                Roll = (float)Game.GameMan.SetPieceRand.NextDouble();
                                if ( Roll < 0.66f )
                                {
                                    AwayPensScored++;
                                }
                                PenaltyRound++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ContinueCup rebuilds this with one entry per pairing; entry 0 is always the player's
        /// match.
        /// </summary>
        public List<GameResult> CompResults = new List<GameResult>();

        public CupCompInfo SavedCupCompInfo = new CupCompInfo();
        public LeagueCompInfo CurrLeagueCompInfo = new LeagueCompInfo();
        #endregion

        #region Intro Stuff
        // intro stuff

        float[] LetterTimesInMs = { 75, 350, 600, 800, 950, 1100, 1350, 1625, 1900, 2150, 2400, 2500, 2600, 2700, 2775, 2925, 5000 };
        /// <summary>
        /// Has the same 17 entries as LetterTimesInMs; both rise steadily, and the coordinates are
        /// on a 0-1023 scale ending with two values of 1023.
        /// </summary>
        float[] LetterCoordsBase1024 = { 68, 130, 190, 250, 310, 378,
                448, 505, 572, 638, 697, 766, 817, 889, 950, 1023, 1023 };


        #endregion

        public string LoadStatusString = "";


        public MenuManager() { }

        /// <summary>
        /// eActiveWithStringInput separates a dialog that takes typed text from one that only shows
        /// a message.
        /// </summary>
        public enum Dialog
        {
            eInActive,
            eActive,
            eActiveWithStringInput
        }

        #region Dialog Strings
        /// <summary>
        /// Each message is split into several fields of one display line each, numbered in reading
        /// order; an empty or single-space field gives a blank line.
        /// </summary>
        private String BuyNeeded = "In order to play online you need";
        private String BuyNeeded1 = "to upgrade to the full version";
        private String BuyNeeded2 = "";
 
        private String VersionMisMatch1 = "Your version of the game does";
        private String VersionMisMatch2 = "not match the one this server is";
        private String VersionMisMatch3 = "running. Please ensure the latest";
        private String VersionMisMatch4 = "version is used";

        private String SignedInFail = "One of the signed in profiles";
        private String SignedInFail1 = "does not have sufficient privileges.";
        private String SignedInFail2 = " ";

        private String NotThisPad = "This controller does not have a signed in profile";
        private String NotThisPad2 = "The profile associated with this pad does not have";
        private String NotThisPad3 = "sufficient privileges to purchase this content";

        private Object GuideCallbackObject = new Object();

        private String SaveOption = "Press A to save changes or";
        private String SaveOption2 = "B to exit and lose any";
        private String SaveOption3 = "unsaved changes";
        private String SaveOption4 = " ";


        private String InviteSignedInFail = "One of the signed in profiles";
        private String InviteSignedInFail1 = "does not have sufficient privileges.";
        private String InviteSignedInFail2 = "To accept the invitation. Please sign out";
        private String InviteSignedInFail3 = "of that profile and Press A to continue";
        private String InviteSignedInFail4 = "or B to cancel.";

        private String FullNeeded = "In order to create your own teams";
        private String FullNeeded1 = "you need to upgrade to the full version";
        private String FullNeeded2 = "";

        private string mNotInDemo = "Sorry, this feature is not available in the demo";
        private string mContentLost = "Are you sure? All current progress will be lost.";
        private string mUpdateAvailable = "There is a newer version available for download";
        private string mUpdateAvailable2 = "would you like to download it?";
        private string StartWithNoTeamSelectedString = "Are you sure you want to start the game";
        private string StartWithNoTeamSelectedString2 = "without selecting a team?";

        private string mTeamsNotFound = "Some teams couldn't be found. They've been replaced with random teams.";
        #endregion

        #region Toggling Screens
 
        /// <summary>
        /// StartGameP clears this flag the first time a game starts.
        /// </summary>
        bool FirstGame = true;

        /// <summary>
        /// Needs LoadCupProgress to leave at least two teams in TeamsInComp, because CompResults[0]
        /// is read after the loop. With 8 teams the loop makes 4 pairings: the 0/1 pairing with a
        /// random home side, then (2,3), (4,5), (6,7); with an odd count the last team gets no
        /// pairing.
        /// </summary>
        void ContinueCup()
        {
            // Progress is loaded before TeamsInComp is read or the round title is built, so both
            // reflect the saved cup.
            LoadCupProgress();

            // tidy up from last game
            CupInfoScreen.Title = "Cup - " + GetRoundName();

            // Clearing first stops this round's pairings being added after those of an earlier
            // round.
            CompResults.Clear();

            for ( int ii = 0; ii < TeamsInComp.Count / 2; ii++ )
            {
                GameResult Result = new GameResult();
                if ( ii == 0 )  // player playing in first match
                {
                    // The side chosen for the player's team is also the only side the team-select
                    // screen allows a choice on.
                    if ( Game.MenuMan.CupRand.NextDouble() < 0.5 )
                    {
                        TeamSelectAllowHomeTeamChoice = true;
                        TeamSelectAllowAwayTeamChoice = false;
                        Result.HomeTeamIndex = 0;
                        Result.AwayTeamIndex = 1;
                    }
                    else
                    {
                        TeamSelectAllowHomeTeamChoice = false;
                        TeamSelectAllowAwayTeamChoice = true;
                        Result.HomeTeamIndex = 1;
                        Result.AwayTeamIndex = 0;
                    }
                }
                else
                {
                    Result.HomeTeamIndex = ii * 2;
                    Result.AwayTeamIndex = ( ii * 2 ) + 1;
                }

                CompResults.Add( Result );

            }

            // Only the player's pairing is loaded into the live teams; the other pairings are left
            // to be settled from CompResults.
            Game.GameMan.HomeTeam.UpdateFromDef( TeamsInComp[CompResults[0].HomeTeamIndex] );
            Game.GameMan.AwayTeam.UpdateFromDef( TeamsInComp[CompResults[0].AwayTeamIndex] );

            Game.GameMan.GameType = GameManager.eGameTypes.QuickCupGame;

            // Leaving the cup info screen goes back to the main menu.
            CupInfoScreen.mScreenToReturnTo = MainMenu;


            ChangeToScreen( CupInfoScreen );
        }

        void StartLeague()
        {
            // A new league clears TeamsInComp so the team-select screen starts empty, while a
            // league already in progress reloads its info and goes straight to the league choice
            // screen.
            if ( !LeagueInProgress() )
            {
                // get teams in this league
                TeamsInComp.Clear();
                ChangeToScreen( LeagueTeamSelect );
            }
            else
            {
                // continue current league and display league table
                GetLeagueInfo();
                ChangeToScreen( LeagueChoiceScreen );
            }
        }

        void GoToMainMenu()
        {
            ChangeToScreen( MainMenu );
        }

        /// <summary>
        /// The invite-accepted handler is registered before the main menu appears, so invites can
        /// be handled from that point on.
        /// </summary>
        void ProceedToMainMenu()
        {
            // add an event to handle invites received
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>( Game.GameMan.GameNet.InviteAccepted );

            ChangeToScreen( MainMenu );
        }

        /// <summary>
        /// Offline games copy the difficulty setting and give the in-game menu a light blue
        /// background that clears the screen; network games leave the screen uncleared and use a
        /// fully transparent background.
        /// </summary>
        public void StartGameP( Boolean NetworkGame )
        {
            // tidy up from last game
                       
            Game.GameMan.NetworkGame = NetworkGame;            

            // Store difficulty level
            if ( !NetworkGame )
            {
                Game.GameMan.DifficultyLevel = Game.GameSettings.DifficultyLevel;
                Game.MenuMan.InGameMenu.ClearScreen = true;
                Game.MenuMan.InGameMenu.mBackGroundColour = Color.LightBlue;
            }
            else
            {
                Game.MenuMan.InGameMenu.ClearScreen = false;
                Game.MenuMan.InGameMenu.mBackGroundColour = new Color( 255, 255, 255, 00 );
            }
           
            // This test reads CurrentScreen before any switch, so a screen that was opened from
            // the in-game menu goes straight back to it without starting a new game.
            if ( CurrentScreen.mScreenToReturnTo == InGameMenu )
            {
                ChangeToScreen( InGameMenu );
                return;
            }

            if( FirstGame )
            {
                FirstGame = false;
            }
                      
            // The switch comes first so that CurrentScreen is the in-game menu when it is hidden
            // and the new game begins.
            ChangeToScreen( InGameMenu );
            
            CurrentScreen.IsHidden = true;

            Game.GameMan.StartNewGame();
        }

        void StartGame()
        {
            StartGameP( false );
        }        

        /// <summary>
        /// Needs CurrentScreen to be set, since the previous screen's items are read at once.
        /// Switching to the screen already shown still deselects all its items and then reselects
        /// the first.
        /// </summary>
        public void ChangeToScreen( MenuScreen DestScreen )
        {
            // The screen timer and ScrollPos are reset so that the new screen starts from its top
            // in a fresh state.
            Game.MenuMan.mScreenTimer = 0;

            MenuScreen PrevScreen = CurrentScreen;

            ScrollPos = 0;

            // de-activate all slide menu items

            foreach ( MenuItem mi in PrevScreen.Items )
            {
                mi.IsSelected = false;
            }

            // A destination with no items is left with nothing selected.
            if ( DestScreen.Items.Count > 0 )
            {

                MenuItem DestItem = DestScreen.Items[0];

                DestItem.IsSelected = true;

            }

            // The outgoing screen is kept in LastScreenForRender so it can still be drawn while
            // TransitionTimer counts down from the full transition time.
            LastScreenForRender = CurrentScreen;
            CurrentScreen = DestScreen;
            TransitionTimer = mFullTransitionTime;

        }

        #endregion
    }
}
