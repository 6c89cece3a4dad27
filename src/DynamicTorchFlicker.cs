/*
 * Fades a torch's two lights in while TrapController.currentArea equals AreaToLight, fades them
 * out when it differs, and flickers them while lit. Start stores each light's inspector intensity
 * as its target, then zeroes and deactivates both lights. Update steps the intensity each frame
 * and sets the torch sprite's Lit animator flag and the IsLit state.
 */
using UnityEngine;

public class DynamicTorchFlicker : MonoBehaviour
{
    public GameObject CoreLight;
    public GameObject SpotLight;
    public GameObject TorchSprite;
    public int AreaToLight;
    private bool IsLit;
    private float BaseSpotIntensity;
    private float BaseCoreIntensity;
    private Animator anim;

    // Use this for initialization
    void Start()
    {
        SpotLight.SetActive(false);
        CoreLight.SetActive(false);

        anim = TorchSprite.GetComponent<Animator>();
        BaseSpotIntensity = SpotLight.GetComponent<Light>().intensity;
        BaseCoreIntensity = CoreLight.GetComponent<Light>().intensity;
        SpotLight.GetComponent<Light>().intensity = 0;
        CoreLight.GetComponent<Light>().intensity = 0;
    }

    // Update is called once per frame
    void Update()
    {

        // A light still fading in when the player leaves fades out too.
        if (TrapController.currentArea != AreaToLight && CoreLight.activeSelf)
        {
            // Steps are per frame and not scaled by deltaTime: -0.2 here, +0.3 when fading in. The
            // Lit flag clears once the core light drops to 0.8.
            SpotLight.GetComponent<Light>().intensity -= 0.2f;
            CoreLight.GetComponent<Light>().intensity -= 0.2f;

            if (CoreLight.GetComponent<Light>().intensity <= 0.8f)
                anim.SetBool("Lit", false);

            if (CoreLight.GetComponent<Light>().intensity <= 0)
            {
                IsLit = false;
                SpotLight.SetActive(false);
                CoreLight.SetActive(false);
            }
        }
        else if (TrapController.currentArea == AreaToLight && !IsLit)
        {
            if (!CoreLight.activeSelf)
            {
                SpotLight.SetActive(true);
                CoreLight.SetActive(true);
            }

            // Example: a target core intensity of 1.0 is reached on the fourth frame (0.3, 0.6,
            // 0.9, 1.2). The overshoot lasts one frame, until the flicker branch resets it.
            SpotLight.GetComponent<Light>().intensity += 0.3f;
            CoreLight.GetComponent<Light>().intensity += 0.3f;

            if (CoreLight.GetComponent<Light>().intensity >= BaseCoreIntensity)
            {
                anim.SetBool("Lit", true);
                IsLit = true;
            }
        }
        else if(TrapController.currentArea == AreaToLight && IsLit)
        {
            // PingPong over 0.08 times 10 adds between 0 and 0.8 to the target, cycling every 0.16
            // s.
            SpotLight.GetComponent<Light>().intensity = BaseSpotIntensity + Mathf.PingPong(Time.time, 0.08f) * 10;
            CoreLight.GetComponent<Light>().intensity = BaseCoreIntensity + Mathf.PingPong(Time.time, 0.08f) * 10;
        }
    }

}
