// Stand-in for Unity's AudioMixer and AudioMixerGroup (UnityEngine.Audio): exposed parameters are stored values.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public AudioMixer(string name = "Mixer") { this.name = name; }

        public bool SetFloat(string name, float value) { values[name] = value; return true; }

        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }

    // A group belongs to its mixer: `new AudioMixerGroup(mixer, "Music")`.
    public class AudioMixerGroup : Object
    {
        private readonly AudioMixer mixer;
        public AudioMixerGroup(AudioMixer mixer, string name = "Master") { this.mixer = mixer; this.name = name; }
        public AudioMixer audioMixer { get { return mixer; } }
    }
}
