/*
 * Holds an item name and optional sub-path, both lowercased whenever set while null stays null.
 * Equality and the hash code use Name alone, so SubPath never affects comparisons. Write stores
 * the name, with null as an empty string, then a flag and the sub-path when it is non-empty; the
 * reading constructor reverses this.
 */
using System;
using System.Text;
using System.IO;

namespace GameObjects
{
    public class EntityNameStruct
	{
        private string _Name;
        private string _SubPath;

        public string Name
        {
            get { return _Name; }
            set
            {
                if (value == null)
                {
                    _Name = null;
                    return;
                }

                _Name = value.ToLower();
            }
        }
        public string SubPath
        {
            get { return _SubPath; }
            set
            {
                if (value == null)
                {
                    _SubPath = null;
                    return;
                }

                _SubPath = value.ToLower();
            }
        }

        public EntityNameStruct() { }
        public EntityNameStruct(string Name, string SubPath)
        {
            this.Name = Name;
            this.SubPath = SubPath;
        }

        public EntityNameStruct(BinaryReader breader)
        {
            Name = breader.ReadString();

            // Turns the empty string Write stores for a null name back into null.
            if (Name == "")
                Name = null;

            if (breader.ReadBoolean())
            {
                SubPath = breader.ReadString();
            }
            else
            {
                SubPath = null;
            }
        }
        public void Write(BinaryWriter bwriter)
        {
            // This assigns the property, so Name stays an empty string after the call.
            if (Name == null)
                Name = "";

            bwriter.Write(Name);

            // An empty SubPath is written as absent and so reads back as null.
            if (string.IsNullOrEmpty(SubPath) == false)
            {
                bwriter.Write(true);
                bwriter.Write(SubPath);
            }
            else
            {
                bwriter.Write(false);
            }
        }

        // Overloading the == (equals) operator
        public static bool operator ==(EntityNameStruct value1, EntityNameStruct value2)
        {
            // object.Equals returns true for two nulls, false for one null, and otherwise calls
            // the Equals override.
            return object.Equals(value1, value2);
        }
        // Overloading the != (Not equals) operator
        public static bool operator !=(EntityNameStruct value1, EntityNameStruct value2)
        {
            return !object.Equals(value1, value2);
        }

        // Overrides base object class Equals
        public override bool Equals(object obj)
        {
            // For example (Run, a) equals (run, b), since both names were lowercased to run and
            // sub-paths are ignored.
            return ( obj is EntityNameStruct &&
                     ((EntityNameStruct)obj).Name == Name);
        }
        public override int GetHashCode()
        {
            return (this.Name == null) ? 0 : this.Name.GetHashCode();
        }
        
        /// <summary>
        /// Like SubPath\Name (And it cannot be null)
        /// </summary>
        /// <returns></returns>
        public string GetString()
        {
            // Examples: (idle, null) gives idle, (idle, chars) gives chars\idle, and (null, null)
            // gives an empty string.
            if (this.SubPath == null)
            {
                if (this.Name == null)
                {
                    return "";
                }

                return this.Name;
            }
            else
            {
                return string.Format("{0}\\{1}", this.SubPath, this.Name);
            }
        }

        /// <summary>
        /// Checks only that Name is non-empty; both parameters are ignored.
        /// </summary>
        public bool IsValid(GameInstance GameInstance, GameItemTypes ItemType)
        {
            return
                (string.IsNullOrEmpty(Name) == false);
        }
        public string GetFile(GameInstance GameInstance, GameItemTypes ItemType)
        {
            return GameFileUtilities.GetItemFileName(this, ItemType, GameInstance);
        }
    }
}
