/*
 * Returns its object to SpawnManager's pool a set number of seconds after it starts or is enabled,
 * skipping the return if the object was destroyed meanwhile.
 */
using UnityEngine;
using System.Collections;

public class TimedPoolReturn : MonoBehaviour
{
    public float time = 2f;

    void Start() {
        Reset();
    }

    void OnEnable() {
        Reset();
    }

    void Reset () {
        StartCoroutine(Destroy(gameObject, time));
    }

    public IEnumerator Destroy(GameObject go, float timer)
    {
        yield return new WaitForSeconds(timer);
        
        if (go != null)
        {
            SpawnManager.instance.UnSpawnObject(go);
        }
    }
}
