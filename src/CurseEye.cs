/*
 * Controls an animated eye. Start hides it outside world scenes unless it stays closed, waits a
 * scene-dependent delay, then opens it, and Update pauses the animator during frozen time.
 * CoRandomEyeAction waits a random 1 to 3.3 s, then plays a leer or a blink if the eye is holding.
 * If ForceBlink was set, that pass clears the flag and does nothing else. The small-eye setters
 * swap the parent's sprite to the first or second entry of EyeSprites.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class CurseEye : MonoBehaviour
{
	public bool IsSmallEye;
	public bool DoesLeer = true;
	public Sprite[] EyeSprites;
	public bool DoesStayClosed;
	
	//Variables
	public bool ForceBlink;
	private Animator CurrentAnimator;
	
	private IEnumerator Start()
	{
		ForceBlink = false;
		
		//Find animator
		CurrentAnimator = GetComponent<Animator>();
		
		if (!DoesStayClosed)
		{
			if (!SceneManager.GetActiveScene().name.Contains("World"))
			{
				//Hide Animation
				GetComponent<SpriteRenderer>().enabled = false;
			}
		}
		else
		{
			CurrentAnimator.Play("closed");
		}
		
		//Wait for "blink" in random intervals; start timer
		if (SceneManager.GetActiveScene().name.Contains("TitleAnimation"))
		{
			yield return new WaitForSeconds(0.45f);
		}
		else if(SceneManager.GetActiveScene().name.Contains("Title"))
		{
			// Reached only for Title scenes without TitleAnimation in the name; TitleAnimation is
			// checked first because that name also contains Title.
			yield return new WaitForSeconds(Random.Range(0.3f, 0.6f));
		}
		else
		{
			yield return new WaitForSeconds(Random.Range(0.3f, 2.5f));
		}
		
		EyeOpen();
	}
	
	private void Update()
	{
		//Freeze animation (while Freeze Time)
		if (MainSetup.FrozenTime && CurrentAnimator.enabled)
		{
			CurrentAnimator.enabled = false;
		}
		else if (!MainSetup.FrozenTime && !CurrentAnimator.enabled)
		{
			CurrentAnimator.enabled = true;
		}
	}
	
	//Change sprite in Inventory (for Tome of The Sight)
	public void SetDefaultEyeSprite()
	{
		if (IsSmallEye && EyeSprites.Length > 0)
		{
			transform.parent.GetComponent<SpriteRenderer>().sprite = EyeSprites[0];
		}
	}
	
	public void SetOutlinedEyeSprite()
	{
		if (IsSmallEye && EyeSprites.Length > 1)
		{
			transform.parent.GetComponent<SpriteRenderer>().sprite = EyeSprites[1];
		}
	}
	
	//Open eyes
	public void EyeOpen()
	{
		// Skips opening when the Animator is not initialized, which leaves the sprite as Start set
		// it.
		if (!GetComponent<Animator>().isInitialized) return;
		
		//Make visible eyes
		GetComponent<SpriteRenderer>().enabled = true;
		
		//Start eyes animation
		GetComponent<Animator>().Play("start");
	}
	
	//Random eye look
	private void RandomEyeAction()
	{
		StartCoroutine(CoRandomEyeAction());
	}
	
	public IEnumerator CoRandomEyeAction()
	{
		yield return new WaitForSeconds(Random.Range(1.0f, 3.3f));
		
		//Force blink
		if (ForceBlink)
		{
			ForceBlink = false;
			yield break;
		}
		
		//Change animation
		if (CurrentAnimator.GetCurrentAnimatorStateInfo(0).IsName("hold"))
		{
			if (DoesLeer)
			{
				// Range(0, 3) returns 0, 1 or 2, so a leer has a one in three chance.
				CurrentAnimator.Play(Random.Range(0, 3) == 1 ? "leer" : "blink");
			}
			else
			{
				CurrentAnimator.Play("blink");
			}
		}
	}
}
