/// <summary>
/// Plain record for a mob template: HP as a long, a name, EffectData and short or sbyte settings.
/// </summary>
public class MobTemplate
{
    public short attackServerEffectId;
    public short dartType;
    public EffectData data;
    public short dieServerEffectId;
    public short groundEffectId;
    public long hp;
    public short mobTemplateId;
    public string name;
    public short rangeMove;
    public sbyte screenShock;
    public short speed;
    public short type;
}
