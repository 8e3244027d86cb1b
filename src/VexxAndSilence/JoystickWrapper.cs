/*
 * Tracks one XNA gamepad between frames. Animate, run once per frame, polls the pad, copies both
 * thumbsticks and steps each button through a four-state press cycle; it also counts down and
 * stops any rumble that Vibrate started. Buttons are addressed by their position in
 * ExistingButtons, which also sizes ButtonState, so GetButtonIndex gives the slot to read. Vibrate
 * starts rumble only if no higher-priority rumble is still running and the controller's global
 * rumble setting lets the request's priority through.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameObjects;
using Base3DWrappers;

namespace VexxAndSilence
{
    class JoystickWrapper
    {
        /// <summary>
        /// A button's position here is its slot in ButtonState, so reordering or inserting entries
        /// changes the slot of every later button.
        /// </summary>
        public static Buttons[] ExistingButtons = new Buttons[]
        {
            /*0*/ Buttons.A,
            /*1*/ Buttons.B,
            /*2*/ Buttons.Back,
            /*3*/ Buttons.DPadDown,
            /*4*/ Buttons.DPadLeft,
            /*5*/ Buttons.DPadRight,
            /*6*/ Buttons.DPadUp,
            /*7*/ Buttons.LeftShoulder,
            /*8*/ Buttons.LeftStick,
            /*9*/ Buttons.LeftThumbstickDown,
            /*10*/ Buttons.LeftThumbstickLeft,
            /*11*/ Buttons.LeftThumbstickRight,
            /*12*/ Buttons.LeftThumbstickUp,
            /*13*/ Buttons.LeftTrigger,
            /*14*/ Buttons.RightShoulder,
            /*15*/ Buttons.RightStick,
            /*16*/ Buttons.RightThumbstickDown,
            /*17*/ Buttons.RightThumbstickLeft,
            /*18*/ Buttons.RightThumbstickRight,
            /*19*/ Buttons.RightThumbstickUp,
            /*20*/ Buttons.RightTrigger,
            /*21*/ Buttons.Start,
            /*22*/ Buttons.X,
            /*23*/ Buttons.Y,
        };
        /// <summary>
        /// Gives -1 for a Buttons value not in the table, which would be out of range as a
        /// ButtonState index.
        /// </summary>
        public static int GetButtonIndex(Buttons button)
        {
            List<Buttons> buttons = new List<Buttons>(ExistingButtons);
            return buttons.IndexOf(button);
        }
        public enum ButtonStates
        {
            Up,
            ToDown,
            Down,
            ToUp,
        }

        Game1 Game1;
        PlayerIndex ControllerIndex;
        public Vector2Class ThumbStickLeft = new Vector2Class(0.0f, 0.0f);
        public Vector2Class ThumbStickRight = new Vector2Class(0.0f, 0.0f);
        public ButtonStates[] ButtonState;
        /// <summary>
        /// A negative value means no rumble is running; Vibrate sets it to the request's duration.
        /// </summary>
        private float VibroTimer = -1.0f;
        private VibroPriority VibroPriority;
        private float LastLow;
        private float LastHigh;
        private bool isActive = false;

        public JoystickWrapper(Game1 Game1, PlayerIndex ControllerIndex)
        {
            this.ControllerIndex = ControllerIndex;
            this.Game1 = Game1;
            
            
            this.ButtonState = new ButtonStates[ExistingButtons.Length];
        }
        public void Animate(float SecondsElapsed)
        {
            // For example, a 0.5 second rumble followed by frames of 0.3 and 0.3 seconds leaves
            // -0.1, so the motors are set to zero, and the negative timer skips this block from
            // then on.
            if (this.VibroTimer >= 0.0f)
            {
                this.VibroTimer -= SecondsElapsed;
                if (VibroTimer < 0.0f)
                {
                    GamePad.SetVibration(this.ControllerIndex, 0.0f, 0.0f);
                }
            }

            GamePadState GPS = GamePad.GetState(this.ControllerIndex);
            this.isActive = GPS.IsConnected;
            // A disconnected pad returns early, so the sticks and button states keep their last
            // values.
            if (this.isActive == false)
            {
                return;
            }

            // Only the X axes are negated, which flips horizontal direction relative to XNA's
            // right-positive sticks.
            this.ThumbStickLeft.X = -GPS.ThumbSticks.Left.X;
            this.ThumbStickLeft.Y = GPS.ThumbSticks.Left.Y;
            this.ThumbStickRight.X = -GPS.ThumbSticks.Right.X;
            this.ThumbStickRight.Y = GPS.ThumbSticks.Right.Y;
            for (int i = 0; i < JoystickWrapper.ExistingButtons.Length; i++)
            {
                switch (this.ButtonState[i])
                {
                    case ButtonStates.ToDown:
                        this.ButtonState[i] = ButtonStates.Down;
                        break;
                    case ButtonStates.ToUp:
                        this.ButtonState[i] = ButtonStates.Up;
                        break;
                }
                if (GPS.IsButtonDown(JoystickWrapper.ExistingButtons[i]) && this.ButtonState[i] != ButtonStates.Down)
                {
                    this.ButtonState[i] = ButtonStates.ToDown;
                }
                else if (GPS.IsButtonUp(JoystickWrapper.ExistingButtons[i]) && this.ButtonState[i] != ButtonStates.Up)
                {
                    this.ButtonState[i] = ButtonStates.ToUp; 
                }
            }
        }

        public bool IsActive
        {
            get { return this.isActive; }
        }
        #region - Vibration -
        public void Vibrate(VibroClass VibroClass)
        {
            // Comparing the enum values, a request of equal or higher priority replaces a running
            // rumble. A lower one is dropped only while the timer is still positive.
            if (this.VibroTimer > 0.0f && this.VibroPriority > VibroClass.Priority)
            {
                return;
            }
            // Some drops Low requests, Few drops Low and Mid, and None keeps only Always; any
            // other setting lets every priority through.
            switch (GameObjectCollections.GCUtilities.GlobalRumbleEnable[(int)this.ControllerIndex])
            {
                case GameObjectCollections.GCUtilities.GlobalRumbleStates.Some:
                    if (VibroClass.Priority == VibroPriority.Low)
                    {
                        return;
                    }
                    break;
                case GameObjectCollections.GCUtilities.GlobalRumbleStates.Few:
                    if (VibroClass.Priority == VibroPriority.Low || VibroClass.Priority == VibroPriority.Mid)
                    {
                        return;
                    }
                    break;
                case GameObjectCollections.GCUtilities.GlobalRumbleStates.None:
                    if (VibroClass.Priority != VibroPriority.Always)
                    {
                        return;
                    }
                    break;
            }
            this.VibroPriority = VibroClass.Priority;
            this.VibroTimer = VibroClass.Duration;
            this.LastLow = VibroClass.Low;
            this.LastHigh = VibroClass.High;
            GamePad.SetVibration(this.ControllerIndex, VibroClass.Low, VibroClass.High);
        }
        #endregion
    }
    
}
