/*
 * Builds a room when the scene loads, from an XML design stored as a text resource. Awake picks
 * the design name and calls Import, which walks the document tag by tag. Each recognised section
 * reads its child tags into locals, then instantiates a prefab from Resources and applies the
 * parsed position, scale, rotation, sorting order or component fields. Some sections write to
 * shared state instead, such as the camera background colour and the boss fields on LevelManager.
 * Small parsers turn comma-separated text into vectors and colours for all of these sections.
 */
using UnityEngine;
using System.Globalization;

public class RoomDesignImporter : MonoBehaviour
{

	/// <summary>
	/// Resource name of the design under Room Designs; Awake sets it before Import reads it.
	/// </summary>
	string DesignName;






	/// <summary>
	/// Picks the design and builds the room here, so every object it creates exists before this
	/// scene's first frame is rendered.
	/// </summary>
	void Awake()
	{


		// Fallback design, used whenever LevelManager reports it has not been initialized.
		DesignName = "Castle_Regular_4x4";

		if (LevelManager.Initialized)
		{
			// An initialized LevelManager always overrides the fallback, even with an empty scheme
			// name.
			DesignName = LevelManager.CurrentRoomScheme;
			
		}
		

		

		
		Import();


	}
	private void Import()
	{
		// Loads Resources/Room Designs/<DesignName>. If no such text asset exists, ta is null and
		// reading ta.text throws, so no part of the room is built.
		TextAsset ta = Resources.Load("Room Designs/" + DesignName) as TextAsset;

		XmlReader reader = new XmlReader (ta.text);

		// Each pass of the outer loop looks at one tag, and a section is handled only on its
		// opening tag. Its inner loop calls Read with the section's tag name and keeps going while
		// that returns true, reading that section's children. Locals are declared per section, so
		// values never leak from one section into another.
		while (reader.Read())
		{
			//Background
			if (reader.tagName == "background" && reader.isOpeningTag)
			{
				// Stays transparent black, with all four components zero, if the section has no
				// color tag.
				Color c = new Color();

				while(reader.Read("background"))
				{
					
					if (reader.tagName == "color" && reader.isOpeningTag)
						c = parseColor(reader.content);


				}

				// The last color tag in the section wins, since each one overwrites c.
				Camera.main.backgroundColor = c;

			}








			//Area
			if (reader.tagName == "area" && reader.isOpeningTag)
			{
				// A missing size or center leaves the collider with zero size or zero offset.
				string prefab = string.Empty;
				Vector2 size = Vector2.zero;
				Vector2 center = Vector2.zero;
				
				while(reader.Read("area"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "size" && reader.isOpeningTag)
						size = parseVector2(reader.content);
					
					
					if (reader.tagName == "center" && reader.isOpeningTag)
						center = parseVector2(reader.content);
						}
				
				
				
				// Areas are always placed at the origin with no rotation; their extent comes only
				// from the collider size and offset set below, so the prefab must carry a
				// BoxCollider2D.
				GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),Vector3.zero,Quaternion.identity);
				
				
				
				// Example: size "4,2" and center "0,-1" give a 4 by 2 collider whose centre sits
				// one unit below the object's origin.
				go.gameObject.GetComponent<BoxCollider2D>().size = size;
				go.gameObject.GetComponent<BoxCollider2D>().offset = center;

			}







			//BraveLord
			if (reader.tagName == "brave_lord" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				// Scale defaults to (1,1,1); this is the value written to localScale when no size
				// tag is given, replacing whatever scale the prefab had.
				Vector3 size = Vector3.one;
				bool facingRight = true;
				
				while(reader.Read("brave_lord"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);
					
					
					if (reader.tagName == "size" && reader.isOpeningTag)
						size = parseVector3(reader.content);
					
					
					// Only the exact text True counts as true; "true" or "1" give false.
					if (reader.tagName == "facingRight" && reader.isOpeningTag)
						facingRight = (reader.content == "True");
						}
				
				
				
				GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				
				
				
				go.transform.localScale = size;

				// The prefab must carry a BraveLordController; facingRight is copied onto it after
				// instantiation.
				BraveLordController bravelord = go.gameObject.GetComponent<BraveLordController>();
				bravelord.facingRight = facingRight;

			}


			//LordGrave
			if (reader.tagName == "lord_grave" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				Vector3 pos_tight = Vector3.zero;
				Vector3 rot = Vector3.zero;
				
				while(reader.Read("lord_grave"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);

					if (reader.tagName == "position_tight" && reader.isOpeningTag)
						pos_tight = parseVector3(reader.content);
					
					
					if (reader.tagName == "rotation" && reader.isOpeningTag)
						rot = parseVector3(reader.content);
				}

				// The tight position replaces the normal one only when all three hold: the screen
				// is shorter than 720 pixels, a non-zero position_tight was given, and the camera
				// scale equals CamerasInit's medium value. Example: height 600 at the medium scale
				// with position_tight "1,2,0" places the grave at (1,2,0); at height 720 the
				// normal position is kept.
				if (Screen.height < 720 && pos_tight != Vector3.zero && CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium)
				{
					pos = pos_tight;
				}
				
				
				GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				
				
				
				// Spawned at identity rotation, then turned to the parsed Euler angles in degrees.
				go.transform.eulerAngles = rot;
				
			}


			//Boss
			if (reader.tagName == "boss" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				
				while(reader.Read("boss"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);
				}


				// Only these two prefab names are spawned here. Any other boss is not
				// instantiated; only its name and position are stored on LevelManager.
				if (prefab == "Mascarone" || prefab == "BossSiren")
				{
					Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				}
				
				// Written for every boss section, including the two spawned above, so a later boss
				// section overwrites an earlier one.
				LevelManager.BossPrefabName = prefab;
				LevelManager.BossInitPosition = pos ;
				
			}


			//Goblin
			if (reader.tagName == "goblin" && reader.isOpeningTag)
			{
				// Goblin, shop, both menu sections and inventory share one pattern: a prefab plus
				// a position, instantiated with identity rotation and no further setup. An entry
				// without a position lands at the origin.
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				
				while(reader.Read("goblin"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);
				}
				
				
				
				Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				
			}


			//Shop
			if (reader.tagName == "shop" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				
				while(reader.Read("shop"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);
				}
				
				
				
				Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				
			}

			//HourglassMenu
			if (reader.tagName == "hourglass_menu" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				
				while(reader.Read("hourglass_menu"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);
				}
				
				
				
				Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				
			}

			//InventoryMenu
			if (reader.tagName == "inventory_menu" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				
				while(reader.Read("inventory_menu"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);
				}
				
				
				
				Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				
			}


			//Inventory
			if (reader.tagName == "inventory" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				
				while(reader.Read("inventory"))
				{
					if (reader.tagName == "prefab" && reader.isOpeningTag)
						prefab = reader.content;
					
					
					if (reader.tagName == "position" && reader.isOpeningTag)
						pos = parseVector3(reader.content);
				}
				
				
				
				Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
				
			}



			//Bullets
			if (reader.tagName == "bullets" && reader.isOpeningTag)
			{
				// prefab and pos are declared once per bullets section, not per bullet. A bullet
				// that omits a tag reuses the value from the previous bullet in the same section.
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				
				
				
				while(reader.Read("bullets"))
				{
					//Bullet
					if (reader.tagName == "bullet" && reader.isOpeningTag)
					{
						while(reader.Read("bullet"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								pos = parseVector3(reader.content);
								}
						
						
						
						// Bullet prefabs load from Prefabs/Bullets, while every other section
						// loads from Prefabs.
						Instantiate(Resources.Load("Prefabs/Bullets/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
					}
					

				}
				
			}



			

			
			
			//Rewards
			if (reader.tagName == "rewards" && reader.isOpeningTag)
			{
				// As with bullets, prefab, position and rotation carry over from one reward to the
				// next within the section when a tag is omitted.
				string prefab = string.Empty;
				Vector3 pos = Vector3.zero;
				Vector3 rot = Vector3.zero;
				
				
				while(reader.Read("rewards"))
				{
					//Reward
					if (reader.tagName == "reward" && reader.isOpeningTag)
					{
						while(reader.Read("reward"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								pos = parseVector3(reader.content);
							
							if (reader.tagName == "rotation" && reader.isOpeningTag)
								rot = parseVector3(reader.content);
								}
						
						
						GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),pos,Quaternion.identity);
						
						
						
						go.transform.eulerAngles = rot;
					}
					
					
				}
				
			}


			
			//Blocks
			if (reader.tagName == "blocks" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				string name = string.Empty;
				Vector3 tempPosition = Vector3.zero;
				BlockTileset tempType = BlockTileset.Castle;
				// n is reset for each block, so a block without a seed gets 0. prefab, name,
				// position and type are not reset and carry over from the previous block.
				int n = 0;
				
				
				while(reader.Read("blocks"))
				{
					//Block
					if (reader.tagName == "block" && reader.isOpeningTag)
					{
						n = 0;

						while(reader.Read("block"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;

							if (reader.tagName == "name" && reader.isOpeningTag)
								name = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								tempPosition = parseVector3(reader.content);

							// int.Parse throws on empty or non-numeric text, which stops the whole
							// import at this block.
							if (reader.tagName == "seed" && reader.isOpeningTag)
								n = int.Parse(reader.content);
							
							
							// The number is cast straight to BlockTileset without a range check,
							// so the design must store the enum's numeric value.
							if (reader.tagName == "type" && reader.isOpeningTag)
								tempType = (BlockTileset)int.Parse(reader.content);
							
							
							
						}
						
						

						// The prefab must have a Block component; its Seed and TileType are set
						// after instantiation.
						GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),tempPosition,Quaternion.identity);
						go.gameObject.GetComponent<Block>().Seed = n;
						go.gameObject.GetComponent<Block>().TileType = tempType;
						// An empty name keeps Unity's default clone name. A non-empty one,
						// possibly carried over from an earlier block, replaces it.
						if (name.Length > 0) go.name = name;
						
					}

					
				}

			}


			//LavaBlocks
			if (reader.tagName == "lava_blocks" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 tempPosition = Vector3.zero;
				// Variant carries over between lava blocks like the other fields. It is written to
				// the LavaBlock component, which the prefab must have.
				int tempVariant = 0;

				
				while(reader.Read("lava_blocks"))
				{
					//LavaBlock
					if (reader.tagName == "lava_block" && reader.isOpeningTag)
					{
						while(reader.Read("lava_block"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								tempPosition = parseVector3(reader.content);
							
							if (reader.tagName == "variant" && reader.isOpeningTag)
								tempVariant = int.Parse(reader.content);
						}


						
						
						GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),tempPosition,Quaternion.identity);
						go.gameObject.GetComponent<LavaBlock>().Variant = tempVariant;
						
					}

					
				}



			}


			//Backwalls
			if (reader.tagName == "backwalls" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 tempPosition = Vector3.zero;
				BackwallTileset tempType = BackwallTileset.Castle;
				// A new empty parent is created for each backwalls section, so two such sections
				// produce two objects both named BackWall.
				GameObject backWallsParent = new GameObject();
				backWallsParent.name = "BackWall";
				
				
				while(reader.Read("backwalls"))
				{
					//Backwall
					if (reader.tagName == "backwall" && reader.isOpeningTag)
					{
						while(reader.Read("backwall"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								tempPosition = parseVector3(reader.content);
							
							
							if (reader.tagName == "type" && reader.isOpeningTag)
								tempType = (BackwallTileset)int.Parse(reader.content);
							
							
							
						}


						
						
						GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),tempPosition,Quaternion.identity);
						go.gameObject.GetComponent<BackWall>().TileType = tempType;
						// Setting Transform.parent keeps the world position, so each wall stays
						// where it was instantiated.
						go.transform.parent = backWallsParent.transform;
						
					}
					
					
				}
				
			}


			




			//Traps
			if (reader.tagName == "traps" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 tempPosition = Vector3.zero;
				// Trap defaults are Arrow type, not facing right or down, wall-mounted and order
				// 0. Like the other sections, these persist from trap to trap within the section.
				TrapTypes tempType = TrapTypes.Arrow;
				string tempName = string.Empty;
				bool tempFacingRight = false;
				bool tempFacingDown = false;
				bool tempisWall = true;
				int tempOrder = 0;
				


				while(reader.Read("traps"))
				{
					//Trap
					if (reader.tagName == "trap" && reader.isOpeningTag)
					{
						while(reader.Read("trap"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								tempPosition = parseVector3(reader.content);
							
							
							if (reader.tagName == "type" && reader.isOpeningTag)
								tempType = (TrapTypes)int.Parse(reader.content);
							
							
							if (reader.tagName == "name" && reader.isOpeningTag)
								tempName = reader.content;
							
							
							if (reader.tagName == "facingRight" && reader.isOpeningTag)
								tempFacingRight = (reader.content == "True");
							
							
							if (reader.tagName == "facingDown" && reader.isOpeningTag)
								tempFacingDown = (reader.content == "True");
							
							
							if (reader.tagName == "isWall" && reader.isOpeningTag)
								tempisWall = (reader.content == "True");


							// The order value becomes the renderer's sortingOrder; a trap whose
							// prefab has no Renderer ignores it.
							if (reader.tagName == "order" && reader.isOpeningTag)
							{
								tempOrder = int.Parse(reader.content);
							}
							



						}


						GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),tempPosition,Quaternion.identity);
						// Unlike blocks, the name is applied even when it is empty.
						go.name = tempName;
						if (go.GetComponent<Renderer>() != null) {
							go.GetComponent<Renderer>().sortingOrder = tempOrder;
						}

						// The prefab must carry a Bullet_Trap component; otherwise bt is null and
						// the assignments below throw.
						Bullet_Trap bt = go.gameObject.GetComponent<Bullet_Trap>();
						bt.TrapType = tempType;
						bt.facingRight = tempFacingRight;
						bt.facingDown = tempFacingDown;
						bt.isWall = tempisWall;

					}
					
					
				}
				
			}

			

			

			
			
			//Torches
			if (reader.tagName == "torches" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 tempPosition = Vector3.zero;
				
				
				while(reader.Read("torches"))
				{
					//Torch
					if (reader.tagName == "torch" && reader.isOpeningTag)
					{
						while(reader.Read("torch"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								tempPosition = parseVector3(reader.content);
						}
						
						

						
						Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),tempPosition,Quaternion.identity);
					}

					
				}
				
			}


			//Decorations
			if (reader.tagName == "decorations" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				string name = string.Empty;
				Vector3 tempPosition = Vector3.zero;
				Vector3 tempRotation = Vector3.zero;
				// Scale defaults to zero, so a decoration without a size tag gets localScale
				// (0,0,0).
				Vector3 tempScale = Vector3.zero;
				int tempOrder = 0;
				
				
				while(reader.Read("decorations"))
				{
					//Decoration
					if (reader.tagName == "decoration" && reader.isOpeningTag)
					{
						while(reader.Read("decoration"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "name" && reader.isOpeningTag)
								name = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								tempPosition = parseVector3(reader.content);


							if (reader.tagName == "rotation" && reader.isOpeningTag)
								tempRotation = parseVector3(reader.content);
							

							if (reader.tagName == "size" && reader.isOpeningTag)
								tempScale = parseVector3(reader.content);

							if (reader.tagName == "order" && reader.isOpeningTag)
							{
								tempOrder = int.Parse(reader.content);
							}

							
							
						}
						
						

						
						GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),tempPosition,Quaternion.identity);
						go.transform.eulerAngles = tempRotation;
						// The name is applied even when empty, so an entry without a name tag
						// takes the previous decoration's name, or an empty string.
						go.name = name;
						go.transform.localScale = tempScale;
						if (go.GetComponent<Renderer>() != null) {
							go.GetComponent<Renderer>().sortingOrder = tempOrder;
						}
					}
					
					
				}
				
			}

			//Helpers
			if (reader.tagName == "helpers" && reader.isOpeningTag)
			{
				string prefab = string.Empty;
				Vector3 tempPosition = Vector3.zero;
				Vector3 tempRotation = Vector3.zero;
				// Helpers follow the decoration pattern but take no name; scale again defaults to
				// zero.
				Vector3 tempScale = Vector3.zero;
				int tempOrder = 0;

				while(reader.Read("helpers"))
				{
					//Helper
					if (reader.tagName == "helper" && reader.isOpeningTag)
					{
						while(reader.Read("helper"))
						{
							if (reader.tagName == "prefab" && reader.isOpeningTag)
								prefab = reader.content;
							
							
							if (reader.tagName == "position" && reader.isOpeningTag)
								tempPosition = parseVector3(reader.content);
							

							if (reader.tagName == "rotation" && reader.isOpeningTag)
								tempRotation = parseVector3(reader.content);
							

							if (reader.tagName == "size" && reader.isOpeningTag)
								tempScale = parseVector3(reader.content);

							if (reader.tagName == "order" && reader.isOpeningTag)
							{
								tempOrder = int.Parse(reader.content);
							}

						}
						
						

						
						GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/" + prefab,typeof(GameObject)),tempPosition,Quaternion.identity);
						go.transform.eulerAngles = tempRotation;
						go.transform.localScale = tempScale;
						if (go.GetComponent<Renderer>() != null) {
							go.GetComponent<Renderer>().sortingOrder = tempOrder;
						}
					}
					
				}
			}
			


			
			
			
			
			
			
			
		}
		
	}

	/// <summary>
	/// Splits "x,y,z" on commas and parses with the invariant culture, so the dot is always the
	/// decimal separator whatever the device locale. Example: "1.5,-2,0" gives (1.5, -2, 0). Fewer
	/// than three parts throws IndexOutOfRangeException, extra parts are ignored, and spaces around
	/// a number are accepted.
	/// </summary>
	private Vector3 parseVector3(string stringVector)
	{
		Vector3 _V3 = new Vector3() ;
		string[] temp = new string[3];
		temp = stringVector.Split (","[0]);
		_V3.x = float.Parse (temp [0].ToString (), CultureInfo.InvariantCulture);
		_V3.y = float.Parse (temp [1].ToString (), CultureInfo.InvariantCulture);
		_V3.z = float.Parse (temp [2].ToString (), CultureInfo.InvariantCulture);
		


		return _V3 ;
	}

	/// <summary>
	/// Same rules as parseVector3 with two parts; "4,2" gives (4, 2).
	/// </summary>
	private Vector2 parseVector2(string stringVector)
	{
		Vector2 _V2 = new Vector2() ;
		string[] temp = new string[2];
		temp = stringVector.Split (","[0]);
		_V2.x = float.Parse (temp [0].ToString (), CultureInfo.InvariantCulture);
		_V2.y = float.Parse (temp [1].ToString (), CultureInfo.InvariantCulture);
		
		return _V2 ;
	}

	/// <summary>
	/// Reads r, g, b and a in that order as floats from 0 to 1; "0.1,0.1,0.2,1" gives an opaque
	/// dark blue. Four parts are required.
	/// </summary>
	private Color parseColor(string stringColor)
	{
		Color _Color = new Color() ;
		string[] temp = new string[4];
		temp = stringColor.Split (","[0]);
		_Color.r = float.Parse (temp [0].ToString (), CultureInfo.InvariantCulture);
		_Color.g = float.Parse (temp [1].ToString (), CultureInfo.InvariantCulture);
		_Color.b = float.Parse (temp [2].ToString (), CultureInfo.InvariantCulture);
		_Color.a = float.Parse (temp [3].ToString (), CultureInfo.InvariantCulture);
		
		return _Color ;
	}

}
