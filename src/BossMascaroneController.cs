/*
 * Runs a boss that waits at a fixed home position and, when the player has lingered in one of four
 * danger zones, charges that way: a wind-up with a new face and a shake, a short run-up backwards,
 * a SmoothDamp dash to a target, a smash, and a delayed slide home. Update acts on the DoReturn,
 * DoRunUp and DoBlast flags in that order of priority, and coroutines set those flags after timed
 * waits. A smash that does not kill the player costs one Health, and a smash at zero Health breaks
 * the boss, which hands out rewards and ends the room. When the player dies, cracks are healed at
 * once if the boss is idle, or else on its next return. While MainSetup.FrozenTime is set, no
 * movement or blood timer advances and the audio source is paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BossMascaroneController : MonoBehaviour
{
	// Properties
	private int Health;
	/// <summary>
	/// Health starts here; hits 1 to 8 take it from 8 down to 0, cracking a section on every second
	/// hit, and hit 9, taken at 0, breaks the boss.
	/// </summary>
	private int TotalHealth = 8;
	[HideInInspector] public bool DoReturn;
	[HideInInspector] public bool DoBlast;
	[HideInInspector] public bool DoRunUp;
	[HideInInspector] public bool Smashing;
	[HideInInspector] public bool Killed;
	/// <summary>
	/// Blocks Blast from starting a new charge; it is set when a charge begins and cleared one
	/// second after the boss is home again, and stays set once the boss is broken.
	/// </summary>
	[HideInInspector] public bool BlastInit;
	/// <summary>
	/// True only during the half-second wind-up in CoStartBlast, so IsIdling treats that wind-up as
	/// busy.
	/// </summary>
	[HideInInspector] public bool BlastStarting;
	[HideInInspector] public bool Broken;
	public Sprite[] Faces;
	public Sprite[] FaceOverlays;
	public SpriteRenderer FaceOverlay;
	public SpriteRenderer Shadow;
	private Sprite LastFace;
	public SpriteRenderer[] Sections;
	public Sprite[] WholeSections;
	public Sprite[] BrokenSections;
	public Sprite DestroyedFace;
	public Sprite BaseShadow;
	public Sprite[] BloodSpritesLess;
	public Sprite[] BloodSpritesMore;
	public GameObject[] BloodSplats;
	/// <summary>
	/// Frame countdowns, indexed like BloodSplats, with two splats per dash direction.
	/// </summary>
	int[] BloodDryTime = new int[8];
	public Transform Reward;
	[HideInInspector] public BraveLordController BraveLord;
	private SpriteRenderer FaceRenderer;
	public GameObject FragmentsEmitter;

	// Danger zones
	public int PlayerOnLeft;
	public int PlayerOnRight;
	public int PlayerOnTop;
	public int PlayerOnBottom;
	public bool PlayerInLeftZone;
	public bool PlayerInRightZone;
	public bool PlayerInTopZone;
	public bool PlayerInBottomZone;
	public bool PlayerInDangerZone;

	// Dash and return logic
	public Vector2 CurrentDirection = Vector2.zero;
	/// <summary>
	/// Home position; Start places the boss here and every return ends exactly here.
	/// </summary>
	private Vector3 StartPosition = new Vector3(0.0f, 0.07f, 0.01f);
	private Vector3 TargetPosition = Vector3.zero;
	private Vector3 RunUpPosition = Vector3.zero;
	/// <summary>
	/// Units per second for the MoveTowards return; coming back from a 0.49 side dash takes about
	/// 1.5 seconds.
	/// </summary>
	private float return_speed = 0.32f;
	/// <summary>
	/// Shared by the run-up and the dash, as is velocity, which is never reset, so the dash begins
	/// with whatever velocity the run-up left.
	/// </summary>
	private float smooth_time = 0.05f;
	private Vector3 velocity = Vector3.zero;
	public BossMascarone_DangerZones DangerZones;
	private int danger_tolerance = 60;
	/// <summary>
	/// The first wind-up always shows Faces[1]; the flag is cleared when the first run-up ends, so
	/// RandomFace then has a LastFace to exclude.
	/// </summary>
	private bool FirstBlast = true;

	// Shake logic
	private Vector3 original_position;
	/// <summary>
	/// A zero shake_intensity means no shake is running, which Shake relies on to avoid overlapping
	/// shakes.
	/// </summary>
	private float shake_decay;
	private float shake_intensity;

	// Audio
	public AudioClip slide_sound;
	public AudioClip fast_slide_sound;
	public AudioClip return_stomp_sound;
	public AudioClip crack_sound;
	/// <summary>
	/// Set when the player dies mid-attack; while set, smashes do no damage, and the next arrival
	/// home heals all cracks.
	/// </summary>
	[HideInInspector] public bool FixCracksOnReturn;
	private AudioSource Current_AudioSource;
	private bool AudioPaused;

	void Start()
	{
		// Properties
		Health = TotalHealth;

		// Audio
		AudioPaused = false;

		// Status
		this.transform.position = StartPosition;
		Current_AudioSource = GetComponent<AudioSource>();
		FaceRenderer = GetComponent<SpriteRenderer>();
	}

	void Update()
	{
		// Everything below runs only while time is not frozen, so charges, returns and blood
		// drying all pause together.
		if (!MainSetup.FrozenTime)
		{
			// Unpause audio
			if (AudioPaused)
			{
				AudioPaused = false;
				Current_AudioSource.UnPause();
			}

			// Start return
			if (DoReturn)
			{
				// Return
				this.transform.position = Vector3.MoveTowards(this.transform.position, StartPosition, return_speed * Time.deltaTime);

				// Next Phase - Start
				if (Vector3.Distance(this.transform.position, StartPosition) < 0.0001f)
				{
					CurrentDirection = Vector2.zero;
					this.transform.position = StartPosition;
					Smashing = false;
					// Clearing Killed here lets the next charge kill again; clearing Smashing lets
					// the danger-zone branch start charges again.
					Killed = false;
					DoReturn = false;
					if (FixCracksOnReturn && !Broken)
					{
						FixCracks();
					}
					// ResetFace runs before ReInit: if the boss is broken, ResetFace ends the
					// fight, and ReInit leaves BlastInit set, so no further charge can start.
					ResetFace();
					ReInit();
				}
			}

			// Run up
			else if (DoRunUp)
			{
				// Run up
				this.transform.position = Vector3.SmoothDamp(this.transform.position, RunUpPosition, ref velocity, smooth_time);

				// Next Phase - Start
				if (Vector3.Distance(this.transform.position, RunUpPosition) < 0.0001f)
				{
					this.transform.position = RunUpPosition;
					DoRunUp = false;
					DoBlast = true;
					FirstBlast = false;
				}
			}

			// Start blast
			else if (DoBlast)
			{
				// From Start to end
				this.transform.position = Vector3.SmoothDamp(this.transform.position, TargetPosition, ref velocity, smooth_time);

				// Is very close to player? - Perform risk kill
				if (Vector3.Distance(this.transform.position, TargetPosition) < (CurrentDirection == Vector2.left || CurrentDirection == Vector2.right ? 0.05f : 0.3f) && !Killed && PlayerIsInDanger())
				{
					Killed = true;

					BraveLord.HealthBar.SetActive(false);
					BraveLord.Kill(false);
				}

				// Next Phase - Middle
				if (Vector3.Distance(this.transform.position, TargetPosition) < 0.001f && !Smashing)
				{
					Smashing = true;

					// Shake
					MainSetup.CameraShake(0.05f, 0.0009f, false);

					// Sound
					LevelManager.PlaySoundAt(return_stomp_sound, this.transform.position, 0.85f);

					// Spawn dust
					float difference = 0.09f;
					// Dust appears 0.09 past the target in the dash direction, e.g. at y − 0.09
					// for a downward dash; the next line swaps this for an x offset on side
					// dashes.
					Vector3 final_position = new Vector3(TargetPosition.x, TargetPosition.y + (CurrentDirection == Vector2.down ? -difference : difference), TargetPosition.z);
					if (CurrentDirection == Vector2.left || CurrentDirection == Vector2.right) final_position = new Vector3(TargetPosition.x + (CurrentDirection == Vector2.left ? -difference : difference), TargetPosition.y, TargetPosition.z);
					var particle = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Side Dust", typeof(GameObject)), final_position, Quaternion.identity)).GetComponent<Particles2D>();
					particle.Begin();

					// Blood
					if (Killed)
					{
						// Splats are paired by direction: down uses 0 and 1, left 2 and 3, up 4
						// and 5, right 6 and 7, each drying after 500 to 999 frames.
						if (CurrentDirection == Vector2.down)
						{
							BloodSplats[0].SetActive(true);
							BloodSplats[1].SetActive(true);
							BloodDryTime[0] = UnityEngine.Random.Range(500, 1000);
							BloodDryTime[1] = UnityEngine.Random.Range(500, 1000);
						}
						if (CurrentDirection == Vector2.left)
						{
							BloodSplats[2].SetActive(true);
							BloodSplats[3].SetActive(true);
							BloodDryTime[2] = UnityEngine.Random.Range(500, 1000);
							BloodDryTime[3] = UnityEngine.Random.Range(500, 1000);
						}
						if (CurrentDirection == Vector2.up)
						{
							BloodSplats[4].SetActive(true);
							BloodSplats[5].SetActive(true);
							BloodDryTime[4] = UnityEngine.Random.Range(500, 1000);
							BloodDryTime[5] = UnityEngine.Random.Range(500, 1000);
						}
						if (CurrentDirection == Vector2.right)
						{
							BloodSplats[6].SetActive(true);
							BloodSplats[7].SetActive(true);
							BloodDryTime[6] = UnityEngine.Random.Range(500, 1000);
							BloodDryTime[7] = UnityEngine.Random.Range(500, 1000);
						}
					}

					// Take damage
					else if (!FixCracksOnReturn)
					{
						TakeDamage();
					}
				}

				// Next Phase - End
				if (Vector3.Distance(this.transform.position, TargetPosition) < 0.0001f)
				{
					this.transform.position = TargetPosition;
					DoBlast = false;
					Return();
					// All four zones are active again once the dash ends, since CoStartBlast
					// enabled only the one in the dash direction.
					DangerZones.left_collider.enabled = true;
					DangerZones.right_collider.enabled = true;
					DangerZones.top_collider.enabled = true;
					DangerZones.bottom_collider.enabled = true;
				}
			}

			// Start blast
			else if (PlayerInDangerZone && !Smashing && UnityEngine.Random.Range(0, 5) == 0)
			{
				if (PlayerOnLeft > danger_tolerance)
				{
					Blast(Vector3.left);
				}
				else if (PlayerOnRight > danger_tolerance)
				{
					Blast(Vector3.right);
				}
				else if (PlayerOnTop > danger_tolerance)
				{
					Blast(Vector3.up);
				}
				else if (PlayerOnBottom > danger_tolerance)
				{
					Blast(Vector3.down);
				}
			}

			// Decrease danger zones
			else if (!PlayerInDangerZone)
			{
				DecreaseDangerZones();
			}

			// Dry blood
			DryBlood();
		}

		// Frozen time
		else
		{
			// Pause
			if (!AudioPaused)
			{
				// AudioPaused records the pause so the unfrozen branch resumes exactly once.
				Current_AudioSource.Pause();
				AudioPaused = true;
			}
		}
	}

	/// <summary>
	/// Called when the boss arrives home and when an idle boss heals; an unbroken boss plays its
	/// landing effects and shows the resting face, and a broken one ends the fight.
	/// </summary>
	private void ResetFace()
	{
		if (!Broken)
		{
			// Shake
			Shake(0.012f, 0.00055f);

			// Sound
			LevelManager.PlaySoundAt(return_stomp_sound, this.transform.position, 1.5f, 0.8f);

			// Dust
			var particle = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Mega Dust", typeof(GameObject)), this.transform.position, Quaternion.identity)).GetComponent<Particles2D>();
			particle.Begin();

			// Set face
			FaceRenderer.sprite = Faces[0];
			FaceOverlay.sprite = FaceOverlays[0];
		}
		else
		{
			// And end the boss
			SmallShake();
			EndBoss();
		}
	}

	private void EndBoss()
	{
		StartCoroutine(CoEndBoss());
	}

	/// <summary>
	/// Rewards are given only if rank "B" is not yet in this room's completed ranks; the delayed
	/// room exit is requested in every case.
	/// </summary>
	private IEnumerator CoEndBoss()
	{
		// Generate few rewards
		if (!LevelManager.CurrentRoomCompletedRanks.Contains("B"))
		{
			yield return new WaitForSeconds(1.0f);

			// Eighteen pickups, one per entry: 0 spawns a coin, 1 spawns a gem, so this gives
			// ten coins and eight gems. Each waits 0.5 or 0.8 seconds before the next.
			int[] reward_collection = new int[]{ 0, 1, 0, 1, 0, 0, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1};
			for (int i = 0; i < reward_collection.Length; i++)
			{
				// Shake
				SmallShake();

				// Instantiate pickup
				var RewardInstance = Instantiate(Reward, new Vector3(transform.position.x + UnityEngine.Random.Range(-0.03f, 0.03f), transform.position.y + UnityEngine.Random.Range(0.0f, 0.03f), transform.position.z), Quaternion.identity);
				RewardInstance.GetComponent<BulletController>().IsBossReward = true;

				// Assign pickup type
				RewardInstance.GetComponent<BulletController>().BulletType = (reward_collection[i] == 0 ? BulletTypes.Coin : BulletTypes.Gem);


				// The integer Range(0, 2) yields 0 or 1, so each pause is 0.5 or 0.8 seconds with
				// equal odds.
				yield return new WaitForSeconds(UnityEngine.Random.Range(0, 2) == 1 ? 0.5f : 0.8f);
			}
		}

		MainSetup.DoExitRoomDelayed = 1.5f;
	}

	private void SmallShake()
	{
		Shake(0.012f, 0.00055f);
		LevelManager.PlaySoundAt(return_stomp_sound, this.transform.position, 2.0f, 0.8f);
		var particle = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Mega Dust", typeof(GameObject)), this.transform.position, Quaternion.identity)).GetComponent<Particles2D>();
		particle.Begin();
	}

	/// <summary>
	/// Restores full Health and all four whole section sprites and clears the pending-heal flag, so
	/// cracking starts over from Health 8.
	/// </summary>
	private void FixCracks()
	{
		FixCracksOnReturn = false;
		Health = TotalHealth;

		Sections[0].sprite = WholeSections[0];
		Sections[1].sprite = WholeSections[1];
		Sections[2].sprite = WholeSections[2];
		Sections[3].sprite = WholeSections[3];
	}

	private void TakeDamage()
	{
		// Break
		if (Health == 0)
		{
			// Fragile particles
			Particles2D PillarParticle = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Rock Debris", typeof(GameObject)), this.transform.position, Quaternion.identity)).GetComponent<Particles2D>();
			PillarParticle.radius = 0.2f;
			PillarParticle.startSpeed_A = 100.0f;
			PillarParticle.startSpeed_B = 150.0f;
			PillarParticle.rate = 500.0f;
			PillarParticle.maxParticles = 20;
			PillarParticle.Begin();

			Break();
		}

		// Just crack
		else
		{
			// Deduct health
			Health -= 1;

			// Crack particles
			Vector3 CrackPosition = this.transform.position;

			// Change sprite and particle position
			if (Health == 6)
			{
				Sections[0].sprite = BrokenSections[0];
				CrackPosition = new Vector3(this.transform.position.x + 0.09f, this.transform.position.y - 0.09f, this.transform.position.z);
			}
			else if (Health == 4)
			{
				Sections[1].sprite = BrokenSections[1];
				CrackPosition = new Vector3(this.transform.position.x - 0.09f, this.transform.position.y + 0.09f, this.transform.position.z);
			}
			else if (Health == 2)
			{
				Sections[2].sprite = BrokenSections[2];
				CrackPosition = new Vector3(this.transform.position.x - 0.09f, this.transform.position.y - 0.09f, this.transform.position.z);
			}
			else if (Health == 0)
			{
				Sections[3].sprite = BrokenSections[3];
				CrackPosition = new Vector3(this.transform.position.x + 0.09f, this.transform.position.y + 0.09f, this.transform.position.z);
			}

			// Only crack
			if (Health == 0 || Health == 2 || Health == 4 || Health == 6)
			{
				LevelManager.PlaySoundAt(crack_sound, this.transform.position, 0.7f, 0.6f);
				Particles2D parti = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Rock Debris", typeof(GameObject)), CrackPosition, Quaternion.identity)).GetComponent<Particles2D>();
				parti.Begin();
			}
		}
	}

	/// <summary>
	/// Leaves the boss behind other sprites with its collider off; the return still plays, and
	/// ResetFace then sees Broken and ends the fight.
	/// </summary>
	private void Break()
	{
		// Status
		Broken = true;

		// Sounds
		LevelManager.PlaySoundAt(crack_sound, this.transform.position, 0.6f, 0.8f);

		// Create emitter
		var particle = Instantiate(FragmentsEmitter, this.transform.position, Quaternion.identity).GetComponent<Particles2D>();
		particle.Begin();
		
		// Sprite
		FaceRenderer.sprite = DestroyedFace;
		Shadow.sprite = DestroyedFace;
		FaceOverlay.sprite = null;
		GetComponent<Collider2D>().enabled = false;
		GetComponent<SpriteRenderer>().sortingOrder = -1;
		Shadow.sortingOrder = -1;

		Sections[0].sprite = null;
		Sections[1].sprite = null;
		Sections[2].sprite = null;
		Sections[3].sprite = null;

		// Explosion
		MainSetup.GotKey = LevelManager.CurrentRoomCompletedRanks.Contains("B");
		MainSetup.Explosion = true;
		MainSetup.BossBeaten = true;
		TrapController.IsOn = false;

		LevelManager.SaveRank();

		// Steam
		SteamAchievements.UnlockSteamAchievement("ACH_TRUTH_HURT", 0.85f);
	}

	public void OnBraveLordDead()
	{
		if (!Broken)
		{
			StartCoroutine(CoOnBraveLordDead());
		}
	}

	/// <summary>
	/// When idle, the heal waits half a second and replays the landing effects only if some section
	/// shows a crack; otherwise the heal waits for the next arrival home.
	/// </summary>
	private IEnumerator CoOnBraveLordDead()
	{
		// Check if idling
		if (IsIdling())
		{
			// Do full heal
			yield return new WaitForSeconds(0.5f);
			if (Sections[0].sprite != WholeSections[0] || Sections[1].sprite != WholeSections[1] || Sections[2].sprite != WholeSections[2] || Sections[3].sprite != WholeSections[3])
			{
				ResetFace();
			}
			FixCracks();
		}
		else
		{
			// Do full heal on return
			FixCracksOnReturn = true;
		}
	}

	private bool IsIdling()
	{
		// Check if idling
		return (!DoReturn && !DoBlast && !DoRunUp && !Smashing && !BlastStarting);
	}

	/// <summary>
	/// Chooses a face from Faces[1..] other than LastFace; the arrays are sized Length − 2 on the
	/// rule that LastFace matches exactly one of those entries, e.g. five faces leave three
	/// candidates.
	/// </summary>
	private void RandomFace()
	{
		// Remove useless faces
		Sprite[] NewFaces = new Sprite[Faces.Length - 2];
		Sprite[] NewFaceOverlays = new Sprite[FaceOverlays.Length - 2];
		int NewFacesIndex = 0;
		for (int i = 1; i < Faces.Length; i++)
		{
			if (Faces[i] != LastFace)
			{
				NewFaces[NewFacesIndex] = Faces[i];
				NewFaceOverlays[NewFacesIndex] = FaceOverlays[i];
				NewFacesIndex++;
			}
		}

		// Set random face
		int random_face = UnityEngine.Random.Range(0, NewFaces.Length);
		FaceRenderer.sprite = NewFaces[random_face];
		// Overlays are paired with faces by index, so the same filtered index picks both.
		FaceOverlay.sprite = NewFaceOverlays[random_face];
		LastFace = FaceRenderer.sprite;
	}

	// Danger zone

	private bool PlayerIsInDanger()
	{
		// Danger zone
		if (BraveLord != null && BraveLord.GetComponent<Renderer>().enabled)
		{
			// Check if in any of the four zones
			if (PlayerInLeftZone && CurrentDirection == Vector2.left)
			{
				if (BraveLord.transform.position.x < transform.position.x)
				{
					return true;
				}
			}
			if (PlayerInRightZone && CurrentDirection == Vector2.right)
			{
				if (BraveLord.transform.position.x > transform.position.x)
				{
					return true;
				}
			}
			if (PlayerInTopZone && CurrentDirection == Vector2.up)
			{
				if (BraveLord.transform.position.y > transform.position.y)
				{
					return true;
				}
			}
			if (PlayerInBottomZone && CurrentDirection == Vector2.down)
			{
				if (BraveLord.transform.position.y < transform.position.y)
				{
					return true;
				}
			}
		}
		
		// No risk detected
		return false;
	}

	// Blood
	
	private void DryBlood()
	{
		for (int i = 0; i <= 7; i++)
		{
			if (BloodSplats[i].activeSelf)
			{
				BloodDryTime[i] -= 1;
				SpriteRenderer splat = BloodSplats[i].GetComponent<SpriteRenderer>();

				if (BloodDryTime[i] <= 250)
				{
					// First stage
					if (BloodSpritesMore.Contains(splat.sprite))
					{
						// Splat objects whose names contain Left or Right use sprite indices 0 to
						// 1, and the rest use 2 to 3.
						if (BloodSplats[i].gameObject.name.Contains("Left") || BloodSplats[i].gameObject.name.Contains("Right"))
						{
							splat.sprite = BloodSpritesLess[UnityEngine.Random.Range(0, 2)];
						}
						else
						{
							splat.sprite = BloodSpritesLess[UnityEngine.Random.Range(2, 4)];
						}
					}
				}

				if (BloodDryTime[i] == 0)
				{
					BloodSplats[i].SetActive(false);

					// Next dry stage
					if (UnityEngine.Random.Range(0, 2) == 0)
					{
						if (BloodSplats[i].gameObject.name.Contains("Left") || BloodSplats[i].gameObject.name.Contains("Right"))
						{
							splat.sprite = BloodSpritesMore[UnityEngine.Random.Range(0, 2)];
						}
						else
						{
							splat.sprite = BloodSpritesMore[UnityEngine.Random.Range(2, 4)];
						}
					}
				}
			}
		}
	}

	// Dash and back methods ----------------------->

	public void DecreaseDangerZone(ref int DangerZone)
	{
		if (DangerZone > 0)
		{
			DangerZone -= UnityEngine.Random.Range(0, 2);
		}
	}

	public void DecreaseDangerZones()
	{
		DecreaseDangerZone(ref PlayerOnLeft);
		DecreaseDangerZone(ref PlayerOnRight);
		DecreaseDangerZone(ref PlayerOnTop);
		DecreaseDangerZone(ref PlayerOnBottom);
	}

	private void Return()
	{
		StartCoroutine(CoReturn());
	}

	/// <summary>
	/// After 0.8 seconds the slide sound starts, and 0.2 seconds later Update begins moving the
	/// boss home.
	/// </summary>
	private IEnumerator CoReturn()
	{
		// Wait
		yield return new WaitForSeconds(0.8f);
		Current_AudioSource.clip = slide_sound;
		Current_AudioSource.pitch = 0.9f;
		Current_AudioSource.Play();
		CheckAndPauseSound();

		// Wait
		yield return new WaitForSeconds(0.2f);
		DoReturn = true;
	}

	private void ReInit()
	{
		if (!Broken)
		{
			StartCoroutine(CoReInit());
		}
	}

	/// <summary>
	/// The one-second delay gives a pause at home before the next charge can begin.
	/// </summary>
	private IEnumerator CoReInit()
	{
		// Wait
		yield return new WaitForSeconds(1.0f);
		BlastInit = false;
	}

	/// <summary>
	/// Targets are measured from home, not from the current position: ±0.49 in x, y 0.49 for up
	/// (0.42 above a home y of 0.07) and 0.42 below home for down; the run-up moves 0.1 the other
	/// way, e.g. a right charge goes from (0, 0.07) to (−0.1, 0.07), then to (0.49, 0.07).
	/// </summary>
	public void Blast(Vector3 direction)
	{
		// Mascarone is already attacking
		if (BlastInit) return;

		BlastStarting = true;

		BlastInit = true;

		if (direction == Vector3.right)
		{
			TargetPosition = new Vector3(StartPosition.x + 0.49f, StartPosition.y, StartPosition.z);
			RunUpPosition = new Vector3(this.transform.position.x - 0.1f, this.transform.position.y, this.transform.position.z);
			CurrentDirection = Vector2.right;
		}
		else if (direction == Vector3.left)
		{
			TargetPosition = new Vector3(StartPosition.x - 0.49f, StartPosition.y, StartPosition.z);
			RunUpPosition = new Vector3(this.transform.position.x + 0.1f, this.transform.position.y, this.transform.position.z);
			CurrentDirection = Vector2.left;
		}
		else if (direction == Vector3.up)
		{
			TargetPosition = new Vector3(StartPosition.x, 0.49f, StartPosition.z);
			RunUpPosition = new Vector3(this.transform.position.x, this.transform.position.y - 0.1f, this.transform.position.z);
			CurrentDirection = Vector2.up;
		}
		else if (direction == Vector3.down)
		{
			TargetPosition = new Vector3(StartPosition.x, StartPosition.y - 0.42f, StartPosition.z);
			RunUpPosition = new Vector3(this.transform.position.x, this.transform.position.y + 0.1f, this.transform.position.z);
			CurrentDirection = Vector2.down;
		}

		StartBlast();
	}

	private void StartBlast()
	{
		StartCoroutine(CoStartBlast());
	}

	/// <summary>
	/// The 0.5-second wait covers the wind-up shake of about 0.22 seconds before the run-up moves
	/// the boss.
	/// </summary>
	private IEnumerator CoStartBlast()
	{
		// Shake
		Shake(0.012f, 0.00055f);

		// Random face
		if (FirstBlast)
		{
			FaceRenderer.sprite = Faces[1];
			FaceOverlay.sprite = FaceOverlays[1];
			LastFace = FaceRenderer.sprite;
		}
		else RandomFace();

		// Play sounds
		LevelManager.PlaySoundAt(return_stomp_sound, this.transform.position, 1.7f, 0.8f);

		// Spawn dust
		Particles2D SmokeParticles = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Mega Dust", typeof(GameObject)), this.transform.position, Quaternion.identity)).GetComponent<Particles2D>();
		SmokeParticles.Begin();

		// Wait
		yield return new WaitForSeconds(0.5f);

		// Start running up towards next phase
		DoRunUp = true;
		BlastStarting = false;

		// Activate danger zone
		DangerZones.left_collider.enabled = CurrentDirection == Vector2.left;
		DangerZones.right_collider.enabled = CurrentDirection == Vector2.right;
		DangerZones.top_collider.enabled = CurrentDirection == Vector2.up;
		DangerZones.bottom_collider.enabled = CurrentDirection == Vector2.down;
		Current_AudioSource.clip = fast_slide_sound;
		Current_AudioSource.pitch = 0.8f;
		Current_AudioSource.Play();
		CheckAndPauseSound();
	}

	// Collisions ----------------------->

	private void OnCollisionStay2D(Collision2D other)
	{
		// Contact player, no attack
		if (other.gameObject.tag == "Player" && Input.GetAxis("Horizontal") == 0.0f && (CurrentDirection != Vector2.down && CurrentDirection != Vector2.left && CurrentDirection != Vector2.right || !DoBlast))
		{
			BraveLordController Bravelord = other.gameObject.GetComponent<BraveLordController>();
			if (Bravelord.Dashing && Bravelord.mascarone_grounded)
			{
				other.transform.parent = null;
			}
			else if (Bravelord.mascarone_grounded)
			{
				other.transform.parent = this.transform;
				// The wall-hit check is skipped while the boss moves vertically.
				if (CurrentDirection == Vector2.down || CurrentDirection == Vector2.up)
				{
					Bravelord.ignore_hitswall = true;
				}
				else
				{
					Bravelord.ignore_hitswall = false;
				}
			}
		}
		else
		{
			other.transform.parent = null;
		}

		// Magnet
		if (other.gameObject.tag == "mega_magnet")
		{
			MegaMagnet megaMagnet = other.gameObject.GetComponent<MegaMagnet>();
			megaMagnet.TouchingMascarone = true;

			// An idle magnet resting above the boss is attached to it, and its physics simulation
			// is turned off.
			if (megaMagnet.idle_time > 0 && other.transform.parent == null)
			{
				if (megaMagnet.transform.position.y > transform.position.y)
				{
					megaMagnet.magnet_rigidbody.simulated = false;
					other.transform.parent = this.transform;
				}
			}
		}
	}

	private void OnCollisionExit2D(Collision2D other)
	{
		// Player exited parent
		if (other.gameObject.tag == "Player")
		{
			other.gameObject.GetComponent<BraveLordController>().ignore_hitswall = false;
			other.transform.parent = null;
		}

		// Magnet
		if (other.gameObject.tag == "mega_magnet")
		{
			MegaMagnet megaMagnet = other.gameObject.GetComponent<MegaMagnet>();
			megaMagnet.TouchingMascarone = false;
		}
	}

	// Shake things ----------------------->

	public void Shake(float intensity = 0.012f, float decay = 0.00035f)
	{
		if (shake_intensity == 0.0f)
		{
			original_position = transform.position;
			shake_intensity = intensity;
			shake_decay = decay;
			InvokeRepeating("DoShaking", 0.001f, 0.01f);
		}
	}

	// --------------------------------
	// Do shaking
	// ---------------
	private void DoShaking()
	{
		if (shake_intensity > 0.0f)
		{
			Vector3 new_position = original_position + UnityEngine.Random.insideUnitSphere * shake_intensity;
			transform.position = new Vector3(new_position.x, new_position.y, transform.position.z);
			// With intensity 0.012 and decay 0.00055, the shake ends after 22 ticks, about 0.22
			// seconds, and puts the boss back at original_position.
			shake_intensity -= shake_decay;
			if (shake_intensity <= 0.0f)
			{
				transform.position = original_position;
				shake_intensity = 0.0f;
				// CancelInvoke with no argument stops every Invoke on this component.
				CancelInvoke();
			}
		}
	}

	/// <summary>
	/// A clip started while time is frozen is paused at once, and AudioPaused makes Update resume
	/// it when time unfreezes.
	/// </summary>
	private void CheckAndPauseSound()
	{
		if (MainSetup.FrozenTime)
		{
			Current_AudioSource.Pause();
			AudioPaused = true;
		}
	}
}
