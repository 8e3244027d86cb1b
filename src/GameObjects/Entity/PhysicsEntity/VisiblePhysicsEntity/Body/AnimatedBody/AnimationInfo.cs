/*
 * Bundles an animation name with start and end offsets and a speed factor, and hands these stored
 * values to a GameAnimatedBody's background or foreground loading methods along with the caller's
 * merge times, kill flag and optional timed callbacks. The shorter LoadAsForeground overloads fill
 * in KillFG as true or the callbacks as null before reaching one of the two that call the body.
 * The same four values are written and read back in a fixed order, and equality compares all four.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody
{
    public class AnimationInfo
    {
        private const bool DefaultKillFG = true;
        public EntityNameStruct Animation;

        public float StartOffset;
        public float EndOffset;

        public float SpeedTweak;

        public AnimationInfo()
        {
        }
        /// <summary>
        /// Builds a new instance on each read, with an empty name, offsets of 0 and a SpeedTweak of
        /// 1.
        /// </summary>
        public static AnimationInfo Empty
        {
            get 
            {
                AnimationInfo anim = new AnimationInfo();

                anim.Animation = new EntityNameStruct();
                anim.SpeedTweak = 1;

                return anim;
            }
        }
        public AnimationInfo(EntityNameStruct Animation, float StartOffset, float EndOffset, float SpeedTweak)
        {
            this.Animation = Animation;
            this.StartOffset = StartOffset;
            this.EndOffset = EndOffset;
            this.SpeedTweak = SpeedTweak;
        }

        public void LoadAsBackground(GameAnimatedBody GameAnimatedBody, float MergeTime, bool KillFG)
        {
            GameAnimatedBody.LoadBackgroundAnimation(Animation, MergeTime, KillFG,
                StartOffset, EndOffset, this.SpeedTweak);
        }
        public void LoadAsBackground(GameAnimatedBody GameAnimatedBody, float MergeTime, bool KillFG,
            Controller.ForegroundAnimationTimeDelegateF TimeEvent, float EventTime)
        {
            GameAnimatedBody.LoadBackgroundAnimation(Animation, MergeTime, KillFG,
                StartOffset, EndOffset, this.SpeedTweak, TimeEvent, EventTime);
        }
        public void LoadAsBackground(GameAnimatedBody GameAnimatedBody, float MergeTime, bool KillFG,
            List<Controller.ForegroundAnimationTimeDelegateF> TimeEvents, List<float> EventTimes)
        {
            GameAnimatedBody.LoadBackgroundAnimation(Animation, MergeTime, KillFG,
                StartOffset, EndOffset, this.SpeedTweak, TimeEvents, EventTimes);
        }

        public void LoadAsForeground(GameAnimatedBody GameAnimatedBody,
            float MergeToTime, float MergeFromTime)
        {
            LoadAsForeground(GameAnimatedBody, MergeToTime, MergeFromTime, true);
        }
        public void LoadAsForeground(GameAnimatedBody GameAnimatedBody,
            float MergeToTime, float MergeFromTime, bool KillFG)
        {
            // Two nulls cannot bind to the float EventTime, so this call resolves to the List
            // overload with both lists null.
            LoadAsForeground(GameAnimatedBody, MergeToTime, MergeFromTime, 
                null, null, KillFG);
        }

        public void LoadAsForeground(GameAnimatedBody GameAnimatedBody,
            float MergeToTime, float MergeFromTime,
            Controller.ForegroundAnimationTimeDelegateF TimeEvent, float EventTime)
        {
            LoadAsForeground(GameAnimatedBody, MergeToTime, MergeFromTime, TimeEvent, EventTime, true);
        }
        public void LoadAsForeground(GameAnimatedBody GameAnimatedBody,
            float MergeToTime, float MergeFromTime,
            Controller.ForegroundAnimationTimeDelegateF TimeEvent, float EventTime, bool KillFG)
        {
            GameAnimatedBody.LoadForegroundAnimation(Animation, MergeToTime, MergeFromTime,
                TimeEvent, EventTime, StartOffset, EndOffset, SpeedTweak, KillFG);
        }
        public void LoadAsForeground(GameAnimatedBody GameAnimatedBody,
            float MergeToTime, float MergeFromTime,
            List<Controller.ForegroundAnimationTimeDelegateF> TimeEvents, List<float> EventTimes)
        {
            LoadAsForeground(GameAnimatedBody, MergeToTime, MergeFromTime, TimeEvents, EventTimes, true);
        }
        public void LoadAsForeground(GameAnimatedBody GameAnimatedBody,
            float MergeToTime, float MergeFromTime,
            List<Controller.ForegroundAnimationTimeDelegateF> TimeEvents, List<float> EventTimes, bool KillFG)
        {
            GameAnimatedBody.LoadForegroundAnimation(Animation, MergeToTime, MergeFromTime,
                TimeEvents, EventTimes, StartOffset, EndOffset, SpeedTweak, KillFG);
        }

        /// <summary>
        /// Order must match the BinaryReader constructor: name, StartOffset, EndOffset, SpeedTweak.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            Animation.Write(bwriter);
            bwriter.Write(StartOffset);
            bwriter.Write(EndOffset);
            bwriter.Write(SpeedTweak);
        }
        public AnimationInfo(BinaryReader breader)
        {
            Animation = new EntityNameStruct(breader);
            StartOffset = breader.ReadSingle();
            EndOffset = breader.ReadSingle();
            SpeedTweak = breader.ReadSingle();
        }
        
        /// <summary>
        /// Valid when the animation name is non-empty; the name check ignores the GameInstance
        /// passed to it.
        /// </summary>
        public bool IsValid(GameInstance GameInstance)
        {
            return Animation.IsValid(GameInstance, GameItemTypes.Animation);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // The name comparison uses EntityNameStruct equality, which looks at Name only, so two
            // infos differing only in SubPath count as equal.
            return (
                obj is AnimationInfo &&
                (((AnimationInfo)obj).Animation == Animation) &&
                (((AnimationInfo)obj).EndOffset == EndOffset) &&
                (((AnimationInfo)obj).SpeedTweak == SpeedTweak) &&
                (((AnimationInfo)obj).StartOffset == StartOffset));
        }
        public static bool operator ==(AnimationInfo value1, AnimationInfo value2)
        {
            // A null left side is equal only to null; a null right side with a non-null left fails
            // the is test in Equals and gives false.
            return ReferenceEquals(value1, null) ? ReferenceEquals(value2, null) : value1.Equals(value2);
        }
        public static bool operator !=(AnimationInfo value1, AnimationInfo value2)
        {
            return !(value1 == value2);
        }
    }
}
