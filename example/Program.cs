/*
 * Starts the game as a player's device would: example <app identifier> [--data DIR]
 * [--screen WIDTHxHEIGHT] [--dpi DPI], then reads commands from standard input until quit.
 */
using System;
using System.Globalization;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: example <app identifier> [--data DIR] [--screen WIDTHxHEIGHT] [--dpi DPI]");
            return 2;
        }
        string data = null;
        int width = 1080, height = 1920;
        float dpi = 440;
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            if (args[i] == "--dpi") dpi = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
            if (args[i] == "--screen")
            {
                string[] wh = args[i + 1].Split('x');
                width = int.Parse(wh[0]);
                height = int.Parse(wh[1]);
            }
        }
        Host.Start(args[0], data, width, height, dpi);
        while (Host.Run(Console.ReadLine() ?? "quit"))
        {
        }
        return 0;
    }
}
