/*
 * Sets up the mod: it binds the config entries, registers the built-in actions with their hotkeys,
 * loads the custom hotkeys and applies every Harmony patch in the assembly. Each frame, Update
 * checks the built-in and custom keys and, once CanRun agrees, runs either a method or console
 * commands through Run. The same actions can be clicked in the panel that DrawButtons draws in
 * Configuration Manager. CanRun is the one gate for both paths, and its admin check may ask the
 * server, once per player, to turn dev commands on.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace DevCommandHotkeys
{
    /// Hotkeys for the developer commands: each one runs one of the game's own
    /// console commands (or a cheat toggle) when its key is pressed. Bind the keys
    /// in Configuration Manager (F1). Only Heal has a key (H) by default.
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.devcommandhotkeys";
        public const string PluginName = "DevCommandHotkeys";
        public const string PluginVersion = "1.8.1";

        /// <summary>
        /// Set at the start of Awake. The other classes log through it, so they rely on Awake
        /// having run.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// The patches and other classes read these, and all are bound in Awake before PatchAll, so
        /// a patch never finds them null.
        /// </summary>
        internal static ConfigEntry<bool> OnlyWhenAdmin;
        internal static ConfigEntry<bool> AutoEnableCheats;
        internal static ConfigEntry<bool> ShowMessages;
        internal static ConfigEntry<bool> OverrideDebugKeys;
        internal static ConfigEntry<bool> SpawnTamedField;
        internal static ConfigEntry<string> CustomList;   // the saved custom rows

        /// One of the commands the "Run now" buttons know about.
        private sealed class Builtin
        {
            /// <summary>
            /// Serves as the config key under "Hotkeys", as the button label and as the name shown
            /// in blocked messages.
            /// </summary>
            public string Name;
            /// Console command to run; null when the action is a method (see Action).
            public string Command;
            /// Method to call, for behaviour that is not a console command (cheats).
            public Action Action;
            /// Returns whether this action is switched on - shown on its button -
            /// or null when the action has no such state.
            public Func<bool> IsOn;
            /// <summary>
            /// Its Value is read every frame, so a change made in Configuration Manager takes
            /// effect at once.
            /// </summary>
            public ConfigEntry<KeyboardShortcut> Key;
        }

        /// <summary>
        /// The order in which builtins are added is the order of the buttons and of the key checks
        /// in Update.
        /// </summary>
        private static readonly List<Builtin> Builtins = new List<Builtin>();

        /// Who we last asked the server to allow dev commands, so that when they do
        /// not answer (because you are not an admin) we try once, not every frame.
        private static Player _asked;

        private void Awake()
        {
            Log = Logger;

            OnlyWhenAdmin = Config.Bind("General", "OnlyWhenAdmin", true,
                "Hotkeys only work when you are an admin on the server (or the host, or in " +
                "single-player). Counts as admin if the game says so, or if dev commands are " +
                "already on for you.");
            AutoEnableCheats = Config.Bind("General", "AutoEnableCheats", true,
                "When you run a command in single-player (or as host) and cheats are not on yet, " +
                "turn them on first (the same as typing 'devcommands').");
            ShowMessages = Config.Bind("General", "ShowMessages", true,
                "Show a short message at the top left when a hotkey runs.");
            SpawnTamedField = Config.Bind("General", "SpawnTamedField", true,
                "Adds a tamed field to the spawn command: spawn wolf 1 1 1 spawns the wolf " +
                "already tamed (1), or wild (0, the default). See the README for exactly " +
                "where the field goes.");
            OverrideDebugKeys = Config.Bind("General", "OverrideDebugKeys", true,
                "Debug mode has its own fixed keys: Z (fly), B (free build), K (kill enemies and " +
                "spawners), L (remove drops). When this is on and you have given one of these " +
                "keys a hotkey here, the key no longer does its debug-mode action.");

            // Built-in commands and their default keys. Only Heal has one (H);
            // the rest have no key until you give them one.
            AddBuiltin("Heal", () => Heal(), KeyCode.H,
                "Fully restore your health, stamina and eitr. Works without cheats.");
            // Console-command toggles read the player's own state for their label. Because
            // AddBuiltin returns the new Builtin, IsOn can be set on the same line.
            AddBuiltin("Fly", "fly", KeyCode.None,
                "Toggle fly mode.").IsOn = () => Me != null && Me.IsDebugFlying();
            AddBuiltin("FreeBuild", "nocost", KeyCode.None,
                "Toggle building without material cost.").IsOn = () => Me != null && Me.NoCostCheat();
            AddBuiltin("GodMode", "god", KeyCode.None,
                "Toggle god mode (invincible).").IsOn = () => Me != null && Me.InGodMode();
            AddBuiltin("Ghost", "ghost", KeyCode.None,
                "Toggle ghost mode (enemies ignore you).").IsOn = () => Me != null && Me.InGhostMode();
            AddBuiltin("KillEnemies", "killenemies", KeyCode.None,
                "Kill all nearby enemies, and destroy the spawners (nests, mounds) too. " +
                "Tamed animals are spared.");
            AddBuiltin("KillEnemyCreatures", "killenemycreatures", KeyCode.None,
                "Kill all nearby enemy creatures only. Spawners (nests, mounds) and tamed " +
                "animals are left alone.");
            AddBuiltin("RemoveDrops", "removedrops", KeyCode.None,
                "Remove all item drops lying around nearby.");
            // Cheat toggles pass the static field by ref, so Toggle flips the field itself and
            // IsOn reads that same field.
            AddBuiltin("InfiniteStamina", () => Toggle(ref Cheats.InfiniteStamina, "Infinite stamina"),
                KeyCode.None, "Toggle infinite stamina: running, jumping, attacking and so on use no stamina.")
                .IsOn = () => Cheats.InfiniteStamina;
            AddBuiltin("CheatDamage", () => Toggle(ref Cheats.CheatDamage, "Cheat sword damage"),
                KeyCode.None, "Toggle cheat sword damage: every hit you land on a creature " +
                "(melee, arrows, magic) does at least 10000 slash damage, like the Cheat sword. " +
                "Other players are not affected.")
                .IsOn = () => Cheats.CheatDamage;
            AddBuiltin("PopRocks", () => Toggle(ref Cheats.PopRocks, "Pop rocks"),
                KeyCode.None, "Toggle pop rocks: one hit with anything breaks what you hit: a whole rock or ore deposit " +
                "(all its pieces at once), a tree (straight to wood, stump and all), a stump, a bush and so on. Ignores tool tier. Building pieces are left alone.")
                .IsOn = () => Cheats.PopRocks;
            AddBuiltin("UnlimitedTerrain", () => Toggle(ref Cheats.UnlimitedTerrain, "Unlimited terrain"),
                KeyCode.None, "Toggle unlimited terrain: the game stops all terrain changes 8 m above or below the original " +
                "ground, which is why the hoe cannot level a big hill or a deep dip. With this on, the hoe levels all the way " +
                "to the height you are standing at, and raising ground and digging with the pickaxe also go past 8 m.")
                .IsOn = () => Cheats.UnlimitedTerrain;
            AddBuiltin("NoCarryLimit", () => Toggle(ref Cheats.NoCarryLimit, "No carry limit"),
                KeyCode.None, "Toggle no carry limit: you are never over-encumbered, however much you carry.")
                .IsOn = () => Cheats.NoCarryLimit;

            // One button per action, for running it with a click instead of
            // a key. Toggles show whether they are on.
            Config.Bind("Run now", "Buttons", "", new ConfigDescription(
                "Click to run one of the hotkey actions right away, without giving it a key. " +
                "Toggles show whether they are on.",
                null,
                new ConfigurationManagerAttributes
                {
                    HideDefaultButton = true,
                    HideSettingName = true,
                    CustomDrawer = DrawButtons
                }));

            // Only this entry's value is kept. The "Run now" entry above exists only to host the
            // buttons, and its empty string is never read.
            CustomList = Config.Bind("Custom commands", "Commands", "",
                new ConfigDescription(
                    "Your own hotkeys. Each one runs a console command (several can be " +
                    "separated by ;). For example: spawn Wood 100. Use the " +
                    "'Add hotkey' button in Configuration Manager.",
                    null,
                    new ConfigurationManagerAttributes
                    {
                        HideDefaultButton = true,
                        HideSettingName = true,
                        CustomDrawer = CustomCommands.Draw
                    }));

            // Loaded now, and again whenever the value changes, including after Save writes it.
            // Load skips any text it already holds.
            CustomCommands.Load(CustomList.Value);
            CustomList.SettingChanged += (s, e) => CustomCommands.Load(CustomList.Value);

            // Patching comes last, after every entry the patches read has been bound.
            new Harmony(PluginGUID).PatchAll();
            Logger.LogInfo("DevCommandHotkeys " + PluginVersion + " loaded");
        }

        private static Player Me { get { return Player.m_localPlayer; } }

        private Builtin AddBuiltin(string name, string command, KeyCode key, string description)
        {
            return AddBuiltin(name, command, null, key, description);
        }

        private Builtin AddBuiltin(string name, Action action, KeyCode key, string description)
        {
            return AddBuiltin(name, null, action, key, description);
        }

        /// <summary>
        /// Each builtin gets exactly one of command and action, and RunBuiltin prefers the action
        /// when it is set.
        /// </summary>
        private Builtin AddBuiltin(string name, string command, Action action, KeyCode key, string description)
        {
            // KeyCode.None gives a shortcut with no main key, and Pressed never reports such a
            // shortcut as pressed.
            Builtin b = new Builtin
            {
                Name = name,
                Command = command,
                Action = action,
                Key = Config.Bind("Hotkeys", name, new KeyboardShortcut(key),
                    description + " (None = no hotkey.)")
            };
            Builtins.Add(b);
            return b;
        }

        private static void RunBuiltin(Builtin b)
        {
            if (b.Action != null) b.Action();
            else Run(b.Command);
        }

        /// The "Run now" rows in Configuration Manager.
        private static void DrawButtons(ConfigEntryBase entry)
        {
            GUILayout.BeginVertical();
            // Three buttons per row: the 13 builtins give rows starting at 0, 3, 6, 9 and 12, and
            // the last row holds NoCarryLimit alone.
            for (int i = 0; i < Builtins.Count; i += 3)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < i + 3 && j < Builtins.Count; j++)
                {
                    Builtin b = Builtins[j];
                    // IsOn is read each time the panel is drawn, so the label tracks the current
                    // state, for example "Fly: ON".
                    string label = b.IsOn != null ? b.Name + ": " + (b.IsOn() ? "ON" : "off") : b.Name;
                    bool clicked = GUILayout.Button(label, GUILayout.MinWidth(140f));
                    // Only the admin rule applies to a button - a button press is
                    // a deliberate click, not a keystroke.
                    if (clicked && CanRun(b.Name, true)) RunBuiltin(b);
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
        }

        private static bool Pressed(KeyboardShortcut shortcut)
        {
            // Reads Unity's Input directly, so the ZInput patch that hides debug keys does not
            // hide them here. GetKeyDown is true only on the frame the key goes down.
            if (shortcut.MainKey == KeyCode.None || !Input.GetKeyDown(shortcut.MainKey))
            {
                return false;
            }
            // Each listed modifier must be held. Extra held modifiers are not checked, so with
            // plain H bound, Shift+H fires it too.
            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!Input.GetKey(modifier)) return false;
            }
            return true;
        }

        /// Is this key one of our hotkeys? Used by the ZInput patch.
        internal static bool IsBound(KeyCode key)
        {
            // Only main keys are compared, so a binding such as Shift+Z still counts Z as bound.
            foreach (Builtin b in Builtins)
            {
                if (b.Key.Value.MainKey == key) return true;
            }
            foreach (CustomCommands.Row row in CustomCommands.Rows)
            {
                if (row.Key.MainKey == key) return true;
            }
            return false;
        }

        private void Update()
        {
            Cheats.ResetIfNewPlayer();

            AdminCommands.Tick();

            if (CustomCommands.Capturing) return;   // don't run one hotkey while capturing another

            foreach (Builtin b in Builtins)
            {
                // Every binding pressed this frame runs, so two actions that share a key both run.
                if (Pressed(b.Key.Value) && CanRun(b.Name))
                {
                    RunBuiltin(b);
                }
            }
            foreach (CustomCommands.Row row in CustomCommands.Rows)
            {
                // The command text itself is the name shown in blocked messages.
                if (Pressed(row.Key) && CanRun(row.Command))
                {
                    Run(row.Command);
                }
            }
        }

        /// Console open, a menu, chat, a text box, a dead player - or (with
        /// OnlyWhenAdmin) not an admin - and it just says no. fromButton skips
        /// the checks that are about keystrokes (console, menus, chat):
        /// a button press is a deliberate click, and those states can hide the
        /// panel itself. The admin check stays - the server refuses anyway.
        private static bool CanRun(string what, bool fromButton = false)
        {
            // The checks run in order and the first match gives the reason. A dead player is
            // refused even for buttons.
            string problem = null;
            Player me = Player.m_localPlayer;
            if (me == null) problem = "no player yet";
            else if (me.IsDead()) problem = "you are dead";
            else if (fromButton)
            {
                string why;
                if (OnlyWhenAdmin.Value && !IsAdmin(out why)) problem = why;
            }
            else if (Console.IsVisible()) problem = "the console is open";
            else if (Menu.IsVisible()) problem = "a menu is open";
            else if (TextInput.IsVisible()) problem = "a text box is open";
            else if (GUIUtility.keyboardControl != 0)
                problem = "a text field has keyboard focus (GUIUtility.keyboardControl=" +
                          GUIUtility.keyboardControl + ")";
            else if (Chat.instance != null && Chat.instance.HasFocus()) problem = "chat has focus";
            else
            {
                string why;
                if (OnlyWhenAdmin.Value && !IsAdmin(out why)) problem = why;
            }

            if (problem == null) return true;

            // Say why in the console log - it is the quickest way to find out
            // which check stopped a key from doing anything.
            Debug.Log("[DevCommandHotkeys] '" + what + "' " +
                      (fromButton ? "button" : "hotkey") + " blocked: " + problem);
            // The HUD message needs a player, so "no player yet" is only logged.
            if (me != null && ShowMessages.Value)
            {
                me.Message(MessageHud.MessageType.TopLeft, what + ": blocked, " + problem);
            }
            return false;
        }

        private static bool IsAdmin(out string why)
        {
            why = null;
            // Having no network instance, passing the game's own admin-or-host check, or already
            // having cheats on all count as admin.
            if (ZNet.instance == null || ZNet.instance.LocalPlayerIsAdminOrHost() || Terminal.m_cheat) return true;

            // A client that is not on the server's admin list. Ask the server once
            // per player to turn dev commands on; a later press picks up the answer.
            if (AutoEnableCheats.Value && Console.instance != null)
            {
                // The player is compared by reference, so each new local player object sends one
                // request. Later presses get the refusal until cheats are on, after which
                // Terminal.m_cheat passes the first check.
                if (_asked != Player.m_localPlayer)
                {
                    _asked = Player.m_localPlayer;
                    // Runs just as typing "devcommands" would, and its result is not waited for
                    // here.
                    Console.instance.TryRunCommand("devcommands");
                    why = "asking the server to allow dev commands, press the key again in a second";
                    return false;
                }
            }
            why = "the server has not allowed you dev commands (not on its admin list?)";
            return false;
        }

        // ----- built-in actions -----

        private static void Heal()
        {
            Player me = Player.m_localPlayer;
            // Heal is called only when some health is missing. Stamina and eitr are given their
            // full maximum each time.
            float missing = me.GetMaxHealth() - me.GetHealth();
            if (missing > 0f) me.Heal(missing, true);
            me.AddStamina(me.GetMaxStamina());
            me.AddEitr(me.GetMaxEitr());
        }

        private static void Toggle(ref bool flag, string name)
        {
            flag = !flag;
            Debug.Log("[DevCommandHotkeys] " + name + ": " + (flag ? "on" : "off"));
            if (ShowMessages.Value && Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, name + ": " + (flag ? "on" : "off"));
            }
        }

        /// Runs one or more console commands, separated by ; .
        private static void Run(string commands)
        {
            // Blank text or a missing console does nothing, and no "devcommands" is sent either.
            if (string.IsNullOrWhiteSpace(commands) || Console.instance == null) return;

            // Sent once before the commands, and only while cheats are off.
            if (AutoEnableCheats.Value && !Terminal.m_cheat)
            {
                Console.instance.TryRunCommand("devcommands");
            }

            // "spawn Wood 100; heal" runs "spawn Wood 100" and then "heal". Each one goes through
            // TryRunCommand, and so through this mod's patches of it, which means "admin ..."
            // commands and the spawn tamed field work here too.
            foreach (string raw in commands.Split(';'))
            {
                string c = raw.Trim();
                if (c.Length == 0) continue;
                Debug.Log("[DevCommandHotkeys] running '" + c + "'");
                Console.instance.TryRunCommand(c);
                if (ShowMessages.Value && Player.m_localPlayer != null)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, c);
                }
            }
        }
    }
}
