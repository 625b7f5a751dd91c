/*
 * Builds and keeps a networked unit's model and name UI from a unit id. ResetUnit looks up the
 * description, replaces the model prefab, moves the model's collider shape onto the unit's own
 * collider, backs up renderer colors, and resets shooting and AI. Clients that are not the server
 * run this in OnStartClient from the synced unitId. RpcSetup checks the client version, then asks
 * the server to spawn the selected unit. The overhead UI canvas is hidden when the main camera has
 * not drawn the unit for over a second, and destruction removes the tank from the game manager.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class TankSetup : NetworkBehaviour {
	// - UI -
	public const string UNNAMED = "unnamed";
	[Header ("UI")]
	public GameObject m_UICanvas;	// 유닛 상태를 표시하는 UI 캔버스
	public Text m_NameText;		// 플레이어 이름을 표시하느 텍스트
	public Text m_UnitNameText;		// 유닛 이름을 표시하는 텍스트

	// - 네트워크 변수 (NetworkBehaviour 에서 자동 처리)	-
	[Header ("Network")]
	[Space]
	[SyncVar] public Color m_Color;					// 플레이어의 대표 색상 
	[SyncVar] public string m_PlayerName;			// 플레이어 이름
	[SyncVar] public int m_PlayerNumber;			// 플레이어 번호(0은 시스템)
	[SyncVar] public bool m_IsReady;				// 유닛이 준비 상태
	/// <summary>
	/// Synced so that non-server clients build the same unit in OnStartClient.
	/// </summary>
	[SyncVar, HideInInspector] int unitId = 100;	// 유닛 ID
	protected bool m_isLeader;						// 팀 리더 여부

	// - 게터 -
	[HideInInspector]
	public int teamId;								// 유닛이 소속된 팀 id
	[HideInInspector]
	public Description desc;						// 유닛 속성
	[HideInInspector]
	public GameObject tankPrefab;					// 유닛의 모델 prefab
	[HideInInspector]
	public PrefabSetup prefabSetup;					// 유닛 prefab 세부 구성
	public BoxCollider m_Collider;					// 유닛 충돌용 콜라이더
	[HideInInspector]
	public List<Color> originalColors;				// 유닛 상태별 원래(prefab)의 색상들


	public void Start()
	{
		StartCoroutine (CheckRender());
	}

	[ServerCallback]
	public void OnDestroy()
	{
		// Runs only while a server is active, so the tank is removed once on the server side.
		if (!NetworkServer.active)
			return;

		// 유닛 파괴
		if (GameManager.s_Instance != null) {
			GameManager.s_Instance.RemoveTank (gameObject);
		}
	}

	// - 클라이언트 최초 설정 -
	[ClientRpc]
	public void RpcSetup(int header, int protocolVersion)
	{
		// 클라이언트 버전확인
		if (!UpdateChecker.CheckVersion (header, protocolVersion)) {
			// On a version mismatch the client goes back to the lobby and sends no spawn request.
			App.instance.OnBackToLobby ();
			return;
		}

		// Falls back to UNNAMED when the social user is not signed in.
		var displayName = Social.localUser.authenticated ? Social.localUser.userName : UNNAMED;
		GetComponent<TankHealth> ().CmdRequestSpawn (PopupSelect.selectedUnitId, displayName);
	}

	public override void OnStartClient()
	{
		base.OnStartClient ();

		// 서버가 아니면 형상 만들기
		if (!isServer) {
			SetupTank (unitId);
		}
	}

	/// <summary>
	/// Stores one color per renderer in GetComponentsInChildren order, using white where the
	/// material has no _Color, so the indices line up with the loop in SetMaterialColor.
	/// </summary>
	private void BackupOriginalColors()
	{
		originalColors = new List<Color>();
		Renderer[] renderers = tankPrefab.GetComponentsInChildren <Renderer> ();
		for (int i = 0; i < renderers.Length; ++i) {
			if (renderers[i].material.HasProperty("_Color")) {
				originalColors.Add (renderers[i].material.color);
			} else {
				originalColors.Add (Color.white);
			}
		}
	}

	/// <summary>
	/// Passing false paints every renderer black. Passing true restores the backups, but does
	/// nothing if there are fewer backups than renderers.
	/// </summary>
	public void SetMaterialColor(bool active)
	{
		if (tankPrefab == null)
			return;

		Renderer[] renderers = tankPrefab.GetComponentsInChildren <Renderer> ();
		if (active) {
			if (originalColors == null || originalColors.Count < renderers.Length)
				return;
		}
		for (int i = 0; i < renderers.Length; ++i) {
			renderers [i].material.color = active ? originalColors [i] : Color.black;
		}
	}

	public static GameObject SetupUnitView(string prefabName, Transform parent)
	{
		UnityEngine.Object tankPrefab = Resources.Load ("Prefabs/Tanks/" + prefabName);
		GameObject gameObject = Instantiate (tankPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		gameObject.name = "TankRenderers";
		// Passing false keeps the prefab's local placement under the parent.
		gameObject.transform.SetParent (parent, false);
		return gameObject;
	}

	// 유닛을 초기상태로 재설정한다.
	public void ResetUnit(int unitId)
	{
		this.unitId = unitId;

		gameObject.SetActive (true);

		// 외형 재설정
		if (tankPrefab != null) {
			Destroy (tankPrefab);
			tankPrefab = null;
			prefabSetup = null;
		}

		desc = Global.desc.get (unitId);

		tankPrefab = SetupUnitView (desc.prefab_name, this.transform);
		prefabSetup = tankPrefab.GetComponentInChildren<PrefabSetup> ();
		BoxCollider collider = tankPrefab.GetComponent <BoxCollider> ();
		// The model's own collider is switched off, and its size and center are copied to
		// m_Collider so that collider takes over its shape.
		collider.enabled = false;
		m_Collider.size = collider.size;
		m_Collider.center = collider.center;

		// 기본 색상 복사
		BackupOriginalColors ();

		// 유닛 사격 초기화
		GetComponent<TankShooting> ().Setup (this);
		// AI 초기화
		GetComponent<TankAI>().Reset();

		Renderer[] renderers = tankPrefab.GetComponentsInChildren <Renderer> ();
		m_Color = new Color (Random.Range (0.0f, 1.0f), Random.Range (0.0f, 1.0f), Random.Range (0.0f, 1.0f));
		m_Color = Color.white;
		for (int i = 0; i < renderers.Length; ++i) {
			renderers [i].material.color = m_Color;
		}

		// 유닛 이름 설정
		m_NameText.text = "<color=#" + ColorUtility.ToHtmlStringRGB (m_Color) + ">" + m_PlayerName + "</color>";
		m_UnitNameText.text = desc.name;

		// UI 이름 설정
		SetTextBackgroundSize ("UICanvas/NameBackground", m_NameText.preferredWidth);
		SetTextBackgroundSize ("UICanvas/UnitNameBackground", m_UnitNameText.preferredWidth);

		// 티어 이미지
		var tier = m_UnitNameText.gameObject.transform.Find("Tier").GetComponent<Image>();
		// The tier sprite is loaded by tier number and placed left of the centered unit name, half
		// the name width plus its own width away; tier 0 hides the icon.
		if (desc.tier > 0) {
			string fileResource = "sprite/tier/t" + desc.tier;
			tier.sprite = Resources.Load(fileResource, typeof(Sprite)) as Sprite;

			var nameWidth = m_UnitNameText.preferredWidth;
			tier.rectTransform.anchoredPosition = new Vector2(-nameWidth/2f - tier.rectTransform.sizeDelta.x, 0.0f);
		} else {
			tier.enabled = false;
		}

		// 게임오브젝트 이름 설정
		gameObject.name = m_PlayerName;
	}

	private void SetTextBackgroundSize(string background, float width)
	{
		Image background_image = gameObject.transform.Find(background).GetComponent<Image>();
		background_image.rectTransform.sizeDelta = new Vector2(width * 2, background_image.rectTransform.sizeDelta.y);
	}

	/// <summary>
	/// The object is deactivated and then reactivated inside ResetUnit, and only after that is it
	/// registered with GameManager, which returns its manager.
	/// </summary>
	public TankManager SetupTank(int unitId)
	{
		// 캐릭터 재설정
		gameObject.SetActive (false);
		ResetUnit (unitId);

		return GameManager.AddTank (gameObject, m_PlayerNumber, m_Color, m_PlayerName);
	}

	public void SetLeader(bool leader)
	{
		m_isLeader = leader;
	}

	[ClientRpc]
	public void RpcSetLeader(bool leader)
	{
		SetLeader (leader);
	}

	[Command]
	public void CmdSetReady()
	{
		m_IsReady = true;
	}

	// 유닛이 파괴된 경우
	public override void OnNetworkDestroy()
	{
		// Client-side removal, matching the server path in OnDestroy.
		if (GameManager.s_Instance != null) {
			GameManager.s_Instance.RemoveTank (gameObject);
		}
	}

	void OnWillRenderObject()
	{
		// Only the main camera counts. The time is stored for CheckRender, which checks every
		// second and hides the canvas when the unit has not been drawn within the last second.
		if (Camera.current == Camera.main) {
			lastRenderTime = Time.time;
			if (!m_UICanvas.activeSelf) {
				m_UICanvas.SetActive (true);
			}
		}
	}

	IEnumerator CheckRender()
	{
		for (;;) {
			yield return new WaitForSeconds (1.0f);
			if (lastRenderTime + 1.0f < Time.time) {
				m_UICanvas.SetActive (false);
			}
		}
	}

	float lastRenderTime;
}
