/*
 * Ends the room when the player's hitbox enters this trigger, and swaps the background music based
 * on the camera's position. Entering locks dialogue input and sets MainSetup.DoExitRoomDelayed to
 * 1.5. Each frame, moving the camera past x 1.7 switches Palace to Curse, and moving back switches
 * it again; CurrentBGM limits SwitchToSong to those crossings.
 */
using UnityEngine;

public class LabExitArea : MonoBehaviour
{
    private BGM BackgroundMusic;
    private Songs CurrentBGM;

    void Start()
    {
        CurrentBGM = Songs.Palace;
        // Without an object tagged "bgm", the music logic in Update is skipped.
        BackgroundMusic = GameObject.FindWithTag("bgm") ? GameObject.FindWithTag("bgm").GetComponent<BGM>() : null;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.tag == "player_hitbox")
        {
            DialogueController.LockInputs = true;
            MainSetup.DoExitRoomDelayed = 1.5f;
        }
    }

    void Update()
    {
        if(BackgroundMusic != null)
        {    
            if(Camera.main.transform.position.x > 1.7f && CurrentBGM == Songs.Palace)
            {
                CurrentBGM = Songs.Curse;
                BackgroundMusic.SwitchToSong(Songs.Curse);
            }   
            else if(Camera.main.transform.position.x <= 1.7f && CurrentBGM == Songs.Curse)
            {
                CurrentBGM = Songs.Palace;
                BackgroundMusic.SwitchToSong(Songs.Palace);
            }
        }
    }
}
