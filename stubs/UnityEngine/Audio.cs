// Stand-in for the Unity engine, written for this project: Unity is not on this machine.
// Audio with no sound device: each sound that starts prints one line, "audio: <clip> <volume>".
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        private double endTime = -1;

        public bool isPlaying => AudioSettings.dspTime < endTime;

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayScheduled(double time)
        {
            endTime = time + (double)clip.samples / clip.frequency;
            Log(clip, volume);
        }

        public void Stop()
        {
            endTime = -1;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Log(clip, volume * volumeScale);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            Log(clip, volume);
        }

        private static void Log(AudioClip clip, float volume)
        {
            Debug.Log(FormattableString.Invariant($"audio: {clip.name} {volume}"));
        }
    }

    public static class AudioSettings
    {
        // The audio clock: it runs in frames of 1/50 s, whatever the time scale.
        public static double dspTime { get; internal set; }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }
}
