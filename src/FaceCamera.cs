using UnityEngine;

/// <summary>
/// Rotates the gameobject to face the main camera at all time
/// </summary>
public class FaceCamera : MonoBehaviour
{
  void Start()
  {
  }

  void Update()
  {
    if (Camera.main != null)
    {
      // LookAt on a point makes the forward axis face the camera every frame.
      transform.LookAt(Camera.main.transform.position);
    }
  }
}
