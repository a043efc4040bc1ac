// Stands in for the Godot 4 engine's C# API (GodotSharp): Node, CanvasItem and Control. There is no
// renderer: a CanvasItem records its draw calls in DrawCalls for the host and tests to read.
namespace Godot;

public class Node : GodotObject
{
    public enum InternalMode : long
    {
        Disabled = 0
    }

    private readonly List<Node> _children = new();
    private Node? _parent;

    public virtual void _Ready() { }

    public virtual void _Process(double delta) { }

    public virtual void _Input(InputEvent @event) { }

    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        node._parent?._children.Remove(node);
        node._parent = this;
        _children.Add(node);
    }

    /// <summary>Frees the node and its children with the next deferred calls, as Godot does at the end of the frame.</summary>
    public void QueueFree() => Callable.From(Free).CallDeferred();

    private void Free()
    {
        foreach (var child in _children.ToArray()) child.Free();
        _parent?._children.Remove(this);
        _parent = null;
        Dispose();
    }
}

public enum HorizontalAlignment : long
{
    Left = 0
}

/// <summary>One recorded draw call: the CanvasItem method's name and its arguments.</summary>
public sealed record DrawCall(string Method, params object?[] Args);

public class CanvasItem : Node
{
    public const int NotificationDraw = 30;

    public enum TextureFilterEnum : long
    {
        LinearWithMipmaps = 4
    }

    public TextureFilterEnum TextureFilter { get; set; }

    /// <summary>Host hook, not Godot API: the calls the last _Draw made, in order.</summary>
    public List<DrawCall> DrawCalls { get; } = new();

    public virtual void _Draw() { }

    // The host draws every frame, so a queued redraw needs no record.
    public void QueueRedraw() { }

    /// <summary>NotificationDraw drops the previous drawing and runs _Draw, as the engine's redraw does.</summary>
    private protected override void OnEngineNotification(int what)
    {
        if (what != NotificationDraw) return;
        DrawCalls.Clear();
        _Draw();
    }

    public void DrawRect(Rect2 rect, Color color, bool filled = true, float width = -1f, bool antialiased = false) =>
        DrawCalls.Add(new DrawCall(nameof(DrawRect), rect, color, filled, width));

    public void DrawTextureRect(Texture2D texture, Rect2 rect, bool tile, Color? modulate = null, bool transpose = false) =>
        DrawCalls.Add(new DrawCall(nameof(DrawTextureRect), texture, rect, tile, modulate, transpose));

    public void DrawTextureRectRegion(Texture2D texture, Rect2 rect, Rect2 srcRect, Color? modulate = null, bool transpose = false, bool clipUV = true) =>
        DrawCalls.Add(new DrawCall(nameof(DrawTextureRectRegion), texture, rect, srcRect, modulate, transpose));

    public void DrawString(Font font, Vector2 pos, string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1f, int fontSize = 16, Color? modulate = null) =>
        DrawCalls.Add(new DrawCall(nameof(DrawString), font, pos, text, alignment, width, fontSize, modulate));
}

public class Control : CanvasItem
{
    public enum MouseFilterEnum : long
    {
        Ignore = 2
    }

    public Vector2 CustomMinimumSize { get; set; }
    public MouseFilterEnum MouseFilter { get; set; }
}
