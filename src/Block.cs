/*
 * Gives a level block a random tile sprite and tint for its tileset, shows or hides its four edge
 * borders according to neighbouring blocks, and can shake it on request. Init seeds Unity's shared
 * random generator first, so the sprite picked in the tileset switch depends on that seed. Each
 * tileset then either hides every border or sets border sprites and lets SetBorders decide
 * visibility from neighbours. CheckFreeSides runs last and uses the same overlap search to clear
 * the free-side flags. Shake and DoShaking share the saved position and intensity fields through a
 * repeating invoke.
 */
using System;
using UnityEngine;

public class Block : EditorUpdater {

	// any positive value enables deterministic randomization, driven by the Seed value as set in the inspector
	public int Seed;
	// current tile type
	public BlockTileset TileType;
	// possible sprites used per tileset
	public Sprite[] CellarsTiles, CastleTiles, CurseTiles, GardenFloorTiles, GardenBushHTiles, GardenBushVTiles, GardenWaterTiles, GardenDirtTiles, ForgeTiles, PalaceTiles;
	// blood splat emitter - right side
	public BlockSplat BloodSplat;
	// slime splat emitter - left side
	public BlockSplat SlimeSplat;
	// border sprites - in order TRBL
	public Sprite[] GardenFloorBorders, GardenBushBorders, PalaceBorders;
	// available borders
    public bool TopIsFree = true, BottomIsFree = true, LeftIsFree = true, RightIsFree = true;
    // true while the block is shaking
    [HideInInspector]
	public bool Shaking;
	// private border objects
	GameObject BorderTop, BorderRight, BorderBottom, BorderLeft;
	// USED BY SHAKE EVENT TIMER
	Vector3 original_position;
	/// <summary>
	/// Amount taken off shake_intensity on every DoShaking tick, so together they fix how long a
	/// shake lasts.
	/// </summary>
	float shake_decay;
	/// <summary>
	/// Above zero only while a shake runs; Shake treats zero as meaning no shake is active.
	/// </summary>
	float shake_intensity;

	void Start() {

		// Outside play mode Start returns at once, so the seed, sprite and borders are left as
		// they are.
		if (!Application.isPlaying)
			return;

		Init ();

	}

	/// <summary>
	/// Runs every 0.01 s through the invoke set up in Shake; each tick moves the block to a random
	/// point within shake_intensity of the saved position, then lowers the intensity.
	/// </summary>
	void DoShaking()
	{
		if (shake_intensity > 0) {
			transform.position = original_position + UnityEngine.Random.insideUnitSphere * shake_intensity;
			shake_intensity -= shake_decay;
			// With the values from Shake, 0.02 falls by 0.00045 per tick and reaches zero or below
			// after 45 ticks, roughly 0.45 s, and the block snaps back to its saved position.
			if (shake_intensity <= 0f) {
				transform.position = original_position;
				shake_intensity = 0f;
				// CancelInvoke with no name stops every invoke on this component, not only
				// DoShaking.
				CancelInvoke ();
				Shaking = false;
			}
		}
	}

	public void Shake() {

		// A shake already running is not restarted, so the position saved by the first call stays
		// the rest point even if Shake is called again mid-shake.
		if (shake_intensity == 0) {
			original_position = transform.position;
			shake_intensity = 0.02f;
			shake_decay = 0.00045f;
			Shaking = true;
			InvokeRepeating ("DoShaking", 0.001f, 0.01f);
		}

	}

	/// <summary>
	/// Seeding has to come first because every Random.Range call in the switch below draws from the
	/// generator it sets.
	/// </summary>
	public override void Init ()
    {
        // determinst seed, immediately after start
        if (Seed > 0)
			UnityEngine.Random.InitState ( Seed );
		else if (LevelManager.Initialized)
			UnityEngine.Random.InitState ( (LevelManager.CurrentRoomID.GetHashCode()) + transform.position.ToString().GetHashCode() );
		else
			UnityEngine.Random.InitState ( transform.position.ToString().GetHashCode() );
        
        // get border objects
        BorderTop = transform.Find("Borders/Border_Top").gameObject;
		// These child paths must exist under the block; if Find returns null, the .gameObject
		// access throws and Init stops before any sprite is set.
		BorderRight = transform.Find("Borders/Border_Right").gameObject;
		BorderBottom = transform.Find("Borders/Border_Bottom").gameObject;
		BorderLeft = transform.Find("Borders/Border_Left").gameObject;

		var sprite_renderer = GetComponent<SpriteRenderer>();
		// The default tint is a mid grey; only the Palace case lightens it to 175, and it is
		// applied once after the switch.
		Color compile_color = new Color32 (120, 120, 120, 255);

        // select random sprite from list and hide borders if applicable
        switch (TileType) {
                case BlockTileset.Cellars:
                    // The int overload of Random.Range excludes the upper bound, so any index can
                    // be chosen; each tile array needs at least one sprite.
                    sprite_renderer.sprite = CellarsTiles[UnityEngine.Random.Range(0, CellarsTiles.Length)];
                    HideBorders();
                    break;
                case BlockTileset.Castle:
                    sprite_renderer.sprite = CastleTiles[UnityEngine.Random.Range(0, CastleTiles.Length)];
                    HideBorders();
                    break;
                case BlockTileset.Curse:
                    sprite_renderer.sprite = CurseTiles[UnityEngine.Random.Range(0, CurseTiles.Length)];
                    HideBorders();
                    break;
                case BlockTileset.GardenFloor:
                    sprite_renderer.sprite = GardenFloorTiles[UnityEngine.Random.Range(0, GardenFloorTiles.Length)];
                    // GardenFloor and GardenDirt both take their borders from GardenFloorBorders
                    // in top, right, bottom, left order, then let neighbours decide which of them
                    // show.
                    BorderTop.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[0];
                    BorderRight.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[1];
                    BorderBottom.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[2];
                    BorderLeft.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[3];
                    SetBorders();
                    break;
                case BlockTileset.GardenBushH:
                case BlockTileset.GardenBushV:
                    // Both bush orientations share the top and bottom borders at indexes 0 and 2
                    // but use different side sprites, 1 and 3 for vertical and 5 and 4 for
                    // horizontal, so GardenBushBorders needs six entries.
                    if (TileType == BlockTileset.GardenBushV) {
                            sprite_renderer.sprite = GardenBushVTiles[UnityEngine.Random.Range(0, GardenBushVTiles.Length)];
                            BorderRight.GetComponent<SpriteRenderer>().sprite = GardenBushBorders[1];
                            BorderLeft.GetComponent<SpriteRenderer>().sprite = GardenBushBorders[3];
                    } else {
                            sprite_renderer.sprite = GardenBushHTiles[UnityEngine.Random.Range(0, GardenBushHTiles.Length)];
                            BorderRight.GetComponent<SpriteRenderer>().sprite = GardenBushBorders[5];
                            BorderLeft.GetComponent<SpriteRenderer>().sprite = GardenBushBorders[4];
                    }

                    BorderTop.GetComponent<SpriteRenderer>().sprite = GardenBushBorders[0];
                    BorderBottom.GetComponent<SpriteRenderer>().sprite = GardenBushBorders[2];
                    SetBorders();
                    break;
                case BlockTileset.GardenWater:
                    sprite_renderer.sprite = GardenWaterTiles[UnityEngine.Random.Range(0, GardenWaterTiles.Length)];
                    HideBorders();
                    break;
                case BlockTileset.GardenDirt:
                    sprite_renderer.sprite = GardenDirtTiles[UnityEngine.Random.Range(0, GardenDirtTiles.Length)];
                    BorderTop.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[0];
                    BorderRight.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[1];
                    BorderBottom.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[2];
                    BorderLeft.GetComponent<SpriteRenderer>().sprite = GardenFloorBorders[3];
                    SetBorders();
                    break;
                case BlockTileset.Forge:
                    sprite_renderer.sprite = ForgeTiles[UnityEngine.Random.Range(0, ForgeTiles.Length)];
                    HideBorders();
                    break;
                case BlockTileset.Palace:
                    compile_color = new Color32(175, 175, 175, 255);
                    sprite_renderer.sprite = PalaceTiles[UnityEngine.Random.Range(0, PalaceTiles.Length)];
                    BorderTop.GetComponent<SpriteRenderer>().sprite = PalaceBorders[0];
                    BorderRight.GetComponent<SpriteRenderer>().sprite = PalaceBorders[1];
                    BorderBottom.GetComponent<SpriteRenderer>().sprite = PalaceBorders[2];
                    BorderLeft.GetComponent<SpriteRenderer>().sprite = PalaceBorders[3];
                    // Palace uses the inverted rule, so a side shows its border only where a
                    // neighbouring block sits.
                    SetBorders(true);
                    break;
        }

		sprite_renderer.color = compile_color;

		// determine free sides
		CheckFreeSides ();
    }
    
    /// <summary>
    /// The flags start true and are only cleared here, never set back, so a side counts as free
    /// unless an aligned block was found beside it when Init ran.
    /// </summary>
    void CheckFreeSides() {
        
        // get nearby overlaps
        var collisions = Physics2D.OverlapCircleAll(transform.position, 0.1f );
        
        // check for other blocks
        foreach (var collision in collisions) {
			var _block = collision.GetComponent<Block> ();

			if (_block != null) {
				// Blocks count as sharing a row or column when their centres differ by less than
				// 0.02 on that axis. The block's own collider is also returned, but its zero
				// offsets mark no side. For example, an overlapping block with the same y and a
				// greater x clears RightIsFree.
				if (Mathf.Abs (_block.transform.position.y - transform.position.y) < 0.02f) {
					if (_block.transform.position.x > transform.position.x) RightIsFree = false;
					else if (_block.transform.position.x < transform.position.x) LeftIsFree = false;
				}
				if (Mathf.Abs (_block.transform.position.x - transform.position.x) < 0.02f) {
					if (_block.transform.position.y > transform.position.y) TopIsFree = false;
					else if (_block.transform.position.y < transform.position.y) BottomIsFree = false;
				}
            }
        }
    }
    
    /// <summary>
    /// In normal mode every border starts shown and the sides facing an aligned neighbour are
    /// hidden; inverted mode starts with all of them hidden and shows those sides instead.
    /// </summary>
    void SetBorders(bool inverted = false)
    {

		// default case
		bool top = inverted ? false : true;
		bool right = inverted ? false : true;
		bool bottom = inverted ? false : true;
		bool left = inverted ? false : true;

		// get nearby overlaps
		var collisions = Physics2D.OverlapCircleAll(transform.position, 0.1f);

		// check other blocks
		foreach (var collision in collisions) {
			var _block = collision.GetComponent<Block> ();

			if (_block != null) {

				// a palace block shows no border towards a connecting curse block
				bool line_break = TileType == BlockTileset.Palace && _block.TileType == BlockTileset.Curse;

				if (Mathf.Abs (_block.transform.position.y - transform.position.y) < 0.02f) {
					if (_block.transform.position.x > transform.position.x) {
						right = inverted ? true : false;
						// line_break overrides both modes: a Palace block always hides the side
						// that faces a Curse block, even though inverted mode would otherwise show
						// that border.
						right = line_break ? false : right;
					} else if (_block.transform.position.x < transform.position.x) {
						left = inverted ? true : false;
						left = line_break ? false : left;
					}
				}
				if (Mathf.Abs (_block.transform.position.x - transform.position.x) < 0.02f) {
					if (_block.transform.position.y > transform.position.y) {
						top = inverted ? true : false;
						top = line_break ? false : top;
					} else if (_block.transform.position.y < transform.position.y) {
						bottom = inverted ? true : false;
						bottom = line_break ? false : bottom;
					}
				}
			}

		}

		// adjust as necessary
		BorderTop.SetActive (top);
		BorderRight.SetActive (right);
		BorderBottom.SetActive (bottom);
		BorderLeft.SetActive (left);
	}
    
    /// <summary>
    /// Used by tilesets that have no border art, whatever their neighbours are.
    /// </summary>
    void HideBorders()
    {
		// ask nicely
		BorderTop.SetActive (false);
		BorderRight.SetActive (false);
		BorderBottom.SetActive (false);
		BorderLeft.SetActive (false);
    }
    
}
