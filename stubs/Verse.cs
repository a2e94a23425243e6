// Stand-in for the host program (RimWorld's Verse): only the members that src/ calls, plus the host
// side that loads the mod's data, plays the player's clicks and keeps what was shown. Not the real game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public readonly string RootDir;
        public ModContentPack(string rootDir) { RootDir = rootDir; }

        // Host side: binds Defs/*.xml to the [DefOf] fields of the mod's assembly and loads the Keyed texts.
        public void LoadData(Assembly modAssembly)
        {
            var defs = Directory.GetFiles(Path.Combine(RootDir, "Defs"), "*.xml", SearchOption.AllDirectories)
                .SelectMany(file => XDocument.Load(file).Root.Elements("KeyBindingDef"))
                .Select(e => new KeyBindingDef
                {
                    defName = (string)e.Element("defName"),
                    defaultKeyCodeA = (KeyCode)Enum.Parse(typeof(KeyCode), (string)e.Element("defaultKeyCodeA"))
                })
                .ToDictionary(def => def.defName);
            foreach (var type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(DefOf), false)))
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, defs.TryGetValue(field.Name, out var def) ? def : null);
            foreach (var file in Directory.GetFiles(Path.Combine(RootDir, "Languages", "English", "Keyed"), "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                    Translator.Keyed[e.Name.LocalName] = e.Value;
        }
    }

    public static class Translator
    {
        public static readonly Dictionary<string, string> Keyed = new Dictionary<string, string>();
        public static string Translate(this string key) => Keyed.TryGetValue(key, out var text) ? text : key;
    }

    public abstract class Mod
    {
        public Mod(ModContentPack content) { }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            var settings = new T { path = Path.Combine(ModSettings.ConfigFolder, GetType().Name + "_" + typeof(T).Name + ".xml") };
            if (File.Exists(settings.path))
                Scribe_Values.Expose(settings, XDocument.Load(settings.path).Root, false);
            return settings;
        }

        public virtual string SettingsCategory() => "";
        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public abstract class ModSettings
    {
        // Host side: the folder that settings files are kept in.
        public static string ConfigFolder;
        internal string path;

        public virtual void ExposeData() { }

        public void Write()
        {
            var root = new XElement("SettingsBlock");
            Scribe_Values.Expose(this, root, true);
            Directory.CreateDirectory(ConfigFolder);
            root.Save(path);
        }
    }

    public static class Scribe_Values
    {
        static XElement node;
        static bool saving;

        internal static void Expose(ModSettings settings, XElement root, bool save)
        {
            node = root;
            saving = save;
            settings.ExposeData();
        }

        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (saving)
            {
                node.Add(new XElement(label, value));
                return;
            }
            var e = node.Element(label);
            value = e == null ? defaultValue
                : typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), e.Value) : (T)Convert.ChangeType(e.Value, typeof(T));
        }
    }

    public class Listing_Standard
    {
        // Host side: what the last draw showed, in order, and the button text that the player clicks.
        public static readonly List<string> Drawn = new List<string>();
        public static string Clicked;

        public void Begin(Rect rect) => Drawn.Clear();
        public void Label(string label) => Show(label);
        public bool ButtonText(string label)
        {
            Show("[" + label + "]");
            return GUI.enabled && label == Clicked;
        }
        public void Gap(float height) { }
        public void End() { }

        static void Show(string text)
        {
            text += GUI.enabled ? "" : " (greyed)";
            Console.WriteLine(text);
            Drawn.Add(text);
        }
    }

    public class Window { }

    public class FloatMenuOption
    {
        public readonly string Label;
        readonly Action action;
        public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
        internal void Chosen() => action();
    }

    public class FloatMenu : Window
    {
        public readonly List<FloatMenuOption> options;
        public FloatMenu(List<FloatMenuOption> options) { this.options = options; }
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();
        public void Add(Window window) => Windows.Add(window);

        // Host side: picks an option of the topmost float menu by its label, runs it and closes the menu.
        public void Choose(string label)
        {
            var menu = Windows.OfType<FloatMenu>().LastOrDefault();
            var option = menu?.options.Find(o => o.Label == label);
            if (option == null)
                return;
            Windows.Remove(menu);
            option.Chosen();
        }
    }

    public class CameraDriver
    {
        public Vector3 rootPos;
        public float RootSize { get; private set; } = 24f;
        // The camera stands above its ground point at a height taken from the size.
        public Transform transform => new Transform { position = new Vector3(rootPos.x, 15f + RootSize, rootPos.z) };

        public void SetRootPosAndSize(Vector3 rootPos, float rootSize)
        {
            this.rootPos = rootPos;
            RootSize = rootSize;
        }
    }

    public class Map { }
    public class Game { }
    public enum ProgramState { Entry, Playing }

    public static class Current { public static ProgramState ProgramState = ProgramState.Playing; }

    public static class Find
    {
        public static WindowStack WindowStack = new WindowStack();
        public static CameraDriver CameraDriver = new CameraDriver();
        public static Map CurrentMap = new Map();
    }

    public abstract class GameComponent { public virtual void GameComponentUpdate() { } }

    public class MessageTypeDef { }

    public static class Messages
    {
        // Host side: the texts shown, in order.
        public static readonly List<string> Shown = new List<string>();
        public static void Message(string text, MessageTypeDef type, bool historical)
        {
            Console.WriteLine(text);
            Shown.Add(text);
        }
    }

    public class KeyBindingDef
    {
        public string defName;
        public KeyCode defaultKeyCodeA;
        public bool JustPressed => Input.KeysDown.Contains(defaultKeyCodeA);
    }

    // The real host flags a DefOf read before defs are bound; this stand-in binds them before any read.
    public static class DefOfHelper { public static void EnsureInitializedInCtor(Type defOf) { } }
}
