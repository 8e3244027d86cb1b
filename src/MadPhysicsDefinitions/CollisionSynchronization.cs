/*
 * Physics-side calls and the game's Refresh all lock this one object, so they may run on different
 * threads. CurrentPair carries a pair from CollisionBegin to the OnCollision calls that follow it.
 * Contacts are copied into the pair's PendingInfo and move to Info only on Refresh, which first
 * returns the pair's older contacts to a pool. Refresh hands back one reused array, so the array
 * and each pair's Info list stay valid only until the next Refresh.
 */
using System.Collections.Generic;
using MadPhysicsDefinitions.Bodies;
using Utilities;

namespace MadPhysicsDefinitions
{
    /// <summary>
    /// Gathers the collisions that the physics steps report (CollisionBegin, OnCollision, CollisionEnd for each
    /// touching pair in each step) and hands them to the game thread on Refresh: a pair is Begin the first time
    /// it is seen, Active while it keeps being reported, and End at the first refresh where it was not.
    /// </summary>
    public class CollisionSynchronization
    {
        #region Attributes

        /// <summary>
        /// Every pair not yet ended; a pair is dropped in the Refresh that reports its End.
        /// </summary>
        private ExtendableArray<SynchronizedCollisionInfo> Pairs = new ExtendableArray<SynchronizedCollisionInfo>(20);
        private ExtendableArray<SynchronizedCollisionInfo> RefreshedPairs = new ExtendableArray<SynchronizedCollisionInfo>(20);
        /// <summary>
        /// Pool of contact objects taken back from Info lists on Refresh and reused by OnCollision
        /// before any new one is allocated.
        /// </summary>
        private ExtendableArray<CollisionInfoClass> RecycledInfo = new ExtendableArray<CollisionInfoClass>(50);
        /// <summary>
        /// Set by CollisionBegin and cleared by CollisionEnd, so OnCollision can skip the search
        /// for its pair.
        /// </summary>
        private SynchronizedCollisionInfo CurrentPair;

        #endregion

        #region Physics Side

        public void CollisionBegin(PhysicsBody Body1, PhysicsBody Body2)
        {
            lock (this)
            {
                // IsPair ignores order, so a report for (B, A) finds a pair stored as (A, B).
                CurrentPair = FindPair(Body1, Body2);
                if (CurrentPair == null)
                {
                    CurrentPair = new SynchronizedCollisionInfo();
                    CurrentPair.Body1 = Body1;
                    CurrentPair.Body2 = Body2;
                    Pairs.Add(CurrentPair);
                }
                CurrentPair.Touched = true;
            }
        }

        public void OnCollision(PhysicsBody Body1, PhysicsBody Body2, CollisionInfoClass Info)
        {
            lock (this)
            {
                SynchronizedCollisionInfo Pair = CurrentPair;
                // A contact for a pair that is not current starts it as CollisionBegin would; C#
                // locks are re-entrant, so the nested call inside this lock is allowed.
                if (Pair == null || !Pair.IsPair(Body1, Body2))
                {
                    CollisionBegin(Body1, Body2);
                    Pair = CurrentPair;
                }
                CollisionInfoClass Copy = RecycledInfo.Count > 0 ? RecycledInfo.RemoveFromTail() : new CollisionInfoClass();
                Copy.SetValue(Info);
                // Contacts are kept as seen from the stored Body1: for a pair stored as (A, B), a
                // report for (B, A) with normal (0, 1, 0) is kept as (0, -1, 0).
                if (Pair.Body1 != Body1)
                    Copy.SwapBodies();
                Pair.PendingInfo.Add(Copy);
            }
        }

        public void CollisionEnd(PhysicsBody Body1, PhysicsBody Body2)
        {
            lock (this)
            {
                // The pair itself stays in Pairs; only a Refresh that finds it untouched ends it.
                CurrentPair = null;
            }
        }

        private SynchronizedCollisionInfo FindPair(PhysicsBody Body1, PhysicsBody Body2)
        {
            for (int i = 0; i < Pairs.Count; i++)
                if (Pairs[i].IsPair(Body1, Body2))
                    return Pairs[i];
            return null;
        }

        #endregion

        #region Game Side

        /// <summary>
        /// Returns every pair whose state the game must hear of since the last refresh.
        /// </summary>
        public ExtendableArray<SynchronizedCollisionInfo> Refresh()
        {
            lock (this)
            {
                RefreshedPairs.Clear();
                for (int i = 0; i < Pairs.Count; i++)
                {
                    SynchronizedCollisionInfo Pair = Pairs[i];
                    // The older contacts go back to the pool before this refresh's contacts
                    // replace them.
                    for (int j = 0; j < Pair.Info.Count; j++)
                        RecycledInfo.Add(Pair.Info[j]);
                    Pair.Info.Clear();
                    Pair.Info.AddRange(Pair.PendingInfo);
                    Pair.PendingInfo.Clear();
                    if (Pair.Touched)
                    {
                        // A pair touched before two refreshes gets Begin, then Active; if it is
                        // not touched before the third, it gets End.
                        Pair.State = Pair.Reported ? SynchronizedCollisionStates.Active : SynchronizedCollisionStates.Begin;
                        Pair.Reported = true;
                        Pair.Touched = false;
                    }
                    else
                    {
                        Pair.State = SynchronizedCollisionStates.End;
                        // The loop index steps back so that slot i is looked at again after the
                        // removal.
                        Pairs.RemoveAt(i);
                        i--;
                    }
                    // Ended pairs are still returned once, with End and their last contacts.
                    RefreshedPairs.Add(Pair);
                }
                return RefreshedPairs;
            }
        }

        #endregion
    }
}
