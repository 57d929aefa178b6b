/*
 * The start: the host's part that the game and the mod loader play around the mod, and no more. It
 * loads DevCommandHotkeys.dll through the loader stand-in, starts a game and runs frames in real
 * time, handing each line the user types to the game: a key press, a console line, a click or text
 * in the settings window, a hit, and so on.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

internal static class Program
{
    private const string Help = @"Options: --client (join a dedicated server with the mod), --unmodded (one without it),
  --offline (no game on the network), --admins ID,ID (the server's admin list; you are 1001, Astrid 1002).
Type a line, then Enter:
  key [shift+][ctrl+][alt+]KEY     press a key for one frame (F1 opens and closes the settings window)
  con TEXT                         type a line into the game's console
  open|close console|menu|textbox|chat
  click N / type N TEXT            click button N / type TEXT into field N in the settings window
  set SECTION.KEY VALUE            change a setting (set Hotkeys.Fly Z)
  debug on|off                     the game's debug mode
  hit NAME                         hit a thing (Wolf, Rat, Rock, Ore, Bush, Tree, Log, Stump, HalfLog)
  place NAME                       place another one of those
  hurt N                           take N damage and spend N stamina and eitr
  status                           your health, stamina, eitr, carry weight and modes
  terrain level|raise|smooth N     the ground's middle: level to height N, raise by N, smooth towards N
  newplayer                        load another character
  wait S                           let S seconds pass
  quit";

    private static void Main(string[] args)
    {
        // The first flag found in this order wins (client, unmodded, offline), and with none of
        // them the mode is host; for example, passing both --client and --offline gives client.
        string mode = args.Contains("--client") ? "client" : args.Contains("--unmodded") ? "unmodded" : args.Contains("--offline") ? "offline" : "host";
        int a = Array.IndexOf(args, "--admins");
        // The admin list is the comma-separated word after --admins, so "--admins 1001,1002" gives
        // two IDs, while --admins as the last argument gives an empty list.
        string[] admins = a >= 0 && a + 1 < args.Length ? args[a + 1].Split(',') : new string[0];
        if (mode == "unmodded") World.UnmoddedServerRpc = new ZRoutedRpc(true);
        Chainloader.Load(Path.Combine(AppContext.BaseDirectory, "DevCommandHotkeys.dll"));
        new GameObject("ConfigurationManager").AddComponent<ConfigurationManager.ConfigurationManager>();
        World.Start(mode, admins);
        System.Console.WriteLine(Help);

        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console input is read on its own thread so the frame loop never waits on a key press;
        // being a background thread, it does not keep the process alive once Main returns.
        new Thread(() =>
        {
            for (string l; (l = System.Console.ReadLine()) != null;) lines.Add(l);
            // Marking the collection complete at end of input is what lets IsCompleted turn true
            // and the loop below finish.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Frames run all the time; a line is taken once any wait before it is over, and the start
        // ends half a second after the input does.
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, resume = 0;
        // Frames keep running while input is open, and afterwards until half a second past the
        // last wait; for example, a final "wait 2" taken at 10 s keeps frames going until 12.5 s.
        while (!lines.IsCompleted || clock.Elapsed.TotalSeconds < resume + 0.5)
        {
            double now = clock.Elapsed.TotalSeconds;
            // TryTake does not block, so a frame still runs when no line is ready or a wait is
            // still in progress.
            if (now >= resume && lines.TryTake(out string line))
            {
                if (line.Trim() == "quit") return;
                // Handle returns 0 for every command but wait, so the next line can be taken on
                // the very next pass.
                resume = now + Handle(line.Trim());
            }
            // Each frame gets the real seconds since the previous one; the first frame measures
            // from zero.
            Engine.Frame((float)(now - last));
            last = now;
            Thread.Sleep(15);
        }
    }

    /// Returns how many seconds to wait before the next line.
    private static float Handle(string line)
    {
        // Splitting into at most three words keeps the spaces in the third, so "type 2 hello
        // world" gives the field text "hello world".
        string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // The rest is everything after the first space, such as "shift+F1" for "key shift+F1".
        string rest = line.Contains(' ') ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
        Player me = Player.m_localPlayer;
        // The last word parsed as a number, or 0 when there is one word or it is not a number:
        // "hurt 25" gives 25, and "terrain level 3" gives 3.
        float n = w.Length > 1 && float.TryParse(w[w.Length - 1], out float f) ? f : 0f;
        switch (w.Length > 0 ? w[0] : "")
        {
            case "key":
                // Every part between plus signs is pressed in the same frame, so "shift+F1"
                // presses LeftShift and F1 together.
                Input.Press(rest.Split('+').Select(Key).ToArray());
                break;
            case "con":
                Console.instance.TryRunCommand(rest);
                break;
            case "open":
            case "close":
                // Open and close share one branch, and a name that is not listed changes nothing.
                bool open = w[0] == "open";
                if (rest == "console") Console.s_visible = open;
                else if (rest == "menu") Menu.s_visible = open;
                else if (rest == "textbox") TextInput.s_visible = open;
                else if (rest == "chat") Chat.instance.m_focused = open;
                break;
            case "click":
                // The button number comes from n, so a word that is not a number clicks button 0.
                GUILayout.Click((int)n);
                break;
            case "type":
                GUILayout.Type(int.Parse(w[1]), w.Length > 2 ? w[2] : "");
                break;
            case "set":
                // Entries of every loaded plugin whose "Section.Key" equals the word are set, and
                // each is printed as it reads back; when nothing matches, nothing is printed.
                foreach (ConfigEntryBase e in Chainloader.Plugins.SelectMany(p => p.Config.Entries).Where(e => e.Section + "." + e.Key == w[1]))
                {
                    e.SetSerializedValue(w.Length > 2 ? w[2] : "");
                    System.Console.WriteLine(w[1] + " = " + e.GetSerializedValue());
                }
                break;
            case "debug":
                // Any word other than "on" turns debug mode off.
                Player.m_debugMode = rest == "on";
                break;
            case "hit":
                Hit(World.Find(rest));
                break;
            case "place":
                World.Place(rest);
                break;
            case "hurt":
                // One number drives all three losses, and eitr stops at 0: with eitr 10, "hurt 25"
                // leaves 0.
                me.Damage(new HitData { m_damage = new HitData.DamageTypes { m_damage = n } });
                me.UseStamina(n);
                me.m_eitr = Mathf.Max(0f, me.m_eitr - n);
                break;
            case "status":
                System.Console.WriteLine(me.name + ": health " + me.GetHealth() + "/" + me.GetMaxHealth() + ", stamina " + me.m_stamina + "/" + me.GetMaxStamina() +
                    " (has 150: " + me.HaveStamina(150f) + "), eitr " + me.m_eitr + "/" + me.GetMaxEitr() + ", max carry weight " + me.GetMaxCarryWeight() +
                    ", dev commands " + Terminal.m_cheat + ", fly " + me.IsDebugFlying() + ", no cost " + me.NoCostCheat() + ", god " + me.InGodMode() + ", ghost " + me.InGhostMode());
                break;
            case "terrain":
                TerrainComp ground = World.Find("Ground").GetComponent<TerrainComp>();
                // For level and smooth, N is the target height at the point (2, N, 2); for raise,
                // the height is 0 and N is the amount, with a radius of 1.5 in every case.
                Vector3 middle = new Vector3(2f, w[1] == "raise" ? 0f : n, 2f);
                if (w[1] == "level") ground.LevelTerrain(middle, 1.5f);
                else if (w[1] == "raise") ground.RaiseTerrain(middle, 1.5f, n);
                else ground.SmoothTerrain(middle, 1.5f, 1f);
                // The edited deltas are applied to the heightmap before the height is read back.
                ground.ApplyToHeightmap();
                System.Console.WriteLine("Ground height at the middle: " + ground.m_heights[12]);
                break;
            case "newplayer":
                World.NewPlayer();
                break;
            case "wait":
                // Only wait hands back a delay, which is N seconds.
                return n;
            default:
                System.Console.WriteLine("Unknown line; the list is at the top.");
                break;
        }
        return 0f;
    }

    private static KeyCode Key(string name)
    {
        string k = name.Trim().ToLowerInvariant();
        // Shift, ctrl and alt become the left-hand keys, and any other name is matched to a
        // KeyCode ignoring case, so "f1" gives F1; a name with no match throws.
        return k == "shift" ? KeyCode.LeftShift : k == "ctrl" ? KeyCode.LeftControl : k == "alt" ? KeyCode.LeftAlt : Enum.Parse<KeyCode>(k, true);
    }

    /// The local player hits the thing: a sword's 35 slash on a creature, else 20 chop and pickaxe.
    private static void Hit(GameObject target)
    {
        if (target == null)
        {
            System.Console.WriteLine("Nothing of that name here.");
            return;
        }
        bool creature = target.GetComponent<Character>() != null;
        HitData hit = new HitData { m_attacker = Player.m_localPlayer };
        hit.m_damage.m_slash = creature ? 35f : 0f;
        // A creature takes 35 slash only, and anything else takes 20 chop and 20 pickaxe.
        hit.m_damage.m_chop = hit.m_damage.m_pickaxe = creature ? 0f : 20f;
        // The same HitData goes to each matching component on the object, so an object with
        // several of them is hit once per component.
        target.GetComponent<Character>()?.Damage(hit);
        target.GetComponent<MineRock5>()?.Damage(hit);
        target.GetComponent<MineRock>()?.Damage(hit);
        target.GetComponent<Destructible>()?.Damage(hit);
        target.GetComponent<TreeBase>()?.Damage(hit);
        target.GetComponent<TreeLog>()?.Damage(hit);
    }
}
