/*
 * Turns touch and virtual-joystick input into commands for the local player's tank. It is a plain
 * class, so its owner must call Update and FixedUpdate. Update ignores the joystick's finger and
 * takes the first other active touch, then projects it onto a horizontal plane. It sets the first
 * nearby non-local tank as the local tank AI's target. FixedUpdate converts the joystick direction
 * into turn and forward input for the local tank.
 */
using UnityEngine;

public class TouchManager
{
    /// <summary>
    /// Height of the ground plane used by pickGround; the plane lies at y equal to this value.
    /// </summary>
    float defaultHeight;

    Vector2 lastTouchPosition2D;
    Vector3 touchPosition3D;

    STATE currentState;
    
	public TouchManager()
    {

	}

    public void Update()
    {
        bool isTouched = false;
        Vector2 position = Vector2.zero;

        int touchCount = Input.touchCount;

        foreach (Touch touch in Input.touches)
        {
            if (touch.fingerId == VirtualJoystickRegion.GetFingerId())
            {
                // Subtracting the joystick finger leaves touchCount counting only the other
                // touches.
                touchCount--;
            }
            else if (!isTouched && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled) {
                isTouched = true;
                position = touch.position;
            }
        }

        // Targeting runs only for a single non-joystick touch, so two-finger gestures never pick a
        // target.
        if (isTouched && touchCount < 2)
        {
            Ray ray = Camera.main.ScreenPointToRay(position);
            touchPosition3D = pickGround(ray);

            if (CameraControl.sInstance != null && GameManager.s_Instance != null)
            {
                GameObject me = GameManager.s_Instance.GetMyObject();
                if (me == null)
                    return;

                float size = CameraControl.sInstance.size;
                // The pick radius scales with camera size, e.g. a size of 16 gives a radius of 2.
                float range = 1.0f * size / 8.0f; 

                Collider[] overlaps = Physics.OverlapSphere(touchPosition3D, range, ShellExplosion.TankMask);

                foreach (Collider c in overlaps)
                {
                    GameObject o = c.gameObject;
                    TankMovement tank = o.GetComponent<TankMovement>();
                    if (tank == null) continue;
                    // The local tank is skipped; the first other tank found becomes the target and
                    // the search stops.
                    if (tank.isLocalPlayer) continue;

                    TankAI ai = me.GetComponent<TankAI>();
                    ai.setTarget(o);

                    break;
                }
            }
        }
    }


    public void FixedUpdate()
    {
        ProcessInput();
    }


    /// <summary>
    /// Falls back to Vector3.zero when the ray is parallel to the plane or points away from it.
    /// </summary>
    Vector3 pickGround(Ray ray) {
        Plane plane = new Plane(Vector3.up, -defaultHeight);

        float enter = 0.0f;
        Vector3 loc = Vector3.zero;
        if (plane.Raycast(ray, out enter))
        {
            loc = ray.GetPoint(enter);
        }
        return loc;
    }

    

    void ProcessInput() {
        if (GameManager.s_Instance == null)
            return;
        GameObject me = GameManager.s_Instance.GetMyObject();
        if (me == null)
            return;

        processVirtualStick();
    }

    enum STATE {
        none,
        dragging,
        drawing,
        positioning,
    }

    void processVirtualStick() {
        TankMovement tank = GameManager.s_Instance.GetMyObject().GetComponent<TankMovement>();

        float v = 0.0f;
        if (VirtualJoystickRegion.VJRnormals.x != 0.0f || VirtualJoystickRegion.VJRnormals.y != 0.0f)
        {
            // Joystick x and y map to world x and z, and the extra 90-degree yaw aligns the look
            // direction with the tank's heading.
            Quaternion rotationZ = Quaternion.LookRotation(new Vector3(VirtualJoystickRegion.VJRnormals.x, 0.0f, VirtualJoystickRegion.VJRnormals.y)) * Quaternion.AngleAxis(90, Vector3.up);
            // The target rotation is expressed relative to the rigidbody's current rotation before
            // being passed to RotateTo.
            Quaternion rotation = rotationZ * Quaternion.Inverse( tank.m_Rigidbody.rotation);
            v = tank.RotateTo(rotation, true);
        }
        else {
            tank.SetTurnInput(0.0f);
        }
        // Forward input is RotateTo's result scaled by stick deflection, e.g. 1.0 at half
        // deflection gives 0.5; with the stick centered, v stays 0, so the tank neither turns nor
        // moves.
        tank.SetMovementInput(v * VirtualJoystickRegion.VJRnormals.magnitude);
    }
}
