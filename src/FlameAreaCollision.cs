/*
 * Short-lived flame hitbox that destroys itself after Life seconds. When it touches the player
 * hitbox while traps are active, it starts the burning effect unless the player is dying, then
 * removes itself.
 */
using UnityEngine;
using System.Collections;

public class FlameAreaCollision : MonoBehaviour {

	[HideInInspector]
	public GameObject ParentEmitter;

	[HideInInspector]
	public float Life = 0.6f;

	IEnumerator Start () {
		yield return new WaitForSeconds(Life);
		Destroy(this.gameObject);
	}

	void OnTriggerStay2D (Collider2D other) {
		if (other.tag == "player_hitbox" && !TrapController.BenchmarkMode && !LevelManager.GodMode && !MainSetup.PauseTraps && !Hourglass.Ended) {
			// Player got burned!
			BraveLordController brave_lord = other.transform.root.gameObject.GetComponent<BraveLordController>();
			if (!brave_lord.Dying) {
				brave_lord.ItemEffects.BurningEffect();
			}
			Destroy(this.gameObject);
		}
	}
}
