// Small replacement for the outside library Sinput (not served): the buttons and axes src reads, from UnityEngine.Input
// through a table of default keys, and SinputRebinder, which gives a button a new key read from the console and, sitting
// on the rebind screen, closes that screen on Cancel.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Sinput
{
    /// <summary>Set while the rebind menu is open; SinputRebinder clears it when it is done.</summary>
    public static bool inRebindMenu;

    // The key of each button; SinputRebinder changes them.
    internal static Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>
    {
        { "Cancel", KeyCode.Escape },
        { "Toggle UI", KeyCode.H },
        { "Clear Dice", KeyCode.Delete },
        { "Re-roll", KeyCode.R },
        { "Camera Mode Toggle", KeyCode.C },
        { "Reset Camera", KeyCode.Home },
    };

    // The negative and positive key of each axis.
    static Dictionary<string, KeyCode[]> axes = new Dictionary<string, KeyCode[]>
    {
        { "Horizontal", new[] { KeyCode.A, KeyCode.D } },
        { "Vertical", new[] { KeyCode.S, KeyCode.W } },
        { "Depth", new[] { KeyCode.Q, KeyCode.E } },
        { "Look Horizontal", new[] { KeyCode.LeftArrow, KeyCode.RightArrow } },
        { "Look Vertical", new[] { KeyCode.DownArrow, KeyCode.UpArrow } },
    };

    static int mouseFrame = -1;
    static Vector3 lastMouse, mouseDelta;

    /// <summary>True only in the frame the button's key goes down.</summary>
    public static bool GetButtonDown(string buttonName)
    {
        return Input.GetKeyDown(buttons[buttonName]);
    }

    /// <summary>-1, 0 or 1 from the axis's key pair; the Look axes add the mouse's movement (0.1 a pixel) as in Unity.</summary>
    public static float GetAxis(string axisName)
    {
        KeyCode[] keys = axes[axisName];
        float value = (Input.GetKey(keys[1]) ? 1f : 0f) - (Input.GetKey(keys[0]) ? 1f : 0f);
        if (axisName == "Look Horizontal")
            value += MouseDelta().x * 0.1f;
        if (axisName == "Look Vertical")
            value += MouseDelta().y * 0.1f;
        return value;
    }

    // The mouse's movement since the previous frame, or none when it was not read in the previous frame.
    static Vector3 MouseDelta()
    {
        if (mouseFrame != Time.frameCount)
        {
            Vector3 mouse = Input.mousePosition;
            mouseDelta = mouseFrame == Time.frameCount - 1 ? new Vector3(mouse.x - lastMouse.x, mouse.y - lastMouse.y, 0f) : new Vector3(0f, 0f, 0f);
            lastMouse = mouse;
            mouseFrame = Time.frameCount;
        }
        return mouseDelta;
    }
}

namespace SinputSystems.Rebinding
{
    public class SinputRebinder : MonoBehaviour
    {
        /// <summary>The way back from the rebind screen, which the scene wires; called on Cancel while the screen is shown.</summary>
        public UnityEngine.Events.UnityEvent onClose = new UnityEngine.Events.UnityEvent();

        // Late, so that the UI, which leaves Cancel on this screen to the library, does not take the same press once it is closed.
        void LateUpdate()
        {
            if (Sinput.GetButtonDown("Cancel"))
                onClose.Invoke();
        }

        /// <summary>
        /// Asks on the console for a button's name, then for its new key (a KeyCode name such as F5), and
        /// changes the button's key. An empty or unknown answer changes nothing.
        /// </summary>
        public void OpenRebindMenu()
        {
            Sinput.inRebindMenu = true;
            Console.WriteLine("Rebind: which button? (" + string.Join(", ", Sinput.buttons.Keys) + ")");
            string button = (Console.ReadLine() ?? "").Trim();
            if (Sinput.buttons.ContainsKey(button))
            {
                Console.WriteLine("Rebind: new key for " + button + "? (a KeyCode name, now " + Sinput.buttons[button] + ")");
                KeyCode key;
                string answer = (Console.ReadLine() ?? "").Trim();
                if (Enum.TryParse(answer, true, out key) && Enum.IsDefined(typeof(KeyCode), key) && !char.IsDigit(answer[0]))
                    Sinput.buttons[button] = key;
                Console.WriteLine("Rebind: " + button + " is " + Sinput.buttons[button]);
            }
            Sinput.inRebindMenu = false;
        }
    }
}
