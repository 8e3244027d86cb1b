/*
 * Drives the scene, physics entities, camera, key-frame animation, text layout and update threads
 * of the one Game1 that GameFixture keeps running, reached through its GameInstance. Tests that
 * use the scene first rebuild it with LoadLevel, so nodes left by an earlier test on the shared
 * game are cleared, and often set the view with LookAtOrigin. Time is then advanced by hand in
 * steps of Step through Scene.Animate and PhysicsWorld.ManualUpdate. The animation tests build
 * NeoAnimation and NeoBone objects from key frames written by Key and do not touch the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Base3DWrappers;
using GameObjects;
using GameObjects.Camera;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;
using Utilities;
using Xunit;

namespace VexxAndSilence.Tests
{
    /// <summary>
    /// The scene, entities, camera, animation and text of 005 as Game1 builds them: through its GameInstance
    /// (MadRenderer on the Xvfb GraphicsDevice, LanbeDex.World, XACT sound player).
    /// </summary>
    [Collection("Game")]
    public class GameObjectsTests
    {
        /// <summary>
        /// One frame at 60 frames per second; the loops count in frames, so 60 steps make one
        /// second and 180 make three.
        /// </summary>
        private const float Step = 1f / 60f;
        private readonly GameFixture Fixture;

        public GameObjectsTests(GameFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        private GameInstance Game
        {
            get { return Fixture.GameInstance; }
        }

        #region Helpers

        /// <summary>
        /// Opens a level as GameLevel does: the last level's nodes go, then a 100-wide physics world and scene around the origin with the nodes that AddNodes makes.
        /// </summary>
        private void LoadLevel(Action AddNodes)
        {
            // Clearing comes before BeginLoading so no node of an earlier test outlives the new
            // world; centre and size are set before AddNodes, so its bodies are made in a world of
            // the final size.
            Game.Scene.Clear(true, false);
            Game.PhysicsWorld.BeginLoading(false);
            Game.PhysicsWorld.WorldCenter = Vector3Class.Create(0, 0, 0);
            Game.PhysicsWorld.WorldDimensions = Vector3Class.Create(100, 100, 100);
            AddNodes();
            Game.PhysicsWorld.EndLoading(false);
            Game.Scene.UpdateWorldDimensions(false, Vector3Class.Create(50, 50, 50), Vector3Class.Create(-50, -50, -50), 10);
        }

        /// <summary>
        /// A sphere volume as AttackUtilities.CreateAttackSphere makes one.
        /// </summary>
        private GameEmptyPhysicsVolume Volume(string Name, float X)
        {
            // One sphere of radius 0.5 as a compound body of type Body; the name lets Scene[Name]
            // find it, and the position puts it on the x axis.
            GameEmptyPhysicsVolume Volume = new GameEmptyPhysicsVolume(Game, PhysicsTypes.Body,
                Game.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(new Compound_CreationInfo(new Primitive[] { new Sphere(0.5f) })));
            Volume.UniqueName = Name;
            Volume.SetPosition(Vector3Class.Create(X, 0, 0));
            return Volume;
        }

        /// <summary>
        /// Sets a static camera at (10, 10, 0) looking at the origin; Animate(0) applies it without
        /// moving time.
        /// </summary>
        private void LookAtOrigin()
        {
            Game.Scene.CameraContainer.SetMotionType(CameraContainer.CameraInfoMotionTypes.Static);
            Game.Scene.CameraContainer.SetInstantInfo(Vector3Class.Create(10, 10, 0), Vector3Class.Create(0, 0, 0));
            Game.Scene.Animate(0);
        }

        /// <summary>
        /// A key frame as an .ani file holds it: the bone moved X along x at Time.
        /// </summary>
        private static NeoKeyFrame Key(float Time, float X)
        {
            // The values go in the order the NeoKeyFrame reader takes them: the translation
            // matrix, Time twice, a zero vector, then (X, 0, 0); the stream is rewound so the
            // reader starts at its beginning.
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream);
            MatrixClass Transform = MatrixClass.Create();
            Transform.SetAs_Translation(X, 0, 0);
            SerialUtilities.Write(Writer, Transform);
            Writer.Write(Time);
            Writer.Write(Time);
            SerialUtilities.Write(Writer, Vector3Class.Create(0, 0, 0));
            SerialUtilities.Write(Writer, Vector3Class.Create(X, 0, 0));
            Stream.Position = 0;
            return new NeoKeyFrame(new BinaryReader(Stream));
        }

        #endregion

        [Fact]
        public void EntityAddedToTheSceneIsFoundAnimatedAndRemoved()
        {
            GameEmptyPhysicsVolume Carrier = null, Rider = null;
            LoadLevel(() => { Carrier = Volume("Carrier", 0); Rider = Volume("Rider", 0); });
            LookAtOrigin();

            Game.Scene.AddNode(Carrier);
            Game.Scene.AddNode(Rider);
            MatrixClass Offset = MatrixClass.Create();
            Offset.SetAs_Translation(0, 1, 0);
            Rider.Connect(Carrier.GlobalConnectionSphere, Offset);
            // A freshly added node is not yet found by name; the lookup throws until the scene has
            // been animated.
            Assert.Throws<Exception>(() => Game.Scene["Rider"]);

            Game.Scene.Animate(Step);
            Game.Scene.RefreshDrawables();
            Assert.Same(Rider, Game.Scene["Rider"]);
            Assert.True(Game.Scene.ActiveItemList.ContainsObj(Rider));

            Carrier.SetPosition(Vector3Class.Create(3, 0, 0));
            Game.Scene.Animate(Step);
            // The rider keeps its offset from the carrier: carrier at (3, 0, 0) plus 1 in y puts
            // the rider at (3, 1).
            Assert.Equal(3f, Rider.Position.X, 3);
            Assert.Equal(1f, Rider.Position.Y, 3);

            Game.Scene.RemoveNode(Rider);
            // Removal takes effect on the next Animate; after it the node is gone and the name
            // lookup throws again.
            Game.Scene.Animate(Step);
            Assert.False(Game.Scene.ContainsNode(Rider));
            Assert.Throws<Exception>(() => Game.Scene["Rider"]);
        }

        [Fact]
        public void PhysicsEntityFollowsItsBody()
        {
            // made as a level's GameObjectContainer_Value makes it: the node's Write, read back by GameObject.Create
            GameObject Ball = null;
            LoadLevel(() =>
            {
                MemoryStream Stream = new MemoryStream();
                GameEmptyPhysicsVolume Written = Volume("Ball", 0);
                Written.Write(new BinaryWriter(Stream));
                Written.Dispose();
                Stream.Position = 0;
                // Read back under the name Ball as a physics volume; the Ball the test uses is
                // this rebuilt object, not the one that was written.
                Ball = GameObject.Create(Game, GameItemTypes.PhysicsVolume, new BinaryReader(Stream), new EntityNameStruct("Ball", null));
            });
            PhysicsBody Body = Ball.AsPhysicsEntity.PhysicsBody;
            Assert.Equal((int)PhysicsTypes.Body, Body.PhysicsType);
            Body.Mass = 1;
            Body.UseGravity = false;
            Body.Velocity = Vector3Class.Create(2, 0, 0);

            // Mass 1, no gravity and a velocity of 2 along x for 60 steps of 1/60 would carry the
            // body 2 units in one second; the range below takes a result a little short of that.
            for (int i = 0; i < 60; i++)
                Game.PhysicsWorld.ManualUpdate(Step);

            Assert.InRange(Body.Position.X, 1.5f, 2.1f);
            // The entity's position and the translation of its transform match the body's exactly,
            // so the entity takes its place from its body.
            Assert.Equal(Body.Position.X, Ball.Position.X);
            Vector3Class Translation = Vector3Class.Create();
            Ball.NonScaledTransform.GetTranslation(Translation);
            Assert.Equal(Body.Position.X, Translation.X);

            Ball.SetPosition(Vector3Class.Create(0, 5, 0));
            Assert.Equal(0f, Body.Position.X, 4);
            Assert.Equal(5f, Body.Position.Y, 4);
        }

        [Fact]
        public void CameraContainerViewFollowsItsTarget()
        {
            LoadLevel(() => { });
            CameraContainer Camera = Game.Scene.CameraContainer;
            Vector3Class Target = Vector3Class.Create(0, 1, 0);

            // Static (level sectors, cut scenes): the view is there on the next animate
            Camera.SetMotionType(CameraContainer.CameraInfoMotionTypes.Static);
            Camera.SetInstantInfo(Vector3Class.Create(0, 5, 20), Target);
            Game.Scene.Animate(Step);
            Assert.Equal(20f, Game.RenderController.Camera.Position.Z, 3);
            Assert.Equal(1f, Game.RenderController.Camera.Target.Y, 3);
            Vector3Class InView = Vector3Class.Create();
            // The target, taken through the view matrix, lands at x = 0 and y = 0, so the view
            // looks straight at it.
            InView.SetAs_TransformCoordinate(Target, Game.RenderController.Camera.View);
            Assert.Equal(0f, InView.X, 3);
            Assert.Equal(0f, InView.Y, 3);

            // Automatic (the running game): the container's body carries the view there frame by frame
            Camera.SetMotionType(CameraContainer.CameraInfoMotionTypes.AutomaticMotion);
            Camera.SetInstantInfo(Vector3Class.Create(20, 5, 0), Target);
            // 180 steps are three seconds, each physics step before the scene's animate; the
            // camera must end within 0.2 of the asked position.
            for (int i = 0; i < 180; i++)
            {
                Game.PhysicsWorld.ManualUpdate(Step);
                Game.Scene.Animate(Step);
            }
            float Distance;
            Vector3Class.Distance(Game.RenderController.Camera.Position, Vector3Class.Create(20, 5, 0), out Distance);
            Assert.InRange(Distance, 0f, 0.2f);
        }

        [Fact]
        public void KeyFrameBetweenTwoOthersInterpolates()
        {
            // The keys are given out of time order, at 1 then at 0, yet the duration is 1 and the
            // transform rises from x = 0 at time 0 to x = 2 at time 1.
            NeoAnimation Walk = new NeoAnimation("walk", new NeoBone[] { new NeoBone(0, new List<NeoKeyFrame> { Key(1, 2), Key(0, 0) }) }, 1);
            Assert.Equal(1f, Walk.Duration);

            // saved and loaded back compressed, as ActiveAnimationArray loads an animation
            MemoryStream Stream = new MemoryStream();
            Walk.SaveAsCompressed(new BinaryWriter(Stream));
            Stream.Position = 0;
            NeoAnimation Loaded = new NeoAnimation(new BinaryReader(Stream), true);

            MatrixClass Result = MatrixClass.Create();
            foreach (NeoAnimation Animation in new NeoAnimation[] { Walk, Loaded })
            {
                // Between the keys the translation is linear: at 0.25 it is 0.25 × 2 = 0.5 and at
                // 0.5 it is 1, checked in M41, for both the built and the reloaded animation.
                Animation.GetBoneTransform(0, 0.25f, Result);
                Assert.Equal(0.5f, Result.M41, 4);
                Animation.GetBoneTransform(0, 0.5f, Result);
                Assert.Equal(1f, Result.M41, 4);
            }
        }

        [Fact]
        public void OptimiseDropsOnlyTheKeyFramesTheirNeighboursImply()
        {
            NeoBone OnTheWay = new NeoBone(0, new List<NeoKeyFrame> { Key(0, 0), Key(0.25f, 0.5f), Key(1, 2) });
            NeoBone OffTheWay = new NeoBone(0, new List<NeoKeyFrame> { Key(0, 0), Key(0.25f, 1.5f), Key(1, 2) });

            OnTheWay.Optimise();
            OffTheWay.Optimise();

            // Both bones go from x = 0 at time 0 to 2 at time 1, a line giving 0.5 at 0.25:
            // Optimise drops OnTheWay's middle key, which lies on it, and keeps OffTheWay's at
            // 1.5.
            Assert.Equal(2, OnTheWay.KeyFrames.Count);
            Assert.Equal(3, OffTheWay.KeyFrames.Count);
        }

        [Fact]
        public void TextManagerLaysALongWordOverLinesFrameAfterFrame()
        {
            LoadLevel(() => { });
            Guid TextID = Guid.NewGuid();
            // Six letters in MojiFont under a fresh Guid, which ClearText later uses to take the
            // text away.
            Game.Scene.SetDisplayText("ABCDEF", "", new EntityNameStruct("MojiFont", null),
                new Vector2Class(-0.5f, 0.5f), new Vector2Class(0.35f, 0.5f), new Vector2Class(0.1f, 0.1f), TextID);
            // TextManager and its LineText are private, so they are read by reflection; LineText
            // is read again after each frame.
            object TextManager = typeof(SceneBase).GetField("TextManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game.Scene);
            FieldInfo LineText = TextManager.GetType().GetField("LineText", BindingFlags.Instance | BindingFlags.NonPublic);

            for (int Frame = 0; Frame < 2; Frame++)
            {
                // a frame as MainLoop.Render and LevelRunningBase.Render draw it
                Game.RenderController.PreRender();
                Game.RenderController.BeginRender_0_LinearDepth(ColorClass.CreateAs_Black());
                Game.Scene.Draw_0_Initial_LinearDepth(Step);
                Game.RenderController.BeginRender_1_AlphaTest();
                Game.Scene.Draw_1_AlphaTest();
                Game.RenderController.BeginRender_2_Lighting();
                Game.Scene.Draw_2_Lighting();
                Game.RenderController.BeginRender_3_AlphaBlend();
                Game.Scene.Draw_3_AlphaBlend();
                Game.Scene.PostDraw();
                Game.RenderController.EndRender();

                // The word is laid over two lines of three entries each, the second starting 3
                // after the first; the check holds on both frames, so laying it out again on the
                // next frame gives the same lines.
                ExtendableArray<ExtendableArray<int>> Lines = (ExtendableArray<ExtendableArray<int>>)LineText.GetValue(TextManager);
                Assert.Equal(2, Lines.Count);
                Assert.Equal(3, Lines[0].Count);
                Assert.Equal(3, Lines[1].Count);
                Assert.Equal(Lines[0][0] + 3, Lines[1][0]);
            }
            // The text is taken away so later tests on the shared game do not draw it.
            Game.Scene.ClearText(TextID);
        }

        [Fact]
        public void UpdateThreadsRunAsGame1StartsThem()
        {
            GameEmptyPhysicsVolume Ball = null;
            LoadLevel(() => Ball = Volume("Ball", 0));
            LookAtOrigin();
            Game.Scene.AddNode(Ball);
            Game.Scene.Animate(Step);

            // Game1.InitializeThreads (the fixture's Game1 stops before it while MainLoop's content is missing), then one round of UpdateThread2 and UpdateThread3
            bool StartedHere = Fixture.Field<object>("MainLoop") == null;
            // The three threads are started here only when MainLoop is null, and only then killed
            // in finally, so threads the game runs itself are left alone.
            if (StartedHere)
            {
                GameParticleMachine.BeginParticleAnimationThread();
                LayeredController.BeginAnimationThread(Game);
                SceneBase.BeginAlphaSortThread(Game);
            }
            try
            {
                Exception Error = null;
                // One round of each thread body runs on a new thread; an exception there is kept
                // in Error and asserted after Join, so it fails this test rather than going
                // unhandled on that thread.
                Thread Update = new Thread(() =>
                {
                    try
                    {
                        GameParticleMachine.ParticleMachineAnimationThread(Step);
                        LayeredController.AnimationThread(Step);
                        SceneBase.AlphaSortThread(Step);
                    }
                    catch (Exception e)
                    {
                        Error = e;
                    }
                });
                Update.Start();
                Update.Join();
                Assert.Null(Error);

                // the scene's next animate takes the list that the alpha sort thread gathered
                Game.Scene.Animate(Step);
                Assert.True(Game.Scene.ActiveItemList.ContainsObj(Ball));
            }
            finally
            {
                if (StartedHere)
                {
                    GameParticleMachine.KillParticleAnimationThread();
                    LayeredController.KillAnimationThread();
                    SceneBase.KillAlphaSortThread();
                }
            }
        }
    }
}
