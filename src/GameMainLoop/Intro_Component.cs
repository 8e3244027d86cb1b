/*
 * Plays a sequence of full-screen images that fade in, hold, fade out and stay hidden. Meanwhile a
 * worker thread creates the two player controllers and, when DemoVersion is set, prepares a buy-me
 * screen. All timing is driven from Render through RenderAnimate, not Animate. The waiting image
 * holds until the players exist and any buy-me screen is done, then starts Initialization. The
 * last image stays until Start, A or Initialized sets finished and Initialization reports done.
 * Worker-thread exceptions are stored and rethrown on the render thread.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using EvteLor.Definitions.MadShaders;
using Base3DWrappers;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using GameObjectCollections.CharacterController.Silence;
using System.Threading;

namespace GameMainLoop
{
    public class Intro_Component:MainLoopComponent
    {
        /// <summary>
        /// Order matters: RenderAnimate picks entries by offsets from the end, so Length-2 is the
        /// waiting image and Length-1 the final one. Adding or removing names shifts those roles.
        /// </summary>
        static readonly string[] IntroTextureNames = new string[] {    
            "MENU_Company_Screen",
            "MENU_Mad_Physics",            
            "MENU_Mad_Game_Engine", 
            "MENU_Loading_Screen_Initial",
            "sp_start_screen"
        };

        /// <summary>
        /// One image's cycle on IntroTimer runs 0-2 fading in, 2-4 fully shown, 4-6 fading out and
        /// 6-6.5 hidden, 6.5 seconds in all.
        /// </summary>
        const float IntroTime_FadeIn = 2f;
        const float IntroTime_HoldIn = 2f;
        const float IntroTime_FadeOut = 2f;
        const float IntroTime_HoldOut = .5f;


        int IntroCurrent;
        float IntroTimer;

        ShaderInfo IntroShader;


        bool finished;

        BuyMe_Component BuyMe_Component;

        int[] IntroTextures;

        /// <summary>
        /// False until the first frame is drawn, so the sleeps in Render never delay that frame.
        /// </summary>
        bool InitialRender;

        Loading_Component Loading_Component;


        /// <summary>
        /// Written by the loader thread and rethrown by RenderAnimate, so a loading failure
        /// surfaces on the render thread.
        /// </summary>
        System.Exception LoadingException;


        static float IntroTotalTime
        {
            get
            {
                return IntroTime_FadeIn + IntroTime_HoldIn + IntroTime_FadeOut + IntroTime_HoldOut;
            }
        }

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            IntroShader = new ShaderInfo();
            IntroShader.CullMode = CullMode.CCW;
            IntroShader.Effect = StandardShaders.Standard;
            IntroShader.LightingOn = false;
            IntroShader.MaterialStruct.Ambient.SetAs_White();
            IntroShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.Quad;
            IntroShader.Pass = 0;
            IntroShader.ZBuffer = ZBuffer.Read;
            IntroShader.AlphaTest = 0;
            IntroShader.Alpha = 1;

            IntroShader.Initialize(GameInstance.RenderController);

            IntroTextures = new int[IntroTextureNames.Length];
            for (int i = 0; i < IntroTextureNames.Length; i++)
            {
                IntroTextures[i] = GameInstance.RenderController.LoadStandardTexture(IntroTextureNames[i], 1);
            }
        }

        public override void Begin()
        {
        }

        public void Begin(InitializationInterface Initialization, Loading_Component Loading_Component)
        {
            this.Loading_Component = Loading_Component;

            if(DemoVersion)
            {
                BuyMe_Component = new BuyMe_Component();
            }

            IntroCurrent = 0;
            InitialRender = false;
            // Starting the timer at the end of the fade-in shows the first image at full alpha
            // straight away.
            IntroTimer = IntroTime_FadeIn;
            SetTexture();
            finished = false;
            // Cleared before the thread starts. Null means this run's players are not ready yet,
            // and several checks below wait on it.
            Running_Players = null;

            System.Threading.Thread th = new System.Threading.Thread(LoadPlayerThread);
            th.Start();
        }


        public override bool Finished
        {
            get 
            {
                // Needs all three: a confirm press or Initialized call, completed initialization,
                // and the last image on screen.
                return finished && Initialization.Initialized && IntroCurrent == IntroTextureNames.Length - 1;
            }
        }

        bool BuyMe_Component_Initialized;
        bool BuyMe_Component_Active;
        private void LoadPlayerThread()
        {
            try
            {
                // Loading runs on processor 5 at the highest priority while the render thread
                // keeps drawing the intro.
                System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Highest;

                if(BuyMe_Component!=null)
                {
                    BuyMe_Component.Init(GameInstance);
                    BuyMe_Component.Begin();
                    BuyMe_Component_Initialized = true;

                }

                SilenceController[] SpawnedCharacter = new SilenceController[2];
                SpawnedCharacter[0] = new SilenceController(0,GameInstance);
                SpawnedCharacter[0].Enabled = false;
                SpawnedCharacter[1] = new SilenceController(1,GameInstance);
                SpawnedCharacter[1].Enabled = false;
                // The array is published only after both controllers exist, so any reader that
                // sees it non-null sees both players, created disabled.
                Running_Players = SpawnedCharacter;




            }
            catch(System.Exception ex)
            {
                LoadingException = ex;
            }
        }

        

        private void SetTexture()
        {
            IntroShader.TextureID = IntroTextures[IntroCurrent];
        }

        public override void Dispose()
        {
            IntroShader.TextureID = -1;
            IntroShader.Dispose(GameInstance.RenderController);
            for (int i = 0; i < IntroTextures.Length; i++)
            {
                GameInstance.RenderController.FreeTexture(IntroTextures[i]);
            }
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
        }

        public override void Animate(float SecondsElapsed)
        {
        }
        System.Random Random = new System.Random();

        float debugTimer = 0;
        private void RenderAnimate(float SecondsElapsed)
        {
            debugTimer += SecondsElapsed;
       
            if (LoadingException != null)
            {
                throw LoadingException;
            }
            // On the final image the timer is held at 2, so Render keeps it at full alpha.
            if (IntroCurrent == IntroTextureNames.Length - 1)
            {
                IntroTimer = IntroTime_FadeIn;
                return;
            }

            

            float Timer = IntroTimer + SecondsElapsed;

            // With a buy-me screen pending, the second image jumps straight to the waiting image,
            // skipping index 2.
            if (IntroCurrent == IntroTextureNames.Length - 4 && DemoVersion && BuyMe_Component!=null)
            {
                IntroCurrent = IntroTextureNames.Length - 2;
                SetTexture();
            }
            if(IntroCurrent == IntroTextureNames.Length - 2)
            {
                // The waiting image is pinned at 4 seconds, where the fade-out formula gives alpha
                // 1, so it stays fully visible for as long as loading takes.
                Timer = IntroTime_FadeIn + IntroTime_HoldIn;
                if (BuyMe_Component != null && BuyMe_Component_Initialized)
                {
                    BuyMe_Component_Active = true;
                    BuyMe_Component.Animate(SecondsElapsed);
                    // The buy-me screen is ended and dropped once it finishes, or immediately if
                    // DemoVersion is off.
                    if (BuyMe_Component.Finished || !DemoVersion)
                    {
                        BuyMe_Component.End();
                        BuyMe_Component = null;
                        BuyMe_Component_Active = false;
                        BuyMe_Component_Initialized = false;
                    }
                }

                // Leaving the waiting image needs both the buy-me screen gone and the players
                // loaded. It then shows the final image and starts initialization.
                if (BuyMe_Component==null && Running_Players != null)
                {
                    IntroCurrent++;
                    SetTexture();
                    Initialization.BeginInitialize();
                }
            }
            else if (Timer > IntroTotalTime)
            {
                Timer = 0;

                if (IntroCurrent == IntroTextureNames.Length - 3)
                {
                    // The next image starts at 4 seconds rather than 0. If the buy-me screen is
                    // ready it is activated. Otherwise, if the players are already loaded,
                    // IntroCurrent is raised twice, going from index 2 straight to the final image
                    // and starting initialization.
                    Timer = IntroTime_FadeIn + IntroTime_HoldIn;

                    if (BuyMe_Component != null && BuyMe_Component_Initialized && DemoVersion)
                    {

                        BuyMe_Component_Active = true;
                    }
                    else if (Running_Players != null)
                    {
                        IntroCurrent++;
                        Initialization.BeginInitialize();
                    }
                }
                IntroCurrent++;
                SetTexture();
            }
            IntroTimer = Timer;
        }

        public override void Render(float SecondsElapsed)
        {
            RenderAnimate(SecondsElapsed);

            // While active, the buy-me screen replaces the intro image, and each frame sleeps 100
            // ms until the players exist.
            if (BuyMe_Component_Active)
            {
                BuyMe_Component.Render(SecondsElapsed);
                if (Running_Players == null)
                {
                    System.Threading.Thread.Sleep(100);
                }
                return;
            }


            // Alpha follows the phase. For example, IntroTimer 5 gives 1 - (5 - 4) / 2 = 0.5
            // during the fade-out.
            if (IntroTimer < IntroTime_FadeIn)
            {
                IntroShader.Alpha = IntroTimer / IntroTime_FadeIn;
            }
            else if (IntroTimer < IntroTime_FadeIn + IntroTime_HoldIn)
            {
                IntroShader.Alpha = 1;
                // Sleeping in the hold and hidden phases while players are still loading gives the
                // loader thread time to run.
                if (Running_Players == null && InitialRender)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            else if (IntroTimer < (IntroTime_FadeIn + IntroTime_HoldIn + IntroTime_FadeOut))
            {
                IntroShader.Alpha = 1 - (IntroTimer - (IntroTime_FadeIn + IntroTime_HoldIn)) / IntroTime_FadeOut;
            }
            else
            {
                IntroShader.Alpha = 0;
                if (Running_Players == null && InitialRender)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }

            InitialRender = true;

            GameInstance.RenderController.BeginRender_0_LinearDepth(BlackColor);

            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            GameInstance.RenderController.Render(IntroShader, FullScreenTransform);


            // Only the waiting image gets the animated loading indicator.
            if (IntroCurrent == IntroTextures.Length - 2)
            {
                Loading_Component.RenderAniLoad();
            }
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            // Start and A are ignored until the players are loaded.
            if (Running_Players == null)
            {
                return;
            }

            switch (Button)
            {
                case MadButtons.Start:
                case MadButtons.A:
                    finished = true;
                    break;
            }
        }

        public override void End()
        {
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
        }
        public override MainLoopStates MainLoopState
        {
            get { return MainLoopStates.Intro; }
        }



        public void Initialized()
        {
            if(Running_Players == null)
            {
                // A call that arrives before the players exist is treated as an error.
                throw new Exception("Intro logic error o8zdu");
            }

            finished = true;
        }
    }
}
