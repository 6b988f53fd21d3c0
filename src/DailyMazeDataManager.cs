/*
 * Fetches daily-maze level lists from a web service through the shared WebRequest, caches them per
 * year, and keeps the next release date. GetAll starts a load. It reuses or requests the year
 * list, then asks for the first year's levels and, separately, the next release date. Every reply
 * goes through JudgeError, which sets isError for empty text, unparsable JSON or a nonzero errcd,
 * and also sets isMente when errcd is 1. Callers poll isLoading and isLoaded, and Update clears
 * both while either failure flag is set. DailyMazeData holds one level, gets an id from its
 * release date, and round-trips through a '|'-separated save string kept under the "LoadGame" key.
 */
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DailyMazeDataManager : MonoBehaviour
{
    public bool isError;
    public bool isMente;
    public bool isLoading = false;
    public bool isLoaded = false;

    /// <summary>
    /// Besides the server's year strings, this also holds a "LoadGame" entry for a level restored
    /// from a save, so the id lookups see that level too.
    /// </summary>
    Dictionary<string, List<DailyMazeData>> dicDailyMazeData; // 年をキーにしたデータリスト
    List<string> listYears;
    WebRequest webreq;

    /// <summary>
    /// An empty value means not fetched yet; once it is set, GetNextRelease sends no further
    /// request.
    /// </summary>
    private string nextReleaseDate = string.Empty;
    /// <summary>
    /// This is the year whose list is shown; a reply for any other year is cached but does not end
    /// loading.
    /// </summary>
    public string selectedYear = string.Empty;

    // Use this for initialization
    void Awake ()
    {
        dicDailyMazeData = new Dictionary<string, List<DailyMazeData>>();
        listYears = new List<string>();
    }

    void Start()
    {
        webreq = DataManager.Instance.webRequest;
    }

    void Update()
    {
        // Runs every frame so that a failed or maintenance reply never leaves a caller waiting on
        // isLoading; a later GetAll clears these flags and retries.
        if(isError || isMente)
        {
            isLoading = false;
            isLoaded = false;
        }
    }

    // デイリーチャレンジのデータを取得
    // 直近release_dateもここで取る
    public void GetAll()
    {
        Debug.Log("GetAll:" + dicDailyMazeData.Count);
        isLoading = true;
        isLoaded = false;

        // Removing the restored save entry first keeps it out of the id lookups for the fresh
        // load.
        DeleteDailMazeDataForLoadGame();

        // After a failure, the cached years, level lists and release date are cleared so that
        // everything is fetched again rather than reused.
        if (isError || isMente)
        {
            isError = false;
            isMente = false;

            dicDailyMazeData.Clear();
            listYears.Clear();
            nextReleaseDate = string.Empty;
            GetYears();
            GetNextRelease();
        }
        else
        {
            GetYears();
            GetNextRelease();
        }
    }

    void GetYears()
    {
        // 既に取得済みなら取得しない
        if (0 < listYears.Count)
        {
            // With years already cached, only the first year's levels are loaded, from the cache
            // or the server.
            GetLevelDataList(listYears[0]);
            return;
        }
        webreq.GetYears(
            (string wwwtext) =>
            {
                CallbackGetYears(wwwtext);
            }
        );
    }

    void CallbackGetYears(string wwwtext)
    {
        JSONObject jObject = JudgeError(wwwtext);
        if (jObject == null)
            return;

        JSONArray jArrays = jObject.GetArray("years");

        foreach (JSONValue jValue in jArrays)
        {
            Debug.Log("year:" + jValue);

            // Each year's ToString form becomes both the dictionary key and the year button's
            // label.
            listYears.Add(jValue.ToString());
        }

        // 1番目の年のデータを取得する
        if (0 < listYears.Count)
        {
            GetLevelDataList(listYears[0]);
        }
        else
        {
            // An empty year list is treated as an error, and Update then also clears isLoaded.
            isError = true;
            isLoading = false;
            return;
        }
    }

    /// <summary>
    /// Returns true when the year is cached and marks it loaded at once; false means a request was
    /// sent and the caller must poll isLoading. selectedYear is set either way, so the latest
    /// choice wins.
    /// </summary>
    public bool GetLevelDataList(string year)
    {
        selectedYear = year;

        // 既に取得済みならリターン
        if (dicDailyMazeData.ContainsKey(year))
        {
            isLoading = false;
            isLoaded = true;
            return true;
        }
        isLoading = true;
        isLoaded = false;

        webreq.GetLevelDataList(
            selectedYear,
            (string wwwtext) =>
            {
                // The requested year is captured so the reply is filed under it even if
                // selectedYear has changed meanwhile.
                CallbackGetLevelDataList(year, wwwtext);
            }
        );

        return false;
    }
    void CallbackGetLevelDataList(string year, string wwwtext)
    {
        JSONObject jObject = JudgeError(wwwtext);
        if (jObject == null)
            return;

        JSONArray jArrays = jObject.GetArray("levelData");
        List<DailyMazeData> listData = new List<DailyMazeData>();
        foreach (JSONValue jValue in jArrays)
        {
            Debug.Log("data:" + jValue);

            DailyMazeData data = new DailyMazeData(
                jValue.Obj.GetString("release_date"),
                (int)jValue.Obj.GetNumber( "num_grid"),
                jValue.Obj.GetString("data_string")
                );
            listData.Add(data);
        }
        // A stale reply is still stored, so a later GetLevelDataList for that year hits the cache;
        // a repeat reply replaces the earlier list.
        dicDailyMazeData[year] = listData;
        // 応答を待つ間に別の年が選ばれていたら読み込み中のまま
        if (year != selectedYear)
            return;
        isLoading = false;
        isLoaded = true;
    }
    void GetNextRelease()
    {
        if (nextReleaseDate != string.Empty)
            return;

        webreq.GetNextRelease(
            (string wwwtext) =>
            {
                CallbackGetNextRelease(wwwtext);
            }
        );
    }
    void CallbackGetNextRelease(string wwwtext)
    {
        JSONObject jObject = JudgeError(wwwtext);
        if (jObject == null)
            return;

        string date = jObject.GetString("next_release");
        // DateTime.Parse uses the current culture and throws on text it cannot read; the result is
        // rewritten as year/month/day with slashes.
        DateTime dateTime = DateTime.Parse(date);
        nextReleaseDate = dateTime.ToString("yyyy/MM/dd");
        Debug.Log("nextReleaseDate:" + nextReleaseDate);
    }

    JSONObject JudgeError(string wwwtext)
    {
        Debug.Log("JudgeError:" + wwwtext);

        if (wwwtext == string.Empty)
        {
            isError = true;
            return null;
        }

        JSONObject jObject = JSONObject.Parse(wwwtext);
        if (jObject == null)
        {
            isError = true;
            return null;
        }
        int errcd = (int)jObject.GetNumber("errcd");
        if (errcd != 0)
        {
            // Code 1 marks maintenance and any other nonzero code is a plain error; both return
            // null, so the calling callback stops without touching its data.
            if (errcd == 1)
                isMente = true;

            isError = true;
            return null;
        }
        return jObject;
    }

    // 取得済みのnextReleaseDateを返却
    public string NextReleaseDate()
    {
        return nextReleaseDate;
    }

    /// <summary>
    /// The live list is returned, so callers see later additions and share any changes they make.
    /// </summary>
    public List<string> ListYears()
    {
        return listYears;
    }

    public List<DailyMazeData> ListDailyMazeData()
    {
        if (dicDailyMazeData.ContainsKey(selectedYear))
        {
            return dicDailyMazeData[selectedYear];
        }
        // An unknown or empty selectedYear yields a new empty list, so callers can iterate without
        // a null check.
        return new List<DailyMazeData>();
    }
    public string GetLevelDataString(int id)
    {
        // Searches every year, including "LoadGame", and returns the first matching level; returns
        // an empty string when none matches.
        foreach(KeyValuePair<string, List<DailyMazeData>> yearData in dicDailyMazeData)
        {
            foreach (DailyMazeData data in yearData.Value)
            {
                if(data.id == id)
                {
                    Debug.Log("id:" + id);
                    return data.levelDataString;
                }
            }
        }
        return string.Empty;
    }
    public string GetDailyMazeDataStringForSave(int id)
    {
        foreach (KeyValuePair<string, List<DailyMazeData>> yearData in dicDailyMazeData)
        {
            foreach (DailyMazeData data in yearData.Value)
            {
                if (data.id == id)
                {
                    return data.StringForSave();
                }
            }
        }
        // "0" is what the save receives when no level has this id.
        return "0";
    }
    public void SetDailyMazeDataForLoadGame(string s)
    {
        DailyMazeData data = new DailyMazeData(s);
        List<DailyMazeData> listData = new List<DailyMazeData>();
        listData.Add(data);
        // Dictionary.Add throws if the key already exists, so this depends on
        // DeleteDailMazeDataForLoadGame having run since the last call.
        dicDailyMazeData.Add("LoadGame", listData);
    }
    void DeleteDailMazeDataForLoadGame()
    {
        dicDailyMazeData.Remove("LoadGame");
    }
}
public class DailyMazeData
{
    public int id;
    public string releaseDate;
    public int numOfGrid;
    public string levelDataString;

    public DailyMazeData(string releaseDate, int numOfGrid, string levelDataString)
    {
        this.releaseDate = releaseDate;
        this.numOfGrid = numOfGrid;
        this.levelDataString = levelDataString;

        DateTime dateTime = DateTime.Parse(releaseDate);
        // The two-digit year, month and day are joined and parsed as one integer, so a leading
        // zero in the year is dropped; GetLevelDataString and GetDailyMazeDataStringForSave match
        // on this value.
        id = int.Parse(dateTime.ToString("yyMMdd"));
    }
    public DailyMazeData(string loadstr)
    {
        // Expects the layout written by StringForSave; a '|' inside the level data would cut the
        // data short at datas[2].
        string[] datas = loadstr.Split('|');
        releaseDate = datas[0];
        numOfGrid = int.Parse(datas[1]);
        levelDataString = datas[2];

        DateTime dateTime = DateTime.Parse(releaseDate);
        id = int.Parse(dateTime.ToString("yyMMdd"));
    }

    public string StringForSave()
    {
        string result = releaseDate + "|" + numOfGrid.ToString() + "|" + levelDataString;
        return result;
    }
}
