/*
 * Runs the room's trap patterns. Update turns the static Init or EndlessStart requests into an
 * InvokeRepeating poll of InitShootSequence. That method waits until the scene is nearly clear of
 * bullets, picks a pattern string (repeat, editor, random or sequential order) and hands it to the
 * CoExecTrapPattern coroutine. The coroutine walks the space-separated tokens, which name the
 * pattern, start dialogues, pause, trigger room actions or fire traps through LoadTrapNumber; it
 * writes pattern_index, loop_start and the static executing and IsOn flags back so
 * InitShootSequence can resume, replay or stop. Most state sits in static fields that other
 * classes set and read, so Awake resets them, and Start must load patterns before the first Init
 * is handled. Static helpers also shoot end-of-room rewards and toggle benchmark mode, which shows
 * a running timer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class TrapController : MonoBehaviour {

    /// <summary>
    /// One-shot request read by Update: it resets the pattern position and the benchmark display,
    /// starts the InitShootSequence poll, then clears itself.
    /// </summary>
    public static bool Init;
    /// <summary>
    /// Request to begin the sequence that waits until MainSetup.PauseTraps is false, then becomes
    /// Init and re-enables the item slot if it was disabled.
    /// </summary>
    public static bool EndlessStart;
    /// <summary>
    /// True while CoExecTrapPattern is working through a pattern; InitShootSequence returns at once
    /// while it is set, so no new pattern is chosen mid-run.
    /// </summary>
    public static bool executing;
    /// <summary>
    /// Whether the pattern sequence is running; it is cleared when the sequence stops and checked
    /// between tokens and delay steps to cut a pattern short. CoShootLevelReward only shoots
    /// rewards while it is false.
    /// </summary>
    public static bool IsOn;
    /// <summary>
    /// Shows the benchmark timer, keeps random room order from being used, skips dialogue tokens
    /// and also stops the timer when the pattern list ends.
    /// </summary>
    public static bool BenchmarkMode;
    /// <summary>
    /// Makes InitShootSequence replay one captured pattern (repeat_pattern) instead of advancing
    /// through the list.
    /// </summary>
    public static bool RepeatMode;
    public static bool ShootKey;
    /// <summary>
    /// If set when a pattern coroutine starts, that pattern is skipped; if set while one runs, IsOn
    /// is cleared and the flag reset when the pattern finishes.
    /// </summary>
    public static bool TurnOffOnExecuted;
    /// <summary>
    /// Area number used as the first part of trap object names in LoadTrapNumber and to pick reward
    /// slots; while it is 0 InitShootSequence starts no pattern.
    /// </summary>
    public static int currentArea;
    /// <summary>
    /// While true, Update adds frame time to the benchmark timer; DoInvoke sets it only in
    /// benchmark mode when traps are not paused.
    /// </summary>
    public static bool start_timer;
    /// <summary>
    /// Real seconds, waits included, that the last finished token loop of CoExecTrapPattern took.
    /// </summary>
    public static float ExecutionTime;
    /// <summary>
    /// Display name taken from the latest [Name] token, with '+' turned into spaces.
    /// </summary>
    public string Pattern_Name;
    public GameObject BenchmarkTimer;
    public GameObject PatternName;
    public GameObject PatternName_Shadow;
    /// <summary>
    /// Kind of the last handled token: "trap", "pause", "dialogue" or "lord_grave_spell". It
    /// outlives a single pattern run, so a pattern resumed after a dialogue shows its name with a
    /// delay.
    /// </summary>
    public string PreviousCommand;
    /// <summary>
    /// Last pattern string handed to ExecTrapPattern; repeat mode copies it into repeat_pattern.
    /// </summary>
    public static string latest_pattern = string.Empty;
    /// <summary>
    /// Pattern replayed in repeat mode; empty means none captured yet, and Update empties it again
    /// when repeat mode is turned off.
    /// </summary>
    public static string repeat_pattern = string.Empty;
    /// <summary>
    /// Set in sequential order when pattern_index has reached the end of patterns.
    /// </summary>
    public static bool PatternsEnded;
    public static GameObject AssignedPlayerInstance;
    public EquipSlot ItemSlot;
    /// <summary>
    /// Highest dialogue number shown so far in room "1_1"; it decides which dialogue plays and lets
    /// the tutorial jump past patterns already seen.
    /// </summary>
    public static int last_tutorial_diag;
    LordGraveController LordGrave;
    public string current_pattern = string.Empty;
    /// <summary>
    /// Benchmark time in seconds, reset to 0 on each Init.
    /// </summary>
    private float timer;
    /// <summary>
    /// Index of the next pattern in sequential order; CoExecTrapPattern steps it back by one when a
    /// pattern is cut short so the same pattern is picked again.
    /// </summary>
    private int pattern_index;
    /// <summary>
    /// Token index at which the next run of a pattern resumes after a dialogue or a pause; the
    /// first non-dialogue token handled sets it back to 0.
    /// </summary>
    private int loop_start;
    /// <summary>
    /// Raised for each pattern launched; a running coroutine compares it with its own copy and
    /// stops before firing a trap once a newer pattern has started.
    /// </summary>
    private int CurrentExeID;
    /// <summary>
    /// True when patterns holds no non-empty string, including when it holds none at all; Intro
    /// rooms then leave after a short delay.
    /// </summary>
    private bool EmptyPatterns;
    /// <summary>
    /// Pattern strings for the current room, loaded in Start from LevelManager.CurrentPatterns.
    /// </summary>
    string[] patterns;
    /// <summary>
    /// Appended to the name label in repeat mode; the shadow label gets the same text without the
    /// rich-text colour tag.
    /// </summary>
    string repeat_mode_name_suffix = "\n<color=#00d900>repeat mode</color>";
    string repeat_mode_name_shadow_suffix = "\nrepeat mode";

    /// <summary>
    /// Static fields keep their values from earlier instances of this component, so every flag is
    /// reset here, along with the name labels, before anything reads them.
    /// </summary>
    void Awake() {
        Init = false;
        EndlessStart = false;
        executing = false;
        IsOn = false;
        BenchmarkMode = false;
        RepeatMode = false;
        ShootKey = false;
        TurnOffOnExecuted = false;
        currentArea = 0;
        PatternsEnded = false;
        last_tutorial_diag = 0;
        repeat_pattern = string.Empty;
        latest_pattern = string.Empty;
        PatternName.GetComponent<GUIText>().text = string.Empty;
        PatternName_Shadow.GetComponent<GUIText>().text = string.Empty;
    }

    /// <summary>
    /// Starts or restarts the poll: CancelInvoke drops every pending Invoke on this component, then
    /// InitShootSequence runs after 0.01 s and every 1.99 s after that. InitShootSequence calls
    /// this again when it cannot start a pattern, so a blocked check is retried about 0.01 s later
    /// rather than after the full 1.99 s.
    /// </summary>
    void DoInvoke() {
        // Starts the benchmark clock on the first poll after benchmark mode is enabled, unless
        // traps are paused.
        if (BenchmarkMode && !MainSetup.PauseTraps) {
            start_timer = true;
        }
        CancelInvoke();
        InvokeRepeating("InitShootSequence", 0.01f, 1.99f);
    }

    void Update() {
        // The timer label is shown only in benchmark mode.
        BenchmarkTimer.SetActive(BenchmarkMode);
        // Leaving repeat mode drops the captured pattern and rewrites the labels without the
        // repeat suffix.
        if (!RepeatMode && repeat_pattern != string.Empty) {
            repeat_pattern = string.Empty;
            PatternName.GetComponent<GUIText>().text = Pattern_Name;
            PatternName_Shadow.GetComponent<GUIText>().text = Pattern_Name;
        }
        // Turning benchmark mode off stops the clock and resets its display.
        if (!BenchmarkMode && start_timer) {
            BenchmarkTimer.GetComponent<GUIText>().text = "00:00:00";
            start_timer = false;
        }
        if (EndlessStart && !MainSetup.PauseTraps) {
            EndlessStart = false;
            Init = true;
            if (ItemSlot.Disabled) {
                ItemSlot.Disable(false);
            }
        }
        // start executing them trap pattern(s)
        if (Init) {
            // Init is consumed here so the reset happens once; the sequence restarts from the
            // first token of the first pattern.
            Init = false;
            executing = false;
            IsOn = true;
            TurnOffOnExecuted = false;
            loop_start = 0;
            pattern_index = 0;
            timer = 0;
            BenchmarkTimer.GetComponent<GUIText>().text = "00:00:00";
            DoInvoke();
        }
        // benchmark timer
        if (start_timer) {
            timer += Time.deltaTime;
            int time_s = (int)timer;
            int t_minutes = time_s / 60;
            int t_seconds = time_s % 60;
            // Fraction of the current second in milliseconds; divided by 10 it gives the
            // hundredths, padded by ToString("D2") before it reaches string.Format.
            int milliseconds = ((int)((timer * 1000) % 1000));
            // Shows minutes, seconds and hundredths, so 75.4321 s becomes "01:15:43".
            BenchmarkTimer.GetComponent<GUIText>().text = string.Format("{0:00}:{1:00}:{2:D2}", t_minutes, t_seconds, (milliseconds / 10).ToString("D2"));
        }
    }

    /// <summary>
    /// Poll target that picks the next pattern. It does nothing while a blocking dialogue is open
    /// or a pattern is running, and starts nothing until the area is set, traps are unpaused and
    /// the previous wave has cleared; in that case it re-arms the poll through DoInvoke.
    /// </summary>
    void InitShootSequence() {
        if ((DialogueController.Init && !DialogueController.NoPause) || executing) {
            return;
        }
        // In LordGrave scenes piranha-tagged objects count as bullets too.
        GameObject[] BulletsOnScene = GameObject.FindGameObjectsWithTag("bullet");
        if (LevelManager.SceneNameContains("LordGrave")) {
            BulletsOnScene = BulletsOnScene.Concat(GameObject.FindGameObjectsWithTag("piranha")).ToArray();
        }
        // Objects named with FruitHeavy or Fireball are allowed on top of one bullet, while any
        // Spooky object blocks the next pattern.
        int ExcludeBullets = 0;
        int ExcludeAdds = 0;
        foreach (GameObject t in BulletsOnScene) {
            if (t.name.Contains("FruitHeavy")) {
                ExcludeBullets++;
            }
            if (t.name.Contains("Fireball")) {
                ExcludeBullets++;
            }
            if (t.name.Contains("Spooky")) {
                ExcludeAdds++;
            }
        }
        // For example, three bullets of which two are Fireballs gives 3 <= 1 + 2, so a pattern may
        // start.
        if (!executing && currentArea != 0 && !MainSetup.PauseTraps && BulletsOnScene.Length <= (1 + ExcludeBullets) && ExcludeAdds == 0) {
            current_pattern = string.Empty;
            // Repeat mode captures the last pattern once and replays it, clearing the explosion
            // and spike-retract flags each time.
            if (RepeatMode) {
                if (repeat_pattern == string.Empty) {
                    repeat_pattern = latest_pattern;
                }
                current_pattern = repeat_pattern;
                MainSetup.Explosion = false;
                MainSetup.RetractSpikes = false;
            } else if (GUISetup.run_editor) {
                current_pattern = GUISetup.editor_pattern;
            } else if (!GUISetup.editor_enabled && IsOn) {
                // Random order picks any pattern, seeded with the whole seconds of Time.time;
                // while loop_start is not 0 no pattern is chosen on this call.
                if (LevelManager.CurrentRoomRandomExec && !BenchmarkMode) {
                    if (loop_start == 0) {
                        Random.InitState((int)Time.time);
                        current_pattern = patterns[Random.Range(0, patterns.Length)];
                    }
                } else {
                    // Sequential order: reaching the end wraps pattern_index to 0. Rooms other
                    // than Boss or Passage stop the sequence here (benchmark mode also stops its
                    // clock), while Boss and Passage rooms go on from the first pattern.
                    PatternsEnded = (pattern_index == patterns.Length);
                    if (PatternsEnded) {
                        pattern_index = 0;
                        if (LevelManager.CurrentRoomType != RoomTypes.Boss && LevelManager.CurrentRoomType != RoomTypes.Passage) {
                            if (!GUISetup.editor_enabled && !BenchmarkMode) {
                                PatterNameFadeOut();
                                IsOn = false;
                                CancelInvoke();
                                return;
                            } else if (BenchmarkMode) {
                                PatterNameFadeOut();
                                start_timer = false;
                                IsOn = false;
                                CancelInvoke();
                                return;
                            }
                        }
                    }
                    // Intro rooms with no filled pattern ask MainSetup to leave the room after
                    // 0.32 s instead of running anything.
                    if (LevelManager.CurrentRoomType == RoomTypes.Intro) {
                        if (EmptyPatterns || PatternsEnded) {
                            IsOn = false;
                            CancelInvoke();
                            MainSetup.DoExitRoomDelayed = 0.32f;
                            return;
                        }
                    }
                    if (pattern_index < 0) {
                        pattern_index = 0;
                    }
                    // With an empty list, pattern_index 0 equals the length, so PatternsEnded is
                    // set above and current_pattern stays empty here.
                    if (patterns.Length > 0) {
                        current_pattern = patterns[pattern_index];

                        // Tutorial room: if this pattern opens with a dialogue token dN and a
                        // later dialogue has been reached, jump to pattern last_tutorial_diag - 1.
                        // For example with last_tutorial_diag 3 and a pattern opening with d1,
                        // pattern_index becomes 2 and patterns[2] runs instead.
                        if (LevelManager.CurrentRoomID == "1_1") {
                            string[] split = current_pattern.Split(new char[] { ' ' });
                            string trap_str = split[0];
                            // A leading [Name] token is passed over so the second token is
                            // checked.
                            if (Regex.IsMatch(trap_str, @"\[(.+)\]")) {
                                trap_str = split[1];
                            }
                            if (trap_str.StartsWith("d")) {
                                int current_diag_index = int.Parse(trap_str.Substring(1, trap_str.Length - 1));
                                if (last_tutorial_diag > current_diag_index) {
                                    pattern_index = last_tutorial_diag - 1;
                                    current_pattern = patterns[pattern_index];
                                }
                            }
                        }


                        // Advance past the pattern being launched; CoExecTrapPattern steps back
                        // when the same pattern is needed again.
                        pattern_index++;
                    }
                }
            }
            if (current_pattern != string.Empty) {
                // The new id makes any older coroutine still waiting stop before it fires another
                // trap.
                CurrentExeID++;
                latest_pattern = current_pattern;
                ExecTrapPattern(current_pattern);
            }
        } else {
            DoInvoke();
        }
    }

    /// <summary>
    /// True as soon as one pattern string is non-empty; an empty array gives false.
    /// </summary>
    bool PatternsFilled(string[] patterns) {
        foreach (string pattern in patterns) {
            if (pattern.Length > 0) {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Fades the pattern name labels out after delay seconds and then clears them.
    /// </summary>
    void PatterNameFadeOut(float delay = 0.3f) {
        StartCoroutine(CoPatterNameFadeOut(delay));
    }

    /// <summary>
    /// Nothing happens if the label is already empty; the text is checked again after the wait
    /// because it may have been cleared meanwhile.
    /// </summary>
    IEnumerator CoPatterNameFadeOut(float delay) {
        if (PatternName.GetComponent<GUIText>().text == string.Empty) {
            yield break;
        }
        yield return new WaitForSeconds(delay);
        // The fade step is frame time times 4, fixed when the fade starts: at 0.0167 s per frame
        // alpha drops by about 0.067 per step, roughly 15 steps. Each 0.001 s wait resumes on a
        // later frame, so the fade lasts about that many frames.
        float fade_speed = Time.deltaTime / 0.025f * 0.1f;
        if (PatternName.GetComponent<GUIText>().text != string.Empty) {
            PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, 1);
            PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, 1);
            for (float i = 1; i >= 0; i -= fade_speed) {
                PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, i);
                PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, i);
                yield return new WaitForSeconds(0.001f);
            }
            // Alpha is set to exactly 0 because the loop's last value can stay just above it.
            PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, 0);
            PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, 0);
            PatternName.GetComponent<GUIText>().text = string.Empty;
            PatternName_Shadow.GetComponent<GUIText>().text = string.Empty;
        }
    }

    /// <summary>
    /// Shows the new Pattern_Name unless the UI is hidden; delayed adds a 0.3 s wait, which
    /// CoExecTrapPattern asks for when the previous command was a dialogue.
    /// </summary>
    void PatterNameChange(bool delayed) {
        if (!CamerasInit.HideUI) {
            StartCoroutine(CoPatterNameChange(delayed));
        }
    }

    IEnumerator CoPatterNameChange(bool delayed) {
        // Skips the change when the label already shows this name, with or without the repeat
        // suffix.
        if (Pattern_Name == PatternName.GetComponent<GUIText>().text || Pattern_Name + repeat_mode_name_suffix == PatternName.GetComponent<GUIText>().text) {
            yield break;
        }
        if (delayed) {
            yield return new WaitForSeconds(0.3f);
        }
        float fade_speed = Time.deltaTime / 0.025f * 0.1f;
        // An existing name fades out first; an empty label goes straight to fading in the new
        // name, which is set without the repeat suffix.
        if (PatternName.GetComponent<GUIText>().text != string.Empty) {
            PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, 1);
            PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, 1);
            for (float i = 1; i >= 0; i -= fade_speed) {
                PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, i);
                PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, i);
                yield return new WaitForSeconds(0.001f);
            }
            PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, 0);
            PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, 0);
        }
        PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, 0);
        PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, 0);
        PatternName.GetComponent<GUIText>().text = Pattern_Name;
        PatternName_Shadow.GetComponent<GUIText>().text = Pattern_Name;
        for (float i = 0; i <= 1; i += fade_speed) {
            PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, i);
            PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, i);
            yield return new WaitForSeconds(0.001f);
        }
        PatternName.GetComponent<GUIText>().color = new Color(PatternName.GetComponent<GUIText>().color.r, PatternName.GetComponent<GUIText>().color.g, PatternName.GetComponent<GUIText>().color.b, 1);
        PatternName_Shadow.GetComponent<GUIText>().color = new Color(PatternName_Shadow.GetComponent<GUIText>().color.r, PatternName_Shadow.GetComponent<GUIText>().color.g, PatternName_Shadow.GetComponent<GUIText>().color.b, 1);
    }

    // exec pattern
    void ExecTrapPattern(string pattern) {
        StartCoroutine(CoExecTrapPattern(pattern));
    }

    /// <summary>
    /// Works through one pattern's space-separated tokens, yielding for every wait. It sets
    /// executing while it runs and, on most exits, clears it and decides whether to restart or stop
    /// the poll; it writes pattern_index and loop_start back so InitShootSequence can resume or
    /// replay the same pattern.
    /// </summary>
    IEnumerator CoExecTrapPattern(string pattern) {
        // Snapshot compared with CurrentExeID before each trap so this run stops if a newer
        // pattern was launched during its waits.
        int CurrentExeIDCopy = CurrentExeID;

        // While a FireChild or LordGrave boss pauses traps the pattern is not run; stepping
        // pattern_index back makes the same pattern the next choice.
        if ((LevelManager.SceneNameContains("FireChild") && BossFireChildController.PauseTraps) ||
          (LevelManager.SceneNameContains("LordGrave") && Royal_Skull.PauseTraps)) {
            if (pattern_index > 0) {
                pattern_index--;
            }
        } else if (!TurnOffOnExecuted) {
            executing = true;

            // True for any non-empty string; an empty pattern goes straight to the end handling.
            if (pattern.Contains(" ") || pattern.Length > 0) {
                string[] pattern_separator = pattern.Split(' ');
                string previous_pattern = string.Empty;
                bool has_executed = false;
                float start_time = Time.realtimeSinceStartup;

                // Starting at loop_start resumes a pattern that a dialogue or pause cut short.
                for (int loop_index = loop_start; loop_index < pattern_separator.Length; loop_index++) {

                    // Stop when the sequence was switched off, the editor is open without running,
                    // or repeat mode has no captured pattern. In repeat mode the labels get the
                    // repeat suffix and the poll is re-armed so the next poll captures
                    // latest_pattern, and the coroutine ends there, skipping the end handling.
                    // Otherwise the name fades and the sequence is reset to the first pattern.
                    if (!IsOn || (GUISetup.editor_enabled && !GUISetup.run_editor) || (RepeatMode && repeat_pattern == string.Empty)) {
                        if (RepeatMode) {
                            PatternName.GetComponent<GUIText>().text = RepeatMode ? Pattern_Name + repeat_mode_name_suffix : Pattern_Name;
                            PatternName_Shadow.GetComponent<GUIText>().text = RepeatMode ? Pattern_Name + repeat_mode_name_shadow_suffix : Pattern_Name;
                            executing = false;
                            DoInvoke();
                            yield break;
                        } else {
                            PatterNameFadeOut();
                            loop_start = 0;
                            pattern_index = 0;
                        }
                        break;
                    }

                    // Paused traps stop the pattern and remember where: pausing at token 2 of a
                    // four-token pattern sets loop_start to 2 and steps pattern_index back, so
                    // that token runs first next time. A pause on the last token leaves the
                    // pattern counted as finished.
                    if (MainSetup.PauseTraps) {
                        if (loop_index + 1 < pattern_separator.Length) {
                            loop_start = loop_index;
                            pattern_index--;
                        }
                        break;
                    }

                    string pattern_command = pattern_separator[loop_index];

                    // A bracketed token only sets the display name, so "[Big+Wave]" gives "Big
                    // Wave"; it is read before lowercasing, so the name keeps its case.
                    if (Regex.IsMatch(pattern_command, @"\[(.+)\]")) {
                        Pattern_Name = pattern_command.Substring(1, pattern_command.Length - 2).Replace("+", " ");
                        continue;
                    }

                    // Commands below are matched in lower case.
                    pattern_command = pattern_command.ToLower();
                    // lgsN casts spell N of LordGrave (found in Start) and waits 1 s; outside
                    // LordGrave scenes such a token falls through to the trap parse, fails it and
                    // fires nothing.
                    if (pattern_command.StartsWith("lgs") && LevelManager.SceneNameContains("LordGrave")) {
                        int spell_id = int.Parse(pattern_command.Substring(3, pattern_command.Length - 3));
                        LordGrave.PatternCastSpell(spell_id);
                        PreviousCommand = "lord_grave_spell";
                        yield return new WaitForSeconds(1);
                        continue;
                    }
                    // Dialogue tokens, passed over in benchmark mode, where they then fail the
                    // trap parse below and fire nothing. dnpN starts a dialogue without pausing
                    // and then runs on through the checks below, where its text likewise fails the
                    // trap parse.
                    if (pattern_command.StartsWith("d") && !BenchmarkMode) {
                        int current_dialogue = 0;
                        if (pattern_command.StartsWith("dnp")) {
                            current_dialogue = int.Parse(pattern_command.Substring(3, pattern_command.Length - 3));
                            DialogueController.RunGenericNoPause(current_dialogue);
                        } else {
                            // dN: a plain dialogue, which ends this run of the pattern.
                            current_dialogue = int.Parse(pattern_command.Substring(1, pattern_command.Length - 1));
                            // In the tutorial room, once last_tutorial_diag is 4 or more the token
                            // is skipped. Below that, replaying the last reached dialogue plays
                            // its number plus 4: with last_tutorial_diag 2, d2 plays dialogue 6,
                            // while d3 plays 3 and raises last_tutorial_diag to 3.
                            if (LevelManager.CurrentRoomID == "1_1") {
                                if (last_tutorial_diag < 4) {
                                    DialogueController.RunGeneric(last_tutorial_diag == current_dialogue ? (current_dialogue + 4) : current_dialogue);
                                } else {
                                    continue;
                                }
                                if (current_dialogue > last_tutorial_diag) {
                                    last_tutorial_diag = current_dialogue;
                                }
                            } else {
                                DialogueController.RunGeneric(current_dialogue);
                            }
                            // The rest of the pattern resumes after the dialogue: with d1 at token
                            // 0, loop_start becomes 1 and pattern_index steps back so the same
                            // pattern is chosen again. A dialogue as the last token finishes the
                            // pattern.
                            if (loop_index + 1 < pattern_separator.Length) {
                                loop_start = loop_index + 1;
                                pattern_index--;
                            }
                            PreviousCommand = "dialogue";
                            PatterNameFadeOut();
                            break;
                        }
                    } else {
                        // Any non-dialogue token ends resuming, so a later run starts from token
                        // 0.
                        loop_start = 0;
                    }

                    // rs retracts spikes for 0.25 s.
                    if (pattern_command == "rs") {
                        PreviousCommand = "pause";
                        MainSetup.RetractSpikes = true;
                        yield return new WaitForSeconds(0.25f);
                        MainSetup.RetractSpikes = false;
                        continue;
                    }

                    // gofish sends one random piranha in Siren scenes and does nothing elsewhere
                    // or when none exist.
                    if (pattern_command == "gofish") {
                        PreviousCommand = "pause";
                        if (LevelManager.SceneNameContains("Siren")) {
                            GameObject[] fishes = GameObject.FindGameObjectsWithTag("piranha");
                            if (fishes.Length > 0) {
                                Piranha_Controller fish = fishes[Random.Range(0, fishes.Length)].GetComponent<Piranha_Controller>();
                                fish.LifeCycles = 100;
                                fish.GoFish = true;
                            }
                        }
                        continue;
                    }

                    // cp calls TimedPlatformClose on the Bullet_Trap of the parent of each
                    // platform-tagged object.
                    if (pattern_command == "cp") {
                        PreviousCommand = "pause";
                        GameObject[] platforms = GameObject.FindGameObjectsWithTag("platform");
                        foreach (GameObject platform in platforms) {
                            platform.transform.parent.GetComponent<Bullet_Trap>().TimedPlatformClose();
                        }
                        continue;
                    }

                    // Delay tokens: each '-' waits 0.5 s, '.' 0.25 s and ',' 0.1 s, other
                    // characters add nothing, so "-.," waits 0.85 s. Any token holding one of
                    // these characters is taken as a delay, and switching IsOn off stops the
                    // remaining waits.
                    if (pattern_command.Contains("-") || pattern_command.Contains(".") || pattern_command.Contains(",")) {
                        PreviousCommand = "pause";
                        for (int j = 0; j < pattern_command.Length; j++) {
                            char delay = pattern_command[j];
                            switch (delay) {
                                case '-':
                                    yield return new WaitForSeconds(0.5f);
                                    break;
                                case '.':
                                    yield return new WaitForSeconds(0.25f);
                                    break;
                                case ',':
                                    yield return new WaitForSeconds(0.1f);
                                    break;
                                default:
                                    break;
                            }
                            if (!IsOn) {
                                break;
                            }
                        }
                        continue;
                    }

                    // The first trap of this run brings up the pattern name.
                    if (!has_executed) {
                        has_executed = true;
                        PatterNameChange(PreviousCommand == "dialogue");
                    }

                    PreviousCommand = "trap";

                    // Trap tokens are N, N:type or N:type:dir with dir 'r' or 'l'; "12:3:r" fires
                    // trap 12 with type 3 and direction 'r', and any other third part is ignored.
                    string trap_str = pattern_command;
                    float type = 0;
                    string trap_direction = string.Empty;
                    if (pattern_command.Contains(":")) {
                        string[] split = pattern_command.Split(':');
                        trap_str = split[0];
                        type = int.Parse(split[1]);
                        if (split.Length == 3) {
                            if (split[2] == "r" || split[2] == "l") {
                                trap_direction = split[2];
                            }
                        }
                    }

                    // The same trap number twice in a row within this run waits 0.9 s first,
                    // whatever the types; delay tokens in between do not reset this, so "5 - 5"
                    // waits 0.5 s and then 0.9 s.
                    if (trap_str == previous_pattern) {
                        yield return new WaitForSeconds(0.9f);
                    }
                    previous_pattern = trap_str;
                    // Ending with yield break here leaves executing and the end handling to the
                    // newer run.
                    if (CurrentExeID != CurrentExeIDCopy) {
                        yield break;
                    }
                    // A trap number that is not an integer throws inside the try and fires
                    // nothing.
                    if (trap_str != string.Empty) {
                        try {
                            LoadTrapNumber(int.Parse(trap_str), (int)type, trap_direction);
                        } catch (System.Exception) {
                            // nothing
                        }
                    }
                }
                ExecutionTime = Time.realtimeSinceStartup - start_time;
            }

            // End handling: after the last pattern (outside an editor run) the poll is cancelled
            // and, 0.3 s later, normal rooms call InitShootSequence at once, which takes its
            // end-of-list path when nothing blocks it, while Boss and Passage rooms re-arm the
            // poll to loop.
            executing = false;
            if (pattern_index == patterns.Length && !GUISetup.run_editor) {
                CancelInvoke();
                yield return new WaitForSeconds(0.3f);
                if (LevelManager.CurrentRoomType != RoomTypes.Boss && LevelManager.CurrentRoomType != RoomTypes.Passage) {
                    InitShootSequence();
                } else {
                    DoInvoke();
                }
            }
            if (TurnOffOnExecuted) {
                IsOn = false;
                TurnOffOnExecuted = false;
            }
        }
    }

    /// <summary>
    /// Starts the reward coroutine through StaticCoroutine, so it needs no instance of this
    /// component.
    /// </summary>
    public static void ShootLevelReward(bool has_luck) {
        StaticCoroutine.DoCoroutine(CoShootLevelReward(has_luck));
    }

    /// <summary>
    /// Shoots end-of-room rewards from random traps of the current area, then saves the rank and
    /// schedules the room exit. The reward depends on the selected rank and on whether it was
    /// completed before; has_luck adds three extra type-4 shots outside curse rooms. In curse rooms
    /// the rank rewards are chosen only when CurrentRoomTestRoomEnabled is true.
    /// </summary>
    public static IEnumerator CoShootLevelReward(bool has_luck) {
        bool is_curse_level = LevelManager.CurrentRoomType == RoomTypes.Curse;
        bool is_curse_completed = LevelManager.CurrentRoomTestRoomEnabled;
        bool is_only_upgrade_completed = false;
        float trap_number = 0;
        float number_of_instances = 0;
        int reward_bonus = has_luck && !is_curse_level ? 3 : 0;
        bool is_current_rank_completed = LevelManager.CurrentRoomCompletedRanks != null && LevelManager.CurrentRoomCompletedRanks.Contains(LevelManager.CurrentRoomSelectedRank);
        if (!is_curse_level || is_curse_completed) {
            // First completion: B gives only the single type-3 upgrade below, S shoots
            // CurrentRoomCoins type-4 rewards and G CurrentRoomGems type-5 ones. A rank done
            // before gives type-4 rewards: 1 for B, half of CurrentRoomCoins for S and all of them
            // for G.
            if (!is_current_rank_completed) {
                switch (LevelManager.CurrentRoomSelectedRank) {
                    case "B":
                        trap_number = 3; // diamond
                        is_only_upgrade_completed = true;
                        break;
                    case "S":
                        trap_number = 4; // gold
                        number_of_instances = LevelManager.CurrentRoomCoins;
                        break;
                    case "G":
                        trap_number = 5; // gem
                        number_of_instances = LevelManager.CurrentRoomGems;
                        break;
                }
            } else {
                switch (LevelManager.CurrentRoomSelectedRank) {
                    case "B":
                        trap_number = 4; // gold
                        number_of_instances = 1;
                        break;
                    case "S":
                        trap_number = 4; // gold
                        number_of_instances = LevelManager.CurrentRoomCoins / 2;
                        break;
                    case "G":
                        trap_number = 4; // gold
                        number_of_instances = LevelManager.CurrentRoomCoins;
                        break;
                }
            }
        }
        // For example a first G clear with 5 gems and luck gives 8 shots: the first 3 as type 4
        // and the other 5 as type 5.
        number_of_instances += reward_bonus;

        GameObject[] traps = GameObject.FindGameObjectsWithTag("trap");
        List<int> trap_indexes = new List<int>();
        List<int> trap_exceptions = new List<int>();
        // Slots left out of reward picking for some room layouts and for every platform trap; trap
        // names are split on '_', the second part being the area and the third the slot.
        if (LevelManager.CurrentRoomScheme.Contains("Center_5x5")) {
            trap_exceptions.Add(21);
            trap_exceptions.Add(8);
            trap_exceptions.Add(4);
            trap_exceptions.Add(12);
        }
        if (LevelManager.CurrentRoomScheme.Contains("Platform_7x7")) {
            trap_exceptions.Add(23);
            trap_exceptions.Add(26);
        }
        if (LevelManager.CurrentRoomScheme.Contains("Yggdrasil_9x7")) {
            trap_exceptions.Add(40);
            trap_exceptions.Add(41);
            trap_exceptions.Add(42);
        }
        // A platform's slot number is excluded whatever its area.
        foreach (GameObject trap in traps) {
            if (trap.GetComponent<Bullet_Trap>().TrapType == TrapTypes.Platform) {
                trap_exceptions.Add(int.Parse(trap.name.Split('_')[2]));
            }
        }
        foreach (GameObject trap in traps) {
            int trap_area = int.Parse(trap.name.Split('_')[1]);
            int trap_slot = int.Parse(trap.name.Split('_')[2]);
            // Only traps of currentArea whose slot is not excluded can shoot rewards.
            if (trap_area == currentArea && !trap_exceptions.Contains(trap_slot)) {
                trap_indexes.Add(trap_slot);
            }
        }
        // Curse rooms skip the 1.5 s wait; outside the test room they also record the clear in
        // PlayerPrefs and check achievements.
        if (is_curse_level) {
            if (!LevelManager.CurrentRoomTestRoomEnabled) {
                PlayerPrefs.SetInt("CurseRemove", 1);
                PlayerPrefs.SetInt("CurseEncounter", PlayerPrefs.GetInt("CurseEncounter") + 1);
                string curse_room_cleared = PlayerPrefs.GetInt("CurseSeed").ToString();
                string curse_rooms_cleared_str = PlayerPrefs.GetString("CurseRoomsCleared");
                // Cleared seeds are kept as a ';' joined string; a seed already in the list is not
                // added twice.
                if (!curse_rooms_cleared_str.Split(';').Contains(curse_room_cleared)) {
                    if (curse_rooms_cleared_str.Length > 0) {
                        PlayerPrefs.SetString("CurseRoomsCleared", curse_rooms_cleared_str + ";" + curse_room_cleared);
                    } else {
                        PlayerPrefs.SetString("CurseRoomsCleared", curse_room_cleared);
                    }
                }
                SteamAchievements.CheckCurseCompletion();
            }
        } else {
            yield return new WaitForSeconds(1.5f);
        }

        // Rewards and the exit only happen once the pattern sequence is off.
        if (!IsOn) {
            if (number_of_instances > 0) {
                if (has_luck) {
                    GameObject player = GameObject.FindWithTag("Player");
                    if (player != null) {
                        player.GetComponent<BraveLordController>().TopHatLuck();
                        yield return new WaitForSeconds(0.5f);
                    }
                }
                // Each shot picks a random allowed slot, with 0.5 to 1 s between shots.
                for (float i = 0; i < number_of_instances; i++) {
                    LoadTrapNumber(trap_indexes[Random.Range(0, trap_indexes.Count)], has_luck && i < reward_bonus ? 4 : (int)trap_number);
                    yield return new WaitForSeconds(Random.Range(0.5f, 1f));
                }
            }

            // diamond upgrade
            if (trap_number == 3) {
                LoadTrapNumber(trap_indexes[Random.Range(0, trap_indexes.Count)], (int)trap_number);
                yield return new WaitForSeconds(0.5f);
            }

            // level complete state and delayed traps exit
            if (LevelManager.CurrentRoomSelectedRank != "B" && !is_current_rank_completed) {
                LevelManager.SaveRank();
            }
            // The exit comes after 0.5 s when rewards were shot, otherwise 1.5 s; a first B clear
            // counts as upgrade-only, so even with luck's 3 shots it waits 1.5 s.
            MainSetup.DoExitRoomDelayed = number_of_instances > 0 && !is_only_upgrade_completed ? 0.5f : 1.5f;
        }
    }

    /// <summary>
    /// Fires a trap of currentArea through its Bullet_Trap.TurnOn; the object is looked up by name,
    /// so area 2 and trap 7 give "Trap_02_07", and a missing object fires nothing.
    /// </summary>
    public static void LoadTrapNumber(int number, int type, string floppy_direction = "", bool right_click_bullet = false) {
        GameObject trap = GameObject.Find("Trap_" + pad(currentArea) + "_" + pad(number));
        if (trap != null) {
            trap.gameObject.GetComponent<Bullet_Trap>().TurnOn(type, floppy_direction, right_click_bullet);
        }
    }

    public static void EnableBenchmark() {
        StaticCoroutine.DoCoroutine(CoEnableBenchmark());
    }

    /// <summary>
    /// Pauses traps and stops the sequence for 1 s, then unpauses and sets Init, so Update restarts
    /// from the first pattern and the first poll starts the clock.
    /// </summary>
    public static IEnumerator CoEnableBenchmark() {
        MainSetup.PauseTraps = true;
        BenchmarkMode = true;
        IsOn = false;
        yield return new WaitForSeconds(1.0f);
        MainSetup.PauseTraps = false;
        Init = true;
    }

    public static void DisableBenchmark() {
        StaticCoroutine.DoCoroutine(CoDisableBenchmark());
    }

    /// <summary>
    /// Same pause as enabling, but without Init, so the sequence stays off until something else
    /// starts it.
    /// </summary>
    public static IEnumerator CoDisableBenchmark() {
        MainSetup.PauseTraps = true;
        BenchmarkMode = false;
        IsOn = false;
        yield return new WaitForSeconds(1.0f);
        MainSetup.PauseTraps = false;
    }

    /// <summary>
    /// Pads one-digit numbers with a leading zero: 7 gives "07", 12 stays "12".
    /// </summary>
    static string pad(int n) {
        return n < 10 ? "0" + n : n.ToString("");
    }

    /// <summary>
    /// Runs before this object's first Update, so patterns is loaded before Init can start the
    /// poll. In Lab and intro scenes the object is deactivated, so its Update and poll do not run.
    /// </summary>
    void Start() {
        if (LevelManager.SceneNameContains("Lab") ||
          LevelManager.SceneNameContains("Ending_Intro") ||
          LevelManager.SceneNameContains("Start_Intro")) {
            gameObject.SetActive(false);
        }
        if (LevelManager.SceneNameContains("LordGrave")) {
            GameObject LordGraveBoss = GameObject.FindWithTag("LordGrave");
            if (LordGraveBoss != null) {
                LordGrave = LordGraveBoss.GetComponent<LordGraveController>();
            }
        }
        ItemSlot = GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>();
        // The timer label's x offset scales with CamerasInit.Multiplier.
        BenchmarkTimer.GetComponent<GUIText>().pixelOffset = new Vector2(-150 * CamerasInit.Multiplier, BenchmarkTimer.GetComponent<GUIText>().pixelOffset.y);
        pattern_index = 0;
        // A null list becomes an empty array so later length checks work, and EmptyPatterns
        // records whether any pattern has content.
        if (LevelManager.CurrentPatterns != null) {
            patterns = LevelManager.CurrentPatterns;
        } else {
            List<string> empty_patterns = new List<string>();
            patterns = empty_patterns.ToArray();
        }
        EmptyPatterns = !PatternsFilled(patterns);
    }
}
