/*
 * Holds the shared state for the MenuManager partial class and one text helper. The state covers
 * render targets, sprite batches, textures, fonts, one MenuScreen per menu page, editing state for
 * strips, players and stands, and the sound cues for the intro and menus. Because nearly every
 * field is public, any code holding the MenuManager can read or replace it. The only method,
 * GetSafeString, rebuilds a string so that it contains only characters the given SpriteFont can
 * draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


namespace Fitba
{
    public partial class MenuManager
    {
        public float PlayerEditCameraRot = 0.0f;

        /// <summary>
        /// The length is const, so it is fixed at compile time and is the same for every
        /// MenuManager. The counter below starts at zero on each new instance.
        /// </summary>
        public const float GameStartCountLength=5000.0f;
        public float GameStartCountUpCounter=0.0f;

        public int TransitionTimer = 0;


        #region variables
        public SpriteBatch FontSpriteBatch;
        public SpriteBatch spriteBatch;
        public RenderTarget2D MenuRenderTarget;
        public RenderTarget2D MenuRenderTarget2;

        public RenderTarget2D GameRenderTarget;
        public RenderTarget2D GameRenderTarget2;
        public RenderTarget2D DepthRenderTarget;
        public Texture2D GardeRaGames;
        public Texture2D PaperBack;
        public Texture2D Highlight;
        public Texture2D ScrollBar;
        public Texture2D ControllerLayout;

        public Texture2D RantTex;
        public Texture2D ReadyTex;
        public Texture2D NotReadyTex;
        public Texture2D Megaphone;
        public Texture2D Bench;

        /// <summary>
        /// This flag starts false, so a new MenuManager reports no pending edits until code sets
        /// it.
        /// </summary>
        public bool PotentialUnsavedChanges = false;

        

        public float mScreenTimer = 0.0f;

        #region dialog management
        /// <summary>
        /// Starting at Dialog.eInActive means no dialog is marked active when the manager is
        /// constructed.
        /// </summary>
        public MenuManager.Dialog mDialogActive = Dialog.eInActive;
        #endregion

        public Texture2D mMenuBack;
        public Texture2D mFilledStarTex;
        public Texture2D mEmptyStarTex;

        public Texture2D mLeftArrow;
        public Texture2D mRightArrow;

        public Texture2D mBumpersTex;
        public Texture2D mTriggersTex;

        public Texture2D mLeftTriggerTex;
        public Texture2D mRightTriggerTex;

        public Texture2D mAButtonTex;
        public Texture2D mBButtonTex;
        public Texture2D mXButtonTex;
        public Texture2D mUpAndDownTex;
        public Texture2D mYButtonTex;
        public Texture2D mStartButtonTex;
        public Texture2D mPadTex;
        public Texture2D mColPicker;
        public Texture2D mPointer;
        public Texture2D mWhite;
        public Texture2D mGradient;
        public Texture2D mFrameTex;
        public Texture2D mBallMarker;
        public Texture2D mTornPaperBack;

        public bool UpgradeOfferOnMainMenu = false;

        public bool mColorPickerActive = false;

        public bool mHideDialog;
  
        public string InfoMessage="";
        public float InfoMessageXPos;
        public float ScrollPos;

        public bool mUpdateCheckCompleted;
        public bool mUpdateCheckStarted;

        public ColorBeingEdited mLastCopiedColour;
        public ColorBeingEdited mEditCol;

        public Strip EditStrip;
        public Player EditBody;

        public int CurrentStandBeingEdited;

        /// <summary>
        /// The coarse pointer fraction starts at 0.1, while both fine fractions start at zero.
        /// </summary>
        public float PointerXFrac = 0.1f;
        public float FinePointerXFrac = 0.0f;
        public float FinePointerYFrac = 0.0f;

        /// <summary>
        /// The three selection indices start at zero, so each list begins on its first entry.
        /// </summary>
        public int PlayerSelectIndex = 0;
        
        public int CompTeamSelectIndex = 0;
        public int CompTeamCurrentDivisionSelectIndex = 0;

        public Formation PreSubForm;

        /// <summary>
        /// This is the only private field in this part with an initial value. It starts on
        /// eHomeKit, so strip editing begins on the home kit unless something changes it.
        /// </summary>
        private StripBeingEdited EditedStrip = StripBeingEdited.eHomeKit;

        public bool CompletedTextDisplay;

        public SpriteFont BigDirtyEgo;
        public SpriteFont MenuText;
        public SpriteFont DirtyEgo;

        public MenuScreen MainMenu;
        public MenuScreen SPMenu;
        public MenuScreen MPMenu;
        public MenuScreen MPMenu2;
        public MenuScreen MPMenu3;
        public MenuScreen LobbyMenu;
        public MenuScreen ServerSelectMenu;

        public MenuScreen TeamSelect;
        public MenuScreen LeagueTeamSelect;
        public MenuScreen EditTeamSelect;
        public MenuScreen QuickCupTeamSelect;
        public MenuScreen QuickCupAITeamSelect;
        public MenuScreen CupTeamSelect;


        
        public MenuScreen CupInfoScreen;
        public MenuScreen LeagueInfoScreen;
        public MenuScreen CupChoiceScreen;
        public MenuScreen LeagueChoiceScreen;
        public MenuScreen LeagueOptionsScreen;
        public MenuScreen LeagueAITeamSelect;
        public MenuScreen DummyBuyScreen;
        public MenuScreen DummyBuyScreen2;
        public MenuScreen DummySignInScreen;
        public MenuScreen DummySignInScreenInviteFailed;
        public MenuScreen SaveChangesAndExitScreen;
        public MenuScreen SaveOptionScreen;
        public MenuScreen CupOptionsScreen;
        public MenuScreen CupResultsScreen;
        public MenuScreen LeagueResultsScreen;
        public MenuScreen LeagueTableScreen;
      
        public MenuScreen OptionsMenu;
        public MenuScreen HintMenu;
        public MenuScreen CreditMenu;
        public MenuScreen ControllerScreen;
        public MenuScreen SubstitutesMenu;
        public MenuScreen LineUpMenu;
        public MenuScreen EditMenu;
        public MenuScreen ShirtEditMenu;
        public MenuScreen StadiumEditScreen;
        public MenuScreen PlayerSelectScreen;
        public MenuScreen PlayerEditScreen;

        public MenuScreen AddNewTeamToLeague;
        public MenuScreen ChangeOnlineName;
        public MenuScreen SendChatMessage;
        public MenuScreen CreateNewDivision;
        public MenuScreen DeleteTeam;
        public MenuScreen DeleteLeague;

        public MenuScreen ChangePlayerName;
        public MenuScreen BailToWebSite;
        public MenuScreen InGameMenu;
        public MenuScreen DebugMenu;
        public MenuScreen RantScreen;

        public MenuScreen QuitOnlineConfirmScreen;

        public MenuScreen ScreenToProgressTo;

        public Effect Palletizer;

        /// <summary>
        /// CurrentScreen and LastScreenForRender are separate fields, so they can refer to
        /// different screens at the same time.
        /// </summary>
        public MenuScreen CurrentScreen;

        public MenuScreen LastScreenForRender;

        public bool HomeController;

        public Microsoft.Xna.Framework.PlayerIndex mLastMenuController;
  
        /// <summary>
        /// Both intro flags start false. mIntroStartTime has no initializer, so it holds the float
        /// default of zero until it is assigned.
        /// </summary>
        private bool mStartedIntro = false;
        private bool mIntroStartedPlaying = false;
        private float mIntroStartTime;
        /// <summary>
        /// IntroCue has no access modifier, so it is private to MenuManager, unlike the public
        /// MenuSoundCue below.
        /// </summary>
        Cue IntroCue;

        public Cue MenuSoundCue;
        #endregion

        #region utility methods

        /// <summary>
        /// Walks OrigString one character at a time and builds a new string of the same length. A
        /// character is kept if FontToCheck.Characters contains it and replaced with '_' if not.
        /// For example, if the font lacks 'é', "Café" becomes "Caf_". An empty input returns an
        /// empty string, and a null OrigString makes the foreach throw.
        /// </summary>
        public string GetSafeString(SpriteFont FontToCheck, string OrigString)
        {
            string NewString = "";

            foreach (char h in OrigString)
            {
                // Each character is checked separately against the font's character collection, so
                // one unsupported character does not affect its neighbours.
                if (FontToCheck.Characters.Contains(h))
                {
                    NewString = NewString + h;
                }
                else
                {
                    // Substituting one underscore for each missing glyph keeps the output the same
                    // length as the input, so character positions still line up with the original
                    // string.
                    NewString = NewString + '_';
                }
            }

            return NewString;
        }
        #endregion
    }
}
