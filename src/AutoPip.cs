using System.Collections.Generic;
using UnityEngine;

public static class AutoPip
{
    // Pip centres for 1 to 6, in steps of pipSpacing from the face centre.
    static readonly Vector2[][] pipPatterns = new Vector2[][]
    {
        new Vector2[] { new Vector2(0, 0) },
        new Vector2[] { new Vector2(-1, 1), new Vector2(1, -1) },
        new Vector2[] { new Vector2(-1, 1), new Vector2(0, 0), new Vector2(1, -1) },
        new Vector2[] { new Vector2(-1, 1), new Vector2(1, 1), new Vector2(-1, -1), new Vector2(1, -1) },
        new Vector2[] { new Vector2(-1, 1), new Vector2(1, 1), new Vector2(0, 0), new Vector2(-1, -1), new Vector2(1, -1) },
        new Vector2[] { new Vector2(-1, 1), new Vector2(-1, 0), new Vector2(-1, -1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(1, -1) },
    };

    const float pipSpacing = 0.3f;
    const float pipSize = 0.22f;

    /// <summary>
    /// Lays out pipCount pips within the unit square of the face image prefab, as children of
    /// parent: the standard patterns for 1 to 6, rows of a square grid for more. Each pip has its own
    /// material, coloured colour. Returns their renderers (none for a count of 0 or less).
    /// </summary>
    public static List<MeshRenderer> PipTransform(int pipCount, Transform parent, float pipScale, Color colour, string textureName)
    {
        List<MeshRenderer> pips = new List<MeshRenderer>();
        if (pipCount <= 0)
            return pips;

        List<Vector2> positions = new List<Vector2>();
        float size = pipSize;
        if (pipCount <= 6)
        {
            for (int i = 0; i < pipCount; i++)
                positions.Add(pipPatterns[pipCount - 1][i] * pipSpacing);
        }
        else
        {
            int columns = Mathf.CeilToInt(Mathf.Sqrt(pipCount));
            int rows = Mathf.CeilToInt((float)pipCount / columns);
            float cell = 0.9f / Mathf.Max(columns, rows);
            size = cell * 0.75f;
            for (int i = 0; i < pipCount; i++)
            {
                int row = i / columns;
                // The last row may be short; it is centred.
                int inRow = Mathf.Min(columns, pipCount - row * columns);
                positions.Add(new Vector2((i % columns - (inRow - 1) * 0.5f) * cell, ((rows - 1) * 0.5f - row) * cell));
            }
        }

        Material source = DieImages.GetMatByName(textureName);
        for (int i = 0; i < positions.Count; i++)
        {
            GameObject pip = GameObject.Instantiate(DieImages.instance.dieFaceImagePrefab);
            pip.transform.SetParent(parent, false);
            pip.transform.localPosition = positions[i];
            pip.transform.localScale = Vector3.one * size * pipScale;
            MeshRenderer r = pip.GetComponent<MeshRenderer>();
            r.material = new Material(source);
            r.material.color = colour;
            pips.Add(r);
        }
        return pips;
    }
}
