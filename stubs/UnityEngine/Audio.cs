// Stand-in for Unity audio: clips have a length, sources "play" them in game time (no sound is made).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / Mathf.Max(frequency, 1) };
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> Playing = new List<AudioSource>();

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public float time { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Returns silently here for an inactive or disabled source, whereas Unity logs a
            // warning that a disabled audio source cannot play.
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }

            time = 0f;
            isPlaying = true;
            if (!Playing.Contains(this))
            {
                Playing.Add(this);
            }
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
            Playing.Remove(this);
        }

        /// <summary>Advances every playing source; a clip that runs out stops unless it loops.</summary>
        internal static void TickAll()
        {
            foreach (AudioSource source in Playing.ToArray())
            {
                if (source.destroyed || !source.isActiveAndEnabled || source.clip == null)
                {
                    source.isPlaying = false;
                    Playing.Remove(source);
                    continue;
                }

                if (!source.isPlaying)
                {
                    continue;
                }

                source.time += Time.deltaTime * source.pitch;
                if (source.time < source.clip.length)
                {
                    continue;
                }

                if (source.loop && source.clip.length > 0f)
                {
                    source.time %= source.clip.length;
                }
                else
                {
                    source.Stop();
                }
            }
        }

        /// <summary>
        /// Enabling again never starts the clip here, whereas Unity plays it on enable when
        /// playOnAwake is set, as it is by default.
        /// </summary>
        internal override void SendDisable()
        {
            Stop();
        }
    }
}
