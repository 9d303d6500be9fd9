/*
 * Runs a rotating bubble-shooter board: a 35 by 35 offset-row grid of orbs spins around one centre
 * globe in attack mode or six in defend mode, and the player fires coloured shots into it. Start
 * either resumes a loaded game or starts a new one, and NewGame_nc builds the board with
 * CreateGrid and fills a main shot queue plus a third-scale secondary queue. Aiming sets
 * futureFireAngle and release calls FireShot. Each FixedUpdate then moves the shot through
 * FixedUpdateShot until it touches an occupied cell, when StopShot lands it via LandShot, counts
 * its same-colour group with the CheckHitAtRc flood fill, and BlowHitAndDisconnected pops the
 * group and every orb no longer linked to a centre. The grid, the chk marks of the flood fill, the
 * speed and angle spin pair and the queues are shared by all these steps, and 888 marks an unset
 * angle or target throughout. Save and Load write and read the whole state in one fixed binary
 * order that must stay identical on both sides.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class ClassicGrid : MainGrid
{
    /// <summary>
    /// Half-width of the board: rows and columns run 0..34, and the middle cell (17, 17) is where
    /// the attack-mode centre sits.
    /// </summary>
    private static int DIA = 17;
    private static int GRID_W = DIA + 1 + DIA;
    private static int GRID_H = DIA + 1 + DIA;

    /// <summary>
    /// Orb kind codes: 0 is an empty cell, ORB_CENTER marks a centre globe, ORB_BALL1 is the first
    /// shot colour and ORB_BALL10 the top of the colour range counted by NumTotal; ORB_BALL0 is the
    /// kind of the aim indicator orb.
    /// </summary>
    private static int ORB_CENTER = 100;
    private static int ORB_BALL0 = 10;
    private static int ORB_BALL1 = 11;
    private static int ORB_BALL10 = 20;

    /// <summary>
    /// Bounds read by AddIncomings_unused: a wave starts from NUM_MIN_INCOMING plus a small random
    /// extra drawn from the gap up to NUM_INCOMING, before level terms are added.
    /// </summary>
    private static int NUM_MIN_INCOMING = 6;
    private static int NUM_INCOMING = 8;

    /// <summary>
    /// Colour sprites are indexed by kind - ORB_BALL1 + 1: kind 11 uses slot 1 and kind 17 slot 7,
    /// so slots 1..7 cover the most colours NUM_COLORS allows, and slot 0 serves ORB_BALL0.
    /// </summary>
    public GameObject[] anOrbSprite = new GameObject[8];

    public static float timeAlpha = 0.2f;
    /// <summary>
    /// timeAlpha1 scales every spin sub-step in FixedUpdate; at 1 the step is used as computed.
    /// </summary>
    public static float timeAlpha1 = 1f;

    /// <summary>
    /// FixedUpdate turns SPEED_MUL of the remaining speed into rotation per sub-step, capped at
    /// TURN_SPEED radians. With speed 20 the step is 0.2; with speed 100 it would be 1.0 and is
    /// capped to 0.625.
    /// </summary>
    public static float TURN_SPEED = 0.625f;
    public static float SPEED_MUL = 0.01f;

    /// <summary>
    /// Indexed [row, column]. After CreateGrid every cell holds an Orb, with kind 0 standing for an
    /// empty cell, so cells are read without null checks.
    /// </summary>
    public Orb[,] grid = new Orb[GRID_H, GRID_W];
    /// <summary>
    /// True for cells that were filled when the level's board was built; ContGame_nc pops whatever
    /// has since landed on cells marked false.
    /// </summary>
    public bool[,] grid0 = new bool[GRID_H, GRID_W];

    /// <summary>
    /// Remaining spin impulse, positive or negative. FixedUpdate drains it into angle, and StopShot
    /// and StopIncoming add to it or replace it.
    /// </summary>
    public float speed = 20;

    /// <summary>
    /// Attack mode readies shots at y = 8.
    /// </summary>
    private float SHOT_FIRE_Y_ATTACK = 8;

    /// <summary>
    /// Has no initializer, so it starts at 0 and defend-mode shots are readied at y = 0.
    /// </summary>
    private float SHOT_FIRE_Y;
    public GameObject aCenterOrbSprite;

    public Orb anOrb;

    public GameObject aClearGlobe;
    public Number aNumber;

    public GameObject anArrowSprite;
    public SideSprite aSideSprite;

    private GameObject arrowGameObject;
    private SideSprite leftSideSprite, rightSideSprite;

    /// <summary>
    /// shotsQueue holds full-size shots waiting in a row, and its front becomes the next shot.
    /// shotsSecondaryQueue holds third-scale reserves that move to shotsQueue NUM_EXTRA at a time
    /// once it runs dry, and it also receives the sub-orbs of popped centres.
    /// </summary>
    public List<Orb> shotsQueue = new List<Orb>();
    public List<Orb> shotsSecondaryQueue = new List<Orb>();

    private float SHOTS_QUEUE_Y = 8;
    private float SHOTS_QUEUE_Y_ATTACK = 8;

    private float SHOTS_SECONDARY_QUEUE_Y = 8.75f;
    private float SHOTS_SECONDARY_QUEUE_Y_ATTACK = 8.75f;

    /// <summary>
    /// Current board rotation in radians. UpdateRotateRC applies it to every cell, and the
    /// defend-mode spin rules compare it with the shot direction.
    /// </summary>
    public float angle;

    /// <summary>
    /// The orb being aimed or in flight. It is set to null when it lands or leaves the screen,
    /// until NewShotAllowIncomings readies the next one.
    /// </summary>
    public Orb shot = null;
    /// <summary>
    /// Copied from anyGridBubbleIncoming at each fire and carried through Save and Load.
    /// </summary>
    private bool shotShouldMiss;
    public List<Orb> incomingOrbs;

    /// <summary>
    /// Orbs and score numbers playing their exit animation. FixedUpdate ticks each one, then
    /// removes and destroys it once DecorativeAnimate returns true.
    /// </summary>
    private List<Decoratable> decoratives = new List<Decoratable>();

    /// <summary>
    /// 888 means no angle has been chosen. futureFireAngle is what the player is aiming at;
    /// fireAngle is the copy FireShot launches with.
    /// </summary>
    private float futureFireAngle = 888;
    private float fireAngle = 888;
    public bool indicatorOn;
    /// <summary>
    /// The ORB_BALL0 orb shown at the cell where a previewed shot would land. indicatorClosestOrb
    /// is that landing cell, and AutoFireFire reads it.
    /// </summary>
    private Orb indicatorOrb;
    private Orb indicatorClosestOrb;

    /// <summary>
    /// Per-step speeds given to incoming orbs and to a fired shot.
    /// </summary>
    private float FALL_SPEED = 0.05f;
    private float SHOT_SPEED = 0.5f;

    public AudioClip fireAudioClip;
    private int fireAudioClipId;

    private bool anyGridBubbleIncoming = false;

    public ClassicGrid()
    {

    }

    /// <summary>
    /// A new game makes NUM_ROUNDS batches of NUM_EXTRA reserve shots, and NUM_ORIGINAL is the
    /// main-queue size. Attack uses 7 for each, other modes 5.
    /// </summary>
    private int NUM_ROUNDS()
    {
        return 5;
    }
    private int NUM_ORIGINAL()
    {
        return
            gs.mode == GameState.ATTACK ? 7 : 5;
    }
    private int NUM_EXTRA()
    {
        return
            gs.mode == GameState.ATTACK ? 7 : 5;
    }

    /// <summary>
    /// Colours in play by level: levels below 2 use 5, levels 2 and 3 use 6, later levels 7.
    /// </summary>
    private int NUM_COLORS()
    {

        return
        gs.level < 2 ? 5 :
        gs.level < 4 ? 6 :
        7;

    }

    /// <summary>
    /// Random.Range with ints excludes its upper bound, so at level 1 this yields kinds 11 through
    /// 15.
    /// </summary>
    private int GetOrbColor()
    {
        return ORB_BALL1 + UnityEngine.Random.Range(0, NUM_COLORS());
    }

    /// <summary>
    /// A bare clone of the orb prefab with no colour sprite, used wherever a cell must become
    /// empty.
    /// </summary>
    private Orb AllocEmptyOrb()
    {
        return Orb.Instantiate(anOrb);
    }
    private Orb AllocOrb()
    {
        return AllocOrb(GetOrbColor());
    }
    /// <summary>
    /// Builds a coloured orb. The sprite is cloned from anOrbSprite by kind, shrunk by 15/31.5
    /// (about 0.476) and parented under the orb so the two move together.
    /// </summary>
    private Orb AllocOrb(int c)
    {
        Orb orb = Instantiate(anOrb);
        orb.kind = c;
        orb.orbSprite = GameObject.Instantiate(anOrbSprite[c - ORB_BALL1 + 1]);
        orb.orbSprite.transform.localScale = new Vector3(15f / 31.5f, 15f / 31.5f); //0.47619f;
        orb.orbSprite.transform.parent = orb.transform;
        return orb;
    }

    private Orb ReAllocOrb(Orb orb)
    {
        return ReAllocOrb(orb, GetOrbColor());
    }

    /// <summary>
    /// Changes an orb's colour in place. The old sprite is destroyed and the new one takes its
    /// local position and scale, so a third-scale reserve orb keeps its size. The one-argument form
    /// picks a random colour, which can repeat the old one.
    /// </summary>
    private Orb ReAllocOrb(Orb orb, int c)
    {
        orb.kind = c;

        Vector3 localPos = orb.orbSprite.transform.localPosition;
        Vector3 localScale = orb.orbSprite.transform.localScale;
        GameObject.Destroy(orb.orbSprite.gameObject);
        orb.orbSprite = GameObject.Instantiate(anOrbSprite[c - ORB_BALL1 + 1]);
        orb.orbSprite.transform.parent = orb.transform;
        orb.orbSprite.transform.localPosition = localPos;
        orb.orbSprite.transform.localScale = localScale;

        return orb;
    }

    /// <summary>
    /// Static centre globe; AllocCenterOrb_oldStyle places one into a grid cell. CreateGrid uses
    /// the animated form below.
    /// </summary>
    private Orb AllocCenterOrb()
    {
        Orb orb = Instantiate(anOrb);
        orb.kind = ORB_CENTER;
        orb.orbSprite = GameObject.Instantiate(aCenterOrbSprite);
        orb.orbSprite.transform.localScale = new Vector3(15.0f / 31.5f, 15.0f / 31.5f); //0.47619f;
        orb.orbSprite.transform.parent = orb.transform;
        return orb;
    }

    private Orb AllocCenterOrb_oldStyle(int r,int c)
    {
        Orb orb = AllocCenterOrb();
        grid[r,c] = orb;
        orb.transform.parent = this.transform;
        orb.GotoRC(r,c);
        return orb;

    }

    /// <summary>
    /// Builds a centre globe from aClearGlobe at 1.24 times cell scale. It holds five random-colour
    /// sub-orbs, or seven in attack mode, and PopCenter later turns them into reserve shots. With
    /// the default r = -1 the globe is only parented to the board and not placed in a cell; OrbRead
    /// relies on this when loading.
    /// </summary>
    private Orb AllocAnimatedCenterOrb(int r=-1, int c=-1)
    {
        Orb orb = Orb.Instantiate(anOrb);
        orb.classicGrid = this;
        orb.name = "Orb (Center)";
        orb.kind = ORB_CENTER;
        orb.orbSprite = GameObject.Instantiate(aClearGlobe);
        orb.orbSprite.transform.parent = orb.transform;
        orb.orbSprite.transform.localScale
            = new Vector3(15.0f / 31.5f, 15.0f / 31.5f, 15.0f / 31.5f) * 1.24f; //0.47619f

        Orb subOrb0 = AllocOrb();
        subOrb0.transform.parent = orb.transform;

        Orb subOrb1 = AllocOrb();
        subOrb1.transform.parent = orb.transform;

        Orb subOrb2 = AllocOrb();
        subOrb2.transform.parent = orb.transform;

        Orb subOrb3 = AllocOrb();
        subOrb3.transform.parent = orb.transform;

        Orb subOrb4 = AllocOrb();
        subOrb4.transform.parent = orb.transform;

        // Attack needs two extra spinners, not used on defense
        Orb subOrb5 = null;
        Orb subOrb6 = null;

        if ((gs.mode == GameState.ATTACK))
        {
            subOrb5 = AllocOrb();
            subOrb5.transform.parent = orb.transform;

            subOrb6 = AllocOrb();
            subOrb6.transform.parent = orb.transform;
        }

        // Finish up the game object
        if (gs.mode == GameState.ATTACK)
        {
            orb.subOrbs = new [] {
            subOrb0, subOrb1, subOrb2, subOrb3, subOrb4, subOrb5, subOrb6
            };
        }
        else
        {
            orb.subOrbs = new[]
            {
            subOrb0, subOrb1, subOrb2, subOrb3, subOrb4
            };
        }
        // Only a real cell position stores and moves the globe; r = -1 leaves placement to the
        // caller.
        if (r != -1)
            grid[r,c] = orb;
        orb.transform.parent = this.transform;
        if (r != -1)
            orb.GotoRC(r,c);

        // Runs last, once subOrbs is filled and the globe is parented.
        orb.AnimThreeOrbsInit();

        return orb;
    }

    /// <summary>
    /// Counts each colour still on the board, then rerolls the colour of the current shot, of each
    /// centre's sub-orbs and of both queues until each one uses a colour that is still present.
    /// StopShot calls it after each match of three or more.
    /// </summary>
    private void RekindOrbsIfNeeded()
    {
        // Indexed directly by kind; 256 slots cover ORB_CENTER (100) and all colour kinds.
        int[] inUseCounts = new int[256];
        int total = 0;
        for (int r = 0; r < GRID_H; r++)
        {
            for (int c = 0; c < GRID_W; c++)
            {
                Orb orb = grid[r, c];
                if (orb.isPlayOrb())
                {
                    total++;
                    inUseCounts[orb.kind]++;
                }
            }
        }
        // With no play orbs left no colour is in use, and each reroll loop below would never find
        // one, so it stops here.
        if (total == 0)
            return;
        // Reallocate shot if certain color is no longer in use on grid
        if (shot != null)
        {
            // The shot is null between shots. Each pass draws a new random colour, so the loop
            // ends once a colour with a nonzero count comes up.
            while (shot.isPlayOrb() && (inUseCounts[shot.kind] == 0))
            {
                ReAllocOrb(shot);
            }
        }
        // Reallocate center spinning orbs of centerorbs if certain color is no longer in use on grid
        for (int r = 0; r < GRID_H; r++)
        {
            for (int c = 0; c < GRID_W; c++)
            {
                if (grid[r, c].isCenterOrb())
                {
                    foreach (var orb in grid[r, c].subOrbs)
                    {
                        while (orb.isPlayOrb() && (inUseCounts[orb.kind] == 0))
                        {
                            ReAllocOrb(orb);
                        }
                    }
                }
            }
        }
        // Orbs queued up in round and secondary round
        foreach (var orb in shotsQueue)
        {
            while (orb.isPlayOrb() && (inUseCounts[orb.kind] == 0))
            {
                ReAllocOrb(orb);
            }
        }
        foreach (var orb in shotsSecondaryQueue)
        {
            while (orb.isPlayOrb() && (inUseCounts[orb.kind] == 0))
            {
                ReAllocOrb(orb);
            }
        }
    }

    /// <summary>
    /// Rerolls each waiting orb (centre sub-orbs and both queues) without checking what is in use.
    /// MsgDone calls it after a new level's board is built, so reserves draw from that level's
    /// colour count. The current shot keeps its colour.
    /// </summary>
    private void RekindNonFireShotOrbs()
    {
        for (int r = 0; r < GRID_H; r++)
        {
            for (int c = 0; c < GRID_W; c++)
            {
                if (grid[r, c].isCenterOrb())
                {
                    foreach (var orb in grid[r, c].subOrbs)
                    {
                        if (orb.isPlayOrb())
                        {
                            ReAllocOrb(orb);
                        }
                    }
                }
            }
        }
        // Orbs queued up in round and secondary round
        foreach (var orb in shotsQueue)
        {
            if (orb.isPlayOrb())
            {
                ReAllocOrb(orb);
            }
        }
        foreach (var orb in shotsSecondaryQueue)
        {
            if (orb.isPlayOrb())
            {
                ReAllocOrb(orb);
            }
        }
    }

    /// <summary>
    /// Makes the floating score text: a Number wrapper holding a cloned aTextBW TextMesh, centred,
    /// scaled by 3.675 and tinted (122, 122, 255).
    /// </summary>
    private Number AllocNumber(string text)
    {
        float ratioScale = 3.675f;

        Number number = Number.Instantiate(aNumber);
        number.transform.parent = this.transform;
        number.numberSprite = Instantiate(aTextBW);
        number.numberSprite.transform.parent = number.transform;
        number.transform.localScale = new Vector3(ratioScale, ratioScale);
        number.numberSprite.GetComponent<TextMesh>().text = text;
        number.numberSprite.GetComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;
        number.numberSprite.GetComponent<TextMesh>().alignment = TextAlignment.Center;
        number.numberSprite.GetComponent<TextMesh>().color = new Color(122.0f / 255.0f, 122.0f / 255.0f, 255.0f / 255.0f);
        return number;
    }

    // Use this for initialization
    protected void Start()
    {
        // Base setup runs first; frame rate, scale and HUD are set after it.
        Start_i();

        // Turns vsync off so the 60 frames per second target takes effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;

        whPct = 1.0f;
        float dy = 0;
        transform.localScale = new Vector3(whPct, whPct, whPct);
        transform.position = new Vector3(0, dy, 0);

        StartHud();

        if (gs.mode == GameState.ATTACK)
        {
            titleAxis.title = "ATTACK";
        }
        else
        {
            titleAxis.title = "DEFEND";
        }

        Debug.Log("WW WH " + WW + " " + WH);
        Debug.Log("Z " + Z2D);
        Debug.Log("pct " + whPct);
        // The aim arrow sits at the shot's ready height for the mode and stays hidden until
        // OnAiming shows it.
        arrowGameObject = GameObject.Instantiate(anArrowSprite);
        arrowGameObject.transform.localPosition = new Vector3(0, (gs.mode == GameState.ATTACK)?SHOT_FIRE_Y_ATTACK:SHOT_FIRE_Y);
        arrowGameObject.SetActive(false);

        indicatorOrb = AllocOrb(ORB_BALL0);
        indicatorOrb.gameObject.SetActive(false);

        // Only attack mode has side walls: two sprites at x = -6.5 and 6.5, which FixedUpdateShot
        // flashes when the shot bounces off that side.
        if (gs.mode == GameState.ATTACK)
        {
            leftSideSprite = GameObject.Instantiate(aSideSprite);
            leftSideSprite.transform.localPosition = new Vector3(-6.5f, 0f);
            leftSideSprite.transform.localScale =
                new Vector3(1f, 6 * WH * 0.9f);
            rightSideSprite = GameObject.Instantiate(aSideSprite);
            rightSideSprite.transform.localPosition = new Vector3(6.5f, 0f);
            rightSideSprite.transform.localScale =
                new Vector3(1f, 6 * WH * 0.9f);
        }

        Debug.Log("isLoadedGame=" + isLoadedGame);
        // A resumed game goes straight to play; otherwise a fresh board is built behind the menu.
        if (isLoadedGame)
        {
            NoMenu();
        }
        else
        {
            NewGame();
            MenuOn();
        }

        fireAudioClipId = AudioCenter.loadSound("Sounds/fire.wav");
        Debug.Log("fireAudioClipId " + fireAudioClipId);
    }

    void Update()
    {
        // When Update_i returns true the frame's work ends here, as it does while away in an ad.
        if (Update_i())
            return;

        if (Ads.isAwayInAd)
            return;

        // Aim preview: while the shot waits, it is flown through up to 100 FixedUpdateShot steps
        // with indicate set. That flight moves the shot, but LandShot only positions indicatorOrb
        // instead of landing it. At SHOT_SPEED 0.5 this covers up to 50 units of path.
        if (indicatorOn)
        {
            if (shot != null && shot.speed < 0.001f)
            {
                Debug.Log("shot.Update " + indicatorOrb.gameObject.transform.position);

                bool indicate = true;

                // Position and targets are saved before the trial flight and restored after it, so
                // the real shot stays where it waited with speed 0. Direction and bounce counts
                // are reset by the next real FireShot.
                Vector3 beforePos = shot.transform.localPosition;
                float x = shot.x;
                float y = shot.y;
                float tx = shot.targetX;
                float ty = shot.targetY;

                FireShot(indicate);
                bool res = false;
                for (int n = 0; n < 100; n++)
                {
                    res = FixedUpdateShot(shot, indicate);
                    if (res) Debug.Log("Remove shot due to FixedUpdateShot.true");
                    if (res) break;
                }
                shot.transform.localPosition = beforePos;
                shot.speed = 0;
                shot.x = x;
                shot.y = y;
                shot.targetX = tx;
                shot.targetY = ty;
            }
            else
            {
                // With no idle shot there is nothing to preview.
                indicatorOrb.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the board for the current mode and level: every cell is destroyed and cleared,
    /// centre globes and colour orbs are placed, and the rest are filled with empty orbs.
    /// </summary>
    private void CreateGrid()
    {
        levelWon = false;

        Debug.Log("CreateGrid dead=" + dead + " gameover=" + gameover);

        // The level banner is skipped while the menu is up or after a death.
        if (!menuOn && !dead)
        {
            Msg("CreateGrid", "LEVEL " + gs.level, "x" + gs.level + " POINTS");
        }

        for (int r = 0; r < GRID_H; r++)
            for (int c = 0; c < GRID_W; c++)
        {
            if (grid[r, c] != null)
                GameObject.Destroy(grid[r, c].gameObject);
            grid[r, c] = null;
        }

        if (gs.mode == GameState.ATTACK)
        {
            // Attack board: one globe at (17, 17) inside a six-sided block. Rows 17 up to 12 are
            // filled and mirrored to rows 17 down to 22.
            Orb o = AllocAnimatedCenterOrb(DIA, DIA);
            for (int r = DIA; r >= DIA - 5; r--)
            {
                // Row width shrinks by one per row away from the middle. Row 17 gets cw = 10 and
                // spans columns 12..22; row 12 gets cw = 5 and spans columns 15..20.
                int cw = 10 - Mathf.Abs(r - DIA);
                for (int c = DIA - cw / 2; c <= DIA + (cw - cw / 2); c++)
                {
                    if (grid[r, c] == null)
                    {
                        o = AllocOrb();
                        grid[r, c] = o;
                        o.transform.parent = this.transform;
                        o.GotoRC(r, c);
                    }
                    // Mirror row across the middle: r = 12 gives r2 = 22. On row 17 r2 equals r,
                    // and the null check stops a second fill.
                    int r2 = DIA - (r - DIA);
                    if (grid[r2, c] == null)
                    {
                        o = AllocOrb();
                        grid[r2, c] = o;
                        o.transform.parent = this.transform;
                        o.GotoRC(r2, c);
                    }
                }
            }
        }
        if (gs.mode == GameState.DEFEND)
        {
            // Defend board: six globes, two on the middle row seven columns either side of the
            // middle and four at rows 10 and 24.
            AllocAnimatedCenterOrb (DIA, DIA - 7);
            AllocAnimatedCenterOrb (DIA, DIA + 7);

            AllocAnimatedCenterOrb (DIA - 7, DIA - 3);
            AllocAnimatedCenterOrb (DIA + 7, DIA - 3);

            AllocAnimatedCenterOrb (DIA - 7, DIA + 4);
            AllocAnimatedCenterOrb (DIA + 7, DIA + 4);

            Orb o;

            // Cells set in this mask stay empty: a ring of gaps beside the globes and the hollow
            // core built in the loop below.
            bool[,] unused = new bool[GRID_H, GRID_W];

            unused [DIA, DIA - 8] = true;
            unused [DIA, DIA + 8] = true;

            unused [DIA, DIA - 9] = true;
            unused [DIA, DIA + 9] = true;

            unused [DIA - 1, DIA - 8] = true;
            unused [DIA - 1, DIA + 9] = true;

            unused [DIA + 1, DIA - 8] = true;
            unused [DIA + 1, DIA + 9] = true;

            unused [DIA - 9, DIA - 4] = true;
            unused [DIA + 8, DIA - 4] = true;

            unused [DIA - 8, DIA - 4] = true;
            unused [DIA + 9, DIA - 4] = true;

            unused [DIA - 9, DIA - 3] = true;
            unused [DIA - 8, DIA - 5] = true;
            unused [DIA + 9, DIA - 3] = true;
            unused [DIA + 8, DIA - 5] = true;

            unused [DIA - 8, DIA + 4] = true;
            unused [DIA - 9, DIA + 5] = true;
            unused [DIA + 8, DIA + 4] = true;
            unused [DIA + 9, DIA + 5] = true;

            unused [DIA - 8, DIA + 5] = true;
            unused [DIA - 9, DIA + 4] = true;
            unused [DIA + 8, DIA + 5] = true;
            unused [DIA + 9, DIA + 4] = true;

            // Hollow core: rows 13..21 with width 8 - |r - 17|, so the middle row clears columns
            // 13..21.
            for (int r = DIA; r >= DIA - 4; r--)
            {
                int cw = 8 - Mathf.Abs(r - DIA);
                for (int c = DIA - cw / 2; c <= DIA + (cw - cw / 2); c++)
                {
                    unused [r, c] = true;
                    int r2 = DIA - (r - DIA);
                    unused [r2, c] = true;
                }
            }
            // Filled region: rows 8 up to 17 and their mirrors down to 26, with width 18 - |r -
            // 17|. The middle row spans columns 8..26 and row 8 spans columns 13..22.
            for (int r = DIA; r >= DIA - 9; r--)
            {
                int cw = 18 - Mathf.Abs(r - DIA);
                for (int c = DIA - cw / 2; c <= DIA + (cw - cw / 2); c++)
                {
                    if (grid[r, c] == null && !unused [r, c])
                    {
                        o = AllocOrb();
                        grid[r, c] = o;
                        o.transform.parent = this.transform;
                        o.GotoRC(r, c);
                    }
                    // The middle row has no mirror, so it is filled once.
                    if (r == DIA)
                        continue;
                    int r2 = DIA - (r - DIA);
                    if (grid[r2, c] == null && !unused [r, c])
                    {
                        o = AllocOrb();
                        grid[r2, c] = o;
                        o.transform.parent = this.transform;
                        o.GotoRC(r2, c);
                    }
                }
            }
        }
        // Any cell still null becomes an empty orb. grid0 records which cells started filled, and
        // each orb is given its own row and column.
        for (int r = 0; r < GRID_H; r++)
            for (int c = 0; c < GRID_W; c++)
        {
            if (grid[r, c] == null)
            {
                Orb o = AllocEmptyOrb();
                grid[r, c] = o;
                o.transform.parent = this.transform;
                o.GotoRC(r, c);
                grid0[r, c] = false;
            }
            else
            {
                grid0[r, c] = true;
            }
            grid[r, c].r = r;
            grid[r, c].c = c;
        }
    }

    /// <summary>
    /// A flood-fill step put off because the recursion went deeper than 20; CheckHitAtRc resumes it
    /// later.
    /// </summary>
    class Recurse
    {
        public int r;
        public int c;
        public bool any;
        public bool center;
    };

    /// <summary>
    /// Counts the group around orb. The more flag both skips clearing the chk marks and is passed
    /// on as the any flag. The usual call with false clears all marks and counts the connected
    /// cells of orb's own colour.
    /// </summary>
    private int CheckHit(Orb orb, bool more)
    {

        if (!more)
        {
            for (int r = 0; r < GRID_H; r++)
                for (int c = 0; c < GRID_W; c++)
                    grid[r, c].chk = 0;

        }

        return CheckHitAtRc(orb, more, true);
    }

    /// <summary>
    /// Recursive flood fill over the offset-row grid. chk is 0 for unvisited, 1 for visited but not
    /// in the group, and 2 for in the group. Each cell counts once, and its return value includes
    /// the group reached through it.
    /// </summary>
    private int CheckHitAtRc_i(Orb landedOrb, int r, int c, bool any, bool center, HashSet<Recurse> set, int level)
    {
        if (grid[r, c].chk != 0)
            return 0;

        // The cell is marked visited before any test, so neighbours that reach it again return 0
        // straight away.
        grid[r, c].chk = 1;

        // Past depth 20 the cell is queued instead of explored, which keeps call depth bounded.
        // CheckHitAtRc resets its mark and restarts from it at depth 0.
        if (level > 20)
        {
                Recurse rec = new Recurse();
                rec.r = r;
                rec.c = c;
                rec.any = any;
                rec.center = center;
                set.Add(rec);
                return 0;
        }

        // Colour mode: only cells of landedOrb's kind join. A centre's kind never equals a colour
        // kind, so globes stop colour groups.
        if (!any)
        {
            if (grid[r, c].kind != landedOrb.kind)
            {
                return 0;
            }
        }
        // Connectivity mode: each non-empty cell joins, except globes when center is set.
        // landedOrb is not read on this path, which is why BlowHitAndDisconnected can pass null.
        if (any)
        {
            if (grid[r, c].kind == 0 || (center && grid[r, c].kind == ORB_CENTER))
            {
                return 0;
            }
        }

        grid[r, c].chk = 2;
        int n = 1;

        // Same-row neighbours at c + 1 and c - 1.
        if (c < GRID_W - 1)
        {

            n += CheckHitAtRc_i(landedOrb, r, c + 1, any, center, set, level + 1);
        }
        if (c > 0)
        {
            n += CheckHitAtRc_i(landedOrb, r, c - 1, any, center, set, level + 1);
        }
        // Rows are offset. From an odd row the neighbours above and below are at columns c and c +
        // 1; from an even row they are at c - 1 and c. From (4, 10) the next row gives (5, 9) and
        // (5, 10); from (5, 10) it gives (6, 10) and (6, 11). The bound test stops c + 1 from
        // running past column 34 on odd rows; GRID_H and GRID_W are both 35.
        if (r < GRID_H - 1)
        {
            if (c < GRID_H - ((r % 2 == 1) ? 1 : 0))
            {
                n += CheckHitAtRc_i(landedOrb, r + 1, c + ((r % 2 == 1) ? 1 : 0), any, center, set, level + 1);
            }
        }
        if (r < GRID_H - 1)
        {
            // The c - 1 step on even rows is skipped at column 0.
            if (c + ((r % 2 == 0) ? -1 : 0) >= 0)
            {
                n += CheckHitAtRc_i(landedOrb, r + 1, c + ((r % 2 == 0) ? -1 : 0), any, center, set, level + 1);
            }
        }
        if (r > 0)
        {
            if (c < GRID_H - ((r % 2 == 1) ? 1 : 0))
            {

                n += CheckHitAtRc_i(landedOrb, r - 1, c + ((r % 2 == 1) ? 1 : 0), any, center, set, level + 1);
            }
        }
        if (r > 0)
        {
            if (c + ((r % 2 == 0) ? -1 : 0) >= 0)
            {
                n += CheckHitAtRc_i(landedOrb, r - 1, c + ((r % 2 == 0) ? -1 : 0), any, center, set, level + 1);
            }
        }

        return n;
    }

    private int CheckHitAtRc(Orb landedOrb, bool any, bool center)
    {
        return CheckHitAtRc(landedOrb, landedOrb.r, landedOrb.c, any, center);
    }
    /// <summary>
    /// Drains the deferred steps left by deep recursion. Each one is taken out, its mark is reset
    /// to 0 so the visit is not skipped, and it is explored from depth 0, until none remain.
    /// Returns the total count over all passes.
    /// </summary>
    private int CheckHitAtRc(Orb landedOrb, int r, int c, bool any, bool center)
    {

        HashSet<Recurse> set = new HashSet<ClassicGrid.Recurse>();

        int n = CheckHitAtRc_i(landedOrb, r, c, any, center, set, 0);
        while (set.Count > 0)
        {
            HashSet<Recurse>.Enumerator e = set.GetEnumerator();
            e.MoveNext();
            var rec = e.Current;
            set.Remove(rec);
            grid[rec.r, rec.c].chk = 0;
            n += CheckHitAtRc_i(landedOrb, rec.r, rec.c, rec.any, rec.center, set, 0);
        }

        return n;
    }

    /// <summary>
    /// Launches the waiting shot at futureFireAngle. With indicate set this is the preview flight,
    /// so numFires, the fire sound and the clearing of futureFireAngle are skipped, and the same
    /// aim can be previewed again next frame.
    /// </summary>
    private void FireShot(bool indicate)
    {
        Debug.Log("FireShot " + dead + " " + levelWon + " " + shot + " indicate=" + indicate);

        if (!dead && !levelWon)
        {
            fireAngle = futureFireAngle;
            shotShouldMiss = anyGridBubbleIncoming;

            // numFires rises on every real call while the game is live, even if the shot is not
            // idle and does not move.
            if (!indicate)
            {
                gs.numFires++;
            }
            // Only an idle shot launches: bounce counts are reset, the position is snapped to x,
            // y, and speed becomes SHOT_SPEED.
            if (shot != null && shot.speed < 0.001f)
            {
                shot.bounce = 0;
                shot.bounceCount = 0;
                shot.GotoXY(shot.x, shot.y, 0);
                shot.directionAngle = fireAngle;
                shot.speed = SHOT_SPEED;
                fireAngle = 888;
                if (!indicate)
                    SoundFireAt(shot.transform.position);

            }
        }
        else
            fireAngle = 888;

        // A real fire resets the aim to the 888 marker.
        if (!indicate)
        {
            futureFireAngle = 888;
        }
    }

    /// <summary>
    /// Takes the orb at (r, c) out of the board into decoratives to play its bubble-up exit, and
    /// puts a fresh empty orb in the cell.
    /// </summary>
    private void BubbleUpOrb(int r, int c)
    {
        Orb o = grid[r, c];
        Vector3 v3 = o.orbSprite.transform.localPosition;
        // A random depth just below zero gives overlapping popped orbs distinct z values;
        // subtracting 0.00001 keeps it strictly negative.
        v3.z = -UnityEngine.Random.value - 0.00001f;
        o.orbSprite.transform.localPosition = v3;
        o.decorativeBubbleUp = true;
        if (decoratives.Contains(o))
        {
            Debug.LogError("Duplicate bubble " + r + " " + c);
        }
        decoratives.Add(o);
        Orb so = AllocEmptyOrb();
        grid[r, c] = so;
        so.transform.parent = this.transform;
        so.GotoRC(r, c);

        // Checks that the popped orb is no longer referenced by any other cell; a hit is only
        // logged.
        for (int r2 = 0; r2 < GRID_H; r2++)
            for (int c2 = 0; c2 < GRID_W; c2++)
        {
            if (grid[r2, c2] == o)
            {
                if (r != r2 || c != c2)
                {
                    Debug.LogError("Duplicate orb " + r + " " + c + " " + r2 + " " + c2);
                }
            }
        }
    }

    /// <summary>
    /// Spins the board for an incoming orb the same way StopShot does for a shot, then lands it. No
    /// colour matching follows.
    /// </summary>
    private Orb StopIncoming(Orb shot)
    {
        if (gs.mode == GameState.ATTACK)
        {
            float ang = shot.directionAngle - 3.1415925f / 2;
            speed += Mathf.Sin(ang);
        }
        else if (gs.mode == GameState.DEFEND || gs.mode == GameState.SLIDES)
        {
            float dif = shot.directionAngle * 180 / 3.1415925f - angle * 180 / 3.1415925f;
            dif = (((int)dif) + 360000000) % 360;
            for (int i = 0; i < 6; i++)
            {
                float rdif = dif - i * 60;
                if (rdif >= 0 && rdif <= 30)
                    speed = UnityEngine.Random.value * 30 / 180.0f * 3.1415925f;
                if (rdif <= 0 && rdif >= -30)
                    speed = -(UnityEngine.Random.value * 30) / 180.0f * 3.1415925f;
            }
            if (gs.DEBUG)
            {
                speed = 0;
            }
        }

        LandShot(shot);
        return shot;
    }

    /// <summary>
    /// Ends a shot's flight. It adds spin and lands the shot in the nearest empty cell. For a group
    /// of three or more it then pops the group, drops unlinked orbs, pops centres left with no
    /// neighbours, checks for a cleared level and refreshes the shots.
    /// </summary>
    private Orb StopShot(Orb shot, bool indicate = false)
    {
        if (!indicate && gs.mode == GameState.ATTACK)
        {
            // Attack spin adds sin(direction - π/2). A shot fired straight down (direction -π/2)
            // adds about 0; one fired at -0.4 rad adds about -0.92.
            float ang = shot.directionAngle - 3.1415925f / 2;
            speed += Mathf.Sin(ang);
            // After an odd number of wall bounces the whole accumulated speed changes sign, not
            // just the new part.
            if (shot.bounceCount % 2 == 1)
                speed = -speed;
        }
        else if (!indicate && (gs.mode == GameState.DEFEND || gs.mode == GameState.SLIDES))
        {
            // Defend spin: the angle between shot and board is converted to degrees and truncated
            // to an int. A multiple of 360 is added before %, since C# % keeps the sign. Example:
            // direction 0 and board angle 0.5 rad give -28.6, then -28, then 332.
            float dif = shot.directionAngle * 180 / 3.1415925f - angle * 180 / 3.1415925f;
            dif = (((int)dif) + 360000000) % 360;
            // Each multiple of 60 from 0 to 300 sets a band. Up to 30 degrees past it sets a
            // random positive spin up to π/6; up to 30 before it sets a negative one; exactly on
            // it, the negative branch wins. Values 331..359 match no band and leave speed as it
            // was, so 332 changes nothing, while 45 falls 15 before 60 and spins negative.
            for (int i = 0; i < 6; i++)
            {
                float rdif = dif - i * 60;
                if (rdif >= 0 && rdif <= 30)
                    speed = UnityEngine.Random.value * 30 / 180.0f * 3.1415925f;
                if (rdif <= 0 && rdif >= -30)
                    speed = -(UnityEngine.Random.value * 30) / 180.0f * 3.1415925f;
            }
            // gs.DEBUG holds the board still.
            if (gs.DEBUG)
            {
                speed = 0;
            }
        }

        // The preview only needs the landing cell, so it returns before any matching.
        Orb landedOrb = LandShot(shot, indicate);
        if (indicate)
            return landedOrb;

        // Clears all marks, then counts the landed orb's same-colour group, the landed orb
        // included.
        int n = CheckHit(landedOrb, false);

        if (n >= 3)
        {
            // Marks the landed orb as part of the group that BlowHitAndDisconnected pops first.
            landedOrb.chk = 2;
            BlowHitAndDisconnected();
            if (gs.mode == GameState.ATTACK)
            {
                // A globe is popped once none of its six neighbours holds a play orb.
                if (grid[DIA, DIA].kind == ORB_CENTER)
                    if (!CheckAroundAtRc(DIA, DIA))
                        PopCenter(DIA, DIA);
            }
            else
            {
                // Defend mode checks its six globes at the same cells where CreateGrid placed
                // them.
                if (grid[DIA, DIA - 7].kind == ORB_CENTER)
                    if (!CheckAroundAtRc(DIA, DIA - 7))
                        PopCenter(DIA, DIA - 7);

                if (grid[DIA, DIA + 7].kind == ORB_CENTER)
                    if (!CheckAroundAtRc(DIA, DIA + 7))
                        PopCenter(DIA, DIA + 7);

                if (grid[DIA - 7, DIA - 3].kind == ORB_CENTER)
                    if (!CheckAroundAtRc(DIA - 7, DIA - 3))
                        PopCenter(DIA - 7, DIA - 3);

                if (grid[DIA + 7, DIA - 3].kind == ORB_CENTER)
                    if (!CheckAroundAtRc(DIA + 7, DIA - 3))
                        PopCenter(DIA + 7, DIA - 3);

                if (grid[DIA - 7, DIA + 4].kind == ORB_CENTER)
                    if (!CheckAroundAtRc(DIA - 7, DIA + 4))
                        PopCenter(DIA - 7, DIA + 4);

                if (grid[DIA + 7, DIA + 4].kind == ORB_CENTER)
                    if (!CheckAroundAtRc(DIA + 7, DIA + 4))
                        PopCenter(DIA + 7, DIA + 4);
            }
            // Globes are not counted, so the level is won once the coloured orbs are gone, even if
            // a globe remains.
            if (NumTotal() == 0)
            {
                levelWon = true;

                Msg("LevelDone", "LEVEL COMPLETED", " ");
            }

            // Each match adds one shot to the main queue; AddShotToQueue does nothing once
            // levelWon is set.
            AddShotToQueue();
            RekindOrbsIfNeeded();
        }

        return landedOrb;
    }

    /// <summary>
    /// Pops the group marked chk 2 by the last colour fill. It then pops each non-empty cell that a
    /// fresh connectivity fill from the centre cells cannot reach. Each popped orb adds gs.level to
    /// the score, but the rising number shows only the group's share. At level 3, a group of 4 plus
    /// 2 dropped orbs adds 18 to the score while "12" rises from their average position.
    /// </summary>
    private void BlowHitAndDisconnected()
    {
        bool anyBlown = false;
        Vector3 sum = Vector3.zero;
        int count = 0;
        int points = 0;

        // Orbs that were hit
        for (int r = 0; r < GRID_H; r++)
            for (int c = 0; c < GRID_W; c++)
            {
                if (grid[r, c].chk == 2)
                {
                    sum += new Vector3(grid[r, c].x, grid[r, c].y, 0);
                    count++;
                    grid[r, c].chk = 0;
                    BubbleUpOrb(r, c);
                    gs.score = gs.score + gs.level;
                    points += gs.level;
                    anyBlown = true;
                }
            }

        Debug.Log("BlowDisconnected ");
        // The first pass reset only the group's marks. Cells left at 1 would block the
        // connectivity fill, so every mark is cleared.
        for (int r = 0; r < GRID_H; r++)
            for (int c = 0; c < GRID_W; c++)
                grid[r, c].chk = 0;

        // Mark everything still connected to a center
        int connected = 0;
        // Fills from each centre cell with center false, so globes count and pass the fill
        // through. A popped, now empty centre cell stops the fill at once and contributes nothing.
        // connected is only logged.
        if (gs.mode == GameState.ATTACK)
        {
            Debug.Log("BlowDisconnected ATTACK");
            connected = CheckHitAtRc(null, DIA, DIA, true, false);
        }
        if (gs.mode == GameState.DEFEND || gs.mode == GameState.SLIDES)
        {
            Debug.Log("BlowDisconnected DEFEND");
            connected = CheckHitAtRc(null, DIA, DIA - 7, true, false);
            connected += CheckHitAtRc(null, DIA, DIA + 7, true, false);
            connected += CheckHitAtRc(null, DIA - 7, DIA - 3, true, false);
            connected += CheckHitAtRc(null, DIA + 7, DIA - 3, true, false);
            connected += CheckHitAtRc(null, DIA - 7, DIA + 4, true, false);
            connected += CheckHitAtRc(null, DIA + 7, DIA + 4, true, false);
        }
        Debug.Log("Score1 " + connected);

        // Disconnected orbs
        for (int r = 0; r < GRID_H; r++)
            for (int c = 0; c < GRID_W; c++)
            {
                // Unreached non-empty cells keep chk 0 and visited empty cells get 1, so chk <= 1
                // with a nonzero kind picks exactly the orbs cut off from every centre.
                if (grid[r, c].chk <= 1 && grid[r, c].kind != 0)
                {
                    sum += new Vector3(grid[r, c].x, grid[r, c].y, 0);
                    count++;
                    Debug.Log("Score2 ");
                    BubbleUpOrb(r, c);
                    gs.score = gs.score + gs.level;
                    anyBlown = true;
                }
            }

        // count is at least 1 whenever anyBlown is set, so the average position is defined.
        if (anyBlown)
        {
            ShowScore();
            NumberRaiseFrom(sum / count, "" + points);
        }
    }

    /// <summary>
    /// Removes a globe: its sub-orbs go to the secondary queue as reserve shots, the globe is
    /// destroyed, and the cell becomes an empty orb.
    /// </summary>
    private void PopCenter(int r, int c)
    {
        Orb o = grid[r, c];
        AddOneSetOfPoppedShotsFrom(o);
        Destroy(o.gameObject);
        Orb so = AllocEmptyOrb();
        grid[r, c] = so;
        so.transform.parent = this.transform;
        so.GotoRC(r, c);
    }

    private void AddOneSetOfPoppedShotsFrom(Orb orb)
    {
        foreach (Orb s in orb.subOrbs)
        {
            // Detaching first keeps each sub-orb alive when the globe's GameObject and its
            // children are destroyed. Its world position becomes its x, y, and its scale becomes a
            // third of the globe's.
            s.transform.parent = null;

            s.x = s.transform.position.x;
            s.y = s.transform.position.y;
            s.transform.localScale = orb.transform.localScale * 1 / 3;

            AddShotToSecondaryQueue(s);
        }
    }

    /// <summary>
    /// Spawns a score number at v3 in front of the board (z = -1) and hands it to decoratives to
    /// rise and fade.
    /// </summary>
    public void NumberRaiseFrom(Vector3 v3, string text)
    {
        Number d = AllocNumber(text);
        d.transform.parent = this.transform;
        v3.z = -1;
        d.transform.position = v3;
        d.decorativeRiseFade = true;
        decoratives.Add(d);
    }

    /// <summary>
    /// Returns true when any of the six offset-row neighbours holds a play orb. Border cells return
    /// false without looking, which also keeps the neighbour lookups in range.
    /// </summary>
    private bool CheckAroundAtRc(int r, int c)
    {
        if (r <= 0 || c <= 0 || r >= GRID_H - 1 || c >= GRID_W - 1)
            return false;
        int count = 0;
        count += grid[r, c + 1].isPlayOrb() ? 1 : 0;
        count += grid[r, c - 1].isPlayOrb() ? 1 : 0;
        count += grid[r + 1, c + ((r % 2 == 1) ? 1 : 0)].isPlayOrb() ? 1 : 0;
        count += grid[r + 1, c + ((r % 2 == 0) ? -1 : 0)].isPlayOrb() ? 1 : 0;
        count += grid[r - 1, c + ((r % 2 == 1) ? 1 : 0)].isPlayOrb() ? 1 : 0;
        count += grid[r - 1, c + ((r % 2 == 0) ? -1 : 0)].isPlayOrb() ? 1 : 0;
        return count != 0;
    }

    /// <summary>
    /// Counts colour orbs only, kinds 11..20.
    /// </summary>
    private int NumTotal()
    {
        int n = 0;
        for (int r = 0; r < GRID_H; r++)
            for (int c = 0; c < GRID_W; c++)
            {
                if (grid[r, c].kind >= ORB_BALL1 && grid[r, c].kind <= ORB_BALL10)
                    n++;
            }
        return n;
    }

    /// <summary>
    /// Finds the empty cell nearest the shot by squared distance, puts the shot there and destroys
    /// the empty placeholder. mind starts at 999, so only cells within about 31.6 units qualify; if
    /// there are none, the shot is destroyed and null is returned.
    /// </summary>
    private Orb LandShot(Orb shot, bool indicate = false)
    {
        Orb closestOrb = null;
        float mind = 999;

        for (int r = 0; r < GRID_H; r++)
            for (int c = 0; c < GRID_W; c++)
        {
            Orb tarOrb = grid[r, c];
            // Only empty cells are candidates.
            if (tarOrb.kind == 0)
            {
                float d;
                d = (shot.y - tarOrb.y) * (shot.y - tarOrb.y)
                + (shot.x - tarOrb.x) * (shot.x - tarOrb.x);
                if (d < mind)
                {
                    mind = d;
                    closestOrb = tarOrb;
                }
            }
        }

        // Preview: the shot's sprite is rebuilt in its own colour, the landing cell is remembered
        // for AutoFireFire, and the indicator is shown there. The board is not changed.
        if (indicate)
        {
            ReAllocOrb(shot, shot.kind);
            indicatorClosestOrb = closestOrb;
            indicatorOrb.transform.localPosition = closestOrb.transform.localPosition;
            indicatorOrb.gameObject.SetActive(true);
            return null;
        }

        if (closestOrb != null)
        {

            int r, c;

            // In defend mode this can end the game before the shot is stored.
            CheckLandingDistance(closestOrb);

            // GotoOrb gives the shot the cell's position, row and column; a mismatch with the cell
            // is only logged.
            shot.GotoOrb(closestOrb);
            r = shot.r;
            c = shot.c;
            Debug.Log("Remove shot due to close");
            if (closestOrb.r != r || closestOrb.c != c)
            {
                Debug.LogError("rc mismatch");
            }
            // Checks that the shot is not already in a cell; a hit is only logged.
            for (int r2 = 0; r2 < GRID_W; r2++)
                for (int c2 = 0; c2 < GRID_W; c2++)
            {
                if (grid[r2, c2] == shot)
                {
                    Debug.LogError("Already landed shot " + shot);
                }
            }
            grid[r, c] = shot;
            shot.transform.parent = this.transform;
            DestroyObject(closestOrb.gameObject);
            return shot;
        }
        else
        {
            DestroyObject(shot.gameObject);
            return null;
        }
    }
        
        /// <summary>
        /// Defend-mode loss: a shot landing on a cell whose radius is under 1 ends the game.
        /// </summary>
        void CheckLandingDistance(Orb orb)
        {
            if (gs.mode == GameState.DEFEND
                && !dead
            && orb.radius < 1)
            {
                Debug.Log("Collided 1");
                dead = true;
                Msg("GameOver", "GAME OVER", " ");
                return;
            }
        }

        /// <summary>
        /// Attack-mode loss, checked each FixedUpdate while a shot waits. Any orb of kind 10..20 in
        /// the strip above y = 6.5 with |x| &lt; 2 that is within distance 1 of the waiting shot
        /// ends the game.
        /// </summary>
        void CheckAllDistance()
        {
            if (gs.mode == GameState.ATTACK
                && !dead
                && shot != null && shot.speed < 0.001f)

            {
                for (int r = 0; r < GRID_H; r++)
                    for (int c = 0; c < GRID_W; c++)
                    {
                        Orb tarorb = grid[r, c];
                        if (tarorb.kind >= ORB_BALL0 && tarorb.kind <= ORB_BALL10
                            && tarorb.y > SHOT_FIRE_Y_ATTACK - 1.5f
                            && tarorb.x > -2 && tarorb.x < 2)
                        {
                            float dist =
                            (tarorb.y - shot.y) * (tarorb.y - shot.y)
                            + (tarorb.x - shot.x) * (tarorb.x - shot.x);
                            Debug.Log("Collided 2 " + dist);
                            if (dist < 1)
                            {
                                Debug.Log("Collided 2");
                                dead = true;
                                if (!menuOn)
                                {
                                    Msg("GameOver", "GAME OVER", " ");
                                }
                                return;
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Leaving through the back menu starts a new game behind the menu.
        /// </summary>
        override protected void OnBackMenuEnded_nc()
        {
            Debug.Log("OnMenuEnded1");
            NewGame();

            Debug.Log("OnMenuEnded2");
            MenuOn();

            Debug.Log("OnMenuEnded3");

        }

        /// <summary>
        /// Computer aim: picks an angle from Random.Range(0f, 360f) and runs the same
        /// saved-and-restored trial flight as Update. That flight leaves indicatorClosestOrb at the
        /// predicted landing cell, and the indicator is then hidden.
        /// </summary>
        private void AutoFireAim()
        {
            if (shot != null && shot.speed < 0.001f)
            {
                fireAngle = UnityEngine.Random.Range(0f, 360f);
                futureFireAngle = fireAngle;
                Debug.Log("shot.Update " + indicatorOrb.gameObject.transform.position);
                bool indicate = true;

                Vector3 beforePos = shot.transform.localPosition;
                float x = shot.x;
                float y = shot.y;
                float tx = shot.targetX;
                float ty = shot.targetY;

                FireShot(indicate);
                bool res = false;
                for (int n = 0; n < 100; n++)
                {
                    res = FixedUpdateShot(shot, indicate);
                    if (res) Debug.Log("Remove shot due to FixedUpdateShot.true");
                    if (res) break;
                }
                shot.transform.localPosition = beforePos;
                shot.speed = 0;
                shot.x = x;
                shot.y = y;
                shot.targetX = tx;
                shot.targetY = ty;
                indicatorOrb.gameObject.SetActive(false);
            }
            else
            {
                indicatorOrb.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Computer fire decision: the predicted cell briefly takes the shot's colour so CheckHit
        /// counts the group that shot would join, then it is put back to empty. It fires when more
        /// than 3 would match, or on a 1-in-4 draw, since Random.Range(1, 5) yields 1..4.
        /// </summary>
        private void AutoFireFire()
        {
            if (indicatorClosestOrb != null)
            {
                indicatorClosestOrb.kind = shot.kind;
                int num = CheckHit(indicatorClosestOrb, false);
                Debug.Log("CNT " + num);
                indicatorClosestOrb.kind = 0;
                if (num > 3 || UnityEngine.Random.Range(1, 5) == 1)
                {
                    FireShot(false);
                }
            }
        }

        /// <summary>
        /// Fixed-step loop: it animates orbs sliding to targets, plays exit animations, spins the
        /// board, moves the shot, readies the next shot, and checks both for running out of shots
        /// and for the attack-mode loss.
        /// </summary>
        void FixedUpdate()
        {
            FixedUpdate_i();

            if (Ads.isAwayInAd)
                return;
            bool popped = false;

            // A target below the 887 line means the orb is sliding toward a set position.
            if (shot != null)
            {
                if (shot.targetX < 887 || shot.targetY < 887)
                    shot.TargetAnimate();
            }
            foreach (var shot in shotsQueue)
            {
                if (shot.targetX < 887 || shot.targetY < 887)
                    shot.TargetAnimate();
            }
            foreach (var shot in shotsSecondaryQueue)
            {
                if (shot.targetX < 887 || shot.targetY < 887)
                    shot.TargetAnimate();
            }

            // decoratives

            for (int num = decoratives.Count, n = 0; n < num; n++)
            {
                Decoratable decorative = decoratives[n];
                popped = decorative.DecorativeAnimate();
                if (popped)
                {
                    // Removing an item shifts later items down, so the index and count are stepped
                    // back to visit the next one.
                    decoratives.RemoveAt(n);
                    n--;
                    num--;
                    DestroyObject(decorative.getGameObject());
                }
            }

            // Six spin sub-steps per tick. Each turns 1% of speed into angle (capped at
            // TURN_SPEED), so speed shrinks by 1% per sub-step: 20 becomes about 18.8 after one
            // tick. Once its size drops below 0.001 it snaps to 0.
            for (int n = 0; n < 6; n++)
            {
                if (speed > 0)
                {
                    float change = speed * SPEED_MUL;
                    if (change > TURN_SPEED)
                        change = TURN_SPEED;
                    angle += change * timeAlpha1;
                    speed -= change * timeAlpha1;
                    if (speed < 0.001f)
                        speed = 0;
                }
                if (speed < 0)
                {
                    float change = speed * SPEED_MUL;
                    if (change < -TURN_SPEED)
                        change = -TURN_SPEED;
                    angle += change * timeAlpha1;
                    speed -= change * timeAlpha1;
                    if (speed > -0.001f)
                        speed = 0;
                }
            }

            // Each cell is repositioned for the new angle.
            for (int r = 0; r < GRID_W; r++)
                for (int c = 0; c < GRID_W; c++)
            {
                grid[r, c].UpdateRotateRC(r, c, angle);
            }

            // True once the shot has landed or left the screen. A landed shot now lives in the
            // grid, so dropping the reference here is what ends its flight.
            popped = FixedUpdateShot(shot);
            if (popped)
            {
                shot = null;
            }

            if (popped)
                Debug.Log("Remove shot due to FixedUpdateShot");

            if (popped)
            {
                NewShotAllowIncomings(false);
            }

            // Main queue empty but reserves left: a batch of NUM_EXTRA moves up and the next shot
            // is readied.
            if (shot == null && shotsQueue.Count == 0 && shotsSecondaryQueue.Count != 0 && !dead)
            {
                GraduateSecondaryQueueShotsToQueue();
                NewShotAllowIncomings(false);
            }

            // With nothing left to fire anywhere the game ends, unless the menu is showing.
            if (shot == null && shotsQueue.Count == 0 && shotsSecondaryQueue.Count == 0 && !dead && !menuOn)
            {
                dead = true;
                Msg("GameOver", "GAME OVER", "(OUT OF SHOTS)");
            }

            CheckAllDistance();
        }

        /// <summary>
        /// Advances one shot by one step. Returns true when the shot left the screen, or touched an
        /// occupied cell and was passed to StopShot. With indicate set, an off-screen shot is kept
        /// and only the indicator is hidden.
        /// </summary>
        private bool FixedUpdateShot(Orb shot, bool indicate = false)
        {
            bool popped = false;

            if (shot != null)
            {
                shot.MoveShot();
                if (gs.mode == GameState.ATTACK)
                {
                    // SideBounceShot reports -1 or 1 for a bounce off the left or right wall,
                    // which flashes that wall except during a preview.
                    int bounce = shot.SideBounceShot();
                    if (bounce == -1 && !indicate)
                    {
                        leftSideSprite.Flash();
                    }
                    if (bounce == 1 && !indicate)
                    {
                        rightSideSprite.Flash();
                    }
                }
            }

            if (shot != null)
            {
                // Attack mode ignores the sides, where the shot bounces instead, so only leaving
                // vertically ends it.
                bool screenOffX = (gs.mode == GameState.ATTACK) ? false : shot.IsOffScreenX();
                bool screenOffY = shot.IsOffScreenY();

                if (screenOffX || screenOffY)
                {
                    if (!indicate)
                        Destroy(shot.gameObject);
                    popped = true;

                    if (indicate)
                    {
                        indicatorOrb.gameObject.SetActive(false);
                    }
                    return popped;
                }
            }

            if (shot != null)
            {
                for (int r = 0; r < GRID_W; r++)
                {
                    if (shot == null)
                    {
                        break;
                    }
                    for (int c = 0; c < GRID_W; c++)
                    {
                        if (shot == null)
                        {
                            break;
                        }
                        Orb orb = grid[r, c];
                        // The first occupied cell touching the shot stops it, in row-then-column
                        // scan order.
                        if (orb.kind != 0 && orb.IsTouching(shot))
                        {
                            StopShot(shot, indicate);
                            popped = true;
                            return true;
                        }
                    }
                }
            }

            return popped;
        }

        /// <summary>
        /// Moves an incoming orb one step and lands it through StopIncoming on the first occupied
        /// cell it touches. It has no screen bounds.
        /// </summary>
        private bool FixedUpdateIncoming(Orb shot)
        {
            bool popped = false;

            if (shot != null)
            {
                shot.MoveShot();
            }

            if (shot != null)
            {
                for (int r = 0; r < GRID_W; r++)
                {
                    if (shot == null)
                    {
                        break;
                    }
                    for (int c = 0; c < GRID_W; c++)
                    {
                        if (shot == null)
                        {
                            break;
                        }
                        Orb orb = grid[r, c];
                        if (orb.kind != 0 && orb.IsTouching(shot))
                        {
                            orb.DebugFlash();
                            StopIncoming(shot);
                            popped = true;
                            return true;
                        }
                    }
                }
            }

            return popped;
        }

        /// <summary>
        /// Starts over at level 1 with score 0, a fresh board, no spin and new queues.
        /// </summary>
        override protected void NewGame_nc()
        {
            Debug.Log("NewGame_nc");

            gs.level = 1;
            gs.score = 0;
            levelText.GetComponent<TextMesh>().text = "" + gs.level;
            scoreText.GetComponent<TextMesh>().text = "" + gs.score;

            // CreateGrid runs before AddShots because it clears levelWon, which AddShotToQueue and
            // AddShotToSecondaryQueue check.
            CreateGrid();
            speed = 0;
            if (shot != null)
            {
                GameObject.Destroy(shot.gameObject);
                shot = null;
            }
            // Queued orbs are destroyed before the lists are cleared, so none are left in the
            // scene.
            foreach (var aShot in shotsQueue)
            {
                GameObject.Destroy(aShot.gameObject);
            }
            shotsQueue.Clear();
            foreach (var aShot in shotsSecondaryQueue)
            {
                GameObject.Destroy(aShot.gameObject);
            }
            shotsSecondaryQueue.Clear();

            incomingOrbs = new List<Orb>();
            AddShots();
            NewShotAllowIncomings(false);
        }

        /// <summary>
        /// Continues after a loss. Each orb sitting on a cell that started empty is popped, the
        /// queues are topped up, a shot is readied, and BlowHitAndDisconnected drops any orb now
        /// cut off.
        /// </summary>
        override protected void ContGame_nc()
        {
            Debug.Log("ContGame_nc");

            int cleared = 0;
            for (int r = 0; r < GRID_H; r++)
                for (int c = 0; c < GRID_W; c++)
                {
                    if (!grid0[r, c])
                    {
                        // Cells that started empty and are still empty are skipped.
                        if (grid[r, c] != null && grid[r, c].kind == 0)
                            continue;
                        BubbleUpOrb(r, c);
                        cleared++;
                    }
                }

            AddShotsOnSecondChanceIfNeeded();
            UpdateBlocksDimness(1f, true);
            NewShotAllowIncomings(false);
            if (cleared != 0)
            {
                Msg("Continue", "CONTINUE GAME", cleared + " BUBBLES CLEARED");
            }
            else
            {
                Msg("Continue", "CONTINUE GAME", " ");
            }
            BlowHitAndDisconnected();
        }

        /// <summary>
        /// Declining to continue sets isExtraChance and shows the game-over message.
        /// </summary>
        override protected void NotContGame_nc()
        {
            isExtraChance = true;
            Msg("GameOver", "GAME OVER", " ");
        }

        override protected void EndingMenuMode()
        {
        }

        override protected bool OnPreMouseButtonUp(Vector3 pos)
        {
            return false;
        }

        override protected bool OnPreMouseButtonDown(Vector3 pos)
        {
            return false;
        }

        override protected void OnMouseButtonDown(Vector3 pos)
        {
        }

        /// <summary>
        /// Aiming starts only while the shot sits idle and is not still sliding to its ready spot.
        /// </summary>
        override protected void OnDraggingNotAiming()
        {
            if (shot == null || shot.speed > 0.001f || (shot.targetX < 887 && shot.x != shot.targetX))
                return;
            aiming = true;
        }

        override protected void OnAiming()
        {
            if (shot == null || shot.speed > 0.001f || (shot.targetX < 887 && shot.x != shot.targetX))
                return;

            arrowGameObject.SetActive(true);
            Vector3 mouseWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3 shotPos = shot.transform.position;
            // Atan2 gives radians from the shot toward the pointer, 0 pointing right and positive
            // upward.
            futureFireAngle = Mathf.Atan2(mouseWorld.y - shotPos.y, mouseWorld.x - shotPos.x);
            // Attack limits the aim to a downward fan from -2.7416 to -0.4 radians. Pointing left
            // of straight up (above π/2) or below -2.7416 snaps to -2.6916. Pointing right or only
            // slightly below right snaps to -0.4, so a pointer straight to the right gives -0.4.
            if (gs.mode == GameState.ATTACK)
            {
                if (futureFireAngle < -2.7415924f || futureFireAngle > 1.5707963f)
                    futureFireAngle = -2.6915925f;
                else if (futureFireAngle > -0.4f)
                    futureFireAngle = -0.4f;
            }
            arrowGameObject.transform.rotation = Quaternion.identity;
            // Radians are turned to degrees plus 180, so -0.4 rad turns the arrow about 157
            // degrees.
            arrowGameObject.transform.Rotate(0, 0, futureFireAngle / 3.1415925f * 180 + 180);
        }

        override protected void OnMouseButtonUp(Vector3 pos)
        {
            // Releasing hides the arrow and fires only if a drag had started aiming.
            arrowGameObject.SetActive(false);
            if (aiming)
            {
                FireShot(false);
                aiming = false;
            }
        }

        override protected void OnTeach()
        {
        }

        public void SoundFireAt(Vector3 centerPoint)
        {
            AudioCenter.playSound(fireAudioClipId, centerPoint);
        }

        override protected void UpdateBlocksDimness(float alpha, bool reset)
        {
        }

        override protected void EndDemo()
        {
            gameOverPhaseOneGrayOutAlpha = 0.5f;
        }

        /// <summary>
        /// Fills both queues for a new game. Defend gets 5 main shots and 5 batches of 5 reserves;
        /// attack gets 7 main shots and 5 batches of 7.
        /// </summary>
        private void AddShots()
        {
            for (int i = 0; i < NUM_ORIGINAL(); ++i)
            {
                AddShotToQueue();
            }
            for (int i = 0; i < NUM_ROUNDS(); ++i)
            {
                for (int j = 0; j < NUM_EXTRA(); ++j)
                {
                    AddShotToSecondaryQueue();
                }
            }
        }
        /// <summary>
        /// Tops up after a continue: the main queue goes back to NUM_ORIGINAL and the reserves to
        /// NUM_EXTRA × (NUM_ROUNDS / 2). Integer division makes that 2 batches, 10 shots in defend
        /// and 14 in attack.
        /// </summary>
        private void AddShotsOnSecondChanceIfNeeded()
        {
            while (shotsQueue.Count < NUM_ORIGINAL())
            {
                AddShotToQueue();
            }
            while (shotsSecondaryQueue.Count < NUM_EXTRA() * (NUM_ROUNDS() / 2))
            {
                AddShotToSecondaryQueue();
            }
        }

        /// <summary>
        /// Moves one batch of NUM_EXTRA reserves from the front into the main queue, giving them
        /// full size and the main row's height. With fewer than NUM_EXTRA reserves, nothing moves.
        /// </summary>
        private void GraduateSecondaryQueueShotsToQueue()
        {
            if (shotsSecondaryQueue.Count >= NUM_EXTRA())
            {
                for (int i = 0; i < NUM_EXTRA(); ++i)
                {
                    Orb item = shotsSecondaryQueue[0];
                    if (gs.mode == GameState.ATTACK)
                        item.y = item.targetY = SHOTS_QUEUE_Y_ATTACK;
                    else
                        item.y = item.targetY = SHOTS_QUEUE_Y;
                    shotsSecondaryQueue.RemoveAt(0);
                    // Undoes the third scale given to reserves.
                    item.transform.localScale *= 3;
                    shotsQueue.Add(item);
                }

                OrderShotQueue();
                OrderSecondaryShotQueue();
            }

        }

        /// <summary>
        /// Makes the front of the main queue the current shot at x = 0. Defend snaps it to
        /// SHOT_FIRE_Y, while attack lets it slide to y = 8. A leftover current shot is logged and
        /// destroyed first. No shot is readied when dead, when the level is won or when the main
        /// queue is empty.
        /// </summary>
        private void NewShotAllowIncomings(bool allowIncomings)
        {
            if (dead)
            {
                return;
            }
            if (shot != null)
            {
                Debug.LogError("Shot exists on NewShotAllowIncomings");

                Destroy(shot.gameObject);
                shot = null;
            }
            if (!levelWon && shotsQueue.Count != 0)
            {
                Debug.Log("Ready shot");
                float x;
                float y;
                shot = shotsQueue[0];
                shot.speed = 0;
                shot.GotoXY(shot.x, shot.y, 0.05f);
                x = 0;
                y = SHOT_FIRE_Y_ATTACK;
                if (gs.mode == GameState.DEFEND)
                {
                    y = SHOT_FIRE_Y;
                    shot.GotoXY(x, y, 0);
                }
                else
                {
                    shot.GotoTargetXY(x, y, 0);
                }

                shotsQueue.RemoveAt(0);
                OrderShotQueue();
            }
        }

        /// <summary>
        /// Adds one new random shot to the end of the main queue. It starts at x = 8, or further
        /// right if the last queued orb is, and OrderShotQueue then gives it the slot it slides to.
        /// </summary>
        private void AddShotToQueue()
        {
            if (dead || levelWon)
            {
                return;
            }
            Orb aShot = AllocOrb();
            float farLeftX = 8;
            // The loop reads only the last element.
            for (int i = Mathf.Max(0, shotsQueue.Count - 1); i < shotsQueue.Count; ++i)
            {
                Orb shot = shotsQueue[i];
                farLeftX = Mathf.Max(farLeftX, shot.x);
            }
            aShot.x = farLeftX;
            // Both height constants are 8, so the mode choice does not change y.
            if (gs.mode == GameState.ATTACK)
                aShot.y = SHOTS_QUEUE_Y;
            else
                aShot.y = SHOTS_QUEUE_Y_ATTACK;
            aShot.GotoXY(aShot.x, aShot.y, 0);
            shotsQueue.Add(aShot);
            OrderShotQueue();
        }

        /// <summary>
        /// Adds a new third-scale reserve shot that starts at x = -8 or further left, at a height
        /// set by mode.
        /// </summary>
        private void AddShotToSecondaryQueue()
        {
            if (dead || levelWon)
            {
                return;
            }
            Orb aShot = AllocOrb();
            aShot.transform.localScale *= 1.0f / 3.0f;
            float farRightX = -8;
            for (int i = 0; i < Mathf.Min(1, shotsSecondaryQueue.Count); ++i)
            {
                Orb shot = shotsQueue[i];
                farRightX = Mathf.Min(farRightX, shot.x);
            }
            aShot.x = farRightX;
            if (gs.mode == GameState.ATTACK)
                aShot.y = SHOTS_SECONDARY_QUEUE_Y_ATTACK;
            else
                aShot.y = SHOTS_SECONDARY_QUEUE_Y;
            AddShotToSecondaryQueue(aShot);
        }

        private void AddShotToSecondaryQueue(Orb aShot)
        {
            shotsSecondaryQueue.Add(aShot);
            OrderSecondaryShotQueue();
        }

        /// <summary>
        /// Lays the main queue out left to right, 0.7 apart, from x = 0 in defend and x = 1.4 in
        /// attack; slot 2 in attack targets 2.8.
        /// </summary>
        private void OrderShotQueue()
        {
            float d = 0.7f;
            float x = 0;
            if (gs.mode == GameState.ATTACK)
            {
                x += d;
                x += d;
            }
            for (int num = shotsQueue.Count, n = 0; n < num; n++)
            {
                Orb shot = shotsQueue[n];
                float tx = x + n * d;
                float ty = shot.y;
                shot.GotoTargetXY(tx, ty, 0.1f);
            }
        }

        /// <summary>
        /// Lays reserves out leftward from WW - d in steps of d = 0.7 / 3, with one extra step of
        /// gap after each batch of NUM_EXTRA. In defend, orb 5 (first of the second batch) targets
        /// WW - 7d.
        /// </summary>
        private void OrderSecondaryShotQueue()
        {
            float d = 0.7f / 3;
            for (int num = shotsSecondaryQueue.Count, n = 0; n < num; n++)
            {
                Orb shot = shotsSecondaryQueue[n];
                float tx = WW - d - n * d;
                tx -= d * ((n / NUM_EXTRA()));
                float ty;
                if (gs.mode == GameState.ATTACK)
                    ty = SHOTS_SECONDARY_QUEUE_Y_ATTACK;
                else
                    ty = SHOTS_SECONDARY_QUEUE_Y;
                shot.GotoTargetXY(tx, ty, 0.1f);
            }
        }


        private void AddIncomings()
        {
        }

        /// <summary>
        /// Spawns a wave of orbs that start outside the board and move in at FALL_SPEED. The wave
        /// size mixes a count that grows with √level and one that grows with level, weighted by
        /// gs.diff.
        /// </summary>
        private void AddIncomings_unused()
        {
            if (dead)
            {
                return;
            }
            float distance = WW / 2 * 1;
            if (gs.mode == GameState.ATTACK)
                distance = WH / 2 * 1;
            // levelPenalty keeps the unclamped skipPenalty for the level-based count, while
            // gs.skipPenalty itself is clamped to 0..√level for the other count.
            int levelPenalty = gs.skipPenalty;
            if (gs.skipPenalty < 0)
            {
                gs.skipPenalty = 0;
            }
            if (gs.skipPenalty > Mathf.Sqrt(gs.level))
            {
                gs.skipPenalty = (int)Mathf.Sqrt(gs.level);
            }
            // Example: level 4, skipPenalty 0 and a random part of 1 give 6 + 1 + 2 - 1 + 0 = 8.
            int count = NUM_MIN_INCOMING + (int)(UnityEngine.Random.value * (NUM_INCOMING - NUM_MIN_INCOMING)) + (int)Mathf.Sqrt(gs.level) - 1 + gs.skipPenalty;
            if (levelPenalty < 0)
            {
                levelPenalty = 0;
            }
            if (levelPenalty > gs.level)
            {
                levelPenalty = gs.level;
            }
            // Same example with the level term, if the second random draw also gives 1: 6 + 1 + 4
            // - 1 + 0 = 10.
            int levelCount = NUM_MIN_INCOMING + (int)(UnityEngine.Random.value * (NUM_INCOMING - NUM_MIN_INCOMING)) + gs.level - 1 + levelPenalty;
            int total = count;
            // diff 2 weights the √level count 70/30 and diff 3 weights the level count 70/30, so 8
            // and 10 give 8 and 9. Other diff values use the √level count alone.
            if (gs.diff == 2)
            {
                total = (int)(levelCount * 0.3f + count * 0.7f);
            }
            if (gs.diff == 3)
            {
                total = (int)(levelCount * 0.7f + count * 0.3f);
            }
            Debug.Log("Add " + total + " incomings");
            for (int i = 0; i < total; i++)
            {
                Orb orb = AllocOrb();
                // A random direction in hundredths of a degree, 0..359.99, converted to radians
                // after adding 180.
                orb.angle = UnityEngine.Random.Range(0, 36000);
                orb.angle /= 100f;
                float rad = (orb.angle + 180f) / 180f * Mathf.PI;
                if (gs.mode == GameState.ATTACK)
                {
                    orb.x = WW / 2 + distance * Mathf.Cos(rad);
                    orb.y = WH / 2 + distance * Mathf.Sin(rad);
                }
                if (gs.mode == GameState.DEFEND || gs.mode == GameState.SLIDES)
                {
                    // Starts at a random globe and steps through the six at most once, stopping at
                    // the first cell that still holds a globe; if none does, the last one checked
                    // is used.
                    int centerIndex = UnityEngine.Random.Range(0, 6);
                    int tries = 6;
                    float centerX = 0f;
                    float centerY = 0f;
                    while (tries > 0)
                    {
                        tries--;
                        centerIndex = (centerIndex + 1) % 6;
                        switch (centerIndex)
                        {
                            case 0:
                                centerX = grid[DIA, DIA - 7].x;
                                centerY = grid[DIA, DIA - 7].y;
                                if (grid[DIA, DIA - 7].kind == ORB_CENTER)
                                {
                                    tries = 0;
                                }
                                break;
                            case 1:
                                centerX = grid[DIA, DIA + 7].x;
                                centerY = grid[DIA, DIA + 7].y;
                                if (grid[DIA, DIA + 7].kind == ORB_CENTER)
                                {
                                    tries = 0;
                                }
                                break;
                            case 2:
                                centerX = grid[DIA - 7, DIA - 3].x;
                                centerY = grid[DIA - 7, DIA - 3].y;
                                if (grid[DIA - 7, DIA - 3].kind == ORB_CENTER)
                                {
                                    tries = 0;
                                }
                                break;
                            case 3:
                                centerX = grid[DIA + 7, DIA - 3].x;
                                centerY = grid[DIA + 7, DIA - 3].y;
                                if (grid[DIA + 7, DIA - 3].kind == ORB_CENTER)
                                {
                                    tries = 0;
                                }
                                break;
                            case 4:
                                centerX = grid[DIA - 7, DIA + 4].x;
                                centerY = grid[DIA - 7, DIA + 4].y;
                                if (grid[DIA - 7, DIA + 4].kind == ORB_CENTER)
                                {
                                    tries = 0;
                                }
                                break;
                            case 5:
                                centerX = grid[DIA + 7, DIA + 4].x;
                                centerY = grid[DIA + 7, DIA + 4].y;
                                if (grid[DIA + 7, DIA + 4].kind == ORB_CENTER)
                                {
                                    tries = 0;
                                }
                                break;
                        }
                    }
                    orb.x = WW - centerX + distance * Mathf.Cos(rad);
                    orb.y = WH - centerY + distance * Mathf.Sin(rad);
                }
                orb.speed = FALL_SPEED;
                incomingOrbs.Add(orb);
                // Each orb starts one unit further out than the last, so the wave arrives spread
                // out.
                distance += 1;
            }
            gs.skipPenalty = 0;
        }

        override protected void MsgDone(string key)
        {
            // After the level-complete message, a won level that did not end in death moves to the
            // next level on a new board, rerolls the reserves for its colour count and readies a
            // shot. Every message key is then also passed to OnGameOverMsgDone.
            if (key.Equals("LevelDone")
                && levelWon
                && !dead)
            {
                Debug.Log("MsgDone2 " + key + " " + levelWon + " " + dead);
                NextLevel();
                CreateGrid();
                RekindNonFireShotOrbs();
                NewShotAllowIncomings(false);
            }
            OnGameOverMsgDone(key);
        }

        /// <summary>
        /// Reads one orb record as written by OrbWrite: a presence byte (anything but 1 gives
        /// null), a version byte, packed flags and kind. Then come the fields in write order, two
        /// filler values, the local transform, name, layer, one filler and the end byte 99. A wrong
        /// version or end byte is only logged.
        /// </summary>
        private Orb OrbRead(BinaryReader iss)
        {
            int next = iss.ReadByte();
            if (next != 1)
                return null;
            int vers = iss.ReadByte();
            if (vers != 1)
            {
                Debug.LogError("Orb Ver Error");
            }
            int c = iss.ReadInt32();
            int kind = iss.ReadInt32();

            Orb orb;
            // The kind picks the allocator, so the orb gets a matching sprite. A globe is rebuilt
            // with fresh random sub-orbs and is not placed in a cell here.
            if (kind == 0)
            {
                orb = AllocEmptyOrb();
            }
            else if (kind >= GameState.ORB_BALL0 && kind <= GameState.ORB_BALL10)
            {
                orb = AllocOrb(kind);
            }
            else if (kind == GameState.ORB_CENTER)
            {
                orb = AllocAnimatedCenterOrb();
            }
            else
            {
                Debug.LogError("Unknown orb type");
                orb = null;
            }


            // Flag bits: 1 bubble-up, 2 fall-down, 4 standard, 8 extra-orb rise-fade, 16
            // fly-to-target, 32 fall-down-nop.
            orb.decorativeBubbleUp = ((c & 1) == 1);
            orb.decorativeFallDown = ((c & 2) == 2);
            orb.decorativeStandard = ((c & 4) == 4);
            orb.decorativeExtraOrbRiseFade = ((c & 8) == 8);
            orb.flyToTarget = ((c & 16) == 16);
            orb.decorativeFallDownNop = ((c & 32) == 32);

            orb.kind = kind;
            orb.speed = iss.ReadSingle();
            orb.directionAngle = iss.ReadSingle();
            orb.gridAngle = iss.ReadSingle();
            orb.r = iss.ReadInt32();
            orb.c = iss.ReadInt32();
            orb.targetX = iss.ReadSingle();
            orb.targetY = iss.ReadSingle();
            orb.x = iss.ReadSingle();
            orb.y = iss.ReadSingle();
            orb.angle = iss.ReadSingle();
            orb.radius = iss.ReadSingle();
            orb.chk = iss.ReadInt32();
            orb.bounce = iss.ReadInt32();
            orb.bounceCount = iss.ReadInt32();
            orb.decorativeCounter = iss.ReadInt32();
            orb.animThreeOrbsCounter = iss.ReadInt32();
            orb.animThreeOrbsScale.x = iss.ReadSingle();
            orb.animThreeOrbsScale.y = iss.ReadSingle();
            orb.animThreeOrbsScale.z = iss.ReadSingle();
            iss.ReadInt32(); // dummy
            iss.ReadSingle(); // dummy
            Vector3 localPosition;
            localPosition.x = iss.ReadSingle();
            localPosition.y = iss.ReadSingle();
            localPosition.z = iss.ReadSingle();
            Quaternion localRotation;
            localRotation.x = iss.ReadSingle();
            localRotation.y = iss.ReadSingle();
            localRotation.z = iss.ReadSingle();
            localRotation.w = iss.ReadSingle();
            Vector3 localScale;
            localScale.x = iss.ReadSingle();
            localScale.y = iss.ReadSingle();
            localScale.z = iss.ReadSingle();
            orb.transform.localPosition = localPosition;
            orb.transform.localRotation = localRotation;
            orb.transform.localScale = localScale;
            orb.gameObject.name = iss.ReadString();
            orb.gameObject.layer = iss.ReadInt32();
            iss.ReadInt32(); // dummy

            var readEnd = iss.ReadByte();
            if (readEnd != 99) {
                Debug.Log ("Orb Read Error");
            }
            return orb;
        }
        /// <summary>
        /// Writes one orb record for OrbRead; a null orb is written as the single byte 0. Any field
        /// added or moved must be changed in both methods the same way.
        /// </summary>
        private void OrbWrite(BinaryWriter oss, Orb orb)
        {
            if (orb == null)
            {
                oss.Write((byte)0);
                return;
            }
            oss.Write((byte)1);

            int c = 0;

            if (orb.decorativeBubbleUp)
                c |= 1;
            if (orb.decorativeFallDown)
                c |= 2;
            if (orb.decorativeStandard)
                c |= 4;
            if (orb.decorativeExtraOrbRiseFade)
                c |= 8;
            if (orb.flyToTarget)
                c |= 16;
            if (orb.decorativeFallDownNop)
                c |= 32;

            // Record version 1, checked by OrbRead.
            oss.Write((byte)1);
            oss.Write(c);
            oss.Write(orb.kind);
            oss.Write(orb.speed);
            oss.Write(orb.directionAngle);

            oss.Write(orb.gridAngle);
            oss.Write(orb.r);
            oss.Write(orb.c);
            oss.Write(orb.targetX);
            oss.Write(orb.targetY);
            oss.Write(orb.x);
            oss.Write(orb.y);
            oss.Write(orb.angle);
            oss.Write(orb.radius);
            oss.Write(orb.chk);
            oss.Write(orb.bounce);
            oss.Write(orb.bounceCount);
            oss.Write(orb.decorativeCounter);
            oss.Write(orb.animThreeOrbsCounter);
            oss.Write(orb.animThreeOrbsScale.x);
            oss.Write(orb.animThreeOrbsScale.y);
            oss.Write(orb.animThreeOrbsScale.z);

            // Filler values that OrbRead reads back and drops.
            oss.Write(0);
            oss.Write(0.0f);

            oss.Write(orb.transform.localPosition.x);
            oss.Write(orb.transform.localPosition.y);
            oss.Write(orb.transform.localPosition.z);

            oss.Write(orb.transform.localRotation.x);
            oss.Write(orb.transform.localRotation.y);
            oss.Write(orb.transform.localRotation.z);
            oss.Write(orb.transform.localRotation.w);

            oss.Write(orb.transform.localScale.x);
            oss.Write(orb.transform.localScale.y);
            oss.Write(orb.transform.localScale.z);

            oss.Write(orb.gameObject.name);
            oss.Write(orb.gameObject.layer);
            oss.Write(0);

            oss.Write((byte)99);
        }

        override public bool Load()
        {
            // One save per mode. Load first renames it to the -prev name and reads that copy, so a
            // save is consumed by one load even if reading stops partway.
            var path = Application.persistentDataPath + "/save10-" + gs.mode + ".dat";

            var tmpPath = Application.persistentDataPath + "/save10-" + gs.mode + "-prev.dat";

            if (File.Exists(path))
            {
                Debug.Log("Load game from " + path);


                // A leftover copy from an earlier load is removed first, because File.Move throws
                // when the target exists.
                if (File.Exists(tmpPath))
                {
                    File.Delete(tmpPath);
                }

                // Move the game, to support only one load
                File.Move(path, tmpPath);

                // Check that file was really moved
                if (File.Exists(path))
                {
                    Debug.LogError("tmpPath still exists");
                }
                if (!File.Exists(path))
                {
                    Debug.Log("Removed " + path);
                }

                using Stream stream = new FileStream(tmpPath, FileMode.Open);
                BinaryReader iss = new BinaryReader(stream);

                // Fields are read in exactly the order Save writes them, and only versions up to 1
                // are read.
                int vers = iss.ReadInt16();
                if (vers > 1)
                {
                    Debug.Log("Version mismatch");
                    iss.Close();
                    return false;
                }
                dead = iss.ReadBoolean();
                levelWon = iss.ReadBoolean();
                shotShouldMiss = iss.ReadBoolean();
                iss.ReadBoolean(); // shot1Exist
                speed = iss.ReadSingle();
                angle = iss.ReadSingle();
                indicatorOn = iss.ReadBoolean();
                iss.ReadBoolean(); // aiming
                iss.ReadBoolean(); // dragged
                iss.ReadBoolean(); // downPressed
                // Mode, several placeholder flags and the filler block are read and dropped to
                // keep the stream aligned.
                iss.ReadInt32(); // mode

                gs.level = iss.ReadInt32();
                gs.numBalls = iss.ReadInt32();
                gs.score = iss.ReadInt64();
                gs.skipPenalty = iss.ReadInt32();
                gs.diff = iss.ReadInt32();
                gs.numFires = iss.ReadInt32();

                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadSingle();
                iss.ReadSingle();
                iss.ReadSingle();
                iss.ReadSingle();
                iss.ReadSingle();

                // Each cell is an orb record followed by its grid0 flag. A missing orb means the
                // file is damaged, so the copy is deleted and loading fails.
                for (int r = 0; r < GRID_H; r++)
                    for (int c = 0; c < GRID_W; c++)
                    {
                        grid[r, c] = OrbRead(iss);
                        if (grid[r, c] == null)
                        {
                            Debug.Log("Damaged file, skipping");
                            iss.Close();
                            File.Delete(tmpPath);
                            return false;
                        }
                        grid0[r, c] = iss.ReadBoolean();
                    }

                // The count written before the shot is not used; exactly one orb record follows
                // it.
                iss.ReadInt32(); // shotCount
                shot = OrbRead(iss);

                int size = iss.ReadInt32();
                Debug.Log("si1 " + size);
                for (int n = 0; n < size; ++n)
                {
                    incomingOrbs.Add(OrbRead(iss));
                }

                size = iss.ReadInt32();
                Debug.Log("si2 " + size);
                for (int n = 0; n < size; ++n)
                {
                    shotsQueue.Add(OrbRead(iss));
                }

                size = iss.ReadInt32();
                Debug.Log("si3 " + size);
                for (int n = 0; n < size; ++n)
                {
                    shotsSecondaryQueue.Add(OrbRead(iss));
                }

                // Only records tagged 1 are orbs. Save tags other decoratives 0 with no data, so
                // those are not restored.
                size = iss.ReadInt32();
                Debug.Log("si4 " + size);
                for (int n = 0; n < size; ++n)
                {
                    int k = iss.ReadByte();
                    if (k == 1)
                        decoratives.Add(OrbRead(iss));
                }

                // Messages are rebuilt through Msg; an empty second line stands for none.
                size = iss.ReadInt32();
                for (int n = 0; n < size; ++n)
                {
                    int k = iss.ReadByte();
                    Debug.Log("k " + k);
                    if (k == 1)
                    {
                        string key = iss.ReadString();
                        float localY = iss.ReadSingle();
                        string text = iss.ReadString();
                        float localY2 = iss.ReadSingle();
                        string text2 = iss.ReadString();
                        if (text2.Length == 0)
                            text2 = null;
                        iss.ReadSingle();
                        iss.ReadString();
                        Msg(localY,localY2, key, text, text2);
                    }
                }

                // Nine filler ints and the end value 999.
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                iss.ReadInt32();
                int p = iss.ReadInt32();
                Debug.Log("end999 " + p);


                // The read copy is deleted once loading is done.
                iss.Close();
                File.Delete(tmpPath);
                if (File.Exists(tmpPath))
                {
                    Debug.Log("Still Exists");
                }

                return true;
            }

            return false;
        }

        override public void Delete()
        {
            // Deletes this mode's save; the -prev copy is not touched.
            var path = Application.persistentDataPath + "/save10-" + gs.mode + ".dat";
            File.Delete(path);
        }

        override public void Save()
        {
            
            // A pending continue after an ad is carried out first.
            if (_wantContGameAfterAd)
            {
                _wantContGameAfterAd = false;
                ContGameAfterAd();
            }

            Debug.Log("Save to " + gameover
                + " " + dead);
            // No file is written for a finished or dead game, and an existing save is left as it
            // was.
            if (gameover || dead) return;

            string path = Application.persistentDataPath
                + "/save10-" + gs.mode + ".dat";
            Debug.Log("Save to " + path);
            Stream stream = new FileStream(path, FileMode.Create);
            BinaryWriter oss = new BinaryWriter(stream);

            // Everything below must match Load's read order. Placeholder values keep the positions
            // of fields that are no longer kept.
            short vers = 1;
            oss.Write(vers);

            // Output state
            oss.Write(dead);
            oss.Write(levelWon);
            oss.Write(shotShouldMiss);
            oss.Write(false); // shot1Exist
            oss.Write(speed);
            oss.Write(angle);
            oss.Write(indicatorOn);
            oss.Write(false); // aiming
            oss.Write(false); // dragged
            oss.Write(false); // downPressed

            // outputModeState
            oss.Write(gs.mode);
            oss.Write(gs.level);
            oss.Write(gs.numBalls);
            oss.Write(gs.score);
            oss.Write(gs.skipPenalty);
            oss.Write(gs.diff);
            oss.Write(gs.numFires);
            oss.Write(0);
            oss.Write(0);
            oss.Write(0);
            oss.Write(0);
            oss.Write(0);
            oss.Write(0.0f);
            oss.Write(0.0f);
            oss.Write(0.0f);
            oss.Write(0.0f);
            oss.Write(0.0f);

            // Row by row, each cell's orb record followed by its grid0 flag.
            for (int r = 0; r < GRID_H; r++)
                for (int c = 0; c < GRID_W; c++)
                {
                    OrbWrite(oss, grid[r, c]);
                    oss.Write(grid0[r, c]);
                }

            // A count of 1 precedes the shot, and a null shot is still written as a single 0 byte.
            oss.Write(1); // shotCount
            OrbWrite(oss, shot);

            int size = incomingOrbs.Count;
            oss.Write(size);
            for (int n = 0; n < size; n++)
            {
                OrbWrite(oss, incomingOrbs[n]);
            }
            size = shotsQueue.Count;
            oss.Write(size);


            for (int n = 0; n < size; n++)
            {
                OrbWrite(oss, shotsQueue[n]);
            }

            size = shotsSecondaryQueue.Count;
            oss.Write(size);
            for (int n = 0; n < size; n++)
            {
                OrbWrite(oss, shotsSecondaryQueue[n]);
            }

            // Each decorative gets a tag byte: 1 followed by an orb record for an Orb, and 0 alone
            // for anything else, such as score numbers.
            size = decoratives.Count;
            oss.Write(size);
            for (int n = 0; n < size; n++)
            {
                var decorative = decoratives[n];
                if (decorative is Orb)
                {
                    Orb orb = decoratives[n] as Orb;

                    oss.Write((byte)1);
                    OrbWrite(oss, orb);
                }
                else
                    oss.Write((byte)0);
            }

            // Each message writes its key and both lines with their heights, an empty text for a
            // missing second line, and a filler pair.
            size = messages.Count;
            oss.Write(size);
            for (int n = 0; n < size; n++)
            {
                MsgGameObject msg = messages[n];
                oss.Write((byte)1);
                oss.Write(msg.key);
                oss.Write(msg.go0.transform.localPosition.y);
                oss.Write(msg.go0.GetComponent<TextMesh>().text);
                if (msg.go1 == null)
                {
                    oss.Write(0.0f);
                    oss.Write("");
                }
                else
                {
                    oss.Write(msg.go1.transform.localPosition.y);
                    oss.Write(msg.go1.GetComponent<TextMesh>().text);
                }
                oss.Write(0.0f);
                oss.Write("");
            }
            // Nine zero fillers and the end value 999, read back by Load.
            size = 0;
            oss.Write(size);
            oss.Write(size);
            oss.Write(size);
            oss.Write(size);
            oss.Write(size);
            oss.Write(size);
            oss.Write(size);
            oss.Write(size);
            oss.Write(size);
            oss.Write(999);

            // Closing the writer also closes the file stream.
            oss.Close();
        }
    }
