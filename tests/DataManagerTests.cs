/*
 * Checks DataManager objects made by MakeDataManager. The tests cover reading map data for regular
 * and daily levels, keeping the best stars per level and opening the next one, and restoring a
 * saved game when a new DataManager is made. They also check when the end-of-game interstitial is
 * shown. Daily results are kept apart from the regular level record.
 */
using UnityEngine;
using Xunit;

public class DataManagerTests : World
{
    [Fact]
    public void GetMapDataReadsRegularAndDailyLevels()
    {
        DataManager dm = MakeDataManager();
        string map;
        int angle, star2, star3;
        dm.iCurrentLevel = 2;
        // The returned number squared equals the map length: 9 gives 81 here, and 3 gives the
        // 9-character daily map below.
        Assert.Equal(9, dm.GetMapData(out map, out angle, out star2, out star3));
        Assert.Equal(new object[] { 1, 36, 18, 81, "1S000100" }, new object[] { angle, star2, star3, map.Length, map.Substring(9, 8) });

        // Daily map data is read only while isDailyMode is set and iCurrentLevel holds the day
        // number used in the data.
        dm.dailyDataMng.SetDailyMazeDataForLoadGame("2026-12-01|3|2,50,25,1S1101G11");
        dm.isDailyMode = true;
        dm.iCurrentLevel = 261201;
        Assert.Equal(3, dm.GetMapData(out map, out angle, out star2, out star3));
        Assert.Equal(new object[] { 2, 50, 25, "1S1101G11" }, new object[] { angle, star2, star3, map });
    }

    [Fact]
    public void ClearOpenStageKeepsTheBestAndOpensTheNext()
    {
        DataManager dm = MakeDataManager();
        // One character per regular level. After clearing level 1 with 2 stars, "0---------"
        // becomes "20--------", which also opens level 2. A lower later score (1) keeps the 2, and
        // clearing level 10 records 1 even while levels 4 to 9 stay locked.
        Assert.Equal("0---------", dm.GetALLResult());
        dm.ClearOpenStage(1, 2);
        Assert.Equal("20--------", dm.GetALLResult());
        dm.ClearOpenStage(1, 1);
        dm.ClearOpenStage(2, 3);
        dm.ClearOpenStage(10, 1);
        Assert.Equal("230------1", dm.GetALLResult());

        dm.isDailyMode = true;
        // In daily mode 261201 keeps its best of 2 and 261202 adds 3, so the total is 5 and the
        // regular record does not change.
        dm.ClearOpenStage(261201, 2);
        dm.ClearOpenStage(261201, 1);
        dm.ClearOpenStage(261202, 3);
        Assert.Equal(5, dm.GetTotalStarsInDailyMaze());
        Assert.Equal("230------1", dm.GetALLResult());
    }

    [Fact]
    public void SavedGameIsReadBackAtStart()
    {
        DataManager dm = MakeDataManager();
        string items = "KeyItemh,MarkerItem0,-,-,-,-,-,-,-,-,-,-,-,-,-,";
        dm.SaveGamePlayData("2,2,1,12.5,20,7.25,15,5,25,0,90,0," + items + "1***0,SetFlagp,15,5,25,0,90,0,0,Doorh,35,0,15,0,0,0,1,");
        // The saved record is read back only by a new DataManager after Engine.Reset; reading it
        // loads the "Game" scene, so that scene must be registered first.
        Engine.AddScene("Game", () => { });
        Engine.Reset();

        dm = MakeDataManager();
        Assert.True(dm.bLoadFrag);
        Assert.Equal(new object[] { 2, 2, true, 12.5f, 7.25f }, new object[] { dm.iCurrentLevel, dm.state, dm.bStop, dm.fTime, dm.fStopRemaing });
        Assert.Equal(new Vector3(15, 5, 25), dm.vPosition);
        Assert.Equal(new Vector3(0, 90, 0), dm.vAngles);
        Assert.Equal(new[] { "KeyItemh", "MarkerItem0", "-" }, dm.itemStrings[0..3]);
        Assert.Equal("1***0", dm.sMarkingMap);
        Assert.Equal(16, dm.sItems.Length);
        Assert.Equal("Doorh", dm.sItems[8]);
        Assert.Equal("Game", Application.loadedLevelName);
    }

    [Fact]
    public void InterstitialEveryThirdPlay()
    {
        DataManager dm = MakeDataManager();
        // With a count of 2 no interstitial is due, and with 3 one is.
        dm.iPlayCount = 2;
        Assert.False(dm.IsHitGameEndInterstitialDisplay());
        dm.iPlayCount = 3;
        Assert.True(dm.IsHitGameEndInterstitialDisplay());
    }
}
