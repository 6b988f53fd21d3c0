/*
 * Circles the parent at 120 degrees per second, independent of frame rate.
 */
using UnityEngine;

public class GoalLabelRotation : MonoBehaviour {

	
	void Start () {
	}
	
	
	void Update () {
		this.transform.RotateAround(transform.parent.position, transform.up, 120 * Time.deltaTime);
	}
}
