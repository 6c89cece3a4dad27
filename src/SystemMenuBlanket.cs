/*
 * Provides a full-screen overlay behind system menus that fades in to its authored alpha and fades
 * out before deactivating. Clicking it closes the menus.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

//Blanket applied to system menus such as options and extras
public class SystemMenuBlanket : MonoBehaviour
{
    public SpriteRenderer Renderer = null;
    private float BaseAlpha = 0f;

    void Start()
    {
        transform.position = new Vector3(0, 0, transform.position.z);
        Renderer = GetComponent<SpriteRenderer>();
        // Covers the screen plus 10 pixels on each axis, e.g. width 1920, UnitsPerPixel 0.01 and a
        // sprite width of 1 give x scale 19.3.
        transform.localScale = new Vector3((Screen.width + 10) * CamerasInit.UnitsPerPixel / Renderer.sprite.bounds.size.x, (Screen.height + 10) * CamerasInit.UnitsPerPixel / Renderer.sprite.bounds.size.y, transform.localScale.z);
        // The authored alpha becomes the fade-in target before the object hides itself.
        BaseAlpha = Renderer.color.a;
        gameObject.SetActive(false);
    }

    public void FadeOut()
    {
        // Does nothing when the object is already inactive.
        if (gameObject.activeSelf) InvokeRepeating("CoFadeOut", 0.001f, 0.01f);
    }

    void CoFadeOut ()
    {
        // Steps of 0.05 continue until alpha drops below zero. It is then clamped to 0 and the
        // object is deactivated.
        if (Renderer.color.a >= 0)
        {
            Renderer.color = new Color (Renderer.color.r,Renderer.color.g,Renderer.color.b, Renderer.color.a - 0.05f);
        }
        else
        {
            CancelInvoke("CoFadeOut");
            Renderer.color = new Color (Renderer.color.r,Renderer.color.g,Renderer.color.b, 0f);
            gameObject.SetActive(false);
        }
    }

    public void FadeIn(float speed = 0.015f)
    {
        gameObject.SetActive(true);
        Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 0f);
        // The speed argument is the interval between steps; the first step comes after 0.08 s.
        InvokeRepeating("CoFadeIn", 0.08f, speed);
    }

    void CoFadeIn ()
    {
        // Alpha rises in steps of 0.05 until it exceeds BaseAlpha and is then clamped back to it,
        // e.g. 0.5 → 0.55 → 0.5.
        if (Renderer.color.a <= BaseAlpha)
        {
            Renderer.color = new Color (Renderer.color.r,Renderer.color.g,Renderer.color.b, Renderer.color.a + 0.05f);
        }
        else
        {
            CancelInvoke("CoFadeIn");
            Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, BaseAlpha);
        }
    }

    void OnMouseDown()
    {
        // Scenes whose name contains "Title" use the forced close instead.
        if (!SceneManager.GetActiveScene().name.Contains("Title")) MainSetup.CloseSystemMenus();
        else MainSetup.ForceCloseSystemMenus();
    }
}
