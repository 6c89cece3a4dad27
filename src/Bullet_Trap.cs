/*
 * Runs one trap on a level block: once loaded with a numeric bullet type, it acts on the next
 * Update by spawning a bullet prefab, retracting a spike, or toggling a platform open or shut.
 * Init sets sprite, tint and orientation from TrapType and the isWall/facingRight/facingDown
 * flags. TurnOn starts a coroutine that sets loaded, and Update then calls LoadBullet, which
 * clears loaded and sets shooting so the trap does not fire again at once. In editor mode, clicks
 * on the trap read a number from its GameObject name and pass it to GUISetup or TrapController.
 * When several traps share a spot, the mouse angle picks between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bullet_Trap : EditorUpdater
{
	/// <summary>
	/// Chooses the sprite set in Init and the branch taken in CoTurnOn and LoadBullet.
	/// </summary>
	public TrapTypes TrapType;
	public Sprite CellarsTypeSprite;
	public Sprite ArrowTypeSprite;
	public Sprite CurseTypeSprite;
	/// <summary>
	/// Index 1 is used when the closest block's sprite name contains "03A" or "04A", otherwise
	/// index 0.
	/// </summary>
	public Sprite[] ForgeTypeSprite;
	/// <summary>
	/// Index 0 is the closed platform and index 1 the open one; PlatformIsOpen compares against
	/// index 1.
	/// </summary>
	public Sprite[] PlatformTypeSprite;
	/// <summary>
	/// Index 0 is the trap body; indices 1 to 5 are gem sprites chosen by bullet type in CoTurnOn.
	/// </summary>
	public Sprite[] MagicTypeSprite;
	public Transform Bullet;
	/// <summary>
	/// Wall traps read facingRight and ground traps read facingDown; isWall decides which flag
	/// applies.
	/// </summary>
	public bool facingRight;
	public bool facingDown;
	public bool isWall;
	[HideInInspector]
	public bool loaded;
	[HideInInspector]
	public bool unloading;
	[HideInInspector]
	public bool shooting;
	[HideInInspector]
	public int bulletType;
	private bool rightclickBullet;
	/// <summary>
	/// While this is not null, LoadBullet spawns nothing.
	/// </summary>
	public GameObject CurrentSpike;
	public GameObject CurrentBlock;
	public GameObject Platform;
	public AudioClip platform_shake;
	public AudioClip platform_move;
	public GameObject MagicGem;
	private SpriteRenderer TrapRenderer;
	private SpriteRenderer MagicGemRenderer;
	[HideInInspector]
	public bool PlatformClosing;
	[HideInInspector]
	public bool PlatformEnded;
	private Vector3 original_position;
	private float shake_decay;
	private float shake_intensity;
	/// <summary>
	/// Stored by TurnOn and copied onto each spawned bullet.
	/// </summary>
	private string floppyDirection = "";
	[HideInInspector]
	public List<Bullet_Trap> OverlappingTraps = new List<Bullet_Trap>();
	[HideInInspector]
	public bool TrapOverlapChecked;
	
	// Methods
	
	private void Start()
	{
    	// Behaviour is skipped in edit mode, where the object is only laid out.
    	if (!Application.isPlaying)
			return;

		// Only curse traps keep their Animator; Update later toggles it only for curses.
		if (TrapType != TrapTypes.Curse)
    	    GetComponent<Animator>().enabled = false;

		Init();
		
		// Init runs before these Destroy calls, so the platform branch can still use Platform.
		if (TrapType != TrapTypes.Platform)
		    Destroy(Platform);
        
		if (TrapType != TrapTypes.Magic)
		    Destroy(MagicGem);
	}
	
	public override void Init()
	{
	    CurrentBlock = GetClosestBlock();
	    TrapRenderer = GetComponent<SpriteRenderer>();
	    // Default grey tint; magic traps use a lighter grey.
	    Color trap_color = new Color32(120, 120, 120, 255);

	    switch (TrapType)
	    {
            case TrapTypes.Cellars:
	    	    TrapRenderer.sprite = CellarsTypeSprite;
	    	    break;
            case TrapTypes.Arrow:
	    	    TrapRenderer.sprite = ArrowTypeSprite;
	    	    break;
            case TrapTypes.Curse:
	    	    TrapRenderer.sprite = CurseTypeSprite;
	    	    break;
            case TrapTypes.Garden:
	    	    TrapRenderer.sprite = null;
	    	    break;
            case TrapTypes.Forge:
                    string block_name = CurrentBlock.GetComponent<SpriteRenderer>().sprite.name;
                    bool block_has_lava = (block_name.Contains("03A") || block_name.Contains("04A")) ? true : false;

	    	    TrapRenderer.sprite = (block_has_lava) ? ForgeTypeSprite[1] : ForgeTypeSprite[0];
	    	    break;
            case TrapTypes.Platform:
	    	    TrapRenderer.sprite = PlatformTypeSprite[0];
                    Platform.SetActive(true);
                    // Platforms are forced to the ground, facing-up form, and drawn in front until
                    // opened.
                    isWall = false;
                    facingDown = false;
                    TrapRenderer.sortingOrder = 3;
	    	    break;
            case TrapTypes.Magic:
	    	    TrapRenderer.sprite = MagicTypeSprite[0];
                    trap_color = new Color32(165, 165, 165, 255);
	    	    break;
	    }

        TrapRenderer.color = trap_color;
        
        if (isWall)
        {
            // Wall traps mirror on x when facing right, keep rotation 0.
            transform.localScale = new Vector3(((facingRight) ? -1 : 1), transform.localScale.y, transform.localScale.z);
        }
        else
        {
            // For a ground trap facing down the scale becomes (-1, 1, z) and the rotation 270, so
            // the sprite points down.
            transform.localScale = new Vector3(((facingDown) ? -1 : 1), ((facingDown) ? 1 : transform.localScale.y), transform.localScale.z);
        }

        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, ((isWall) ? 0 : 270));
	}
	
	private void OnMouseOver()
	{
        Bullet_Trap trap = this;

        // The overlap search runs only once and its result is cached.
        if (!TrapOverlapChecked)
            GetOverlappingTraps();

		if (OverlappingTraps.Count > 1)
			     trap = GetClickedTrap();

        if (Input.GetMouseButtonDown(0))
        { 
			// The trap number is the third "_"-separated part of the object name, so a name like
			// "a_b_7" gives 7. With GUISetup.current_type 3 on a non-platform trap the text is
			// "7:3".
			GUISetup.InsertPatternText(int.Parse(trap.name.Split("_"[0])[2]) + ((GUISetup.current_type != 0 && trap.TrapType != TrapTypes.Platform) ? ":" + GUISetup.current_type : ""));
        }
        else if (Input.GetMouseButtonDown(1))
        { 
        		// Right-click loads the trap directly with the same number and type, using 0 where
        		// no type applies.
        		TrapController.LoadTrapNumber(int.Parse(trap.name.Split("_"[0])[2]), (GUISetup.current_type != 0 && trap.TrapType != TrapTypes.Platform) ? GUISetup.current_type : 0);
        }
	}
	
	/// <summary>
	/// Entry point for firing; the coroutine delays loaded for magic traps.
	/// </summary>
	public void TurnOn(int type, string floppy_direction = "", bool right_click_bullet = false)
	{
		StartCoroutine(CoTurnOn(type, floppy_direction, right_click_bullet));
	}
	
	private IEnumerator CoTurnOn(int type, string floppy_direction, bool right_click_bullet)
	{
		bulletType = type;
		floppyDirection = floppy_direction;
		rightclickBullet = right_click_bullet;
		
		if (TrapType == TrapTypes.Curse)
		{
		    GetComponent<Animator>().Play("load_curse");
            
		    // A curse clears any slime splat on the face of its block that it points from.
		    if (CurrentBlock.GetComponent<Block>().SlimeSplat.CurrentlySplatted(facingRight, facingDown, !isWall))
                CurrentBlock.GetComponent<Block>().SlimeSplat.RemoveSplat(facingRight, facingDown, !isWall);
		}
		else if (TrapType == TrapTypes.Magic)
		{
		    MagicGemRenderer = MagicGem.GetComponent<SpriteRenderer>();
		    
		    // Types 3, 4 and 5 share gem sprite 5; other types keep whatever gem sprite was last
		    // set.
		    switch(bulletType)
		    {
		    case 3:
            	MagicGemRenderer.sprite = MagicTypeSprite[5];
            	break;
		    case 4:
            	MagicGemRenderer.sprite = MagicTypeSprite[5];
            	break;
		    case 5:
            	MagicGemRenderer.sprite = MagicTypeSprite[5];
            	break;
		    case 17:
            	MagicGemRenderer.sprite = MagicTypeSprite[1];
            	break;
		    case 18:
            	MagicGemRenderer.sprite = MagicTypeSprite[2];
            	break;
		    case 19:
            	MagicGemRenderer.sprite = MagicTypeSprite[3];
            	break;
		    case 20:
            	MagicGemRenderer.sprite = MagicTypeSprite[4];
            	break;
		    }
            
		    // The fade runs on its own, and the 0.15 s wait holds back loaded so the shot follows
		    // the gem's appearance.
		    StartCoroutine(MagicGem_Load());

		    yield return new WaitForSeconds(0.15f);
		}
		
		unloading = false;
    	loaded = true;
	}

    /// <summary>
    /// Fades the gem from alpha 0 to 1 in 0.05 steps, holds 0.65 s, then fades out, pausing while
    /// time is frozen.
    /// </summary>
    private IEnumerator MagicGem_Load()
	{
        MagicGemRenderer.color = new Color(MagicGemRenderer.color.r, MagicGemRenderer.color.g, MagicGemRenderer.color.b, 0);
    	MagicGem.SetActive(true);

    	while (MagicGemRenderer.color.a < 1)
    	{
            while (MainSetup.FrozenTime)
            {
                yield return new WaitForSeconds(0.01f);
            }
    		MagicGemRenderer.color = new Color(MagicGemRenderer.color.r, MagicGemRenderer.color.g, MagicGemRenderer.color.b, MagicGemRenderer.color.a + 0.05f);
    		yield return new WaitForSeconds(0.005f);
    	}
		
		yield return new WaitForSeconds(0.65f);
    	
		while (MagicGemRenderer.color.a > 0)
    	{
            while (MainSetup.FrozenTime)
            {
                yield return new WaitForSeconds(0.01f);
            }
    		MagicGemRenderer.color = new Color(MagicGemRenderer.color.r, MagicGemRenderer.color.g, MagicGemRenderer.color.b, MagicGemRenderer.color.a - 0.05f);
    		yield return new WaitForSeconds(0.003f);
    	}

    	MagicGem.SetActive(false);
	}
	
	public void LeavesBlow()
	{
		if (TrapType == TrapTypes.Garden)
		{
    		GameObject emitter = (GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Leaves", typeof(GameObject)), new Vector3(transform.position.x, transform.position.y), Quaternion.identity);
            Particles2D particles = emitter.GetComponent<Particles2D>();
            
            particles.isGround = !isWall;
    		if (isWall)
    		    particles.Flip(facingRight);
    		else
                particles.FlipGround(facingDown);
            
            particles.Begin();
		}
	}
	
    /// <summary>
    /// Called every 0.01 s by InvokeRepeating; with intensity 0.01 and decay 0.00025 it runs about
    /// 40 times. Each run keeps z fixed and restores the position at the end. CancelInvoke stops
    /// every Invoke on this component.
    /// </summary>
    private void DoShaking()
    {
        if (shake_intensity > 0)
        {
            Vector3 newPos = original_position + UnityEngine.Random.insideUnitSphere * shake_intensity;
            newPos = new Vector3(newPos.x, newPos.y, original_position.z);
            transform.position = newPos;

            shake_intensity -= shake_decay;
            if (shake_intensity <= 0)
            {
                transform.position = original_position;
                shake_intensity = 0;
                CancelInvoke();
            }
        }
    }

    public void Shake()
    {
        // A shake is ignored while one is running, so original_position is never taken from a
        // displaced position.
        if (shake_intensity == 0)
        {
            original_position = transform.position;

            shake_intensity = 0.01f;
            shake_decay = 0.00025f;
            InvokeRepeating("DoShaking", 0.001f, 0.01f);
        }
    }

    public bool PlatformIsOpen()
    {
    	return TrapRenderer.sprite == PlatformTypeSprite[1];
    }
	
	private void PlatformOpen()
	{
		StartCoroutine(CoPlatformOpen());
	}
	
	/// <summary>
	/// After the shake sound and 0.8 s, the collider is turned off so objects fall through, and the
	/// sprite is drawn behind.
	/// </summary>
	private IEnumerator CoPlatformOpen()
	{
        LevelManager.PlaySoundAt(platform_shake, transform.position, 1f, 0.25f);

        Shake();

        yield return new WaitForSeconds(0.8f);
		
    	if (PlatformEnded)
    	    yield break;
    	
        LevelManager.PlaySoundAt(platform_move, transform.position, 1f, 0.5f);

    	TrapRenderer.sprite = PlatformTypeSprite[1];
        Platform.GetComponent<Collider2D>().enabled = false;
                    
        TrapRenderer.sortingOrder = -2;
        shooting = false;
	}
	
	/// <summary>
	/// The open-state work runs only when open, but shooting and PlatformClosing are cleared in
	/// every case.
	/// </summary>
	private void PlatformClose()
	{
    	if (PlatformIsOpen())
    	{
            LevelManager.PlaySoundAt(platform_move, transform.position, 0.8f, 0.5f);

    		TrapRenderer.sprite = PlatformTypeSprite[0];
            Platform.GetComponent<Collider2D>().enabled = true;
            
            TrapRenderer.sortingOrder = 3;

    		Shake();
    	}
        shooting = false;
        PlatformClosing = false;
	}
	
	public void TimedPlatformClose()
	{
		PlatformClosing = true;
		// Setting PlatformEnded makes any CoPlatformOpen still waiting give up.
		PlatformEnded = true;
		StartCoroutine(CoTimedPlatformClose());
	}
	
	private IEnumerator CoTimedPlatformClose()
	{
        yield return new WaitForSeconds(0.5f);
		PlatformClose();
	}

    private void LoadBullet()
    {
    	    loaded = false;
            shooting = true;
            
            // An existing spike is retracted only for type 13; either way nothing new fires and
            // shooting clears at once.
            if (CurrentSpike != null)
            {
            	if (bulletType == 13)
            	{
            		CurrentSpike.GetComponent<BulletController>().RetractSpike();
            		CurrentSpike = null;
            	}
            	
            	shooting = false;
            }
            else if (TrapType == TrapTypes.Platform)
    	    {
            	  // Loads that arrive during a timed close are dropped.
            	  if (PlatformClosing)
            	      return;
            	
                	if (!PlatformIsOpen())
                	{
    			         PlatformEnded = false;
        		         PlatformOpen();
                	}
                	else if (PlatformIsOpen())
            		     PlatformClose();
    		}
            else
            {
            	if (bulletType != 13)
            	    LeavesBlow();
            	
            	// On this path the method leaves shooting true.
            	BulletController bullet = Instantiate(Bullet, transform.position, Quaternion.identity).gameObject.GetComponent<BulletController>();

                // Setup bullet
    	    	bullet.ParentTrap = gameObject;
                bullet.BulletType = (BulletTypes)bulletType;
                bullet.floppyDirection = floppyDirection;
                bullet.rightclickBullet = rightclickBullet;
                bullet.facingRight = facingRight;
                bullet.facingDown = facingDown;
                bullet.isGround = !isWall;
            }
    }
	
	private void Update()
	{
		if (!Application.isPlaying)
			return;

		// Freeze curse while frozen
		if ((GetComponent<Animator>() != null) && (TrapType == TrapTypes.Curse))
		{
		    // Curse animation pauses with frozen time and resumes after it.
		    if (MainSetup.FrozenTime && GetComponent<Animator>().enabled)
		    {
		        GetComponent<Animator>().enabled = false;
		    }
		    else if (!MainSetup.FrozenTime && !GetComponent<Animator>().enabled)
		    {
		        GetComponent<Animator>().enabled = true;
    		}
		}

        // Enable collider when in editor
        if (GUISetup.editor_enabled && !GetComponent<Collider>().enabled)
            GetComponent<Collider>().enabled = true;

        // Disable collider when not in editor
        if (!GUISetup.editor_enabled && GetComponent<Collider>().enabled)
            GetComponent<Collider>().enabled = false;
		
		// Clearing unloading here lets the unload animation be triggered again after this shot.
		if (loaded && !shooting)
		{
			    unloading = false;
			    LoadBullet();
		}
		
        // For non-curse traps the coroutine started here ends straight away.
        if (!shooting && !unloading)
        	UnloadAnimation();
        
        // Close platform while editing
        if (GUISetup.editor_enabled && !GUISetup.run_editor && PlatformIsOpen())
        	TimedPlatformClose();
	}
	
	private void UnloadAnimation()
	{
		StartCoroutine(CoUnloadAnimation());
	}
	
	/// <summary>
	/// If a curse is still in load_curse after 0.8 s without firing, the unload clip plays.
	/// unloading stays true until the next load, so this fires once per load.
	/// </summary>
	private IEnumerator CoUnloadAnimation()
	{
        if (TrapType == TrapTypes.Curse)
        {
        	if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("load_curse"))
        	{
        	    unloading = true;
                yield return new WaitForSeconds(0.8f);
                if (!shooting)
                {
                    if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("load_curse"))
                        GetComponent<Animator>().Play("unload_curse");
                }
        	}
        }
	}

	// Get the current block closest to this trap
	private GameObject GetClosestBlock()
	{
		// Linear scan over "block"-tagged objects; on equal distance the later one wins because of
		// <=, and the result is null when there are none.
		GameObject[] possibleObjects;
		possibleObjects = GameObject.FindGameObjectsWithTag("block");
		GameObject closestObject = null;
		foreach (GameObject currentObject in possibleObjects)
		{
			if (!closestObject)
				closestObject = currentObject;
			if (Vector3.Distance(transform.position, currentObject.transform.position) <= Vector3.Distance(transform.position, closestObject.transform.position))
				closestObject = currentObject;
		}
		return closestObject;
	}
	
	/// <summary>
	/// Traps count as overlapping within 0.01 units of this one.
	/// </summary>
	public void GetOverlappingTraps()
	{
		GameObject[] traps;
		traps = GameObject.FindGameObjectsWithTag("trap");
		OverlappingTraps.Add(this);
		foreach (GameObject otrap in traps)
		    if (otrap.GetComponent<Bullet_Trap>() != null)
		    {
			    Bullet_Trap overlap_trap = otrap.GetComponent<Bullet_Trap>();

				if (overlap_trap.GetInstanceID() != GetInstanceID())
					if (Vector3.Distance(transform.position, overlap_trap.transform.position) <= 0.01f)
						OverlappingTraps.Add(overlap_trap);
			}

		TrapOverlapChecked = true;
	}
	
	/// <summary>
	/// Atan2(x, y) measures clockwise from straight up. A mouse directly right gives 90°, which
	/// reads as "right". Angles exactly at 45, 135, 225 or 315 leave "none", and this trap is
	/// returned.
	/// </summary>
	private Bullet_Trap GetClickedTrap()
	{
		Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		float angleDirX = mousePosition.x - transform.position.x;
        float angleDirY = mousePosition.y - transform.position.y;
        float angleRad = Mathf.Atan2(angleDirX, angleDirY);
        angleRad = (angleRad < 0) ? angleRad + 2 * Mathf.PI : angleRad;
        float angdeg = angleRad * (180 / Mathf.PI);
        
        string mouse_direction = "none";
        if ((angdeg < 45) | (angdeg > 315))
        	mouse_direction = "up";
        else if ((angdeg > 45) && (angdeg < 135))
        	mouse_direction = "right";
        else if ((angdeg > 135) && (angdeg < 225))
        	mouse_direction = "down";
        else if ((angdeg > 225) && (angdeg < 315))
        	mouse_direction = "left";

		// Returns the first overlapping trap whose face points toward the mouse, e.g. "up" picks a
		// ground trap not facing down.
		foreach(Bullet_Trap trap in OverlappingTraps)
		{
			if (mouse_direction == "up")
				if (!trap.isWall)
					if (!trap.facingDown)
						return trap;

			if (mouse_direction == "right")
				if (trap.isWall)
					if (trap.facingRight)
						return trap;

			if (mouse_direction == "down")
				if (!trap.isWall)
					if (trap.facingDown)
						return trap;

			if (mouse_direction == "left")
				if (trap.isWall)
					if (!trap.facingRight)
						return trap;

		}

        return this;
	}
}
