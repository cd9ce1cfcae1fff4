/*
 * Raises OnTouch when the object's collider is clicked, if any handler is attached.
 */
using UnityEngine;

public class RocketTouchHandler : MonoBehaviour
{
    public delegate void RocketTouchEventHandler();
    public event RocketTouchEventHandler OnTouch;

    void OnMouseDown()
    {
        if (OnTouch != null)
        {
            OnTouch();
        }
    }
}
