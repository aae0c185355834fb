// Stand-in for the PrefabPool plugin: per prefab, instances made with Object.Instantiate are reused; Spawn activates one
// and sends it OnSpawned, Despawn sends OnDespawned and deactivates it. A full pool recycles its oldest instance.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps one pool per prefab object, compared by reference. Spawn first drops destroyed instances,
/// then moves the instance it returns to the newest end. Despawn destroys an instance that is in no
/// pool and leaves an inactive pooled one untouched.
/// </summary>
public static class PrefabPool
{
    class Pool
    {
        public int size;  // most instances; 0 or less: no limit
        public readonly List<Transform> instances = new List<Transform>();  // oldest spawn first
    }

    static readonly Dictionary<Transform, Pool> pools = new Dictionary<Transform, Pool>(ReferenceEqualityComparer.Instance);

    static PrefabPool() { EngineHost.OnReset += pools.Clear; }

    public static void RegisterPrefab(Transform prefab, int poolSize)
    {
        if (prefab) PoolFor(prefab).size = poolSize;
    }

    public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        if (!prefab) return null;
        Pool pool = PoolFor(prefab);
        pool.instances.RemoveAll(t => !t);
        Transform inst = pool.instances.FirstOrDefault(t => !t.gameObject.activeSelf);
        if (inst == null && pool.size > 0 && pool.instances.Count >= pool.size)
        {
            inst = pool.instances[0];
            Despawn(inst);
        }
        if (inst == null)
        {
            inst = Object.Instantiate(prefab, position, rotation, parent);
        }
        else
        {
            inst.SetParent(parent, true);
            inst.position = position;
            inst.rotation = rotation;
        }
        pool.instances.Remove(inst);
        pool.instances.Add(inst);
        inst.gameObject.SetActive(true);
        inst.gameObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
        return inst;
    }

    public static void Despawn(Transform instance)
    {
        if (!instance) return;
        if (!pools.Values.Any(p => p.instances.Contains(instance)))
        {
            Object.Destroy(instance.gameObject);
            return;
        }
        if (!instance.gameObject.activeSelf) return;
        instance.gameObject.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
        instance.gameObject.SetActive(false);
    }

    static Pool PoolFor(Transform prefab)
    {
        if (!pools.TryGetValue(prefab, out Pool pool)) pools[prefab] = pool = new Pool();
        return pool;
    }
}
