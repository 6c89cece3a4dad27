/*
 * Runs a shop display of up to six products in two rows of three, with a price balloon over the
 * selected product. Start calls Init, which copies product data from LevelManager, builds the
 * descriptions and places the sprites. After one second, Start begins a repeating timer that
 * throttles held arrow input. Update moves the selection through SetSelection, buys with
 * Jump/Confirm by spending coins or gems through LootMenu, and closes the balloon or leaves the
 * room with Cancel. Prices are strings such as "10c" or "5g", and ShopPriceBaloon parses them into
 * the CoinCost and GemCost values that the purchase code spends.
 */
using UnityEngine;
using System.Collections;

public class ShopController : EditorUpdater
{
	//Inventory UI
	InventoryController Inventory;
	//Is this is a shop with multiple items?
	bool IsShelf;
	/// <summary>
	/// CoReloadPrices waits on this flag so that discounts are applied only after Init has loaded
	/// the prices.
	/// </summary>
	bool InitDone;

	public Sprite[] ShopSprites;
	/// <summary>
	/// 0 means nothing is selected yet. Values 1 to 3 are products A to C in row 0, and 4 to 6 are
	/// D to F in row 1.
	/// </summary>
	public int SelectedProduct;
	/// <summary>
	/// SetSelection copies the selected product into these three fields. The purchase code and
	/// UpdateBuyButton read them.
	/// </summary>
	public int SelectedProduct_ID;
	public int SelectedProduct_Amount;
	public bool SelectedProduct_IsHat;

	/// <summary>
	/// 0 for products 1 to 3 and 1 for products 4 to 6. Vertical input toggles it, and SetSelection
	/// then moves the selection into that row.
	/// </summary>
	private int current_row;

	public InventorySlot SlotPrefab;
	public SpriteRenderer SlotA;
	public SpriteRenderer SlotB;
	public SpriteRenderer SlotC;

	public SpriteRenderer SlotD;
	public SpriteRenderer SlotE;
	public SpriteRenderer SlotF;

	public GameObject HatHolderA;
	public GameObject HatHolderB;
	public GameObject HatHolderC;

	public GameObject HatHolderD;
	public GameObject HatHolderE;
	public GameObject HatHolderF;

	public ShopPriceBaloon PriceBaloon;
	public AudioClip buy_sound;

	public int ProductA;
	public bool ProductA_IsHat;
	/// <summary>
	/// A number followed by "c" for coins or "g" for gems, in either case. It is read with
	/// int.Parse, so any other extra characters throw.
	/// </summary>
	public string ProductA_Price;
	public int ProductA_Amount;
	public string ProductA_Desc;

	public int ProductB;
	public bool ProductB_IsHat;
	public string ProductB_Price;
	public int ProductB_Amount;
	public string ProductB_Desc;

	public int ProductC;
	public bool ProductC_IsHat;
	public string ProductC_Price;
	public int ProductC_Amount;
	public string ProductC_Desc;

	public int ProductD;
	public bool ProductD_IsHat;
	public string ProductD_Price;
	public int ProductD_Amount;
	public string ProductD_Desc;

	public int ProductE;
	public bool ProductE_IsHat;
	public string ProductE_Price;
	public int ProductE_Amount;
	public string ProductE_Desc;

	public int ProductF;
	public bool ProductF_IsHat;
	public string ProductF_Price;
	public int ProductF_Amount;
	public string ProductF_Desc;

	/// <summary>
	/// Count of HoldInputTimer ticks, 0.05 s apart, that must pass before a held axis moves again.
	/// 6 ticks is about 0.3 s per repeat.
	/// </summary>
	private int HoldDelay = 6;
	private int HoldHorizontalInput;
	/// <summary>
	/// Counts the moves made during one press. A queued move is replayed on release only if this is
	/// at most 1.
	/// </summary>
	private int HorizontalHoldTimes;

	private int HoldVerticalInput;
	private int VerticalHoldTimes;     

	//Input Control
	[HideInInspector]
	public bool JumpPressed;

	[HideInInspector]
	public bool CancelPressed;

	/// <summary>
	/// Axis value stored when a move arrives while the animator is busy. Update replays it once the
	/// axis returns to zero.
	/// </summary>
	private float ActiveQueueHorizontal;
	private float ActiveQueueVertical;

	[HideInInspector]
	public bool Opening;

	//Control
	private bool DiscountsActive;

	#region START

	IEnumerator Start() 
	{
		// Outside play mode the coroutine does nothing, so the editor never runs the shop setup.
		if (!Application.isPlaying) {
			yield break;
		}

		InitDone = false;

		Opening = true;
		SelectedProduct = 0;
		Init();

		Inventory = GameObject.FindWithTag("inventory").GetComponent<InventoryController>();

		yield return new WaitForSeconds(1f);

		Opening = false;

		// First tick after 0.01 s, then every 0.05 s. Until then the hold counters never count
		// down.
		InvokeRepeating("HoldInputTimer", 0.01f, 0.05f);
	}

	void OpenBaloon()
	{
		StartCoroutine(CoOpenBaloon());
	}

	IEnumerator CoOpenBaloon()
	{
		Opening = true;
		yield return new WaitForSeconds(0.3f);	

		// If a pausing dialogue is running, or the opening text has been neither skipped nor just
		// read, Opening is cleared. Update then calls OpenBaloon again next frame, so the check
		// repeats every 0.3 s until it passes.
		if ((DialogueController.Running && !DialogueController.NoPause) || (!DialogueController.Skip_OP && !DialogueController.OP_JustRead)) {
			Opening = false;
			yield break;
		}

		// From SelectedProduct 0 in row 0, a positive move gives 0 < 3, so SelectedProduct becomes
		// 1 (product A).
		SetSelection(1);

		UpdateBuyButton(true);

		this.GetComponent<Animator>().Play("open");
	}

	#endregion

	#region INPUT FREEZE TIMER

	void HoldInputTimer()
	{
		// Counts each hold counter down by one per tick until it reaches zero, which re-enables
		// that axis in Update.
		if(HoldHorizontalInput > 0) {
			HoldHorizontalInput--;
			if(HoldHorizontalInput < 0) {
				HoldHorizontalInput = 0;
			}
		}
		if(HoldVerticalInput > 0) {
			HoldVerticalInput--;
			if(HoldVerticalInput < 0) {
				HoldVerticalInput = 0;
			}
		}
	}

	#endregion

	#region UPDATE

	void Update()
	{
		if (!Application.isPlaying) {
			return;
		}

		// Nothing is selected yet, so the balloon is opened and the frame ends here.
		if(SelectedProduct == 0 && !Opening){
			OpenBaloon();
			return;
		}

		// Closes the product display if it is resting in "hold" while a non-shop dialogue runs or
		// a room exit is pending.
		if ((DialogueController.Running && !DialogueController.ShopTextRunning) || MainSetup.DoExitRoomDelayed > 0f || ExitRoom.Go) {	

			if (this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold")) {
				this.GetComponent<Animator>().Play("close");
			}
		}

		// All input is ignored while a system menu, the inventory or a non-shop dialogue is open.
		if(MainSetup.AnySystemMenuOpened || DialogueController.EndLevel || Inventory.Opened || (DialogueController.Running && !DialogueController.ShopTextRunning)) {
			return;
		}

		//HORIZONTAL ARROWS INPUT
		float horizontalInput = Input.GetAxis("Horizontal");

		// A move fires only when the axis is past 0.5, the hold countdown has expired and a
		// product is selected.
		if(Mathf.Abs(horizontalInput) > 0.5f && HoldHorizontalInput == 0 && SelectedProduct > 0) {
			// Moves at once if the animator rests in "hold" with nothing queued, or in "hidden".
			// During other states the direction is queued instead.
			if((!this.GetComponent<Animator>().GetBool("Queued") && this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold")) || (this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hidden"))) {
				HorizontalHoldTimes++;
				//Select
				SetSelection(horizontalInput);
				//Animate
				if(SelectedProduct > 0) {
					if(this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hidden")) {
						this.GetComponent<Animator>().Play("open");
					}
					if(this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold")) {
						this.GetComponent<Animator>().Play("switch");
					}
				} else {
					if(this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold")) {
						this.GetComponent<Animator>().Play("close");
					}
				}
			} else {
				ActiveQueueHorizontal = horizontalInput;
			}
			// Resetting the countdown on every accepted press makes a held axis repeat every
			// HoldDelay ticks.
			HoldHorizontalInput = HoldDelay;
		} else {
			if(horizontalInput == 0) {
				// Example: tapping right during "switch" stores 1 in the queue with
				// HorizontalHoldTimes at 0. On release, SetSelection(1) runs and "Queued" is set,
				// which SwitchPosition later clears.
				if(HorizontalHoldTimes <= 1 && Mathf.Abs(ActiveQueueHorizontal) > 0f) {
					SetSelection(ActiveQueueHorizontal);
					this.GetComponent<Animator>().SetBool("Queued", true);
					ActiveQueueHorizontal = 0f;
				} else {
					ActiveQueueHorizontal = 0f;
				}
				HorizontalHoldTimes = 0;
				// Clearing the counters on release lets the next press act immediately instead of
				// waiting for the timer.
				HoldHorizontalInput = 0;
			}
		}

		//VERTICAL ARROWS INPUT
		if (IsShelf) {
			float verticalInput = Input.GetAxis("Vertical");
			if (Mathf.Abs (verticalInput) > 0.5f && HoldVerticalInput == 0 && SelectedProduct > 0) {
				if ((!this.GetComponent<Animator> ().GetBool ("Queued") && this.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("hold")) || (this.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("hidden"))) {
					VerticalHoldTimes++;
					//Select
					current_row = current_row == 0 ? 1 : 0;
					SetSelection (horizontalInput);
					//Animate
					if (SelectedProduct > 0) {
						if (this.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("hidden")) {
							this.GetComponent<Animator> ().Play ("open");
						}
						if (this.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("hold")) {
							this.GetComponent<Animator> ().Play ("switch");
						}
					} else {
						if (this.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("hold")) {
							this.GetComponent<Animator> ().Play ("close");
						}
					}
				} else {
					ActiveQueueVertical = verticalInput;
				}
				HoldVerticalInput = HoldDelay;
			} else {
				if (verticalInput == 0) {
					if (VerticalHoldTimes <= 1 && Mathf.Abs (ActiveQueueVertical) > 0f) {
						current_row = current_row == 0 ? 1 : 0;
						SetSelection (horizontalInput);
						this.GetComponent<Animator> ().SetBool ("Queued", true);
						ActiveQueueVertical = 0f;
					} else {
						ActiveQueueVertical = 0f;
					}
					VerticalHoldTimes = 0;
					HoldVerticalInput = 0;
				}
			}
		}

		float jumpInput = Input.GetAxis("Jump/Confirm");
		// JumpPressed makes this edge-triggered, so holding the button acts once until the axis
		// returns to zero.
		if (jumpInput != 0 && !JumpPressed) {
			// The first press opens the price balloon. A later press while the balloon is in
			// "hold" and the product isn't sold out makes the purchase.
			if ((!PriceBaloon.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold") && (this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold") || this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("open")))) {

				PriceBaloon.GetComponent<Animator>().Play("open");

			} else if (PriceBaloon.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold") && PriceBaloon.BuyButton.GetComponent<SpriteRenderer>().sprite != PriceBaloon.BuyButton_SpriteSold)	{
				
				if(SelectedProduct_ID == 15) {
					// Product ID 15 spends the gem cost for 50 coins, and only while the player
					// holds fewer than 999 coins.
					if(PlayerPrefs.GetInt("Coins") < 999 && LootMenu.ConsumeGem(PriceBaloon.GemCost)) {
						LootMenu.PickupCoins(50);
						LevelManager.PlaySoundAt(this.buy_sound, this.transform.position, 1.2f);
						SteamAchievements.UnlockSteamAchievement("ACH_ECO_BUBBLE");

						SteamAchievements.UnlockSteamAchievement("ACH_CARELESS_SPEND", .85f);
					}
				} else if(Inventory.SlotAmountByID(SelectedProduct_ID, SelectedProduct_IsHat) < 99 && (LootMenu.ConsumeCoin(PriceBaloon.CoinCost) || LootMenu.ConsumeGem(PriceBaloon.GemCost))) {
					if(!SelectedProduct_IsHat) {
						Inventory.BuyItem(SelectedProduct_ID, SelectedProduct_Amount);
					} else {
						Inventory.BuyHat(SelectedProduct_ID);
					}
					LevelManager.PlaySoundAt(this.buy_sound, this.transform.position, 1.2f);

					this.GetComponent<Animator>().Play("pulse");

					SteamAchievements.UnlockSteamAchievement("ACH_CARELESS_SPEND");
					SteamAchievements.CheckItemCompletion();
				}
				//Update Baloon buy button
				UpdateBuyButton(false);
			}

			JumpPressed = true;

		} else if (jumpInput == 0 && JumpPressed) {

			JumpPressed = false;
		}

		// CANCEL
		float cancelInput = Input.GetAxis("Cancel");
		if (cancelInput != 0 && !CancelPressed) {
			
			// The first cancel closes an open balloon. If the button shows sold or has zero scale,
			// cancel instead schedules a room exit in 0.2 s.
			if (PriceBaloon.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold")  && PriceBaloon.BuyButton.GetComponent<SpriteRenderer>().sprite != PriceBaloon.BuyButton_SpriteSold) {
				PriceBaloon.GetComponent<Animator>().Play("close");

			} else if (!this.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hidden")) {

				if (PriceBaloon.BuyButton.GetComponent<SpriteRenderer>().sprite == PriceBaloon.BuyButton_SpriteSold || PriceBaloon.BuyButton.transform.localScale == Vector3.zero) {
					MainSetup.DoExitRoomDelayed = 0.2f;
				}
			}

			CancelPressed = true;

		} else if (cancelInput == 0 && CancelPressed) {
			
			CancelPressed = false;
		}
	}
	#endregion

	#region HOLDMOVEMENT

	/// <summary>
	/// A_row_clamp and B_row_clamp are the first and last index of the current row: 1 to 3 for row
	/// 0 and 4 to 6 for row 1.
	/// </summary>
	void SetSelection(float h_move)
	{
		//VERTICAL MOVE
		int A_row_clamp = current_row == 0 ? 1 : 4;
		int B_row_clamp = current_row == 0 ? 3 : 6;

		// Moves the selection into the current row before any horizontal step, so a row toggle
		// alone keeps the column.
		if (current_row == 1 && SelectedProduct < A_row_clamp) {
			SelectedProduct += 3;
		}
		if (current_row == 0 && SelectedProduct > B_row_clamp) {
			SelectedProduct -= 3;
		}

		//HORIZONTAL MOVE
		if(h_move > 0) {
			// Wraps around. In row 0, right from 3 gives 1 and left from 1 gives 3. An h_move of 0
			// only does the row adjustment.
			if(SelectedProduct < B_row_clamp) {
				SelectedProduct++;
			} else {
				SelectedProduct = A_row_clamp;
			}
		} else if (h_move < 0) {
			if(SelectedProduct > A_row_clamp) {
				SelectedProduct--;	
			} else {
				SelectedProduct = B_row_clamp;
			}
		}

		// For values outside 1 to 6, the selected fields and shop text stay unchanged.
		switch(SelectedProduct) {
			case 1:
				SelectedProduct_ID = ProductA;
				SelectedProduct_IsHat = ProductA_IsHat;
				SelectedProduct_Amount = ProductA_Amount;
				DialogueController.RunShopText(ProductA_Desc + "{shop_hold}");
				break;
			case 2:
				SelectedProduct_ID = ProductB;
				SelectedProduct_IsHat = ProductB_IsHat;
				SelectedProduct_Amount = ProductB_Amount;
				DialogueController.RunShopText(ProductB_Desc + "{shop_hold}");
				break;
			case 3:
				SelectedProduct_ID = ProductC;
				SelectedProduct_IsHat = ProductC_IsHat;
				SelectedProduct_Amount = ProductC_Amount;
				DialogueController.RunShopText(ProductC_Desc + "{shop_hold}");
				break;
			case 4:
				SelectedProduct_ID = ProductD;
				SelectedProduct_IsHat = ProductD_IsHat;
				SelectedProduct_Amount = ProductD_Amount;
				DialogueController.RunShopText(ProductD_Desc + "{shop_hold}");
				break;
			case 5:
				SelectedProduct_ID = ProductE;
				SelectedProduct_IsHat = ProductE_IsHat;
				SelectedProduct_Amount = ProductE_Amount;
				DialogueController.RunShopText(ProductE_Desc + "{shop_hold}");
				break;
			case 6:
				SelectedProduct_ID = ProductF;
				SelectedProduct_IsHat = ProductF_IsHat;
				SelectedProduct_Amount = ProductF_Amount;
				DialogueController.RunShopText(ProductF_Desc + "{shop_hold}");
				break;
		}

		// The animator reads this value, so it must match the final index after wrapping.
		this.GetComponent<Animator>().SetInteger("CurrentSelection", SelectedProduct);
	}
	#endregion

	#region PER ITEM CONTROL METHODS

	/// <summary>
	/// Reads PriceBaloon.CoinCost and GemCost. SetPrice for the current product must run first for
	/// the check to match it, as SwitchPosition does.
	/// </summary>
	public void UpdateBuyButton(bool hide)
	{
		if(SelectedProduct_IsHat) {
			// A hat already in the inventory shows the sold sprite and forces the balloon into
			// "hold". The return skips the hide and the affordability checks.
			if(Inventory.FindSlotByID(SelectedProduct_ID, SelectedProduct_IsHat) != null) {
				PriceBaloon.BuyButton.GetComponent<SpriteRenderer>().sprite = PriceBaloon.BuyButton_SpriteSold;
				this.PriceBaloon.GetComponent<Animator>().Play("hold");
				return;
			}
		}

		if(hide) {
			this.PriceBaloon.GetComponent<Animator>().Play("hidden");
		}

		// Matches the purchase code: the ID 15 exchange is disabled at 999 or more coins.
		if(SelectedProduct_ID == 15 && PlayerPrefs.GetInt("Coins") >= 999) {
			PriceBaloon.BuyButton.GetComponent<SpriteRenderer>().sprite = PriceBaloon.BuyButton_SpriteOff;

		} else if(Inventory.SlotAmountByID(SelectedProduct_ID, SelectedProduct_IsHat) == 99 || PriceBaloon.CoinCost > PlayerPrefs.GetInt("Coins") || PriceBaloon.GemCost > PlayerPrefs.GetInt("Gems")) {
			PriceBaloon.BuyButton.GetComponent<SpriteRenderer>().sprite = PriceBaloon.BuyButton_SpriteOff;
		} else {
			PriceBaloon.BuyButton.GetComponent<SpriteRenderer>().sprite = PriceBaloon.BuyButton_SpriteOn;
		}
	}
	#endregion

	#region EVENT LISTENERS

	/// <summary>
	/// Public entry point. It runs as a coroutine so it can wait for Init.
	/// </summary>
	public void ReloadPrices(bool discounts)
	{
		StartCoroutine(CoReloadPrices(discounts));
	}
	#endregion

	#region COROUTINES

	IEnumerator CoReloadPrices(bool discounts)
	{
		// Polls every 0.15 s, so prices copied in Init are not overwritten after being modified.
		while(!InitDone) {
			yield return new WaitForSeconds(0.15f);
		}

		// Applies the change only when the requested state differs from the current one. Repeated
		// calls with the same flag leave prices alone.
		if(discounts &&  DiscountsActive == false) {
			ProductA_Price = ModifyPrice(ProductA_Price, true);
			ProductB_Price = ModifyPrice(ProductB_Price, true);
			ProductC_Price = ModifyPrice(ProductC_Price, true);

			ProductD_Price = ModifyPrice(ProductD_Price, true);
			ProductE_Price = ModifyPrice(ProductE_Price, true);
			ProductF_Price = ModifyPrice(ProductF_Price, true);

			DiscountsActive = true;
		} else if (!discounts && DiscountsActive) {
			ProductA_Price = ModifyPrice(ProductA_Price, false);
			ProductB_Price = ModifyPrice(ProductB_Price, false);
			ProductC_Price = ModifyPrice(ProductC_Price, false);

			ProductD_Price = ModifyPrice(ProductD_Price, false);
			ProductE_Price = ModifyPrice(ProductE_Price, false);
			ProductF_Price = ModifyPrice(ProductF_Price, false);

			DiscountsActive = false;
		}

		// Descriptions embed the price text, so they are rebuilt after any price change.
		LoadDescs();

		switch(SelectedProduct) {
			case 1:
				// The descriptions use brace tags. Here they are turned into angle-bracket tags
				// for ReplaceText, while SetSelection passes the brace form to RunShopText.
				DialogueController.ReplaceText(ProductA_Desc.Replace("{","<").Replace("}",">"));
				PriceBaloon.SetPrice(ProductA_Price);
				break;
			case 2:
				DialogueController.ReplaceText(ProductB_Desc.Replace("{","<").Replace("}",">"));
				PriceBaloon.SetPrice(ProductB_Price);
				break;
			case 3:
				DialogueController.ReplaceText(ProductC_Desc.Replace("{","<").Replace("}",">"));
				PriceBaloon.SetPrice(ProductC_Price);
				break;
			case 4:
				DialogueController.ReplaceText(ProductD_Desc.Replace("{","<").Replace("}",">"));
				PriceBaloon.SetPrice(ProductD_Price);
				break;
			case 5:
				DialogueController.ReplaceText(ProductE_Desc.Replace("{","<").Replace("}",">"));
				PriceBaloon.SetPrice(ProductE_Price);
				break;
			case 6:
				DialogueController.ReplaceText(ProductF_Desc.Replace("{","<").Replace("}",">"));
				PriceBaloon.SetPrice(ProductF_Price);
				break;
		}
	}

	void SwitchPosition()
	{
		// Clearing "Queued" lets Update accept immediate moves again.
		this.GetComponent<Animator>().SetBool("Queued", false);
		// Balloon heights: 0.17 over the top row (1 to 3) and 0.37 over the bottom row (4 to 6). x
		// follows the selected slot.
		float posA = 0.17f;
		float posB = 0.37f;

		switch(SelectedProduct) {
			case 1:
				PriceBaloon.SetPrice(ProductA_Price);
				PriceBaloon.transform.localPosition = new Vector3(SlotA.transform.localPosition.x, posA, PriceBaloon.transform.localPosition.z);
				break;
			case 2:
				PriceBaloon.SetPrice(ProductB_Price);
				PriceBaloon.transform.localPosition = new Vector3(SlotB.transform.localPosition.x, posA, PriceBaloon.transform.localPosition.z);
				break;
			case 3:
				PriceBaloon.SetPrice(ProductC_Price);
				PriceBaloon.transform.localPosition = new Vector3(SlotC.transform.localPosition.x, posA, PriceBaloon.transform.localPosition.z);
				break;
			case 4:
				PriceBaloon.SetPrice(ProductD_Price);
				PriceBaloon.transform.localPosition = new Vector3(SlotD.transform.localPosition.x, posB, PriceBaloon.transform.localPosition.z);
				break;
			case 5:
				PriceBaloon.SetPrice(ProductE_Price);
				PriceBaloon.transform.localPosition = new Vector3(SlotE.transform.localPosition.x, posB, PriceBaloon.transform.localPosition.z);
				break;
			case 6:
				PriceBaloon.SetPrice(ProductF_Price);
				PriceBaloon.transform.localPosition = new Vector3(SlotF.transform.localPosition.x, posB, PriceBaloon.transform.localPosition.z);
				break;
		}

		// Re-checks the button for the new price and hides the balloon, so the next confirm press
		// reopens it.
		UpdateBuyButton(true);
	}
	#endregion

	#region INIT EVENT LISTENERS

	/// <summary>
	/// Without an initialized LevelManager, the inspector values for products, prices and amounts
	/// are kept and only the descriptions are loaded.
	/// </summary>
	public override void Init()
	{
		if(LevelManager.Initialized) {
			ProductA = LevelManager.CurrentShopProductA;
			ProductB = LevelManager.CurrentShopProductB;
			ProductC = LevelManager.CurrentShopProductC;
			ProductD = LevelManager.CurrentShopProductD;
			ProductE = LevelManager.CurrentShopProductE;
			ProductF = LevelManager.CurrentShopProductF;

			ProductA_IsHat = LevelManager.CurrentShopProductA_IsHat;
			ProductB_IsHat = LevelManager.CurrentShopProductB_IsHat;
			ProductC_IsHat = LevelManager.CurrentShopProductC_IsHat;
			ProductD_IsHat = LevelManager.CurrentShopProductD_IsHat;
			ProductE_IsHat = LevelManager.CurrentShopProductE_IsHat;
			ProductF_IsHat = LevelManager.CurrentShopProductF_IsHat;

			ProductA_Price = LevelManager.CurrentShopProductA_Price;
			ProductB_Price = LevelManager.CurrentShopProductB_Price;
			ProductC_Price = LevelManager.CurrentShopProductC_Price;
			ProductD_Price = LevelManager.CurrentShopProductD_Price;
			ProductE_Price = LevelManager.CurrentShopProductE_Price;
			ProductF_Price = LevelManager.CurrentShopProductF_Price;

			ProductA_Amount = LevelManager.CurrentShopProductA_Amount;
			ProductB_Amount = LevelManager.CurrentShopProductB_Amount;
			ProductC_Amount = LevelManager.CurrentShopProductC_Amount;
			ProductD_Amount = LevelManager.CurrentShopProductD_Amount;
			ProductE_Amount = LevelManager.CurrentShopProductE_Amount;
			ProductF_Amount = LevelManager.CurrentShopProductF_Amount;
		}

		if(!LevelManager.Initialized) {
			LevelManager.LoadDescriptions();
		}

		LoadDescs();

		// LoadDescs leaves a description unchanged when no item info is found. Empty D to F
		// descriptions therefore keep the shop single-row.
		IsShelf = ProductD_Desc.Length > 0 && ProductE_Desc.Length > 0 && ProductF_Desc.Length > 0;
		// Index 1 is the shelf sprite and index 0 the single-row one.
		this.GetComponent<SpriteRenderer>().sprite = ShopSprites[IsShelf ? 1 : 0];

		if(IsShelf) {
			SlotD.gameObject.SetActive(true);
			SlotE.gameObject.SetActive(true);
			SlotF.gameObject.SetActive(true);
		} else {
			SlotD.gameObject.SetActive(false);
			SlotE.gameObject.SetActive(false);
			SlotF.gameObject.SetActive(false);
		}

		// Slots are at x -0.15, 0 and 0.15. The top row uses the default y of 0.1 and the bottom
		// row 0.3.
		PlaceProduct(ProductA, SlotA, ProductA_IsHat, HatHolderA, -0.15f);
		PlaceProduct(ProductB, SlotB, ProductB_IsHat, HatHolderB, 0f);
		PlaceProduct(ProductC, SlotC, ProductC_IsHat, HatHolderC, 0.15f);

		PlaceProduct(ProductD, SlotD, ProductD_IsHat, HatHolderD, -0.15f, 0.3f);
		PlaceProduct(ProductE, SlotE, ProductE_IsHat, HatHolderE, 0f, 0.3f);
		PlaceProduct(ProductF, SlotF, ProductF_IsHat, HatHolderF, 0.15f, 0.3f);

		// Set last, so CoReloadPrices only proceeds once every product field is filled.
		InitDone = true;
	}

	void LoadDescs()
	{
		ItemInfos info_a = LevelManager.FindItemInfoByID(ProductA, ProductA_IsHat);
		ItemInfos info_b = LevelManager.FindItemInfoByID(ProductB, ProductB_IsHat);
		ItemInfos info_c = LevelManager.FindItemInfoByID(ProductC, ProductC_IsHat);

		ItemInfos info_d = LevelManager.FindItemInfoByID(ProductD, ProductD_IsHat);
		ItemInfos info_e = LevelManager.FindItemInfoByID(ProductE, ProductE_IsHat);
		ItemInfos info_f = LevelManager.FindItemInfoByID(ProductF, ProductF_IsHat);

		// Example: an amount of 3 gives " (x3)", while an amount of 1 or less adds nothing.
		string quantity_desc_a = ProductA_Amount > 1 ? " (x" + ProductA_Amount.ToString() + ")" : string.Empty;
		string quantity_desc_b = ProductB_Amount > 1 ? " (x" + ProductB_Amount.ToString() + ")" : string.Empty;
		string quantity_desc_c = ProductC_Amount > 1 ? " (x" + ProductC_Amount.ToString() + ")" : string.Empty;

		string quantity_desc_d = ProductD_Amount > 1 ? " (x" + ProductD_Amount.ToString() + ")" : string.Empty;
		string quantity_desc_e = ProductE_Amount > 1 ? " (x" + ProductE_Amount.ToString() + ")" : string.Empty;
		string quantity_desc_f = ProductF_Amount > 1 ? " (x" + ProductF_Amount.ToString() + ")" : string.Empty;

		if(info_a != null) {
			// Produces e.g. "{color=#baad45}NAME (x3){/color} {color=#d5bd02}[10 COINS]{/color}"
			// plus a newline and the upper-cased shop text. Newlines in the name become spaces so
			// the name stays on the first line.
			ProductA_Desc = "{color=#baad45}" + info_a.Name.Replace("\n", " ") + quantity_desc_a + "{/color}" + VerbosePrice(ProductA_Price) + "\n" + info_a.ShopDescription.ToUpper();
		}
		if(info_b != null) {
			ProductB_Desc = "{color=#baad45}" + info_b.Name.Replace("\n", " ") + quantity_desc_b + "{/color}" + VerbosePrice(ProductB_Price) + "\n" + info_b.ShopDescription.ToUpper();
		}
		if(info_c != null) {
			ProductC_Desc = "{color=#baad45}" + info_c.Name.Replace("\n", " ") + quantity_desc_c + "{/color}" + VerbosePrice(ProductC_Price) + "\n" + info_c.ShopDescription.ToUpper();
		}
		if(info_d != null) {
			ProductD_Desc = "{color=#baad45}" + info_d.Name.Replace("\n", " ") + quantity_desc_d + "{/color}" + VerbosePrice(ProductD_Price) + "\n" + info_d.ShopDescription.ToUpper();
		}
		if(info_e != null) {
			ProductE_Desc = "{color=#baad45}" + info_e.Name.Replace("\n", " ") + quantity_desc_e + "{/color}" + VerbosePrice(ProductE_Price) + "\n" + info_e.ShopDescription.ToUpper();
		}
		if(info_f != null) {
			ProductF_Desc = "{color=#baad45}" + info_f.Name.Replace("\n", " ") + quantity_desc_f + "{/color}" + VerbosePrice(ProductF_Price) + "\n" + info_f.ShopDescription.ToUpper();
		}
	}

	void PlaceProduct(int product_id, SpriteRenderer shop_slot, bool is_hat, GameObject hat_holder, float base_x_pos, float base_y_pos = 0.1f)
	{
		var use_bonus = false;
		// Item IDs index the item sprite array and hat IDs the hat sprite array.
		Sprite[] sprites = !is_hat ? SlotPrefab.ItemSprites: SlotPrefab.HatSprites;

		// Hat 13 gets a grey tint (200), and hat 14 uses the first bonus sprite with a darker tint
		// (120) instead of a hat sprite.
		if(is_hat && product_id == 13) {
			shop_slot.color = new Color32(200, 200, 200, 255);
		}
			
		if(is_hat && product_id == 14) {
			use_bonus = true;
			shop_slot.sprite = SlotPrefab.BonusSprites[0];
			shop_slot.color = new Color32(120, 120, 120, 255);
		}
	
		if(!use_bonus) {
			// An ID outside the sprite array leaves the slot without a sprite instead of throwing.
			shop_slot.sprite = (product_id >= 0 && product_id < sprites.Length) ? sprites[product_id] : null;
		}

		hat_holder.SetActive(is_hat);

		float posX_fix = 0f;
		float posY_fix = 0f;

		// HatPositionFixes is indexed directly by product_id, so every hat ID must be a valid
		// index there.
		if(is_hat) {
			posX_fix = SlotPrefab.HatPositionFixes[product_id].x;
			posY_fix = SlotPrefab.HatPositionFixes[product_id].y;
		}

		shop_slot.gameObject.transform.localPosition = new Vector3(base_x_pos + posX_fix, base_y_pos + posY_fix, shop_slot.gameObject.transform.localPosition.z);
	}

	string ModifyPrice(string price, bool discounted)
	{
		// Only coin prices change. A gem price, or a string without "C", is returned as given.
		string price_up = price.ToUpper();
		if(price_up.Contains("C")) {
			int coin_cost = int.Parse(price_up.Replace("C", string.Empty));
			// Example: 10c halves to 5c and doubles back to 10c. 1c halves to 0, which is raised
			// to 1c.
			coin_cost = discounted ? coin_cost / 2 : coin_cost * 2;
			if(coin_cost < 1) {
				coin_cost = 1;
			}
			return coin_cost + "c";
		}	

		return price;
	}

	string VerbosePrice(string price)
	{
		// Returns an empty string for null, or when neither letter is present, so nothing is added
		// after the name.
		if(price == null) {
			return string.Empty;
		}

		price = price.ToUpper();

		string type = string.Empty;

		if(price.Contains("C")) {
			type = "C";
		} 
		// G is checked second, so a string containing both letters is read as gems.
		if(price.Contains("G")) {
			type = "G";
		}

		if(type != string.Empty) {
			int amount = int.Parse(price.Replace(type, string.Empty));

			if(type == "C") {
				// Example: "12c" gives " {color=#d5bd02}[12 COINS]{/color}" and "1g" gives "
				// {color=#0294c9}[1 GEM]{/color}".
				return " {color=#d5bd02}[" + amount + " COIN" +(amount > 1 ? "S" : string.Empty)+ "]{/color}";
			} else {
				return " {color=#0294c9}[" + amount + " GEM" +(amount > 1 ? "S" : string.Empty)+ "]{/color}";
			}
		}

		return string.Empty;
	}
	#endregion
}
/// <summary>
/// Shows a price as a currency icon plus two digit sprites, and stores the cost that ShopController
/// spends and checks.
/// </summary>
public class ShopPriceBaloon : MonoBehaviour
{
	//Baloon Contents
	public SpriteRenderer Icon;
	public SpriteRenderer Position_00;
	public SpriteRenderer Position_01;
	public GameObject BuyButton;
	public Sprite BuyButton_SpriteOn;
	public Sprite BuyButton_SpriteOff;
	public Sprite BuyButton_SpriteSold;
	//Price Icon Sprites
	public Sprite CoinSprite;
	public Sprite GemSprite;
	public Sprite[] CoinFontSprites;
	public Sprite[] GemFontSprites;
	//Store Price to spend resources
	public int CoinCost;
	public int GemCost;

	public void SetPrice(string price)
	{
		price = price.ToUpper();

		// C is checked before G here, unlike VerbosePrice. A price with no letter clears the
		// sprites but keeps the previous costs.
		if(price.Contains("C")) {
			ParsePrice(price, "C", CoinFontSprites, CoinSprite);
		} 
		else if(price.Contains("G")) {
			ParsePrice(price, "G", GemFontSprites, GemSprite);
		} else {
			Icon.sprite = null;
			Position_00.sprite = null;
			Position_01.sprite = null;
		}
	}

	void ParsePrice(string price, string type, Sprite[] FontSprites, Sprite IconSprite)
	{
		if(price.Contains(type)) {
			var price_value = int.Parse(price.Replace(type, string.Empty));
			// Clamped to 0 to 99 because only two digit positions exist. The stored cost is
			// clamped too, so a price over 99 charges 99.
			if(price_value > 99) {
				price_value = 99;
			}
			if(price_value < 0) {
				price_value = 0;
			}
			if(type == "C") {
				CoinCost = price_value;
				GemCost = 0;
			} else {
				CoinCost = 0;
				GemCost = price_value;
			}

			Icon.sprite = IconSprite;
			// Position_00 shows the ones digit and Position_01 the tens. Example: 42 gives
			// FontSprites[2] and FontSprites[4], and 7 gives 7 and 0. Each font array needs ten
			// entries.
			Position_00.sprite = FontSprites[ (int)Mathf.Floor( (price_value / Mathf.Pow(10f, 0f) % 10))];
			Position_01.sprite = FontSprites[(int)Mathf.Floor( (price_value / Mathf.Pow(10f, 1f) % 10))];
		}
	}	
}
