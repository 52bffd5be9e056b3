/*
 * Shows a UI effect at each touch and, off mobile, at the held left mouse button, which is given
 * fingerId -2. Each frame, touches are matched to TouchItems by id. A matched item gets its
 * position refreshed and its counter reset, and an unmatched touch creates a prefab instance under
 * the canvas. An item pulses while its touch is held; after release it grows and fades, and then
 * its Update returns true so the list destroys and drops it. Turning enableTouchEffects off
 * destroys every item.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class TouchEffects : MonoBehaviour
{

	public static bool enableTouchEffects = true;

	private List<TouchItem> touchItems = new List<TouchItem>();

	class TouchItem{


		public int touchID = -1;
		public Image img;
		public RectTransform transform;
		public float scaler;
		public Vector2 pos;
		public int framesSinceTouch;

        public bool Update(){

			// Zero means the touch was seen this frame, so the scale pulses around 1 by up to
			// 0.15.
			if (framesSinceTouch == 0) {
				scaler = Mathf.Lerp (scaler, 1f + Mathf.Sin (Time.time * 10f) * 0.15f, Time.deltaTime * 10f);
			} else{
				// After release, the scale grows by 4 per second from at least 1 while alpha falls
				// as 2-scaler. It fades from 1 to 0 in about 0.25 s and is finished once the scale
				// passes 2.
				if(scaler < 1f)
					scaler = 1f;
				scaler += Time.deltaTime * 4f;

				Color c = img.color;
				c.a = 2-scaler;
				img.color = c;

				if (scaler > 2f)
					return true;
			}

			transform.position = pos; 
			transform.localScale = Vector3.one * scaler;

			// The outer Update resets this to zero each frame the touch is seen, so any nonzero
			// value means the touch has ended.
			framesSinceTouch++;
			return false;
        }

	}

	public GameObject touchEffectPrefab;

	void Update () {

		if(!enableTouchEffects)
			while(touchItems.Count > 0){
				Destroy(touchItems[0].transform.gameObject);
				touchItems.RemoveAt(0);
			}

		if (enableTouchEffects)
		{
			int touchCount = Input.touchCount;

            if(!GlobalStuff.IsMobileRuntime() && Input.GetKey("mouse 0")){
                // The extra slot for the mouse is the last index, after the real touches.
                touchCount++;
            }
				
			Touch[] touches = new Touch[touchCount];
			for(int i = 0; i < Input.touches.Length; i++){
				touches[i] = Input.touches[i];
			}
			
			if(!GlobalStuff.IsMobileRuntime() && Input.GetKey("mouse 0")){
				Touch mouseTouch = new Touch();
				mouseTouch.fingerId = -2;
				mouseTouch.position = Input.mousePosition;
				touches[touches.Length-1] = mouseTouch;
			}
			
			for (int i = 0; i < touches.Length; i++)
            {
				bool found = false;
				for (int j = 0; j < touchItems.Count; j++)
                {
					// There is no break, so every item with this id is refreshed.
					if (touchItems[j].touchID == touches[i].fingerId)
                    {
						found = true;
						touchItems[j].pos = touches[i].position;
						touchItems[j].framesSinceTouch = 0;
					}
				}

				if (!found)
                {
					TouchItem item = new TouchItem();
					item.touchID = touches[i].fingerId;
					item.pos = touches[i].position;
					var effectObject = Object.Instantiate(touchEffectPrefab);
					item.transform = effectObject.GetComponent<RectTransform>();
					item.transform.SetParent(UIStuff.instance.canvasScaler.transform, false);
					item.img = effectObject.GetComponent<Image>();
					touchItems.Add(item);
				}
			}
			
			for (int i = 0; i < touchItems.Count; i++)
            {
				if (touchItems[i].Update())
                {
					Destroy(touchItems[i].transform.gameObject);
					touchItems.RemoveAt(i);
					// Stepping back keeps the item that shifts into this slot from being skipped.
					i--;
				}
			}
		}
	}
}
