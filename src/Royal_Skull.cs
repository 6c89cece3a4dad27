/*
 * Drives a skull that shakes, opens and then falls under physics, while holding a static flag that
 * keeps traps paused until it has popped out. PopOut starts a timed sequence of sounds, shakes and
 * a sprite change. Its waits and the shake stop advancing while MainSetup.FrozenTime is set. At
 * the end the body turns dynamic, spins and gradually brightens.
 */
using UnityEngine;
using System.Collections;

public class Royal_Skull : MonoBehaviour {
	
	Rigidbody2D Current_Rigidbody;
	SpriteRenderer Current_Renderer;
	
	float shake_decay;
	float shake_intensity;
	
	Vector3 shake_original_position ;
	
	public Sprite SkullOpen ;
	
	public AudioClip rattle_01_sound;
	public AudioClip rattle_02_sound;
	public AudioClip break_sound;
	
	/// <summary>
	/// Set true in Start, set false in Start when LevelManager is not initialized, and set false
	/// again at the end of the pop-out.
	/// </summary>
	public static bool PauseTraps;
	
	void Start () 
	{
		PauseTraps = true;

		Current_Rigidbody = GetComponent<Rigidbody2D>();
		Current_Renderer = GetComponent<SpriteRenderer>();
		
		if (!LevelManager.Initialized) PauseTraps = false;
	}

	public void PopOut(bool delayed)
	{
		StartCoroutine(CoPopOut(delayed));
	}
	
	IEnumerator CoPopOut(bool delayed)
	{
		if (delayed)
		{
			yield return InterruptibleWaitForSeconds(1.86f);
		}
		
		LevelManager.PlaySoundAt(rattle_01_sound,transform.position,1.2f);
		Shake(0.013f,0.00035f);
		LevelManager.PlaySoundAt(rattle_02_sound,transform.position,0.8f);
		LevelManager.PlaySoundAt(break_sound,transform.position,1.5f);

		Current_Renderer.sprite = SkullOpen ;
		
		yield return InterruptibleWaitForSeconds(1f);
		
		Shake(0.011f,0.0004f);
		
		LevelManager.PlaySoundAt(break_sound,transform.position,0.6f);
		
		yield return InterruptibleWaitForSeconds(0.75f);
		Current_Rigidbody.isKinematic = false ;
		
		Current_Rigidbody.angularVelocity = 130 ;
		
		Lighten();
		
		PauseTraps = false;
		}
	
	void Lighten()
	{
		StartCoroutine(CoLighten());
	}
	
	IEnumerator CoLighten()
	{
		float color_increment = 0.05f;
		
		int max_color = 185;
		

		// Brightens only while the skull is at or below y -0.3, adding 0.05 per channel every 0.03
		// s. Once red exceeds 185 of 255, the colour is clamped to a 185 grey and alpha is kept.
		while (((Color32)Current_Renderer.color).r <= max_color)
		{
			if (transform.position.y <= -0.3f) Current_Renderer.color += new Color(color_increment,color_increment,color_increment,0);

			yield return new WaitForSeconds(0.03f);
		}
		Current_Renderer.color = new Color32((byte)max_color,(byte)max_color,(byte)max_color,((Color32)Current_Renderer.color).a);
		
		
		
	}
	
	
	
	public void Shake(float intensity = .015f, float decay = .00045f) 
	{
		
		// Ignored while a shake is running. With the defaults it lasts about 34 ticks of 0.01 s,
		// since 0.015 / 0.00045 ≈ 33.3.
		if(shake_intensity == 0)
		{
			shake_original_position = transform.localPosition;
			shake_intensity = intensity;
			shake_decay = decay;

			InvokeRepeating("DoShaking", 0.001f, 0.01f);
		}
		
	}
	
	
	private void DoShaking() 
	{
		
		
		if(shake_intensity > 0 && !MainSetup.FrozenTime)
		{
			
			Vector3 rand = Random.insideUnitSphere;
			
			
			Vector3 tempOffset = (rand) * shake_intensity;
			
			transform.localPosition = new Vector3(shake_original_position.x + tempOffset.x, shake_original_position.y + tempOffset.y, shake_original_position.z);
			
			shake_intensity -= shake_decay;
			
			
			
			
			if(shake_intensity <= 0) 
			{
				transform.localPosition = shake_original_position;
				shake_intensity = 0;
				
				CancelInvoke("DoShaking");
			}
			
		} 
		
		
		
		
	}
	
	
	Coroutine InterruptibleWaitForSeconds(float delay)
	{
		return StartCoroutine(CoInterruptibleWaitForSeconds(delay));
	}
	
	/// <summary>
	/// Frozen frames add no time, so the wait counts only unfrozen seconds.
	/// </summary>
	IEnumerator CoInterruptibleWaitForSeconds(float delay)
	{
		float t = 0;
		
		while(t <= delay)
		{
			t+= Time.deltaTime;
			
			while (MainSetup.FrozenTime)
			{
				yield return null;
			}
			
			yield return null;
		}
	}


	
}
