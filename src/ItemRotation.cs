/*
 * Spins the object about its local up axis at 120 degrees per second.
 */
using UnityEngine;

public class ItemRotation : MonoBehaviour {

	
	void Start () {
	}
	
	
	void Update () {
		this.transform.Rotate(Vector3.up, 120 * Time.deltaTime);
	}
	
}
