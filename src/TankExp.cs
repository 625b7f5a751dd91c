/*
 * Tracks a tank's experience and mirrors it to clients, where the owning player's UI shows
 * progress within the current tier. GainExp and ApplyExp change exp and push the total through
 * RpcOnGainExp, which overwrites the client copy and refreshes the UI. RefreshUI acts only for the
 * local player's own tank: it sizes the slider from tierExp and shows the upgrade popup when the
 * bar is full and the tank is alive, or hides both when no upgrade ids exist.
 */
using System;


using UnityEngine;

using UnityEngine.Networking;

public class TankExp : NetworkBehaviour

{
  /// <summary>
  /// Cumulative thresholds indexed by tier; the gap between adjacent entries is one tier's bar.
  /// </summary>
  private int[] tierExp = { 0, // 0
                20, // 1
                100, // 2
                280, // 3
                600, // 4
                1100, // 5
                1820, // 6
                2800, // 7
                4080, // 8
                5700, // 9
                7700, // 10 
                 10120 // 11
            };

  private int exp;


  void Start()

  {

  }

  public void GainExp(int v)

  {
    exp += v;
    RpcOnGainExp(exp);
  }

  public void ApplyExp(float ratio)
  {
    // Scales and truncates, so ratio 0.5 on 45 gives 22.
    exp = (int)(ratio * exp);
    RpcOnGainExp(exp);
  }

  [ClientRpc]
  void RpcOnGainExp(int v)

  {
    exp = v;

    RefreshUI();

  }

  int GetMyTier()

  {
    return GameManager.s_Instance.GetMyObject().GetComponent<TankSetup>().desc.tier;
  }

  public void RefreshUI()

  {
    if (GameManager.s_Instance == null)
      return;



    GameObject myGameObject = GameManager.s_Instance.GetMyObject();


    if (GameManager.s_Instance.GetMyObject().gameObject == gameObject)
    {

      GameObject slider = GameObject.Find("UI/ExpCanvas/Slider");
      int currentId = myGameObject.GetComponent<TankSetup>().desc.id;
      var upgradeIds = PopupUpgrade.GetNextIds(currentId);
      if (upgradeIds.Length > 0)

      {
        if (!slider.activeSelf)
          slider.SetActive(true);

        int tier = GetMyTier();
        // The tier must be between 1 and 11 for both indices to exist. For example, tier 3 with
        // exp 150 gives maxExp 280 - 100 = 180 and curExp min(180, 50) = 50.
        int maxExp = tierExp[tier] - tierExp[tier - 1];
        int curExp = Math.Min(maxExp, exp - tierExp[tier - 1]);

        UnityEngine.UI.Slider s = slider.GetComponent<UnityEngine.UI.Slider>();
        s.minValue = 0;
        s.maxValue = maxExp;
        s.value = curExp;

        // curExp is capped, so exp beyond the threshold still counts as full; the popup is
        // reopened only when it is hidden or shows another tank id.
        if (maxExp == curExp && GetComponent<TankHealth>().IsAlive)
        {
          if (!GameManager.s_Instance.popupUpgrade.gameObject.activeSelf
          || GameManager.s_Instance.popupUpgrade.currentId != currentId)
            GameManager.s_Instance.popupUpgrade.Show(true);

        }
        else
        {
          GameManager.s_Instance.popupUpgrade.Show(false);
        }
      }
      else
      {
        slider.SetActive(false);
        GameManager.s_Instance.popupUpgrade.Show(false);
      }
    }

  }

  public void Reset()

  {
    exp = 0;
    RefreshUI();
  }

  [ClientRpc]
  public void RpcGainKill()

  {
    // The kill is stored only on the client that owns this tank.
    if (GameManager.s_Instance.GetMyObject().gameObject == gameObject)
    {
      Global.userData.AddKill(GetComponent<TankSetup>().desc.id);
    }

  }
}
