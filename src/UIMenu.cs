/*
 * Component holding only a public displayName string.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMenu : MonoBehaviour
{
	public string displayName;
}
