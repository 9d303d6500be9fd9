/*
 * Base for a Unity game screen that routes taps, runs the menu overlay and plays out the game-over
 * sequence, leaving the game rules to a subclass through abstract hooks. Start_i builds the camera
 * extents, menu and title objects that Update_i and FixedUpdate_i use, so it must run first;
 * Update_i returns true when it has consumed a tap. Game-over state lives in the flags gameover,
 * gameoverImmediate, gameoverInMenu, dead and isExtraChance, which NewGame, the back-menu path and
 * the ad callbacks set together. DimBasedOnGameOver reads these flags to fade the board, offer a
 * timed continue and then start a new game or ask for an ad. Messages from Msg float upward and
 * report back through MsgDone when they leave the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using TheNextFlow.UnityPlugins;

public abstract class MainGrid : MonoBehaviour {
    /// <summary>
    /// Captured when the class is first initialised; Msg compares against it only to log a warning,
    /// and never refuses the call.
    /// </summary>
    private static Thread mainThread=Thread.CurrentThread;

    protected float WW, WH;
    protected float Z2D=0.78125f, WW2D, WH2D, whPct;
    protected bool deviceIsIphoneX, deviceIsTall;

    public TitleScript aTitleAxis;
    public GameObject aMenuGameObject;

    protected TitleScript titleAxis;
    protected GameObject menuGameObject, menuSquare, playSquare, playText, contSquare, contText, contText2, contText3, infoText, backText;
    protected GameObject levelText, levelLabelText, scoreText, scoreLabelText, highscoreText, highscoreLabelText;

    public GameObject aSquare, aText, aTextBW;


    public bool menuOn, wantPlay, wantCont, isExtraChance;
    protected bool aiming, dragging;
    protected float gameOverPhaseOneGrayOutAlpha;
    protected float gameOverPhaseGrayMidTime;
    /// <summary>
    /// Length of the continue countdown that DimBasedOnGameOver starts once the board is half
    /// dimmed.
    /// </summary>
    int SECOND_CHANCE_SECS = 4;
    protected bool gameover, gameoverImmediate, gameoverInMenu;
    public int teachStep;
    protected int teachCounter;

    protected bool dead, levelWon;
    protected Vector3 mouseDownPos;
    /// <summary>
    /// Set on press; a corner tap counts only when both the press and the release fall in the same
    /// top corner.
    /// </summary>
    bool downInUL, downInUR;
    public bool isWaitingForSecondChance;

    public GameState gs = new GameState();

    protected List<MsgGameObject> messages = new List<MsgGameObject>();

    // Use this for initialization
    protected void Start_i() {
        menuGameObject = Instantiate(aMenuGameObject);
        titleAxis = Instantiate(aTitleAxis);
        // An orthographic size is half the visible height, so the visible half-width stays at
        // 6.6666665 world units and WH is the half-height, e.g. 1080x1920 gives
        // 6.6666665*1920/1080 ≈ 11.85.
        Camera.main.orthographicSize = 6.6666665f * Screen.height / Screen.width;
        WW = 6.6666665f;
        WH = 6.6666665f * Screen.height / Screen.width;
        WW2D = WW * Z2D;
        WH2D = WH * Z2D;

        deviceIsIphoneX = false;
        // whPct is read as it stands when Start_i runs; a value of 1 or more marks the device
        // tall, which widens the HUD and menu padding to 0.2.
        deviceIsTall = whPct >= 1;
        deviceIsTall |= deviceIsIphoneX;

    }

    protected bool _wantContGameAfterAd;
    public bool isLoadedGame;

    protected bool Update_i() {
        // While an ad covers the game nothing runs, and false tells the caller that no tap was
        // consumed.
        if (Ads.isAwayInAd)
            return false;

        // The ad callbacks only set this flag, so the continuation runs here on the next frame,
        // inside the normal update.
        if (_wantContGameAfterAd) {
            _wantContGameAfterAd = false;
            ContGameAfterAd();
        }

        if (Input.GetMouseButtonUp(0)) {
            Vector3 mp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Top-left corner means left of -WW/2 and within WW/8 of the top edge; with WW 6.67
            // that is x below -3.33 and the top 0.83 units.
            bool inUL = mp.x < -WW / 2 && mp.y > WH - WW / 8;
            if (inUL && downInUL) {
                OnBackMenu();
                return true;
            }
            bool inUR = mp.x > WW / 2 && mp.y > WH - WW / 8;
            // The help corner acts only while infoText exists and is active; MenuOn hides it in
            // ATTACK and DEFEND modes.
            if (inUR && downInUR && infoText != null && infoText.gameObject.activeSelf) {
                OnInfo();
                return true;
            }

            if (OnPreMouseButtonUp(mp))
                return true;

        }
        if (Input.GetMouseButtonDown(0)) {
            Vector3 mp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // A press in either corner is swallowed here, so gameplay never sees it as the start
            // of a drag.
            downInUL = mp.x < -WW / 2 && mp.y > WH - WW / 8;
            if (downInUL)
                return true;
            downInUR = mp.x > WW / 2 && mp.y > WH - WW / 8;
            if (downInUR)
                return true;
            bool inPlay = playSquare != null && playSquare.activeSelf && RectContains(playSquare, mp);
            bool inCont = contSquare != null && contSquare.activeSelf && RectContains(contSquare, mp);
            // Tapping CONTINUE closes the menu and goes straight to the rewarded ad through
            // MenuContOff.
            if (inCont) {
                Debug.Log("inCont=" + inCont + " inPlay=" + inPlay);
                MenuContOff();
                return true;
            }

            if (OnPreMouseButtonDown(mp))
                return true;
        }

        if (titleAxis.ready) {
            // Outside the menu, or during the tutorial, the title eases up toward WH+3 by a
            // quarter of the gap per frame, e.g. from y 0 with WH 10 to 3.25, then 5.69; in the
            // menu it eases down to wantY the same way.
            if (!menuOn || teachStep != 0) {
                Vector3 tp = titleAxis.transform.position;
                if (tp.y < WH + 3) {
                    tp.y = tp.y * 0.75f + (WH + 3) * 0.25f;
                    titleAxis.transform.position = tp;
                }
            } else {
                Vector3 tp = titleAxis.transform.position;
                if (tp.y > titleAxis.wantY) {
                    tp.y = tp.y * 0.75f + titleAxis.wantY * 0.25f;
                    titleAxis.transform.position = tp;
                }
            }

            // Hidden once it is more than one unit above the top edge, and shown again as soon as
            // it comes back below that.
            if (titleAxis.transform.position.y > WH + 1) {
                titleAxis.gameObject.SetActive(false);
            } else {
                titleAxis.gameObject.SetActive(true);
            }
        }

        if (Input.GetMouseButtonDown(0)) {
            Vector3 mp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            bool inPlay = playSquare != null && playSquare.activeSelf && RectContains(playSquare, mp);
            bool inCont = contSquare != null && contSquare.activeSelf && RectContains(contSquare, mp);
            // Starting from the menu ends any demo first and then begins a fresh game; this path
            // is not taken during the tutorial.
            if (menuOn) {
                if (inPlay || inCont) {
                    if (teachStep == 0) {
                        Debug.Log("End Demo");
                        MenuOff(false);

                        EndDemo();

                        NewGame();
                        return true;
                    }
                }
            }
            // Gameplay presses and releases reach the subclass only while the menu is closed and
            // no tutorial step is running.
            if (teachStep == 0 && !menuOn) {
                OnMouseButtonDown_i(mp);
            }
        }

        if (Input.GetMouseButtonUp(0) && teachStep == 0 && !menuOn) {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            OnMouseButtonUp_i(pos);
        }

        // These run every frame rather than only on input events, so the subclass can follow the
        // pointer while it is held.
        if (dragging && !aiming)
            OnDraggingNotAiming();

        if (aiming)
            OnAiming();

        return false;
    }

    protected abstract void OnBackMenuEnded_nc();

    protected abstract void OnDraggingNotAiming();

    protected abstract void OnAiming();

    protected abstract void EndDemo();

    protected abstract void NewGame_nc();

    protected abstract void ContGame_nc();

    protected abstract void NotContGame_nc();

    protected abstract bool OnPreMouseButtonUp(Vector3 pos);

    protected abstract bool OnPreMouseButtonDown(Vector3 pos);

    protected abstract void OnMouseButtonUp(Vector3 pos);

    protected abstract void OnMouseButtonDown(Vector3 pos);

    protected void FixedUpdate_i() {
        if (Ads.isAwayInAd)
            return;

        // The game-over fade advances only while the menu is shown and no tutorial is running.
        if (gameover && menuOn && teachStep == 0)
            DimBasedOnGameOver();

        int size = messages.Count;
        for (int i = 0; i < size; i++) {
            MsgGameObject msgGo = messages[i];
            Vector3 p = msgGo.go0.transform.position;
            // The impulse is 0.02+0.02*y, which is zero at y -1 and grows with height, e.g. 0.02
            // at y 0 and 0.12 at y 5, so a message speeds up as it rises.
            msgGo.go0.GetComponent<Rigidbody2D>().AddForce(new Vector3(0,0.02f+0.02f*p.y, 0), ForceMode2D.Impulse);
            Color c = msgGo.go0.GetComponent<TextMesh>().color;
            // Each step the text drifts toward red: red grows 0.5%, green falls 1% and blue falls
            // 0.1%.
            c.r *= 1.005f;
            c.g *= 0.99f;
            c.b *= 0.999f;
            msgGo.go0.GetComponent<TextMesh>().color = c;
            if (msgGo.go1 != null) {
                c = msgGo.go1.GetComponent<TextMesh>().color;
                c.r *= 1.005f;
                c.g *= 0.99f;
                c.b *= 0.999f;
                msgGo.go1.GetComponent<TextMesh>().color = c;
            }
            // Past 1.1*WH the subclass is told through MsgDone and go0 is destroyed together with
            // its child; i and size step back so the next entry is not skipped.
            if (p.y > WH * 1.1f) {
                MsgDone(msgGo.key);
                Destroy(msgGo.go0);
                messages.RemoveAt(i);
                i--;
                size--;
            }
        }
    }

    abstract protected void EndingMenuMode();

    protected void MenuOn() {
        // Repeated calls while the menu is up do nothing, so the overlay is never built twice.
        if (menuOn)
            return;
        menuOn = true;

        Delete();

        titleAxis.gameObject.SetActive(true);

        EndingMenuMode();

        Color c = new Color(0.972549f, 0.7254902f, 0.44313726f);
        Color ct = new Color(0.3f, 0.3f, 0.3f, 0.6f);

        menuSquare = Instantiate(aSquare);
        menuSquare.SetActive (false);
        menuSquare.transform.localScale = new Vector3(88, 88, 1);
        menuSquare.transform.localPosition = new Vector3(0, 0, 0);
        // The backdrop is darkened only after the title animation has finished.
        if (titleAxis.isDone)
            menuSquare.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0.5f);   
        else
            menuSquare.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0.0f);   
        // Sorting orders layer the menu: backdrop 10, button squares 11, their texts 12; floating
        // messages use 16 and so draw above it.
        menuSquare.GetComponent<Renderer>().sortingOrder = 10;
        menuSquare.transform.parent = menuGameObject.transform;


        playSquare = Instantiate(aSquare);
        playSquare.transform.localScale = new Vector3(5.5f, 2f, 1);
        playSquare.transform.localPosition = new Vector3(0, 0, 0);
        playSquare.GetComponent<SpriteRenderer>().color = ct;
        playSquare.GetComponent<Renderer>().sortingOrder = 11;
        playSquare.transform.parent = menuGameObject.transform;

        playText = Instantiate(aTextBW);
        playText.transform.localScale *= 6.5f;
        playText.transform.localPosition = new Vector3(0, 0, -1);
        playText.GetComponent<TextMesh>().text = "PLAY";
        playText.GetComponent<Renderer>().sortingOrder = 12;
        playText.GetComponent<TextMesh>().color = c;
        playText.transform.parent = menuGameObject.transform;

        contSquare = Instantiate(aSquare);
        contSquare.transform.localScale = new Vector3(5.5f, 1.75f, 1);
        contSquare.transform.localPosition = new Vector3(0, 0, 0);
        contSquare.GetComponent<SpriteRenderer>().color = ct;
        contSquare.GetComponent<Renderer>().sortingOrder = 11;
        contSquare.transform.parent = menuGameObject.transform;

        contText = Instantiate(aTextBW);
        contText.transform.localScale *= 3.25f;
        contText.transform.localPosition = new Vector3(0, 0, -1);
        contText.GetComponent<TextMesh>().text = "CONTINUE";
        contText.GetComponent<Renderer>().sortingOrder = 12;
        contText.GetComponent<TextMesh>().color = c;
        contText.transform.parent = menuGameObject.transform;

        contText2 = Instantiate(aTextBW);
        contText2.transform.localScale *= 1.625f;
        contText2.transform.localPosition = new Vector3(0, 0.5f, -1);
        contText2.GetComponent<TextMesh>().text = "ONE MORE LIFE";
        contText2.GetComponent<Renderer>().sortingOrder = 12;
        contText2.GetComponent<TextMesh>().color = c;
        contText2.transform.parent = menuGameObject.transform;

        contText3 = Instantiate(aTextBW);
        contText3.transform.localScale *= 1.625f;
        contText3.transform.localPosition = new Vector3(0, 0.5f, -1);
        contText3.GetComponent<TextMesh>().text = "                              ";
        contText3.GetComponent<Renderer>().sortingOrder = 12;
        contText3.GetComponent<TextMesh>().color = c;
        contText3.transform.parent = menuGameObject.transform;

        // The CONTINUE widgets start hidden; DimBasedOnGameOver shows them only during the
        // continue countdown.
        contSquare.SetActive(false);
        contText.SetActive(false);
        contText2.SetActive(false);
        contText3.SetActive(false);

        float xPadding = 0.1f;
        if (deviceIsTall)
            xPadding = 0.2f;
        float z=-6f;

        // The help label sits at the top right, mirroring backText at the top left; on iPhone X it
        // uses aText and blank padding instead of the word Help.
        infoText = Instantiate(deviceIsIphoneX ? aText : aTextBW);
        infoText.transform.localScale *= 2.5f;
        infoText.transform.localPosition = new Vector3(-xPadding + WW * whPct, WH - (deviceIsIphoneX ? 0.1f : 0f), z);
        infoText.GetComponent<TextMesh>().anchor = TextAnchor.UpperRight;
        infoText.GetComponent<TextMesh>().text = deviceIsIphoneX ? "Ⓘ     " : "Ⓘ Help";
        infoText.transform.parent = menuGameObject.transform;

        if (gs.mode == GameState.ATTACK || gs.mode == GameState.DEFEND)
            infoText.SetActive(false);

        // backText stays hidden while the menu is up, and MenuOff and NoMenu show it again.
        if (backText != null)
            backText.SetActive(false);
    }

    /// <summary>
    /// MenuOff(true) records wantCont, which is cleared at once because this method serves the
    /// continue directly by requesting the rewarded ad.
    /// </summary>
    protected void MenuContOff() {
        MenuOff(true);
        Debug.Log("MenuContOff.ContGameBeforeAd");
        wantCont = false;
        isWaitingForSecondChance = false;
        ContGameBeforeAd();
    }

    protected abstract void UpdateBlocksDimness(float a, bool reset);

    /// <summary>
    /// Marks an immediate game over that was not a death, remembers whether the menu was already
    /// showing, then lets the subclass react.
    /// </summary>
    protected void OnBackMenuEnded() {
        dead = false;
        gameover = true;
        gameoverImmediate = true;
        gameoverInMenu = menuOn;
        OnBackMenuEnded_nc();
    }

    /// <summary>
    /// Requires the widgets built by MenuOn and the backText from StartHud, since only the CONTINUE
    /// widgets are null-checked; cont selects whether wantCont or wantPlay is recorded.
    /// </summary>
    protected void MenuOff(bool cont) {
        isWaitingForSecondChance = false;
        EndingMenuMode();
        aiming = false;
        Destroy(menuSquare.gameObject);
        menuSquare = null;
        Destroy(playSquare.gameObject);
        playSquare = null;
        Destroy(playText.gameObject);
        playText = null;
        if (contSquare != null) {
            Destroy(contSquare.gameObject);
            contSquare = null;
        }
        if (contText != null) {
            Destroy(contText.gameObject);
            contText = null;
        }
        if (contText2 != null) {
            Destroy(contText2.gameObject);
            contText2 = null;
        }
        if (contText3 != null) {
            Destroy(contText3.gameObject);
            contText3 = null;
        }
        Destroy(infoText.gameObject);
        infoText=null;
        // The choice is recorded only if the menu was actually up; a pending wantPlay or wantCont
        // keeps DimBasedOnGameOver from calling MenuOn and picks continue or new game once the
        // fade completes.
        if (menuOn) {
            wantPlay = false;
            wantCont = false;
            if (!cont)
                wantPlay = true;
            else
                wantCont = true;
            gameOverPhaseOneGrayOutAlpha = 0;
            menuOn = false;
        }
        titleAxis.reduceAnimation = true;
        backText.SetActive(true);
    }

    /// <summary>
    /// Skips the menu: speeds up the title animation further and shows the back control.
    /// </summary>
    public void NoMenu() {
        titleAxis.superReduceAnimation = true;
        backText.SetActive(true);
    }

    /// <summary>
    /// Drives the game-over overlay through gameOverPhaseOneGrayOutAlpha, one step per fixed
    /// update. From 0 to 0.5 it rises 0.05 a step, about ten steps. A countdown of
    /// SECOND_CHANCE_SECS then holds it at 0.5 while CONTINUE is offered, after which it rises from
    /// 0.5 to 1 the same way. Blocks are dimmed to 1 minus this value, going 1, then 0.5, then 0.
    /// </summary>
    protected void DimBasedOnGameOver() {
        bool dim = false;
        if (gameOverPhaseOneGrayOutAlpha < 0.5f) {
            // An immediate game over or a second death jumps to 1 here, but the clamp below still
            // leaves 0.5, so the countdown start time is still set.
            if (gameoverImmediate || isExtraChance)
                gameOverPhaseOneGrayOutAlpha = 1;
            gameOverPhaseOneGrayOutAlpha += 0.05f;
            if (gameOverPhaseOneGrayOutAlpha > 0.5f) {
                gameOverPhaseOneGrayOutAlpha = 0.5f;
                gameOverPhaseGrayMidTime = Time.time + SECOND_CHANCE_SECS;
            }
            dim = true;
        } else if (gameOverPhaseOneGrayOutAlpha < 1) {
            // Here the jump to 1 holds, because the waiting branch adds nothing, so these cases
            // finish on this step without a countdown.
            if (gameoverImmediate || isExtraChance)
                gameOverPhaseOneGrayOutAlpha = 1;
            float remaining = gameOverPhaseGrayMidTime - Time.time;
            isWaitingForSecondChance = gameOverPhaseGrayMidTime > Time.time;
            if (!isWaitingForSecondChance) {
                if (menuOn) {
                    contSquare.SetActive(false);
                    contText.SetActive(false);
                    contText2.SetActive(false);
                    contText3.SetActive(false);
                    OnPlayButtonsSlowly();
                }
                gameOverPhaseOneGrayOutAlpha += 0.05f;
                if (gameOverPhaseOneGrayOutAlpha > 1) {
                    gameOverPhaseOneGrayOutAlpha = 1;
                    // The interstitial is shown only on the step where this branch clamps the fade
                    // to 1, and only if the game over began outside the menu.
                    if (menuOn && !gameoverInMenu) {
                        Ads.ads.ShowInterstitial();
                    }
                }
                dim = true;
                if (contText != null) {
                    Color c = contText.GetComponent<TextMesh>().color;
                    // Fades CONTINUE out as the board darkens: ga is 1 at 0.5, 0.5 at 0.75 and 0
                    // at 1; the square takes playSquare's alpha scaled by ga.
                    float ga = (1 - gameOverPhaseOneGrayOutAlpha) * 2;
                    c.a = ga;
                    contText.GetComponent<TextMesh>().color = c;
                    contText2.GetComponent<TextMesh>().color = c;
                    contText3.GetComponent<TextMesh>().color = c;
                    c = playSquare.GetComponent<SpriteRenderer>().color;
                    c.a *= ga;
                    contSquare.GetComponent<SpriteRenderer>().color = c;
                }
            } else {
                // Only a first, non-immediate death that started outside the menu shows the
                // countdown, and PLAY stays hidden meanwhile.
                if (contText3 != null && !isExtraChance && !gameoverImmediate && !gameoverInMenu) {
                    contSquare.SetActive(true);
                    contText.SetActive(true);
                    contText2.SetActive(true);
                    contText3.SetActive(true);
                    playSquare.SetActive(false);
                    playText.SetActive(false);
                    // The remaining time is truncated to tenths: 3.47 s gives tenths 34 and the
                    // text 3.4, written at both ends of the line.
                    int tenths = (int)(remaining * 10f);
                    int secs = tenths / 10;
                    int tenth = tenths % 10;
                    contText3.GetComponent<TextMesh>().text = secs + "." + tenth + "                             " + secs + "." + tenth;
                } else {
                    if(contSquare==null)
                        Debug.Log("Problem menuOn=" + menuOn);
                    contSquare.SetActive(false);
                    contText.SetActive(false);
                    contText2.SetActive(false);
                    contText3.SetActive(false);
                    OnPlayButtonsSlowly();
                }
            }
        }
        if (dim)
            UpdateBlocksDimness(1 - gameOverPhaseOneGrayOutAlpha, false);

        // The menu opens once the board is half dimmed, unless a PLAY or CONTINUE choice is
        // already pending.
        if (gameOverPhaseOneGrayOutAlpha >= 0.5f && !wantPlay && !wantCont) {
            MenuOn();
        }

        // At full dimness a pending continue asks for the rewarded ad, otherwise a new game
        // starts; both choices are then cleared.
        if (gameOverPhaseOneGrayOutAlpha >= 1f) {
            isWaitingForSecondChance = false;
            gameOverPhaseGrayMidTime -= SECOND_CHANCE_SECS;
            if (wantCont) {
                wantCont = false;
                Debug.Log("wantCont.ContGameBeforeAd");
                ContGameBeforeAd();
            } else
                NewGame();
            if (wantPlay || wantCont) {
                wantPlay = false;
                wantCont = false;
            }
        }
    }

    void OnPlayButtonsSlowly() {
        StartCoroutine(OnPlayButtonsSlowly_i());
    }

    /// <summary>
    /// After 0.1 s PLAY reappears only if CONTINUE is gone or inactive, so the two buttons are not
    /// shown together.
    /// </summary>
    private IEnumerator OnPlayButtonsSlowly_i()
    {
        yield return new WaitForSeconds(0.1f);
        if (contSquare == null || !contSquare.active) {
            playSquare.SetActive(true);
            playText.SetActive(true);
        }
    }

    /// <summary>
    /// Treats localScale as the world size of a unit sprite centred on the object, with open
    /// bounds: playSquare at the origin with scale 5.5 by 2 accepts x in (-2.75, 2.75) and y in
    /// (-1, 1).
    /// </summary>
    public bool RectContains(GameObject go, Vector3 mp) {
        float x = go.transform.position.x;
        float y = go.transform.position.y;
        float w = go.transform.localScale.x;
        float h = go.transform.localScale.y;
        return mp.x > x - w / 2 && mp.x < x + w / 2 && mp.y > y - h / 2 && mp.y < y + h / 2;
    }

    /// <summary>
    /// Ignored while the menu or the tutorial is showing; the game ends only after the native
    /// dialog returns Yes, which saves options first.
    /// </summary>
    void OnBackMenu() {
        Debug.Log("OnMenu menuOn=" + menuOn);
        if (menuOn)
            return;
        if (teachStep != 0)
            return;

        MobileNativePopups.OpenAlertDialog("End Game?", "Are you sure you want to exit current game?", "Yes", "No",
            () => {              //yes
                Options.options().SaveIfNeeded();
                gameover = true;
                gameoverImmediate = true;
                dead = true;
                gameoverInMenu = menuOn;
                OnBackMenuEnded();
            },
            () => {               //no
            }
        );
    }

    /// <summary>
    /// Help starts a fresh game behind the tutorial and sets teachStep to 1, which stops Update_i
    /// from passing taps to gameplay.
    /// </summary>
    void OnInfo() {
        Debug.Log("OnInfo1");
        if (!menuOn) {
            return;
        }
        if (teachStep != 0) {
            return;
        }
        Debug.Log("OnInfo2");
        NewGame();
        titleAxis.reduceAnimation = true;
        teachStep = 1;
        teachCounter = 0;

        OnTeach();
    }

    protected void OnMouseButtonDown_i(Vector3 pos) {
        // dragging stays true until the matching release, and Update_i calls OnDraggingNotAiming
        // every frame in between.
        dragging = true;
        mouseDownPos = pos;
        OnMouseButtonDown(pos);
    }

    protected void OnMouseButtonUp_i(Vector3 pos) {
        dragging = false;
        OnMouseButtonUp(pos);
    }

    /// <summary>
    /// Clears every game-over flag and the extra chance, so the next death offers the continue
    /// countdown again.
    /// </summary>
    protected void NewGame() {
        isExtraChance = false;
        dead = false;
        gameover = false;
        gameoverImmediate = false;
        gameoverInMenu = menuOn;
        NewGame_nc();
    }

    protected void ContGameBeforeAd() {
        Debug.Log("ContGameBeforeAd");
        // Passes this screen to the ad code; the continuation itself happens in ContGameAfterAd
        // once _wantContGameAfterAd is set.
        Ads.ads.ShowRewardBasedVideo (this);
    }

    /// <summary>
    /// Success and failure set the same flag, so the game continues either way; the work is
    /// deferred to the next Update_i.
    /// </summary>
    public void WantContGameAfterAd() {
        _wantContGameAfterAd = true;
    }

    public void WantContGameAfterAdFail() {
        _wantContGameAfterAd = true;
    }

    /// <summary>
    /// GameOver messages are removed here without MsgDone being called for them.
    /// </summary>
    public void ContGameAfterAd() {
        int size = messages.Count;
        for (int i = 0; i < size; i++) {
            MsgGameObject msgGo = messages[i];
            if (msgGo.key == "GameOver") {
                Destroy(msgGo.go0);
                messages.RemoveAt(i);
                i--;
                size--;
            }
        }
        Debug.Log("ContGameAfterAd0");

        Debug.Log("ContGameAfterAd1");
        wantCont = false;
        // isExtraChance makes a later game over skip the countdown, so CONTINUE is offered once
        // until NewGame clears it.
        isExtraChance = true;

        dead = false;
        gameover = false;
        gameoverImmediate = false;
        gameoverInMenu = false;
        Debug.Log("ContGameAfterAd2");
        ContGame_nc();

        Debug.Log("ContGameAfterAd3");
    }

    /// <summary>
    /// Ends the game as a death when no continue follows, then lets the subclass finish.
    /// </summary>
    public void WantNotContGameAfterAdFail() {
        Debug.Log("WantContGameAfterAdFail1");
        gameoverImmediate = true;
        gameover = true;
        dead = true;
        NotContGame_nc();
    }

    /// <summary>
    /// Shorthand that places the title at y 0 and the subtitle 4.75 below it, with a blank subtitle
    /// by default.
    /// </summary>
    protected void Msg(string key, string text1, string text2=" ") {
        Msg(0, -4.75f, key, text1, text2);
    }

    protected void Msg(float y1, float y2, string key, string text1, string text2 = null) {
        // Only logs the mismatch and carries on creating the objects.
        if (Thread.CurrentThread != mainThread) {
            Debug.Log("Msg0 This is not the main thread!!!! " + key);
        }

        Color c = new Color(0.972549f, 0.7254902f, 0.44313726f);

        MsgGameObject msgGo = new MsgGameObject();
        msgGo.key = key;
        messages.Add(msgGo);

        GameObject dsgo = Instantiate(aTextBW);
        msgGo.go0 = dsgo;
        dsgo.transform.localScale *= 3.5f;
        dsgo.transform.localPosition = new Vector3(0, y1, 6.9f);
        dsgo.GetComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;
        dsgo.GetComponent<TextMesh>().text = text1;
        dsgo.GetComponent<Renderer>().sortingOrder = 16;
        // Only go0 gets a dynamic body, which FixedUpdate_i pushes upward; go1 follows as its
        // child.
        dsgo.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;

        dsgo = Instantiate(aTextBW);
        msgGo.go1 = dsgo;
        msgGo.go1.transform.parent = msgGo.go0.transform;
        dsgo.transform.localScale *= 2f;
        dsgo.transform.localPosition = new Vector3(0, y2, 6.9f);
        dsgo.GetComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;
        dsgo.GetComponent<TextMesh>().text = text2;
        dsgo.GetComponent<Renderer>().sortingOrder = 16;
    }

    protected abstract void MsgDone(string key);

    // The back text and the LEVEL, SCORE and HIGHSCORE texts of either grid.
    protected void StartHud()
    {
        float controlMargin = 0.1f;// may include notch width
        if (deviceIsTall)
        {
            controlMargin = 0.2f;
        }

        float controlZ = -6;

        backText = Instantiate(aTextBW);
        backText.transform.localScale *= 1.5f;
        backText.transform.localPosition =
            new Vector3(controlMargin + (-WW * whPct), WH - (deviceIsIphoneX ? 0.1f : 0), controlZ);
        backText.GetComponent<TextMesh>().anchor = TextAnchor.UpperLeft;

        if (gs.mode == GameState.ATTACK)
        {
            backText.GetComponent<TextMesh>().text = deviceIsIphoneX ? "     < MENU" : "< ATTACK";
        }
        else if (gs.mode == GameState.DEFEND)
        {
            backText.GetComponent<TextMesh>().text = deviceIsIphoneX ? "     < MENU" : "< DEFEND";
        }
        else
        {
            backText.GetComponent<TextMesh>().text = deviceIsIphoneX ? "     < MENU" : "< MENU";
        }

        float labelFont = 1.5f;
        float dataFont = 3.5f;
        float stack = 0.8f;
        // Rows stack upward from the bottom edge one unit apart: with WH 11.85 the highscore sits
        // at -11.05, the score at -10.05 and the level at -9.05, each label 0.925 above its number
        // less 0.2 times the number's z scale.
        float hof = -WH + stack;
        if (deviceIsIphoneX)
            hof += 1;
        highscoreText = Instantiate(aTextBW);
        highscoreText.transform.localScale *= dataFont;
        highscoreText.transform.localPosition =
            new Vector3(-controlMargin + ((WW) * whPct), hof, controlZ);
        highscoreText.GetComponent<TextMesh>().anchor = TextAnchor.LowerRight;
        highscoreText.GetComponent<TextMesh>().text = "" + Options.options().highscore;

        highscoreLabelText = Instantiate(aTextBW);
        highscoreLabelText.transform.localScale *= labelFont;
        highscoreLabelText.transform.localPosition =
            new Vector3(-controlMargin + ((WW) * whPct), hof - 0.2f * highscoreText.transform.localScale.z + 0.925f, controlZ);
        highscoreLabelText.GetComponent<TextMesh>().anchor = TextAnchor.LowerRight;
        highscoreLabelText.GetComponent<TextMesh>().text = "HIGHSCORE";
        hof++;

        scoreText = Instantiate(aTextBW);
        scoreText.transform.localScale *= dataFont;
        scoreText.transform.localPosition =
            new Vector3(-controlMargin + ((WW) * whPct), hof, controlZ);
        scoreText.GetComponent<TextMesh>().anchor = TextAnchor.LowerRight;
        scoreText.GetComponent<TextMesh>().text = "" + gs.score;

        scoreLabelText = Instantiate(aTextBW);
        scoreLabelText.transform.localScale *= labelFont;
        scoreLabelText.transform.localPosition =
            new Vector3(-controlMargin + ((WW) * whPct), hof - 0.2f * highscoreText.transform.localScale.z + 0.925f, controlZ);
        scoreLabelText.GetComponent<TextMesh>().anchor = TextAnchor.LowerRight;
        scoreLabelText.GetComponent<TextMesh>().text = "SCORE";

        hof++;

        levelText = Instantiate(aTextBW);
        levelText.transform.localScale *= dataFont;
        levelText.transform.localPosition =
            new Vector3(-controlMargin + ((WW) * whPct), hof, controlZ);
        levelText.GetComponent<TextMesh>().anchor = TextAnchor.LowerRight;
        // LEVEL first shows the best level reached, and NextLevel replaces it with the current
        // level.
        levelText.GetComponent<TextMesh>().text = "" + Options.options().bestLevel;

        levelLabelText = Instantiate(aTextBW);
        levelLabelText.transform.localScale *= labelFont;
        levelLabelText.transform.localPosition =
            new Vector3(-controlMargin + ((WW) * whPct), hof - 0.2f * highscoreText.transform.localScale.z + 0.925f, controlZ);
        levelLabelText.GetComponent<TextMesh>().anchor = TextAnchor.LowerRight;
        levelLabelText.GetComponent<TextMesh>().text = "LEVEL";
    }

    protected void ShowScore()
    {
        scoreText.GetComponent<TextMesh>().text = "" + gs.score;
        // A new highscore is only marked for saving here; SaveIfNeeded writes it later.
        if (gs.score > Options.options().highscore)
        {
            Options.options().highscore = gs.score;
            highscoreText.GetComponent<TextMesh>().text = "" + Options.options().highscore;
            Options.options().needsSave = true;
        }
    }

    protected void NextLevel()
    {
        gs.level++;
        if (gs.level > Options.options().bestLevel)
        {
            Options.options().bestLevel = gs.level;
            Options.options().needsSave = true;
        }
        // Unlike ShowScore, this saves at once on every level change.
        Options.options().SaveIfNeeded();
        levelText.GetComponent<TextMesh>().text = "" + gs.level;
    }

    protected void OnGameOverMsgDone(string key)
    {
        // Acts only when the GameOver message leaves the screen after a death: it starts a
        // non-immediate game over with the fade reset, so DimBasedOnGameOver can run its
        // countdown, and keeps PLAY hidden until then.
        if (key.Equals ("GameOver")
            && dead) {
            Debug.Log ("go1");
            dead = false;
            gameover = true;
            gameoverImmediate = false;
            gameoverInMenu = menuOn;
            gameOverPhaseOneGrayOutAlpha = 0f;
            MenuOn ();
            playSquare.SetActive (false);
            playText.SetActive (false);
        }
    }

    protected abstract void OnTeach();

    /// <summary>
    /// One floating message: go0 carries the physics body and the title text, go1 is the subtitle
    /// child, and key is what MsgDone receives.
    /// </summary>
    protected class MsgGameObject {
        public string key;
        public GameObject go0, go1;
    }

    private void Awake() {
        // targetFrameRate takes effect only with vSync off; Options receives gs before
        // Options.options() is called here.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        Options.gs = gs;
        Options.options();
        new Ads();
        isLoadedGame = Load();
        Debug.Log("Awake isLoadedGame " + isLoadedGame);
    }

    private void OnDisable() {
    }

    private void OnApplicationQuit() {
        Debug.Log("OnApplicationQuit " + menuOn);
        Options.options().SaveIfNeeded();
        // Options are saved on every quit, but the game itself only when it is mid-play with the
        // menu closed.
        if (!menuOn)
            Save();
    }

    private void OnApplicationPause(bool pauseStatus) {
        Debug.Log("OnApplicationPause pauseStatus " + pauseStatus);
        // Saves only on pausing, not on resuming, and only mid-play with the menu closed.
        if (!menuOn && pauseStatus) {
            Options.options().SaveIfNeeded();
            Save();
        }
    }

    private void OnApplicationFocus(bool hasFocus) {
        Ads.ads.OnApplicationFocus(hasFocus);
    }

    public abstract bool Load();
    public abstract void Save();
    public abstract void Delete();
}
