/*
 * Container that holds a live GameObject directly and saves it together with its name, type,
 * unique name and unscaled placement. The constructor takes these values from the object. Load
 * reads the base header, rebuilds the object from the same stream, then reapplies rotation,
 * translation and unique name. Write emits the header and then the object's own data, in the order
 * Load reads them.
 */
using System.IO;
using GameObjects.Entity;
using Utilities;

namespace GameObjects.EntityStorage
{
    public class GameObjectContainer_Value : GameObjectContainer
    {

        public GameObject GameObject;

        internal GameObjectContainer_Value() { }
        public GameObjectContainer_Value(GameObject GameObject)
        {
            this.GameObject = GameObject;
            this.ObjectName = GameObject.ItemName;
            // A null name is stored as an empty string.
            if (ObjectName.Name == null)
                ObjectName.Name = "";
            this.ObjectType = GameObject.ItemType;

            //No Need to store Scales, just the values that are baked into the vertices after scales have been applied.
            GameObject.NonScaledTransform.GetTranslation(Translation);
            Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, Rotation);
            UniqueName = GameObject.UniqueName;
        }
        protected override ConatinerTypes ConatinerType
        {
            get
            {
                return ConatinerTypes.Value;
            }
        }
        /// <summary>
        /// Returns the held instance itself, so repeated calls give the same object.
        /// </summary>
        public override GameObject Create(GameInstance GameInstance)
        {
            return GameObject;
        }
        protected override void Load(GameInstance GameInstance, BinaryReader breader)
        {
            Read(breader);
            GameObject = GameObject.Create(GameInstance, ObjectType, breader, ObjectName);
            // Placement is restored after the object is built: rotation first, then translation,
            // then the unique name.
            GameObject.RotateXYZ(Rotation);
            GameObject.Translate(Translation);
            GameObject.UniqueName = UniqueName;
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            GameObject.Write(bwriter);
        }
    }
}
