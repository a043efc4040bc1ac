/// <summary>
/// A plain data holder whose fields default to 0 or null.
/// </summary>
public class TopInfo
{
    public short body;
    public short headICON;
    public short headID;
    public string info;
    public string info2;
    public short leg;
    public string name;
    public int pId;
    public int rank;
}
