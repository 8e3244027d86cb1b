using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.PowerUp;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.EntityStorage;
using Utilities;

namespace ContentBuilder
{
    /// <summary>
    /// What the survival waves send, as the level's EnemyWrapper loads it: a zombie (004 ZombieCharacter, a collection read
    /// down EnemyCharacter and GameCharacter), the wrapper itself (written by EnemyWrapper.Write), and a power-up (004
    /// GamePowerUp, whose collection writer has no container for its rigid body).
    /// </summary>
    class Zombies : EnemyWrapper
    {
        // GameObject's constructors need a running GameInstance; the writer needs only the fields that Write reads
        private Zombies() : base(null, new EntityNameStruct(), CollectionTypes.Zombie)
        {
        }

        /// <summary>
        /// A zombie (.mcl): its body (node 0, its one destruct state) and attack sphere (node 1, a physics volume by value,
        /// round the body's centre), an empty state machine (LoadZombieCharacter makes its own), the animations it plays,
        /// the times its attack strikes, and its own values: one hit kills it, it chases at once, turns, strikes when close,
        /// no gun, particles, remains, speech bubbles, splatter or sound.
        /// </summary>
        public static byte[] Zombie(EntityNameStruct Body, Dictionary<string, EntityNameStruct> Animations)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);

            // GameObject, GameObjectCollection: the nodes
            W.Write(false);
            W.Write(2);
            Attacks.Container(W, ConatinerTypes.Reference, Body, GameItemTypes.AnimatedBody);
            Attacks.Container(W, ConatinerTypes.Value, new EntityNameStruct("", null), GameItemTypes.PhysicsVolume);
            Attacks.PhysicsEntity(W, Attacks.Sphere(0.8f));
            W.Write((int)PhysicsTypes.Sim);

            // GameCharacter: state machine, animations, bools, floats, sounds, camera shakes, vibrations
            new CharacterStateMachine(null, null, new List<CharacterState>(), "").Write(W);
            W.Write(Animations.Count);
            foreach (string Name in Animations.Keys)
            {
                W.Write(Name);
                new AnimationInfo(Animations[Name], 0f, 0f, 1f).Write(W);
            }
            W.Write(0);
            W.Write(2);
            W.Write("MeleeBeginTime");
            W.Write(0.3f);
            W.Write("MeleeEndTime");
            W.Write(0.6f);
            W.Write(0);
            W.Write(0);
            W.Write(0);

            // ZombieCharacter
            SerialUtilities.Write(W, new int[] { 1 });  // energy levels
            W.Write(-1);                                // no blood particles
            SerialUtilities.Write(W, new int[] { -1 }); // no death particles
            W.Write(1);                                 // attack sphere: node 1, on the body's centre
            W.Write(false);
            W.Write(400f);                              // aggro distance squared
            W.Write(2.5f);                              // move speed
            Attacks.NoSound(W);                         // damage sound
            Attacks.NoSound(W);                         // death sound
            W.Write(0.2f);                              // turn time
            W.Write(false);                             // not a jumper: jump time, velocity up, along
            W.Write(0.2f);
            W.Write(70f);
            W.Write(10f);
            W.Write(true);                              // melee within 1.5
            W.Write(2.25f);
            W.Write(-1);                                // no gun: fire time, distances squared
            W.Write(0f);
            W.Write(4f);
            W.Write(4f);
            W.Write(-1);                                // no remains
            W.Write("");                                // no speech bubbles
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(2f);
            SerialUtilities.Write(W, new int[0]);
            W.Write(-1);                                // no initial particles
            W.Write(false);                             // walks
            W.Write(0f);
            W.Write(-1);                                // no splatter
            return Stream.ToArray();
        }

        /// <summary>
        /// The level's node that spawns the zombie (a collection held by value): endless spawns, each 3 seconds while fewer
        /// than 3 (as the current wave allows) are up, as soon as a player comes within 15, seen or not, chasing at once.
        /// </summary>
        public static void Wrapper(BinaryWriter W, EntityNameStruct Zombie, Vector3Class Position)
        {
            Attacks.Container(W, ConatinerTypes.CollectionValue, new EntityNameStruct("ZombieWrapper", null), GameItemTypes.Collection, Position);
            W.Write((byte)CollectionTypes.EnemyWrapper);

            Zombies Wrapper = (Zombies)RuntimeHelpers.GetUninitializedObject(typeof(Zombies));
            Wrapper.inheritedItemName = new EntityNameStruct();
            Wrapper.EnemyName = Zombie;
            Wrapper.EnemyType = CollectionTypes.Zombie;
            Wrapper.EnableDistSquared_Z = 225;
            Wrapper.DisableDistSquared_Z = 900;
            Wrapper.EnableDistSquared_Y = 100;
            Wrapper.DisableDistSquared_Y = 400;
            Wrapper.SpawnCount = 0;
            Wrapper._SimultaneousCount = 3;
            Wrapper.SpawnVisible = true;
            Wrapper.ImmediateAggro = true;
            Wrapper.SpawnRate = 3;
            Wrapper.Write(W);
        }

        /// <summary>
        /// A power-up (.mcl): its item, a rigid body by reference; its type; no particle machines, no sound.
        /// </summary>
        public static byte[] PowerUp(EntityNameStruct Item, GamePowerUp.PowerUpTypes Type)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);
            W.Write(1);
            Attacks.Container(W, ConatinerTypes.Reference, Item, GameItemTypes.RigidBody);
            W.Write((byte)Type);
            W.Write(-1);
            W.Write(-1);
            W.Write(false);
            return Stream.ToArray();
        }

        /// <summary>
        /// The level's node that places the power-up (a collection by reference).
        /// </summary>
        public static void PowerUpNode(BinaryWriter W, EntityNameStruct PowerUp, Vector3Class Position)
        {
            Attacks.Container(W, ConatinerTypes.CollectionReference, PowerUp, GameItemTypes.Collection, Position);
            W.Write((byte)CollectionTypes.PowerUp);
        }
    }
}
