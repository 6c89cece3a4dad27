/*
 * Fits the main, UI and optional timeless cameras to a pixel scale chosen from screen width or a
 * custom units-per-pixel value. It also keeps static screen-mode state loaded from PlayerPrefs.
 * Start sets the frame rate, reapplies the saved window size and takes the background colour from
 * a scene sprite. Update cycles a dev-mode FPS cap and UI hiding, and on Left Alt release compares
 * the real fullscreen state with the preference. Every mode change calls Screen.SetResolution and
 * then reloads the active scene, so Awake recomputes the scale, while JustRefreshedScreen is held
 * true for one second.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class CamerasInit : MonoBehaviour
{
	// Resolution hardcoded numbers
	public static float CameraFix = 0.002f;
	// -1 means default custom UPP setting (not custom)
	public static float CustomUnitsPerPixel = -1;
	// Resolution related numbers
	public static float UnitsPerPixel_Base = 0.0033333334f;
	public static float UnitsPerPixel_Medium = 0.0025f;
	public static float UnitsPerPixel_Large = 0.002f;
	public static float UnitsPerPixel_XL = 0.0014285714f;
	public static float UnitsPerPixel_XXL = 0.001f;
	// Cameras
	public GameObject MainCamera;
	public Camera UICameraLowest;
	public Camera UICameraHighest;
	public Camera TimelessCamera;
	public GameObject SceneBG;
	private static int FPS = 0;
	[HideInInspector]
	public static bool HideUI = false;
	public KeyCode FPSLimiterButton;
	public KeyCode HideUIButton;
	public static bool ScreenWindowed;
	public static bool RegularFullScreen;
	public static float UnitsPerPixel;
	public static float Multiplier;
	public static bool Pref_Fullscreen;
	public static Vector2 Pref_Resolution;
	public static bool JustRefreshedScreen = false;

	public static void UpdateCurrentUnitsPerPixel(float value)
	{
		// The argument is pixels per unit and is stored inverted; 400 becomes 0.0025, and 0 gives
		// positive infinity.
		CustomUnitsPerPixel = 1/value;
	}

	void Awake()
	{
		transform.position = Vector3.zero;

		if (CustomUnitsPerPixel == -1)
		{
			UnitsPerPixel = UnitsPerPixel_Base;
			// The width checks cascade with later ones overriding: up to 960 gives base (300), 961
			// to 1366 gives medium (400), up to 1920 large (500), up to 2560 XL (700), and wider
			// gives XXL (1000).
			if (Screen.width > 960 && Screen.width <= 1366)
				UnitsPerPixel = UnitsPerPixel_Medium;
			if (Screen.width > 1366)
				UnitsPerPixel = UnitsPerPixel_Large;
			if (Screen.width > 1920)
				UnitsPerPixel = UnitsPerPixel_XL;
			if (Screen.width > 2560)
				UnitsPerPixel = UnitsPerPixel_XXL;
		}
		else
		{
			UnitsPerPixel = CustomUnitsPerPixel;
		}

		// Multiplier is the scale relative to base, e.g. large gives round(500)/round(300), about
		// 1.667.
		Multiplier = Mathf.Round(1/UnitsPerPixel)/Mathf.Round(1/UnitsPerPixel_Base);

		MainCamera.SetActive(true);
		// Orthographic size is half the view height in units, so a 1080-pixel-high screen at 0.002
		// gives 1.08.
		Camera.main.orthographicSize = (Screen.height/2f)*UnitsPerPixel;
		CameraFix = Mathf.Round(1/UnitsPerPixel) == 500 ? 0.0025f : 0.002f;
		Camera.main.transform.position = new Vector3(CameraFix, CameraFix, -10);
		// The UI cameras copy the main camera's freshly set size and position so their views line
		// up with it.
		UICameraLowest.orthographicSize = Camera.main.orthographicSize;
		UICameraLowest.transform.position = Camera.main.transform.position;
		UICameraHighest.orthographicSize = Camera.main.orthographicSize;
		UICameraHighest.transform.position = Camera.main.transform.position;

		if (TimelessCamera != null)
		{
			TimelessCamera.orthographicSize = Camera.main.orthographicSize;
			TimelessCamera.transform.position = Camera.main.transform.position;
		}

		ScreenWindowed = Screen.fullScreen ? false : true;

		LoadScreenSettings();
	}

	IEnumerator Start ()
	{
		// vSync is turned off so that targetFrameRate takes effect.
		QualitySettings.vSyncCount = 0; // Use FPS limiter instead
		Application.targetFrameRate = 200;
		JustRefreshedScreen = false;

		if (LevelManager.DevMode)
		{
			// The static FPS survives scene reloads, so the first run records 200 and later runs
			// restore the dev-chosen cap.
			if (FPS == 0)
				FPS = Application.targetFrameRate;
			else
				Application.targetFrameRate = FPS;
		}

		Resolution[] resolutions = Screen.resolutions;
		// The last entry of Screen.resolutions is taken as the maximum width; an empty array would
		// throw here.
		int max_width = resolutions[resolutions.Length-1].width;

		// The saved window size is reapplied only when windowed, outside the editor, not already
		// matching in width, and not wider than the maximum.
		if (Screen.width != Pref_Resolution.x && Pref_Resolution.x <= max_width && !Screen.fullScreen && !Application.isEditor)
			RefreshScreen(false);

		if (SceneBG != null)
		{
			Camera.main.backgroundColor = SceneBG.GetComponent<SpriteRenderer>().color;
			Destroy(SceneBG);
		}

		if (LevelManager.FirstSceneLoaded)
		{
			yield return new WaitForSeconds(0.35f);
			CheckFullScreen();
		}
	}

	void Update()
	{
		if (LevelManager.DevMode)
		{
			// Never let it accidentally go unlimited unless specified
			if (Application.targetFrameRate != FPS)
			{
				Application.targetFrameRate = FPS;
			}
	
			if (Input.GetKeyUp(FPSLimiterButton))
			{
				// Each press steps the cap 200 to 30 to 60 to 200, and an unset 0 also jumps to
				// 200.
				if (FPS == 200)
					FPS = 30;
				else if (FPS == 30)
					FPS = 60;
				else if (FPS == 0 || FPS == 60)
					FPS = 200;
			}
	
			if (Input.GetKeyUp(HideUIButton))
			{
				// Menus are looked up by tag on each press, and any that are missing are skipped.
				GameObject menu_loot = GameObject.FindWithTag("menu_loot");
				GameObject menu_inventory = GameObject.FindWithTag("menu_inventory");
				GameObject menu_hourglass = GameObject.FindWithTag("menu_hourglass");
	
				HideUI = !HideUI;
	
				if (HideUI)
				{
					if (menu_loot != null) menu_loot.GetComponent<MenuTop>().Hide();
					if (menu_inventory != null) menu_inventory.GetComponent<MenuTop>().Hide();
					if (menu_hourglass != null) menu_hourglass.GetComponent<MenuTop>().Hide();
				}
				else
				{
					if (menu_loot != null) menu_loot.GetComponent<MenuTop>().UnHide();
					if (menu_inventory != null) menu_inventory.GetComponent<MenuTop>().UnHide();
					if (menu_hourglass != null) menu_hourglass.GetComponent<MenuTop>().UnHide();
				}
			}
		}

		if (Input.GetKeyUp(KeyCode.LeftAlt))
			CheckFullScreen();
	}

	public static void LoadScreenSettings()
    {
		// A missing key means windowed; only a stored 1 means fullscreen.
		if (PlayerPrefs.HasKey("Option_Fullscreen"))
			Pref_Fullscreen = PlayerPrefs.GetInt("Option_Fullscreen") == 1 ? true : false;
		else
			Pref_Fullscreen = false;

		if (PlayerPrefs.HasKey("Option_WindowSize"))
		{
			// Indices 0 to 4 select a size; any other stored value leaves Pref_Resolution as it
			// was.
			switch (PlayerPrefs.GetInt("Option_WindowSize"))
			{
				case 0:
					Pref_Resolution = new Vector2(960, 600);
				break;
				case 1:
					Pref_Resolution = new Vector2(1280, 720);
				break;
				case 2:
					Pref_Resolution = new Vector2(1920, 1080);
				break;
				case 3:
					Pref_Resolution = new Vector2(2560, 1440);
				break;
				case 4:
					Pref_Resolution = new Vector2(3840, 2160);
				break;
			}
		}
		else
			Pref_Resolution = new Vector2(960, 600);
	}

	public static void SetRes(int width, int height, bool fullscreen)
    {
		Screen.SetResolution(width, height, fullscreen);
	}

	public static void RefreshScreen(bool quickfade = false)
    {
		if (Pref_Fullscreen)
		{
			SetRes(99999, 99999, true);
			RegularFullScreen = true;
		}
		else
		{
			SetRes((int)Pref_Resolution.x, (int)Pref_Resolution.y, false);
			RegularFullScreen = false;
		}

		// StartCoroutine needs a MonoBehaviour instance, so this static method goes through
		// StaticCoroutine. Reloading by build index then reruns Awake with the new screen size.
		EnterPlace.QuickFade = quickfade;
		StaticCoroutine.DoCoroutine(RefreshTimeout());
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

	private static void SetFullScreen()
    {
        SetRes(99999, 99999, true);
        RegularFullScreen = true;
		StaticCoroutine.DoCoroutine(RefreshTimeout());
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

	private static void SetWindowed()
    {
		// Windowed mode here always uses 960x600 rather than Pref_Resolution.
		SetRes(960, 600, false);
		RegularFullScreen = false;
		StaticCoroutine.DoCoroutine(RefreshTimeout());
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

	private static IEnumerator RefreshTimeout()
    {
		// Other code can read this flag to tell that the scene was just reloaded for a screen
		// change.
		JustRefreshedScreen = true;
		yield return new WaitForSeconds(1f);
		JustRefreshedScreen = false;
	}

    private void CheckFullScreen()
    {
		// ALT+ENTER REACTION TCHECK (we need some delay to start with Unity's fullscreen, avoiding the bars on top and bottom)
		if (!Screen.fullScreen && Pref_Fullscreen)
        {
			// The custom scale is cleared so that the reloaded scene picks the scale from width
			// again. The new preference is saved before the refresh.
			CustomUnitsPerPixel = -1;
			Pref_Fullscreen = false;
			PlayerPrefs.SetInt("Option_Fullscreen", 0);
			RefreshScreen(true);
        }
        else if (Screen.fullScreen && !Pref_Fullscreen)
        {
			CustomUnitsPerPixel = -1;
			Pref_Fullscreen = true;
			PlayerPrefs.SetInt("Option_Fullscreen", 1);
			RefreshScreen(true);
        }
	}

	public static int GetUPP ()
	{
		// Exact float equality works because UnitsPerPixel is assigned directly from these same
		// fields.
		if (UnitsPerPixel == UnitsPerPixel_Base) return 300;
		if (UnitsPerPixel == UnitsPerPixel_Medium) return 400;
		if (UnitsPerPixel == UnitsPerPixel_Large) return 500;
        if (UnitsPerPixel == UnitsPerPixel_XL) return 700;
        if (UnitsPerPixel == UnitsPerPixel_XXL) return 1000;

		// A custom scale is turned back into pixels per unit, rounded to the nearest whole number.
		return Mathf.RoundToInt(1/UnitsPerPixel);
	}
}
