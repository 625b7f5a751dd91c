using UnityEngine;

public class UIDirectionControl : MonoBehaviour
{
    // This script is used to make sure that UI objects (such as the "forward" indicator)
    // do not rotate with the things the are indicating (such as the Tank/Turret)

    public bool            m_UseRelativePosition = true;       // Whether the this object's position will be set based on the parent object.
    public bool            m_UseRelativeRotation = true;       // Whether the this should stay fixed relative to the parent.

    /// <summary>
    /// Captured once at Start. Update re-applies them in world space so the parent's turning never
    /// carries over.
    /// </summary>
    private Vector3 m_RelativePosition;
    private Quaternion m_RelativeRotation;

    void Start () {
        m_RelativePosition = transform.localPosition;
        m_RelativeRotation = transform.localRotation;
    }


    // Update is called once per frame
    void Update () {
        if (m_UseRelativeRotation)
            transform.rotation = m_RelativeRotation;
        if (m_UseRelativePosition)
           transform.position = transform.parent.position + m_RelativePosition;
    }
}
