// Stands in for the Godot 4 engine's C# API (GodotSharp): Input and the input events. Input keeps
// the key and mouse-button state from the events the host passes to ParseInputEvent.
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
    None = 0,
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
    private static readonly object Gate = new();
    private static readonly HashSet<Key> Keys = new();
    private static readonly HashSet<Key> PhysicalKeys = new();
    private static readonly HashSet<MouseButton> Buttons = new();

    /// <summary>
    /// Updates the pressed keys and buttons from the event. With no scene tree here, the host
    /// passes the event on to the node's _Input itself.
    /// </summary>
    public static void ParseInputEvent(InputEvent @event)
    {
        lock (Gate)
        {
            if (@event is InputEventKey key)
            {
                Set(Keys, key.Keycode, key.Pressed);
                Set(PhysicalKeys, key.PhysicalKeycode, key.Pressed);
            }
            else if (@event is InputEventMouseButton button)
            {
                Set(Buttons, button.ButtonIndex, button.Pressed);
            }
        }
    }

    // Key.None and MouseButton.None name no key or button, so they are never held.
    private static void Set<T>(HashSet<T> set, T item, bool pressed) where T : struct, Enum
    {
        if (Convert.ToInt64(item) == 0) return;
        if (pressed) set.Add(item);
        else set.Remove(item);
    }

    public static bool IsKeyPressed(Key keycode)
    {
        lock (Gate) return Keys.Contains(keycode);
    }

    public static bool IsPhysicalKeyPressed(Key keycode)
    {
        lock (Gate) return PhysicalKeys.Contains(keycode);
    }

    public static bool IsMouseButtonPressed(MouseButton button)
    {
        lock (Gate) return Buttons.Contains(button);
    }
}
