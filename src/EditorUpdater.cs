/*
 * Edit-mode-running base class offering an overridable, empty Init hook.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorUpdater : MonoBehaviour
{
    public static bool Enabled = false;

    public virtual void Init()
    {

    }
}
