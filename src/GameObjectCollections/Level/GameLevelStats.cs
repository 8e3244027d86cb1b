/*
 * Holds a level's asset name lists, object counts, world bounds and LoadedCollectionsInfo, and
 * moves them to and from a binary stream. Write and the BinaryReader constructor handle the fields
 * in the same order, so any field added or reordered must change in both places.
 */
using System;
using System.IO;
 
using Base3DWrappers;
using Utilities;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
 
namespace GameObjectCollections
{
    namespace Level
    {
        public class GameLevelStats
        {
            public String[] MeshNames;
            public String[] TextureNames;
            public String[] FurTextureNames;
            public String[] CubeTextureNames;
            public int[] Effects;
            public String[] PhysicsMeshNames;
            public String[] SoundNames;


            public int PhysBodyCount;
            public int LoadedItemCount;
            public int ReusableParticleCount;
            public int AnimatedBodyControllerCount;
            public int SceneNodeCount;

            public int ParticleMachineCount;
            public int ParticleMachineWorldCount;


            /// <summary>
            /// These are written and read Max first, then Min, on both sides.
            /// </summary>
            public Vector3Class VisibleWorldAABBMin;
            public Vector3Class VisibleWorldAABBMax;

            public Vector3Class PhysicsWorldCenter;
            public Vector3Class PhysicsWorldDimensions;

            public LoadedCollectionsInfo LoadedCollectionsInfo;
             
            /// <summary>
            /// Leaves every array and vector null; Write then throws at SoundNames.Length or
            /// LoadedCollectionsInfo unless these are assigned first.
            /// </summary>
            public GameLevelStats()
            {
            }


            public void Write(BinaryWriter bwriter)
            {
                SerialUtilities.Write(bwriter, MeshNames);
                SerialUtilities.Write(bwriter, TextureNames);
                SerialUtilities.Write(bwriter, FurTextureNames);
                SerialUtilities.Write(bwriter, CubeTextureNames);
                SerialUtilities.Write(bwriter, Effects);
                SerialUtilities.Write(bwriter, PhysicsMeshNames);

                // Rewrites SoundNames in place, keeping everything after the first backslash of
                // "\Sound\"; "C:\Game\Sound\hit.wav" becomes "Sound\hit.wav". A missing match
                // gives IndexOf -1, so the whole name is kept, and a second Write leaves trimmed
                // names unchanged.
                for (int i = 0; i < SoundNames.Length; i++)
                {
                    SoundNames[i] = SoundNames[i].Substring(SoundNames[i].IndexOf("\\Sound\\") + 1);
                }

                SerialUtilities.Write(bwriter, SoundNames);


                SerialUtilities.Write(bwriter, VisibleWorldAABBMax);
                SerialUtilities.Write(bwriter, VisibleWorldAABBMin);

                SerialUtilities.Write(bwriter, PhysicsWorldCenter);
                SerialUtilities.Write(bwriter, PhysicsWorldDimensions);

                // Seven counts written as Int32 in a fixed order that the constructor reads back
                // one for one.
                bwriter.Write(PhysBodyCount);
                bwriter.Write(LoadedItemCount);
                bwriter.Write(ReusableParticleCount);
                bwriter.Write(AnimatedBodyControllerCount);
                bwriter.Write(SceneNodeCount);
                bwriter.Write(ParticleMachineCount);
                bwriter.Write(ParticleMachineWorldCount);

                LoadedCollectionsInfo.Write(bwriter);
            }

            /// <summary>
            /// Reads the fields in exactly the order Write wrote them; a stream from a different
            /// layout misaligns every later value.
            /// </summary>
            public GameLevelStats(BinaryReader breader, GameInstance GameInstance)
            {
                MeshNames = SerialUtilities.ReadStringArray(breader);
                TextureNames = SerialUtilities.ReadStringArray(breader);
                FurTextureNames = SerialUtilities.ReadStringArray(breader);
                CubeTextureNames = SerialUtilities.ReadStringArray(breader);
                Effects = SerialUtilities.ReadIntArray(breader);
                PhysicsMeshNames = SerialUtilities.ReadStringArray(breader);
                SoundNames = SerialUtilities.ReadStringArray(breader);

                VisibleWorldAABBMax = SerialUtilities.ReadVector3(breader);
                VisibleWorldAABBMin = SerialUtilities.ReadVector3(breader);

                PhysicsWorldCenter = SerialUtilities.ReadVector3(breader);
                PhysicsWorldDimensions = SerialUtilities.ReadVector3(breader);

                PhysBodyCount = breader.ReadInt32();
                LoadedItemCount = breader.ReadInt32();
                ReusableParticleCount = breader.ReadInt32();
                AnimatedBodyControllerCount = breader.ReadInt32();
                SceneNodeCount = breader.ReadInt32();
                ParticleMachineCount = breader.ReadInt32();
                ParticleMachineWorldCount = breader.ReadInt32();

                LoadedCollectionsInfo = new LoadedCollectionsInfo(breader);
            }
        }
    }
}
