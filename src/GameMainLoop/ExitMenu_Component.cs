/*
 * Runs a Yes/No exit confirmation menu and reports the choice through Result, which ends the
 * component through Finished. Init loads the "ExitMenu" menu collection from the
 * Menu/survivalpack1 path. Begin puts the cursor on "No" and clears Result. The D-pad and analogue
 * stick move the cursor, and Start or A reads the selected item's name. Stick moves are throttled
 * by AnaloguStickTimer and the AnalogueActive flag: AnimateController sets the flag when the stick
 * is pushed, and Animate counts the timer down, sets it to 0 if the stick was idle, then clears
 * the flag for the next frame.
 */
using System.Collections.Generic;
using Base3DWrappers;
using EvteLor;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Microsoft.Xna.Framework;
using GameMainLoop;
using GameObjectCollections.Menu;
using GameObjects;
using GameObjects.Entity;

namespace GameMainLoop
{
    public class ExitMenu_Component : MainLoopComponent
    {
        private GameMenu ExitMenu;
        private float AnaloguStickTimer;
        /// <summary>
        /// None keeps the menu open; Yes or No ends it.
        /// </summary>
        public Results Result = Results.None;

        public enum Results
        {
            None,
            Yes,
            No
        }

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            ExitMenu = (GameMenu)GameObjectCollections.BaseCollection.Create(GameInstance, new EntityNameStruct("ExitMenu", System.IO.Path.Combine(GameObjectCollections.CollectionTypes.Menu.ToString(), "survivalpack1")), GameObjectCollections.CollectionTypes.Menu);
        }

        public override void Dispose()
        {
            // ExitMenu is null afterwards, so Init must run again before any other method is used.
            ExitMenu.Dispose();
            ExitMenu = null;
        }

        public override void Begin()
        {
            // Defaults to "No" on every visit, so a stray press of A does not exit.
            ExitMenu.SetCursor("No");

            Result = Results.None;
        }

        public override void Animate(float SecondsElapsed)
        {
            ExitMenu.Animate(SecondsElapsed);


            // While the stick is held, the timer keeps dropping from the sample interval until the
            // next move is allowed.
            AnaloguStickTimer -= SecondsElapsed;

            // Once the stick is released the timer is set to 0 instead of going further negative.
            if (!this.AnalogueActive)
                AnaloguStickTimer = 0.0f;


            AnalogueActive = false;
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {

            // Summing both axes lets either axis move the cursor; opposite pushes cancel, for
            // example X 0.5 and Y -0.5 give 0 and never move.
            float MoveAmount = AnalogueStick.Y + AnalogueStick.X;

            // A move only happens once the timer is below 0; each move resets it to
            // AnalogueStickSampleInterval, so a held stick repeats once per interval.
            if (AnaloguStickTimer < 0)
            {

                // A positive push moves the cursor the same way as DPadUp or DPadLeft, and a
                // negative push the same way as DPadDown or DPadRight.
                if (MoveAmount > AnaloguStickMin)
                {
                    ExitMenu.MoveCursor(false);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
                else if (MoveAmount < -AnaloguStickMin)
                {
                    ExitMenu.MoveCursor(true);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
            }
            else if (System.Math.Abs(MoveAmount) >= AnaloguStickMin)
                AnalogueActive = true;

        }

        public override bool Finished
        {
            get { return Result == Results.None ? false : true; }
        }

        public override void Render(float SecondsElapsed)
        {
            // No scene is drawn here; only the menu is drawn, in the alpha-blend pass.
            GameInstance.RenderController.BeginRender_0_LinearDepth(MainLoopComponent.WhiteColor);
            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            ExitMenu.DrawAll(false);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            switch (Button)
            {
                case MadButtons.DPadDown:
                case MadButtons.DPadRight:
                    ExitMenu.MoveCursor(true);
                    break;
                case MadButtons.DPadUp:
                case MadButtons.DPadLeft:
                    ExitMenu.MoveCursor(false);
                    break;
                case MadButtons.Start:
                case MadButtons.A:
                    // The names must match the menu's item names; any other selected name leaves
                    // Result at None and the menu open.
                    if (this.ExitMenu.SelectedItemName == "Yes")
                    {
                        this.Result = Results.Yes;
                        break;
                    }
                    else if (this.ExitMenu.SelectedItemName == "No")
                    {
                        this.Result = Results.No;
                    }
                    break;
                case MadButtons.Back:
                    // Back is ignored here.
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
            get { return MainLoopStates.ExitMenu; }
        }
    }
}
