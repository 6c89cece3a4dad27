/*
 * Fades a sprite light in while its root room is the current room and passes every check below,
 * then fades it out and deactivates the object; alpha moves 0.0666 per fixed step, capped at its
 * starting value.
 */
using UnityEngine;

public class SimpleLight : MonoBehaviour {

	float BaseIntensity;
	float intensity;
	private SpriteRenderer sprite_renderer;
	private RoomController parent_room;

	void Start () {

		// The RoomController must sit on the hierarchy's root object, since FixedUpdate reads it
		// without a null check.
		parent_room =  transform.root.gameObject.GetComponent<RoomController>();

		sprite_renderer = GetComponent<SpriteRenderer>();
		BaseIntensity = sprite_renderer.color.a;

		// hide
		sprite_renderer.color = new Color(sprite_renderer.color.r, sprite_renderer.color.g, sprite_renderer.color.b, 0);
		intensity = BaseIntensity;

	}
	

	void FixedUpdate () {

		// Ordinary rooms, or any room without a "B" rank, go on to the nested checks; every failed
		// check falls through to the fade-out.
		if (parent_room.IsPassage == false && parent_room.IsIntro == false && parent_room.IsBoss == false 
		    ||
		    (parent_room.RoomCompletedRanks.Contains("B") == false)) {

			if (LevelManager.CurrentRoomID == parent_room.RoomID && LevelManager.CurrentRoomType == parent_room.RoomType)
			{
				if (parent_room.TestRoomEnabled == false && parent_room.CurseRoomEnabled == false) 
				{
					if (parent_room.IsShop == false) 
					{
						if (parent_room.RoomCompletedRanks.Contains("G") == false) 
						{

							// Clamping lands the last step exactly on the starting alpha instead
							// of overshooting it.
							if ((sprite_renderer.color.a + 0.0666f) >= intensity) {
								sprite_renderer.color = new Color(sprite_renderer.color.r, sprite_renderer.color.g, sprite_renderer.color.b, intensity);
							} else {
								sprite_renderer.color = new Color(sprite_renderer.color.r, sprite_renderer.color.g, sprite_renderer.color.b, (sprite_renderer.color.a + 0.0666f));
							}

							return;
						}	
					}
				}
			}

		}

		// Deactivating the object also stops FixedUpdate until it is enabled again.
		if (sprite_renderer.color.a <= 0) {
			sprite_renderer.color = new Color(sprite_renderer.color.r, sprite_renderer.color.g, sprite_renderer.color.b, 0);
			gameObject.SetActive(false);
		} else {
			// done showing, disappear
			sprite_renderer.color = new Color(sprite_renderer.color.r, sprite_renderer.color.g, sprite_renderer.color.b, (sprite_renderer.color.a - 0.0666f));
		}
	}

}
