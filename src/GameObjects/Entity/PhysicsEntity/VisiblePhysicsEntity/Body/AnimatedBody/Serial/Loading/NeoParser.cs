/*
 * Reads a text animation file into a NeoAnimation. Lines are read one at a time with leading
 * spaces stripped, and the nested parsers expect a bot_animation block of bone entries, each
 * holding a bone name and data blocks of keyframes. Bones the BoneOrganiser does not know are read
 * and dropped, while known ones are added to Bones with their index. After parsing, Parse builds
 * the result from Bones, computes it relative to the frame hierarchy and optimises each bone, and
 * Result then returns it.
 */
using System;
using System.Collections.Generic;

using System.IO;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using Base3DWrappers;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using EvteLor.Definitions.MadMesh;


namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Serial.Loading
{
    // NeoParser
    public class NeoParser
    {
        string _name;
        string _path;
        NeoAnimation _result;

        StreamReader _sr;

        
        /// <summary>
        /// Never cleared here, so parsing twice with one instance appends to the bones of the first
        /// run.
        /// </summary>
        public List<NeoBone> Bones = new List<NeoBone>();

        public NeoParser(string name, string path)
        {
            this._name = name;
            this._path = path;
        }

        public NeoAnimation Result
        {
            get { return this._result; }
        }

        public void Parse(BoneOrganiser bone_organiser, BotFrame[] FrameHierarchy)
        {
            ParseAnimation(bone_organiser, FrameHierarchy);
        }
        
        public void ParseAnimation(BoneOrganiser bone_organiser, BotFrame[] FrameHierarchy)
        {
            string name = _name;

            OpenFile(_path);

            ParseAnimationContents(bone_organiser);

            CloseFile();

            // The bone count passed here is the organiser's frame count, not the number of parsed
            // bones.
            _result = new NeoAnimation(name, Bones.ToArray(), bone_organiser.boneFramesList.Count);

            _result.CalculateRelative(FrameHierarchy);

            // Entries can be null, so each is checked before Optimise.
            for (int a = 0; a < _result.Bones.Length; a++)
            {
                if (_result.Bones[a] != null)
                {
                    _result.Bones[a].Optimise();
                }
            }
        }
        /// <summary>
        /// Expects, one token per line: bot_animation, {, any number of bone entries, then }. If
        /// either opening line differs the method returns with no bones; anything other than }
        /// after the last bone throws.
        /// </summary>
        private void ParseAnimationContents(BoneOrganiser bone_organiser)
        {
            string rtok = "";

            rtok = GetUnpaddedLine();

            if (rtok == "bot_animation")
            {
                rtok = GetUnpaddedLine();

                if (rtok == "{")
                {
                    rtok = GetUnpaddedLine();

                    while (rtok == "bone")
                    {
                        ParseAnimationBone(bone_organiser);

                        rtok = GetUnpaddedLine();
                    }

                    if (rtok == "}")
                        return;
                    else
                        throw new System.Exception("BotSerialize 5 : bad");
                }
            }
        }
        /// <summary>
        /// After bone comes [, the bone name, then lines up to ] where each data line starts a
        /// keyframe block. The loop also stops on an empty line or end of file. An unknown name
        /// leaves bone_index at -1, so the keyframes are parsed but the bone is discarded.
        /// </summary>
        private void ParseAnimationBone(BoneOrganiser bone_organiser)
        {
            string line = "";

            line = GetUnpaddedLine();

            if (line == "[")
            {
                line = GetUnpaddedLine();
                int bone_index = -1;

                if (bone_organiser.boneExists(line))
                    bone_index = bone_organiser.getBoneIndex(line);

                List<NeoKeyFrame> keyFrames = new List<NeoKeyFrame>();

                while (line != "]" && line != "")
                {
                    line = GetUnpaddedLine();

                    if (line == "data")
                    {
                        // Passes the same list in and back, so several data blocks in one bone add
                        // to one keyframe list.
                        keyFrames = ParseAnimationData(keyFrames);
                    }
                }

                if (bone_index < 0)
                    return;

                NeoBone b = new NeoBone(bone_index, keyFrames);

                Bones.Add(b);
            }
        }
        /// <summary>
        /// A block is ( then groups of three lines until ) or an empty line: a single time value,
        /// the three floats for translation, and the three for rotation. For example 0.5 / 1 2 3 /
        /// 0 90 0 gives time 0.5, translation (1,2,3) and rotation (0,90,0).
        /// </summary>
        private List<NeoKeyFrame> ParseAnimationData(List<NeoKeyFrame> keyFrames)
        {
            char[] ch = new char[1] { ' ' };
            string line = "";
            string[] toEnum = null;

            float time = 0, x = 0, y = 0, z = 0, qx = 0, qy = 0, qz = 0;

            try
            {
                line = GetUnpaddedLine();

                if (line == "(")
                {
                    line = GetUnpaddedLine();

                    while (line != ")" && line != "")
                    {
                        // Split on single spaces only, so two spaces between numbers yield an
                        // empty token and fail the count check.
                        toEnum = line.Split(ch);

                        if (toEnum.Length != 1)
                            throw new Exception(string.Format(
                                "BotSerialize 9 : time fail", new List<object>().ToArray()));

                        try
                        {
                            // Invariant format means a dot is the decimal separator whatever the
                            // machine's culture.
                            time = float.Parse(toEnum[0], System.Globalization.NumberFormatInfo.InvariantInfo);
                        }
                        catch (System.Exception ex)
                        {
                            throw new Exception(string.Format(
                                "BotSerialize 10 : time exception: " + line + "\n" + ex.Message, new List<object>().ToArray()));
                        }

                        line = GetUnpaddedLine();
                        toEnum = line.Split(ch);

                        if (toEnum.Length != 3)
                            throw new Exception(string.Format(
                                "BotSerialize 11 : rotation fail", new List<object>().ToArray()));

                        try
                        {
                            x = float.Parse(toEnum[0], System.Globalization.NumberFormatInfo.InvariantInfo);
                            y = float.Parse(toEnum[1], System.Globalization.NumberFormatInfo.InvariantInfo);
                            z = float.Parse(toEnum[2], System.Globalization.NumberFormatInfo.InvariantInfo);
                        }
                        catch (System.Exception ex)
                        {
                            throw new Exception(string.Format(
                                "BotSerialize 12 : time exception:\n" + ex.Message, new List<object>().ToArray()));
                        }

                        line = GetUnpaddedLine();
                        toEnum = line.Split(ch);

                        if (toEnum.Length != 3)
                            throw new Exception(string.Format(
                                "BotSerialize 13 : translation fail", new List<object>().ToArray()));

                        try
                        {
                            qx = float.Parse(toEnum[0], System.Globalization.NumberFormatInfo.InvariantInfo);
                            qy = float.Parse(toEnum[1], System.Globalization.NumberFormatInfo.InvariantInfo);
                            qz = float.Parse(toEnum[2], System.Globalization.NumberFormatInfo.InvariantInfo);
                        }
                        catch (System.Exception ex)
                        {
                            throw new Exception(string.Format(
                                "BotSerialize 14 : time exception:\n" + ex.Message, new List<object>().ToArray()));
                        }

                        Vector3Class translation = Vector3Class.Create(x, y, z);
                        Vector3Class rotation = Vector3Class.Create(qx, qy, qz);

                        NeoKeyFrame kf = new NeoKeyFrame(time, translation, rotation);

                        keyFrames.Add(kf);

                        line = GetUnpaddedLine();
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure inside, including the numbered ones above, is rethrown here with
                // its message appended, so the outer text always begins with BotSerialize 15.
                throw new Exception(string.Format(
                    "BotSerialize 15 : exception:\n" + ex.Message, new List<object>().ToArray()));
            }
            return keyFrames;
        }

        private void OpenFile(string path)
        {
            _sr = File.OpenText(path);
        }
        private void CloseFile()
        {
            if (_sr != null)
            {
                _sr.Close();
                _sr = null;
            }
        }
        /// <summary>
        /// Strips leading spaces but not tabs. At end of file ReadLine returns null and StartsWith
        /// throws, which the catch turns into an empty string, so callers see end of file and a
        /// blank line alike.
        /// </summary>
        private string GetUnpaddedLine()
        {
            try
            {
                string a = _sr.ReadLine();

                while (a.StartsWith(" "))
                {
                    a = a.Substring(1);
                }

                return a;
            }
            catch { }

            return "";
        }
    }
}
