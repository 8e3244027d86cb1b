namespace LanbeDex
{
    /// <summary>
    /// One side of a joint: the joint and the body on that side.
    /// </summary>
    public class JointNodeClass
    {
        public Joint Joint;
        public Body OtherBody;
    }
}
