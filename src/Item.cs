/*
 * A networked pickup that the server sets up with an item id, which clients receive through a
 * SyncVar and use to load the matching prefab as a child model. Each item removes itself after
 * DestroyTime seconds, or when a player touches it on the server, which applies experience or
 * health and broadcasts an effect first.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class Item : NetworkBehaviour {
	[SyncVar]
	private int itemId;

	private ItemDescription desc;
	private GameObject rendererObject;
	public float DestroyTime = 10.0f;

	/// <summary>
	/// Runs on the server before spawning, so itemId syncs to clients and desc is set for
	/// OnTriggerEnter.
	/// </summary>
	public void Setup(int itemId)
    {
		this.itemId = itemId;

		desc = Global.desc.getItem (itemId);
    }

	void SetupView (int itemId) {

		desc = Global.desc.getItem (itemId);
        var prefab = Resources.Load("Prefabs/Item/" +desc.prefab_name, typeof(GameObject)) as GameObject;

		// Replaces any earlier model so a reused object does not stack copies.
		if(rendererObject != null)
			Destroy (rendererObject);

		rendererObject = Instantiate (prefab);
		rendererObject.transform.SetParent (this.gameObject.transform,false);
	}

	public override void OnStartClient(){
		this.SetupView (itemId);
	}

	void Start()
    {
		Reset ();
	}

	/// <summary>
	/// Restarting the timer here gives a reused object a fresh lifetime each time it is enabled.
	/// </summary>
	void OnEnable() {
		Reset ();
	}

	void Reset () {
		StartCoroutine(Destroy(gameObject, DestroyTime));
	}

	public IEnumerator Destroy (GameObject go, float timer) {
		yield return new WaitForSeconds(timer);
		if(go!=null)
		{
			DestroyItem (go);
		}
	}

	static void DestroyItem (GameObject go) {
		SpawnManager.instance.UnSpawnObject(go);
		NetworkServer.UnSpawn (go);
	}

	[ServerCallback]
	void OnTriggerEnter (Collider other) {
		if(!NetworkServer.active)
			return;

		if(other.tag != "Player")
			return;

		// Types other than exp and hp still play the effect and remove the item.
		if(desc.type == "exp")
			other.GetComponent<TankExp>().GainExp((int)desc.amount);
		else if (desc.type == "hp")
			other.GetComponent<TankHealth>().Gain(desc.amount);

		GameManager.s_Instance.RpcEffect(desc.effect,transform.position);

		DestroyItem (gameObject);
	}

}
