/*
 * Object pools keyed by prefab name. Awake makes one Pool per listed prefab, GetPool looks a pool
 * up by name, and GetFromPool reuses an inactive instance or instantiates a new one. UnSpawnObject
 * only deactivates an object, which makes it reusable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SpawnManager : MonoBehaviour
{
    public static SpawnManager instance;
    public List<GameObject> prefabs;

    Dictionary<string, Pool> pools = new Dictionary<string, Pool>();

    public class Pool
    {
        public GameObject prefab;
        public NetworkHash128 assetId;
        List<GameObject> objects = new List<GameObject>();

        public GameObject GetFromPool(Vector3 position)
        {
            // Destroyed instances are skipped but stay in the list; the first inactive instance
            // found is reused.
            GameObject go = objects.Find(o => o != null && !o.activeSelf);
            if (go == null)
            {
                go = Instantiate(prefab);
                objects.Add(go);
            }
            go.transform.position = position;
            go.SetActive(true);
            return go;
        }
    }

    void Awake()
    {
        instance = this;
        foreach (GameObject prefab in prefabs)
            pools[prefab.name] = new Pool { prefab = prefab, assetId = NetworkHash128.Parse(prefab.name.GetHashCode().ToString("x8")) };
    }

    public Pool GetPool(string name)
    {
        // An unknown name throws KeyNotFoundException.
        return pools[name];
    }

    public void UnSpawnObject(GameObject go)
    {
        go.SetActive(false);
    }
}
