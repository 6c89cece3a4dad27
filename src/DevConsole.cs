/*
 * Runs an in-game developer console drawn with immediate-mode GUI. Update toggles it with
 * ConsoleButton, and OnGUI reads keys, draws the input and output fields, and runs a command on
 * Return. Commands toggle saved modes, change the pixel scale, add or remove the curse, and reset,
 * lock or unlock achievements, several of them only in dev mode. Entered commands go into
 * LevelManager.ConsoleHistory, which the Up arrow walks back through.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class DevConsole : MonoBehaviour {

	public KeyCode ConsoleButton;
	public GUIStyle InputStyle;
	public GUIStyle ConsoleStyle;
	private string[] arguments = Environment.GetCommandLineArgs ();
	public static bool console_enabled = false;
	public static bool force_focus = false;
	public static string console_text = string.Empty;
	public static string console_input = string.Empty;
	private static bool MoveCaretToEnd;
	public int history_index;

	/// <summary>
	/// Static state outlives the object, so each new console starts closed and empty, with history
	/// browsing set to the newest entry.
	/// </summary>
	void Awake () {
		console_enabled = false;
		console_text = string.Empty;
		console_input = string.Empty;
		force_focus = false;
		history_index = LevelManager.ConsoleHistory.Count-1;
	}

	private static void CaretToEnd(){
		MoveCaretToEnd = false;
		// Works on the editor state of whichever control holds keyboard focus. Setting the cursor
		// and the selection to the same end index leaves no text selected.
		TextEditor te = (TextEditor)GUIUtility.GetStateObject (typeof(TextEditor), GUIUtility.keyboardControl);
		te.cursorIndex = console_input.Length;
		te.selectIndex = console_input.Length;
	}

	void OnGUI () {
		if(console_enabled){
			// CONSOLE INPUT COLOR
			GUI.skin.settings.selectionColor = (Color)new Color32(149,10,221,255);

			Rect outputLabel = new Rect (15, 15, (Screen.width - 30), 28);
			Rect inputLabel = new Rect (15, 43, (Screen.width - 30), 35);
			// OnGUI runs once per GUI event, so each block below acts only on the event type it
			// checks.
			Event e = Event.current;

			if(LevelManager.ConsoleHistory.Count > 0){
				// The caret is hidden while Up is held and shown again when the history entry is
				// loaded on release.
				if(e.type == EventType.KeyDown && e.keyCode == KeyCode.UpArrow) {
					GUI.skin.settings.cursorColor = new Color(GUI.skin.settings.cursorColor.r,GUI.skin.settings.cursorColor.g,GUI.skin.settings.cursorColor.b,0);
				}
			}

			if(LevelManager.ConsoleHistory.Count > 0){			
				if(e.type == EventType.KeyUp && e.keyCode == KeyCode.UpArrow) {
					// Loads the entry, then steps back one, wrapping from the oldest to the
					// newest. With history [a,b,c] and index 2, presses give c, b, a, then c
					// again.
					console_input = LevelManager.ConsoleHistory [history_index].ToString();
					if(history_index > 0){
						history_index--;
					}else{
						history_index = LevelManager.ConsoleHistory.Count-1;
					}

					MoveCaretToEnd = true;
					GUI.skin.settings.cursorColor = new Color(GUI.skin.settings.cursorColor.r,GUI.skin.settings.cursorColor.g,GUI.skin.settings.cursorColor.b,255);
				}
			}

			if(e.type == EventType.KeyUp && e.keyCode == KeyCode.Escape){
				console_input = string.Empty;
			}

			if (e.type == EventType.KeyUp && e.keyCode == KeyCode.Return) {
				if(console_input.Length > 0){
					if(console_input == "mira"){
						// A missing key reads as 0, so the first toggle turns the mode on. The
						// saved value and the LevelManager flag are set together.
						if(PlayerPrefs.GetInt("DevMode") == 0){
							PlayerPrefs.SetInt("DevMode", 1);
							LevelManager.DevMode = true;
							console_text = "DEV_MODE: <color=green>ON</color>";
						}else{
							PlayerPrefs.SetInt("DevMode", 0);
							LevelManager.DevMode = false;
							console_text = "DEV_MODE: <color=red>OFF</color>";
						}
					}else if(console_input == "godisgod"){
						if(PlayerPrefs.GetInt("GodMode") == 0){
							PlayerPrefs.SetInt("GodMode", 1);
							LevelManager.GodMode = true;
							console_text = "GOD_MODE: <color=green>ON</color>";
						}else{
							PlayerPrefs.SetInt("GodMode", 0);
							LevelManager.GodMode = false;
							console_text = "GOD_MODE: <color=red>OFF</color>";
						}
					}else if(console_input == "upp"){ // UNITS-PER-PIXEL RESOLUTION
						// Shows the reciprocal, rounded, so 0.01 units per pixel prints 100.
						console_text = "UNITS_PER_PIXEL: <color=cyan>"+Mathf.Round((1f/CamerasInit.UnitsPerPixel))+"</color>";
					}else if(Regex.IsMatch(console_input, @"^upp (\d+)$")){
						float number_input = float.Parse( console_input.Split(' ')[1] );

						CamerasInit.UpdateCurrentUnitsPerPixel(number_input);
						console_text = "UNITS_PER_PIXEL: <color=cyan>"+int.Parse( number_input.ToString() )+"</color>";
						UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
					}else if(console_input == "uncurse"){ // UNCURSE
						if(!LevelManager.DevMode){
							console_text = "PERMISSION DENIED";
						}else if(PlayerPrefs.HasKey("TheCurse")){
							// Flags the loot menu to remove the curse, removes it from any tagged
							// curse object, and calls the player's room checks.
							LootMenu.Remove_TheCurse = true;

							GameObject curse_comp = GameObject.FindWithTag("curse");
							if(curse_comp != null){
								curse_comp.GetComponent<CurseController>().RemoveCurse();
							}

							// FindWithTag returns null when no Player exists.
							GameObject plyr_obj = GameObject.FindWithTag("Player");
							ChibiBraveLordController plyr = plyr_obj != null ? plyr_obj.GetComponent<ChibiBraveLordController>() : null;
							if(plyr != null){
								plyr.CheckCurseRoom(true);
								plyr.InspectRoom(true,true,false);
							}
						}
					}else if(console_input == "curse"){ // CURSE
						if(!LevelManager.DevMode){
							console_text = "PERMISSION DENIED";
						}else if(!PlayerPrefs.HasKey("TheCurse")){
							// Only sets the loot menu flag, so the output line keeps its previous
							// text.
							LootMenu.Bring_TheCurse = true;
						}
					}else if(console_input == "resetstats"){ // RESET STEAMSTATS
						if(!LevelManager.DevMode){
							console_text = "PERMISSION DENIED";
						}else{
							SteamAchievements.ResetStats();
							
							console_text = "ACHIEVEMENTS CLEARED";
						}
					}else if(Regex.IsMatch(console_input, @"aunlock (\d+)")){ // ACHIEVEMENT UNLOCKED
						// The achievement id is the second space-separated token.
						int id = int.Parse( console_input.Split(' ')[1] );
						SteamAchievements.UnlockSteamAchievement(id);
						
						console_text = "unlocked: <color=cyan>"+SteamAchievements.SteamAchievement_GetStringID(id)+"</color>";
					}else if(Regex.IsMatch(console_input, @"alock (\d+)")){ // ACHIEVEMENT LOCKED
						int id = int.Parse( console_input.Split(' ')[1] );
						SteamAchievements.LockSteamAchievement(id);
						
						console_text = "locked: <color=cyan>"+SteamAchievements.SteamAchievement_GetStringID(id)+"</color>";
					}else{
						console_text = "UNKNOWN COMMAND";
					}

					// Log Entered Commands
					bool log_this_command = true;
					// Every non-empty input is logged, unknown ones too, unless the same text is
					// already in the history. A new entry moves the browsing index to it.
					foreach(string entry in LevelManager.ConsoleHistory){
						if(entry == console_input){
							log_this_command = false;
							break;
						}
					}
					if(log_this_command){
						LevelManager.ConsoleHistory.Add(console_input);
						history_index = LevelManager.ConsoleHistory.Count-1;
					}
				}else{
					// Return on an empty field clears the output line.
					console_text = string.Empty;
				}
				console_input = string.Empty;
			}

			// The key while open clears the console and skips drawing the field this frame; Update
			// closes it when the key is released.
			if(e.type == EventType.KeyDown && e.keyCode == ConsoleButton){
				console_input = string.Empty;
				console_text = string.Empty;
				return;
			}else{
				GUI.SetNextControlName("ConsoleTextArea");
				// Input is capped at 200 characters, and newlines are stripped.
				console_input = GUI.TextField (inputLabel, console_input, 200, InputStyle).Replace("\n", string.Empty);
				GUI.Label (outputLabel, console_text, ConsoleStyle);

				// Focus can only be moved after the named field is drawn, and the request is used
				// up once.
				if(force_focus){
					GUI.FocusControl("ConsoleTextArea");
					force_focus = false;
				}

				// The caret is moved after the field has drawn the new history text.
				if(MoveCaretToEnd){
					CaretToEnd();
				}
			}
		}
	}

	void Update () {
		if(Input.GetKeyUp(ConsoleButton)){
			// The console opens only in the editor or when the first command-line argument is
			// -dev. Each toggle resets the output to the header and requests focus.
			if(Application.isEditor || (arguments.Length > 1 && arguments [1] == "-dev")) {
				console_text = "<color=cyan>DEVELOPER CONSOLE</color>";
				force_focus = true;
				console_enabled = !console_enabled;
			}
		}
	}
}
