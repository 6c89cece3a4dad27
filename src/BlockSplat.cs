/*
 * Tracks how many blood or slime particles have hit each of a block's four sides and shows, swaps
 * or hides a splat overlay on each side as that count rises and falls. Splat routes each particle
 * to one side and raises its count through SplatFill, which picks sprites in AdjustSpriteFill and
 * starts DecreaseSplatFill repeating every 0.5 s. Dry lowers counts, updates sprites in
 * AdjustSpriteDry and stops the repeat once no overlay is visible. RemoveSplat clears one side at
 * once with a sound and a particle burst.
 */
using System;
using UnityEngine;

public class BlockSplat : MonoBehaviour {

	public AudioClip remove_sound;

    public GameObject SplatLeft, SplatRight, SplatTop, SplatBottom;

    public Sprite[] Splats_V_Sprites_NormalFill, Splats_V_Sprites_DoubleFill, Splats_H_Sprites_NormalFill, Splats_H_Sprites_DoubleFill;

    /// <summary>
    /// Hit counts per side; Splat's checks keep each one below twice FillCapacity before adding,
    /// and the overlay appears when a count reaches FillCapacity.
    /// </summary>
    int SplatFill_Left, SplatFill_Right, SplatFill_Top, SplatFill_Bottom;

    bool IsFilling;

    public GameObject RemoveEmitter;

	/// <summary>
	/// With 6, an overlay appears on the sixth hit and switches to a double-fill sprite at 12.
	/// While drying it goes back to a normal sprite at 9 and disappears below 6.
	/// </summary>
	int FillCapacity = 6;

    /// <summary>
    /// Walls are answered by facingRight, choosing the right or left overlay, and ground by
    /// facingDown, choosing bottom or top; the other flag is ignored.
    /// </summary>
    public bool CurrentlySplatted(bool facingRight, bool facingDown, bool isGround)
    {
        if (!isGround) {
            if (facingRight)
                return SplatRight.activeSelf;
            else
                return SplatLeft.activeSelf;
        } else {
            if (facingDown)
                return SplatBottom.activeSelf;
            else
                return SplatTop.activeSelf;
        }
        
    }
    
    public void RemoveSplat(bool facingRight, bool facingDown, bool isGround)
    {
        // The burst is placed just outside the cleared side: 0.15 sideways for walls, or 0.05 down
        // or 0.08 up for ground.
        Vector3 emitPosition = transform.position;

        if (!isGround) {
            // emit on right side
            if (facingRight) {
                emitPosition.x += 0.15f;
                // Setting the count to 1 and forcing one Dry drops it to 0, below FillCapacity, so
                // the overlay is hidden at once whatever its earlier level.
                SplatFill_Right = 1;
                Dry("right", true);
            } else {
                emitPosition.x -= 0.15f;
                SplatFill_Left = 1;
                Dry("left", true);
            }
        } else {
            // emit on bottom
            if (facingDown) {
                emitPosition.y -= 0.05f;
                SplatFill_Bottom = 1;
                Dry("bottom", true);
            } else {
                emitPosition.y += 0.08f;
                SplatFill_Top = 1;
                Dry("top", true);
            }
        }
        
        LevelManager.PlaySoundAt(remove_sound, transform.position, 1.2f);

        var Emitter = Instantiate(RemoveEmitter, emitPosition, Quaternion.identity).GetComponent<Particles2D>();
        Emitter.UntaggedParticles = true;
        Emitter.maxParticles = 50;
        Emitter.startSpeed_A = 30f;
        Emitter.startSpeed_B = 60f;
        Emitter.isGround = isGround;
        Emitter.noFacing = false;
        Emitter.Flip (facingRight);
        if (isGround) {
            Emitter.spread = facingDown ? 30f : 40f;
            Emitter.facingSpeed = facingDown ? 40f : 50f;
            Emitter.FlipGround(facingDown);
        }
        Emitter.Begin();
    }
    
    /// <summary>
    /// Each side with a positive count gets one Dry attempt per tick, and that attempt lowers the
    /// count only one time in three.
    /// </summary>
    void DecreaseSplatFill()
    {
        
        // decrease level of splat fill overtime
        if (SplatFill_Right > 0)
            Dry("right");
        
        if (SplatFill_Left > 0)
            Dry("left");
        
        if (SplatFill_Top > 0)
            Dry("top");
        
        if (SplatFill_Bottom > 0)
            Dry("bottom");
    }
    
    public void Splat(Vector2 particle_position)
    {
        
        // Reads the Block on the hierarchy root, so this component has to sit under a Block;
        // splats on GardenWater blocks are ignored.
        bool is_not_water = this.transform.root.transform.GetComponent<Block>().TileType != BlockTileset.GardenWater;

        if (IsFilling || !is_not_water)
            return;
        
        // Sides are tried in the order right, left, top, bottom, and the first match takes the
        // hit. A particle at x+0.2, y+0.03 fills the right side, and one at x+0.03, y+0.2 fills
        // the top.
        if (SplatFill_Right < FillCapacity*2)
            if (particle_position.x > this.transform.position.x)
                if (particle_position.y <= this.transform.position.y + 0.05f)
                    if (particle_position.y >= this.transform.position.y - 0.05f) {
                        SplatFill("right");
                        return;
                    }
        
        if (SplatFill_Left < FillCapacity*2)
            if (particle_position.x < this.transform.position.x)
                if (particle_position.y <= this.transform.position.y + 0.05f)
                    if (particle_position.y >= this.transform.position.y - 0.05f) {
                        SplatFill("left");
                        return;
                    }
        
        if (SplatFill_Top < FillCapacity*2)
            if (particle_position.y > this.transform.position.y)
                if (particle_position.x <= this.transform.position.x + 0.05f)
                    if (particle_position.x >= this.transform.position.x - 0.05f) {
                        SplatFill("top");
                        return;
                    }
        
        if (SplatFill_Bottom < FillCapacity*2)
            if (particle_position.y < this.transform.position.y)
                if (particle_position.x <= this.transform.position.x + 0.05f)
                    if (particle_position.x >= this.transform.position.x - 0.05f)
                        SplatFill("bottom");
        
    }
    
    void SplatFill(string direction)
    {

        IsFilling = true;
        
        switch (direction) {
                case "right":
                    SplatFill_Right++;
                    AdjustSpriteFill(SplatRight, SplatFill_Right, true);
                    break;
                case "left":
                    SplatFill_Left++;
                    AdjustSpriteFill(SplatLeft, SplatFill_Left, true);
                    break;
                case "top":
                    SplatFill_Top++;
                    AdjustSpriteFill(SplatTop, SplatFill_Top, false);
                    break;
                case "bottom":
                    SplatFill_Bottom++;
                    AdjustSpriteFill(SplatBottom, SplatFill_Bottom, false);
                    break;
        }
        
        IsFilling = false;
        
        // A running timer is left alone, and a new one starts only once an overlay is visible, so
        // the first five hits on a fresh side do not start drying.
        if (!IsInvoking("DecreaseSplatFill")) {
			if (SplatRight.activeSelf || SplatLeft.activeSelf || SplatTop.activeSelf || SplatBottom.activeSelf) {
				InvokeRepeating ("DecreaseSplatFill", 0f, 0.5f);
			}
        }
        
    }

    void AdjustSpriteFill(GameObject Splat, int SplatFill, bool vertical)
    {
		var _Splats_Sprites_NormalFill = vertical ? Splats_V_Sprites_NormalFill : Splats_H_Sprites_NormalFill;
		var _Splats_Sprites_DoubleFill = vertical ? Splats_V_Sprites_DoubleFill : Splats_H_Sprites_DoubleFill;
        var splat_renderer = Splat.GetComponent<SpriteRenderer>();

        // increase overlay on splat
        if (SplatFill == FillCapacity && !Splat.activeSelf) {
			Splat.SetActive(true);
			splat_renderer.sprite = _Splats_Sprites_NormalFill[UnityEngine.Random.Range( 0, _Splats_Sprites_NormalFill.Length)];
		}
		else if (SplatFill == FillCapacity*2 && Splat.activeSelf && !FindInSprites(_Splats_Sprites_DoubleFill, splat_renderer.sprite))
			splat_renderer.sprite = _Splats_Sprites_DoubleFill[UnityEngine.Random.Range( 0, _Splats_Sprites_DoubleFill.Length)];
        
    }
    
    // decrease overlay on splat AND
    // deactivate object or choose new random sprite (in that order)
    void Dry(string direction)
    {
		Dry (direction, false);
    }
    
    void Dry(string direction, bool force)
    {
		// Random.Range(0, 3) gives 0, 1 or 2, so an unforced call returns early two times in
		// three.
		if (UnityEngine.Random.Range (0, 3) < 2 && !force) {
			return;
		}

        switch (direction) {
                case "right":
                    SplatFill_Right--;
                    AdjustSpriteDry(SplatRight, SplatFill_Right, true);
                    break;
                case "left":
                    SplatFill_Left--;
                    AdjustSpriteDry(SplatLeft, SplatFill_Left, true);
                    break;
                case "top":
                    SplatFill_Top--;
                    AdjustSpriteDry(SplatTop, SplatFill_Top, false);
                    break;
                case "bottom":
                    SplatFill_Bottom--;
                    AdjustSpriteDry(SplatBottom, SplatFill_Bottom, false);
                    break;
        }
        
        // Once all four overlays are hidden the drying timer stops; SplatFill restarts it after a
        // later visible splat.
        if (IsInvoking("DecreaseSplatFill") && !SplatRight.activeSelf && !SplatLeft.activeSelf && !SplatTop.activeSelf && !SplatBottom.activeSelf)
            CancelInvoke("DecreaseSplatFill");
        
    }

    void AdjustSpriteDry(GameObject Splat, int SplatFill, bool vertical)
    {

        var _Splats_Sprites_NormalFill = vertical ? Splats_V_Sprites_NormalFill : Splats_H_Sprites_NormalFill;
        var _Splats_Sprites_DoubleFill = vertical ? Splats_V_Sprites_DoubleFill : Splats_H_Sprites_DoubleFill;
        var splat_renderer = Splat.GetComponent<SpriteRenderer>();
        
        // decrease overlay on splat
        if (SplatFill < FillCapacity) {
            // deactivate object
			splat_renderer.sprite = null;
            // Any count below 6 hides the overlay, including the 0 that RemoveSplat produces.
            Splat.SetActive(false);
        } else if (SplatFill == FillCapacity+(FillCapacity/2) && Splat.activeSelf && FindInSprites(_Splats_Sprites_DoubleFill, splat_renderer.sprite))
            // select random sprite from normal fill.
			splat_renderer.sprite = _Splats_Sprites_NormalFill [UnityEngine.Random.Range (0, _Splats_Sprites_NormalFill.Length)];

    }

	/// <summary>
	/// Stops at the first equal sprite; an empty array gives false.
	/// </summary>
	bool FindInSprites(Sprite[] Sprites, Sprite TargetSprite) {

		foreach (Sprite TargetSprite_Possible in Sprites)
			if (TargetSprite_Possible == TargetSprite)
				return true;

		return false;
	}

}
