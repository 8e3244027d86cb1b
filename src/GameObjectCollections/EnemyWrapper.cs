/*
 * Spawns pooled enemy characters near the opponents when they come within range. The characters
 * come from a static pool for each enemy name, shared by every wrapper. Until SetOpponent
 * allocates LoadedCharacters, a wrapper only animates its first collection node. After that,
 * Animate drops dead or distant characters and adds at most one per frame. PrepCharacter grows the
 * pool, GetLoadedCharacter checks characters out and ReleaseCharacter returns them. A hidden
 * monitor node in the scene ties disposal of the pool to the scene's Dispose. Reset hands back the
 * active characters and re-runs Init.
 */
using System;
using GameObjects;
using Base3DWrappers;
using Utilities;
using GameObjectCollections.CharacterController;
using GameObjectCollections.InteractiveObjects;
using GameObjects.Entity;

namespace GameObjectCollections
{
    public class EnemyWrapper : BaseCollection
    {
        /// <summary>
        /// Pool entry for one enemy name. Available and IsLoaded are parallel stacks: each IsLoaded
        /// entry says whether the idle character at the same index is already in the scene and in
        /// the enemy list.
        /// </summary>
        class LoadedEnemyInfo
        {
            public EntityNameStruct Name;
            // All enemies of type
            public ExtendableArray<EnemyCharacter> Existing = new ExtendableArray<EnemyCharacter>();
            // Enemies not in use
            public ExtendableArray<EnemyCharacter> Available = new ExtendableArray<EnemyCharacter>();
            public ExtendableArray<bool> IsLoaded = new ExtendableArray<bool>();
        }
        /// <summary>
        /// Caps the size of each type's pool in PrepCharacter and, through EnableCheck, the number
        /// of living, enabled enemies in the scene.
        /// </summary>
        public static int MaxEnemyCount = 8;
        /// <summary>
        /// Entries are matched by name, so wrappers for the same enemy name draw from one pool.
        /// </summary>
        private static ExtendableArray<LoadedEnemyInfo> LoadedEnemies = new ExtendableArray<LoadedEnemyInfo>();


        /// <summary>
        /// Created by the first PrepCharacter call and added to the scene, so that disposing this
        /// node disposes the whole pool.
        /// </summary>
        private static FakeObject StaticMonitorObject;
        /// <summary>
        /// Counts requested characters that were never created because of MaxEnemyCount;
        /// StaticDispose sets it back to zero.
        /// </summary>
        private static int Overflow = 0;


        /// <summary>
        /// Scene node that forwards Dispose and Animate to the static pool methods; it adds no
        /// meshes and throws from its transform, write and draw members.
        /// </summary>
        class FakeObject : GameObject
        {
            public FakeObject(GameInstance GameInstance)
                : base(GameInstance)
            {

            }
            public override void Dispose()
            {
                EnemyWrapper.StaticDispose();
            }
            public override void Animate(float SecondsElapsed)
            {
                EnemyWrapper.StaticAnimate(SecondsElapsed);
            }

            public override bool IsVisibleByCamera { get { return true; } }
            public override GameItemTypes ItemType
            {
                get { return GameItemTypes.EnemyWrapper_FakeObject; }
            }

            public override void Write(System.IO.BinaryWriter bwriter)
            {
                throw new Exception();
            }

            public override void SetNonScaledTransform(Base3DWrappers.MatrixClass Value)
            {
                throw new NotSupportedException();
            }

            public override Base3DWrappers.MatrixClass NonScaledTransform
            {
                get { throw new NotSupportedException(); }
            }

            public override void DrawAll(bool DrawWireFrame)
            {
                throw new NotSupportedException();
            }

            public override void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame)
            {
                throw new NotSupportedException();
            }
            public override void Draw(EvteLor.Definitions.MadShaders.DrawOrder Level)
            {
                throw new NotSupportedException();
            }

            public override void GetDrawableObjects(Utilities.ExtendableArray<AlphaMeshClass>[] MeshLevels)
            {
            }
        }


        /// <summary>
        /// Finds or adds the pool entry for Name, creates enough disabled characters to add Count
        /// without passing MaxEnemyCount, and returns the entry's index. Example: with 6 existing,
        /// a Count of 4 and a max of 8, newTotal is 8, two characters are created and Overflow
        /// rises by 2. With 8 already existing, nothing is created and all of Count goes to
        /// Overflow.
        /// </summary>
        static int PrepCharacter(GameInstance GameInstance, EntityNameStruct Name, CollectionTypes Type, int Count, Vector3Class GetAABBMax,
            Vector3Class GetAABBMin, Vector3Class AABBPosition)
        {
            if (StaticMonitorObject == null)
            {
                StaticMonitorObject = new FakeObject(GameInstance);
                StaticMonitorObject.TopLevel = true;
                GameInstance.Scene.AddNode_Instant(StaticMonitorObject);
            }

            int MainCharacterIndex = -1;

            for (int i = 0; i < LoadedEnemies.Count; i++)
            {
                if (LoadedEnemies[i].Name == Name)
                {
                    MainCharacterIndex = i;
                    break;
                }
            }
            if (MainCharacterIndex < 0)
            {
                MainCharacterIndex = LoadedEnemies.Count;
                LoadedEnemies.Add(new LoadedEnemyInfo());
                LoadedEnemies[MainCharacterIndex].Name = Name;
            }

            int newTotal = Math.Min(Count + LoadedEnemies[MainCharacterIndex].Existing.Count, MaxEnemyCount);
            int NewLoad = newTotal - LoadedEnemies[MainCharacterIndex].Existing.Count;
            Overflow += Count - NewLoad;

            if (NewLoad > 0)
            {
                for (int i = 0; i < NewLoad; i++)
                {
                    EnemyCharacter Character = (EnemyCharacter)Create(GameInstance, Name, Type);
                    // New characters start disabled and unloaded; they join the scene only when
                    // GetLoadedCharacter first checks them out.
                    Character.SetEnabled(false, false);
                    LoadedEnemies[MainCharacterIndex].Existing.Add(Character);
                    LoadedEnemies[MainCharacterIndex].Available.Add(Character);
                    LoadedEnemies[MainCharacterIndex].IsLoaded.Add(false);
                }
            }
            // Places the entry's first character at AABBPosition and writes its bounding box into
            // GetAABBMin and GetAABBMax, giving the caller the box a spawned character occupies
            // there. This needs at least one existing character.
            LoadedEnemies[MainCharacterIndex].Existing[0].SetPosition(AABBPosition);
            LoadedEnemies[MainCharacterIndex].Existing[0].CharacterNode.AxisAlignedBoundingBox(GetAABBMin, GetAABBMax);
            return MainCharacterIndex;
        }

        /// <summary>
        /// Returns null when every character is checked out. A character is added to the scene and
        /// the enemy list only on its first check-out; later check-outs just revive and enable it
        /// at Position.
        /// </summary>
        static EnemyCharacter GetLoadedCharacter(GameInstance GameInstance, int Index, bool ImmediateAggro, Vector3Class Position)
        {
            if (LoadedEnemies[Index].Available.Count == 0)
            {
                return null;
            }

            // Both stacks are popped together so their indexes stay aligned.
            EnemyCharacter Character = LoadedEnemies[Index].Available.RemoveFromTail();
            bool IsLoaded = LoadedEnemies[Index].IsLoaded.RemoveFromTail();
            if (!IsLoaded)
            {
                Character.TopLevel = true;
                GameInstance.Scene.AddNode(Character);
                GameInstance.Scene.EnemyList.Add(Character);
            }
            Character.Revive(Position, false);
            Character.SetEnabled(true, ImmediateAggro);
            return Character;
        }
        /// <summary>
        /// Returns a character without taking it out of the scene, so IsLoaded records true and the
        /// next check-out skips re-adding it.
        /// </summary>
        static void ReleaseCharacter(int Index, EnemyCharacter Character)
        {
            LoadedEnemies[Index].Available.Add(Character);
            LoadedEnemies[Index].IsLoaded.Add(true);
        }

        /// <summary>
        /// Sets the opponents on every character of the type, idle or checked out, so the last call
        /// wins for all wrappers sharing the pool.
        /// </summary>
        static void SetOpponent(int Index, UserCharacter[] Opponents)
        {
            for (int o = 0; o < LoadedEnemies[Index].Existing.Count; o++)
            {
                LoadedEnemies[Index].Existing[o].Opponents = Opponents;
            }
        }

        /// <summary>
        /// Touches idle characters only. Any that are in the scene are removed from it and from the
        /// enemy list and marked unloaded. Each is then reset to the origin and animated by zero
        /// seconds. Checked-out characters keep their state.
        /// </summary>
        static void Reset(GameInstance GameInstance, int Index)
        {
            for (int o = 0; o < LoadedEnemies[Index].Available.Count; o++)
            {
                if (LoadedEnemies[Index].IsLoaded[o])
                {
                    LoadedEnemies[Index].IsLoaded[o] = false;
                    GameInstance.Scene.RemoveNode(LoadedEnemies[Index].Available[o]);
                    GameInstance.Scene.EnemyList.RemoveObj(LoadedEnemies[Index].Available[o]);
                }
                LoadedEnemies[Index].Available[o].Reset(Vector3Class.Create(0, 0, 0));
                LoadedEnemies[Index].Available[o].CharacterNode.Animate(0);
            }
        }

        /// <summary>
        /// Disposes every pooled character not yet disposed and empties the lists. The name entries
        /// stay in LoadedEnemies, so later PrepCharacter calls refill the same indexes.
        /// </summary>
        internal static void StaticDispose()
        {
            Overflow = 0;
            for (int i = 0; i < LoadedEnemies.Count; i++)
            {
                for (int o = 0; o < LoadedEnemies[i].Existing.Count; o++)
                {
                    if (!LoadedEnemies[i].Existing[o].Disposed)
                    {
                        LoadedEnemies[i].Existing[o].Dispose();
                    }
                }
                LoadedEnemies[i].Available.ClearAndNull(null);
                LoadedEnemies[i].Existing.ClearAndNull(null);
                LoadedEnemies[i].IsLoaded.Clear();
            }
        }
        internal static void StaticAnimate(float SecondsElapsed)
        {
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.EnemyWrapper; }
        }

        /// <summary>
        /// Enemies are not to be written with this class
        /// </summary>
        /// <param name="bwriter"></param>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            // Child nodes are hidden from the base writer so pooled characters are not written
            // with the wrapper; the array is restored straight after.
            GameObject[] prev = this.CollectionNodes;
            this.CollectionNodes = new GameObject[0];
            base.Write(bwriter);
            this.CollectionNodes = prev;
            EnemyName.Write(bwriter);
            bwriter.Write((byte)EnemyType);
            bwriter.Write(EnableDistSquared_Z);
            bwriter.Write(DisableDistSquared_Z);
            bwriter.Write(EnableDistSquared_Y);
            bwriter.Write(DisableDistSquared_Y);
            bwriter.Write(PostAdd);
            bwriter.Write(SpawnCount);
            bwriter.Write(_SimultaneousCount);
            // A boolean flag precedes the optional name, matching the test in the reading
            // constructor.
            if (string.IsNullOrEmpty(this.ConnectedDestructableObjectName))
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                bwriter.Write(ConnectedDestructableObjectName);
            }
            bwriter.Write(SpawnVisible);
            bwriter.Write(ImmediateAggro);
            bwriter.Write(SpawnRate);
            bwriter.Write((byte)ConnectedDestructableObjectMode);
        }

        public EntityNameStruct EnemyName;
        public CollectionTypes EnemyType;
        /// <summary>
        /// Squared distances: the defaults mean 15 units across and 10 in height to enable. Init
        /// replaces both disable values with 1.1 times the enable values.
        /// </summary>
        public float EnableDistSquared_Z = 225;
        public float DisableDistSquared_Z = 900;
        public float EnableDistSquared_Y = 100;
        public float DisableDistSquared_Y = 400;
        public bool PostAdd;
        /// <summary>
        /// A SpawnCount of zero or less means spawns never run out.
        /// </summary>
        public int SpawnCount = 1;
        /// <summary>
        /// Upper limit on characters active at once; FillCollectionNodes clamps it to SpawnCount
        /// when SpawnCount is positive.
        /// </summary>
        public int _SimultaneousCount = 1;
        public string ConnectedDestructableObjectName;
        public bool SpawnVisible;
        public bool ImmediateAggro;
        public float SpawnRate;
        /// <summary>
        /// StopSpawnOnDestroy halts spawning once the linked object is destructed.
        /// DestroyOnEnemyDead keeps the object inactive until the spawns are used up and none are
        /// active, then destroys it.
        /// </summary>
        public enum ConnectedDestructableObjectModes { StopSpawnOnDestroy, DestroyOnEnemyDead };
        public ConnectedDestructableObjectModes ConnectedDestructableObjectMode;
        /// <summary>
        /// Spawns still allowed; refunded when a character is removed for being out of range.
        /// </summary>
        int RemainingSpawns;

        /// <summary>
        /// Vector from the first opponent to the wrapper, taken in SetOpponent; PostEnableCheck
        /// compares current offsets with it.
        /// </summary>
        Vector3Class OpponentInitialDir = Vector3Class.Create();
        DestructableObject ConnectedDestructableObject;
        UserCharacter[] Opponents;
        /// <summary>
        /// Box of the enable range around the wrapper, rebuilt on every move and used for the
        /// camera test in IsVisibleByCamera.
        /// </summary>
        Vector3Class AxisAlignedBoundingBoxMin = Vector3Class.Create();
        Vector3Class AxisAlignedBoundingBoxMax = Vector3Class.Create();
        Vector3Class PreMovePosition = Vector3Class.Create();
        int MainCharacterIndex = -1;

        /// <summary>
        /// Characters this wrapper has checked out. It is null before SetOpponent and after Reset,
        /// which selects the placeholder path in Animate and IsVisibleByCamera.
        /// </summary>
        ExtendableArray<EnemyCharacter> LoadedCharacters;
        /// <summary>
        /// Scratch list swapped with LoadedCharacters each frame so the removal pass allocates
        /// nothing.
        /// </summary>
        ExtendableArray<EnemyCharacter> Keepers;

        /// <summary>
        /// Set to SpawnRate after each spawn; the next spawn waits until it reaches zero or below.
        /// </summary>
        float SpawnTimer;
        /// <summary>
        /// Box a freshly spawned character occupies, filled by PrepCharacter and shifted with the
        /// wrapper in OnMoved. Its camera test decides whether a spawn may happen on screen.
        /// </summary>
        Vector3Class CharacterSpawnAABBMin = Vector3Class.Create();
        Vector3Class CharacterSpawnAABBMax = Vector3Class.Create();

        /// <summary>
        /// Reads fields in the same order Write emits them, then calls Init, which overwrites the
        /// disable distances read here.
        /// </summary>
        public EnemyWrapper(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            EnemyName = new EntityNameStruct(breader);
            EnemyType = (CollectionTypes)breader.ReadByte();
            EnableDistSquared_Z = breader.ReadSingle();
            DisableDistSquared_Z = breader.ReadSingle();
            EnableDistSquared_Y = breader.ReadSingle();
            DisableDistSquared_Y = breader.ReadSingle();
            PostAdd = breader.ReadBoolean();
            SpawnCount = breader.ReadInt32();
            _SimultaneousCount = breader.ReadInt32();
            if (breader.ReadBoolean())
            {
                ConnectedDestructableObjectName = breader.ReadString();
            }
            SpawnVisible = breader.ReadBoolean();
            ImmediateAggro = breader.ReadBoolean();
            SpawnRate = breader.ReadSingle();
            ConnectedDestructableObjectMode = (ConnectedDestructableObjectModes)breader.ReadByte();

            Init();
        }

        /// <summary>
        /// Example: an own limit of 5 while the current wave allows 3 gives 3. The wave limit is
        /// read on every access.
        /// </summary>
        public int SimultaneousCount { get { return Math.Min(_SimultaneousCount, SurvivalWaves.CurrentWave.Enemy_MaxSimultaneousCount); } }

        public EnemyWrapper(GameInstance GameInstance, EntityNameStruct Name, CollectionTypes Type)
            : base(GameInstance)
        {
            EnemyName = Name;
            EnemyType = Type;
            ItemName.Name = "Enemy Wrapper " + EnemyName.Name;
            Init();
        }

        /// <summary>
        /// Refills RemainingSpawns, requests characters from the pool and derives the disable
        /// thresholds. Each call requests _SimultaneousCount more characters, so repeated calls
        /// from SetOpponent and Reset grow the shared pool up to MaxEnemyCount, with the excess
        /// counted in Overflow.
        /// </summary>
        void Init()
        {
            RemainingSpawns = SpawnCount;

            FillCollectionNodes();

            // Example: an enable value of 225 gives 247.5, so a character spawned within 15 units
            // is kept until about 15.7 units away.
            DisableDistSquared_Y = 1.1f * EnableDistSquared_Y;
            DisableDistSquared_Z = 1.1f * EnableDistSquared_Z;
        }

        /// <summary>
        /// Switches to live spawning; allocating LoadedCharacters is what Animate and
        /// IsVisibleByCamera test. Opponents needs at least one entry, since the first one fixes
        /// OpponentInitialDir.
        /// </summary>
        public void SetOpponent(UserCharacter[] Opponents)
        {
            Init();
            this.Opponents = Opponents;
            LoadedCharacters = new ExtendableArray<EnemyCharacter>(_SimultaneousCount);
            Keepers = new ExtendableArray<EnemyCharacter>(_SimultaneousCount);

            OpponentInitialDir.SetAs_Subtract(Position, Opponents[0].Position);

            // The placeholder node is hidden and disabled so it does not show alongside real
            // spawns.
            if (this.CollectionNodes.Length > 0)
            {
                ((EnemyCharacter)CollectionNodes[0]).CharacterNode.VisibleCheckResult = false;
                ((EnemyCharacter)CollectionNodes[0]).SetEnabled(false, false);
            }
            SetOpponent(MainCharacterIndex, Opponents);
        }
        private void FillCollectionNodes()
        {
            // Example: a simultaneous count of 5 with a SpawnCount of 3 becomes 3. With a
            // SpawnCount of 0 (unlimited) it is left as is.
            if (SpawnCount > 0)
            {
                _SimultaneousCount = Math.Min(_SimultaneousCount, SpawnCount);
            }
            MainCharacterIndex = PrepCharacter(GameInstance, EnemyName, EnemyType, _SimultaneousCount, CharacterSpawnAABBMax, CharacterSpawnAABBMin, Position);
        }

        public void FullReset()
        {
            Reset();
            throw new NotSupportedException();
        }
        /// <summary>
        /// Resets every active character to the wrapper's position and returns it to the pool. It
        /// then drops back to placeholder mode, shows the placeholder again, forgets the linked
        /// object, takes idle pooled characters out of the scene and re-runs Init.
        /// </summary>
        public void Reset()
        {
            if (LoadedCharacters != null)
            {
                for (int i = 0; i < LoadedCharacters.Count; i++)
                {
                    LoadedCharacters[i].Reset(Position);
                    ReleaseCharacter(MainCharacterIndex, LoadedCharacters[i]);
                }
                LoadedCharacters = null;
                Keepers = null;
            }

            if (this.CollectionNodes.Length > 0)
            {
                ((EnemyCharacter)CollectionNodes[0]).CharacterNode.VisibleCheckResult = true;
                ((EnemyCharacter)CollectionNodes[0]).SetEnabled(true, false);
            }
            ConnectedDestructableObject = null;

            Reset(GameInstance, MainCharacterIndex);
            Init();
        }

        public override void SetNonScaledTransform(Base3DWrappers.MatrixClass Value)
        {
            // The position before the move is kept so OnMoved can shift the spawn box by the same
            // amount.
            GetPosition(PreMovePosition);
            base.SetNonScaledTransform(Value);
            OnMoved();
        }
        public override void SetNonScaledTransform(Base3DWrappers.MatrixClass Value, bool MoveCollection)
        {
            GetPosition(PreMovePosition);
            base.SetNonScaledTransform(Value, MoveCollection);
            OnMoved();
        }
        /// <summary>
        /// Example: enable values of 225 and 100 give half-extents of 15, 10 and 15 around the
        /// wrapper. The spawn box is shifted rather than recomputed, keeping the offset measured in
        /// PrepCharacter.
        /// </summary>
        private void OnMoved()
        {
            temp = FloatMath.Sqrt(EnableDistSquared_Z);
            tempV.SetValue(temp, FloatMath.Sqrt(EnableDistSquared_Y), temp);

            AxisAlignedBoundingBoxMin.SetAs_Subtract(Position, tempV);
            AxisAlignedBoundingBoxMax.SetAs_Add(Position, tempV);
            tempV.SetAs_Subtract(Position, PreMovePosition);
            CharacterSpawnAABBMin.SetAs_Add(CharacterSpawnAABBMin, tempV);
            CharacterSpawnAABBMax.SetAs_Add(CharacterSpawnAABBMax, tempV);
        }

        public override void AxisAlignedBoundingBox(Base3DWrappers.Vector3Class Min, Base3DWrappers.Vector3Class Max)
        {
            Min.SetValue(AxisAlignedBoundingBoxMin);
            Max.SetValue(AxisAlignedBoundingBoxMax);
        }

        public override bool IsVisibleByCamera
        {
            get
            {
                // In placeholder mode the base visibility test decides.
                if (LoadedCharacters == null)
                {
                    base.VisibleCheck();
                    return VisibleCheckResult;
                }
                if (Disposed)
                {
                    return false;
                }
                if (!Visible)
                {
                    return false;
                }
                if (!Enabled)
                {
                    return false;
                }
                if (LoadedCharacters.Count > 0)
                {
                    return true; // Always in camera if spawned (bad idea to pop them on/off
                }
                // A wrapper with finite spawns that are used up, and nothing active, reports
                // itself hidden.
                if (SpawnCount > 0 && RemainingSpawns <= 0)
                {
                    return false;
                }
                if (GameInstance.RenderController.Camera.IsVisibleByCamera(AxisAlignedBoundingBoxMin, AxisAlignedBoundingBoxMax))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Always true; assignments are ignored.
        /// </summary>
        public override bool TopLevel
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public override void VisibleCheck()
        {
            VisibleCheckResult = IsVisibleByCamera;
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Builds a placeholder from the enemy name and type if there is none, then resets, enables
        /// and animates it at the wrapper's position.
        /// </summary>
        public void DebugSetViewable()
        {
            if (CollectionNodes.Length == 0)
            {
                CollectionNodes = new GameObject[] { BaseCollection.Create(GameInstance, EnemyName, EnemyType) };
            }
            ((EnemyCharacter)CollectionNodes[0]).Reset(this.Position);
            ((EnemyCharacter)CollectionNodes[0]).SetEnabled(true, false);
            CollectionNodes[0].Animate(0);
        }

        /// <summary>
        /// Counts entries in the scene's enemy list that are enabled and not dead; every entry is
        /// cast to EnemyCharacter.
        /// </summary>
        public static int DebugZombieCount(GameInstance GameInstance)
        {
            int z = 0;
            for (int o = 0; o < GameInstance.Scene.EnemyList.Count; o++)
            {
                EnemyCharacter EnemyCharacter = (EnemyCharacter)GameInstance.Scene.EnemyList[o];
                if (!EnemyCharacter.IsDead)
                {
                    if (EnemyCharacter.Enabled)
                    {
                        z++;
                    }
                }
            }
            return z;
        }

        public override void Animate(float SecondsElapsed)
        {
            // Before SetOpponent, or after Reset, only the placeholder node is animated.
            if (LoadedCharacters == null)
            {
                if (this.CollectionNodes.Length > 0)
                {
                    this.CollectionNodes[0].Animate(SecondsElapsed);
                }
                return;
            }
            if (Disposed)
            {
                return;
            }

            if (SpawnTimer > 0)
            {
                SpawnTimer -= SecondsElapsed;
            }
            // The linked object is looked up by unique name; a later match of the right type
            // replaces an earlier one. If none is found, the name is cleared so the scan is not
            // repeated.
            if (ConnectedDestructableObjectName != null && ConnectedDestructableObject == null)
            {
                foreach (GameObject Object in GameInstance.Scene.GetNodes())
                {
                    if (Object.UniqueName == ConnectedDestructableObjectName)
                    {
                        if (Object is DestructableObject)
                        {
                            ConnectedDestructableObject = (DestructableObject)Object;
                        }
                    }
                }
                if (ConnectedDestructableObject == null)
                {
                    ConnectedDestructableObjectName = null;
                }
                else if (ConnectedDestructableObjectMode == ConnectedDestructableObjectModes.DestroyOnEnemyDead)
                {
                    ConnectedDestructableObject.Active = false;
                }
            }
            if (ConnectedDestructableObject != null)
            {
                if (!this.ConnectedDestructableObject.Active)
                {
                    if (ConnectedDestructableObjectMode == ConnectedDestructableObjectModes.DestroyOnEnemyDead)
                    {
                        // The object is reactivated and destroyed only when RemainingSpawns is
                        // exactly zero and no characters, kept remains included, are listed.
                        if (RemainingSpawns == 0)
                        {
                            if (LoadedCharacters.Count == 0)
                            {
                                ConnectedDestructableObject.Active = true;
                                // Direct destroy because it is not on the object manager list
                                ConnectedDestructableObject.Destroy();
                            }
                        }
                    }
                }
            }

            // Removal pass: each character is kept, fully released, or kept only for its remains.
            Keepers.Clear();
            {
                // Remove Dead/OutOfRange
                for (int i = 0; i < LoadedCharacters.Count; i++)
                {
                    // Out-of-range characters are disabled and their spawn refunded; dead
                    // characters get no refund.
                    bool mustRemove = DisableCheck(i);
                    if (LoadedCharacters[i].IsDead || mustRemove)
                    {
                        if (mustRemove)
                        {
                            LoadedCharacters[i].SetEnabled(false, PostAdd);
                            RemainingSpawns++;
                        }
                        // Dead characters with temporary remains stay listed, still counting
                        // toward SimultaneousCount, until a later frame finds them without
                        // remains.
                        if (mustRemove || !LoadedCharacters[i].HasTemporaryRemains)
                        { // Full Removal
                            ReleaseCharacter(MainCharacterIndex, LoadedCharacters[i]);
                        }
                        else
                        { // Remove Partial
                            Keepers.Add(LoadedCharacters[i]);
                        }
                    }
                    else
                    {
                        Keepers.Add(LoadedCharacters[i]);
                    }
                }
                {
                    // Double-buffer swap: the kept list becomes current, and the old one is
                    // cleared at the start of the next frame.
                    ExtendableArray<EnemyCharacter> PrevLoaded = LoadedCharacters;
                    LoadedCharacters = Keepers;
                    Keepers = PrevLoaded;
                }
            }

            bool Destroyed = false;
            if (ConnectedDestructableObject != null)
            {
                if (ConnectedDestructableObject.IsDestructed)
                {
                    if (this.ConnectedDestructableObjectMode == ConnectedDestructableObjectModes.StopSpawnOnDestroy)
                    {
                        Destroyed = true;
                    }
                }
            }
            // At most one character spawns per frame. Example: a SpawnRate of 2 with a
            // SimultaneousCount of 3 needs at least 4 seconds after the first spawn to fill all
            // three slots.
            if (!Destroyed)
            {
                // Add onscreen works near character
                if (RemainingSpawns > 0 || SpawnCount <= 0)
                {
                    if (SpawnTimer <= 0)
                    {
                        if (SimultaneousCount > LoadedCharacters.Count) // Spawns existing on screen but are not in use
                        {
                            if (EnableCheck())
                            {
                                EnemyCharacter Character = GetLoadedCharacter(GameInstance, MainCharacterIndex, ImmediateAggro, Position);
                                // Null means the shared pool is empty, for instance when other
                                // wrappers with the same name hold it all. The timer is then left
                                // alone, so a spawn is tried again next frame.
                                if (Character != null)
                                {
                                    SpawnTimer = SpawnRate;
                                    LoadedCharacters.Add(Character);
                                    if (RemainingSpawns > 0)
                                    {
                                        RemainingSpawns--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Unless a linked object is in DestroyOnEnemyDead mode, spawning is refused while more
        /// than MaxEnemyCount living, enabled enemies are in the scene; with exactly 8 it still
        /// passes. PostAdd then picks the direction-gated check.
        /// </summary>
        private bool EnableCheck()
        {
            if (ConnectedDestructableObject == null || ConnectedDestructableObjectMode != ConnectedDestructableObjectModes.DestroyOnEnemyDead)
            {
                if (DebugZombieCount(GameInstance) > MaxEnemyCount)
                {
                    return false;
                }
            }
            if (PostAdd)
            {
                return PostEnableCheck();
            }
            else
            {
                return StandardEnableCheck();
            }
        }

        private bool CharacterVisibilityCheck()
        {
            return GameInstance.RenderController.Camera.IsVisibleByCamera(CharacterSpawnAABBMin, CharacterSpawnAABBMax);
        }
        /// <summary>
        /// Defers to the standard check once any enabled opponent has moved past the wrapper, shown
        /// by a negative dot product with OpponentInitialDir. Example: an opponent starting at x 0
        /// with the wrapper at x 10 gives +10; at x 12 the offset is -2 and the dot product is -20.
        /// </summary>
        private bool PostEnableCheck()
        {
            float dot = 0;
            for (int i = 0; i < Opponents.Length; i++)
            {
                if (Opponents[i].Enabled)
                {
                    tempV.SetAs_Subtract(Position, Opponents[i].Position);
                    Vector3Class.Dot(OpponentInitialDir, tempV, out dot);
                    if (dot < 0)
                    {
                        return StandardEnableCheck();
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Needs one enabled opponent within the vertical range and one, not necessarily the same,
        /// within the horizontal range. With 100 and 225 that means within 10 units in height and
        /// under 15 units across. The spawn is then allowed if SpawnVisible is set or the camera
        /// cannot see the spawn box.
        /// </summary>
        private bool StandardEnableCheck()
        {
            bool passYCheck = false;
            for (int i = 0; i < Opponents.Length; i++)
            {
                if (Opponents[i].Enabled)
                {
                    temp = Opponents[i].Position.Y - Position.Y;
                    if (temp * temp <= EnableDistSquared_Y)
                    {
                        passYCheck = true;
                    }
                }
            }
            if (!passYCheck)
            {
                return false;
            }

            for (int i = 0; i < Opponents.Length; i++)
            {
                if (Opponents[i].Enabled)
                {
                    Vector3Class.XZDistanceSq(Opponents[i].Position, Position, out temp);
                    if (temp < EnableDistSquared_Z)
                    {
                        if (SpawnVisible || !CharacterVisibilityCheck())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// A character the camera sees is never removed. Otherwise it is removed when its own
        /// opponent is beyond the disable range in height or across. With the derived 110 and
        /// 247.5, that is about 10.5 units in height or 15.7 units across.
        /// </summary>
        private bool DisableCheck(int i)
        {
            if (this.LoadedCharacters[i].CharacterNode.VisibleCheckResult)
            {
                return false;
            }
            temp = LoadedCharacters[i].Opponent.Position.Y - LoadedCharacters[i].Position.Y;
            if (temp * temp > DisableDistSquared_Y)
            {
                return true;
            }
            Vector3Class.XZDistanceSq(LoadedCharacters[i].Opponent.Position, LoadedCharacters[i].Position, out temp);
            if (temp > DisableDistSquared_Z)
            {
                return true;
            }
            return false;
        }
    }
}
