// Stand-in for the Unity player: loads the game assembly by reflection (it knows no game class), boots
// the first scene through UnityEngine.Host and runs frames at a fixed 1/60 s step on commands read one a
// line from standard input. Input commands set the device state and run the frames that make them felt.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Program
{
    const string Usage = "commands: frames N | seconds S | key K | hold K | release K | pad BUTTON | mouse DX DY | scroll N"
        + " | click [LABEL] | rclick | aim NAME | goto NAME | screen | quit";

    static int Main(string[] args)
    {
        string scene = "MainMenu", data = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else scene = args[i];
        }
        Assembly game = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Project.dll"));
        try { Host.Boot(game, scene, data == null ? null : Path.GetFullPath(data)); }
        catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 1; }
        string line;
        while (Host.Running && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            try { if (!Run(w[0].ToLowerInvariant(), w.Length > 1 ? w[1].Trim() : "")) break; }
            catch (FormatException e) { Console.WriteLine(w[0] + ": " + e.Message); }
            catch (Exception e) { Console.WriteLine(e); }
        }
        Application.Quit(); // closing the player saves PlayerPrefs, as Unity does
        return 0;
    }

    static bool Run(string cmd, string arg)
    {
        switch (cmd)
        {
            case "frames": Step(int.Parse(Need(arg, "frames N"), CultureInfo.InvariantCulture)); break;
            case "seconds": Step((int)Math.Round(Num(Need(arg, "seconds S")) * 60)); break;
            case "key": HostInput.Tap(Key(arg)); Step(2); break;
            case "hold": HostInput.Hold(Key(arg)); break;
            case "release": HostInput.Release(Key(arg)); break;
            case "pad":
                if (HostInput.Pad(Need(arg, "pad BUTTON"))) Step(2); else Console.WriteLine("pad: unknown button " + arg);
                break;
            case "mouse":
                string[] m = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (m.Length != 2) throw new FormatException("usage: mouse DX DY");
                HostInput.MouseMove(Num(m[0]), Num(m[1])); Step(1); break;
            case "scroll": HostInput.Scroll(Num(Need(arg, "scroll N"))); Step(1); break;
            case "click":
                HostInput.Click(arg.Length > 0 ? arg : null);
                for (int i = 0; i < 10 && HostInput.ClickPending && Host.Running; i++) Host.Step(1);
                if (arg.Length > 0 && !HostInput.LastClickHit) Console.WriteLine("click: nothing labelled " + arg);
                Step(1);
                break;
            case "rclick": HostInput.RightClick(); Step(2); break;
            case "aim": Aim(Find(Need(arg, "aim NAME")), arg); break;
            case "goto": GoTo(Need(arg, "goto NAME")); break;
            case "screen": Console.WriteLine(HostInput.DescribeScreen()); break;
            case "quit": return false;
            default: Console.WriteLine(Usage); break;
        }
        return true;
    }

    static void Step(int n) { for (int i = 0; i < n && Host.Running; i++) Host.Step(1); }

    static string Need(string arg, string usage) => arg.Length > 0 ? arg : throw new FormatException("usage: " + usage);

    static float Num(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

    static KeyCode Key(string s)
    {
        Need(s, "key|hold|release KEYCODE (e.g. E, Return, Escape, Space, F1, Alpha1, DownArrow)");
        string a = s.ToLowerInvariant() switch
        {
            "enter" => "Return", "esc" => "Escape", "up" => "UpArrow", "down" => "DownArrow", "left" => "LeftArrow",
            "right" => "RightArrow", "shift" => "LeftShift", "ctrl" => "LeftControl", "alt" => "LeftAlt", _ => s
        };
        if (a.Length == 1 && char.IsDigit(a[0])) a = "Alpha" + a;
        if (char.IsLetter(a[0]) && Enum.TryParse(a, true, out KeyCode k)) return k;
        throw new FormatException("unknown KeyCode " + s);
    }

    // Finds the object by name as a tester names it: exact name first, then a name containing it;
    // active objects before inactive ones, the nearest to the camera among equals.
    static GameObject Find(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go != null) return go;
        Vector3 eye = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
        return Resources.FindObjectsOfTypeAll<Transform>()
            .Where(t => t != null && t.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
            .OrderBy(t => string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenBy(t => t.gameObject.activeInHierarchy ? 0 : 1)
            .ThenBy(t => (t.position - eye).sqrMagnitude)
            .Select(t => t.gameObject).FirstOrDefault();
    }

    // What the eye aims at: the object's solid colliders, else any colliders, else renderers, else its origin.
    static Bounds Shape(GameObject go)
    {
        Bounds[] b = go.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).Select(c => c.bounds).ToArray();
        if (b.Length == 0) b = go.GetComponentsInChildren<Collider>().Select(c => c.bounds).ToArray();
        if (b.Length == 0) b = go.GetComponentsInChildren<Renderer>().Select(r => r.bounds).ToArray();
        if (b.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
        Bounds all = b[0];
        foreach (Bounds x in b) all.Encapsulate(x);
        return all;
    }

    static float Yaw(Vector3 v) => MathF.Atan2(v.x, v.z) * 180f / MathF.PI;
    static float Pitch(Vector3 v) => MathF.Asin(Math.Clamp(v.normalized.y, -1f, 1f)) * 180f / MathF.PI;
    static float Wrap(float a) { a %= 360f; return a > 180f ? a - 360f : a < -180f ? a + 360f : a; }

    // Turns the view with mouse movement only, learning how far the game turns per unit of movement.
    static void Aim(GameObject go, string name)
    {
        if (go == null) { Console.WriteLine("aim: nothing named " + name); return; }
        Vector3 target = Shape(go).center;
        float gx = 0, gy = 0, px = 4, py = 4, ey = 0, ep = 0;
        int frames = 0, still = 0;
        for (; Host.Running; frames++)
        {
            Camera cam = Camera.main;
            if (cam == null) { Console.WriteLine("aim: no main camera"); return; }
            Vector3 f0 = cam.transform.forward, dir = target - cam.transform.position;
            ey = Wrap(Yaw(dir) - Yaw(f0));
            ep = Pitch(dir) - Pitch(f0);
            if ((MathF.Abs(ey) < 1f && MathF.Abs(ep) < 1f) || frames >= 60 || still >= 5) break;
            float dx = MathF.Abs(ey) < 0.5f ? 0 : gx != 0 ? ey / gx : MathF.Sign(ey) * px;
            float dy = MathF.Abs(ep) < 0.5f ? 0 : gy != 0 ? ep / gy : MathF.Sign(ep) * py;
            HostInput.MouseMove(dx, dy);
            Host.Step(1);
            if (Camera.main == null) continue;
            Vector3 f1 = Camera.main.transform.forward;
            float ty = Wrap(Yaw(f1) - Yaw(f0)), tp = Pitch(f1) - Pitch(f0);
            bool moved = false;
            if (dx != 0 && MathF.Abs(ty) > 0.01f) { gx = ty / dx; moved = true; } else if (dx != 0 && gx == 0) px *= 4;
            if (dy != 0 && MathF.Abs(tp) > 0.01f) { gy = tp / dy; moved = true; } else if (dy != 0 && gy == 0) py *= 4;
            still = moved ? 0 : still + 1;
        }
        float off = MathF.Sqrt(ey * ey + ep * ep);
        Console.WriteLine($"aim: {go.name} {off.ToString("0.0", CultureInfo.InvariantCulture)} deg off after {frames} frames"
            + (still >= 5 ? " (the view does not turn further)" : ""));
    }

    // Puts the player 1.2 m in front of the object on the side it stands, on the floor there, then aims.
    static void GoTo(string name)
    {
        GameObject go = Find(name);
        if (go == null) { Console.WriteLine("goto: nothing named " + name); return; }
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null) { Console.WriteLine("goto: no object tagged Player"); return; }
        Transform p = player.transform;
        Bounds b = Shape(go);
        Vector3 d = p.position - b.center;
        d.y = 0;
        if (d.sqrMagnitude < 0.01f) { d = go.transform.forward; d.y = 0; }
        if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
        d = d.normalized;
        CharacterController cc = player.GetComponent<CharacterController>();
        float feet = Floor(p.position + Vector3.up * 0.5f, player) ?? (cc != null ? cc.bounds.min.y : p.position.y);
        float above = p.position.y - feet;
        // On another floor the floor is looked for from just above the target's own bottom.
        float probe = MathF.Abs(b.min.y - feet) < 2f ? p.position.y + 0.5f : b.min.y + 0.5f;
        // The player's side first; where there is no floor within reach there, or a wall hides the
        // object, the other sides.
        Vector3 dest = Vector3.zero;
        foreach (Vector3 side in new[] { d, -d, new Vector3(d.z, 0, -d.x), new Vector3(-d.z, 0, d.x) })
        {
            float edge = MathF.Min(MathF.Abs(side.x) > 1e-4f ? b.extents.x / MathF.Abs(side.x) : float.MaxValue,
                                   MathF.Abs(side.z) > 1e-4f ? b.extents.z / MathF.Abs(side.z) : float.MaxValue);
            Vector3 at = b.center + side * (edge + 1.2f);
            float? floor = Floor(new Vector3(at.x, probe, at.z), player);
            if (side == d) dest = new Vector3(at.x, (floor ?? feet) + above, at.z);
            if (floor == null || probe - floor >= 3f) continue;
            at.y = floor.Value + 1.6f;
            Vector3 look = b.center - at;
            if (Physics.RaycastAll(at, look.normalized, look.magnitude, ~0, QueryTriggerInteraction.Ignore)
                .All(h => h.collider.transform.IsChildOf(go.transform) || h.collider.transform.IsChildOf(p)))
            {
                dest = new Vector3(at.x, floor.Value + above, at.z);
                break;
            }
        }
        bool was = cc != null && cc.enabled;
        if (cc != null) cc.enabled = false;
        p.position = dest;
        if (cc != null) cc.enabled = was;
        Step(1);
        Aim(go, name);
    }

    // Height of the nearest surface below a point, not counting the player's own colliders.
    static float? Floor(Vector3 from, GameObject player)
    {
        RaycastHit[] hits = Physics.RaycastAll(from, Vector3.down, 20f, ~0, QueryTriggerInteraction.Ignore);
        float? y = null;
        foreach (RaycastHit h in hits)
            if (!h.collider.transform.IsChildOf(player.transform) && (y == null || h.point.y > y)) y = h.point.y;
        return y;
    }
}
