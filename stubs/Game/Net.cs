/*
 * Stand-in for the game's network layer on a single peer: the net clock, networked objects with
 * their owned key-value data and RPCs, and the scene's prefab list looked up by name hash.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>
    /// A fixed hash of the text, the same in every run (string.GetHashCode is not).
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        int hash = 5381;
        foreach (char c in str) hash = unchecked(hash * 33) ^ c;
        return hash;
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private readonly DateTime m_start = DateTime.UtcNow;
    private readonly long m_uid = Random.Shared.NextInt64(1, long.MaxValue);

    private void Awake() => instance = this;

    public DateTime GetTime() => m_start.AddSeconds(Time.time);

    public long GetUID() => m_uid;
}

public class ZDO
{
    public long m_owner;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public float GetFloat(string name, float defaultValue) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue) => Get(name, defaultValue);
    public void Set(string name, object value) => m_values[name] = value;

    private T Get<T>(string name, T defaultValue) => m_values.TryGetValue(name, out object value) ? (T)value : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    [NonSerialized]
    private readonly Dictionary<string, Action<long>> m_functions = new Dictionary<string, Action<long>>();
    private ZDO m_zdo;

    /// <summary>
    /// A networked object made on this peer gets a new ZDO that this peer owns.
    /// </summary>
    private void Awake() => m_zdo = new ZDO { m_owner = ZNet.instance.GetUID() };

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo.m_owner == ZNet.instance.GetUID();
    public void Register(string name, Action<long> f) => m_functions[name] = f;

    /// <summary>
    /// The only peer is this one, so the handler runs here with this peer as the sender.
    /// </summary>
    public void InvokeRPC(string method) => m_functions[method](ZNet.instance.GetUID());
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject prefab) ? prefab : null;
}
