using System;
using Utilities;

namespace LanbeDex
{
    /// <summary>
    /// A pool of T handed out in turn by GetT; Release takes them all back at once (the pool's objects live for
    /// one collision pass). NeedT says the pool is used up, AddT grows it.
    /// </summary>
    public class ClassRecycler<T>
    {
        private ExtendableArray<T> Items;
        private int Used = 0;

        public ClassRecycler(ExtendableArray<T> Items)
        {
            this.Items = Items;
        }

        public ClassRecycler(Func<T> Create, int Count, bool Fill)
        {
            Items = new ExtendableArray<T>(Count);
            if (Fill)
                for (int i = 0; i < Count; i++)
                    Items.Add(Create());
        }

        /// <summary>
        /// True when every item has been handed out since the last Release; call AddT before the
        /// next GetT.
        /// </summary>
        public bool NeedT()
        {
            return Used >= Items.Count;
        }

        public void AddT(T Item)
        {
            Items.Add(Item);
        }

        public T GetT()
        {
            // No bounds check against the pool size, so check NeedT first.
            return Items[Used++];
        }

        public void Release()
        {
            // Items are kept and handed out again, so anything still held from the last pass will
            // be reused.
            Used = 0;
        }
    }
}
