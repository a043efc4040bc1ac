/// <summary>
/// Three int arrays, dx, dy and idImg, for one effect frame, with no behaviour.
/// </summary>
public class EffectFrame
{
    public int[] dx;
    public int[] dy;
    public int[] idImg;
}
