/*
 * Shows a version label built from Major, Minor and Archive plus a four-digit build code, followed
 * by the Steam persona name when Steam is initialised. The label is resized for two
 * units-per-pixel settings.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Security.Cryptography;
using Steamworks;

public class Version : MonoBehaviour
{
	private void Start()
	{
		string steamUser = string.Empty;
        if (SteamManager.Initialized)
        {
            steamUser = "\nSteam User: " + SteamFriends.GetPersonaName();
        }
        // The first four bytes of the MD5 hash of the build GUID seed Unity's global random state.
        // The same build therefore always shows the same code, from 0000 to 9999; "D4" pads, so 42
        // shows as "0042".
        MD5 md5 = MD5.Create();
        byte[] bytes = Encoding.UTF8.GetBytes(Application.buildGUID);
		byte[] hash = md5.ComputeHash(bytes);
		int seed = BitConverter.ToInt32(hash, 0);
		UnityEngine.Random.InitState(seed);
		string buildCode = UnityEngine.Random.Range(0, 10000).ToString("D4");
		base.GetComponent<GUIText>().text = Major + "." + Minor + "." + Archive + "." + buildCode + steamUser;
		// Other settings keep the inspector's offset and font size.
		if (CamerasInit.GetUPP() == 700)
		{
			base.GetComponent<GUIText>().pixelOffset = new Vector2(-15f, 15f);
			base.GetComponent<GUIText>().fontSize = 16;
		}
		else if (CamerasInit.GetUPP() == 1000)
		{
			base.GetComponent<GUIText>().pixelOffset = new Vector2(-20f, 20f);
			base.GetComponent<GUIText>().fontSize = 24;
		}
	}

	public int Major;

	public int Minor;

	public int Archive;
}
