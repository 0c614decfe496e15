// Does the loader's and the game's part on the stand-ins in stubs/: puts a world in place, loads
// the plug-in as the loader does and runs two frames as the engine does, printing what is drawn.
// Run as: dotnet run --project example -- DAY FRACTION [linear]
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using WorldClock;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int day) ||
            !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float fraction))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- DAY FRACTION [linear]");
            return 2;
        }

        SetUp(day, fraction, args.Length > 2 && args[2] == "linear");
        var plugin = Load();
        for (int frame = 1; frame <= 2; frame++)
        {
            Frame(plugin);
            Console.WriteLine($"Frame {frame}:");
            foreach (var drawn in GUI.Drawn)
                Console.WriteLine(FormattableString.Invariant(
                    $"  ({drawn.Rect.x:0.#}, {drawn.Rect.y:0.#}, {drawn.Rect.width:0.#} x {drawn.Rect.height:0.#}) {drawn.Font ?? "label font"}: {drawn.Text}"));
            Time.unscaledTime += 1f / 60f;
        }
        return 0;
    }

    // The game's part: the screen, the colour space, the fonts the plug-in names, and a local
    // player in a world on the given day.
    public static void SetUp(int day, float fraction, bool linear)
    {
        Screen.width = 1920;
        Screen.height = 1080;
        QualitySettings.activeColorSpace = linear ? ColorSpace.Linear : ColorSpace.Gamma;
        foreach (string name in new[] { "Norsebold", "Norse", "AveriaSansLibre-Bold" })
            new Font(name);
        Player.m_localPlayer = new Player();
        Hud.instance = new Hud();
        EnvMan.instance = new EnvMan { Day = day, DayFraction = fraction };
        ZNet.instance = new ZNet();
    }

    // The loader creates the plug-in, and the engine calls its Awake once.
    public static WorldClockPlugin Load()
    {
        var plugin = new WorldClockPlugin();
        Call(plugin, "Awake");
        return plugin;
    }

    // One frame: Update, then OnGUI, which draws afresh.
    public static void Frame(WorldClockPlugin plugin)
    {
        GUI.Drawn.Clear();
        Call(plugin, "Update");
        Call(plugin, "OnGUI");
    }

    private static void Call(WorldClockPlugin plugin, string method) =>
        typeof(WorldClockPlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(plugin, null);
}
