/*
 * Loads block shapes once from shapes.txt in the streaming assets and serves them one text row at
 * a time. c() builds the single instance and parses the file; NextLine queues every row of a
 * randomly picked shape plus a dotted separator row, then pops rows from that queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BlastMapReader
{
	private static BlastMapReader _c;

	List<string> shapes = new List<string>();

	public BlastMapReader()
	{
	}

	public static BlastMapReader c() {
		if (_c == null) {
			_c = new BlastMapReader();
			_c.Read();
		}
		return _c;
	}

	private void Read()
	{
        string p = Path.Combine(Application.streamingAssetsPath, "shapes.txt");

        Stream stream;

        if (!File.Exists(p)) {
            var www = new WWW(p);
            while (!www.isDone) {
                UnityEngine.Debug.Log("Load puzzle from " + p + " " + www.bytesDownloaded);
            }
            stream = new MemoryStream(www.bytes);
        }
        else {
            stream = new FileStream(p, FileMode.Open, FileAccess.Read);
        }


		using (StreamReader sr = new StreamReader (stream)) {
			string str = sr.ReadToEnd ();
			// Only a line exactly equal to two dashes ends a shape, so a file with CRLF line
			// endings would not split; rows after the last separator are dropped. Example: ab, cd,
			// --, ef, -- gives the shapes ab\ncd and ef.
			string[] lines = str.Split(new string[] {"\n"}, StringSplitOptions.None);

			string shape = string.Empty;
			foreach (string line in lines) {
				if (line == "--") {
					shapes.Add (shape);
					shape = string.Empty;
				} else {
					if (shape.Length > 0)
						shape = shape + "\n";
					shape = shape + line;
				}
			}
		}
		stream.Close ();
	}

	List<string> nextLines = new List<string> ();

	public string NextLine()
	{
		// An empty shape list makes shapes[0] throw.
		if (nextLines.Count == 0) {
            int at = UnityEngine.Random.Range(0,shapes.Count);
			string shape = shapes[at];
			string[] lines = shape.Split(new string[] {"\n"}, StringSplitOptions.None);
			nextLines.AddRange (lines);
			nextLines.Add (".......");
		}

		string line = nextLines[0];
		nextLines.RemoveAt (0);

		return line;
	}
}
