// The host's part, done by the engine and the player's fingers in a real build: it runs frames of
// 1/50 s, carries out typed commands (clicks, keys, sliders, joysticks, messages) and describes
// what the screen shows.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// One frame lasts 0.02 s, which gives 50 frames per simulated second.
    /// </summary>
    public const float FrameTime = 0.02f;

    /// <summary>
    /// This usage text is shown in the error for an unrecognized line.
    /// </summary>
    public const string Commands =
        "click BUTTON | slider SLIDER VALUE | toggle CHECKBOX | hold KEY | release KEY | press KEY | " +
        "drag JOYSTICK X Y | release JOYSTICK | send OBJECT MESSAGE [ARG] | wait SECONDS | screen";

    public static void Run(float seconds)
    {
        // Rounds to whole frames and never runs fewer than one: wait 1 runs 50 frames and wait 0
        // runs one.
        for (int i = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)); i > 0; i--) Engine.Frame(FrameTime);
    }

    // Carries out one command, runs the frames it takes, and returns what the screen then shows.
    public static string Execute(string line)
    {
        // Splitting on whitespace makes each argument one token, so only names without spaces can
        // be given; "UI Root" cannot be.
        string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // A blank line only describes the screen, without running a frame.
        if (a.Length == 0) return Describe();
        string verb = a[0].ToLowerInvariant();
        KeyCode key;
        // wait and screen return before the shared frame at the end, so wait runs only its own
        // frames.
        if (verb == "wait" && a.Length == 2) { Run(Number(a[1])); return Describe(); }
        if (verb == "screen") return Describe();
        if (verb == "click" && a.Length == 2)
        {
            var msg = Find<UIButtonMessage>(a[1]);
            var button = msg.GetComponent<UIButton>();
            // Clicking a disabled button throws rather than being ignored.
            if (!msg.enabled || (button != null && !button.isEnabled)) throw new ArgumentException("button " + a[1] + " is disabled");
            msg.gameObject.SendMessage("OnClick");
        }
        else if (verb == "slider" && a.Length == 3) Find<UISlider>(a[1]).sliderValue = Number(a[2]);
        else if (verb == "toggle" && a.Length == 2) { var box = Find<UICheckbox>(a[1]); box.isChecked = !box.isChecked; }
        else if ((verb == "hold" || verb == "release" || verb == "press") && a.Length == 2 && Enum.TryParse(a[1], true, out key))
        {
            // KeyCode names parse case-insensitively, so "press escape" works. A release whose
            // name is not a KeyCode falls through to the joystick release below.
            Input.SetKey(key, verb != "release");
            // press holds the key for one frame, lifts it, and then the shared frame runs, so it
            // takes two frames (0.04 s).
            if (verb == "press") { Engine.Frame(FrameTime); Input.SetKey(key, false); }
        }
        else if (verb == "drag" && a.Length == 4)
        {
            var stick = Find<AxJoystick>(a[1]);
            // A drag presses the stick first and then drags by X Y. The stick stays held until
            // "release JOYSTICK".
            stick.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            stick.SendMessage("OnDrag", new Vector2(Number(a[2]), Number(a[3])), SendMessageOptions.DontRequireReceiver);
        }
        else if (verb == "release" && a.Length == 2) Find<AxJoystick>(a[1]).SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        else if (verb == "send" && (a.Length == 3 || a.Length == 4)) Send(a[1], a[2], a.Length == 4 ? a[3] : null);
        else throw new ArgumentException("unknown command: " + line + "\ncommands: " + Commands);
        // Every other command ends with one frame so its effects show in the returned description.
        Engine.Frame(FrameTime);
        return Describe();
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any locale.
    /// </summary>
    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    // A visible component by its object's name.
    static T Find<T>(string name) where T : Component
    {
        // FindObjectsOfType returns active objects only, and the first name match wins. Names such
        // as Back, Restart or Title repeat across panels, so which one is found depends on which
        // panel is shown.
        foreach (Object o in Object.FindObjectsOfType(typeof(T)))
            if (((T)o).name == name) return (T)o;
        throw new ArgumentException("nothing visible is called " + name);
    }

    // Sends a message as the engine would; the argument is read as the receiver's parameter type
    // asks: a number, a word, or an object (or its component) named by it.
    static void Send(string objectName, string message, string arg)
    {
        GameObject go = GameObject.Find(objectName);
        if (go == null) throw new ArgumentException("nothing visible is called " + objectName);
        if (arg == null) { go.SendMessage(message); return; }
        Type type = null;
        // Looks for a one-parameter method with the message's name on components of go itself; the
        // children search is filtered back to go. If several match, the last one's parameter type
        // is used.
        foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>())
            if (c.gameObject == go) foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == message && m.GetParameters().Length == 1) type = m.GetParameters()[0].ParameterType;
        object value;
        // If no method was found, or the parameter is a string, the text is passed as it is.
        if (type == typeof(float)) value = Number(arg);
        else if (type == typeof(int)) value = int.Parse(arg, CultureInfo.InvariantCulture);
        else if (type == typeof(bool)) value = bool.Parse(arg);
        else if (type == null || type == typeof(string)) value = arg;
        else
        {
            GameObject target = GameObject.Find(arg);
            if (target == null) throw new ArgumentException("nothing visible is called " + arg);
            // For any other type, arg names an active object, which is passed whole for a
            // GameObject parameter and otherwise as its component of that type.
            value = type == typeof(GameObject) ? target : (object)target.GetComponent(type);
        }
        go.SendMessage(message, value);
    }

    // The visible panels, each with its visible labels, sprites, buttons, sliders and checkboxes.
    public static string Describe()
    {
        var sb = new StringBuilder();
        // Each active panel, nested or not, is listed at top level, which is why DescribeTree
        // stops at panels to avoid listing them twice.
        foreach (Object o in Object.FindObjectsOfType(typeof(UIPanel)))
        {
            var panel = (UIPanel)o;
            sb.Append('[').Append(panel.name).Append("]\n");
            foreach (Transform child in panel.transform) DescribeTree(child, sb, "  ");
        }
        return sb.ToString();
    }

    static void DescribeTree(Transform t, StringBuilder sb, string indent)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeInHierarchy || t.GetComponent<UIPanel>() != null) return;
        string name = t.name;
        var label = t.GetComponent<UILabel>();
        var sprite = t.GetComponent<UISprite>();
        var msg = t.GetComponent<UIButtonMessage>();
        var slider = t.GetComponent<UISlider>();
        var checkbox = t.GetComponent<UICheckbox>();
        // Labels show only when enabled, not fully transparent and non-empty; newlines become " |
        // ".
        if (label != null && label.enabled && label.alpha > 0f && label.text.Length > 0) sb.Append(indent).Append(name).Append(": ").Append(label.text.Replace("\n", " | ")).Append('\n');
        if (sprite != null && sprite.enabled && sprite.alpha > 0f)
        {
            sb.Append(indent).Append(name).Append(" <").Append(sprite.spriteName).Append('>');
            // DeltaAngle maps 0..360 to -180..180, so 350 gives -10 and prints "turned -10"; turns
            // under half a degree are not reported.
            float angle = Mathf.DeltaAngle(0f, t.localEulerAngles.z);
            if (Mathf.Abs(angle) >= 0.5f) sb.Append(" turned ").Append(angle.ToString("F0", CultureInfo.InvariantCulture));
            sb.Append('\n');
        }
        if (msg != null)
        {
            var button = t.GetComponent<UIButton>();
            // This mirrors the check in the click command, so "disabled" here means a click would
            // throw.
            bool on = msg.enabled && (button == null || button.isEnabled);
            sb.Append(indent).Append('(').Append(name).Append(on ? ")\n" : ") disabled\n");
        }
        // Slider values print with two decimals, for example "SoundVolume = 0.50".
        if (slider != null) sb.Append(indent).Append(name).Append(" = ").Append(slider.sliderValue.ToString("F2", CultureInfo.InvariantCulture)).Append('\n');
        if (checkbox != null) sb.Append(indent).Append(name).Append(checkbox.isChecked ? " [x]\n" : " [ ]\n");
        // One node can produce several lines, such as a sprite that is also a button. Children are
        // indented two spaces deeper.
        foreach (Transform child in t) DescribeTree(child, sb, indent + "  ");
    }
}
