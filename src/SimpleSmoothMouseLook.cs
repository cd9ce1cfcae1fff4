using UnityEngine;

/// <summary>
/// MouseLook rotates the transform based on the mouse delta.
/// Minimum and Maximum values can be used to constrain the possible rotation
/// </summary>
[AddComponentMenu("Camera/Simple Smooth Mouse Look ")]
public class SimpleSmoothMouseLook : MonoBehaviour
{
    Vector2 _mouseAbsolute;
    Vector2 _smoothMouse;

    public bool lockCursor;
    public Vector2 targetDirection;
    public Vector2 targetCharacterDirection;
    public float movementSpeed = 10f;

    public Vector2 clampInDegrees = new Vector2(360, 180);

    public Vector2 sensitivity = new Vector2(2, 2);
    public Vector2 smoothing = new Vector2(3, 3);

	// Use this for initialization
	void Start ()
    {
        // Set target direction to the camera's initial orientation.
        targetDirection = transform.localRotation.eulerAngles;
	}

    void Update()
    {
        if (Input.GetMouseButton(0) && !Input.GetKey(KeyCode.LeftCommand))
        {
            // Screen.lockCursor is only written while the left button is held without Left
            // Command, so releasing the button leaves the last lock state in place.
            Screen.lockCursor = lockCursor;

            // Allow the script to clamp based on a desired target value.
            var targetOrientation = Quaternion.Euler(targetDirection);
            // Computed every drag frame but never applied to the transform, so changing
            // targetCharacterDirection has no effect here.
            var targetCharacterOrientation = Quaternion.Euler(targetCharacterDirection);

            // Get raw mouse input for a cleaner reading on more sensitive mice.
            var mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));

            // Scale input against the sensitivity setting and multiply that against the smoothing value.
            mouseDelta = Vector2.Scale(mouseDelta, new Vector2(sensitivity.x * smoothing.x, sensitivity.y * smoothing.y));

            // Interpolate mouse movement over time to apply smoothing delta.
            _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, mouseDelta.x, 1f / smoothing.x);
            // Lerp by 1/smoothing keeps a fraction of the previous frame, so smoothing 3 moves a
            // third of the way toward the new delta each frame. Smoothing of zero divides by zero.
            _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, mouseDelta.y, 1f / smoothing.y);

            // Find the absolute mouse movement value from point zero.
            _mouseAbsolute += _smoothMouse;

            // Clamp and apply the local x value first, so as not to be affected by world transforms.
            if (clampInDegrees.x < 360)
                _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);

            // The x rotation uses the y mouse total before that total is clamped below, so the
            // clamp only takes effect from the next frame.
            var xRotation = Quaternion.AngleAxis(-_mouseAbsolute.y, targetOrientation * Vector3.right);
            transform.localRotation = xRotation;

            // Then clamp and apply the global y value.
            if (clampInDegrees.y < 360)
                _mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);

            // Multiplying by the start orientation after the pitch keeps the drag relative to the
            // pose captured in Start.
            transform.localRotation *= targetOrientation;

            // Yaw is taken around world up expressed in local space, so turning stays level
            // however far the camera is pitched.
            var yRotation = Quaternion.AngleAxis(_mouseAbsolute.x, transform.InverseTransformDirection(Vector3.up));
            transform.localRotation *= yRotation;
        }


        //Movement in AR, up, down, left, right, forward, backward

        if (Input.GetKey(KeyCode.W))
        {
            // RealTime.deltaTime keeps movement going at the same speed when Time.timeScale is
            // zero, slowed or sped up by the preview keys.
            transform.position += transform.forward * RealTime.deltaTime * movementSpeed;
        }
        if (Input.GetKey(KeyCode.S))
        {
            transform.position -= transform.forward * RealTime.deltaTime * movementSpeed;
        }

        if (Input.GetKey(KeyCode.A))
        {
            transform.position -= transform.right * RealTime.deltaTime * movementSpeed;
        }
        if (Input.GetKey(KeyCode.D))
        {
            transform.position += transform.right * RealTime.deltaTime * movementSpeed;
        }

        if (Input.GetKey(KeyCode.Space))
        {
            transform.position += transform.up * RealTime.deltaTime * movementSpeed;
        }
        if (Input.GetKey(KeyCode.LeftShift))
        {
            transform.position -= transform.up * RealTime.deltaTime * movementSpeed;
        }
    }
}
