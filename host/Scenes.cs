// Unity's part: the Title and Game scenes built in code, as Unity would load them (objects,
// components, inspector values, prefabs, materials, tween and button wiring). Art is only names.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Title and Game scenes in code, registering a builder for each by name with Engine.
/// Each builder calls Begin, which makes an inactive Scene container and an inactive Prefabs
/// holder. It then creates objects under them, sets component fields and wires button and tween
/// callbacks with NGUI's EventDelegate or uGUI listeners. End lifts everything to the root and
/// destroys the container. DataManager and SoundManager are made only if no DataManager exists yet,
/// so they persist across loads. The helpers at the end all go through Make, which puts parentless
/// objects under the current container.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The UI root is moved this far from the origin so the maze, built around the origin, and the
    /// UI don't overlap.
    /// </summary>
    static readonly Vector3 UI_POSITION = new Vector3(-10000, -10000, 0);  // UI から離れた所に迷路
    /// <summary>
    /// Inactive holder for templates. Objects made through Prefab stay inactive because this parent
    /// stays inactive after End.
    /// </summary>
    static GameObject objPrefabs;

    public static void Register()
    {
        Engine.AddScene("Title", BuildTitle);
        Engine.AddScene("Game", BuildGame);
    }

    // DataManager と SoundManager は一度だけ作ってシーンをまたいで残す
    public static void MakeManagers()
    {
        // A DataManager from an earlier load means both managers already exist.
        if (UnityEngine.Object.FindObjectOfType(typeof(DataManager)) != null) return;
        GameObject dm = Make("DataManager", null);
        // WebRequest and DailyMazeDataManager are put on the same object as DataManager, whose
        // Awake looks them up with GetComponent.
        dm.AddComponent<WebRequest>();
        dm.AddComponent<DailyMazeDataManager>();
        dm.AddComponent<DataManager>();
        GameObject sm = Make("SoundManager", null);
        sm.AddComponent<AudioSource>();
        string[] names = { "Decide", "Cancel", "SE2", "Goal", "SE4", "DoorOpen", "GetItem" };
        // Seven named clips come first. The slots after them are named by casting their index to
        // SoundManager.SEName, so the array has seven more slots than the enum has values.
        AudioClip[] clips = new AudioClip[7 + Enum.GetValues(typeof(SoundManager.SEName)).Length];
        for (int i = 0; i < clips.Length; i++)
            clips[i] = new AudioClip { name = i < names.Length ? names[i] : ((SoundManager.SEName)i).ToString() };
        sm.AddComponent<SoundManager>().clipSE = clips;
    }

    static void BuildTitle()
    {
        // Sets the screen size before the managers are built, so DataManager.Awake computes
        // fScaleForGUI as 640 / 320 = 2.
        Screen.width = 640;
        Screen.height = 1136;
        Begin();
        // Called after Begin, so on the first load the managers are created under the inactive
        // Scene container and activated by End with the rest.
        MakeManagers();
        Transform ui = UIRoot();

        GameObject title = Make("PanelTitle", ui);
        Label("LabelTitle", title.transform, "MAZE");
        GameObject level = Make("PanelLevel", ui);
        GameObject scroll = Make("ScrollView", level.transform);
        scroll.AddComponent<UIScrollView>();
        // Clip region of 600 by 800, centred on the panel.
        scroll.AddComponent<UIPanel>().finalClipRegion = new Vector4(0, 0, 600, 800);
        Label("LabelStars", level.transform, "Stars");
        UILabel total = Label("LabelTotalStars", level.transform, "0");

        // Template for each level button. It has a child Button with a label and three Star
        // sprites, which is the layout Host.Print counts to show stars and lock state.
        GameObject button = Prefab("ButtonLevel");
        button.AddComponent<ButtonLevel>();
        GameObject b = Make("Button", button.transform);
        b.AddComponent<UISprite>().spriteName = "Level";
        b.AddComponent<UIButton>();
        // Lets a drag that starts on a level button scroll the level list.
        b.AddComponent<UIDragScrollView>();
        Label("Label", b.transform, string.Empty);
        for (int i = 1; i <= 3; i++) Make("Star" + i, button.transform).AddComponent<UISprite>().spriteName = "Star";
        GameObject dummy = Prefab("SpriteDummy");
        dummy.AddComponent<UISprite>();

        LevelSelectController lsc = Make("LevelSelectController", null).AddComponent<LevelSelectController>();
        lsc.objNGUIScrollView = scroll;
        lsc.prefabNGUIButtonLevel = button;
        lsc.prefabNGUISpriteDummy = dummy;
        lsc.objNGUIPanelLevel = level;
        lsc.objNGUIPanelTitle = title;
        lsc.objNGUILabelTotalStars = total.gameObject;
        // NGUI buttons get their click handlers through Button's callback list.
        Button("ButtonStart", title.transform, lsc.PushStartButton);
        Button("ButtonHome", level.transform, lsc.PushHomeButton);

        // デイリー迷路の選択(uGUI)
        DailyMazeSelect daily = Make("DailyMazeSelect", ui).AddComponent<DailyMazeSelect>();
        // The daily selection is uGUI, while its entry button on the title panel is NGUI.
        Button("ButtonDaily", title.transform, daily.Show);
        daily.textNextRelease = Text("TextNextRelease", daily.transform, string.Empty);
        daily.textTotalStars = Text("TextTotalStars", daily.transform, string.Empty);
        daily.objLoading = Text("Loading", daily.transform, "Loading...").gameObject;
        daily.objError = Text("Error", daily.transform, "Could not load the daily mazes").gameObject;
        daily.scrollContentForYears = Make("Years", daily.transform);
        daily.scrollContentForLevels = Make("Levels", daily.transform);
        daily.prefabYearButton = Prefab("ButtonYear");
        // Year buttons are uGUI Buttons with a child Text, which Host.Click matches by shown text.
        daily.prefabYearButton.AddComponent<Button>();
        Text("Year", daily.prefabYearButton.transform, string.Empty);
        Make("ImageBar", daily.prefabYearButton.transform).AddComponent<RawImage>();
        daily.prefabDailyLevelButton = Prefab("ButtonDailyLevel");
        daily.prefabDailyLevelButton.AddComponent<ButtonDailyLevel>();
        daily.prefabDailyLevelButton.AddComponent<Button>();
        Text("Day", daily.prefabDailyLevelButton.transform, string.Empty);
        Button home = Make("ButtonDailyHome", daily.transform).AddComponent<Button>();
        // uGUI buttons use onClick listeners, unlike the EventDelegate wiring used for NGUI
        // buttons.
        home.onClick.AddListener(daily.OnClickHomeButton);
        Text("Label", home.transform, "Home");
        End();
    }

    static void BuildGame()
    {
        // Screen size isn't set here, so the Game scene keeps what the Title scene set.
        Begin();
        Transform ui = UIRoot();
        // The GameController is created first so every later part can be assigned to its fields.
        GameController gc = Make("GameController", null).AddComponent<GameController>();
        Make("EasyTouch", null).AddComponent<EasyTouch>();

        // 迷路
        gc.objMazeBase = Make("MazeBase", null);
        gc.objFloor = Make("Floor", null);
        gc.objFloor.AddComponent<Renderer>();
        // Each call makes an array of materials named with a running index, such as Wall0, Wall1
        // and Wall2.
        gc.matWall = Materials("Wall", 3);
        gc.matFloor = Materials("Floor", 3);
        gc.matXMark = Materials("XMark", 7);
        gc.matDoorMark = Materials("DoorMark", 4);
        gc.matKeyColor = Materials("KeyColor", 4);
        gc.matMarkerColor = Materials("MarkerColor", 7);
        gc.matWarpItemFlag = Materials("WarpItemFlag", 3);

        gc.prefabWall = Prefab("Wall");
        gc.prefabWall.AddComponent<BoxCollider>();
        gc.prefabWall.AddComponent<Renderer>();
        gc.prefabGoal = Prefab("Goal");
        // The goal label sits 8 units above and 2 ahead of the goal.
        Make("GoalLabel", gc.prefabGoal.transform).AddComponent<GoalLabelRotation>().transform.localPosition = new Vector3(0, 8, 2);
        gc.prefabTreasures = new GameObject[3];
        // Treasure prefabs are Treasure1 to Treasure3, the same range DataManager.GetTreasureNo
        // returns.
        for (int i = 0; i < 3; i++) gc.prefabTreasures[i] = Item("Treasure" + (i + 1));
        gc.prefabBidirectionalWarp = new GameObject[8];
        // Indices 0 to 7 hold BidirectionalWarp2 to BidirectionalWarp9.
        for (int i = 0; i < 8; i++) gc.prefabBidirectionalWarp[i] = Prefab("BidirectionalWarp" + (i + 2));
        gc.prefabOneWayWarpIn = new GameObject[6];
        // The six one-way warp entrances are suffixed a to f. All of them share one exit prefab.
        for (int i = 0; i < 6; i++) gc.prefabOneWayWarpIn[i] = Prefab("OneWayWarpIn" + "abcdef"[i]);
        gc.prefabOneWayWarpOut = Prefab("OneWayWarpOut");
        gc.prefabKey = Quads(Item("Key"));
        gc.prefabDoor = Prefab("Door");
        // Registers a door clip named in-snap-open. While an Animation plays, Host.Busy holds
        // Settle.
        gc.prefabDoor.AddComponent<Animation>().clips["in-snap-open"] = 1f;
        gc.prefabDoor.AddComponent<DoorController>();
        Make("DoorMarkLeft", Make("door_left", gc.prefabDoor.transform).transform).AddComponent<Renderer>();
        Make("DoorMarkRight", Make("rood_right", gc.prefabDoor.transform).transform).AddComponent<Renderer>();
        gc.prefabMarker = Quads(Item("Marker"));
        gc.prefabMark = Prefab("Mark");
        Make("XMark", gc.prefabMark.transform).AddComponent<Renderer>();
        gc.prefabLookDown = Item("LookDown");
        gc.prefabTimeStop = Item("TimeStop");
        gc.prefabDash = Item("Dash");
        gc.prefabMap = Item("Map");
        gc.prefabWarp = Quads(Item("Warp"));
        // Flag prefabs in the order red, blue, green.
        gc.prefabSetWarp = new GameObject[] { Prefab("SetFlagRed"), Prefab("SetFlagBlue"), Prefab("SetFlagGreen") };

        Player player = Make("Player", null).AddComponent<Player>();
        // The player marker template is kept with the other inactive prefabs.
        player.prefabPlayerMarker = Prefab("PlayerMarker");
        gc.objPlayer = player.gameObject;

        // UI
        gc.root = ui.GetComponent<UIRoot>();
        gc.objNGUILabelLevel = Label("LabelLevel", ui, string.Empty).gameObject;
        gc.lblStar2Sec = Label("LabelStar2Sec", ui, string.Empty);
        gc.lblStar3Sec = Label("LabelStar3Sec", ui, string.Empty);
        gc.timerLable = Label("LabelTimer", ui, "0:00.0");
        gc.objStartLabel = Label("LabelStart", ui, "Tap to start").gameObject;
        gc.objTBox = Sprite("TBox", ui, "TBox").gameObject;
        gc.objNGUIHelpMapLabel = Label("HelpMap", ui, "Tap the map to see the whole maze").gameObject;
        gc.objNGUIHelpItemLabel = Label("HelpItem", ui, "Tap an item to use it").gameObject;
        gc.objNGUIHelpForward = Label("HelpForward", ui, "Tap to go forward").gameObject;
        gc.objNGUIHelpTurn = Label("HelpTurn", ui, "Swipe left or right to turn").gameObject;
        gc.objNGUIHelpBack = Label("HelpBack", ui, "Swipe down to go back").gameObject;
        gc.objNGUIPanelCtrlButtons = Make("PanelCtrlButtons", ui);
        // The forward button has no click handler. A UIEventTrigger maps press and release to the
        // player, which matches the OnPress true and false messages Host.Press sends.
        UIEventTrigger forward = Button("ButtonForward", gc.objNGUIPanelCtrlButtons.transform).gameObject.AddComponent<UIEventTrigger>();
        EventDelegate.Add(forward.onPress, player.PushCtrlBtnForwardPressed);
        EventDelegate.Add(forward.onRelease, player.PushCtrlBtnForwardReleased);
        Button("ButtonBack", gc.objNGUIPanelCtrlButtons.transform, player.PushCtrlBtnBack);
        Button("ButtonLeft", gc.objNGUIPanelCtrlButtons.transform, player.PushCtrlBtnTurnLeft);
        Button("ButtonRight", gc.objNGUIPanelCtrlButtons.transform, player.PushCtrlBtnTurnRight);
        Button("ButtonPause", ui, gc.PushPause);

        // アイテム欄
        GameObject scroll = Make("ItemScrollView", ui);
        gc.itemScrollView = scroll.AddComponent<UIScrollView>();
        scroll.AddComponent<UIPanel>().finalClipRegion = new Vector4(0, -480, 600, 100);
        gc.itemScrollViewContener = Make("ItemContainer", ui);
        gc.itemScrollViewContener.AddComponent<BoxCollider>();
        gc.itemScrollViewContener.AddComponent<UIWidget>().localSize = new Vector2(600, 100);
        gc.objGrid = Make("Grid", ui);
        // Fifteen item slots start inactive. This is the same count as DataManager.itemStrings
        // holds for saved items.
        gc.itemPanels = new GameObject[15];
        for (int i = 0; i < 15; i++)
        {
            gc.itemPanels[i] = Make("ItemPanel" + i, gc.objGrid.transform);
            gc.itemPanels[i].SetActive(false);
        }
        // Only the time stop and dash item buttons get a progress bar child.
        gc.prefabItemTimeStop = ProgressBar(ItemButton("ItemTimeStop", "TimeStop"));
        gc.prefabItemDash = ProgressBar(ItemButton("ItemDash", "Dash"));
        gc.prefabItemLookDown = ItemButton("ItemLookDown", "LookDown");
        gc.prefabItemMarker = ItemButton("ItemMarker", "Pen");
        gc.prefabItemWarp = ItemButton("ItemWarp", "Flag");
        gc.prefabItemWarpArrow = ItemButton("ItemWarpArrow", "FlagBack");
        gc.prefabItemKey = ItemButton("ItemKey", "Key");

        // ミニマップと全体地図
        gc.widgetMiniMap = Make("MiniMap", ui).AddComponent<UIWidget>();
        // Minimap pixels start with the "unknown" sprite, which Host prints as a blank.
        gc.mapPixelPrefab = Sprite("MapPixel", gc.widgetMiniMap.transform, "unknown");
        gc.mapPlayerPixel = Sprite("MapPlayerPixel", gc.widgetMiniMap.transform, "main");
        gc.mapButton = Button("ButtonMap", ui, gc.ClickMap);
        gc.mapButton.gameObject.AddComponent<UISprite>().spriteName = "Map";
        gc.mapPop = Make("MapPopup", ui).AddComponent<UIWidget>();
        // The popup map starts at zero scale, so Host.PrintGame doesn't draw it until the scale
        // tween grows it.
        gc.mapPop.transform.localScale = new Vector3(0, 0, 1);
        // The tween is created disabled and, when finished, calls EndMapAnimation.
        Tween<TweenScale>(gc.mapPop.gameObject, gc.EndMapAnimation).from = new Vector3(0, 0, 1);
        gc.mapPopupPixelPrefab = Sprite("PopupPixel", gc.mapPop.transform, "unknown");
        gc.mapPopupPlayerPixelPrefab = Sprite("PopupPlayerMark", gc.mapPop.transform, "main");

        // リザルト
        gc.goalPopup = Sprite("GoalPopup", ui, "Popup");
        Transform goal = gc.goalPopup.transform;
        gc.objLabelLevelClear = Label("LabelLevelClear", goal, "Level Clear!").gameObject;
        // The result popup's parts each have a disabled tween whose finish callback is a separate
        // GameController method: the title scales in, then the time and each star fade in.
        Tween<TweenScale>(gc.objLabelLevelClear, gc.EndAnimationStageClear).from = Vector3.zero;
        gc.objTimerLableForResult = Label("LabelResultTime", goal, string.Empty).gameObject;
        Tween<TweenAlpha>(gc.objTimerLableForResult, gc.EndAnimationDispTime).from = 0;
        EventDelegate.Callback[] ends = { gc.EndAnimationStar1, gc.EndAnimationStar2, gc.EndAnimationStar3 };
        GameObject[] stars = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            stars[i] = Sprite("Star" + (i + 1), goal, "Star").gameObject;
            Tween<TweenAlpha>(stars[i], ends[i]).from = 0;
        }
        gc.objResultStar1 = stars[0];
        gc.objResultStar2 = stars[1];
        gc.objResultStar3 = stars[2];
        gc.objPanelButtons = Make("PanelButtons", goal);
        Button("ButtonNext", gc.objPanelButtons.transform, gc.PushPopupNext);
        Button("ButtonRetry", gc.objPanelButtons.transform, gc.PushPopupRetry);
        Button("ButtonBack", gc.objPanelButtons.transform, gc.PushPopupBack);
        // The thanks button exists but starts hidden.
        Button("ButtonThanks", gc.objPanelButtons.transform, gc.PushPopupThanks).gameObject.SetActive(false);
        // Both popups start inactive. Their duplicate ButtonRetry and ButtonBack names are then
        // never both active for Host.Click.
        gc.goalPopup.gameObject.SetActive(false);

        // ポーズ
        gc.stopPopup = Sprite("StopPopup", ui, "Popup");
        Label("LabelPause", gc.stopPopup.transform, "Pause");
        Button("ButtonResume", gc.stopPopup.transform, gc.PushPopupRestart);
        Button("ButtonRetry", gc.stopPopup.transform, gc.PushPopupRetry);
        Button("ButtonBack", gc.stopPopup.transform, gc.PushPopupBack);
        gc.stopPopup.gameObject.SetActive(false);

        // ネイティブ広告の枠
        GameObject footer = Make("GameEndFooter", ui);
        gc.imobaNative = footer.AddComponent<ImobaNativeGameEnd>();
        gc.imobaNative.canvasGrpGameEndFooterPanel = footer.AddComponent<CanvasGroup>();
        gc.imobaNative.objImobaNativePanel = Make("ImobaNativePanel", footer.transform);
        gc.imobaNative.imgBanner = Make("Banner", gc.imobaNative.objImobaNativePanel.transform).AddComponent<RawImage>();
        gc.imobaNative.txtTitle = Make("Title", gc.imobaNative.objImobaNativePanel.transform).AddComponent<Text>();
        // The ad panel starts hidden.
        gc.imobaNative.objImobaNativePanel.SetActive(false);
        End();
    }

    // シーンは非アクティブで組み立て、最後に Awake/OnEnable を呼ぶ
    static GameObject objScene;
    static void Begin()
    {
        // Everything built until End goes under this inactive object. Per the comment above,
        // activation, with Awake and OnEnable, happens only when End lifts the children out.
        objScene = new GameObject("Scene");
        objScene.SetActive(false);
        // Made right after objScene is set, so Prefabs is itself a child of the container and is
        // lifted out by End like everything else.
        objPrefabs = Make("Prefabs", null);
        objPrefabs.SetActive(false);
    }

    static void End()
    {
        // Moves each child to the root while keeping its world position. This activates every
        // child that is active itself, and leaves Prefabs inactive.
        foreach (Transform t in objScene.transform) t.SetParent(null, true);
        UnityEngine.Object.Destroy(objScene);
    }

    static GameObject Make(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // A null parent means the current scene container, or the root when there is none. The
        // false keeps local values, so a new child sits at its parent's origin.
        go.transform.SetParent(parent ?? (objScene == null ? null : objScene.transform), false);
        return go;
    }

    static Transform UIRoot()
    {
        GameObject root = Make("UI Root", null);
        root.transform.localPosition = UI_POSITION;
        // The manual height matches the 1136 pixel screen height set for the Title scene.
        root.AddComponent<UIRoot>().manualHeight = 1136;
        return root.transform;
    }

    static GameObject Prefab(string name) { return Make(name, objPrefabs.transform); }

    /// <summary>
    /// Every item prefab spins through ItemRotation.
    /// </summary>
    static GameObject Item(string name)
    {
        GameObject go = Prefab(name);
        go.AddComponent<ItemRotation>();
        return go;
    }

    /// <summary>
    /// Adds two rendered quads as children and returns the same object, so it can wrap Item.
    /// </summary>
    static GameObject Quads(GameObject go)
    {
        Make("Quad1", go.transform).AddComponent<Renderer>();
        Make("Quad2", go.transform).AddComponent<Renderer>();
        return go;
    }

    static Material[] Materials(string name, int count)
    {
        Material[] mats = new Material[count];
        for (int i = 0; i < count; i++) mats[i] = new Material(name + i);
        return mats;
    }

    static UILabel Label(string name, Transform parent, string text)
    {
        UILabel label = Make(name, parent).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    static Text Text(string name, Transform parent, string text)
    {
        Text t = Make(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static UISprite Sprite(string name, Transform parent, string sprite)
    {
        UISprite s = Make(name, parent).AddComponent<UISprite>();
        s.spriteName = sprite;
        return s;
    }

    /// <summary>
    /// Any number of click callbacks may be given. With none, as for ButtonForward, the button has
    /// no click handler.
    /// </summary>
    static UIButton Button(string name, Transform parent, params EventDelegate.Callback[] callbacks)
    {
        UIButton button = Make(name, parent).AddComponent<UIButton>();
        foreach (EventDelegate.Callback cb in callbacks) EventDelegate.Add(button.onClick, cb);
        return button;
    }

    /// <summary>
    /// Item button templates are draggable so the item row can be scrolled from them.
    /// </summary>
    static GameObject ItemButton(string name, string sprite)
    {
        GameObject go = Prefab(name);
        go.AddComponent<UISprite>().spriteName = sprite;
        go.AddComponent<UIButton>();
        go.AddComponent<UIDragScrollView>();
        return go;
    }

    static GameObject ProgressBar(GameObject go)
    {
        Make("ProgressBar", go.transform).AddComponent<UIProgressBar>();
        return go;
    }

    static T Tween<T>(GameObject go, EventDelegate.Callback onFinished) where T : UITweener
    {
        T t = go.AddComponent<T>();
        // Every tween runs for 0.3 seconds and starts disabled, so it plays only when game code
        // enables it.
        t.duration = 0.3f;
        t.enabled = false;
        EventDelegate.Add(t.onFinished, onFinished);
        return t;
    }
}
