/*
 * The scene that Unity would load, built by hand: the main camera, the BootStrap object, and the
 * assets (prefabs) that BootStrap's and the grids' public fields name, blank where art would be.
 */
using UnityEngine;

public static class Scene
{
    /// <summary>
    /// The camera, the asset templates and both grids are made before BootStrap, which only
    /// receives the two finished grids.
    /// </summary>
    public static BootStrap Build()
    {
        // BlitzGrid's aiming reads Camera.main to turn the pointer into a world position.
        new GameObject("Main Camera").AddComponent<Camera>();

        // The flag stays set from here until it is cleared below, so it brackets the templates
        // that the grids copy with Instantiate. BootStrap is made after it is cleared.
        Engine.buildingAssets = true;
        // This one blank text object, with a kinematic body, is handed to both grids as both aText
        // and aTextBW.
        GameObject textBW = Text("TextBW", "");
        textBW.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        GameObject square = Sprite("Square");
        square.AddComponent<Square>();
        GameObject menu = new GameObject("Menu");

        TitleScript title = new GameObject("TitleAxis").AddComponent<TitleScript>();
        title.transform.localPosition = new Vector3(0, 4.5f, 0);
        title.wantY = 4.5f;
        title.aGlass = Sprite("Glass");
        // Title is parented first and Subtitle second. The GetChild(0) and GetChild(1) lines below
        // rely on that order.
        Text("Title", "BLITZ").transform.parent = title.transform;
        Text("Subtitle", "").transform.parent = title.transform;
        title.transform.GetChild(0).localPosition = Vector3.zero;
        title.transform.GetChild(1).localPosition = new Vector3(0, -1, 0);

        // The two grids share these eight sprites. BlitzGrid picks one by index c - ORB_BALL1 + 1,
        // so its shooter and plain balls use index 1.
        var orbSprites = new GameObject[8];
        for (int i = 0; i < orbSprites.Length; i++)
            orbSprites[i] = Sprite("OrbSprite" + i);
        GameObject clearGlobe = Sprite("ClearGlobe");
        GameObject arrow = Sprite("Arrow");

        ClassicGrid classic = new GameObject("ClassicGrid").AddComponent<ClassicGrid>();
        Menu(classic, title, menu, square, textBW);
        classic.anOrbSprite = orbSprites;
        classic.aCenterOrbSprite = Sprite("CenterOrbSprite");
        // Classic's orb template is a bare Orb. The blitz Ball below also gets a kinematic body
        // and a circle collider, because BlitzGrid.Launch turns the body dynamic and sets its
        // velocity.
        classic.anOrb = new GameObject("Orb").AddComponent<Orb>();
        classic.aClearGlobe = clearGlobe;
        classic.aNumber = new GameObject("Number").AddComponent<Number>();
        classic.anArrowSprite = arrow;
        classic.aSideSprite = Sprite("Side").AddComponent<SideSprite>();

        BlitzGrid blitz = new GameObject("BlitzGrid").AddComponent<BlitzGrid>();
        Menu(blitz, title, menu, square, textBW);
        Orb ball = new GameObject("Ball").AddComponent<Orb>();
        ball.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        ball.gameObject.AddComponent<CircleCollider2D>();
        blitz.anOrb = ball;
        blitz.anOrbSprite = orbSprites;
        blitz.aClearGlobe = clearGlobe;
        blitz.anArrowSprite = arrow;
        // The block's box collider is what balls bounce off. BlitzGrid.AllocBlock turns it into a
        // trigger for item cells.
        blitz.aBlock = new GameObject("Block").AddComponent<Block>();
        blitz.aBlock.gameObject.AddComponent<BoxCollider2D>();
        blitz.aBlock.blockSprite = Sprite("BlockSprite");
        // The sprite and the number are children of the block, so each copy of the block carries
        // its own.
        blitz.aBlock.blockSprite.transform.parent = blitz.aBlock.transform;
        blitz.aBlock.number = Text("BlockNumber", "");
        // A centred anchor puts the block's number in the middle of its square.
        blitz.aBlock.number.GetComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;
        blitz.aBlock.number.transform.parent = blitz.aBlock.transform;
        // Star and Freeze each carry their sprite as a child, which BlitzGrid hides or animates
        // along with them.
        blitz.aStar = new GameObject("Star").AddComponent<Star>();
        blitz.aStar.starSprite = Sprite("StarSprite");
        blitz.aStar.starSprite.transform.parent = blitz.aStar.transform;
        blitz.aFreeze = new GameObject("Freeze").AddComponent<Freeze>();
        blitz.aFreeze.freezeSprite = Sprite("FreezeSprite");
        blitz.aFreeze.freezeSprite.transform.parent = blitz.aFreeze.transform;
        Engine.buildingAssets = false;

        // BootStrap is made after the flag is cleared, so it is a live object and not a template.
        BootStrap boot = new GameObject("BootStrap").AddComponent<BootStrap>();
        boot.aClassicGrid = classic;
        boot.aBlitzGrid = blitz;
        return boot;
    }

    /// <summary>
    /// The same text object fills both aText and aTextBW.
    /// </summary>
    static void Menu(MainGrid grid, TitleScript title, GameObject menu, GameObject square, GameObject text)
    {
        grid.aTitleAxis = title;
        grid.aMenuGameObject = menu;
        grid.aSquare = square;
        grid.aText = text;
        grid.aTextBW = text;
    }

    static GameObject Sprite(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    static GameObject Text(string name, string text)
    {
        var go = new GameObject(name);
        // Every text object starts at a tenth of unit scale.
        go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        go.AddComponent<TextMesh>().text = text;
        go.AddComponent<MeshRenderer>();
        return go;
    }
}
