// Stand-in for the game: a saved object's data, a key/value store with an owner and a data revision.
// A bool is kept as the int 1 or 0, as the game keeps it.
using System.Collections.Generic;

public class ZDO
{
    public ZDOID m_uid;
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
    private long _owner;
    private int _prefab;

    public uint DataRevision { get; private set; }

    public ZDO(ZDOID id, int prefab)
    {
        m_uid = id;
        _prefab = prefab;
    }

    public bool IsValid() => true;
    public int GetPrefab() => _prefab;
    public long GetOwner() => _owner;
    public bool HasOwner() => _owner != 0L;
    public bool IsOwner() => _owner == ZDOMan.GetSessionID();
    public void SetOwner(long owner) => _owner = owner;

    public void Set(string name, object value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, object value)
    {
        // One table holds every type here, so setting a key as a float replaces an int kept under
        // it; the game keeps a table per type.
        _values[hash] = value is bool flag ? (flag ? 1 : 0) : value;
        DataRevision++;
    }

    private T Get<T>(int hash, T fallback) => _values.TryGetValue(hash, out object value) && value is T typed ? typed : fallback;

    public string GetString(string name, string fallback = "") => Get(name.GetStableHashCode(), fallback);
    public string GetString(int hash, string fallback = "") => Get(hash, fallback);
    public int GetInt(string name, int fallback = 0) => Get(name.GetStableHashCode(), fallback);
    public int GetInt(int hash, int fallback = 0) => Get(hash, fallback);
    public float GetFloat(string name, float fallback = 0f) => Get(name.GetStableHashCode(), fallback);
    public float GetFloat(int hash, float fallback = 0f) => Get(hash, fallback);
    public long GetLong(string name, long fallback = 0L) => Get(name.GetStableHashCode(), fallback);
    public long GetLong(int hash, long fallback = 0L) => Get(hash, fallback);
    public bool GetBool(string name, bool fallback = false) => GetBool(name.GetStableHashCode(), fallback);
    public bool GetBool(int hash, bool fallback = false) => Get(hash, fallback ? 1 : 0) != 0;
}
