/*
 * While both static flags are on, this builds one skull die the first time it is needed. On a
 * random 3 to 15 second timer it then spawns that die with an ominous sound, unless a skull-shaped
 * die is already on the table. Each check reschedules the timer, whether or not a skull was
 * spawned.
 */
using UnityEngine;
using UnityEngine.UI;

public class HalloweenMode : MonoBehaviour
{
    public static bool isSpoopday = false;
    public static bool enableSpoops = true;

    private Die skullSO;
    private float timeToSkull;

    private const float minSkullTime = 3f;
    private const float maxSkullTime = 15f;

    private bool initialised = false;

    /// <summary>
    /// Runs only once, so the skull template and the first countdown are set up the first time
    /// Update gets past the flag check.
    /// </summary>
    private void Init()
    {
        if (initialised)
            return;

        initialised = true;

        timeToSkull = Random.Range(minSkullTime, maxSkullTime);

        skullSO = ScriptableObject.CreateInstance<Die>();
        skullSO.Init(ShapeList.GetPrefab("Skull"), 1, true);
        skullSO.RandomAppearance();

        skullSO.label = "Skull";
        skullSO.dieScale = 1.3f;
        skullSO.useSharpEdgeModel = false;
        skullSO.surface_shader = DieShaderType.Standard;
        skullSO.dieColor = Color.black;
        skullSO.dieColorB = new Color(0.5f, 0, 0);
        skullSO.marbleContrastValue = 3;
        skullSO.marblePattern = 2;
        skullSO.surface_normalTexture = 5;
        skullSO.surface_metallic = false;
        skullSO.surface_smoothness = 0.6473172f;

        skullSO.faces[0].valueType = FaceValueType.String;
        skullSO.faces[0].stringValue = "Death";
        skullSO.faces[0].displayType = FaceDisplayType.String;
        skullSO.faces[0].stringDisplay = "";
    }

    void Update()
    {
        if (enableSpoops == false || !isSpoopday)
            return;

        Init();

        timeToSkull -= Time.deltaTime;
        if (timeToSkull < 0)
        {
            bool skullAlreadyActive = false;
            for (int i = 0; i < DieCounter.activeDice.Count; i++)
            {
                if (DieCounter.activeDice[i].dieShape.shape == "Skull")
                {
                    skullAlreadyActive = true;
                }
            }

            // Adding rather than assigning carries any time spent below zero into the next
            // interval.
            timeToSkull += Random.Range(minSkullTime, maxSkullTime);


            if (skullAlreadyActive == false)
            {
                DieSpawner.SpawnDie(skullSO, true);
                AudioClip spoopsy = DieAudio.GetSFXByName("spell_ominous");
                // Needs an AudioSource on this same GameObject.
                GetComponent<AudioSource>().PlayOneShot(spoopsy);
            }
        }
    }
}
