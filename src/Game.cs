/*
 * Runs the game loop: owns the graphics device, content managers, audio banks, input snapshots,
 * settings and renderers as static fields, so other classes reach them through this class. The
 * constructor picks a back-buffer size from the desktop's aspect ratio. Initialize builds audio,
 * then lets the base class load content, then initializes the menu, renderers, game manager and
 * camera. Each Update polls input and keeps the previous snapshot for edge detection, handles the
 * Tab full-screen toggle and an X-button pause with single-stepping, then updates subsystems. Draw
 * renders the menu, then the pitch and game into render targets, composites them through an
 * edge-detect effect, and adds the OSD and the menu on top.
 */
using System;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Fitba
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game : Microsoft.Xna.Framework.Game
    {
        public static GraphicsDeviceManager graphics = null;

        public static ContentManager content = null;
        /// <summary>
        /// A second ContentManager with the same root directory as content; UnloadContent unloads
        /// both.
        /// </summary>
        public static ContentManager LoadThreadContent = null;

        public static AudioEngine audioEngine = null;
        public static AudioListener mAudioListener = new AudioListener();
        WaveBank waveBank;
        WaveBank GameWaveBank;
        public static SoundBank soundBank;
        public static SoundBank GameSoundBank;

        /// <summary>
        /// Gamepad State
        /// </summary>
        public static GamePadState[] LastPadState = new GamePadState[4];
        /// <summary>
        /// Indexed by PlayerIndex 0 to 3. Update copies each entry into LastPadState before
        /// polling, so a button that is pressed now but was not pressed in LastPadState counts as a
        /// new press.
        /// </summary>
        public static GamePadState[] CurrentPadState = new GamePadState[4];

        // Settings
        public static bool RenderOSD = true;
        public static bool AudioEnabled = true;
        public static bool PauseOnXEnabled = false;
        public static bool LaunchBrowserOnBail = false;
        public static string BailURL = "";


        //propogated to renderers and depends on platform
        public static MenuManager MenuMan = new MenuManager();

        // The rendering system
        public static Renderer GameRenderer = new Renderer();
        public static Camera GameCamera = new Camera();
        public static PitchRenderer PitchRend = new PitchRenderer();
        public static GameManager GameMan = new GameManager();
        public static PlayerRenderer PlayerRend = new PlayerRenderer();
        public static OSDRenderer OSDRend = new OSDRenderer();

        /// <summary>
        /// Keyboard states follow the same previous/current pattern. Update tests Tab before it
        /// refreshes them, so that test sees the snapshots taken in the previous Update.
        /// </summary>
        public static KeyboardState LastKeyboardState;
        public static KeyboardState CurrentKeyboardState;

        public static Settings GameSettings = new Settings();

        // Sever's version 
        public static bool ServerStatRequest = false;
        public static string ServerWelcomeMessage = "";
        public static Version ServerVersion =  new Version("0.0.0.0");
        public static bool ServerVersionValid = false;
        public static bool AttemptVersionDownload = true;

        public static System.Diagnostics.Stopwatch LoadingTimer = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Replaced in the constructor by the executing assembly's version.
        /// </summary>
        public static Version GameVersion = new Version("1.0.0.0");

        // Pausing
        public bool GameXPaused = false;

        // Setup resolution
        public static int preferredWindowWidth = 1280;
        public static int preferredWindowHeight = 720;

        /// <summary>
        /// Chosen by the constructor instead of the 16:9 size when the desktop height divided by
        /// width is above 0.74.
        /// </summary>
        public static int preferredWindowWidth43 = 1280;
        public static int preferredWindowHeight43 = 960;
    
        /// <summary>
        /// Refreshed at the start of every Update so other classes can read the current frame's
        /// timing.
        /// </summary>
        public static GameTime CurrentGameTime;
        
        //XBox save device
        public static Microsoft.Xna.Framework.Storage.StorageDevice SaveDevice = null;
        public enum SaveDeviceStates
        {
            eSaveDeviceNotChosen = 0,
            eSaveDeviceChosen,
            eSaveDeviceChosenNull
        }
        public static SaveDeviceStates SaveDeviceChosen = SaveDeviceStates.eSaveDeviceNotChosen;

        // Time the game was launched
        public static DateTime StartTime;

        // Saving Game Data
        public static object SaveObject = null;
        public static IAsyncResult SaveResult = null;

        // Framerate stuff
        public static float m_fps = 0;
        int m_numframes = 0;
        /// <summary>
        /// Total game time, in seconds, at the start of the current 20-frame FPS window.
        /// </summary>
        double m_FPSTime;

        public Game()
        {
            graphics = new GraphicsDeviceManager(this);
            content = new ContentManager(Services);
            LoadThreadContent = new ContentManager(Services);
            content.RootDirectory = LoadThreadContent.RootDirectory = "Content";

            // Applying changes here creates the device, so graphics.GraphicsDevice can be read on
            // the next line.
            graphics.ApplyChanges();
            GraphicsAdapter adapter = graphics.GraphicsDevice.Adapter;

            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;


            DisplayMode dm = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            int h = dm.Height; 
            int w = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;            
            // Examples: 1920x1080 gives 0.5625, so 1280x720 is used; 1600x1200 gives 0.75 and
            // 1280x1024 gives 0.8, so both get 1280x960.
            if (((float)(h) / (float)(w)) > 0.74f)
            {
                graphics.PreferredBackBufferWidth = preferredWindowWidth43;
                graphics.PreferredBackBufferHeight = preferredWindowHeight43;
            }
            else
            {
                graphics.PreferredBackBufferWidth = preferredWindowWidth;
                graphics.PreferredBackBufferHeight = preferredWindowHeight;
            }

            graphics.SynchronizeWithVerticalRetrace = true;
            // With a variable time step, Update and Draw run once per presented frame, paced by
            // vertical sync. TargetElapsedTime only takes effect when IsFixedTimeStep is true.
            IsFixedTimeStep = false;
            TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 16);
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            // Applies the chosen back-buffer size, the depth-stencil format and vertical sync.
            graphics.ApplyChanges();

            // so we can get achievement data
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            // Reads the version from the assembly metadata, so GameVersion matches the built
            // assembly.
            System.Reflection.AssemblyName an = this.GetType().Assembly.GetName();
            GameVersion = an.Version;
        }

        protected override void Initialize()
        {
            StartTime = System.DateTime.Now;


            // The wave and sound banks are created against this engine, so it has to exist first.
            audioEngine = new AudioEngine("XActProjectFile.xgs");
            waveBank = new WaveBank(audioEngine, "FrontEndSounds.xwb");
            GameWaveBank = new WaveBank(audioEngine, "InGameSounds.xwb");
            soundBank = new SoundBank(audioEngine, "FrontEndBank.xsb");
            GameSoundBank = new SoundBank(audioEngine, "InGameBank.xsb");

            

            IsFixedTimeStep = false;
            graphics.ApplyChanges();

            // In XNA, base.Initialize initializes components and then calls LoadContent.
            // MenuMan.LoadGraphicsContent and GameRenderer.LoadGraphicsContent therefore run
            // before the Initialize and Init calls below.
            base.Initialize();

            MenuMan.Initialize();

            // Setup the game renderer
            GameRenderer.Initialize();

            PitchRend.Init();
            OSDRend.Init();
            PlayerRend.Init();
            GameMan.Init();

            GameCamera.Init();            
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
        }

        void Window_ClientSizeChanged(object sender, EventArgs e)
        {            
            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
            // Only in windowed mode is the new client size stored as the preferred size.
            // ToggleFullScreen uses that size when leaving full screen, and the menu's render
            // targets are rebuilt to match it.
            if (pp.IsFullScreen == false)
            {
                preferredWindowHeight = Window.ClientBounds.Height;
                preferredWindowWidth = Window.ClientBounds.Width;
                MenuMan.CreateRenderTargets();
            }
        }
        protected override void LoadContent()
        {
            MenuMan.LoadGraphicsContent();
            // Load the game renderer            
            GameRenderer.LoadGraphicsContent();
            if (GameMan.LoadingCompleted == true)
            {
                GameMan.LoadThreadUpdate();
            }
        }
        protected override void UnloadContent()
        {
            // Both content managers are unloaded, releasing assets loaded through either one.
            content.Unload();
            LoadThreadContent.Unload();
        }

        /// <summary>
        /// Started at the top of Update and stopped at the end, so it adds up update time across
        /// frames. Draw resets it every 20 frames.
        /// </summary>
        public static System.Diagnostics.Stopwatch UpdateTimer = new System.Diagnostics.Stopwatch();
        protected override void Update(GameTime gameTime)
        {
            UpdateTimer.Start();            
            // Exit only requests shutdown; the rest of this Update still runs.
            if (GameMan.QuitRequested)
            {
                this.Exit();
            }
            // Tab is ignored while the system Guide is shown. It needs a new press, so holding the
            // key toggles once.
            if (!Guide.IsVisible && CurrentKeyboardState.IsKeyDown(Keys.Tab) && !LastKeyboardState.IsKeyDown(Keys.Tab))
            {
                ToggleFullScreen(true);
            }
                  
            CurrentGameTime = gameTime;
            // The renderer's transform is refreshed before any subsystem updates this frame.
            GameRenderer.UpdateTransform();
                        
            audioEngine.Update();

            // Shifts current to last, then polls all four pads.
            for (int i = 0; i < 4; i++)
            {
                LastPadState[i] = CurrentPadState[i];
                CurrentPadState[i] = GamePad.GetState((PlayerIndex)i);
            }
            LastKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = Keyboard.GetState();

            // A new X press on any pad flips the pause flag. If two pads both newly press X in the
            // same frame, the flag flips twice and ends unchanged.
            if (PauseOnXEnabled == true)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (CurrentPadState[i].Buttons.X == ButtonState.Pressed)
                    {
                        if (LastPadState[i].Buttons.X != ButtonState.Pressed)
                        {
                            if (GameXPaused == true)
                            {
                                GameXPaused = false;
                            }
                            else
                            {
                                GameXPaused = true;
                            }
                        }
                    }
                }            
            }
            // While paused, a new A press advances exactly one game frame. Holding the left
            // trigger past 0.1 advances every frame it is held.
            bool GameUpdate = true;
            if (GameXPaused == true)
            {
                GameUpdate = false;
                for (int i = 0; i < 4; i++)
                {
                    if (CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                    {
                        if (LastPadState[i].Buttons.A != ButtonState.Pressed)
                        {
                            GameUpdate = true;
                        }
                    }

                    if (CurrentPadState[i].Triggers.Left > 0.1f)
                    {
                        GameUpdate = true;
                    }
                }
            }
            
            if(GameUpdate == true)
            {
                // update the game state
                GameMan.Update();
                MenuMan.Update();
                GameCamera.Update();
                PlayerRend.Update();

                
            }
            else
            {
                // While paused, only the menu and camera update, so both stay responsive while the
                // match is frozen.
                MenuMan.Update();
                GameCamera.Update();
            }
                        
            // Updates registered components, including the GamerServicesComponent added in the
            // constructor.
            base.Update(gameTime);
            UpdateTimer.Stop();
        }
        public static bool spewoutput = false;
        public static System.Diagnostics.Stopwatch RenderTimer = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Edge width in pixels. Draw divides it by the back-buffer size to get texture-coordinate
        /// units for the edge-detect shader.
        /// </summary>
        private float edgewidth = 0.8f;

        /// <summary>
        /// Returns (1 / sqrt(2π·4)) · exp(−n² / 32). For n = 0 that is about 0.1995; for n = 4 it
        /// is about 0.121.
        /// </summary>
        private float ComputeGaussian(float n)
        {
            float theta = 4f;
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }
        public void DoScreenShots()
        {
        }

        protected override void Draw(GameTime gameTime)
        {
            string[] debugstr = new string[20];
            int iDebugCount = 0;

            RenderTimer.Start();

            // The first frame records the window's start time. Every 20th frame divides 20 by the
            // time elapsed since then; for example, 20 frames in 0.333 s gives 60 fps. The update
            // and render timers are then reset to start a new window.
            if (m_numframes == 0) m_FPSTime = gameTime.TotalGameTime.TotalSeconds;
            m_numframes++;
            
            spewoutput = false;
            if ((m_numframes % 20) == 0)
            {
                m_fps = 20.0f / (float)(gameTime.TotalGameTime.TotalSeconds - m_FPSTime);
                m_FPSTime = (float)gameTime.TotalGameTime.TotalSeconds;
                RenderTimer.Stop();
                UpdateTimer.Reset();
                RenderTimer.Reset();
                RenderTimer.Start();
            }

            GameRenderer.SetPerFrameDefaults();

            // The clear colour depends on whether the current menu screen is hidden. Depth is
            // cleared to 0 and stencil to 0 in both cases.
            if (MenuMan.CurrentScreen.IsHidden == false)
            {
                graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.White, 0.0f, 0);
            }
            else
            {
                graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, new Color(109, 151, 198), 0.0f, 0);    
            }

            // Display the menu
            MenuMan.Render(gameTime);

            // All game rendering, OSD and fade are skipped while the intro is displayed.
            if (MenuMan.mDisplayingIntro == false)
            {
                if (spewoutput == true)
                {
                    debugstr[iDebugCount++] = "Render Time 1:" + ((float)RenderTimer.ElapsedTicks * 0.001f).ToString();
                    RenderTimer.Reset();
                    RenderTimer.Start();
                }

                // Render the game
                GameMan.PreRender();
                
                if (spewoutput == true)
                {
                    debugstr[iDebugCount++] = "Render Time 2:" + ((float)RenderTimer.ElapsedTicks * 0.001f).ToString();
                    RenderTimer.Reset();
                    RenderTimer.Start();
                }
                PitchRend.Render(gameTime);

                if (spewoutput == true)
                {
                    debugstr[iDebugCount++] = "Render Time" + iDebugCount.ToString() + " :" + ((float)RenderTimer.ElapsedTicks * 0.001f).ToString();
                    RenderTimer.Reset();
                    RenderTimer.Start();
                }
                GameMan.Render();
                if (spewoutput == true)
                {
                    debugstr[iDebugCount++] = "Render Time" + iDebugCount.ToString() + " :" + ((float)RenderTimer.ElapsedTicks * 0.001f).ToString();
                    RenderTimer.Reset();
                    RenderTimer.Start();
                }

                // Composites the game only when the menu screen is hidden and its transition has
                // finished, or when the current screen does not clear. Setting a null render
                // target sends the draw to the back buffer.
                if ((MenuMan.CurrentScreen.IsHidden && MenuMan.TransitionTimer <= 0) || (MenuMan.CurrentScreen.ClearScreen == false))
                {
                    graphics.GraphicsDevice.SetRenderTarget(null);

                    Rectangle dst;
                    dst.X = 0;
                    dst.Y = 0;
                    dst.Width = graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                    dst.Height = graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;


                    SpriteBatch sb = OSDRend.FontSpriteBatch;
                    Effect sp = GameRenderer.EdgeDetect;
                    Vector2 presentSize = new Vector2(dst.Width, dst.Height);
                    // Converts the pixel width to texture units per axis. At 1280x720 this gives
                    // 0.000625 by 0.00111; when no game is active both are multiplied by 1.5,
                    // giving 0.0009375 by 0.00167.
                    Vector2 edgeWidthByRes = new Vector2(edgewidth / presentSize.X, edgewidth / presentSize.Y);
                    if (GameMan.GameActive == false)
                    {
                        edgeWidthByRes *= 1.5f;
                    }
                    sp.Parameters["EdgeWidthByRes"].SetValue(edgeWidthByRes);
                    // The shader reads GameRenderTarget as its normal/depth input while
                    // GameRenderTarget2 is drawn through it. The opaque blend overwrites every
                    // back-buffer pixel inside dst.
                    sp.Parameters["NormalDepthTexture"].SetValue(MenuMan.GameRenderTarget);
                    sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, sp);
                    sb.Draw(MenuMan.GameRenderTarget2, dst, new Color(255, 255, 255, 255));
                    sb.End();
                }

                if (spewoutput == true)
                {
                    debugstr[iDebugCount++] = "Render Time" + iDebugCount.ToString() + " :" + ((float)RenderTimer.ElapsedTicks * 0.001f).ToString();
                    RenderTimer.Reset();
                    RenderTimer.Start();
                }

                // Render the OSD
                OSDRend.Render();

                GameMan.RenderFade();

                DoScreenShots();
            }
            // Runs whether or not the intro is showing, after all game drawing, so the menu output
            // lands on top.
            MenuMan.RenderToFrameBuffer();

            // Counts the transition down by the millisecond component of the elapsed time. It can
            // go below zero, which the composite test treats as finished.
            if (MenuMan.TransitionTimer > 0)
            {
                MenuMan.TransitionTimer -= gameTime.ElapsedGameTime.Milliseconds;                
            }

            base.Draw(gameTime);

            if (spewoutput == true)
            {
                debugstr[iDebugCount++] = "Render Time" + iDebugCount.ToString() + " :" + ((float)RenderTimer.ElapsedTicks * 0.001f).ToString();
                RenderTimer.Reset();
                RenderTimer.Start();
            }

            
            RenderTimer.Stop();
        }
        /// <summary>
        /// Leaving full screen restores the stored windowed size with vertical sync off. Entering
        /// full screen uses the adapter's current display mode with vertical sync on. Render
        /// targets are rebuilt afterwards because the back-buffer size changes, and settings are
        /// saved only when SaveSettings is true.
        /// </summary>
        public static void ToggleFullScreen(bool SaveSettings)
        {
            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
            if (pp.IsFullScreen == true)
            {
                graphics.PreferredBackBufferWidth = preferredWindowWidth;
                graphics.PreferredBackBufferHeight = preferredWindowHeight;
                graphics.SynchronizeWithVerticalRetrace = false;
            }
            else
            {
                GraphicsAdapter adapter = graphics.GraphicsDevice.Adapter;
                graphics.PreferredBackBufferWidth = adapter.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = adapter.CurrentDisplayMode.Height;
                graphics.SynchronizeWithVerticalRetrace = true;
            }
            graphics.ToggleFullScreen();
            MenuMan.CreateRenderTargets();
            if (SaveSettings == true)
            {
                GameSettings.Save();
            }
        }
    }
}
