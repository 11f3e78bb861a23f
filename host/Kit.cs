// The scene loader's part: the shortest ways to create a scene's objects and wire their serialized fields, as a Unity scene holds them.
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Kit
{
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    // Sets serialized fields by name: Set(target, "field", value, "field", value...).
    public static void Set(object target, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2) SerializedFields.Set(target, (string)pairs[i], pairs[i + 1]);
    }

    // A child sprite that the scene holds switched off until the code shows it.
    public static SpriteRenderer Hidden(string name, Transform parent)
    {
        SpriteRenderer s = Add<SpriteRenderer>(name, parent);
        s.enabled = false;
        return s;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        Button b = Add<Button>(name, parent);
        b.gameObject.AddComponent<Image>();
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    public static TMP_Text Text(string name, Transform parent, string text = "")
    {
        TMP_Text t = Add<TMP_Text>(name, parent);
        t.text = text;
        return t;
    }

    public static AudioSource Source(string name, Transform parent, string clip = null)
    {
        AudioSource s = Add<AudioSource>(name, parent);
        if (clip != null) s.clip = new AudioClip(clip, 1f);
        return s;
    }

    // The scene's SFXManager: its mixer groups, sources, and the clips named in its music and sound lists.
    public static SFXManager Sound(string[] music, string[] environment)
    {
        SFXManager sfx = Add<SFXManager>("SFXManager");
        Transform t = sfx.transform;
        AudioMixer mixer = new AudioMixer("Mixer");
        Set(sfx, "environmentMixer", new AudioMixerGroup(mixer, "Environment"));
        Set(sfx, "uiMixer", new AudioMixerGroup(mixer, "UI"));
        Set(sfx, "musicMixer", new AudioMixerGroup(mixer, "Music"));
        Set(sfx, "defaultAudioSource", Source("Default", t));
        Set(sfx, "backupAudioSource", new[] { Source("Backup1", t), Source("Backup2", t), Source("Backup3", t) });
        Set(sfx, "lowerVolumeSources", new[] { Source("Low1", t), Source("Low2", t) });
        Set(sfx, "alternatePitchSources", new[] { Source("Pitch1", t), Source("Pitch2", t) });
        Set(sfx, "musicAudioSource", Source("Music", t));
        foreach (string f in new[] { "dialoguePop", "buttonPop", "failed", "getItem", "useItem", "confirm", "eat", "deathTone" })
            Set(sfx, f, Source(f, t, f));
        Set(sfx, "looping", Source("Looping", t));
        Set(sfx, "looping2", Source("Looping2", t));
        foreach (string m in music) sfx.musicSFX.Add(new AudioClip(m, 0f));
        foreach (string e in environment) sfx.environmentSFX.Add(new AudioClip(e, 1f));
        return sfx;
    }
}
