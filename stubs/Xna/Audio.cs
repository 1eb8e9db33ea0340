// Stand-in for XNA Framework 3.1: audio (XACT). Silent: the engine, banks and cues accept the game's
// calls; the XACT file paths need not exist. A cue plays for a moment and then is stopped, so music
// that the game restarts while nothing plays is started again.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine : IDisposable
    {
        public AudioEngine(string settingsFile) { }
        public AudioCategory GetCategory(string name) { return new AudioCategory(name); }
        public void Update() { }
        public void Dispose() { }
    }

    public struct AudioCategory
    {
        internal AudioCategory(string name) : this() { Name = name; }
        public string Name { get; private set; }
        public void SetVolume(float volume) { }
        public void Pause() { }
        public void Resume() { }
        public void Stop(AudioStopOptions options) { }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine engine, string file) { }
        public WaveBank(AudioEngine engine, string file, int offset, short packetSize) { }
        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine engine, string file) { }
        public Cue GetCue(string name) { return new Cue(name); }
        /// <summary>
        /// PlayCue makes no sound and leaves no trace here, while XNA plays the named cue at once.
        /// </summary>
        public void PlayCue(string name) { }
        public void Dispose() { }
    }

    public class Cue : IDisposable
    {
        /// <summary>How long a silent cue counts as playing.</summary>
        static readonly TimeSpan Length = TimeSpan.FromSeconds(1);
        Stopwatch m_Playing;
        bool m_Stopped;
        internal Cue(string name) { Name = name; }
        public string Name { get; private set; }
        /// <summary>
        /// The silent cue counts as playing for one second after Play, and not after Stop, because
        /// Stop is never undone. XNA reports whether the sound is really playing.
        /// </summary>
        public bool IsPlaying { get { return m_Playing != null && !m_Stopped && m_Playing.Elapsed < Length; } }
        public bool IsPreparing { get { return false; } }
        public bool IsStopped { get { return m_Playing != null && !IsPlaying; } }
        /// <summary>
        /// Calling Play again only restarts the clock here. XNA throws if Play is called a second
        /// time on the same cue.
        /// </summary>
        public void Play() { m_Playing = Stopwatch.StartNew(); }
        public void Stop(AudioStopOptions options) { m_Stopped = true; }
        public void Pause() { }
        public void Resume() { }
        public void Apply3D(AudioListener listener, AudioEmitter emitter) { }
        public void SetVariable(string name, float value) { }
        public void Dispose() { }
    }

    public class AudioListener
    {
        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
    }

    public class AudioEmitter
    {
        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public static class MediaPlayer
    {
        public static bool GameHasControl { get { return true; } }
        /// <summary>
        /// State is always Stopped and GameHasControl always true here. XNA reports the media
        /// player's real state and whether the user's own music has control.
        /// </summary>
        public static MediaState State { get { return MediaState.Stopped; } }
        public static float Volume { get; set; }
        public static bool IsMuted { get; set; }
    }
}
