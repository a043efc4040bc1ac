using System.Collections.Generic;

/// <summary>
/// The client's list of objects, in insertion order.
/// </summary>
public class MyVector
{
    private readonly List<object> items = new List<object>();

    public MyVector()
    {
    }

    public MyVector(string name)
    {
    }

    public void addElement(object o)
    {
        items.Add(o);
    }

    /// <summary>
    /// An index outside the list gives null: the handlers look up entries by indexes the server
    /// sends and test the result for null.
    /// </summary>
    public object elementAt(int index)
    {
        if (index < 0 || index >= items.Count)
            return null;
        return items[index];
    }

    public void insertElementAt(object o, int index)
    {
        items.Insert(index, o);
    }

    public void removeAllElements()
    {
        items.Clear();
    }

    public void removeElement(object o)
    {
        items.Remove(o);
    }

    public void removeElementAt(int index)
    {
        items.RemoveAt(index);
    }

    public void setElementAt(object o, int index)
    {
        items[index] = o;
    }

    public int size()
    {
        return items.Count;
    }
}
