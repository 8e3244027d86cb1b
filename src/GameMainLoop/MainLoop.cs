/*
 * Runs the game as a state machine of screen components. Each frame, Animate passes elapsed time
 * and the four analogue sticks to the one current component. When that component reports Finished,
 * a switch on its MainLoopState ends it and begins the next one, or goes back to LastComponent.
 * Render draws the current component only when it can take RenderLock at once, and every component
 * swap and player reset holds that lock. While a level runs, Animate also tracks lives, deaths and
 * extra lives, rotates level music, alternates 30-second waves with 15-second random bonus modes,
 * and flashes the scene near the end of each timer. The constructor must run first: it sets the
 * static back-reference, initializes every component and starts the intro roar, which holds back
 * all other logic until it stops.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Base3DWrappers;
using GameObjects;
using GameObjectCollections;
using GameObjectCollections.Level;
using GameObjectCollections.CharacterController;

#endregion

namespace GameMainLoop
{
    public class MainLoop
    {
        /// <summary>
        /// Read outside this class. It is set to true by the exit menu's Yes result and when the
        /// buy screen finishes, and nothing in this class sets it back to false.
        /// </summary>
        public bool ExitRequest;

        public float MaxTimeStep
        {
            get
            {
                // The 0.5-second fallback applies only while no component is current, which is
                // before the constructor assigns the intro. After that, the cap comes from
                // whichever component is running.
                if (this.CurrentComponent != null)
                {
                    return this.CurrentComponent.MaxTimeStep;
                }
                else
                {
                    return 0.5f;
                }
            }
        }

        private GameInstance GameInstance;
        private InitializationInterface Initialization;

        /// <summary>
        /// Held while components are swapped, levels or bonus modes are reset, or characters are
        /// placed. Render only tries to enter it, so a frame in progress draws blank rather than
        /// waiting.
        /// </summary>
        private Object RenderLock = new Object();

        #region Sound/Music

        private SoundWrapper MainMusic;
        private SoundWrapper ZombieRoar;
        private SoundWrapper PlayerJoinSound;
        private SoundWrapper BonusCountDownSound;

        /// <summary>
        /// Played at the start of each level and each time a bonus begins. When it stops,
        /// AnimateBonus moves on to a random entry of MainMusic_Loops.
        /// </summary>
        private SoundWrapper MainMusic_Intro;
        private SoundWrapper[] MainMusic_Loops;
        /// <summary>
        /// Whichever level track is playing now. It stays null until the first InitializeLevel, and
        /// AnimateBonus reads it without a null check, so a level must go through InitializeLevel
        /// before it runs.
        /// </summary>
        private SoundWrapper MainMusic_Current;

        private SoundWrapper ExtraLifeSound;

        #endregion

        #region Main-Loop Components

        /// <summary>
        /// The one component that is animated, rendered and given input and collisions. Animate's
        /// switch replaces it, and so do the death, bonus and controller handlers.
        /// </summary>
        MainLoopComponent CurrentComponent;
        /// <summary>
        /// The screen that Controls, BonusScreen, WaveStartScreen, HighScores, Tips, JSDisconect
        /// and BuyMe go back to when they finish. Code that opens one of these must set this field
        /// first, or the return goes to a stale screen.
        /// </summary>
        MainLoopComponent LastComponent;
        /// <summary>
        /// Set to LevelRunning when a new level index is chosen. Loading, LevelStartScreen, Resume
        /// and Restart all go through it.
        /// </summary>
        LevelRunningBase CurrentLevel;

        /// <summary>
        /// A single SurvivalLevel object that is reused for every level; only CurrentLevelIndex
        /// changes between runs.
        /// </summary>
        SurvivalLevel LevelRunning = new SurvivalLevel();

        /// <summary>
        /// Set to null once the intro finishes, so later calls to Initialized no longer match
        /// CurrentComponent and do nothing.
        /// </summary>
        Intro_Component Intro_Component = new Intro_Component();
        StartMenu_Component StartMenu_Component = new StartMenu_Component();
        Controls_Component Controls_Component = new Controls_Component();
        HighScores_Component HighScores_Component = new HighScores_Component();
        Loading_Component Loading_Component = new Loading_Component();
        PauseMenu_Component PauseMenu_Component = new PauseMenu_Component();
        DeathMenu_Component DeathMenu_Component = new DeathMenu_Component();
        ConfirmQuit_Component ConfirmQuit_Component = new ConfirmQuit_Component();
        LevelStartScreen_Component LevelStartScreen_Component = new LevelStartScreen_Component();
        ExitMenu_Component ExitMenu_Component = new ExitMenu_Component();
        SurvivalLevelSelectionMenu_Component SurvivalLevelSelectionMenu_Component = new SurvivalLevelSelectionMenu_Component();
        DemoLevelSelectScreen_Component DemoLevelSelectScreen_Component = new DemoLevelSelectScreen_Component();
        BuyMe_Component BuyMe_Component = new BuyMe_Component();
        Tips_Component Tips_Component = new Tips_Component();
        HelpAndOptionsMenu_Component HelpAndOptionsMenu_Component = new HelpAndOptionsMenu_Component();
        BonusScreen_Component BonusScreen_Component = new BonusScreen_Component();
        SilentMassage_Component SilentMassage_Component = new SilentMassage_Component();
        

        #endregion

        #region Level Tracking

        /// <summary>
        /// -1 = initial value
        /// </summary>
        Levels CurrentLevelIndex = (Levels)(-1);

        bool NewLevelUnlocked;

        #endregion

        #region Instance vars

        /// <summary>
        /// Scratch vectors kept to avoid new allocations. InitializeLevel and AddScore both
        /// overwrite tempV, so no value in it survives from one call to the next.
        /// </summary>
        Vector3Class tempV = Vector3Class.Create();
        Vector3Class tempV2 = Vector3Class.Create();

        /// <summary>
        /// The clear colour for the blank frames that Render draws before the roar ends or while
        /// the lock is taken.
        /// </summary>
        ColorClass BlackColor = ColorClass.CreateAs_Black();

        /// <summary>
        /// One slot per controller, 0 to 3. UpdateAnalogueStick writes into the existing slot, and
        /// Animate hands slot i to the current component for controller i every frame.
        /// </summary>
        Vector2Class[] AnalogueStick = new Vector2Class[] 
        { 
            new Vector2Class(0, 0), 
            new Vector2Class(0, 0), 
            new Vector2Class(0, 0), 
            new Vector2Class(0, 0)
        };
        int MultiLifeCodeIndex = -1;

        /// <summary>
        /// A per-player countdown that OnPlayerDead sets to 3 when lives drop below zero.
        /// SubPlayerDeathCheck disables the player once it passes zero.
        /// </summary>
        float[] PlayerDeathTimer = new float[2];

        /// <summary>
        /// A grace period set to 2 on every bonus-mode change. It only counts down while no bonus
        /// is active. Example: entering a bonus sets it to 2 and it stays at 2 for the whole
        /// 15-second bonus, so deaths cost nothing. Returning to None sets it to 2 again, and it
        /// runs out after two seconds of wave play.
        /// </summary>
        float DeathFreeTimer;

        #endregion

        #region Bonus-Control

        /// <summary>
        /// The twelve modes that UpdateBonusMode draws from. Six of them have no eligibility
        /// condition, and that is what keeps its retry recursion short.
        /// </summary>
        BonusModes[] AllBonusModes = new BonusModes[]
        {
            BonusModes.NoSpeedRage,
            BonusModes.FliessOnly,
            BonusModes.InfectionOnly,
            BonusModes.TelekinesisOverload,
            BonusModes.Passifist,
            BonusModes.NoTelekinesis,
            BonusModes.BoostOnly,
            BonusModes.NoPower,
            BonusModes.NoBoost,
            BonusModes.DestructionOverload,
            BonusModes.AttrackAndRun,
            BonusModes.DoubbleShootingOverload
        };
        /// <summary>
        /// The pool for drawing without replacement. It is refilled from AllBonusModes when empty,
        /// so each mode is drawn at most once per refill. Modes that are drawn and then rejected
        /// are used up too.
        /// </summary>
        List<BonusModes> UnusedBonuseModes = new List<BonusModes>();
        /// <summary>
        /// Bonus picks use BonusRandom and music loop picks use Random, so the two sequences do not
        /// affect each other.
        /// </summary>
        Random BonusRandom = new Random();
        Random Random = new Random();

        /// <summary>
        /// True from UpdateBonus until UpdateWave. It decides whether an expired BonusTimer ends a
        /// bonus or starts one.
        /// </summary>
        bool InBonus;
        /// <summary>
        /// Collects elapsed seconds during a Passifist bonus. One point-award is paid out per whole
        /// second and that second is subtracted.
        /// </summary>
        float PassifistTimer;

        #endregion

        #region Vibrations Controls

        /// <summary>
        /// The last connection state seen for each player. It starts true, so the first reported
        /// disconnect counts as a change.
        /// </summary>
        bool[] PlayerIsConnected = new bool[] { true, true };
        /// <summary>
        /// The last login state for each of the four controllers. It starts false, so a first login
        /// is recorded as a change.
        /// </summary>
        bool[] ControllerIsLoggedIn = new bool[] { false, false, false, false };

        #endregion

        #region Flash Controls

        /// <summary>
        /// Seconds between flash toggles. FlashTimer counts down from this, and Reddo holds the
        /// last value sent to the scene's ReddoFreddo.
        /// </summary>
        float FlashTime = 1;
        float FlashTimer = 0;
        bool Reddo = false;
        bool FlashOn = false;

        #endregion

        #region Initial Screens

        /// <summary>
        /// Until the opening roar stops, Animate returns straight away and Render draws only blank
        /// frames.
        /// </summary>
        bool InitialRoarDone = false;

        #endregion

            ///<summary>
            ///Loads the contents of the entire game.
            ///</summary>            
        public MainLoop(GameInstance GameInstance, InitializationInterface Initialization)
        {
            // The static back-reference is set before any Init call, so components can reach this
            // loop while they initialize.
            MainLoopComponent.MainLoop = this;

            // Setup runs under RenderLock, so a Render call made during construction draws a blank
            // frame instead of a half-built component.
            lock (this.RenderLock)
            {
                GameInstance.PhysicsThreadLocked = true;

                this.GameInstance = GameInstance;
                this.Initialization = Initialization;

                MainLoopComponent.Initialization = Initialization;

                #region Create SoundWrappers

                MainMusic = new SoundWrapper(GameInstance, new EntityNameStruct("Main_theme", null));
                ZombieRoar = new SoundWrapper(GameInstance, new EntityNameStruct("laugh", null));
				PlayerJoinSound = new SoundWrapper(GameInstance, new EntityNameStruct("zombie_pain", null));
				BonusCountDownSound = new SoundWrapper(GameInstance, new EntityNameStruct("bonus_warning", null));

                ExtraLifeSound = new SoundWrapper(GameInstance, new EntityNameStruct("extralife", null));

                MainMusic_Intro = new SoundWrapper(GameInstance, new EntityNameStruct("Halloween_Intro", null));
                MainMusic_Loops = new SoundWrapper[]
                {
                    new SoundWrapper(GameInstance, new EntityNameStruct("Halloween_Loop1", null)),
                    new SoundWrapper(GameInstance, new EntityNameStruct("Halloween_Loop2", null))
                };

                #endregion

                #region Component Initialization Before

                // Every component is initialized exactly once here, before any Begin. Later state
                // changes only call Begin and End on these same objects.
                Intro_Component.Init(GameInstance);
                StartMenu_Component.Init(GameInstance);
                Controls_Component.Init(GameInstance);
                HighScores_Component.Init(GameInstance);
                Loading_Component.Init(GameInstance);
                PauseMenu_Component.Init(GameInstance);
                DeathMenu_Component.Init(GameInstance);
                ConfirmQuit_Component.Init(GameInstance);
                LevelStartScreen_Component.Init(GameInstance);
                ExitMenu_Component.Init(GameInstance);
                SurvivalLevelSelectionMenu_Component.Init(GameInstance);
                DemoLevelSelectScreen_Component.Init(GameInstance);
                BuyMe_Component.Init(GameInstance);
                Tips_Component.Init(GameInstance);
                HelpAndOptionsMenu_Component.Init(GameInstance);
                BonusScreen_Component.Init(GameInstance);
                SilentMassage_Component.Init(GameInstance);

                LevelRunning.Init(GameInstance);

                #endregion

                #region Start Zombie Roar

                // The intro becomes current and is given the loading component. Its finish takes
                // the Intro case in Animate.
                CurrentComponent = Intro_Component;
                Intro_Component.Begin(Initialization, Loading_Component);

                // Animate checks this sound's IsPlaying on every frame and does no other work
                // until it has stopped.
                ZombieRoar.Play(false, true);

                #endregion
            }
        }

        #region Character Init

        void CharacterStatsReset(int PlayerIndex)
        {
            // The one-argument form resets a player to the starting life count held on
            // MainLoopComponent.
            CharacterStatsReset(PlayerIndex, MainLoopComponent.PlayerInitialLives);
        }

        /// <summary>
        /// Sets the given life count, clears the score and sets RageCount to 0. It is called after
        /// scores have been submitted, because it wipes what SurvivalHighScoreCheck reads.
        /// </summary>
        void CharacterStatsReset(int PlayerIndex, int livesCount)
        {
            MainLoopComponent.PlayerLives[PlayerIndex] = livesCount;
            MainLoopComponent.Running_Players[PlayerIndex].ResetScore();
            MainLoopComponent.Running_Players[PlayerIndex].RageCount = 0;
        }

        /// <summary>
        /// Stops whatever music GCUtilities is playing, then resets and replays the menu theme. It
        /// runs on returns to the start menu from a level, from the message screen and from level
        /// selection.
        /// </summary>
        void SwitchToMainMusic()
        {
            GCUtilities.StopMusic(GameInstance);
            MainMusic.Reset();
            MainMusic.Play(true);
        }

        #endregion

        ///<summary>
        ///Allows the game logic to run.
        ///</summary>
        public void Animate(float SecondsElapsed, bool DemoVersion)
        {
            #region Play Zombie Roar

            // The first frame after the roar stops marks it done and starts the menu theme, so
            // that theme begins exactly once from here.
            if (!InitialRoarDone)
            {
                if (ZombieRoar.IsPlaying)
                {
                    return;
                }
                else
                {
                    InitialRoarDone = true;
                    MainMusic.Play(true);
                }
            }

            #endregion

            #region Death Free Logic

            // The timer is frozen while any bonus mode is active, which keeps deaths free for the
            // whole bonus.
            if
            (
                (DeathFreeTimer > 0)
                &&
                (BonusMode.Current == BonusModes.None)
            )
            {
                DeathFreeTimer -= SecondsElapsed;
            }

            #endregion

            // PlayerDeathCheck runs before controllers and the component update. If it swaps in
            // the death menu or high-score screen, that new component already gets this frame's
            // input and Animate.
            NoPlayerCheck();
            FlashAnimate(SecondsElapsed);

            MainLoopComponent.DemoVersion = DemoVersion;
            PlayerDeathCheck(SecondsElapsed);

            #region Controllers

            // All four controller slots are animated every frame, whether or not a controller is
            // mapped to a player.
            for (int i = 0; i < 4; i++)
            {
                CurrentComponent.AnimateController(i, SecondsElapsed, AnalogueStick[i]);
            }

            #endregion

            CurrentComponent.Animate(SecondsElapsed);

            #region Check and act on component

            // A finished component is handled under RenderLock so Render never draws it mid-swap.
            // The usual order is End on the old component, assign CurrentComponent, then Begin on
            // the new one.
            if (CurrentComponent.Finished)
            {
                lock (RenderLock)
                {
                    // The state comes from the component that just finished, so it names the
                    // screen being left, not the one to open.
                    MainLoopStates MainLoopState = CurrentComponent.MainLoopState;

                    switch (MainLoopState)
                    {                       
                        // The intro runs once. It is ended and dropped, death callbacks are
                        // connected to both players, their lives and scores are reset, and the
                        // start menu begins.
                        case MainLoopStates.Intro:

                            Intro_Component.End();
                            Intro_Component = null;

                            // From here on, every character death goes through OnPlayer1Dead or
                            // OnPlayer2Dead, which decide about grace periods, bonus scoring and
                            // lives.
                            MainLoopComponent.Running_Players[0].OnDeadCallback = OnPlayer1Dead;
                            MainLoopComponent.Running_Players[1].OnDeadCallback = OnPlayer2Dead;

                            CurrentComponent = StartMenu_Component;

                            CharacterStatsReset(0);
                            CharacterStatsReset(1);

                            StartMenu_Component.Begin();

                            break;

                        case MainLoopStates.StartMenu:
                            // begin next

                            StartMenu_Component.End();

                            switch (StartMenu_Component.Result)
                            {
                                // The menu theme stops before level selection. Demo builds get the
                                // demo selector, and full builds get the survival selector with
                                // the saved high scores.
                                case StartMenu_Component.Results.Play:

                                    #region Play Level

                                    MainMusic.Stop();

                                    if (MainLoopComponent.DemoVersion)
                                    {
                                        CurrentComponent = DemoLevelSelectScreen_Component;
                                        DemoLevelSelectScreen_Component.Begin();
                                    }
                                    else
                                    {
                                        CurrentComponent = SurvivalLevelSelectionMenu_Component;

                                        SurvivalLevelSelectionMenu_Component.Begin(
                                            Initialization,
                                            -1, 
                                            Initialization.GameSave.SurvivalHighScores);
                                    }

                                    break;

                                #endregion

                                // The theme is stopped here, and the Massage case restarts it when
                                // the message screen finishes.
                                case StartMenu_Component.Results.Massage:

                                    MainMusic.Stop();
                                    CurrentComponent = SilentMassage_Component;
                                    SilentMassage_Component.Begin();

                                    break;

                                // The exit menu asks for confirmation, and the theme keeps playing
                                // while it is shown.
                                case StartMenu_Component.Results.Exit:

                                    #region Exit Game

                                    CurrentComponent = ExitMenu_Component;
                                    ExitMenu_Component.Begin();

                                    #endregion

                                    break;

                                case StartMenu_Component.Results.Help:

                                    #region Help

                                    CurrentComponent = HelpAndOptionsMenu_Component;
                                    HelpAndOptionsMenu_Component.Begin();

                                    #endregion

                                    break;

                                // LastComponent is the start menu, so the HighScores case returns
                                // there. The table opens with level -1.
                                case StartMenu_Component.Results.HighScores:

                                    #region High Scores

                                    LastComponent = StartMenu_Component;

                                    CurrentComponent = HighScores_Component;

                                    HighScores_Component.Begin(
                                        Initialization.GameSave.SurvivalHighScores,
                                        -1);

                                    #endregion

                                    break;

                                // The start menu is begun again before the purchase request goes
                                // out, so it stays current during and after the purchase.
                                case StartMenu_Component.Results.Purchase:

                                    #region Purchase

                                    StartMenu_Component.Begin();
                                    Initialization.PurchaseRequest(StartMenu_Component.PurchaseRequester);

                                    #endregion

                                    break;

                                // Any result not handled above throws, so new menu results must
                                // get a case here.
                                default:

                                    throw new Exception("Main Loop Logic Error d9879y98 " + StartMenu_Component.Result.ToString());
                            }

                            break;

                        #region Controls

                        // Controls, like the screens below that return to LastComponent, calls
                        // Begin again on the screen it came from rather than continuing it.
                        case MainLoopStates.Controls:

                            CurrentComponent.End();

                            CurrentComponent = LastComponent;
                            CurrentComponent.Begin();

                            break;

                        #endregion

                            #region Bonus

                        // LastComponent is the level that UpdateBonus paused. AnimateBonus skips
                        // frames while the bonus screen is current, so the 15 seconds start
                        // counting only once the level is current again.
                        case MainLoopStates.BonusScreen:

                            CurrentComponent.End();

                            CurrentComponent = LastComponent;
                            CurrentComponent.Begin();

                            break;

                        #endregion

                        #region WaveStart Screen

                        case MainLoopStates.WaveStartScreen:

                            CurrentComponent.End();

                            CurrentComponent = LastComponent;
                            CurrentComponent.Begin();

                            break;

                        #endregion

                        #region Massage

                        // The message screen always leads back to the start menu. The theme that
                        // Massage stopped is started again.
                        case MainLoopStates.Massage:

                            CurrentComponent.End();

                            CurrentComponent = StartMenu_Component;
                            StartMenu_Component.Begin();
                            SwitchToMainMusic();

                            break;

                        #endregion

                        #region High Scores

                        // LastComponent here can be the start menu, the pause menu or the death
                        // menu, depending on which path opened the table.
                        case MainLoopStates.HighScores:

                            CurrentComponent.End();

                            CurrentComponent = LastComponent;
                            CurrentComponent.Begin();

                            break;

                        #endregion

                        #region Tips

                        case MainLoopStates.Tips:

                            CurrentComponent.End();

                            CurrentComponent = LastComponent;
                            CurrentComponent.Begin();

                            break;

                        #endregion

                        #region Level Selection

                        case MainLoopStates.SurvivalLevelSelectionMenu:

                            CurrentComponent.End();

                            switch (SurvivalLevelSelectionMenu_Component.Result)
                            {
                                case SurvivalLevelSelectionMenu_Component.Results.LevelChosen:

                                    #region To Level

                                    MainMusic.Stop();
                                    
                                    CurrentComponent = Loading_Component;

                                    // Choosing the same level again resets the loaded scene and
                                    // starts the loader with no index. A different level is stored
                                    // and handed to the loader. CurrentLevelIndex starts at -1, so
                                    // the first real choice takes the loading path.
                                    if (CurrentLevelIndex == SurvivalLevelSelectionMenu_Component.ChosenLevel)
                                    {
                                        GCUtilities.ResetScene(this.GameInstance, false);
                                        Loading_Component.Begin();
                                    }
                                    else
                                    {
                                        CurrentLevelIndex
                                            = SurvivalLevelSelectionMenu_Component.ChosenLevel;
                                        CurrentLevel = LevelRunning;

                                        Loading_Component.Begin(CurrentLevelIndex);
                                    }

                                    // Both players' lives and scores are reset whichever loading
                                    // path was taken.
                                    CharacterStatsReset(0);
                                    CharacterStatsReset(1);

                                    break;

                                #endregion

                                // Going back also resets stats, so scores from an abandoned level
                                // do not carry into the next choice.
                                case SurvivalLevelSelectionMenu_Component.Results.Back:

                                    #region Main Menu

                                    CharacterStatsReset(0);
                                    CharacterStatsReset(1);

                                    CurrentComponent = StartMenu_Component;

                                    CurrentComponent.Begin();
                                    SwitchToMainMusic();

                                    #endregion

                                    break;

                                default:

                                    throw new Exception("Unknown Level Selection Result : " + SurvivalLevelSelectionMenu_Component.Result);
                            }

                            break;

                        #endregion

                        // Demo selection follows the survival flow, but it also offers Purchase,
                        // which returns to the start menu and passes along the index the screen
                        // chose.
                        case MainLoopStates.DemoLevelSelectScreen:

                            CurrentComponent.End();

                            #region Level Selection

                            switch (DemoLevelSelectScreen_Component.Result)
                            {
                                case DemoLevelSelectScreen_Component.Results.LevelChosen:

                                    #region To Level

                                    MainMusic.Stop();

                                    CurrentComponent = Loading_Component;

                                    if (CurrentLevelIndex == DemoLevelSelectScreen_Component.ChosenLevel)
                                    {
                                        GCUtilities.ResetScene(this.GameInstance, false);
                                        Loading_Component.Begin();
                                    }
                                    else
                                    {
                                        CurrentLevelIndex = DemoLevelSelectScreen_Component.ChosenLevel;
                                        CurrentLevel = LevelRunning;

                                        Loading_Component.Begin(CurrentLevelIndex);
                                    }

                                    CharacterStatsReset(0);
                                    CharacterStatsReset(1);

                                    break;

                                #endregion

                                case DemoLevelSelectScreen_Component.Results.Back:

                                    #region Main Menu

                                    CharacterStatsReset(0);
                                    CharacterStatsReset(1);

                                    CurrentComponent = StartMenu_Component;

                                    CurrentComponent.Begin();

                                    #endregion

                                    break;

                                case DemoLevelSelectScreen_Component.Results.Purchase:

                                    #region Purchase

                                    CurrentComponent = StartMenu_Component;
                                    CurrentComponent.Begin();

                                    Initialization.PurchaseRequest(DemoLevelSelectScreen_Component.PurchaseIndex);

                                    #endregion

                                    break;

                                default:

                                    throw new Exception("Unknown Level Selection Result : " + DemoLevelSelectScreen_Component.Result);
                            }

                            break;

                        #endregion

                        // The loader has just built or reset the scene, so InitializeLevel is told
                        // not to reset it again. It resets the players directly instead.
                        case MainLoopStates.Loading:

                            CurrentComponent.End();

                            InitializeLevel(false);

                            CurrentComponent = LevelStartScreen_Component;
                            LevelStartScreen_Component.Begin(CurrentLevelIndex);

                            break;

                        // The level component becomes current from this point. PlayerDeathCheck,
                        // FlashAnimate and AnimateBonus act only while a LevelRunningBase is
                        // current.
                        case MainLoopStates.LevelStartScreen:

                            CurrentComponent.End();

                            CurrentComponent = CurrentLevel;

                            CurrentLevel.Begin();

                            break;

                        // A level that finishes by itself is expected only when paused. Any other
                        // Result throws.
                        case MainLoopStates.RunningGame:

                            CurrentComponent.End();

                            LevelRunningBase.Results result = CurrentLevel.Result;

                            switch (result)
                            {
                                case LevelRunningBase.Results.Paused:

                                    #region Pause Menu

                                    CurrentComponent = PauseMenu_Component;
                                    // The pause menu is told which controller paused, so a Quit
                                    // from it can remove that controller's player.
                                    PauseMenu_Component.Begin(CurrentLevel.PausingController);

                                    #endregion

                                    break;

                                default:

                                    throw new Exception("Main loop logic error d8u98");
                            }

                            break;

                        case MainLoopStates.PauseMenu:

                            CurrentComponent.End();

                            switch (PauseMenu_Component.Result)
                            {
                                case PauseMenu_Component.Results.Resume:

                                    #region Continue Level

                                    CurrentComponent = CurrentLevel;
                                    CurrentComponent.Begin();

                                    #endregion

                                    break;

                                // Quit opens a confirmation for the controller that asked. The
                                // ConfirmQuit case later unmaps only that controller's player.
                                case PauseMenu_Component.Results.Quit:

                                    #region Confirmation

                                    CurrentComponent = ConfirmQuit_Component;
                                    ConfirmQuit_Component.Begin(PauseMenu_Component.QuitControllerIndex);

                                    #endregion

                                    break;

                                case PauseMenu_Component.Results.Help:

                                    #region View Controls

                                    LastComponent = PauseMenu_Component;

                                    CurrentComponent = Controls_Component;
                                    CurrentComponent.Begin();

                                    #endregion

                                    break;

                                #region Tips

                                case PauseMenu_Component.Results.Tips:

                                    #region View Tips

                                    LastComponent = PauseMenu_Component;

                                    CurrentComponent = Tips_Component;
                                    CurrentComponent.Begin();

                                    #endregion

                                    break;

                                #endregion

                                // The current scores are submitted for this level first. If no
                                // player qualifies, the table opens at -1 instead of the level.
                                // Example: level index 2 with no qualifying score shows table -1.
                                case PauseMenu_Component.Results.HighScores:

                                    #region High Scores

                                    LastComponent = PauseMenu_Component;

                                    CurrentComponent = HighScores_Component;

                                    int hsLevel = -1;

                                    hsLevel = (int)CurrentLevelIndex;

                                    // SurvivalHighScoreCheck also saves the game when it accepts a
                                    // score, so opening this table can write the save.
                                    if (!SurvivalHighScoreCheck(hsLevel))
                                    {
                                        hsLevel = -1;
                                    }

                                    HighScores_Component.Begin(
                                        Initialization.GameSave.SurvivalHighScores,
                                        hsLevel);

                                    #endregion

                                    break;

                                default:

                                    throw new Exception("Main loop logic error sdgfw34");
                            }

                            break;

                            #region Help And Options Screen

                        // Resume from help and options goes back to the start menu. Help and Tips
                        // record this screen as LastComponent so they return here.
                        case MainLoopStates.HelpAndOptions:

                            CurrentComponent.End();

                            switch (HelpAndOptionsMenu_Component.Result)
                            {
                                case HelpAndOptionsMenu_Component.Results.Resume:

                                    CurrentComponent = StartMenu_Component;

                                    CurrentComponent.Begin();

                                    break;

                                case HelpAndOptionsMenu_Component.Results.Help:

                                    #region View Controls

                                    LastComponent = HelpAndOptionsMenu_Component;

                                    CurrentComponent = Controls_Component;
                                    CurrentComponent.Begin();

                                    #endregion

                                    break;

                                case HelpAndOptionsMenu_Component.Results.Tips:

                                    #region View Tips

                                    LastComponent = HelpAndOptionsMenu_Component;

                                    CurrentComponent = Tips_Component;
                                    CurrentComponent.Begin();

                                    #endregion

                                    break;

                                default:

                                    throw new Exception("Main loop logic error sdgfw34");
                            }

                            break;

                            #endregion

                        // Both results choose the next component here, and the shared Begin after
                        // the inner switch starts it.
                        case MainLoopStates.DeathMenu:

                            CurrentComponent.End();

                            switch (DeathMenu_Component.Result)
                            {
                                case DeathMenu_Component.Results.Restart:

                                    #region Restart Level Reset Stats

                                    InitializeLevel(true);

                                    // The restart has already reset the scene through
                                    // InitializeLevel(true). Stats are reset only once a level
                                    // index has been set, that is, not while it is still at -1.
                                    if (CurrentLevelIndex >= 0)
                                    {
                                        CharacterStatsReset(0);
                                        CharacterStatsReset(1);
                                    }                                    

                                    CurrentComponent = CurrentLevel;

                                    #endregion

                                    break;

                                case DeathMenu_Component.Results.Quit:

                                    CurrentComponent = StartMenu_Component;

                                    SwitchToMainMusic();

                                    break;

                                default:

                                    throw new Exception("Main loop logic error szdfw4e");
                            }

                            // Begin runs on either the restarted level or the start menu.
                            CurrentComponent.Begin();

                            break;

                        // Level music stops. Demo builds show the buy screen with the menu theme,
                        // and full builds show this level's high-score table. Both return to the
                        // start menu.
                        case MainLoopStates.LevelCompleted:

                            CurrentComponent.End();

                            GCUtilities.StopMusic(GameInstance);

                            if (DemoVersion)
                            {
                                #region Buy Me!

                                CurrentComponent = BuyMe_Component;
                                CurrentComponent.Begin();

                                // LastComponent is read only when BuyMe finishes, so assigning it
                                // after Begin makes no difference.
                                LastComponent = StartMenu_Component;

                                MainMusic.Play(true);

                                #endregion
                            }
                            else
                            {
                                #region High Scores

                                CurrentComponent = HighScores_Component;

                                LastComponent = StartMenu_Component;

                                HighScores_Component.Begin(
                                    Initialization.GameSave.SurvivalHighScores,
                                    (int)CurrentLevelIndex);

                                #endregion
                            }

                            break;

                        // Returns to the start menu and asks the host to exit in the same step.
                        case MainLoopStates.BuyMe:

                            #region Buy Me

                            CurrentComponent = LastComponent;
                            CurrentComponent.Begin();

                            ExitRequest = true;

                            #endregion

                            break;

                        // Begin for the chosen component runs once, after the inner switch.
                        case MainLoopStates.ConfirmQuit:

                            #region Confirm Quit

                            CurrentComponent.End();

                            switch (ConfirmQuit_Component.Result)
                            {
                                case ConfirmQuit_Component.Results.Resume:

                                    CurrentComponent = PauseMenu_Component;

                                    break;

                                case ConfirmQuit_Component.Results.Quit:

                                    #region Remove Request Character

                                    // Looks up the player of the controller that asked to quit. A
                                    // negative value means that controller drives no player, and
                                    // nothing is removed.
                                    int playerIndex = MainLoopComponent.ControllerPlayerMap[PauseMenu_Component.QuitControllerIndex];

                                    if (playerIndex >= 0)
                                    {
                                        MainLoopComponent.Running_Players[playerIndex].Enabled = false;
                                        MainLoopComponent.ControllerPlayerMap[PauseMenu_Component.QuitControllerIndex] = -1;
                                    }

                                    #endregion

                                    // If either player is still active, play goes back to the
                                    // pause menu. Otherwise the run is dropped: stats are reset
                                    // and the start menu and theme return.
                                    if ((MainLoopComponent.PlayerIsActive(0))
                                        ||
                                        (MainLoopComponent.PlayerIsActive(1)))
                                    {
                                        CurrentComponent = PauseMenu_Component;
                                    }
                                    else
                                    {
                                        #region Release Level

                                        CurrentComponent = StartMenu_Component;

                                        CharacterStatsReset(0);
                                        CharacterStatsReset(1);

                                        SwitchToMainMusic();

                                        #endregion
                                    }

                                    break;

                                default:

                                    throw new Exception("Main loop logic error xdfgsd");
                            }

                            CurrentComponent.Begin();

                            #endregion

                            break;

                        // Only ends the cut scene; CurrentComponent is not replaced here.
                        case MainLoopStates.RunningCutScene:

                            CurrentComponent.End();

                            break;

                        // Yes only raises ExitRequest and leaves the exit menu current. No ends it
                        // and restarts the start menu. Other results change nothing.
                        case MainLoopStates.ExitMenu:

                            switch (ExitMenu_Component.Result)
                            {
                                case ExitMenu_Component.Results.Yes:

                                    ExitRequest = true;

                                    break;

                                case ExitMenu_Component.Results.No:

                                    #region Start Menu

                                    ExitMenu_Component.End();

                                    CurrentComponent = StartMenu_Component;
                                    StartMenu_Component.Begin();

                                    #endregion

                                    break;
                            }

                            break;

                        #region JS-Disconnect

                        // Returns to the component recorded when the disconnect screen was opened.
                        case MainLoopStates.JSDisconect:

                            #region Resume Stuff

                            CurrentComponent.End();

                            CurrentComponent = LastComponent;
                            CurrentComponent.Begin();

#endregion

                            break;

                            #endregion

                        default:

                            throw new Exception("Main Loop State Exception : " + CurrentComponent.MainLoopState);
                    }
                }
            }

            #endregion

            else if (CurrentComponent is LevelRunningBase)
            {
                // Bonus and wave timers advance only on frames where the current level component
                // did not finish.
                AnimateBonus(SecondsElapsed);
            }
        }

        void NoPlayerCheck()
        {
        }

        /// <summary>
        /// Offers each player that has a mapped controller to the saved survival table for this
        /// level. It saves once if any score was accepted and returns whether one was.
        /// </summary>
        bool SurvivalHighScoreCheck(int SurvivalLevel)
        {
            bool IsHighScores = false;

            for (int i = 0; i < MainLoopComponent.Running_Players.Length; i++)
            {
                // A negative controller index means the player has no controller. That player is
                // not submitted, even if they scored.
                int ControllerIndex = MainLoopComponent.GetControllerIndex(i);

                if (ControllerIndex >= 0)
                {
                    string playerName = Initialization.GetPlayerName(ControllerIndex);

                    if (playerName == null)
                    {
                        // Fallback name when the profile gives none. Example: i = 1 gives "Player
                        // 2".
                        playerName = "Player " + (i + 1).ToString();
                    }

                    // The call sits to the left of ||, so it runs for every player even after an
                    // earlier one qualified. With the operands swapped, short-circuiting would
                    // skip later players.
                    IsHighScores = Initialization.GameSave.SurvivalHighScoreCheck(
                        playerName, 
                        MainLoopComponent.Running_Players[i].BaseScore, 
                        SurvivalLevel)
                        || IsHighScores;
                }
            }

            if(IsHighScores)
            {
                 Initialization.GameSave.Save();
                 return true;
             }

            return false;
        }

        /// <summary>
        /// Stays true once any player has qualified during the current level. It is cleared only by
        /// InitializeLevel, so a single-player qualification still sends the final all-dead path to
        /// the high-score table.
        /// </summary>
        bool IsHighScore = false;

        /// <summary>
        /// Prepares a level for a fresh run. It switches to the intro track, resets waves and
        /// bonus, resets or repositions both players, places the camera, refreshes the scene and
        /// finally calls FreshStart on the level.
        /// </summary>
        void InitializeLevel(bool ResetScene)
        {
            #region Stop old music

            if (MainMusic_Current != null)
            {
                MainMusic_Current.Stop();
            }

            #endregion

            #region Start Level Music

            MainMusic_Current = MainMusic_Intro;
            MainMusic_Current.Reset();
            
            // When music is muted the track is reset but not played. AnimateBonus then sees it as
            // not playing and moves on to a loop, which is also muted.
            if (!GameObjectCollections.Level.LevelMusic.GlobalMusicMute)
            {
                MainMusic_Current.Play(false, true);
            }

            #endregion

            IsHighScore = false;

            RestBonusMode();

            // Restart passes true and resets the whole scene. After loading, the scene is fresh,
            // so only the two players are reset.
            if (ResetScene)
            {
                GCUtilities.ResetScene(GameInstance, false);
            }
            else
            {
                MainLoopComponent.Running_Players[0].Reset();
                MainLoopComponent.Running_Players[1].Reset();
            }

            // Setting every respawn flag to true here overrides what RestBonusMode just set, so
            // both players can respawn at the start of a level.
            for (int i = 0; i < MainLoopComponent.Running_Players.Length; i++)
            {
                MainLoopComponent.PlayerCanRespawn[i] = true;

                if (!MainLoopComponent.PlayerIsActive(i))
                {
                    MainLoopComponent.Running_Players[i].Enabled = false;
                }
                else
                {
                    MainLoopComponent.Running_Players[i].SetPosition(MainLoopComponent.CharacterStartPosition);
                    MainLoopComponent.Running_Players[i].TopLevel = true;
                    MainLoopComponent.Running_Players[i].Enabled = true;
                }
            }

            // Both players are placed again whether or not they are active, with player 2 one unit
            // along Z from player 1. Example: a start at (10, 0, 5) puts player 2 at (10, 0, 6).
            MainLoopComponent.Running_Players[0].SetPosition(MainLoopComponent.CharacterStartPosition);
            tempV.SetValue(0, 0, 1);
            tempV.SetAs_Add(MainLoopComponent.CharacterStartPosition, tempV);
            MainLoopComponent.Running_Players[1].SetPosition(tempV);

            #region Init Behaviors

            for (int i = 0; i < MainLoopComponent.Running_Players.Length; i++)
            {
                MainLoopComponent.Running_Players[i].Animate(0);
                MainLoopComponent.Running_Players[i].Animate(0);

                MainLoopComponent.Running_Players[i].SetRenderWorld();
            }

            #endregion

            GCUtilities.PrepSceneForRun(GameInstance, MainLoopComponent.Running_Players, Guid.Empty, false);

            #region Configure Camera

            // The camera is set to automatic motion and given two points at once, so the first
            // frame does not ease in from its old placement.
            GameInstance.Scene.CameraContainer.SetMotionType(GameObjects.Camera.CameraContainer.CameraInfoMotionTypes.AutomaticMotion);

            // Example: a start at (0, 0, 0) gives (20, 2, 0) as the first point and (0, 4, 0) as
            // the second.
            tempV.SetValue(20, 2, 0);
            tempV.SetAs_Add(MainLoopComponent.CharacterStartPosition, tempV);

            tempV2.SetValue(0, 4, 0);
            tempV2.SetAs_Add(MainLoopComponent.CharacterStartPosition, tempV2);

            GameInstance.Scene.CameraContainer.SetInstantInfo(tempV, tempV2);
            GameInstance.Scene.CameraContainer.Animate(0);
            GameInstance.Scene.RefreshDrawables();

            #endregion

            #region Refresh Level

            GameInstance.Scene.Animate(0);
            GameInstance.Scene.RefreshDrawables();

            #endregion

            // FreshStart runs last, after players, scene and camera are in place.
            CurrentLevel.FreshStart();
        }

        ///<summary>
        ///This is called when the game should draw itself.
        ///</summary>        
        public void Render(float SecondsElapsed)
        {
            // A lost device skips the whole frame, including PreRender and EndRender, so the two
            // are never called unpaired.
            if (GameInstance.RenderController.DeviceIsLost)
            {
                return;
            }

            GameInstance.RenderController.PreRender();

            #region Initial Render

            // a blank frame too while Animate switches components under RenderLock: the textures that a Begin loads are
            // made on this (the window's) thread after the frame on MonoGame DesktopGL, so waiting here would never end
            if (!InitialRoarDone || !System.Threading.Monitor.TryEnter(RenderLock))
            {
                // The blank path only begins the depth and alpha passes. EndRender below closes
                // the frame in both paths.
                GameInstance.RenderController.BeginRender_0_LinearDepth(BlackColor);
                GameInstance.RenderController.BeginRender_3_AlphaBlend();
            }
            else
            {
                // The lock is released in finally, so an exception in a component's Render cannot
                // leave Animate blocked.
                try
                {
                    CurrentComponent.Render(SecondsElapsed);
                }
                finally
                {
                    System.Threading.Monitor.Exit(RenderLock);
                }
            }

            #endregion

            GameInstance.RenderController.EndRender();
        }

        public void PreReleaseEvents()
        {
            // Only the running game forwards pre-release events to the scene. Every other state
            // ignores them.
            MainLoopStates MainLoopState = CurrentComponent.MainLoopState;

            switch (MainLoopState)
            {                              
                case MainLoopStates.RunningGame:

                    GameInstance.Scene.PreReleaseEvents();
                    
                    break;

                default:

                    break;
            }
        }

        public void ButtonUp(int ControllerIndex, MadButtons Button)
        {
            CurrentComponent.ButtonUp(ControllerIndex, Button);
        }

        public void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            CurrentComponent.ButtonDown(ControllerIndex, Button);
        }

        /// <summary>
        /// ControllerIndex must be 0 to 3 to match the four slots, and the slot's own object is
        /// updated rather than replaced.
        /// </summary>
        public void UpdateAnalogueStick(int ControllerIndex, Vector2Class AnalogueStick)
        {
            this.AnalogueStick[ControllerIndex].SetValue(AnalogueStick);
        }

        public void OnCollisionBegin(MadPhysicsDefinitions.Bodies.PhysicsBody Body1, MadPhysicsDefinitions.Bodies.PhysicsBody Body2, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
        {
            CurrentComponent.OnCollisionBegin(Body1, Body2, Info);
        }

        #region Controller Connect/Disconnect Events

        public void OnJSDiconnect()
        {
        }

        #endregion

        #region Player Death Logic

        /// <summary>
        /// Runs only while a level is current. Each frame it checks death timers and extra lives,
        /// then whether any player can still play, then whether the run has ended.
        /// </summary>
        void PlayerDeathCheck(float SecondsElapsed)
        {
            if (!(CurrentComponent is LevelRunningBase))
            {
                return;
            }

            #region Sub Checks

            // Death timers are checked before extra lives, so a player disabled this frame cannot
            // gain a life in the same frame.
            SubPlayerDeathCheck(0, SecondsElapsed);
            SubPlayerDeathCheck(1, SecondsElapsed);

            ExtraLifeCheck(0);
            ExtraLifeCheck(1);

            #endregion

            // Check if dead

            bool dead = true;

            // The run counts as finally lost when no active player has zero or more lives.
            // Example: lives of -1 and 2 keep dead false. Lives of -1 and -1 make it true.
            for (int i = 0; i < MainLoopComponent.Running_Players.Length; i++)
            {
                if ((MainLoopComponent.PlayerIsActive(i)) && (MainLoopComponent.PlayerLives[i] >= 0))
                {
                    dead = false;
                }
            }

            // Shared as a static so the camera sectors can react to the final death.
            GameObjectCollections.Level.CameraSector.FinalDeathActive = dead;

            #region All dead

            // The run ends once both players are disabled, whether by the death timer, quitting,
            // signing out or deactivation.
            if (!MainLoopComponent.Running_Players[0].Enabled && !MainLoopComponent.Running_Players[1].Enabled)
            {
                lock (RenderLock)
                {
                    GCUtilities.StopMusic(GameInstance);

                    CurrentComponent.End();

                    MainLoopComponent.PlayerLives[0] = 0;
                    MainLoopComponent.PlayerLives[1] = 0;

                    int highScoreCheckIndex = -1;

                    highScoreCheckIndex = (int)CurrentLevelIndex;

                    IsHighScore = SurvivalHighScoreCheck(highScoreCheckIndex) || IsHighScore;

                    // A qualification recorded earlier in this level also counts. LastComponent is
                    // the death menu, so it shows after the high-score table.
                    if (IsHighScore)
                    {
                        LastComponent = DeathMenu_Component;

                        CurrentComponent = HighScores_Component;

                        HighScores_Component.Begin(
                            Initialization.GameSave.SurvivalHighScores,
                            highScoreCheckIndex);
                    }
                    else
                    {
                        CurrentComponent = DeathMenu_Component;
                        CurrentComponent.Begin();
                    }

                    // Stats are reset only after SurvivalHighScoreCheck has read the scores.
                    CharacterStatsReset(0);
                    CharacterStatsReset(1);
                }
            }

            #endregion
        }

        /// <summary>
        /// Counts down the death timer of an active player who is out of lives but still enabled.
        /// When it expires, the player is disabled, their score is submitted and every controller
        /// mapped to them is unmapped.
        /// </summary>
        void SubPlayerDeathCheck(int PlayerIndex, float SecondsElapsed)
        {
            if (MainLoopComponent.PlayerIsActive(PlayerIndex))
            {
                if ((MainLoopComponent.PlayerLives[PlayerIndex] < 0) && MainLoopComponent.Running_Players[PlayerIndex].Enabled)
                {
                    PlayerDeathTimer[PlayerIndex] -= SecondsElapsed;

                    // Example: OnPlayerDead sets 3 seconds. After frames totalling just over 3
                    // seconds the value goes negative and the player is removed.
                    if ((PlayerDeathTimer[PlayerIndex] < 0))
                    {
                        MainLoopComponent.Running_Players[PlayerIndex].Enabled = false;

                        int highScoreCheckIndex = -1;

                        highScoreCheckIndex = (int)CurrentLevelIndex;

                        IsHighScore = SurvivalHighScoreCheck(highScoreCheckIndex) || IsHighScore;

                        #region Remove Controller-Player Mapping

                        // Any controller mapped to this player is cleared, so its input no longer
                        // drives the dead character.
                        for (int i = 0; i < MainLoopComponent.ControllerPlayerMap.Length; i++)
                        {
                            if (MainLoopComponent.ControllerPlayerMap[i] == PlayerIndex)
                            {
                                MainLoopComponent.ControllerPlayerMap[i] = -1;
                            }
                        }

                        #endregion
                    }
                }
            }
        }

        #region Extra Lives

        /// <summary>
        /// Only active, enabled players can earn a life. Each true result from the character's own
        /// ExtraLifeCheck adds one life and plays the sound.
        /// </summary>
        void ExtraLifeCheck(int PlayerIndex)
        {
            if (MainLoopComponent.PlayerIsActive(PlayerIndex) && (MainLoopComponent.Running_Players[PlayerIndex].Enabled) 
                && (MainLoopComponent.Running_Players[PlayerIndex].ExtraLifeCheck()))
            {
                MainLoopComponent.PlayerLives[PlayerIndex] += 1;
                ExtraLifeSound.Play(false);
            }
        }

        #endregion

        /// <summary>
        /// Adds score at a point above the character, using its position with Y raised to the top
        /// of its physics bounding box.
        /// </summary>
        void AddScore(int PlayerIndex, int Score)
        {
            tempV.SetValue(MainLoopComponent.Running_Players[PlayerIndex].CharacterNode.Position);

            tempV.Y = MainLoopComponent.Running_Players[PlayerIndex].CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMax.Y;

            MainLoopComponent.Running_Players[PlayerIndex].AddScore(Score, tempV);
        }

        // character dead callbacks

        bool OnPlayer1Dead()
        {
            // DestructionOverload turns a death into 100 points. An active grace period ignores
            // the death. Otherwise OnPlayerDead decides, and it alone can return false, when lives
            // run out.
            if (GameObjectCollections.BonusMode.Current == BonusModes.DestructionOverload)
            {
                AddScore(0, 100);
                return true;
            }
            else if (DeathFreeTimer > 0)
            {
                return true;
            }
            else
            {
                return OnPlayerDead(0);
            }
        }

        bool OnPlayer2Dead()
        {
            // The same rules as for player 1, applied to player index 1.
            if (GameObjectCollections.BonusMode.Current == BonusModes.DestructionOverload)
            {
                AddScore(1, 100);
                return true;
            }
            else if (DeathFreeTimer > 0)
            {
                return true;
            }
            else
            {
                return OnPlayerDead(1);
            }
        }

        /// <summary>
        /// Takes a life unless the player has GlobalInvincibility. Example: 2 lives drop to 1 and
        /// true is returned. 0 lives drop to -1, a 3-second death timer starts and false is
        /// returned.
        /// </summary>
        bool OnPlayerDead(int PlayerIndex)
        {
            if (!MainLoopComponent.Running_Players[PlayerIndex].GlobalInvincibility)
            {
                #region Update Lives
                
                MainLoopComponent.PlayerLives[PlayerIndex] -= 1;
                #endregion
            }

            // Zero lives left still counts as alive. Only a count below zero starts the death
            // timer.
            if (MainLoopComponent.PlayerLives[PlayerIndex] < 0)
            {
                PlayerDeathTimer[PlayerIndex] = 3;

                return false;
            }

            return true;
        }

        #endregion

        public void Initialized()
        {
            // Forwarded only while the intro is current. After the intro, Intro_Component is null
            // and the call does nothing.
            if (CurrentComponent == Intro_Component)
            {
                Intro_Component.Initialized();
            }
        }

        public void DebugSwitchControls()
        {
            LevelRunningBase.UseClassicControls = !LevelRunningBase.UseClassicControls;
        }

        public bool ToggleInvincibility()
        {
            // Each player's flag is flipped on its own. The return value is player 2's new state.
            MainLoopComponent.Running_Players[0].GlobalInvincibility = !MainLoopComponent.Running_Players[0].GlobalInvincibility;
            MainLoopComponent.Running_Players[1].GlobalInvincibility = !MainLoopComponent.Running_Players[1].GlobalInvincibility;

            return MainLoopComponent.Running_Players[1].GlobalInvincibility;
        }

        public void DebugLevelFinish()
        {
            // Marks the current level as finished if one is current. The level component then
            // reports it through its own Finished and state.
            if (CurrentComponent is LevelRunningBase)
            {
                ((LevelRunningBase)CurrentComponent).Result = LevelRunningBase.Results.Finished;
            }
        }

        #region Bonus Control

        private void AnimateBonus(float SecondElapsed)
        {
            #region If Dead Exit Early

            // If any active player is dying or is out of lives but still enabled, the whole bonus
            // update is skipped. Music rotation and the wave and bonus timers pause while a death
            // plays out.
            for (int i = 0; i < MainLoopComponent.Running_Players.Length; i++)
            {
                if (MainLoopComponent.PlayerIsActive(i))
                {
                    if (MainLoopComponent.Running_Players[i].IsPreDead)
                    {
                        return;
                    }
                    else if ((MainLoopComponent.PlayerLives[i] < 0) && MainLoopComponent.Running_Players[i].Enabled)
                    {
                        return;
                    }
                }        
            }

            #endregion

            #region Play New Sound

            // When the current track ends, a random loop replaces it. Example: with two loops,
            // Next(2) returns 0 or 1.
            if (!MainMusic_Current.IsPlaying)
            {
                MainMusic_Current = MainMusic_Loops[Random.Next(MainMusic_Loops.Length)];

                MainMusic_Current.Reset();

                if (!GameObjectCollections.Level.LevelMusic.GlobalMusicMute)
                {
                    MainMusic_Current.Play(false, true);
                }
            }

            #endregion

            #region Pasifiest Score

            // Passifist pays 100 points to each player per whole second. Example: frames of 0.4 s
            // bring the timer to 0.4, 0.8, then 1.2, which pays once and leaves 0.2.
            if (InBonus && (BonusMode.Current == BonusModes.Passifist))
            {
                PassifistTimer += SecondElapsed;

                if (PassifistTimer > 1)
                {
                    PassifistTimer -= 1;

                    AddScore(0, 100);
                    AddScore(1, 100);
                }
            }

            #endregion

            // The new value is stored only while it stays at zero or above. On expiry, UpdateBonus
            // or UpdateWave sets the next duration.
            float newTimer = MainLoopComponent.BonusTimer - SecondElapsed;

            if (newTimer < 0)
            {
                if (InBonus)
                {
                    SetBonusMode(BonusModes.None);
                }
                else
                {
                    UpdateBonusMode();
                }
            }
            else
            {
                // The warning plays once, on the frame where the whole-second part first drops to
                // 3. Example: 4.02 to 3.98 gives 4 and 3 and plays it. 3.98 to 3.94 does not.
                int prevSec = (int)MainLoopComponent.BonusTimer;
                int curSec = (int)newTimer;

                if ((curSec != prevSec) && (curSec == 3))
                {
                    BonusCountDownSound.Play(false);
                }

                MainLoopComponent.BonusTimer = newTimer;
            }
        }

        void SetBonusMode(BonusModes Mode)
        {
            lock (RenderLock)
            {
                // Every change of mode, into a bonus or back to None, starts a 2-second grace
                // period.
                DeathFreeTimer = 2;

                // Returning to waves passes both players to a GCUtilities mini-reset. Entering a
                // bonus only mini-resets the two characters.
                if (Mode == BonusModes.None)
                {
                    GCUtilities.MiniReset(GameInstance, MainLoopComponent.Running_Players);
                }
                else
                {
                    MainLoopComponent.Running_Players[0].MiniReset();
                    MainLoopComponent.Running_Players[1].MiniReset();
                }

                // The global mode is set before the characters are told, so anything reading
                // BonusMode.Current sees the new mode.
                BonusMode.Current = Mode;

                MainLoopComponent.Running_Players[0].SetUpdateBonusMode(Mode);
                MainLoopComponent.Running_Players[1].SetUpdateBonusMode(Mode);

                // A real mode shows the bonus screen and runs for 15 seconds. None moves to the
                // next wave for 30 seconds.
                if (Mode != BonusModes.None)
                {
                    UpdateBonus(Mode);
                }
                else
                {
                    UpdateWave();
                }
            }
        }

        void SwitchMainMusicToIntro()
        {            
            // Restarts the level music from the intro. AnimateBonus switches back to a random loop
            // when the intro ends.
            MainMusic_Current.Stop();

            MainMusic_Current = MainMusic_Intro;

            MainMusic_Current.Reset();

            if (!GameObjectCollections.Level.LevelMusic.GlobalMusicMute)
            {
                MainMusic_Current.Play(false, true);
            }
        }

        void RestBonusMode()
        {
            // Resets to the first wave with no bonus and 30 seconds until the first bonus. It runs
            // at each level start through InitializeLevel.
            SurvivalWaves.RawCurrentWaveIndex = 0;

            BonusMode.Current = BonusModes.None;

            MainLoopComponent.Running_Players[0].SetUpdateBonusMode(BonusModes.None);
            MainLoopComponent.Running_Players[1].SetUpdateBonusMode(BonusModes.None);

            InBonus = false;

            MainLoopComponent.BonusTimer = 30f;

            // Active players are marked unable to respawn, and inactive ones are marked able.
            // InitializeLevel then sets all of these to true.
            for (int i = 0; i < MainLoopComponent.Running_Players.Length; i++)
            {
                if (!MainLoopComponent.PlayerIsActive(i))
                {
                    MainLoopComponent.PlayerCanRespawn[i] = true;
                }
                else
                {
                    MainLoopComponent.PlayerCanRespawn[i] = false;
                }
            }
        }

        void UpdateBonus(BonusModes Mode)
        {
            // A bonus lasts 15 seconds. The level is recorded as LastComponent, so the BonusScreen
            // case goes back to it.
            InBonus = true;

            MainLoopComponent.BonusTimer = 15f;

            // The level is ended here and begun again when the bonus screen finishes.
            LastComponent = CurrentComponent;
            CurrentComponent.End();

            CurrentComponent = BonusScreen_Component;
            BonusScreen_Component.Begin(Mode);

            PassifistTimer = 0;

            SwitchMainMusicToIntro();
        }

        void UpdateWave()
        {
            // Only disabled players may respawn for the new wave. Enabled players are marked
            // unable to respawn.
            for (int i = 0; i < MainLoopComponent.Running_Players.Length; i++)
            {
                if (!MainLoopComponent.Running_Players[i].Enabled)
                {
                    MainLoopComponent.PlayerCanRespawn[i] = true;
                }
                else
                {
                    MainLoopComponent.PlayerCanRespawn[i] = false;
                }
            }

            // Moves to the next wave and gives 30 seconds before the next bonus.
            SurvivalWaves.RawCurrentWaveIndex++;

            InBonus = false;
            MainLoopComponent.BonusTimer = 30f;
        }

        #region Bonus Mode Selection

        /// <summary>
        /// Draws a random mode from the unused pool and removes it. If the current wave cannot
        /// support it, it draws again by recursion. Six modes have no condition, so at most 13
        /// draws are needed: the last six conditional modes, a refill, six conditional again, then
        /// one that is accepted.
        /// </summary>
        public void UpdateBonusMode()
        {
            if (!(CurrentComponent is LevelRunningBase)) 
            {
                return;
            }

            #region Get Next Bonus Mode

            // An empty pool is refilled with all twelve modes before drawing.
            if (UnusedBonuseModes.Count == 0)
            {
                UnusedBonuseModes.AddRange(AllBonusModes);
            }

            int bonusModeIndex = BonusRandom.Next(UnusedBonuseModes.Count);

            BonusModes bonusMode = UnusedBonuseModes[bonusModeIndex];

            // Removed before the checks, so a rejected mode is used up until the next refill.
            UnusedBonuseModes.RemoveAt(bonusModeIndex);

            switch (bonusMode)
            {
                case BonusModes.AttrackAndRun:
                case BonusModes.DoubbleShootingOverload:

                    // Modes that need turrets are rejected when the current wave allows no turret
                    // bursts.
                    if (SurvivalWaves.CurrentWave.Turret_MaxBurstCount <= 0)
                    {
                        UpdateBonusMode();
                        return;
                    }
                    break;

                default:
                    break;
            }

            switch (bonusMode)
            {
                case BonusModes.InfectionOnly:
                case BonusModes.AttrackAndRun:
                case BonusModes.FliessOnly:
                case BonusModes.TelekinesisOverload:
                case BonusModes.BoostOnly:

                    // Modes that need enemies are rejected when the current wave allows none at a
                    // time.
                    if (SurvivalWaves.CurrentWave.Enemy_MaxSimultaneousCount <= 0)
                    {
                        UpdateBonusMode();
                        return;
                    }
                    break;

                default:
                    break;
            }

            switch (bonusMode)
            {
                case BonusModes.InfectionOnly:

                    // InfectionOnly is not offered on this one level.
                    if (CurrentLevelIndex == Levels.sp_001_lvl_003)
                    {
                        UpdateBonusMode();
                        return;
                    }
                    break;

                default:
                    break;
            }

            #endregion

            SetBonusMode(bonusMode);
        }

        #endregion

        #endregion

        #region Controller Connect/Disconnects

        public void UpdateControllerConnection(int ControllerIndex, bool Connected)
        {
            // Connection changes are ignored while a bonus screen is showing.
            if (CurrentComponent is BonusScreen_Component)
            {
                return;
            }

            int PlayerIndex = MainLoopComponent.ControllerPlayerMap[ControllerIndex];

            #region Exit Conditions

            if (PlayerIndex < 0)
            {
                return;
            }

            if (!MainLoopComponent.PlayerIsActive(PlayerIndex))
            {
                return;
            }

            // Only a real change for a mapped, active player goes on, so repeated reports of the
            // same state do nothing.
            if (PlayerIsConnected[PlayerIndex] == Connected)
            {
                return;
            }

            #endregion

            PlayerIsConnected[PlayerIndex] = Connected;

            // A disconnect during a level pauses it for that controller and records the level as
            // LastComponent. A reconnect only updates the stored state.
            if (!Connected && CurrentComponent is LevelRunningBase)
            {
                LastComponent = CurrentComponent;

                CurrentComponent.End();

                CurrentComponent = this.PauseMenu_Component;
                this.PauseMenu_Component.Begin(ControllerIndex);
            }
        }

        #endregion

        public void UpdateLoggedOnState(int ControllerIndex, bool LoggedIn)
        {
            // The new login state is recorded for the controller before the player checks, so
            // unmapped controllers are tracked as well.
            if (ControllerIsLoggedIn[ControllerIndex] == LoggedIn)
            {
                return;
            }

            ControllerIsLoggedIn[ControllerIndex] = LoggedIn;

            int PlayerIndex = MainLoopComponent.ControllerPlayerMap[ControllerIndex];

            #region Exit Conditions

            if (PlayerIndex < 0)
            {
                return;
            }

            if (!MainLoopComponent.PlayerIsActive(PlayerIndex))
            {
                return;
            }

            #endregion

            // Signing out disables the player and unmaps that one controller. Signing in only
            // records the state.
            if (LoggedIn == false)
            {
                MainLoopComponent.Running_Players[PlayerIndex].Enabled = false;

                MainLoopComponent.ControllerPlayerMap[ControllerIndex] = -1;
            }
        }

        #region Character activation 

        public void DeactivateCharacter(int PlayerIndex)
        {
            if(PlayerIndex < 0)
            {
                return;
            }

            // The player is disabled and every controller mapped to it is cleared. A negative
            // index returns above without changes.
            MainLoopComponent.Running_Players[PlayerIndex].Enabled = false;

            for (int i = 0; i < MainLoopComponent.ControllerPlayerMap.Length; i++)
            {
                if (MainLoopComponent.ControllerPlayerMap[i] == PlayerIndex)
                {
                    MainLoopComponent.ControllerPlayerMap[i] = -1;
                }
            }
        }

        public void ActivateCharacter(int PlayerIndex)
        {
            PlayerJoinSound.Play(false);

            // The join sound always plays. During loading nothing else happens, because
            // InitializeLevel places active players once the load finishes. Otherwise, under the
            // lock, the player is placed, reset, given EnableShield(3) and given fresh lives and
            // score.
            if (CurrentComponent != Loading_Component)
            {
                lock (RenderLock)
                {
                    MainLoopComponent.Running_Players[PlayerIndex].SetPosition(MainLoopComponent.CharacterStartPosition);
                    MainLoopComponent.Running_Players[PlayerIndex].TopLevel = true;
                    MainLoopComponent.Running_Players[PlayerIndex].Enabled = true;
                    MainLoopComponent.Running_Players[PlayerIndex].Reset();
                    MainLoopComponent.Running_Players[PlayerIndex].EnableShield(3);
                    CharacterStatsReset(PlayerIndex);
                }
            }
        }

        public bool AllowVibrations(int ControllerIndex)
        {
            if(!(CurrentComponent is LevelRunningBase))
            {
                return true;
            }

            // Outside levels every controller may vibrate. Inside a level only controllers mapped
            // to a player may.
            return MainLoopComponent.ControllerPlayerMap[ControllerIndex] >= 0;
        }

        #endregion

        #region Flash Logic

        void FlashAnimate(float SecondsElapsed)
        {
            if (!(CurrentComponent is LevelRunningBase))
            {
                return;
            }

            #region Switch

            // The flash starts when the whole-second part of the bonus timer is 3 or less, in
            // waves and bonuses alike. Example: 3.9 gives 3 and flashes, 4.0 does not.
            if((int)MainLoopComponent.BonusTimer <= 3)
            {
                BeginFlash();
            }
            else
            {
                EndFlash();
            }

            #endregion

            #region exit flash off

            if (!FlashOn)
            {
                return;
            }

            #endregion

            #region Animate

            // Flips the scene state each time FlashTime passes. Because BeginFlash zeroes the
            // timer, the first flip happens on the first animated frame.
            FlashTimer -= SecondsElapsed;

            if (FlashTimer < 0)
            {
                Reddo = !Reddo;

                GameInstance.Scene.ReddoFreddo(Reddo);

                FlashTimer = FlashTime;
            }

            #endregion
        }

        void BeginFlash()
        {
            // cond

            if (FlashOn)
            {
                return;
            }

            // set

            Reddo = false;
            // Starting from Reddo false and a zero timer makes every flash sequence begin by
            // switching the effect on.
            FlashTimer = 0;
            FlashOn = true;
        }

        void EndFlash()
        {
            // cond

            if (!FlashOn)
            {
                return;
            }

            FlashOn = false;

            // The effect is switched off only when it was left on, so the scene call is not
            // repeated needlessly.
            if (Reddo)
            {
                GameInstance.Scene.ReddoFreddo(false);
            }
        }

        #endregion

        #region Multi Life Code

        static MadButtons[] MultiLifeCode = new MadButtons[] 
            { 
                MadButtons.DPadUp,
                MadButtons.DPadUp,

                MadButtons.DPadDown,
                MadButtons.DPadDown,

                MadButtons.DPadLeft,
                MadButtons.DPadRight,
                MadButtons.DPadLeft,
                MadButtons.DPadRight,

                MadButtons.B,
                MadButtons.A
            };

        #endregion
    }
}
