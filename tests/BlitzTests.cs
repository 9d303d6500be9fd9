/*
 * BLITZ and BLAST, played with the host's touch commands. A test's board is a game saved in
 * BlitzGrid's format, which the next start resumes.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BlitzTests
{
    /// <summary>
    /// Item codes written as a block's item byte; 0 means none.
    /// </summary>
    const int BALL = 1, STAR = 2, THREE = 3, FREEZE = 4;
    /// <summary>
    /// Seven columns span 2 × 6.6666665 world units, so one cell is about 1.905. Column c is
    /// centred at x = CELL * (c - 3): column 3 at 0, column 0 at about -5.714.
    /// </summary>
    internal const float CELL = 2 * 6.6666665f / 7;

    /// <summary>Saves a BLITZ game at level 1 with the given blocks, each {row, column, n, item},
    /// and the shooter under the middle column.</summary>
    static string Board(params int[][] blocks)
    {
        string data = Directory.CreateTempSubdirectory("game").FullName;
        // The bytes must match BlitzGrid's save format field for field. That is a header, the
        // block count, then for each block a 1 byte, row, column, n and the item as one byte, and
        // a closing 999. A mismatch would leave the board unresumed.
        using (var w = new BinaryWriter(File.Create(Path.Combine(data, "save10-11.dat"))))
        {
            w.Write((short)1);
            w.Write(1);
            w.Write(0L);
            w.Write(1);
            w.Write(0f);
            w.Write(blocks.Length);
            foreach (int[] b in blocks)
            {
                w.Write((byte)1);
                w.Write(b[0]);
                w.Write(b[1]);
                w.Write(b[2]);
                w.Write((byte)b[3]);
            }
            w.Write(999);
        }
        return data;
    }

    /// <summary>Aims straight up from the shooter, fires, and waits for every ball to be back.</summary>
    static void FireUp(Run run, BlitzGrid grid)
    {
        int level = grid.gs.level;
        // Drags from (540, 300) up to (540, 960), in pixels from the bottom left, so the aim is
        // straight up.
        run.Do("drag 540 300 540 960");
        // The level goes up only once every ball is back, which marks the end of the round. 1000
        // frames are 20 s of the clock.
        Assert.True(run.Until(() => grid.gs.level == level + 1, 1000));
    }

    static Orb[] LiveBalls()
    {
        // Only Dynamic bodies are moved by the physics step, so these are the balls still in
        // flight.
        return Object.FindObjectsOfType<Orb>().Where(o => o.GetComponent<Rigidbody2D>().bodyType == RigidbodyType2D.Dynamic).ToArray();
    }

    static Block At(BlitzGrid grid, int column)
    {
        // Gives the lowest block whose centre lies within 0.1 of the column's x. For column 0 that
        // is near -5.714.
        return grid.blocks.OrderBy(b => b.transform.position.y).First(b => Mathf.Abs(b.transform.position.x - CELL * (column - 3)) < 0.1f);
    }

    [Fact]
    public void EachHitTakesOneFromTheBlockAboveAndScores()
    {
        // One block with n = 2 straight above the shooter in column 3.
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 2, 3, 2, 0 })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            Block block = At(grid, 3);
            Assert.False(grid.menuOn);

            FireUp(run, grid);
            // One round takes one from n and scores one point. The block's number is shown at x
            // 0.00, the middle column.
            Assert.Equal(1, block.n);
            Assert.Equal(1, grid.gs.score);
            Assert.Contains("\"1\" at (0.00, ", run.Screen());
            Assert.Contains("Sound Sounds/pop.wav", run.Log);

            FireUp(run, grid);
            // The second hit takes it to zero, and the block is gone from the list.
            Assert.DoesNotContain(block, grid.blocks);
            Assert.Equal(2, grid.gs.score);
        }
    }

    [Fact]
    public void AnExtraBallIsOneMoreBallFromTheNextRound()
    {
        // A block with n 0 carrying the extra-ball item.
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 2, 3, 0, BALL })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            FireUp(run, grid);
            Assert.Equal(2, grid.gs.numBalls);
            Assert.Contains("Sound Sounds/level.wav", run.Log);
            run.Do("drag 540 300 540 960");
            // The next shot launches both balls within 20 frames.
            Assert.True(run.Until(() => LiveBalls().Length == 2, 20));
        }
    }

    [Fact]
    public void AStarGivesItsBonus()
    {
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 2, 3, 0, STAR })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            FireUp(run, grid);
            // A star is worth 10 points, which also becomes the saved high score.
            Assert.Equal(10, grid.gs.score);
            Assert.Equal(10, Options.options().highscore);
        }
    }

    [Fact]
    public void ThreeGivesThreeMoreBallsForThatRoundOnly()
    {
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 2, 3, 0, THREE })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            run.Do("drag 540 300 540 960");
            // The single ball plus three extra makes four in flight.
            Assert.True(run.Until(() => LiveBalls().Length == 4, 100));
            Assert.True(run.Until(() => grid.gs.level == 2, 1000));
            // After the round the count falls back to one ball.
            Assert.Equal(1, grid.gs.numBalls);
        }
    }

    [Theory]
    [InlineData(BALL)]
    [InlineData(STAR)]
    [InlineData(FREEZE)]
    public void AnItemThatTwoBallsEnterInOneFrameIsTakenOnce(int item)
    {
        // The block at row 0, column 0 watches the rows: it stays in place only if FREEZE was
        // taken.
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 0, 0, 5, 0 }, new[] { 2, 3, 0, item })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            Block block = At(grid, 0);
            // One cell under the item's block, so a ball placed there at 20 units/s enters the
            // item almost at once.
            Vector3 under = At(grid, 3).transform.position - new Vector3(0, CELL, 0);
            float y = block.transform.position.y;
            // Two balls, so two can reach the item together.
            grid.gs.numBalls = 2;
            run.Do("drag 540 300 540 960");
            Assert.True(run.Until(() => LiveBalls().Length == 2, 20));
            float dx = -0.15f;
            foreach (Orb ball in LiveBalls())
            {
                // dx flips before each use: the first ball goes to +0.15 and the second to -0.15,
                // side by side under the item.
                ball.transform.position = under + new Vector3(dx *= -1, 0, 0);
                ball.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 20);
            }

            Assert.True(run.Until(() => grid.gs.level == 2, 1000));
            // Taken once, BALL makes 2 + 1 = 3, STAR gives 10, and FREEZE keeps the watching
            // block's y.
            Assert.Equal(item == BALL ? 3 : 2, grid.gs.numBalls);
            Assert.Equal(item == STAR ? 10 : 0, grid.gs.score);
            Assert.Equal(item == FREEZE, block.transform.position.y == y);
        }
    }

    [Fact]
    public void FreezeKeepsTheRowsInPlace()
    {
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 0, 0, 5, 0 }, new[] { 2, 3, 0, FREEZE })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            Block block = At(grid, 0);
            float y = block.transform.position.y;

            FireUp(run, grid);
            // The frozen round neither moves the rows nor adds a new one, so the list holds only
            // the old block.
            Assert.Equal(y, block.transform.position.y);
            Assert.Equal(new[] { block }, grid.blocks);

            FireUp(run, grid);
            // The freeze lasts one round; the next one moves the block down a cell.
            Assert.Equal(y - CELL, block.transform.position.y, 3);
        }
    }

    [Fact]
    public void AllBallsBackGiveTheNextLevelAndANewRow()
    {
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 0, 0, 5, 0 })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            Block block = At(grid, 0);
            float y = block.transform.position.y;

            FireUp(run, grid);
            Assert.Equal(2, grid.gs.level);
            Assert.Equal(y - CELL, block.transform.position.y, 3);
            // A new row fills the top place the old block left.
            Assert.Contains(grid.blocks, b => Mathf.Abs(b.transform.position.y - y) < 0.01f);
            // Only blocks that show a number are checked. New blocks carry n = 2, the new level.
            Assert.All(grid.blocks.Where(b => b.transform.position.y > y - 0.01f && b.blockSprite.activeSelf), b => Assert.Equal(2, b.n));
            Assert.Contains("\"2\" at (6.57, -9.05)", run.Screen());
        }
    }

    [Fact]
    public void ABlockAtTheBottomEndsTheGame()
    {
        // A 1080 x 1920 screen has nine rows above the shooter's.
        using (var run = new Run("com.mivetro.blitz", Board(new[] { 8, 0, 99, 0 })))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            FireUp(run, grid);
            Assert.True(Run.Shows("GAME OVER"));
            Assert.True(run.Until(() => grid.menuOn, 500));
            run.Do("frames 20");
            Assert.Contains("\"CONTINUE\"", run.Screen());
        }
    }

    [Fact]
    public void BlastRowsFollowTheShapesFile()
    {
        string assets = Directory.CreateTempSubdirectory("assets").FullName;
        // The test expects each x in the first line to mark a numbered column: 0, 2, 4 and 6.
        File.WriteAllText(Path.Combine(assets, "shapes.txt"), "x.x.x.x\n--\n");
        using (var run = new Run("com.mivetro.blast", streamingAssets: assets))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            // Turns each shown block's x back into its column. For example, x ≈ -5.714 gives
            // round(-3 + 3) = 0.
            int[] Numbered() => grid.blocks.Where(b => b.blockSprite.activeSelf)
                .Select(b => Mathf.RoundToInt(b.transform.position.x / CELL + 3)).OrderBy(c => c).ToArray();

            Assert.Equal(new[] { 0, 2, 4, 6 }, Numbered());
            run.Play();
            // PLAY starts with an empty board, and the first round brings the shape's row back.
            Assert.Empty(Numbered());
            FireUp(run, grid);
            Assert.Equal(new[] { 0, 2, 4, 6 }, Numbered());
        }
        // Removes the temporary assets folder after the Run has ended.
        Directory.Delete(assets, true);
    }

    [Fact]
    public void HelpRunsTheTutorialAndGivesTheMenuBack()
    {
        using (var run = new Run("com.mivetro.blitz"))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            // Taps the top right corner, which starts the tutorial at step 1 in place of the menu.
            run.Do("frames 10", "tap 1020 1890", "frames 2");
            Assert.Equal(1, grid.teachStep);
            Assert.True(Run.Shows("DRAG TO AIM"));
            Assert.False(Run.Shows("PLAY"));
            // The tutorial's own shot finishes a round, then its steps run out and the menu
            // returns.
            Assert.True(run.Until(() => grid.gs.level == 2, 300));
            Assert.True(run.Until(() => grid.teachStep == 0, 1500));
            Assert.True(grid.menuOn);
            Assert.True(Run.Shows("PLAY"));
        }
    }

    [Fact]
    public void PauseSavesTheBlocksAndTheNextStartResumesThem()
    {
        string data = Directory.CreateTempSubdirectory("game").FullName;
        string before;
        // keep: true leaves the saved game in the folder for the second Run.
        using (var run = new Run("com.mivetro.blast", data, keep: true))
        {
            run.Play();
            BlitzGrid grid = Run.Find<BlitzGrid>();
            FireUp(run, grid);
            // Records each block's position and n, so the resumed board can be compared exactly.
            before = string.Join(" ", grid.blocks.Select(b => b.transform.position + ":" + b.n));
            run.Do("pause");
        }
        using (var run = new Run("com.mivetro.blast", data))
        {
            BlitzGrid grid = Run.Find<BlitzGrid>();
            // The game resumes straight into play at level 2, with no menu, and every block
            // matches in place and number.
            Assert.False(grid.menuOn);
            Assert.Equal(2, grid.gs.level);
            Assert.Equal(before, string.Join(" ", grid.blocks.Select(b => b.transform.position + ":" + b.n)));
        }
    }
}
