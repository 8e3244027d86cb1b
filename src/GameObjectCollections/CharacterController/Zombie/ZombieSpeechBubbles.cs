/*
 * Singleton collection holding one disabled rigid body for each entry of SpeechBubbles, created
 * once and added to the scene as a top-level node. Callers pass index sets into that table and get
 * back a disabled bubble, searching from a random start, or fetch a bubble by index directly. A
 * bubble counts as free only while it is disabled.
 */
using System;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects;

namespace GameObjectCollections.CharacterController.Zombie
{
    public class ZombieSpeechBubbles : BaseCollection
    {
        private Random Random = new Random();

        /// <summary>
        /// A bubble's index here is its position in CollectionNodes, which is what the index arrays
        /// passed in refer to.
        /// </summary>
        public static EntityNameStruct[] SpeechBubbles = new EntityNameStruct[]
        {
            new EntityNameStruct("Blood", "SpeechBubbles"),
            new EntityNameStruct("Brains", "SpeechBubbles"),
            new EntityNameStruct("Die", "SpeechBubbles"),
            new EntityNameStruct("give_brains", "SpeechBubbles"),
            new EntityNameStruct("kill_you", "SpeechBubbles"),
        };

        #region Singleton

        private static ZombieSpeechBubbles instance = null;

        public static ZombieSpeechBubbles Instance { get { return instance; } }
        public static void Initialize(GameInstance GameInstance)
        {
            // Initialize may run only once; a second call throws.
            if (ZombieSpeechBubbles.instance != null)
                throw new Exception("zombie speech bubble double load");

            ZombieSpeechBubbles.instance = new ZombieSpeechBubbles(GameInstance);

            ZombieSpeechBubbles.instance.TopLevel = true;
            GameInstance.Scene.AddNode_Instant(ZombieSpeechBubbles.instance);
        }

        #endregion

        private ZombieSpeechBubbles(GameInstance GameInstance)
            : base(GameInstance)
        {
            for (int i = 0; i < SpeechBubbles.Length; i++)
            {
                this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, SpeechBubbles[i]));
                // Relies on AddObject_Instant appending, so node i matches SpeechBubbles[i].
                this.CollectionNodes[i].Enabled = false;
            }
        }

        public override void Dispose()
        {
            //no disposing, never unloaded
        }

        public GameRigidBody GetRandomSpeechBubble(int[] MyBubbles)
        {
            if (MyBubbles == null || MyBubbles.Length == 0)
                return null;

            // Starts at a random slot and wraps: with MyBubbles {3,0,4} and Index 1 it checks 0,
            // then 4, then 3, and returns the first disabled one; null if all are enabled.
            int Index = this.Random.Next(MyBubbles.Length);

            for (int i = 0; i < MyBubbles.Length; i++)
            {
                int index = (MyBubbles[(i + Index) % MyBubbles.Length]);
                GameRigidBody Check = (GameRigidBody)this.CollectionNodes[index];
                if (!Check.Enabled)
                    return Check;

            }

            return null;
        }

        public GameRigidBody GetSpeechBubble(int Index)
        {
            // Index is a position in SpeechBubbles; the bubble is returned whether or not it is
            // enabled.
            return (GameRigidBody)this.CollectionNodes[Index];
        }

        public override CollectionTypes CollectionType { get { return CollectionTypes.ZombieSpeechBubbles; } }
    }
}
