/*
 * Nudges the camera vertically once in Start, only in the Generic_Room scene, by an offset picked
 * from substrings of the level's scene name. The offset is kept in a static field for other code
 * to read.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraAdjustments : MonoBehaviour
{
	public static float Camera_Y_Fix = 0;

	void Start()
	{
		if (SceneManager.GetActiveScene().name == "Generic_Room")
		{
			Camera_Y_Fix = 0;

			// The checks run in order and later matches overwrite earlier ones, so a name
			// containing both Center_5x5 and Archer ends at .07.
			if (LevelManager.SceneNameContains("Mascarone"))
				Camera_Y_Fix = .07f;
			if (LevelManager.SceneNameContains("Center_5x5"))
				Camera_Y_Fix = -.02f;
			if (LevelManager.SceneNameContains("Cellars_Pillars") || LevelManager.SceneNameContains("Castle_Pillars") || LevelManager.SceneNameContains("Castle_T_Shape"))
				Camera_Y_Fix = 0.065f;
			if (LevelManager.SceneNameContains("Castle_Well") || LevelManager.SceneNameContains("Garden_Well"))
				Camera_Y_Fix = .07f;
			if (LevelManager.SceneNameContains("Archer"))
				Camera_Y_Fix = .07f;

			transform.position = transform.position + new Vector3(0, Camera_Y_Fix, 0);
		}
	}
}
