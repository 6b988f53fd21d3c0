/*
 * Gives each test a fresh engine and its own prefs file, then drives the host through text
 * commands. Boot writes prefs pairs before Host.Start, Do expands and runs command strings, and
 * Level boots with a fixed Result value before choosing a level.
 */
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

    public virtual void Dispose()
    {
        Engine.Reset();
        File.Delete(sPrefs);
    }

    // DataManager を host と同じに作る
    public static DataManager MakeDataManager()
    {
        Scenes.MakeManagers();
        Engine.Step();
        return DataManager.Instance;
    }
}

// host/ の画面とコマンドで遊ぶ
public class Play : World
{
    protected const string TUTORIAL = "tap*2;swipe right;tap*6;swipe down;swipe left;tap*4";

    // 設定画面はないので prefs ファイルに書いてから起動する
    protected static string Boot(params string[] prefs)
    {
        // Arguments come as key, value pairs, so an odd count throws on the last key.
        for (int i = 0; i < prefs.Length; i += 2) PlayerPrefs.SetString(prefs[i], prefs[i + 1]);
        Host.Start();
        return Host.Screen();
    }

    // "tap*3;swipe left" のように続けて打つ。最後の画面を返す
    protected static string Do(string commands)
    {
        string screen = null;
        foreach (string c in commands.Split(';'))
        {
            string[] r = c.Split('*');
            for (int i = 0; i < (r.Length > 1 ? int.Parse(r[1]) : 1); i++) screen = Host.Command(r[0]);
        }
        return screen;
    }

    // suspend の後でプログラムをもう一度起動する
    protected static string Restart()
    {
        // The prefs file is left in place, so settings and results written earlier survive the
        // restart.
        Engine.Reset();
        Host.Start();
        return Host.Screen();
    }

    protected static string Level(int n)
    {
        Boot("Result", "0000000000");
        return Do("start;level " + n);
    }
}
