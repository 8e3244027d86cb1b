/*
 * Stores a collection by value: the base fields, a collection-type byte, and then the collection's
 * own serialized data. Create returns the held object itself, so repeated calls give back the same
 * instance. Load reads the base fields and the type byte, rebuilds the collection from the same
 * stream, and then places it using the stored rotation and translation.
 */
using System.IO;
using GameObjects.Entity;
using Base3DWrappers;
using Utilities;

namespace GameObjects.EntityStorage
{
    public class GameObjectContainer_CollectionValue : GameObjectContainer
    {
        public GameObject GameObject;
        public GameObjectCollections.CollectionTypes CollectionType;

        internal GameObjectContainer_CollectionValue() { }
        public GameObjectContainer_CollectionValue(GameObjectCollections.BaseCollection GameObject) 
        {
            this.GameObject = GameObject;

            ObjectName = GameObject.ItemName;
            // A missing name is stored as an empty string instead of null.
            if (ObjectName.Name == null)
                ObjectName.Name = "";

            this.CollectionType = GameObject.CollectionType;
            this.ObjectType = GameObject.ItemType;

            GameObject.NonScaledTransform.GetTranslation(Translation);
            Utilities.Rotation.DecomposeYawPitchRoll(GameObject.NonScaledTransform, Rotation);

            UniqueName = GameObject.UniqueName;
         }

        protected override ConatinerTypes ConatinerType { get { return ConatinerTypes.CollectionValue; } }
        public override GameObject Create(GameInstance GameInstance) { return GameObject; }
        protected override void Load(GameInstance GameInstance, BinaryReader breader)
        {
            Read(breader);
            CollectionType = (GameObjectCollections.CollectionTypes)breader.ReadByte();
            GameObject = GameObjectCollections.BaseCollection.Create(GameInstance, breader, CollectionType, ObjectName);

            // Both matrices are borrowed from the shared queue and returned to it once the
            // transform has been applied.
            MatrixClass drm = ThreadSafeResourceQueue.Instance.GetMatrix();
            MatrixClass t = ThreadSafeResourceQueue.Instance.GetMatrix();
            Utilities.Rotation.GetYawPitchRollMatrix(Rotation, drm);
            t.SetAs_Translation(Translation);
            // Combines the rotation matrix and the translation into t before it is applied to the
            // collection.
            t.SetAs_Multiply(drm, t);
            ((GameObjects.Collection.GameObjectCollection)GameObject).SetNonScaledTransform(t, false);
            ThreadSafeResourceQueue.Instance.Release(drm);
            ThreadSafeResourceQueue.Instance.Release(t);


            // Set after the collection is rebuilt, replacing whatever unique name the stream data
            // gave it.
            GameObject.UniqueName = this.UniqueName;
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write((byte)this.CollectionType);
            // The collection's data comes last, so Load must read the type byte before it passes
            // the stream to BaseCollection.Create.
            GameObject.Write(bwriter);
        }
    }
}
