/*
 * Godot Control node that hosts the game loop and bridges engine callbacks into the game's static
 * classes. _Ready registers the network transport, records the main thread and the static
 * Instance, then builds the Main adapter and invokes its private Start by reflection. Each frame,
 * _Process runs FixedUpdate in fixed 1/60 s steps, requests a redraw so _Draw can have the game
 * canvas paint itself, and drains CmdModel. _Input turns mouse and key events into game
 * coordinates and key codes for GameMidlet.gameCanvas and GameScr, and RunOnMainThread lets other
 * threads hand work to this thread once Instance is set.
 */
using System;
using Godot;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Core;
using ElleVia.Extensions;
using ElleVia.Platforms.Core;

public partial class MainGodot : Control
{
    private static int mainThreadId;
    public static MainGodot Instance { get; private set; }

    public static bool IsMainThread() => System.Environment.CurrentManagedThreadId == mainThreadId;

    /// <summary>Chạy action trên main thread Godot (thao tác Texture2D, GPU, UI). Gọi từ thread mạng hoặc progress.</summary>
    public static void RunOnMainThread(Action action)
    {
        if (action == null) return;
        if (Instance == null) return; // Chưa có node chính: bỏ qua
        // On the main thread the action runs inline before returning; from any other thread
        // CallDeferred queues it for the main thread, so the caller cannot rely on it having run
        // yet.
        if (IsMainThread())
            action();
        else
            Callable.From(action).CallDeferred();
    }
  
    private RALDARO.ClientNew.Infrastructure.GodotAdapters.Main mainInstance;
    private double fixedUpdateTimer = 0;
    private const double FIXED_STEP = 1.0 / 60.0;

    public override void _Ready()
    {
        Obvitia.CMD("sa");
        // Đăng ký transport với IP/PORT của game trước khi khởi động.
        DIExtensions.SetModelI(new RaldaroClientTransport(GameMidlet.IP, GameMidlet.PORT));
        Instance = this;
        mainThreadId = System.Environment.CurrentManagedThreadId;
        // Ignoring GUI mouse events does not affect _Input, which still receives every event.
        MouseFilter = MouseFilterEnum.Ignore;
        CustomMinimumSize = new Vector2(2048f, 1200f);
        TextureFilter = TextureFilterEnum.LinearWithMipmaps;

        Engine.MaxFps = 60;

        mainInstance = new RALDARO.ClientNew.Infrastructure.GodotAdapters.Main();
        Main.main = mainInstance;
        // Start is private on Main, so it is looked up by name; if the lookup returns null nothing
        // starts and no error is raised. Main.main is already assigned when Start runs.
        var startMethod = typeof(RALDARO.ClientNew.Infrastructure.GodotAdapters.Main).GetMethod("Start", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        startMethod?.Invoke(mainInstance, null);
    }

    public override void _Process(double delta)
    {
        float timeScale = (float)Engine.TimeScale;
        // A time scale below 0.1, including 0, is treated as normal speed, so fixed updates never
        // stall.
        if (timeScale < 0.1f) timeScale = 1.0f;

        fixedUpdateTimer += delta * timeScale;

        // Caps catch-up work at 0.2 s, about 12 steps, so after a one-second hitch only about 12
        // FixedUpdate calls run instead of 60.
        if (fixedUpdateTimer > 0.2)
            fixedUpdateTimer = 0.2;

        // Example: a 0.05 s frame runs three steps and carries the small remainder into the next
        // frame.
        while (fixedUpdateTimer >= FIXED_STEP)
        {
            fixedUpdateTimer -= FIXED_STEP;
            mainInstance?.FixedUpdate();
        }

        QueueRedraw();
        CmdModel.Update(); // xử lý hàng đợi lệnh mạng ở main thread
    }

    public override void _Draw()
    {
        if (Main.g != null && GameMidlet.gameCanvas != null)
        {
            mGraphics.currentCanvasItem = this; // Set current drawing target for static mGraphics calls
            GameMidlet.gameCanvas.paint(Main.g);
            Main.g.reset();
        }
    }

    public override void _Notification(int what)
    {
        // NOTIFICATION_APPLICATION_FOCUS_OUT = 2017
        if (what == 2017) // NOTIFICATION_APPLICATION_FOCUS_OUT equivalent
        {
            // Releases made while the window is unfocused may not reach _Input, so held mouse,
            // Shift, right-drag and key states are cleared here to avoid stuck input.
            isMouseDown = false;
            GameScr.isShiftPressed = false;
            GameScr.isRightMouseDown = false;
            GameCanvas.clearKeyHold();
            GameCanvas.clearKeyPressed();
        }
    }

    private bool isMouseDown = false;

    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventMouseMotion mouseMotionEvent)
        {
            // Screen pixels become game units by dividing by zoomLevel and truncating: at zoom 2,
            // (301, 150) becomes (150, 75).
            int gameX = (int)(mouseMotionEvent.Position.X / mGraphics.zoomLevel);
            int gameY = (int)(mouseMotionEvent.Position.Y / mGraphics.zoomLevel);

            if (GameScr.isRightMouseDown)
            {
                // Relative motion is scaled the same way, so at zoom 2 a one-pixel move yields 0.
                int dx = (int)(mouseMotionEvent.Relative.X / mGraphics.zoomLevel);
                int dy = (int)(mouseMotionEvent.Relative.Y / mGraphics.zoomLevel);
                GameScr.OnRightMouseDrag(dx, dy);
            }

            if (GameMidlet.gameCanvas != null)
            {
                if (isMouseDown)
                    GameMidlet.gameCanvas.pointerDragged(gameX, gameY);
                else
                    GameMidlet.gameCanvas.pointerMouse(gameX, gameY);
            }
        }
        else if (@event is InputEventMouseButton mouseButtonEvent)
        {
            int gameX = (int)(mouseButtonEvent.Position.X / mGraphics.zoomLevel);
            int gameY = (int)(mouseButtonEvent.Position.Y / mGraphics.zoomLevel);

            if (mouseButtonEvent.ButtonIndex == MouseButton.Left)
            {
                if (mouseButtonEvent.Pressed)
                {
                    isMouseDown = true;
                    GameMidlet.gameCanvas?.pointerPressed(gameX, gameY);
                    GD.Print($"[Input] Pressed Left: screen=({mouseButtonEvent.Position.X}, {mouseButtonEvent.Position.Y}), game=({gameX}, {gameY})");
                }
                else
                {
                    isMouseDown = false;
                    GameMidlet.gameCanvas?.pointerReleased(gameX, gameY);
                    GD.Print($"[Input] Released Left: screen=({mouseButtonEvent.Position.X}, {mouseButtonEvent.Position.Y}), game=({gameX}, {gameY})");
                }
            }
            else if (mouseButtonEvent.ButtonIndex == MouseButton.Right)
            {
                if (mouseButtonEvent.Pressed)
                {
                    GameScr.isRightMouseDown = true;
                    GameScr.lastRightMouseX = gameX;
                    GameScr.lastRightMouseY = gameY;
                }
                else
                {
                    GameScr.isRightMouseDown = false;
                }
            }
            else if (mouseButtonEvent.ButtonIndex == MouseButton.WheelUp && mouseButtonEvent.Pressed)
            {
                GameMidlet.gameCanvas?.scrollMouse(1);
            }
            else if (mouseButtonEvent.ButtonIndex == MouseButton.WheelDown && mouseButtonEvent.Pressed)
            {
                GameMidlet.gameCanvas?.scrollMouse(-1);
            }
        }
        else if (@event is InputEventKey keyEvent)
        {
            var keycode = keyEvent.Keycode != Key.None ? keyEvent.Keycode : keyEvent.PhysicalKeycode;

            // Tự xác định trạng thái Shift ngay tại đây
            bool isShiftDown = Input.IsKeyPressed(Key.Shift) || Input.IsPhysicalKeyPressed(Key.Shift) || keyEvent.ShiftPressed;
            GameScr.isShiftPressed = isShiftDown;

            // && binds tighter than ||, so this is true when the chat field is shown or any TField
            // is current.
            bool isAnyTFieldNode = ChatTextField.gI() != null && ChatTextField.gI().isShow || TField.currentTField != null;

            // Khi giữ Shift ngoài ô nhập: bỏ qua phím mũi tên và WASD
            if (isShiftDown && !isAnyTFieldNode && keyEvent.Pressed)
            {
                // Returning here drops only the press of these keys; releases still pass through.
                if (keycode == Key.Up || keycode == Key.Down || keycode == Key.Left || keycode == Key.Right ||
                    keycode == Key.A || keycode == Key.D || keycode == Key.W || keycode == Key.S)
                {
                    return;
                }
            }

            int mappedKey = MyKeyMap.map(keycode);

            // Shift + phím: map sang ký tự tương ứng
            if (keyEvent.ShiftPressed)
            {
                if (keycode >= Key.A && keycode <= Key.Z)
                {
                    mappedKey = (int)keycode;
                }
                else if (keycode == Key.Key2)
                {
                    mappedKey = 64; // '@'
                }
                else if (keycode == Key.Minus)
                {
                    mappedKey = 95; // '_'
                }
            }

            // Lấy ký tự từ Unicode với mask 32-bit.
            long unicodeValue = keyEvent.Unicode & 0xFFFFFFFFL;

            // Only presses of code points from space (32) up to 0x10FFFF can replace the mapped
            // key; releases keep the MyKeyMap or Shift-adjusted value, which may differ from what
            // the press sent.
            if (keyEvent.Pressed && unicodeValue >= 32 && unicodeValue <= 0x10FFFF)
            {
                bool isAnyTField = ChatTextField.gI() != null && ChatTextField.gI().isShow || TField.currentTField != null;
                if (isAnyTField)
                {
                    // Trong ô nhập: mọi ký tự in được đều ưu tiên Unicode.
                    if (mappedKey >= 0)
                    {
                        // Negative mapped keys are kept, so only non-negative codes are replaced
                        // by the typed character.
                        mappedKey = (int)unicodeValue;
                    }
                }
                else if (mappedKey == 0 || (mappedKey > 0 && (unicodeValue > 122 || unicodeValue == '/' || (unicodeValue >= '0' && unicodeValue <= '9'))))
                {
                    // Ngoài ô nhập: dùng Unicode khi mappedKey==0, hoặc cho '/', chữ số và ký tự lớn hơn 'z'.
                    mappedKey = (int)unicodeValue;
                }
            }

            // Codes that end as 0 are dropped. Outside a text field, '5' becomes 53 and 'é'
            // becomes 233, while letters a to z keep a non-zero MyKeyMap value.
            if (mappedKey != 0)
            {
                if (keyEvent.Pressed)
                {
                    GameMidlet.gameCanvas?.keyPressedz(mappedKey);
                }
                else
                {
                    GameMidlet.gameCanvas?.keyReleasedz(mappedKey);
                }
            }
        }
    }
}
