/*
 * After the player dies, plays a final death sound over a full-screen image, then shows a Yes/No
 * menu whose choice becomes Result. The image phase lasts until the sound has stopped and a 3
 * second countdown has run out; while either holds, Animate, AnimateController and ButtonDown
 * ignore input and Render draws the image instead of the menu. Stick navigation is rate-limited by
 * a timer that Animate zeroes whenever no stick input was flagged. Choosing Yes clears the
 * controller-to-player map and binds the pressing controller to player 0 before asking for a
 * restart.
 */
using System.Resources;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.CharacterController.Silence;
using GameObjectCollections.Menu;
using GameObjects;
using GameObjects.Entity;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;

namespace GameMainLoop
{
    public class DeathMenu_Component:MainLoopComponent
    {
        /// <summary>
        /// Outcome read through Finished; None keeps the component running.
        /// </summary>
        public enum  Results
        {
            None,
            Restart,
            Quit
        }

        private GameMenu DeathMenu;
        /// <summary>
        /// Counts down between stick-driven cursor moves; a move happens only while it is below
        /// zero.
        /// </summary>
        private float AnaloguStickTimer;
        private SoundWrapper FinalDeathSound;
        private ShaderInfo PreMenuShader;

        private const float PreMenuTime = 3;
        private float PreMenuTimer;

        public Results Result;

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            // The menu, sound and shader are created once here and kept across Begin calls;
            // Dispose releases all three.
            DeathMenu = (GameMenu)BaseCollection.Create(GameInstance, new EntityNameStruct("DeathMenu", System.IO.Path.Combine(CollectionTypes.Menu.ToString(), "survivalpack1")), CollectionTypes.Menu);
            FinalDeathSound = new SoundWrapper(GameInstance, new EntityNameStruct("final_death_sound", (string)null));

            PreMenuShader = new ShaderInfo();
            PreMenuShader.CullMode = CullMode.None;
            PreMenuShader.Effect = StandardShaders.PositionTexture;
            PreMenuShader.LightingOn = false;
            PreMenuShader.MaterialStruct.Ambient.SetAs_White();
            PreMenuShader.ZBuffer = ZBuffer.ReadWrite;

            PreMenuShader.TextureName = "final_death_screen";
            PreMenuShader.MeshPrimitive = MadPrimitives.Quad;
            PreMenuShader.Initialize(GameInstance.RenderController);
        }

        public override void Dispose()
        {
            PreMenuShader.Dispose(GameInstance.RenderController);
            FinalDeathSound.Dispose();
            DeathMenu.Dispose();
            DeathMenu = null;
        }

        public override void Begin()
        {
            // Each Begin restarts the sound and the 3 second image phase, puts the cursor on Yes
            // and clears the previous result.
            FinalDeathSound.Reset();
            FinalDeathSound.Play(false);
            DeathMenu.SetCursor("Yes");
            Result = Results.None;
            PreMenuTimer = PreMenuTime;
        }

        public override void Animate(float SecondsElapsed)
        {
            // The countdown runs even while the sound plays, so the image phase ends when both the
            // sound and the timer are done, whichever is later.
            PreMenuTimer -= SecondsElapsed;
            if(FinalDeathSound.IsPlaying || PreMenuTimer > 0)
                return;

            DeathMenu.Animate(SecondsElapsed);

            AnaloguStickTimer -= SecondsElapsed;

            // When no stick input was flagged since the last Animate, the timer is clamped to zero
            // so a new push is not held back by the rest of the half-second interval.
            if(!AnalogueActive)
                AnaloguStickTimer = 0;

            // Cleared every frame; AnimateController sets it again while the stick is held.
            AnalogueActive = false;
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
            if(FinalDeathSound.IsPlaying || PreMenuTimer > 0)
                return;

            // Both axes are summed into one value, so pushing up or right counts positive: X 0.2
            // and Y 0.2 give 0.4, above 0.3, and move with MoveCursor(false). Opposite pushes
            // cancel, since X 0.5 with Y -0.5 gives 0.
            float AnalogueTotal = AnalogueStick.Y + AnalogueStick.X;

            if(AnaloguStickTimer < 0)
            {
                if (AnalogueTotal > AnaloguStickMin)
                {
                    DeathMenu.MoveCursor(false);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                    return;
                }
                else if (AnalogueTotal < -AnaloguStickMin)
                {
                    DeathMenu.MoveCursor(true);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                    return;
                }
            }
            else
                if (System.Math.Abs(AnalogueTotal) >= AnaloguStickMin)
                    AnalogueActive = true;

        }

        public override bool Finished
        {
            get{return Result != Results.None;}
        }

        public override void Render(float SecondsElapsed)
        {
            GameInstance.RenderController.BeginRender_0_LinearDepth( WhiteColor );
            GameInstance.RenderController.BeginRender_3_AlphaBlend();

            // Uses the same condition as the input handlers, so the image is drawn exactly while
            // input is ignored.
            if(FinalDeathSound.IsPlaying || PreMenuTimer > 0)
            {
                GameInstance.RenderController.Render(PreMenuShader, FullScreenTransform);
            }
                else DeathMenu.DrawAll(false);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            if(FinalDeathSound.IsPlaying || PreMenuTimer > 0)
                return;

            switch (Button)
            {
                case MadButtons.DPadDown:
                case MadButtons.DPadRight:
                    DeathMenu.MoveCursor(true);
                    break;

                case MadButtons.DPadUp:
                case MadButtons.DPadLeft:
                    DeathMenu.MoveCursor(false);
                    break;

                case MadButtons.Start:
                case MadButtons.A:

                    // The map is cleared for every confirm press, before the selected item is
                    // checked, including when Quit is chosen.
                    ResetControllerPlayerMap();

                    if (DeathMenu.SelectedItemName == "Yes")
                    {
                        // For Yes, the pressing controller goes through the login check, then
                        // becomes player 0 both in the map and on the first running player.
                        Initialization.ControllerLoginCheck(ControllerIndex);
                        ControllerPlayerMap[ControllerIndex] = 0;
                        Running_Players[0].SetControllerIndex(ControllerIndex);
                        Result = Results.Restart;
                    }
                    else
                        if (DeathMenu.SelectedItemName == "No")
                            Result = Results.Quit;

                    break;

                case MadButtons.Back:break;

            }
        }

        public override void End()
        {
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, System.Collections.Generic.List<CollisionInfoClass> Info)
        {
        }

        public override MainLoopStates MainLoopState
        {
            get{return MainLoopStates.DeathMenu;}
        }
    }
}
