using UnityEngine;

/// <summary>
/// Used to make the projector look down the ground in a ground page
/// </summary>
[ExecuteInEditMode]
public class ProjectorLookDown : MonoBehaviour
{
  // Use this for initialization
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {
    // Points straight down in world space while keeping the parent's forward as up, so it ignores
    // the page's tilt.
    transform.rotation = Quaternion.LookRotation(-Vector3.up, transform.parent.forward);
  }
}
