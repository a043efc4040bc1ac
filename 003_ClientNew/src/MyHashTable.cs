using System;
using RALDARO.ClientNew.Infrastructure.Collections;

public class MyHashTable
{
    public bool containsKey(object obj)
    {
        throw new NotImplementedException();
    }

    public void put(object obj, object frames)
    {
        throw new NotImplementedException();
    }

    public void remove(object key)
    {
        throw new NotImplementedException();
    }
}
