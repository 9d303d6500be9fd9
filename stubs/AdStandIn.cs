/*
 * Stand-in helper shared by the AdMob and MoPub stand-ins (no ad network is reached). The setting
 * ADS_STANDIN picks how every ad answers: "reward" (the default: loads succeed, a rewarded video
 * is watched to the end), "skip" (a rewarded video is closed before its reward) or "nofill" (every
 * load fails).
 */
using System;

static class AdStandIn
{
    internal static string Answer
    {
        get
        {
            string v = Environment.GetEnvironmentVariable("ADS_STANDIN");
            return string.IsNullOrEmpty(v) ? "reward" : v;
        }
    }

    internal static bool NoFill => Answer == "nofill";

    internal static bool Watched => Answer == "reward";

    internal static void Print(string network, string adEvent, string adUnit)
    {
        Console.WriteLine(network + " stand-in: " + adEvent + " " + adUnit);
    }
}
