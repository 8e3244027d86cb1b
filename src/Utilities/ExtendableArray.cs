/*
 * A growable array that exposes its backing store. Count is the used prefix of BaseArray. Add and
 * Insert double the capacity when the array is full, while AddRange, SetLength and SetBaseSize
 * grow it to exactly the size needed. RemoveAt, RemoveFromTail and Clear only shift elements or
 * lower the count, so old values stay in the backing array until ClearAndNull overwrites them.
 * Sorting and searching look only at the first Count elements.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    public class ExtendableArray<T>
    {
        /// <summary>
        /// BaseArray can be longer than Count, and the slots at or past Count hold stale or default
        /// values.
        /// </summary>
        public T[] BaseArray;
        int length;

        public ExtendableArray()
        {
            BaseArray = new T[0];
            length = 0;
        }
        public ExtendableArray(int InitialSize)
        {
            BaseArray = new T[InitialSize];
            length = 0;
        }

        public int Count
        {
            get
            {
                return length;
            }
        }

        int NextLength
        {
            get
            {
                // A capacity of 0, 1 or 2 grows to 4, and anything larger doubles. For example, a
                // capacity of 4 becomes 8.
                return Math.Max(2, BaseArray.Length) * 2;
            }
        }

        /// <summary>
        /// The indexer reads and writes BaseArray directly. It is bounded by the array's capacity,
        /// not by Count.
        /// </summary>
        public T this[int index]
        {
            set
            {
                BaseArray[index] = value;
            }
            get
            {
                return BaseArray[index];
            }
        }

        private void OnExtend()
        {
        }

        public void Add(T newVal)
        {
            if (length == BaseArray.Length)
            {
                T[] newArray = new T[NextLength];
                BaseArray.CopyTo(newArray, 0);
                BaseArray = newArray;
                OnExtend();
            }
            BaseArray[length] = newVal;
            length++;
        }

        /// <summary>
        /// Count is raised first, and if it passes the capacity the array grows to exactly the new
        /// count with no doubling. The incoming values are then written after the old end.
        /// </summary>
        public void AddRange(ExtendableArray<T> newVals)
        {
            length += newVals.Count;
            if (length > BaseArray.Length)
            {
                T[] newArray = new T[length];
                BaseArray.CopyTo(newArray, 0);
                BaseArray = newArray;
                OnExtend();
            }

            for (int i = 0; i < newVals.Count; i++)
            {
                // Because length already includes the new items, i + length - newVals.Count starts
                // at the old end. For example, with an old count of 3 and 2 new items, length
                // becomes 5 and the writes go to slots 3 and 4.
                BaseArray[(i + length - newVals.Count)] = newVals.BaseArray[i];
            }
        }

        public void AddRange(List<T> newVals)
        {
            length += newVals.Count;
            if (length > BaseArray.Length)
            {
                T[] newArray = new T[length];
                BaseArray.CopyTo(newArray, 0);
                BaseArray = newArray;
                OnExtend();
            }

            for (int i = 0; i < newVals.Count; i++)
            {
                BaseArray[(i + length - newVals.Count)] = newVals[i];
            }
        }

        public void Clear()
        {
            length = 0;
        }

        /// <summary>
        /// Resets Count, then writes NullValue into every slot of the backing array, including the
        /// slots past the old count.
        /// </summary>
        public void ClearAndNull(T NullValue)
        {
            Clear();
            for (int i = 0; i < BaseArray.Length; i++)
            {
                BaseArray[i] = NullValue;
            }
        }

        /// <summary>
        /// Lowers Count first, then returns the element that was last. That slot keeps its value.
        /// </summary>
        public T RemoveFromTail()
        {
            length--;
            return BaseArray[length];
        }

        /// <summary>
        /// Selection sort. For each position j, it finds the smallest remaining element according
        /// to Comp and swaps it into j. It makes O(n²) comparisons, and equal elements may change
        /// their relative order.
        /// </summary>
        public void Sort(Comparison<T> Comp)
        {
            for (int j = 0; j < Count; j++)
            {
                int X = j;
                for (int i = j + 1; i < Count; i++)
                {
                    if (Comp(BaseArray[X], BaseArray[i]) > 0)
                    {
                        X = i;
                    }
                }
                T temp = BaseArray[j];
                BaseArray[j] = BaseArray[X];
                BaseArray[X] = temp;
            }
        }
        public void Sort()
        {
            for (int j = 0; j < Count; j++)
            {
                int X = j;
                for (int i = j + 1; i < Count; i++)
                {
                    // T must implement the non-generic IComparable, because the cast throws
                    // InvalidCastException otherwise.
                    if (((IComparable)BaseArray[X]).CompareTo(BaseArray[i]) > 0)
                    {
                        X = i;
                    }
                }
                T temp = BaseArray[j];
                BaseArray[j] = BaseArray[X];
                BaseArray[X] = temp;
            }
        }

        /// <summary>
        /// Sets Count directly. Growing past the capacity enlarges the array to exactly Val, and
        /// the newly counted slots hold default(T) or whatever values were already there.
        /// </summary>
        public void SetLength(int Val)
        {
            length = Val;
            if (length > BaseArray.Length)
            {
                T[] newArray = new T[length];
                BaseArray.CopyTo(newArray, 0);
                BaseArray = newArray;
                OnExtend();
            }
        }


        /// <summary>
        /// Only ever grows the capacity. It never shrinks it and never changes Count.
        /// </summary>
        public void SetBaseSize(int Val)
        {
            if (Val > BaseArray.Length)
            {
                T[] newArray = new T[Val];
                BaseArray.CopyTo(newArray, 0);
                BaseArray = newArray;
                OnExtend();
            }
        }

        public void Insert(int Index, T Val)
        {
            if (length == BaseArray.Length)
            {
                T[] newArray = new T[NextLength];
                BaseArray.CopyTo(newArray, 0);
                BaseArray = newArray;
                OnExtend();
            }
            // Count rises before the shift, so the loop moves elements Index through the old end
            // up by one, starting from the back. For example, inserting X at 1 in [a,b,c] gives
            // [a,X,b,c].
            length++;
            for (int i = length - 1; i > Index; i--)
            {
                BaseArray[i] = BaseArray[i - 1];
            }
            BaseArray[Index] = Val;
        }

        /// <summary>
        /// Shifts the later elements down by one and lowers Count. The old last slot still holds a
        /// copy of its value.
        /// </summary>
        public void RemoveAt(int Index)
        {
            for (int i = Index; i < (length - 1); i++)
            {
                BaseArray[i] = BaseArray[i + 1];
            }
            length--;
        }

        /// <summary>
        /// Removes only the first matching element.
        /// </summary>
        public void RemoveObj(T Value)
        {
            int index = IndexOfObj(Value);
            if (index >= 0)
                RemoveAt(index);
        }

        public int IndexOfObj(T Value)
        {
            for (int i = 0; i < Count; i++)
            {
                // The comparison calls Equals on the stored element, so a null element within
                // Count throws NullReferenceException when T is a reference type.
                if (BaseArray[i].Equals(Value))
                    return i;
            }
            return -1;
        }

        public bool ContainsObj(T Value)
        {
            return IndexOfObj(Value) >= 0;
        }

        /// <summary>
        /// Copies only the first Count elements, not the whole backing array.
        /// </summary>
        public T[] ToArray()
        {
            T[] newArray = new T[Count];
            for (int i = 0; i < Count; i++)
            {
                newArray[i] = this[i];
            }
            return newArray;
        }
    }
}
