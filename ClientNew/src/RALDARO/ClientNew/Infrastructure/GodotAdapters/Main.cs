using System;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// The client's own start. MainGodot creates it, stores it in main, calls the non-public Start
    /// by reflection, and then runs FixedUpdate 60 times a second.
    /// </summary>
    public class Main
    {
        public static Main main;
        public static mGraphics g;
        /// <summary>
        /// Resources.ReadResourceBytes puts this in front of every path; Resources.Load strips a
        /// leading "res/" again when it looks in the cache.
        /// </summary>
        public static string res = "res";
        public static sbyte typeClient;

        private void Start()
        {
            g = new mGraphics();
            GameMidlet.gameCanvas = new GameCanvas();
            GameCanvas.instance = GameMidlet.gameCanvas;
            // 2 is the zoom ResourcesShim falls back to when none is set.
            mGraphics.zoomLevel = 2;
            // The canvas in game pixels: the host node's area at this zoom.
            GameCanvas.w = (int)(MainGodot.Instance.CustomMinimumSize.X / mGraphics.zoomLevel);
            GameCanvas.h = (int)(MainGodot.Instance.CustomMinimumSize.Y / mGraphics.zoomLevel);
            GameCanvas.hw = GameCanvas.w / 2;
            GameCanvas.hh = GameCanvas.h / 2;
            res = "res";
            // server.json gives the cluster URL; the CDN sync then applies the server list and
            // connects.
            ServerConfig.Load();
            CdnBootstrapClient.Start(ServerConfig.ClusterUrl);
        }

        public void FixedUpdate()
        {
            if (GameMidlet.gameCanvas == null) return;
            // One game tick per 60 Hz step; per-tick work (lighting) keys on it.
            GameCanvas.gameTick++;
        }
    }
}
