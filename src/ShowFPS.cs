using UnityEngine;

public class ShowFPS : MonoBehaviour {
    public float updateInterval = 0.5f;

    private float accum;   // FPS accumulated over the interval
    private float frames;  // Frames drawn over the interval
    private float timeleft;  // Left time for current interval
    public GUIText labelfps;

    void Start() {
        // Shifts the label left by 150 pixels times the camera multiplier, keeping its vertical
        // offset.
        GetComponent<GUIText>().pixelOffset = new Vector2(-150.0f * CamerasInit.Multiplier, GetComponent<GUIText>().pixelOffset.y);

        timeleft = updateInterval;
    }

    void Update() {
        timeleft -= Time.deltaTime;
        // Adds timeScale/deltaTime per frame, so the shown figure is the mean of per-frame rates
        // scaled by time scale; at timeScale 0 frames add nothing.
        if (Time.deltaTime > 0f)
            accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0) {
            // display two fractional digits (f2 format)
            labelfps.text = (accum / frames).ToString("f2") + " FPS";

            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
