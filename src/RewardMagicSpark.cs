/*
 * Destroys its own GameObject when OnAnimEnd runs; nothing here calls it.
 */
using UnityEngine;

public class RewardMagicSpark : MonoBehaviour {

	private void OnAnimEnd(){
		Destroy(gameObject);
	}
}
