/// <summary>
/// Plain record of a flag value, cflag, and its image id.
/// </summary>
public class PKFlag
{
    public sbyte cflag;
    public short IDimageFlag;
}
