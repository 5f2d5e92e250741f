/*
 * Builds the game's menu screens in one pass. Each MenuScreen gets a title, an optional texture, a
 * text justification and a fourth argument naming another screen, which in this tree is the menu
 * one level up (null for roots such as MainMenu, InGameMenu and the results screens). Each screen
 * then receives its items, frame scale, background colour and optional update and render
 * delegates. A MenuItem pairs a label with the action run on selection and an optional help
 * string, and items that adjust a value in place also get an UpdateFunction. Most screens are
 * appended to MenuScreens; a screen must exist before any screen that names it as its parent, and
 * the pass ends by making RantScreen current.
 */
namespace Fitba
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Storage;
    using Microsoft.Xna.Framework.GamerServices;
    using SkinnedModel;

    public partial class MenuManager
    {
        /// <summary>
        /// Bench, ControllerLayout and RantTex are read here as constructor arguments, so whatever
        /// those fields hold when this is called is what those screens receive. Each call builds
        /// new screen objects and appends them to MenuScreens.
        /// </summary>
        public void Initialize()
        {
            // Shared front-end background. Later screens copy MainMenu.mBackGroundColour, and
            // because Color is a struct each copy is a value taken at that moment. Changing
            // MainMenu's colour afterwards therefore does not reach them.
            Color frontEndColour = new Color(247, 251, 170);
            // An alpha of zero makes this background fully transparent. It is used by
            // StadiumEditScreen, PlayerEditScreen and ShirtEditMenu, the three screens that also
            // set ClearScreen to false.
            Color transparent = new Color(255, 255, 255, 0);

            // Main menu
            MainMenu = new MenuScreen("Main Menu", Bench, MenuScreen.Justification.eCentre, null);
            // Items appear in insertion order. Each MenuItem takes the label, the delegate run
            // when it is chosen, and a help string, which is null on items that have none.
            MainMenu.Items.Add(new MenuItem("Local Game", SPMenuFunc, "Play a local game, either single or multiplayer."));
            MainMenu.Items.Add(new MenuItem("Network Game", MPMenuFunc, "Play a networked game online with Live or through System Link on your LAN."));
            MainMenu.Items.Add(new MenuItem("Edit Teams", EditMenuFunc, "Customise teams, their strips, stadiums and individual players."));
            MainMenu.Items.Add(new MenuItem("Options", OptionsMenuFunc, "Tinker with graphic settings, rumble, the usual type of stuff"));
            MainMenu.Items.Add(new MenuItem("Credits", CreditFunc, "Giving credit where it's due..."));
            MainMenu.Items.Add(new MenuItem("Hints, Tips and Info", HintFunc, "A helping hand"));
            // Guide.IsTrialMode is true while the game runs as a trial. The purchase entry goes in
            // before Exit Game, so Exit stays the last item either way. UpgradeOfferOnMainMenu
            // records that the menu carries the extra entry.
            if (Guide.IsTrialMode)
            {
                UpgradeOfferOnMainMenu = true;
                MainMenu.Items.Add(new MenuItem("Buy Full Game", ShowMarket, "Let's face it, repeatedly playing the trial sucks, just go buy it..."));
            }
            MainMenu.Items.Add(new MenuItem("Exit Game", QuitGame, null));
            // Each custom update or render delegate in this method is bound to a method on the
            // same screen instance it is assigned to, as MainMenu.MainMenuUpdate is here.
            MainMenu.mFrameScale.Y = 1.3f;
            MainMenu.mUpdateFunc = MainMenu.MainMenuUpdate;
            MainMenu.mFrameScale.X = 1.25f;
            MainMenu.mBackGroundColour = frontEndColour;
            MenuScreens.Add(MainMenu);

            // Local game menu
            SPMenu = new MenuScreen("Local Game", Bench, MenuScreen.Justification.eCentre, MainMenu);
            SPMenu.Items.Add(new MenuItem("Play Friendly", StartFriendlyFunc, "Choose any two teams and play with up to 4 players on this console"));
            SPMenu.Items.Add(new MenuItem("Cup Competition", StartCup, "Knockout cup competition"));
            SPMenu.Items.Add(new MenuItem("League Competition", StartLeague, "Full League Season"));
            SPMenu.mFrameScale.X = 1.25f;
            SPMenu.mBackGroundColour = frontEndColour;
            MenuScreens.Add(SPMenu);

            // Network game menus
            MPMenu = new MenuScreen("Network Game", Bench, MenuScreen.Justification.eCentre, MainMenu);
            MPMenu.Items.Add(new MenuItem("System Link (LAN) Game", StartSystemLinkFunc, "Start a game for players connected on the same LAN"));
            MPMenu.Items.Add(new MenuItem("Xbox Live Game", StartLiveFunc, "Play a game over Xbox Live - a gold membership is required for each signed in gamer"));
            MPMenu.mFrameScale.X = 1.25f;
            MPMenu.mBackGroundColour = frontEndColour;
            MenuScreens.Add(MPMenu);

            // MPMenu2 and MPMenu3 both hang from MPMenu and share StartPublicServerFunc and
            // StartClientFunc. Only this online variant adds the private-server entry.
            MPMenu2 = new MenuScreen("Online Game", Bench, MenuScreen.Justification.eCentre, MPMenu);
            MPMenu2.Items.Add(new MenuItem("Start a Server", StartPublicServerFunc, "Host a game from this Xbox 360, it will be joinable by anybody."));
            MPMenu2.Items.Add(new MenuItem("Start a Private Server", StartPrivateServerFunc, "Host a game from this Xbox 360, you will need to invite other players."));
            MPMenu2.Items.Add(new MenuItem("Join As Client", StartClientFunc, "Join anothers game."));
            MPMenu2.mFrameScale.X = 1.25f;
            MPMenu2.mBackGroundColour = frontEndColour;
            MenuScreens.Add(MPMenu2);

            MPMenu3 = new MenuScreen("System Link Game", Bench, MenuScreen.Justification.eCentre, MPMenu);
            MPMenu3.Items.Add(new MenuItem("Start a Server", StartPublicServerFunc, "Host a game from this Xbox 360, it will be joinable by anybody."));
            MPMenu3.Items.Add(new MenuItem("Join As Client", StartClientFunc, "Join anothers game."));
            MPMenu3.mFrameScale.X = 1.25f;
            MPMenu3.mBackGroundColour = frontEndColour;
            MenuScreens.Add(MPMenu3);

            // The screen has no title and one unlabeled item whose select action is TestMenuFunc.
            // Its behaviour comes from the QuitOnlineConfirmUpdate hook attached next. It is built
            // before LobbyMenu because the lobby names it as its parent, and it is not added to
            // MenuScreens.
            QuitOnlineConfirmScreen = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            QuitOnlineConfirmScreen.Items.Add(new MenuItem("", TestMenuFunc, null));
            // Items[Count - 1] is the item just added, so this attaches the per-item update hook
            // to it. The same idiom recurs below for every item that adjusts a value in place.
            QuitOnlineConfirmScreen.Items[QuitOnlineConfirmScreen.Items.Count - 1].UpdateFunction = QuitOnlineConfirmUpdate;

            // The lobby's single unlabeled item runs StartNetworkGame on selection, while
            // LobbyUpdate and LobbyRender drive the rest of the screen inside a wide 2.25 by 1.9
            // frame.
            LobbyMenu = new MenuScreen("Lobby", null, MenuScreen.Justification.eCentre, QuitOnlineConfirmScreen);
            LobbyMenu.Items.Add(new MenuItem("", StartNetworkGame, null));
            LobbyMenu.mUpdateFunc = LobbyMenu.LobbyUpdate;
            LobbyMenu.mRenderFunc = LobbyMenu.LobbyRender;
            LobbyMenu.mFrameScale.X = 2.25f;
            LobbyMenu.mFrameScale.Y = 1.9f;
            MenuScreens.Add(LobbyMenu);

            // This screen has no items at all; everything on it comes from ServerSelectUpdate and
            // ServerSelectRender. It hangs from MPMenu2, so MPMenu2 must already be built.
            ServerSelectMenu = new MenuScreen("Server Select", null, MenuScreen.Justification.eCentre, MPMenu2);
            ServerSelectMenu.mUpdateFunc = ServerSelectMenu.ServerSelectUpdate;
            ServerSelectMenu.mRenderFunc = ServerSelectMenu.ServerSelectRender;
            ServerSelectMenu.mFrameScale.X = 2.85f;
            ServerSelectMenu.mFrameScale.Y = 2.45f;
            MenuScreens.Add(ServerSelectMenu);

            // Team editing menu
            EditMenu = new MenuScreen("Edit Menu", null, MenuScreen.Justification.eCentre, SaveOptionScreen);
            EditMenu.Items.Add(new MenuItem("Edit Players", EditPlayersFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Line Up", EditLineUpFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Stadium", EditStadiumFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Home Kit", EditHomeKitFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Away Kit", EditAwayKitFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Third Kit", EditThirdKitFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Goalkeeper Kit", EditHomeGKKitFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Goalkeeper Away Kit", EditAwayGKKitFunc, null));
            EditMenu.Items.Add(new MenuItem("Edit Goalkeeper Third Kit", EditThirdGKKitFunc, null));
            EditMenu.Items.Add(new MenuItem("Save Changes", SaveWholeTeamDef, null));
            EditMenu.mUpdateFunc = EditMenu.EditMenuUpdate;
            EditMenu.mFrameScale.X = 2f;
            EditMenu.mFrameScale.Y = 2f;

            // Team selection screens
            TeamSelect = new MenuScreen("Team Select", null, MenuScreen.Justification.eCentre, MainMenu);
            TeamSelect.mRenderFunc = TeamSelect.TeamSelectRender;
            TeamSelect.mUpdateFunc = TeamSelect.TeamSelectUpdate;
            TeamSelect.Items.Add(new MenuItem("", ProceedToControllerScreen, null));
            TeamSelect.mFrameScale.X = 0f;
            TeamSelect.mFrameScale.Y = 0f;
            TeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(TeamSelect);

            // The five team pickers from here on all share CompPlayerTeamSelectRender and
            // CompPlayerTeamSelectUpdate, a 2 by 2.2 frame, MainMenu's colour and MainMenu as
            // parent. They differ only in their title and in the action on their single unlabeled
            // item.
            QuickCupTeamSelect = new MenuScreen("Choose Your Team", null, MenuScreen.Justification.eCentre, MainMenu);
            QuickCupTeamSelect.mRenderFunc = QuickCupTeamSelect.CompPlayerTeamSelectRender;
            QuickCupTeamSelect.mUpdateFunc = QuickCupTeamSelect.CompPlayerTeamSelectUpdate;
            QuickCupTeamSelect.Items.Add(new MenuItem("", CupProceedToOptions, null));
            QuickCupTeamSelect.mFrameScale.X = 2f;
            QuickCupTeamSelect.mFrameScale.Y = 2.2f;
            QuickCupTeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(QuickCupTeamSelect);

            LeagueTeamSelect = new MenuScreen("Choose Your Team", null, MenuScreen.Justification.eCentre, MainMenu);
            LeagueTeamSelect.mRenderFunc = LeagueTeamSelect.CompPlayerTeamSelectRender;
            LeagueTeamSelect.mUpdateFunc = LeagueTeamSelect.CompPlayerTeamSelectUpdate;
            LeagueTeamSelect.Items.Add(new MenuItem("", LeagueProceedToOptions, null));
            LeagueTeamSelect.mFrameScale.X = 2f;
            LeagueTeamSelect.mFrameScale.Y = 2.2f;
            LeagueTeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(LeagueTeamSelect);

            EditTeamSelect = new MenuScreen("Choose Team To Edit", null, MenuScreen.Justification.eCentre, MainMenu);
            EditTeamSelect.mRenderFunc = EditTeamSelect.CompPlayerTeamSelectRender;
            EditTeamSelect.mUpdateFunc = EditTeamSelect.CompPlayerTeamSelectUpdate;
            EditTeamSelect.Items.Add(new MenuItem("", ProceedToEdit, null));
            EditTeamSelect.mFrameScale.X = 2f;
            EditTeamSelect.mFrameScale.Y = 2.2f;
            EditTeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(EditTeamSelect);

            QuickCupAITeamSelect = new MenuScreen("Choose Opposition", null, MenuScreen.Justification.eCentre, MainMenu);
            QuickCupAITeamSelect.mRenderFunc = QuickCupAITeamSelect.CompPlayerTeamSelectRender;
            QuickCupAITeamSelect.mUpdateFunc = QuickCupAITeamSelect.CompPlayerTeamSelectUpdate;
            QuickCupAITeamSelect.Items.Add(new MenuItem("", CupProceedToOptionsIfFull, null));
            QuickCupAITeamSelect.mFrameScale.X = 2f;
            QuickCupAITeamSelect.mFrameScale.Y = 2.2f;
            QuickCupAITeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(QuickCupAITeamSelect);

            LeagueAITeamSelect = new MenuScreen("Choose Opposition", null, MenuScreen.Justification.eCentre, MainMenu);
            LeagueAITeamSelect.mRenderFunc = LeagueAITeamSelect.CompPlayerTeamSelectRender;
            LeagueAITeamSelect.mUpdateFunc = LeagueAITeamSelect.CompPlayerTeamSelectUpdate;
            LeagueAITeamSelect.Items.Add(new MenuItem("", CupProceedToOptionsIfFull, null));
            LeagueAITeamSelect.mFrameScale.X = 2f;
            LeagueAITeamSelect.mFrameScale.Y = 2.2f;
            LeagueAITeamSelect.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(LeagueAITeamSelect);

            // Competition screens
            CupChoiceScreen = new MenuScreen("Game In Progress", null, MenuScreen.Justification.eCentre, MainMenu);
            CupChoiceScreen.Items.Add(new MenuItem("Contine Cup In Progress", ContinueCup, null));
            CupChoiceScreen.Items.Add(new MenuItem("Start New Cup Competition", StartNewCup, null));
            CupChoiceScreen.mRenderFunc = CupChoiceScreen.ChoiceScreenRender;
            CupChoiceScreen.mFrameScale.X = 2f;
            CupChoiceScreen.mFrameScale.Y = 2f;
            CupChoiceScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(CupChoiceScreen);

            LeagueChoiceScreen = new MenuScreen("Game In Progress", null, MenuScreen.Justification.eCentre, MainMenu);
            LeagueChoiceScreen.Items.Add(new MenuItem("Contine League In Progress", ContinueLeague, null));
            LeagueChoiceScreen.Items.Add(new MenuItem("Start New League Competition", StartNewLeague, null));
            LeagueChoiceScreen.mRenderFunc = LeagueChoiceScreen.ChoiceScreenRender;
            LeagueChoiceScreen.mFrameScale.X = 2f;
            LeagueChoiceScreen.mFrameScale.Y = 2f;
            LeagueChoiceScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(LeagueChoiceScreen);

            // Both info screens reuse CupInfoRender, and the league one adds LeagueInfoUpdate.
            // Each names QuickCupTeamSelect as its parent, so that picker has to be built first.
            CupInfoScreen = new MenuScreen("Cup Draw", null, MenuScreen.Justification.eCentre, QuickCupTeamSelect);
            CupInfoScreen.mRenderFunc = CupInfoScreen.CupInfoRender;
            CupInfoScreen.Items.Add(new MenuItem("", CupProceedToTeamSelect, null));
            CupInfoScreen.mFrameScale.X = 2f;
            CupInfoScreen.mFrameScale.Y = 2f;
            CupInfoScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(CupInfoScreen);

            LeagueInfoScreen = new MenuScreen("League Fixtures", null, MenuScreen.Justification.eCentre, QuickCupTeamSelect);
            LeagueInfoScreen.mRenderFunc = LeagueInfoScreen.CupInfoRender;
            LeagueInfoScreen.mUpdateFunc = LeagueInfoScreen.LeagueInfoUpdate;
            LeagueInfoScreen.Items.Add(new MenuItem("", LeagueProceedToTeamSelect, null));
            LeagueInfoScreen.mFrameScale.X = 2f;
            LeagueInfoScreen.mFrameScale.Y = 2f;
            LeagueInfoScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(LeagueInfoScreen);

            // The Num Teams row gets ChangeNumTeamsInCup as its update hook. Selecting it, though,
            // runs the same CupProceedToOpponentSelect as the Proceed row, so confirming from
            // either row takes the same action.
            CupOptionsScreen = new MenuScreen("Cup Options", null, MenuScreen.Justification.eLeft, QuickCupTeamSelect);
            CupOptionsScreen.mRenderFunc = CupOptionsScreen.CupOptionsRender;
            CupOptionsScreen.Items.Add(new MenuItem("Num Teams", CupProceedToOpponentSelect, null));
            CupOptionsScreen.Items[CupOptionsScreen.Items.Count - 1].UpdateFunction = ChangeNumTeamsInCup;
            CupOptionsScreen.Items.Add(new MenuItem("Proceed", CupProceedToOpponentSelect, null));
            CupOptionsScreen.mFrameScale.X = 2f;
            CupOptionsScreen.mFrameScale.Y = 2f;
            CupOptionsScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(CupOptionsScreen);

            // This mirrors CupOptionsScreen with the league functions. It hangs from
            // LeagueTeamSelect and reuses CupOptionsRender for drawing.
            LeagueOptionsScreen = new MenuScreen("League Options", null, MenuScreen.Justification.eLeft, LeagueTeamSelect);
            LeagueOptionsScreen.mRenderFunc = LeagueOptionsScreen.CupOptionsRender;
            LeagueOptionsScreen.Items.Add(new MenuItem("Num Teams", LeagueProceedToOpponentSelect, null));
            LeagueOptionsScreen.Items[LeagueOptionsScreen.Items.Count - 1].UpdateFunction = ChangeNumTeamsInLeague;
            LeagueOptionsScreen.Items.Add(new MenuItem("Proceed", LeagueProceedToOpponentSelect, null));
            LeagueOptionsScreen.mFrameScale.X = 2f;
            LeagueOptionsScreen.mFrameScale.Y = 2f;
            LeagueOptionsScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(LeagueOptionsScreen);

            // Results screens are built with a null parent, like MainMenu and InGameMenu. Their
            // single unlabeled item carries the onward action, here CupProceedToInfoNextRound.
            CupResultsScreen = new MenuScreen("Cup Results", null, MenuScreen.Justification.eCentre, null);
            CupResultsScreen.mRenderFunc = CupResultsScreen.CupResultsRender;
            CupResultsScreen.Items.Add(new MenuItem("", CupProceedToInfoNextRound, null));
            CupResultsScreen.mFrameScale.X = 2f;
            CupResultsScreen.mFrameScale.Y = 2f;
            CupResultsScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(CupResultsScreen);

            // The league results item runs LeagueProceedToTable, while LeagueTableScreen below,
            // with the same title, runs LeagueProceedToInfoNextRound. The league sequence
            // therefore has a table screen the cup sequence lacks.
            LeagueResultsScreen = new MenuScreen("League Results", null, MenuScreen.Justification.eCentre, null);
            LeagueResultsScreen.mRenderFunc = LeagueResultsScreen.CupResultsRender;
            LeagueResultsScreen.Items.Add(new MenuItem("", LeagueProceedToTable, null));
            LeagueResultsScreen.mFrameScale.X = 2f;
            LeagueResultsScreen.mFrameScale.Y = 2f;
            LeagueResultsScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(LeagueResultsScreen);

            LeagueTableScreen = new MenuScreen("League Results", null, MenuScreen.Justification.eCentre, null);
            LeagueTableScreen.mRenderFunc = LeagueTableScreen.LeagueTableRender;
            LeagueTableScreen.Items.Add(new MenuItem("", LeagueProceedToInfoNextRound, null));
            // The table gets a wider frame (2.65) than the other competition screens (2), and its
            // contents come entirely from LeagueTableRender.
            LeagueTableScreen.mFrameScale.X = 2.65f;
            LeagueTableScreen.mFrameScale.Y = 2.2f;
            LeagueTableScreen.mBackGroundColour = MainMenu.mBackGroundColour;
            MenuScreens.Add(LeagueTableScreen);

            // Credits and hints
            CreditMenu = new MenuScreen("Credits", null, MenuScreen.Justification.eCentre, MainMenu);
            CreditMenu.mFrameScale.X = 3.1f;
            CreditMenu.mFrameScale.Y = 2.4f;
            CreditMenu.Items.Add(new MenuItem("", GoToMainMenu, ""));
            CreditMenu.mRenderFunc = CreditMenu.CreditMenuRender;
            CreditMenu.mBackGroundColour = Color.Beige;
            MenuScreens.Add(CreditMenu);

            // All six items share TestMenuFunc as their select action, so what distinguishes them
            // on screen lies in HintMenuRender rather than in the items themselves.
            HintMenu = new MenuScreen("Hints, Tips and Info", null, MenuScreen.Justification.eCentre, MainMenu);
            HintMenu.mFrameScale.X = 2f;
            HintMenu.mFrameScale.Y = 1.4f;
            HintMenu.Items.Add(new MenuItem("Support", TestMenuFunc, ""));
            HintMenu.Items.Add(new MenuItem("Feedback", TestMenuFunc, ""));
            HintMenu.Items.Add(new MenuItem("More Info", TestMenuFunc, ""));
            HintMenu.Items.Add(new MenuItem("Dribbling", TestMenuFunc, ""));
            HintMenu.Items.Add(new MenuItem("First Time", TestMenuFunc, ""));
            HintMenu.Items.Add(new MenuItem("Aftertouch", TestMenuFunc, ""));
            HintMenu.mRenderFunc = HintMenu.HintMenuRender;
            HintMenu.mBackGroundColour = Color.Beige;
            MenuScreens.Add(HintMenu);

            // Options menu
            OptionsMenu = new MenuScreen("Options Menu", null, MenuScreen.Justification.eLeft, MainMenu);
            OptionsMenu.mFrameScale.X = 2f;
            OptionsMenu.mFrameScale.Y = 1.3f;
            OptionsMenu.mRenderFunc = OptionsMenu.OptionsMenuRender;
            OptionsMenu.mUpdateFunc = OptionsMenu.OptionsMenuUpdate;
            OptionsMenu.Items.Add(new MenuItem("Rumble", TestMenuFunc, null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = ChangeRumble;
            OptionsMenu.Items.Add(new MenuItem("Difficulty Level", TestMenuFunc, null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = ChangeDifficultyLevel;
            OptionsMenu.Items.Add(new MenuItem("Camera", TestMenuFunc, null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = ChangeCameraMode;
            OptionsMenu.Items.Add(new MenuItem("Half Length", TestMenuFunc, null));
            OptionsMenu.Items[OptionsMenu.Items.Count - 1].UpdateFunction = ChangeHalfLength;
            OptionsMenu.Items.Add(new MenuItem("Change Storage Device", ChangeStorageDeviceFunc, null));
            OptionsMenu.mBackGroundColour = Color.Gray;
            MenuScreens.Add(OptionsMenu);

            // Controller layout and intro screens
            ControllerScreen = new MenuScreen("", ControllerLayout, MenuScreen.Justification.eCentre, TeamSelect);
            ControllerScreen.Items.Add(new MenuItem("", StartGame, null));
            ControllerScreen.mFrameScale.X = 0f;
            ControllerScreen.mFrameScale.Y = 0f;
            ControllerScreen.mBackGroundColour = MainMenu.mBackGroundColour;

            // This is the screen made current at the end of this method. RantTex is passed as its
            // texture, its own update and render hooks drive it, and its single item runs
            // ProceedToMainMenu. Like ControllerScreen, it is not added to MenuScreens.
            RantScreen = new MenuScreen("", RantTex, MenuScreen.Justification.eCentre, MainMenu);
            RantScreen.Items.Add(new MenuItem("", ProceedToMainMenu, null));
            RantScreen.mFrameScale.X = 0f;
            RantScreen.mFrameScale.Y = 0f;
            RantScreen.mRenderFunc = RantScreen.RantScreenRender;
            RantScreen.mUpdateFunc = RantScreen.RantScreenUpdate;
            RantScreen.mBackGroundColour = MainMenu.mBackGroundColour;

            // Dialog host screens
            AddNewTeamToLeague = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            AddNewTeamToLeague.Items.Add(new MenuItem("", TestMenuFunc, null));
            AddNewTeamToLeague.Items[AddNewTeamToLeague.Items.Count - 1].UpdateFunction = AddNewTeamToLeagueFunc;

            CreateNewDivision = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            CreateNewDivision.Items.Add(new MenuItem("", TestMenuFunc, null));
            CreateNewDivision.Items[CreateNewDivision.Items.Count - 1].UpdateFunction = CreateNewDivisionFunc;

            DeleteTeam = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            DeleteTeam.Items.Add(new MenuItem("", TestMenuFunc, null));
            DeleteTeam.Items[DeleteTeam.Items.Count - 1].UpdateFunction = DeleteTeamFunc;

            // DummyBuyScreen and DummyBuyScreen2 differ only in their update hook, ShowBuyDialog
            // versus ShowBuyDialog2. The two sign-in hosts below are paired the same way with
            // ShowSignInDialog and ShowSignInDialog2.
            DummyBuyScreen = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            DummyBuyScreen.Items.Add(new MenuItem("", TestMenuFunc, null));
            DummyBuyScreen.Items[DummyBuyScreen.Items.Count - 1].UpdateFunction = ShowBuyDialog;

            DummyBuyScreen2 = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            DummyBuyScreen2.Items.Add(new MenuItem("", TestMenuFunc, null));
            DummyBuyScreen2.Items[DummyBuyScreen2.Items.Count - 1].UpdateFunction = ShowBuyDialog2;

            DummySignInScreen = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            DummySignInScreen.Items.Add(new MenuItem("", TestMenuFunc, null));
            DummySignInScreen.Items[DummySignInScreen.Items.Count - 1].UpdateFunction = ShowSignInDialog;

            DummySignInScreenInviteFailed = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            DummySignInScreenInviteFailed.Items.Add(new MenuItem("", TestMenuFunc, null));
            DummySignInScreenInviteFailed.Items[DummySignInScreenInviteFailed.Items.Count - 1].UpdateFunction = ShowSignInDialog2;

            SaveChangesAndExitScreen = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            SaveChangesAndExitScreen.Items.Add(new MenuItem("", TestMenuFunc, null));
            SaveChangesAndExitScreen.Items[SaveChangesAndExitScreen.Items.Count - 1].UpdateFunction = SaveChangesAndExit;

            // SaveOptionScreen hangs from EditTeamSelect rather than MainMenu and has a zero frame
            // scale. Its item is the only one in this method built with the four-argument MenuItem
            // constructor, passing false.
            SaveOptionScreen = new MenuScreen("", null, MenuScreen.Justification.eCentre, EditTeamSelect);
            SaveOptionScreen.Items.Add(new MenuItem("", TestMenuFunc, null, false));
            SaveOptionScreen.Items[SaveOptionScreen.Items.Count - 1].UpdateFunction = ShowSaveOptionDialog;
            SaveOptionScreen.mFrameScale.X = 0f;
            SaveOptionScreen.mFrameScale.Y = 0f;
            // EditMenu was constructed before this screen existed. Setting mScreenToReturnTo only
            // after SaveOptionScreen is assigned gives EditMenu the newly built object. Moved
            // above that assignment, it would store the previous value again.
            EditMenu.mScreenToReturnTo = SaveOptionScreen;

            DeleteLeague = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            DeleteLeague.Items.Add(new MenuItem("", TestMenuFunc, null));
            DeleteLeague.Items[DeleteLeague.Items.Count - 1].UpdateFunction = DeleteLeagueFunc;

            ChangePlayerName = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            ChangePlayerName.Items.Add(new MenuItem("", TestMenuFunc, null));
            ChangePlayerName.Items[ChangePlayerName.Items.Count - 1].UpdateFunction = ChangePlayerNameFunc;

            BailToWebSite = new MenuScreen("", null, MenuScreen.Justification.eCentre, MainMenu);
            BailToWebSite.Items.Add(new MenuItem("", TestMenuFunc, null));
            BailToWebSite.Items[BailToWebSite.Items.Count - 1].UpdateFunction = BailToUpdate;

            // Stadium editor
            StadiumEditScreen = new MenuScreen("Stadium Editing", null, MenuScreen.Justification.eLeft, EditMenu);
            StadiumEditScreen.ClearScreen = false;
            StadiumEditScreen.Items.Add(new MenuItem("Change Stand", ToggleStand, null));
            StadiumEditScreen.Items.Add(new MenuItem("Stand Size", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeStandSize;
            StadiumEditScreen.Items.Add(new MenuItem("Stand slope", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeStandSlope;
            StadiumEditScreen.Items.Add(new MenuItem("Front Wall Height", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeFrontWallHeight;
            StadiumEditScreen.Items.Add(new MenuItem("Rear Wall Height", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeRearWallHeight;
            StadiumEditScreen.Items.Add(new MenuItem("Ad Size", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeAdHeight;
            StadiumEditScreen.Items.Add(new MenuItem("Roof Size", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeRoofSize;
            StadiumEditScreen.Items.Add(new MenuItem("Roof Pitch", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeRoofPitch;
            StadiumEditScreen.Items.Add(new MenuItem("Distance from pitch", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangeAdOffset;
            StadiumEditScreen.Items.Add(new MenuItem("Mark as an away stand", MakeAwayStand, null));
            StadiumEditScreen.Items.Add(new MenuItem("Copy to all stands", DuplicateStands, null));
            // This is the only stadium row carrying both a select action, ChangePitchPattern, and
            // an update hook, ChangePitchPatternBounce.
            StadiumEditScreen.Items.Add(new MenuItem("Change pitch pattern", ChangePitchPattern, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangePitchPatternBounce;
            StadiumEditScreen.Items.Add(new MenuItem("Pitch Width", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangePitchWidth;
            StadiumEditScreen.Items.Add(new MenuItem("Pitch Length", TestMenuFunc, null));
            StadiumEditScreen.Items[StadiumEditScreen.Items.Count - 1].UpdateFunction = ChangePitchLength;
            StadiumEditScreen.mBackGroundColour = transparent;
            StadiumEditScreen.mFrameScale.Y = 2.2f;
            StadiumEditScreen.mFrameScale.X = 1.4f;
            StadiumEditScreen.mFrameOffset.X = -250f;
            StadiumEditScreen.mRenderFunc = StadiumEditScreen.StadiumEditMenuRender;
            StadiumEditScreen.mUpdateFunc = StadiumEditScreen.StadiumEditMenuUpdate;
            MenuScreens.Add(StadiumEditScreen);

            // Player editing
            PlayerSelectScreen = new MenuScreen("Select Player", null, MenuScreen.Justification.eCentre, EditMenu);
            PlayerSelectScreen.Items.Add(new MenuItem("", ProceedToPlayerEdit, null));
            PlayerSelectScreen.mRenderFunc = PlayerSelectScreen.PlayerSelectRender;
            PlayerSelectScreen.mUpdateFunc = PlayerSelectScreen.PlayerSelectUpdate;
            PlayerSelectScreen.mBackGroundColour = Color.DarkBlue;
            PlayerSelectScreen.mFrameScale.X = 2.2f;
            PlayerSelectScreen.mFrameScale.Y = 2.3f;
            MenuScreens.Add(PlayerSelectScreen);

            // Change Name runs PromptForNewName on selection; the other eight rows change values
            // through update hooks. mTextOffset shifts the text 100 units left, on top of the
            // frame's own 150 unit left offset.
            PlayerEditScreen = new MenuScreen("Player Edit", null, MenuScreen.Justification.eLeft, PlayerSelectScreen);
            PlayerEditScreen.ClearScreen = false;
            PlayerEditScreen.Items.Add(new MenuItem("Change Name", PromptForNewName, null));
            PlayerEditScreen.Items.Add(new MenuItem("Role", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerRole;
            PlayerEditScreen.Items.Add(new MenuItem("Star Rating", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerStarRating;
            PlayerEditScreen.Items.Add(new MenuItem("Height", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerHeight;
            PlayerEditScreen.Items.Add(new MenuItem("Weight", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerWeight;
            PlayerEditScreen.Items.Add(new MenuItem("Appearance", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerAppearance;
            PlayerEditScreen.Items.Add(new MenuItem("Hair Colour", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerHair;
            PlayerEditScreen.Items.Add(new MenuItem("Hair Style", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerHairModel;
            PlayerEditScreen.Items.Add(new MenuItem("Squad Number", TestMenuFunc, null));
            PlayerEditScreen.Items[PlayerEditScreen.Items.Count - 1].UpdateFunction = ChangePlayerSquadNumber;
            PlayerEditScreen.mFrameOffset.X = -150f;
            PlayerEditScreen.mTextOffset.X = -100f;
            PlayerEditScreen.mRenderFunc = PlayerEditScreen.PlayerEditRender;
            PlayerEditScreen.mUpdateFunc = PlayerEditScreen.PlayerEditUpdate;
            PlayerEditScreen.mBackGroundColour = transparent;
            PlayerEditScreen.mFrameScale.X = 2.2f;
            PlayerEditScreen.mFrameScale.Y = 2f;
            MenuScreens.Add(PlayerEditScreen);

            // Kit editor
            ShirtEditMenu = new MenuScreen("", null, MenuScreen.Justification.eLeft, EditMenu);
            ShirtEditMenu.ClearScreen = false;
            ShirtEditMenu.mFrameOffset.X = -250f;
            ShirtEditMenu.Items.Add(new MenuItem("Change Shirt Style", SwitchShirtStyleFunc, null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Shirt Colour", EditShirtColorFunc, null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Second Shirt Colour", EditAltShirtColorFunc, null));
            ShirtEditMenu.Items.Add(new MenuItem("Change Shorts Style", SwitchShortStyleFunc, null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Shorts Colour", EditShortsColorFunc, null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Second Shorts Colour", EditAltShortsFunc, null));
            ShirtEditMenu.Items.Add(new MenuItem("Edit Number Colour", EditNumberFunc, null));
            ShirtEditMenu.Items.Add(new MenuItem("Randomize", Randomize, null));
            ShirtEditMenu.mFrameScale.X = 2f;
            ShirtEditMenu.mFrameScale.Y = 2f;
            ShirtEditMenu.mBackGroundColour = transparent;
            ShirtEditMenu.mRenderFunc = ShirtEditMenu.ShirtEditMenuRender;
            ShirtEditMenu.mUpdateFunc = ShirtEditMenu.ShirtEditMenuUpdate;
            MenuScreens.Add(ShirtEditMenu);

            // In game menus
            InGameMenu = new MenuScreen("In Game Menu", null, MenuScreen.Justification.eCentre, null);
            InGameMenu.Items.Add(new MenuItem("Continue Game", ContinueGame, null));
            InGameMenu.Items.Add(new MenuItem("Manage Team", SubstitutePlayer, null));
            InGameMenu.Items.Add(new MenuItem("Controls", ShowControls, null));
            InGameMenu.Items.Add(new MenuItem("Options", OptionsMenuFunc, null));
            InGameMenu.Items.Add(new MenuItem("Restart Game", ReSetGame, null));
            InGameMenu.Items.Add(new MenuItem("Abandon Game", ReturnToFrontEnd, null));
            InGameMenu.mFrameScale.X = 1.5f;
            InGameMenu.mFrameScale.Y = 1.9f;
            InGameMenu.mBackGroundColour = Color.LightBlue;
            InGameMenu.mBackGroundColour = Color.DarkBlue;
            MenuScreens.Add(InGameMenu);

            // DebugMenu hangs from InGameMenu but is not added to MenuScreens. It takes MainMenu's
            // colour.
            DebugMenu = new MenuScreen("", null, MenuScreen.Justification.eCentre, InGameMenu);
            DebugMenu.Items.Add(new MenuItem("Toggle Debug Camera", DebugCamera, null));
            DebugMenu.Items.Add(new MenuItem("Show FPS", ShowFPS, null));
            DebugMenu.Items.Add(new MenuItem("Enable pause on X", PauseOnX, null));
            DebugMenu.Items.Add(new MenuItem("RoboRef", RoboRef, null));
            DebugMenu.mFrameScale.X = 2f;
            DebugMenu.mFrameScale.Y = 2f;
            DebugMenu.mBackGroundColour = MainMenu.mBackGroundColour;

            // SubstitutesMenu and LineUpMenu below have no items and are driven entirely by their
            // own update and render hooks, sharing dark blue and a 2.5 by 1.9 frame.
            // SubstitutesMenu hangs from InGameMenu, while LineUpMenu hangs from EditMenu.
            SubstitutesMenu = new MenuScreen("Manage Team", null, MenuScreen.Justification.eCentre, InGameMenu);
            SubstitutesMenu.mRenderFunc = SubstitutesMenu.SubstituteRender;
            SubstitutesMenu.mUpdateFunc = SubstitutesMenu.SubstituteUpdate;
            SubstitutesMenu.mBackGroundColour = Color.DarkBlue;
            SubstitutesMenu.mFrameScale.X = 2.5f;
            SubstitutesMenu.mFrameScale.Y = 1.9f;
            MenuScreens.Add(SubstitutesMenu);

            LineUpMenu = new MenuScreen("Starting Line Up", null, MenuScreen.Justification.eCentre, EditMenu);
            LineUpMenu.mRenderFunc = LineUpMenu.LineUpRender;
            LineUpMenu.mUpdateFunc = LineUpMenu.LineUpUpdate;
            LineUpMenu.mBackGroundColour = Color.DarkBlue;
            LineUpMenu.mFrameScale.X = 2.5f;
            LineUpMenu.mFrameScale.Y = 1.9f;
            MenuScreens.Add(LineUpMenu);

            // Start on the intro screen
            RantScreen.Items[0].IsSelected = true;
            CurrentScreen = RantScreen;
            LastScreenForRender = RantScreen;
        }
    }
}
