/*
 * Keeps animation data that several animated bodies share: a default animation, the indices of its
 * animated bones, a bone organiser, and a cache of named animations filled on demand. A static
 * registry holds one collection per body name. LoadCollection finds or creates the entry from a
 * template collection and counts references. DecrReference lowers that count, and Flush drops
 * unreferenced entries not listed in the new load info, then clears their caches. Templates come
 * from the public constructors, by parsing a file or reading a stream.
 */
using System;
using System.Collections.Generic;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading;
using System.IO;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class AnimationCollection
    {
        private BoneOrganiser BoneOrganiser;
        public int[] AnimatedBones;
        public NeoAnimation DefaultAnimation;
        internal EntityNameStruct AnimatedBodyName;
        private GameInstance GameInstance;

        /// <summary>
        /// Registry keyed by AnimatedBodyName; LoadCollection and the removal step in Flush lock on
        /// this list.
        /// </summary>
        internal static List<AnimationCollection> LoadedCollections = new List<AnimationCollection>();

        //animation collections are shared so different instances of the robot can refer to the same collection
        internal ActiveAnimationArray ani_stack;
        /// <summary>
        /// Raised by LoadCollection only when AddReference is true and lowered by DecrReference;
        /// Flush can drop a collection once this is zero or less.
        /// </summary>
        internal int References;

        /// <summary>
        /// Records which bone slots the default animation fills; for example, Bones of [b0, null,
        /// b2] gives AnimatedBones {0, 2}.
        /// </summary>
        private void Initialise(BotFrame[] bot_frames, string default_animation_file)
        {
            NeoParser PM = new NeoParser("default", default_animation_file);
            PM.Parse(this.BoneOrganiser, bot_frames);
            this.DefaultAnimation = PM.Result;

            int c = this.DefaultAnimation.Bones.Length;
            List<int> animatedBones = new List<int>();
            for (int a = 0; a < c; a++)
            {
                if (DefaultAnimation.Bones[a] != null)
                {
                    animatedBones.Add(a);
                }
            }
            this.AnimatedBones = animatedBones.ToArray();
        }

        public string DebugInfo()
        {
            return string.Format("{0} ({1})", AnimatedBodyName.Name, ani_stack.names.Count);
        }

        public void DecrReference()
        {
            References--;
        }

        public NeoAnimation GetAnimation(EntityNameStruct aniname)
        {
            // The lock stops two threads that miss the cache for the same name from both adding
            // it.
            lock (this)
            {
                NeoAnimation animation = ani_stack.GetAnimation(aniname);
                if (animation == null)
                {
                    animation = ani_stack.AddAnimation(GameInstance, aniname);
                }

                return animation;
            }
        }

        public void ClearAnimationCache()
        {
            ani_stack.Clear();
        }

        public static void Flush(LoadedCollectionsInfo newCollectionsInfo)
        {
            //create a temporary list of all items which need removal
            List<AnimationCollection> removeMe = new List<AnimationCollection>();

            foreach (AnimationCollection Ani in LoadedCollections)
            {
                if (Ani.References <= 0 && !newCollectionsInfo.Contains(Ani))
                {
                    removeMe.Add(Ani);
                }
            }

            foreach (AnimationCollection Ani in removeMe)
            {
                lock (LoadedCollections)
                {
                    for (int a = 0; a < LoadedCollections.Count; a++)
                    {
                        if (LoadedCollections[a] == Ani)
                        {
                            LoadedCollections.RemoveAt(a);
                            break;
                        }
                    }
                }
                Ani.ClearAnimationCache();
            }
        }

        public static AnimationCollection LoadCollection(AnimationCollection scollection, EntityNameStruct AnimatedBodyName,
            EntityNameStruct InheritedItemName, GameInstance GameInstance, bool AddReference)
        {
            lock (LoadedCollections)
            {
                // A valid inherited animated body replaces the key, so bodies that inherit it
                // share one collection.
                if (InheritedItemName.IsValid(GameInstance, GameItemTypes.AnimatedBody))
                {
                    AnimatedBodyName = InheritedItemName;
                    InheritedItemName = new EntityNameStruct();
                }
                int i = -1;
                for (int a = 0; a < AnimationCollection.LoadedCollections.Count; a++)
                {
                    if (AnimationCollection.LoadedCollections[a].AnimatedBodyName == AnimatedBodyName)
                    {
                        i = a;
                        break;
                    }
                }
                // A new entry takes the template's DefaultAnimation, AnimatedBones and
                // BoneOrganiser by reference. When an entry already exists, the template's
                // DefaultAnimation is released instead, since nothing keeps it.
                if (i < 0)
                {
                    AnimationCollection.LoadedCollections.Add(new AnimationCollection(scollection, AnimatedBodyName, InheritedItemName, GameInstance));
                    i = AnimationCollection.LoadedCollections.Count - 1;
                }
                else
                {
                    scollection.DefaultAnimation.Dispose();
                }
                if (AddReference)
                {
                    AnimationCollection.LoadedCollections[i].References++;
                }

                return LoadedCollections[i];
            }
        }

        /// <summary>
        /// Template collections built here have no ani_stack or name, so GetAnimation,
        /// ClearAnimationCache and DebugInfo need one registered through LoadCollection.
        /// </summary>
        public AnimationCollection(BotFrame[] bot_frames, BoneOrganiser BoneOrganiser, string default_animation_file)
        {
            this.BoneOrganiser = BoneOrganiser;
            Initialise(bot_frames, default_animation_file);
        }

        private AnimationCollection(AnimationCollection scollection, EntityNameStruct ItemName, EntityNameStruct InheritedItemName, GameInstance GameInstance)
        {
            AnimatedBodyName = ItemName;
            this.GameInstance = GameInstance;
            BoneOrganiser = scollection.BoneOrganiser;
            DefaultAnimation = scollection.DefaultAnimation;
            AnimatedBones = scollection.AnimatedBones;
            ani_stack = new ActiveAnimationArray();
        }

        public AnimationCollection(BinaryReader breader)
        {
            DefaultAnimation = new NeoAnimation(breader);
            AnimatedBones = SerialUtilities.ReadIntArray(breader);
            BoneOrganiser = new BoneOrganiser(breader);
        }

        public void Write(BinaryWriter bwriter)
        {
            // Clips the in-memory DefaultAnimation itself, not a copy; the field order matches the
            // BinaryReader constructor.
            DefaultAnimation.ClipTo1Frame();
            DefaultAnimation.Write(bwriter);
            SerialUtilities.Write(bwriter, AnimatedBones);
            BoneOrganiser.Write(bwriter);
        }
    }
}
