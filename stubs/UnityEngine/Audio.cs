// A plain stand-in of the Unity engine: audio clips, sources and the listener. No sound is made;
// a source keeps its settings and whether it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }

public sealed class AudioClip : Object
{
    /// <summary>Seconds; the blank placeholder clips last 0.</summary>
    public float length { get; internal set; }
}

public class AudioListener : Behaviour { }

public class AudioSource : Behaviour
{
    float m_volume = 1f;
    public AudioClip clip { get; set; }
    public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
    public float pitch { get; set; } = 1f;
    public bool loop { get; set; }
    public bool playOnAwake { get; set; } = true;
    public float spatialBlend { get; set; }
    public int priority { get; set; } = 128;
    public float maxDistance { get; set; } = 500f;
    public AudioRolloffMode rolloffMode { get; set; }

    [NonSerialized] bool m_playing, m_paused;
    [NonSerialized] int m_startFrame;
    [NonSerialized] double m_elapsed, m_length;

    // The sources that play now, so the frame loop can stop those whose clip has ended.
    static readonly List<AudioSource> s_playing = new List<AudioSource>();

    public bool isPlaying { get { return m_playing; } }

    public void Play()
    {
        if (m_paused) { UnPause(); return; }
        Begin(clip, 0);
    }

    void Begin(AudioClip c, double length)
    {
        if (c == null || m_destroyed) return;
        m_playing = true;
        m_paused = false;
        m_elapsed = 0;
        m_length = Math.Max(length, c.length);
        m_startFrame = World.frame;
        if (!s_playing.Contains(this)) s_playing.Add(this);
    }
    public void Stop()
    {
        m_playing = m_paused = false;
        m_elapsed = 0;
        s_playing.Remove(this);
    }
    public void Pause()
    {
        if (!m_playing) return;
        m_playing = false;
        m_paused = true;
        s_playing.Remove(this);
    }
    public void UnPause()
    {
        if (!m_paused) return;
        m_paused = false;
        m_playing = true;
        m_startFrame = World.frame;
        if (!s_playing.Contains(this)) s_playing.Add(this);
    }

    /// <summary>End of each frame: a non-looping source stops once its clip has played (a blank clip at the next frame).</summary>
    internal static void Tick(float dt)
    {
        foreach (AudioSource s in s_playing.ToArray())
        {
            if (s.m_destroyed) { s_playing.Remove(s); continue; }
            if (s.m_startFrame >= World.frame) continue;
            s.m_elapsed += dt * Math.Abs(s.pitch);
            if (s.m_elapsed < s.m_length) continue;
            if (s.loop && s.m_length > 0) s.m_elapsed %= s.m_length;
            else if (!s.loop) s.Stop();
        }
    }

    internal static void Clear() { s_playing.Clear(); }
}
