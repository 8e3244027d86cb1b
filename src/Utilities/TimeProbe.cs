/*
 * Named stopwatch probes that average elapsed time over batches of calls. Each name owns one slot
 * in seven parallel lists, which start appends to together so that a single index addresses all of
 * them. start records a start time. end adds the elapsed time to a running sum until checkcount
 * samples are collected, then publishes the average and resets the batch. The getters look names
 * up by their index in Names.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    public static class TimeProbe
    {
        /// <summary>
        /// The batch size used by the end overload that takes no checkcount.
        /// </summary>
        public static int total_frames = 100;
        static List<string> Names = new List<string>();
        static List<float> lastTime = new List<float>();
        static List<int> frames = new List<int>();
        static List<float> secs = new List<float>();
        static List<float> ave = new List<float>();
        static List<float> mins = new List<float>();
        static List<float> maxs = new List<float>();


        /// <summary>
        /// Built only from the minute, second and millisecond, so the value wraps back to 0 every
        /// hour. end skips a sample whose end time is earlier than its start time, which is what
        /// happens across that wrap.
        /// </summary>
        public static float GetTimeInSeconds()
        {
            DateTime now = DateTime.Now;
            float TimeInSeconds = ((float)now.Minute) * 60 + now.Second + ((float)now.Millisecond) / 1000f;

            return TimeInSeconds;
        }

        static int GetIndex(string Name)
        {
            for (int i = 0; i < Names.Count; i++)
            {
                if (Names[i] == Name)
                    return i;
            }
            return -1;
        }

        static bool SWStarted = false;
        public static void start(string name)
        {
            start(name, GetTimeInSeconds());
        }

        public static void start(string name, float TimeInSeconds)
        {
            int ind = GetIndex(name);

            if (ind < 0)
            {
                // Searches again under the lock, so two threads starting the same new name add
                // only one slot. mins starts at MaxValue and maxs at MinValue so that the first
                // sample replaces both.
                lock (Names)
                {
                    ind = GetIndex(name);
                    if (ind < 0)
                    {
                        Names.Add(name);
                        ind = Names.Count - 1;

                        lastTime.Add(0);
                        frames.Add(0);
                        secs.Add(0);
                        ave.Add(0);
                        mins.Add(float.MaxValue);
                        maxs.Add(float.MinValue);
                    }
                }
            }


            // Calling start again before end just overwrites the start time.
            lastTime[ind] = TimeInSeconds;
        }

        /// <summary>
        /// This overload never prints.
        /// </summary>
        public static void end(string name, int checkcount)
        {
            end(name, false, checkcount, GetTimeInSeconds());
        }
        public static void end(string name, bool print, float TimeInSeconds)
        {
            end(name, print, total_frames, TimeInSeconds);
        }
        public static void end(string name, bool print, int checkcount, float TimeInSeconds)
        {
            int ind = GetIndex(name);
            if (ind < 0)
                return;
            if (TimeInSeconds < lastTime[ind])
                return;
            
            mins[ind] = Math.Min(mins[ind], TimeInSeconds - lastTime[ind]);
            maxs[ind] = Math.Max(maxs[ind], TimeInSeconds - lastTime[ind]);

            // With a checkcount of 100, the first 100 calls add to the sum. The 101st computes the
            // average and resets the batch, and its own sample only affects the min and max. With
            // a checkcount of 0, the first call divides 0 by 0, giving NaN.
            if (frames[ind] >= checkcount)
            {
                ave[ind] = secs[ind] / (float)frames[ind];
                // FPS is the reciprocal of the average in seconds. For example, an average of 0.02
                // s gives 50.
                float FPS = 1f / ave[ind];
                if (print)
                {
                    Console.WriteLine(string.Format("Probe {0} Average Time : {1} (FPS : {2})", name, ave[ind], FPS));
                }
                secs[ind] = 0;
                frames[ind] = 0;
            }
            else
            {
                secs[ind] += TimeInSeconds - lastTime[ind];
                frames[ind]++;
            }
        }

        /// <summary>
        /// Returns -1 for an unknown name, and 0 until the name's first batch is complete.
        /// </summary>
        public static float AverageTime(string name)
        {
            int ind = GetIndex(name);
            if (ind < 0)
                return -1;
            return ave[ind];
        }
        /// <summary>
        /// The running sum of the current, unfinished batch, not its average.
        /// </summary>
        public static float Seconds(string name)
        {
            int ind = GetIndex(name);
            if (ind < 0)
                return -1;
            return secs[ind];
        }

        public static Dictionary<string, float> GetSeconds()
        {
            Dictionary<string, float> Res = new Dictionary<string, float>();

            for (int i = 0; i < Names.Count; i++)
            {
                Res[Names[i]] = secs[i];
            }
            return Res;
        }

        public static Dictionary<string, float> GetAverages()
        {
            Dictionary<string, float> Res = new Dictionary<string, float>();

            for (int i = 0; i < Names.Count; i++)
            {
                Res[Names[i]] = ave[i];
            }
            return Res;
        }


        /// <summary>
        /// Keeps every name and its slot, and resets only the values to their starting state.
        /// </summary>
        public static void ClearAll()
        {

            for (int i = 0; i < Names.Count; i++)
            {
                lastTime[i] = 0;
                frames[i] = 0;
                secs[i] = 0;
                ave[i] = 0;
                mins[i] = float.MaxValue;
                maxs[i] = float.MinValue;
            }
        }

        public static Dictionary<string, float> LazyAves
        {
            get
            {
                Dictionary<string, float> aves = new Dictionary<string, float>();
                // The loop is bounded by the shorter of ave and Names.
                for (int i = 0; i < Math.Min(ave.Count, Names.Count); i++)
                {
                    aves[Names[i]] = ave[i];
                }
                return aves;
            }
        }
    }
}
