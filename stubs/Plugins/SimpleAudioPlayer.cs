// Stands in for Plugin.SimpleAudioPlayer: a player with no speaker; it loads a sound by name and
// plays nothing.
namespace Plugin.SimpleAudioPlayer
{
    public static class CrossSimpleAudioPlayer
    {
        public static SimpleAudioPlayerImplementation Current { get; } = new SimpleAudioPlayerImplementation();
    }

    public sealed class SimpleAudioPlayerImplementation
    {
        private string loaded;

        /// <summary>Loads a bundled sound by file name; false for an empty name.</summary>
        public bool Load(string fileName)
        {
            loaded = string.IsNullOrWhiteSpace(fileName) ? null : fileName;
            return loaded != null;
        }

        /// <summary>Plays the loaded sound: there is no audio output here, so nothing is heard.</summary>
        public void Play() { }
    }
}
