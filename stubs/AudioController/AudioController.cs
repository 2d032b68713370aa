// Stands in for the audio controller (ClockStone-style AudioController): logs what plays and stops.
using UnityEngine;

/// <summary>
/// Nothing is heard: each sound, music change, pause and stop is logged ("play Button",
/// "music Map", "stop music Map", ...). The music playing is kept so a stop names it.
/// </summary>
public static class AudioController
{
    private static string s_currentMusic;

    private static bool s_musicEnabled = true;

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
        if (!s_musicEnabled)
        {
            Record("music " + audioID + " not played: music disabled");
            return;
        }
        s_currentMusic = audioID;
        Record("music " + audioID);
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        if (s_currentMusic == null)
        {
            return;
        }
        Record("stop music " + s_currentMusic);
        s_currentMusic = null;
    }

    /// <summary>Disabling music stops the music playing.</summary>
    public static void EnableMusic(bool enabled)
    {
        s_musicEnabled = enabled;
        Record(enabled ? "music enabled" : "music disabled");
        if (!enabled)
        {
            StopMusic();
        }
    }

    public static void PauseAll(float fadeOut)
    {
        Record("pause all");
    }

    public static void UnpauseAll(float fadeIn)
    {
        Record("unpause all");
    }

    private static void Record(string entry)
    {
        Debug.Log("AudioController: " + entry);
    }
}
