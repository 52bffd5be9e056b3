using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "moveToBag" screen: lists every bag under the dice folder, the top folder included, and
/// moves the chosen die, saved roll or bag there. UIStuff shows the screen before BeginMove fills
/// it.
/// </summary>
public class MoveToBag : MonoBehaviour
{
    static MoveToBag _instance;
    public static MoveToBag instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<MoveToBag>().GetComponent<MoveToBag>();
            return _instance;
        }
    }

    public static Die currentMoveDie;
    public static int currentMoveRoll = -1;

    public GameObject bagButtonPrefab;
    public Transform bagButtonHolder;

    string movePath = "";
    DiceBrowser.HotbarItemType moveType = DiceBrowser.HotbarItemType.None;

    public static void BeginMove(string fullPath, DiceBrowser.HotbarItemType type)
    {
        instance.movePath = fullPath;
        instance.moveType = type;
        instance.ListBags();
    }

    void ListBags()
    {
        foreach (Transform child in bagButtonHolder)
            Destroy(child.gameObject);

        // Targets are full folder paths without a trailing slash, or diceDataPath itself for the
        // top folder, as the DiceIO movers expect.
        List<string> bagPaths = new List<string>();
        foreach (string dir in Directory.GetDirectories(DiceIO.diceDataPath, "*", SearchOption.AllDirectories))
            bagPaths.Add(DiceIO.diceDataPath + dir.Substring(DiceIO.diceDataPath.Length).Replace('\\', '/'));
        bagPaths.Sort(new Comparison<string>(HelperFuncs.AlphanumericSort));
        bagPaths.Insert(0, DiceIO.diceDataPath);

        for (int i = 0; i < bagPaths.Count; i++)
        {
            string target = bagPaths[i];

            // A bag cannot move into itself or into one of its own subfolders.
            if (moveType == DiceBrowser.HotbarItemType.Bag && (target == movePath || target.StartsWith(movePath + "/")))
                continue;

            Transform newButton = Instantiate(bagButtonPrefab).transform;
            newButton.SetParent(bagButtonHolder, false);
            newButton.GetComponentInChildren<Text>().text = "/" + target.Substring(DiceIO.diceDataPath.Length);
            newButton.GetComponent<Button>().onClick.AddListener(() => { MoveTo(target); });
        }
    }

    void MoveTo(string target)
    {
        if (moveType == DiceBrowser.HotbarItemType.Die)
            DiceIO.MoveDie(movePath, target, currentMoveDie);
        else if (moveType == DiceBrowser.HotbarItemType.Roll)
            DiceIO.MoveRoll(movePath, target, currentMoveRoll);
        else if (moveType == DiceBrowser.HotbarItemType.Bag)
            DiceIO.MoveBag(movePath, target);

        UIStuff.ShowMenu("main");
        DiceBrowser.instance.UpdateUI();
    }

    public void CancelMove()
    {
        UIStuff.ShowMenu("main");
    }
}
