/*
 * Handles one exit request per set of the static Go flag. In the ending sequence it passes the
 * next scene to EnterPlace.Goto; otherwise it plays the overworld song and wipes back to the
 * current world scene. inProgress stops a second wipe from starting while one is running, and Go
 * is cleared after each request.
 */
using UnityEngine;
using System.Collections; //For IEnumerator
using UnityEngine.SceneManagement;

/// Implements a generic(?) way to exit the current scene to the last world scene

public class ExitRoom : MonoBehaviour
{
	public static bool Go = false;

	public Camera camera1, camera2;
	public float wipeTime = 0.3f;
	public float rotateAmount = 360.0f;
	public Mesh[] shapeMesh;
	private bool inProgress = false;
	private BGM BackgroundMusic;

	void Awake ()
	{
		Go = false;
		BackgroundMusic = GameObject.FindWithTag("bgm") ? GameObject.FindWithTag("bgm").GetComponent<BGM>() : null;
	}

	void PlaySong (Songs song)
	{
		if (BackgroundMusic != null) BackgroundMusic.SwitchToSong(song);
	}

	void Update ()
	{
		if (Go && !inProgress)
		{
			// The order matters: LordGrave goes to the lab only once the boss is beaten, and
			// otherwise falls through to the world return.
			if (LevelManager.SceneNameContains("LordGrave") && MainSetup.BossBeaten) EnterPlace.Goto(SceneType.EndingLab);
			else if (LevelManager.SceneNameContains("Palace_Lab")) EnterPlace.Goto(SceneType.EndingIntro);
			else if (LevelManager.SceneNameContains("Ending_Intro")) EnterPlace.Goto(SceneType.EndCredits);
			else if (LevelManager.SceneNameContains("EndCredits"))
			{
				// Leaving the end credits resets the saved position and the world to 1 before the
				// title loads.
				LevelManager.LastWorldPosition = Vector3.zero;
				PlayerPrefs.SetFloat("ChibiPositionX", 0);
				PlayerPrefs.SetFloat("ChibiPositionY", 0);
				PlayerPrefs.SetInt("CurrentWorld", 1);
				EnterPlace.Goto(SceneType.Title);
			}
			else
			{
				PlaySong(Songs.Overworld);
				DoWipe(ZoomType.Shrink);
			}
			Go = false;
		}
	}

	private void DoWipe(ZoomType zoom) { StartCoroutine(CoDoWipe(zoom)); }
	private IEnumerator CoDoWipe(ZoomType zoom) {
		if (inProgress) yield break;
		inProgress = true;
		// camera2 takes camera1's height, keeping its own x and z, before the wipe.
		camera2.gameObject.transform.position = new Vector3(camera2.gameObject.transform.position.x, 
		                                                    camera1.gameObject.transform.position.y,
		                                                    camera2.gameObject.transform.position.z);
		yield return StartCoroutine(ScreenWipe.use.ShapeWipe(camera1,camera2,wipeTime,zoom,shapeMesh[0],rotateAmount));
		inProgress = false;
		// A world number of 0 or below falls back to 1; world 3 loads "World_003".
		int WorldNumber = (LevelManager.CurrentWorldNumber > 0 ? LevelManager.CurrentWorldNumber : 1);
		SceneManager.LoadScene("World_" + WorldNumber.ToString("D" + 3));
	}
}
