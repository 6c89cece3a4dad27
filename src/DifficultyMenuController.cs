/*
 * Holds inspector-assigned references to four scene objects and defines no behaviour.
 */
using UnityEngine;

public class DifficultyMenuController : MonoBehaviour
{
    public GameObject RankB;
    public GameObject RankS;
    public GameObject RankG;
    public GameObject Arrow;
}
