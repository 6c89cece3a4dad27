/*
 * Runs the room's countdown hourglass. While traps run, it advances the sand sprites with elapsed
 * time. When traps stop, it waits for every bullet to clear before ending the room. On Reload, it
 * spins the glass half a turn back to an empty timer. Other classes coordinate with it through
 * public static flags that Update polls each frame, so the static DoReload can trigger a reload
 * without an instance. Repeat mode slides a plate in or out through coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Hourglass : MonoBehaviour {

	public GameObject HourglassGFX;
	public GameObject Dust;
	public GameObject RepeatPlate;
	public EquipSlot EquipSlot;
	private float current_time = 0;
	private int current_sprite_index = 6;
	/// <summary>
	/// -1 means the current reload turn has not yet recorded its remaining sand steps; it is reset
	/// to -1 when the turn finishes.
	/// </summary>
	private int indexes_to_reload = -1;
	public Sprite[] Hourglass_Sprites;
	public Sprite[] HourglassReload_Sprites;
	public AudioClip reload_sound, end_sound, repeat_plate_scrub, repeat_plate_stop_01, repeat_plate_stop_02;
	/// <summary>
	/// Static, so the value survives between rooms: Start replaces it only when the room has a
	/// positive time, otherwise the previous limit stays.
	/// </summary>
	public static float max_time = 30.0f;
	public static bool Ended = false;
	public static bool Ending = false;
	public static bool Hold = false;
	public static bool Reload = false;
	public static bool LoadSound = false;
	public static bool DontStop_DustAnim = false;
	public static bool RepeatPlateEnabled = false;
	/// <summary>
	/// True while either plate coroutine runs, so Update cannot start a second slide.
	/// </summary>
	private bool RepeatPlateMoving = false;
	public Sprite EndlessCover;
	public SpriteRenderer HourglassCover;
	
	/// <summary>
	/// Static fields keep their values across scene loads, so every new hourglass clears them
	/// first.
	/// </summary>
	void Awake () {
		Ended = false;
		Ending = false;
		Hold = false;
		Reload = false;
		LoadSound = false;
		DontStop_DustAnim = false;
		RepeatPlateEnabled = false;
		RepeatPlateMoving = false;
		indexes_to_reload = -1;
	}
	
	// Use this for initialization
	void Start () {
		// Untimed rooms show the endless cover and disable the component, so Update never runs and
		// dust_anim stays unset.
		if (!LevelManager.Initialized ||
			LevelManager.CurrentRoomType == RoomTypes.Boss ||
			LevelManager.CurrentRoomType == RoomTypes.Passage) {
			HourglassCover.sprite = EndlessCover;
			enabled = false;
			return;
		}
		dust_anim = Dust.GetComponent<Animator>();
		if (LevelManager.CurrentRoomTime > 0) {
			max_time = LevelManager.CurrentRoomTime;
		}
	}
	
	private void RepeatPlate_Enable() {
		StartCoroutine(CoRepeatPlate_Enable());
	}
	
	/// <summary>
	/// Clears hazards, closes every timed platform and waits before sliding the plate in; traps and
	/// the remote second use are enabled only after it settles.
	/// </summary>
	private IEnumerator CoRepeatPlate_Enable() {
		RepeatPlateMoving = true;
		MainSetup.Explosion = true;
		MainSetup.RetractSpikes = true;
		GameObject[] platforms = GameObject.FindGameObjectsWithTag("platform");
		foreach (GameObject platform in platforms) {
			platform.transform.parent.GetComponent<Bullet_Trap>().TimedPlatformClose();
		}
		yield return new WaitForSeconds(0.45f);
		LevelManager.PlaySoundAt(repeat_plate_scrub,transform.position, 1.3f,1.2f);
		RepeatPlate.SetActive(true);
		// Each pass moves Time.deltaTime / 0.5, about 2 units per second, and overshoots slightly,
		// hence the snap to x = 0 after the loop.
		while (RepeatPlate.transform.localPosition.x > -0.005f) {
			RepeatPlate.transform.localPosition -= new Vector3(Time.deltaTime / 0.5f,0,0);
			yield return new WaitForSeconds(0.003f);
		}
		LevelManager.PlaySoundAt(repeat_plate_stop_01,transform.position, 1f,1.2f);
		LevelManager.PlaySoundAt(repeat_plate_stop_02,transform.position, 1.4f,0.4f);
		RepeatPlate.transform.localPosition = new Vector3(0, RepeatPlate.transform.localPosition.y, RepeatPlate.transform.localPosition.z);
		Shake(0.012f,0.00035f);
		yield return new WaitForSeconds(0.5f);
		TrapController.IsOn = true;
		EquipSlot.EnableRemoteSecondUse();
		RepeatPlateEnabled = true;
		RepeatPlateMoving = false;
	}
	
	private void RepeatPlate_Disable() {
		StartCoroutine(CoRepeatPlate_Disable());
	}
	
	private IEnumerator CoRepeatPlate_Disable() {
		RepeatPlateMoving = true;
		MainSetup.Explosion = true;
		MainSetup.RetractSpikes = true;
		GameObject[] platforms = GameObject.FindGameObjectsWithTag("platform");
		foreach (GameObject platform in platforms) {
			platform.transform.parent.GetComponent<Bullet_Trap>().TimedPlatformClose();
		}
		yield return new WaitForSeconds(0.35f);
		LevelManager.PlaySoundAt(repeat_plate_scrub,transform.position, 1.3f,1.2f);
		while (RepeatPlate.transform.localPosition.x < 0.355f) {
			RepeatPlate.transform.localPosition += new Vector3(Time.deltaTime / 0.5f,0,0);
			yield return new WaitForSeconds(0.003f);
		}
		LevelManager.PlaySoundAt(repeat_plate_stop_01,transform.position, 1f,1.2f);
		RepeatPlate.transform.localPosition = new Vector3(0.35f, RepeatPlate.transform.localPosition.y, RepeatPlate.transform.localPosition.z);
		RepeatPlate.SetActive(false);
		Shake(0.012f,0.00035f);
		TrapController.IsOn = false;
		// Hold keeps Update paused until DoReload clears it, while DontStop_DustAnim keeps the
		// dust falling meanwhile.
		Hold = true;
		DontStop_DustAnim = true;
		TrapController.RepeatMode = false;
		MainSetup.Explosion = false;
		MainSetup.RetractSpikes = false;
		yield return new WaitForSeconds(0.5f);
		RepeatPlateEnabled = false;
		RepeatPlateMoving = false;
		DoReload();
	}
	
	// Update is called once per frame
	void Update () {
		// Paused branch: time does not advance, and Ending is cleared, so an interrupted end
		// sequence restarts from the dust check.
		if (Hold || GUISetup.editor_enabled || MainSetup.PauseTraps || TrapController.RepeatMode || GUISetup.benchmark_enabled || LevelManager.CurrentRoomType == RoomTypes.Intro) {
			// A slide starts only when repeat mode is on and no slide is running or done; an
			// active plate slides out, an inactive one in.
			if (!RepeatPlateEnabled && !RepeatPlateMoving && TrapController.RepeatMode) {
				if (!RepeatPlate.activeSelf) {
					RepeatPlate_Enable();
				} else {
					RepeatPlate_Disable();
				}
			}
			if (!EquipSlot.Disabled && !GUISetup.editor_enabled) {
				if (!TrapController.RepeatMode || MainSetup.SpawnPlayer) {
					EquipSlot.Disable(true);
				}
			}
			if (DontStop_DustAnim) {
				if (dust_anim.GetCurrentAnimatorStateInfo(0).IsName("hold")) {
					dust_anim.Play("fall");
				}
			} else if (!DontStop_DustAnim) {
				if (dust_anim.GetCurrentAnimatorStateInfo(0).IsName("fall")) {
					dust_anim.Play("hold");
				}
			}
			Ending = false;
			return;
		}
		
		// Played here, not in CoDoReload, so the sound waits until Update leaves the paused
		// branch.
		if (LoadSound) {
			LevelManager.PlaySoundAt(reload_sound,transform.position, Random.Range(1.8f,1.9f));
			LoadSound = false;
		}
		
		if (!Reload && TrapController.IsOn && !TrapController.PatternsEnded) {
			if (dust_anim.GetCurrentAnimatorStateInfo(0).IsName("hold")) {
				dust_anim.Play("fall");
				if (!MainSetup.FrozenTimeExit) {
					EquipSlot.Disable(false);
				} else {
					MainSetup.FrozenTimeExit = false;
				}
			}
			current_time += Time.deltaTime;
			// Integer math after casting: with 7 sprites and max_time 30, at 12.7 s it gives 12 *
			// 6 / 30 = 2; index 6 is left to the end sequence.
			current_sprite_index = (int)current_time * (Hourglass_Sprites.Length - 1) / (int)max_time;
			if (current_sprite_index < 6) {
				HourglassGFX.transform.GetComponent<SpriteRenderer>().sprite = Hourglass_Sprites[current_sprite_index];
			}
		} else if (Reload) {
			// Rotates 400 degrees per second until z reaches 180, refilling sand over the first 50
			// degrees, then showing the spin sprites.
			if (transform.localEulerAngles.z < 180) {
				if (indexes_to_reload == -1) {
					dust_anim.Play("hold");
					indexes_to_reload = Hourglass_Sprites.Length - current_sprite_index;
				}
				if (current_sprite_index < 6) {
					// The second term is the starting index: with 7 sprites, starting at 4 gives 3
					// steps, so at 20 degrees 20 * 3 / 50 + 4 = 5.
					current_sprite_index = (int)transform.localEulerAngles.z * indexes_to_reload / 50 + (Hourglass_Sprites.Length - indexes_to_reload);
					if (current_sprite_index > 6) {
						current_sprite_index = 6;
					}
					HourglassGFX.transform.GetComponent<SpriteRenderer>().sprite = Hourglass_Sprites[current_sprite_index];;
				} else {
					// Spin sprites map 0–180 degrees proportionally but show only past 50: with 9
					// sprites, 100 degrees picks 100 * 9 / 180 = 5.
					if (transform.localEulerAngles.z > 50) {
						if (transform.localEulerAngles.z < 180) {
							HourglassGFX.transform.GetComponent<SpriteRenderer>().sprite = HourglassReload_Sprites[(int)transform.localEulerAngles.z * HourglassReload_Sprites.Length / 180];
						}
					}
				}
				transform.Rotate(Vector3.forward, Time.deltaTime * 400);
			} else {
				if (Reload) {
					TrapController.Init = true;
					indexes_to_reload = -1;
				}
				Reload = false;
				transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0);
				HourglassGFX.transform.GetComponent<SpriteRenderer>().sprite = Hourglass_Sprites[0];
				current_sprite_index = 0;
				current_time = 0;
			}
		} else if (dust_anim.GetCurrentAnimatorStateInfo(0).IsName("fall") || Ending) {
			// Entered when the timer stopped with dust still falling; Ending keeps it running on
			// later frames until no bullet-tagged object remains.
			Ending = true;
			if (!TrapController.TurnOffOnExecuted) {
				TrapController.TurnOffOnExecuted = true;
			}
			if (GameObject.FindGameObjectsWithTag("bullet").Length <= 0) {
				EquipSlot.Disable(true);
				Ended = true;
				Ending = false;
				HourglassGFX.transform.GetComponent<SpriteRenderer>().sprite = Hourglass_Sprites[Hourglass_Sprites.Length - 1];
				dust_anim.Play("hold");
				Delayed_EndSound();
				TrapController.IsOn = false;
				bool has_top_hat = false;
				GameObject player = GameObject.FindWithTag("Player");
				if (player != null) {
					has_top_hat = player.GetComponent<BraveLordController>().HasHat("Top Hat");
				}
				// Curse rooms, a Top Hat, or completed rank data fire the level reward; any other
				// room exits after 1.5 s.
				if (LevelManager.CurrentRoomType == RoomTypes.Curse ||
					has_top_hat ||
					LevelManager.CurrentRoomCompletedRanks != null) {
					TrapController.ShootLevelReward(has_top_hat);
				} else {
					MainSetup.DoExitRoomDelayed = 1.5f;
				}
			}
		}
	}
	
	private void Delayed_EndSound() {
		StartCoroutine(CoDelayed_EndSound());
	}
	
	private IEnumerator CoDelayed_EndSound() {
		yield return new WaitForSeconds(0.2f);
		Shake(0.0103f,0.00015f);
		LevelManager.PlaySoundAt(end_sound, transform.position, Random.Range(0.8f,0.9f));
	}
	
	public static void DoReload() {
		StaticCoroutine.DoCoroutine(
			CoDoReload(),
			null
		);
	}
	/// <summary>
	/// Order matters: 0.3 s after the dust may stop, the sound is queued; 0.05 s later Reload is
	/// set before Hold clears, so Update goes straight into the turn.
	/// </summary>
	public static IEnumerator CoDoReload() {
		DontStop_DustAnim = false;
		yield return new WaitForSeconds(0.3f);
		LoadSound = true;
		yield return new WaitForSeconds(0.05f);
		Reload = true;
		Hold = false;
	}
	
	private Animator dust_anim;
	
	private float shake_decay;
	private float shake_intensity;
	private Vector3 shake_original_position;
		
	/// <summary>
	/// A call during a running shake is ignored and keeps the first start position.
	/// </summary>
	public void Shake(float intensity = 0.015f,float decay = 0.00045f) {
		if (shake_intensity == 0) {
			shake_original_position = transform.localPosition;
			shake_intensity = intensity;
			shake_decay = decay;
			InvokeRepeating("DoShaking", .001f, .01f);
		}
	}
	
	/// <summary>
	/// Offsets the x and y of the glass and cover randomly and reduces the intensity by the decay
	/// each call, pausing in frozen time. Example: 0.012 with decay 0.00035 reaches zero on the
	/// 35th call, then positions are restored.
	/// </summary>
	void DoShaking() {
		if (shake_intensity > 0 && !MainSetup.FrozenTime){
			Vector3 shake_pos = Random.insideUnitSphere;
			Vector3 shake = shake_pos * shake_intensity;
			transform.localPosition = new Vector3(shake_original_position.x + shake.x,  shake_original_position.y + shake.y,  transform.localPosition.z);
			HourglassCover.transform.localPosition = new Vector3(shake_original_position.x + shake.x,  shake_original_position.y + shake.y,  HourglassCover.transform.localPosition.z);
			shake_intensity -= shake_decay;
			if (shake_intensity <= 0){
				transform.localPosition = shake_original_position;
				HourglassCover.transform.localPosition = new Vector3(shake_original_position.x,  shake_original_position.y,  HourglassCover.transform.localPosition.z);
				shake_intensity = 0;
				CancelInvoke("DoShaking");
			}
		}
	}
}
