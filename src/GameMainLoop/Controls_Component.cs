/*
 * Shows one full-screen controls picture until B is pressed on any controller. Init builds the
 * shader with its texture given by name. Begin clears the finished flag so the screen can be shown
 * again, and Finished reports that flag to the main loop. Animate, AnimateController, End and
 * ButtonUp do nothing, so between frames the only change is the check for B.
 */
using System.Collections.Generic;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using EvteLor.Definitions.MadShaders;
using GameObjects;
using Base3DWrappers;
using GameObjectCollections;

namespace GameMainLoop
{
    public class Controls_Component : MainLoopComponent
    {
        ShaderInfo ControlsScreenShader;
        /// <summary>
        /// Set only by a B press and reset by Begin, and Finished returns it directly.
        /// </summary>
        bool finished;


        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            ControlsScreenShader = new ShaderInfo();
            ControlsScreenShader.CullMode = CullMode.CCW;
            ControlsScreenShader.Effect = StandardShaders.Standard;
            ControlsScreenShader.LightingOn = false;
            ControlsScreenShader.MaterialStruct.Ambient.SetAs_White();
            ControlsScreenShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.Quad;
            ControlsScreenShader.Pass = 0;
            ControlsScreenShader.ZBuffer = ZBuffer.Read;

            // The texture is given by name before Initialize, not loaded as an ID here, so Dispose
            // frees no texture separately.
            ControlsScreenShader.TextureName = "sp_controls";

            ControlsScreenShader.Initialize(GameInstance.RenderController);
        }

        public override void Begin()
        {
            finished = false;
        }

        public override void Dispose()
        {
            ControlsScreenShader.Dispose(GameInstance.RenderController);
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
        }

        public override void Animate(float SecondsElapsed)
        {
        }

        public override void Render(float SecondsElapsed)
        {
            // All four render stages are begun in order with nothing drawn between them. The quad
            // is then drawn over a white clear.
            GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);
            GameInstance.RenderController.BeginRender_1_AlphaTest();
            GameInstance.RenderController.BeginRender_2_Lighting();
            GameInstance.RenderController.BeginRender_3_AlphaBlend();

            GameInstance.RenderController.Render(ControlsScreenShader, FullScreenTransform);
        }

        public override bool Finished
        {
            get { return finished; }
        }
        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            // ControllerIndex is not checked, so any controller can leave this screen.
            switch (Button)
            {
                case MadButtons.B:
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
            get { return MainLoopStates.Controls; }
        }
    }
}
