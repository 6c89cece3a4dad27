/*
 * Shows a full-screen text card over an opaque background and fades the current music out. After
 * 2.5 seconds it starts the Curse song, fades text and background away, then destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeeksLater : MonoBehaviour
{
	private void Start()
	{
		// The background starts fully opaque whatever its inspector alpha.
		this.BGComponent.color = new Color(this.BGComponent.color.r, this.BGComponent.color.g, this.BGComponent.color.b, 1f);
		if (CamerasInit.GetUPP() == 700)
		{
			this.TextComponent.fontSize = 55;
		}
		else if (CamerasInit.GetUPP() == 1000)
		{
			this.TextComponent.fontSize = 75;
		}
		else
		{
			// Other settings derive the size from units per pixel; 500 gives 12 × (5 − 1) = 48.
			this.TextComponent.fontSize = (int)(12f * (CamerasInit.GetUPP() / 100f - 1f));
		}
		base.StartCoroutine(this.FadeOut());
		// With no object tagged bgm, PlaySong and StopSong do nothing.
		this.BackgroundMusic = (GameObject.FindWithTag("bgm") ? GameObject.FindWithTag("bgm").GetComponent<BGM>() : null);
		this.StopSong();
	}

	private void PlaySong(Songs song)
	{
		if (this.BackgroundMusic != null)
		{
			this.BackgroundMusic.SwitchToSong(song);
		}
	}

	private void StopSong()
	{
		if (this.BackgroundMusic != null)
		{
			this.BackgroundMusic.FadeToStop();
		}
	}

	private IEnumerator FadeOut()
	{
		yield return new WaitForSeconds(2.5f);
		this.PlaySong(Songs.Curse);
		this.alpha = 1f;
		// Alpha drops by 0.1 every 0.025 seconds, so the fade takes about ten steps. The text is
		// held at a quarter of the background's alpha.
		while (this.alpha > 0f)
		{
			this.alpha -= 0.1f;
			this.TextComponent.color = new Color(this.TextComponent.color.r, this.TextComponent.color.g, this.TextComponent.color.b, this.alpha * 0.25f);
			this.BGComponent.color = new Color(this.BGComponent.color.r, this.BGComponent.color.g, this.BGComponent.color.b, this.alpha);
			yield return new WaitForSeconds(0.025f);
		}
		if (this.alpha <= 0f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public Texture2D fadeTexture;

	public Image BGComponent;

	public Text TextComponent;

	public float fadeSpeed = 3f;

	private BGM BackgroundMusic;

	private float alpha;
}
