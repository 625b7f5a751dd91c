// The host's part that the Unity editor held: the Lobby and Game scenes and the prefabs the scripts
// load, built in code. Art is a blank placeholder; buttons get the handlers their names say.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class Scenes
{
    /// <summary>
    /// These hold the prefabs between RegisterPrefabs and the scene builders. Lobby gives tank to
    /// the network manager, and Game gives tank and item to GameManager and tank to AISpawner, so
    /// RegisterPrefabs must run before Build.
    /// </summary>
    static GameObject tank, item;
    /// <summary>
    /// Every prefab that SpawnManager should pool; Game hands this same list object to it. It is
    /// cleared at the start of RegisterPrefabs so that a second call does not add each prefab
    /// twice.
    /// </summary>
    static List<GameObject> pooled = new List<GameObject>();

    /// <summary>
    /// Parenting with worldPositionStays false keeps the new node's local transform as created.
    /// Nodes asked to be inactive are switched off at once.
    /// </summary>
    static GameObject Node(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, GameObject parent, bool active = true) where T : Component, new()
    {
        return Node(name, parent, active).AddComponent<T>();
    }

    static Button Click(string name, GameObject parent, UnityAction handler)
    {
        var button = Add<Button>(name, parent);
        button.onClick.AddListener(handler);
        return button;
    }

    /// <summary>
    /// The clip names hide and hide_down are both mapped to the same message name,
    /// OnCloseAnimationEnd.
    /// </summary>
    static Animator Popup(GameObject go)
    {
        var animator = go.AddComponent<Animator>();
        animator.clipEndMessages["hide"] = animator.clipEndMessages["hide_down"] = "OnCloseAnimationEnd";
        return animator;
    }

    /// <summary>
    /// Builds Scroll View, then Viewport, then Content, and sets the ScrollRect's content to the
    /// innermost node; the drag command moves that node.
    /// </summary>
    static GameObject ScrollView(GameObject parent)
    {
        var scroll = Add<ScrollRect>("Scroll View", parent);
        scroll.content = Node("Content", Node("Viewport", scroll.gameObject)).transform;
        return scroll.content.gameObject;
    }

    /// <summary>
    /// Builds every child the UnitCard fields point at: Highlight and Lock start hidden and New
    /// starts shown. A clickable card also gets a Button whose click runs UnitCard.OnClick.
    /// </summary>
    static void Card(GameObject go, float width, float height, bool clickable = true)
    {
        go.transform.sizeDelta = new Vector2(width, height);
        var card = go.AddComponent<UnitCard>();
        var target = card.target = Node("Target", go);
        card.nameText = Add<Text>("Name", target);
        card.tierImage = Add<Image>("Tier", target);
        card.hpSlider = Add<Slider>("HP", target);
        card.dpmSlider = Add<Slider>("DPM", target);
        card.speedSlider = Add<Slider>("SPEED", target);
        card.highlight = Node("Highlight", target, false);
        card.newTag = Node("New", target);
        card.lockObject = Node("Lock", target, false);
        if (clickable) go.AddComponent<Button>().onClick.AddListener(card.OnClick);
    }

    /// <summary>
    /// The object is named after the last path segment, so "Prefabs/UI/UnitCard" gives "UnitCard",
    /// and SpawnManager later keys pools by this short name. Only paths containing a slash go into
    /// Resources, so Tank, Item and the bare effect names are reached only through fields and
    /// pools.
    /// </summary>
    static GameObject Prefab(string path, Action<GameObject> build)
    {
        var go = Engine.Asset(() => { var g = new GameObject(System.IO.Path.GetFileName(path)); build(g); return g; });
        if (path.Contains("/")) Resources.Register(path, go);
        return go;
    }

    static GameObject Pooled(string name, float seconds)
    {
        // Effects and damage popups built here return to the pool after the given number of
        // seconds.
        var go = Prefab(name, g => g.AddComponent<TimedPoolReturn>().time = seconds);
        pooled.Add(go);
        return go;
    }

    public static void RegisterPrefabs()
    {
        pooled.Clear();
        // The tank and bullet prefabs to build are read from the stat data, so a new prefab name
        // there gets its own prefab. Distinct builds a name shared by several units only once.
        var data = JsonConvert.DeserializeObject<Data>(((TextAsset)Resources.Load("data/stat")).text);
        var items = JsonConvert.DeserializeObject<Data>(((TextAsset)Resources.Load("data/item")).text);
        Prefab("Prefabs/UI/SelectUnitCard", g => Card(g, 400, 500));
        Prefab("Prefabs/UI/UnitCard", g => Card(g, 300, 400));
        Prefab("Prefabs/UI/PopupDetail", g =>
        {
            var popup = g.AddComponent<PopupDetail>();
            Card(g, 800, 600, false);
            Popup(g);
            popup.upgradeToContents = Node("Upgrades", g);
            Click("BackButton", g, popup.OnBackButton);
            var close = Add<UIBackButton>("CloseButton", g);
            close.gameObject.AddComponent<Button>().onClick.AddListener(close.OnBackButton);
        });
        Prefab("Prefabs/UI/MessageBox", g =>
        {
            g.AddComponent<MessageBox>();
            Popup(g);
            Add<Text>("Label", g);
            Add<Button>("OkButton", g);
        });
        foreach (var name in data.stat.Select(d => d.prefab_name).Distinct())
            Prefab("Prefabs/Tanks/" + name, g =>
            {
                // One model prefab per distinct name: a 3 by 2 by 4 box raised by 1, a turret 1.5
                // up, and a DummyFire point 2.5 ahead of the turret, which PrefabSetup exposes.
                var box = g.AddComponent<BoxCollider>();
                box.size = new Vector3(3, 2, 4);
                box.center = new Vector3(0, 1, 0);
                g.AddComponent<Renderer>();
                var setup = g.AddComponent<PrefabSetup>();
                setup.turretObject = Node("Turret", g);
                setup.turretObject.transform.localPosition = new Vector3(0, 1.5f, 0);
                setup.turretObject.AddComponent<Renderer>();
                setup.dummyFire = Node("DummyFire", setup.turretObject).transform;
                setup.dummyFire.localPosition = new Vector3(0, 0, 2.5f);
            });
        // Bullets fly without gravity, their trigger box lets contacts reach
        // ShellExplosion.OnTriggerEnter, and they return to the pool after 2 seconds. Each bullet
        // prefab is also pooled.
        foreach (var name in data.stat.Select(d => d.bullet_prefab).Distinct())
            pooled.Add(Prefab("Prefabs/Bullets/" + name, g =>
            {
                g.AddComponent<Rigidbody>().useGravity = false;
                var box = g.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(0.5f, 0.5f, 0.5f);
                g.AddComponent<ShellExplosion>();
                g.AddComponent<TimedPoolReturn>().time = 2;
            }));
        // One pooled one-second effect is built per item effect name, plus three fixed effects.
        foreach (var name in items.item.Select(i => i.effect).Concat(new[] { "ef_hit", "ef_expolsion_die", "levelup_smoke" }))
            Pooled(name, 1);
        foreach (var popup in new[] { "DamagePopup", "DamagePopupPlayer" })
            Node("TextDisplay", Node("DamagePopupCanvas", Pooled(popup, 1))).AddComponent<Text>();
        // The item prefab is both pooled and kept in item for GameManager.
        pooled.Add(item = Prefab("Item", g =>
        {
            g.AddComponent<NetworkIdentity>();
            g.AddComponent<Item>();
            var box = g.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(1, 1, 1);
        }));
        tank = Prefab("Tank", Tank);
    }

    /// <summary>
    /// One prefab serves the player and every AI tank, since the network manager and AISpawner both
    /// get it. The Players layer is what ShellExplosion.TankMask overlaps for splash damage.
    /// </summary>
    static void Tank(GameObject g)
    {
        g.tag = "Player";
        g.layer = LayerMask.NameToLayer("Players");
        g.AddComponent<NetworkIdentity>();
        var body = g.AddComponent<Rigidbody>();
        // Drag 5 damps the tank's motion, and with gravity off its height stays fixed.
        body.drag = 5;
        body.useGravity = false;
        g.AddComponent<Renderer>();
        var audio = g.AddComponent<AudioSource>();
        var setup = g.AddComponent<TankSetup>();
        var health = g.AddComponent<TankHealth>();
        var movement = g.AddComponent<TankMovement>();
        g.AddComponent<TankShooting>();
        var ai = g.AddComponent<TankAI>();
        g.AddComponent<TankExp>();
        setup.m_Collider = g.AddComponent<BoxCollider>();
        setup.m_Collider.center = new Vector3(0, 1, 0);
        setup.m_UICanvas = Node("UICanvas", g);
        setup.m_UICanvas.AddComponent<UIDirectionControl>();
        Add<Image>("NameBackground", setup.m_UICanvas);
        Add<Image>("UnitNameBackground", setup.m_UICanvas);
        setup.m_NameText = Add<Text>("Name", setup.m_UICanvas);
        setup.m_UnitNameText = Add<Text>("UnitName", setup.m_UICanvas);
        Add<Image>("Tier", setup.m_UnitNameText.gameObject);
        health.m_HealthCanvas = Node("HealthCanvas", g);
        health.m_HealthCanvas.AddComponent<UIDirectionControl>();
        health.m_Slider = Add<Slider>("Slider", health.m_HealthCanvas);
        health.m_FillImage = Add<Image>("Fill", health.m_Slider.gameObject);
        health.m_FumeParticles = Add<ParticleSystem>("Fume", g);
        health.m_TankRenderers = Node("Renderers", g);
        health.m_LeftDustTrail = Node("LeftDust", g);
        health.m_RightDustTrail = Node("RightDust", g);
        movement.m_MovementAudio = audio;
        movement.m_dustTrail = Add<ParticleSystem>("Dust", g);
        // The target marker and the reload bar start hidden; TankAI gets both.
        ai.m_targetCanvas = Node("TargetCanvas", g, false);
        Add<Renderer>("Marker", ai.m_targetCanvas);
        ai.m_ReloadSlider = Add<Slider>("Reload", Node("ReloadCanvas", g), false);
        ai.m_reloadFillImage = Add<Image>("Fill", ai.m_ReloadSlider.gameObject);
    }

    /// <summary>
    /// Any scene name other than Lobby builds Game.
    /// </summary>
    public static void Build(string scene)
    {
        if (scene == "Lobby") Lobby();
        else Game();
    }

    /// <summary>
    /// The menu buttons are wired straight to UIMainMenu and IAP handlers, so the click command
    /// triggers them by their names.
    /// </summary>
    static void Lobby()
    {
        var app = Node("App");
        app.AddComponent<App>();
        var network = app.AddComponent<T1NetworkManager>();
        network.onlineScene = "Game";
        network.offlineScene = "Lobby";
        // StartHost loads onlineScene, which is built by Game below, and OnServerAddPlayer
        // instantiates playerPrefab for the host's player.
        network.playerPrefab = tank;
        var iap = app.AddComponent<IAP>();
        var ui = Node("UI");
        var menu = ui.AddComponent<UIMainMenu>();
        menu.serverAddress = "127.0.0.1";
        menu.lockedSound = ui.AddComponent<AudioSource>();
        Add<Image>("Fader", ui);
        var panel = Node("MenuPanel", ui);
        Click("PlaySoloButton", panel, menu.OnClickPlaySolo);
        Click("PlayOnlineButton", panel, menu.OnClickPlayOnline);
        Click("CafeButton", panel, menu.OnClickCafe);
        Click("RemoveAdsButton", panel, iap.OnPurchaseRemoveAd);
        Click("RestoreButton", panel, iap.RestorePurchases);
        Click("AchievementButton", panel, menu.OnClickAchievement);
        Click("FacebookButton", panel, menu.OnClickFacebook);
        var select = Add<PopupSelect>("PopupSelect", ui);
        select.gameObject.AddComponent<AudioSource>();
        select.selectChange = new AudioClip();
        select.selectChangeLocked = new AudioClip();
        ScrollView(select.gameObject);
        menu.popupConnecting = Node("PopupConnecting", ui, false);
    }

    static void Game()
    {
        var camera = Node("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 20, 0);
        // The camera sits 20 units up, rotated to look straight down. CameraControl moves it in x
        // and z only and keeps this height.
        camera.transform.rotation = Quaternion.Euler(90, 90, 0);
        camera.AddComponent<Camera>();
        var cameraControl = camera.AddComponent<CameraControl>();
        camera.AddComponent<ColorCorrectionCurves>().enabled = false;
        Node("VirtualJoystick").AddComponent<VirtualJoystickRegion>();

        var ui = Node("UI");
        Add<Text>("MessageText", Node("GameUI", ui));
        Add<Slider>("Slider", Node("ExpCanvas", ui));
        Add<Image>("Panel", ui, false);
        Add<Image>("Fader", ui, false);
        var leaderBoard = Add<Text>("LeaderBoard", ui);
        var upgrade = Add<PopupUpgrade>("PopupUpgrade", ui, false);
        Popup(upgrade.gameObject);
        ScrollView(upgrade.gameObject);

        var manager = Node("GameManager");
        // GameManager and AISpawner carry a NetworkIdentity because StartHost spawns every live
        // object that has one when the Game scene loads.
        manager.AddComponent<NetworkIdentity>();
        var game = manager.AddComponent<GameManager>();
        game.m_CameraControl = cameraControl;
        game.m_LeaderBoardText = leaderBoard;
        game.listener = camera.transform;
        game.popupUpgrade = upgrade;
        game.m_TankPrefab = tank;
        game.m_ItemPrefab = item;
        manager.AddComponent<LeaderBoardSetting>().LeaderBoardMine = new Color(1, 0.8f, 0);
        // This is the same list object as pooled, so SpawnManager.Awake makes one pool per prefab
        // registered above.
        manager.AddComponent<SpawnManager>().prefabs = pooled;
        var returnPanel = Node("ReturnPanel", ui);
        Click("ContinueButton", returnPanel, game.OnWatchAdButton);
        Click("ReturnButton", returnPanel, game.OnReturnButton);

        var spawner = Node("AISpawner");
        spawner.AddComponent<NetworkIdentity>();
        var ai = spawner.AddComponent<AISpawner>();
        ai.prefabAI = tank;
        // Spawns three tier-1 AI tanks and one tier-2 AI tank, plus one NPC with id 1000.
        ai.AISpawnIds = new List<AISpawner.AI_SPAWN_SET> { new AISpawner.AI_SPAWN_SET { tier = 1, count = 3 }, new AISpawner.AI_SPAWN_SET { tier = 2, count = 1 } };
        ai.NPCSpawnIds = new List<AISpawner.NPC_SPAWN_SET> { new AISpawner.NPC_SPAWN_SET { id = 1000, count = 1 } };
    }
}
