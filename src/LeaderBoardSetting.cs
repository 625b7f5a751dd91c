/*
 * Stores whichever instance awoke last in a static field for global access.
 */
using UnityEngine;

public class LeaderBoardSetting : MonoBehaviour {

    public static LeaderBoardSetting s_Instance;

    public Color LeaderBoardMine;

    void Awake() {
        s_Instance = this;
    }


}
