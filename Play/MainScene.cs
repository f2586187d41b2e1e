// The host's part of the scene: the engine would load the game's one scene from a file; here it is
// built in code, with blank sprites, holding every object, component and setting that the scripts
// in src/ look up by field or by name.
using System.IO;

using LitJson;
using UnityEngine;

public static class MainScene
{
    /// <summary>
    /// The game server that the scene's GameManager is pointed at; null keeps the game's own.
    /// </summary>
    public static string ServerAddress;

    private static readonly AnimationCurve Curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    private static readonly Color Pressed = new Color(0.8f, 0.8f, 0.8f, 1);

    public static void Build()
    {
        string wordsJson;
        using (StreamReader reader = new StreamReader(typeof(DatabaseManager).Assembly.GetManifestResourceStream("words.json")))
        {
            wordsJson = reader.ReadToEnd();
        }

        GameObject cam = Obj("Main Camera", null, 0, 0, -10);
        cam.AddComponent<Camera>();
        for (int i = 0; i < 6; i++)
        {
            cam.AddComponent<AudioSource>();
        }
        GameManager gm = cam.AddComponent<GameManager>();
        DatabaseManager dm = cam.AddComponent<DatabaseManager>();
        DragAndDropManager ddm = cam.AddComponent<DragAndDropManager>();
        ScrollScript ss = cam.AddComponent<ScrollScript>();
        PopupManager pm = cam.AddComponent<PopupManager>();
        cam.AddComponent<AlarmReceiver>();

        if (ServerAddress != null)
        {
            gm.domainPrefix = ServerAddress;
        }
        gm.maxWordRowCap = 5;
        gm.distanceBetweenRows = 1;
        gm.contestTimerArray = new float[] { 10, 15, 20, 25, 30 };
        gm.easing = gm.easingOut = gm.wordsEnterEasing = gm.starEasing = Curve;
        gm.timeBarStartColor = new Color(0.3f, 0.8f, 0.3f, 1);
        gm.timeBarEndColor = new Color(0.9f, 0.2f, 0.2f, 1);
        gm.finishNextSprites = new[] { new Sprite("Finish"), new Sprite("Next") };
        dm.wordsData = new TextAsset(wordsJson);
        ddm.backToInitEasing = ddm.connectEasing = Curve;
        ddm.leftSprites = Sprites("Left");
        ddm.rightSprites = Sprites("Right");

        // The category screen's header and footer.
        GameObject header = Obj("Header", null, 0, 0, 0);
        gm.lbh = Button<LogoButtonHandler>("Logo", header, 0, 4.3f, 1.2f);
        gm.lbh.pressColor_Bg = Pressed;
        gm.akinLogo = gm.lbh.GetComponent<SpriteRenderer>();
        gm.soundBH = Button<SoundButtonHandler>("Sound", header, -1.4f, 4.3f, 0.6f);
        gm.soundBH._sprites = new[] { new Sprite("SoundOff"), new Sprite("SoundOn") };
        gm.ebh = Button<ExitButtonHandler>("Exit", header, 1.4f, 4.3f, 0.6f);
        GameObject footer = Obj("Footer", null, 0, -0.02f, 0);
        gm.levelBar = Image("LevelBar", footer, -2.8f, -4.6f, 0);
        gm.levelText = Text("LevelText", footer, 0, -4.3f, "");
        gm.levelText.gameObject.SetActive(false);
        gm.headerElements = new[] { header };
        gm.footerElements = new[] { footer };

        // The round's header and footer, out of sight until a category is chosen.
        GameObject headerContest = Obj("HeaderContest", null, 0, 3, 0);
        gm.categoryHeaderMesh = Text("CategoryHeader", headerContest, 0, 4.5f, "");
        gm.categoryPercentMesh = Text("CategoryPercent", headerContest, 0, 4.05f, "");
        gm.bbh = Button<BackButtonHandler>("Back", headerContest, -2.3f, 4.3f, 0.8f);
        gm.bbh.pressColor = Pressed;
        gm.timeBarBottom = Image("TimeBarBottom", headerContest, -2.88f, 3.6f, 0);
        gm.timeBarMiddle = Image("TimeBarMiddle", headerContest, -2.88f, 3.6f, -0.1f);
        gm.timeBarTop = Image("TimeBarTop", headerContest, -2.88f, 3.6f, -0.2f);
        GameObject footerContest = Obj("FooterContest", null, 0, -3.02f, 0);
        gm.fbh = Button<FinishButtonHandler>("Finish", footerContest, 0, -4.4f, 2);
        gm.fbh.pressColor = Pressed;
        gm.headerElementsContest = new[] { headerContest };
        gm.footerElementsContest = new[] { footerContest };

        // The dictionary bar, stretched in GameManager.Start from its left end to its right bar.
        gm.dictMiddleBar = Image("DictMiddleBar", footerContest, -2, -3.2f, 0);
        gm.dictRightBar = Image("DictRightBar", footerContest, 2, -3.2f, 0);
        gm.dictRect = Image("DictRect", footerContest, -2, -3.2f, -1);
        BoxCollider2D dictCollider = Collider(gm.dictRect, 0.1f, 1);
        dictCollider.offset = new Vector2(0.05f, 0);
        dictCollider.enabled = false;
        gm.dictWordsParent = Obj("DictWords", footerContest, 0, -3.2f, -1.5f);
        Text("EN", gm.dictWordsParent, 0, 0.2f, "");
        Text("TR", gm.dictWordsParent, 0, -0.2f, "");
        gm.dictLeftBarIcon = Image("DictLeftBarIcon", footerContest, -2.1f, -3.2f, -0.5f);
        gm.dictMiddleBarIcon = Image("DictMiddleBarIcon", footerContest, -2, -3.2f, -0.5f);
        gm.dictRightBarIcon = Image("DictRightBarIcon", footerContest, 2, -3.2f, -0.5f);
        gm.dictRectIcon = Image("DictRectIcon", footerContest, 0, -3.2f, -0.5f);

        // One box per category, with a scroll collider over all of them, wider than the boxes.
        DatabaseManager.WordData data = JsonMapper.ToObject<DatabaseManager.WordData>(wordsJson);
        int count = data.categories.Count;
        GameObject boxes = Obj("Boxes", null, 0, 3, 0);
        Collider(boxes, 5.6f, 1.5f * (count - 1) + 1.2f).offset = new Vector2(0, -0.75f * (count - 1));
        for (int i = 0; i < count; i++)
        {
            GameObject box = Image("Box" + (i + 1), boxes, 0, -1.5f * i, -0.1f);
            Collider(box, 4, 1.2f);
            box.AddComponent<CategoryAnimationPrefs>().animDirection = (AnimDirection)(i % 3);
            StartButtonHandler sbh = box.AddComponent<StartButtonHandler>();
            sbh.pressColor_Text = sbh.pressColor_Bg = Pressed;
            Text("Header", box, 0, 0.25f, data.categories[i].name);
            Text("Text", box, 0, -0.15f, "");
            Image("Progress", Obj("ProgressParent", box, -1.8f, -0.45f, -0.05f), 0, 0, 0);
            Image("Star", box, 1.7f, 0.3f, -0.05f).SetActive(false);
        }
        gm.boxParent = boxes;
        ss.scrollParent = boxes;
        ss.maxY = 3;
        ss.minY = -4.5f;
        ss.easingSlowDown = Curve;

        // The words prefab: an asset, outside the scene, copied once for each row of a round.
        GameObject prefab = Obj("WordsPrefab", null, 0, 0, -1);
        Word(prefab, "Word Left", DragDrop.DROP, -0.9f, ddm.leftSprites[0]);
        Word(prefab, "Word Right", DragDrop.DRAG, 0.9f, ddm.rightSprites[0]);
        gm.wordsPrefab = Engine.Asset(prefab);
        gm.wordsParent = Obj("Words", null, 0, 0.8f, -1);

        // The popup, in front of everything else.
        GameObject popupParent = Obj("PopupParent", null, 0, 0, -5);
        GameObject popup = Image("Popup", popupParent, 0, 0, 0);
        popup.transform.localScale = Vector3.zero;
        Text("Header", popup, 0, 1.5f, "");
        Text("Content", popup, 0, 0.5f, "");
        GameObject endButtons = Obj("GameEndButtons", popup, 0, -1, -0.1f);
        string[] labels = { "Restart", "Quit", "Close" };
        for (int i = 0; i < labels.Length; i++)
        {
            GameObject button = Image(labels[i], endButtons, -1.6f + 1.6f * i, 0, 0);
            Collider(button, 1.4f, 0.7f);
            button.AddComponent<PopupButtonHandler>().buttonIndex = i;
            Text("Label", button, 0, 0, labels[i]);
        }
        endButtons.SetActive(false);
        pm.popupParent = popupParent;
        pm.gameEndButtons = endButtons;
        pm.popupInOutEasing = Curve;

        gm.tutorials = new Animator[5];
        for (int i = 0; i < gm.tutorials.Length; i++)
        {
            GameObject tutorial = Image("Tutorial" + (i + 1), null, 0, 0, -3);
            gm.tutorials[i] = tutorial.AddComponent<Animator>();
            tutorial.SetActive(false);
        }
    }

    private static GameObject Obj(string name, GameObject parent, float x, float y, float z)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
        }
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    private static GameObject Image(string name, GameObject parent, float x, float y, float z)
    {
        GameObject go = Obj(name, parent, x, y, z);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
        return go;
    }

    private static BoxCollider2D Collider(GameObject go, float width, float height)
    {
        BoxCollider2D collider = go.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(width, height);
        return collider;
    }

    private static T Button<T>(string name, GameObject parent, float x, float y, float width) where T : MonoBehaviour, new()
    {
        GameObject go = Image(name, parent, x, y, -2);
        Collider(go, width, 0.8f);
        return go.AddComponent<T>();
    }

    private static TextMesh Text(string name, GameObject parent, float x, float y, string text)
    {
        GameObject go = Obj(name, parent, x, y, -0.01f);
        TextMesh tm = go.AddComponent<TextMesh>();
        tm.text = text;
        go.AddComponent<MeshRenderer>();
        go.AddComponent<SortingLayerScript>();
        return tm;
    }

    private static void Word(GameObject prefab, string name, DragDrop dragDrop, float circleX, Sprite idle)
    {
        GameObject word = Image(name, prefab, 0, 0, 0);
        word.GetComponent<SpriteRenderer>().sprite = idle;
        Collider(word, 2, 0.8f);
        word.AddComponent<DragAndDropPrefs>().dragDrop = dragDrop;
        Text("Text", word, 0, 0, "");
        Text("Number", Image("Circle", word, circleX, 0, -0.01f), 0, 0, "");
    }

    /// <summary>
    /// A word's pictures: idle, connected, correct and wrong.
    /// </summary>
    private static Sprite[] Sprites(string side)
    {
        return new[] { new Sprite(side + "Idle"), new Sprite(side + "Connected"), new Sprite(side + "Correct"), new Sprite(side + "Wrong") };
    }
}
