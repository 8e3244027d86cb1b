/*
 * Provides the shared base for enemy characters: it picks the nearest enabled player from the
 * Opponents array, ties camera visibility to being alive or leaving remains, and leaves death,
 * revival, reset, enabling and remains to subclasses. The Opponent getter and the visibility
 * checks read only these abstract members and the character node position, so subclasses steer
 * targeting and culling through them.
 */
using System;
using System.IO;
using Base3DWrappers;
using GameObjects;

namespace GameObjectCollections.CharacterController
{
    public abstract class
        EnemyCharacter : GameCharacter
    {
        public EnemyCharacter(GameInstance GameInstance)
            : base(GameInstance)
        {
        }

        public EnemyCharacter(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
        }

        public EnemyCharacter(EnemyCharacter EnemyCharacter)
            : base(EnemyCharacter)
        {
        }

        /// <summary>
        /// Candidate targets; when this is null, Opponent yields null.
        /// </summary>
        public UserCharacter[] Opponents;
        public UserCharacter Opponent
        {
            get
            {
                if (Opponents == null)
                { return null; }
                // Falls back to index 0 when no opponent is enabled, so an array with every entry
                // disabled still returns its first entry. Example: enabled opponents at squared
                // distances 9 and 4 give index 1.
                Int32 ClosestPlayer = 0;
                Single ClosestPlayerDistance = Single.MaxValue;
                for (Int32 i = 0; i < Opponents.Length; i++)
                {
                    if (Opponents[i].Enabled)
                    {
                        Vector3Class.DistanceSq(Opponents[i].CharacterNode.Position, CharacterNode.Position, out temp);
                        if (temp < ClosestPlayerDistance)
                        {
                            ClosestPlayer = i;
                            ClosestPlayerDistance = temp;
                        }
                    }
                }
                return Opponents[ClosestPlayer];
            }
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
        }

        public abstract bool IsDead
        { get; }

        public override bool IsVisibleByCamera
        {
            // Dead enemies stay visible while they still leave temporary or permanent remains.
            get { return !IsDead || HasTemporaryRemains || HasPermanentRemains; }
        }

        public override void VisibleCheck()
        {
            base.VisibleCheck();
            // Overwrites whatever the base check set, so the result depends only on
            // IsVisibleByCamera.
            VisibleCheckResult = IsVisibleByCamera;
        }

        public abstract void Revive(Vector3Class Position, Boolean ResetAll);
        public abstract void Reset(Vector3Class Position);
        public abstract void SetEnabled(bool Enable, Boolean ImmediateAggro);


        public override void ReddoFreddo(bool RedOn)
        {

        }

        public virtual Boolean MeleeAttackReady
        {
            get { return true; }
        }

        public abstract Boolean HasTemporaryRemains
        { get; }

        public abstract Boolean HasPermanentRemains
        { get; }
    }
}
