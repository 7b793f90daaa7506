// Stand-in for the Unity player: loads the game assembly by reflection (it knows no game class), boots
// the first scene through UnityEngine.Host and runs frames at a fixed 1/60 s step on commands read one a
// line from standard input. Input commands set the device state and run the frames that make them felt.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

static class Program
{
    const string Usage = "commands: frames N | seconds S | key K | hold K | release K | pad BUTTON | stick L|R X Y | mouse DX DY | scroll N"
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
            case "stick":
                string[] st = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string side = st.Length == 3 ? st[0].ToUpperInvariant() : "";
                if (side != "L" && side != "R") throw new FormatException("usage: stick L|R X Y");
                HostInput.Stick(side == "L", Num(st[1]), Num(st[2])); break;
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
            case "aim": Console.WriteLine(HostMoves.Aim(Need(arg, "aim NAME"))); break;
            case "goto": Console.WriteLine(HostMoves.GoTo(Need(arg, "goto NAME"))); break;
            case "screen": Console.WriteLine(HostInput.DescribeScreen()); break;
            case "quit": return false;
            default: Console.WriteLine(Usage); break;
        }
        return true;
    }

    /// <summary>
    /// Game time passes only here, one 1/60 s frame per Host.Step, so nothing runs between
    /// commands, unlike a Unity player, whose frames keep running in real time. Stepping stops
    /// early once Host.Running turns false.
    /// </summary>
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
}
