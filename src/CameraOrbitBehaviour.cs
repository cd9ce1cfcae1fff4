/*
 * While the left mouse button is held, orbits this object around the target, turning mouse
 * movement since the previous frame into degrees of azimuth and elevation.
 */
using UnityEngine;

public class CameraOrbitBehaviour : MonoBehaviour
{
    public Transform target;

    private Vector2 lastMousePosition = new Vector2();
    /// <summary>
    /// False on the first frame of a drag, so that frame only records the position and the camera
    /// does not jump.
    /// </summary>
    private bool _lastMousePositionExists = false;
    private Vector2 _mouseAbsolute = new Vector2();

    /// <summary>
    /// Degrees per full screen width and height; with the default of 360, dragging across a quarter
    /// of the screen width turns the camera 90 degrees.
    /// </summary>
    public Vector2 ScaleInDegrees = new Vector2(360, 180); //degress per screen
    public bool lockCursor = false;

    private void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // The position is scaled to the range -0.5 to 0.5 on each axis, centred on the screen,
            // so deltas are fractions of the screen size.
            Vector2 mousePosition = new Vector2(Input.mousePosition.x / Screen.width - 0.5f, Input.mousePosition.y / Screen.height - 0.5f);

            if (_lastMousePositionExists == false)
            {
                lastMousePosition = mousePosition;
                _lastMousePositionExists = true;
            }
            else
            {
                Vector2 deltaPosition = mousePosition - lastMousePosition;
                lastMousePosition = mousePosition;

                //rotate azimuth
                _mouseAbsolute.x = deltaPosition.x * ScaleInDegrees.x;
                // Turns about the object's own up axis in world space; the elevation step below
                // then uses its own right axis.
                transform.RotateAround(target.position, transform.TransformDirection(new Vector3(0, 1, 0)), _mouseAbsolute.x);

                //rotate elevation
                _mouseAbsolute.y = deltaPosition.y * ScaleInDegrees.y;
                transform.RotateAround(target.position, transform.TransformDirection(new Vector3(1, 0, 0)), _mouseAbsolute.y);
            }
        }
        else
        {
            _lastMousePositionExists = false;
        }

    }
}
