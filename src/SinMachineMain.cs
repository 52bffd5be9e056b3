/*
 * Blends its own transform between a tracked camera pose and a fixed one, using the top-down pair
 * when SinMachine.useTopDownCam is set. Only the tracked cameras are switched on and off.
 * transitionLerp rises while isFixed is true and falls otherwise, and easingCurve maps it to the
 * blend.
 */
using UnityEngine;

public class SinMachineMain : MonoBehaviour
{
	Transform currentFixedCam;
	Transform currentTrackedCam;

	public bool isFixed;
	private float transitionLerp;

	public AnimationCurve easingCurve;

	public Transform fixedCam;
	public Transform trackedCam;
	public Transform fixedCam_topDown;
	public Transform trackedCam_topDown;

	void Start () {
		
	}
	
	void Update () {
    // This is the same pause test as SinMachine.LateUpdate, so both freeze together.
    if (SinMachine.lowMotionCamera && DieCam.GetCamMode() == "Dynamic" && !DieDragger.dragging && DieDragger.framesAllSettled < 4)
	    return;
	    
		if(SinMachine.useTopDownCam){

			trackedCam_topDown.gameObject.SetActive(true);
			trackedCam.gameObject.SetActive(false);
			
			currentFixedCam = fixedCam_topDown;
			currentTrackedCam = trackedCam_topDown;
		} else {

			trackedCam_topDown.gameObject.SetActive(false);
			trackedCam.gameObject.SetActive(true);

			currentFixedCam = fixedCam;
			currentTrackedCam = trackedCam;
		}

		
			// The blend reaches the fixed pose in 0.2 s and returns in 1 s.
			if (isFixed)
		transitionLerp += Time.deltaTime*5f;
			else
		transitionLerp -= Time.deltaTime;
			
		transitionLerp = Mathf.Clamp(transitionLerp, 0f,1f);

			transform.position = Vector3.Lerp(currentTrackedCam.position, currentFixedCam.position, easingCurve.Evaluate(transitionLerp));
			transform.rotation = Quaternion.Slerp(currentTrackedCam.rotation, currentFixedCam.rotation, easingCurve.Evaluate(transitionLerp));
	}
}
