/*
 * Holds a fixed table of survival waves and picks the current one from a raw index that callers
 * may set outside the table's range.
 */
using System;

namespace GameObjectCollections
{
    public static class SurvivalWaves
    {
        public static int RawCurrentWaveIndex = 0;
        /// <summary>
        /// Clamped into the table, so raw 10 gives 5 and raw -2 gives 0; every index past the end
        /// reuses the last wave.
        /// </summary>
        public static int CurrentWaveIndex { get { return Math.Max(0, Math.Min(Waves.Length - 1, RawCurrentWaveIndex)); } }

        public static WaveInfo[] Waves = new WaveInfo[]
        {
            //enemies, turret max burst, turret min fire rate
            new WaveInfo(1, 0, 3.0f),

            new WaveInfo(0, 1, 1.0f),
            new WaveInfo(1, 1, 3.0f),
            new WaveInfo(2, 1, 1.0f),
            new WaveInfo(3, 2, 0.5f),
            new WaveInfo(100, 100, 0.1f),
        };

        public static WaveInfo CurrentWave { get { return Waves[CurrentWaveIndex]; } }
    }

    /// <summary>
    /// Limits for one wave: maximum enemies alive at once, maximum turret burst and minimum turret
    /// fire rate.
    /// </summary>
    public class WaveInfo
    {
        public int Enemy_MaxSimultaneousCount;
        public int Turret_MaxBurstCount;
        public float Turret_MinFireRate;

        public WaveInfo(int Enemy_MaxSimultaneousCount, int Turret_MaxBurstCount, float Turret_MinFireRate)
        {
            this.Enemy_MaxSimultaneousCount = Enemy_MaxSimultaneousCount;
            this.Turret_MaxBurstCount = Turret_MaxBurstCount;
            this.Turret_MinFireRate = Turret_MinFireRate;
        }
    }
}
