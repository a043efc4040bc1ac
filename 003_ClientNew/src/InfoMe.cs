using System;

public class InfoMe
{
    public int[][] charId;
    public int cmx;
    public int cmy;
    public bool isDone;
    public bool isUpdate;

    public void addInfo(string info)
    {
        throw new NotImplementedException();
    }

    public void addInfo(string info, int type)
    {
        throw new NotImplementedException();
    }

    public void addInfoWithChar(string info, Char ch, bool flag)
    {
        throw new NotImplementedException();
    }
}
