/*
 * Draws a note label over every trap in the current area while the GUISetup editor is on, reading
 * the skin, base style and flag from the GUISetup on the same GameObject. Labels of overlapping
 * bullet traps are nudged apart so both stay readable.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUITraps : MonoBehaviour
{
    private GUISetup gui_setup;
    // Use this for initialization
    void Start()
    {
        gui_setup = GetComponent<GUISetup>();
    }

    private void OnGUI()
    {
        GUI.skin = gui_setup.customSkin;
        // Depth 1 draws these labels beneath GUISetup's controls at depth 0.
        GUI.depth = 1;

        int editor_size = CamerasInit.Multiplier > 1 ? 16 : 12;

        if (GUISetup.editor_enabled)
        {
            GUIStyle style = gui_setup.base_style;
            gui_setup.base_style.fontSize = editor_size;
            style.fontSize = editor_size;

            foreach (GameObject trap in GameObject.FindGameObjectsWithTag("trap"))
            {
                Vector3 pos = Camera.main.WorldToScreenPoint(trap.transform.position);

                // Only traps whose second '_' part equals the zero-padded current area are
                // labelled; area 4 matches "04" and area 12 matches "12".
                if (trap.name.Split('_')[1] == pad(TrapController.currentArea))
                {
                    if (trap.GetComponent<Bullet_Trap>() != null)
                    {
                        Bullet_Trap bt = trap.GetComponent<Bullet_Trap>();

                        // CHECK NEIGHBOURS
                        if (!bt.TrapOverlapChecked)
                            bt.GetOverlappingTraps();

                        // With more than one overlapping trap, the label moves 15 pixels along the
                        // trap's facing so neighbouring labels don't cover each other.
                        if (bt.OverlappingTraps.Count > 1)
                        {
                            int diff = 15;
                            if (bt.isWall)
                                pos.x += bt.facingRight ? diff : -diff;
                            else
                                pos.y += bt.facingDown ? -diff : diff;
                        }
                    }

                    string note = trap.name.Split('_')[2];
                    // Screen y is flipped because WorldToScreenPoint counts from the bottom and
                    // GUI rects count from the top; the black copy, offset 2 pixels, acts as a
                    // shadow under the yellow text.
                    GUI.Label(new Rect(pos.x - 38, Screen.height - pos.y - 12, 80, 30), "<color=black>" + note + "</color>", style);
                    GUI.Label(new Rect(pos.x - 40, Screen.height - pos.y - 14, 80, 30), "<color=yellow>" + note + "</color>", gui_setup.base_style);
                }
            }
        }
    }

    private string pad(int n)
    {
        return (n < 10 ? ("0" + n) : n.ToString());
    }
}
