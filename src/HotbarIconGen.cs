/*
 * Renders dice and shape icons into sprites with an off-screen camera, spreading the work over
 * frames. Dice go into two parallel lists that Update drains. Shape icons go into a separate
 * queue, which RenderShapeIcon fills and RenderShapeIcons drains when called. Both paths end in
 * RenderIcon, which builds a temporary mesh under this transform, renders it to the camera's
 * RenderTexture, crops the result to a square around the visible pixels and caches the sprite on
 * the Die.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HotbarIconGen : MonoBehaviour
{
    static HotbarIconGen _instance;
    /// <summary>
    /// The first lookup result is cached in _instance for later calls.
    /// </summary>
    public static HotbarIconGen instance //used for DestroyOnLoad singleton
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<HotbarIconGen>().GetComponent<HotbarIconGen>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Parallel to diceToRender: index i of each list belongs together, so entries must be added
    /// and removed in pairs.
    /// </summary>
    public List<Image> iconsToRender = new List<Image>();
    public List<Die> diceToRender = new List<Die>();

    /// <summary>
    /// Counted down once before the first batch; it is never reset, so later batches start without
    /// delay.
    /// </summary>
    private int skipframes = 2;



    //queue of shape icon gen objects
    private List<int> shapeIconIndices;
    private List<Image> shapeIconImages;

    //stuff to actually generate shape icons
    public Material shapeIconMat;
    public Material shapeIconFrameMat;
    public GameObject shapeIconLighting;

    private GameObject currentDieShapeRenderer;
    private GameObject currentDieShapeFrameRenderer;
    private GameObject currentDieShapeBGRenderer;

    public Camera iconRenderCam;
    private RenderTexture rt;
    private Texture2D tex;
    private Transform shapeHolder;

    public Material transparentBGMat;


    private void Update()
    {
        if (iconsToRender.Count > 0)
        {
            if (skipframes > 0)
            {
                skipframes--;
            }
            else
            {
                // At most 5 renders per frame, or 2 on mobile. Dice that already carry an
                // iconSprite are assigned without spending from this budget.
                int amount = 5;

                if (GlobalStuff.IsMobile())
                {
                    amount = 2;
                }

                while (amount > 0 && iconsToRender.Count > 0)
                {
                    if (diceToRender[0].iconSprite != null)
                    {
                        iconsToRender[0].sprite = diceToRender[0].iconSprite;
                        iconsToRender[0].color = Color.white;
                        iconsToRender.RemoveAt(0);
                        diceToRender.RemoveAt(0);
                    }
                    else
                    {
                        iconsToRender[0].sprite = RenderIcon(diceToRender[0]);
                        iconsToRender[0].color = Color.white;
                        iconsToRender.RemoveAt(0);
                        diceToRender.RemoveAt(0);
                        amount--;
                    }
                }
            }
        }
    }

    public void RenderShapeIcons()
    {
        if (shapeIconIndices != null)
        {
            if (shapeIconIndices.Count > 0)
            {
                // Drops entries whose target Image has been destroyed, stepping i back so the
                // entry that shifts into place is not skipped.
                for (int i = 0; i < shapeIconImages.Count; i++)
                {
                    if (shapeIconImages[i] == null)
                    {
                        shapeIconIndices.RemoveAt(i);
                        shapeIconImages.RemoveAt(i);
                        i--;
                    }
                }

                if (shapeIconIndices.Count <= 0)
                    return;

                // Waits while the first target is inactive, leaving the queue untouched for a
                // later call.
                if (shapeIconImages[0].gameObject.activeInHierarchy == false)
                    return;

                // Up to 3 shape icons per call, or 2 on mobile.
                int reps = 3;
                if (GlobalStuff.IsMobile())
                {
                    reps = 2;
                }


                for (int i = 0; i < reps && shapeIconIndices.Count > 0; i++)
                {
                    RenderShapeIconNow();
                }
            }
        }
    }

    public void ClearQueuedShapeIcons()
    {
        shapeIconIndices = new List<int>();
        shapeIconImages = new List<Image>();
    }


    /// <summary>
    /// Only queues the icon; nothing renders until RenderShapeIcons is called.
    /// </summary>
    public void RenderShapeIcon(int shapeIndex, Image targetImage)
    {
        if (shapeIconIndices == null || shapeIconImages == null)
        {
            ClearQueuedShapeIcons();
        }

        shapeIconIndices.Add(shapeIndex);
        shapeIconImages.Add(targetImage);
    }

    /// <summary>
    /// Renders the head of the shape queue with a plain standard-shader die. It stores the sprite
    /// in DieImages.instance.renderedShapeIcons at that shape index and shows it on the target
    /// Image. The head is dequeued even if rendering throws, so one failing shape cannot stall the
    /// queue.
    /// </summary>
    private void RenderShapeIconNow()
    {
        Die die = ScriptableObject.CreateInstance<Die>();
        die.useSharpEdgeModel = false;
        die.surface_shader = DieShaderType.Standard;
        die.diePrefab = ShapeList.shapes[shapeIconIndices[0]].gameObject;

        try
        {
            DieImages.instance.renderedShapeIcons[shapeIconIndices[0]] = RenderIcon(die, true);
            shapeIconImages[0].sprite = DieImages.instance.renderedShapeIcons[shapeIconIndices[0]];
        }
        catch (Exception e)
        {
            Debug.Log("Error making/checking folder: " + e.Message);
            ErrorDisplay.ShowError("Error making/checking folder: " + e.Message);
        }


        shapeIconIndices.RemoveAt(0);
        shapeIconImages.RemoveAt(0);
    }


    public Sprite RenderIcon(Die die, bool shapeIcon = false)
    {
        // Shape icons use their own lighting, with the tray light and reflection probe switched
        // off for the render and restored at the end.
        shapeIconLighting.SetActive(shapeIcon);

        if (shapeIcon)
        {
            DiceTray.instance.light.gameObject.SetActive(false);
            DiceTray.instance.reflectionProbe.gameObject.SetActive(false);
        }



        DieShape ds = die.diePrefab.GetComponent<DieShape>();



        //instantiate default die shape


        currentDieShapeRenderer = Instantiate(ds.dieMeshFilter.gameObject);

        currentDieShapeRenderer.layer = 29;

        if (die.useSharpEdgeModel)
        {
            currentDieShapeRenderer.GetComponent<MeshFilter>().mesh = ds.sharpEdgeModel;
        }




        //set rotation to match die shape
        Transform oldParent = transform.parent;
        // Detaching and zeroing this transform makes the holder's rotation below relative to world
        // axes. The original parent and local pose are restored once the mesh is attached.
        transform.parent = null;
        transform.position = Vector3.zero;
        transform.eulerAngles = Vector3.zero;


        if (shapeHolder == null)
        {
            shapeHolder = new GameObject().transform;
            shapeHolder.parent = transform;
        }

        shapeHolder.localPosition = Vector3.zero;
        shapeHolder.localEulerAngles = die.diePrefab.transform.eulerAngles;
        // Starts from the prefab's rotation and turns it a further -161.8 degrees about world Y.
        shapeHolder.Rotate(new Vector3(0, -161.8f, 0), Space.World);
        // Stretch keeps the largest dimension at 1: a stretch of 0.5 gives a scale of (1, 1, 0.5),
        // and a stretch of 2 gives (0.5, 0.5, 1).
        if (die.stretch <= 1f)
        {
            shapeHolder.localScale = new Vector3(1f, 1f, die.stretch);
        }
        else
        {
            shapeHolder.localScale = new Vector3(1f / die.stretch, 1f/die.stretch, 1f);
        }


        currentDieShapeRenderer.transform.SetParent(shapeHolder);

        currentDieShapeRenderer.transform.localPosition = Vector3.zero;
        currentDieShapeRenderer.transform.localScale = Vector3.one * ds.iconSizeMultiplier;
        currentDieShapeRenderer.transform.localEulerAngles = ds.dieMeshFilter.transform.localEulerAngles;

        transform.parent = oldParent;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;



        if (shapeIcon)
        {
            currentDieShapeRenderer.GetComponent<Renderer>().material = shapeIconMat;
        }
        else
        {
            if (die.cachedMaterial == null)
            {
                die.CacheMaterial();
            }

            currentDieShapeRenderer.GetComponent<Renderer>().material = die.cachedMaterial;
        }



        // Clear dice get a second copy, placed 5 units further along this transform's forward axis
        // and drawn with transparentBGMat.
        if (die.surface_shader == DieShaderType.Clear)
        {

            //instantiate default die shape
            currentDieShapeBGRenderer = Instantiate(ds.dieMeshFilter.gameObject);

            currentDieShapeBGRenderer.layer = 29;

            if (die.useSharpEdgeModel)
            {
                currentDieShapeBGRenderer.GetComponent<MeshFilter>().mesh = ds.sharpEdgeModel;
            }

            currentDieShapeBGRenderer.transform.parent = currentDieShapeRenderer.transform.parent;

            currentDieShapeBGRenderer.transform.localPosition = currentDieShapeRenderer.transform.localPosition;
            currentDieShapeBGRenderer.transform.position += transform.forward * 5;
            currentDieShapeBGRenderer.transform.localEulerAngles = currentDieShapeRenderer.transform.localEulerAngles;
            currentDieShapeBGRenderer.transform.localScale = currentDieShapeRenderer.transform.localScale;

            currentDieShapeBGRenderer.GetComponent<Renderer>().material = transparentBGMat;
        }



        //instantiate frame
        if (ds.secondaryDieMeshFilter != null)
        {
            currentDieShapeFrameRenderer = Instantiate(ds.secondaryDieMeshFilter.gameObject);

            currentDieShapeFrameRenderer.layer = 29;

            if (die.useSharpEdgeModel)
            {
                currentDieShapeFrameRenderer.GetComponent<MeshFilter>().mesh = ds.secondarySharpEdgeModel;
            }

            // Die icons colour the frame to match the die or with the chosen secondary material;
            // shape icons use the fixed frame material.
            if (!shapeIcon)
            {
                if (die.frameMat == DieFrameMaterial.Match)
                {
                    currentDieShapeFrameRenderer.GetComponent<Renderer>().material = die.cachedMaterial;
                }
                else
                {
                    currentDieShapeFrameRenderer.GetComponent<Renderer>().material = DiceShaders.GetSecondaryMat((int)die.frameMat);
                }
            }
            else
            {
                currentDieShapeFrameRenderer.GetComponent<Renderer>().material = shapeIconFrameMat;
            }

            currentDieShapeFrameRenderer.SetActive(true);
            // Parented under the main renderer, so destroying that renderer also destroys the
            // frame.
            currentDieShapeFrameRenderer.transform.parent = currentDieShapeRenderer.transform;
            currentDieShapeFrameRenderer.transform.localPosition = currentDieShapeRenderer.transform.localPosition;
            currentDieShapeFrameRenderer.transform.localEulerAngles = currentDieShapeRenderer.transform.localEulerAngles;
            currentDieShapeFrameRenderer.transform.localScale = Vector3.one;
        }
        else
        {
            if (currentDieShapeFrameRenderer)
            {
                currentDieShapeFrameRenderer.SetActive(false);
            }
        }



        iconRenderCam.enabled = true;

        // The size is fixed on the first render only: 256 on desktop and iOS, 128 on other mobile
        // platforms. The camera's own target texture is the one resized, so later renders use that
        // size too.
        if (rt == null)
        {
            rt = iconRenderCam.targetTexture;
            if (!GlobalStuff.IsMobile() || GlobalStuff.isIOS)
            {
                rt.width = 256;
                rt.height = 256;
            }
            else
            {
                rt.width = 128;
                rt.height = 128;
            }

        }

        RenderTexture.active = rt;
        // A new texture is created on every call, and each resulting sprite keeps its own.
        tex = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
        iconRenderCam.Render();
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        RenderTexture.active = null;
        iconRenderCam.enabled = false;

        // Finds the bounding box of pixels with alpha above 0.01.
        int minX = tex.width;
        int minY = tex.height;
        int maxX = 0;
        int maxY = 0;

        for (int x = 0; x < tex.width; x++)
        {
            for (int y = 0; y < tex.height; y++)
            {
                if (tex.GetPixel(x, y).a > 0.01f)
                {
                    minX = Mathf.Min(minX, x);
                    minY = Mathf.Min(minY, y);
                    maxX = Mathf.Max(maxX, x);
                    maxY = Mathf.Max(maxY, y);
                }
            }
        }

        int targW = maxX - minX;
        int targH = maxY - minY;
        tex.Apply();

        // Pads the shorter side to make a square centred on the content. A 100 by 140 box gives a
        // size of 140 and an xOff of 20, so the crop starts 20 pixels left of minX.
        int size = Mathf.Max(targW, targH);

        int xOff = 0;
        int yOff = 0;

        if (targW < targH)
        {
            xOff = (size - targW) / 2;
        }
        else if (targH < targW)
        {
            yOff = (size - targH) / 2;
        }

        //only run if they are negative / larger than image size
        if (minX - xOff < 0) minX -= minX - xOff;
        if (minY - yOff < 0) minY -= minY - yOff;
        if (minX - xOff + size > tex.width) minX -= minX - xOff + size - tex.width;
        if (minY - yOff + size > tex.height) minY -= minY - yOff + size - tex.height;


        // Destroy takes effect at the end of the frame, so the mesh is first moved 50 units up to
        // keep it out of later renders made in the same frame.
        currentDieShapeRenderer.transform.position += Vector3.up * 50;
        if (currentDieShapeBGRenderer != null)
        {
            currentDieShapeBGRenderer.transform.position += Vector3.up * 50;
        }
        Destroy(currentDieShapeRenderer);
        if (currentDieShapeBGRenderer != null)
        {
            Destroy(currentDieShapeBGRenderer);
        }


        //return the Sprite
        Sprite spr = Sprite.Create(tex, new Rect(minX - xOff, minY - yOff, size, size), Vector2.zero);

        // Caching the sprite on the die lets Update reuse it without rendering again.
        die.iconSprite = spr;

        shapeIconLighting.SetActive(false);

        if (shapeIcon)
        {
            DiceTray.instance.light.gameObject.SetActive(true);
            DiceTray.instance.reflectionProbe.gameObject.SetActive(true);
        }

        return spr;
    }
}
