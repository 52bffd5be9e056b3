// Stand-in for the Unity engine (not rebuilt here): audio is a device, so clips keep their fields and
// AudioSource.Play/PlayOneShot write "played: <clip name>" to the log.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14,
        S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        float[] data = new float[0];

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.samples = lengthSamples;
            c.channels = channels;
            c.frequency = frequency;
            c.data = new float[lengthSamples * channels];
            return c;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        bool playing;
        float startTime;

        // True from Play until the clip's length has passed (or Stop).
        public bool isPlaying
        {
            get { return playing && clip != null && Time.time - startTime < clip.length; }
        }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startTime = Time.time;
            Debug.Log("played: " + clip.name);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) Debug.Log("played: " + clip.name);
        }

        public void Stop() { playing = false; }
    }
}

namespace UnityEngine.Audio
{
    // Only imported by a `using`; a namespace needs a type to exist.
    public class AudioMixer : Object { }
}
