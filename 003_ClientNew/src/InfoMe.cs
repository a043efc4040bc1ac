using System;

public class InfoMe
{
    public int[][] charId;
    public int cmx;
    public int cmy;
    public bool isDone;
    public bool isUpdate;

    public void addInfo(string text)
    {
        throw new NotImplementedException();
    }

    public void addInfo(string arg, int value)
    {
        throw new NotImplementedException();
    }

    public void addInfoWithChar(string arg, Char char2, bool flag)
    {
        throw new NotImplementedException();
    }
}
