/*
 * Shows the main credits text and acts when a held key is released. On the first release it fades
 * the screen to the fade texture and back, revealing the sound credits. On a later release it goes
 * to the title scene. OnGUI drives the fade: reaching full opacity swaps the text and reverses
 * direction, and reaching zero clears the texture so nothing more is drawn. Start picks line
 * spacing from the window-size preference and font size from CamerasInit.GetUPP().
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Credits : MonoBehaviour
{
	public float fadeSpeed = 3;
	public int drawDepth = -1000;
	public Texture2D fadeTexture;
	
	private Texture2D current_fadeTexture = null;
	private float alpha = 0; //0...1
	private float fadeDir = 0; //-1: fade in, 1: fade out
	
	[TextArea(2, 15)]
	public string MainCredits_Text;
	[TextArea(2, 15)]
	public string SoundsCredits_Text;
	private Text CreditsComponent;
	
	private bool holdingDownKey;
	
	private void Awake()
	{
		// Get the text component
		CreditsComponent = GetComponent<Text>();
		
		CreditsComponent.text = MainCredits_Text;
		
		holdingDownKey = false;
	}
	
	private void Start()
	{
		//Change lineSpacing according to resolution_size_option
		if(PlayerPrefs.HasKey("Option_WindowSize"))
		{
			switch (PlayerPrefs.GetInt("Option_WindowSize"))
			{
				//Size 1
				case 1:
					CreditsComponent.lineSpacing = 0.8f;
				break;
				
				//Size 2
				case 2:
					CreditsComponent.lineSpacing = 0.9f;
				break;
			}
		}
		
		//Ultra wide screens
		if (CamerasInit.GetUPP() == 700)
		{
			CreditsComponent.fontSize = 55;
		}
		else if (CamerasInit.GetUPP() == 1000)
		{
			CreditsComponent.fontSize = 75;
		}
		else
		{
			// Scales with units per pixel outside the two fixed cases; for example, 300 gives 12 *
			// (3 - 1) = 24.
			CreditsComponent.fontSize = (int)(12f * (CamerasInit.GetUPP() / 100f - 1f));
		}
	}
	
	private void OnGUI()
	{
		if (current_fadeTexture == null)
			return;
		
		alpha += fadeDir * fadeSpeed * Time.deltaTime;
		
		alpha = Mathf.Clamp01(alpha);
		
		GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
		GUI.depth = drawDepth;
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), current_fadeTexture);
		
		if (fadeDir == -1 && alpha == 0)
			current_fadeTexture = null;
		
		if (fadeDir == 1 && alpha == 1)
		{
			CreditsComponent.text = SoundsCredits_Text;
			endFade();
		}
	}
	
	private void endFade()
	{
		fadeDir = -1;
		current_fadeTexture = fadeTexture;
	}
	
	private void startFade()
	{
		fadeDir = 1;
		current_fadeTexture = fadeTexture;
	}
	
	private void Update()
	{
		if(SceneManager.GetActiveScene().name == "Credits")
		{
			if(Input.anyKey)
			{
				holdingDownKey = true;
			}
			
			// Acts on release rather than press, so one keystroke advances only one step.
			if(!Input.anyKey && holdingDownKey)
			{
				if(CreditsComponent.text == MainCredits_Text)
				{
					startFade();
				}
				else
				{
					EnterPlace.Goto(SceneType.Title);
				}
				holdingDownKey = false;
			}
		}
	}
}
