/*
 * A per-tank handle that caches the tank's components and links its health component back to
 * itself. Setup must run after m_Instance is set and before the other methods, which all go
 * through the cached references.
 */
using UnityEngine;

[System.Serializable]
public class TankManager
{
    public GameObject m_Instance;
    public int m_PlayerNumber;
    public Color m_PlayerColor;
    public string m_PlayerName;
    public TankSetup m_Setup;
    public TankHealth m_Health;
    public TankAI m_AI;
    public GameObject m_TankRenderers;
    public Vector3 m_SpawnPosition;
    public Quaternion m_SpawnRotation;

    TankMovement m_Movement;
    TankShooting m_Shooting;

    public void Setup()
    {
        m_Setup = m_Instance.GetComponent<TankSetup>();
        m_Health = m_Instance.GetComponent<TankHealth>();
        m_AI = m_Instance.GetComponent<TankAI>();
        m_Movement = m_Instance.GetComponent<TankMovement>();
        m_Shooting = m_Instance.GetComponent<TankShooting>();
        m_TankRenderers = m_Health.m_TankRenderers;
        m_Health.m_Manager = this;
    }

    /// <summary>
    /// Puts the tank back at its spawn pose and resets movement and shooting.
    /// </summary>
    public void Reset()
    {
        m_Instance.transform.position = m_SpawnPosition;
        m_Instance.transform.rotation = m_SpawnRotation;
        m_Movement.SetDefaults();
        m_Shooting.SetDefaults();
    }

    public void EnableControl()
    {
        m_Movement.enabled = true;
        m_Shooting.enabled = true;
    }

    public void DisableControl()
    {
        m_Movement.enabled = false;
        m_Shooting.enabled = false;
    }

    public void SetLeader(bool leader)
    {
        m_Setup.SetLeader(leader);
    }

    /// <summary>
    /// Sends the respawn RPC first, then restores the health defaults.
    /// </summary>
    public void Respawn(int unitId, Vector3 pos, Quaternion rot, bool showEffect, string name)
    {
        m_Health.RpcOnRespawn(unitId, pos, rot, showEffect, name);
        m_Health.SetDefaults();
    }

    public void Upgrade(int unitId)
    {
        m_Health.UpgradeTo(unitId);
    }
}
