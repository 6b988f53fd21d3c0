/*
 * Opens a door when the player holds the key named by the last letter of the door object's name.
 * The key flag is cleared, the item is removed through the game controller, and the opening
 * animation and a sound effect are played. Update marks the door open once that animation stops.
 */
using UnityEngine; using System.Collections.Generic;

public class DoorController : MonoBehaviour
{
	private static Dictionary<string, int> dicDoorNo = new Dictionary<string, int>()
	{
		{ "H", 0 },
		{ "I", 1 },
		{ "J", 2 },
		{ "K", 3 },
	};

	public bool bOpened = false;
	private bool bClicked = false;
	public GameController gameController;
	
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		if (bClicked) {
			if (!gameObject.animation.isPlaying) {
				bOpened = true;
			}
		}
	}

	public void DoorOpen()
	{
		bOpened = true;
		gameObject.animation.Play("in-snap-open");
	}

	public bool PlayOpenDoor(Player p)
	{
		string dn = gameObject.name.Substring(gameObject.name.Length - 1, 1);

		if (animation.isPlaying) {
			return true;
		}

		// False only here, when the door is already open and no animation is playing.
		if (bOpened) {
			return false;
		}

		// A last letter other than H to K matches no case and opens without a key.
		switch (dn) {
		case "H":
			if (!p.bGetKeyH) {
				return true;
			}

			p.bGetKeyH = false;
			gameController.RemoveItem("KeyItemh");
			break;
		case "I":
			if (!p.bGetKeyI) {
				return true;
			}

			p.bGetKeyI = false;
			gameController.RemoveItem("KeyItemi");
			break;
		case "J":
			if (!p.bGetKeyJ) {
				return true;
			}

			p.bGetKeyJ = false;
			gameController.RemoveItem("KeyItemj");
			break;
		case "K":
			if (!p.bGetKeyK) {
				return true;
			}

			p.bGetKeyK = false;
			gameController.RemoveItem("KeyItemk");
			break;
		}

		gameObject.animation.Play("in-snap-open");

		//ドアを開けたSE
		SoundManager.Instance.PlaySE(5);

		bClicked = true;
		return true;
	}

}
