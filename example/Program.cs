// The start: does the host's part of the engine. It builds the scenes, runs the frame loop and reads
// typed commands, one a line, from standard input or the file named as its argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Each Frame call advances the engine by this fixed step of one sixtieth of a second, however
    /// long the frame really took.
    /// </summary>
    public const float FrameTime = 1 / 60f;
    /// <summary>
    /// The joystick touch kept across frames. The stick command sets it, "stick 0 0" clears it, and
    /// every Frame adds it to Input.touches until then.
    /// </summary>
    static Touch? stick;

    /// <summary>
    /// Prefabs are registered before any scene is built because the scene builders hand the tank
    /// and item prefabs and the pooled list, kept in Scenes' fields, to their components.
    /// </summary>
    public static void Start()
    {
        Scenes.RegisterPrefabs();
        Engine.sceneBuilder = Scenes.Build;
        Engine.LoadScene("Lobby");
        Frame();
    }

    public static void Frame(Touch? tap = null)
    {
        // Input.touches is rebuilt every frame from the held stick touch and the optional tap,
        // with nulls dropped. It holds zero, one or two touches, and a tap lasts exactly one
        // frame.
        Input.touches = new[] { stick, tap }.Where(t => t != null).Select(t => t.Value).ToArray();
        Engine.Frame(FrameTime);
    }

    public static void Wait(float seconds)
    {
        // Runs whole frames while the summed time is below seconds. For example, wait 0.5 runs
        // about 30 frames, and wait 0 or less runs none.
        for (float t = 0; t < seconds; t += FrameTime) Frame();
    }

    /// <summary>
    /// The invariant culture reads "0.5" as a half in any locale. Text that is not a number throws
    /// out of Run.
    /// </summary>
    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    public static void Run(string line)
    {
        Console.WriteLine("> " + line);
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each line is echoed before this check, so blank and # lines still show in the log but do
        // nothing.
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        // A path may hold spaces: it is the rest of the line, less drag's last word.
        var path = string.Join(" ", words.Skip(1).Take(words[0] == "drag" ? words.Length - 2 : words.Length));
        var found = path.Length > 0 ? GameObject.Find(path) : null;
        switch (words[0])
        {
            case "click":
                var button = found == null ? null : found.GetComponent<Button>();
                // A missing object, an object without a Button or a disabled button prints a
                // notice instead of clicking. A frame runs either way.
                if (button == null || !button.interactable) Console.WriteLine("no active button " + path);
                else button.onClick.Invoke();
                Frame();
                break;
            case "drag":
                var content = found.GetComponent<ScrollRect>().content;
                Input.mouseButton = true;
                for (int i = 0; i < 10; i++)
                {
                    // The distance, taken from the last word, is spread over ten frames with the
                    // mouse held: "-300" moves the content by -30 in x on each frame.
                    content.anchoredPosition += new Vector2(Number(words.Last()) / 10, 0);
                    Frame();
                }
                Input.mouseButton = false;
                break;
            case "tap":
                // Finger 1 keeps a tap apart from the stick's finger 0 when both are down in the
                // same frame.
                Frame(new Touch { fingerId = 1, position = new Vector2(Number(words[1]), Number(words[2])) });
                break;
            case "stick":
                var region = GameObject.Find("VirtualJoystick").GetComponent<VirtualJoystickRegion>().region;
                var offset = new Vector2(Number(words[1]), Number(words[2]));
                // The offset is scaled by half the region height less one and added to the
                // region's centre. With height 200, offset 0.5 0 lands 49.5 right of centre. A
                // zero offset releases the stick.
                stick = offset.sqrMagnitude == 0 ? (Touch?)null : new Touch { fingerId = 0, phase = TouchPhase.Moved, position = region.center + offset * (region.height / 2 - 1) };
                Frame();
                break;
            case "key":
                Input.PressKey(words[1]);
                Frame();
                break;
            case "wait":
                Wait(Number(words[1]));
                break;
            case "show":
                // With a path, only that object is printed, or nothing if it is not found. Without
                // a path, every active root object is printed.
                foreach (var go in path.Length > 0 ? new[] { found }.Where(g => g != null) : Engine.objects.Where(g => g.transform.parent == null && g.activeInHierarchy))
                    Show(go.transform, 0);
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    static void Show(Transform t, int depth)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        var line = new string(' ', depth * 2) + t.name;
        var text = t.GetComponent<Text>();
        var slider = t.GetComponent<Slider>();
        var button = t.GetComponent<Button>();
        var health = t.GetComponent<TankHealth>();
        if (text != null) line += " \"" + text.text + "\"";
        if (slider != null) line += string.Format(" slider {0:0.##}/{1:0.##}", slider.value, slider.maxValue);
        if (button != null) line += button.interactable ? " [button]" : " [button, disabled]";
        // A tank prints one summary line, and its children are not walked.
        if (health != null)
        {
            Console.WriteLine(string.Format("{0} tank {1} at {2} {3}, score {4}", line, health.m_Setup.desc.name, t.position, health.IsAlive ? "alive" : "dead", health.m_nScore));
            return;
        }
        Console.WriteLine(line);
        foreach (var child in t.children) Show(child, depth + 1);
    }

    public static void Main(string[] args)
    {
        Start();
        // Commands come from the file named by the first argument, otherwise from standard input,
        // and run in order until the input ends.
        var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null) Run(line);
        Console.WriteLine("exceptions: " + Engine.exceptions);
    }
}
