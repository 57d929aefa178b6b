/*
 * Does the host's part for the tests as the example does: the mod is loaded once for the whole run
 * through the loader stand-in, in a folder of its own whose .cfg file a user has already edited to
 * give the cheat toggles and Fly a key. What the game, the mod and the settings window print is
 * caught and returned.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class Host
    {
        internal static readonly string ConfigPath;
        internal static readonly string LoadOutput;

        static Host()
        {
            string folder = Path.Combine(Path.GetTempPath(), "devcommandhotkeys-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            Directory.SetCurrentDirectory(folder);
            ConfigPath = Path.GetFullPath(Path.Combine("BepInEx", "config", "com.devcommandhotkeys.cfg"));
            File.WriteAllText(ConfigPath, "[Hotkeys]\nFly = Z\nInfiniteStamina = F2\nCheatDamage = F3\nPopRocks = F4\nUnlimitedTerrain = F6\nNoCarryLimit = F7\n");
            World.UnmoddedServerRpc = new ZRoutedRpc(true);
            LoadOutput = Run(() => Chainloader.Load(Path.Combine(AppContext.BaseDirectory, "DevCommandHotkeys.dll")));
            Window = new GameObject("ConfigurationManager").AddComponent<ConfigurationManager.ConfigurationManager>();
        }

        internal static readonly ConfigurationManager.ConfigurationManager Window;

        /// A new game, with the settings window closed and no custom hotkeys, run for one frame.
        internal static Player Start(string mode = "host", params string[] admins)
        {
            Window.DisplayingWindow = false;
            Set("Custom commands.Commands", "");
            World.Start(mode, admins);
            Engine.Frame();
            return Player.m_localPlayer;
        }

        internal static string Run(Action act)
        {
            StringWriter output = new StringWriter();
            TextWriter old = System.Console.Out;
            System.Console.SetOut(output);
            try { act(); }
            finally { System.Console.SetOut(old); }
            return output.ToString();
        }

        internal static string Frames(int count, float seconds = 1f / 60f)
        {
            return Run(() => { for (int i = 0; i < count; i++) Engine.Frame(seconds); });
        }

        /// The keys go down together for one frame, and one more frame runs.
        internal static string Press(params KeyCode[] keys)
        {
            Input.Press(keys);
            return Frames(2);
        }

        internal static string Console(string line) { return Run(() => global::Console.instance.TryRunCommand(line)); }

        internal static void Set(string sectionAndKey, string value)
        {
            Chainloader.Plugins[0].Config.Entries.Single(e => e.Section + "." + e.Key == sectionAndKey).SetSerializedValue(value);
        }

        /// The settings window (F1) drawn once more after the click; returns what it showed.
        internal static string Click(int button)
        {
            GUILayout.Click(button);
            return Frames(2);
        }

        internal static HitData Hit(Character attacker, float slash = 0f, float tool = 0f)
        {
            HitData hit = new HitData { m_attacker = attacker };
            hit.m_damage.m_slash = slash;
            hit.m_damage.m_chop = hit.m_damage.m_pickaxe = tool;
            return hit;
        }

        internal static T Place<T>(string name) where T : Component { return World.Place(name).GetComponent<T>(); }
    }
}
