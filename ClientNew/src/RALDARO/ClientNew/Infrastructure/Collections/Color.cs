namespace RALDARO.ClientNew.Infrastructure.Collections;

/// <summary>
/// An RGBA colour with channels from 0 to 1, cast explicitly to Godot's colour where the engine
/// needs one.
/// </summary>
public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static explicit operator global::Godot.Color(Color c) => new global::Godot.Color(c.r, c.g, c.b, c.a);
}
