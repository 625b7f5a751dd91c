/*
 * Places each joining player's tank at a random point, gives it a fresh player number and the
 * starting unit, then calls its RpcSetup. Client errors and disconnects become an OnConnectFailed
 * message to the UI object, with -1 for a disconnect.
 */
using UnityEngine;
using UnityEngine.Networking;

public class T1NetworkManager : NetworkManager
{
    static int lastPlayerId;

    /// <summary>
    /// Numbers start at 1 and, being static, keep counting across scenes.
    /// </summary>
    public static int newPlayerId { get { return ++lastPlayerId; } }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        GameObject player = Instantiate(playerPrefab, GameManager.RandomPoint(Vector3.zero), GameManager.RandomRotation()) as GameObject;
        TankSetup setup = player.GetComponent<TankSetup>();
        setup.m_PlayerNumber = newPlayerId;
        NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        setup.SetupTank(PopupSelect.INITIAL_ID);
        setup.RpcSetup(UpdateChecker.HEADER, UpdateChecker.PROTOCOL_VERSION);
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        GameObject.Find("UI").BroadcastMessage("OnConnectFailed", errorCode);
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        GameObject.Find("UI").BroadcastMessage("OnConnectFailed", -1);
    }
}
