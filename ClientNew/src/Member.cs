/// <summary>
/// A clan member's id, name, head, body and leg parts, points, donations, role and join time.
/// </summary>
public class Member
{
    public short body;
    public int clanPoint;
    public int curClanPoint;
    public int donate;
    public string exp;
    public short head;
    public short headICON;
    public int ID;
    public string joinTime;
    public short leg;
    public string name;
    public int receive_donate;
    public sbyte role;
}
