using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Base3DWrappers;
using GameObjects;
using GameObjects.Connections;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using GameObjects.EntityStorage;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.CharacterController.StateMachine.States;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;
using Utilities;

namespace ContentBuilder
{
    /// <summary>
    /// The player character as 004 SilenceController loads it: its character files (collections read by GameCharacter),
    /// its animated body (.ami, read by 005 GameAnimatedBody) and its animations (.ani, NeoAnimation compressed).
    /// The skeleton is a root bone with the frames the code names under it; the animations are still poses of the root;
    /// the body is a box with mass and has no mesh.
    /// </summary>
    static class Characters
    {
        /// <summary>
        /// Frames of the skeleton, one bone each: SilenceSmoothStillFireState.UpdateBonedAiming turns bones 6, 32 and 38.
        /// </summary>
        const int BoneCount = 40;

        static string BoneName(int Index)
        {
            return Index == 0 ? "root" : "bone" + Index;
        }

        /// <summary>
        /// The frames: the root, and under it one frame per bone; the first ones carry the connections (in their order) and
        /// then the damage sphere.
        /// </summary>
        static BotFrame[] Frames(int Connections)
        {
            BotFrame[] Frames = new BotFrame[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                Frames[i] = new BotFrame(BoneName(i), i);
                if (i > 0)
                {
                    Frames[i].Parent = 0;
                    Frames[i].Sibling = i + 1 < BoneCount ? i + 1 : -1;
                }
            }
            Frames[0].FirstChild = 1;
            for (int i = 0; i < Connections; i++)
            {
                Frames[1 + i].connectionIndex = i;
            }
            Frames[1 + Connections].damageIndex = 0;
            return Frames;
        }

        static string[] BoneNames()
        {
            string[] Names = new string[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                Names[i] = BoneName(i);
            }
            return Names;
        }

        /// <summary>
        /// A still pose of the skeleton: the root at rest at the given times. (NeoParser, the engine's importer of
        /// text animations, throws on this runtime: its key frames have no rotation or translation matrices.)
        /// </summary>
        static NeoAnimation StillPose(string Name, params float[] Times)
        {
            List<NeoKeyFrame> KeyFrames = new List<NeoKeyFrame>();
            foreach (float Time in Times)
            {
                KeyFrames.Add(KeyFrame(Time));
            }
            return new NeoAnimation(Name, new NeoBone[] { new NeoBone(0, KeyFrames) }, BoneCount);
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
        /// An animation file (.ani) as ActiveAnimationArray reads it: NeoAnimation.SaveAsCompressed, a still pose of the given length.
        /// </summary>
        public static byte[] Animation(string Name, float Length)
        {
            MemoryStream Stream = new MemoryStream();
            StillPose(Name, 0f, Length).SaveAsCompressed(new BinaryWriter(Stream));
            return Stream.ToArray();
        }

        /// <summary>
        /// An animated body (.ami) as GameAnimatedBody reads it, down its bases GameBody, GameVisiblePhysicsEntity,
        /// GamePhysicsEntity and GameObject: a box of the character's size with mass, whose position is its centre, the
        /// named connections, a damage sphere round it, the frames, the still pose as its default animation, no shaders.
        /// </summary>
        public static byte[] AnimatedBody(Vector3Class Size, string DamageSphere, params string[] Connections)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);

            // GameObject: no inherited item
            W.Write(false);

            // GamePhysicsEntity: the body (PhysicsBodyStorage.Read), the connection spheres
            W.Write((byte)PhysicsBodyTypes.Compound);
            new Compound_CreationInfo(new Box(Size)).Write(W);
            W.Write(Connections.Length);
            foreach (string Name in Connections)
            {
                W.Write(true);
                new ConnectionSphere(Name, 0.1f, null).Write(W);
            }

            // GameVisiblePhysicsEntity: casts no shadow, mesh transform
            W.Write(false);
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());

            // GameBody: the damage sphere (a body and its name), not billboarded, mass, (unused), up vector, material, no visible area
            W.Write(1);
            W.Write(true);
            W.Write((byte)PhysicsBodyTypes.Compound);
            new Compound_CreationInfo(new Sphere(0.5f * Size.Y)).Write(W);
            W.Write(DamageSphere);
            W.Write(false);
            W.Write(1f);
            W.Write(false);
            SerialUtilities.Write(W, Vector3Class.Create(0f, 1f, 0f));
            W.Write("TestChar1");
            W.Write(false);

            // GameAnimatedBody: render frames, animation collection, bone names, shaders
            BotFrame[] Frames = Characters.Frames(Connections.Length);
            W.Write(Frames.Length);
            foreach (BotFrame Frame in Frames)
            {
                W.Write(true);
                Frame.Write(W);
            }
            // (as AnimationCollection.Write: the default animation of one frame, the animated bones, the bone organiser)
            StillPose("default", 0f).Write(W);
            SerialUtilities.Write(W, new int[] { 0 });
            new BoneOrganiser(BoneNames(), Frames).Write(W);
            SerialUtilities.Write(W, BoneNames());
            W.Write(0);

            return Stream.ToArray();
        }

        #region State machines

        /// <summary>
        /// A state of the game's own class, holding only the values that differ from those its SetInitialValues gives
        /// (the file's values are read over them), to be written by its own Write.
        /// </summary>
        public static CharacterState State<T>(string Name) where T : CharacterState
        {
            CharacterState State = (CharacterState)RuntimeHelpers.GetUninitializedObject(typeof(T));
            State.StateName = Name;
            State.StateTransitions = new Dictionary<int, string>();
            State.StateAnimations = new Dictionary<string, AnimationInfo>();
            State.StateFloats = new Dictionary<string, float>();
            State.StateSounds = new Dictionary<string, SoundWrapper>();
            State.StateBools = new Dictionary<string, bool>();
            return State;
        }

        public static CharacterState On(this CharacterState State, TransitionEventTypes Event, string Next)
        {
            State.StateTransitions[(int)Event] = Next;
            return State;
        }

        public static CharacterState Plays(this CharacterState State, string Key, EntityNameStruct Animation)
        {
            State.StateAnimations[Key] = new AnimationInfo(Animation, 0f, 0f, 1f);
            return State;
        }

        public static CharacterState Set(this CharacterState State, string Key, float Value)
        {
            State.StateFloats[Key] = Value;
            return State;
        }

        public static CharacterState Set(this CharacterState State, string Key, bool Value)
        {
            State.StateBools[Key] = Value;
            return State;
        }

        #endregion

        /// <summary>
        /// A character file (.mcl) as GameCharacter reads it: the collection's one node, a reference to its animated
        /// body (the character node), its state machine and no named animations, values, sounds, shakes or vibrations.
        /// </summary>
        public static byte[] Character(EntityNameStruct Body, CharacterStateMachine StateMachine)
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
            StateMachine.Write(W);
            for (int i = 0; i < 6; i++)
            {
                W.Write(0);
            }

            return Stream.ToArray();
        }
    }
}
