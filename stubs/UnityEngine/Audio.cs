// Stand-in for the Unity engine: audio clips, sources and mixer groups (no sound; what is played is recorded).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named, silent clip whose length is samples / frequency.</summary>
    public class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency = 44100;

        private AudioClip()
        {
        }

        /// <summary>Host: a silent clip of the given size.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (frequency <= 0) throw new ArgumentException("Frequency must be positive.", nameof(frequency));
            AudioClip clip = new AudioClip { m_Samples = lengthSamples, m_Frequency = frequency };
            clip.name = name;
            return clip;
        }

        public float length => (float)m_Samples / m_Frequency;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private Audio.AudioMixerGroup m_OutputAudioMixerGroup;

        // Run-time state: a copy has played nothing.
        [NonSerialized] private List<(AudioClip clip, float volume, float pitch)> played = new List<(AudioClip clip, float volume, float pitch)>();

        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }

        /// <summary>Kept only: nothing plays a source by itself in the stand-in.</summary>
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }

        /// <summary>Readers (tests, host): every (clip, volume, pitch) this source was asked to play, in order.</summary>
        public IReadOnlyList<(AudioClip clip, float volume, float pitch)> Played => played;

        /// <summary>Records (clip, volumeScale, pitch).</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            played.Add((clip, volumeScale, m_Pitch));
        }

        public void Stop()
        {
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer output; only a name here.</summary>
    public class AudioMixerGroup : Object
    {
    }
}
