// Stand-in for the engine's sound playback: no audio device is used; an instance only keeps the
// time of its WAV file so that it stops when the sound would have ended.
using System;
using System.Collections.Generic;
using System.IO;
using WaveEngine.Common.Media;

namespace WaveEngine.Common.Media
{
    public enum SoundState
    {
        Playing,
        Paused,
        Stopped,
    }

    /// <summary>A playing sound: it counts game time and stops at the end of its sound unless it loops.</summary>
    public class SoundInstance
    {
        private readonly TimeSpan duration;
        private TimeSpan elapsed;

        internal SoundInstance(TimeSpan duration, bool loop)
        {
            this.duration = duration;
            this.Loop = loop;
            this.State = SoundState.Playing;
        }

        public bool Loop { get; private set; }

        public SoundState State { get; private set; }

        public void Stop() => this.State = SoundState.Stopped;

        internal void Advance(TimeSpan elapsedTime)
        {
            if (this.State != SoundState.Playing)
            {
                return;
            }

            this.elapsed += elapsedTime;
            if (!this.Loop && this.elapsed >= this.duration)
            {
                this.State = SoundState.Stopped;
            }
        }
    }
}

namespace WaveEngine.Framework.Sound
{
    public class SoundInfo
    {
        public SoundInfo(string path)
        {
            this.Duration = ReadWavDuration(path);
        }

        /// <summary>Length of the sound from its RIFF header (data size / byte rate).</summary>
        public TimeSpan Duration { get; private set; }

        private static TimeSpan ReadWavDuration(string path)
        {
            if (!File.Exists(path))
            {
                return TimeSpan.Zero;
            }

            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length < 12 || new string(reader.ReadChars(4)) != "RIFF")
                {
                    return TimeSpan.Zero;
                }

                reader.ReadInt32();
                reader.ReadChars(4);
                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string chunk = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (chunk == "fmt ")
                    {
                        reader.ReadBytes(8);
                        byteRate = reader.ReadInt32();
                    }
                    else if (chunk == "data" && byteRate > 0)
                    {
                        return TimeSpan.FromSeconds((double)size / byteRate);
                    }

                    reader.BaseStream.Position = next;
                }
            }

            return TimeSpan.Zero;
        }
    }

    public class SoundBank : List<SoundInfo>
    {
    }

    public class SoundPlayer
    {
        private readonly List<SoundInstance> instances = new List<SoundInstance>();

        /// <summary>Any sound info can be played, so a bank needs no bookkeeping.</summary>
        public void RegisterSoundBank(SoundBank bank)
        {
        }

        public SoundInstance Play(SoundInfo sound, float volume, bool loop)
        {
            var instance = new SoundInstance(sound.Duration, loop);
            this.instances.Add(instance);
            return instance;
        }

        internal void Update(TimeSpan elapsedTime)
        {
            foreach (var instance in this.instances)
            {
                instance.Advance(elapsedTime);
            }

            this.instances.RemoveAll(i => i.State == SoundState.Stopped);
        }
    }
}
