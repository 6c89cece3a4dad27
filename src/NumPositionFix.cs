/*
 * Snaps a slot icon to a corner of a container sprite when the icon starts, using both sprites'
 * world-space bounds and this object's own scale. An equip icon goes to the top-left corner and
 * the second digit to the bottom-right corner. The first digit sits at the bottom, one digit width
 * left of the second, less a single sprite pixel so that the two digits overlap by one pixel.
 */
using UnityEngine;

public class NumPositionFix : MonoBehaviour {
   public SlotIconType IconType;
   private Sprite CurrentSprite;
   public Sprite ContainerSpriteSample;
   
   void Start() {
      CurrentSprite = GetComponent<SpriteRenderer>().sprite;
      switch(IconType) {
         case SlotIconType.EquipIcon:
            transform.localPosition = new Vector3(-(ContainerSpriteSample.bounds.size.x/2)+(CurrentSprite.bounds.size.x*transform.localScale.x/2), (ContainerSpriteSample.bounds.size.y/2)-(CurrentSprite.bounds.size.y*transform.localScale.y/2), transform.localPosition.z);
            break;
         case SlotIconType.FirstDigit:
            // The last term is one source pixel in local units: bounds width × scale ÷ pixel
            // width.
            transform.localPosition = new Vector3((ContainerSpriteSample.bounds.size.x/2)-(CurrentSprite.bounds.size.x*transform.localScale.x/2)*3+(CurrentSprite.bounds.size.x*transform.localScale.x/CurrentSprite.rect.width), -(ContainerSpriteSample.bounds.size.y/2)+(CurrentSprite.bounds.size.y*transform.localScale.y/2), transform.localPosition.z);
            break;
         case SlotIconType.SecondDigit:
            transform.localPosition = new Vector3((ContainerSpriteSample.bounds.size.x/2)-(CurrentSprite.bounds.size.x*transform.localScale.x/2), -(ContainerSpriteSample.bounds.size.y/2)+(CurrentSprite.bounds.size.y*transform.localScale.y/2), transform.localPosition.z);
            break;
      }
   }
}
