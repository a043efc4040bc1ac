/// <summary>
/// A plain holder for four integers: h, w, x0 and y0.
/// </summary>
public class ImageInfo
{
    public int h;
    public int w;
    public int x0;
    public int y0;
}
