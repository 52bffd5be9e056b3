using System.Linq;
using UnityEngine;

/// <summary>
/// The die-shape prefabs of the scene, and the die editor's shape picker.
/// </summary>
public class ShapeList : MonoBehaviour
{
    // Prefabs with a DieShape. Within one face count, the first listed is the preferred shape.
    public GameObject[] shapePrefabs;

    // The picker: one button (ShapeButtonRefs + BetterButton) per shape, placed under the holder.
    public GameObject shapeButtonPrefab;
    public Transform shapeButtonListHolder;

    static ShapeList _instance;
    public static ShapeList instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ShapeList>().GetComponent<ShapeList>();
            }
            return _instance;
        }
    }

    static DieShape[] _shapes;

    /// <summary>
    /// The shape prefabs ordered by face count (a stable order, so ties keep their inspector
    /// order). Built on first use, which can come before this object's Awake (dice files are
    /// loaded in DieCollection.Start).
    /// </summary>
    public static DieShape[] shapes
    {
        get
        {
            if (_shapes == null)
            {
                _shapes = instance.shapePrefabs.Select(p => p.GetComponent<DieShape>()).OrderBy(s => s.modelFaceCount).ToArray();
            }
            return _shapes;
        }
    }

    public static bool buildingShapeUI = false;
    public bool shapeUIhasBeenBuilt = false;
    int shapeBuildingIndex = 0;

    public static GameObject GetPrefab(string shapeName)
    {
        bool found;
        return GetPrefab(shapeName, out found);
    }

    /// <summary>
    /// Finds a prefab by DieShape.shape; null and found false when there is none.
    /// </summary>
    public static GameObject GetPrefab(string shapeName, out bool found)
    {
        for (int i = 0; i < shapes.Length; i++)
        {
            if (shapes[i].shape == shapeName)
            {
                found = true;
                return shapes[i].gameObject;
            }
        }
        found = false;
        return null;
    }

    /// <summary>
    /// Finds a shape by DieShape.shape; null when there is none.
    /// </summary>
    public static DieShape GetShape(string name)
    {
        bool found;
        GameObject prefab = GetPrefab(name, out found);
        if (found)
        {
            return prefab.GetComponent<DieShape>();
        }
        return null;
    }

    public void BuildShapeUI()
    {
        shapeUIhasBeenBuilt = true;

        // The buttons themselves are added over the next frames by ProgressiveShapeUIBuilding.
        foreach (Transform child in shapeButtonListHolder)
        {
            Destroy(child.gameObject);
        }

        shapeBuildingIndex = 0;
        buildingShapeUI = true;
    }

    /// <summary>
    /// Called every frame by DieEdit: adds a few buttons per frame while building, and lets
    /// HotbarIconGen render the queued shape icons.
    /// </summary>
    public void ProgressiveShapeUIBuilding()
    {
        if (buildingShapeUI)
        {
            for (int i = 0; i < 5 && shapeBuildingIndex < shapes.Length; i++)
            {
                AddShapeButton(shapeBuildingIndex);
                shapeBuildingIndex++;
            }

            if (shapeBuildingIndex >= shapes.Length)
            {
                buildingShapeUI = false;
            }
        }

        HotbarIconGen.instance.RenderShapeIcons();
    }

    void AddShapeButton(int shapeIndex)
    {
        DieShape shape = shapes[shapeIndex];

        GameObject newButton = Instantiate(shapeButtonPrefab);
        newButton.transform.SetParent(shapeButtonListHolder, false);

        ShapeButtonRefs refs = newButton.GetComponent<ShapeButtonRefs>();
        refs.buttonText.text = shape.shape;
        refs.faceCountText.text = shape.modelFaceCount.ToString();
        refs.ratingText.text = shape.rating;
        refs.impossibleMarker.SetActive(shape.impossibleCollider);
        refs.anisohedralMarker.SetActive(shape.anisohedral);
        refs.markerHolder.SetActive(shape.impossibleCollider || shape.anisohedral);
        DieImages.SetShapeIcon(shape.gameObject.name, refs.icon);

        newButton.GetComponent<BetterButton>().onClick.AddListener(delegate
        {
            DieEdit.instance.SelectShape(shapeIndex);
        });
    }

    public void CancelChooseShape()
    {
        UIStuff.ShowMenu("edit");
    }
}
