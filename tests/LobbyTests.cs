/*
 * Drives the lobby through host commands (wait, click, drag, key) and checks the game's statics,
 * scene objects, saved prefs and console output. Each test starts from the fresh state the base
 * class builds, so a precondition such as seeded prefs, a platform, a sign-in state or a bought
 * product is set before the first wait lets the lobby start. Later waits give coroutines, fades
 * and network answers time to finish before the asserts read their results.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : GameTest
{
    /// <summary>
    /// Parent of the unit cards in the selection scroll view; tests find cards under it and click
    /// them by name.
    /// </summary>
    const string Content = "UI/PopupSelect/Scroll View/Viewport/Content";

    // The lobby loaded again on a Korean phone.
    static void KoreanLobby()
    {
        var c = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo("ko-KR");
        Engine.LoadScene("Lobby");
        Run("wait 1");
        // The culture is put back only after the wait, so the scene load and its first second read
        // ko-KR; without it, what runs afterwards would stay Korean.
        CultureInfo.CurrentUICulture = c;
    }

    [Fact]
    public void StartLoadsDataSignsInAndFadesInTheLobby()
    {
        Run("wait 0.01"); // one frame: sign-in answers before the store
        Assert.True(Find<Button>("UI/MenuPanel/AchievementButton").interactable);
        Run("wait 1");
        Assert.Equal(2, Global.desc.item.Length);
        // The user data has already been written to prefs under the key "data".
        Assert.Contains("\"lastUnitId\"", PlayerPrefs.GetString("data"));
        var a = PlayGamesPlatform.Instance.achievements;
        Assert.Equal((1d, 1d), (a["YOUR_ACHIEVEMENT_ID_GOOD_START"], a["YOUR_ACHIEVEMENT_ID_CHALLENGER"]));
        Assert.Null(GameObject.Find("UI/Fader"));
    }

    [Fact]
    public void MenuState()
    {
        // Set before the first wait, so the lobby starts with a platform that is not
        // authenticated.
        Social.Active = new PlayGamesPlatform(); // not signed in
        UnityPurchasing.MarkBoughtForTest(IAP.productIdRemoveAd); // in an earlier run
        Run("wait 1");
        // The cafe button exists only in the Korean lobby, as the check after KoreanLobby shows.
        Assert.Null(GameObject.Find("UI/MenuPanel/CafeButton"));
        Assert.Null(GameObject.Find("UI/MenuPanel/RemoveAdsButton"));
        var achievement = Find<Button>("UI/MenuPanel/AchievementButton");
        Assert.False(achievement.interactable);
        // The sign-in callback broadcasts OnLoginSuccess through the UI tree, which is what makes
        // the achievement button interactable below.
        Social.localUser.Authenticate(ok => GameObject.Find("UI").BroadcastMessage("OnLoginSuccess"));
        Run("wait 1");
        Assert.True(achievement.interactable);
        KoreanLobby();
        Assert.NotNull(GameObject.Find("UI/MenuPanel/CafeButton"));
    }

    [Fact]
    public void Carousel()
    {
        // Seeded before the lobby starts, so it reads lastUnitId 100 and selects that unit.
        PlayerPrefs.SetString("data", "{\"lastUnitId\":100}");
        Run("wait 1");
        var cards = GameObject.Find(Content).GetComponentsInChildren<UnitCard>();
        // Sorted because the order GetComponentsInChildren returns is not relied on.
        Assert.Equal(new[] { 100, 300, 400, 500, 600 }, cards.Select(x => x.unitId).OrderBy(x => x));
        Assert.Equal(100, PopupSelect.selectedUnitId);
        var audio = Find<AudioSource>("UI/PopupSelect");
        // Cleared so the check below proves the drag itself played the selection sound.
        audio.lastOneShot = null;
        // The first drag of 400 moves the selection from 100 to 300, the second from 300 to 600,
        // so one drag can pass more than one card.
        Run("drag UI/PopupSelect/Scroll View 400", "wait 1");
        Assert.Equal(300, PopupSelect.selectedUnitId);
        Assert.Same(Find<PopupSelect>("UI/PopupSelect").selectChange, audio.lastOneShot);
        // Single also proves exactly one card shows its highlight.
        Assert.Equal(300, cards.Single(x => x.highlight.activeSelf).unitId);
        Run("drag UI/PopupSelect/Scroll View 400", "wait 1");
        Assert.Equal(600, PopupSelect.selectedUnitId);
    }

    [Fact]
    public void UnitDetail()
    {
        Run("wait 1", "click " + Content + "/Cruiser I", "wait 1");
        var card = PopupSelect.selectedUnit.GetComponent<UnitCard>();
        // The new tag stays while the popup is open and is gone once it closes.
        Assert.True(card.newTag.activeSelf);
        const string D = "UI/PopupDetail(Clone)";
        Assert.Equal(300, Find<UnitCard>(D).unitId);
        var ups = GameObject.Find(D + "/Upgrades").GetComponentsInChildren<UnitCard>();
        Assert.Equal(new[] { 301, 302 }, ups.Select(x => x.unitId));
        Run("click " + D + "/Upgrades/UnitCard(Clone)", "wait 1");
        // Clicking an upgrade card shows unit 301 in the same popup; BackButton then returns to
        // 300.
        Assert.Equal(301, Find<UnitCard>(D).unitId);
        Run("click " + D + "/BackButton", "wait 1");
        Assert.Equal(300, Find<UnitCard>(D).unitId);
        Run("click " + D + "/CloseButton", "wait 1");
        Assert.Null(GameObject.Find(D));
        Assert.False(card.newTag.activeSelf);
        // Escape closes the popup just as CloseButton does.
        Run("click " + Content + "/Cruiser I", "key escape", "wait 1");
        Assert.Null(GameObject.Find(D));
    }

    [Fact]
    public void LockedSelectionRefused()
    {
        Run("wait 1");
        // An active lock object makes the selected card count as locked.
        PopupSelect.selectedUnit.GetComponent<UnitCard>().lockObject.SetActive(true);
        Run("click UI/MenuPanel/PlaySoloButton", "wait 1");
        Assert.Equal("Select unlocked tank", Find<Text>("UI/MessageBox(Clone)/Label").text);
        Assert.True(Find<UIMainMenu>("UI").lockedSound.isPlaying);
        Assert.False(NetworkServer.active);
        // A refused play neither starts a server nor saves the selection, so lastUnitId stays 0.
        Assert.Equal(0, Global.userData.lastUnitId);
    }

    [Fact]
    public void PlayOnlineRefused()
    {
        // Port 0 lets the system pick a free port; stopping the listener leaves nothing listening
        // there, so the game's connection is refused.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        NetworkManager.singleton.networkPort = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Run("wait 1", "click UI/MenuPanel/PlayOnlineButton");
        Assert.Equal("127.0.0.1", NetworkManager.singleton.networkAddress);
        // The selected unit is saved before the connection is tried.
        Assert.Contains("\"lastUnitId\":300", PlayerPrefs.GetString("data"));
        Assert.NotNull(GameObject.Find("UI/PopupConnecting"));
        Run("wait 3.4"); // 200 frames: the 10 s of real time the stand-in gives the answer, 50 ms a frame
        Assert.Null(GameObject.Find("UI/PopupConnecting"));
        Assert.Equal("Server Maintenance", Find<Text>("UI/MessageBox(Clone)/Label").text);
    }

    [Fact]
    public void RemoveAds()
    {
        // Captured before the lobby starts, so the purchase setup's output is included.
        var w = Log();
        Run("wait 1", "click UI/MenuPanel/RemoveAdsButton", "wait 1");
        Application.platform = RuntimePlatform.IPhonePlayer;
        Run("click UI/MenuPanel/RestoreButton", "wait 1");
        Assert.Contains("OnInitialized: PASS", w.ToString());
        Assert.Contains("OnPurchaseFailed", w.ToString());
        Assert.Contains("RestorePurchases continuing: False", w.ToString());
        // A failed purchase leaves the button in place; only a bought product hides it after a
        // reload.
        Assert.NotNull(GameObject.Find("UI/MenuPanel/RemoveAdsButton"));
        UnityPurchasing.MarkBoughtForTest(IAP.productIdRemoveAd);
        Engine.LoadScene("Lobby");
        Run("wait 1");
        Assert.Null(GameObject.Find("UI/MenuPanel/RemoveAdsButton"));
    }

    [Fact]
    public void AchievementsAndLinks()
    {
        // Loaded in Korean so the cafe button exists to be clicked.
        KoreanLobby();
        var w = Log();
        // No wait between clicks: each handler writes its line at once.
        Run("click UI/MenuPanel/AchievementButton", "click UI/MenuPanel/CafeButton", "click UI/MenuPanel/FacebookButton");
        Assert.Contains("Achievement YOUR_ACHIEVEMENT_ID_GOOD_START: 1", w.ToString());
        Assert.Contains("OpenURL: http://cafe.naver.com/examplestudio", w.ToString());
        Assert.Contains("OpenURL: https://www.facebook.com/examplestudio", w.ToString());
    }

    [Fact]
    public void Messages()
    {
        bool ok = false;
        UICommon.ShowMessage("Hi", () => ok = true);
        Run("click UI/MessageBox(Clone)/OkButton");
        Assert.True(ok);
        // The box closes some time after OK, within 1.1 seconds.
        Run("wait 1.1");
        Assert.Null(GameObject.Find("UI/MessageBox(Clone)"));
        // Builds a Gold object with a LabelGold Text child, the shape handed to ChangeNumberLabel.
        var gold = new GameObject("Gold");
        var text = new GameObject("LabelGold").AddComponent<Text>();
        text.transform.SetParent(gold.transform, false);
        Find<UIMainMenu>("UI").StartCoroutine(UICommon.ChangeNumberLabel(gold, 10, 20));
        Run("wait 0.25");
        // After 0.25 s the count is strictly between 10 and 20; after 0.75 s in all it has reached
        // 20.
        Assert.InRange(int.Parse(text.text), 11, 19);
        Run("wait 0.5");
        Assert.Equal("20", text.text);
        // Playing solo creates GameUI, whose MessageText ShowGameMessage fills.
        Run("click UI/MenuPanel/PlaySoloButton", "wait 1");
        UICommon.ShowGameMessage("Go");
        Assert.Equal("Go", Find<Text>("UI/GameUI/MessageText").text);
    }

    [Fact]
    public void StatsSavedAndReadAtNextStart()
    {
        Run("wait 1");
        void Restart()
        {
            // Dropping PlayerPrefs' private values in memory makes LoadUserData read back what the
            // game saved, as at a new start.
            typeof(PlayerPrefs).GetField("values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Global.LoadUserData();
        }
        Global.userData.AddKill(300);
        Global.userData.AddKill(300);
        Restart();
        Global.userData.AddDeath(300);
        Global.userData.AddDeath(100);
        Restart();
        var s = Global.userData.unitStat;
        // Two kills of 300 survive the first restart, then one death each for 300 and 100: (2, 1,
        // 0, 1).
        Assert.Equal((2, 1, 0, 1), (s[300].kill, s[300].death, s[100].kill, s[100].death));
        // Resetting 300 zeroes only its own stats; the death of 100 stays at 1.
        Global.userData.Reset(300);
        Restart();
        s = Global.userData.unitStat;
        Assert.Equal((0, 0, 1), (s[300].kill, s[300].death, s[100].death));
    }

    [Fact]
    public void MinMaxAndDpm()
    {
        Run("wait 1");
        var m = Global.desc.minMax;
        Assert.Equal((150f, 400f, 337.5f, 840f, 120f, 130f), (m.HP_min, m.HP_max, m.DPM_min, m.DPM_max, m.SPEED_min, m.SPEED_max));
    }

    [Fact]
    public void NextIdsWithSeveralParents()
    {
        Run("wait 1");
        int[] Next(int id) => PopupUpgrade.GetNextIds(id).Select(d => d.id).ToArray();
        // 302 follows both 100 and 300 (the detail popup lists it for 300), so an upgrade can have
        // several parents; 30 has none.
        Assert.Equal(new[] { 302 }, Next(100));
        Assert.Empty(Next(30));
    }
}
