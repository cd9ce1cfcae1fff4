/*
 * Drifts a cloud along local z at a random speed between 0.15 and 0.25 units per second,
 * respawning it at z -1.25 with a random position and rotation once it passes 1.25.
 */
using UnityEngine;
using Edelweiss.CloudSystem;

/// <summary>
/// Moves the attached Cell Shader cloud around the cloud space to make volumetric clouds
/// </summary>
public class PlaneCloud : MonoBehaviour
{
  private CS_Cloud cloud;
  private float cloudSpeed;

  void Start()
  {
    cloud = GetComponent<CS_Cloud>();
    cloudSpeed = Random.Range(0.15f, 0.25f);
  }

  void Update()
  {
    GameObject go = cloud.gameObject;
    Vector3 pos = go.transform.localPosition + new Vector3(0, 0, cloudSpeed * Time.deltaTime);
    float cutoffPoint = 1.25f;
    if (pos.z > cutoffPoint)
    {
      pos.Set(Random.Range(-0.5f, 0.5f), Random.Range(0, 1f), -cutoffPoint);
      go.transform.localRotation = Random.rotation;
    }

    // Alpha fades over the last 0.5 units at either end: z 1.0 gives 0.25/0.5, so alpha 0.5.
    float zAbs = Mathf.Abs(pos.z);
    float distFromEnd = cutoffPoint - zAbs;
    float alpha = Mathf.Clamp01(distFromEnd/0.5f);

    cloud.Tint = new Color(cloud.Tint.r, cloud.Tint.g, cloud.Tint.b, alpha);
    go.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);

  }
}
