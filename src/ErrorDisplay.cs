/*
 * Queues error messages in two parallel static lists and shows all of them in one text component
 * each frame. The oldest message is removed once its two-second timer runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using SimpleJSON;
using TMPro;

public class ErrorDisplay : MonoBehaviour
{
    static ErrorDisplay _instance;
    /// <summary>
    /// Found by a scene search on first use and cached in _instance.
    /// </summary>
    public static ErrorDisplay instance { get
        {
            if(_instance == null)
                _instance = FindObjectOfType<ErrorDisplay>().GetComponent<ErrorDisplay>();
            return _instance;
        } }

    public static List<string> errors = new List<string>();
    /// <summary>
    /// Seconds left for each message in errors, index for index. ShowError and ErrorDisplayUpdate
    /// add to and remove from both lists together.
    /// </summary>
    public static List<float> errorTimes = new List<float>();

    public UnityEngine.UI.Text errorText;

    public static void ShowError(string e)
    {
        errors.Add(e);
        errorTimes.Add(2f);
    }

    void Awake()
    {
        errorText.enabled = false;
    }
    
    void Update()
    {
        ErrorDisplayUpdate();
    }

    static void ErrorDisplayUpdate()
    {
        if (errors.Count > 0)
        {
            instance.errorText.enabled = true;
            instance.errorText.text = "";
            for (int i = 0; i < errors.Count; i++)
            {
                instance.errorText.text += errors[i] + "\n";
            }
            // Only the oldest timer counts down, so messages expire one after another: three shown
            // in the same frame vanish at about 2, 4 and 6 seconds.
            errorTimes[0] -= Time.deltaTime;
            if (errorTimes[0] < 0)
            {
                errors.RemoveAt(0);
                errorTimes.RemoveAt(0);
                if (errors.Count <= 0)
                {
                    instance.errorText.enabled = false;
                }
            }
        }
    }
}
