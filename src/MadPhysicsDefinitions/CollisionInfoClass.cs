using Base3DWrappers;

namespace MadPhysicsDefinitions
{
    /// <summary>
    /// One contact of a collision between two bodies, as it is handed to the game.
    /// </summary>
    public class CollisionInfoClass
    {
        public Vector3Class Position = Vector3Class.Create();
        /// <summary>
        /// Points out of the second body, into the first.
        /// </summary>
        public Vector3Class Normal = Vector3Class.Create(0, 1, 0);
        /// <summary>
        /// Speed at which the two bodies close along the normal.
        /// </summary>
        public float NormalSpeed;

        /// <summary>
        /// All three fields are overwritten from Info.
        /// </summary>
        public void SetValue(CollisionInfoClass Info)
        {
            this.Position.SetValue(Info.Position);
            this.Normal.SetValue(Info.Normal);
            this.NormalSpeed = Info.NormalSpeed;
        }

        /// <summary>
        /// Views the contact from the other body: the normal is flipped.
        /// </summary>
        public void SwapBodies()
        {
            // Position and the closing speed are the same from either side, so only the normal
            // flips. Calling this twice restores the contact.
            this.Normal.Negate();
        }
    }
}
