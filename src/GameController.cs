/*
 * Plays one grid-maze level in Unity: Start gets the level string from dm, spawns walls, warps,
 * keys, doors, pickups and the player from its characters, builds the NGUI minimap and wide-map
 * cells, and rebuilds a suspended session when one is waiting. The public Check methods match the
 * player's x and z exactly against objects to warp, open doors, end the level or move pickups into
 * a 15-slot item bar. Update drives the level timer and item countdowns. mapData is shared: cells
 * turn into mark characters as they are seen, both maps draw from it, and OnApplicationPause saves
 * it with the session.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;


public class GameController : MonoBehaviour
{
	/// <summary>
	/// Seconds of freeze the time-stop item gives. Update counts fStopTimeTimer down from it and
	/// divides by it for the item's progress bar, so 5 s left shows 5 / 20 = 0.25.
	/// </summary>
	private const int STOPTIME = 20;
	/// <summary>
	/// Seconds the dash item lasts. fDushTimer counts down from it and is divided by it for the
	/// bar, so 15 s left shows 0.75.
	/// </summary>
	private const int SPEEDUPTIME = 20;

	public ImobaNativeGameEnd imobaNative;//アフィリエイト

    // T-BOX image
    public GameObject objTBox;

	// Use this for initialization
	public GameObject objNGUILabelLevel;
	/// <summary>
	/// Filled by SetStarSecLabel with the two star thresholds as m:ss, after InitMapData has scaled
	/// them.
	/// </summary>
	public UILabel lblStar3Sec;
	public UILabel lblStar2Sec;
	
	// wall prefab
	public GameObject objMazeBase;
	public GameObject prefabWall;
	
	
	// player prefab
	public GameObject objPlayer;
	public GameObject objStartLabel;
	
	// prefab
	public GameObject[] prefabTreasures;
	/// <summary>
	/// Indexed by warp digit minus 2, so cells '2' to '9' use entries 0 to 7; the array needs eight
	/// prefabs for every digit to resolve.
	/// </summary>
	public GameObject[] prefabBidirectionalWarp;
	/// <summary>
	/// Indexed by entry letter, 'a' to 'f' as 0 to 5; every exit letter 'A' to 'F' shares the
	/// single prefabOneWayWarpOut.
	/// </summary>
	public GameObject[] prefabOneWayWarpIn;
	public GameObject prefabOneWayWarpOut;
	public GameObject prefabKey;
	public GameObject prefabDoor;
	public GameObject prefabMarker;
	public GameObject prefabMark;
	public GameObject prefabLookDown;
	public GameObject prefabTimeStop;
	public GameObject prefabDash;
	public GameObject prefabMap;
	public GameObject prefabWarp;
	/// <summary>
	/// Planted-flag prefabs, indexed by the flag key's position in "pqr": p is 0, q is 1, r is 2.
	/// </summary>
	public GameObject[] prefabSetWarp;
	public GameObject prefabGoal;
	
	// meteral
	public Material[] matWall;
	public Material[] matFloor;
	/// <summary>
	/// Indexed by marker number 0 to 6, the digit in names such as SetMaker3; SetXMarkMaterial
	/// applies it to the placed mark.
	/// </summary>
	public Material[] matXMark;
	public Material[] matDoorMark;
	/// <summary>
	/// Indexed 0 to 3 for key letters h, i, j, k; matDoorMark uses the same order for door letters
	/// H, I, J, K, so each key's colour matches its door.
	/// </summary>
	public Material[] matKeyColor;
	/// <summary>
	/// Indexed by marker number, both for level markers numbered in creation order and for restored
	/// markers whose digit is parsed from their names.
	/// </summary>
	public Material[] matMarkerColor;
	/// <summary>
	/// Indexed 0 to 2 for floor flags p, q, r.
	/// </summary>
	public Material[] matWarpItemFlag;
	
	// floor object
	public GameObject objFloor;
		
	// help label
	public GameObject objNGUIHelpMapLabel;
	public GameObject objNGUIHelpItemLabel;
	public GameObject objNGUIHelpForward;
	public GameObject objNGUIHelpTurn;
	public GameObject objNGUIHelpBack;
    public GameObject objNGUIPanelCtrlButtons;
	/// <summary>
	/// Tutorial hint switches, all false at start. CheckHelp and StartGame flip them as the player
	/// reaches certain cells, and ShowHelpLabel copies them onto the labels.
	/// </summary>
	private bool isShownHelpItemLabel;
	private bool isShownHelpForward;
	private bool isShownHelpTurn;
	private bool isShownHelpBack;
	
	// item object
	private GameObject objMakeMap;
	private GameObject objLookDown;
	private GameObject objDash;
	private GameObject objTimeStop;
	private GameObject objTreasure;
	public GameObject objGrid;
	/// <summary>
	/// Two ends of each two-way warp pair, slot k holding digit k + 2; the first cell found for a
	/// digit fills objBidirectionalWarp1 and later ones fill objBidirectionalWarp2.
	/// </summary>
	private GameObject[] objBidirectionalWarp1;
	private GameObject[] objBidirectionalWarp2;
	/// <summary>
	/// Entry warps keyed by lowercase letter. Exits in objOneWayWarpOut are keyed by the uppercase
	/// of the same letter, which is how CheckOneWayWarp pairs them.
	/// </summary>
	private Hashtable objOneWayWarpIn;
	private Hashtable objOneWayWarpOut;
	/// <summary>
	/// Flags still lying in the maze, keyed p, q or r. CheckWarpItem moves a picked-up one into
	/// objItemFlagItems as its bar button. Both tables use Hashtable.Add, which throws on a key
	/// already present, so each flag key is picked up once per level.
	/// </summary>
	private Hashtable objItemFlags;
	private Hashtable objItemFlagItems;
	/// <summary>
	/// Flags the player has planted, keyed p, q or r. IsSetWarp reads it to refuse a second plant
	/// on an occupied cell.
	/// </summary>
	private Hashtable objSetFlags;
	/// <summary>
	/// Keys and doors keyed by their letter. The indexer overwrites, so a second cell with the same
	/// letter replaces the earlier object in the table while the earlier instance stays in the
	/// scene.
	/// </summary>
	private Hashtable objKeys;
	private Hashtable objDoors;
	/// <summary>
	/// Level markers still on the floor, named "Marker" plus a digit that CheckMarker reads back.
	/// objSetMarkers holds the marks the player placed, keyed by that digit.
	/// </summary>
	private ArrayList objMarkers;
	private Hashtable objSetMarkers;
	
	public UIRoot root;
	public UIScrollView itemScrollView;
	public GameObject itemScrollViewContener;
	
	// item prefab
	public GameObject prefabItemTimeStop;
	public GameObject prefabItemDash;
	public GameObject prefabItemLookDown;
	public GameObject prefabItemMarker;
	public GameObject prefabItemWarp;
	public GameObject prefabItemWarpArrow;
	public GameObject prefabItemKey;
	
	// item parent
	public GameObject[] itemPanels;
	
	/// <summary>
	/// Item bar slots, one per entry of itemPanels; null means free. An item's GameObject name is
	/// its identity: RemoveItem, GetItem and ChangeItem find it by name, and OnApplicationPause
	/// saves the names in slot order, so Start rebuilds slot i from dm.itemStrings[i].
	/// </summary>
	private GameObject[] items;
	private int iItemCount = 15;
	/// <summary>
	/// Screen width in NGUI units at the root's manual height; Start sets it and sizes both maps
	/// from it.
	/// </summary>
	public int iScreenSizeWidth;
	
	// 制限時間表示
	public UILabel timerLable;
	/// <summary>
	/// Seconds played, shown as m:ss.t. It does not advance while bStopedTimer is set or the
	/// time-stop item runs.
	/// </summary>
	private float timer; // 制限時間測定用
	/// <summary>
	/// Set before the first tap, while paused and after the goal; Update returns at once while it
	/// holds.
	/// </summary>
	private bool bStopedTimer;
	/// <summary>
	/// Set by PushPause and cleared by PushPopupRestart. It blocks the start tap, opening the wide
	/// map and a second pause, and it is written into the save as the pause field.
	/// </summary>
	private bool bPause;
  
	// goal popup
	public UISprite goalPopup;
	public GameObject objResultStar1;
	public GameObject objResultStar2;
	public GameObject objResultStar3;
	public GameObject objLabelLevelClear;
	public GameObject objTimerLableForResult;
	public GameObject objPanelButtons;
	
	// stop popup
	public UISprite stopPopup;

	// Minimap widget
	public UIWidget widgetMiniMap;
	
	// Minimap button
	public UIButton mapButton;

	// Minimap pixel prefab
	public UISprite mapPixelPrefab;
	/// <summary>
	/// 11 by 11 minimap cells indexed [row, column], row 0 at the top; RefreshMap repaints their
	/// sprite names around the player.
	/// </summary>
	public UISprite[,] mapPixels;
	public UISprite mapPlayerPixel;
	
	/// <summary>
	/// Level grid indexed [row, column], where row is the z cell and column the x cell. It starts
	/// with the level characters, and cells are rewritten to the mark strings below as they are
	/// revealed; the save stores it row by row.
	/// </summary>
	public string[,] mapData;
	/// <summary>
	/// Minimap side in cells. With 11, the player's cell is index 5 and five cells show on each
	/// side.
	/// </summary>
	private int iMapWidthPixelCount = 11;
	
	private int mapX;
	private int mapY;
	/// <summary>
	/// Side of the square level, returned by dm.GetMapData. The level string is read as iCol rows
	/// of iCol characters, so index i is row i / iCol and column i % iCol.
	/// </summary>
	public int iCol;
	private int iMapWidth;
	
	public UIWidget mapPop;
	/// <summary>
	/// iCol by iCol cells of the wide map, each popupMapWidth units square.
	/// </summary>
	public UISprite[,] mapPopupPixels;
    public UISprite mapPopupPlayerPixelPrefab;
	private UISprite objMapPopupPlayerPixel;
    public UISprite mapPopupPixelPrefab;
    /// <summary>
    /// True while the wide map is open; EndMapAnimation reads it to decide whether the minimap
    /// comes back.
    /// </summary>
    public bool bShowWideMap = false;

    /// <summary>
    /// Mark strings stored in mapData for revealed cells. The map drawers compare against them to
    /// pick sprites. Each must stay a single character distinct from the level characters, because
    /// MarkMap tells seen from unseen cells by them, and the save reads the grid back one character
    /// per cell.
    /// </summary>
    private string sMarkRoad = "*"; // エディター文字化け調整 半角スペースは正規表現のエスケープ文字
    private string sMarkWall = "-";
    /// <summary>
    /// Road shown by the map item but not yet visited. It is drawn as "UnknownRoad" and becomes
    /// sMarkRoad once MarkMap reaches it.
    /// </summary>
    private string sMarkUseItemRoad = "+";
	/// <summary>
	/// Marks for the seven pens in marker-number order 0 to 6: red, blue, green, cyan, magenta,
	/// yellow, orange.
	/// </summary>
	private string sMarkingRed = "<";
	private string sMarkingBlue = ">";
	private string sMarkingGreen = "=";
	private string sMarkingCyan = "~";
	private string sMarkingMagenta = "¥";
	private string sMarkingYellow = "[";
	private string sMarkingOrange = "]";
	
  // Item
  private bool bUseStopItem = false;  // 制限時間停止のアイテムを使用したか
  /// <summary>
  /// Counts down from STOPTIME while bUseStopItem is set. When it goes below zero, its overshoot is
  /// added back to timer. It is saved and restored with the session.
  /// </summary>
  private float fStopTimeTimer;       // 停止した時間
  private bool bUseDashItem = false; // ダッシュのアイテムを使用したか
  /// <summary>
  /// Counts down from SPEEDUPTIME while bUseDashItem is set. Below zero, Update calls
  /// Player.EndDash and removes the bar item.
  /// </summary>
  private float fDushTimer;           // ダッシュ50％オフの時間
  public GameObject objLookDownItem;         // 下方監視アイテム
  /// <summary>
  /// Numbers level markers in creation order for their names and colours, so the count of V cells
  /// in a level is bounded by the length of matMarkerColor.
  /// </summary>
  private int iMarkerNumber = 0;                   // 使用したマーカーアイテムの数
  private GameObject objGoal;
  
  /// <summary>
  /// Half the coordinates of the last cell InitMapData visits, which is the floor's middle for a
  /// square grid. InitFloor reads it, so InitMapData must run first.
  /// </summary>
  private Vector2 v2FloorCenter;
  /// <summary>
  /// Raw level string from dm.GetMapData. A restored door reads its neighbours from it rather than
  /// from mapData, whose cells may already hold marks.
  /// </summary>
  private string sMapData = string.Empty;	// 解析するマップデータ文字列

  /// <summary>
  /// Star thresholds in seconds, after the bonus scaling. A finish time above iStar2Sec earns one
  /// star and a time above iStar3Sec earns two; otherwise the player gets three, so iStar3Sec is
  /// the tighter limit.
  /// </summary>
  private int iStar2Sec;
  private int iStar3Sec;
  /// <summary>
  /// Label colour from before a freeze turns it red; Update restores it when the freeze ends.
  /// </summary>
  private Color colorTimeLabelTmp;
  /// <summary>
  /// Set on touching the treasure. CheckGoal passes it on to dm.SetGetTreasure only when the level
  /// is cleared.
  /// </summary>
  private bool haveTreasure = false;
 
  /// <summary>
  /// DataManager singleton, fetched first in Start; every later step reads level data, counters or
  /// flags from it.
  /// </summary>
  private DataManager dm;
  private SoundManager sm;

  /// <summary>
  /// Player arrow over the minimap's middle cell. RefreshMap turns it only in the mode where the
  /// map does not rotate.
  /// </summary>
  private UISprite spPlayerPixel;

  /// <summary>
  /// READY waits for the first tap, PLAYING accepts play, and RESULT follows the goal. The save
  /// writes them as 1, 2 and 3.
  /// </summary>
  private enum GameState
  {
    READY,
    PLAYING,
    RESULT
  }
  private GameState state;
	
	/// <summary>
	/// Subscribes the tap that starts the level. On_SimpleTap is reached through the class name, so
	/// it is a static event that would keep this handler after the object is gone. OnDisable and
	/// OnDestroy both remove it, and removing an absent handler does nothing, so calling both is
	/// harmless.
	/// </summary>
	void OnEnable ()
	{
		EasyTouch.On_SimpleTap += On_SimpleTap;
	}
	
	void OnDisable ()
	{
		UnsubscribeEvent();
	}
	
	void OnDestroy ()
	{
		UnsubscribeEvent();
	}
	
	void UnsubscribeEvent()
	{
		EasyTouch.On_SimpleTap -= On_SimpleTap;
	}

	/****************************** Unity イベント FUNCTION ******************************/
    void Start ()
    {
		dm = SingletonMonoBehaviour<DataManager>.Instance;
		sm = SoundManager.Instance;
		
		state = GameState.READY;
		// Counts this attempt; daily mode also bumps playCntDailyAfterRun, which ShowInste
		// compares with 1.
		dm.iPlayCount++;
		if (dm.isDailyMode) {
			dm.playCntDailyAfterRun++;
		}

		dm.isTitle = false;
		
		// Both item countdowns start full. A restored session overwrites them below from the saved
		// remaining times.
		fStopTimeTimer = STOPTIME;
		fDushTimer = SPEEDUPTIME;
		objTBox.SetActive(false);
		// Eight slots cover warp digits 2 to 9.
		objBidirectionalWarp1 = new GameObject[8];
		objBidirectionalWarp2 = new GameObject[8];
		objOneWayWarpIn = new Hashtable();
		objOneWayWarpOut = new Hashtable();
		objKeys = new Hashtable();
		objDoors = new Hashtable();
		objMarkers = new ArrayList();
		iMarkerNumber = 0;
		objItemFlags = new Hashtable();
		objItemFlagItems = new Hashtable();
		objSetFlags = new Hashtable();
		objSetMarkers = new Hashtable();
		items = new GameObject[iItemCount];
		// itemScrollViewContenerの再配置
		InitScrollViewItems();
        SetLevelLabel();
		// InitMapData sets iCol, the star thresholds and v2FloorCenter, so InitFloor,
		// SetStarSecLabel and the map arrays below must follow it.
		InitMapData();
		InitFloor();
        //Timer initial
        bStopedTimer = true;
        // The timer stays stopped until the first tap runs On_SimpleTap, or until a restored
        // PLAYING session resumes below.
        timer = 0.0f;
		SetStarSecLabel();
		// Keeps the label colour so Update can undo a freeze's red tint.
		colorTimeLabelTmp = new Color(timerLable.color.r, timerLable.color.g, timerLable.color.b);
		haveTreasure = false;
		
		// Minimap
		mapButton.isEnabled = false;
		UISprite mm = mapButton.GetComponent<UISprite>();
        // Converts the screen width to NGUI units for the root's fixed height. A 1080×1920 screen
        // with manualHeight 1280 gives 1080·1280 / 1920 = 720; the arithmetic is integer, so the
        // division already truncates.
        iScreenSizeWidth = Mathf.FloorToInt(Screen.width * root.manualHeight / Screen.height);
        Debug.Log("iScreenSizeWidth:" + iScreenSizeWidth.ToString());
        // The minimap takes a quarter of that width, rounded up to whole cells: 720 / 4 = 180, 180
        // / 11 = 16 by integer division with remainder 4, so unit becomes 17 and iMapWidth becomes
        // 17·11 = 187. The 11 cells then fill the widget exactly.
        iMapWidth = iScreenSizeWidth / 4;
        float unit = iMapWidth / iMapWidthPixelCount;
        int remainder = iMapWidth % iMapWidthPixelCount;
        if (0 < remainder) {
            unit++;
            iMapWidth = (int)unit * iMapWidthPixelCount;
        }
		// The map button and minimap widget get the same square, iMapWidth wide and starting 100
		// units down; the button is drawn half transparent.
		mm.leftAnchor.absolute = -iMapWidth;
		mm.rightAnchor.absolute = 0;
		mm.topAnchor.absolute = -100;
		mm.bottomAnchor.absolute = -100 - iMapWidth;
		mm.alpha = 0.5f;
		
		widgetMiniMap.leftAnchor.absolute = -iMapWidth;
		widgetMiniMap.rightAnchor.absolute = 0;
		widgetMiniMap.topAnchor.absolute = -100;
		widgetMiniMap.bottomAnchor.absolute = -100 - iMapWidth;
		
		mapPixels = new UISprite[iMapWidthPixelCount, iMapWidthPixelCount];
        mapPopupPixels = new UISprite[iCol, iCol];
		// Cell (i, j) spans x from j·unit to (j+1)·unit and y from −i·unit to −(i+1)·unit, so row
		// 0 is at the top. With unit 17, cell (2, 3) covers x 51 to 68 and y −34 to −51.
		for (int i = 0; i < iMapWidthPixelCount; i++) {
			for (int j = 0; j < iMapWidthPixelCount; j++) {
				UISprite pixel = Instantiate(mapPixelPrefab) as UISprite;
				pixel.gameObject.transform.parent = widgetMiniMap.gameObject.transform;
				pixel.gameObject.transform.localScale = new Vector3(1f, 1f ,1f);
				pixel.enabled = true;
			    int left = (int)(j * unit);
				int right = (int)((j+1) * unit);
				int top = (int)(-i * unit);
				int bottom = (int)(-(i+1) * unit);
				pixel.leftAnchor.absolute = left;
				pixel.rightAnchor.absolute = right;
				pixel.topAnchor.absolute = top;
				pixel.bottomAnchor.absolute = bottom;
				mapPixels[i, j] = pixel;
				
				// The middle cell (5, 5) also gets the player arrow with the same rect, created
				// after that cell's own sprite.
				if ( i == (iMapWidthPixelCount / 2) && j == (iMapWidthPixelCount / 2) ) {
		            spPlayerPixel = Instantiate(mapPlayerPixel) as UISprite;
					spPlayerPixel.gameObject.transform.parent = widgetMiniMap.gameObject.transform;
					spPlayerPixel.gameObject.transform.localScale = new Vector3(1f, 1f ,1f);
					spPlayerPixel.enabled = true;
					spPlayerPixel.name = "PlayerPixel";
					spPlayerPixel.leftAnchor.absolute = left;
					spPlayerPixel.rightAnchor.absolute = right;
					spPlayerPixel.topAnchor.absolute = top;
					spPlayerPixel.bottomAnchor.absolute = bottom;
				}

				// Reapplies the anchors so the new absolute offsets take effect.
				pixel.ResetAnchors();
                pixel.UpdateAnchors();
			}
		}
		// Hides the templates so only the copies show.
		mapPixelPrefab.gameObject.SetActive(false);
		mapPlayerPixel.gameObject.SetActive(false);

        // Wide-map cells are iScreenSizeWidth / iCol units square, and the popup's top and bottom
        // offsets are set to half the grid height. With 720 and iCol 21, cells are 34 units, the
        // grid is 714, top is +357 and bottom is −357.
        int popupMapWidth = iScreenSizeWidth / iCol;
        int popupMapWidthTotal = popupMapWidth * iCol;
        int leftTopAnchorPos = popupMapWidthTotal / 2;
        int rightBottomAnchorPos = popupMapWidthTotal - leftTopAnchorPos;
        mapPop.topAnchor.absolute = leftTopAnchorPos;
        mapPop.bottomAnchor.absolute = -rightBottomAnchorPos;

        for (int i = 0; i < iCol; i++) {
			for (int j = 0; j < iCol; j++) {
				UISprite pixel = Instantiate(mapPopupPixelPrefab) as UISprite;
				pixel.gameObject.transform.parent = mapPop.gameObject.transform;
				pixel.gameObject.transform.localScale = new Vector3(1f, 1f ,1f);
                pixel.leftAnchor.absolute = j*popupMapWidth;
                pixel.rightAnchor.absolute = (j+1)*popupMapWidth;
                pixel.topAnchor.absolute = -i*popupMapWidth;
                pixel.bottomAnchor.absolute = -(i+1)*popupMapWidth;
				mapPopupPixels[i, j] = pixel;

                // The wide map's player marker starts on cell (5, 5), and depth 9 keeps it above
                // the cells; ClickMap runs RefreshMapPopup, which moves it onto the player's cell
                // before the popup opens.
                if ( i == (iMapWidthPixelCount / 2) && j == (iMapWidthPixelCount / 2) ) {
                    objMapPopupPlayerPixel = Instantiate(mapPopupPlayerPixelPrefab) as UISprite;
				    objMapPopupPlayerPixel.gameObject.transform.parent = mapPop.gameObject.transform;
				    objMapPopupPlayerPixel.gameObject.transform.localScale = new Vector3(1f, 1f ,1f);
				    objMapPopupPlayerPixel.enabled = true;
					objMapPopupPlayerPixel.name = "PopupPlayerPixel";
					objMapPopupPlayerPixel.leftAnchor.absolute = j*popupMapWidth;
					objMapPopupPlayerPixel.rightAnchor.absolute = (j+1)*popupMapWidth;
					objMapPopupPlayerPixel.topAnchor.absolute = -i*popupMapWidth;
					objMapPopupPlayerPixel.bottomAnchor.absolute = -(i+1)*popupMapWidth;
                    objMapPopupPlayerPixel.depth = 9;
                    mapPopupPlayerPixelPrefab.gameObject.SetActive(false);
                }

				pixel.ResetAnchors();
                pixel.UpdateAnchors();
			}
		}

		// 最初の項目を表示
		itemPanels[0].SetActive(true);
		// 中央に来るようにリポジション
		itemScrollView.ResetPosition();

		//data from loading
		if (dm.bLoadFrag) {
		  //タイマーの復帰
		  timer = dm.fTime;
		  // Timer text is m:ss.t. For 75.37 s, 75 gives "1:15" and the tenths (0.37·10) give 3, so
		  // the label reads "1:15.3".
		  int iTm = (int)timer;
		  int iMinute = iTm / 60;
		  int iSecond = iTm % 60;
		  int iSSecond = (int)((timer % 1.0) * 10);
		  timerLable.text = iMinute + ":" + iSecond.ToString("D2") + "." + iSSecond.ToString("D1");
		  
		  //プレイヤーの位置
		  objPlayer.transform.localPosition = dm.vPosition;
		  //プレイヤーのアングル
		  objPlayer.transform.localEulerAngles = dm.vAngles;
				  
			//ゲームステート
			if (dm.state == 1) {
				// Saved state codes 1, 2 and 3 map back to READY, PLAYING and RESULT, matching
				// OnApplicationPause.
				state = GameState.READY;
			}
			else if (dm.state == 2) {
				state = GameState.PLAYING;
				// A session saved while paused comes back paused: the start label is hidden at
				// once and PushPause reopens the popup. Otherwise play resumes after StartGame's
				// 0.3 s wait, with the timer running.
				if (dm.bStop) {
					iTween.FadeTo(objStartLabel, iTween.Hash("alpha", 0, "time", 0.0f));
					PushPause();
				}
				else {
					StartCoroutine(StartGame(0.3f));
	        		bStopedTimer = false;
					iTween.FadeTo(objStartLabel, iTween.Hash("alpha", 0, "time", 0.3f));
				}
			}
			else if (dm.state == 3) {
				// Rebuilds the result screen as CheckGoal does, without the tweens, the score
				// report or the treasure commit.
				state = GameState.RESULT;
        		Destroy(itemScrollView.gameObject);
        		Destroy(itemScrollViewContener);
        		objResultStar1.SetActive(false);
        		objResultStar2.SetActive(false);
        		objResultStar3.SetActive(false);
				int iStar;
				// With iStar2Sec 60 and iStar3Sec 40, 65 s gives one star, 50 s gives two and 40 s
				// gives three, since only a time strictly above a threshold loses a star.
				if (iStar2Sec < timer) {
					iStar = 1;
        			objResultStar1.SetActive(true);
				}
				else if (iStar3Sec < timer) {
					iStar = 2;
        			objResultStar1.SetActive(true);
        			objResultStar2.SetActive(true);
				}
				else {
					iStar = 3;
        			objResultStar1.SetActive(true);
        			objResultStar2.SetActive(true);
        			objResultStar3.SetActive(true);
				}
        		bStopedTimer = true;
        		Player scriptPlayer = objPlayer.GetComponent<Player>();
        		scriptPlayer.bDisabled = true;
				dm.ClearOpenStage(dm.iCurrentLevel, iStar);
				goalPopup.gameObject.SetActive(true);

				// The last level has no Next button.
				if (dm.iCurrentLevel >= dm.MAX_LEVEL) {
					objPanelButtons.transform.FindChild("ButtonNext").gameObject.SetActive(false);
				}
       			UILabel timeLabel = objTimerLableForResult.GetComponent<UILabel>();
        		timeLabel.text = timerLable.text;
			}
			
			//マップデータの読み込み
			string loadMapData = dm.sMarkingMap;
			// Overwrites the grid InitMapData just filled with the saved one, so revealed cells
			// and placed colours come back. Character i goes to row i / iCol, column i % iCol;
			// with iCol 15, character 17 lands in row 1, column 2.
			for (int i=0; i<loadMapData.Length; i++) {
				mapData[(i/iCol),(i%iCol)] = loadMapData.Substring(i,1);
			}

      // 配置するアイテムを復元
      for (int i=0; i<iItemCount; i++) {
        // Each slot's saved name decides which item is rebuilt at the same index, and "-" is an
        // empty slot. The Substring offsets skip the prefix: "KeyItem" has 7 letters, "MarkerItem"
        // 10, "ItemWarpArrow" 13 and "ItemWarp" 8. "ItemWarpArrow" must be tested first, because
        // IndexOf also finds "ItemWarp" inside "ItemWarpArrowP".
        string sDat = dm.itemStrings[i];
        if (sDat == "-") {
          items[i]=null;
        } else if (sDat == "DashItem") {
          // An active dash or freeze resumes with its saved remaining time.
          fDushTimer = dm.fDashRemaing;
          bUseDashItem = true;
          CreateDashItem(i);
        } else if (sDat == "TimeStopItem") {
          fStopTimeTimer = dm.fStopRemaing;
          bUseStopItem = true;
          CreateTimeStopItem(i);
        } else if (sDat == "LookDownItem") {
          CreateLookDownItem(i);
        } else if (0<=sDat.IndexOf("KeyItem")) {
          CreateKeyItem(i, sDat.Substring(7, 1));
        } else if (0<=sDat.IndexOf("MarkerItem")) {
          CreateMarkerItem(i, sDat.Substring(10, 1));
        } else if (0<=sDat.IndexOf("ItemWarpArrow")) {
          CreateFlagArrowItem(i, sDat.Substring(13, 1));
        } else if (0<=sDat.IndexOf("ItemWarp")) {
          CreateFlagItem(i, sDat.Substring(8, 1));
        } 
      }
	  
      //設置したアイテムを復元(保存と同じく小数点は "." で読む)
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      // Parses with the invariant culture, matching the save, so "." is the decimal point even
      // where the device culture uses ","; the old culture is put back after the loop.
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      // Saved objects are 8-field records: name, x, y, z, three Euler angles and a flag. Most
      // kinds use only x and z (fields 1 and 3); planted flags also use the angles, and doors use
      // the flag, where "1" means open.
      for (int i=0; i<dm.sItems.Length; i+=8) {
        string key = dm.sItems[i];
		// Names are matched by substring, and the letter or digit follows the prefix. "ObjKeyh"
		// gives h at offset 6, "DoorH" gives H at 4, "Marker3" gives 3 at 6, "ItemWarpp" gives p
		// at 8, "SetMaker3" gives 3 at 8 and "SetFlagp" gives p at 7.
		if (0<=key.IndexOf("ObjKey")) {
          InitKey(key.Substring(6, 1), float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]));
        } else if (0<=key.IndexOf("Door")) {
		  bool bOpen = false;
          if (dm.sItems[i+7] == "1") {
            bOpen = true;
          } 
          // Door orientation is read from sMapData, the untouched level string.
          InitDoor(key.Substring(4, 1), float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]), sMapData, bOpen);
        } else if (key == "Dash") {
          InitDash(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]));
        } else if (key == "TimeStop") {
          InitTimeStop(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]));
        } else if (key == "MakeMap") {
          InitMakeMap(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]));
        } else if (key == "LookDown") {
          InitLookDown(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]));
        } else if (0<=key.IndexOf("Marker")) {
          InitMarker(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]), key.Substring(6, 1));
        } else if (0<=key.IndexOf("ItemWarp")) {
          InitItemWarp(key.Substring(8, 1), float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]));
        } else if (0<=key.IndexOf("SetMaker")) {
          MakeMarker(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]), key.Substring(8, 1));
        } else if (0<=key.IndexOf("SetMaker")) {
          MakeMarker(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]), key.Substring(8, 1));
        } else if (0<=key.IndexOf("SetFlag")) {
          // Planted flags get back their saved rotation, which the TapArrow handlers use as the
          // facing after a warp.
          MakeWarp(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]), new Vector3(float.Parse(dm.sItems[i+4]), float.Parse(dm.sItems[i+5]), float.Parse(dm.sItems[i+6])), key.Substring(7, 1));
        } else if (0<=key.IndexOf("Treasure")) {
          InitTresure(float.Parse(dm.sItems[i+1]), float.Parse(dm.sItems[i+3]));
        }
      }
      Thread.CurrentThread.CurrentCulture = culture;

    }
	
	// Clears the flag and the stored session after use, so the next Start of this scene builds a
	// fresh level and InitMapData spawns items again.
	dm.bLoadFrag = false;
	dm.RemoveLoadData();
    dm.RemoveDailyMazeData();
    mapPopupPixelPrefab.gameObject.SetActive(false);
    // Reveals the start cell's surroundings. The yaw is rounded and taken mod 360 because
    // RefreshMap handles only exact 0, 90, 180 and 270: 269.9997 rounds to 270, and 360 becomes 0.
    RefreshMap(Mathf.RoundToInt(objPlayer.transform.localEulerAngles.y) % 360, objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z);
    ShowHelpLabel();
    // Control buttons stay hidden until StartGame decides whether they are used.
    objNGUIPanelCtrlButtons.SetActive(false);

    // Requests an interstitial through dm, which ShowInste may show after a clear.
    RequestAdMobInste();
    dm.ShowAdGameHeader();
  }

  //操作説明非表示
  private void HideHelpLabel()
  {
    // Hides every tutorial label and the on-screen control buttons; CheckGoal, PushPause and
    // ClickMap call it when something covers the maze.
    objNGUIHelpMapLabel.SetActive(false);
    objNGUIHelpItemLabel.SetActive(false);
    objNGUIHelpForward.SetActive(false);
    objNGUIHelpTurn.SetActive(false);
    objNGUIHelpBack.SetActive(false);
    objNGUIPanelCtrlButtons.SetActive(false);
  }
  
  //操作説明表示
  private void ShowHelpLabel()
  {
    //ボタン操作時
    if (dm.iCtrlFingBtn == 0)
    {
      // Level 1's movement labels are touched only when dm.iCtrlFingBtn is 0; with any other value
      // they keep their current state. The item hint belongs to level 9 and is off everywhere
      // else.
      if (dm.iCurrentLevel == 1) 
      {
        objNGUIHelpMapLabel.SetActive(true);
        objNGUIHelpForward.SetActive(isShownHelpForward);
        objNGUIHelpTurn.SetActive(isShownHelpTurn);
        objNGUIHelpBack.SetActive(isShownHelpBack);
      } 
      else 
      {
        objNGUIHelpMapLabel.SetActive(false);
        objNGUIHelpForward.SetActive(false);
        objNGUIHelpTurn.SetActive(false);
        objNGUIHelpBack.SetActive(false);
      }
    }
    //アイテム解説
    if (dm.iCurrentLevel == 9)
    {
      objNGUIHelpItemLabel.SetActive(isShownHelpItemLabel);
    }
    else
    {
      objNGUIHelpItemLabel.SetActive(false);
    }
  }
  
  /// <summary>
  /// Sets the item bar's drag collider to 75 units times dm.fScaleForGUI high, moves objGrid under
  /// the scroll view at the clip region's vertical centre, then resets the scroll position.
  /// </summary>
  private void InitScrollViewItems()
  {
    UIPanel uip = itemScrollView.GetComponent<UIPanel>();
    BoxCollider bc = itemScrollViewContener.GetComponent<BoxCollider>();
    UIWidget wg = itemScrollViewContener.GetComponent<UIWidget>();
    bc.size = new Vector3(wg.localSize.x, 75f * dm.fScaleForGUI, 1);

    objGrid.transform.parent = itemScrollView.transform; 
    objGrid.transform.localScale = itemScrollView.transform.localScale; 
    objGrid.transform.localPosition = new Vector3(0, uip.finalClipRegion.y, 0);
    itemScrollView.ResetPosition();
  }
  
  /// <summary>
  /// Daily mode shows the bare number; other levels show "Lv" first, e.g. "Lv12".
  /// </summary>
  private void SetLevelLabel()
  {
    UILabel lblLevel = objNGUILabelLevel.GetComponent<UILabel>();
    if (dm.isDailyMode) {
      lblLevel.text = dm.iCurrentLevel.ToString();
    }
    else {
      lblLevel.text = "Lv" + dm.iCurrentLevel.ToString();
    }
  }

  /// <summary>
  /// Formats the thresholds as m:ss, so 95 s gives "1:35" and 60 s gives "1:00".
  /// </summary>
  private void SetStarSecLabel()
  {
	int m = iStar2Sec / 60;
    int s = iStar2Sec - m * 60;
	int mm = iStar3Sec / 60;
    int ss = iStar3Sec - mm * 60;
	lblStar2Sec.text = m.ToString() + ":" + s.ToString("00");
	lblStar3Sec.text = mm.ToString() + ":" + ss.ToString("00");
  }

  /// <summary>
  /// Reads the level, spawns one object per cell character and fills mapData. Keys, doors, pickups,
  /// flags, markers and treasure are skipped when dm.bLoadFrag is set, because Start then recreates
  /// them from the saved records, reflecting what was collected or opened.
  /// </summary>
  private void InitMapData()
  {
	sMapData = string.Empty;
    int iAngle = 0;
	// dm.GetMapData returns the grid side and hands out the level string, the start facing in
	// quarter turns and the two star thresholds.
	iCol = dm.GetMapData(out sMapData, out iAngle, out iStar2Sec, out iStar3Sec);
	Debug.Log ("iStar2Sec:" + iStar2Sec.ToString() + "iStar3Sec:" + iStar3Sec.ToString());
	// Each bonus loosens both thresholds by 10%: two bonuses give ×1.2, so 50 s becomes 60 s. The
	// cast truncates, so 45·1.3 = 58.5 becomes 58.
	float bonusMagnification = 1 + (dm.numOfWasabiBonus * 0.1f);
	iStar2Sec = (int)(iStar2Sec * bonusMagnification);
	iStar3Sec = (int)(iStar3Sec * bonusMagnification);
	mapData = new string[iCol, iCol];
    float x = 0;
    float z = 0;
    for (int i = 0; i < sMapData.Length; ++i) {
      // Cell centres: column i % iCol sets x and row i / iCol sets z, spaced dm.BLOCK_SIZE apart
      // and offset by dm.BLOCK_SIZE_2. If BLOCK_SIZE were 4 and BLOCK_SIZE_2 were 2, index 17 with
      // iCol 15 would be column 2, row 1, at x 10, z 6. GetMapPositionFromPosition inverts this.
      x = dm.BLOCK_SIZE_2 + dm.BLOCK_SIZE * (i % iCol);
      z = dm.BLOCK_SIZE_2 + dm.BLOCK_SIZE * (i / iCol);
	  string key = sMapData.Substring(i, 1);
	  mapData[(i/iCol),(i%iCol)] = key;
	  switch (key) {
      case "1":
        InitWall(i, x, z);
        break;
      case "S":
        // The start facing is the quarter-turn count times 90, so 3 gives 270.
        InitPlayer(x, z, 90 * iAngle);
        break;
	  case "G":
        InitGoal(x, z);
        break;
      // Digits 2 to 9 mark the two ends of a two-way warp.
      case "2":
        InitBidirectionalWarp(2, x, z);
        break;
      case "3":
        InitBidirectionalWarp(3, x, z);
        break;
      case "4":
        InitBidirectionalWarp(4, x, z);
        break;
      case "5":
        InitBidirectionalWarp(5, x, z);
        break;
      case "6":
        InitBidirectionalWarp(6, x, z);
        break;
      case "7":
        InitBidirectionalWarp(7, x, z);
        break;
      case "8":
        InitBidirectionalWarp(8, x, z);
        break;
      case "9":
        InitBidirectionalWarp(9, x, z);
        break;
      // Letters a to f are one-way entries; A to F are the matching exits.
      case "a":
        InitOneWayWarpIn(key, x, z);
        break;
      case "b":
        InitOneWayWarpIn(key, x, z);
        break;
      case "c":
        InitOneWayWarpIn(key, x, z);
        break;
      case "d":
        InitOneWayWarpIn(key, x, z);
        break;
      case "e":
        InitOneWayWarpIn(key, x, z);
        break;
      case "f":
        InitOneWayWarpIn(key, x, z);
        break;
      case "A":
        InitOneWayWarpOut(key, x, z);
        break;
      case "B":
        InitOneWayWarpOut(key, x, z);
        break;
      case "C":
        InitOneWayWarpOut(key, x, z);
        break;
      case "D":
        InitOneWayWarpOut(key, x, z);
        break;
      case "E":
        InitOneWayWarpOut(key, x, z);
        break;
      case "F":
        InitOneWayWarpOut(key, x, z);
        break;
      case "h":
        if (!dm.bLoadFrag) InitKey(key, x, z);
        break;
      case "i":
        if (!dm.bLoadFrag) InitKey(key, x, z);
        break;
      case "j":
        if (!dm.bLoadFrag) InitKey(key, x, z);
        break;
      case "k":
        if (!dm.bLoadFrag) InitKey(key, x, z);
        break;
      case "H":
        if (!dm.bLoadFrag) InitDoor(key, x, z, sMapData);
        break;
      case "I":
        if (!dm.bLoadFrag) InitDoor(key, x, z, sMapData);
        break;
      case "J":
        if (!dm.bLoadFrag) InitDoor(key, x, z, sMapData);
        break;
      case "K":
        if (!dm.bLoadFrag) InitDoor(key, x, z, sMapData);
        break;
      case "Y":
        if (!dm.bLoadFrag) InitDash(x, z);
        break;
      case "Z":
        if (!dm.bLoadFrag) InitTimeStop(x, z);
        break;
      case "X":
        if (!dm.bLoadFrag) InitMakeMap(x, z);
        break;
      case "W":
        if (!dm.bLoadFrag) InitLookDown(x, z);
        break;
      case "V":
        if (!dm.bLoadFrag) InitMarker(x, z);
        break;
      case "p":
        if (!dm.bLoadFrag) InitItemWarp(key, x, z);
        break;
      case "q":
        if (!dm.bLoadFrag) InitItemWarp(key, x, z);
        break;
      case "r":
        if (!dm.bLoadFrag) InitItemWarp(key, x, z);
        break;
	  case "T":
        if (!dm.bLoadFrag) InitTresure(x, z);
        break;

      }
    }
    // Uses x and z of the last cell visited, so for a full square grid this is half of the far
    // corner's centre. With an empty string, both are 0.
    v2FloorCenter = new Vector2(x/2, z/2);
  }

  /// <summary>
  /// Puts a block-sized cube on the cell, named with its string index; RefreshMap's raycast
  /// recognises walls by "Wall" in the name.
  /// </summary>
  private void InitWall(int idx, float fX, float fZ)
  {
    GameObject wall = Instantiate(prefabWall) as GameObject;
    wall.transform.parent = objMazeBase.transform;
    wall.name = "Wall " + idx;
    wall.transform.localScale = new Vector3(dm.BLOCK_SIZE, dm.BLOCK_SIZE, dm.BLOCK_SIZE);
    wall.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    // マテリアル
    int m = 0;
    // Daily mode cycles materials per level; with 4 materials, level 6 uses 6 % 4 = 2. Normal
    // levels keep one material for matWall.Length levels in a row, so levels 8 to 11 all use (8 /
    // 4) % 4 = 2, and level 16 wraps back to 0.
    if (dm.isDailyMode) {
      m = dm.iCurrentLevel % matWall.Length;
    }
    else {
      m = (dm.iCurrentLevel / matWall.Length) % matWall.Length;
    }
    wall.transform.renderer.material = matWall[m];
  }
    
  /// <summary>
  /// The floor follows the walls' material rule and is centred from v2FloorCenter, keeping its own
  /// height.
  /// </summary>
  private void InitFloor()
  {
    int m = 0;
    if (dm.isDailyMode) {
      m = dm.iCurrentLevel % matFloor.Length;
    }
    else {
      m = (dm.iCurrentLevel / matFloor.Length) % matFloor.Length;
    }
    objFloor.transform.renderer.material = matFloor[m];
    Vector3 floorPosition = objFloor.transform.localPosition;
    floorPosition.x = v2FloorCenter.x;
    floorPosition.z = v2FloorCenter.y;
    objFloor.transform.localPosition = floorPosition;
  }
  
  private void InitPlayer(float fX, float fZ, float fAngle)
  {
    objPlayer.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    objPlayer.transform.localEulerAngles = new Vector3(0, fAngle, 0);
  }

  /// <summary>
  /// The position is set while the goal has no parent, so it is a world position, and assigning the
  /// parent afterwards keeps that world position. The prefab's own height is kept.
  /// </summary>
  private void InitGoal(float fX, float fZ)
  {
    objGoal = Instantiate(prefabGoal) as GameObject;
    objGoal.transform.localPosition = new Vector3(fX, objGoal.transform.localPosition.y, fZ);
    objGoal.transform.parent = objMazeBase.transform;
  }

  /// <summary>
  /// The first cell with a digit fills slot 1, and every later one overwrites slot 2; '5' uses
  /// index 3.
  /// </summary>
  private void InitBidirectionalWarp(int idx, float fX, float fZ)
  {
	if (objBidirectionalWarp1[idx - 2] == null) {
		objBidirectionalWarp1[idx - 2] = Instantiate(prefabBidirectionalWarp[idx - 2]) as GameObject;
		objBidirectionalWarp1[idx - 2].transform.parent = objMazeBase.transform;
		objBidirectionalWarp1[idx - 2].transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
	}
	else {
		objBidirectionalWarp2[idx - 2] = Instantiate(prefabBidirectionalWarp[idx - 2]) as GameObject;
		objBidirectionalWarp2[idx - 2].transform.parent = objMazeBase.transform;
		objBidirectionalWarp2[idx - 2].transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
	}
	}

  /// <summary>
  /// The letter picks the entry prefab; any letter outside a to f leaves index 0.
  /// </summary>
  private void InitOneWayWarpIn(string s, float fX, float fZ)
  {
    int idx = 0;
    switch(s) {
        case "a":
          idx = 0;
          break;
        case "b":
          idx = 1;
          break;
        case "c":
          idx = 2;
          break;
        case "d":
          idx = 3;
          break;
        case "e":
          idx = 4;
          break;
        case "f":
          idx = 5;
          break;
    }
    GameObject obj1wwIn = Instantiate(prefabOneWayWarpIn[idx]) as GameObject;
    obj1wwIn.transform.parent = objMazeBase.transform;
    obj1wwIn.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    // The indexer replaces an entry with the same letter instead of throwing.
    objOneWayWarpIn[s] = obj1wwIn;
  }

  private void InitOneWayWarpOut(string s, float fX, float fZ)
  {
    GameObject obj1wwOut = Instantiate(prefabOneWayWarpOut) as GameObject;
    obj1wwOut.transform.parent = objMazeBase.transform;
    obj1wwOut.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);   
    objOneWayWarpOut[s] = obj1wwOut;
  }

  /// <summary>
  /// Places a key tinted by its letter. The name "ObjKey" plus the letter is what the save records
  /// and Start parses back with Substring(6, 1).
  /// </summary>
  private void InitKey(string s, float fX, float fZ)
  {
    GameObject objKey = Instantiate(prefabKey) as GameObject;
    objKey.transform.parent = objMazeBase.transform;
    objKey.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);   
    objKeys[s] = objKey;
    // Material
    Transform objKeyHand = objKey.transform.FindChild("Quad1");
    Transform objKeyFootguard = objKey.transform.FindChild("Quad2");
    objKey.name = "ObjKey" + s;
    Material mat = null;
    switch(s)
    {
    case "h":
      mat = matKeyColor[0];
      break;
    case "i":
      mat = matKeyColor[1];
      break;
    case "j":
      mat = matKeyColor[2];
      break;
    case "k":
      mat = matKeyColor[3];
      break;
    }
    objKeyHand.renderer.material = mat;
    objKeyFootguard.renderer.material = mat;

  }
  
  /// <summary>
  /// Builds a closed door slightly smaller than a block and tints both marks by letter. It turns
  /// the door 90° when the cells directly above and below it in the level string, rows iy+1 and
  /// iy−1, are both walls.
  /// </summary>
  private void InitDoor(string s, float fX, float fZ, string mapString)
  {
    GameObject objDoor = Instantiate(prefabDoor) as GameObject;
    objDoor.name = "Door" + s;
    objDoor.transform.parent = objMazeBase.transform;
    objDoor.transform.localPosition = new Vector3(fX, 0, fZ);  
    objDoor.transform.localScale = new Vector3(dm.BLOCK_SIZE - 1, dm.BLOCK_SIZE - 1, dm.BLOCK_SIZE - 1);
    objDoors[s] = objDoor;

    Transform left = objDoor.transform.FindChild("door_left");
    Transform mark1 = left.FindChild("DoorMarkLeft");
    Transform right = objDoor.transform.FindChild("rood_right");  
    Transform mark2 = right.FindChild("DoorMarkRight");
    
    Material mat = null;
    switch(s)
    {
    case "H":
      mat = matDoorMark[0];
      break;
    case "I":
      mat = matDoorMark[1];
      break;
    case "J":
      mat = matDoorMark[2];
      break;
    case "K":
      mat = matDoorMark[3];
      break;
    }
    mark1.renderer.material = mat;
    mark2.renderer.material = mat;
    
    int ix;
    int iy;
    GetMapPositionFromPosition(fX, fZ, out ix, out iy);
    // With iCol 15 and the door at column 3, row 4, this reads indices 3 + 5·15 = 78 and 3 + 3·15
    // = 48.
    string sx = mapString.Substring(ix + ((iy+1)*iCol), 1);
    string sz = mapString.Substring(ix + ((iy-1)*iCol), 1);
    if ((sx == "1") && (sz == "1")) {
      objDoor.transform.localEulerAngles = new Vector3(objDoor.transform.localEulerAngles.x, objDoor.transform.localEulerAngles.y + 90f, objDoor.transform.localEulerAngles.z);
    }
  }

  /// <summary>
  /// Restore variant: same placement, tint and turn, but the door is opened at once when the saved
  /// flag was "1".
  /// </summary>
  private void InitDoor(string s, float fX, float fZ, string mapString, bool bOpen)
  {
    GameObject objDoor = Instantiate(prefabDoor) as GameObject;
    objDoor.name = "Door" + s;
    objDoor.transform.parent = objMazeBase.transform;
    DoorController dc = objDoor.GetComponent<DoorController>();
    if (bOpen) {
      dc.DoorOpen();
    }
    objDoor.transform.localPosition = new Vector3(fX, 0, fZ); 
    objDoor.transform.localScale = new Vector3(dm.BLOCK_SIZE - 1, dm.BLOCK_SIZE - 1, dm.BLOCK_SIZE - 1);
    objDoors[s] = objDoor;

    Transform left = objDoor.transform.FindChild("door_left");
    Transform mark1 = left.FindChild("DoorMarkLeft");
    Transform right = objDoor.transform.FindChild("rood_right");  
    Transform mark2 = right.FindChild("DoorMarkRight");
    
    Material mat = null;
    switch(s)
    {
    case "H":
      mat = matDoorMark[0];
      break;
    case "I":
      mat = matDoorMark[1];
      break;
    case "J":
      mat = matDoorMark[2];
      break;
    case "K":
      mat = matDoorMark[3];
      break;
    }
    mark1.renderer.material = mat;
    mark2.renderer.material = mat;
    
    int ix;
    int iy;
    GetMapPositionFromPosition(fX, fZ, out ix, out iy);
    string sx = mapString.Substring(ix + ((iy+1) * iCol), 1);
    string sz = mapString.Substring(ix + ((iy-1) * iCol), 1);
    if ((sx == "1") && (sz == "1")) {
      objDoor.transform.localEulerAngles = new Vector3(objDoor.transform.localEulerAngles.x, objDoor.transform.localEulerAngles.y + 90f, objDoor.transform.localEulerAngles.z);
    }
  }

  /// <summary>
  /// The dash, time-stop, map and look-down pickups are left unparented and named for the save
  /// records; Start matches these exact names.
  /// </summary>
  private void InitDash(float fX, float fZ)
  {
    objDash = Instantiate(prefabDash) as GameObject;
    objDash.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    objDash.name = "Dash";
  }

  private void InitTimeStop(float fX, float fZ)
  {
    objTimeStop = Instantiate(prefabTimeStop) as GameObject;
    objTimeStop.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    objTimeStop.name = "TimeStop";
  }

  private void InitMakeMap(float fX, float fZ)
  {
    objMakeMap = Instantiate(prefabMap) as GameObject;
    objMakeMap.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    objMakeMap.name = "MakeMap";
  }

  private void InitLookDown(float fX, float fZ)
  {
    objLookDown = Instantiate(prefabLookDown) as GameObject;
    objLookDown.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    objLookDown.name = "LookDown";
  }

  /// <summary>
  /// Level marker: the running iMarkerNumber gives both the name digit and the colour, so the first
  /// V cell becomes "Marker0" with matMarkerColor[0].
  /// </summary>
  private void InitMarker(float fX, float fZ)
  {
    GameObject objMarker = Instantiate(prefabMarker) as GameObject;
    objMarker.transform.parent = objMazeBase.transform;
    objMarker.name = "Marker" + iMarkerNumber;
    objMarker.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);   
    Transform objMarkerColor1 = objMarker.transform.FindChild("Quad1");
    Transform objMarkerColor2 = objMarker.transform.FindChild("Quad2");
    objMarkerColor1.renderer.material = matMarkerColor[iMarkerNumber];
    objMarkerColor2.renderer.material = matMarkerColor[iMarkerNumber];
    objMarkers.Add(objMarker);
    iMarkerNumber++;
  }

  /// <summary>
  /// Restored marker: the digit from the saved name gives its name and colour, and int.Parse throws
  /// if it is not a number.
  /// </summary>
  private void InitMarker(float fX, float fZ, string key)
  {
    GameObject objMarker = Instantiate(prefabMarker) as GameObject;
    objMarker.transform.parent = objMazeBase.transform;
    objMarker.name = "Marker" + key;
    objMarker.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);   
    int iKey = int.Parse(key);
    Transform objMarkerColor1 = objMarker.transform.FindChild("Quad1");
    Transform objMarkerColor2 = objMarker.transform.FindChild("Quad2");
    objMarkerColor1.renderer.material = matMarkerColor[iKey];
    objMarkerColor2.renderer.material = matMarkerColor[iKey];
    objMarkers.Add(objMarker);
  }

  /// <summary>
  /// Floor flag for p, q or r. Hashtable.Add throws on a repeated key, so each of these letters may
  /// appear once in a level.
  /// </summary>
  private void InitItemWarp(string s, float fX, float fZ)
  {
    GameObject objFlag = Instantiate(prefabWarp) as GameObject;
    objFlag.transform.parent = objMazeBase.transform;
    objFlag.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);   
    objItemFlags.Add(s, objFlag);
    objFlag.name = "ItemWarp" + s;
    Transform objFlagLeft = objFlag.transform.FindChild("Quad1");
    Transform objFlagRight = objFlag.transform.FindChild("Quad2");
    Material mat = null;
    switch(s)
    {
    case "p":
      mat = matWarpItemFlag[0];
      break;
    case "q":
      mat = matWarpItemFlag[1];
      break;
    case "r":
      mat = matWarpItemFlag[2];
      break;
    }
    objFlagLeft.renderer.material = mat;
    objFlagRight.renderer.material = mat;
  }

  /// <summary>
  /// If dm reports the treasure as already collected, none is spawned and the T-box image shows.
  /// Otherwise the prefab comes from dm.GetTreasureNo(0), counted from 1, and sits one unit below
  /// the usual item height.
  /// </summary>
  private void InitTresure(float fX, float fZ)
  {
    bool bGetTreasure = dm.IsGetTreasure();
    if (!bGetTreasure) {
      objTreasure = Instantiate(prefabTreasures[dm.GetTreasureNo(0) - 1]) as GameObject;
      Vector3 localPos = new Vector3(fX, dm.BLOCK_SIZE_2 - 1, fZ);
      objTreasure.transform.localPosition = localPos;
      objTreasure.transform.parent = objMazeBase.transform;
    }
    objTBox.SetActive(bGetTreasure);
  }

  /// <summary>
  /// Ends the level when the player's x and z exactly equal the goal's, ignoring height. It
  /// destroys the item bar, picks the stars, commits the treasure, stops the timer, disables the
  /// player, records the clear, starts the result tweens from alpha 0 and reports the score. It
  /// returns true only on that clear.
  /// </summary>
  public bool CheckGoal()
  {
    Vector3 dPosition = objGoal.transform.position;
    Vector3 pPosition = objPlayer.transform.position;
    dPosition.y = 0;
    pPosition.y = 0;
    float dist = Vector3.Distance(dPosition, pPosition);
    if (dist==0.0f) {
		state = GameState.RESULT;
        // Destroying the item bar keeps item buttons from acting after the clear.
        Destroy(itemScrollView.gameObject);
        Destroy(itemScrollViewContener);

        objResultStar1.SetActive(false);
        objResultStar2.SetActive(false);
        objResultStar3.SetActive(false);
		int iStar;
		if (iStar2Sec < timer) {
			iStar = 1;
        	objResultStar1.SetActive(true);
		}
		else if (iStar3Sec < timer) {
			iStar = 2;
        	objResultStar1.SetActive(true);
        	objResultStar2.SetActive(true);
		}
		else {
			iStar = 3;
        	objResultStar1.SetActive(true);
        	objResultStar2.SetActive(true);
        	objResultStar3.SetActive(true);
		}
		// The treasure counts only once the level is cleared; leaving earlier drops it.
		if (haveTreasure) {
			dm.SetGetTreasure();
		}
        bStopedTimer = true;
        Player scriptPlayer = objPlayer.GetComponent<Player>();
        scriptPlayer.bDisabled = true;

		dm.ClearOpenStage(dm.iCurrentLevel, iStar);
        goalPopup.gameObject.SetActive(true);
        
        // Result timer record. 
        UILabel timeLabel = objTimerLableForResult.GetComponent<UILabel>();
        timeLabel.text = timerLable.text;
        TweenScale ts = objLabelLevelClear.GetComponent<TweenScale>();
        ts.PlayForward();
        timeLabel.alpha = 0;
        TweenAlpha ta1 = objTimerLableForResult.GetComponent<TweenAlpha>();
        ta1.PlayForward();
        
        UISprite s1 = objResultStar1.GetComponent<UISprite>();
        s1.alpha = 0;
        TweenAlpha ta2 = objResultStar1.GetComponent<TweenAlpha>();
        ta2.PlayForward();
        UISprite s2 = objResultStar2.GetComponent<UISprite>();
        s2.alpha = 0;
        TweenAlpha ta3 = objResultStar2.GetComponent<TweenAlpha>();
        ta3.PlayForward();
        UISprite s3 = objResultStar3.GetComponent<UISprite>();
        s3.alpha = 0;
        TweenAlpha ta4 = objResultStar3.GetComponent<TweenAlpha>();
        ta4.PlayForward();
        // The result buttons stay hidden until EnableGameEndButtons shows them.
        objPanelButtons.SetActive(false);

			// Report score
			dm.ReportScore();
			HideHelpLabel();
			SoundManager.Instance.PlaySE(3);
			return true;
		}

	  return false;
  }

  /// <summary>
  /// Runs the result ads 0.1 s later through ShowResultAd.
  /// </summary>
  public void EndAnimationStageClear()
  {
	StartCoroutine(ShowResultAd(0.1f));
  }
  
  public void EndAnimationDispTime()
  {
  }
  
  /// <summary>
  /// Delays the result buttons by the number of stars shown: 1.9 s with three, 1.1 s with two, 0.3
  /// s with one.
  /// </summary>
  public void EndAnimationStar1()
  {
	float waitTime = 0.3f;
	if (objResultStar3.activeSelf) {
		waitTime = 1.9f;
	}
	else if (objResultStar2.activeSelf) {
		waitTime = 1.1f;
	}
	StartCoroutine(EnableGameEndButtons(waitTime));
  }
  
  public void EndAnimationStar2()
  {
  }
  
  public void EndAnimationStar3()
  {
  }
  
  /// <summary>
  /// After the delay, daily mode drops Next, and the last level drops Next and shows Thanks
  /// instead.
  /// </summary>
  private IEnumerator EnableGameEndButtons(float waitTime)
  {
	yield return new WaitForSeconds(waitTime);
	
    objPanelButtons.SetActive(true);
    if (dm.isDailyMode) {
      objPanelButtons.transform.FindChild("ButtonNext").gameObject.SetActive(false);
    }
	// 最終面クリアの場合、Nextボタンを非表示、Thanksボタンを表示
	else if (dm.iCurrentLevel >= dm.MAX_LEVEL) {
		objPanelButtons.transform.FindChild("ButtonNext").gameObject.SetActive(false);
        objPanelButtons.transform.FindChild("ButtonThanks").gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// When the player stands exactly on one end of a pair, it moves them to the other end and hides
  /// that end; a hidden end is shown again the next time the loop reaches it. Pairs without a first
  /// end are skipped, and the loop stops after one warp.
  /// </summary>
  public void CheckBidirectionalWarp()
  {
	for (int i=0; i<8; i++) {
		if (objBidirectionalWarp1[i] == null) {
			continue;
		}
		if (!objBidirectionalWarp1[i].activeSelf) {
			objBidirectionalWarp1[i].SetActive(true);
		}
		Vector3 dPosition = objBidirectionalWarp1[i].transform.position;
		Vector3 pPosition = objPlayer.transform.position;
		dPosition.y = 0;
		pPosition.y = 0;
		float dist = Vector3.Distance(dPosition, pPosition);
		if (dist==0.0f) {
			Player scriptPlayer = objPlayer.GetComponent<Player>();
			scriptPlayer.Warp(objBidirectionalWarp2[i].transform.position);
			objBidirectionalWarp2[i].SetActive(false);
			break;
		}
		if (objBidirectionalWarp2[i] == null) {
			continue;
		}
		if (!objBidirectionalWarp2[i].activeSelf) {
			objBidirectionalWarp2[i].SetActive(true);
		}
		dPosition = objBidirectionalWarp2[i].transform.position;
		dPosition.y = 0;
		dist = Vector3.Distance(dPosition, pPosition);
		if (dist==0.0f) {
			Player scriptPlayer = objPlayer.GetComponent<Player>();
			scriptPlayer.Warp(objBidirectionalWarp1[i].transform.position);
			objBidirectionalWarp1[i].SetActive(false);
			break;
		}
	}
  }
  
  /// <summary>
  /// Standing on an entry sends the player to the exit with the uppercase letter, e.g. entry "c" to
  /// exit "C". Exits never send anyone back.
  /// </summary>
  public void CheckOneWayWarp()
  {
	foreach (string key in objOneWayWarpIn.Keys) { 
		GameObject obj1wwIn = (GameObject)objOneWayWarpIn[key];
		Vector3 dPosition = obj1wwIn.transform.position;
		Vector3 pPosition = objPlayer.transform.position;
		dPosition.y = 0;
		pPosition.y = 0;
		float dist = Vector3.Distance(dPosition, pPosition);
		if (dist==0.0f) {
			Player scriptPlayer = objPlayer.GetComponent<Player>();
			string sKey = key.ToUpper();
			GameObject obj1wwOut = (GameObject)objOneWayWarpOut[sKey];
			scriptPlayer.Warp(obj1wwOut.transform.position);
			break;
		}
	}
  }
  
  /// <summary>
  /// Picking up a key destroys it and drops it from objKeys. It adds a key button coloured by
  /// letter (h yellow, i red, j blue, k green) and hands the letter to Player.GetKey.
  /// </summary>
  public void CheckKey()
  {
	foreach (string key in objKeys.Keys) { 
		GameObject objKey = (GameObject)objKeys[key];
		Vector3 dPosition = objKey.transform.position;
		Vector3 pPosition = objPlayer.transform.position;
		dPosition.y = 0;
		pPosition.y = 0;
		float dist = Vector3.Distance(dPosition, pPosition);
		if (dist==0.0f) {
			Destroy(objKey);
			// Removing from the table invalidates the foreach enumerator, so the loop must break
			// right after this hit.
			objKeys.Remove(key);
			GameObject objItem = Instantiate(prefabItemKey) as GameObject;
        	objItem.name = "KeyItem" + key;
			UISprite spKey = objItem.GetComponent<UISprite>();
			switch(key) {
				case "h":
					spKey.spriteName="KeyYellow";
				break;
				case "i":
					spKey.spriteName="KeyRed";
				break;
				case "j":
					spKey.spriteName="KeyBlue";
				break;
				case "k":
					spKey.spriteName="KeyGreen";
				break;
			}
			Player scriptPlayer = objPlayer.GetComponent<Player>();
			// Destroy takes effect only at the end of the frame, so the key is also deactivated to
			// vanish at once.
			objKey.SetActive(false);
			scriptPlayer.GetKey(key);
			AddItem(objItem);
			break;
		}
	}
  }
  
  /// <summary>
  /// Probes the cell one block ahead of the facing. If a door stands there, it asks the door's
  /// DoorController to open and returns that answer; it returns false when no door matches. Facing
  /// 0 probes +z, 90 probes +x, 180 probes −z and 270 probes −x; any other angle probes the
  /// player's own cell.
  /// </summary>
  public bool CheckForwardDoor(int iAngleY)
  {
	float blockSize = dm.BLOCK_SIZE;
	foreach (string key in objDoors.Keys) { 
		GameObject objDoor = (GameObject)objDoors[key];
		Vector3 pPosition = objPlayer.transform.position;
		Vector3 dPosition = objDoor.transform.position;
		switch(iAngleY) {
			case 0:
				pPosition.z = pPosition.z + blockSize;
				break;
			case 90:
				pPosition.x = pPosition.x + blockSize;
				break;
			case 180:
				pPosition.z = pPosition.z - blockSize;
				break;
			case 270:
				pPosition.x = pPosition.x - blockSize;
				break;
		}
		dPosition.y = 0;
		pPosition.y = 0;
		Debug.Log("dx" + dPosition.x + "dz" + dPosition.z + "px" + pPosition.x + "pz" + pPosition.z);
		float dist = Vector3.Distance(dPosition, pPosition);
		if (dist==0.0f) {
			DoorController dc = objDoor.GetComponent<DoorController>();
			dc.gameController = this;
			bool bDor = dc.PlayOpenDoor(objPlayer.GetComponent<Player>());
			return bDor;
		}
	}
	return false;
  }
  
  /// <summary>
  /// Same as CheckForwardDoor but one block behind: 0 probes −z, 90 probes −x, 180 probes +z and
  /// 270 probes +x.
  /// </summary>
  public bool CheckBackDoor(int iAngleY)
  {
	float blockSize = dm.BLOCK_SIZE;
	foreach (string key in objDoors.Keys) { 
		GameObject objDoor = (GameObject)objDoors[key];
		Vector3 pPosition = objPlayer.transform.position;
		Vector3 dPosition = objDoor.transform.position;
		switch(iAngleY) {
			case 0:
				pPosition.z = pPosition.z - blockSize;
				break;
			case 90:
				pPosition.x = pPosition.x - blockSize;
				break;
			case 180:
				pPosition.z = pPosition.z + blockSize;
				break;
			case 270:
				pPosition.x = pPosition.x + blockSize;
				break;
		}
		dPosition.y = 0;
		pPosition.y = 0;
		Debug.Log("dx" + dPosition.x + "dz" + dPosition.z + "px" + pPosition.x + "pz" + pPosition.z);
		float dist = Vector3.Distance(dPosition, pPosition);
		if (dist==0.0f) {
			DoorController dc = objDoor.GetComponent<DoorController>();
			dc.gameController = this;
			bool bDor = dc.PlayOpenDoor(objPlayer.GetComponent<Player>());
			return bDor;
		}
	}
	return false;
  }
  
  /// <summary>
  /// After pickup, the destroyed objDash compares equal to null in Unity, so later calls return at
  /// once. The pickup starts the dash on the player and its countdown in Update.
  /// </summary>
  public void CheckDash()
  {
	if (objDash == null) {
		return;
	}
	Vector3 dPosition = objDash.transform.position;
	Vector3 pPosition = objPlayer.transform.position;
	dPosition.y = 0;
	pPosition.y = 0;
	float dist = Vector3.Distance(dPosition, pPosition);
	if (dist==0.0f) {
		Player scriptPlayer = objPlayer.GetComponent<Player>();
		Destroy(objDash);
		scriptPlayer.GetDash();
        bUseDashItem = true;
        GameObject objItem = Instantiate(prefabItemDash) as GameObject;
        objItem.name = "DashItem";
        AddItem(objItem);
	}
  }
  
  /// <summary>
  /// The freeze starts at pickup: bUseStopItem makes Update count fStopTimeTimer down instead of
  /// advancing timer.
  /// </summary>
  public void CheckTimeStop()
  {
	if (objTimeStop == null) {
		return;
	}
	Vector3 dPosition = objTimeStop.transform.position;
	Vector3 pPosition = objPlayer.transform.position;
	dPosition.y = 0;
	pPosition.y = 0;
	float dist = Vector3.Distance(dPosition, pPosition);
	if (dist == 0.0f) {
		Destroy(objTimeStop);
        bUseStopItem = true;
        GameObject objItem = Instantiate(prefabItemTimeStop) as GameObject;
        objItem.name = "TimeStopItem";
        AddItem(objItem);
	}
  }

    /// <summary>
    /// The map pickup reveals every cell through MarkMapUseItem (unseen floor gets the item road
    /// mark, walls get the wall mark), then redraws the minimap.
    /// </summary>
    public void CheckMakeMap()
    {
        if (objMakeMap == null) {
            return;
        }
        Vector3 dPosition = objMakeMap.transform.position;
        Vector3 pPosition = objPlayer.transform.position;
        dPosition.y = 0;
        pPosition.y = 0;
        float dist = Vector3.Distance(dPosition, pPosition);
        if (dist == 0.0f) {
            SoundManager.Instance.PlaySE(6);
            Destroy(objMakeMap);
            for (int j = 0; j < iCol; j++) {
                for (int i = 0; i < iCol; i++) {
                    MarkMapUseItem(i, j);
                }
            }
            RefreshMap(Mathf.RoundToInt(objPlayer.transform.localEulerAngles.y) % 360, objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Treasure pickup only sets haveTreasure and shows the T-box; it is skipped when dm says the
    /// treasure was already collected.
    /// </summary>
    public void CheckTreasure()
    {
        if (objTreasure == null) {
            return;
        }
        if (dm.IsGetTreasure()) {
            return;
        }
        Vector3 dPosition = objTreasure.transform.position;
        Vector3 pPosition = objPlayer.transform.position;
        dPosition.y = 0;
        pPosition.y = 0;
        float dist = Vector3.Distance(dPosition, pPosition);
        if (dist == 0.0f) {
            SoundManager.Instance.PlaySE(6);
            objTreasure.SetActive(false);
            Destroy(objTreasure);
            haveTreasure = true;

            // Tボックスの表示
            objTBox.SetActive(true);
        }
    }

  /// <summary>
  /// The look-down pickup becomes a bar button whose tap runs StartLookDown.
  /// </summary>
  public void CheckLookDown()
  {
	if (objLookDown == null) {
		return;
	}
	Vector3 dPosition = objLookDown.transform.position;
	Vector3 pPosition = objPlayer.transform.position;
	dPosition.y = 0;
	pPosition.y = 0;
	float dist = Vector3.Distance(dPosition, pPosition);
	if (dist==0.0f) {
		Destroy(objLookDown);
		objLookDownItem = Instantiate(prefabItemLookDown) as GameObject;
        objLookDownItem.name = "LookDownItem";
        UIButton btnLookDown = objLookDownItem.GetComponent<UIButton>();
        EventDelegate.Add(btnLookDown.onClick, StartLookDown);
        AddItem(objLookDownItem);
	}
  }

  /// <summary>
  /// Ignored while the player is disabled, moving, turning or showing the map. Otherwise it
  /// disables the button against a second tap, starts the player's look-down, uses up the item and
  /// hides the control buttons until EndLookDown.
  /// </summary>
  private void StartLookDown() {
    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    UIButton btnLookDown = objLookDownItem.GetComponent<UIButton>();
    btnLookDown.enabled = false; // ボタン無効
    scriptPlayer.MoveUpLookDown();
    RemoveItem(objLookDownItem.name);
    objNGUIPanelCtrlButtons.SetActive(false);
  }

  /// <summary>
  /// Brings back the control buttons after look-down, but only when dm.iCtrlFingBtn is nonzero.
  /// </summary>
  public void EndLookDown()
  {
    objNGUIPanelCtrlButtons.SetActive(dm.iCtrlFingBtn != 0);
  }

  // 配置したマーカーを検査
  public void CheckMarker()
  {
    // Picking up a floor marker turns it into a pen button of its colour. The digit at offset 6 of
    // "MarkerN" selects both the sprite and the MakeMarkerN handler.
    for (int i = 0; i < objMarkers.Count; i++) {
      GameObject objMarker = (GameObject)objMarkers[i];
      Vector3 dPosition = objMarker.transform.position;
      Vector3 pPosition = objPlayer.transform.position;
      dPosition.y = 0;
      pPosition.y = 0;
      float dist = Vector3.Distance(dPosition, pPosition);
      if (dist == 0.0f) {
        string key = objMarker.name.Substring(6, 1);
        // RemoveAt shifts later entries down, so the loop breaks right after.
        objMarkers.RemoveAt(i); // 配置したマーカーのリストから削除
        Destroy(objMarker);     // 配置したマーカーを削除
        GameObject objItem = Instantiate(prefabItemMarker) as GameObject;
        objItem.name = "MarkerItem" + key;
        UIButton btnMarker = objItem.GetComponent<UIButton>();
        UISprite spMarker = objItem.GetComponent<UISprite>();
        switch (key) {
          case "0":
            EventDelegate.Add(btnMarker.onClick, MakeMarker0);
            spMarker.spriteName = "PenRed";
            btnMarker.normalSprite = "PenRed"; // ボタンの`normal`に登録の画像を差し替える
            break;
          case "1":
            EventDelegate.Add(btnMarker.onClick, MakeMarker1);
            spMarker.spriteName = "PenBlue";
            btnMarker.normalSprite = "PenBlue";
            break;
          case "2":
            EventDelegate.Add(btnMarker.onClick, MakeMarker2);
            spMarker.spriteName = "PenGreen";
            btnMarker.normalSprite = "PenGreen";
            break;
          case "3":
            EventDelegate.Add(btnMarker.onClick, MakeMarker3);
            spMarker.spriteName = "PenCyan";
            btnMarker.normalSprite = "PenCyan";
            break;
          case "4":
            EventDelegate.Add(btnMarker.onClick, MakeMarker4);
            spMarker.spriteName = "PenMagenta";
            btnMarker.normalSprite = "PenMagenta";
            break;
          case "5":
            EventDelegate.Add(btnMarker.onClick, MakeMarker5);
            spMarker.spriteName = "PenYellow";
            btnMarker.normalSprite = "PenYellow";
            break;
          case "6":
            EventDelegate.Add(btnMarker.onClick, MakeMarker6);
            spMarker.spriteName = "PenOrange";
            btnMarker.normalSprite = "PenOrange";
            break;
        }
        AddItem(objItem);
        break;
      }
    }
  }

  // マーカー削除用Prefabの色指定
  private void SetXMarkMaterial(GameObject objMark, int iMatIndex)
  {
    // Gives the placed mark's "XMark" child the colour for marker number iMatIndex.
    Transform objMarkeXMark = objMark.transform.FindChild("XMark");
    objMarkeXMark.renderer.material = matXMark[iMatIndex]; // マーカー消去マテリアルを配置
  }

  //　マーカー設置
  private void MakeMarker0()
  {
    // A cell that already holds a placed mark refuses another.
    if (IsSetMarker())
      return;

    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    // Uses up pen 0 and places the mark at the player's cell. It paints the map cell red,
    // registers the mark under "0" and disables the player until EndMakeMarkerAnim re-enables it.
    RemoveItem("MarkerItem0"); // マーカーアイテムを削除
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objMark.name = "SetMaker0";
    SetXMarkMaterial(objMark, 0); // マーカー消去Prefabの色設定

    int ix;
    int iy;
    GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
    // MarkMap never overwrites a colour mark, so the colour stays on both maps and in the save.
    mapData[iy, ix] = sMarkingRed;
    objSetMarkers.Add("0", objMark);
    scriptPlayer.bDisabled = true;
    scriptPlayer.MarkAnim();
  }

  /// <summary>
  /// Same steps as MakeMarker0, for pen 1 and the blue mark.
  /// </summary>
  private void MakeMarker1()
  {
    if (IsSetMarker())
      return;

    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    RemoveItem("MarkerItem1"); // マーカーアイテムを削除
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objMark.name = "SetMaker1";
    SetXMarkMaterial(objMark, 1); // マーカー消去Prefabの色設定

    int ix;
    int iy;
    GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
    mapData[iy, ix] = sMarkingBlue;
    objSetMarkers.Add("1", objMark);
    scriptPlayer.bDisabled = true;
    scriptPlayer.MarkAnim();
  }

  /// <summary>
  /// Same steps for pen 2 and the green mark.
  /// </summary>
  private void MakeMarker2()
  {
    if (IsSetMarker())
      return;

    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    RemoveItem("MarkerItem2"); // マーカーアイテムを削除
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objMark.name = "SetMaker2";
    SetXMarkMaterial(objMark, 2); // マーカー消去Prefabの色設定

    int ix;
    int iy;
    GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
    mapData[iy, ix] = sMarkingGreen;
    objSetMarkers.Add("2", objMark);
    scriptPlayer.bDisabled = true;
    scriptPlayer.MarkAnim();
  }

  /// <summary>
  /// Same steps for pen 3 and the cyan mark.
  /// </summary>
  private void MakeMarker3()
  {
    if (IsSetMarker())
      return;

    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    RemoveItem("MarkerItem3"); // マーカーアイテムを削除
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objMark.name = "SetMaker3";
    SetXMarkMaterial(objMark, 3); // マーカー消去Prefabの色設定

    int ix;
    int iy;
    GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
    mapData[iy, ix] = sMarkingCyan;
    objSetMarkers.Add("3", objMark);
    scriptPlayer.bDisabled = true;
    scriptPlayer.MarkAnim();
  }

  /// <summary>
  /// Same steps for pen 4 and the magenta mark.
  /// </summary>
  private void MakeMarker4()
  {
    if (IsSetMarker())
      return;

    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    RemoveItem("MarkerItem4"); // マーカーアイテムを削除
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objMark.name = "SetMaker4";
    SetXMarkMaterial(objMark, 4); // マーカー消去Prefabの色設定

    int ix;
    int iy;
    GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
    mapData[iy, ix] = sMarkingMagenta;
    objSetMarkers.Add("4", objMark);
    scriptPlayer.bDisabled = true;
    scriptPlayer.MarkAnim();
  }

  /// <summary>
  /// Same steps for pen 5 and the yellow mark.
  /// </summary>
  private void MakeMarker5()
  {
    if (IsSetMarker())
      return;

    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    RemoveItem("MarkerItem5"); // マーカーアイテムを削除
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objMark.name = "SetMaker5";
    SetXMarkMaterial(objMark, 5); // マーカー消去Prefabの色設定

    int ix;
    int iy;
    GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
    mapData[iy, ix] = sMarkingYellow;
    objSetMarkers.Add("5", objMark);
    scriptPlayer.bDisabled = true;
    scriptPlayer.MarkAnim();
  }

  /// <summary>
  /// Same steps for pen 6 and the orange mark.
  /// </summary>
  private void MakeMarker6()
  {
    if (IsSetMarker())
      return;

    Player scriptPlayer = objPlayer.GetComponent<Player>();
	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}
    RemoveItem("MarkerItem6"); // マーカーアイテムを削除
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objMark.name = "SetMaker6";
    SetXMarkMaterial(objMark, 6); // マーカー消去Prefabの色設定

    int ix;
    int iy;
    GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
    mapData[iy, ix] = sMarkingOrange;
    objSetMarkers.Add("6", objMark);
    scriptPlayer.bDisabled = true;
    scriptPlayer.MarkAnim();
  }

  /// <summary>
  /// Restore path for a placed mark. The colour already sits in the saved map string, so mapData is
  /// not touched; int.Parse needs a digit key.
  /// </summary>
  private void MakeMarker(float fX, float fZ, string key)
  {
    GameObject objMark = Instantiate(prefabMark) as GameObject;
    objMark.transform.parent = objMazeBase.transform;
    objMark.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    objMark.name = "SetMaker" + key;
    SetXMarkMaterial(objMark, int.Parse(key));
    objSetMarkers.Add(key, objMark);
  }

  // マーカー設置アニメーション終了
  public void EndMakeMarkerAnim()
  {
    // Lifts the lock that MakeMarkerN put on the player.
    Player scriptPlayer = objPlayer.GetComponent<Player>();
    scriptPlayer.bDisabled = false;
  }

  // マーカー設置場所であるかどうか
  private bool IsSetMarker()
  {
    // True when a placed mark shares the player's x and z exactly.
    Vector3 pPosition = objPlayer.transform.position;
    pPosition.y = 0;

    foreach (string key in objSetMarkers.Keys) {
      GameObject objMark = (GameObject)objSetMarkers[key];
      Vector3 dPosition = objMark.transform.position;
      dPosition.y = 0;
      float dist = Vector3.Distance(dPosition, pPosition);
      if (dist == 0.0f) {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Picking up a floor flag moves it from objItemFlags to objItemFlagItems as a flag button (p
  /// red, q blue, r green) whose tap plants it. The loop breaks after the removal because the table
  /// changed under its enumerator.
  /// </summary>
  public void CheckWarpItem()
  {
    Player scriptPlayer = objPlayer.GetComponent<Player>();

    foreach (string key in objItemFlags.Keys) {
      GameObject objFlag = (GameObject)objItemFlags[key];
      Vector3 fPosition = objFlag.transform.position;
      Vector3 pPosition = objPlayer.transform.position;
      fPosition.y = 0;
      pPosition.y = 0;
      float dist = Vector3.Distance(fPosition, pPosition);
      if (dist == 0.0f) {
        // スプライトとカーソルの更新
        objItemFlags.Remove(key);
        Destroy(objFlag);
        GameObject objItem = Instantiate(prefabItemWarp) as GameObject;
        objItem.transform.localScale = Vector3.one;
        objItem.transform.localPosition = Vector3.zero;
        UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
        dragScrollView.scrollView = itemScrollView;
        UIButton btnItem = objItem.GetComponent<UIButton>();
        UISprite spItem = objItem.GetComponent<UISprite>();
        objItemFlagItems.Add(key, objItem);
        switch (key) {
          case "p":
            EventDelegate.Add(btnItem.onClick, MakeWarpp);
            objItem.name = "ItemWarpp";
            spItem.spriteName = "FlagRed";
            btnItem.normalSprite = "FlagRed";
            break;
          case "q":
            EventDelegate.Add(btnItem.onClick, MakeWarpq);
            objItem.name = "ItemWarpq";
            spItem.spriteName = "FlagBlue";
            btnItem.normalSprite = "FlagBlue";
            break;
          case "r":
            EventDelegate.Add(btnItem.onClick, MakeWarpr);
            objItem.name = "ItemWarpr";
            spItem.spriteName = "FlagGreen";
            btnItem.normalSprite = "FlagGreen";
            break;
        }
        AddItem(objItem);
        break;
      }
    }
  }

  /// <summary>
  /// Restores a planted flag with its saved rotation. The key must be p, q or r, since any other
  /// letter gives index −1.
  /// </summary>
  private void MakeWarp(float fX, float fZ, Vector3 rotetion, string key)
  {
	  int idx = "pqr".IndexOf(key);
    GameObject objWarp = Instantiate(prefabSetWarp[idx]) as GameObject;
    objWarp.transform.parent = objMazeBase.transform;
    objWarp.transform.localPosition = new Vector3(fX, dm.BLOCK_SIZE_2, fZ);
    objWarp.transform.localEulerAngles = rotetion;
    objWarp.name = "SetFlag" + key;
    objSetFlags.Add(key, objWarp);
  }

  /// <summary>
  /// Plants flag p at the player's cell with the player's rotation, unless a planted flag already
  /// occupies that cell. It then swaps the p button for a return arrow in the same slot through
  /// ChangeItem.
  /// </summary>
  private void MakeWarpp()
  {
    if (IsSetWarp())
      return;

    // 配置
    int idx = 0;
    GameObject objWarp = Instantiate(prefabSetWarp[idx]) as GameObject;
    objWarp.transform.parent = objMazeBase.transform;
    objWarp.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objWarp.transform.localRotation = objPlayer.transform.localRotation;
    objWarp.name = "SetFlagp";
    objSetFlags.Add("p", objWarp);

    // アイテムリストを戻建するアイテムを追加
    GameObject objItem = Instantiate(prefabItemWarpArrow) as GameObject;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    objItem.name = "ItemWarpArrowP";
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    UIButton btnItem = objItem.GetComponent<UIButton>();
    UISprite spItem = objItem.GetComponent<UISprite>();
    spItem.spriteName = "FlagBackRed";
    btnItem.normalSprite = "FlagBackRed";
    EventDelegate.Add(btnItem.onClick, TapArrowp);
    ChangeItem("ItemWarpp", objItem);
  }

  /// <summary>
  /// Ignored while the player is disabled, moving, turning or showing the map. Otherwise it warps
  /// to flag p's position with the flag's rotation, uses up the arrow and deletes the planted flag,
  /// so neither the table nor the save keeps it.
  /// </summary>
  private void TapArrowp()
  {
    Player scriptPlayer = objPlayer.GetComponent<Player>();

	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}

    // 配置したワープへ移動
    GameObject objTarget = (GameObject)objSetFlags["p"];
    scriptPlayer.Warp(objTarget.transform.position, objTarget.transform.localEulerAngles);

    // 戻すアイテムを削除
    RemoveItem("ItemWarpArrowP");

    // 配置ワープアイテムの復元
    GameObject objItem = (GameObject)objSetFlags["p"];
    objSetFlags.Remove("p");
    Destroy(objItem);
  }

  /// <summary>
  /// Same as MakeWarpp, for flag q and its blue arrow.
  /// </summary>
  private void MakeWarpq()
  {
    if (IsSetWarp())
      return;

    // 配置
    int idx = 1;
    GameObject objWarp = Instantiate(prefabSetWarp[idx]) as GameObject;
    objWarp.transform.parent = objMazeBase.transform;
    objWarp.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objWarp.transform.localRotation = objPlayer.transform.localRotation;
    objWarp.name = "SetFlagq";
    objSetFlags.Add("q", objWarp);

    // アイテムリストを戻建するアイテムを追加
    GameObject objItem = Instantiate(prefabItemWarpArrow) as GameObject;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    objItem.name = "ItemWarpArrowQ";
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    UIButton btnItem = objItem.GetComponent<UIButton>();
    UISprite spItem = objItem.GetComponent<UISprite>();
    spItem.spriteName = "FlagBackBlue";
    btnItem.normalSprite = "FlagBackBlue";
    EventDelegate.Add(btnItem.onClick, TapArrowq);
    ChangeItem("ItemWarpq", objItem);
  }

  /// <summary>
  /// Same as TapArrowp, for flag q.
  /// </summary>
  private void TapArrowq()
  {
    Player scriptPlayer = objPlayer.GetComponent<Player>();

	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}

    // 配置したワープへ移動
    GameObject objTarget = (GameObject)objSetFlags["q"];
    scriptPlayer.Warp(objTarget.transform.position, objTarget.transform.localEulerAngles);

    // 戻すアイテムを削除
    RemoveItem("ItemWarpArrowQ");

    // 配置ワープアイテムの復元
    GameObject objItem = (GameObject)objSetFlags["q"];
    objSetFlags.Remove("q");
    Destroy(objItem);
  }

  /// <summary>
  /// Same as MakeWarpp, for flag r and its green arrow.
  /// </summary>
  private void MakeWarpr()
  {
    if (IsSetWarp())
      return;

    // 配置
    int idx = 2;
    GameObject objWarp = Instantiate(prefabSetWarp[idx]) as GameObject;
    objWarp.transform.parent = objMazeBase.transform;
    objWarp.transform.localPosition = new Vector3(objPlayer.transform.localPosition.x, dm.BLOCK_SIZE_2, objPlayer.transform.localPosition.z);
    objWarp.transform.localRotation = objPlayer.transform.localRotation;
    objWarp.name = "SetFlagr";
    objSetFlags.Add("r", objWarp);

    // アイテムリストを戻建するアイテムを追加
    GameObject objItem = Instantiate(prefabItemWarpArrow) as GameObject;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    objItem.name = "ItemWarpArrowR";
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    UIButton btnItem = objItem.GetComponent<UIButton>();
    UISprite spItem = objItem.GetComponent<UISprite>();
    spItem.spriteName = "FlagBackGreen";
    btnItem.normalSprite = "FlagBackGreen";
    EventDelegate.Add(btnItem.onClick, TapArrowr);
    ChangeItem("ItemWarpr", objItem);
  }

  /// <summary>
  /// Same as TapArrowp, for flag r.
  /// </summary>
  private void TapArrowr()
  {
    Player scriptPlayer = objPlayer.GetComponent<Player>();

	if (scriptPlayer.bDisabled || scriptPlayer.bMove || scriptPlayer.bTurn || scriptPlayer.isMoving || scriptPlayer.isShowMap) {
		return;
	}

    // 配置したワープへ移動
    GameObject objTarget = (GameObject)objSetFlags["r"];
    scriptPlayer.Warp(objTarget.transform.position, objTarget.transform.localEulerAngles);

    // 戻すアイテムを削除
    RemoveItem("ItemWarpArrowR");

    // 配置ワープアイテムの復元
    GameObject objItem = (GameObject)objSetFlags["r"];
    objSetFlags.Remove("r");
    Destroy(objItem);
  }

  // ワープ設置場所であるかどうか
  private bool IsSetWarp()
  {
	// True when any planted flag shares the player's x and z.
	Vector3 pPosition = objPlayer.transform.position;
	pPosition.y = 0;

	foreach (string key in objSetFlags.Keys) { 
		GameObject objFlag = (GameObject)objSetFlags[key];
		Vector3 fPosition = objFlag.transform.position;
		fPosition.y = 0;
		float dist = Vector3.Distance(fPosition, pPosition);
		if (dist==0.0f) {
			return true;
		}
	}
	return false;
  }
  
  /// <summary>
  /// Tutorial triggers, run only on levels 1 and 9 and keyed on the player's cell. On level 1, at
  /// row 3, column 1 swaps the forward hint for the turn hint, column 2 hides it, column 7 shows
  /// the back hint and column 6 hides it. On level 9, column 1 of row 3 shows the item hint.
  /// </summary>
  public void CheckHelp()
  {
      if (dm.iCurrentLevel != 1 && dm.iCurrentLevel != 9) { // チュートリアルの1と9以外抜ける
          return;
      }
	  
	  //Check Position
      int ix;
      int iy;
      GetMapPositionFromPosition(objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z, out ix, out iy);
      Debug.Log("iX:" + ix.ToString() + " iY:" + iy.ToString());
	  
	  // チュートリアル1
      if (dm.iCurrentLevel == 1) {
          if ((ix == 1) && (iy == 3)) {
              // 転回操作へ変更
              isShownHelpForward = false;
              isShownHelpTurn = true;
              ShowHelpLabel();
          }
          if ((ix == 2) && (iy == 3)) {
              // 次の説明へ
              isShownHelpTurn = false;
              ShowHelpLabel();
          }
          if ((ix == 7) && (iy == 3)) {
              // 反転操作へ
              isShownHelpBack = true;
              ShowHelpLabel();
          }
          if ((ix == 6) && (iy == 3)) {
              // 説明を消す
              isShownHelpBack = false;
              ShowHelpLabel();
          }
      }
      
      if ((dm.iCurrentLevel == 9) && (ix == 1) && (iy == 3)) {
          // 説明を出す
          isShownHelpItemLabel = true;
          ShowHelpLabel();
      }
  }
  
  /// <summary>
  /// Does nothing while stopped. A running dash counts down and updates its bar, ending below zero.
  /// A running freeze counts down instead of advancing the clock, turns the label red and returns
  /// early. When the freeze drops below zero, its overshoot goes back into timer, the colour
  /// returns and the normal advance below also runs that frame.
  /// </summary>
  void Update ()
  {
    if (bStopedTimer) {
      return;
    }
    
    if (bUseDashItem) {
      // 走力アップを使用中はスライダーを消費
      fDushTimer -= Time.deltaTime;
      if (fDushTimer < 0) {
        // 走力アップアイテムの内容物を破棄
        Player scriptPlayer = objPlayer.GetComponent<Player>();
        scriptPlayer.EndDash();
        // 走力アップアイテム表示を終了
        bUseDashItem = false;
        // 走力アップアイテムを表示領域からリムーブ
        RemoveItem("DashItem");
      } else {
        // 走力アップアイテムを表示領域から取得
        GameObject dashItem = GetItem("DashItem");
        if (dashItem != null) {
          // 走力アップアイテムのスライダーを更新
          GameObject progressObjSp = dashItem.transform.FindChild("ProgressBar").gameObject;
          UIProgressBar pb = progressObjSp.GetComponent<UIProgressBar>();
          // The bar shows the remaining fraction, e.g. 5 s of 20 gives 0.25.
          pb.value = fDushTimer / SPEEDUPTIME;
        }
      }
    }
    
    if (bUseStopItem) {
      // 停止アイテムを使用中はスライダーを消費
      fStopTimeTimer -= Time.deltaTime;
      if (fStopTimeTimer < 0) {
        // 使用中フラグを落とす
        bUseStopItem = false;
        // 停止アイテムの内容物を破棄
        timer += -fStopTimeTimer;
        // 停止アイテム表示を終了
        RemoveItem("TimeStopItem");
        // 停止終了時に色を戻す
        timerLable.color = colorTimeLabelTmp;
      } else {
        // 時間ラベルの更新
        int iTm = (int)timer;
        int iMinute = iTm / 60;
        int iSecond = iTm % 60;
        int iSSecond = (int)((timer % 1.0) * 10);
        // 停止アイテムを使用中は赤に変更
        timerLable.color = Color.red;
        // 停止アイテムを表示領域から取得
        GameObject timestopItem = GetItem("TimeStopItem");
        if (timestopItem != null) {
          // アイテムのスライダーを更新
          GameObject progressObjSp = timestopItem.transform.FindChild("ProgressBar").gameObject;
          UIProgressBar pb = progressObjSp.GetComponent<UIProgressBar>();
          pb.value = fStopTimeTimer / STOPTIME;
        }
        return;
      }
    }

    // Normal advance and display as m:ss.t. "D2" pads the seconds, so 9.4 s reads "0:09.4".
    timer += Time.deltaTime;
    int iTime = (int)timer;
    int iMin = iTime / 60;
    int iSec = iTime % 60;
    int iSSec = (int)((timer % 1.0) * 10);
    timerLable.text = iMin + ":" + iSec.ToString("D2") + "." + iSSec.ToString("D1");
  }

  /// <summary>
  /// Toggles between stopped and running. While stopped it resumes only in PLAYING; while running
  /// it stops the timer and disables the player.
  /// </summary>
  private void GoBack()
  {
      if (bStopedTimer) {
          if (state == GameState.PLAYING) {
              Player scriptPlayer = objPlayer.GetComponent<Player>();
              scriptPlayer.bDisabled = false;
              bStopedTimer = false;
          }
      } else {
          Player scriptPlayer = objPlayer.GetComponent<Player>();
          scriptPlayer.bDisabled = true;
          bStopedTimer = true;
      }
      sm.PlaySE(1);
  }
  
  /// <summary>
  /// Ignored after the goal or when already paused. Hides the item bar, stops the timer, disables
  /// the player, opens the pause popup and hides the hints.
  /// </summary>
  public void PushPause()
  {
    if (state == GameState.RESULT) {
      return;
    }
    if (bPause) {
        return;
    }
    bPause = true;

    itemScrollView.gameObject.SetActive(false);
    itemScrollViewContener.gameObject.SetActive(false);
    bStopedTimer = true;
    Player scriptPlayer = objPlayer.GetComponent<Player>();
    scriptPlayer.bDisabled = true;
    stopPopup.gameObject.SetActive(true);
    HideHelpLabel();
	sm.PlaySE(0);
    
    dm.ShowAdInPause();
  }
  
  /// <summary>
  /// Drops the saved session and goes back to the title scene; isLevelSelect is set unless in daily
  /// mode.
  /// </summary>
  public void PushPopupBack()
  {
	sm.PlaySE(1);
    dm.bLoadFrag = false;
	dm.RemoveLoadData();
    sm.PlaySE(1);
    dm.isLevelSelect = !dm.isDailyMode;
    Application.LoadLevel("Title");
    dm.HideAdAll();
  }
  
  /// <summary>
  /// Drops the saved session and reloads the game scene. dm.iCurrentLevel is unchanged, so the same
  /// level starts fresh.
  /// </summary>
  public void PushPopupRetry()
  {
	dm.bLoadFrag = false;
	dm.RemoveLoadData();
	sm.PlaySE(1);
    Application.LoadLevel("Game");
  }
  
  /// <summary>
  /// Closes the pause popup and reverses what PushPause hid and locked; the saved session is
  /// dropped as well.
  /// </summary>
  public void PushPopupRestart()
  {
	sm.PlaySE(0);
    dm.bLoadFrag = false;
    dm.RemoveLoadData();
    itemScrollView.gameObject.SetActive(true);
    itemScrollViewContener.gameObject.SetActive(true);
    bStopedTimer = false;
    bPause = false;
    Player scriptPlayer = objPlayer.GetComponent<Player>();
    scriptPlayer.bDisabled = false;
    stopPopup.gameObject.SetActive(false);
    ShowHelpLabel();
    objNGUIPanelCtrlButtons.SetActive(dm.iCtrlFingBtn != 0);
    dm.ShowAdGameHeader();
  }

  /// <summary>
  /// Raises dm.iCurrentLevel before reloading the scene, so the next level is built.
  /// </summary>
  public void PushPopupNext()
  {
	sm.PlaySE(0);
    dm.bLoadFrag = false;
	dm.RemoveLoadData();
	dm.iCurrentLevel++;
    Application.LoadLevel("Game");
  }
  
  /// <summary>
  /// Plays a sound and opens an external page.
  /// </summary>
  public void PushPopupThanks()
  {
	sm.PlaySE(0);
	Application.OpenURL("http://apps.example/");
  }
  
  /// <summary>
  /// Marks the cells the player can see, then redraws the minimap. A wall hit within one block
  /// ahead (a collider name containing "Wall") leaves the two diagonal cells ahead unmarked; the
  /// current cell, the cell ahead and the two side cells are always marked. With dm.iMapRotation
  /// nonzero the map keeps one orientation and the arrow turns; with 0 the map turns so the facing
  /// points up.
  /// </summary>
  public void RefreshMap(int iAngleY, float fX, float fZ)
  {
	int ix;
	int iy;
	GetMapPositionFromPosition(fX, fZ, out ix, out iy);
	
	RaycastHit hit;
	bool bHit = false;
	if (Physics.Raycast(objPlayer.transform.position, objPlayer.transform.forward, out hit, dm.BLOCK_SIZE)) {
        string objName = hit.collider.gameObject.name;
        if (0 <= objName.IndexOf("Wall")) {
          bHit = true;
        }
    }
    
	MarkMap(ix, iy);

	if ( SingletonMonoBehaviour<DataManager>.Instance.iMapRotation != 0 ) { // 矯正が無い場合
		
		switch(iAngleY) {
		case 0:
			if (!bHit) {
				// Facing 0 means +z, so ahead is row iy+1 and the sides are columns ix±1.
				MarkMap(ix-1, iy+1);
				MarkMap(ix+1, iy+1);
			}
			MarkMap(ix, iy+1);
			MarkMap(ix-1, iy);
			MarkMap(ix+1, iy);
			break;
		case 90:
			if (!bHit) {
				MarkMap(ix+1, iy+1);
				MarkMap(ix+1, iy-1);
			}
			MarkMap(ix+1, iy);
			MarkMap(ix, iy+1);
			MarkMap(ix, iy-1);
			break;
		case 180:
			if (!bHit) {
				MarkMap(ix-1, iy-1);
				MarkMap(ix+1, iy-1);
			}
			MarkMap(ix, iy-1);
			MarkMap(ix-1, iy);
			MarkMap(ix+1, iy);
			break;
		case 270:
			if (!bHit) {
				MarkMap(ix-1, iy+1);
				MarkMap(ix-1, iy-1);
			}
			MarkMap(ix-1, iy);
			MarkMap(ix, iy+1);
			MarkMap(ix, iy-1);
			break;
		}
		
		// draw
		MarkMap(ix, iy+1);

		// Window cell (i, j) shows grid row iy−5+i, column ix−5+j, so (5, 5) is the player, and
		// cells off the grid show "unknown". Here it lands on pixel [10−j, 10−i]: the cell one
		// column east (j 6) goes one row up, so +x is up and +z is to the left.
		for (int i=0; i<iMapWidthPixelCount; i++) {
			for (int j=0; j<iMapWidthPixelCount; j++) {
				if ((iy-5+i) < 0 || (ix-5+j) < 0 || (ix-5+j) >= iCol || (iy-5+i) >= iCol ) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "unknown";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkRoad) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "road";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkWall) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "wall";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkingRed) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "red";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkingBlue) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "blue";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkingGreen) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "green";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkingCyan) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "cyan";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkingMagenta) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "magenta";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkingYellow) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "yellow";
				}
				else if(mapData[iy-5+i,ix-5+j] == sMarkingOrange) {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "orange";
				}
                else if (mapData[iy - 5 + i, ix - 5 + j] == sMarkUseItemRoad) {
                    mapPixels[iMapWidthPixelCount - 1 - j, iMapWidthPixelCount - 1 - i].spriteName = "UnknownRoad";
                }
		    	else {
			    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "unknown";
				}
			}
		}
		mapPlayerPixel.spriteName = "main";
		// The arrow turns by 90 minus the yaw, so 0 gives 90 and 90 gives 0, matching +x being up.
		Vector3 direction = new Vector3(0, 0, -(iAngleY - 90));
		spPlayerPixel.gameObject.transform.eulerAngles = direction;
	}
	else { // 向き矯正あり
		
		// Each facing gets its own pixel mapping so the facing direction is drawn upward. Facing 0
		// uses [10−i, j], so the cell ahead (i 6) lands in row 4, above the player.
		switch(iAngleY) {
		case 0:
			if (!bHit) {
				MarkMap(ix-1, iy+1);
				MarkMap(ix+1, iy+1);
			}
			MarkMap(ix, iy+1);
			MarkMap(ix-1, iy);
			MarkMap(ix+1, iy);

			for (int i=0; i<iMapWidthPixelCount; i++) {
				for (int j=0; j<iMapWidthPixelCount; j++) {

					if ((iy-5+i) < 0 || (ix-5+j) < 0 || (ix-5+j) >= iCol || (iy-5+i) >= iCol ) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "unknown";
					}
			    	else if(mapData[iy-5+i,ix-5+j] == sMarkRoad) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "road";
					}
			    	else if(mapData[iy-5+i,ix-5+j] == sMarkWall) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "wall";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingRed) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "red";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingBlue) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "blue";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingGreen) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "green";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingCyan) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "cyan";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingMagenta) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "magenta";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingYellow) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "yellow";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingOrange) {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "orange";
					}
                    else if (mapData[iy - 5 + i, ix - 5 + j] == sMarkUseItemRoad) {
                        mapPixels[iMapWidthPixelCount - 1 - i, j].spriteName = "UnknownRoad";
                    }
					else {
				    	mapPixels[iMapWidthPixelCount-1-i, j].spriteName = "unknown";
					}
				}
			}
			break;
		// Facing 90 (+x) uses [10−j, 10−i], so the cell ahead (j 6) lands in row 4.
		case 90:
			if (!bHit) {
				MarkMap(ix+1, iy+1);
				MarkMap(ix+1, iy-1);
			}
			MarkMap(ix+1, iy);
			MarkMap(ix, iy+1);
			MarkMap(ix, iy-1);

			for (int i=0; i<iMapWidthPixelCount; i++) {
				for (int j=0; j<iMapWidthPixelCount; j++) {
					if ((iy-5+i) < 0 || (ix-5+j) < 0 || (ix-5+j) >= iCol || (iy-5+i) >= iCol ) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "unknown";
					}
			    	else if(mapData[iy-5+i,ix-5+j] == sMarkRoad) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "road";
					}
			    	else if(mapData[iy-5+i,ix-5+j] == sMarkWall) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "wall";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingRed) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "red";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingBlue) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "blue";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingGreen) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "green";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingCyan) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "cyan";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingMagenta) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "magenta";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingYellow) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "yellow";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingOrange) {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "orange";
					}
                    else if (mapData[iy - 5 + i, ix - 5 + j] == sMarkUseItemRoad) {
                        mapPixels[iMapWidthPixelCount - 1 - j, iMapWidthPixelCount - 1 - i].spriteName = "UnknownRoad";
                    }
					else {
				    	mapPixels[iMapWidthPixelCount-1-j, iMapWidthPixelCount-1-i].spriteName = "unknown";
					}
				}
			}
			break;
		// Facing 180 (−z) uses [i, 10−j], so the cell ahead (i 4) lands in row 4.
		case 180:
			if (!bHit) {
				MarkMap(ix-1, iy-1);
				MarkMap(ix+1, iy-1);
			}
			MarkMap(ix, iy-1);
			MarkMap(ix-1, iy);
			MarkMap(ix+1, iy);

			for (int i=0; i<iMapWidthPixelCount; i++) {
				for (int j=0; j<iMapWidthPixelCount; j++) {
					if ((iy-5+i) < 0 || (ix-5+j) < 0 || (ix-5+j) >= iCol || (iy-5+i) >= iCol ) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "unknown";
					}
			    	else if(mapData[iy-5+i,ix-5+j] == sMarkRoad) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "road";
					}
			    	else if(mapData[iy-5+i,ix-5+j] == sMarkWall) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "wall";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingRed) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "red";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingBlue) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "blue";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingGreen) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "green";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingCyan) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "cyan";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingMagenta) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "magenta";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingYellow) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "yellow";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingOrange) {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "orange";
					}
                    else if (mapData[iy - 5 + i, ix - 5 + j] == sMarkUseItemRoad) {
                        mapPixels[i, iMapWidthPixelCount - 1 - j].spriteName = "UnknownRoad";
                    }
					else {
				    	mapPixels[i, iMapWidthPixelCount-1-j].spriteName = "unknown";
					}
				}
			}
			break;
		// Facing 270 (−x) uses [j, i], so the cell ahead (j 4) lands in row 4.
		case 270:
			if (!bHit) {
				MarkMap(ix-1, iy+1);
				MarkMap(ix-1, iy-1);
			}
			MarkMap(ix-1, iy);
			MarkMap(ix, iy+1);
			MarkMap(ix, iy-1);

			for (int i=0; i<iMapWidthPixelCount; i++) {
				for (int j=0; j<iMapWidthPixelCount; j++) {
					if ((iy-5+i) < 0 || (ix-5+j) < 0 || (ix-5+j) >= iCol || (iy-5+i) >= iCol ) {
				    	mapPixels[j, i].spriteName = "unknown";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkRoad) {
				    	mapPixels[j, i].spriteName = "road";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkWall) {
				    	mapPixels[j, i].spriteName = "wall";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingRed) {
				    	mapPixels[j, i].spriteName = "red";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingBlue) {
				    	mapPixels[j, i].spriteName = "blue";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingGreen) {
				    	mapPixels[j, i].spriteName = "green";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingCyan) {
				    	mapPixels[j, i].spriteName = "cyan";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingMagenta) {
				    	mapPixels[j, i].spriteName = "magenta";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingYellow) {
				    	mapPixels[j, i].spriteName = "yellow";
					}
					else if(mapData[iy-5+i,ix-5+j] == sMarkingOrange) {
				    	mapPixels[j, i].spriteName = "orange";
					}
                    else if (mapData[iy - 5 + i, ix - 5 + j] == sMarkUseItemRoad) {
                        mapPixels[j, i].spriteName = "UnknownRoad";
                    }
					else {
				    	mapPixels[j, i].spriteName = "unknown";
					}
				}
			}
			break;
		}
		mapPlayerPixel.spriteName = "main";
	}
  }
  
  /// <summary>
  /// The first tap in READY, outside a pause, starts the level. The timer restarts from zero now,
  /// and StartGame unlocks the player 0.3 s later while the start label fades.
  /// </summary>
  private void On_SimpleTap(Gesture gesture)
  {
    if (state != GameState.READY) { return; }
    if (bPause) { return; }

    Debug.Log("GameController:On_SimpleTap");
    StartCoroutine(StartGame(0.3f));
    bStopedTimer = false;
    timer = 0.0f;
    iTween.FadeTo(objStartLabel, iTween.Hash("alpha", 0, "time", 0.3f));
  }
  
  /// <summary>
  /// After the wait, unlocks the player and the map button and enters PLAYING. It starts the
  /// forward hint on level 1 and shows the control buttons when dm.iCtrlFingBtn is nonzero.
  /// </summary>
  private IEnumerator StartGame(float waitTime)
  {
	yield return new WaitForSeconds(waitTime);
	
	Player scriptPlayer = objPlayer.GetComponent<Player>();
	scriptPlayer.bDisabled = false;
	mapButton.isEnabled = true;
	state = GameState.PLAYING;

    if (dm.iCurrentLevel == 1) {
        isShownHelpForward = true;
        ShowHelpLabel();
    }
    objNGUIPanelCtrlButtons.SetActive(dm.iCtrlFingBtn != 0);
	sm.PlaySE(0);
  }

    /// <summary>
    /// Logs mapData as text, one line per row.
    /// </summary>
    private void MapDebug()
    {
	    string debugMap = string.Empty;
	    for (int i=0; i<mapData.GetLength(0); i++) {
		    for (int j=0; j<mapData.GetLength(1); j++) {
				debugMap += mapData[i,j];
		    }
		    debugMap += "\n";
	    }
        Debug.Log(debugMap);
    }
    
	/// <summary>
	/// Converts local x and z to column and row. With BLOCK_SIZE 4 and BLOCK_SIZE_2 2, x 10 gives
	/// (10−2) / 4 = 2. The cast truncates, so x 9.9 gives 1.975, which becomes 1.
	/// </summary>
	private void GetMapPositionFromPosition(float fX, float fZ, out int ix, out int iy)
    {
        ix = (int)((fX - dm.BLOCK_SIZE_2) / dm.BLOCK_SIZE);
        iy = (int)((fZ - dm.BLOCK_SIZE_2) / dm.BLOCK_SIZE);
	}
	
	/// <summary>
	/// Marks a cell as seen. A cell holding any mark other than the item road mark stays; "0"
	/// becomes road and "1" becomes wall. Every other character, such as start, goal, warp or item
	/// letters, and the item road mark itself, becomes road.
	/// </summary>
	private void MarkMap(int iX, int iY)
	{
		// 既にマーク済みのポイントの場合、変更しない
		if (mapData[iY,iX] == sMarkRoad) { return; }
		if (mapData[iY,iX] == sMarkWall) { return; }
		if (mapData[iY,iX] == sMarkingRed) { return; }
		if (mapData[iY,iX] == sMarkingBlue) { return; }
		if (mapData[iY,iX] == sMarkingGreen) { return; }
		if (mapData[iY,iX] == sMarkingCyan) { return; }
		if (mapData[iY,iX] == sMarkingMagenta) { return; }
		if (mapData[iY,iX] == sMarkingYellow) { return; }
		if (mapData[iY,iX] == sMarkingOrange) { return; }

		if (mapData[iY,iX] == "0") {
			mapData[iY,iX] = sMarkRoad;
			return;
		}
		if (mapData[iY,iX] == "1") {
			mapData[iY,iX] = sMarkWall;
			return;
		}
		mapData[iY,iX] = sMarkRoad;
  }

    /// <summary>
    /// Map-item variant: "0" and other unmarked characters become the item road mark instead of
    /// road, walls still become walls, and cells already marked keep their mark.
    /// </summary>
    private void MarkMapUseItem(int iX, int iY)
    {
        if (mapData[iY, iX] == sMarkRoad) { return; }
        if (mapData[iY, iX] == sMarkWall) { return; }
        if (mapData[iY, iX] == sMarkingRed) { return; }
        if (mapData[iY, iX] == sMarkingBlue) { return; }
        if (mapData[iY, iX] == sMarkingGreen) { return; }
        if (mapData[iY, iX] == sMarkingCyan) { return; }
        if (mapData[iY, iX] == sMarkingMagenta) { return; }
        if (mapData[iY, iX] == sMarkingYellow) { return; }
        if (mapData[iY, iX] == sMarkingOrange) { return; }

        if (mapData[iY, iX] == "0") {
            mapData[iY, iX] = sMarkUseItemRoad;
            return;
        }
        if (mapData[iY, iX] == "1") {
            mapData[iY, iX] = sMarkWall;
            return;
        }
        mapData[iY, iX] = sMarkUseItemRoad;
    }
	
    /// <summary>
    /// Draws the whole grid on the wide map and moves the player marker onto the player's cell by
    /// copying that cell's anchors. With dm.isMapPopupRotate, each facing's mapping puts that
    /// direction up, as in RefreshMap's turning mode but with iCol−1 in place of 10. Otherwise the
    /// fixed mapping is used and the marker turns instead.
    /// </summary>
    public void RefreshMapPopup(int iAngleY, float fX, float fZ)
    {
        int ix;
        int iy;
        GetMapPositionFromPosition(fX, fZ, out ix, out iy);
        
        if (dm.isMapPopupRotate) { // 地図回転あり
            switch(iAngleY) {
            case 0:
                for (int i=0; i<iCol; i++) {
                    for (int j=0; j<iCol; j++) {
                        if ((ix == j) && (iy == i)) {
                            objMapPopupPlayerPixel.leftAnchor.absolute = mapPopupPixels[(iCol-1)-i, j].leftAnchor.absolute;
                            objMapPopupPlayerPixel.rightAnchor.absolute = mapPopupPixels[(iCol-1)-i, j].rightAnchor.absolute;
                            objMapPopupPlayerPixel.topAnchor.absolute = mapPopupPixels[(iCol-1)-i, j].topAnchor.absolute;
                            objMapPopupPlayerPixel.bottomAnchor.absolute = mapPopupPixels[(iCol-1)-i, j].bottomAnchor.absolute;
                            objMapPopupPlayerPixel.spriteName = "main";
                        }
                        if (mapData[i, j] == sMarkRoad) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "road";
                        }
                        else if (mapData[i, j] == sMarkWall) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "wall";
                        }
                        else if (mapData[i, j] == sMarkingRed) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "red";
                        }
                        else if (mapData[i, j] == sMarkingBlue) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "blue";
                        }
                        else if (mapData[i, j] == sMarkingGreen) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "green";
                        }
                        else if (mapData[i, j] == sMarkingCyan) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "cyan";
                        }
                        else if (mapData[i, j] == sMarkingMagenta) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "magenta";
                        }
                        else if (mapData[i, j] == sMarkingYellow) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "yellow";
                        }
                        else if (mapData[i, j] == sMarkingOrange) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "orange";
                        }
                        else if (mapData[i, j] == sMarkUseItemRoad) {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "UnknownRoad";
                        }
                        else {
                            mapPopupPixels[(iCol-1)-i, j].spriteName = "unknown";
                        }
                    }
                }
                break;
            case 90:
                for (int i=0; i<iCol; i++) {
                    for (int j=0; j<iCol; j++) {
                        if ((ix == j) && (iy == i)) {
                            objMapPopupPlayerPixel.leftAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].leftAnchor.absolute;
                            objMapPopupPlayerPixel.rightAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].rightAnchor.absolute;
                            objMapPopupPlayerPixel.topAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].topAnchor.absolute;
                            objMapPopupPlayerPixel.bottomAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].bottomAnchor.absolute;
                            objMapPopupPlayerPixel.spriteName = "main";
                        }
                        if (mapData[i, j] == sMarkRoad) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "road";
                        }
                        else if (mapData[i, j] == sMarkWall) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "wall";
                        }
                        else if (mapData[i, j] == sMarkingRed) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "red";
                        }
                        else if (mapData[i, j] == sMarkingBlue) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "blue";
                        }
                        else if (mapData[i, j] == sMarkingGreen) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "green";
                        }
                        else if (mapData[i, j] == sMarkingCyan) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "cyan";
                        }
                        else if (mapData[i, j] == sMarkingMagenta) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "magenta";
                        }
                        else if (mapData[i, j] == sMarkingYellow) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "yellow";
                        }
                        else if (mapData[i, j] == sMarkingOrange) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "orange";
                        }
                        else if (mapData[i, j] == sMarkUseItemRoad) {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "UnknownRoad";
                        }
                        else {
                            mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "unknown";
                        }
                    }
                }
                break;
            case 180:
                for (int i=0; i<iCol; i++) {
                    for (int j=0; j<iCol; j++) {
                        if ((ix == j) && (iy == i)) {
                            objMapPopupPlayerPixel.leftAnchor.absolute = mapPopupPixels[i, (iCol-1)-j].leftAnchor.absolute;
                            objMapPopupPlayerPixel.rightAnchor.absolute = mapPopupPixels[i, (iCol-1)-j].rightAnchor.absolute;
                            objMapPopupPlayerPixel.topAnchor.absolute = mapPopupPixels[i, (iCol-1)-j].topAnchor.absolute;
                            objMapPopupPlayerPixel.bottomAnchor.absolute = mapPopupPixels[i, (iCol-1)-j].bottomAnchor.absolute;
                            objMapPopupPlayerPixel.spriteName = "main";
                        }
                        if (mapData[i, j] == sMarkRoad) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "road";
                        }
                        else if (mapData[i, j] == sMarkWall) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "wall";
                        }
                        else if (mapData[i, j] == sMarkingRed) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "red";
                        }
                        else if (mapData[i, j] == sMarkingBlue) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "blue";
                        }
                        else if (mapData[i, j] == sMarkingGreen) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "green";
                        }
                        else if (mapData[i, j] == sMarkingCyan) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "cyan";
                        }
                        else if (mapData[i, j] == sMarkingMagenta) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "magenta";
                        }
                        else if (mapData[i, j] == sMarkingYellow) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "yellow";
                        }
                        else if (mapData[i, j] == sMarkingOrange) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "orange";
                        }
                        else if (mapData[i, j] == sMarkUseItemRoad) {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "UnknownRoad";
                        }
                        else {
                            mapPopupPixels[i, (iCol-1)-j].spriteName = "unknown";
                        }
                    }
                }
                break;
            case 270:
                for (int i=0; i<iCol; i++) {
                    for (int j=0; j<iCol; j++) {
                        if ((ix == j) && (iy == i)) {
                            objMapPopupPlayerPixel.leftAnchor.absolute = mapPopupPixels[j, i].leftAnchor.absolute;
                            objMapPopupPlayerPixel.rightAnchor.absolute = mapPopupPixels[j, i].rightAnchor.absolute;
                            objMapPopupPlayerPixel.topAnchor.absolute = mapPopupPixels[j, i].topAnchor.absolute;
                            objMapPopupPlayerPixel.bottomAnchor.absolute = mapPopupPixels[j, i].bottomAnchor.absolute;
                            objMapPopupPlayerPixel.spriteName = "main";
                        }
                        if (mapData[i, j] == sMarkRoad) {
                            mapPopupPixels[j, i].spriteName = "road";
                        }
                        else if (mapData[i, j] == sMarkWall) {
                            mapPopupPixels[j, i].spriteName = "wall";
                        }
                        else if (mapData[i, j] == sMarkingRed) {
                            mapPopupPixels[j, i].spriteName = "red";
                        }
                        else if (mapData[i, j] == sMarkingBlue) {
                            mapPopupPixels[j, i].spriteName = "blue";
                        }
                        else if (mapData[i, j] == sMarkingGreen) {
                            mapPopupPixels[j, i].spriteName = "green";
                        }
                        else if (mapData[i, j] == sMarkingCyan) {
                            mapPopupPixels[j, i].spriteName = "cyan";
                        }
                        else if (mapData[i, j] == sMarkingMagenta) {
                            mapPopupPixels[j, i].spriteName = "magenta";
                        }
                        else if (mapData[i, j] == sMarkingYellow) {
                            mapPopupPixels[j, i].spriteName = "yellow";
                        }
                        else if (mapData[i, j] == sMarkingOrange) {
                            mapPopupPixels[j, i].spriteName = "orange";
                        }
                        else if (mapData[i, j] == sMarkUseItemRoad) {
                            mapPopupPixels[j, i].spriteName = "UnknownRoad";
                        }
                        else {
                            mapPopupPixels[j, i].spriteName = "unknown";
                        }
                    }
                }
                break;
            }
        } else { // 地図回転なし
            for (int i=0; i<iCol; i++) {
                for (int j=0; j<iCol; j++) {
                    if ((ix == j) && (iy == i)) {
                        objMapPopupPlayerPixel.leftAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].leftAnchor.absolute;
                        objMapPopupPlayerPixel.rightAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].rightAnchor.absolute;
                        objMapPopupPlayerPixel.topAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].topAnchor.absolute;
                        objMapPopupPlayerPixel.bottomAnchor.absolute = mapPopupPixels[(iCol-1)-j, (iCol-1)-i].bottomAnchor.absolute;
                        objMapPopupPlayerPixel.spriteName = "main";
                        // Same 90-minus-yaw rule as the minimap arrow; 180 gives −90, written as
                        // 270.
                        switch(iAngleY) {
                        case 0:
                            objMapPopupPlayerPixel.gameObject.transform.localEulerAngles = new Vector3(0, 0, 90);
                            break;
                        case 90:
                            objMapPopupPlayerPixel.gameObject.transform.localEulerAngles = new Vector3(0, 0, 0);
                            break;
                        case 180:
                            objMapPopupPlayerPixel.gameObject.transform.localEulerAngles = new Vector3(0, 0, 270);
                            break;
                        case 270:
                            objMapPopupPlayerPixel.gameObject.transform.localEulerAngles = new Vector3(0, 0, 180);
                            break;
                        }
                    } 
                    
                    if (mapData[i, j] == sMarkRoad) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "road";
                    }
                    else if (mapData[i, j] == sMarkWall) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "wall";
                    }
                    else if (mapData[i, j] == sMarkingRed) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "red";
                    }
                    else if (mapData[i, j] == sMarkingBlue) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "blue";
                    }
                    else if (mapData[i, j] == sMarkingGreen) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "green";
                    }
                    else if (mapData[i, j] == sMarkingCyan) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "cyan";
                    }
                    else if (mapData[i, j] == sMarkingMagenta) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "magenta";
                    }
                    else if (mapData[i, j] == sMarkingYellow) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "yellow";
                    }
                    else if (mapData[i, j] == sMarkingOrange) {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "orange";
                    }
                    else if (mapData[i, j] == sMarkUseItemRoad) {
                        mapPopupPixels[(iCol - 1) - j, (iCol - 1) - i].spriteName = "UnknownRoad";
                    }
                    else {
                        mapPopupPixels[(iCol-1)-j, (iCol-1)-i].spriteName = "unknown";
                    }
                }
            }
        }
    }
	
    /// <summary>
    /// Opens the wide map unless the level is over or paused. It redraws the map, hides the minimap
    /// and its button, disables the player and plays the popup's scale tween forward.
    /// </summary>
    public void ClickMap()
    {
        if (state == GameState.RESULT) {
		  return;
	    }
        if (bPause) { return; }
        RefreshMapPopup(Mathf.RoundToInt(objPlayer.transform.localEulerAngles.y) % 360, objPlayer.transform.localPosition.x, objPlayer.transform.localPosition.z);
        bShowWideMap = true;
        mapButton.isEnabled = false;
        mapButton.gameObject.SetActive(false);
        widgetMiniMap.gameObject.SetActive(false);
        Player scriptPlayer = objPlayer.GetComponent<Player>();
        scriptPlayer.bDisabled = true;
        TweenScale tz = mapPop.GetComponent<TweenScale>();
        tz.enabled = true;
        tz.PlayForward();
      HideHelpLabel();
		sm.PlaySE(0);
    }
  
  /// <summary>
  /// Closes the wide map by reversing the tween. The player stays disabled until EndMapAnimation,
  /// and the control buttons return only when dm.iCtrlFingBtn is nonzero.
  /// </summary>
  public void HiddonWideMap()
  {
    bShowWideMap = false;
    Player scriptPlayer = objPlayer.GetComponent<Player>();
    scriptPlayer.bDisabled = true;
    TweenScale tz = mapPop.GetComponent<TweenScale>();
    tz.enabled = true;
    tz.PlayReverse();
	sm.PlaySE(1);
    ShowHelpLabel();
    objNGUIPanelCtrlButtons.SetActive(dm.iCtrlFingBtn != 0);
  }
  
  /// <summary>
  /// Re-enables the player. The minimap and its button come back only when the wide map is closed.
  /// </summary>
  public void EndMapAnimation()
  {
	Player scriptPlayer = objPlayer.GetComponent<Player>();
	scriptPlayer.bDisabled = false;
	if (!bShowWideMap) {
		mapButton.isEnabled = true;
		mapButton.gameObject.SetActive(true);
		widgetMiniMap.gameObject.SetActive(true);
	}
  }

  // 所持アイテムを追加する
  private void AddItem(GameObject obj)
  {
    // Puts the item in the first free slot, shows that panel and routes drags to the scroll view.
    // The pickup sound plays in every case.
    for (int i=0; i< iItemCount; i++) {
      if (items[i] == null) {
        itemPanels[i].SetActive(true);
        obj.transform.parent = itemPanels[i].transform;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        // ドラッグイベントを親スクロールビューに渡す UIDragScrollView
        UIDragScrollView dragScrollView = obj.GetComponent<UIDragScrollView>();
        dragScrollView.scrollView = itemScrollView;
        items[i] = obj;
        break;
      }
    }
    SoundManager.Instance.PlaySE(6);
  }

    /// <summary>
    /// Frees the first slot whose item has this name, hides its panel and destroys the item;
    /// nothing happens when no slot matches.
    /// </summary>
    public void RemoveItem(string Name)
    {
        for (int i=0; i<iItemCount; i++) {
            if ( (items[i] != null) && (items[i].name == Name) ) {
                itemPanels[i].SetActive(false);
                GameObject obj = items[i];
                items[i] = null;
                Destroy(obj);
                break;
            }
        }
    }

    // Nameに応じてobjectを返す
    private GameObject GetItem(string Name)
    {
        // Returns the first item with this name, or null.
        for (int i = 0; i < iItemCount; i++) {
            if ((items[i] != null) && (items[i].name == Name)) {
                return items[i];
            }
        }
        return null;
    }

  // 所持アイテムを変更する
  public void ChangeItem(string Name, GameObject obj)
  {
    // Swaps the named item for obj in the same slot, so a flag's button and its return arrow share
    // one position.
    for (int i=0; i<iItemCount; i++) {
      if ( (items[i] != null) && (items[i].name == Name) ) {
        GameObject objOld = items[i];
        items[i] = null;
        Destroy(objOld);
        obj.transform.parent = itemPanels[i].transform;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        // ドラッグイベントを親スクロールビューに渡す UIDragScrollView
        UIDragScrollView dragScrollView = obj.GetComponent<UIDragScrollView>();
        dragScrollView.scrollView = itemScrollView;
        items[i] = obj;
        break;
      }
    }
  }
  
  //一時停止（復帰）
  private void OnApplicationPause(bool pauseStatus) {
    // On suspend, saves the session only while PLAYING. Fields are comma-separated under the
    // invariant culture, so decimals use "." and never clash with the separators.
    if (pauseStatus) { 
      // Pause
      if ((state == GameState.READY) || (state == GameState.RESULT)) {
        return;
      }
	    // 区切りの "," と混ざらないよう小数点は "." で書く
	    CultureInfo culture = Thread.CurrentThread.CurrentCulture;
	    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
	    string sSaveData = string.Empty;
	    // Field order: level, state code, pause flag, timer, dash and freeze remaining times,
	    // position x y z, Euler angles x y z, 15 slot names or "-", the map string, then the
	    // 8-field object records.
	    sSaveData = sSaveData + dm.iCurrentLevel + ",";
      int iState = 0;
      if (state == GameState.READY) {
        iState = 1;
      } else if (state == GameState.PLAYING) {
        iState = 2;
      } else if (state == GameState.RESULT) {
        iState = 3;
      }
	    sSaveData = sSaveData + iState + ",";
        if (bPause) {
		  sSaveData = sSaveData + "1,";
        } else {
		  sSaveData = sSaveData + "0,";
        }
	    sSaveData = sSaveData + timer + ",";
	    sSaveData = sSaveData + fDushTimer + ",";
	    sSaveData = sSaveData + fStopTimeTimer + ",";
	    sSaveData = sSaveData + objPlayer.transform.position.x + "," + objPlayer.transform.position.y + "," + objPlayer.transform.position.z + ",";
	    sSaveData = sSaveData + objPlayer.transform.localEulerAngles.x + "," + objPlayer.transform.localEulerAngles.y + "," + objPlayer.transform.localEulerAngles.z + ",";
        for (int i = 0; i < items.Length; i++) { 
          GameObject item = items[i];
          if (item != null) {
            sSaveData = sSaveData + item.name + ",";
          } else {
            sSaveData = sSaveData + "-,";
          }
        }
	    string sSaveMap = string.Empty;
	    for (int i=0; i<mapData.GetLength(0); i++) {
		    for (int j=0; j<mapData.GetLength(1); j++) {
			    sSaveMap = sSaveMap + mapData[i,j];
		    }
	    }
	    // Row-major, one character per cell, the same order Start restores from.
	    sSaveData = sSaveData + sSaveMap + ',';
        string sItem = GetSetingItemsForString();
        sSaveData += sItem;
        Thread.CurrentThread.CurrentCulture = culture;
        // The last record ends with a comma, which is dropped so the string does not end in an
        // empty field.
        if (sSaveData.Substring(sSaveData.Length-1) == ",") {
            sSaveData = sSaveData.Remove(sSaveData.Length-1);
        }

        dm.SaveGamePlayData(sSaveData);
      dm.SaveDailyMazeData();
    } else {
      // Restart
    }
  }

  // アイテム設置情報文字列取得
  private string GetSetingItemsForString()
  {
    // Builds the 8-field records: name, local x y z, local Euler x y z and a flag. The flag is "0"
    // except for doors, which write "1" when open. Picked-up single items are skipped because
    // their destroyed objects compare equal to null.
    string sItems = string.Empty;
    // 水平アイテムフラグ
    foreach (string key in objItemFlags.Keys) {
      GameObject objItemFlag = (GameObject)objItemFlags[key];
      if (objItemFlag != null) {
        sItems = sItems + objItemFlag.name + "," + objItemFlag.transform.localPosition.x + "," + objItemFlag.transform.localPosition.y + "," + objItemFlag.transform.localPosition.z + "," + objItemFlag.transform.localEulerAngles.x + "," + objItemFlag.transform.localEulerAngles.y + "," + objItemFlag.transform.localEulerAngles.z + ",0," ;
      }
    }
    // 設置アイテムフラグ
    foreach (string key in objSetFlags.Keys) {
      GameObject objSetFlag = (GameObject)objSetFlags[key];
      if (objSetFlag != null) {
        sItems = sItems + objSetFlag.name + "," + objSetFlag.transform.localPosition.x + "," + objSetFlag.transform.localPosition.y + "," + objSetFlag.transform.localPosition.z + "," + objSetFlag.transform.localEulerAngles.x + "," + objSetFlag.transform.localEulerAngles.y + "," + objSetFlag.transform.localEulerAngles.z + ",0," ;
      }
    }
    // 鍵
    foreach (string key in objKeys.Keys) { 
      GameObject objKey = (GameObject)objKeys[key];
      if (objKey != null) {
        sItems = sItems + objKey.name + "," + objKey.transform.localPosition.x + "," + objKey.transform.localPosition.y + "," + objKey.transform.localPosition.z + "," + objKey.transform.localEulerAngles.x + "," + objKey.transform.localEulerAngles.y + "," + objKey.transform.localEulerAngles.z + ",0," ;
      }
    }
    // ドア
    foreach (string key in objDoors.Keys) { 
      GameObject objDoor = (GameObject)objDoors[key];
      if (objDoor != null) {
        sItems = sItems + objDoor.name + "," + objDoor.transform.localPosition.x + "," + objDoor.transform.localPosition.y + "," + objDoor.transform.localPosition.z + "," + objDoor.transform.localEulerAngles.x + "," + objDoor.transform.localEulerAngles.y + "," + objDoor.transform.localEulerAngles.z + "," ;
        DoorController dc = objDoor.GetComponent<DoorController>();
        if (dc.bOpened) {
          sItems = sItems + "1," ;
        } else {
          sItems = sItems + "0," ;
        }
      }
    }
    // マーカー
    for (int i = 0; i < objMarkers.Count; i++) { 
      GameObject objMarker = (GameObject)objMarkers[i];
      if (objMarker != null) {
        sItems = sItems + objMarker.name + "," + objMarker.transform.localPosition.x + "," + objMarker.transform.localPosition.y + "," + objMarker.transform.localPosition.z + "," + objMarker.transform.localEulerAngles.x + "," + objMarker.transform.localEulerAngles.y + "," + objMarker.transform.localEulerAngles.z + ",0," ;
      }
    }
    // 設置したマーカー
    foreach (string key in objSetMarkers.Keys) { 
      GameObject objFoot = (GameObject)objSetMarkers[key];
      if (objFoot != null) {
        sItems = sItems + objFoot.name + "," + objFoot.transform.localPosition.x + "," + objFoot.transform.localPosition.y + "," + objFoot.transform.localPosition.z + "," + objFoot.transform.localEulerAngles.x + "," + objFoot.transform.localEulerAngles.y + "," + objFoot.transform.localEulerAngles.z + ",0," ;
      }
    }
    // スペシャルアイテムを含む
    if (objMakeMap != null) {
      // 地図アイテム
      sItems = sItems + objMakeMap.name + "," + objMakeMap.transform.localPosition.x + "," + objMakeMap.transform.localPosition.y + "," + objMakeMap.transform.localPosition.z + "," + objMakeMap.transform.localEulerAngles.x + "," + objMakeMap.transform.localEulerAngles.y + "," + objMakeMap.transform.localEulerAngles.z + ",0,";
    }
    if (objLookDown != null) {
      // 下方監視アイテム
      sItems = sItems + objLookDown.name + "," + objLookDown.transform.localPosition.x + "," + objLookDown.transform.localPosition.y + "," + objLookDown.transform.localPosition.z + "," + objLookDown.transform.localEulerAngles.x + "," + objLookDown.transform.localEulerAngles.y + "," + objLookDown.transform.localEulerAngles.z + ",0,";
    }
    if (objDash != null) {
      // 走力アップアイテム
      sItems = sItems + objDash.name + "," + objDash.transform.localPosition.x + "," + objDash.transform.localPosition.y + "," + objDash.transform.localPosition.z + "," + objDash.transform.localEulerAngles.x + "," + objDash.transform.localEulerAngles.y + "," + objDash.transform.localEulerAngles.z + ",0,";
    }
    if (objTimeStop != null) {
      // 制限時間停止アイテム
      sItems = sItems + objTimeStop.name + "," + objTimeStop.transform.localPosition.x + "," + objTimeStop.transform.localPosition.y + "," + objTimeStop.transform.localPosition.z + "," + objTimeStop.transform.localEulerAngles.x + "," + objTimeStop.transform.localEulerAngles.y + "," + objTimeStop.transform.localEulerAngles.z + ",0,";
    }
    if (objTreasure != null) {
      // 宝物
      sItems = sItems + objTreasure.name + "," + objTreasure.transform.localPosition.x + "," + objTreasure.transform.localPosition.y + "," + objTreasure.transform.localPosition.z + "," + objTreasure.transform.localEulerAngles.x + "," + objTreasure.transform.localEulerAngles.y + "," + objTreasure.transform.localEulerAngles.z + ",0,";
    }
    return sItems;
  }

  // Key
  private void CreateKeyItem(int i, string key)
  {
    // Rebuilds a key button straight into slot i instead of through AddItem, so it keeps its saved
    // slot and plays no sound; the letter goes to Player.GetKey again.
    GameObject objItem = Instantiate(prefabItemKey) as GameObject;
    objItem.name = "KeyItem" + key;
    Player scriptPlayer = objPlayer.GetComponent<Player>();
    scriptPlayer.GetKey(key);
    itemPanels[i].SetActive(true);
    UISprite spKey = objItem.GetComponent<UISprite>();
    switch(key) {
      case "h":
        spKey.spriteName = "KeyYellow";
        break;
      case "i":
        spKey.spriteName = "KeyRed";
        break;
      case "j":
        spKey.spriteName = "KeyBlue";
        break;
      case "k":
        spKey.spriteName = "KeyGreen";
        break;
    }
    objItem.transform.parent = itemPanels[i].transform;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    items[i] = objItem;
  }
  // Dash
  private void CreateDashItem(int i)
  {
    // Restores an active dash: the player's dash restarts, and the bar shows fDushTimer, already
    // set from the save.
    Player scriptPlayer = objPlayer.GetComponent<Player>();
    scriptPlayer.GetDash();
    bUseDashItem = true;
    GameObject objItem = Instantiate(prefabItemDash) as GameObject;
    objItem.name = "DashItem";
    itemPanels[i].SetActive(true);
    objItem.transform.parent = itemPanels[i].transform;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    GameObject progressObjSp = objItem.transform.FindChild("ProgressBar").gameObject;
    UIProgressBar pb = progressObjSp.GetComponent<UIProgressBar>();
    pb.value = fDushTimer / SPEEDUPTIME;
    items[i] = objItem;
  }
  // TimeStop
  private void CreateTimeStopItem(int i)
  {
    // Restores an active freeze; fStopTimeTimer was already set from the save.
    bUseStopItem = true;
    GameObject objItem = Instantiate(prefabItemTimeStop) as GameObject;
    objItem.name = "TimeStopItem";
    itemPanels[i].SetActive(true);
    objItem.transform.parent = itemPanels[i].transform;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    GameObject progressObjSp = objItem.transform.FindChild("ProgressBar").gameObject;
    UIProgressBar pb = progressObjSp.GetComponent<UIProgressBar>();
    pb.value = fStopTimeTimer / STOPTIME;
    items[i] = objItem;
  }
  // LookDown
  private void CreateLookDownItem(int i)
  {
    // Restores the look-down button with its StartLookDown handler.
    objLookDownItem = Instantiate(prefabItemLookDown) as GameObject;
    objLookDownItem.name = "LookDownItem";
    UIButton btnLookDown = objLookDownItem.GetComponent<UIButton>();
    EventDelegate.Add(btnLookDown.onClick, StartLookDown);
    itemPanels[i].SetActive(true);
    objLookDownItem.transform.parent = itemPanels[i].transform;
    objLookDownItem.transform.localScale = Vector3.one;
    objLookDownItem.transform.localPosition = Vector3.zero;
    UIDragScrollView dragScrollView = objLookDownItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    items[i] = objLookDownItem;
  }
  // MarkerX
  private void CreateMarkerItem(int i, string num)
  {
    // Restores a pen button with the handler and sprite for its digit.
    GameObject objItem = Instantiate(prefabItemMarker) as GameObject;
    objItem.name = "MarkerItem" + num;
    UISprite spMarker = objItem.GetComponent<UISprite>();
    UIButton btnMarker = objItem.GetComponent<UIButton>();
    switch (num) {
    case "0":
      EventDelegate.Add(btnMarker.onClick, MakeMarker0);
      spMarker.spriteName = "PenRed";
      btnMarker.normalSprite = "PenRed";
      break;
    case "1":
      EventDelegate.Add(btnMarker.onClick, MakeMarker1);
      spMarker.spriteName = "PenBlue";
      btnMarker.normalSprite = "PenBlue";
      break;
    case "2":
      EventDelegate.Add(btnMarker.onClick, MakeMarker2);
      spMarker.spriteName = "PenGreen";
      btnMarker.normalSprite = "PenGreen";
      break;
    case "3":
      EventDelegate.Add(btnMarker.onClick, MakeMarker3);
      spMarker.spriteName = "PenCyan";
      btnMarker.normalSprite = "PenCyan";
      break;
    case "4":
      EventDelegate.Add(btnMarker.onClick, MakeMarker4);
      spMarker.spriteName = "PenMagenta";
      btnMarker.normalSprite = "PenMagenta";
      break;
    case "5":
      EventDelegate.Add(btnMarker.onClick, MakeMarker5);
      spMarker.spriteName = "PenYellow";
      btnMarker.normalSprite = "PenYellow";
      break;
    case "6":
      EventDelegate.Add(btnMarker.onClick, MakeMarker6);
      spMarker.spriteName = "PenOrange";
      btnMarker.normalSprite = "PenOrange";
      break;
    }
    itemPanels[i].SetActive(true);
    objItem.transform.parent = itemPanels[i].transform;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    items[i] = objItem;
  }

  // warp flag
  private void CreateFlagItem(int i, string key)
  {
    // Restores a flag button and records it in objItemFlagItems, as a pickup would.
    GameObject objItem = Instantiate(prefabItemWarp) as GameObject;
    itemPanels[i].SetActive(true);
    objItem.transform.parent = itemPanels[i].transform;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    UIButton btnItem = objItem.GetComponent<UIButton>();
    UISprite spItem = objItem.GetComponent<UISprite>();
    switch(key) {
    case "p":
      EventDelegate.Add(btnItem.onClick, MakeWarpp);
      objItem.name = "ItemWarpp";
      spItem.spriteName = "FlagRed";
      btnItem.normalSprite = "FlagRed";
      break;
    case "q":
      EventDelegate.Add(btnItem.onClick, MakeWarpq);
      objItem.name = "ItemWarpq";
      spItem.spriteName = "FlagBlue";
      btnItem.normalSprite = "FlagBlue";
      break;
    case "r":
      EventDelegate.Add(btnItem.onClick, MakeWarpr);
      objItem.name = "ItemWarpr";
      spItem.spriteName = "FlagGreen";
      btnItem.normalSprite = "FlagGreen";
      break;
    }
    items[i] = objItem;
    objItemFlagItems.Add(key, objItem);
  }
  // warp arrow
  private void CreateFlagArrowItem(int i, string key)
  {
    // Arrow keys arrive as uppercase P, Q or R because the saved arrow names end in uppercase.
    itemPanels[i].SetActive(true);
    GameObject objItem = Instantiate(prefabItemWarpArrow) as GameObject;
    objItem.transform.parent = itemPanels[i].transform;
    objItem.transform.localScale = Vector3.one;
    objItem.transform.localPosition = Vector3.zero;
    UIDragScrollView dragScrollView = objItem.GetComponent<UIDragScrollView>();
    dragScrollView.scrollView = itemScrollView;
    UIButton btnItem = objItem.GetComponent<UIButton>();
    UISprite spItem = objItem.GetComponent<UISprite>();
    switch(key) {
    case "P":
      EventDelegate.Add(btnItem.onClick, TapArrowp);
      objItem.name = "ItemWarpArrowP";
      spItem.spriteName = "FlagBackRed";
      btnItem.normalSprite = "FlagBackRed";
      break;
    case "Q":
      EventDelegate.Add(btnItem.onClick, TapArrowq);
      objItem.name = "ItemWarpArrowQ";
      spItem.spriteName = "FlagBackBlue";
      btnItem.normalSprite = "FlagBackBlue";
      break;
    case "R":
      EventDelegate.Add(btnItem.onClick, TapArrowr);
      objItem.name = "ItemWarpArrowR";
      spItem.spriteName = "FlagBackGreen";
      btnItem.normalSprite = "FlagBackGreen";
      break;
    }
    items[i] = objItem;
  }
  
  /// <summary>
  /// Shows the result ads after the given delay.
  /// </summary>
  private IEnumerator ShowResultAd(float waitTime)
  {
	yield return new WaitForSeconds(waitTime);
	
	dm.ShowAdInResult();
	ShowInste();
	imobaNative.Show();//アフィリエイト
  }
  
  private void RequestAdMobInste()
  {
	dm.RequestAdMobInterstitial();
  }

	/// <summary>
	/// Daily mode shows the interstitial when playCntDailyAfterRun is 1, otherwise when
	/// dm.IsHitGameEndInterstitialDisplay agrees; other modes use only that check.
	/// </summary>
	private void ShowInste()
	{
		if (dm.isDailyMode) {
			if (dm.playCntDailyAfterRun == 1) { // クリア後、「もう一度」進まずにタイトルに戻りすぐにデイリーを開始した場合 1回目で表示
                dm.ShowAdsInterstitial();
			}
			else if (dm.IsHitGameEndInterstitialDisplay()) {
                dm.ShowAdsInterstitial();
			}
		}
		else if (dm.IsHitGameEndInterstitialDisplay()) {
            dm.ShowAdsInterstitial();
		}
	}
}
