/*
 * Carries a die model's geometry and presentation settings, and in Awake turns its GameObject into
 * a working die: it adds a DieObject, initialises it from these settings and registers every
 * DieFace found under it.
 */
using UnityEngine;

public class DieShape : MonoBehaviour {

    public int modelFaceCount;
    public string shape;
    public string shapeCategory;
    public string subShapeCategory;

    public string rating = "?";

    public bool impossibleCollider = false;
    public bool anisohedral;
    public float iconSizeMultiplier = 1f;
    public float baseSizeMultiplier = 1f;

    public bool isSpinner;
    public bool isCoin;
    public bool requiresDetailedSim;

    [Space]
    public bool canShuffleBySymmetry = true;
    public bool stretchable = false;
    public bool stretchableFacesRotated = false;

    public float faceAxisRotationalSymmetyAngle = 90;
    public int faceAxisRotationalSymmetries = 0;

    [Space]
    public Mesh sharpEdgeModel;
    public Mesh normalModel;
    public MeshFilter dieMeshFilter;

    [Space]
    public Mesh secondarySharpEdgeModel;
    public Mesh secondaryNormalModel;
    public MeshFilter secondaryDieMeshFilter;

    public bool useDuckSoundEffects = false;

    public void Awake() {
        DieObject objScript = gameObject.AddComponent<DieObject>();
        objScript.Init(this);

        // Faces register only after Init has run, and GetComponentsInChildren also returns a
        // DieFace on this GameObject itself.
        DieFace[] childFaces = base.transform.GetComponentsInChildren<DieFace>();
        foreach (DieFace face in childFaces) {
            face.AddToDieObject(objScript);
        }
    }

}
