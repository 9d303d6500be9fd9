/*
 * Holds one game's mode, score, level and difficulty numbers, plus mode codes and orb identifiers
 * shared as static constants.
 */
using UnityEngine;

public class GameState {

    public static int ATTACK=1, DEFEND=2, SLIDES=3, BLITZ=11, BLAST=12;

    public static int mode_s = 0;
    public int mode;

    public bool DEBUG;

    public long score;
    public int skipPenalty;
    public int numFires;

    public int level = 1;
    public int numBalls=1;
    public int diff = 2;

    private static int DIA=17, GRID_W=DIA+1+DIA, GRID_H=DIA+1+DIA;

    public static int ORB_CENTER = 100;
    public static int ORB_BALL0 = 10;
    public static int ORB_BALL1 = 11;
    public static int ORB_BALL10 = 20;

    // Use this for initialization
    public GameState() {
        // Copies the static mode_s, so it must be set before a GameState is created.
        mode = mode_s;
    }
}
