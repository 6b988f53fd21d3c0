/*
 * Drives a first-person player that moves one grid block at a time through a maze, using touch
 * gestures or on-screen buttons, and animates every step, turn, wall bump, warp and overhead map
 * view with iTween. Input handlers and button methods mostly set request state (bMove, bTurn,
 * swipeType, the forward-button counter), and Update reads it each frame to call MoveForward or
 * Turn. While a tween runs, isMoving blocks new moves. iTween's oncomplete messages call back into
 * this class to clear that lock and send the new heading and position to GameController.
 * Animations made of several parallel tweens keep one flag per tween and continue only once every
 * flag in the group is set.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Seconds for one step or quarter turn at normal speed; in dash mode MoveForward, MoveBack and
    /// Turn use 0.1 instead.
    /// </summary>
    const double dForWardAnimTime = 0.2; //前進のアニメーション時間
    const double dDashSpeed = 0.5; //ダッシュのスピード；
    /// <summary>
    /// Local y height the player rises to for the overhead map view in MoveUpAnim1.
    /// </summary>
    const int iLookDownHeight = 115;  //地図を見るときの高さ

    public GameObject prefabPlayerMarker;	// player mark
    /// <summary>
    /// Marker instance placed on the floor under the player while looking down; created in
    /// MoveUpAnim1Complete and destroyed in MoveUpAnim2Complete.
    /// </summary>
    GameObject objPlayerMarker;				// player mark

    GameController gameControllerScript;

    /// <summary>
    /// While true, Update does nothing and CheckTouchArea rejects ordinary touches; it is set
    /// during warps, wall bumps and the look-down view.
    /// </summary>
    public bool bDisabled;//操作無効
    /// <summary>
    /// Request for one forward step; MoveForward returns before clearing it while a tween runs, so
    /// a request made during movement is retried every frame until the step can start.
    /// </summary>
    public bool bMove;//移動
    public bool bTurn;//振り返るかどうか
    /// <summary>
    /// True while a step, turn, bump or warp tween is running; MoveForward, MoveBack, Turn, Warp
    /// and MoveUpLookDown return early while it is set.
    /// </summary>
    public bool isMoving;//移動中
    public bool isShowMap;//地図を表示中

    // 前進 ダッシュ
    const float fForwardXAniTime = 0.05f;

    /// <summary>
    /// Pending swipe or button turn direction; Update passes it to Turn while bTurn is set, and it
    /// goes back to None once handled.
    /// </summary>
    EasyTouch.SwipeType swipeType;	//方向

    /// <summary>
    /// One flag per tween of the two warp phases: WarpAnim2 and WarpCompleted act only after all
    /// three flags of the phase before are true, and WarpCompleted clears all six.
    /// </summary>
    bool bWarpAnim1Rotate;
    bool bWarpAnim1Move;
    bool bWarpAnim1Fade;
    bool bWarpAnim2Rotate;
    bool bWarpAnim2Move;
    bool bWarpAnim2Fade;

    /// <summary>
    /// Set by GetKey for the matching mark letter.
    /// </summary>
    public bool bGetKeyH;//h,i-key Getフラグ
    public bool bGetKeyI;
    public bool bGetKeyJ;
    public bool bGetKeyK;

    bool isDash;//ダッシュ

    /// <summary>
    /// True while the overhead map view is shown; the next touch that reaches CheckTouchArea starts
    /// the return animation.
    /// </summary>
    bool bLookDown;			// 地図を見るフラグ
    /// <summary>
    /// Completion flags for the rotate and move tweens of the rise (Anim1) and return (Anim2)
    /// animations of the map view.
    /// </summary>
    bool bLookDownAnim1Rotate;
    bool bLookDownAnim1Move;
    bool bLookDownAnim2Rotate;
    bool bLookDownAnim2Move;

    /// <summary>
    /// Target angles of the current warp, kept so WarpAnim2 can spin back by 720 degrees around the
    /// same heading.
    /// </summary>
    Vector3 tempWarpAnim;
    Transform tempLookDown;

    /// <summary>
    /// Queued forward steps from the on-screen button: capped at 2 by PushCtrlBtnForwardPressed,
    /// lowered by one each time MoveForward starts a step.
    /// </summary>
    int iFwdBtnCnt = 0;
    /// <summary>
    /// True while the forward button is held, which keeps Update requesting steps after the queue
    /// is empty.
    /// </summary>
    bool bFwdBtnPressed = false;

    /// <summary>
    /// EasyTouch events are static, so handlers are added on enable and removed in
    /// UnsubscribeEvent; this stops calls into a disabled or destroyed player.
    /// </summary>
    void OnEnable()
    {
        //	EasyTouch tap
        EasyTouch.On_SwipeStart += On_SwipeStart;
        EasyTouch.On_Swipe += On_Swipe;
        EasyTouch.On_SwipeEnd += On_SwipeEnd;
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;
        EasyTouch.On_LongTapStart += On_LongTapStart;
        EasyTouch.On_LongTap += On_LongTap;
        EasyTouch.On_LongTapEnd += On_LongTapEnd;
    }

    void OnDisable()
    {
        UnsubscribeEvent();
    }

    /// <summary>
    /// Removing a delegate that is not subscribed has no effect, so calling UnsubscribeEvent from
    /// both OnDisable and OnDestroy does no harm.
    /// </summary>
    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        //	EasyTouch tap
        EasyTouch.On_SwipeStart -= On_SwipeStart;
        EasyTouch.On_Swipe -= On_Swipe;
        EasyTouch.On_SwipeEnd -= On_SwipeEnd;
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;
        EasyTouch.On_LongTapStart -= On_LongTapStart;
        EasyTouch.On_LongTap -= On_LongTap;
        EasyTouch.On_LongTapEnd -= On_LongTapEnd;
    }

    void Start()
    {
        // Control starts locked; Update ignores all input until bDisabled becomes false.
        bDisabled = true;

		GameObject obj = GameObject.Find("GameController");
		gameControllerScript = obj.GetComponent<GameController>();

        //FadeIn
        Texture2D FadeTex = iTween.CameraTexture(Color.white);
		// Adds iTween's full-screen fade layer with a white texture; the warp's CameraFadeTo calls
		// fade this layer to white and back.
		iTween.CameraFadeAdd(FadeTex);
    }

    void Update()
    {
        if (bDisabled)
        {
            return;
        }

		// Nonzero iCtrlFingBtn selects button control, and bMove is then rebuilt every frame from
		// the queue and the held state. Example: two quick taps give iFwdBtnCnt 2, so two steps
		// run back to back even after release.
		if(DataManager.Instance.iCtrlFingBtn != 0)
		{
			if(0 < iFwdBtnCnt)
			{
				bMove = true;
			}else if(bFwdBtnPressed){

				bMove = true;
			}else{

            	bMove = false;
			}
		}

        // A step request wins over a turn in the same frame; a turn needs both a pending direction
        // and bTurn.
        if (bMove)
        {
            //Forward
            MoveForward();
        }
        else if (swipeType != EasyTouch.SwipeType.None && bTurn)
        {
            Turn();
        }
    }

    void MoveForward()
    {
        // Returning before bMove is cleared keeps the request alive, so a step asked for during a
        // tween starts right after that tween ends.
        if (isMoving)
        {
            return;
        }

        bMove = false;

		// Uses up one queued button tap; the clamp keeps the counter at zero when steps come from
		// touch input.
		iFwdBtnCnt -= 1;

		if(iFwdBtnCnt < 0)
		{
			iFwdBtnCnt = 0;
		}

        // localEulerAngles.y lies in [0, 360), so rounding and % 360 give 0 to 359; 359.7 rounds
        // to 360 and becomes 0. Only exact 0, 90, 180 and 270 move the player in the switch below.
        int y = Mathf.RoundToInt(transform.localEulerAngles.y) % 360;
        float size = DataManager.Instance.BLOCK_SIZE;
        float x = transform.localPosition.x;
        float z = transform.localPosition.z;

        RaycastHit hit;
        // Casts one block length ahead; a hit whose object name contains Wall plays the bump
        // animation instead of a step and locks input until ForwardWallAnim3.
        if (Physics.Raycast(transform.position, transform.forward, out hit, size))
        {
            string name = hit.collider.gameObject.name;
            Debug.Log("オブジェクトの前:"+name);

            //当たったものが"Wall"だった場合
            if (0 <= name.IndexOf("Wall"))
            {
                print(name + "オブジェクトの前に何かあります!");

                bDisabled = true;
                isMoving = true;

                ForwardWallAnim();
                return;

            }else if (0 <= name.IndexOf("BidirectionalWarp")){

            }
        }
        else
        {
            Debug.Log("オブジェクトの前nasi");
        }

		Debug.Log(transform.localPosition.x + ":" + transform.localPosition.z);
        //前がドアかどうか
        if (gameControllerScript.CheckForwardDoor(y))
        {
            return;
        }

        // Example with block size 10 while facing 90: x 20 becomes 30 and z stays the same. The
        // target is cast to int in the tween below, so any fraction is cut off.
        switch (y)
        {
            case 0:
                z += size;
                break;
            case 90:
                x += size;
                break;
            case 180:
                z -= size;
                break;
            case 270:
                x -= size;
                break;
        }

        double animTime = dForWardAnimTime;
        if (isDash)
        {
            animTime = 0.1;
        }

        // islocal makes the tween act on localPosition, matching the local coordinates read above;
        // MoveForwardCompleted runs when it ends.
        iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
				"x", (int)x,
				"z", (int)z,
				"time", animTime,
				"oncomplete", "MoveForwardCompleted",
				"oncompletetarget", gameObject,
				"easeType", iTween.EaseType.easeInOutCubic,
				"islocal",true
            }));

        isMoving = true;
        if (isDash)
        {
            SoundManager.Instance.PlaySE(SoundManager.SEName.DASH);
        }
        else
        {
            SoundManager.Instance.PlaySE(SoundManager.SEName.WALK);
        }

    }

    /// <summary>
    /// Clears the movement lock, sends the new heading and cell to RefreshMap, then asks
    /// GameController about the cell. Reaching the goal skips every later check; the others run in
    /// this fixed order.
    /// </summary>
    void MoveForwardCompleted()
    {
        isMoving = false;



		gameControllerScript.RefreshMap(Mathf.RoundToInt(transform.localEulerAngles.y) % 360, transform.localPosition.x, transform.localPosition.z);

        //goalかどうか
        if (gameControllerScript.CheckGoal())
        {
            return;
        }

        //移動位置がDriectionalWarpだったばあい
        gameControllerScript.CheckBidirectionalWarp();

        //移動位置がonewayflowerだったばあい
        gameControllerScript.CheckOneWayWarp();

        //移動位置が鍵だったばあい
        gameControllerScript.CheckKey();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckDash();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckTimeStop();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckMakeMap();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckLookDown();
       gameControllerScript.CheckMarker();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckWarpItem();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckTreasure();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckHelp();
    }

    /// <summary>
    /// Mirror of MoveForward for one block backwards. The ray points behind, the door check uses
    /// CheckBackDoor and the direction signs are reversed. It plays the walk sound even while
    /// dashing and leaves the forward-button counter alone.
    /// </summary>
    void MoveBack()
    {
        if (isMoving)
        {
            return;
        }

        bMove = false;

        int y = Mathf.RoundToInt(transform.localEulerAngles.y) % 360;
        float size = DataManager.Instance.BLOCK_SIZE;
        float x = transform.localPosition.x;
        float z = transform.localPosition.z;

        RaycastHit hit;
        if (Physics.Raycast(transform.position, -transform.forward, out hit, size))
        {
            string name = hit.collider.gameObject.name;
            Debug.Log("オブジェクトのback:"+name);

            //当たったものが"Wall"だった場合
            if (0 <= name.IndexOf("Wall"))
            {
                bDisabled = true;
                isMoving = true;
                BackWallAnim();
                print(name + "オブジェクトの前に何かあります!");
                return;

            }else if (0 <= name.IndexOf("BidirectionalWarp")){

            }
        }
        else
        {
            Debug.Log("オブジェクトの前nasi");
        }

        //ドアかどうか
        if (gameControllerScript.CheckBackDoor(y))
        {
            return;
        }

        switch (y)
        {
            case 0:
			z -= size;
                break;
            case 90:
			x -= size;
                break;
            case 180:
			z += size;
                break;
            case 270:
			x += size;
                break;
        }

        double animTime = dForWardAnimTime;
        if (isDash)
        {
            animTime = 0.1;
        }
        iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
				"x", (int)x,
                "z", (int)z,
                "time", animTime,
				"oncomplete", "MoveBackCompleted",
				"oncompletetarget", gameObject,
				"easeType", iTween.EaseType.easeInOutCubic,
				"islocal",true
            }));
        isMoving = true;
        SoundManager.Instance.PlaySE(SoundManager.SEName.WALK);
    }

    void MoveBackCompleted()
    {
        // Clearing bMove here as well drops any forward request made while stepping back.
        isMoving = false;
        bMove = false;

        gameControllerScript.RefreshMap(Mathf.RoundToInt(transform.localEulerAngles.y) % 360, transform.localPosition.x, transform.localPosition.z);

        //goalかどうか
        if (gameControllerScript.CheckGoal())
        {
            return;
        }

        //移動位置がDriectionalWarpだったばあい
        gameControllerScript.CheckBidirectionalWarp();

        //移動位置がonewayflowerだったばあい
        gameControllerScript.CheckOneWayWarp();

        //移動位置が鍵だったばあい
        gameControllerScript.CheckKey();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckDash();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckTimeStop();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckMakeMap();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckLookDown();
       gameControllerScript.CheckMarker();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckWarpItem();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckTreasure();

        //移動位置がアイテムだったばあい
       gameControllerScript.CheckHelp();
    }

    /// <summary>
    /// Applies a pending swipe. Left and right start a 90-degree rotation tween, while up and down
    /// clear the turn request and step forward or back instead.
    /// </summary>
    void Turn()
    {
        // Leaving bTurn and swipeType set lets Update retry the turn once the running tween has
        // finished.
        if (isMoving)
        {
            return;
        }

        Vector3 tempRota = transform.localEulerAngles;

        Debug.Log(swipeType.ToString() + " Turn" + tempRota.y);

        // Left and right are swapped only when iCtrlReverse is nonzero in swipe mode; button
        // control always uses the normal mapping.
        if(DataManager.Instance.iCtrlReverse == 0 || DataManager.Instance.iCtrlFingBtn != 0)
        {
	        switch (swipeType)
	        {
	            case EasyTouch.SwipeType.Left:
	                // Example facing 0: a left swipe targets -90 and a right swipe 90; Unity later
	                // reports -90 as 270 through localEulerAngles.
	                tempRota.y = Mathf.RoundToInt(tempRota.y) - 90f;
	                break;
	            case EasyTouch.SwipeType.Right:
	                tempRota.y = Mathf.RoundToInt(tempRota.y) + 90f;
	                break;
	            case EasyTouch.SwipeType.Up:
	                //move
	                bMove = false;
	                bTurn = false;
	                swipeType = EasyTouch.SwipeType.None;
	                MoveForward();
	                return;
	            case EasyTouch.SwipeType.Down:
	                Debug.Log("Down");
	                //move
	                bMove = false;
	                bTurn = false;
	                swipeType = EasyTouch.SwipeType.None;
	                MoveBack();
	                return;
	        }
        }else{

	        switch (swipeType)
	        {
	            case EasyTouch.SwipeType.Left:
	                tempRota.y = Mathf.RoundToInt(tempRota.y) + 90f;
	                break;
	            case EasyTouch.SwipeType.Right:
	                tempRota.y = Mathf.RoundToInt(tempRota.y) - 90f;
	                break;
	            case EasyTouch.SwipeType.Up:
	                //move
	                bMove = false;
	                bTurn = false;
	                swipeType = EasyTouch.SwipeType.None;
	                MoveForward();
	                return;
	            case EasyTouch.SwipeType.Down:
	                Debug.Log("Down");
	                //move
	                bMove = false;
	                bTurn = false;
	                swipeType = EasyTouch.SwipeType.None;
	                MoveBack();
	                return;
	        }

		}

        double animTime = dForWardAnimTime;
        if (isDash)
        {
            animTime = 0.1;
        }

        iTween.RotateTo(gameObject, iTween.Hash(new object[]{
            "y", (int)tempRota.y,
            "time", animTime,
			"oncomplete", "TurnCompleted",
			"oncompletetarget", gameObject,
			"easeType", iTween.EaseType.easeInOutCubic
            }));
        isMoving = true;
        SoundManager.Instance.PlaySE(SoundManager.SEName.TURN);
    }

    /// <summary>
    /// Clears bMove, bTurn and swipeType so one swipe gives exactly one turn, then reports the new
    /// heading to RefreshMap.
    /// </summary>
    void TurnCompleted()
    {
        bMove = false;
        bTurn = false;
        swipeType = EasyTouch.SwipeType.None;
        isMoving = false;

		gameControllerScript.RefreshMap(Mathf.RoundToInt(transform.localEulerAngles.y) % 360, transform.localPosition.x, transform.localPosition.z);
    }

    /// <summary>
    /// Warp that keeps the current facing; ignored while another tween runs. Input stays locked
    /// until WarpCompleted.
    /// </summary>
    public void Warp(Vector3 toPosition)
    {
        if (isMoving)
        {
            return;
        }
        WarpAnim1(toPosition, transform.localEulerAngles);
        bDisabled = true;
        isMoving = true;

    }

    /// <summary>
    /// Warp that also sets the facing: the spin animations end around angles.y.
    /// </summary>
    public void Warp(Vector3 toPosition, Vector3 angles)
    {
        if (isMoving)
        {
            return;
        }
        WarpAnim1(toPosition, angles);
        bDisabled = true;
        isMoving = true;

    }

    /// <summary>
    /// Phase one runs three one-second tweens at once: two full spins to angles.y + 720, a rise to
    /// local y 10, and a fade to white. Each passes toPosition to its callback, and WarpAnim2 goes
    /// on only after the last of the three.
    /// </summary>
    void WarpAnim1(Vector3 toPosition, Vector3 angles)
    {
        tempWarpAnim = angles;

        //時計回りにY軸回転　y位置座標を上げる
        iTween.RotateTo(gameObject, iTween.Hash(new object[]{
            "y", (int)tempWarpAnim.y + 720,
            "time", 1.0,
			"oncomplete", "WarpAnim1MoveComplete",
			"oncompletetarget", gameObject,
            "oncompleteparams", toPosition,
			"easeType", iTween.EaseType.easeInOutCubic
            }));
        //上に上がる
        iTween.MoveTo(gameObject, iTween.Hash(new object[]{
			"y", 10,
			"time", 1.0,
			"oncomplete", "WarpAnim1RotateComplete",
			"oncompletetarget", gameObject,
			"oncompleteparams", toPosition,
			"easeType",iTween.EaseType.easeInOutCubic
		}));

        //camera reflect する結果、白くなる
        iTween.CameraFadeTo(iTween.Hash(new object[]{
                "amount", 1f,
                "time", 1f,
                "delay", .0f,
                "oncomplete", "WarpAnim1FadeOutComplete",
                "oncompleteparams", toPosition,
                "oncompletetarget", gameObject
				}
        ));

        SoundManager.Instance.PlaySE(SoundManager.SEName.WARP2);
    }

    /// <summary>
    /// Each phase-one callback sets its own flag and tries WarpAnim2, so the order in which the
    /// tweens finish does not matter.
    /// </summary>
    void WarpAnim1MoveComplete(Vector3 toPosition)
    {
        bWarpAnim1Move = true;
        WarpAnim2(toPosition);
    }

    void WarpAnim1RotateComplete(Vector3 toPosition)
    {
        bWarpAnim1Rotate = true;
        WarpAnim2(toPosition);
    }

    void WarpAnim1FadeOutComplete(Vector3 toPosition)
    {
        bWarpAnim1Fade = true;
        WarpAnim2(toPosition);
    }

    void WarpAnim2(Vector3 toPosition)
    {

        // Goes on only once all three phase-one tweens have finished; earlier calls just return.
        if (!bWarpAnim1Move || !bWarpAnim1Rotate || !bWarpAnim1Fade)
        {
            return;
        }

        //y軸を10にすることで落下する
        toPosition = new Vector3(toPosition.x, 10, toPosition.z);
        // Teleports while the screen is white, at height 10, so the player then drops back down to
        // BLOCK_SIZE_2.
        this.gameObject.transform.localPosition = toPosition;

        // Spins two turns the other way to tempWarpAnim.y - 720, ending at the same heading as
        // phase one.
        iTween.RotateTo(gameObject, iTween.Hash(new object[]{
            "y", (int)tempWarpAnim.y - 720,
            "time", 1.0,
            "oncomplete", "WarpAnim2MoveComplete",
            "oncompletetarget", gameObject,
			"easeType", iTween.EaseType.easeInOutCubic
            }));

        //y軸が元のプレイヤーの位置まで戻る　*
        iTween.MoveTo(gameObject, iTween.Hash(new object[]{
            "y", (int)DataManager.Instance.BLOCK_SIZE_2,
            "time", 1.0,
			"oncomplete", "WarpAnim2RotateComplete",
			"oncompletetarget", gameObject,
			"easeType",iTween.EaseType.easeInOutCubic
		}));	

        //*camera reflect する　色が元に戻る
        iTween.CameraFadeTo(iTween.Hash(new object[]{				
                "amount", 0f,
				"time", 1f,
                "delay", 0f,
                "oncomplete", "WarpAnim2FadeInComplete",
                "oncompletetarget", gameObject
		}));
        
    }

    //この3つが終わったら呼ばれる
    void WarpAnim2MoveComplete()
    {
        bWarpAnim2Move = true;
        WarpCompleted();
    }

    void WarpAnim2RotateComplete()
    {
        bWarpAnim2Rotate = true;
        WarpCompleted();
    }

    void WarpAnim2FadeInComplete()
    {
        bWarpAnim2Fade = true;
        WarpCompleted();
    }

    /// <summary>
    /// Acts once all three phase-two tweens are done: snaps the heading to a right angle, reports
    /// the position to RefreshMap, clears all six flags for the next warp and releases control.
    /// </summary>
    void WarpCompleted()
    {
        if (!bWarpAnim2Move || !bWarpAnim2Rotate || !bWarpAnim2Fade)
        {
            return;
        }

        CheckRotate();

        gameControllerScript.RefreshMap(Mathf.RoundToInt(transform.localEulerAngles.y) % 360, transform.localPosition.x, transform.localPosition.z);

        //フラグ戻す
        bWarpAnim1Move = false;
        bWarpAnim1Rotate = false;
        bWarpAnim1Fade = false;
        bWarpAnim2Move = false;
        bWarpAnim2Rotate = false;
        bWarpAnim2Fade = false;

        bDisabled = false;
        isMoving = false;
        bMove = false;
    }

	/// <summary>
	/// Snaps the heading to the nearest multiple of 90, because the movement switches handle only
	/// 0, 90, 180 and 270. For example 268.4 becomes 270 and 330 becomes 0; exact boundaries round
	/// down, so 45 becomes 0 and 135 becomes 90.
	/// </summary>
	void CheckRotate()
    {
        //プレイヤーの向きが90度ごとに保たれていないとき
		float y = transform.localEulerAngles.y;
		if(y > 45 && y <= 135)
		{
			y = 90;
		}else if(y > 135 && y <= 225){
			y = 180;
		}else if(y > 225 && y <= 315){
			y = 270;

		}else if(y > 315 || y <= 45){
			y = 0;
		}

		transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,y,transform.localEulerAngles.z);
    }

    /// <summary>
    /// Tilts the view 30 degrees on x and back, passing the starting angle through
    /// oncompleteparams, then calls EndMakeMarkerAnim on GameController. It neither checks nor sets
    /// isMoving.
    /// </summary>
    public void MarkAnim()
    {
	        SoundManager.Instance.PlaySE(SoundManager.SEName.MARKER);

	        iTween.RotateTo(this.gameObject, iTween.Hash(new object[]{
	                "x", (int)transform.localEulerAngles.x + 30,
	                "time", .5,
					"oncomplete", "MarkAnim2",
					"oncompletetarget", gameObject,
	                "oncompleteparams", transform.localEulerAngles.x,
					"easeType", iTween.EaseType.easeInOutCubic
	                }));

    }

    void MarkAnim2(float x)
    {
        iTween.RotateTo(this.gameObject, iTween.Hash(new object[]{
                "x", (int)x,
                "time", .5,
				"oncomplete", "MarkAnim3",
				"oncompletetarget", gameObject,
				"easeType", iTween.EaseType.easeInOutCubic
                }));
    }

    void MarkAnim3()
    {
		gameControllerScript.EndMakeMarkerAnim();
    }

    /// <summary>
    /// Wall bump: moves half a unit toward the wall over fForwardXAniTime and passes the starting
    /// coordinate to ForwardWallAnim2, which moves back; ForwardWallAnim3 then releases input. The
    /// position is cast to int before 0.5 is added, so z 10 bumps to 10.5.
    /// </summary>
    public void ForwardWallAnim()
    {
        SoundManager.Instance.PlaySE(SoundManager.SEName.COL);

        int y = Mathf.RoundToInt(transform.localEulerAngles.y) % 360;

        switch (y)
        {
            case 0:

                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z", (int)transform.localPosition.z+0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.z,
						"easeType", iTween.EaseType.easeInOutCubic
                }));
                break;

            case 90:

                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)transform.localPosition.x+0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.x,
						"easeType", iTween.EaseType.easeInOutCubic
                }));	
			
                break;

            case 180:

                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z", (int)transform.localPosition.z-0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.z,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;

            case 270:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)transform.localPosition.x-0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.x,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;
        }
    }

    /// <summary>
    /// Moves the bumped axis back to the coordinate saved before the bump, cut to an int.
    /// </summary>
    void ForwardWallAnim2(float before)
    {
        int y = Mathf.RoundToInt(transform.localEulerAngles.y) % 360;

        switch (y)
        {
            case 0:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z", (int)before,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim3",
						"oncompletetarget", gameObject,
						"easeType", iTween.EaseType.easeInOutCubic
                }));						
                break;

            case 90:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)before,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim3",
						"oncompletetarget", gameObject,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;

            case 180:

                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z",(int) before,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim3",
						"oncompletetarget", gameObject,
						"easeType",iTween.EaseType.easeInOutCubic
                }));			
			
                break;
            case 270:

                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)before,
                        "time", fForwardXAniTime,
						"oncomplete", "ForwardWallAnim3",
						"oncompletetarget", gameObject,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;

        }
    }

    /// <summary>
    /// Ends the bump and releases the lock MoveForward set when it hit the wall.
    /// </summary>
    void ForwardWallAnim3()
    {
        bDisabled = false;
        isMoving = false;
    }

    /// <summary>
    /// Same bump as ForwardWallAnim but toward the wall behind, so every offset sign is reversed;
    /// BackWallAnim3 releases the lock MoveBack set.
    /// </summary>
    public void BackWallAnim()
    {
        SoundManager.Instance.PlaySE(SoundManager.SEName.COL);

        int y = Mathf.RoundToInt(transform.localEulerAngles.y) % 360;

        switch (y)
        {
            case 0:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z", (int)transform.localPosition.z-0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "BackWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.z,
						"easeType", iTween.EaseType.easeInOutCubic
                }));
                break;

            case 90:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)transform.localPosition.x-0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "BackWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.x,
						"easeType", iTween.EaseType.easeInOutCubic
                }));		
			
                break;

            case 180:

                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z", (int)transform.localPosition.z+0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "BackWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.z,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;

            case 270:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)transform.localPosition.x+0.5,
                        "time", fForwardXAniTime,
						"oncomplete", "BackWallAnim2",
						"oncompletetarget", gameObject,
                        "oncompleteparams", transform.localPosition.x,
						"easeType", iTween.EaseType.easeInOutCubic
                }));
			
                break;
        }
    }

    void BackWallAnim2(float before)
    {

        int y = Mathf.RoundToInt(transform.localEulerAngles.y) % 360;

        switch (y)
        {
            case 0:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z",(int) before,
						"time", fForwardXAniTime,
						"oncomplete", "BackWallAnim3",
						"oncompletetarget", gameObject,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;

            case 90:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)before,
                        "time", fForwardXAniTime,
						"oncomplete", "BackWallAnim3",
						"oncompletetarget", gameObject,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;

            case 180:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "z", (int)before,
                        "time", fForwardXAniTime,
						"oncomplete", "BackWallAnim3",
						"oncompletetarget", gameObject,
						"easeType", iTween.EaseType.easeInOutCubic
                }));			
			
                break;

            case 270:
                iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                        "x", (int)before,
                        "time", fForwardXAniTime,
						"oncomplete", "BackWallAnim3",
						"oncompletetarget", gameObject,
						"easeType", iTween.EaseType.easeInOutCubic
                }));
			
                break;
        }
    }

    void BackWallAnim3()
    {
        bDisabled = false;
        isMoving = false;
    }

    /// <summary>
    /// Records a collected key; any mark other than h, i, j or k changes nothing.
    /// </summary>
    public void GetKey(string mark)
    {
        switch (mark)
        {
            case "h":
                bGetKeyH = true;
                break;

            case "i":
                bGetKeyI = true;
                break;

            case "j":
                bGetKeyJ = true;
                break;

            case "k":
                bGetKeyK = true;
                break;
        }
    }

    /// <summary>
    /// Dash mode shortens step and turn tweens from 0.2 to 0.1 seconds and swaps the forward step
    /// sound.
    /// </summary>
    public void GetDash()
    {
        isDash = true;
    }

    public void EndDash()
    {
        isDash = false;
    }

    /// <summary>
    /// Starts the overhead map view: locks input, then MoveUpAnim1 tilts the view 90 degrees down
    /// while rising to iLookDownHeight.
    /// </summary>
    public void MoveUpLookDown()
    {
        if (isMoving)
        {
            return;
        }

        bDisabled = true;

        //視点移動アニメ開始
        MoveUpAnim1();

        SoundManager.Instance.PlaySE(SoundManager.SEName.ITEM);
    }

    public void MoveUpAnim1()
    {
        tempLookDown = transform;

        iTween.RotateTo(this.gameObject, iTween.Hash(new object[]{
                "x", (int)transform.localEulerAngles.x+90,
                "time", 1.0,
					"oncomplete", "MoveUpAnim1RotetoComplete",
					"oncompletetarget", gameObject,
					"easeType", iTween.EaseType.easeInOutCubic
                }));

        iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                "x", (int)transform.localPosition.x,
                "y", iLookDownHeight,
                "z", (int)transform.localPosition.z,
                "time", 1.0,
					"oncomplete", "MoveUpAnim1MoveComplete",
					"oncompletetarget", gameObject,
					"easeType", iTween.EaseType.easeInOutCubic
                }));
    }

    void MoveUpAnim1RotetoComplete()
    {
        bLookDownAnim1Rotate = true;
        MoveUpAnim1Complete();
    }

    void MoveUpAnim1MoveComplete()
    {
        bLookDownAnim1Move = true;
        MoveUpAnim1Complete();
    }

    /// <summary>
    /// After both rise tweens end, marks the view as looking down and spawns the player marker at
    /// floor height BLOCK_SIZE_2 in the player's cell.
    /// </summary>
    void MoveUpAnim1Complete()
    {
        if (!bLookDownAnim1Move || !bLookDownAnim1Rotate)
        {
            return;
        }
        //フラグ戻す
        bLookDownAnim1Move = false;
        bLookDownAnim1Rotate = false;

        bLookDown = true;

        objPlayerMarker = Instantiate(prefabPlayerMarker) as GameObject;
        // worldPositionStays false keeps the marker's coordinates local to the shared parent, so
        // copying the player's localPosition puts it at the player's cell.
        objPlayerMarker.transform.SetParent(transform.parent, false);
        objPlayerMarker.transform.localScale = Vector3.one;

        Vector3 pos = transform.localPosition;
        pos.y = DataManager.Instance.BLOCK_SIZE_2;
        objPlayerMarker.transform.localPosition = pos;
    }

    //視点移動アニメ開始
    public void MoveUpAnim2()
    {
        // Return from the map view: tilts back to level and descends to BLOCK_SIZE_2 over one
        // second. CheckTouchArea calls it on the next touch while bLookDown is set.
        iTween.RotateTo(this.gameObject, iTween.Hash(new object[]{
                "x", 0,
                "time", 1.0,
					"oncomplete", "MoveUpAnim2RotetoComplete",
					"oncompletetarget", gameObject,
					"easeType", iTween.EaseType.easeInOutCubic
                }));

        iTween.MoveTo(this.gameObject, iTween.Hash(new object[]{
                "x", (int)transform.localPosition.x,
                "y", (int)DataManager.Instance.BLOCK_SIZE_2,
                "z", (int)transform.localPosition.z,
                "time", 1.0,
					"oncomplete", "MoveUpAnim2MoveComplete",
					"oncompletetarget", gameObject,
					"easeType", iTween.EaseType.easeInOutCubic
                }));
    }

    void MoveUpAnim2RotetoComplete()
    {
        bLookDownAnim2Rotate = true;
        MoveUpAnim2Complete();
    }

    void MoveUpAnim2MoveComplete()
    {
        bLookDownAnim2Move = true;
        MoveUpAnim2Complete();
    }

    /// <summary>
    /// After both return tweens end, calls EndLookDown on GameController, clears the flags,
    /// destroys the marker and releases control.
    /// </summary>
    void MoveUpAnim2Complete()
    {
        if (!bLookDownAnim2Move || !bLookDownAnim2Rotate)
        {
            return;
        }
		gameControllerScript.EndLookDown();

        //フラグ戻す
        bLookDownAnim2Move = false;
        bLookDownAnim2Rotate = false;

        bLookDown = false;

        bDisabled = false;

        Destroy(objPlayerMarker);
    }
		
    //判定を基調したは区域かどうか
    bool CheckTouchArea(Vector2 pos)
    {
        // Every touch handler except On_SwipeEnd goes through this check. An open wide map or the
        // look-down view takes the touch to close itself and returns false, so no move starts.
        if (gameControllerScript.bShowWideMap)
        {
            if (bDisabled)
            {
                return false;
            }
            gameControllerScript.HiddonWideMap();
            return false;
        }

        if (bLookDown)
        {
            MoveUpAnim2();//もどる
            return false;
        }
			
        //タッチイベントは一定以上の画面からじゃないとだめ?
        bool bRet = (Screen.height / 6f < pos.y) && (pos.y < Screen.height * 3f / 4f);
        return bRet && !bDisabled;
    }

    /// <summary>
    /// Button-mode forward step: each press queues one more step, up to 2, and the held flag keeps
    /// steps coming until release; Update turns this into bMove each frame.
    /// </summary>
    public void PushCtrlBtnForwardPressed()
    {
        bMove = true;

		//連打できるぽ
		bFwdBtnPressed = true;
		iFwdBtnCnt += 1;

		if(2 < iFwdBtnCnt)
		{
			iFwdBtnCnt = 2;
		}
    }

    public void PushCtrlBtnForwardReleased()
    {
		bFwdBtnPressed = false;
    }

    /// <summary>
    /// Steps back at once instead of setting a request flag, so a press during a tween is ignored
    /// by MoveBack's isMoving check.
    /// </summary>
    public void PushCtrlBtnBack()
    {
        MoveBack();
    }
    public void PushCtrlBtnTurnLeft()
    {
        // Sets a turn request just as a left swipe would; Update passes it to Turn.
        swipeType = EasyTouch.SwipeType.Left;
        bTurn = true;
    }

    public void PushCtrlBtnTurnRight()
    {
        swipeType = EasyTouch.SwipeType.Right;
        bTurn = true;
    }

	//--------------------------------------------------

	//　E a s y T o u c h

	void On_SwipeStart( Gesture gesture )
	{
	        if (!CheckTouchArea(gesture.position))
	        {
	            return;
	        }
		Debug.Log("On_SwipeStart");

		// In swipe mode, a swipe start cancels any pending step and marks the gesture as a turn;
		// On_SwipeEnd fills in the direction.
		if(DataManager.Instance.iCtrlFingBtn == 0)
		{
	        bMove = false;
	        bTurn = true;
	        swipeType = EasyTouch.SwipeType.None;
		}
	}

	void On_Swipe( Gesture gesture )
	{
	        if (!CheckTouchArea(gesture.position))
	        {
	            return;
	        }

		Debug.Log("On_Swipe");
	}

	void On_SwipeEnd( Gesture gesture )
	{
		Debug.Log("On_SwipeEnd");
        // Has no area check, so the direction is stored for any swipe; Update acts on it only
        // while bTurn is set.
        swipeType = gesture.swipe;
	}

	public void On_TouchStart( Gesture gesture )
	{
	        if (!CheckTouchArea(gesture.position))
	        {
	            return;
	        }

		Debug.Log("On_TouchStart");

	}

	public void On_TouchDown( Gesture gesture )
	{
	        if (!CheckTouchArea(gesture.position))
	        {
	            return;
	        }

		Debug.Log("On_TouchDown");
	}

	public void On_TouchUp( Gesture gesture )
	{
	        if (!CheckTouchArea(gesture.position))
	        {
	            return;
	        }

		Debug.Log("On_TouchUp");

		// In swipe mode a plain tap steps forward, but not while a turn gesture is pending.
		if(DataManager.Instance.iCtrlFingBtn == 0 && !bTurn)
		{
			bMove = true;
		}
	}
	
	void On_LongTapStart( Gesture gesture )
	{
	        if (!CheckTouchArea(gesture.position))
	        {
	            return;
	        }

		Debug.Log("On_LongTapStart");

	}

	void On_LongTap( Gesture gesture )
	{
        if (!CheckTouchArea(gesture.position))
        {
            return;
        }

		Debug.Log("On_LongTap");

		// Same rule as On_TouchUp: each long-tap event requests a step unless a turn is pending.
		if(DataManager.Instance.iCtrlFingBtn == 0 && !bTurn)
		{
			bMove = true;
		}
	}

	void On_LongTapEnd( Gesture gesture )
	{
	        if (!CheckTouchArea(gesture.position))
	        {
	            return;
	        }

		Debug.Log("On_LongTapEnd");

	}
}
