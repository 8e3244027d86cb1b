/*
 * Declares what every main loop screen must answer: lifecycle calls (Init, Begin, End, Dispose),
 * per-frame Animate, AnimateController and Render, button and collision events, and Finished to
 * signal completion, with MainLoopState naming the screen. Static fields hold state shared by all
 * screens: running players, lives, the controller-to-player map and the demo flag. Init stores the
 * game instance used by the subclasses, and the two stick constants give the menus a shared repeat
 * rate and dead zone.
 */
using System.Collections.Generic;
using Base3DWrappers;
using GameObjectCollections.CharacterController.Silence;
using GameObjects;
using GameObjects.Entity;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;

namespace GameMainLoop
{
    public abstract class MainLoopComponent
    {
        public static MainLoop MainLoop;
        public static bool DebugContinuousLevelMode = false;
        public const string FriendMessage = "Grave Breaker, the new stand alone DLC for Veks and Silence is out! It's a 2 player zombie kill fest and its only 80 MS Points! Check it out, it's in the Indie Games Section.";
        public static InitializationInterface Initialization;

        public abstract MainLoopStates MainLoopState { get; }
        public abstract void Begin();
        public abstract bool Finished { get; }
        public abstract void End();
        public abstract void Dispose();
        public abstract void Animate(float SecondsElapsed);
        public abstract void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick);
        public abstract void Render(float SecondsElapsed);

        public abstract void ButtonDown(int ControllerIndex, MadButtons Button);
        public abstract void ButtonUp(int ControllerIndex, MadButtons Button);

        public abstract void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info);

        protected static ColorClass WhiteColor = ColorClass.CreateAs_White();
        protected static ColorClass BlackColor = ColorClass.CreateAs_Black();
        protected static MatrixClass FullScreenTransform = MatrixClass.CreateAsScaling(2, 2, 1);

        public static SilenceController[] Running_Players = null;
        public static int[] PlayerLives = new int[2];
        public static int PlayerInitialLives = 5;
        public static Vector3Class CharacterStartPosition = Vector3Class.Create();
        public static float BonusTimer = 0;
        /// <summary>
        /// Per-instance flag; subclasses set it in AnimateController when the stick is pushed and
        /// clear it in Animate.
        /// </summary>
        protected bool AnalogueActive;

        public static bool DemoVersion = true;
        public static bool[] PlayerCanRespawn = new bool[2];

        /// <summary>
        /// A player counts as active when some controller slot maps to its index.
        /// </summary>
        public static bool PlayerIsActive(int PlayerIndex)
        {
            return GetControllerIndex(PlayerIndex) >= 0;
        }

        /// <summary>
        /// The index is the controller slot, 0 to 3; the value is the player index, or -1 when the
        /// slot is unassigned.
        /// </summary>
        public static int[] ControllerPlayerMap = new[] { -1, -1, -1, -1 };
        /// <summary>
        /// A linear scan returns the lowest controller slot mapped to the player, or -1; if two
        /// slots map to the same player, the lower one wins.
        /// </summary>
        public static int GetControllerIndex(int PlayerIndex)
        {
            for (int i = 0; i < ControllerPlayerMap.Length; i++)
            {
                if (ControllerPlayerMap[i] == PlayerIndex)
                    return i;
            }
            return -1;
        }

        public static void ResetControllerPlayerMap()
        {
            // The fixed count of 4 matches the length of the map.
            for (int i = 0; i < 4; i++)
            {
                ControllerPlayerMap[i] = -1;
            }
        }

        protected GameInstance GameInstance;

        public virtual void Init(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
        }

        /// <summary>
        /// Defaults to the 0.5 s stick interval; subclasses may override it.
        /// </summary>
        public virtual float MaxTimeStep
        {
            get{return AnalogueStickSampleInterval;}
        }

        /// <summary>
        /// Minimum wait in seconds between stick-driven cursor moves in the menus.
        /// </summary>
        protected const float AnalogueStickSampleInterval = .5f;
        /// <summary>
        /// Stick deflection that must be exceeded for a push to count as input.
        /// </summary>
        protected const float AnaloguStickMin = .3f;

    }
}
