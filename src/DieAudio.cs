/*
 * Holds the dice sound clips and loads extra face sound effects from disk at runtime. LoadFaceSFX
 * starts one GetAudioClip coroutine per path; each loaded clip is named after its file and
 * inserted at the front of faceSFX, its data-relative path at the front of faceSFXPaths, and
 * faceSFXNames is rebuilt. GetSFXByName finds clips by that file name, and SetImpactVolume also
 * mutes impacts at near-zero volume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class DieAudio : MonoBehaviour
{
    private static DieAudio _instance;
    public float impactVolume = 1f;
    public static float faceSoundEffectVolume = 0.8f;

    public AudioClip[] impacts;
    public AudioClip[] tableImpacts;
    public AudioClip[] duckImpacts;

    public List<AudioClip> faceSFX;
    public static string[] allowedFiletypes = new string[] { ".wav", ".ogg", ".mp3", ".aif", ".aiff"};
    /// <summary>
    /// After UpdateSFXNames this begins with an empty entry, so a name's index is one more than its
    /// clip's index in faceSFX.
    /// </summary>
    public static List<string> faceSFXNames = new List<string>();
    public static List<string> faceSFXPaths = new List<string>();

    public bool muteImpacts;

    public static DieAudio instance
    {
        get
        {
            // Found by scene search on first access and cached afterwards.
            if (_instance == null)
                _instance = GameObject.FindObjectOfType<DieAudio>().GetComponent<DieAudio>();
            return _instance;
        }
    }

    public static void SetImpactVolume(float v)
    {
        instance.impactVolume = v;
        // Volumes under 0.01 snap to zero and set muteImpacts; any higher value clears it.
        if(v < 0.01f)
        {
            instance.impactVolume = 0f;
            instance.muteImpacts = true;
            return;
        }
        instance.muteImpacts = false;
    }

    public static AudioClip GetSFXByName(string n)
    {
        // Returns the first exact name match, which is the most recently inserted clip with that
        // name, or null.
        for(int i = 0; i < instance.faceSFX.Count; i++)
        {
            if(instance.faceSFX[i].name == n)
            {
                return instance.faceSFX[i];
            }
        }
        return null;
    }

    public static void LoadFaceSFX(string[] paths)
    {
        for (int i = 0; i < paths.Length; i++)
        {
            instance.StartCoroutine(instance.GetAudioClip(paths[i]));
        }
    }

    IEnumerator GetAudioClip(string path)
    {
        AudioType audType = AudioType.UNKNOWN;
        // The extension is taken from the last dot and lower-cased, so .WAV matches; the path must
        // contain a dot.
        string extension = path.Substring(path.LastIndexOf(".")).ToLower();
        if (extension == ".wav")
            audType = AudioType.WAV;
        if (extension == ".ogg")
            audType = AudioType.OGGVORBIS;
        if (extension == ".mp3")
            audType = AudioType.MPEG;
        if (extension == ".aiff"  || extension == ".aif")
            audType = AudioType.AIFF;

        // Unrecognised extensions end the coroutine without loading or reporting anything.
        if(audType == AudioType.UNKNOWN)
        {
            yield break;
        }

        // On mobile only WAV files are read, through WavUtility; other types end with no clip.
        if (GlobalStuff.IsMobile())
        {
            if(audType == AudioType.WAV)
            {
                AudioClip clip = WavUtility.ToAudioClip(path);
                // The clip name is the text after the last slash or backslash, e.g. sfx/ding.wav
                // gives ding.wav.
                int nameOffset = System.Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/')) + 1;
                clip.name = path.Substring(nameOffset);
                faceSFX.Insert(0, clip);
                // Cutting diceDataPath's length off the front stores a relative path, so the
                // loaded path must start with it.
                faceSFXPaths.Insert(0, path.Substring(DiceIO.diceDataPath.Length) );

                //refresh cached names
                UpdateSFXNames();
            }
        }
        else
        {
            using (var www = UnityWebRequestMultimedia.GetAudioClip(path, audType))
            {
                // Each coroutine waits on its own request, so clips land in faceSFX in completion
                // order rather than path order.
                yield return www.SendWebRequest();
                
                // Any failed request (network, HTTP or decoding) has an error and never reaches
                // GetContent.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log(www.error);
                    ErrorDisplay.ShowError(www.error);
                }
                else
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    int nameOffset = System.Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/')) + 1;
                    clip.name = path.Substring(nameOffset);
                    faceSFX.Insert(0, clip);
                    faceSFXPaths.Insert(0, path.Substring(DiceIO.diceDataPath.Length));

                    //refresh cached names
                    UpdateSFXNames();
                }
            }
        }
    }

    void Awake()
    {
        UpdateSFXNames();
    }

    public void UpdateSFXNames()
    {
        faceSFXNames = new List<string>();
        faceSFXNames.Add("");
        for (int i = 0; i < faceSFX.Count; i++)
        {
            faceSFXNames.Add(faceSFX[i].name);
        }
    }
}
