/*
 * Shows one numbered tip sprite over a blanket sized to the screen and closes it on Cancel, but
 * only after CanClose is called. Open picks the sprite, places the close button, raises
 * MainSetup.TipsOpened and plays the open animation. CoClose saves the id as TipsRead and clears
 * the flag 0.25 s after the close animation starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TipsController : MonoBehaviour {

	public GameObject Blanket;
	public GameObject CloseButton;
	public Sprite[] TipSprites;
	public SpriteRenderer TipSprite;
	int CurrentID;
	bool CloseReady;
	bool CancelPressed;

	// Use this for initialization
	void Start () {
		CloseReady = false;
		CancelPressed = false;
		Sprite blanket_sprite = Blanket.GetComponent<SpriteRenderer>().sprite;
		// Scales the blanket to cover the screen plus 10 pixels on each axis, converted to world
		// units through UnitsPerPixel.
		Blanket.transform.localScale = new Vector3 ((Screen.width + 10) * CamerasInit.UnitsPerPixel / blanket_sprite.bounds.size.x, (Screen.height + 10) * CamerasInit.UnitsPerPixel / blanket_sprite.bounds.size.y, Blanket.transform.localScale.z);
	}

	// Update is called once per frame
	void Update () {
		if (CloseReady) {
			float cancel = Input.GetAxis ("Cancel");
			// Edge-triggered, so a held Cancel closes the tip only once.
			if (cancel != 0 && CancelPressed == false) {
				Close ();
				CancelPressed = true;
			} else if (cancel == 0 && CancelPressed == true) {
				CancelPressed = false;
			}
		}
	}

	public void CanClose() {
		CloseReady = true;
	}

	public void Open (int id) {
		CurrentID = id;
		// Ids are 1-based: id 1 shows TipSprites[0].
		TipSprite.sprite = TipSprites[CurrentID - 1];
		// If 1/UPP rounds to 200, offset is (200-100)/200=0.5; it becomes .7 when GetUPP is 700 or
		// more. The button is placed below centre by offset times the sprite height divided by
		// 1.5.
		float offset = (Mathf.Round (1f / CamerasInit.UnitsPerPixel) - 100f) / Mathf.Round (1f / CamerasInit.UnitsPerPixel);
		if (CamerasInit.GetUPP () >= 700) {
			offset = .7f;
		}
		CloseButton.transform.localPosition = new Vector3(0f, -offset * TipSprite.sprite.bounds.size.y / 1.5f, 0f);
		CloseReady = false;
		MainSetup.TipsOpened = true;
		GetComponent<Animator> ().Play ("open");
	}

	public void Close () { StartCoroutine (CoClose ());	}
	IEnumerator CoClose () {
		PlayerPrefs.SetInt ("TipsRead", CurrentID);
		GetComponent<Animator> ().Play ("close");
		yield return new WaitForSeconds (0.25f);
		MainSetup.TipsOpened = false;

	}
}
