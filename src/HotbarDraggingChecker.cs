/*
 * Tracks whether the hotbar scroll view is being dragged. While it is, and the pointer rises above
 * BetterButton.freezeDragYPosition, it halts the ScrollRect each frame; ending a drag also clears
 * BetterButton.lastPointerDownButton.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HotbarDraggingChecker : MonoBehaviour, IEndDragHandler, IBeginDragHandler
{
    bool dragging = false;
    ScrollRect scrollRect;
    public void OnEndDrag(PointerEventData data)
    {
        BetterButton.lastPointerDownButton = null;
        dragging = false;
    }

    public void OnBeginDrag(PointerEventData data)
    {
        dragging = true;
    }

    private void Update()
    {
        if (dragging)
        {
            if (Input.mousePosition.y > BetterButton.freezeDragYPosition)
            {
                if (scrollRect == null)
                {
                    scrollRect = GetComponent<ScrollRect>();
                }

                scrollRect.StopMovement();

                // Toggling the component off and on follows StopMovement, which by itself only
                // zeroes the scroll velocity.
                scrollRect.enabled = false;
                scrollRect.enabled = true;
            }
        }
    }
}
