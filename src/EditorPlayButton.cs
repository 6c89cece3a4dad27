/*
 * A click toggles GUISetup.run_editor. While the editor is enabled, the sprite follows that flag
 * each frame: PlaySprites[0] when it is off and PlaySprites[1] when it is on. Once the editor is
 * disabled, the button deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorPlayButton : MonoBehaviour
{
    public Sprite[] PlaySprites;
    private SpriteRenderer button_renderer;

    void Start()
    {
        button_renderer = GetComponent<SpriteRenderer>();
        button_renderer.sprite = PlaySprites[0];
    }

    void OnMouseDown()
    {
        GUISetup.run_editor = !GUISetup.run_editor;
    }

    void Update()
    {
        if (GUISetup.editor_enabled)
        {
            if (GUISetup.run_editor && button_renderer.sprite == PlaySprites[0])
            {
                button_renderer.sprite = PlaySprites[1];
            }
            else if (!GUISetup.run_editor && button_renderer.sprite == PlaySprites[1])
            {
                button_renderer.sprite = PlaySprites[0];
            }
        }
        if (!GUISetup.editor_enabled && gameObject.activeSelf)
            gameObject.SetActive(false);
    }
}
