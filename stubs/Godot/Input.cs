// Stands in for the Godot 4 engine's C# API (GodotSharp): Input and the input events.
namespace Godot;

public enum Key : long
{
    None = 0,
    Minus = 45,
    Key2 = 50,
    A = 65,
    D = 68,
    S = 83,
    W = 87,
    Z = 90,
    Left = 4194319,
    Up = 4194320,
    Right = 4194321,
    Down = 4194322,
    Shift = 4194325
}

public enum MouseButton : long
{
    Left = 1,
    Right = 2,
    WheelUp = 4,
    WheelDown = 5
}

public class InputEvent : Resource { }

public class InputEventFromWindow : InputEvent { }

public class InputEventWithModifiers : InputEventFromWindow
{
    public bool ShiftPressed { get; set; }
}

public class InputEventKey : InputEventWithModifiers
{
    public Key Keycode { get; set; }
    public Key PhysicalKeycode { get; set; }
    public bool Pressed { get; set; }
    public long Unicode { get; set; }
}

public class InputEventMouse : InputEventWithModifiers
{
    public Vector2 Position { get; set; }
}

public class InputEventMouseButton : InputEventMouse
{
    public MouseButton ButtonIndex { get; set; }
    public bool Pressed { get; set; }
}

public class InputEventMouseMotion : InputEventMouse
{
    public Vector2 Relative { get; set; }
}

public static class Input
{
    // The host passes events straight to the node's _Input and feeds Input no state, so no key is held.
    public static bool IsKeyPressed(Key keycode) => false;

    public static bool IsPhysicalKeyPressed(Key keycode) => false;
}
