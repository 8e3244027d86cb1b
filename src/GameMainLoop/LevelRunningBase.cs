/*
 * Abstract partial base for the in-level gameplay state. Controller buttons are translated through
 * one of two static tables into character inputs, and these go to the player that each controller
 * is mapped to. Start either signs a new controller into a free player slot or pauses the game.
 * Begin unpauses the scene, switches the camera to scripted motion and unlocks the physics thread,
 * and End reverses all three. Each frame Animate drives the HUD and scene, and Render draws a
 * shadow pass, four scene passes and the HUD. Collision with the final marker, a pause or the
 * debug continuous mode sets Result, which ends the state through Finished.
 */
using System.Collections.Generic;
using System.IO;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Camera;
using GameObjectCollections.CharacterController;
using GameObjectCollections.Level;
using GameObjectCollections.PowerUp;
using EvteLor.Definitions.MadMesh;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using EvteLor.Definitions.MadShaders;
using GameObjectCollections.Menu;
using GameObjectCollections;
using Base3DWrappers;

namespace GameMainLoop
{
    public abstract partial class LevelRunningBase : MainLoopComponent
    {
        /// <summary>
        /// Why the level state ended: None while it is still running, Paused after a pause request,
        /// Finished when the level is complete.
        /// </summary>
        public enum Results
        {
            None,
            Paused,
            Finished,
        }

        private const string FinalMarkerText = "FinalMarker";
        /// <summary>
        /// Static HUD shared by every instance. It is created in InitStatic and receives
        /// encouragement events from both players.
        /// </summary>
        public static CHUD CHUD;

        public static bool UseClassicControls = true;
        public static bool ShadowsEnabled = true;

        /// <summary>
        /// Tables with 15 entries indexed by (int)MadButtons and holding the character input for
        /// each button. Any MadButtons value passed to ButtonDown or ButtonUp must therefore be
        /// below 15.
        /// </summary>
        static UserInputButtons[] Running_ButtonMap_Classic;
        static UserInputButtons[] Running_ButtonMap_Test;
        private Vector3Class tempV = Vector3Class.Create();

        /// <summary>
        /// Builds both button tables and the HUD. Init runs it only when the currently selected
        /// table is null, so the first instance to initialise builds them for all instances.
        /// </summary>
        public static void InitStatic(GameInstance GameInstance)
        {
            // Classic
            Running_ButtonMap_Classic = new UserInputButtons[15];
            // Every button starts unmapped, so a button with no entry below forwards
            // UserInputButtons.None.
            for (int i = 0; i < Running_ButtonMap_Classic.Length; i++)
            {
                Running_ButtonMap_Classic[i] = UserInputButtons.None;
            }

            Running_ButtonMap_Classic[(int)MadButtons.X] = UserInputButtons.Up;
            Running_ButtonMap_Classic[(int)MadButtons.Y] = UserInputButtons.Left;
            Running_ButtonMap_Classic[(int)MadButtons.RShoulder] = UserInputButtons.R2;
            Running_ButtonMap_Classic[(int)MadButtons.A] = UserInputButtons.Down;
            Running_ButtonMap_Classic[(int)MadButtons.B] = UserInputButtons.Right;

            Running_ButtonMap_Classic[(int)MadButtons.DPadUp] = UserInputButtons.PadUp;
            Running_ButtonMap_Classic[(int)MadButtons.DPadRight] = UserInputButtons.PadRight;
            Running_ButtonMap_Classic[(int)MadButtons.DPadDown] = UserInputButtons.PadDown;
            Running_ButtonMap_Classic[(int)MadButtons.DPadLeft] = UserInputButtons.PadLeft;
            Running_ButtonMap_Classic[(int)MadButtons.RTrigger] = UserInputButtons.R1;
            Running_ButtonMap_Classic[(int)MadButtons.LShoulder] = UserInputButtons.L2;

            // Test
            Running_ButtonMap_Test = new UserInputButtons[15];
            for (int i = 0; i < Running_ButtonMap_Test.Length; i++)
            {
                Running_ButtonMap_Test[i] = UserInputButtons.None;
            }

            // The test layout swaps the A and Y roles of the classic layout and moves R2 and L2 to
            // the opposite shoulder buttons; the d-pad and RTrigger stay the same.
            Running_ButtonMap_Test[(int)MadButtons.X] = UserInputButtons.Up;
            Running_ButtonMap_Test[(int)MadButtons.A] = UserInputButtons.Left;
            Running_ButtonMap_Test[(int)MadButtons.LShoulder] = UserInputButtons.R2;
            Running_ButtonMap_Test[(int)MadButtons.Y] = UserInputButtons.Down;
            Running_ButtonMap_Test[(int)MadButtons.B] = UserInputButtons.Right;

            Running_ButtonMap_Test[(int)MadButtons.DPadUp] = UserInputButtons.PadUp;
            Running_ButtonMap_Test[(int)MadButtons.DPadRight] = UserInputButtons.PadRight;
            Running_ButtonMap_Test[(int)MadButtons.DPadDown] = UserInputButtons.PadDown;
            Running_ButtonMap_Test[(int)MadButtons.DPadLeft] = UserInputButtons.PadLeft;
            Running_ButtonMap_Test[(int)MadButtons.RTrigger] = UserInputButtons.R1;
            Running_ButtonMap_Test[(int)MadButtons.RShoulder] = UserInputButtons.L2;

            // HUD
            CHUD = new CHUD(GameInstance);
        }

        /// <summary>
        /// Selected on every read, so changing UseClassicControls takes effect on the next button
        /// event.
        /// </summary>
        private static UserInputButtons[] Running_ButtonMap
        {
            get
            {
                if (UseClassicControls)
                {
                    return Running_ButtonMap_Classic;
                }
                else
                {
                    return Running_ButtonMap_Test;
                }
            }
        }

        public Results Result;
        public int PausingController;

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            if (Running_ButtonMap == null)
            {
                InitStatic(GameInstance);
            }
        }

        public virtual void FreshStart()
        {

        }

        public override void Begin()
        {
            // Clearing Result makes Finished false again, which matters when the state resumes
            // after a pause.
            Result = Results.None;
            GCUtilities.UnPauseScene(GameInstance);
            GameInstance.Scene.CameraContainer.SetMotionType(CameraContainer.CameraInfoMotionTypes.Scripted);
            GameInstance.PhysicsThreadLocked = false;

            // Both player slots are given the HUD as their encouragement target whether or not a
            // controller is signed into them.
            Running_Players[0].Encourage = CHUD;
            Running_Players[1].Encourage = CHUD;
        }

        public override void End()
        {
            GCUtilities.PauseScene(GameInstance);
            GameInstance.Scene.CameraContainer.SetMotionType(CameraContainer.CameraInfoMotionTypes.Static);
            // Puts the camera at the static position and target from CameraSector while gameplay
            // is stopped.
            GameInstance.Scene.CameraContainer.SetInstantInfo(CameraSector.CamPos, CameraSector.CamTarget);
            GameInstance.PhysicsThreadLocked = true;
        }

        public override void Dispose()
        {
            CHUD.Dispose();
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
            // A negative entry means no player is signed in on this controller, so stick input is
            // dropped.
            int PlayerIndex = ControllerPlayerMap[ControllerIndex];
            if (PlayerIndex >= 0)
            {
                ((GameCharacter)Running_Players[PlayerIndex]).AnalogueStick(AnalogueStick);
            }
        }

        public override void Animate(float SecondsElapsed)
        {
            // In debug continuous mode the level reports Finished on every frame, but the scene
            // still animates this frame.
            if (DebugContinuousLevelMode)
            {
                Result = Results.Finished;
            }
            GameInstance.Scene.PostReleaseEvents();
            CHUD.Animate(SecondsElapsed);
            GameInstance.Scene.Animate(SecondsElapsed);
        }

        public override void Render(float SecondsElapsed)
        {
            ((UserCharacter)Running_Players[0]).SetRenderWorld();
            ((UserCharacter)Running_Players[1]).SetRenderWorld();

            if (ShadowsEnabled)
            {
                // The shadow map is centred on the midpoint of the two players. For example,
                // players at X 2 and 6 give a centre at X 4. tempV is reused each frame instead of
                // allocated.
                tempV.SetAs_Add(Running_Players[0].Position, Running_Players[1].Position);
                float k = 2.0f;
                tempV.SetAs_Divide(tempV, ref k);

                GameInstance.RenderController.BeginShadowMap(tempV);
                GameInstance.Scene.DrawShadows();
            }
            // Scene passes run in a fixed order: linear depth, alpha-tested, lighting and
            // alpha-blended. Each Draw call follows the matching BeginRender on the render
            // controller.
            GameInstance.RenderController.BeginRender_0_LinearDepth(MainLoopComponent.WhiteColor);
            GameInstance.Scene.Draw_0_Initial_LinearDepth(SecondsElapsed);
            GameInstance.RenderController.BeginRender_1_AlphaTest();
            GameInstance.Scene.Draw_1_AlphaTest();
            GameInstance.RenderController.BeginRender_2_Lighting();
            GameInstance.Scene.Draw_2_Lighting();
            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            GameInstance.Scene.Draw_3_AlphaBlend();

            for (int i = 0; i < Running_Players.Length; i++)
            {
                CHUD.Draw(i, PlayerLives[i], ((UserCharacter)Running_Players[i]).BaseScore, ((UserCharacter)Running_Players[i]).RageCount, ((UserCharacter)Running_Players[i]).WeaponIndex, Running_Players[i].Enabled, PlayerCanRespawn[i], ((UserCharacter)Running_Players[i]).GetDrawableNewScores());
            }

            // RawCurrentWaveIndex is shown starting from 1, so raw index 0 displays as wave 1.
            // During any bonus mode the wave is passed as -1.
            int CurrentWave = SurvivalWaves.RawCurrentWaveIndex + 1;
            if (BonusMode.Current != BonusModes.None)
            {
                CurrentWave = -1;
            }

            CHUD.Draw((int)BonusTimer, CurrentWave);

            GameInstance.Scene.PostDraw();
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            int PlayerIndex = ControllerPlayerMap[ControllerIndex];

            // The button is forwarded only when this controller has a player and the mapped
            // input's integer value is non-negative.
            if(PlayerIndex >= 0 && ((int)Running_ButtonMap[(int)Button]) >= 0)
            {
                ((GameCharacter)Running_Players[PlayerIndex]).ButtonDown(Running_ButtonMap[(int)Button]);
            }

            switch (Button)
            {
                case MadButtons.Start:
                    // An unmapped controller pressing Start claims the first of the two players
                    // that is inactive and may respawn. If neither qualifies, the press does
                    // nothing.
                    if (PlayerIndex < 0)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            if (!PlayerIsActive(i) && PlayerCanRespawn[i])
                            {
                                PlayerIndex = i;
                                break;
                            }
                        }
                        if (PlayerIndex >= 0)
                        {
                            // The controller is checked with the login step, then linked in both
                            // directions: the controller maps to the player and the player knows
                            // its controller. After that the character is activated.
                            Initialization.ControllerLoginCheck(ControllerIndex);
                            ControllerPlayerMap[ControllerIndex] = PlayerIndex;
                            Running_Players[PlayerIndex].SetControllerIndex(ControllerIndex);
                            MainLoop.ActivateCharacter(PlayerIndex);
                        }
                    }
                    else
                    {
                        if (PlayerIndex >= 0)
                        {
                            // Only a signed-in player whose character is enabled can pause. The
                            // controller is recorded so the pause screen knows which controller
                            // paused the game.
                            if (Running_Players[PlayerIndex].Enabled)
                            {
                                Result = Results.Paused;
                                PausingController = ControllerIndex;
                            }
                        }
                    }
                    break;

            }
        }

        public override void ButtonUp(int ControllerIndex, MadButtons Button)
        {
            int PlayerIndex = ControllerPlayerMap[ControllerIndex];

            if (PlayerIndex >= 0 && ((int)Running_ButtonMap[(int)Button]) >= 0)
            {
                ((GameCharacter)Running_Players[PlayerIndex]).ButtonUp(Running_ButtonMap[(int)Button]);
            }
        }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info)
        {
            for (int i = 0; i < Running_Players.Length; i++)
            {
                // Each body is checked against every player's physics body. The other body's
                // top-level physics parent is then reported, so a collision between two players is
                // reported for both of them.
                if (Body1 == ((GamePhysicsEntity)((GameCharacter)Running_Players[i]).CharacterNode).PhysicsBody)
                {
                    CharacterCollision(i, (GameObject)Body2.ParentObject.PhysTopLevelParent);
                }
                if (Body2 == ((GamePhysicsEntity)((GameCharacter)Running_Players[i]).CharacterNode).PhysicsBody)
                {
                    CharacterCollision(i, (GameObject)Body1.ParentObject.PhysTopLevelParent);
                }
            }
        }

        protected virtual void CharacterCollision(int PlayerIndex, GameObject GameObject)
        {
            // Touching any part of a OneUp power-up collection adds one life each time a collision
            // begins.
            if (GameObject.TopLevelParent.ItemType == GameItemTypes.Collection && ((BaseCollection)GameObject.TopLevelParent).CollectionType == CollectionTypes.PowerUp && ((GamePowerUp)GameObject.TopLevelParent).PowerUpType == GamePowerUp.PowerUpTypes.OneUp)
            {
                PlayerLives[PlayerIndex]++;
            }
            // The level completes on a PowerUp item whose unique name is exactly FinalMarker; this
            // test is separate from the one-up test above.
            if (GameObject.ItemType == GameItemTypes.PowerUp && GameObject.UniqueName == FinalMarkerText)
            {
                Result = Results.Finished;
            }
        }

        public override bool Finished
        {
            get
            {
                return Result != Results.None;
            }
        }
        public override MainLoopStates MainLoopState
        {
            get
            {
                return MainLoopStates.RunningGame;
            }
        }
        public override float MaxTimeStep
        {
            get
            {
                // Caps a single simulation step at 0.1 seconds.
                return 0.1f;
            }
        }
    }
}
