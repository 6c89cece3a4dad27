/*
 * Holds Inspector-assigned references to three rank objects, with no behaviour.
 */
using UnityEngine;

public class RoomRankController : MonoBehaviour {



	public GameObject RankB;
	public GameObject RankS;
	public GameObject RankG;



}
