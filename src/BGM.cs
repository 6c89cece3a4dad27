/*
 * Plays background music from one persistent object: the first instance survives scene loads and
 * later ones destroy themselves. Start loads the clips once from StreamingAssets into static
 * fields and picks a song by scene name. SetSong chooses a clip and its per-song factor, and the
 * effective level is the master Volume times that factor. FadeToStop and SwitchToSong run
 * coroutines that use Fading as a lock, so their fades run one at a time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.IO;
using System;

public class BGM : MonoBehaviour {

	public static bool Initialized = false;

	public float Volume;
    [HideInInspector]
    public bool Fading = false;

    public static bool StreamingAssetsLoaded = false;

    // All songs in game

    static AudioClip Title_BGM, Overworld_BGM, Boss_BGM;
    static AudioClip Intro_BGM, Cellars_BGM, Castle_BGM, Garden_BGM;
	static AudioClip Forge_BGM, Forge_Lava_BGM, Palace_BGM, Curse_BGM;

	// Volumes

	[Range(0,1)]
	public float Title_Volume, Overworld_Volume, Boss_Volume;
	[Range(0,1)]
	public float Intro_Volume, Cellars_Volume, Castle_Volume, Garden_Volume;
	[Range(0,1)]
	public float Forge_Volume, Forge_Lava_Volume, Palace_Volume, Curse_Volume;
    
	// Private variables

	float CustomVolume;

	AudioSource audio_source;

	void Awake ()
	{
		if( !Initialized )
		{
			DontDestroyOnLoad(gameObject);
			Initialized = true;
		}
		
		else
		{
			// Destroy takes effect at the end of the frame, so the rest of Awake still runs on
			// this duplicate.
			Destroy(gameObject);
		}
        
		// Set to default volume

		CustomVolume = 1;

        // Set fading to false

        Fading = false;

		// Load componenets

		audio_source = GetComponent<AudioSource>();
		audio_source.ignoreListenerVolume = true; // Don't mute audio if AudioListener volume is set to 0 via Time.timeScale
	}

    public IEnumerator Start ()
    {
        // Load BGM

        if( !StreamingAssetsLoaded )
        {
            // The clips are static, so only the first Start in a run loads them and later ones
            // reuse them.
            yield return LoadAudioStreamingAssets();
        }

        // Set overworld song

        if( SceneManager.GetActiveScene().name.Contains("World") )
        {
            SetSong(Songs.Overworld);
        }
        else if( SceneManager.GetActiveScene().name.Contains("Title") )
        {
            SetSong(Songs.Title);
        }
        // Play song

        if( audio_source.clip != null )
        {
            audio_source.Play();
        }
    }

	float CustomVolumeValue ()
	{
		// Worked example: Volume 0.8 and Title_Volume 0.5 give 0.4; the division by 1 changes
		// nothing.
		return Volume * CustomVolume/1;
	}

	public void SetVolume (float new_value)
	{
		Volume = new_value;
		audio_source.volume = new_value * CustomVolume/1;
	}

	public void Mute (bool is_muted)
	{
		audio_source.mute = is_muted;
	}

	public void FadeToStop ()
	{
		StartCoroutine(CoFadeToStop());
	}

	IEnumerator CoFadeToStop ()
	{
        // Wait until song stops fading

        while( Fading )
        {
            yield return new WaitForSeconds(.25f);
        }

        Fading = true;

        // Lower volume

        while( audio_source.volume > 0 )
        {
            audio_source.volume -= .25f;

            yield return new WaitForSeconds(.1f);
        }

        audio_source.Stop ();
        audio_source.volume = 0;

        yield return new WaitForSeconds(.25f);

        Fading = false;
    }

	public void SwitchToSong (Songs song)
	{
		StartCoroutine(CoSwitchToSong(song));
	}

	IEnumerator CoSwitchToSong (Songs song)
	{
		// Wait until song stops fading

        while( Fading )
        {
            yield return new WaitForSeconds(.25f);
        }

        Fading = true;

        // Lower volume

        while( audio_source.volume > 0 )
        {
            audio_source.volume -= .25f;

            yield return new WaitForSeconds(.1f);
        }

        audio_source.Stop ();
        audio_source.volume = 0;

        yield return new WaitForSeconds(.25f);

        // SetSong swaps the clip and CustomVolume, which also sets the target of the fade-in
        // below.
        SetSong(song);

        audio_source.Play ();

        // Title fades in by 0.02 with 0.008 s waits, other songs by 0.1 every 0.05 s; a wait ends
        // no sooner than the next frame, so the title moves at most one step per frame. A target
        // of 0 skips the loop.
        while( audio_source.volume < CustomVolumeValue() )
        {
			if( song == Songs.Title )
			{
				audio_source.volume += .02f;

				yield return new WaitForSeconds(.008f);
			}

			else
			{
				audio_source.volume += .1f;

				yield return new WaitForSeconds(.05f);
			}
        }

        // Removes overshoot: a target of 0.45 climbs through 0.1 up to 0.5 and is set back to
        // 0.45.
        audio_source.volume = CustomVolumeValue();

        Fading = false;
    }

	public void SetSong (Songs song)
	{
		// Only the clip and factor change here; the new level reaches audio_source.volume through
		// the CoSwitchToSong fade-in or the next SetVolume call.
		switch( song )
		{
			case Songs.Title:
				audio_source.clip = Title_BGM;
				CustomVolume = Title_Volume;
			break;

			case Songs.Overworld:
				audio_source.clip = Overworld_BGM;
				CustomVolume = Overworld_Volume;
                break;

            case Songs.Boss:
                audio_source.clip = Boss_BGM;
                CustomVolume = Boss_Volume;
            break;

            case Songs.Intro:
                audio_source.clip = Intro_BGM;
                CustomVolume = Intro_Volume;
            break;

            case Songs.Cellars:
                audio_source.clip = Cellars_BGM;
                CustomVolume = Cellars_Volume;
            break;

            case Songs.Castle:
                audio_source.clip = Castle_BGM;
                CustomVolume = Castle_Volume;
            break;

            case Songs.Garden:
                audio_source.clip = Garden_BGM;
                CustomVolume = Garden_Volume;
            break;

            case Songs.Forge:
                audio_source.clip = Forge_BGM;
                CustomVolume = Forge_Volume;
            break;

            case Songs.Forge_Lava:
                audio_source.clip = Forge_Lava_BGM;
                CustomVolume = Forge_Lava_Volume;
            break;

            case Songs.Palace:
                audio_source.clip = Palace_BGM;
                CustomVolume = Palace_Volume;
            break;

            case Songs.Curse:
                audio_source.clip = Curse_BGM;
                CustomVolume = Curse_Volume;
            break;
        }
	}


    


    public static IEnumerator LoadAudioStreamingAssets()
    {
        // Every file in both folders is loaded in turn; a missing folder makes GetFiles throw, and
        // StreamingAssetsLoaded then stays false.
        string[] paths = { Application.streamingAssetsPath + "/OST", Application.streamingAssetsPath + "/Ambient" };

        foreach (var path in paths)
        {
            var directoryInfo = new DirectoryInfo(path);
            var allFiles = directoryInfo.GetFiles("*.*");
            foreach (var file in allFiles)
            {
                // Any name containing "meta" is skipped, which covers Unity's .meta files.
                if (!file.Name.Contains("meta"))
                {
                    // Each file finishes loading before the next starts; this method is static, so
                    // it runs the nested load through StaticCoroutine.
                    yield return StaticCoroutine.YieldDoCoroutine(LoadOST(file));
                }
            }
        }

        StreamingAssetsLoaded = true;
    }

    private static IEnumerator LoadOST(FileInfo ost_file)
    {
        if (ost_file.Name.Contains("meta"))
        {
            yield break;
        }

        else
        {
            string ost_filepath = ost_file.FullName;
            WWW www = new WWW(string.Format("file://{0}", ost_filepath));
            yield return www;

            // Load songs

            if (ost_file.Name.Contains("Title"))
            {
                Title_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("Overworld") )
            {
                Overworld_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("Boss") )
            {
                Boss_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("00.Intro") )
            {
                Intro_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("01.Cellars") )
            {
                Cellars_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("02.Castle") )
            {
                Castle_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("03.Garden") )
            {
                Garden_BGM = www.GetAudioClip(false, false);
            }
            // A Forge_Lava file also contains "04.Forge"; it is left to the check below.
            if( ost_file.Name.Contains("04.Forge") && !ost_file.Name.Contains("04.Forge_Lava") )
            {
                Forge_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("04.Forge_Lava") )
            {
                Forge_Lava_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("05.Palace") )
            {
                Palace_BGM = www.GetAudioClip(false, false);
            }
            if( ost_file.Name.Contains("06.Curse") )
            {
                Curse_BGM = www.GetAudioClip(false, false);
            }
            // The clips are loaded whole (not streamed), so the download can go now.
            www.Dispose();
        }
    }
}
