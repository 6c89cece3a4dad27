/*
 * Shows the key, coin and gem counts kept in PlayerPrefs and handles the curse bar. Static methods
 * change the counts from anywhere and only raise static flags; Update polls those flags, clears
 * each one and reloads or blinks the matching display, so the screen catches up on the next frame.
 * Update also starts or removes the curse from its two flags, and in dev mode a key adds one of
 * each kind of loot.
 */
using UnityEngine;

public class LootMenu : MonoBehaviour {
    private ShopController Shop;

    public GameObject Keys;
    public GameObject Coins;
    public GameObject Gems;
    
    public static bool CoinsLoad = false;
    public static bool GemsLoad = false;
    public static bool KeysLoad = false;

    public static bool KeysBlink = false;
    public static bool CoinsBlink = false;
    public static bool GemsBlink = false;

    public static bool Bring_TheCurse = false;
    public static bool Remove_TheCurse = false;

    public GameObject CurseBar;

    public KeyCode FillLootButton;

	/// <summary>
	/// The flags are static and outlive scene loads, so they are cleared here to drop requests left
	/// over from the previous scene.
	/// </summary>
	void Awake () {
        KeysLoad = false;
        CoinsLoad = false;
        GemsLoad = false;

        KeysBlink = false;
        CoinsBlink = false;
        GemsBlink = false;

        CurseBar.SetActive(true);
        Bring_TheCurse = false;
    }

    // Used to Control Pickup Collections
    public static void PickupKey()
    {
        Pickup("Keys", 1);
        KeysLoad = true;
    }

    public static void PickupCoin()
    {
        Pickup("Coins", 1);
        CoinsLoad = true;
    }

    public static void PickupCoins(int amount)
    {
        Pickup("Coins", amount);
        CoinsLoad = true;
    }

    public static void PickupGem()
    {
        Pickup("Gems", 1);
        GemsLoad = true;
    }

    /// <summary>
    /// Counts are capped at 999, the most the three-digit display can show; for example, 995 plus
    /// 10 is stored as 999.
    /// </summary>
    private static void Pickup(string ItemName, int amount = 1)
    {
        int Value = PlayerPrefs.GetInt(ItemName);

        if(Value + amount >= 999)
            Value = 999;
        else
            Value += amount;
        
        PlayerPrefs.SetInt(ItemName, Value);
    }

    // For shop
    // This is where all the magic happens... *e*
    public static bool ConsumeKey(int amount)
    {
        // A zero or negative amount fails without touching the count or blinking, and the same
        // holds for coins and gems.
        return (amount > 0) ? Consume("Keys", amount) : false;
    }

    public static bool ConsumeCoin(int amount)
    {
        return (amount > 0) ? Consume("Coins", amount) : false;
    }

    public static bool ConsumeGem(int amount)
    {
        return (amount > 0) ? Consume("Gems", amount) : false;
    }

    private static bool Consume(string ItemName, int amount)
    {
        int Value = PlayerPrefs.GetInt(ItemName);

        // A shortfall changes nothing and only blinks the display; for example, 3 coins against a
        // price of 5 returns false.
        if(Value - amount < 0)
        {
            // Blink the LootboxItem
            switch(ItemName)
            {
                case "Keys":
                    KeysBlink = true;
                    break;

                case "Coins":
                    CoinsBlink = true;
                    break;

                case "Gems":
                    GemsBlink = true;
                    break;
            }

            return false;
        }
        else
        {
            // With enough loot, the count drops and is saved before the display is told to reload.
            Value -= amount;
            PlayerPrefs.SetInt(ItemName, Value);

            // Load this item :D
            // Use the Bools, so I can distinguish what was changed
            switch(ItemName)
            {
                case "Keys":
                    KeysLoad = true;
                    break;

                case "Coins":
                    CoinsLoad = true;
                    break;

                case "Gems":
                    GemsLoad = true;
                    break;
            }

            return true;
        }
    }

	// Use this for initialization
	void Start()
    {
        Keys.GetComponent<LootMenuItem>().Load("Keys");
        Coins.GetComponent<LootMenuItem>().Load("Coins");
        Gems.GetComponent<LootMenuItem>().Load("Gems");

        // The shop is found by tag and stays null in scenes without one, so the dev fill skips the
        // buy button refresh there.
        GameObject ShopObject = GameObject.FindWithTag("shop");

        if(ShopObject != null)
        {
            Shop = ShopObject.GetComponent<ShopController>();
        }
	}
	
	// Update is called once per frame
	void Update () {
        if(Bring_TheCurse)
        {
            Bring_TheCurse = false;

            // The curse is saved under the TheCurse key, which Remove_TheCurse deletes; an object
            // tagged curse, when present, gets 190 added.
            PlayerPrefs.SetInt("TheCurse", 1);
            CurseBar.SetActive(true);

            GetComponent<Animator>().Play("cursebar_start");
            CurseBar.GetComponent<CurseController>().CurseStartAuraBurst();

            GameObject PCurse = GameObject.FindWithTag("curse");

            if(PCurse != null)
            {
                CurseController CController = PCurse.GetComponent<CurseController>();
                CController.AddCurse(190);
            }
        }

        if(Remove_TheCurse)
        {
            Remove_TheCurse = false;

            PlayerPrefs.DeleteKey("TheCurse");
            CurseBar.SetActive(false);
            GetComponent<Animator>().Play("cursebar_hold");
        }

        // For testing purposes :P
        if(LevelManager.DevMode && Input.GetKeyUp(FillLootButton))
        {
            // Each press adds one key, one coin and one gem through the normal pickup path, which
            // also raises the reload flags handled below.
            PickupKey();
            PickupCoin();
            PickupGem();

            if(Shop != null)
            {
                Shop.UpdateBuyButton(false);
            }
        }

        // Controls the Lootboxes :D
        if(KeysBlink)
        {
            // Each flag is cleared before its action runs, so one request triggers one blink or
            // one reload.
            KeysBlink = false;
            Keys.GetComponent<LootMenuItem>().Blink();
        }

        if(KeysLoad)
        {
            KeysLoad = false;
            Keys.GetComponent<LootMenuItem>().Load("Keys");
        }

        if(CoinsBlink)
        {
            CoinsBlink = false;
            Coins.GetComponent<LootMenuItem>().Blink();
        }

        if(CoinsLoad)
        {
            CoinsLoad = false;
            Coins.GetComponent<LootMenuItem>().Load("Coins");
        }

        if(GemsBlink)
        {
            GemsBlink = false;
            Gems.GetComponent<LootMenuItem>().Blink();
        }

        if(GemsLoad)
        {
            GemsLoad = false;
            Gems.GetComponent<LootMenuItem>().Load("Gems");
        }
    }
}
