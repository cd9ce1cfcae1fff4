using UnityEngine;

/// <summary>
/// Sets the render queue of the attached material
/// </summary>
public class SetRenderQueue : MonoBehaviour
{
  public int queue;
  public Material material;
  void Start()
  {
    if (material!=null)
    {
      material.renderQueue = queue;
    } 
    // The component removes itself once the queue has been applied.
    Destroy(this);
  }
}
