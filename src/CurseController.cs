/*
 * Keeps a curse meter between 0 and MaxAmount, saves it in PlayerPrefs under "Curse" and mirrors
 * it to LevelManager.Curse. Init loads it only when the "TheCurse" key exists; otherwise it hides
 * the meter during play. AddCurse changes the amount, and reaching the maximum plays a sound,
 * advances the saved seed and, outside world scenes and shops, shows the cursed message. Every
 * change ends in Refresh, which clamps, redraws and saves.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class CurseController : EditorUpdater
{
	public static int MaxAmount = 200;
	
	public int Amount;
	public GameObject Fill;
	public GameObject FillStart;
	public GameObject FillEnd;
	public Transform CurseEffect;
	public GameObject CursedMessage;
	public AudioClip curse_sound;
	
	public static bool CursedMessageVisible;
	
	private void Awake()
	{
		if (!Application.isPlaying) return;
		
		CursedMessageVisible = false;
	}
	
	private void Start()
	{
		if (!Application.isPlaying) return;
		
		Init();
	}
	
	public override void Init()
	{
		//Hide message
		CursedMessage.SetActive(false);
		
		if (PlayerPrefs.HasKey("TheCurse") || (Application.isEditor && !Application.isPlaying))
		{
			if (Application.isPlaying)
			{
				//Load current curse
				Amount = PlayerPrefs.GetInt("Curse");
			}
			
			Refresh();
		}
		else
		{
			//Deactivate Gameobject
			if (!Application.isEditor || Application.isPlaying)
			{
				gameObject.SetActive(false);
			}
		}
	}
	
	//Refresh Vials and Texts
	private void Refresh()
	{
		//Alter number
		if (Amount > MaxAmount) Amount = MaxAmount;
		// Clamping here covers AddCurse, which may push Amount past either bound before it calls
		// Refresh.
		if (Amount < 0) Amount = 0;
		
		//Fill
		Fill.transform.localScale = new Vector3((Amount * 27 / MaxAmount) * 0.037037037f, Fill.transform.localScale.y, Fill.transform.localScale.z);
		
		// Given the clamp above, the start cap shows from 4 upward and the end cap only when the
		// meter is full.
		FillStart.SetActive(Amount >= 4);
		FillEnd.SetActive(Amount > MaxAmount - 1);
		
		//--------------------------------------------------------
		
		if (Amount == MaxAmount)
		{
			// At full curse, auras spawn every 0.05 s until the amount drops, when CancelInvoke
			// stops them along with any other pending Invoke on this component.
			InvokeRepeating("CurseAura", 0.01f, 0.05f);
		}
		else
		{
			CancelInvoke();
		}
		
		//--------------------------------------------------------
		
		if (Application.isPlaying)
		{
			PlayerPrefs.SetInt("Curse", Amount);
			LevelManager.Curse = Amount;
		}
	}
	
	//Add bonus (value = positive: add, negative: subtract)
	public void AddCurse(int value)
	{
		//The Curse normally can't be produced in test room
		if (!SceneManager.GetActiveScene().name.Contains("World") && LevelManager.CurrentRoomTestRoomEnabled) return;
		
		/* Do nothing, if:
		 * Amount is already at MaxAmount & you wanna add a curse
		 * Amount is 0 & you wanna remove a curse */
		if ((Amount == MaxAmount && value > 0) || (Amount == 0 && value < 0)) return;
		
		// An add that overshoots, for example 190 + 30 = 220, still runs the maximum branch below
		// once, and Refresh then clamps it to 200.
		Amount += value;
		
		if (Amount >= MaxAmount)
		{
			//Curse from Beginning
			LevelManager.PlaySoundAt(curse_sound, transform.position);
			
			//Set Up Curse Seed whenever you finish the Curse
			if (!PlayerPrefs.HasKey("CurseSeed"))
			{
				PlayerPrefs.SetInt("CurseSeed", 1);
			}
			else
			{
				int seed_value = PlayerPrefs.GetInt("CurseSeed");
				// The seed cycles from 1 to 6, wrapping 6 back to 1.
				PlayerPrefs.SetInt("CurseSeed", seed_value < 6 ? seed_value + 1 : 1);
			}
			
			//End
			if (!SceneManager.GetActiveScene().name.Contains("World") && LevelManager.CurrentRoomType != RoomTypes.Shop)
			{
				MainSetup.ForceCloseSystemMenus();
				CursedMessage.SetActive(true);
				CursedMessageVisible = true;
				
				//Cursed Ending in Dungeon
				if (!GUISetup.run_editor && LevelManager.CurrentRoomType != RoomTypes.Intro)
				{
					//Wait to exit room
					MainSetup.CameraShake(0.05f, 0.0009f, true);
					// The exit comes 1.8 s later in CoTimedExitRoom, which closes any system menus
					// again before flagging the exit.
					TimedExitRoom();
				}
			}
		}
		
		CurseAuraBurst();
		
		Refresh();
	}
	
	private void TimedExitRoom()
	{
		StartCoroutine(CoTimedExitRoom());
	}
	
	private IEnumerator CoTimedExitRoom()
	{
		yield return new WaitForSeconds(1.8f);
		MainSetup.ForceCloseSystemMenus();
		MainSetup.DoExitRoom = true;
	}
	
	public void RemoveCurse()
	{
		Amount = 0;
		Refresh();
	}
	
	private void CurseAuraBurst()
	{
		StartCoroutine(CoCurseAuraBurst());
	}
	
	private IEnumerator CoCurseAuraBurst()
	{
		// Burst size grows with the amount: 100 gives 100 * 5 / 200 + 5 = 7, so eight auras, and a
		// full meter gives eleven.
		for (var i = 0; i <= (Amount * 5 / MaxAmount) + 5; i++)
		{
			CurseAura();
			yield return new WaitForSeconds(0.05f);
		}
	}
	
	private void CurseAura()
	{
		Transform effect = Instantiate(CurseEffect, Vector3.zero, Quaternion.identity) as Transform;
		effect.transform.parent = transform;
		// X spans from the bar's left edge to the end of the filled part, for example from -0.135
		// to 0.135 when full.
		effect.transform.localPosition = new Vector3(Random.Range(-0.135f, (Amount * 0.27f / MaxAmount) - 0.135f), Random.Range(-0.048f, 0.045f), -0.04f);
	}
	
	//Special Start
	public void CurseStartAuraBurst()
	{
		StartCoroutine(CoCurseStartAuraBurst());
	}
	
	public IEnumerator CoCurseStartAuraBurst()
	{
		Init();
		yield return new WaitForSeconds(0.1f);
		LevelManager.PlaySoundAt(curse_sound, transform.position);
		// The bound always works out to 30, so 31 auras appear 0.02 s apart.
		for (var i = 0; i <= (MaxAmount * 15 / MaxAmount) + 15; i++)
		{
			CurseStartAura();
			yield return new WaitForSeconds(0.02f);
		}
	}
	
	private void CurseStartAura()
	{
		Transform effect = Instantiate(CurseEffect, Vector3.zero, Quaternion.identity) as Transform;
		effect.transform.parent = transform;
		effect.transform.localPosition = new Vector3(Random.Range(-0.145f, (MaxAmount * 0.27f / MaxAmount) - 0.145f), Random.Range(-0.065f, 0.065f), -0.04f);
	}
}
