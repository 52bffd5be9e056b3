// The start, doing the engine's part: builds the scenes the game's scripts expect (the loader and
// "SampleScene"), their inspector references, the prefabs and the Resources assets. Art is blank:
// meshes, materials, textures, sounds and fonts are named placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Object = UnityEngine.Object;

/// <summary>
/// Register hooks the two scene builders into EngineHost and builds the die shapes at once. Each
/// builder then makes objects through New, UI and Prefab, which collect them in the pending lists,
/// and ends with Finish, which wakes them. The shapes array is built once and shared by the preset
/// dice, ShapeList and the die editor's shape sets.
/// </summary>
static class Scene
{
    /// <summary>
    /// Objects made since the last Finish: roots wait inactive to be woken, prefabs wait to be
    /// handed to EngineHost.MakePrefab. Finish empties both, so each builder starts with empty
    /// lists.
    /// </summary>
    static List<GameObject> roots = new List<GameObject>(), prefabs = new List<GameObject>();
    /// <summary>
    /// The die shape prefabs in BuildShapes' list order. Register's preset loop, ShapeList and Set
    /// search it, so BuildShapes must have run first.
    /// </summary>
    static GameObject[] shapes;

    /// <summary>
    /// Player.Boot calls this before loading the loader. The scene builders run only when their
    /// scene loads, but the shapes and the default dice and rolls in the "DefaultDiceAndRolls"
    /// folder are made here, once per call.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("Loader", BuildLoader);
        EngineHost.RegisterScene("SampleScene", BuildSample);
        // Must precede the preset loop, whose Array.Find searches shapes; its own Finish also
        // leaves the pending lists empty for the scene builders.
        BuildShapes();
        int[] presets = { 4, 6, 8, 10, 12, 20 };
        foreach (int n in presets)
        {
            Die d = ScriptableObject.CreateInstance<Die>();
            // Array.Find takes the first shape with that face count, and the list puts the
            // preferred shape first: 4 gets "d4" rather than "d4_barrel", 6 gets "d6" rather than
            // "d6_rounded".
            d.Init(Array.Find(shapes, s => s.GetComponent<DieShape>().modelFaceCount == n), n, false);
            // The asset's name and its file path both follow the label, e.g. a label "d6" gives
            // the path "d6.xml".
            d.name = d.label;
            d.localPath = d.label + ".xml";
            Resources.Register("DefaultDiceAndRolls", d);
        }
        foreach (string e in new[] { "2d6", "d20+5", "4d6L" })
        {
            SavedRoll r = ScriptableObject.CreateInstance<SavedRoll>();
            // One string serves as name, label and expression, e.g. "4d6L" for all three and
            // "4d6L.xml" for the path.
            r.name = r.label = r.expression = e;
            r.localPath = e + ".xml";
            Resources.Register("DefaultDiceAndRolls", r);
        }
    }

    // ---------- objects ----------

    // A new object; a root starts inactive so that nothing wakes before the scene is wired.
    static GameObject New(string name, Transform parent, bool rect = true)
    {
        // UI objects get a RectTransform; physical objects such as dice, cameras and the tray pass
        // false and keep a plain Transform.
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // With worldPositionStays false the child keeps its local values. A child inherits its
        // root's inactive state, so a whole hierarchy wakes only when Finish activates the root.
        if (parent != null) go.transform.SetParent(parent, false);
        else { go.SetActive(false); roots.Add(go); }
        return go;
    }

    /// <summary>
    /// The parent may be a GameObject or any component (see T); components are added in argument
    /// order. A null parent makes the object a new pending root.
    /// </summary>
    static GameObject UI(string name, Object parent, params Type[] comps)
    {
        GameObject go = New(name, T(parent));
        foreach (Type t in comps) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// Moved from roots to prefabs, so Finish hands it to EngineHost.MakePrefab instead of waking
    /// it in the scene.
    /// </summary>
    static GameObject Prefab(string name, bool rect = true)
    {
        GameObject go = New(name, null, rect);
        roots.Remove(go);
        prefabs.Add(go);
        return go;
    }

    /// <summary>
    /// Takes a GameObject or a component and lets null through as null; any other Object type fails
    /// the cast.
    /// </summary>
    static Transform T(Object o) { return o == null ? null : o is GameObject g ? g.transform : ((Component)o).transform; }
    /// <summary>
    /// The cast holds only for objects made with a RectTransform, i.e. New's rect left true.
    /// </summary>
    static RectTransform R(Object o) { return (RectTransform)T(o); }
    static void Put(Object o, Object parent) { T(o).SetParent(T(parent), false); }
    /// <summary>
    /// Hides screens and windows the code shows later; used after a hierarchy is built, while its
    /// root is still inactive.
    /// </summary>
    static void Off(params Object[] os) { foreach (Object o in os) T(o).gameObject.SetActive(false); }

    /// <summary>
    /// The text sits on a child named "Label", the place Player.Press searches besides the button
    /// itself.
    /// </summary>
    static Text Label(Object parent, string text)
    {
        Text t = UI("Label", parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    // A button the scene wires to a handler (a persistent call).
    static Text Btn(Object parent, string text, Component target, string method, string argument = null, bool better = false)
    {
        // The object is named after its text. BetterButton is chosen where secondary clicks and
        // drag-up events are needed, as Player.Press uses them.
        GameObject go = UI(text, parent, better ? typeof(BetterButton) : typeof(Button));
        // The handler is hooked only when the PersistentCall wakes in Finish. The returned Text
        // lets the caller keep the label, as the popup dialogue does for Confirm and Cancel.
        Wire(go.GetComponent(better ? typeof(BetterButton) : typeof(Button)), target, method, argument);
        return Label(go, text);
    }

    static void Wire(Component control, Component target, string method, string argument = null)
    {
        // The call lives on the control's own object, so an Instantiate of a prefab row copies it
        // with the row.
        PersistentCall p = control.gameObject.AddComponent<PersistentCall>();
        p.control = control; p.target = target; p.method = method; p.argument = argument;
    }

    // Scene roots wake in order; prefabs leave the scene.
    static void Finish()
    {
        // Each prefab goes to EngineHost.MakePrefab before it is set active.
        foreach (GameObject p in prefabs) { EngineHost.MakePrefab(p); p.SetActive(true); }
        // Roots wake in the order New made them; in SampleScene the canvas with UIStuff comes
        // first and the single components follow in their list order.
        foreach (GameObject r in roots) r.SetActive(true);
        // Without this a later builder's Finish would wake or register this scene's objects again.
        roots.Clear(); prefabs.Clear();
    }

    // ---------- the plainest objects for the references a scene would set ----------

    static void Fill(Component c, Transform under)
    {
        // Walks from the component's own class up to, but not into, MonoBehaviour or Behaviour,
        // taking only fields declared at each level so no inherited field is visited twice.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Keeps just the fields Unity would serialize: public or [SerializeField], and not
                // readonly or [NonSerialized].
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                Type ft = f.FieldType;
                // et is the element type of an array or a List<T>, else null; other collection
                // types are treated as single values.
                Type et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                object v = f.GetValue(c);
                if (et != null)
                {
                    // A collection that already has items is left as set, so references the
                    // builder set by hand survive, and Fill may run again on the same component.
                    if (v != null && ((ICollection)v).Count > 0) continue;
                    bool obj = typeof(Object).IsAssignableFrom(et);
                    // For Object elements a one-element array or a list with one made item; other
                    // element types, e.g. an int array, get an empty one. A Button[] field
                    // "buttons" thus becomes one Button named "buttons" under the given parent.
                    IList list = ft.IsArray ? Array.CreateInstance(et, obj ? 1 : 0) : (IList)Activator.CreateInstance(ft);
                    if (obj && ft.IsArray) list[0] = Make(et, f.Name, under);
                    else if (obj) list.Add(Make(et, f.Name, under));
                    f.SetValue(c, list);
                }
                else if (typeof(Object).IsAssignableFrom(ft)) { if ((Object)v == null) f.SetValue(c, Make(ft, f.Name, under)); }
                else if (v == null && ft == typeof(string)) f.SetValue(c, "");
                else if (v == null && ft.IsDefined(typeof(SerializableAttribute), false) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
            }
        // After the generic pass has made the panel's pictures, texts and toggle as children of
        // it, each colour swatch gets its own button and the pictures and texts move under it.
        if (c is NewColorPanel p)
        {
            // Each colour swatch is a button that opens the picker for its colour and shows its name; the code shows and hides
            // the swatch through the picture's parent.
            GameObject a = UI("colorA", p, typeof(Button)), b = UI("colorB", p, typeof(Button));
            Put(p.colorAimg, a); Put(p.colorAText, a); Put(p.colorBimg, b); Put(p.colorBText, b);
            // The argument strings reach OpenSelector through Player.Invoke, which converts them
            // to the handler's parameter type.
            Wire(a.GetComponent<Button>(), p, "OpenSelector", "true"); Wire(b.GetComponent<Button>(), p, "OpenSelector", "false");
            // The toggle made by the generic pass calls ToggleTwoColor on each change of its
            // value.
            Wire(p.toggle, p, "ToggleTwoColor");
        }
    }

    // A colour panel's own name, shown on its swatches as the code's defaults are ("die Color", "die Color A", "die Color B").
    static void Names(NewColorPanel p, string name) { p.colorName = name; p.colorAName = name + " A"; p.colorBName = name + " B"; }

    // Puts controls inside the panels the code shows and hides: "panel:control,control ...".
    static void Nest(Component c, string layout)
    {
        // Each space-separated entry "panel:controls" moves every listed control under the panel,
        // e.g. both range inputs under panel_valueRange, so hiding the panel hides them too.
        foreach (string[] p in Pairs(layout))
            foreach (string control in p[1].Split(',')) Put(Field(c, control), Field(c, p[0]));
    }

    // Wires controls (fields of the component) to its handlers: "control,control:Handler ...".
    static void Wires(Component c, string layout)
    {
        // Each entry "controls:Handler" wires every listed control to that handler without an
        // argument, e.g. the four colour sliders to SlidersChanged on each value change.
        foreach (string[] p in Pairs(layout))
            foreach (string control in p[0].Split(',')) Wire((Component)Field(c, control), c, p[1]);
    }

    /// <summary>
    /// Entries are split on single spaces and each on its colon, with no trimming, so a layout must
    /// use one space between entries.
    /// </summary>
    static IEnumerable<string[]> Pairs(string layout) { foreach (string e in layout.Split(' ')) yield return e.Split(':'); }
    /// <summary>
    /// GetField without binding flags finds only public instance fields, so every name in a layout
    /// must be a public field.
    /// </summary>
    static Object Field(Component c, string name) { return (Object)c.GetType().GetField(name).GetValue(c); }

    /// <summary>
    /// The plainest object for a reference of type t, named after the field. A GameObject field
    /// whose name contains "prefab" in any case, e.g. "rowPrefab", becomes a prefab; any other
    /// becomes a child of the given parent.
    /// </summary>
    static object Make(Type t, string name, Transform under)
    {
        if (t == typeof(GameObject)) return name.ToLower().Contains("prefab") ? Prefab(name) : UI(name, under);
        // A Transform reference is also given a RectTransform object, made as a UI child.
        if (t == typeof(Transform) || t == typeof(RectTransform)) return UI(name, under).transform;
        if (typeof(Component).IsAssignableFrom(t))
        {
            // Only types in the namespace "UnityEngine" itself, such as Camera or Collider, get a
            // plain Transform; UnityEngine.UI, TextMeshPro and the game's own components get a
            // RectTransform.
            Component comp = New(name, under, t.Namespace != "UnityEngine").AddComponent(t);
            // Components from other assemblies than UnityEngine.Object's are filled in turn, under
            // their own object, so references nested in them get objects too.
            if (t.Assembly != typeof(Object).Assembly) Fill(comp, comp.transform);
            return comp;
        }
        // Any other type becomes a bare asset.
        return Asset(t, name);
    }

    static Object Asset(Type t, string name)
    {
        // Blank assets: 64×64 textures and sprites, a 256×256 render texture with a 24-bit depth
        // buffer, and a clip of 300 one-channel samples at 1000 Hz, which lasts 0.3 s. Shaders are
        // looked up by the given name; other types are created through their constructor,
        // non-public ones included.
        Object o = t == typeof(Material) ? new Material(Shader.Find("Standard"))
            : t == typeof(Texture2D) || t == typeof(Texture) ? new Texture2D(64, 64)
            : t == typeof(Sprite) ? Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero)
            : t == typeof(RenderTexture) ? new RenderTexture(256, 256, 24)
            : t == typeof(AudioClip) ? AudioClip.Create(name, 300, 1, 1000, false)
            : t == typeof(TextAsset) ? new TextAsset("Dice models, sounds and pictures: placeholders.")
            : t == typeof(Shader) ? Shader.Find(name)
            : typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t)
            : (Object)Activator.CreateInstance(t, true);
        // The name is what code that looks art up by name compares against.
        o.name = name;
        return o;
    }

    static T[] Assets<T>(params string[] names) where T : Object
    {
        // One asset per name in order; a null name leaves a null entry, which keeps the later
        // entries at their positions, as with the first normal texture.
        return Array.ConvertAll(names, n => n == null ? null : (T)Asset(typeof(T), n));
    }

    // ---------- the loader scene ----------

    static void BuildLoader()
    {
        // The loader's canvas holds the loading text that Player.Boot prints right after loading
        // this scene.
        GameObject canvas = New("Canvas", null);
        TextMeshProUGUI text = UI("LoadingText", canvas, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // LoadSceneScript sits on its own root with the text as its texty reference; both wake
        // together in Finish.
        New("LoadScene", null).AddComponent<LoadSceneScript>().texty = text;
        Finish();
    }

    // ---------- die shapes (prefabs that live across scenes) ----------

    static void BuildShapes()
    {
        // object name, face count, shape, category; ordered by face count, preferred shape first.
        string[] list = { "Skull 1 Skull Novelty", "d2c 2 Coin Coins", "d4 4 Tetrahedron Platonic", "d4_barrel 4 4-sided_Barrel Barrels",
            "d5b 5 5-sided_Barrel Barrels", "d6 6 Cube Platonic", "d6_rounded 6 Smoothed_Cube Cubes", "d8 8 Octahedron Platonic",
            "d10 10 Pentagonal_Trapezohedron Bipyramids_&_Trapezohedra", "d12 12 Dodecahedron Platonic", "d20 20 Icosahedron Platonic" };
        // Index i of shapes matches entry i of the list.
        shapes = new GameObject[list.Length];
        for (int i = 0; i < list.Length; i++)
        {
            // Words: object name, face count, shape, category, with underscores for spaces, e.g.
            // "d10 10 Pentagonal_Trapezohedron Bipyramids_&_Trapezohedra" gives the shape
            // "Pentagonal Trapezohedron" and the category "Bipyramids & Trapezohedra".
            string[] w = list[i].Split(' ');
            int n = int.Parse(w[1]);
            // Plain Transform: a die is a physical object, not UI.
            GameObject go = Prefab(w[0], false);
            go.AddComponent<Rigidbody>();
            go.AddComponent<Collider>();
            DieShape s = go.AddComponent<DieShape>();
            s.modelFaceCount = n;
            s.shape = w[2].Replace('_', ' ');
            s.shapeCategory = w[3].Replace('_', ' ');
            // Mesh names come from the object name, e.g. "d6 sharp" and "d6"; the filter starts
            // with the normal model.
            s.sharpEdgeModel = (Mesh)Asset(typeof(Mesh), w[0] + " sharp");
            s.normalModel = (Mesh)Asset(typeof(Mesh), w[0]);
            s.dieMeshFilter = New("Model", go.transform, false).AddComponent<MeshFilter>();
            s.dieMeshFilter.sharedMesh = s.normalModel;
            s.dieMeshFilter.gameObject.AddComponent<MeshRenderer>();
            // A second model for the frame, whose material the die designer picks (DieFrameMaterial).
            s.secondarySharpEdgeModel = (Mesh)Asset(typeof(Mesh), w[0] + " frame sharp");
            s.secondaryNormalModel = (Mesh)Asset(typeof(Mesh), w[0] + " frame");
            // The frame's filter gets no mesh here; only its renderer is added.
            s.secondaryDieMeshFilter = New("Frame", go.transform, false).AddComponent<MeshFilter>();
            s.secondaryDieMeshFilter.gameObject.AddComponent<MeshRenderer>();
            // Directions returns exactly n unit vectors, one per face.
            List<Vector3> dirs = Directions(n);
            for (int f = 0; f < n; f++)
            {
                // Faces are named "Face 1" to "Face n" with a 1-based faceIndex to match.
                DieFace face = New("Face " + (f + 1), go.transform, false).AddComponent<DieFace>();
                face.faceIndex = f + 1;
                face.valueDisplay = new Transform[0];
                // A face's outward normal is its forward axis (see DieObject).
                face.transform.localPosition = dirs[f] * 0.15f;
                // Each face sits 0.15 out along its direction. The up hint switches to forward
                // when the direction is nearly vertical, as LookRotation cannot use an up vector
                // parallel to the view direction.
                face.transform.localRotation = Quaternion.LookRotation(dirs[f], Mathf.Abs(dirs[f].y) > 0.99f ? Vector3.forward : Vector3.up);
            }
            shapes[i] = go;
        }
        Finish();
    }

    // Distinct face directions spread over the sphere: the regular solids' own, else a spiral.
    static List<Vector3> Directions(int n)
    {
        // For the counts the regular solids use, the lists below give exactly n directions; other
        // counts, such as 1, 5 and 10 here, come wholly from the spiral.
        List<Vector3> d = new List<Vector3>();
        // The golden ratio, about 1.618.
        float p = (1f + Mathf.Sqrt(5f)) / 2f;
        // Coin: up and down. Four: alternate corners of a cube, the tetrahedron's face normals.
        // Six: the three axes both ways. Eight and twenty: all eight cube corners (±1, ±1, ±1),
        // built from bits 0, 1 and 2 of i.
        if (n == 2) { d.Add(Vector3.up); d.Add(Vector3.down); }
        else if (n == 4) { d.Add(new Vector3(1, 1, 1)); d.Add(new Vector3(1, -1, -1)); d.Add(new Vector3(-1, 1, -1)); d.Add(new Vector3(-1, -1, 1)); }
        else if (n == 6) { d.Add(Vector3.up); d.Add(Vector3.down); d.Add(Vector3.left); d.Add(Vector3.right); d.Add(Vector3.forward); d.Add(Vector3.back); }
        else if (n == 8 || n == 20) { for (int i = 0; i < 8; i++) d.Add(new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)); }
        // Twelve vectors, the cyclic orders of (0, ±a, ±p). With a = 1 they are the icosahedron's
        // corners, the dodecahedron's face normals; with a = 1/p they are the dodecahedron's
        // corners, which with the eight cube corners make the icosahedron's 20 face normals.
        if (n == 12 || n == 20)
        {
            float a = n == 12 ? 1f : 1f / p;
            for (int i = 0; i < 4; i++)
            {
                // Bits 0 and 1 of i give x and y each -1 or 1, so the four passes cover all sign
                // pairs.
                float x = (i & 1) * 2 - 1, y = (i & 2) - 1;
                d.Add(new Vector3(0, x * a, y * p)); d.Add(new Vector3(x * a, y * p, 0)); d.Add(new Vector3(y * p, 0, x * a));
            }
        }
        // Starts at the count already made, so the solids skip it. Heights run evenly from near
        // the top to near the bottom and each point turns by the golden angle, about 2.4 rad: for
        // n = 10 y goes from 0.9 to -0.9; for n = 1 the one point is (1, 0, 0).
        for (int i = d.Count; i < n; i++)
        {
            float y = 1f - 2f * (i + 0.5f) / n, r = Mathf.Sqrt(1f - y * y), phi = i * Mathf.PI * (3f - Mathf.Sqrt(5f));
            d.Add(new Vector3(r * Mathf.Cos(phi), y, r * Mathf.Sin(phi)));
        }
        // Normalized because cube corners such as (1, 1, 1) have length √3 and the others φ-based
        // lengths.
        return d.ConvertAll(v => v.normalized);
    }

    // ---------- SampleScene ----------

    static void BuildSample()
    {
        // Each of these gets a root object of its own, named after its type, and wakes in this
        // order after the canvas, cameras and tray.
        Type[] singles = { typeof(ErrorDisplay), typeof(PopupDialogue), typeof(DieCollection), typeof(DiceBrowser), typeof(DieImages),
            typeof(DieFonts), typeof(DieAudio), typeof(DieSpeaker), typeof(HotbarIconGen), typeof(RollHistory), typeof(RollHotkeys),
            typeof(UserVars), typeof(ExpressionInput), typeof(SavedRollEditor), typeof(InitialDieSpawner), typeof(TouchEffects),
            typeof(AndroidChangeAutoRotation), typeof(DieCounter), typeof(ShapeList), typeof(DiceShaders), typeof(DiceVFX), typeof(DiceTray),
            typeof(OptionsScript), typeof(ColorSelectionUI), typeof(BagEditor), typeof(MoveToBag), typeof(ExpressionTester) };
        // Type to component for the scene's scripts, DieCam included; the last pass fills every
        // entry.
        Dictionary<Type, Component> c = new Dictionary<Type, Component>();

        GameObject canvas = New("Canvas", null);
        // Player.Boot runs frames until a UIStuff exists, so this component marks SampleScene as
        // loaded.
        UIStuff ui = canvas.AddComponent<UIStuff>();
        ui.canvasScaler = canvas.AddComponent<CanvasScaler>();
        GraphicRaycaster raycaster = canvas.AddComponent<GraphicRaycaster>();
        EventSystem events = New("EventSystem", null).AddComponent<EventSystem>();
        GameObject cam = New("Main Camera", null, false);
        Camera.hostMain = cam.AddComponent<Camera>();
        SinMachineMain sinMain = cam.AddComponent<SinMachineMain>();
        // DieDragger.framesAllSettled is what Player.Settle waits on.
        DieDragger dragger = cam.AddComponent<DieDragger>();
        // DieCam moves by its own heading, so it sits on the rendered camera, which turns with the view.
        c[typeof(DieCam)] = cam.AddComponent<DieCam>();
        SinMachine tracked = New("TrackedCam", null, false).AddComponent<SinMachine>();
        SinMachine trackedTop = New("TrackedCamTopDown", null, false).AddComponent<SinMachine>();
        GameObject tray = New("Tray", null, false);
        tray.AddComponent<MeshFilter>().sharedMesh = (Mesh)Asset(typeof(Mesh), "Tray");
        tray.AddComponent<MeshRenderer>();
        TraySizer traySizer = tray.AddComponent<TraySizer>();
        GameObject halloween = New("HalloweenMode", null, false);
        halloween.AddComponent<AudioSource>();
        halloween.AddComponent<HalloweenMode>();
        // DieEdit is a child of its own pivot root, with plain Transforms for both.
        DieEdit edit = New("DieEdit", New("DieEditPivot", null, false).transform, false).AddComponent<DieEdit>();
        // Singles are made after the camera, tray and editor objects, so as roots they wake after
        // them.
        foreach (Type t in singles) c[t] = New(t.Name, null).AddComponent(t);

        // The screens and bars the UI switches between. The setup menu starts shown: UIStuff.Awake
        // looks for its menus, which only an active hierarchy yields.
        ui.mainUIMenu = R(UI("mainUIMenu", canvas));
        ui.mainUIHolder = UI("mainUIHolder", ui.mainUIMenu);
        ui.hotbar = UI("hotbar", ui.mainUIHolder, typeof(ScrollRect), typeof(HotbarDraggingChecker));
        ui.hotbarTransform = R(ui.hotbar);
        // The hotbar's buttons sit on the canvas, outside every screen and bar the UI hides: the code
        // rebuilds them (DiceBrowser.UpdateUI reads each new button's Text, found only in an active
        // hierarchy) also while the expression bar or another screen is shown.
        ui.hotbarContentHolder = UI("hotbarContentHolder", canvas).transform;
        // The scroll view shows the holder even though the holder is not its child.
        ui.hotbar.GetComponent<ScrollRect>().content = R(ui.hotbarContentHolder);
        ui.expressionBar = UI("expressionBar", ui.mainUIHolder);
        ui.expressionBarTransform = R(ui.expressionBar);
        ui.setupMenu = UI("setupMenu", canvas);
        ui.menuRect = R(UI("menuRect", ui.setupMenu));
        ui.uiMenuTitle = UI("uiMenuTitle", ui.menuRect, typeof(Text)).GetComponent<Text>();
        ui.menuHierachyHolder = UI("menuHierachyHolder", ui.menuRect).transform;
        Dictionary<string, Transform> menus = new Dictionary<string, Transform>();
        // Each page carries a UIMenu, filled with its own references under the page.
        foreach (string m in new[] { "MenuTop", "Credits", "UserValues", "UserValuesEdit" })
        {
            menus[m] = UI(m, ui.menuHierachyHolder, typeof(UIMenu)).transform;
            Fill(menus[m].GetComponent<UIMenu>(), menus[m]);
        }
        ui.creditsText = UI("creditsText", menus["Credits"], typeof(Text)).GetComponent<Text>();
        ui.popupBG = R(UI("popupBG", canvas));
        ui.hotbarPopup = R(UI("hotbarPopup", ui.popupBG, typeof(PopupInboundsKeeper)));
        ui.dicePopup = R(UI("dicePopup", ui.popupBG, typeof(PopupInboundsKeeper)));
        ui.hotbarAddPopup = R(UI("hotbarAddPopup", ui.popupBG, typeof(PopupInboundsKeeper)));
        ui.imagePopup = R(UI("imagePopup", ui.popupBG, typeof(PopupInboundsKeeper)));
        // includeInactive is needed here: the canvas root is still inactive, so the keepers would
        // not otherwise be found.
        foreach (PopupInboundsKeeper k in ui.popupBG.GetComponentsInChildren<PopupInboundsKeeper>(true)) k.popupBG = ui.popupBG;
        // The hotbar: bag, die and roll buttons go between the parent-bag and add buttons.
        DiceBrowser browser = (DiceBrowser)c[typeof(DiceBrowser)];
        // The holder's first two children are the parent-bag and add buttons, so GetChild(0) and
        // GetChild(1) pick them only if they are made first, as here.
        browser.directoryItemsHolder = ui.hotbarContentHolder;
        Btn(ui.hotbarContentHolder, "..", browser, "GoToParentDirectory", null, true);
        Btn(ui.hotbarContentHolder, "+", ui, "ShowAddPopup", null, true);
        browser.parentBagButton = ui.hotbarContentHolder.GetChild(0);
        browser.hotbarAddButton = ui.hotbarAddButton = ui.hotbarContentHolder.GetChild(1);
        // The same prefab serves DiceBrowser and UIStuff.
        browser.itemButtonPrefab = ui.hotbarButtonPrefab = Prefab("HotbarItem");
        browser.itemButtonPrefab.AddComponent<BetterButton>();
        UI("Icon", browser.itemButtonPrefab, typeof(Image));
        // The empty label is the Text DiceBrowser.UpdateUI reads on each new button.
        Label(browser.itemButtonPrefab, "");
        browser.bagButtonPrefab = Prefab("BagButton");
        browser.bagButtonPrefab.AddComponent<BetterButton>();
        Label(browser.bagButtonPrefab, "");

        PopupDialogue popup = (PopupDialogue)c[typeof(PopupDialogue)];
        popup.popupDialogueBG = UI("popupDialogueBG", canvas);
        ui.popupDialogueWindow = R(popup.popupDialogueBG);
        // The returned label Texts let the dialogue relabel its two buttons.
        popup.popupConfirmText = Btn(popup.popupDialogueBG, "Confirm", popup, "PopupConfirm");
        popup.popupCancelText = Btn(popup.popupDialogueBG, "Cancel", popup, "PopupCancel");
        // Filled after the hand-set references, which Fill leaves alone, so only still-empty
        // fields get placeholders.
        Fill(popup, popup.popupDialogueBG.transform);
        // The dialogue stays hidden until the code shows it.
        Off(popup.popupDialogueBG);

        // Fills the remaining UIStuff references as canvas children; the Puts that follow move
        // some of them into the screens that own them.
        Fill(ui, canvas.transform);
        Put(ui.buttonPanel, ui.mainUIHolder); Put(ui.hotbarBackground, ui.mainUIHolder);
        // The rebinder sits on the rebind screen, opened from the setup screen, and closes it on Cancel.
        Put(ui.sinputRebinder, ui.rebindMenu); Wire(ui.sinputRebinder, ui, "ShowSetup");
        // The die popup's label, status icons and spindown dropdown move inside the popup so they
        // show and hide with it.
        foreach (Object o in new Object[] { ui.dicePopupLabel, ui.dicePopupStatusIcon_pinned, ui.dicePopupStatusIcon_disregarded,
            ui.dicePopupStatusIcon_explodedChild, ui.dicePopupStatusIcon_spundown, ui.dicePopupStatusIcon_wasNotRolled, ui.spindownDropdown })
            Put(o, ui.dicePopup);
        Put(ui.imageImportButton, ui.imageSelectMenu); Put(ui.imageSelectBackButton, ui.imageSelectMenu);
        // imageImportButton is a GameObject and imageSelectBackButton a component, hence
        // AddComponent on one and .gameObject on the other.
        Wire(ui.imageImportButton.AddComponent<Button>(), c[typeof(DieImages)], "BeginImageImport"); Label(ui.imageImportButton, "Import");
        Wire(ui.imageSelectBackButton.gameObject.AddComponent<Button>(), c[typeof(DieImages)], "CancelChooseImage"); Label(ui.imageSelectBackButton, "Back");
        Btn(ui.hotbarAddPopup, "Die", c[typeof(DiceBrowser)], "AddDie");
        Btn(ui.hotbarAddPopup, "Roll", c[typeof(DiceBrowser)], "AddRoll");
        Btn(ui.hotbarAddPopup, "Bag", c[typeof(DiceBrowser)], "AddBag");
        // Each button calls the handler of the same suffix, e.g. "Move" calls HotbarPopupMove.
        foreach (string b in new[] { "Edit", "Clone", "Move", "Delete" }) Btn(ui.hotbarPopup, b, ui, "HotbarPopup" + b);
        Btn(ui.imagePopup, "Delete", c[typeof(DieImages)], "DeleteImageFromPopup");
        // The shown text drops "Open", so the "Spindown" button calls DicePopupOpenSpindown.
        foreach (string b in new[] { "Reroll", "Pin", "Disregard", "Remove", "OpenSpindown" }) Btn(ui.dicePopup, b.Replace("Open", ""), ui, "DicePopup" + b);
        // A dropdown wire fires on each value change.
        Wire(ui.spindownDropdown, ui, "DicePopupSelectSpindown");
        // Every screen but the setup menu starts hidden, along with the popup layer and the four
        // non-safe-area panels.
        Off(ui.editMenu, ui.shapeSelectMenu, ui.imageSelectMenu, ui.savedRollEditMenu, ui.bagEditMenu, ui.moveToBagMenu,
            ui.rebindMenu, ui.expressionStatsMenu, ui.popupBG, ui.nonSafeTop_panel, ui.nonSafeBottom_panel, ui.nonSafeLeft_panel, ui.nonSafeRight_panel);

        // Cameras: the rendered one blends between the fixed origins and the two tracking cameras.
        DieCam dieCam = (DieCam)c[typeof(DieCam)];
        dieCam.sinMachine = sinMain;
        dieCam.camOriginFree = New("camOriginFree", null, false).transform;
        dieCam.camOriginTopDown = New("camOriginTopDown", null, false).transform;
        // Pose aims each at the world origin; the rendered camera, the free tracked camera and the
        // free origin share one position.
        Pose(cam.transform, new Vector3(0, 5, -3.5f)); Pose(tracked.transform, new Vector3(0, 5, -3.5f)); Pose(dieCam.camOriginFree, new Vector3(0, 5, -3.5f));
        // The tiny z offset keeps the top-down view off the straight-down line, where
        // LookRotation's default up vector would be parallel to the view.
        Pose(trackedTop.transform, new Vector3(0, 7, -0.01f)); Pose(dieCam.camOriginTopDown, new Vector3(0, 7, -0.01f));
        tracked.gameObject.AddComponent<Camera>(); trackedTop.gameObject.AddComponent<Camera>();
        foreach (SinMachine s in new[] { tracked, trackedTop }) { s.shapeSelect = ui.shapeSelectMenu; s.imageSelect = ui.imageSelectMenu; }
        sinMain.fixedCam = dieCam.camOriginFree; sinMain.fixedCam_topDown = dieCam.camOriginTopDown;
        sinMain.trackedCam = tracked.transform; sinMain.trackedCam_topDown = trackedTop.transform;
        // A straight 0-to-1 curve: the blend moves at a constant rate.
        sinMain.easingCurve = AnimationCurve.Linear(0, 0, 1, 1);
        dragger.canvasGraphicRaycaster = raycaster;
        dragger.canvasEventSystem = events;
        dragger.safeAreaRT = ui.safeAreaFitter_Panel;
        // The drag plane is a bare Collider on a root of its own.
        dragger.dragPlane = New("dragPlane", null, false).AddComponent<Collider>();
        Fill(dragger, canvas.transform);
        Fill(traySizer, tray.transform);

        ExpressionInput input = (ExpressionInput)c[typeof(ExpressionInput)];
        // One input field serves both ExpressionInput and DieCam; Player.Act writes plain input
        // lines into it and calls RollPreset(true) itself.
        input.rollExpressionInputField = dieCam.expressionInput = UI("rollExpressionInputField", ui.expressionBar, typeof(InputField)).GetComponent<InputField>();
        // Ending an edit in the field calls RollPreset with "false".
        Wire(input.rollExpressionInputField, input, "RollPreset", "false");
        Fill(dieCam, ui.mainUIHolder.transform);
        Fill(c[typeof(DieCounter)], ui.mainUIHolder.transform);
        Fill(c[typeof(ErrorDisplay)], canvas.transform);

        // Roll history: the newest entry first, in the setup menu's top page.
        RollHistory history = (RollHistory)c[typeof(RollHistory)];
        // The history list lives in the setup menu's top page and is laid out vertically.
        history.rollHistoryUIHolder = UI("rollHistoryUIHolder", menus["MenuTop"], typeof(VerticalLayoutGroup)).transform;
        history.vertLayoutGroup = history.rollHistoryUIHolder.GetComponent<VerticalLayoutGroup>();
        // The result row: a clickable background, a header with time and three status icons, a
        // TextMeshPro total and a details holder.
        GameObject result = history.resultPanelPrefab = Prefab("ResultPanel");
        result.AddComponent<Image>(); result.AddComponent<Button>();
        GameObject header = UI("Header", result);
        UI("Time", header, typeof(Text));
        foreach (string i in new[] { "Pinned", "Disregarded", "Unrolled" }) UI(i, header, typeof(Image));
        UI("Total", result, typeof(TextMeshProUGUI));
        UI("Details", result);
        GameObject dieResult = history.dieResultPanelPrefab = Prefab("DieResultPanel");
        dieResult.AddComponent<Image>();
        // The die row's picture and its five status icons start hidden inside the prefab.
        UI("Label", dieResult, typeof(Text)); UI("Value", dieResult, typeof(Text)); Off(UI("Image", dieResult, typeof(Image)));
        foreach (string i in new[] { "Pinned", "Disregarded", "Exploded", "Spundown", "NotRolled" }) Off(UI(i, dieResult, typeof(Image)));
        GameObject values = history.userValuesPanelPrefab = Prefab("UserValuesPanel");
        UI("SheetName", values, typeof(Text)); UI("Value", values, typeof(TextMeshProUGUI));

        // Value sheets: the lists sit in their two menus, the component stays outside them.
        UserVars vars = (UserVars)c[typeof(UserVars)];
        // The group list holds only its add button at first, so it is child 0.
        vars.panel_groupListContainer = UI("panel_groupListContainer", menus["UserValues"]).transform;
        Btn(vars.panel_groupListContainer, "Add Value Sheet", vars, "AddNewGroup");
        vars.button_AddNewGroup = vars.panel_groupListContainer.GetChild(0);
        vars.panel_valueListContainer = UI("panel_valueListContainer", menus["UserValuesEdit"]).transform;
        vars.valueList_SpacerA = UI("valueList_SpacerA", vars.panel_valueListContainer);
        Btn(vars.panel_valueListContainer, "Add Value", vars, "AddNewVal");
        // Child 1 is the add-value button because spacer A is made before it and spacer B after
        // it.
        vars.button_AddNewValue = vars.panel_valueListContainer.GetChild(1);
        vars.valueList_SpacerB = UI("valueList_SpacerB", vars.panel_valueListContainer);
        GameObject group = vars.panel_ValueGroupPrefab = Prefab("ValueSheetRow");
        UserVarGroupPanelRefs groupRefs = group.AddComponent<UserVarGroupPanelRefs>();
        Fill(groupRefs, group.transform);
        // The labels give the row's buttons texts Player.Press can find.
        Label(groupRefs.editGroupButton, "Edit"); Label(groupRefs.deleteGroupButton, "Delete");
        GameObject row = vars.panel_ValueSetupPrefab = Prefab("ValueRow");
        Fill(row.AddComponent<UserVarSetupPanelRefs>(), row.transform);
        Label(row.GetComponent<UserVarSetupPanelRefs>().deleteValueButton, "Delete");
        // Filled under the edit page after the lists and prefabs are set by hand.
        Fill(vars, menus["UserValuesEdit"]);
        Wires(vars, "groupNameInput:EditSetName groupEnabledToggle:EditSetEnabledness groupColorInputNew:FinishSetColor");
        // The sheet colour panel shows "Sheet Color", "Sheet Color A" and "Sheet Color B".
        Names(vars.groupColorInputNew, "Sheet Color");

        // Art: named placeholders the code looks up by name.
        DiceShaders shaders = (DiceShaders)c[typeof(DiceShaders)];
        // One material per name of DieShaderType, in the order Enum.GetNames returns them, each
        // named after its enum name.
        shaders.shaderMaterials = Assets<Material>(Enum.GetNames(typeof(DieShaderType)));
        shaders.secondaryMaterials = Assets<Material>(Enum.GetNames(typeof(DieFrameMaterial)));
        shaders.diceNormalTextures = Assets<Texture>(null, "Stone", "Normal 2", "Normal 3", "Normal 4", "Normal 5", "Shatter", "Foam");
        shaders.marblingPatterns = Assets<Texture>("Marble 1", "Marble 2", "Marble 3", "Marble 4");
        DieImages images = (DieImages)c[typeof(DieImages)];
        images.presetTextures = Assets<Texture2D>("F_plus", "F_minus", "coin_heads", "coin_tails", "Circle");
        images.chooseImageUI = ui.imageSelectMenu;
        images.dieFaceImagePrefab = Prefab("FaceImage", false);
        images.dieFaceImagePrefab.AddComponent<MeshFilter>(); images.dieFaceImagePrefab.AddComponent<MeshRenderer>();
        images.imageButtonPrefab = Prefab("ImageButton");
        images.imageButtonPrefab.AddComponent<Image>(); images.imageButtonPrefab.AddComponent<BetterButton>();
        images.imageButtonListHolder = UI("imageButtonListHolder", ui.imageSelectMenu, typeof(GridLayoutGroup), typeof(GridResizer)).transform;
        Fill(images, ui.imageSelectMenu.transform);
        DieFonts fonts = (DieFonts)c[typeof(DieFonts)];
        // Each list gets a new Sans and Serif pair, so four face text prefabs exist in all.
        fonts.faceTextPrefabs = new[] { FaceText("Sans"), FaceText("Serif") };
        fonts.faceTextPrefabsNoCull = new[] { FaceText("Sans"), FaceText("Serif") };
        Fill(fonts, ui.editMenu.transform);
        DieAudio audio = (DieAudio)c[typeof(DieAudio)];
        audio.faceSFX = new List<AudioClip>(Assets<AudioClip>("spell_ominous"));
        DieSpeaker speaker = (DieSpeaker)c[typeof(DieSpeaker)];
        List<string> words = new List<string> { "hundred", "thousand", "million", "billion", "trillion", "and", "point", "minus",
            "morethanaquadrillion", "result", "is", "stringvalue" };
        // Adds 0 to 20 and the tens 30 to 90: 28 numbers, which with the 12 words make 40 clips.
        for (int i = 0; i <= 90; i++) if (i <= 20 || i % 10 == 0) words.Add(i.ToString());
        speaker.clips = Assets<AudioClip>(words.ToArray());

        // The die editor, the shape and image pickers and the other screens hold their own controls.
        GameObject faceRow = edit.faceSetupUIPrefab = Prefab("FaceRow");
        FaceSetupReferences face = faceRow.AddComponent<FaceSetupReferences>();
        Fill(face, faceRow.transform);
        // Slider ranges hold the sizes and spins a die can be given (the code snaps to 1, 1.5, 2 and to 45° steps).
        face.faceScaleSlider.minValue = 0.5f; face.faceScaleSlider.maxValue = 2f; face.faceSpinSlider.maxValue = 360f;
        // Nesting ties each option's controls to its panel, e.g. the pip toggle, pip size slider
        // and pip scale panel under panel_displayImage.
        Nest(face, "panel_valueNumber:inputField_valueNumber panel_valueString:inputField_valueString panel_valueRange:inputField_valueRangeMin,inputField_valueRangeMax "
            + "panel_displayString:inputField_displayString panel_displayImage:inputField_displayImage,inputField_pipToggle,panel_displayImage_Pipscale "
            + "panel_displayImage_Pipscale:inputField_pipSizeSlider,pipScaleLabel panel_faceSize:faceScaleSlider,faceScaleLabel "
            + "panel_faceSpin:faceSpinSlider,faceSpinLabel panel_soundEffect:playSoundEffectButton,soundEffectDropdown panel_visualEffect:visualEffectDropdown");
        // Scale and spin sliders call FaceValueOrDisplayChangeSkipUIUpdate; the text inputs call
        // FaceValueOrDisplayChange when their edit ends.
        Wires(face, "inputField_valueNumber,inputField_valueString,inputField_valueRangeMin,inputField_valueRangeMax,inputField_displayString:FaceValueOrDisplayChange "
            + "faceScaleSlider,faceSpinSlider:FaceValueOrDisplayChangeSkipUIUpdate inputField_pipToggle,inputField_pipSizeSlider:ChangePipping "
            + "soundEffectDropdown:ChangeSoundEffect visualEffectDropdown:ChangeVisualEffect colorSelect_CustomColNew:ColorChange");
        // Each set pairs a face count range with the shapes named, e.g. 5 to 8 faces with "d8".
        edit.dieShapeSets = new[] { Set(-1, -1, "d20"), Set(0, 4, "d4"), Set(5, 8, "d8"), Set(9, 10, "d10"), Set(11, 12, "d12") };
        Fill(edit, ui.editMenu.transform);
        // Three sliders share a 0.5 to 2 range; the face spin slider's maximum is 360.
        edit.sizeSlider.minValue = edit.facesSizeSlider.minValue = edit.stretchSlider.minValue = 0.5f;
        edit.sizeSlider.maxValue = edit.facesSizeSlider.maxValue = edit.stretchSlider.maxValue = 2f; edit.facesSpinSlider.maxValue = 360f;
        Nest(edit, "metallicityPanel:metallicityButtonText marblingPatternPanel:marblingPatternText dieContrastStuff:dieContrastSlider "
            + "stretchPanel:stretchSlider,stretchLabelText secondaryMatPanel:secondaryMatText edgesPanel:edgesLabelText");
        Wires(edit, "smoothnessSlider:SmoothnessChange stretchSlider:StretchChange sizeSlider:SizeChange facesSizeSlider:FacesSizeChange "
            + "facesSpinSlider:FacesSpinChange labelInputField:LabelChange dieContrastSlider:DieContrastChange dieColorSelectorNew:DieColorChangeNew "
            + "faceColorSelectorNew:FaceColorChangeNew");
        Names(edit.faceColorSelectorNew, "Face Color"); Names(face.colorSelect_CustomColNew, "Custom Face Color");
        // The font dropdown was made by the DieFonts Fill, under the edit menu.
        Wire(fonts.fontDropdown, edit, "FontChangeFromDropdown");
        ShapeList shapeList = (ShapeList)c[typeof(ShapeList)];
        // The same array BuildShapes filled, not a copy.
        shapeList.shapePrefabs = shapes;
        GameObject shapeButton = shapeList.shapeButtonPrefab = Prefab("ShapeButton");
        shapeButton.AddComponent<BetterButton>();
        Fill(shapeButton.AddComponent<ShapeButtonRefs>(), shapeButton.transform);
        shapeList.shapeButtonListHolder = UI("shapeButtonListHolder", ui.shapeSelectMenu, typeof(GridLayoutGroup), typeof(GridResizer)).transform;
        SavedRollEditor rollEdit = (SavedRollEditor)c[typeof(SavedRollEditor)];
        Fill(rollEdit, ui.savedRollEditMenu.transform);
        Wires(rollEdit, "labelInput:LabelChange expressionInput:ExpressionChange displayExpressionToggle:ToggleExpressionDisplay "
            + "labelColorSelectorNew:LabelColorChange iconColorSelectorNew:IconColorChange");
        Names(rollEdit.labelColorSelectorNew, "Label Color"); Names(rollEdit.iconColorSelectorNew, "Icon Color");
        MoveToBag move = (MoveToBag)c[typeof(MoveToBag)];
        move.bagButtonPrefab = Prefab("MoveBagButton");
        move.bagButtonPrefab.AddComponent<Button>();
        Label(move.bagButtonPrefab, "");
        Fill(move, ui.moveToBagMenu.transform);
        Fill(c[typeof(BagEditor)], ui.bagEditMenu.transform);
        Fill(c[typeof(ExpressionTester)], ui.expressionStatsMenu.transform);
        Fill(c[typeof(OptionsScript)], ui.setupMenu.transform);
        ColorSelectionUI colors = (ColorSelectionUI)c[typeof(ColorSelectionUI)];
        colors.colorSelectWindow = R(UI("colorSelectWindow", canvas));
        Fill(colors, colors.colorSelectWindow);
        // Any of the four sliders changing calls SlidersChanged.
        Wires(colors, "hueSlider,saturationSlider,valueSlider,alphaSlider:SlidersChanged");
        Off(colors.colorSelectWindow);

        RollHotkeys hotkeys = (RollHotkeys)c[typeof(RollHotkeys)];
        // A full button over the canvas; a click on it calls CancelListen, and it starts hidden.
        hotkeys.touchClickBlocker = UI("touchClickBlocker", canvas, typeof(Button));
        Wire(hotkeys.touchClickBlocker.GetComponent<Button>(), hotkeys, "CancelListen");
        Off(hotkeys.touchClickBlocker);
        TouchEffects touch = (TouchEffects)c[typeof(TouchEffects)];
        touch.touchEffectPrefab = Prefab("TouchEffect");
        touch.touchEffectPrefab.AddComponent<Image>();
        ((AndroidChangeAutoRotation)c[typeof(AndroidChangeAutoRotation)]).screenOrientationToChangeTo = ScreenOrientation.AutoRotation;
        InitialDieSpawner spawner = (InitialDieSpawner)c[typeof(InitialDieSpawner)];
        spawner.initialSpawnPositions = new[] { New("Cube", null, false).transform, New("Icosahedron", null, false).transform };
        // The two start positions sit 0.6 either side of centre, 0.3 up.
        spawner.initialSpawnPositions[0].position = new Vector3(-0.6f, 0.3f, 0); spawner.initialSpawnPositions[1].position = new Vector3(0.6f, 0.3f, 0);
        HotbarIconGen icons = (HotbarIconGen)c[typeof(HotbarIconGen)];
        Fill(icons, icons.transform);
        // The render camera exists only after the Fill above.
        icons.iconRenderCam.targetTexture = new RenderTexture(256, 256, 24);

        // A last pass over every single component: filled collections and set references stay, so
        // only what is still empty gets a placeholder under the component's own object.
        foreach (Component comp in c.Values) Fill(comp, comp.transform);
        Fill(sinMain, cam.transform); Fill(tracked, tracked.transform); Fill(trackedTop, trackedTop.transform);
        Fill(halloween.GetComponent<HalloweenMode>(), halloween.transform);
        // Wakes the scene's roots and registers its prefabs.
        Finish();
    }

    static void Pose(Transform t, Vector3 position)
    {
        t.position = position;
        // Looking along -position aims the transform from its position at the origin.
        t.rotation = Quaternion.LookRotation(-position);
    }

    static GameObject FaceText(string font)
    {
        GameObject go = Prefab(font, false);
        go.AddComponent<TextMeshPro>();
        // The renderer's material is named after the font, e.g. "Sans Material".
        go.AddComponent<MeshRenderer>().sharedMaterial = (Material)Asset(typeof(Material), font + " Material");
        return go;
    }

    static DieEdit.DieShapeSet Set(int min, int max, params string[] names)
    {
        DieEdit.DieShapeSet s = new DieEdit.DieShapeSet();
        s.minFaceCount = min;
        s.maxFaceCount = max;
        // Each name must match a shape object from BuildShapes, whose DieShape is taken.
        s.diePrefabs = Array.ConvertAll(names, n => Array.Find(shapes, g => g.name == n).GetComponent<DieShape>());
        return s;
    }
}

/// <summary>
/// A call the scene wires from a control's event to a handler (Unity's persistent listener). Being a
/// component, its references follow Instantiate, so prefab rows call their own copy.
/// </summary>
public class PersistentCall : MonoBehaviour
{
    /// <summary>
    /// The control whose event fires and the component whose handler it calls.
    /// </summary>
    public Component control, target;
    /// <summary>
    /// The handler's name and its one argument as text; Player.Invoke converts the argument when
    /// called.
    /// </summary>
    public string method, argument;

    /// <summary>
    /// Listeners are added when the object first becomes active.
    /// </summary>
    void Awake()
    {
        // The lambda reads the fields when called, so changes to target, method or argument after
        // Awake still take effect.
        UnityEngine.Events.UnityAction call = () => Player.Invoke(target, method, argument);
        // Only the first matching control type gets a listener; value events drop their value and
        // pass just the stored argument. Other control types are not hooked at all.
        if (control is Button b) b.onClick.AddListener(call);
        else if (control is BetterButton bb) bb.onClick.AddListener(call);
        else if (control is InputField i) i.onEndEdit.AddListener(s => call());
        else if (control is Slider s) s.onValueChanged.AddListener(v => call());
        else if (control is Toggle t) t.onValueChanged.AddListener(v => call());
        else if (control is Dropdown d) d.onValueChanged.AddListener(v => call());
        else if (control is NewColorPanel p) p.colorChanged.AddListener(call);
        else if (control is SinputSystems.Rebinding.SinputRebinder r) r.onClose.AddListener(call);
    }
}
