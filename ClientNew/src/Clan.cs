/// <summary>
/// Plain clan data: identity, leader, slogan, member counts, level, points and date, with no
/// behaviour.
/// </summary>
public class Clan
{
    public int clanPoint;
    public short currMember;
    public int date;
    public int ID;
    public short imgID;
    public string leaderName;
    public short level;
    public short maxMember;
    public string name;
    public string slogan;
    public string totalExp;
}
