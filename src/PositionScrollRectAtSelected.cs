using UnityEngine;
using UnityEngine.UI;

public class PositionScrollRectAtSelected : MonoBehaviour
{
    private const float SCROLL_MARGIN = 0.3f;

    private ScrollRect sr;

    public void Awake() {
        sr = gameObject.GetComponent<ScrollRect>();
    }

    void Start()
    {
        Dropdown d = transform.parent.GetComponent<Dropdown>();
        // Child 0 of the content is skipped, so option n sits at child n + 1; values with no
        // matching child leave the scroll where it is.
        if (d.value + 1 < sr.content.childCount) {
            ScrollToRectTransform(sr.content.GetChild(d.value + 1).GetComponent<RectTransform>());
        }
        
    }

    private void ScrollToRectTransform(RectTransform rt) {
        float contentHeight = sr.content.rect.height;
        float viewportHeight = sr.viewport.rect.height;
        float rtPos = rt.localPosition.y;
        float rtTopY = rtPos + rt.rect.height / 2;
        float rtBottomY = rtPos - rt.rect.height / 2;
        // Y grows upward and the content runs down from 0, so this gives the viewport's bottom
        // edge in content space, e.g. content 1000, viewport 200, normalized 1 gives -200.
        float contentPosY = (contentHeight - viewportHeight) * sr.normalizedPosition.y - contentHeight;
        float viewContentPosY = contentPosY + viewportHeight;

        float targetPos;
        if (rtTopY > viewContentPosY) {
            // rt is above the top of the scroll view, so set the top of the scroll view to align with the rt
            // move the scroll view down to align with the top edge
            // also plus a buffer amount
            targetPos = rtTopY - viewportHeight + rt.rect.height * SCROLL_MARGIN;
        } else if (rtBottomY < contentPosY) {
            // rt is below the bottom of the scroll view, so set the bottom of the scroll view to align with the rt
            // move the scroll view up to align with the bottom edge, then minus the height of the rect to account for being anchored at top
            // also minus a buffer amount
            targetPos = rtBottomY - rt.rect.height * SCROLL_MARGIN;
        } else {
            // rt is already inside the viewport, so do nothing
            return;
        }
        // calculate the target position of the content
        // (the amount you want to move the content behind the rect till it aligns with the edge)
        // divided by the range of the content, to get the normalized position
        float normalized = (targetPos + contentHeight) / (contentHeight - viewportHeight);
        // Clamped because the margin can push the target past either end of the content.
        sr.normalizedPosition = new Vector2(0, Mathf.Clamp01(normalized));
    }
}
