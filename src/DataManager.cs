/*
 * Holds the state that crosses scene loads: level data read from the MapData resource, the current
 * level and mode, control settings and the fields of a saved interrupted game. Everything else is
 * kept in PlayerPrefs under fixed keys. Start reads any save and, if one exists, restores its
 * fields and loads the Game scene straight away. GetMapData serves either a built-in level line or
 * the DailyMazeDataManager's record, depending on isDailyMode. Progress lives in one string with a
 * character per level, which ClearOpenStage updates and the star totals read, while daily mazes
 * keep a best-star value per id.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class DataManager : SingletonMonoBehaviour<DataManager>
{
    /// <summary>
    /// World units per maze cell. Host.PrintGame divides positions by it to get cell numbers.
    /// </summary>
    public float BLOCK_SIZE = 10f;
    public float BLOCK_SIZE_2 = 5f;
    /// <summary>
    /// Set in Awake to the number of lines in MapData.
    /// </summary>
    public int MAX_LEVEL;
    public float fScaleForGUI = 1f;

    public int iCurrentLevel = 1;
    public bool isDailyMode;
    public bool isLevelSelect;
    public bool isTitle = true;
    public int iPlayCount;
    public int playCntDailyAfterRun;
    public int numOfWasabiBonus;

    // 設定
    public int iCtrlFingBtn;
    public int iCtrlReverse;
    public int iMapRotation;
    public bool isMapPopupRotate;

    // 中断データ
    public bool bLoadFrag;
    public int state;
    public bool bStop;
    public float fTime;
    public float fDashRemaing;
    public float fStopRemaing;
    public Vector3 vPosition;
    public Vector3 vAngles;
    /// <summary>
    /// Fifteen slots, one per item panel in the Game scene.
    /// </summary>
    public string[] itemStrings = new string[15];
    public string sMarkingMap = string.Empty;
    /// <summary>
    /// Saved item records, eight fields each.
    /// </summary>
    public string[] sItems = new string[0];

    public WebRequest webRequest;
    public DailyMazeDataManager dailyDataMng;

    string[] levelData;

    void Awake()
    {
        // The manager lives through scene loads, which is why Scenes.MakeManagers builds it only
        // once.
        DontDestroyOnLoad(gameObject);
        webRequest = GetComponent<WebRequest>();
        dailyDataMng = GetComponent<DailyMazeDataManager>();

        TextAsset mapData = Resources.Load("MapData") as TextAsset;
        // One level per line after trimming. Level n is line n - 1, so MAX_LEVEL is the line
        // count.
        levelData = mapData.text.Trim().Split('\n');
        MAX_LEVEL = levelData.Length;
        // Screen width relative to 320. A 640 wide screen gives 2.
        fScaleForGUI = Screen.width / 320f;

        // Control settings default to 0 when never saved.
        iCtrlFingBtn = PlayerPrefs.GetInt("CtrlFingBtn", 0);
        iCtrlReverse = PlayerPrefs.GetInt("CtrlReverse", 0);
        iMapRotation = PlayerPrefs.GetInt("MapRotation", 0);
        isMapPopupRotate = PlayerPrefs.GetInt("MapPopupRotate", 0) != 0;
    }

    void Start()
    {
        LoadGamePlayData();
    }

    // 中断データ読み込み(GameController.OnApplicationPause の形式)
    void LoadGamePlayData()
    {
        string s = PlayerPrefs.GetString("SaveData", string.Empty);
        // An empty or missing save means there is nothing to resume, and the fields keep their
        // defaults.
        bLoadFrag = s != string.Empty;
        if (!bLoadFrag)
        {
            return;
        }
        // Comma-separated layout: level, state, stop flag as "1", time, dash remaining, stop
        // remaining, three position numbers, three angle numbers, 15 item strings, marking map,
        // then item records. The floats use invariant culture.
        string[] datas = s.Split(',');
        iCurrentLevel = int.Parse(datas[0]);
        state = int.Parse(datas[1]);
        bStop = datas[2] == "1";
        fTime = float.Parse(datas[3], CultureInfo.InvariantCulture);
        fDashRemaing = float.Parse(datas[4], CultureInfo.InvariantCulture);
        fStopRemaing = float.Parse(datas[5], CultureInfo.InvariantCulture);
        vPosition = new Vector3(float.Parse(datas[6], CultureInfo.InvariantCulture), float.Parse(datas[7], CultureInfo.InvariantCulture), float.Parse(datas[8], CultureInfo.InvariantCulture));
        vAngles = new Vector3(float.Parse(datas[9], CultureInfo.InvariantCulture), float.Parse(datas[10], CultureInfo.InvariantCulture), float.Parse(datas[11], CultureInfo.InvariantCulture));
        Array.Copy(datas, 12, itemStrings, 0, 15);
        sMarkingMap = datas[27];
        // Only whole eight-field records are copied. For example, 45 fields leave 17 after index
        // 28, and 16 of them are copied.
        sItems = new string[(datas.Length - 28) / 8 * 8];
        Array.Copy(datas, 28, sItems, 0, sItems.Length);

        string sDaily = PlayerPrefs.GetString("SaveDailyMaze", "0");
        isDailyMode = sDaily != "0";
        if (isDailyMode)
        {
            // A saved daily maze is handed to the daily manager before the scene loads, so
            // GetMapData can read it.
            dailyDataMng.SetDailyMazeDataForLoadGame(sDaily);
        }
        // With a save present, the game resumes directly in the Game scene.
        Application.LoadLevel("Game");
    }

    // レベルデータ "num_grid,angle,star2Sec,star3Sec,map"
    public int GetMapData(out string map, out int angle, out int star2Sec, out int star3Sec)
    {
        string numOfGrid;
        string data;
        if (isDailyMode)
        {
            // Daily records are split on '|'. Field 1 is the grid count and field 2 the same comma
            // data as a level line.
            string[] daily = dailyDataMng.GetDailyMazeDataStringForSave(iCurrentLevel).Split('|');
            numOfGrid = daily[1];
            data = daily[2];
        }
        else
        {
            // Splits at the first comma only. For a line "9,90,30,20,map", numOfGrid is "9" and
            // data is "90,30,20,map".
            string[] line = levelData[iCurrentLevel - 1].Trim().Split(new char[] { ',' }, 2);
            numOfGrid = line[0];
            data = line[1];
        }
        // Only the fourth comma field is taken as the map, so the map itself holds no commas.
        string[] datas = data.Split(',');
        angle = int.Parse(datas[0]);
        star2Sec = int.Parse(datas[1]);
        star3Sec = int.Parse(datas[2]);
        map = datas[3];
        return int.Parse(numOfGrid);
    }

    // 1レベル1文字 '-'未開放 '0'星なし '1'～'3'星
    public string GetALLResult()
    {
        // The default "0" opens level 1 without stars. Padding marks all further levels as locked,
        // so with four levels it gives "0---".
        string result = PlayerPrefs.GetString("Result", "0");
        return result.PadRight(MAX_LEVEL, '-');
    }

    public void ClearOpenStage(int level, int star)
    {
        if (isDailyMode)
        {
            string key = "Daily" + level;
            // Keeps the best star count per daily id, so a worse replay never lowers it.
            PlayerPrefs.SetInt(key, Math.Max(star, PlayerPrefs.GetInt(key, 0)));
            string ids = PlayerPrefs.GetString("DailyIds", string.Empty);
            // Both sides are wrapped in commas so id 2 doesn't match inside 12.
            if (!("," + ids + ",").Contains("," + level + ","))
            {
                PlayerPrefs.SetString("DailyIds", ids == string.Empty ? level.ToString() : ids + "," + level);
            }
            return;
        }
        char[] result = GetALLResult().ToCharArray();
        // Character order puts '-' below '0', so clearing a locked level also records its stars. A
        // lower result never replaces a higher one.
        if (result[level - 1] < (char)('0' + star)) // '-' < '0'
        {
            result[level - 1] = (char)('0' + star);
        }
        // Opens the next level if it is still locked. Example: "10--" cleared at level 2 with 2
        // stars becomes "120-".
        if (level < MAX_LEVEL && result[level] == '-')
        {
            result[level] = '0';
        }
        PlayerPrefs.SetString("Result", new string(result));
    }

    public int GetTotalStarsInDailyMaze()
    {
        int total = 0;
        foreach (string id in PlayerPrefs.GetString("DailyIds", string.Empty).Split(','))
        {
            // Sums the best stars saved for each id in the DailyIds list.
            total += PlayerPrefs.GetInt("Daily" + id, 0);
        }
        return total;
    }

    int GetTotalStars()
    {
        int total = 0;
        foreach (char c in GetALLResult())
        {
            // Counts only '1' to '3'. Locked '-' and starless '0' add nothing.
            if ('0' < c && c <= '3') total += c - '0';
        }
        return total;
    }

    public void ReportScore()
    {
        // Sends the built-in levels' star total to the "TotalStars" board through Unity's Social
        // API and logs whether it succeeded.
        Social.ReportScore(GetTotalStars(), "TotalStars", (bool success) => { Debug.Log("ReportScore:" + success); });
    }

    // 宝物
    public bool IsGetTreasure()
    {
        // One flag per level records whether its treasure was taken.
        return PlayerPrefs.GetInt("Treasure" + iCurrentLevel, 0) != 0;
    }

    public int GetTreasureNo(int i)
    {
        // Always gives 1 to 3, rotating with the level. For level 5, i = 0 gives 3 and i = 1 gives
        // 1.
        return (iCurrentLevel + i) % 3 + 1;
    }

    public void SetGetTreasure()
    {
        PlayerPrefs.SetInt("Treasure" + iCurrentLevel, 1);
    }

    // 中断データ
    public void SaveGamePlayData(string s)
    {
        // The string is expected in the layout LoadGamePlayData reads.
        PlayerPrefs.SetString("SaveData", s);
    }

    public void RemoveLoadData()
    {
        PlayerPrefs.DeleteKey("SaveData");
    }

    public void SaveDailyMazeData()
    {
        // Stores the current daily record, or "0" when not in daily mode, which LoadGamePlayData
        // reads as no daily maze.
        PlayerPrefs.SetString("SaveDailyMaze", isDailyMode ? dailyDataMng.GetDailyMazeDataStringForSave(iCurrentLevel) : "0");
    }

    public void RemoveDailyMazeData()
    {
        PlayerPrefs.DeleteKey("SaveDailyMaze");
    }

    // 広告
    public void ShowAdGameHeader()
    {
        // Each ShowAd method first removes all dummy banners, so only one is attached at a time.
        HideAdAll();
        gameObject.AddComponent<DummyADHeader320x50>();
    }

    public void ShowAdInPause()
    {
        HideAdAll();
        gameObject.AddComponent<DummyADFooter320x50>();
    }

    public void ShowAdInResult()
    {
        HideAdAll();
        gameObject.AddComponent<DummyADFooter320x64>();
    }

    public void HideAdAll()
    {
        Destroy(GetComponent<DummyADHeader320x50>());
        Destroy(GetComponent<DummyADFooter320x50>());
        Destroy(GetComponent<DummyADFooter320x64>());
    }

    public void RequestAdMobInterstitial()
    {
        Ads.Interstitial.Request();
    }

    public void ShowAdsInterstitial()
    {
        Ads.Interstitial.Show();
    }

    public void ShowAdsImobaNative(Text title, RawImage banner, GameObject panel)
    {
        Ads.NativeAd.Show(title, banner, panel);
    }

    public void ShowWebViewForTitle()
    {
        Ads.WebView.Show("http://apps.example/");
    }

    // 3回に1回インタースティシャル
    public bool IsHitGameEndInterstitialDisplay()
    {
        // True when the play count is a multiple of 3, including 0.
        return iPlayCount % 3 == 0;
    }
}
