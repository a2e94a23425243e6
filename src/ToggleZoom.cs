/*
 * Switches the map camera between a fixed far zoom and the view the player had before, driven by a
 * per-frame game component. Each frame, ZoomComponent.GameComponentUpdate first forces the zoomed
 * view back to the fixed size while zoomed. It then checks the key binding and the optional
 * modifier-plus-mouse combo, and calls Toggle only while a map is being played. Toggle saves the
 * camera's ground position and root size before zooming out, and restores them on the next toggle.
 * The combo reads settings through the static ToggleZoomMod.Settings, which the mod constructor
 * fills and the float-menu settings page edits.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace ToggleZoom
{
    // ---------- DefOf ----------
    [DefOf]
    public static class KeyBindingDefOfToggleZoom
    {
        /// <summary>
        /// Filled by the DefOf system from the key binding def of the same name;
        /// GameComponentUpdate reads its JustPressed every frame.
        /// </summary>
        public static KeyBindingDef ToggleZoom_Key;
        /// <summary>
        /// Marks the class as being initialized, so reading the field before defs are loaded is
        /// flagged.
        /// </summary>
        static KeyBindingDefOfToggleZoom()
            => DefOfHelper.EnsureInitializedInCtor(typeof(KeyBindingDefOfToggleZoom));
    }

    // ---------- 拡張コンボ列挙型 ----------
    public enum ExtraComboMode
    {
        /// <summary>
        /// None makes CheckExtraCombo return false at once, so only the key binding toggles.
        /// </summary>
        None,
        ExtraCombo
    }

    /// <summary>
    /// None counts as always held, so the mouse button alone fires the combo.
    /// </summary>
    public enum ModifierKey
    {
        None,
        Ctrl,
        Alt,
        Shift
    }

    /// <summary>
    /// CheckExtraCombo maps these to Unity mouse indices 2, 3 and 4.
    /// </summary>
    public enum MouseButtonOption
    {
        Mouse3,
        Mouse4,
        Mouse5
    }

    // ---------- 設定画面 ----------
    public class ToggleZoomMod : Mod
    {
        /// <summary>
        /// Static so ZoomComponent can read it without a reference to the mod; it is set once in
        /// the constructor.
        /// </summary>
        public static ToggleZoomSettings Settings;

        public ToggleZoomMod(ModContentPack content) : base(content)
        {
            // Loads saved values, or the field defaults when nothing is saved.
            Settings = GetSettings<ToggleZoomSettings>();
        }

        public override string SettingsCategory() => "ToggleZoom";

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard list = new Listing_Standard();
            list.Begin(inRect);

            // ラベル
            list.Label("ToggleZoom_ExtraComboMode".Translate());
            // ドロップダウン風ボタン
            if (list.ButtonText(Settings.comboMode.ToString()))
            {
                List<FloatMenuOption> options = new List<FloatMenuOption>();
                foreach (ExtraComboMode mode in Enum.GetValues(typeof(ExtraComboMode)))
                {
                    // Each option's lambda captures its own copy, so picking an entry assigns that
                    // entry's value.
                    ExtraComboMode localMode = mode;
                    options.Add(
                        new FloatMenuOption(
                            localMode.ToString(),
                            () => { Settings.comboMode = localMode; }
                        )
                    );
                }
                // The lambda runs only when an entry is clicked, so the new value shows on a later
                // draw.
                Find.WindowStack.Add(new FloatMenu(options));
            }

            // 修飾キー選択(常に表示。ExtraCombo以外は無効化)
            GUI.enabled = (Settings.comboMode == ExtraComboMode.ExtraCombo);
            // The modifier and mouse-button buttons below are greyed out while GUI.enabled is
            // false, but they still show their current values.
            list.Gap(12f);
            list.Label("ToggleZoom_Modifier".Translate());
            if (list.ButtonText(Settings.modifier.ToString()))
            {
                List<FloatMenuOption> options = new List<FloatMenuOption>();
                foreach (ModifierKey mod in Enum.GetValues(typeof(ModifierKey)))
                {
                    ModifierKey localMod = mod;
                    options.Add(
                        new FloatMenuOption(
                            localMod.ToString(),
                            () => { Settings.modifier = localMod; }
                        )
                    );
                }
                Find.WindowStack.Add(new FloatMenu(options));
            }

            // マウスボタン選択
            list.Gap(12f);
            list.Label("ToggleZoom_MouseButton".Translate());
            if (list.ButtonText(Settings.mouseButton.ToString()))
            {
                List<FloatMenuOption> options = new List<FloatMenuOption>();
                foreach (MouseButtonOption button in Enum.GetValues(typeof(MouseButtonOption)))
                {
                    MouseButtonOption localButton = button;
                    options.Add(
                        new FloatMenuOption(
                            localButton.ToString(),
                            () => { Settings.mouseButton = localButton; }
                        )
                    );
                }
                Find.WindowStack.Add(new FloatMenu(options));
            }
            // Resets GUI.enabled, because Unity's GUI state carries over to whatever is drawn
            // next.
            GUI.enabled = true;
            list.End();
            // Saves on every draw of the window, so a choice is persisted without a separate save
            // step.
            Settings.Write();
        }
    }

    public class ToggleZoomSettings : ModSettings
    {
        /// <summary>
        /// Defaults: combo off, no modifier, side button Mouse4.
        /// </summary>
        public ExtraComboMode comboMode = ExtraComboMode.None;
        public ModifierKey modifier = ModifierKey.None;
        public MouseButtonOption mouseButton = MouseButtonOption.Mouse4;

        public override void ExposeData()
        {
            // The defaults here match the field initializers, so missing entries load the same
            // values as a fresh install.
            Scribe_Values.Look(ref comboMode, "comboMode", ExtraComboMode.None);
            Scribe_Values.Look(ref modifier, "modifier", ModifierKey.None);
            Scribe_Values.Look(ref mouseButton, "mouseButton", MouseButtonOption.Mouse4);
        }
    }

    // ---------- ランタイムコンポーネント ----------
    public class ZoomComponent : GameComponent
    {
        /// <summary>
        /// Captured only at zoom-out; the restore step needs both values to be set.
        /// </summary>
        private float? savedZoom = null;
        private Vector3? savedPos = null;
        private bool isZoomed = false;
        /// <summary>
        /// Fixed camera root size applied while zoomed out.
        /// </summary>
        private const float targetZoom = 60f;

        /// <summary>
        /// RimWorld creates game components through a constructor that takes the Game; the argument
        /// is not needed here.
        /// </summary>
        public ZoomComponent(Game game) { }

        public override void GameComponentUpdate()
        {
            // スクロール禁止対応:ズーム中は毎フレームズームを再適用
            if (isZoomed)
            {
                var cam = Find.CameraDriver;
                if (cam != null && Find.CurrentMap != null)
                {
                    // Keeps the camera's current ground point and resets only the size. This
                    // undoes any scroll-wheel zoom every frame while zoomed.
                    Vector3 focusPos = cam.transform.position;
                    focusPos.y = 0;
                    cam.SetRootPosAndSize(focusPos, targetZoom);
                }
            }

            // True only on the frame the binding is first pressed.
            bool keyBindingPressed = KeyBindingDefOfToggleZoom.ToggleZoom_Key.JustPressed;
            bool comboPressed = CheckExtraCombo();

            // Checking the inputs first means the state check runs only on frames with a press.
            if (!keyBindingPressed && !comboPressed)
                return;

            if (!IsValidState())
                return;

            Toggle();
        }

        private bool IsValidState()
        {
            // For example, a press on the main menu returns here and nothing is saved.
            if (Current.ProgramState != ProgramState.Playing)
                return false;
            if (Find.CurrentMap == null)
                return false;
            return true;
        }

        private void Toggle()
        {
            var cam = Find.CameraDriver;
            if (cam == null)
                return;

            if (!isZoomed)
            {
                // ズームを実施
                savedZoom = cam.RootSize;
                // With y set to zero, this is the ground point under the camera, which the restore
                // step reuses.
                Vector3 focusPos = cam.transform.position;
                focusPos.y = 0;
                savedPos = focusPos;
                cam.SetRootPosAndSize(focusPos, targetZoom);
                isZoomed = true;
                Messages.Message("ToggleZoom_ZoomOut".Translate(), MessageTypeDefOf.TaskCompletion, false);
            }
            else
            {
                // ズーム解除
                if (savedZoom.HasValue && savedPos.HasValue)
                {
                    // If nothing was saved, the camera stays where it is, but the flag is still
                    // cleared below.
                    cam.SetRootPosAndSize(savedPos.Value, savedZoom.Value);
                }
                isZoomed = false;
                Messages.Message("ToggleZoom_ZoomRestore".Translate(), MessageTypeDefOf.TaskCompletion, false);
            }
        }

        /// <summary>
        /// 修飾キーとマウスボタンのコンボ操作が押されたかを判定する関数
        /// </summary>
        private bool CheckExtraCombo()
        {
            // Settingsはstatic利用なので注意
            var settings = ToggleZoomMod.Settings;
            if (settings.comboMode == ExtraComboMode.None)
                return false;

            bool modifierPressed = false;
            switch (settings.modifier)
            {
                case ModifierKey.None:
                    // No modifier needed
                    modifierPressed = true;
                    break;
                case ModifierKey.Ctrl:
                    // Either the left or right key counts.
                    modifierPressed = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                    break;
                case ModifierKey.Alt:
                    modifierPressed = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
                    break;
                case ModifierKey.Shift:
                    modifierPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                    break;
            }

            if (!modifierPressed)
                return false;

            // Fallback for values outside the listed cases.
            int mouseIndex = 3; // Mouse4をデフォルト
            switch (settings.mouseButton)
            {
                case MouseButtonOption.Mouse3:
                    mouseIndex = 2; // Mouse3(中ボタン)
                    break;
                case MouseButtonOption.Mouse4:
                    mouseIndex = 3; // Mouse4(サイドボタン)
                    break;
                case MouseButtonOption.Mouse5:
                    mouseIndex = 4; // Mouse5
                    break;
            }
            // GetMouseButtonDown is true only on the frame the button goes down, so holding it
            // does not toggle every frame. Example: Ctrl with Mouse5 returns true on the frame
            // index 4 is pressed while either Ctrl key is held.
            if (Input.GetMouseButtonDown(mouseIndex))
                return true;
            return false;
        }
    }
}
