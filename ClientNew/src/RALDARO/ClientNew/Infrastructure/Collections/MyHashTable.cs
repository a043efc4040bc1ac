using System.Collections.Generic;

namespace RALDARO.ClientNew.Infrastructure.Collections;

/// <summary>
/// A key-value table. put on an existing key replaces its value.
/// </summary>
public class MyHashTable
{
    private readonly Dictionary<object, object> h = new Dictionary<object, object>();

    public void put(object k, object v)
    {
        h[k] = v;
    }

    /// <summary>The value put under k, or null.</summary>
    public object get(object k)
    {
        h.TryGetValue(k, out object v);
        return v;
    }

    public bool containsKey(object k)
    {
        return h.ContainsKey(k);
    }

    public void remove(object k)
    {
        h.Remove(k);
    }
}
