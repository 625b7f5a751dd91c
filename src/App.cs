using UnityEngine;

using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.Advertisements;




#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif


public class App : MonoBehaviour
{
	public static App instance = null;

	void Awake()
    {
		if (instance != null && instance.gameObject != gameObject)
        {
			Destroy (this.gameObject);
			return;
		}

        instance = this;

        Application.targetFrameRate = 60;

		InitializeGooglePlayService ();

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		DontDestroyOnLoad (this.gameObject);
	}

	void InitializeGooglePlayService () {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
        .Build();

        PlayGamesPlatform.InitializeInstance(config);

        PlayGamesPlatform.Activate ();
		Social.localUser.Authenticate ((bool loginSuccess) => {
			if(loginSuccess)
			{
				PlayGamesPlatform.Instance.IncrementAchievement (
					"YOUR_ACHIEVEMENT_ID_GOOD_START", 1, (bool success) => {
					});

				PlayGamesPlatform.Instance.IncrementAchievement (
					"YOUR_ACHIEVEMENT_ID_CHALLENGER", 1, (bool success) => {
					});

				Global.desc.RefreshUnlock();

				GameObject ui = GameObject.Find("UI");
				ui.BroadcastMessage("OnLoginSuccess");	


			}

		});
	}


	void Start() {

		Global.Initialize ();
	}

	void Update () {
		Global.touch.Update ();
	}

	void FixedUpdate () {
		Global.touch.FixedUpdate ();
	}

	public void OnBackToLobby()
    {
		if (NetworkServer.active)
        {
			NetworkManager.singleton.StopServer();
		}
		if (NetworkClient.active)
        {
			NetworkManager.singleton.StopClient();
		}

		GameManager.Clear ();
	}

	private static void ContinuePlay()
    {
		GameObject myPlayer = GameManager.s_Instance.GetMyObject();
		if (myPlayer)
        {
			myPlayer.GetComponent<TankHealth>().CmdRequestContinue();
		}
	}

	public void OnWatchAd () {
		if (Advertisement.IsReady ("rewardedVideoZone")) {
			var options = new ShowOptions { resultCallback = HandleShowResult };
			Advertisement.Show ("rewardedVideoZone", options);
		}
	}

	private void HandleShowResult(ShowResult result) {
		if (result == ShowResult.Finished) {
			ContinuePlay ();
		}
	}

	public void PlayAd () {
		OnBackToLobby ();
		if (Advertisement.IsReady("video")) {
			var options = new ShowOptions { resultCallback = HandleShowResultVideo };
			Advertisement.Show("video",options);
		}
	}

	private void HandleShowResultVideo(ShowResult result) {
		
	}
}
