using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Base3DWrappers;
using GameMainLoop;
using GameObjectCollections;
using GameObjectCollections.Attacks;
using GameObjectCollections.CharacterController;
using GameObjectCollections.CharacterController.Silence;
using GameObjectCollections.CharacterController.Zombie;
using GameObjectCollections.PowerUp;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Camera;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.EntityStorage;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// The character jobs of GameObjectCollections: an attack hits a target body, a zombie's AI picks
    /// its target, a power-up applies; hits are reported by the physics world. The players are Silence and the
    /// zombie as the game builds them from the placeholder Content; the world is the one Game1 made, sized as a level
    /// sizes it, and stepped with Game1.ReleaseEvents as Game1's update thread steps them.
    /// </summary>
    [Collection("Game")]
    public class CharacterJobsTests : IDisposable
    {
        /// <summary>
        /// The fixture, with its game and physics world, is shared by every class in the "Game"
        /// collection.
        /// </summary>
        private readonly GameFixture Fixture;
        private GameInstance GameInstance { get { return Fixture.GameInstance; } }
        /// <summary>
        /// Every object a test makes is listed here so that Dispose takes its body out of the
        /// shared world.
        /// </summary>
        private readonly List<GameObject> Made = new List<GameObject>();

        public CharacterJobsTests(GameFixture Fixture)
        {
            this.Fixture = Fixture;
            PhysicsWorld World = GameInstance.PhysicsWorld;
            // This is sized only once for the shared fixture. Later test classes find it already
            // sized and leave it as it is.
            if (World.WorldDimensions.X == 0)
            {
                // as GameLevel.LoadLevel sizes it (before the first level it has no size: every body is out of it)
                World.BeginLoading(false);
                World.WorldCenter = Vector3Class.Create(0, 0, 0);
                World.WorldDimensions = Vector3Class.Create(100, 100, 100);
                World.EndLoading(false);
            }
        }

        public void Dispose()
        {
            // their bodies are in the game's physics world
            foreach (GameObject Item in Made)
            {
                Item.Dispose();
            }
        }

        #region helpers

        private static readonly EntityNameStruct SilenceBody = new EntityNameStruct("silencepumpkinhead", "Characters");

        private SilenceController Silence(float Z)
        {
            SilenceController Silence = new SilenceController(0, GameInstance);
            Made.Add(Silence);
            Silence.SetPosition(Vector3Class.Create(0, 10, Z));
            Silence.CharacterNode.Animate(0);
            return Silence;
        }

        /// <summary>
        /// The collision as Game1.ReleaseEvents hands on what the physics world reports.
        /// </summary>
        private void Collide(PhysicsBody Body1, PhysicsBody Body2)
        {
            // The report is for player index 0, with one empty collision info.
            Fixture.Game.OnCollisionBegin(0, Body1, Body2, new List<CollisionInfoClass> { new CollisionInfoClass() });
        }

        /// <summary>
        /// Steps of the physics world, each followed by Game1.ReleaseEvents, as Game1.TrueUpdate runs them.
        /// </summary>
        private void Step(int Steps)
        {
            for (int i = 0; i < Steps; i++)
            {
                // One 1/60 s step each, so Step(2) covers about 0.033 s.
                GameInstance.PhysicsWorld.ManualUpdate(1f / 60f);
                Fixture.Game.ReleaseEvents(1f / 60f);
            }
        }

        /// <summary>
        /// A small volume that reports what it touches.
        /// </summary>
        private class Probe : GameEmptyPhysicsVolume
        {
            public readonly List<GameObject> Touched = new List<GameObject>();

            public Probe(GameInstance GameInstance, PhysicsTypes Type, Vector3Class Position)
                : base(GameInstance, Type, GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(new Compound_CreationInfo(new Sphere(0.1f))))
            {
                PhysicsBody.ParentObject = this;
                SetPosition(Position);
            }

            public override void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
            {
                Touched.Add(GameObject);
            }
        }

        /// <summary>
        /// A power-up as a level loads it (BaseCollection.Create), written here: its item, a rigid body of the Content
        /// by reference, then GamePowerUp's own fields: type, no particle machines, no sound.
        /// </summary>
        private GamePowerUp PowerUp(GamePowerUp.PowerUpTypes Type)
        {
            // The bytes must come in the order BaseCollection.Create reads a power-up. A change to
            // GamePowerUp's layout needs the same change here.
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);
            W.Write(1);
            new GameObjectContainer_Reference(GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("SilenceInvincibilitySphere", null))).Write(W);
            W.Write((byte)Type);
            W.Write(-1);
            W.Write(-1);
            W.Write(false);
            Stream.Position = 0;
            Made.Add(BaseCollection.Create(GameInstance, new BinaryReader(Stream), CollectionTypes.PowerUp, new EntityNameStruct("Test", "PowerUp")));
            // The power-up just created is the last one in Made.
            return (GamePowerUp)Made[Made.Count - 1];
        }

        /// <summary>
        /// A zombie as the levels' EnemyWrapper loads it.
        /// </summary>
        private ZombieCharacter Zombie(float Z)
        {
            ZombieCharacter Zombie = (ZombieCharacter)BaseCollection.Create(GameInstance, new EntityNameStruct("Zombie", "Zombie"), CollectionTypes.Zombie);
            Made.Add(Zombie);
            Zombie.SetPosition(Vector3Class.Create(0, 10, Z));
            return Zombie;
        }

        #endregion

        [Fact]
        public void AZombiesAttackSphereMovedOntoSilencesDamageSphereIsReportedByTheWorldAndKillsHer()
        {
            SilenceController Target = Silence(30);
            int Deaths = 0;
            Target.OnDeadCallback = () => { Deaths++; return false; };
            // AttackSphere is non-public and read by name. Renaming it breaks this test only when
            // it runs.
            GameEmptyPhysicsVolume Attack = (GameEmptyPhysicsVolume)typeof(ZombieCharacter).GetProperty("AttackSphere", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Zombie(40));

            // as the zombie strikes (OnAttackBegin), by Silence's side (the damage sphere is round her, the body a narrow box)
            Attack.Enabled = true;
            // Z 31 is 1 unit from Silence at 30, while the zombie itself stays at 40.
            Attack.SetPosition(Vector3Class.Create(0, 10, 31));
            Step(2);
            Assert.True(Target.IsPreDead);
            // The hit makes her pre-dead at once. Advancing the event timer by 1.2 s completes the
            // death, and the callback counts it once.
            GameInstance.EventTimer.Animate(1.2f);
            Assert.Equal(1, Deaths);
            Assert.True(Target.IsDead);
        }

        [Fact]
        public void TheWorldReportsADamageSphereOnlyToTheTypesItAllowsAndNothingOfTheCameraBody()
        {
            SilenceController Target = Silence(20);

            // a volume of another type than an attack's: inside her damage sphere, beside her body, it is not reported;
            // inside her body (which takes every type) it is
            Probe Beside = new Probe(GameInstance, PhysicsTypes.Trigger, Vector3Class.Create(0, 10, 20.7f));
            Probe Inside = new Probe(GameInstance, PhysicsTypes.Trigger, Vector3Class.Create(0, 10, 20f));
            Made.Add(Beside);
            Made.Add(Inside);
            Step(2);
            Assert.Empty(Beside.Touched);
            Assert.Contains(Target.CharacterNode, Inside.Touched);

            // the camera's body as it moves by physics (with mass, so the world tests it): reported to nothing
            CameraContainer Camera = new CameraContainer(GameInstance, 1f, -1);
            Made.Add(Camera);
            Camera.SetMotionType(CameraContainer.CameraInfoMotionTypes.PhysicsMove);
            Camera.PhysicsBody.UseGravity = false;
            // 0.5 units from the Near probe at -20.5, so the two are in contact.
            Camera.PhysicsBody.Position = Vector3Class.Create(0, 10, -20);
            Probe Near = new Probe(GameInstance, PhysicsTypes.Trigger, Vector3Class.Create(0, 10, -20.5f));
            Made.Add(Near);
            Step(2);
            Assert.Empty(Near.Touched);
        }

        [Fact]
        public void AZombieTargetsTheNearestEnabledPlayerAndTurnsToIt()
        {
            ZombieCharacter Zombie = this.Zombie(0);
            // Distances from the zombie at 0: Far 45, Near 30. Near is the nearer one.
            SilenceController Far = Silence(45), Near = Silence(-30);
            Assert.Null(Zombie.Opponent);

            Zombie.Opponents = new UserCharacter[] { Far, Near };
            Assert.Same(Near, Zombie.Opponent);
            Zombie.Animate(0.1f);
            Assert.True(Zombie.CharacterNode.FacingDirection.Z > 0);   // beyond its aggro distance (20): it waits
            // 3 units away is within the aggro distance of 20, so the zombie turns towards her, to
            // negative Z.
            Near.SetPosition(Vector3Class.Create(0, 10, -3));
            Zombie.Animate(0.1f);
            Assert.True(Zombie.CharacterNode.FacingDirection.Z < 0);

            // A disabled player is skipped, which leaves Far as the only candidate.
            Near.Enabled = false;
            Assert.Same(Far, Zombie.Opponent);
        }

        [Fact]
        public void PowerUpsApplyWhenSilenceTouchesThem()
        {
            SilenceController Player = Silence(0);
            int Deaths = 0;
            Player.OnDeadCallback = () => { Deaths++; return false; };
            GamePowerUp Rage = PowerUp(GamePowerUp.PowerUpTypes.Rage), OneUp = PowerUp(GamePowerUp.PowerUpTypes.OneUp), Poison = PowerUp(GamePowerUp.PowerUpTypes.PoisonMushroom);

            // Rage is hit with the player's body first. Poison, below, is hit with the power-up's
            // body first, so both argument orders are covered.
            Collide(Player.CharacterNode.PhysicsBody, Rage.Item.PhysicsBody);
            Assert.Equal(1, Player.RageCount);
            Assert.False(Rage.Item.Enabled);

            // a running level counts the extra life (the intro is what runs here)
            SilenceController[] Players = MainLoopComponent.Running_Players;
            int Lives = MainLoopComponent.PlayerLives[0];
            try
            {
                MainLoopComponent.Running_Players = new SilenceController[] { Player };
                // The level takes the collision and adds the life for player 0.
                new SurvivalLevel().OnCollisionBegin(OneUp.Item.PhysicsBody, Player.CharacterNode.PhysicsBody, new List<CollisionInfoClass> { new CollisionInfoClass() });
                Assert.Equal(Lives + 1, MainLoopComponent.PlayerLives[0]);
            }
            finally
            {
                MainLoopComponent.Running_Players = Players;
                MainLoopComponent.PlayerLives[0] = Lives;
            }

            Assert.Equal(0, Deaths);
            Collide(Poison.Item.PhysicsBody, Player.CharacterNode.PhysicsBody);
            GameInstance.EventTimer.Animate(1.2f);
            Assert.Equal(1, Deaths);
        }
    }
}
