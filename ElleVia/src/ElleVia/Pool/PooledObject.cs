using System.Buffers;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

using ElleVia.Extensions;

namespace ElleVia.Pool
{
    /// <summary>
    /// Base class for pooled objects with internal reference counting.
    /// </summary>
    public abstract class PooledObject
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected internal abstract void Reset();

        /// <summary>
        /// Starts at one, so a newly constructed object already counts its creator as the single
        /// owner.
        /// </summary>
        private int refCounter = 1;

        /// <summary>
        /// Gets the current reference count.
        /// </summary>
        public int RefCount
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Volatile.Read(in refCounter);
        }

        /// <summary>
        /// Sets the reference count.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetRefCount(int count) => Interlocked.Exchange(ref refCounter, count);

        /// <summary>
        /// Increments the reference count atomically.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int IncrementRef() => Interlocked.Increment(ref refCounter);

        /// <summary>
        /// Decrements the reference count atomically.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int DecrementRef() => Interlocked.Decrement(ref refCounter);
    }

    /// <summary>
    /// Strongly-typed pooled object base with ref counting and pool integration.
    /// </summary>
    /// <typeparam name="T">Concrete pooled object type.</typeparam>
    public abstract class PooledObject<T> : PooledObject, IDisposable 
        where T : PooledObject<T>
    {
        /// <summary>
        /// Dispose drops one reference. The object is reset and pooled only when this brings the
        /// count to zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose() => ObjectPool.Return((T)this);
    }
}

namespace JsonParsing
{
    /// <summary>
    /// Provides low-level lifecycle management for pooled reference-type instances.
    /// Each thread maintains a private stack for immediate reuse, while a global
    /// concurrent stack supports cross-thread reclamation.
    /// </summary>
    internal static class ObjectCache<T> where T : ElleVia.Pool.PooledObject
    {
        /// <summary>
        /// ThreadStatic fields are not initialised on each thread, so both Rent and Return create
        /// the stack with ??= on first use.
        /// </summary>
        [ThreadStatic]
        private static Stack<T>? localCache;
        private static readonly ConcurrentStack<T> sharedCache = new();

        /// <summary>
        /// Rents an object instance from the pool or creates a new one if empty.
        /// Initializes its reference count to one before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Rent()
        {
            localCache ??= new(32);

            // Lookup order is this thread's stack, then the shared stack, then
            // DIExtensions.GetModelT.
            if (!localCache.TryPop(out T? obj) && !sharedCache.TryPop(out obj))
                obj = DIExtensions.GetModelT<T>();

            // Recycled objects arrive with a count of zero, so it is set back to one for the new
            // owner.
            obj.SetRefCount(1);
            // Paired with SuppressFinalize in Return: idle pooled objects are not finalized, while
            // rented ones are registered again.
            GC.ReRegisterForFinalize(obj);
            return obj;
        }

        /// <summary>
        /// Canonical decrement-and-release path. 
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return(T? obj)
        {
            if (obj == null) return;
            // Only the decrement that reaches exactly zero releases the object. Any other result,
            // including one below zero, keeps it out of the pool.
            if (obj.DecrementRef() != 0) return;

            // Reset runs before the object can be seen by any other renter.
            obj.Reset();

            localCache ??= new(32);
            // Each thread keeps at most 32 objects locally; the rest go to the shared stack, where
            // any thread can rent them.
            if (localCache.Count < 32)
                localCache.Push(obj);
            else
                sharedCache.Push(obj);

            GC.SuppressFinalize(obj);
        }
    }
}

namespace ElleVia.Pool
{
    /// <summary>
    /// Global object pooling utility with reference counting support.
    /// </summary>
    public static class ObjectPool
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T[] Rent<T>(int minimumLength) =>
            ArrayPool<T>.Shared.Rent(minimumLength);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return<T>(T[] array, bool clearArray = false) =>
            ArrayPool<T>.Shared.Return(array, clearArray);

        /// <summary>
        /// Rents a new pooled instance of type T.
        /// </summary>
        /// <typeparam name="T">Pooled object type.</typeparam>
        /// <returns>A new or recycled object instance.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Rent<T>() where T : PooledObject => JsonParsing.ObjectCache<T>.Rent();

        /// <summary>
        /// Returns an object instance to the pool.
        /// </summary>
        /// <typeparam name="T">Pooled object type.</typeparam>
        /// <param name="obj">Object to return to the pool.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return<T>(T obj) where T : PooledObject => JsonParsing.ObjectCache<T>.Return(obj);
    }
}
