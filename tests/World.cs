using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 毎回まっさらな世界と設定ファイルで始める
public class World : IDisposable
{
    readonly string sPrefs = Path.Combine(Path.GetTempPath(), "maze-prefs-" + Guid.NewGuid() + ".json");

    public World()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", sPrefs);
        Engine.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(sPrefs);
    }

    // DataManager の GameObject (host と同じ組み方)
    public static DataManager MakeDataManager()
    {
        GameObject go = new GameObject("DataManager");
        go.SetActive(false);
        go.AddComponent<WebRequest>();
        go.AddComponent<DailyMazeDataManager>();
        DataManager dm = go.AddComponent<DataManager>();
        go.SetActive(true);
        Engine.Step();
        return dm;
    }
}
