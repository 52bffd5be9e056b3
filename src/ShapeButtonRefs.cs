/*
 * Holds one shape button's labels, icon and marker objects for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShapeButtonRefs : MonoBehaviour
{
    public Text buttonText;
    public Text faceCountText;
    public Text ratingText;
    public Image icon;

    public GameObject markerHolder;
    public GameObject impossibleMarker, anisohedralMarker;
}
