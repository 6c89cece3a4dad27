/*
 * Shows the room marker on this sprite: a numeral for regular and passage rooms, a fixed sprite
 * for intro, shop, curse and boss rooms, and none when no room is set.
 */
using UnityEngine;

public class LevelNumberSign : MonoBehaviour
{
    public Sprite[] RomanSprites;
    public Sprite IntroSprite;
    public Sprite ShopSprite;
    public Sprite CurseSprite;
    public Sprite BossSprite;

	// Use this for initialization
	void Start()
    {
        RefreshNumber();
	}

    public void RefreshNumber()
    {
        if(LevelManager.CurrentRoomID != null)
        {
            switch(LevelManager.CurrentRoomType)
            {
                case RoomTypes.Regular:
                case RoomTypes.Passage:
                    // The number is the second underscore part of the room ID, and 1 to 50 index
                    // RomanSprites from 0, so Room_7 shows RomanSprites[6]; other numbers leave
                    // the sprite unchanged.
                    int IDNumber = int.Parse(LevelManager.CurrentRoomID.Split("_"[0])[1]);
                
                    if(IDNumber > 0 && IDNumber <= 50)
                        GetComponent<SpriteRenderer>().sprite = RomanSprites[IDNumber - 1];
                    break;

                case RoomTypes.Intro:
                    GetComponent<SpriteRenderer>().sprite = IntroSprite;
                    break;

                case RoomTypes.Shop:
                    GetComponent<SpriteRenderer>().sprite = ShopSprite;
                    break;

                case RoomTypes.Curse:
                    GetComponent<SpriteRenderer>().sprite = CurseSprite;
                    break;

                case RoomTypes.Boss:
                    GetComponent<SpriteRenderer>().sprite = BossSprite;
                    break;
            }
        }
        else
        {
            GetComponent<SpriteRenderer>().sprite = null;
        }
    }
}
