/*
 * Shows a counter for one action as sprites: a label, an "x" mark and two or three digits. Set
 * clamps the count, picks a dark or bright glyph set from the scene name, places the digit sprites
 * and then plays the Animator's "start" state; Clear removes the whole object.
 */
using UnityEngine;

public class ActionCounter : MonoBehaviour {

	public ActionType Action;
	public GameObject Label, XCount, Position_00, Position_01, Position_02;

	public Sprite[] DarkNumFontSprites;
	public Sprite[] DarkLabelFontSprites;
	public Sprite DarkXCountFontSprite;

	public Sprite[] BrightNumFontSprites;
	public Sprite[] BrightLabelFontSprites;
	public Sprite BrightXCountFontSprite;

	Sprite DarkLabelFontSprite;
	Sprite BrightLabelFontSprite;

	Sprite[] FontSprites;

	public void Set (int num)
	{
		// A negative count shows as 0 and anything above 999 as 999, so three digit slots are
		// always enough.
		if( num < 0 ) num = 0;
		if( num > 999 ) num = 999;

		// Other actions leave the label sprites from any earlier call.
		switch( Action )
		{
			case ActionType.TeaBag:
				DarkLabelFontSprite = DarkLabelFontSprites[0];
				BrightLabelFontSprite = BrightLabelFontSprites[0];
				break;

			case ActionType.BunnyHop:
				DarkLabelFontSprite = DarkLabelFontSprites[1];
				BrightLabelFontSprite = BrightLabelFontSprites[1];
				break;
		}

		if( LevelManager.SceneNameContains("Palace") ||
			LevelManager.SceneNameContains("LordGrave") )
		{
			Label.GetComponent<SpriteRenderer>().sprite = BrightLabelFontSprite;
			XCount.GetComponent<SpriteRenderer>().sprite = BrightXCountFontSprite;

			FontSprites = BrightNumFontSprites;
		}

		else
		{
			Label.GetComponent<SpriteRenderer>().sprite = DarkLabelFontSprite;
			XCount.GetComponent<SpriteRenderer>().sprite = DarkXCountFontSprite;

			FontSprites = DarkNumFontSprites;
		}

		// Three digits: the mark and the digit slots move left and the hundreds slot is turned on.
		// Smaller values fill only the ones and tens slots, so 7 shows as 07, and this path leaves
		// slot positions and Position_02 as they were.
		if( num > 99 )
		{
			XCount.transform.localPosition = new Vector3(-0.06F, XCount.transform.localPosition.y, XCount.transform.localPosition.z);
			
			Position_00.transform.localPosition = new Vector3(0.0603F, Position_00.transform.localPosition.y, Position_00.transform.localPosition.z);
			Position_01.transform.localPosition = new Vector3(0.02F, Position_01.transform.localPosition.y, Position_01.transform.localPosition.z);
			Position_02.transform.localPosition = new Vector3(-0.02F, Position_02.transform.localPosition.y, Position_02.transform.localPosition.z);

			Position_02.SetActive(true);

			// Slot k gets digit floor(num / 10^k) mod 10; for 347 that is 7, then 34.7 mod 10
			// floored to 4, then 3.47 floored to 3.
			Position_00.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((num / Mathf.Pow (10, 0)) % 10)];
			Position_01.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((num / Mathf.Pow (10, 1)) % 10)];
			Position_02.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((num / Mathf.Pow (10, 2)) % 10)];
		}

		else
		{
			Position_00.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((num / Mathf.Pow (10, 0)) % 10)];
			Position_01.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((num / Mathf.Pow (10, 1)) % 10)];
		}

		GetComponent<Animator>().Play("start");
	}

	public void Clear ()
	{
		Destroy(gameObject);
	}

}
