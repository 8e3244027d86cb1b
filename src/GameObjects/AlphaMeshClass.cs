/*
 * Pairs a game object with a distance; CompareTo negates the float comparison, so sorting puts the
 * farthest first, e.g. dist 9 before dist 2.
 */
using System;

namespace GameObjects
{
    public class AlphaMeshClass : IComparable
    {
        public GameObjects.Entity.GameObject GameObject;
        public float dist;

        public AlphaMeshClass(GameObjects.Entity.GameObject GameObject, float dist)
        {
            this.GameObject = GameObject;
            this.dist = dist;
        }

        public int CompareTo(object obj)
        {
            return -dist.CompareTo(((AlphaMeshClass)obj).dist);
        }
    }
}
