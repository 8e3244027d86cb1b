using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using GameObjects;
using GameObjects.Connections;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using GameObjects.EntityStorage;
using GameObjectCollections.CharacterController.StateMachine;
using MadPhysicsDefinitions.Bodies;
using Utilities;

namespace ContentBuilder
{
    /// <summary>
    /// The player character as 004 SilenceController loads it: its character files (collections read by GameCharacter),
    /// its animated body (.ami, read by 005 GameAnimatedBody) and its animations (.ani, NeoAnimation compressed).
    /// The skeleton is one bone, "root"; the animations are a still pose; the body has no mesh.
    /// </summary>
    static class Characters
    {
        const string Bone = "root";

        static BotFrame[] Frames()
        {
            return new BotFrame[] { new BotFrame(Bone, 0) };
        }

        static BoneOrganiser Organiser(BotFrame[] Frames)
        {
            return new BoneOrganiser(new string[] { Bone }, Frames);
        }

        /// <summary>
        /// A still pose of the skeleton: the bone at rest at the given times. (NeoParser, the engine's importer of
        /// text animations, throws on this runtime: its key frames have no rotation or translation matrices.)
        /// </summary>
        static NeoAnimation StillPose(string Name, params float[] Times)
        {
            List<NeoKeyFrame> KeyFrames = new List<NeoKeyFrame>();
            foreach (float Time in Times)
            {
                KeyFrames.Add(KeyFrame(Time));
            }
            return new NeoAnimation(Name, new NeoBone[] { new NeoBone(0, KeyFrames) }, 1);
        }

        /// <summary>
        /// A key frame at rest, made through NeoKeyFrame's public (file) constructor.
        /// </summary>
        static NeoKeyFrame KeyFrame(float Time)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(Time);
            W.Write(Time);
            SerialUtilities.Write(W, Vector3Class.Create());
            SerialUtilities.Write(W, Vector3Class.Create());
            Stream.Position = 0;
            return new NeoKeyFrame(new BinaryReader(Stream));
        }

        /// <summary>
        /// An animation file (.ani) as ActiveAnimationArray reads it: NeoAnimation.SaveAsCompressed.
        /// </summary>
        public static byte[] Animation(string Name)
        {
            MemoryStream Stream = new MemoryStream();
            StillPose(Name, 0f, 1f).SaveAsCompressed(new BinaryWriter(Stream));
            return Stream.ToArray();
        }

        /// <summary>
        /// An animated body (.ami) as GameAnimatedBody reads it, down its bases GameBody, GameVisiblePhysicsEntity,
        /// GamePhysicsEntity and GameObject: a shapeless body of the character's size with the named connections,
        /// one frame, the still pose as its default animation, no shaders.
        /// </summary>
        public static byte[] AnimatedBody(params string[] Connections)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);

            // GameObject: no inherited item
            W.Write(false);

            // GamePhysicsEntity: the body (PhysicsBodyStorage.Read), the connection spheres
            W.Write((byte)PhysicsBodyTypes.Orphan);
            new Empty_CreationInfo(Vector3Class.Create(1f, 2f, 1f)).Write(W);
            W.Write(Connections.Length);
            foreach (string Name in Connections)
            {
                W.Write(true);
                new ConnectionSphere(Name, 0.1f, null).Write(W);
            }

            // GameVisiblePhysicsEntity: casts no shadow, mesh transform
            W.Write(false);
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());

            // GameBody: no damage spheres, not billboarded, mass, (unused), up vector, material, no visible area
            W.Write(0);
            W.Write(false);
            W.Write(1f);
            W.Write(false);
            SerialUtilities.Write(W, Vector3Class.Create(0f, 1f, 0f));
            W.Write("TestChar1");
            W.Write(false);

            // GameAnimatedBody: render frames, animation collection, bone names, shaders
            BotFrame[] Frames = Characters.Frames();
            W.Write(Frames.Length);
            foreach (BotFrame Frame in Frames)
            {
                W.Write(true);
                Frame.Write(W);
            }
            // (as AnimationCollection.Write: the default animation of one frame, the animated bones, the bone organiser)
            StillPose("default", 0f).Write(W);
            SerialUtilities.Write(W, new int[] { 0 });
            Organiser(Frames).Write(W);
            SerialUtilities.Write(W, new string[] { Bone });
            W.Write(0);

            return Stream.ToArray();
        }

        /// <summary>
        /// A character file (.mcl) as GameCharacter reads it: the collection's one node, a reference to its animated
        /// body (the character node), an empty state machine and no named animations, values, sounds, shakes or vibrations.
        /// </summary>
        public static byte[] Character(EntityNameStruct Body)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);

            // GameObject: no inherited item
            W.Write(false);

            // GameObjectCollection: one node
            W.Write(1);
            GameObjectContainer_Reference Node = (GameObjectContainer_Reference)Activator.CreateInstance(typeof(GameObjectContainer_Reference), true);
            Node.ObjectName = Body;
            Node.ObjectType = GameItemTypes.AnimatedBody;
            Node.Write(W);

            // GameCharacter
            new CharacterStateMachine(null, null, new List<CharacterState>(), "").Write(W);
            for (int i = 0; i < 6; i++)
            {
                W.Write(0);
            }

            return Stream.ToArray();
        }
    }
}
