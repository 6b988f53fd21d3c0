using UnityEngine; using System.Collections;

public class DummyADHeader320x50 : MonoBehaviour
{
	public DummyADHeader320x50()
	{
	}
	private void OnGUI()
	{
		float fScaleForGUI = SingletonMonoBehaviour<DataManager>.Instance.fScaleForGUI;
		float num = 320f * fScaleForGUI;
		float num2 = 50f * fScaleForGUI;
		float num3 = ((float)Screen.width - num) / 2f;
		if (GUI.Button(new Rect(num3, 0f, num, num2), string.Empty))
		{
		}
	}
}
