/// <summary>
/// Plain record of an end position, xEnd and yEnd, as ints.
/// </summary>
public class MovePoint
{
    public int xEnd;
    public int yEnd;
}
