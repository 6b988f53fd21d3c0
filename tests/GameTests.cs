/*
 * Runs the game end to end through command scripts (tap, swipe, hold, item, pause, wait, suspend)
 * and checks the returned screen text and Engine.Log. Each test covers one feature: the level
 * list, the tutorial, movement against walls, minimap and map, keys, doors and warps, items,
 * markers and flags, pause, ads and sounds, the dialog, and resuming after a restart. Part cuts a
 * section of the screen between two markers, and Timer turns the timer label into seconds so times
 * can be compared.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

// 一つの仕事に一つのテスト(host/ のシーンとコマンドを通して)
public class GameTests : Play
{
    /// <summary>
    /// Level 6 route after the starting tap. It begins with the same moves as
    /// KeyOpensItsDoorAndWarpsTakeThePlayerAcross and ends where the look-down item is used.
    /// </summary>
    const string TO_KEY_DOOR_WARP_LOOKDOWN_6 = "tap*4;swipe left;tap*2;swipe left;tap*4;swipe right*2;tap*2;swipe right;tap*2;swipe right;tap*2;swipe right*2;tap*2;swipe left;tap*2;swipe left;tap*2;swipe right*2;tap*6;swipe left;tap*3;swipe right;tap*2;swipe left;tap";

    [Fact]
    public void TitleListsTheLevelsWithStarsAndLocks()
    {
        // With "310" as the saved result, level 1 has 3 stars, level 2 has 1 and level 3 has 0, so
        // the total is 4 and level 4 stays locked.
        Assert.Contains("[ButtonStart]", Boot("Result", "310"));
        string s = Do("start");
        Assert.Contains("level 1 ***\nlevel 2 *\nlevel 3 \nlevel 4  locked\n", s);
        Assert.Contains("LabelTotalStars: 4", s);
        // Choosing a locked level leaves the title screen showing.
        Assert.StartsWith("== Title", Do("level 4"));
        s = Do("home");
        Assert.Contains("[ButtonStart]", s);
        Assert.Contains("[ad] web view", s);
    }

    [Fact]
    public void TutorialIsPlayedToTheGoalAndOpensTheNextLevel()
    {
        Boot();
        string s = Do("start;level 1");
        Assert.Contains("LabelLevel: Lv1\nLabelStar2Sec: 0:20\nLabelStar3Sec: 0:10\nLabelTimer: 0:00.0\nLabelStart: Tap to start\n", s);
        Assert.Contains("you: cell (1,1) facing N", s);
        // The first tap only starts the level: it hides the start label and shows the first help
        // panel.
        s = Do("tap");
        Assert.DoesNotContain("LabelStart", s);
        Assert.Contains("HelpForward", s);
        s = Do("tap*2");
        Assert.Contains("HelpTurn", s);
        // Each help panel goes away once its move has been made.
        s = Do("swipe right;tap");
        Assert.Contains("you: cell (2,3) facing E", s);
        Assert.DoesNotContain("HelpTurn", s);
        Assert.Contains("HelpBack", Do("tap*5"));
        s = Do("swipe down");
        Assert.Contains("you: cell (6,3) facing E", s);
        Assert.DoesNotContain("HelpBack", s);
        s = Do("swipe left;tap*4");
        Assert.Contains("LabelLevelClear: Level Clear!\nLabelResultTime: 0:0", s);
        Assert.Contains("Star1\nStar2\nStar3\n[ButtonNext]\n[ButtonRetry]\n[ButtonBack]\n", s);
        Assert.Contains("log: score: 3 to TotalStars", s);
        s = Do("quit");
        // Clearing level 1 opens level 2 while level 3 stays locked.
        Assert.Contains("level 1 ***\nlevel 2 \nlevel 3  locked", s);
        Assert.Contains("LabelLevel: Lv2", Do("level 2"));
    }

    [Fact]
    public void MovesByTapLongTapAndSwipesAndBumpsIntoWalls()
    {
        Level(2);
        Do("tap");
        Assert.Contains("you: cell (2,1) facing E", Do("swipe up"));
        // Holding keeps stepping until a wall stops the player: from (2,1) to (4,1), with the
        // collision sound.
        string s = Do("hold 1.5");
        Assert.Contains("you: cell (4,1) facing E", s);
        Assert.Contains("log: sound: COL", s);
        // Swipe down steps back one cell and keeps the heading: (4,1) becomes (3,1) facing E.
        Assert.Contains("you: cell (3,1) facing E", Do("swipe down"));
        // 向きが 90 度の倍数より少し小さく読めても進み、壁に当たり、格子の向きに回る
        Transform player = GameObject.Find("Player").transform;
        System.Action skew = () => player.localEulerAngles = new Vector3(0, 89.99f, 0);
        skew();
        Assert.Contains("you: cell (4,1) facing E", Do("tap"));
        skew();
        Assert.Contains("you: cell (3,1) facing E", Do("tap;swipe down"));
        skew();
        Assert.Contains("you: cell (3,1) facing N", Do("swipe left"));
        // Turning leaves the yaw exactly on the grid angle even after the skew.
        Assert.Equal(0, player.localEulerAngles.y);
        s = Do("tap");
        Assert.Contains("you: cell (3,1) facing N", s);
        Assert.Contains("log: sound: COL", s);
    }

    [Fact]
    public void MinimapShowsWhatWasSeenAndTheMapOpensAndCloses()
    {
        string s = Level(1);
        Assert.Contains("|    #.#    |\n  |    #@#    |\n", s);
        // The full map replaces the minimap while open, and the next tap closes it.
        s = Do("tap;map");
        Assert.Contains("map:\n", s);
        Assert.Contains("@", s.Substring(s.IndexOf("map:")));
        Assert.DoesNotContain("minimap:", s);
        s = Do("tap");
        Assert.DoesNotContain("\nmap:", s);
        Assert.Contains("minimap:", s);
    }

    [Fact]
    public void KeyOpensItsDoorAndWarpsTakeThePlayerAcross()
    {
        Level(6);
        // Stepping onto the warp at (2,3) moves the player to (1,7).
        string s = Do("tap;tap*4;swipe left;tap*2;swipe left;tap*3");
        Assert.Contains("you: cell (2,3) facing W", s);
        s = Do("tap");
        Assert.Contains("you: cell (1,7) facing W", s);
        Assert.Contains("log: sound: WARP2", s);
        Assert.Contains("item: KeyItemi (KeyRed)", Do("swipe right*2;tap*2;swipe right;tap*2;swipe right;tap*2"));
        s = Do("swipe right*2;tap*2;swipe left;tap*2;swipe left;tap*2");
        Assert.Contains("you: cell (1,3) facing W", s);
        // Walking into the door while holding the key plays the door sound and uses up the key.
        s = Do("swipe right*2;tap*6;swipe left;tap");
        Assert.Contains("log: sound: DoorOpen", s);
        Assert.DoesNotContain("KeyItemi", s);
        Assert.Contains("you: cell (7,4) facing N", Do("tap"));
    }

    [Fact]
    public void OneWayWarpAndTreasure()
    {
        Level(7);
        // The warp sends the player to (6,1); the treasure box comes into view only further along.
        string s = Do("tap;tap*3;swipe left;tap*3");
        Assert.Contains("you: cell (6,1)", s);
        Assert.Contains("log: sound: WARP2", s);
        Assert.DoesNotContain("TBox", s);
        s = Do("tap*2;swipe left;tap*2;swipe left;tap*2");
        Assert.Contains("TBox", s);
    }

    [Fact]
    public void TreasureIsStillThereAfterTheProgramStartsAgain()
    {
        Level(7);
        Do("tap;suspend");
        Restart();
        Assert.Contains("TBox", Do("tap*3;swipe left;tap*3;tap*2;swipe left;tap*2;swipe left;tap*2"));
    }

    [Fact]
    public void ItemsDashTimeStopMapAndLookDown()
    {
        Level(3);
        string s = Do("tap;tap*3;swipe left;tap*2;swipe left;tap*3;swipe right;tap*4;swipe left;tap;swipe right*2;tap*5;swipe right;tap*2;swipe right;tap");
        Assert.Contains("item: DashItem (Dash)", s);
        Assert.Contains("log: sound: DASH", Do("tap"));

        Do("pause;quit;level 4");
        s = Do("tap;tap*3;swipe left;tap*2;swipe left;tap*3;swipe right;tap*2;swipe right;tap*3");
        Assert.Contains("item: TimeStopItem (TimeStop)", s);
        // The 20 characters taken from the timer label must read the same after two seconds while
        // time is stopped.
        string timer = s.Substring(s.IndexOf("LabelTimer"), 20);
        Assert.Contains(timer, Do("wait 2"));

        Do("pause;quit;level 5");
        s = Do("tap;tap*3;swipe left;tap*2;swipe left;tap*3;swipe right;tap*2;swipe right;tap*2;swipe left;tap*4;swipe left;tap*2;swipe left;tap*2;swipe left;tap*3");
        // Substring(9) skips the "minimap:\n" heading (9 characters), so the ':' must come from
        // the map body.
        Assert.Contains(":", Part(s, "minimap:\n", "ad:").Substring(9));

        Do("pause;quit;level 6");
        s = Do("tap;" + TO_KEY_DOOR_WARP_LOOKDOWN_6 + ";item LookDownItem");
        // The look-down view lasts until the next tap, and the item is used up.
        Assert.Contains("looking down", s);
        Assert.DoesNotContain("LookDownItem", s);
        Assert.DoesNotContain("looking down", Do("tap"));
    }

    [Fact]
    public void MarkerPenMarksTheMapAndFlagsWarpBack()
    {
        Level(2);
        string s = Do("tap;tap*3;swipe left;tap*2;swipe left;tap*3;swipe right;tap*4;swipe right;tap*2;swipe right;tap*2;swipe left;tap");
        Assert.Contains("item: MarkerItem0 (PenRed)", s);
        s = Do("item MarkerItem0");
        Assert.Contains("log: sound: MARKER", s);
        // The marked cell shows as 'r' on the minimap.
        Assert.Contains("|   ##r#...#|", Do("swipe down"));

        Do("pause;quit;level 9");
        s = Do("tap;tap*2;swipe left;tap*2;swipe left;tap*2");
        Assert.Contains("HelpItem", s);
        Assert.Contains("item: ItemWarpr (FlagGreen)", s);
        // Using a flag gives a back-flag item; using that returns the player to the flag at (1,3)
        // and uses it up.
        Assert.Contains("item: ItemWarpArrowR (FlagBackGreen)", Do("item ItemWarpr"));
        Assert.Contains("you: cell (3,3)", Do("swipe right*2;tap*2"));
        s = Do("item ItemWarpArrowR");
        Assert.Contains("you: cell (1,3) facing W", s);
        Assert.DoesNotContain("ItemWarpArrowR", s);
    }

    [Fact]
    public void PauseMenuResumesRetriesAndGoesBack()
    {
        Level(1);
        string s = Do("tap;tap;pause");
        Assert.Contains("LabelPause: Pause\n[ButtonResume]\n[ButtonRetry]\n[ButtonBack]\n", s);
        string timer = s.Substring(s.IndexOf("LabelTimer"), 20);
        // While paused the timer does not move, and taps do not move the player.
        Assert.Contains(timer, Do("wait 1;tap"));
        s = Do("resume;tap");
        Assert.DoesNotContain("LabelPause", s);
        Assert.Contains("you: cell (1,3)", s);
        // Retry puts the player back on the start cell, waiting for the first tap.
        s = Do("pause;retry");
        Assert.Contains("you: cell (1,1)", s);
        Assert.Contains("LabelStart: Tap to start", s);
        Assert.Contains("level 1 \nlevel 2 \n", Do("pause;quit"));
    }

    [Fact]
    public void BannersInterstitialAndSounds()
    {
        string s = Level(1);
        Assert.Contains("ad: button 640x100 at 0,0", s);
        // Pausing moves the banner from the top to the bottom of the screen.
        Assert.Contains("ad: button 640x100 at 0,1036", Do("tap;pause"));
        Do("retry;pause;retry");
        // Two retries come before the level is finished; the interstitial is then expected in the
        // log.
        Do("tap;" + TUTORIAL + ";wait 3");
        Assert.Contains("[ad] interstitial", Engine.Log);
        Assert.Contains("ad: button 640x128 at 0,1008", Host.Screen());
        Assert.Contains("sound: Decide", Engine.Log);
        Assert.Contains("sound: Goal", Engine.Log);
    }

    [Fact]
    public void DialogOpensAndClosesAndItemsTurn()
    {
        Level(3);
        GameObject dash = GameObject.Find("Dash");
        Vector3 label = GameObject.Find("GoalLabel").transform.position;
        float y = dash.transform.localEulerAngles.y;
        Do("wait 0.5");
        // Items turn and the goal label moves over time.
        Assert.NotEqual(y, dash.transform.localEulerAngles.y);
        Assert.NotEqual(label, GameObject.Find("GoalLabel").transform.position);

        GameObject go = new GameObject("Dialog");
        Animator animator = go.AddComponent<Animator>();
        DialogScript dialog = go.AddComponent<DialogScript>();
        // dialogAnimator is private, so it is set through reflection; the animator starts disabled
        // so the test can check that OpenDialog enables it.
        typeof(DialogScript).GetField("dialogAnimator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(dialog, animator);
        int events = 0;
        dialog.DialogOpenEvent.AddListener(() => events++);
        dialog.DialogCloseEvent.AddListener(() => events += 10);
        animator.enabled = false;
        dialog.OpenDialog();
        Assert.True(animator.enabled && animator.GetBool("flagOpen"));
        dialog.CloseDialog();
        Assert.False(animator.GetBool("flagOpen"));
        // Open adds 1 and close adds 10, so 11 means each event fired exactly once.
        Assert.Equal(11, events);
    }

    /// <summary>
    /// The result starts with from itself and ends just before the first to after it.
    /// </summary>
    static string Part(string screen, string from, string to)
    {
        int i = screen.IndexOf(from);
        return screen.Substring(i, screen.IndexOf(to, i) - i);
    }

    /// <summary>
    /// Example: "LabelTimer: 1:02.5" loses its 12-character prefix, leaving "1:02.5", which gives
    /// 60 + 2.5 = 62.5. float.Parse follows the current culture.
    /// </summary>
    static float Timer(string screen)
    {
        string[] t = Part(screen, "LabelTimer: ", "\n").Substring(12).Split(':');
        return int.Parse(t[0]) * 60 + float.Parse(t[1]);
    }

    [Fact]
    public void SuspendedGameGoesOnAfterTheProgramStartsAgain()
    {
        Level(8);
        Do("tap;tap*4;swipe left;tap*2;swipe right;tap*2;swipe right;tap*2;swipe left;tap*3;swipe left;tap*2;swipe left;tap");
        Do("swipe right*2;tap;swipe right;tap*2;swipe right;tap*3;swipe right;tap*2;swipe left;tap*5;item ItemWarpp");
        Do("swipe right*2;tap;swipe left;tap*3;swipe right;tap;swipe left;tap*2;swipe right;tap*2;item MarkerItem0");
        Do("swipe right*2;tap*5;swipe right*2;tap*3;item ItemWarpq;swipe right;tap");
        string before = Do("map;tap");
        string map = Part(Do("map"), "map:", "ad:");
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");  // 小数点が "," の端末
        // The game is suspended, and so saved, while the culture uses "," as the decimal point;
        // the restored state is checked below.
        string suspended = Do("tap;suspend");

        string s = Restart();
        // The culture is restored before Timer runs, since its float.Parse depends on the current
        // culture.
        CultureInfo.CurrentCulture = culture;
        Assert.Contains("LabelLevel: Lv8", s);
        Assert.Equal(Part(before, "item:", "[ButtonMap]"), Part(s, "item:", "[ButtonMap]"));
        Assert.Contains("item: ItemWarpArrowQ (FlagBackBlue)\nitem: ItemWarpArrowP (FlagBackRed)\nitem: KeyItemk (KeyGreen)\n", s);
        Assert.Contains("you: cell (4,9) facing S", s);
        // The restored timer must be no more than 1.5 seconds past its value at suspend time.
        Assert.InRange(Timer(s) - Timer(suspended), 0, 1.5f);
        Assert.Equal(map, Part(Do("map"), "map:", "ad:"));
        // Back-flags saved before the restart still warp the player to their flags.
        Assert.Contains("you: cell (4,10) facing E", Do("tap;item ItemWarpArrowQ"));
        Assert.Contains("you: cell (2,3) facing W", Do("item ItemWarpArrowP"));
        Assert.Contains("you: cell (3,4) facing N", Do("swipe right*2;tap;swipe left;tap"));
    }
}
