/*
 * Shows an intro text one segment at a time. Start splits the file on {hold} markers. Each advance
 * fades the current segment out and the next in, and the World scene loads after the final marker.
 * Mouse and jump input advance the text; Exit or Cancel return to the title.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroText : MonoBehaviour {

	private bool Running = false;
	
	public TextAsset TextFile;
	private int currentSentence = 0;
	[HideInInspector]
	public string[] Sentences;
	
	// Skip handlers...
	public bool JumpPressed = false;
	public bool ExitPressed = false;
	public bool CancelPressed = false;
	// Use this for initialization
	IEnumerator Start () {
		if (CamerasInit.Multiplier > 1) {
			gameObject.GetComponent<GUIText>().fontSize = 32;
		}
		gameObject.GetComponent<GUIText>().text = string.Empty;
		// Example: "A{hold}B{hold}" gives A, B and an empty last part; A and B are shown, and the
		// third advance loads the world.
		Sentences = TextFile.text.Split(new string[]{"{hold}"},System.StringSplitOptions.None);
		yield return new WaitForSeconds(0.5f);
		NextSentence();
	}
	
	private void NextSentence() {
		StartCoroutine(CoNextSentence());
	}
	
	private IEnumerator CoNextSentence() {
		Running = true;
		// The part after the last marker is never shown; Running stays true here, so jump input is
		// blocked while the scene changes.
		if (currentSentence >= Sentences.Length - 1) {
			EnterPlace.Goto(SceneType.World);
			yield break;
		}
		if (gameObject.GetComponent<GUIText>().text != string.Empty) {
			for (float i = 1f; i >= 0 ; i -= 0.05f) {
				gameObject.GetComponent<GUIText>().color = new Color(gameObject.GetComponent<GUIText>().color.r, gameObject.GetComponent<GUIText>().color.g, gameObject.GetComponent<GUIText>().color.b, i);
				yield return new WaitForSeconds(0.01f);
			}
			// Steps of 0.05 need not land exactly on 0, so alpha is set to 0 explicitly; the
			// fade-in ends at 1 the same way.
			gameObject.GetComponent<GUIText>().color = new Color(gameObject.GetComponent<GUIText>().color.r, gameObject.GetComponent<GUIText>().color.g, gameObject.GetComponent<GUIText>().color.b, 0);
		}
		gameObject.GetComponent<GUIText>().text = Sentences[currentSentence].ToString();
		currentSentence++;
		for (float i = 0f; i <= 1f; i += 0.05f) {
			gameObject.GetComponent<GUIText>().color = new Color(gameObject.GetComponent<GUIText>().color.r, gameObject.GetComponent<GUIText>().color.g, gameObject.GetComponent<GUIText>().color.b, i);
			yield return new WaitForSeconds(0.01f);
		}
		gameObject.GetComponent<GUIText>().color = new Color(gameObject.GetComponent<GUIText>().color.r, gameObject.GetComponent<GUIText>().color.g, gameObject.GetComponent<GUIText>().color.b, 1);
		Running = false;
	}
	
	private void OnExitAction() {
		EnterPlace.Goto(SceneType.Title);
	}
	
	// Update is called once per frame
	void Update () {
		// Clicks advance even while a fade runs.
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
			NextSentence();
		}
		
		float jumpaxis = Input.GetAxis("Jump/Confirm");
		// Jump advances only between fades and once per press, since JumpPressed stays set until
		// the axis returns to 0.
		if (jumpaxis != 0 && !Running && !JumpPressed) {
			NextSentence();
			JumpPressed = true;
		} else
		if (jumpaxis == 0 && JumpPressed) {
			JumpPressed = false;
		}
		
		float exitaxis = Input.GetAxis("Exit");
		if (exitaxis != 0 && !ExitPressed) {
			OnExitAction();
			ExitPressed = true;
		} else
		if (exitaxis == 0 && ExitPressed) {
			ExitPressed = false;
		}
		
		float cancelaxis = Input.GetAxis("Cancel");
		if (cancelaxis != 0 && !CancelPressed) {
			OnExitAction();
			CancelPressed = true;
		} else
		if (cancelaxis == 0 && CancelPressed) {
			CancelPressed = false;
		}
	}
}
