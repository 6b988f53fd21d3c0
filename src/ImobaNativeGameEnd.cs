/*
 * Hides the game-end footer panel at start. When Show is called in daily mode, it reveals the
 * panel and has DataManager fill in the native ad title, banner and panel.
 */
using UnityEngine;

using UnityEngine.UI;

public class ImobaNativeGameEnd : MonoBehaviour {
	public CanvasGroup canvasGrpGameEndFooterPanel;
	public GameObject objImobaNativePanel;
	public RawImage imgBanner;
	public Text txtTitle;

	// Use this for initialization
	void Start () {
		canvasGrpGameEndFooterPanel.alpha = 0;
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	public void Show() {
		DataManager dm = SingletonMonoBehaviour<DataManager>.Instance;

		if(!dm.isDailyMode) {
			return;
		}

		Debug.Log("ImobaNativeGameEnd Show()");

		canvasGrpGameEndFooterPanel.alpha = 1;

		dm.ShowAdsImobaNative(txtTitle, imgBanner, objImobaNativePanel);

	}
}
