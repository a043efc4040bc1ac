// Stands in for the Godot 4 engine's C# API (GodotSharp): object base types, Variant, StringName,
// Callable with its deferred-call queue, the value types and Error.
using System.Collections.Concurrent;

namespace Godot;

public class GodotObject : IDisposable
{
    private bool _freed;

    /// <summary>False once the object was freed or disposed.</summary>
    public static bool IsInstanceValid(GodotObject? instance) => instance != null && !instance._freed;

    public virtual void _Notification(int what) { }

    /// <summary>Sends a notification: the engine's own handling first, then the script's _Notification.</summary>
    public void Notification(int what, bool reversed = false)
    {
        OnEngineNotification(what);
        _Notification(what);
    }

    private protected virtual void OnEngineNotification(int what) { }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) => _freed = true;
}

public class RefCounted : GodotObject { }

public class Resource : RefCounted { }

public sealed class StringName
{
    private readonly string _name;

    public StringName(string name) => _name = name ?? string.Empty;

    public static implicit operator StringName(string from) => new(from);

    public override string ToString() => _name;
}

/// <summary>Only carried through Callable.CallDeferred, which the client calls without arguments.</summary>
public readonly struct Variant { }

public readonly struct Callable
{
    // Filled from any thread, emptied on the host's main thread once per frame.
    private static readonly ConcurrentQueue<Action> Deferred = new();

    private readonly Action _action;

    private Callable(Action action) => _action = action;

    public static Callable From(Action action) => new(action);

    public void CallDeferred(params Variant[] args)
    {
        if (_action != null) Deferred.Enqueue(_action);
    }

    /// <summary>
    /// Host hook, not Godot API: runs the queued deferred calls, as the engine does at the end of a
    /// frame, including calls queued while it runs. A call that throws is reported and the rest
    /// still run. Returns how many ran.
    /// </summary>
    public static int FlushDeferred()
    {
        int count = 0;
        while (Deferred.TryDequeue(out var action))
        {
            count++;
            try { action(); }
            catch (Exception ex) { GD.PrintErr($"Deferred call failed: {ex}"); }
        }
        return count;
    }
}

public struct Vector2
{
    public float X;
    public float Y;

    public Vector2(float x, float y)
    {
        X = x;
        Y = y;
    }

    public override string ToString() => $"({X}, {Y})";
}

public struct Rect2
{
    public Vector2 Position;
    public Vector2 Size;

    public Rect2(Vector2 position, Vector2 size)
    {
        Position = position;
        Size = size;
    }

    public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height)) { }

    public override string ToString() => $"[P: {Position}, S: {Size}]";
}

public struct Color
{
    public float R;
    public float G;
    public float B;
    public float A;

    public Color(float r, float g, float b, float a = 1f)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    public Color Lerp(Color to, float weight) => new(
        R + (to.R - R) * weight,
        G + (to.G - G) * weight,
        B + (to.B - B) * weight,
        A + (to.A - A) * weight);

    public override string ToString() => $"({R}, {G}, {B}, {A})";
}

public enum Error : long
{
    Ok = 0,
    FileUnrecognized = 15,
    FileCorrupt = 16,
    CantCreate = 20
}
