/*
 * Picks the logo sprite for the current units-per-pixel setting and scales the logo to match; the
 * remaining methods make up the splash sequence.
 */
using UnityEngine;

public class SplashLogo : MonoBehaviour {

	public Sprite[] LogoSprites;
	public bool DoSound = false;

	void Start() {

		if (LogoSprites.Length > 0) {

			SpriteRenderer r = GetComponent<SpriteRenderer>();

			// The larger settings need at least three sprites; a setting that matches none keeps
			// the renderer's current sprite but is still rescaled.
			if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Base) {
				r.sprite = LogoSprites[0];
			} else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium) {
				r.sprite = LogoSprites[1];
			} else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large) {
				r.sprite = LogoSprites[2];
			}

			// Scale grows linearly with units per pixel, at 180 times its value.
			float logoscale = CamerasInit.UnitsPerPixel * 100 * 1.8f;
			transform.localScale = new Vector3(logoscale, logoscale, logoscale);
		}
	}

	/// <summary>
	/// The logo's animation events call these handlers, bar the MusicFilesLoaded callback. Logo
	/// fades out only after music has loaded.
	/// </summary>
	void LoadMusicFiles() {
		StaticCoroutine.DoCoroutine(BGM.LoadAudioStreamingAssets(), MusicFilesLoaded);
	}

	void MusicFilesLoaded() {
		GetComponent<Animator>().Play("logo_out");
	}

	void StartSplashSound() {
		if (DoSound) {
			GetComponent<AudioSource>().Play();
		}
	}

	void GoToTitle() {
		EnterPlace.Goto(SceneType.Title);
	}
}
