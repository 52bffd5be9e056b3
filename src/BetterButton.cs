/*
 * Turns pointer events into three UnityEvents. A short left press-release inside the element fires
 * onClick. A right press-release inside, or a left hold past longPressTime, fires
 * onSecondaryClick. Moving above the element's top edge after a left press fires onDraggedUp.
 * OnPointerDown records press state, OnPointerUp and Update each consume it, and enter/exit track
 * whether the pointer is inside.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

// This code was made to extend Unity's regular "Button" interface 
// to allow a distinction between a left and right click. The right
// click button is triggered by a "OnSecondaryClick" action tag.
public class BetterButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {

    private const float longPressTime = 0.5f;
    float leftClickTime = 0;
    private bool pressedLeft = false, canDragUp = false;
    Vector2 screenClickPos = Vector2.zero;
    private bool pressedRight = false;
    private bool longPressesAreSecondaryClicks = true;
    public UnityEvent onClick = new UnityEvent();
    public UnityEvent onSecondaryClick = new UnityEvent();
    public UnityEvent onDraggedUp = new UnityEvent();
    public static float freezeDragYPosition = 99999;

    public void OnPointerDown(PointerEventData e) {
        if (e.button == PointerEventData.InputButton.Left) {
            pressedLeft = true;
            canDragUp = true;
            // Shared static set to three times the element's top edge in screen space, for example
            // 600 for a top edge at 200.
            freezeDragYPosition = RectTransformToScreenSpace().yMax * 3;
            // Only the most recently left-pressed button checks for drag-up in Update.
            lastPointerDownButton = this;
            screenClickPos = Input.mousePosition;
            leftClickTime = Time.time;
        } else if (e.button == PointerEventData.InputButton.Right)
            pressedRight = true;
    }
    public void OnPointerUp(PointerEventData e) {
        // A release that ends a drag clears both press flags and fires no event.
        if (e.pointerDrag != null && e.dragging) {
            pressedLeft = false;
            pressedRight = false;
        } else {
            if (e.button == PointerEventData.InputButton.Left) {
                if (pressedLeft) {
                    pressedLeft = false;
                    canDragUp = false;
                    // The time check covers a release that comes before Update has converted the
                    // hold. With 0.5 s, a 0.3 s press clicks and a 0.6 s press does not.
                    if ((Time.time - leftClickTime <= longPressTime || !longPressesAreSecondaryClicks) && pointerInside)
                        onClick.Invoke();
                }
            } else if (e.button == PointerEventData.InputButton.Right) {
                if (pressedRight) {
                    pressedRight = false;
                    if (pointerInside)
                        onSecondaryClick.Invoke();
                }
            }
        }
    }
    bool pointerInside = false;
    public void OnPointerEnter(PointerEventData e) {
        pointerInside = true;
    }

    public void OnPointerExit(PointerEventData e) {
        pointerInside = false;
    }
    private void Update() {
        // Clearing pressedLeft means the later release cannot also fire onClick.
        if (pressedLeft && longPressesAreSecondaryClicks && Time.time - leftClickTime > longPressTime) {
            pressedLeft = false;
            canDragUp = false;
            if (pointerInside)
                onSecondaryClick.Invoke();
        }
        if (canDragUp && lastPointerDownButton == this) {
            // Example: a press at (100,50) moved to (160,60) above the top has dx 60 > 5 × dy 10,
            // so no drag-up fires.
            if (Input.mousePosition.y > RectTransformToScreenSpace().yMax) {
                // If mouse left the top of the button, treat it as a drag up,
                // unless the x movement was more than 5x the y movement
                if (!(Mathf.Abs(Input.mousePosition.x - screenClickPos.x) > Mathf.Abs(Input.mousePosition.y - screenClickPos.y) * 5))
                    onDraggedUp.Invoke();
                // Cleared either way, so each press is judged once.
                canDragUp = false;
            }
        }
    }
    public static BetterButton lastPointerDownButton;
    RectTransform rt;
    private Rect RectTransformToScreenSpace()
    {
        if (rt == null)
            rt = GetComponent<RectTransform>();
        // With rect size 100x40 and lossyScale 2, size becomes 200x80, centred on the transform's
        // position.
        Vector2 size = Vector2.Scale(rt.rect.size, rt.lossyScale);
        return new Rect((Vector2)rt.position - (size * 0.5f), size);
    }
}
