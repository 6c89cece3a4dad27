/*
 * Cycles GUISetup.current_type through the TypeSprites indices and shows the matching icon on the
 * first child. The choice is stored in PlayerPrefs, and Start restores it. The button deactivates
 * itself when the editor is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorTypeButton : MonoBehaviour
{
    public Sprite[] TypeSprites;
    SpriteRenderer icon;

    private void Start()
    {
        GUISetup.current_type = PlayerPrefs.GetInt("EditorType");
        icon = transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();
        SwitchSprite();
    }

    void OnMouseOver()
    {
        if(Input.GetMouseButtonDown(1))
        { 
            // A right click steps forward and a left click steps back, and both wrap around.
            // Example: with 16 sprites, 15 goes to 0 and 0 goes to 15.
            GUISetup.current_type = GUISetup.current_type < TypeSprites.Length - 1 ? GUISetup.current_type + 1 : 0;
        }
        else if (Input.GetMouseButtonDown(0)) 
        {
            GUISetup.current_type = GUISetup.current_type > 0 ? GUISetup.current_type - 1 : TypeSprites.Length - 1;
        }

        PlayerPrefs.SetInt("EditorType", GUISetup.current_type);
        SwitchSprite();
    }

    void SwitchSprite()
    {
        icon.sprite = TypeSprites[GUISetup.current_type];
        // The icon position is reset first, so the offsets below never build up across calls.
        icon.transform.localPosition = new Vector3(0, 0, -0.09f);

        // Types 6 and 7 shift right by 0.01, types 10 to 12 shift right by 0.03, and type 15
        // shifts left by 0.015. Every other type stays centred.
        switch (GUISetup.current_type)
        {
            case (6):
            case (7):
                icon.transform.localPosition = new Vector3(icon.transform.localPosition.x + 0.01f, icon.transform.localPosition.y, icon.transform.localPosition.z);
                break;
            case (10):
            case (11):
            case (12):
                icon.transform.localPosition = new Vector3(icon.transform.localPosition.x + 0.03f, icon.transform.localPosition.y, icon.transform.localPosition.z);
                break;
            case (15):
                icon.transform.localPosition = new Vector3(icon.transform.localPosition.x - 0.015f, icon.transform.localPosition.y, icon.transform.localPosition.z);
                break;
        }
    }

    void Update()
    {
        if (!GUISetup.editor_enabled && gameObject.activeSelf)
            gameObject.SetActive(false);
    }
}
