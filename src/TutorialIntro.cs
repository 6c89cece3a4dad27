using System;
using UnityEngine;

public class TutorialIntro : MonoBehaviour
{
	private void Start()
	{
		this.JumpPressed = false;
		this.anim = base.GetComponent<Animator>();
	}

	/// <summary>
	/// Edge-triggered: the fadeout plays once per press, and the axis must return to zero before
	/// another press counts.
	/// </summary>
	private void Update()
	{
		float axis = Input.GetAxis("Jump/Confirm");
		if (axis != 0f && !this.JumpPressed)
		{
			this.JumpPressed = true;
			this.anim.Play("fadeout");
		}
		else if (axis == 0f && this.JumpPressed)
		{
			this.JumpPressed = false;
		}
	}

	/// <summary>
	/// Called by the event at the end of the "fadeout" animation.
	/// </summary>
	private void SelfDestruct()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private bool JumpPressed;

	private Animator anim;
}
