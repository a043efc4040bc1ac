/*
 * Checks the pool's reference counting, its refusal of unregistered types, and LockObject's
 * exclusive scopes. Buffer is registered by TestSetup's module initializer.
 */
using ElleVia.Extensions;
using ElleVia.Pool;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.Tests;

public class PoolTests
{
    [Fact]
    public void Disposed_object_returns_to_the_pool_only_when_its_last_reference_goes()
    {
        var buffer = ObjectPool.Rent<Buffer>();
        buffer.Append("data"u8);
        buffer.IncrementRef();

        // Because of the extra reference, this Dispose only lowers the count to one and keeps the
        // four bytes.
        buffer.Dispose();
        Assert.Equal(1, buffer.RefCount);
        Assert.Equal(4, buffer.Size);

        buffer.Dispose();
        Assert.Equal(0, buffer.Size);
        var again = ObjectPool.Rent<Buffer>();
        Assert.Same(buffer, again);
        Assert.Equal(1, again.RefCount);
        again.Dispose();
    }

    [Fact]
    public void Rent_of_an_unregistered_type_fails()
    {
        // This LockObject form is never registered, unlike the List<int> form in the next test.
        Assert.Throws<InvalidOperationException>(() => ObjectPool.Rent<LockObject<string>>());
    }

    [Fact]
    public void LockObject_scopes_serialize_access_to_the_attached_instance()
    {
        DIExtensions.SetModelT<LockObject<List<int>>>();
        using var guarded = ObjectPool.Rent<LockObject<List<int>>>().Attach(new List<int>());

        Parallel.For(0, 4, _ =>
        {
            for (var i = 0; i < 1000; i++)
            {
                using var scope = guarded.Acquire();
                scope.Value.Add(i);
            }
        });

        using var check = guarded.Acquire();
        // Four workers add 1000 items each, so any lost update would leave fewer than 4000.
        Assert.Equal(4000, check.Value.Count);
    }
}
