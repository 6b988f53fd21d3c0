/*
 * An NGUI button for a normal level: SetLevel shows the level number and hooks the click, which
 * plays sound 0, stores the level, clears daily mode and loads Game.
 */
using UnityEngine;

public class ButtonLevel : MonoBehaviour {
	int iLevel;

	public void SetLevel(int level) {
		iLevel = level;

		GetComponentInChildren<UILabel>().text = level.ToString();
		UIButton uiButton = transform.FindChild("Button").GetComponent<UIButton>();
		EventDelegate.Add(uiButton.onClick, PushButton);
	}

	void PushButton() {
		DataManager dm = DataManager.Instance;
		SoundManager.Instance.PlaySE(0);

		dm.iCurrentLevel = iLevel;
		dm.isDailyMode = false;
		Application.LoadLevel("Game");
	}
}
