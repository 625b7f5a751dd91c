/*
 * A UIPopup subclass whose own Start and Update do nothing.
 */
using UnityEngine;

public class MessageBox : UIPopup
{
	void Start()
	{
	}

    void Update()
    {
    }
}
