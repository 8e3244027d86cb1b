/*
 * Base for scene objects. Each constructor raises the game instance's loading count and Dispose
 * lowers it. Position, translation and rotation are built on the abstract NonScaledTransform and
 * SetNonScaledTransform. Parent links form a chain that collision and boundary events climb toward
 * the top-level parent. While connected to a ConnectionSphere, each Animate recomputes the
 * transform from that sphere. The static Create methods read an item file and choose the concrete
 * subclass from the item type.
 */
using System.Collections.Generic;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions;
using GameObjects.Entity.PhysicsEntity;
using Base3DWrappers;
using System;
using Utilities;
using MadSoundDefinitions;
using MadPhysicsDefinitions.Bodies;
using GameObjects.Connections;

namespace GameObjects.Entity
{
    public abstract class GameObject : PositionUpdateableSoundSource, ParentInterface
    {
        protected GameInstance GameInstance;

        #region Disposed
        /// <summary>
        /// Set once by Dispose. A second Dispose throws, and GamePhysicsEntity reads this through
        /// Disposed to treat disposed objects as not visible.
        /// </summary>
        private bool _disposed = false;
        private bool disposed
        {
            get { return _disposed; }
            set { _disposed = value; }
        }
        public bool Disposed
        {
            get { return disposed; }
        }
        #endregion


        /// <summary>
        /// Followed by TopLevelParent, the collision handlers and HitPhysicsBoundary. The chain
        /// must end in an object whose ParentObject is null, since TopLevelParent recurses until it
        /// reaches one.
        /// </summary>
        public GameObject ParentObject;

        /// <summary>
        /// Cached by VisibleCheck so later passes can read IsVisible_Physics without running the
        /// camera test again.
        /// </summary>
        public bool VisibleCheckResult;
        public bool Visible = true;
        protected bool enabled = true;

        protected float temp;
        public SceneQuadrant MyQuadrant = null;

        /// <summary>
        /// When non-empty, Name returns this in place of the item name. The copy constructor
        /// carries it over.
        /// </summary>
        public string UniqueName;


        public EntityNameStruct ItemName { get { return itemName; } }
        public EntityNameStruct InheritedItemName { get { return inheritedItemName; } }

        /// <summary>
        /// Scratch objects reused to avoid allocation. One call may overwrite what another left in
        /// them, so nothing in them may be relied on across calls. SetPosition, Connect and
        /// AnimateConnection share tempM, while RotateXYZ and Translate use the private tempM2.
        /// </summary>
        protected MatrixClass tempM = MatrixClass.Create();
        protected Vector3Class tempV = Vector3Class.Create();
        protected ColorClass tempC = new ColorClass();
        protected PlaneClass tempP = new PlaneClass();
        /// <summary>
        /// Backing vector for the Position getter. Every read refills and returns this same
        /// instance, so a caller that keeps the reference sees it change on the next read.
        /// </summary>
        private Vector3Class position = Vector3Class.Create();
        private MatrixClass tempM2 = MatrixClass.Create();








        public virtual bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }


        private bool topLevel = false;

        private EntityNameStruct itemName = new EntityNameStruct();
        protected EntityNameStruct inheritedItemName = new EntityNameStruct();


        /// <summary>
        /// The sphere this object follows, or null when unconnected. ConnectionOffset times the
        /// sphere's ConnectionTransform gives this object's transform.
        /// </summary>
        private GameObjects.Connections.ConnectionSphere Connection;
        private MatrixClass ConnectionOffset = MatrixClass.Create();
        private GameObjects.Connections.ConnectionSphere globalConnectionSphere;
        private bool globalConnectionSphereEnabled = false;

        /// <summary>
        /// Every object built must be disposed exactly once for the loading count to return to
        /// where it was. This constructor counts under the default item name, since itemName is not
        /// set here.
        /// </summary>
        public GameObject(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
            globalConnectionSphere = new ConnectionSphere("", 0.1f, this, true);
            GameInstance.CurrentLoadingCount_Incr(itemName);
        }

        /// <summary>
        /// Copies the parent, both names and the unique name from Base, and counts itself as a
        /// separate loading object. The connection is not copied, and a new global connection
        /// sphere is created.
        /// </summary>
        protected GameObject(GameObject Base)
        {

            ParentObject = Base.ParentObject;
            this.GameInstance = Base.GameInstance;
            itemName = Base.itemName;
            inheritedItemName = Base.inheritedItemName;
            UniqueName = Base.UniqueName;
            GameInstance.CurrentLoadingCount_Incr(itemName);
            globalConnectionSphere = new ConnectionSphere("", 0.1f, this, true);
        }

        public virtual void PreEvents() { }
        public virtual void PostEvents() { }

        public virtual void PreAnimate() { }
        public virtual void PostAnimate() { }

        public virtual void PreRender() { }


        /// <summary>
        /// Re-applies the connection so a connected object follows its sphere each frame. Overrides
        /// call base.Animate to keep this.
        /// </summary>
        public virtual void Animate(float SecondsElapsed)
        {
            AnimateConnection();
        }

        public virtual void VisibleCheck()
        {
            VisibleCheckResult = IsVisibleByCamera;
        }

        public virtual Vector3Class Position
        {
            get
            {
                GetPosition(position);
                return position;
            }
        }

        public virtual void GetPosition(Vector3Class Result)
        {
            NonScaledTransform.GetTranslation(Result);
        }

        /// <summary>
        /// Sets tempV to Value minus the current position, builds a translation by that delta,
        /// composes it with the current transform and applies the result. For example, at (1,2,3)
        /// with target (4,2,3) the delta is (3,0,0).
        /// </summary>
        public virtual void SetPosition(Vector3Class Value)
        {
            GetPosition(tempV);
            tempV.SetAs_Subtract(Value, tempV);
            tempM.SetAs_Translation(tempV);
            tempM.SetAs_Multiply(NonScaledTransform, tempM);
            SetNonScaledTransform(tempM);
        }

        public virtual void GetVelocity(Vector3Class Result)
        {
            Result.SetValue(0, 0, 0);
        }

        /// <summary>
        /// Throws on a second call. The overrides shown call base.Dispose first, so a double
        /// dispose stops before their own resources are freed again.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed)
            {
                throw new System.Exception("Attempt to dispose a disposed Lanlarix Object");
            }
            GameInstance.CurrentLoadingCount_Decr(itemName);
            disposed = true;
        }

        /// <summary>
        /// Builds a yaw-pitch-roll matrix from RotAngles and combines it with the current transform
        /// instead of replacing it. The rotation stands first in the product, while Translate puts
        /// its translation second.
        /// </summary>
        public void RotateXYZ(Vector3Class RotAngles)
        {
            Rotation.GetYawPitchRollMatrix(RotAngles, tempM2);
            tempM2.SetAs_Multiply(tempM2, NonScaledTransform);

            SetNonScaledTransform(tempM2);
        }

        public void Translate(Vector3Class TranslVector)
        {
            tempM2.SetAs_Translation(TranslVector);
            tempM2.SetAs_Multiply(NonScaledTransform, tempM2);
            SetNonScaledTransform(tempM2);
        }

        public abstract void Draw(DrawOrder Level);
        public abstract void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels);
        public abstract void DrawAll(bool DrawWireFrame);
        public abstract void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame);

        public abstract bool IsVisibleByCamera
        {
            get;
        }
        public abstract MatrixClass NonScaledTransform
        {
            get;
        }
        

        public abstract void SetNonScaledTransform(MatrixClass Value);








        #region ParentInterface Members

        /// <summary>
        /// An object with no parent is its own top-level parent.
        /// </summary>
        public GameObject TopLevelParent
        {
            get 
            {
                if (ParentObject != null)
                    return ParentObject.TopLevelParent;
                else
                    return this;
            }
        }

        public ParentInterface PhysTopLevelParent
        {
            get { return TopLevelParent; }
        }



        public abstract GameItemTypes ItemType
        {
            get;
        }

        /// <summary>
        /// Collisions with an object under the same top-level parent are ignored; any other
        /// collision is passed up to the parent. OnCollisionActive and OnCollisionEnd follow the
        /// same rule. At the top of the chain, this base version does nothing further.
        /// </summary>
        public virtual void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            if (GameObject.TopLevelParent == TopLevelParent)
                return;

            if (ParentObject != null)
                ParentObject.OnCollisionBegin(HitBody, GameObject, Info);
        }

        public virtual void OnCollisionActive(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            if (GameObject.TopLevelParent == TopLevelParent)
                return;

            if (ParentObject != null)
                ParentObject.OnCollisionActive(HitBody, GameObject, Info);
        }

        public virtual void OnCollisionEnd(PhysicsBody HitBody, GameObject GameObject)
        {
            if (GameObject.TopLevelParent == TopLevelParent)
                return;

            if (ParentObject != null)
                ParentObject.OnCollisionEnd(HitBody, GameObject);

        }

        #endregion

        /// <summary>
        /// The default box is a single point at the position. GamePhysicsEntity replaces it with
        /// the physics body's box.
        /// </summary>
        public virtual void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            GetPosition(Max);
            GetPosition(Min);
        }

        /// <summary>
        /// Climbs to the top of the parent chain and disables that object. The ParentObject != this
        /// check stops an object that is its own parent from recursing forever. In
        /// GamePhysicsEntity, setting Enabled to false disables the physics body.
        /// </summary>
        public virtual void HitPhysicsBoundary()
        {
            if (ParentObject != null && ParentObject != this)
            {
                ParentObject.HitPhysicsBoundary();
            }
            else
            {
                Enabled = false;
            }
        }

        public virtual bool TopLevel
        {
            get { return topLevel; }
            set { topLevel = value; }
        }

        public virtual void ReddoFreddo(bool RedOn)
        {
        }

        public virtual bool IsUser
        {
            get { return false; }

        }

        /// <summary>
        /// Resolves the file name from the item name and type, and reads the file through the
        /// content loader. The reader is closed after the object is built, and the caller owns the
        /// returned object and must Dispose it.
        /// </summary>
        public static GameObject Create(GameInstance GameInstance, GameItemTypes ItemType, EntityNameStruct ItemName)
        {
            string FileName = GameFileUtilities.GetItemFileName(ItemName, ItemType, GameInstance);
            System.IO.BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(FileName);
            GameObject temp = Create(GameInstance, ItemType, breader, ItemName);
            breader.Close();

            return temp;
        }

        /// <summary>
        /// Every case hands the reader to that type's reading constructor. ItemType values without
        /// a case throw, so each new readable type needs an entry here.
        /// </summary>
        public static GameObject Create(GameInstance GameInstance,GameItemTypes ItemType, System.IO.BinaryReader breader, EntityNameStruct ItemName)
        {
            switch (ItemType)
            {
                case GameItemTypes.AnimatedBody:
                    return new PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody(GameInstance, breader, ItemName);
                case GameItemTypes.ParticleMachine:
                    return new PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine(GameInstance, breader, ItemName);
                case GameItemTypes.ReflectionPlane:
                    return new PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane.GameReflectionPlane(GameInstance, breader, ItemName);
                case GameItemTypes.RigidBody:
                    return new PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody(GameInstance, breader, ItemName);
                case GameItemTypes.Light:
                    return new PhysicsEntity.VisiblePhysicsEntity.Light.GameLight(GameInstance, breader, ItemName);
                case GameItemTypes.PhysicsVolume:
                    return new PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume(GameInstance, breader, ItemName);
                case GameItemTypes.SkyBox:
                    return new SkyBox.GameSkyBox(GameInstance, breader, ItemName);
                case GameItemTypes.SplatterEntity:
                    return new PhysicsEntity.VisiblePhysicsEntity.SplatterEntity.GameSplatterEntity(GameInstance, breader, ItemName);
                default:
                    throw new System.Exception("Can't directly create item of type " + ItemType);

            }
        }

        /// <summary>
        /// Waits while GlobalTempValues.GlobalLoadLock is set, sleeping between checks only when
        /// the sleep duration is positive and spinning otherwise. It then records what is loading,
        /// counts itself, and reads a flag followed, when the flag is true, by the inherited item
        /// name.
        /// </summary>
        protected GameObject(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct itemName)
        {
            while (GlobalTempValues.GlobalLoadLock)
            {
                if(GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                    System.Threading.Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
            }

            // ItemType here calls the subclass override before the subclass constructor body has
            // run. GameInstance here is the parameter, because the field is assigned only below.
            GameInstance.CurrentLoadingObject = ItemType.ToString()+itemName.GetString();
            GameInstance.CurrentLoadingCount_Incr(itemName);
            if(breader.ReadBoolean())
            {
                inheritedItemName = new EntityNameStruct(breader);
            }
            this.GameInstance = GameInstance;
            this.itemName = itemName;
                globalConnectionSphere = new ConnectionSphere("", 0.1f, this, true);
        }

        /// <summary>
        /// Writes the layout the reading constructor expects: false when inheritedItemName has no
        /// name, otherwise true followed by the name. Subclasses append their own data after
        /// calling base.Write.
        /// </summary>
        public virtual void Write(System.IO.BinaryWriter bwriter)
          
        {
            if (string.IsNullOrEmpty(inheritedItemName.Name))
            {
                bwriter.Write(false);
                return;
            }
            
            bwriter.Write(true);
            inheritedItemName.Write(bwriter);
        }

        /// <summary>
        /// Each As* property is a plain cast. It throws InvalidCastException when the object is not
        /// of that type instead of returning null.
        /// </summary>
        public GamePhysicsEntity AsPhysicsEntity
        {
            get { return (GamePhysicsEntity)((Object)this); }
        }
        public PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume AsEmptyPhysicsVolume
        {
            get { return (PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume)((Object)this); }
        }

        public PhysicsEntity.VisiblePhysicsEntity.GameVisiblePhysicsEntity AsVisiblePhysicsEntity
        {
            get { return (PhysicsEntity.VisiblePhysicsEntity.GameVisiblePhysicsEntity)((Object)this); }
        }

        public PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine AsParticleMachine
        {
            get { return (PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine)((Object)this); }
        }

        public PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane.GameReflectionPlane AsReflectionPlane
        {
            get { return (PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane.GameReflectionPlane)((Object)this); }
        }


        public PhysicsEntity.VisiblePhysicsEntity.Body.GameBody AsBody
        {
            get { return (PhysicsEntity.VisiblePhysicsEntity.Body.GameBody)((Object)this); }
        }

        public PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody AsAnimatedBody
        {
            get { return (PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody)((Object)this); }
        }

        public PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody AsRigidBody
        {
            get { return (PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody)((Object)this); }
        }

        /// <summary>
        /// UniqueName wins when it is non-empty; otherwise the item name's string form is returned.
        /// </summary>
        public string Name
        {
            get
            {
               if( string.IsNullOrEmpty(UniqueName))
               {
                   return ItemName.GetString();
               }
               else
                return UniqueName;
            }
        }

        public bool IsVisible_Physics
        {
            get { return VisibleCheckResult; }
        }

        public virtual string DebugFun2(string Str, string Tab)
        {
            throw new Exception();
        }


        public ConnectionSphere GlobalConnectionSphere
        {
            get
            {
                if (!globalConnectionSphereEnabled)
                {
                    

                    globalConnectionSphereEnabled = true;
                }
                return globalConnectionSphere;
            }
        }


        private void OnConnect(GameObject GameObject)
        {
           
        }

        private void OnDisconnect(GameObject GameObject)
        {
          
        }



        /// <summary>
        /// Attaches while keeping the current pose. The offset is NonScaledTransform times the
        /// inverse of ConnectionTransform, so the product offset times ConnectionTransform in
        /// AnimateConnection gives back NonScaledTransform. Later moves of the sphere then carry
        /// this object along.
        /// </summary>
        public void Connect(ConnectionSphere connectionSphere)
        {
            tempM.SetAs_Inverse(connectionSphere.ConnectionTransform);
            tempM.SetAs_Multiply(NonScaledTransform, tempM);
            Connect(connectionSphere, tempM);

            if (connectionSphere.ParentNode != null)
                connectionSphere.ParentNode.OnConnect(this);
        }




        /// <summary>
        /// Tells the old sphere's parent node before replacing any existing connection.
        /// AnimateConnection runs at once, so the object moves onto the sphere in this call instead
        /// of on the next Animate.
        /// </summary>
        public void Connect(ConnectionSphere connectionSphere, MatrixClass Offset)
        {

            if (Connection != null)
            {
                if (Connection.ParentNode != null)
                    Connection.ParentNode.OnDisconnect(this);
            }
            Connection = connectionSphere;
            ConnectionOffset.SetValue(Offset);
            AnimateConnection();

            if (connectionSphere.ParentNode != null)
                connectionSphere.ParentNode.OnConnect(this);
        }

        public bool IsConnected
        {
            get { return Connection != null; }
        }

        /// <summary>
        /// The transform is left untouched, so the object stays where the sphere last put it.
        /// </summary>
        public void Disconnect()
        {
            if (Connection == null)
                return;

            if (Connection.ParentNode != null)
            {
                Connection.ParentNode.OnDisconnect(this);
            }
            
            Connection = null;
        }

        /// <summary>
        /// With no connection, the transform is left alone.
        /// </summary>
        protected void AnimateConnection()
        {
            if (Connection != null)
            {

                tempM.SetAs_Multiply(ConnectionOffset, Connection.ConnectionTransform);
                SetNonScaledTransform(tempM);
            }
        }


        /// <summary>
        /// Base objects have no named connections. GamePhysicsEntity lists its non-null spheres.
        /// </summary>
        public virtual string[] GetConnectionNames()
        {
            return new string[0];
        }

        /// <summary>
        /// The named connection sphere of this object; an object without connection spheres has none to give.
        /// </summary>
        public virtual ConnectionSphere GetConnection(string ConnectionName)
        {
            return null;
        }

        #region Decals

        /// <summary>
        /// The texture that a connected accessory lays on this object (-1: none)
        /// </summary>
        public int DecalTextureID = -1;

        /// <summary>
        /// Lays the accessory's decal texture on this object, or takes it off when TextureName is null.
        /// </summary>
        public void SetDecal(GameObject Accessory, string TextureName)
        {
            // The previous decal texture is freed before the new one is loaded, so the object
            // holds at most one decal texture at a time.
            if (DecalTextureID >= 0)
                GameInstance.RenderController.FreeTexture(DecalTextureID);
            DecalTextureID = TextureName == null ? -1 : GameInstance.RenderController.LoadStandardTexture(TextureName, 0);
        }

        #endregion
    }
}
