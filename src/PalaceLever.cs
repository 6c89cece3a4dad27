/*
 * A floor lever that the hero's hitbox switches on. The trigger records the hero, passes it to the
 * vault and marks the vault started, then the lever turns on with a sound, a new sprite and color,
 * and a shake. It turns itself off after Duration seconds, or at once when that hero or its hitbox
 * is gone, and both changes wait out frozen time in coroutines. The vault reads IsOn on its two
 * levers and calls Unlock once it opens; after that the lever stays off, silent and drawn in the
 * background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PalaceLever : MonoBehaviour {

	public bool IsOn;
	public AudioClip on_sound;
	public AudioClip off_sound;
	/// <summary>
	/// Once set, triggers are ignored and switching off sends the lever to the background without
	/// the off sound.
	/// </summary>
	public bool Unlocked;
	public Sprite SpriteOn;
	public Sprite SpriteOff;
	public Color ColorOn;
	[HideInInspector]
	public Color ColorOff;
	public Palace_Vault Vault;
	
	/// <summary>
	/// Seconds the lever stays on before the scheduled switch-off.
	/// </summary>
	private float Duration=10f;
	//SHAKER PARAMETERS AND INITIALIZATION
	private	float shake_decay;
	/// <summary>
	/// Zero means no shake is running, and Shake starts a new one only then.
	/// </summary>
	private	float shake_intensity;
	private	Vector3 shake_original_position;
	private SpriteRenderer lever_renderer;
	
	private BraveLordController brave_lord;

	// Use this for initialization
	void Start () {
		Unlocked=false;
		IsOn=false;
		lever_renderer=GetComponent<SpriteRenderer>();
		ColorOff=lever_renderer.color;
		ToFG();
	}
	
	// Update is called once per frame
	void Update () {
		// If the toucher's hitbox disappears, the timed switch-off is dropped and the lever
		// switches off as soon as time runs, so only one off sequence starts.
		if (IsOn && !MainSetup.FrozenTime){
			if ((brave_lord==null)||(!brave_lord.Hitbox.activeSelf)){
				CancelInvoke("ActionOff");
				ActionOff();
			}
		}
	}
	
	public void Unlock(){
		Unlocked=true;
		CancelInvoke("ActionOff");
		ActionOff();
	}
	
	private void ActionOn(){
		StartCoroutine(CoActionOn());
	}
	private void ActionOff(){
		StartCoroutine(CoActionOff());
	}
	
	private IEnumerator CoActionOn(){
		while(MainSetup.FrozenTime){
			yield return null;
		}
		IsOn=true;
		LevelManager.PlaySoundAt(on_sound,transform.position,1.9f,0.65f);
		lever_renderer.sprite=SpriteOn;
		lever_renderer.color=ColorOn;
		Shake();
		// The vault knob turns only while both levers are on together, so each touch gives at most
		// ten seconds of turning from this lever.
		Invoke("ActionOff",Duration);
	}
	private IEnumerator CoActionOff(){
		// This also waits until the lever is on, so an off request made while it is still turning
		// on takes effect after it.
		while((MainSetup.FrozenTime)||(!IsOn)){
			yield return null;
		}
		brave_lord = null;
		IsOn=false;
		// A pending move to the background is dropped, so an off lever is not drawn behind the hero.
		CancelInvoke("ToBG");
		lever_renderer.sprite=SpriteOff;
		lever_renderer.color=ColorOff;
		if (!Unlocked){
			LevelManager.PlaySoundAt(off_sound,transform.position,1.8f,0.65f);
			ToFG();
		}else{
			ToBG();
		}
		Invoke("Shake",0.08f);
	}
	
	//SHAKER -----------------------------
	private void Shake(){
		float intensity=0.018f;
		float decay=0.00055f;
		if (shake_intensity==0f){
			shake_original_position=transform.localPosition;
			shake_intensity=intensity;
			shake_decay=decay;
			// With intensity 0.018 and decay 0.00055, the shake lasts about 33 ticks, 0.01 s
			// apart.
			InvokeRepeating("DoShaking",0.001f,0.01f);
		}
	}
	private void DoShaking(){
		if ((shake_intensity>0f)&&(!MainSetup.FrozenTime)){
			Vector3 randomPoint = Random.insideUnitSphere;
			Vector3 repos=randomPoint*shake_intensity;
			transform.localPosition=new Vector3(shake_original_position.x+repos.x,shake_original_position.y+repos.y,shake_original_position.z);
			shake_intensity -= shake_decay;
			if (shake_intensity<=0f){
				transform.localPosition=shake_original_position;
				shake_intensity=0f;
				CancelInvoke("DoShaking");
				// Only a shake that ends while the lever is on moves it to the background.
				if (IsOn)
					Invoke("ToBG",0.3f);
			}
		}
	}
	//-----------------------------------
	
	private void ToBG(){
		transform.position=new Vector3(transform.position.x,transform.position.y,0.095f);
		lever_renderer.sortingOrder=0;
	}
	private void ToFG(){
		transform.position=new Vector3(transform.position.x,transform.position.y,0.001f);
		lever_renderer.sortingOrder=2;
	}
	
	private void OnTriggerEnter2D(Collider2D other){
		if ((other.tag=="player_hitbox")){
			if ((!MainSetup.FrozenTime)&&(!IsOn)&&(!Unlocked)){
				// The hitbox is expected to be a child of the hero's object.
				brave_lord=other.transform.parent.gameObject.GetComponent<BraveLordController>();
				Vault.brave_lord = brave_lord;
				Vault.Started=true;
				ActionOn();
			}	
		}
	}
}
