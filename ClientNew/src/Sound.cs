using System;
using System.Collections.Generic;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

/// <summary>
/// Plays the game's sounds through AudioSource. A clip is read from the resource cache as
/// sound/&lt;name&gt; (.ogg, .wav or .mp3) the first time it is wanted and kept once it has a stream;
/// a sound whose file has not arrived stays silent.
/// </summary>
public class Sound
{
    private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    /// <summary>The looping background sounds, by id.</summary>
    private static readonly Dictionary<int, AudioSource> bgSounds = new Dictionary<int, AudioSource>();
    private static readonly AudioSource effects = new AudioSource();

    internal static AudioClip getClip(string name)
    {
        if (clips.TryGetValue(name, out AudioClip clip))
            return clip;
        clip = Resources.Load("sound/" + name, typeof(AudioClip)) as AudioClip;
        if (clip?.stream == null)
            return null;
        clips[name] = clip;
        return clip;
    }

    /// <summary>Plays the sound once, over whatever else is playing.</summary>
    internal static void play(string name)
    {
        AudioClip clip = getClip(name);
        if (clip != null)
            effects.PlayOneShot(clip);
    }

    /// <summary>Loops the sound as background id until sTopSoundBG(id); already playing, it goes on.</summary>
    internal static void playBG(int id, string name)
    {
        AudioClip clip = getClip(name);
        if (clip == null)
            return;
        if (!bgSounds.TryGetValue(id, out AudioSource source))
            bgSounds[id] = source = new AudioSource { loop = true };
        if (source.isPlaying && source.clip == clip)
            return;
        source.clip = clip;
        source.Play();
    }

    /// <summary>Stops background sound id.</summary>
    public static void sTopSoundBG(int id)
    {
        if (bgSounds.TryGetValue(id, out AudioSource source))
            source.Stop();
    }

    internal static void stopAllBG()
    {
        foreach (AudioSource source in bgSounds.Values)
            source.Stop();
    }
}
