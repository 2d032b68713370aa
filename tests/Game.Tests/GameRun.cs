using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// One run of the game as a player starts it: the host program in its own process, with its own
/// save folder, fed commands on standard input. What it printed and what it saved are read back.
/// </summary>
public class GameRun : IDisposable
{
    /// <summary>A new player's first stage, its tutorial clicked through and won by two swipes; the map opens after it and its first area's story is read.</summary>
    public static readonly string[] WinFirstStage =
    {
        "frames 150", "click UIFTUE/NextBtn", "swipe Block(3,0) left", "frames 80", "swipe Block(6,5) down", "frames 300",
        "click UIStory/Dialog", "frames 20", "click UIStory/Dialog", "frames 150",
    };

    public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>What the last run logged (its standard error).</summary>
    public string Log { get; private set; }

    public GameRun()
    {
    }

    /// <summary>A run that goes on from another run's save.</summary>
    public GameRun(GameRun from)
    {
        Directory.CreateDirectory(SaveDir);
        foreach (string file in Directory.GetFiles(from.SaveDir))
        {
            File.Copy(file, Path.Combine(SaveDir, Path.GetFileName(file)));
        }
    }

    public string Play(params string[] commands)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"");
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        start.Environment["GAME_DATA_DIR"] = SaveDir;
        using (Process process = Process.Start(start))
        {
            StringBuilder log = new StringBuilder();
            process.ErrorDataReceived += (sender, e) => { lock (log) { log.AppendLine(e.Data); } };
            process.BeginErrorReadLine();
            process.StandardInput.WriteLine(string.Join("\n", commands));
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Log = log.ToString().Replace("\r", "");
            return output;
        }
    }

    /// <summary>
    /// Commands from single commands and lists of them; each swipe is followed by the 80 frames a
    /// move takes to settle.
    /// </summary>
    public static string[] Script(params object[] parts)
    {
        List<string> all = new List<string>();
        foreach (object part in parts)
        {
            foreach (string one in part as string[] ?? new string[] { (string)part })
            {
                all.Add(one);
                if (one.StartsWith("swipe"))
                {
                    all.Add("frames 80");
                }
            }
        }
        return all.ToArray();
    }

    /// <summary>An int the game saved, or null.</summary>
    public int? SavedInt(string key)
    {
        JObject prefs = JObject.Parse(File.ReadAllText(Path.Combine(SaveDir, "PlayerPrefs.json")));
        JToken value = prefs["Ints"][key];
        return value == null ? (int?)null : (int)value;
    }

    public string SavedString(string key)
    {
        JObject prefs = JObject.Parse(File.ReadAllText(Path.Combine(SaveDir, "PlayerPrefs.json")));
        JToken value = prefs["Strings"] == null ? null : prefs["Strings"][key];
        return value == null ? null : (string)value;
    }

    /// <summary>Changes the save between runs, as time passing or an earlier session would have left it.</summary>
    public void Save(string section, string key, JToken value)
    {
        string file = Path.Combine(SaveDir, "PlayerPrefs.json");
        JObject prefs = JObject.Parse(File.ReadAllText(file));
        prefs[section][key] = value;
        File.WriteAllText(file, prefs.ToString());
    }

    public void Dispose()
    {
        if (Directory.Exists(SaveDir))
        {
            Directory.Delete(SaveDir, true);
        }
    }
}
