using UnityEngine;

/// <summary>
/// Picks and shows one hat object from Hats for the character at the transform root. Awake chooses
/// HatID from the room type, the scene name, LevelManager's equipped hat or the saved EquippedHat
/// preference, equipping through LevelManager where needed, then activates only that entry. SetHat
/// swaps hats later and calls the HatInternal hooks on a manual change.
/// </summary>
public class HatController : MonoBehaviour {
    public GameObject CurrentHat;
    [HideInInspector]
    public int HatID;
    public bool IsFallen = false;
    /// <summary>
    /// Awake maps equipped id n to Hats[n + 1]; for example, saved hat 3 shows Hats[4], and the
    /// Palace_Lab case equips 15 and shows Hats[16].
    /// </summary>
    public GameObject[] Hats;

    // Use this for initialization
    private void Awake () {
        IsFallen = false;
        HatID = 1;
        if (LevelManager.CurrentRoomType == RoomTypes.Intro)
        {
            LevelManager.EquippedHat = 0;
            GameObject.FindWithTag("hat_slot").GetComponent<EquipSlot>().Equip(0, true, false, false);
        }
        else if (LevelManager.SceneNameContains("Palace_Lab"))
        {
            HatID = 16;
            LevelManager.EquipObject(15, true, false, false);
        }
        else if (LevelManager.Initialized)
            HatID = LevelManager.EquippedHat + 1;
        else if (PlayerPrefs.HasKey("EquippedHat"))
        {
            int id = PlayerPrefs.GetInt("EquippedHat");
            LevelManager.EquipObject(id, true, false, false);
            HatID = id + 1; 
        }
        else
            LevelManager.EquipObject(0, true, false, false);

        // Every hat is deactivated first so exactly one stays visible.
        foreach (GameObject Hat in Hats)
            Hat.SetActive(false);

        CurrentHat = Hats[HatID];
        Hats[HatID].SetActive(true);
    }

    private void Start()
    {
    }

    /// <summary>
    /// hat_id indexes Hats directly. The new hat takes the root's material and loses children whose
    /// names contain Clone. While IsFallen, the hat is only recorded, not activated. A manual
    /// change calls OnRemoved on the old hat, and OnFit on the new one after matching its renderer
    /// to the root's.
    /// </summary>
    public void SetHat(int hat_id, bool manual = false)
    {
        if (CurrentHat != null && manual)
            CurrentHat.GetComponent<HatInternal>().OnRemoved();
        
        CurrentHat = Hats[hat_id];
        CurrentHat.GetComponent<Renderer>().material = transform.root.gameObject.GetComponent<Renderer>().material;
        foreach (Transform child in CurrentHat.transform)
            if (child.name.Contains("Clone"))
                Destroy(child.gameObject);


        if (!IsFallen)
        {
            foreach (GameObject Hat in Hats)
                Hat.SetActive(false);

            CurrentHat.SetActive(true);
            BraveLordController BraveLord = transform.root.gameObject.GetComponent<BraveLordController>();
            if (BraveLord != null)
                transform.root.gameObject.GetComponent<BraveLordController>().LoadHat();


            if (manual)
            {
                CurrentHat.GetComponent<HatInternal>().RendererEnabled(transform.root.gameObject.GetComponent<Renderer>().enabled);
                CurrentHat.GetComponent<HatInternal>().OnFit();
            }
        }
    }
}
