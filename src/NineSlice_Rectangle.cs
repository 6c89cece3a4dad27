/*
 * Builds a nine-slice panel at startup out of child sprite objects: four corners, four stretched
 * edges and a stretched centre. Start first works out the panel's pixel size. For a dialogue box
 * it also works out the panel's position, using the parent DialogueController's margins and
 * height. For a system menu it uses the inspector Width and Height, scaled up on large screens. It
 * then calls UIGen once per piece, and UIGen reads the computed width and height to stretch the
 * edges and centre. Every piece shares this object's layer and sorting order, and pieces of
 * non-dialogue panels get trigger colliders.
 */
using UnityEngine;
using UnityEngine.UI;

public class NineSlice_Rectangle : MonoBehaviour {
   public BGTypes BGType;
   public int Width;
   public int Height;
   public bool CustomOrder;
   public int Order;
   
   /// <summary>
   /// Private pixel sizes filled in by Start; UIGen reads width and height, so they must be set
   /// before any piece is generated.
   /// </summary>
   private int side_margin;
   private int bottom_margin;
   private int width;
   private int height;
   public Sprite TopLeft_Sprite;
   public Sprite Top_Sprite;
   public Sprite TopRight_Sprite;
   public Sprite Right_Sprite;
   public Sprite BottomRight_Sprite;
   public Sprite Bottom_Sprite;
   public Sprite BottomLeft_Sprite;
   public Sprite Left_Sprite;
   public Sprite Inside_Sprite;
   
   private void Start () {
      float multiplier = CamerasInit.Multiplier;
      
      // Canvas for Dialogue
      if(BGType == BGTypes.Dialogue) {
         // Margins and height come from the parent's DialogueController in unscaled pixels and are
         // multiplied by CamerasInit.Multiplier, then truncated to whole pixels.
         side_margin = (int)(transform.parent.GetComponent<DialogueController>().GlobalSideMargin*multiplier);
         bottom_margin = (int)(transform.parent.GetComponent<DialogueController>().GlobalBottomMargin*multiplier);
         width = Screen.width-(side_margin*2);
         // At the medium units-per-pixel setting only one side margin is taken off, so the box is
         // wider than at other settings.
         if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium) {
            width = Screen.width-(side_margin);
         }
         height = (int)(transform.parent.GetComponent<DialogueController>().GlobalHeight*multiplier);
         // Centres the box horizontally and puts its bottom edge bottom_margin+1 pixels above the
         // screen bottom. Example with Screen.height 720, height 100 and bottom_margin 10: y =
         // (-360 + 61) units, so the bottom edge lands at -349 units, 11 pixels above -360.
         transform.position = new Vector3(0f, Screen.height/2*CamerasInit.UnitsPerPixel*-1f + (height/2+bottom_margin+1)*CamerasInit.UnitsPerPixel, 0f);

      // Canvas for System Menu
      } else {
         // if resolution is big then need to increase menu size
         if(CamerasInit.Multiplier > 1f) {
            // hacky way to get proper scale on certain resolution. Not sure how to get this right
            float hack_adjustment = 1.08f;
            // The SystemMenuController sits two levels up, on the grandparent, unlike the dialogue
            // case, which reads its controller from the direct parent.
            SystemMenuController smc = transform.parent.transform.parent.GetComponent<SystemMenuController>();
            // The factor depends on both the units-per-pixel setting and the menu type. Any
            // combination not matched here keeps the 1.08 set above.
            if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium) {
               if(smc.SystemMenuType == SystemMenuTypes.System) {
                  hack_adjustment = 1.08f;
               }
               if(smc.SystemMenuType == SystemMenuTypes.Options) {
                  hack_adjustment = 1.02f;
               }
               if(smc.SystemMenuType == SystemMenuTypes.Help) {
                  hack_adjustment = 1.12f;
               }
            } else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large) {
               if(smc.SystemMenuType == SystemMenuTypes.System) {
                  hack_adjustment = 1f;
               }
               if(smc.SystemMenuType == SystemMenuTypes.Options) {
                  hack_adjustment = 1f;
               }
               if(smc.SystemMenuType == SystemMenuTypes.Help) {
                  hack_adjustment = 1.2f;
               }
            }
            // Example: Width 200, multiplier 2, factor 1.02 gives (int)408.0 = 408 pixels.
            width = (int)((Width)*(multiplier*hack_adjustment));
            height = (int)((Height)*(multiplier*hack_adjustment));
         } else {
            // At a multiplier of 1 or less the inspector size is used as is, with no scaling.
            width = Width;
            height = Height;
         }
      }
      
      // Top left and Top Right container corners
      UIGen(TopLeft_Sprite, (-width/2*CamerasInit.UnitsPerPixel)+TopLeft_Sprite.bounds.size.x/2, (height/2*CamerasInit.UnitsPerPixel)-TopLeft_Sprite.bounds.size.y/2);
      // Corners are inset by half their own size so their outer edges meet the panel edges.
      // width/2 is integer division, so an odd width loses half a pixel on each side.
      UIGen(TopRight_Sprite, (width/2*CamerasInit.UnitsPerPixel)-TopRight_Sprite.bounds.size.x/2, (height/2*CamerasInit.UnitsPerPixel)-TopRight_Sprite.bounds.size.y/2);
      // Bottom left and Bottom Right container corners
      UIGen(BottomLeft_Sprite, (-width/2*CamerasInit.UnitsPerPixel)+BottomLeft_Sprite.bounds.size.x/2, (-height/2*CamerasInit.UnitsPerPixel)+BottomLeft_Sprite.bounds.size.y/2);
      UIGen(BottomRight_Sprite, (width/2*CamerasInit.UnitsPerPixel)-BottomRight_Sprite.bounds.size.x/2, (-height/2*CamerasInit.UnitsPerPixel)+BottomRight_Sprite.bounds.size.y/2);

      // Top side of container
      UIGen(Top_Sprite, 0f, (height/2*CamerasInit.UnitsPerPixel)-Top_Sprite.bounds.size.y/2, "horizontal");
      // Bottom side of container
      UIGen(Bottom_Sprite, 0f, (-height/2*CamerasInit.UnitsPerPixel)+Bottom_Sprite.bounds.size.y/2, "horizontal");
      // Left side of container
      UIGen(Left_Sprite, (-width/2*CamerasInit.UnitsPerPixel)+Left_Sprite.bounds.size.x/2, 0f, "vertical");
      // Right side of container
      UIGen(Right_Sprite, (width/2*CamerasInit.UnitsPerPixel)-Right_Sprite.bounds.size.x/2, 0f, "vertical");
      // Also generate inside part
      UIGen(Inside_Sprite, 0f, 0f, "both");
      
      // Dialogue panels are hidden once built, and non-dialogue panels are left active.
      if(BGType == BGTypes.Dialogue) {
         gameObject.SetActive(false);
      } else {
         gameObject.SetActive(true);
      }
   }
   
   /// <summary>
   /// Not called; UIGen places the corners instead.
   /// </summary>
   void UICornerGen (Sprite part_sprite, float x, float y) {
      GameObject Part = new GameObject(part_sprite.ToString());
      SpriteRenderer Part_Spr_R = Part.AddComponent<SpriteRenderer>();
      Part_Spr_R.sprite = part_sprite;
      // CustomOrder switches from the default sorting order of 10 to the inspector Order.
      Part_Spr_R.sortingOrder = CustomOrder ? Order : 10;
      Part.transform.parent = transform;
      Part.transform.localPosition = new Vector3(x, y, 0f);
      Part.layer = gameObject.layer;
      // Should be collidable unless it is box for dialogue
      if(BGType != BGTypes.Dialogue) {
         Part.AddComponent<BoxCollider2D>();
         Part.GetComponent<Collider2D>().isTrigger = true;
      }
   }
   
   /// <summary>
   /// Shorthand for a piece that keeps its native scale, used for the corners.
   /// </summary>
   void UIGen (Sprite part_sprite, float x, float y) {
      UIGen(part_sprite, x, y, "none");
   }
   
   /// <summary>
   /// Creates one named child piece, gives it a trigger BoxCollider2D unless the panel is a
   /// dialogue box, and places it at local (x, y). It then scales the piece along the axis named by
   /// stretch; any other string leaves the scale unchanged.
   /// </summary>
   void UIGen (Sprite part_sprite, float x, float y, string stretch) {
      GameObject Part = new GameObject(part_sprite.ToString());
      SpriteRenderer Part_Spr_R = Part.AddComponent<SpriteRenderer>();
      Part_Spr_R.sprite = part_sprite;
      Part_Spr_R.sortingOrder = CustomOrder ? Order : 10;
      Part.transform.parent = transform;
      // Should be collidable unless it is box for dialogue
      if(BGType != BGTypes.Dialogue) {
         Part.AddComponent<BoxCollider2D>();
         Part.GetComponent<Collider2D>().isTrigger = true;
      }
      Part.transform.localPosition = new Vector3(x, y, 0f);
      Part.layer = gameObject.layer;
      
      switch (stretch) {
         case "horizontal" : 
            // The edge spans the panel width minus two top-left corner widths. Example: width 200
            // at 0.01 units per pixel is 2 units; minus 2×0.08 is 1.84; for a 0.08-wide edge
            // sprite that gives an x scale of 23. The top-left sprite sets the inset for every
            // side, so all corners are assumed to be the same size.
            Part.transform.localScale = new Vector3(((width*CamerasInit.UnitsPerPixel)-(TopLeft_Sprite.bounds.size.x*2))/part_sprite.bounds.size.x, Part.transform.localScale.y, Part.transform.localScale.z); 
            break;
         case "vertical" : 
            Part.transform.localScale = new Vector3(Part.transform.localScale.x, ((height*CamerasInit.UnitsPerPixel)-(TopLeft_Sprite.bounds.size.y*2))/part_sprite.bounds.size.y, Part.transform.localScale.z); 
            break;
         case "both" : 
            // The centre is stretched on both axes by the same corner-inset rule, so it fills the
            // area between the four edges.
            Part.transform.localScale = new Vector3(((width*CamerasInit.UnitsPerPixel)-(TopLeft_Sprite.bounds.size.x*2))/part_sprite.bounds.size.x, ((height*CamerasInit.UnitsPerPixel)-(TopLeft_Sprite.bounds.size.y*2))/part_sprite.bounds.size.y, Part.transform.localScale.z); 
            break;
         case "none" : break;
      }
   }
}
