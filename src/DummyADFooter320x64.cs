/*
 * Draws an empty button, 320x64 times the GUI scale, centred at the bottom; scale 1.5 makes it 96
 * high.
 */
using UnityEngine;

public class DummyADFooter320x64 : MonoBehaviour
{
	private void OnGUI()
	{
		float fScaleForGUI = SingletonMonoBehaviour<DataManager>.Instance.fScaleForGUI;
		float fWidth = 320f * fScaleForGUI;
		float fHeight = 64f * fScaleForGUI;
		float fX = (Screen.width - fWidth) / 2f;
		float fY = Screen.height - fHeight;
		if (GUI.Button(new Rect(fX, fY, fWidth, fHeight), string.Empty))
		{
		}
	}
}
