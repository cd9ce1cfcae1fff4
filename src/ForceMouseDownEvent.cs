/*
 * Sends "MOUSE DOWN" and "MOUSE UP" to every PlayMakerFSM on this GameObject whenever Unity
 * reports a mouse press or release on it.
 */
using UnityEngine;

public class ForceMouseDownEvent : MonoBehaviour
{
    PlayMakerFSM[] fsms;

    // Use this for initialization
    void Start()
    {
        // An array already set before Start is kept; only a null or empty one is filled from this
        // object's components.
        if(fsms == null || fsms.Length == 0) {
          fsms = GetComponents<PlayMakerFSM>();
        }
    }
    
    // Update is called once per frame
    void Update()
    {

    }

    void OnMouseDown() {
      if(fsms != null && fsms.Length > 0) {
        foreach (var item in fsms)
        {
            item.SendEvent("MOUSE DOWN");
        }
      }
    }

    void OnMouseUp() {
      if(fsms != null && fsms.Length > 0) {
        foreach (var item in fsms)
        {
            item.SendEvent("MOUSE UP");
        }
      }
    }


}
