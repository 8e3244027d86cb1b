/*
 * Builds a LanbeDex world the way a level does, adds bodies, steps it in 1/60 s frames and checks
 * positions, velocities, ray hits and the collision states reported after each frame. CreateWorld
 * leaves the world loading, AddBody adds bodies during that loading, and each test calls
 * EndLoading before stepping with Run or ManualUpdate. The mesh a collision tree needs comes from
 * a proxy render controller that serves one flat floor. The threaded test checks that a
 * self-stepping world does not move before the game's first ManualUpdate.
 */
using System.Collections.Generic;
using System.Reflection;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Materials;
using MadPhysicsDefinitions.Primitives;
using Xunit;

namespace VexxAndSilence.Tests
{
    public class PhysicsTests
    {
        /// <summary>
        /// The smallest parent a body can have: it is its own top-level parent, is never the user
        /// and is always visible to the physics.
        /// </summary>
        private class Owner : ParentInterface
        {
            public bool LeftWorld;
            public ParentInterface PhysTopLevelParent { get { return this; } }
            public bool IsUser { get { return false; } }
            public bool IsVisible_Physics { get { return true; } }
            public void HitPhysicsBoundary() { LeftWorld = true; }
        }

        /// <summary>
        /// A flat 20 x 20 floor at y = 0, made of two triangles facing up (counter-clockwise seen from above, as the colliders read them).
        /// </summary>
        private class FloorMesh : MeshData
        {
            public FloorMesh()
            {
                // Four corners as x, z pairs: (-10, -10), (10, -10), (10, 10), (-10, 10).
                float[] Corners = { -10, -10, 10, -10, 10, 10, -10, 10 };
                vertices = new VertexData[4];
                for (int i = 0; i < 4; i++)
                {
                    vertices[i] = VertexData.GetVertexData();
                    vertices[i].position = Vector3Class.Create(Corners[i * 2], 0, Corners[i * 2 + 1]);
                }
                indices = new short[] { 0, 2, 1, 0, 3, 2 };
                finalized = true;
            }
        }

        /// <summary>
        /// The render controller as the physics sees it: it only serves the floor's mesh data.
        /// </summary>
        public class MeshServer : DispatchProxy
        {
            /// <summary>
            /// Every call on the proxied RenderControllerInterface lands here.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Any call other than GetMeshData fails the test, so the physics may ask the
                // render controller for nothing else.
                Assert.Equal("GetMeshData", targetMethod.Name);
                // A new floor is returned whatever mesh name is asked for, so the collision tree
                // named "Floor" gets it.
                return new FloorMesh();
            }
        }

        /// <summary>
        /// The world as Game1 makes it, loaded as a level loads it with a 100-wide world and the given bodies.
        /// </summary>
        private static LanbeDex.World CreateWorld(bool UseUpdateThread = false)
        {
            // 60 updates per second matches the 1/60 s frames in Run. Each ManualUpdate brings
            // UpdateTimer to exactly one step, runs that step and leaves zero.
            LanbeDex.World World = new LanbeDex.World(60, UseUpdateThread);
            ((PhysicsWorld)World).Initialize(Vector3Class.Create(0, 0, 0), Vector3Class.Create(0, 0, 0),
                new Dictionary<string, PhysicsMaterialPropertiesClass>(), DispatchProxy.Create<RenderControllerInterface, MeshServer>());
            // Loading begins before the world size is set and before any body is added; each test
            // ends it with EndLoading.
            World.BeginLoading(false);
            World.WorldCenter = Vector3Class.Create(0, 0, 0);
            World.WorldDimensions = Vector3Class.Create(100, 100, 100);
            return World;
        }

        private static PhysicsBody AddBody(PhysicsWorld World, Primitive Shape, float Mass, float Y)
        {
            // Each test body is a compound of a single primitive.
            PhysicsBody Body = World.PhysicsBodyStorage.LoadCompoundPhysicsBody(new Compound_CreationInfo(Shape));
            Body.ParentObject = new Owner();
            Body.Position = Vector3Class.Create(0, Y, 0);
            // The tests give bodies that must not move Mass 0 and bodies that fall Mass 1.
            Body.Mass = Mass;
            return Body;
        }

        private static List<SynchronizedCollisionStates> Run(PhysicsWorld World, int Frames)
        {
            List<SynchronizedCollisionStates> States = new List<SynchronizedCollisionStates>();
            for (int i = 0; i < Frames; i++)
            {
                World.ManualUpdate(1f / 60f);
                // Refresh is read once per frame, after that frame's step, so States holds every
                // reported state in frame order.
                foreach (SynchronizedCollisionInfo Info in World.CollisionSynchronization.Refresh().ToArray())
                    States.Add(Info.State);
            }
            return States;
        }

        [Fact]
        public void SphereDroppedOnBoxRestsOnItAndReportsBeginActiveThenEnd()
        {
            LanbeDex.World World = CreateWorld();
            AddBody(World, new Box(10, 1, 10), 0, 0);
            PhysicsBody Ball = AddBody(World, new Sphere(0.5f), 1, 3);
            World.EndLoading(false);

            // 180 frames are three seconds of simulated time.
            List<SynchronizedCollisionStates> States = Run(World, 180);

            // The box's top is at 0.5 and the sphere's radius is 0.5, so a resting ball's centre
            // is near 1.0.
            Assert.InRange(Ball.Position.Y, 0.9f, 1.05f);
            Assert.InRange(Ball.Velocity.Y, -0.3f, 0.3f);
            // The first report is the landing. Every later report while the ball rests is Active,
            // with no End and no second Begin.
            Assert.Equal(SynchronizedCollisionStates.Begin, States[0]);
            Assert.True(States.Count > 1);
            Assert.All(States.GetRange(1, States.Count - 1), s => Assert.Equal(SynchronizedCollisionStates.Active, s));

            // Moving the ball 10 up breaks the contact, and the next frame reports it as a single
            // End.
            Ball.Position = Vector3Class.Create(0, 10, 0);
            States = Run(World, 1);
            Assert.Equal(new[] { SynchronizedCollisionStates.End }, States);
        }

        [Fact]
        public void AWorldThatStepsItselfStartsAtTheGamesFirstStepOnceItIsBuilt()
        {
            // its thread stepped the world from the base constructor on, before World was built: a NullReferenceException took the process down
            LanbeDex.World World = CreateWorld(true);
            PhysicsBody Ball = AddBody(World, new Sphere(0.5f), 1, 3);
            World.EndLoading(false);
            System.Threading.Thread.Sleep(100);
            // The world was never stepped, so the ball still sits where AddBody put it.
            Assert.Equal(3f, Ball.Position.Y);

            // ManualUpdate(0) starts the thread and returns without stepping on the game's side.
            // The loop below waits up to about a second for the first step.
            World.ManualUpdate(0);
            for (int i = 0; i < 100 && Ball.Position.Y == 3f; i++)
                System.Threading.Thread.Sleep(10);
            Assert.True(Ball.Position.Y < 3f);
        }

        [Fact]
        public void RayCastHitsTheNearestBodyAndMissesWhereNothingIs()
        {
            LanbeDex.World World = CreateWorld();
            PhysicsBody Floor = AddBody(World, new Box(10, 1, 10), 0, 0);
            PhysicsBody Ball = AddBody(World, new Sphere(0.5f), 0, 3);
            World.EndLoading(false);

            // Going down from y = 10, the ray meets the sphere's top at 3 + 0.5 before the box's
            // top at 0.5.
            RaytracingInfoClass Hit = World.WorldRayCast(Vector3Class.Create(0, 10, 0), Vector3Class.Create(0, -10, 0));
            Assert.Same(Ball, Hit.Body);
            Assert.Equal(3.5f, Hit.GlobalAttatchmentPoint.Y, 3);

            // At x = 2 the ray passes beside the 0.5-radius sphere but still lies within the box's
            // half-width of 5.
            Hit = World.WorldRayCast(Vector3Class.Create(2, 10, 0), Vector3Class.Create(2, -10, 0));
            Assert.Same(Floor, Hit.Body);
            Assert.Equal(0.5f, Hit.GlobalAttatchmentPoint.Y, 3);

            // At x = 30 the ray is beyond every body.
            Hit = World.WorldRayCast(Vector3Class.Create(30, 10, 0), Vector3Class.Create(30, -10, 0));
            Assert.Null(Hit.Body);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisabledOrNonCollidingBodiesDoNotCollide(bool Disable)
        {
            LanbeDex.World World = CreateWorld();
            AddBody(World, new Box(10, 1, 10), 0, 0);
            // At 0.8 the ball's bottom (0.3) already lies inside the box, whose top is at 0.5.
            PhysicsBody Ball = AddBody(World, new Sphere(0.5f), 1, 0.8f);
            if (Disable)
                Ball.Enabled = false;
            else
                Ball.CollisionMode = CollisionModes.NoCollisions;
            World.EndLoading(false);

            // Neither case reports any collision state. A disabled body does not move at all,
            // while a non-colliding one falls through the box.
            Assert.Empty(Run(World, 30));
            if (Disable)
                Assert.Equal(0.8f, Ball.Position.Y);
            else
                Assert.True(Ball.Position.Y < 0);
        }

        [Fact]
        public void CapsuleComesToRestOnATrimeshFloor()
        {
            LanbeDex.World World = CreateWorld();
            // Identity placement leaves the served floor at y = 0.
            World.PhysicsBodyStorage.LoadCollisionTreePhysicsBody(new CollisionTree_CreationInfo("Floor", MatrixClass.CreateFromIdentity())).ParentObject = new Owner();
            PhysicsBody Capsule = AddBody(World, new Capsule(Vector3Class.Create(3, 0.5f, 0.5f)), 1, 2);
            World.EndLoading(false);

            List<SynchronizedCollisionStates> States = Run(World, 180);

            // lying along X, its axis rests one radius above the floor
            Assert.InRange(Capsule.Position.Y, 0.4f, 0.55f);
            Assert.Equal(SynchronizedCollisionStates.Begin, States[0]);
            Assert.Equal(SynchronizedCollisionStates.Active, States[States.Count - 1]);
        }
    }
}
