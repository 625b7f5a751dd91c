/*
 * Holds a tank model's turret object and its fire point, which the model prefab sets.
 */
using UnityEngine;

public class PrefabSetup : MonoBehaviour
{
    public Transform dummyFire;
    public GameObject turretObject;
}
