using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using GameMainLoop;
using Base3DWrappers;
using GameObjectCollections.Attacks.Melee;
using GameObjectCollections.Attacks.Projectile;
using GameObjectCollections.CharacterController;
using GameObjectCollections.CharacterController.Silence;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.CharacterController.Zombie;
using GameObjectCollections.Gun;
using GameObjectCollections.Menu;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// GameMainLoop.MainLoop and its screens as the real Game1 runs them: its
    /// update thread animates MainLoop, its window thread (here the test's) draws it, and buttons go in as Game1's
    /// ReleaseEvents hands them over (MainLoop.ButtonDown/ButtonUp with GameMainLoop.MadButtons). Every test starts and
    /// ends at the start menu, so the tests run in any order.
    /// </summary>
    [Collection("Game")]
    public class MainLoopTests
    {
        /// <summary>
        /// The tests read the game's private state by reflection.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private readonly GameFixture Fixture;

        public MainLoopTests(GameFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        #region helpers

        private MainLoop MainLoop
        {
            get { return Fixture.Field<MainLoop>("MainLoop"); }
        }

        private static T Get<T>(object Owner, string Name)
        {
            // A renamed field makes GetField return null, and the test fails here with a
            // NullReferenceException.
            return (T)Owner.GetType().GetField(Name, Fields).GetValue(Owner);
        }

        private MainLoopComponent Current
        {
            get { return Get<MainLoopComponent>(MainLoop, "CurrentComponent"); }
        }

        /// <summary>
        /// Runs frames (Game1.Update and Draw, the window thread's queued graphics work) until the condition holds.
        /// </summary>
        private void StepUntil(Func<bool> Condition, double Seconds = 30)
        {
            Stopwatch Clock = Stopwatch.StartNew();
            while (!Condition())
            {
                // Naming the current screen shows where a run stalled.
                Assert.True(Clock.Elapsed.TotalSeconds < Seconds, "timed out at " + Current.GetType().Name);
                Fixture.Frame();
                // Checked after every frame, so an exception on the game's threads fails the test
                // at the frame where it happened.
                Assert.Null(Fixture.GameException);
            }
        }

        private void StepUntilAt<T>() where T : MainLoopComponent
        {
            StepUntil(() => Current is T);
        }

        /// <summary>
        /// Runs the action between two of the update thread's steps, as the game's own calls from that thread fall:
        /// it holds MainLoop's RenderLock, which Animate holds while it switches screens.
        /// </summary>
        private void BetweenSteps(Action Action)
        {
            object RenderLock = Get<object>(MainLoop, "RenderLock");
            // A plain lock could deadlock. The update thread may hold RenderLock while its screen
            // switch waits on graphics work queued for this thread, so that work runs between the
            // 10 ms tries.
            while (!Monitor.TryEnter(RenderLock, 10))
            {
                Fixture.WindowThreadWork();
            }
            try
            {
                Action();
            }
            finally
            {
                Monitor.Exit(RenderLock);
            }
        }

        /// <summary>
        /// A press on controller 0 as Game1.ReleaseEvents passes it.
        /// </summary>
        private void Press(MadButtons Button)
        {
            PressOn(0, Button);
        }

        private void PressOn(int ControllerIndex, MadButtons Button)
        {
            BetweenSteps(() =>
            {
                // Down and up go in under one hold of the lock, so the update thread sees a whole
                // press between two of its steps.
                MainLoop.ButtonDown(ControllerIndex, Button);
                MainLoop.ButtonUp(ControllerIndex, Button);
            });
        }

        /// <summary>
        /// Moves a menu's cursor with the pad's DPadDown until the item is under it, then presses A.
        /// </summary>
        private void Choose(string MenuField, string Item)
        {
            GameMenu Menu = Get<GameMenu>(Current, MenuField);
            // The cap of 20 presses makes a missing item fail the assertion instead of looping
            // forever.
            for (int i = 0; (i < 20) && (Menu.SelectedItemName != Item); i++)
            {
                Press(MadButtons.DPadDown);
            }
            Assert.Equal(Item, Menu.SelectedItemName);
            Press(MadButtons.A);
        }

        /// <summary>
        /// From the intro (the first test to come here) or the start menu (every other).
        /// </summary>
        private void ReachStartMenu()
        {
            Intro_Component Intro = Get<Intro_Component>(MainLoop, "Intro_Component");
            // A null intro field means an earlier test has already gone through the intro.
            if (Intro != null)
            {
                ThroughTheIntro(Intro);
            }
            Assert.IsType<StartMenu_Component>(Current);
        }

        #endregion

        #region intro

        private bool BuyMeShown;

        /// <summary>
        /// The intro's screens run on the window thread's clock: in trial mode (the stand-in Guide's default) its
        /// buy-me screens come before the last screen, which waits for the game to be initialized.
        /// </summary>
        private void ThroughTheIntro(Intro_Component Intro)
        {
            StepUntil(() =>
            {
                // The buy-me screen may be active only for a while, so its having shown is latched
                // across frames.
                BuyMeShown = BuyMeShown || Get<bool>(Intro, "BuyMe_Component_Active");
                // IntroCurrent 4 is the last screen, the one that waits for initialization.
                return Get<int>(Intro, "IntroCurrent") == 4;
            }, 60);
            Assert.True(BuyMeShown);

            // the last screen: A is taken, but the intro holds until Game1 has its storage device
            Press(MadButtons.A);
            // Ten frames show the intro does not move on after A by itself.
            for (int i = 0; i < 10; i++)
            {
                Fixture.Frame();
            }
            Assert.Same(Intro, Current);

            // Game1.UpdateSignIn on Start: the storage device selector, then MainLoop.Initialized
            typeof(Game1).GetMethod("GetStorageDevice", Fields).Invoke(Fixture.Game, new object[] { 0 });
            StepUntilAt<StartMenu_Component>();
            Assert.Equal(2, MainLoopComponent.Running_Players.Length);
        }

        [Fact]
        public void IntroShowsTheBuyMeScreenInTrialAndGivesWayToTheStartMenuOnceTheGameIsInitialized()
        {
            ReachStartMenu();
            Assert.True(((InitializationInterface)Fixture.Game).Initialized);
        }

        #endregion

        #region menus

        [Fact]
        public void StartMenuLeadsToHighScoresHelpControlsTipsAndTheMassageAndEachLeadsBack()
        {
            ReachStartMenu();

            // high scores: buttons wait until the scores have slid on; then back where it came from
            Choose("StartMenu", "HighScores");
            StepUntilAt<HighScores_Component>();
            HighScores_Component HighScores = (HighScores_Component)Current;
            Press(MadButtons.B);
            // B is ignored while the scores slide on: one frame later the screen is the same.
            Fixture.Frame();
            Assert.Same(HighScores, Current);
            StepUntil(() => Get<int>(HighScores, "CurrentSlideOn") < 0);
            Press(MadButtons.B);
            StepUntilAt<StartMenu_Component>();

            // help and options: the controls and the tips each go back to it on B, B goes back to the start menu
            Choose("StartMenu", "Help");
            StepUntilAt<HelpAndOptionsMenu_Component>();
            Choose("HelpAndOptionsMenu", "Help");
            StepUntilAt<Controls_Component>();
            Press(MadButtons.B);
            StepUntilAt<HelpAndOptionsMenu_Component>();
            Choose("HelpAndOptionsMenu", "Tips");
            StepUntilAt<Tips_Component>();
            Press(MadButtons.B);
            StepUntilAt<HelpAndOptionsMenu_Component>();
            Press(MadButtons.B);
            StepUntilAt<StartMenu_Component>();

            // while Animate holds RenderLock to switch screens (one whose Begin loads textures, which DesktopGL makes
            // on the window thread after the frame), the window thread draws a blank frame instead of waiting
            object RenderLock = Get<object>(MainLoop, "RenderLock");
            // This thread holds RenderLock for 3 s, as a screen switch would. The frame must
            // finish in under 2 s, so Frame must not wait on the lock.
            Thread Switching = new Thread(() => { lock (RenderLock) { Thread.Sleep(3000); } });
            Switching.Start();
            // This gives the thread time to take the lock before the frame runs.
            Thread.Sleep(100);
            Stopwatch Clock = Stopwatch.StartNew();
            Fixture.Frame();
            Assert.True(Clock.ElapsedMilliseconds < 2000);
            Switching.Join();

            // the massage (its screen loads its textures as it begins) until B
            Choose("StartMenu", "Massage");
            StepUntilAt<SilentMassage_Component>();
            Press(MadButtons.A);
            Press(MadButtons.B);
            StepUntilAt<StartMenu_Component>();
        }

        #endregion

        #region levels

        [Fact]
        public void LevelSelectionUnlocksThePacksLevelsOnlyWhenBoughtAndBLeadsBack()
        {
            ReachStartMenu();
            // TrialMode is static and shared by every test. The finally restores it, and the last
            // wait lets the game see it again, so later tests start in trial.
            Guide.TrialMode = false;
            try
            {
                // DemoVersion only follows TrialMode once the update thread steps.
                StepUntil(() => !MainLoopComponent.DemoVersion);
                Choose("StartMenu", "Play");
                StepUntilAt<SurvivalLevelSelectionMenu_Component>();
                Press(MadButtons.DPadDown);
                // Bought, the selection moves off level 1 onto level 2.
                Assert.Equal("2", Get<GameMenu>(Current, "LevelSelectionMenu").SelectedItemName);
                Press(MadButtons.B);
                StepUntilAt<StartMenu_Component>();
            }
            finally
            {
                Guide.TrialMode = true;
            }
            StepUntil(() => MainLoopComponent.DemoVersion);
        }

        /// <summary>
        /// From the start menu into the demo's level (the only one in trial), joined by controller 0 as player 1.
        /// </summary>
        private void PlayTheDemosLevel()
        {
            ReachStartMenu();

            // trial: the demo's level selection takes no other level
            Choose("StartMenu", "Play");
            StepUntilAt<DemoLevelSelectScreen_Component>();
            Press(MadButtons.DPadDown);
            Press(MadButtons.A);
            StepUntilAt<Loading_Component>();
            Assert.Equal(Levels.sp_001_lvl_001, Get<Levels>(MainLoop, "CurrentLevelIndex"));

            // the level loads on its own thread; Start joins controller 0 as player 1; the start screen runs out
            StepUntil(() => Get<bool>(Current, "LoadingFinished"));
            Press(MadButtons.Start);
            StepUntilAt<LevelStartScreen_Component>();
            StepUntilAt<SurvivalLevel>();
            // Controller 0 maps to player index 0.
            Assert.Equal(0, MainLoopComponent.ControllerPlayerMap[0]);
            Assert.True(MainLoopComponent.Running_Players[0].Enabled);
        }

        [Fact]
        public void TrialPlaysTheDemosLevelWhereStartPausesBResumesAndLosingTheLastLifeOpensTheDeathMenu()
        {
            PlayTheDemosLevel();

            Press(MadButtons.Start);
            StepUntilAt<PauseMenu_Component>();
            Press(MadButtons.B);
            StepUntilAt<SurvivalLevel>();

            // on the last life the zombie that the level's wrapper sends takes it: lives run out, the death menu opens
            int Lives = MainLoopComponent.PlayerLives[0];
            Assert.Equal(MainLoopComponent.PlayerInitialLives, Lives);
            MainLoopComponent.PlayerLives[0] = 0;
            StepUntilAt<DeathMenu_Component>();
            Assert.False(MainLoopComponent.Running_Players[0].Enabled);

            // the menu takes buttons once the final death screen has shown; No leads to the start menu
            DeathMenu_Component Death = (DeathMenu_Component)Current;
            // Before PreMenuTimer runs out, buttons are ignored, so the cursor stays on "Yes".
            Press(MadButtons.DPadDown);
            Assert.Equal("Yes", Get<GameMenu>(Death, "DeathMenu").SelectedItemName);
            StepUntil(() => Get<float>(Death, "PreMenuTimer") <= 0);
            Choose("DeathMenu", "No");
            StepUntilAt<StartMenu_Component>();
        }

        /// <summary>
        /// Controller 1's Start joins a partner; each player who dies out is checked for the level's high score, so the
        /// partner who scores higher after player 1 has died out holds it, and the high scores show.
        /// </summary>
        [Fact]
        public void InTheDemosLevelThePartnerWhoDiesOutLastWithTheHigherScoreHoldsTheLevelsHighScore()
        {
            PlayTheDemosLevel();
            PressOn(1, MadButtons.Start);
            Assert.True(MainLoopComponent.Running_Players[1].Enabled);

            // here controller 1 has no pad, so the game pauses for it as it would for a pad pulled out; its B resumes
            StepUntilAt<PauseMenu_Component>();
            PressOn(1, MadButtons.B);
            StepUntilAt<SurvivalLevel>();

            int Level = (int)Levels.sp_001_lvl_001;
            GameSaveInterface Save = ((InitializationInterface)Fixture.Game).GameSave;
            // Score and lives change under one hold of the lock, so no step sees one without the
            // other. Lives of -1 end the player at once.
            BetweenSteps(() =>
            {
                MainLoopComponent.Running_Players[0].BaseScore = 7000;
                MainLoopComponent.PlayerLives[0] = -1;
            });
            // the update thread runs beside the test's frames: player 1 has died out once her controller no longer maps
            // to her, which the game does after her score's check
            StepUntil(() => MainLoopComponent.ControllerPlayerMap[0] < 0 && Save.SurvivalHighScores[Level].Value == 7000);
            Assert.False(MainLoopComponent.Running_Players[0].Enabled);

            BetweenSteps(() =>
            {
                MainLoopComponent.Running_Players[1].BaseScore = 8000;
                MainLoopComponent.PlayerLives[1] = -1;
            });
            StepUntilAt<HighScores_Component>();
            // 8000 beats player 1's 7000, so the partner's score replaces hers.
            Assert.Equal(8000, Save.SurvivalHighScores[Level].Value);

            // then the death menu, whose No leads to the start menu; a screen's Begin has run once the update thread
            // lets go of the render lock that it switches screens under
            BetweenSteps(() => { });
            StepUntil(() => Get<int>(Current, "CurrentSlideOn") < 0);
            Press(MadButtons.B);
            StepUntilAt<DeathMenu_Component>();
            BetweenSteps(() => { });
            StepUntil(() => Get<float>(Current, "PreMenuTimer") <= 0);
            Choose("DeathMenu", "No");
            StepUntilAt<StartMenu_Component>();
        }

        #endregion

        #region playing

        private string StateOf(SilenceController Silence)
        {
            CharacterState State = Get<CharacterState>(Silence.StateMachine, "CurrentState");
            // With no state set yet, the name is empty, so comparisons fail until one is set.
            return State == null ? "" : State.StateName;
        }

        private void QuitTheLevel()
        {
            Press(MadButtons.Start);
            StepUntilAt<PauseMenu_Component>();
            Choose("PauseMenu", "Quit");
            StepUntilAt<ConfirmQuit_Component>();
            Press(MadButtons.DPadDown);
            Press(MadButtons.A);
            StepUntilAt<StartMenu_Component>();
        }

        /// <summary>
        /// The zombie that the demo's level sends in the first wave (its EnemyWrapper, as the wave allows).
        /// </summary>
        private ZombieCharacter TheFirstZombieInTheDemosLevel()
        {
            PlayTheDemosLevel();
            GameObjects.SceneBase Scene = Fixture.GameInstance.Scene;
            StepUntil(() => Scene.EnemyList.Count > 0);
            // The first enemy is the first wave's zombie, so the cast holds.
            return (ZombieCharacter)Scene.EnemyList[0];
        }

        /// <summary>
        /// The demo's level sends a zombie in the first wave (its EnemyWrapper, as the wave allows): it comes for Silence, and
        /// her shot, reported by the physics world on its damage sphere, kills it for her score.
        /// </summary>
        [Fact]
        public void InTheDemosLevelAZombieComesForSilenceAndHerShotKillsItForHerScore()
        {
            ZombieCharacter Zombie = TheFirstZombieInTheDemosLevel();
            SilenceController Silence = MainLoopComponent.Running_Players[0];
            float Away = Math.Abs(Zombie.Position.Z - Silence.Position.Z);
            // Closing in by more than 1 shows the zombie is coming for her before she shoots.
            StepUntil(() => Math.Abs(Zombie.Position.Z - Silence.Position.Z) < Away - 1);

            // facing it, out of reach of her melee
            int Score = Silence.BaseScore;
            Press(MadButtons.X);
            StepUntil(() => Zombie.IsDead);
            // The score may rise a step after IsDead, so it is waited on separately.
            StepUntil(() => Silence.BaseScore > Score);

            QuitTheLevel();
        }

        /// <summary>
        /// X with the wrapper's zombie close in front (GameCharacter.AttackIsUrgentCheck) strikes her hand gun's melee: the
        /// physics world reports its sphere on the zombie's damage sphere, the zombie dies and her score rises by the melee's.
        /// </summary>
        [Fact]
        public void InTheDemosLevelHerMeleeKillsAZombieCloseInFrontForTheMeleesScore()
        {
            ZombieCharacter Zombie = TheFirstZombieInTheDemosLevel();
            SilenceController Silence = MainLoopComponent.Running_Players[0];
            MethodInfo UrgentCheck = typeof(GameCharacter).GetMethod("AttackIsUrgentCheck", Fields);
            // Waiting for the game's own urgency check makes X strike the melee rather than fire.
            StepUntil(() => (bool)UrgentCheck.Invoke(Silence, null));

            int Score = Silence.BaseScore;
            Press(MadButtons.X);
            Assert.Equal("Melee", StateOf(Silence));

            // it dies (and its wrapper sends it again) by her melee, scored as her hand gun's melee
            StepUntil(() => Silence.BaseScore >= Score + 100);
            // The wait takes any rise of at least 100. The equality then pins it at exactly the
            // melee's 100, with no extra kill scored.
            Assert.Equal(Score + 100, Silence.BaseScore);
            // The zombie's last attack must belong to the hand gun's melee, not to a shot.
            Assert.Same(Get<MeleeAttack>(Silence, "HandGunMelee"), Get<GameObjects.Entity.GameObject>(Zombie, "LastAttack").ParentObject);

            QuitTheLevel();
        }

        /// <summary>
        /// Silence in the demo's level: the pad's left stick as Game1 hands it to MainLoop each step (from the pad's
        /// wrapper), its buttons through MainLoop.ButtonDown; the level's floor holds her.
        /// </summary>
        [Fact]
        public void InTheDemosLevelSilenceWalksOnTheFloorJumpsShootsAndSwitchesGuns()
        {
            PlayTheDemosLevel();
            SilenceController Silence = MainLoopComponent.Running_Players[0];
            // she starts a little above the floor, and comes to rest on it
            StepUntil(() => Silence.CharacterPosition.Y < 0.95f && Math.Abs(Silence.CharacterNode.PhysicsBody.Velocity.Y) < 0.01f);
            float Height = Silence.CharacterPosition.Y, Z = Silence.CharacterPosition.Z;
            Assert.InRange(Height, 0.85f, 0.95f);

            // the stick walks her along the floor
            object Pad = Fixture.Field<Array>("PlayersJoysticks").GetValue(0);
            Vector2Class Stick = (Vector2Class)Pad.GetType().GetField("ThumbStickLeft").GetValue(Pad);
            Stick.SetValue(1, 0);
            StepUntil(() => Math.Abs(Silence.CharacterPosition.Z - Z) > 2);
            Stick.SetValue(0, 0);
            // Staying within 0.05 of the rest height shows she walked on the floor rather than
            // falling or climbing.
            Assert.InRange(Silence.CharacterPosition.Y, Height - 0.05f, Height + 0.05f);

            // A: she rises and comes down on the floor
            Press(MadButtons.A);
            Assert.Equal("Jump", StateOf(Silence));
            StepUntil(() => Silence.CharacterPosition.Y > Height + 1);
            StepUntil(() => StateOf(Silence) == "Walk");
            Assert.InRange(Silence.CharacterPosition.Y, Height - 0.05f, Height + 0.05f);

            // X: a projectile leaves her gun and flies away from her
            ProjectileAttack[] Shots = Get<ProjectileAttack[]>(Get<GunAttack>(Silence, "CurrentGun"), "ProjectileCache");
            Press(MadButtons.X);
            // Shots come from a reused cache, and the one enabled after X is the one just fired.
            ProjectileAttack Shot = Array.Find(Shots, P => P.RigidObj.Enabled);
            Assert.NotNull(Shot);
            float Distance = 0;
            StepUntil(() =>
            {
                Vector3Class.Distance(Shot.RigidObj.Position, Silence.CharacterPosition, out Distance);
                return Distance > 3;
            });

            // the D-pad: once the shotgun is drawn, its state machine runs her
            CharacterStateMachine HandGun = Silence.StateMachine;
            Press(MadButtons.DPadRight);
            // Each gun has its own state machine, so the switch shows as a new StateMachine
            // object. The wait lasts until that machine is in Walk.
            StepUntil(() => Silence.StateMachine != HandGun && StateOf(Silence) == "Walk");
            Assert.Equal(1, Silence.WeaponIndex);

            QuitTheLevel();
        }

        #endregion
    }
}
