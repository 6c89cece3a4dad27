/*
 * Moves the camera so the static Target sits at a fixed viewport point. Scene names containing
 * "Nx" select side scrolling along x at a fixed y, "xN" selects vertical scrolling, and any other
 * scene disables the component. Destination and Current_DampTime are static and shared by all
 * instances. In vertical mode the camera stops following after it sits still and resumes once the
 * target moves beyond the range.
 */
using UnityEngine;

public class SmoothCameraFollow : MonoBehaviour
{
	public static Transform Target;
    public Vector3 velocity = Vector3.zero;

	/// <summary>
	/// A damp time of zero makes SmoothDamp reach the destination almost at once; Update lowers it
	/// by 0.05 on each slow frame and clamps it at zero.
	/// </summary>
	public static float Current_DampTime = 0.0f;
	public static float Smooth_DampTime = 0.2f;
	public static Vector3 Destination = Vector3.zero;

	private int TimesScrollingIdled;
	private float PreviousY;
	private bool Following = true;

	Vector2 StartPosition = Vector2.zero;
	Vector3 point = Vector3.zero;
	Vector3 delta = Vector3.zero;
	BraveLordController BraveLord;
	float Camera_Y_Fix = 0.0f;
	float max_vertical_range = 0.5f;

	Color32 Palace_BG_Color = new Color32(39, 47, 50, 255);
	Color32 Curse_BG_Color = new Color32(11, 0, 20, 255);

	void Start () {

		Following = true;
		TimesScrollingIdled = 0;
		PreviousY = 0.0f;
		Current_DampTime = 0.0f;

		if (LevelManager.SceneNameContains("Nx")) {

			if (LevelManager.SceneNameContains("Corridor")) {
				Camera_Y_Fix = -0.15f;
			}

			if (LevelManager.SceneNameContains("Hangar")) {
				// StartPosition is the viewport point, 0 to 1 per axis, where the target should
				// appear; Hangar and Palace_Lab put it further left than other side-scrolling
				// scenes.
				StartPosition = new Vector2(0.35f + CamerasInit.CameraFix, 0.4f);
			} else if (LevelManager.SceneNameContains("Palace_Lab")) {
				StartPosition = new Vector2(0.35f + CamerasInit.CameraFix, 0.4f);
			} else {
				StartPosition = new Vector2(0.5f + CamerasInit.CameraFix, 0.4f);
			}

		} else if (LevelManager.SceneNameContains("xN")) {

			StartPosition = new Vector2(0f, 0.55f + CamerasInit.CameraFix);

		} else {

			this.enabled = false;
		}

	}

	void Update () {

		if (Target) {

			if (BraveLord == null) {
				BraveLord = Target.gameObject.GetComponent<BraveLordController>();
			}

			// recalculate destination when not following, when bravelord is hidden, when falling fast or when side scrolling
			if (Following == false 
				|| 
				BraveLord.gameObject.GetComponent<Renderer>().enabled == false 
				|| 
				(BraveLord.bravelord_rigidbody.velocity.y < -1.9f || LevelManager.SceneNameContains("Nx"))
			) {
				
				point = GetComponent<Camera>().WorldToViewportPoint(Target.position);
				// delta is the distance from where the viewport anchor lands in world space, at
				// the target's depth, to the target, so adding it to the camera position puts the
				// target on the anchor.
				delta = Target.position - GetComponent<Camera>().ViewportToWorldPoint(new Vector3(StartPosition.x, StartPosition.y, point.z));
				Destination = this.transform.position + delta;

			}

			if (LevelManager.SceneNameContains("Nx")) { // side scroll

				this.transform.position = new Vector3(
				                                      Vector3.SmoothDamp(this.transform.position, Destination, ref velocity, Current_DampTime).x,
					Camera_Y_Fix,
				                                      this.transform.position.z
				);

				if (Mathf.Abs(velocity.x) < 0.1f && Current_DampTime > 0.0f) {
					Current_DampTime -= 0.05f;
				}

				if (LevelManager.SceneNameContains("Palace_Lab")) {
					// t is 0 at camera x 1.0 and 1 at x 2.15, so x 1.575 gives 0.5, halfway
					// between the two colours; Color.Lerp clamps t, so positions outside that span
					// keep the end colours.
					float t = (Camera.main.transform.position.x - 1.0f) / (2.15f - 1.0f);
					Camera.main.backgroundColor = Color.Lerp(Palace_BG_Color, Curse_BG_Color, t);
				}

			} else { // vertical scroll
			
				float vertical_distance = Mathf.Abs(Vector2.Distance(new Vector2(0, this.transform.position.y), new Vector2(0, Destination.y)));

				// need to follow vertical continually while going up
				if (Following || Current_DampTime != 0.0f || vertical_distance > max_vertical_range) {
				
					// if already following, but just started following, then slow into it to avoid effect
					if (Current_DampTime == 0 && vertical_distance > max_vertical_range) {
						// Example: the camera was settled with damp 0 and the target is now 0.6
						// above it, over the 0.5 range, so damp becomes 0.25 and the camera eases
						// in instead of jumping.
						Current_DampTime = 0.25f;
					}

					Following = true;
					this.transform.position = new Vector3(
						this.transform.position.x,
						Vector3.SmoothDamp(this.transform.position, Destination, ref velocity, Current_DampTime).y,
						this.transform.position.z
					);	
				} 			

				// if adjusting vertically, but no real movement for a sec, then AKA bravelord is standing on platform and adjusting, stop following
				if (this.transform.position.y == PreviousY) {
					TimesScrollingIdled ++;
				} else {
					TimesScrollingIdled = 0;
				}

				// More than 15 frames in a row without vertical motion stops following until the
				// gap exceeds the range again.
				if (TimesScrollingIdled > 15 ) {
					TimesScrollingIdled = 0;
					Following = false;
				}

				// From 0.25, five slow frames take the damp time to about zero; the clamp below
				// removes any small negative left by float steps.
				if (Mathf.Abs(velocity.y) < 0.1f && Current_DampTime > 0.0f) {
					Current_DampTime -= 0.05f;
				}

				PreviousY = this.transform.position.y;
			}

			if (Current_DampTime < 0.0f) {
				Current_DampTime = 0.0f;
			}
			

		} else if (Destination != Vector3.zero && Following && LevelManager.SceneNameContains("xN")) {
			
			this.transform.position = new Vector3(
				this.transform.position.x,
				Vector3.SmoothDamp(this.transform.position, Destination, ref velocity, Current_DampTime).y,
				this.transform.position.z
			);
		}
	}  



    
}
