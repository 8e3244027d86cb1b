/*
 * Runs a yes/no quit confirmation that only the controller passed to Begin(int) can drive. The
 * shader's current texture is both what is drawn and the selection state: D-pad or analogue input
 * swaps it between the No and Yes textures, and A or Start turns it into Result, which makes
 * Finished true. Init must run before Begin(int), since Begin(int) writes to the shader that Init
 * creates. Animate must run every frame for the analogue rate limiting to work.
 */
using System;
using System.Collections.Generic;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Base3DWrappers;
using GameObjects;

namespace GameMainLoop
{
    public class ConfirmQuit_Component : MainLoopComponent
    {
        /// <summary>
        /// Texture IDs set by Init. ButtonDown compares the shader's TextureID with YesTexture to
        /// decide the result, so these two must stay distinct.
        /// </summary>
        int YesTexture;
        int NoTexture;
        ShaderInfo ConfirmQuitShader;
        /// <summary>
        /// Counts down by frame time. Stick input can only change the selection while it is below
        /// zero, which stops one held push from flipping the choice every frame.
        /// </summary>
        float AnaloguStickTimer;

        /// <summary>
        /// Stays None until a choice is confirmed, and Begin(int) resets it to None.
        /// </summary>
        public Results Result;
        public enum Results
        {
            None,
            Resume,
            Quit
        }


        /// <summary>
        /// AnimateController and ButtonDown ignore input from every other controller.
        /// </summary>
        int QuittingControllerIndex;

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            ConfirmQuitShader = new ShaderInfo();
            ConfirmQuitShader.CullMode = CullMode.CCW;
            ConfirmQuitShader.Effect = StandardShaders.Standard;
            ConfirmQuitShader.LightingOn = false;
            ConfirmQuitShader.MaterialStruct.Ambient.SetAs_White();
            ConfirmQuitShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.Quad;
            ConfirmQuitShader.Pass = 0;
            ConfirmQuitShader.ZBuffer = ZBuffer.Read;

            ConfirmQuitShader.Initialize(GameInstance.RenderController);
            YesTexture = GameInstance.RenderController.LoadStandardTexture("MENU_Confirm_quit_YES", 0);
            NoTexture = GameInstance.RenderController.LoadStandardTexture("MENU_Confirm_quit_NO", 0);
        }

        public override void Begin()
        {
        }

        public void Begin(int QuittingControllerIndex)
        {
            this.QuittingControllerIndex = QuittingControllerIndex;
            // Starting on the No texture means an immediate A or Start resumes rather than quits.
            ConfirmQuitShader.TextureID = NoTexture;
            Result = Results.None;
        }


        public override void End()
        {
        }

        public override bool Finished
        {
            get 
            {
                if (Result == Results.None)
                    return false;
                return true;
            }
        }

        public override void Dispose()
        {
            // Detaches the texture before disposing the shader, then frees both textures. The
            // shader is nulled, so no method that uses it may be called after Dispose.
            ConfirmQuitShader.TextureID=-1;
            ConfirmQuitShader.Dispose(GameInstance.RenderController);
            ConfirmQuitShader = null;
            GameInstance.RenderController.FreeTexture(NoTexture);
            GameInstance.RenderController.FreeTexture(YesTexture); 
        }

        public override void Animate(float SecondsElapsed)
        {
            // AnimateController sets AnalogueActive when the stick is pushed. If no push was seen
            // since the last Animate, the timer is put back to 0 instead of counting further down,
            // and the flag is then cleared for the next frame.
            AnaloguStickTimer-=SecondsElapsed; 
            if(AnalogueActive == false)
                AnaloguStickTimer=0;
            AnalogueActive = false;
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
            if (ControllerIndex != QuittingControllerIndex)
                return;

            // Both axes are summed. A diagonal such as X = 0.5, Y = -0.5 gives 0 and changes
            // nothing, while X = 0, Y = 0.8 gives 0.8 and selects No if that exceeds
            // AnaloguStickMin.
            float Sum = AnalogueStick.Y+AnalogueStick.X;

            if (AnaloguStickTimer < 0)
            {
                if (Sum > AnaloguStickMin)
                {
                    ConfirmQuitShader.TextureID = NoTexture;
                    // Re-arming the timer holds off the next change for
                    // AnalogueStickSampleInterval.
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
                else if (Sum < -AnaloguStickMin)
                {
                    ConfirmQuitShader.TextureID = YesTexture;
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
            }            
            
            else if (Math.Abs(Sum)>=AnaloguStickMin)
            {
                // While the timer is not below zero, a deflected stick still sets AnalogueActive,
                // so Animate keeps counting down instead of resetting to 0.
                AnalogueActive = true;
            }
        }

        public override void Render(float SecondsElapsed)
        {
            // Only the depth and alpha-blend stages are begun, and the full-screen quad is drawn
            // over a white clear.
            GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);

            GameInstance.RenderController.BeginRender_3_AlphaBlend();

            GameInstance.RenderController.Render(ConfirmQuitShader, FullScreenTransform);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            if (ControllerIndex != QuittingControllerIndex)
                return;

            switch (Button)
            {
                case MadButtons.DPadLeft:
                case MadButtons.DPadUp:
                    ConfirmQuitShader.TextureID = NoTexture;
                    break;

                case MadButtons.DPadRight:
                case MadButtons.DPadDown:
                    ConfirmQuitShader.TextureID = YesTexture;
                    break;

                case MadButtons.Start:
                case MadButtons.A:
                    // The displayed texture decides the outcome: Yes quits, and anything else
                    // resumes.
                    if (ConfirmQuitShader.TextureID == YesTexture)
                    {
                        Result = Results.Quit;
                    }
                    else
                    {
                        Result = Results.Resume;
                    }
                    break;
            }
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
        }

        public override MainLoopStates MainLoopState
        {
            get { return MainLoopStates.ConfirmQuit; }
        }
    }
}
