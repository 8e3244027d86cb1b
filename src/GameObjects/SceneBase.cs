/*
 * Manages a scene: it holds the committed scene nodes, a spatial quadrant tree built over them,
 * and triple-buffered lists that hand visible objects and their meshes from a gather step to an
 * animate step and a draw step. GatherAlphaMeshes fills the working lists from the quadrant tree
 * and swaps them into a shared middle slot under a lock, raising a flag. Animate and
 * Draw_0_Initial_LinearDepth each swap the middle slot with their own list only when that flag is
 * set, so each side always reads a complete list. Node additions and removals are queued under a
 * lock and applied during Animate, except for the _Instant variants. The numbered Draw methods
 * must run in order each frame, because the render lists swap only in the first one.
 */
using System;
using System.Collections.Generic;

using Base3DWrappers;
using MadPhysicsDefinitions;
using PhysicsEntity = GameObjects.Entity.PhysicsEntity;
using Entity = GameObjects.Entity;
using SkyBox = GameObjects.Entity.SkyBox;
using Camera = GameObjects.Camera;
using Text = GameObjects.Text;
using Utilities;

namespace GameObjects
{
    public class SceneBase
    {
        #region enum
        /// <summary>
        /// Shared by all scenes; while false, Draw_0_Initial_LinearDepth gathers meshes itself, and
        /// while true that job is left to AlphaSortThread.
        /// </summary>
        static bool AlphaSortThreadActive = false;

        /// <summary>
        /// Values are used directly as indexes into the per-level render list arrays, so they must
        /// stay within 0 to RenderLevelCount - 1.
        /// </summary>
        public enum RenderLevels
        {
            Shadow = 0,
            Initial_Lit_LinearDepth = 1,
            Initial_Lit_AlphaTest = 2,
            AlphaBlend_Unsorted = 3,
            AlphaBlend_Sorted = 4,
            Lighting = 5,
        }
        /// <summary>
        /// Must equal the number of RenderLevels members, because each render list array is built
        /// and cleared with this many entries.
        /// </summary>
        private const int RenderLevelCount = 6;

        /// <summary>
        /// Starting capacity of each per-level render list.
        /// </summary>
        private const int InitVal = 500;
        #endregion

        #region Private Variables
        /// <summary>
        /// Rebuilt from scratch by every UpdateWorldDimensions call, so any earlier tree and its
        /// quadrant links are replaced.
        /// </summary>
        SceneQuadrant QuadTree;

        GameInstance GameInstance;

        #region Animation Lists
        /// <summary>
        /// Set when the gather step has put a fresh visible list in AnimateObjects_Temp, and
        /// cleared by whichever side swaps it out; read and written only under
        /// AnimateLists_LockObj.
        /// </summary>
        bool AnimateUpdate;
        /// <summary>
        /// Same handshake as AnimateUpdate, but for the render list arrays under
        /// RenderLists_LockObj.
        /// </summary>
        bool RenderUpdate;
        /// <summary>
        /// Triple buffer of visible objects: Working is filled by the gather step, Temp is the
        /// handoff slot, and Animate is the list that Animate, the event hooks and ActiveItemList
        /// read.
        /// </summary>
        ExtendableArray<Entity.GameObject> AnimateObjects_Working = new ExtendableArray<Entity.GameObject>(400);
        ExtendableArray<Entity.GameObject> AnimateObjects_Temp = new ExtendableArray<Entity.GameObject>(400);
        ExtendableArray<Entity.GameObject> AnimateObjects_Animate = new ExtendableArray<Entity.GameObject>(400);
        #endregion

        #region RenderList_Stuff
        #region RenderLists
        /// <summary>
        /// Render lists use the same triple buffer: Working is filled by the gather step,
        /// RenderObjects is the handoff slot, and Render is the one the Draw methods iterate. Each
        /// array holds one list per RenderLevels value.
        /// </summary>
        ExtendableArray<AlphaMeshClass>[] RenderObjects_Working = new ExtendableArray<AlphaMeshClass>[RenderLevelCount] { new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal) };
        ExtendableArray<AlphaMeshClass>[] RenderObjects = new ExtendableArray<AlphaMeshClass>[RenderLevelCount] { new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal) };
        ExtendableArray<AlphaMeshClass>[] RenderObjects_Render = new ExtendableArray<AlphaMeshClass>[RenderLevelCount] { new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal), new ExtendableArray<AlphaMeshClass>(InitVal) };
        #endregion

        Base3DWrappers.PlaneClass tempP = new Base3DWrappers.PlaneClass();
        Base3DWrappers.ColorClass tempC = new Base3DWrappers.ColorClass();
        Base3DWrappers.MatrixClass tempM = Base3DWrappers.MatrixClass.Create();
        Base3DWrappers.Vector3Class tempV = Base3DWrappers.Vector3Class.Create();
        Base3DWrappers.PlaneClass ReflectPlane = new Base3DWrappers.PlaneClass();

        #endregion RenderList_Stuff

        #region RenderList Locking
        #region LockObj
        /// <summary>
        /// Public, so outside code can block a gather while it changes the quadrant tree;
        /// GatherAlphaMeshes holds it for its whole run.
        /// </summary>
        public object GatherAlphaMeshes_LockObj = new object();
        readonly object AnimateLists_LockObj = new object();
        readonly object RenderLists_LockObj = new object();
        #endregion

        #region GatherListStuffPool
        /// <summary>
        /// Built once from the static NameComparisonFunc, so the sorts in GatherAlphaMeshes do not
        /// create a new delegate each call.
        /// </summary>
        Comparison<AlphaMeshClass> NameComparison = new Comparison<AlphaMeshClass>(NameComparisonFunc);
        #endregion

        #endregion RenderList_LockStuff

        #region Enemy Stuff
        public ExtendableArray<Entity.GameObject> EnemyList = new ExtendableArray<Entity.GameObject>(50);
        #endregion enemy Stuff

        #region Node Stuff
        /// <summary>
        /// Committed nodes; the quadrant tree, ray casts, lookups and Clear work only on these,
        /// never on nodes still pending in NewNodes.
        /// </summary>
        ExtendableArray<Entity.GameObject> SceneNodes = new ExtendableArray<Entity.GameObject>();
        /// <summary>
        /// NewNodes and RemovedNodes are pending queues; both are guarded by locking the NewNodes
        /// object and are drained by UpdateNewNodes.
        /// </summary>
        ExtendableArray<Entity.GameObject> NewNodes = new ExtendableArray<Entity.GameObject>();
        ExtendableArray<Entity.GameObject> RemovedNodes = new ExtendableArray<Entity.GameObject>();
        #endregion Node Stuff

        #region Sky Stuff
        SkyBox.GameSkyBox skyBox = null;
        #endregion Sky Stuff

        #region Camera Stuff
        Camera.CameraContainer cameraContainer = null;
        #endregion Camera Stuff
        #endregion Private Variables

        #region SpawnPoint Stuff
        /// <summary>
        /// Public string-to-string map; nothing in this class reads or writes it.
        /// </summary>
        public Dictionary<string, string> SpawnPointMappings = new Dictionary<string, string>();
        #endregion SpawnPoint Stuff

        #region Constructors
        /// <summary>
        /// Registers itself as the instance's scene before anything else, then creates the text
        /// manager and an unpartitioned quadrant tree whose bounds span the whole float range, so
        /// nodes can be added before real world bounds are known.
        /// </summary>
        public SceneBase(GameInstance GameInstance)
        {
            GameInstance.Scene = this;
            this.GameInstance = GameInstance;

            InitText();
            UpdateWorldDimensions(false, Vector3Class.Create(float.MaxValue, float.MaxValue, float.MaxValue), Vector3Class.Create(float.MinValue, float.MinValue, float.MinValue), -1);
        }
        #endregion

        #region public functions
        /// <summary>
        /// Forwards to the current quadrant tree, so it acts on whichever tree the last
        /// UpdateWorldDimensions call built.
        /// </summary>
        public void TrimQuadrants()
        {
            QuadTree.Trim();
        }
        /// <summary>
        /// Replaces the quadrant tree with one covering min to max and re-inserts every committed
        /// node into it; pending nodes reach the new tree later through UpdateNewNodes. It then
        /// resizes the node queues, the animate buffers, and the render buffers for the first three
        /// levels to SceneNodeCount.
        /// </summary>
        public void UpdateWorldDimensions(bool Partition, Vector3Class max, Vector3Class min, int SceneNodeCount)
        {
            GameInstance.RenderController.SetViewableWorld(min, max);

            QuadTree = new SceneQuadrant(GameInstance, min, max, Partition, true);


            for (int i = 0; i < SceneNodes.Count; i++)
            {
                QuadTree.AddItemCheck(SceneNodes[i]);
            }

            SceneNodes.SetBaseSize(SceneNodeCount);

            NewNodes.SetBaseSize(SceneNodeCount);
            RemovedNodes.SetBaseSize(SceneNodeCount);

            AnimateObjects_Temp.SetBaseSize(SceneNodeCount);
            AnimateObjects_Animate.SetBaseSize(SceneNodeCount);
            AnimateObjects_Working.SetBaseSize(SceneNodeCount);

            for (int i = 0; i < 3; i++)
            {
                RenderObjects[i].SetBaseSize(SceneNodeCount);
                RenderObjects_Render[i].SetBaseSize(SceneNodeCount);
                RenderObjects_Working[i].SetBaseSize(SceneNodeCount);
            }
        }

        /// <summary>
        /// Calls PreEvents on every live object in the current animate list; PostReleaseEvents
        /// mirrors this with PostEvents. Disposed objects are skipped because the list can still
        /// hold them until the next gather.
        /// </summary>
        public void PreReleaseEvents()
        {
            for (int i = 0; i < AnimateObjects_Animate.Count; i++)
            {
                if (!AnimateObjects_Animate[i].Disposed)
                {
                    AnimateObjects_Animate[i].PreEvents();
                }
            }
        }
        public void PostReleaseEvents()
        {
            for (int i = 0; i < AnimateObjects_Animate.Count; i++)
            {
                if (!AnimateObjects_Animate[i].Disposed)
                {
                    AnimateObjects_Animate[i].PostEvents();
                }
            }
        }
        /// <summary>
        /// Per-frame update. It first takes the newest visible list if the gather step has
        /// published one, then runs PreAnimate, the camera and sky box, Animate, and PostAnimate
        /// over that same list. Pending node changes and the event timer run between Animate and
        /// PostAnimate.
        /// </summary>
        public void Animate(float SecondsElapsed)
        {
            #region Get Me Latest batch of animating stuff
            lock (AnimateLists_LockObj)
            {
                // Swaps only when a new list was published; otherwise the previous frame's list is
                // animated again, which is what happens when no gather ran in between.
                if (AnimateUpdate)
                {
                    AnimateUpdate = false;

                    ExtendableArray<Entity.GameObject> TEMP;
                    TEMP = AnimateObjects_Animate;
                    AnimateObjects_Animate = AnimateObjects_Temp;
                    AnimateObjects_Temp = TEMP;
                }
            }
            #endregion

            for (int i = 0; i < AnimateObjects_Animate.Count; i++)
            {
                if (!AnimateObjects_Animate[i].Disposed)
                {
                    AnimateObjects_Animate[i].PreAnimate();
                }
            }
            #region Special Animates

            // The camera and sky box are kept out of the node lists, so they are animated
            // explicitly, after every PreAnimate and before any object's Animate.
            if (cameraContainer != null)
            {
                cameraContainer.Animate(SecondsElapsed);
            }
            if (skyBox != null)
            {
                skyBox.Animate(SecondsElapsed);
            }
            #endregion

            #region Generic Animates
            for (int i = 0; i < AnimateObjects_Animate.Count; i++)
            {
                if (!AnimateObjects_Animate[i].Disposed)
                {
                    AnimateObjects_Animate[i].Animate(SecondsElapsed);
                }
            }
            #endregion
            // Nodes added here go into the quadrant tree now but are not in this frame's list, so
            // they first animate after the next gather.
            UpdateNewNodes();
            GameInstance.EventTimer.Animate(SecondsElapsed);
            for (int i = 0; i < AnimateObjects_Animate.Count; i++)
            {
                if (!AnimateObjects_Animate[i].Disposed)
                {
                    AnimateObjects_Animate[i].PostAnimate();
                }
            }
        }


        /// <summary>
        /// Draws the shadow level of the render-side list; it reads whatever the last swap in
        /// Draw_0_Initial_LinearDepth or RefreshDrawables published.
        /// </summary>
        public void DrawShadows()
        {
            for (int i = 0; i < RenderObjects_Render[(int)RenderLevels.Shadow].Count; i++)
            {
                if (!RenderObjects_Render[(int)RenderLevels.Shadow][i].GameObject.Disposed)
                {
                    RenderObjects_Render[(int)RenderLevels.Shadow][i].GameObject.Draw(EvteLor.Definitions.MadShaders.DrawOrder.ShadowMap);
                }
            }
        }

        /// <summary>
        /// Forwards the debug drawing flags to the quadrant tree.
        /// </summary>
        public void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame)
        {
            QuadTree.DrawExtras(DrawPhysics, DrawBones, DrawWireFrame);
        }
        /// <summary>
        /// Gathers synchronously and then swaps both the render and animate buffers without
        /// checking the update flags, so the next animate and draw use this gather right away. Both
        /// flags are then cleared, so the consumers do not swap the older buffers back in.
        /// </summary>
        public void RefreshDrawables()
        {
            GatherAlphaMeshes();

            #region Copy Render Lists
            lock (RenderLists_LockObj)
            {
                ExtendableArray<AlphaMeshClass>[] TEMP;

                TEMP = RenderObjects;
                RenderObjects = RenderObjects_Render;
                RenderObjects_Render = TEMP;
            }
            #endregion

            #region Copy Animate Lists
            lock (AnimateLists_LockObj)
            {
                ExtendableArray<Entity.GameObject> TEMP;

                TEMP = AnimateObjects_Animate;
                AnimateObjects_Animate = AnimateObjects_Temp;
                AnimateObjects_Temp = TEMP;
            }
            #endregion
            AnimateUpdate = false;
            RenderUpdate = false;

        }

        /// <summary>
        /// Gather step. It collects visible objects into the working animate list, publishes it,
        /// gathers their meshes into per-level working lists, sorts them, and publishes those too.
        /// It can run on the alpha sort thread or on the draw thread; its own lock stops two
        /// gathers from overlapping.
        /// </summary>
        void GatherAlphaMeshes()
        {
            lock (GatherAlphaMeshes_LockObj)
            {
                AnimateObjects_Working.Clear();
                // Cleared first so the quadrant tree only appends this frame's visible set, not
                // last frame's leftovers.
                QuadTree.VisibleCheck(AnimateObjects_Working);

                // Publishing only swaps references, so the lock is held briefly; the animate side
                // may not have taken the previous list yet, in which case that list goes back into
                // Working and is overwritten next time.
                lock (AnimateLists_LockObj)
                {
                    AnimateUpdate = true;
                    ExtendableArray<Entity.GameObject> TEMP;

                    TEMP = AnimateObjects_Temp;
                    AnimateObjects_Temp = AnimateObjects_Working;
                    AnimateObjects_Working = TEMP;
                }

                for (int i = 0; i < RenderLevelCount; i++)
                {
                    RenderObjects_Working[i].Clear();
                }

                // The quadrant tree appends each mesh to the list for its render level, indexed as
                // in RenderLevels.
                QuadTree.GatherMeshes(RenderObjects_Working);

                // The sorted alpha-blend level uses the element type's own ordering, while the
                // three levels below are sorted by item name so meshes of the same item end up
                // next to each other.
                RenderObjects_Working[(int)RenderLevels.AlphaBlend_Sorted].Sort();
                bool Dirty = true;
                if (Dirty)
                {
                    RenderObjects_Working[(int)RenderLevels.Initial_Lit_LinearDepth].Sort(NameComparison);
                    RenderObjects_Working[(int)RenderLevels.Initial_Lit_AlphaTest].Sort(NameComparison);
                    RenderObjects_Working[(int)RenderLevels.AlphaBlend_Unsorted].Sort(NameComparison);
                }
                #region Copy Render Lists
                // From here on, RenderObjects holds this gather's meshes until
                // Draw_0_Initial_LinearDepth or RefreshDrawables swaps it into the render side.
                lock (RenderLists_LockObj)
                {
                    ExtendableArray<AlphaMeshClass>[] TEMP;
                    RenderUpdate = true;
                    TEMP = RenderObjects;
                    RenderObjects = RenderObjects_Working;
                    RenderObjects_Working = TEMP;
                }
                #endregion
            }
        }
        /// <summary>
        /// Ordinal comparison of the owning objects' item names as defined by string.CompareTo; it
        /// assumes every mesh has a game object with a non-null name.
        /// </summary>
        static int NameComparisonFunc(AlphaMeshClass p1, AlphaMeshClass p2)
        {
            return p1.GameObject.ItemName.Name.CompareTo(p2.GameObject.ItemName.Name);
        }

        /// <summary>
        /// Returns the list being animated this frame, not a copy, so it changes whenever Animate
        /// or RefreshDrawables swaps buffers.
        /// </summary>
        public ExtendableArray<Entity.GameObject> ActiveItemList
        {
            get { return AnimateObjects_Animate; }
        }
        #endregion

        #region Draw Threaded
        /// <summary>
        /// First draw pass of a frame. It gathers here if no alpha sort thread is active, runs the
        /// camera's render-thread update, draws the sky box, then takes the newest render lists.
        /// Every later Draw method reuses these lists, so this call must come before them.
        /// </summary>
        public void Draw_0_Initial_LinearDepth(float SecondsElapsed)
        {
            if (!AlphaSortThreadActive)
            {
                GatherAlphaMeshes();
            }

            if (CameraContainer != null)
            {
                CameraContainer.RenderThreadAnimate(SecondsElapsed);
            }
            if (skyBox != null)
            {
                skyBox.DrawAll(false);
            }

            #region Set Render Objects
            // Swaps only if a gather published since the last swap; otherwise the lists from the
            // previous frame are drawn again.
            lock (RenderLists_LockObj)
            {
                if (RenderUpdate)
                {
                    RenderUpdate = false;

                    ExtendableArray<AlphaMeshClass>[] TEMP;

                    TEMP = RenderObjects;
                    RenderObjects = RenderObjects_Render;
                    RenderObjects_Render = TEMP;
                }
            }
            #endregion

            // Each pass checks Disposed per object, because the lists can hold objects disposed
            // after they were gathered.
            for (int i = 0; i < RenderObjects_Render[(int)RenderLevels.Initial_Lit_LinearDepth].Count; i++)
            {
                if (!RenderObjects_Render[(int)RenderLevels.Initial_Lit_LinearDepth][i].GameObject.Disposed)
                {
                    RenderObjects_Render[(int)RenderLevels.Initial_Lit_LinearDepth][i].GameObject.Draw(EvteLor.Definitions.MadShaders.DrawOrder.LinearDepth);
                }
            }
        }
        /// <summary>
        /// Draws the alpha-test level with the lists swapped in by Draw_0_Initial_LinearDepth.
        /// </summary>
        public void Draw_1_AlphaTest()
        {
            for (int i = 0; i < RenderObjects_Render[(int)RenderLevels.Initial_Lit_AlphaTest].Count; i++)
            {
                if (!RenderObjects_Render[(int)RenderLevels.Initial_Lit_AlphaTest][i].GameObject.Disposed)
                {
                    RenderObjects_Render[(int)RenderLevels.Initial_Lit_AlphaTest][i].GameObject.Draw(EvteLor.Definitions.MadShaders.DrawOrder.Lit_AlphaTest);
                }
            }
        }

        /// <summary>
        /// Draws the lighting level; it runs second in draw order even though Lighting is the last
        /// enum value.
        /// </summary>
        public void Draw_2_Lighting()
        {
            for (int i = 0; i < RenderObjects_Render[(int)RenderLevels.Lighting].Count; i++)
            {
                if (!RenderObjects_Render[(int)RenderLevels.Lighting][i].GameObject.Disposed)
                {
                    RenderObjects_Render[(int)RenderLevels.Lighting][i].GameObject.Draw(EvteLor.Definitions.MadShaders.DrawOrder.Lighting);
                }
            }
        }
        /// <summary>
        /// Draws the unsorted alpha-blend level before the sorted one, using the order each list
        /// was given in GatherAlphaMeshes.
        /// </summary>
        public void Draw_3_AlphaBlend()
        {
            for (int i = 0; i < RenderObjects_Render[(int)RenderLevels.AlphaBlend_Unsorted].Count; i++)
            {
                if (!RenderObjects_Render[(int)RenderLevels.AlphaBlend_Unsorted][i].GameObject.Disposed)
                {
                    RenderObjects_Render[(int)RenderLevels.AlphaBlend_Unsorted][i].GameObject.Draw(EvteLor.Definitions.MadShaders.DrawOrder.UnSorted_AlphaBlend);
                }
            }

            for (int i = 0; i < RenderObjects_Render[(int)RenderLevels.AlphaBlend_Sorted].Count; i++)
            {
                if (!RenderObjects_Render[(int)RenderLevels.AlphaBlend_Sorted][i].GameObject.Disposed)
                {
                    RenderObjects_Render[(int)RenderLevels.AlphaBlend_Sorted][i].GameObject.Draw(EvteLor.Definitions.MadShaders.DrawOrder.Sorted_AlphaBlend);
                }
            }

        }
        /// <summary>
        /// Last step of a frame; it draws the single display text slot, if one is set, on top of
        /// the scene.
        /// </summary>
        public void PostDraw()
        {
            RenderText();
        }
        #endregion

        #region reflections
        /// <summary>
        /// Reflections are not supported; any call throws.
        /// </summary>
        public void DrawReflections()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region RayCast
        /// <summary>
        /// Sets each committed node's ray-cast flag for this query, then casts from the mouse
        /// position through the render camera. The flags stay set after the call, and nodes still
        /// pending in NewNodes are not touched.
        /// </summary>
        public RaytracingInfoClass RayCastVisible(Vector2Class MousePosition, List<Entity.GameObject> Exceptions)
        {
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                SetRayCast(SceneNodes[i], Exceptions);
            }
            return GameInstance.PhysicsWorld.WorldRayCast(MousePosition, GameInstance.RenderController.Camera);
        }
        /// <summary>
        /// Only physics entities take part: visible ones are enabled unless listed in Exceptions,
        /// which may be null, and other physics entities are always disabled. Non-physics objects
        /// are left unchanged.
        /// </summary>
        void SetRayCast(Entity.GameObject GO, List<Entity.GameObject> Exceptions)
        {
            if (!(GO is PhysicsEntity.GamePhysicsEntity))
            {
                return;
            }
            if (GO is PhysicsEntity.VisiblePhysicsEntity.GameVisiblePhysicsEntity)
            {
                if (Exceptions != null && Exceptions.Contains(GO))
                {
                    (GO as PhysicsEntity.GamePhysicsEntity).PhysicsBody.RayCastEnabled = false;
                }
                else
                {

                    (GO as PhysicsEntity.GamePhysicsEntity).PhysicsBody.RayCastEnabled = true;
                }
            }
            else
            {
                (GO as PhysicsEntity.GamePhysicsEntity).PhysicsBody.RayCastEnabled = false;
            }
        }
        #endregion

        #region Properties

        #region SkyBox
        /// <summary>
        /// Setting a new sky box disposes the current one first, so the old instance must not be
        /// used after it is replaced, even when the same object is set again.
        /// </summary>
        public SkyBox.GameSkyBox SkyBox
        {
            get
            {
                return skyBox;
            }
            set
            {
                if (SkyBox != null)
                {
                    SkyBox.Dispose();
                }
                skyBox = value;
            }
        }
        #endregion
        #region CameraContainer
        /// <summary>
        /// Read-only; the camera is set only through AddNode or AddNode_Instant with a camera-typed
        /// node.
        /// </summary>
        public Camera.CameraContainer CameraContainer
        {
            get
            {
                return cameraContainer;
            }
        }
        #endregion
        #region NodeAccess
        /// <summary>
        /// Linear search of committed nodes by exact UniqueName; the first match wins, pending
        /// nodes are not found, and a missing name throws instead of returning null.
        /// </summary>
        public Entity.GameObject this[string UniqueName]
        {
            get
            {
                for (int i = 0; i < SceneNodes.Count; i++)
                {
                    if (SceneNodes[i].UniqueName == UniqueName)
                    {
                        return SceneNodes[i];
                    }
                }
                throw new Exception("Name Doesn't Exist In Scene" + UniqueName);
            }
        }

        #endregion NodeAccess
        #endregion Properties

        #region AlphaSort_Thread
        /// <summary>
        /// Marks the alpha sort mode as active and records the instance whose scene AlphaSortThread
        /// gathers for; a second call without KillAlphaSortThread throws.
        /// </summary>
        public static void BeginAlphaSortThread(GameInstance GameInstance)
        {
            if (AlphaSortThreadActive)
            {
                throw new Exception("Double Start :Particle Animation Thread");
            }
            AlphaSortGameInstance = GameInstance;
            AlphaSortThreadActive = true;
        }
        /// <summary>
        /// Clearing the flag makes Draw_0_Initial_LinearDepth gather meshes on its own again.
        /// </summary>
        public static void KillAlphaSortThread()
        {
            AlphaSortThreadActive = false;
        }
        /// <summary>
        /// Reports true while the recorded instance has its physics thread locked or has no scene;
        /// it needs BeginAlphaSortThread to have been called first.
        /// </summary>
        public static bool AlphaSortThreadRequest
        {
            get
            {
                if (AlphaSortGameInstance.PhysicsThreadLocked)
                {
                    return true;
                }

                if (AlphaSortGameInstance.Scene == null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Set only by BeginAlphaSortThread and kept after KillAlphaSortThread.
        /// </summary>
        static GameInstance AlphaSortGameInstance;
        /// <summary>
        /// One gather on the recorded instance's current scene; the elapsed time is not used.
        /// </summary>
        public static void AlphaSortThread(float SecondsElapsed)
        {
            AlphaSortGameInstance.Scene.GatherAlphaMeshes();
        }
        #endregion

        #region DebugStuff

        /// <summary>
        /// Builds a text dump by passing an accumulating string through the quadrant tree's
        /// recursive dump, starting from an empty string.
        /// </summary>
        public String DebugFun
        {
            get
            {
                string s = "";
                s = SceneQuadrant.RecursiveDebugFun(s, QuadTree, "");
                return s;
            }
        }
        /// <summary>
        /// Same accumulate-and-return pattern, applied to each committed node in list order.
        /// </summary>
        public String DebugFun2
        {
            get
            {
                string s = "";
                for (int i = 0; i < SceneNodes.Count; i++)
                {
                    s = SceneNodes[i].DebugFun2(s, "");
                }
                return s;
            }
        }
        #endregion

        #region Effects
        /// <summary>
        /// Drops requests with no duration or with both motor strengths zero; for example, Duration
        /// 0.5 with High 0 and Low 0 is ignored.
        /// </summary>
        public void Vibrate(int ControllerIndex, VibroClass VibroInfo)
        {
            if (VibroInfo.Duration <= 0)
            { return; }
            if (!(VibroInfo.High != 0 || VibroInfo.Low != 0))
            { return; }
            GameInstance.Vibrato.Vibrate(ControllerIndex, VibroInfo);
        }
        /// <summary>
        /// Forwards with a controller index of -1.
        /// </summary>
        public void Vibrate(VibroClass VibroInfo)
        {
            Vibrate(-1, VibroInfo);
        }
        /// <summary>
        /// Same filtering as Vibrate: a shake needs a positive duration and at least one nonzero
        /// amplitude before it reaches the camera.
        /// </summary>
        public void CameraShake(CameraShakeClass CameraShake)
        {
            if (CameraShake.Duration <= 0)
            { return; }
            if(!(CameraShake.Amplitude_Horizantal!=0 || CameraShake.Amplitude_Vertical!=0))
            { return; }
            CameraContainer.ShakeTest(CameraShake);
        }
        #endregion effects

        #region Achievements
        /// <summary>
        /// Forwards to the game instance's achievement handler.
        /// </summary>
        public void AchievementReached(Achievements Achievement)
        {
            GameInstance.Achievement.AchievementReached(Achievement);
        }
        #endregion

        #region NodeWrangling
        /// <summary>
        /// Applies queued changes under the NewNodes lock, additions first and then removals. So a
        /// node added and removed in the same batch ends up removed, and removing a node not in the
        /// scene only detaches it from a quadrant if it has one.
        /// </summary>
        void UpdateNewNodes()
        {
            lock (NewNodes)
            {
                for (int i = 0; i < NewNodes.Count; i++)
                {
                    SceneNodes.Add(NewNodes[i]);
                    QuadTree.AddItemCheck(NewNodes[i]);
                }

                for (int i = 0; i < RemovedNodes.Count; i++)
                {
                    var GO = RemovedNodes[i];
                    if (GO.MyQuadrant != null)
                    {
                        GO.MyQuadrant.RemoveItem(GO);
                    }
                    SceneNodes.RemoveObj(GO);
                }

                NewNodes.Clear();
                RemovedNodes.Clear();
            }
        }

        /// <summary>
        /// Camera and sky box nodes are stored at once and never reach SceneNodes; every other node
        /// is queued and becomes visible to lookups and the quadrant tree at the next
        /// UpdateNewNodes.
        /// </summary>
        public Entity.GameObject AddNode(Entity.GameObject Node)
        {
            lock (NewNodes)
            {
                if (Node.ItemType == GameItemTypes.Camera)
                {
                    cameraContainer = Node as Camera.CameraContainer;
                    return Node;
                }

                if (Node.ItemType == GameItemTypes.SkyBox)
                {
                    SkyBox = Node as SkyBox.GameSkyBox;
                    return Node;
                }
                NewNodes.Add(Node);
            }
            return Node;
        }
        /// <summary>
        /// Same type routing as AddNode, but other nodes go straight into SceneNodes and the
        /// quadrant tree without the queue or its lock.
        /// </summary>
        public Entity.GameObject AddNode_Instant(Entity.GameObject Node)
        {
            if (Node.ItemType == GameItemTypes.Camera)
            {
                cameraContainer = Node as Camera.CameraContainer;
            }
            else if (Node.ItemType == GameItemTypes.SkyBox)
            {
                SkyBox = Node as SkyBox.GameSkyBox;
            }
            else
            {
                SceneNodes.Add(Node);
                QuadTree.AddItemCheck(Node);
            }
            return Node;
        }

        /// <summary>
        /// Creates the node through GameObject.Create and then queues it like any other node.
        /// </summary>
        public Entity.GameObject AddNode( GameItemTypes Type, EntityNameStruct Name)
        {
            return AddNode(Entity.GameObject.Create(GameInstance, Type, Name));
        }

        public Entity.GameObject AddNode_Instant(GameItemTypes Type, EntityNameStruct Name)
        {
            return AddNode_Instant(Entity.GameObject.Create(GameInstance, Type, Name));
        }

        /// <summary>
        /// Only disposing clears are supported. It drains pending changes, disposes the sky box,
        /// the camera if asked, and every committed node, empties all node, enemy, animate and
        /// render lists, and clears shared controller and physics state. Nodes that are still not
        /// disposed after Dispose are re-added afterwards.
        /// </summary>
        public void Clear(bool Dispose, bool ClearCamera)
        {
            if (!Dispose)
            {
                throw new NotSupportedException();
            }

            List<Entity.GameObject> Cameras = new List<Entity.GameObject>();
            GameInstance.EventTimer.Clear();
            GameInstance.CurrentLoadingCount_Clear();
            lock (NewNodes)
            {


                // Pending additions must join SceneNodes first, so they are disposed below along
                // with the rest.
                UpdateNewNodes();
                if (ClearCamera)
                {
                    if (cameraContainer != null)
                    {
                        if (Dispose)
                        {
                            cameraContainer.Dispose();
                        }
                        cameraContainer = null;
                    }
                }
                if (skyBox != null)
                {
                    if (Dispose)
                    {
                        skyBox.Dispose();
                    }
                    skyBox = null;
                }

                QuadTree.Clear();
                for (int i = 0; i < SceneNodes.Count; i++)
                {
                    if (!SceneNodes[i].Disposed)
                    {
                        SceneNodes[i].Dispose();
                    }
                    // A node whose Dispose left it alive is kept here and re-added through
                    // AddNode_Instant once the lists are empty.
                    if (!SceneNodes[i].Disposed)
                    {
                        Cameras.Add(SceneNodes[i]);
                    }
                }

                SceneNodes.ClearAndNull(null);
                RemovedNodes.ClearAndNull(null);
                NewNodes.ClearAndNull(null);
                EnemyList.ClearAndNull(null);

                AnimateObjects_Temp.ClearAndNull(null);
                AnimateObjects_Animate.ClearAndNull(null);
                AnimateObjects_Working.ClearAndNull(null);

                for (int i = 0; i < RenderObjects.Length; i++)
                {
                    RenderObjects[i].ClearAndNull(null);
                    RenderObjects_Render[i].ClearAndNull(null);
                    RenderObjects_Working[i].ClearAndNull(null);
                }

                // These static clean-ups run after all nodes are disposed, so they see every
                // controller and particle machine that the node disposals released.
                PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.LayeredController.ClearDisposed();
                PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine.ClearDisposed();
                GameInstance.PhysicsWorld.Clear();

                foreach (var gos in Cameras)
                {
                    AddNode_Instant(gos);
                }
            }
        }
        /// <summary>
        /// Returns a new list of committed nodes followed by pending additions; nodes queued for
        /// removal are still included until the next UpdateNewNodes.
        /// </summary>
        public List<Entity.GameObject> GetNodes()
        {
            List<Entity.GameObject> NodesRet = new List<Entity.GameObject>();
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                NodesRet.Add(SceneNodes[i]);
            }
            for (int i = 0; i < NewNodes.Count; i++)
            {
                NodesRet.Add(NewNodes[i]);
            }

            return NodesRet;
        }
        /// <summary>
        /// Position among committed nodes only; pending nodes are not searched.
        /// </summary>
        public int IndexOf(Entity.GameObject GameObject)
        {
            return SceneNodes.IndexOfObj(GameObject);
        }
        /// <summary>
        /// Queued only; the node stays in SceneNodes, lookups and the quadrant tree until the next
        /// UpdateNewNodes.
        /// </summary>
        public void RemoveNode(Entity.GameObject GO)
        {
            lock (NewNodes)
            {
                RemovedNodes.Add(GO);
            }
        }
        /// <summary>
        /// Fills a new list from the current quadrant tree on each read.
        /// </summary>
        public List<SceneQuadrant> DebugActiveQuadrants
        {
            get
            {
                List<SceneQuadrant> Ret = new List<SceneQuadrant>();
                QuadTree.DebugGetActiveQuadrants(Ret);
                return Ret;
            }
        }
        /// <summary>
        /// If SpawnPointName names a committed spawn-point trigger volume, that node's position is
        /// returned. Otherwise, and also when the name matches a node of another kind, it returns
        /// the spawn trigger nearest to Position by squared distance. If no spawn trigger exists,
        /// Result is left unchanged.
        /// </summary>
        public void FindClosestSpawnPoint(Vector3Class Position, Vector3Class Result, string SpawnPointName)
        {
            if (!string.IsNullOrEmpty(SpawnPointName))
            {
                for (int i = 0; i < SceneNodes.Count; i++)
                {
                    if (SceneNodes[i].UniqueName == SpawnPointName)
                    {
                        if (SceneNodes[i].ItemType == GameItemTypes.PhysicsVolume &&
                            (PhysicsTypes)SceneNodes[i].AsPhysicsEntity.PhysicsBody.PhysicsType == PhysicsTypes.Trigger_SpawnPoint)
                        {
                            Result.SetValue(SceneNodes[i].Position);
                            return;
                        }
                    }
                }
            }
            float Closest = float.MaxValue, Distance;
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                if (SceneNodes[i].ItemType == GameItemTypes.PhysicsVolume)
                {
                    if ((PhysicsTypes)SceneNodes[i].AsPhysicsEntity.PhysicsBody.PhysicsType == PhysicsTypes.Trigger_SpawnPoint)
                    {
                        // Squared distance keeps the same ordering as true distance without a
                        // square root: points 3 and 4 units away compare as 9 and 16.
                        Vector3Class.DistanceSq(Position, SceneNodes[i].Position, out Distance);
                        if (Distance < Closest)
                        {
                            Result.SetValue(SceneNodes[i].Position);
                            Closest = Distance;
                        }
                    }
                }
            }
        }
        #endregion NodeWrangling

        /// <summary>
        /// Checks committed nodes only, so it returns false for a node that is still queued by
        /// AddNode.
        /// </summary>
        public bool ContainsNode(Entity.GameObject GameObject)
        {
            return SceneNodes.ContainsObj(GameObject);
        }

        /// <summary>
        /// Reorders committed nodes in place, so earlier IndexOf results no longer hold.
        /// </summary>
        public void SortNodesByItemName()
        {
            SceneNodes.Sort(ItemNameCompare);
        }
        /// <summary>
        /// Null names sort first; when both names are null it still returns -1 rather than 0.
        /// </summary>
        int ItemNameCompare(Entity.GameObject G1, Entity.GameObject G2)
        {
            if (G1.ItemName.Name == null)
            {
                return -1;
            }
            if (G2.ItemName.Name == null)
            {
                return 1;
            }
            return G1.ItemName.Name.CompareTo(G2.ItemName.Name);
        }
        /// <summary>
        /// Lists item names from every level of the render-side lists, so an object with meshes on
        /// several levels appears once per mesh.
        /// </summary>
        public List<string> DebugGetRenderedObjectList()
        {
            List<string> Result = new List<string>();

            for (int j = 0; j < RenderObjects_Render.Length; j++)
            {
                for (int i = 0; i < RenderObjects_Render[j].Count; i++)
                {
                    Result.Add(RenderObjects_Render[j][i].GameObject.ItemName.Name);
                }
            }

            return Result;
        }

        /// <summary>
        /// Forwards the flag to every committed node.
        /// </summary>
        public void ReddoFreddo(bool RedOn)
        {
            for (int i = 0; i < SceneNodes.Count; i++)
            {
                SceneNodes[i].ReddoFreddo(RedOn);
            }
        }

        #region Text Stuff
        protected Text.GameTextManager TextManager;
        /// <summary>
        /// Called from the constructor, after GameInstance is set, so the text manager gets the
        /// scene's instance.
        /// </summary>
        protected void InitText()
        {
            TextManager = new Text.GameTextManager(GameInstance);
        }


        /// <summary>
        /// One display text slot; null means nothing is drawn by PostDraw.
        /// </summary>
        string CurrentText = null;
        EntityNameStruct Text_Font;
        string Text_Texture;
        Vector2Class Text_Location = new Vector2Class();
        Vector2Class Text_Size = new Vector2Class();
        Vector2Class Text_LetterSize = new Vector2Class();
        /// <summary>
        /// Uses an empty texture name and otherwise behaves like the full overload.
        /// </summary>
        public void SetDisplayText(String Text, EntityNameStruct Font, Vector2Class Location, Vector2Class Size, Vector2Class LetterSize, Guid Text_ID)
        {
            SetDisplayText(Text, "", Font, Location, Size, LetterSize, Text_ID);
        }
        /// <summary>
        /// Identifies the owner of the current text, so ClearText from a different ID leaves it in
        /// place.
        /// </summary>
        Guid Text_ID = Guid.Empty;
        /// <summary>
        /// Replaces the current text and owner; the vectors are copied into fields with SetValue,
        /// so the caller can reuse its own vectors afterwards.
        /// </summary>
        public void SetDisplayText(String Text, String TextureName, EntityNameStruct Font, Vector2Class Location, Vector2Class Size, Vector2Class LetterSize, Guid Text_ID)
        {
            Text_Texture = TextureName;
            CurrentText = Text;
            Text_Font = Font;
            Text_Location.SetValue(Location);
            Text_Size.SetValue(Size);
            Text_LetterSize.SetValue(LetterSize);

            this.Text_ID = Text_ID;
        }
        /// <summary>
        /// Clears only when the ID matches the last SetDisplayText call; after a newer call with
        /// another ID, the old owner's clear does nothing.
        /// </summary>
        public void ClearText(Guid Text_ID)
        {
            if(this.Text_ID == Text_ID)
            {
                CurrentText = null;
            }
        }
        /// <summary>
        /// Clears the Z buffer first so the text is not hidden by scene depth, then draws with both
        /// indent flags on and black colour.
        /// </summary>
        void RenderText()
        {
            if (CurrentText == null)
            {
                return;
            }


            
            GameInstance.RenderController.ClearZBuffer();


            TextManager.RenderText(CurrentText, Text_Texture, Text_Font, Text_Location, Text_Size, Text_LetterSize, true, true, BlackColor);
        }

        /// <summary>
        /// Shared default colour for the overload without a colour and for the display text slot.
        /// </summary>
        ColorClass BlackColor = ColorClass.CreateAs_Black();
        public void RenderText(String Text, String TextureName, EntityNameStruct Font, Vector2Class Location, Vector2Class Size, Vector2Class LetterSize, bool Indent_X, bool Indent_Y)
        {
            RenderText(Text, TextureName, Font, Location, Size, LetterSize, Indent_X, Indent_Y, BlackColor);
        }
        /// <summary>
        /// Draws immediately through the text manager, unlike the display slot, which is drawn only
        /// from PostDraw.
        /// </summary>
        public void RenderText(String Text, String TextureName, EntityNameStruct Font, Vector2Class Location, Vector2Class Size, Vector2Class LetterSize, bool Indent_X, bool Indent_Y, ColorClass Color)
        {
            TextManager.RenderText(Text, TextureName, Font, Location, Size, LetterSize, Indent_X, Indent_Y, Color);
        }
        #endregion Text Stuff
    }
}
