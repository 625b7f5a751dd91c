/*
 * Fires the tank's shell over the network with the server deciding. Setup loads the shell and
 * muzzle-effect prefabs and must run before Fire. Fire works out speed and direction from the fire
 * point; on the server it fires directly, while a client sends CmdFire, which the server handles
 * by creating the shell and broadcasting RpcFire so clients spawn their own copy and show the
 * muzzle effect. The Call and Invoke methods write and read the four arguments in the same order,
 * and the static constructor registers the handlers under their ids.
 */
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class TankShooting : NetworkBehaviour
{
    GameObject m_Shell;
    GameObject prefabMuzzleEffect;

    public int m_PlayerNumber = 1;

    
    void Awake()
    {
    }

    void Start ()
    {
    }


    public void Setup(TankSetup setup)
    {
        // Fire and CreateShell both use m_Shell, so this must run first.
        m_Shell = Resources.Load("Prefabs/Bullets/"+setup.desc.bullet_prefab) as GameObject;
        prefabMuzzleEffect = Resources.Load("Prefabs/Effect/"+setup.desc.muzzle_effect) as GameObject;
    }

    
    public void Fire ()
    {
        TankSetup setup = gameObject.GetComponent<TankSetup>();
        Transform dummyFire = setup.prefabSetup.dummyFire;
        // Straight shots keep the described bullet speed.
        float launchForce = setup.desc.bullet_speed;

        // 유탄
        if (m_Shell.GetComponent<Rigidbody>().useGravity) {
            // Gravity shells get a speed solved from the flat range equation so they land at the
            // target's distance.
            float distance = (GetComponent<TankAI>().GetTarget().transform.position - dummyFire.position).magnitude;
            float angle = dummyFire.rotation.eulerAngles.x;
            // v squared = d*g/sin(2θ) with g 9.8; a 49 m shot at 45 degrees gives 480.2, a speed
            // of about 21.9.
            float speedSquared = distance * 9.8f / Mathf.Sin(2 * angle * Mathf.Deg2Rad);

            // Abs keeps the root real when the euler angle makes the sine negative.
            launchForce = Mathf.Sqrt(Mathf.Abs(speedSquared));
       }

        float theta = Mathf.Rad2Deg * GetComponent<TankAI>().GetAngleOfElevation();
        // Tilts the fire point's forward by the AI's elevation angle around its local x axis.
        Vector3 forward = dummyFire.rotation * Quaternion.AngleAxis(-theta, Vector3.right) * Vector3.forward;

        if (isServer)
            ServerFire(launchForce, forward, dummyFire.position, dummyFire.rotation);
        else
            CallCmdFire(launchForce, forward, dummyFire.position, dummyFire.rotation);
    }

    
    [Command]
    private void CmdFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        ServerFire(launchForce, forward, position, rotation);
    }


    [Server]
    private void ServerFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        CreateShell(launchForce, forward, position, rotation);
        CallRpcFire(launchForce, forward, position, rotation);
    }

    
    [ClientRpc]
    private void RpcFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        // On a host the shell already exists from ServerFire, so only other clients create one
        // here.
        if (!NetworkServer.active)
            CreateShell(launchForce, forward, position, rotation);

        if (NetworkClient.active && null != prefabMuzzleEffect)
        {
            TankSetup setup = gameObject.GetComponent<TankSetup>();
            Transform dummyFire = setup.prefabSetup.dummyFire;

            
            // 약간의 연출
            var go = GameObject.Instantiate(prefabMuzzleEffect, Vector3.zero, Quaternion.identity) as GameObject;
            // With worldPositionStays false the effect sits at the fire point's origin and follows
            // the barrel.
            go.transform.SetParent(dummyFire, false);
        }
    }

    
    private void CreateShell(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        // Create an instance of the shell and store a reference to it's rigidbody.
        GameObject shellGO = SpawnManager.instance.GetPool(m_Shell.name).GetFromPool(position);
        shellGO.transform.rotation = rotation;
        Rigidbody shell = shellGO.GetComponent<Rigidbody>();

        // 총알을 쏘는 방향.
        Vector3 shellVelocity = launchForce * forward;
        shell.velocity = shellVelocity; 

        ShellExplosion se = shell.GetComponent<ShellExplosion>();
        // Tags the shell with this tank as its owner.
        se.SetOwner(gameObject);
    }

    
    public void SetDefaults()
    {
    }

    #region auto-generated code
    void UNetVersion()
    {
    }
    protected static void InvokeCmdCmdFire(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFire called on client.");
            return;
        }
        ((TankShooting)obj).CmdFire(reader.ReadSingle(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadQuaternion());
    }
    #endregion

    #region auto-generated code
    protected static void InvokeRpcRpcFire(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcFire called on server.");
            return;
        }
        ((TankShooting)obj).RpcFire(reader.ReadSingle(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadQuaternion());
    }
    #endregion

    #region auto-generated code
    public void CallCmdFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        if (!NetworkClient.active)
        { Debug.LogError("Command function CmdFire called on server."); return; }
    
        // On a host the command runs locally with no message sent.
        if (isServer)
        {
            CmdFire(launchForce, forward, position, rotation);
            return;
        }
    
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)MsgType.Command);
        writer.WritePackedUInt32((uint)kCmdCmdFire);
        // netId lets the receiver find this object before reading the arguments.
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(launchForce); writer.Write(forward); writer.Write(position); writer.Write(rotation); 
        SendCommandInternal(writer, 0, "CmdFire");
    }
    #endregion

    #region auto-generated code
    public void CallRpcFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        if (!NetworkServer.active)
        { Debug.LogError("RPC Function RpcFire called on client."); return; }
    
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)MsgType.Rpc);
        writer.WritePackedUInt32((uint)kRpcRpcFire);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(launchForce); writer.Write(forward); writer.Write(position); writer.Write(rotation); 
        SendRPCInternal(writer, 0, "RpcFire");
    }
    #endregion

    static int kCmdCmdFire;
    static int kRpcRpcFire;

    static TankShooting()
    {
        kCmdCmdFire = -1804997981;
        NetworkBehaviour.RegisterCommandDelegate(typeof(TankShooting), kCmdCmdFire, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdFire));
        kRpcRpcFire = -1258933383;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankShooting), kRpcRpcFire, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcFire));
        NetworkCRC.RegisterBehaviour("TankShooting", 0);
    }

    // synclist sync functions
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // There is no synced state: nothing is written, and false reports no change.
        return false;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
