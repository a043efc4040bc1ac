/// <summary>
/// Plain record of a point: id, type byte, and short x and y coordinates.
/// </summary>
public class Point
{
    public int id;
    public sbyte type;
    public short x;
    public short y;
}
