/*
 * On start, finds a UICamera in the scene and switches on each input kind whose flag is set. A
 * flag left false leaves that input as it was and never turns it off.
 */
using UnityEngine;

public class InputReenabler : MonoBehaviour
{
    public bool reenableTouch = false;
    public bool reenableKeyboard = false;
    public bool reenableMouse = false;
    public bool reenableController = false;
    UICamera nguiCamera;

    // Use this for initialization
    void Start()
    {
        // FindObjectOfType returns a single object, so only that one UICamera is changed.
        nguiCamera = FindObjectOfType<UICamera>();
        if (reenableTouch)
        {
            nguiCamera.useTouch = true;
        }
        if (reenableKeyboard)
        {
            nguiCamera.useKeyboard = true;
        }
        if (reenableMouse)
        {
            nguiCamera.useMouse = true;
        }
        if (reenableController)
        {
            nguiCamera.useController = true;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
