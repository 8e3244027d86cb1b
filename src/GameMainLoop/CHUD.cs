/*
 * Draws a two-player heads-up display for the game by rendering textured quads through one shared
 * shader: a score dock, weapon icon, lives and score digits per player, a central timer with a
 * wave number or bonus banner, floating score pop-ups and a shrinking sniper lock reticle. The
 * constructor loads every texture and builds the placement matrices. After that, Animate advances
 * the timers and the two Draw overloads render each frame. Each drawing routine changes the shared
 * shader's texture, ambient colour or alpha just before a render call, and the routines that
 * change colour or alpha set them back afterwards. The scratch vectors and matrices in the
 * instance fields are reused on every call, so the class keeps no per-call allocations but is not
 * reentrant.
 */
using System;
using EvteLor;
using Base3DWrappers;
using GameObjects;
using GameObjectCollections;
using GameObjectCollections.CharacterController;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using Utilities;

namespace GameMainLoop
{
    /// <summary>
    /// Placement matrices are kept in pairs indexed by player, where index 1 is the mirror of index
    /// 0 across the vertical centre line.
    /// </summary>
    public class CHUD:GameObjectCollections.CharacterController.Silence.SilenceController.EncourageInterface
    {
        private GameInstance GameInstance;
        /// <summary>
        /// One shader instance is shared by every HUD quad, so texture, colour and alpha are
        /// mutable per draw and must be restored by whoever changes them.
        /// </summary>
        private ShaderInfo CHUDShader;
        private int PlayerBGTexture;
        /// <summary>
        /// Indexed by the selected gun value passed to the per-player Draw, so that value must lie
        /// in 0 to 3.
        /// </summary>
        private int[] WeaponTextures;
        private int PressStartTextureID = -1;
        private int YouAreDeadTextureID = -1;
        private int TimerBG = -1;
        private MatrixClass TimerBGMatrix = MatrixClass.Create();
        private int WaveTex = -1;
        private MatrixClass WaveMatrix = MatrixClass.Create();
        private int BonusTex = -1;
        private MatrixClass BonusMatrix = MatrixClass.Create();


        /// <summary>
        /// Two entries only, so any PlayerIndex used with these arrays must be 0 or 1.
        /// </summary>
        private MatrixClass[] PlayerBGMatrix = new MatrixClass[2] { MatrixClass.Create(), MatrixClass.Create() };
        private MatrixClass[] PressStartMatrix = new MatrixClass[2] { MatrixClass.Create(), MatrixClass.Create() };
        private MatrixClass[] WeaponMatrix= new MatrixClass[2] { MatrixClass.Create(), MatrixClass.Create() };
        public Vector2Class LivesSize = new Vector2Class();
        public Vector2Class[] LivesLocation = new Vector2Class[2] { new Vector2Class(), new Vector2Class() };
        public Vector2Class ScoreSize = new Vector2Class();
        public Vector2Class[] ScoreLocation = new Vector2Class[2] { new Vector2Class(), new Vector2Class() };
        public Vector2Class BonusLocation = new Vector2Class();
        public Vector2Class BonusLetterSize = new Vector2Class();
        public Vector2Class WaveLocation = new Vector2Class();
        public Vector2Class WaveLetterSize = new Vector2Class();
        
        /// <summary>
        /// Hold the last size and location handed to the Update methods, so current layout values
        /// can be read back from outside.
        /// </summary>
        public Vector2Class DebugPlayerBGSize = new Vector2Class();
        public Vector2Class DebugPlayerBGLocation = new Vector2Class();
        public Vector2Class DebugWeaponSize = new Vector2Class();
        public Vector2Class DebugWeaponLocation = new Vector2Class();

        public CHUD(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
            
            // The HUD is drawn flat over the scene: depth buffering off, no culling, no lighting,
            // and an alpha test at 0.1 so almost fully transparent texels are discarded.
            CHUDShader = new ShaderInfo();
            CHUDShader.AlphaTest = 0.1f;
            CHUDShader.CullMode = EvteLor.Definitions.MadShaders.CullMode.None;
            CHUDShader.Effect = EvteLor.Definitions.MadShaders.StandardShaders.SpecialLightManager;
            CHUDShader.LightingOn = false;
            CHUDShader.MaterialStruct = EvteLor.Definitions.MadMaterial.MaterialClass.DefaultMaterial;
            // The ambient colour acts as the tint for every quad, so white means textures appear
            // unmodified; DrawNumber changes it and then restores white.
            CHUDShader.MaterialStruct.Ambient.SetAs_White();
            CHUDShader.MeshPrimitive = EvteLor.Definitions.MadMesh.MadPrimitives.ShaderTextureDrawPrimitive;
            CHUDShader.ZBuffer = EvteLor.Definitions.MadShaders.ZBuffer.ZOff;
            CHUDShader.Initialize(GameInstance.RenderController);

            PlayerBGTexture = GameInstance.RenderController.LoadStandardTexture("sp_score_dock", 1);
            
            WeaponTextures = new int[4] { GameInstance.RenderController.LoadStandardTexture("select_pistol", 1),
                                          GameInstance.RenderController.LoadStandardTexture("select_shotgun", 1),
                                          GameInstance.RenderController.LoadStandardTexture("select_chaingun", 1),
                                          GameInstance.RenderController.LoadStandardTexture("select_sniper", 1)};
            DollarTextureID = GameInstance.RenderController.LoadStandardTexture("HUD_dollar", 1);

            TimerBG = GameInstance.RenderController.LoadStandardTexture("HUD_timer_dock", 1);
            WaveTex = GameInstance.RenderController.LoadStandardTexture("sp_wavetext", 1);
            BonusTex = GameInstance.RenderController.LoadStandardTexture("sp_bonustext", 1);



            PressStartTextureID = GameInstance.RenderController.LoadStandardTexture("HUD_PressStart", 1);
            YouAreDeadTextureID = GameInstance.RenderController.LoadStandardTexture("HUD_YouAreDead", 1);

            // Ten digit textures, so Numerals[d] is the glyph for digit d as used by DrawNumber.
            Numerals = new int[10];
            for(int i = 0; i < 10; i++)
            {
                Numerals[i] = GameInstance.RenderController.LoadStandardTexture("HUD_numbers_00" + i.ToString(), 1);
            }

            // tempLocation, tempSize and tempM are declared further down, but field initializers
            // run before this constructor body, so they already exist here.
            tempLocation.SetValue(-0.65f, 0.7f);
            tempSize.SetValue(0.65f, 0.55f);
            // Player 0's dock is centred at x -0.65; UpdatePlayerBG mirrors it to x 0.65 for
            // player 1.
            UpdatePlayerBG(tempSize, tempLocation);
            tempLocation.SetValue(-0.65f, 0.7f);
            tempSize.SetValue(0.45f, 0.35f);
            UpdatePressStartMatrix(tempSize, tempLocation);
            tempLocation.SetValue(-.75f, -.73f);
            tempSize.SetValue(0.4f, 0.4f);
            UpdateWeapon(tempSize, tempLocation);

            // Lives and score have their own per-player arrays instead of being mirrored, so the
            // two sides are not symmetric: score sits at -0.83 for player 0 and 0.45 for player 1.
            LivesLocation[0].SetValue(-0.45f, 0.725f);
            LivesLocation[1].SetValue(0.85f, 0.725f);
            LivesSize.SetValue(0.05f, 0.08f);
            ScoreLocation[0].SetValue(-0.83f, 0.63f);
            ScoreLocation[1].SetValue(0.45f, 0.63f);
            ScoreSize.SetValue(0.05f, 0.08f);
            BonusLocation.SetValue(-0.13f, 0.63f);
            BonusLetterSize.SetValue(0.1f, 0.16f);
            SniperLockTextureID = GameInstance.RenderController.LoadStandardTexture("sniper_lock", 1);
            SniperLockSound = new SoundWrapper(GameInstance, new EntityNameStruct("sniper_lock", null));

            TimerBGMatrix.SetAs_Scaling(0.2f, 0.2f, 1f);
            tempM.SetAs_Translation(0f, 0.63f, 0f);
            TimerBGMatrix.SetAs_Multiply(TimerBGMatrix, tempM);
        
        }
        /// <summary>
        /// Builds a scale-then-translate matrix for each player; player 1 uses the negated X, so a
        /// location of (-0.65, 0.7) yields (0.65, 0.7) for the right-hand side.
        /// </summary>
        public void UpdatePlayerBG(Vector2Class Size,Vector2Class Location)
        {
            DebugPlayerBGLocation.SetValue(Location);
            DebugPlayerBGSize.SetValue(Size);
            PlayerBGMatrix[0].SetAs_Scaling(Size.X, Size.Y, 1f);
            tempM.SetAs_Translation(Location.X, Location.Y, 0f);
            PlayerBGMatrix[0].SetAs_Multiply(PlayerBGMatrix[0], tempM);
            PlayerBGMatrix[1].SetAs_Scaling(Size.X, Size.Y, 1f);
            tempM.SetAs_Translation(-Location.X, Location.Y, 0f);
            PlayerBGMatrix[1].SetAs_Multiply(PlayerBGMatrix[1], tempM);
        }
        /// <summary>
        /// Same mirroring as UpdatePlayerBG; it writes to the PlayerBG debug fields rather than
        /// separate ones.
        /// </summary>
        public void UpdatePressStartMatrix(Vector2Class Size,Vector2Class Location)
        {
            DebugPlayerBGLocation.SetValue(Location);
            DebugPlayerBGSize.SetValue(Size);
            PressStartMatrix[0].SetAs_Scaling(Size.X, Size.Y, 1f);
            tempM.SetAs_Translation(Location.X, Location.Y, 0f);
            PressStartMatrix[0].SetAs_Multiply(PressStartMatrix[0], tempM);
            PressStartMatrix[1].SetAs_Scaling(Size.X, Size.Y, 1f);
            tempM.SetAs_Translation(-Location.X, Location.Y, 0f);
            PressStartMatrix[1].SetAs_Multiply(PressStartMatrix[1], tempM);
        }
        public void UpdateWeapon(Vector2Class Size, Vector2Class Location)
        {
            DebugWeaponLocation.SetValue(Location);
            DebugWeaponSize.SetValue(Size);
            WeaponMatrix[0].SetAs_Scaling(Size.X, Size.Y, 1f);
            tempM.SetAs_Translation(Location.X, Location.Y, 0f);
            WeaponMatrix[0].SetAs_Multiply(WeaponMatrix[0], tempM);
            WeaponMatrix[1].SetAs_Scaling(Size.X, Size.Y, 1f);
            tempM.SetAs_Translation(-Location.X, Location.Y, 0f);
            WeaponMatrix[1].SetAs_Multiply(WeaponMatrix[1], tempM);
        }

        /// <summary>
        /// The reticle shrinks from the initial size 0.8 to the final size 0.2 over this many
        /// seconds after a new lock begins.
        /// </summary>
        private static float SniperLockTime = 0.3f;
        private static Vector2Class SniperLockInitialSize = new Vector2Class(0.8f,0.8f);
        private static Vector2Class SniperLockFinalSize = new Vector2Class(0.2f, 0.2f);
        private GameObjectCollections.SniperLockable LockTarget;
        /// <summary>
        /// Set by every SetLockTarget call and cleared by each SniperLockAnimate, so the lock holds
        /// only while SetLockTarget keeps being called between Animate calls.
        /// </summary>
        private bool SniperLockActive = false;
        private float SniperLockTimer;
        private SoundWrapper SniperLockSound;
        private int SniperLockTextureID;

        private float YouAreDeadTimer = 0;
        private float YouAreDeadTime = 2.0f;
        private bool YouAreDeadShowing = false;
        /// <summary>
        /// Must be called once per frame with the frame time for the lock timer and the blink
        /// toggle to advance.
        /// </summary>
        public void Animate(float SecondsElapsed)
        {
            SniperLockAnimate(SecondsElapsed);
            YouAreDeadTimer -= SecondsElapsed;
            // Flips YouAreDeadShowing every YouAreDeadTime seconds, giving a two-second on and off
            // cycle; a frame longer than that still flips only once.
            if (YouAreDeadTimer < 0)
            {
                YouAreDeadShowing = !YouAreDeadShowing;
                YouAreDeadTimer = YouAreDeadTime;
            }
        }

        /// <summary>
        /// Draws the shared centre element; the sniper reticle is rendered first, so the timer dock
        /// and numbers appear on top of it.
        /// </summary>
        public void Draw(int BonusSeconds, int Wave)
        {
            RenderSniperLock();
            // Rebuilt on every call with a taller 0.5 Y scale, which replaces the 0.2 by 0.2
            // matrix set in the constructor.
            TimerBGMatrix.SetAs_Scaling(0.2f, 0.5f, 1f);
            tempM.SetAs_Translation(0f, 0.63f, 0f);
            TimerBGMatrix.SetAs_Multiply(TimerBGMatrix, tempM);

            BonusLetterSize.SetValue(0.05f, 0.08f);
            if (BonusSeconds < 0)
            {
                BonusSeconds = 0;
            }
            // Numbers extend to the right of their location, so two-digit values start further
            // left to stay centred; three or more digits get no extra shift.
            if (BonusSeconds < 10)
            {
                BonusLocation.SetValue(-0.048f, 0.69f);
            }
            else
            {
                BonusLocation.SetValue(-0.073f, 0.69f);
            }
            CHUDShader.TextureID = TimerBG;
            GameInstance.RenderController.Render(CHUDShader, TimerBGMatrix);
            DrawNumber(BonusLocation, BonusLetterSize, BonusSeconds, false, WhiteColor);
            if (Wave > 0)
            {
                // Capped at three digits; the start X moves left by 0.025 per extra digit (-0.05,
                // -0.075, -0.1) to keep the red number centred.
                Wave = Math.Min(Wave, 999);
                if (Wave < 10)
                {
                    WaveLocation.SetValue(-0.05f, 0.45f);
                }
                else if (Wave < 100)
                {
                    WaveLocation.SetValue(-0.075f, 0.45f);
                }
                else
                {
                    WaveLocation.SetValue(-0.1f, 0.45f);
                }
                WaveLetterSize.SetValue(0.05f, 0.09f);
                DrawNumber(WaveLocation, WaveLetterSize, Wave, false, RedColor);
            }
            else
            {
                // A wave of zero or below shows the bonus banner texture in place of a number.
                BonusMatrix.SetAs_Scaling(0.2f, 0.05f, 1f);
                tempM.SetAs_Translation(0.01f, 0.445f, 0f);
                BonusMatrix.SetAs_Multiply(BonusMatrix, tempM);
                CHUDShader.TextureID = BonusTex;
                GameInstance.RenderController.Render(CHUDShader, BonusMatrix);
            }
        }

        /// <summary>
        /// Renders the press-start graphic for one player slot only when DrawIt is true;
        /// PlayerIndex must be 0 or 1.
        /// </summary>
        public void DrawJoinTest( int PlayerIndex,bool DrawIt)
        {
            if (!DrawIt)
            {
                return;
            }
            CHUDShader.TextureID = PressStartTextureID;
            GameInstance.RenderController.Render(CHUDShader, PressStartMatrix[PlayerIndex]);
        }

        private Vector2Class tempSize = new Vector2Class();
        private Vector2Class tempLocation = new Vector2Class();
        private MatrixClass tempM = MatrixClass.Create();
        /// <summary>
        /// Per-player HUD. A disabled player only gets a status graphic in the press-start slot:
        /// the press-start image if they can respawn, otherwise the you-are-dead image. NewScores
        /// are drawn only for enabled players.
        /// </summary>
        public void Draw(int PlayerIndex,int LivesCount, int Score, int RageLevel,int SelectedGun,bool PlayerEnabled,bool PlayerCanRespawn,ExtendableArray<UserCharacter.ScoreInfo> NewScores)
        {
            if (!PlayerEnabled)
            {
                if (PlayerCanRespawn)
                {
                    CHUDShader.TextureID = PressStartTextureID;
                    GameInstance.RenderController.Render(CHUDShader, PressStartMatrix[PlayerIndex]);
                }
                else
                {
                    CHUDShader.TextureID = YouAreDeadTextureID;
                    GameInstance.RenderController.Render(CHUDShader, PressStartMatrix[PlayerIndex]);
                }
                return;
            }
            CHUDShader.TextureID = PlayerBGTexture;
            GameInstance.RenderController.Render(CHUDShader, PlayerBGMatrix[PlayerIndex]);

            CHUDShader.TextureID = WeaponTextures[SelectedGun];
            GameInstance.RenderController.Render(CHUDShader, WeaponMatrix[PlayerIndex]);
            
            DrawNumber(LivesLocation[PlayerIndex], LivesSize, LivesCount,false,WhiteColor);
            if (PlayerIndex == 0)
            {
                // Scores carry a leading dollar sign and are white for player 0 and red for player
                // 1.
                DrawNumber(ScoreLocation[PlayerIndex], ScoreSize, Score, true, WhiteColor);
            }
            else
            {
                DrawNumber(ScoreLocation[PlayerIndex], ScoreSize, Score, true, RedColor);
            }
            
            for (int i = 0; i < NewScores.Count; i++)
            {
                DrawScore(PlayerIndex, NewScores[i]);
            }
        }
        /// <summary>
        /// Projects the score's world position through the camera's view-projection matrix and uses
        /// the resulting X and Y directly as the HUD location, so the pop-up follows the point in
        /// the world.
        /// </summary>
        private void DrawScore(int PlayerIndex, UserCharacter.ScoreInfo Score)
        {
            GlobalTempValues.RenderThread.TempVector3_1.SetAs_TransformCoordinate(Score.Position, GameInstance.RenderController.Camera.ViewProjection_Render);
            NewScoreLocation.X = GlobalTempValues.RenderThread.TempVector3_1.X;
            NewScoreLocation.Y = GlobalTempValues.RenderThread.TempVector3_1.Y;
            
            NewScoreSize.SetValue(0.05f, 0.08f);
            // Uses a separate scratch colour, not the shared white or red fields, and sets it on
            // every call.
            if (PlayerIndex == 0)
            {
                tempColor.SetValue(255, 255, 255);
            }
            else
            {
                tempColor.SetValue(255, 0, 0);
            }
            DrawNumber(NewScoreLocation, NewScoreSize, Score.Score, true, tempColor);
        }

        ColorClass WhiteColor = ColorClass.CreateAs_White();
        ColorClass RedColor = new ColorClass(255, 0, 0);
        ColorClass tempColor = ColorClass.CreateAs_White();

        Vector2Class NewScoreSize = new Vector2Class();
        Vector2Class NewScoreLocation = new Vector2Class();

        Vector3Class Encourage_HoldPosition = Vector3Class.Create();
        Vector3Class Encourage_InitialPosition = Vector3Class.Create();
        Vector3Class Encourage_Size = Vector3Class.Create();
        Vector3Class RenderTempV = Vector3Class.Create();
        MatrixClass RenderTempM = MatrixClass.CreateFromIdentity();
        public void Encourage(int EIndex)
        {
        }

        private Vector2Class NumeralLocation = new Vector2Class();
        private MatrixClass NumeralMatrix = MatrixClass.Create();
        private int[] Numerals;
        private int DollarTextureID;
        private ExtendableArray<int> NumeralInts = new ExtendableArray<int>(10);
        /// <summary>
        /// Draws a non-negative integer in digit textures; negative values draw nothing. Digits are
        /// gathered least significant first, then drawn from right to left. For 305 with
        /// LetterSize.X = w, NumeralInts becomes [5,0,3] and the start is ULLocation.X + 3w, so 5
        /// lands at +3w, 0 at +2w and 3 at +w. With a dollar sign everything shifts right by w and
        /// the dollar lands at +w.
        /// </summary>
        private void DrawNumber(Vector2Class ULLocation, Vector2Class LetterSize, int Number,bool DollarSign,ColorClass Color)
        {
            if (Number < 0)
            {
                return;
            }
            NumeralInts.Clear();
            // Zero would skip the division loop and draw nothing, so a single 0 digit is added
            // directly.
            if (Number == 0)
            {
                NumeralInts.Add(0);
            }
            else
            {
                while (Number > 0)
                {
                    // Gets the last digit without a modulo: for 305, Number becomes 30 and digit
                    // is 305 - 300 = 5.
                    int digit = Number;
                    Number /= 10;
                    digit -= (Number * 10);
                    NumeralInts.Add(digit);
                }
            }

            NumeralLocation.X = ULLocation.X + (NumeralInts.Count) * LetterSize.X;
            if (DollarSign)
            {
                NumeralLocation.X += LetterSize.X;
            }
            NumeralLocation.Y = ULLocation.Y;

            // The tint applies to every glyph drawn below and is reset to white at the end so that
            // later quads are untinted.
            CHUDShader.MaterialStruct.Ambient.SetValue(Color);

            for (int i = 0; i < NumeralInts.Count; i++)
            {
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(LetterSize.X, LetterSize.Y, 1);
                NumeralMatrix.SetAs_Translation(NumeralLocation.X, NumeralLocation.Y, 0);
                // The glyph quad is the scaling in the shared render-thread scratch matrix
                // followed by this translation; the scratch matrix is overwritten on each use, so
                // it carries nothing between calls.
                NumeralMatrix.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, NumeralMatrix);
                CHUDShader.TextureID = Numerals[NumeralInts[i]];
                GameInstance.RenderController.Render(CHUDShader, NumeralMatrix);
                NumeralLocation.X -= LetterSize.X;
            }
            if (DollarSign)
            {
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(LetterSize.X, LetterSize.Y, 1);
                NumeralMatrix.SetAs_Translation(NumeralLocation.X, NumeralLocation.Y, 0);
                NumeralMatrix.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, NumeralMatrix);
                CHUDShader.TextureID = DollarTextureID;
                GameInstance.RenderController.Render(CHUDShader, NumeralMatrix);
                NumeralLocation.X -= LetterSize.X;
            }
            CHUDShader.MaterialStruct.Ambient.SetAs_White();
        }

        public void Dispose()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        private void SniperLockAnimate(float SecondsElapsed)
        {
            // Without a current target there is nothing to expire or count down.
            if (LockTarget == null)
            {
                return;
            }
            // No SetLockTarget call since the previous Animate, so the lock is dropped; the next
            // SetLockTarget with a target restarts the animation and the sound.
            if (!SniperLockActive)
            {
                LockTarget = null;
                return;
            }
            SniperLockActive = false;
            // Counts the shrink timer down and clamps it at zero, so the reticle stays at its
            // final size once the lock completes.
            SniperLockTimer = Math.Max( 0, SniperLockTimer-SecondsElapsed);
        }
        /// <summary>
        /// Refreshes the lock every call; only a change of target restarts the timer and replays
        /// the lock sound, so calling it every frame with the same target keeps the animation
        /// going. Passing null clears the target without playing anything.
        /// </summary>
        public void SetLockTarget(SniperLockable LockTarget)
        {
            SniperLockActive = true;
            if (LockTarget == this.LockTarget)
            {
                return;
            }
            this.LockTarget = LockTarget;
            if (LockTarget == null)
            {
                return;
            }
            SniperLockTimer = SniperLockTime;
            SniperLockSound.Reset();
            SniperLockSound.Play(false);
        }
        private Vector3Class LockTargetScreenPos = Vector3Class.Create();
        private Vector2Class SniperLockSize = new Vector2Class();
        private void RenderSniperLock()
        {
            if (LockTarget == null)
            {
                return;
            }
            // The lock position goes through the view-projection matrix into the same coordinate
            // space as the other HUD elements; the result is written back into the same vector.
            LockTarget.GetLockPosition(LockTargetScreenPos);
            Vector3Class.TransformCoordinate(LockTargetScreenPos, GameInstance.RenderController.Camera.ViewProjection_Render, LockTargetScreenPos);
            

            // PercentDone runs from 1 when the lock starts to 0 when it completes. At timer 0.15
            // it is 0.5, so the size is 0.5 * (0.8 - 0.2) + 0.2 = 0.5.
            float PercentDone = SniperLockTimer / SniperLockTime;
            SniperLockSize.X = PercentDone * (SniperLockInitialSize.X - SniperLockFinalSize.X) + SniperLockFinalSize.X;
            SniperLockSize.Y = PercentDone * (SniperLockInitialSize.Y - SniperLockFinalSize.Y) + SniperLockFinalSize.Y;

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(SniperLockSize.X, SniperLockSize.Y, 1f);
            
            RenderTempM.SetAs_Translation(LockTargetScreenPos.X, LockTargetScreenPos.Y, 0);
            RenderTempM.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, RenderTempM);
            // Opacity grows as the square of the progress, with a floor of 0.2: fresh lock 0.2,
            // halfway 0.25, complete 1.
            CHUDShader.Alpha = Math.Max((1 - PercentDone) * (1 - PercentDone),0.2f);
            CHUDShader.TextureID = SniperLockTextureID;
            GameInstance.RenderController.Render(CHUDShader, RenderTempM);
            // The shader is shared, so alpha goes back to fully opaque before any other HUD
            // element is drawn.
            CHUDShader.Alpha = 1.0f;
        }
    }
}
