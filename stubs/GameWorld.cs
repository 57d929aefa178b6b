/*
 * Stand-in for the game's world objects (global namespace): a plain replacement, not the game.
 * Rocks with hit areas, destructibles, trees and logs that take hits through their network view's
 * RPCs and break into logs, stumps and item drops; the scene that holds the prefabs; and terrain
 * whose edits are held to the game's limits of 8 m (1 m for smoothing).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ZDOVars
{
    public static readonly int s_health = 1;
}

public class ZDO
{
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    public float GetFloat(int hash, float defaultValue) { return m_floats.TryGetValue(hash, out float v) ? v : defaultValue; }
    public void Set(int hash, float value) { m_floats[hash] = value; }
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    private Dictionary<string, Delegate> m_functions;

    private void Awake()
    {
        m_zdo = new ZDO();
        m_functions = new Dictionary<string, Delegate>();
    }

    public bool IsValid() { return m_zdo != null; }
    public bool IsOwner() { return true; }
    public ZDO GetZDO() { return m_zdo; }
    public void SetLocalScale(Vector3 scale) { transform.localScale = scale; }
    public void Register<T>(string name, Action<long, T> f) { m_functions[name] = f; }
    public void Register<T1, T2>(string name, Action<long, T1, T2> f) { m_functions[name] = f; }

    /// Calls the handler registered under that name, with this machine as the sender.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out Delegate f)) Call(f, 0L, parameters);
    }

    /// Calls an RPC handler: the sender first, then the parameters.
    internal static void Call(Delegate f, long sender, object[] parameters)
    {
        object[] args = new object[parameters.Length + 1];
        parameters.CopyTo(args, 1);
        args[0] = sender;
        f.DynamicInvoke(args);
    }

    /// Takes the damage off the health kept in the ZDO; returns the health left.
    internal float TakeDamage(float health, float damage)
    {
        health = m_zdo.GetFloat(ZDOVars.s_health, health) - damage;
        m_zdo.Set(ZDOVars.s_health, health);
        return health;
    }
}

/// A rock in several areas, each with its own health; the rock is gone when all have broken.
public class MineRock5 : MonoBehaviour
{
    public int m_areaCount = 4, m_minToolTier;
    public float m_health = 50f;
    private ZNetView m_nview;
    private List<float> m_hitAreas;
    private bool m_allDestroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hitAreas = new List<float>();
        for (int i = 0; i < m_areaCount; i++) m_hitAreas.Add(m_health);
        m_nview.Register<HitData, int>("RPC_Damage", RPC_Damage);
    }

    /// Strikes the first area still standing.
    public void Damage(HitData hit)
    {
        int area = m_hitAreas.FindIndex(h => h > 0f);
        if (area >= 0) m_nview.InvokeRPC("RPC_Damage", hit, area);
    }

    private void RPC_Damage(long sender, HitData hit, int area)
    {
        if (m_hitAreas[area] <= 0f || !Breaking.Reaches(this, hit, m_minToolTier)) return;
        m_hitAreas[area] -= hit.m_damage.m_pickaxe;
        if (m_hitAreas[area] > 0f) return;
        Debug.Log(name + ": area " + area + " breaks");
        m_allDestroyed = m_hitAreas.FindIndex(h => h > 0f) < 0;
        if (m_allDestroyed) Breaking.Gone(this);
    }
}

/// A rock whose hit areas are colliders; an area that breaks is made inactive.
public class MineRock : MonoBehaviour
{
    public int m_areaCount = 3, m_minToolTier;
    public float m_health = 50f;
    private ZNetView m_nview;
    private Collider[] m_hitAreas;
    private float[] m_areaHealth;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hitAreas = new Collider[m_areaCount];
        m_areaHealth = new float[m_areaCount];
        for (int i = 0; i < m_areaCount; i++)
        {
            m_hitAreas[i] = new GameObject(name + " area " + i).AddComponent<Collider>();
            m_areaHealth[i] = m_health;
        }
        m_nview.Register<HitData, int>("Hit", RPC_Hit);
    }

    public void Damage(HitData hit)
    {
        int area = Array.FindIndex(m_hitAreas, c => c.gameObject.activeInHierarchy);
        if (area >= 0) m_nview.InvokeRPC("Hit", hit, area);
    }

    private void RPC_Hit(long sender, HitData hit, int area)
    {
        if (!m_hitAreas[area].gameObject.activeInHierarchy || !Breaking.Reaches(this, hit, m_minToolTier)) return;
        m_areaHealth[area] -= hit.m_damage.m_pickaxe;
        if (m_areaHealth[area] > 0f) return;
        Debug.Log(name + ": area " + area + " breaks");
        m_hitAreas[area].gameObject.SetActive(false);
        if (Array.TrueForAll(m_hitAreas, c => !c.gameObject.activeInHierarchy)) Breaking.Gone(this);
    }
}

internal static class Breaking
{
    /// A tool below the tier that the target needs does nothing.
    internal static bool Reaches(Component target, HitData hit, int minToolTier)
    {
        if (hit.m_toolTier >= minToolTier) return true;
        Debug.Log(target.name + " is too hard for this tool");
        return false;
    }

    internal static void Gone(Component target)
    {
        Debug.Log(target.name + " is destroyed");
        ZNetScene.instance.Destroy(target.gameObject);
    }
}

public class Destructible : MonoBehaviour
{
    public float m_health = 50f;
    public int m_minToolTier;
    private ZNetView m_nview;
    private bool m_destroyed;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    /// Nothing is left to damage once the health is at 0.
    public void Damage(HitData hit)
    {
        if (m_destroyed || m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) <= 0f || !Breaking.Reaches(this, hit, m_minToolTier)) return;
        if (m_nview.TakeDamage(m_health, hit.m_damage.GetTotalDamage()) <= 0f) Destroy(hit);
    }

    public void Destroy(HitData hit)
    {
        m_destroyed = true;
        Breaking.Gone(this);
    }
}

public class TreeBase : MonoBehaviour
{
    public float m_health = 100f;
    public int m_minToolTier;
    public GameObject m_logPrefab, m_stubPrefab;
    public Transform m_logSpawnPoint;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
    }

    public void Damage(HitData hit) { m_nview.InvokeRPC("RPC_Damage", hit); }

    /// Chop damage fells the tree: its log and its stump take its place.
    private void RPC_Damage(long sender, HitData hit)
    {
        if (!Breaking.Reaches(this, hit, m_minToolTier) || m_nview.TakeDamage(m_health, hit.m_damage.m_chop) > 0f) return;
        Debug.Log(name + " falls");
        SpawnLog(hit);
        ZNetScene.instance.Destroy(gameObject);
    }

    private void SpawnLog(HitData hitData)
    {
        Instantiate(m_logPrefab, m_logSpawnPoint != null ? m_logSpawnPoint.position : transform.position, transform.rotation);
        if (m_stubPrefab != null) Instantiate(m_stubPrefab, transform.position, transform.rotation);
    }
}

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;
    public int m_minToolTier;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_subLogPrefab;
    public Transform[] m_subLogPoints = new Transform[0];
    public EffectList m_destroyedEffect = new EffectList();
    private ZNetView m_nview;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    public void Damage(HitData hit)
    {
        if (Breaking.Reaches(this, hit, m_minToolTier) && m_nview.TakeDamage(m_health, hit.m_damage.m_chop) <= 0f) Destroy(hit, true);
    }

    /// The log splits into its sub-logs, or, with none, drops its items.
    private void Destroy(HitData hitData, bool spawnSubLogs)
    {
        Vector3 at = transform.position;
        ZNetScene.instance.Destroy(gameObject);
        m_destroyedEffect.Create(at, transform.rotation, transform);
        if (spawnSubLogs && m_subLogPrefab != null)
        {
            foreach (Transform point in m_subLogPoints) Instantiate(m_subLogPrefab, point.position, point.rotation);
            return;
        }
        foreach (GameObject drop in m_dropWhenDestroyed.GetDropList())
        {
            ItemDrop item = Instantiate(drop, at, transform.rotation).GetComponent<ItemDrop>();
            if (item != null) ItemDrop.OnCreateNew(item, false);
        }
    }
}

/// Each entry is one item that drops.
public class DropTable
{
    public List<GameObject> m_drops = new List<GameObject>();
    public List<GameObject> GetDropList() { return new List<GameObject>(m_drops); }
}

public class EffectList
{
    public void Create(Vector3 basePos, Quaternion baseRot, Transform baseParent) { Debug.Log("*crack* at " + basePos); }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name;
            public int m_maxStackSize = 1;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
    }

    public ItemData m_itemData = new ItemData();

    /// A copy of a prefab gets its own item data; the shared data stays shared.
    private void Awake() { m_itemData = new ItemData { m_shared = m_itemData.m_shared, m_stack = m_itemData.m_stack }; }

    public void SetStack(int stack) { m_itemData.m_stack = stack; }
    public static void OnCreateNew(ItemDrop item, bool dropped) { Debug.Log(item.m_itemData.m_shared.m_name + " x" + item.m_itemData.m_stack + " dropped"); }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public GameObject CheckDropConversion(HitData hitData, ItemDrop itemDrop, GameObject dropPrefab, ref int dropCount) { return dropPrefab; }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public GameObject GetPrefab(string name) { return m_prefabs.Find(p => string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase)); }
    public void Destroy(GameObject go) { UnityEngine.Object.Destroy(go); }
}

/// A square of m_width x m_width vertices, one metre apart, from the object's position.
public class TerrainComp : MonoBehaviour
{
    public int m_width = 5;
    public float m_baseHeight;
    public float[] m_heights;
    private float[] m_levelDelta, m_smoothDelta;

    private void Awake()
    {
        m_levelDelta = new float[m_width * m_width];
        m_smoothDelta = new float[m_width * m_width];
        m_heights = new float[m_width * m_width];
    }

    private bool Near(int i, Vector3 worldPos, float radius)
    {
        float dx = transform.position.x + i % m_width - worldPos.x, dz = transform.position.z + i / m_width - worldPos.z;
        return dx * dx + dz * dz <= radius * radius;
    }

    /// The ground in the radius goes to the height of worldPos.
    public void LevelTerrain(Vector3 worldPos, float radius)
    {
        for (int i = 0; i < m_levelDelta.Length; i++)
        {
            if (Near(i, worldPos, radius)) m_levelDelta[i] = Mathf.Clamp(worldPos.y - m_baseHeight - m_smoothDelta[i], -8f, 8f);
        }
    }

    public void RaiseTerrain(Vector3 worldPos, float radius, float delta)
    {
        for (int i = 0; i < m_levelDelta.Length; i++)
        {
            if (Near(i, worldPos, radius)) m_levelDelta[i] = Mathf.Clamp(m_levelDelta[i] + delta, -8f, 8f);
        }
    }

    /// The ground in the radius moves towards the height of worldPos by power (0 to 1).
    public void SmoothTerrain(Vector3 worldPos, float radius, float power)
    {
        for (int i = 0; i < m_smoothDelta.Length; i++)
        {
            float toward = (worldPos.y - m_baseHeight - m_levelDelta[i] - m_smoothDelta[i]) * power;
            if (Near(i, worldPos, radius)) m_smoothDelta[i] = Mathf.Clamp(m_smoothDelta[i] + toward, -1f, 1f);
        }
    }

    public void ApplyToHeightmap()
    {
        for (int i = 0; i < m_heights.Length; i++) m_heights[i] = m_baseHeight + Mathf.Clamp(m_levelDelta[i] + m_smoothDelta[i], -8f, 8f);
    }
}
