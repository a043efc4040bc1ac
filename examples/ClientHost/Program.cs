// Godot's part and no more: the engine creates the node MainGodot, calls _Ready once, then each
// frame _Process(delta), the deferred calls, and _Draw. Runs until Ctrl+C, or for the number of
// frames given as the first argument. As the engine does, an exception thrown by a callback is
// printed and the frames go on (each distinct error printed once here, to keep the output short).
// At the end it prints a summary of the last frame's draw record.
using System.Diagnostics;
using Godot;

int frames = args.Length > 0 ? int.Parse(args[0]) : -1;
bool stop = false;
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop = true; };
var printed = new HashSet<string>();

var node = new MainGodot();
Call(node._Ready);

var clock = Stopwatch.StartNew();
double last = 0;
for (int i = 0; !stop && i != frames; i++)
{
    // MaxFps 0 means no cap, as in Godot.
    Thread.Sleep(Engine.MaxFps > 0 ? 1000 / Engine.MaxFps : 0);
    double now = clock.Elapsed.TotalSeconds;
    Call(() => node._Process(now - last));
    last = now;
    Call(() => Callable.FlushDeferred());
    Call(() => node.Notification(CanvasItem.NotificationDraw));
}

// What the last frame drew, as the stand-in recorded it: the calls of each kind and the texts.
var calls = node.DrawCalls;
Console.WriteLine($"[host] last frame: {calls.Count} draw call(s)" +
    string.Concat(calls.GroupBy(c => c.Method).Select(g => $", {g.Key} x{g.Count()}")));
Console.WriteLine("[host] texts: " + string.Join(" | ", calls.Where(c => c.Method == "DrawString").Select(c => c.Args[2])));

void Call(Action callback)
{
    try
    {
        callback();
    }
    catch (Exception e)
    {
        if (printed.Add(e.ToString()))
            GD.PrintErr(e.ToString());
    }
}
