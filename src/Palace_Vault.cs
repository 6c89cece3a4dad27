/*
 * A vault opened by holding two levers on at once. On each physics step with both levers on, the
 * knob turns 0.15 degrees clockwise with a looping sound. At 350 degrees the vault unlocks,
 * unlocks both levers, sets global end flags and raises the lid step by step until VaultOpen is
 * set. When the hero that a lever recorded is gone, the knob rewinds to zero at 9 degrees a step.
 * Frozen time halts the knob and lid and mutes the loop, and the knob and lid each run their own
 * shake.
 */
using UnityEngine;
using UnityEngine.UI;

public class Palace_Vault : MonoBehaviour {

	public GameObject Knob;
	public GameObject Lid;
	/// <summary>
	/// Static, so Start resets it for each new vault.
	/// </summary>
	public static bool VaultOpen=false;

	public PalaceLever LeverLX, LeverRX;
	public bool Started;
	public bool Unlocked;
	private bool Rotating;
	private bool Resetting;
	/// <summary>
	/// Tripled when applied, giving 0.15 degrees per physics step.
	/// </summary>
	private float knob_speed=0.05f;
	
	//SHAKER PARAMETERS AND INITIALIZATION
	private float knob_shake_decay;
	private float knob_shake_intensity;
	private Vector3 knob_shake_original_position;
	private float lid_shake_decay;
	private float lid_shake_intensity;
	private Vector3 lid_shake_original_position;
	private AudioSource knob_sound ;
	[HideInInspector]
	public BraveLordController brave_lord;
	public AudioClip rewind_sound;
	public AudioClip lock_sound;

	public float KnobAngle;

	// Use this for initialization
	void Start () {
		VaultOpen=false;
		Unlocked=false;
		Rotating=false;
		Resetting=false;
		Started=false;
		knob_sound=GetComponent<AudioSource>();
		KnobAngle=0f;
	}
	
	private void IncrementKnobAngle(float amount){
		KnobAngle += amount;
		Knob.transform.eulerAngles = new Vector3(Knob.transform.eulerAngles.x,Knob.transform.eulerAngles.y,KnobAngle);
	}
	private void SetKnobAngle(float amount){
		KnobAngle=amount;
		Knob.transform.eulerAngles = new Vector3(Knob.transform.eulerAngles.x,Knob.transform.eulerAngles.y,KnobAngle);
	}
	
	void FixedUpdate () {
		if ((Started)&&(!Resetting)){
			// A lever switching off only pauses the turn; progress is lost only when the hero or
			// its hitbox is gone.
			if ((brave_lord==null)||(!brave_lord.Hitbox.activeSelf)){
				Started=false;
				if (KnobAngle!=0f){
					Resetting=true;
					LevelManager.PlaySoundAt(rewind_sound,transform.position,1.3f);
				}
			}
		}
	    if (!MainSetup.FrozenTime){
			if (Resetting){
				knob_sound.volume=0f;
				IncrementKnobAngle(9f);
				// Example: from -100 the knob reaches -1 after 11 steps and 8 on the 12th, which
				// is clamped to 0.
				if (KnobAngle>=0f){
					SetKnobAngle(0f);
					ShakeLid();
					ShakeKnob();
					Resetting=false;
					LevelManager.PlaySoundAt(lock_sound,transform.position,0.6f);
				}
			}else if ((LeverLX.IsOn)&&(LeverRX.IsOn)&&(!Unlocked)){
				if (!Rotating){
					Rotating=true;
					ShakeKnob();
				}
				knob_sound.volume=0.35f;
				IncrementKnobAngle(-knob_speed*3f);
				// The angle counts down, so this is reached after about 2334 steps of 0.15
				// degrees.
				if (Mathf.Abs(KnobAngle)>=350f){
					SetKnobAngle(0f);
					Unlocked=true;
					ShakeLid();
					LevelManager.PlaySoundAt(lock_sound,transform.position,0.8f);
					LeverLX.Unlock();
					LeverRX.Unlock();
					MainSetup.CameraShake(0.05f,0.0009f,false);
					MainSetup.Explosion=true;
					MainSetup.BossBeaten=true;
					TrapController.IsOn=false;
					// The one-second delay lets the lid shake started above end first, since a
					// running shake writes the lid's position back from its stored origin.
					InvokeRepeating("OpenLid",1f,0.01f);
				}
			}else if (Rotating){
				Rotating=false;
				ShakeKnob();
				knob_sound.volume=0f;
			}
		}else{
			knob_sound.volume=0f;
		}
	}
	
	private void OpenLid(){
		if (!MainSetup.FrozenTime){
			Lid.transform.localPosition = new Vector3(Lid.transform.localPosition.x,Lid.transform.localPosition.y + 0.01f,Lid.transform.localPosition.z  );
			// For a lid starting at height 0, this stops after 15 raises of 0.01.
			if (Lid.transform.localPosition.y>=0.15f){
				Lid.transform.localPosition = new Vector3(Lid.transform.localPosition.x,0.15f,Lid.transform.localPosition.z  );
				ShakeKnob();
				ShakeLid();
				LevelManager.PlaySoundAt(lock_sound,transform.position,0.6f);
				VaultOpen=true;
				CancelInvoke("OpenLid");
			}
		}
	}
	
	
	//SHAKER -----------------------------
	private void ShakeKnob(){
		float intensity=0.015f;
		float decay=0.00055f;
		// A running shake is not restarted, so the stored origin is never a shaken position.
		if (knob_shake_intensity==0f){
			knob_shake_original_position=Knob.transform.localPosition;
			knob_shake_intensity=intensity;
			knob_shake_decay=decay;
			InvokeRepeating("DoKnobShaking",0.001f,0.01f);
		}
	}
	private void DoKnobShaking(){
		if ((knob_shake_intensity>0f)&&(!MainSetup.FrozenTime)){
			Vector3 randomPoint = Random.insideUnitSphere;
			Vector3 repos=randomPoint*knob_shake_intensity;
			Knob.transform.localPosition=new Vector3(knob_shake_original_position.x+repos.x,knob_shake_original_position.y+repos.y,knob_shake_original_position.z);
			knob_shake_intensity -= knob_shake_decay;
			if (knob_shake_intensity<=0f){
				Knob.transform.localPosition=knob_shake_original_position;
				knob_shake_intensity=0f;
				CancelInvoke("DoKnobShaking");
			}
		}
	}
	private void ShakeLid(){
		float intensity=0.015f;
		float decay=0.00055f;
		if (lid_shake_intensity==0f){
			lid_shake_original_position=Lid.transform.localPosition;
			lid_shake_intensity=intensity;
			lid_shake_decay=decay;
			InvokeRepeating("DoLidShaking",0.001f,0.01f);
		}
	}
	private void DoLidShaking(){
		if ((lid_shake_intensity>0f)&&(!MainSetup.FrozenTime)){
			Vector3 randomPoint = Random.insideUnitSphere;
			Vector3 repos=randomPoint*lid_shake_intensity;
			Lid.transform.localPosition=new Vector3(lid_shake_original_position.x+repos.x,lid_shake_original_position.y+repos.y,lid_shake_original_position.z);
			lid_shake_intensity -= lid_shake_decay;
			if (lid_shake_intensity<=0f){
				Lid.transform.localPosition=lid_shake_original_position;
				lid_shake_intensity=0f;
				CancelInvoke("DoLidShaking");
			}
		}
	}
	//-----------------------------------

}
