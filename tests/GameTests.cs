/*
 * End-to-end tests for the solo tank game, run through a scripted driver: `Run` takes commands
 * such as wait, click, drag, stick and tap. Most tests start with `Play`, which joins a solo game
 * and parks every other tank far away so that only the tanks a test places itself can interact
 * with the player. The tests then move tanks with `Put`, apply damage or experience directly, and
 * check the UI, the saved `PlayerPrefs` data and the achievement map. Each test depends on the
 * timing of the waits between its steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class GameTests : GameTest
{
    /// <summary>
    /// Resolves a component on the local player's tank through the game manager.
    /// </summary>
    static T My<T>() { return GameManager.s_Instance.GetMyObject().GetComponent<T>(); }
    static Slider Exp { get { return Find<Slider>("UI/ExpCanvas/Slider"); } }
    /// <summary>
    /// Counts as the lobby only while the menu panel exists and no server is running, so a menu
    /// left over in a running game doesn't pass.
    /// </summary>
    static bool InLobby { get { return GameObject.Find("UI/MenuPanel") != null && !NetworkServer.active; } }

    // Joins solo: the player at the origin, the others 1000 apart, out of sight.
    static List<TankHealth> Play()
    {
        Run("wait 1", "click UI/MenuPanel/PlaySoloButton");
        var others = GameManager.m_Tanks.Select(t => t.m_Health).Where(h => !h.isLocalPlayer).ToList();
        // Each index has its own x, and all share z 1000. For example, o[0] goes to (1000, 0,
        // 1000) and o[4] to (5000, 0, 1000). Other tests rely on this order: o[4] is the NPC.
        for (int i = 0; i < others.Count; i++) Put(others[i], 1000 * i + 1000, 1000);
        Put(My<TankHealth>(), 0, 0);
        Run("wait 1");
        return others;
    }

    static void Put(Component t, float x, float z)
    {
        t.transform.position = new Vector3(x, 0, z);
        // Resetting the rotation makes every placed tank face +Z, which the rear-hit and turret
        // checks assume.
        t.transform.rotation = Quaternion.identity;
    }

    [Fact]
    public void PlaySoloSavesTheUnitAndSpawnsThePlayerAisAndNpc()
    {
        // Dragging the scroll view moves the selection away from the initial unit, so the saved id
        // can be told apart from the default.
        Run("wait 1", "drag UI/PopupSelect/Scroll View -400", "wait 1");
        int id = PopupSelect.selectedUnitId;
        Assert.NotEqual(PopupSelect.INITIAL_ID, id);
        Run("click UI/MenuPanel/PlaySoloButton", "wait 1");
        Assert.Equal(id, JsonConvert.DeserializeObject<UserData>(PlayerPrefs.GetString("data")).lastUnitId);
        Assert.Equal(id, My<TankSetup>().desc.id);
        Assert.Equal(Social.localUser.userName, My<TankSetup>().m_PlayerName);
        var ai = GameManager.m_Tanks.Where(t => !t.m_Health.isLocalPlayer).Select(t => t.m_Setup).ToList();
        // Of the five AIs, the first four are tiered 1, 1, 1 and 2, and the last is a tier-0 NPC
        // with id 1000 and no name.
        Assert.Equal(new[] { 1, 1, 1, 2, 0 }, ai.Select(s => s.desc.tier));
        Assert.Equal(1000, ai[4].desc.id);
        Assert.Equal("", ai[4].m_PlayerName);
        Assert.All(ai.Take(4), s => Assert.NotEmpty(s.m_PlayerName));
        Assert.All(GameManager.m_Tanks, t => Assert.True(t.m_Health.IsAlive));
    }

    [Fact]
    public void StickTurnsDrivesAndBacksUpAtCappedSpeed()
    {
        var o = Play();
        var me = My<TankMovement>();
        // Stick input is measured against the camera's up vector, so "stick 0 1" means up the
        // screen, not world +Z.
        var up = Camera.main.transform.up;
        Run("stick 0 1", "wait 2");
        Assert.True(Vector3.Dot(me.transform.forward, up) > 0.99f);
        Assert.True(Vector3.Dot(me.transform.position.normalized, up) > 0.9f);
        Assert.InRange(me.m_Rigidbody.velocity.magnitude, 9, 10.01f);
        var at = me.transform.position;
        // Pulling back reverses the tank: it keeps facing up while moving at least 5 units down
        // the screen, instead of turning around.
        Run("stick 0 -1", "wait 1");
        Assert.True(Vector3.Dot(me.transform.forward, up) > 0.99f);
        Assert.True(Vector3.Dot(me.transform.position - at, up) < -5);
        Run("stick 0 0", "wait 1");
        // With the stick released, an enemy placed 10 units along +Z should turn the turret toward
        // +Z, while the hull keeps its heading.
        Put(o[4], me.transform.position.x, me.transform.position.z + 10);
        Run("wait 2.5");
        var turret = me.GetComponent<TankSetup>().prefabSetup.turretObject.transform;
        Assert.True(Vector3.Dot(turret.forward, Vector3.forward) > 0.99f);
        Assert.Equal(Vector3.forward, me.GetComponent<TankSetup>().m_UICanvas.transform.forward);
    }

    [Fact]
    public void NearestEnemyIsTargetedTapRetargetsAndUnattackableIsDropped()
    {
        var o = Play();
        Put(o[4], 0, 10);
        Put(o[0], 25, 0);
        // Disabling control keeps o[0] from moving away from its spot 25 units off.
        o[0].m_Manager.DisableControl();
        Run("wait 1");
        var ai = My<TankAI>();
        Func<TankHealth, GameObject> marker = t => t.GetComponent<TankAI>().m_targetCanvas;
        Assert.Same(o[4].gameObject, ai.GetTarget());
        Assert.True(marker(o[4]).activeSelf);
        Assert.Equal(Color.green, marker(o[4]).GetComponentInChildren<Renderer>().material.color);
        var cam = Camera.main.transform;
        // Projects a tank onto the screen at 540/16 pixels per unit around the centre (960, 540).
        // For example, a tank 16 units along the camera's right lands at x = 960 + 540 = 1500.
        Func<TankHealth, Vector2> screen = t =>
        {
            var d = t.transform.position - cam.position;
            return new Vector2(960 + Vector3.Dot(d, cam.right) * 540 / 16, 540 + Vector3.Dot(d, cam.up) * 540 / 16);
        };
        Run(string.Format("tap {0} {1}", (int)screen(o[0]).x, (int)screen(o[0]).y), "wait 0.5");
        Assert.Same(o[0].gameObject, ai.GetTarget());
        Assert.False(marker(o[4]).activeSelf);
        Assert.Equal(Color.red, marker(o[0]).GetComponentInChildren<Renderer>().material.color);
        // A tapped target is held only for a while: after 2 s the nearer o[4] is chosen again.
        Run("wait 2");
        Assert.Same(o[4].gameObject, ai.GetTarget());
        // A dead tank whose wreck is still solid is dropped, and hides the one behind it: the
        // visible one comes first though it is farther. No AI drives the wreck, so none replaces it.
        o[4].GetComponent<TankAI>().AI_Move = false;
        o[4].Damage(o[0].gameObject, 999);
        o[4].m_Setup.m_Collider.enabled = true;
        o[1].m_Manager.DisableControl();
        Put(o[1], 0, 20);
        Run("wait 2");
        Assert.Same(o[0].gameObject, ai.GetTarget());
        // A tap is taken while the joystick is held, though the joystick finger is listed after it.
        Run("stick 0 0.01");
        // Puts a tap from finger 1 at o[1]'s screen position ahead of the joystick's touch, then
        // runs exactly one frame so the tap is read while the stick is held.
        Input.touches = new[] { new Touch { fingerId = 1, position = screen(o[1]) }, Input.touches[0] };
        Engine.Frame(Host.FrameTime);
        Run("stick 0 0");
        Assert.Same(o[1].gameObject, ai.GetTarget());
    }

    [Fact]
    public void PlayerFiresInRangeAndTheShellDamagesWithPopupAndBar()
    {
        var o = Play();
        var npc = o[4];
        Put(npc, 0, 30);
        // At 30 units the NPC is out of range, so its health stays at 300 after 3 s.
        Run("wait 3");
        Assert.Equal(300, npc.m_Slider.value);
        // Far to the turret's left the target is in range but not yet aimed at: nothing is fired.
        Put(npc, -12, 0);
        Run("wait 0.2");
        // A reload value of at least 1 shows that no shot has been fired.
        Assert.True(My<TankAI>().m_ReloadSlider.value >= 1);
        Put(npc, 0, 12);
        Run("wait 0.5");
        float damage = 300 - npc.m_Slider.value;
        Assert.InRange(damage, 25, 35);
        // The popup shows the damage rounded by the "0." format, so 29.6 appears as "30".
        Assert.Equal(damage.ToString("0."), Find<Text>("DamagePopup(Clone)/DamagePopupCanvas/TextDisplay").text);
        Run("wait 1.5");
        // No second shot comes within the next 1.5 s. The following second brings one, so the
        // total falls between 50 and 70.
        Assert.Equal(damage, 300 - npc.m_Slider.value);
        Run("wait 1");
        Assert.InRange(300 - npc.m_Slider.value, 50, 70);
        // Unit 500 fires a clip of 3 shots 0.5 s apart, then reloads for 3 s.
        My<TankHealth>().m_Manager.Upgrade(500);
        float hp = npc.m_Slider.value;
        Run("wait 2.2");
        // The first 2.2 s cover the whole clip. The next 2.2 s fall inside the 3 s reload, so the
        // total is unchanged. Only after a further 0.6 s does the next clip land.
        Assert.InRange(hp - npc.m_Slider.value, 60, 75);
        Run("wait 2.2");
        Assert.InRange(hp - npc.m_Slider.value, 60, 75);
        Run("wait 0.6");
        Assert.InRange(hp - npc.m_Slider.value, 80, 100);
    }

    /// <summary>
    /// Fires a shell of the given unit from the player straight at `target`, skipping aiming and
    /// travel. It returns the health lost after 0.1 s.
    /// </summary>
    static float Hit(TankHealth target, Vector3 direction, Vector3 at, int unit)
    {
        float before = target.m_Slider.value;
        var me = My<TankHealth>();
        me.StartCoroutine(me.ApplyDamageCoroutine(direction, at, target, Global.desc.get(unit), null));
        Run("wait 0.1");
        return before - target.m_Slider.value;
    }

    [Fact]
    public void SplashDamageFallsWithDistanceAndRearShotsHitHarder()
    {
        var o = Play();
        var p = o[0].transform.position;
        // Unit 400's splash gives 35 on a direct hit and 30 at 2 units off centre. Both are
        // compared to three decimal places.
        Assert.Equal(35, Hit(o[0], Vector3.forward, p, 400), 3);
        Assert.Equal(30, Hit(o[0], Vector3.forward, p + Vector3.right * 2, 400), 3);
        // Every tank faces +Z, so a shell travelling along +Z strikes the rear. The tier-2 o[3]
        // takes 52.5 to 70 from behind and 25 to 35 from the front, while the NPC o[4] takes only
        // 25 to 35 from behind.
        Assert.InRange(Hit(o[3], Vector3.forward, o[3].transform.position, 300), 52.5f, 70);
        Assert.InRange(Hit(o[3], -Vector3.forward, o[3].transform.position, 300), 25, 35);
        Assert.InRange(Hit(o[4], Vector3.forward, o[4].transform.position, 300), 25, 35);
    }

    [Fact]
    public void KillScoresSavesDropsItemsSinksAndPlayerDeathEndsInTheLobby()
    {
        var o = Play();
        var me = My<TankHealth>();
        var e = o[0];
        string country = e.m_Setup.desc.country;
        e.Damage(me.gameObject, 999);
        Run("wait 0.1");
        Assert.Equal(1, me.m_nScore);
        Assert.Equal(10, Exp.value);
        // The kill is recorded under unit 300, the player's starting unit in this run.
        Assert.Equal(1, JsonConvert.DeserializeObject<UserData>(PlayerPrefs.GetString("data")).unitStat[300].kill);
        var ach = PlayGamesPlatform.Instance.achievements;
        Assert.True(ach.ContainsKey("ach_first_kill"));
        // The country achievement id is "ach_hunter_" followed by the lowercased country, except
        // that "GER" maps to "germany".
        Assert.True(ach.ContainsKey(country == "GER" ? "ach_hunter_germany" : "ach_hunter_" + country.ToLower()));
        Assert.StartsWith("<color=#FFCC00>" + me.m_Setup.m_PlayerName + " - 1\n</color>", Find<Text>("UI/LeaderBoard").text);
        // A kill drops five items, counted as active objects with an `Item` component.
        Assert.Equal(5, Engine.objects.Count(g => g.GetComponent<Item>() != null && g.activeSelf));
        Run("wait 4.1");
        // After about 4 s the wreck has sunk to y = -5.
        Assert.Equal(-5, e.transform.position.y, 3);
        me.Damage(o[1].gameObject, 999);
        // The player's death shows `UI/Panel` after 5.5 s and returns to the lobby 3 s later.
        Run("wait 5.5");
        Assert.Equal(1, JsonConvert.DeserializeObject<UserData>(PlayerPrefs.GetString("data")).unitStat[300].death);
        Assert.NotNull(GameObject.Find("UI/Panel"));
        Run("wait 3");
        Assert.True(InLobby);
    }

    [Fact]
    public void DeadAiIsReplacedAfterASecondAndItsBodyRemovedAfterFive()
    {
        var o = Play();
        var spawner = Find<AISpawner>("AISpawner");
        o[3].Damage(o[0].gameObject, 999);
        o[4].Damage(o[0].gameObject, 999);
        Run("wait 0.9");
        // At 0.9 s the two wrecks are still counted. By 1.1 s one replacement each has joined: 6 +
        // 2 = 8.
        Assert.Equal(6, GameManager.m_Tanks.Count);
        Run("wait 0.2");
        Assert.Equal(8, GameManager.m_Tanks.Count);
        var born = spawner.m_Tanks.Skip(3).Select(t => t.m_Setup.desc).ToList();
        // The replacements keep the dead tanks' kinds: tier 2 for o[3], and the NPC id 1000 for
        // o[4].
        Assert.Equal(2, born[0].tier);
        Assert.Equal(1000, born[1].id);
        Run("wait 5");
        // Unity's overloaded `==` reports destroyed objects as null, which shows that both bodies
        // were removed.
        Assert.True(o[3] == null && o[4] == null);
        Assert.Equal(6, GameManager.m_Tanks.Count);
    }

    static GameObject Drop(int id, Vector3 at)
    {
        var pool = SpawnManager.instance.GetPool("Item");
        // Takes an item from the pool at `at`, sets its kind and spawns it on the server. One 0.1
        // s wait lets a player standing there pick it up.
        var go = pool.GetFromPool(at);
        go.GetComponent<Item>().Setup(id);
        NetworkServer.Spawn(go, pool.assetId);
        Run("wait 0.1");
        return go;
    }

    [Fact]
    public void ItemsHealToFullGiveExpWithEffectsAndLeaveAfterTenSeconds()
    {
        var o = Play();
        var me = My<TankHealth>();
        me.Damage(o[0].gameObject, 80);
        // An item dropped on the player at the origin is collected at once, so it is already
        // inactive.
        Assert.False(Drop(2, Vector3.zero).activeSelf);
        Assert.Equal(170, me.m_Slider.value);
        Assert.NotNull(GameObject.Find("ef_item_hp(Clone)"));
        Assert.False(Drop(1, Vector3.zero).activeSelf);
        Assert.Equal(10, Exp.value);
        Assert.NotNull(GameObject.Find("ef_item_exp(Clone)"));
        Run("wait 1");
        Drop(2, Vector3.zero);
        // The popup shows the health actually restored. Healing stops at full, so this second heal
        // item gives only 30.
        Assert.Equal("+30", Find<Text>("DamagePopup(Clone)/DamagePopupCanvas/TextDisplay").text);
        var left = Drop(1, new Vector3(50, 0, 50));
        // An uncollected item lasts 10 s. It is still there at 9.9 s, counting the 0.1 s in
        // `Drop`, and gone at 10.1 s.
        Run("wait 9.8");
        Assert.True(left.activeSelf);
        Run("wait 0.2");
        Assert.False(left.activeSelf);
    }

    [Fact]
    public void FullBarOffersUpgradesAndChoosingOneUpgradesTheTank()
    {
        var o = Play();
        var me = My<TankHealth>();
        me.Damage(o[0].gameObject, 100);
        // 20 exp fills the tier-1 bar, whose maximum is 20, and so opens the upgrade popup.
        My<TankExp>().GainExp(20);
        Run("wait 0.5");
        const string card = "click UI/PopupUpgrade/Scroll View/Viewport/Content/UnitCard(Clone)";
        var popup = GameObject.Find("UI/PopupUpgrade");
        // The card click hits the first `UnitCard`, unit 301. The same path is later used to
        // choose 303 from 301's offers.
        Assert.Equal(new[] { 301, 302 }, popup.GetComponentsInChildren<UnitCard>().Select(c => c.unitId));
        Run(card, "wait 0.5");
        Assert.Equal(301, me.m_Setup.desc.id);
        Assert.Equal(224, me.m_Slider.value, 3);
        Assert.True(PlayGamesPlatform.Instance.achievements.ContainsKey("ach_first_upgrade"));
        Assert.False(popup.activeSelf);
        // 80 exp fills unit 301's bar. After the second upgrade, no exp bar is shown at all.
        My<TankExp>().GainExp(80);
        Run("wait 0.5", card, "wait 0.5");
        Assert.Equal(303, me.m_Setup.desc.id);
        Assert.Null(GameObject.Find("UI/ExpCanvas/Slider"));
    }

    [Fact]
    public void BarShowsTheTierProgressCapped()
    {
        Play();
        var exp = My<TankExp>();
        exp.GainExp(7);
        Assert.Equal((0f, 20f, 7f), (Exp.minValue, Exp.maxValue, Exp.value));
        // The bar stops at its maximum of 20 even though 50 exp is now held.
        exp.GainExp(43);
        Assert.Equal(20, Exp.value);
        My<TankHealth>().CmdRequestUpgrade(301);
        // After upgrading to 301, the bar's maximum becomes 80 and it shows 50 - 20 = 30, the exp
        // carried past the previous tier.
        Assert.Equal((0f, 80f, 30f), (Exp.minValue, Exp.maxValue, Exp.value));
    }

    [Fact]
    public void WatchingTheAdContinuesWithNinetyPercentExpAtARandomPoint()
    {
        var o = Play();
        var me = My<TankHealth>();
        Put(me, 50, 50);
        My<TankExp>().GainExp(10);
        me.Damage(o[0].gameObject, 999);
        Run("wait 5.5");
        Assert.NotNull(GameObject.Find("UI/Panel"));
        // The return panel is switched on by hand so that its continue button can be clicked.
        GameObject.Find("UI").transform.Find("ReturnPanel").gameObject.SetActive(true);
        var log = Log();
        Run("click UI/ReturnPanel/ContinueButton", "wait 0.1");
        Assert.Contains("Ad shown: rewardedVideoZone", log.ToString());
        Assert.True(me.IsAlive);
        // Continuing keeps 90% of the exp, so 10 becomes 9. The tank is revived at y 0, away from
        // x = 50.
        Assert.Equal(9, Exp.value);
        Assert.Equal(0, me.transform.position.y);
        Assert.NotEqual(50, me.transform.position.x);
        Assert.Null(GameObject.Find("UI/Panel"));
    }

    [Fact]
    public void ReturnButtonStopsTheGameAndTheLobbyCanPlayAgain()
    {
        Play();
        GameObject.Find("UI").transform.Find("ReturnPanel").gameObject.SetActive(true);
        Run("click UI/ReturnPanel/ReturnButton", "wait 1");
        Assert.True(InLobby);
        // Returning to the lobby stops the client and clears the tank list, and a new solo game
        // again spawns the player and five AIs.
        Assert.False(NetworkClient.active);
        Assert.Empty(GameManager.m_Tanks);
        Run("click UI/MenuPanel/PlaySoloButton", "wait 1");
        Assert.Equal(6, GameManager.m_Tanks.Count);
    }

    [Fact]
    public void OnceTheAdIntervalHasPassedTheEndingPlaysTheAdUnlessRemoveAdsIsBought()
    {
        // Setting the clock to 150 s puts the first ending past the ad interval, so the video ad
        // plays behind the fader.
        Time.time = 150;
        var o = Play();
        var fader = GameObject.Find("UI").transform.Find("Fader").gameObject;
        var log = Log();
        My<TankHealth>().Damage(o[0].gameObject, 999);
        Run("wait 5.5");
        Assert.True(fader.activeSelf);
        Assert.Contains("Ad shown: video", log.ToString());
        Assert.True(InLobby);
        Time.time += 150;
        // With remove-ads bought, the next ending still passes the interval but shows no ad.
        UnityPurchasing.MarkBoughtForTest(IAP.productIdRemoveAd);
        o = Play();
        log = Log();
        My<TankHealth>().Damage(o[0].gameObject, 999);
        Run("wait 5.5");
        Assert.NotNull(GameObject.Find("UI/Panel"));
        Run("wait 3");
        Assert.True(InLobby);
        Assert.DoesNotContain("Ad shown", log.ToString());
    }

    [Fact]
    public void ServerOfAnotherVersionSendsThePlayerBack()
    {
        Play();
        // A mismatched protocol version sends the player back to the lobby, and so does a
        // mismatched header.
        My<TankSetup>().RpcSetup(UpdateChecker.HEADER, UpdateChecker.PROTOCOL_VERSION + 1);
        Run("wait 0.1");
        Assert.True(InLobby);
        Play();
        My<TankSetup>().RpcSetup(UpdateChecker.HEADER + 1, UpdateChecker.PROTOCOL_VERSION);
        Run("wait 0.1");
        Assert.True(InLobby);
    }

    [Fact]
    public void RotateToBacksUpBeyondNinetyDegreesWithAFoldedTurn()
    {
        Play();
        var m = My<TankMovement>();
        // Each case gives a target yaw, whether reversing is allowed, and the expected drive and
        // turn inputs. Beyond 90° the tank backs up when reversing is allowed. At -177.5° it is
        // folded to 2.5° off straight back, giving a partial turn of 0.5. At 150° without
        // reversing, it drives forward with a full turn.
        foreach (var (yaw, reversable, drive, turn) in new[] { (100f, true, -1f, -1f), (-177.5f, true, -1f, 0.5f), (60f, true, 1f, 1f), (150f, false, 1f, 1f) })
        {
            Assert.Equal(drive, m.RotateTo(Quaternion.Euler(0, yaw, 0), reversable));
            Assert.Equal(turn, m.GetTurnInput(), 3);
        }
    }

    [Fact]
    public void LeaderBoardRanksTopFiveWithoutNpcsAndAddsTheLocalPlayerBelow()
    {
        var o = Play();
        var spawner = Find<AISpawner>("AISpawner");
        // The two extra AIs make six ranked non-NPC AIs, scored 10 down to 5.
        spawner.SpawnAI(300, false);
        spawner.SpawnAI(300, false);
        var me = My<TankSetup>();
        var ai = GameManager.m_Tanks.Where(t => !t.m_Health.isLocalPlayer && !t.m_Setup.desc.isNPC).ToList();
        for (int i = 0; i < ai.Count; i++) ai[i].m_Health.m_nScore = 10 - i;
        // The NPC's score of 100 must not appear, because NPCs are left off the board.
        o[4].m_nScore = 100;
        me.GetComponent<TankHealth>().m_nScore = 1;
        GameManager.s_Instance.RpcUpdateLeaderBoardUI();
        Func<int, string> top = n => string.Concat(ai.Take(n).Select(t => t.m_Setup.m_PlayerName + " - " + t.m_Health.m_nScore + "\n"));
        // With a score of 1 the player ranks seventh. The player is shown after "..." with "(7)",
        // below the top five.
        Assert.Equal(top(5) + "...\n<color=#FFCC00>(7) " + me.m_PlayerName + " - 1\n</color>", Find<Text>("UI/LeaderBoard").text);
        me.GetComponent<TankHealth>().m_nScore = 20;
        GameManager.s_Instance.RpcUpdateLeaderBoardUI();
        // With a score of 20 the player leads, highlighted and without a rank. Only the top four
        // AIs follow, so five lines are shown.
        Assert.Equal("<color=#FFCC00>" + me.m_PlayerName + " - 20\n</color>" + top(4), Find<Text>("UI/LeaderBoard").text);
    }

    [Fact]
    public void AiNamesDoNotRepeatAndRunOutAsUnnamed()
    {
        Play();
        var spawner = Find<AISpawner>("AISpawner");
        for (int i = 0; i < 50; i++) spawner.SpawnAI(300, false);
        var names = spawner.m_Tanks.Where(t => !t.m_Setup.desc.isNPC).Select(t => t.m_Setup.m_PlayerName).ToList();
        var named = names.Where(n => n != "unnamed").ToList();
        // Across the original AIs and the 50 spawned, exactly 25 distinct names are given before
        // the list runs out. Every later AI is "unnamed".
        Assert.Equal(25, named.Distinct().Count());
        Assert.Equal(25, named.Count);
        Assert.Equal("unnamed", names.Last());
    }
}
