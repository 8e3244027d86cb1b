using Base3DWrappers;
using EvteLor;

namespace LanbeDex
{
    /// <summary>
    /// Bundles the surface settings, the contact geometry and a direction vector for one contact.
    /// </summary>
    public class ContactJointInfo
    {
        public SurfaceParameters surface;
        public FinalContactInfo geom;
        public Vector3Class fdir1;
    }

    public class SurfaceParameters
    {
        public SurfaceProperties mode;            // Flags for defining behaviour of this surface
        public float mu;                     // Friction value - between 0 and dInfinity
        public float mu2;                    // Friction 2
        public float bounce;                 // Bounciness - between 0 and 1
        public float bounce_vel;             // Minimum incoming velocity to cause a bounce
        public float soft_erp;               // Softness Error Reduction Parameter 
        public float soft_cfm;               // Softness Constant Force Mixing
        public float motion1;                // Surface velocity 1
        public float motion2;                // Surface velocity 2
        public float motionN;                // Surface velocity N
        public float slip1;                  // Force-dependant-slip
        public float slip2;                  // Force-dependant-slip

        /// <summary>
        /// Leaves every field at its default, so friction, bounce, softness, motion and slip all
        /// start at zero and mode at its zero value until callers set them.
        /// </summary>
        public SurfaceParameters()
        {
        }
    }
}
