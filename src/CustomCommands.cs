/*
 * Keeps the user's custom hotkeys in Rows, parsed from and written back to Plugin.CustomList, and
 * draws their editor in Configuration Manager. Draw edits Rows in place and calls Save after each
 * change. The SettingChanged event that follows leads back to Load, which recognises the text
 * through _lastSaved and keeps the current Row objects. While a key button waits for a press,
 * Capturing makes Plugin.Update run no hotkeys, and Draw turns the next key that is not a modifier
 * into that row's shortcut.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace DevCommandHotkeys
{
    /// The user's own hotkeys, each running one or more console commands. They
    /// are kept in one config string: "key|command" rows joined by "@@".
    internal static class CustomCommands
    {
        internal sealed class Row
        {
            public KeyboardShortcut Key;
            public string Command = "";
        }

        /// <summary>
        /// Plugin reads this every frame for key presses and in IsBound. Capture compares Row
        /// objects by reference, so the objects must survive a save.
        /// </summary>
        internal static readonly List<Row> Rows = new List<Row>();

        /// The row whose key button is waiting for a key press, or null.
        private static Row _capturing;

        /// The text last loaded or saved, so our own save is not loaded again.
        private static string _lastSaved;

        internal static bool Capturing { get { return _capturing != null; } }

        internal static void Load(string text)
        {
            // Without this check every save would rebuild the rows, and _capturing would point at
            // a row that is no longer in the list.
            if (text == _lastSaved) return;
            _lastSaved = text;
            Rows.Clear();

            // Null reads as no rows. Each item splits at its first bar, so a command may contain
            // "|" itself, and an item with no bar is dropped.
            foreach (string item in (text ?? "").Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int bar = item.IndexOf('|');
                if (bar < 0) continue;
                Rows.Add(new Row
                {
                    Key = KeyboardShortcut.Deserialize(item.Substring(0, bar)),
                    Command = item.Substring(bar + 1)
                });
            }
        }

        private static void Save()
        {
            List<string> items = new List<string>();
            foreach (Row row in Rows)
            {
                items.Add(row.Key.Serialize() + "|" + row.Command);
            }
            _lastSaved = string.Join("@@", items.ToArray());
            Plugin.CustomList.Value = _lastSaved;
        }

        private static bool IsModifier(KeyCode key)
        {
            return key == KeyCode.LeftShift || key == KeyCode.RightShift ||
                   key == KeyCode.LeftControl || key == KeyCode.RightControl ||
                   key == KeyCode.LeftAlt || key == KeyCode.RightAlt ||
                   key == KeyCode.LeftCommand || key == KeyCode.RightCommand;
        }

        /// The "Custom commands" rows in Configuration Manager.
        internal static void Draw(ConfigEntryBase entry)
        {
            GUILayout.BeginVertical();
            for (int i = 0; i < Rows.Count; i++)
            {
                Row row = Rows[i];
                GUILayout.BeginHorizontal();

                // Clicking the key button of the row being captured cancels the capture. Clicking
                // another row's button moves the capture there.
                bool capturing = ReferenceEquals(_capturing, row);
                string keyLabel = capturing ? "Press a key..."
                    : row.Key.MainKey == KeyCode.None ? "(no key)" : row.Key.ToString();
                if (GUILayout.Button(keyLabel, GUILayout.Width(150f)))
                {
                    _capturing = capturing ? null : row;
                }

                string command = GUILayout.TextField(row.Command, GUILayout.MinWidth(200f), GUILayout.ExpandWidth(true));
                if (command != row.Command)
                {
                    row.Command = command;
                    Save();
                }

                // After a removal the loop stops at once with its horizontal group closed, so the
                // layout stays balanced and the shifted index is not read again in this pass.
                if (GUILayout.Button("X", GUILayout.Width(28f)))
                {
                    if (ReferenceEquals(_capturing, row)) _capturing = null;
                    Rows.RemoveAt(i);
                    Save();
                    GUILayout.EndHorizontal();
                    break;
                }
                GUILayout.EndHorizontal();
            }

            if (GUILayout.Button("Add hotkey", GUILayout.Width(150f)))
            {
                Rows.Add(new Row());
                Save();
            }
            GUILayout.Label("Click a key button, then press the key (with Shift/Ctrl/Alt if you like). " +
                            "Esc cancels, Delete clears it. Separate several commands with ;");
            GUILayout.EndVertical();

            // The key press for the row waiting for one.
            Event e = Event.current;
            // Only a KeyDown of a real key that is not a modifier ends the capture. A lone Shift
            // press keeps it waiting, so Shift can combine with the next key.
            if (_capturing == null || e == null || e.type != EventType.KeyDown ||
                e.keyCode == KeyCode.None || IsModifier(e.keyCode))
            {
                return;
            }

            if (e.keyCode == KeyCode.Escape)
            {
                _capturing = null;
            }
            else
            {
                // Modifiers are stored as the left-side keys whichever side was pressed, so
                // Ctrl+Shift+F5 becomes F5 with LeftShift and LeftControl.
                List<KeyCode> modifiers = new List<KeyCode>();
                if (e.shift) modifiers.Add(KeyCode.LeftShift);
                if (e.control) modifiers.Add(KeyCode.LeftControl);
                if (e.alt) modifiers.Add(KeyCode.LeftAlt);
                _capturing.Key = e.keyCode == KeyCode.Delete
                    ? KeyboardShortcut.Empty
                    : new KeyboardShortcut(e.keyCode, modifiers.ToArray());
                _capturing = null;
                Save();
            }
            // Using up the event keeps other controls, such as the text fields, from also getting
            // the key.
            e.Use();
        }
    }
}
