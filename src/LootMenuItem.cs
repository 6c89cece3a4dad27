/*
 * Shows a loot count as three digit sprites, from ones to hundreds, reading the value from
 * PlayerPrefs by name.
 */
using UnityEngine;

public class LootMenuItem : MonoBehaviour
{
    public GameObject Position_00;
    public GameObject Position_01;
    public GameObject Position_02;

    public Sprite[] FontSprites;

    public void Blink()
    {
        GetComponent<Animator>().Play("blink");
    }

    public void Load(string ItemName)
    {
        int Amount = PlayerPrefs.GetInt(ItemName);

        // Digit k is floor(Amount / 10^k) mod 10, so 427 gives 7, 2 and 4.
        Position_00.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((Amount / Mathf.Pow(10, 0)) % 10)];
        Position_01.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((Amount / Mathf.Pow(10, 1)) % 10)];
        Position_02.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor((Amount / Mathf.Pow(10, 2)) % 10)];
    }
}
