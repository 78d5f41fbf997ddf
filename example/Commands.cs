/*
 * Turns one typed line into an action and a printed result, which is an empty string on success or
 * a message starting with error. Execute first runs the scene's pending first frame through Host.
 * It then splits the line at its first space into a lowercased command word and the rest, and
 * dispatches on the word. Input names are checked against the Buttons and Axes sets, which the
 * static constructor fills out per racer. click and show start from the Canvas found on or under
 * the main camera, and where starts from the active scene's roots; all three skip inactive
 * branches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The typed commands of the start (START.md), one a line; Execute returns what the command prints.
/// </summary>
public static class Commands
{
    // The input names the game reads ("0..." and "1..." for the two racers).
    static readonly HashSet<string> Buttons = new HashSet<string> { "PauzeGame", "ToggleCamera", "SkipIntro" };
    /// <summary>
    /// Axis names are matched case-sensitively, and some contain a space, which is why the axis
    /// command splits at the last space.
    /// </summary>
    static readonly HashSet<string> Axes = new HashSet<string> { "FreeCamForward", "FreeCamStrafe", "Mouse X", "Mouse Y" };

    /// <summary>
    /// Prefixes 0 and 1 for the two racers, so Buttons ends with 11 names, such as 0Fire, and Axes
    /// ends with 12, such as 1AimVertical.
    /// </summary>
    static Commands()
    {
        foreach (string n in new[] { "0", "1" })
        {
            foreach (string b in new[] { "Fire", "Mine", "Jump", "Crouch" }) Buttons.Add(n + b);
            foreach (string a in new[] { "Horizontal", "Slow", "AimHorizontal", "AimVertical" }) Axes.Add(n + a);
        }
    }

    /// <summary>
    /// Only the first word is tested, ignoring case: "Quit" and "quit now" give true, "quitter"
    /// gives false, and null or blank input gives false.
    /// </summary>
    public static bool IsQuit(string line)
    {
        string trimmed = (line ?? "").Trim();
        int space = trimmed.IndexOf(' ');
        return (space < 0 ? trimmed : trimmed.Substring(0, space)).Equals("quit", StringComparison.OrdinalIgnoreCase);
    }

    public static string Execute(string line)
    {
        // As in Unity, a loaded scene (at boot or after a reload) has its first frame before it takes input.
        if (Host.FirstFrameDue)
        {
            Host.Frame();
        }
        // A blank or # line reaches here only after any due first frame has run, so even such a
        // line can advance the scene once.
        line = (line ?? "").Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return "";
        }
        int space = line.IndexOf(' ');
        // Only the command word is lowercased; rest keeps its case and inner spaces. "PRESS 0Fire"
        // works, "press 0fire" is an unknown button, and "click Button - Start 1" keeps "Button -
        // Start 1" whole.
        string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();

        switch (command)
        {
            case "wait":
                float seconds;
                // "wait 0" is accepted; "wait -1" and "wait 0,5" are errors.
                if (!TryFloat(rest, out seconds) || seconds < 0f)
                {
                    return "error: wait needs a number of seconds, not '" + rest + "'";
                }
                Host.Run(seconds);
                return "";
            case "press":
            case "hold":
            case "release":
                if (!IsButton(rest))
                {
                    return "error: unknown button or key '" + rest + "'";
                }
                if (command == "press") Input.Press(rest);
                else if (command == "hold") Input.Hold(rest);
                else Input.Release(rest);
                return "";
            case "axis":
                // "Mouse X 0.5" gives axis "Mouse X" and value 0.5, while "Mouse X" alone fails
                // because "X" is not a number.
                int last = rest.LastIndexOf(' ');
                float value;
                if (last < 0 || !TryFloat(rest.Substring(last + 1), out value))
                {
                    return "error: axis needs a name and a value";
                }
                string axis = rest.Substring(0, last).Trim();
                if (!Axes.Contains(axis))
                {
                    return "error: unknown axis '" + axis + "'";
                }
                Input.SetAxis(axis, value);
                return "";
            case "click":
                return Click(rest);
            case "show":
                return Show();
            case "where":
                return Where(rest);
            case "quit":
                return "";
            default:
                return "error: unknown command '" + command + "'";
        }
    }

    /// <summary>
    /// Accepts a name from Buttons or any KeyCode name, case-sensitively. A leading digit skips the
    /// enum lookup because Enum.TryParse also accepts numeric strings such as "13".
    /// </summary>
    static bool IsButton(string name)
    {
        KeyCode key;
        return Buttons.Contains(name) || (name.Length > 0 && !char.IsDigit(name[0]) && Enum.TryParse(name, false, out key));
    }

    /// <summary>
    /// Acts on the first active object under the canvas, in hierarchy order, whose name matches
    /// exactly and that has a Button or Toggle. A same-named object with neither is passed over,
    /// and a Button wins over a Toggle on the same object. Inactive menus are skipped, so a name
    /// repeated across menus, such as "Button - Back", reaches only the copies in active menus.
    /// </summary>
    static string Click(string name)
    {
        Transform canvas = CanvasTransform();
        if (canvas != null)
        {
            foreach (Transform t in ActiveBelow(canvas))
            {
                if (t.name != name) continue;
                Button button = t.GetComponent<Button>();
                Toggle toggle = t.GetComponent<Toggle>();
                if (button == null && toggle == null) continue;
                try
                {
                    if (button != null) button.onClick.Invoke();
                    else toggle.isOn = !toggle.isOn; // raises onValueChanged
                }
                catch (Exception e)
                {
                    // Unity logs an exception thrown by a UI callback and carries on.
                    return "error: '" + name + "' threw " + e.GetType().Name + ": " + e.Message;
                }
                return "";
            }
        }
        return "error: no active button or toggle named '" + name + "'";
    }

    /// <summary>Each active UI object under the canvas, indented by depth, with its text; then the camera.</summary>
    static string Show()
    {
        // The canvas object itself is not printed, so its children start at depth 0. The camera
        // line always comes last and reads "camera none" when there is no main camera.
        StringBuilder output = new StringBuilder();
        Transform canvas = CanvasTransform();
        if (canvas != null)
        {
            foreach (Transform child in canvas)
            {
                ShowTree(child, 0, output);
            }
        }
        Camera camera = Camera.main;
        output.Append("camera ").Append(camera != null ? Format(camera.transform.position) : "none");
        return output.ToString();
    }

    /// <summary>
    /// Returning before recursing hides an inactive object's whole subtree. Text becomes one line:
    /// A, CR LF, B, LF prints as "A | B". At depth 2 a line is indented four spaces.
    /// </summary>
    static void ShowTree(Transform t, int depth, StringBuilder output)
    {
        if (!t.gameObject.activeSelf) return;
        output.Append(' ', depth * 2).Append(t.name);
        Text text = t.GetComponent<Text>();
        if (text != null && !string.IsNullOrEmpty(text.text))
        {
            output.Append(": ").Append(text.text.TrimEnd('\n').Replace("\r", "").Replace("\n", " | "));
        }
        Toggle toggle = t.GetComponent<Toggle>();
        if (toggle != null)
        {
            output.Append(toggle.isOn ? " [on]" : " [off]");
        }
        output.Append('\n');
        foreach (Transform child in t)
        {
            ShowTree(child, depth + 1, output);
        }
    }

    /// <summary>
    /// Searches every root of the active scene rather than the canvas. Every active match gets its
    /// own line with its world position, so duplicate names all appear.
    /// </summary>
    static string Where(string name)
    {
        if (name.Length == 0)
        {
            return "error: where needs an object name";
        }
        List<string> lines = new List<string>();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach (Transform t in ActiveBelow(root.transform))
            {
                if (t.name == name)
                {
                    lines.Add(name + " " + Format(t.position));
                }
            }
        }
        return lines.Count > 0 ? string.Join("\n", lines) : "error: no active object named '" + name + "'";
    }

    static Transform CanvasTransform()
    {
        Camera camera = Camera.main;
        Canvas canvas = camera != null ? camera.GetComponentInChildren<Canvas>() : null;
        return canvas != null ? canvas.transform : null;
    }

    /// <summary>The object and its active descendants in hierarchy order, skipping inactive branches.</summary>
    static IEnumerable<Transform> ActiveBelow(Transform t)
    {
        // Yields lazily, so the caller runs between steps; copying the children first keeps a
        // caller's action, such as a click handler moving objects, from changing the set this
        // level walks.
        if (!t.gameObject.activeSelf) yield break;
        yield return t;
        List<Transform> children = new List<Transform>();
        foreach (Transform child in t) children.Add(child);
        foreach (Transform child in children)
        {
            foreach (Transform d in ActiveBelow(child)) yield return d;
        }
    }

    static bool TryFloat(string s, out float value)
    {
        // "0.5" and "-1e2" parse; "0,5" does not.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    static string Format(Vector3 v)
    {
        // (0, 0.05, 40) prints as (0.00, 0.05, 40.00).
        return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", v.x, v.y, v.z);
    }
}
