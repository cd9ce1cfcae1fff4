/*
 * Logs and raises OnTap whenever Unity reports a mouse press on this object's collider.
 */
using UnityEngine;

public class TapButton : MonoBehaviour
{
    public delegate void TapHandler();
    public event TapHandler OnTap;

    void Start()
    {
    }

    void Update()
    {
    }

    void OnMouseDown()
    {
        Debug.Log("Mouse down!");

        // Without subscribers the event is null, so invoking it would throw.
        if(OnTap != null)
        {
            OnTap();
        }
    }
}
