/*
 * Tracks a networked tank's health and drives what follows from it: damage, healing and upgrades
 * write the synced health value, and each client reacts in the hook by showing damage popups and
 * resizing the health bar. When health first reaches zero, the attacker gets score, experience and
 * achievements, items drop around the wreck, and an RPC plays the destruction sequence on every
 * client. For the local player, that sequence ends in a game-over fade or an ad. Spawn, upgrade
 * and continue requests go to the server as commands handled by m_Manager, and come back as RPCs
 * that reset the unit. m_ZeroHealthHappened stops a kill being credited twice until SetDefaults
 * clears it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Collections.Generic;
using System;

public class TankHealth : NetworkBehaviour
{
    /// <summary>
    /// Minimum gap of 150 seconds between ads shown by Ending.
    /// </summary>
    const float AD_TIME_INTERVAL = 5 * 30f; // seconds
    public Slider m_Slider;
    public Image m_FillImage;
    public Color m_FullHealthColor = Color.green;
    public Color m_ZeroHealthColor = Color.red;
    public ParticleSystem m_FumeParticles;
    public GameObject m_TankRenderers;
    public GameObject m_HealthCanvas;
    public GameObject m_LeftDustTrail;
    public GameObject m_RightDustTrail;
    [HideInInspector] public TankSetup m_Setup;
    [HideInInspector] public TankManager m_Manager;
    /// <summary>
    /// Because a hook is set, clients do not store the new value themselves; OnCurrentHealthChanged
    /// receives it while this field still holds the old value, and assigns it itself.
    /// </summary>
    [SyncVar(hook = "OnCurrentHealthChanged")] private float m_CurrentHealth;
    [SyncVar] private bool m_ZeroHealthHappened;
    [SyncVar] [HideInInspector] public int m_nScore = 0;
    /// <summary>
    /// Set to dead in Awake and on death; no shown code sets ready or alive.
    /// </summary>
    [HideInInspector] public STATE state = STATE.dead;

    public bool IsAlive { get { return m_CurrentHealth > 0; } }
    public enum STATE
    {
        dead,
        ready,
        alive,
    };

    /// <summary>
    /// Static, so one ad timer is shared by every tank in the process; it starts at zero.
    /// </summary>
    static float lastAdPlayedTime;

    private void Awake()
    {
        m_Setup = GetComponent<TankSetup>();
        state = STATE.dead;
    }

    private void Start()
    {
        // A client that joins while this tank already has synced health shows it as active
        // straight away.
        if (m_CurrentHealth > 0) SetTankActive(true);
    }

    void DamagePopup( float amount )
    {
        Vector3 position = transform.position;
        if (GameManager.IsInCullingDistance(position) == false) return;

        // The player's own pool is used only for damage to the local tank; healing on it uses the
        // general pool.
        bool isMyPlayer = (GameManager.s_Instance.GetMyObject() == gameObject) && (amount > 0);

        SpawnManager.Pool pool = isMyPlayer ? SpawnManager.instance.GetPool("DamagePopupPlayer") : SpawnManager.instance.GetPool("DamagePopup");
        GameObject obj = pool.GetFromPool(position);
        Transform textDisplay = obj.transform.Find("DamagePopupCanvas/TextDisplay");
        // A negative amount means healing and is shown with a plus; "0." rounds to whole numbers,
        // so -12.6 shows "+13".
        textDisplay.GetComponent<Text>().text = amount < 0 ? string.Format("+{0:0.}", -amount) :  string.Format("{0:0.}",amount);
    }

    //------------------------------------------------------
    //  Hit
    public void Damage(GameObject owner,float amount)
    {
        // Not clamped at zero, so health can go negative; IsAlive then reads false.
        m_CurrentHealth = m_CurrentHealth - amount;

        if (m_CurrentHealth <= 0f && !m_ZeroHealthHappened)
        {
            OnZeroHealth(owner);
        }
    }

    //  Gain from item
    public void Gain(float amount)
    {
        // Healing is capped at the unit's max: with HP 500, current 480 and gain 50, the target is
        // 500. A full tank writes nothing.
        float target = Mathf.Min(m_CurrentHealth + amount, m_Setup.desc.HP);
        if ( m_CurrentHealth != target )
        {
            m_CurrentHealth = target;
        }
    }

    private void SetHealthUI()
    {
        // Canvas width is HP/100. The slider scale keeps its visible length between 5 and 10: HP
        // 300 gives width 3, length 5, scale 5/3. HP 700 gives scale 1.
        float HP = m_Setup.desc.HP / 100.0f;
        RectTransform rect = m_HealthCanvas.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2( HP, 1);

        float length = Mathf.Clamp( HP, 5, 10 );
        m_Slider.gameObject.transform.localScale = new Vector3(length / HP, 1.0f, 1.0f);
        m_Slider.maxValue = m_Setup.desc.HP;
        m_Slider.value = m_CurrentHealth;
        m_FillImage.color = Color.Lerp(m_ZeroHealthColor, m_FullHealthColor, m_CurrentHealth / m_Setup.desc.HP);
    }

    private void OnCurrentHealthChanged( float value )
    {
        // The field still holds the previous health, so change = old - new, and positive means
        // damage. Old 100 and new 70 pops "30"; old 70 and new 90 pops "+20". Changes of magnitude
        // 1 or less, and updates made while health was already at zero, show nothing.
        if (m_CurrentHealth > 0)
        {
            float change = m_CurrentHealth - value;
            if(change > 1)
                DamagePopup(change);
            else if (change < -1)
                DamagePopup(change);
        }

        m_CurrentHealth =  value;
        SetHealthUI();
    }

    // Achivement

    string AchievementNameByCountry(string country)
    {
        // Maps the victim's country to a hunter achievement key; an unknown country gives an empty
        // string, which the caller skips.
        switch (country)
        {
            case "UK":
                return "achievement_hunter__uk";
            case "USA":
                return "achievement_hunter__usa";
            case "USSR":
                return "achievement_hunter__ussr";
            case "GER":
                return "achievement_hunter__germany";
            default:
                return string.Empty;
        }
    }

    private void OnZeroHealth(GameObject owner)
    {
        // The killer must carry TankHealth, TankExp and TankSetup components.
        TankHealth ownerHealth = owner.GetComponent<TankHealth>();
        ownerHealth.m_nScore = ownerHealth.m_nScore + 1;

        // Experience scales with the victim's tier: tier 3 gives 30.
        owner.GetComponent<TankExp>().GainExp(m_Setup.desc.tier * 10);
        owner.GetComponent<TankExp>().RpcGainKill();

        // Achievements are granted only for killing non-NPC tanks; on_kill comes from the killer's
        // description, and the country one from the victim's.
        if (!m_Setup.desc.isNPC)
        {
            if (owner.GetComponent<TankSetup>().desc.on_kill.Length > 0)
                ownerHealth.RpcOnAchievement(owner.GetComponent<TankSetup>().desc.on_kill);

            string achievement = AchievementNameByCountry(m_Setup.desc.country);
            if (achievement.Length > 0)
                ownerHealth.RpcOnAchievement(achievement);
        }

        GameManager.s_Instance.RpcUpdateLeaderBoardUI();


        // Later hits from a multi-shot burst still call Damage on the dead tank; this flag keeps
        // them from re-running the kill logic.
        m_ZeroHealthHappened = true;
        RpcOnZeroHealth();
        // Called here as well as in the RPC, so the server side also disables the collider and
        // control.
        InternalOnZeroHealth();

        state = STATE.dead;

        SpawnItems();
    }

    //  ON Achivement while playing game
    [ClientRpc]
    public void RpcOnAchievement(string name)
    {
        // The RPC reaches every client; only the copy that is the local player reports to Play
        // Games.
        if (GameManager.s_Instance.GetMyObject() == gameObject)
        {
            DoAchievement(name);
        }
    }

    static private void DoAchievement(string name)
    {
        // Unknown names are ignored. Incremental achievements advance by one step, others are set
        // to 100 percent, and the result callbacks are ignored.
        Achievement achievement = Description.GetAchievementByName(name);
        if (achievement == null) return;

        if (achievement.IsIncremental)
        {
            PlayGamesPlatform.Instance.IncrementAchievement(achievement.Id, 1, (bool success) => { });
        }
        else
        {
            PlayGamesPlatform.Instance.ReportProgress(achievement.Id, 100.0, (bool success) => { });
        }
    }

    //------------------------------------------------------
    //  Item
    private void SpawnItems()
    {
        // Five random items are placed on a ring of radius 1.5, raised by 1.5, spaced 72 degrees
        // apart: item 1 sits at angle 2π/5.
        int count = 5;
        for (int i = 0; i < count; ++i)
        {
            ItemDescription item = Global.desc.item[UnityEngine.Random.Range(0, Global.desc.item.Length)];
            float angle = (float)i / count * 2 * Mathf.PI;
            Vector3 offset = new Vector3( Mathf.Cos(angle), 0, Mathf.Sin(angle)) * 1.5f + new Vector3(0,1.5f,0);
            Vector3 position = transform.position + offset;

            SpawnManager.Pool pool = SpawnManager.instance.GetPool("Item");
            GameObject obj = pool.GetFromPool(position);
            obj.GetComponent<Item>().Setup(item.id);
            // Spawning with the pool's asset id lets clients create their copies from the same
            // pool.
            NetworkServer.Spawn(obj, pool.assetId);
        }
    }

    private void InternalOnZeroHealth()
    {
        SetTankActive(false);
    }

    //--------------------------------------------------------

    //  Gameover UI
    public void ResetEnding()
    {
        // Undoes what Ending changes: turns off the colour grading, hides both panels, and gives
        // camera control back. RpcOnRespawn calls it for the local player.
        var curves = Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
        curves.enabled = false;
        var UI = GameObject.Find("UI");

        var panel = UI.transform.Find("Panel").gameObject;
        panel.SetActive(false);
        var returnPanel = UI.transform.Find("ReturnPanel").gameObject;
        returnPanel.SetActive(false);

        CameraControl.sInstance.enabled = true;
    }

    //  Game over
    public IEnumerator Ending()
    {
        // lastAdPlayedTime starts at zero, so no ad plays in the first 150 seconds after startup.
        bool notYetAdTime = Time.time < lastAdPlayedTime + AD_TIME_INTERVAL;

        //  When Removed Ad
        if (IAP.purchasedRemoveAd || notYetAdTime)
        {
            var curves = Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
            curves.enabled = true;
            var UI = GameObject.Find("UI");

            var panel = UI.transform.Find("Panel").gameObject;
            panel.SetActive(true);

            Image image = panel.GetComponent<Image>();
            // As the fade parameter t runs, saturation drops to 1 - t and the panel becomes
            // opaque.
            yield return StartCoroutine(Util.DoFade(1.0f, (t) =>
            {
                curves.saturation = Mathf.Lerp(1, 0, t);
                image.color = new Color(1, 1, 1, t);
            }));

            CameraControl.sInstance.enabled = false;

            yield return new WaitForSeconds(2.0f);
            App.instance.OnBackToLobby();
            yield break;
        }

        // When NOT Removed ad
        {
            var UI = GameObject.Find("UI");
            var fader = UI.transform.Find("Fader").gameObject;
            fader.SetActive(true);

            // The time is stored before the ad plays, so the next death within 150 seconds takes
            // the fade path instead.
            lastAdPlayedTime = Time.time;
            App.instance.PlayAd();
        }
    }

    //-------------------------------------------------------
    //  Rpcof Select Tank
    [ClientRpc]
    public void RpcOnSelect()
    {
    }

    //-------------------------------------------------------
    //  Spawn
    [Command]
    public void CmdRequestSpawn(int unitId, string playerName )
    {
        // A null name keeps the name already stored in the manager's setup.
        if (playerName != null)
        {
            m_Manager.m_Setup.m_PlayerName = playerName;
        }

        m_Manager.Respawn(unitId, transform.position, transform.rotation, true, playerName);
    }

    [Command]
    public void CmdRequestUpgrade(int unitId)
    {
        m_Manager.Upgrade(unitId);
    }

    //-------------------------------------------------------
    //  Continue
    [Command]
    public void CmdRequestContinue()
    {
        TankExp exp = GetComponent<TankExp>();
        exp.ApplyExp( 0.9f );

        // Respawns with the same unit id and name, at the point GameManager.RandomPoint returns
        // for the current position.
        Vector3 postion = GameManager.RandomPoint(transform.position);
        m_Manager.Respawn(m_Setup.desc.id, postion, transform.rotation, true, m_Setup.m_PlayerName);
    }

    //-------------------------------------------------------
    //  Hit    
    [ClientRpc]
    void RpcOnZeroHealth()
    {
        // Each client plays the destruction sequence and disables the tank locally.
        StartCoroutine(DestroyTank(m_Manager));
        InternalOnZeroHealth();
    }

    /// <summary>
    /// Sequence: explosion, wait 2 seconds, stop the fumes, sink the tank 5 units during a 2-second
    /// fade, wait 1 second, then for the local player only, record the death and start Ending.
    /// </summary>
    private IEnumerator DestroyTank(TankManager tank)
    {
        tank.m_Instance.GetComponent<TankExp>().RefreshUI();
        GameManager.ShowEffect(transform.position, "ef_expolsion_die");

        yield return new WaitForSeconds(2.0f);

        tank.m_Health.m_FumeParticles.Stop();
        Vector3 start = tank.m_Instance.transform.position;
        yield return StartCoroutine(Util.DoFade(2.0f, (t) =>
        {
            tank.m_Instance.transform.position = start - Vector3.up * t * 5.0f;
        }));

        yield return new WaitForSeconds(1.0f);

        if (GameManager.s_Instance.GetMyObject() == gameObject)
        {
            Global.userData.AddDeath(m_Setup.desc.id);
            StartCoroutine(Ending());
        }
    }

    //-------------------------------------------------------
    //  Respawn

    [ClientRpc]
    public void RpcOnRespawn(int unitId, Vector3 spawnPosition, Quaternion spawnRotation, bool showEffect, string playerName)
    {
        // The spawn pose is stored before m_Manager.Reset() runs.
        m_Manager.m_SpawnPosition = spawnPosition;
        m_Manager.m_SpawnRotation = spawnRotation;

        m_Manager.Reset();

        m_Setup.m_PlayerName = playerName;
        m_Setup.ResetUnit(unitId);

        // The null check lets this RPC run when no GameManager instance exists.
        if (GameManager.s_Instance != null && GameManager.s_Instance.GetMyObject() == gameObject)
        {
            ResetEnding();
        }

        if (showEffect) SpawnEffect();
    }

    void SpawnEffect()
    {
        GameManager.ShowEffect(transform.position, "levelup_smoke");
    }


    //  Upgrade
    public void UpgradeTo(int unitId)
    {
        float currentHPRate = m_CurrentHealth / m_Setup.desc.HP;

        RpcOnUpgrade( unitId );

        // after upgrade, restore 30% of HP rate
        float targetHPRate = Mathf.Min( 1.0f, currentHPRate + 0.3f ) ;
        m_CurrentHealth = m_Setup.desc.HP * targetHPRate;
    }

    [ClientRpc]
    public void RpcOnUpgrade(int unitId)
    {
        m_Setup.ResetUnit(unitId);

        GetComponent<TankExp>().RefreshUI();
        SetHealthUI();
        SpawnEffect();

        // Upgrade achievements fire only on the local player's client, and only when the new unit
        // names one.
        if (GameManager.s_Instance.GetMyObject() == gameObject && m_Setup.desc.on_upgrade.Length > 0)
        {
            DoAchievement(m_Setup.desc.on_upgrade);
        }
    }

    void SetTankActive(bool active)
    {
        // A disabled collider keeps dead tanks from being hit; fumes play and the material colour
        // switches while the tank is dead.
        m_Setup.m_Collider.enabled = active;

        if (!active)
        {
            m_FumeParticles.Play();
            m_Setup.SetMaterialColor(false);
        }
        else
        {
            m_FumeParticles.Stop();
            m_FumeParticles.Clear();
            m_Setup.SetMaterialColor(true);
        }

        m_HealthCanvas.SetActive(active);

        m_LeftDustTrail.SetActive(active);
        m_RightDustTrail.SetActive(active);

        if (active) m_Manager.EnableControl();
        else m_Manager.DisableControl();
    }

    public void SetDefaults()
    {
        // Clearing the flag lets the next death be credited again.
        m_CurrentHealth = m_Setup.desc.HP;
        m_ZeroHealthHappened = false;

        SetTankActive(true);
    }

    /// <summary>
    /// Runs on the shooter's object: owner is this tank. It deals damage_count hits, clip_reload
    /// seconds apart, at an impact offset fixed before the first hit.
    /// </summary>
    public IEnumerator ApplyDamageCoroutine(Vector3 shotDirection, Vector3 position, TankHealth targetHealth, Description desc,  ParticleSystem effect )
    {
        GameObject owner = gameObject;
        GameObject target = targetHealth.gameObject;

        Vector3 diff = position - target.transform.position;

        // apply multiple 
        for (int i = 0; i < desc.damage_count; ++i)
        {
            // Skipping also skips the wait, so the remaining iterations finish at once.
            if (target == null || targetHealth == null) continue;

            float damage;

            if (desc.splash > 0)
            {
                float explosionDistance = diff.magnitude;
                float radius = desc.splash;

                // Damage is 1 at the blast centre and 0 at the radius. For example, radius 4 and
                // distance 1 gives 0.75 along min to max; Lerp clamps, so any distance beyond the
                // radius gives damage_min.
                float relativeDistance = (radius - explosionDistance) / radius;
                damage = Mathf.Lerp(desc.damage_min, desc.damage_max, relativeDistance);
            }
            else
            {
                Description targetDesc = targetHealth.GetComponent<TankSetup>().desc;

                Vector3 targetDirection = target.transform.rotation * Vector3.forward;

                // This is the angle between the target's facing and the shot's direction. Under 45
                // degrees means the shot travels the way the target faces, and a non-NPC target
                // then takes 1.5 to 2 times damage_max.
                float shotAngle = Mathf.Acos(Vector3.Dot(targetDirection, shotDirection)) * Mathf.Rad2Deg;
                if (shotAngle < 45 && !targetDesc.isNPC)
                {
                    damage = UnityEngine.Random.Range(desc.damage_max * 1.5f, desc.damage_max * 2f);
                }
                else
                {
                    damage = UnityEngine.Random.Range(desc.damage_min, desc.damage_max);

                }
            }
            // Keeps negative damage from healing the target.
            damage = Mathf.Max(0, damage);

            targetHealth.Damage(owner, damage);
            
            yield return new WaitForSeconds(desc.clip_reload);
        }

    }

    [ClientRpc]
    public void RpcHitEffect(Vector3 position, int descId, string effectName)
    {
        // Replays the same hit count and spacing on clients for the visuals only.
        Description desc = Global.desc.get(descId);
        StartCoroutine(ApplyHitEffectCoroutine(position, desc, effectName));
    }

    public IEnumerator ApplyHitEffectCoroutine(Vector3 position, Description desc, string effectName)
    {
        // Because the offset is added to the tank's current position on each hit, later effects
        // follow the moving tank.
        Vector3 diff = position - transform.position;
        for (int i = 0; i < desc.damage_count; ++i)
        {
            GameManager.ShowEffect(transform.position + diff, effectName);
            yield return new WaitForSeconds(desc.clip_reload);
        }
    }
}
