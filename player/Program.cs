// The start, doing the engine's part: loads the scenes, runs the frame loop and turns each line of
// standard input into the user's action; after each it prints the on-screen texts that changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

static class Program
{
    static void Main()
    {
        Console.Write(Player.Boot());
        string line;
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
            Console.Write(Player.Do(line));
    }
}

/// <summary>
/// The player, for the console and for tests: Boot starts the program, Do runs one input line and
/// returns the texts that changed on screen, one "ObjectName: text" a line.
/// </summary>
public static class Player
{
    static Dictionary<Object, string> shown = new Dictionary<Object, string>();

    /// <summary>Loads the loader scene and runs frames until SampleScene has run a second and settled.</summary>
    public static string Boot()
    {
        EngineHost.Reset();
        shown.Clear();
        // DiceIO puts the data folder under the desktop's Documents folder, which .NET finds only if it exists.
        Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
        Scene.Register();
        EngineHost.LoadScene("Loader");
        string loading = Texts();
        for (int i = 0; i < 100 && Object.FindObjectOfType<UIStuff>() == null; i++) EngineHost.Frame();
        Settle(60);
        return loading + Texts();
    }

    /// <summary>Runs one input line (see README), then frames (at least 10, a user's pace) until the dice have settled.</summary>
    public static string Do(string line)
    {
        string said = "";
        try { Act(line.Trim()); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        catch (Refused e) { said = "! " + e.Message + "\n"; }
        catch (Exception e) { Debug.LogError(e); }
        Settle(10);
        return said + Texts();
    }

    static void Act(string line)
    {
        string[] w = line.Split(' ');
        string rest = w.Length > 2 ? string.Join(" ", w, 2, w.Length - 2) : null;
        if (!line.StartsWith("/"))
        {
            ExpressionInput.instance.rollExpressionInputField.text = line;
            ExpressionInput.instance.RollPreset(true);
        }
        else if (w[0] == "/click") Invoke(Find(W(w, 1)), Member(w[1]), rest);
        else if (w[0] == "/press")
        {
            string mode = w.Length > 2 && (w[w.Length - 1] == "secondary" || w[w.Length - 1] == "dragup") ? w[w.Length - 1] : null;
            Press(string.Join(" ", w, 1, w.Length - (mode == null ? 1 : 2)), mode);
        }
        else if (w[0] == "/type") TypeInto(Find(W(w, 1)), Member(w[1]), rest ?? "");
        else if (w[0] == "/key")
        {
            KeyCode k;
            if (!Enum.TryParse(W(w, 1), true, out k)) throw new Refused("no key " + w[1]);
            Input.PressKey(k);
        }
        else if (w[0] == "/mouse")
        {
            Input.mousePosition = new Vector3(F(W(w, 1)), F(W(w, 2)), 0);
            Input.PressKey(KeyCode.Mouse0);
        }
        else if (w[0] == "/drag")
        {
            Vector3 a = new Vector3(F(W(w, 1)), F(W(w, 2)), 0), b = new Vector3(F(W(w, 3)), F(W(w, 4)), 0);
            Input.mousePosition = a;
            Input.SetKey(KeyCode.Mouse0, true);
            for (int i = 0; i <= 20; i++) { Input.mousePosition = Vector3.Lerp(a, b, i / 20f); EngineHost.Frame(); }
            Input.SetKey(KeyCode.Mouse0, false);
        }
        else if (w[0] == "/frames") for (int i = (int)F(W(w, 1)); i > 0 && !EngineHost.quitRequested; i--) EngineHost.Frame();
        else throw new Refused("unknown action: " + line);
    }

    // An input line the player cannot carry out (unknown action, component, handler, button).
    class Refused : Exception { public Refused(string m) : base(m) { } }

    static string W(string[] w, int i) { if (i >= w.Length) throw new Refused(w[0] + ": too few words"); return w[i]; }

    static string Member(string spec)
    {
        if (spec.IndexOf('.') < 0) throw new Refused("write Component.member: " + spec);
        return spec.Substring(spec.IndexOf('.') + 1);
    }

    static float F(string s)
    {
        float f;
        if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) throw new Refused("not a number: " + s);
        return f;
    }

    // The first active component of that class in the scene.
    static Component Find(string spec)
    {
        string className = spec.Split('.')[0];
        foreach (MonoBehaviour m in Object.FindObjectsOfType<MonoBehaviour>()) if (m.GetType().Name == className) return m;
        throw new Refused("no active " + className);
    }

    /// <summary>Calls a public handler as a button's persistent call does, with at most one argument.</summary>
    public static void Invoke(Component target, string method, string argument)
    {
        MethodInfo m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(x => x.Name == method).OrderBy(x => x.GetParameters().Length)
            .FirstOrDefault(x => x.GetParameters().Count(p => !p.HasDefaultValue) <= (argument == null ? 0 : 1) && (argument == null || x.GetParameters().Length > 0));
        if (m == null) throw new Refused("no handler " + target.GetType().Name + "." + method);
        object[] args = m.GetParameters().Select((p, i) => i == 0 && argument != null ? Arg(argument, p.ParameterType)
            : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
        m.Invoke(m.IsStatic ? null : target, args);
    }

    static object Arg(string s, System.Type t)
    {
        if (t == typeof(DieObject))
        {
            int n = int.Parse(s);
            if (n < 1 || n > DieCounter.activeDice.Count) throw new Refused("no die " + s + " on the table");
            return DieCounter.activeDice[n - 1];
        }
        if (t.IsEnum) return Enum.Parse(t, s, true);
        return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    // The top-most active button whose label (a text on it or on a child of it, or a picture's name) shows the text: the last
    // one drawn, as Unity draws later siblings on top.
    static void Press(string text, string mode)
    {
        Component b = Roots().SelectMany(r => r.GetComponentsInChildren<Component>()).Where(x => x is Button || x is BetterButton)
            .LastOrDefault(x => new[] { x.transform }.Concat(x.transform.Cast<Transform>()).Any(t => t.gameObject.activeInHierarchy
                && t.GetComponents<Graphic>().Any(g => g.enabled && ((g is Text || g is TextMeshProUGUI) && Plain(g) == text
                    || g is Image i && i.sprite != null && i.sprite.texture != null && i.sprite.texture.name == text))));
        if (b == null) throw new Refused("no button shows " + text);
        if (b is Button button) button.onClick.Invoke();
        else if (mode == "secondary") ((BetterButton)b).onSecondaryClick.Invoke();
        else if (mode == "dragup") { Input.SetKey(KeyCode.Mouse0, true); ((BetterButton)b).onDraggedUp.Invoke(); } // held until the next /mouse
        else ((BetterButton)b).onClick.Invoke();
    }

    static void TypeInto(Component c, string field, string text)
    {
        FieldInfo f = c.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        object v = f == null ? null : f.GetValue(c);
        if (v is InputField input) { input.ActivateInputField(); input.text = text; input.DeactivateInputField(); }
        else if (v is Dropdown d) { int i = d.options.FindIndex(o => o.text == text); d.value = i >= 0 ? i : int.Parse(text); }
        else if (v is Slider s) s.value = F(text);
        else if (v is Toggle t) t.isOn = text == "true" || text == "on" || text == "1";
        else throw new Refused(field + " is not an input");
    }

    // Frames until every die on the table has its final value, the roll is recorded and spoken, or a bound.
    static void Settle(int least)
    {
        for (int i = 0; i < 600 && !EngineHost.quitRequested; i++)
        {
            EngineHost.Frame();
            if (i >= least && DieDragger.framesAllSettled > 4 && DieCounter.activeDice.All(d => d == null || d.result.finalValue)
                && !Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying)) return;
        }
    }

    static IEnumerable<Transform> Roots() { return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null); }

    static string Plain(Component g)
    {
        string s = g is Text t ? t.text : g is InputField f ? f.text : ((TMP_Text)g).text;
        // Only rich-text tags go (a name after < or </, or <#colour>, as TextMeshPro reads them); what <noparse> encloses stays.
        return string.Concat(Regex.Split(s, "<noparse>(.*?)</noparse>", RegexOptions.Singleline)
            .Select((p, i) => i % 2 == 1 ? p : Regex.Replace(p, "</?[A-Za-z#][^<>]*>", ""))).Trim();
    }

    /// <summary>The active UI texts (Text, TextMeshProUGUI, an input field's text) that changed since the last call.</summary>
    public static string Texts()
    {
        StringBuilder sb = new StringBuilder();
        Dictionary<Object, string> now = new Dictionary<Object, string>();
        foreach (Transform root in Roots())
            foreach (Behaviour g in root.GetComponentsInChildren<Behaviour>())
            {
                if (!g.enabled || !(g is Text || g is TextMeshProUGUI || g is InputField)) continue;
                string s = Plain(g), old;
                bool was = shown.TryGetValue(g, out old);
                if (s == "" && !was) continue;
                now[g] = s;
                if (!was || old != s) sb.Append(g.name).Append(": ").Append(s).Append('\n');
            }
        shown = now;
        return sb.ToString();
    }
}
