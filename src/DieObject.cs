using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Face convention: a DieFace's outward normal is its local +Z (transform.forward), and its local +Y (transform.up) is the text's up.
/// </summary>
public class DieObject : MonoBehaviour
{
    public static bool rotateDiceToRead = false;
    public static bool slideTogetherAfterRoll = false;

    public Die dieSO;
    public DieResult result;
    public DieShape dieShape;

    public List<DieFace> faces;
    public List<Transform> keyFaces;
    public List<Quaternion> keyFaceRotations;

    public Rigidbody rb;
    public MeshRenderer dieRenderer;
    public MeshRenderer dieRendererB;
    public AudioSource dieObjAudio;

    public bool isEditDie = false;
    public int bestFaceIndex = 0;
    public Vector3 spawnForce = Vector3.zero;
    public bool beingDragged = false;
    public bool allowBiasChanges = true;

    public bool rolledSinceLastRecord = false;
    public bool wasRolledInLastRecord = true;

    // The result is read once per throw; PrepareObjForNewRoll arms it again.
    bool readDone = false;

    // Index into faces of the face flagged as top (-1 while none is), and the frame it was flagged
    // in, so the read waits for the faces' Update to have seen the flag.
    int flaggedFace = -1;
    int flaggedFrame = -99;
    // Frame in which the top flags were cleared. A face that comes up top again is only flagged
    // after a whole frame without the flag, because a RandomRange face resamples when its flag
    // changes.
    int flagsClearedFrame = -99;

    bool spinningDown = false;
    float spinProgress = 0;
    Quaternion spinStart;
    Quaternion spinTarget;

    GameObject pinMarker;
    GameObject disregardMarker;

    /// <summary>
    /// Called by DieShape.Awake before the faces register themselves; dieSO is not known yet.
    /// </summary>
    public void Init(DieShape shape)
    {
        dieShape = shape;

        faces = new List<DieFace>();
        keyFaces = new List<Transform>();
        keyFaceRotations = new List<Quaternion>();

        result = new DieResult();
        result.dieObj = this;

        rb = GetComponent<Rigidbody>();

        dieRenderer = shape.dieMeshFilter.GetComponent<MeshRenderer>();
        if (shape.secondaryDieMeshFilter != null)
        {
            dieRendererB = shape.secondaryDieMeshFilter.GetComponent<MeshRenderer>();
        }

        dieObjAudio = GetComponent<AudioSource>();
        if (dieObjAudio == null)
        {
            dieObjAudio = gameObject.AddComponent<AudioSource>();
        }

        rolledSinceLastRecord = true;
    }

    void Start()
    {
        // Look: material, edge model and frame as DieEdit and HotbarIconGen set them, and size as
        // DieEdit.ScaleInstance does.
        if (dieSO.cachedMaterial == null)
        {
            dieSO.CacheMaterial();
        }
        dieRenderer.material = dieSO.cachedMaterial;

        dieShape.dieMeshFilter.sharedMesh = dieSO.useSharpEdgeModel ? dieShape.sharpEdgeModel : dieShape.normalModel;
        if (dieShape.secondaryDieMeshFilter != null)
        {
            dieShape.secondaryDieMeshFilter.sharedMesh = dieSO.useSharpEdgeModel ? dieShape.secondarySharpEdgeModel : dieShape.secondaryNormalModel;

            if (dieSO.frameMat == DieFrameMaterial.Match)
            {
                dieRendererB.material = dieSO.cachedMaterial;
            }
            else
            {
                dieRendererB.material = DiceShaders.GetSecondaryMat((int)dieSO.frameMat);
            }
        }

        Vector3 scale = dieSO.diePrefab.transform.localScale * dieSO.dieScale;
        if (dieShape.stretchable)
        {
            scale.z *= dieSO.stretch;
        }
        transform.localScale = scale;

        if (isEditDie)
        {
            // The editor turns the preview itself; it must not fall or be read.
            rb.isKinematic = true;
            return;
        }

        if (dieSO.hasCharacterBias)
        {
            dieSO.MakeDiceCharacterBias();
            result.isBiased = true;
            if (allowBiasChanges)
            {
                rb.centerOfMass = dieSO.weighting;
            }
        }

        // A zero spawn force means the die starts where it was put, without being thrown.
        if (!beingDragged && spawnForce != Vector3.zero)
        {
            Throw(spawnForce, true);
        }
        else
        {
            rb.WakeUp();
        }

        pinMarker = MakeMarker(DieCollection.instance.pinIconPrefab);
        disregardMarker = MakeMarker(DieCollection.instance.disregardIconPrefab);
    }

    GameObject MakeMarker(GameObject prefab)
    {
        GameObject marker = Instantiate(prefab);
        marker.transform.SetParent(transform, false);
        marker.SetActive(false);
        return marker;
    }

    void ShowMarker(GameObject marker, bool show)
    {
        if (marker.activeSelf != show)
        {
            marker.SetActive(show);
        }
        if (show)
        {
            // Held above the die, upright, whichever way the die lies.
            marker.transform.position = transform.position + Vector3.up * 0.3f;
            marker.transform.rotation = Quaternion.identity;
        }
    }

    void Update()
    {
        if (isEditDie)
        {
            return;
        }

        ShowMarker(pinMarker, result.pinned);
        ShowMarker(disregardMarker, result.disregard || result.markedToDisregard);
    }

    void FixedUpdate()
    {
        if (isEditDie)
        {
            return;
        }

        KeepInBounds();

        if (beingDragged)
        {
            // Follows the drag point; the velocity keeps it awake and carries the throw on release.
            Vector3 step = (DieDragger.dragPos - transform.position) * Mathf.Min(1f, Time.fixedDeltaTime * 10f);
            rb.MovePosition(transform.position + step);
            rb.velocity = step / Time.fixedDeltaTime;
        }

        if (readDone || spinningDown)
        {
            return;
        }

        TrackTopFace();

        if (!beingDragged && flaggedFace != -1 && rb.IsSleeping() && Time.frameCount > flaggedFrame)
        {
            Settle();
        }
    }

    void TrackTopFace()
    {
        int best = 0;
        float bestUp = -2f;
        for (int i = 0; i < faces.Count; i++)
        {
            float up = Vector3.Dot(faces[i].transform.forward, Vector3.up);
            if (up > bestUp)
            {
                bestUp = up;
                best = i;
            }
        }
        bestFaceIndex = best;

        if (Time.frameCount < flagsClearedFrame + 2)
        {
            return;
        }

        if (best != flaggedFace)
        {
            for (int i = 0; i < faces.Count; i++)
            {
                faces[i].SetAsTopFace(i == best);
            }
            flaggedFace = best;
            flaggedFrame = Time.frameCount;
        }
    }

    void Settle()
    {
        // Marked first: SettleLogic may reroll, which arms the read again.
        readDone = true;

        DieFace face = faces[bestFaceIndex];
        result.currentValuesFaceIndex = face.faceIndex - 1;
        result.faceValueType = face.getValueType;
        result.currentValue = face.GetValue();
        result.currentStringValue = face.GetStringValue();

        AudioClip clip = DieAudio.GetSFXByName(face.faceData.soundEffectName);
        if (clip != null)
        {
            dieObjAudio.volume = DieAudio.faceSoundEffectVolume;
            dieObjAudio.PlayOneShot(clip);
        }
        DiceVFX.instance.CueVFX(face.faceData.vfxName, transform, face.transform);

        result.SettleLogic();
    }

    /// <summary>
    /// A uniformly random rotation stands in for the tumble, so the face that ends up on top is
    /// random.
    /// </summary>
    void Throw(Vector3 force, bool shuffle)
    {
        if (shuffle)
        {
            ShuffleFaces();
        }
        transform.rotation = Random.rotationUniform;
        rb.WakeUp();
        rb.velocity = force;
    }

    public void KeepInBounds()
    {
        Vector3 p = transform.position;
        Vector3 clamped = new Vector3(Mathf.Clamp(p.x, TraySizer.minX, TraySizer.maxX), Mathf.Clamp(p.y, TraySizer.minY, TraySizer.maxY), Mathf.Clamp(p.z, TraySizer.minZ, TraySizer.maxZ));
        if (clamped != p)
        {
            transform.position = clamped;
        }
    }

    /// <summary>
    /// Leaves DieCounter.activeDice to the caller (ClearDice removes the entry itself, the others
    /// rely on ClearNullDice). The edit die is not a table die and is left alone.
    /// </summary>
    public void DestroySelf()
    {
        if (isEditDie)
        {
            return;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Puts every face back in its own place, then, when the shape allows it, deals the key faces
    /// out over the key face places at random, each turned by a random step of the face's
    /// rotational symmetry.
    /// </summary>
    public void ShuffleFaces()
    {
        for (int i = 0; i < faces.Count; i++)
        {
            faces[i].ResetFaceTransform();
        }

        if (!dieShape.canShuffleBySymmetry)
        {
            return;
        }

        List<int> freeSlots = new List<int>();
        for (int i = 0; i < keyFaces.Count; i++)
        {
            freeSlots.Add(i);
        }

        for (int i = 0; i < keyFaces.Count; i++)
        {
            int pick = Random.Range(0, freeSlots.Count);
            int slot = freeSlots[pick];
            freeSlots.RemoveAt(pick);

            float spin = Random.Range(0, dieShape.faceAxisRotationalSymmetries) * dieShape.faceAxisRotationalSymmetyAngle;
            keyFaces[i].localPosition = keyFaces[slot].GetComponent<DieFace>().getInitialFacePos;
            keyFaces[i].localRotation = keyFaceRotations[slot] * Quaternion.Euler(0, 0, spin);
        }
    }

    public void SetToSpawnInHand()
    {
        spawnForce = Vector3.zero;
        rb.velocity = Vector3.zero;
    }

    public void PrepareObjForNewRoll()
    {
        readDone = false;
        spinningDown = false;

        for (int i = 0; i < faces.Count; i++)
        {
            faces[i].SetAsTopFace(false);
        }
        flaggedFace = -1;
        flagsClearedFrame = Time.frameCount;

        // DieDragger freezes rotation and height while sliding dice together.
        rb.constraints = RigidbodyConstraints.None;
        rb.WakeUp();

        rolledSinceLastRecord = true;
    }

    public void PopReroll(bool shuffle)
    {
        Throw(Vector3.up * 2f, shuffle);
    }

    public DieObject ExplodeNewChild(float offsetMultiplier, DieResult childTemplate)
    {
        DieObject child = DieSpawner.SpawnDie(dieSO, false);
        child.transform.position = transform.position + Vector3.up * 0.3f * offsetMultiplier;

        // The child takes over the template, which already carries the parent's caps,
        // replacements and exploded-child flags.
        childTemplate.madeWithDieObject = true;
        childTemplate.dieObj = child;
        child.result = childTemplate;

        return child;
    }

    /// <summary>
    /// Turns the die until the face with this die face index (0-based, as in dieSO.faces) points
    /// up; DieDragger drives the turn through SpindownUpdate, then the face is read as after a
    /// throw.
    /// </summary>
    public void SpinDown(int dieSOFaceIndex)
    {
        int target = -1;
        for (int i = 0; i < faces.Count && target == -1; i++)
        {
            if (faces[i].faceIndex - 1 == dieSOFaceIndex)
            {
                target = i;
            }
        }
        if (target == -1)
        {
            return;
        }

        // A pinned die keeps its result flags, but is still read again.
        if (result.pinned)
        {
            PrepareObjForNewRoll();
        }
        else
        {
            result.PrepareForNewRoll(true);
        }

        spinStart = transform.rotation;
        spinTarget = Quaternion.FromToRotation(faces[target].transform.forward, Vector3.up) * transform.rotation;
        spinProgress = 0;
        spinningDown = true;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        result.spundown = true;
    }

    public bool isSpinningDown()
    {
        return spinningDown;
    }

    public void SpindownUpdate()
    {
        spinProgress += Time.fixedDeltaTime * 2f;
        rb.rotation = Quaternion.Slerp(spinStart, spinTarget, spinProgress);

        if (spinProgress >= 1f)
        {
            spinningDown = false;
            // Awake again so the top face is flagged while awake and then read once it sleeps.
            rb.WakeUp();
        }
    }
}
