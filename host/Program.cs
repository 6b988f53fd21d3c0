// host/: does Unity's part for the maze game. It builds the scenes (Scenes.cs), runs the frame loop,
// turns typed commands (one a line on standard input) into touches and button presses, and after
// each prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game headlessly: Main reads one command per line, Command turns it into a button
/// click, a touch, a held press or a plain frame wait, and Settle then steps frames until nothing
/// is animating. Screen walks the active object tree and the GameController to print what is
/// visible, including text grids of the minimap and the popup map. Log entries are printed once
/// each, because iLogShown remembers how many earlier calls already showed. Start must run first,
/// since it registers the scenes and loads Title.
/// </summary>
public static class Host
{
    /// <summary>
    /// Touch length for taps and swipes, and the default hold for "fwd" when no seconds are given.
    /// </summary>
    const float TAP_SECONDS = 0.1f;
    /// <summary>
    /// Index of the next Engine.Log entry to print. Screen advances it, so each entry appears in
    /// one output only.
    /// </summary>
    static int iLogShown;

    public static void Main()
    {
        // Prints the Title screen once before any command is read.
        Start();
        Console.Write(Screen());
        string line;
        // Stops at end of input or at "exit". An "exit" line runs nothing.
        while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
        {
            // A missing argument (w[1] on a one-word command) raises IndexOutOfRangeException and
            // a non-number raises FormatException. Both are reported and the loop goes on. Any
            // other exception ends the program.
            try { Console.Write(Command(line)); }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException) { Console.Write("bad command: " + line + "\n"); }
            // The pause is applied and its screen printed before leaving, so "suspend" is always
            // the last command handled.
            if (line.Trim() == "suspend") break;
        }
    }

    public static void Start()
    {
        // Resetting the counter makes a fresh run print the log from its first entry.
        iLogShown = 0;
        Scenes.Register();
        Engine.LoadScene("Title");
        Settle();
    }

    public static string Command(string line)
    {
        // Splitting drops repeated spaces, so "tap  10   20" gives three words.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return Screen();
        // Screen centre, used for taps with no coordinates, holds and swipe start points. With the
        // 640 by 1136 screen the Title scene sets, this is (320, 568).
        Vector2 centre = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
        switch (w[0])
        {
            case "start": Click("ButtonStart"); break;
            // "level 3" clicks the child named Button under the object named ButtonLevel-3.
            case "level": Click("ButtonLevel-" + w[1] + "/Button"); break;
            case "home": Click("ButtonHome"); break;
            case "daily": Click("ButtonDaily"); break;
            // The year and day buttons are matched by their shown text, because Click compares a
            // uGUI Button's child Text with the path.
            case "year": Click(w[1]); break;
            case "day": Click(w[1]); break;
            case "dailyhome": Click("ButtonDailyHome"); break;
            case "tap":
                // Fewer than three words taps the centre. Otherwise the two numbers are x and y.
                Vector2 at = w.Length < 3 ? centre : new Vector2(float.Parse(w[1]), float.Parse(w[2]));
                EasyTouch.Touch(at, at, TAP_SECONDS);
                break;
            case "hold": EasyTouch.Touch(centre, centre, float.Parse(w[1])); break;
            case "swipe":
                // Any word other than up, down or left swipes right. The finger moves 150 pixels
                // from the centre.
                Vector2 d = w[1] == "up" ? new Vector2(0, 150) : w[1] == "down" ? new Vector2(0, -150) : w[1] == "left" ? new Vector2(-150, 0) : new Vector2(150, 0);
                EasyTouch.Touch(centre, new Vector2(centre.x + d.x, centre.y + d.y), TAP_SECONDS);
                break;
            case "fwd": Press("ButtonForward", w.Length > 1 ? float.Parse(w[1]) : TAP_SECONDS); break;
            case "back": Click("ButtonBack"); break;
            case "left": Click("ButtonLeft"); break;
            case "right": Click("ButtonRight"); break;
            case "map": Click("ButtonMap"); break;
            case "item": Click(w[1]); break;
            case "pause": Click("ButtonPause"); break;
            case "resume": Click("ButtonResume"); break;
            case "retry": Click("ButtonRetry"); break;
            // "quit" and "back" both click the first active object named ButtonBack. Inactive
            // popups are skipped, so it is the one on the visible popup or control panel.
            case "quit": Click("ButtonBack"); break;
            case "next": Click("ButtonNext"); break;
            case "thanks": Click("ButtonThanks"); break;
            case "wait": Run(float.Parse(w[1])); break;
            case "suspend": Engine.ApplicationPause(true); break;
            // Unknown commands return without running any frames.
            default: return "unknown command: " + line + "\n";
        }
        // Every known command ends with frames stepped until animations finish, so the printed
        // screen is the one the player would see after it.
        Settle();
        return Screen();
    }

    // 表示中のボタンを名前か文字で押す(NGUI は OnClick、uGUI は onClick)
    static void Click(string path)
    {
        // A path may name a child after a slash. Only the first two parts are used.
        string[] names = path.Split('/');
        foreach (GameObject go in Engine.Objects)
        {
            Text text = go.GetComponentInChildren<Text>();
            // Besides matching by name, a uGUI Button matches when its child Text equals the whole
            // path or begins with the path and a space.
            bool bText = text != null && go.GetComponent<Button>() != null && (text.text == path || text.text.StartsWith(path + " "));
            if ((go.name != names[0] && !bText) || !go.activeInHierarchy) continue;
            // With a child part the click goes to that child. If it doesn't exist, FindChild gives
            // null and .gameObject throws.
            GameObject target = names.Length > 1 ? go.transform.FindChild(names[1]).gameObject : go;
            // NGUI buttons get the OnClick message and uGUI buttons have their listeners invoked.
            // An object matched by name that has neither is passed over, and the search goes on in
            // Engine.Objects order.
            if (target.GetComponent<UIButton>() != null) target.SendMessage("OnClick");
            else if (target.GetComponent<Button>() != null) target.GetComponent<Button>().onClick.Invoke();
            else continue;
            return;
        }
        // Nothing is thrown. The miss is logged and appears as a "log:" line in the next screen
        // output.
        Engine.Log.Add("no button " + path + " on the screen");
    }

    // 押したまま seconds 待って離す(NGUI の OnPress)
    static void Press(string name, float seconds)
    {
        // Unlike Click, this finds the object by name alone, whether or not it has a button
        // component.
        GameObject go = GameObject.Find(name);
        if (go == null)
        {
            Engine.Log.Add("no button " + name + " on the screen");
            return;
        }
        // The press and release are sent as separate messages with frames run between them, so
        // code that measures how long the button is held sees the requested time.
        go.SendMessage("OnPress", true);
        Run(seconds);
        go.SendMessage("OnPress", false);
    }

    static void Run(float seconds)
    {
        // Steps one frame per Engine.fStep of requested time. A request of zero or less runs no
        // frame.
        for (float t = 0; t < seconds; t += Engine.fStep) Engine.Step();
    }

    // アニメーションが終わるまでフレームを進める
    static void Settle()
    {
        // Stops after two frames in a row are not busy, or after 1800 frames at most. For example,
        // three busy frames then two idle ones step five frames.
        for (int i = 0, idle = 0; i < 1800 && idle < 2; i++)
        {
            Engine.Step();
            idle = Busy() ? 0 : idle + 1;
        }
    }

    static bool Busy()
    {
        // Pending touches or engine work count as busy before any object is checked.
        if (EasyTouch.Busy || Engine.Busy) return true;
        foreach (GameObject go in Engine.Objects)
        {
            if (!go.activeInHierarchy) continue;
            UITweener tween = go.GetComponent<UITweener>();
            Animation anim = go.GetComponent<Animation>();
            // The mere presence of an iTween component counts as busy, while a UITweener only
            // counts while enabled and an Animation only while playing.
            if (go.GetComponent<iTween>() != null || (tween != null && tween.enabled) || (anim != null && anim.isPlaying)) return true;
        }
        return false;
    }

    public static string Screen()
    {
        // The first line names the loaded scene. Objects follow, printed depth first from each
        // root.
        StringBuilder sb = new StringBuilder("== " + Application.loadedLevelName + "\n");
        foreach (GameObject go in Engine.Objects)
            if (go.transform.parent == null) Print(go, sb);
        GameController gc = (GameController)UnityEngine.Object.FindObjectOfType(typeof(GameController));
        if (gc != null) PrintGame(gc, sb);
        foreach (string s in Engine.Drawn) sb.Append("ad: " + s + "\n");
        // Prints only the log entries added since the last call and moves the counter past them.
        for (; iLogShown < Engine.Log.Count; iLogShown++) sb.Append("log: " + Engine.Log[iLogShown] + "\n");
        return sb.ToString();
    }

    static void Print(GameObject go, StringBuilder sb)
    {
        // Inactive subtrees are skipped whole. Names containing "Pixel" are skipped because map
        // pixels are printed by Grid instead.
        if (!go.activeInHierarchy || go.name.Contains("Pixel")) return;
        ButtonLevel level = go.GetComponent<ButtonLevel>();
        UILabel label = go.GetComponent<UILabel>();
        UISprite sprite = go.GetComponent<UISprite>();
        UIButton button = go.GetComponent<UIButton>();
        Text text = go.GetComponent<Text>();
        if (level != null)
        {
            int stars = 0;
            // Counts the active Star children, so a level with two lit stars prints "**".
            foreach (Transform t in go.transform) if (t.name.StartsWith("Star") && t.gameObject.activeSelf) stars++;
            UIButton b = go.transform.FindChild("Button").GetComponent<UIButton>();
            // Prints one summary line, such as "level 4 ** locked", and returns without visiting
            // the children.
            sb.Append("level " + go.GetComponentInChildren<UILabel>().text + " " + new string('*', stars) + (b.isEnabled ? "" : " locked") + "\n");
            return;
        }
        // A label is printed only when it is visible (alpha above zero) and not empty.
        if (label != null && label.alpha > 0 && label.text != string.Empty) sb.Append(go.name + ": " + label.text + "\n");
        if (text != null && text.text != string.Empty) sb.Append(go.name + ": " + text.text + "\n");
        if (go.GetComponent<RawImage>() != null) sb.Append("image: " + go.name + "\n");
        if (sprite != null && (sprite.spriteName == "Star" || sprite.spriteName == "TBox") && sprite.alpha > 0) sb.Append(go.name + "\n");
        // Children of an ItemPanel print as items with their sprite name, and this assumes they
        // carry a UISprite. Any other NGUI button prints in brackets, with "off" when disabled.
        if (go.transform.parent != null && go.transform.parent.name.StartsWith("ItemPanel")) sb.Append("item: " + go.name + " (" + sprite.spriteName + ")\n");
        else if (button != null) sb.Append("[" + go.name + (button.isEnabled ? "" : " off") + "]\n");
        foreach (Transform t in go.transform) Print(t.gameObject, sb);
    }

    /// <summary>
    /// Map sprite names and the character each prints as. Every pixel's sprite name must be a key
    /// here, or the lookup in Grid throws.
    /// </summary>
    static readonly Dictionary<string, char> MAP_CHARS = new Dictionary<string, char>
    {
        { "road", '.' }, { "wall", '#' }, { "unknown", ' ' }, { "UnknownRoad", ':' }, { "red", 'r' }, { "blue", 'b' },
        { "green", 'g' }, { "cyan", 'c' }, { "magenta", 'm' }, { "yellow", 'y' }, { "orange", 'o' },
    };

    static void PrintGame(GameController gc, StringBuilder sb)
    {
        Transform p = gc.objPlayer.transform;
        // The yaw is truncated to whole degrees, and 45 is added so each letter covers a 90 degree
        // sector. For example, 90 gives (135 % 360) / 90 = 1, which is E, and 350 gives 395 % 360
        // / 90 = 0, which is N.
        int facing = (int)p.localEulerAngles.y;
        // The cell is the local position divided by BLOCK_SIZE and truncated. With BLOCK_SIZE 10,
        // x = 25 gives cell column 2.
        sb.Append("you: cell (" + (int)(p.localPosition.x / DataManager.Instance.BLOCK_SIZE) + "," + (int)(p.localPosition.z / DataManager.Instance.BLOCK_SIZE) + ") facing " + "NESW"[(facing + 45) % 360 / 90]
            + (p.localEulerAngles.x == 90 ? " looking down" : "") + (iTween.fCameraFade > 0 ? " white " + iTween.fCameraFade : "") + "\n");
        // The minimap is a fixed 11 by 11 grid with the player drawn at its centre, (5, 5).
        if (gc.widgetMiniMap.gameObject.activeInHierarchy) sb.Append(Grid(gc.mapPixels, 11, 5, 5, "minimap"));
        // The popup map counts as open once its scale has grown above zero.
        if (gc.mapPop.transform.localScale.x > 0)
        {
            UISprite me = GameObject.Find("PopupPlayerPixel").GetComponent<UISprite>();
            int mi = -1, mj = -1;
            for (int i = 0; i < gc.iCol; i++)
                for (int j = 0; j < gc.iCol; j++)
                    if (gc.mapPopupPixels[i, j].leftAnchor.absolute == me.leftAnchor.absolute && gc.mapPopupPixels[i, j].topAnchor.absolute == me.topAnchor.absolute) { mi = i; mj = j; }
            sb.Append(Grid(gc.mapPopupPixels, gc.iCol, mi, mj, "map"));
        }
    }

    static string Grid(UISprite[,] pixels, int n, int mi, int mj, string title)
    {
        StringBuilder sb = new StringBuilder(title + ":\n");
        for (int i = 0; i < n; i++)
        {
            sb.Append("  |");
            // Row index i runs down and column index j runs across. The cell at (mi, mj) prints as
            // '@' instead of its sprite.
            for (int j = 0; j < n; j++) sb.Append(i == mi && j == mj ? '@' : MAP_CHARS[pixels[i, j].spriteName]);
            sb.Append("|\n");
        }
        return sb.ToString();
    }
}
