/*
 * Stores a game object as a reference and rebuilds an object from it. It keeps the object's item
 * name, type and unique name, plus the yaw-pitch-roll rotation and translation of its non-scaled
 * transform. Create makes a new object by name and type, then applies the rotation before the
 * translation and restores the unique name. Loading and writing add nothing beyond the base
 * container's own data.
 */
using System.IO;
using GameObjects;
using GameObjects.Entity;
using Base3DWrappers;

namespace GameObjects
{
    namespace EntityStorage
    {
        public class GameObjectContainer_Reference : GameObjectContainer
        {
            internal GameObjectContainer_Reference() { }

            public GameObjectContainer_Reference( GameObject GameObject)
            {
                ObjectName = GameObject.ItemName;
                ObjectType = GameObject.ItemType;
                // Scale is not stored; only rotation and translation are taken from the non-scaled
                // transform.
                Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, Rotation);
                GameObject.NonScaledTransform.GetTranslation(Translation);
                this.UniqueName = GameObject.UniqueName;
            }

            protected override ConatinerTypes ConatinerType
            {
                get { return ConatinerTypes.Reference; }
            }

            public override GameObject Create(GameInstance GameInstance)
            {
                GameObject Result = GameObject.Create(GameInstance, ObjectType, ObjectName);
                Result.RotateXYZ(Rotation);
                Result.Translate(Translation);
                Result.UniqueName = UniqueName;
                return Result;
            }
            protected override void Load(GameInstance GameInstance, BinaryReader breader)
            {
                Read(breader);
            }
            public override void Write(System.IO.BinaryWriter bwriter)
            {
                base.Write(bwriter);
            }
        }
    }
}
