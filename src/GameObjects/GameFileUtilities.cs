/*
 * Maps game item types to folders under the game's content directory and to file extensions, and
 * lists matching items on disk. GetItemDirectory builds the folder path and GetItemExtension
 * chooses the extension. The listing methods return folder and file names relative to the type
 * folder, with the extension removed, so GetItemFileName can rebuild a full file path from them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GameObjects
{
    public static class GameFileUtilities
    {
        /// <summary>
        /// Example: for type Sound and SubPath "fx", the result is
        /// ContentDirectory/MojiWorldContent/Sound/fx. An empty or null SubPath gives the type
        /// folder itself.
        /// </summary>
        public static string GetItemDirectory(string SubPath, GameItemTypes Type,
            GameInstance GameInstance)
        {
            string ContentDirectory = Path.Combine(GameInstance.ContentDirectory, "MojiWorldContent");
            string BaseDirectory = Path.Combine(ContentDirectory, Type.ToString());

            if (!string.IsNullOrEmpty(SubPath))
                BaseDirectory = Path.Combine(BaseDirectory, SubPath);
            
            return BaseDirectory;
        }

        /// <summary>
        /// If Sub path is empty then will get all paths
        /// </summary>
        public static List<string> GetSubPaths(string SubPath, GameItemTypes Type, 
            GameInstance GameInstance)
        {
            // Depth first: each folder is listed before its descendants, as paths relative to the
            // type folder. Unlike SubGetItemsRecursive, this does not skip folders whose names
            // start with '.'.
            List<string> retlist = new List<string>();
            string FullPath = GetItemDirectory(SubPath, Type, GameInstance);
            foreach (string sp in Directory.GetDirectories(FullPath))
            {
                // Cuts the base path and one separator, leaving only the folder name.
                string newpath = sp.Substring(FullPath.Length + 1);
                if (!string.IsNullOrEmpty(SubPath))
                    newpath = Path.Combine(SubPath, newpath);

                retlist.Add(newpath);
                foreach (string s in GetSubPaths(newpath, Type, GameInstance))
                {
                    retlist.Add(s);
                }
            }
            return retlist;
        }

        public static List<string> GetItems(string SubPath, GameItemTypes Type, 
            GameInstance GameInstance)
        {
            List<string> retlist = new List<string>();
            string FullPath = GetItemDirectory(SubPath, Type, GameInstance);
            foreach (string sp in Directory.GetFiles(FullPath))
            {
                if (sp.EndsWith(GetItemExtension(Type)))
                {
                    string newsp = sp.Substring(FullPath.Length + 1);
                    // Removes the dot and the extension; every extension from GetItemExtension is
                    // three letters long.
                    newsp = newsp.Remove(newsp.Length - 4, 4);
                    retlist.Add(newsp);
                }
            }
            return retlist;
        }

        public static List<EntityNameStruct> GetItemsRecursive(GameItemTypes Type,
            GameInstance GameInstance)
        {
            // An empty SubPath starts the search at the type folder itself.
            return GetItemsRecursive(Type, "", GameInstance);
        }

        public static List<EntityNameStruct> GetItemsRecursive(GameItemTypes Type, string SubPath,
            GameInstance GameInstance)
        {
            List<EntityNameStruct> ret = new List<EntityNameStruct>();
            // Fills one shared list across the recursion instead of merging a list per level.
            SubGetItemsRecursive( SubPath, Type, GameInstance, ret);
            
            return ret;
        }

        private static void SubGetItemsRecursive(string SubPath, GameItemTypes Type,
            GameInstance GameInstance, List<EntityNameStruct> retList)
        {
            string BaseDirectory = GetItemDirectory(SubPath, Type, GameInstance);
            

            foreach (string sp in Directory.GetFiles(BaseDirectory))
            {
                if (sp.EndsWith(GetItemExtension(Type)))
                {
                    string newsp = sp.Substring(BaseDirectory.Length + 1);
                    newsp = newsp.Remove(newsp.Length - 4, 4);
                    // Each item keeps the subfolder it was found in, so GetItemFileName can find
                    // it again.
                    retList.Add(new EntityNameStruct(newsp, SubPath));
                }
            }
            // only add directories not starting with '.'
            foreach (string sp in Directory.GetDirectories(BaseDirectory))
            {
                string newsp = sp.Substring(BaseDirectory.Length + 1);
                if (!newsp.StartsWith(".")) {
                    // Path.Combine with an empty SubPath yields just the folder name.
                    SubGetItemsRecursive(Path.Combine(SubPath, newsp), Type, GameInstance, retList);
                }
            }
        }

        /// <summary>
        /// Collection, Character and Level share "mcl", so items of those types differ only by
        /// their folder. Any other type throws.
        /// </summary>
        public static string GetItemExtension(GameItemTypes Type)
        {
            switch (Type)
            {
                case GameItemTypes.RigidBody:
                    return "rmi";
                case GameItemTypes.AnimatedBody:
                    return "ami";
                case GameItemTypes.ParticleMachine:
                    return "pmi";
                case GameItemTypes.Animation:
                    return "ani";
                case GameItemTypes.Font:
                    return "mof";
                case GameItemTypes.Collection:
                case GameItemTypes.Character:
                case GameItemTypes.Level:
                    return "mcl";
                case GameItemTypes.Sound:
                    return "wav";
                default:
                    throw new Exception("Unknown Moji Item : " + Type.ToString());
            }
        }

        /// <summary>
        /// Example: for Name "box", SubPath "crates" and type RigidBody, the result is
        /// .../RigidBody/crates/box.rmi.
        /// </summary>
        public static string GetItemFileName(EntityNameStruct EntityName,
            GameItemTypes Type, GameInstance GameInstance)
        {
            string Directory = GetItemDirectory(EntityName.SubPath, Type, GameInstance);
            return Path.Combine(Directory, EntityName.Name + "." + GetItemExtension(Type));
        }
    }
}
