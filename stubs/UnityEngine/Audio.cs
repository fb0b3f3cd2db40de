// Stand-in for the Unity engine's sound (AudioClip, AudioSource), written for this project so its
// scripts can run without Unity. Nothing is heard: Play, PlayOneShot and PlayClipAtPoint each print
// one line to standard output naming the object and the clip. Only the members the scripts use.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A sound asset. The host makes named placeholder clips with AudioClip.Create.</summary>
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        /// <summary>Length in seconds: samples / frequency.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0) throw new ArgumentException("lengthSamples must not be negative");
            if (channels < 1) throw new ArgumentException("channels must be at least 1");
            if (frequency < 1) throw new ArgumentException("frequency must be at least 1");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
            };
        }
    }

    /// <summary>Plays clips by printing a line for each; isPlaying follows Play and the clip length.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        /// <summary>Kept only: the stand-in starts no sound by itself.</summary>
        public bool playOnAwake = true;

        private float volumeValue = 1f;
        private float pitchValue = 1f;
        private float spatialBlendValue;

        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get => pitchValue; set => pitchValue = Mathf.Clamp(value, -3f, 3f); }
        public float spatialBlend { get => spatialBlendValue; set => spatialBlendValue = Mathf.Clamp01(value); }

        // Play: the clip started at playStart; one-shots keep the source busy until oneShotEnd.
        private AudioClip playingClip;
        private float playStart;
        private float oneShotEnd = float.NegativeInfinity;

        public bool isPlaying
        {
            get
            {
                float now = Time.time;
                if (now < oneShotEnd) return true;
                if (playingClip == null) return false;
                return loop || now < playStart + playingClip.length;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            if (!CanPlay()) return;
            playingClip = clip;
            playStart = Time.time;
            Print(name, clip, $"volume {F(volume)}, pitch {F(pitch)}{(loop ? ", loop" : "")}");
        }

        /// <summary>The printed volume is the one heard: volumeScale times the source's volume.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!CanPlay()) return;
            oneShotEnd = Math.Max(oneShotEnd, Time.time + clip.length);
            Print(name, clip, $"volume {F(volume * volumeScale)}, pitch {F(pitch)}");
        }

        /// <summary>Unity plays the clip, at full volume, from a temporary object named "One shot audio" at the point.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip == null) return;
            Print("One shot audio", clip,
                $"at ({F(position.x)}, {F(position.y)}, {F(position.z)}), volume {F(1f)}");
        }

        private bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        private static void Print(string objectName, AudioClip clip, string details)
        {
            Console.WriteLine($"[sound] {objectName}: {clip.name} ({details})");
        }

        private static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
