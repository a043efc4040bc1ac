/// <summary>
/// The constructor keeps none of its arguments, so template starts null.
/// </summary>
public class EffectChar
{
    public EffectTemplate template;

    public EffectChar(sbyte value1, int value2, int value3, short value4)
    {
    }
}
