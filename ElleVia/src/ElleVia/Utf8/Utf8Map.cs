using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;

using ElleVia.Memory;
using ElleVia.Extensions;

namespace ElleVia.Utf8;

/// <summary>
/// UTF-8 map with zero-copy lookups through alternate span keys.
/// Supports both char and byte keys with AddOrUpdate functionality.
/// Dual-mode storage: ConcurrentDictionary for concurrent writes, a plain Dictionary once frozen.
/// </summary>
public class Utf8Map<T>(bool ignoreCase = false)
    : IEnumerable<KeyValuePair<ByteString, T>>
{
    /// <summary>
    /// Null until Freeze runs. Every operation branches on this field, using tmap while it is null
    /// and this Dictionary afterwards.
    /// </summary>
    private Dictionary<ByteString, T> map = null!;
    /// <summary>
    /// This field gets its own ByteStringComparer built with the same ignoreCase flag as _comparer,
    /// so keys match by the same rule before and after freezing.
    /// </summary>
    private ConcurrentDictionary<ByteString, T> tmap = new(new JsonParsing.ByteStringComparer(ignoreCase));
    /// <summary>
    /// Kept apart from tmap because tmap is dropped on Freeze, and the frozen Dictionary still
    /// needs the same ignoreCase setting.
    /// </summary>
    private readonly JsonParsing.ByteStringComparer _comparer = new(ignoreCase);

    #region Alterative Methods

    /// <summary>
    /// Gets an AlternateLookup for Dictionary<byte> type optimization.
    /// This provides faster byte key lookups by avoiding unnecessary copying.
    /// </summary>
    private Dictionary<ByteString, T>.AlternateLookup<ReadOnlySpan<byte>> DictionaryByteLookup =>
        map.GetAlternateLookup<ReadOnlySpan<byte>>();

    private Dictionary<ByteString, T>.AlternateLookup<ReadOnlySpan<char>> DictionaryCharLookup =>
        map.GetAlternateLookup<ReadOnlySpan<char>>();

    /// <summary>
    /// These lookups are fetched again on every access rather than cached. GetAlternateLookup
    /// throws InvalidOperationException if the comparer cannot compare that span type against
    /// ByteString.
    /// </summary>
    private ConcurrentDictionary<ByteString, T>.AlternateLookup<ReadOnlySpan<byte>> ConcurrentByteLookup =>
        tmap.GetAlternateLookup<ReadOnlySpan<byte>>();

    private ConcurrentDictionary<ByteString, T>.AlternateLookup<ReadOnlySpan<char>> ConcurrentCharLookup =>
        tmap.GetAlternateLookup<ReadOnlySpan<char>>();

    #endregion


    #region Add Methods

    /// <summary>
    /// Adds or updates a key-value pair in the UTF-8 mapping.
    /// </summary>
    /// <param name="key">The key to add or update.</param>
    /// <param name="value">The value associated with the key.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Add(string key, string value)
    {
        // The cast through object lets a concrete ByteString or string be passed as T. Any other T
        // throws, since there is no way to turn a string into it.
        if (typeof(T) == typeof(ByteString))
            AddOrUpdate(key.AsSpan(), (T)(object)ByteString.CopyFrom(value.AsSpan()));
        else if (typeof(T) == typeof(string))
            AddOrUpdate(key.AsSpan(), (T)(object)value);
        else
            throw new InvalidOperationException(
                $"Add(string, string) is only supported for Utf8Map<ByteString> or Utf8Map<String>. " +
                $"Current type is Utf8Map<{typeof(T).Name}>. " +
                $"Use Add(string, {typeof(T).Name}) instead.");
    }

    /// <summary>
    /// Adds a key-value pair with string key and typed value.
    /// </summary>
    /// <param name="key">The string key to add.</param>
    /// <param name="value">The typed value associated with the key.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Add(ReadOnlySpan<char> key, T value) => 
        AddOrUpdate(key, value);

    /// <summary>
    /// Adds a key-value pair with byte key and typed value.
    /// </summary>
    /// <param name="key">The byte key to add.</param>
    /// <param name="value">The typed value associated with the key.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Add(ReadOnlySpan<byte> key, T value) => 
        AddOrUpdate(key, value);

    /// <summary>
    /// Attempts to add the specified key and value to the <see cref="Utf8Map{T}"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryAdd<TKey>(ReadOnlySpan<TKey> key, T value) where TKey : unmanaged
    {
        if (typeof(TKey) == typeof(byte))
        {
            // For a byte span this reinterprets without copying; it only settles the generic type
            // for the byte lookup.
            var byteKey = MemoryMarshal.AsBytes(key);
            return map == null ? ConcurrentByteLookup.TryAdd(byteKey, value) : DictionaryByteLookup.TryAdd(byteKey, value);
        }
        else if (typeof(TKey) == typeof(char))
        {
            // Char keys are reinterpreted in place and stay UTF-16 for the char lookup.
            var charKey = MemoryMarshal.Cast<TKey, char>(key);
            return map == null ? ConcurrentCharLookup.TryAdd(charKey, value) : DictionaryCharLookup.TryAdd(charKey, value);
        }
        else
        {
            // Keys of any other unmanaged type are matched by their raw bytes. A span holding one
            // int becomes a four-byte key, so the same number stored as int and as long gives two
            // different keys.
            var bytes = MemoryMarshal.AsBytes(key);
            return TryAdd(bytes, value);
        }
    }

    #endregion


    #region Remove Methods

    /// <summary>
    /// Attempts to remove the specified key from the <see cref="Utf8Map{T}"/>.
    /// </summary>
    /// <returns>
    /// true if the key was removed; otherwise, false.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryRemove<TKey>(ReadOnlySpan<TKey> key, out T value)
        where TKey : unmanaged
    {
        if (typeof(TKey) == typeof(byte))
        {
            var byteKey = MemoryMarshal.AsBytes(key);

            // The frozen Dictionary's Remove also yields the stored key, which is discarded here.
            if (map == null)
                return ConcurrentByteLookup.TryRemove(byteKey, out value);
            else
                return DictionaryByteLookup.Remove(byteKey, out var _, out value);
        }
        else if (typeof(TKey) == typeof(char))
        {
            var charKey = MemoryMarshal.Cast<TKey, char>(key);

            if (map == null)
                return ConcurrentCharLookup.TryRemove(charKey, out value);
            else
                return DictionaryCharLookup.Remove(charKey, out var _, out value);
        }

        var bytes = MemoryMarshal.AsBytes(key);
        return TryRemove(bytes, out value);
    }

    /// <summary>
    /// A string key (as chars) or a ByteString key (as bytes) reaches TryRemove through these.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryRemove(ReadOnlySpan<char> key, out T value) => TryRemove<char>(key, out value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryRemove(ReadOnlySpan<byte> key, out T value) => TryRemove<byte>(key, out value);

    #endregion


    #region Core Methods

    /// <summary>
    /// Returns the value stored for the specified key, or creates it with the factory and stores it.
    /// </summary>
    /// <returns>
    /// The existing value, or the newly created value.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T GetOrAdd<TKey>(ReadOnlySpan<TKey> key, Func<ByteString, T> valueFactory) where TKey : unmanaged
    {
        if (TryGetValue(key, out var existingValue))
            return existingValue;

        // The factory runs only on a miss and receives ByteString.CopyFrom of the key rather than
        // the span itself.
        var newValue = valueFactory(ByteString.CopyFrom(key));
        while (!TryAdd(key, newValue))
        {
            if (TryGetValue(key, out existingValue))
                return existingValue;
        }
        return newValue;
    }

    /// <summary>
    /// Adds or updates a key-value pair in the map.
    /// </summary>
    /// <returns>
    /// Always true once the value has been stored.
    /// </returns>
    /// <example>
    /// <code>
    /// var key = MemoryMarshal.AsBytes("Content-Type".AsSpan());
    /// map.AddOrUpdate(key, "text/html");
    /// </code>
    /// </example>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool AddOrUpdate<TKey>(ReadOnlySpan<TKey> key, T value) where TKey : unmanaged
    {
        // The typeof checks compare against fixed types, so each generic instantiation takes
        // exactly one branch against whichever storage is live.
        if (typeof(TKey) == typeof(byte))
        {
            if (map != null)
            {
                var lookup = DictionaryByteLookup;
                lookup[MemoryMarshal.AsBytes(key)] = value;
            }
            else
            {
                var lookup = ConcurrentByteLookup;
                lookup[MemoryMarshal.AsBytes(key)] = value;
            }

            // The lookup indexer both inserts and overwrites, so this path always returns true.
            return true;
        }
        else if (typeof(TKey) == typeof(char))
        {
            if (map != null)
            {
                var lookup = DictionaryCharLookup;
                lookup[MemoryMarshal.Cast<TKey, char>(key)] = value;
            }
            else
            {
                var lookup = ConcurrentCharLookup;
                lookup[MemoryMarshal.Cast<TKey, char>(key)] = value;
            }

            return true;
        }

        // Other key types fall back to their raw bytes and re-enter with TKey = byte.
        var bytes = MemoryMarshal.AsBytes(key);
        return AddOrUpdate(bytes, value);
    }

    /// <summary>
    /// Attempts to retrieve the value associated with the specified key from the <see cref="Utf8Map{T}"/>.
    /// </summary>
    /// <returns>
    /// true if the mapping contains an element with the specified key; otherwise, false.
    /// </returns>
    /// <example>
    /// <code>
    /// var byteKey = MemoryMarshal.AsBytes("Content-Type".AsSpan());
    /// if (map.TryGetValue(byteKey, out var value)) {
    ///     Console.WriteLine("Retrieved: " + value);
    /// }
    /// </code>
    /// </example>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryGetValue<TKey>(ReadOnlySpan<TKey> keySpan, out T value) where TKey : unmanaged
    {
        if (typeof(TKey) == typeof(byte))
        {
            var key = MemoryMarshal.AsBytes(keySpan);
            
            if (map == null)
                return ConcurrentByteLookup.TryGetValue(key, out value);
            else
                return DictionaryByteLookup.TryGetValue(key, out value);
        }
        else if (typeof(TKey) == typeof(char))
        {
            var key = MemoryMarshal.Cast<TKey, char>(keySpan);
            
            if (map == null)
                return ConcurrentCharLookup.TryGetValue(key, out value);
            else
                return DictionaryCharLookup.TryGetValue(key, out value);
        }

        var bytes = MemoryMarshal.AsBytes(keySpan);
        return TryGetValue(bytes, out value);
    }

    /// <summary>
    /// A string key (as chars) or a ByteString key (as bytes) reaches TryGetValue through these.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryGetValue(ReadOnlySpan<char> key, out T value) => TryGetValue<char>(key, out value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryGetValue(ReadOnlySpan<byte> key, out T value) => TryGetValue<byte>(key, out value);

    /// <summary>
    /// Tries to resolve the longest prefix key match using zero-copy lookup.
    /// </summary>
    /// <returns>A span pointing to the matched prefix, or an empty span if none matched.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<TKey> TryResolvePrefix<TKey>(ReadOnlySpan<TKey> keySpan, TKey slash, out T value)
        where TKey : unmanaged, IEquatable<TKey>
    {
        // The full key is tried first, so an exact entry wins over any shorter prefix.
        if (TryGetValue(keySpan, out value))
            return keySpan;

        var index = ElleVia.Memory.Buffer.LastIndexOf(keySpan, slash, false);
        // For "/a/b/c" with slash '/', the lookups are "/a/b/c", then "/a/b", then "/a". The loop
        // ends once the separator index is no longer positive, so the empty prefix before a
        // leading slash is never tried.
        while (index > 0)
        {
            // The slice points into the caller's span, so the returned prefix is valid only as
            // long as that span is.
            var tmp = keySpan[..index];

            if (TryGetValue(tmp, out value))
                return tmp;

            index = ElleVia.Memory.Buffer.LastIndexOf(tmp, slash, false);
        }

        // On a miss, value is default and the span is empty. An empty key that matched also
        // returns an empty span, so span length alone does not tell a hit from a miss.
        value = default!;
        return default;
    }

    /// <summary>
    /// Checks if the map contains the specified key.
    /// </summary>
    /// <returns>
    /// true if the map contains the key; otherwise, false.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ContainsKey<TKey>(ReadOnlySpan<TKey> keySpan) where TKey : unmanaged
    {
        if (typeof(TKey) == typeof(byte))
        {
            var key = MemoryMarshal.AsBytes(keySpan);

            return map == null ? ConcurrentByteLookup.ContainsKey(key) : DictionaryByteLookup.ContainsKey(key);
        }
        else if (typeof(TKey) == typeof(char))
        {
            var key = MemoryMarshal.Cast<TKey, char>(keySpan);

            return map == null ? ConcurrentCharLookup.ContainsKey(key) : DictionaryCharLookup.ContainsKey(key);
        }

        // This is the same raw-byte fallback as the other methods, but it calls the byte lookup
        // directly instead of recursing.
        var bytes = MemoryMarshal.AsBytes(keySpan);
        return map == null ? ConcurrentByteLookup.ContainsKey(bytes) : DictionaryByteLookup.ContainsKey(bytes);
    }
    #endregion


    #region Freeze (de-allocation)

    /// <summary>
    /// Freezes the map for predominantly read access by copying the concurrent
    /// entries into a plain Dictionary and releasing the concurrent storage.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Freeze()
    {
        // Freezing twice does nothing; after the first call tmap is null and every method uses the
        // Dictionary.
        if (map != null)
            return;

        // Copy the ConcurrentDictionary into a Dictionary for faster reads
        // Built with _comparer so the ignoreCase setting survives the copy.
        map = new Dictionary<ByteString, T>(tmap, _comparer);
        // From here on, writes go to a plain Dictionary, which does not allow a write to overlap
        // any other read or write.
        tmap = null!;
    }

    /// <summary>
    /// Removes all entries from the map.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear()
    {
        // Both calls are null-conditional because only one of the two storages exists at any time.
        map?.Clear();
        tmap?.Clear();
    }

    /// <summary>
    /// Gets the number of key-value pairs contained in the map.
    /// </summary>
    public int Count
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => map == null ? tmap.Count : map.Count;
    }

    /// <summary>
    /// Gets a read-only collection of all key-value pairs in the map.
    /// </summary>
    public IEnumerable<KeyValuePair<ByteString, T>> Entries => map == null ? tmap : map;

    /// <summary>
    /// Gets a read-only collection of all keys in the map.
    /// </summary>
    public IEnumerable<ByteString> Keys => map == null ? tmap.Keys : map.Keys;

    /// <summary>
    /// Gets a read-only collection of all values in the map.
    /// </summary>
    public IEnumerable<T> Values => map == null ? tmap.Values : map.Values;

    /// <summary>
    /// Returns an enumerator that iterates through the map.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IEnumerator<KeyValuePair<ByteString, T>> GetEnumerator() => ((IEnumerable<KeyValuePair<ByteString, T>>?)map ?? tmap).GetEnumerator();
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    #endregion


    #region Indexer

    /// <summary>
    /// Gets or sets the value associated with the specified byte key.
    /// </summary>
    /// <param name="key">The byte key to look up or set.</param>
    /// <returns>The value associated with the key.</returns>
    /// <exception cref="KeyNotFoundException">Thrown when the key is not found during get operation.</exception>
    public T this[ReadOnlySpan<byte> key]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => TryGetValue(key, out T? value)
            ? value
            : throw new KeyNotFoundException("Key not found in UTF8Map.");

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => AddOrUpdate(key, value);
    }

    /// <summary>
    /// Gets or sets the value associated with the specified character key.
    /// </summary>
    /// <param name="key">The character key to look up or set.</param>
    /// <returns>The value associated with the key.</returns>
    /// <exception cref="KeyNotFoundException">Thrown when the key is not found during get operation.</exception>
    public T this[ReadOnlySpan<char> key]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => TryGetValue(key, out T? value) 
            ? value 
            : throw new KeyNotFoundException("Key not found in UTF8Map.");
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => AddOrUpdate(key, value);
    }

    #endregion
}
