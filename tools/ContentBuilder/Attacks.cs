using System;
using System.IO;
using Base3DWrappers;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using GameObjectCollections;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.EntityStorage;
using MadPhysicsDefinitions.Bodies;
using Utilities;

namespace ContentBuilder
{
    /// <summary>
    /// The player's weapons as 004 SilenceController loads them, and the plain bodies they are made of: rigid bodies
    /// (.rmi, 005 GameRigidBody), physics volumes (005 GameEmptyPhysicsVolume), projectiles (004 ProjectileAttack) and
    /// guns (004 GunAttack). No sound, particle, flare, light or laser; bodies are shapeless and one blank triangle.
    /// </summary>
    static class Attacks
    {
        #region Pieces

        /// <summary>
        /// No sound: a SoundWrapper's name, empty (SoundWrapper.IsValid is false).
        /// </summary>
        public static void NoSound(BinaryWriter W)
        {
            new EntityNameStruct("", null).Write(W);
        }

        /// <summary>
        /// GameObject (no inherited item) and GamePhysicsEntity (a shapeless body of the given size, no connections).
        /// </summary>
        public static void PhysicsEntity(BinaryWriter W, float Size)
        {
            PhysicsEntity(W, new Empty_CreationInfo(Vector3Class.Create(Size, Size, Size)));
        }

        /// <summary>
        /// GameObject (no inherited item) and GamePhysicsEntity (the body, no connections).
        /// </summary>
        public static void PhysicsEntity(BinaryWriter W, PhysicsBodyCreationInfo Info)
        {
            W.Write(false);
            W.Write((byte)Info.PhysicsBodyType);
            Info.Write(W);
            W.Write(0);
        }

        /// <summary>
        /// A body of one sphere, in the physics world.
        /// </summary>
        public static PhysicsBodyCreationInfo Sphere(float Radius)
        {
            return new Compound_CreationInfo(new MadPhysicsDefinitions.Primitives.Sphere(Radius));
        }

        /// <summary>
        /// GameVisiblePhysicsEntity and GameBody: no shadow, no damage spheres, the mass, upright, no visible area.
        /// </summary>
        public static void Body(BinaryWriter W, float Mass)
        {
            W.Write(false);
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(0);
            W.Write(false);
            W.Write(Mass);
            W.Write(false);
            SerialUtilities.Write(W, Vector3Class.Create(0f, 1f, 0f));
            W.Write("Concrete");
            W.Write(false);
        }

        public static void Container(BinaryWriter W, ConatinerTypes Type, EntityNameStruct Name, GameItemTypes ItemType)
        {
            Container(W, Type, Name, ItemType, Vector3Class.Create());
        }

        /// <summary>
        /// A container of a collection's node (GameObjectContainer.Write): its kind, the item's name and type, where it stands.
        /// </summary>
        public static void Container(BinaryWriter W, ConatinerTypes Type, EntityNameStruct Name, GameItemTypes ItemType, Vector3Class Translation)
        {
            W.Write((byte)Type);
            Name.Write(W);
            W.Write("");
            W.Write((byte)ItemType);
            SerialUtilities.Write(W, Translation);
            SerialUtilities.Write(W, Vector3Class.Create());
        }

        /// <summary>
        /// The nodes of a projectile or bomb: its attack sphere (a physics volume, held by value) and its rigid body (by reference).
        /// </summary>
        static void AttackNodes(BinaryWriter W, EntityNameStruct RigidBody, float Radius)
        {
            W.Write(2);
            Container(W, ConatinerTypes.Value, new EntityNameStruct("", null), GameItemTypes.PhysicsVolume);
            PhysicsEntity(W, Sphere(Radius));
            W.Write((int)PhysicsTypes.Attack);
            Container(W, ConatinerTypes.Reference, RigidBody, GameItemTypes.RigidBody);
        }

        #endregion

        /// <summary>
        /// The mesh of every placeholder body: one blank triangle.
        /// </summary>
        public const string Mesh = "blank";

        /// <summary>
        /// A mesh file (.mom) as 008 MeshData3D reads it, written by MeshData.Write: one triangle.
        /// </summary>
        public static byte[] Triangle()
        {
            MeshData Mesh = new MeshData();
            Mesh.name = Attacks.Mesh;
            Mesh.indices = new short[] { 0, 1, 2 };
            Mesh.vertices = new VertexData[3];
            VertexData.InitializeRecycledVertexData();
            for (int i = 0; i < 3; i++)
            {
                Mesh.vertices[i] = VertexData.RecycledVertexData.RemoveFromTail();
                Mesh.vertices[i].position.SetValue(i == 1 ? 0.1f : 0f, i == 2 ? 0.1f : 0f, 0f);
                Mesh.vertices[i].normal.SetValue(0f, 0f, 1f);
                Mesh.vertices[i].texCoords.SetValue(i == 1 ? 1f : 0f, i == 2 ? 1f : 0f);
            }

            MemoryStream Stream = new MemoryStream();
            Mesh.Write(new BinaryWriter(Stream));
            return Stream.ToArray();
        }

        /// <summary>
        /// A rigid body (.rmi): a shapeless body of the given size, the blank triangle without texture, not rotating.
        /// </summary>
        public static byte[] RigidBody(float Size)
        {
            return RigidBody(new Empty_CreationInfo(Vector3Class.Create(Size, Size, Size)), 1f);
        }

        /// <summary>
        /// A rigid body (.rmi): the body with its mass (none: static), the blank triangle without texture, not rotating.
        /// </summary>
        public static byte[] RigidBody(PhysicsBodyCreationInfo Info, float Mass)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            PhysicsEntity(W, Info);
            Body(W, Mass);
            ShaderInfo Shader = new ShaderInfo();
            Shader.Effect = StandardShaders.Standard;
            Shader.LightingOn = false;
            Shader.MeshName = Mesh;
            Shader.Write(W);
            W.Write(false);
            W.Write((byte)0);
            return Stream.ToArray();
        }

        /// <summary>
        /// A projectile (.mcl): its attack sphere and its rigid body.
        /// </summary>
        public static byte[] Projectile(EntityNameStruct RigidBody)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);

            AttackNodes(W, RigidBody, 0.2f);

            W.Write(10f);                               // speed
            W.Write(false);                             // no gravity
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(-1);                                // no particle machine
            W.Write(1);                                 // attack power
            W.Write(-1);                                // no final explosion
            W.Write(0f);                                // non-attack collision time
            W.Write(false);                             // no vibration
            W.Write(false);                             // no camera shake
            W.Write(-1);                                // total energy
            W.Write(false);                             // no flying sound
            W.Write(false);                             // no final sound
            W.Write(false);                             // does not penetrate zombies
            return Stream.ToArray();
        }

        /// <summary>
        /// A gun (.mcl): one projectile (by reference) fired one at a time from the body's connection.
        /// </summary>
        public static byte[] Gun(EntityNameStruct Projectile, EntityNameStruct Accessory, string Connection)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);

            W.Write(2);
            Container(W, ConatinerTypes.CollectionReference, Projectile, GameItemTypes.Collection);
            W.Write((byte)CollectionTypes.ProjectileAttack);
            Container(W, ConatinerTypes.CollectionReference, Accessory, GameItemTypes.Collection);
            W.Write((byte)CollectionTypes.Accessory);

            W.Write(5);                                 // projectile cache size
            W.Write(1);                                 // the gun the character holds (SilenceController draws it): node 1
            W.Write(0);                                 // the projectile: node 0
            W.Write(Connection);                        // fired from the body's connection
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(-1);                                // no particle machine
            NoSound(W);                                 // fire sound
            SerialUtilities.Write(W, Vector3Class.Create());
            W.Write(0.2f);                              // auto fire rate, overheat time, cool down time, initial delay, initial rate
            W.Write(0f);
            W.Write(0f);
            W.Write(0f);
            W.Write(0.2f);
            W.Write(-1);                                // no overheat particle machine
            W.Write(false);
            NoSound(W);                                 // background fire sound
            NoSound(W);                                 // end sound
            W.Write(1);                                 // simultaneous projectiles
            W.Write(0f);
            W.Write(1);                                 // semi-auto burst count
            W.Write(0f);
            W.Write(-1);                                // no flare
            W.Write(false);                             // no vibration
            W.Write(false);                             // no camera shake
            W.Write(-1);                                // no fire light
            W.Write(-1);                                // no laser sight
            return Stream.ToArray();
        }
    
        /// <summary>
        /// A gun's accessory (.mcl, 004 GameAccessory): its rigid body on the named connection of the character's body, no textures.
        /// </summary>
        public static byte[] Accessory(EntityNameStruct RigidBody, string Connection)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);
            W.Write(1);
            Container(W, ConatinerTypes.Reference, RigidBody, GameItemTypes.RigidBody);
            W.Write(Connection);
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(false);
            W.Write(false);
            W.Write(false);
            return Stream.ToArray();
        }

        /// <summary>
        /// A bomb (.mcl, 004 BombAttack): its attack sphere and its rigid body; no particles, light or splatter.
        /// </summary>
        public static byte[] Bomb(EntityNameStruct RigidBody)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);
            AttackNodes(W, RigidBody, 2f);

            W.Write(2f);                                // fuse time
            W.Write(0.5f);                              // blast duration
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(1);                                 // attack power
            NoSound(W);                                 // fuse sound
            NoSound(W);                                 // blast sound
            W.Write(-1);                                // no fuse particle machine
            W.Write(-1);                                // no blast particle machine
            W.Write(false);                             // no blast vibration
            W.Write(false);                             // no blast camera shake
            W.Write(-1);                                // no blast light
            NoSound(W);                                 // ground collide sound
            W.Write(false);                             // no ground collide vibration
            W.Write(false);                             // no ground collide camera shake
            W.Write(-1);                                // no splatter
            return Stream.ToArray();
        }
    
        /// <summary>
        /// A melee attack (.mcl, 004 MeleeAttack): its attack sphere, struck from the body's connection while the
        /// attack's animation plays; no particles, vibration, shake or sound.
        /// </summary>
        public static byte[] Melee(string Connection, EntityNameStruct Animation)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);
            W.Write(1);
            Container(W, ConatinerTypes.Value, new EntityNameStruct("", null), GameItemTypes.PhysicsVolume);
            PhysicsEntity(W, Sphere(1.3f));             // reaches a zombie that strikes her
            W.Write((int)PhysicsTypes.Attack);

            W.Write(Connection);
            W.Write(1);                                 // attack power
            W.Write(0.1f);                              // attack start, end; particles start, end
            W.Write(0.3f);
            W.Write(0f);
            W.Write(0f);
            new AnimationInfo(Animation, 0f, 0f, 1f).Write(W);
            W.Write(-1);                                // no particle machine
            for (int i = 0; i < 2; i++)
            {
                W.Write(0f);                            // event time; no vibration, shake or sound
                W.Write(false);
                W.Write(false);
                W.Write(false);
            }
            W.Write(false);                             // impact: no vibration, shake or sound
            W.Write(false);
            W.Write(false);
            return Stream.ToArray();
        }
    
        /// <summary>
        /// A particle machine (.pmi, 005 GameParticleMachine): a shapeless body with no emitters.
        /// </summary>
        public static byte[] ParticleMachine()
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            PhysicsEntity(W, 1f);
            W.Write(false);
            SerialUtilities.Write(W, MatrixClass.CreateFromIdentity());
            W.Write(0);
            return Stream.ToArray();
        }
    }
}
