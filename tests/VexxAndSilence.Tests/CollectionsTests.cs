/*
 * Checks GameObjectCollections against the GameInstance that the shared GameFixture holds. Test
 * data is built in code and written with each class's own Write. It is then read back with
 * BaseCollection.Create, so a byte-for-byte match shows that writing and reading agree. The
 * character tests drive the loaded state machine through ButtonDown, ButtonUp, AnalogueStick and
 * Animate, and read its private current state by reflection. The cut scene test passes Animate
 * zero time and advances the game's EventTimer instead, because that timer is what moves its Sleep
 * commands on. Static state that a test changes, such as the survival wave index, is restored in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Base3DWrappers;
using GameMainLoop;
using GameObjectCollections;
using GameObjectCollections.CharacterController;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.CutScene;
using GameObjectCollections.CutScene.CutSceneCommands;
using GameObjects;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// GameObjectCollections: collections built as a level load builds them (BaseCollection.Create
    /// over the bytes their own Write gives), a character's state machine on the input MainLoop passes,
    /// cut scenes, survival waves. Test data is made here with the project's own classes and write code.
    /// </summary>
    [Collection("Game")]
    public class CollectionsTests
    {
        /// <summary>
        /// The fixture is shared by every class in the "Game" collection, which xUnit runs one at a
        /// time, so state left in its GameInstance carries over from test to test.
        /// </summary>
        private readonly GameFixture Fixture;
        private GameInstance GameInstance { get { return Fixture.GameInstance; } }

        public CollectionsTests(GameFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        #region helpers

        private static byte[] Bytes(GameObjects.Entity.GameObject Item)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter bwriter = new BinaryWriter(Stream);
            Item.Write(bwriter);
            // Flush so that anything the writer still holds reaches the stream before ToArray
            // copies it.
            bwriter.Flush();
            return Stream.ToArray();
        }

        /// <summary>
        /// Reads a collection as a level load does: BaseCollection.Create on the type, over the item's bytes.
        /// </summary>
        private BaseCollection Load(byte[] Data, CollectionTypes Type)
        {
            BinaryReader breader = new BinaryReader(new MemoryStream(Data));
            BaseCollection Collection = BaseCollection.Create(GameInstance, breader, Type, new EntityNameStruct("Test", Type.ToString()));
            // The reader must stop exactly at the last byte, so a field read but not written, or
            // written but not read, fails here even when Create itself succeeds.
            Assert.Equal(Data.Length, breader.BaseStream.Position);
            return Collection;
        }

        /// <summary>
        /// Transitions come in pairs: an event, then the name of the state it leads to. Each pair
        /// fills the StateTransitions slot indexed by the event's value, and an odd count or a
        /// wrong type throws.
        /// </summary>
        private CharacterState State(string Name, params object[] Transitions)
        {
            CharacterState State = new CharacterState(GameInstance, null);
            State.StateName = Name;
            for (int i = 0; i < Transitions.Length; i += 2)
            {
                State.StateTransitions[(int)(TransitionEventTypes)Transitions[i]] = (string)Transitions[i + 1];
            }
            return State;
        }

        /// <summary>
        /// A character with Silence's moves as plain states: standing, walking on the stick, firing, melee,
        /// jumping, throwing a grenade; written by the character's own Write and read back as a level loads it.
        /// </summary>
        private GameCharacter LoadCharacter(out byte[] Data)
        {
            // Written as a UserCharacter but read as CollectionTypes.Character, so the round trip
            // also checks that the two share one byte layout.
            UserCharacter Written = new UserCharacter(GameInstance);
            Written.StateMachine.AddState(State("Stand",
                TransitionEventTypes.AnalogueStickLeftRight, "Walk", TransitionEventTypes.AttackButtonPress, "Fire",
                TransitionEventTypes.AttackButtonPress_Urgent, "Melee", TransitionEventTypes.JumpButtonPress, "Jump",
                TransitionEventTypes.GrenadeButtonPress, "Grenade"));
            Written.StateMachine.AddState(State("Walk", TransitionEventTypes.AnalogueStickNotActive, "Stand", TransitionEventTypes.JumpButtonPress, "Jump"));
            Written.StateMachine.AddState(State("Fire", TransitionEventTypes.AttackButtonRelease, "Stand"));
            Written.StateMachine.AddState(State("Melee", TransitionEventTypes.AttackButtonRelease, "Stand"));
            Written.StateMachine.AddState(State("Jump", TransitionEventTypes.ContactGroundBegin, "Stand"));
            Written.StateMachine.AddState(State("Grenade", TransitionEventTypes.GrenadeButtonRelease, "Stand"));
            Written.StateMachine.InitialState = "Stand";
            Data = Bytes(Written);

            GameCharacter Character = (GameCharacter)Load(Data, CollectionTypes.Character);
            // Initialize runs once after loading and before any input, and the tests then find the
            // machine in InitialState, Stand.
            Character.StateMachine.Initialize();
            return Character;
        }

        private static string CurrentState(GameCharacter Character)
        {
            // The private field is looked up by name, so renaming it in CharacterStateMachine
            // makes GetField return null and this line throw.
            FieldInfo Field = typeof(CharacterStateMachine).GetField("CurrentState", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((CharacterState)Field.GetValue(Character.StateMachine)).StateName;
        }

        /// <summary>
        /// The character button that LevelRunningBase.ButtonDown hands on for a pad button (classic map).
        /// </summary>
        private UserInputButtons Mapped(MadButtons Button)
        {
            FieldInfo Field = typeof(LevelRunningBase).GetField("Running_ButtonMap_Classic", BindingFlags.Static | BindingFlags.NonPublic);
            // The classic map is static and only InitStatic fills it, so it is built the first
            // time it is needed and reused after that. It is indexed by the pad button's enum
            // value.
            if (Field.GetValue(null) == null)
            {
                LevelRunningBase.InitStatic(GameInstance);
            }
            return ((UserInputButtons[])Field.GetValue(null))[(int)Button];
        }

        private class TestCutScene : GameCutScene
        {
            public TestCutScene(GameInstance GameInstance)
                : base(GameInstance)
            {
            }

            public void Add(params GameCutSceneCommand[] Commands)
            {
                // Commands and CurrentInstruction are protected in GameCutScene, and this subclass
                // exposes them to the tests.
                this.Commands.AddRange(Commands);
            }

            public int Instruction { get { return this.CurrentInstruction; } }
        }

        private Sleep Sleep(GameCutScene CutScene, float Duration, bool Yield)
        {
            Sleep Command = new Sleep(GameInstance, CutScene);
            Command.Duration = Duration;
            // The cut scene test shows that with YieldForResult the scene waits for this Sleep to
            // end, while without it the next command starts at once.
            Command.YieldForResult = Yield;
            return Command;
        }

        #endregion

        #region load and write

        [Fact]
        public void CharacterWrittenByItsOwnWriteReadsBackEqual()
        {
            byte[] Data;
            GameCharacter Character = LoadCharacter(out Data);

            // States come back in the order they were added, which is why States[2] is Fire
            // elsewhere.
            Assert.Equal(new[] { "Stand", "Walk", "Fire", "Melee", "Jump", "Grenade" }, Character.StateMachine.States.ConvertAll(s => s.StateName).ToArray());
            Assert.Equal("Stand", Character.StateMachine.InitialState);
            Assert.Equal(Data, Bytes(Character));
        }

        [Fact]
        public void CutSceneWrittenByItsOwnWriteReadsBackEqualCommandByCommand()
        {
            TestCutScene Written = new TestCutScene(GameInstance);
            Vibrate Vibrate = new Vibrate(GameInstance, Written);
            Vibrate.VibroClass.Duration = 0.25f;
            Written.Add(Sleep(Written, 1.5f, true), Vibrate);
            byte[] Data = Bytes(Written);

            GameCutScene Read = (GameCutScene)Load(Data, CollectionTypes.CutScene);

            Assert.Equal(Data, Bytes(Read));
        }

        [Fact]
        public void ATypeThatCannotBeLoadedDirectlyIsRefused()
        {
            // Level is not among the types Create loads directly, whatever the bytes are, and the
            // message must name the type.
            BinaryReader breader = new BinaryReader(new MemoryStream(new byte[] { 0, 0, 0, 0, 0 }));
            Exception Error = Assert.Throws<Exception>(() => BaseCollection.Create(GameInstance, breader, CollectionTypes.Level, new EntityNameStruct("Test", null)));
            Assert.Contains("Level", Error.Message);
        }

        #endregion

        #region character state machine on MainLoop's input

        [Fact]
        public void CharacterMovesBetweenStatesOnTheButtonsAndStickMainLoopPasses()
        {
            byte[] Data;
            GameCharacter Character = LoadCharacter(out Data);
            Assert.Equal("Stand", CurrentState(Character));

            // A full stick to the right fires AnalogueStickLeftRight on the next Animate, so Stand
            // moves to Walk.
            Character.AnalogueStick(new Vector2Class(1, 0));
            Character.Animate(0.1f);
            Assert.Equal("Walk", CurrentState(Character));
            // Walk leads to Stand only on AnalogueStickNotActive, so reaching Stand shows the
            // stick counts as inactive once PreEvents has run with no new stick input.
            Character.PreEvents();
            Character.Animate(0.1f);
            Assert.Equal("Stand", CurrentState(Character));

            // ButtonDown changes state at once, without Animate: X maps to the attack press
            // (Fire), Y to the grenade press (Grenade) and A to the jump press (Jump).
            Character.ButtonDown(Mapped(MadButtons.X));
            Assert.Equal("Fire", CurrentState(Character));
            Character.ButtonUp(Mapped(MadButtons.X));
            Assert.Equal("Stand", CurrentState(Character));

            Character.ButtonDown(Mapped(MadButtons.Y));
            Assert.Equal("Grenade", CurrentState(Character));
            // Grenade's release returns to Stand, and from there A's jump press leads to Jump.
            Character.ButtonUp(Mapped(MadButtons.Y));

            Character.ButtonDown(Mapped(MadButtons.A));
            Assert.Equal("Jump", CurrentState(Character));
        }

        [Fact]
        public void EveryPadButtonTheLevelMapsReachesACharacterAction()
        {
            foreach (MadButtons Button in new[] { MadButtons.A, MadButtons.B, MadButtons.X, MadButtons.Y, MadButtons.RShoulder, MadButtons.LShoulder, MadButtons.RTrigger,
                MadButtons.DPadUp, MadButtons.DPadDown, MadButtons.DPadLeft, MadButtons.DPadRight })
            {
                // The check relies on Jump and LockOn bounding the character actions in the order
                // UserInputButtons declares them.
                Assert.InRange((int)Mapped(Button), (int)UserInputButtons.Jump, (int)UserInputButtons.LockOn);
            }
        }

        [Fact]
        public void SmallStickMovesAndLockedCharactersDoNotChangeState()
        {
            byte[] Data;
            GameCharacter Character = LoadCharacter(out Data);

            // A stick of length about 0.18 does not count as a move, and the state stays Stand.
            Character.AnalogueStick(new Vector2Class(0.15f, 0.1f));
            Character.Animate(0.1f);
            Assert.Equal("Stand", CurrentState(Character));

            // With the private Locked flag set, a jump press no longer leaves Stand.
            typeof(GameCharacter).GetField("Locked", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Character, true);
            Character.ButtonDown(UserInputButtons.Jump);
            Assert.Equal("Stand", CurrentState(Character));
        }

        [Fact]
        public void ATransitionWaitsForItsEnableTime()
        {
            byte[] Data;
            GameCharacter Character = LoadCharacter(out Data);
            Character.StateMachine.States[2].TransitionEnableTime = 0.5f;

            // With an enable time of 0.5 on Fire, the release comes too early to leave Fire.
            Character.ButtonDown(UserInputButtons.Attack);
            Character.ButtonUp(UserInputButtons.Attack);
            Assert.Equal("Fire", CurrentState(Character));

            // After 0.6 on the EventTimer, past Fire's 0.5, the press does nothing, since Fire has
            // no press transition, and the release leads to Stand.
            GameInstance.EventTimer.Animate(0.6f);
            Character.ButtonDown(UserInputButtons.Attack);
            Character.ButtonUp(UserInputButtons.Attack);
            Assert.Equal("Stand", CurrentState(Character));
        }

        #endregion

        #region attack

        [Fact]
        public void ABodyHitByAMeleeAttackSphereFindsTheAttackBehindIt()
        {
            GameObjectCollections.Attacks.Melee.MeleeAttack Attack = new GameObjectCollections.Attacks.Melee.MeleeAttack(GameInstance);
            GameObjects.Entity.GameObject Sphere = Attack.CollectionNodes_Internal[0];

            Assert.Same(Attack, GameObjectCollections.Attacks.AttackUtilities.FindAttackParent(Sphere));
        }

        #endregion

        #region cut scene

        [Fact]
        public void CutSceneRunsItsCommandsInOrderWaitingOnThoseThatYield()
        {
            TestCutScene CutScene = new TestCutScene(GameInstance);
            CutScene.Add(Sleep(CutScene, 1.0f, true), Sleep(CutScene, 0.1f, false), Sleep(CutScene, 0.1f, true));

            // Commands: sleep 1.0 that waits, sleep 0.1 that does not, sleep 0.1 that waits.
            CutScene.RunCutScene();
            CutScene.Animate(0);
            Assert.Equal(1, CutScene.Instruction);
            CutScene.Animate(0);
            GameInstance.EventTimer.Animate(0.5f);
            CutScene.Animate(0);
            // At 0.5 of the first sleep's 1.0, the scene is still on instruction 1.
            Assert.Equal(1, CutScene.Instruction);

            GameInstance.EventTimer.Animate(0.6f);
            CutScene.Animate(0);
            // At 1.1 the first sleep is over; the second does not wait, so the third starts in the
            // same Animate and the instruction count reaches 3.
            Assert.Equal(3, CutScene.Instruction);
            Assert.True(CutScene.Running);

            CutScene.Animate(0);
            GameInstance.EventTimer.Animate(0.2f);
            CutScene.Animate(0);
            // Once the third sleep's 0.1 has passed, the scene stops running, and EndRun follows
            // it.
            Assert.False(CutScene.Running);
            CutScene.EndRun();
        }

        #endregion

        #region survival waves

        [Fact]
        public void SurvivalWavesComeInOrderAndTheLastOneHolds()
        {
            try
            {
                List<int> Enemies = new List<int>();
                // The loop runs two reads past the last wave to see what an index beyond the table
                // gives.
                for (SurvivalWaves.RawCurrentWaveIndex = 0; SurvivalWaves.RawCurrentWaveIndex < SurvivalWaves.Waves.Length + 2; SurvivalWaves.RawCurrentWaveIndex++)
                {
                    Enemies.Add(SurvivalWaves.CurrentWave.Enemy_MaxSimultaneousCount);
                }
                // Eight entries for Length + 2 means six waves; the two reads past the end repeat
                // the last wave's 100.
                Assert.Equal(new[] { 1, 0, 1, 2, 3, 100, 100, 100 }, Enemies.ToArray());
            }
            finally
            {
                // The index is static, so it is reset for the tests that follow.
                SurvivalWaves.RawCurrentWaveIndex = 0;
            }
        }

        #endregion
    }
}
