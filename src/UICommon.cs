/*
 * Static UI helpers: lazy loading of the unit card prefabs, a message box built from a prefab
 * under the UI root, a text line in the game UI, and a coroutine that animates a number label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;


public class UICommon
{
    public static GameObject prefabUnitCard;
    public static GameObject prefabSelectUnitCard;

    static private bool initialized = false;

    /// <summary>
    /// Later calls reuse the prefabs already loaded and do not load them again.
    /// </summary>
    public static void Initialize()
    {
        if (!initialized)
        {
            prefabUnitCard = Resources.Load("Prefabs/UI/UnitCard") as GameObject;
            prefabSelectUnitCard = Resources.Load("Prefabs/UI/SelectUnitCard") as GameObject;
            initialized = true;
        }
    }

	static public void ShowMessage(string message, System.Action handler)
	{
		var go = Resources.Load("Prefabs/UI/MessageBox") as GameObject;

		GameObject box = GameObject.Instantiate<GameObject>(go);
		Text textBox = box.transform.Find("Label").GetComponent<Text>();
		textBox.text = message;

		box.transform.SetParent(GameObject.Find("UI").transform, false);
		box.transform.Find("OkButton").GetComponent<Button>().onClick.AddListener(() => {
			if (null != handler) {
				handler();
			}

			// The box is destroyed one second after the OK click, once the handler has run.
			Object.Destroy(box, 1.0f);
		});
	}

    static public void ShowGameMessage(string message) {
        Text tb = GameObject.Find("UI/GameUI/MessageText").GetComponent<Text>();
        tb.text = message;
    }

	static public IEnumerator ChangeNumberLabel(GameObject gameObject, float startGold, float endGold)
	{
		var label = gameObject.transform.Find("LabelGold");
		float startTime = Time.timeSinceLevelLoad;

		while (true) {
			yield return null;

			// special mode : numberic damping
			const float DURATION_LABEL_CHAGE = 0.5f;
			// t rises from 0 to 1 over half a second; for example, going from 100 to 200, the
			// label shows 150 after 0.25 s, and the loop exits on the first frame where t reaches
			// 1.
			float t = Mathf.Min(1, (Time.timeSinceLevelLoad - startTime) / DURATION_LABEL_CHAGE);
			
			float current = Mathf.Lerp(startGold, endGold, t);
			// The value is truncated toward zero, so 149.9 is shown as 149.
			label.GetComponent<Text>().text = ((int)current).ToString();

			if (t >= 1)
				break;
		}
	}
}
