/*
 * Follows the local player's tank from above: each LateUpdate copies the tank's x and z to the
 * camera and keeps the camera's height.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    public static CameraControl sInstance;

    public float size { get { return GetComponent<Camera>().orthographicSize; } }

    void Awake()
    {
        sInstance = this;
    }

    void LateUpdate()
    {
        if (GameManager.s_Instance == null)
            return;
        GameObject target = GameManager.s_Instance.GetMyObject();
        if (target)
            transform.position = new Vector3(target.transform.position.x, transform.position.y, target.transform.position.z);
    }
}
