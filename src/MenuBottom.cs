/*
 * Places a bottom-corner sprite in Start, using pixel margins of 33 and 23 scaled by
 * CamerasInit.Multiplier. Pixels become world units through the main camera, rounded to two
 * decimals. The left variant mirrors the right one about world x 0. With a multiplier of 2 the
 * margins are 66 and 46 pixels.
 */
using UnityEngine;

public class MenuBottom : MonoBehaviour
{
	public bool isLeft;

	void Start()
	{
		float multiplier = CamerasInit.Multiplier;

		float side_margin = 33 * multiplier;
		float bottom_margin = 23 * multiplier;

		if(!isLeft)
		{
			transform.position = new Vector3(
				(ToWorldPointX(Screen.width - (int)side_margin) - (GetComponent<Renderer>().bounds.size.x / 2)),
				transform.position.y, transform.position.z);
		}
		else
		{
			transform.position = new Vector3(
				((GetComponent<Renderer>().bounds.size.x / 2) - ToWorldPointX(Screen.width - (int)side_margin)),
				transform.position.y, transform.position.z);
		}

		transform.position = new Vector3(transform.position.x, 
			ToWorldPointY((int)bottom_margin) + (GetComponent<Renderer>().bounds.size.y / 2), transform.position.z);
	}

	float ToWorldPointX(int value)
	{
		return TrimFloat(Camera.main.ScreenToWorldPoint(new Vector3(value, 0.0f, 0.0f)).x);
	}

	float ToWorldPointY(int value)
	{
		return TrimFloat(Camera.main.ScreenToWorldPoint(new Vector3(0.0f, value, 0.0f)).y);
	}

	/// <summary>
	/// Rounds to two decimals, for example 1.23456 becomes 1.23.
	/// </summary>
	float TrimFloat(float value)
	{
		return Mathf.Round((value * 100.0f)) / 100.0f;
	}
}
