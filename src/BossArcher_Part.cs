/*
 * Launches a boss part with spin and random pushes, pauses its physics while MainSetup.FrozenTime
 * holds, and destroys it once it leaves the screen.
 */
using UnityEngine;

public class BossArcher_Part : MonoBehaviour {
    
    Rigidbody2D CurrentRigidbody;
    Vector2 savedVelocity;

    void Start() {
        gameObject.GetComponent<Renderer>().sortingOrder = 5;
        
        CurrentRigidbody = GetComponent<Rigidbody2D>();
        CurrentRigidbody.gravityScale = 1f;
        CurrentRigidbody.angularVelocity = 800f;
        CurrentRigidbody.AddForce(Vector3.up * 100f);
        CurrentRigidbody.AddForce((UnityEngine.Random.Range(0, 2) == 0 ? Vector3.left * 30f : Vector3.right * 30f));
    }

    void Update()
    {
        
        // Velocity is saved on the first frozen frame and restored on the first unfrozen one; spin
        // is reset to 800 rather than saved.
        if (MainSetup.FrozenTime && CurrentRigidbody.simulated)
        {
            CurrentRigidbody.simulated = false;
            savedVelocity = CurrentRigidbody.velocity;
        }
        else if (!MainSetup.FrozenTime && !CurrentRigidbody.simulated) {
            CurrentRigidbody.simulated = true;
            CurrentRigidbody.velocity = savedVelocity;
            CurrentRigidbody.angularVelocity = 800f;
        }

        Vector2 pos = Camera.main.WorldToScreenPoint(transform.position);
        if (pos.y > Screen.height || pos.y < 0 || pos.x > Screen.width || pos.x < 0){
            Destroy(gameObject);
        }
        
    }

}
