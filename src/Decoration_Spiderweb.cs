/*
 * Seeds the random generator from the room and the position, then deletes the web half the time
 * and otherwise shows one of two sprites. Each placement therefore decides the same way on every
 * load.
 */
using UnityEngine;

public class Decoration_Spiderweb : MonoBehaviour {

	public Sprite[] Sprites;

	void Start () {
		SpriteRenderer spriteren = GetComponent<SpriteRenderer>();

		if(LevelManager.Initialized){
			UnityEngine.Random.InitState(LevelManager.CurrentRoomID.GetHashCode() + transform.position.ToString().GetHashCode());
		}else{
			UnityEngine.Random.InitState(transform.position.ToString().GetHashCode());
		}

		switch(UnityEngine.Random.Range(0, 4)){
			case 0:
			case 1:
				Destroy(gameObject);
				break;
			case 2:
				spriteren.sprite = Sprites[0];
				break;
			case 3:
				spriteren.sprite = Sprites[1];
				break;
		}
	}
}
