using System.Collections.Generic;
using System.Threading;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadCamera;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Materials;

namespace MadPhysicsDefinitions
{
    /// <summary>
    /// The physics world as the game sees it. An engine overrides it; the game steps it through ManualUpdate
    /// (or, when made with UseUpdateThread, it steps itself on a thread of its own from the game's first
    /// ManualUpdate on) in fixed steps of 1 / UpdatesPerSecond seconds.
    /// </summary>
    public abstract class PhysicsWorld
    {
        #region Attributes

        protected int UpdatesPerSecond;
        protected bool UseUpdateThread;
        private float UpdateTimer;
        private Thread UpdateThread;

        #endregion

        #region Construction

        public PhysicsWorld(int UpdatesPerSecond, bool UseUpdateThread)
        {
            this.UpdatesPerSecond = UpdatesPerSecond;
            this.UseUpdateThread = UseUpdateThread;
            if (UseUpdateThread)
            {
                UpdateThread = new Thread(UpdateThreadLoop);
                UpdateThread.IsBackground = true;
            }
        }

        public abstract void Initialize(Vector3Class Center, Vector3Class Dimensions, Dictionary<string, PhysicsMaterialPropertiesClass> PhysicsMaterials, RenderControllerInterface RenderController);

        public abstract void BeginLoading(bool SimulLoadIntoScene);
        public abstract void EndLoading(bool SimulLoadIntoScene);

        public abstract Vector3Class WorldCenter { get; set; }
        public abstract Vector3Class WorldDimensions { get; set; }

        #endregion

        #region Updating

        protected abstract void PhysicsUpdate(float SecondsElapsed);

        /// <summary>
        /// Advances the world by SecondsElapsed, in as many fixed steps as fit; the rest is kept for the next call.
        /// </summary>
        public void ManualUpdate(float SecondsElapsed)
        {
            if (UseUpdateThread)
            {
                if (!UpdateThread.IsAlive)
                    UpdateThread.Start();
                return;
            }
            float Step = 1f / UpdatesPerSecond;
            UpdateTimer += SecondsElapsed;
            while (UpdateTimer >= Step)
            {
                UpdateTimer -= Step;
                PhysicsUpdate(Step);
            }
        }

        private void UpdateThreadLoop()
        {
            int StepMilliseconds = 1000 / UpdatesPerSecond;
            while (true)
            {
                PhysicsUpdate(1f / UpdatesPerSecond);
                Thread.Sleep(StepMilliseconds);
            }
        }

        #endregion

        #region RayCasts

        public abstract RaytracingInfoClass WorldRayCast(Vector3Class fromV, Vector3Class toV);

        /// <summary>
        /// Casts a ray from the camera's near plane to its far plane through MousePosition, given in
        /// screen space from -1 to 1.
        /// </summary>
        public RaytracingInfoClass WorldRayCast(Vector2Class MousePosition, CameraInterface Camera)
        {
            Vector3Class fromV = Vector3Class.Create(MousePosition.X, MousePosition.Y, 0);
            Vector3Class toV = Vector3Class.Create(MousePosition.X, MousePosition.Y, 1);
            fromV.TransformCoordinate(Camera.InvViewProjection_Render);
            toV.TransformCoordinate(Camera.InvViewProjection_Render);
            return WorldRayCast(fromV, toV);
        }

        #endregion

        #region Bodies and Meshes

        public abstract PhysicsBodyLoading PhysicsBodyStorage { get; }

        public abstract CollisionSynchronization CollisionSynchronization { get; }

        public abstract int BodyCount { get; set; }

        public abstract void PreLoadMesh(string MeshName, RenderControllerInterface RenderController);

        public abstract List<string> GetLoadedMeshNames();

        public abstract void ClearUnusedMeshes(string[] Keepers);

        public abstract void Clear();

        #endregion
    }
}
