/*
 * Fires a straight ray in one of four directions. It scans ahead in fixed steps until it meets a
 * tagged obstacle, spawns a part on each free step, sprays sparks at the hit point, and winds down
 * after a short delay. Start runs the sequence: GetValidPositions fills ValidPositions for
 * CoExtendRay, and CoEnd animates the ray and its parts out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeathRayController : MonoBehaviour {

	public Vector2 RayDirection = Vector2.right;
	public GameObject DeathRayPartPrefab;
	private List<Vector3> ValidPositions = new List<Vector3>();
	private List<GameObject> RayParts = new List<GameObject>();
	private Vector3 TargetPosition;
	private Vector3 HitPosition;
	public AudioClip shot_sound;
	private bool Ending;

	IEnumerator Start () {
		Ending = false;

		TargetPosition = transform.position;
		SetHitPosition();
		// The sprite faces right by default, so the other directions rotate it about z.
		if(RayDirection == Vector2.left){
			transform.localEulerAngles += new Vector3(0, 0, 180);
		}else if(RayDirection == Vector2.up){
			transform.localEulerAngles += new Vector3(0, 0, 90);
		}else if(RayDirection == Vector2.down){
			transform.localEulerAngles += new Vector3(0, 0, 270);
		}

		// Scanning must finish before ExtendRay reads ValidPositions. For example, going right
		// from x=0 with free steps at 0.14 and 0.28 and a block at 0.42 gives two parts and a hit
		// point at x=0.36.
		GetValidPositions();
		ExtendRay();

		// HitPosition stays at the ray's own end if the very first step is blocked.
		Particles2D spark_particles = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Death Ray Hit Sparks",typeof(GameObject)),HitPosition,Quaternion.identity)).GetComponent<Particles2D>();
		// The spark ellipse is stretched across the ray, along the face it struck. It is 0.1 wide
		// by 0.04 tall for a vertical ray and the reverse for a horizontal one.
		spark_particles.radius = RayDirection == Vector2.up || RayDirection == Vector2.down ? 0.1f : 0.04f;
		spark_particles.radius_y = RayDirection == Vector2.up || RayDirection == Vector2.down ? 0.04f : 0.1f;
		spark_particles.Begin();

		yield return new WaitForSeconds(0.15f);
		End();
	}

	/// <summary>
	/// Recursive: each free step is recorded and moves HitPosition 0.08 past it, and the first
	/// blocked step ends the recursion without being recorded.
	/// </summary>
	void GetValidPositions(){
		SetNextTargetPosition();
		if(!IsBlocked(TargetPosition)){
			ValidPositions.Add(TargetPosition);
			SetHitPosition();
			GetValidPositions();
		}
	}

	void ExtendRay(){
		StartCoroutine(CoExtendRay());
	}
	IEnumerator CoExtendRay(){
		foreach(Vector3 pos in ValidPositions){
			// Only while time is frozen are parts spawned one per 0.01 s wait; otherwise all of
			// them appear in the same frame.
			if(MainSetup.FrozenTime){
				yield return new WaitForSeconds(0.01f);
			}

			GameObject ray_part = Instantiate(DeathRayPartPrefab,pos,Quaternion.identity);
			ray_part.transform.localEulerAngles = this.transform.localEulerAngles;
			ray_part.GetComponent<DeathRayPartController>().ParentDeathRay = this;
			RayParts.Add(ray_part);
		}
	}

	void SetNextTargetPosition(){
		if(RayDirection == Vector2.right){
			TargetPosition += new Vector3(0.14f,0,0);
		}else if(RayDirection == Vector2.left){
			TargetPosition += new Vector3(-0.14f,0,0);
		}else if(RayDirection == Vector2.up){
			TargetPosition += new Vector3(0,0.14f,0);
		}else if(RayDirection == Vector2.down){
			TargetPosition += new Vector3(0,-0.14f,0);
		}
	}

	void SetHitPosition(){
		float hit_offset = 0.08f;
		HitPosition = TargetPosition;
		if(RayDirection == Vector2.right){
			HitPosition += new Vector3(hit_offset,0,0);
		}else if(RayDirection == Vector2.left){
			HitPosition += new Vector3(-hit_offset,0,0);
		}else if(RayDirection == Vector2.up){
			HitPosition += new Vector3(0,hit_offset,0);
		}else if(RayDirection == Vector2.down){
			HitPosition += new Vector3(0,-hit_offset,0);
		}
	}

	bool IsBlocked(Vector3 target_pos){
		// A point is blocked when any collider within 0.02 units carries one of the four tags
		// below; other colliders are ignored.
		Collider2D[] obstructions = Physics2D.OverlapCircleAll(target_pos,0.02f);
		foreach(Collider2D obs in obstructions){
			if(obs.gameObject.tag == "block" || obs.gameObject.tag == "helper" || obs.gameObject.tag == "lava" || obs.gameObject.tag == "platform"){
				return true;
			}
		}
		return false;
	}

	void OnEnded(){
		foreach(GameObject ray_part in RayParts){
			Destroy(ray_part);
		}
		Destroy(this.gameObject);
	}

	public void End(){
		// CoEnd sets Ending before its first yield, so a second End in the same frame already sees
		// it set.
		if(!Ending){
			StartCoroutine(CoEnd());
		}
	}
	private IEnumerator CoEnd(){
		Ending = true;

		if(MainSetup.FrozenTime){
			yield return new WaitForSeconds(0.01f);
		}

		GetComponent<Animator>().Play("end");
		EndingSparks(transform.position);
		foreach(GameObject ray_part in RayParts){
			ray_part.GetComponent<Animator>().Play("end");
			EndingSparks(ray_part.transform.position);
		}
	}
	/// <summary>
	/// Leftover sparks at the ray origin and at each part are stretched along the ray, 0.07 by
	/// 0.01, unlike the hit sparks.
	/// </summary>
	void EndingSparks(Vector3 effect_pos){
		Particles2D spark_particles = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Death Ray Leftovers",typeof(GameObject)),effect_pos,Quaternion.identity)).GetComponent<Particles2D>();
		spark_particles.radius = RayDirection == Vector2.up || RayDirection == Vector2.down ? 0.01f : 0.07f;
		spark_particles.radius_y = RayDirection == Vector2.up || RayDirection == Vector2.down ? 0.07f : 0.01f;
		spark_particles.Begin();
	}

	void DeathRayShotSound(){
		LevelManager.PlaySoundAt(shot_sound,transform.position);
	}
}
