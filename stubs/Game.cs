/*
 * Stand-in for the game (its own types, in the global namespace): a plain replacement that lets the
 * mod's code run, not the game. Characters and the local player with health, stamina and eitr; the
 * console and its commands; the menus, text boxes and chat that a user can open; and the game's
 * key input. What the game prints goes to standard output: the console as "[console] ...", the HUD
 * as "[HUD] ...", the game's log as plain lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Imitates the game's characters, console and UI visibility flags so that mod code can run against
/// them. Character.Damage subtracts a HitData's summed damage from health, and a dead non-player is
/// removed through ZNetScene. Player.Update turns Z, B, K and L into console commands for the local
/// player in debug mode. Terminal.Execute lowercases the first word and handles devcommands, which
/// it refuses for a client that is neither admin nor host. It rejects unknown words, and the cheat
/// words while dev commands are off; otherwise it toggles the player's flags, removes untamed
/// non-players or item drops, or spawns a prefab a given number of times at a given level. Console,
/// Menu, TextInput and Chat hold the flags that tell whether a user is typing or in a menu.
/// </summary>
public class MessageHud
{
    public enum MessageType { TopLeft, Center }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_slash, m_chop, m_pickaxe;
        public float GetTotalDamage() { return m_damage + m_slash + m_chop + m_pickaxe; }
    }

    public DamageTypes m_damage;
    public short m_toolTier;
    public byte m_itemWorldLevel;
    public Character m_attacker;

    public Character GetAttacker() { return m_attacker; }
    public HitData Clone() { return (HitData)MemberwiseClone(); }
}

public class Tameable : MonoBehaviour { }

public class Character : MonoBehaviour
{
    public float m_health = 100f, m_maxHealth = 100f;
    public int m_level = 1;
    private bool m_tamed;

    public static List<Character> GetAllCharacters() { return new List<Character>(FindObjectsOfType<Character>()); }

    public virtual bool IsPlayer() { return false; }
    public bool IsDead() { return m_health <= 0f; }
    public bool IsTamed() { return m_tamed; }
    public float GetHealth() { return m_health; }
    public float GetMaxHealth() { return m_maxHealth; }
    public void Heal(float hp, bool showText) { m_health = Mathf.Min(m_health + hp, m_maxHealth); }

    /// The hit's whole damage comes off the health; a creature that dies is removed.
    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        float damage = hit.m_damage.GetTotalDamage();
        m_health -= damage;
        Debug.Log(name + " takes " + damage + " damage" + (IsDead() ? " and dies" : ", health " + m_health));
        if (IsDead() && !IsPlayer()) ZNetScene.instance.Destroy(gameObject);
    }

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
        Console.instance.AddString(name + (tamed ? " is tamed" : " is wild"));
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public static bool m_debugMode;

    /// The keys that debug mode gives to dev commands.
    private static readonly Dictionary<KeyCode, string> DebugKeys = new Dictionary<KeyCode, string>
    {
        { KeyCode.Z, "fly" }, { KeyCode.B, "nocost" }, { KeyCode.K, "killenemies" }, { KeyCode.L, "removedrops" }
    };

    public float m_stamina = 100f, m_maxStamina = 100f, m_eitr = 50f, m_maxEitr = 50f;
    internal bool m_debugFly, m_noCost, m_godMode, m_ghostMode;

    public override bool IsPlayer() { return true; }
    public void AddStamina(float v) { m_stamina = Mathf.Min(m_stamina + v, m_maxStamina); }
    public float GetMaxStamina() { return m_maxStamina; }
    public void UseStamina(float v) { m_stamina = Mathf.Max(0f, m_stamina - v); }
    public bool HaveStamina(float amount = 0f) { return m_stamina >= amount; }
    public void AddEitr(float v) { m_eitr = Mathf.Min(m_eitr + v, m_maxEitr); }
    public float GetMaxEitr() { return m_maxEitr; }
    public float GetMaxCarryWeight() { return 300f; }
    public bool IsDebugFlying() { return m_debugFly; }
    public bool NoCostCheat() { return m_noCost; }
    public bool InGodMode() { return m_godMode; }
    public bool InGhostMode() { return m_ghostMode; }
    public void Message(MessageHud.MessageType type, string msg) { System.Console.WriteLine("[HUD] " + msg); }

    private void Update()
    {
        if (this != m_localPlayer || !m_debugMode) return;
        foreach (KeyValuePair<KeyCode, string> key in DebugKeys)
        {
            if (ZInput.GetKeyDown(key.Key, true)) Console.instance.Execute(key.Value);
        }
    }
}

public static class ZInput
{
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) { return Input.GetKeyDown(key); }
}

public class Terminal : MonoBehaviour
{
    public static bool m_cheat;

    public void AddString(string text) { System.Console.WriteLine("[console] " + text); }

    /// Runs a console line, echoed as the game sees it.
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        AddString("> " + text);
        Execute(text);
    }

    internal void Execute(string text)
    {
        string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string command = args.Length > 0 ? args[0].ToLowerInvariant() : "";
        Player me = Player.m_localPlayer;
        if (command == "devcommands")
        {
            if (ZNet.instance != null && !ZNet.instance.LocalPlayerIsAdminOrHost())
            {
                AddString("Only an admin can turn on dev commands.");
                return;
            }
            m_cheat = !m_cheat;
            AddString("Dev commands: " + m_cheat);
            return;
        }
        if (Array.IndexOf(new[] { "fly", "nocost", "god", "ghost", "killenemies", "killenemycreatures", "removedrops", "spawn" }, command) < 0)
        {
            AddString("Unknown command '" + command + "'");
            return;
        }
        if (!m_cheat)
        {
            AddString("'" + command + "' needs dev commands on");
            return;
        }
        switch (command)
        {
            case "fly": me.m_debugFly = !me.m_debugFly; AddString("Fly: " + me.m_debugFly); break;
            case "nocost": me.m_noCost = !me.m_noCost; AddString("No cost: " + me.m_noCost); break;
            case "god": me.m_godMode = !me.m_godMode; AddString("God mode: " + me.m_godMode); break;
            case "ghost": me.m_ghostMode = !me.m_ghostMode; AddString("Ghost mode: " + me.m_ghostMode); break;
            case "killenemies":
            case "killenemycreatures":
                int killed = 0;
                foreach (Character c in Character.GetAllCharacters())
                {
                    if (c.IsPlayer() || c.IsTamed()) continue;
                    c.m_health = 0f;
                    ZNetScene.instance.Destroy(c.gameObject);
                    killed++;
                }
                AddString("Killed " + killed);
                break;
            case "removedrops":
                ItemDrop[] drops = FindObjectsOfType<ItemDrop>();
                foreach (ItemDrop drop in drops) ZNetScene.instance.Destroy(drop.gameObject);
                AddString("Removed " + drops.Length + " drops");
                break;
            case "spawn":
                GameObject prefab = ZNetScene.instance.GetPrefab(args.Length > 1 ? args[1] : "");
                if (prefab == null)
                {
                    AddString("No prefab named '" + (args.Length > 1 ? args[1] : "") + "'");
                    return;
                }
                int count = args.Length > 2 && int.TryParse(args[2], out int n) ? n : 1;
                int level = args.Length > 3 && int.TryParse(args[3], out int l) ? l : 1;
                for (int i = 0; i < count; i++)
                {
                    Character c = Instantiate(prefab, me.transform.position + new Vector3(i, 0f, 2f), me.transform.rotation).GetComponent<Character>();
                    if (c != null) c.m_level = level;
                }
                AddString("Spawned " + count + " x " + prefab.name + " (level " + level + ")");
                break;
        }
    }
}

public class Console : Terminal
{
    public static Console instance;
    public static bool s_visible;
    public static bool IsVisible() { return s_visible; }
}

public static class Menu
{
    public static bool s_visible;
    public static bool IsVisible() { return s_visible; }
}

public static class TextInput
{
    public static bool s_visible;
    public static bool IsVisible() { return s_visible; }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;
    public bool HasFocus() { return m_focused; }
}
