/*
 * The BLITZ and BLAST modes. Numbered blocks stand in seven columns; each round the player aims
 * from the shooter near the bottom and fires all the balls one after another. The engine's physics
 * bounces them off the walls and the blocks, and each Block counts its own hits and pickups. When
 * every ball is back, the rows move down a row and a new row comes on top: at random in BLITZ,
 * from BlastMapReader's shapes in BLAST. A numbered block that reaches the shooter's row ends the
 * game.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class BlitzGrid : MainGrid
{
    /// <summary>
    /// Seven columns, numbered 0 to 6; CellPosition centres column 3 at x = 0.
    /// </summary>
    private static int COLS = 7;
    /// <summary>
    /// Continuing a game removes everything in the bottom three rows; ContGame_nc uses this count.
    /// </summary>
    private static int CLEARED_ROWS = 3;

    /// <summary>
    /// Item codes are also written to the save file as one byte. Random.Range(ITEM_STAR,
    /// ITEM_FREEZE + 1) in NewRow depends on STAR, THREE and FREEZE being 2, 3 and 4.
    /// </summary>
    private static int ITEM_NONE = 0;
    private static int ITEM_BALL = 1;
    private static int ITEM_STAR = 2;
    private static int ITEM_THREE = 3;
    private static int ITEM_FREEZE = 4;

    /// <summary>
    /// BallBack holds every ball in play at exactly this speed.
    /// </summary>
    private static float BALL_SPEED = 20;
    private static float BALL_SCALE = 0.3f;
    private static float BLOCK_SCALE = 0.92f;
    private static float ITEM_SCALE = 0.5f;
    /// <summary>
    /// This angle is in radians, measured from the horizontal. It is the flattest angle allowed
    /// both when aiming and for a ball in flight.
    /// </summary>
    private static float MIN_ANGLE = 0.17f;
    /// <summary>
    /// Fixed steps between one fired ball and the next.
    /// </summary>
    private static int FIRE_GAP = 4;
    private static int STAR_BONUS = 10;
    /// <summary>
    /// Fixed steps that teach step 1 waits before the grid fires a shot by itself.
    /// </summary>
    private static int TEACH_SHOT = 60;

    /// <summary>
    /// Each entry is a title and a subtitle, shown in order by OnTeach and then MsgDone.
    /// </summary>
    private static string[][] TEACH = {
        new[] { "DRAG TO AIM", "RELEASE TO FIRE ALL BALLS" },
        new[] { "EACH HIT", "TAKES ONE FROM A BLOCK" },
        new[] { "CATCH THE ITEMS", "BALLS, STARS, THREE, FREEZE" },
        new[] { "KEEP THE BLOCKS", "AWAY FROM THE BOTTOM" },
    };

    public Block aBlock;
    public Orb anOrb;
    public GameObject[] anOrbSprite = new GameObject[8];
    public GameObject aClearGlobe;
    public Star aStar;
    public Freeze aFreeze;
    public GameObject anArrowSprite;

    /// <summary>
    /// Numbered blocks and item cells are kept together here. Save writes every entry, and EndRound
    /// moves every entry down.
    /// </summary>
    public List<Block> blocks = new List<Block>();

    /// <summary>
    /// Layout sets FIRE_Y, CELL, TOP and ROWS. Anything that places blocks or the shooter needs
    /// Layout to have run first.
    /// </summary>
    public float FIRE_Y;
    private float CELL, TOP;
    private int ROWS;

    private List<Orb> balls = new List<Orb>();
    /// <summary>
    /// Extra balls come from a three item. Unlike fired balls, they rise and fade instead of
    /// falling when they come back.
    /// </summary>
    private List<Orb> extraBalls = new List<Orb>();
    /// <summary>
    /// Each decorative is animated every fixed step until DecorativeAnimate returns true, and then
    /// destroyed.
    /// </summary>
    private List<Decoratable> decoratives = new List<Decoratable>();

    private GameObject arrowGameObject;
    private Orb shooter;
    private float shooterX;
    private float fireAngle;
    private float futureFireAngle;
    private int ballsToFire;
    private int fireCounter;
    private bool roundOn;
    private bool firstBallBack;
    /// <summary>
    /// FreezeFrom sets this, and the next EndRound clears it instead of moving the rows down.
    /// </summary>
    private bool frozen;

    private int popAudioClipId;
    private int levelAudioClipId;

    // The board: seven columns across the screen, rows from below the top corners down to the
    // shooter's row, above the LEVEL / SCORE / HIGHSCORE texts.
    private void Layout()
    {
        // ww is the half-width in world units, and wh is the half-height from the screen's aspect
        // ratio. For 1080x1920: wh ≈ 11.85, CELL ≈ 1.905, TOP ≈ 10.65. ROWS counts the whole cells
        // from TOP down to 4.2 above the bottom edge: (10.65 + 11.85 - 4.2) / 1.905 ≈ 9.6, so 9
        // rows. FIRE_Y ≈ -7.44 is the centre of row ROWS, the row just below the last one.
        float ww = 6.6666665f;
        float wh = ww * Screen.height / Screen.width;
        CELL = 2 * ww / COLS;
        TOP = wh - 1.2f;
        ROWS = (int)((TOP + wh - 4.2f) / CELL);
        FIRE_Y = TOP - CELL * (ROWS + 0.5f);
    }

    private Vector3 CellPosition(int r, int c)
    {
        // Row 0 is at the top. For example, column 0 is at x = CELL * (0.5 - 3.5) = -3 CELL.
        return new Vector3(CELL * (c + 0.5f - COLS / 2f), TOP - CELL * (r + 0.5f), 0);
    }

    private int RowOf(Block b)
    {
        // This is the inverse of CellPosition. Rounding absorbs small float drift after many
        // downward moves of one CELL.
        return Mathf.RoundToInt((TOP - b.transform.localPosition.y) / CELL - 0.5f);
    }

    private int ColOf(Block b)
    {
        return Mathf.RoundToInt(b.transform.localPosition.x / CELL + COLS / 2f - 0.5f);
    }

    private int ItemOf(Block b)
    {
        // The first flag that is set wins. AllocBlock sets at most one of them.
        return
            b.extraBall ? ITEM_BALL :
            b.extraStar ? ITEM_STAR :
            b.extraThree ? ITEM_THREE :
            b.extraFreeze ? ITEM_FREEZE :
            ITEM_NONE;
    }

    private Orb AllocOrb(int c)
    {
        // Shooter and fired balls (ORB_BALL1) get sprite 1; the three item's orbs (ORB_BALL1 + 1
        // to + 3) get sprites 2 to 4.
        Orb orb = Instantiate(anOrb);
        orb.blitzGrid = this;
        orb.kind = c;
        orb.orbSprite = GameObject.Instantiate(anOrbSprite[c - GameState.ORB_BALL1 + 1]);
        orb.orbSprite.transform.parent = orb.transform;
        orb.transform.parent = this.transform;
        orb.transform.localScale = new Vector3(BALL_SCALE, BALL_SCALE, 1);
        return orb;
    }

    private void AttachTo(Block b, Transform t)
    {
        t.parent = b.transform;
        t.localPosition = Vector3.zero;
        t.localScale = new Vector3(ITEM_SCALE, ITEM_SCALE, 1);
    }

    private Block AllocBlock(int r, int c, int n, int item)
    {
        // Numbered blocks show n and stay solid. Item cells become triggers, so balls pass through
        // them, with the square hidden and the text blank.
        Block b = Instantiate(aBlock);
        b.blitzGrid = this;
        b.transform.parent = this.transform;
        b.transform.localPosition = CellPosition(r, c);
        b.transform.localScale = new Vector3(CELL * BLOCK_SCALE, CELL * BLOCK_SCALE, 1);
        b.n = n;
        b.extraBall = item == ITEM_BALL;
        b.extraStar = item == ITEM_STAR;
        b.extraThree = item == ITEM_THREE;
        b.extraFreeze = item == ITEM_FREEZE;
        blocks.Add(b);

        if (item == ITEM_NONE)
        {
            b.SetText(n);
            return b;
        }
        b.GetComponent<BoxCollider2D>().isTrigger = true;
        b.blockSprite.SetActive(false);
        b.SetText(string.Empty);
        if (b.extraBall)
        {
            b.clearGlobe = Instantiate(aClearGlobe);
            AttachTo(b, b.clearGlobe.transform);
        }
        if (b.extraStar)
        {
            b.star = Instantiate(aStar);
            AttachTo(b, b.star.transform);
        }
        if (b.extraFreeze)
        {
            b.freeze = Instantiate(aFreeze);
            AttachTo(b, b.freeze.transform);
        }
        if (b.extraThree)
        {
            b.orb = AllocOrb(GameState.ORB_BALL1 + 1);
            b.orb2 = AllocOrb(GameState.ORB_BALL1 + 2);
            b.orb3 = AllocOrb(GameState.ORB_BALL1 + 3);
            AttachTo(b, b.orb.transform);
            AttachTo(b, b.orb2.transform);
            AttachTo(b, b.orb3.transform);
            b.AnimThreeOrbsInit();
        }
        return b;
    }

    /// <summary>
    /// This changes the blocks list, so callers loop over a ToArray copy.
    /// </summary>
    private void RemoveBlock(Block b)
    {
        blocks.Remove(b);
        Destroy(b.gameObject);
    }

    /// <summary>
    /// A wall has only a box collider and nothing visible. Its scale sets the collider's size.
    /// </summary>
    private void Wall(float x, float y, float w, float h)
    {
        GameObject wall = new GameObject("Wall");
        wall.transform.parent = this.transform;
        wall.transform.localPosition = new Vector3(x, y);
        wall.transform.localScale = new Vector3(w, h, 1);
        wall.AddComponent<BoxCollider2D>();
    }

    // Use this for initialization
    protected void Start()
    {
        Start_i();

        whPct = 1.0f;
        transform.localScale = new Vector3(whPct, whPct, whPct);
        transform.position = new Vector3(0, 0, 0);
        // Layout must run before the walls, the shooter and the first row, because all of them use
        // TOP, CELL and FIRE_Y.
        Layout();

        titleAxis.title = gs.mode == GameState.BLAST ? "BLAST" : "BLITZ";
        StartHud();
        backText.GetComponent<TextMesh>().text = "< " + titleAxis.title;
        levelText.GetComponent<TextMesh>().text = "" + gs.level;

        // Each wall is 2 thick and centred 1 beyond the edge. Their inner faces therefore sit at
        // -WW, +WW and TOP.
        Wall(-WW - 1, 0, 2, 4 * WH);
        Wall(WW + 1, 0, 2, 4 * WH);
        Wall(0, TOP + 1, 2 * WW + 4, 2);

        arrowGameObject = GameObject.Instantiate(anArrowSprite);
        arrowGameObject.SetActive(false);

        // The shooter orb is only shown and moved; it is never launched.
        shooter = AllocOrb(GameState.ORB_BALL1);
        MoveShooterTo(shooterX);

        Debug.Log("isLoadedGame=" + isLoadedGame);
        // A restored game skips NewGame, so the loaded blocks stay in place.
        if (isLoadedGame)
        {
            NoMenu();
        }
        else
        {
            NewGame();
            MenuOn();
        }

        popAudioClipId = AudioCenter.loadSound("Sounds/pop.wav");
        levelAudioClipId = AudioCenter.loadSound("Sounds/level.wav");
    }

    void Update()
    {
        Update_i();
    }

    void FixedUpdate()
    {
        FixedUpdate_i();

        // While an ad is away, firing, ball tracking and round ends all wait.
        if (Ads.isAwayInAd)
            return;

        // After a removal, n and num both step back so the next decorative is not skipped.
        for (int num = decoratives.Count, n = 0; n < num; n++)
        {
            Decoratable decorative = decoratives[n];
            if (decorative.DecorativeAnimate())
            {
                decoratives.RemoveAt(n);
                n--;
                num--;
                DestroyObject(decorative.getGameObject());
            }
        }

        // Fire sets fireCounter to 0, so the first ball leaves on the next step and each later one
        // FIRE_GAP steps after. For example, three balls leave on steps 1, 5 and 9.
        if (ballsToFire > 0 && --fireCounter <= 0)
        {
            Orb ball = AllocOrb(GameState.ORB_BALL1);
            ball.GotoXY(shooterX, FIRE_Y);
            Launch(ball, fireAngle);
            balls.Add(ball);
            ballsToFire--;
            fireCounter = FIRE_GAP;
        }

        for (int i = 0; i < balls.Count; i++)
        {
            if (BallBack(balls[i]))
            {
                // The first ball back drags the shooter to where it falls.
                balls[i].decorativeFallDown = !firstBallBack;
                balls[i].decorativeFallDownNop = firstBallBack;
                firstBallBack = true;
                balls.RemoveAt(i--);
            }
        }
        for (int i = 0; i < extraBalls.Count; i++)
        {
            if (BallBack(extraBalls[i]))
            {
                extraBalls[i].decorativeExtraOrbRiseFade = true;
                extraBalls.RemoveAt(i--);
            }
        }

        // A round ends only when every ball has been fired and every ball, extra balls included,
        // is back. roundOn is cleared first, so EndRound runs once per round.
        if (roundOn && ballsToFire == 0 && balls.Count == 0 && extraBalls.Count == 0)
        {
            roundOn = false;
            EndRound();
        }

        // teachCounter only counts while in step 1, so the automatic straight-up shot happens
        // once.
        if (teachStep == 1 && ++teachCounter == TEACH_SHOT)
        {
            Fire(Mathf.PI / 2);
        }
    }

    private void Launch(Orb ball, float angle)
    {
        Rigidbody2D rb = ball.GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;
        // The angle is measured from the +x axis, so PI/2 fires straight up at BALL_SPEED.
        rb.velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * BALL_SPEED;
    }

    // A ball on its way down below FIRE_Y leaves play and falls out as a decorative; one still in
    // play keeps its speed, and enough of it upwards or downwards that it comes back.
    private bool BallBack(Orb ball)
    {
        Rigidbody2D rb = ball.GetComponent<Rigidbody2D>();
        Vector2 v = rb.velocity;
        if (ball.transform.localPosition.y >= FIRE_Y || v.y > 0)
        {
            // For example, a ball at v = (19.9, 0.5) has |v.y| below minY ≈ 3.38. It becomes
            // (19.71, 3.38), and is then scaled back to a length of 20. A v.y of exactly 0 becomes
            // +minY.
            float minY = BALL_SPEED * Mathf.Sin(MIN_ANGLE);
            if (Mathf.Abs(v.y) < minY)
            {
                v.y = v.y < 0 ? -minY : minY;
                v.x = (v.x < 0 ? -1 : 1) * Mathf.Sqrt(BALL_SPEED * BALL_SPEED - minY * minY);
            }
            rb.velocity = v * (BALL_SPEED / v.magnitude);
            return false;
        }
        // A leaving ball is stopped and made kinematic so physics no longer moves it. The caller
        // sets how it animates.
        rb.velocity = Vector2.zero;
        rb.bodyType = RigidbodyType2D.Kinematic;
        decoratives.Add(ball);
        return true;
    }

    private void Fire(float angle)
    {
        // Only one volley can be under way at a time, and none after death.
        if (dead || roundOn)
            return;
        Debug.Log("Fire " + gs.numBalls + " at " + angle);
        gs.numFires++;
        fireAngle = angle;
        ballsToFire = gs.numBalls;
        fireCounter = 0;
        firstBallBack = false;
        roundOn = true;
    }

    private void EndRound()
    {
        // NextLevel runs every round. A freeze only skips the move down and the new row, and only
        // once.
        NextLevel();
        if (frozen)
        {
            frozen = false;
            return;
        }
        foreach (Block b in blocks.ToArray())
        {
            // A block whose row reaches ROWS, the shooter's row, is removed if it is an item cell.
            // If it is numbered, it ends the game, and dead makes the message show only once.
            b.transform.localPosition -= new Vector3(0, CELL, 0);
            if (RowOf(b) < ROWS)
                continue;
            if (ItemOf(b) != ITEM_NONE)
            {
                RemoveBlock(b);
            }
            else if (!dead)
            {
                Debug.Log("Block at the bottom");
                dead = true;
                Msg("GameOver", "GAME OVER", " ");
            }
        }
        if (!dead)
            NewRow();
    }

    private void NewRow()
    {
        bool[] used = new bool[COLS];
        if (gs.mode == GameState.BLAST)
        {
            // The map line marks a column used unless it has '.' there or is too short. For
            // example, "X.X" fills columns 0 and 2 and leaves 3 to 6 empty.
            string line = BlastMapReader.c().NextLine();
            for (int c = 0; c < COLS; c++)
                used[c] = c < line.Length && line[c] != '.';
        }
        else
        {
            for (int c = 0; c < COLS; c++)
                used[c] = UnityEngine.Random.value < 0.5f;
        }
        // Every new numbered block starts at the current level as its count.
        for (int c = 0; c < COLS; c++)
        {
            if (used[c])
                AllocBlock(0, c, gs.level, ITEM_NONE);
        }

        // A ball item always goes in if any column is free. Then, with a 1-in-4 chance (Range(0,
        // 4) gives 0 to 3), one of star, three or freeze is added; the upper bound is exclusive,
        // so the pick is 2 to 4.
        AllocItemInEmptyCell(used, ITEM_BALL);
        if (UnityEngine.Random.Range(0, 4) == 0)
            AllocItemInEmptyCell(used, UnityEngine.Random.Range(ITEM_STAR, ITEM_FREEZE + 1));
    }

    private void AllocItemInEmptyCell(bool[] used, int item)
    {
        List<int> empty = new List<int>();
        for (int c = 0; c < COLS; c++)
        {
            if (!used[c])
                empty.Add(c);
        }
        if (empty.Count == 0)
            return;
        int at = empty[UnityEngine.Random.Range(0, empty.Count)];
        // Marking the cell used keeps the second item off the first.
        used[at] = true;
        AllocBlock(0, at, 0, item);
    }

    /// <summary>
    /// The shooter is kept; balls in play and pending shots are dropped.
    /// </summary>
    private void ClearBoard()
    {
        foreach (Block b in blocks.ToArray())
            RemoveBlock(b);
        foreach (Orb ball in balls)
            Destroy(ball.gameObject);
        balls.Clear();
        foreach (Orb ball in extraBalls)
            Destroy(ball.gameObject);
        extraBalls.Clear();
        ballsToFire = 0;
        roundOn = false;
        frozen = false;
    }

    // Block calls this once for each hit it takes, so the hit's point is scored here.
    public void SoundPopAt(Vector3 centerPoint)
    {
        AudioCenter.playSound(popAudioClipId, centerPoint);
        // Every hit is worth one point and updates the shown score at once.
        gs.score++;
        ShowScore();
    }

    public void SoundLevelAt(Vector3 centerPoint)
    {
        AudioCenter.playSound(levelAudioClipId, centerPoint);
    }

    public void MoveShooterTo(float x)
    {
        // The clamp keeps the shooter at least half a cell inside the side walls.
        shooterX = Mathf.Clamp(x, -WW + CELL / 2, WW - CELL / 2);
        shooter.GotoXY(shooterX, FIRE_Y);
    }

    public void BubbleDropFrom(Block b)
    {
        b.extraBall = false;
        Orb o = AllocOrb(GameState.ORB_BALL1);
        Vector3 p = b.transform.localPosition;
        // The dropped orb is placed at z = -1 at the block's spot and handed to the decoratives.
        o.GotoXY(p.x, p.y, -1);
        o.decorativeFallDownNop = true;
        decoratives.Add(o);
    }

    public void StarRaiseFrom(Block b)
    {
        b.extraStar = false;
        Star star = b.star;
        star.transform.parent = this.transform;
        star.decorativeRiseFade = true;
        decoratives.Add(star);
        // A star is worth STAR_BONUS, 10 points, added at once.
        gs.score += STAR_BONUS;
        ShowScore();
        SoundLevelAt(b.transform.position);
    }

    // The item's three orbs fly off as three more balls, for this round only.
    public void TripleBallFrom(Block b)
    {
        b.extraThree = false;
        Orb[] three = { b.orb, b.orb2, b.orb3 };
        for (int i = 0; i < three.Length; i++)
        {
            three[i].transform.parent = this.transform;
            three[i].transform.localScale = new Vector3(BALL_SCALE, BALL_SCALE, 1);
            // The three orbs launch at PI/2 minus, plus and exactly PI/6, that is 60, 90 and 120
            // degrees.
            Launch(three[i], Mathf.PI / 2 + (i - 1) * Mathf.PI / 6);
            extraBalls.Add(three[i]);
        }
    }

    public void FreezeFrom(Block b)
    {
        b.extraFreeze = false;
        Freeze freeze = b.freeze;
        freeze.transform.parent = this.transform;
        freeze.decorativeFrozen = true;
        decoratives.Add(freeze);
        // Only the next EndRound is affected; it clears this flag.
        frozen = true;
    }

    override protected void OnBackMenuEnded_nc()
    {
        NewGame();
        MenuOn();
    }

    override protected void NewGame_nc()
    {
        Debug.Log("NewGame_nc");

        // A new game starts at level 1 with score 0, one ball, an empty board, a centred shooter
        // and one fresh row.
        gs.level = 1;
        gs.score = 0;
        gs.numBalls = 1;
        levelText.GetComponent<TextMesh>().text = "" + gs.level;
        scoreText.GetComponent<TextMesh>().text = "" + gs.score;

        ClearBoard();
        MoveShooterTo(0);
        NewRow();
    }

    override protected void ContGame_nc()
    {
        Debug.Log("ContGame_nc");

        int cleared = 0;
        // With 9 rows, rows 6, 7 and 8 are cleared. Item cells there are removed but not counted.
        foreach (Block b in blocks.ToArray())
        {
            if (RowOf(b) < ROWS - CLEARED_ROWS)
                continue;
            if (ItemOf(b) == ITEM_NONE)
                cleared++;
            RemoveBlock(b);
        }

        // reset restores each numbered block's colour instead of setting an alpha.
        UpdateBlocksDimness(1f, true);
        if (cleared != 0)
        {
            Msg("Continue", "CONTINUE GAME", cleared + " BLOCKS CLEARED");
        }
        else
        {
            Msg("Continue", "CONTINUE GAME", " ");
        }
    }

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

    override protected void OnDraggingNotAiming()
    {
        if (roundOn || dead)
            return;
        // A drag while a round is on or after death does not start aiming.
        aiming = true;
    }

    override protected void OnAiming()
    {
        if (roundOn || dead)
            return;

        arrowGameObject.SetActive(true);
        Vector3 mouseWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // The angle runs from the shooter to the pointer. An angle below MIN_ANGLE or above PI -
        // MIN_ANGLE snaps to whichever of the two limits is on the pointer's side; for example, a
        // pointer below and to the left gives PI - MIN_ANGLE.
        futureFireAngle = Mathf.Atan2(mouseWorld.y - FIRE_Y, mouseWorld.x - shooterX);
        if (futureFireAngle < MIN_ANGLE || futureFireAngle > Mathf.PI - MIN_ANGLE)
        {
            bool left = futureFireAngle > Mathf.PI / 2 || futureFireAngle < -Mathf.PI / 2;
            futureFireAngle = left ? Mathf.PI - MIN_ANGLE : MIN_ANGLE;
        }
        arrowGameObject.transform.localPosition = new Vector3(shooterX, FIRE_Y);
        arrowGameObject.transform.rotation = Quaternion.identity;
        // Radians are turned into degrees here, with a half turn added.
        arrowGameObject.transform.Rotate(0, 0, futureFireAngle / Mathf.PI * 180 + 180);
    }

    override protected void OnMouseButtonUp(Vector3 pos)
    {
        arrowGameObject.SetActive(false);
        // Only a release that follows aiming fires; any release hides the arrow.
        if (aiming)
        {
            Fire(futureFireAngle);
            aiming = false;
        }
    }

    // Help: the steps' messages come one after another, and the grid fires a shot by itself in the
    // first; PLAY comes back at the end.
    override protected void OnTeach()
    {
        playSquare.SetActive(false);
        playText.SetActive(false);
        // Hiding PLAY here keeps it hidden until MsgDone has shown all four steps.
        Msg("Teach", TEACH[0][0], TEACH[0][1]);
    }

    override protected void UpdateBlocksDimness(float alpha, bool reset)
    {
        foreach (Block b in blocks)
        {
            if (ItemOf(b) != ITEM_NONE)
                continue;
            if (reset)
            {
                b.ResetColor();
                continue;
            }
            SpriteRenderer sprite = b.blockSprite.GetComponent<SpriteRenderer>();
            Color c = sprite.color;
            c.a = alpha;
            sprite.color = c;
        }
    }

    override protected void EndDemo()
    {
        gameOverPhaseOneGrayOutAlpha = 0.5f;
    }

    override protected void MsgDone(string key)
    {
        // Steps 2 to 4 show TEACH[teachStep - 1]. After the fourth, teachStep returns to 0 and
        // PLAY comes back. Every key still goes to OnGameOverMsgDone.
        if (key.Equals("Teach") && teachStep != 0)
        {
            teachStep++;
            if (teachStep <= TEACH.Length)
            {
                Msg("Teach", TEACH[teachStep - 1][0], TEACH[teachStep - 1][1]);
            }
            else
            {
                teachStep = 0;
                playSquare.SetActive(true);
                playText.SetActive(true);
            }
        }
        OnGameOverMsgDone(key);
    }

    override public bool Load()
    {
        // The file name carries the mode, so BLITZ and BLAST keep separate saves.
        var path = Application.persistentDataPath + "/save10-" + gs.mode + ".dat";
        var tmpPath = Application.persistentDataPath + "/save10-" + gs.mode + "-prev.dat";

        if (!File.Exists(path))
            return false;

        Debug.Log("Load game from " + path);
        // Move the game, to support only one load
        File.Move(path, tmpPath, true);
        // Layout runs before the blocks are made, because AllocBlock places them with CELL and
        // TOP.
        Layout();

        BinaryReader iss = new BinaryReader(new FileStream(tmpPath, FileMode.Open));
        bool loaded = false;
        try
        {
            // A version above 1 leaves the board untouched and returns false.
            if (iss.ReadInt16() > 1)
            {
                Debug.Log("Version mismatch");
            }
            else
            {
                gs.level = iss.ReadInt32();
                gs.score = iss.ReadInt64();
                gs.numBalls = iss.ReadInt32();
                shooterX = iss.ReadSingle();
                int size = iss.ReadInt32();
                for (int n = 0; n < size; ++n)
                {
                    if (iss.ReadByte() != 1)
                        throw new IOException("Block marker");
                    // C# evaluates arguments left to right, so this reads row, column, count and
                    // item in the order Save wrote them.
                    AllocBlock(iss.ReadInt32(), iss.ReadInt32(), iss.ReadInt32(), iss.ReadByte());
                }
                if (iss.ReadInt32() != 999)
                    throw new IOException("End marker");
                loaded = true;
            }
        }
        catch (IOException)
        {
            Debug.Log("Damaged file, skipping");
            // A damaged file can leave some blocks already made, so the board is cleared.
            ClearBoard();
        }
        iss.Close();
        // The copy is deleted whether loading worked or not.
        File.Delete(tmpPath);
        return loaded;
    }

    override public void Delete()
    {
        var path = Application.persistentDataPath + "/save10-" + gs.mode + ".dat";
        File.Delete(path);
    }

    override public void Save()
    {
        // A pending continue after an ad is handled before the saving check.
        if (_wantContGameAfterAd)
        {
            _wantContGameAfterAd = false;
            ContGameAfterAd();
        }

        Debug.Log("Save to " + gameover + " " + dead);
        // Nothing is written once the game is over or the player has died.
        if (gameover || dead) return;

        string path = Application.persistentDataPath + "/save10-" + gs.mode + ".dat";
        Debug.Log("Save to " + path);
        BinaryWriter oss = new BinaryWriter(new FileStream(path, FileMode.Create));

        // The layout is: version (int16), level, score, ball count, shooter x, block count, then
        // for each block a marker byte 1, row, column, count and item byte, and finally 999. Load
        // reads the same order.
        short vers = 1;
        oss.Write(vers);
        oss.Write(gs.level);
        oss.Write(gs.score);
        oss.Write(gs.numBalls);
        oss.Write(shooterX);
        oss.Write(blocks.Count);
        foreach (Block b in blocks)
        {
            oss.Write((byte)1);
            oss.Write(RowOf(b));
            oss.Write(ColOf(b));
            oss.Write(b.n);
            oss.Write((byte)ItemOf(b));
        }
        oss.Write(999);

        oss.Close();
    }
}
