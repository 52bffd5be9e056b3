/*
 * Sets a GridLayoutGroup's cell width so whole columns fill the screen width; this runs on start
 * and again whenever UIStuff reports a display size change.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridResizer : MonoBehaviour
{
    GridLayoutGroup grid;
    public float targetWidth = 300;
    public float minWidth = 150;

    public bool squareElements;

    void Start()
    {
        grid = GetComponent<GridLayoutGroup>();
        Resize();

        UIStuff.instance.displaySizeChange.AddListener(() =>
        {
            Resize();
        });
    }

    void Resize()
    {
        // Example: Screen.width 1300 and scale factor 2 give (1300-20)/2 = 640 units; with
        // targetWidth 300 and spacing 10 that is floor(640/310) = 2 columns of 320, clamped to
        // 150..640, minus 11 = 309.
        float startingElementsCount = Mathf.Floor(((Screen.width - 20f) / UIStuff.instance.canvasScaler.scaleFactor) / (targetWidth + grid.spacing.x));
        float startingWidth = ((Screen.width - 20f) / UIStuff.instance.canvasScaler.scaleFactor) / startingElementsCount;
        startingWidth = Mathf.Max(startingWidth, minWidth);
        startingWidth = Mathf.Min(startingWidth, (Screen.width - 20f) / UIStuff.instance.canvasScaler.scaleFactor);
        startingWidth -= (grid.spacing.x + 1f);


        Vector2 cellsize = new Vector2(startingWidth, grid.cellSize.y);
        if(squareElements)
        {
            cellsize.y = cellsize.x;
        }

        grid.cellSize = cellsize;
    }
}
