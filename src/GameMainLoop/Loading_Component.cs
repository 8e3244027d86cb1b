/*
 * Shows a loading screen while a level loads on a background thread, then waits for a Start press.
 * Begin(Levels) resets the flags, drops any previous loading-screen manager and starts the thread.
 * The thread clears the scene, loads the level, re-adds the players and a camera, and records
 * timings. It sets LoadingFinished as its last step, or stores an exception for Animate to
 * rethrow. Meanwhile Render draws either the built-in images or the level's own loading screens,
 * which reach it through OnLoadingScreensReady, and Finished needs both a completed load and the
 * Start press that sets PlayerReady.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GameObjectCollections;
using GameObjectCollections.Level;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using GameObjectCollections.Level.LoadingScreens;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using GameObjects;
using GameObjects.Camera;
using GameObjects.Entity;
using Utilities;

namespace GameMainLoop
{
    public class Loading_Component : MainLoopComponent
    {
        /////////////////////////////////////////////////////
        //Debug Values
        /////////////////////////////////////////////////////

        public static bool DebugInfoDisplay = false;
        /// <summary>
        /// Has nine placeholders, filled in LoadLevelThread from the TimeProbe timers of the same
        /// names in this order. Each value shows seconds to one decimal place.
        /// </summary>
        const string LoadingResultsFormatString =
            "TotalLoadTime {0:0.0}\r\n" +
            "AniLoad {1:0.0}\r\n" +
            "LoadTime_Initial {2:0.0}\r\n" +
            "LoadTime_PreLoad {3:0.0}\r\n" +
            "LoadTime_TexturesPreLoad {4:0.0}\r\n" +
            "LoadTime_MeshPreLoad {5:0.0}\r\n" +
            "LoadTime_PhysMeshPreLoad {6:0.0}\r\n" +
            "LoadTime_LevelLoad {7:0.0}\r\n" +
            "LoadTime_SceneLoad {8:0.0}";

        /////////////////////////////////////////////////////
        //Root Values
        /////////////////////////////////////////////////////

        private EvteLor.Definitions.MadShaders.ShaderInfo InitialLoadingShader;
        /// <summary>
        /// Placement of the animated loading icon, built in Init and used by RenderAniLoad.
        /// </summary>
        Base3DWrappers.MatrixClass AniLoadingTransform = Base3DWrappers.MatrixClass.Create();
        /// <summary>
        /// Placement of the now_loading overlay that is drawn while the level's loading screens
        /// play.
        /// </summary>
        Base3DWrappers.MatrixClass LoadingOverlayTransform = Base3DWrappers.MatrixClass.Create();

        /// <summary>
        /// Written by the loading thread and read by the main loop.
        /// </summary>
        private bool LoadingFinished;
        private bool PlayerReady;
        private Levels LoadLevel;
        /// <summary>
        /// Set by the loading thread on failure; Animate rethrows it on the main loop.
        /// </summary>
        Exception LoadingException = null;
        /// <summary>
        /// Texture IDs from LoadStandardTexture. They stay -1 until Init and are freed in Dispose.
        /// </summary>
        int LoadingTexture = -1;
        int LoadingFinishedTexture = -1;

        /// <summary>
        /// Each Press Start vector is the sum of a fixed base and a pulsing offset, and Render
        /// recomputes them every frame.
        /// </summary>
        Vector2Class PressStartBase_TextSize = new Vector2Class();
        Vector2Class PressStartBase_TextLetterSize = new Vector2Class();
        Vector2Class PressStartBase_TextLocation = new Vector2Class();

        Vector2Class PressStartOffset_TextSize = new Vector2Class();
        Vector2Class PressStartOffset_TextLetterSize = new Vector2Class();
        Vector2Class PressStartOffset_TextLocation = new Vector2Class();

        Vector2Class PressStart_TextSize = new Vector2Class();
        Vector2Class PressStart_TextLetterSize = new Vector2Class();
        Vector2Class PressStart_TextLocation = new Vector2Class();

        /// <summary>
        /// Phase of the Press Start pulse. Animate wraps it by PressStart_Time, which Render sets
        /// to 2 seconds.
        /// </summary>
        float PressStart_Timer = 0.0f;
        float PressStart_Time = 3.0f;

        EvteLor.Definitions.MadShaders.ShaderInfo AniLoadingShader;
        EvteLor.Definitions.MadShaders.ShaderInfo LoadingOverlayShader;

        static EntityNameStruct Loading_FontName = new EntityNameStruct("MojiFont", null);
        static Vector2Class Loading_TextLocation = new Vector2Class(-1.0f, 0.95f);
        static Vector2Class Loading_TextSize = new Vector2Class(2f, 0.3f);
        static Vector2Class LoadingResults_TextLocation = new Vector2Class(-1.0f, 0.65f);
        static Vector2Class LoadingResults_TextSize = new Vector2Class(2f, 1.5f);
        static Vector2Class Loading_TextLetterSize = new Vector2Class(0.1f, 0.13f);

        bool FinishOverride = false;

        GameObjectCollections.Level.LoadingScreens.LoadingScreenManager LoadingScreenManager;
        /// <summary>
        /// Item count that arrives with the loading screens and is added to the percentage
        /// denominator in Render.
        /// </summary>
        int LoadCount;
        /// <summary>
        /// Becomes true when OnLoadingScreensReady runs. Until then Render shows a ? in place of
        /// the percentage.
        /// </summary>
        bool LoadingActive;
        bool InitialRender;
        string LoadingResultsString;


        /////////////////////////////////////////////////////
        //Root Functions
        /////////////////////////////////////////////////////

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            MatrixClass ScaleMatrix = MatrixClass.Create();
            LoadingTexture = GameInstance.RenderController.LoadStandardTexture("MENU_Loading_Screen_Initial", 1);
            LoadingFinishedTexture = GameInstance.RenderController.LoadStandardTexture("MENU_Loading_Screen_loaded", 1);

            // Draws the full-screen still image. Its TextureID is not set here; Render switches it
            // each frame between the loading texture and the loaded texture.
            InitialLoadingShader = new EvteLor.Definitions.MadShaders.ShaderInfo();
            InitialLoadingShader.CullMode = EvteLor.Definitions.MadShaders.CullMode.None;
            InitialLoadingShader.Effect = EvteLor.Definitions.MadShaders.StandardShaders.SkinningGameObjects;
            InitialLoadingShader.LightingOn = false;
            InitialLoadingShader.MaterialStruct.Ambient.SetAs_White();
            InitialLoadingShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.TriangleStrip;
            InitialLoadingShader.Pass = 0;
            InitialLoadingShader.ZBuffer = EvteLor.Definitions.MadShaders.ZBuffer.ReadWrite;
            InitialLoadingShader.Initialize(GameInstance.RenderController);

            LoadingOverlayShader = new EvteLor.Definitions.MadShaders.ShaderInfo();
            LoadingOverlayShader.CullMode = EvteLor.Definitions.MadShaders.CullMode.None;
            LoadingOverlayShader.Effect = EvteLor.Definitions.MadShaders.StandardShaders.SkinningGameObjects;
            LoadingOverlayShader.LightingOn = false;
            LoadingOverlayShader.MaterialStruct.Ambient.SetAs_White();
            LoadingOverlayShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.TriangleStrip;
            LoadingOverlayShader.Pass = 0;
            LoadingOverlayShader.ZBuffer = EvteLor.Definitions.MadShaders.ZBuffer.ReadWrite;
            LoadingOverlayShader.AlphaTest = 0.1f;
            LoadingOverlayShader.Initialize(GameInstance.RenderController);
            LoadingOverlayShader.TextureID = GameInstance.RenderController.LoadStandardTexture("now_loading", 1);

            // The translation is set first and then replaced by its product with the scale,
            // combining the 0.6 by 0.2 size with the (-0.6, -0.8) offset.
            ScaleMatrix.SetAs_Scaling(0.6f, 0.2f, 1.0f);
            LoadingOverlayTransform.SetAs_Translation(-0.6f, -0.8f, 0.0f);
            LoadingOverlayTransform.SetAs_Multiply(ScaleMatrix, LoadingOverlayTransform);

            AniLoadingShader = new EvteLor.Definitions.MadShaders.ShaderInfo();
            AniLoadingShader.CullMode = EvteLor.Definitions.MadShaders.CullMode.None;
            AniLoadingShader.Effect = EvteLor.Definitions.MadShaders.StandardShaders.AnimatedTextureSingle;
            AniLoadingShader.LightingOn = false;
            AniLoadingShader.MaterialStruct.Ambient.SetAs_White();
            AniLoadingShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.TriangleStrip;
            AniLoadingShader.Pass = 0;
            AniLoadingShader.ZBuffer = EvteLor.Definitions.MadShaders.ZBuffer.ReadWrite;
            // The animated texture effect receives its base texture and frame rate through these
            // extras. The key and value lists are parallel, so AnimatedFrameRate pairs with 0.1.
            AniLoadingShader.Extra_TextureNames = new Dictionary<string, string>();
            AniLoadingShader.Extra_TextureNames["AnimatedTextureBase"] = "load_shark";
            AniLoadingShader.Extra_Floats_Keys = new List<string>();
            AniLoadingShader.Extra_Floats_Keys.Add("AnimatedFrameRate");
            AniLoadingShader.Extra_Floats_Values = new List<float>();
            AniLoadingShader.Extra_Floats_Values.Add(0.1f);
            AniLoadingShader.Initialize(GameInstance.RenderController);
            AniLoadingShader.AlphaTest = 0.1f;

            Vector3Class TempVector = Vector3Class.Create();
            // The icon's width reuses AnaloguStickMin and its height is 0.4. It is then placed at
            // (-0.05, -0.73) using the same translate-then-multiply pattern.
            TempVector.SetValue(AnaloguStickMin, 0.4f, 1.0f);
            ScaleMatrix.SetAs_Scaling(TempVector);
            TempVector.SetValue(-0.05f, -0.73f, 0);
            AniLoadingTransform.SetAs_Translation(TempVector);
            AniLoadingTransform.SetAs_Multiply(ScaleMatrix, AniLoadingTransform);
        }

        public override bool Finished
        {
            get { return LoadingFinished && PlayerReady; }
        }

        /// <summary>
        /// Starts no load. LoadingFinished is set true at once, so only the Press Start prompt
        /// remains, and an existing manager is reset rather than replaced.
        /// </summary>
        public override void Begin()
        {
            FinishOverride = false;
            LoadingFinished = true;
            PlayerReady = false;
            InitialRender = false;

            if (LoadingScreenManager == null)
            {
            }
            else
            {
                LoadingScreenManager.Reset();
            }
        }
        /// <summary>
        /// The old manager is disposed and nulled so Render falls back to the built-in images until
        /// the new level supplies its own screens. CurrentLoadingCount is cleared before the thread
        /// starts so no count carries over from the previous load.
        /// </summary>
        public void Begin(Levels Level)
        {
            FinishOverride = false;
            LoadingFinished = false;
            PlayerReady = false;
            InitialRender = false;
            this.LoadLevel = Level;
            LoadCount = 0;
            LoadingActive = false;
            if (LoadingScreenManager != null)
            {
                LoadingScreenManager.Dispose();
                LoadingScreenManager = null;
            }

            GameInstance.CurrentLoadingCount_Clear();
            BeginLoadingThread();
        }

        public override void Dispose()
        {
            // TextureID only ever holds LoadingTexture or LoadingFinishedTexture, and the
            // FreeTexture calls below release both. That is why it is cleared before the shader is
            // disposed.
            InitialLoadingShader.TextureID = -1;
            InitialLoadingShader.Dispose(GameInstance.RenderController);
            LoadingOverlayShader.Dispose(GameInstance.RenderController);
            GameInstance.RenderController.FreeTexture(LoadingFinishedTexture);
            GameInstance.RenderController.FreeTexture(LoadingTexture);
            if (LoadingScreenManager != null)
            {
                LoadingScreenManager.Dispose();
            }
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
        }

        public override void Animate(float SecondsElapsed)
        {
            // A failure on the loading thread surfaces here on the main loop, as a new exception
            // whose message holds the original exception's text and stack trace.
            if (LoadingException != null) throw new Exception(LoadingException.ToString());

            if (LoadingScreenManager != null)
            {
                LoadingScreenManager.Animate(SecondsElapsed);
            }

            // in debug mode if the next level loaded take control back to the game
            if (LoadingFinished && DebugContinuousLevelMode)
            {
                if (LoadingScreenManager != null)
                {
                    LoadingScreenManager.IsFinished = true;
                }
                // Setting PlayerReady without a Start press lets Finished turn true by itself.
                PlayerReady = true;
            }

            PressStart_Timer += SecondsElapsed;

            if (PressStart_Timer > PressStart_Time)
            {
                // Subtracting keeps the remainder instead of zeroing the timer. For example, with
                // PressStart_Time 2 a timer of 2.1 becomes 0.1.
                PressStart_Timer -= PressStart_Time;
            }


        }

        /// <summary>
        /// Callback passed to GameLevel.LoadLevel. It hands the level's loading-screen manager and
        /// item count to Render, and LoadingActive lets Render show progress instead of the ?
        /// placeholder.
        /// </summary>
        private void OnLoadingScreensReady(LoadingScreenManager LoadingScreenManager,int LoadCount)
        {
            this.LoadingScreenManager = LoadingScreenManager;
            this.LoadCount = LoadCount;
            LoadingActive = true;
        }

        public override void Render(float SecondsElapsed)
        {
            //Just a brief pause to avoid gpu issues
            if (!LoadingFinished && InitialRender)
            {
                if (LoadingScreenManager != null && LoadingScreenManager.IsFinished == false)
                {
                    System.Threading.Thread.Sleep(100);
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            // Set after the pause check, so the first frame after a Begin is drawn without a
            // delay.
            InitialRender = true;
            GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);
            GameInstance.RenderController.BeginRender_3_AlphaBlend();

            // Draws the still image and animated icon while there is no manager or its screens
            // have finished. Otherwise the manager draws its own screens.
            if (LoadingScreenManager == null || LoadingScreenManager.IsFinished)
            {
                if (LoadingFinished)
                {
                    InitialLoadingShader.TextureID = LoadingFinishedTexture;
                }
                else
                {
                    InitialLoadingShader.TextureID = LoadingTexture;
                }

                GameInstance.RenderController.Render(InitialLoadingShader, FullScreenTransform);


                RenderAniLoad();
            }
            else
            {
                LoadingScreenManager.Render();
            }

            if (LoadingFinished)
            {
                // Once loading is done, the pulsing prompt is shown unless level loading screens
                // are still playing. DebugInfoDisplay forces the prompt and adds the timing
                // breakdown.
                if (DebugInfoDisplay || LoadingScreenManager == null || LoadingScreenManager.IsFinished)
                {
                    PressStartBase_TextSize.SetValue(1.0f, AnaloguStickMin);
                    PressStartBase_TextLetterSize.SetValue(0.1f, 0.13f);
                    PressStartBase_TextLocation.SetValue(-0.5f, 0.95f);

                    PressStart_Time = 2.0f;

                    // OffsetScale runs from 0 to 1 and back over one 2 second cycle. At timer 0.5,
                    // sin(pi/2) is 1, so the size becomes (1.4, AnaloguStickMin + 0.07) and x
                    // shifts to -0.7. At timer 1.5 the offset is 0 and the base values apply.
                    float OffsetScale = 0.5f + 0.5f * FloatMath.Sin(2.0f * FloatMath.PI * PressStart_Timer / PressStart_Time);

                    PressStartOffset_TextSize.SetValue(OffsetScale * 0.4f, OffsetScale * 0.07f);
                    PressStartOffset_TextLetterSize.SetValue(OffsetScale * 0.01f, OffsetScale * 0.013f);
                    PressStartOffset_TextLocation.SetValue(OffsetScale * -0.2f, OffsetScale * 0.0f);

                    PressStart_TextSize.SetAs_Add(PressStartBase_TextSize, PressStartOffset_TextSize);
                    PressStart_TextLetterSize.SetAs_Add(PressStartBase_TextLetterSize, PressStartOffset_TextLetterSize);
                    PressStart_TextLocation.SetAs_Add(PressStartBase_TextLocation, PressStartOffset_TextLocation);

                    GameInstance.Scene.RenderText("Press Start To Begin", "WhiteParticle2", Loading_FontName,
                        PressStart_TextLocation, PressStart_TextSize, PressStart_TextLetterSize, true, true);

                    if (DebugInfoDisplay)
                    {
                        GameInstance.Scene.RenderText(LoadingResultsString, "WhiteParticle2", Loading_FontName, LoadingResults_TextLocation, LoadingResults_TextSize, Loading_TextLetterSize, true, true);
                    }
                }
                // Returning here stops any progress text from being drawn once loading has
                // finished.
                return;
            }

            // Before OnLoadingScreensReady runs there is no item count yet, so a ? is drawn
            // instead of a percentage.
            if (LoadingActive == false)
            {
                if (DebugInfoDisplay || LoadingScreenManager == null || LoadingScreenManager.IsFinished)
                {
                    GameInstance.Scene.RenderText("?", "WhiteParticle2", Loading_FontName, Loading_TextLocation, Loading_TextSize, Loading_TextLetterSize, true, true);
                    return;
                }
            }

            if (DebugInfoDisplay)
            {
                string space = "              ";
                int factor = 5;
                // Each pre-load step weighs five times as much as another loaded item. Example:
                // PreLoadCounter 2 of PreLoadTotal 4, CurrentLoadingCount 10 and LoadCount 30 give
                // 100 * (10 + 10) / (20 + 30) = 40, and integer division drops any fraction.
                int percentage = (100 * ((factor * GameLevel.PreLoadCounter) + GameInstance.CurrentLoadingCount)) / (factor * GameLevel.PreLoadTotal + LoadCount);
                GameInstance.Scene.RenderText(string.Format("{0}{1} of {2} ({3}), {4}%",
                                                            space,
                                                           (GameLevel.PreLoadCounter + GameInstance.CurrentLoadingCount),
                                                           GameLevel.PreLoadTotal + LoadCount,
                                                           GameInstance.CurrentLoadingObject,
                                                           percentage),
                                                           "WhiteParticle2", Loading_FontName, Loading_TextLocation, Loading_TextSize, Loading_TextLetterSize, true, true);

            }
            else
            {
                if (LoadingScreenManager == null || LoadingScreenManager.IsFinished)
                {
                    int factor = 5;
                    int percentage = (100 * ((factor * GameLevel.PreLoadCounter) + GameInstance.CurrentLoadingCount)) / (factor * GameLevel.PreLoadTotal + LoadCount);
                    GameInstance.Scene.RenderText(string.Format("{0}%", percentage),
                                                    "WhiteParticle2", Loading_FontName, Loading_TextLocation, Loading_TextSize, Loading_TextLetterSize, true, true);
                }
                else
                {

                    // While the level's loading screens are still playing, only the now_loading
                    // overlay is drawn over them, with no percentage.
                    if (!LoadingFinished && LoadingScreenManager != null && LoadingScreenManager.IsFinished == false)
                    {
                        GameInstance.RenderController.Render(LoadingOverlayShader, LoadingOverlayTransform);
                    }


                }
            }
        }

        public void RenderAniLoad()
        {
            GameInstance.RenderController.Render(AniLoadingShader, AniLoadingTransform);
        }


        /// <summary>
        /// Leaving the state stops any loading screens, flushes the renderer, and then clears
        /// GlobalLoadLock.
        /// </summary>
        public override void End()
        {
            if (LoadingScreenManager != null)
            {
                LoadingScreenManager.Stop();
            }

            //Add extra flush to remove GX errors
            GameInstance.RenderController.Flush();

            Base3DWrappers.GlobalTempValues.GlobalLoadLock = false;
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            switch (Button)
            {
                case MadButtons.Start:
                    // Start is ignored until the level has loaded.
                    if (LoadingFinished)
                    {
                        // Whichever controller presses Start becomes player 0. The controller map
                        // is reset, the controller is checked for login, and both the player and
                        // the map are then pointed at it.
                        MainLoopComponent.ResetControllerPlayerMap();
                        MainLoopComponent.Initialization.ControllerLoginCheck(ControllerIndex);
                        Running_Players[0].SetControllerIndex(ControllerIndex);
                        ControllerPlayerMap[ControllerIndex] = 0;

                        FinishOverride = true;
                        PlayerReady = true;
                    }
                    break;
                default:
                    //No Code
                    break;
            }
        }

        #region LoadingLevel
        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
            //No Code
        }
        /// <summary>
        /// Each call starts a new thread that is never joined. The main loop learns the outcome
        /// only through LoadingFinished or LoadingException.
        /// </summary>
        private void BeginLoadingThread()
        {
            System.Threading.Thread LoadingThread = new System.Threading.Thread(LoadLevelThread);
            LoadingThread.Start();



        }

        private void LoadLevelThread()
        {
            try
            {

                System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

                // Clears earlier timings so LoadingResultsString describes this load only.
                TimeProbe.ClearAll();

                // Players are detached and disabled before the scene is cleared, and re-added
                // after the level loads, so the same player objects carry over between levels.
                for (int q = 0; q < Running_Players.Length; q++)
                {
                    if (GameInstance.Scene.ContainsNode(Running_Players[q]))
                    {
                        GameInstance.Scene.RemoveNode(Running_Players[q]);
                    }
                    Running_Players[q].Enabled = false;
                }

                GameInstance.Scene.Clear(true, true);
                GameInstance.CurrentLoadingCount_Clear();

                string LevelName = LoadLevel.ToString();

                TimeProbe.start("TotalLoadTime", TimeProbe.GetTimeInSeconds());

                // This timer is started and ended at once, so it records close to zero.
                TimeProbe.start("LoadTime_Initial", TimeProbe.GetTimeInSeconds());
                TimeProbe.end("LoadTime_Initial", false, TimeProbe.GetTimeInSeconds());

                var entityName = new EntityNameStruct(LevelName, "Level\\Survival_Pack_One");

                // Load Survival Pack One level
                var gameLevel = GameLevel.LoadLevel(GameInstance, entityName, CollectionTypes.Level, false, true, true, OnLoadingScreensReady);

                // Copies the level's spawn position into the shared CharacterStartPosition.
                MainLoopComponent.CharacterStartPosition.SetValue(gameLevel.CharacterStartPosition);
                for (int q = 0; q < Running_Players.Length; q++)
                {
                    GameInstance.Scene.AddNode(Running_Players[q]);
                }

                GameInstance.Scene.Animate(0.0f);

                GameInstance.Scene.TrimQuadrants();

                // A new camera container is added and activated only after the level and the
                // players are in the scene.
                GameInstance.Scene.AddNode(new CameraContainer(GameInstance, 1.0f, -1));
                GameInstance.Scene.CameraContainer.Activate();

                GameInstance.Scene.Animate(0.0f);
                // The forced collection runs before TotalLoadTime ends, so its cost counts in the
                // total.
                System.GC.Collect();
                TimeProbe.end("TotalLoadTime", false, TimeProbe.GetTimeInSeconds());

                LoadingResultsString = string.Format(LoadingResultsFormatString,
                                                    TimeProbe.Seconds("TotalLoadTime"),
                                                    TimeProbe.Seconds("AniLoad"),
                                                    TimeProbe.Seconds("LoadTime_Initial"),
                                                    TimeProbe.Seconds("LoadTime_PreLoad"),
                                                    TimeProbe.Seconds("LoadTime_TexturesPreLoad"),
                                                    TimeProbe.Seconds("LoadTime_MeshPreLoad"),
                                                    TimeProbe.Seconds("LoadTime_PhysMeshPreLoad"),
                                                    TimeProbe.Seconds("LoadTime_LevelLoad"),
                                                    TimeProbe.Seconds("LoadTime_SceneLoad"));

                // Set only after every other step, including LoadingResultsString, which Render
                // displays once this is true.
                LoadingFinished = true;
            }
            catch (Exception e)
            {
                // LoadingFinished stays false, so Finished cannot become true, and Animate
                // rethrows this exception on its next call.
                LoadingException = e;
            }
        }
        #endregion

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
            //NoCode
        }

        public override MainLoopStates MainLoopState
        {
            get { return MainLoopStates.Loading; }
        }



    }
}
