using UnityEngine;

public class PosFixDecoBG : EditorUpdater {

	public Vector3[] LastChildPosition;

	// Use this for initialization
	public override void Init () {
		// A fresh snapshot is taken when none exists or the number of children changed, so that
		// pass moves nothing.
		if(LastChildPosition.Length != transform.childCount)
			GetStartingChildPositions();
		float new_pos_x = 0;
		float new_pos_y = 0;
		float correct_x = 0.01f;
		float half = 0.005f; //adjust world unit to a pixel rather than center
		int c = 0;
		foreach(Transform child in transform){
			if(child.transform.localPosition != LastChildPosition[c]){
				new_pos_x = child.transform.localPosition.x;
				new_pos_y = child.transform.localPosition.y;
				// Rounds to the nearest 0.01 grid step then adds 0.005 to sit at a pixel centre,
				// e.g. 0.123 becomes 0.125.
				new_pos_x = int.Parse( (new_pos_x / correct_x).ToString("f0") ) * correct_x + half;
				new_pos_y = int.Parse( (new_pos_y / correct_x).ToString("f0") ) * correct_x + half;
				child.transform.localPosition = new Vector3(new_pos_x, new_pos_y, child.transform.localPosition.z);
				// Records the snapped position so a snapped child is not processed again.
				LastChildPosition[c] = child.transform.localPosition;
			}
			c++;
		}
	}

	private void GetStartingChildPositions(){
		LastChildPosition = new Vector3[transform.childCount];
		int c = 0;
		foreach(Transform child in transform ){
			LastChildPosition[c] = child.transform.localPosition;
			c++;
		}
	}
}
