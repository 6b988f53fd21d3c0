/*
 * Drives the daily-maze selection screen. Show opens it and either draws at once from cached data
 * or calls DailyMazeDataManager.GetAll and shows a loading panel. Update polls the manager's
 * isLoading flag, then shows the error panel or builds the year and level buttons through
 * AllocateComponents. A year button calls OnClickYearButton, which redraws from the cache or
 * clears the levels and waits through the same polling path.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyMazeSelect : MonoBehaviour
{
    public Text textNextRelease;
    public Text textTotalStars;
    public GameObject objLoading;
    public GameObject objError;
    public GameObject prefabYearButton;
    public GameObject scrollContentForYears;
    public GameObject prefabDailyLevelButton;
    public GameObject scrollContentForLevels;

    /// <summary>
    /// True while this screen waits for the manager to finish a load it started.
    /// </summary>
    bool isLoading;

    // Use this for initialization
    void Start ()
    {
        // The screen stays hidden until Show activates it.
        gameObject.SetActive(false);

        objLoading.SetActive(false);
        objError.SetActive(false);

        textTotalStars.text = string.Empty;
    }
	
	// Update is called once per frame
	void Update ()
    {
        DataManager dataMng = DataManager.Instance;

        // Clearing the local flag on the first frame the manager stops loading means the panels
        // and buttons are built once per load.
        if (isLoading && !dataMng.dailyDataMng.isLoading)
        {
            isLoading = false;
            objLoading.SetActive(false);

            if (dataMng.dailyDataMng.isError || dataMng.dailyDataMng.isMente)
            {
                objError.SetActive(true);
            }
            else
            {
                AllocateComponents();
            }
        }
        else if (!isLoading)
        {
            // 次回公開日は年データより後に届くことがある
            textNextRelease.text = dataMng.dailyDataMng.NextReleaseDate();
        }
    }

    public void Show()
    {
        Debug.Log("Show");

        DataManager dataMng = DataManager.Instance;

        gameObject.SetActive(true);

        if (dataMng == null)
        {
            Debug.Log("nullnullnullnullnullnull");
        }
        // The manager also clears isLoaded after an error or maintenance, so reopening the screen
        // then triggers a fresh GetAll.
        if (!dataMng.dailyDataMng.isLoaded)
        {
            objLoading.SetActive(true);
            objError.SetActive(false);

            isLoading = true;

            dataMng.dailyDataMng.GetAll();
        }
        else
        {
            AllocateComponents();
        }
    }

    void AllocateComponents()
    {
        DataManager dataMng = DataManager.Instance;

        // The "#,0" format adds group separators and no decimals, so 12345 shows as 12,345.
        textTotalStars.text = dataMng.GetTotalStarsInDailyMaze().ToString("#,0");
        textNextRelease.text = dataMng.dailyDataMng.NextReleaseDate();

        // 年ボタンを作る
        foreach (Transform child in scrollContentForYears.transform)
        {
            // Destroy is deferred to the end of the frame, so the old buttons are gone only after
            // the new ones have been added.
            Destroy(child.gameObject);
        }
        foreach (string year in dataMng.dailyDataMng.ListYears())
        {
            GameObject go = Instantiate(prefabYearButton) as GameObject;
            go.transform.SetParent(scrollContentForYears.transform, false);
            Text text = go.GetComponentInChildren<Text>();
            text.text = year;

            // The bar marks the selected year; a button with no "ImageBar" child is left unmarked.
            Transform bar = go.transform.FindChild("ImageBar");
            if(bar != null)
            {
                bar.gameObject.SetActive(dataMng.dailyDataMng.selectedYear == year);
            }

            Button button = go.GetComponent<Button>();
            string sYearArg = year;
            button.onClick.AddListener(() => { OnClickYearButton(sYearArg); });
        }

        // Levelボタンを作る
        foreach (Transform child in scrollContentForLevels.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (DailyMazeData data in dataMng.dailyDataMng.ListDailyMazeData())
        {
            GameObject go = Instantiate(prefabDailyLevelButton) as GameObject;
            go.transform.SetParent(scrollContentForLevels.transform, false);
            ButtonDailyLevel script = go.GetComponent<ButtonDailyLevel>();
            script.SetButtonText(data.id, data.numOfGrid, data.releaseDate);
        }
    }

    public void OnClickYearButton(string year)
    {
        Debug.Log(year);
        SoundManager.Instance.PlaySE(0);

        // True means the year is cached and can be drawn now; false means a request is in flight.
        bool bIsLoaded = DataManager.Instance.dailyDataMng.GetLevelDataList(year);
        if (bIsLoaded)
        {
            objError.SetActive(false);
            AllocateComponents();
        }
        else
        {
            // Old level buttons are removed so the previous year's levels do not stay visible
            // while the new year loads.
            foreach (Transform child in scrollContentForLevels.transform)
            {
                Destroy(child.gameObject);
            }
            objLoading.SetActive(true);
            objError.SetActive(false);

            // Update finishes the redraw once the manager stops loading, which also moves the year
            // bar.
            isLoading = true;
        }
    }

    public void OnClickHomeButton()
    {
        gameObject.SetActive(false);
        DataManager.Instance.isDailyMode = false;
    }
}
