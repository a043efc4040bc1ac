// Godot's part and no more: the engine creates the node MainGodot, calls _Ready once, then each
// frame _Process(delta), the deferred calls, and _Draw. Runs until Ctrl+C, or for the number of
// frames given as the first argument. As the engine does, an exception thrown by a callback is
// printed and the frames go on (each distinct error printed once here, to keep the output short).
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
