/*
 * Coordinates a networked tank match around a static list of TankManager records shared by player
 * and AI tanks. On the server, Start runs GameLoop, which after a short delay tells every client
 * to enable control of all listed tanks. The class also supplies spawn helpers: a random NavMesh
 * point clear of players and obstacles, and a random heading. It builds the leaderboard on clients
 * and spawns pooled effects near the audio listener. Lookups find the local player's tank or a
 * tank by player number. s_Instance and the layer mask are set in Awake, so the static helpers
 * depend on a GameManager having awoken.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

public class GameManager : NetworkBehaviour
{
    /// <summary>
    /// Effects farther than this from the listener are not spawned at all (see
    /// IsInCullingDistance).
    /// </summary>
    public const float EFFECT_CULLING_DISTANCE = 40.0f;

    public static GameManager s_Instance;
    /// <summary>
    /// Static, so the records outlive any one GameManager; Clear swaps in a new empty list.
    /// </summary>
    public static List<TankManager> m_Tanks = new List<TankManager>();

    public float       m_StartDelay = 3f;
    public float       m_EndDelay = 3f;
    public CameraControl m_CameraControl;
    public Text        m_LeaderBoardText;

    public GameObject m_TankPrefab;
    public GameObject m_ItemPrefab;
    public Transform listener;

	[HideInInspector]
    [SyncVar] public bool m_GameIsFinished;


    [Header("UI")]
    [Space]
    public CanvasGroup m_FadingScreen;
    public CanvasGroup m_EndRoundScreen;
    public PopupSelect popupSelect;
    public PopupUpgrade popupUpgrade;

    /// <summary>
    /// Filled in Awake; RandomPoint uses it to reject spawn points that overlap tanks or obstacles.
    /// </summary>
    private static LayerMask obstacleMask;

    public static void Clear()
    {
        // Assigns a fresh list rather than clearing the old one, so anyone still holding the
        // previous list keeps its contents.
        m_Tanks = new List<TankManager>();
    }

    private void Awake()
    {
        s_Instance = this;
        // The two single-layer masks are OR-ed, so a hit on either layer counts as blocked.
        obstacleMask = LayerMask.GetMask("Players") | LayerMask.GetMask("Obstacles");
    }

    [ServerCallback]
    private void Start()
    {
        if( !NetworkServer.active )
        {
            return;
        }

        StartCoroutine( GameLoop() );
    }

    /// <summary>
    /// Builds the record, runs its Setup, then registers it in m_Tanks and returns it for the
    /// caller to keep.
    /// </summary>
    public static TankManager AddTank(GameObject tank, int playerNum, Color c, string name)
    {
        TankManager mgr = new TankManager() {
            m_Instance = tank,
            m_PlayerNumber = playerNum,
            m_PlayerColor = c,
            m_PlayerName = name
        };
        mgr.Setup();

        m_Tanks.Add(mgr);

        return mgr;
    }

    /// <summary>
    /// Removes only the first record whose instance matches the given object; an unknown object
    /// leaves the list unchanged.
    /// </summary>
    public void RemoveTank(GameObject tank)
    {
        TankManager record = null;
        foreach (TankManager mgr in m_Tanks) {
            if (mgr.m_Instance == tank) {
                record = mgr;
                break;
            }
        }
        if (record != null) m_Tanks.Remove(record);
    }


    private IEnumerator GameLoop()
    {
        yield return new WaitForSeconds( 0.1f );

		this.RpcRoundPlaying();
    }



	/// <summary>
	/// Tries up to 30 points in a 200 by 200 square around center at the same height, e.g. center
	/// (10,0,10) gives x and z in -90..110. A point is rejected if any player or obstacle collider
	/// lies within 5 units, or if no NavMesh lies within 1 unit. The NavMesh-snapped position of
	/// the first accepted point is returned, and Vector3.zero if all 30 fail, whatever the center
	/// was.
	/// </summary>
	public static Vector3 RandomPoint(Vector3 center)
    {
        float range = 100.0f;

        for (int i = 0; i < 30; ++i) {
            Vector3 randomPos = center + new Vector3(Random.Range(-range, range), 0, Random.Range(-range, range));

            //do not spawn inside a collider
            Collider[] cols = Physics.OverlapSphere(randomPos, 5.0f, obstacleMask);
            if (cols.Length > 0) continue;
            
            NavMeshHit hit;
            if (NavMesh.SamplePosition (randomPos, out hit, 1.0f, NavMesh.AllAreas)) {
                // navmesh found
                return hit.position;
            }
        }
        return Vector3.zero;
    }

    public static Quaternion RandomRotation()
    {
        // Both bounds are ints, so the int overload runs and yields whole degrees 0 to 359 about
        // the vertical axis.
        return Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up);
    }
	
	[ClientRpc]
	private void RpcRoundPlaying()
	{
		EnableTankControl();
	}

	[ClientRpc]
	private void RpcRoundEnding()
	{
        DisableTankControl();
        StartCoroutine( ClientRoundEndingFade() );
	}
    /// <summary>
    /// Raises the end screen's alpha linearly over m_EndDelay, e.g. with 3 s it is 0.5 at 1.5 s; a
    /// delay of zero skips the loop entirely.
    /// </summary>
    private IEnumerator ClientRoundEndingFade()
    {

        float elapsedTime = 0.0f;
        float wait = m_EndDelay;

        while(elapsedTime < wait)
        {
            m_EndRoundScreen.alpha = elapsedTime / wait;

            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// A tank counts as remaining while its renderer object is active; zero or one remaining both
    /// return true.
    /// </summary>
    private bool OneTankLeft()
    {
        int numTanksLeft = 0;
        for (int i = 0; i < m_Tanks.Count; ++i)
        {
            if (m_Tanks[i].m_TankRenderers.activeSelf)
                numTanksLeft++;
        }

        return numTanksLeft <= 1;
    }


    /// <summary>
    /// Returns the first tank in list order whose renderers are active, or null when none are.
    /// </summary>
    private TankManager GetRoundWinner()
    {
        for (int i = 0; i < m_Tanks.Count; ++i)
        {
            if (m_Tanks[i].m_TankRenderers.activeSelf)
                return m_Tanks[i];
        }

        return null;
    }


    private void ResetAllTanks()
    {
        for (int i = 0; i < m_Tanks.Count; ++i)
        {
            // Every tank gets a fresh random spawn around the world origin before its Reset is
            // called.
            m_Tanks[i].m_SpawnPosition = RandomPoint( Vector3.zero );
            m_Tanks[i].m_SpawnRotation = RandomRotation();
            m_Tanks[i].Reset();
        }
    }


    private void EnableTankControl()
    {
        for (int i = 0; i < m_Tanks.Count; ++i)
        {
            m_Tanks[i].EnableControl();
        }
    }
    
    private void DisableTankControl()
    {
        for (int i = 0; i < m_Tanks.Count; ++i)
        {
            m_Tanks[i].DisableControl();
        }
    }


    /// <summary>
    /// Wraps text in a rich-text color tag built from the hex RGB of the leaderboard's own-player
    /// color.
    /// </summary>
    private string ColoredText(string text) {
        return "<color=#" + ColorUtility.ToHtmlStringRGB(LeaderBoardSetting.s_Instance.LeaderBoardMine) + ">" + text + "</color>";
    }

	/// <summary>
	/// Ranks tanks by score, highest first, skipping destroyed and NPC tanks, so NPCs never take a
	/// rank. Ranks 1 to 5 are listed, and SetLeader is true only for rank 1. If the local player
	/// ranks below 5, "..." and their line with the rank are appended, e.g. "(7) name - 40". Tied
	/// scores keep list order because the LINQ ordering is stable.
	/// </summary>
	[ClientRpc]
    public void RpcUpdateLeaderBoardUI()
    {
        string text = string.Empty;
        var query = from tank in m_Tanks
                    orderby tank.m_Health.m_nScore descending
                    select tank;

        int order = 0;
        string my_order = null;
        foreach (var tank in query)
        {
            if( tank.m_Instance == null )
            {
                continue;
            }
            if (tank.m_Setup.desc.isNPC)
            {
                continue;
            }

            order++;
            if (order <= 5)
            {
                tank.SetLeader(order == 1);
				string newline = string.Format("{0} - {1}\n", tank.m_Setup.m_PlayerName, tank.m_Health.m_nScore);
                if (tank.m_Health.isLocalPlayer)
                {
                    newline = ColoredText(newline);
                }
                text += newline;
            }
            else if (tank.m_Health.isLocalPlayer)
            {
                my_order = ColoredText(string.Format("({2}) {0} - {1}\n", tank.m_Setup.m_PlayerName, tank.m_Health.m_nScore, order));
            }
        }

        if (my_order != null)
            text += "...\n" + my_order;

        m_LeaderBoardText.text = text;
    }

	[ClientRpc]
    public void RpcEffect(string effect, Vector3 position) {
        ShowEffect(position, effect);
    }

    /// <summary>
    /// False when there is no GameManager or listener; otherwise true within 40 units of the
    /// listener.
    /// </summary>
    public static bool IsInCullingDistance(Vector3 pos) {
        if (s_Instance == null || s_Instance.listener == null)
            return false;
        if ((s_Instance.listener.position - pos).magnitude > EFFECT_CULLING_DISTANCE)
            return false;

        return true;
    }

    public static void ShowEffect(Vector3 pos, string name) {
        if (!IsInCullingDistance(pos))
            return;
        // The effect name is the pool key; the effect is taken from the pool at the given position
        // rather than instantiated.
        SpawnManager.Pool pool = SpawnManager.instance.GetPool(name);
        pool.GetFromPool(pos);
    }

    /// <summary>
    /// Returns the first live tank whose health component belongs to the local player, or null if
    /// none is found.
    /// </summary>
    public GameObject GetMyObject()
    {
        foreach( TankManager seat in m_Tanks )
        {
            if( seat.m_Instance == null )
            {
                continue;
            }
            if( !seat.m_Health.isLocalPlayer )
            {
                continue;
            }

            return seat.m_Instance;
        }

        return null;
    }

    /// <summary>
    /// Matches on the setup's player number and skips records whose instance is gone; returns null
    /// when nothing matches.
    /// </summary>
    public GameObject GetObjectByPlayerId(int id)
    {
        foreach( TankManager seat in m_Tanks )
        {
            if( seat.m_Instance == null )
            {
                continue;
            }
            if( seat.m_Setup.m_PlayerNumber!= id )
            {
                continue;
            }

            return seat.m_Instance;
        }

        return null;
    }

    public void OnReturnButton()
    {
        App.instance.OnBackToLobby();
    }
    public void OnWatchAdButton(){
        App.instance.OnWatchAd();
    }
}
