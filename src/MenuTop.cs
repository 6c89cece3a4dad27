/*
 * Places a top-corner menu in Start. Half the screen plus a 3-pixel margin is converted with
 * CamerasInit.UnitsPerPixel and offset by the container's renderer size. The menu is then shown or
 * hidden by scene name and HideUI. Hiding sets its scale to zero. The container animation plays
 * "hold" at once when a destination room is set, otherwise "start" after 0.3 s.
 */
using UnityEngine;
using System.Collections;

public class MenuTop : MonoBehaviour
{
	public bool isLeft;

	IEnumerator Start()
	{
		var MenuContainer = transform.Find("Container").gameObject;

		var margin_x = 3;
		var margin_y = 3;

		if(!isLeft)
		{
			transform.position = new Vector3(
				(Screen.width / 2f + margin_x) * CamerasInit.UnitsPerPixel 
				- MenuContainer.GetComponent<Renderer>().bounds.size.x / 2.05f,
				transform.position.y, transform.position.z);
		}
		else
		{
			transform.position = new Vector3(
				MenuContainer.GetComponent<Renderer>().bounds.size.x / 2.02f 
				- (Screen.width / 2f + margin_x) * CamerasInit.UnitsPerPixel,
				transform.position.y, transform.position.z);
		}

		transform.position = new Vector3(transform.position.x, 
			(Screen.height / 2f + margin_y) * CamerasInit.UnitsPerPixel - MenuContainer.GetComponent<Renderer>().bounds.size.y * 0.587f,
			transform.position.z);

		if(CamerasInit.HideUI)
		{
			Hide();
		}
		else
		{
			// The menu shows in any scene named with "World", or in any scene whose name contains
			// neither "Palace_Lab" nor "Intro".
			if(LevelManager.SceneNameContains("World") ||
				(!LevelManager.SceneNameContains("Palace_Lab") && !LevelManager.SceneNameContains("Intro")))
			{
				UnHide();
			}
			else
			{
				Hide();
			}
		}

		if(LevelManager.DestinationRoomNumber > 0)
		{
			MenuContainer.GetComponent<Animator>().Play("hold");
		}
		else
		{
			yield return new WaitForSeconds(0.3f);
			MenuContainer.GetComponent<Animator>().Play("start");
		}
	}

	/// <summary>
	/// Hiding sets the scale to zero, so the object stays active while hidden.
	/// </summary>
	public void Hide()
	{
		transform.localScale = new Vector3(0, 0, 0);
	}

	public void UnHide()
	{
		transform.localScale = new Vector3(1, 1, 1);
	}
}
