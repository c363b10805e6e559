// Stand-in for the audio of XNA Framework 3.1 (Microsoft.Xna.Framework.Audio and .Media): nothing
// is heard; a sound started is named in the frame's list of the Renderer stand-in.
namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        readonly string name;

        internal SoundEffect(string name) { this.name = name; }

        public static float MasterVolume { get; set; }

        public bool Play(float volume, float pitch, float pan)
        {
            Renderer.Played(name);
            return true;
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class Song
    {
        internal Song(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public static class MediaPlayer
    {
        public static float Volume { get; set; }
        public static bool IsRepeating { get; set; }

        public static void Play(Song song) { Renderer.Played(song.Name); }
    }
}
