/*
 * Runs the game's outer XNA shell. The constructor, Initialize and LoadContent build the renderer,
 * the physics world, the sound player, GameInstance and MainLoop, then start worker threads that
 * step the game alongside XNA's Update and Draw calls. Update on the main thread advances
 * GlobalGameTime, which the worker threads read as their shared clock. Each worker steps only when
 * that clock has moved, and all of them pause while GameIsActive is false. TrueUpdate runs fixed
 * 1/60 s steps of physics, controller input, collision callbacks, sound and MainLoop animation.
 * Any caught exception is stored in GameException, which stops the loops and makes Update show it
 * in a message box before exiting.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EvteLor.Rendering;

namespace VexxAndSilence
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game, GameMainLoop.InitializationInterface, GameObjects.AchievementInterface, GameObjects.VibrateInterface
    {
        private const bool IsBeta = false;
        private const int BetaYear = 2009;
        private const int BetaMonth = 5;

        private const bool Localize = false;
        
        /// <summary>
        /// Length of one fixed simulation step. TrueUpdate consumes accumulated time in slices of
        /// this size, so at 60 steps per second a 0.04 s frame yields two steps.
        /// </summary>
        private const float AnimatedStep = 1f/60f;
        /// <summary>
        /// Seconds between refreshes of the on-screen zombie-count or stats text in TrueUpdate.
        /// </summary>
        private const float ViewStatsUpdateTime = 1.0f;

        private GraphicsDeviceManager graphics;
        private EvteLor.Rendering.MadRenderer RenderController;
        private EvteLor.Definitions.Settings Settings;
        private GameObjects.GameInstance GameInstance;
        /// <summary>
        /// Shared by the back-buffer height in the constructor and by the camera in
        /// InitializeRendering, so both keep the same proportions.
        /// </summary>
        private float AspectRatio = 16f / 9f;
        
        /// <summary>
        /// One wrapper per PlayerIndex. Array position i is the controller index used throughout,
        /// and UpdateSignIn assumes four entries.
        /// </summary>
        private JoystickWrapper[] PlayersJoysticks;

        /// <summary>
        /// Identifies the single debug or stats text entry, so each SetDisplayText call replaces it
        /// and ClearText removes it.
        /// </summary>
        private System.Guid TextGuid = System.Guid.NewGuid();

        /// <summary>
        /// When set, and no notification or zombie test is active, TrueUpdate shows frame-rate
        /// stats, switching TimeProbing on the first time.
        /// </summary>
        private bool ViewStats = false;
        /// <summary>
        /// Gates every TimeProbe start/end pair; the stats display reads averages gathered under
        /// these probe names.
        /// </summary>
        private bool TimeProbing = false;
        private int TimeProbeFrameInterval = 10;

        private GameMainLoop.MainLoop MainLoop;

        /// <summary>
        /// Set by any stage that catches an exception. The loops and main entry points check it
        /// first and stop, and Update turns it into a message box; each later catch overwrites the
        /// earlier value.
        /// </summary>
        private System.Exception GameException = null;

        /// <summary>
        /// Cleared in OnExiting. UpdateThread1/2/3 and RenderingThread loop only while it is true.
        /// </summary>
        private bool Running = true;
        /// <summary>
        /// These flags choose which worker threads InitializeThreads starts and which subsystems
        /// the worker steps call. AnimationThread also decides whether TrueUpdate runs on its own
        /// thread or inside Update.
        /// </summary>
        private bool ParticleThread = true;
        private bool AnimatedBodyThread = true;
        private bool AlphaSortThread = true;
        private bool AnimationThread = true;

        /// <summary>
        /// Hardware-thread numbers handed to SetProcessorAffinity at the top of each worker. The
        /// main update thread and the render thread share value 3.
        /// </summary>
        private int UpdateThreadAffinity = 3;
        private int UpdateThread2Affinity = 5;
        private int UpdateThread3Affinity = 4;
        private int RenderThreadAffinity = 3;
        /// <summary>
        /// Created in Initialize with the language code and passed to both the renderer and
        /// GameInstance.
        /// </summary>
        private SuperBinaryContentLoaderPartial BinaryContentLoader;

        private int debugdefer = 0;

        /// <summary>
        /// Read each step to pass the trial state to MainLoop.Animate, and read in Update to keep
        /// the save's TrialVersion matched.
        /// </summary>
        private bool Guide_IsTrialMode
        {
            get
            {
                return Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
            }
        }

        /// <summary>
        /// Any exception here is stored instead of thrown, so construction completes and the
        /// failure surfaces later through Update's message box.
        /// </summary>
        public Game1()
        {
            try
            {
                this.graphics = new GraphicsDeviceManager(this);
                this.graphics.PreferMultiSampling = false;
                
                this.graphics.PreferredBackBufferWidth = 1280;
                // With width 1280 and ratio 16/9, 1280 / 1.7778 gives 720, so the requested back
                // buffer is 1280x720. Ceiling rounds up, so a fraction never shrinks the height.
                this.graphics.PreferredBackBufferHeight = (int)Math.Ceiling(this.graphics.PreferredBackBufferWidth / this.AspectRatio);

                // Update is called once per frame with a variable interval. TrueUpdate makes its
                // own fixed steps from that time.
                this.IsFixedTimeStep = false;

                Settings = new EvteLor.Definitions.Settings();
                Settings.AnimationFPS = 60;
                Settings.PhysicsFPS = 60;
                Settings.MaxRenderFPS = 60;


                Content.RootDirectory = "Content";
                // The renderer's content path is the XNA root combined with the MadContent
                // subfolder.
                Settings.ContentDirectory = Path.Combine(this.Content.RootDirectory, "MadContent");

                // Guide and Gamer.SignedInGamers are used below for sign-in, storage, trial mode
                // and message boxes. They need this component, which base.Update pumps.
                this.Components.Add(new GamerServicesComponent(this));
                RenderController = new MadRenderer();
            }
            catch (Exception e)
            {
                GameException = e;
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // A constructor failure skips all setup here, including base.Initialize, and leaves
            // the error for Update to show.
            if (GameException != null)
                return;

            try
            {
                // Indices 0 to 3 here match PlayerIndex One to Four. Later casts of an int index
                // to PlayerIndex therefore line up with these wrappers.
                PlayersJoysticks = new JoystickWrapper[] { new JoystickWrapper(this, PlayerIndex.One), new JoystickWrapper(this, PlayerIndex.Two), new JoystickWrapper(this, PlayerIndex.Three), new JoystickWrapper(this, PlayerIndex.Four) };

                // The same language code goes to the menu strings and to the binary content
                // loader, so both use one language.
                string LocalLanguage = "eng";
                
                GameObjectCollections.Menu.GameMenuItem.LocalizedString = LocalLanguage;

                BinaryContentLoader = new SuperBinaryContentLoaderPartial(this.Content, LocalLanguage);

                // By Initialize the graphics device exists. The real back-buffer size, which may
                // differ from the preferred 1280x720, is read from it and handed to the renderer.
                Base3DWrappers.SizeClass CurrentResolution = new Base3DWrappers.SizeClass(graphics.GraphicsDevice.PresentationParameters.BackBufferWidth, graphics.GraphicsDevice.PresentationParameters.BackBufferHeight);

                Settings.Resolution = new Base3DWrappers.SizeClass(CurrentResolution.Width, CurrentResolution.Height);

                RenderController.Initialize(graphics, Settings, BinaryContentLoader);
            }
            catch (Exception e)
            {
                GameException = e;
            }

            // In XNA this initializes the components and then calls LoadContent, so LoadContent
            // sees the renderer set up above.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // When earlier setup failed nothing below runs, so GameInstance and MainLoop stay
            // null.
            if (GameException != null)
                return;

            try
            {
                // The four XACT files (global settings, sound bank, in-memory wave bank and
                // streaming wave bank) are opened from the Content folder.
                string SoundsXGS = Path.Combine(@"Content", "Sounds.xgs");
                string SoundBankXSB = Path.Combine(@"Content", "Sound Bank.xsb");
                string WaveBankXWB = Path.Combine(@"Content", "Wave Bank.xwb");
                string WaveBankStreamingXWB = Path.Combine(@"Content", "Wave Bank Streaming.xwb");

                // Four cue names are passed to the sound player; the array is left with null
                // entries.
                string[] GameCues = new string[4];


                VelvoDor.XACT.XBOXSoundPlayer SoundPlayer = new VelvoDor.XACT.XBOXSoundPlayer(SoundsXGS, SoundBankXSB, WaveBankXWB, WaveBankStreamingXWB, GameCues);


                // The world steps at Settings.PhysicsFPS (60). The cast below initializes it with
                // two zero vectors, the shared material table and the renderer.
                LanbeDex.World PhysicsWorld = new LanbeDex.World(Settings.PhysicsFPS, false);

                MadPhysicsDefinitions.CollisionSynchronization CollisionSynchronizationStandIn = new MadPhysicsDefinitions.CollisionSynchronization();

                ((MadPhysicsDefinitions.PhysicsWorld)PhysicsWorld).Initialize(Base3DWrappers.Vector3Class.Create(0.0f, 0.0f, 0.0f), Base3DWrappers.Vector3Class.Create(0.0f, 0.0f, 0.0f), GameObjects.GamePhysicsMaterials.Materials, RenderController);

                // GameInstance receives this object as its vibration and achievement callback, so
                // game code can reach Vibrate and AchievementReached below through it.
                GameInstance = new GameObjects.GameInstance(RenderController, PhysicsWorld, SoundPlayer, Settings.ContentDirectory, BinaryContentLoader, (GameObjects.VibrateInterface)this, (GameObjects.AchievementInterface)this);

                // Must follow GameInstance's creation, since the camera is reached through
                // GameInstance.RenderController.
                this.InitializeRendering();

                
                InitEvents();

                
                // A camera container is added to the scene and activated. TrueUpdate places the
                // sound listener on Scene.CameraContainer whenever that is non-null.
                GameObjects.Camera.CameraContainer Container = new GameObjects.Camera.CameraContainer(GameInstance, 1f, -1);
                GameInstance.Scene.AddNode(Container);
                Container.Activate();

                // MainLoop gets this object as its InitializationInterface for sign-in, storage,
                // save and purchase requests.
                MainLoop = new GameMainLoop.MainLoop(GameInstance, (GameMainLoop.InitializationInterface)this);

                // Threads start last because they read MainLoop, GameInstance and PlayersJoysticks
                // straight away.
                this.InitializeThreads();
            }
            catch (Exception e)
            {
                // A failure here can leave MainLoop or GameInstance unset. Later stages check
                // GameException before using them.
                GameException = e;
            }
        }

        private void InitializeRendering()
        {
            // The camera starts at (10, 10, 0) aimed at the origin.
            GameInstance.RenderController.Camera.GetCamera().SetPosition(10f, 10f, 0f);
            GameInstance.RenderController.Camera.GetCamera().FOV = 1.0f;
            GameInstance.RenderController.Camera.GetCamera().SetTarget(0f, 0f, 0f);
            // Uses the same ratio as the back buffer, so the image is not stretched.
            GameInstance.RenderController.Camera.GetCamera().AspectRatio = AspectRatio;
            GameInstance.RenderController.Camera.GetCamera().ZFarPlane = 1000f;
            // A near plane of 0.001 against a far plane of 1000 gives a 1,000,000:1 depth range.
            GameInstance.RenderController.Camera.GetCamera().ZNearPlane = 0.001f;
            // Called after all the settings above, so the camera applies them together.
            GameInstance.RenderController.Camera.GetCamera().FinalUpdate();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Recomputed by Update every frame from window focus and Guide visibility. The worker
        /// threads and TrueDraw read it to pause or to draw a blank frame.
        /// </summary>
        private bool GameIsActive = true;

        /// <summary>
        /// Seconds used only as timestamps for TimeProbe measurements.
        /// </summary>
        private float GetTimeInSeconds()
        {
            return Utilities.TimeProbe.GetTimeInSeconds();
        }

        /// <summary>
        /// Stops the particle, animation and alpha-sort subsystems, then clears Running so this
        /// class's own worker loops end. After a stored exception it returns at once, and
        /// base.OnExiting is not reached.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            if (GameException != null)
                return;

            GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine.KillParticleAnimationThread();
            GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.LayeredController.KillAnimationThread();
            GameObjects.SceneBase.KillAlphaSortThread();

            Running = false;
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Returns a time difference limited to MainLoop.MaxTimeStep; for example, 4.0 and 3.9 give
        /// 0.1 unless MaxTimeStep is smaller. A long stall therefore cannot produce one huge step,
        /// and the lower end is not limited.
        /// </summary>
        private float GetElapsedTime(double Current, double Last)
        {
            return Math.Min(MainLoop.MaxTimeStep, (float)(Current - Last));
        }

        public void AchievementReached(GameObjects.Achievements Achievement)
        {
        }

        /// <summary>
        /// A negative index vibrates every controller; otherwise only the one at that index
        /// vibrates. Either way a controller is skipped when its wrapper is inactive or
        /// MainLoop.AllowVibrations refuses it, and an index of 4 or more matches nothing.
        /// </summary>
        public void Vibrate(int VibrateControllerIndex, GameObjects.VibroClass VibroClass)
        {
            for (int i = 0; i < PlayersJoysticks.Length; i++)
            {
                if ((VibrateControllerIndex < 0) || (i == VibrateControllerIndex))
                {
                    if ((PlayersJoysticks[i].IsActive) && (MainLoop.AllowVibrations(i)))
                        PlayersJoysticks[i].Vibrate(VibroClass);
                }
            }
        }

        public void InitEvents()
        {
        }

        /// <summary>
        /// When true, ReleaseEvents also checks the two debug buttons below on every controller.
        /// </summary>
        public static readonly bool DebugButtons = false;
        /// <summary>
        /// These are indices into JoystickWrapper.ButtonState, not Buttons values. When
        /// DebugButtons is on, Back calls UpdateBonusMode and LeftTrigger calls
        /// ToggleInvincibility.
        /// </summary>
        public static readonly int ViewStatsButton = JoystickWrapper.GetButtonIndex(Buttons.Back);
        public static readonly int DebugButton = JoystickWrapper.GetButtonIndex(Buttons.LeftTrigger);

        private double FinalBuyPostTimer = -1;

        /// <summary>
        /// Translates an XNA button to MainLoop's button set. Stick clicks, right-thumbstick
        /// directions and any unlisted button map to Invalid.
        /// </summary>
        private GameMainLoop.MadButtons GetButtonMap(Buttons Button)
        {
            switch (Button)
            {
                case Buttons.DPadUp:
                    return GameMainLoop.MadButtons.DPadUp;
                case Buttons.DPadDown:
                    return GameMainLoop.MadButtons.DPadDown;
                case Buttons.DPadLeft:
                    return GameMainLoop.MadButtons.DPadLeft;
                case Buttons.DPadRight:
                    return GameMainLoop.MadButtons.DPadRight;
                case Buttons.Back:
                    return GameMainLoop.MadButtons.Back;
                case Buttons.A:
                    return GameMainLoop.MadButtons.A;
                case Buttons.B:
                    return GameMainLoop.MadButtons.B;
                case Buttons.X:
                    return GameMainLoop.MadButtons.X;
                case Buttons.Y:
                    return GameMainLoop.MadButtons.Y;
                case Buttons.RightShoulder:
                    return GameMainLoop.MadButtons.RShoulder;
                case Buttons.RightTrigger:
                    return GameMainLoop.MadButtons.RTrigger;
                case Buttons.RightStick:
                    return GameMainLoop.MadButtons.Invalid;
                case Buttons.LeftTrigger:
                    return GameMainLoop.MadButtons.LTrigger;
                case Buttons.LeftShoulder:
                    return GameMainLoop.MadButtons.LShoulder;
                case Buttons.LeftStick:
                    return GameMainLoop.MadButtons.Invalid;
                case Buttons.Start:
                    return GameMainLoop.MadButtons.Start;
                case Buttons.RightThumbstickLeft:
                    return GameMainLoop.MadButtons.Invalid;
                case Buttons.RightThumbstickRight:
                    return GameMainLoop.MadButtons.Invalid;
                case Buttons.RightThumbstickUp:
                    return GameMainLoop.MadButtons.Invalid;
                case Buttons.RightThumbstickDown:
                    return GameMainLoop.MadButtons.Invalid;
                default:
                    return GameMainLoop.MadButtons.Invalid;
            }
        }

        /// <summary>
        /// Runs once per fixed step from TrueUpdate. Collisions are dispatched first and controller
        /// input is forwarded next, with MainLoop's PreReleaseEvents before and the scene's
        /// PostReleaseEvents after.
        /// </summary>
        public void ReleaseEvents(float SecondsElapsed)
        {
            MainLoop.PreReleaseEvents();

            // Collision records come from Refresh on the physics world's synchronization object
            // and are dispatched here, after ManualUpdate in the same step.
            Utilities.ExtendableArray<MadPhysicsDefinitions.SynchronizedCollisionInfo> SynchronizedList = GameInstance.PhysicsWorld.CollisionSynchronization.Refresh();

            for (int j = 0; j < SynchronizedList.Count; j++)
            {
                MadPhysicsDefinitions.SynchronizedCollisionInfo SynchronizedCollsionInfo = SynchronizedList[j];

                // A pair is skipped when either body is marked disposed, so no callback reaches a
                // body in that state.
                if ((SynchronizedCollsionInfo.Body1.Disposed == false) && (SynchronizedCollsionInfo.Body2.Disposed == false))
                {
                    switch (SynchronizedCollsionInfo.State)
                    {
                        case MadPhysicsDefinitions.SynchronizedCollisionStates.Begin:
                            this.OnCollisionBegin(SecondsElapsed, SynchronizedCollsionInfo.Body1, SynchronizedCollsionInfo.Body2, SynchronizedCollsionInfo.Info);
                            break;
                        case MadPhysicsDefinitions.SynchronizedCollisionStates.Active:
                            this.OnCollisionActive(SecondsElapsed, SynchronizedCollsionInfo.Body1, SynchronizedCollsionInfo.Body2, SynchronizedCollsionInfo.Info);
                            break;
                        case MadPhysicsDefinitions.SynchronizedCollisionStates.End:
                            this.OnCollisionEnd(SecondsElapsed, SynchronizedCollsionInfo.Body1, SynchronizedCollsionInfo.Body2);
                            break;
                        default:
                            // An unknown state throws. The exception lands in the calling thread's
                            // catch and so in GameException.
                            throw new Exception("Unknown Collision State : " + SynchronizedCollsionInfo.State);
                    }
                }
            }

            for (int i = 0; i < PlayersJoysticks.Length; i++)
            {
                // Only the left stick is passed to MainLoop.
                MainLoop.UpdateAnalogueStick(i, PlayersJoysticks[i].ThumbStickLeft);

                // j indexes both ExistingButtons and ButtonState, so the two arrays share one
                // order.
                for (int j = 0; j < JoystickWrapper.ExistingButtons.Length; j++)
                {
                    GameMainLoop.MadButtons MainLoopButton = this.GetButtonMap(JoystickWrapper.ExistingButtons[j]);

                    // Only mapped values that compare at or above MadButtons.Start in that enum's
                    // order are forwarded; anything lower is dropped.
                    if (MainLoopButton >= GameMainLoop.MadButtons.Start)
                    {
                        if (PlayersJoysticks[i].ButtonState[j] == JoystickWrapper.ButtonStates.ToDown)
                        {
                            MainLoop.ButtonDown(i, MainLoopButton);
                        }
                        else if (PlayersJoysticks[i].ButtonState[j] == JoystickWrapper.ButtonStates.ToUp)
                        {
                            MainLoop.ButtonUp(i, MainLoopButton);
                        }
                    }
                }

                if (Game1.DebugButtons)
                {
                    if (PlayersJoysticks[i].ButtonState[Game1.ViewStatsButton] == JoystickWrapper.ButtonStates.ToDown)
                    {
                        MainLoop.UpdateBonusMode();
                    }

                    if (PlayersJoysticks[i].ButtonState[Game1.DebugButton] == JoystickWrapper.ButtonStates.ToDown)
                    {
                        MainLoop.ToggleInvincibility();
                    }
                }
            }

            GameInstance.Scene.PostReleaseEvents();
        }

        /// <summary>
        /// Notifies MainLoop, then each body's game object in turn, with the contact list turned
        /// around between the two object calls.
        /// </summary>
        public void OnCollisionBegin(float SecondsElapsed, MadPhysicsDefinitions.Bodies.PhysicsBody Body1, MadPhysicsDefinitions.Bodies.PhysicsBody Body2, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
        {
            // MainLoop sees the pair before either game object does.
            MainLoop.OnCollisionBegin(Body1, Body2, Info);

            ((GameObjects.Entity.GameObject)Body1.ParentObject).OnCollisionBegin(Body1, (GameObjects.Entity.GameObject)Body2.ParentObject, Info);

            // Swapping the bodies in each entry presents the same list from Body2's side before
            // Body2's object receives it. The list stays swapped after this method returns.
            foreach (MadPhysicsDefinitions.CollisionInfoClass a in Info)
                a.SwapBodies();

            ((GameObjects.Entity.GameObject)Body2.ParentObject).OnCollisionBegin(Body2, (GameObjects.Entity.GameObject)Body1.ParentObject, Info);
        }

        /// <summary>
        /// Uses the same two-sided dispatch as OnCollisionBegin, without MainLoop. Each
        /// ParentObject must be a GameObject or the cast throws.
        /// </summary>
        public void OnCollisionActive(float SecondsElapsed, MadPhysicsDefinitions.Bodies.PhysicsBody Body1, MadPhysicsDefinitions.Bodies.PhysicsBody Body2, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
        {
            ((GameObjects.Entity.GameObject)Body1.ParentObject).OnCollisionActive(Body1, (GameObjects.Entity.GameObject)Body2.ParentObject, Info);

            foreach (MadPhysicsDefinitions.CollisionInfoClass a in Info)
                a.SwapBodies();

            ((GameObjects.Entity.GameObject)Body2.ParentObject).OnCollisionActive(Body2, (GameObjects.Entity.GameObject)Body1.ParentObject, Info);
        }

        /// <summary>
        /// End carries no contact list, so each side gets only its own body and the other object.
        /// </summary>
        public void OnCollisionEnd(float SecondsElapsed, MadPhysicsDefinitions.Bodies.PhysicsBody Body1, MadPhysicsDefinitions.Bodies.PhysicsBody Body2)
        {
            ((GameObjects.Entity.GameObject)Body1.ParentObject).OnCollisionEnd(Body1, (GameObjects.Entity.GameObject)Body2.ParentObject);

            ((GameObjects.Entity.GameObject)Body2.ParentObject).OnCollisionEnd(Body2, (GameObjects.Entity.GameObject)Body1.ParentObject);
        }

        /// <summary>
        /// Starts the worker threads selected by the flags above. None is marked background, so
        /// each keeps running until its loop sees Running false or a stored exception.
        /// </summary>
        private void InitializeThreads()
        {
            if (AnimationThread)
            {
                Thread NormalUpdate = new Thread(new ThreadStart(UpdateThread1));
                NormalUpdate.Start(); 
            }

            // RenderThread is declared false below, so Draw renders on the main thread while that
            // value holds.
            if (RenderThread)
            {
                Thread NormalRender = new Thread(new ThreadStart(RenderingThread));
                NormalRender.Start();
            }

            // Each subsystem is set up through its own Begin call, then a single worker,
            // UpdateThread2, steps both particles and animated bodies.
            if (ParticleThread)
                GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine.BeginParticleAnimationThread();

            if (AnimatedBodyThread)
                GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.LayeredController.BeginAnimationThread(GameInstance);

            if (ParticleThread || AnimatedBodyThread)
            {
                Thread ParticleThreadHandle = new Thread(new ThreadStart(UpdateThread2));
                ParticleThreadHandle.Start();
            }

            // Alpha sorting gets its own setup call and its own worker, UpdateThread3.
            if (AlphaSortThread)
            {
                GameObjects.SceneBase.BeginAlphaSortThread(GameInstance);

                Thread AlphaSortThreadHandle = new Thread(new ThreadStart(UpdateThread3));
                AlphaSortThreadHandle.Start();
            }
        }

        /// <summary>
        /// When true, idle workers yield with Sleep(0) instead of spinning straight back into the
        /// loop.
        /// </summary>
        private bool ThreadTimingSleep = false;
        /// <summary>
        /// Selects between drawing on RenderingThread (true) and drawing in XNA's Draw (false).
        /// BeginDraw, EndDraw and TrueDraw all branch on it.
        /// </summary>
        private bool RenderThread = false;
        /// <summary>
        /// Set once Update first shows the exception box. From then on the 5-second window in
        /// Update decides whether to show it again or exit.
        /// </summary>
        private bool ExceptionShowing = false;
        private bool FinalBuyShown = false;
        private string format_str;

        /// <summary>
        /// Runs TrueUpdate in a loop when AnimationThread is on. While the game is inactive it
        /// sleeps 100 ms and keeps GameTime_Update1 level with the clock, so paused time is not
        /// counted once play resumes.
        /// </summary>
        private void UpdateThread1()
        {
            Thread.CurrentThread.SetProcessorAffinity(UpdateThreadAffinity);

            try
            {
                while (Running)
                {
                    if (GameException != null)
                        return;

                    if (GameIsActive == false)
                    {
                        Thread.Sleep(100);
                        GameTime_Update1 = GlobalGameTime;
                    }
                    else
                    {
                        // Without ThreadTimingSleep the loop calls TrueUpdate even when the clock
                        // has not moved. TrueUpdate then sees 0 elapsed and runs no fixed step.
                        if ((ThreadTimingSleep) && (GameTime_Update1 == GlobalGameTime))
                        {
                            Thread.Sleep(0);
                        }
                        else
                        {
                            TrueUpdate();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure inside TrueUpdate ends this thread and is reported through Update.
                GameException = e;
            }
        }

        /// <summary>
        /// Steps particles and animated bodies whenever GlobalGameTime has moved, using the
        /// interval since its last run. It registers a slot with GameInstance and reports through
        /// SetThreadWaiting when it parks, which happens while the game is inactive or a physics or
        /// animation lock is held.
        /// </summary>
        private void UpdateThread2()
        {
            Thread.CurrentThread.SetProcessorAffinity(UpdateThread2Affinity);

            int MyIndex = GameInstance.AddExtraThread();
            // Tracks the state last reported, so SetThreadWaiting is called only when that state
            // changes.
            bool Waiting = false;

            try
            {
                while (Running)
                {
                    if (GameException != null)
                        return;

                    if ((GameIsActive == false) || (GameInstance.PhysicsThreadLocked) || (GameInstance.AnimateThreadLocked))
                    {
                        if (Waiting == false)
                        {
                            Waiting = true;
                            GameInstance.SetThreadWaiting(MyIndex, true);
                        }
                        Thread.Sleep(100);
                        // Keeping this clock level while parked means the first step after
                        // resuming covers only the latest frame.
                        GameTime_Update2 = GlobalGameTime;
                    }
                    else
                    {
                        if (Waiting == true)
                        {
                            Waiting = false;
                            GameInstance.SetThreadWaiting(MyIndex, false);
                        }

                        // When Update has supplied no new time there is nothing to step, and the
                        // loop goes round again.
                        if (GameTime_Update2 == GlobalGameTime)
                        {
                            if (ThreadTimingSleep)
                            {
                                Thread.Sleep(0);
                            }
                        }
                        else
                        {
                            double ThisTime = GlobalGameTime;
                            // Limited by MaxTimeStep like every other reader of GlobalGameTime.
                            float SecondsElapsed = this.GetElapsedTime(ThisTime, GameTime_Update2);
                            GameTime_Update2 = ThisTime;

                            if (TimeProbing) Utilities.TimeProbe.start("Update2", this.GetTimeInSeconds());
                            if (ParticleThread)
                                GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine.ParticleMachineAnimationThread(SecondsElapsed);
                            if (AnimatedBodyThread)
                                GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.LayeredController.AnimationThread(SecondsElapsed);
                            if (TimeProbing) Utilities.TimeProbe.end("Update2", false, this.GetTimeInSeconds());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GameException = e;
            }

            // Reached when Running turns false or after an exception is caught, so the slot is
            // left marked waiting. The early return on an existing GameException does not reach
            // this line.
            GameInstance.SetThreadWaiting(MyIndex, true);
        }

        /// <summary>
        /// Same loop as UpdateThread2, but it steps only the scene's alpha sort.
        /// </summary>
        private void UpdateThread3()
        {
            Thread.CurrentThread.SetProcessorAffinity(UpdateThread3Affinity);
            int MyIndex = GameInstance.AddExtraThread();
            bool Waiting = false;

            try
            {
                while (Running)
                {
                    if (GameException != null)
                        return;

                    if ((GameIsActive == false) || (GameInstance.PhysicsThreadLocked) || (GameInstance.AnimateThreadLocked))
                    {
                        if (Waiting == false)
                        {
                            GameInstance.SetThreadWaiting(MyIndex, true);
                            Waiting = true;
                        }
                        Thread.Sleep(100);
                        GameTime_Update3 = GlobalGameTime;
                    }
                    else
                    {
                        if (Waiting == true)
                        {
                            Waiting = false;
                            GameInstance.SetThreadWaiting(MyIndex, false);
                        }

                        if (GameTime_Update3 == GlobalGameTime)
                        {
                            if (ThreadTimingSleep)
                            {
                                Thread.Sleep(0);
                            }
                        }
                        else
                        {
                            double ThisTime = GlobalGameTime;
                            float SecondsElapsed = this.GetElapsedTime(ThisTime, GameTime_Update3);
                            GameTime_Update3 = ThisTime;

                            if (TimeProbing) Utilities.TimeProbe.start("Update3", this.GetTimeInSeconds());
                            if (AlphaSortThread)
                                GameObjects.SceneBase.AlphaSortThread(SecondsElapsed);
                            if (TimeProbing) Utilities.TimeProbe.end("Update3", false, this.GetTimeInSeconds());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GameException = e;
            }

            GameInstance.SetThreadWaiting(MyIndex, true);
        }

        /// <summary>
        /// Draws frame after frame with no pause while Running holds, at highest priority and on
        /// the same affinity (3) as the update thread. With RenderThread on, TrueDraw presents each
        /// frame itself.
        /// </summary>
        private void RenderingThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(RenderThreadAffinity);
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            try
            {
                while (Running)
                {
                    if (GameException != null)
                        return;

                    TrueDraw();
                }
            }
            catch (Exception e)
            {
                GameException = e;
            }
        }

        private void ExceptionLookups()
        {
        }

        /// <summary>
        /// Written only by Update from XNA's total game time. The workers and TrueDraw treat it as
        /// the shared clock and keep their own last-seen copies below.
        /// </summary>
        private double GlobalGameTime = 0;
        private double GameTime_Update1 = 0;
        private double GameTime_Update2 = 0;
        private double GameTime_Update3 = 0;
        private double GameTime_Draw = 0;
        /// <summary>
        /// Total game time when the exception box was first shown, used for the 5-second window in
        /// Update.
        /// </summary>
        private double GameException_ShowTimer = 0;

        /// <summary>
        /// Starts as already set, so nothing appears until SetDebugNotification is called.
        /// </summary>
        private string DebugNotification = "boo";
        private bool DebugNotification_Set = true;
        /// <summary>
        /// Seconds left to show the notification. While positive, the notification takes precedence
        /// over the zombie-count and stats displays.
        /// </summary>
        private float DebugNotification_Timer = 0;
        /// <summary>
        /// Time carried between fixed steps; after each TrueUpdate it is at most one AnimatedStep.
        /// </summary>
        private float Update1_Timer = 0;
        /// <summary>
        /// Shared by the zombie-count and stats displays to pace their refresh.
        /// </summary>
        private float ViewStatsTimer = 0;

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The game counts as inactive when the window has lost focus or a Guide screen is up.
            // The worker threads read this to pause.
            this.GameIsActive = (this.IsActive) && (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible);


            if (TimeProbing) Utilities.TimeProbe.start("BaseUpdate", this.GetTimeInSeconds());
            // Runs the components, including the gamer services component.
            base.Update(gameTime);
            if (TimeProbing) Utilities.TimeProbe.end("BaseUpdate", false, this.TimeProbeFrameInterval, this.GetTimeInSeconds());

            // Once an exception is stored, this branch replaces normal updating, so nothing else
            // advances, including GlobalGameTime.
            if (GameException != null)
            {
                // The box is shown only while no Guide screen is up. That includes the box itself,
                // so boxes are not stacked.
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false)
                {
                    float ShowTime = 0;
                    if (ExceptionShowing == false)
                    {
                        GameException_ShowTimer = gameTime.TotalGameTime.TotalSeconds;
                    }
                    else
                    {
                        ShowTime = (float)(gameTime.TotalGameTime.TotalSeconds - GameException_ShowTimer);
                    }

                    // For example, if the box is first shown at 10 s and the user closes it at 12
                    // s, it appears again because 2 < 5; if it is closed at 16 s, Exit is called.
                    if ((ExceptionShowing == false) || (ShowTime < 5))
                    {
                        ExceptionShowing = true;

                        string[] Choices = new string[1];
                        Choices[0] = "ok";

                        string ExceptionString = GameException.ToString();

                        // Beta expiry and missing Live privileges get readable text. Any other
                        // exception shows its full ToString.
                        if (GameException is BetaTimeException)
                        {
                            ExceptionString = "Beta Version Has Expired";
                        }
                        else if (GameException is Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException)
                        {
                            ExceptionString = "You Must Be Signed In To Live To Purchase This Game.";
                        }

                        // The text is cut to its first 255 characters before being passed to the
                        // message box.
                        int MaxLength = 255;
                        if (ExceptionString.Length > MaxLength)
                        {
                            ExceptionString = ExceptionString.Substring(0, MaxLength);
                        }

                        this.ExceptionLookups();

                        Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox("Exception", ExceptionString, Choices, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error, null, null);
                    }
                    else
                    {
                        this.Exit();
                    }
                }
            }
            else
            {
                try
                {
                    // Exit does not leave this method, so the rest of this frame's update still
                    // runs.
                    if (MainLoop.ExitRequest)
                    {
                        FinalBuyShown = true;
                        this.Exit();
                    }

                    // Keeps the save's trial flag matched to the current Guide state, writing only
                    // when the two differ.
                    if (gameSave != null)
                    {
                        if (gameSave.TrialVersion != Guide_IsTrialMode)
                        {
                            gameSave.TrialVersion = Guide_IsTrialMode;
                        }
                    }

                    // Drives the Start-press and storage-selection steps each frame while an
                    // initialization is under way.
                    UpdateSignIn();

                    // GlobalGameTime moves to XNA's total game time here, and the worker threads
                    // step only after it changes.
                    double ThisTime = gameTime.TotalGameTime.TotalSeconds;
                    float SecondsElapsed = GetElapsedTime(ThisTime, GlobalGameTime);

                    GlobalGameTime = ThisTime;

                    // With no update thread, the fixed steps run here on the main thread, and only
                    // while the game is active.
                    if (AnimationThread == false)
                    {
                        if (GameIsActive)
                        {
                            TrueUpdate();
                        }
                    }
                }
                catch (Exception e)
                {
                    GameException = e;
                }
            }
        }

        /// <summary>
        /// Shows a notification for 2 seconds. Clearing DebugNotification_Set makes the next
        /// TrueUpdate push the text to the scene once.
        /// </summary>
        private void SetDebugNotification(string Notification)
        {
            DebugNotification = Notification;
            DebugNotification_Timer = 2;
            DebugNotification_Set = false;
        }

        /// <summary>
        /// Reused scratch vectors for the text placement passed to SetDisplayText.
        /// </summary>
        private Base3DWrappers.Vector2Class tempV_1 = new Base3DWrappers.Vector2Class();
        private Base3DWrappers.Vector2Class tempV_2 = new Base3DWrappers.Vector2Class();
        private Base3DWrappers.Vector2Class tempV_3 = new Base3DWrappers.Vector2Class();

        /// <summary>
        /// A negative value turns the zombie-count display off. At 0 or more, TrueUpdate also times
        /// physics and shows the count along with physics steps per second.
        /// </summary>
        private int ZombieCountTest = -1;
        private Base3DWrappers.ColorClass BlackColor = Base3DWrappers.ColorClass.CreateAs_Black();

        /// <summary>
        /// UpdateSignIn handles InitialStart, StorageDevice and None. SignIn has no case there, so
        /// that state throws like an unknown one.
        /// </summary>
        private enum InitializeStates { None, InitialStart, SignIn, StorageDevice }
        private InitializeStates InitializeState = InitializeStates.None;

        /// <summary>
        /// Pending storage-device selector call, polled in UpdateSignIn until it completes.
        /// </summary>
        private System.IAsyncResult StorageDeviceResult;

        /// <summary>
        /// Recognised by Update, which shows fixed text in place of the exception details.
        /// </summary>
        private class BetaTimeException : Exception
        {
            public BetaTimeException()
            {
            }
        }

        /// <summary>
        /// Adds the limited time since its last call to Update1_Timer and runs one AnimatedStep for
        /// each whole step accumulated, then updates the debug text. Physics, input, collision
        /// events, sound and MainLoop all advance together inside each step.
        /// </summary>
        private void TrueUpdate()
        {
            if (GameException != null)
                return;

            double ThisTime = GlobalGameTime;
            float SecondsElapsed = this.GetElapsedTime(ThisTime, GameTime_Update1);
            GameTime_Update1 = ThisTime;

            // When the animate lock is held, the interval has already been taken from the clock
            // but is not added to the timer. That time is dropped rather than caught up later.
            if (GameInstance.AnimateThreadLocked)
                return;

            Update1_Timer += SecondsElapsed;

            // For example, with 0.04 s accumulated, the steps leave 0.0233 and then 0.0067, so two
            // steps run and 0.0067 carries into the next call. Because the comparison is strict,
            // exactly one step's worth waits for more time.
            while (Update1_Timer > AnimatedStep)
            {
                Update1_Timer -= AnimatedStep;

                // Physics is skipped while locked, but input, events and animation still advance
                // for this step.
                if (GameInstance.PhysicsThreadLocked == false)
                {
                    // Physics is also timed during the zombie test, so its steps-per-second figure
                    // is available.
                    if ((TimeProbing) || (ZombieCountTest >= 0))
                        Utilities.TimeProbe.start("Physics", this.GetTimeInSeconds());
                    GameInstance.PhysicsWorld.ManualUpdate(AnimatedStep);
                    if ((TimeProbing) || (ZombieCountTest >= 0))
                        Utilities.TimeProbe.end("Physics", false, this.TimeProbeFrameInterval, this.GetTimeInSeconds());
                }

                if (TimeProbing) Utilities.TimeProbe.start("Animate", this.GetTimeInSeconds());

                for (int c = 0; c < PlayersJoysticks.Length; c++)
                {
                    PlayersJoysticks[c].Animate(AnimatedStep);

                    MainLoop.UpdateControllerConnection(c, PlayersJoysticks[c].IsActive);
                    // Sign-in state per controller is taken from Gamer.SignedInGamers, with the
                    // loop index cast to PlayerIndex.
                    MainLoop.UpdateLoggedOnState(c, Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[(PlayerIndex)c] != null);
                }

                // Runs after the joysticks animate, so button edges from this step are seen.
                ReleaseEvents(AnimatedStep);

                // Without a camera container, the listener sits at the camera with zero velocity.
                // With one, it follows the container's position and physics velocity.
                if (GameInstance.Scene.CameraContainer == null)
                {
                    Base3DWrappers.GlobalTempValues.AnimateThread.TempVector3_1.SetValue(0.0f, 0.0f, 0.0f);
                    GameInstance.SoundPlayer.Animate(AnimatedStep, GameInstance.RenderController.Camera.Position, GameInstance.RenderController.Camera.DirectionVector, GameInstance.RenderController.Camera.TangentUpVector, Base3DWrappers.GlobalTempValues.AnimateThread.TempVector3_1);
                }
                else
                {
                    GameInstance.SoundPlayer.Animate(AnimatedStep, ((GameObjects.Entity.GameObject)GameInstance.Scene.CameraContainer).Position, GameInstance.RenderController.Camera.DirectionVector, GameInstance.RenderController.Camera.TangentUpVector, GameInstance.Scene.CameraContainer.PhysicsBody.Velocity);
                }

                MainLoop.Animate(AnimatedStep, this.Guide_IsTrialMode);

                if (TimeProbing) Utilities.TimeProbe.end("Animate", false, this.TimeProbeFrameInterval, this.GetTimeInSeconds());

                // Ending and then restarting the Update probe here measures the time from one step
                // to the next.
                if (TimeProbing) Utilities.TimeProbe.end("Update", false, TimeProbeFrameInterval, GetTimeInSeconds());
                if (TimeProbing) Utilities.TimeProbe.start("Update", GetTimeInSeconds());
            }


            // Only one text display is active at a time: a pending notification first, then the
            // zombie test, then stats; otherwise the text is cleared.
            if (DebugNotification_Timer > 0)
            {
                DebugNotification_Timer -= SecondsElapsed;

                if (DebugNotification_Set == false)
                {
                    tempV_1.SetValue(-1f, 0.9f);
                    tempV_2.SetValue(2f, 0.2f);
                    tempV_3.SetValue(0.1f, 0.13f);

                    GameInstance.Scene.SetDisplayText(DebugNotification, "Bag_Bump", new GameObjects.EntityNameStruct("MojiFont", null), tempV_1, tempV_2, tempV_3, TextGuid);

                    DebugNotification_Set = true;
                }

                if (ZombieCountTest >= 0)
                {
                    // While a notification shows, the count is held at 0 rather than the last
                    // count, which keeps the zombie test enabled.
                    ZombieCountTest = 0;
                }
            }
            else if (ZombieCountTest >= 0)
            {
                ViewStatsTimer += SecondsElapsed;

                if (ViewStatsTimer > ViewStatsUpdateTime)
                {
                    ViewStatsTimer = 0;

                    int ZombieCount = GameObjectCollections.EnemyWrapper.DebugZombieCount(GameInstance);
                    ZombieCountTest = ZombieCount;

                    tempV_1.SetValue(-1f, 0.9f);
                    tempV_2.SetValue(0.5f, 0.2f);
                    tempV_3.SetValue(0.1f, 0.13f);

                    // Steps per second is 1 / average time, capped at 999; an average of 0.004 s
                    // gives 250.
                    float PhysicsPPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Physics"));

                    string DebugString = string.Format("{0} {1}", ZombieCount, PhysicsPPS);

                    GameInstance.Scene.SetDisplayText(DebugString, "Bag_Bump", new GameObjects.EntityNameStruct("MojiFont", null), tempV_1, tempV_2, tempV_3, TextGuid);
                }
            }
            else if (ViewStats)
            {
                ViewStatsTimer += SecondsElapsed;
                
                if (ViewStatsTimer > ViewStatsUpdateTime)
                {
                    ViewStatsTimer = 0;

                    string TimeProbeToString;
                    if (TimeProbing)
                    {
                        // Each rate is 1 / average probe time, capped at 999. A "*" marks an
                        // update rate under 57, and thread or render-frame rates under 60.
                        float UpdatePPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Update"));
                        float AnimatePPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Animate"));
                        float PhysicsPPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Physics"));

                        string Update = "";
                        if (UpdatePPS < (AnimationThread ? 57 : 57))
                            Update = "*";

                        float Update2PPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Update2"));
                        string Update2 = "";
                        if (Update2PPS < 60)
                            Update2 = "*";

                        float Update3PPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Update3"));
                        string Update3 = "";
                        if (Update3PPS < 60)
                            Update3 = "*";

                        float Render2PPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Render2"));
                        float RenderPPS = Math.Min(999, 1f / Utilities.TimeProbe.AverageTime("Render"));
                        string Render = "";
                        if (Render2PPS < 60)
                            Render = "*";

                        // Clamped so the load time shown is never negative.
                        float TotalLoadTime = Math.Max(0f, Utilities.TimeProbe.Seconds("TotalLoadTime"));

                        // The format string is built on the first refresh and kept.
                        if (format_str == null)
                        {
                            format_str = "{0}(APF){1:0.0}, (A){2:0.0}, (P){3:0.0}" + '\n' +
                                "{4}(U2){5:0.0}" + '\n' +
                                "{6}(U3){7:0.0}" + '\n' +
                                "{8}(RF){9:0.0}, (R){10:0.0}, (L){11:0.0}";
                        }

                        TimeProbeToString = string.Format(format_str,
                            Update, UpdatePPS, AnimatePPS, PhysicsPPS,
                            Update2, Update2PPS,
                            Update3, Update3PPS,
                            Render, Render2PPS, RenderPPS, TotalLoadTime);
                    }
                    else
                    {
                        TimeProbeToString = "Not Time Probing";
                        // The first refresh only switches probing on. Averages appear from the
                        // next refresh, one ViewStatsUpdateTime later.
                        TimeProbing = true;
                    }

                    tempV_1.SetValue(-1f, 0.9f);
                    tempV_2.SetValue(2f, 0.5f);
                    tempV_3.SetValue(0.1f, 0.13f);

                    GameInstance.Scene.SetDisplayText(TimeProbeToString, "Bag_Bump", new GameObjects.EntityNameStruct("MojiFont", null), tempV_1, tempV_2, tempV_3, TextGuid);
                }
            }
            else
            {
                // Clears the text on every call when no display is active.
                GameInstance.Scene.ClearText(TextGuid);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // With the render thread on, drawing happens there and this method does nothing.
            if (this.RenderThread == false)
            {
                this.TrueDraw();
            }
        }

        /// <summary>
        /// Returning false makes XNA skip Draw and EndDraw for this frame, leaving the device to
        /// the render thread.
        /// </summary>
        protected override bool BeginDraw()
        {
            if (this.RenderThread)
            {
                return false;
            }

            return base.BeginDraw();
        }

        /// <summary>
        /// Presents the frame only on the main-thread path; on the render thread, TrueDraw presents
        /// instead.
        /// </summary>
        protected override void EndDraw()
        {
            if (this.RenderThread == false)
            {
                base.EndDraw();
            }
        }

        /// <summary>
        /// Renders one frame using the limited time since the last draw. When inactive, it renders
        /// a minimal black frame through the renderer's stages instead of the game.
        /// </summary>
        private void TrueDraw()
        {
            if (GameException != null)
                return;

            try
            {
                double ThisTime = this.GlobalGameTime;
                float SecondsElapsed = this.GetElapsedTime(ThisTime, GameTime_Draw);
                GameTime_Draw = ThisTime;

                if (GameIsActive)
                {
                    GameInstance.RenderController.Update(SecondsElapsed);

                    if (TimeProbing) Utilities.TimeProbe.start("Render", this.GetTimeInSeconds());

                    MainLoop.Render(SecondsElapsed);

                    if (TimeProbing) Utilities.TimeProbe.end("Render", false, this.TimeProbeFrameInterval, this.GetTimeInSeconds());
                    // Ending and then restarting Render2 measures frame-to-frame time, while
                    // Render covers only MainLoop.Render.
                    if (TimeProbing) Utilities.TimeProbe.end("Render2", false, this.TimeProbeFrameInterval, this.GetTimeInSeconds());
                    if (TimeProbing) Utilities.TimeProbe.start("Render2", this.GetTimeInSeconds());
                }
                else
                {
                    this.GameInstance.RenderController.PreRender();
                    this.GameInstance.RenderController.BeginRender_0_LinearDepth(this.BlackColor);
                    this.GameInstance.RenderController.BeginRender_3_AlphaBlend();
                    this.GameInstance.RenderController.EndRender();
                }

                if (this.RenderThread)
                {
                    // Needed only on the render thread, where XNA's EndDraw no longer presents.
                    this.graphics.GraphicsDevice.Present();
                }
            }
            catch (Exception e)
            {
                GameException = e;
            }
        }

        /// <summary>
        /// Advances the initialization started by BeginInitialize: it waits for Start on any
        /// controller, then for the storage device choice, then returns to None.
        /// </summary>
        private void UpdateSignIn()
        {
            switch (InitializeState)
            {
                case InitializeStates.InitialStart:
                    // The first controller with Start pressed or held begins storage selection.
                    // The break leaves the loop, so only that controller is used.
                    for (int i = 0; i < 4; i++)
                    {
                        PlayersJoysticks[i].Animate(AnimatedStep);
                        if ((PlayersJoysticks[i].ButtonState[JoystickWrapper.GetButtonIndex(Buttons.Start)] == JoystickWrapper.ButtonStates.ToDown) || (PlayersJoysticks[i].ButtonState[JoystickWrapper.GetButtonIndex(Buttons.Start)] == JoystickWrapper.ButtonStates.Down))
                        {
                            GetStorageDevice(i);
                            break;
                        }
                    }
                    break;
                case InitializeStates.StorageDevice:
                    // Polls the async selector each frame and finishes once it completes.
                    if (StorageDeviceResult.IsCompleted)
                        OnStorageDeviceChosen(StorageDeviceResult);
                    break;
                case InitializeStates.None:
                    break;
                default:
                    throw new Exception("Game1 Logic erro aof98");
            }
        }
        
        /// <summary>
        /// Arms UpdateSignIn to wait for a Start press from the next Update on.
        /// </summary>
        public void BeginInitialize()
        {
            InitializeState = InitializeStates.InitialStart;
        }

        /// <summary>
        /// Opens a one-pane sign-in screen, not limited to online profiles, when that controller
        /// has no signed-in profile.
        /// </summary>
        public void ControllerLoginCheck(int ControllerIndex)
        {
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[((PlayerIndex)ControllerIndex)] == null)
            {
                Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(1, false);
            }
        }

        /// <summary>
        /// Returns null when no profile is signed in on that controller.
        /// </summary>
        public string GetPlayerName(int ControllerIndex)
        {
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[((PlayerIndex)ControllerIndex)] != null)
            {
                return Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[((PlayerIndex)ControllerIndex)].Gamertag;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An existing save with a device finishes at once. An existing save without a device also
        /// finishes at once, with no device chosen. Otherwise the selector is opened and
        /// UpdateSignIn polls it.
        /// </summary>
        private void GetStorageDevice(int ControllerIndex)
        {
            if ((gameSave != null) && (gameSave.device != null))
            {
                OnStorageDeviceChosen(null);
                return;
            }

            InitializeState = InitializeStates.StorageDevice;

            if (gameSave != null)
            {
                OnStorageDeviceChosen(null);
                return;
            }

            // The null arguments mean no callback or state object; completion is found by polling
            // IsCompleted.
            StorageDeviceResult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(null, null);

        }

        /// <summary>
        /// Creates the save on first use and binds it to the chosen device when a completed result
        /// is given, then ends initialization and tells MainLoop. A null result ends it with
        /// whatever device the save already has.
        /// </summary>
        private void OnStorageDeviceChosen(System.IAsyncResult Result)
        {
            if (gameSave == null)
                gameSave = new GameSave();

            if (Result != null)
            {
                if (Result.IsCompleted)
                {
                    gameSave.Init(Microsoft.Xna.Framework.GamerServices.Guide.EndShowStorageDeviceSelector(Result));
                }
            }
            // Initialized turns true even when no device was bound.
            initialized = true;
            InitializeState = InitializeStates.None;
            MainLoop.Initialized();
        }

        private bool initialized = false;

        public bool Initialized
        {
            get
            {
                return initialized;
            }
        }

        private GameSave gameSave = null;

        /// <summary>
        /// Exposes the save through MainLoop's interface. It stays null until the first storage
        /// step finishes.
        /// </summary>
        public GameMainLoop.GameSaveInterface GameSave
        {
            get
            {
                return gameSave;
            }
        }

        /// <summary>
        /// Opens the marketplace only for a profile signed in to Live. Otherwise, or when the Guide
        /// throws GamerPrivilegeException, it shows the same sign-in message.
        /// </summary>
        public void PurchaseRequest(int ControllerIndex)
        {
            if ((Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[((PlayerIndex)ControllerIndex)] != null) &&
                (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[((PlayerIndex)ControllerIndex)].IsSignedInToLive))
            {
                try
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace((PlayerIndex)ControllerIndex);
                }
                catch (Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException)
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox((PlayerIndex)ControllerIndex, "Purchase", "You Must Be Signed In To Live To Purchase This Game.", new string[] { "OK" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error, null, null);
                }
            }
            else
            {
                Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox((PlayerIndex)ControllerIndex, "Purchase", "You Must Be Signed In To Live To Purchase This Game.", new string[] { "OK" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error, null, null);
            }
        }

        /// <summary>
        /// Opens the compose-message screen with the text pre-filled, or an error box when no
        /// profile is signed in. Any exception is caught and ignored, so the caller sees no error.
        /// </summary>
        public void SendFriendMessage(int ControllerIndex, string message)
        {
            try
            {
                if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[((PlayerIndex)ControllerIndex)] == null)
                    Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox((PlayerIndex)ControllerIndex, "Send Friend Request", "You must be signed in to a profile to send a message", new string[] { "OK" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error, null, null);
                else
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowComposeMessage((PlayerIndex)ControllerIndex, message, null);
            }
            catch (Exception)
            {
            }
        }
    }
}
