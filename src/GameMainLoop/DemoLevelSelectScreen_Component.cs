/*
 * Shows a full-screen level-select image over the current scene while music plays, and turns one
 * button press into a Result for the main loop to read. Init creates the music and builds an unlit
 * full-screen plane shader textured "SP_level_locked". Begin restarts the music and clears Result.
 * Finished turns true once ButtonDown sets Result. End stops the music and Dispose releases the
 * shader. Start or A always picks the first level, B goes back, X asks for a purchase, and Y sends
 * FriendMessage without leaving the screen.
 */
using System.Collections.Generic;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;
using EvteLor;
using Microsoft.Xna.Framework;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;

namespace GameMainLoop
{
    public class DemoLevelSelectScreen_Component : MainLoopComponent
    {
        private SoundWrapper LevelSelectMusic;
        private GameObjectCollections.Menu.GameMenu LevelSelectionMenu;
        private float AnaloguStickTimer;
        /// <summary>
        /// Only meaningful when Result is LevelChosen; it is not cleared by Begin.
        /// </summary>
        public Levels ChosenLevel;
        /// <summary>
        /// None means the screen is still running; any other value makes Finished true.
        /// </summary>
        public Results Result = Results.None;
        private ShaderInfo DemoLevelSelectShader;
        /// <summary>
        /// Holds the controller that pressed X, so the purchase can be tied to it; stays 0 until X
        /// is pressed and is not reset by Begin.
        /// </summary>
        public int PurchaseIndex = 0;

        public enum Results
        {
            None,
            Back,
            LevelChosen,
            Purchase
        }

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            LevelSelectMusic = new SoundWrapper(GameInstance, new EntityNameStruct("Level_select_music", null));

            DemoLevelSelectShader = new ShaderInfo();

            // The plane is drawn after every scene pass in Render, with lighting off and a white
            // ambient material.
            DemoLevelSelectShader.CullMode = CullMode.CullClockwiseFace;
            DemoLevelSelectShader.Effect = StandardShaders.MenuItemTextureColour;
            DemoLevelSelectShader.LightingOn = false;
            DemoLevelSelectShader.MaterialStruct.Ambient.SetAs_White();
            DemoLevelSelectShader.MeshPrimitive = MadPrimitives.Plane_Top1;
            DemoLevelSelectShader.Pass = 0;
            DemoLevelSelectShader.ZBuffer = ZBuffer.LinearDepth_ZTestZWriteAlwaysPass;
            // Alpha 1 with alpha test 0 draws the texture fully opaque.
            DemoLevelSelectShader.AlphaTest = 0;
            DemoLevelSelectShader.Alpha = 1;
            DemoLevelSelectShader.TextureName = "SP_level_locked";

            // Must run after all the settings above; Dispose later releases it through the same
            // RenderController.
            DemoLevelSelectShader.Initialize(GameInstance.RenderController);
        }

        public override void Begin()
        {
            // Reset and played again on every Begin, so each visit restarts the music; End stops
            // it.
            LevelSelectMusic.Reset();
            LevelSelectMusic.Play(true);

            // The component is reused between visits, so a Result left from the last visit would
            // make Finished true at once.
            Result = Results.None;
        }

        public override void Dispose()
        {
            DemoLevelSelectShader.Dispose(GameInstance.RenderController);
        }

        public override bool Finished
        {
            get { return this.Result == Results.None ? false : true; }
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
        }

        public override void Animate(float SecondsElapsed)
        {
        }

        public override void Render(float SecondsElapsed)
        {
            // The four scene passes run in order, each Begin call before its matching Draw; the
            // overlay is rendered last, so it covers the scene.
            GameInstance.RenderController.BeginRender_0_LinearDepth(MainLoopComponent.WhiteColor);

            GameInstance.Scene.Draw_0_Initial_LinearDepth(SecondsElapsed);

            GameInstance.RenderController.BeginRender_1_AlphaTest();
            GameInstance.Scene.Draw_1_AlphaTest();

            GameInstance.RenderController.BeginRender_2_Lighting();
            GameInstance.Scene.Draw_2_Lighting();

            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            GameInstance.Scene.Draw_3_AlphaBlend();

            GameInstance.RenderController.Render(DemoLevelSelectShader, MainLoopComponent.FullScreenTransform);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            switch (Button)
            {

                // Start and A do the same thing: only the first level can be chosen here.
                case MadButtons.Start:
                    {
                        ChosenLevel = Levels.sp_001_lvl_001;
                        Result = Results.LevelChosen;
                        break;
                    }
                case MadButtons.A:
                    {
                        ChosenLevel = Levels.sp_001_lvl_001;
                        Result = Results.LevelChosen;
                        break;

                    }
                case MadButtons.B:
                    {
                        Result = Results.Back;
                        break;
                    }
                case MadButtons.Y:
                    {
                        // Result stays None, so the screen keeps running after the message is
                        // sent.
                        MainLoopComponent.Initialization.SendFriendMessage(ControllerIndex, FriendMessage);
                        break;
                    }
                case MadButtons.X:
                    {
                        Result = Results.Purchase;
                        // Also records which controller asked, so the purchase can be made for
                        // that player.
                        PurchaseIndex = ControllerIndex;
                        break;
                    }
                // Back is ignored on this screen.
                case MadButtons.Back:
                    {
                        break;
                    }


            }
        }

        public override void End()
        {
            LevelSelectMusic.Stop();
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
        }

        public override MainLoopStates MainLoopState
        {
            get { return MainLoopStates.DemoLevelSelectScreen; }
        }
    }
}
