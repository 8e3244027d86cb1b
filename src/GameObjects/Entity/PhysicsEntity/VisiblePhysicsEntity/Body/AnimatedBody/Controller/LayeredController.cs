/*
 * Blends a stack of animation layers into per-bone matrices for one animated body, then pushes
 * them down its frame tree into skinning matrices. Slots 0 and 1 hold looping sets: the one
 * playing and the one merging in. Slots 2 and up hold sets added by AddNonLooopingAnimationSet.
 * Animate advances each layer's time, fires its timed callbacks and promotes a fully merged slot 1
 * to slot 0. The bone update then sums the layers from the top slot down, blends them, walks the
 * frames and builds bone matrices; it runs inside Animate when no animation thread is active or
 * override is on, and otherwise in the static AnimationThread under ControllersLock. Scratch
 * arrays are static and shared by every controller unless EnableAnimationThreadOverride gives one
 * its own.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;
using Utilities;



namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller
{
    /// <summary>
    /// Each instance adds itself to the static Controllers list when built, and stays there until
    /// Dispose marks it and AnimationThread or ClearDisposed filters it out.
    /// </summary>
    public class LayeredController
    {
        //TempVariables ( shouldn't instantiate more than once per function .. or be multi-threaded)
        // They can't be global, as changes to them while 
        // they're being used by another function would have subtle and possibly
        // very bad effects
        // Rendering Only Threaad

        private int boneCount;
        /// <summary>
        /// Its VisibleCheckResult decides whether BoneUpdateThread does any work after the first
        /// update.
        /// </summary>
        internal GameAnimatedBody ParentBody;
        /// <summary>
        /// Frame 0 is the root of the tree; frames link to each other by Sibling and FirstChild
        /// indices into this array.
        /// </summary>
        private Rendering.BotFrame[] BoneFrames;
        private Structure.AnimationCollection _collection;

        /// <summary>
        /// Grown under ControllersLock to the largest boneCount of any controller, and shared by
        /// all controllers not in override mode.
        /// </summary>
        private static MatrixClass[] _transformations_static = new MatrixClass[0];

        private static bool[] _animated_static = new bool[0];

        /// <summary>
        /// Scratch for extra bone rotations on the non-override path; the override path uses the
        /// animate thread's own temps instead.
        /// </summary>
        private static MatrixClass Thread_TempMatrix_1 = MatrixClass.Create();

        private static MatrixClass Thread_TempMatrix_2 = MatrixClass.Create();

        private static MatrixClass Thread_TempMatrix_3 = MatrixClass.Create();

        /// <summary>
        /// Multiplies the elapsed time in Animate before any layer sees it; set by
        /// SetAnimationSpeedTweak.
        /// </summary>
        private float GlobalSpeedTweak = 1.0f;

        /// <summary>
        /// Animate copies the caller's matrix into this one, and UpdateBoneFrames uses it as the
        /// root parent of the frame tree.
        /// </summary>
        private MatrixClass World = MatrixClass.CreateFromIdentity();

        /// <summary>
        /// Once set it is never cleared. It switches every scratch property to per-instance arrays,
        /// makes Animate run the bone update itself, and makes AnimationThread skip this
        /// controller.
        /// </summary>
        private bool AnimationThreadOverride;

        /// <summary>
        /// Holds each bone's blended result in DetermineTransformations; the same object is reused
        /// for every bone.
        /// </summary>
        private MatrixClass m = MatrixClass.Create();

        private MatrixClass[] _transformations_override;

        private MatrixClass[] _transformations
        {
            get
            {
                if (AnimationThreadOverride)
                    return _transformations_override;
                else
                    return _transformations_static;
            }
        }

        private bool[] _animated_override;

        private bool[] _animated
        {
            get
            {
                if (AnimationThreadOverride)
                    return _animated_override;
                else
                    return _animated_static;
            }
        }

        /// <summary>
        /// Unless override is on, this reads the shared array, so it holds whatever the most recent
        /// bone update of any controller wrote.
        /// </summary>
        public bool BoneIsAnimated(int index)
        {
            return _animated[index];
        }

        private void ClearTransformation(int i)
        {
            // An unused bone is left at identity and flagged as unanimated, so UpdateFrameMatrices
            // passes the parent matrix through unchanged.
            _transformations[i].SetAs_Identity();
            _animated[i] = false;
        }
        private void AddTransformation(int boneIndex, MatrixClass transformation)
        {
            // Stops an invalid blend result from being stored and carried down the frame tree.
            if (!transformation.IsValid())
                throw new Exception("ani logic error xs9d89s");

            _transformations[boneIndex].SetValue(transformation);
            _animated[boneIndex] = true;
        }
        //Animation Sets

        private ExtendableArray<AnimationSet> LayeredAnimationSets;

        /// <summary>
        /// Reuses a set from the tail of the pool when one is there, and allocates only when the
        /// pool is empty.
        /// </summary>
        private AnimationSet GetAnimationSet()
        {
            if (RecycledAnimationSets.Count == 0)
                return new AnimationSet();
            else
                return RecycledAnimationSets.RemoveFromTail();
        }

        /// <summary>
        /// A released set goes to the pre-recycled list, not the pool. It can only be handed out
        /// again after the next Animate moves it across, so a set dropped during this frame is
        /// never reused within it.
        /// </summary>
        private void Recycle(AnimationSet Val)
        {
            if (Val == null)
                return;
            Val.time_event.Clear();
            Val.event_time.Clear();
            PreRecycledAnimationSets.Add(Val);
        }

        private ExtendableArray<AnimationSet> PreRecycledAnimationSets;

        private ExtendableArray<AnimationSet> RecycledAnimationSets;

        //needs to be initialized after body is loaded
        public LayeredController(Structure.AnimationCollection collection, int boneCount, Structure.NeoAnimation default_animation, Rendering.BotFrame[] bot_frames, GameAnimatedBody ParentBody)
        {
            this.ParentBody = ParentBody;

            BoneFrames = bot_frames;

            this.boneCount = boneCount;

            _collection = collection;

            // Must run before the growth block below; both read the static arrays, because
            // override is always off in a new controller.
            InitializeTempTransforms();

            // This emergency piece of code ensures that the MatrixUtilityFuncts(recast/rotate,etc) will work.
            {
                // Normally this has to be run before you call any MatrixUtilityFunct
                MatrixClass[] Orig;
                // Grows the shared arrays only when this body has more bones than any earlier one.
                // Existing matrix objects are copied across, and only the new tail gets fresh
                // identity matrices.
                lock (ControllersLock)
                    if (boneCount > _transformations.Length)
                    {
                        Orig = _transformations;
                        _transformations_static = new MatrixClass[boneCount];
                        _animated_static = new bool[boneCount];

                        Orig.CopyTo(_transformations, 0);

                        for (int i = Orig.Length; i < boneCount; i++)
                        {
                            _transformations[i] = MatrixClass.CreateFromIdentity();
                            _animated[i] = false;
                        }
                    }
            }

            LayeredAnimationSets = new ExtendableArray<AnimationSet>(8);
            PreRecycledAnimationSets = new ExtendableArray<AnimationSet>(8);
            RecycledAnimationSets = new ExtendableArray<AnimationSet>(11);

            // Pre-fills the pool to three below the backing array's length, so the first few layer
            // changes need no allocation.
            for (int i = 0; i < RecycledAnimationSets.BaseArray.Length - 3; i++)
            {
                RecycledAnimationSets.Add(new AnimationSet());
            }

            AnimationSet new_one = new AnimationSet();
            // The default animation is set as looping and placed in slot 0.
            new_one.SetInfo(default_animation, true);

            //1. Set up default
            new_one.TimeStep(0);
            LayeredAnimationSets.Add(new_one);
            // Slot 1 is kept as an empty entry because ReplaceLoopingAnimationSet and Animate
            // index slots 0 and 1 directly.
            LayeredAnimationSets.Add(null);

            // 2. Create Particle Frame Array that will be recurringly used later..
            tempFrameMatrices = new MatrixClass[BoneFrames.Length];
            for (int i = 0; i < BoneFrames.Length; i++)
            {
                tempFrameMatrices[i] = MatrixClass.Create();
            }
            // Registers the controller for AnimationThread, and sizes Keepers to the new count
            // before clearing it for the next swap.
            lock (ControllersLock)
            {
                Controllers.Add(this);
                Keepers.SetLength(Controllers.Count);
                Keepers.Clear();
            }
        }

        public float AnimationTime(int Layer)
        {
            // Returns -1 when the layer index is past the end, the slot is empty, or the set has
            // no animation.
            if (Layer >= LayeredAnimationSets.Count || LayeredAnimationSets[Layer] == null || LayeredAnimationSets[Layer].animation == null)
                return -1;
            return LayeredAnimationSets[Layer].ani_time;
        }

        public float AnimationRemainingTime(int Layer)
        {
            if (Layer >= LayeredAnimationSets.Count || LayeredAnimationSets[Layer] == null || LayeredAnimationSets[Layer].animation == null)
                return -1;
            // For example, EndTime 2.0 and ani_time 1.5 give 0.5.
            return LayeredAnimationSets[Layer].EndTime - LayeredAnimationSets[Layer].ani_time;
        }

        public float AnimationDuration(int Layer)
        {
            if (Layer >= LayeredAnimationSets.Count || LayeredAnimationSets[Layer] == null || LayeredAnimationSets[Layer].animation == null)
                return -1;
            return LayeredAnimationSets[Layer].EndTime - LayeredAnimationSets[Layer].StartTime;
        }

        //pretty much on the animation thread

        public void LoadAnimation(EntityNameStruct AnimationName)
        {
            // The returned animation is discarded here.
            _collection.GetAnimation(AnimationName);
        }

        /// <summary>
        /// Puts a new looping set in slot 1 to merge in over merge_time. The set already in slot 1
        /// moves down to slot 0, and the old slot 0 is recycled.
        /// </summary>
        public void ReplaceLoopingAnimationSet(EntityNameStruct aniname,
            float merge_time, float StartOffset, float EndOffset, float SpeedTweak, bool ClearOtherLayers,
            List<ForegroundAnimationTimeDelegateF> TimeEvent, List<float> EventTime)
        {
            if (ClearOtherLayers)
                for (int i = 2; i < LayeredAnimationSets.Count; i++)
                {
                    Recycle(LayeredAnimationSets[i]);
                    LayeredAnimationSets[i] = null;
                }

            AnimationSet NewSet = GetAnimationSet();
            NewSet.SetInfo(_collection, aniname, true);

            NewSet.StartTime = StartOffset;

            // For example, an EndTime of 2.0 with EndOffset 0.5 gives 1.5. If StartOffset is 1.8,
            // EndTime is then clamped up to 1.8, leaving a zero-length range.
            NewSet.EndTime -= EndOffset;
            if (NewSet.EndTime < NewSet.StartTime)
                NewSet.EndTime = NewSet.StartTime;

            NewSet.SpeedTweak = SpeedTweak;
            NewSet.merge_in_time = merge_time;


            // TimeEvent and EventTime are used as parallel lists and are removed from in pairs, so
            // they must hold the same count. Only TimeEvent is checked for null.
            if (TimeEvent != null)
            {
                NewSet.time_event.AddRange(TimeEvent);
                NewSet.event_time.AddRange(EventTime);
            }
            // The non-looping path in updateTime only looks at event_time[0], so the events are
            // expected in time order after this call.
            NewSet.SortEvents();


            NewSet.TimeStep(0);

            // If a merge is still in progress, the half-merged set is promoted to slot 0 at once,
            // and the new set takes slot 1.
            if (LayeredAnimationSets[1] != null)
            {
                Recycle(LayeredAnimationSets[0]);
                LayeredAnimationSets[0] = LayeredAnimationSets[1];
            }
            LayeredAnimationSets[1] = NewSet;
        }

        /// <summary>
        /// Appends a one-shot set at the top of the stack. Because the top slot is blended first
        /// and AddLayer caps each bone's weight at 1, the newest one-shot set wins over everything
        /// below it.
        /// </summary>
        public void AddNonLooopingAnimationSet(EntityNameStruct aniname,
            AnimationDirections direction,
            float merge_in_time, float merge_out_time,
            List<ForegroundAnimationTimeDelegateF> TimeEvent,
            List<float> EventTime, float StartOffset, float EndOffset, float SpeedTweak,
            bool ClearOtherNonLooping)
        {

            // Looping sets in slots 2 and up are left alone; only non-looping ones are recycled
            // and nulled.
            if (ClearOtherNonLooping)
                for (int i = 2; i < LayeredAnimationSets.Count; i++)
                    if (LayeredAnimationSets[i] != null && LayeredAnimationSets[i].looping == false)
                    {
                        Recycle(LayeredAnimationSets[i]);
                        LayeredAnimationSets[i] = null;
                    }

            AnimationSet NewSet = GetAnimationSet();
            NewSet.SetInfo(_collection, aniname, false);

            NewSet.StartTime = StartOffset;
            NewSet.EndTime -= EndOffset;
            if (NewSet.EndTime < NewSet.StartTime)
                NewSet.EndTime = NewSet.StartTime;

            NewSet.SpeedTweak = SpeedTweak;

            NewSet.direction = direction;

            if (TimeEvent != null)
            {
                NewSet.time_event.AddRange(TimeEvent);
                NewSet.event_time.AddRange(EventTime);
            }

            NewSet.merge_in_time = merge_in_time;
            NewSet.merge_out_time = merge_out_time;

            NewSet.SortEvents();

            //Non looping has priority as old stuff is less important
            for (int i = LayeredAnimationSets.Count - 1; i >= 2 && LayeredAnimationSets[i] == null; i--)
            {
                Recycle(LayeredAnimationSets[i]);
                LayeredAnimationSets.RemoveAt(i);
            }


            NewSet.TimeStep(0);

            LayeredAnimationSets.Add(NewSet);
        }

        /// <summary>
        /// Drops pending callbacks of one-shot layers so they never fire, while the layers keep
        /// playing.
        /// </summary>
        public void ClearForegroundAnimationCallbacks()
        {
            for (int i = 2; i < LayeredAnimationSets.Count; i++)
                if (LayeredAnimationSets[i] != null && LayeredAnimationSets[i].looping == false)
                {
                    LayeredAnimationSets[i].time_event.Clear();
                    LayeredAnimationSets[i].event_time.Clear();
                }
        }


        /// <summary>
        /// Gives this controller its own scratch arrays so it can update on another thread without
        /// touching the shared statics. Calling it a second time does nothing.
        /// </summary>
        public void EnableAnimationThreadOverride()
        {
            if (AnimationThreadOverride)
                return;

            tempTransList_Override = new TempTransform4Bone[boneCount];
            _transformations_override = new MatrixClass[boneCount];
            _animated_override = new bool[boneCount];

            for (int i = 0; i < boneCount; i++)
            {
                tempTransList_Override[i] = new TempTransform4Bone();
                // These start as plain created matrices, and every _animated_override flag starts
                // false until the first bone update fills them.
                _transformations_override[i] = MatrixClass.Create();
            }

            AnimationThreadOverride = true;
        }

        /// <summary>
        /// Only frames that carry meshes are prepared.
        /// </summary>
        public void EnableExtraRenderBoneMatrices()
        {
            for (int i = 0; i < BoneFrames.Length; i++)
            {
                Rendering.BotFrame frame = BoneFrames[i];

                if (frame != null)
                    if (frame.meshIndices != null && frame.meshIndices.Length > 0)
                        frame.SetUpLockedBoneUpdate();
            }
        }

        /// <summary>
        /// Scratch that receives each bone's sampled transform in SetLayers before AddLayer copies
        /// it.
        /// </summary>
        MatrixClass AniThreadTempM = MatrixClass.Create();

        public void Animate(float elaspedTimeInSeconds, MatrixClass World)
        {
            elaspedTimeInSeconds *= GlobalSpeedTweak;
            this.World.SetValue(World);

            //Important!
            while (PreRecycledAnimationSets.Count > 0)
                RecycledAnimationSets.Add(PreRecycledAnimationSets.RemoveFromTail());


            // Val is the weight left over after the layers above. With slot 2 fully merged in
            // (1.0), slot 0 receives 0, so its looping callbacks do not fire.
            float Val = 1.0f;
            for (int i = LayeredAnimationSets.Count - 1; i >= 0; i--)
            {
                if (LayeredAnimationSets[i] != null)
                    if (LayeredAnimationSets[i].Done)
                    {
                        Recycle(LayeredAnimationSets[i]);
                        LayeredAnimationSets[i] = null;
                    }
                    else
                    {
                        updateTime(LayeredAnimationSets[i], elaspedTimeInSeconds, Val);
                        // Callbacks fired inside updateTime can change the layer list, so the slot
                        // is checked again before its merge_value is read.
                        if (LayeredAnimationSets[i] != null)
                            Val -= LayeredAnimationSets[i].merge_value;
                    }
            }

            // Promotion needs merge_value to be exactly 1.0. Slot 1 is then emptied, ready for the
            // next ReplaceLoopingAnimationSet.
            if (LayeredAnimationSets[1] != null && LayeredAnimationSets[1].merge_value == 1.0f)
            {
                Recycle(LayeredAnimationSets[0]);

                LayeredAnimationSets[0] = LayeredAnimationSets[1];
                LayeredAnimationSets[1] = null;
            }

            // When the animation thread runs and override is off, the bone work is left to
            // AnimationThread.
            if (!AnimationThreadActive || AnimationThreadOverride)
                BoneUpdateThread(elaspedTimeInSeconds);
        }

        private void BoneUpdateThread(float SecondsElapsed)
        {
            // An invisible body is skipped, but only after the first update has set its bones
            // once.
            if (!ParentBody.VisibleCheckResult && BoneSet)
                return;

            ResetTempTransforms();

            // Goes from the top slot down, so higher slots claim bone weight first.
            for (int i = LayeredAnimationSets.Count - 1; i >= 0; i--)
            {
                AnimationSet aniset = LayeredAnimationSets[i];
                if (aniset != null && !aniset.Done)
                    SetLayers(aniset);
            }

            DetermineTransformations();
            UpdateBoneFrames(SecondsElapsed);

            BoneSet = true;
        }


        private void SetLayers(AnimationSet aniset)
        {
            Structure.NeoAnimation ani = aniset.animation;

            float weight = aniset.merge_value;

            float time = aniset.ani_time;

            foreach (int i in _collection.AnimatedBones)
            {
                if (!ani.BoneIsNull(i))
                {
                    ani.GetBoneTransform(i, time, AniThreadTempM);
                    // For example, merge_value 0.5 and a bone weight of 0.8 add this bone's layer
                    // at 0.4.
                    tempTransList[i].AddLayer(AniThreadTempM, weight * ani.GetBoneWeight(i));
                }
            }
        }

        private void updateTime(AnimationSet aniset, float elaspedTimeInSeconds, float mergeval)
        {
            // TimeStep advances ani_time and can set Done; callbacks are only considered after it.
            aniset.TimeStep(elaspedTimeInSeconds);

            if (aniset.Done)
            {
                // A finished set fires all its remaining callbacks in order, whatever their times.
                while (aniset.time_event.Count > 0)
                {
                    aniset.time_event[0]();
                    // A callback can clear these lists, for example through
                    // ClearForegroundAnimationCallbacks, so the loop stops rather than removing
                    // from empty lists.
                    if (aniset.time_event.Count == 0)
                        return; // this could happen
                    aniset.time_event.RemoveAt(0);
                    aniset.event_time.RemoveAt(0);
                }
                return;
            }

            if (aniset.looping == false)
            {
                while (aniset.time_event.Count > 0)
                {
                    // A one-shot event fires once ani_time has passed it strictly, and is removed.
                    // The loop stops at the first event not yet due.
                    if (aniset.ani_time > aniset.event_time[0])
                    {
                        aniset.time_event[0]();
                        if (aniset.time_event.Count == 0)
                            return; // this could happen
                        aniset.time_event.RemoveAt(0);
                        aniset.event_time.RemoveAt(0);
                    }
                    else
                        return;
                }
            }
            else
            {
                // Looping events are kept and can fire on every cycle, but only while layers above
                // have not used up all the weight.
                if (mergeval > 0)
                    for (int i = 0; i < aniset.time_event.Count; i++)
                        if (FireEvent(aniset, aniset.event_time[i]))
                            aniset.time_event[i]();
            }
        }

        bool FireEvent(AnimationSet aniset, float event_time)
        {
            if (aniset.looping == false)
                return aniset.ani_time > event_time;

            // For example, with last_ani_time 0.2 and ani_time 0.4, an event at 0.3 fires.
            if (aniset.ani_time > event_time && aniset.last_ani_time < event_time) return true;

            // A wrap is detected by the time going backwards. With last_ani_time 0.9 and ani_time
            // 0.1, events at 0.95 and 0.05 fire, and one at 0.5 does not.
            if (aniset.ani_time < aniset.last_ani_time && (aniset.last_ani_time < event_time || aniset.ani_time > event_time)) return true;
            return false;
        }


        private void DetermineTransformations()
        {
            for (int i = 0; i < boneCount; i++)
            {
                TempTransform4Bone ti = tempTransList[i];
                if (!ti.used)
                {
                    ClearTransformation(i);
                    continue;
                }

                int count = ti.layers.Count;

                // Must come before blending, so a bone whose layers all had zero weight takes its
                // first layer at full weight.
                ti.WeightFix();

                MatrixUtilities.BlendMatrices(ti.layers, ti.weights, m);

                if (extra_bone_rotations != null)
                {
                    // Override controllers run off this thread, so they use the animate thread's
                    // temps rather than the shared static ones.
                    if (AnimationThreadOverride)
                    {
                        Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(extra_bone_rotations[i].X);
                        Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(extra_bone_rotations[i].Y);
                        Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_RotationZ(extra_bone_rotations[i].Z);
                        // Combines rotations about X, Y and Z, taken from this bone's entry, with
                        // the blended matrix.
                        m.SetAs_Multiply(Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_1,
                            Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_2,
                            Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_3,
                            m);
                    }
                    else
                    {
                        Thread_TempMatrix_1.SetAs_RotationX(extra_bone_rotations[i].X);
                        Thread_TempMatrix_2.SetAs_RotationY(extra_bone_rotations[i].Y);
                        Thread_TempMatrix_3.SetAs_RotationZ(extra_bone_rotations[i].Z);
                        m.SetAs_Multiply(Thread_TempMatrix_1,
                            Thread_TempMatrix_2,
                            Thread_TempMatrix_3,
                            m);
                    }
                }
                AddTransformation(i, m);
            }
        }


        /// <summary>
        /// Shared by non-override controllers and grown to the largest boneCount, like the shared
        /// transformation arrays.
        /// </summary>
        private static TempTransform4Bone[] tempTransList_Static = new TempTransform4Bone[0];

        private TempTransform4Bone[] tempTransList_Override;

        private TempTransform4Bone[] tempTransList
        {
            get
            {
                if (AnimationThreadOverride)
                    return tempTransList_Override;
                else
                    return tempTransList_Static;
            }
        }

        /// <summary>
        /// Gathers every layer's matrix and weight for one bone during a single bone update.
        /// </summary>
        class TempTransform4Bone
        {
            const int InitialSize = 4;

            public ExtendableArray<float> weights;

            public float totalweight;

            public ExtendableArray<MatrixClass> layers;

            public ExtendableArray<MatrixClass> recycled_layers;

            public bool used;

            public TempTransform4Bone()
            {
                weights = new ExtendableArray<float>(InitialSize);
                layers = new ExtendableArray<MatrixClass>(InitialSize);
                recycled_layers = new ExtendableArray<MatrixClass>(InitialSize);

                for (int i = 0; i < InitialSize; i++)
                    recycled_layers.Add(MatrixClass.Create());
            }
            public void Reset()
            {
                weights.Clear();

                // Layer matrices go back to this bone's own pool, so later AddLayer calls reuse
                // them instead of allocating.
                recycled_layers.AddRange(layers);
                layers.Clear();

                totalweight = 0;

                used = false;
            }
            /// <summary>
            /// For example, weights 0.7, 0.6 and 0.5 arrive in turn. The first is stored as 0.7 and
            /// the second as min(0.6, 0.3) = 0.3; the raw total is then 1.3, so the third returns
            /// early.
            /// </summary>
            public void AddLayer(MatrixClass Transform, float Weight)
            {
                if (totalweight >= 1) return;
                used = true;
                weights.Add(Math.Min(Weight, 1 - totalweight));

                MatrixClass OutTrans;

                if (recycled_layers.Count == 0)
                    OutTrans = MatrixClass.Create(Transform);
                    
                else
                {
                    OutTrans = recycled_layers.RemoveFromTail();
                    OutTrans.SetValue(Transform);
                }

                layers.Add(OutTrans);
                // The raw weight is added rather than the clamped one; only the test against 1
                // depends on it.
                totalweight += Weight;
                if (float.IsNaN(totalweight))
                    throw new Exception("anitransform logic error 987d9");
            }
            public void WeightFix()
            {
                // Only reached for used bones, so at least one weight exists.
                if (totalweight < float.Epsilon)
                    weights[0] = 1;
            }
        }


        private void InitializeTempTransforms()
        {
            // This emergency piece of code ensures that the MatrixUtilityFuncts(recast/rotate,etc) will work.
            {
                // Normally this has to be run before you call any MatrixUtilityFunct
                TempTransform4Bone[] Orig;

                // Same growth scheme as the constructor: existing entries are kept and only the
                // new tail is created.
                lock (ControllersLock)
                    if (tempTransList.Length < boneCount)
                    {
                        Orig = tempTransList;
                        tempTransList_Static = new TempTransform4Bone[boneCount];
                        Orig.CopyTo(tempTransList, 0);

                        for (int i = Orig.Length; i < boneCount; i++)
                            tempTransList[i] = new TempTransform4Bone();
                    }
            }
        }

        private void ResetTempTransforms()
        {
            for (int i = 0; i < boneCount; i++)
                tempTransList[i].Reset();
        }


        /// <summary>
        /// Indexed by bone number for every bone, and stored as the caller's array, so later
        /// changes by the caller show in the next update.
        /// </summary>
        Vector3Class[] extra_bone_rotations;


        public void SetExtraBoneRotations(Vector3Class[] bone_rotations)
        {
            this.extra_bone_rotations = bone_rotations;
        }

        //Accessed by other threads
        bool Disposed;

        internal Structure.NeoAnimation GetAnimationInfo(EntityNameStruct Name)
        {
            return _collection.GetAnimation(Name);
        }

        internal void UpdateSpeedTweak(int Layer, float SpeedTweak)
        {
            // Layer must be an existing, non-null slot.
            LayeredAnimationSets[Layer].SpeedTweak = SpeedTweak;
        }

        /// <summary>
        /// Only marks the controller as disposed; it leaves the static list at the next
        /// AnimationThread or ClearDisposed.
        /// </summary>
        internal void Dispose()
        {
            RecycledAnimationSets.ClearAndNull(null);
            LayeredAnimationSets.ClearAndNull(null);
            PreRecycledAnimationSets.ClearAndNull(null);

            Disposed = true;
        }


        /// <summary>
        /// One result matrix per frame, filled by UpdateFrameMatrices and kept for children to
        /// read.
        /// </summary>
        MatrixClass[] tempFrameMatrices;

        /// <summary>
        /// Set by ImportAnimationState and consumed and cleared by the next AnimationThread pass.
        /// </summary>
        LayeredController Clone;

        public static void BeginAnimationThread(GameInstance GI)
        {
            // Calling it again before KillAnimationThread throws.
            if (AnimationThreadActive == true)
                throw new Exception("Double Start :Particle Animation Thread");

            GameInstance = GI;
            AnimationThreadActive = true;
        }

        public static void KillAnimationThread()
        {
            AnimationThreadActive = false;
        }

        public static int ControllerCount
        {
            get { return Controllers.Count; }
            set
            {
                // Sets the base size of both lists, which AnimationThread swaps between.
                Controllers.SetBaseSize(value);
                Keepers.SetBaseSize(value);
            }
        }

        static bool AnimationThreadActive = false;
        static readonly object ControllersLock = new object();
        static ExtendableArray<LayeredController> Controllers = new ExtendableArray<LayeredController>(100);
        static ExtendableArray<LayeredController> Keepers = new ExtendableArray<LayeredController>(100);

        static GameInstance GameInstance;

        public static bool UpdateRequest
        {
            get
            {
                // When no controllers exist, the GameInstance check is never reached.
                return Controllers.Count == 0 || GameInstance.PhysicsThreadLocked;
            }
        }


        //I don't use Game time, as this thread is not attached to the main thread.
        public static void AnimationThread(float SecondsElapsed)
        {
            lock (ControllersLock)
            {
                int i = 0;
                Keepers.Clear();
                for (; i < Controllers.Count; i++)
                {
                    // Override controllers are skipped and not carried into Keepers, so they drop
                    // out of the list after this pass.
                    if (!Controllers[i].AnimationThreadOverride)
                    {
                        if (Controllers[i].Clone != null)
                            Controllers[i].ImportAnimationStateThread();

                        Controllers[i].BoneUpdateThread(SecondsElapsed);
                        // A disposed controller still gets this last update, but it is not kept.
                        if (Controllers[i].Disposed == false)
                            Keepers.Add(Controllers[i]);
                    }

                }
                // Swaps the lists, so the old one becomes next pass's Keepers and is cleared then,
                // with no new allocation.
                ExtendableArray<LayeredController> t;
                t = Controllers;
                Controllers = Keepers;
                Keepers = t;
            }
        }


        MatrixClass AniParent = MatrixClass.Create();

        private void UpdateBoneFrames(float elapsedTimeInSeconds)
        {
            AniParent.SetValue(World);
            UpdateFrameMatrices(BoneFrames[0], AniParent, elapsedTimeInSeconds);
            SetUpBoneMatrices();
        }

        /// <summary>
        /// Recursive walk of the first-child, next-sibling tree. parentMatrix is a single shared
        /// object that gets overwritten on the way down.
        /// </summary>
        private void UpdateFrameMatrices(Rendering.BotFrame frame, MatrixClass parentMatrix, float elapsedTimeInSeconds)
        {
            if (frame == null) return;

            MatrixClass tempMatrix = tempFrameMatrices[frame.index];
            // Copies the parent matrix first, so that an unanimated frame still hands its children
            // the parent matrix.
            tempMatrix.SetValue(parentMatrix);

            if (BoneIsAnimated(frame.index))
            {
                tempMatrix.SetAs_Multiply(_transformations[frame.index], parentMatrix);
                frame.SetCombinedTransformationMatrix(tempMatrix);
            }
            else
                frame.SetCombinedTransformationMatrix(parentMatrix);



            // The frame's own matrix is already stored before siblings run, because their children
            // can overwrite parentMatrix.
            if (frame.Sibling >= 0)
                UpdateFrameMatrices(BoneFrames[frame.Sibling], parentMatrix, elapsedTimeInSeconds);

            if (frame.FirstChild >= 0)
            {
                // Resets the shared parent to this frame's result before visiting its children.
                parentMatrix.SetValue(tempMatrix);
                UpdateFrameMatrices(BoneFrames[frame.FirstChild], parentMatrix, elapsedTimeInSeconds);
            }
        }


        private void SetUpBoneMatrices()
        {
            for (int i = 0; i < BoneFrames.Length; i++)
            {
                Rendering.BotFrame frame = BoneFrames[i];

                if (frame != null)
                    if (frame.meshIndices != null && frame.meshIndices.Length > 0)
                    {
                        for (int j = 0; j < frame.boneCount; j++)
                        {
                            // Each bone matrix is its offset matrix combined with the current
                            // matrix of the frame it points to; AniParent is free to reuse here
                            // because the tree walk has finished.
                            AniParent.SetAs_Multiply(frame.offsetMatrices[j],
                                BoneFrames[frame.frameMatrixIndices[j]].CombinedTransformationMatrix);
                            frame.BoneMatrices[j].SetValue(AniParent);
                        }

                        frame.BoneMatricesUpdate(); // This is for a skinned model 
                    }
            }
        }

        public bool BoneSet; //first frame, doesn't matter if the bodies are visible or not.

        /// <summary>
        /// Copies another controller's layer stack into pooled sets and rebuilds bone matrices from
        /// the current frame matrices; the clone's frame matrices are pulled in on the next
        /// AnimationThread pass.
        /// </summary>
        internal void ImportAnimationState(LayeredController Clone)
        {
            this.Clone = Clone;

            LayeredAnimationSets.Clear();
            for(int i=0;i<Clone.LayeredAnimationSets.Count;i++)
            {
                if (Clone.LayeredAnimationSets[i] == null)
                    LayeredAnimationSets.Add(null);
                else
                {
                    AnimationSet Set = GetAnimationSet();
                    Set.Clone(Clone.LayeredAnimationSets[i]);
                    LayeredAnimationSets.Add(Set);
                }
            }

            SetUpBoneMatrices();
        }

        /// <summary>
        /// Reached only from AnimationThread.
        /// </summary>
        private void ImportAnimationStateThread()
        {
            for (int i = 0; i < BoneFrames.Length; i++)
                if (BoneFrames[i] != null && Clone.BoneFrames[i] != null)
                    BoneFrames[i].SetCombinedTransformationMatrix(Clone.BoneFrames[i].CombinedTransformationMatrix);

            Clone = null;
        }

        public void SetAnimationSpeedTweak(float SpeedTweak)
        {
            // Applies to the elapsed time of every layer from the next Animate on.
            GlobalSpeedTweak = SpeedTweak;
        }




        public static void ClearDisposed()
        {
            lock (ControllersLock)
            {
                // Unlike AnimationThread, this keeps override controllers and drops only disposed
                // ones, without updating any of them.
                Keepers.ClearAndNull(null);
                int i = 0;
                for (; i < Controllers.Count; i++)
                {
                    if (Controllers[i].Disposed == false)
                        Keepers.Add(Controllers[i]);
                }
                ExtendableArray<LayeredController> t;
                t = Controllers;
                Controllers = Keepers;
                Keepers = t;
                // After the swap, the old list is cleared and nulled so it holds no references to
                // disposed controllers.
                Keepers.ClearAndNull(null);
            }
        }
    }
}
