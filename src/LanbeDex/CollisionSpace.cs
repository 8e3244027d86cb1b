using Base3DWrappers;

namespace LanbeDex
{
    /// <summary>
    /// A class of static methods for detecting collisions
    /// </summary>
    public static class CollisionSpace
    {
        /// <summary>
        /// Tests if two axis aligned bounding box overlap
        /// </summary>
        /// <param name="bounds1_Min"></param>
        /// <param name="bounds1_Max"></param>
        /// <param name="bounds2_Min"></param>
        /// <param name="bounds2_Max"></param>
        /// <returns></returns>
        public static bool collideAABBs(Vector3Class bounds1_Min, Vector3Class bounds1_Max, Vector3Class bounds2_Min, Vector3Class bounds2_Max)
        {
            //for one of the bounds to be out of the others test,
            //we can only be in by 2 axis at the most, because if we are in by all 3
            //its collision, which means 1 test failing is enough.
            //we can do this 3 test as a fail fast approach by doing
            //each AABBs tests in order.
            if (bounds1_Min.X > bounds2_Max.X || bounds1_Max.X < bounds2_Min.X ||
                bounds1_Min.Y > bounds2_Max.Y || bounds1_Max.Y < bounds2_Min.Y ||
                bounds1_Min.Z > bounds2_Max.Z || bounds1_Max.Z < bounds2_Min.Z)
            {
                // The comparisons are strict, so boxes that only touch count as overlapping. For
                // example, a box with max X = 1 and a box with min X = 1 overlap.
                return false;
            }
            return true;
        }
    }
}
