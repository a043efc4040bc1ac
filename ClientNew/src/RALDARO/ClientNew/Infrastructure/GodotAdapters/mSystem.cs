using System;
using RALDARO.ClientNew.Network.Core;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// System services of the client: the clock, memory, images and the connection callbacks.
    /// </summary>
    public class mSystem
    {
        public static string publicID;
        public static string strAdmob;
        public static sbyte curINAPP;
        public static sbyte maxINAPP;

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long currentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static void gcc()
        {
            GC.Collect();
        }

        public static Image loadImage(string path)
        {
            // Null when the file is not in the resources. Resources.Load hands a PNG back decoded,
            // as a Texture2D.
            return Resources.Load(Main.res + path, typeof(Texture2D)) is Texture2D tex
                ? new Image { texture = Godot.ImageTexture.CreateFromImage(tex.image) }
                : null;
        }

        public static string numberTostring(long number)
        {
            return RALDARO.ClientNew.Infrastructure.Collections.Res.formatNumber(number);
        }

        /// <summary>
        /// The ad service lives outside the client; this build has none, so nothing is shown.
        /// publicID and strAdmob stay as the server sent them.
        /// </summary>
        public static void createAdmob()
        {
        }

        public static void onConnectOK()
        {
            CmdModel.isConnectOK = true;
            CmdModel.isConnectionFail = false;
            CmdModel.isDisconnected = false;
        }

        public static void onConnectionFail()
        {
            CmdModel.isConnectOK = false;
            CmdModel.isConnectionFail = true;
        }

        public static void onDisconnected()
        {
            CmdModel.isConnectOK = false;
            CmdModel.isDisconnected = true;
        }
    }
}
