using Base3DWrappers;
using MadPhysicsDefinitions;
using Rotation = Utilities.Rotation;
namespace LanbeDex
{
    /// <summary>
    /// Contact Collision Info Object to keep with pools to generate less garbage
    /// </summary>
    public class FinalContactInfo
    {
        /// <summary>
        /// Position of the contact
        /// </summary>
        public Base3DWrappers.Vector3Class Pos = Vector3Class.Create();
        /// <summary>
        /// Normal of the contact
        /// </summary>
        public Base3DWrappers.Vector3Class Normal = Vector3Class.Create(0f, 1f, 0f);
        /// <summary>
        /// Depth of the collision
        /// </summary>
        public float Depth;
        /// <summary>
        /// Two geometries involved with the collision
        /// </summary>
        public CollisionGeometry g1, g2;

        /// <summary>
        /// Scratch used by ToCollision, so one instance must not be converted from two threads at
        /// once.
        /// </summary>
        private Base3DWrappers.Vector3Class tempV = Vector3Class.Create(), tempV2 = Vector3Class.Create();
        private float temp;
        private World PhysicsWorld;
       public FinalContactInfo(World PhysicsWorld)
        {
            this.PhysicsWorld = PhysicsWorld;
        }

        /// <summary>
        /// Method to quickly test and set values on the fly.
        /// </summary>
        public void SetInfo(ContactInfo CI)
        {
            Pos.SetValue(CI.Pos);
            Normal.SetValue(CI.Normal);            
            Depth = CI.Depth;
            g1 = CI.g1;
            g2 = CI.g2;
        }


        /// <summary>
        /// Internal Method used to test for magnitudes and other internal aspects
        /// </summary>
        public void DebugCheck()
        {
        }

        /// <summary>
        /// Cheap way to determine if a collision exists in this instance.
        /// </summary>
        public bool IsEmpty
        {
            // Only g1 is checked. ToCollision also dereferences g2.Body, so both must be set
            // before calling it.
            get { return g1 == null; }
        }

        /// <summary>
        /// Converts the contact to collision data.
        /// </summary>
        public CollisionInfoClass ToCollision()
        {
            CollisionInfoClass CI = PhysicsWorld.GetCollisionInfo();
            CI.Position.SetValue(Pos);
            CI.Normal.SetValue(Normal);
            // NormalSpeed is the length of the difference between the two velocity portions along
            // Normal. Being a length, it carries no sign for approach versus separation. Example:
            // portions (0,-3,0) and (0,1,0) give 4.
            Rotation.GetVectorPortion(g1.Body.Velocity, Normal, tempV);
            Rotation.GetVectorPortion(g2.Body.Velocity, Normal, tempV2);
            tempV.SetAs_Subtract(tempV, tempV2);
            Vector3Class.Length(tempV, out CI.NormalSpeed);
            return CI;
        }
        /// <summary>
        /// Swaps the two geometries and flips the normal.
        /// <remarks>Call this to swap the geometries in the Contact Info.</remarks>
        /// </summary>
        public void SwitchBodies()
        {
            CollisionGeometry temp = g2;
            g2 = g1;
            g1 = temp;
            // The normal is flipped together with the swap, so it keeps the same orientation
            // relative to g1 and g2.
            Normal.Negate ();
        }

    }

}
