/*
 * Pools reusable Vector2, Vector3 and matrix objects. Each type has its own ExtendableArray, and
 * access to it is locked on that array, so the three types never wait on each other. A Get removes
 * the most recently added object and creates a new one when that pool is empty, so it never fails.
 * Release puts an object back without resetting it, so objects arrive holding whatever values they
 * last had. Each object should be released once.
 */
using Base3DWrappers;

namespace Utilities
{
    public class ThreadSafeResourceQueue
    {
        /// <summary>
        /// Shared pool, created with three objects of each type.
        /// </summary>
        public static ThreadSafeResourceQueue Instance = new ThreadSafeResourceQueue(3, 3, 3);

        private ExtendableArray<Vector2Class> Vector2Storage;
        private ExtendableArray<Vector3Class> Vector3Storage;
        private ExtendableArray<MatrixClass> MatrixStorage;
        
        /// <summary>
        /// Each initial count is used both as the array capacity and as the number of objects
        /// created up front.
        /// </summary>
        public ThreadSafeResourceQueue(int Vector2InitialCount, int Vector3InitialCount, int MatrixInitialCount)
        {
            this.Vector2Storage = new ExtendableArray<Vector2Class>(Vector2InitialCount);
            this.Vector3Storage = new ExtendableArray<Vector3Class>(Vector3InitialCount);
            this.MatrixStorage = new ExtendableArray<MatrixClass>(MatrixInitialCount);

            for (int i = 0; i < Vector2InitialCount; i++)
            {
                this.Vector2Storage.Add(new Vector2Class());
            }

            for (int i = 0; i < Vector3InitialCount; i++)
            {
                this.Vector3Storage.Add(Vector3Class.Create());
            }

            for (int i = 0; i < MatrixInitialCount; i++)
            {
                this.MatrixStorage.Add(MatrixClass.Create());
            }
        }
        
        #region Vector3

        public Vector3Class GetVector3()
	        {
            Vector3Class Result;

            // Get and Release lock on the same storage array for this type.
            lock (this.Vector3Storage)
            {
                // When the pool is empty, a new object is added and then removed straight away, so
                // the caller gets a fresh one.
                if (this.Vector3Storage.Count == 0)
                {
                    this.Vector3Storage.Add(Vector3Class.Create());
                }

                // Taking from the tail makes the pool last-in, first-out.
                Result = this.Vector3Storage.RemoveFromTail();
            }

            return Result;
        }

        public void Release(Vector3Class Value)
        {
            lock (this.Vector3Storage)
            {
                // The value is not reset or checked for duplicates, so releasing the same object
                // twice would let two Get calls return it.
                this.Vector3Storage.Add(Value);
            }
        }

        #endregion

        #region Matrix

        /// <summary>
        /// Works the same way as GetVector3, using the matrix pool and its own lock.
        /// </summary>
        public MatrixClass GetMatrix()
        {
            MatrixClass Result;

            lock (this.MatrixStorage)
            {
                if (this.MatrixStorage.Count == 0)
                {
                    this.MatrixStorage.Add(MatrixClass.Create());
                }

                Result = this.MatrixStorage.RemoveFromTail();
            }

            return Result;
        }

        public void Release(MatrixClass Value)
        {
            lock (this.MatrixStorage)
            {
                this.MatrixStorage.Add(Value);
            }
        }

        #endregion

        #region Vector2

        /// <summary>
        /// Works the same way as GetVector3, using the Vector2 pool and its own lock.
        /// </summary>
        public Vector2Class GetVector2()
        {
            Vector2Class Result;

            lock (this.Vector2Storage)
            {
                if (this.Vector2Storage.Count == 0)
                {
                    this.Vector2Storage.Add(new Vector2Class());
                }

                Result = this.Vector2Storage.RemoveFromTail();
            }

            return Result;
        }

        public void Release(Vector2Class Value)
        {
            lock (this.Vector2Storage)
            {
                this.Vector2Storage.Add(Value);
            }
        }

        #endregion
    }
}
