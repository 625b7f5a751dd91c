/*
 * Builds a horizontally scrolling, looping strip of unit cards and keeps one card selected as it
 * moves. Start measures the card width and calls Refresh, which destroys the old cards and has
 * SetupCards lay out new ones from GetSelectables and scroll to a starting card. Every frame
 * Update moves end cards across so the strip wraps, finds the card under the centre, highlights it
 * and plays a sound when it changes, damps the fling and eases the strip to centre that card. The
 * chosen card and its unit id sit in static fields that other code reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class PopupSelect : MonoBehaviour
{
	/// <summary>
	/// Spacing added to every card width, and also the left margin before the first card.
	/// </summary>
	private const int GAP = 10;
    public const int INITIAL_ID = 300;

    public AudioClip selectChange;
    public AudioClip selectChangeLocked;

	private GameObject content;

	/// <summary>
	/// Step between card x positions; set in Start before any layout, and used by Update for index
	/// maths.
	/// </summary>
	private float unitCardWidth;

    [HideInInspector]
    static public GameObject selectedUnit;
    private GameObject previousSelected;
    /// <summary>
    /// Card that Update eases the strip toward; null until the first selection, so no snapping
    /// happens before then.
    /// </summary>
    private GameObject snapObject;
    /// <summary>
    /// SmoothDamp state carried between frames.
    /// </summary>
    private float currentVelocity = 0;

    [HideInInspector]
    static public int selectedUnitId = -1;

    /// <summary>
    /// Unit whose detail popup was opened last, so closing it refreshes only that card's new tag.
    /// </summary>
    private int topPopupDetailId = 0;

	/// <summary>
	/// Kept in left-to-right order: Update rotates entries as cards wrap, and index 0 must stay the
	/// leftmost card.
	/// </summary>
	private List<GameObject> uiObjects = new List<GameObject>();


    public void Start()
    {
		content = transform.Find("Scroll View/Viewport/Content").gameObject;
        unitCardWidth = UICommon.prefabSelectUnitCard.GetComponent<RectTransform>().rect.width + GAP;
        Refresh();
	}

	void Clear()
	{
		foreach (GameObject obj in uiObjects)
			Destroy(obj);
		// A new list is assigned rather than cleared; SetupCards receives it by ref and fills it.
		uiObjects = new List<GameObject>();
	}

	void Refresh()
	{
		Clear();

        SetupCards(content, ref uiObjects);
	}

	public void OnChange()
	{
		Refresh();
	}


    public void OnLoginSuccess() {
        Refresh();
    }

    public void SetupCards(GameObject content, ref List<GameObject> uiObjects)
    {
        var num = 0;
        var items = GetSelectables();
		var uiFocus = Vector3.zero;

        foreach (var item in items)
        {
            // Locked entries under parent -1 are skipped without advancing num, so no gap is left.
            if (item.parent_id == "-1" && item.isLocked)
                continue;

            // Example: a 200-wide card gives unitCardWidth 210, so the third card (num 2) goes to
            // x = 2*210+10 = 430.
            var currentPos = new Vector3(num++ * unitCardWidth + GAP, 0, 0);

            var go = Instantiate(UICommon.prefabSelectUnitCard, currentPos,  Quaternion.identity) as GameObject;
            go.transform.SetParent(content.transform, false);
            go.GetComponent<UnitCard>().Setup(item.id, false);
            uiObjects.Add(go);
            go.name = item.name;

            // The INITIAL_ID card is taken only if nothing is focused yet, but a match with the
            // last used unit always wins.
            if ((item.id == INITIAL_ID && uiFocus == Vector3.zero)
				|| Global.userData.lastUnitId == item.id)
            {
                uiFocus = currentPos;
            }

        }

        RectTransform rectTransform = content.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(unitCardWidth * num + GAP, 0);
        // Puts the focused card at x 960: for the card at 430 the content moves to 960-430+10 =
        // 540. With no match uiFocus.x stays 0 and the offset is 970.
        uiFocus.x = 960 - uiFocus.x + GAP;
        rectTransform.anchoredPosition = uiFocus;
    }

    static public Description[] GetSelectables()
    {
        // Top-level units (parent 0) plus units under parent -1 that have an unlock_by entry.
        return Global.desc.stat.Where(c => (c.parent_id == "0" || (c.parent_id == "-1" && c.unlock_by.Length > 0))).ToArray();
    }

    static public Description[] GetUnitsByTier(int tier)
    {
        return Global.desc.stat.Where(c => c.tier == tier ).ToArray();
    }

	public void Update()
	{
		RectTransform self = content.GetComponent<RectTransform>();

		// The view's left edge has passed the first card, so the last card moves one step left of
		// it.
		if (-self.anchoredPosition.x < uiObjects[0].GetComponent<RectTransform>().anchoredPosition.x)
		{
			// move rightmost card to leftmost
			float originalPos = uiObjects[0].GetComponent<RectTransform>().anchoredPosition.x;
			GameObject rightmost = uiObjects.Last();
			uiObjects.Remove(rightmost);
			uiObjects.Insert(0, rightmost);
            Vector2 pos = rightmost.GetComponent<RectTransform>().anchoredPosition;
			pos.x = originalPos - unitCardWidth;
            rightmost.GetComponent<RectTransform>().anchoredPosition = pos;
		}

        // The last card no longer reaches the right end of the 1920 span, so the first card moves
        // one step after it.
        if ((-self.anchoredPosition.x + 1920 - unitCardWidth) > uiObjects.Last().GetComponent<RectTransform>().anchoredPosition.x)
		{
			// move leftmost card to rightmost
            float originalPos = uiObjects.Last().GetComponent<RectTransform>().anchoredPosition.x;
			GameObject leftmost = uiObjects.First();
			uiObjects.Remove(leftmost);
			uiObjects.Add(leftmost);
            Vector2 pos = leftmost.GetComponent<RectTransform>().anchoredPosition;
			pos.x = originalPos + unitCardWidth;
            leftmost.GetComponent<RectTransform>().anchoredPosition = pos;
		}

		float centerPos = (1920 + unitCardWidth) / 2;
		float realPos = centerPos - self.anchoredPosition.x - uiObjects.First().GetComponent<RectTransform>().anchoredPosition.x;
        // Index counted from the current first card. Example: width 210 gives centerPos 1065; with
        // content at -100 and first card at 10, realPos is 1155 and 1155/210 gives index 5.
        int selected = (int)(realPos / unitCardWidth);
        selectedUnit = uiObjects[selected];

        if (previousSelected != selectedUnit)
        {
            if (null != selectChange) {
                var current = selectedUnit.GetComponent<UnitCard>().unitId;
                if (Global.desc.get(current).isLocked)
                {
                    GetComponent<AudioSource>().PlayOneShot(selectChangeLocked);
                }
                else
                {
                    GetComponent<AudioSource>().PlayOneShot(selectChange);
                }
            }

            if (null != previousSelected) {
                previousSelected.GetComponent<UnitCard>().SetHighlighted(false);
            }

            selectedUnit.GetComponent<UnitCard>().SetHighlighted(true);
            previousSelected = selectedUnit;
            snapObject = selectedUnit;

            // flingging...
            bool pressing = Input.GetMouseButton(0) || Input.touches.Length > 0;
            var scroll = transform.Find("Scroll View").GetComponent<ScrollRect>();

            var velocity = scroll.velocity;
            // Horizontal speed is capped at half the total and vertical speed dropped, so
            // (300,400) becomes (250,0); this runs only when the selection changes.
            if (velocity.magnitude < 2000.0f && !pressing)
            {
                var max_speed = velocity.magnitude * 0.5f;
                var speedX = Mathf.Max(Mathf.Min(velocity.x, max_speed), -max_speed);
                scroll.velocity = new Vector2(speedX, 0.0f);
            }
        }

        selectedUnitId = selectedUnit.GetComponent<UnitCard>().unitId;

        if (null != snapObject) {
            // Offset that puts the snap card at x 960, reached over about 0.2 s.
            float requestedPos = 960 - snapObject.GetComponent<RectTransform>().anchoredPosition.x;
            float x = Mathf.SmoothDamp(self.anchoredPosition.x, requestedPos, ref currentVelocity,0.2f);
            self.anchoredPosition = new Vector3(x, 0, 0);
        }

		foreach (GameObject go in uiObjects)
		{
			UnitCard uiUnitCard = go.GetComponent<UnitCard>();

			float posRelative = go.GetComponent<RectTransform>().anchoredPosition.x;
			// Cards inside the visible span plus one card width are activated.
			if (-self.anchoredPosition.x < posRelative
			    && posRelative < (-self.anchoredPosition.x + 1920 + unitCardWidth))
				uiUnitCard.ActivateTarget(true);
			else
				uiUnitCard.ActivateTarget(false);
		}
    }


    static public bool isSelectedUnitLocked
    {
        get
        {
            if (selectedUnit == null)
                return true;
            var lockObject = selectedUnit.GetComponent<UnitCard>().lockObject;
            // Locked state comes from whether the card's lock object is shown.
            return lockObject.activeSelf;
        }
    }


    public void OnSelectUnit(int unitId)
    {
        UnitCard.PopupDetail(unitId);
        topPopupDetailId = unitId;
	}

    public void OnClosePopupDetail()
    {
        foreach (GameObject go in uiObjects)
        {
            UnitCard uiUnitCard = go.GetComponent<UnitCard>();
            if (uiUnitCard.unitId == topPopupDetailId) {
                uiUnitCard.RefreshNewTag();
            }
        }
    }
}
