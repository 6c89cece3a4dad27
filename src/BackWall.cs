/*
 * Gives a back wall a tile sprite from the chosen tileset. The tile is picked at random, but the
 * generator is seeded from the wall's position, plus the room ID once LevelManager is initialized,
 * so the same inputs always give the same tile. In play mode Start calls Init, which is also the
 * override of EditorUpdater.
 */
using UnityEngine;

public class BackWall : EditorUpdater {

    public BackwallTileset TileType;

    public Sprite[] CellarsTiles;
    public Sprite[] CastleTiles;
    public Sprite[] CurseTiles;

    public Sprite[] GardenTiles, GardenBrokenLeftTiles, GardenBrokenRightTiles, GardenHollowTiles, GardenWaterTilesUpper, GardenWaterTilesLower;
    public Sprite[] GardenBrokenLeftTopTiles, GardenBrokenRightTopTiles;

    public Sprite[] ForgeTiles;

    public Sprite[] PalaceTiles;
    public Sprite[] CursedPalaceTiles;
    
    void Start ()
    {
        if( !Application.isPlaying ) return;

        Init();
    }

    public override void Init ()
    {
        // The seed adds the hash of the room ID to the hash of the position string, so one
        // position usually gets different tiles in different rooms while the same room and
        // position repeat. This reseeds Unity's shared generator, so any Random calls that follow
        // continue from this seed.
        if( LevelManager.Initialized )
            Random.InitState(LevelManager.CurrentRoomID.GetHashCode() + transform.position.ToString().GetHashCode());

        else
            Random.InitState(transform.position.ToString().GetHashCode());

        // Integer Random.Range never returns the max, so the index stays below the array length;
        // an empty array makes index 0 fail.
        switch( TileType )
        {
            case BackwallTileset.Cellars:
                GetComponent<SpriteRenderer>().sprite = CellarsTiles[Random.Range(0, CellarsTiles.Length)];
            break;


            case BackwallTileset.Castle:
                GetComponent<SpriteRenderer>().sprite = CastleTiles[Random.Range(0, CastleTiles.Length)];
            break;


            case BackwallTileset.Curse:
                GetComponent<SpriteRenderer>().sprite = CurseTiles[Random.Range(0, CurseTiles.Length)];
            break;


            case BackwallTileset.Garden:
                GetComponent<SpriteRenderer>().sprite = GardenTiles[Random.Range(0, GardenTiles.Length)];
            break;

            case BackwallTileset.GardenBrokenLeft:
                GetComponent<SpriteRenderer>().sprite = GardenBrokenLeftTiles[Random.Range(0, GardenBrokenLeftTiles.Length)];
            break;

            case BackwallTileset.GardenBrokenRight:
                GetComponent<SpriteRenderer>().sprite = GardenBrokenRightTiles[Random.Range(0, GardenBrokenRightTiles.Length)];
            break;

            case BackwallTileset.GardenBrokenLeftTop:
                GetComponent<SpriteRenderer>().sprite = GardenBrokenLeftTopTiles[Random.Range(0, GardenBrokenLeftTopTiles.Length)];
            break;

            case BackwallTileset.GardenBrokenRightTop:
                GetComponent<SpriteRenderer>().sprite = GardenBrokenRightTopTiles[Random.Range(0, GardenBrokenRightTopTiles.Length)];
            break;

            // The hollow variants are fixed: dark uses entry 0 and light uses entry 1, with no
            // randomness.
            case BackwallTileset.GardenHollowDark:
                GetComponent<SpriteRenderer>().sprite = GardenHollowTiles[0];
            break;

            case BackwallTileset.GardenHollowLight:
                GetComponent<SpriteRenderer>().sprite = GardenHollowTiles[1];
            break;

            case BackwallTileset.GardenWaterUpper:
                GetComponent<SpriteRenderer>().sprite = GardenWaterTilesUpper[Random.Range(0, GardenWaterTilesUpper.Length)];
            break;
            
            case BackwallTileset.GardenWaterLower:
                GetComponent<SpriteRenderer>().sprite = GardenWaterTilesLower[Random.Range(0, GardenWaterTilesLower.Length)];
            break;


            case BackwallTileset.Forge:
                GetComponent<SpriteRenderer>().sprite = ForgeTiles[Random.Range(0, ForgeTiles.Length)];
            break;


            case BackwallTileset.Palace:
                GetComponent<SpriteRenderer>().sprite = PalaceTiles[Random.Range(0, PalaceTiles.Length)];
            break;


            case BackwallTileset.CursedPalace:
                GetComponent<SpriteRenderer>().sprite = CursedPalaceTiles[Random.Range(0, CursedPalaceTiles.Length)];
            break;
        }
    }
}
