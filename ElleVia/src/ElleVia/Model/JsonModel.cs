/*
 * Holds JSON text in a pooled byte buffer and answers path queries (Get) and in-place edits (Set,
 * Delete, Insert) by rewriting those bytes directly. A value is found either by a linear scan of
 * the buffer (span.Find) or through a JsonIndex tape, which is built only once queryCount reaches
 * LazyBuildThreshold after the last Load or Attach, or at once by BeginBatch. Each edit first
 * moves the tail of the buffer with Shift or Unshift and then writes the new bytes. When a tape
 * exists, Set patches its offsets and the edited node, while Delete and Insert shift offsets and
 * request compaction so the next EnsureTape reparses. Load, Attach and Reset clear the tape and
 * the counter.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using JsonParsing;
using ElleVia.Extensions;
using ElleVia.Pool;
using ElleVia.Utf8;

namespace ElleVia.Model;

/// <summary>
/// A pooled object, so Reset must bring an instance back to an empty state before it is rented
/// again.
/// </summary>
public class JsonModel : PooledObject<JsonModel>
{
    /// <summary>
    /// Stays null until the first Cache read or Attach; Reset disposes it and sets it back to null.
    /// </summary>
    private Memory.Buffer? cache;

    /// <summary>
    /// The getter rents a buffer from the pool on first use. The private setter disposes the buffer
    /// it replaces, so any assignment to Cache, including the compound += in Load, takes over the
    /// lifetime of the buffer.
    /// </summary>
    public Memory.Buffer Cache
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => cache ??= ObjectPool.Rent<Memory.Buffer>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private set
        {
            // Assigning the buffer already held must not dispose it, or the model would keep a
            // disposed buffer.
            if (cache != null && cache != value)
            {
                cache.Dispose();
            }

            cache = value;
        }
    }

    /// <summary>
    /// The tape, created on first need and then kept; Invalidate clears it instead of dropping it,
    /// so its storage can be reused.
    /// </summary>
    private JsonIndex? jsonIndex;
    /// <summary>
    /// Counts EnsureTape calls since the last invalidation. Reads and edits both count.
    /// </summary>
    private int queryCount;
    /// <summary>
    /// After a Load, the first two EnsureTape calls return null and use a linear scan; the third
    /// parses the buffer into the tape.
    /// </summary>
    private const int LazyBuildThreshold = 3;

    /// <summary>
    /// Binds an existing buffer as the content, replacing the current one.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Attach(Memory.Buffer buffer)
    {
        // Adds a reference to the caller's buffer before the model takes it over. The model later
        // calls Dispose on it from Reset or from the Cache setter.
        buffer.IncrementRef();
        Cache = buffer;
        // The tape holds offsets into the previous content, so it has to be cleared.
        Invalidate();
    }

    /// <summary>
    /// Loads raw JSON into the underlying buffer (clears existing).
    /// Invalidates the tape.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Load(ReadOnlySpan<byte> jsonBytes)
    {
        // Clear and append replace the whole content. The tape is cleared afterwards because its
        // offsets point into the old bytes.
        Cache.Clear();
        Cache += jsonBytes;
        Invalidate();
    }

    /// <summary>
    /// Serializes an object to JSON and loads it into the buffer (clears existing).
    /// Invalidates the tape.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Load<T>(T obj)
    {
        Cache.Clear();
        // Serializes straight into the cleared buffer, with no intermediate copy.
        obj.ToJson(Cache);
        Invalidate();
    }

    #region Mutation API

    /// <summary>
    /// Begins a mutation batch. The tape is built from the current buffer content and maintained
    /// incrementally through subsequent Set/Delete/Insert calls. This avoids rebuilding the tape
    /// on every mutation, dramatically improving performance for multiple edits.
    /// Call Load() or Attach() to exit batch mode and invalidate the tape.
    /// </summary>
    public void BeginBatch()
    {
        // Parses at once instead of waiting for the lazy threshold, so every later call in the
        // batch goes through the tape.
        jsonIndex ??= new JsonIndex();
        jsonIndex.Parse(Cache.AsReadOnlySpan());
        // A tape with nodes is used whatever the count is. This only matters if the parse gave no
        // nodes: the next EnsureTape then already passes the threshold and parses again.
        queryCount = LazyBuildThreshold;
    }

    /// <summary>
    /// Resets the query counter and clears the tape.
    /// </summary>
    private void Invalidate()
    {
        // Setting the counter to zero restarts the lazy-build countdown. Clear leaves the tape
        // without nodes, which EnsureTape reads as having no tape.
        queryCount = 0;
        jsonIndex?.Clear();
    }

    /// <summary>
    /// Ensures the tape is built and valid for the current buffer content.
    /// Uses lazy building: only rebuilds on the nth query after invalidation.
    /// Once in batch mode, maintains the tape with incremental patches.
    /// </summary>
    private JsonIndex? EnsureTape()
    {
        // Incremented before any check, so edits also move the model toward building the tape.
        queryCount++;

        // In batch mode (tape exists) - maintain it
        if (jsonIndex != null && jsonIndex.HasNodes())
        {
            // Set by Delete and Insert, whose changes the tape only partly tracks. The buffer is
            // parsed again in full before any node is read.
            if (jsonIndex.GetCompactionPending())
            {
                jsonIndex.Parse(Cache.AsReadOnlySpan());
            }

            // A tape with nodes is returned whatever queryCount is. This keeps batch mode active
            // until Load, Attach or Reset clears it.
            return jsonIndex;
        }

        // Lazy build: only create tape on repeated queries
        if (queryCount < LazyBuildThreshold)
        {
            // Null tells callers to use span.Find on the raw bytes.
            return null;
        }

        jsonIndex ??= new JsonIndex();
        jsonIndex.Parse(Cache.AsReadOnlySpan());

        // If the content gives no nodes, for example an empty buffer, callers fall back to
        // scanning. Because the counter stays above the threshold, each later call parses again.
        return jsonIndex.HasNodes() ? jsonIndex : null;
    }

    /// <summary>
    /// Returns the raw JSON text of the value at path, or an empty span if the path is not found.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<byte> Get(ReadOnlySpan<byte> path)
    {
        // The span is taken before EnsureTape. A reparse there reads the buffer but does not
        // change it, so the span stays valid.
        var span = Cache.AsReadOnlySpan();
        var tape = EnsureTape();

        if (tape != null)
        {
            var index = tape.FindPath(span, path);
            if (index == -1)
            {
                // An empty span is the not-found result; Get<T> relies on it.
                return [];
            }

            // The node gives the value's byte offset and length inside the current buffer content.
            var node = tape.GetNode(index);

            // The slice points into the buffer rather than copying it.
            return span.Slice(node.ValueOffset, node.ValueLength);
        }

        // Linear search used while no tape has been built.
        return span.Find(path);
    }

    /// <summary>
    /// Returns false with a default value when the path is missing. Otherwise the raw value text is
    /// deserialized with FromJson.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Get<T>(ReadOnlySpan<byte> path, out T? value)
    {
        var span = Get(path);

        if (span.IsEmpty)
        {
            value = default;

            return false;
        }

        value = span.FromJson<T>();

        return true;
    }

    /// <summary>
    /// Replaces the value at an existing path with the given raw JSON text; returns false if the
    /// path is not found.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Set(ReadOnlySpan<byte> path, ReadOnlySpan<byte> newValue)
    {
        // The old value's offset and length come from the tape node, or from Find plus the pointer
        // distance given by GetOffset.
        var span = Cache.AsReadOnlySpan();
        var tape = EnsureTape();

        int tokenStart, oldLength;
        var tapeIndex = -1;

        if (tape != null)
        {
            var index = tape.FindPath(span, path);
            if (index == -1)
            {
                return false;
            }

            var node = tape.GetNode(index);
            tokenStart = node.ValueOffset;
            oldLength = node.ValueLength;
            tapeIndex = index;
        }
        else
        {
            var value = span.Find(path);
            if (value.IsEmpty)
            {
                return false;
            }

            // GetOffset turns the found slice back into an index into the buffer. This works
            // because Find returns a slice of span.
            tokenStart = (int)Memory.Buffer.GetOffset(span, value);
            oldLength = value.Length;
        }

        // Example: in {"a":1} the value "1" is at offset 5 with length 1. Setting it to "100"
        // gives a difference of 2, so Shift(6, 2) opens two bytes after the old value and the
        // write at 5 yields {"a":100}.
        var lengthDifference = newValue.Length - oldLength;

        // Shift existing content (handles capacity whether growing or shrinking)
        if (lengthDifference > 0)
        {
            // Resizing happens at the end of the old value, so the bytes before tokenStart keep
            // their positions and the write can start at tokenStart.
            Cache.Shift(tokenStart + oldLength, lengthDifference);
        }
        else if (lengthDifference < 0)
        {
            // When shrinking, the tail from the end of the old value is unshifted by the shortfall
            // before the shorter value is written at tokenStart.
            Cache.Unshift(tokenStart + oldLength, -lengthDifference);
        }

        // Write new value
        Cache.Write(tokenStart, newValue, true);

        // Incremental tape patch (no-op in lazy mode since tape is null)
        if (tapeIndex != -1 && jsonIndex != null)
        {
            // Moves every node after the edit point by the size change, then updates the edited
            // node's length and kind. No reparse is requested.
            jsonIndex.ShiftOffsets(tokenStart, lengthDifference);
            jsonIndex.ReplaceValue(tapeIndex, newValue.Length, JsonIndex.GetKind(newValue));
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Set(ReadOnlySpan<char> path, ReadOnlySpan<char> newValue)
    {
        // Encodes the path and the value into one rented UTF-8 builder. The builder's Size after
        // the path gives the split point.
        using var temporary = ObjectPool.Rent<ElleVia.Utf8.Utf8Builder>();

        // Reuse the same buffer via offset slices
        var pathLength = temporary.Append(path).Size;
        // Example: path "a" and value "5" give the bytes "a5", so pathLength is 1, pathSpan is "a"
        // and valueSpan is "5".
        temporary.Append(newValue);

        // Slice the allocated buffer to get spans
        var pathSpan = temporary.Span[..pathLength];
        var valueSpan = temporary.Span[pathLength..];

        // Both spans point into the builder, which the using declaration disposes only after this
        // call returns.
        return Set(pathSpan, valueSpan);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Set<T>(ReadOnlySpan<byte> path, T value)
    {
        // The value is serialized into a temporary pooled buffer. The finally block returns that
        // buffer even if serializing or Set throws.
        var buffer = ObjectPool.Rent<Memory.Buffer>();

        try
        {
            value.ToJson(buffer);

            return Set(path, buffer.AsReadOnlySpan());
        }
        finally
        {
            ObjectPool.Return(buffer);
        }
    }

    /// <summary>
    /// Removes a field or array element together with one adjacent comma, so the rest stays valid
    /// JSON.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Delete(ReadOnlySpan<byte> path)
    {
        var span = Cache.AsReadOnlySpan();
        var tape = EnsureTape();

        // The four-argument path syntax is used here: an array element is named by a final
        // bracketed segment such as "list.[1]", or "[1]" for a root array.
        if (!TryConsumePathValue(span, tape, path, out var keyStart, out var keyLength, out _))
        {
            return false;
        }

        // Shift left by removing the key AND its value
        Cache.Unshift(keyStart + keyLength, keyLength);

        // After the offsets are shifted, compaction is requested so the next EnsureTape parses
        // again instead of using the removed node.
        if (jsonIndex != null)
        {
            jsonIndex.ShiftOffsets(keyStart, -keyLength);
            jsonIndex.RequestCompaction();
        }

        return true;
    }

    /// <summary>
    /// Adds a field to an object or an element to an array; returns false when the target or its
    /// container cannot be found or has the wrong kind.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Insert(ReadOnlySpan<byte> path, ReadOnlySpan<byte> newValue)
    {
        var span = Cache.AsReadOnlySpan();
        var tape = EnsureTape();

        // The five-argument overload decides between an array target ("x[]" or "x[2]") and a field
        // target ("age" or "a.b").
        if (!TryParseInsertTarget(path, out var parentPath, out var key, out var isEnd, out var isRootArray))
        {
            return false;
        }

        var tapeIndex = -1;

        int offset, length;
        var parent = 0; // 0=dict, 1=array
        // An empty parent path means the root value, which must start with '{' or '['. Its byte
        // length comes from SkipValue.
        if (parentPath.IsEmpty)
        {
            span = Cache.AsReadOnlySpan();

            var rootValue = ElleVia.Extensions.JsonExtensions.SkipWhitespace(span, 0);
            // Whitespace-only or empty content has no root to insert into.
            if (rootValue >= span.Length)
            {
                return false;
            }

            offset = rootValue;

            if (span[rootValue] == (byte)'{')
            {
                parent = 0;
            }
            else if (span[rootValue] == (byte)'[')
            {
                parent = 1;
            }
            else
            {
                return false;
            }

            ElleVia.Extensions.JsonExtensions.SkipValue(span, rootValue, out var rootEnd);

            length = rootEnd - rootValue;

            if (tape != null)
            {
                // The root is taken to be tape node 0.
                tapeIndex = 0;
            }
        }
        else if (tape != null)
        {
            // With a tape, the parent container's offset, length and kind come from its node.
            tapeIndex = tape.FindPath(span, parentPath);
            if (tapeIndex == -1)
            {
                return false;
            }

            var node = tape.GetNode(tapeIndex);
            offset = node.ValueOffset;
            length = node.ValueLength;
            // Kind uses the same 0/1 encoding for containers as GetKind.
            parent = node.Kind;
        }
        else
        {
            // Without a tape, the parent's text is found by scanning. GetKind classifies it with
            // the same 0 = object and 1 = array codes.
            var lookup = span.Find(parentPath);
            if (lookup.IsEmpty)
            {
                return false;
            }

            offset = (int)Memory.Buffer.GetOffset(span, lookup);
            length = lookup.Length;
            parent = JsonIndex.GetKind(lookup);
        }

        // Bracketed targets need an array parent; "users[0]" on an object fails.
        if (isRootArray)
        {
            if (parent != 1)
            {
                return false;
            }

            return InsertIntoArray(tapeIndex, offset, length, key, isEnd, newValue);
        }

        // Field targets need an object parent.
        if (parent != 0)
        {
            return false;
        }

        return InsertIntoDictionary(tapeIndex, offset, length, key, newValue);
    }

    /// <summary>
    /// Serializes the value into a temporary pooled buffer, inserts its text, and returns the
    /// buffer to the pool in finally.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Insert<T>(ReadOnlySpan<byte> path, T value)
    {
        var buffer = ObjectPool.Rent<Memory.Buffer>();

        try
        {
            value.ToJson(buffer);

            return Insert(path, buffer.AsReadOnlySpan());
        }
        finally
        {
            ObjectPool.Return(buffer);
        }
    }

    /// <summary>
    /// Inserts a field into a JSON dictionary by appending before the closing brace.
    /// </summary>
    private bool InsertIntoDictionary(int parentTapeIndex, int dictOffset, int dictLength, ReadOnlySpan<byte> key,
        ReadOnlySpan<byte> newValue)
    {
        // The parent's offset and length must still match the buffer, so its last byte has to be
        // the closing brace.
        var span = Cache.AsReadOnlySpan();

        var closingBracePos = dictOffset + dictLength - 1;
        if (closingBracePos < 0 || closingBracePos >= span.Length || span[closingBracePos] != (byte)'}')
        {
            return false;
        }

        var nextNonWs = ElleVia.Extensions.JsonExtensions.SkipWhitespace(span, dictOffset + 1);
        // A container is empty when the first non-whitespace byte after '{' is '}'. Only a
        // non-empty object gets a leading comma.
        var isEmpty = nextNonWs < span.Length && span[nextNonWs] == (byte)'}';

        using var builder = ObjectPool.Rent<Memory.Buffer>();

        if (!isEmpty)
        {
            builder.Append(","u8);
        }

        // The key bytes go between quotes exactly as given. Example: inserting b = 2 into {"a":1}
        // builds ,"b":2 at the brace position 6, giving {"a":1,"b":2}.
        builder.Append("\""u8);
        builder.Append(key);
        builder.Append("\":"u8);
        builder.Append(newValue);

        var insertOffset = closingBracePos;
        var newContent = builder.AsReadOnlySpan();

        // Opening space at the closing brace pushes the brace to the end of the new content.
        Cache.Shift(insertOffset, newContent.Length);
        Cache.Write(insertOffset, newContent, true);

        // The tape's offsets are shifted and compaction is requested, because the new field has no
        // node yet.
        if (jsonIndex != null)
        {
            jsonIndex.ShiftOffsets(insertOffset - 1, newContent.Length);
            jsonIndex.RequestCompaction();
        }

        return true;
    }

    /// <summary>
    /// Inserts an element into a JSON array by appending after the last element or before a given element.
    /// </summary>
    private bool InsertIntoArray(int parentTapeIndex, int arrayOffset, int arrayLength, ReadOnlySpan<byte> key,
        bool isEnd, ReadOnlySpan<byte> newValue)
    {
        // Checks that the closing bracket is at the end of the parent's byte range, the same way
        // the object case checks its brace.
        var span = Cache.AsReadOnlySpan();

        var closingBracketPos = arrayOffset + arrayLength - 1;
        if (closingBracketPos < 0 || closingBracketPos >= span.Length || span[closingBracketPos] != (byte)']')
        {
            return false;
        }

        var nextNonWs = ElleVia.Extensions.JsonExtensions.SkipWhitespace(span, arrayOffset + 1);
        var isEmpty = nextNonWs < span.Length && span[nextNonWs] == (byte)']';

        int insertOffset;
        var needsCommaBefore = false;
        var needsCommaAfter = false;

        // Appending puts the value just before ']', with a leading comma unless the array is
        // empty.
        if (isEnd)
        {
            insertOffset = closingBracketPos;
            needsCommaBefore = !isEmpty;
        }
        else
        {
            // The index must parse and be non-negative before the elements are walked.
            if (!ElleVia.Extensions.JsonExtensions.TryParseIndex(key, out var targetIndex) || targetIndex < 0)
            {
                return false;
            }

            // atEnd is true when an element exists at targetIndex. It is false when the index
            // equals the element count, in which case the value is appended.
            if (!TryFindElementParent(span, arrayOffset, targetIndex, out var elementStart, out var atEnd))
            {
                return false;
            }

            if (!atEnd)
            {
                insertOffset = closingBracketPos;
                needsCommaBefore = !isEmpty;
            }
            else
            {
                // Example: inserting 9 at index 0 of [1,2] writes "9," at offset 1, giving
                // [9,1,2]. Index 2 appends ",9", giving [1,2,9]. Index 3 fails.
                insertOffset = elementStart;
                needsCommaAfter = true;
            }
        }

        // Build insertion content
        using var builder = ObjectPool.Rent<Memory.Buffer>();

        if (needsCommaBefore)
        {
            builder.Append(","u8);
        }

        builder.Append(newValue);

        if (needsCommaAfter)
        {
            builder.Append(","u8);
        }

        var newContent = builder.AsReadOnlySpan();

        // Shift and write
        Cache.Shift(insertOffset, newContent.Length);
        // The write follows the shift, so it fills exactly the gap just opened at insertOffset.
        Cache.Write(insertOffset, newContent, true);

        if (jsonIndex != null)
        {
            jsonIndex.ShiftOffsets(insertOffset - 1, newContent.Length);
            jsonIndex.RequestCompaction();
        }

        return true;
    }

    /// <summary>
    /// Parses an insert target path into its components.
    /// Examples:
    ///   "users[]"    → parentPath="users", key="", isEnd=true (append to end of array)
    ///   "users[0]"   → parentPath="users", key="0", isEnd=false (before array element 0)
    ///   "age"        → parentPath="", key="age" (add field to root dict)
    ///   "users.name" → parentPath="users", key="name" (add field in dict)
    /// </summary>
    private static bool TryParseInsertTarget(ReadOnlySpan<byte> path, out ReadOnlySpan<byte> parentPath,
        out ReadOnlySpan<byte> key, out bool isEnd, out bool isRootArray)
    {
        // Every out value is set first, so callers get defined values on any false return.
        parentPath = default;
        key = default;
        isEnd = false;
        isRootArray = false;

        if (path.IsEmpty)
        {
            return false;
        }

        // Special case: path ends with "[]" (e.g., "users[]")
        if (path.Length >= 2 && path[^2] == 91 && path[^1] == 93) // '[' and ']'
        {
            // "users[]" means append to the users array. A bare "[]" leaves an empty parent and
            // returns false.
            isRootArray = true;
            isEnd = true;
            parentPath = path[..^2]; // Strip "[]"
            key = default;

            return !parentPath.IsEmpty;
        }

        // Special case: path ends with specific bracketed index (e.g., "users[0]")
        var lastOpenBracket = path.LastIndexOf((byte)91);
        if (lastOpenBracket > 0 && path[^1] == 93) // '[' and ']'
        {
            var innerContent = path[(lastOpenBracket + 1)..^1];
            if (ElleVia.Extensions.JsonExtensions.TryParseIndex(innerContent, out _))
            {
                isRootArray = true;
                isEnd = false;
                parentPath = path[..lastOpenBracket];
                key = innerContent;
                return !parentPath.IsEmpty;
            }
        }

        // Find the last '.' separator
        var lastDot = path.LastIndexOf((byte)46); // '.'
        // With no dot, the whole path is one field of the root object.
        if (lastDot < 0)
        {
            // No dot: path is a field name in root dict (e.g., "age")
            parentPath = default; // Empty path = root
            key = path;
            isEnd = false;

            return !key.IsEmpty;
        }

        // Only the last dot splits the path. For "a.b.c" the parent is "a.b" and the key is "c",
        // and a trailing dot returns false.
        parentPath = path[..lastDot];
        var lastElement = path[(lastDot + 1)..];

        if (lastElement.IsEmpty)
        {
            return false;
        }

        key = lastElement;
        isEnd = false;

        return !key.IsEmpty;
    }

    /// <summary>
    /// Finds the byte range to delete for a path. It resolves the parent container the same way
    /// Insert does, then searches that object or array for the key or element.
    /// </summary>
    private bool TryConsumePathValue(ReadOnlySpan<byte> span, JsonIndex? tape, ReadOnlySpan<byte> path, out int targetOffset,
        out int targetLength, out int tapeIndex)
    {
        targetOffset = targetLength = 0;
        tapeIndex = -1;

        // Uses the four-argument overload, where a bracketed last segment means an array index.
        if (!TryParseInsertTarget(path, out var parentPath, out var key, out var isEnd))
        {
            return false;
        }

        var offset = 0;
        var parent = 0; // 0=dict, 1=array
        if (parentPath.IsEmpty)
        {
            var rootValue = ElleVia.Extensions.JsonExtensions.SkipWhitespace(span, 0);

            if (rootValue >= span.Length)
            {
                return false;
            }

            offset = rootValue;

            if (span[rootValue] == (byte)'{')
            {
                parent = 0;
            }
            else if (span[rootValue] == (byte)'[')
            {
                parent = 1;
            }
            else
            {
                return false;
            }

            // The root case only records the root's offset; the field or element search below
            // reads from there.
            ElleVia.Extensions.JsonExtensions.SkipValue(span, rootValue, out _);

            if (tape != null)
            {
                tapeIndex = 0;
            }
        }
        else if (tape != null)
        {
            // The parent node's offset and kind are read from the tape; its length is not needed
            // because the scans stop at the closing bracket or brace.
            tapeIndex = tape.FindPath(span, parentPath);
            if (tapeIndex == -1)
            {
                return false;
            }

            var node = tape.GetNode(tapeIndex);
            offset = node.ValueOffset;
            parent = node.Kind;
        }
        else
        {
            var value = span.Find(parentPath);
            if (value.IsEmpty)
            {
                return false;
            }

            offset = (int)Memory.Buffer.GetOffset(span, value);
            parent = JsonIndex.GetKind(value);
        }

        if (isEnd)
        {
            // An index target needs an array parent and a non-negative index.
            if (parent != 1)
            {
                return false;
            }

            if (!ElleVia.Extensions.JsonExtensions.TryParseIndex(key, out var index) || index < 0)
            {
                return false;
            }

            return TryFindArrayElement(span, offset, index, out targetOffset, out targetLength);
        }

        if (parent != 0)
        {
            return false;
        }

        // A field target needs an object parent.
        return FindDictionaryFieldValue(span, offset, key, out targetOffset, out targetLength);
    }

    /// <summary>
    /// Unlike the overload above, here brackets must wrap the entire last segment. "[2]" or "x.[2]"
    /// gives isEnd true with key "2", while "x[2]" stays a plain field name.
    /// </summary>
    private static bool TryParseInsertTarget(ReadOnlySpan<byte> path, out ReadOnlySpan<byte> parentPath,
        out ReadOnlySpan<byte> key, out bool isEnd)
    {
        parentPath = default;
        key = default;
        isEnd = false;

        if (path.IsEmpty)
        {
            return false;
        }

        var lastDot = path.LastIndexOf((byte)46);
        if (lastDot < 0)
        {
            parentPath = default;
            key = path;

            // A bracketed name at the root, such as "[0]", addresses an element of a root array.
            if (key.Length >= 2 && key[0] == 91 && key[^1] == 93) // '[' and ']'
            {
                isEnd = true;
                key = key[1..^1];
            }

            return !key.IsEmpty;
        }

        parentPath = path[..lastDot];
        var lastElement = path[(lastDot + 1)..];

        if (lastElement.IsEmpty)
        {
            return false;
        }

        if (lastElement.Length >= 2 && lastElement[0] == 91 && lastElement[^1] == 93)
        {
            // '[' and ']'
            isEnd = true;
            // Empty brackets "[]" strip to an empty key and fail.
            key = lastElement[1..^1];
            return !key.IsEmpty;
        }

        key = lastElement;

        return true;
    }

    /// <summary>
    /// Walks the fields of the object that starts at dictStart and stops at the first key equal to
    /// targetKey, so with duplicate keys only the first is found. The result is the range to
    /// remove, including one neighbouring comma where there is one.
    /// </summary>
    private static bool FindDictionaryFieldValue(ReadOnlySpan<byte> json, int dictStart, ReadOnlySpan<byte> targetKey,
        out int valueStart, out int valueLength)
    {
        valueStart = 0;
        valueLength = 0;

        var pos = dictStart + 1;
        var targetKeyFound = false;
        var targetKeyStart = 0;
        var targetValueEnd = 0;
        var prevCommaPos = -1;
        var nextCommaPos = -1;

        while (true)
        {
            // Commas between fields are skipped one at a time. Any byte other than '}', ',' or '"'
            // ends the search with false.
            pos = ElleVia.Extensions.JsonExtensions.SkipWhitespace(json, pos);
            if (pos >= json.Length)
            {
                return false;
            }

            if (json[pos] == (byte)'}')
            {
                break;
            }

            if (json[pos] == (byte)',')
            {
                pos++;

                continue;
            }

            if (json[pos] != (byte)'"')
            {
                return false;
            }

            var keyStart = pos;
            // ReadString moves pos past the key's closing quote; the colon and the value follow.
            var key = ElleVia.Extensions.JsonExtensions.ReadString(json, pos, out pos);

            pos = ElleVia.Extensions.JsonExtensions.SkipWhitespace(json, pos);

            if (pos >= json.Length || json[pos] != (byte)':')
            {
                return false;
            }

            pos++;
            pos = ElleVia.Extensions.JsonExtensions.SkipWhitespace(json, pos);

            ElleVia.Extensions.JsonExtensions.SkipValue(json, pos, out var valueEnd);

            if (Memory.Buffer.Equals(key, targetKey, false))
            {
                targetKeyFound = true;
                targetKeyStart = keyStart;
                targetValueEnd = valueEnd;

                // Record previous comma (for trailing comma case)
                var scanBack = targetKeyStart - 1;
                // The backward scan stops at dictStart, whose byte is '{', so only a comma
                // directly before the key counts.
                while (scanBack >= dictStart && (json[scanBack] is 32 or 9 or 10 or 13))
                {
                    scanBack--;
                }

                if (scanBack >= dictStart && json[scanBack] == (byte)',')
                {
                    prevCommaPos = scanBack;
                }

                // Look for next comma
                var scanForward = targetValueEnd;
                while (scanForward < json.Length && (json[scanForward] is 32 or 9 or 10 or 13))
                {
                    scanForward++;
                }

                // A target with no following comma is the last field; the prevCommaPos case covers
                // it.
                if (scanForward >= json.Length || json[scanForward] != (byte)',')
                {
                    break;
                }

                nextCommaPos = scanForward;
                break;
            }

            // Skip value
            pos = valueEnd;
        }

        if (!targetKeyFound)
        {
            return false;
        }

        // Prefer including the previous comma when there is one
        if (prevCommaPos != -1)
        {
            // Example: in {"a":1,"b":2} deleting b finds the key at 7, the comma at 6 and the
            // value end at 12, so 6 bytes are removed, ,"b":2, leaving {"a":1}.
            valueStart = prevCommaPos;
            valueLength = targetValueEnd - prevCommaPos;
        }

        // Otherwise, if next comma exists, include it when deleting first element in dict
        else if (nextCommaPos != -1)
        {
            // Deleting the first field "a" of {"a":1,"b":2} removes "a":1, (offset 1, length 6),
            // leaving {"b":2}.
            valueStart = targetKeyStart;
            valueLength = nextCommaPos + 1 - targetKeyStart;
        }

        // Only element - keep the brace, delete only the field
        else
        {
            // A lone field is removed without any comma, leaving the braces around possible
            // whitespace.
            valueStart = targetKeyStart;
            valueLength = targetValueEnd - targetKeyStart;
        }

        return valueLength > 0;
    }

    /// <summary>
    /// Gives the range to remove for element targetIndex of the array at arrayStart, using the same
    /// comma rules as the object case.
    /// </summary>
    private static bool TryFindArrayElement(ReadOnlySpan<byte> json, int arrayStart, int targetIndex, out int valueStart,
        out int valueLength)
    {
        valueStart = 0;
        valueLength = 0;

        var pos = arrayStart + 1;
        var currentIndex = 0;

        while (true)
        {
            pos = ElleVia.Extensions.JsonExtensions.SkipWhitespace(json, pos);
            if (pos >= json.Length)
            {
                return false;
            }

            // Reaching ']' before the index means it is out of range.
            if (json[pos] == (byte)']')
            {
                return false;
            }

            if (json[pos] == (byte)',')
            {
                pos++;

                continue;
            }

            var elementStart = pos;
            ElleVia.Extensions.JsonExtensions.SkipValue(json, pos, out var elementEnd);

            // Each element is measured with SkipValue before the index is compared, so elementEnd
            // is known for the comma scans.
            if (currentIndex == targetIndex)
            {
                var prevCommaPos = -1;
                var nextCommaPos = -1;

                // Look backwards for a comma
                var scanBack = elementStart - 1;
                while (scanBack >= arrayStart &&
                       (json[scanBack] is 32 or 9 or 10 or 13))
                {
                    // ' ', '\t', '\n', '\r'
                    scanBack--;
                }

                if (scanBack >= arrayStart && json[scanBack] == (byte)',')
                {
                    prevCommaPos = scanBack;
                }

                // Look forwards for a comma
                var scanForward = elementEnd;
                while (scanForward < json.Length &&
                       (json[scanForward] is 32 or 9 or 10 or 13))
                {
                    // ' ', '\t', '\n', '\r'
                    scanForward++;
                }

                if (scanForward < json.Length && json[scanForward] == (byte)',')
                {
                    nextCommaPos = scanForward;
                }

                // Example: in [1,2,3] index 1 starts at 3 with a comma at 2, so ",2" is removed,
                // leaving [1,3].
                if (prevCommaPos != -1)
                {
                    // "Comma before" behavior: include the previous comma
                    valueStart = prevCommaPos;
                    valueLength = elementEnd - prevCommaPos;
                }
                else if (nextCommaPos != -1)
                {
                    // "Comma after" behavior: include the trailing comma
                    valueStart = elementStart;
                    valueLength = nextCommaPos + 1 - elementStart;
                }
                else
                {
                    // Only element
                    valueStart = elementStart;
                    valueLength = elementEnd - elementStart;
                }

                return valueLength > 0;
            }

            currentIndex++;
            pos = elementEnd;
        }
    }

    /// <summary>
    /// Finds where to insert before element targetIndex. atEnd is true with elementStart set when
    /// that element exists, and false when the index equals the element count.
    /// </summary>
    private static bool TryFindElementParent(ReadOnlySpan<byte> json, int arrayStart, int targetIndex,
        out int elementStart, out bool atEnd)
    {
        elementStart = 0;
        atEnd = false;

        var pos = arrayStart + 1;
        var currentIndex = 0;

        while (true)
        {
            pos = ElleVia.Extensions.JsonExtensions.SkipWhitespace(json, pos);

            if (pos >= json.Length)
            {
                return false;
            }

            if (json[pos] == (byte)']')
            {
                atEnd = false;

                // Reaching ']' succeeds only when targetIndex equals the number of elements, which
                // Insert treats as an append.
                return currentIndex == targetIndex;
            }

            if (json[pos] == (byte)',')
            {
                pos++;

                continue;
            }

            // The element is not measured here, because the new value goes in front of it.
            if (currentIndex == targetIndex)
            {
                elementStart = pos;
                atEnd = true;

                return true;
            }

            // Skip element
            ElleVia.Extensions.JsonExtensions.SkipValue(json, pos, out pos);
            currentIndex++;
        }
    }

    #endregion Mutation API

    /// <summary>
    /// Indexer wrapper over Get and the byte-span Set.
    /// </summary>
    public ReadOnlySpan<byte> this[ReadOnlySpan<byte> path]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Get(path);

        // Set's result is dropped, so assigning to a missing path leaves the buffer unchanged
        // without any signal.
        set => Set(path, value);
    }

    /// <summary>
    /// Deserializes the entire buffer as T.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T? ToObject<T>() => Cache.AsReadOnlySpan().FromJson<T>();

    /// <summary>
    /// Returns whatever Cache.ToString produces; reading Cache rents a buffer if none is held.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override string ToString() => Cache.ToString();

    /// <summary>
    /// Disposes the buffer and resets cache to null so a rented instance starts empty. The tape is
    /// cleared but kept, and the lazy-build counter starts again from zero.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void Reset()
    {
        if (cache != null)
        {
            cache.Dispose();
            cache = null;
        }

        jsonIndex?.Clear();
        queryCount = 0;
    }
}
