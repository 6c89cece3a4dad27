/*
 * Grows a flame sprite under a bullet object. It starts at zero scale, spawns smoke after 0.25 s,
 * grows to full size, and spawns more smoke later. Its rotation follows the BulletController two
 * levels up: ground bullets point down or up, and once the bullet moves the flame turns to -90 a
 * single time. The Animator is disabled while MainSetup.FrozenTime is set.
 */
using UnityEngine;
using System.Collections;

public class FlameHead : MonoBehaviour {

	private bool Bent = false;
	private BulletController bullet_controller;

	void Awake () {
		transform.localScale = Vector3.zero;
	}

	void Start () {
		// Needs a BulletController on the grandparent; Update reads its Rigidbody2D every frame.
		bullet_controller = transform.parent.parent.GetComponent<BulletController>();
		if (bullet_controller.isGround) {
			if (bullet_controller.facingDown) {
				transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
			} else {
				transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
			}
		}
		StartCoroutine(FlameInit());
	}

	void Update () {
		if (MainSetup.FrozenTime && GetComponent<Animator>().enabled) {
			GetComponent<Animator>().enabled = false;
		} else if (!MainSetup.FrozenTime && !GetComponent<Animator>().enabled) {
			GetComponent<Animator>().enabled = true;
		}
		if (bullet_controller.GetComponent<Rigidbody2D>().velocity.magnitude > 0 && !Bent) {
			Bent = true;
			transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
		}
	}

	IEnumerator FlameInit () {
		yield return new WaitForSeconds(0.25f);
		GameObject smoke_particles = (GameObject) Instantiate (Resources.Load("Prefabs/Emitters/Burning Mini Smoke", typeof(GameObject)), transform.position, Quaternion.identity);
		smoke_particles.transform.parent = transform;
		smoke_particles.GetComponent<Particles2D>().maxParticles = 10;
		smoke_particles.GetComponent<Particles2D>().Begin();

		// Expand.
		yield return new WaitForSeconds(0.15f);
		float timer = 0f;
		float timeInterval = 1f;
		float speed = 7f;
		while (timer < timeInterval) {
			// At speed 7 the lerp reaches full size in about 1/7 s; Vector3.Lerp clamps t, so a
			// last step past 1 stays at full scale.
			timer += Time.deltaTime * speed;
			transform.localScale = Vector3.Lerp(Vector3.zero, new Vector3(1f, 1f, 1), timer);
			yield return null;
		}

		// Keep expanding smoke.
		yield return new WaitForSeconds(0.3f);
		smoke_particles = (GameObject) Instantiate (Resources.Load("Prefabs/Emitters/Burning Mini Smoke", typeof(GameObject)), transform.position, Quaternion.identity);
		smoke_particles.transform.parent = transform;
		smoke_particles.GetComponent<Particles2D>().Begin();
	}
}
