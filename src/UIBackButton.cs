using UnityEngine;

public class UIBackButton : MonoBehaviour {

    // Use this for initialization
    void Start () {
        
    }

    // Update is called once per frame
    void Update () {

    }

    public void OnBackButton()
    {
        // Calls OnClose on this object and on every ancestor that defines it.
        SendMessageUpwards("OnClose");
    }
}
