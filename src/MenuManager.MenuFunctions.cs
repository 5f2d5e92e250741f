/*
 * Holds the menu actions that run when items are chosen or adjusted, along with the input helpers
 * they rely on. Many actions raise a modal message by filling the shared dialog fields
 * (mDialogActive, mHideDialog, mDialogText, mDialogContinueString) and naming the
 * ScreenToProgressTo screen that comes next. Networking actions first set GameNet flags such as
 * IsSystemLink and IsPrivateServer, and later steps read those flags, so each flag must be set
 * before its screen changes. Asynchronous join and keyboard requests finish in callbacks, which
 * store their result in GameNet or mDialogString before moving on. Save-device actions open the
 * "Fitba" container and work under its TeamDefs folder, while keeping GameMan.DivisionNames and
 * TeamDefinitions in step with the folders and files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace Fitba
{
    public partial class MenuManager
    {

        //****************************************************************
        //Screen Change functions
        private void StartSystemLinkFunc()
        {
            // Sets IsSystemLink before the screen changes, because ValidProfileSignedIn and
            // ShowSignInDialog read it later to decide whether Live sign-in is required.
            ClearPadPositions();
            Game.GameMan.GameNet.IsSystemLink = true;
            ChangeToScreen(MPMenu3);
        }
        private void StartLiveFunc()
        {
            //If trial mode give advert
            if (Guide.IsTrialMode)
            {
                mDialogActive = Dialog.eActive;
                mHideDialog = false;
                mDialogText.Clear();
                mDialogContinueString = " Visit Marketplace";
                mDialogText.Add(BuyNeeded);
                mDialogText.Add(BuyNeeded1);
                mDialogText.Add(BuyNeeded2);
                ScreenToProgressTo = DummyBuyScreen;
            }
            else
            { 
                ClearPadPositions();
                // Clearing IsSystemLink makes ValidProfileSignedIn require every signed-in gamer
                // to be on Live with online privileges.
                Game.GameMan.GameNet.IsSystemLink = false;
                ChangeToScreen(MPMenu2);
            }
        }
        private void StartNetworkGame()
        {

        }

        /// <summary>
        /// Completes an invite join started in ShowSignInDialog2. On success the session is stored
        /// and its callbacks are hooked up before the lobby opens, so no session events are missed.
        /// On failure it falls back to the main menu and shows the network message or the invite
        /// sign-in help.
        /// </summary>
        public void JoinInvitedCallback(IAsyncResult ar)
        {
            try
            {
                Game.GameMan.GameNet.NetSession = NetworkSession.EndJoinInvited(ar);
                Game.GameMan.GameNet.SetCallbacks();
                ChangeToScreen(LobbyMenu);
            }
            catch (NetworkException ex)
            {
                System.Console.WriteLine(ex.ToString());
                ChangeToScreen(MainMenu);
                PopInfoDialog(ex.Message);
            }
            catch (GamerPrivilegeException ex)
            {
                System.Console.WriteLine(ex.ToString());
                ChangeToScreen(MainMenu);
                ShowInviteFailedSignIn();
            }
        }


        /// <summary>
        /// Completes a BeginJoin from JoinThisServer. Unlike the invite path, a failure here leaves
        /// the current screen in place and only shows the exception message.
        /// </summary>
        private void JoinSessionRequestCallback(IAsyncResult ar)
        {
            try
            {
                // EndJoin throws the network or privilege exceptions caught below, so the session
                // field is only assigned on a successful join.
                Game.GameMan.GameNet.NetSession = NetworkSession.EndJoin(ar);
                
                Game.GameMan.GameNet.SetCallbacks();

                ChangeToScreen(LobbyMenu);
            }
            catch (NetworkException ex)
            {
                System.Console.WriteLine(ex.ToString());
                PopInfoDialog(ex.Message);
            }
            catch (GamerPrivilegeException ex)
            {
                System.Console.WriteLine(ex.ToString());
                PopInfoDialog(ex.Message);
            }
        }

        /// <summary>
        /// Builds a four-line version mismatch message through Game.MenuMan and leaves no screen to
        /// progress to after it is acknowledged.
        /// </summary>
        public void ServerVersionError()
        {
            Game.MenuMan.mDialogActive = MenuManager.Dialog.eActive;
            Game.MenuMan.mHideDialog = false;
            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogContinueString = " Continue";
            Game.MenuMan.mDialogText.Add(VersionMisMatch1);
            Game.MenuMan.mDialogText.Add(VersionMisMatch2);
            Game.MenuMan.mDialogText.Add(VersionMisMatch3);
            Game.MenuMan.mDialogText.Add(VersionMisMatch4);
            Game.MenuMan.ScreenToProgressTo = null;
        }

        /// <summary>
        /// Joins the available session that matches the selected menu item, and does nothing while
        /// a live session is still held.
        /// </summary>
        public void JoinThisServer()
        {
            if (Game.GameMan.GameNet.NetSession == null || Game.GameMan.GameNet.NetSession.IsDisposed)
            {
                // The item's position in the screen list is its index into AvailableSessions. When
                // no item is selected, i ends equal to the item count, and the bound check below
                // then skips the join.
                int i = 0;
                foreach (MenuItem mi in Game.MenuMan.CurrentScreen.Items)
                {
                    if (mi.IsSelected == true)
                        break;
                    i++;
                }

                if (Game.GameMan.GameNet.AvailableSessions.IsDisposed == false && i < Game.GameMan.GameNet.AvailableSessions.Count)
                {
                    AvailableNetworkSession session = Game.GameMan.GameNet.AvailableSessions[i];

                    // The join finishes in JoinSessionRequestCallback. The available session list
                    // is then disposed, so a second call cannot join from it because of the
                    // IsDisposed check above.
                    NetworkSession.BeginJoin(session,
                                           new AsyncCallback(JoinSessionRequestCallback), null);

                    Game.GameMan.GameNet.AvailableSessions.Dispose();
                }
            }
        }

       /// <summary>
       /// Returns false when nobody is signed in. For system link, any single signed-in profile is
       /// enough. For Live, every signed-in gamer must be on Live and allowed online sessions, so
       /// one local-only profile fails the whole check.
       /// </summary>
       public bool ValidProfileSignedIn()
        {
            if (Gamer.SignedInGamers.Count == 0)
                return false;

            if (Game.GameMan.GameNet.IsSystemLink == false)
            {
                for (int i = 0; i < Gamer.SignedInGamers.Count; ++i)
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[i];

                    if (gamer.IsSignedInToLive == false)
                        return false;

                    if (gamer.Privileges.AllowOnlineSessions == false)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Opens the server browser for a client. Nothing happens while the Guide is visible, since
        /// the Guide cannot be shown again over itself.
        /// </summary>
        private void StartClientFunc()
        {
            if (Guide.IsVisible == true)
                return;
            //If no profile signed in give message
            if (ValidProfileSignedIn() == false)
            {
                // Without a suitable profile, this message offers the sign-in dialog through
                // DummySignInScreen instead of connecting.
                mDialogActive = Dialog.eActive;
                mHideDialog = false;
                mDialogContinueString = " Sign In Dialog";
                mDialogText.Clear();
                mDialogText.Add(SignedInFail);
                mDialogText.Add(SignedInFail1);
                mDialogText.Add(SignedInFail2);
                ScreenToProgressTo = DummySignInScreen;
            }
            //Has a profile signed in so proceed
            else
            {
                Game.GameMan.GameNet.InitializeClientConnection();
                ChangeToScreen(ServerSelectMenu);
                // A client may pick either team or change it, and is not forced to choose.
                TeamSelectAllowHomeTeamChoice = true;
                TeamSelectAllowAwayTeamChoice = true;
                TeamSelectForceAChoice = false;
                TeamSelectAllowTeamChange = true;
                Game.GameMan.NetworkGame = true;
            }
        }

        /// <summary>
        /// Both server variants only differ in the IsPrivateServer flag, which must be set before
        /// StartServerFunc initialises the connection.
        /// </summary>
        private void StartPrivateServerFunc()
        {
            Game.GameMan.GameNet.IsPrivateServer = true;
            StartServerFunc();
        }

        private void StartPublicServerFunc()
        {
            Game.GameMan.GameNet.IsPrivateServer = false;
            StartServerFunc();
        }

        private void StartServerFunc()
        {
            if (Guide.IsVisible == true)
                return;
            //If no profile signed in give message
            if (ValidProfileSignedIn() == false)
            {
                mDialogActive = Dialog.eActive;
                mHideDialog = false;
                mDialogContinueString = " Sign In Dialog";
                mDialogText.Clear();
                mDialogText.Add(SignedInFail);
                mDialogText.Add(SignedInFail1);
                mDialogText.Add(SignedInFail2);
                ScreenToProgressTo = DummySignInScreen;
            }
            //Has a profile signed in so proceed
            else
            {
                // The host's current home and away definitions are copied into GameNet before
                // InitializeServerConnection, so they are already in place when the server starts.
                Game.GameMan.GameNet.NetHomeTeamDef = Game.GameMan.HomeTeam.TeamDefinition;
                Game.GameMan.GameNet.NetAwayTeamDef = Game.GameMan.AwayTeam.TeamDefinition;
                Game.GameMan.GameNet.InitializeServerConnection();
                ChangeToScreen(LobbyMenu);
                TeamSelectAllowHomeTeamChoice = true;
                TeamSelectAllowAwayTeamChoice = true;
                TeamSelectForceAChoice = false;
                TeamSelectAllowTeamChange = true;
                Game.GameMan.NetworkGame = true;
            }
        }

        /// <summary>
        /// Remembers the calling screen so the options screen can return to it. CreditFunc and
        /// HintFunc also store their return point on OptionsMenu.
        /// </summary>
        private void OptionsMenuFunc()
        {
            OptionsMenu.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
            ChangeToScreen(OptionsMenu);
        }
        private void SPMenuFunc()
        {
            // Every signed-in gamer's presence is updated, not only the one using the menu.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.WatchingSinglePlayerGame;
            }
            Game.GameMan.NetworkGame = false;
            ChangeToScreen(SPMenu);
            
        }
        private void MPMenuFunc()
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.TitleScreen;
            }
            ChangeToScreen(MPMenu);
        }
        /// <summary>
        /// Opens the Marketplace for the first signed-in gamer allowed to buy content. If no such
        /// gamer exists, it opens a one-pane sign-in instead. Both paths return to the main menu.
        /// </summary>
        public void ShowBuyDialog2()
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.Privileges.AllowPurchaseContent == true)
                {
                    Guide.ShowMarketplace(gamer.PlayerIndex);
                    ChangeToScreen(MainMenu);
                    return;
                }
            }
            Guide.ShowSignIn(1, false);
            ChangeToScreen(MainMenu);
        }

        /// <summary>
        /// Opens the Marketplace for the pad that last drove the menu when that gamer may purchase.
        /// Otherwise it finds another gamer who can buy and asks the player to switch pads, or
        /// falls back to sign-in.
        /// </summary>
        public void ShowMarket()
        {
            // SingleProfile stays true when no signed-in gamer is on the last menu controller. It
            // turns false when that gamer exists but lacks purchase rights, and this decides which
            // message is shown.
            bool SingleProfile = true;
            if (Gamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == Game.MenuMan.mLastMenuController)
                    {
                        
                        if (gamer.Privileges.AllowPurchaseContent == true)
                        {
                            Guide.ShowMarketplace(gamer.PlayerIndex);
                            return;
                        }
                        else
                            SingleProfile = false;
                    }
                    

                }
                // Selects the first gamer with purchase rights; -1 means none was found.
                int ToContinue = -1;
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.Privileges.AllowPurchaseContent == true)
                    {
                        ToContinue = (int)gamer.PlayerIndex;
                        break;
                    }
                }

                if (ToContinue == -1)
                {
                    Guide.ShowSignIn(1, false);
                    return;
                }
                else
                {
                    mDialogActive = Dialog.eActive;
                    mHideDialog = false;
                    mDialogText.Clear();
                    // PlayerIndex is zero-based, so a gamer on PlayerIndex.Two (value 1) gives "
                    // Continue with Pad 2".
                    mDialogContinueString = " Continue with Pad " + (ToContinue + 1).ToString();
                    if (SingleProfile == true)
                    {
                        mDialogText.Add(NotThisPad);
                                       
                    }
                    else
                    {
                        mDialogText.Add(NotThisPad2);
                        mDialogText.Add(NotThisPad3);
                    }
                    ScreenToProgressTo = DummyBuyScreen2;
                }
            }
            else
            {
                Guide.ShowSignIn(1, false);
            }
        }


        private void CreditFunc()
        {
            OptionsMenu.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
            ChangeToScreen(CreditMenu);
        }
        private void HintFunc()
        {
            OptionsMenu.mScreenToReturnTo = Game.MenuMan.CurrentScreen;
            ChangeToScreen(HintMenu);
        }

        /// <summary>
        /// Converts an RGB colour to HSV to place the picker pointers. The fine Y fraction is 1
        /// minus value (brightness), the fine X fraction is saturation, and PointerXFrac is hue
        /// scaled to 0..1.
        /// </summary>
        public void SetSlidersFromColor(Color SrcCol)
        {
            //Order the sliders to be 'correct' for the initial color value;
            Vector3 temp = SrcCol.ToVector3();

            float Min, Max, diff;
            // Example: for (1, 0.5, 0), Min is 0 and Max is 1, so FinePointerYFrac becomes 0 and
            // diff becomes 1.
            Min = Math.Min(temp.X, Math.Min(temp.Y, temp.Z));
            Max = Math.Max(temp.X, Math.Max(temp.Y, temp.Z));
            Game.
                MenuMan.FinePointerYFrac = 1.0f - Max;

            diff = Max - Min;

            // Black has zero brightness, so saturation and hue are undefined; both are set to 0
            // and the function stops before any division by Max.
            if(Max!=0)
                Game.MenuMan.FinePointerXFrac = diff / Max;
            else
            {
                Game.MenuMan.FinePointerXFrac = 0.0f;
                Game.MenuMan.PointerXFrac = 0.0f;
                return;
            }
            // For greys the channels are equal and diff is 0, so hue is set to 0 to avoid dividing
            // by zero below.
            if (diff == 0.0f)
            {
                Game.MenuMan.PointerXFrac = 0.0f;
                return;
            }

            // Hue falls in one of six sectors, depending on which channel is largest. For (1, 0.5,
            // 0), red is largest, which gives (0.5 - 0) / 1 = 0.5.
            if (temp.X == Max)
            {
                Game.MenuMan.PointerXFrac = (temp.Y - temp.Z) / diff;
                // A negative result wraps into the top sector. For (1, 0, 0.5), (0 - 0.5) / 1 =
                // -0.5 becomes 5.5.
                if (Game.MenuMan.PointerXFrac < 0.0f)
                    Game.MenuMan.PointerXFrac += 6.0f;
            }
            else if (temp.Y == Max)
            {
                Game.MenuMan.PointerXFrac = 2.0f + (temp.Z - temp.X) / diff;
            }
            else
            {
                Game.MenuMan.PointerXFrac = 4.0f + (temp.X - temp.Y) / diff;
            }
            // Dividing the sector value by 6 maps hue to 0..1. For example, 0.5 becomes about
            // 0.083 and 5.5 becomes about 0.917.
            Game.MenuMan.PointerXFrac = Game.MenuMan.PointerXFrac / 6.0F;
        }

        private void SwitchShirtStyleFunc()
        {
            // Steps through the shirt styles and wraps to plain when the eNumShirtStyles count
            // value is reached. Shorts use the same cycle.
            EditStrip.ShirtStyle++;
            if (EditStrip.ShirtStyle == TeamDef.eShirtStyle.eNumShirtStyles)
                EditStrip.ShirtStyle = TeamDef.eShirtStyle.eShirtPlain;
                            
        }
    
        private void SwitchShortStyleFunc()
        {
            EditStrip.ShortStyle++;
            if (EditStrip.ShortStyle == TeamDef.eShortStyle.eNumShortStyles)
                EditStrip.ShortStyle = TeamDef.eShortStyle.eShortPlain;
        }
        
        /// <summary>
        /// Records which strip colour is being edited, places the sliders from its current value,
        /// and then opens the picker. The four similar functions below follow the same order for
        /// their own colours.
        /// </summary>
        private void EditShirtColorFunc()
        {
            Game.MenuMan.mEditCol = ColorBeingEdited.eBaseShirt;
            SetSlidersFromColor(EditStrip.BaseShirtColor);
            Game.MenuMan.mColorPickerActive = true;
        
        }
        private void EditAltShirtColorFunc()
        {
            Game.MenuMan.mEditCol = ColorBeingEdited.eSecondShirt;
            SetSlidersFromColor(EditStrip.ShirtColor);
            Game.MenuMan.mColorPickerActive = true;
        
        }
        private void EditShortsColorFunc()
        {
            Game.MenuMan.mEditCol = ColorBeingEdited.eBaseShort;
            SetSlidersFromColor(EditStrip.BaseShortColor);
            Game.MenuMan.mColorPickerActive = true;
        
        }
        private void EditAltShortsFunc()
        {
            Game.MenuMan.mEditCol = ColorBeingEdited.eSecondShort;
            SetSlidersFromColor(EditStrip.SecondShortColor);
            Game.MenuMan.mColorPickerActive = true;
        
        }
        private void EditNumberFunc()
        {
            Game.MenuMan.mEditCol = ColorBeingEdited.eNumberCol;
            SetSlidersFromColor(EditStrip.NumberColor);
            Game.MenuMan.mColorPickerActive = true;
        
        }

        /// <summary>
        /// Opens the on-screen keyboard for the selected home-team player and shows a text-input
        /// dialog while it is up. Returns at once if the Guide is already visible, so a second
        /// request cannot overlap the first.
        /// </summary>
        private void PromptForNewName()
        {
            //Stop a callback during a currently active dialog
            if (Guide.IsVisible == true)
                return;
            Guide.BeginShowKeyboardInput(Game.MenuMan.mLastMenuController,
                                                        "Enter Player Name",
                                                        "Please enter the name for your player",
                                                        Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName,
                                                        GuidePromptCallback, GuideCallbackObject);



            // ScreenToProgressTo is set to ChangePlayerName so that, once the keyboard returns a
            // name, progressing from the dialog reaches the name-change step.
            Game.MenuMan.mHideDialog = true;
            Game.MenuMan.ScreenToProgressTo = Game.MenuMan.ChangePlayerName;
            Game.MenuMan.mDialogText.Clear();
            Game.MenuMan.mDialogText.Add("Enter Player Name");
            Game.MenuMan.PopStringInputDialog();
        }


        /// <summary>
        /// Runs when the keyboard closes. A cancelled keyboard returns null, so only a typed name
        /// calls ProgressFromDialog; the dialog is marked inactive either way.
        /// </summary>
        private void GuidePromptCallback(IAsyncResult ar)
        {
            Game.MenuMan.mDialogString = Guide.EndShowKeyboardInput(ar);
            Game.MenuMan.mDialogActive = Dialog.eInActive;
            
            if (Game.MenuMan.mDialogString != null)
            {
                Game.MenuMan.ProgressFromDialog();
            }
        }


        /// <summary>
        /// Creates a division folder under TeamDefs and registers the name. It returns false only
        /// when no save device is connected; an existing folder still returns true, without adding
        /// the name again.
        /// </summary>
        public bool CreateDivisionDir( string DirName)
        {
            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                return false;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");

            string filePath = Path.Combine(container.Path, "TeamDefs/");
            if (!Directory.Exists(filePath + DirName))
            {
                Directory.CreateDirectory(filePath + DirName);
                Game.GameMan.DivisionNames.Add(DirName);
            }
            container.Dispose();
            return true;

        }


        /// <summary>
        /// Creates the division typed into the dialog and selects it. CreateDirectory does nothing
        /// for an existing folder, and the Contains check prevents a duplicate name in the list.
        /// </summary>
        private void CreateNewDivisionFunc()
        {
            
            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                ChangeToScreen(EditTeamSelect);
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string filePath = Path.Combine(container.Path, "TeamDefs/");
            Directory.CreateDirectory(filePath + mDialogString);
            if (!Game.GameMan.DivisionNames.Contains(mDialogString))
            {
                Game.GameMan.DivisionNames.Add(mDialogString);
            }
            // Selection follows the new or existing entry's position in DivisionNames.
            Game.MenuMan.CompTeamCurrentDivisionSelectIndex = Game.GameMan.DivisionNames.IndexOf(mDialogString);
            ChangeToScreen(EditTeamSelect);
            container.Dispose();


        }

        /// <summary>
        /// Disposes the online session and clears the reference, so JoinThisServer's null check
        /// allows a new join afterwards.
        /// </summary>
        private void QuitOnlineConfirmUpdate()
        {
            Game.GameMan.GameNet.NetSession.Dispose();
            Game.GameMan.GameNet.NetSession = null;
            ChangeToScreen(MPMenu2);
        }

        /// <summary>
        /// Removes the selected division's folder and its name, then moves the selection one entry
        /// up.
        /// </summary>
        private void DeleteLeagueFunc()
        {
            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                ChangeToScreen(EditTeamSelect);
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string filePath = Path.Combine(container.Path, "TeamDefs/");
            // Directory.Delete without the recursive flag only removes an empty folder, so the
            // division must hold no team files.
            Directory.Delete(filePath + Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex]);
            Game.GameMan.DivisionNames.Remove(Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex]);
            // Deleting the first division (index 0) leaves the index at -1.
            Game.MenuMan.CompTeamCurrentDivisionSelectIndex--;
            ChangeToScreen(EditTeamSelect);
            container.Dispose();
        }

        /// <summary>
        /// Deletes the selected team's file and its definition. FileName is relative to TeamDefs
        /// and includes the division folder, for example "Premier/Rovers.xml".
        /// </summary>
        private void DeleteTeamFunc()
        {
            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                ChangeToScreen(EditTeamSelect);
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string filePath = Path.Combine(container.Path, "TeamDefs/" + Game.GameMan.TeamDefinitions[CompTeamSelectIndex].FileName);

            File.Delete(filePath);

            Game.GameMan.TeamDefinitions.Remove(Game.GameMan.TeamDefinitions[CompTeamSelectIndex]);
            // The team list has shrunk by one, so the selection index is recalculated before the
            // edit screen uses it.
            EditMenu.ReSetCompTeamSelectIndex();
            ChangeToScreen(EditTeamSelect);
            container.Dispose();
        }

        private void SaveChangesAndExit()
        {
            SaveWholeTeamDef();
            ChangeToScreen(EditTeamSelect);
        }

        /// <summary>
        /// Handles leaving the team editor. Returns at once if a dialog is already open. It offers
        /// to save when there are unsaved changes; otherwise it restores the pre-edit definition
        /// and goes back.
        /// </summary>
        private void ShowSaveOptionDialog()
        {
            if (mDialogActive != MenuManager.Dialog.eInActive)
                return;
            //If we've made changes
            if (Game.MenuMan.PotentialUnsavedChanges == true)
            {
                mDialogActive = Dialog.eActive;
                mHideDialog = false;
                mDialogContinueString = " Save Changes";
                mDialogText.Clear();
                mDialogText.Add(SaveOption);
                mDialogText.Add(SaveOption2);
                mDialogText.Add(SaveOption3);
                mDialogText.Add(SaveOption4);
                ScreenToProgressTo = SaveChangesAndExitScreen;
                // Clearing the flag means the next call takes the restore branch and discards the
                // edits.
                Game.MenuMan.PotentialUnsavedChanges = false;
            }
            //No changes to save, so just restore state back to pre-edit
            else
            {
                // Copying PreEditDef back undoes every change to the home team. The stands are
                // then rebuilt so the pitch shows the restored definition.
                PreEditDef.CopyTo(Game.GameMan.HomeTeam.TeamDefinition);
                Game.PitchRend.InitializeStandDefinitions();
                ChangeToScreen(Game.MenuMan.CurrentScreen.mScreenToReturnTo);

            }

        }

        private void ShowBuyDialog()
        {
            ShowMarket();

            ChangeToScreen(MainMenu);
        }
        /// <summary>
        /// For system link the online-only flag is false, so local profiles may sign in. For Live
        /// it is true, up to MaxLocalPlayers panes.
        /// </summary>
        private void ShowSignInDialog()
        {
            bool AllowOnlineSession = true;
            if (Game.GameMan.GameNet.IsSystemLink == true)
                AllowOnlineSession = false;
            Guide.ShowSignIn(Game.GameMan.GameNet.MaxLocalPlayers, AllowOnlineSession );

            ChangeToScreen(MPMenu2);
        }

        /// <summary>
        /// Starts joining the accepted invite with all signed-in gamers and moves to the lobby at
        /// once; JoinInvitedCallback later confirms the join or falls back.
        /// </summary>
        private void ShowSignInDialog2()
        {
            if (Game.MenuMan.ValidProfileSignedIn() == false)
            {
                Game.MenuMan.ShowInviteFailedSignIn();
            }
            else
            {
                NetworkSession.BeginJoinInvited(Gamer.SignedInGamers, new AsyncCallback(Game.MenuMan.JoinInvitedCallback), null);
                ChangeToScreen(LobbyMenu);
            }
        }
        /// <summary>
        /// Builds the five-line invite sign-in failure message, which progresses to
        /// DummySignInScreenInviteFailed.
        /// </summary>
        public void ShowInviteFailedSignIn()
        {
            mDialogActive = Dialog.eActive;
            mHideDialog = false;
            mDialogContinueString = " Continue";
            mDialogText.Clear();
            mDialogText.Add(InviteSignedInFail);
            mDialogText.Add(InviteSignedInFail1);
            mDialogText.Add(InviteSignedInFail2);
            mDialogText.Add(InviteSignedInFail3);
            mDialogText.Add(InviteSignedInFail4);
            ScreenToProgressTo = DummySignInScreenInviteFailed;

        }
        /// <summary>
        /// Applies the name from the keyboard, then regenerates the shirt texture so the printed
        /// name matches. The screen title is rebuilt as name and squad number, for example "Player
        /// Edit: Smith (9)".
        /// </summary>
        private void ChangePlayerNameFunc()
        {
            Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName = mDialogString;

            Game.GameMan.HomeTeam.UpdateShirtTex(EditBody);
                        
            PlayerEditScreen.Title = "Player Edit: " + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mName + " (" + Game.GameMan.HomeTeam.TeamDefinition.PlayerInfo[Game.MenuMan.PlayerSelectIndex].mSquadNo.ToString() + ")";
            ChangeToScreen(PlayerEditScreen);
        }

        /// <summary>
        /// Sets the browser flag and address before QuitRequested, so both are in place when the
        /// quit is handled.
        /// </summary>
        private void BailToUpdate()
        {
            Game.LaunchBrowserOnBail = true;
            Game.BailURL = "http://www.gamestudio.example/downloads.html";
            Game.GameMan.QuitRequested = true;
        }

        /// <summary>
        /// Both directions call the same toggle, so the setting has two states and either press
        /// flips it. ChangeRumble works the same way.
        /// </summary>
        private void ChangeDifficultyLevel()
        {
            if (LeftDeBounce() == true)
            {
                ToggleDifficultyFunc();
            }
            else if (RightDeBounce() == true)
            {
                ToggleDifficultyFunc();
            }

        }

        /// <summary>
        /// Marks the save device as not chosen and returns to the main menu.
        /// </summary>
        private void ChangeStorageDeviceFunc()
        {
            Game.SaveDeviceChosen = Game.SaveDeviceStates.eSaveDeviceNotChosen;
            ChangeToScreen(MainMenu);

        }
        /// <summary>
        /// Steps the half length through 60, 90, 150 and 300 seconds with one press per step. Any
        /// other stored value resets to 90 in either direction.
        /// </summary>
        private void ChangeHalfLength()
        {
            if (LeftDeBounce() == true)
            {
                switch (Game.GameSettings.HalfLength)
                {
                    // 60 is the lower end; pressing left keeps it at 60 but still saves.
                    case (60):
                        break;
                    case (90):
                        Game.GameSettings.HalfLength = 60;
                        break;
                    case (150):
                        Game.GameSettings.HalfLength = 90;
                        break;
                    case (300):
                        Game.GameSettings.HalfLength = 150;
                        break;
                    
                    default:
                        Game.GameSettings.HalfLength = 90;
                        break;
                }

                Game.GameSettings.Save();
            }
            else if (RightDeBounce() == true)
            {
                switch (Game.GameSettings.HalfLength)
                {
                    case (60):
                        Game.GameSettings.HalfLength = 90;
                        break;
                    case (90):
                        Game.GameSettings.HalfLength = 150;
                        break;
                    case (150):
                        Game.GameSettings.HalfLength = 300;
                        break;
                    case (300):
                        // 300 is the upper end; pressing right returns without saving.
                        return;

                    default:
                        Game.GameSettings.HalfLength = 90;
                        break;
                }

                Game.GameSettings.Save();
            }

        }
        /// <summary>
        /// Cycles the camera mode through 0, 1 and 2 with wrap-around, so left from 0 gives 2. The
        /// camera offsets are reapplied before saving so the change shows at once.
        /// </summary>
        private void ChangeCameraMode()
        {
            if (LeftDeBounce() == true)
            {
                Game.GameSettings.CameraMode--;
                if (Game.GameSettings.CameraMode < 0)
                    Game.GameSettings.CameraMode = 2;
                Game.GameCamera.SetCameraOffsets();
                Game.GameSettings.Save();
            }
            else if (RightDeBounce() == true)
            {
                Game.GameSettings.CameraMode++;
                if (Game.GameSettings.CameraMode > 2)
                    Game.GameSettings.CameraMode = 0;
                Game.GameCamera.SetCameraOffsets();
                Game.GameSettings.Save();
            }


        }

        private void ChangeRumble()
        {
            if (LeftDeBounce() == true)
            {
                ToggleRumbleFunc();
            }
            else if (RightDeBounce() == true)
            {
                ToggleRumbleFunc();
            }
        }

        /// <summary>
        /// Creates an empty team named from the dialog inside the selected division and, if it
        /// saves, appends it and selects it.
        /// </summary>
        private void AddNewTeamToLeagueFunc()
        {
            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                ChangeToScreen(EditTeamSelect);
                return;
            }
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");
            string filePath = Path.Combine(container.Path, "TeamDefs/");
            container.Dispose();

            TeamDef NewTeam = new TeamDef();
            NewTeam.TeamName = mDialogString;
            // Example: division "Premier" and name "Rovers" give "Premier/Rovers.xml", the
            // relative path that DeleteTeamFunc later combines with TeamDefs.
            NewTeam.FileName = Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex] + "/" + NewTeam.TeamName + ".xml";
            NewTeam.LeagueName = Game.GameMan.DivisionNames[Game.MenuMan.CompTeamCurrentDivisionSelectIndex];
            if (NewTeam.Save(true) == true)
            {
                Game.GameMan.TeamDefinitions.Add(NewTeam);
                // The new team is last in TeamDefinitions, so its index is Count - 1.
                Game.MenuMan.CompTeamSelectIndex = Game.GameMan.TeamDefinitions.Count - 1;
            }

            ChangeToScreen(EditTeamSelect);


        }

        /// <summary>
        /// The "Other" direction checks read W, A, S and D on the keyboard or the right thumbstick
        /// of any connected pad past 0.3. They report the held state, not a fresh press.
        /// </summary>
        public bool OtherLeftPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.A))
            {
                return true;
            }
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected == true)
                {
                    if (Game.CurrentPadState[i].ThumbSticks.Right.X < -0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True while Start is held on any connected pad; held presses are not filtered out.
        /// </summary>
        public bool StartPressed()
        {
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected == true)
                {
                    GamePadButtons Buttons = Game.CurrentPadState[i].Buttons;
                    if (Buttons.Start == ButtonState.Pressed)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool OtherRightPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.D))
            {
                return true;
            }


            {
                for (int i = 0; i < Game.CurrentPadState.Length; i++)
                {
                    if (Game.CurrentPadState[i].IsConnected == true)
                    {
                        if (Game.CurrentPadState[i].ThumbSticks.Right.X > 0.3f)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool OtherUpPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.W))
            {
                return true;
            }
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected == true)
                {
                    if (Game.CurrentPadState[i].ThumbSticks.Right.Y > 0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool OtherDownPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.S))
            {
                return true;
            }


            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected == true)
                {
                    if (Game.CurrentPadState[i].ThumbSticks.Right.Y < -0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Level check for left using the arrow key, the D-pad or the left stick past -0.3 on any
        /// connected pad. It stays true for as long as the input is held.
        /// </summary>
        private bool LeftPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Left))
            {
                return true;
            }
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected == true)
                {
                    GamePadDPad DPad = Game.CurrentPadState[i].DPad;
                    if (DPad.Left == ButtonState.Pressed)
                    {
                        return true;
                    }
                    else if (Game.CurrentPadState[i].ThumbSticks.Left.X < -0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private bool RightPressed()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right))
            {
                return true;
            }


            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected == true)
                {
                    GamePadDPad DPad = Game.CurrentPadState[i].DPad;
                    if (DPad.Right == ButtonState.Pressed)
                    {
                        return true;
                    }
                    else if (Game.CurrentPadState[i].ThumbSticks.Left.X > 0.3f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Edge-triggered right press, so holding the input fires only once. The key must be down
        /// now but not on the previous frame, the D-pad must have just been pressed, or the left
        /// stick must have just crossed 0.3.
        /// </summary>
        private bool RightDeBounce()
        {
            if (Game.CurrentKeyboardState.IsKeyDown(Keys.Right) && !Game.LastKeyboardState.IsKeyDown(Keys.Right))
            {
                return true; //RightKeyPressed
            }


            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                if (Game.CurrentPadState[i].IsConnected == true)
                {
                    
                    GamePadDPad DPad = Game.CurrentPadState[i].DPad;
                    if (DPad.Right == ButtonState.Pressed)
                    {
                        // Comparing with LastPadState for the same pad index keeps one pad's
                        // history from masking another's.
                        if (Game.LastPadState[i].DPad.Right != ButtonState.Pressed)
                        {
                            return true;
                        }
                    }
                    {
                        // The stick test runs even when the D-pad is held but not newly pressed.
                        // Example: moving from 0.2 last frame to 0.5 now fires; staying at 0.5
                        // does not.
                        GamePadThumbSticks ThumbSticksPos = Game.CurrentPadState[i].ThumbSticks;
                        if (ThumbSticksPos.Left.X > 0.3f)
                        {
                            if (Game.LastPadState[i].ThumbSticks.Left.X < 0.3f)
                            {
                                return true; //PadThumbStickResetPressed
                            }
                        }
                    }
                }
            }
            return false;
        }


    }
}
