/*
 * Keeps an ordered list of bone names and a list of bone frames, where a bone's index is simply
 * its position in the name list. addBoneName appends a name and returns that position, and
 * getBoneIndex and boneExists look names up by linear scan. Write emits the names through
 * SerialUtilities, then the frame count, then each frame. The BinaryReader constructor reads the
 * same three parts in the same order, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading
{
    public class BoneOrganiser
    {

        public List<string> boneNames = new List<string>();
        public List<Rendering.BotFrame> boneFramesList = new List<Rendering.BotFrame>();

        public BoneOrganiser()
        {
 
        }

        public int BoneCount
        {
            get
            {
               return boneNames.Count;
            }
        }
        
        /// <summary>
        /// Scans the whole list rather than stopping at the first match, so a name stored twice
        /// throws; a missing name also throws. For example, with ["hip", "knee"], "knee" gives 1.
        /// </summary>
        public int getBoneIndex(string name)
        {
            int tempi = 0;
            int index = -1;
            foreach (string s in boneNames)
            {
                if (s == name)
                {
                    if (index >=0){
                        throw new Exception("BotSerialize 2 : multiple bone indices");}
                    index = tempi;
                }
                tempi++;
            }
            if (index < 0){
                throw new Exception(String.Format("BotSerialize 3 : missing bone : '{0}' ", name));
            }
            return index;

        }

        public bool boneExists(string name)
        {
            foreach (string s in boneNames)
            {
                if (s == name){
                    return true;}
            }
            return false;
        }


        /// <summary>
        /// Empty names skip the duplicate check, so several "" entries can be added, each at its
        /// own index; any other repeated name throws before anything is added.
        /// </summary>
        public int addBoneName(string name)
        {

            foreach (string s in boneNames)
            {
                if (name != "" && s == name)
                {
                    throw new Exception("BotSerialize 4 : repeated bone");
                }
            }
            boneNames.Add(name);
            return boneNames.Count - 1;
        }

        /// <summary>
        /// Order is names, frame count, frames; the BinaryReader constructor depends on exactly
        /// this layout.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            Utilities.SerialUtilities.Write(bwriter, boneNames.ToArray());
            int LocalBoneFrameCount = boneFramesList.Count;
            bwriter.Write(LocalBoneFrameCount);
            for (int b = 0; b < LocalBoneFrameCount; b++)
            {                
                boneFramesList[b].Write(bwriter);
            }
        }

        public BoneOrganiser(BinaryReader breader)
        {
            boneNames = new List<string>(
                Utilities.SerialUtilities.ReadStringArray(breader));

            int boneFrameCount = breader.ReadInt32();
            boneFramesList = new List<Rendering.BotFrame>();
            for (int b = 0; b < boneFrameCount; b++)
            {
                boneFramesList.Add(
                    new Rendering.BotFrame(breader));
            }
        }

        /// <summary>
        /// Both sequences are copied into new lists, so later changes to the caller's collections
        /// do not reach this organiser.
        /// </summary>
        public BoneOrganiser(
            IEnumerable<string> BoneNames, 
            IEnumerable<Rendering.BotFrame> BoneFrames)
        {
            boneNames = new List<string>(BoneNames);
            boneFramesList = new List<Rendering.BotFrame>(BoneFrames);
        }

    }
}
