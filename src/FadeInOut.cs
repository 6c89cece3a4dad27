/*
 * Draws a full-screen texture over the scene from OnGUI and moves its alpha toward 0 or 1 each
 * frame according to fadeDir. Start picks the texture, may jump straight to a world number saved
 * in PlayerPrefs, and otherwise sets fadeSpeed after a short delay and calls fadeIn. fadeOut
 * reverses the direction and swaps in the normal texture. Static flags on LevelManager and
 * EnterPlace decide which colour, texture and speed apply.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class FadeInOut : MonoBehaviour {

	public Color FirstFadeOutColor;
	public Texture2D first_fadeOutTexture;
	public Texture2D fadeOutTexture;
	private Texture2D current_fadeOutTexture;
	public float fadeSpeed = 1.8f;
	public int drawDepth = -1000;
	public float alpha = 1.0f;
	private float fadeDir;
	private bool FirstSceneFadeInEnabled = true;

	void OnGUI() {
		// Nothing is drawn until Start has assigned a texture.
		if (current_fadeOutTexture == null || (LevelManager.FirstSceneLoaded && !FirstSceneFadeInEnabled)) {
			return;
		}
		if (EnterPlace.QuickFade) {
			alpha = 0;
			EnterPlace.QuickFade = false;
		} else {
			// Example: fadeDir -1, fadeSpeed 1.8, a 0.02 s frame and the first-scene factor 1.25
			// lower alpha by 0.045 per frame.
			alpha += fadeDir * fadeSpeed * Time.deltaTime * (LevelManager.FirstSceneLoaded ? 1.25f : 1f);
			alpha = Mathf.Clamp01(alpha);
		}
		if (LevelManager.FirstSceneLoaded && !Application.isEditor) {
			GUI.color = new Color(FirstFadeOutColor.r, FirstFadeOutColor.g, FirstFadeOutColor.b, alpha);
		} else {
			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
		}
		GUI.depth = drawDepth;
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), current_fadeOutTexture);
		// Once fully faded in, the component disables itself, so OnGUI stops; fadeOut on its own
		// does not set enabled back to true.
		if (fadeDir == -1 && alpha == 0) {
			enabled = false;
		}
	}

	public void fadeIn(){
		fadeDir = -1;
	}
	
	public void fadeOut(){
		fadeDir = 1;
		current_fadeOutTexture = fadeOutTexture;
	}

	IEnumerator Start() {
		current_fadeOutTexture = ((LevelManager.FirstSceneLoaded && !Application.isEditor) ? first_fadeOutTexture : fadeOutTexture);
		if (SceneManager.GetActiveScene().name.Contains("World") && PlayerPrefs.HasKey("CurrentWorld")) {
			int stored_world_number = PlayerPrefs.GetInt("CurrentWorld");
			// When the saved world differs from the current one, the scene is left at once through
			// EnterPlace.Goto and no fade-in starts.
			if (stored_world_number > 0 && stored_world_number != LevelManager.CurrentWorldNumber) {
				LevelManager.DestinationWorldNumber = stored_world_number;
				EnterPlace.Goto(SceneType.World);
				yield break;
			}
		}
		if (SceneManager.GetActiveScene().name.Contains("World")) {
			PlayerPrefs.SetInt("CurrentWorld", LevelManager.CurrentWorldNumber);
		}
		if (!EnterPlace.QuickFade) {
			alpha = 1;
			if (LevelManager.FirstSceneLoaded) {
				if (SceneManager.GetActiveScene().name.Contains("Splash")) {
					yield return new WaitForSeconds(0.15f);
					fadeSpeed = 3f;
				} else {
					yield return new WaitForSeconds(0.05f);
					fadeSpeed = 0.95f;
				}
			} else {
				yield return new WaitForSeconds(0.05f);
				fadeSpeed = (LevelManager.DestinationRoomNumber > 0 ? 2.5f : 1.8f);
			}
		}
		fadeIn();
	}
}
