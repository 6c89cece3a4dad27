/*
 * Shows a toggle that swaps between checked and unchecked sprites when clicked. At start it loads
 * its state from the Option_SkipDiags preference, whatever the Type. If that key is missing, it
 * stores the inspector value instead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Option_Checkbox : MonoBehaviour {
   public bool Checked;
   public OptionTypes Type;
   public Sprite CheckedSprite;
   public Sprite UncheckedSprite;
   
   void Start() {
      if(PlayerPrefs.HasKey("Option_SkipDiags")) {  
         Checked = PlayerPrefs.GetInt("Option_SkipDiags") == 1 ? true : false;
      } else {
         PlayerPrefs.SetInt("Option_SkipDiags", Checked ? 1 : 0);
      }
      
      RefreshSprite();
   }

   void OnMouseDown() {
      Checked = !Checked;
      RefreshSprite();
      
      // Only the SkipDiags type saves its state; other types just toggle the sprite.
      switch(Type) {
         case OptionTypes.SkipDiags :
            PlayerPrefs.SetInt("Option_SkipDiags", Checked ? 1 : 0);
            break;
      }
   }
   
   private void RefreshSprite() {
      GetComponent<SpriteRenderer>().sprite = Checked ? CheckedSprite : UncheckedSprite;
   }
}
