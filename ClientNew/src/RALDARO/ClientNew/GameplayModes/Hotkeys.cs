/*
 * Holds key codes for letter hotkeys as public static integers, one set for plain letters and one
 * for shifted letters. The static constructor assigns every value, and the runtime runs it once
 * before any field is first read, so callers read the fields directly without making an instance.
 * The codes equal the ASCII codes of lowercase and uppercase Latin letters.
 */
namespace RALDARO.ClientNew.GameplayModes;

public class Hotkeys
{
    /// <summary>
    /// Does nothing, because every member that holds data is static.
    /// </summary>
    public Hotkeys()
    {
    }

    /// <summary>
    /// These fields are static and not readonly, so any code can reassign one at runtime and change
    /// it for every caller.
    /// </summary>
    public static int A;
    public static int B;
    public static int C;
    public static int D;
    public static int E;
    public static int F;
    public static int G;
    public static int H;
    public static int I;
    public static int J;
    public static int K;
    public static int L;
    public static int M;
    public static int N;
    public static int O;
    public static int P;
    public static int Q;
    public static int R;
    public static int S;
    public static int T;
    public static int U;
    public static int V;
    public static int W;
    public static int X;
    public static int Y;
    public static int Z;
    public static int SHIFT_A;
    public static int SHIFT_Z;
    public static int SHIFT_B;
    public static int SHIFT_C;
    public static int SHIFT_D;
    public static int SHIFT_E;
    public static int SHIFT_F;
    public static int SHIFT_G;
    public static int SHIFT_H;
    public static int SHIFT_I;
    public static int SHIFT_J;
    public static int SHIFT_K;
    public static int SHIFT_L;
    public static int SHIFT_M;
    public static int SHIFT_N;
    public static int SHIFT_O;
    public static int SHIFT_P;
    public static int SHIFT_Q;
    public static int SHIFT_R;
    public static int SHIFT_S;
    public static int SHIFT_T;
    public static int SHIFT_U;
    public static int SHIFT_V;
    public static int SHIFT_W;
    public static int SHIFT_X;
    public static int SHIFT_Y;

    static Hotkeys()
    {
        // Lowercase codes run one apart from 97 for A to 122 for Z, so D is 97 + 3 = 100.
        A = 97;
        B = 98;
        C = 99;
        D = 100;
        E = 101;
        F = 102;
        G = 103;
        H = 104;
        I = 105;
        J = 106;
        K = 107;
        L = 108;
        M = 109;
        N = 110;
        O = 111;
        P = 112;
        Q = 113;
        R = 114;
        S = 115;
        T = 116;
        U = 117;
        V = 118;
        W = 119;
        X = 120;
        Y = 121;
        Z = 122;
        // Each uppercase code is exactly 32 below its lowercase code, for example SHIFT_A is 97 -
        // 32 = 65.
        SHIFT_A = 65;
        SHIFT_B = 66;
        SHIFT_C = 67;
        SHIFT_D = 68;
        SHIFT_E = 69;
        SHIFT_F = 70;
        SHIFT_G = 71;
        SHIFT_H = 72;
        SHIFT_I = 73;
        SHIFT_J = 74;
        SHIFT_K = 75;
        SHIFT_L = 76;
        SHIFT_M = 77;
        SHIFT_N = 78;
        SHIFT_O = 79;
        SHIFT_P = 80;
        SHIFT_Q = 81;
        SHIFT_R = 82;
        SHIFT_S = 83;
        SHIFT_T = 84;
        SHIFT_U = 85;
        SHIFT_V = 86;
        SHIFT_W = 87;
        SHIFT_X = 88;
        SHIFT_Y = 89;
        SHIFT_Z = 90;
    }
}
