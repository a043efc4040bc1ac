/*
 * Converts a Godot key code into the client's own integer key code: letters become lowercase
 * ASCII, listed punctuation and digits pass through, arrows and several other keys map to negative
 * codes, and any unlisted key gives 0.
 */
using Godot;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    public static class MyKeyMap
    {
        /// <summary>
        /// Arms are checked in order. Key.A (65) gives 65 + 32 = 97, and 4194440 falls in the
        /// ten-code block that gives 50.
        /// </summary>
        public static int map(Godot.Key k) => ((int)k) switch
        {
            >= (int)Key.A and <= (int)Key.Z => (int)k + 32,
            >= 48 and <= 57 => (int)k,
            >= 4194438 and <= 4194447 => (int)k - 4194438 + 48,
            32 => 32,
            39 => 39,
            59 => 59,
            61 => -25,
            44 => 44,
            45 => 45,
            46 => 46,
            47 => 47,
            (int)Key.Left => -3,
            (int)Key.Up => -1,
            (int)Key.Right => -4,
            (int)Key.Down => -2,
            4194332 => -21,
            4194333 => -22,
            4194334 => -23,
            >= 91 and <= 93 => (int)k,
            4194305 => -27,
            4194306 => -26,
            4194308 => -8,
            4194309 or 4194310 => -5,
            4194434 => 47,
            4194435 => 45,
            4194436 => 46,
            _ => 0
        };
    }
}
