/*
 * One start of the program, as a player starts it: the example's host builds the scene and the
 * tests feed it the host's own commands. The game's static state is cleared first, as a new
 * process would have it, and the log is kept for the test to read.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Run : IDisposable
{
    public readonly string Data;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;
    readonly bool keep;

    /// <summary>Starts the game with its settings and saved games in data (a new folder if none
    /// is given), deleted at the end unless kept for a later start.</summary>
    public Run(string identifier, string data = null, int seed = 1, string streamingAssets = null, bool keep = false)
    {
        this.keep = keep;
        Data = data ?? Directory.CreateTempSubdirectory("game").FullName;
        Options._options = null;
        Ads.ads = null;
        Ads.isAwayInAd = false;
        typeof(BlastMapReader).GetField("_c", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        if (Environment.GetEnvironmentVariable("WWW_REDIRECT") == null)
            Environment.SetEnvironmentVariable("WWW_REDIRECT", "https://status.stats-server.example:8443=http://localhost:9");
        UnityEngine.Random.InitState(seed);
        Console.SetOut(log);
        Console.SetIn(new StringReader(""));
        Host.Start(identifier, Data);
        if (streamingAssets != null)
            Application.streamingAssetsPath = streamingAssets;
        Do("frames 3");
    }

    /// <summary>Runs host commands, such as "tap 540 960" or "frames 10".</summary>
    public void Do(params string[] commands)
    {
        foreach (string c in commands) Host.Run(c);
    }

    /// <summary>Answers the next dialog with the given button.</summary>
    public void Answer(string label)
    {
        Console.SetIn(new StringReader(label + "\n"));
    }

    public string Log => log.ToString();

    /// <summary>What "show" prints now.</summary>
    public string Screen()
    {
        int from = log.GetStringBuilder().Length;
        Do("show");
        return log.ToString().Substring(from);
    }

    /// <summary>True while an active text on the screen reads exactly so.</summary>
    public static bool Shows(string text)
    {
        foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
            if (t.text == text) return true;
        return false;
    }

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>Runs frames until the condition holds, at most the given number.</summary>
    public bool Until(Func<bool> condition, int frames = 3000)
    {
        for (int i = 0; i < frames; i++)
        {
            if (condition()) return true;
            Do("frames 1");
        }
        return condition();
    }

    public void Play()
    {
        Do("frames 10", "tap 540 960", "frames 3");
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Assert.DoesNotContain("Exception", log.ToString());
        if (!keep) Directory.Delete(Data, true);
    }
}
