/*
 * Drives the title screen menu with keyboard and mouse. Start checks whether a save exists by
 * looking for a saved position key; without one, Continue (item 0) is hidden and skipped. Start
 * also places the menu a pixel offset above the screen bottom. Update ignores input while any
 * system menu is open. ButtonPressed starts a scene, quits the application, or opens the Options
 * or Reset menus found by tag in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleMenuController : MonoBehaviour {

	public int Selection; // 0: Continue | 1: New Game | 2: Options |	3: Credits | 4: Exit
	public GameObject[] Menu_Items;
	public Sprite[] Menu_Items_SpriteSelected;
	public Sprite[] Menu_Items_SpriteDeselected;
	private int HoldDelay = 5; private int HoldVerticalInput;
	public bool JumpPressed;
	public bool FirstRun;

	SystemMenuController OptionsMenu;
	SystemMenuController ResetMenu;

	public AudioClip menu_sel_sound;
	
	void Awake() {
		GameObject opt_menu = GameObject.FindWithTag("options_menu");
		if (opt_menu != null) {
			OptionsMenu = opt_menu.GetComponent<SystemMenuController> ();
			}
		GameObject res_menu = GameObject.FindWithTag("reset_menu");
		if (res_menu != null) {
			ResetMenu = res_menu.GetComponent<SystemMenuController> ();
			}
	}

	void Start () { 
		FirstRun = !PlayerPrefs.HasKey ("ChibiPositionX");
		// Pixel offset from the screen bottom: 50 at base UPP, 60 otherwise, and 80 or 100 at
		// GetUPP 700 or 1000. At height 720 with offset 50, y is -(360-50)*UPP, then rounded to
		// two decimals.
		int offset = (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Base) ? 50 : 60;
		if (CamerasInit.GetUPP () == 700) {
			offset = 80;
		} else if (CamerasInit.GetUPP() == 1000) {
			offset = 100;
			}

		transform.position = new Vector3(transform.position.x, -(Screen.height / 2f - offset) * CamerasInit.UnitsPerPixel, transform.position.z); // Set Real Canvas Scale
		transform.position = new Vector3(transform.position.x, Mathf.Round (transform.position.y * 100f) / 100f, transform.position.z);

		if (CamerasInit.UnitsPerPixel != CamerasInit.UnitsPerPixel_Base) {
			for (int i = ((FirstRun) ? 1 : 0); i < Menu_Items.Length; i++) {
				// i - Length is negative, so each item rises by 0.015*(Length-i); with 5 items,
				// item 0 rises 0.075 and item 4 rises 0.015.
				Menu_Items[i].transform.localPosition = new Vector3(Menu_Items[i].transform.localPosition.x, Menu_Items[i].transform.localPosition.y - 0.015f * (i - Menu_Items.Length), Menu_Items[i].transform.localPosition.z);
				}
		}
		
		// A first run starts on New Game, because Continue is hidden.
		Selection = ((FirstRun) ? 1 : 0);
		RefreshSelection();
		InvokeRepeating ("HoldInputTimer", 0.01f, 0.05f);
	}
	

	public void SetSelection(int value) {
		if (value != Selection)
			LevelManager.PlaySoundAt(menu_sel_sound, transform.position, 1f, .3f);
		Selection = value; RefreshSelection();
	}
	void RefreshSelection() { // Option selected become in bold
		Menu_Items [0].SetActive (!FirstRun);
		for (int i = ((FirstRun) ? 1 : 0); i < Menu_Items.Length; i++) {
			if (Selection == i)
				Menu_Items [i].GetComponent<SpriteRenderer> ().sprite = Menu_Items_SpriteSelected [i];
			else
				Menu_Items [i].GetComponent<SpriteRenderer> ().sprite = Menu_Items_SpriteDeselected [i];
			}
	}

	public void ButtonPressed () { // Selection
		switch (Selection) {
			case 0: // Continue
				CursorController.StartGameClicked = true;
				LevelManager.DestinationWorldNumber = PlayerPrefs.GetInt ("CurrentWorld");
  					EnterPlace.Goto (SceneType.World); break;

			case 1: // New Game
				if (!FirstRun) {
					// With an existing save, New Game asks for confirmation through the Reset
					// menu, which must have been found in Awake.
					ResetMenu.Open ();
				} else {
					EnterPlace.Goto (SceneType.FirstIntro);
				}
				break;

			case 2: //Options
				OptionsMenu.Open(); break;

			case 3: // Credits
				EnterPlace.Goto (SceneType.Credits); break;

			case 4: // Exit
				Application.Quit(); break;
			}
	}

	 void HoldInputTimer() { // Holding down vertical key doesnt cause massive speed change
		if (HoldVerticalInput > 0) { HoldVerticalInput -= 1; if (HoldVerticalInput < 0) { HoldVerticalInput = 0; } }
	}

	void Update () {
		// Check vertical key pressed
		if (MainSetup.AnySystemMenuOpened || LevelManager.SteamOverlayActivated)
						return;
		float inputV = Input.GetAxis("Vertical");
		// Wrapping respects the lowest visible index: 1 on a first run, otherwise 0. Each move
		// waits HoldDelay ticks.
		if (Mathf.Abs (inputV) > 0.5f && HoldVerticalInput == 0) {
				MainSetup.PauseMenuMouseOver = true;
				if (inputV < 0) {    //Down
						if (Selection == Menu_Items.Length - 1)
								Selection = ((FirstRun) ? 1 : 0);
						else
								Selection++;
				} else if (inputV > 0) { //Up
						if ((Selection == 0 && !FirstRun) || (Selection == 1 && FirstRun))
								Selection = Menu_Items.Length - 1;
						else
								Selection--;
				}
				LevelManager.PlaySoundAt (menu_sel_sound, transform.position, 1f, .3f);
				RefreshSelection ();
				HoldVerticalInput = HoldDelay;
		} else if (inputV == 0) { 
				HoldVerticalInput = 0;
		}
			
			// Jump/Confirm pressed
			float inputSelect = Input.GetAxis("Jump/Confirm");
			// Edge-triggered, so holding confirm fires ButtonPressed only once.
			if (inputSelect != 0 && JumpPressed == false) {
				ButtonPressed();
				
				JumpPressed = true;
			} else if (inputSelect == 0 && JumpPressed == true) {
				JumpPressed = false;
			}
	}
}
