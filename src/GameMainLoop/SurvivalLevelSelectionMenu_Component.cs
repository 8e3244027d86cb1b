/*
 * Menu screen for choosing a survival level. Begin sets which levels are unlocked, with only the
 * first in the demo build, locks or unlocks the menu items named "1" up to the level count to
 * match, places the cursor and starts looping music. Input then comes from the d-pad, the analogue
 * stick at a limited repeat rate, A or Start to choose, B to go back, and Y to send a friend
 * message. Finished turns true once Result leaves None, and a chosen level is then available in
 * ChosenLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GameObjects;
using GameObjectCollections.Menu;
using GameObjectCollections;
using EvteLor.Definitions.MadMesh;
using Base3DWrappers;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using EvteLor.Definitions.MadShaders;

namespace GameMainLoop
{
    public class SurvivalLevelSelectionMenu_Component : MainLoopComponent
    {
        public enum Results
        {
            None,
            Back,
            LevelChosen,
        }

        SoundWrapper LevelSelectMusic;
        public Levels ChosenLevel;
        public Results Result;
        GameMenu LevelSelectionMenu;
        /// <summary>
        /// Cooldown before the analogue stick may move the cursor again. It counts down in Animate,
        /// and a deflection may act only once it is below zero.
        /// </summary>
        float AnaloguStickTimer;
        ColorClass TextColor = new ColorClass(255, 0, 0);
        Vector2Class Location = new Vector2Class(-1, 1);
        Vector2Class Size = new Vector2Class(2, 0.3f);
        Vector2Class LetterSize = new Vector2Class(0.1f, 0.13f);
        EntityNameStruct Font = new EntityNameStruct("HollywoodFont", null);
        InitializationInterface Initialization;

        List<Levels> CurrentUnlockedLevels;
        int CurrentSelectedLevel;

        KeyValuePair<string, int>[] CurrentHighScores;

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);
            LevelSelectionMenu = (GameMenu)BaseCollection.Create(GameInstance, new EntityNameStruct("SurvivalPack1LevelSelectionMenu", Path.Combine(CollectionTypes.Menu.ToString(), "survivalpack1")), CollectionTypes.Menu);
            LevelSelectMusic = new SoundWrapper(GameInstance, new EntityNameStruct("Level_select_music", null));
        }

        public override void Begin()
        {
            Begin(Initialization, CurrentSelectedLevel, CurrentHighScores);
        }
        
        /// <summary>
        /// Stores the initialisation interface and the high scores. The parameterless Begin passes
        /// back the stored values, including the previous selection, so a return to this menu keeps
        /// the cursor where it was.
        /// </summary>
        public void Begin(InitializationInterface Initialization, int SelectedLevel, KeyValuePair<string, int>[] HighScores)
        {
            CurrentHighScores = HighScores;
            this.Initialization = Initialization;

            if (MainLoopComponent.DemoVersion)
            {
                CurrentUnlockedLevels = new List<Levels>();
                CurrentUnlockedLevels.Add(Levels.sp_001_lvl_001);
                CurrentSelectedLevel = 0;
            }
            else
            {
                CurrentUnlockedLevels = new List<Levels>();
                CurrentUnlockedLevels.Add(Levels.sp_001_lvl_001);
                CurrentUnlockedLevels.Add(Levels.sp_001_lvl_002);
                CurrentUnlockedLevels.Add(Levels.sp_001_lvl_003);
                CurrentSelectedLevel = SelectedLevel;
            }

            for (int i = 0; i < (int)Levels.Count; i++)
            {
                if (CurrentUnlockedLevels.Contains((Levels)i))
                {
                    // Menu items are numbered from 1, so level index i is the item named i + 1;
                    // for example, level 0 is item "1".
                    LevelSelectionMenu.SetLocked((i + 1).ToString(), false);
                }
                else
                {
                    LevelSelectionMenu.SetLocked((i + 1).ToString(), true);
                }
            }

            // A negative selection is clamped to the first item.
            if(CurrentSelectedLevel < 1)
            {
                CurrentSelectedLevel = 0;
            }

            LevelSelectionMenu.SetCursor(CurrentSelectedLevel);

            LevelSelectMusic.Reset();
            // The music loops until End stops it.
            LevelSelectMusic.Play(true); //does loop

            Result = Results.None;
        }

        public override bool Finished
        {
            get
            {
                return Result != Results.None;
            }
        }

        public override void Dispose()
        {
            LevelSelectionMenu.Dispose();
            LevelSelectionMenu = null;
            LevelSelectMusic.Dispose();
        }

        public override void Animate(float SecondsElapsed)
        {
            LevelSelectionMenu.Animate(SecondsElapsed);
            AnaloguStickTimer -= SecondsElapsed;
            // If no stick deflection was seen since the last frame, the cooldown resets so the
            // next push acts immediately. AnalogueActive is then cleared, so AnimateController has
            // to report again each frame.
            if (!AnalogueActive)
            {
                AnaloguStickTimer = 0;
            }
            AnalogueActive = false;
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
            // Both axes are summed, so pushing up or right gives a positive value and moves the
            // cursor one way, while down or left moves it the other way.
            float Stick = AnalogueStick.Y + AnalogueStick.X;
            if (AnaloguStickTimer < 0)
            {
                if (Stick > AnaloguStickMin)
                {
                    LevelSelectionMenu.MoveCursor(false);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
                else if (Stick < -AnaloguStickMin)
                {
                    LevelSelectionMenu.MoveCursor(true);
                    AnaloguStickTimer = AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
            }
            else if (Math.Abs(Stick) >= AnaloguStickMin)
            {
                AnalogueActive = true;
            }
        }
        
        public override void Render(float SecondsElapsed)
        {
            GameInstance.RenderController.BeginRender_0_LinearDepth(MainLoopComponent.WhiteColor);
            GameInstance.RenderController.BeginRender_3_AlphaBlend();
            LevelSelectionMenu.DrawAll(false);
        }

        /// <summary>
        /// Draws a level's name, then its dollar score one letter height lower. The caller's
        /// Location is moved down as a result.
        /// </summary>
        private void RenderScore(int i, Vector2Class Location)
        {
            TextColor.SetValue(255, 0, 0);
            LetterSize.SetValue(0.1f, 0.13f);
            GameInstance.Scene.RenderText(CurrentHighScores[i].Key, null, Font, Location, Size, LetterSize, false, false, TextColor);
            Location.Y -= LetterSize.Y;
            GameInstance.Scene.RenderText(string.Format("${0}", CurrentHighScores[i].Value), null, Font, Location, Size, LetterSize, false, false, TextColor);
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            switch (Button)
            {
                case MadButtons.DPadDown:
                case MadButtons.DPadRight:
                    LevelSelectionMenu.MoveCursor(true);
                    break;
                case MadButtons.DPadUp:
                case MadButtons.DPadLeft:
                    LevelSelectionMenu.MoveCursor(false);
                    break;
                case MadButtons.Start:
                case MadButtons.A:
                    if (LevelSelectionMenu.SelectedItemName != null)
                    {
                        // Turns the 1-based item name back into a level index; for example, item
                        // "2" becomes level 1. Nothing happens when no item is selected.
                        ChosenLevel = (Levels)(int.Parse(LevelSelectionMenu.SelectedItemName) - 1);
                        Result = Results.LevelChosen;
                    }
                    break;
                case MadButtons.B:
                    Result = Results.Back;
                    break;
                case MadButtons.Y:
                    // The message is sent on behalf of the controller that pressed Y.
                    Initialization.SendFriendMessage(ControllerIndex, FriendMessage);
                    break;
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
            return;
        }

        public override MainLoopStates MainLoopState
        {
            get
            {
                return MainLoopStates.SurvivalLevelSelectionMenu;
            }
        }
    }
}
