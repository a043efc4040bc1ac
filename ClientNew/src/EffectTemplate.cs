/// <summary>
/// A data holder with a single integer type and no behaviour.
/// </summary>
public class EffectTemplate
{
    public int type;
}
