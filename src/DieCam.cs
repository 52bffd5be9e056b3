/*
 * Moves the scene camera's origin under three modes, Dynamic, Free and Fixed, cycled by a toggle
 * button, and keeps a regroup point where the view ray meets layer 9. Start restores the mode and
 * origin transform saved under SessionCamera keys and records starting transforms for reset.
 * Update picks the free or top-down origin, handles toggle, reset and free movement, fades the
 * mode icon and saves state every frame. Tracking stays on only in Dynamic mode and is mirrored
 * into sinMachine.isFixed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DieCam : MonoBehaviour
{
    private static DieCam _instance;

    public static bool tracking = true;
    public static DieCam instance
    {
        get
        {
            if (_instance == null)
                _instance = GameObject.FindObjectOfType<DieCam>().GetComponent<DieCam>();
            return _instance;
        }
    }

    public SinMachineMain sinMachine;
    private Transform camOrigin;
    public Transform camOriginFree;
    public Transform camOriginTopDown;

    /// <summary>
    /// One of Dynamic, Free or Fixed; any other saved string leaves both icons off and tracking as
    /// it was.
    /// </summary>
    string camMode = "Dynamic";

    Vector3 rot = Vector3.zero;
    Vector3 pos = Vector3.zero;

    public UnityEngine.UI.Image freeCamIcon;
    public UnityEngine.UI.Image fixedCamIcon;
    /// <summary>
    /// Starts at 2 and drops 0.5 per second while colour alpha is clamped to 1, so an icon stays
    /// opaque two seconds and fades over two more.
    /// </summary>
    float camIconAlpha = 2f;

    public static string GetCamMode()
    {
        return instance.camMode;
    }

    public static void SetTracking(bool track)
    {
        // Outside Dynamic mode a request to track becomes a request to stop.
        if (instance.camMode != "Dynamic")
        {
            track = false;
        }

        // sinMachine is told only when the flag actually changes.
        if (tracking != track)
        {
            tracking = track;
            instance.sinMachine.isFixed = !tracking;
        }
    }

    Vector3 originalPos;
    Vector3 originalRot;
    Vector3 originalPosTopDown;
    Vector3 originalRotTopDown;

    const int layerMask = 1 << 9;
    // Use this for initialization
    void Start()
    {
        // Starting transforms of both origins are kept so Reset Camera can return to them.
        originalPos = camOriginFree.position;
        originalRot = camOriginFree.eulerAngles;
        originalPosTopDown = camOriginTopDown.position;
        originalRotTopDown = camOriginTopDown.eulerAngles;

        if (!SinMachine.useTopDownCam)
            camOrigin = camOriginFree;
        else
            camOrigin = camOriginTopDown;

        // Each saved value falls back to the origin's current value when its key is absent.
        camMode = PlayerPrefs.GetString("SessionCameraMode", camMode);
        camOrigin.eulerAngles = new Vector3(
            PlayerPrefs.GetFloat("SessionCameraRotX", camOrigin.eulerAngles.x),
            PlayerPrefs.GetFloat("SessionCameraRotY", camOrigin.eulerAngles.y),
            PlayerPrefs.GetFloat("SessionCameraRotZ", camOrigin.eulerAngles.z));
        camOrigin.position = new Vector3(
            PlayerPrefs.GetFloat("SessionCameraPosX", camOrigin.position.x),
            PlayerPrefs.GetFloat("SessionCameraPosY", camOrigin.position.y),
            PlayerPrefs.GetFloat("SessionCameraPosZ", camOrigin.position.z));
        rot = camOrigin.eulerAngles;
        pos = camOrigin.position;

        freeCamIcon.enabled = false;
        fixedCamIcon.enabled = false;

        if (camMode == "Free")
        {
            camMode = "Free";
            freeCamIcon.enabled = true;
            SetTracking(false);
        }
        else if (camMode == "Fixed")
        {
            fixedCamIcon.enabled = true;
            SetTracking(false);
        }
        else if (camMode == "Dynamic")
        {
            SetTracking(true);
        }
    }

    UnityEngine.Vector3 regroupPoint = UnityEngine.Vector3.zero;
    public InputField expressionInput;
    void Update()
    {
        // Chosen again every frame, so switching SinMachine.useTopDownCam takes effect at once.
        if (!SinMachine.useTopDownCam)
            camOrigin = camOriginFree;
        else
            camOrigin = camOriginTopDown;

        // Read back from the origin each frame; only Free mode and Reset Camera change them and
        // write them back.
        rot = camOrigin.eulerAngles;
        pos = camOrigin.position;

        // wasTopDown starts false, so the regroup point is first recomputed when top-down view
        // turns on or the origin is positioned.
        if (wasTopDown != SinMachine.useTopDownCam)
        {
            ChangeRegroupPoint();
            wasTopDown = SinMachine.useTopDownCam;
        }

        if (Sinput.GetButtonDown("Camera Mode Toggle") && UIStuff.CanUseKeyboardShortcut())
        {
            camIconAlpha = 2f;
            freeCamIcon.enabled = false;
            fixedCamIcon.enabled = false;
            // Cycle: Dynamic to Free to Fixed and back to Dynamic.
            if (camMode == "Dynamic")
            {
                camMode = "Free";
                freeCamIcon.enabled = true;
                SetTracking(false);
            }
            else if (camMode == "Free")
            {
                camMode = "Fixed";
                fixedCamIcon.enabled = true;
                SetTracking(false);
            }
            else if (camMode == "Fixed")
            {
                camMode = "Dynamic";
                SetTracking(true);
            }
        }

        if (camIconAlpha > 0f)
        {
            camIconAlpha -= Time.deltaTime * 0.5f;
            Color col = new Color(1, 1, 1, Mathf.Clamp(camIconAlpha, 0f, 1f));
            freeCamIcon.color = col;
            fixedCamIcon.color = col;

            if (camIconAlpha <= 0f)
            {
                freeCamIcon.enabled = false;
                fixedCamIcon.enabled = false;
            }
        }

        if (Sinput.GetButtonDown("Reset Camera") && UIStuff.CanUseKeyboardShortcut())
        {
            if (!SinMachine.useTopDownCam)
            {
                pos = originalPos;
                rot = originalRot;
            }
            else
            {
                pos = originalPosTopDown;
                rot = originalRotTopDown;
            }
            camMode = "Dynamic";
            SetTracking(true);
            freeCamIcon.enabled = false;
            fixedCamIcon.enabled = false;
            PositionFixedCam();
        }

        if (camMode == "Free")
        {
            if (!SinMachine.useTopDownCam)
            {
                rot.y += Sinput.GetAxis("Look Horizontal") * 1f;

                rot.x -= Sinput.GetAxis("Look Vertical") * 1f;

                // Euler x comes back from 0 to 360, so it is wrapped before the clamp: a 10 degree
                // upward tilt reads 350 and becomes -10 instead of snapping to 89.
                while (rot.x > 180f)
                    rot.x -= 360f;
                while (rot.x < -180f)
                    rot.x += 360f;

                rot.x = Mathf.Clamp(rot.x, -89f, 89f);
            }
            // Forward is flattened so moving doesn't change height; top-down view moves along
            // world forward instead.
            Vector3 flatFwd = transform.forward;
            flatFwd.y = 0f;
            flatFwd.Normalize();
            if (SinMachine.useTopDownCam)
                flatFwd = Vector3.forward;

            pos += transform.right * Sinput.GetAxis("Horizontal") * Time.deltaTime;
            pos += flatFwd * Sinput.GetAxis("Vertical") * Time.deltaTime;

            pos += Vector3.up * Sinput.GetAxis("Depth") * Time.deltaTime;
            // The origin stays inside a box: x within ±2.85, y from 0.05 to 4, z within ±1.85.
            pos.y = Mathf.Clamp(pos.y, 0.05f, 4f);
            pos.x = Mathf.Clamp(pos.x, -2.85f, 2.85f);
            pos.z = Mathf.Clamp(pos.z, -1.85f, 1.85f);

            PositionFixedCam();
        }

        // Saved every frame so the next Start restores the latest mode and origin.
        PlayerPrefs.SetString("SessionCameraMode", camMode);
        PlayerPrefs.SetFloat("SessionCameraRotX", rot.x);
        PlayerPrefs.SetFloat("SessionCameraRotY", rot.y);
        PlayerPrefs.SetFloat("SessionCameraRotZ", rot.z);
        PlayerPrefs.SetFloat("SessionCameraPosX", pos.x);
        PlayerPrefs.SetFloat("SessionCameraPosY", pos.y);
        PlayerPrefs.SetFloat("SessionCameraPosZ", pos.z);
    }

    void PositionFixedCam()
    {
        camOrigin.eulerAngles = rot;
        camOrigin.position = pos;

        // Moving the origin changes what it looks at, so the regroup point is raycast again.
        ChangeRegroupPoint();
    }

    bool wasTopDown = false;

    void ChangeRegroupPoint()
    {
        Ray ray = new Ray(camOrigin.position, camOrigin.forward);
        RaycastHit hit;

        // A miss keeps the previous regroup point, which starts at Vector3.zero.
        if (Physics.Raycast(ray, out hit, 999f, layerMask))
        {
            regroupPoint = hit.point;
        }
    }

    /// <summary>
    /// Returns the last stored hit point rather than casting a new ray.
    /// </summary>
    public static Vector3 GetRegroupPoint()
    {
        return instance.regroupPoint;
    }
}
