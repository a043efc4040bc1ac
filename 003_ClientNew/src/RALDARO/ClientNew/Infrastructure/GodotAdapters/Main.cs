using System;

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
            throw new NotImplementedException();
        }

        public void FixedUpdate()
        {
            throw new NotImplementedException();
        }
    }
}
