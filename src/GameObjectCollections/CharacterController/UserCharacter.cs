/*
 * Tracks a player character's state (active, invincible or dead) and its score, moving newly
 * earned points into BaseScore gradually rather than all at once. AddScore queues a pooled
 * ScoreInfo that waits one second. Animate then drains every queued entry by the number of whole
 * ticks that have elapsed and returns emptied entries to a static pool shared by all instances.
 * NewScores is swapped with a second buffer, and additions and the swap happen under NewScoresLock
 * so GetDrawableNewScores can copy a consistent snapshot for drawing. Drained points also feed
 * ExtraLifeCounter, and touching a power-up collection routes it through PowerUpCheck.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;
using GameObjectCollections.PowerUp;
using GameObjects;
using GameObjects.Entity;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Utilities;

namespace GameObjectCollections.CharacterController
{
    public class UserCharacter : GameCharacter
    {
        public Boolean ScoringEnabled = true;

        public enum UserStates
        {
            Active,
            Invincible,
            Dead,
        }
        public UserStates UserState;

        /// <summary>
        /// OnDead consults this; if it returns false, OnDead returns false.
        /// </summary>
        public delegate bool OnDeadCallbackDel();
        public OnDeadCallbackDel OnDeadCallback;

        /// <summary>
        /// One pending award: the points still to transfer, the delay before the transfer starts,
        /// and a world position that AddScore copies in.
        /// </summary>
        public class ScoreInfo
        {
            public int Score;
            public float PreCountdownTimer;
            public Vector3Class Position = Vector3Class.Create();
        }

        public int BaseScore;
        /// <summary>
        /// Animate overwrites this with 0.010 on every frame, so this value only holds until the
        /// first frame.
        /// </summary>
        float SecondsPerDollar = 1f/33f;
        
        /// <summary>
        /// Leftover time shorter than one tick, carried over to the next frame.
        /// </summary>
        float ScoreTimer;
        protected ExtendableArray<ScoreInfo> NewScores = new ExtendableArray<ScoreInfo>(500);
        private ExtendableArray<ScoreInfo> DrawableNewScores = new ExtendableArray<ScoreInfo>(500);
        /// <summary>
        /// Scratch buffer that collects surviving entries and is then swapped with NewScores, so
        /// nothing is allocated per frame.
        /// </summary>
        private ExtendableArray<ScoreInfo> Keepers = new ExtendableArray<ScoreInfo>(500);
        private readonly object NewScoresLock = new object();
        
        protected SoundWrapper ScoreSound;
        /// <summary>
        /// Static pool shared by every UserCharacter; the first constructor fills it with 500
        /// entries.
        /// </summary>
        static ExtendableArray<ScoreInfo> ScoresReserve;

        /// <summary>
        /// Counts only points already drained into BaseScore, and ExtraLifeCheck consumes it in
        /// steps of 5000.
        /// </summary>
        private int ExtraLifeCounter = 0;
        public int RageCount = 0;

        public int WeaponIndex = 0;

        public UserCharacter(GameInstance GameInstance) : base(GameInstance)
        {
            ScoreSound = new SoundWrapper(GameInstance, new EntityNameStruct("cash_register", null));


            if (ScoresReserve == null)
            {
                ScoresReserve = new ExtendableArray<ScoreInfo>(500);
                for (int i = 0; i < ScoresReserve.BaseArray.Length; i++)
                    ScoresReserve.Add(new ScoreInfo());
            }
        }
        public bool IsDead { get{ return (UserState == UserStates.Dead); }}
        protected bool OnDead()
        {
            UserState = UserStates.Dead;
            // With no callback registered, the death counts as accepted and this returns true.
            return (OnDeadCallback == null || OnDeadCallback());
        }
        public virtual void Revive()
        {
            UserState = UserStates.Active;
        }

        public override bool IsVisibleByCamera
        {
            get
            {
                return true;
            }
        }
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            // Fixes the tick at 10 ms; each tick moves one point from every draining entry into
            // BaseScore.
            SecondsPerDollar = 0.010f;

            Keepers.Clear();

            ScoreTimer += SecondsElapsed;

            // Counts the whole ticks in the accumulated time: with ScoreTimer at 0 and 0.035 s
            // elapsed, this gives 3 ticks and carries 0.005 s.
            int remainder = 0;
            while (ScoreTimer > SecondsPerDollar)
            {
                ScoreTimer -= SecondsPerDollar;
                remainder++;
            }
            // With no full tick, pending entries are left untouched, and that includes their
            // pre-countdown timers.
            if (remainder == 0)
                return;

            for (int i = 0; i < NewScores.Count; i++)
            {
                // Each entry drains on its own by up to one point per tick, so several queued
                // scores count down in parallel; Min stops Score from going negative.
                int decrement = Math.Min(remainder, NewScores[i].Score);

                // Nothing transfers during the delay set by AddScore, and this timer only advances
                // on frames that produced at least one tick.
                if (NewScores[i].PreCountdownTimer > 0f)
                {
                    NewScores[i].PreCountdownTimer -= SecondsElapsed;
                    decrement = 0;
                }

                BaseScore += decrement;
                ExtraLifeCounter += decrement;
                NewScores[i].Score -= decrement;

                // Entries that reach zero go back to the pool, and the rest are kept for the next
                // frame.
                if (NewScores[i].Score > 0)
                    Keepers.Add(NewScores[i]);
                else
                    RecycleScore(NewScores[i]);
            }

            // Keepers becomes the live list, and the old list becomes next frame's scratch buffer,
            // which is cleared at the top of Animate.
            ExtendableArray<ScoreInfo> Temp = this.NewScores;
            lock (NewScoresLock)
                NewScores = Keepers;
            Keepers = Temp;
        }
        /// <summary>
        /// Returns a reused list whose contents are replaced on the next call, so callers should
        /// not hold it across frames.
        /// </summary>
        public ExtendableArray<ScoreInfo> GetDrawableNewScores()
        {
            DrawableNewScores.Clear();
            lock (NewScoresLock)
                DrawableNewScores.AddRange(NewScores);
            return DrawableNewScores;
        }

        public void AddScore(int Score, Vector3Class Position)
        {
            // Zero or negative awards are ignored and play no sound.
            if (Score <= 0)
                return;

            ScoreSound.Play(false);

            ScoreInfo Info = GetScore();
            Info.Score = Score;
            Info.Position.SetValue(Position);
            // Delay in seconds before this award starts draining into BaseScore.
            Info.PreCountdownTimer = 1f;
            lock (NewScoresLock)
                NewScores.Add(Info);
        }
        private static ScoreInfo GetScore()
        {
            // When the pool is empty a new object is allocated; once recycled, it makes the pool
            // larger than 500.
            if (ScoresReserve.Count == 0)
                return new ScoreInfo();
            return ScoresReserve.RemoveFromTail();
        }
        private static void RecycleScore(ScoreInfo Score)
        {
            ScoresReserve.Add(Score);
        }

        /// <summary>
        /// Returns every pending entry to the pool and zeroes both the score and the extra-life
        /// progress.
        /// </summary>
        public void ResetScore()
        {
            for (int i = 0; i < NewScores.Count; i++)
                RecycleScore(NewScores[i]);

            lock (NewScoresLock)
                NewScores.Clear();
            BaseScore = 0;
            ExtraLifeCounter = 0;
        }
        public bool ExtraLifeCheck()
        {
            // Subtracting instead of zeroing keeps the surplus: from 10200 one call returns true
            // and leaves 5200, the next returns true and leaves 200, so each call grants at most
            // one life.
            int LifeCheckInterval = 5000;
            if (ExtraLifeCounter >= LifeCheckInterval)
            {
                ExtraLifeCounter -= LifeCheckInterval;
                return true;
            }
            return false;
        }

        public virtual void BeginRage()
        { }
        public virtual void EnemyKilled(GameObject Weapon, Vector3Class EnemyScorePosition)
        { }


        /// <summary>
        /// By default the power-up is used with no further check.
        /// </summary>
        protected virtual void PowerUpCheck(PhysicsBody HitNode, GamePowerUp PowerUp)
        {
            PowerUp.Use();
        }

        public override void OnCollisionBegin(PhysicsBody HitNode, GameObject GameObject, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitNode, GameObject, Info);

            // The ItemType test runs first, so the cast to BaseCollection only happens on
            // collections, and only power-up collections reach PowerUpCheck.
            if (GameObject.TopLevelParent.ItemType == GameItemTypes.Collection && ((BaseCollection)GameObject.TopLevelParent).CollectionType == CollectionTypes.PowerUp)
                PowerUpCheck(HitNode, (GamePowerUp)GameObject.TopLevelParent);
        }

        public virtual void SetRenderWorld()
        {
            CharacterNode.SetRenderWorld();
        }
    }
}
