/*
 * Stand-in for the game's network and its start (global namespace): a plain replacement, not the
 * game. A game's machines (the user's and a dedicated server) run in this one process, each with
 * its own ZNet and ZRoutedRpc; a routed call waits in flight and is delivered on a later frame by
 * the target machine's ZNet, with that machine's ZNet.instance and ZRoutedRpc.instance in place
 * while its handler runs. World.Start builds the world that the user plays in.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

public interface ISocket
{
    string GetHostName();
}

/// A connection: the player's ID, and the game at the other end when it runs in this process.
public class ZSocket : ISocket
{
    internal string m_hostName;
    internal ZNet m_remote;
    public string GetHostName() { return m_hostName; }
}

public class ZNetPeer
{
    public long m_uid;
    public ISocket m_socket;
    public string m_playerName;
}

public class SyncedList
{
    private readonly List<string> m_list = new List<string>();
    public List<string> GetList() { return new List<string>(m_list); }
    public void Add(string s) { if (!m_list.Contains(s)) m_list.Add(s); }
    public void Remove(string s) { m_list.Remove(s); }
    public bool Contains(string s) { return m_list.Contains(s); }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    internal bool m_isServer, m_localAdmin;
    internal ZRoutedRpc m_routedRpc;
    internal List<ZNetPeer> m_peers = new List<ZNetPeer>();
    internal SyncedList m_adminList = new SyncedList();

    public bool IsServer() { return m_isServer; }
    public ZNetPeer GetServerPeer() { return m_isServer ? null : m_peers[0]; }
    public List<ZNetPeer> GetPeers() { return new List<ZNetPeer>(m_peers); }
    public ZNetPeer GetPeer(long uid) { return m_peers.Find(p => p.m_uid == uid); }
    public ZNetPeer GetPeerByPlayerName(string name) { return m_peers.Find(p => p.m_playerName == name); }
    public bool IsAdmin(string hostName) { return m_adminList.Contains(hostName); }

    /// The host (and the server itself) always; a client when the list the server sent names it.
    public bool LocalPlayerIsAdminOrHost() { return m_isServer || m_localAdmin; }

    internal void SendAdminList()
    {
        foreach (ZNetPeer peer in m_peers)
        {
            if (peer.m_socket is ZSocket s && s.m_remote != null) s.m_remote.m_localAdmin = m_adminList.Contains(s.m_hostName);
        }
    }

    private void Update() { m_routedRpc.Deliver(this); }
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    internal sealed class Call
    {
        public long m_target, m_sender;
        public string m_method;
        public object[] m_parameters;
        public int m_frame;
    }

    internal static readonly List<Call> InFlight = new List<Call>();
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();
    internal long m_id;

    public ZRoutedRpc(bool server) { }

    public void Register<T>(string name, Action<long, T> f) { m_functions[name] = f; }
    public void Register<T1, T2>(string name, Action<long, T1, T2> f) { m_functions[name] = f; }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InFlight.Add(new Call { m_target = targetPeerID, m_sender = m_id, m_method = methodName, m_parameters = parameters, m_frame = Time.frameCount });
    }

    /// Hands this machine the calls sent to it before this frame; one with no handler is dropped.
    internal void Deliver(ZNet side)
    {
        foreach (Call call in InFlight.ToArray())
        {
            if (call.m_target != m_id || call.m_frame >= Time.frameCount) continue;
            InFlight.Remove(call);
            ZNet net = ZNet.instance;
            ZRoutedRpc rpc = instance;
            ZNet.instance = side;
            instance = this;
            try
            {
                if (m_functions.TryGetValue(call.m_method, out Delegate f)) ZNetView.Call(f, call.m_sender, call.m_parameters);
            }
            finally
            {
                ZNet.instance = net;
                instance = rpc;
            }
        }
    }
}

/// The game's start as the stand-in runs it.
public static class World
{
    public const string MyName = "Ragnar", MyId = "1001", OtherName = "Astrid", OtherId = "1002";

    /// The dedicated server's routed RPC for the "unmodded" start; build it before the mod loads.
    public static ZRoutedRpc UnmoddedServerRpc;

    /// A new world with the local player, the console, the prefabs and one of each thing to hit.
    /// The network: "host" (the user hosts the game), "client" (the user joins a dedicated server
    /// that has the mod), "unmodded" (a server without it) or "offline" (no game on the network).
    /// Another player is online, and the admin list starts with the IDs given.
    public static void Start(string mode, params string[] admins)
    {
        foreach (GameObject go in GameObject.Live.ToArray())
        {
            if (go.GetComponent<BaseUnityPlugin>() == null && go.GetComponent<ConfigurationManager.ConfigurationManager>() == null) UnityEngine.Object.Destroy(go);
        }
        ZRoutedRpc.InFlight.Clear();
        Terminal.m_cheat = Player.m_debugMode = Console.s_visible = Menu.s_visible = TextInput.s_visible = false;

        GameObject main = new GameObject("_GameMain");
        Game.instance = main.AddComponent<Game>();
        ZNetScene.instance = main.AddComponent<ZNetScene>();
        Console.instance = main.AddComponent<Console>();
        Chat.instance = main.AddComponent<Chat>();

        ItemDrop wood = Prefab<ItemDrop>("Wood");
        wood.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = "Wood", m_maxStackSize = 50 };
        Character wolf = Prefab<Character>("Wolf");
        wolf.m_health = wolf.m_maxHealth = 50f;
        wolf.gameObject.AddComponent<Tameable>();
        Prefab<Character>("Rat").m_health = 20f;
        Prefab<MineRock5>("Rock");
        Prefab<MineRock>("Ore").m_minToolTier = 2;
        Prefab<Destructible>("Bush");
        Destructible stump = Prefab<Destructible>("Stump");
        TreeLog half = Prefab<TreeLog>("HalfLog");
        for (int i = 0; i < 25; i++) half.m_dropWhenDestroyed.m_drops.Add(wood.gameObject);
        TreeLog log = Prefab<TreeLog>("Log");
        for (int i = 0; i < 10; i++) log.m_dropWhenDestroyed.m_drops.Add(wood.gameObject);
        log.m_subLogPrefab = half.gameObject;
        log.m_subLogPoints = new[] { new GameObject("sub-log point").transform, new GameObject("sub-log point").transform };
        TreeBase tree = Prefab<TreeBase>("Tree");
        tree.m_logPrefab = log.gameObject;
        tree.m_stubPrefab = stump.gameObject;

        foreach (string name in new[] { "Wolf", "Rock", "Ore", "Bush", "Tree", "Log" }) Place(name);
        new GameObject("Ground").AddComponent<TerrainComp>();
        NewPlayer();

        ZNet.instance = null;
        ZRoutedRpc.instance = null;
        if (mode == "offline") return;
        ZNet server = Net("Server", true, mode == "unmodded" ? UnmoddedServerRpc : new ZRoutedRpc(true), 1, admins);
        ZNetPeer other = new ZNetPeer { m_uid = 3, m_playerName = OtherName, m_socket = new ZSocket { m_hostName = OtherId } };
        if (mode == "host")
        {
            server.m_peers.Add(other);
            ZNet.instance = server;
        }
        else
        {
            ZNet client = Net("Client", false, new ZRoutedRpc(false), 2);
            client.m_peers.Add(new ZNetPeer { m_uid = 1, m_playerName = "Server", m_socket = new ZSocket { m_hostName = "server" } });
            server.m_peers.Add(new ZNetPeer { m_uid = 2, m_playerName = MyName, m_socket = new ZSocket { m_hostName = MyId, m_remote = client } });
            server.m_peers.Add(other);
            server.SendAdminList();
            ZNet.instance = client;
        }
        ZRoutedRpc.instance = ZNet.instance.m_routedRpc;
    }

    /// The local player is replaced by a new one, as when another character is loaded.
    public static Player NewPlayer()
    {
        if (Player.m_localPlayer != null) UnityEngine.Object.Destroy(Player.m_localPlayer.gameObject);
        return Player.m_localPlayer = new GameObject(MyName).AddComponent<Player>();
    }

    /// The first thing in the world whose name starts with this, or null.
    public static GameObject Find(string name)
    {
        return GameObject.Live.Find(go => go.activeInHierarchy && go.name.StartsWith(name, StringComparison.OrdinalIgnoreCase));
    }

    /// A copy of the prefab of this name, placed in the world.
    public static GameObject Place(string name)
    {
        return UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(name), new Vector3(GameObject.Live.Count, 0f, 5f), Quaternion.Euler(0f, 0f, 0f));
    }

    private static T Prefab<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<ZNetView>();
        ZNetScene.instance.m_prefabs.Add(go);
        return go.AddComponent<T>();
    }

    private static ZNet Net(string name, bool server, ZRoutedRpc rpc, long uid, params string[] admins)
    {
        ZNet net = new GameObject(name).AddComponent<ZNet>();
        net.m_isServer = server;
        net.m_routedRpc = rpc;
        rpc.m_id = uid;
        foreach (string id in admins) net.m_adminList.Add(id);
        return net;
    }
}
