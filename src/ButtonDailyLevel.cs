/*
 * A uGUI button for one daily level: a click plays sound 0, sets the DataManager level and daily
 * mode, then loads the Game scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonDailyLevel : MonoBehaviour
{
    int iId;

    public void SetButtonText(int id, int numOfGrid, string releaseDate)
    {
        iId = id;

        Text text = GetComponentInChildren<Text>();
        // For example, id 3 with grid 5 gives "3 <releaseDate> 5x5".
        text.text = id + " " + releaseDate + " " + numOfGrid + "x" + numOfGrid;

        Button button = GetComponent<Button>();
        button.onClick.AddListener(PushButton);
    }

    void PushButton()
    {
        DataManager dm = DataManager.Instance;
        SoundManager.Instance.PlaySE(0);

        dm.iCurrentLevel = iId;
        dm.isDailyMode = true;
        Application.LoadLevel("Game");
    }
}
