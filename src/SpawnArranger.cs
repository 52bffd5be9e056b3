/*
 * Hands out spawn points on a growing grid around an origin, 0.3 units apart. ResetSpawnPos
 * restarts the sequence but ignores repeat calls within one rendered frame.
 */
using UnityEngine;

public static class SpawnArranger
{
    private static Vector3 spawnPos = Vector3.zero;
    private static Vector3 spawnPosOrigin = Vector3.zero;
    private static int lastResetFrame = -99;

    public static void ResetSpawnPos() {
        ResetSpawnPos(Vector3.zero);
    }

    public static void ResetSpawnPos(Vector3 spawnOrigin) {
        if(Time.renderedFrameCount == lastResetFrame)
            return;

        lastResetFrame = Time.renderedFrameCount;
        spawnPos = Vector3.zero;
        spawnPosOrigin = spawnOrigin;
    }
    
    /// <summary>
    /// y is the current layer: x steps first, then z, then y. Starting from zero, the calls return
    /// (-0.5,1,-0.5), (0.5,1,-0.5), (-0.5,1,0.5), (0.5,1,0.5) and then (-1,2,-1), each scaled by
    /// 0.3.
    /// </summary>
    public static Vector3 SpawnPos() {
        spawnPos.x++;
        if(spawnPos.x > spawnPos.y) {
            spawnPos.x = -(spawnPos.y*0.5f);
            spawnPos.z++;
            if(spawnPos.z > spawnPos.y) {
                spawnPos.y++;
                spawnPos.x = -(spawnPos.y*0.5f);
                spawnPos.z = -(spawnPos.y*0.5f);
            }
        }
        return spawnPosOrigin + spawnPos*0.3f;
    }
}
