using Base3DWrappers;
namespace LanbeDex
{

    /// <summary>
    /// An Internal class used for collision contact determination
    /// </summary>
    public class ContactInfo
    {
        public Base3DWrappers.Vector3Class Pos = Vector3Class.Create();
        /// <summary>
        /// Normal starts as +Y until a collision test overwrites it.
        /// </summary>
        public Base3DWrappers.Vector3Class Normal = Vector3Class.Create(0f, 1f, 0f);
        public float Depth;
        public CollisionGeometry g1, g2;

        /// <summary>
        /// Needs a world. An instance from CreateBlank holds null, so calling this on it throws
        /// NullReferenceException.
        /// </summary>
        public FinalContactInfo GenerateFinalContact()
        {
            FinalContactInfo FinalContact = PhysicsWorld.GetFinalContactInfo();
            FinalContact.SetInfo(this);
            FinalContact.DebugCheck();
            return FinalContact;
        }

        World PhysicsWorld;

        /// <summary>
        /// A contact info of no world, to fill a recycler before the world makes its own.
        /// </summary>
        public static ContactInfo CreateBlank()
        {
            return new ContactInfo(null);
        }

        public ContactInfo(World PhysicsWorld)
        {
            this.PhysicsWorld = PhysicsWorld;
        }
    }

}
