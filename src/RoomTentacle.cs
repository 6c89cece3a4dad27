using UnityEngine;

/// <summary>
/// Stops the tentacle animation while time is frozen and resumes it afterwards.
/// </summary>
public class RoomTentacle : MonoBehaviour {

	Animator CurrentAnimator;

	// Use this for initialization
	void Start () {
	
		CurrentAnimator = GetComponent<Animator>();

	}
	
	// Update is called once per frame
	void Update () {

		// The enabled checks make the toggle happen once per change instead of every frame.
		if (MainSetup.FrozenTime && CurrentAnimator.enabled)
		{
			CurrentAnimator.enabled = false;
		}
		else
		{
			if (!MainSetup.FrozenTime && !CurrentAnimator.enabled)
			{
				CurrentAnimator.enabled = true;
			}
		}

	}
}
