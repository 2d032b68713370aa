// Stands in for the audio controller (ClockStone-style AudioController): records what plays and stops, and logs it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Nothing is heard: each sound, music change, pause and stop is added to History ("play Button",
/// "music Map", "stop music Map", ...) and logged. CurrentMusic is the music playing, or null.
/// </summary>
public static class AudioController
{
    public static readonly List<string> History = new List<string>();

    public static string CurrentMusic { get; private set; }

    public static bool MusicEnabled { get; private set; } = true;

    public static bool Paused { get; private set; }

    public static void Play(string audioID)
    {
        Record("play " + audioID);
    }

    public static void Play(string audioID, float volume, float delay = 0f, float startTime = 0f)
    {
        Record(string.Format("play {0} (volume {1}, delay {2} s, from {3} s)", audioID, volume, delay, startTime));
    }

    /// <summary>Switches the music to audioID, unless music is disabled.</summary>
    public static void PlayMusic(string audioID)
    {
        if (!MusicEnabled)
        {
            Record("music " + audioID + " not played: music disabled");
            return;
        }
        CurrentMusic = audioID;
        Record("music " + audioID);
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        if (CurrentMusic == null)
        {
            return;
        }
        Record("stop music " + CurrentMusic);
        CurrentMusic = null;
    }

    /// <summary>Disabling music stops the music playing.</summary>
    public static void EnableMusic(bool enabled)
    {
        MusicEnabled = enabled;
        Record(enabled ? "music enabled" : "music disabled");
        if (!enabled)
        {
            StopMusic();
        }
    }

    public static void PauseAll(float fadeOut)
    {
        Paused = true;
        Record("pause all");
    }

    public static void UnpauseAll(float fadeIn)
    {
        Paused = false;
        Record("unpause all");
    }

    private static void Record(string entry)
    {
        History.Add(entry);
        Debug.Log("AudioController: " + entry);
    }
}
