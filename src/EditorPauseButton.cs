/*
 * A click passes PatternCharacter to GUISetup.InsertPatternText; the button deactivates itself
 * once the editor is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorPauseButton : MonoBehaviour
{
    public char PatternCharacter;

    void OnMouseDown()
    {
        GUISetup.InsertPatternText(PatternCharacter.ToString());
    }

    void Update()
    {
        if (!GUISetup.editor_enabled && gameObject.activeSelf)
            gameObject.SetActive(false);
    }
}
