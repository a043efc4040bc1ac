using Godot;
using RALDARO.ClientNew.Engine;

namespace ClientNew.Tests;

[Collection("Client")]
public class HostTests(ClientHarness client)
{
    private int StepsOf(double delta)
    {
        int before = GameCanvas.gameTick;
        client.Node._Process(delta);
        return GameCanvas.gameTick - before;
    }

    [Fact]
    public void ProcessRuns60HzStepsCappedAtAFifthOfASecondAndScaled()
    {
        try
        {
            StepsOf(1.0);
            // A long frame runs only the 0.2 s cap's worth of steps.
            Assert.Equal(12, StepsOf(1.0));
            Engine.TimeScale = 2;
            Assert.Equal(2, StepsOf(1.0 / 60));
            // Below 0.1 the logic runs at normal speed.
            Engine.TimeScale = 0;
            Assert.Equal(1, StepsOf(1.0 / 60));
        }
        finally
        {
            Engine.TimeScale = 1;
        }
    }

    private void Key(Key key, bool shift = false, long unicode = 0, bool pressed = true) =>
        client.Node._Input(new InputEventKey { Keycode = key, ShiftPressed = shift, Unicode = unicode, Pressed = pressed });

    [Fact]
    public void InputIsMappedForTheGameAndFocusLossClearsHeldInput()
    {
        // Screen coordinates are divided by the zoom (2).
        client.Node._Input(new InputEventMouseMotion { Position = new Vector2(301, 101) });
        Assert.Equal((150, 50), (GameCanvas.px, GameCanvas.py));
        client.Node._Input(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true, Position = new Vector2(40, 20) });
        Assert.True(GameCanvas.isPointerDown);
        Assert.Equal((20, 10), (GameCanvas.px, GameCanvas.py));

        Key(Godot.Key.A);
        Assert.Equal('a', GameCanvas.keyAsciiPress);
        Key(Godot.Key.Z, shift: true);
        Assert.Equal('Z', GameCanvas.keyAsciiPress);
        Key(Godot.Key.Key2, shift: true);
        Assert.Equal('@', GameCanvas.keyAsciiPress);
        // Shift held outside a text field drops the arrows and WASD.
        Key(Godot.Key.Up, shift: true);
        Key(Godot.Key.A, shift: true);
        Assert.Equal('@', GameCanvas.keyAsciiPress);
        Key(Godot.Key.Up);
        Assert.Equal(-1, GameCanvas.keyAsciiPress);
        Key(Godot.Key.Up, pressed: false);
        Assert.DoesNotContain(-1, GameCanvas.keyHold);
        // A key held before Shift went down is still let go.
        Key(Godot.Key.Up);
        Key(Godot.Key.Up, shift: true, pressed: false);
        Assert.DoesNotContain(-1, GameCanvas.keyHold);

        // In a text field the typed character wins; outside, it does for characters past 'z'.
        TField.currentTField = new TField();
        try
        {
            Key((Godot.Key)'1', shift: true, unicode: '!');
            Assert.Equal('!', GameCanvas.keyAsciiPress);
        }
        finally
        {
            TField.currentTField = null;
        }
        Key((Godot.Key)'E', unicode: 'é');
        Assert.Equal('é', GameCanvas.keyAsciiPress);

        Assert.NotEmpty(GameCanvas.keyHold);
        client.Node.Notification(2017);
        Assert.Empty(GameCanvas.keyHold);
        Assert.Empty(GameCanvas.keyPressed);
        Assert.False(GameScr.isShiftPressed);
    }
}
