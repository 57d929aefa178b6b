/*
 * Handles the "admin add/remove/list" console command before the game's own command runner sees
 * it. TryHandle parses the text. On the server it calls Run directly. On a client it sends a
 * routed request to the server and starts a timer that Tick watches. On the server, OnRequest
 * checks that the sender is an admin, calls the same Run and sends the result back, where OnReply
 * stops the timer and shows it. Run edits the game's private admin list through reflection, and
 * Share pushes the new list to the players.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DevCommandHotkeys
{
    /// Lets admins change who is an admin on the server with the "admin" console
    /// command: add, remove, list. On the server the change is made at once. On a
    /// client the request is sent to the server, which checks that the sender is
    /// an admin, makes the change, sends the new list to every player and answers.
    internal static class AdminCommands
    {
        /// <summary>
        /// Register binds both names on every routed RPC object. A request to a server that never
        /// registered them gets no reply, and Tick reports that after five seconds.
        /// </summary>
        private const string RequestRpc = "DevCommandHotkeys_Admin";
        private const string ReplyRpc = "DevCommandHotkeys_AdminReply";

        /// <summary>
        /// These reflection handles are null if the lookup fails, and Run and Share both check for
        /// that before using them.
        /// </summary>
        private static readonly FieldInfo AdminListField =
            AccessTools.Field(typeof(ZNet), "m_adminList");

        private static readonly MethodInfo SendAdminList =
            AccessTools.Method(typeof(ZNet), "SendAdminList");

        /// When we asked the server, to tell the user if it does not answer.
        private static float _waitingSince = -1f;

        /// The "admin" console command. Returns true if it was one of ours.
        internal static bool TryHandle(Terminal terminal, string text)
        {
            // Splitting into at most three parts keeps the spaces in the player part, so "admin
            // add Big Bob" gives action "add" and who "Big Bob".
            string[] parts = text.Trim().Split(new[] { ' ' }, 3,
                StringSplitOptions.RemoveEmptyEntries);
            // Text that does not start with "admin" goes on to the game. Every later path returns
            // true, so even a usage error never reaches the game's own handling.
            if (parts.Length == 0 || parts[0].ToLowerInvariant() != "admin") return false;

            string action = parts.Length > 1 ? parts[1].ToLowerInvariant() : "";
            string who = parts.Length > 2 ? parts[2].Trim() : "";
            // Only "list" may come without a player. "admin add" on its own, or "admin kick x",
            // prints the usage text instead.
            if (action != "add" && action != "remove" && action != "list" ||
                (action != "list" && who.Length == 0))
            {
                Print("Usage: admin add <player>, admin remove <player>, admin list. " +
                      "<player> is a name of someone online, or a player ID.");
                return true;
            }

            ZNet zNet = ZNet.instance;
            if (zNet == null) { Print("Not in a game."); return true; }

            // On the server, whether host or dedicated, the change is made in place and the result
            // printed locally, with no round trip.
            if (zNet.IsServer()) { Print(Run(action, who)); return true; }

            ZNetPeer serverPeer = zNet.GetServerPeer();
            if (serverPeer == null || ZRoutedRpc.instance == null)
            {
                Print("Not connected to a server.");
                return true;
            }
            // The request goes to the server peer's uid, and the answer comes back as ReplyRpc to
            // OnReply.
            ZRoutedRpc.instance.InvokeRoutedRPC(serverPeer.m_uid, RequestRpc, action, who);
            // Unscaled time, so the five-second wait in Tick is real seconds whatever the game's
            // time scale.
            _waitingSince = Time.unscaledTime;
            Print("Asking the server...");
            return true;
        }

        /// Called every frame from Plugin.Update, to report a missing answer.
        internal static void Tick()
        {
            // _waitingSince is -1 while nothing is pending. Once more than 5 seconds pass with no
            // reply, the notice prints once and the timer is cleared, so it does not repeat every
            // frame.
            if (_waitingSince >= 0f && Time.unscaledTime - _waitingSince > 5f)
            {
                _waitingSince = -1f;
                Print("No answer from the server. To change admins on a dedicated " +
                      "server, the server needs DevCommandHotkeys installed too " +
                      "(or edit adminlist.txt in the server's save folder).");
            }
        }

        /// Does the change, on the server. Returns a message for the person asking.
        private static string Run(string action, string who)
        {
            ZNet zNet = ZNet.instance;
            // A missing field and a value of some other type both end in the "could not be found"
            // message.
            SyncedList adminList = AdminListField != null
                ? AdminListField.GetValue(zNet) as SyncedList : null;
            if (adminList == null) return "The admin list could not be found (the game may have changed).";

            if (action == "list")
            {
                List<string> admins = adminList.GetList();
                if (admins.Count == 0) return "No admins yet (the host is always an admin).";
                List<string> labels = new List<string>();
                foreach (string id in admins)
                {
                    // Each ID is followed by the name of an online peer whose socket host name
                    // matches, as "id (Name)", or stands alone when nobody online matches.
                    labels.Add(id + NameOf(id));
                }
                return "Admins: " + string.Join(", ", labels.ToArray());
            }

            string steamId = who;
            string displayName = who;
            // A name of someone online becomes that peer's socket host name, which is the form the
            // list stores. Any other text is taken as the ID itself, with a name attached only if
            // an online peer has that host name.
            ZNetPeer player = zNet.GetPeerByPlayerName(who);
            if (player != null && player.m_socket != null)
            {
                steamId = player.m_socket.GetHostName();
                displayName = player.m_playerName;
            }
            else
            {
                displayName = who + NameOf(who);
            }

            if (action == "add")
            {
                // This asks the game's IsAdmin rather than the list itself, so an ID the game
                // already counts as admin is reported and not added again.
                if (zNet.IsAdmin(steamId)) return displayName + " is already an admin.";
                adminList.Add(steamId);
                Share();
                return displayName + " (" + steamId + ") is now an admin. They can turn on dev commands " +
                       "with 'devcommands' (or any DevCommandHotkeys hotkey).";
            }

            // Removal checks the list itself. An absent ID leaves the list unchanged, and no
            // broadcast is sent.
            if (!adminList.Contains(steamId)) return displayName + " is not on the admin list.";
            adminList.Remove(steamId);
            Share();
            return displayName + " (" + steamId + ") is no longer an admin.";
        }

        private static void Share()
        {
            try
            {
                // An exception from the reflected call is only logged. The list has already
                // changed, so the command still reports success.
                if (SendAdminList != null) SendAdminList.Invoke(ZNet.instance, null);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not send the admin list to players: " + e.Message);
            }
        }

        /// <summary>
        /// Returns " (name)" with its leading space, or an empty string, so callers can append it
        /// straight to an ID.
        /// </summary>
        private static string NameOf(string id)
        {
            foreach (ZNetPeer peer in ZNet.instance.GetPeers())
            {
                if (peer.m_socket != null && peer.m_socket.GetHostName() == id)
                {
                    return " (" + peer.m_playerName + ")";
                }
            }
            return "";
        }

        private static void Print(string message)
        {
            // The console may not exist yet, but the log line is written either way.
            if (Console.instance != null) Console.instance.AddString(message);
            Plugin.Log.LogInfo(message);
        }

        // The server side: a routed RPC the client asks, answered with the result.
        internal static void Register(ZRoutedRpc rpc)
        {
            // The two-string handler matches the action and player that TryHandle sends after the
            // sender id.
            rpc.Register<string, string>(RequestRpc, OnRequest);
            rpc.Register<string>(ReplyRpc, OnReply);
        }

        private static void OnRequest(long sender, string action, string who)
        {
            ZNet zNet = ZNet.instance;
            // The handlers are registered on clients too, so this guard drops any request that
            // reaches a process that is not the server.
            if (zNet == null || !zNet.IsServer()) return;
            ZNetPeer player = zNet.GetPeer(sender);
            if (player == null || player.m_socket == null) return;

            string result;
            // The check is made on the sender's own host name, not on the player being changed, so
            // only existing admins can edit the list.
            if (!zNet.IsAdmin(player.m_socket.GetHostName()))
            {
                result = "You are not an admin on this server, so you cannot change its admins.";
            }
            else
            {
                result = Run(action, who);
                Plugin.Log.LogInfo(player.m_playerName + ": admin " + action + " " + who + " -> " + result);
            }
            // The answer, including the refusal text, goes only to the sender.
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, ReplyRpc, result);
        }

        private static void OnReply(long sender, string reply)
        {
            // Clearing the timer first stops Tick from also reporting a missing answer.
            _waitingSince = -1f;
            Print(reply);
            if (Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, reply);
        }
    }

    /// Hooks the admin commands into the game's own RPC setup, which runs once,
    /// on the dedicated server and on every client.
    [HarmonyPatch(typeof(ZRoutedRpc), MethodType.Constructor, typeof(bool))]
    internal static class ZRoutedRpc_Constructor_Patch
    {
        /// <summary>
        /// Runs after each construction of the routed RPC object, so the handlers exist before any
        /// request can arrive.
        /// </summary>
        private static void Postfix(ZRoutedRpc __instance)
        {
            AdminCommands.Register(__instance);
        }
    }

    /// Runs "admin ..." before the game gets to it - on a client the game does not
    /// recognise the command at all. Priority high, so it runs ahead of other
    /// patches of the same method.
    [HarmonyPatch(typeof(Terminal), "TryRunCommand")]
    internal static class Terminal_TryRunCommand_Admin_Patch
    {
        /// <summary>
        /// Returning false for handled text skips the game's own TryRunCommand. Every other text
        /// goes through unchanged.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Terminal __instance, string text)
        {
            return !AdminCommands.TryHandle(__instance, text);
        }
    }
}
