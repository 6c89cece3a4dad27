/*
 * Draws a background that follows the main camera and spins. In scenes whose name contains
 * Palace_Lab, it also fades its alpha as the camera moves along x. Start picks the fade direction
 * and range, Update recomputes the colour every frame, and FixedUpdate rotates it unless time is
 * frozen.
 */
using UnityEngine;

public class WarpBG : MonoBehaviour
{
	private void Start()
	{
		this.WarpRenderer = base.GetComponent<SpriteRenderer>();
		if (LevelManager.SceneNameContains("Palace_Lab"))
		{
			// Under a Palace parent the sprite fades out from its own colour over camera x 1 to 2;
			// otherwise it fades in to full colour over x 1.65 to 2.45.
			if (this.transform.parent.name.Contains("Palace"))
			{
				this.Base_BG_Color = this.WarpRenderer.color;
				this.Fade_BG_Color = new Color32(this.Base_BG_Color.r, this.Base_BG_Color.g, this.Base_BG_Color.b, 0);
				this.fade_min = 1f;
				this.fade_max = 2f;
			}
			else
			{
				this.Base_BG_Color = new Color32(((Color32)this.WarpRenderer.color).r, ((Color32)this.WarpRenderer.color).g, ((Color32)this.WarpRenderer.color).b, 0);
				this.Fade_BG_Color = this.WarpRenderer.color;
				this.fade_min = 1.65f;
				this.fade_max = 2.45f;
			}
			this.WarpRenderer.color = this.Base_BG_Color;
		}
		this.WarpRenderer.enabled = true;
	}

	private void Update()
	{
		if (SmoothCameraFollow.Target)
		{
			base.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, base.transform.position.z);
		}
		if (LevelManager.SceneNameContains("Palace_Lab"))
		{
			// Color.Lerp clamps progress to 0..1, so camera x 1.5 over 1..2 gives half alpha, and
			// x past either end holds that end's colour.
			float progress = (Camera.main.transform.position.x - this.fade_min) / (this.fade_max - this.fade_min);
			base.GetComponent<SpriteRenderer>().color = Color.Lerp(this.Base_BG_Color, this.Fade_BG_Color, progress);
		}
	}

	private void FixedUpdate()
	{
		if (!MainSetup.FrozenTime)
		{
			// Turns by 0.08 degrees times Speed around z each physics step.
			base.transform.Rotate(Vector3.forward * (0.08f * this.Speed));
		}
	}

	private Color32 Base_BG_Color = new Color32(39, 47, 50, byte.MaxValue);

	private Color32 Fade_BG_Color;

	private float fade_min;

	private float fade_max;

	public float Speed = 1f;

	private SpriteRenderer WarpRenderer;
}
