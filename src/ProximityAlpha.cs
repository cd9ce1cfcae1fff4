using UnityEngine;

/// <summary>
/// Varies the alpha of the attached material based on the distance from the main camera to
/// some specified object. used for the store purchase card
/// </summary>
public class ProximityAlpha: MonoBehaviour
{
  public float nearLimit;
  public float farLimit;
  public Transform focusTransform;
  public Material targetMaterial;

  // Use this for initialization
  void Start()
  {
    if (focusTransform==null)
    {
      focusTransform = transform;
    }
    if (targetMaterial==null)
    {
      // Renderer.material makes an instance, so other objects sharing the material are not
      // changed.
      targetMaterial = GetComponent<Renderer>().material;
    }
  }

  // Update is called once per frame
  void Update()
  {
    if (Camera.main != null && focusTransform != null && targetMaterial != null)
    {
      Vector3 dist = Camera.main.transform.position - focusTransform.position;
      float mag = dist.magnitude;
      // Fully opaque when within nearLimit and transparent beyond farLimit. If nearLimit equals
      // farLimit the division is by zero.
      float alpha = 1 - Mathf.Clamp01((mag - nearLimit)/(farLimit - nearLimit));
      targetMaterial.color = new Color(1,1,1,alpha);
    }
  }
}
