/*
 * Picks one of two plate sprites for each object. The generator is seeded from the room and the
 * position, so a given placement gets the same sprite each time it loads.
 */
using System;
using UnityEngine;

public class Decoration_Plates : EditorUpdater {

	public Sprite[] Sprites;

	void Start () {
		if(!Application.isPlaying){
			return;
		}

		Init();
	}

	public override void Init () {
		SpriteRenderer spriteren = GetComponent<SpriteRenderer>();

		if(LevelManager.Initialized){
			UnityEngine.Random.InitState(LevelManager.CurrentRoomID.GetHashCode() + transform.position.ToString().GetHashCode());
		}else{
			UnityEngine.Random.InitState(transform.position.ToString().GetHashCode());
		}

		// Range with ints excludes the upper bound, so this yields 0 or 1.
		switch(UnityEngine.Random.Range(0, 2)){
			case 0:
				spriteren.sprite = Sprites[0];
				break;
			case 1:
				spriteren.sprite = Sprites[1];
				break;
		}
	}
}
