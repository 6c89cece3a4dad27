/*
 * Drives a summoned companion that grows in at the player's position, follows the player, shields
 * them and vanishes after enough hits or once the player is gone. Movement and spin apply to the
 * root transform, while this object sits on a child counter-rotated by the same angle, so the
 * sprite stays upright while it circles the root. Update has three phases, set by two flags: the
 * appear animation until Initialized, the following behaviour, and a fade-out once Vanish is set,
 * which ends by destroying the root. OnHit lowers health and triggers a short timed shake.
 * Repeating invokes spawn aura copies of the sprite until vanishing starts.
 */
using UnityEngine;

public class NinghioController : MonoBehaviour {
   /// <summary>
   /// Hit points. Start sets them to 6 with the Wizard Hat and 3 otherwise; OnHit takes one per
   /// hit.
   /// </summary>
   private int Health = 3;
   private float speed = 0.7f;
   private float spin_speed = 0.5f;
   
   private BraveLordController BraveLord;
   private bool Initialized;
   private bool Vanish;
   private SpriteRenderer NinghioRenderer;
   private Color BaseColor;
   public Transform Cast_Effect;
   public AudioClip spellcast_sound;
   public AudioClip hit_sound;
   private Vector3 OriginalPosition;
   /// <summary>
   /// Shake state: a ShakeIntensity of exactly 0 means no shake is running, and Shake reads it to
   /// decide whether to start one.
   /// </summary>
   private float ShakeDecay;
   private float ShakeIntensity;
   private Vector3 StartingScale;
   
   private void Start () {
      NinghioRenderer = GetComponent<SpriteRenderer>();
      
      // A fixed light grey is used in world 5 and in Palace or LordGrave scenes, but not in Curse
      // rooms; otherwise the sprite keeps its authored colour as the target for the fade-in.
      if(LevelManager.CurrentRoomType != RoomTypes.Curse && (LevelManager.CurrentWorldNumber == 5 || LevelManager.SceneNameContains("Palace") || LevelManager.SceneNameContains("LordGrave"))) {
         BaseColor = new Color32(225, 225, 225, 255);
      } else {
         BaseColor = NinghioRenderer.color;
      }
      
      // Starts invisible and at zero size; Update fades it in toward BaseColor and StartingScale.
      NinghioRenderer.color = Color.clear;
      transform.localScale = Vector3.zero;
      LevelManager.PlaySoundAt(spellcast_sound, transform.position);

      GameObject brave_lord = GameObject.FindWithTag("Player");
      if(brave_lord != null) {
         BraveLord = brave_lord.GetComponent<BraveLordController>();
         var rot_dir = BraveLord.facingRight ? -225f : 225f;
         // Rotating the root one way and this child the other way moves the child around the root
         // while leaving its own orientation unchanged.
         transform.root.Rotate(Vector3.forward * rot_dir);
         transform.Rotate(Vector3.back * rot_dir);
         // A negative x scale mirrors the sprite when the player faces left.
         StartingScale = BraveLord.facingRight ? Vector3.one : new Vector3(-1f, 1f, 1f);
         Health = BraveLord.HasHat("Wizard Hat") ? 6 : 3;      
      } else {
         // With no Player-tagged object, the whole summoned hierarchy is removed straight away.
         Destroy (transform.root.gameObject);
      }
      
      EnableAura();
   }
   
   private void Update () {
      // If the player object is destroyed while this is alive, the comparison becomes true and the
      // companion starts vanishing.
      if (BraveLord == null) {
         DoVanish();      
      } else {
         // Follow BraveLord, moving faster the further away he is
         var tgt = new Vector3(BraveLord.transform.position.x, BraveLord.transform.position.y+0.19f, 0f);
         var dist = Vector3.Distance(transform.root.position, tgt);
         // The step grows with distance: speed × dt × dist / 0.2, which is 0.7 units/s at a
         // distance of 0.2 and 3.5 units/s at 1.0, so the companion slows to a stop as it closes
         // in.
         transform.root.position = Vector3.MoveTowards(transform.root.position, tgt, speed*Time.deltaTime*dist/0.2f);
         
         // Spin the Ninghio
         var near_dist = 0.15f;
         // Spin only happens within 0.15 units. It is strongest on top of the target, at 75
         // degrees/s times the current alpha, and falls linearly to 0 at the edge of that range.
         // Example: dist 0.075 and alpha 1 gives 37.5 degrees/s.
         var spin = Time.deltaTime * spin_speed * 150f * NinghioRenderer.color.a * (near_dist - dist)/near_dist;
         if (dist > near_dist) {
            spin = 0f;
         }
         
         transform.root.Rotate(Vector3.forward * spin);
         transform.Rotate(Vector3.back * spin);
         
         // Always facing brave lord
         if(Initialized && !Vanish) {
            // Farther than 0.1 it faces the player; closer in it copies the player's facing. This
            // does not apply during the appear or vanish phases.
            if(dist > 0.1f) {
               transform.localScale = new Vector3(BraveLord.transform.position.x >= transform.root.position.x ? 1f : -1f, transform.localScale.y, transform.localScale.z);
            } else {
               transform.localScale = new Vector3(BraveLord.facingRight ? 1f : -1f, transform.localScale.y, transform.localScale.z);
            }
         }
      }

      // Appear phase: colour, scale and local offset ease toward their targets at a rate of 5 per
      // second. Once the scale reaches 0.9 and the height reaches 0.129, all three snap to their
      // exact values and following behaviour takes over.
      if(!Initialized && !Vanish) {
         NinghioRenderer.color = Color.Lerp(NinghioRenderer.color, BaseColor, 5f*Time.deltaTime);
         transform.localScale = Vector3.Lerp(transform.localScale, StartingScale, 5f*Time.deltaTime);
         transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(0f, 0.13f, 0f), 5f*Time.deltaTime);
         if(Mathf.Abs(transform.localScale.x) >= 0.9f) {
            if(transform.localPosition.y >= 0.129f) {
               NinghioRenderer.color = BaseColor;
               transform.localScale = StartingScale;
               transform.localPosition = new Vector3(0f, 0.13f, 0f);
               Initialized = true;
            }
         }
      }

      // Vanish phase: fades and shrinks at a rate of 7 per second, then destroys the root once the
      // x scale reaches 0.03 or less. DisableAura runs every frame here, so no new aura copies
      // appear while it fades.
      if(Vanish) {
         NinghioRenderer.color = Color.Lerp(NinghioRenderer.color, Color.clear, 7f*Time.deltaTime);
         transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 7f*Time.deltaTime);
         DisableAura();
         if(Mathf.Abs(transform.localScale.x) <= 0.03f) {
            Destroy (transform.root.gameObject);
         }
      }
   }
   
   /// <summary>
   /// The Vanish guard makes sure the player's item-ended callback and the sound fire only once,
   /// however often this is called.
   /// </summary>
   private void DoVanish() {
      if(!Vanish) {
         if(BraveLord != null) {
            BraveLord.OnItemEffectEnded(1f);
         }
         LevelManager.PlaySoundAt(spellcast_sound, transform.position, 0.9f, 0.7f);
         Vanish = true;
      }
   }
   
   public void OnHit() {
      // Hits are ignored once vanishing has started, so health cannot be lowered further.
      if(!Vanish) {
         Health--;
         Shake(0.013f, 0.0003f);
         LevelManager.PlaySoundAt(hit_sound, transform.position, Random.Range(1.2f, 1.5f));
         if(Health <= 0) {
            DoVanish();
         }      
      }
   }
   
   private void Shake (float intensity, float decay) {
      // A new shake only starts when none is running, so hits during a shake do not restart or
      // stack it.
      if (ShakeIntensity == 0f) {
         OriginalPosition = transform.localPosition;
         ShakeIntensity = intensity;
         ShakeDecay = decay;
         InvokeRepeating("DoShaking", 0.001f, 0.01f);
      }
   }
   
   private void DoShaking() {
      if (ShakeIntensity > 0f) {
         transform.localPosition = OriginalPosition + Random.insideUnitSphere * ShakeIntensity;
         // Decay is taken off every 0.01 s. With 0.013 and 0.0003, the shake lasts 44 steps, about
         // 0.44 s, before the position is restored and the invoke is cancelled.
         ShakeIntensity -= ShakeDecay;
         if(ShakeIntensity <= 0f) {
            transform.localPosition = OriginalPosition;
            ShakeIntensity = 0f;
            CancelInvoke("DoShaking");
         }
      }
   }
   
   private void EnableAura() {
      InvokeRepeating("Cast_Aura", 0.01f, 0.02f);
   }
   
   private void DisableAura() {
      CancelInvoke("Cast_Aura");
   }
   
   private void Cast_Aura() {
      // Runs every 0.02 s from EnableAura and adds one child copy of the current sprite; nothing
      // here removes the copies.
      Transform side_effect = Instantiate(Cast_Effect, Vector3.zero, Quaternion.identity);
      side_effect.transform.parent = transform;
      // has to have same order as character, regardless CustomOrder
      side_effect.GetComponent<Renderer>().sortingOrder = NinghioRenderer.sortingOrder;
      var trandom = 0.018f;
      // Each copy is offset randomly by up to 0.018 units on each axis and sits slightly behind on
      // z.
      side_effect.transform.localPosition = new Vector3(Random.Range(-trandom, trandom), Random.Range(-trandom, trandom), 0.01f);
      // scale effect along with Ninghio
      side_effect.transform.localScale = new Vector3(side_effect.transform.localScale.x*transform.localScale.x, side_effect.transform.localScale.y*transform.localScale.y, side_effect.transform.localScale.z*transform.localScale.z);
      // Caps the copy's height scale at 3.
      if(side_effect.transform.localScale.y > 3f) {
         side_effect.transform.localScale = new Vector3(side_effect.transform.localScale.x, 3f, side_effect.transform.localScale.z);
      }
      side_effect.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
   }
}
