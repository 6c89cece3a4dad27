/*
 * Draws the pattern editor and benchmark switches with IMGUI, and keeps static flags that other
 * code reads and writes. Each OnGUI pass shows the BENCHMARK and EDITOR toggles. While the editor
 * is on, it also shows a text area holding editor_pattern, a RUN toggle and five world-space pause
 * buttons placed beside one trap. InsertPatternText splices tokens in at caret_position, which
 * OnGUI keeps in step with Unity's TextEditor. Starting a run is edge-triggered through
 * UnfocusedGUI, and the benchmark checkbox is mirrored into TrapController on every pass.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class GUISetup : MonoBehaviour
{
    /// <summary>
    /// GUITraps reads this skin and base_style from this component, so both GUIs share one look.
    /// </summary>
    public GUISkin customSkin;

    /// <summary>
    /// These statics outlive a scene, so Awake resets them each time the component loads.
    /// </summary>
    public static bool benchmark_enabled;
    public static bool editor_enabled;

    public static bool run_editor;
    public static string editor_pattern = "";
    /// <summary>
    /// One-shot request: when set, the next OnGUI pass focuses the text area and clears the flag.
    /// </summary>
    public static bool focus_input;
    public static int current_type;
    /// <summary>
    /// Caret index into editor_pattern used by InsertPatternText; OnGUI copies it from the
    /// TextEditor only while the text area has focus, so it survives losing focus.
    /// </summary>
    public static int caret_position;
    /// <summary>
    /// Latch for the run toggle: set on the first pass that sees run_editor on, so the run start
    /// block fires once per run and clears when run_editor goes false.
    /// </summary>
    private bool UnfocusedGUI;

    public GUIStyle base_style;
    public KeyCode RunEditorButton;
    public KeyCode EditorButton;
    public KeyCode PauseButton_05;
    public KeyCode PauseButton_025;
    public KeyCode PauseButton_01;

    public GameObject EditorPauseButton_01;
    public GameObject EditorPauseButton_05;
    public GameObject EditorPauseButton_025;
    public GameObject EditorPauseButton_Type;
    public GameObject EditorPauseButton_Play;

    private string level_scheme;

    private static Dictionary<string, int> hb;
    private static Dictionary<string, int> hc;

    void Awake()
    {
        benchmark_enabled = false;
        editor_enabled = false;
        editor_pattern = "";
        run_editor = false;
        focus_input = false;
        caret_position = 0;

        // A room scheme name from LevelManager takes precedence; otherwise the active scene name
        // drives the layout switches in OnGUI.
        level_scheme = LevelManager.CurrentRoomScheme != null ? LevelManager.CurrentRoomScheme : UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// Shows or hides this component and GUITraps together and clears every editor and benchmark
    /// flag; leaving benchmark mode calls Hourglass.DoReload, as does hiding while Hourglass.Ending
    /// is set.
    /// </summary>
    public void Toggle()
    {
        this.enabled = !this.enabled;
        this.GetComponent<GUITraps>().enabled = this.enabled;
        editor_enabled = false;
        run_editor = false;
        benchmark_enabled = false;

        if (TrapController.BenchmarkMode)
        {
            TrapController.DisableBenchmark();
            Hourglass.DoReload();
        }

        if (!this.enabled && Hourglass.Ending)
            Hourglass.DoReload();
    }

    /// <summary>
    /// Hides both GUI components like Toggle does, but leaves benchmark_enabled and
    /// TrapController's benchmark mode unchanged.
    /// </summary>
    public void Close()
    {
        this.enabled = false;
        this.GetComponent<GUITraps>().enabled = false;
        editor_enabled = false;
        run_editor = false;
    }

    /// <summary>
    /// Cursor and selection are set to the same index so no text is selected, and the end is also
    /// recorded as caret_position.
    /// </summary>
    private static void CaretToEnd()
	{
        TextEditor editor = GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl) as TextEditor;
        editor.cursorIndex = editor_pattern.Length;
        editor.selectIndex = editor_pattern.Length;
        caret_position = editor_pattern.Length;
    }

    /// <summary>
    /// Moves only the TextEditor caret; callers update caret_position themselves.
    /// </summary>
    private static void CaretTo(int i)
    {
        TextEditor editor = GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl) as TextEditor;
        editor.cursorIndex = i;
        editor.selectIndex = i;
    }

    /// <summary>
    /// Adds a space on each side whose neighbour isn't a space, except when both that neighbour and
    /// text's first char are pause chars (- , .). Example: pattern "ab", caret 1, text "x" becomes
    /// " x ", giving "a x b" with the caret at 1+2=3. text must be non-empty, since text[0] is
    /// read.
    /// </summary>
    public static void InsertPatternText(string text)
    {
        // Editing the pattern stops a run in progress.
        if (run_editor)
            run_editor = false;

        // Clamp in case editor_pattern was shortened after the caret was recorded.
        if (caret_position > editor_pattern.Length)
            caret_position = editor_pattern.Length;

        // An empty pattern takes the text without padding.
        if (editor_pattern != "")
        {
            if (caret_position > 0)
            {
                char leftchar = editor_pattern[caret_position - 1];
                if (leftchar != ' ')
                    if (!IsPauseChar(text[0]) || !IsPauseChar(leftchar))
                        text = " " + text;
            }

            if (caret_position < editor_pattern.Length)
            {
                char rightchar = editor_pattern[caret_position];
                if (rightchar != ' ')
                    if (!IsPauseChar(text[0]) || !IsPauseChar(rightchar))
                        text += " ";
            }
        }

        editor_pattern = editor_pattern.Insert(caret_position, text);
        // A trailing padding space is skipped, so the caret lands before it and the next insert
        // sees a space on its right.
        int new_caret_position = caret_position + (text[text.Length - 1] == ' ' ? text.Length - 1 : text.Length);
        
        CaretTo(new_caret_position);
        caret_position = new_caret_position;
    }

    private static bool IsPauseChar(char c)
    {
        return (c == '-') || (c == ',') || (c == '.');
    }

    /// <summary>
    /// Runs for every IMGUI event, so drawing, key handling and the run and benchmark side effects
    /// all happen in one pass; depth 0 keeps these controls above GUITraps' labels at depth 1.
    /// </summary>
    private void OnGUI()
    {
        GUI.skin = customSkin;
        GUI.depth = 0;

        // botonera
        int x = (int)(150 * CamerasInit.Multiplier);
        float y = 35, jump = 20;
        // Font size is 16 when CamerasInit.Multiplier exceeds 1, else 12.
        int editor_size = CamerasInit.Multiplier > 1 ? 16 : 12;

        // While the editor is open and a system menu animates, the GUI is toggled through
        // MainSetup and nothing else runs this pass.
        if (editor_enabled && MainSetup.AnySystemMenuAnimating)
        {
            this.GetComponent<MainSetup>().ToggleGUI();
            return;
        }

        // The benchmark toggle appears only while the editor is closed, and opening the editor
        // clears it below.
        if (!editor_enabled)
            benchmark_enabled = GUI.Toggle(new Rect(x, y - jump, 140, 20), benchmark_enabled, "BENCHMARK <color=green>" + this.GetComponent<MainSetup>().BenchmarkButton + "</color>");
            
        editor_enabled = GUI.Toggle(new Rect(x, y, 105, 20), editor_enabled, "EDITOR <color=green>" + EditorButton + "</color>");

        if (editor_enabled)
        {
            benchmark_enabled = false;
            int textField_height = 120;
            // The listed schemes get an 80-pixel text area; all others keep 120.
            switch (level_scheme)
            {
                default:
                    break;
                case "Garden_T_Shape_7x6": case "Castle_Well_5x8": case "Forge_Bridge_5x6": case "Forge_Pillar_8x6": case "Forge_Hangar_Nx8":
                case "Boss_FireChild_9x7": case "Boss_Mascarone_9x8": case "Boss_Siren_11x8": case "Boss_LordGrave_11x8":
                case "Palace_Platform_7x7": case "Palace_Pedestal_7x6": case "Palace_Stair_5x7": case "Palace_Yggdrasil_9x7": case "Curse_4x6":
                    textField_height = 80;
                    break;
            }
            GUI.SetNextControlName("PatternTextArea");
            // Anchored 15 pixels from the left, right and bottom screen edges; 600 is the
            // TextArea's maximum length.
            editor_pattern = GUI.TextArea(new Rect(15, Screen.height - 15 - textField_height, Screen.width - 30, textField_height), editor_pattern, 600);

            TextEditor editor = GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl) as TextEditor;
            if (GUI.GetNameOfFocusedControl() == "PatternTextArea" && caret_position != editor.cursorIndex)
                caret_position = editor.cursorIndex;

            run_editor = GUI.Toggle(new Rect(x, y + jump, 80, 20), run_editor, "RUN! <color=green>" + RunEditorButton + "</color>");
            // While running, the caret is pushed to the end of the pattern.
            if (run_editor && caret_position < editor_pattern.Length)
                CaretToEnd();

            // Focusing the text area again after a run has started turns the run off.
            if (GUI.GetNameOfFocusedControl() == "PatternTextArea" && UnfocusedGUI)
                run_editor = false;
        }
        else
            run_editor = false;
            

        // Mirrors the checkbox into TrapController; turning benchmark off also reloads through
        // Hourglass.
        if (benchmark_enabled && !TrapController.BenchmarkMode)
            TrapController.EnableBenchmark();

        if (!benchmark_enabled && TrapController.BenchmarkMode)
        {
            TrapController.DisableBenchmark();
            Hourglass.DoReload();
        }

        if (focus_input)
        {
            focus_input = false;
            GUI.FocusControl("PatternTextArea");
        }
        
        // RunEditorButton starts a run, Escape drops focus and F1 toggles the GUI, but only while
        // the text area has focus; EditorButton closes the editor regardless of focus.
        if (Event.current.keyCode == RunEditorButton && Event.current.type == EventType.KeyDown && GUI.GetNameOfFocusedControl() == "PatternTextArea")
            run_editor = true;

       if (Event.current.keyCode == KeyCode.Escape && Event.current.type == EventType.KeyDown && GUI.GetNameOfFocusedControl() == "PatternTextArea")
            GUI.FocusControl("");

        if (Event.current.keyCode == KeyCode.F1 && Event.current.type == EventType.KeyDown && GUI.GetNameOfFocusedControl() == "PatternTextArea" && editor_enabled)
            this.GetComponent<MainSetup>().ToggleGUI();

        if (Event.current.keyCode == EditorButton && Event.current.type == EventType.KeyDown && editor_enabled)
            editor_enabled = false;

        // On the first pass with run_editor on, this unpauses traps, sets TrapController.Init,
        // takes focus off the text area and re-enables a disabled item slot.
        if (run_editor && !UnfocusedGUI)
        {
            MainSetup.PauseTraps = false;
            TrapController.Init = true;
            UnfocusedGUI = true;

            GUI.FocusControl("");

            // Requires a GameObject tagged item_slot that carries an EquipSlot.
            EquipSlot BonusAmuletSlot = GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>();
            if (BonusAmuletSlot.Disabled)
                BonusAmuletSlot.Disable(false);
        }
        else if (!run_editor && UnfocusedGUI)
            UnfocusedGUI = false;
            
        if (editor_enabled)
        {
            GUIStyle style = base_style;
            // The font size of base_style follows the screen multiplier on every pass.
            base_style.fontSize = editor_size;
            style.fontSize = editor_size;

            GameObject[] trap_list = GameObject.FindGameObjectsWithTag("trap");

            // note picks which area-01 trap the pause buttons attach to, and setter shifts them by
            // 0.12 world units per step. For example, Boss_Siren_11x8 keeps note 01 with setter
            // -2, which lowers every button by 0.24.
            string note = "01";
            int setter = 0;
            switch (level_scheme)
            {
                default: break;
                case "Boss_Mascarone_9x8": note = "06"; setter = -3; break;
                case "Castle_T_Shape_7x6": note = "04"; setter = -2; break;
                case "Garden_T_Shape_7x6": note = "03";break;
                case "Boss_Archer_9x5": note = "03"; setter = -2; break;
                case "Forge_Pillar_8x6": note = "02"; setter = -1; break;
                case "Forge_Hangar_Nx8": note = "01"; setter = -3; break;
                case "Forge_Bridge_5x6": case "Palace_Yggdrasil_9x7": setter = -1;  break;
                case "Palace_Stair_5x7": case "Boss_Siren_11x8": setter = -2; break;
                case "Boss_LordGrave_11x8": setter = -6; break;
                case "Garden_Chasm_11xN": note = "26"; setter = -1; break;
                case "Curse_6x4": note = "03"; break;
            }

            foreach (GameObject trap in trap_list)
            {
                // Every trap-tagged name needs at least three '_'-separated parts, since parts 1
                // and 2 are read; a name whose parts 1 and 2 are 01 and 03 matches note 03.
                if (trap.name.Split('_')[1] == "01" && trap.name.Split('_')[2] == note)
                {
                    // Buttons sit 0.25 left of the trap, stacked at +0, +0.15, +0.3 and +0.5 for
                    // 01, 025, 05 and Type, with Play 0.5 left at +0.15. Each button keeps its own
                    // z.
                    EditorPauseButton_01.transform.position = new Vector3(trap.transform.position.x - 0.25f, trap.transform.position.y + 0.12f * setter, EditorPauseButton_01.transform.position.z);
                    EditorPauseButton_025.transform.position = new Vector3(trap.transform.position.x - 0.25f, trap.transform.position.y + 0.15f + 0.12f * setter, EditorPauseButton_025.transform.position.z);
                    EditorPauseButton_05.transform.position = new Vector3(trap.transform.position.x - 0.25f, trap.transform.position.y + 0.3f + 0.12f * setter, EditorPauseButton_05.transform.position.z);
                    EditorPauseButton_Type.transform.position = new Vector3(trap.transform.position.x - 0.25f - 0.025f, trap.transform.position.y + 0.5f + 0.12f * setter, EditorPauseButton_Type.transform.position.z);
                    EditorPauseButton_Play.transform.position = new Vector3(trap.transform.position.x - 0.5f, trap.transform.position.y + 0.15f + 0.12f * setter, EditorPauseButton_Play.transform.position.z);

                    EditorPauseButton_01.SetActive(true);
                    EditorPauseButton_05.SetActive(true);
                    EditorPauseButton_025.SetActive(true);
                    EditorPauseButton_Type.SetActive(true);
                    EditorPauseButton_Play.SetActive(true);
                }
            }
        }
    }

    private string pad(int n)
    {
        return (n < 10 ? ("0" + n) : n.ToString());
    }
}
