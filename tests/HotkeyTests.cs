/*
 * The load, the hotkeys, the gate, the settings window's buttons and custom hotkeys, and the
 * debug-key override, each run as a user runs them: keys pressed while frames run, the settings
 * window drawn and clicked.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test shares the single mod load done in Host's static constructor and runs one at a
    /// time, so each starts with Host.Start, which closes the settings window and clears the custom
    /// hotkeys before starting a new game.
    /// </summary>
    public class HotkeyTests
    {
        [Fact]
        public void Load_BindsEveryEntryReadsTheEditedFileBackAndPatches()
        {
            Host.Start();
            // LoadOutput was captured once, while Host's static constructor loaded the mod, so it
            // holds only what the load printed.
            Assert.Contains("DevCommandHotkeys 1.8.1 loaded", Host.LoadOutput);
            Assert.DoesNotContain("[Warning", Host.LoadOutput);
            string cfg = File.ReadAllText(Host.ConfigPath);
            // Fly = Z and InfiniteStamina = F2 come from the file Host wrote before the load, so
            // finding them proves the edited values were read back rather than replaced by
            // defaults.
            foreach (string line in new[] { "[General]", "OnlyWhenAdmin = True", "AutoEnableCheats = True", "ShowMessages = True",
                "SpawnTamedField = True", "OverrideDebugKeys = True", "[Hotkeys]", "Heal = H", "Fly = Z", "InfiniteStamina = F2",
                "FreeBuild = None", "GodMode = None", "Ghost = None", "KillEnemies = None", "KillEnemyCreatures = None",
                "RemoveDrops = None", "[Run now]", "[Custom commands]" })
            {
                // The trailing newline makes each match a whole value, so "Fly = ZX" would not
                // pass for "Fly = Z".
                Assert.Contains(line + "\n", cfg);
            }
            // Host.Start has just set the custom commands to "", so the saved value must be empty;
            // (?m) lets ^ and $ match at each line's ends.
            Assert.Matches("(?m)^Commands = $", cfg);
            // A constructor's name is ".ctor", which is why the list below holds
            // "ZRoutedRpc..ctor".
            string[] patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToArray();
            // The final true makes the comparison strict, so an extra patched method fails the
            // test as surely as a missing one.
            Assert.Equivalent(new[] { "Character.Damage", "Destructible.Damage", "MineRock.Damage", "MineRock5.Damage", "Player.GetMaxCarryWeight",
                "Player.HaveStamina", "Player.UseStamina", "TerrainComp.ApplyToHeightmap", "TerrainComp.LevelTerrain", "TerrainComp.RaiseTerrain",
                "TerrainComp.SmoothTerrain", "Terminal.TryRunCommand", "TreeBase.Damage", "TreeBase.RPC_Damage", "TreeBase.SpawnLog",
                "TreeLog.Damage", "TreeLog.Destroy", "ZInput.GetKeyDown", "ZRoutedRpc..ctor" }, patched, true);
        }

        [Fact]
        public void HealKey_RestoresHealthStaminaAndEitr()
        {
            Player me = Host.Start();
            // The values start low so that the restore to the full 100, 100 and 50 is visible.
            me.m_health = 10f;
            me.m_stamina = 5f;
            me.m_eitr = 0f;
            Host.Press(KeyCode.H);
            Assert.Equal((100f, 100f, 50f), (me.GetHealth(), me.m_stamina, me.m_eitr));
        }

        [Fact]
        public void CommandKey_SendsDevcommandsWhileCheatsAreOffThenTheCommand()
        {
            Player me = Host.Start();
            string first = Host.Press(KeyCode.Z);
            // Cheats start off, so one press must print the devcommands prompt, then fly, then the
            // HUD line; [^>]* allows printed lines in between but not another command.
            Assert.Matches("> devcommands\n[^>]*> fly\n[^>]*\\[HUD\\] fly", first);
            Assert.True(me.IsDebugFlying());
            // Cheats are now on, so the second press only toggles fly back off.
            Assert.DoesNotContain("devcommands", Host.Press(KeyCode.Z));
            Assert.False(me.IsDebugFlying());
        }

        [Theory]
        [InlineData("no player", "no player yet")]
        [InlineData("dead", "you are dead")]
        [InlineData("console", "the console is open")]
        [InlineData("menu", "a menu is open")]
        [InlineData("textbox", "a text box is open")]
        [InlineData("focus", "a text field has keyboard focus")]
        [InlineData("chat", "chat has focus")]
        public void Gate_RefusesAHotkeyAndSaysWhy(string state, string reason)
        {
            Player me = Host.Start();
            me.m_health = state == "dead" ? 0f : 10f;
            if (state == "no player") Player.m_localPlayer = null;
            global::Console.s_visible = state == "console";
            Menu.s_visible = state == "menu";
            TextInput.s_visible = state == "textbox";
            // Zero means no control has keyboard focus in Unity; any other id counts as focus.
            GUIUtility.keyboardControl = state == "focus" ? 7 : 0;
            Chat.instance.m_focused = state == "chat";
            string output = Host.Press(KeyCode.H);
            // Focus is cleared before the asserts so that a failing assert cannot leave it set for
            // later tests.
            GUIUtility.keyboardControl = 0;
            Assert.Contains("'Heal' hotkey blocked: " + reason, output);
            // The HUD message is expected in every state but "no player".
            Assert.Equal(state != "no player", output.Contains("[HUD] Heal: blocked, " + reason));
            Assert.NotEqual(100f, me.GetHealth());
        }

        [Fact]
        public void Gate_NonAdminClientAsksTheServerOnceThenIsRefused()
        {
            Player me = Host.Start("client");
            me.m_health = 10f;
            // The first press asks the server once; the second must be refused without asking
            // again.
            string first = Host.Press(KeyCode.H), second = Host.Press(KeyCode.H);
            Assert.Contains("> devcommands", first);
            Assert.Contains("'Heal' hotkey blocked: asking the server to allow dev commands", first);
            Assert.DoesNotContain("> devcommands", second);
            Assert.Contains("'Heal' hotkey blocked: the server has not allowed you dev commands", second);
            // With OnlyWhenAdmin off the press heals; the setting is put back before the assert so
            // that a failure cannot leave it off.
            Host.Set("General.OnlyWhenAdmin", "false");
            Host.Press(KeyCode.H);
            Host.Set("General.OnlyWhenAdmin", "true");
            Assert.Equal(100f, me.GetHealth());
        }

        [Fact]
        public void RunNowButtons_RunTheActionUnderTheAdminRuleOnly()
        {
            Host.Start();
            string window = Host.Press(KeyCode.F1);
            Assert.Contains("[1: Heal]  [2: Fly: off]  [3: FreeBuild: off]", window);
            Assert.Contains("[13: NoCarryLimit: off]\n", window);
            // An open console blocks hotkeys, yet button 2 must still run, since buttons are held
            // only to the admin rule.
            global::Console.s_visible = true;
            Assert.Contains("[2: Fly: ON]", Host.Click(2));
            Host.Start("client");
            Host.Press(KeyCode.F1);
            Assert.Contains("'Fly' button blocked: asking the server", Host.Click(2));
        }

        [Fact]
        public void CustomHotkey_CapturedTypedSavedReadBackAndRun()
        {
            Host.Start();
            Host.Press(KeyCode.F1);
            Host.Click(14);
            Assert.Contains("[14: Press a key...]", Host.Click(14));
            // Pressed as RightControl in another order, the keys are saved as "F5 + LeftShift +
            // LeftControl", as the next asserts expect.
            Host.Press(KeyCode.F5, KeyCode.RightControl, KeyCode.LeftShift);
            GUILayout.Type(15, "a; b");
            Host.Frames(2);
            Assert.Contains("Commands = F5 + LeftShift + LeftControl|a; b\n", File.ReadAllText(Host.ConfigPath));
            Assert.Matches("> a\n[^>]*> b\n", Host.Press(KeyCode.F5, KeyCode.LeftControl, KeyCode.LeftShift));
            // F5 without its modifiers must not fire the hotkey.
            Assert.DoesNotContain("> a", Host.Press(KeyCode.F5));
            // "@@" separates entries, and "|" separates a key from its commands.
            Host.Set("Custom commands.Commands", "F8|spawn Wolf@@F9|x");
            Assert.Contains("> spawn Wolf", Host.Press(KeyCode.F8));
        }

        [Fact]
        public void CustomHotkeyEditor_EscCancelsDeleteClearsXRemoves()
        {
            Host.Start();
            Host.Set("Custom commands.Commands", "F8|x");
            Host.Press(KeyCode.F1);
            Host.Click(14);
            // Escape cancels the capture and leaves the old key, F8.
            Assert.Contains("[14: F8]", Host.Press(KeyCode.Escape));
            Host.Click(14);
            Assert.Contains("[14: (no key)]", Host.Press(KeyCode.Delete));
            Assert.Contains("[14: Add hotkey]", Host.Click(16));
            Assert.Matches("(?m)^Commands = $", File.ReadAllText(Host.ConfigPath));
        }

        [Fact]
        public void DebugKeys_BoundOnesAreHiddenFromTheGameInDebugModeButTheHotkeyRuns()
        {
            Player me = Host.Start();
            Host.Console("devcommands");
            Player.m_debugMode = true;
            Input.Press(KeyCode.Z, KeyCode.B);
            Host.Frames(1);
            // In debug mode Z, bound to Fly, is hidden from the game, while the unbound B still
            // reaches it.
            Assert.False(ZInput.GetKeyDown(KeyCode.Z));
            Assert.True(ZInput.GetKeyDown(KeyCode.B));
            Assert.True(me.IsDebugFlying() && me.NoCostCheat());
            Player.m_debugMode = false;
            // Once debug mode is off, Z reaches the game again.
            Assert.True(ZInput.GetKeyDown(KeyCode.Z));
        }
    }
}
