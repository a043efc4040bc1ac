/*
 * Builds a tree index over UTF-8 JSON bytes so values can be found by path and edited in place
 * without copying text. Parse walks the whole document recursively, appending one node per value;
 * ExpandNode re-parses a container whose child link was cleared. FindPath descends from node 0
 * part by part. After a caller changes bytes, ShiftOffsets moves the recorded offsets and
 * ReplaceValue tombstones the old subtree; a high share of tombstones only raises a flag read
 * through GetCompactionPending. Kind codes are 0 object, 1 array, 2 string, 3 other scalar, 4
 * boolean, 5 null or nothing.
 */
#nullable disable

using System.Runtime.CompilerServices;
using ElleVia.Extensions;

namespace JsonParsing;

/// <summary>
/// Nodes live in one flat array and form a tree through the indices Parent, FirstChild and
/// NextSibling, where -1 means none. All offsets refer to the span given to Parse, so later calls
/// must pass that same buffer.
/// </summary>
[System.Reflection.DefaultMember("Item")]
internal sealed class JsonIndex
{
    /// <summary>
    /// Nodes are never moved, so an index stays valid until the next Parse or Clear. Removed nodes
    /// remain in place, flagged in IsRemoved.
    /// </summary>
    private JsonIndexNode[] _nodes = new JsonIndexNode[32];
    /// <summary>
    /// Counts tombstoned nodes, which still occupy slots and are included in _count.
    /// </summary>
    private int _removedCount;
    /// <summary>
    /// The flag is raised once removed nodes exceed a quarter of all stored nodes, e.g. 30 removed
    /// out of 100 gives 0.3.
    /// </summary>
    private const double CompactionThreshold = 0.25;
    private int _count;
    /// <summary>
    /// Set by ReplaceValue or RequestCompaction and cleared only by Clear.
    /// </summary>
    private bool _compactionPending;

    public int GetCount() => _count;
    private void SetCount(int value) => _count = value;

    public bool HasNodes() => this.GetCount() > 0;
    public bool GetCompactionPending() => _compactionPending;
    private void SetCompactionPending(bool value) => _compactionPending = value;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public JsonIndexNode GetNode(int index) => _nodes[index];

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear()
    {
        // The array and its capacity are kept; old entries beyond the count are simply overwritten
        // by later AddNode calls.
        this.SetCount(0);
        _removedCount = 0;
        this.SetCompactionPending(false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Parse(ReadOnlySpan<byte> span)
    {
        Clear();
        // Only an object or array root is indexed; a scalar, an unknown byte or blank input leaves
        // the count at zero, so FindPath then returns -1.
        var start = JsonExtensions.SkipWhitespace(span, 0);
        if (start >= span.Length) return;
        byte rootType;
        if (span[start] == '{')
        {
            rootType = 0;
        }
        else if (span[start] == '[')
        {
            rootType = 1;
        }
        else
        {
            return;
        }

        // The root is always node 0, which is where FindPath starts.
        var rootIdx = AddNode(new JsonIndexNode { KeyOffset = -1, KeyLength = 0, ValueOffset = start, Kind = rootType, Parent = -1, FirstChild = -1, NextSibling = -1 });
        int next;
        int end;
        if (rootType == 0) next = ParseObject(span, start, rootIdx, out end);
        else next = ParseArray(span, start, rootIdx, out end);
        _nodes[rootIdx].FirstChild = next;
        // Covers the opening bracket through the closing one, or up to the span end when the input
        // is cut short.
        _nodes[rootIdx].ValueLength = end - start;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ExpandNode(ReadOnlySpan<byte> span, int index)
    {
        var item = _nodes[index];
        // FirstChild == -1 on a container means an empty container or one reset by ReplaceValue. It is
        // parsed again from ValueOffset in the current span.
        if (item.FirstChild != -1 || item.IsRemoved) return; // Already parsed or tombstoned
        // Primitives and tombstoned nodes are left untouched; an empty container is re-parsed on
        // every call but adds no nodes.
        if (item.Kind != 0 && item.Kind != 1) return; // Only objects and arrays can have children lazily

        int next;
        int end;
        if (item.Kind == 0) next = ParseObject(span, item.ValueOffset, index, out end);
        else next = ParseArray(span, item.ValueOffset, index, out end);

        _nodes[index].FirstChild = next;
        // A length already set, for example by ReplaceValue, is kept; only a zero length is
        // recomputed from the parse.
        if (_nodes[index].ValueLength == 0)
        {
            _nodes[index].ValueLength = end - item.ValueOffset;
        }
    }

    /// <summary>
    /// Walks the parsed JSON structure to find the node addressed by a hierarchical path.
    /// </summary>
    /// <param name="span">The underlying raw byte array backing the loaded JSON slice.</param>
    /// <param name="path">A UTF-8 path whose parts name object properties or array indices.</param>
    /// <returns>The index of the node that was found; otherwise, -1.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int FindPath(ReadOnlySpan<byte> span, ReadOnlySpan<byte> path)
    {
        if (this.GetCount() == 0) return -1;

        // Room for 16 path parts on the stack.
        Span<Range> ranges = stackalloc Range[16];
        var partsCount = JsonExtensions.SplitPath(path, ranges);
        if (partsCount == 0) return -1;

        var parentIndex = 0;
        for (var i = 0; i < partsCount; i++)
        {
            var range = ranges[i];
            var len = path.Length;
            var start = (int)range.Start.GetOffset(len);
            var end = (int)range.End.GetOffset(len);
            var part = path.Slice(start, end - start);

            var item = _nodes[parentIndex];
            if (item.IsRemoved)
                return -1;

            // A container without children may have been emptied by ReplaceValue, so it is parsed
            // again before searching.
            if (item.FirstChild == -1)
            {
                if (item.Kind == 0 || item.Kind == 1)
                {
                    ExpandNode(span, parentIndex);
                    item = _nodes[parentIndex]; // get updated item struct since ExpandNode modifies it
                }
            }

            var foundIndex = -1;

            // Array positions count only live elements: with A, removed B, C, index 1 yields C. A
            // non-numeric part on an array, or any part on a primitive, finds nothing.
            if (item.Kind == 1 && JsonExtensions.TryParseIndex(part, out var arrIndex))
            {
                var iter = 0;
                var elem = item.FirstChild;
                while (elem != -1)
                {
                    var e = _nodes[elem];
                    if (!e.IsRemoved)
                    {
                        if (iter == arrIndex)
                        {
                            foundIndex = elem;
                            break;
                        }
                        iter++;
                    }
                    elem = e.NextSibling;
                }
            }
            else if (item.Kind == 0)
            {
                var prop = item.FirstChild;
                while (prop != -1)
                {
                    var e = _nodes[prop];
                    if (!e.IsRemoved)
                    {
                        // The key slice holds the raw bytes between the quotes with no unescaping;
                        // with duplicate keys the first live one in document order wins.
                        var keySpan = span.Slice(e.KeyOffset, e.KeyLength);
                        if (ElleVia.Memory.Buffer.Equals<byte>(keySpan, part, false))
                        {
                            foundIndex = prop;
                            break;
                        }
                    }
                    prop = e.NextSibling;
                }
            }

            if (foundIndex == -1)
                return -1;

            parentIndex = foundIndex;
        }

        return parentIndex;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ShiftOffsets(int offset, int shiftBy)
    {
        // Nodes starting after the edit move by shiftBy; a container starting before and ending
        // after it changes length, e.g. offset 10 length 20 with an edit at 15 and shiftBy 3
        // becomes length 23. A node starting exactly at the offset is neither moved nor resized,
        // and removed nodes keep stale offsets.
        if (shiftBy == 0) return;
        for (var i = 0; i < this.GetCount(); i++)
        {
            if (_nodes[i].IsRemoved) continue;

            if (_nodes[i].KeyOffset > offset)
                _nodes[i].KeyOffset += shiftBy;

            if (_nodes[i].ValueOffset > offset)
                _nodes[i].ValueOffset += shiftBy;
            // A container holding the edited bytes grows or shrinks with them.
            else if (_nodes[i].ValueOffset < offset && _nodes[i].ValueOffset + _nodes[i].ValueLength > offset)
                _nodes[i].ValueLength += shiftBy;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ReplaceValue(int index, int length, byte type)
    {
        // The whole old subtree is tombstoned, and FirstChild is cleared so ExpandNode can
        // re-parse if the new value is a container.
        var oldChild = _nodes[index].FirstChild;
        Tombstone(oldChild);

        _nodes[index].FirstChild = -1;
        _nodes[index].ValueLength = length;
        _nodes[index].Kind = type;

        // The ratio divides by all stored nodes, including removed ones.
        if (this.GetCount() > 0 && (double)_removedCount / this.GetCount() > CompactionThreshold)
        {
            SetCompactionPending(true);
        }
    }

    /// <summary>
    /// Classifies a JSON value by its first byte.
    /// </summary>
    /// <param name="span">The underlying UTF-8 array container.</param>
    /// <returns>0 for JSON Object ('{'), 1 for JSON Array ('['), 2 for quoted string, 3 for raw atomic primitive (digits/decimals), 4 for Boolean literals, or 5 for null or an empty slice.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte GetKind(ReadOnlySpan<byte> span)
    {
        // Uses the same table as GetKindAt; digits, '-' and any unexpected byte all fall into 3.
        if (span.IsEmpty) return 5;
        return span[0] switch
        {
            (byte)'{' => 0,
            (byte)'[' => 1,
            (byte)'\"' => 2,
            (byte)'t' or (byte)'f' => 4,
            (byte)'n' => 5,
            _ => 3
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int ParseObject(ReadOnlySpan<byte> span, int off, int parentIndex, out int finalOff)
    {
        // Expects span[off] to be '{'. Commas are skipped wherever they appear; parsing stops at
        // '}', at a non-quote where a key should be, at a missing colon or at the span end, and
        // finalOff marks that stopping point. Returns the first child index, or -1 for none.
        off++; // skip '{'
        var first = -1;
        var prev = -1;

        while (true)
        {
            off = JsonExtensions.SkipWhitespace(span, off);
            if (off >= span.Length)
            {
                finalOff = off;
                break;
            }
            if (span[off] == '}')
            {
                finalOff = off + 1;
                break;
            }
            if (span[off] == ',')
            {
                off++;
                continue;
            }
            if (span[off] != '\"')
            {
                finalOff = off;
                break;
            }

            var keyStart = off + 1;
            JsonExtensions.ReadString(span, off, out var quoteEnd);
            // The length excludes the closing quote at quoteEnd - 1: a key "ab" opening at 5 gives
            // keyStart 6, and a quoteEnd of 9 gives length 2.
            var keyLen = quoteEnd - 1 - keyStart;

            off = JsonExtensions.SkipWhitespace(span, quoteEnd);
            if (off >= span.Length || span[off] != ':')
            {
                finalOff = off;
                break;
            }
            off++; // skip ':'
            off = JsonExtensions.SkipWhitespace(span, off);

            var valType = GetKindAt(span, off);

            // Each node is added before its children, so a parent always has a smaller index than
            // its descendants.
            var idx = AddNode(new JsonIndexNode
            {
                KeyOffset = keyStart,
                KeyLength = keyLen,
                ValueOffset = off,
                Kind = valType,
                Parent = parentIndex,
                FirstChild = -1,
                NextSibling = -1
            });

            // Builds the singly linked sibling chain in document order.
            if (first == -1) first = idx;
            if (prev != -1) _nodes[prev].NextSibling = idx;
            prev = idx;

            int end;
            if (valType == 0)
            {
                // Recursion depth follows the nesting depth of the JSON.
                var child = ParseObject(span, off, idx, out end);
                _nodes[idx].FirstChild = child;
            }
            else if (valType == 1)
            {
                var child = ParseArray(span, off, idx, out end);
                _nodes[idx].FirstChild = child;
            }
            else
            {
                // Scalar length comes from SkipValue.
                JsonExtensions.SkipValue(span, off, out var valueEnd);
                // primitive; its child index stays -1.
                var valueLen = valueEnd - off;
                _nodes[idx].ValueLength = valueLen;
                off = valueEnd;
                continue;
            }

            // Container length runs from its opening bracket to the offset just past where its
            // parse stopped.
            _nodes[idx].ValueLength = end - off;
            off = end;
        }

        return first;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int ParseArray(ReadOnlySpan<byte> span, int off, int parentIndex, out int finalOff)
    {
        // Same scan as ParseObject without keys or colons; elements get KeyOffset -1.
        off++; // skip '['
        var first = -1;
        var prev = -1;

        while (true)
        {
            off = JsonExtensions.SkipWhitespace(span, off);
            if (off >= span.Length)
            {
                finalOff = off;
                break;
            }
            if (span[off] == ']')
            {
                finalOff = off + 1;
                break;
            }
            if (span[off] == ',')
            {
                off++;
                continue;
            }

            // Kind is taken from the first byte of each element.
            var valType = GetKindAt(span, off);

            var idx = AddNode(new JsonIndexNode
            {
                KeyOffset = -1,
                KeyLength = 0,
                ValueOffset = off,
                Kind = valType,
                Parent = parentIndex,
                FirstChild = -1,
                NextSibling = -1
            });

            if (first == -1) first = idx;
            if (prev != -1) _nodes[prev].NextSibling = idx;
            prev = idx;

            int end;
            if (valType == 0)
            {
                var child = ParseObject(span, off, idx, out end);
                _nodes[idx].FirstChild = child;
            }
            else if (valType == 1)
            {
                var child = ParseArray(span, off, idx, out end);
                _nodes[idx].FirstChild = child;
            }
            else
            {
                JsonExtensions.SkipValue(span, off, out var valueEnd);
                var valueLen = valueEnd - off;
                _nodes[idx].ValueLength = valueLen;
                off = valueEnd;
                continue;
            }

            _nodes[idx].ValueLength = end - off;
            off = end;
        }

        return first;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte GetKindAt(ReadOnlySpan<byte> span, int off)
    {
        // Reading past the end classifies as 5, the same as null.
        if (off >= span.Length) return 5;
        return span[off] switch
        {
            (byte)'{' => 0,
            (byte)'[' => 1,
            (byte)'\"' => 2,
            (byte)'t' or (byte)'f' => 4,
            (byte)'n' => 5,
            _ => 3
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Tombstone(int firstChild)
    {
        while (firstChild != -1)
        {
            // Taken by ref so the flag is written into the array itself. Nodes already removed are
            // neither recounted nor descended into, so _removedCount stays exact across repeated
            // calls on overlapping subtrees.
            ref var item = ref _nodes[firstChild];
            if (!item.IsRemoved)
            {
                item.IsRemoved = true;
                _removedCount++;
                Tombstone(item.FirstChild);
            }
            firstChild = item.NextSibling;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int AddNode(in JsonIndexNode item)
    {
        // Capacity doubles (32, 64, 128…); existing indices keep their positions, so stored links
        // stay valid.
        if (this.GetCount() == _nodes.Length)
        {
            Array.Resize(ref _nodes, _nodes.Length * 2);
        }
        _nodes[this.GetCount()] = item;
        // The new node's index is its slot, before the count is raised.
        var ix = this.GetCount();
        this.SetCount(ix + 1);
        return ix;
    }

    /// <summary>
    /// Raises the flag regardless of the removed ratio.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RequestCompaction() => SetCompactionPending(true);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int CountChildren(int index)
    {
        // Counts only live direct children; a primitive, an empty container or one whose children
        // were cleared gives 0, since no expansion happens here.
        var count = 0;
        var child = _nodes[index].FirstChild;
        while (child != -1)
        {
            var item = _nodes[child];
            if (!item.IsRemoved) count++;
            child = item.NextSibling;
        }
        return count;
    }
}
