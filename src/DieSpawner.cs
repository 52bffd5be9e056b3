/*
 * Creates and removes dice. SpawnDie instantiates a die prefab at the cursor's point on the drag
 * plane, gives it an upward launch force and registers it with DieCounter.activeDice and
 * SinMachine, while SpawnPRNGDie makes a bare result for simulated rolls. ClearDice removes dice,
 * honouring pins only when some dice are pinned and others are not.
 */
using UnityEngine;

public class DieSpawner {

    public static DieObject SpawnDie(Die dieSO, bool resetEval = true) {
        if (resetEval) {
            DiceExpression.mainInstance.evaluating = false;
        }

        // When the prefab carries a DieShape, its Awake runs during Instantiate and adds the
        // DieObject that GetComponent finds next.
        GameObject newDieObj = GameObject.Instantiate(dieSO.diePrefab);
        DieObject objScript = newDieObj.GetComponent<DieObject>();

        objScript.dieSO = dieSO;
        objScript.result.dieSO=dieSO;

        // Only the first spawn in a frame raycasts, so dice spawned in the same frame share one
        // position; a missed raycast keeps the last point, which starts at the origin.
        if (lastSpawnFrame != Time.frameCount) {
            lastSpawnFrame = Time.frameCount;
            Ray r = DownResify.MousePosRay();
            RaycastHit hit = new RaycastHit();
            if (DieDragger.instance.dragPlane.Raycast(r, out hit, 999f)) {
                mousePos = hit.point;
            }
        }
        newDieObj.transform.position = mousePos;
        // The spawn push is twice the camera's (DieDragger's) up axis plus its forward axis, normalized and
        // then scaled to a length of 2.
        objScript.spawnForce = (DieDragger.instance.transform.up * 2 + DieDragger.instance.transform.forward).normalized * 2.0f;

        objScript.KeepInBounds();

        DieCounter.activeDice.Add(objScript);

        SinMachine._trackingGroup.Add(newDieObj);

        return objScript;
    }

    public static DieResult SpawnPRNGDie(Die dieSO) {
        return new DieResult() {
            dieSO = dieSO,
            madeWithDieObject = false
        };
    }

    /// <summary>
    /// -99 never equals Time.frameCount, so the first spawn always raycasts.
    /// </summary>
    private static int lastSpawnFrame = -99;
    private static Vector3 mousePos = Vector3.zero;

    public static void SpawnDie(int soIndex) {
        SpawnDie(DieCollection.diceSOs[soIndex]);
    }

    public static void ClearDice() {
        DiceVFX.ClearVFX();
        DieSpeaker.instance.STFU();
        bool allObjectsMustDie = true;
        bool allObjectsMustLive = true;
        for (int i = 0; i < DieCounter.activeDice.Count; i++) {
            if (DieCounter.activeDice[i].result.pinned) {
                allObjectsMustDie = false;
            } else {
                allObjectsMustLive = false;
            }
        }
        // Both flags stay true for an empty list, and one stays true when every die is pinned or
        // none is; then every die goes, so three pinned dice are all destroyed. Mixed lists lose
        // only unpinned dice.
        if (allObjectsMustDie || allObjectsMustLive) {
            while (DieCounter.activeDice.Count > 0) {
                DieCounter.activeDice[0].DestroySelf();
                DieCounter.activeDice.RemoveAt(0);
            }
            // This sweep also reaches DieObjects in the scene that were never in activeDice.
            DieObject[] activeObjects = GameObject.FindObjectsOfType<DieObject>();
            foreach (DieObject die in activeObjects) {
                die.DestroySelf();
            }
        } else {
            for (int i = 0; i < DieCounter.activeDice.Count; i++) {
                if (!DieCounter.activeDice[i].result.pinned) {
                    DieCounter.activeDice[i].DestroySelf();
                    DieCounter.activeDice.RemoveAt(i);
                    i--;
                }
            }
            DieObject[] activeObjects = GameObject.FindObjectsOfType<DieObject>();
            for (int i = 0; i < activeObjects.Length; i++) {
                if (!activeObjects[i].result.pinned) {
                    activeObjects[i].DestroySelf();
                }
            }
        }
        if (DiceExpression.mainInstance.evaluating) {
            DiceExpression.mainInstance.evaluating = false;
        }
    }
}
