/*
 * Fetches daily maze data over HTTP: each public method starts a coroutine that requests a path
 * under sBaseUrl and passes the reply text to the callback, or an empty string after logging a
 * request error, so callers see no difference between an empty reply and a failure.
 */
using System;
using System.Collections;
using UnityEngine;

public class WebRequest : MonoBehaviour
{
    // デイリー迷路サーバー(環境変数 DAILY_MAZE_URL で変更)
    public string sBaseUrl = "http://127.0.0.1:8080/";

    void Awake()
    {
        string url = Environment.GetEnvironmentVariable("DAILY_MAZE_URL");
        if (!string.IsNullOrEmpty(url))
        {
            // Paths are appended directly to this value, so it needs its trailing slash.
            sBaseUrl = url;
        }
    }

    public void GetYears(Action<string> callback)
    {
        StartCoroutine(Get("years", callback));
    }

    public void GetLevelDataList(string year, Action<string> callback)
    {
        StartCoroutine(Get("level_data?year=" + year, callback));
    }

    public void GetNextRelease(Action<string> callback)
    {
        StartCoroutine(Get("next_release", callback));
    }

    IEnumerator Get(string path, Action<string> callback)
    {
        using (WWW www = new WWW(sBaseUrl + path))
        {
            yield return www;

            if (www.error != null)
            {
                Debug.Log("WebRequest error:" + www.error);
                callback(string.Empty);
            }
            else
            {
                callback(www.text);
            }
        }
    }
}
