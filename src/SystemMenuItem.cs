/*
 * Represents one selectable entry in a system or title menu. Start loads the entry's value from
 * PlayerPrefs and, in Options, decides which entries start disabled. The owning
 * SystemMenuController sits two levels up through transform.parent.parent and receives hover and
 * click events. Value items cycle through ValueSprites and call SetValues, which enables or dims
 * the apply entry by comparing pending fullscreen and window-size values with the saved ones.
 * ApplyChanges stores those values, and percentage items forward to an Option_Progressbar on
 * Value_Item.
 */
using UnityEngine;

public class SystemMenuItem : MonoBehaviour {

	public bool Disabled;
	public MenuTypes MenuType;
	public int SelectionValue;
	public int Value;
	public GameObject Value_Item;
	public Sprite[] ValueSprites;

	/// <summary>
	/// Public so that RefreshMenuItems can re-run it on every open.
	/// </summary>
	public void Start () {
		if (MenuType != MenuTypes.Title) {
			if (SelectMenuController().SystemMenuType == SystemMenuTypes.Options) {
				// && binds before ||, so item 2 always starts disabled, and item 1 starts disabled
				// when saved fullscreen is 1.
				if (SelectionValue == 1 && PlayerPrefs.GetInt ("Option_Fullscreen") == 1 || SelectionValue == 2) {
					Disable ();
				} else {
					Enable ();
				}
			}
		}
		
		switch (SelectionValue) {
			case 0:
				if (PlayerPrefs.HasKey ("Option_Fullscreen")) Value = PlayerPrefs.GetInt ("Option_Fullscreen");
				else Value = 0;
				break;
			case 1:
				if (PlayerPrefs.HasKey ("Option_WindowSize")) Value = PlayerPrefs.GetInt ("Option_WindowSize");
				else Value = 0;
				break;
		}

		if (MenuType == MenuTypes.Option_Values) {
			RefreshValueSprite ();
		}

		}

	/// <summary>
	/// Sets alpha to 0.3 on this entry and on its value renderer while keeping RGB; the Disabled
	/// flag is what navigation and hover check.
	/// </summary>
	public void Disable () {
		Disabled = true;
		GetComponent<Renderer>().material.color = new Color (GetComponent<Renderer> ().material.color.r, GetComponent<Renderer> ().material.color.g, GetComponent<Renderer> ().material.color.b, .3f);
		if (Value_Item != null)
			Value_Item.GetComponent<Renderer>().material.color = new Color(Value_Item.GetComponent<Renderer>().material.color.r, Value_Item.GetComponent<Renderer>().material.color.g, Value_Item.GetComponent<Renderer>().material.color.b, .3f);
	}
	public void Enable () {
		Disabled = false;
		GetComponent<Renderer>().material.color = new Color (GetComponent<Renderer> ().material.color.r, GetComponent<Renderer> ().material.color.g, GetComponent<Renderer> ().material.color.b, 1f);
		if (Value_Item != null)
			Value_Item.GetComponent<Renderer>().material.color = new Color(Value_Item.GetComponent<Renderer>().material.color.r, Value_Item.GetComponent<Renderer>().material.color.g, Value_Item.GetComponent<Renderer>().material.color.b, 1f);
	}

	public void ToggleValue() {
		if (MenuType == MenuTypes.Option_Perc) {
				Value_Item.GetComponent<Option_Progressbar>().ToggleVolume();
		}
	}

	public void SwitchValueNext() {
		if (MenuType == MenuTypes.Option_Values) {
			if (!Disabled) {
				// Wraps forward; with 3 sprites, Value 2 becomes 0. The sound comes from the
				// grandparent controller.
				if (Value == ValueSprites.Length - 1) { Value = 0; } else { Value++; }
				LevelManager.PlaySoundAt(transform.parent.transform.parent.gameObject.GetComponent<SystemMenuController>().menu_sel_sound, transform.position, 1.1f);
				RefreshValueSprite();
				SetValues();
			}
		} else if (MenuType == MenuTypes.Option_Perc) {
			Value_Item.GetComponent<Option_Progressbar> ().VolumeUp ();
			}
	}
	public void PlayTestSound() {
		if (MenuType == MenuTypes.Option_Perc) {
			Value_Item.GetComponent<Option_Progressbar>().OnMouseUp();
		}
	}
	public void SwitchValuePrev() {
		if (MenuType == MenuTypes.Option_Values && !Disabled) {
		// Wraps backward: 0 becomes ValueSprites.Length - 1.
		if (Value == 0) { 	Value = ValueSprites.Length - 1; } else { 	Value--; }
		LevelManager.PlaySoundAt(transform.parent.transform.parent.gameObject.GetComponent<SystemMenuController>().menu_sel_sound, transform.position, 1.1f);
	RefreshValueSprite ();
		SetValues();
	} else if (MenuType == MenuTypes.Option_Perc) {
			Value_Item.GetComponent<Option_Progressbar>().VolumeDown();
		}
	}
	public void RefreshValueSprite () {
		// Value must stay a valid index into ValueSprites.
		Value_Item.GetComponent<SpriteRenderer>().sprite = ValueSprites[Value];
	}

	public void ApplyChanges () {
		// Only fullscreen values 0 to 1 and window sizes 0 to 4 are stored; any other value writes
		// nothing.
		switch (SelectionValue) { 
			case 0:
			switch (Value) {
			case 0:
			case 1: 
				PlayerPrefs.SetInt ("Option_Fullscreen", Value);
				break;
			}
				break;
		case 1:
			switch (Value) { 
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
					PlayerPrefs.SetInt ("Option_WindowSize", Value);
					break;
			}
				break;
				}
				}
		

	/// <summary>
	/// Both lookups assume this item is a grandchild of the controller object.
	/// </summary>
	SystemMenuController SelectMenuController() {
		return transform.transform.parent.transform.parent.gameObject.GetComponent<SystemMenuController>();
	}
	SystemMenuItem SelectMenuItem(int index) {
		return transform.transform.parent.transform.parent.gameObject.GetComponent<SystemMenuController>().Menu_Items[index].GetComponent<SystemMenuItem>();
	}

	public void SetValues() {
		if (SelectMenuController().SystemMenuType == SystemMenuTypes.Options) {
			SystemMenuItem optionFullScreen = SelectMenuItem (0);
			SystemMenuItem optionWindowSize = SelectMenuItem (1);
			SystemMenuItem optionApplyChanges = SelectMenuItem (2);
			switch (SelectionValue) { 
				case 0:
				// Apply is enabled when either pending value differs from its saved one. With
				// window size saved as 2, picking 3 enables Apply and going back to 2 dims it.
				// Choosing fullscreen 1 also dims the window-size entry.
				if (PlayerPrefs.GetInt ("Option_Fullscreen") != Value || PlayerPrefs.GetInt ("Option_WindowSize") != optionWindowSize.Value) {
					optionApplyChanges.Enable ();
				} else {
					optionApplyChanges.Disable ();
				}
					switch (Value) {
					case 0:
							optionWindowSize.Enable ();
							break;
					case 1:
							optionWindowSize.Disable ();
							break;						
					}
					break;
				 case 1:
					if (PlayerPrefs.GetInt ("Option_WindowSize") != Value || PlayerPrefs.GetInt ("Option_Fullscreen") != optionFullScreen.Value) {
						optionApplyChanges.Enable();
					} else {
						optionApplyChanges.Disable();
					}
					break;
			}		}
		}
		

	void OnMouseOver() {
		// Hover selects only after the post-close 0.5 s lock, with the custom cursor on and the
		// item enabled. Title items report to the root TitleMenuController.
		if (!MainSetup.PauseMenuMouseOver && CursorController.CustomCursorEnabled && !Disabled) {
			switch (MenuType) {
					case MenuTypes.Title:			transform.root		  			.GetComponent<TitleMenuController>()		.SetSelection (SelectionValue); break;
				case MenuTypes.System:						case MenuTypes.Option: case MenuTypes.Option_Values: case MenuTypes.Option_Perc:
				transform.transform.parent.transform.parent.GetComponent<SystemMenuController>().SetSelection (SelectionValue); break;
			}
		}
	}

	void OnMouseDown() {
			switch (MenuType) {
				case MenuTypes.Title: transform.root												 .GetComponent<TitleMenuController>()	.ButtonPressed(); break;
			case MenuTypes.System: 							case MenuTypes.Option: case MenuTypes.Option_Perc:
				transform.transform.parent.transform.parent.GetComponent<SystemMenuController>().ButtonPressed(); break;
			// A click on a value item first advances its value, then forwards to the controller.
			case MenuTypes.Option_Values: if (!Disabled) {
					SwitchValueNext();
					transform.transform.parent.transform.parent.GetComponent<SystemMenuController>().ButtonPressed();
				}
				break;
		}
	}



}
