/*
 * Loads animations and keeps them in two arrays filled in step, so names[i] is the name of
 * stack[i]. AddAnimation always loads and appends, without checking for an existing entry, and
 * GetAnimation returns the first match by a linear search. Clear disposes every loaded animation
 * and empties both arrays.
 */
using Base3DWrappers;

using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure
{
    // ActiveAnimationArray
    class ActiveAnimationArray
    {
        public ExtendableArray<EntityNameStruct> names;
        private ExtendableArray<NeoAnimation> stack;

        public ActiveAnimationArray()
        {
            stack = new ExtendableArray<NeoAnimation>(100);
            names = new ExtendableArray<EntityNameStruct>(100);
        }
        public NeoAnimation AddAnimation(GameInstance GameInstance, EntityNameStruct aniname)
        {
            NeoAnimation ani = SubGetAnimation(GameInstance, aniname);
            stack.Add(ani);
            // Store a copy so the list does not hold the caller's reference.
            // Also lowercases strings
            names.Add(new EntityNameStruct(aniname.Name, aniname.SubPath));
            return ani;
        }
        /// <summary>
        /// Spins until the global load lock clears, sleeping between checks only when a positive
        /// sleep duration is set, then loads the animation's file through the content loader and
        /// closes the reader.
        /// </summary>
        private NeoAnimation SubGetAnimation(GameInstance GameInstance, EntityNameStruct aniname)
        {
            // This must wait for the device to be loaded without blocking everything.
            while (GlobalTempValues.GlobalLoadLock == true)
            {
                if (GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                    System.Threading.Thread.Sleep(GlobalTempValues.GlobalLoadLockSleepDuration);
            }

            Utilities.TimeProbe.start("AniLoad", Utilities.TimeProbe.GetTimeInSeconds());

            string aniPath = GameFileUtilities.GetItemFileName(aniname, GameItemTypes.Animation,
                GameInstance);

            System.IO.BinaryReader read = GameInstance.BinaryContentLoader.LoadContent(aniPath);

            NeoAnimation TheNeoAnimation = new NeoAnimation(read, true);

            read.Close();

            Utilities.TimeProbe.end("AniLoad", false, int.MaxValue,
                Utilities.TimeProbe.GetTimeInSeconds());

            return TheNeoAnimation;
        }
        public NeoAnimation GetAnimation(EntityNameStruct aniname)
        {
            for (int a = 0; a < this.stack.Count; a++)
            {
                // Uses EntityNameStruct equality, which compares Name only, so SubPath does not
                // affect the match.
                if (names[a] == aniname)
                {
                    return stack[a];
                }
            }
        
            return null;
        }
        public void Clear()
        {
            for (int a = 0; a < this.stack.Count; a++)
            {
                // Animations returned earlier by AddAnimation or GetAnimation are disposed here
                // too.
                stack[a].Dispose();
            }
            this.stack.ClearAndNull(null);
            this.names.ClearAndNull(null);
        }
    }
}
