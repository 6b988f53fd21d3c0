using UnityEngine; using System.Collections;

public class DummyADFooter320x50 : MonoBehaviour
{
	public DummyADFooter320x50()
	{
	}
	private void OnGUI()
	{
		float fScaleForGUI = SingletonMonoBehaviour<DataManager>.Instance.fScaleForGUI;
		float num = 320f * fScaleForGUI;
		float num2 = 50f * fScaleForGUI;
		float num3 = ((float)Screen.width - num) / 2f;
		float num4 = (float)Screen.height - num2;
		if (GUI.Button(new Rect(num3, num4, num, num2), string.Empty))
		{
		}
	}
}
