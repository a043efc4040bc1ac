using System.Runtime.CompilerServices;

namespace ElleVia.Pool;

/// <summary>
/// Pooled wrapper for attaching an existing reference type instance <typeparamref name="T"/>,
/// bundled with a .NET9+ <see cref="Lock"/> for fine-grained synchronized access.
/// 
/// This class:
/// - Allows temporary attachment of any class instance (not allocated by the pool itself).
/// - Provides a `using`-scoped locking pattern through <see cref="Scope"/>.
/// - Resets its state when returned to the pool.
/// 
/// Example:
/// ```csharp
/// using var lockObj = ObjectPool.Rent<LockObject<MyBuffer>>();
/// lockObj.Attach(instance);
/// using var scope = lockObj.Acquire();
/// scope.Value.Write(data);
/// ```
/// </summary>
public sealed class LockObject<T> : PooledObject<LockObject<T>> where T : class
{
    private T? Inner;
    /// <summary>
    /// Readonly and never touched by Reset, so the same lock stays with this wrapper across
    /// rentals.
    /// </summary>
    private readonly Lock @lock = new();

    /// <summary>
    /// Attaches a new instance to this pooled lock wrapper.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LockObject<T> Attach(T value)
    {
        // A null value is rejected here, but Scope.Value still returns null if Acquire runs before
        // any Attach or after Reset.
        ArgumentNullException.ThrowIfNull(value);
        Inner = value;
        return this;
    }

    /// <summary>
    /// Enters the internal .NET9+ <see cref="Lock"/> and returns a scoped handle
    /// that provides access to the wrapped instance until disposed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Scope Acquire()
    { 
        // The lock is taken before the Scope exists, so disposing the Scope is the only release. A
        // Lock must be exited on the thread that entered it.
        @lock.Enter();
        return new Scope(this);
    }

    /// <summary>
    /// Releases held references before being returned to the pool.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void Reset() => Inner = null;

    /// <summary>
    /// Represents a synchronized, short-lived access to the wrapped instance.
    /// The lock is released upon disposal.
    /// </summary>
    public readonly ref struct Scope
    {
        /// <summary>
        /// As a ref struct, the scope cannot be stored on the heap or held across an await, which
        /// keeps Exit on the entering thread.
        /// </summary>
        private readonly LockObject<T> _parent;

        /// <summary>
        /// The synchronized instance of type <typeparamref name="T"/>.
        /// Available only while the <see cref="Scope"/> remains active.
        /// </summary>
        public T Value
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _parent.Inner!;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Scope(LockObject<T> parent) => 
            _parent = parent;

        /// <summary>
        /// Exits the internal lock, releasing synchronization.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose() => 
            _parent.@lock.Exit();
    }
}
