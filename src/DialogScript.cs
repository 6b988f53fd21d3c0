/*
 * Opens and closes a dialog by setting the Animator bool "flagOpen" and then raising the matching
 * UnityEvent at once, before any animation has played.
 */
using ZDatabase;
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.UI;

public class DialogScript : MonoBehaviour
{
	
	//ダイアログ用
	[SerializeField]
	Animator dialogAnimator;
	public UnityEvent DialogOpenEvent = new UnityEvent();
	public UnityEvent DialogCloseEvent = new UnityEvent();


	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void OpenDialog()
	{	
		Debug.Log("OpenDialog");
		// A disabled animator does not update, so it is switched on before the flag is set.
		if( !dialogAnimator.isActiveAndEnabled ){
			Debug.Log("isActiveAndEnabled false");
			dialogAnimator.enabled = true;
		}
		dialogAnimator.SetBool("flagOpen",true);
		DialogOpenEvent.Invoke();
	}
	
	public void CloseDialog()
	{	
		
		dialogAnimator.SetBool("flagOpen",false);
		DialogCloseEvent.Invoke();
	}

}
