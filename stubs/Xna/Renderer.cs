// Stand-in for the screen of XNA Framework 3.1: a device here has no GPU, so nothing is drawn.
// Each frame collects, in order, the names of the models, sprite textures and strings drawn to the
// screen and of the sounds started; a frame whose list differs from the last one's is printed as
// one line on standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework
{
    public static class Renderer
    {
        static readonly object sync = new object();
        static List<string> current = new List<string>();
        static string lastLine;

        /// <summary>What the last whole frame drew and played.</summary>
        public static IReadOnlyList<string> LastFrame { get; private set; } = new List<string>();

        internal static bool ToScreen = true;

        internal static void Drawn(string name)
        {
            if (ToScreen)
                Played(name);
        }

        internal static void Played(string name)
        {
            lock (sync)
                current.Add(name);
        }

        internal static void Present()
        {
            string line;
            lock (sync)
            {
                LastFrame = current;
                current = new List<string>();
                line = string.Join(" | ", LastFrame.Select(n => n.Replace('\n', ' ')));
            }
            if (line != lastLine)
                Console.WriteLine(line);
            lastLine = line;
        }
    }
}
