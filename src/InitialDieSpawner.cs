/*
 * At startup, unless spawnDiceOnStartup is off, spawns one die per marker transform. Each die's
 * shape is chosen by the marker GameObject's name, and the die is placed at the marker's position
 * and rotation.
 */
using UnityEngine;

public class InitialDieSpawner : MonoBehaviour
{
    public static bool spawnDiceOnStartup = true;
    public Transform[] initialSpawnPositions;

    void Start()
    {
        if (spawnDiceOnStartup == false)
            return;

        for (int i = 0; i < initialSpawnPositions.Length; i++)
        {
            Die die = ScriptableObject.CreateInstance<Die>();
            var initialDieShape = ShapeList.GetShape(initialSpawnPositions[i].gameObject.name);
            die.Init(initialDieShape.gameObject, initialDieShape.modelFaceCount, true);
            die.useSharpEdgeModel = false;
            // Integer Random.Range excludes the upper bound, so this picks 0, 1 or 2.
            die.surface_normalTexture = Random.Range(0, 3);

            DieObject dieObj = DieSpawner.SpawnDie(die, true);

            dieObj.spawnForce = Vector3.zero;

            dieObj.transform.position = initialSpawnPositions[i].position;
            dieObj.transform.rotation = initialSpawnPositions[i].rotation;
        }
    }
}
