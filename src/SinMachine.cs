/*
 * Moves a camera so that every object in a static tracking list stays in view. In each LateUpdate
 * it measures the renderer bounds of the group and works out, for each object, the distance at
 * which that object fits inside both the vertical and the horizontal field of view. It then eases
 * from the stored pose toward the resulting position and, unless fixedRotation is set, turns
 * toward the bounds centre plus an offset. currentPos and currentRot carry the smoothed pose
 * between frames, because the transform is briefly set to the target while that target is
 * computed. The static fields are shared with other classes: _trackingGroup, useTopDownCam and
 * lowMotionCamera.
 */
using System.Collections.Generic;
using UnityEngine;

public class SinMachine : MonoBehaviour
{
	public float translateRate = 5f;
    public float panRate = 5f;

	public bool fixedRotation;

	private List<GameObject> trackingGroup;
	private Camera cam;
	private Vector3 camFwd;

	private Vector3 currentOffset;
	public static bool useTopDownCam = false;
	public static List<GameObject> _trackingGroup = new List<GameObject>();
    public static bool lowMotionCamera = true;
	public float minDist = 0.4f;
	private float minEditDistance = 1.5f;

	public Vector2 radiusExtend = new Vector2(0,0.3f);
	public Vector3 offset = Vector3.forward *-0.2f;

    public GameObject shapeSelect;
    public GameObject imageSelect;

	private Vector3 targetPos;
	private Quaternion targetRot;
	private Vector3 currentPos;
	private Quaternion currentRot;

	void Start()
	{
		// This refers to the shared static list, so null entries that CalculateBounds removes are
		// also gone from _trackingGroup.
		trackingGroup = _trackingGroup;
		currentOffset = offset;
        cam = GetComponent<Camera>();	
		camFwd = transform.forward;

		currentPos = transform.position;
		currentRot = transform.rotation;
	}

    Bounds CalculateBounds(){
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        // The bounds start at the first object's position so that a zero-size box does not stretch
        // to include the origin; if that entry is null, the box starts at the origin instead.
        if( trackingGroup.Count > 0 && trackingGroup[0]!=null ) {
            b = new Bounds( trackingGroup[0].transform.position, Vector3.zero);
        }
        for (int i = 0; i < trackingGroup.Count; i++) {
					if(trackingGroup[i] != null){
            Component[] renderers = trackingGroup[i].GetComponentsInChildren(typeof(Renderer));
            foreach (Renderer r in renderers) {
                b.Encapsulate(r.bounds);
            }
					} else {
						// Stepping i back makes sure the element that shifts into this slot is not
						// skipped.
						trackingGroup.RemoveAt(i--);
					}
        }

        return b;
    }

    /// <summary>
    /// Law of sines on the triangle formed by the camera, the bounds centre and the object. The
    /// angle at the camera is halfFOV and the angle at the centre is camAng, so the third angle
    /// alpha is 180 minus both. For example, halfFOV 30, camAng 90 and edgeLen 1 give alpha 60 and
    /// a distance of 1/0.5*0.866 = 1.732. If the two angles reach 180, the result is zero or
    /// negative and the Max calls ignore it.
    /// </summary>
    float DistanceToFit(float halfFOV, float camAng, float edgeLen){
        float alpha = 180f - (camAng + halfFOV);
        halfFOV *= Mathf.Deg2Rad;
        alpha *= Mathf.Deg2Rad;
        return (edgeLen) / Mathf.Sin(halfFOV) * Mathf.Sin(alpha);
    }

    Transform helper;
    int lastScreenWidth = -3;
    int lastScreenHeight = -3;

	public void FocusCameraOnGameObjectsPerfectly(Bounds b)
	{

        // The helper is created once and then reused. It has zero rotation, so
        // InverseTransformPoint gives positions relative to the bounds centre along the world
        // axes.
        if(helper == null){
            helper = new GameObject().transform;
            helper.gameObject.name = "SinMachine_Helper";
        }
        helper.position = b.center;
        helper.eulerAngles = Vector3.zero;
		
        // Aspect is reset only when the screen size changes, so the horizontal angle below uses the
        // current ratio.
        if(lastScreenWidth != Screen.width || lastScreenHeight != Screen.height) {
			cam.ResetAspect();
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
		}

        //  extended the method with a aspect ratio and angle factor:
        
        float verticalHalfAng = cam.fieldOfView / 2.0f;
        // The horizontal half angle comes from the vertical one and the aspect ratio. A 60 degree
        // field of view at 16:9 gives atan(tan 30 * 1.778) = about 45.7 degrees.
        float horizontalHalfAng = Mathf.Rad2Deg * 2.0f * Mathf.Atan (Mathf.Tan (cam.fieldOfView * Mathf.Deg2Rad / 2f) * cam.aspect) / 2.0f;
        float verticalObjectAng = Vector3.Angle(Vector3.forward, -camFwd);
        float horizontalObjectAng = Vector3.Angle(Vector3.right, -camFwd);

        Vector3 p;
        float yBound;
        float dist = 0f;
        float xBound;
        for (int i = 0; i < trackingGroup.Count; i++)
        {
            // This relies on CalculateBounds having already removed null entries earlier in the
            // same frame.
            p = helper.InverseTransformPoint(trackingGroup[i].transform.position);
            // yBound is the object's distance from the centre in the y-z plane and xBound its
            // distance in the x-y plane, each padded by radiusExtend.
            yBound = new Vector3(0,p.y,  p.z).magnitude + radiusExtend.y;
            xBound = new Vector3(p.x,p.y, 0).magnitude + radiusExtend.x;

            verticalObjectAng = Vector3.Angle(new Vector3(0,p.y,p.z).normalized, -camFwd);
            horizontalObjectAng = Vector3.Angle(new Vector3(p.x,p.y,0).normalized, -camFwd);
			
			dist = Mathf.Max(dist, DistanceToFit(verticalHalfAng, verticalObjectAng, yBound));
            dist = Mathf.Max(dist, DistanceToFit(horizontalHalfAng, horizontalObjectAng, xBound));
        }

        // The distance never drops below minDist+0.2, which is 0.6 with the defaults.
        dist = Mathf.Max(minDist+0.2f, dist);
			// Editing and shape or image screens keep the camera at least minEditDistance away.
			// Choosing an icon is the exception.
			if(DieEdit.isEditing || shapeSelect.activeInHierarchy || (imageSelect.activeInHierarchy && !SavedRollEditor.choosingIcon)){
				dist = Mathf.Max(minEditDistance, dist);
            }
            // The offset fades in with distance. With minDist 0.4, a dist of 0.6 gives
            // InverseLerp(0.4, 0.8, 0.6) = 0.5, which is half the offset, -0.1 along z.
            currentOffset = Vector3.Lerp(Vector3.zero, offset, Mathf.Clamp(Mathf.InverseLerp(minDist, minDist*2, dist), 0,1));

        // camFwd is captured once in Start, so the camera always backs away along that same
        // direction.
        transform.position = b.center + currentOffset - camFwd  * dist;
    }


    void LateUpdate()
    {
				// A pin drag freezes the camera completely.
				if (DieDragger.pinDrag)
					return;
	    // In low-motion Dynamic mode with nothing being dragged, the camera holds still while
	    // framesAllSettled is below 4.
	    if (lowMotionCamera && DieCam.GetCamMode() == "Dynamic" && !DieDragger.dragging && DieDragger.framesAllSettled < 4)
		    return;
		    
        Bounds objectsBounds = CalculateBounds();

			// Restoring the smoothed pose first means any change made to the transform since the
			// last frame is undone before the new target is computed.
			transform.position = currentPos;
			transform.rotation = currentRot;

        FocusCameraOnGameObjectsPerfectly(objectsBounds);

			targetPos = transform.position;
			// Lerp clamps its factor to 1, so a frame of 0.2 s or longer jumps straight to the
			// target.
			transform.position = Vector3.Lerp (currentPos, targetPos, Time.deltaTime*translateRate);

		if (!fixedRotation) {
			// LookAt writes the target rotation into the transform, and the Slerp below then eases
			// from the stored rotation toward it.
			cam.transform.LookAt (objectsBounds.center + currentOffset);

					targetRot = transform.rotation;
					transform.rotation = Quaternion.Slerp(currentRot, targetRot, Time.deltaTime*panRate);
		}

			currentPos = transform.position;
			currentRot = transform.rotation;
    }
}
