/*
 * Resets a set of static flags on Awake, records the player's starting transform in Start, and
 * then each frame turns input and those flags into actions. Other code raises requests through
 * statics such as DoExitRoom, DoExitRoomDelayed, TogglePauseTrapsDelayed and SpawnPlayer. Update
 * answers them by starting coroutines that leave the room, flip PauseTraps or instantiate a new
 * player at the recorded start. Leaving runs Update, then ExitLevel, then CoExitLevel, which may
 * stop early to wait for dialogue, menus or rewards and ends by setting ExitRoom.Go. Camera shake
 * also lives in statics: CameraShake seeds it and FixedUpdate decays it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Linq;

public class MainSetup : MonoBehaviour
{
	public KeyCode SystemButton;
	public KeyCode StopTrapsButton;
	public KeyCode BenchmarkButton;

	/// <summary>
	/// Edge latch for the Cancel axis, so one held press fires OnExitAction once; it clears when
	/// the axis reads zero again.
	/// </summary>
	[HideInInspector] public static bool CancelPressed = false;
	/// <summary>
	/// Edge latch for the Exit axis, used the same way as CancelPressed.
	/// </summary>
	[HideInInspector] public static bool ExitPressed = false;

	public GameObject TextDebugger;
	public GameObject FpsDisplay;
	public GameObject PauseDisplay;

	/// <summary>
	/// Captured in Start from the Player-tagged object; CoSpawnBraveLord reuses these three values
	/// for every respawn.
	/// </summary>
	public static Vector3 StartPosition;
	public static Vector3 StartScale;
	public static bool StartFacingRight;

	public SystemMenuController SystemMenu;
	public SystemMenuController OptionsMenu;
	public SystemMenuController HelpMenu;

	public static bool PauseMenuMouseOver;
	public static bool AnySystemMenuOpened;
	public static bool AnySystemMenuAnimating;
	public static bool TipsOpened;

	public static bool SpawnPlayer;
	public static bool DoExitRoom;
	public static bool DoExitRoomFromMenu;
	/// <summary>
	/// Seconds to wait before leaving; any value above 0 also counts as an exit request in
	/// IsExiting and Update.
	/// </summary>
	public static float DoExitRoomDelayed;
	/// <summary>
	/// When above 0, Update starts a pause toggle delayed by this many seconds and resets it to 0
	/// in the same frame.
	/// </summary>
	public static float TogglePauseTrapsDelayed;
	public static bool GotKey;
	public static bool BossBeaten;

	public static bool PauseTraps;
	public static bool FrozenTime;
	public static bool FrozenTimeExit;

	/// <summary>
	/// ShakeIntensity 0 means no shake is running; the camera is put back at CameraOriginalPosition
	/// when the shake ends.
	/// </summary>
	public static Vector3 CameraOriginalPosition;
	public static float CameraShakeDecay;
	public static float ShakeIntensity;

	public static bool Explosion;
	public static bool BenchmarkActivated;
	public static bool RetractSpikes;
	public static bool ShowPauseText;

	InventoryController Inventory;

	/// <summary>
	/// Counts Update frames in which a pending spawn was blocked; it only grows when
	/// spawn_tolerance is above 0, so a tolerance of 0 never triggers BulletBreak.
	/// </summary>
	int spawn_attemps;
	int spawn_tolerance;

	/// <summary>
	/// Statics keep their values across scene loads, so every per-room flag is reset here before
	/// any Start runs.
	/// </summary>
	void Awake()
	{
		PauseMenuMouseOver = false;
		AnySystemMenuOpened = false;
		AnySystemMenuAnimating = false;
		TipsOpened = false;

		SpawnPlayer = false;

		DoExitRoom = false;
		DoExitRoomFromMenu = false;
		DoExitRoomDelayed = 0;
		TogglePauseTrapsDelayed = 0;

		PauseTraps = false;
		FrozenTime = false;
		FrozenTimeExit = false;

		GotKey = false;
		BossBeaten = false;
		Explosion = false;
		BenchmarkActivated = false;
		ShowPauseText = true;
		RetractSpikes = false;

		spawn_attemps = 0;
		spawn_tolerance = 0;
	}

	void Start()
	{
		// PlayerPrefs.GetInt returns 0 for a missing key, so DevMode stays off unless the pref was
		// saved as 1.
		if(!LevelManager.Initialized)
		{
			LevelManager.DevMode = PlayerPrefs.GetInt("DevMode") == 1 ? true : false;
		}

		// Without a Player-tagged object the start statics keep whatever the previous scene left
		// in them.
		GameObject brave_lords = GameObject.FindWithTag("Player");

		if(brave_lords != null)
		{
			StartPosition = brave_lords.transform.position;
			StartScale = brave_lords.transform.localScale;
			StartFacingRight = brave_lords.GetComponent<BraveLordController>().facingRight;
		}

		GameObject inv = GameObject.FindWithTag("inventory");

		if(inv != null)
		{
			Inventory = inv.GetComponent<InventoryController>();
		}

		// The second check runs after this one and wins, so a scene whose name contains both
		// "Archer" and "xN" gets 250, not 200.
		if(LevelManager.CurrentRoomType == RoomTypes.Passage || LevelManager.SceneNameContains("xN") || LevelManager.SceneNameContains("Nx"))
		{
			spawn_tolerance = 200;
		}

		if(LevelManager.SceneNameContains("Archer") || LevelManager.SceneNameContains("Siren"))
		{
			spawn_tolerance = 250;
		}

		if(LevelManager.SceneNameContains("Intro") || LevelManager.SceneNameContains("Palace_Lab"))
		{
			ShowPauseText = false;
		}
	}

	public static bool IsExiting()
	{
		return DoExitRoomFromMenu || DoExitRoom || DoExitRoomDelayed > 0;
	}

	void ExitLevel(bool key_pressed)
	{
		StartCoroutine(CoExitLevel(key_pressed));
	}

	/// <summary>
	/// key_pressed carries DoExitRoomFromMenu. A menu exit cancels any pending delay, except in a
	/// shop while shop text runs. Each guard below that yields early leaves the request flags set,
	/// and Update starts this coroutine again on the next frame.
	/// </summary>
	IEnumerator CoExitLevel(bool key_pressed)
	{
		if(key_pressed)
		{
			if(LevelManager.CurrentRoomType != RoomTypes.Shop || !DialogueController.ShopTextRunning)
			{
				DoExitRoomDelayed = 0;
			}
		}

		// A delayed exit during shop text only asks the dialogue to close; a later retry finds the
		// text gone.
		if(DoExitRoomDelayed > 0 && DialogueController.ShopTextRunning)
		{
			DialogueController.CloseShopDiag = true;
			yield break;
		}

		if(DoExitRoomDelayed > 0 && AnySystemMenuOpened)
		{
			yield break;
		}

		// A delayed exit without the key and not from the menu waits while dialogue starts or
		// runs, or while any reward-tagged object remains.
		if(DoExitRoomDelayed > 0 && !GotKey && !key_pressed)
		{
			if(DialogueController.Init || DialogueController.Running || GameObject.FindGameObjectsWithTag("reward").Length > 0)
			{
				yield break;
			}
		}

		// The room's end dialogue plays once. Clearing both the delay and CurrentRoomEndDiag keeps
		// this branch from matching on the retry that follows.
		if(DoExitRoomDelayed > 0 && !DialogueController.Skip_ED && LevelManager.CurrentRoomEndDiag != null && LevelManager.CurrentRoomEndDiag.Length > 0)
		{
			DoExitRoomDelayed = 0;

			if(LevelManager.CurrentRoomType == RoomTypes.Shop)
			{
				yield return new WaitForSeconds(0.3f);

				DialogueController.RunTextAndEnd(LevelManager.CurrentRoomEndDiag, 0);
			}
			else
			{
				DialogueController.RunTextAndEnd(LevelManager.CurrentRoomEndDiag);
			}

			LevelManager.CurrentRoomEndDiag = string.Empty;

			yield break;
		}

		if(DoExitRoomDelayed > 0)
		{
			// A menu opened during the wait cancels this pass; the delay stays set, so a later
			// pass waits again.
			yield return new WaitForSeconds(DoExitRoomDelayed);

			if(AnySystemMenuOpened)
			{
				yield break;
			}

			DoExitRoomDelayed = 0;
		}

		// Teardown runs only once every guard above has passed, and setting ExitRoom.Go comes
		// last.
		GetComponent<GUISetup>().Close();

		TextDebugger.SetActive(false);
		FpsDisplay.SetActive(false);

		// The rank is saved only when leaving the Intro room by a non-menu exit.
		if(LevelManager.CurrentRoomType == RoomTypes.Intro && !key_pressed)
		{
			LevelManager.SaveRank();
		}

		DialogueController.Running = false;

		ExitRoom.Go = true;
	}

	/// <summary>
	/// Covers four tags, including reset_menu, which CloseSystemMenus skips, and calls ForceClose
	/// only on menus that report Opened.
	/// </summary>
	public static void ForceCloseSystemMenus()
	{
		var SystemMenus = GameObject.FindGameObjectsWithTag("system_menu");
		var OptionsMenus = GameObject.FindGameObjectsWithTag("options_menu");
		var ResetMenus = GameObject.FindGameObjectsWithTag("reset_menu");
		var HelpMenus = GameObject.FindGameObjectsWithTag("help_menu");

		var Menus = SystemMenus.Concat(OptionsMenus).Concat(ResetMenus).Concat(HelpMenus).ToArray();

		foreach(GameObject MenuGO in Menus)
		{
			var Menu = MenuGO.GetComponent<SystemMenuController>();

			if(Menu != null)
			{
				if(Menu.Opened)
				{
					Menu.ForceClose();
				}
			}
		}
	}

	/// <summary>
	/// The system menu uses Close, while options and help use CloseAndKeepBlanket; objects without
	/// a SystemMenuController are skipped.
	/// </summary>
	public static void CloseSystemMenus()
	{
		var SystemMenus = GameObject.FindGameObjectsWithTag("system_menu");

		foreach(GameObject SystemMenuGO in SystemMenus)
		{
			var SystemMenu = SystemMenuGO.GetComponent<SystemMenuController>();

			if(SystemMenu != null)
			{
				if(SystemMenu.Opened)
				{
					SystemMenu.Close();
				}
			}
		}

		var OptionsMenus = GameObject.FindGameObjectsWithTag("options_menu");

		foreach(GameObject OptionsMenuGO in OptionsMenus)
		{
			var OptionsMenu = OptionsMenuGO.GetComponent<SystemMenuController>();

			if(OptionsMenu != null)
			{
				if(OptionsMenu.Opened)
				{
					OptionsMenu.CloseAndKeepBlanket();
				}
			}
		}

		var HelpMenus = GameObject.FindGameObjectsWithTag("help_menu");

		foreach(GameObject HelpMenuGO in HelpMenus)
		{
			var HelpMenu = HelpMenuGO.GetComponent<SystemMenuController>();

			if(HelpMenu != null)
			{
				if(HelpMenu.Opened)
				{
					HelpMenu.CloseAndKeepBlanket();
				}
			}
		}
	}

	void TogglePause()
	{
		TogglePause(0);
	}

	void TogglePause(float delay)
	{
		StartCoroutine(CoTogglePause(delay));
	}

	/// <summary>
	/// With a delay of 0 the flip happens in the same frame the coroutine starts.
	/// </summary>
	IEnumerator CoTogglePause(float delay)
	{
		if(delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		PauseTraps = !PauseTraps;
	}

	/// <summary>
	/// StaticCoroutine lets this static method run a coroutine. A shake already running
	/// (ShakeIntensity not 0) is not restarted or strengthened, but Explosion is still raised for
	/// 0.35 s.
	/// </summary>
	public static void CameraShake(float intensity, float decay, bool DoExplosion = false)
	{
		StaticCoroutine.DoCoroutine(CoCameraShake(intensity, decay, DoExplosion));
	}

	static IEnumerator CoCameraShake(float intensity, float decay, bool DoExplosion)
	{
		Explosion = DoExplosion;

		if(ShakeIntensity == 0)
		{
			CameraOriginalPosition = Camera.main.transform.position;
			ShakeIntensity = intensity;
			CameraShakeDecay = decay;
		}

		yield return new WaitForSeconds(0.35f);

		Explosion = false;
	}

	/// <summary>
	/// Raises BenchmarkActivated for about 0.1 s so other code can see a one-off pulse.
	/// </summary>
	IEnumerator BenchmarkActivate()
	{
		BenchmarkActivated = true;

		yield return new WaitForSeconds(0.1f);

		BenchmarkActivated = false;
	}

	/// <summary>
	/// Closes the innermost menu first: options, then help, otherwise it toggles the system menu;
	/// the Credits scene ignores it.
	/// </summary>
	void OnExitAction()
	{
		if(SceneManager.GetActiveScene().name != "Credits")
		{
			if(OptionsMenu.Opened)
			{
				OptionsMenu.Toggle();
			}
			else if(HelpMenu.Opened)
			{
				HelpMenu.Toggle();
			}
			else
			{
				SystemMenu.Toggle();
			}
		}
	}

	/// <summary>
	/// Example: intensity 0.1 and decay 0.01 subtract 0.035 per step, giving 0.1, 0.065 and 0.03.
	/// The next value, -0.005, snaps the camera back and stores 0.
	/// </summary>
	void FixedUpdate()
	{
		if(ShakeIntensity > 0)
		{
			Camera.main.transform.position = CameraOriginalPosition + Random.insideUnitSphere * ShakeIntensity;
			ShakeIntensity -= CameraShakeDecay * 3.5f;

			if(ShakeIntensity <= 0)
			{
				Camera.main.transform.position = CameraOriginalPosition;
				ShakeIntensity = 0;
			}
		}
	}

	void Update()
	{
		// Frozen time leaves the pause display as it is. With ShowPauseText off, the display stays
		// hidden while paused.
		if(!FrozenTime)
		{
			if(!ShowPauseText && PauseTraps)
			{
				PauseDisplay.SetActive(false);
			}
			else if(PauseDisplay.activeSelf != PauseTraps)
			{
				PauseDisplay.SetActive(PauseTraps);
			}
		}

		// The Exit axis is read only with the inventory closed, no curse message, no overlay, and
		// outside the ending, credits and lab scenes.
		if(Inventory == null || !Inventory.Opened)
		{
			if(!CurseController.CursedMessageVisible)
			{
				if(!LevelManager.SteamOverlayActivated)
				{
					if(!LevelManager.SceneNameContains("Ending_Intro") && !LevelManager.SceneNameContains("EndCredits") && !LevelManager.SceneNameContains("Palace_Lab"))
					{
						float exit = Input.GetAxis("Exit");

						if(exit != 0 && !ExitPressed)
						{
							OnExitAction();
							ExitPressed = true;
						}
						else if(exit == 0 && ExitPressed)
						{
							ExitPressed = false;
						}
					}
				}
			}
		}

		if(DoExitRoomFromMenu || DoExitRoom || DoExitRoomDelayed > 0)
		{
			// A shop exit with no delay gets a 0.2 s delay once OP_Read is set, if dialogue is
			// idle or shop text is running.
			if(DoExitRoomDelayed == 0 && LevelManager.CurrentRoomType == RoomTypes.Shop)
			{
				if(!DialogueController.Running || DialogueController.ShopTextRunning)
				{
					if(DialogueController.OP_Read)
					{
						DoExitRoomDelayed = 0.2f;
					}
				}
			}

			// DoExitRoomFromMenu is passed and then cleared, so a menu exit counts as a key press
			// on one pass only; DoExitRoom is not cleared here.
			ExitLevel(DoExitRoomFromMenu);
			DoExitRoomFromMenu = false;
		}

		if(AnySystemMenuOpened)
		{
			// Cancel is ignored while a menu animates.
			if(!AnySystemMenuAnimating)
			{
				if(!LevelManager.SteamOverlayActivated)
				{
					float cancel = Input.GetAxis("Cancel");

					if(cancel != 0 && !CancelPressed)
					{
						OnExitAction();

						CancelPressed = true;
					}
					else if(cancel == 0 && CancelPressed)
					{
						CancelPressed = false;
					}
				}
			}
		}

		if(TogglePauseTrapsDelayed > 0)
		{
			TogglePause(TogglePauseTrapsDelayed);
			TogglePauseTrapsDelayed = 0;
		}
			
		if(LevelManager.DevMode == true)
		{
			if(Input.GetKeyUp(SystemButton))
			{
				if(SceneManager.GetActiveScene().name != "Ending_Intro")
				{
					ToggleGUI();
				}
			}

			// Turning the editor on also opens the GUI if it is hidden and focuses the input.
			if(Input.GetKeyUp(GetComponent<GUISetup>().EditorButton))
			{
				if(!GetComponent<GUISetup>().enabled) ToggleGUI();

				GUISetup.editor_enabled = !GUISetup.editor_enabled;
				if(GUISetup.editor_enabled) GUISetup.focus_input = true;
			}

			if(Input.GetKeyUp(GetComponent<GUISetup>().RunEditorButton))
			{
				if(GUISetup.editor_enabled)
				{
					GUISetup.run_editor = !GUISetup.run_editor;

					if(!GUISetup.run_editor)
					{
						GUISetup.focus_input = true;
					}
				}
			}

			// Each of these keys inserts one pattern character, only while the editor is enabled.
			if(Input.GetKeyUp(GetComponent<GUISetup>().PauseButton_05))
			{
				if(GUISetup.editor_enabled)
				{
					GUISetup.InsertPatternText("-");
				}
			}

			if(Input.GetKeyUp(GetComponent<GUISetup>().PauseButton_025))
			{
				if(GUISetup.editor_enabled)
				{
					GUISetup.InsertPatternText(".");
				}
			}

			if(Input.GetKeyUp(GetComponent<GUISetup>().PauseButton_01))
			{
				if(GUISetup.editor_enabled)
				{
					GUISetup.InsertPatternText(",");
				}
			}

			if(Input.GetKeyUp(StopTrapsButton))
			{
				if(!DialogueController.Running)
				{
					TogglePause();
				}
			}

			if(Input.GetKeyUp(BenchmarkButton))
			{
				if(GetComponent<GUISetup>().enabled)
				{
					GUISetup.benchmark_enabled = !GUISetup.benchmark_enabled;

					if(GUISetup.benchmark_enabled)
					{
						StartCoroutine(BenchmarkActivate());
					}
				}
			}
		}

		// The loop reads Bullet_Trap from every platform's parent; one closing platform blocks the
		// spawn.
		if(SpawnPlayer)
		{
			var closing_walls = GameObject.FindGameObjectsWithTag("platform");

			var platform_checker = true;

			foreach(var closing_wall in closing_walls)
			{
				if(closing_wall.transform.parent.GetComponent<Bullet_Trap>().PlatformClosing)
				{
					platform_checker = false;
				}
			}

			var can_spawn = 
				!AnySystemMenuOpened &&
				GameObject.FindGameObjectsWithTag("bullet").Length <= 0 &&
				GameObject.FindGameObjectsWithTag("flame_area").Length <= 0 &&
				platform_checker &&
				GameObject.FindGameObjectsWithTag("spike").Length <= 0;

			// Beyond can_spawn, the spawn also needs the editor running, a room that is not
			// Regular, Boss or Passage, or a Curse pref below CurseController.MaxAmount. A Regular
			// room at the curse maximum never spawns.
			if(can_spawn &&
				(GUISetup.run_editor ||
					(LevelManager.CurrentRoomType != RoomTypes.Regular &&
					LevelManager.CurrentRoomType != RoomTypes.Boss &&
					LevelManager.CurrentRoomType != RoomTypes.Passage) ||
					PlayerPrefs.GetInt("Curse") < CurseController.MaxAmount)
			)
			{
				SpawnBraveLord();

				spawn_attemps = 0;
			}
			else
			{
				if(spawn_tolerance > 0)
				{
					spawn_attemps += 1;
				}
			}

			// In a passage with tolerance 200, the 201st blocked frame fires BulletBreak. It fires
			// again on every blocked frame after that, until a spawn resets the count.
			if(spawn_tolerance > 0 && spawn_attemps > spawn_tolerance)
			{
				BulletBreak();
			}
		}
	}

	void BulletBreak()
	{
		StartCoroutine(CoBulletBreak());
	}

	/// <summary>
	/// Raises Explosion for about 0.1 s.
	/// </summary>
	static IEnumerator CoBulletBreak()
	{
		Explosion = true;

		yield return new WaitForSeconds(0.1f);

		Explosion = false;
	}

	/// <summary>
	/// The debug text and FPS display flip on their own, so they stay in step with GUISetup only if
	/// they started in step. Outside the editor the cursor follows GUISetup's enabled state.
	/// </summary>
	public void ToggleGUI()
	{
		GetComponent<GUISetup>().Toggle();

		TextDebugger.SetActive(!TextDebugger.activeSelf);
		FpsDisplay.SetActive(!FpsDisplay.activeSelf);

		if(!Application.isEditor)
		{
			Cursor.visible = GetComponent<GUISetup>().enabled;
		}
	}

	void SpawnBraveLord()
	{
		StartCoroutine(CoSpawnBraveLord());
	}

	IEnumerator CoSpawnBraveLord()
	{
		// Cleared before the wait so the next Update cannot start a second spawn.
		SpawnPlayer = false;

		if(LevelManager.CurrentRoomType == RoomTypes.Passage)
		{
			yield return new WaitForSeconds(0.8f);
		}

		// Loads the prefab from Resources and applies the scale and facing recorded in Start.
		GameObject brave_lord = Instantiate(Resources.Load("Prefabs/BraveLord") as GameObject, StartPosition, Quaternion.identity);

		brave_lord.transform.localScale = StartScale;
		brave_lord.GetComponent<BraveLordController>().facingRight = StartFacingRight;
	}
}
