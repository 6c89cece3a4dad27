/*
 * Runs one in-game menu whose behaviour is chosen by SystemMenuType: the pause menu, Options, Help
 * or the Reset confirmation. Awake finds the shared blanket and the other menus by tag. Open and
 * Close play animator states and fade the blanket, and the static MainSetup flags coordinate menus
 * that are opening, closing or animating. Update turns axis input into changes of Selection, gated
 * by hold counters that HoldInputTimer counts down, and sends confirm presses to CoButtonPressed.
 * CoButtonPressed then acts on the pair of menu type and Selection.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SystemMenuController : MonoBehaviour {

	public bool Opened;
	public int Selection;
	public GameObject[] Menu_Items;
	public Sprite[] Menu_Items_SpriteSelected;
	public Sprite[] Menu_Items_SpriteDeselected;
	private Animator Anim;
	/// <summary>
	/// Number of HoldInputTimer ticks, each 0.05 s, that a held axis must wait before it moves
	/// again; 5 ticks is about 0.25 s.
	/// </summary>
	private int HoldDelay = 5;
	/// <summary>
	/// Countdowns for repeat input; navigation on an axis only acts while its counter is zero.
	/// </summary>
	private int HoldHorizontalInput;
	private int HoldVerticalInput;
	/// <summary>
	/// Set after a horizontal value change so that releasing the axis can play the test sound once.
	/// </summary>
	public bool HorizontalPressed;
	/// <summary>
	/// Edge flag, so that holding confirm fires only one action until the axis returns to zero.
	/// </summary>
	public bool JumpPressed;
	public SystemMenuTypes SystemMenuType;

	/// <summary>
	/// Resolved by tag in Awake. A menu never looks up its own type, so an Options menu keeps
	/// OptionsMenu null.
	/// </summary>
	SystemMenuBlanket Blanket;
	SystemMenuController OptionsMenu;
	SystemMenuController HelpMenu;
	SystemMenuController SystemMenu;
	SystemMenuItem Selected_MenuItem;

	public AudioClip menu_sel_sound;

	void Awake() {
		HorizontalPressed = false;
		JumpPressed = false;
		Opened = false;
		Anim = GetComponent<Animator> ();

		// A blanket tagged system_blanket must exist, otherwise the GetComponent call is made on
		// null. The menus found below are optional.
		Blanket = GameObject.FindWithTag ("system_blanket").GetComponent<SystemMenuBlanket> ();

		if (SystemMenuType != SystemMenuTypes.Options) {
			GameObject opt_menu = GameObject.FindWithTag ("options_menu");
			if (opt_menu != null) {
				OptionsMenu = opt_menu.GetComponent<SystemMenuController> ();
				}
		}
		if (SystemMenuType != SystemMenuTypes.Help) {
			GameObject h_menu = GameObject.FindWithTag ("help_menu");
			if (h_menu != null) {
				HelpMenu = h_menu.GetComponent<SystemMenuController> ();
				}
		}
		if (SystemMenuType != SystemMenuTypes.System) {
			GameObject s_menu = GameObject.FindWithTag ("system_menu");
			if (s_menu != null) {
				SystemMenu = s_menu.GetComponent<SystemMenuController> ();
				}
		}
	}

	void Start () {
		transform.position = new Vector3 (0f, 0f, transform.position.z); // Set Real Canvas Scale

		// Above multiplier 1, each item's y is scaled by Multiplier times a factor chosen by UPP
		// tier and menu type. For example, multiplier 2 with Large UPP on the System menu turns y
		// 1.0 into 1.0*2*0.65=1.3. Help menus and tiers that match no branch keep the .85 default,
		// and Reset menus are not scaled.
		if (CamerasInit.Multiplier > 1 && SystemMenuType != SystemMenuTypes.Reset) {
			for (int i = 0 ; i < Menu_Items.Length ; i++) {
				float addition = .85f;
				if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium) { // Medium 
					if (SystemMenuType == SystemMenuTypes.System) {
						addition = .85f;
					}
					if (SystemMenuType == SystemMenuTypes.Options) {
						addition = .75f;
					}
				} else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large) { // Large UPP
					if (SystemMenuType == SystemMenuTypes.System) {
						addition = .65f;
					}
					if (SystemMenuType == SystemMenuTypes.Options) {
						addition = .55f;
					}
				} else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XL) { // XL UPP
					if (SystemMenuType == SystemMenuTypes.System) {
						addition = .5f;
					}
					if (SystemMenuType == SystemMenuTypes.Options) {
						addition = .45f;
					}
				} else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XXL) {
					if (SystemMenuType == SystemMenuTypes.System) {
						addition = .35f;
					}
					if (SystemMenuType == SystemMenuTypes.Options) {
						addition = .3f;
					}
				}

				Menu_Items[i].transform.position = new Vector3(Menu_Items[i].transform.position.x, Menu_Items[i].transform.position.y * CamerasInit.Multiplier * addition , Menu_Items[i].transform.position.z);
				}
		}
	
		// Starts the hold countdown ticks: the first after 0.01 s, then one every 0.05 s.
		InvokeRepeating ("HoldInputTimer", 0.01f, 0.05f);
	}

	/// <summary>
	/// The global animating flag makes every menu's Update return early and CoToggle wait.
	/// </summary>
	void SetAnimationRunning() {
		Opened = true;
		MainSetup.AnySystemMenuAnimating = true;
	}

	/// <summary>
	/// Clearing the animating flag re-enables input on all menus.
	/// </summary>
	void SetOpened() {
		Opened = true;
		MainSetup.AnySystemMenuOpened = true;
		MainSetup.AnySystemMenuAnimating = false;
	}

	/// <summary>
	/// Opened drops at once, but the global flags clear only after the blanket object goes
	/// inactive, so the title menu stays blocked while the blanket fades.
	/// </summary>
	void SetClosed() {
		Opened = false;
		WaitBlanketAndClose ();
	}

	void WaitBlanketAndClose() {
		StartCoroutine(CoWaitBlanketAndClose());
	}

	IEnumerator CoWaitBlanketAndClose() {
		while (Blanket.gameObject.activeSelf) {
			// 0.001 s is shorter than a frame, so this effectively checks the blanket once per
			// frame.
			yield return new WaitForSeconds(0.001f);
		}
		MainSetup.AnySystemMenuOpened = false;
		MainSetup.AnySystemMenuAnimating = false;
	}

	public void Toggle () {
		StartCoroutine(CoToggle());
	}

	IEnumerator CoToggle() {
		// Polls every 0.13 s until no menu is animating, then toggles. Closing Options or Help
		// outside a Title scene keeps the blanket, because CoClose reopens the System menu there.
		while (MainSetup.AnySystemMenuAnimating == true) {
			yield return new WaitForSeconds(.13f);
		}
		if (!Opened) {
			Open ();
		} else {
			Close ((SystemMenuType != SystemMenuTypes.Options && SystemMenuType != SystemMenuTypes.Help) || SceneManager.GetActiveScene ().name.Contains ("Title"));
		}
	}

	public void Open () {
		RefreshMenuItems();
		// Starting selection per type: System starts on "To Title", Options on 0 and Reset on
		// "No". Help keeps whatever Selection it had.
		if (SystemMenuType == SystemMenuTypes.System)               { Selection = 2; } else
		if (SystemMenuType == SystemMenuTypes.Options)              { Selection = 0; } else
		if (SystemMenuType == SystemMenuTypes.Reset)                { Selection = 1; }
		RefreshSelection();

		// Fades in only when the blanket is not already shown, so going from the System menu into
		// Options, which kept the blanket, does not fade it twice.
		if (!Blanket.gameObject.activeSelf)
			Blanket.FadeIn(0.015f);
		Anim.Play("open");
	}
	public void Close () { // Close all types of System Menus
		StartCoroutine (CoClose (true));
	}
	public void CloseAndKeepBlanket () { // Close all types of System Menus
		StartCoroutine (CoClose (false));
	}
	public void Close (bool close_blanket) { // Close all types of System Menus
		StartCoroutine (CoClose (close_blanket));
	}
	public IEnumerator CoClose (bool close_blanket) {
		// Hover selection in SystemMenuItem stays blocked for 0.5 s while the menu animates out.
		MainSetup.PauseMenuMouseOver = true;
		if (close_blanket) {
			Blanket.FadeOut ();
		}
		Anim.Play ("close");
		// Options and Help return to the System menu 0.15 s after closing outside Title scenes,
		// which needs SystemMenu to have been found in Awake.
		if (SystemMenuType == SystemMenuTypes.Options || SystemMenuType == SystemMenuTypes.Help) {
			if (!SceneManager.GetActiveScene ().name.Contains ("Title")) {
				yield return new WaitForSeconds (0.15f);
				SystemMenu.Open ();
			} 
		}
		yield return new WaitForSeconds (0.5f);
		MainSetup.PauseMenuMouseOver = false;
	}
	/// <summary>
	/// Unlike CoClose, this changes no PauseMenuMouseOver state and never reopens the System menu.
	/// </summary>
	public void ForceClose () { // Close All SystemMenus Immediately
		Blanket.FadeOut();
		Anim.Play("close");
	}

	public void SetSelection(int value) {
		// The sound plays only when the index changes on an open menu, so repeated hover over the
		// same item is silent.
		if (value != Selection && Opened)
			LevelManager.PlaySoundAt(menu_sel_sound, transform.position, 1f, .3f);
		Selection = value; RefreshSelection();
	}
	void RefreshMenuItems() {
		if (Menu_Items.Length == 0) { return; }
		for (int i = 0; i < Menu_Items.Length; i++) {
			// Re-runs each item's Start so that its Value and Disabled state reload from
			// PlayerPrefs every time the menu opens.
			Menu_Items[i].GetComponent<SystemMenuItem>().Start();
		}
	}
	/// <summary>
	/// The item and sprite arrays must be parallel, and Selection must be a valid index for the
	/// Selected_MenuItem lookup.
	/// </summary>
	void RefreshSelection() { // Option selected become in bold
		if (Menu_Items.Length == 0) { return; }
		for (int i = 0; i < Menu_Items.Length; i++) {
			if (Selection == i)
				Menu_Items[i].GetComponent<SpriteRenderer>().sprite = Menu_Items_SpriteSelected[i];
			else
				Menu_Items[i].GetComponent<SpriteRenderer>().sprite = Menu_Items_SpriteDeselected[i];
		}
		Selected_MenuItem = Menu_Items[Selection].GetComponent<SystemMenuItem>();
	}

	public void ButtonPressed () {
			StartCoroutine (CoButtonPressed ());
		}
	public IEnumerator CoButtonPressed () { // Selection
		if (SystemMenuType == SystemMenuTypes.System) { // Pause menu
			switch (Selection) {
				case 0: // Help
					if (HelpMenu != null) {
						// The blanket is kept so it is still up when the next menu opens 0.15 s
						// later; Open then skips its fade-in.
						CloseAndKeepBlanket();
						yield return new WaitForSeconds (0.15f);
						HelpMenu.Open();
					}
				break;
				case 1: // Options
					if (OptionsMenu != null) {
							CloseAndKeepBlanket();
							yield return new WaitForSeconds (0.15f);
							OptionsMenu.Open ();
						}
				break;
				case 2: // To Title
						Close();
					// Input is locked before the wait. World scenes and Start_Intro go straight to
					// the title; any other scene only raises MainSetup.DoExitRoomFromMenu.
					ChibiBraveLordController.LockInputForExit = true;
						yield return new WaitForSeconds(0.15f);
						if (SceneManager.GetActiveScene().name.Contains("World") || SceneManager.GetActiveScene().name == "Start_Intro") {
 							EnterPlace.Goto(SceneType.Title);
						} else {
							MainSetup.DoExitRoomFromMenu = true;
						}
							MainSetup.AnySystemMenuOpened = false;
				break;
				case 3: // Continue
						Close();
				break;
			}
		} else if (SystemMenuType == SystemMenuTypes.Options) { // Options menu
			switch (Selection) {
				case 2: // Apply Video
					// Apply is enabled only when SetValues finds pending values that differ from
					// the saved ones. It saves items 0 and 1, and calls SetRes when the screen is
					// fullscreen but the saved preference is 0. It then reloads through the
					// ScreenRefresh scene after 0.2 s.
					if (!Selected_MenuItem.Disabled) {
						Menu_Items[0].GetComponent<SystemMenuItem>().ApplyChanges();
						Menu_Items[1].GetComponent<SystemMenuItem>().ApplyChanges();
						MainSetup.ForceCloseSystemMenus();
						if (Screen.fullScreen && PlayerPrefs.GetInt ("Option_Fullscreen") == 0) {
							CamerasInit.SetRes (99999, 99999, false);
						}
						yield return new WaitForSeconds(0.2f);
						EnterPlace.Goto(SceneType.ScreenRefresh);
					}
				break;
				// Cases 3 to 5 share ToggleValue, which acts only on Option_Perc items.
				case 3: // Toggle Fullscreen
					case 4: // Toggle Window Size
					case 5: // Toggle Ambient Volume
					Selected_MenuItem.ToggleValue();
				break;
				case 6: // Back
					// Outside the title the blanket is kept, because CoClose brings back the
					// System menu.
					if (SceneManager.GetActiveScene().name.Contains("Title")) {
					Close();
				} else {
					CloseAndKeepBlanket();
				}
				break;
			}
		} else if (SystemMenuType == SystemMenuTypes.Reset) { // Reset options menu
			switch (Selection) {
				case 0: // Yes
				CursorController.StartGameClicked = true;
				MainSetup.ForceCloseSystemMenus();
				yield return new WaitForSeconds (0.2f);
				EnterPlace.Goto(SceneType.FirstIntro);
				break;
				case 1: // No
					Close ();
				break;
			}
		}
	}

	 void HoldInputTimer() {
		// Counts each hold counter down by one per tick and stops at zero.
		if (HoldHorizontalInput > 0) { HoldHorizontalInput -= 1; if (HoldHorizontalInput < 0) { HoldHorizontalInput = 0; } }
		if (HoldVerticalInput > 0) { HoldVerticalInput -= 1; if (HoldVerticalInput < 0) { HoldVerticalInput = 0; } }
	}

	void Update () {

		// While closed, animating, or under the Steam overlay, the menu takes no input.
		if (!Opened || MainSetup.AnySystemMenuAnimating || LevelManager.SteamOverlayActivated) {
				return;
		}


		// Percentage items re-arm after a single tick so the volume slides quickly, while value
		// items wait the full HoldDelay. When the axis is released after a change, percentage
		// items play a test sound.
		if (SystemMenuType == SystemMenuTypes.Options && Selected_MenuItem != null) { // Options Menu (Values)
					float inputH = Input.GetAxis ("Horizontal");
					if (Mathf.Abs (inputH) > 0.5f && HoldHorizontalInput == 0 && !Selected_MenuItem.Disabled) {
						if (Selected_MenuItem.MenuType == MenuTypes.Option_Values || Selected_MenuItem.MenuType == MenuTypes.Option_Perc) {
						MainSetup.PauseMenuMouseOver = true;
						HorizontalPressed = true;
						if (inputH < 0) {
							Selected_MenuItem.SwitchValuePrev ();
						} else if (inputH > 0) {
							Selected_MenuItem.SwitchValueNext ();
						}
						HoldHorizontalInput = (Selected_MenuItem.MenuType == MenuTypes.Option_Perc) ? 1 : HoldDelay;
					}
				} else if (inputH == 0 && HorizontalPressed == true) {
						if (Selected_MenuItem.MenuType == MenuTypes.Option_Perc) {
							Selected_MenuItem.PlayTestSound ();
						}
					HorizontalPressed = false;
						HoldHorizontalInput = 0;
				}
			}

		// Left moves forward and right moves back, both wrapping. With two items, Left from 1 goes
		// to 0 and Right from 0 goes to 1.
		if (SystemMenuType == SystemMenuTypes.Reset) { // Reset Menu
			float inputH = Input.GetAxis ("Horizontal");
			if (Mathf.Abs (inputH) > 0.5f && HoldHorizontalInput == 0) {
				MainSetup.PauseMenuMouseOver = true;
				if (inputH < 0) {    // Arrow Left
					if (Selection == Menu_Items.Length - 1) Selection = 0; else Selection++;
				} else if (inputH > 0) { // Arrow Right
					if (Selection == 0) Selection = Menu_Items.Length - 1; else Selection--;
				}
				LevelManager.PlaySoundAt(menu_sel_sound, transform.position, 1.1f, .3f);
				RefreshSelection();
				HorizontalPressed = true;
				HoldHorizontalInput = HoldDelay;
			} else if (inputH == 0 && HorizontalPressed == true) {
				HoldHorizontalInput = 0;
			}
		}

		if (SystemMenuType != SystemMenuTypes.Reset) { // All Other Menus
			float inputV = Input.GetAxis("Vertical");
			if (Mathf.Abs(inputV) > 0.5f && HoldVerticalInput == 0) {
				MainSetup.PauseMenuMouseOver = true;
				if (inputV < 0) {    // Arrow Down
					// In Options, disabled items 1 (resolution) and 2 (apply) are skipped. From 0
					// with both disabled, Down jumps to 3; from 3, Up returns to 0. In other menus
					// both checks return false, so steps are plain ±1.
					if (Selection == Menu_Items.Length - 1) Selection = 0; else {
						if (Selection == 0 && ResolutionsDisabled()) {
							if (ApplyVideoDisabled()) Selection += 3; else Selection += 2;
						} else {
							if (Selection == 1 && ApplyVideoDisabled()) Selection += 2; else Selection++;
						}
					}
				} else if (inputV > 0) { // Arrow Up
					if (Selection == 0) Selection = Menu_Items.Length - 1; else {
						if (Selection == 2 && ResolutionsDisabled()) Selection -= 2; else {
							if (Selection == 3 && ApplyVideoDisabled()) {
								if (ResolutionsDisabled()) Selection -= 3; else Selection -= 2;
							} else Selection--;
						}
					}
				}
				LevelManager.PlaySoundAt(menu_sel_sound, transform.position, 1f, .3f);
				RefreshSelection();
				HoldVerticalInput = HoldDelay;
			} else if (inputV == 0) {
				HoldVerticalInput = 0;
			}
		}

			// Jump/Confirm pressed
		float inputSelect = Input.GetAxis("Jump/Confirm");
			// In Options, value items cycle forward, Option items run their action and percentage
			// items toggle. Every other menu runs ButtonPressed.
			if (inputSelect != 0 && JumpPressed == false && !MainSetup.AnySystemMenuAnimating) {

			if (SystemMenuType == SystemMenuTypes.Options && Selected_MenuItem != null) {
					if (Selected_MenuItem.MenuType == MenuTypes.Option_Values) {
						Selected_MenuItem.SwitchValueNext();
					} else if (Selected_MenuItem.MenuType == MenuTypes.Option) {
					ButtonPressed();
				} else if (Selected_MenuItem.MenuType == MenuTypes.Option_Perc) {
					Selected_MenuItem.ToggleValue();
				}
			} else {
				ButtonPressed();
			}
				
				JumpPressed = true;
			} else if (inputSelect == 0 && JumpPressed == true) {
				JumpPressed = false;
			}
	}

	/// <summary>
	/// Reads the enabled state of item 2 (and item 1 in ResolutionsDisabled). Both return false
	/// outside Options, so only the Options menu skips items, and it needs at least three items.
	/// </summary>
	bool ApplyVideoDisabled() {
		if (SystemMenuType == SystemMenuTypes.Options) {
			SystemMenuItem tempSMI = Menu_Items[2].transform.GetComponent<SystemMenuItem> ();
			if (tempSMI != null) {
				return tempSMI.Disabled;
			}
		}
		return false;
	}

	bool ResolutionsDisabled() {
		if (SystemMenuType == SystemMenuTypes.Options) {
			SystemMenuItem tempSMI = Menu_Items[1].transform.GetComponent<SystemMenuItem> ();
			if (tempSMI != null) {
				return tempSMI.Disabled;
				}
		}
		return false;
	}

}
