/*
 * Handles a shell hitting a tank, on the server only. It damages the struck tank, or with splash
 * every living tank in range, by starting the owner's damage coroutine and a hit effect on each
 * target. Then it deactivates the shell.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ShellExplosion : MonoBehaviour
{
    public static int TankMask { get { return LayerMask.GetMask("Players"); } }
    public string m_HitEffect = "ef_hit";

    GameObject owner;

    public void SetOwner(GameObject owner)
    {
        this.owner = owner;
    }

    void OnTriggerEnter(Collider other)
    {
        // Clients, the shooter's own tank and anything without TankHealth are ignored.
        if (!NetworkServer.active || other.gameObject == owner || other.GetComponent<TankHealth>() == null)
            return;

        TankHealth ownerHealth = owner.GetComponent<TankHealth>();
        Description desc = owner.GetComponent<TankSetup>().desc;
        Vector3 shotDirection = GetComponent<Rigidbody>().velocity.normalized;
        // The splash sphere only sees the Players layer and may catch the owner; the loop skips
        // the owner and dead tanks.
        Collider[] targets = desc.splash > 0 ? Physics.OverlapSphere(transform.position, desc.splash, TankMask) : new Collider[] { other };

        foreach (Collider target in targets)
        {
            TankHealth targetHealth = target.GetComponent<TankHealth>();
            if (target.gameObject == owner || !targetHealth.IsAlive)
                continue;
            ownerHealth.StartCoroutine(ownerHealth.ApplyDamageCoroutine(shotDirection, transform.position, targetHealth, desc, null));
            targetHealth.RpcHitEffect(transform.position, desc.id, m_HitEffect);
        }

        SpawnManager.instance.UnSpawnObject(gameObject);
    }
}
