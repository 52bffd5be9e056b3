/*
 * Shows a random loading message and, after a few frames, loads the scene named SampleScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public class LoadSceneScript : MonoBehaviour
{
    string[] loadMsgs = new string[] { "Getting ready to roll...",
    "Prepare to die...","Transforming and rolling out...","Reticulating Splines...","Dice to meet you!","It's getting dicey...","Unpacking all six Platonic Solids...","2019 Dice Skating Gold Medalist","Polyhedra? I hardly know her!","Loading dice... not in a bad way!","Loading dice... (into memory)","Dice Dice Baby...","Loading dice... in a good way!","Loading dice... for fairness!","Advanced civilisations build dice on spheres","Rolling away the bad luck...","Die Fantasy","Acquiring Fortuna's blessing...","Loading dice...","Trying to find that missing d4...","Have a dice day!","Loading dice...","You're about to die <3","Loading...","I die every day","Don't be afraid to die","Loading, but if you need a random number right now: "};

    int framewait = 4;

    public TextMeshProUGUI texty;

    void Awake()
    {
        int messageIndex = Random.Range(0, loadMsgs.Length);
        texty.text = loadMsgs[messageIndex];
        // Only the last message ends with a colon awaiting a number. It gets a value from 1 to 20,
        // since the integer Random.Range excludes 21.
        if (messageIndex == loadMsgs.Length - 1)
        {
            texty.text += Random.Range(1,21).ToString();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down from 4, so the scene loads on the fourth Update. Afterwards the counter goes
        // negative and never equals 0 again, so the load is requested only once.
        framewait -= 1;
        if (framewait == 0)
        {
            SceneManager.LoadScene("SampleScene");
        }
    }
}
