/*
 * Abstract base for joints that link bodies through JointNodes; subclasses supply both info
 * callbacks. Dispose detaches the joint from each node's body, hands the nodes back to the World
 * and marks the joint disposed. Recycle clears that flag so the object can be reused.
 */
using Utilities;
using Base3DWrappers;
using EvteLor;

namespace LanbeDex
{
    public abstract class Joint
    {
        private bool disposed = false;
        public ExtendableArray<JointNodeClass> JointNodes;

        public abstract void GetJointInfo1(JointInfo1Class info);
        public abstract void GetJointInfo2(JointInfo2Class info);

        protected Joint()
        {
            JointNodes = new ExtendableArray<JointNodeClass>(2);
        }

        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }

        public void Dispose(World PhysicsWorld)
        {
            // Node 0 is read without a count check, so at least one node must be present.
            JointNodes[0].OtherBody.Joints.RemoveObj(this);
            PhysicsWorld.RecycleJointNode(JointNodes[0]);

            if (JointNodes.Count > 1)
            {
                JointNodes[1].OtherBody.Joints.RemoveObj(this);
                PhysicsWorld.RecycleJointNode(JointNodes[1]);
            }
            
            disposed = true;
        }
        public void Recycle()
        {
            disposed = false;
        }
    }
}
