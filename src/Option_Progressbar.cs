/*
 * Drives a volume slider for sounds, music or dialogue blips. The level is held in Perc, from 0 to
 * 1, and is loaded from PlayerPrefs at start. Dragging, toggling or stepping all change Perc and
 * go through UpdateFill. UpdateFill clamps Perc, sizes the Fill bar, applies the level and saves
 * it.
 */
using UnityEngine;

public class Option_Progressbar : MonoBehaviour {
   public enum VolumeTypes {Sounds, Music, Blips};
   public VolumeTypes VolumeType;
   public float Perc;
   public GameObject Fill;
   public AudioClip test_sound;
   
   private SystemMenuItem ParentMenuItem;
   private Sprite CurrentSprite;
   private Camera UICameraHighest;
   private BGM BackgroundMusic;
   private AudioSource BlipsAudioSource;
   
   void Awake() {
      UICameraHighest = GameObject.FindWithTag("UICameraHighest").GetComponent<Camera>();
      // Background music is optional; when it is missing, music changes are only saved.
      BackgroundMusic = GameObject.FindWithTag("bgm") ? GameObject.FindWithTag("bgm").GetComponent<BGM>() : null;
   }

   void Start () {
      ParentMenuItem = transform.parent.GetComponent<SystemMenuItem>();
      CurrentSprite = GetComponent<SpriteRenderer>().sprite;
      // Each type reads its own key. A type whose key is missing starts at full volume.
      if(PlayerPrefs.HasKey("SoundVolume") && VolumeType == VolumeTypes.Sounds) {  
         Perc = PlayerPrefs.GetFloat("SoundVolume");
      } else if(PlayerPrefs.HasKey("MusicVolume") && VolumeType == VolumeTypes.Music) {
         Perc = PlayerPrefs.GetFloat("MusicVolume");
      } else if(PlayerPrefs.HasKey("BlipsVolume") && VolumeType == VolumeTypes.Blips) {
         Perc = PlayerPrefs.GetFloat("BlipsVolume");
      } else {
         Perc = 1f;
      }
      
      // can do this cached to always play sound while paused
      BlipsAudioSource = GetComponent<AudioSource>();
      if(BlipsAudioSource != null) {
         BlipsAudioSource.ignoreListenerVolume = true;
      }
      UpdateFill();
   }
	
   void Update () {
      if (Input.GetMouseButton(0)) {
         Vector2 MousePoint = UICameraHighest.ScreenToWorldPoint(Input.mousePosition);
         // A zero-length cast only picks up a collider under the mouse point, so dragging only
         // updates this bar while the pointer is over it.
         RaycastHit2D hit = Physics2D.Raycast (MousePoint, -Vector2.up, 0f);            

         if (hit && hit.collider != null && hit.collider.gameObject == gameObject) {
            FillByMousePosition();
         }
      }
   }
   
   /// <summary>
   /// Switches between muted and full volume, then plays the test sound.
   /// </summary>
   public void ToggleVolume () {
      if(Perc <= 0f) {
         Perc = 1f;
      } else {
         Perc = 0f;
      }
      UpdateFill();
      OnMouseUp();
   }
   
   public void VolumeUp() {
      // Steps of 0.05; UpdateFill clamps the result to the 0–1 range.
      Perc += 0.05f;
      UpdateFill();
   }
   
   public void VolumeDown() {
      Perc -= 0.05f;
      UpdateFill();
   }

   public void FillByMousePosition() {
      // get left end position of the progreebar:
      // converted positions of 1 pixel in scaled resolution to 1/100 in normal
      int start_x = (int)(Mathf.Ceil(Camera.main.WorldToScreenPoint(transform.position).x));
      // Turns the screen-pixel offset from the bar's left end into sprite pixels at 3 × Multiplier
      // screen pixels each. Example: Multiplier 1, mouse 150 pixels right of the start, on a
      // 100-pixel-wide sprite gives dx 50 and Perc 0.5.
      int dx = (int)(Mathf.Round((Input.mousePosition.x - start_x) / ((3f * CamerasInit.Multiplier))));

      if (dx <= 0) {
         Perc = 0;
      } else if (dx >= (CurrentSprite.rect.width)) {
         Perc = 1;
      } else {
         Perc = dx / CurrentSprite.rect.width;
      }
      
      UpdateFill();
   }
   
   private void UpdateFill() {
      if(Perc > 1f) {
         Perc = 1f;
      }
      if(Perc < 0f) {
         Perc = 0f;
      }
      Fill.transform.localScale = new Vector3(Perc, Fill.transform.localScale.y, Fill.transform.localScale.z);
      // update volume
      if(VolumeType == VolumeTypes.Sounds) {
         // The sounds slider sets the global listener volume, which affects every source that does
         // not ignore it.
         AudioListener.volume = Perc;   
         PlayerPrefs.SetFloat("SoundVolume", Perc);
      } else if(VolumeType == VolumeTypes.Music) {
         // While the music is fading its volume is left alone, but the value is still saved.
         if(BackgroundMusic != null && !BackgroundMusic.Fading) {
            if(Perc == 0f) {
               BackgroundMusic.Mute(true);
            } else {
               BackgroundMusic.Mute(false);
               BackgroundMusic.SetVolume(Perc);
            }
         }
         PlayerPrefs.SetFloat("MusicVolume", Perc);
      } else if(VolumeType == VolumeTypes.Blips) {
         PlayerPrefs.SetFloat("BlipsVolume", Perc);
         DialogueController.UpdateBlipsVolume();
      }
   }
   
   void OnMouseOver () {
      if(MainSetup.PauseMenuMouseOver) {
         return;
      }
      // Hovering selects this bar's menu item in the SystemMenuController three parents up, unless
      // the pause menu has flagged mouse-over handling.
      transform.parent.transform.parent.transform.parent.GetComponent<SystemMenuController>().SetSelection(ParentMenuItem.SelectionValue);
   }

   public void OnMouseUp() {
      // Previews the new level. Music plays no preview, and blips are played through the cached
      // source at Perc times the default blips volume.
      if(test_sound != null) {
         if(VolumeType == VolumeTypes.Sounds) {
            LevelManager.PlaySoundAt(test_sound, Vector3.zero, Random.Range(0.8f, 1.2f));
         } else if(VolumeType == VolumeTypes.Blips) {
            BlipsAudioSource.pitch = Random.Range(0.8f, 1.2f);
            BlipsAudioSource.volume = Perc*DialogueController.DefaultBlipsVolume;
            BlipsAudioSource.Play();
         }
      }
   }
}
