/*
 * Runs on the server to fill the match with computer-driven tanks and keep their numbers up as
 * they die. OnStartServer spawns the configured sets: random units of a tier, or fixed NPC ids.
 * Each spawn goes through SpawnAI, which records the tank's TankManager in m_Tanks. The Playing
 * coroutine polls that list every frame for dead AI tanks. It hands each one to RemoveTank, which
 * spawns a replacement and later destroys the old instance and drops it from GameManager's static
 * list.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class AISpawner : NetworkBehaviour
{
    public GameObject prefabAI;
    public List<NPC_SPAWN_SET> NPCSpawnIds;
    public List<AI_SPAWN_SET> AISpawnIds;

    public List<TankManager> m_Tanks = new List<TankManager>();

    /// <summary>
    /// Pool that RandomName draws display names from for non-NPC AI tanks.
    /// </summary>
    private readonly string[] dummyNames = {
      "hiatalleveret", 
      "humblevapour", 
      "strider_91", 
      "gravetonic", 
      "smallmove", 

      "SniperLyfe",
      "Nightmare",
      "NAPK1NS",
      "MaNgOlOvE",
      "IronMAN77",
      "BloodyAssault",
      "SniperPrincess",
      "SaltyMeatBalls",
      "GlitterGunner",
      "biffcondemned",
      "beakstaff",
      "rolexinBoard",
      "shrewdsinge",
      "designerboy",
      "seekNDstroy",
      "PervertPeewee",
      
      "Bulletz4Breakfast",  
      "DOORcause",       
      "filecrass",   
      "Granny4theWIN",   
    };

    /// <summary>
    /// Start exits early unless the server is active, so the respawn polling loop runs only on the
    /// host.
    /// </summary>
    [ServerCallback]
    private void Start()
    {
        if( !NetworkServer.active )
        {
            return;
        }

        StartCoroutine( Playing() );
    }

    /// <summary>
    /// Initial spawns pass showEffect false, so the first wave appears without the spawn effect
    /// that replacement tanks get.
    /// </summary>
    public override void OnStartServer()
    {
        // tank
        foreach (var set in AISpawnIds)
        {
            for (int i = 0; i < set.count; i++)
            {
                // Each tank re-queries its tier and picks independently, so one set can produce
                // mixed units; the int Random.Range excludes its upper bound, so a 4-unit tier
                // yields indexes 0 to 3.
                var units = PopupSelect.GetUnitsByTier(set.tier);
                int id = units[Random.Range(0, units.Length)].id;
                SpawnAI(id, false);
            }
        }

        // npc
        foreach (var set in NPCSpawnIds)
        {
            for (int i = 0; i < set.count; i++)
            {
                SpawnAI(set.id, false);
            }
        }
    }

    /// <summary>
    /// Makes up to 20 random draws and accepts the first name no record in GameManager.m_Tanks
    /// already uses; if all 20 draws collide, the tank is called "unnamed".
    /// </summary>
    private string RandomName() {
        for (int i = 0; i < 20; ++i) {
            string newName = dummyNames[Random.Range(0, dummyNames.Length)];
            IEnumerable<TankManager> query = from t in GameManager.m_Tanks
                                             where t.m_Setup.m_PlayerName == newName
                          select t;
            if (query.Count() == 0) return newName;
        }
        return "unnamed";
    }

    /// <summary>
    /// The tank is networked with NetworkServer.Spawn before its unit, team, player number and name
    /// are applied, and Respawn then places it at the sampled point. Setting AI_Move true is what
    /// lets Playing tell these tanks apart from player-controlled ones.
    /// </summary>
    public void SpawnAI(int unitId, bool showEffect) {
        // Create a tank instance at a random point.
        Vector3 pos = GameManager.RandomPoint( transform.position );
        Quaternion rot = GameManager.RandomRotation();

        GameObject o = Instantiate(prefabAI, pos, rot) as GameObject;
        NetworkServer.Spawn(o);

        var setup = o.GetComponent<TankSetup>();
        setup.SetupTank(unitId);

        if(setup.desc.isNPC)
        {
            // NPC units are forced onto team 1; other AI tanks keep whatever team SetupTank gave
            // them.
            setup.teamId = 1;
        }

        setup.m_PlayerNumber = T1NetworkManager.newPlayerId;

        // NPCs get an empty name, and RandomName is only consulted for non-NPC units.
        string newPlayerName = setup.desc.isNPC ? string.Empty : RandomName();
        o.GetComponent<TankAI>().AI_Move = true;
        o.GetComponent<TankHealth>().m_Manager.Respawn(unitId, pos, rot, showEffect, newPlayerName);

        // Only tanks added here are watched by Playing; player tanks never enter this list.
        m_Tanks.Add(o.GetComponent<TankHealth>().m_Manager);
    }

    private IEnumerator Playing()
    {
        yield return new WaitForSeconds( 0.1f );

        //do not change this list directly during loop
        List<TankManager> toRemove = new List<TankManager> ();

        // Polls once per frame for the lifetime of the spawner.
        while (true)
        {

            yield return null;

            foreach (TankManager tank in m_Tanks)
            {
                // Both checks are needed: a dead tank is only recycled here if it is still
                // AI-driven.
                if (!tank.m_Health.IsAlive && tank.m_AI.AI_Move)
                {
                    toRemove.Add(tank);
                }
            }
            
            foreach (var tank in toRemove)
            {
                // Removing the record before starting RemoveTank keeps the same dead tank from
                // being queued again on the next frame, so each death produces exactly one
                // replacement.
                m_Tanks.Remove(tank);

                StartCoroutine(RemoveTank(tank));
            }
            toRemove.Clear();
        }

    }

    /// <summary>
    /// Timeline per death: at 1 s a replacement spawns with the effect, and at 6 s the corpse is
    /// destroyed on the network and removed from GameManager.m_Tanks.
    /// </summary>
    private IEnumerator RemoveTank(TankManager tank)
    {
        yield return new WaitForSeconds(1f);

        int unitId = tank.m_Setup.desc.id;
        var selectable = PopupSelect.GetUnitsByTier(tank.m_Setup.desc.tier);
        // A non-NPC tank is replaced by a random unit of the same tier, while an NPC comes back as
        // the same id.
        if (!tank.m_Setup.desc.isNPC)
            unitId = selectable[Random.Range (0, selectable.Length)].id;

        SpawnAI(unitId, true);

        yield return new WaitForSeconds(5f);

        NetworkServer.Destroy( tank.m_Instance );

        GameManager.s_Instance.RemoveTank( tank.m_Instance );
    }

    /// <summary>
    /// Serializable so the spawn lists can be edited in the inspector; count is the number of tanks
    /// spawned for that entry.
    /// </summary>
    [System.Serializable]
    public struct AI_SPAWN_SET
    {
        public int tier;
        public int count;
    }

    [System.Serializable]
    public struct NPC_SPAWN_SET
    {
        public int id;
        public int count;
    }
};
