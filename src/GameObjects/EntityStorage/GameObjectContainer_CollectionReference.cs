/*
 * Stores a collection by reference: its item name, item type, collection type, unique name,
 * translation and yaw-pitch-roll rotation, but none of its contents. Create builds a new
 * collection from the name and collection type, then rotates it, translates it and restores its
 * unique name. Load reads the base fields and then one collection-type byte, the same order Write
 * uses.
 */
using System.IO;
using GameObjects.Entity;




namespace GameObjects.EntityStorage
{
    public class GameObjectContainer_CollectionReference : GameObjectContainer
    {
        GameObjectCollections.CollectionTypes CollectionType;

        /// <summary>
        /// Leaves every field unset; Load fills them in later.
        /// </summary>
        internal GameObjectContainer_CollectionReference() { }
        public GameObjectContainer_CollectionReference(GameObjectCollections.BaseCollection GameObject) 
        {
            ObjectName = GameObject.ItemName;
            ObjectType = GameObject.ItemType;
            this.CollectionType = GameObject.CollectionType;

            // Only the translation and the yaw-pitch-roll angles are taken from the transform.
            GameObject.NonScaledTransform.GetTranslation(Translation);
            Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, Rotation);

            UniqueName = GameObject.UniqueName;
        }

        protected override ConatinerTypes ConatinerType { get { return ConatinerTypes.CollectionReference; } }
        public override GameObject Create(GameInstance GameInstance)
        {
            GameObject GameObject = GameObjectCollections.BaseCollection.Create(GameInstance, ObjectName, CollectionType); 
            GameObject.RotateXYZ(Rotation);
            GameObject.Translate(Translation);
            GameObject.UniqueName = UniqueName;
            return GameObject;
        }
        protected override void Load(GameInstance GameInstance, BinaryReader breader)
        {
            Read(breader);
            CollectionType = (GameObjectCollections.CollectionTypes)breader.ReadByte();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write((byte)this.CollectionType);
        }
    }
}
