using UnityEngine;

/// <summary>
/// Halo shown over the hero during the heavenly light.
/// </summary>
public class HaloController : MonoBehaviour {

	public void Vanish () {
		GetComponent<Animator>().Play("end");
	}

    /// <summary>
    /// Called by an animation event at the end of the end animation, so the halo is removed only
    /// after it finishes.
    /// </summary>
    private void OnEndVanish()
    {
        Destroy(gameObject);
    }
}
