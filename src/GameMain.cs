/*
 * Runs a phone game in which the player steers around the inside of a curving torus tunnel,
 * collecting pickups and avoiding obstacles while energy drains. The constructor and Initialize
 * set up the display, lifecycle events and the 16-byte settings save. LoadContent loads the menu
 * assets on the calling thread and starts a background thread for everything else. Update then
 * reads input, moves the tunnel and the player, runs energy, collisions and boost phases, and acts
 * on the button code left in States.buttonPressed. Draw renders the tunnel, the obstacles and the
 * window chosen by States.appState and States.menuState. A 40-byte resume record holds ten ints,
 * is written on deactivation and exit, and is read back on activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Shell;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;



namespace Descent
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class GameMain : Microsoft.Xna.Framework.Game
    {

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        /// <summary>
        /// Current and previous snapshots are kept in pairs so that IsPressed can detect the frame
        /// on which a key or button goes down.
        /// </summary>
        KeyboardState currentKeyboardState;
        KeyboardState lastKeyboardState;
        GamePadState currentGamePadState;
        GamePadState lastGamePadState;

        /// <summary>
        /// Tunnel translation handed to updateTorus each frame. transTy tracks -speedParam, so the
        /// tunnel texture scrolls as the player advances. transTx keeps its default of 0 in this
        /// class.
        /// </summary>
        float transTx;
        float transTy;

        /// <summary>
        /// Both radii go to the TunnelGeometry constructor and to updateTorus on every update, so a
        /// change here alters both the mesh and its per-frame rebuild.
        /// </summary>
        float outerRadius = 180;
        float innerRadius = 8;
        /// <summary>
        /// sy stays 1. sz is recomputed on each update as 2.5 + sin(speedParam*7), so it swings
        /// between 1.5 and 3.5 and sets both the tunnel's Z scale and the fog start.
        /// </summary>
        float sy = 1;
        float sz = 1;
	/// <summary>
	/// Trial cap, measured in hundredths of obstManager.dist. A dist of 1.76 gives (int)176, which
	/// is over 175, so a trial run opens the marketplace window and the tunnel stops.
	/// </summary>
	private const int distTialLimit = 175;
	/// <summary>
	/// Half-width of the dead band for touch steering. With an 800-pixel viewport the centre is
	/// 400, so only touches left of x=150 or right of x=650 turn the player.
	/// </summary>
	private const int screenTouchLimit = 250;

        /// <summary>
        /// The settings file holds four ints (16 bytes), read in Initialize and written in
        /// OnExiting. The resume file holds ten ints (40 bytes) in the fixed order used by
        /// service_Deactivated, OnExiting and serviceApplicationActivated.
        /// </summary>
        string SAVEFILENAME = "descent_game.save";
        string RESUMESAVEFILENAME = "descent_game_resume.save";

        /// <summary>
        /// Tunnel texture passed to tunnel.Draw. It is switched by level start, by the menu (index
        /// 0), by resume and by the distance rotation while States.doFlash is set.
        /// </summary>
        Texture2D texture2D;
        /// <summary>
        /// Field of view in radians. It is 1 normally and widens toward 2.44 during the speed-up
        /// phase, when the projection is rebuilt on each update.
        /// </summary>
        float fov = 1;

        Menu menu;

        ObstManager obstManager;
        TunnelGeometry tunnel;

        Random rand;

        /// <summary>
        /// Multiplier on the music loop volume; every place that sets musicLoopInst.Volume from
        /// musicVolume scales by it.
        /// </summary>
        float mainMusicVolume = 1;

        /// <summary>
        /// Refreshed by trialCheck at Initialize and on each activation. When true, a run is capped
        /// by distTialLimit and startNewGameSet1 forces gameMode to 0.
        /// </summary>
        public bool isTrial = true;

        LicenseInformation licenseInfo = new LicenseInformation();
        public MarketplaceDetailTask detailTask = new MarketplaceDetailTask();


        BasicEffect obstaclesEffect;

        SoundEffect sfxButton;

        /// <summary>
        /// sfxMenu1Inst and sfxMenu2Inst are looped. They serve as the menu ambience and, in game,
        /// as the boost and speed-up sounds. musicLoopInst, sfxEnergyBeepInst and sfxTexChange are
        /// created on the loading thread and stay null until it reaches them, hence the null checks
        /// on musicLoopInst.
        /// </summary>
        SoundEffectInstance sfxMenu1Inst;
        SoundEffectInstance sfxMenu2Inst;
        SoundEffectInstance sfxEnergyBeepInst;
        SoundEffectInstance musicLoopInst;
        SoundEffectInstance sfxTexChange;

        /// <summary>
        /// Filled by the loading thread with four sounds and handed to obstManager.init. The list
        /// itself must exist before that thread starts.
        /// </summary>
        List<SoundEffect> sfxEnergy;

        SoundEffect sfxBostUp;

        /// <summary>
        /// Index k holds tunnelTexture{k+2}. Index 0 is loaded in LoadContent and the rest are
        /// appended by the loading thread, so indexing by level only works once
        /// States.contentThreadLoaded is true.
        /// </summary>
        List<Texture2D> tunnelTexList;
        /// <summary>
        /// Background loader. serviceApplicationActivated joins it before using the assets it
        /// creates.
        /// </summary>
        Thread loadingThread;

        /// <summary>
        /// Rotation accumulated in Draw by obstaclesSpeed and reset to 0 at 360. It is passed to
        /// both updateTorus and tunnel.Draw.
        /// </summary>
        float incAng;
        /// <summary>
        /// Running sum of tunnelSpeed. It drives the tunnel's curve, its texture scroll and its Z
        /// scale, so the whole tunnel shape is a function of this one value.
        /// </summary>
        float speedParam;
        float curveAngle;
        /// <summary>
        /// tunnelSpeed is added to speedParam on each update. tempTunnelSpeed holds it while the
        /// in-game pause window is open.
        /// </summary>
        float tunnelSpeed;
        float tempTunnelSpeed;
        /// <summary>
        /// tunnelSpeed converted to degrees per update (x360). It is used by the collision checks
        /// and by incAng.
        /// </summary>
        float obstaclesSpeed;
        /// <summary>
        /// Player's angle around the tunnel in degrees, kept in the 0–360 range at the start of
        /// each update.
        /// </summary>
        float playerAngle;
        /// <summary>
        /// Game clock used for boost timing and for the menu volume wobble. See Update for how it
        /// accumulates.
        /// </summary>
        long totalTime;
        TouchCollection touch;
        /// <summary>
        /// False from a touch press until its release. Touch steering in Update runs only while it
        /// is false, so a lifted finger stops turning.
        /// </summary>
        bool keyReleased;
        
        /// <summary>
        /// Saves a resume snapshot when the app is deactivated. It writes ten 4-byte ints in the
        /// order serviceApplicationActivated reads them: offsets 0 dist, 4 energy, 8 obstType, 12
        /// modelNum, 16 appState, 20 soundsOn, 24 level, 28 selectedLevel, 32 unlockedLevels, 36
        /// vibrationFeedback. CreateFile replaces any earlier snapshot.
        /// </summary>
        void service_Deactivated(object sender, DeactivatedEventArgs e)
        {
            using (IsolatedStorageFile userstore = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream isf = userstore.CreateFile(RESUMESAVEFILENAME))
            {
                if (isf != null)
                {
                    // dist is stored in hundredths and truncated, so 12.345 is saved as 1234 and
                    // restores as 12.34. Energy is truncated to a whole number too.
                    byte[] distbyte = BitConverter.GetBytes((int)(obstManager.dist * 100));
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes((int)(energy));
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(obstManager.obstType);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(obstManager.modelNum);
                    isf.Write(distbyte, 0, distbyte.Length);
                    // appState is saved so that activation can tell whether a run was in progress
                    // and, if so, resume it rather than show the menu.
                    distbyte = BitConverter.GetBytes(States.appState);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes((int)(States.soundsOn));
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(obstManager.level);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.selectedLevel);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.unlockedLevels);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.vibrationFeedback);
                    isf.Write(distbyte, 0, distbyte.Length);
                }
            }
        }

        /// <summary>
        /// Restores the resume snapshot when the app is reactivated. It first waits for the loading
        /// thread, because the in-game branch indexes tunnelTexList and restarts musicLoopInst,
        /// both filled by that thread. The trial state is rechecked before anything else.
        /// </summary>
        void serviceApplicationActivated(object sender, ActivatedEventArgs e)
        {
            loadingThread.Join();
            trialCheck();
            using (IsolatedStorageFile userstore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userstore.FileExists(RESUMESAVEFILENAME))
                {
                    using (IsolatedStorageFileStream isf = userstore.OpenFile(RESUMESAVEFILENAME, FileMode.Open))
                    {
                        if (isf != null)
                        {
                            // The array starts zeroed, so if the file is shorter than 40 bytes,
                            // the fields past the end of the data decode as 0. A read of 0 bytes
                            // skips the restore entirely.
                            byte[] savebyte = new byte[40];
                            int b = isf.Read(savebyte, 0, 40);
                            if (b > 0)
                            {
                                // reset runs before the saved fields are written back, so it
                                // cannot wipe them.
                                obstManager.reset();

                                // Undoes the hundredths encoding: 1234 becomes 12.34.
                                obstManager.dist = (BitConverter.ToInt32(savebyte, 0)) / 100f;

                                energy = BitConverter.ToInt32(savebyte, 4);
                                obstManager.obstType = BitConverter.ToInt32(savebyte, 8);
                                obstManager.modelNum = BitConverter.ToInt32(savebyte, 12);
                                States.appState = BitConverter.ToInt32(savebyte, 16);
                                States.soundsOn = BitConverter.ToInt32(savebyte, 20);
                                obstManager.level = BitConverter.ToInt32(savebyte, 24);
                                States.selectedLevel = BitConverter.ToInt32(savebyte, 28);
                                States.unlockedLevels = BitConverter.ToInt32(savebyte, 32);
                                States.vibrationFeedback = BitConverter.ToInt32(savebyte, 36);
                                // A saved run resumes in play mode. The level texture is
                                // reselected, the HUD state is set, any pending button is cleared,
                                // the music goes through the same Stop/Resume pair as
                                // startNewGameSet1, and touch state and fov are reset so a stale
                                // touch cannot steer.
                                if (States.appState == States.APP_STATE_IN_GAME)
                                {
                                    touch = TouchPanel.GetState();
                                    texture2D = tunnelTexList[States.selectedLevel];
                                    States.menuState = States.MENU_BUTTON_WHILE_GAME;
                                    States.buttonPressed = States.BUTTON_NO_PRESSED;
                                    musicLoopInst.Volume = 1f*mainMusicVolume;
                                    musicLoopInst.Stop();
                                    musicLoopInst.Resume();
                                    touchPos = new Vector2(0,0);
                                    fov = 1;
                                    keyReleased = true;
                                }
                                else
                                {
                                    // Any other saved appState falls back to the menu.
                                    States.appState = States.APP_STATE_IN_MENU;
                                }

                                // A restored soundsOn of 0 or less silences the looping instances
                                // straight away.
                                if (States.soundsOn <= 0)
                                {
                                    allSoundsPause();
                                }
                            }
                        }
                    }
                }
            }
            // If the media player is playing its own music, game sound is forced off, overriding
            // the value just restored.
            if (MediaPlayer.State == MediaState.Playing)
            {
                States.soundsOn = 0;
                allSoundsPause();
            }
        }
        /// <summary>
        /// Opens the marketplace detail page through a fresh task each time. An
        /// InvalidOperationException from Show is caught and dropped, so the game keeps running
        /// either way.
        /// </summary>
        void goDirectlyToMarketplace()
        {
            detailTask = new MarketplaceDetailTask();
            try
            {
                detailTask.Show();
            }
            catch (InvalidOperationException)
            {

            }
        }
        void trialCheck()
        {
            licenseInfo = new LicenseInformation();
            isTrial = licenseInfo.IsTrial();
        }

        /// <summary>
        /// Sets up an 800x480 landscape full-screen display and a fixed step of 333333 ticks (33.3
        /// ms, about 30 updates a second). All per-update rates in Update are tuned to this step.
        /// It also hooks the Activated and Deactivated events that drive the resume snapshot.
        /// </summary>
        public GameMain()
            : base()
        {
            this.Window.Title = "Descent";

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            States.appState = States.APP_STATE_IN_MENU;
            States.menuState = States.MENU_MAIN;


            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 480;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;
            graphics.ApplyChanges();

            TargetElapsedTime = TimeSpan.FromTicks(333333);

            graphics.IsFullScreen = true;
            // Keeps the screen and the app from idling out while the player steers with the
            // accelerometer. The helper rethrows on failure, so a failure surfaces here during
            // construction.
            TryDisableApplicationIdleDetection();

            PhoneApplicationService service = PhoneApplicationService.Current;
            service.Activated += new EventHandler<ActivatedEventArgs>(serviceApplicationActivated);
            service.Deactivated += new EventHandler<DeactivatedEventArgs>(service_Deactivated);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        /// 
        protected override void Initialize()
        {
            // Reads the 16-byte settings file (offsets 0 hiDist, 4 soundsOn, 8 unlockedLevels, 12
            // vibrationFeedback) before base.Initialize, which in turn triggers LoadContent.
            // soundsOn is used as a 0/1 volume multiplier, so a negative stored value is clamped
            // to 0.
            trialCheck();
            Accelerometer.Initialize();
            using (IsolatedStorageFile userstore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userstore.FileExists(SAVEFILENAME))
                {
                    using (IsolatedStorageFileStream isf = userstore.OpenFile(SAVEFILENAME, FileMode.Open))
                    {
                        if (isf != null)
                        {
                            byte[] savebyte = new byte[16];
                            int b = isf.Read(savebyte, 0, 16);
                            if (b > 0)
                            {
                                States.hiDist = BitConverter.ToInt32(savebyte, 0);
                                States.soundsOn = BitConverter.ToInt32(savebyte, 4);
                                States.unlockedLevels = BitConverter.ToInt32(savebyte, 8);
                                States.vibrationFeedback = BitConverter.ToInt32(savebyte, 12);
                                States.buttonPressed = States.BUTTON_NO_PRESSED;
                                if (States.soundsOn <= 0)
                                {
                                    States.soundsOn = 0;
                                }
                            }
                        }
                    }
                }
            }
            // Game sound starts off while the user's own music is playing. This check runs even
            // when no save file exists.
            if (MediaPlayer.State == MediaState.Playing)
            {
                States.soundsOn = 0;
            }


            base.Initialize();
        }

        /// <summary>
        /// Draws a single loading frame and presents it by hand, because LoadContent is still
        /// blocking and the normal Draw loop has not started yet.
        /// </summary>
        void loadingScreen()
        {
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            spriteBatch.Begin();
            spriteBatch.DrawString(spriteFont, "L O A D I N G . . .", new Vector2(290,200), Color.White, 0, Vector2.Zero, new Vector2(0.7f,0.7f), SpriteEffects.None, 1);
            spriteBatch.End();
            GraphicsDevice.Present();
        }

        /// <summary>
        /// Background loader. It sets NUM_TUNNEL_TEXTURES from States.numLevels, then appends
        /// tunnelTexture3 onward so that index k holds tunnelTexture{k+2}. With numLevels 10,
        /// indices 0–9 hold textures 2–11. It then loads the sounds, 8 obstacle textures and 20
        /// models, and passes them to obstManager.init. States.contentThreadLoaded is set true only
        /// at the end, so startNewGameSet1 waits until every asset here has been assigned.
        /// </summary>
        void contentLoadingThread()
        {
            States.contentThreadLoaded = false;
            NUM_TUNNEL_TEXTURES = States.numLevels;
            for (int i = 1; i < NUM_TUNNEL_TEXTURES; i++)
            {
                tunnelTexList.Add(Content.Load<Texture2D>("tt/tunnelTexture" + (i+2).ToString()));
            }
            
            sfxEnergyBeepInst = Content.Load<SoundEffect>("beep").CreateInstance();
            
            sfxTexChange = Content.Load<SoundEffect>("texchange").CreateInstance();
            
            sfxEnergy.Add(Content.Load<SoundEffect>("energy1"));
            sfxEnergy.Add(Content.Load<SoundEffect>("energy2"));
            sfxEnergy.Add(Content.Load<SoundEffect>("energy3"));
            sfxEnergy.Add(Content.Load<SoundEffect>("starSnd"));
            
            sfxBostUp = Content.Load<SoundEffect>("boostup");
            
            musicLoopInst = Content.Load<SoundEffect>("musiclooppcm").CreateInstance();

            List<Texture2D> tempObstTexList = new List<Texture2D>();
            for (int i = 0; i < 8; i++)
            {
                tempObstTexList.Add(Content.Load<Texture2D>("obTexs/obTex"+(i+1).ToString()));
            }
            List<Model> tempObstModelsList = new List<Model>();
            for (int i = 0; i < 20; i++)
            {
                tempObstModelsList.Add(Content.Load<Model>("obstModels/"+(i+1).ToString()));
            }
            obstManager.init(tempObstModelsList,   Content.Load<Texture2D>("glow1"),   Content.Load<Texture2D>("star1"),   Content.Load<Texture2D>("bolt"),   Content.Load<Texture2D>("fuelcan"),   GraphicsDevice,    Content.Load<SoundEffect>("collision"),   sfxEnergy,  tempObstTexList);
            tempObstTexList = null;
            tempObstModelsList = null;
            // The texture-change sound starts muted and non-looping; doFlash raises its volume and
            // resumes it.
            sfxTexChange.Volume = 0;
            sfxTexChange.IsLooped = false;
            sfxEnergyBeepInst.IsLooped = true;
            // The beep volume follows soundsOn, so it is 0 when game sound is off.
            sfxEnergyBeepInst.Volume = 0.5f*States.soundsOn;
            musicLoopInst.IsLooped = true;
            musicLoopInst.Volume = 1;
            
            States.contentThreadLoaded = true;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // The order matters here. sfxEnergy, obstManager and tunnelTexList (with index 0) must
            // exist before the loading thread starts, because that thread adds to and initialises
            // them. The thread is started last.
            rand = new Random();
            sfxEnergy = new List<SoundEffect>(4);

            obstaclesEffect = new BasicEffect(GraphicsDevice);
            obstManager = new ObstManager();
            loadingThread = new Thread(contentLoadingThread);
            // A quit while it still loads ends the game without waiting for it.
            loadingThread.IsBackground = true;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = Content.Load<SpriteFont>("fontTexture");
            loadingScreen();

            tunnel = new TunnelGeometry(GraphicsDevice, outerRadius, innerRadius);
            // At this point NUM_TUNNEL_TEXTURES still holds its field value of 10. The loading
            // thread reassigns it later, so this value is only the initial capacity.
            tunnelTexList = new List<Texture2D>(NUM_TUNNEL_TEXTURES);
            tunnelTexList.Add(Content.Load<Texture2D>("tt/tunnelTexture2"));
            
            texture2D = tunnelTexList[0];


            sfxMenu1Inst = Content.Load<SoundEffect>("menu1").CreateInstance();
            sfxMenu2Inst = Content.Load<SoundEffect>("menu2").CreateInstance();
            sfxButton = Content.Load<SoundEffect>("button");
            menu = new Menu(GraphicsDevice);
            menu.getTextures(Content.Load<Texture2D>("background"),
                            Content.Load<Texture2D>("line"),
                            Content.Load<Texture2D>("soundon"),
                            Content.Load<Texture2D>("soundoff"),
						Content.Load<Texture2D>("smallTunnels"),
						Content.Load<Texture2D>("vibrationon"),
							Content.Load<Texture2D>("vibrationoff")
                            );
            menu.init(GraphicsDevice, spriteBatch, spriteFont);

            sfxMenu1Inst.IsLooped = true;
            sfxMenu2Inst.IsLooped = true;
            // Both menu loops start silent; the menu branch of Update fades them in.
            sfxMenu1Inst.Volume = 0;
            sfxMenu2Inst.Volume = 0;

            // Starts with the menu camera and a 1-radian projection with a 0.01–250 depth range.
            // Update and Draw rebuild these matrices from the same fields.
            float aspectRatio = GraphicsDevice.Viewport.AspectRatio;
            cameraPosition = CamPosMenu;
            camView = CamViewMenu;
            view = Matrix.CreateLookAt(cameraPosition, camView, Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(1f, aspectRatio, 0.01f, 250f);


            if (MediaPlayer.State == MediaState.Playing)
            {
                States.soundsOn = 0;
            }

            // Started last, after the menu assets are ready, so the menu can be shown while the
            // remaining content loads.
            loadingThread.Start();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // musicLoopInst is null if the loading thread never created it, so it is checked
            // before Stop and Dispose. The menu instances are created synchronously in
            // LoadContent.
            sfxMenu1Inst.Stop();
            sfxMenu2Inst.Stop();
            if (musicLoopInst != null)
            {
                musicLoopInst.Stop();
            }

            sfxButton.Dispose();
            sfxEnergy.Clear();
            sfxMenu1Inst.Dispose();
            sfxMenu2Inst.Dispose();
            if (musicLoopInst != null)
            {
                musicLoopInst.Dispose();
            }

            tunnel.Dispose();
        }

        /// <summary>
        /// Starts a run on States.selectedLevel. If the loading thread has not finished, it only
        /// opens the loading window. Otherwise it resets speed, energy (100), fov, obstacle alpha,
        /// distance and level progress, and restarts the music at musicVolume, which equals
        /// soundsOn (0 or 1). buttonPressed is cleared in both cases, so the triggering button is
        /// not handled again on the next update.
        /// </summary>
        public void startNewGameSet1()
        {
            if (States.contentThreadLoaded)
            {
                States.appState = States.APP_STATE_IN_GAME;
                States.menuState = States.MENU_BUTTON_WHILE_GAME;
                fov = 1;
                States.gameState = States.GAME_NORMAL;
                States.boostArt = true;
                obstManager.obstAlpha = 1;
                tunnelSpeed = 0f;
                energy = 100;
                musicVolume = 1f*States.soundsOn;
                
                obstManager.reset();
                // The music is only touched when mainMusicVolume is above 0.
                if (mainMusicVolume > 0)
                {
                    musicLoopInst.Volume = musicVolume;
                    musicLoopInst.Stop();
                    musicLoopInst.Resume();
                }
                texture2D = tunnelTexList[States.selectedLevel];
                States.infoWindowTime = 0;
                States.dist = 0;
                States.gameMode = States.GAME_MODE_AFAP;
                ObstLevelManager.resetLevels();
                // Playing the highest unlocked level uses star collecting without boost art; any
                // other level uses GAME_MODE_AFAP.
                if (States.unlockedLevels == States.selectedLevel)
                {
                    States.gameMode = States.GAME_MODE_STARS_COLLECTING;
                    States.boostArt = false;
                }
                // A trial run sets gameMode to 0 regardless of the choice above.
                if (isTrial)
                {
                    States.gameMode = 0;
                }
            }
            else
            {
                States.menuState = States.MENU_LOADING_WINDOW;
            }
            States.buttonPressed = States.BUTTON_NO_PRESSED;
        }

        public void allSoundsPause()
        {
            sfxMenu1Inst.Pause();
            sfxMenu2Inst.Pause();
            // The music loop only exists once the loading thread has made it.
            if (musicLoopInst != null)
            {
                musicLoopInst.Pause();
            }
        }

        /// <summary>
        /// Resets musicVolume to 1, discarding any fade in progress, then applies mainMusicVolume
        /// to the loop if it has been created.
        /// </summary>
        public void allSoundsResume()
        {
            sfxMenu1Inst.Resume();
            sfxMenu2Inst.Resume();
            musicVolume = 1;
            if (musicLoopInst != null)
            {
                musicLoopInst.Volume = musicVolume*mainMusicVolume;
                musicLoopInst.Resume();
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {

            // Input is read first so that this frame's touches, tilt and back-button codes are
            // seen by everything below.
            HandleInput();
            // Wraps the angle: 370 becomes 10, and -10 becomes 360 + (-10) = 350. Exactly 360 is
            // left as it is.
            if (playerAngle > 360)
            {
                playerAngle = playerAngle % 360;
            }
            if (playerAngle < 0)
            {
                playerAngle = 360 + (playerAngle % 360);
            }
            // TotalGameTime.Milliseconds is only the 0–999 millisecond part, and the integer
            // division gives 0–9 per update. At 12.345 s the clock gains 3. The boost periods of
            // 550 and 400 are measured in these units.
            totalTime += gameTime.TotalGameTime.Milliseconds/100;

            // The curve angle is sin(speedParam*5)*50 + speedParam*50 degrees. At speedParam 1
            // that is sin(5)*50 ≈ -47.9, plus 50, which is about 2.1.
            speedParam += tunnelSpeed;
            float incfactor = speedParam * 50;
            curveAngle = (float)Math.Sin(speedParam * 5) * 50 + incfactor;
            transTy = -speedParam;
            obstaclesSpeed = tunnelSpeed * 360;

            // The fog start follows the tunnel's Z scale: diameter*sz/4, with the fog end 40
            // beyond it. doFlash, later in this update, may override both.
            sz = 2.5f + (float)Math.Sin(speedParam * 7);
            fogStart = ((tunnel.diameter * sz)/4) - 0;
            fogEnd = fogStart + 40;

            // The player sits at a fixed 180° on the torus section, rotated by curveAngle +
            // playerAngle. Z is zeroed to keep the player in the camera plane.
            playerPos = tunnel.getPosOnTorus(MathHelper.ToRadians(180), MathHelper.ToRadians(curveAngle + playerAngle), pOffset);
            playerPos.Z = 0;

            // The torus is rebuilt on every update in both menu and game, so the menu background
            // also moves at tunnelSpeedInMenu.
            tunnel.updateTorus(outerRadius, innerRadius, transTx, transTy, curveAngle, Matrix.CreateScale(1, sy, sz), playerPos,playerAngle, incAng);

            // The menu is updated before the state switch, so a button code it leaves in
            // States.buttonPressed is handled in this same update.
            menu.update(touchPos, keyReleased, sfxButton, sfxBostUp, isTrial);
            switch (States.appState)
            {
                case States.APP_STATE_IN_GAME:
                    if (isTrial)
                    {
                        if ((int)(obstManager.dist * 100) > distTialLimit)
                        {
                            States.menuState = States.MENU_GO_TO_MARKETPLACE_WINDOW;
                            tunnelSpeed = 0;
                        }
                    }
                    // Gameplay stops while the pause window, music prompt or marketplace window is
                    // open. It keeps running under the end-game and level-finished windows so that
                    // slowdown and music fade can complete.
                    if (States.menuState != States.MENU_IN_GAME && States.menuState != States.MENU_MUSIC_PROMPT && States.menuState != States.MENU_GO_TO_MARKETPLACE_WINDOW)
                    {
                        // The window guard makes the level-complete handling fire once:
                        // unlockedLevels is incremented a single time, not on every update while
                        // the level stays done.
                        if (ObstLevelManager.checkIfDone() && States.menuState != States.MENU_OPEN_LEVEL_WINDOW)
                        {
                            States.unlockedLevels++;
                            States.menuState = States.MENU_OPEN_LEVEL_WINDOW;
                        }
                        // Ramps up by 0.00001 per update toward tunnelSpeedLevel, so from rest it
                        // takes 180 updates, about 6 s at 30 updates a second.
                        if (tunnelSpeed < tunnelSpeedLevel && States.menuState != States.MENU_IN_GAME && energy > 0 && States.menuState != States.MENU_OPEN_LEVEL_WINDOW)
                        {
                            tunnelSpeed += 0.00001f;
                        }
                        // Drains 0.035 per update: a full 100 lasts about 2857 updates, roughly 95
                        // s, without pickups.
                        if (energy > 0)
                        {
                            energy -= energyDicreaseLevel;
                        }
                        // When energy is out or the level is finished, the tunnel slows by 0.00001
                        // per update and the music fades by 0.007. From 1 it falls below 0.02
                        // after 140 updates. The loop then stops, and the end-game window opens
                        // unless the level-finished window is showing.
                        if (energy <= 0 || States.menuState == States.MENU_OPEN_LEVEL_WINDOW)
                        {
                            if (States.menuState != States.MENU_OPEN_LEVEL_WINDOW)
                            {
                                energy = 0;
                            }
                            sfxEnergyBeepInst.Pause();
                            if (tunnelSpeed > 0)
                            {
                                tunnelSpeed -= 0.00001f;
                            }
                            else
                            {
                                tunnelSpeed = 0;
                            }
                            musicVolume -= 0.007f;
                            if (musicVolume < 0.02f)
                            {
                                musicLoopInst.Stop();
                                musicVolume = 0;
                                if (States.menuState != States.MENU_OPEN_LEVEL_WINDOW)
                                {
                                    States.menuState = States.MENU_IN_GAME_END_GAME;
                                }
                            }
                            musicLoopInst.Volume = musicVolume*mainMusicVolume;
                        }
                        // The low-energy beep gets louder as energy falls: 0.25 + (25-energy)/50.
                        // At 19 that is 0.37, and at 1 it is 0.73, then multiplied by soundsOn.
                        if (energy > 0 && energy < 20)
                        {
                            sfxEnergyBeepInst.Volume = (0.25f + (25 - energy) / 50)*States.soundsOn;
                            sfxEnergyBeepInst.Resume();
                        }
                        else
                        {
                            sfxEnergyBeepInst.Pause();
                        }
                        if (musicVolume > 0.02f && States.soundsOn > 0)
                        {
                            musicLoopInst.Resume();
                        }
                        // Obstacles only advance while energy remains.
                        if (energy > 0)
                        {
                            obstManager.update(playerPos, playerAngle, totalTime, tunnelSpeed, tunnelSpeedLevel);
                        }
                        // Hits only count in GAME_NORMAL, so during speed-up and boost the player
                        // passes through obstacles. A hit stops the tunnel and costs 5 energy;
                        // OSTATKI levels count hits as progress.
                        if (obstManager.checkObstCollision(tunnel, obstaclesSpeed, curveAngle, playerAngle, playerPos) && States.gameState == States.GAME_NORMAL && energy > 0)
                        {

                            tunnelSpeed = 0;
                            energy -= 5;
                            if (ObstLevelManager.levels[States.selectedLevel].type == ObstLevelManager.OSTATKI)
                            {
                                ObstLevelManager.levels[States.selectedLevel].collecting++;
                            }
                        }
                        // A collected artifact adds 10 energy, and counts toward progress on
                        // SZTABKI and KANISTRY levels.
                        if (obstManager.checkArtCollision(tunnel, obstaclesSpeed, curveAngle, playerAngle, playerPos) && energy > 0)
                        {

                            energy += 10;
                            if (ObstLevelManager.levels[States.selectedLevel].type == ObstLevelManager.SZTABKI || ObstLevelManager.levels[States.selectedLevel].type == ObstLevelManager.KANISTRY)
                            {
                                ObstLevelManager.levels[States.selectedLevel].collecting++;
                            }
                        }

                        // In GAME_MODE_AFAP every speed-up and boost pickup is active. In the
                        // other modes each pickup is gated by the level's flag, and because &&
                        // short-circuits, its collision check is not even run when the flag is
                        // off.
                        if (States.gameMode == States.GAME_MODE_AFAP)
                        {
                            if (obstManager.checkSpeedUpCollision(tunnel, obstaclesSpeed, curveAngle, playerAngle, playerPos) && States.gameState == States.GAME_NORMAL)
                            {
                                tunnelSpeedUpTimeStart = totalTime;
                                States.gameState = States.GAME_SPEED_UP;
                            }
                            if (obstManager.checkBoostCollision(tunnel, obstaclesSpeed, curveAngle, playerAngle, playerPos) && States.gameState == States.GAME_NORMAL)
                            {
                                States.boostArt = true;
                            }
                        }
                        else
                        {
                            if (ObstLevelManager.levels[States.selectedLevel].star && obstManager.checkStarCollision(tunnel, obstaclesSpeed, curveAngle, playerAngle, playerPos))
                            {
                                ObstLevelManager.levels[States.selectedLevel].collecting++;
                            }
                            if (ObstLevelManager.levels[States.selectedLevel].speedBoost && obstManager.checkBoostCollision(tunnel, obstaclesSpeed, curveAngle, playerAngle, playerPos) && States.gameState == States.GAME_NORMAL)
                            {
                                States.boostArt = true;
                            }
                            if (ObstLevelManager.levels[States.selectedLevel].hyperBoost && obstManager.checkSpeedUpCollision(tunnel, obstaclesSpeed, curveAngle, playerAngle, playerPos) && States.gameState == States.GAME_NORMAL)
                            {
                                tunnelSpeedUpTimeStart = totalTime;
                                States.gameState = States.GAME_SPEED_UP;
                            }

                        }
                        // Speed-up phase. For 550 clock units it accelerates by 0.00009 up to
                        // tunnelSpeedLevel+tunnelSpeedUp (0.0038), widens fov by 0.04 toward 2.44
                        // (about 37 updates from 1) and fades in sfxMenu2Inst. Afterwards it
                        // narrows fov by 0.03 and decelerates until fov is at most 1. Finally it
                        // snaps to base speed, returns to GAME_NORMAL and counts progress on
                        // SPEED_UP levels.
                        if (States.gameState == States.GAME_SPEED_UP)
                        {
                            if (tunnelSpeedUpTimeStart + tunnelSpeedUpTimePeriod > totalTime)
                            {
                                if (tunnelSpeed < tunnelSpeedLevel + tunnelSpeedUp)
                                {
                                    tunnelSpeed += 0.00009f;
                                }
                                if (fov < 2.4415927f)
                                {
                                    fov += 0.04f;
                                }
                                if (sfxMenu2Inst.Volume < 0.9f)
                                {
                                    sfxMenu2Inst.Volume += 0.08f*States.soundsOn;
                                    sfxMenu2Inst.Resume();
                                }
                            }
                            else if (fov > 1)
                            {
                                if (tunnelSpeed > tunnelSpeedLevel)
                                {
                                    tunnelSpeed -= 0.00007f;
                                }
                                if (sfxMenu2Inst.Volume > 0.06f)
                                {
                                    sfxMenu2Inst.Volume -= 0.01f;
                                }
                                fov -= 0.03f;
                            }
                            else
                            {
                                tunnelSpeed = tunnelSpeedLevel;
                                sfxMenu2Inst.Volume = 0f*States.soundsOn;
                                sfxMenu2Inst.Pause();
                                States.gameState = States.GAME_NORMAL;
                                if (ObstLevelManager.levels[States.selectedLevel].type == ObstLevelManager.SPEED_UP)
                                {
                                    ObstLevelManager.levels[States.selectedLevel].collecting++;
                                }
                            }
                            projection = Matrix.CreatePerspectiveFieldOfView(fov, GraphicsDevice.Viewport.AspectRatio, 0.01f, 250f);
                        }
                        // GAME_BOOST_UP is entered only from the BUTTON_BOOST button. It fades
                        // obstacles to 0.3 alpha while active and ends only after the speed has
                        // dropped back to the base level.
                        if (States.gameState == States.GAME_BOOST_UP)
                        {
                            // During the 400-unit window it accelerates by 0.00002 per update
                            // toward the base speed plus 0.0075 (0.0093). After the window it
                            // decelerates by 0.00017 per update, and obstacle alpha recovers by
                            // 0.05 per update.
                            if (tunnelSpeedUpTimeStart + tunnelBoostTimePeriod > totalTime)
                            {
                                if (tunnelSpeed < tunnelSpeedLevel + tunnelBoostUp)
                                {
                                    tunnelSpeed += 0.00002f;
                                }
                                if (obstManager.obstAlpha > 0.3f)
                                {
                                    obstManager.obstAlpha -= 0.04f;
                                }

                                if (sfxMenu1Inst.Volume < 0.9f)
                                {
                                    sfxMenu1Inst.Volume += 0.02f*States.soundsOn;
                                    sfxMenu1Inst.Resume();
                                }
                            }
                            else if (tunnelSpeed > tunnelSpeedLevel)
                            {
                                tunnelSpeed -= 0.00017f;

                                if (obstManager.obstAlpha < 1f)
                                {
                                    obstManager.obstAlpha += 0.05f;
                                }
                                if (sfxMenu1Inst.Volume > 0.06f)
                                {
                                    sfxMenu1Inst.Volume -= 0.01f;
                                }
                            }
                            else
                            {
                                tunnelSpeed = tunnelSpeedLevel;
                                sfxMenu1Inst.Volume = 0f*States.soundsOn;
                                sfxMenu1Inst.Pause();
                                States.gameState = States.GAME_NORMAL;
                                obstManager.obstAlpha = 1;
                                if (ObstLevelManager.levels[States.selectedLevel].type == ObstLevelManager.BOOST_UP)
                                {
                                    ObstLevelManager.levels[States.selectedLevel].collecting++;
                                }
                            }
                        }
                    }
                    // Touch steering applies only while a touch is held and no overlay window is
                    // open. It turns by moveSpeed degrees per update on the outer bands; otherwise
                    // touchPos is cleared to (0,0).
                    if (!keyReleased && States.menuState != States.MENU_IN_GAME && States.menuState != States.MENU_IN_GAME_END_GAME && States.menuState != States.MENU_MUSIC_PROMPT && States.menuState != States.MENU_OPEN_LEVEL_WINDOW)
                    {
                        Viewport viewport = GraphicsDevice.Viewport;
                        int wh = viewport.Width/2;
                        if (touchPos.X < wh - screenTouchLimit)
                        {
                            playerAngle += moveSpeed;
                        }
                        if (touchPos.X > wh + screenTouchLimit)
                        {
                            playerAngle -= moveSpeed;
                        }
                    }
                    else
                    {
                        touchPos = new Vector2(0, 0);
                    }
                    // The game camera is set on every in-game update; Draw builds the view matrix
                    // from it.
                    cameraPosition = CamPosGame;
                    camView = CamViewGame;
                    // Boost only starts from GAME_NORMAL. It adds twice the base speed at once
                    // (0.0036 at 0.0018) and consumes the boost art. The button code is cleared
                    // whether or not the boost started.
                    if (States.buttonPressed == States.BUTTON_BOOST)
                    {
                        if (States.gameState == States.GAME_NORMAL)
                        {
                        tunnelSpeedUpTimeStart = totalTime;
                        tunnelSpeed += tunnelSpeedLevel * 2;
                        States.gameState = States.GAME_BOOST_UP;
                        States.boostArt = false;
                        }
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                    }
                    // startNewGameSet1 clears buttonPressed itself.
                    if (States.buttonPressed == States.BUTTON_TRY_AGAIN)
                    {
                        startNewGameSet1();
                    }
                    if (States.buttonPressed == States.BUTTON_OPEN_LEVEL_NEXT)
                    {
                        // BUTTON_OPEN_LEVEL_NEXT moves on to the highest unlocked level, which was
                        // just incremented on level finish.
                        States.selectedLevel = States.unlockedLevels;
                        startNewGameSet1();
                    }
                    if(States.buttonPressed == States.BUTTON_MENU_WHILE_GAME)
                    {
                        // The speed is saved so that BUTTON_RESUME can restore it exactly.
                        tempTunnelSpeed = tunnelSpeed;
                        tunnelSpeed = 0;
                        States.menuState = States.MENU_IN_GAME;
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                    }
                    if(States.buttonPressed == States.BUTTON_RESUME)
                    {
                        tunnelSpeed = tempTunnelSpeed;
                        States.menuState = States.MENU_BUTTON_WHILE_GAME;
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                    }

                    // Returns to the main menu with the menu camera and menu speed. The run's
                    // state is left as it is until the next startNewGameSet1.
                    if (States.buttonPressed == States.BUTTON_QUIT_IN_GAME)
                    {
                        cameraPosition = CamPosMenu;
                        camView = CamViewMenu;
                        tunnelSpeed = tunnelSpeedInMenu;
                        States.menuState = States.MENU_MAIN;
                        States.appState = States.APP_STATE_IN_MENU;
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                    }
                    // Toggling sound on while the media player is playing shows the music prompt
                    // instead. The current menu state is kept in menuStateTmp so that the prompt's
                    // answers, handled after this switch, can restore it.
                    if (States.buttonPressed == States.BUTTON_SOUNDS_ON_OFF)
                    {
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                        if (States.soundsOn > 0)
                        {
                            allSoundsPause();
                            States.soundsOn = 0;
                        }
                        else
                        {
                            if (MediaPlayer.State == MediaState.Playing)
                            {
                                States.menuStateTmp = States.menuState;
                                States.menuState = States.MENU_MUSIC_PROMPT;
                            }
                            else
                            {
                                allSoundsResume();
                                States.soundsOn = 1;
                            }
                        }
                    }
                    // Button code 17 opens the marketplace page and drops back to the main menu.
                    if (States.buttonPressed == 17)
                    {
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                        goDirectlyToMarketplace();
                        States.menuState = States.MENU_MAIN;
                        States.appState = States.APP_STATE_IN_MENU;
                    }
                    // Fades the menu loops down on every in-game update (by 0.008 and 0.0045), and
                    // straight to 0 when soundsOn is 0. The boost and speed-up phases above raise
                    // these same instances first, so during those phases this only slows their
                    // rise.
                    if (sfxMenu1Inst.Volume > 0.01f)
                    {
                        sfxMenu1Inst.Volume = (sfxMenu1Inst.Volume - 0.008f) * States.soundsOn;
                    }
                    else
                    {
                        sfxMenu1Inst.Pause();
                    }
                    if (sfxMenu2Inst.Volume > 0.01f)
                    {
                        sfxMenu2Inst.Volume = (sfxMenu2Inst.Volume - 0.0045f) * States.soundsOn;
                    }
                    else
                    {
                        sfxMenu2Inst.Pause();
                    }

                    // In trial the change distance is replaced by the trial value.
                    if(isTrial)
                    {
                        tunnelTexChangeDist = tunnelTexChangeDistInTrial;
                    }
                    if (States.doFlash)
                    {
                        // Rotates the tunnel texture by distance. At dist 7.6, 760/250 = 3, so
                        // index 3 % NUM_TUNNEL_TEXTURES is used.
                        int num = ((int)(obstManager.dist * 100) / tunnelTexChangeDist) % NUM_TUNNEL_TEXTURES;
                        texture2D = tunnelTexList[num];
                    }
                    break;

                case States.APP_STATE_IN_MENU:
                    
                    // Entering the menu resets the projection, fov and texture to the menu
                    // defaults and pauses the game music.
                    projection = Matrix.CreatePerspectiveFieldOfView(1f, GraphicsDevice.Viewport.AspectRatio, 0.01f, 250f);
                    fov = 1;
                    texture2D = tunnelTexList[0];
                    if (musicLoopInst != null)
                    {
                        musicLoopInst.Pause();
                    }
                    // With sound on, sfxMenu1Inst fades in by 0.009 up to 0.75. sfxMenu2Inst fades
                    // in up to 0.39, then wobbles as 0.4 + (sin(totalTime/400)+1)/4, which ranges
                    // from 0.4 to 0.9.
                    if (States.soundsOn > 0)
                    {
                        if (sfxMenu1Inst.Volume < 0.75f)
                        {
                            sfxMenu1Inst.Volume = (sfxMenu1Inst.Volume + 0.009f) * States.soundsOn;
                        }
                        if (sfxMenu2Inst.Volume < 0.39f)
                        {
                            sfxMenu2Inst.Volume = (sfxMenu2Inst.Volume + 0.009f) * States.soundsOn;
                        }
                        else
                        {
                            sfxMenu2Inst.Volume = (0.4f + ((float)Math.Sin(totalTime / 400f) + 1) / 4) * States.soundsOn;
                        }

                        sfxMenu1Inst.Resume();
                        sfxMenu2Inst.Resume();
                    }
                    cameraPosition = CamPosMenu;
                    camView = CamViewMenu;
                    // The pause window and music prompt keep whatever speed is current; all other
                    // menu states drive the background tunnel at tunnelSpeedInMenu.
                    if (States.menuState != States.MENU_IN_GAME && States.menuState != States.MENU_MUSIC_PROMPT)
                    {
                        tunnelSpeed = tunnelSpeedInMenu;
                    }
                    if (States.buttonPressed == States.BUTTON_BACK_INFO)
                    {
                        States.menuState = States.MENU_MAIN;
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                    }
                    if (States.buttonPressed == States.BUTTON_INFO)
                    {
                        States.menuState = States.MENU_INFO;
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                    }
                    if (States.buttonPressed == States.BUTTON_GO_SLIDE)
                    {
                        States.menuState = States.MENU_LEVEL_CHOSE_WINDOW;
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                    }
                    if (States.buttonPressed == States.BUTTON_QUIT_MAIN_MENU)
                    {
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                        this.Exit();
                    }
                    if (States.buttonPressed == States.BUTTON_LEVEL_SELECTED)
                    {
                        // startNewGameSet1 either starts the chosen level or, while loading is
                        // unfinished, opens the loading window.
                        startNewGameSet1();
                    }
                    if (States.buttonPressed == States.BUTTON_SOUNDS_ON_OFF)
                    {
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                        if (States.soundsOn > 0)
                        {
                            allSoundsPause();
                            States.soundsOn = 0;
                        }
                        else
                        {
                            if (MediaPlayer.State == MediaState.Playing)
                            {
                                States.menuStateTmp = States.menuState;
                                States.menuState = States.MENU_MUSIC_PROMPT;
                            }
                            else
                            {
                                allSoundsResume();
                                States.soundsOn = 1;
                            }
                        }
                    }
                    // Button code 10 opens the marketplace page and stays in the menu.
                    if (States.buttonPressed == 10)
                    {
                        States.buttonPressed = States.BUTTON_NO_PRESSED;
                        goDirectlyToMarketplace();
                    }
                    break;
            }

            // The music prompt's answers are handled here, after the switch, so they work from
            // both the menu and the game. Both answers restore the saved menu state.
            if (States.buttonPressed == States.BUTTON_MUSIC_NO)
            {
                States.buttonPressed = States.BUTTON_NO_PRESSED;
                States.menuState = States.menuStateTmp;
            }
            // Accepting stops the media player's music and turns game sound fully on. The loop is
            // restarted with Play because it may never have been started.
            if (States.buttonPressed == States.BUTTON_MUSIC_YES)
            {
                States.buttonPressed = States.BUTTON_NO_PRESSED;
                States.menuState = States.menuStateTmp;
                if (MediaPlayer.State == MediaState.Playing || MediaPlayer.State == MediaState.Paused)
                {
                    MediaPlayer.Stop();
                }
                States.soundsOn = 1;
                mainMusicVolume = 1;
                musicVolume = 1;
                allSoundsResume();
                if (musicLoopInst != null)
                {
                    musicLoopInst.Volume = 1;
                    musicLoopInst.Stop();
                    musicLoopInst.Play();
                }
            }

            // Runs after the fog values are computed above, so a flash overrides them for this
            // update.
            if (States.doFlash)
            {
                doFlash();
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clears to the fog colour so that distant tunnel faded into fog blends with the
            // background.
            GraphicsDevice.Clear(ClearOptions.Target|ClearOptions.DepthBuffer, new Color(fogColor), 1.0f, 0);
            // Wrap sampling lets the scrolling texture coordinates repeat along the tunnel.
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;


            view = Matrix.CreateLookAt(cameraPosition, camView, Vector3.Up);

            // Advances once per drawn frame, not per update, and resets to 0 instead of
            // subtracting 360.
            incAng += obstaclesSpeed;
            if (incAng >= 360)
            {
                incAng = 0;
            }
            tunnel.Draw(view, projection, color, texture2D, fogStart, fogEnd, fogColor, incAng);

            switch (States.appState)
            {
                case States.APP_STATE_IN_GAME:
                    obstManager.drawObstaclesAndEnergyAndSpeedUp(view, projection, fogStart, fogEnd, fogColor, playerPos, playerAngle);
                    // MENU_BUTTON_WHILE_GAME and any other unlisted in-game state fall to the HUD.
                    // In the menu, a state not listed below draws only the tunnel.
                    switch (States.menuState)
                    {
                        case States.MENU_IN_GAME:
                            {
                                menu.inGameWindow();
                                break;
                            }
                        case States.MENU_IN_GAME_END_GAME:
                            {
                                menu.inGameEndGameWindow(obstManager.dist);
                                break;
                            }
                        case States.MENU_MUSIC_PROMPT:
                            {
                                menu.musicBackgroundPrompt();
                                break;
                            }
                        case States.MENU_GO_TO_MARKETPLACE_WINDOW:
                            {
                                menu.goToMarketplaceWindow();
                                break;
                            }
                        case States.MENU_OPEN_LEVEL_WINDOW:
                            {
                                menu.levelFinishedWindow();
                                break;
                            }
                        default:
                            {
                                menu.HUD(tunnelSpeed, sz, obstManager.artifactCollected, obstManager.dist, energy);
                                break;
                            }
                    }
                    break;
                case States.APP_STATE_IN_MENU:
                    switch (States.menuState)
                    {
                        case States.MENU_MAIN:
                            {
                                menu.mainWindow();
                                break;
                            }
                        case States.MENU_INFO:
                            {
                                menu.infoWindow();
                                break;
                            }
                        case States.MENU_IN_GAME:
                            {
                                menu.inGameWindow();
                                break;
                            }
                        case States.MENU_MUSIC_PROMPT:
                            {
                                menu.musicBackgroundPrompt();
                                break;
                            }
                        case States.MENU_LOADING_WINDOW:
                            {
                                menu.loadingWindow();
                                break;
                            }
                        case States.MENU_LEVEL_CHOSE_WINDOW:
                            {
                                menu.choseLevelWindow();
                                break;
                            }
                        case States.MENU_OPTIONS_WINDOW:
                            {
                                menu.optionsWindow();
                                break;
                            }
                    }
                    break;
            }
            base.Draw(gameTime);
        }
        /// <summary>
        /// Working fog values for doFlash; outside a flash they return to 5 and 20.
        /// </summary>
        float tFogStart = 5;
        float tFogEnd = 20;
        /// <summary>
        /// Makes a fog flash near each texture change. When dist*100 modulo tunnelTexChangeDist is
        /// within 0.9 of the boundary, the fog start drops by 1 per update (clamped at 0), with the
        /// fog end at tFogEnd, and the change sound plays if sound is on. At dist 2.495, 249.5 %
        /// 250 = 249.5 ≥ 249.1, so the flash runs.
        /// </summary>
        public void doFlash()
        {
            float distFromOldTex = (obstManager.dist * 100) % tunnelTexChangeDist;
            if (distFromOldTex >= tunnelTexChangeDist - 0.9f)
            {
                tFogStart--;
                fogStart = tFogStart;
                fogEnd = tFogEnd;
                if (fogStart < 0)
                {
                    fogStart = 0;
                }
                if (fogEnd <= tFogStart)
                {
                    fogEnd = tFogStart;
                }
                if(States.soundsOn>0)
                {
                sfxTexChange.Volume = 1f*States.soundsOn;
                sfxTexChange.Resume();
                }

            }
            else
            {
                tFogEnd = 20;
                tFogStart = 5;

            }
        }

        /// <summary>
        /// Initial fog distances only; Update recomputes them on every update.
        /// </summary>
        float fogStart = 110;
        float fogEnd = 150;
        Vector3 fogColor = new Vector3(0.95f, 0.95f, 0.99f);


        /// <summary>
        /// Count of tunnel textures for the distance rotation. It holds 10 until the loading thread
        /// replaces it with States.numLevels.
        /// </summary>
        int NUM_TUNNEL_TEXTURES = 10;

        int tunnelTexChangeDistInTrial = 250;
        int tunnelTexChangeDist = 250;


        float pOffset = 2.5f; //jak mocno wchodzi przeszkoda (odleglość poza średnicą)

        /// <summary>
        /// Per-update speed values. The base is 0.0018, speed-up adds 0.002 and boost adds 0.0075
        /// on top, and the menu uses 0.0015. The two periods are in totalTime units.
        /// </summary>
        float tunnelSpeedLevel = 0.0018f;
        float tunnelSpeedUp = 0.002f;
        float tunnelBoostUp = 0.0075f;
        float tunnelSpeedInMenu = 0.0015f;
        /// <summary>
        /// Starts far in the past (-9500 + 550 = -8950, below any totalTime), so a timed phase
        /// checked before any pickup finds its window already over.
        /// </summary>
        long tunnelSpeedUpTimeStart = -9500;
        long tunnelSpeedUpTimePeriod = 550;
        long tunnelBoostTimePeriod = 400;
        Color color = new Color();
        Color obstColor = new Color(0f, 0f, 0f, 1f);
        /// <summary>
        /// (-1,-1) marks no touch in the menu and pause window; in play, a cleared touch becomes
        /// (0,0).
        /// </summary>
        Vector2 touchPos = new Vector2(-1, -1);
        /// <summary>
        /// Degrees turned per update while a touch is held in an outer band.
        /// </summary>
        float moveSpeed = 4.8f;
        bool accInUse = true;

        Vector3 playerPos = new Vector3(100, -100, 100);
        Vector3 CamPosMenu = new Vector3(0, 1, -5);
        Vector3 CamViewMenu = new Vector3(0, 0, -6);
        Vector3 CamPosGame = new Vector3(0, 0, 0);
        Vector3 CamViewGame = new Vector3(0, 0, -1);
        Vector3 cameraPosition = new Vector3(0, 0, 0);
        Vector3 camView = new Vector3(0, 0, -1);
        Matrix view;
        Matrix projection;
        /// <summary>
        /// Energy from 0 to 100 at run start. Pickups add 10 with no upper clamp in this class, and
        /// a hit subtracts 5.
        /// </summary>
        float energy = 100;
        float energyDicreaseLevel = 0.035f;
        float musicVolume = 1;

        /// <summary>
        /// Collects input for one update. Tilt steers only during active play, the first touch
        /// point sets touchPos and keyReleased, and the back key or button maps the current
        /// menuState to a button code or a direct state change.
        /// </summary>
        private void HandleInput()
        {

            if (accInUse)
            {
                if (States.appState == States.APP_STATE_IN_GAME && States.menuState == States.MENU_BUTTON_WHILE_GAME)
                {
                    // With deadZone and fox at 0, both branches add acc.Y*sens to the angle. acc.Y
                    // = -0.2 turns by -3.7°, and 0.1 turns by +1.85°.
                    float deadZone = 0;
                    Vector3 acc = Accelerometer.GetState().Acceleration;
                    float sens = 18.5f;

                    float fox = 0;
                    if (acc.Y - deadZone > 0.0f)
                    {
                        playerAngle += fox + (acc.Y * sens);
                    }
                    if (acc.Y + deadZone < 0.0f)
                    {
                        playerAngle -= fox - (acc.Y * sens);
                    }
                }
            }


            touch = TouchPanel.GetState();
            // Only the first touch point counts. A moved touch keeps the position from its press
            // during play, while in the menu or pause window it resets touchPos to (-1,-1).
            if (touch.Count > 0 && touch[0].State == TouchLocationState.Pressed)
            {
                touchPos = touch[0].Position;
                keyReleased = false;
            }
            else if (States.appState == States.APP_STATE_IN_MENU || States.menuState == States.MENU_IN_GAME)
            {
                touchPos.X = -1;
                touchPos.Y = -1;
            }
            if (touch.Count > 0 && touch[0].State==TouchLocationState.Released)
            {
                touchPos = touch[0].Position;
                keyReleased = true;
            }


            // The previous snapshots are shifted before new ones are read; IsPressed compares the
            // two.
            lastKeyboardState = currentKeyboardState;
            lastGamePadState = currentGamePadState;

            currentKeyboardState = Keyboard.GetState();
            currentGamePadState = GamePad.GetState(PlayerIndex.One);

            // Check for exit
            if (IsPressed(Keys.Escape, Buttons.Back))
            {
                // Plays the click before acting, whatever the state.
                if (States.soundsOn > 0)
                {
                    sfxButton.Play();
                }
                switch (States.menuState)
                {
                    case States.MENU_IN_GAME:
                        {
                            States.buttonPressed = States.BUTTON_RESUME;
                            break;
                        }
                    case States.MENU_INFO:
                        {
                            States.buttonPressed = States.BUTTON_BACK_INFO;
                            break;
                        }
                    case States.MENU_MAIN:
                        {
                            this.Exit();
                            break;
                        }
                    case States.MENU_BUTTON_WHILE_GAME:
                        {
                            States.buttonPressed = States.BUTTON_MENU_WHILE_GAME;
                            break;
                        }
                    case States.MENU_LEVEL_CHOSE_WINDOW:
                        {
                            States.menuState = States.MENU_MAIN;
                            break;
                        }
                    case States.MENU_OPTIONS_WINDOW:
                        {
                            States.menuState = States.MENU_MAIN;
                            break;
                        }
                    case States.MENU_GO_TO_MARKETPLACE_WINDOW:
                        {
                            States.menuState = States.MENU_MAIN;
                            States.appState = States.APP_STATE_IN_MENU;
                            break;
                        }
                    // Back from the level-finished window goes to the level chooser, not into the
                    // next level.
                    case States.MENU_OPEN_LEVEL_WINDOW:
                        {
                            States.buttonPressed = States.BUTTON_NO_PRESSED;
                            States.menuState = States.MENU_LEVEL_CHOSE_WINDOW;
                            States.appState = States.APP_STATE_IN_MENU;
                            break;
                        }
                }

            }
        }
        /// <summary>
        /// The keyboard key and the gamepad Back button are both edge-triggered,
        /// so holding either fires only once.
        /// </summary>
        bool IsPressed(Keys key, Buttons button)
        {
            return (currentKeyboardState.IsKeyDown(key) &&
                    lastKeyboardState.IsKeyUp(key)) ||
                   (currentGamePadState.IsButtonDown(button) &&
                    lastGamePadState.IsButtonUp(button));
        }

        /// <summary>
        /// Attempts to disable the ApplicationIdleDetectionMode property
        /// </summary>
        public void TryDisableApplicationIdleDetection()
        {
            // A failure is rethrown as a new InvalidOperationException with the original
            // exception's text in its message, so it still propagates to the caller.
            try
            {
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException("TryDiseableApplicationIdleDetection " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes both save files on exit: the 16-byte settings file in the order Initialize reads
        /// it, and the same 40-byte resume snapshot as service_Deactivated. The store is disposed
        /// by hand after both streams have closed.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            IsolatedStorageFile userstore = IsolatedStorageFile.GetUserStoreForApplication();
            using (IsolatedStorageFileStream isf = userstore.CreateFile(SAVEFILENAME))
            {
                if (isf != null)
                {
                    byte[] distbyte = BitConverter.GetBytes(States.hiDist);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes((int)(States.soundsOn));
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.unlockedLevels);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.vibrationFeedback);
                    isf.Write(distbyte, 0, distbyte.Length);
                }
            }
            using (IsolatedStorageFileStream isf = userstore.CreateFile(RESUMESAVEFILENAME))
            {
                if (isf != null)
                {
                    byte[] distbyte = BitConverter.GetBytes((int)(obstManager.dist * 100));
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes((int)(energy));
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(obstManager.obstType);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(obstManager.modelNum);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.appState);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes((int)(States.soundsOn));
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(obstManager.level);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.selectedLevel);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.unlockedLevels);
                    isf.Write(distbyte, 0, distbyte.Length);
                    distbyte = BitConverter.GetBytes(States.vibrationFeedback);
                    isf.Write(distbyte, 0, distbyte.Length);
                }
            }
            userstore.Dispose();
            base.OnExiting(sender, args);
        }
    }
}
