/*
 * Drives scene changes for the whole game: any code calls the static Goto to ask for a
 * destination, and Update on the active instance carries it out. Update picks background music and
 * then either starts a shape-wipe coroutine that loads the scene when the wipe finishes, or runs a
 * FadeInOut fade over several frames and loads once the fade is fully opaque. The static
 * DestinationScene, Fading and WipeInProgress values are shared across instances and reset in
 * Awake. While a request, a wipe or a fade is pending, Goto ignores new requests.
 */
using UnityEngine;
using System.Collections; 
using UnityEngine.SceneManagement;

/// Implements a generic(?) way to load a new scene

public class EnterPlace : MonoBehaviour
{
	/// <summary>
	/// Pending request; None means idle, and any other value is handled by the next Update.
	/// </summary>
	public static SceneType DestinationScene = SceneType.None;

	public Camera camera1, camera2;
	public float wipeTime = 0.3f;
	public float rotateAmount = 360.0f;
	public Mesh[] shapeMesh;
	private FadeInOut FadeScript;
	private BGM BackgroundMusic;

	public static bool QuickFade;
	private static bool Fading;
	private static bool WipeInProgress;

	void Awake ()
	{
		DestinationScene = SceneType.None;
		Fading = false;
		WipeInProgress = false;
		FadeScript = GetComponent<FadeInOut>();
		// Without an object tagged "bgm" this stays null and PlaySong does nothing.
		BackgroundMusic = GameObject.FindWithTag("bgm") ? GameObject.FindWithTag("bgm").GetComponent<BGM>() : null;
	}

	public static void Goto(SceneType scene_type)
	{
		// The first request wins; later calls are dropped until Update clears the slot and no wipe
		// or fade is running.
		if (DestinationScene == SceneType.None && !WipeInProgress && !Fading) DestinationScene = scene_type;
	}

	void PlaySong (Songs song)
	{
		if (BackgroundMusic != null) BackgroundMusic.SwitchToSong(song);
	}

	void Update ()
	{
		if (DestinationScene != SceneType.None)
		{
			string CurrentSceneName = SceneManager.GetActiveScene().name;
			switch (DestinationScene)
			{
				case SceneType.Room:
					// Entering a room resets the destination world and room numbers to 0 before
					// the music is chosen.
					LevelManager.DestinationWorldNumber = 0;
					LevelManager.DestinationRoomNumber = 0;
					string room_scheme = LevelManager.CurrentRoomScheme;
					string room_id = LevelManager.CurrentRoomID;
					// The first match wins and a boss room takes priority over any scheme; for
					// example, a "Forge" scheme plays Forge in room "4_1" or a shop and Forge_Lava
					// elsewhere, and a scheme matching none keeps the current song.
					if (LevelManager.CurrentRoomType == RoomTypes.Boss) PlaySong(Songs.Boss);
					else if (room_scheme.Contains("Curse")) PlaySong(Songs.Curse);
					else if (room_scheme.Contains("Cellars") || room_scheme.Contains("Intro")) PlaySong(Songs.Cellars);
					else if (room_scheme.Contains("Castle")) PlaySong(Songs.Castle);
					else if (room_scheme.Contains("Garden")) PlaySong(Songs.Garden);
					else if (room_scheme.Contains("Forge"))
					{
						if (room_id == "4_1" || LevelManager.CurrentRoomType == RoomTypes.Shop) PlaySong(Songs.Forge);
						else PlaySong(Songs.Forge_Lava);
					}
					else if (room_scheme.Contains("Palace")) PlaySong(Songs.Palace);

					WipeTo(ZoomType.Shrink, SceneType.Room);
					break;
				case SceneType.World:
					// Outside the title and intro scenes the fade takes several frames: the first
					// frame enables the fade at speed 4, and later frames wait for alpha to reach
					// 1 before LoadWorld runs, while QuickFade loads at once.
					if (CurrentSceneName != "Title" && CurrentSceneName != "Start_Intro" && CurrentSceneName != "Ending_Intro")
					{
						Fading = true;
						if (!FadeScript.enabled && !QuickFade)
						{
							FadeScript.enabled = true;
							FadeScript.fadeSpeed = 4;
							FadeScript.fadeOut();
						}
						else if (Fading && FadeScript.enabled && FadeScript.alpha == 1 || QuickFade)
							LoadWorld();
					}
					else
					{
						if (CurrentSceneName == "Title") PlaySong(Songs.Overworld);
						WipeTo(ZoomType.Shrink, SceneType.World);
					}
					break;
				case SceneType.ScreenRefresh:
					CamerasInit.LoadScreenSettings();
					CamerasInit.RefreshScreen(true);
					break;
				case SceneType.Title:
					if (CurrentSceneName != "Credits" && CurrentSceneName != "EndCredits")
						PlaySong(Songs.Title);

					// Splash scenes fade to Title the same way at speed 2; every other scene
					// wipes.
					if (CurrentSceneName.Contains("Splash"))
					{
						Fading = true;
						if (!FadeScript.enabled && !QuickFade)
						{
							FadeScript.enabled = true;
							FadeScript.fadeSpeed = 2;
							FadeScript.fadeOut();
						}
						else if (Fading && FadeScript.enabled && FadeScript.alpha == 1 || QuickFade)
						{
							Fading = false;
							SceneManager.LoadScene("Title");
						}
					}
					else WipeTo(ZoomType.Shrink, SceneType.Title);
					break;
				case SceneType.Credits:
					WipeTo(ZoomType.Shrink, SceneType.Credits);
					break;
				case SceneType.EndCredits:
					PlaySong(Songs.Title);
					WipeTo(ZoomType.Shrink, SceneType.EndCredits);
					break;
				case SceneType.FirstIntro:
					PlaySong(Songs.Intro);
					WipeTo(ZoomType.Shrink, SceneType.FirstIntro);
					break;
				case SceneType.EndingIntro:
					WipeTo(ZoomType.Shrink, SceneType.EndingIntro);
					break;
				case SceneType.EndingLab:
					LoadLabLevel();
					PlaySong(Songs.Palace);
					WipeTo(ZoomType.Shrink, SceneType.EndingLab);
					break;
			}
			// && binds tighter than ||, so the request is cleared when the scene is not a splash
			// and the target is neither World nor ScreenRefresh, or when no fade is running; a
			// World fade keeps the request alive until LoadWorld clears Fading.
			if (!CurrentSceneName.Contains("Splash") && DestinationScene != SceneType.World && DestinationScene != SceneType.ScreenRefresh || !Fading)
				DestinationScene = SceneType.None;
		}
	}

	/// <summary>
	/// Saves the world number and loads its scene, padded to three digits: world 2 gives
	/// "World_002".
	/// </summary>
	private void LoadWorld()
	{
		PlayerPrefs.SetInt("CurrentWorld", LevelManager.DestinationWorldNumber);
		Fading = false;
		SceneManager.LoadScene("World_" + LevelManager.DestinationWorldNumber.ToString("D" + 3));
	}

	/// <summary>
	/// Fills LevelManager with the lab room's scheme, its type (regular, intro or passage; any
	/// other value leaves the type unchanged) and its easy-difficulty opening and ending dialogue
	/// with tabs removed, so the room scene has data to build from.
	/// </summary>
	private void LoadLabLevel()
	{
		TextAsset xmlObj = Resources.Load("Room Data/Ending_Lab") as TextAsset;
		XmlReader xmlReader = new XmlReader(xmlObj.text);
		while (xmlReader.Read())
		{
			if (xmlReader.tagName == "room" && xmlReader.isOpeningTag)
			{
				while(xmlReader.Read("room"))
				{
					if (xmlReader.tagName == "scheme" && xmlReader.isOpeningTag) 
					{
						LevelManager.CurrentRoomScheme = xmlReader.content;
					}
					if (xmlReader.tagName == "type" && xmlReader.isOpeningTag)
					{
						switch (xmlReader.content)
						{
							case "regular":
								LevelManager.CurrentRoomType = RoomTypes.Regular;
								break;
							case "intro":
								LevelManager.CurrentRoomType = RoomTypes.Intro;
								break;
							case "passage":
								LevelManager.CurrentRoomType = RoomTypes.Passage;
								break;
						}
					}
				}
			}
			if (xmlReader.tagName == "dialogues" && xmlReader.isOpeningTag)
			{
				while(xmlReader.Read("dialogues"))
				{
					if (xmlReader.tagName == "easy" && xmlReader.isOpeningTag)
					{
						while (xmlReader.Read("easy"))
						{
							if (xmlReader.tagName == "opening" && xmlReader.isOpeningTag)
								LevelManager.CurrentRoomStartDiag = xmlReader.content.Replace("\t", string.Empty);
							if (xmlReader.tagName == "ending" && xmlReader.isOpeningTag)
								LevelManager.CurrentRoomEndDiag = xmlReader.content.Replace("\t", string.Empty);
						}
					}
				}
			}
		}
	}

	void WipeTo(ZoomType zoom, SceneType WipeDestination) { StartCoroutine(CoWipeTo (zoom, WipeDestination)); }
	/// <summary>
	/// WipeInProgress blocks Goto for the whole wipe; camera2 keeps its x and z and is placed at
	/// camera1's y times 10000 before the wipe runs with the first mesh.
	/// </summary>
	private IEnumerator CoWipeTo(ZoomType zoom, SceneType WipeDestination) {
		WipeInProgress = true;
		camera2.gameObject.transform.position = new Vector3(camera2.gameObject.transform.position.x, 
															camera1.gameObject.transform.position.y * 10000,
															camera2.gameObject.transform.position.z);
		yield return StartCoroutine(ScreenWipe.use.ShapeWipe(camera1,camera2,wipeTime,zoom,shapeMesh[0],rotateAmount));
		WipeInProgress = false;
		switch (WipeDestination) 
		{
			// Room and EndingLab both load "Generic_Room"; a ScreenRefresh request never reaches
			// this switch.
			case SceneType.World: LoadWorld(); break;
			case SceneType.Title: SceneManager.LoadScene("Title"); break;
			case SceneType.Credits: SceneManager.LoadScene("Credits"); break;
			case SceneType.FirstIntro: SceneManager.LoadScene("Start_Intro"); break;
			case SceneType.EndingIntro: SceneManager.LoadScene("Ending_Intro"); break;
			case SceneType.EndingLab: SceneManager.LoadScene("Generic_Room"); break;
			case SceneType.EndCredits: SceneManager.LoadScene("EndCredits"); break;
			case SceneType.Room: SceneManager.LoadScene("Generic_Room"); break;
		}
	}
}
