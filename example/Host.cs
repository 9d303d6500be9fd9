/*
 * The host's part of a run: sets the application and screen facts, builds the scene, and runs the
 * frame loop as it reads touch commands, one a line (see README.md). Screen positions are in
 * pixels from the bottom left, as Unity's Input.mousePosition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Each drag makes this many move steps between press and release, so a whole drag takes 1 + 5
    /// + 1 = 7 frames.
    /// </summary>
    static readonly int DRAG_FRAMES = 5;

    /// <summary>How many numbers each command takes.</summary>
    static readonly Dictionary<string, int> NUMBERS = new Dictionary<string, int>
    {
        { "frames", 1 }, { "down", 2 }, { "up", 2 }, { "tap", 2 }, { "drag", 4 },
    };

    /// <summary>
    /// Call this once before Run. The application and screen facts are set before Scene.Build, so
    /// every object the scene makes sees them.
    /// </summary>
    public static void Start(string identifier, string dataPath = null, int width = 1080, int height = 1920, float dpi = 440)
    {
        Engine.Reset();
        Application.identifier = identifier;
        Application.version = "1.0";
        // With no data directory given, saves go into a folder named after the identifier under
        // the user's local application data.
        Application.persistentDataPath = dataPath ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), identifier);
        // The save files are written into this directory, so it has to exist. Creating a folder
        // that already exists does nothing.
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Screen.width = width;
        Screen.height = height;
        Screen.dpi = dpi;
        Scene.Build();
    }

    /// <summary>Runs one command; false once the game has quit.</summary>
    public static bool Run(string line)
    {
        // Runs of spaces count as one, so "  tap  5 9" gives ["tap", "5", "9"]. A blank line gives
        // no words at all.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A word that is not a number becomes NaN instead of throwing, so the check below can
        // reject it. For example, "tap 10 x" gives [10, NaN].
        float[] n = w.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        // For example, "drag 1 2 3" has 3 numbers where 4 are wanted, so it is rejected. It still
        // returns true so that the input loop goes on.
        if (w.Length > 0 && NUMBERS.TryGetValue(w[0], out int wanted) && (n.Length < wanted || n.Take(wanted).Any(float.IsNaN)))
        {
            Console.WriteLine("Bad command: " + line);
            return true;
        }
        switch (w.Length == 0 ? "" : w[0])
        {
            case "": break;
            // The cast truncates, so "frames 2.7" runs 2 frames and a negative count runs none.
            case "frames": Frames((int)n[0]); break;
            // One frame follows each press or release so the engine handles it before the next
            // command.
            case "down": Engine.Press(n[0], n[1]); Frames(1); break;
            case "up": Engine.Release(n[0], n[1]); Frames(1); break;
            case "tap":
                Engine.Press(n[0], n[1]);
                Frames(1);
                Engine.Release(n[0], n[1]);
                Frames(1);
                break;
            case "drag":
                Engine.Press(n[0], n[1]);
                Frames(1);
                for (int i = 1; i <= DRAG_FRAMES; i++)
                {
                    // The pointer moves in equal steps to the end point. For example, "drag 0 0
                    // 100 50" moves to (20,10), (40,20) and so on up to (100,50), and then
                    // releases there.
                    Engine.Move(n[0] + (n[2] - n[0]) * i / DRAG_FRAMES, n[1] + (n[3] - n[1]) * i / DRAG_FRAMES);
                    Frames(1);
                }
                Engine.Release(n[2], n[3]);
                Frames(1);
                break;
            // Pausing takes focus away before pausing; resuming reverses that order.
            case "pause":
                Engine.SendToAll("OnApplicationFocus", false);
                Engine.SendToAll("OnApplicationPause", true);
                break;
            case "resume":
                Engine.SendToAll("OnApplicationPause", false);
                Engine.SendToAll("OnApplicationFocus", true);
                break;
            case "show": Show(); break;
            case "quit":
                // Returning false ends Program's read loop, which also turns the end of input into
                // "quit".
                Engine.SendToAll("OnApplicationQuit");
                return false;
            default: Console.WriteLine("Unknown command: " + line); break;
        }
        return true;
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>Prints each active text with its world position, from the top of the screen.</summary>
    static void Show()
    {
        Console.WriteLine("Screen:");
        // Texts that are blank or only spaces are skipped. The rest are listed top to bottom, and
        // left to right within the same height.
        foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>()
            .Where(t => t.text.Trim().Length > 0)
            .OrderByDescending(t => t.transform.position.y).ThenBy(t => t.transform.position.x))
        {
            Vector3 p = t.transform.position;
            // Invariant culture with two decimals keeps the output the same on any machine locale.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  \"{0}\" at ({1:F2}, {2:F2})", t.text, p.x, p.y));
        }
    }
}
