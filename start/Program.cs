// Plays the host's part: loads the mod from a folder (the repo root by default) as the host does,
// then runs one frame for each line typed. The lines are listed in the README.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;

// The mod folder comes from the first argument, or the working directory when none is given. It is
// made absolute so that LoadData finds Defs and Languages under it.
var pack = new ModContentPack(Path.GetFullPath(args.Length > 0 ? args[0] : "."));
// Settings files go to the second argument, or to a fixed temp subfolder. A settings file written
// there in one run is read back when the next run constructs the mod.
ModSettings.ConfigFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "ToggleZoomConfig");
var assembly = Assembly.Load("ToggleZoom");
// Binds the [DefOf] fields and Keyed texts before any mod or component is constructed, in the same
// order the host uses.
pack.LoadData(assembly);
// Each Mod subclass in the assembly is constructed with the pack, and each GameComponent subclass
// with the one Game.
var mods = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)))
    .Select(t => (Mod)Activator.CreateInstance(t, pack)).ToList();
var game = new Game();
var components = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GameComponent)))
    .Select(t => (GameComponent)Activator.CreateInstance(t, game)).ToList();
var cam = Find.CameraDriver;

// Prints each mod's category header and its drawn page. It then clears Clicked so that a click
// counts for one draw only. If the topmost window is a float menu, its options are listed.
void DrawSettings()
{
    foreach (var mod in mods)
    {
        Console.WriteLine("== " + mod.SettingsCategory());
        mod.DoSettingsWindowContents(new Rect());
    }
    Listing_Standard.Clicked = null;
    if (Find.WindowStack.Windows.LastOrDefault() is FloatMenu menu)
        Console.WriteLine("menu: " + string.Join(" | ", menu.options.Select(o => o.Label)));
}

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splits into at most two parts, so "pan X Z" keeps both numbers together in arg.
    var words = line.Trim().Split(' ', 2);
    var arg = words.Length > 1 ? words[1] : "";
    try
    {
        switch (words[0])
        {
            case "": break;
            case "press": Input.KeysDown.Add(Enum.Parse<KeyCode>(arg)); break;
            case "hold": Input.Held.Add(Enum.Parse<KeyCode>(arg)); break;
            case "release": Input.Held.Remove(Enum.Parse<KeyCode>(arg)); break;
            case "mouse": Input.MouseDown.Add(int.Parse(arg)); break;
            case "scroll": cam.SetRootPosAndSize(cam.rootPos, float.Parse(arg)); break;
            case "pan":
                // If the second number is missing, reading xz[1] throws, and the catch below
                // prints the usage text.
                var xz = arg.Split(' ').Select(float.Parse).ToArray();
                cam.SetRootPosAndSize(new Vector3(xz[0], 0, xz[1]), cam.RootSize);
                break;
            case "leave": Current.ProgramState = ProgramState.Entry; break;
            case "enter": Current.ProgramState = ProgramState.Playing; break;
            case "close": Find.CurrentMap = null; break;
            case "open": Find.CurrentMap = new Map(); break;
            case "settings": DrawSettings(); break;
            case "click": Listing_Standard.Clicked = arg; DrawSettings(); break;
            case "pick": Find.WindowStack.Choose(arg); DrawSettings(); break;
            default: throw new FormatException();
        }
    }
    catch (Exception)
    {
        // An unknown word or unparsable argument skips the frame, so components are not updated
        // for that line.
        Console.WriteLine("lines: (empty) | press KEY | hold KEY | release KEY | mouse INDEX | scroll SIZE | pan X Z"
            + " | leave | enter | close | open | settings | click TEXT | pick LABEL");
        continue;
    }
    // A frame runs after the line's input is applied. Clearing KeysDown and MouseDown afterwards
    // makes a press last exactly one frame, while Held keys stay until release.
    foreach (var component in components)
        component.GameComponentUpdate();
    Input.KeysDown.Clear();
    Input.MouseDown.Clear();
    Console.WriteLine($"camera {cam.rootPos} size {cam.RootSize}");
}
