using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using ElleVia.Extensions;
using ElleVia.Pool;

namespace ElleVia.Model;

/// <summary>
/// Binary record in a pooled buffer: a 12-byte header, an offset table of FieldCount int32 entries
/// relative to the record base, then one [Length int32 | Data] block per field. A nested record
/// lives inside a field payload of its parent and shares the parent's buffer.
/// </summary>
public class LayoutModel : PooledObject
{
    #region Layout Format

    private const int MagicNumber = 0x4643554C;
    private const int HeaderSize = 12; // [Magic(4) | Version(4) | FieldCount(4)]
    private const int Version = 10000;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int GetBaseOffset()
    {
        ArgumentNullException.ThrowIfNull(Buffer, nameof(Buffer));

        // A negative parentOffset marks a top-level record, which starts at byte 0.
        if (parentOffset < 0)
        {
            return 0;
        }

        // OffsetTable resides at the end of Header
        // Header + HeaderSize + (childIndex * 4)
        var offsetReferenceIndex = parentOffset + HeaderSize + childIndex * 4;
        // Example: for a parent at 0 with 3 fields, child 1's offset is stored at 16. Its initial
        // value is 28, so the child's header starts at 32.
        var localOffset = Buffer.Read<int>(offsetReferenceIndex);

        // Skip the 4-byte length prefix of the field that holds this layout
        return parentOffset + localOffset + 4;
    }

    #endregion

    #region Buffer Operations

    private Memory.Buffer? backingBuffer;
    protected uint _totalFields;

    public Memory.Buffer? Buffer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => backingBuffer;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private set => backingBuffer = value;
    }
    
    /// <summary>
    /// Writes the layout header, the field offset table and zero field lengths into the buffer.
    /// Can be called multiple times to reset the instance using a new or existing buffer
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void WriteHeader()
    {
        if (Buffer == null)
        {
            return;
        }

        // A nested record is its parent field's payload: the field is resized to the empty layout
        // first, so the parent's later fields move instead of being overwritten.
        if (parentOffset >= 0)
        {
            var payloadLength = Buffer.Read<int>(GetBaseOffset() - 4);
            var diff = HeaderSize + (int) _totalFields * 8 - payloadLength;
            if (diff > 0)
                Buffer.Shift(GetBaseOffset() + payloadLength, diff);
            else
                Buffer.Unshift(GetBaseOffset() + payloadLength, -diff);
            // Every enclosing record's field grows with it, up to the top-level record.
            for (var layout = this; layout.parentOffset >= 0; layout = layout.parent!)
            {
                Buffer.Write(layout.GetBaseOffset() - 4, Buffer.Read<int>(layout.GetBaseOffset() - 4) + diff, true);
                ShiftFieldOffsets(layout.parentOffset, layout.childIndex, diff);
            }
        }

        Buffer.Write(GetBaseOffset(), MagicNumber, true);
        Buffer.Write(GetBaseOffset() + 4, Version, true);
        // Each write recomputes the base, which for a nested record means reading the parent's
        // table.
        Buffer.Write(GetBaseOffset() + 8, (int) _totalFields, true);

        // write an offset table for constant-time field lookup within its own layout
        for (uint fieldIndex = 0; fieldIndex < _totalFields; fieldIndex++)
        {
            // order: 12+(fieldIndex)*4
            var offsetIndex = GetBaseOffset() + HeaderSize + (int) fieldIndex * 4;

            // remember that data block consists of (Length | Data) consecutive ranges
            var fieldOffset = HeaderSize + (int) _totalFields * 4 + (int) fieldIndex * 4;

            Buffer.Write(offsetIndex, fieldOffset, true);
        }

        // Initialize Length values to 0
        for (uint fieldIndex = 0; fieldIndex < _totalFields; fieldIndex++)
        {
            var lengthIndex = GetBaseOffset() + HeaderSize + (int) _totalFields * 4 + (int) fieldIndex * 4;

            Buffer.Write(lengthIndex, 0, true);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Attach()
    {
        // The no-argument form always produces a standalone top-level record.
        childIndex = -1;
        parentOffset = -1;

        if (Buffer == null)
        {
            Buffer = ObjectPool.Rent<Memory.Buffer>();
        }

        Buffer.Reset();
        WriteHeader();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Attach(Memory.Buffer newBuffer)
    {
        ArgumentNullException.ThrowIfNull(newBuffer);

        // Only a top-level record holds a reference on its buffer. Nested records share the
        // parent's buffer without changing its count.
        if (parentOffset < 0 && Buffer != newBuffer)
        {
            Buffer?.Dispose();
            newBuffer?.IncrementRef();
        }

        Buffer = newBuffer;

        // An existing header with matching magic, version and field count is kept along with its
        // data. Anything else is overwritten with a fresh empty layout.
        if (Buffer.Size >= GetBaseOffset() + HeaderSize &&
            ReadMagic(GetBaseOffset()) == MagicNumber &&
            ReadVersion(GetBaseOffset()) == Version &&
            ReadFieldCount(GetBaseOffset()) == _totalFields)
        {
            return;
        }

        WriteHeader();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected ReadOnlySpan<byte> GetFieldSpan(uint fieldIndex)
    {
        if (Buffer == null || Buffer.IsEmpty)
        {
            return ReadOnlySpan<byte>.Empty;
        }

        // Offset(OffsetTable[FieldIndex]) | Length (4) | Data (...)
        var offsetIndex = GetBaseOffset() + HeaderSize + (int) fieldIndex * 4;
        // Table entries are relative to the record base.
        var offset = GetBaseOffset() + Buffer.Read<int>(offsetIndex);
        var length = Buffer.Read<int>(offset);

        return Buffer.AsSpan(offset + 4, length);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected T GetField<T>(uint fieldIndex) where T : unmanaged
    {
        if (Buffer == null || Buffer.IsEmpty)
        {
            return default;
        }

        var offsetIndex = GetBaseOffset() + HeaderSize + (int) fieldIndex * 4;
        var offset = GetBaseOffset() + Buffer.Read<int>(offsetIndex);

        // Reads sizeof(T) bytes at the payload start without checking the stored length, so the
        // field must hold a T.
        return Buffer.Read<T>(offset + 4);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected unsafe void SetField<T>(uint fieldIndex, T value) where T : unmanaged
    {
        // The parameter is a local copy, so its bytes can be viewed directly for the duration of
        // the call.
        var valueSpan = new ReadOnlySpan<byte>(&value, sizeof(T));

        SetFieldSpan(fieldIndex, valueSpan);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void SetFieldSpan(uint fieldIndex, ReadOnlySpan<byte> newPayload)
    {
        if (Buffer == null)
        {
            return;
        }

        // Offset(OffsetTable[FieldIndex]) | Length (4) | Data (...)
        var offsetIndex = GetBaseOffset() + HeaderSize + (int) fieldIndex * 4;
        var offset = GetBaseOffset() + Buffer.Read<int>(offsetIndex);
        var length = Buffer.Read<int>(offset);

        var diff = newPayload.Length - length;

        if (diff != 0)
        {
            // The payload grows or shrinks at its end, so this field's own offset does not change.
            var insertOffset = offset + 4 + length;

            // if Buffer is a view, and has a part of itself to its sibling,
            // this will properly shift its contents
            if (diff > 0)
            {
                Buffer.Shift(insertOffset, diff);
            }
            else
            {
                Buffer.Unshift(insertOffset, -diff);
            }

            // Payloads are laid out in field order, so only fields after this one move. Example:
            // growing field 0 from 0 to 8 bytes moves field 1 from 24 to 32.
            ShiftFieldOffsets(GetBaseOffset(), (int) fieldIndex, diff);

            // Notify parent of size change if we're nested
            for (var layout = this; layout.parentOffset >= 0; layout = layout.parent!)
            {
                // This record sits inside its parent's field, so that field's length and the
                // parent's later fields move by the same amount, and so on up every enclosing
                // record.
                Buffer.Write(layout.GetBaseOffset() - 4, Buffer.Read<int>(layout.GetBaseOffset() - 4) + diff, true);
                ShiftFieldOffsets(layout.parentOffset, layout.childIndex, diff);
            }
        }

        // The length is written after the move; offset lies before the insert point and is
        // unchanged.
        Buffer.Write(offset, newPayload.Length, true);
        Buffer.Write(offset + 4, newPayload, true);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void GetChildLayout<T>(uint childIndex, ref T? child) where T : LayoutModel
    {
        // Reuse existing child if already bound to this parent and field
        if (child != null && child.Buffer == Buffer && child.parentOffset == GetBaseOffset())
        {
            return;
        }

        child ??= ObjectPool.Rent<T>();

        // Set up ownership link
        child.childIndex = (int) childIndex;
        child.parentOffset = GetBaseOffset();
        child.parent = this;

        // With parentOffset set, Attach leaves the buffer's reference count alone.
        child.Attach(Buffer!); // do not null check as we're passing the requested object
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ShiftFieldOffsets(int offset, int fieldIndex, int shiftDelta)
    {
        // Shift the offsets of all fields that follow the changed one
        var totalFields = ReadFieldCount(offset);

        for (var siblingField = fieldIndex + 1; siblingField < totalFields; siblingField++)
        {
            var offsetIndex = offset + HeaderSize + siblingField * 4;
            var offsetValue = Buffer!.Read<int>(offsetIndex);

            Buffer.Write(offsetIndex, offsetValue + shiftDelta, true);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int ReadMagic(int offset)
    {
        // Without a buffer these return 0, which never passes the magic check.
        return Buffer?.Read<int>(offset) ?? 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int ReadVersion(int offset)
    {
        return Buffer?.Read<int>(offset + 4) ?? 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int ReadFieldCount(int offset)
    {
        return Buffer?.Read<int>(offset + 8) ?? 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected internal override void Reset()
    {
        if (backingBuffer != null)
        {
            // Nested records only drop their view; the top-level owner releases the buffer.
            if (parentOffset < 0)
            {
                backingBuffer.Dispose();
            }

            backingBuffer = null;
        }

        childIndex = -1;
        parentOffset = -1;
        parent = null;
    }

    private int childIndex = -1;
    private int parentOffset = -1;
    private LayoutModel? parent;

    #endregion
}

public class LayoutModel<T> : LayoutModel, IDisposable
    where T : LayoutModel<T>
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Dispose()
    {
        // T is the concrete record type itself, so the cast holds and the pool receives the
        // instance under that type.
        ObjectPool.Return((T) this);
    }
}
