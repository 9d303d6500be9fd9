/*
 * The rewarded video behind CONTINUE on both ad networks, the interstitial's cool-down, and the
 * stats call against the stats server's replacement.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class AdsTests
{
    /// <summary>A data folder whose settings pick the ad networks for the next start.</summary>
    static string Networks(bool admob, bool mopub, string identifier = "com.mivetro.attack")
    {
        // A fresh temporary folder, so no earlier test's saved options leak in.
        string data = Directory.CreateTempSubdirectory("game").FullName;
        // This Run exists only to save the options. keep: true leaves the folder as it is for the
        // Run the caller starts next on it.
        using (var run = new Run(identifier, data, keep: true))
        {
            Options options = Options.options();
            options.nextAdmob = admob;
            options.nextMopub = mopub;
            options.Save();
        }
        return data;
    }

    /// <summary>Runs frames until the condition holds, for up to ten seconds of the clock: the
    /// stats call goes over a real connection.</summary>
    static bool Answered(Run run, Func<bool> condition)
    {
        // SpinUntil re-checks the lambda, which plays one frame each time so the game can pick up
        // the finished download. It stops when the condition holds or ten real seconds pass, and
        // returns false on a timeout, which the callers assert.
        return SpinWait.SpinUntil(() => { run.Do("frames 1"); return condition(); }, TimeSpan.FromSeconds(10));
    }

    static void Answer(string answer)
    {
        // Passing null removes the variable.
        Environment.SetEnvironmentVariable("ADS_STANDIN", answer);
    }

    /// <summary>
    /// Each network gets all three answers. A reward or a failed load (nofill) lets the game go on;
    /// only a skipped video does not.
    /// </summary>
    [Theory]
    [InlineData(true, "reward", true)]
    [InlineData(true, "skip", false)]
    [InlineData(true, "nofill", true)]
    [InlineData(false, "reward", true)]
    [InlineData(false, "skip", false)]
    [InlineData(false, "nofill", true)]
    public void ContinueGoesOnAsTheRewardedVideoEnds(bool admob, string answer, bool goesOn)
    {
        Answer(answer);
        try
        {
            // Networks(admob, !admob) turns on exactly one network, so the log line asserted below
            // must name that one.
            using (var run = new Run("com.mivetro.attack", Networks(admob, !admob)))
            {
                ClassicGrid grid = ClassicTests.GameOverOutOfShots(run);
                // After 20 frames of the game-over menu, a tap at the middle of the 1080 x 1920
                // screen presses CONTINUE.
                run.Do("frames 20", "tap 540 960", "frames 2");
                // A nofill answer logs "failed", while a reward or a skip logs "closed".
                Assert.Contains((admob ? "AdMob" : "MoPub") + " stand-in: rewarded video " + (answer == "nofill" ? "failed" : "closed"), run.Log);
                if (goesOn)
                {
                    Assert.True(Run.Shows("CONTINUE GAME"));
                    Assert.True(Run.Shows("1 BUBBLES CLEARED"));
                    Assert.False(grid.menuOn);
                    Assert.NotNull(grid.shot);
                }
                else
                {
                    // Without a reward the game over runs its course: the menu comes back, then
                    // PLAY, and CONTINUE is no longer shown.
                    Assert.True(run.Until(() => grid.menuOn, 300));
                    Assert.True(run.Until(() => Run.Shows("PLAY"), 300));
                    Assert.False(Run.Shows("CONTINUE"));
                }
            }
        }
        finally
        {
            // Runs even when an assert fails, so later tests start without a forced answer.
            Answer(null);
        }
    }

    [Fact]
    public void ContinueInBlitzClearsTheLowestRows()
    {
        using (var run = new Run("com.mivetro.blitz"))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            run.Play();
            // Counts the blocks showing a number before the game ends, which is the count the
            // CONTINUE message must report.
            int numbered = grid.blocks.FindAll(b => b.blockSprite.activeSelf).Count;
            BlitzGameOver(run, grid);

            run.Do("frames 20", "tap 540 960", "frames 2");
            Assert.True(Run.Shows("CONTINUE GAME"));
            Assert.True(Run.Shows(numbered + " BLOCKS CLEARED"));
            // CONTINUE must have removed every block lower than four cells above FIRE_Y.
            Assert.DoesNotContain(grid.blocks, b => b.transform.position.y < grid.FIRE_Y + 4 * BlitzTests.CELL);
            Assert.False(grid.menuOn);
            // One more shot has to finish a round and reach level 3, which shows that play really
            // goes on.
            run.Do("drag 540 300 540 960");
            Assert.True(run.Until(() => grid.gs.level == 3, 1000));
        }
    }

    /// <summary>Moves BLITZ's blocks down eight rows, too strong for one hit, and fires, so the
    /// round ends the game.</summary>
    static void BlitzGameOver(Run run, BlitzGrid grid)
    {
        foreach (Block b in grid.blocks)
        {
            // Eight cells down brings every block near the bottom. With n = 99 no shot can clear
            // them, so the round that follows ends the game.
            b.transform.position -= new Vector3(0, 8 * BlitzTests.CELL, 0);
            b.n = 99;
        }
        // Drags up from low in the middle of the screen, which fires straight up.
        run.Do("drag 540 300 540 960");
        Assert.True(run.Until(() => grid.menuOn, 600));
    }

    [Fact]
    public void MopubShowsARewardedVideoAndAnInterstitialAgainInTheSameLaunch()
    {
        using (var run = new Run("com.mivetro.blitz", Networks(false, true, "com.mivetro.blitz")))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            Func<string, int> count = what => Regex.Matches(run.Log, "MoPub stand-in: " + what).Count;
            // Running two games makes each count reach 2, which a once-per-launch ad could not do.
            for (int game = 1; game <= 2; game++)
            {
                // CONTINUE plays a rewarded video and the game goes on, until the player ends it.
                run.Play();
                BlitzGameOver(run, grid);
                run.Do("frames 20", "tap 540 960", "frames 2");
                Assert.Equal(game, count("rewarded video closed"));
                Assert.True(Run.Shows("CONTINUE GAME"));
                // The answer is set before the tap at the top left corner (y counts from the
                // bottom) that ends the game. The 3000 frames that follow are 60 s of the clock at
                // 0.02 s a frame.
                run.Answer("Yes");
                run.Do("tap 60 1890", "frames 3000");

                // A game over left to count down shows an interstitial, the cool-down past.
                run.Play();
                BlitzGameOver(run, grid);
                // count reaches game, so exactly one interstitial per game.
                Assert.True(run.Until(() => count("interstitial shown") == game, 400));
                Assert.True(run.Until(() => Run.Shows("PLAY"), 400));
            }
        }
    }

    [Fact]
    public void AnInterstitialFollowsAGameOverOnlyOnceWithinTheCoolDown()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            Func<int> shown = () => Regex.Matches(run.Log, "interstitial shown").Count;
            ClassicTests.GameOverOutOfShots(run);
            // The first game over shows an interstitial.
            Assert.True(run.Until(() => shown() == 1, 400));

            ClassicTests.GameOverOutOfShots(run);
            // The second game over, still within the cool-down, reaches PLAY. Fifty more frames
            // show that no interstitial came late.
            Assert.True(run.Until(() => Run.Shows("PLAY"), 400));
            run.Do("frames 50");
            Assert.Equal(1, shown());

            // 2500 frames add 50 s of clock. With the time the games took, that passes the
            // cool-down, so the third game over shows the second interstitial.
            run.Do("frames 2500");
            ClassicTests.GameOverOutOfShots(run);
            Assert.True(run.Until(() => shown() == 2, 400));
        }
    }

    [Fact]
    public void TheStatsAnswerChangesTheAdSettingsAndTheyAreSaved()
    {
        // Binding to port 0 lets the system pick a free port. The listener stops at once so that
        // StatsServer can bind that number.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        int number = ((IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        // The test expects a1=0 to turn off nextAdmob, a2=1 to turn on nextMopub, apw to set
        // adPreWait and aw to set adWait.
        HttpListener server = StatsServer.Start(number, "a1=0 a2=1 apw=30 aw=90");
        // Per the WWW stub's FROM=TO rule, a stats URL beginning with the named server is
        // rewritten to begin with this local address. Its path, such as /s?a=Blitz&m=..., is kept
        // and reaches StatsServer.
        Environment.SetEnvironmentVariable("WWW_REDIRECT", "https://status.stats-server.example:8443=http://127.0.0.1:" + number);
        try
        {
            using (var run = new Run("com.mivetro.blitz"))
            {
                // nextMopub is false by default, so its turning true marks the answer as applied.
                Assert.True(Answered(run, () => Options.options().nextMopub));
                Assert.Contains("Stats query: /s?a=Blitz&m=", run.Log);
                Assert.False(Options.options().nextAdmob);
                Assert.Equal(30, Options.options().adPreWait);
                Assert.Equal(90, Options.options().adWait);

                // With _options cleared, the values asserted next must come from what was saved in
                // the data folder.
                Options._options = null;
                Assert.True(Options.options().nextMopub);
                Assert.Equal(30, Options.options().adPreWait);
                Assert.Equal(90, Options.options().adWait);
            }
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable("WWW_REDIRECT", null);
        }
    }

    [Fact]
    public void WithoutAStatsServerTheSettingsStayAndTheErrorIsLogged()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            // Without WWW_REDIRECT the call goes to the named server, and the test expects it to
            // fail with the error logged.
            Assert.True(Answered(run, () => run.Log.Contains("WWW Error")));
            // The defaults stay: nextAdmob on, adWait 60, and no options1.dat written.
            Assert.True(Options.options().nextAdmob);
            Assert.Equal(60, Options.options().adWait);
            Assert.False(File.Exists(Path.Combine(run.Data, "options1.dat")));
        }
    }
}
