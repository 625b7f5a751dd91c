// Replacement for the third-party Virtual Joystick Region script: the touch inside a screen region steers.
using UnityEngine;

public class VirtualJoystickRegion : MonoBehaviour
{
    public static Vector2 VJRnormals;
    private static int fingerId = -1;
    public Rect region = new Rect(0, 0, 540, 540);

    public static int GetFingerId()
    {
        return fingerId;
    }

    void Update()
    {
        OnDisable();
        foreach (Touch touch in Input.touches)
        {
            if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled && region.Contains(touch.position))
            {
                VJRnormals = Vector2.ClampMagnitude((touch.position - region.center) / (region.height / 2), 1);
                fingerId = touch.fingerId;
                return;
            }
        }
    }

    void OnDisable()
    {
        VJRnormals = Vector2.zero;
        fingerId = -1;
    }
}
