/*
 * Moves an eye's pupil. While the custom cursor is on and the mouse has moved recently, the pupil
 * follows the mouse direction, clamped to eyeRadius. After 200 frames without mouse movement, or
 * with the cursor off, it waits a random delay and then glides to a random local target. When the
 * mouse moves during such a glide, the pupil is pulled back to the mouse target and the lashes
 * blink once it arrives on a still mouse. Leer, LeerStarting and LeerEnding hold the phase between
 * frames.
 */
using UnityEngine;
using System.Collections;

public class EyeFollowMouse : MonoBehaviour
{
	public GameObject Pupil;
	public CurseEye Lashes;
	public float eyeRadius = 0.15f;
	public float ForceZ = -0.1f;
	private Vector3 leer_target;
	private Vector3 startPosition;
	private float timeStarted;
	private float LeerSpeed = 2f;
	private bool Leer;
	private bool LeerStarting;
	private bool LeerEnding;
	public float MouseStillTime;
	public Vector3 LastMousePosition;
	public Vector3 LastMouseTargetPosition;

	void Start ()
	{
		Leer = false;
		LeerStarting = false;
		LeerEnding = false;
		MouseStillTime = 0f;
		LastMousePosition = Input.mousePosition;
	}

	void StartLeering ()
	{
		StartCoroutine(CoStartLeering());
	}

	IEnumerator CoStartLeering ()
	{
		LeerStarting = true;
		yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
		Leer = true;
		LeerStarting = false;
		PickRandomLeerTarget();
	}

	void PickRandomLeerTarget ()
	{
		// Random offset within 0.045 of the centre, with z forced to ForceZ and a speed between 2
		// and 6.
		leer_target = Random.insideUnitSphere * 0.045f;
		leer_target.z = ForceZ;
		LeerSpeed = Random.Range(2f, 6f);
		timeStarted = Time.time;
		startPosition = Pupil.transform.localPosition;
	}

	void MouseLeerTarget ()
	{
		LastMouseTargetPosition = Input.mousePosition;
		leer_target = PickMouseTarget();
		LeerSpeed = Random.Range(4f, 6f);
		timeStarted = Time.time;
		startPosition = Pupil.transform.position;
		LeerEnding = true;
	}

	Vector3 PickMouseTarget ()
	{
		Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Vector3 clampedVector = mousePos - transform.position;
		// A mouse 1 unit away puts the pupil 0.15 from the eye centre.
		clampedVector = Vector3.ClampMagnitude(clampedVector, eyeRadius);
		return transform.position + clampedVector;
	}
	
	void Update ()
	{
		// Counts frames, not seconds, so the 200 limit depends on frame rate.
		if (LastMousePosition == Input.mousePosition) MouseStillTime ++;
		else MouseStillTime = 0;
		
		LastMousePosition = Input.mousePosition;
		if (MouseStillTime < 200 && CursorController.CustomCursorEnabled)
			if (Leer && !LeerEnding) MouseLeerTarget();
		
		if (LeerStarting) return;
		if (!CursorController.CustomCursorEnabled || MouseStillTime >= 200)
			if (!Leer && !LeerEnding)
			{
				StartLeering();
				return;
			}
		
		if (Leer)
		{
			float distCovered = (Time.time - timeStarted);
			if (!LeerEnding)
			{
				// The Lerp factor clamps at 1; at speed 4 the target is reached after 0.25 s, and
				// the exact match ends the glide.
				Pupil.transform.localPosition = Vector3.Lerp(startPosition, leer_target, distCovered * LeerSpeed);
				if (Pupil.transform.localPosition == leer_target) Leer = false;
			}
			else
			{
				Pupil.transform.position = Vector3.Lerp(startPosition, leer_target, distCovered * LeerSpeed);
				if (Pupil.transform.position == leer_target) 
				{
					// If the mouse moved since this target was picked, the pupil aims again;
					// otherwise the glide ends with a blink.
					if (LastMouseTargetPosition != Input.mousePosition) MouseLeerTarget();
					else
					{
						Leer = false;
						LeerEnding = false;
						Lashes.ForceBlink = true;
						Lashes.GetComponent<Animator>().Play("blink");
					}
				}
			}
		}
		else
		{
			Vector3 eyePos = PickMouseTarget();
			// Keeps the pupil's own z so it stays in front of the eye.
			Pupil.transform.position = new Vector3(eyePos.x, eyePos.y, Pupil.transform.position.z);
		}
	}
}
