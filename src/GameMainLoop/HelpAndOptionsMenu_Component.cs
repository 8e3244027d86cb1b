/*
 * Runs the help and options menu shown while the game is paused. It builds its menu once in Init;
 * the D-pad or analogue stick then moves the cursor, and A or Start either records a Result or
 * changes a global setting in place. Music mute is one global flag shown as a SoundOn/SoundOff
 * pair. Vibration is a per-controller setting shown as four Vibrate entries, and only the entry
 * that matches the current state is enabled. Finished turns true once Result leaves None, and the
 * caller then reads Result to decide where to go.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameObjectCollections;
using GameObjectCollections.Level;
using GameObjectCollections.Menu;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using GameObjects;
using GameObjects.Camera;
using GameObjects.Entity;
using Base3DWrappers;

namespace GameMainLoop
{
    public class HelpAndOptionsMenu_Component : MainLoopComponent
    {
        /////////////////////////////////////////////////////
        //Root Values
        /////////////////////////////////////////////////////

        float AnaloguStickTimer = 0.0f;
        GameMenu HelpAndOptionsMenu;
        /// <summary>
        /// Outcome of the menu: None keeps it open, and any other value makes Finished true.
        /// </summary>
        public enum Results
        {
            None,
            Resume,
            Help,
            Tips
        }
        public Results Result;

        /////////////////////////////////////////////////////
        //Root Functions
        /////////////////////////////////////////////////////

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            // Every selectable item in this collection must be one of the names handled in
            // ButtonDown, because choosing any other name throws.
            HelpAndOptionsMenu = (GameObjectCollections.Menu.GameMenu)GameObjectCollections.BaseCollection.Create(
                GameInstance, new EntityNameStruct("HelpAndOptionsMenu", Path.Combine(CollectionTypes.Menu.ToString(), "survivalpack1")),
                CollectionTypes.Menu);
        }

        /// <summary>
        /// Runs each time the menu opens. It clears Result so Finished is false again and syncs the
        /// sound entries. SetCursor(0) runs last, so it overrides the cursor moves made by the
        /// helper calls.
        /// </summary>
        public override void Begin()
        {
            Result = Results.None;
            MenuSoundSet();
            MenuRumbleSet(0);
            this.HelpAndOptionsMenu.SetCursor(0);
        }

        /// <summary>
        /// Only the entry that matches GlobalMusicMute is enabled, and the cursor is placed on it,
        /// so pressing A again toggles straight back.
        /// </summary>
        private void MenuSoundSet()
        {
            if (LevelMusic.GlobalMusicMute)
            {
                HelpAndOptionsMenu.SetEnabled("SoundOn",  false);
                HelpAndOptionsMenu.SetEnabled("SoundOff", true);
                this.HelpAndOptionsMenu.SetCursor("SoundOff");
            }
            else
            {
                HelpAndOptionsMenu.SetEnabled("SoundOn", true);
                HelpAndOptionsMenu.SetEnabled("SoundOff", false);
                this.HelpAndOptionsMenu.SetCursor("SoundOn");
            }
        }

        /// <summary>
        /// Does nothing unless the cursor is on a Vibrate entry. Otherwise it disables all four
        /// entries, then enables and selects the one that matches this controller's
        /// GlobalRumbleEnable state. An unlisted state throws.
        /// </summary>
        private void MenuRumbleSet(int ControllerIndex)
        {
            if (!HelpAndOptionsMenu.SelectedItemName.StartsWith("Vibrate")) return;

            HelpAndOptionsMenu.SetEnabled("VibrateAll", false);
            HelpAndOptionsMenu.SetEnabled("VibrateSome", false);
            HelpAndOptionsMenu.SetEnabled("VibrateFew", false);
            HelpAndOptionsMenu.SetEnabled("VibrateNone", false);
            string cursorItem;

            switch (GCUtilities.GlobalRumbleEnable[ControllerIndex])
            {
                case GCUtilities.GlobalRumbleStates.All:
                    cursorItem ="VibrateAll";
                    break;
                case GCUtilities.GlobalRumbleStates.Some:
                    cursorItem = "VibrateSome";
                    break;
                case GCUtilities.GlobalRumbleStates.Few:
                    cursorItem = "VibrateFew";
                    break;
                case GCUtilities.GlobalRumbleStates.None:
                    cursorItem = "VibrateNone";
                    break;
                default: 
                    throw new Exception("bad rumble state : " + GCUtilities.GlobalRumbleEnable[ControllerIndex]);
            }
            HelpAndOptionsMenu.SetEnabled(cursorItem, true);
            this.HelpAndOptionsMenu.SetCursor(cursorItem);
        }

        /// <summary>
        /// The reference is nulled after disposal, so Begin would fail unless Init runs again
        /// first.
        /// </summary>
        public override void Dispose()
        {

            HelpAndOptionsMenu.Dispose();
            HelpAndOptionsMenu = null;
        }

        public override bool Finished
        {
            get { return Result != Results.None; }
        }

        public override void Animate(float SecondsElapsed)
        {
            HelpAndOptionsMenu.Animate(SecondsElapsed);

            // The repeat timer counts down each frame. If no stick input arrived since the last
            // Animate, the timer resets to 0 so an old delay cannot hold back the next push.
            // AnalogueActive is cleared here and set again only by AnimateController.
            AnaloguStickTimer -= SecondsElapsed;
            if (!AnalogueActive) AnaloguStickTimer = 0.0f;
            AnalogueActive = false;
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
            // Both axes are summed into one value. A positive Scale moves the cursor like DPadUp
            // or DPadLeft, and a negative one like DPadDown or DPadRight. For example, X 0.3 and Y
            // -0.8 give -0.5.
            float Scale = AnalogueStick.Y + AnalogueStick.X;
            // A timer reset to exactly 0 does not pass this test, so a fresh push only marks the
            // stick active and moves the cursor on a later frame. After each move the timer is set
            // to AnalogueStickSampleInterval, which sets the repeat rate while the stick is held.
            if (AnaloguStickTimer < 0.0f)
            {
                if (Scale > AnaloguStickMin)
                {
                    HelpAndOptionsMenu.MoveCursor(false);
                    MenuRumbleSet(ControllerIndex);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
                else if (Scale < -AnaloguStickMin)
                {
                    HelpAndOptionsMenu.MoveCursor(true);
                    MenuRumbleSet(ControllerIndex);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
            }
            else if (Math.Abs(Scale) >= AnaloguStickMin)
            {
                AnalogueActive = true;
            }
        }

        /// <summary>
        /// Scene passes 0 to 3 run before the menu is drawn, so the menu appears over the paused
        /// scene.
        /// </summary>
        public override void Render(float SecondsElapsed)
        {
            GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);
            GameInstance.Scene.Draw_0_Initial_LinearDepth(SecondsElapsed);
            GameInstance.RenderController.BeginRender_1_AlphaTest();
            GameInstance.Scene.Draw_1_AlphaTest();
            GameInstance.RenderController.BeginRender_2_Lighting();
            GameInstance.Scene.Draw_2_Lighting();
            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            GameInstance.Scene.Draw_3_AlphaBlend();
            HelpAndOptionsMenu.DrawAll(false);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            // Brings the Vibrate entry in line with this controller's own rumble state before the
            // button acts.
            MenuRumbleSet(ControllerIndex);
            switch (Button)
            {
                case MadButtons.DPadDown:
                case MadButtons.DPadRight:
                    HelpAndOptionsMenu.MoveCursor(true);
                    break;
                case MadButtons.DPadUp:
                case MadButtons.DPadLeft:
                    HelpAndOptionsMenu.MoveCursor(false);
                    break;
                case MadButtons.B:
                    Result = Results.Resume;
                    break;
                case MadButtons.A:
                case MadButtons.Start:
                    // The Resume, Help and Tips items end the menu through Finished. The sound and
                    // vibrate items change global state and leave the menu open.
                    switch (HelpAndOptionsMenu.SelectedItemName)
                    {
                        case "Resume":
                            Result = Results.Resume;
                            break;
                        case "Help":
                            Result = Results.Help;
                            break;
                        case "Tips":
                            Result = Results.Tips;
                            break;
                        case "SoundOn":
                            LevelMusic.GlobalMusicMute=true;
                            MenuSoundSet();
                             break;
                        case "SoundOff":
                            LevelMusic.GlobalMusicMute = false;
                            MenuSoundSet();
                            break;
                        // Each press steps this controller's rumble one level down and wraps
                        // around: All to Some to Few to None, then back to All. MenuRumbleSet then
                        // swaps the enabled entry to match.
                        case "VibrateAll":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.Some;
                            MenuRumbleSet(ControllerIndex);
                            break;
                        case "VibrateSome":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.Few;
                            MenuRumbleSet(ControllerIndex);
                            break;
                        case "VibrateFew":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.None;
                            MenuRumbleSet(ControllerIndex);
                            break;
                        case "VibrateNone":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.All;
                            MenuRumbleSet(ControllerIndex);
                            break;
                        case "AlertFriend":
                            Initialization.SendFriendMessage(ControllerIndex,FriendMessage);
                            break;
                        default:
                            throw new Exception("Pause Menu Logic Error : " + HelpAndOptionsMenu.SelectedItemName);
                    }
                    break;
                case MadButtons.Back:
                    break;
                default:
                    //No Code
                    break;
            }
           
        }

        public override void End()
        {
            //No Code
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
            //NoCode
        }

        public override MainLoopStates MainLoopState
        {
            get { return MainLoopStates.HelpAndOptions; }
        }

    }
}
