/*
 * Takes a snapshot of the animation collections that still have references, and of the animation
 * names each one holds. The snapshot can be written to a stream and read back. PreLoadCollections
 * then loads each collection and requests every listed animation. It advances a counter whose
 * final increase equals GetPreLoadCount.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    public class LoadedCollectionsInfo
    {
        AnimationCollection[] LoadedCollections;
        EntityNameStruct[][] LoadedAnis;

        /// <summary>
        /// Only collections whose References count is above zero are captured.
        /// </summary>
        public LoadedCollectionsInfo()
        {
            List<AnimationCollection> CollectionsList = new List<AnimationCollection>();
            for (int a = 0; a < AnimationCollection.LoadedCollections.Count; a++)
            {
                if (AnimationCollection.LoadedCollections[a].References > 0)
                {
                    CollectionsList.Add(AnimationCollection.LoadedCollections[a]);
                }
            }
            LoadedCollections = CollectionsList.ToArray();


            LoadedAnis = new EntityNameStruct[LoadedCollections.Length][];
            for (int a = 0; a < LoadedCollections.Length; a++)
            {
                LoadedAnis[a] = LoadedCollections[a].ani_stack.names.ToArray();
            }
        }


        public void Write(BinaryWriter bwriter)
        {
            // Layout for each collection: the collection, its body name, the name count and the
            // names; the reading constructor mirrors this order.
            bwriter.Write(LoadedCollections.Length);
            for (int a = 0; a < LoadedCollections.Length; a++)
            {
                LoadedCollections[a].Write(bwriter);
                LoadedCollections[a].AnimatedBodyName.Write(bwriter);
                bwriter.Write(LoadedAnis[a].Length);
                for (int b = 0; b < LoadedAnis[a].Length; b++)
                {
                    LoadedAnis[a][b].Write(bwriter);
                }
            }
        }

        public LoadedCollectionsInfo(BinaryReader breader)
        {
            LoadedCollections = new AnimationCollection[breader.ReadInt32()];
            LoadedAnis = new EntityNameStruct[LoadedCollections.Length][];
            for (int a = 0; a < LoadedCollections.Length; a++)
            {
                LoadedCollections[a] = new AnimationCollection(breader);
                LoadedCollections[a].AnimatedBodyName = new EntityNameStruct(breader);
                LoadedAnis[a] = new EntityNameStruct[breader.ReadInt32()];

                for (int b = 0; b < LoadedAnis[a].Length; b++)
                {
                    LoadedAnis[a][b] = new EntityNameStruct(breader);
                }
            }

        }

        public int GetPreLoadCount()
        {
            int Result = 0;
            for (int a = 0; a < LoadedCollections.Length; a++)
            {
                Result += LoadedAnis[a].Length;
            }
            return Result;
        }


        public void PreLoadCollections(GameInstance GameInstance, bool IncrRef, ref int Counter)
        {
            for (int a = 0; a < LoadedCollections.Length; a++)
            {
                // Each collection is loaded with an empty inherited name; IncrRef decides whether
                // its reference count is raised.
                AnimationCollection AnimatedBodyCollection = AnimationCollection.LoadCollection(LoadedCollections[a], LoadedCollections[a].AnimatedBodyName, new EntityNameStruct(), GameInstance, IncrRef);

                for (int b = 0; b < LoadedAnis[a].Length; b++)
                {
                    // Counter rises once per animation before it is loaded, so progress can be
                    // compared with GetPreLoadCount.
                    Counter++;
                    GameInstance.CurrentLoadingObject = "Animation " + LoadedAnis[a][b].Name;
                    AnimatedBodyCollection.GetAnimation(LoadedAnis[a][b]);
                }
            }
        }

        public bool Contains(AnimationCollection AC)
        {
            for (int a = 0; a < this.LoadedCollections.Length; a++)
            {
                // Collections match on AnimatedBodyName only.
                if (LoadedCollections[a].AnimatedBodyName == AC.AnimatedBodyName) return true;
            }
            return false;
        }

    }
}
