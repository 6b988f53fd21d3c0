using UnityEngine;

public class ItemRotation : MonoBehaviour {

	
	void Start () {
	}
	
	
	void Update () {
		this.transform.Rotate(transform.up, 120 * Time.deltaTime);
	}
	
}
