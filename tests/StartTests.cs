/*
 * The start, the menu, the title, the settings file, and a game saved and resumed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks what each start shows and what survives between starts of the program. Runs that share
/// one data folder are chained so that a later Run reads what an earlier one wrote. Passing keep:
/// true leaves the folder in place, and the last Run in a chain deletes it.
/// </summary>
public class StartTests
{
    /// <summary>
    /// The last row gives an identifier with no game, so no MainGrid is found and both sides of the
    /// type check are null.
    /// </summary>
    [Theory]
    [InlineData("com.mivetro.attack", typeof(ClassicGrid), 1)]
    [InlineData("com.mivetro.defend", typeof(ClassicGrid), 2)]
    [InlineData("com.mivetro.blitz", typeof(BlitzGrid), 11)]
    [InlineData("com.mivetro.blast", typeof(BlitzGrid), 12)]
    [InlineData("com.example.other", null, 0)]
    public void EachIdentifierStartsItsGrid(string identifier, System.Type grid, int mode)
    {
        using (var run = new Run(identifier))
        {
            MainGrid started = Run.Find<MainGrid>();
            Assert.Equal(grid, started?.GetType());
            if (started != null)
            {
                Assert.Equal(mode, started.gs.mode);
                Assert.True(started.menuOn);
                Assert.Contains("\"PLAY\"", run.Screen());
            }
        }
    }

    [Fact]
    public void SettingsAndProgressAreKept()
    {
        // Three starts share this folder. The first two keep it, and the third deletes it when
        // disposed.
        string data = Directory.CreateTempSubdirectory("game").FullName;
        using (var run = new Run("com.mivetro.attack", data, keep: true))
        {
            Options options = Options.options();
            options.highscore = 120;
            options.bestLevel = 4;
            options.adWait = 30;
            options.Save();
        }
        // Saving writes options1.dat into the data folder.
        Assert.True(File.Exists(Path.Combine(data, "options1.dat")));
        using (var run = new Run("com.mivetro.attack", data, keep: true))
        {
            Assert.Equal(1, Options.options().loadCount);
            // The test expects adWait to read 60 on the next start, not the 30 that was saved.
            Assert.Equal(60, Options.options().adWait);
            // The saved high score appears as a text on the start screen.
            Assert.Contains("\"120\"", run.Screen());
            run.Do("quit");
        }
        using (var run = new Run("com.mivetro.attack", data))
        {
            // The third start sees loadCount 2, so each start after the first adds one.
            Assert.Equal(2, Options.options().loadCount);
            Assert.Equal(120, Options.options().highscore);
            Assert.Equal(4, Options.options().bestLevel);
        }
    }

    [Fact]
    public void TitleTurnsInShrinksAndRises()
    {
        using (var run = new Run("com.mivetro.defend"))
        {
            TitleScript title = Run.Find<TitleScript>();
            run.Do("frames 10");
            Assert.False(title.isDone);
            Assert.True(title.transform.localScale.x > 100);
            // This expects 30 child objects, written as a sum.
            Assert.Equal(2 + 2 * 5 + 18, title.transform.childCount);
            Assert.True(run.Until(() => title.isDone, 800));
            run.Do("frames 100");
            // Once finished and after 100 more frames, the title is back to about unit scale and
            // sits above y 4.5.
            Assert.True(title.transform.localScale.x < 1.01f);
            Assert.True(title.transform.position.y > 4.5f);
            Assert.Contains("\"DEFEND\" at (0.00, ", run.Screen());
        }
    }

    [Fact]
    public void BackCornerAsksToEndTheGame()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            run.Play();
            MainGrid grid = Run.Find<MainGrid>();
            Assert.False(grid.menuOn);

            // The answer is queued before the tap, because the dialog reads its button from
            // console input.
            run.Answer("No");
            // Tapping (60, 1890) opens the End Game dialog. Answering No leaves play running.
            run.Do("tap 60 1890", "frames 5");
            Assert.Contains("Dialog: End Game?", run.Log);
            Assert.False(grid.menuOn);

            run.Answer("Yes");
            // Answering Yes ends the game and returns to the menu.
            run.Do("tap 60 1890", "frames 5");
            Assert.True(grid.menuOn);
            Assert.Contains("\"PLAY\"", run.Screen());
        }
    }

    [Fact]
    public void PauseSavesTheGameAndTheNextStartResumesIt()
    {
        string data = Directory.CreateTempSubdirectory("game").FullName;
        long score;
        int queued;
        using (var run = new Run("com.mivetro.attack", data, keep: true))
        {
            run.Play();
            ClassicGrid grid = Run.Find<ClassicGrid>();
            // Saved while the popped orbs and their points still rise.
            foreach (Orb o in ClassicTests.PlayOrbs(grid).Where(o => o.y > 1.5f && Mathf.Abs(o.x) < 1.2f))
                o.kind = grid.shot.kind;
            ClassicTests.Fire(run, grid);
            Assert.True(run.Until(() => grid.gs.score > 0, 100));
            // A fixed score of 77 gives the resumed game a known value to compare against.
            grid.gs.score = 77;
            queued = grid.shotsQueue.Count;
            run.Do("pause");
            // Pausing writes save10-1.dat into the shared folder.
            Assert.True(File.Exists(Path.Combine(data, "save10-1.dat")));
        }
        // This start does not keep the folder, so the folder is deleted when it ends.
        using (var run = new Run("com.mivetro.attack", data))
        {
            ClassicGrid grid = Run.Find<ClassicGrid>();
            // The resumed game starts straight into play, without the menu, and keeps the score
            // and queue length it was saved with.
            Assert.True(grid.isLoadedGame);
            Assert.False(grid.menuOn);
            Assert.Equal(77, grid.gs.score);
            Assert.Equal(queued, grid.shotsQueue.Count);
            Assert.DoesNotContain("\"PLAY\"", run.Screen());
        }
    }
}
