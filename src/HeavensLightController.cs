using UnityEngine;
using System.Collections;

/// <summary>
/// Animates a vertical light beam that follows a BraveLordController, with a halo on its hat and a
/// sound whose volume tracks the beam's width. Start tints the rays, scales the beam to screen
/// height and drops it to the lowest block. LightOn widens the beam by coroutine. LightOff narrows
/// it, removes the halo, fades the sound and destroys the object. Once GoingOff is set, Update
/// stops setting the volume, spawning a halo and calling LightOff.
/// </summary>
public class HeavensLightController : MonoBehaviour {
    public GameObject[] LightRays;
    public Transform HaloPrefab;
    private HaloController Halo;
    public BraveLordController BraveLord;
    private AudioSource Current_AudioSource;
    public bool GoingOff;
    /// <summary>
    /// MaxWidth is the x scale the beam grows to; StartTime is set by LightOn and checked by
    /// LightOff.
    /// </summary>
    private float MaxWidth = 4, StartTime;

    // Use this for initialization
    void Start () {
        Current_AudioSource = GetComponent<AudioSource>();
        GoingOff = false;

        AdjustLightBrightnessToWorld();

        Sprite ss = LightRays[0].GetComponent<SpriteRenderer>().sprite;
        // Pixels per world unit of the first ray's sprite.
        float factor = ss.rect.width / ss.bounds.size.x;
        // If CamerasInit.UnitsPerUnity == 1/100 and UnitsPerPixel is 1/150 then UnitsPerInch is 1,5 so actual_screen / 1,5 == 1920/1440 on 24 inches screens, 940/718.5 on 11 inches, etc.
        float UnitsPerInch = Mathf.Round(1f / CamerasInit.UnitsPerPixel) / 100f;

        Vector2 size = new Vector2((int)(ss.bounds.size.x * factor), (int)(ss.bounds.size.y * factor));
        // Fits the beam's height to the screen. For example, a 720-pixel sprite on a 1080-pixel
        // screen with UnitsPerInch 1.5 gives 1080 / 720 / 1.5 = 1. Scenes whose names contain xN
        // get three times that.
        float scale_y = (float)Screen.height / size.y / UnitsPerInch;

        if (LevelManager.SceneNameContains("xN"))
            scale_y *= 3;

        // Width starts at 0, so the beam is invisible until LightOn.
        transform.localScale = new Vector3(0, scale_y, 1);
        transform.position = new Vector3(transform.position.x, GetFloorAltitude(), transform.position.z);
    }

    public void LightOn()
    {
        StartCoroutine(CoLightOn());
    }

    private IEnumerator CoLightOn()
    {
        StartTime = Time.time;
        while (transform.localScale.x < MaxWidth)
        {
            // Grows by deltaTime / 0.04, about 25 units per second, so reaching 4 takes around
            // 0.16 s; the assignment after the loop clamps any overshoot.
            transform.localScale += new Vector3(Time.deltaTime / 0.04f, 0, 0);
            yield return new WaitForSeconds(0.00015f);
        }
        transform.localScale = new Vector3(MaxWidth, transform.localScale.y, transform.localScale.z);
    }

    public void LightOff(float delay = 0)
    {
        GoingOff = true;
        StartCoroutine(CoLightOff(delay));
    }

    private IEnumerator CoLightOff(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The achievement needs the lord still present and more than 2 seconds since LightOn
        // started.
        if (BraveLord != null && Time.time - StartTime > 2)
            SteamAchievements.UnlockSteamAchievement("ACH_NOT_A_LORD");

        while (transform.localScale.x > 0)
        {
            // Shrinks at half the growth rate, about 12.5 units per second.
            transform.localScale -= new Vector3(Time.deltaTime / 0.08f, 0, 0);
            yield return new WaitForSeconds(0.0015f);
        }
        // All axes are zeroed, not just the width.
        transform.localScale = Vector3.zero;

        if (BraveLord != null)
        {
            Halo.Vanish();
            BraveLord.OnHeavensLightOff();
        }

        // Fades by 0.025 every 0.05 s; from the full 0.45 that takes 18 steps, about 0.9 s, before
        // the object is destroyed.
        while(Current_AudioSource.volume > 0)
        {
            Current_AudioSource.volume -= 0.025f;
            yield return new WaitForSeconds(0.05f);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Returns the bottom edge of the lowest block-tagged object (its y minus half its sprite
    /// height), or 0 when there are none.
    /// </summary>
    private float GetFloorAltitude()
    {
        GameObject FloorBlock = null;
        GameObject[] blocks = GameObject.FindGameObjectsWithTag("block");
        foreach (GameObject block in blocks)
            if (FloorBlock == null || block.transform.position.y < FloorBlock.transform.position.y)
                FloorBlock = block;
            
        if (FloorBlock != null)
            return FloorBlock.transform.position.y - (FloorBlock.GetComponent<SpriteRenderer>().sprite.bounds.extents.y);
        return 0f;
    }

    // Update is called once per frame
    void Update () {
        if (!GoingOff)
            Current_AudioSource.volume = (Mathf.Abs(transform.localScale.x) * 0.45f / MaxWidth);

        if (BraveLord != null) {
            transform.position = new Vector3(BraveLord.transform.position.x, transform.position.y, transform.position.z);

            // The halo is created once, parented to the lord's hat, and recreated if it is gone
            // while the light is still on.
            if (Halo == null && !GoingOff)
            {
                Halo = Instantiate(HaloPrefab, Vector3.zero, Quaternion.identity).gameObject.GetComponent<HaloController>();
                Halo.transform.parent = BraveLord.Hat.transform;
                Halo.transform.localPosition = new Vector3(0f, 0.01f, -0.005f);
            }
        }
        else if(!GoingOff)
            LightOff();     // If for some fucked reason the hero dies during the light on, let's turn it off, my friend
	}

    /// <summary>
    /// The first matching branch wins, so Curse overrides the world number. Worlds 1, 2 and 4 use
    /// alpha 140 and world 3 uses 150, while world 5 gets a light grey at alpha 53.
    /// </summary>
    private void AdjustLightBrightnessToWorld()
    {
        if (LevelManager.SceneNameContains("Curse") || LevelManager.CurrentRoomType == RoomTypes.Curse)
            SetLightRaysColor(new Color32(170, 255, 95, 255));
        else if (LevelManager.CurrentWorldNumber == 1 || LevelManager.SceneNameContains("Cellars") || LevelManager.SceneNameContains("Mascarone"))
            SetLightRaysAlpha(140);
        else if (LevelManager.CurrentWorldNumber == 2 || LevelManager.SceneNameContains("Castle") || LevelManager.SceneNameContains("Archer"))
            SetLightRaysAlpha(140);
        else if (LevelManager.CurrentWorldNumber == 3 || LevelManager.SceneNameContains("Garden") || LevelManager.SceneNameContains("Siren"))
            SetLightRaysAlpha(150);
        else if (LevelManager.CurrentWorldNumber == 4 || LevelManager.SceneNameContains("Forge") || LevelManager.SceneNameContains("FireChild"))
            SetLightRaysAlpha(140);
        else if (LevelManager.CurrentWorldNumber == 5 || LevelManager.SceneNameContains("Palace") || LevelManager.SceneNameContains("LordGrave"))
            SetLightRaysColor(new Color32(230, 230, 230, 53));
    }

    /// <summary>
    /// Only the first three rays are changed, so LightRays needs at least three entries.
    /// </summary>
    private void SetLightRaysAlpha(int alpha)
    {
        SetLightRayAlpha(LightRays[0], alpha);
        SetLightRayAlpha(LightRays[1], alpha);
        SetLightRayAlpha(LightRays[2], alpha);
    }

    private void SetLightRaysColor(Color32 color)
    {
        SetLightRayColor(LightRays[0], color);
        SetLightRayColor(LightRays[1], color);
        SetLightRayColor(LightRays[2], color);
    }

    private void SetLightRayAlpha(GameObject LightRay, int alpha)
    {
        SpriteRenderer SR = LightRay.GetComponent<SpriteRenderer>();
        // Keeps each ray's RGB and replaces only the alpha byte.
        SR.color = new Color32(((Color32)SR.color).r, ((Color32)SR.color).g, ((Color32)SR.color).b, (byte)alpha);
    }

    private void SetLightRayColor(GameObject LightRay, Color32 color)
    {
        SpriteRenderer SR = LightRay.GetComponent<SpriteRenderer>();
        SR.color = color;
    }
}
