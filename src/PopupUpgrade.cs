/*
 * Shows the units the local player's current unit can be upgraded to, as a row of cards in a
 * popup. Refresh, run on Start and each time the popup is shown, reads the player's unit id and
 * has SetupCards list every unit whose comma-separated parent_id contains it. Choosing a card
 * sends an upgrade request through the player's TankHealth, and the cards are destroyed once the
 * close animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;

public class PopupUpgrade : UIPopup
{
	private List<GameObject> uiObjects = new List<GameObject>();

    /// <summary>
    /// Id of the player's unit at the last Refresh, exposed through currentId.
    /// </summary>
    private int myId;

	public void Start()
	{
        Refresh();
	}

    protected override void OnShow(bool show) {
        if (show) {
            Refresh();
        }
    }

	void Clear()
	{
		foreach (GameObject obj in uiObjects)
			Destroy(obj);
		uiObjects = new List<GameObject>();
	}


    public int currentId { get { return myId; } }


    void Refresh()
	{
		Clear();

		GameObject content = transform.Find("Scroll View/Viewport/Content").gameObject;

        GameObject myGO = GameManager.s_Instance.GetMyObject();
        myId = myGO.GetComponent<TankSetup>().desc.id;


        SetupCards(myId, content, gameObject, ref uiObjects, true, false);
	}

	public void OnChange()
	{
		Refresh();
	}


    /// <summary>
    /// Static so it can be reused; buttons are disabled only when needDisableLocked and
    /// parentLocked are both true.
    /// </summary>
    public static void SetupCards(int fromId, GameObject content, GameObject resizeObject, ref List<GameObject> uiObjects, bool needDisableLocked, bool parentLocked)
    {
        const int GAP = 10;
        float unitCardWidth = UICommon.prefabUnitCard.GetComponent<RectTransform>().rect.width + GAP;

        var num = 0;
        var ids = GetNextIds(fromId);

        foreach (var desc in ids)
        {
            var currentPos = new Vector3(num++ * unitCardWidth + GAP, -GAP, 0);

            var go = Instantiate(UICommon.prefabUnitCard, currentPos,  Quaternion.identity) as GameObject;
            go.transform.SetParent(content.transform, false);

            var uiInstance = go.GetComponent<UnitCard>();
            uiInstance.Setup(desc.id, parentLocked);

            if (needDisableLocked && parentLocked) {
                go.GetComponent<Button>().interactable = false;
            }
            
            uiObjects.Add(go);
        }

        if (resizeObject != null) {
            var rect = resizeObject.GetComponent<RectTransform>().rect;
            // Sizes resizeObject to num cards plus the gap and 50 more, keeping its height.
            resizeObject.GetComponent<RectTransform>().sizeDelta = new Vector2(num * unitCardWidth + GAP + 50, rect.height);
        }
    }

    public static Description[] GetNextIds(int fromId)
    {
        // Ids match as whole strings, so fromId 12 matches "5,12" but not "120".
        return Global.desc.stat.Where(c => Array.Exists(c.parent_id.Split(','), element=>element== fromId.ToString())).ToArray();
    }

    public void OnSelectUnit(int unitId)
    {
        GameObject go = GameManager.s_Instance.GetMyObject();
        TankHealth health = go.GetComponent<TankHealth>();
        health.CmdRequestUpgrade(unitId);
    }

    public override void OnCloseAnimationEnd() {
        Clear();
        base.OnCloseAnimationEnd();
    }
}
