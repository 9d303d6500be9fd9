/*
 * Keeps one shared set of settings and progress, loaded lazily from a binary file named by gs.mode
 * and written back in the same field order. The static gs must be set before the first options()
 * call, since Load and Save build the file name from it. A successful Load marks the data dirty,
 * so SaveIfNeeded writes the incremented launch count back, and Save clears the flag.
 */
using System;
using System.IO;
using UnityEngine;


public class Options
{
    public static string STORE = "Google";

    public static Options _options = null;

    public static GameState gs;


    public bool needsSave;
    public int bestLevel;
    public long mastery;

    public short mode;

    public bool nextAdmob = true;
    public bool nextMopub = false;
    public int adPreWait = 60;
    public int adWait = 60;

    public bool music;
    public bool sfx;
    public bool colorGlow;
    public long ladderId;
    public int loadCount;

    private short ver = 1;
    private short firstVer = 1;
    public long highscore;
    private long firstTime;
    private long lastTime;

    public static GameObject[] m_RefractionObjects;

    /// <summary>
    /// Creates and loads the instance on the first call only; later calls return it unchanged, so a
    /// later change of gs.mode does not reload it.
    /// </summary>
    public static Options options()
    {
        if (_options == null)
        {
            _options = new Options();
            _options.Load();
        }

        return _options;
    }

    public void initNop()
    {

    }

    private void Load()
    {
        try
        {
            Debug.Log("gs=" + (gs != null));

            // A null gs throws here inside the try, so defaults are kept and only the error is
            // logged.
            string filename = Application.persistentDataPath + "/options" + gs.mode + ".dat";
            Debug.Log("Load from " + filename);

            if (File.Exists(filename))
            {
                using Stream s = new FileStream(filename, FileMode.Open);
                BinaryReader r = new BinaryReader(s);

                ver = r.ReadInt16();
                short newMode = r.ReadInt16();
                music = r.ReadByte() == 1;
                sfx = r.ReadByte() == 1;
                ladderId = r.ReadInt64();
                // Math.Max keeps the larger of the in-memory and stored values; on a fresh
                // instance the fields are zero, so the stored value wins.
                bestLevel = Math.Max(bestLevel, r.ReadInt32());
                mastery = Math.Max(mastery, r.ReadInt64());
                highscore = Math.Max(highscore, r.ReadInt64());
                loadCount = r.ReadInt32();
                loadCount++;
                needsSave = true;
                colorGlow = r.ReadByte() == 1;
                r.ReadByte(); r.ReadByte();
                // 1 selects nextAdmob, 2 selects nextMopub, and any other value clears both; Save
                // uses the same encoding but writes 1 when both flags are true.
                int i = r.ReadByte();
                if (i == 1)
                {
                    nextAdmob = true;
                }
                else
                {
                    nextAdmob = false;
                }
                if (i == 2)
                {
                    nextMopub = true;
                }
                else
                {
                    nextMopub = false;
                }
                adPreWait = r.ReadInt16();
                adWait = r.ReadInt16();
                // A stored adWait of 30 becomes 60, while adPreWait is kept as stored.
                if (adWait < 60)
                {
                    adWait = 60;
                }
                firstVer = r.ReadInt16();
                // Reserved slots are read only to stay aligned with the layout Save writes.
                r.ReadInt16();
                r.ReadInt32();
                r.ReadInt32();
                r.ReadInt32();
                firstTime = r.ReadInt64();
                lastTime = r.ReadInt64();
                r.ReadInt64();
                r.ReadInt64();
                r.ReadInt64();
                r.ReadSingle();
                r.ReadSingle();
                r.ReadSingle();
                r.ReadSingle();
                r.ReadSingle();
                s.Close();
            }
        }
        catch
        {
            Debug.Log("Options read error");
        }
        // Runs even when no file exists or reading failed: firstTime is set once, and lastTime is
        // set on every load.
        if (firstTime <= 0)
        {
            firstTime = CurrentTimeMillis();
        }
        lastTime = CurrentTimeMillis();
        if (firstVer <= 0)
        {
            firstVer = 1;
        }
        ver = 1;
    }

    public void Save()
    {
        string filename = Application.persistentDataPath + "/options" + gs.mode + ".dat";
        // The record goes to a temp file first and is then copied over the mode's file, so an
        // interruption while writing leaves the old file in place.
        string tmpfilename = Application.persistentDataPath + "/options-tmp.dat";
        Debug.Log("Save to " + tmpfilename);

        Stream s = new FileStream(tmpfilename, FileMode.Create);
        BinaryWriter w = new BinaryWriter(s);

        w.Write(ver);
        w.Write(mode);
        w.Write(music ? (byte)1 : (byte)0);
        w.Write(sfx ? (byte)1 : (byte)0);
        w.Write(ladderId);
        w.Write(bestLevel);
        w.Write(mastery);
        w.Write(highscore);
        w.Write(loadCount);
        w.Write((byte)(colorGlow ? 1 : 0));
        w.Write((byte)0); w.Write((byte)0);

        if (nextAdmob)
        {
            w.Write((byte)1);
        }
        else if (nextMopub)
        {
            w.Write((byte)2);
        }
        else
        {
            w.Write((byte)0);
        }

        // Narrowed to 16 bits to match ReadInt16 in Load.
        w.Write((short)adPreWait);
        w.Write((short)adWait);
        w.Write(firstVer);
        w.Write((short)0);
        // These literals are int, so each writes four bytes, matching ReadInt32.
        w.Write(0);
        w.Write(0);
        w.Write(0);
        w.Write(firstTime);
        w.Write(lastTime);
        w.Write(0L);
        w.Write(0L);
        w.Write(0L);

        w.Write(0f);
        w.Write(0f);
        w.Write(0f);
        w.Write(0f);
        w.Write(0f);

        s.Close();

        File.Copy(tmpfilename, filename, true);
        // Reached only if the copy succeeds; an exception leaves needsSave true.
        needsSave = false;
    }

    public void SaveIfNeeded()
    {
        if (!needsSave)
        {
            return;
        }
        Save();
    }

    static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Milliseconds elapsed since the Unix epoch in UTC, truncated toward zero.
    /// </summary>
    public static long CurrentTimeMillis()
    {
        return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
    }
}
