/*
 * Shows the survival high-score table over a full-screen background sprite. Rows slide in from the
 * left one at a time, each taking SlideOnTime seconds, and a hit sound plays as each slide
 * completes. Begin(scores, index) stores the table and restarts the slide. Animate advances
 * CurrentSlideOn and SlideOnTimer, and Render reads both to decide which rows to draw and how far
 * the moving row is offset. ButtonDown ignores every press until all rows have arrived, then
 * Start, A, B, X, Y or either trigger sets Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameObjects;
using GameObjectCollections;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using GameObjectCollections.Menu;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;
using Base3DWrappers;

namespace GameMainLoop
{
    public class HighScores_Component : MainLoopComponent
    {
        EvteLor.Definitions.MadShaders.ShaderInfo HighScoresShader;
        bool finished;
        SoundWrapper ScoreSound;

        /// <summary>
        /// One entry per level index. Key is drawn as the row's name text and Value as its dollar
        /// amount. Render indexes it from 0 to Levels.Count-1, so it must hold at least that many
        /// entries.
        /// </summary>
        KeyValuePair<string, int>[] SurvivalHighScores;

        /// <summary>
        /// The row with this level index is drawn in red and every other row in black; a value
        /// outside the row range leaves all rows black.
        /// </summary>
        int SurvivalIndex;
        /// <summary>
        /// Index of the row currently sliding in. Rows after it are not drawn yet. -1 means every
        /// row has arrived, which stops Animate and lets ButtonDown finish the screen.
        /// </summary>
        int CurrentSlideOn;
        /// <summary>
        /// Seconds spent on the current row's slide; Render turns it into that row's horizontal
        /// offset.
        /// </summary>
        float SlideOnTimer;
        static float SlideOnTime = 1.0f;
        ColorClass TextColor = new ColorClass(255, 0, 0);
        object SlideOnLock = new object();
        /// <summary>
        /// Location, Size and LetterSize are shared mutable vectors that Render overwrites for
        /// every row, so their initial values here are not what gets drawn.
        /// </summary>
        Vector2Class Location = new Vector2Class(-1, 1);
        Vector2Class Size = new Vector2Class(2, 0.3f);
        Vector2Class LetterSize = new Vector2Class(0.1f, 0.13f);
        EntityNameStruct Font = new EntityNameStruct("HollywoodFont", null);

        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            HighScoresShader = new ShaderInfo();
            HighScoresShader.CullMode = CullMode.None;
            HighScoresShader.Effect = StandardShaders.Transparancy1AlphaNoRenderNoLightningTextureNoMesh;
            HighScoresShader.LightingOn = false;
            HighScoresShader.MaterialStruct.Ambient.SetAs_White();
            HighScoresShader.MeshPrimitive = MadPrimitives.Sprite;
            HighScoresShader.Pass = EvteLor.Rendering.MadRenderer.QuadRenderPass_NoAlpha0;
            HighScoresShader.ZBuffer = ZBuffer.LessEqual;
            HighScoresShader.TextureName = "sp_MENU_HighScoresBG";
            HighScoresShader.Initialize(GameInstance.RenderController);

            ScoreSound = new SoundWrapper(GameInstance, new EntityNameStruct("Hit_Metal_Heavy", null));
        }

        public override void Begin()
        {
            // Reuses the scores and highlight index stored by the last two-argument Begin and
            // restarts the slide from row 0.
            Begin(SurvivalHighScores, SurvivalIndex);
        }
        public void Begin(KeyValuePair<string, int>[] SurvivalHighScores, int SurvivalIndex)
        {
            finished = false;
            
            this.SurvivalHighScores = SurvivalHighScores;
            this.SurvivalIndex = SurvivalIndex;
            
            // Starting at row 0 with a zero timer makes the first row appear fully offset to the
            // left and slide in over the first second.
            CurrentSlideOn = 0;
            SlideOnTimer = 0;
        }

        public override void Dispose()
        {
            HighScoresShader.Dispose(GameInstance.RenderController);
        }
        
        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
        {
            // Nothing to do here.
        }

        public override void Animate(float SecondsElapsed)
        {
            if (CurrentSlideOn < 0)
            {
                return;
            }
            // Time carries over between frames. For example, SlideOnTimer 0.9 plus 0.2 seconds
            // gives 1.1, so one row completes, the sound plays and 0.1 remains for the next row.
            float Timer = SlideOnTimer + SecondsElapsed;
            while (Timer > SlideOnTime)
            {
                ScoreSound.Reset();
                ScoreSound.Play(false);
                
                Timer -= SlideOnTime;
                SlideOnTimer = Timer;

                CurrentSlideOn++;
                // After the last level row, -1 marks the slide as finished.
                if (CurrentSlideOn >= (int)Levels.Count)
                {
                    CurrentSlideOn = -1;
                }
            }
            // Keeps the leftover time, which stays below SlideOnTime whenever the loop has run.
            SlideOnTimer = Timer;
        }

        public override void Render(float SecondsElapsed)
        {
            GameInstance.RenderController.BeginRender_0_LinearDepth(MainLoopComponent.WhiteColor);
            GameInstance.RenderController.BeginRender_3_AlphaBlend();

            GameInstance.RenderController.Render(HighScoresShader, MainLoopComponent.FullScreenTransform);

            string Text = "";
            string Money = "";

            // The shared vectors are reset at the start of each frame because the loop below
            // changes them for every row.
            TextColor.SetValue(255, 0, 0);
            LetterSize.SetValue(0.1f, 0.13f);
            Size.SetValue(1, 2);
            Location.SetValue(-0.70f, 0.7f);
            for (int i = 0; i < (int)Levels.Count; i++)
            {
                // Returning ends the whole Render, so rows after the sliding one are skipped; when
                // CurrentSlideOn is -1 every row is drawn.
                if (CurrentSlideOn >= 0 && i > CurrentSlideOn)
                {
                    return;
                }

                if (i == SurvivalIndex)
                {
                    TextColor.SetValue(255, 0, 0);
                }
                else
                {
                    TextColor.SetValue(0, 0, 0);
                }

                float Offset = 0;
                if (i == CurrentSlideOn)
                {
                    // The offset runs from -1 at the start of the slide to 0 at its end. With
                    // SlideOnTimer 0.25 it is -0.75, putting the text at X = -1.65 and moving
                    // toward the settled X of -0.9.
                    Offset = (1 - (SlideOnTimer / SlideOnTime)) * -1;
                }

                Size.Y = LetterSize.Y;
                // Rows sit 0.2 apart going down, for example Y 0.5, 0.3 and 0.1 for rows 0 to 2.
                Location.Y = 0.5f - (0.2f * i);

                Size.X = 2;
                Location.X = Offset - 0.9f;
                switch (i)
                {
                    case (int)Levels.sp_001_lvl_001:
                        Text = string.Format("Cemetary  : {0}", SurvivalHighScores[i].Key);
                        break;
                    case (int)Levels.sp_001_lvl_002:
                        Text = string.Format("Nightmare : {0}", SurvivalHighScores[i].Key);
                        break;
                    case (int)Levels.sp_001_lvl_003:
                        Text = string.Format("Flowers   : {0}", SurvivalHighScores[i].Key);
                        break;
                    default:
                        // Only the three level indices listed above have labels, so any other
                        // level count makes Render throw.
                        throw new Exception("wtf high scores nodu0");
                }
                GameInstance.Scene.RenderText(Text, null, Font, Location, Size, LetterSize, false, false, TextColor);

                // The dollar amount is drawn only on rows with no offset, that is, rows that have
                // finished sliding, and it is right-aligned by the true flag.
                if (Offset == 0)
                {
                    Money = string.Format("${0}", SurvivalHighScores[i].Value);
                    Size.X = 0.7f;
                    Location.X = Offset + AnaloguStickMin;
                    GameInstance.Scene.RenderText(Money, null, Font, Location, Size, LetterSize, true, false, TextColor);
                }
            }
        }

        public override bool Finished
        {
            get
            {
                return finished;
            }
        }

        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {
            // Input is ignored while rows are still sliding in.
            if (CurrentSlideOn >= 0)
            {
                return;
            }
            switch (Button)
            {
                case MadButtons.Start:
                case MadButtons.A:
                case MadButtons.B:
                case MadButtons.X:
                case MadButtons.Y:
                case MadButtons.RTrigger:
                case MadButtons.LTrigger:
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
            return;
        }

        public override MainLoopStates MainLoopState
        {
            get
            {
                return MainLoopStates.HighScores;
            }
        }
    }
}
