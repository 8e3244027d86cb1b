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
    /// Issue 7 (004_GameObjectCollections), the character jobs: an attack hits a target body, a zombie's AI picks
    /// its target, a power-up applies. The players are Silence as the intro builds her from the placeholder Content;
    /// collisions reach the characters through Game1.OnCollisionBegin, as the physics world's reports do each frame.
    /// </summary>
    [Collection("Game")]
    public class CharacterJobsTests : IDisposable
    {
        private readonly GameFixture Fixture;
        private GameInstance GameInstance { get { return Fixture.GameInstance; } }
        private readonly List<GameObject> Made = new List<GameObject>();

        public CharacterJobsTests(GameFixture Fixture)
        {
            this.Fixture = Fixture;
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
            Silence.SetPosition(Vector3Class.Create(0, 0, Z));
            return Silence;
        }

        /// <summary>
        /// The collision as Game1.ReleaseEvents hands on what the physics world reports.
        /// </summary>
        private void Collide(PhysicsBody Body1, PhysicsBody Body2)
        {
            Fixture.Game.OnCollisionBegin(0, Body1, Body2, new List<CollisionInfoClass> { new CollisionInfoClass() });
        }

        /// <summary>
        /// Silence's body in the placeholder Content has no damage sphere: give it one, set up as GameBody reads them.
        /// </summary>
        private PhysicsBody GiveDamageSphere(GameBody Body)
        {
            PhysicsBody Sphere = GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(new Compound_CreationInfo(new Primitive[] { new Sphere(0.5f) }));
            Sphere.CollisionMode = CollisionModes.NotCollidable;
            Sphere.ParentObject = Body;
            Sphere.PhysicsType = (int)PhysicsTypes.DamageSphere;
            Sphere.ClearAllowedCollision();
            Sphere.AddAllowedCollision((int)PhysicsTypes.Attack);
            typeof(GameBody).GetField("DamageSpheres", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Body, new PhysicsBody[] { Sphere });
            typeof(GameBody).GetField("DamageSphereNames", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Body, new string[] { "Head" });
            return Sphere;
        }

        /// <summary>
        /// A power-up as a level loads it (BaseCollection.Create), written here: its item, a rigid body of the Content
        /// by reference, then GamePowerUp's own fields: type, no particle machines, no sound.
        /// </summary>
        private GamePowerUp PowerUp(GamePowerUp.PowerUpTypes Type)
        {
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
            return (GamePowerUp)Made[Made.Count - 1];
        }

        /// <summary>
        /// A zombie as its editor constructor makes it, on Silence's body, running on one of her animations, with its
        /// attack sphere set up as LoadZombieCharacter does. (The Content has no zombie, and a zombie file's load
        /// also needs the speech bubbles' bodies.)
        /// </summary>
        private class TestZombie : ZombieCharacter
        {
            public TestZombie(GameInstance GameInstance)
                : base(GameInstance)
            {
                this.AttackRun = new AnimationInfo(new EntityNameStruct("Gun_Run", "Silence\\HandGun"), 0f, 0f, 1f);
                this.AddObject_Instant(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, SilenceBody));
                this.AttackSphereIndex = this.AddObject_Instant(AttackUtilities.CreateAttackSphere(GameInstance, Vector3Class.Create(0.5f, 0.5f, 0.5f), PrimitiveTypes.Sphere));
                this.AttackSphere.PhysicsBody.ClearAllowedCollision();
                this.AttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.DamageSphere);
                this.AttackSphere.PhysicsBody.PhysicsType = (int)PhysicsTypes.Sim;
                this.GenericSetup();
            }

            public PhysicsBody Attack { get { return this.AttackSphere.PhysicsBody; } }
        }

        #endregion

        [Fact]
        public void AZombiesAttackReachingSilencesDamageSphereKillsHer()
        {
            SilenceController Target = Silence(0);
            PhysicsBody DamageSphere = GiveDamageSphere(Target.CharacterNode);
            int Deaths = 0;
            Target.OnDeadCallback = () => { Deaths++; return false; };
            TestZombie Zombie = new TestZombie(GameInstance);
            Made.Add(Zombie);

            Assert.True(((LanbeDex.World)GameInstance.PhysicsWorld).PerformCollisionTest((LanbeDex.Body)Zombie.Attack, (LanbeDex.Body)DamageSphere));
            Collide(Zombie.Attack, DamageSphere);
            Assert.False(Target.IsDead);
            GameInstance.EventTimer.Animate(1.2f);

            Assert.Equal(1, Deaths);
            Assert.True(Target.IsDead);
        }

        [Fact]
        public void AZombieTargetsTheNearestEnabledPlayerAndTurnsToIt()
        {
            ZombieCharacter Zombie = new TestZombie(GameInstance);
            Made.Add(Zombie);
            SilenceController Far = Silence(7), Near = Silence(-6);
            Assert.Null(Zombie.Opponent);

            Zombie.Opponents = new UserCharacter[] { Far, Near };
            Assert.Same(Near, Zombie.Opponent);
            Zombie.Animate(0.1f);
            Assert.True(Zombie.CharacterNode.FacingDirection.Z > 0);   // beyond its aggro distance (5): it waits
            Near.SetPosition(Vector3Class.Create(0, 0, -3));
            Zombie.Animate(0.1f);
            Assert.True(Zombie.CharacterNode.FacingDirection.Z < 0);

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

            Collide(Player.CharacterNode.PhysicsBody, Rage.Item.PhysicsBody);
            Assert.Equal(1, Player.RageCount);
            Assert.False(Rage.Item.Enabled);

            // a running level counts the extra life (the intro is what runs here)
            SilenceController[] Players = MainLoopComponent.Running_Players;
            int Lives = MainLoopComponent.PlayerLives[0];
            try
            {
                MainLoopComponent.Running_Players = new SilenceController[] { Player };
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
