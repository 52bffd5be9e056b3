/*
 * Each frame, keeps a popup RectTransform inside a background rect. It first restores the size
 * recorded at Start. It then shrinks the popup in proportion to fit the background. Finally it
 * clamps the anchored position so the popup stays inside horizontally, and vertically when clampY
 * or clampYCentral is set.
 */
using UnityEngine;

public class PopupInboundsKeeper : MonoBehaviour
{
    RectTransform t;
    public RectTransform popupBG;

    Vector2 preferredSize;

    public bool clampY;
    public bool clampYCentral;

    void Start() {
        t = GetComponent<RectTransform>();
        if (popupBG == null) {
            // If no background is assigned, the parent's RectTransform is used.
            popupBG = t.parent.GetComponent<RectTransform>();
        }
        preferredSize = new Vector2(t.rect.width, t.rect.height);
    }

    void Update() {
        //Scaling Check
        if (t.rect.width != preferredSize.x || t.rect.height != preferredSize.y) {
            // Resets to the preferred size, so each frame's shrink is computed fresh from that
            // size and not from last frame's result.
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredSize.x);
            t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferredSize.y);
        }
        //Shrinkage Check
        if (t.rect.width > popupBG.rect.width || t.rect.height > popupBG.rect.height) {
            if (t.rect.width > popupBG.rect.width) {
                t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, popupBG.rect.width);
                // For example, a preferred size of 400x200 in a 300-wide background gives a factor
                // of 0.75 and a height of 150.
                float factor = popupBG.rect.width / preferredSize.x;
                t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferredSize.y * factor);
            }
            // This check sees the size after any width shrink, so the height can still be reduced
            // further.
            if (t.rect.height > popupBG.rect.height) {
                t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, popupBG.rect.height);
                float factor = popupBG.rect.height / preferredSize.y;
                t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredSize.x * factor);
            }
        }
        //Position Clamp
        Vector3 newPosition = t.anchoredPosition;
        // For example, a width of 100 in a 500-wide background limits x to the range 50 to 450.
        newPosition.x = Mathf.Clamp(newPosition.x, t.rect.width * 0.5f, popupBG.rect.width - t.rect.width * 0.5f);
        if (clampY) {
            // For example, with a height of 100 and a background 600 tall, y is limited to 50 to
            // 450 here. The central clamp gives 50 to 550, and it applies last when both flags are
            // set.
            newPosition.y = Mathf.Clamp(newPosition.y, t.rect.height * 0.5f, popupBG.rect.height - t.rect.height * 1.5f);
        }
        if (clampYCentral) {
            newPosition.y = Mathf.Clamp(newPosition.y, t.rect.height * 0.5f, popupBG.rect.height - t.rect.height * 0.5f);
        }            
        t.anchoredPosition = newPosition;
    }
}
