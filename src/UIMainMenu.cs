/*
 * Drives the main menu: on start it fades the screen in from black, refreshes unit unlock state
 * and configures the menu buttons. It rebuilds those buttons when IAP initializes or login
 * succeeds. Both play buttons first refuse a locked selected unit, then save the chosen unit id to
 * user data. Solo play starts a local host. Online play connects a client to the configured server
 * address and shows a connecting popup, which a connection failure hides again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;





public class UIMainMenu : MonoBehaviour
{
    static private bool initialized = false;
    public AudioSource lockedSound;

    public GameObject popupConnecting;
    public string serverAddress = "203.0.113.10";

    void Awake() {
        if (!initialized) {
        }
        initialized = true;
    }

    void Start()
    {
        var ui = GameObject.Find("UI");

        var fader = ui.transform.Find("Fader").gameObject;
        fader.SetActive(true);
        StartCoroutine(FadeIn(fader));

        Global.desc.RefreshUnlock();

        SetupUI();
    }

    private void SetupUI() {
        var ui = GameObject.Find("UI");

        // Only Korean-language systems keep the cafe button visible.
        if (Application.systemLanguage != SystemLanguage.Korean) {
            var cafe = ui.transform.Find("MenuPanel/CafeButton").gameObject;
             cafe.SetActive(false);
        }

        var removeAds = ui.transform.Find("MenuPanel/RemoveAdsButton").gameObject;
        // Depends on purchase state, which is why OnInitializedIAP reruns this method.
        removeAds.SetActive(!IAP.purchasedRemoveAd);

        var achievement = ui.transform.Find("MenuPanel/AchievementButton");
        // Achievements need an authenticated social user, so OnLoginSuccess reapplies this once
        // login completes.
        achievement.GetComponent<Button>().interactable = Social.localUser.authenticated;
    }



    private IEnumerator FadeIn(GameObject fader)
    {
        var image = fader.GetComponent<Image>();

        // Alpha drops from 1 to 0 as t rises, and the fader is deactivated afterwards so it no
        // longer covers the menu.
        yield return StartCoroutine(Util.DoFade(0.5f, (float t) => {
            image.color = new Color(0, 0, 0, 1 - t);
        }));
        fader.SetActive(false);
    }

    /// <summary>
    /// Plays a sound and shows a message when the selected unit is locked, returning false so the
    /// caller does not start a game.
    /// </summary>
    private bool checkUnlockedUnit()
    {
        var locked = PopupSelect.isSelectedUnitLocked;
        if (locked) {
            lockedSound.Play();
            UICommon.ShowMessage("Select unlocked tank", null);
            return false;
        }
        return true;
    }

    public void OnInitializedIAP() {
        SetupUI();
    }

    public void OnLoginSuccess() {
        SetupUI();
    }

    public void OnClickPlaySolo() {
        if (checkUnlockedUnit()) {
            // Saved before the network starts so the last chosen unit is stored even if starting
            // the game fails.
            Global.userData.lastUnitId = PopupSelect.selectedUnitId;
            Global.userData.Save();

            NetworkManager.singleton.StartHost();
        }
    }

    public void OnClickPlayOnline() {
        if (checkUnlockedUnit()) {
            Global.userData.lastUnitId = PopupSelect.selectedUnitId;
            Global.userData.Save();

            NetworkManager.singleton.networkAddress = serverAddress;
            NetworkManager.singleton.StartClient();
            // Stays visible until OnConnectFailed hides it.
            popupConnecting.SetActive(true);
        }
    }

    public void OnConnectFailed(int errorCode) {
        popupConnecting.SetActive(false);
        UICommon.ShowMessage("Server Maintenance", null);
    }


    public void OnClickAchievement()
    {
        Social.ShowAchievementsUI();
    }
   
    public void OnClickCafe () {
        Application.OpenURL("http://cafe.naver.com/examplestudio");
    }

    public void OnClickFacebook() {
        Application.OpenURL("https://www.facebook.com/examplestudio");
    }
}
