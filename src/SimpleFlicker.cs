/*
 * Makes a sprite's alpha flicker by subtracting a ping-pong offset from CurrentBaseIntensity each
 * frame, measured from the start time and paused while time is frozen.
 */
using UnityEngine;

public class SimpleFlicker : MonoBehaviour {

	public float BaseIntensity;
	public float FlickerFrequency = 0.09f;
	public float FlickerStrenght = 0.8f;
	public float CurrentBaseIntensity;

	private float FlickerTimeOffset;

	SpriteRenderer light_renderer;

	void Start () {

		light_renderer = GetComponent<SpriteRenderer>();
		BaseIntensity = light_renderer.color.a;
		CurrentBaseIntensity = BaseIntensity;
		FlickerTimeOffset = Time.time;

	}
	
	void Update () {

		if (MainSetup.FrozenTime) {
			return;
		}

		// Example: frequency 0.09 and strength 0.8 give an offset between 0 and 0.072, rounded to
		// two decimals, so 0.072 becomes 0.07.
		float flicker = Mathf.Round(Mathf.PingPong((Time.time - FlickerTimeOffset), FlickerFrequency) * FlickerStrenght * 100.0f) / 100.0f;
		light_renderer.color = new Color(light_renderer.color.r, light_renderer.color.g, light_renderer.color.b, CurrentBaseIntensity - flicker);
	}
}
