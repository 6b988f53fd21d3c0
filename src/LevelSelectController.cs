/*
 * Switches between the title screen and level select by following DataManager's isLevelSelect
 * flag. The start and home buttons set the flag, and Update reacts to changes by swapping the
 * level and title panels. On the first entry it builds an NGUI grid with one button per level,
 * lighting stars from a per-level result string and showing their sum.
 */
using UnityEngine;
using System.Collections;

public class LevelSelectController : MonoBehaviour {
	public GameObject objNGUIScrollView;
	public GameObject prefabNGUIButtonLevel;
	public GameObject prefabNGUISpriteDummy;
	public GameObject objNGUIPanelLevel;
	public GameObject objNGUIPanelTitle;
	public GameObject objNGUILabelTotalStars;
	public GameObject objNGUIButtonRecome;

	DataManager dm;
	SoundManager sm;

	/// <summary>
	/// Set once the grid is built, so the buttons are created only on the first entry into level
	/// select.
	/// </summary>
	bool isAllocatedScrollVewItem = false;

	void Start () {
		dm = SingletonMonoBehaviour<DataManager>.Instance;
		sm = SoundManager.Instance;

		// The level panel starts hidden so that Update can detect the first switch into level
		// select.
		objNGUIPanelLevel.SetActive(false);
	}
	

	private void InitScrollViewItems() {
		isAllocatedScrollVewItem = true;

		// スクロールビュー
		UIScrollView uiScrollView = objNGUIScrollView.GetComponent<UIScrollView>();
		UIPanel uiPanel = objNGUIScrollView.GetComponent<UIPanel>();


		// グリッド
		GameObject gameobjGrid = new GameObject("Grid");
		gameobjGrid.transform.parent = objNGUIScrollView.transform;
		gameobjGrid.transform.localScale = Vector3.one;

		UIGrid gridGrid= gameobjGrid.AddComponent<UIGrid>();

		Vector2 panelViewSize = uiPanel.GetViewSize();
		int maxItems = 4;		// ラインアイテム数
		// Cells are square, with four across the panel's view width; for example, a width of 640
		// gives 160 by 160 cells.
		gridGrid.cellHeight = gridGrid.cellWidth = panelViewSize.x / maxItems;
		gridGrid.maxPerLine = maxItems;
		gridGrid.pivot = UIWidget.Pivot.Top;


		// Holds one character per level, read by index below; it needs at least MAX_LEVEL
		// characters or Substring throws.
		string results = dm.GetALLResult();
		int totalStars = 0;

		for(int i=0; i<dm.MAX_LEVEL; i++) {
			// ボタンを生成してグリッドにアタッチ
			GameObject gameobjButtonLevel = Instantiate(prefabNGUIButtonLevel) as GameObject;
			gameobjButtonLevel.name = "ButtonLevel-" + (i+1).ToString();

			gameobjButtonLevel.transform.parent = gameobjGrid.transform;
			gameobjButtonLevel.transform.localScale = Vector3.one;

			ButtonLevel scriptButtonLevel = gameobjButtonLevel.GetComponent<ButtonLevel>();
			scriptButtonLevel.SetLevel(i+1);

			// ボタン設定処理
			// ドラッグビューにスクロールビューを設定
			UIDragScrollView uiDragScrollView = gameobjButtonLevel.GetComponentInChildren<UIDragScrollView>();
			uiDragScrollView.scrollView = uiScrollView;

			// 星の獲得数に合わせて星を点灯
			string result = results.Substring(i, 1);
			GameObject gameStar1 = gameobjButtonLevel.transform.FindChild("Star1").gameObject;
			GameObject gameStar2 = gameobjButtonLevel.transform.FindChild("Star2").gameObject;
			GameObject gameStar3 = gameobjButtonLevel.transform.FindChild("Star3").gameObject;

			gameStar1.SetActive(false);
			gameStar2.SetActive(false);
			gameStar3.SetActive(false);

			// "-" disables the level's button, "0" lights no stars, and "1" to "3" light that many
			// stars and add them to the total. For example, "31-" lights three stars and one star,
			// disables level 3 and totals 4.
			switch (result) {
			case "-":
				// 無効化
				GameObject gameButton = gameobjButtonLevel.transform.FindChild("Button").gameObject;
				UIButton uiButton = gameButton.GetComponent<UIButton>();
				uiButton.isEnabled = false;
				break;

			case "0":
				// パーフェクトできてない。星出さない。
				break;

			case "1":
				gameStar1.SetActive(true);
				totalStars += 1;
				break;

			case "2":
				gameStar1.SetActive(true);
				gameStar2.SetActive(true);
				totalStars += 2;
				break;

			case "3":
				gameStar1.SetActive(true);
				gameStar2.SetActive(true);
				gameStar3.SetActive(true);
				totalStars += 3;
				break;

			default:
				break;
			}
		}

		// Appends one full row of dummy sprites after the level buttons.
		for(int i=0; i<maxItems; i++) {
			GameObject gameobjDummy = Instantiate(prefabNGUISpriteDummy) as GameObject;
			gameobjDummy.transform.parent = gameobjGrid.transform;
			gameobjDummy.transform.localScale = Vector3.one;
		}


		UILabel uiLabelTotalStars = objNGUILabelTotalStars.GetComponent<UILabel>();
		uiLabelTotalStars.text = totalStars.ToString();
	}


	IEnumerator ResetScrollViewPosition(float waitTime) {
		yield return new WaitForSeconds(waitTime);

		UIScrollView scriptScrollView = objNGUIScrollView.GetComponent<UIScrollView>();
		scriptScrollView.ResetPosition();	// スクロールビューを推奨位置に移動
	}

	
	
	void Update () {

		// Acts only on changes: it shows the panel when the flag turns on while the panel is
		// hidden, and hides it when the flag turns off while it is shown.
		if(!objNGUIPanelLevel.activeSelf) {
			if(dm.isLevelSelect) {
				// レベルセレクトパネルが非アクティブでレベルセレクト状態になったら表示する
				objNGUIPanelLevel.SetActive(true);
				objNGUIPanelTitle.SetActive(false);

				// ボタンの動的生成
				if(!isAllocatedScrollVewItem) {
					// Later entries reuse the existing buttons, so their stars and the total come
					// from the results read at the first build.
					InitScrollViewItems();
				}

				// 1フレーム待つだけだと位置がリセットされない場合(たまに1のみ表示されたままになっている場合)があるので時間をあける
				StartCoroutine(ResetScrollViewPosition(0.01f));
			}
		}
		else {
			if(!dm.isLevelSelect) {
				// レベルセレクトパネルがアクティブでレベルセレクト状態でなくなったら非表示にする
				objNGUIPanelLevel.SetActive(false);
				objNGUIPanelTitle.SetActive(true);
			}
		}
		
	}


	public void PushStartButton() {
		// Only sets the flags; Update shows the level panel on its next run.
		sm.PlaySE(0);

		dm.isLevelSelect = true;
		dm.isTitle = false;
	}

	public void PushHomeButton() {
		// Clears level select so that Update restores the title panel, then opens the title web
		// view.
		sm.PlaySE(1);

		dm.isLevelSelect = false;
		dm.isTitle = true;

		dm.ShowWebViewForTitle();
	}
}
