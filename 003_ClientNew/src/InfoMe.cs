using System;

public class InfoMe
{
    public int[][] charId;
    public int cmx;
    public int cmy;
    public bool isDone;
    public bool isUpdate;
    public MyVector vInfo = new MyVector();

    public void addInfo(string info)
    {
        addInfo(info, 0);
    }

    public void addInfo(string info, int type)
    {
        // Messages queue up and are shown one after another.
        vInfo.addElement(new Info { text = info, type = type });
        isUpdate = true;
        isDone = false;
    }

    public void addInfoWithChar(string info, Char ch, bool flag)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// One message of addInfo and its kind.
    /// </summary>
    public class Info
    {
        public string text;
        public int type;
    }
}
