// Stand-in for the game's audio (Celeste.Audio, SoundSource) and FMOD's event instance: nothing
// is heard; each event path played is recorded for a run to print.
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace FMOD.Studio
{
    public class EventInstance
    {
        public string Path;

        public EventInstance(string path) => Path = path;
    }
}

namespace Celeste
{
    using FMOD.Studio;

    public static class Audio
    {
        /// <summary>Every event path played, in order.</summary>
        public static readonly List<string> Played = new List<string>();

        public static EventInstance Play(string path)
        {
            Played.Add(path);
            return new EventInstance(path);
        }

        public static EventInstance Play(string path, Vector2 position) => Play(path);
    }

    public class SoundSource : Component
    {
        public Vector2 Position;
        public bool DisposeOnTransition = true;

        public SoundSource() : base(false, false) { }

        public SoundSource(string path) : this() => Play(path);

        public SoundSource Play(string path)
        {
            Audio.Play(path);
            return this;
        }

        public SoundSource Stop() => this;
    }
}
