/*
 * A card showing one unit's stats. Setup fills the name, the tier sprite and three sliders, and
 * shows the lock when the unit or its parent is locked. The New tag stays until PopupDetail has
 * opened that unit, and a click sends OnSelectUnit up the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitCard : MonoBehaviour
{
    public int unitId;
    public GameObject lockObject;
    public Text nameText;
    public Image tierImage;
    public Slider hpSlider, dpmSlider, speedSlider;
    public GameObject highlight;
    public GameObject newTag;
    public GameObject target;

    /// <summary>
    /// Shared by all cards for the life of the process; a card's tag only changes when
    /// RefreshNewTag or Setup runs.
    /// </summary>
    static HashSet<int> viewedIds = new HashSet<int>();

    public void Setup(int id, bool parentLocked)
    {
        Description desc = Global.desc.get(id);
        DescriptionManager.MinMax minMax = Global.desc.minMax;
        unitId = id;
        nameText.text = desc.name;
        tierImage.sprite = Resources.Load("sprite/tier/t" + desc.tier, typeof(Sprite)) as Sprite;
        // Each slider shows the stat's place between the min and max, clamped to 0..1: with HP_min
        // 100, HP_max 500 and HP 300, the slider reads 0.5.
        hpSlider.value = Mathf.InverseLerp(minMax.HP_min, minMax.HP_max, desc.HP);
        dpmSlider.value = Mathf.InverseLerp(minMax.DPM_min, minMax.DPM_max, desc.DPM);
        speedSlider.value = Mathf.InverseLerp(minMax.SPEED_min, minMax.SPEED_max, desc.SPEED);
        lockObject.SetActive(desc.isLocked || parentLocked);
        RefreshNewTag();
    }

    public void SetHighlighted(bool highlighted)
    {
        highlight.SetActive(highlighted);
    }

    public void ActivateTarget(bool active)
    {
        target.SetActive(active);
    }

    public void RefreshNewTag()
    {
        newTag.SetActive(!viewedIds.Contains(unitId));
    }

    public void OnClick()
    {
        SendMessageUpwards("OnSelectUnit", unitId);
    }

    public static GameObject PopupDetail(int id)
    {
        GameObject go = Instantiate(Resources.Load("Prefabs/UI/PopupDetail") as GameObject);
        viewedIds.Add(id);
        go.GetComponent<PopupDetail>().Setup(id);
        return go;
    }
}
