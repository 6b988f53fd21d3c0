/*
 * Draws an empty button, 320x50 times the GUI scale, centred horizontally along the top edge of
 * the screen.
 */
using UnityEngine;

public class DummyADHeader320x50 : MonoBehaviour
{
	private void OnGUI()
	{
		float fScaleForGUI = SingletonMonoBehaviour<DataManager>.Instance.fScaleForGUI;
		float fWidth = 320f * fScaleForGUI;
		float fHeight = 50f * fScaleForGUI;
		float fX = (Screen.width - fWidth) / 2f;
		if (GUI.Button(new Rect(fX, 0f, fWidth, fHeight), string.Empty))
		{
		}
	}
}
