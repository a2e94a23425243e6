/*
 * xUnit tests drive ZoomComponent and the mod's settings page through the stubbed host, with the
 * stub standing in for a running game. The constructor resets every static the tests touch and
 * gives each test an empty settings folder. Frame plays one host frame: it sets this frame's key
 * and mouse presses, then updates the component. Tests run one at a time because Input, Find,
 * Messages, GUI and ToggleZoomMod.Settings are shared statics.
 */
using System;
using System.IO;
using System.Linq;
using ToggleZoom;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ToggleZoomTests
{
    /// <summary>
    /// Four levels up from the test output folder is taken as the repo root, which holds the Defs
    /// and Languages folders that LoadData reads.
    /// </summary>
    readonly ModContentPack pack = new ModContentPack(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../..")));
    readonly ZoomComponent zoom;
    readonly CameraDriver cam;

    public ToggleZoomTests()
    {
        // A new GUID folder per test means no settings file exists at first, so defaults apply and
        // writes from one test never reach another.
        ModSettings.ConfigFolder = Path.Combine(Path.GetTempPath(), "ToggleZoomTests", Guid.NewGuid().ToString());
        pack.LoadData(typeof(ToggleZoomMod).Assembly);
        // The instance is discarded; the tests read the settings through the static
        // ToggleZoomMod.Settings.
        new ToggleZoomMod(pack);
        zoom = new ZoomComponent(new Game());
        // A fresh driver starts at the origin with size 24, the unzoomed size the asserts expect;
        // 60 is the zoomed-out size.
        cam = Find.CameraDriver = new CameraDriver();
        Find.WindowStack = new WindowStack();
        Find.CurrentMap = new Map();
        Current.ProgramState = ProgramState.Playing;
        Input.Held.Clear();
        Messages.Shown.Clear();
        Listing_Standard.Clicked = null;
        GUI.enabled = true;
    }

    /// <summary>
    /// KeyCode.None and a negative mouse index each mean that nothing went down this frame.
    /// </summary>
    void Frame(KeyCode key = KeyCode.None, int mouse = -1)
    {
        Input.KeysDown.Clear();
        Input.MouseDown.Clear();
        if (key != KeyCode.None) Input.KeysDown.Add(key);
        if (mouse >= 0) Input.MouseDown.Add(mouse);
        zoom.GameComponentUpdate();
    }

    void Combo(ModifierKey modifier, MouseButtonOption button)
    {
        ToggleZoomMod.Settings.comboMode = ExtraComboMode.ExtraCombo;
        ToggleZoomMod.Settings.modifier = modifier;
        ToggleZoomMod.Settings.mouseButton = button;
    }

    [Fact]
    public void KeyBindingZoomsOutKeepingTheGroundPointAndRestores()
    {
        cam.SetRootPosAndSize(new Vector3(10, 0, 20), 24);
        Frame(KeyCode.Z);
        Assert.Equal(60, cam.RootSize);
        Assert.Equal((10f, 0f, 20f), (cam.rootPos.x, cam.rootPos.y, cam.rootPos.z));
        // Moving to (50, 5) while zoomed is discarded on restore, which returns to (10, 20) at
        // size 24.
        cam.SetRootPosAndSize(new Vector3(50, 0, 5), 60);
        Frame(KeyCode.Z);
        Assert.Equal(24, cam.RootSize);
        Assert.Equal((10f, 0f, 20f), (cam.rootPos.x, cam.rootPos.y, cam.rootPos.z));
        Assert.Equal(new[] { "Zoomed out", "Zoom restored" }, Messages.Shown);
    }

    [Fact]
    public void ScrollIsUndoneOnlyWhileZoomed()
    {
        Frame(KeyCode.Z);
        // A scroll to 30 while zoomed is put back to 60 on the next frame. After the restore, the
        // same scroll stays at 30.
        cam.SetRootPosAndSize(cam.rootPos, 30);
        Frame();
        Assert.Equal(60, cam.RootSize);
        Frame(KeyCode.Z);
        cam.SetRootPosAndSize(cam.rootPos, 30);
        Frame();
        Assert.Equal(30, cam.RootSize);
    }

    [Fact]
    public void ExtraComboTogglesWithEitherModifierKeyAndNotInNoneMode()
    {
        // Mouse5 is mouse index 4, and holding RightControl satisfies Ctrl.
        Combo(ModifierKey.Ctrl, MouseButtonOption.Mouse5);
        Input.Held.Add(KeyCode.RightControl);
        Frame(mouse: 4);
        Assert.Equal(60, cam.RootSize);
        Input.Held.Clear();
        Input.Held.Add(KeyCode.LeftControl);
        Frame(mouse: 4);
        Assert.Equal(24, cam.RootSize);
        ToggleZoomMod.Settings.comboMode = ExtraComboMode.None;
        Frame(mouse: 4);
        Assert.Equal(24, cam.RootSize);
        // Only the two toggles produced messages; the press in None mode added none.
        Assert.Equal(2, Messages.Shown.Count);
    }

    [Fact]
    public void PressOutsidePlayOrWithoutMapDoesNothing()
    {
        Current.ProgramState = ProgramState.Entry;
        Frame(KeyCode.Z);
        Current.ProgramState = ProgramState.Playing;
        Find.CurrentMap = null;
        Frame(KeyCode.Z);
        Assert.Equal(24, cam.RootSize);
        Assert.Empty(Messages.Shown);
        Find.CurrentMap = new Map();
        cam.SetRootPosAndSize(new Vector3(3, 0, 4), 24);
        // Two presses zoom out and then restore, ending at the starting point and size.
        Frame(KeyCode.Z);
        Frame(KeyCode.Z);
        Assert.Equal((3f, 24f), (cam.rootPos.x, cam.RootSize));
    }

    [Fact]
    public void SettingsPagePicksModesThroughFloatMenusAndWritesOnDraw()
    {
        var mod = new ToggleZoomMod(pack);
        void Click(string text)
        {
            Listing_Standard.Clicked = text;
            mod.DoSettingsWindowContents(new Rect());
        }
        // In None mode the other buttons are drawn greyed, so clicking Mouse4 opens no menu, and
        // GUI.enabled is true again after drawing.
        Click("Mouse4");
        Assert.Equal(new[] { "Extra combo mode", "[None]", "Modifier key (greyed)", "[None] (greyed)",
            "Mouse button (greyed)", "[Mouse4] (greyed)" }, Listing_Standard.Drawn);
        Assert.Empty(Find.WindowStack.Windows);
        Assert.True(GUI.enabled);
        Click("None");
        var menu = Assert.IsType<FloatMenu>(Assert.Single(Find.WindowStack.Windows));
        Assert.Equal(new[] { "None", "ExtraCombo" }, menu.options.Select(o => o.Label));
        Find.WindowStack.Choose("ExtraCombo");
        // Click(null) only redraws the page; with ExtraCombo chosen, the mouse button is no longer
        // greyed.
        Click(null);
        Assert.Equal("[Mouse4]", Listing_Standard.Drawn.Last());
        Click("None");
        // The mode button now reads ExtraCombo, so "None" matches only the modifier button, whose
        // menu lists Ctrl second.
        Assert.Equal("Ctrl", Assert.IsType<FloatMenu>(Assert.Single(Find.WindowStack.Windows)).options[1].Label);
        Find.WindowStack.Choose("Ctrl");
        Click("Mouse4");
        Find.WindowStack.Choose("Mouse5");
        Click(null);
        // A new mod reads back the picks from the file. The test never called Write, so the picks
        // were saved while the page was drawn.
        var loaded = new ToggleZoomMod(pack).GetSettings<ToggleZoomSettings>();
        Assert.Equal((ExtraComboMode.ExtraCombo, ModifierKey.Ctrl, MouseButtonOption.Mouse5),
            (loaded.comboMode, loaded.modifier, loaded.mouseButton));
    }

    [Fact]
    public void SettingsPersistAndDefaultWhenNothingIsSaved()
    {
        // With no saved file, the defaults are None, None and Mouse4.
        Assert.Equal((ExtraComboMode.None, ModifierKey.None, MouseButtonOption.Mouse4),
            (ToggleZoomMod.Settings.comboMode, ToggleZoomMod.Settings.modifier, ToggleZoomMod.Settings.mouseButton));
        Combo(ModifierKey.Shift, MouseButtonOption.Mouse3);
        ToggleZoomMod.Settings.Write();
        new ToggleZoomMod(pack);
        Assert.Equal((ExtraComboMode.ExtraCombo, ModifierKey.Shift, MouseButtonOption.Mouse3),
            (ToggleZoomMod.Settings.comboMode, ToggleZoomMod.Settings.modifier, ToggleZoomMod.Settings.mouseButton));
    }

    /// <summary>
    /// The rows map Mouse3, Mouse4 and Mouse5 to indices 2, 3 and 4. A None modifier fires with no
    /// key held, while a wrong modifier or index leaves the size at 24.
    /// </summary>
    [Theory]
    [InlineData(ModifierKey.None, MouseButtonOption.Mouse4, KeyCode.None, 3, true)]
    [InlineData(ModifierKey.Alt, MouseButtonOption.Mouse4, KeyCode.RightAlt, -1, false)]
    [InlineData(ModifierKey.Shift, MouseButtonOption.Mouse4, KeyCode.LeftShift, 4, false)]
    [InlineData(ModifierKey.Ctrl, MouseButtonOption.Mouse4, KeyCode.LeftAlt, 3, false)]
    [InlineData(ModifierKey.Alt, MouseButtonOption.Mouse3, KeyCode.LeftAlt, 2, true)]
    [InlineData(ModifierKey.Shift, MouseButtonOption.Mouse5, KeyCode.RightShift, 4, true)]
    public void ComboFiresOnlyWithItsModifierAndMouseIndex(ModifierKey modifier, MouseButtonOption button, KeyCode held, int mouse, bool fires)
    {
        Combo(modifier, button);
        Input.Held.Add(held);
        Frame(mouse: mouse);
        Assert.Equal(fires ? 60 : 24, cam.RootSize);
    }
}
