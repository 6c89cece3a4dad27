/*
 * Plays "puff" after StartInterval seconds and keeps the animator off while time is frozen and on
 * otherwise; Die removes the whole game object.
 */
using UnityEngine;
using System.Collections;

public class SmokePuff : MonoBehaviour {
	
	public float StartInterval = 0.0f;
	
	Animator CurrentAnimator;
	
	IEnumerator Start(){

		CurrentAnimator = GetComponent<Animator>();
		
		yield return new WaitForSeconds(StartInterval);
		
		GetComponent<Animator>().Play("puff");
		
	}

	void Die() {
		Destroy(gameObject);
	}
	
	void Update () {
		
		// The animator is toggled only on a change, not reassigned every frame.
		if (MainSetup.FrozenTime && CurrentAnimator.enabled) {
			CurrentAnimator.enabled = false;
		} else if (!MainSetup.FrozenTime && CurrentAnimator.enabled == false) {
			CurrentAnimator.enabled = true;
		} 

	}
}
