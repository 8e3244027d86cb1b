/*
 * Tracks playback of one NeoAnimation as a timer that blends in, runs, then blends out, with
 * merge_value giving the current blend weight. SetInfo resets state through Init and binds the
 * animation and its time range. Each TimeStep then acts on RunMode: MergeIn ramps merge_value up,
 * Run advances elapsed_time and either wraps or starts MergeOut, and MergeOut or TimeOut ends in
 * Done. ani_time maps elapsed time onto the animation's own timeline, forwards or backwards. Timed
 * callbacks live in two parallel arrays, and SortEvents orders them by time.
 */
using System;
using System.Collections.Generic;
using EvteLor;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller
{
    class AnimationSet
    {
        /// <summary>
        /// Starting capacity for each of the four event arrays.
        /// </summary>
        const int InitialEventCount = 3;
        
        /// <summary>
        /// event_time[i] is the time for callback time_event[i], so the two arrays must keep the
        /// same length and order. A negative time counts back from EndTime once SortEvents runs.
        /// </summary>
        public Utilities.ExtendableArray<float> event_time = new Utilities.ExtendableArray<float>(InitialEventCount);
        public Utilities.ExtendableArray<ForegroundAnimationTimeDelegateF> time_event =
            new Utilities.ExtendableArray<ForegroundAnimationTimeDelegateF>(InitialEventCount);
        
        public bool looping;
        public AnimationDirections direction;
        public NeoAnimation animation;
        /// <summary>
        /// elapsed_time runs from 0 to EndTime - StartTime whatever the direction.
        /// last_elapsed_time holds its value from before the latest Run step.
        /// </summary>
        private float elapsed_time = 0;
        private float last_elapsed_time = 0;
                     
        public float StartTime;
        public float EndTime;
        
        /// <summary>
        /// Scales only the Run step; the merge timers advance by unscaled seconds.
        /// </summary>
        public float SpeedTweak = 1;

        /// <summary>
        /// Seconds spent so far in MergeIn, MergeOut or TimeOut; MergeOut and TimeOut reset it to
        /// 0.
        /// </summary>
        private float merge_timer = 0;
        public float merge_in_time = 0;
        public float merge_out_time = 0;
        public float merge_value = 0;
        
        /// <summary>
        /// Scratch buffers for SortEvents, swapped with the live arrays so that sorting does not
        /// allocate.
        /// </summary>
        private Utilities.ExtendableArray<ForegroundAnimationTimeDelegateF> new_time_event = new Utilities.ExtendableArray<ForegroundAnimationTimeDelegateF>(InitialEventCount);
        private Utilities.ExtendableArray<float> new_event_time = new Utilities.ExtendableArray<float>(InitialEventCount);

        enum RunModes
        {
            Run,
            MergeIn,
            MergeOut,
            TimeOut,
            Done
        }
        /// <summary>
        /// A new set starts in MergeIn, so its first steps blend it in.
        /// </summary>
        private RunModes RunMode = RunModes.MergeIn;

        /// <summary>
        /// Init does not reset animation, looping, StartTime or EndTime; both SetInfo overloads set
        /// those afterwards.
        /// </summary>
        void Init()
        {
            RunMode = RunModes.MergeIn;
            direction = AnimationDirections.forward;
            elapsed_time = 0;
            last_elapsed_time = 0;
            time_event.Clear();
            event_time.Clear();
            SpeedTweak = 1;
            merge_timer = 0;
            merge_in_time = 0;
            merge_out_time = 0;
            merge_value = 0;
        }

        /// <summary>
        /// Init zeroes merge_in_time and merge_out_time, so any blend times must be set after this
        /// call. With both left at 0, the first positive step jumps straight to full weight and
        /// Run.
        /// </summary>
        public void SetInfo(NeoAnimation animation, bool looping)
        {
            Init();
            this.animation = animation;
            StartTime = 0;
            EndTime = animation.Duration;
            elapsed_time = 0;
            last_elapsed_time = 0;
            this.looping = looping;
        }

        /// <summary>
        /// Same as the other overload, but the animation is looked up in the collection by name.
        /// </summary>
        public void SetInfo(AnimationCollection collection, EntityNameStruct aniname, bool looping)
        {
            Init();
            animation = collection.GetAnimation(aniname);
            StartTime = 0;
            EndTime = animation.Duration;
            elapsed_time = 0;
            last_elapsed_time = 0;
            this.looping = looping;
        }

        public bool Done {
            get { return RunMode == RunModes.Done; }
        }

        /// <summary>
        /// Resetting merge_timer makes the fade-out count from this moment, so merge_value falls
        /// from 1 toward 0.
        /// </summary>
        public void MergeOut()
        {
            RunMode = RunModes.MergeOut;
            merge_timer = 0;
        }

        /// <summary>
        /// Clears an animation, usually for a short time, just used to kill animations,
        /// and keep them from hoarding memory
        /// </summary>
        public void TimeOut()
        {
            // Unlike MergeOut, TimeStep leaves merge_value unchanged in this mode until the wait
            // ends.
            RunMode = RunModes.TimeOut;
            merge_timer = 0;
        }

        /// <summary>
        /// Example: with StartTime 1, EndTime 3 and elapsed 0.5, forward gives 1.5 and backward
        /// gives 2.5, counting down from EndTime.
        /// </summary>
        public float ani_time {
            get {
                switch (direction) {
                    case AnimationDirections.forward:
                        return elapsed_time + StartTime;
                    case AnimationDirections.backward:
                        return EndTime - elapsed_time;
                    default:
                        throw new Exception("Logic Error");
                }
            }
        }

        public float last_ani_time {
            get {
                switch (direction) {
                    case AnimationDirections.forward:
                        return last_elapsed_time + StartTime;
                    case AnimationDirections.backward:
                        return EndTime - last_elapsed_time;
                    default:
                        throw new Exception("Logic Error");
                }
            }
        }

        /// <summary>
        /// Advances the state machine by one frame; at most one state change happens per call.
        /// </summary>
        public void TimeStep(float SecondsElapsed)
        {
            switch (RunMode) {
                    #region run
                case RunModes.Run:
                    // With a zero-length range, time does not move: a non-looping set starts
                    // fading out at once, and a looping one stays in Run.
                    if (EndTime != StartTime) {
                        last_elapsed_time = elapsed_time;

                        elapsed_time += SpeedTweak * SecondsElapsed;

                        float dur = (EndTime - StartTime);
                        if (elapsed_time > dur)    // For Animation
                        {
                            if (looping) {
                                // The loop subtracts whole durations so that a long step wraps
                                // correctly; with dur 2 and elapsed 4.5 the result is 0.5. An
                                // elapsed time exactly equal to dur is kept.
                                while (elapsed_time > dur) {
                                    elapsed_time -= dur;
                                }
                            } else {
                                // Clamping holds ani_time on the last frame while the set fades
                                // out.
                                elapsed_time = dur;
                                MergeOut();
                            }
                        }
                    }else
                    {
                        if(!looping){
                            MergeOut();                            
                        }
                    }
                    break;
                    #endregion

                    #region MergeIn
                case RunModes.MergeIn:

                    merge_timer += SecondsElapsed;
                    // A near-zero blend time avoids dividing by zero and gives full weight at
                    // once.
                    if (merge_in_time < .000001f) {
                        merge_value = 1;
                    } else {
                        merge_value = merge_timer / merge_in_time;
                    }
                    // The test is strict. With merge_in_time 0.5 and steps of 0.2, merge_value
                    // goes 0.4, 0.8, and then on the third step (0.6 > 0.5) the set enters Run
                    // with weight 1.
                    if (merge_timer > merge_in_time) {
                        RunMode = RunModes.Run;
                        merge_value = 1;
                    }
                    break;
                    #endregion

                    #region MergeOut
                case RunModes.MergeOut:

                    merge_timer += SecondsElapsed;
                    // With a near-zero fade time the weight stays 1 until the step that passes
                    // merge_out_time, then drops to 0.
                    if (merge_out_time < .000001f) {
                        merge_value = 1;
                    } else {
                        // Example: with merge_out_time 0.5 and merge_timer 0.2, the weight is 0.6.
                        merge_value = 1 - merge_timer / merge_out_time;
                    }
                    if (merge_timer > merge_out_time) {
                        RunMode = RunModes.Done;
                        merge_value = 0;
                    }
                    break;
                    #endregion

                case RunModes.TimeOut:

                    // Waits merge_out_time seconds without touching merge_value.
                    merge_timer += SecondsElapsed;

                    if (merge_timer > merge_out_time) {
                        RunMode = RunModes.Done;
                        merge_value = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Insertion sort into the scratch arrays, carrying each callback beside its time. A new
        /// event goes before any existing event with an equal time, so equal times end up in
        /// reverse of their insertion order.
        /// </summary>
        public void SortEvents()
        {
            // Returns before the conversion of negative times below.
            if(time_event.Count <= 1)return;
            new_event_time.Clear();
            new_time_event.Clear();
            for (int i = 0; i < time_event.Count; i++)
            {                
                ForegroundAnimationTimeDelegateF t = time_event[i];

                // Writes the converted time back into event_time; with EndTime 2, -0.5 becomes
                // 1.5.
                if (event_time[i] < 0)
                    event_time[i] = EndTime + event_time[i];

                float a = event_time[i];
                int j;
                for(j = 0; (j < new_time_event.Count) && (a > new_event_time[j]); j++){
                    
                }
                new_event_time.Insert(j, a);
                new_time_event.Insert(j,t);
            }


            // Swapping the arrays makes the old ones the next scratch buffers.
            Utilities.ExtendableArray<ForegroundAnimationTimeDelegateF> temp_time_event = time_event;
            Utilities.ExtendableArray<float> temp_event_time = event_time;
            time_event = new_time_event;
            event_time = new_event_time;
            new_time_event = temp_time_event;
            new_event_time = temp_event_time;
        }

        /// <summary>
        /// Copies the playback state and both event lists into this set's own arrays. The scratch
        /// buffers are reallocated, so neither set shares them with the other.
        /// </summary>
        public void Clone(AnimationSet CloneSet)
        {
            animation = CloneSet.animation;
            direction = CloneSet.direction;
            elapsed_time = CloneSet.elapsed_time;
            last_elapsed_time = CloneSet.last_elapsed_time;
            EndTime = CloneSet.EndTime;
            looping = CloneSet.looping;
            merge_in_time = CloneSet.merge_in_time;
            merge_out_time = CloneSet.merge_out_time;
            merge_timer = CloneSet.merge_timer;
            merge_value = CloneSet.merge_value;
            new_event_time = new Utilities.ExtendableArray<float>(InitialEventCount);
            new_time_event = new Utilities.ExtendableArray<ForegroundAnimationTimeDelegateF>(InitialEventCount);
            RunMode = CloneSet.RunMode;
            StartTime = CloneSet.StartTime;
            SpeedTweak = CloneSet.SpeedTweak;
            time_event.Clear();
            time_event.AddRange(CloneSet.time_event);
            event_time.Clear();
            event_time.AddRange(CloneSet.event_time);
        }
    }   
}
