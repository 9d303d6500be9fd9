/*
 * ATTACK and DEFEND, played with the host's touch commands.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives ATTACK and DEFEND through the host's touch commands and checks what the game state and
/// screen show afterwards. Each test starts a fresh Run, enters play, then rewrites orb colours in
/// the grid so a single shot has a known outcome. Fire and Ready wait until the shot is at rest
/// before dragging, so a drag never arrives mid-flight. GameOverOutOfShots combines EmptyQueues and
/// recolouring into a shared path to the out-of-shots end, which other test classes also reuse.
/// </summary>
public class ClassicTests
{
    /// <summary>A colour in play other than the given one.</summary>
    static int Other(int kind)
    {
        // If kind is ORB_BALL1 it returns ORB_BALL1 + 1; any other kind returns ORB_BALL1. The
        // result therefore always differs from kind.
        return kind == GameState.ORB_BALL1 ? GameState.ORB_BALL1 + 1 : GameState.ORB_BALL1;
    }

    /// <summary>Waits for the shot to be ready, then drags and releases toward the given screen
    /// point: below the middle for ATTACK's shot down the middle.</summary>
    internal static void Fire(Run run, ClassicGrid grid, int x = 540, int y = 900)
    {
        Ready(run, grid);
        run.Do("drag 540 1500 " + x + " " + y);
    }

    /// <summary>
    /// Fails the test unless, within 100 frames, a shot exists with speed 0 and targetX above 887.
    /// </summary>
    static void Ready(Run run, ClassicGrid grid)
    {
        Assert.True(run.Until(() => grid.shot != null && grid.shot.speed == 0 && grid.shot.targetX > 887, 100));
    }

    internal static IEnumerable<Orb> PlayOrbs(ClassicGrid grid)
    {
        // Cast flattens the two-dimensional grid into one sequence, and only play orbs are kept.
        return grid.grid.Cast<Orb>().Where(o => o.isPlayOrb());
    }

    /// <summary>Leaves the shot in play as the last one.</summary>
    internal static void EmptyQueues(ClassicGrid grid)
    {
        // The lists are also cleared so they do not keep references to the destroyed objects.
        foreach (Orb o in grid.shotsQueue.Concat(grid.shotsSecondaryQueue))
            Object.Destroy(o.gameObject);
        grid.shotsQueue.Clear();
        grid.shotsSecondaryQueue.Clear();
    }

    internal static ClassicGrid GameOverOutOfShots(Run run)
    {
        run.Play();
        ClassicGrid grid = Run.Find<ClassicGrid>();
        // With both queues empty and every play orb recoloured away from the shot, the shot pops
        // nothing and no shots remain after it.
        EmptyQueues(grid);
        foreach (Orb o in PlayOrbs(grid))
            o.kind = Other(grid.shot.kind);
        Fire(run, grid);
        Assert.True(run.Until(() => Run.Shows("(OUT OF SHOTS)"), 200));
        // This waits the default 3000 frames for the menu to come up.
        Assert.True(run.Until(() => grid.menuOn));
        return grid;
    }

    [Fact]
    public void AttackShotIntoAGroupOfItsColourPopsItAndScores()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            run.Play();
            ClassicGrid grid = Run.Find<ClassicGrid>();
            int kind = grid.shot.kind;
            // These are the orbs above y 1.5 within 1.2 of the centre line, where the default shot
            // down the middle arrives.
            List<Orb> group = PlayOrbs(grid).Where(o => o.y > 1.5f && Mathf.Abs(o.x) < 1.2f).ToList();
            foreach (Orb o in PlayOrbs(grid))
                o.kind = group.Contains(o) ? kind : Other(kind);
            int before = PlayOrbs(grid).Count();

            Fire(run, grid);
            Assert.True(run.Until(() => grid.gs.score > 0, 100));

            Assert.All(group, o => Assert.DoesNotContain(o, PlayOrbs(grid)));
            // The check uses <= rather than == so the test still passes if more orbs than the
            // group leave play.
            Assert.True(PlayOrbs(grid).Count() <= before - group.Count);
            Assert.Contains("\"" + grid.gs.score + "\" at (6.57, -10.05)", run.Screen());
            Assert.Contains("Sound Sounds/fire.wav", run.Log);
        }
    }

    [Fact]
    public void TheAimingPreviewPlaysNoFireSound()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            run.Play();
            ClassicGrid grid = Run.Find<ClassicGrid>();
            // The aiming preview is switched on before firing. The single fire sound in the log
            // then shows the preview added none.
            grid.indicatorOn = true;
            Fire(run, grid);
            run.Do("frames 20");
            Assert.Single(run.Log.Split('\n'), l => l.Contains("Sound Sounds/fire.wav"));
        }
    }

    [Fact]
    public void ClearingTheLastOrbCompletesTheLevel()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            run.Play();
            ClassicGrid grid = Run.Find<ClassicGrid>();
            // Every play orb takes the shot's colour, so one hit can clear the whole board.
            foreach (Orb o in PlayOrbs(grid))
                o.kind = grid.shot.kind;
            int spare = grid.shotsSecondaryQueue.Count;

            Fire(run, grid);
            Assert.True(run.Until(() => Run.Shows("LEVEL COMPLETED"), 100));
            Assert.True(run.Until(() => Run.Shows("LEVEL 2"), 500));
            Assert.Equal(2, grid.gs.level);
            Assert.NotEmpty(PlayOrbs(grid));
            // Moving to level 2 adds 7 shots to the secondary queue.
            Assert.Equal(spare + 7, grid.shotsSecondaryQueue.Count);

            // Dropping the cached options makes the next call read them back from the stored
            // settings.
            Options._options = null;
            Assert.Equal(2, Options.options().bestLevel);
        }
    }

    [Fact]
    public void AttackEndsWhenAnOrbComesUpToTheShot()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            run.Play();
            ClassicGrid grid = Run.Find<ClassicGrid>();
            Ready(run, grid);
            // Changing the kind of cell [31, 17] alone must end the game within 10 frames.
            grid.grid[31, 17].kind = GameState.ORB_BALL1;
            Assert.True(run.Until(() => Run.Shows("GAME OVER"), 10));
            Assert.True(run.Until(() => grid.menuOn, 300));
        }
    }

    [Fact]
    public void OutOfShotsIsGameOverThenTheMenuCountsDownToContinue()
    {
        using (var run = new Run("com.mivetro.attack"))
        {
            GameOverOutOfShots(run);
            run.Do("frames 20");
            string screen = run.Screen();
            Assert.Contains("\"CONTINUE\"", screen);
            Assert.Contains("\"ONE MORE LIFE\"", screen);
            // The pattern expects two numbers of the form 3.x, separated by spaces, inside one
            // quoted text.
            Assert.Matches("\"3\\.\\d +3\\.\\d\"", screen);
            Assert.DoesNotContain("\"PLAY\"", screen);

            // After another 250 frames, the offer to continue is gone and PLAY is back.
            run.Do("frames 250");
            screen = run.Screen();
            Assert.DoesNotContain("\"CONTINUE\"", screen);
            Assert.Contains("\"PLAY\"", screen);
        }
    }

    [Fact]
    public void DefendTurnsWhenHitAndEndsWhenAnOrbLandsByTheMiddle()
    {
        using (var run = new Run("com.mivetro.defend"))
        {
            run.Play();
            ClassicGrid grid = Run.Find<ClassicGrid>();
            // This aims off the middle, toward (900, 960); the grid's angle must then move away
            // from 0.
            Fire(run, grid, 900, 960);
            Assert.True(run.Until(() => grid.angle != 0, 200));

            // Cell [17, 18] is set to kind 11 before the second shot. The game must then end
            // within 50 frames.
            grid.grid[17, 18].kind = 11;
            Fire(run, grid, 900, 960);
            Assert.True(run.Until(() => Run.Shows("GAME OVER"), 50));
            Assert.True(run.Until(() => grid.menuOn, 500));
        }
    }
}
