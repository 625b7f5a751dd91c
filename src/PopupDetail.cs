/*
 * Shows a unit's detail card under the UI root and lets the player browse to other units, keeping
 * the ids viewed so far in a static stack. OnSelectUnit pushes the current id, hides this popup
 * and opens a new detail popup for the chosen unit. OnBackButton pops the latest id and reopens it
 * with downward animations, or closes when the stack is empty. OnClose clears the stack, plays the
 * hide animation and broadcasts OnClosePopupDetail to the UI. The object is destroyed when its
 * close animation ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupDetail : UIPopup {

	public GameObject upgradeToContents;

    private int unit;

    /// <summary>
    /// Static so the history carries over between the separate popup instances opened for each
    /// unit.
    /// </summary>
    static Stack<int> IdStack = new Stack<int>();

	void Start ()
	{

	}

    public void Setup(int unitId)
    {
        unit = unitId;

        var backContainer = GameObject.Find("UI");
        transform.SetParent(backContainer.transform, false);

        GetComponent<UnitCard>().Setup(unitId, false);

        var isUnitLocked = Global.desc.get(unitId).isLocked;

        // 중요! 업그레이드에 의해서는 UI_Object List는 refresh 되지 않는다.
        var uiObjects = new List<GameObject>();
        PopupUpgrade.SetupCards(unitId, upgradeToContents, null, ref uiObjects, false, isUnitLocked);
    }

    private void Refresh() 
    {
        Setup(unit);
    }

    public void OnBackButton()
    {
        if (IdStack.Count > 0)
        {
            Animator animator = GetComponent<Animator>();
            animator.SetTrigger("hide_down");

            var id = IdStack.Pop();
            var go = UnitCard.PopupDetail(id);
            Animator animator2 = go.GetComponent<Animator>();
            animator2.SetTrigger("show_down");
        }
        else
            OnClose();
    }

    public void OnClose()
    {
        IdStack.Clear();

        var animator = GetComponent<Animator>();
        animator.SetTrigger("hide_down");

        var ui = GameObject.Find("UI");
        ui.BroadcastMessage("OnClosePopupDetail");
    }


    public override void OnCloseAnimationEnd()
    {
        Destroy(gameObject);
    }

    public void OnSelectUnit(int unitId)
    {
        // 이전 id는 back button을 위하여 스택에 저장.
        IdStack.Push(unit);

        Show(false);
        UnitCard.PopupDetail(unitId);
    }
}
