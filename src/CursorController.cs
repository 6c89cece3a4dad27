using UnityEngine;

public class CursorController : MonoBehaviour
{
	public static bool StartGameClicked;
	
	//Variables on Inspector
	public Texture2D cursorTexture;
	
	private bool CustomCursorStarted;
	
	public static bool CustomCursorEnabled = false;
	
	private Vector2 oldMousePosition = Vector2.zero;
	
	private void Awake()
	{
		StartGameClicked = false;
	}
	
	//Start is called before the first frame update
	private void Start()
	{
		CustomCursorStarted = true;
	}

	//Enable/disable custom cursor
	private void SetCursor(bool enable)
	{
		//Change cursor mode
		if (!Application.isEditor)
		{
			Cursor.SetCursor(enable ? cursorTexture : null, Vector2.zero, CursorMode.ForceSoftware);
			Cursor.visible = enable;
		}
		
		CustomCursorEnabled = enable;
	}
	
	//Special external events
	
	//Cursor if outside the Window
	private bool CursorIsOutsideWindow()
	{
		//Note: mouse position is in pixels, relative to the bottom left corner of the screen.
		const float buffer = 3f; //Cursor is hidden at x pixels away from the screen boundary
		
		// Positions within 3 pixels of any window edge count as outside.
		if (Input.mousePosition.x <= buffer ||
		    Input.mousePosition.x >= Screen.width - buffer ||
		    Input.mousePosition.y <= buffer ||
		    Input.mousePosition.y >= Screen.height - buffer)
		{
			return true;
		}
		
		return false;
	}
	
	private void OnGUI()
	{
		// The first GUI pass records the mouse position and hides the cursor, so the start-up
		// position doesn't count as movement.
		if (CustomCursorStarted)
		{
			CustomCursorStarted = false;
			oldMousePosition = Event.current.mousePosition;
			SetCursor(false);
		}
		
		Event e = Event.current;
		
		//Out cursor
		if (StartGameClicked || e.isKey || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || CursorIsOutsideWindow())
		{
			SetCursor(false);
		}
		else if(DialogueController.Running && !DialogueController.ShopTextRunning && !MainSetup.AnySystemMenuOpened)
		{
			SetCursor(false);
		}
		
		if (!CustomCursorEnabled)
		{
			//Get delta
			Vector2 mousePosition = Event.current.mousePosition;
			float deltaX = Mathf.Abs(oldMousePosition.x - mousePosition.x);
			float deltaY = Mathf.Abs(oldMousePosition.y - mousePosition.y);
			
			oldMousePosition = mousePosition;
			
			// The cursor comes back only on real mouse movement, and only when no plain dialogue
			// is blocking.
			if (deltaX != 0 || deltaY != 0)
			{
				//Wheel, Pause Menu etc.
				if (MainSetup.AnySystemMenuOpened || !DialogueController.Running || DialogueController.ShopTextRunning)
				{
					MainSetup.PauseMenuMouseOver = false;
					SetCursor(true);
				}
			}
		}
	}
}
