/*
 * Two-frame intro door: Open shows DoorSprites[1] and Close shows DoorSprites[0], each playing its
 * sound at the door.
 */
using UnityEngine;

public class IntroDoor : MonoBehaviour {

	public Sprite[] DoorSprites;
	public AudioClip open_sound, close_sound;

	// Use this for initialization
	void Start () {
	}
	
	public void Open() {
		GetComponent<SpriteRenderer>().sprite = DoorSprites[1];
		LevelManager.PlaySoundAt(open_sound,transform.position, 1.5f);
	}
	
	public void Close() {
		GetComponent<SpriteRenderer>().sprite = DoorSprites[0];
		LevelManager.PlaySoundAt(close_sound,transform.position, 1.5f);
	}
}
