using System;

public class MyVector
{
    public MyVector()
    {
    }

    public MyVector(string text)
    {
    }

    public void addElement(object skill)
    {
        throw new NotImplementedException();
    }

    public object elementAt(int i)
    {
        throw new NotImplementedException();
    }

    public void insertElementAt(object member2, int i)
    {
        throw new NotImplementedException();
    }

    public void removeAllElements()
    {
        throw new NotImplementedException();
    }

    public void removeElement(object member3)
    {
        throw new NotImplementedException();
    }

    public void removeElementAt(int i)
    {
        throw new NotImplementedException();
    }

    public void setElementAt(object skill, int i)
    {
        throw new NotImplementedException();
    }

    public int size()
    {
        throw new NotImplementedException();
    }
}
